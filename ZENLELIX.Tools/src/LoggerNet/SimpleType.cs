using System;
namespace ZENLELIX.Tools.LoggerNet
{
    #region SimpleType Choice Enum
    /// <summary>
    /// Setting value kinds; Integer and DateTime are both carried as UInt32.
    /// </summary>
    public enum SimpleType
    {
        String = 0,
        Float = 1,
        Integer = 2, // mapped UInt32
        Boolean = 3,
        DateTime = 4 // mapped to Unix/Posix time clock stamps represented as UInt32
    }
    #endregion
}
