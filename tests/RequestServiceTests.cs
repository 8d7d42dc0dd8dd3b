/*
 * Exercises the global request service against the shared remote server fixture: connecting, the
 * message channel, logging in and out, and the RequestData overloads. Replies are written as JSON
 * files under the fixture's data folder, keyed by module and command, before the request that
 * reads them. The channel test drops a message file into the messages folder and waits for the
 * channel to publish it and delete the file. The tests share GlobalStates and the global services,
 * so each connects first, and the channel test removes its message and stops the channel's thread
 * at the end.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;
using Xunit;

namespace RalsaRio.Tests
{
    /// <summary>
    /// Joining the RemoteServer collection makes xUnit inject the one shared RemoteServerFixture
    /// and keeps these tests from running in parallel with the rest of that collection.
    /// </summary>
    [Collection("RemoteServer")]
    public class RequestServiceTests
    {
        private readonly RemoteServerFixture remote;

        public RequestServiceTests(RemoteServerFixture remote)
        {
            this.remote = remote;
        }

        /// <summary>
        /// Writes json as the reply for module/command and returns its path; for example
        /// Reply("Test", "Echo", …) writes replies/Test/Echo.json, creating the folder first
        /// because File.WriteAllText does not create folders.
        /// </summary>
        private string Reply(string module, string command, string json)
        {
            string file = remote.Server.DataFile("replies", module + "/" + command + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, json);
            return file;
        }

        [Fact]
        public void ConnectsAndTheChannelDeliversAWaitingMessage()
        {
            IRequestService service = GlobalServices.RequestService;
            Assert.True(service.ConnectServer());
            Assert.True(GlobalStates.IsConnectServer);
            Assert.NotEmpty(GlobalStates.SessionID);

            // The message file is named by its MsgID, and the test later expects the channel to
            // delete it once the message is delivered.
            string message = Path.Combine(remote.Server.DataPath, "messages", "9001.json");
            File.WriteAllText(message, "{\"MsgID\":9001,\"SenderID\":2,\"Sender\":\"admin\",\"SenderIP\":\"127.0.0.1\",\"SendTime\":\"2024-01-02T10:00:00\","
                + "\"MsgType\":1,\"Subject\":\"Welcome\",\"Content\":\"Hello\",\"targetUrl\":\"/user/index\",\"Category\":\"system\"}");
            var shown = new ManualResetEventSlim();
            // Subscribing before the channel starts means the ShowMsgTipForm event raised for the
            // new message cannot be missed.
            GlobalServices.EventService.SubscribeEvent("ShowMsgTipForm", args => shown.Set());
            RuntimeHelpers.RunClassConstructor(typeof(WebServerTests).TypeHandle); // the web server that the channel probes
            service.StartChannel();
            try
            {
                // Allows up to 15 seconds for the channel to fetch the message and raise the
                // event.
                Assert.True(shown.Wait(15000));
                Assert.Contains(GlobalStates.Messages, m => m.MsgID == 9001 && m.Subject == "Welcome" && m.TargetUrl == "/user/index");
                // Deletion may trail the event, so the loop polls up to 50 × 100 ms, about 5
                // seconds, before asserting the file is gone.
                for (int i = 0; i < 50 && File.Exists(message); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.False(File.Exists(message));
                Assert.True(GlobalStates.IsConnectServer);
            }
            finally
            {
                ((Thread)service.GetType().GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service)).Abort();
                // Removes only this test's message, so the shared list keeps no entry from this
                // test.
                GlobalStates.Messages.RemoveAll(m => m.MsgID == 9001);
            }
        }

        [Fact]
        public void LogsInAUserOfTheDataAndLogsOut()
        {
            IRequestService service = GlobalServices.RequestService;
            service.ConnectServer();

            // The password is sent as the MD5 of the plain text, and a reply whose msg is 1 is
            // what the test takes as acceptance.
            string accepted = service.LoginOn("{\"LoginName\":\"demo\",\"Password\":\"" + GlobalServices.CommonService.MD5EncryptStr("demo") + "\"}");
            Assert.Equal(1, (int)JObject.Parse(accepted)["msg"]);
            Assert.True(GlobalStates.IsActiveServerLogined);
            Assert.Equal("demo", GlobalStates.LoginName);
            Assert.Equal(1, GlobalStates.MemberID);

            // After Logout, the logged-in flag is false and the login name is back to the empty
            // string.
            service.Logout();
            Assert.False(GlobalStates.IsActiveServerLogined);
            Assert.Equal("", GlobalStates.LoginName);
        }

        [Fact]
        public void EachFormOfRequestDataRoundTripsEncryptedWithItsState()
        {
            IRequestService service = GlobalServices.RequestService;
            service.ConnectServer();
            // The Echo template puts the request's state and its first argument into the reply, so
            // each call below shows what was sent and with which state.
            Reply("Test", "Echo", "{\"state\":{state},\"got\":{arg0}}");

            // Four forms of RequestData are used: a numeric verb, PUT, POST, and named arguments
            // with approveRequired and PostType.Json; all four are answered by the same Echo
            // reply.
            JObject a = JObject.Parse(service.RequestData(WebService.Account, 1, "Test", "Echo", "{\"n\":1}"));
            JObject put = JObject.Parse(service.RequestData(WebService.Content, RequestHttpVerb.PUT, "Test", "Echo", "{\"n\":2}"));
            JObject post = JObject.Parse(service.RequestData(WebService.Content, RequestHttpVerb.POST, "Test", "Echo", "{\"n\":3}"));
            JObject b = JObject.Parse(service.RequestData(WebService.Content, approveRequired: true, controller: "Test", action: "Echo", postType: PostType.Json, args: "{\"n\":4}"));

            // Each entry pairs the echoed n with the state: the POST form is expected back with
            // state 0 and the other three with 1.
            Assert.Equal(new[] { "1:1", "2:1", "3:0", "4:1" }, new[] { a, put, post, b }.Select(j => j["got"]["n"] + ":" + j["state"]));
        }

        [Fact]
        public void RequestDataRoutesUserCommandsToTheAccountService()
        {
            IRequestService service = GlobalServices.RequestService;
            service.ConnectServer();
            string json = "{\"LoginName\":\"demo\",\"newPassword\":\"x\",\"agnPassword\":\"x\",\"authcode\":\"0000\"}";
            // This overload names no service, and its result matching the explicit
            // WebService.Account call with verb 0 shows that User commands go to the account
            // service.
            string routed = service.RequestData("User", "ResetPassword", json);
            Assert.NotNull(routed);
            Assert.Equal(service.RequestData(WebService.Account, 0, "User", "ResetPassword", json), routed);
        }
    }
}
