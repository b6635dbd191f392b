/*
 * Checks on a background thread whether an update is available. After confirming connectivity, it
 * fetches an XML manifest over HTTP, turns each NewUpdate entry for this application's update type
 * into an UpdateFile, and picks the entry whose OldVersion matches the installed version. Results
 * go out through three events: status text, the chosen UpdateFile, and a flag that enables a
 * button. RunInit calls ReadFileXMLOnWeb before CheckVersion, because CheckVersion iterates the
 * list that ReadFileXMLOnWeb fills.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Xml;
using System.IO;
using System.Windows;
using Perfect.UpdateOnline.Internet;

namespace Perfect.UpdateOnline.Process
{
    public class ProcessInitUpdate
    {
        #region ATT

        /// <summary>
        /// Null until ReadFileXMLOnWeb has run; calling CheckVersion earlier throws
        /// NullReferenceException.
        /// </summary>
        List<UpdateFile> UpdateFiles;
        Thread _thread;


        #endregion

        #region Delegate
        public delegate void StatusStringEventHander(string str);
        public event StatusStringEventHander StatusString;
        public delegate void StatusButtonEventHander(bool isEnable);
        public event StatusButtonEventHander StatusButton;
        public delegate void SendObjectEventHander(object o);
        public event SendObjectEventHander SendObject;
        private void InvokeSendObject(object o)
        {
            if (SendObject == null) return;
            SendObject(o);
        }
        private void InvokeStatusButton(bool isEnable)
        {
            if (StatusButton == null) return;
            StatusButton(isEnable);
        }
        private void InvokeStatusString(string str)
        {
            if (StatusString == null) return;
            StatusString(str);

        }
        #endregion

        public bool CheckConnectNetWork()
        {
            return Internet.Internet.IsConnectedToInternet();
        }

        public void ReadFileXMLOnWeb()
        {
            // Example: an update type of "A" gives Update/Application[@ID='A']/NewUpdate, which
            // selects only that application's entries.
            string xpath = "Update/Application[@ID='" + UpdateInfo.ReadUpdateType() + "']/NewUpdate";

           
            var httpReq = WebRequest.Create("http://update.example/update.xml") as HttpWebRequest;

            using (var httpResponse = httpReq.GetResponse() as HttpWebResponse)
            {
                InvokeStatusString("... Đang kết nối tới update.example");
                
                var streamResponse = new StreamReader(httpResponse.GetResponseStream());
                // The whole response is parsed into memory before any node is selected.
                var xpathDoc = new System.Xml.XPath.XPathDocument(streamResponse);

                var xpathNavigator = xpathDoc.CreateNavigator();
                System.Threading.Thread.Sleep(2000);
                Console.WriteLine(xpath);
                InvokeStatusString(".... Đang kiểm tra phiên bản.");
                var newUpdateNodes = xpathNavigator.Select(xpath);
                System.Threading.Thread.Sleep(1000);

                // The list capacity is set from the node count, and the list is replaced on every
                // call.
                UpdateFiles = new List<UpdateFile>(newUpdateNodes.Count);

                while (newUpdateNodes.MoveNext())
                {
                    var updateFile = new UpdateFile();
                    // Only child elements with the five known names are copied, and other elements
                    // are ignored. If a name repeats, the last value wins; a missing element
                    // leaves its property unset.
                    foreach (System.Xml.XPath.XPathNavigator node in newUpdateNodes.Current.SelectChildren(System.Xml.XPath.XPathNodeType.Element))
                    {

                        switch (node.Name)
                        {
                            case "OldVersion":
                                updateFile.OldVersion = node.Value;
                                break;
                            case "NewVersion":
                                updateFile.NewVersion = node.Value;
                                break;
                            case "SoftType":
                                updateFile.SoftType = node.Value;
                                break;
                            case "UpdateLink":
                                updateFile.UpdateLink = node.Value;
                                break;
                            case "ZipName":
                                updateFile.ZipName = node.Value;
                                break;
                        }
                        

                    }
                    // A clone is used so that moving to the attribute does not move the iterator's
                    // current node. Id takes the first attribute, whatever its name, or null when
                    // there are none.
                    var attribute = newUpdateNodes.Current.Clone();
                    updateFile.Id = attribute.MoveToFirstAttribute() ? attribute.Value : null;
                    
                    UpdateFiles.Add(updateFile);


                  
                }




            }
        }

        public UpdateFile CheckVersion()
        {
            UpdateFile uf=null;
            // The loop has no break, so the last match wins. If two entries both have OldVersion
            // "1.0" and the installed version is "1.0", the second entry is returned. Comparison
            // is exact string equality.
            foreach(UpdateFile u in UpdateFiles)
            {
                InvokeStatusString("... Đang kiểm tra bản cập nhật.");
                System.Threading.Thread.Sleep(500);
                
                if (u.OldVersion == UpdateInfo.ReadVersion())
                {
                    uf = u;
                    InvokeStatusString(".... Đã tìm thấy bản cập nhật.");
                    System.Threading.Thread.Sleep(500);
                }

            }
            return uf;
        }

        public void Start()
        {
            // Each call starts a new thread that runs RunInit.
            _thread = new Thread(new ThreadStart(RunInit));
            _thread.Start();
        }

        public void RunInit()
        {
         
                // Without connectivity only a status message is sent, and the button is never
                // enabled.
                if (!CheckConnectNetWork())
                {
                    InvokeStatusString("Không thể ra Internet");

                }
                else
                {
                    try
                    {
                        // Only WebException is handled here; other exceptions, such as XML parsing
                        // errors, are not caught in this method.
                        ReadFileXMLOnWeb();
                    }
                    catch (WebException)
                    {
                        InvokeStatusString("Không thể kết nối tới update.example");
                        return;
                    }

                    UpdateFile uf = CheckVersion();
                    // CheckVersion runs a second time only to choose the branch. Each call emits
                    // its own status messages and delays, and it is uf from the first call that
                    // gets sent.
                    if (CheckVersion() == null)
                    {
                        InvokeStatusString("Không tìm thấy bản cập nhật nào cho phiên bản này.");


                    }
                    else
                    {

                        InvokeStatusString("Bản cập nhật cho phiên bản này là " + uf.NewVersion);
                        // Listeners receive the UpdateFile before the button is enabled.
                        InvokeSendObject(uf);
                        InvokeStatusButton(true);


                    }
                }
             
        }

        public void Close()
        {
            // Aborts the worker thread only if it is still running.
            if (_thread.IsAlive) _thread.Abort();
        }

    }
}
