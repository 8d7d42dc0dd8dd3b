/*
 * Serves the user account pages and their AJAX endpoints on the local MVC server. Page actions
 * fill ViewData from the login state in GlobalStates and, when logged in, from JSON fetched
 * through GlobalServices.RequestService.RequestData on the Account web service, then render a view
 * under the "Account" layout. Data actions forward the request's "json" parameter to a remote
 * method and return the reply text unchanged. An exception that escapes an action becomes a
 * redirect to the error page, with the failing URL in its query string.
 */
#region

using System;
using HttpServer;
using HttpServer.Mvc;
using HttpServer.Mvc.ActionResults;
using HttpServer.Mvc.Controllers;
using RalsaRio.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaRio.User.Models;

#endregion

namespace RalsaRio.User.Controllers
{
    [Layout("Account")]
    internal class AccountController : Controller
    {
        #region Public Methods

        /// <summary>
        /// Returns a shallow copy, so reference-typed fields are shared between the original and
        /// the clone.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        #endregion

        #region Protected Methods

        protected override IActionResult OnException(Exception err)
        {
            // The path and query of the failing request are URL-encoded so that they arrive intact
            // as the single msg value of the redirect URL.
            var str = GlobalServices.CommonService.MyUrlEnCode(Request.Uri.PathAndQuery);
            return Redirect("/error.html?msg=" + str);
        }

        #endregion

        #region Account

        /// <summary>
        ///     用户充值界面
        /// </summary>
        public IViewData recharge()
        {
            // bool.ToString gives "True" or "False", so lowering the case gives the script-style
            // "true" or "false".
            ViewData["isLogin"] = GlobalStates.IsActiveServerLogined.ToString().ToLower();
            if (!GlobalStates.IsActiveServerLogined)
            {
                // Every key the view reads is set to an empty string so that the page still
                // renders when logged out.
                ViewData["LoginName"] = "";
                ViewData["SEMoney"] = "";
                ViewData["VipLevel"] = "";
                ViewData["VIPExpiredDate"] = "";
            }
            else
            {
                // The account summary JSON supplies the top-level SEMoney, VIPLevel and
                // VIPExpiredDate tokens read below.
                var jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Account",
                    "GetAccountHome");
                var o = JObject.Parse(jsonResult);
                ViewData["LoginName"] = GlobalStates.LoginName;
                ViewData["SEMoney"] = o.SelectToken("SEMoney").Value<string>();
                // An expired VIP date or a level of 1 is shown as plain level 1 with no date. For
                // example, VIPLevel 3 that expired yesterday shows "1", while VIPLevel 3 expiring
                // next month shows 3 and that date as yyyy-MM-dd.
                if ((o.SelectToken("VIPExpiredDate").Value<DateTime>() < DateTime.Now) ||
                    (o.SelectToken("VIPLevel").Value<int>() == 1))
                {
                    ViewData["VipLevel"] = "1";
                    ViewData["VIPExpiredDate"] = "";
                }
                else
                {
                    ViewData["VipLevel"] = o.SelectToken("VIPLevel").Value<int>();
                    ViewData["VIPExpiredDate"] = o.SelectToken("VIPExpiredDate").Value<DateTime>().ToString("yyyy-MM-dd");
                }
            }

            return Render();
        }

        /// <summary>
        ///     充值卡充值
        /// </summary>
        public IActionResult RechargeBySN()
        {
            // The card data in the "json" parameter is handled by AccountModel, and its JSON reply
            // goes back as plain text.
            var jsonResult = AccountModel.RechargeBySN(Parameters["json"]);
            return new StringContent(jsonResult);
        }


        /// <summary>
        ///     升级界面
        /// </summary>
        public IActionResult upgradechoice()
        {
            return Render();
        }

        /// <summary>
        ///     会员升级
        /// </summary>
        public IActionResult upgradeviplevel()
        {
            // Defaults are set first so that the logged-out early return still gives the view
            // every key, with the button off.
            ViewData["referrerCount"] = "";
            ViewData["upgradeOn"] = "upgrade_off_bt";
            ViewData["memberID"] = "";
            ViewData["isLogin"] = GlobalStates.IsActiveServerLogined.ToString().ToLower();
            //如果未登录
            if (!GlobalStates.IsActiveServerLogined)
            {
                return Render();
            }
            else
            {
                ViewData["memberID"] = GlobalStates.MemberID;
                var jsonresult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User",
                    "GetReferrerInfo");
                var o = JObject.Parse(jsonresult);
                ViewData["referrerCount"] = o["use"].Value<int>();
                // The button turns on once the used count reaches the limit. With use 5 and limit
                // 5 it becomes "upgrade_on_bt", while use 4 leaves it at "upgrade_off_bt".
                if (o["use"].Value<int>() >= o["limit"].Value<int>())
                {
                    ViewData["upgradeOn"] = "upgrade_on_bt";
                }
                return Render();
            }
        }

        /// <summary>
        /// The exchange call is sent with no parameters and without checking login here, and the
        /// remote reply is passed back as is.
        /// </summary>
        public IActionResult UpgradeMemeberVIPLevel()
        {
            var jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User",
                "ExchangeReferrerVIP");
            return new StringContent(jsonResult);
        }

        public IActionResult GetAccountPayments()
        {
            var jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Account",
                "GetAccountPayments", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult PurchaseContent()
        {
            var jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Account",
                "PurchaseContent", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        #endregion

        #region 我的帐户

        /// <summary>
        ///     帐户中心
        /// </summary>
        public IActionResult accountcenter()
        {
            // Unlike recharge, this action does not check the login state before requesting the
            // account summary.
            var jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Account",
                "GetAccountHome");
            var o = JObject.Parse(jsonResult);
            ViewData["LoginName"] = GlobalStates.LoginName;
            ViewData["SEMoney"] = o.SelectToken("SEMoney").Value<string>();
            // The whole reply is also handed to the view, so its script can read fields that are
            // not copied out here.
            ViewData["resultjson"] = jsonResult;
            ViewData["Face"] = o.SelectToken("Face").Value<string>();
            // A JSON null makes Value<string> return null, which is shown as an empty string. The
            // same pattern is used for Birthday, Career and Title.
            ViewData["RealName"] = o["RealName"].Value<string>() != null
                ? o.SelectToken("RealName").Value<string>()
                : "";

            // The birthday is formatted with ToLongDateString, so its text follows the current
            // culture.
            ViewData["Birthday"] = o["Birthday"].Value<string>() != null
                ? o.SelectToken("Birthday").Value<DateTime>().ToLongDateString()
                : "";

            // A true Sex value shows 男 and a false one shows 女.
            ViewData["Sex"] = o.SelectToken("Sex").Value<bool>() ? "男" : "女";
            ViewData["Career"] = o["Career"].Value<string>() != null
                ? o.SelectToken("Career").Value<string>()
                : "";

            ViewData["Title"] = (o["Title"].Value<string>() != null)
                ? o.SelectToken("Title").Value<string>()
                : "";
            // Level counts from 1 while the query array counts from 0, so Level 3 reads the name
            // at query[2].
            var i = o.SelectToken("Level").Value<int>();
            ViewData["LevelName"] = o.SelectToken("query[" + (i - 1) + "].Name").Value<string>();
            if ((o.SelectToken("VIPExpiredDate").Value<DateTime>() < DateTime.Now) ||
                (o.SelectToken("VIPLevel").Value<int>() == 1))
            {
                ViewData["VipLevel"] = "1";
                ViewData["VIPExpiredDate"] = "";
            }
            else
            {
                ViewData["VipLevel"] = o.SelectToken("VIPLevel").Value<int>();

                // Unlike recharge, the expiry here is a ready-made HTML fragment inserted into the
                // view, not a bare date.
                ViewData["VIPExpiredDate"] = "<a class=\"lv\" href=\"javascript:void(0)\">" +
                                             "<span>到期时间</span>" +
                                             "<i class=\"member_deadline\">到期时间："
                                             + o.SelectToken("VIPExpiredDate").Value<DateTime>().ToString("yyyy-MM-dd")
                                             + "</i></a>" +
                                             "<span class=\"sign\">|</span>";
            }

            ViewData["NickName"] = GlobalStates.NickName;
            return Render();
        }

        /// <summary>
        ///     交易记录
        /// </summary>
        public IActionResult accountpaymentlogs()
        {
            return Render();
        }

        public IActionResult gettaobaoitems()
        {
            var jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Account",
                "GetTaobaoItems", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        /// <summary>
        ///     充值界面
        /// </summary>
        public IActionResult rechargecenter()
        {
            // Only the login flag and the login name are needed, so no remote call is made.
            ViewData["isLogin"] = GlobalStates.IsActiveServerLogined.ToString().ToLower();
            if (!GlobalStates.IsActiveServerLogined)
                ViewData["loginName"] = "";
            else
            {
                ViewData["loginName"] = GlobalStates.LoginName;
            }
            return Render();
        }

        /// <summary>
        ///     升级us帐户界面
        /// </summary>
        public IActionResult upgradesemoney()
        {
            ViewData["memberID"] = "";
            ViewData["isLogin"] = GlobalStates.IsActiveServerLogined.ToString().ToLower();
            //如果未登录
            if (!GlobalStates.IsActiveServerLogined)
            {
                return Render();
            }
            // The member ID is only exposed once the logged-out branch above has returned.
            ViewData["memberID"] = GlobalStates.MemberID;
            return Render();
        }

        public IActionResult GetLevelReward()
        {
            var jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Account",
                "GetLevelReward", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        public IActionResult GetMemberLevelNotice()
        {
            // The second argument is 0 here, whereas the other Account requests in this controller
            // pass 1.
            var jsonResult = GlobalServices.RequestService.RequestData(WebService.Account, 0, "Account",
                "GetMemberLevelNotice", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        /// <summary>
        ///     更改头像界面
        /// </summary>
        public IActionResult modifyface()
        {
            return Render();
        }

        /// <summary>
        ///     异步上传头像
        /// </summary>
        /// <returns></returns>
        public IActionResult upfile()
        {
            // An empty json value reaches the view when the request carries no file.
            ViewData["json"] = "";
            try
            {
                //获取用户上传的文件
                if (Request.Files.Count > 0)
                {
                    // Only the form field named "avatarimg" is read; other uploaded files are
                    // ignored.
                    var f = Request.Files["avatarimg"];
                    ViewData["json"] = AccountModel.AddFace(f);
                }
                return Render();
            }
            catch
            {
                // Any failure while reading or saving the image is reported to the view as JSON
                // with code 0, so this action never reaches OnException.
                ViewData["json"] = AccountModel.ReturnJsonResult(0, "上传头像失败！");
                return Render();
            }
        }

        #endregion
    }
}
