using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Security.Principal;

namespace ZENLELIX.Tools
{
    /// <summary>
    /// Class that provides methods to get specific information regarding an application.
    /// It is assumed that the application is a Windows Application and is named with  
    /// the name of the application.exe. Assembly information needs to be set in assemblyinfo.cs.
    /// </summary>
    public class AppInfo : Component
    {
        private string product = "";
        private string version = "";
        private string fileName = "";
        private string workDir = "";
        private string iniDir = "";
        private string logDir = "";

        /// <summary>
        /// Reads product and version from the entry assembly. The overload below uses the given
        /// values instead.
        /// </summary>
        public AppInfo()
        {
            InitProduct();
            InitVersion();
        }

        public AppInfo(string product, string version)
        {
            this.product = product;
            this.version = version;
        }

        /// <summary>
        /// Returns the product name
        /// </summary>
        public string Product
        {
            get { return product; }
            set { product = value; }
        }

        /// <summary>
        /// Returns the version number
        /// </summary>
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        public string VersionShort
        {
            get { return Assembly.GetEntryAssembly().GetName().Version.ToString(2); }
        }

        /// <summary>
        /// Gets/Sets the file name for the file version info
        /// Setting the FileName property will set the FileInfo property
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                // fileName is assigned first, so it keeps the new name even if GetVersionInfo
                // throws for a missing file.
                FileInfo = FileVersionInfo.GetVersionInfo(value);
            }
        }

        /// <summary>
        /// Get the version info for the current file specified in FileName
        /// </summary>
        public FileVersionInfo FileInfo { get; private set; }

        /// <summary>
        /// returns the working directory for the application to be placed.  This directory 
        /// will be the -workdir command line option, or the registry value from (LocalMachine\Software\Quatelor Scientific\product so
        /// all programs access to the same files)  workdir if that does not exist it will default to
        /// a working directory of drive:\Velvinix\appname\majorminor\
        ///  
        /// </summary>
        [Browsable(false)]
        public string WorkDir
        {
            // Each read resolves the folder again and creates it on disk.
            get { return GetWorkDir(); }
            private set { workDir = value; }
        }

        /// <summary>
        /// Returns the ini file directory.  This will be the working directory \sys\inifiles
        /// </summary>
        [Browsable(false)]
        public string IniDir
        {
            get { return GetIniDir(); }
            private set { iniDir = value; }
        }

        /// <summary>
        /// Returns the log file directory.  This will be the working directory \logs\
        /// </summary>
        [Browsable(false)]
        public string LogDir
        {
            get { return GetLogDir(); }
            private set { logDir = value; }
        }

        /// <summary>
        /// Template for products that have no registry workdir of their own. See
        /// GetWorkDir(product, versionShort).
        /// </summary>
        public static string MyMajorProduct { get; set; }

        /// <summary>
        ///  if the option is present on the command line (i.e. appName.exe -option=value), return the value
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public string getCommandLineOptionValue(string option)
        {
            string[] slCmdLine = Environment.GetCommandLineArgs();

            // Index 0 is the executable path. The first matching argument wins, and the name
            // comparison is case-sensitive.
            for (int i = 1; i < slCmdLine.Length; i++)
            {
                string currentArg = slCmdLine[i];
                string argOption = "";
                string argOptionValue = "";

                ParseCommandLineArgument(currentArg, out argOption, out argOptionValue);
                if (argOption == option)
                    return argOptionValue;
            }

            return "";
        }

        private void ParseCommandLineArgument(string arg, out string argOption, out string argOptionValue)
        {
            argOption = "";
            argOptionValue = "";

            // "--" must be tested before "-", or one dash would remain in the option name.
            if (arg.StartsWith("--"))
                arg = arg.Remove(0, 2);
            else if (arg.StartsWith("-"))
                arg = arg.Remove(0, 1);
            else if (arg.StartsWith("/"))
                arg = arg.Remove(0, 1);

            // The split is at the first "=", so the value may itself contain "=". For example,
            // "/workdir=D:\Data" gives option "workdir" and value "D:\Data". An argument without
            // "=" yields an empty option and never matches a non-empty name.
            int idxOfEqual = arg.IndexOf(@"=");
            if (idxOfEqual > -1)
            {
                argOption = arg.Substring(0, idxOfEqual);
                argOptionValue = arg.Substring(idxOfEqual + 1);
            }
        }

        private string GetWorkDir()
        {
            // With no product or version, no folder is resolved or created.
            if (Product == "" || VersionShort == "")
                return "";

            // The command line overrides the registry. Its value gets a trailing separator, so
            // IniDir and LogDir append their subfolders inside it.
            workDir = getCommandLineOptionValue("workdir");

            if (workDir == "")
                workDir = GetWorkDir(Product, VersionShort);
            else
                workDir = VCL.IncludeTrailingPathDelimiter(workDir);

            if (workDir != "")
                Directory.CreateDirectory(workDir);

            return workDir;
        }

        /// <summary>
        /// Returns a working directory for the product.  Typically stored in LocalMachine\Software\Quatelor Scientific\product\workdir
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static string GetWorkDir(string product)
        {
            return GetRegistryWorkDir(product);
        }

        /// <summary>
        /// Will return the specific working directory if stored in the registry key LocalMachine\Software\Quatelor Scientific\productName\WorkDir
        /// If this does not exist we will provide one.  
        ///  
        /// If we provide one it is derived from the MyMajorProduct working directory by replacing its product name, 
        /// otherwise it defaults to the local drive
        /// </summary>
        /// <param name="product"></param>
        /// <param name="versionShort"></param>
        /// <returns></returns>
        public static string GetWorkDir(string product, string versionShort)
        {
            if (product == "" || versionShort == "")
            {
                return "";
            }

            string _workDir = GetRegistryWorkDir(product);

            // The lookup order is the product's registry value, then MyMajorProduct's folder, then
            // a folder on the drive root.
            if (_workDir == string.Empty)
            {
                //If MyMajorProduct follow pattern
                if (!string.IsNullOrEmpty(MyMajorProduct))
                {
                    _workDir = GetWorkDir(MyMajorProduct);
                    // Replace is case-sensitive and swaps every occurrence. For example,
                    // "C:\X\Major\" becomes "C:\X\App\". If the major product has no registry
                    // workdir, this stays empty and the default below applies.
                    _workDir = _workDir.Replace(MyMajorProduct, product);
                }

                if (_workDir == string.Empty)
                {
                    //Otherwise create a working path in the local directory of type c:\Velvinix\product\version
                    _workDir = string.Format("{0}{1}{2}{3}{4}{5}{6}", Path.GetPathRoot(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), @"Velvinix", Path.DirectorySeparatorChar, product, Path.DirectorySeparatorChar, versionShort, Path.DirectorySeparatorChar);
                }
            }

            return _workDir;
        }

        private static string GetRegistryWorkDir(string product)
        {
            string _workDir = GetProductRegistryValue(product, @"workdir");
            if (_workDir != "")
                _workDir = VCL.IncludeTrailingPathDelimiter(_workDir);
            return _workDir;
        }

        /// <summary>
        /// Returns a registry value stored in LocalMachine\Software\Quatelor Scientific\product's subkey 
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static string GetProductRegistryValue(string product, string value)
        {
            RegistryKey rKey = GetProductRegistryKey(product);

            if (rKey != null)
                return (string)rKey.GetValue(value, String.Empty);
            else
                return String.Empty;
        }

        public static RegistryKey GetProductRegistryKey(string product)
        {
            // Opened read-only and returns null if the key is absent. A 32-bit process on 64-bit
            // Windows is redirected to WOW6432Node.
            return Registry.LocalMachine.OpenSubKey(@"Software\Quatelor Scientific\" + product);
        }

        public static string GetRegistryValue(string value)
        {
            RegistryKey rKey = Registry.LocalMachine.OpenSubKey(@"Software\Quatelor Scientific\");

            if (rKey != null)
                return rKey.GetValue(value, String.Empty).ToString();
            else
                return String.Empty;
        }
        public static string GetDevConfigLibDir()
        {
            return GetRegistryValue(@"DevConfigLib");
        }
        /// <summary>
        /// Retrieve the location of the common directory
        /// </summary>
        /// <returns></returns>
        public static string GetCommonDir()
        {
            return GetRegistryValue(@"CommonDir");
        }
        /// <summary>
        /// Returns the location of the .resx files for the localization
        /// </summary>
        /// <returns></returns>
        public static string GetLanguageDir()
        {
            return VCL.IncludeTrailingPathDelimiter(GetRegistryValue(@"Languages"));
        }
        /// <summary>
        /// Gets the current language based on the registry setting.  If the value isn't available it will look for a static
        /// DWORD.  see GetNonUnicodeLanguageID()
        /// </summary>
        /// <returns></returns>
        public static Int32 GetLanguageID()
        {
            Int32 resultLanguageID = 0;

            RegistryKey skey = Registry.CurrentUser.OpenSubKey(@"Software\Quatelor Scientific\");
            if (skey != null)
            {
                try
                {
                    // A missing or non-integer value makes the cast throw, which falls back to the
                    // system language. If the CurrentUser key itself is absent, the result is 0
                    // with no fallback.
                    return (Int32)skey.GetValue("Language");
                }
                catch
                {
                    //For compatibility with PC4000.  See GetNonUnicodeLanguageID
                    resultLanguageID = GetNonUnicodeLanguageID();
                }
            }

            return resultLanguageID;
        }

        /// <summary>
        /// Returns the language setting from PC4000.  This is needed so we can continue to support their non unicode
        /// language setting files.  
        /// 
        /// Read the registry value: LocalMachine\SYSTEM\CurrentControlSet\Control\Nls\Language\Default
        /// 
        /// Note: The locale value is stored as a hex string.  Therefore this needs to be converted
        /// to an integer for use with .net
        /// </summary>
        /// <returns></returns>
        private static Int32 GetNonUnicodeLanguageID()
        {
            Int32 defaultLocalValue = 0;

            RegistryKey skey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Nls\Language");
            if (skey != null)
            {
                try
                {
                    // The value is a hex string; for example, "0409" parses to 1033. A missing
                    // value or failed parse leaves 0.
                    Int32.TryParse(skey.GetValue(@"Default").ToString(), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out defaultLocalValue);
                }
                catch
                {
                }
            }

            return defaultLocalValue;
        }
        /// <summary>
        /// Sets the language registry value: CurrentUser \Software\Quatelor Scientific\Language (Int32)
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static bool SetLanguage(System.Globalization.CultureInfo info)
        {
            RegistryKey RKey = Registry.CurrentUser.CreateSubKey(@"Software\Quatelor Scientific\");
            if (RKey != null)
            {
                // The LCID is stored as a DWORD, so GetLanguageID reads it back as Int32.
                // CreateSubKey opens the key writable, creating it if needed.
                RKey.SetValue("Language", info.LCID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the INI file location for current executable and working directory
        /// </summary>
        /// <returns></returns>
        private string GetIniDir()
        {
            // If the work folder is empty, this becomes a relative "sys\inifiles\" and is created
            // under the current directory.
            iniDir = GetWorkDir() + Path.Combine("sys", "inifiles") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(iniDir);

            return iniDir;
        }

        /// <summary>
        /// Gets the INI file location for another product and versionShort 
        /// i.e.  string myOwn = ai.GetIniDir("PC200W", "3.30");
        /// </summary>
        /// <param name="product"></param>
        /// <param name="versionShort">number without trailing .</param>
        /// <returns></returns>
        public string GetIniDir(string product, string versionShort)
        {
            // Unlike the private overload, this does not create the folder.
            return GetWorkDir(product, versionShort) + Path.Combine("sys", "inifiles") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Gets the log file directory for current executable and working directory
        /// </summary>
        /// <returns></returns>
        private string GetLogDir()
        {
            // If the work folder is empty, "logs\" is created relative to the current directory.
            logDir = GetWorkDir() + "logs" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(logDir);

            return logDir;
        }
        /// <summary>
        /// Returns a registry value.  This is a public accessor so Apps don't need to deal with the registry. 
        /// Registry value is located under the product key named by productName.
        /// </summary>
        /// <param name="productName"></param>
        /// <param name="stringValueName"></param>
        /// <returns></returns>
        public static string ReadRegStringValue(string productName, string stringValueName)
        {
            return GetProductRegistryValue(productName, stringValueName);
        }

        /// <summary>
        /// Returns the assembly title, or the executable file name if there is none.
        /// </summary>
        /// <returns>String</returns>
        public string Title
        {
            get
            {
                // Get all Title attributes on this assembly
                Assembly asm = Assembly.GetEntryAssembly();

                if (asm != null)
                {
                    object[] attributes = asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                    // If there is at least one Title attribute
                    if (attributes.Length > 0)
                    {
                        // Select the first one
                        AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                        // If it is not an empty string, return it
                        if (titleAttribute.Title != "")
                            return titleAttribute.Title;
                    }
                    // If there was no Title attribute, or if the Title attribute was the empty string, return the asm filename without extension
                    return Path.GetFileNameWithoutExtension(asm.CodeBase);
                }
                return "";
            }
        }

        private void InitVersion()
        {
            version = "";

            Assembly asm = Assembly.GetEntryAssembly();
            if (asm != null)
            {
                // This is the full four-part version, unlike VersionShort.
                version = asm.GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Returns the Description as it is stored in the assemblies Description attribute.
        /// </summary>
        /// <returns>String</returns>
        public string Description
        {
            get
            {
                Assembly asm = Assembly.GetEntryAssembly();

                if (asm != null)
                {
                    // Get all Description attributes on this assembly
                    object[] attributes = asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                    // If there aren't any Description attributes, return an empty string
                    if (attributes.Length == 0)
                        return "";
                    // If there is a Description attribute, return its value
                    return ((AssemblyDescriptionAttribute)attributes[0]).Description;
                }
                return "";
            }

        }

        private void InitProduct()
        {
            product = "";
            Assembly asm = Assembly.GetEntryAssembly();

            if (asm != null)
            {
                object[] attributes = asm.GetCustomAttributes(typeof(AssemblyProductAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyProductAttribute productAttribute = (AssemblyProductAttribute)attributes[0];

                    product = productAttribute.Product;
                }
            }
        }

        /// <summary>
        /// Returns the Copyright as it is stored in the assemblies Copyright attribute.
        /// </summary>
        /// <returns>String</returns>
        public string Copyright
        {
            get
            {
                Assembly asm = Assembly.GetEntryAssembly();

                if (asm != null)
                {
                    // Get all Copyright attributes on this assembly
                    object[] attributes = asm.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                    // If there aren't any Copyright attributes, return an empty string
                    if (attributes.Length == 0)
                        return "";
                    // If there is a Copyright attribute, return its value
                    return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                }
                return "";
            }
        }


        /// <summary>
        /// Returns the company name as it is stored in the assemblies Company attribute.
        /// </summary>
        /// <returns>String</returns>
        public string Company
        {
            get
            {
                if (Assembly.GetEntryAssembly() != null)
                {
                    // Get all Company attributes on this assembly
                    object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                    // If there aren't any Company attributes, return an empty string
                    if (attributes.Length == 0)
                        return "";
                    // If there is a Company attribute, return its value
                    return ((AssemblyCompanyAttribute)attributes[0]).Company;
                }
                return "";
            }
        }

        public string UserName
        {
            get
            {
                // Reads under the product held by this instance. An empty product reads the base
                // key itself.
                return GetProductRegistryValue(product, "UserName");
            }
        }

        public string UserSerialNumber
        {
            get
            {
                return GetProductRegistryValue(product, "SerialNumber");
            }
        }

        public string UserCompany
        {
            get
            {
                return GetProductRegistryValue(product, "Company");
            }
        }

        public static string getCommonAppExe(string appName, bool appSupportsDemo)
        {
            RegistryKey RKey = null;
            // The demo key is used only when demo mode is on and the app supports it.
            if (Demo.IsDemo & appSupportsDemo)
            {
                RKey = Demo.GetProductRegistryKeyDemo(appName);
            }
            else
            {
                RKey = GetProductRegistryKey(appName);
            }

            if (RKey != null)
                return RKey.GetValue("AppDir") + Path.DirectorySeparatorChar.ToString() + RKey.GetValue("Executable");
            else
                return string.Empty;
        }
    }
}
