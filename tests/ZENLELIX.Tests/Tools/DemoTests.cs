using Microsoft.Win32;
using Xunit;
using ZENLELIX.Tools;

namespace ZENLELIX.Tests.Tools
{
    [Collection("Registry")]
    public class DemoTests
    {
        public class Runner : IsolatedRegistry
        {
            public bool TrialEnded(bool storeValueThatDoesNotDecrypt)
            {
                if (storeValueThatDoesNotDecrypt)
                {
                    Registry.LocalMachine.CreateSubKey(@"Software\Quatelor Scientific\DemoTest").SetValue("ID", "{DemoTest}");
                    Registry.ClassesRoot.CreateSubKey("Cora").SetValue("{DemoTest}", new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 }, RegistryValueKind.Binary);
                }
                return Demo.IsMajorProductDemoEnded("DemoTest", "1.0", DemoMessageType.NoShow) && Demo.IsDemo;
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RunWithoutAValidKey_EndsTheTrial(bool storeValueThatDoesNotDecrypt)
        {
            Assert.True(IsolatedRegistry.Run((Runner r) => r.TrialEnded(storeValueThatDoesNotDecrypt)));
        }
    }
}
