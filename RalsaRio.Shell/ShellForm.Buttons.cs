/*
 * Event handlers for the shell window's chrome: hover and press images for the navigation picture
 * boxes, module switching through ChangeModule, the login link and its menus, and two blink
 * timers. When the main browser finishes loading, the state of every tab is serialized to JSON and
 * passed to the page. The module hover handlers compare against currModule and leave the image
 * alone for the current module. timer1 and timer2 flip between two states on each tick using
 * timeCount and timeCount2, and are started and stopped by startNotify and startNotifyMsg.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using RalsaRio.Interfaces;
using RalsaRio.UI.Controls;

namespace RalsaRio.Shell {
    public partial class ShellForm : RalsaRioForm {
        /// <summary>
        /// Builds one anonymous object per tab and wraps the list as {"query":[...]}. For example,
        /// with two tabs where the second is selected and the first has the tag "[fix]home", the
        /// result is
        /// {"query":[{"caption":...,"selected":0,"index":0,"fix":1},{"caption":...,"selected":1,"index":1,"fix":0}]}.
        /// With no tabs it returns {"query":[]}.
        /// </summary>
        private string GetTabPageInfo() {
            List<object> tabPages = new List<object>();
            for (int i = 0; i < tabControl.TabCount; i++) {
                object tabInfo = new object();
                int selected = 0;
                int fixTag = 0;
                if (tabControl.SelectedIndex == i) {
                    selected = 1;
                } else {
                    selected = 0;
                }

                // fix is 1 when the tag's text contains "[fix]" anywhere, not only at the start. A
                // null tag counts as 0.
                if (tabControl.TabPages[i].Tag != null && tabControl.TabPages[i].Tag.ToString().IndexOf("[fix]") >= 0) {
                    fixTag = 1;
                } else {
                    fixTag = 0;
                }

                tabInfo = new {
                    caption = tabControl.TabPages[i].Text,
                    selected = selected,
                    index = i,
                    fix = fixTag
                };
                tabPages.Add(tabInfo);
            }
            // Newtonsoft serializes only the list. The outer object is built by string
            // concatenation, so the key name and braces are fixed here.
            return "{\"query\":" + Newtonsoft.Json.JsonConvert.SerializeObject(tabPages) + "}";
        }

        private void ShellForm_SizeChanged(object sender, EventArgs e) {
            // Sets the tab control's region to the selected tab page's bounds, shifted and grown
            // by one pixel. Everything outside that rectangle, in the tab control's own
            // coordinates, is clipped from drawing and hit-testing.
            this.tabControl.Region = new Region(new RectangleF(this.tabControl.SelectedTab.Left + 1,
                 this.tabControl.SelectedTab.Top + 1, this.tabControl.SelectedTab.Width + 1,
                 this.tabControl.SelectedTab.Height + 1));

        }
        private void wbMain_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            // The tab JSON is handed to SetWebBrowserSafe under the name "mainendtab". Assigning
            // Body.Style replaces the body's whole inline style string with "zoom:1".
            SetWebBrowserSafe(sender, "mainendtab", GetTabPageInfo());
            ((WebBrowser)sender).Document.Body.Style = "zoom:1";
        }

        private void pbCustom_MouseClick(object sender, MouseEventArgs e) {
            this.ChangeModule(false, "custom");
        }

        private void pbCustom_MouseEnter(object sender, EventArgs e) {
            // Skipped for the current module, so hovering never replaces the image already showing
            // for the active module. The same check is used in every module MouseEnter and
            // MouseLeave handler.
            if (this.currModule != "custom") {
                this.pbCustom.BackgroundImage = Properties.Resources.custom_m;
            }
        }

        private void pbCustom_MouseLeave(object sender, EventArgs e) {
            if (this.currModule != "custom") {
                this.pbCustom.BackgroundImage = Properties.Resources.custom_n;
            }
        }

        private void pbShare_MouseClick(object sender, MouseEventArgs e) {
            this.ChangeModule(false, "share");
        }

        private void pbShare_MouseEnter(object sender, EventArgs e) {
            if (this.currModule != "share") {
                this.pbShare.BackgroundImage = Properties.Resources.share_m;
            }
        }

        private void pbShare_MouseLeave(object sender, EventArgs e) {
            if (this.currModule != "share") {
                this.pbShare.BackgroundImage = Properties.Resources.share_n;
            }
        }

        private void llLogin_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            string tag = e.Link.LinkData as string;
            // The link's LinkData string selects the action. A tag that matches none of the four
            // branches does nothing.
            if (tag == "login") {
                this.tabControl.SelectedIndex = 0;
                // Switches to the first tab, then runs script in wbMain that calls goLogin.init
                // with a callback that reloads the current page.
                this.wbMain.Navigate("javascript:goLogin.init(function(){window.location.href=location.href;});");
            } else if (tag == "reg") {
                // The local MAC and a random double are put in the query string. The random value
                // makes each request URL differ from the last one.
                this.AddTabPage("http://reg.portal.example/reg.aspx?mac=" +
                    GlobalServices.CommonService.GetLocalMac() + "&rtime=" + (new Random()).NextDouble(),
                    false, "info");
            } else if (tag == "user") {
                // Opens the user menu 20 pixels below the top-left of the link label.
                this.contextMenuStrip1.Show(this.llLogin, 0, 20);
            } else if (tag == "account") {
                this.AddTabPage(GlobalStates.WebServerUrl + "/account/accountcenter", true, "accountcenter");
            }
        }

        private void lbUserInfo_Click(object sender, EventArgs e) {
            // The x offset lines up the menu's right edge with the label's right edge. For
            // example, a label 120 wide and a menu 150 wide give x = -30.
            this.contextMenuStrip1.Show(this.lbUserInfo, this.lbUserInfo.Width - this.contextMenuStrip1.Width, 20);
        }

        private void pbMin_MouseClick(object sender, MouseEventArgs e) {
            this.WindowState = FormWindowState.Minimized;
        }

        private void pbMin_MouseEnter(object sender, EventArgs e) {
            this.pbMin.BackgroundImage = Properties.Resources.Navigation_Min_RollOver;
        }

        private void pbMin_MouseLeave(object sender, EventArgs e) {
            this.pbMin.BackgroundImage = Properties.Resources.Navigation_Min_RollOut;
        }

        private void pbMin_MouseDown(object sender, MouseEventArgs e) {
            // MouseDown shows the pressed image, and MouseUp always restores the roll-out image,
            // even if the pointer is still over the button.
            this.pbMin.BackgroundImage = Properties.Resources.Navigation_Min_Click;
        }

        private void pbMin_MouseUp(object sender, MouseEventArgs e) {
            this.pbMin.BackgroundImage = Properties.Resources.Navigation_Min_RollOut;
        }

        private void pbClose_MouseClick(object sender, MouseEventArgs e) {
            this.Close();
        }

        private void pbClose_MouseEnter(object sender, EventArgs e) {
            this.pbClose.BackgroundImage = Properties.Resources.Navigation_Close_RollOver;
        }

        private void pbClose_MouseLeave(object sender, EventArgs e) {
            this.pbClose.BackgroundImage = Properties.Resources.Navigation_Close_RollOut;
        }

        private void pbClose_MouseDown(object sender, MouseEventArgs e) {
            this.pbClose.BackgroundImage = Properties.Resources.Navigation_Close_Click;
        }

        private void pbClose_MouseUp(object sender, MouseEventArgs e) {
            this.pbClose.BackgroundImage = Properties.Resources.Navigation_Close_RollOut;
        }

        private void pbMore_MouseEnter(object sender, EventArgs e) {
            this.pbMore.BackgroundImage = Properties.Resources.more_m;
        }

        private void pbMore_MouseLeave(object sender, EventArgs e) {
            // While cmsMore is open, the pressed image is kept. cmsMore_Closed resets it once the
            // menu closes.
            if (!this.cmsMore.Visible) {
                this.pbMore.BackgroundImage = Properties.Resources.more_n;
            }
        }

        private void pbMore_MouseClick(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                // Only the left button opens the menu, at offset (13, 63) from the picture box.
                this.cmsMore.Show(this.pbMore, 13, 63);
                this.pbMore.BackgroundImage = Properties.Resources.more_c;
            }
        }

        private void miCustom_Click(object sender, EventArgs e) {
            // Menu items reuse the picture-box click handlers with null MouseEventArgs.
            // pbCustom_MouseClick never reads its event args.
            this.pbCustom_MouseClick(sender, null);
        }

        private void miToolbox_Click(object sender, EventArgs e) {
            this.pbToolbox_MouseClick(sender, null);
        }

        private void miQuiz_Click(object sender, EventArgs e) {
            this.pbQuiz_MouseClick(sender, null);
        }

        private void miFeedback_Click(object sender, EventArgs e) {
            this.AddTabPage(GlobalStates.WebServerUrl + "/share/sharetopics?boardid=6", true, "sharetopics");
        }

        private void cmsMore_Closed(object sender, ToolStripDropDownClosedEventArgs e) {
            this.pbMore.BackgroundImage = Properties.Resources.more_n;
        }

        private void pbCourse_MouseClick(object sender, MouseEventArgs e) {
            // The module key here is "Course" with a capital C. currModule is compared against the
            // same spelling in the enter and leave handlers below.
            this.ChangeModule(false, "Course");
        }

        private void pbCourse_MouseEnter(object sender, EventArgs e) {
            if (this.currModule != "Course") {
                this.pbCourse.BackgroundImage = Properties.Resources.Navigation_Module_Train_RollOver;
            }
        }

        private void pbCourse_MouseLeave(object sender, EventArgs e) {
            if (this.currModule != "Course") {
                this.pbCourse.BackgroundImage = Properties.Resources.Navigation_Module_Train_RollOut;
            }
        }



        /// <summary>
        /// 定时器1
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e) {
            // Two-state cycle: when timeCount is 0, the tray shows the message icon and the count
            // becomes 1. On the next tick it shows the online logo and resets to 0, so the icon
            // flips on every tick.
            if (timeCount < 1) {
                this.notifyIcon1.Icon = Properties.Resources.Ralsario_Message2;
                timeCount++;
            } else {
                this.notifyIcon1.Icon = Properties.Resources.onlinelogo;
                timeCount = 0;
            }
        }



        /// <summary>
        /// 定时器2
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e) {
            // Same two-state cycle as timer1. It switches between grey regular text with the
            // new-message image and blue bold text with the status-bar image. The replaced font is
            // disposed, unless it is the status strip's own, which the label starts with.
            Font font = this.btnShowMsgTip.Font;
            if (timeCount2 < 1) {
                this.btnShowMsgTip.Image = Properties.Resources.msgNew;
                this.btnShowMsgTip.LinkColor = Color.FromArgb(102, 102, 102);
                this.btnShowMsgTip.Font = new Font(this.btnShowMsgTip.Font, FontStyle.Regular);
                timeCount2++;
            } else {
                this.btnShowMsgTip.Image = Properties.Resources.StatusBar_Message;
                this.btnShowMsgTip.LinkColor = Color.Blue;
                this.btnShowMsgTip.Font = new Font(this.btnShowMsgTip.Font, FontStyle.Bold);
                timeCount2 = 0;
            }
            // The font is captured before the swap because the new Font is built from it. It may
            // only be disposed after that construction.
            if (font != this.statusStrip1.Font) font.Dispose();
        }

        /// <summary>
        /// 是否启动 消息任务栏图标 闪烁
        /// </summary>
        /// <param name="isStart"></param>
        private void startNotify(bool isStart) {
            if (isStart) {
                // Resetting the counter makes the first tick after starting show the message icon.
                timeCount = 0;
                trayBlinking = true;
                this.timer1.Enabled = true;
            } else {
                trayBlinking = false;
                this.timer1.Enabled = false;
                // Stopping restores the online logo so the tray is not left on the message icon.
                this.notifyIcon1.Icon = Properties.Resources.onlinelogo;
            }
        }


        /// <summary>
        /// 是否启动 消息 闪烁
        /// </summary>
        /// <param name="isStart"></param>
        private void startNotifyMsg(bool isStart) {
            if (isStart) {
                // Resetting the counter makes the first tick after starting show the msgNew image
                // in grey regular text.
                timeCount2 = 0;
                this.timer2.Enabled = true;
            } else {
                this.timer2.Enabled = false;
                // When blinking stops, the new-message image is restored and the count label is
                // refreshed from GlobalStates.Messages.Count.
                this.btnShowMsgTip.Image = Properties.Resources.msgNew;
                SetMsgCount(GlobalStates.Messages.Count);
            }
        }

        /// <summary>
        /// 清理代码
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            // The designer's components container is released only on an explicit dispose, before
            // the base form disposes itself.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
