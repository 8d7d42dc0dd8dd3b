/*
 * Serves the user area of a local HTTP server through two kinds of action: page actions fill
 * ViewData and call Render, and data actions return the raw JSON string from UserModel,
 * AccountModel or GlobalServices.RequestService as StringContent. Session state is read from the
 * static GlobalStates (IsConnectServer, IsActiveServerLogined, LoginName, MemberID), and several
 * pages use it to choose between rendering and redirecting to /user/login, /user/register or
 * /user/notpermission. Numeric ids taken from request parameters pass through ToJsonInteger before
 * they are spliced into hand-built JSON request bodies.
 */
using System;
using System.Globalization;

using HttpServer;
using HttpServer.Mvc;
using HttpServer.Mvc.ActionResults;
using HttpServer.Mvc.Controllers;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;
using RalsaRio.User.Models;

namespace RalsaRio.User.Controllers
{
    /// <summary>
    /// Declares no fields of its own, so the MemberwiseClone in Clone copies only what the
    /// Controller base holds, and every action reads shared session state from GlobalStates rather
    /// than from the instance.
    /// </summary>
    [Layout("User")]
    class UserController : Controller
    {
        /// <summary>
        /// Turns an exception that reaches this hook into a redirect to the static error page,
        /// passing the failing request's path and query, URL-encoded by MyUrlEnCode, as the msg
        /// parameter.
        /// </summary>
        protected override IActionResult OnException(Exception err)
        {
           return Redirect("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(Request.Uri.PathAndQuery));
        }
        /// <summary>
        /// Returns a shallow copy, so reference-typed state in the base controller is shared
        /// between the clone and the original.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Normalizes an id before it is concatenated into JSON text: NumberStyles.Integer accepts
        /// only surrounding whitespace, an optional sign and digits, so for example " 0042 "
        /// becomes "42". Text that is not an integer, null, or a value outside the long range
        /// throws instead of reaching the request body.
        /// </summary>
        private static string ToJsonInteger(string value)
        {
            return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        public IActionResult Index()
        {
            // Defaults are written first so the view always finds isAutoLogin and resultjson, even
            // when no auto-login is attempted or it fails.
            ViewData["isAutoLogin"] = 0;
            ViewData["resultjson"] = "{}";

            string jsonResult;
            // Auto-login runs only when the server is reachable and no session is active yet; the
            // && order means UserModel.AutoLogin is not called at all otherwise, and jsonResult is
            // used only when it returns true.
            if (GlobalStates.IsConnectServer && !GlobalStates.IsActiveServerLogined && UserModel.AutoLogin(out jsonResult))
            {
                // Flags the view that an auto-login just succeeded and hands it the login response
                // JSON.
                ViewData["isAutoLogin"] =1;
                ViewData["resultjson"] = jsonResult;
            }
            ViewData["LastLoginTime"] = "";
            ViewData["Mac"]="";

            string mac= GlobalServices.CommonService.GetLocalMac();
            if (mac != DateTime.Now.ToLongDateString())
            {
                ViewData["Mac"]= mac;
            }

            // For a logged-in user Hide2 is empty and the last login time is shown in "yyyy-MM-dd
            // HH:mm" form; otherwise Hide2 carries "hide" and LastLoginTime stays the empty string
            // set above.
            if (GlobalStates.IsActiveServerLogined)
            {
                ViewData["Hide2"] = "";
                ViewData["LastLoginTime"] = GlobalStates.LastLoginTime.ToString("yyyy-MM-dd HH:mm");
            }
            else
            {
                ViewData["Hide2"] = "hide";
            }
          
            return Render();
            
        }


        public IActionResult Register()
        {
          // Fetches the prefill data for the registration form; the nickname comes from local
          // session state instead of this response.
          string jsonResult=  GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "LoadRegisterUserInfo");
          JObject info = JObject.Parse(jsonResult);
            ViewData["NickName"] = GlobalStates.NickName;
            // A JSON null yields null from Value<string>(), and that case is written to the view
            // as the empty string; Career below is handled the same way.
            if (info["title"].Value<string>() != null)
            {
                ViewData["Title"] = info["title"].Value<string>();
            }
            else
            {
                ViewData["Title"] = "";
            }
            if (info["career"].Value<string>() != null)
            {
                ViewData["Career"] = info["career"].Value<string>();
            }
            else
            {
                ViewData["Career"] = "";
            }
            return Render();

        }

        /// <summary>
        /// Password change is only offered to a logged-in user; any other caller is sent to the
        /// login page.
        /// </summary>
        public IActionResult changepsw()
        {
            if (!(GlobalStates.IsActiveServerLogined))
            {
                return Redirect("/user/login");
            }
            return Render();
            
        }
        public IActionResult login()
        {
            // An already logged-in user skips the login form: a login name that is empty, null or
            // the literal text "null" sends them to registration, and any other name goes to the
            // user index.
            if (GlobalStates.IsActiveServerLogined)
            {
                if (GlobalStates.LoginName == "null" || String.IsNullOrEmpty(GlobalStates.LoginName))
                {
                    return Redirect("/user/register");
                }
                else
                {
                    return Redirect("/user/index");
                }
            }
            
            return Render();
        }

        public IActionResult findpsw()
        {
            // Password recovery needs the server, so without a connection the user is redirected
            // to notpermission with the localized NotConnectServerAlert text, URL-encoded into
            // msg.
            if (!(GlobalStates.IsConnectServer))
            {
                return Redirect("/user/notpermission?msg=" + GlobalServices.CommonService.MyUrlEnCode(GlobalServices.MessageResourceService.GetResourceString("NotConnectServerAlert")));
            }
            return Render();
            
        }

        public IActionResult personalinfo()
        {
                // Builds the profile edit page from one GetMemberInfo response: the top-level
                // interests and specs are re-serialized to JSON text for the page, and the profile
                // fields are read from the nested query object.
                string jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetMemberInfo");
                JObject info = JObject.Parse(jsonResult);
                ViewData["memberid"] = GlobalStates.MemberID;
                ViewData["interests"] = Newtonsoft.Json.JsonConvert.SerializeObject(info["interests"]);
                ViewData["specs"] = Newtonsoft.Json.JsonConvert.SerializeObject(info["specs"]);

                ViewData["LoginName"] = info["LoginName"].Value<string>();
                ViewData["RealName"] ="";
                // Each optional profile field follows the same pattern: start from an empty string
                // and overwrite it only when the token under query is not null.
                if (info.SelectToken("query.RealName").Value<string>()!=null)
                {
                    ViewData["RealName"]= info.SelectToken("query.RealName").Value<string>();
                }
                // Male is checked by default, so a missing Sex leaves it selected; a present Sex
                // equal to 1 also selects Male, and any other number selects Female.
                ViewData["Male"] = "checked = \"checked\"";
                ViewData["Female"] = "";
                if (info.SelectToken("query.Sex").Value<string>()!=null)
                {
                    if (info.SelectToken("query.Sex").Value<int>() == 1)
                    {
                       ViewData["Male"] = "checked = \"checked\"";
                    }
                    else
                    {
                      ViewData["Female"] = "checked = \"checked\"";
                    }
                }

                
                // The birthday pickers start from a fixed default year, month and day, and the
                // year, month and day of query.Birthday replace them only when that token is
                // present.
                ViewData["YearTxt"] = "1950";
                ViewData["MonthTxt"] = "1";
                ViewData["DayTxt"] = "1";
                if (info.SelectToken("query.Birthday").Value<string>()!=null)
                {
                    DateTime time= info.SelectToken("query.Birthday").Value<DateTime>();
                    ViewData["YearTxt"] = time.Year;
                    ViewData["MonthTxt"] = time.Month;
                    ViewData["DayTxt"] = time.Day;
                }

                ViewData["ProvinceTxt"] = "";
                ViewData["CityTxt"] = "";
                ViewData["AreaTxt"] = "";
                // City is stored as one comma-separated text with province, city and area in that
                // order. With three or more parts the first three are used, so "A,B,C,D" fills A,
                // B and C; with fewer than three parts all three fields stay empty.
                if (info.SelectToken("query.City").Value<string>()!=null)
                {
                    string city= info.SelectToken("query.City").Value<string>();
                    string[] arr = city.Split(',');
                    if (arr.Length >= 3)
                    {
                        ViewData["ProvinceTxt"] = arr[0];
                        ViewData["CityTxt"] = arr[1];
                        ViewData["AreaTxt"] = arr[2];
                    }
                }


                // The remaining text fields from Career down to Email have no default value other
                // than the empty string.
                ViewData["Career"] = "";
                if (info.SelectToken("query.Career").Value<string>() != null)
                {
                    ViewData["Career"] = info.SelectToken("query.Career").Value<string>();
                }

                ViewData["Address"] = "";
                if (info.SelectToken("query.Address").Value<string>() != null)
                {
                    ViewData["Address"] = info.SelectToken("query.Address").Value<string>();
                }

                ViewData["Zipcode"] = "";
                if (info.SelectToken("query.Zipcode").Value<string>() != null)
                {
                    ViewData["Zipcode"] = info.SelectToken("query.Zipcode").Value<string>();
                }

                ViewData["Phone"] = "";
                if (info.SelectToken("query.Phone").Value<string>() != null)
                {
                    ViewData["Phone"] = info.SelectToken("query.Phone").Value<string>();
                }

                ViewData["Intro"] = "";
                if (info.SelectToken("query.Intro").Value<string>() != null)
                {
                    ViewData["Intro"] = info.SelectToken("query.Intro").Value<string>();
                }

                ViewData["Trade"] = "";
                if (info.SelectToken("query.Trade").Value<string>() != null)
                {
                    ViewData["Trade"] = info.SelectToken("query.Trade").Value<string>();
                }

                ViewData["Education"] = "";
                if (info.SelectToken("query.Education").Value<string>() != null)
                {
                    ViewData["Education"] = info.SelectToken("query.Education").Value<string>();
                }

                ViewData["QQ"] = "";
                if (info.SelectToken("query.QQ").Value<string>() != null)
                {
                    ViewData["QQ"] = info.SelectToken("query.QQ").Value<string>();
                }

                ViewData["Email"] = "";
                if (info.SelectToken("query.Email").Value<string>() != null)
                {
                    ViewData["Email"] = info.SelectToken("query.Email").Value<string>();
                }
           

            return Render();
        }

        public IActionResult notpermission()
        {
            // Shows the msg query parameter, which findpsw fills with a localized alert; without
            // one, a fixed fallback message is displayed.
            if (Parameters["msg"] == null)
            {
                ViewData["msg"] = "意外错误！";
            }
            else {
                ViewData["msg"] = Parameters["msg"];
            }

            return Render();
        }

        /// <summary>
        /// Mail change, like password change, is only offered to a logged-in user; any other caller
        /// is redirected to login.
        /// </summary>
        public IActionResult changemail()
        {
            if (!(GlobalStates.IsActiveServerLogined))
            {
                return Redirect("/user/login");
            }
            return Render();
        }

        public IActionResult userdetail()
        {
            // memberid lets the view compare the viewer with the profile being shown; the profile
            // itself is passed as raw JSON in resultjson.
            ViewData["memberid"] = GlobalStates.MemberID;
            // The userid parameter is normalized first, so "0042" produces the body {"userid":42}.
            string jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetUserDetail", "{\"userid\":" + ToJsonInteger(Parameters["userid"]) + "}");
            ViewData["resultjson"] = jsonResult;
            return Render();
        }

        //post
        public IActionResult RegisterInsert()
        {
            // Registration submit: the posted json parameter goes to UserModel unchanged, and its
            // reply is returned as the response body.
            String jsonResult = UserModel.Insert_MemberReg(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult IsExistLoginName()
        {
            // Starts from "1" and keeps that answer when no LoginName is sent, so an empty name
            // gets the same reply as one that is taken and the server is not asked.
            String jsonResult = "1";
            String loginName = Parameters["LoginName"];
            if (!String.IsNullOrEmpty(loginName))
            {
                // Unlike most calls here, the bare login name is passed as the request argument
                // instead of a JSON object.
                jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "CheckLoginName", loginName);
            }
            else
            {
                jsonResult = "1";
            }
            
            return new StringContent(jsonResult);
        }


        public IActionResult IsExistNickName()
        {
            String jsonResult = UserModel.CheckIsExistNickName(Parameters["NickName"]);
            return new StringContent(jsonResult);
        }

        public IActionResult LoginPost()
        {
            // An empty or missing json parameter yields an empty response body without calling
            // UserModel.LoginOn.
            if (!String.IsNullOrEmpty(Parameters["json"]))
           {      
             String jsonResult = UserModel.LoginOn(Parameters["json"]);
             return new StringContent(jsonResult);
            }
            else
            {
                return new StringContent("");
            }
        }

        /// <summary>
        /// The password endpoints below pass the posted json straight to UserModel: ModifyPassword
        /// here, SendGetPasswordEmail and ResetPassword next, with each reply returned as-is.
        /// </summary>
        public IActionResult resetpsw2Post()
        {
            String jsonResult = UserModel.ModifyPassword(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult findpswbyemailPost()
        {
            String jsonResult = UserModel.SendGetPasswordEmail(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult resetpswPost()
        {
            String jsonResult = UserModel.ResetPassword(Parameters["json"]);
            return new StringContent(jsonResult);
        }


        public IActionResult personalinfoLoad()
        {
            // Same GetMemberInfo request that personalinfo renders from, but here the raw JSON
            // goes back to the page script.
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetMemberInfo");
            return new StringContent(jsonResult);
        }

        public IActionResult personalinfoPost()
        {    
            // Saves the edited profile; the json is forwarded unchanged, so its shape must match
            // what UserModel.SaveMemberInfo expects.
            String jsonResult = UserModel.SaveMemberInfo(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult logout()
        {    
            // Ends the session through the request service, then renders the index view directly;
            // Index() is not run, so none of the ViewData it fills is set here.
            GlobalServices.RequestService.Logout();
            return Render("index");
        }


        public IActionResult GetFace()
        {     
            // Always returns an empty body, whatever the request carries.
            return new StringContent(string.Empty);
        }


        public IActionResult UploadFace()
        { 
            // The face image data arrives inside the json parameter and is handed to UserModel
            // unchanged.
            String jsonResult = UserModel.UploadFace(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        /// <summary>
        /// Mail-related pass-throughs: resending the activation mail, reading the member's security
        /// question and submitting a new mail address each forward the posted json unchanged.
        /// </summary>
        public IActionResult RetryActiveMail()
        {
            String jsonResult = UserModel.RetryActiveMail(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult GetMemberQuestion()
        {
            String jsonResult = UserModel.GetMemberQuestion(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult submitchangemail()
        {
            String jsonResult = UserModel.SubmitChangeMail(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult Feedback()
        {
            // Feedback needs a logged-in user; anonymous callers are redirected to login.
            if (!(GlobalStates.IsActiveServerLogined))
            {
                return Redirect("/user/login");
            }

            return Render();
        }

        public IActionResult InsertNewFeedback()
        {
            // Stores the feedback by forwarding the posted json to UserModel and returning its
            // reply.
            String jsonResult = UserModel.InsertNewFeedback(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult Recharge()
        {
            return Render();
        }


        public IActionResult ViewRechargeSN()
        {
            // Recharge actions go through AccountModel: this one looks up a recharge serial
            // number, and RechargeBySN below applies it; both forward json unchanged.
            String resultjason = AccountModel.ViewRechargeSN(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult RechargeBySN()
        {
            String resultjason = AccountModel.RechargeBySN(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult systemnotice()
        {
            // Loads one notice from the Content service by id, with the id normalized first so
            // that for example " 7" is sent as {"id":7}.
            string jsonResult = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case", "GetOneSysteNotice", "{\"id\":" + ToJsonInteger(Parameters["id"]) + "}");           
            JObject notice = JObject.Parse(jsonResult);

            ViewData["Title"] = notice["Title"].Value<string>();
            // PublishTime is parsed as a DateTime and converted to the machine's local time before
            // display.
            ViewData["PublishTime"] = notice["PublishTime"].Value<DateTime>().ToLocalTime();
            ViewData["Content"] = notice["Content"].Value<string>();

 
            return Render();
        }

        public IActionResult allnotice()
        {    
            return Render();
        }



        public IActionResult messagelist()
        {
            // The unread-message count is placed in the view as the raw response text, not as a
            // parsed number.
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "GetUserNewMessageCount");
            ViewData["count"] = jsonResult;
            return Render();
        }

        public IActionResult GetUserMessages()
        {
            // The message-list endpoints pass the posted json to the Account service's User
            // handler: paging through messages, marking them read and deleting one;
            // DeleteUserAllMessage sends no argument.
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "GetUserMessages", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult UpdateUserMessageRead()
        {
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "UpdateUserMessageRead", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult DeleteUserMessage()
        {
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "DeleteUserMessage", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult DeleteUserAllMessage()
        {
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "DeleteUserAllMessage");
            return new StringContent(jsonResult);
        }


        public IActionResult FriendList()
        {
            return Render();
        }

        

        public IActionResult GetFriendList()
        {
            // Friend and group endpoints from here down to DeleteCloseFriend all forward the
            // posted json to the matching UserModel method and return its reply unchanged.
            String jsonResult = UserModel.GetFriendList(Parameters["json"]);
            return new StringContent(jsonResult);
        }


        public IActionResult GetFriend()
        {
            String jsonResult = UserModel.GetFriend(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult GetGroup()
        {
            String jsonResult = UserModel.GetGroup(Parameters["json"]);
            return new StringContent(jsonResult);
        }


        public IActionResult GetFriendGroupInfo()
        {
            String jsonResult = UserModel.GetFriendGroupInfo(Parameters["json"]);
            return new StringContent(jsonResult);
        }


        public IActionResult AddFriend()
        {
            // Adding or deleting a friend and moving a friend into or out of a group each map
            // one-to-one onto a UserModel method of the same name.
            String jsonResult = UserModel.AddFriend(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult DeleteFriend()
        {
            String jsonResult = UserModel.DeleteFriend(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult AddFriendToGroup()
        {
            String jsonResult = UserModel.AddFriendToGroup(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult DeleteFriendFromGroup()
        {
            String jsonResult = UserModel.DeleteFriendFromGroup(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        /// <summary>
        /// Group create, delete and rename, together with remark and description updates, follow
        /// the same pass-through pattern.
        /// </summary>
        public IActionResult CreateGroup()
        {
            String jsonResult = UserModel.CreateGroup(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult DeleteGroup()
        {
            String jsonResult = UserModel.DeleteGroup(Parameters["json"]);
            return new StringContent(jsonResult);
        }


        public IActionResult UpdateRemark()
        {
            String jsonResult = UserModel.UpdateRemark(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult UpdateDescription()
        {
            String jsonResult = UserModel.UpdateDescription(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult UpdateGroupName()
        {
            String jsonResult = UserModel.UpdateGroupName(Parameters["json"]);
            return new StringContent(jsonResult);
        }


        public IActionResult RequestCloseFriend()
        {
            // RequestCloseFriend and DeleteCloseFriend are also one-to-one forwards to UserModel.
            String jsonResult = UserModel.RequestCloseFriend(Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult DeleteCloseFriend()
        {
            String jsonResult = UserModel.DeleteCloseFriend(Parameters["json"]);
            return new StringContent(jsonResult);
        }




        public IActionResult GetMemberGroups()
        {
            // From here on, the Account service is called directly through RequestService with
            // handler Friend or User, skipping UserModel; GetMemberGroups sends no argument.
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "GetMemberGroups");
            return new StringContent(jsonResult);
        }


        public IActionResult GetMemberFriendList()
        {
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "GetMemberFriendList", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult DeleteMemberInterest()
        {
            // Interest and spec endpoints forward the posted json unchanged to the User handler;
            // the page script builds the request shape.
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "DeleteMemberInterest", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult AddMemberInterest()
        {
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "AddMemberInterest", Parameters["json"]);
            return new StringContent(jsonResult);
        }


        public IActionResult GetMemberSpecs()
        {
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetMemberSpecs", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult DeleteMemberSpec()
        {
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "DeleteMemberSpec", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult GetUserToMemberSpec()
        {
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetUserToMemberSpec", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult AddMemberUserSpec()
        {
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "AddMemberUserSpec", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult GetInterestSpecTags()
        {
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetInterestSpecTags", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult privatemsgtalk()
        {
         
            // Loads the chat partner with the normalized userid and reads every field from the
            // first element of the query array in the response.
            string jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "GetMemberInfoForPrivateMsgTalk", "{\"userid\":" + ToJsonInteger(Parameters["userid"]) + "}");
            JObject info = JObject.Parse(jsonResult);
            ViewData["title"] = "与 " + info.SelectToken("query[0].NickName").Value<string>() + " 私信";
            ViewData["nickname"] = info.SelectToken("query[0].NickName").Value<string>();
            // The nickname is stored twice: as plain text for display and URL-encoded through
            // MyUrlEnCode for use inside links.
            ViewData["nicknamelink"] = GlobalServices.CommonService.MyUrlEnCode(info.SelectToken("query[0].NickName").Value<string>());
            ViewData["prestigelevel"] = info.SelectToken("query[0].PrestigeLevel").Value<string>();
            ViewData["userid"] = info.SelectToken("query[0].MemberID").Value<string>();
            ViewData["face"] = info.SelectToken("query[0].Face").Value<string>();
            ViewData["downurl"] = GlobalConstants.DownloadURL;

            return Render();
        }

        public IActionResult privatemsglist()
        {
            // Unlike privatemsgtalk, this page takes the partner's nickname straight from the
            // request parameter instead of asking the server.
            ViewData["downurl"] = GlobalConstants.DownloadURL;
            ViewData["title"] = "与 " + Parameters["nickname"] + " 的聊天记录";
            ViewData["memberid"] = GlobalStates.MemberID;
            return Render();
        }



        public IActionResult GetMemberPrivateMsgList()
        {
            // Private-message history and unread lookups forward the posted json to the Friend
            // handler unchanged.
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "GetMemberPrivateMsgList", Parameters["json"]);
            return new StringContent(jsonResult);
        }


        public IActionResult GetMemberPrivateMsgNoRead()
        {
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "GetMemberPrivateMsgNoRead", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult InsertMemberPrivateMsg()
        {

            // The message is parsed, its body is edited, and it is serialized again, so the
            // outgoing JSON carries every other property of the posted object.
            JObject msg = JObject.Parse(Parameters["json"]);
            // Every occurrence of GlobalStates.WebServerUrl is removed from the body, so a link
            // written as that base followed by /img/a.png is sent as /img/a.png.
            msg["body"] =  msg["body"].Value<string>().Replace(GlobalStates.WebServerUrl, "");
           
            String jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "InsertMemberPrivateMsg", JsonConvert.SerializeObject(msg));
            return new StringContent(jsonResult);
        }
    }
}
