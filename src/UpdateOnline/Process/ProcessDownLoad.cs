/*
 * Downloads an update zip over HTTP on a worker thread into an Update folder under the startup
 * directory, then unpacks it with ZipForge. Start creates the thread that runs DownLoad. DownLoad
 * streams the response into a local file and raises status, total-size and progress events; only
 * when no error has been flagged does its finally block call ExtractZip, which extracts the files,
 * records the update and deletes the zip. The isError field is shared by DownLoad, its catch and
 * finally blocks, and Close, and it decides whether extraction happens. All events are raised on
 * the worker thread, so handlers run on that thread.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using ComponentAce.Compression.ZipForge;
using System.Windows.Forms;
using Perfect.UpdateOnline.Process;

namespace Perfect.UpdateOnline.Process
{
    public class ProcessDownLoad
    {
        #region ATt

        /// <summary>
        /// Chunk size for every response read in this class, and the file buffer size in
        /// MyDownloadFile.
        /// </summary>
        const int BufferSize = 16384;
        private byte[] _downloadedData;
        private Thread _thrDownload;
        private Stream _streamResponse;
        private Stream _streamLocal;
        private HttpWebRequest _httpWebRequest;
        private HttpWebResponse _httpWebResponse;
        static int _percentProgress;
        MemoryStream _memStream;
        private WebRequest _webRequest;
        private WebResponse _webResponse;
        private UpdateFile _updateFile;
        private FileStream _fileStream;
        /// <summary>
        /// Set by a failed request, a short download, an exception in DownLoad, or Close. Once it
        /// is true, DownLoad's finally block skips extraction. Nothing here sets it back to false.
        /// </summary>
        private bool isError = false;
        #endregion

        #region Delegate

        public delegate void ExtractFileEventHander(string status);
        public event ExtractFileEventHander ExtractFile;

        public delegate void DownLoadStatusEventHander(DownloaderState state);
        public event DownLoadStatusEventHander DownLoadStatus;
       
        public delegate void SendTotalSizeEventHander(long size);
        public event SendTotalSizeEventHander SendTotalSize;

        public delegate void UpdateProcCallbackEventHander(long bytesRead, long totalBytes);
        public event UpdateProcCallbackEventHander UpdateProcCallback;

        /// <summary>
        /// Each Invoke helper raises its event only when a handler is attached, so callers can fire
        /// events without checking first.
        /// </summary>
        private void InvokeExtractFile(string status)
        {
            if (ExtractFile == null) return;
            ExtractFile(status);
        }

        private void InvokeDownLoadStatus(DownloaderState state)
        {
            if (DownLoadStatus == null) return;
            DownLoadStatus(state);
        }

        private void InvokeSendTotalSize(long size)
        {
            if (SendTotalSize == null) return;
            SendTotalSize(size);
        }

        private void InvokeUpdateProcCallback(long bytesRead, long totalBytes)
        {
            if (UpdateProcCallback == null) return;
            UpdateProcCallback(bytesRead, totalBytes);
        }
        #endregion


        /// <summary>
        /// Tải file về 
        /// </summary>
        /// <param name="obj">UpdateFile</param>
        public void Start(UpdateFile obj)
        {
            // A new thread is created on each call, and obj is passed through to DownLoad, which
            // casts it to UpdateFile.
            _thrDownload = new Thread(new ParameterizedThreadStart(DownLoad));
            _thrDownload.Start(obj);
        }

        public void DownLoad(object obj)
        {
            _updateFile = (UpdateFile)obj;
            // Example: UpdateLink "X" and ZipName "pkg" give the URL "X/pkg.zip" and the local
            // file StartupPath\Update\pkg.zip.
            string pathHttp = _updateFile.UpdateLink + "/" + _updateFile.ZipName + ".zip";
            string pathLocal = Application.StartupPath + "\\Update\\" + _updateFile.ZipName + ".zip";

            CreateFolder(Application.StartupPath + "\\Update");
            // The local file is created or truncated before the try block, so if this open fails
            // the exception leaves DownLoad without reaching the catch block.
            _streamLocal = new FileStream(pathLocal, FileMode.Create, FileAccess.Write, FileShare.None);


            try
            {

                // Together with the sleeps before the size and Prepared events, this adds about
                // four seconds (2000 + 1000 + 1000 ms) before any data is copied.
                Thread.Sleep(2000);

                InvokeDownLoadStatus(DownloaderState.Preparing);


                _webRequest = WebRequest.Create(pathHttp);
                try { 
                _webResponse = _webRequest.GetResponse();
                }
                catch(Exception ex)
                {
                    // On a failed request the status is reported and isError is set before
                    // returning. The finally block still closes the empty local file and skips
                    // extraction.
                    InvokeDownLoadStatus(DownloaderState.EndedWithError);
                    isError = true;
                    return;
                }
                _streamResponse = _webResponse.GetResponseStream();

                // ContentLength is -1 when the server sends no length. In that case the completion
                // check after the loop accepts any size, and progress handlers receive -1 as the
                // total.
                long totalLength = _webResponse.ContentLength;

                Thread.Sleep(1000);
                InvokeSendTotalSize(totalLength);



                var buffer = new byte[BufferSize];

                int bytesRead = 0;
                Thread.Sleep(1000);
                InvokeDownLoadStatus(DownloaderState.Prepared);


                // The loop exits only when Read returns 0, so after a normal exit the completion
                // test depends on the length comparison. For example, a total of 50000 with only
                // 40000 bytes written gives EndedWithError.
                while ((bytesRead = _streamResponse.Read(buffer, 0, buffer.Length)) > 0)
                {
                    _streamLocal.Write(buffer, 0, bytesRead);
                    // The bytes-so-far value comes from the local file length, not from a running
                    // sum. Working is raised once per chunk, so a 1 MB file yields at least 64
                    // events.
                    InvokeUpdateProcCallback(_streamLocal.Length, totalLength);

                    InvokeDownLoadStatus(DownloaderState.Working);

                }



                // if stream ended with all of its length download success, bytesRead = 0
                if (bytesRead == 0 && (totalLength < 0 || _streamLocal.Length == totalLength))
                {
                    InvokeDownLoadStatus(DownloaderState.Ended);

                }
                else
                {
                    // Setting isError here makes the finally block skip ExtractZip for an
                    // incomplete file.
                    InvokeDownLoadStatus(DownloaderState.EndedWithError);
                    isError = true;
                }



            }
            catch (Exception ex)
            {
                // isError may already be true because Close ran and closed the streams, which
                // makes the pending Read or Write throw. The guard keeps a second EndedWithError
                // from being raised in that case.
                if (!isError) InvokeDownLoadStatus(DownloaderState.EndedWithError);
                isError = true;
                if (_streamLocal != null) _streamLocal.Close();
                if (_streamResponse != null) _streamResponse.Close();
                // When DownLoad runs through Start, _thrDownload is the current thread, so this
                // aborts itself. The finally block still runs, and since isError is true it does
                // not extract.
                if (_thrDownload.IsAlive) _thrDownload.Abort();


            }
            finally
            {
                // The finally block runs on every path. Closing a stream that is already closed
                // has no effect, and extraction runs on this worker thread only when no error was
                // flagged.
                if (_streamLocal != null) _streamLocal.Close();
                if (_streamResponse != null) _streamResponse.Close();
                if (!isError)
                {
                    InvokeDownLoadStatus(DownloaderState.PrepareExtract);
                    ExtractZip(pathLocal);
                }
            }





        }
        /// <summary>
        /// Returns true if the folder exists or was created. Any exception is swallowed and gives
        /// false.
        /// </summary>
        public bool CreateFolder(string RootPath)
        {
            bool isCreated = false;
            try
            {
                // If directory does not exist, create it 
                if (!Directory.Exists(RootPath))
                {
                    Directory.CreateDirectory(RootPath);
                }
                isCreated = true;
            }
            catch
            {
            }

            return isCreated;

        }


        /// <summary>
        /// The target folder comes from UpdateInfo.ReadOutFile. A non-empty value such as "data"
        /// targets StartupPath\data, which is created first; if that creation fails, BaseDir is
        /// left unset. An empty value targets StartupPath itself.
        /// </summary>
        public void ExtractZip(string pathLocal)
        {
           
                ComponentAce.Compression.ZipForge.ZipForge archiver = new ComponentAce.Compression.ZipForge.ZipForge();
                try
                {
                    
                    archiver.FileName = pathLocal;


                    archiver.OpenArchive(FileMode.Open);
                    // The handler is attached before ExtractFiles, so each extracted file reports
                    // progress through ExtractFile.
                    archiver.OnFileProgress += new ComponentAce.Compression.Archiver.BaseArchiver.OnFileProgressDelegate(archiver_OnFileProgress);

                    string outFile = UpdateInfo.ReadOutFile();
                    if (!string.IsNullOrEmpty(outFile))
                    {
                        if (CreateFolder(Application.StartupPath + "\\" + UpdateInfo.ReadOutFile()))
                        {
                            archiver.BaseDir = Application.StartupPath + "\\" + UpdateInfo.ReadOutFile();
                        }

                    }
                    else
                    {
                        archiver.BaseDir = Application.StartupPath;
                    }
                    archiver.ExtractFiles("*.*");

                    archiver.CloseArchive();

                    // The update is recorded only after extraction and CloseArchive succeed. An
                    // ArchiverException jumps to the catch block, which skips both the record and
                    // the deletion of the zip.
                    UpdateInfo.WriteRecordUpdate(_updateFile);
                    if (System.IO.File.Exists(pathLocal))
                    {
                        System.IO.File.Delete(pathLocal);
                        // EndExtract is raised only when the zip still exists and is deleted.
                        InvokeDownLoadStatus(DownloaderState.EndExtract);

                    }

                }

                catch (ComponentAce.Compression.Archiver.ArchiverException ex)
                {
                    // Only ArchiverException is caught here; the message box is shown from the
                    // worker thread.
                    MessageBox.Show("Message: " + ex.Message + "\t Error code: " + ex.ErrorCode);
                }
           
            
            
            
        }



        



        

        private void archiver_OnFileProgress(object sender, string fileName, double progress, TimeSpan timeElapsed, TimeSpan timeLeft, ComponentAce.Compression.Archiver.ProcessOperation operation, ComponentAce.Compression.Archiver.ProgressPhase progressPhase, ref bool cancel)
        {
            // Each progress callback sleeps 500 ms, which slows extraction. Progress is formatted
            // with two decimals, so 42.5 becomes "42.50".
            Thread.Sleep(500);
         
            InvokeExtractFile("... Cập nhật <" + fileName + ">, " + progress.ToString("f2") + "%");



        }

      
       

        /// <summary>
        /// Buffers the whole response in memory and copies it into _downloadedData. Any exception
        /// is swallowed.
        /// </summary>
        private void downloadData(string url)
        {
            _memStream = new MemoryStream();
            _downloadedData = new Byte[0];
            try
            {
                _webRequest = WebRequest.Create(url);
                _webResponse = _webRequest.GetResponse();
                _streamResponse = _webResponse.GetResponseStream();

                byte[] byteBuffer = new byte[BufferSize];

                /* Total downloaded data size */
                int totalDataSize = (int)_webResponse.ContentLength;


                while (true)
                {
                    int bytesRead = _streamResponse.Read(byteBuffer, 0, byteBuffer.Length);
                    if (bytesRead == 0)
                    {

                        break;
                    }
                    _memStream.Write(byteBuffer, 0, bytesRead);

                }
                // On success _downloadedData holds the full body. If an exception occurs first, it
                // stays the zero-length array set at the start.
                _downloadedData = _memStream.ToArray();
                _streamResponse.Close();
                _memStream.Close();
            }
            catch (Exception ex) { }

        }


        public void MyDownloadFile(Uri url, string outputFilePath)
        {
            // The output file is created before the request is made, so a failed request leaves an
            // empty file behind.
            using (FileStream writer = System.IO.File.Create(outputFilePath, BufferSize))
            {
                WebRequest request = WebRequest.Create(url);

                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        byte[] buffer = new Byte[BufferSize];
                        int bytesInStream;
                        do
                        {
                            // Read from response and write to file
                            bytesInStream = stream.Read(buffer, 0, BufferSize);
                            // The last pass writes zero bytes when Read returns 0, which leaves
                            // the file unchanged.
                            writer.Write(buffer, 0, bytesInStream);


                        } while (bytesInStream > 0);


                    }
                }
            }


        }
        


        

        /// <summary>
        /// isError is set before the streams are closed. A running DownLoad therefore neither
        /// extracts nor raises a second error event when its pending Read or Write fails. The
        /// method returns early if Start was never called.
        /// </summary>
        public void Close()
        {
            isError = true;
            if (_streamLocal != null) _streamLocal.Close();
            if (_streamResponse != null) _streamResponse.Close();
            if (_thrDownload == null) return;
            if (_thrDownload.IsAlive) _thrDownload.Abort();

        }

    }
}
