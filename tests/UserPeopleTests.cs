using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using Xunit;
using static RalsaRio.Tests.UserTests;

namespace RalsaRio.Tests
{
    /// <summary>Part 018's messages and people (UserController), logged in as the stand-in's user demo.</summary>
    [Collection("RemoteServer")]
    public class UserPeopleTests : System.IDisposable
    {
        public UserPeopleTests(RemoteServerFixture remote)
        {
            GlobalServices.RequestService.ConnectServer();
            LogIn();
        }

        public void Dispose()
        {
            Body("/user/logout");
        }

        private static JArray Query(string path, string json = "{}")
        {
            return (JArray)JObject.Parse(Body(path, json))["query"];
        }

        [Fact]
        public void TheMessageListShowsTheNewCountAndTheMessagesAreReadAndDeleted()
        {
            Assert.Contains("<span id=\"count\">2</span>", Body("/user/messagelist"));
            Assert.Equal(2, Query("/user/GetUserMessages", "{\"page\":1}").Count);
            Assert.Equal(1, (int)JObject.Parse(Body("/user/UpdateUserMessageRead", "{\"msgid\":2}"))["code"]);
            Assert.Equal(1, (int)JObject.Parse(Body("/user/DeleteUserAllMessage"))["code"]);
        }

        [Fact]
        public void TheFriendListLinksEachFriendToThePrivateMessageWindowAndFriendsAreManaged()
        {
            Assert.Contains("ralsario://showprivatemsgtalk/?userid=", Body("/user/FriendList"));
            Assert.Equal(new[] { "Lee" }, Query("/user/GetFriendList").Select(f => (string)f["NickName"]));
            Assert.Equal(2, Query("/user/GetMemberGroups").Count);
            Assert.Equal(1, (int)JObject.Parse(Body("/user/AddFriend", "{\"friendid\":3}"))["code"]);
            Assert.Equal(new[] { "Lee", "Wang" }, Query("/user/GetFriendList").Select(f => (string)f["NickName"]));
        }

        [Fact]
        public void APrivateMessageTalkShowsTheOtherUserAndSendsTheBodyWithoutTheWebServersAddress()
        {
            Assert.Contains("<h1>与 Lee 私信</h1>", Body("/user/privatemsgtalk?userid=2"));
            Assert.Equal(2, Query("/user/GetMemberPrivateMsgNoRead", "{\"userid\":2}").Count);

            Body("/user/InsertMemberPrivateMsg", "{\"touserid\":2,\"body\":\"<img src=\\\"" + GlobalStates.WebServerUrl + "/face/a.png\\\" />\"}");

            Assert.Equal("<img src=\"/face/a.png\" />", (string)Query("/user/GetMemberPrivateMsgList", "{\"userid\":2}")[0]["Body"]);
        }

        [Fact]
        public void FeedbackNeedsALoginAndTheStandInRefusesAnEmptyOne()
        {
            Assert.Equal("{\"code\":1,\"msg\":\"反馈发布成功！\"}", Body("/user/InsertNewFeedback", "{\"feedbacktext\":\"好用\"}"));
            Assert.Equal("{\"code\":0,\"msg\":\"反馈内容不能为空！\"}", Body("/user/InsertNewFeedback", "{\"feedbacktext\":\"\"}"));
            Body("/user/logout");
            using (HttpWebResponse response = Request("/user/Feedback"))
            {
                Assert.EndsWith("/user/login", response.Headers["Location"]);
            }
        }

        [Fact]
        public void InterestsAndSpecialitiesAreListedAddedAndDeleted()
        {
            Assert.Equal(2, Query("/user/GetMemberSpecs").Count);
            Assert.Equal(3, ((JArray)JObject.Parse(Body("/user/GetInterestSpecTags", "{}"))["interests"]).Count);
            Assert.Equal(1, (int)JObject.Parse(Body("/user/AddMemberInterest", "{\"name\":\"微课\"}"))["code"]);
            Assert.Equal(1, (int)JObject.Parse(Body("/user/DeleteMemberSpec", "{\"id\":1}"))["code"]);
        }
    }
}
