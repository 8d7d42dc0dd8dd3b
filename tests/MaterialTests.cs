/*
 * These tests drive the Material pages and data actions over HTTP against the shared remote
 * server, logged in as its demo user. Each test starts with download permission forbidden, because
 * Dispose forbids it after every test, and it then permits it only where needed. Download runs the
 * page's two-step flow: one request starts the download, then the percentage is polled. The later
 * tests reuse a file that an earlier test left on disk and download only when it is absent, so
 * they pass in any order.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using Xunit;

namespace RalsaRio.Tests
{
    /// <summary>Part 011 (Material) through the web server as the program starts it, with the remote stand-in.</summary>
    [Collection("RemoteServer")]
    public class MaterialTests : IDisposable
    {
        /// <summary>
        /// Material 1's json form parameter is shared by every action, so DownMaterial,
        /// SaveMaterial, CopyMaterial and InsertMaterialToPPT all name the same file.
        /// </summary>
        private static readonly string Item = ModulePages.JsonParameter(new { MID = 1, FilePath = "ma01.png", Size = 67 });
        /// <summary>
        /// This is where the client keeps the downloaded material, stored in a form that
        /// DecryptFile reads back.
        /// </summary>
        private static readonly string Downloaded = Path.Combine(GlobalConstants.DataPath, "ma", "ma01.png");
        private readonly RemoteServerFixture remote;

        public MaterialTests(RemoteServerFixture remote)
        {
            this.remote = remote;
            ModulePages.LogIn();
        }

        public void Dispose()
        {
            // Forbidding here returns the server to refusing downloads, which the refusal test
            // relies on even when it runs after a permitting test.
            remote.Server.Forbid("Material", "CheckMaterialPermission");
            GlobalServices.RequestService.Logout();
        }

        /// <summary>Material 1 downloaded as its page does it: DownMaterial, then GetDownPer until 100.</summary>
        private void Download()
        {
            remote.Server.Permit("Material", "CheckMaterialPermission");
            Assert.Equal("{\"code\":0,\"msg\":1}", ModulePages.Get("/material/DownMaterial", Item));
            string percent = null;
            // The loop polls every 100 ms for at most 100 tries, about 10 seconds, and stops as
            // soon as the reply is "100".
            for (int i = 0; i < 100 && percent != "100"; i++)
            {
                Thread.Sleep(100);
                percent = ModulePages.Get("/material/GetDownPer?filepath=ma01.png");
            }
            Assert.Equal("100", percent);
        }

        [Fact]
        public void TheListGetsEachMaterialsOwnTagsAndTheUsersListsComeForMaterials()
        {
            Assert.Contains("<title>素材</title>", ModulePages.Get("/material/materiallist"));
            JArray list = (JArray)ModulePages.Json("/material/GetMaterialList", new { page = 1 })["query"];
            // Each material's tag names are joined with a trailing "|", giving one tag for the
            // first material and two for the second, so a shared or merged tag list would fail.
            Assert.Equal(new[] { "背景|", "背景|灰色|" }, list.Select(m => string.Concat(m["Tags"].Select(t => t["TagName"] + "|"))));

            // One material goes to each list, and Single() then fails unless each list holds
            // exactly that one item.
            ModulePages.Get("/material/AddFavList?mid=2");
            ModulePages.Get("/material/AddDownList?mid=1");
            Assert.Equal(2, (int)ModulePages.Json("/material/GetFavList", new { page = 1 })["query"].Single()["ContentID"]);
            Assert.Equal(1, (int)ModulePages.Json("/material/GetUsedList", new { page = 1 })["query"].Single()["ContentID"]);
        }

        [Fact]
        public void ADownloadIsRefusedWithoutPermissionAndABadFileIdGoesToTheErrorPage()
        {
            // Trim is needed because the refusal reply may carry surrounding whitespace, unlike
            // the code 0 reply.
            Assert.Equal("{\"code\":2,\"msg\":\"没有下载该素材的权限\"}", ModulePages.Get("/material/DownMaterial", Item).Trim());
            string bad = "/material/OpenMaterial?" + ModulePages.JsonParameter(new { MID = 9, FilePath = "x", Size = 1 });
            // An unknown MID redirects to the error page with the whole requested path and query,
            // URL-encoded, as msg.
            Assert.Equal("redirect /error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(bad), ModulePages.Get(bad));
        }

        [Fact]
        public void APermittedMaterialDownloadsTo100PercentOnce()
        {
            // Deleting first forces a real download instead of the code 5 reply for an existing
            // file.
            File.Delete(Downloaded);
            Download();
            Assert.Equal(File.ReadAllBytes(remote.Server.DataFile("files", "material/ma01.png")), GlobalServices.CommonService.DecryptFile(Downloaded));
            // Once the file is present, a second DownMaterial answers code 5 instead of starting
            // again.
            Assert.Equal("{\"code\":5,\"msg\":5}", ModulePages.Get("/material/DownMaterial", Item));
        }

        [Fact]
        public void ADownloadedMaterialIsSavedAndCopiedDecryptedToItsTempPath()
        {
            // The test downloads only if no earlier test has already left the file.
            if (!File.Exists(Downloaded))
            {
                Download();
            }
            // The permission is granted again because Dispose forbade it after the previous test.
            remote.Server.Permit("Material", "CheckMaterialPermission");
            string saved = Path.Combine(GlobalConstants.TempFilePath, "ma01.png");
            foreach (string action in new[] { "SaveMaterial", "CopyMaterial" })
            {
                File.Delete(saved);
                // The reply's msg is the URL-encoded temp path, joined with a backslash, and the
                // file there must hold the plain bytes, not the stored encrypted form.
                Assert.Equal("{\"code\":0,\"msg\":\"" + GlobalServices.CommonService.MyUrlEnCode(GlobalConstants.TempFilePath + "\\ma01.png") + "\"}", ModulePages.Get("/material/" + action, Item));
                Assert.Equal(File.ReadAllBytes(remote.Server.DataFile("files", "material/ma01.png")), File.ReadAllBytes(saved));
            }
        }

        [Fact]
        public void InsertingADownloadedMaterialIntoPowerPointReachesOfficeLib()
        {
            if (!File.Exists(Downloaded))
            {
                Download();
            }
            remote.Server.Permit("Material", "CheckMaterialPermission");
            // A code -1 reply shows that the request got past the permission and file checks to
            // the PowerPoint step.
            Assert.Equal("{\"code\":-1,\"msg\":\"打开错误\"}", ModulePages.Get("/material/InsertMaterialToPPT", Item));
        }
    }
}
