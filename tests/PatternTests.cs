/*
 * These tests drive the Pattern pages and data actions over HTTP against the shared remote server,
 * logged in as the demo user. Each test starts with download permission forbidden because Dispose
 * forbids it again. Att builds the json parameter for pattern 1's first attachment, and the oper
 * argument selects the Office operation. Download starts the download and polls its percentage.
 * Later tests reuse a downloaded file that another test may have left and download only when it is
 * missing, so test order does not matter.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using RalsaRio.Interfaces;
using Xunit;

namespace RalsaRio.Tests
{
    /// <summary>Part 013 (Pattern) through the web server as the program starts it, with the remote stand-in.</summary>
    [Collection("RemoteServer")]
    public class PatternTests : IDisposable
    {
        /// <summary>
        /// The client stores the attachment here in the form that DecryptFile reads back.
        /// </summary>
        private static readonly string Downloaded = Path.Combine(GlobalConstants.DataPath, "pa", "pa01.pptx");
        private readonly RemoteServerFixture remote;

        public PatternTests(RemoteServerFixture remote)
        {
            this.remote = remote;
            ModulePages.LogIn();
        }

        public void Dispose()
        {
            // Forbidding here ensures that the next test starts refused, which the first assertion
            // of the download test expects.
            remote.Server.Forbid("Pattern", "CheckPatternPermission");
            GlobalServices.RequestService.Logout();
        }

        /// <summary>The first attachment of pattern 1, as its page hands it on, with the operation oper.</summary>
        private static string Att(int oper = 0)
        {
            // oper defaults to 0 for plain download and open requests, and OperatePattern receives
            // values 1 to 4.
            return ModulePages.JsonParameter(new { AttID = 11, FilePath = "pa01.pptx", FileSize = 58, oper });
        }

        /// <summary>Pattern 1's first attachment downloaded as its page does it: DownPattern, then GetDownPer until 100.</summary>
        private void Download()
        {
            remote.Server.Permit("Pattern", "CheckPatternPermission");
            Assert.Equal("{\"code\":0,\"msg\":1}", ModulePages.Get("/pattern/DownPattern", Att()));
            string percent = null;
            // The loop polls every 100 ms for at most 100 tries, about 10 seconds, until the
            // percentage reads "100".
            for (int i = 0; i < 100 && percent != "100"; i++)
            {
                Thread.Sleep(100);
                percent = ModulePages.Get("/pattern/GetDownPer?filepath=pa01.pptx");
            }
            Assert.Equal("100", percent);
        }

        [Fact]
        public void TheListsAndTheSearchHoldTwoPatterns()
        {
            Assert.Contains("<title>模板</title>", ModulePages.Get("/pattern/patternlist"));
            foreach (int pid in new[] { 1, 2 })
            {
                // Both patterns are added to favourites and to downloads, so each of the four list
                // actions below must return two rows on page 1.
                ModulePages.Get("/pattern/AddFavList?pid=" + pid);
                ModulePages.Get("/pattern/AddDownList?pid=" + pid);
            }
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
            // The page embeds attachment 12's JSON in data-json, with Thumb and ThnSubject built
            // from GlobalConstants.ResURL plus pattern/ and the attachment id.
            Assert.Contains("data-json='{\"AttID\":12,\"PID\":1,\"FilePath\":\"pb02.thmx\",\"FileSize\":58,\"Thumb\":\"" + GlobalConstants.ResURL + "pattern/12.png\",\"ThnSubject\":\"" + GlobalConstants.ResURL + "pattern/12.flv\",\"IsVip\":2}' data-isdown=\"0\"", page);
            Assert.Contains("<span class=\"lv2_min\"></span><span class=\"img_video\"></span>", page);

            // An unknown pid redirects to the error page, with the requested path and query
            // URL-encoded as msg.
            Assert.Equal("redirect /error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode("/pattern/patternone?pid=9"), ModulePages.Get("/pattern/patternone?pid=9"));
        }

        [Fact]
        public void APermittedPatternDownloadsTo100PercentOnceButNotWithoutPermission()
        {
            // Trim is needed because the refusal reply may carry surrounding whitespace, unlike
            // the code 0 and code 5 replies.
            Assert.Equal("{\"code\":2,\"msg\":\"没有下载该模板的权限\"}", ModulePages.Get("/pattern/DownPattern", Att()).Trim());
            // Deleting first forces a real download instead of the code 5 reply for an existing
            // file.
            File.Delete(Downloaded);
            Download();
            // The stored copy matches the server's file only after DecryptFile.
            Assert.Equal(File.ReadAllBytes(remote.Server.DataFile("files", "pattern/pa01.pptx")), GlobalServices.CommonService.DecryptFile(Downloaded));
            Assert.Equal("{\"code\":5,\"msg\":5}", ModulePages.Get("/pattern/DownPattern", Att()));
        }

        [Fact]
        public void OpeningADownloadedPatternWritesItDecryptedToItsTempPath()
        {
            // The test downloads only if no earlier test left the file.
            if (!File.Exists(Downloaded))
            {
                Download();
            }
            // The permission is granted again because Dispose forbade it after the previous test.
            remote.Server.Permit("Pattern", "CheckPatternPermission");
            string opened = Path.Combine(GlobalConstants.TempFilePath, "pa01.pptx");
            if (File.Exists(opened))
            {
                // The attributes are reset to Normal first because File.Delete throws on a
                // read-only file.
                File.SetAttributes(opened, FileAttributes.Normal);
                File.Delete(opened);
            }
            ModulePages.Get("/pattern/OpenPattern", Att()); // then the system opens it: no program here does
            // The copy in the temp path is plain, so its bytes equal the server's file directly.
            Assert.Equal(File.ReadAllBytes(remote.Server.DataFile("files", "pattern/pa01.pptx")), File.ReadAllBytes(opened));
        }

        [Fact]
        public void EachOfficeOperationOnADownloadedPatternReachesOfficeLib()
        {
            if (!File.Exists(Downloaded))
            {
                Download();
            }
            remote.Server.Permit("Pattern", "CheckPatternPermission");
            // Each operation from 1 to 4 must give the same code -1 reply, which shows that each
            // one got past the checks to the Office step.
            for (int oper = 1; oper <= 4; oper++)
            {
                Assert.Equal("{\"code\":-1,\"msg\":\"打开错误\"}", ModulePages.Get("/pattern/OperatePattern", Att(oper)));
            }
        }
    }
}
