/*
 * A two-page wizard runs an online update. On construction it shows the installed version from
 * UpdateInfo, subscribes to ProcessInitUpdate events and starts that process, which reports status
 * text, sets whether Next is allowed and hands over an UpdateFile. Clicking Next deletes any
 * leftover zip for that file, attaches ProcessDownLoad handlers and starts the download. The
 * download's callbacks update the progress bar, size and status labels on the completion page,
 * switching to the UI thread when called from another thread. Finish closes the form only after
 * the EndExtract state has been reported, and cancelling or closing stops the download process.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Perfect.UpdateOnline.Cryp;
using Perfect.UpdateOnline.Process;

namespace Perfect.UpdateOnl
{
    public class xfmUpdateOnline : XtraForm
    {
        private DevExpress.XtraWizard.WizardControl wcUpdate;
        private DevExpress.XtraWizard.WelcomeWizardPage welcomePage;
        private DevExpress.XtraWizard.CompletionWizardPage completePage;
        private LabelControl labelControl3;
        private LabelControl lbStatus;
        private LabelControl lbVersion;
        private LabelControl lbCurrentVersion;
        private LabelControl lbFinalStatus;
        private LabelControl lbExtractStatus;
        private LabelControl lbProcesstext;
        private LabelControl lbSizeStatus;
        private LabelControl labelControl2;
        private LabelControl lbSize;
        private ProgressBarControl progressBar;
        private IContainer components = null;
        /// <summary>
        /// Created together with the form and reused; its handlers are attached in
        /// wcUpdate_NextClick.
        /// </summary>
        ProcessDownLoad processDownLoad = new ProcessDownLoad();
        /// <summary>
        /// Set by processInitUpdate_SendObject. wcUpdate_NextClick reads its ZipName with no null
        /// check, and welcomePage starts with AllowNext false, so Next is reachable only after
        /// StatusButton enables it.
        /// </summary>
        private Perfect.UpdateOnline.Process.UpdateFile _updateFile;
        private Perfect.UpdateOnline.Process.ProcessInitUpdate processInitUpdate;
        /// <summary>
        /// Percentage points the bar still has to advance, recomputed on each progress callback.
        /// </summary>
        private int percentProgress = 0;
        /// <summary>
        /// 1048576 is 1024 * 1024, so dividing a byte count by it gives whole megabytes, truncated;
        /// for example, 5,500,000 bytes shows as 5 MB.
        /// </summary>
        int byteSize = 1048576;

        public delegate void EnableButtonEventHander(bool isEn);
        public event EnableButtonEventHander EnableButton;

        public xfmUpdateOnline()
        {
            InitializeComponent();
            lbVersion.Text = UpdateInfo.ReadVersion();
            processInitUpdate = new Perfect.UpdateOnline.Process.ProcessInitUpdate();
            processInitUpdate.StatusString += new Perfect.UpdateOnline.Process.ProcessInitUpdate.StatusStringEventHander(processInitUpdate_StatusString);
            processInitUpdate.StatusButton += new Perfect.UpdateOnline.Process.ProcessInitUpdate.StatusButtonEventHander(processInitUpdate_StatusButton);
            processInitUpdate.SendObject += new Perfect.UpdateOnline.Process.ProcessInitUpdate.SendObjectEventHander(processInitUpdate_SendObject);
            // Forces the window handle to exist before the background process starts, so
            // InvokeRequired, Invoke and BeginInvoke in the callbacks have a handle to marshal to
            // even if events arrive before the form is shown.
            CreateHandle();
            // Started only after all three handlers are attached, so no early event is lost.
            processInitUpdate.Start();
        }

        void processInitUpdate_SendObject(object o)
        {
            // The cast throws InvalidCastException if the sent object is not an UpdateFile.
            _updateFile = (Perfect.UpdateOnline.Process.UpdateFile)o;
        }

        void processInitUpdate_StatusButton(bool isEnable)
        {
            if (InvokeRequired)
            {
                Perfect.UpdateOnline.Process.ProcessInitUpdate.StatusButtonEventHander e = processInitUpdate_StatusButton;
                // BeginInvoke queues the call and returns without waiting for the UI thread.
                this.BeginInvoke(e, new object[] { isEnable });
            }
            else
            {
                welcomePage.AllowNext = isEnable;
            }
        }

        void processInitUpdate_StatusString(string str)
        {
            if (lbStatus.InvokeRequired)
            {
                Perfect.UpdateOnline.Process.ProcessInitUpdate.StatusStringEventHander e = processInitUpdate_StatusString;
                // Invoke blocks the calling thread until the label has been updated on the UI
                // thread.
                this.Invoke(e, new object[] { str });
            }
            else
            {
                lbStatus.Text = str;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windown Designer
        /// <summary>
        /// Builds welcomePage (version, status, Next disabled by default) and completePage
        /// (progress bar, size and status labels), and wires the Next, Finish, Cancel and
        /// FormClosing handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.wcUpdate = new DevExpress.XtraWizard.WizardControl();
            this.welcomePage = new DevExpress.XtraWizard.WelcomeWizardPage();
            this.lbStatus = new DevExpress.XtraEditors.LabelControl();
            this.lbVersion = new DevExpress.XtraEditors.LabelControl();
            this.lbCurrentVersion = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.completePage = new DevExpress.XtraWizard.CompletionWizardPage();
            this.lbFinalStatus = new DevExpress.XtraEditors.LabelControl();
            this.lbExtractStatus = new DevExpress.XtraEditors.LabelControl();
            this.lbProcesstext = new DevExpress.XtraEditors.LabelControl();
            this.lbSizeStatus = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.lbSize = new DevExpress.XtraEditors.LabelControl();
            this.progressBar = new DevExpress.XtraEditors.ProgressBarControl();
            ((System.ComponentModel.ISupportInitialize)(this.wcUpdate)).BeginInit();
            this.wcUpdate.SuspendLayout();
            this.welcomePage.SuspendLayout();
            this.completePage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // wcUpdate
            // 
            this.wcUpdate.CancelText = "Huỷ bỏ";
            this.wcUpdate.Controls.Add(this.welcomePage);
            this.wcUpdate.Controls.Add(this.completePage);
            this.wcUpdate.FinishText = "&Hoàn Tất";
            this.wcUpdate.Name = "wcUpdate";
            this.wcUpdate.NextText = "&Đồng ý >";
            this.wcUpdate.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this.welcomePage,
            this.completePage});
            this.wcUpdate.Text = "Phần Mềm Quản Lý Kho Bán Hàng";
            this.wcUpdate.WizardStyle = DevExpress.XtraWizard.WizardStyle.WizardAero;
            this.wcUpdate.FinishClick += new System.ComponentModel.CancelEventHandler(this.wcUpdate_FinishClick);
            this.wcUpdate.NextClick += new DevExpress.XtraWizard.WizardCommandButtonClickEventHandler(this.wcUpdate_NextClick);
            this.wcUpdate.CancelClick += new System.ComponentModel.CancelEventHandler(this.wcUpdate_CancelClick);
            // 
            // welcomePage
            // 
            this.welcomePage.AllowNext = false;
            this.welcomePage.Controls.Add(this.lbStatus);
            this.welcomePage.Controls.Add(this.lbVersion);
            this.welcomePage.Controls.Add(this.lbCurrentVersion);
            this.welcomePage.Controls.Add(this.labelControl3);
            this.welcomePage.Name = "welcomePage";
            this.welcomePage.Size = new System.Drawing.Size(438, 142);
            this.welcomePage.Text = "Tìm Bản Cập Nhật Mới";
            // 
            // lbStatus
            // 
            this.lbStatus.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.lbStatus.Appearance.Options.UseFont = true;
            this.lbStatus.Location = new System.Drawing.Point(3, 37);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(112, 16);
            this.lbStatus.TabIndex = 14;
            this.lbStatus.Text = "... Chuẩn bị kết nối ";
            // 
            // lbVersion
            // 
            this.lbVersion.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.lbVersion.Appearance.Options.UseFont = true;
            this.lbVersion.Location = new System.Drawing.Point(129, 3);
            this.lbVersion.Name = "lbVersion";
            this.lbVersion.Size = new System.Drawing.Size(36, 16);
            this.lbVersion.TabIndex = 13;
            this.lbVersion.Text = "?.?.?.?";
            // 
            // lbCurrentVersion
            // 
            this.lbCurrentVersion.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.lbCurrentVersion.Appearance.Options.UseFont = true;
            this.lbCurrentVersion.Location = new System.Drawing.Point(3, 3);
            this.lbCurrentVersion.Name = "lbCurrentVersion";
            this.lbCurrentVersion.Size = new System.Drawing.Size(116, 16);
            this.lbCurrentVersion.TabIndex = 12;
            this.lbCurrentVersion.Text = "Phiên Bản Hiện Tại :";
            // 
            // labelControl3
            // 
            this.labelControl3.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.labelControl3.Appearance.Options.UseFont = true;
            this.labelControl3.Location = new System.Drawing.Point(3, 123);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(359, 16);
            this.labelControl3.TabIndex = 11;
            this.labelControl3.Text = "Nhấn nút < Đồng ý > để bắt đầu tiến trình cập nhật phần mềm";
            // 
            // completePage
            // 
            this.completePage.Controls.Add(this.lbFinalStatus);
            this.completePage.Controls.Add(this.lbExtractStatus);
            this.completePage.Controls.Add(this.lbProcesstext);
            this.completePage.Controls.Add(this.lbSizeStatus);
            this.completePage.Controls.Add(this.labelControl2);
            this.completePage.Controls.Add(this.lbSize);
            this.completePage.Controls.Add(this.progressBar);
            this.completePage.Name = "completePage";
            this.completePage.Size = new System.Drawing.Size(438, 142);
            this.completePage.Text = "Cập Nhật Phần Mềm";
            // 
            // lbFinalStatus
            // 
            this.lbFinalStatus.Location = new System.Drawing.Point(20, 123);
            this.lbFinalStatus.Name = "lbFinalStatus";
            this.lbFinalStatus.Size = new System.Drawing.Size(0, 13);
            this.lbFinalStatus.TabIndex = 13;
            // 
            // lbExtractStatus
            // 
            this.lbExtractStatus.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.lbExtractStatus.Appearance.Options.UseFont = true;
            this.lbExtractStatus.Location = new System.Drawing.Point(20, 100);
            this.lbExtractStatus.Name = "lbExtractStatus";
            this.lbExtractStatus.Size = new System.Drawing.Size(0, 16);
            this.lbExtractStatus.TabIndex = 12;
            // 
            // lbProcesstext
            // 
            this.lbProcesstext.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.lbProcesstext.Appearance.Options.UseFont = true;
            this.lbProcesstext.Location = new System.Drawing.Point(20, 78);
            this.lbProcesstext.Name = "lbProcesstext";
            this.lbProcesstext.Size = new System.Drawing.Size(59, 16);
            this.lbProcesstext.TabIndex = 11;
            this.lbProcesstext.Text = "... Bắt đầu";
            // 
            // lbSizeStatus
            // 
            this.lbSizeStatus.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.lbSizeStatus.Appearance.Options.UseFont = true;
            this.lbSizeStatus.Location = new System.Drawing.Point(118, 6);
            this.lbSizeStatus.Name = "lbSizeStatus";
            this.lbSizeStatus.Size = new System.Drawing.Size(19, 16);
            this.lbSizeStatus.TabIndex = 10;
            this.lbSizeStatus.Text = "0/0";
            // 
            // labelControl2
            // 
            this.labelControl2.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.labelControl2.Appearance.Options.UseFont = true;
            this.labelControl2.Location = new System.Drawing.Point(5, 6);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(99, 16);
            this.labelControl2.TabIndex = 9;
            this.labelControl2.Text = "Dung Lượng Tải :";
            // 
            // lbSize
            // 
            this.lbSize.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.lbSize.Appearance.Options.UseFont = true;
            this.lbSize.Location = new System.Drawing.Point(398, 6);
            this.lbSize.Name = "lbSize";
            this.lbSize.Size = new System.Drawing.Size(28, 16);
            this.lbSize.TabIndex = 8;
            this.lbSize.Text = "0 MB";
            this.lbSize.Visible = false;
            // 
            // progressBar
            // 
            this.progressBar.EditValue = "0";
            this.progressBar.Location = new System.Drawing.Point(2, 29);
            this.progressBar.Name = "progressBar";
            this.progressBar.Properties.ShowTitle = true;
            this.progressBar.Properties.Step = 0;
            this.progressBar.Size = new System.Drawing.Size(435, 34);
            this.progressBar.TabIndex = 7;
            // 
            // xfmUpdateOnline
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(498, 304);
            this.Controls.Add(this.wcUpdate);
            this.Name = "xfmUpdateOnline";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cập Nhật Trực Tuyến";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.xfmUpdateOnline_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.wcUpdate)).EndInit();
            this.wcUpdate.ResumeLayout(false);
            this.welcomePage.ResumeLayout(false);
            this.welcomePage.PerformLayout();
            this.completePage.ResumeLayout(false);
            this.completePage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private void InvokeEnableButton(bool isEn)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the check and the call cannot cause a null call.
            EnableButtonEventHander handler = EnableButton;
            if (handler != null) handler(isEn);
        }
        #region Event
        private void wcUpdate_CancelClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing the form raises FormClosing, which also calls processDownLoad.Close, so on
            // this path the download's Close runs twice.
            this.Close();
            processInitUpdate.Close();
            processDownLoad.Close();
        }

        private void wcUpdate_NextClick(object sender, DevExpress.XtraWizard.WizardCommandButtonClickEventArgs e)
        {
            // The zip lives at StartupPath\ZipName.zip, and an old file with that name is removed
            // before the new download begins.
            if(System.IO.File.Exists(Application.StartupPath + "\\" + _updateFile.ZipName + ".zip"))
            {
                System.IO.File.Delete(Application.StartupPath + "\\" + _updateFile.ZipName + ".zip");
            }
 
                // All four handlers are attached before Start so that no callback from the
                // download is missed.
                processDownLoad.SendTotalSize += new Perfect.UpdateOnline.Process.ProcessDownLoad.SendTotalSizeEventHander(processDownLoad_SendTotalSize);
                processDownLoad.UpdateProcCallback += new ProcessDownLoad.UpdateProcCallbackEventHander(processDownLoad_UpdateProcCallback);
                processDownLoad.DownLoadStatus += new ProcessDownLoad.DownLoadStatusEventHander(processDownLoad_DownLoadStatus);
                processDownLoad.ExtractFile += new ProcessDownLoad.ExtractFileEventHander(processDownLoad_ExtractFile);
                processDownLoad.Start(_updateFile);
        }

        void processDownLoad_ExtractFile(string status)
        {
            // The check uses progressBar but the write goes to lbExtractStatus; both belong to the
            // same UI thread.
            if(progressBar.InvokeRequired)
            {
                Perfect.UpdateOnline.Process.ProcessDownLoad.ExtractFileEventHander handler = processDownLoad_ExtractFile;
                this.Invoke(handler, new object[] { status });
            }else
            {
                lbExtractStatus.Text = status;
            }
        }

        /// <summary>
        /// Holds only the EndExtract state; wcUpdate_FinishClick compares against it to decide
        /// whether Finish may close the form.
        /// </summary>
        DownloaderState _downloaderState;
        void processDownLoad_DownLoadStatus(DownloaderState state)
        {
            if (lbProcesstext.InvokeRequired)
            {
                Perfect.UpdateOnline.Process.ProcessDownLoad.DownLoadStatusEventHander handler = processDownLoad_DownLoadStatus;
                this.Invoke(handler, new object[] { state });
            }else
            {
                // Download states go to lbProcesstext and extract states to lbExtractStatus, and
                // any state not listed leaves the labels unchanged.
                switch(state)
                {
                    case DownloaderState.Preparing:
                        lbProcesstext.Text = "... Đang chuẩn bị tải bản cập nhật";
                        break;
                    case DownloaderState.Prepared:
                        lbProcesstext.Text = ".... Đã chuẩn bị";
                        break;
                    case DownloaderState.EndedWithError:
                        lbProcesstext.Text = "Đường dẫn không hợp lệ, hoặc không tìm thấy bản cập nhật";
                        // After a failed download, allows the user to cancel out of the completion
                        // page.
                        completePage.AllowCancel = true;
                        break;
                    case DownloaderState.Working :
                        lbProcesstext.Text = "... Đang tải bản cập nhật";
                        break;
                    case DownloaderState.Ended:
                        lbProcesstext.Text = ". Đã tải xong";
                        break;
                    case DownloaderState.PrepareExtract:
                        lbExtractStatus.Text = "...Bắt đầu cập nhật";
                        break;
                    case DownloaderState.EndExtract:
                        _downloaderState = state;
                        lbExtractStatus.Text = ". Đã cập nhật xong";
                        lbFinalStatus.Text = "Nhấn nút <Hoàn Tất> để hoàn thành tiến trình cập nhật.";
                        break;
                }
            }
           
        }

        void processDownLoad_UpdateProcCallback(long bytesRead, long totalBytes)
        {
            // Gives the percentage points still to add. For example, 30 MB read of 120 MB is 25,
            // and with the bar at 20 that yields 5. A totalBytes of zero throws
            // DivideByZeroException, and the marshalled call recomputes this value on the UI
            // thread.
            percentProgress = Convert.ToInt32(bytesRead * 100 / totalBytes) - progressBar.Position;
            if (progressBar.InvokeRequired)
            {
                Perfect.UpdateOnline.Process.ProcessDownLoad.UpdateProcCallbackEventHander e = processDownLoad_UpdateProcCallback;
                this.Invoke(e, new object[] { bytesRead, totalBytes });
            }
            else
            {
                // Only a positive difference moves the bar, so stale or repeated callbacks never
                // push it back.
                if(percentProgress>0)
                {
                    progressBar.Increment(percentProgress);
                    // For example, 31,457,280 of 125,829,120 bytes shows as "30/120 MB".
                    lbSizeStatus.Text = (bytesRead / byteSize) + "/" + (totalBytes/byteSize)+" MB";
                    progressBar.Update();
                }
            }

        }

        void processDownLoad_SendTotalSize(long size)
        {
            if(InvokeRequired)
            {
                Perfect.UpdateOnline.Process.ProcessDownLoad.SendTotalSizeEventHander e = processDownLoad_SendTotalSize;
                // BeginInvoke returns at once; the labels are updated later on the UI thread.
                this.BeginInvoke(e, new object[] { size });
            }else
            {
                // lbSize is hidden in the designer, so the visible total is lbSizeStatus, which is
                // reset here to "0/N MB".
                lbSize.Text = (size / byteSize) + " MB";
                lbSizeStatus.Text = "0" + "/" + (size / byteSize) + " MB";
            }

        }

        private void wcUpdate_FinishClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Until EndExtract has been reported, Finish only shows a warning and the form stays
            // open.
            if(_downloaderState != DownloaderState.EndExtract )
            {
                XtraMessageBox.Show("Đang trong tiến trình cập nhật", "Cảnh Báo");
            }else
            {
                this.Close();
            }
        }

        #endregion

        private void xfmUpdateOnline_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Stops the download process whenever the form closes, whatever caused the close.
            processDownLoad.Close();
        }
    }
}
