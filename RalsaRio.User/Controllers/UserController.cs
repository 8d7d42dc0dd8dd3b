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
    [Layout("User")]
    class UserController : Controller
    {
        protected override IActionResult OnException(Exception err)
        {
           return Redirect("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(Request.Uri.PathAndQuery));
        }
        public override object Clone()
        {
            return MemberwiseClone();
        }

        private static string ToJsonInteger(string value)
        {
            return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        public IActionResult Index()
        {
            ViewData["isAutoLogin"] = 0;
            ViewData["resultjson"] = "{}";

            string resultjosn;
            if (GlobalStates.IsConnectServer && !GlobalStates.IsActiveServerLogined && UserModel.AutoLogin(out resultjosn))
            {
                ViewData["isAutoLogin"] =1;
                ViewData["resultjson"] = resultjosn;
            }
            ViewData["LastLoginTime"] = "";
            ViewData["Mac"]="";

            string mac= GlobalServices.CommonService.GetLocalMac();
            if (mac != DateTime.Now.ToLongDateString())
            {
                ViewData["Mac"]= mac;
            }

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
          string resultjosn=  GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "LoadRegisterUserInfo");
          JObject myjo = JObject.Parse(resultjosn);
            ViewData["NickName"] = GlobalStates.NickName;
            if (myjo["title"].Value<string>() != null)
            {
                ViewData["Title"] = myjo["title"].Value<string>();
            }
            else
            {
                ViewData["Title"] = "";
            }
            if (myjo["career"].Value<string>() != null)
            {
                ViewData["Career"] = myjo["career"].Value<string>();
            }
            else
            {
                ViewData["Career"] = "";
            }
            return Render();

        }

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
            if (!(GlobalStates.IsConnectServer))
            {
                return Redirect("/user/notpermission?msg=" + GlobalServices.CommonService.MyUrlEnCode(GlobalServices.MessageResourceService.GetResourceString("NotConnectServerAlert")));
            }
            return Render();
            
        }

        public IActionResult personalinfo()
        {
                string resultjosn = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetMemberInfo");
                JObject myjo = JObject.Parse(resultjosn);
                ViewData["memberid"] = GlobalStates.MemberID;
                ViewData["interests"] = Newtonsoft.Json.JsonConvert.SerializeObject(myjo["interests"]);
                ViewData["specs"] = Newtonsoft.Json.JsonConvert.SerializeObject(myjo["specs"]);

                ViewData["LoginName"] = myjo["LoginName"].Value<string>();
                ViewData["RealName"] ="";
                if (myjo.SelectToken("query.RealName").Value<string>()!=null)
                {
                    ViewData["RealName"]= myjo.SelectToken("query.RealName").Value<string>();
                }
                ViewData["Male"] = "checked = \"checked\"";
                ViewData["Female"] = "";
                if (myjo.SelectToken("query.Sex").Value<string>()!=null)
                {
                    if (myjo.SelectToken("query.Sex").Value<int>() == 1)
                    {
                       ViewData["Male"] = "checked = \"checked\"";
                    }
                    else
                    {
                      ViewData["Female"] = "checked = \"checked\"";
                    }
                }

                
                ViewData["YearTxt"] = "1950";
                ViewData["MonthTxt"] = "1";
                ViewData["DayTxt"] = "1";
                if (myjo.SelectToken("query.Birthday").Value<string>()!=null)
                {
                    DateTime time= myjo.SelectToken("query.Birthday").Value<DateTime>();
                    ViewData["YearTxt"] = time.Year;
                    ViewData["MonthTxt"] = time.Month;
                    ViewData["DayTxt"] = time.Day;
                }

                ViewData["ProvinceTxt"] = "";
                ViewData["CityTxt"] = "";
                ViewData["AreaTxt"] = "";
                if (myjo.SelectToken("query.City").Value<string>()!=null)
                {
                    string strtemp= myjo.SelectToken("query.City").Value<string>();
                    string[] arr = strtemp.Split(',');
                    if (arr.Length >= 3)
                    {
                        ViewData["ProvinceTxt"] = arr[0];
                        ViewData["CityTxt"] = arr[1];
                        ViewData["AreaTxt"] = arr[2];
                    }
                }


                ViewData["Career"] = "";
                if (myjo.SelectToken("query.Career").Value<string>() != null)
                {
                    ViewData["Career"] = myjo.SelectToken("query.Career").Value<string>();
                }

                ViewData["Address"] = "";
                if (myjo.SelectToken("query.Address").Value<string>() != null)
                {
                    ViewData["Address"] = myjo.SelectToken("query.Address").Value<string>();
                }

                ViewData["Zipcode"] = "";
                if (myjo.SelectToken("query.Zipcode").Value<string>() != null)
                {
                    ViewData["Zipcode"] = myjo.SelectToken("query.Zipcode").Value<string>();
                }

                ViewData["Phone"] = "";
                if (myjo.SelectToken("query.Phone").Value<string>() != null)
                {
                    ViewData["Phone"] = myjo.SelectToken("query.Phone").Value<string>();
                }

                ViewData["Intro"] = "";
                if (myjo.SelectToken("query.Intro").Value<string>() != null)
                {
                    ViewData["Intro"] = myjo.SelectToken("query.Intro").Value<string>();
                }

                ViewData["Trade"] = "";
                if (myjo.SelectToken("query.Trade").Value<string>() != null)
                {
                    ViewData["Trade"] = myjo.SelectToken("query.Trade").Value<string>();
                }

                ViewData["Education"] = "";
                if (myjo.SelectToken("query.Education").Value<string>() != null)
                {
                    ViewData["Education"] = myjo.SelectToken("query.Education").Value<string>();
                }

                ViewData["QQ"] = "";
                if (myjo.SelectToken("query.QQ").Value<string>() != null)
                {
                    ViewData["QQ"] = myjo.SelectToken("query.QQ").Value<string>();
                }

                ViewData["Email"] = "";
                if (myjo.SelectToken("query.Email").Value<string>() != null)
                {
                    ViewData["Email"] = myjo.SelectToken("query.Email").Value<string>();
                }
           

            return Render();
        }

        public IActionResult notpermission()
        {
            if (Parameters["msg"] == null)
            {
                ViewData["msg"] = "意外错误！";
            }
            else {
                ViewData["msg"] = Parameters["msg"];
            }

            return Render();
        }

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
            ViewData["memberid"] = GlobalStates.MemberID;
            string resultjosn = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetUserDetail", "{\"userid\":" + ToJsonInteger(Parameters["userid"]) + "}");
            ViewData["resultjson"] = resultjosn;
            return Render();
        }

        //post
        public IActionResult RegisterInsert()
        {
            String resultjason = UserModel.Insert_MemberReg(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult IsExistLoginName()
        {
            String resultjason = "1";
            String LoginName = Parameters["LoginName"];
            if (!String.IsNullOrEmpty(LoginName))
            {
                resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "CheckLoginName", LoginName);
            }
            else
            {
                resultjason = "1";
            }
            
            return new StringContent(resultjason);
        }


        public IActionResult IsExistNickName()
        {
            String resultjason = UserModel.CheckIsExistNickName(Parameters["NickName"]);
            return new StringContent(resultjason);
        }

        public IActionResult LoginPost()
        {
            if (!String.IsNullOrEmpty(Parameters["json"]))
           {      
             String resultjason = UserModel.LoginOn(Parameters["json"]);
             return new StringContent(resultjason);
            }
            else
            {
                return new StringContent("");
            }
        }

        public IActionResult resetpsw2Post()
        {
            String resultjason = UserModel.ModifyPassword(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult findpswbyemailPost()
        {
            String resultjason = UserModel.SendGetPasswordEmail(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult resetpswPost()
        {
            String resultjason = UserModel.ResetPassword(Parameters["json"]);
            return new StringContent(resultjason);
        }


        public IActionResult personalinfoLoad()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetMemberInfo");
            return new StringContent(resultjason);
        }

        public IActionResult personalinfoPost()
        {    
            String resultjason = UserModel.SaveMemberInfo(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult logout()
        {    
            GlobalServices.RequestService.Logout();
            return Render("index");
        }


        public IActionResult GetFace()
        {     
            return new StringContent(string.Empty);
        }


        public IActionResult UploadFace()
        { 
            String resultjason = UserModel.UploadFace(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult RetryActiveMail()
        {
            String resultjason = UserModel.RetryActiveMail(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult GetMemberQuestion()
        {
            String resultjason = UserModel.GetMemberQuestion(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult submitchangemail()
        {
            String resultjason = UserModel.SubmitChangeMail(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult Feedback()
        {
            if (!(GlobalStates.IsActiveServerLogined))
            {
                return Redirect("/user/login");
            }

            return Render();
        }

        public IActionResult InsertNewFeedback()
        {
            String resultjason = UserModel.InsertNewFeedback(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult Recharge()
        {
            return Render();
        }


        public IActionResult ViewRechargeSN()
        {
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
            string flag = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case", "GetOneSysteNotice", "{\"id\":" + ToJsonInteger(Parameters["id"]) + "}");           
            JObject myjo = JObject.Parse(flag);

            ViewData["Title"] = myjo["Title"].Value<string>();
            ViewData["PublishTime"] = myjo["PublishTime"].Value<DateTime>().ToLocalTime();
            ViewData["Content"] = myjo["Content"].Value<string>();

 
            return Render();
        }

        public IActionResult allnotice()
        {    
            return Render();
        }



        public IActionResult messagelist()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "GetUserNewMessageCount");
            ViewData["count"] = resultjason;
            return Render();
        }

        public IActionResult GetUserMessages()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "GetUserMessages", Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult UpdateUserMessageRead()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "UpdateUserMessageRead", Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult DeleteUserMessage()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "DeleteUserMessage", Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult DeleteUserAllMessage()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "DeleteUserAllMessage");
            return new StringContent(resultjason);
        }


        public IActionResult FriendList()
        {
            return Render();
        }

        

        public IActionResult GetFriendList()
        {
            String resultjason = UserModel.GetFriendList(Parameters["json"]);
            return new StringContent(resultjason);
        }


        public IActionResult GetFriend()
        {
            String resultjason = UserModel.GetFriend(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult GetGroup()
        {
            String resultjason = UserModel.GetGroup(Parameters["json"]);
            return new StringContent(resultjason);
        }


        public IActionResult GetFriendGroupInfo()
        {
            String resultjason = UserModel.GetFriendGroupInfo(Parameters["json"]);
            return new StringContent(resultjason);
        }


        public IActionResult AddFriend()
        {
            String resultjason = UserModel.AddFriend(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult DeleteFriend()
        {
            String resultjason = UserModel.DeleteFriend(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult AddFriendToGroup()
        {
            String resultjason = UserModel.AddFriendToGroup(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult DeleteFriendFromGroup()
        {
            String resultjason = UserModel.DeleteFriendFromGroup(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult CreateGroup()
        {
            String resultjason = UserModel.CreateGroup(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult DeleteGroup()
        {
            String resultjason = UserModel.DeleteGroup(Parameters["json"]);
            return new StringContent(resultjason);
        }


        public IActionResult UpdateRemark()
        {
            String resultjason = UserModel.UpdateRemark(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult UpdateDescription()
        {
            String resultjason = UserModel.UpdateDescription(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult UpdateGroupName()
        {
            String resultjason = UserModel.UpdateGroupName(Parameters["json"]);
            return new StringContent(resultjason);
        }


        public IActionResult RequestCloseFriend()
        {
            String resultjason = UserModel.RequestCloseFriend(Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult DeleteCloseFriend()
        {
            String resultjason = UserModel.DeleteCloseFriend(Parameters["json"]);
            return new StringContent(resultjason);
        }




        public IActionResult GetMemberGroups()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "GetMemberGroups");
            return new StringContent(resultjason);
        }


        public IActionResult GetMemberFriendList()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "GetMemberFriendList", Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult DeleteMemberInterest()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "DeleteMemberInterest", Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult AddMemberInterest()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "AddMemberInterest", Parameters["json"]);
            return new StringContent(resultjason);
        }


        public IActionResult GetMemberSpecs()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetMemberSpecs", Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult DeleteMemberSpec()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "DeleteMemberSpec", Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult GetUserToMemberSpec()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetUserToMemberSpec", Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult AddMemberUserSpec()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "AddMemberUserSpec", Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult GetInterestSpecTags()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetInterestSpecTags", Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult privatemsgtalk()
        {
         
            string resultjosn = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "GetMemberInfoForPrivateMsgTalk", "{\"userid\":" + ToJsonInteger(Parameters["userid"]) + "}");
            JObject myjo = JObject.Parse(resultjosn);
            ViewData["title"] = "与 " + myjo.SelectToken("query[0].NickName").Value<string>() + " 私信";
            ViewData["nickname"] = myjo.SelectToken("query[0].NickName").Value<string>();
            ViewData["nicknamelink"] = GlobalServices.CommonService.MyUrlEnCode(myjo.SelectToken("query[0].NickName").Value<string>());
            ViewData["prestigelevel"] = myjo.SelectToken("query[0].PrestigeLevel").Value<string>();
            ViewData["userid"] = myjo.SelectToken("query[0].MemberID").Value<string>();
            ViewData["face"] = myjo.SelectToken("query[0].Face").Value<string>();
            ViewData["downurl"] = GlobalConstants.DownloadURL;

            return Render();
        }

        public IActionResult privatemsglist()
        {
            ViewData["downurl"] = GlobalConstants.DownloadURL;
            ViewData["title"] = "与 " + Parameters["nickname"] + " 的聊天记录";
            ViewData["memberid"] = GlobalStates.MemberID;
            return Render();
        }



        public IActionResult GetMemberPrivateMsgList()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "GetMemberPrivateMsgList", Parameters["json"]);
            return new StringContent(resultjason);
        }


        public IActionResult GetMemberPrivateMsgNoRead()
        {
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "GetMemberPrivateMsgNoRead", Parameters["json"]);
            return new StringContent(resultjason);
        }

        public IActionResult InsertMemberPrivateMsg()
        {

            JObject mym = JObject.Parse(Parameters["json"]);
            mym["body"] =  mym["body"].Value<string>().Replace(GlobalStates.WebServerUrl, "");
           
            String resultjason = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "InsertMemberPrivateMsg", JsonConvert.SerializeObject(mym));
            return new StringContent(resultjason);
        }
    }
}
