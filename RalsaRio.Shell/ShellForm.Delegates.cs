/*
 * Declares private delegate types nested in ShellForm, all returning void: one takes a state
 * message, one takes the file name of an upload start notice, and the other four take no
 * arguments.
 */
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;
using RalsaRio.UI.Controls;

namespace RalsaRio.Shell
{
    public partial class ShellForm : RalsaRioForm
    {

        #region 委托声明
        private delegate void DelSetStateMsg(string msg);
        private delegate void DelOnCheckConnectServer();
        private delegate void DelOnCheckUserStatus();
        private delegate void DelOnDoubleLogin();
        private delegate void DelOnShowStartUploadMsg(string fileName);
        private delegate void DelOnShowEndUploadMsg();
        #endregion
    }
}
