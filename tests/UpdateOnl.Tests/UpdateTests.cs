/*
 * Drives the updater end to end against the fixture's server: the wizard form, the update check of
 * ProcessInitUpdate, and the download and unpacking of ProcessDownLoad, including failed and
 * cut-off downloads. Each test starts from the shipped Update files, whose recorded version is
 * 1.0.0.0. The tests poll with WaitFor, because the check and the download finish after the call
 * that starts them. Controls are found by name or by button text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Perfect.UpdateOnl;
using Perfect.UpdateOnline.Process;
using Xunit;

namespace UpdateOnl.Tests
{
    public class UpdateTests : IClassFixture<UpdateServerFixture>
    {
        private const string NotFound = "Không tìm thấy bản cập nhật nào cho phiên bản này.";
        private readonly UpdateServerFixture server;

        public UpdateTests(UpdateServerFixture server)
        {
            this.server = server;
            // xUnit makes a new instance for every test while sharing one fixture, so each test
            // starts from a fresh Update folder.
            server.Install();
        }

        private static Control Find(Control form, string name)
        {
            // Single throws when no control, or more than one, has the name.
            return form.Controls.Find(name, true).Single();
        }

        private static Button Button(Control parent, string text)
        {
            // Searches depth first: a child is taken if it is a Button with exactly that text,
            // otherwise its own children are searched; the result is null when nothing matches.
            return parent.Controls.OfType<Control>()
                .Select(c => c is Button && c.Text == text ? (Button)c : Button(c, text))
                .FirstOrDefault(b => b != null);
        }

        private static UpdateFile Entry()
        {
            return new UpdateFile { Id = "0", NewVersion = "1.0.1.0", UpdateLink = "http://update.example/files", ZipName = "Update_1.0.1.0" };
        }

        [Fact]
        public void Start_OpensWelcomePageWithInstalledVersion()
        {
            server.ServeUpdateXml("0.9.0.0");
            using (var form = new xfmUpdateOnline())
            {
                UpdateServerFixture.WaitFor(() => Find(form, "lbStatus").Text == NotFound);
                form.Show();
                Assert.Equal("Cập Nhật Trực Tuyến", form.Text);
                Assert.Equal("1.0.0.0", Find(form, "lbVersion").Text);
                Assert.True(Find(form, "welcomePage").Visible);
                Assert.False(Find(form, "completePage").Visible);
                Assert.False(Button(form, "&Đồng ý >").Enabled);
            }
            // Without UpdateFile.xml no installed version is read, so the version label stays
            // empty.
            File.Delete(Path.Combine(server.UpdateFolder, "UpdateFile.xml"));
            using (var form = new xfmUpdateOnline())
            {
                UpdateServerFixture.WaitFor(() => Find(form, "lbStatus").Text == NotFound);
                Assert.Equal("", Find(form, "lbVersion").Text);
            }
        }

        [Fact]
        public void FindUpdate_HandsOnTheEntryOfTheInstalledVersion()
        {
            server.ServeUpdateXml("0.9.0.0", "1.0.0.0", "1.1.0.0");
            var statuses = new List<string>();
            object found = null;
            bool enabled = false;
            var init = new ProcessInitUpdate();
            init.StatusString += s => { lock (statuses) statuses.Add(s); };
            init.SendObject += o => found = o;
            init.StatusButton += e => enabled = e;
            init.Start();
            UpdateServerFixture.WaitFor(() => enabled);
            Assert.Equal("1", ((UpdateFile)found).Id);
            Assert.Equal("Update_1.0.1.0", ((UpdateFile)found).ZipName);
            lock (statuses) Assert.Equal("Bản cập nhật cho phiên bản này là 1.0.1.0", statuses.Last());
            // With update.xml gone, the next check must end on the connection-failure status that
            // names update.example.
            File.Delete(Path.Combine(server.Folder, "update.xml"));
            var failing = new ProcessInitUpdate();
            failing.StatusString += s => { lock (statuses) statuses.Add(s); };
            failing.Start();
            UpdateServerFixture.WaitFor(() => { lock (statuses) return statuses.Last() == "Không thể kết nối tới update.example"; });
        }

        [Fact]
        public void Download_UnpacksTheZipBesideTheProgramAndRecordsTheVersion()
        {
            server.ServeZip();
            var states = new List<DownloaderState>();
            var lines = new List<string>();
            var download = new ProcessDownLoad();
            string copy = Path.GetTempFileName();
            // MyDownloadFile on its own copies the URL to a local path, which is checked here byte
            // for byte against the served zip.
            download.MyDownloadFile(new Uri("http://update.example/files/Update_1.0.1.0.zip"), copy);
            Assert.Equal(File.ReadAllBytes(Path.Combine(server.Folder, "files", "Update_1.0.1.0.zip")), File.ReadAllBytes(copy));
            File.Delete(copy);
            download.DownLoadStatus += s => { lock (states) states.Add(s); };
            download.ExtractFile += l => { lock (lines) lines.Add(l); };
            download.Start(Entry());
            UpdateServerFixture.WaitFor(() => { lock (states) return states.Contains(DownloaderState.EndExtract); });
            Assert.Equal("1.0.1.0", File.ReadAllText(Path.Combine(server.Extracted, "readme.txt")));
            Assert.Equal("app", File.ReadAllText(Path.Combine(server.Extracted, "bin", "app.txt")));
            // There is one ExtractFile line per file in the zip; afterwards the new version is
            // recorded and the zip is gone from the Update folder.
            Assert.Equal(2, lines.Count);
            Assert.Equal("1.0.1.0", UpdateInfo.ReadVersion());
            Assert.False(File.Exists(Path.Combine(server.UpdateFolder, "Update_1.0.1.0.zip")));
        }

        private static void DownloadUntilItEndsWithError()
        {
            var states = new List<DownloaderState>();
            var download = new ProcessDownLoad();
            download.DownLoadStatus += s => { lock (states) states.Add(s); };
            download.Start(Entry());
            UpdateServerFixture.WaitFor(() => { lock (states) return states.Contains(DownloaderState.EndedWithError); });
        }

        [Fact]
        public void Download_ThatFails_EndsWithErrorAndRecordsNothing()
        {
            // Three failures in turn: the zip is missing on the server, the Update folder is
            // missing, and the response is cut short. None of them may record a new version, and
            // with the Update folder gone ReadVersion gives an empty string.
            File.Delete(Path.Combine(server.Folder, "files", "Update_1.0.1.0.zip"));
            DownloadUntilItEndsWithError();
            Assert.Equal("1.0.0.0", UpdateInfo.ReadVersion());

            Directory.Delete(server.UpdateFolder, true);
            DownloadUntilItEndsWithError();
            Assert.Equal("", UpdateInfo.ReadVersion());

            // a server that announces twice the zip, sends it and then resets the connection, then closes the next one
            server.Install();
            server.ServeZip();
            byte[] zip = File.ReadAllBytes(Path.Combine(server.Folder, "files", "Update_1.0.1.0.zip"));
            var dropping = new TcpListener(IPAddress.Loopback, 0);
            dropping.Start();
            new Thread(() =>
            {
                foreach (bool reset in new[] { true, false })
                {
                    Socket client = dropping.AcceptSocket();
                    client.Receive(new byte[4096]);
                    // The header announces twice the zip's length but the zip is sent only once,
                    // so the body always falls short by a whole zip.
                    client.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + 2 * zip.Length + "\r\n\r\n"));
                    client.Send(zip);
                    Thread.Sleep(500);
                    // Linger on with a zero timeout makes Close reset the connection; the second
                    // round closes normally, so both an abort and an early end are tried.
                    client.LingerState = new LingerOption(reset, 0);
                    client.Close();
                }
            }).Start();
            // The fixture's proxy is restored in finally so later tests still reach the fixture's
            // server.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://" + dropping.LocalEndpoint);
            try
            {
                DownloadUntilItEndsWithError();
                Assert.Equal("1.0.0.0", UpdateInfo.ReadVersion());
                DownloadUntilItEndsWithError();
                Assert.Equal("1.0.0.0", UpdateInfo.ReadVersion());
            }
            finally { WebRequest.DefaultWebProxy = proxy; dropping.Stop(); }
        }

        /// <summary>Opens the wizard as Program does, waits for the update to be found and presses Next.</summary>
        private xfmUpdateOnline StartDownloadInTheWizard()
        {
            server.ServeUpdateXml("1.0.0.0");
            server.ServeZip();
            var form = new xfmUpdateOnline();
            // Next is found before Show and polled until the check enables it. The form must be
            // shown before PerformClick, which does nothing on a button that cannot be selected.
            Button next = Button(form, "&Đồng ý >");
            UpdateServerFixture.WaitFor(() => next.Enabled);
            form.Show();
            next.PerformClick();
            return form;
        }

        [Fact]
        public void Finish_AfterTheInstall_ClosesTheWindow()
        {
            var form = StartDownloadInTheWizard();
            // The wizard moves to the completion page as soon as Next is clicked; a non-empty
            // lbFinalStatus marks the end of the install.
            Assert.True(Find(form, "completePage").Visible);
            UpdateServerFixture.WaitFor(() => Find(form, "lbFinalStatus").Text != "");
            Button(form, "&Hoàn Tất").PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void Close_DuringTheDownload_StopsItsThread()
        {
            var form = StartDownloadInTheWizard();
            // Reads the private fields processDownLoad and _thrDownload by reflection, so renaming
            // either field breaks this test.
            var download = (ProcessDownLoad)typeof(xfmUpdateOnline).GetField("processDownLoad", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            var thread = (Thread)typeof(ProcessDownLoad).GetField("_thrDownload", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(download);
            // Waits until the zip appears in the Update folder, so the form closes while the
            // download is running; the thread must then end within a second and leave the version
            // at 1.0.0.0.
            UpdateServerFixture.WaitFor(() => File.Exists(Path.Combine(server.UpdateFolder, "Update_1.0.1.0.zip")));
            form.Close();
            Assert.True(thread.Join(1000));
            Assert.Equal("1.0.0.0", UpdateInfo.ReadVersion());
        }
    }
}
