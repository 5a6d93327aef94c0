using System;
using System.Collections.Generic;

namespace System
{
    /// <summary>
    /// Helpers to detect the running Windows operating system and its version.
    /// </summary>
    public static class WinOperatingSystem
    {
		/// <summary>
		/// Returns true if running on 64-bit operating system.
		/// This uses pointer size to determine run mode, so it will return false if 
		/// the process is 32-bit compatible mode on a 64-bit operating system.
		/// </summary>
		public static bool Is64()
		{
			// The pointer size is 8 only in a 64-bit process, so this reports the process mode
			// rather than the OS.
			if(IntPtr.Size != 8)
			{
				return false;
			}
			return true; 
		}


		/// <summary>
		/// Returns true if running on Windows 7.  
		/// </summary>
		public static bool IsWindows7()
		{        
			// Compares major and minor only, so any Windows 7 build or service pack matches.
			if(Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.ToString(2) != "6.1")
			{
				return false;
			}
			return true;
		}

        /// <summary>
        /// Returns true if running on Windows XP.  
        /// </summary>
        public static bool IsWindowsXP()
        {        
            if( Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.ToString(3) != "5.1.2600")
            {
                return false;
            }
            return true; 
        }
		
		/// <summary>
		/// Returns true if running on Windows XP x64.  
		/// </summary>
		public static bool IsWindowsXP64()
		{        
			if( Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.ToString(3) != "5.2.3790")
			{
				return false;
			}
			return true; 
		}

        /// <summary>
        /// Returns true if running on Windows Vista.  
        /// </summary>
        public static bool IsWindowsVista()
        {        
			if( Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.ToString(2) != "6.0")
            {
                return false;
            }
            return true; 
        }		
        
        /// <summary>
        /// Returns true if running on Windows Vista w/SP2.  
        /// </summary>
        public static bool IsWindowsVistaSP2()
        {        
			// Only build 6002 matches, so Vista at any other build returns false here.
			if( Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.ToString(3) != "6.0.6002")
            {
                return false;
            }
            return true; 
        }		
        
        /// <summary>
        /// Returns friendly os version string
        /// </summary>
        public static string GetOSVersion()
        {			
			PlatformID platID = Environment.OSVersion.Platform;
			
            switch (platID)
            {
                case PlatformID.Win32S:
                    return "Win 3.1";
                case PlatformID.Win32Windows:
                    // Win32Windows is told apart by minor version only: 0, 10 and 90.
                    switch (Environment.OSVersion.Version.Minor)
                    {
                        case 0:
                            return "Win95";
                        case 10:
                            return "Win98";
                        case 90:
                            return "WinME";
                        default:
                            return "Unknown";
                    }
                case PlatformID.Win32NT:
                    switch (Environment.OSVersion.Version.Major)
                    {
                        case 3:
                            return  "NT 3.51";
                        case 4:
                            return  "NT 4.0";
                        case 5:
                            // A major-5 minor other than 0–2 breaks out and ends with an empty
                            // string, not "Unknown".
                            switch (Environment.OSVersion.Version.Minor)
							{
								case 0:
									return "Win2000";
								case 1:
									return "WinXP";
								case 2:
									return "Win2003";
							}
                            break;					
                        case 6:
							switch (Environment.OSVersion.Version.Minor)
							{
								case 0:
									return "Vista/Win2008Server";
								case 1:
									return "Win7/Win2008Server R2";
								case 2:
									return "Win8/Win2012Server";
								default:
									return "Unknown";
							}
                        default:
                            break;
                    }
                    break;
                case PlatformID.WinCE:
                    return "Win CE";
                
            }
            // Reached for Unix, MacOSX, Xbox and NT majors other than 3–6.
            return string.Empty;            
        }

        /// <summary>
        /// Returns the operating system name and service pack
        /// </summary>
        public static string OS
        {
            get
            {
                OperatingSystem info = Environment.OSVersion;
                int input, platForm, major, minor;
                string sp;

                platForm = (int)info.Platform;
                major = info.Version.Major;
                minor = info.Version.Minor;
                sp = info.ServicePack;

                Dictionary<int, string> osList = new Dictionary<int, string>()
                {
                    {0,"Windows 3.1" },
                    {140,"Windows 95" },
                    {1410,"Windows 98" },
                    {1490,"Windows ME" },
                    {2351,"Windows NT 3.51" },
                    {240,"Windows 4.0" },
                    {250,"Windows 2000" },
                    {251,"Windows XP" },
                    {252,"Windows 2003" },
                    {260,"Windows Vista/Server 2008" },
                    {261,"Windows 7" },
                    {262,"Windows 8" },
                    {-1,"Unknown" }
                };

                // Digits are joined without separators. For example, Win32NT (2), major 6, minor 1
                // gives "261", and Win32Windows (1), 4, 10 gives "1410". Any combination not
                // listed falls to -1.
                input = int.Parse($"{platForm}{major}{minor}");
                string select = "";
                if (osList.TryGetValue(input, out select))
                {
                    // An empty service pack still leaves a trailing space.
                    return $"{select} {sp}";
                }
                else
                {
                    // The unknown result carries no service pack.
                    return osList[-1];
                }

            }
        }
    }
}
