/*
 * Drives the share pages and JSON actions through ModulePages as a logged-in user, against the
 * data of the shared remote server fixture. xUnit builds a new instance for each test, so the
 * constructor logs in every time and Dispose logs out afterwards. Tests that need moderator or
 * payment rights grant the remote command with Permit and withdraw it with Forbid in finally, so
 * the next test starts without it. The checks cover rendered HTML (boards, topics, edit forms, the
 * download page), JSON lists, and the code of action replies.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using Xunit;
using static RalsaRio.Tests.ModulePages;

namespace RalsaRio.Tests
{
    [Collection("RemoteServer")]
    public class ShareTests : IDisposable
    {
        private readonly RemoteServerFixture remote;

        public ShareTests(RemoteServerFixture remote)
        {
            this.remote = remote;
            // Because every test gets a fresh instance, every test here starts logged in.
            ModulePages.LogIn();
        }

        /// <summary>Other tests begin signed out.</summary>
        public void Dispose()
        {
            GlobalServices.RequestService.Logout();
        }

        [Fact]
        public void TheBoardsShowTheirCountsAndTopicsAndTopicsAreFound()
        {
            Assert.Contains("<title>分享</title>", ModulePages.Get("/share/shareindex"));
            // The fixture data lists the three boards in this order.
            Assert.Equal(new[] { "课件分享", "模板交流", "意见反馈" }, ModulePages.Json("/share/GetShareBoards")["query"].Select(b => (string)b["boardname"]));

            // Board 1's header shows 2 topics, 3 posts and its moderator's name.
            Assert.Contains("<h1>课件分享</h1>\n<p>主题 2　帖子 3　版主 管理员</p>", ModulePages.Get("/share/sharetopics?boardid=1"));
            // Board 2 has no moderator name, so the moderator label is followed directly by a
            // space and the closing tag.
            Assert.Contains("版主 </p>", ModulePages.Get("/share/sharetopics?boardid=2"));
            // The Shell's 意见反馈 menu opens board 6.
            Assert.Contains("<h1>意见反馈</h1>", ModulePages.Get("/share/sharetopics?boardid=6"));
            // Board 1 lists topics 1 and 2 in that order.
            Assert.Equal(new[] { 1, 2 }, ModulePages.Json("/share/GetShareTopics", new { boardid = 1 })["query"].Select(t => (int)t["topicid"]));
            // A keyword search finds only topic 2.
            Assert.Equal(new[] { 2 }, ModulePages.Json("/share/GetSearchShareTopic", new { keyword = "配色" })["query"].Select(t => (int)t["topicid"]));
            // Contains is used rather than Equal because another test in this class posts topics
            // as the same user.
            Assert.Contains(2, ModulePages.Json("/share/GetMyShareTopic", new { })["query"].Select(t => (int)t["topicid"]));
        }

        [Fact]
        public void ATopicIsPostedRepliedToAndCommentedOn()
        {
            Assert.Contains("action=\"/share/InsertShareTopic\"", ModulePages.Get("/share/addtopic"));

            // The title and body are sent form-encoded, and the topicid in the reply is used for
            // every later request on the new topic.
            JObject posted = JObject.Parse(ModulePages.Get("/share/InsertShareTopic", "boardid=2&title=" + Uri.EscapeDataString("<b>新</b>模板") + "&body=" + Uri.EscapeDataString("<p>正文</p>")));
            int topic = (int)posted["topicid"];
            // The title's markup is escaped in the heading, while the post list below returns the
            // body as HTML.
            Assert.Contains("<h1>&lt;b&gt;新&lt;/b&gt;模板 </h1>", ModulePages.Get("/share/topicdetail?topicid=" + topic + "&boardid=2"));
            // The image body uses the web server's absolute address so the stored body can be
            // checked for that address being removed.
            string image = "<img src=\"" + GlobalStates.WebServerUrl + "/face/1.gif\">";
            JObject reply = JObject.Parse(ModulePages.Get("/share/ReplyShareTopic?topicid=" + topic + "&boardid=2", "body=" + Uri.EscapeDataString(image)));
            // Code is a ModulePages helper, and 1 is the value expected when the comment is
            // accepted.
            Assert.Equal(1, Code(ModulePages.Get("/share/InsertSharePostComment", "postid=" + reply["postid"] + "&body=" + Uri.EscapeDataString("赞"))));

            // The web server's own address is taken out of a body.
            Assert.Equal(new[] { "<p>正文</p>", "<img src=\"/face/1.gif\">" }, ModulePages.Json("/share/GetSharePosts", new { topicid = topic })["query"].Select(p => (string)p["body"]));
            // Single fails if the reply has no comments or more than one.
            Assert.Equal("赞", (string)ModulePages.Json("/share/GetShareComments", new { postid = reply["postid"] })["query"].Single()["body"]);
            // The submit page carries the success text in a paragraph with the hide class.
            Assert.Contains("<p class=\"hide\">发表成功", ModulePages.Get("/share/submittopic"));
        }

        [Fact]
        public void TheAuthorEditsAPostAndTheTopicsTagsButNotAnotherUsersPost()
        {
            // Post 3 of topic 2 belongs to the logged-in user, so the edit form comes filled with
            // the topic's title.
            Assert.Contains("<form method=\"post\" action=\"/share/UpdateShareNote\" class=\"\">\n<p>标题 <input name=\"title\" value=\"课件配色的几点经验\" />", ModulePages.Get("/share/postmodify?boardid=1&topicid=2&postid=3"));
            // For post 1, which belongs to another user, the page only has to contain the hide
            // class.
            Assert.Contains("class=\"hide\"", ModulePages.Get("/share/postmodify?boardid=1&topicid=1&postid=1"));

            Assert.Equal(1, Code(ModulePages.Get("/share/UpdateShareNote?boardid=1&topicid=2&postid=3", "title=" + Uri.EscapeDataString("配色经验") + "&body=" + Uri.EscapeDataString("<p>改过</p>"))));
            // Tags are sent as JSON through JsonParameter rather than as a form body.
            Assert.Equal(1, Code(ModulePages.Get("/share/UpdateShareTags?" + ModulePages.JsonParameter(new { topicid = 2, tagname = "配色,经验" }))));

            // Topic 2 has exactly one post, so the edited body is the one read back.
            JToken post = ModulePages.Json("/share/GetSharePosts", new { topicid = 2 })["query"].Single();
            Assert.Equal("<p>改过</p>", (string)post["body"]);
            string detail = ModulePages.Get("/share/topicdetail?topicid=2&boardid=1");
            // The heading shows the new title, and the tag line shows both tags comma-separated as
            // they were sent.
            Assert.Contains("<h1>配色经验 </h1>\n<p>标签：配色,经验</p>", detail);
        }

        [Fact]
        public void ATopicShowsItsMarksAndPostsWithTheirOwnAttachmentsAndAModeratorLocksIt()
        {
            // Topic 1 is marked best and top; this user is not a moderator, so data-admin is 0.
            string detail = ModulePages.Get("/share/topicdetail?topicid=1&boardid=1");
            Assert.Contains("<h1>一份 PowerPoint 动画课件 <span class=\"m_best\"></span></h1>", detail);
            Assert.Contains("data-admin=\"0\" data-best=\"1\" data-top=\"1\"", detail);
            JObject posts = ModulePages.Json("/share/GetSharePosts", new { topicid = 1 });
            // Attachments are counted per post (one on the first, none on the second), and logs
            // the other way round.
            Assert.Equal(new[] { 1, 0 }, posts["query"].Select(p => p["atts"].Count()));
            Assert.Equal(new[] { 0, 1 }, posts["query"].Select(p => p["logs"].Count()));
            // There is no top-level atts, because attachments come only inside each post.
            Assert.Null(posts["atts"]);

            // Granting both commands makes the user a moderator for the block below.
            remote.Server.Permit("Share", "GetShareIsBoardAdmin");
            remote.Server.Permit("Share", "UpdateShareTopicState");
            try
            {
                // islock 2 locks topic 2, after which the detail page shows the lock mark and
                // data-admin 1.
                Assert.Equal(1, Code(ModulePages.Get("/share/UpdateShareTopicState?" + ModulePages.JsonParameter(new { topicid = 2, islock = 2 }))));
                string locked = ModulePages.Get("/share/topicdetail?topicid=2&boardid=1");
                Assert.Contains("<span class=\"m_lock\"></span>", locked);
                Assert.Contains("data-admin=\"1\"", locked);
            }
            finally
            {
                // Sending islock 0 and withdrawing both rights in finally leaves topic 2 unlocked
                // and the user a non-moderator even when an assertion fails.
                ModulePages.Get("/share/UpdateShareTopicState?" + ModulePages.JsonParameter(new { topicid = 2, islock = 0 }));
                remote.Server.Forbid("Share", "GetShareIsBoardAdmin");
                remote.Server.Forbid("Share", "UpdateShareTopicState");
            }
        }

        [Fact]
        public void APaidAttachmentStopsAtItsUnpaidAnswer()
        {
            // The attachment is described in full as JSON, and the same parameters go to all three
            // actions.
            string att = ModulePages.JsonParameter(new { attid = 1, topicid = 1, boardid = 1, filepath = "2024/03/animation.txt", filename = "动画课件说明.txt" });
            Assert.Equal(0, Code(ModulePages.Get("/share/CheckCanDownload?" + att)));
            string page = ModulePages.Get("/share/sharedownload?" + att);
            Assert.Contains("<p>积分不足，支付没有完成</p>", page);
            Assert.DoesNotContain("ralsario://DownloadShare", page);
            // The direct download action also answers 0.
            Assert.Equal(0, Code(ModulePages.Get("/share/DownloadShareAtt?" + att)));

            remote.Server.Permit("Share", "DownloadPayment");
            try
            {
                // With payment granted, the page links the ralsario scheme with type share, an
                // empty saveas, the path and the file name.
                Assert.Contains("<a href=\"ralsario://DownloadShare/?type=share&saveas=&path=2024/03/animation.txt&filename=动画课件说明.txt\">", ModulePages.Get("/share/sharedownload?" + att));
            }
            finally
            {
                remote.Server.Forbid("Share", "DownloadPayment");
            }
        }

        [Fact]
        public void ATopicIsAddedToTheFavouritesWhichAreListedWithTheUsedOnes()
        {
            // The favourites page renders with an empty list element.
            Assert.Contains("<ul id=\"sharefav\"></ul>", ModulePages.Get("/share/sharefav"));
            Assert.Equal(1, Code(ModulePages.Get("/share/AddFavList?topicid=1")));
            Assert.Equal(1, Code(ModulePages.Get("/share/GetFavState?topicid=1")));
            // After the add, the favourites list has at least one entry while the used list stays
            // empty.
            Assert.NotEmpty(ModulePages.Json("/share/GetFavList", new { pageindex = 1 })["query"]);
            Assert.Empty(ModulePages.Json("/share/GetUsedList", new { pageindex = 1 })["query"]);
        }

        [Fact]
        public void SignedOutTheFavouritesAndOwnTopicsAnswerAsTheCodeChecks()
        {
            // The constructor logged in, so this test logs out first.
            GlobalServices.RequestService.Logout();

            // Adding a favourite while signed out answers code 3 with a login prompt.
            Assert.Equal("{\"code\":3,\"msg\":\"请先登录\"}", ModulePages.Get("/share/AddFavList?topicid=1"));
            // The state check answers code 0 and msg 0 rather than a login error.
            Assert.Equal("{\"code\":0,\"msg\":0}", ModulePages.Get("/share/GetFavState?topicid=1"));
            // Both list actions answer an empty string while signed out.
            Assert.Equal("", ModulePages.Get("/share/GetFavList?" + ModulePages.JsonParameter(new { pageindex = 1 })));
            Assert.Equal("", ModulePages.Get("/share/GetMyShareTopic?json={}"));
        }
    }
}
