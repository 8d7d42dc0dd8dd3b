/*
 * Connects the client to an account web service and a content web service, keeps that connection
 * alive on a background thread, and routes data requests to module routers or to the services.
 * ConnectServer has to run before run, LoginOn, Logout and the remote RequestData can reach the
 * services: it builds the two static service proxies and stores the session key. LoginOn and the
 * remote RequestData encrypt what they send with that key, and they and the KeepAlive poll decrypt
 * replies with it. Shared state lives in GlobalStates (IsConnectServer, IsServerLogined,
 * IsActiveUser and the login fields), and changes are announced through events such as
 * CheckConnectServer, CheckUserStatus and DoubleLogin. The thread started by StartChannel polls
 * KeepAlive: a null reply reconnects and logs in again, "-99" clears the login, and other replies
 * go to CreateMessages.
 */
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using Newtonsoft.Json;
using System.Web.Services.Discovery;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using RequestModule.AccountService;
using RequestModule.ContentService;

namespace RequestModule
{
    /// <summary>
    /// 请求服务
    /// </summary>
    public class RequestService : IRequestService
    {
        #region 所有变量定义

        /// <summary>
        /// Static, so every RequestService instance shares the same proxies; both stay null until
        /// ConnectServer assigns them and are replaced on each later ConnectServer call.
        /// </summary>
        public static ContentService.Service _contentService;
        public static AccountService.Service _accountService;

        /// <summary>
        /// Holds the polling thread that StartChannel creates and that runs the run loop.
        /// </summary>
        private Thread thread;

        #endregion

        #region 请求服务构造函数和开启服务的方法  public RequestService() 、public void StartChannel()
        /// <summary>
        /// 请求服务构造函数
        /// </summary>
        public RequestService()
        {
            // The proxy is loaded here so that ConnectServer, which copies GlobalStates.Proxy onto
            // both services, already has it; UpdateProxy pushes later changes.
            GlobalStates.Proxy = GlobalServices.NetworkConfigService.LoadWebProxy();
        }

        /// <summary>
        /// 开启服务的方法
        /// </summary>
        public void StartChannel()
        {
            this.thread = new Thread(run);
            // A background thread does not keep the process alive, so the endless run loop ends
            // when the application exits.
            this.thread.IsBackground = true;
            this.thread.Start();
        }
        #endregion

        #region 请求数据接口(路由函数) public string RequestData(string moduleName, string commandName, params object[] args)
        /// <summary>
        /// 请求数据接口(路由函数)
        /// </summary>
        /// <param name="moduleName">模块名称</param>
        /// <param name="commandName">操作名称</param>
        /// <param name="args">参数</param>
        /// <returns>返回的数据</returns>
        public string RequestData(string moduleName, string commandName, params object[] args)
        {
            // Any exception from a module router is swallowed, so the caller gets null both for an
            // unknown module or command and for a failed call.
            try
            {
                string result = null;
                switch (moduleName)
                {
                    case "Quiz":
                        result = RequestModule.Modules.Quiz.Router(commandName, args);
                        break;
                    case "User":
                        result = RequestModule.Modules.User.Router(commandName, args);
                        break;
                }
                return result;
            }
            catch
            {
                return null;
            }
        }

        #endregion

        #region  连接WebSevice服务并实例化所用到的Service对象  public bool ConnectServer()

        /// <summary>
        /// 连接WebSevice服务并实例化所用到的Service对象
        /// </summary>
        /// <returns>连接是否成功</returns>
        public bool ConnectServer()
        {
            string result = null;
            try
            {

                // Both services get the same URL source pattern, proxy and the shared
                // GlobalStates.Cookies container, so cookies the account service sets are kept in
                // the container the content service also uses.
                _accountService = new AccountService.Service();
                _accountService.Url = GlobalConstants.AccountServiceURLPri;
                _accountService.Proxy = GlobalStates.Proxy;
                _accountService.CookieContainer = GlobalStates.Cookies;

                _contentService = new ContentService.Service();
                _contentService.Url = GlobalConstants.ContentServiceURLPri;
                _contentService.Proxy = GlobalStates.Proxy;
                _contentService.CookieContainer = GlobalStates.Cookies;

                // The reply goes through DecryptString and is kept as SessionID, the key for every
                // EncryptString/DecryptString call that follows.
                result = _accountService.ConnectServer(GlobalStates.LocalIP);
            }
            catch
            {
                // Reached when building either proxy or calling the account service throws, for
                // example when the server cannot be reached.
                GlobalStates.IsConnectServer = false;
                return false;
            }

            // A null or empty reply holds no session key, so it fails as an unreachable server does.
            if (!string.IsNullOrEmpty(result))
            {
                // The flag is set before decryption and put back to false if DecryptString throws,
                // so a reply that cannot be decrypted counts as a failed connection.
                GlobalStates.IsConnectServer = true;
                try
                {
                    GlobalStates.SessionID = GlobalServices.CommonService.DecryptString(result);
                }
                catch
                {
                    GlobalStates.IsConnectServer = false;
                    return false;
                }
            }
            else
            {
                GlobalStates.IsConnectServer = false;
                return false;
            }

            // Only a successful connection publishes this event; every failure path returns false
            // without it.
            GlobalServices.EventService.PublishEvent("CheckConnectServer");
            return true;
        }
        #endregion

        #region 线程运行函数，定时检测连接服务器和重启WebServer、处理新消息的方法  private void run()

        /// <summary>
        /// 线程运行函数，定时检测连接服务器和重启WebServer、处理新消息的方法
        /// </summary>
        private void run()
        {
            // The loop has no exit; it runs until the process ends.
            while (true)
            {
                // The wait before each check depends on whether a user is logged in: CheckInterval
                // when logged in, CheckIntervalVisitor otherwise.
                if (GlobalStates.IsServerLogined)
                {
                    Thread.Sleep(GlobalConstants.CheckInterval);
                }
                else
                {
                    Thread.Sleep(GlobalConstants.CheckIntervalVisitor);
                }

                try
                {
                    // The local web server is tested and restarted on every tick, before the
                    // keep-alive call, so a restart happens even when the account service is down.
                    if (!CheckWebServer())
                    {
                        GlobalServices.WebServerService.RestartWebServer();
                    }

                    // If ConnectServer has not run yet, _accountService is null and the exception
                    // goes to the catch below, which marks the connection as lost.
                    string result = _accountService.KeepAlive();
                    result = GlobalServices.CommonService.DecryptString(result, GlobalStates.SessionID);

                    GlobalStates.IsConnectServer = true;
                    GlobalServices.EventService.PublishEvent("CheckConnectServer");

                    if (result == null)
                    {
                        // A null decrypted reply leads to a fresh ConnectServer and, when a login
                        // JSON was stored by LoginOn, a new LoginOn with it; continue skips
                        // message handling for this tick.
                        GlobalStates.IsServerLogined = false;
                        GlobalStates.IsActiveUser = false;
                        GlobalStates.IsConnectServer = true;
                        this.ConnectServer();
                        if (!string.IsNullOrEmpty(GlobalStates.LoginJson))
                        {
                            //重新登录
                            this.LoginOn(GlobalStates.LoginJson);
                        }
                        continue;
                    }
                    else if (result == "-99")
                    {
                        // On "-99" all login state is cleared, the stored login file is deleted
                        // and DoubleLogin is published, after which the code still falls through
                        // to the message step below.
                        GlobalStates.IsServerLogined = false;
                        GlobalStates.IsActiveUser = false;
                        GlobalStates.IsConnectServer = true;
                        GlobalStates.LoginName = string.Empty;
                        GlobalStates.EnPassword = string.Empty;
                        GlobalStates.LoginJson = string.Empty;
                        GlobalStates.MemberID = 0;
                        GlobalStates.NickName = string.Empty;
                        GlobalStates.Status = 0;
                        GlobalStates.VIPExpiredDate = default(DateTime);
                        GlobalStates.CardNo = string.Empty;
                        GlobalStates.LastLoginTime = default(DateTime);
                        GlobalStates.UserDataPath = string.Empty;
                        GlobalStates.TeamJson = string.Empty;
                        //删除登录信息
                        DeleteLoginInfoFile();
                        GlobalServices.EventService.PublishEvent("DoubleLogin");
                    }

                    // "-99" also reaches this step: JObject.Parse("-99") throws because the text
                    // is a number and not an object, CreateMessages catches that and returns 0, so
                    // AcceptMessages is not called.
                    if (!string.IsNullOrEmpty(result))
                    {
                        // CreateMessages returns the MsgID of the last message in the reply, and
                        // AcceptMessages sends it back to the account service; 0 means nothing to
                        // acknowledge.
                        int lastMsgId = CreateMessages(result);
                        if (lastMsgId > 0)
                        {
                            _accountService.AcceptMessages(lastMsgId);
                        }
                    }
                    GlobalStates.IsConnectServer = true;
                    GlobalServices.EventService.PublishEvent("CheckConnectServer");
                }
                catch (Exception ex)
                {
                    // Any failure in the tick, including a web server check, keep-alive or
                    // decryption error, marks the connection as lost and passes the exception with
                    // the event.
                    GlobalStates.IsConnectServer = false;
                    GlobalServices.EventService.PublishEvent("CheckConnectServer", ex);
                }
            }
        }
        #endregion

        #region 更新响应的Proxy对象  public void UpdateProxy()
        /// <summary>
        /// 更新响应的Proxy对象
        /// </summary>
        public void UpdateProxy()
        {
            try
            {
                // If ConnectServer has not run, the null proxies throw and the empty catch ignores
                // it, so the new proxy only takes effect on the next ConnectServer.
                _accountService.Proxy = GlobalStates.Proxy;
                _contentService.Proxy = GlobalStates.Proxy;
            }
            catch
            {

            }
        }
        #endregion

        #region 登录方法(验证登录信息) public string LoginOn(string json)
        /// <summary>
        /// 登录方法(验证登录信息)
        /// </summary>
        /// <param name="json">登录信息</param>
        /// <returns></returns>
        public string LoginOn(string json)
        {
            // Without a connection nothing is sent and null is returned.
            if (GlobalStates.IsConnectServer)
            {
                // The login JSON is encrypted with the session key from ConnectServer, and the
                // reply is decrypted with the same key.
                string enjson = GlobalServices.CommonService.EncryptString(json, GlobalStates.SessionID);
                string result = _accountService.LoginOn(enjson);
                result = GlobalServices.CommonService.DecryptString(result, GlobalStates.SessionID);
                // The plain input JSON is parsed as well, because the Password value stored in
                // EnPassword comes from it and not from the reply.
                JObject jobj = JObject.Parse(json);
                JObject jo = JObject.Parse(result);
                // Only msg == 1 stores login state; any other value leaves GlobalStates unchanged
                // but still returns the decrypted reply and publishes the event.
                int msg = jo["msg"].Value<int>();

                if (msg == 1)//登录成功
                {
                    GlobalStates.LoginName = jo.SelectToken("result.memberinfo[0].LoginName").Value<string>();
                    GlobalStates.EnPassword = (string)jobj["Password"];
                    GlobalStates.IsActiveUser = true;
                    GlobalStates.IsServerLogined = true;
                    GlobalStates.LoginJson = json;
                    GlobalStates.MemberID = jo.SelectToken("result.memberinfo[0].MemberID").Value<int>();
                    GlobalStates.NickName = jo.SelectToken("result.memberinfo[0].NickName").Value<string>();
                    GlobalStates.Status = jo.SelectToken("result.memberinfo[0].Status").Value<int>();
                    GlobalStates.LastLoginTime = jo.SelectToken("result.memberinfo[0].LastLoginTime").Value<DateTime>();
                    GlobalStates.VIPState = ((JToken)jo).SelectToken("result.memberinfo[0].VIPState").Value<int>();
                    GlobalStates.VIPExpiredDate = ((JToken)jo).SelectToken("result.memberinfo[0].VIPExpiredDate").Value<DateTime>();
                    GlobalStates.VIPLevel = ((JToken)jo).SelectToken("result.memberinfo[0].VIPLevel").Value<int>();
                    // TeamJson is set only when the reply holds at least one team; otherwise it
                    // keeps its earlier value.
                    if (jo.SelectToken("result.memberteams[0]") != null)
                    {
                        GlobalStates.TeamJson = jo["result"]["memberteams"].ToString();
                    }
                }
                // Published after both a successful and a failed login, so listeners must read the
                // flags themselves.
                GlobalServices.EventService.PublishEvent("CheckUserStatus");
                return result;
            }
            return null;
        }

        #endregion

        #region 退出登录 public string Logout()
        /// <summary>
        /// 退出登录
        /// </summary>
        /// <returns></returns>
        public string Logout()
        {
            // Unlike LoginOn, the logout reply is parsed as plain JSON without decryption, and its
            // field is "code" rather than "msg".
            string result = _accountService.Logout();
            if (result != null)
            {
                JObject jo = JObject.Parse(result);
                int code = jo["code"].Value<int>();

                // Only code == 1 clears the login state and file; other codes return the reply and
                // leave the user logged in.
                if (code == 1)
                {
                    GlobalStates.LoginName = string.Empty;
                    GlobalStates.EnPassword = string.Empty;
                    GlobalStates.IsActiveUser = false;
                    GlobalStates.IsServerLogined = false;
                    GlobalStates.LoginJson = string.Empty;
                    GlobalStates.MemberID = 0;
                    GlobalStates.NickName = string.Empty;
                    GlobalStates.Status = 0;
                    GlobalStates.LastLoginTime = default(DateTime);
                    GlobalStates.UserDataPath = string.Empty;
                    GlobalStates.TeamJson = string.Empty;
                    //删除登录信息
                    DeleteLoginInfoFile();
                    GlobalServices.EventService.PublishEvent("CheckUserStatus");
                }
            }
            return result;
        }
        #endregion

        #region 删除用户登录信息文件  private void DeleteLoginInfoFile()
        /// <summary>
        /// 删除用户登录信息文件
        /// </summary>
        private void DeleteLoginInfoFile()
        {
            // The existence check means a missing login file is not an error.
            if (File.Exists(GlobalConstants.LoginFilePath))
            {
                File.Delete(GlobalConstants.LoginFilePath);
            }
        }

        #endregion

        #region 处理推送来的消息 private int CreateMessages(string json)
        /// <summary>
        /// 处理推送来的消息
        /// </summary>
        /// <param name="json">消息信息</param>
        /// <returns>消息ID</returns>
        private int CreateMessages(string json)
        {
            int result;
            try
            {
                result = 0;
                JObject reply = JObject.Parse(json);
                // A missing or empty "query" array returns 0 without adding messages or publishing
                // ShowMsgTipForm.
                if (reply.SelectToken("query[0]") != null)
                {
                    foreach (JToken jo in reply["query"])
                    {
                        // A missing or mistyped field makes a cast throw; messages added before it
                        // stay in the message center, but the catch returns 0, so none of them are
                        // acknowledged.
                        Message msg = new Message
                        {
                            MsgID = (int)jo["MsgID"],
                            SenderID = (int)jo["SenderID"],
                            Sender = (string)jo["Sender"],
                            SenderIP = (string)jo["SenderIP"],
                            SendTime = jo["SendTime"].Value<DateTime>(),
                            MsgType = (int)jo["MsgType"],
                            Subject = (string)jo["Subject"],
                            Content = (string)jo["Content"],
                            TargetUrl = (string)jo["targetUrl"],
                            Category = (string)jo["Category"]
                        };

                        GlobalServices.MessageCenterService.AddMessage(msg);
                        // The value is overwritten each pass, so it is the MsgID of the last array
                        // element, not the largest: for MsgIDs 10, 12, 11 the result is 11.
                        result = (int)jo["MsgID"];
                    }

                    //有新消息到来时，发布事件
                    GlobalServices.EventService.PublishEvent("ShowMsgTipForm");
                    return result;
                }
                return result;
            }
            catch
            {
                return 0;
            }
        }

        #endregion

        #region 检测WebServer是否可用资源是否可用 private bool CheckWebServer()

        /// <summary>
        /// 检测WebServer是否可用资源是否可用
        /// </summary>
        /// <returns></returns>
        private bool CheckWebServer()
        {
            try
            {
                // A GET to the "/common/test" path of the local web server decides whether it is
                // running.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(GlobalStates.WebServerUrl + "/common/test");
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    // GetResponse throws a WebException for error status codes, so this branch
                    // only sees success codes other than 200, such as 204.
                    if (webResponse.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                (e as WebException)?.Response?.Close();
                // Any exception, including a failed connection, counts as the web server being
                // down, and run then restarts it.
                return false;
            }
        }
        #endregion

        #region 远程调用函数 public string RequestData(WebService webService, int state, string moduleName, string commandName, params string[] args)
        /// <summary>
        /// 远程调用函数
        /// </summary>
        /// <param name="webService">要调用的Web服务</param>
        /// <param name="state">状态</param>
        /// <param name="moduleName">模块名称</param>
        /// <param name="commandName">命令名称</param>
        /// <param name="args">参数</param>
        /// <returns>调用的结果</returns>
        public string RequestData(WebService webService, int state, string moduleName, string commandName, params string[] args)
        {
            string result = null;

            // The arguments are encrypted in place, so an array passed in by the caller holds
            // encrypted values afterwards.
            if (args != null && args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = GlobalServices.CommonService.EncryptString(args[i], GlobalStates.SessionID);
                }
            }

            // A WebService value other than Account or Content leaves result null, which is
            // returned as is.
            switch (webService)
            {
                case WebService.Account:
                    result = _accountService.RequestData(state, moduleName, commandName, args);
                    break;
                case WebService.Content:
                    result = _contentService.RequestData(state, moduleName, commandName, args);
                    break;
            }

            // A null or empty reply is returned without decryption; any other reply is decrypted
            // with the session key.
            if (string.IsNullOrEmpty(result))
            {
                return result;
            }
            return GlobalServices.CommonService.DecryptString(result, GlobalStates.SessionID);
        }
        #endregion

        #region 远程调用函数的另两种写法(HTTP谓词、命名参数)，转交上面的函数
        /// <summary>
        /// A POST reads public data (state 0); a PUT needs the signed-in session (state 1).
        /// </summary>
        public string RequestData(WebService webService, RequestHttpVerb verb, string moduleName, string commandName, params string[] args)
        {
            // For example PUT becomes state 1 and POST becomes state 0, then the call goes through
            // the state-based overload.
            return RequestData(webService, verb == RequestHttpVerb.PUT ? 1 : 0, moduleName, commandName, args);
        }

        /// <summary>
        /// approveRequired is the state: a call that needs the signed-in session.
        /// </summary>
        public string RequestData(WebService webService, bool approveRequired, string controller, string action, PostType postType, string args)
        {
            // The single args string becomes a one-element params array for the state-based
            // overload.
            return RequestData(webService, approveRequired ? 1 : 0, controller, action, args);
        }
        #endregion
    }
}
