/*
 * Checks that the Windows file-size helpers scale a temp file's byte count into whole kilobytes
 * and megabytes and fractional gigabytes, and that WinOperatingSystem reports process bitness but
 * no known Windows version.
 */
using System;
using System.IO;
using Xunit;
using ZENLELIX.Tools;

namespace ZENLELIX.Tests.Tools
{
    public class WindowsTests
    {
        [Fact]
        public void FileSizes_AndOperatingSystemDetection()
        {
            string file = Path.GetTempFileName();
            // The file is 3 MiB plus 1536 bytes, which is 3147264 bytes.
            File.WriteAllBytes(file, new byte[3 * 1048576 + 1536]);
            try
            {
                Assert.Equal(3 * 1048576 + 1536, Windows.GetFileSizeBytes(file));
                // 3147264 bytes is 3073.5 KB, and 3073 is expected, so the fraction is dropped.
                Assert.Equal(3 * 1024 + 1, Windows.GetFileSizeKilobytes(file));
                Assert.Equal(3, Windows.GetFileSizeMegaBytes(file));
                // Gigabytes come back as a float, about 0.00293 here.
                Assert.Equal((3 * 1048576 + 1536) / 1073741824f, Windows.GetFileSizeGigaBytes(file));
            }
            finally
            {
                // This runs even when an assertion fails, so the temp file never outlives the
                // test.
                File.Delete(file);
            }

            // Mono on Linux reports the Unix platform: no Windows version is recognised.
            Assert.Equal(Environment.Is64BitProcess, WinOperatingSystem.Is64());
            Assert.False(WinOperatingSystem.IsWindows7() || WinOperatingSystem.IsWindowsXP() || WinOperatingSystem.IsWindowsVista());
            Assert.Equal("", WinOperatingSystem.GetOSVersion());
            Assert.Equal("Unknown", WinOperatingSystem.OS);
        }
    }
}
