/*
 * Maps Windows releases to numbers. Each member carries a System.ComponentModel Description
 * attribute holding its readable name, which can be read back through reflection.
 */
using System.ComponentModel;

namespace ZENLELIX.Tools
{
    /// <summary>
    /// Traces Microsoft Windows versions to recognizable names.
    /// </summary>
    public enum OSVersion
    {
        [Description("Unknown")]
        Unknown = 0,
        [Description("Windows 95")]
        Windows95 = 1,
        [Description("Windows 95 Service Pack 1")]
        Windows95SP1 = 2,
        [Description("Windows 95 OSR 2.0")]
        Windows95OSR20 = 3,
        [Description("Windows 95 OSR 2.1")]
        Windows95OSR21 = 4,
        /// <summary>
        /// From here on the values are implicit, counting on from 4: Windows95OSR25 is 5, WindowsXP
        /// is 12 and WindowsVistaSP1 is 15.
        /// </summary>
        [Description("Windows 95 OSR 2.5")]
        Windows95OSR25,
        [Description("Windows 98")]
        Windows98,
        [Description("Windows 98 Second Edition")]
        Windows98SE,
        [Description("Windows ME")]
        WindowsMe,
        [Description("Windows NT 3.51")]
        WindowsNT351,
        [Description("Windows NT 4.0")]
        WindowsNT4,
        [Description("Windows 2000")]
        Windows2000,
        [Description("Windows XP")]
        WindowsXP,
        [Description("Windows 2003 Server")]
        WindowsXP2K3,
        [Description("Windows Vista")]
        WindowsVista,
        [Description("Windows Vista Service Pack 1")]
        WindowsVistaSP1 
    }
}
