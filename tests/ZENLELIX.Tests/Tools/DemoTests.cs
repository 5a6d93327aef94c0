using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZENLELIX.Tools;

namespace ZENLELIX.Tests.Tools
{
    /// <summary>
    /// The trial check on a machine without a key. Its "installed incorrectly" box needs an X
    /// display (.ci/run starts Xvfb on :99, which is taken when DISPLAY is unset); the test closes it.
    /// </summary>
    [Collection("Registry")]
    public class DemoTests
    {
        public class Runner : IsolatedRegistry
        {
            public string BoxText;

            public bool TrialEnded()
            {
                var timer = new Timer { Interval = 100 };
                timer.Tick += (sender, e) =>
                {
                    // Mono's message box keeps its text in msgbox_text.
                    foreach (Form form in Application.OpenForms)
                    {
                        BoxText = (string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                        form.Close();
                        break;
                    }
                };
                timer.Start();
                try
                {
                    return Demo.IsMajorProductDemoEnded("DemoTest", "1.0", DemoMessageType.NoShow) && Demo.IsDemo;
                }
                finally
                {
                    timer.Dispose();
                }
            }
        }

        [Fact]
        public void RunWithoutAKey_EndsTheTrialAndShowsTheErrorBox()
        {
            if (Environment.GetEnvironmentVariable("DISPLAY") == null)
            {
                Environment.SetEnvironmentVariable("DISPLAY", ":99");
            }
            string boxText = null;
            Assert.True(IsolatedRegistry.Run((Runner r) => { bool ended = r.TrialEnded(); boxText = r.BoxText; return ended; }));
            Assert.StartsWith(Demo.STR_InstalledIncorrectly.Substring(0, 20), boxText);
        }
    }
}
