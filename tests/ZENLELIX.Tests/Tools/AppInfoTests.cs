using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.Win32;
using Xunit;
using ZENLELIX.Tools;

namespace ZENLELIX.Tests.Tools
{
    [Collection("Registry")]
    public class AppInfoTests
    {
        public class Runner : IsolatedRegistry
        {
            // The test host has no entry assembly, so the domain first runs a program of its own.
            public string[] ProductAndDirectories(string folder)
            {
                var program = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Program") { Version = new Version(3, 2, 1, 0) }, AssemblyBuilderAccess.Save, folder);
                foreach (var (attribute, value) in new[] { (typeof(AssemblyProductAttribute), "Major"), (typeof(AssemblyCompanyAttribute), "Maker"), (typeof(AssemblyCopyrightAttribute), "(c) Maker") })
                    program.SetCustomAttribute(new CustomAttributeBuilder(attribute.GetConstructor(new[] { typeof(string) }), new object[] { value }));
                TypeBuilder type = program.DefineDynamicModule("Program.exe", "Program.exe").DefineType("Program");
                MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
                main.GetILGenerator().Emit(OpCodes.Ret);
                type.CreateType();
                program.SetEntryPoint(main);
                program.Save("Program.exe");
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(folder, "Program.exe"));

                Registry.LocalMachine.CreateSubKey(@"Software\Quatelor Scientific\Major").SetValue("workdir", Path.Combine(folder, "Major"));
                AppInfo.MyMajorProduct = "Major";
                var info = new AppInfo();
                return new[] { info.Product, info.Version, info.Company, info.Copyright, info.WorkDir, info.IniDir, info.LogDir, AppInfo.GetWorkDir("Minor", "2.0") };
            }
        }

        [Fact]
        public void EntryAssemblyInfo_DirectoriesFromTheRegistry_AndLanguage()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string[] found;
            try
            {
                found = IsolatedRegistry.Run((Runner r) => r.ProductAndDirectories(folder));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
            char sep = Path.DirectorySeparatorChar;
            string work = Path.Combine(folder, "Major") + sep;
            Assert.Equal(new[] { "Major", "3.2.1.0", "Maker", "(c) Maker", work, work + "sys" + sep + "inifiles" + sep, work + "logs" + sep, Path.Combine(folder, "Minor") + sep }, found);

            // The language is kept per user; the test puts back what it found.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Quatelor Scientific\", true);
            object before = key?.GetValue("Language");
            try
            {
                Assert.True(AppInfo.SetLanguage(new CultureInfo("de-DE")));
                Assert.Equal(1031, AppInfo.GetLanguageID());
            }
            finally
            {
                if (key == null)
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Quatelor Scientific");
                else if (before == null)
                    key.DeleteValue("Language");
                else
                    key.SetValue("Language", before);
            }
        }
    }
}
