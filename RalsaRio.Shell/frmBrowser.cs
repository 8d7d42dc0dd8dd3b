using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using RalsaRio.Interfaces;

namespace RalsaRio.Shell
{
    /// <summary>A window holding one browser on a page of the web server; it takes the page's title.</summary>
    public class frmBrowser : Form
    {
        private WebBrowser wb = new WebBrowser();

        public frmBrowser()
        {
            wb.Dock = DockStyle.Fill;
            wb.IsWebBrowserContextMenuEnabled = false;
            wb.AllowWebBrowserDrop = false;
            wb.DocumentCompleted += delegate
            {
                if (!string.IsNullOrEmpty(wb.DocumentTitle))
                    this.Text = wb.DocumentTitle;
            };
            this.Controls.Add(wb);
            this.ClientSize = new Size(800, 600);
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        public WebBrowser webBrowser
        {
            get { return wb; }
        }

        protected void Open(string path)
        {
            wb.Navigate(GlobalStates.WebServerUrl + path);
        }
    }

    /// <summary>The live chat between a question's asker and one answerer.</summary>
    public class frmChat : frmBrowser
    {
        public int QuestionID { get; set; }
        public int AnswerID { get; set; }
        public int QMemberID { get; set; }
        public int AMemberID { get; set; }
        public int Type { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Open("/help/questions_im?type=" + Type + "&questionid=" + QuestionID + "&answerid=" + AnswerID + "&qmemberid=" + QMemberID + "&amemberid=" + AMemberID);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            ((ShellForm)GlobalServices.UIService.MainForm).ChatForms.Remove(this);
        }
    }

    /// <summary>Private messages with one user.</summary>
    public class frmPrivateMsg : frmBrowser
    {
        public int UserID { get; set; }
        public HttpClient WC { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Open("/user/privatemsgtalk?userid=" + UserID);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            ((ShellForm)GlobalServices.UIService.MainForm).PrivateMsgForms.Remove(this);
        }
    }

    /// <summary>Plays a case attachment in the case module's player page.</summary>
    public class frmCasePlay : frmBrowser
    {
        public void PlayAtt(string query)
        {
            Open("/case/playflash" + query);
        }
    }

    /// <summary>Plays a course video; the page names the video by the query's "url".</summary>
    public class frmCoursePlay : frmBrowser
    {
        public void PlayVideo(string query)
        {
            webBrowser.Navigate(ShellService.GetQueryString(query, Encoding.UTF8, true)["url"]);
        }
    }

    /// <summary>Shows the service agreement.</summary>
    public class frmAgreement : frmBrowser
    {
        public string Url
        {
            set { webBrowser.Navigate(value); }
        }
    }
}
