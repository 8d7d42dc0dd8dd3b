using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RalsaRio.Interfaces;
using RalsaRio.Shell;
using RequestModule;
using Xunit;

namespace RalsaRio.Tests
{
    /// <summary>The main window as Start builds and runs it, on its own UI thread; one for the test run.</summary>
    public class ShellFixture
    {
        /// <summary>
        /// Lazy's default mode creates the instance once even when several threads ask, so every
        /// test class shares the same window.
        /// </summary>
        private static readonly Lazy<ShellFixture> instance = new Lazy<ShellFixture>(() => new ShellFixture());
        public static ShellFixture Instance { get { return instance.Value; } }

        public readonly ShellForm Form;

        private ShellFixture()
        {
            // Signalled from the form's Shown event, so the constructor returns only once the
            // window is on screen.
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                Start start = new Start();
                // ConstructWorkItem runs before MainForm is read, and the Shown handler is
                // attached before ShowShellForm so the first Shown cannot be missed.
                start.ConstructWorkItem();
                start.MainForm.Shown += delegate { shown.Set(); };
                start.ShowShellForm();
            });
            // WinForms and the WebBrowser control need a single-threaded apartment, and as a
            // background thread it does not keep the test process alive.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // If the window has not shown within 60 seconds, creating the fixture fails.
            Assert.True(shown.WaitOne(60000));
            // The window is read from the UI service and cast to ShellForm.
            Form = (ShellForm)GlobalServices.UIService.MainForm;
        }

        public object Run(Func<object> f)
        {
            // Invoke runs f on the UI thread, blocks until it finishes, and returns its value.
            return Form.Invoke(f);
        }

        public object Field(string name)
        {
            // Reads a private instance field of ShellForm by name, on the UI thread.
            return Run(() => typeof(ShellForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form));
        }

        public string Text(string name)
        {
            object o = Field(name);
            // The field is fetched first, then its Text property is read through reflection, each
            // step on the UI thread.
            return (string)Run(() => o.GetType().GetProperty("Text").GetValue(o));
        }
    }

    /// <summary>
    /// DisableParallelization keeps this collection from running alongside any other, since all of
    /// them share one window and GlobalStates.
    /// </summary>
    [CollectionDefinition("Shell", DisableParallelization = true)]
    public class ShellCollection
    {
    }

    [Collection("Shell")]
    public class ShellTests
    {
        private readonly ShellFixture shell = ShellFixture.Instance;

        [Fact]
        public void StatusStripFollowsCheckConnectServer()
        {
            // The state is set first because the CheckConnectServer handler reads it to write the
            // status label; the assertion right after publishing expects the label already
            // updated.
            GlobalStates.IsConnectServer = false;
            GlobalServices.EventService.PublishEvent("CheckConnectServer");
            Assert.Equal("已断开", shell.Text("stConnectServer"));

            GlobalStates.IsConnectServer = true;
            GlobalServices.EventService.PublishEvent("CheckConnectServer");
            Assert.Equal("已连接", shell.Text("stConnectServer"));
        }

        [Fact]
        public void UserAreaFollowsCheckUserStatus()
        {
            GlobalStates.NickName = "张三";
            // With the logged-in flag set, the link shows the account-centre text and the user
            // label shows the nick name.
            GlobalStates.IsServerLogined = true;
            GlobalServices.EventService.PublishEvent("CheckUserStatus");
            Assert.Equal("| 帐号中心", shell.Text("llLogin"));
            Assert.Equal("张三", shell.Text("lbUserInfo"));

            // Only the flag changes here, and only the link text is checked after logging out.
            GlobalStates.IsServerLogined = false;
            GlobalServices.EventService.PublishEvent("CheckUserStatus");
            Assert.Equal("登录 | 注册", shell.Text("llLogin"));
        }

        [Fact]
        public void ModuleButtonClickOpensTheModulePageInTheHomeTab()
        {
            // OnMouseClick is protected, so it is invoked through reflection to act as one left
            // click at (5,5) on the module button.
            object pbCase = shell.Field("pbCase");
            shell.Run(() => typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(pbCase, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) }));

            // The click selects the case module, and the home tab is tagged with that module's
            // page, caselist.
            Assert.Equal("case", shell.Field("currModule"));
            Assert.Equal("caselist", ((TabPage)shell.Field("tabMain")).Tag);
        }

        /// <summary>A page in the home tab navigating to the url, as webBrowser_Navigating gets it.</summary>
        private WebBrowserNavigatingEventArgs Navigate(string url)
        {
            // The handler gets the home tab's browser as sender and an empty target frame, and the
            // same args object is returned so callers can read Cancel.
            object wbMain = shell.Field("wbMain");
            WebBrowserNavigatingEventArgs e = new WebBrowserNavigatingEventArgs(new Uri(url), "");
            shell.Run(() => typeof(ShellForm).GetMethod("webBrowser_Navigating", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(shell.Form, new object[] { wbMain, e }));
            return e;
        }

        [Fact]
        public void RalsarioCommandFromAPageIsHandledAndCancelled()
        {
            // The handler switches the module and also cancels the browser's own navigation to the
            // custom address.
            WebBrowserNavigatingEventArgs e = Navigate("ralsario://changemodule/share");

            Assert.True(e.Cancel);
            Assert.Equal("share", shell.Field("currModule"));
            Assert.Equal("shareindex", ((TabPage)shell.Field("tabMain")).Tag);
        }

        [Fact]
        public void ANewWindowWithNoWebAddressInTheStatusTextOpensNothing()
        {
            // A new CancelEventArgs starts with Cancel false, so true afterwards shows the handler
            // cancelled the new window.
            CancelEventArgs e = new CancelEventArgs();
            object wbMain = shell.Field("wbMain");
            shell.Run(() => typeof(ShellForm).GetMethod("webBrowser_NewWindow", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(shell.Form, new object[] { wbMain, e }));

            Assert.True(e.Cancel);
        }

        [Fact]
        public void AQueryEndingInAmpersandKeepsItsLastValueAndLowercaseUtf8HexDecodesAsUtf8()
        {
            // The trailing & must not drop target=t9, and the opened tab is tagged with that
            // value.
            Navigate("ralsario://addtagpage?url=/user/index&target=t9&");
            TabControl tabs = (TabControl)shell.Field("tabControl");
            Assert.Equal("t9", shell.Run(() => tabs.SelectedTab.Tag));
            // Six lowercase byte escapes decode as UTF-8 into two characters; the second argument
            // is passed as null.
            Assert.Equal("中文", ShellService.MyUrlDeCode("%e4%b8%ad%e6%96%87", null));
        }

        [Fact]
        public void LoggingOffOrShuttingDownIsNotVetoedByTheMainWindow()
        {
            // Starts with the shutdown reason and Cancel false, and the handler must leave Cancel
            // false.
            FormClosingEventArgs e = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);
            shell.Run(() => typeof(ShellForm).GetMethod("Shell_FormClosing", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(shell.Form, new object[] { shell.Form, e }));

            Assert.False(e.Cancel);
        }

        /// <summary>
        /// Under Mono the browser has no engine and no Document: the screenshot finds no page to answer. It is kept
        /// for the question's upload as &lt;md5&gt;.jpg, the name the question page links.
        /// </summary>
        [Fact]
        public void CutscreenWithNoPageToAnswerLeavesTheWindowShown()
        {
            // The cutscreen command is cancelled, and the window is still visible afterwards.
            Assert.True(Navigate("ralsario://cutscreen").Cancel);
            Assert.True((bool)shell.Run(() => shell.Form.Visible));
            // The capture_*.jpg with the newest write time in the temp folder is taken as this
            // test's screenshot.
            string capture = Directory.GetFiles(GlobalConstants.TempFilePath, "capture_*.jpg").OrderBy(File.GetLastWriteTimeUtc).Last();
            // A copy must exist in the question folder, named by GetMD5Hash(capture) followed by
            // .jpg.
            Assert.True(File.Exists(Path.Combine(GlobalConstants.QuestionFilePath, GlobalServices.CommonService.GetMD5Hash(capture) + ".jpg")));
        }

        /// <summary>Under Mono the removal's own event must not select (nor remove a second time): the window goes on answering.</summary>
        [Fact]
        public void ClosingATabSelectsThePreviousOneAndAModuleLeavesTheMainTab()
        {
            TabControl tabs = (TabControl)shell.Field("tabControl");
            // Opens tabs t1, t2 and t3 in order, which leaves t3 selected.
            foreach (string target in new[] { "t1", "t2", "t3" })
            {
                Navigate("ralsario://addtagpage?url=/user/index&target=" + target);
            }
            // Closing the selected t3 selects the tab before it, t2.
            Navigate("ralsario://closetab");
            Assert.Equal("t2", shell.Run(() => tabs.SelectedTab.Tag));

            Navigate("ralsario://changemodule/case");
            // After the module change a single tab remains, selected at index 0.
            Assert.Equal(new object[] { 1, 0 }, shell.Run(() => new object[] { tabs.TabCount, tabs.SelectedIndex }));
        }

        [Fact]
        public void NewMessageUpdatesTheCountAndStartsBlinking()
        {
            // One message is added to the shared list before the event, so the button should read
            // a count of 1.
            GlobalStates.Messages.Add(new RalsaRio.Interfaces.Message { MsgID = 1, Subject = "s", Content = "c", SendTime = DateTime.Now });
            try
            {
                GlobalServices.EventService.PublishEvent("ShowMsgTipForm");
                Assert.Equal("消息(1)", shell.Text("btnShowMsgTip"));
                // timer2 being enabled is what this test checks as the blinking; finally empties
                // the list for later tests.
                Assert.True(((System.Windows.Forms.Timer)shell.Field("timer2")).Enabled);
            }
            finally
            {
                GlobalStates.Messages.Clear();
            }
        }
    }

    [Collection("RemoteServer")]
    public class ShellMessageTipTests
    {
        private readonly ShellFixture shell = ShellFixture.Instance;

        /// <summary>The remote stand-in answers the tip's "read" mark of each message it shows.</summary>
        public ShellMessageTipTests(RemoteServerFixture remote)
        {
        }

        [Fact]
        public void TrayClickAfterANewMessageShowsItInTheTip()
        {
            // Connects first, then adds the message through the message center and raises the
            // event before the tray click.
            GlobalServices.RequestService.ConnectServer();
            GlobalServices.MessageCenterService.AddMessage(new RalsaRio.Interfaces.Message { MsgID = 9201, Subject = "欢迎", Content = "你好", SendTime = DateTime.Now, MsgType = 1, TargetUrl = "/user/index" });
            GlobalServices.EventService.PublishEvent("ShowMsgTipForm");
            try
            {
                // The tray icon's private click handler is invoked with a left click at (0,0).
                shell.Run(() => typeof(ShellForm).GetMethod("notifyIcon1_MouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(shell.Form, new object[] { shell.Field("notifyIcon1"), new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) }));

                // taskWnd holds the tip window, whose subject label must show the new message's
                // subject.
                frmTip tip = (frmTip)shell.Field("taskWnd");
                Assert.True((bool)shell.Run(() => tip.Visible));
                Assert.Equal("欢迎", shell.Run(() => ((Control)typeof(frmTip).GetField("liSubject", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tip)).Text));
                // The tip is closed on the UI thread so that later tests start without it.
                shell.Run(() => { tip.Close(); return null; });
            }
            finally
            {
                GlobalStates.Messages.Clear();
            }
        }
    }

    [Collection("RemoteServer")]
    public class ShellNetworkConfigTests
    {
        private readonly ShellFixture shell = ShellFixture.Instance;

        public ShellNetworkConfigTests(RemoteServerFixture remote)
        {
        }

        /// <summary>Asks f on the UI thread, where the dialogs run their own loop, until it answers something other than null or false.</summary>
        private object Wait(Func<object> f)
        {
            // Polls up to 100 times, 100 ms apart (about 10 seconds); the Sleep runs on the test
            // thread between tries, not on the UI thread.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                object o = shell.Run(f);
                // A boxed false counts as "not yet", the same as null.
                if (o != null && !false.Equals(o))
                {
                    return o;
                }
            }
            return null;
        }

        /// <summary>Types the address into 网络设置 (opened from the main window) and presses 确定; a refusal's message is closed.</summary>
        private void Save(string address, bool refused)
        {
            // BeginInvoke is used instead of Invoke because the dialog is modal, and a blocking
            // call would not return until the dialog closed.
            shell.Form.BeginInvoke((Action)(() => GlobalServices.NetworkConfigService.ShowNetworkConfigForm(shell.Form)));
            // The dialog is found as the open form that is modal.
            Form dialog = (Form)Wait(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal));
            // Single requires the dialog to hold exactly one TextBox; the address is typed and the
            // accept button clicked on the UI thread.
            shell.Run(() => { dialog.Controls.OfType<TextBox>().Single().Text = address; ((Button)dialog.AcceptButton).PerformClick(); return null; });
            if (refused)
            {
                // A refusal shows a second modal form, found as any modal form other than the
                // dialog, which is then closed.
                Form message = (Form)Wait(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f != dialog));
                Assert.NotNull(message);
                shell.Run(() => { message.Close(); return null; });
            }
            // In both cases the dialog has to end up disposed.
            Assert.Equal(true, Wait(() => dialog.IsDisposed));
        }

        [Fact]
        public void SavedProxyReachesTheServicesAndAMistypedOneIsRefused()
        {
            // The saved address is kept in NetworkConfig.txt in the program's base folder.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NetworkConfig.txt");
            Assert.True(GlobalServices.RequestService.ConnectServer());
            try
            {
                Save("127.0.0.1:8899", false);
                // The address with a semicolon is refused, so the file still holds the first
                // address.
                Save("127.0.0.1;8899", true);

                Assert.Equal("127.0.0.1:8899", File.ReadAllText(file));
                // Proxy is read through reflection from each service object.
                Func<object, WebProxy> proxy = service => (WebProxy)service.GetType().GetProperty("Proxy").GetValue(service);
                // The saved host and port reach the account service as an http proxy address.
                Assert.Equal(new Uri("http://127.0.0.1:8899/"), proxy(RequestService._accountService).Address);
                // Both services hold the same WebProxy instance.
                Assert.Same(proxy(RequestService._accountService), proxy(RequestService._contentService));
            }
            finally
            {
                // Deleting the file and clearing GlobalStates.Proxy before UpdateProxy puts the
                // services back without a proxy for later tests.
                File.Delete(file);
                GlobalStates.Proxy = null;
                GlobalServices.RequestService.UpdateProxy();
            }
        }
    }
}
