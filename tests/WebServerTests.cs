/*
 * Starts the web server once through LoadService and checks routing, layouts, per-request
 * parameters, static files, attachment streaming and restarts over HTTP. The static constructor
 * subscribes to holdInitWebServer before starting the assembly and waits up to 20 seconds for it.
 * The restart tests wait on the same event to know the server is back. The collection runs without
 * parallelism because a restart leaves the port unserved for a moment.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LoadModule;
using RalsaRio.Interfaces;
using Xunit;
using static RalsaRio.Tests.ModulePages;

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
        /// <summary>
        /// Runs once before the first test; subscribing first means the start event cannot be
        /// missed.
        /// </summary>
        static WebServerTests()
        {
            var started = new ManualResetEvent(false);
            GlobalServices.EventService.SubscribeEvent("holdInitWebServer", args => started.Set());
            new LoadService().StartAssembly("RalsaRio.WebServer");
            Assert.True(started.WaitOne(20000));
        }

        [Fact]
        public void AnActionInAnyCaseRendersItsViewInsideTheControllersLayout()
        {
            // Mixed-case path, while other tests use lower case.
            string page = Get("/Custom/CustomList");

            Assert.Matches("(?s)<title>定制</title>.*<body>\\s*<h1>定制</h1>\\s*<ul id=\"customlist\"></ul>\\s*</body>", page);
        }

        [Fact]
        public void RequestsToOneControllerAtTheSameTimeEachGetTheirOwnParameters()
        {
            string[] pages = new string[20];
            // Twenty threads each send their own msg value, m0x to m19x, at the same time.
            Thread[] threads = Enumerable.Range(0, pages.Length).Select(i => new Thread(() => pages[i] = Get("/user/notpermission?msg=m" + i + "x"))).ToArray();
            Array.ForEach(threads, t => t.Start());
            Array.ForEach(threads, t => t.Join());

            for (int i = 0; i < pages.Length; i++)
            {
                // Each page must hold its own value, so a parameter shared across concurrent
                // requests fails here.
                Assert.Contains("<p id=\"msg\">m" + i + "x</p>", pages[i]);
            }
        }

        [Fact]
        public void AnUnknownControllerOrActionGetsTheErrorPageWith404()
        {
            // All three paths are expected to answer 404 with the error page.
            foreach (string path in new[] { "/nosuch/customlist", "/custom/nosuch", "/custom/clone" })
            {
                using (HttpWebResponse response = Request(path))
                {
                    Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                    Assert.Contains("<h1>404 - Not Found</h1>", new StreamReader(response.GetResponseStream()).ReadToEnd());
                }
            }
        }

        [Fact]
        public void AFileInTheMiscFolderIsServedAtItsPath()
        {
            Directory.CreateDirectory(Path.Combine(GlobalConstants.MiscPath, "webtest"));
            // The file is served at its path relative to MiscPath, with text/plain for .txt.
            File.WriteAllText(Path.Combine(GlobalConstants.MiscPath, "webtest", "a.txt"), "misc file");

            using (HttpWebResponse response = Request("/webtest/a.txt"))
            {
                Assert.Equal("text/plain", response.ContentType);
                Assert.Equal("misc file", new StreamReader(response.GetResponseStream()).ReadToEnd());
            }
        }

        [Fact]
        public void PlayattStreamsThePooledAttachmentThatItsQueryNames()
        {
            GlobalStates.AttPool["ab12"] = new byte[] { 1, 2, 3 };
            // Registers attachment ab12 with 3 bytes and a running task; the query ab12.flv names
            // it and gives the video/x-flv type.
            GlobalStates.DTaskDatas["ab12"] = new DTaskData { Size = 3, State = DTaskState.Running };

            using (HttpWebResponse response = Request("/playatt?path=ab12.flv"))
            {
                Assert.Equal("video/x-flv", response.ContentType);
                // Asking for up to 10 bytes shows exactly the 3 pooled bytes were sent.
                Assert.Equal(new byte[] { 1, 2, 3 }, new BinaryReader(response.GetResponseStream()).ReadBytes(10));
            }
            // The pool entry is removed after sending, so this polls for up to 2 seconds.
            Assert.True(SpinWait.SpinUntil(() => !GlobalStates.AttPool.ContainsKey("ab12"), 2000)); // freed after the last byte is sent
        }

        [Fact]
        public void RestartWebServerServesAgainOnTheSamePort()
        {
            // The port is saved to compare after the restart.
            int port = GlobalStates.WebServerPort;
            var restarted = new ManualResetEvent(false);
            // Subscribed before the restart so the event is not missed.
            GlobalServices.EventService.SubscribeEvent("holdInitWebServer", args => restarted.Set());

            GlobalServices.WebServerService.RestartWebServer();

            Assert.True(restarted.WaitOne(20000));
            Assert.Equal(port, GlobalStates.WebServerPort);
            Assert.Contains("customlist", Get("/custom/customlist"));
        }

        [Fact]
        public void RestartWebServerOnABusyPortNearTheTopGoesOnOnAPortThatExists()
        {
            // Holding port 65535 forces the restart to choose another port, which must stay within
            // 1 to 65534.
            var busy = new TcpListener(IPAddress.Any, 65535);
            busy.Start();
            try
            {
                var restarted = new ManualResetEvent(false);
                GlobalServices.EventService.SubscribeEvent("holdInitWebServer", args => restarted.Set());
                GlobalStates.WebServerPort = 65535;

                GlobalServices.WebServerService.RestartWebServer();

                Assert.True(restarted.WaitOne(20000));
                Assert.InRange(GlobalStates.WebServerPort, 1, 65534);
                Assert.Contains("customlist", Get("/custom/customlist"));
            }
            finally
            {
                // Frees the port for later runs.
                busy.Stop();
            }
        }
    }
}
