/*
 * Drives the main window's menus, tray icon, status bar and module navigation around a tab control
 * in which each page holds a WebBrowser as its first control. Setters that worker threads may call
 * check InvokeRequired and re-enter themselves on the UI thread, with Invoke waiting for the
 * result and BeginInvoke only posting it. Module buttons go through ChangeModule, which drops the
 * unfixed tabs after the first, points wbMain at a path under GlobalStates.WebServerUrl, swaps the
 * button images and records currModule, which the hover handlers then read. Closing only hides the
 * window, logout tears down child windows and messages, and CloseApp clears the temp folder before
 * ending the process. Added and removed tab pages are tracked in lstTabPages, whose last entry
 * decides the selection after a removal.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI;
using System.IO;
using System.Windows.Forms;

using Newtonsoft.Json;
using RalsaRio.UI.Controls;
using RalsaRio.Interfaces;

namespace RalsaRio.Shell
{
    public partial class ShellForm : RalsaRioForm
    {
        /// <summary>
        /// Reloads every tab whose Tag text equals target and whose caption equals title by
        /// navigating its browser to its own current URL. All matching tabs reload and no match
        /// does nothing. The first control of each page is taken to be a WebBrowser with a non-null
        /// Url.
        /// </summary>
        public void RefreshTab(string target, string title)
        {
            foreach (TabPage tp in this.tabControl.TabPages)
            {
                if (tp.Tag != null && tp.Tag.ToString() == target && tp.Text == title)
                {
                    WebBrowser wb = (WebBrowser)tp.Controls[0];
                    wb.Navigate(wb.Url.ToString());
                }
            }
        }

        /// <summary>
        /// 委托，用来设置进度条
        /// </summary>
        private delegate void DelSetProgressBar(long curr, long max);
        /// <summary>
        /// Off the UI thread, this runs itself again through Invoke, so the calling thread waits
        /// until the bar has changed.
        /// </summary>
        private void SetProgressBar(long curr, long max)
        {
            if (statusStrip1.InvokeRequired)
            {
                DelSetProgressBar del = new DelSetProgressBar(SetProgressBar);
                this.Invoke(del, new object[] { curr, max });
            }
            else
            {
                // Maximum is set before Value because ProgressBar rejects a Value above its
                // current Maximum. For example, with an old maximum of 100 and a call of (250,
                // 500), raising Maximum to 500 first lets 250 be accepted.
                toolStripProgressBar1.Maximum = (int)max;
                toolStripProgressBar1.Value = (int)curr;
            }
        }
        /// <summary>
        /// 委托，用来设置消息数量
        /// </summary>
        private delegate void DelSetMsgCount(int count);

        /// <summary>
        /// Marshals to the UI thread like SetProgressBar, then restyles the message link by count.
        /// </summary>
        private void SetMsgCount(int count)
        {
            if (statusStrip1.InvokeRequired)
            {
                DelSetMsgCount del = new DelSetMsgCount(SetMsgCount);
                this.Invoke(del, new object[] { count });
            }
            else
            {
                // A positive count shows a bold blue link. Zero or a negative count restores the
                // grey regular style and the msgNew image and turns timer2 off, which happens only
                // here.
                if (count > 0)
                {
                    this.btnShowMsgTip.LinkColor = Color.Blue;
                    this.btnShowMsgTip.Font = new Font(this.btnShowMsgTip.Font, FontStyle.Bold);
                }
                else
                {
                    this.btnShowMsgTip.Font = new Font(this.btnShowMsgTip.Font, FontStyle.Regular);
                    this.btnShowMsgTip.LinkColor = System.Drawing.Color.FromArgb(102, 102, 102);
                    this.btnShowMsgTip.Image = global::RalsaRio.Shell.Properties.Resources.msgNew;
                    this.timer2.Enabled = false;
                }
                // The caption always shows the number, so a count of 3 reads "消息(3)".
                this.btnShowMsgTip.Text = "消息(" + count + ")";
            }

        }

        /// <summary>
        /// Calls the script function functionName in the page loaded by browser, passing args. Off
        /// the UI thread the call is only posted with BeginInvoke, so the caller returns before the
        /// script runs and gets no result back.
        /// </summary>
        public void SetWebBrowserSafe(object browser, string functionName, params object[] args)
        {
            WebBrowser wb = (WebBrowser)browser;
            // The cast on the line above throws first if browser is not a WebBrowser, so this check does
            // not filter by type.
            if (browser == wb)
            {
                if (wb.InvokeRequired)
                {
                    // args travels as one array element, so the re-entered call receives the same
                    // array as its params argument.
                    this.BeginInvoke(new SetWebBrowserCallback(SetWebBrowserSafe), new object[] { wb, functionName, args }); ;
                }
                else if (wb.Document != null)
                {
                    // Without a Document (no browser engine, as under Mono) there is no page to
                    // answer. The page must define a function named functionName that takes the arguments in args.
                    wb.Document.InvokeScript(functionName, args);
                }
            }
        }

        /// <summary>
        /// A method whose first parameter is object can bind to this delegate's WebBrowser
        /// parameter through parameter contravariance, which is why SetWebBrowserSafe fits it.
        /// </summary>
        private delegate void SetWebBrowserCallback(WebBrowser wb, string functionName, object[] args);

        private delegate void SetAppNameCallback(string s);
        /// <summary>
        /// Sets the title label. Calls from other threads are posted without waiting.
        /// </summary>
        private void SetAppName(string s)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new SetAppNameCallback(SetAppName), new object[] { s });
            }
            else
            {
                lblTitle.Text = s;
            }
        }

        private delegate void DelShowTipForm();
        /// <summary>
        /// The arguments are never read. The tip window is always shown on the UI thread, and the
        /// call waits until it has been shown.
        /// </summary>
        private void OnShowMsgTipForm(params object[] args)
        {
            if (this.InvokeRequired)
            {
                DelShowTipForm del = new DelShowTipForm(ShowTipForm);
                this.Invoke(del);
            }
            else
            {
                ShowTipForm();
            }
        }

        /// <summary>
        /// Refreshes the message count first. A live tip window is told to reload its messages.
        /// When that window is missing or disposed, startNotify and startNotifyMsg are called with
        /// true instead.
        /// </summary>
        private void ShowTipForm()
        {
            SetMsgCount(GlobalStates.Messages.Count);
            if (taskWnd != null && !taskWnd.IsDisposed)
            {
                taskWnd.InitMessageInfo();
            }
            else
            {
                startNotify(true);
                startNotifyMsg(true);
            }
        }

        #region 拖拽快捷方式事件
        /// <summary>
        /// Uses only the first parsed query value, whatever its key, as a file path. The query must
        /// therefore carry at least one parameter, or indexing position 0 throws. The path is put
        /// on the clipboard as a single-file drop list.
        /// </summary>
        private void CopyMaterial(string queryString)
        {
            // to get value from queryString
            NameValueCollection queryParams = ShellService.GetQueryString(queryString, System.Text.Encoding.UTF8, true);
            string path = queryParams[0];

            IDataObject dataObj = new DataObject(DataFormats.FileDrop, new string[] { path });
            // One four-byte stream is written once and handed to all three named formats below.
            // After the write its position sits at the end.
            MemoryStream memo = new MemoryStream(4);
            byte[] bytes = new byte[] { 5, 0, 0, 0 };
            memo.Write(bytes, 0, bytes.Length);
            dataObj.SetData("Shell Object Offsets", memo);
            dataObj.SetData("Preferred DropEffect", memo);
            dataObj.SetData("AsyncFlag", memo);
            Clipboard.SetDataObject(dataObj);
        }

        /// <summary>
        /// Offers a save dialog preset with the source file's name and extension, then copies the
        /// source there.
        /// </summary>
        private void SaveMaterial(string queryString)
        {
            // to get value from queryString
            NameValueCollection queryParams = ShellService.GetQueryString(queryString, System.Text.Encoding.UTF8, true);
            string path = queryParams[0];


            saveFileDialog1.DefaultExt = Path.GetExtension(path);
            saveFileDialog1.FileName = Path.GetFileName(path);
            saveFileDialog1.Filter = saveFileDialog1.DefaultExt + "|*." + saveFileDialog1.DefaultExt;
            // The copy happens only if the user confirms and the source still exists. An existing
            // target is overwritten, and exceptions from File.Copy are not caught here.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK && File.Exists(path))
            {
                File.Copy(path, saveFileDialog1.FileName, true);
                SetStateMsg("保存成功！");
            }
        }
        #endregion

        /// <summary>
        /// 消息列表按钮点击事件中Url传入系统类型的时候会调用此方法
        /// </summary>
        /// <param name="newUrl">系统类型URL 例子："ralsario://........"</param>
        private void OpenUrlByMsg(string newUrl)
        {
            SetMsgCount(GlobalStates.Messages.Count);
            this.Visible = true;
            this.Show();
            //消息提示button点击能把SoEasy考试程序提到最前端
            this.TopMost = true;
            this.BringToFront();
            this.TopMost = false;
            // IndexOf equal to 0 means the text starts with the scheme. Such URLs load in the
            // current tab's browser, and anything else counts as a server path. For example,
            // "/user/messagelist" opens WebServerUrl + "/user/messagelist" in a new
            // "messagecenter" tab.
            if (newUrl.IndexOf("ralsario://") == 0)
            {
                ((WebBrowser)this.tabControl.SelectedTab.Controls[0]).Navigate(newUrl);
                return;
            }
            AddTabPage(GlobalStates.WebServerUrl + newUrl, true, "messagecenter");
        }
        private delegate void DelOpenUrlByMsg(string newUrl);

        /// <summary>
        /// Only args[0] is used, so it must be present and non-null. Off the UI thread, the
        /// navigation is posted and this method returns at once.
        /// </summary>
        private void OnOpenUrlByMsg(params object[] args)
        {

            if (this.InvokeRequired)
            {
                DelOpenUrlByMsg del = new DelOpenUrlByMsg(OpenUrlByMsg);
                this.BeginInvoke(del, args[0].ToString());
            }
            else
            {
                OpenUrlByMsg(args[0].ToString());
            }
        }

        #region 删除文件的方法
        /// <summary>
        /// Empties a directory tree depth-first but keeps the root directory itself. Each
        /// subdirectory is emptied by recursion before its own Delete(), because the non-recursive
        /// Delete fails on a directory that still has contents.
        /// </summary>
        private void DeletePath(DirectoryInfo path)
        {
            // Any failure ends the work at this level with no error. Entries not yet visited stay
            // on disk, and the caller is not told.
            try
            {
                foreach (DirectoryInfo subpath in path.GetDirectories())
                {
                    DeletePath(subpath);
                    subpath.Delete();
                }
                foreach (FileInfo file in path.GetFiles())
                {
                    try
                    {
                        // Clearing attributes first lets read-only files be deleted. A failure
                        // here is ignored, and the delete is still tried.
                        file.Attributes = FileAttributes.Normal;
                    }
                    catch { }
                    file.Delete();
                }
            }
            catch { }
        }
        #endregion

        #region 控件关闭事件--窗体状态的保持
        /// <summary>
        /// Closing the window only hides it, and the app stays in the tray. savedWindowState remembers the state
        /// so the tray click can restore it. The real exit goes through CloseApp, or Windows ends it
        /// when the user logs off or shuts down.
        /// </summary>
        private void Shell_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                return;
            }
            //释放将Form的关闭进行暂停的Cancel；
            e.Cancel = true;
            savedWindowState = this.WindowState;
            this.Hide();
        }

        #endregion

        #region "菜单点击事件区"
        //退出登录
        private void mnuLogout_Click(object sender, EventArgs e)
        {
            // The server logout is tried only when connected and after the user confirms. Local
            // cleanup in logout() runs only if that call does not throw, so a failed call keeps
            // the local session as it was.
            if (false == GlobalStates.IsConnectServer)
            {
                MessageBox.Show("服务器链接中断，请检查网络。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (MessageBox.Show("你确定要注销账号？", "注销", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
            {
                return;
            }
            try
            {
                GlobalServices.RequestService.Logout();
            }
            catch
            {
                MessageBox.Show("注销失败！（服务器链接中断，请检查网络。）", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            logout();
        }

        /// <summary>
        /// Reads index 0 on each pass instead of iterating, because the list shrinks while the loop
        /// runs. The loop ends only if closing a form takes it out of privateMsgForms.
        /// </summary>
        private void CloseAllPrivateMsgForms()
        {
            while (privateMsgForms.Count != 0)
            {
                privateMsgForms[0].Close();
            }
        }

        /// <summary>
        /// 注销
        /// </summary>
        private void logout()
        {
            // DoEvents lets queued messages run before the tabs are stripped. Among them is the
            // main-tab selection that ChangeModule posts.
            ChangeModule("home");
            Application.DoEvents();
            // Iterates over a copy, since removing pages from the live collection would break its
            // enumerator. Every page except index 0 is removed, including the "[fix]" pages that
            // ChangeModule keeps.
            foreach (TabPage tp in new System.Collections.ArrayList(this.tabControl.TabPages))
            {
                if (this.tabControl.TabPages.IndexOf(tp) > 0)
                {
                    this.tabControl.TabPages.Remove(tp);
                }
            }
            // With every extra tab gone, the count of fixed tabs goes back to zero.
            fixCount = 0;
            // The chat and exchange window lists are drained in the same index-0 way. This relies
            // on each Close taking its form out of its list.
            while (chatForms.Count != 0)
            {
                chatForms[0].Close();
            }

            while (exchangeForms.Count != 0)
            {
                exchangeForms[0].Close();
            }

            CloseAllPrivateMsgForms();

            // The tip window is disposed and nulled here, so later code builds a fresh one rather
            // than reusing it.
            if (taskWnd != null && !taskWnd.IsDisposed)
            {
                taskWnd.Close();
                GlobalStates.Messages.Clear();
                taskWnd.Dispose();//释放窗体对象
                taskWnd = null;
            }

            #region "课程播放页面"
            if (frmcourseplay != null && !frmcourseplay.IsDisposed)
            {
                frmcourseplay.Close();
                frmcourseplay.Dispose();
                frmcourseplay = null;
            }
            #endregion

            //消息中心
            RalsaRio.Interfaces.GlobalStates.Messages.Clear();
            startNotify(false);
            startNotifyMsg(false);
            GC.Collect();
        }
        #endregion

        #region 消息提示相框
        //消息提醒
        private void btnShowMsgTip_Click(object sender, EventArgs e)
        {
            // A user who is not logged in is sent to the login flow. Otherwise the message list
            // opens and all pending messages are dropped.
            if (GlobalStates.IsActiveServerLogined == false)
            {
                mnuLogin_Click(null, null);
                return;
            }
            AddTabPage(GlobalStates.WebServerUrl + "/user/messagelist", true, "messagecenter");
            startNotify(false);
            startNotifyMsg(false);
            RalsaRio.Interfaces.GlobalStates.Messages.Clear();
            // The count is now 0, so SetMsgCount restores the idle link style and stops timer2.
            SetMsgCount(GlobalStates.Messages.Count);
            if (taskWnd != null && !taskWnd.IsDisposed)
            {
                // Closing a window opened with Show disposes it. The tray handler detects this
                // through IsDisposed and builds a new window.
                taskWnd.Close();
            }
        }
        //退出
        private void mnuExit_Click(object sender, EventArgs e)
        {
            CloseApp();

        }

        ////网络配置菜单事件
        private void btnNetworkConfig_Click(object sender, EventArgs e)
        {
            GlobalServices.NetworkConfigService.ShowNetworkConfigForm(this);
        }

        private void Shell_SizeChanged(object sender, EventArgs e)
        {

        }

        //托盘图标鼠标点击
        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            //单击并且没有消息提示
            if (!trayBlinking && e.Button == MouseButtons.Left)
            {
                // A left click with no pending alert restores the window to the state saved when
                // it was hidden. Right clicks do nothing here.
                this.Visible = true;
                this.WindowState = this.savedWindowState;
                this.TopMost = true;
                this.BringToFront();
                this.Show();
                this.TopMost = false;

            }//单击并且有消息提示
            else if (trayBlinking && e.Button == MouseButtons.Left)
            {
                // A left click during an alert stops the blinking first. It then does nothing more
                // if no messages remain.
                startNotify(false);
                if (GlobalStates.Messages.Count == 0)
                {
                    return;
                }
                if (taskWnd != null)
                {
                    // A disposed tip window is replaced and shown. A live one is only moved and
                    // refreshed, not shown again.
                    bool wasClosed = taskWnd.IsDisposed;
                    if (wasClosed)
                        taskWnd = new frmTip();
                    Rectangle area = Screen.GetWorkingArea(taskWnd);
                    // Places the tip window 20 px inside the right edge and 10 px above the bottom
                    // of the working area. For example, with the area's right at 1920, its bottom
                    // at 1040 and a 300x200 window, the location is (1600, 830).
                    taskWnd.Location = new Point(area.Right - taskWnd.Width - 20, area.Bottom - taskWnd.Height - 10);
                    if (wasClosed)
                        taskWnd.Show();
                    taskWnd.InitMessageInfo();

                }
                else
                {
                    taskWnd = new frmTip();
                    Rectangle area = Screen.GetWorkingArea(taskWnd);
                    taskWnd.Location = new Point(area.Right - taskWnd.Width - 20, area.Bottom - taskWnd.Height - 10);
                    taskWnd.Show();
                }
            }

        }

        //login
        private void mnuLogin_Click(object sender, EventArgs e)
        {
            // Switches to the main tab and tells its page about the tabs. It then runs a
            // javascript: URL in that page, which needs goLogin defined there and reloads the page
            // once login finishes.
            this.tabControl.SelectedIndex = 0;
            SetWebBrowserSafe(wbMain, "mainendtab", new object[] { GetTabPageInfo() });
            wbMain.Navigate("javascript:goLogin.init(function(){window.location.href=location.href;});");
        }

        //菜单退出
        private void CloseApp()
        {
            // During an upload the user can cancel the exit. Once past this check, the exit always
            // happens.
            if (isUploadData && MessageBox.Show("后台正在上传附件！如果关闭程序，附件将不能上传，是否现在关闭程序", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
            {
                return;
            }
            this.Hide();
            try
            {
                // Removes only the contents of the temp folder. Errors here and while closing the
                // private message windows are swallowed so they cannot stop the exit.
                string path = GlobalConstants.TempFilePath;
                if (Directory.Exists(path))
                {
                    DeletePath(new DirectoryInfo(path));
                }
                //关掉私聊页面
                CloseAllPrivateMsgForms();
            }
            catch
            {
            }
            // The tray icon is hidden before Environment.Exit ends the process. Ending the process
            // this way bypasses the cancel in Shell_FormClosing.
            notifyIcon1.Visible = false;
            Environment.Exit(0);
        }

        private void Shell_Load(object sender, EventArgs e)
        {
            ChangeStatus("login");
        }

        private void LoginMenuItem_Click(object sender, EventArgs e)
        {
            // Unlike the tray click, this restores the window to Normal rather than to the saved
            // state, and then starts the login flow.
            this.Visible = true;
            this.WindowState = FormWindowState.Normal;
            this.TopMost = true;
            this.BringToFront();
            this.Show();
            this.TopMost = false;

            this.mnuLogin_Click(sender, e);
        }
        #endregion

        ////反馈
        private void btnFeedback_Click(object sender, EventArgs e)
        {
        }

        private void tripPaste_Click(object sender, EventArgs e)
        {
            // Assumes the current tab's page has a document with an active element.
            System.Windows.Forms.HtmlElement elmActive = ((WebBrowser)(this.tabControl.SelectedTab.Controls[0])).Document.ActiveElement;
            string contentEditable = elmActive.GetAttribute("contenteditable");

            // Paste runs only when the focused element is editable: contenteditable "true", an
            // input or a textarea. Tag names are lowercased because the DOM may report them in
            // upper case.
            if (contentEditable == "true" || elmActive.TagName.ToLower() == "input" || elmActive.TagName.ToLower() == "textarea")
            {
                ((WebBrowser)(this.tabControl.SelectedTab.Controls[0])).Document.ExecCommand("Paste", false, null);
            }
        }

        /// <summary>
        /// Copies the current selection in the selected tab's page.
        /// </summary>
        private void tripCopy_Click(object sender, EventArgs e)
        {
            ((WebBrowser)(this.tabControl.SelectedTab.Controls[0])).Document.ExecCommand("Copy", false, null);
        }

        private void mnuMyAccount_Click(object sender, EventArgs e)
        {
            this.tabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// Keeps one agreement window and builds a new one only when none exists or the old one was
        /// disposed. url is joined after a "/", so "terms" gives WebServerUrl + "/terms".
        /// </summary>
        private void OpenAgreementForm(string url) {
            if (this._frmAgreement != null)
            {
                bool wasClosed = this._frmAgreement.IsDisposed;
                if (wasClosed)
                    this._frmAgreement = new frmAgreement();
                this._frmAgreement.Url = GlobalStates.WebServerUrl + "/" + url;
                this._frmAgreement.Show();
                this._frmAgreement.BringToFront();
            }
            else
            {
                this._frmAgreement = new frmAgreement();
                this._frmAgreement.Url = GlobalStates.WebServerUrl + "/" + url;
                this._frmAgreement.Show();
                this._frmAgreement.BringToFront();
            }
        }


        private void tabControl_MouseClick(object sender, MouseEventArgs e)
        {

        }

        private void tabControl_ControlAdded(object sender, ControlEventArgs e)
        {
            // Pages are appended in the order they are added, so the last entry is the most
            // recently added page still open.
            lstTabPages.Add((System.Windows.Forms.TabPage)e.Control);
        }

        private void tabControl_ControlRemoved(object sender, ControlEventArgs e)
        {
            // Removed pages are disposed along with the browser they contain, so a removed page
            // cannot be added back.
            lstTabPages.Remove((TabPage)e.Control);
            e.Control.Dispose();
            // Mono raises this while it is still removing the page (a selection made now throws, and
            // Mono moves it afterwards), so the selection runs once the removal is done: the last
            // page left, or the main tab when none is. A caller that selects after a removal
            // (ChangeModule, CloseCurrTab) queues its selection behind this one.
            this.BeginInvoke(new MethodInvoker(delegate
            {
                if (lstTabPages.Count > 0)
                {
                    this.tabControl.SelectedTab = lstTabPages[lstTabPages.Count - 1];
                }
                else
                {
                    tabControl.SelectedIndex = 0;
                }
                GC.Collect();

                // Whichever tab ends up selected, its page's "mainendtab" script is told the
                // current tab layout.
                SetWebBrowserSafe(this.tabControl.SelectedTab.Controls[0], "mainendtab", new object[] { GetTabPageInfo() });
            }));
        }

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void pbHome_MouseClick(object sender, MouseEventArgs e)
        {
            ChangeModule(false, "home");
        }


        private void pbQuestion_MouseClick(object sender, MouseEventArgs e)
        {
            ChangeModule(true, "help");
        }

        private void pbCase_MouseClick(object sender, MouseEventArgs e)
        {
            ChangeModule(false, "case");
        }


        private void pbQuiz_MouseClick(object sender, MouseEventArgs e)
        {
            ChangeModule(true, "quiz");
        }

        /// <summary>
        /// Returns false, and changes nothing, when the module is already current. It also returns
        /// false when login is required and missing, after starting the login flow. It returns true
        /// once the switch has run.
        /// </summary>
        private bool ChangeModule(bool logined, string moduleName)
        {
            if (currModule == moduleName)
            {
                return false;
            }
            if (logined)
            {
                if (GlobalStates.IsActiveServerLogined == false)
                {
                    mnuLogin_Click(null, null);
                    return false;
                }
                else
                {
                    ChangeModule(moduleName);
                    return true;
                }
            }
            else
            {
                ChangeModule(moduleName);
                return true;
            }
        }

        /// <summary>
        /// Switches wbMain to a module without checking currModule or login. Callers such as logout
        /// rely on this to force the home page.
        /// </summary>
        private void ChangeModule(string moduleName)
        {
            foreach (TabPage tp in new System.Collections.ArrayList(this.tabControl.TabPages))
            {
                // Keeps the main tab at index 0, pages with no Tag, and pages whose Tag contains
                // "[fix]". Every other page is removed.
                if (this.tabControl.TabPages.IndexOf(tp) > 0 && tp.Tag != null && tp.Tag.ToString().IndexOf("[fix]") < 0)
                {
                    this.tabControl.TabPages.Remove(tp);
                }
            }
            // Posted rather than set directly so it runs after the selections queued by
            // tabControl_ControlRemoved, which leaves the main tab selected.
            this.BeginInvoke(new MethodInvoker(delegate { this.tabControl.SelectedIndex = 0; }));
            GC.Collect();
            // Names are case-sensitive, and "Pattern", "Toolbox" and "Course" are capitalized. An
            // unknown name leaves wbMain and its Tag as they were but still updates the images and
            // currModule.
            switch (moduleName)
            {
                case "home":
                    {
                        tabMain.Tag = "home";
                        wbMain.Navigate(GlobalStates.WebServerUrl + "/user/index");
                        break;
                    }
                case "help":
                    {
                        tabMain.Tag = "helplist";
                        wbMain.Navigate(GlobalStates.WebServerUrl + "/exchange/exchangelist");
                        break;
                    }
                case "case":
                    {
                        tabMain.Tag = "caselist";
                        wbMain.Navigate(GlobalStates.WebServerUrl + "/case/learning_list");
                        break;
                    }
                case "quiz":
                    {
                        tabMain.Tag = "quizlist";
                        wbMain.Navigate(GlobalStates.WebServerUrl + "/quiz/quiz_list");
                        break;
                    }
                case "material":
                    {
                        tabMain.Tag = "materiallist";
                        wbMain.Navigate(GlobalStates.WebServerUrl + "/material/materiallist");
                        break;
                    }
                case "Pattern":
                    {
                        tabMain.Tag = "patternlist";
                        wbMain.Navigate(GlobalStates.WebServerUrl + "/pattern/patternlist");
                        break;
                    }
                case "Toolbox":
                    {
                        tabMain.Tag = "toolboxlist";
                        wbMain.Navigate(GlobalStates.WebServerUrl + "/toolbox/toolboxlist");
                        break;
                    }
                case "custom":
                    {
                        tabMain.Tag = "customlist";
                        wbMain.Navigate(GlobalStates.WebServerUrl + "/custom/customlist");
                        break;
                    }
                case "share":
                    {
                        tabMain.Tag = "shareindex";
                        wbMain.Navigate(GlobalStates.WebServerUrl + "/share/shareindex");
                        break;
                    }
                case "Course":
                    {
                        tabMain.Tag = "courselist";
                        wbMain.Navigate(GlobalStates.WebServerUrl + "/course/courselist");
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            ChangeModulePic(moduleName);
            currModule = moduleName;
        }


        /// <summary>
        /// Resets all ten module buttons to their normal image, then marks the one for moduleName
        /// as active. An unknown name leaves all ten normal.
        /// </summary>
        private void ChangeModulePic(string moduleName)
        {
            pbHome.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.home_n;
            pbQuiz.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.quiz_n;
            pbCase.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.case_n;
            pbQuestion.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.help_n;
            pbMaterial.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.material_n;
            pbPattern.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.pattern_n;
            pbToolbox.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.toolbox_n;
            pbCustom.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.custom_n;
            pbShare.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.share_n;
            pbCourse.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.Navigation_Module_Train_RollOut;

            if (moduleName == "home")
            {
                pbHome.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.home_c;
            }
            else if (moduleName == "quiz")
            {
                pbQuiz.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.quiz_c;
            }
            else if (moduleName == "case")
            {
                pbCase.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.case_c;
            }
            else if (moduleName == "help")
            {
                pbQuestion.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.help_c;
            }
            else if (moduleName == "material")
            {
                pbMaterial.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.material_c;
            }
            else if (moduleName == "Pattern")
            {
                pbPattern.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.pattern_c;
            }
            else if (moduleName == "Toolbox")
            {
                pbToolbox.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.toolbox_c;
            }
            else if (moduleName == "custom")
            {
                pbCustom.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.custom_c;
            }
            else if (moduleName == "share")
            {
                pbShare.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.share_c;
            }
            else if (moduleName == "Course")
            {
                pbCourse.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.Navigation_Module_Train_Avctivate;
            }
        }

        /// <summary>
        /// The hover handlers swap between the hover and normal images. They skip the current
        /// module so that its active image stays in place.
        /// </summary>
        private void pbQuiz_MouseEnter(object sender, EventArgs e)
        {
            if (currModule != "quiz")
            {
                pbQuiz.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.quiz_m;
            }
        }

        private void pbQuiz_MouseLeave(object sender, EventArgs e)
        {
            if (currModule != "quiz")
            {
                pbQuiz.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.quiz_n;
            }
        }

        private void pbHome_MouseLeave(object sender, EventArgs e)
        {
            if (currModule != "home")
            {
                pbHome.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.home_n;
            }
        }

        private void pbHome_MouseEnter(object sender, EventArgs e)
        {
            if (currModule != "home")
            {
                pbHome.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.home_m;
            }
        }

        private void pbQuestion_MouseLeave(object sender, EventArgs e)
        {
            if (currModule != "help")
            {
                pbQuestion.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.help_n;
            }
        }

        private void pbQuestion_MouseEnter(object sender, EventArgs e)
        {
            if (currModule != "help")
            {
                pbQuestion.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.help_m;
            }
        }

        private void pbCase_MouseEnter(object sender, EventArgs e)
        {
            if (currModule != "case")
            {
                pbCase.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.case_m;
            }
        }

        private void pbCase_MouseLeave(object sender, EventArgs e)
        {
            if (currModule != "case")
            {
                pbCase.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.case_n;
            }
        }

        private void liRefresh_Click(object sender, EventArgs e)
        {
            if (this.tabControl.TabCount > 0 && this.tabControl.SelectedTab != null)
            {
                string anchor = ((WebBrowser)this.tabControl.SelectedTab.Controls[0]).Url.Fragment;
                string url = ((WebBrowser)this.tabControl.SelectedTab.Controls[0]).Url.ToString();
                if (!string.IsNullOrEmpty(anchor))
                {
                    url = url.Replace(anchor, "");
                }
                ((WebBrowser)this.tabControl.SelectedTab.Controls[0]).Navigate(url);
            }
        }

        private void pbMaterial_MouseEnter(object sender, EventArgs e)
        {
            if (currModule != "material")
            {
                pbMaterial.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.material_m;
            }
        }

        private void pbMaterial_MouseLeave(object sender, EventArgs e)
        {
            if (currModule != "material")
            {
                pbMaterial.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.material_n;
            }
        }

        private void pbMaterial_MouseClick(object sender, MouseEventArgs e)
        {
            ChangeModule(false, "material");
        }

        /// <summary>
        /// Pattern and Toolbox open without a login check. Their names must match the capitalized
        /// cases in ChangeModule.
        /// </summary>
        private void pbPattern_MouseClick(object sender, MouseEventArgs e)
        {
            ChangeModule(false, "Pattern");
        }

        private void pbToolbox_MouseClick(object sender, MouseEventArgs e)
        {
            ChangeModule(false, "Toolbox");
        }

        private void pbPattern_MouseEnter(object sender, EventArgs e)
        {
            if (currModule != "Pattern")
            {
                pbPattern.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.pattern_m;
            }
        }

        private void pbPattern_MouseLeave(object sender, EventArgs e)
        {
            if (currModule != "Pattern")
            {
                pbPattern.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.pattern_n;
            }
        }

        /// <summary>
        /// Same hover rule as the other buttons, keyed on "Toolbox".
        /// </summary>
        private void pbToolbox_MouseEnter(object sender, EventArgs e)
        {
            if (currModule != "Toolbox")
            {
                pbToolbox.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.toolbox_m;
            }
        }

        private void pbToolbox_MouseLeave(object sender, EventArgs e)
        {
            if (currModule != "Toolbox")
            {
                pbToolbox.BackgroundImage = global::RalsaRio.Shell.Properties.Resources.toolbox_n;
            }
        }
    }
}
