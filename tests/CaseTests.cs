/*
 * Drives the Case module end to end over HTTP. Pages and JSON actions are fetched from the running
 * web server through the ModulePages helpers. The shared RemoteServerFixture answers the server's
 * calls from its reply and attachment files. Tests that need a user call ModulePages.LogIn and log
 * out in a finally block, so the next test starts signed out. Tests that change the fixture, by
 * renaming a reply file or permitting CheckCasePermission, undo it in finally, because the whole
 * collection shares one server. The attachment tests chain OperateAtt, GetDownAttPer and playatt
 * to follow a download from its permission check to the pool or the disk.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using RalsaRio.Case;
using RalsaRio.Interfaces;
using Xunit;
using static RalsaRio.Tests.ModulePages;

namespace RalsaRio.Tests
{
    /// <summary>Part 009 (Case) through the web server as the program starts it, with the remote stand-in.</summary>
    [Collection("RemoteServer")]
    public class CaseTests
    {
        /// <summary>
        /// Kept so tests can read, and for a while change, the files the remote server answers
        /// from.
        /// </summary>
        private readonly RemoteServerFixture remote;

        public CaseTests(RemoteServerFixture remote)
        {
            this.remote = remote;
            // xUnit builds a new instance for each test method, so this runs before every test,
            // and each one reaches the remote server connected.
            GlobalServices.RequestService.ConnectServer();
        }

        [Fact]
        public void TheListAndTheSearchGetTwoCasesEachWithItsOwnTagsAndApps()
        {
            // The list page is only a frame: its ul is empty, and the rows come from the JSON
            // actions checked below.
            Assert.Matches("(?s)<title>案例</title>.*<h1>案例</h1>\\s*<ul id=\"caselist\"></ul>", Get("/case/learning_list"));
            foreach (string action in new[] { "GetCase", "GetSearchCases", "GetCaseHotHome" })
            {
                // The three list actions must give the same two cases, so one loop checks all of
                // them with the same page-1 request.
                JObject list = Json("/case/" + action, "{\"pageindex\":1}");

                Assert.Equal(new[] { 1, 2 }, list["query"].Select(c => (int)c["CaseID"]));
                Assert.Equal(new[] { "动画", "课件" }, list["query"][0]["Tags"].Select(t => (string)t["TagName"]));
                Assert.Equal("Word", (string)list["query"][1]["Apps"].Single()["AppName"]);
                // Tags and apps are checked nested under each case, and the reply must not also
                // carry a top-level Tags list beside query.
                Assert.Null(list["Tags"]);
            }
            // The list's hot cases are the server's answer as it is, not the home's reshaped one.
            string hot = File.ReadAllText(remote.Server.DataFile("replies", "Case/GetCaseHot.json"));
            // Compared as JSON trees, not as text, so the layout of the reply file does not
            // matter.
            Assert.True(JToken.DeepEquals(JObject.Parse(hot), Json("/case/GetCaseHot", "{\"pageindex\":1}")));

            // No reply from the server: the home has no hot cases, and no error page.
            string reply = remote.Server.DataFile("replies", "Case/GetCaseHot.json");
            // Renaming the reply file leaves the server with no answer for GetCaseHot while
            // keeping the file to put back. The finally block restores it so later tests in the
            // collection still get hot cases.
            File.Move(reply, reply + ".off");
            try
            {
                // An empty body is the expected result here, not a redirect to the error page.
                Assert.Equal("", Get("/case/GetCaseHotHome?" + JsonParameter("{\"pageindex\":1}")));
            }
            finally
            {
                File.Move(reply + ".off", reply);
            }
        }

        [Fact]
        public void ACasePageShowsItsLevelRateTagsAndAttachmentsAndALoggedInUserGrades()
        {
            string page = Get("/case/learning_one?caseid=1");

            Assert.Contains("<h1 data-vip=\"1\">用 PowerPoint 做动画课件</h1>", page);
            Assert.Contains("<p>级别 中级 · 浏览 128 · 购买 9 · 免费</p>", page);
            // The bar width fits 13px per rating point: 4.5 × 13 = 58.5. The Help star widths
            // follow the same scale.
            Assert.Contains("<p>评分 <span class=\"rate\"><span class=\"rate_bar\" style=\"width:58.5px\"></span></span><em>4.5</em> (6) </p>", page);
            // The tag link's tagname must use lowercase percent-escapes exactly as written here.
            Assert.Contains(">动画</a><a href=\"/case/learning_list?tags=12&tagname=%e8%af%be%e4%bb%b6\" title=\"课件\">课件</a></p>", page);
            // The data-size of 3072 bytes is shown as 3 KB (3072 / 1024 = 3).
            Assert.Contains("<a class=\"play\" data-parent=\"1\" data-class=\".flv\" data-size=\"3072\" data-md5=\"3f2a9c0d5e6b4a718c9d0e1f2a3b4c5d\">播放</a> 3 KB", page);
            // Pins both the titles and their order among the li.att entries of case 1.
            Assert.Equal(new[] { "示例课件", "步骤说明" }, Regex.Matches(page, "<li class=\"att \\w+\" data-parent=\"1\"[^>]*><span class=\"title\">(.+?)</span>").Cast<Match>().Select(m => m.Groups[1].Value));

            ModulePages.LogIn();
            try
            {
                // The grading link appears only once a user is logged in. For the visitor above,
                // the paragraph ends right after the count.
                Assert.Contains("<em>4.5</em> (6) <a href=\"javascript:void(0)\" class=\"graderate\">我要评分</a></p>", Get("/case/learning_one?caseid=1"));
                // Trimmed because the body may end in whitespace after the JSON.
                Assert.Equal("{\"code\":1,\"msg\":\"评价成功\"}", Get("/case/GradeCase?" + JsonParameter("{\"caseid\":1,\"rate\":5}")).Trim());
            }
            finally
            {
                // Logging out in finally keeps a failed assertion from leaving the shared session
                // signed in for later tests.
                GlobalServices.RequestService.Logout();
            }
        }

        [Fact]
        public void FavouritesAndUsedListsAskAVisitorToLogInAndComeFromTheServerOnceLoggedIn()
        {
            // A visitor gets code 3 from AddFavList, an empty body from GetFavList and state 0
            // from GetCaseFavState, each without an error page.
            Assert.Equal("{\"code\":3,\"msg\":\"请先登录\"}", Get("/case/AddFavList?caseid=1"));
            Assert.Equal("", Get("/case/GetFavList?" + JsonParameter("{\"pageindex\":1}")));
            Assert.Equal("{\"code\":0,\"msg\":0}", Get("/case/GetCaseFavState?caseid=1"));

            ModulePages.LogIn();
            try
            {
                Assert.Equal(1, (int)Json("/case/AddFavList?caseid=1")["code"]);
                Assert.Equal(1, (int)Json("/case/AddDownList?caseid=1")["code"]);
                // One AddFavList and one AddDownList must each give exactly one row in their
                // lists.
                Assert.Equal(1, Json("/case/GetFavList", "{\"pageindex\":1}")["query"].Count());
                Assert.Equal(1, Json("/case/GetUsedList", "{\"pageindex\":1}")["query"].Count());
            }
            finally
            {
                GlobalServices.RequestService.Logout();
            }
        }

        [Fact]
        public void TheFavouriteAndDownloadCachesAreScriptsThatTheWebServerServesFromMiscJs()
        {
            // File.Delete throws when the folder is missing, so the js folder is made first.
            Directory.CreateDirectory(Path.Combine(GlobalConstants.MiscPath, "js"));
            // Deleting the cached script first makes sure the assertion reads a file that
            // CreateFavList has just written.
            File.Delete(Path.Combine(GlobalConstants.MiscPath, "js", "casefavlist1.js"));
            CaseModel.CreateFavList();
            CaseModel.CreateDownList("{\"1\":true}");

            // With no argument the favourite cache is an empty object. The download cache wraps
            // the given JSON as it stands.
            Assert.Equal("var CaseFav={}", Get("/js/casefavlist1.js"));
            Assert.Equal("var CaseDown={\"1\":true}", Get("/js/casedownlist1.js"));
        }

        [Fact]
        public void BuyingIsAnsweredUnpaid()
        {
            // Buying case 2 is refused with code 3.
            Assert.Equal("{\"code\":3,\"msg\":\"余额不足，不能购买！\"}", Get("/case/BuyCase?" + JsonParameter("{\"caseid\":2}")));
        }

        [Fact]
        public void ACaseIdThatTheServerDoesNotKnowRedirectsToTheErrorPage()
        {
            // Both an id the server lacks and a non-numeric id must redirect, with the requested
            // path encoded by MyUrlEnCode in msg.
            foreach (string path in new[] { "/case/learning_one?caseid=999", "/case/learning_one?caseid=abc" })
            {
                using (HttpWebResponse response = Request(path))
                {
                    Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                    Assert.Equal("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(path), response.Headers["Location"]);
                }
            }
        }
        /// <summary>
        /// Callers pass the md5 with its extension already appended. The case id is fixed at 1.
        /// </summary>
        private static string OperateAtt(string md5, int size)
        {
            return Get("/case/OperateAtt?" + JsonParameter("{\"caseid\":1,\"md5\":\"" + md5 + "\",\"size\":" + size + "}"));
        }

        /// <summary>Logs in, lets the stand-in permit the attachments and starts the download of one, as a case page does.</summary>
        private string DownloadTo100(string md5, string ext, int size)
        {
            // Downloads land in DataPath, under a folder named by the first two characters of the
            // md5. Deleting the file first forces a fresh download.
            string file = Path.Combine(GlobalConstants.DataPath, md5.Substring(0, 2), md5);
            File.Delete(file);
            ModulePages.LogIn();
            // Before Permit, a signed-in user is refused with code 2, so the permission really
            // comes from the server.
            Assert.Equal("{\"code\":2,\"msg\":\"没有下载该附件的权限\"}", OperateAtt(md5 + ext, size).Trim());
            // Callers must call Forbid in finally, or later tests would find the attachments
            // permitted.
            remote.Server.Permit("Case", "CheckCasePermission");

            Assert.Equal("{\"code\":0,\"msg\":1}", OperateAtt(md5 + ext, size));
            // Polls GetDownAttPer for up to 10 s until it reports 100 for this md5.
            Assert.True(SpinWait.SpinUntil(() => (int)Json("/case/GetDownAttPer", "{\"md5\":[\"" + md5 + "\"]}")[md5] == 100, 10000));
            return file;
        }

        private static byte[] Bytes(string path, string contentType)
        {
            using (HttpWebResponse response = Request(path))
            {
                Assert.Equal(contentType, response.ContentType);
                // Reads at most 1 << 20 = 1,048,576 bytes, which is far above the 3 KB attachment.
                // Fewer are returned when the stream ends.
                return new BinaryReader(response.GetResponseStream()).ReadBytes(1 << 20);
            }
        }

        [Fact]
        public void APlayableAttachmentDownloadsIntoThePoolStreamsThroughPlayattBeforeItIsOnDiskAndThenPlaysFromDisk()
        {
            const string md5 = "3f2a9c0d5e6b4a718c9d0e1f2a3b4c5d";
            // Checked before DownloadTo100 logs in.
            Assert.Equal(1, (int)JObject.Parse(OperateAtt(md5 + ".flv", 3072))["code"]); // a visitor
            try
            {
                string file = DownloadTo100(md5, ".flv", 3072);
                // The playable .flv is kept in AttPool, and the pooled bytes must equal the
                // server's file byte for byte.
                byte[] pooled = GlobalStates.AttPool[md5];
                byte[] attachment = File.ReadAllBytes(remote.Server.DataFile("files", "case/" + md5 + ".flv"));
                Assert.Equal(attachment, pooled);

                File.Move(file, file + ".part"); // as while it downloads
                string play = "/case/playatt?size=3072&caseid=1&md5=" + md5 + ".flv";
                using (HttpWebResponse response = Request(play))
                {
                    // The case route only redirects to the shared /playatt handler.
                    Assert.Equal("/playatt?path=" + md5 + ".flv", response.Headers["Location"]);
                }
                // The file on disk has been moved aside, so these bytes can only come from the
                // pool.
                Assert.Equal(pooled, Bytes("/playatt?path=" + md5 + ".flv", "video/x-flv"));
                // Streaming it empties the pool entry within 2 s.
                Assert.True(SpinWait.SpinUntil(() => !GlobalStates.AttPool.ContainsKey(md5), 2000));
                File.Move(file + ".part", file);

                JObject reply = JObject.Parse(OperateAtt(md5 + ".flv", 3072));
                // Once the file is on disk, the reply changes to code 4: a nested result with code
                // 1, and in msg a URL that serves the file.
                Assert.Equal(4, (int)reply["code"]);
                Assert.Equal(1, (int)reply["result"]["code"]);
                Assert.Equal(attachment, Bytes((string)reply["msg"], "video/x-flv"));
            }
            finally
            {
                // Undoes DownloadTo100's Permit.
                remote.Server.Forbid("Case", "CheckCasePermission");
                GlobalServices.RequestService.Logout();
            }
        }

        [Fact]
        public void AnotherAttachmentDownloadsToDiskAndOpensDecryptedFromTheTempFolder()
        {
            const string md5 = "c4d5e6f708192a3b4c5d6e7f8091a2b3";
            // The opened copy goes into TempFilePath as md5 plus extension. It is deleted first so
            // the read below sees this run's output.
            string opened = Path.Combine(GlobalConstants.TempFilePath, md5 + ".txt");
            File.Delete(opened);
            try
            {
                DownloadTo100(md5, ".txt", 48);
                // A non-playable .txt attachment is not pooled.
                Assert.False(GlobalStates.DTaskDatas[md5].IsPool);

                OperateAtt(md5 + ".txt", 48); // Process.Start then opens it where the system has an opener for it
                // The temp copy holds the decrypted text, not the stored bytes.
                Assert.Equal("1. 选中对象 2. 添加动画 3. 设置时间\n", File.ReadAllText(opened));
            }
            finally
            {
                remote.Server.Forbid("Case", "CheckCasePermission");
                GlobalServices.RequestService.Logout();
            }
        }
    }
}
