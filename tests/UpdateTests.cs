/*
 * Tests the update form's check-and-install steps and the filter-script refresh against the shared
 * remote server fixture. The first test seeds an old local file, a newer served copy and a served
 * file whose name climbs above the update folder. It points the form's paths at a test folder and
 * drives its private CheckForUpdates and then InstallUpdates by reflection. The second test clears
 * the filter scripts and compares each one UpdateFilterScripts writes with the fixture's reply
 * files.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using RalsaRio.Interfaces;
using RalsaRio.StartUpApplication;
using RalsaRio.UpdataDataModule;
using Xunit;

namespace RalsaRio.Tests
{
    [Collection("RemoteServer")]
    public class UpdateTests
    {
        /// <summary>
        /// Gives access to the fixture server's data folder, where the served update files are
        /// written.
        /// </summary>
        private readonly RemoteServerFixture remote;

        public UpdateTests(RemoteServerFixture remote)
        {
            this.remote = remote;
        }

        /// <summary>touch or rm: the climbing file's name holds a backslash, which MONO_IOMAP takes for a folder.</summary>
        private static void Run(string command, string file)
        {
            // The quotes keep the backslash name as one argument, and waiting ensures the file
            // exists, or is gone, before the test goes on.
            Process.Start(command, "'" + file + "'").WaitForExit();
        }

        [Fact]
        public void UpdateInstallsTheNewerFileAndRefusesOneThatClimbsOut()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateTest");
            string basePath = Path.Combine(folder, "out");
            string local = Path.Combine(basePath, "bin", "UpdateTest.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllText(local, "old");
            // An old timestamp makes the served copy, dated later, the newer one.
            File.SetLastWriteTime(local, new DateTime(2020, 1, 1));
            string served = remote.Server.DataFile("update", "bin/UpdateTest.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(served));
            File.WriteAllText(served, "new");
            // Whole seconds, so the timestamp the install copies onto the local file compares
            // exactly.
            DateTime time = new DateTime(2024, 5, 6, 7, 8, 9);
            File.SetLastWriteTime(served, time);
            // Read with a backslash, "..\UpdateOutside.txt" under basePath (folder\out) resolves
            // to folder\UpdateOutside.txt, the path the final assertion checks is never written.
            string climbing = Path.Combine(remote.Server.DataPath, "update", "..\\UpdateOutside.txt");
            Run("touch", climbing);
            // Static is included because UpdateConfig is set with a null target, while the other
            // fields belong to the form instance.
            Func<string, FieldInfo> field = name => typeof(frmWait).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            // The program's UpdateConfig.xml, beside the tests (the test host starts elsewhere).
            field("UpdateConfig").SetValue(null, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateConfig.xml"));
            frmWait form = new frmWait();
            try
            {
                // Invokes a private instance method of the form with no arguments.
                Action<string> call = name => typeof(frmWait).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                field("BASEPATH").SetValue(form, basePath);
                // Backslash separators match the form's own relative paths.
                field("UPDATETEMP").SetValue(form, basePath + "\\UpdateTemp");
                Assert.NotEqual(IntPtr.Zero, form.Handle); // its Invoke runs on this thread

                call("CheckForUpdates");
                ArrayList list = (ArrayList)field("updateFileList").GetValue(form);
                // Exactly one entry, the newer file, whose first item is its relative path; the
                // climbing file is not listed.
                Assert.Equal(@"bin\UpdateTest.txt", ((object[])Assert.Single(list))[0]);
                // The update log is shown decoded as gb2312.
                Assert.Equal(File.ReadAllText(remote.Server.DataFile("res", "AppRes/updatelogs.txt"), Encoding.GetEncoding("gb2312")), ((TextBox)field("txtUpdate").GetValue(form)).Text);

                call("InstallUpdates");
                Assert.Equal("new", File.ReadAllText(local));
                Assert.Equal(time, File.GetLastWriteTime(local));
                // The temporary download folder is left empty once the install finishes.
                Assert.Empty(Directory.GetFiles(Path.Combine(basePath, "UpdateTemp"), "*", SearchOption.AllDirectories));
                Assert.False(File.Exists(Path.Combine(folder, "UpdateOutside.txt")));
            }
            finally
            {
                form.Dispose();
                // The form is disposed before its folder is deleted.
                Directory.Delete(folder, true);
                File.Delete(served);
                Run("rm", climbing);
            }
        }

        [Fact]
        public void UpdateFilterScriptsWritesTheServersFilterScripts()
        {
            // The filter scripts are fetched over a connected session.
            Assert.True(GlobalServices.RequestService.ConnectServer());
            string js = Path.Combine(GlobalConstants.MiscPath, "js");
            Directory.CreateDirectory(js);
            // Removing old outputs ensures each script read below was written by this call.
            foreach (string file in Directory.GetFiles(js, "*filter.js"))
            {
                File.Delete(file);
            }
            Func<string, string> reply = name => File.ReadAllText(remote.Server.DataFile("replies", name + ".json"));
            Func<string, string> script = name => File.ReadAllText(Path.Combine(js, name + ".js"));

            UpdateDataService.UpdateFilterScripts();
            Assert.Equal("var NfilterData = " + reply("Case/GetAppCate"), script("filter"));
            // The pattern reply holds two parts split by "||": the first becomes filterData, the
            // second sortData.
            string[] pattern = reply("Pattern/GetPatternCategory").Split(new[] { "||" }, StringSplitOptions.None);
            Assert.Equal("var filterData = " + pattern[0] + ";var sortData = " + pattern[1], script("patternfilter"));
            // The course reply is written unchanged, with no variable prefix.
            Assert.Equal(reply("Course/GetCourseCategory"), script("coursefilter"));
            // Only the start of the share script is checked; the spec script is compared whole.
            Assert.StartsWith("var filterData = {\"query\":[{\"boardid\":1,\"boardname\":\"课件分享\"}", script("sharefilter"));
            Assert.Equal("gVar.specfilter = {\"query\":[{\"ID\":1,\"Name\":\"数学\"},{\"ID\":2,\"Name\":\"物理\"},{\"ID\":3,\"Name\":\"化学\"}]}", script("specfilter"));
        }
    }
}
