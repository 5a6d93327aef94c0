using System;
using System.IO;
using Microsoft.Win32;

namespace ZENLELIX.Tests.Tools
{
    /// <summary>
    /// Base of the objects a test creates in an AppDomain of its own whose machine registry
    /// (HKEY_LOCAL_MACHINE, HKEY_CLASSES_ROOT) is an empty folder: Mono keeps the registry in
    /// files and reads MONO_REGISTRY_PATH once per AppDomain, on its first registry access.
    /// </summary>
    public class IsolatedRegistry : MarshalByRefObject
    {
        static readonly object gate = new object();

        public IsolatedRegistry()
        {
            Registry.LocalMachine.OpenSubKey("Software");
        }

        public static TResult Run<TRunner, TResult>(Func<TRunner, TResult> call) where TRunner : IsolatedRegistry
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            AppDomain domain;
            TRunner runner;
            lock (gate)
            {
                // This domain settles on its own store first, so the variable never reaches it.
                new IsolatedRegistry();
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder);
                try
                {
                    domain = AppDomain.CreateDomain(folder, null, AppDomain.CurrentDomain.SetupInformation);
                    runner = (TRunner)domain.CreateInstanceAndUnwrap(typeof(TRunner).Assembly.FullName, typeof(TRunner).FullName);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", null);
                }
            }
            try
            {
                return call(runner);
            }
            finally
            {
                AppDomain.Unload(domain);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
