/*
 * Hosts the main shell window, which shows web pages in tabs and opens separate chat, exchange,
 * private-message and player windows on request. Requests reach it as query strings. Each parsed
 * request either opens or reuses a tab keyed by its target, or opens or reuses a secondary form
 * keyed by a Tag string built from its ids. Results go back to the page that asked through
 * SetWebBrowserSafe, as a name such as "mainendtab", "upfilefcheck" or "fnfixedtab" plus a
 * payload. Tab pinning and closing share the fixCount counter and the "[fix]" Tag prefix. The
 * constructor wires global event subscriptions and loads the home page.
 */
#region using 命名空间
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Text;
using System.Net;
using System.IO;
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;
using RalsaRio.UI.Controls;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RalsaRio.Shell;

#endregion



namespace RalsaRio.Shell
{
    public partial class ShellForm : RalsaRioForm
    {
        /// <summary>
        /// Filters window messages before the default handling, so the window never acts on a
        /// double-click on its non-client area.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Message 0xA3 is the Win32 non-client left double-click, and its WParam carries the
            // hit-test code. Zeroing it means base handling no longer sees a caption hit, so it
            // doesn't maximize or restore.
            if (m.Msg == 0x00A3) // Trap double-clicks.
                m.WParam = IntPtr.Zero;

            base.WndProc(ref m);
        }

        /// <summary>
        /// Returning true marks the key as handled, so Ctrl+Tab never reaches the tab control.
        /// Every other key goes on to base processing.
        /// </summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg,
            Keys keyData)
        {
            switch (keyData)
            {
                case (Keys.Control | Keys.Tab):
                    // Prevent Ctrl+Tab tab switching.
                    return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }


        private bool isUploadData;
        /// <summary>
        /// Exposes the status-strip progress bar to other code. The setter only swaps the field
        /// reference; it does not place a new bar on the strip.
        /// </summary>
        public ToolStripProgressBar progressBar
        {
            get
            {
                return this.toolStripProgressBar1;
            }
            set
            {
                this.toolStripProgressBar1 = value;
            }
        }

        /// <summary>
        /// Open secondary windows, one list per kind. Each Show method searches its list by the
        /// window's Tag and brings an existing window forward instead of opening a second one for
        /// the same ids. This code only adds to these lists.
        /// </summary>
        List<frmChat> chatForms = new List<frmChat>();
        List<frmExchange> exchangeForms = new List<frmExchange>();
        List<frmPrivateMsg> privateMsgForms = new List<frmPrivateMsg>();

        List<TabPage> lstTabPages = new List<TabPage>();
        
        //定义模块名称
        string currModule = "home";

        frmCasePlay frmcaseplay;
        frmCoursePlay frmcourseplay;
        /// <summary>
        /// Number of tabs currently pinned with the "[fix]" Tag prefix. FixCurrTab refuses a flag-1
        /// pin once this reaches 2, and pinning, unpinning and closing a pinned tab adjust it.
        /// </summary>
        int fixCount = 0;
        /// <summary>
        /// Client whose pending async transfer CancelShareUpload cancels. It is only cancelled when
        /// it exists and is busy.
        /// </summary>
        RalsaRio.Interfaces.HttpClient wcShare; //分享附件下载

        frmTip taskWnd;
        System.Windows.Forms.FormWindowState savedWindowState;//保存状态

        frmAgreement _frmAgreement;

        /// <summary>
        /// The getter returns the whole window text, but the setter sends " - " + value to
        /// SetAppName. A get after setting "Course" therefore returns whatever SetAppName built
        /// from " - Course", not "Course".
        /// </summary>
        public string AppTitleName
        {
            get
            {
                return this.Text;
            }
            set
            {
                this.SetAppName(" - " + value);
            }
        }

        /// <summary>
        /// Write-only; each assignment is passed straight to SetMsgCount.
        /// </summary>
        public int MsgCount
        {
            set
            {
                this.SetMsgCount(value);
            }
        }

        bool currIsLogin = false;
        bool refreshHome = false;
        int timeCount;
        bool trayBlinking;
        int timeCount2;
        #region "构造函数"
        /// <summary>
        /// InitializeComponent must run first because every later step uses designer controls.
        /// Next, the tab control's region is clipped to tabMain's bounds, offset and grown by one
        /// pixel, so only that rectangle of the control is drawn and takes input. The connection
        /// and user checks are called once directly so the status bar is right before any event
        /// arrives. The same handlers are then subscribed for later updates. Last, the message
        /// badge is seeded from GlobalStates.Messages and the home page is loaded.
        /// </summary>
        public ShellForm()
        {
            this.InitializeComponent();

            //双缓冲
            this.SetStyle(ControlStyles.UserPaint, true);
            // UserPaint, AllPaintingInWmPaint and OptimizedDoubleBuffer together make the form
            // paint off-screen in one pass, which avoids flicker.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);//双缓冲
            //窗体域
            this.tabControl.Region = new Region(new RectangleF(this.tabMain.Left + 1, this.tabMain.Top + 1, this.tabMain.Width + 1, this.tabMain.Height + 1));
            

            //显示连接服务器状态
            this.OnCheckConnectServer();
            //显示用户状态
            this.OnCheckUserStatus();

            //双重登录
            RalsaRio.Interfaces.GlobalServices.EventService.SubscribeEvent("DoubleLogin", new RalsaRio.Interfaces.Services.EventDelegate(this.OnDoubleLogin));
            //连接服务器
            RalsaRio.Interfaces.GlobalServices.EventService.SubscribeEvent("CheckConnectServer", new RalsaRio.Interfaces.Services.EventDelegate(this.OnCheckConnectServer));
            //判断当前用户是否登录
            RalsaRio.Interfaces.GlobalServices.EventService.SubscribeEvent("CheckUserStatus", new RalsaRio.Interfaces.Services.EventDelegate(this.OnCheckUserStatus));
            //显示信息窗口
            RalsaRio.Interfaces.GlobalServices.EventService.SubscribeEvent("ShowMsgTipForm", new RalsaRio.Interfaces.Services.EventDelegate(this.OnShowMsgTipForm));
            //打开子Web窗口
            RalsaRio.Interfaces.GlobalServices.EventService.SubscribeEvent("OpenUrlByMsg", new RalsaRio.Interfaces.Services.EventDelegate(this.OnOpenUrlByMsg));
            //显示信息上传附件
            RalsaRio.Interfaces.GlobalServices.EventService.SubscribeEvent("ShowStartUploadMsg", new RalsaRio.Interfaces.Services.EventDelegate(this.OnShowStartUploadMsg));
            //显示信息上传附件
            RalsaRio.Interfaces.GlobalServices.EventService.SubscribeEvent("ShowEndUploadMsg", new RalsaRio.Interfaces.Services.EventDelegate(this.OnShowEndUploadMsg));

            // Seeds the badge from the messages already held, so it is correct before any later
            // update.
            this.SetMsgCount(GlobalStates.Messages.Count);
            this.InitHomeTab();
        }
        #endregion

        #region 初始化首页
        /// <summary>
        /// 初始化平台首页
        /// </summary>
        private void InitHomeTab()
        {
            // The home page always loads into the fixed main browser at the web server's
            // "/user/index" path, and the module marker is reset to "home".
            this.wbMain.Navigate(GlobalStates.WebServerUrl + "/user/index");
            currModule = "home";
            this.ChangeModulePic(currModule);
        }
        #endregion

        #region 选项卡处理(打开、关闭选项卡)
        /// <summary>
        /// 新增选项卡
        /// </summary>
        /// <param name="queryString"></param>
        private void AddTabPageNoEncode(string queryString)
        {
            // Same as AddTabPage(string) but the query values are parsed without decoding. The
            // first value is taken as the path under the web server and the second as the target,
            // by position and not by name.
            NameValueCollection nvc = ShellService.GetQueryString(queryString, Encoding.UTF8, false);
            // nvc[0] and nvc[1] are read by index, so a query with fewer than two values throws
            // ArgumentOutOfRangeException.
            string url = GlobalStates.WebServerUrl + nvc[0];
            string target = nvc[1];
            AddTabPage(url, true, target);
        }
        /// <summary>
        /// 新增选项卡
        /// </summary>
        /// <param name="queryString"></param>
        private void AddTabPage(string queryString)
        {
            // Same as AddTabPageNoEncode, except the values are decoded as UTF-8. For
            // "u=%2Fcourse%2Flist&t=course" the tab opens WebServerUrl + "/course/list" with
            // target "course", with the values taken by position.
            NameValueCollection nvc = ShellService.GetQueryString(queryString, Encoding.UTF8, true);
            string url = GlobalStates.WebServerUrl + nvc[0];
            string target = nvc[1];
            AddTabPage(url, true, target);
        }
        /// <summary>
        /// 打开新的页面
        /// </summary>
        /// <param name="newUrl">新页面的URL</param>
        /// <param name="refresh">如果newUrl与现有的页面一直，是否刷新</param>
        /// <param name="target">要打开到的页面Target</param>
        /// <returns></returns>
        private bool AddTabPage(string newUrl, bool refresh, string target)
        {
            // A tab is found by comparing its whole Tag with target. A match is selected, notified
            // with "mainendtab", and navigated or reloaded, and then the method returns false.
            // True means a new tab was created.
            foreach (TabPage tabPage in this.tabControl.TabPages)
            {
                if (tabPage.Tag != null && tabPage.Tag.ToString() == target)
                {
                    this.tabControl.SelectedTab = tabPage;
                    // The newly selected tab's browser gets the current tab info, the same notice
                    // that changeTabPage sends.
                    this.SetWebBrowserSafe(this.tabControl.SelectedTab.Controls[0], "mainendtab", this.GetTabPageInfo());
                    if (((WebBrowser)tabPage.Controls[0]).Url == null || ((WebBrowser)tabPage.Controls[0]).Url.AbsoluteUri != newUrl)
                        ((WebBrowser)tabPage.Controls[0]).Navigate(newUrl);
                    else if (refresh)
                        ((WebBrowser)tabPage.Controls[0]).Navigate(((WebBrowser)tabPage.Controls[0]).Url.ToString());
                    return false;
                }
            }

            // The new tab stores target in Tag so later calls with the same target find and reuse
            // it.
            TabPage newPage = new TabPage();
            newPage.Tag = target;
            newPage.Margin = new Padding(0);
            newPage.Padding = new Padding(0);

            // The browser fills the tab and is its only control. Code elsewhere reads it back as
            // Controls[0] cast to WebBrowser.
            WebBrowser newBrowser = new WebBrowser();
            newBrowser.Margin = new Padding(0);
            newBrowser.Parent = newPage;
            newBrowser.Dock = DockStyle.Fill;
            //屏蔽右键菜单
            newBrowser.IsWebBrowserContextMenuEnabled = false;
            // The built-in browser menu is switched off and the form's own copy/paste menu is
            // shown instead.
            newBrowser.ContextMenuStrip = this.contextMenuStrip2;
            newBrowser.AllowWebBrowserDrop = false;
            // Handlers are attached before the first Navigate so the initial load already raises
            // them. DocumentCompleted reuses the main browser's handler.
            newBrowser.NewWindow += new System.ComponentModel.CancelEventHandler(this.webBrowser_NewWindow);
            newBrowser.ProgressChanged += new WebBrowserProgressChangedEventHandler(this.webBrowser_ProgressChanged);
            newBrowser.Navigating += new WebBrowserNavigatingEventHandler(this.webBrowser_Navigating);
            newBrowser.Navigated += new WebBrowserNavigatedEventHandler(this.webBrowser_Navigated);
            newBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.wbMain_DocumentCompleted);
            newBrowser.Navigate(newUrl);
            // The page is added and selected after navigation starts, so the tab becomes visible
            // while it loads.
            this.tabControl.TabPages.Add(newPage);
            this.tabControl.SelectedTab = newPage;
            return true;
        }

        /// <summary>
        /// Sets the tab's caption from the page title. This assumes the browser's parent is the
        /// TabPage, as it is for browsers made by AddTabPage.
        /// </summary>
        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            ((WebBrowser)sender).Parent.Text = ((WebBrowser)sender).DocumentTitle;
        }
        #endregion

        #region "聊天窗口显示"
        /// <summary>
        /// 聊天窗口
        /// </summary>
        public List<frmChat> ChatForms
        {
            get { return chatForms; }
            set { chatForms = value; }
        }
        /// <summary>
        /// Chat windows are keyed by questionid|answerid|qmemberid|amemberid. For questionid=5,
        /// answerid=9, qmemberid=2 and amemberid=7 the key is "5|9|2|7". "type" is not part of the
        /// key, so a request that differs only in type reuses the existing window.
        /// </summary>
        private void ShowQuestionChat(string query, string qTitle)
        {
            NameValueCollection nvc = ShellService.GetQueryString(query, Encoding.UTF8, true);

            frmChat f = chatForms.Find(p => p.Tag.ToString() == nvc["questionid"] + "|" + nvc["answerid"] + "|" + nvc["qmemberid"] + "|" + nvc["amemberid"]);
            if (f != null)
            {
                f.Show();
                f.BringToFront();
                return;
            }

            // int.Parse throws on a missing or non-numeric id, and then no window is created or
            // recorded.
            frmChat fNew = new frmChat();
            fNew.Text = qTitle;
            fNew.QuestionID = int.Parse(nvc["questionid"]);
            fNew.AnswerID = int.Parse(nvc["answerid"]);
            fNew.QMemberID = int.Parse(nvc["qmemberid"]);
            fNew.AMemberID = int.Parse(nvc["amemberid"]);
            fNew.Type = int.Parse(nvc["type"]);
            fNew.Tag = nvc["questionid"] + "|" + nvc["answerid"] + "|" + nvc["qmemberid"] + "|" + nvc["amemberid"];
            //处理新窗口
            fNew.webBrowser.NewWindow += new System.ComponentModel.CancelEventHandler(this.webBrowser_NewWindow);
            fNew.webBrowser.Navigating += new WebBrowserNavigatingEventHandler(webBrowser_Navigating);

            //记录打开的窗体
            chatForms.Add(fNew);

            fNew.Show();
        }
        #endregion

        #region "main窗体中事件响应程序"

        #region 交流窗口显示
        /// <summary>
        /// 交流窗口
        /// </summary>
        public List<frmExchange> ExchangeForms
        {
            get { return exchangeForms; }
            set { exchangeForms = value; }
        }
        /// <summary>
        /// Exchange windows are keyed by topicid-parentid, for example "12-0". atuserid is optional
        /// and parsed only when it is present.
        /// </summary>
        private void ShowExchangeTalk(string query)
        {
            NameValueCollection nvc = ShellService.GetQueryString(query, Encoding.UTF8, true);

            frmExchange f = exchangeForms.Find(p => p.Tag.ToString() == nvc["topicid"] + "-" + nvc["parentid"]);
            if (f != null)
            {
                f.Show();
                f.BringToFront();
                return;
            }

            frmExchange fNew = new frmExchange();
            fNew.TopicID = int.Parse(nvc["topicid"]);
            fNew.ParentID = int.Parse(nvc["parentid"]);
            if (nvc["atuserid"] != null)
                fNew.AtUserID = int.Parse(nvc["atuserid"]);
            fNew.Tag = nvc["topicid"] + "-" + nvc["parentid"];
            // Each exchange window gets its own client with the shared cookies and proxy. Its
            // upload progress and completion are reported through the same handlers as other
            // uploads.
            fNew.WC = new RalsaRio.Interfaces.HttpClient(GlobalStates.Cookies);
            fNew.WC.Proxy = GlobalStates.Proxy;
            fNew.WC.UploadProgressChanged += new UploadProgressChangedEventHandler(wcShare_UploadProgressChanged);
            fNew.WC.UploadFileCompleted += new UploadFileCompletedEventHandler(wcShare_UploadFileCompleted);
            //处理新窗口
            fNew.webBrowser.NewWindow += new System.ComponentModel.CancelEventHandler(this.webBrowser_NewWindow);
            fNew.webBrowser.Navigating += new WebBrowserNavigatingEventHandler(webBrowser_Navigating);

            //记录打开的窗体
            exchangeForms.Add(fNew);

            fNew.Show();
        }
        #endregion

        #region 私信窗口显示
        /// <summary>
        /// 私信窗口
        /// </summary>
        public List<frmPrivateMsg> PrivateMsgForms
        {
            get { return privateMsgForms; }
            set { privateMsgForms = value; }
        }
        /// <summary>
        /// Private-message windows are keyed by userid alone, so there is one window per user.
        /// </summary>
        private void ShowPrivateMsgTalk(string query)
        {
            NameValueCollection nvc = ShellService.GetQueryString(query, Encoding.UTF8, true);

            frmPrivateMsg f = privateMsgForms.Find(p => p.Tag.ToString() == nvc["userid"]);
            if (f != null)
            {
                f.Show();
                f.BringToFront();
                return;
            }

            frmPrivateMsg fNew = new frmPrivateMsg();
            fNew.UserID = int.Parse(nvc["userid"]);
            fNew.Tag = nvc["userid"];
            // Same client setup as exchange windows: shared cookies and proxy, and upload events
            // sent to the shared handlers.
            fNew.WC = new RalsaRio.Interfaces.HttpClient(GlobalStates.Cookies);
            fNew.WC.Proxy = GlobalStates.Proxy;
            fNew.WC.UploadProgressChanged += new UploadProgressChangedEventHandler(wcShare_UploadProgressChanged);
            fNew.WC.UploadFileCompleted += new UploadFileCompletedEventHandler(wcShare_UploadFileCompleted);
            //处理新窗口
            fNew.webBrowser.NewWindow += new System.ComponentModel.CancelEventHandler(this.webBrowser_NewWindow);
            fNew.webBrowser.Navigating += new WebBrowserNavigatingEventHandler(webBrowser_Navigating);

            //记录打开的窗体
            privateMsgForms.Add(fNew);

            fNew.Show();
        }
        #endregion


        #region 选项卡的切换
        /// <summary>
        /// 切换选项卡
        /// </summary>
        /// <param name="i"></param>
        private void changeTabPage(int i)
        {
            // An index outside the tab range throws ArgumentOutOfRangeException before the page is
            // notified.
            this.tabControl.SelectedIndex = i;
            this.SetWebBrowserSafe(this.tabControl.SelectedTab.Controls[0], "mainendtab", this.GetTabPageInfo());
        }
        #endregion

        #region 更新当前选项卡信息
        /// <summary>
        /// 更新当前选项卡信息
        /// </summary>
        /// <param name="queryString"></param>
        private void SetTabPageInfo(object sender, string host)
        {
            // Sends the current tab info to the given browser under the name passed in host.
            this.SetWebBrowserSafe(sender, host, this.GetTabPageInfo());
        }
        #endregion

        #region 发消息、回变更上传文件
        /// <summary>
        /// 添加附件
        /// </summary>
        /// <param name="queryString"></param>
        private void AddAttach(object sender)
        {
            // The dialog filter only narrows what is shown; the extension is still checked by
            // TemplateService.
            this.openFileDialog1.Filter = "上传文件|*.jpg;*.gif;*.bmp;*.png;*.jpeg;*.rar;*.zip;*.7z;*.pdf;*.doc;*.docx;*.dot;*.dotx;*.xls;*.xlsx;*.ppt;*.pptx;*.pps;*.ppsx;*.pot;*.potx;*.prj;*.prjx;*.mdb;*.mdbx;*.mda;*.mdax;*.avi;*.wmv;*.flv";
            if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // The checks run in order: allowed extension, name of at most 30 characters
                // including the extension, non-zero size, and at most 3145728 bytes (3 × 1024 ×
                // 1024). The first one that fails shows its message and stops the upload.
                if (!string.IsNullOrEmpty(openFileDialog1.FileName) && File.Exists(openFileDialog1.FileName))
                {
                    string fileMD5 = "";
                    string file = openFileDialog1.FileName;

                    FileInfo fi = new FileInfo(file);
                    //判断是否为允许文件
                    if (!GlobalServices.TemplateService.GetIsPermitAtt(fi.Extension))
                    {
                        GlobalServices.MessageResourceService.ShowMessageByText("文件格式不合法，不能上传！");
                        return;
                    }
                    if (fi.Name.Length > 30)
                    {
                        GlobalServices.MessageResourceService.ShowMessageByText("文件名长度不能大于30个字符，请修改文件名后再上传！");
                        return;
                    }
                    if (fi.Length == 0)
                    {
                        GlobalServices.MessageResourceService.ShowMessageByText("附件大小为0字节，不能上传！");
                        return;
                    }
                    if (fi.Length > 3145728)
                    {
                        GlobalServices.MessageResourceService.ShowMessageByText("附件大于3M，不能上传！");
                        return;
                    }
                    if (!Directory.Exists(GlobalConstants.QuestionFilePath)) //存放上传文件的物理路径
                        Directory.CreateDirectory(GlobalConstants.QuestionFilePath);
                    // The copy is named by the content's MD5 plus the original extension, so
                    // choosing the same file twice maps to one stored file. The copy overwrites
                    // any existing file.
                    fileMD5 = GlobalServices.CommonService.GetMD5Hash(openFileDialog1.FileName);
                    string newfile = GlobalConstants.QuestionFilePath + "\\" + fileMD5 + Path.GetExtension(openFileDialog1.FileName);
                    File.Copy(openFileDialog1.FileName, newfile, true);

                    //组织返回JSON数据
                    JObject json = new JObject();
                    JObject data = new JObject();
                    json.Add("code", 1);
                    data.Add("md5", fileMD5);
                    // Size is read from the copy, and filename keeps the user's original name. The
                    // page receives {"code":1,"msg":{"md5","size","filename","filepath"}} under
                    // "upfilefcheck".
                    data.Add("size", new FileInfo(newfile).Length);
                    data.Add("filename", Path.GetFileName(file));
                    data.Add("filepath", newfile);
                    json.Add("msg", data);

                    //调用上传
                    this.SetWebBrowserSafe(sender, "upfilefcheck", JsonConvert.SerializeObject(json));
                }
            }
        }
        #endregion

        #region  附件播放
        /// <summary>
        /// One attachment player is kept and reused. It is created again only when it is null or
        /// has been disposed after closing. Its caption is the current tab's text.
        /// </summary>
        private void PlayAtt(string query)
        {
            if (frmcaseplay != null)
            {
                bool isClose = frmcaseplay.IsDisposed;
                if (isClose)
                    frmcaseplay = new frmCasePlay();
            }
            else
                frmcaseplay = new frmCasePlay();
            frmcaseplay.PlayAtt(query);
            frmcaseplay.Text = this.tabControl.SelectedTab.Text;
            frmcaseplay.Show();
        }
        #endregion

        #region  视频播放视频
        /// <summary>
        /// The video player works the same way as PlayAtt: one reused instance, recreated after
        /// disposal, captioned from the current tab.
        /// </summary>
        private void PlayVideo(string query)
        {
            if (frmcourseplay != null)
            {
                bool isClose = frmcourseplay.IsDisposed;
                if (isClose)
                    frmcourseplay = new frmCoursePlay();
            }
            else
                frmcourseplay = new frmCoursePlay();
            frmcourseplay.PlayVideo(query);
            frmcourseplay.Text = this.tabControl.SelectedTab.Text;
            frmcourseplay.Show();
        }
        #endregion

        #region 窗口的操作(关闭窗口、锁定窗口、插入图片)
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="target"></param>
        private void CloseCurrTab(string target)
        {
            // The tab at index 0 is never closed. Closing a pinned tab also lowers fixCount so the
            // pin limit in FixCurrTab frees a slot.
            if (string.IsNullOrEmpty(target))
            {
                //关闭第一个页面打开的其它tab
                if (this.tabControl.SelectedIndex > 0)
                {
                    if (this.tabControl.SelectedTab.Tag.ToString().IndexOf("[fix]") >= 0)
                    {
                        this.fixCount--;
                    }
                    this.tabControl.TabPages.RemoveAt(this.tabControl.SelectedIndex);
                }
            }
            else
            {
                //关闭第一个页面打开的其它tab
                if (this.tabControl.SelectedIndex > 0)
                {
                    if (this.tabControl.SelectedTab.Tag.ToString().IndexOf("[fix]") >= 0)
                    {
                        this.fixCount--;
                    }
                    this.tabControl.TabPages.RemoveAt(this.tabControl.SelectedIndex);
                    // With a target, the close then selects the first tab whose Tag equals target
                    // exactly; a pinned tab, whose Tag has the "[fix]" prefix, is not found this
                    // way. It is queued behind the removal's own selection (tabControl_ControlRemoved).
                    this.BeginInvoke(new MethodInvoker(delegate
                    {
                        foreach (TabPage tp in this.tabControl.TabPages)
                        {
                            if (tp.Tag != null && tp.Tag.ToString() == target)
                            {
                                this.tabControl.SelectedTab = tp;
                                break;
                            }
                        }
                    }));
                }
            }
        }
        #endregion

        #region 锁定窗口

        /// <summary>
        /// A flag-1 request when two tabs are already pinned sends 0 to the page under
        /// "fnfixedtab". On the home tab (index 0) the method sends nothing. Otherwise it pins or
        /// unpins the selected tab and sends 1.
        /// </summary>
        private void FixCurrTab(object sender, int flag)
        {
            if (flag == 1 && this.fixCount >= 2)
                this.SetWebBrowserSafe(sender, "fnfixedtab", 0);
            else
            {
                if (this.tabControl.SelectedIndex > 0)
                {
                    if (flag > 0)
                    {
                        // A pinned tab is marked by prefixing "[fix]" to its Tag. Lookups in
                        // AddTabPage compare the whole Tag with the target, so a pinned tab no
                        // longer matches its plain target and a later request for that target
                        // opens a new tab.
                        this.tabControl.SelectedTab.Tag = "[fix]" + this.tabControl.SelectedTab.Tag;
                        fixCount++;
                        this.SetWebBrowserSafe(sender, "fnfixedtab", 1);
                    }
                    else
                    {
                        // Replace removes every "[fix]" occurrence, which restores the Tag to the
                        // plain target.
                        this.tabControl.SelectedTab.Tag = this.tabControl.SelectedTab.Tag.ToString().Replace("[fix]", "");
                        this.fixCount--;
                        this.SetWebBrowserSafe(sender, "fnfixedtab", 1);
                    }
                }
            }
        }
        #endregion

        #region 插入图片
        /// <summary>
        /// Same flow as AddAttach but for images. The size check runs on the copy, and a copy over
        /// 1048576 bytes (1 MiB) is deleted. A 1.5 MB image is therefore copied, rejected and
        /// removed.
        /// </summary>
        private void InsertImg(object sender, string host)
        {
            this.openFileDialog1.Filter = "图片文件(*.jpg,*.jpeg,*.gif,*.bmp,*.png)|*.jpg;*.jpeg;*.gif;*.bmp;*.png";
            if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string file = openFileDialog1.FileName;
                if (!string.IsNullOrEmpty(file))
                {
                    string fileMD5 = GlobalServices.CommonService.GetMD5Hash(file);
                    // Loading the file as an image throws if it can't be decoded, which stops the
                    // insert before any copy. The image is disposed at once because only the check
                    // is needed.
                    Image img = Image.FromFile(file);
                    img.Dispose();

                    if (!Directory.Exists(GlobalConstants.QuestionFilePath)) //存放上传文件的物理路径
                        Directory.CreateDirectory(GlobalConstants.QuestionFilePath);
                    string newfile = GlobalConstants.QuestionFilePath + "\\" + fileMD5 + Path.GetExtension(file);
                    File.Copy(file, newfile, true);

                    FileInfo fi = new FileInfo(newfile);
                    if (fi.Length > 1048576)
                    {
                        GlobalServices.MessageResourceService.ShowMessageByText("图片大于1MB，不能插入！");
                        fi.Delete();
                        return;
                    }

                    //组织返回JSON数据
                    JObject json = new JObject();
                    JObject data = new JObject();
                    json.Add("code", 1);
                    data.Add("md5", fileMD5);
                    data.Add("size", new FileInfo(newfile).Length);
                    data.Add("filename", Path.GetFileName(file));
                    data.Add("filepath", newfile);
                    json.Add("msg", data);

                    //调用上传
                    this.SetWebBrowserSafe(sender, "upfilefcheck", JsonConvert.SerializeObject(json));
                }
            }
        }
        #endregion
        #endregion

        #region 下载文件
        /// <summary>
        /// 分享下载
        /// </summary>
        /// <param name="queryString"></param>
        private void DownloadShare(string queryString)
        {
            // The request URL is DownloadURL followed by the query string. The local cache path is
            // TempFilePath plus the "path" value, and the download stops silently when "path" is
            // empty or IsInsideFolder reports false.
            string url = GlobalConstants.DownloadURL + queryString;
            Uri u = new Uri(url);
            NameValueCollection nvc = ShellService.GetQueryString(queryString, Encoding.UTF8, true);

            if (!Directory.Exists(GlobalConstants.TempFilePath)) //存放上传文件的物理路径
                Directory.CreateDirectory(GlobalConstants.TempFilePath);

            // path    文件名
            string filePath = GlobalConstants.TempFilePath + "\\" + nvc["path"];
            if (string.IsNullOrEmpty(nvc["path"]) || !IsInsideFolder(GlobalConstants.TempFilePath, filePath))
                return;
            // fname   文件标题名
            string saveAs = "";
            // The save dialog suggests the extension from "path" and the file name from
            // "filename". Cancelling the dialog ends the method before any copy or download.
            saveFileDialog1.DefaultExt = Path.GetExtension(nvc["path"]);
            saveFileDialog1.FileName = Path.GetFileName(nvc["filename"]);
            saveFileDialog1.Filter = saveFileDialog1.DefaultExt + "|*." + saveFileDialog1.DefaultExt;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                saveAs = saveFileDialog1.FileName;
            }
            else
                return;

            //如果文件已经存在，直接拷贝过去
            if (File.Exists(filePath))
            {
                // A file already in the temp folder is copied straight to the chosen place,
                // overwriting it, and no network request is made.
                File.Copy(filePath, saveAs, true);
                this.SetStateMsg("保存成功！");
                return;
            }

            //如果文件不存在，则先将文件下载到临时目录，然后再拷贝过去
            HttpClient hc = new HttpClient(GlobalStates.Cookies);
            hc.Proxy = GlobalStates.Proxy;
            hc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(hc_DownloadFileCompleted);
            hc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(hc_DownloadProgressChanged);
            hc.QueryString = nvc;
            this.SetStateMsg("正在下载附件 " + nvc["filename"] + "，请稍候！");
            // The download goes to the temp path first. The temp path, display name and save
            // target are passed as the async user state so the completion handler can finish the
            // copy.
            hc.DownloadFileAsync(u, filePath, new string[] { filePath, nvc["filename"], saveAs });
        }

        /// <summary>
        /// 取消下载动作
        /// </summary>
        private void CancelShareUpload()
        {


            // Cancels only a transfer that is in progress. When wcShare was never set or is idle,
            // nothing happens.
            if (this.wcShare != null && this.wcShare.IsBusy)
            {
                this.wcShare.CancelAsync();
            }
        }
        #endregion

        #region 窗体控件
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel stConnectServer;
        private System.Windows.Forms.ToolStripDropDownButton tsUserStats;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.ToolStripMenuItem mnuLogout;
        /// <summary>
        /// Shared by AddAttach and InsertImg, and each sets its own Filter before showing it.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ToolStripStatusLabel lblStateMsg;
        private System.Windows.Forms.ToolStripMenuItem mnuExit;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem LogoffStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ToolStripMenuItem mnuLogin;
        private System.Windows.Forms.ToolStripMenuItem LoginMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton btnFeedback;
        private System.Windows.Forms.ToolStripMenuItem mnuMyAccount;
        /// <summary>
        /// Hosts all page tabs. The tab at index 0 is never closed or pinned by CloseCurrTab or
        /// FixCurrTab.
        /// </summary>
        private RalsaRio.UI.Controls.TabControl tabControl;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip2;
        private System.Windows.Forms.ToolStripMenuItem tripCopy;
        private System.Windows.Forms.ToolStripMenuItem tripPaste;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.ToolStripStatusLabel btnNetworkConfig;
        private System.Windows.Forms.ToolStripStatusLabel btnShowMsgTip;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
        private System.Windows.Forms.ToolStripStatusLabel liRefresh;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel4;
        private System.Windows.Forms.ToolTip toolTip1;
        /// <summary>
        /// Its bounds set the clipping region that the constructor applies to the tab control.
        /// </summary>
        private System.Windows.Forms.TabPage tabMain;
        /// <summary>
        /// Browser for the home page, navigated by InitHomeTab.
        /// </summary>
        private System.Windows.Forms.WebBrowser wbMain;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel5;
        /// <summary>
        /// Used by DownloadShare to choose where a shared file is saved.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ContextMenuStrip cmsMore;
        private System.Windows.Forms.ToolStripMenuItem miCustom;
        private System.Windows.Forms.ToolStripMenuItem miToolbox;
        private System.Windows.Forms.ToolStripMenuItem miQuiz;
        private System.Windows.Forms.ToolStripMenuItem miFeedback;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.PictureBox pbShare;
        private System.Windows.Forms.PictureBox pbHome;
        private System.Windows.Forms.LinkLabel llLogin;
        private System.Windows.Forms.PictureBox pbMaterial;
        private System.Windows.Forms.Label lbUserInfo;
        private System.Windows.Forms.PictureBox pbToolbox;
        private System.Windows.Forms.PictureBox pbMin;
        private System.Windows.Forms.PictureBox pbPattern;
        private System.Windows.Forms.PictureBox pbClose;
        private System.Windows.Forms.PictureBox pbQuiz;
        private System.Windows.Forms.PictureBox pbMore;
        private System.Windows.Forms.PictureBox pbCase;
        private System.Windows.Forms.PictureBox pbQuestion;
        private System.Windows.Forms.PictureBox pbCustom;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pbCourse;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timer2;
        #endregion

    }
}
