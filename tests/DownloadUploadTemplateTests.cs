/*
 * Exercises the download centre, the attachment pool, the upload service and the template service
 * directly. The shared remote server provides the files to download and receives the uploads.
 * Downloads are started with DownloadCenterService.AddDownloadTask and run in the background. They
 * are watched through the task's State, GlobalStates.DTaskDatas or AttPool, with polling under a
 * timeout. TemplateTests needs no server and only reads templates and extension rules.
 */
using System;
using System.IO;
using System.Threading;
using RalsaRio.Interfaces;
using Xunit;

namespace RalsaRio.Tests
{
    [Collection("RemoteServer")]
    public class DownloadUploadTests
    {
        private readonly RemoteServerFixture remote;

        public DownloadUploadTests(RemoteServerFixture remote)
        {
            this.remote = remote;
        }

        /// <summary>
        /// Polls at most 100 × 100 ms = 10 s until the task completes or fails. It returns the
        /// DTaskDatas entry for the md5, so the asserts see what the program recorded.
        /// </summary>
        private static DTaskData Download(string md5)
        {
            DTaskData task = new DTaskData { URL = GlobalConstants.DownloadURL + "?path=" + md5, MD5 = md5, ModuleId = 1, ModuleName = "案例", IsEncrypt = true };
            // AddDownloadTask answers 1 when it accepts the task.
            Assert.Equal(1, GlobalServices.DownloadCenterService.AddDownloadTask(task));
            for (int i = 0; i < 100 && task.State != DTaskState.Completed && task.State != DTaskState.Failed; i++)
            {
                Thread.Sleep(100);
            }
            return GlobalStates.DTaskDatas[md5];
        }

        [Fact]
        public void ACaseAttachmentDownloadsToItsPlaceWhereDecryptFileReadsItAndAMissingOneFails()
        {
            // "d0" plus 30 of a Guid's 32 hex digits gives a 32-character name that is new each
            // run. Its first two characters, "d0", pick the subfolder.
            string md5 = "d0" + Guid.NewGuid().ToString("N").Substring(2);
            byte[] content = new byte[200000];
            // Seed 1 gives the same 200,000 bytes each run.
            new Random(1).NextBytes(content);
            File.WriteAllBytes(remote.Server.DataFile("files", "case/" + md5), content);

            DTaskData done = Download(md5);

            Assert.Equal(DTaskState.Completed, done.State);
            Assert.Equal(100, done.Percentage);
            string path = GlobalConstants.DataPath + "\\" + md5.Substring(0, 2) + "\\" + md5;
            // The file on disk is encrypted, and DecryptFile must return exactly the served bytes.
            Assert.Equal(content, GlobalServices.CommonService.DecryptFile(path));
            // Size records the length of the stored file, which need not be 200,000.
            Assert.Equal(new FileInfo(path).Length, done.Size);

            // A name the server lacks must end Failed and leave no file behind.
            DTaskData missing = Download("d0missing");
            Assert.Equal(DTaskState.Failed, missing.State);
            Assert.False(File.Exists(GlobalConstants.DataPath + "\\d0\\d0missing"));
        }

        [Fact]
        public void APooledDownloadThatFailsLeavesNoBytesInThePool()
        {
            DTaskData task = new DTaskData { URL = GlobalConstants.DownloadURL + "?path=d1missing", MD5 = "d1missing", IsPool = true };
            Assert.Equal(1, GlobalServices.DownloadCenterService.AddDownloadTask(task));

            // Waits up to 10 s for the pool to lack the key, then requires the task to have
            // failed.
            Assert.True(SpinWait.SpinUntil(() => !GlobalStates.AttPool.ContainsKey("d1missing"), 10000));
            Assert.Equal(DTaskState.Failed, task.State);
        }

        /// <summary>Material's GetDownPer reads a queued download as 0 %, not failed; a stream that 019's AttModule ends over a failed download leaves it failed, -1 in Case's GetDownAttPer.</summary>
        [Fact]
        public void AQueuedDownloadIsNotFailedAndAStreamEndedOverAFailedOneStaysFailed()
        {
            // A NotStarted entry is put in by hand, so GetDownPer has a queued task to read.
            GlobalStates.DTaskDatas["queued.png"] = new DTaskData { MD5 = "queued.png", State = DTaskState.NotStarted };
            Assert.Equal("0", ModulePages.Get("/material/GetDownPer?filepath=queued.png"));

            // A failed pooled entry with 2 bytes and 50 %. Playing it must stream those 2 bytes,
            // and the entry must still read -1 afterwards.
            GlobalStates.DTaskDatas["d2failed"] = new DTaskData { MD5 = "d2failed", IsPool = true, State = DTaskState.Failed, Size = 2, Percentage = 50 };
            GlobalStates.AttPool["d2failed"] = new byte[2];
            Assert.Equal(2, ModulePages.Get("/playatt?path=d2failed.flv").Length);
            Assert.Equal("{\"d2failed\":-1}", ModulePages.Get("/case/GetDownAttPer", ModulePages.JsonParameter("{\"md5\":[\"d2failed\"]}")));
        }

        [Fact]
        public void AnUploadArrivesAtTheServerBetweenItsStartAndEndEvents()
        {
            // A fresh file name per run, so the server-side copy read below is this run's upload.
            string file = Path.Combine(GlobalConstants.QuestionFilePath, Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "question attachment");
            string started = null;
            var ended = new ManualResetEventSlim();
            // Subscribed before AddUploadTask so neither event can fire unseen.
            GlobalServices.EventService.SubscribeEvent("ShowStartUploadMsg", args => started = (string)args[0]);
            GlobalServices.EventService.SubscribeEvent("ShowEndUploadMsg", args => ended.Set());

            // path=ques puts the file under the server's uploads/ques folder.
            GlobalServices.UploadService.AddUploadTask(file, GlobalConstants.UploadURL + "?Overwrite=false&path=ques&type=1");

            Assert.True(ended.Wait(10000));
            Assert.Equal(Path.GetFileName(file), started);
            Assert.Equal("question attachment", File.ReadAllText(remote.Server.DataFile("uploads", "ques/" + Path.GetFileName(file))));
        }
    }

    /// <summary>
    /// Not in the RemoteServer collection, as no server call is made.
    /// </summary>
    public class TemplateTests
    {
        [Theory]
        [InlineData("question_page_daan", "{nickname} {questiontext} {posttime} {atts} {jiaoliu} {makeprovide} {questionbutton} {questionform}")]
        public void EachTemplateHoldsThePlaceholdersItsCallersReplace(string name, string placeholders)
        {
            string template = GlobalServices.TemplateService.GetTemplate(name);

            // A template must begin with markup, so an empty or missing template fails here.
            Assert.StartsWith("<", template);
            foreach (string placeholder in placeholders.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Assert.Contains(placeholder, template);
            }
        }

        [Fact]
        public void OnlyTheOfferedAttachmentsMayBeUploadedAndOnlySwfAndFlvPlay()
        {
            // ".DOCX" passing shows the permitted-extension check ignores case. GetIsPermitAtt
            // takes the dot, while GetAttIsPlay is given the extension without it.
            Assert.True(GlobalServices.TemplateService.GetIsPermitAtt(".DOCX"));
            Assert.False(GlobalServices.TemplateService.GetIsPermitAtt(".exe"));
            Assert.True(GlobalServices.TemplateService.GetAttIsPlay("flv"));
            Assert.False(GlobalServices.TemplateService.GetAttIsPlay("doc"));
        }
    }
}
