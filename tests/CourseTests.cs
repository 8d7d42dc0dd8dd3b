/*
 * Checks the Course module's pages and JSON actions over HTTP against the shared remote server. It
 * covers the list and chapter counts, the price line as the VIP level and factor change it, the
 * error redirect, and the paid-only answers. Tests that set GlobalStates.VIPLevel or log in
 * restore them in finally, since that state is shared by every test in the collection.
 */
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using Xunit;
using static RalsaRio.Tests.ModulePages;

namespace RalsaRio.Tests
{
    /// <summary>Part 001 (Course) through the web server as the program starts it, with the remote stand-in.</summary>
    [Collection("RemoteServer")]
    public class CourseTests
    {
        public CourseTests()
        {
            // Runs before each test, as xUnit makes a new instance per test.
            GlobalServices.RequestService.ConnectServer();
        }

        [Fact]
        public void TheCourseListRendersInTheCourseLayoutAndGetsTwoCourses()
        {
            Assert.Matches("(?s)<title>课程</title>.*<h1>课程</h1>\\s*<ul id=\"courselist\"></ul>", Get("/course/courselist"));
            Assert.Equal(2, Json("/course/GetCourseList", "{\"page\":1}")["query"].Count());
        }

        [Fact]
        public void ACoursePageShowsThePriceAfterTheVipFactorsTheBuyLinkAndGetsItsChapters()
        {
            // Set explicitly so the price line does not depend on a level left behind by another
            // test.
            GlobalStates.VIPLevel = 0;
            string page = Get("/course/chapterlist?courseid=1");

            Assert.Contains("<h1>Word 排版入门</h1>", page);
            // The struck-out 199 is the list price and 159 the price after the VIP factor. At
            // level 0 the buy link is shown.
            Assert.Contains("<p id=\"price\"><del>199</del><em>159 / V2 199</em> <a href=\"javascript:void(0)\" class=\"m_blurbt r\" id=\"BuyCourse\">购买</a></p>", page);
            Assert.Equal(2, Json("/course/GetChapterList", "{\"courseid\":1}")["query"].Count());
        }

        [Fact]
        public void AFactorOfOneKeepsTheListPriceAndAVipLevelUpToTheCoursesHidesTheBuyLink()
        {
            // With a factor of one there is no struck-out price, only 99. At level 0 the buy link
            // is still shown.
            Assert.Contains("<p id=\"price\">99<em> / V2会员免费</em> <a ", Get("/course/chapterlist?courseid=2"));
            GlobalStates.VIPLevel = 2;
            try
            {
                // At VIP level 2 the paragraph closes straight after the em, with no buy link.
                Assert.Contains("<p id=\"price\">99<em> / V2会员免费</em> </p>", Get("/course/chapterlist?courseid=2"));
            }
            finally
            {
                GlobalStates.VIPLevel = 0;
            }
        }

        [Fact]
        public void ACoursePageWithoutCourseIdRedirectsToTheErrorPage()
        {
            // Without a courseid the chapter page redirects, carrying its own encoded path as msg.
            using (HttpWebResponse response = Request("/course/chapterlist?x=1"))
            {
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                Assert.Equal("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode("/course/chapterlist?x=1"), response.Headers["Location"]);
            }
        }

        [Fact]
        public void PlayingAVideoAsksForAnActiveLogInAndIsThenNotPermitted()
        {
            string play = "/course/PlayVideo?" + JsonParameter("{\"courseid\":1,\"chapterid\":1}");
            // Signed out, the answer is code 1 with the NotActiveServerLoginedAlert resource text.
            JObject alert = Json(play);
            Assert.Equal(1, (int)alert["code"]);
            Assert.Equal(GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert"), (string)alert["msg"]);

            ModulePages.LogIn();
            try
            {
                // Signed in, the server refuses playback with code 2.
                Assert.Equal("{\"code\":2,\"msg\":\"您还没有购买该课程\"}", Get(play).Trim());
            }
            finally
            {
                GlobalServices.RequestService.Logout();
            }
        }

        [Fact]
        public void BuyingACourseIsAnsweredUnpaid()
        {
            Assert.Equal("未付款", (string)Json("/course/GetBuyCourseInfo", "{\"courseid\":1}")["msg"]);
            // The buy-count action renders a page in the course layout, not JSON.
            Assert.Matches("(?s)<title>课程</title>.*<p>购买</p>", Get("/course/UpdateCourseBuyCount?" + JsonParameter("{\"courseid\":1}")));
        }
    }
}
