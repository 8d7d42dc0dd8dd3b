using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using Xunit;

namespace RalsaRio.Tests
{
    /// <summary>Part 011 (Material) through the web server as the program starts it, with the remote stand-in.</summary>
    [Collection("RemoteServer")]
    public class MaterialTests : IDisposable
    {
        private readonly RemoteServerFixture remote;

        public MaterialTests(RemoteServerFixture remote)
        {
            this.remote = remote;
            ModulePages.LogIn();
        }

        public void Dispose()
        {
            GlobalServices.RequestService.Logout();
        }

        [Fact]
        public void TheListGetsEachMaterialsOwnTagsAndTheUsersListsComeForMaterials()
        {
            Assert.Contains("<title>素材</title>", ModulePages.Get("/material/materiallist"));
            JArray list = (JArray)ModulePages.Json("/material/GetMaterialList", new { page = 1 })["query"];
            Assert.Equal(new[] { "背景|", "背景|灰色|" }, list.Select(m => string.Concat(m["Tags"].Select(t => t["TagName"] + "|"))));

            Assert.Equal(2, ModulePages.Json("/material/GetFavList", new { page = 1 })["query"].Count());
            Assert.Equal(2, ModulePages.Json("/material/GetUsedList", new { page = 1 })["query"].Count());
        }

        [Fact]
        public void ADownloadIsRefusedWithoutPermissionAndABadFileIdGoesToTheErrorPage()
        {
            Assert.Equal("{\"code\":2,\"msg\":\"没有下载该素材的权限\"}", ModulePages.Get("/material/DownMaterial", ModulePages.JsonParameter(new { MID = 1, FilePath = "ma01.png", Size = 67 })).Trim());
            string bad = "/material/OpenMaterial?" + ModulePages.JsonParameter(new { MID = 9, FilePath = "x", Size = 1 });
            Assert.Equal("redirect /error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(bad), ModulePages.Get(bad));
        }
    }
}
