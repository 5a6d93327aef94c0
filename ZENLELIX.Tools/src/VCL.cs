/*
 * Appends the platform directory separator to a path unless the path already ends with one.
 */
using System;
using System.IO;

namespace ZENLELIX.Tools
{
    public class VCL
    {
        public static string IncludeTrailingPathDelimiter(string path)
        {
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }
    }
}
