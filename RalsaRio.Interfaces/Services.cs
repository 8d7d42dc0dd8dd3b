/*
 * Declares the contracts through which parts call each other; GlobalServices creates or holds one
 * instance of each, and callers reach them only through these interfaces. Events are named by
 * string and carry untyped arguments, so a publisher and its subscribers must agree on the order
 * and types of the values for each name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace RalsaRio.Interfaces
{
    public interface IWorkItem
    {
        void ConstructWorkItem();
        void DestroyWorkItem();
    }
}

namespace RalsaRio.Interfaces.Services
{
    /// <summary>
    /// params object[] lets a publisher pass any number of values of any type.
    /// </summary>
    public delegate void EventDelegate(params object[] args);

    public interface IEventService
    {
        void PublishEvent(string eventName, params object[] parms);
        void SubscribeEvent(string eventName, EventDelegate func);
    }

    public interface IRequestService
    {
        /// <summary>
        /// The overloads differ by their second parameter (an int state, an HTTP verb, or an
        /// approval flag with a controller and action), and the last one takes no service at all.
        /// </summary>
        string RequestData(WebService webService, int state, string moduleName, string commandName, params string[] args);
        string RequestData(WebService webService, RequestHttpVerb verb, string moduleName, string commandName, params string[] args);
        string RequestData(WebService webService, bool approveRequired, string controller, string action, PostType postType, string args);
        string RequestData(string moduleName, string commandName, params object[] args);
        string LoginOn(string json);
        string Logout();
        bool ConnectServer();
        void StartChannel();
        void UpdateProxy();
    }

    public interface ICommonService
    {
        string MyUrlEnCode(string str);
        void WriteLog(Exception ex);
        void WriteTxt(string path, string text);
        string HtmlDecode(string str);
        string GetMD5Hash(string filePath);
        string MD5EncryptStr(string str);
        string GetLocalMac();
        string GetLocalIP();
        /// <summary>
        /// In CommonService, DecryptFile throws on bad data, while DecryptString returns null
        /// instead.
        /// </summary>
        byte[] DecryptFile(string filePath);
        string EncryptString(string text, string key);
        string EncryptString(string text);
        string DecryptString(string text, string key);
        string DecryptString(string text);
        Image ImgScaleCut(Image image, double multiple, int x, int y, int width, int height);
        void SaveImg(Image image, long quality, string path);
    }

    public interface IMessageResourceService
    {
        string GetResourceString(string name);
        void ShowMessageByText(string msg);
    }

    public interface ITemplateService
    {
        string GetTemplate(string name);
        string ConvertCaseLevel(int level);
        bool GetAttIsPlay(string fileExt);
        string GetAttType(string fileExt);
        bool GetIsPermitAtt(string fileExt);
    }

    public interface IDownloadCenterService
    {
        /// <summary>
        /// CommonService returns 1 for a new download, 0 when the key is already downloading, and
        /// -1 on an error.
        /// </summary>
        int AddDownloadTask(DTaskData task);
        /// <summary>
        /// The argument is the task's MD5 key; the download stops at its next chunk.
        /// </summary>
        void CancelDownloadTask(string md5);
    }

    public interface IUploadService
    {
        void AddUploadTask(string localFile, string uploadUrl);
        void LoadUploadTask();
    }

    public interface IUIService
    {
        Form MainForm { get; }
        void ShowShellForm();
    }

    public interface INetworkConfigService
    {
        /// <summary>
        /// NetworkConfigService returns null for no proxy, meaning a direct connection.
        /// </summary>
        IWebProxy LoadWebProxy();
        void ShowNetworkConfigForm(Form owner);
    }

    public interface IWebServerService
    {
        void RestartWebServer();
    }

    public interface IMessageCenterService
    {
        void AddMessage(Message msg);
    }

    public interface IBookmarkService
    {
        bool AddBookmark(string title, int type, string url);
        List<Bookmark> LoadBookmarks();
    }

    public interface ILoadService
    {
    }
}
