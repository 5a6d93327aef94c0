/*
 * Writes text lines to a set of rotating log files that share one base name. The constructor
 * resolves the folder and name parts, picks the file to continue in and opens it for appending.
 * WriteLine checks the current file's size only once per WRITE_CHECK_COUNT writes; when the file
 * is too large, it moves to the next file in the cycle and overwrites it. startRecord, addField
 * and endRecord build a comma-separated line in one shared StringBuilder and send it through
 * WriteLine.
 */
using System;
using System.IO;
using System.Text;

namespace ZENLELIX.Tools
{
    public class LogFile
    {
        string baseFilename;
        string fileExtension=".log";
        string currentFilename;
        StreamWriter Writer;
        int maxFileCount;
        int maxFileSize;    // in bytes
        int fileIndex;
        bool writeNewInstanceText = true;    // default
        public const int WRITE_CHECK_COUNT = 100;   // check the file size every 100 writes to avoid I/O overhead each time while keeping it close to maxFileSize
        int writeCount;
        StringBuilder sb; // Makes text construction easier (used during record writing)


        /// <summary>
        /// The folder is created if it is missing. The stored base name keeps the full folder but
        /// drops the extension, so "logs/app.txt" with more than one file gives names like
        /// ".../logs/app_1.txt". A name with no extension keeps ".log".
        /// </summary>
        public LogFile(string filename, int maxFileCount, int maxFileSize, bool writeNewInstanceText)
        {
            this.maxFileCount = maxFileCount;
            this.maxFileSize = maxFileSize;
            this.writeNewInstanceText = writeNewInstanceText;

            string folder = Path.GetDirectoryName(Path.GetFullPath(filename));

            Directory.CreateDirectory(folder);

            baseFilename = Path.Combine(folder, Path.GetFileNameWithoutExtension(filename));

            string tempExt = Path.GetExtension(filename);
            if (tempExt.Length > 0)
                fileExtension = tempExt;

            Init();

            sb = new StringBuilder(WRITE_CHECK_COUNT);
        }

        public LogFile(string filename, int maxFileCount, int maxFileSize)
            :
            this(filename, maxFileCount, maxFileSize, true)
        {
        }

        public LogFile(string filename, int maxFileCount)
            :
            this(filename, maxFileCount, 1048576, true)
        {
        }

        public LogFile(string filename)
            :
            this(filename, 15, 1048576, true)
        {
        }

        public LogFile(string filename, bool writeNewInstanceText)
            :
            this(filename, 15, 1048576, writeNewInstanceText)
        {
        }

        void Init()
        {
            InitFileIndex();
            InitNewWriter(true);
        }

        /// <summary>
        /// Continues in the existing file with the smallest size, so a restart reuses the least
        /// filled file. If none of the indexed files exist, index 1 is kept. A file of
        /// Int32.MaxValue bytes or more is never chosen.
        /// </summary>
        void InitFileIndex()
        {
            string filename = "";
            fileIndex = 1;
            long smallestFileSize = Int32.MaxValue;

            for (int i = 1; i <= maxFileCount; ++i)
            {
                filename = GetFilename(baseFilename, i);
                if (File.Exists(filename))
                {
                    FileInfo fi = new FileInfo(filename);
                    if (fi.Length < smallestFileSize)
                    {
                        fileIndex = i;
                        smallestFileSize = fi.Length;
                    }
                }
            }
        }

        /// <summary>
        /// An existing writer means this is a rotation, so the index advances. The first call, from
        /// Init, keeps the index chosen by InitFileIndex. Rotations pass append false, so the next
        /// file in the cycle is emptied before reuse.
        /// </summary>
        void InitNewWriter(bool append)
        {
            if(Writer != null)
            {
                Writer.Close();
                Writer.Dispose();
                UpdateFileIndex();
            }

            currentFilename = GetFilename(baseFilename, fileIndex);

            Writer = new StreamWriter(currentFilename, append);
            Writer.AutoFlush = true;
            if(writeNewInstanceText)
                WriteLine(Environment.NewLine + "new Instance: " + DateTime.Now);
        }
        void UpdateFileIndex()
        {
            // Cycles through 1..maxFileCount: with 3 files, index 3 becomes (3 % 3) + 1 = 1 and
            // index 1 becomes 2.
            fileIndex = (fileIndex % maxFileCount) + 1;
        }

        void CheckFileSize()
        {
            FileInfo fi = new FileInfo(currentFilename);
            // A maxFileSize of zero or less turns rotation off. Because the size is only checked
            // here, a file can grow past the limit by the lines written since the last check.
            if (maxFileSize > 0 && fi.Length > maxFileSize)
            {
                InitNewWriter(false);
            }
        }

        string GetFilename(string baseFilename, int fileIndex)
        {
            // With a single file no index is added, so each rotation overwrites the same name.
            if (maxFileCount > 1)
                return baseFilename + "_" + fileIndex + fileExtension;
            else
                return baseFilename + fileExtension;
        }

        public void WriteLine(string text)
        {
            writeCount++;
            // The size is checked on the 101st call and every 101 calls after that. writeCount is
            // reset before CheckFileSize, so the banner a rotation writes through WriteLine counts
            // as the first write of the new interval.
            if (writeCount > WRITE_CHECK_COUNT)
            {
                writeCount = 0;
                CheckFileSize();
            }

            Writer.WriteLine(text);
        }

        public void startRecord() // starts building a new record
        {
            sb.Length = 0;
        }

        public void addField(string text) // add a new field to the existing/new record
        {
            sb.Append(text);
            // Every field is followed by ", ", so fields "a" and "b" give the line "a, b, ".
            sb.Append(", ");
        }

        public void endRecord() // dumps the record
        {
            // The builder is not cleared here, so startRecord must run before the next record or
            // its fields are appended to this one.
            WriteLine(sb.ToString());
        }
        public void Dispose()
        {
            if (Writer != null)
            {
                Writer.Close();
                Writer.Dispose();
            }
        }

    }
}
