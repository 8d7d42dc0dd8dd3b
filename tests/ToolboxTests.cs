/*
 * Drives the toolbox pages and actions through the ModulePages Get and Json helpers, with the
 * shared remote server fixture answering toolbox commands. Each test starts connected, and
 * downloading or opening a tool also needs an active login plus the CheckToolboxPermission right.
 * Tests grant that right with Permit and withdraw it, and log out, in finally. The favourite and
 * download entries end up in one JavaScript file under the misc js folder, which the tests read to
 * check additions and removals.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using Xunit;
using static RalsaRio.Tests.ModulePages;

namespace RalsaRio.Tests
{
    /// <summary>Part 002 (Toolbox) through the web server as the program starts it, with the remote stand-in.</summary>
    [Collection("RemoteServer")]
    public class ToolboxTests
    {
        private readonly RemoteServerFixture remote;
        /// <summary>
        /// The file whose text starts with the ToolboxDownFav variable holding the favourite and
        /// download entries.
        /// </summary>
        private static readonly string DownFavList = Path.Combine(GlobalConstants.MiscPath, "js", "toolboxdownfavlist1.js");

        static ToolboxTests()
        {
            Directory.CreateDirectory(Path.Combine(GlobalConstants.MiscPath, "js")); // as 017 makes it at the program's start
        }

        public ToolboxTests(RemoteServerFixture remote)
        {
            this.remote = remote;
            // Each test starts connected to the server.
            GlobalServices.RequestService.ConnectServer();
        }

        [Fact]
        public void TheToolListAndMyToolsRenderInTheToolboxLayoutAndGetTwoTools()
        {
            // With VIP level 0, both pages show "VIP 0".
            GlobalStates.VIPLevel = 0;
            Assert.Matches("(?s)<title>工具箱</title>.*<h1>工具箱</h1>\\s*<p>VIP 0</p>\\s*<ul id=\"toolboxlist\"></ul>", Get("/toolbox/toolboxlist"));
            Assert.Matches("(?s)<title>工具箱</title>.*<h1>我的工具</h1>\\s*<p>VIP 0</p>\\s*<ul id=\"toolboxmy\"></ul>", Get("/toolbox/toolboxmy"));
            // The list action returns two tools for page 1.
            Assert.Equal(2, Json("/toolbox/GetToolboxList", "{\"page\":1}")["query"].Count());
        }

        [Fact]
        public void AToolsPageAsksForItsTidAsJsonAndShowsTheTool()
        {
            // The stand-in answers the tool that the first value of the request's JSON names.
            Assert.Matches("(?s)<h1>图片压缩</h1>\\s*<p>VIP 0</p>\\s*<script>var toolbox = \\{\"TID\":2,", Get("/toolbox/toolboxone?tid=2"));
        }

        [Fact]
        public void ADownloadedToolReaches100PercentAndOpensUnzippedUnderToolPath()
        {
            // The tool's JSON is taken from the fixture's GetToolbox reply and compacted to one
            // line, so the requests send exactly the tool the server describes.
            string tool = JObject.Parse(File.ReadAllText(remote.Server.DataFile("replies", "Toolbox/GetToolbox/1.json")))["query"].ToString(Newtonsoft.Json.Formatting.None);
            // The zip and the folder it unpacks into share a name, and the zip is stored under
            // DataPath in the 7d subfolder.
            string zip = "7d3c9a0e1f4b4c2a.zip", folder = Path.Combine(GlobalConstants.ToolPath, "7d3c9a0e1f4b4c2a");
            // Any existing zip and folder are removed so the download and unpacking have to happen
            // again.
            File.Delete(Path.Combine(GlobalConstants.DataPath, "7d", zip));
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            ModulePages.LogIn();
            remote.Server.Permit("Toolbox", "CheckToolboxPermission");
            try
            {
                // A msg of 1 in the reply is what the test expects when the download starts.
                Assert.Equal("{\"code\":0,\"msg\":1}", Get("/toolbox/DownToolbox?" + JsonParameter(tool)));
                string percent = "";
                // Polls the percentage up to 100 × 100 ms until it reads 100.
                for (int i = 0; i < 100 && percent != "100"; i++)
                {
                    Thread.Sleep(100);
                    percent = Get("/toolbox/GetDownPer?filepath=" + zip);
                }
                Assert.Equal("100", percent);
                // The finished zip is recorded in the download list, keyed by its file name.
                Assert.Contains("添加成功", Get("/toolbox/AddDownList?" + JsonParameter("{\"" + zip + "\":" + tool + "}")));

                // Opening unpacks the zip into the tool folder and removes the zip, as the next
                // two assertions check.
                Assert.Equal("{\"code\":0,\"msg\":0}", Get("/toolbox/OpenToolbox?" + JsonParameter(tool)));
                Assert.True(File.Exists(Path.Combine(folder, "tool.exe")));
                Assert.False(File.Exists(Path.Combine(GlobalConstants.DataPath, "7d", zip)));
                string opened = Path.Combine(folder, "opened.txt");
                // The tool writes opened.txt on its own, so the loop polls up to about 10 seconds;
                // the file's text must be the MD5 of the local MAC address.
                for (int i = 0; i < 100 && !File.Exists(opened); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(GlobalServices.CommonService.MD5EncryptStr(GlobalServices.CommonService.GetLocalMac()), File.ReadAllText(opened));
            }
            finally
            {
                remote.Server.Forbid("Toolbox", "CheckToolboxPermission");
                GlobalServices.RequestService.Logout();
            }
        }

        [Fact]
        public void AToolIsNeitherDownloadedNorOpenedWithoutAnActiveLogInAndPermission()
        {
            string tool = "{\"TID\":1,\"FilePath\":\"7d3c9a0e1f4b4c2a.zip\",\"StartFile\":\"tool.exe\",\"Size\":1}";
            // While signed out, the download answers with the resource text for a missing active
            // login.
            Assert.Equal(GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert"), (string)Json("/toolbox/DownToolbox", tool)["msg"]);
            ModulePages.LogIn();
            try
            {
                // Logged in but without the right, opening answers code 2; Trim drops whitespace
                // around the reply.
                Assert.Equal("{\"code\":2,\"msg\":\"没有使用该工具的权限\"}", Get("/toolbox/OpenToolbox?" + JsonParameter(tool)).Trim());
            }
            finally
            {
                GlobalServices.RequestService.Logout();
            }
        }

        [Fact]
        public void AFavouriteIsAddedFirstAndAddingItAgainCancelsIt()
        {
            string fav = "{\"fav.zip\":{\"TID\":9,\"Title\":\"收藏\"}}";

            // The first call adds the entry at the start of the list, and the identical second
            // call removes it.
            Assert.Contains("添加成功", Get("/toolbox/AddFavList?" + JsonParameter(fav)));
            Assert.StartsWith("var ToolboxDownFav={\"fav.zip\":{\"TID\":9", File.ReadAllText(DownFavList));
            Assert.Contains("取消成功", Get("/toolbox/AddFavList?" + JsonParameter(fav)));
            Assert.DoesNotContain("fav.zip", File.ReadAllText(DownFavList));
        }

        [Fact]
        public void RemovingAToolAsksForAnActiveLogInThenDeletesItsFolderAndEntry()
        {
            // The same request is sent twice: refused while signed out, then carried out once
            // logged in.
            string del = "/toolbox/DelToolbox?filepath=de1e7e.zip&startfile=gone.exe&" + JsonParameter("{\"de1e7e.zip\":{}}");
            Assert.Equal(GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert"), (string)Json(del)["msg"]);

            // Registers the entry and creates its folder and start file so the deletion has
            // something to remove.
            Get("/toolbox/AddDownList?" + JsonParameter("{\"de1e7e.zip\":{\"TID\":8}}"));
            string folder = Path.Combine(GlobalConstants.ToolPath, "de1e7e");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "gone.exe"), "");
            ModulePages.LogIn();
            try
            {
                Assert.Contains("删除成功", Get(del));
                Assert.False(Directory.Exists(folder));
                // After deletion the list file no longer names the entry.
                Assert.DoesNotContain("de1e7e", File.ReadAllText(DownFavList));
            }
            finally
            {
                GlobalServices.RequestService.Logout();
            }
        }
    }
}
