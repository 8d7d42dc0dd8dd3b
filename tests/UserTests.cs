/*
 * Drives the user, account and common pages through the web server against the remote fixture. The
 * constructor connects the request service before each test; tests that log in log out in finally,
 * so shared global state such as the login flag, the login file and bookmarks is logged out for
 * the next test. AuthCode fetches a captcha and reads the code the fixture made. Tests check
 * rendered HTML, JSON replies and side effects on GlobalStates and files.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using Xunit;
using static RalsaRio.Tests.ModulePages;

namespace RalsaRio.Tests
{
    /// <summary>Part 018 (User, Account, Common) through the web server as the program starts it, with the remote stand-in.</summary>
    [Collection("RemoteServer")]
    public class UserTests
    {
        private readonly RemoteServerFixture remote;

        public UserTests(RemoteServerFixture remote)
        {
            this.remote = remote;
            // Each test starts connected; the result is not checked here.
            GlobalServices.RequestService.ConnectServer();
        }

        [Fact]
        public void TheKeepAliveProbeAnswersOk()
        {
            Assert.Equal("OK", Get("/common/test"));
        }

        [Fact]
        public void TheLoginPageHoldsTheFieldsThatLoginPostReads()
        {
            string page = Get("/user/login");

            // (?s) lets .* span lines; the parentheses of the send call are escaped for the regex.
            Assert.Matches("(?s)<title>我的账号</title>.*<form id=\"login\" onsubmit=\"return send\\(this, '/user/LoginPost', true\\)\">", page);
            foreach (string field in new[] { "LoginName", "Password", "isremember" })
            {
                Assert.Contains("name=\"" + field + "\"", page);
            }
        }

        [Fact]
        public void PagesThatNeedALoginSendAVisitorToTheLoginPage()
        {
            // The redirect is not followed, so its status and Location can be checked.
            using (HttpWebResponse response = Request("/user/changepsw"))
            {
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                Assert.EndsWith("/user/login", response.Headers["Location"]);
            }
            // JSON actions answer a visitor with code 0 instead of a redirect.
            Assert.Equal("{\"code\":0,\"msg\":0}", Get("/common/CheckIsLogin"));
            Assert.Equal("{\"code\":0,\"msg\":0}", Get("/common/AddBookmark", JsonParameter("{\"title\":\"t\",\"type\":1,\"url\":\"/case/learning_list\"}")));
        }

        [Fact]
        public void AnActionThatThrowsRedirectsToTheErrorPageNamingItsUrl()
        {
            // userid=x is the input that makes this action throw.
            using (HttpWebResponse response = Request("/user/userdetail?userid=x"))
            {
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                Assert.Contains("/error.html?msg=", response.Headers["Location"]);
                Assert.Contains("userdetail", response.Headers["Location"]);
            }
        }
    
        [Fact]
        public void TheDemoUserLogsInThroughTheFormAndOut()
        {
            var fired = new ManualResetEventSlim();
            // The event is checked with IsSet right after LogIn returns, without waiting, so it
            // must be raised during the login itself.
            GlobalServices.EventService.SubscribeEvent("CheckUserStatus", args => fired.Set());
            try
            {
                JObject reply = LogIn(remember: 1);

                Assert.Equal(1, (int)reply["code"]);
                Assert.Equal("/user/index", (string)reply["msg"]);
                Assert.True(GlobalStates.IsActiveServerLogined);
                Assert.True(fired.IsSet);
                // remember 1 writes the login file, which logout deletes.
                Assert.True(File.Exists(GlobalConstants.LoginFilePath));
                // The user data folder is BasePath plus the login name.
                Assert.Equal(GlobalConstants.BasePath + "\\demo", GlobalStates.UserDataPath);
                Assert.True(Directory.Exists(GlobalStates.UserDataPath));
                Assert.Contains("<p class=\"\">上次登录：2024-01-01 08:00</p>", Get("/user/index"));
            }
            finally
            {
                Get("/user/logout");
            }
            // Checked after finally, so these assert what logout itself did.
            Assert.False(GlobalStates.IsActiveServerLogined);
            Assert.False(File.Exists(GlobalConstants.LoginFilePath));
        }

        [Fact]
        public void AWrongPasswordGetsTheLoginPagesError()
        {
            JObject reply = LogIn("wrong");

            Assert.Equal(0, (int)reply["code"]);
            Assert.Equal("登录失败！（用户名或密码错误）", (string)reply["msg"]["error"]);
            Assert.False(GlobalStates.IsActiveServerLogined);
        }

        [Fact]
        public void TheSavedLoginLogsInAgainWhenTheProgramStartsNotLoggedIn()
        {
            try
            {
                LogIn(remember: 1);
                // Clearing the flag mimics a fresh start, so ConnectServer logs in again from the
                // saved login.
                GlobalStates.IsServerLogined = false; // as at the next start
                GlobalServices.RequestService.ConnectServer();

                Assert.Contains("data-auto=\"1\"", Get("/user/index"));
                Assert.True(GlobalStates.IsActiveServerLogined);
            }
            finally
            {
                Get("/user/logout");
            }
        }

        /// <summary>The code of a captcha that the program fetches, as the user reads it off the picture.</summary>
        private string AuthCode()
        {
            // Fetching the page makes the fixture create a captcha; LastAuthCode is only current
            // after this call.
            Get("/common/GetAuthCode");
            return remote.Server.LastAuthCode;
        }

        [Fact]
        public void ARegistrationPostsItsFieldsAndShowsTheStandInsAnswer()
        {
            Assert.Contains("name=\"Title\" value=\"讲师\"", Get("/user/register"));
            Assert.Equal("1", Get("/user/IsExistLoginName?LoginName=demo"));

            // Every field fails here: authcode "1" was never issued, demo is taken, and the two
            // passwords differ.
            JObject taken = Json("/user/RegisterInsert", "{\"LoginName\":\"demo\",\"NickName\":\"Demo\",\"newPassword\":\"a\",\"agnPassword\":\"b\",\"authcode\":\"1\"}");
            // AuthCode runs while the string is built, so the captcha exists before the post.
            JObject registered = Json("/user/RegisterInsert", "{\"LoginName\":\"new@example.com\",\"NickName\":\"New\",\"newPassword\":\"a\",\"agnPassword\":\"a\",\"authcode\":\"" + AuthCode() + "\"}");

            // The error map is compared in compact form, so its key order matters.
            Assert.Equal("{\"authcode\":\"验证码输入不正确！\",\"LoginName\":\"电子邮箱已被使用！\",\"NickName\":\"该昵称已被使用！\",\"agnPassword\":\"输入的密码不同，请重新输入!\"}", taken["msg"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(1, (int)registered["code"]);
            Assert.Equal("new@example.com", (string)registered["result"]["LoginName"]);
        }

        [Fact]
        public void APasswordChangeWithAWrongOldPasswordIsRefusedAndAResetGoesThroughTheRouter()
        {
            try
            {
                LogIn();
                // Each post fetches its own captcha; the wrong old password refuses the change.
                JObject changed = Json("/user/resetpsw2Post", "{\"orgPassword\":\"wrong\",\"newPassword\":\"b\",\"agnPassword\":\"b\",\"authcode\":\"" + AuthCode() + "\"}");
                JObject reset = Json("/user/resetpswPost", "{\"LoginName\":\"demo\",\"answer\":\"杭州\",\"newPassword\":\"demo\",\"agnPassword\":\"demo\",\"authcode\":\"" + AuthCode() + "\"}");

                Assert.Equal("原密码错误，修改失败！", (string)changed["msg"]["error"]);
                Assert.Equal("修改密码成功。", (string)reset["msg"]["success"]);
                // After the reset GlobalStates.LoginName is empty.
                Assert.Equal("", GlobalStates.LoginName);
            }
            finally
            {
                Get("/user/logout");
            }
        }

        [Fact]
        public void AChangedPasswordIsTheOneTheReLoginAfterAReconnectSends()
        {
            try
            {
                LogIn();
                Assert.Equal(1, (int)Json("/user/resetpsw2Post", "{\"orgPassword\":\"demo\",\"newPassword\":\"new\",\"agnPassword\":\"new\",\"authcode\":\"" + AuthCode() + "\"}")["code"]);
                // The reconnect re-logs in with LoginJson, which must already hold the new
                // password.
                GlobalServices.RequestService.ConnectServer(); // as the keep-alive does when the session is lost

                Assert.Equal(1, (int)JObject.Parse(GlobalServices.RequestService.LoginOn(GlobalStates.LoginJson))["msg"]);
            }
            finally
            {
                // Restores the password demo so logins in the other tests keep working.
                Json("/user/resetpsw2Post", "{\"orgPassword\":\"new\",\"newPassword\":\"demo\",\"agnPassword\":\"demo\",\"authcode\":\"" + AuthCode() + "\"}");
                Get("/user/logout");
            }
        }

        [Fact]
        public void PersonalInfoShowsTheStandInsDataAndSaves()
        {
            try
            {
                LogIn();
                string page = Get("/user/personalinfo");

                Assert.Contains("name=\"RealName\" value=\"张三\"", page);
                Assert.Contains("value=\"1\" checked = \"checked\" />男", page);
                Assert.Contains("value=\"1980-5-6\"", page);
                Assert.Contains("value=\"浙江,杭州,西湖区\"", page);
                Assert.Equal("{\"code\":1,\"msg\":\"保存成功！\"}", Get("/user/personalinfoPost", JsonParameter("{\"RealName\":\"李四\"}")));
            }
            finally
            {
                Get("/user/logout");
            }
        }

        [Fact]
        public void AnUploadedFaceIsCutSavedAsJpegAndSentToTheUploadUrl()
        {
            string uploads = remote.Server.DataFile("uploads", "face");
            if (Directory.Exists(uploads))
            {
                // Clearing uploads lets Assert.Single count only this upload.
                Directory.Delete(uploads, true);
            }
            using (var picture = new System.Drawing.Bitmap(4, 4))
            {
                // A 4 by 4 PNG in the face folder; the request cuts a 2 by 2 area from 0,0.
                picture.Save(Path.Combine(GlobalConstants.FaceFilePath, "uploadimg.png"), System.Drawing.Imaging.ImageFormat.Png);
            }

            Assert.Equal("{\"code\":1,\"msg\":\"修改头像成功！\"}", Get("/user/UploadFace", JsonParameter("{\"filePath\":\"uploadimg.png\",\"multiple\":1,\"x\":0,\"y\":0,\"w\":2,\"h\":2}")));
            Assert.Single(Directory.GetFiles(uploads, "*.jpg"));
        }

        [Fact]
        public void TheAccountCentreShowsTheStandInsDataAndPurchasesAnswerUnpaid()
        {
            try
            {
                LogIn();

                Assert.Contains("U币 0　等级 会员　VIP等级 1", Get("/account/accountcenter"));
                Assert.Contains("class=\"upgrade_off_bt\"", Get("/account/upgradeviplevel"));
                // Purchases and recharges are refused, and VIPLevel stays 0.
                Assert.Equal("{\"code\":0,\"msg\":\"not permitted\"}", Get("/account/PurchaseContent", JsonParameter("{\"id\":1}")));
                Assert.Equal("{\"code\":0,\"msg\":\"not permitted\"}", Get("/user/RechargeBySN", JsonParameter("{\"SN\":\"1\"}")));
                Assert.Equal(0, GlobalStates.VIPLevel);
            }
            finally
            {
                Get("/user/logout");
            }
        }

        [Fact]
        public void ABookmarkAddsComesBackAndIsLoadedAtTheNextLogin()
        {
            // A fresh Guid makes the URL differ from bookmarks left by earlier runs.
            string url = "/case/learning_list?n=" + Guid.NewGuid().ToString("N");
            try
            {
                LogIn();
                Assert.Equal("{\"code\":1,\"msg\":\"添加书签成功！\"}", Get("/common/AddBookmark", JsonParameter("{\"title\":\"案例\",\"type\":1,\"url\":\"" + url + "\"}")));
                Get("/user/logout");
                // Emptying the in-memory bookmarks means the next login must load them from the
                // file.
                GlobalStates.Bookmarks.Clear();
                LogIn();

                Assert.Contains("<a id=\"lastbookmark\" href=\"" + url + "\">案例</a>", Get("/common/GetLastBookmark"));
            }
            finally
            {
                Get("/user/logout");
            }
        }

        [Fact]
        public void ABookmarkFileThatIsLockedAtLoginIsNotOverwrittenByTheNextBookmark()
        {
            string url = "/case/learning_list?n=" + Guid.NewGuid().ToString("N");
            try
            {
                LogIn();
                Assert.Equal("{\"code\":1,\"msg\":\"添加书签成功！\"}", Get("/common/AddBookmark", JsonParameter("{\"title\":\"案例\",\"type\":1,\"url\":\"" + url + "\"}")));
                Get("/user/logout");
                // An exclusive handle on the bookmark file is held for the whole login.
                using (new FileStream(GlobalConstants.BasePath + "\\demo" + GlobalConstants.BookmarkFile, FileMode.Open, FileAccess.Write, FileShare.None))
                {
                    LogIn();
                }

                // Code 2 means the add failed; logging in again must still show the earlier
                // bookmark.
                Assert.Equal("{\"code\":2,\"msg\":\"添加书签失败！\"}", Get("/common/AddBookmark", JsonParameter("{\"title\":\"其他\",\"type\":1,\"url\":\"/case/learning_list\"}")));
                Get("/user/logout");
                LogIn();
                Assert.Contains("<a id=\"lastbookmark\" href=\"" + url + "\">案例</a>", Get("/common/GetLastBookmark"));
            }
            finally
            {
                Get("/user/logout");
            }
        }

        [Fact]
        public void TheSystemNoticesAreListedAndOneIsShownByItsId()
        {
            Assert.Equal(2, ((JArray)Json("/common/GetSystemNotices", "{\"page\":1}")["query"]).Count);
            Assert.Contains("<h1>新版本发布</h1>", Get("/user/systemnotice?id=2"));
        }

        [Fact]
        public void CaptchasAndAMissingPictureLeaveTheAccountServerAnswering()
        {
            for (int i = 0; i < 3; i++)
            {
                // Bytes 1 to 3 of a PNG signature read "PNG", so the raw picture is sent.
                Assert.Equal("PNG", Get("/common/GetAuthCode").Substring(1, 3)); // the server's picture, without a layout
            }
            // A missing picture answers an empty body.
            Assert.Equal("", Get("/common/GetPic?path=face/missing.png"));
            Task<string> check = Task.Run(() => Get("/user/IsExistLoginName?LoginName=demo"));

            // A 20-second limit makes a blocked account server fail the test instead of hanging
            // it.
            Assert.True(check.Wait(20000));
            Assert.Equal("1", check.Result);
        }
    }
}
