using System;
using System.Linq;
using RalsaRio.Interfaces;
using Xunit;

namespace RalsaRio.Tests
{
    /// <summary>Part 013 (Pattern) through the web server as the program starts it, with the remote stand-in.</summary>
    [Collection("RemoteServer")]
    public class PatternTests : IDisposable
    {
        private readonly RemoteServerFixture remote;

        public PatternTests(RemoteServerFixture remote)
        {
            this.remote = remote;
            ModulePages.LogIn();
        }

        public void Dispose()
        {
            GlobalServices.RequestService.Logout();
        }

        [Fact]
        public void TheListsAndTheSearchHoldTwoPatterns()
        {
            Assert.Contains("<title>模板</title>", ModulePages.Get("/pattern/patternlist"));
            foreach (string action in new[] { "GetPatternList", "SearchPatternList", "GetFavList", "GetUsedList" })
            {
                Assert.Equal(2, ModulePages.Json("/pattern/" + action, new { page = 1 })["query"].Count());
            }
        }

        [Fact]
        public void APatternsPageShowsItsReplyAndAnUnknownIdGoesToTheErrorPage()
        {
            string page = ModulePages.Get("/pattern/patternone?pid=1");
            Assert.Contains("<h1>蓝色商务演示</h1>", page);
            Assert.Contains("href=\"/pattern/patternlist?searchtxt=商务\">商务</a>", page);
            Assert.Contains("data-json='{\"AttID\":12,\"PID\":1,\"FilePath\":\"pb02.thmx\",\"FileSize\":58,\"Thumb\":\"/res/pattern/12.png\",\"ThnSubject\":\"" + GlobalConstants.ResURL + "pattern/12.flv\",\"IsVip\":2}' data-isdown=\"0\"", page);
            Assert.Contains("<span class=\"lv2_min\"></span><span class=\"img_video\"></span>", page);

            Assert.Equal("redirect /error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode("/pattern/patternone?pid=9"), ModulePages.Get("/pattern/patternone?pid=9"));
        }
    }
}
