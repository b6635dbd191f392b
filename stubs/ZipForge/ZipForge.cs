// Stand-in for ComponentAce ZipForge, which no registry here serves: only the members that
// ProcessDownLoad.ExtractZip uses, handing the work on to System.IO.Compression.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace ComponentAce.Compression.Archiver
{
    public enum ProcessOperation
    {
        Extract
    }

    public enum ProgressPhase
    {
        End
    }

    public class ArchiverException : Exception
    {
        public ArchiverException(string message, int errorCode, Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }

    public class BaseArchiver
    {
        public delegate void OnFileProgressDelegate(object sender, string fileName, double progress, TimeSpan timeElapsed,
            TimeSpan timeLeft, ProcessOperation operation, ProgressPhase progressPhase, ref bool cancel);
    }
}

namespace ComponentAce.Compression.ZipForge
{
    using ComponentAce.Compression.Archiver;

    public class ZipForge : BaseArchiver
    {
        private ZipArchive archive;

        public event OnFileProgressDelegate OnFileProgress;

        public string FileName { get; set; }
        public string BaseDir { get; set; }

        public void OpenArchive(FileMode mode)
        {
            FileStream stream = File.Open(FileName, mode);
            try
            {
                // The archive is opened read-only whatever FileMode is given, unlike ZipForge,
                // where a mode such as FileMode.Create makes a new archive to add files to.
                archive = new ZipArchive(stream, ZipArchiveMode.Read);
            }
            catch (InvalidDataException ex)
            {
                stream.Close();
                throw new ArchiverException(FileName + " is not a zip archive: " + ex.Message, 1, ex);
            }
        }

        /// <summary>Extracts the files whose names fit the mask ("*.*" is every file) under BaseDir.</summary>
        public void ExtractFiles(string mask)
        {
            Regex fits = new Regex("^" + Regex.Escape(mask == "*.*" ? "*" : mask).Replace("\\*", ".*").Replace("\\?", ".") + "$",
                RegexOptions.IgnoreCase);
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                if (entry.Name.Length == 0 || !fits.IsMatch(entry.Name)) continue;
                Stopwatch watch = Stopwatch.StartNew();
                string target = Path.Combine(BaseDir, entry.FullName);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entry.ExtractToFile(target, true);
                bool cancel = false;
                if (OnFileProgress != null)
                    OnFileProgress(this, entry.FullName, 100, watch.Elapsed, TimeSpan.Zero, ProcessOperation.Extract, ProgressPhase.End, ref cancel);
                if (cancel) break;
            }
        }

        public void CloseArchive()
        {
            archive.Dispose();
        }
    }
}
