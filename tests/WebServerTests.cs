using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using LoadModule;
using RalsaRio.Interfaces;
using Xunit;

namespace RalsaRio.Tests
{
    /// <summary>Runs alone, after the tests that run in parallel: RestartWebServer leaves the port without a server for a moment.</summary>
    [CollectionDefinition("WebServer", DisableParallelization = true)]
    public class WebServerCollection
    {
    }

    /// <summary>The web server (019) as LoadService starts it, with the parts in this folder, asked over HTTP.</summary>
    [Collection("WebServer")]
    public class WebServerTests
    {
        static WebServerTests()
        {
            var started = new ManualResetEvent(false);
            GlobalServices.EventService.SubscribeEvent("holdInitWebServer", args => started.Set());
            new LoadService().StartAssembly("RalsaRio.WebServer");
            Assert.True(started.WaitOne(20000));
        }

        private static HttpWebResponse Get(string path)
        {
            return UserTests.Request(path);
        }

        private static string Body(HttpWebResponse response)
        {
            using (response)
            {
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
        }

        [Fact]
        public void AnActionInAnyCaseRendersItsViewInsideTheControllersLayout()
        {
            string page = Body(Get("/Custom/CustomList"));

            Assert.Matches("(?s)<title>定制</title>.*<body>\\s*<h1>定制</h1>\\s*<ul id=\"customlist\"></ul>\\s*</body>", page);
        }

        [Fact]
        public void AnUnknownControllerOrActionGetsTheErrorPageWith404()
        {
            foreach (string path in new[] { "/nosuch/customlist", "/custom/nosuch", "/custom/clone" })
            {
                HttpWebResponse response = Get(path);

                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.Contains("<h1>404 - Not Found</h1>", Body(response));
            }
        }

        [Fact]
        public void AFileInTheMiscFolderIsServedAtItsPath()
        {
            Directory.CreateDirectory(Path.Combine(GlobalConstants.MiscPath, "webtest"));
            File.WriteAllText(Path.Combine(GlobalConstants.MiscPath, "webtest", "a.txt"), "misc file");

            HttpWebResponse response = Get("/webtest/a.txt");

            Assert.Equal("text/plain", response.ContentType);
            Assert.Equal("misc file", Body(response));
        }

        [Fact]
        public void PlayattStreamsThePooledAttachmentThatItsQueryNames()
        {
            GlobalStates.AttPool["ab12"] = new byte[] { 1, 2, 3 };
            GlobalStates.dTaskDatas["ab12"] = new DTaskData { Size = 3, State = DTaskState.Downloading };

            HttpWebResponse response = Get("/playatt?path=ab12.flv");

            Assert.Equal("video/x-flv", response.ContentType);
            Assert.Equal(new byte[] { 1, 2, 3 }, new BinaryReader(response.GetResponseStream()).ReadBytes(10));
            Assert.True(SpinWait.SpinUntil(() => !GlobalStates.AttPool.ContainsKey("ab12"), 2000)); // freed after the last byte is sent
        }

        [Fact]
        public void AnActionReadsItsParametersFromTheQueryAndFromAPostedForm()
        {
            GlobalStates.dTaskDatas["webtest-task"] = new DTaskData { State = DTaskState.Downloading, Percentage = 42 };
            var client = new WebClient { Proxy = null };

            Assert.Equal("42", client.DownloadString(GlobalStates.WebServerUrl + "/toolbox/getdownper?filepath=webtest-task"));
            Assert.Equal("42", Encoding.UTF8.GetString(client.UploadValues(GlobalStates.WebServerUrl + "/toolbox/getdownper",
                new NameValueCollection { { "filepath", "webtest-task" } })));
        }

        [Fact]
        public void RestartWebServerServesAgainOnTheSamePort()
        {
            int port = GlobalStates.WebServerPort;
            var restarted = new ManualResetEvent(false);
            GlobalServices.EventService.SubscribeEvent("holdInitWebServer", args => restarted.Set());

            GlobalServices.WebServerService.RestartWebServer();

            Assert.True(restarted.WaitOne(20000));
            Assert.Equal(port, GlobalStates.WebServerPort);
            Assert.Contains("customlist", Body(Get("/custom/customlist")));
        }
    }
}
