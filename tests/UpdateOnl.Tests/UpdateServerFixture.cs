using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpdateOnl.Tests
{
    /// <summary>
    /// Runs the update-server stand-in on 127.0.0.1 over a folder of its own, points WebRequest's proxy at it,
    /// and lays the program's Update files under Application.StartupPath, as the program finds them.
    /// </summary>
    public class UpdateServerFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "updateonl-" + Guid.NewGuid().ToString("N"));
        public readonly string UpdateFolder = Path.Combine(Application.StartupPath, "Update");
        /// <summary>
        /// This name matches the top folder of the entries that ServeZip writes, so extracting the
        /// zip under StartupPath puts the files here.
        /// </summary>
        public readonly string Extracted = Path.Combine(Application.StartupPath, "UpdateOnlTest");
        private readonly string testFolder = AppDomain.CurrentDomain.BaseDirectory;
        private readonly Process server;

        public UpdateServerFixture()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "files"));
            // Binding port 0 lets the system pick a free port; the listener is stopped at once so
            // the server process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = Process.Start(new ProcessStartInfo("python3", "server.py " + port + " " + Folder)
            { WorkingDirectory = testFolder, UseShellExecute = false });
            // Tries to connect up to 101 times, 100 ms apart, about ten seconds in all, and
            // rethrows the last SocketException if the server never answers.
            for (int i = 0; ; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); break; }
                catch (SocketException) { if (i == 100) throw; Thread.Sleep(100); }
            }
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        /// <summary>Serves an update.xml with an entry to 1.0.1.0 in files/Update_1.0.1.0.zip for each old version, its ID the index.</summary>
        public void ServeUpdateXml(params string[] oldVersions)
        {
            string entries = "";
            for (int i = 0; i < oldVersions.Length; i++)
                entries += "<NewUpdate ID=\"" + i + "\"><OldVersion>" + oldVersions[i] + "</OldVersion><NewVersion>1.0.1.0</NewVersion>" +
                    "<SoftType>SaleWarehouse</SoftType><UpdateLink>http://update.example/files</UpdateLink><ZipName>Update_1.0.1.0</ZipName></NewUpdate>";
            File.WriteAllText(Path.Combine(Folder, "update.xml"), "<Update><Application ID=\"SaleWarehouse\">" + entries + "</Application></Update>");
        }

        /// <summary>Serves files/Update_1.0.1.0.zip with two files under UpdateOnlTest/.</summary>
        public void ServeZip()
        {
            string path = Path.Combine(Folder, "files", "Update_1.0.1.0.zip");
            // ZipArchiveMode.Create opens the path with FileMode.CreateNew, so an archive left by
            // an earlier call must be deleted first.
            File.Delete(path);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("UpdateOnlTest/readme.txt").Open())) writer.Write("1.0.1.0");
                using (var writer = new StreamWriter(zip.CreateEntry("UpdateOnlTest/bin/app.txt").Open())) writer.Write("app");
            }
        }

        /// <summary>Lays the shipped Update files beside the program, as a fresh install has them.</summary>
        public void Install()
        {
            // Deleting the whole folder removes what earlier tests left there, such as a
            // downloaded zip or a recorded version.
            if (Directory.Exists(UpdateFolder)) Directory.Delete(UpdateFolder, true);
            Directory.CreateDirectory(UpdateFolder);
            foreach (string file in Directory.GetFiles(Path.Combine(testFolder, "Update")))
                File.Copy(file, Path.Combine(UpdateFolder, Path.GetFileName(file)), true);
        }

        public static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out");
                // DoEvents pumps the Windows Forms message queue, so work that the forms post to
                // the test thread can run during the wait.
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            server.Kill();
            Directory.Delete(Folder, true);
            Directory.Delete(UpdateFolder, true);
            if (Directory.Exists(Extracted)) Directory.Delete(Extracted, true);
        }
    }
}
