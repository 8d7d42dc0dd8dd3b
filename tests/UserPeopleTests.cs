/*
 * Tests user messages, friends, private messages, feedback and interests through the web server's
 * pages and JSON actions, logged in as user demo. The constructor logs in before each test and
 * Dispose logs out after it, so each test starts from its own session. Query unwraps the "query"
 * array that the list actions return. Counts and names come from the remote fixture's data.
 */
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using Xunit;
using static RalsaRio.Tests.ModulePages;

namespace RalsaRio.Tests
{
    /// <summary>Part 018's messages and people (UserController), logged in as the stand-in's user demo.</summary>
    [Collection("RemoteServer")]
    public class UserPeopleTests : System.IDisposable
    {
        /// <summary>
        /// xUnit supplies the collection's fixture; logging in here gives every test a logged-in
        /// session.
        /// </summary>
        public UserPeopleTests(RemoteServerFixture remote)
        {
            LogIn();
        }

        public void Dispose()
        {
            Get("/user/logout");
        }

        /// <summary>
        /// Casts the reply's "query" member to an array.
        /// </summary>
        private static JArray Query(string path, string json = "{}")
        {
            return (JArray)Json(path, json)["query"];
        }

        [Fact]
        public void TheMessageListShowsTheNewCountAndTheMessagesAreReadAndDeleted()
        {
            Assert.Contains("<span id=\"count\">2</span>", Get("/user/messagelist"));
            Assert.Equal(2, Query("/user/GetUserMessages", "{\"page\":1}").Count);
            // A code of 1 marks success in these replies.
            Assert.Equal(1, (int)Json("/user/UpdateUserMessageRead", "{\"msgid\":2}")["code"]);
            Assert.Equal(1, (int)Json("/user/DeleteUserAllMessage")["code"]);
        }

        [Fact]
        public void TheFriendListLinksEachFriendToThePrivateMessageWindowAndFriendsAreManaged()
        {
            Assert.Contains("ralsario://showprivatemsgtalk/?userid=", Get("/user/FriendList"));
            Assert.Equal(new[] { "Lee" }, Query("/user/GetFriendList").Select(f => (string)f["NickName"]));
            Assert.Equal(2, Query("/user/GetMemberGroups").Count);
            // After adding friend 3 the list grows from Lee to Lee and Wang.
            Assert.Equal(1, (int)Json("/user/AddFriend", "{\"friendid\":3}")["code"]);
            Assert.Equal(new[] { "Lee", "Wang" }, Query("/user/GetFriendList").Select(f => (string)f["NickName"]));
        }

        [Fact]
        public void APrivateMessageTalkShowsTheOtherUserAndSendsTheBodyWithoutTheWebServersAddress()
        {
            Assert.Contains("<h1>与 Lee 私信</h1>", Get("/user/privatemsgtalk?userid=2"));
            Assert.Equal(2, Query("/user/GetMemberPrivateMsgNoRead", "{\"userid\":2}").Count);

            // The body holds the full web server address before the image path.
            Json("/user/InsertMemberPrivateMsg", "{\"touserid\":2,\"body\":\"<img src=\\\"" + GlobalStates.WebServerUrl + "/face/a.png\\\" />\"}");

            // The stored body keeps only the path, with the web server's address removed.
            Assert.Equal("<img src=\"/face/a.png\" />", (string)Query("/user/GetMemberPrivateMsgList", "{\"userid\":2}")[0]["Body"]);
        }

        [Fact]
        public void FeedbackIsPostedAndNeedsALogin()
        {
            Assert.Equal("{\"code\":1,\"msg\":\"反馈发布成功！\"}", Get("/user/InsertNewFeedback", JsonParameter("{\"feedbacktext\":\"好用\"}")));
            // Once logged out, the feedback page redirects, and the Location header is read from
            // the unfollowed redirect.
            Get("/user/logout");
            using (HttpWebResponse response = Request("/user/Feedback"))
            {
                Assert.EndsWith("/user/login", response.Headers["Location"]);
            }
        }

        [Fact]
        public void InterestsAndSpecialitiesAreListedAddedAndDeleted()
        {
            Assert.Equal(2, Query("/user/GetMemberSpecs").Count);
            Assert.Equal(3, ((JArray)Json("/user/GetInterestSpecTags", "{}")["interests"]).Count);
            Assert.Equal(1, (int)Json("/user/AddMemberInterest", "{\"name\":\"微课\"}")["code"]);
            Assert.Equal(1, (int)Json("/user/DeleteMemberSpec", "{\"id\":1}")["code"]);
        }
    }
}
