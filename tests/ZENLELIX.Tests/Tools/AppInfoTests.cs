using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.Win32;
using Xunit;
using ZENLELIX.Tools;

namespace ZENLELIX.Tests.Tools
{
    /// <summary>
    /// Sharing the Registry collection keeps these tests from running in parallel with other tests
    /// in it.
    /// </summary>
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
                // Running the empty Main with ExecuteAssembly makes Program.exe this domain's
                // entry assembly before AppInfo is constructed.
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(folder, "Program.exe"));

                // WorkDir is this workdir value plus a separator; IniDir is sys/inifiles/ under it
                // and LogDir is logs/ under it. MyMajorProduct is set before the constructor runs,
                // and the expected values depend on that order.
                Registry.LocalMachine.CreateSubKey(@"Software\Quatelor Scientific\Major").SetValue("workdir", Path.Combine(folder, "Major"));
                AppInfo.MyMajorProduct = "Major";
                var info = new AppInfo();
                // Minor has no key of its own here, yet GetWorkDir is expected to return a folder
                // beside Major's.
                return new[] { info.Product, info.Version, info.Company, info.Copyright, info.WorkDir, info.IniDir, info.LogDir, AppInfo.GetWorkDir("Minor", "2.0") };
            }
        }

        [Fact]
        public void WorkdirOption_HoldsTheIniAndLogFolders()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                // A program of its own prints its ini and log folders, started with the option.
                var program = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Workdir"), AssemblyBuilderAccess.Save, folder);
                program.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyProductAttribute).GetConstructor(new[] { typeof(string) }), new object[] { "Major" }));
                TypeBuilder type = program.DefineDynamicModule("Workdir.exe", "Workdir.exe").DefineType("Program");
                MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
                ILGenerator il = main.GetILGenerator();
                // On the stack, newobj leaves one AppInfo and dup makes a second reference to it.
                // Each getter call consumes one reference and hands its string straight to
                // Console.WriteLine.
                il.Emit(OpCodes.Newobj, typeof(AppInfo).GetConstructor(Type.EmptyTypes));
                il.Emit(OpCodes.Dup);
                foreach (string property in new[] { "IniDir", "LogDir" })
                {
                    il.Emit(OpCodes.Callvirt, typeof(AppInfo).GetProperty(property).GetGetMethod());
                    il.Emit(OpCodes.Call, typeof(Console).GetMethod("WriteLine", new[] { typeof(string) }));
                }
                il.Emit(OpCodes.Ret);
                type.CreateType();
                program.SetEntryPoint(main);
                program.Save("Workdir.exe");
                // The child process loads AppInfo from beside Workdir.exe, so the library is
                // copied into the folder.
                File.Copy(typeof(AppInfo).Assembly.Location, Path.Combine(folder, "ZENLELIX.Tools.dll"));

                string work = Path.Combine(folder, "work");
                // The option is quoted so that a temp path with spaces stays one argument. work
                // has no trailing separator, yet both printed folders are expected to end with
                // one.
                var start = new ProcessStartInfo("mono", "Workdir.exe \"-workdir=" + work + "\"") { WorkingDirectory = folder, RedirectStandardOutput = true, UseShellExecute = false };
                // MONO_REGISTRY_PATH points the child's registry at a folder inside the temp
                // directory, so it touches no shared registry.
                start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(folder, "registry");
                using (Process process = Process.Start(start))
                {
                    char sep = Path.DirectorySeparatorChar;
                    // Reading all output before WaitForExit keeps the child from blocking on a
                    // full output pipe.
                    Assert.Equal(new[] { work + sep + "sys" + sep + "inifiles" + sep, work + sep + "logs" + sep }, process.StandardOutput.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
                    process.WaitForExit();
                }
            }
            finally
            {
                Directory.Delete(folder, true);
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
                // found holds only strings, so folder can be deleted before the assertions run.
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
                // 1031 is the LCID of de-DE.
                Assert.Equal(1031, AppInfo.GetLanguageID());
            }
            finally
            {
                // Puts back the earlier state: the key tree if the test created it, the value if
                // it was absent, otherwise the old value.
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
