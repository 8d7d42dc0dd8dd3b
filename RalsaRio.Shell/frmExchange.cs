/*
 * Shows the chat window for one exchange topic: an embedded browser loads the topic's talk page
 * from the web server, built from TopicID, ParentID and AtUserID, which are read when the form
 * loads. The page signals the form by navigating to a ralsario: URL, which wb_Navigating catches
 * to flash the window. The form answers the page by calling a named script function through
 * SetWebBrowserSafe, passing one JSON string with a code and a msg. Attachments picked from disk
 * or captured from the screen are checked against type and size limits, announced to the page and
 * then uploaded through wc; the upload's completion is reported to the same script function.
 * Closing the window reports the user offline and removes the form from the main shell form's
 * list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using RalsaRio.Interfaces;
using RalsaRio.Shell.Properties;
using RalsaRio.UI.Controls;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalsaRio.Shell
{
    public class frmExchange : RalsaRioForm
    {

        /// <summary>
        /// Sequential layout mirrors the Win32 FLASHWINFO record that FlashWindowEx reads by
        /// reference, so the field order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FLASHWINFO
        {
            /// <summary>
            /// Win32 requires this to hold the byte size of the structure; FlashWindow fills it
            /// from Marshal.SizeOf.
            /// </summary>
            public uint cbSize;

            public IntPtr hwnd;

            public uint dwFlags;

            public uint uCount;

            public uint dwTimeout;
        }

        /// <summary>
        /// Win32 flash flags, combined bitwise in dwFlags: 3 is caption plus tray, 4 keeps flashing
        /// until a stop call, and 12 keeps flashing until the window comes to the foreground.
        /// </summary>
        public const uint FLASHW_STOP = 0u;

        public const uint FLASHW_CAPTION = 1u;

        public const uint FLASHW_TRAY = 2u;

        public const uint FLASHW_ALL = 3u;

        public const uint FLASHW_TIMER = 4u;

        public const uint FLASHW_TIMERNOFG = 12u;

        /// <summary>
        /// Sent in the talk page URL on Load and, together with parentid, in every online-status
        /// update, so it must be set before the form is shown.
        /// </summary>
        private int topicid;

        private int parentid;

        private int atuserid;

        /// <summary>
        /// Starts null and is assigned only through WC in this class, so a caller must supply it
        /// before an attachment or screenshot upload is started.
        /// </summary>
        private HttpClient wc = null;

        private Thread thread;

        /// <summary>
        /// Designer container, released in Dispose.
        /// </summary>
        private IContainer components = null;

        private WebBrowser wb;

        private PictureBox pbClose;

        private PictureBox pbMin;

        private OpenFileDialog openFileDialog1;

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        public int TopicID
        {
            get
            {
                return topicid;
            }
            set
            {
                topicid = value;
            }
        }

        public int ParentID
        {
            get
            {
                return parentid;
            }
            set
            {
                parentid = value;
            }
        }

        public int AtUserID
        {
            get
            {
                return atuserid;
            }
            set
            {
                atuserid = value;
            }
        }

        public HttpClient WC
        {
            get { return wc; }
            set { wc = value; }
        }

        /// <summary>
        /// The minimize and close picture boxes stand in for the caption buttons (ControlBox is
        /// off): Enter shows the rollover image, Down the pressed image, and Up or Leave restore
        /// the normal image.
        /// </summary>
        private void pbMin_MouseClick(object sender, MouseEventArgs e)
        {
            base.WindowState = FormWindowState.Minimized;
        }

        private void pbMin_MouseEnter(object sender, EventArgs e)
        {
            pbMin.BackgroundImage = Resources.Navigation_Min_RollOver;
        }

        private void pbMin_MouseLeave(object sender, EventArgs e)
        {
            pbMin.BackgroundImage = Resources.Navigation_Min_RollOut;
        }

        private void pbMin_MouseDown(object sender, MouseEventArgs e)
        {
            pbMin.BackgroundImage = Resources.Navigation_Min_Click;
        }

        private void pbMin_MouseUp(object sender, MouseEventArgs e)
        {
            pbMin.BackgroundImage = Resources.Navigation_Min_RollOut;
        }

        private void pbClose_MouseClick(object sender, MouseEventArgs e)
        {
            base.Close();
        }

        private void pbClose_MouseEnter(object sender, EventArgs e)
        {
            pbClose.BackgroundImage = Resources.Navigation_Close_RollOver;
        }

        private void pbClose_MouseLeave(object sender, EventArgs e)
        {
            pbClose.BackgroundImage = Resources.Navigation_Close_RollOut;
        }

        private void pbClose_MouseDown(object sender, MouseEventArgs e)
        {
            pbClose.BackgroundImage = Resources.Navigation_Close_Click;
        }

        private void pbClose_MouseUp(object sender, MouseEventArgs e)
        {
            pbClose.BackgroundImage = Resources.Navigation_Close_RollOut;
        }

        public frmExchange()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Invoke runs the check on the UI thread and waits for it; the window flashes only when
        /// the browser lacks focus, otherwise any flashing is stopped.
        /// </summary>
        private void SetFlashWindow()
        {
            DelSetFlashWindow method = delegate
            {
                this.FlashWindow(!this.wb.Focused);
            };
            this.Invoke(method);
        }

        private delegate void DelSetFlashWindow();

        /// <summary>
        /// Bringing the window forward stops the timer-driven flashing started by
        /// FlashWindow(true).
        /// </summary>
        private void frmExchange_Activated(object sender, EventArgs e)
        {
            FlashWindow(false);
        }

        private void FlashWindow(bool isFlash)
        {
            FLASHWINFO fInfo = default(FLASHWINFO);
            fInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(fInfo));
            fInfo.hwnd = base.Handle;
            if (isFlash)
            {
                // FLASHW_ALL (3) | FLASHW_TIMER (4): caption and taskbar button flash until a
                // stop call, such as the one in Activated.
                fInfo.dwFlags = FLASHW_ALL | FLASHW_TIMER;
            }
            else
            {
                fInfo.dwFlags = FLASHW_STOP;
            }
            // With uint.MaxValue flashes and a zero timeout, Win32 uses the default cursor blink
            // rate; the timer flag then keeps flashing until a stop call.
            fInfo.uCount = uint.MaxValue;
            fInfo.dwTimeout = 0u;
            FlashWindowEx(ref fInfo);
        }

        /// <summary>
        /// Marshals the title change onto the UI thread; DoEvents then pumps pending messages so
        /// the new caption is painted at once.
        /// </summary>
        public string FormTitle
        {
            set
            {
                DelUserInterfaceThread method = delegate
                {
                    this.Text = value;
                };
                this.Invoke(method);
                Application.DoEvents();
            }
        }

        public WebBrowser webBrowser
        {
            get
            {
                return wb;
            }
            set
            {
                wb = value;
            }
        }

        private delegate void DelUserInterfaceThread();

        /// <summary>
        /// Calls the page's script function functionName with the arguments in args. From a worker thread the call
        /// is re-queued with BeginInvoke, so the caller does not wait for the script to run.
        /// </summary>
        public void SetWebBrowserSafe(object browser, string functionName, object[] args)
        {
            WebBrowser webBrowser = (WebBrowser)browser;
            if (browser == webBrowser)
            {
                if (webBrowser.InvokeRequired)
                {
                    base.BeginInvoke(new SetWebBrowserCallback(SetWebBrowserSafe), webBrowser, functionName, args);
                }
                else
                {
                    webBrowser.Document.InvokeScript(functionName, args);
                }
            }
        }

        private delegate void SetWebBrowserCallback(object browser, string functionName, object[] args);

        /// <summary>
        /// Order matters only in that the online-status request reads topicid and parentid; the tab
        /// refresh on the main form is keyed by "exchangetopicdetail" and this window's current
        /// title.
        /// </summary>
        private void frmExchange_FormClosed(object sender, FormClosedEventArgs e)
        {
            UpdateExchangeTalkOnlineStatus(false);
            ((ShellForm) GlobalServices.UIService.MainForm).ExchangeForms.Remove(this);
            ((ShellForm) GlobalServices.UIService.MainForm).RefreshTab("exchangetopicdetail", this.Text);
        }

        /// <summary>
        /// Example: topicid 12, parentid 0, atuserid 5 give
        /// "/exchange/exchangetalk?topicid=12&amp;parentid=0&amp;atuserid=5" after the server URL.
        /// </summary>
        private void frmExchange_Load(object sender, EventArgs e)
        {
            wb.Navigate(GlobalStates.WebServerUrl + "/exchange/exchangetalk?topicid=" + topicid + "&parentid=" + parentid + "&atuserid=" + atuserid);
        }

        /// <summary>
        /// Example: topicid 12, parentid 0, offline produce
        /// {"topicid":12,"parentid":0,"online":false}, passed as the single string argument of the
        /// request.
        /// </summary>
        private void UpdateExchangeTalkOnlineStatus(bool online)
        {
            JObject obj = new JObject();
            obj.Add("topicid", topicid);
            obj.Add("parentid", parentid);
            obj.Add("online", online);
            GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "UpdateExchangeTalkOnlineStatus", new string[] { JsonConvert.SerializeObject(obj) });
        }
        
        /// <summary>
        /// Copies the loaded page's title into the window caption, which FormClosed later passes to
        /// the shell's tab refresh.
        /// </summary>
        private void wb_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            FormTitle = ((WebBrowser)sender).DocumentTitle;
        }

        /// <summary>
        /// UserState is the array set when the upload began: [0] display file name, [1] browser,
        /// [2] script function name. Error wins over Cancelled; success sends code 1 with the file
        /// name as msg.
        /// </summary>
        private void wc_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            JObject jobject = new JObject();
            JObject attach = new JObject();
            object[] state = (object[])e.UserState;
            if (e.Error != null)
            {
                jobject.Add("code", 0);
                jobject.Add("msg", "上传 " + state[0] + " 失败!");
                SetWebBrowserSafe(state[1], state[2].ToString(), new object[] { JsonConvert.SerializeObject(jobject) });
            }
            else if (e.Cancelled)
            {
                jobject.Add("code", 0);
                jobject.Add("msg", "取消上传");
                SetWebBrowserSafe(state[1], state[2].ToString(), new object[] { JsonConvert.SerializeObject(jobject) });
            }
            else
            {
                jobject.Add("code", 1);
                jobject.Add("msg", state[0].ToString());
                SetWebBrowserSafe(state[1], state[2].ToString(), new object[] { JsonConvert.SerializeObject(jobject) });
            }
        }

        private void wc_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Replies to the page's script function host with JSON: code -1 when the dialog is
        /// cancelled, 0 when the file is rejected or fails, and 2 with an attachment object just
        /// before the upload starts. If OK is pressed but the path is empty or missing, no reply is
        /// sent.
        /// </summary>
        private void AddExchangeAttach(object sender, string host, string filepaths, int totalLength)
        {
            JObject jobject = new JObject();
            JObject attach = new JObject();
            try
            {
                // The text before "|" is the dialog label; the rest lists allowed patterns
                // separated by ";", and the same string is reused below to check the extension.
                string fileFilter = "上传文件|*.jpg;*.gif;*.bmp;*.png;*.jpeg;*.rar;*.zip;*.7z;*.pdf;*.doc;*.docx;*.dot;*.dotx;*.xls;*.xlsx;*.ppt;*.pptx;*.pps;*.ppsx;*.pot;*.potx;*.prj;*.prjx;*.mdb;*.mdbx;*.mda;*.mdax;*.avi;*.wmv;*.flv";
                this.openFileDialog1.Filter = fileFilter;
                if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(this.openFileDialog1.FileName) && File.Exists(this.openFileDialog1.FileName))
                    {
                        string md5 = "";
                        FileInfo fileinfo = new FileInfo(this.openFileDialog1.FileName);
                        // The extension is matched as a whole "*.ext;" entry of the filter string,
                        // case-insensitively.
                        if ((fileFilter + ";").IndexOf("*" + fileinfo.Extension.ToLower() + ";") < 0)
                        {
                            jobject.Add("code", 0);
                            jobject.Add("msg", "文件格式不合法，不能上传！");
                            SetWebBrowserSafe(sender, host, new object[] { JsonConvert.SerializeObject(jobject) });
                            return;
                        }
                        if (fileinfo.Name.Length > 250)
                        {
                            jobject.Add("code", 0);
                            jobject.Add("msg", "文件名长度不能大于250个字符，请修改文件名后再上传！");
                            SetWebBrowserSafe(sender, host, new object[] { JsonConvert.SerializeObject(jobject) });
                            return;
                        }
                        // Checks run in order (extension, name length, empty, single size, total
                        // size, duplicate) and the first failure returns one code 0 message.
                        if (fileinfo != null && fileinfo.Length == 0L)
                        {
                            jobject.Add("code", 0);
                            jobject.Add("msg", "附件大小为0字节，不能上传！");
                            SetWebBrowserSafe(sender, host, new object[] { JsonConvert.SerializeObject(jobject) });
                            return;
                        }
                        // The limit is 1024*1024*5 = 5,242,880 bytes for one file.
                        if (fileinfo != null && fileinfo.Length > 1024 * 1024 * 5)
                        {
                            jobject.Add("code", 0);
                            jobject.Add("msg", "附件大于5M，不能上传！");
                            SetWebBrowserSafe(sender, host, new object[] { JsonConvert.SerializeObject(jobject) });
                            return;
                        }
                        // totalLength is the bytes already attached; e.g. 4,000,000 + 1,500,000 =
                        // 5,500,000 exceeds 5,242,880 and is refused.
                        if (fileinfo != null && totalLength + fileinfo.Length > 1024 * 1024 * 5)
                        {
                            jobject.Add("code", 0);
                            jobject.Add("msg", "附件总大小大于5M，不能上传！");
                            SetWebBrowserSafe(sender, host, new object[] { JsonConvert.SerializeObject(jobject) });
                            return;
                        }

                        // The MD5 hash names the file on the server and detects duplicates;
                        // filepaths is searched as plain text for it.
                        md5 = GlobalServices.CommonService.GetMD5Hash(this.openFileDialog1.FileName);
                        if (filepaths.Contains(md5))
                        {
                            jobject.Add("code", 0);
                            jobject.Add("msg", "已经上传，不能重复上传！");
                            SetWebBrowserSafe(sender, host, new object[] { JsonConvert.SerializeObject(jobject) });
                            return;
                        }

                        // The page is told the attachment details (stored name md5+extension)
                        // before the upload starts, so code 2 means accepted, not yet uploaded.
                        jobject.Add("code", 2);
                        attach.Add("filesize", fileinfo.Length);
                        attach.Add("fileext", fileinfo.Extension);
                        attach.Add("filename", fileinfo.Name);
                        attach.Add("filepath", md5 + fileinfo.Extension);
                        jobject.Add("msg", attach);

                        SetWebBrowserSafe(sender, host, new object[] { JsonConvert.SerializeObject(jobject) });

                        // The state array {file name, browser, host} travels with the async upload
                        // and is read back by wc_UploadFileCompleted.
                        wc.UploadFileAsync(new Uri(GlobalConstants.UploadURL + "?type=1&overwrite=false&path=exchange&filename=" + md5), null, this.openFileDialog1.FileName, new object[] { Path.GetFileName(this.openFileDialog1.FileName), sender, host });
                    }
                }
                else
                {
                    jobject.Add("code", -1);
                    jobject.Add("msg", "取消上传");
                    SetWebBrowserSafe(sender, host, new object[] { JsonConvert.SerializeObject(jobject) });
                }
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                jobject.Add("code", 0);
                // Reports using the dialog's current file name, which may still be the designer
                // default if the failure came before a file was chosen.
                jobject.Add("msg", "上传 " + Path.GetFileName(this.openFileDialog1.FileName) + " 失败");
                SetWebBrowserSafe(sender, host, new object[] { JsonConvert.SerializeObject(jobject) });
            }
        }

        /// <summary>
        /// Same reply protocol as AddExchangeAttach, but only the total-size limit is checked; an
        /// empty capture path sends no reply.
        /// </summary>
        private void CutScreenExchange(object sender, string host, int totalLength)
        {
            JObject jobject = new JObject();
            JObject attach = new JObject();
            try
            {
                // The window is hidden and given 200 ms to disappear so it is not part of the
                // captured image.
                this.Visible = false;
                Thread.Sleep(200);
                CaptureScreenService css = new CaptureScreenService();
                string filepath = css.CaptureScreenFilePath();
                this.Visible = true;
                this.Show();

                if (!string.IsNullOrEmpty(filepath))
                {
                    FileInfo fileinfo = new FileInfo(filepath);
                    if (totalLength + fileinfo.Length > 1024 * 1024 * 5)
                    {
                        jobject.Add("code", 0);
                        jobject.Add("msg", "附件总大小大于5M，不能上传！");
                        SetWebBrowserSafe(sender, host, new object[] { JsonConvert.SerializeObject(jobject) });
                        return;
                    }

                    string md5 = GlobalServices.CommonService.GetMD5Hash(filepath);
                    // The shown name is a 14-digit local timestamp with a .jpg suffix, while the
                    // stored path keeps the captured file's real extension.
                    string filename = "截屏_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";

                    jobject.Add("code", 2);
                    attach.Add("filesize", fileinfo.Length);
                    attach.Add("fileext", fileinfo.Extension);
                    attach.Add("filename", filename);
                    attach.Add("filepath", md5 + fileinfo.Extension);
                    jobject.Add("msg", attach);

                    SetWebBrowserSafe(sender, host, new object[] { JsonConvert.SerializeObject(jobject) });

                    wc.UploadFileAsync(new Uri(GlobalConstants.UploadURL + "?type=1&overwrite=false&path=exchange&filename=" + md5), null, filepath, new object[] { filename, sender, host });
                }
            }
            catch (Exception ex)
            {
                // Restores the window if the capture threw while it was hidden.
                this.Visible = true;
                GlobalServices.CommonService.WriteLog(ex);
                jobject.Add("code", 0);
                jobject.Add("msg", "上传 截屏 失败");
                SetWebBrowserSafe(sender, host, new object[] { JsonConvert.SerializeObject(jobject) });
            }
        }

        /// <summary>
        /// Only the ralsario scheme with host setflashwindow is cancelled and handled; any other
        /// host under that scheme returns without setting Cancel, so that navigation goes ahead.
        /// </summary>
        private void wb_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (e.Url.Scheme.ToLower() == "ralsario")
            {
                string host;
                if ((host = e.Url.Host) != null)
                {
                    if (!(host == "setflashwindow"))
                    {
                        return;
                    }
                    e.Cancel = true;
                    SetFlashWindow();
                }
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

        /// <summary>
        /// Designer-built layout: the browser fills the form, the two picture boxes sit top-right
        /// over it, and the browser, mouse and form events used above are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmExchange));
            this.wb = new System.Windows.Forms.WebBrowser();
            this.pbClose = new System.Windows.Forms.PictureBox();
            this.pbMin = new System.Windows.Forms.PictureBox();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.pbClose)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMin)).BeginInit();
            this.SuspendLayout();
            // 
            // wb
            // 
            this.wb.AllowWebBrowserDrop = false;
            this.wb.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wb.IsWebBrowserContextMenuEnabled = false;
            this.wb.Location = new System.Drawing.Point(1, 29);
            this.wb.Margin = new System.Windows.Forms.Padding(0);
            this.wb.MinimumSize = new System.Drawing.Size(20, 20);
            this.wb.Name = "wb";
            this.wb.Size = new System.Drawing.Size(598, 570);
            this.wb.TabIndex = 4;
            this.wb.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.wb_DocumentCompleted);
            this.wb.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.wb_Navigating);
            // 
            // pbClose
            // 
            this.pbClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pbClose.BackColor = System.Drawing.Color.Transparent;
            this.pbClose.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.Navigation_Close_RollOut;
            this.pbClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pbClose.Location = new System.Drawing.Point(554, 1);
            this.pbClose.Name = "pbClose";
            this.pbClose.Size = new System.Drawing.Size(38, 17);
            this.pbClose.TabIndex = 23;
            this.pbClose.TabStop = false;
            this.pbClose.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pbClose_MouseClick);
            this.pbClose.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbClose_MouseDown);
            this.pbClose.MouseEnter += new System.EventHandler(this.pbClose_MouseEnter);
            this.pbClose.MouseLeave += new System.EventHandler(this.pbClose_MouseLeave);
            this.pbClose.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbClose_MouseUp);
            // 
            // pbMin
            // 
            this.pbMin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pbMin.BackColor = System.Drawing.Color.Transparent;
            this.pbMin.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.Navigation_Min_RollOut;
            this.pbMin.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pbMin.Location = new System.Drawing.Point(527, 1);
            this.pbMin.Name = "pbMin";
            this.pbMin.Size = new System.Drawing.Size(28, 17);
            this.pbMin.TabIndex = 22;
            this.pbMin.TabStop = false;
            this.pbMin.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pbMin_MouseClick);
            this.pbMin.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbMin_MouseDown);
            this.pbMin.MouseEnter += new System.EventHandler(this.pbMin_MouseEnter);
            this.pbMin.MouseLeave += new System.EventHandler(this.pbMin_MouseLeave);
            this.pbMin.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbMin_MouseUp);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // frmExchange
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.Navigation_Background;
            this.BorderWidth = 1;
            this.CaptionColor = System.Drawing.Color.Gray;
            this.CaptionFont = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ClientSize = new System.Drawing.Size(600, 600);
            this.ControlBox = false;
            this.Controls.Add(this.pbClose);
            this.Controls.Add(this.pbMin);
            this.Controls.Add(this.wb);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = System.Windows.Forms.ImeMode.Hiragana;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmExchange";
            this.RoundStyle = RalsaRio.UI.Controls.RoundStyle.None;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmExchange";
            this.Activated += new System.EventHandler(this.frmExchange_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmExchange_FormClosed);
            this.Load += new System.EventHandler(this.frmExchange_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbClose)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMin)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
