using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using Xunit;
using static RalsaRio.Tests.CourseTests;

namespace RalsaRio.Tests
{
    /// <summary>Part 002 (Toolbox) through the web server as the program starts it, with the remote stand-in.</summary>
    [Collection("RemoteServer")]
    public class ToolboxTests
    {
        private readonly RemoteServerFixture remote;
        private static readonly string DownFavList = Path.Combine(GlobalConstants.MiscPath, "js", "toolboxdownfavlist1.js");

        static ToolboxTests()
        {
            Directory.CreateDirectory(Path.Combine(GlobalConstants.MiscPath, "js")); // as 017 makes it at the program's start
        }

        public ToolboxTests(RemoteServerFixture remote)
        {
            this.remote = remote;
            GlobalServices.RequestService.ConnectServer();
        }

        [Fact]
        public void TheToolListAndMyToolsRenderInTheToolboxLayoutAndGetTwoTools()
        {
            GlobalStates.VIPLevel = 0;
            Assert.Matches("(?s)<title>工具箱</title>.*<h1>工具箱</h1>\\s*<p>VIP 0</p>\\s*<ul id=\"toolboxlist\"></ul>", Body("/toolbox/toolboxlist"));
            Assert.Matches("(?s)<title>工具箱</title>.*<h1>我的工具</h1>\\s*<p>VIP 0</p>\\s*<ul id=\"toolboxmy\"></ul>", Body("/toolbox/toolboxmy"));
            Assert.Equal(2, JObject.Parse(Body("/toolbox/GetToolboxList?json=" + Q("{\"page\":1}")))["query"].Count());
        }

        [Fact]
        public void AToolsPageAsksForItsTidAsJsonAndShowsTheTool()
        {
            string file = remote.Server.DataFile("replies", "Toolbox/GetToolbox.json");
            string shipped = File.ReadAllText(file);
            File.WriteAllText(file, "{\"query\":{\"Title\":\"t\",\"asked\":{arg0}}}");
            try
            {
                Assert.Contains("<h1>t</h1>\n<p>VIP 0</p>\n<script>var toolbox = {\"Title\":\"t\",\"asked\":{\"tid\":1}};</script>", Body("/toolbox/toolboxone?tid=1"));
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }

        [Fact]
        public void AFavouriteIsAddedFirstAndAddingItAgainCancelsIt()
        {
            string fav = "{\"fav.zip\":{\"TID\":9,\"Title\":\"收藏\"}}";

            Assert.Contains("添加成功", Body("/toolbox/AddFavList?json=" + Q(fav)));
            Assert.StartsWith("var ToolboxDownFav={\"fav.zip\":{\"TID\":9", File.ReadAllText(DownFavList));
            Assert.Contains("取消成功", Body("/toolbox/AddFavList?json=" + Q(fav)));
            Assert.DoesNotContain("fav.zip", File.ReadAllText(DownFavList));
        }

        [Fact]
        public void RemovingAToolAsksForAnActiveLogInThenDeletesItsFolderAndEntry()
        {
            string del = "/toolbox/DelToolbox?filepath=de1e7e.zip&startfile=gone.exe&json=" + Q("{\"de1e7e.zip\":{}}");
            Assert.Equal(GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert"), (string)JObject.Parse(Body(del))["msg"]);

            Body("/toolbox/AddDownList?json=" + Q("{\"de1e7e.zip\":{\"TID\":8}}"));
            string folder = Path.Combine(GlobalConstants.ToolPath, "de1e7e");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "gone.exe"), "");
            LogIn();
            try
            {
                Assert.Contains("删除成功", Body(del));
                Assert.False(Directory.Exists(folder));
                Assert.DoesNotContain("de1e7e", File.ReadAllText(DownFavList));
            }
            finally
            {
                GlobalServices.RequestService.Logout();
            }
        }
    }
}
