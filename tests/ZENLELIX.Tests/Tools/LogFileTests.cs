/*
 * Writes lines through LogFile into temporary files and reads them back, to check where the lines
 * land when given a folder path and when given a bare file name.
 */
using System.IO;
using System.Linq;
using Xunit;
using ZENLELIX.Tools;

namespace ZENLELIX.Tests.Tools
{
    public class LogFileTests
    {
        [Fact]
        public void WritesCapsEachFileAndRotatesThroughItsFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var log = new LogFile(Path.Combine(folder, "app.log"), 3, 100);
            for (int i = 0; i < 353; i++)
                log.WriteLine("line " + i);
            log.Dispose();

            // Each file holds the instance banner and the lines up to the next size check; the
            // fourth file is the first one again, started afresh.
            string[][] files = Enumerable.Range(1, 3).Select(n => File.ReadAllLines(Path.Combine(folder, "app_" + n + ".log"))).ToArray();
            Directory.Delete(folder, true);
            Assert.All(files, lines => Assert.StartsWith("new Instance: ", lines[1]));
            Assert.Equal(new[] { "line 299", "line 99", "line 199" }, files.Select(lines => lines[2]));
            Assert.Equal(new[] { "line 352", "line 198", "line 298" }, files.Select(lines => lines.Last()));
        }

        [Fact]
        public void PlainFileName_IsWrittenInTheCurrentFolder()
        {
            string name = Path.GetRandomFileName() + ".log";
            // With no folder part, the file lands in the current directory, where ReadAllLines
            // finds it under the same name.
            var log = new LogFile(name, 1, 100);
            log.WriteLine("line");
            log.Dispose();
            string[] lines = File.ReadAllLines(name);
            File.Delete(name);
            Assert.Equal("line", lines.Last());
        }
    }
}
