using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using RalsaRio.Case;
using RalsaRio.Interfaces;
using Xunit;
using static RalsaRio.Tests.CourseTests;

namespace RalsaRio.Tests
{
    /// <summary>Part 009 (Case) through the web server as the program starts it, with the remote stand-in.</summary>
    [Collection("RemoteServer")]
    public class CaseTests
    {
        private readonly RemoteServerFixture remote;

        public CaseTests(RemoteServerFixture remote)
        {
            this.remote = remote;
            GlobalServices.RequestService.ConnectServer();
        }

        [Fact]
        public void TheListAndTheSearchGetTwoCasesEachWithItsOwnTagsAndApps()
        {
            Assert.Matches("(?s)<title>案例</title>.*<h1>案例</h1>\\s*<ul id=\"caselist\"></ul>", Body("/case/learning_list"));
            foreach (string action in new[] { "GetCase", "GetSearchCases", "GetCaseHotHome", "GetCaseHot" })
            {
                JObject list = JObject.Parse(Body("/case/" + action + "?json=" + Q("{\"pageindex\":1}")));

                Assert.Equal(new[] { 1, 2 }, list["query"].Select(c => (int)c["CaseID"]));
                Assert.Equal(new[] { "动画", "课件" }, list["query"][0]["Tags"].Select(t => (string)t["TagName"]));
                Assert.Equal("Word", (string)list["query"][1]["Apps"].Single()["AppName"]);
                Assert.Null(list["Tags"]);
            }
        }

        [Fact]
        public void FavouritesAndUsedListsAskAVisitorToLogInAndComeFromTheServerOnceLoggedIn()
        {
            Assert.Equal("{\"code\":3,\"msg\":\"请先登录\"}", Body("/case/AddFavList?caseid=1"));
            Assert.Equal("", Body("/case/GetFavList?json=" + Q("{\"pageindex\":1}")));
            Assert.Equal("{\"code\":0,\"msg\":0}", Body("/case/GetCaseFavState?caseid=1"));

            LogIn();
            try
            {
                Assert.Equal(1, (int)JObject.Parse(Body("/case/AddFavList?caseid=1"))["code"]);
                Assert.Equal(1, (int)JObject.Parse(Body("/case/AddDownList?caseid=1"))["code"]);
                Assert.Equal(2, JObject.Parse(Body("/case/GetFavList?json=" + Q("{\"pageindex\":1}")))["query"].Count());
                Assert.Equal(2, JObject.Parse(Body("/case/GetUsedList?json=" + Q("{\"pageindex\":1}")))["query"].Count());
            }
            finally
            {
                GlobalServices.RequestService.Logout();
            }
        }

        [Fact]
        public void TheFavouriteAndDownloadCachesAreScriptsThatTheWebServerServesFromMiscJs()
        {
            Directory.CreateDirectory(Path.Combine(GlobalConstants.MiscPath, "js"));
            File.Delete(Path.Combine(GlobalConstants.MiscPath, "js", "casefavlist1.js"));
            CaseModel.CreateFavList();
            CaseModel.CreateDownList("{\"1\":true}");

            Assert.Equal("var CaseFav={}", Body("/js/casefavlist1.js"));
            Assert.Equal("var CaseDown={\"1\":true}", Body("/js/casedownlist1.js"));
        }

        [Fact]
        public void BuyingIsAnsweredUnpaid()
        {
            Assert.Equal("{\"code\":3,\"msg\":\"余额不足，不能购买！\"}", Body("/case/BuyCase?json=" + Q("{\"caseid\":2}")));
        }

        [Fact]
        public void ACaseIdThatTheServerDoesNotKnowRedirectsToTheErrorPage()
        {
            foreach (string path in new[] { "/case/learning_one?caseid=999", "/case/learning_one?caseid=abc" })
            {
                using (HttpWebResponse response = Get(path))
                {
                    Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                    Assert.Equal("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(path), response.Headers["Location"]);
                }
            }
        }
    }
}
