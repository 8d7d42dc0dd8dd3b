/*
 * ModulePages sends HTTP requests to the program's web server and returns replies as text or JSON.
 * Its static constructor first runs WebServerTests' static setup. QuizTests uses it to walk
 * through the quiz pages: listing, taking and scoring a quiz, rating the score, related cases and
 * malformed requests. Every test logs in as the demo user in its constructor and logs out in
 * Dispose, so the shared login state in GlobalStates is never carried into another test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using Xunit;

namespace RalsaRio.Tests
{
    /// <summary>
    /// Pages and data actions of the parts, asked over HTTP from the web server as the program starts
    /// it; the remote stand-in answers their requests (see RemoteServerFixture).
    /// </summary>
    public static class ModulePages
    {
        static ModulePages()
        {
            // Running WebServerTests' static constructor before any request is made here prepares
            // the setup done there; a constructor that has already run is not run again.
            RuntimeHelpers.RunClassConstructor(typeof(WebServerTests).TypeHandle);
        }

        /// <summary>Connects to the stand-in and posts the log-in form of its user demo; LogIn() leaves that user logged in.</summary>
        public static JObject LogIn(string password = "demo", int remember = 0)
        {
            // The client connects to the remote server before posting the form, so the login has a
            // server to reach.
            GlobalServices.RequestService.ConnectServer();
            // The form goes through JsonParameter, and isremember is sent as a string.
            return JObject.Parse(Get("/user/LoginPost", JsonParameter(new { LoginName = "demo", Password = password, isremember = remember.ToString() })));
        }

        /// <summary>The response of a GET, or of a POST of the form when it is given; redirects are not followed.</summary>
        public static HttpWebResponse Request(string path, string form = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(GlobalStates.WebServerUrl + path);
            // With no proxy, requests go straight to the local web server.
            request.Proxy = null;
            // Redirects come back unfollowed so that Get can report their Location.
            request.AllowAutoRedirect = false;
            // With a form, the request becomes a urlencoded POST, and its body must be written
            // before GetResponse is called.
            if (form != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(form);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                // Error statuses such as 404 or 500 still return their response so that tests can
                // read the body; a failure with no response rethrows.
                return (HttpWebResponse)e.Response;
            }
        }

        /// <summary>The body, or "redirect " and the address of a redirect.</summary>
        public static string Get(string path, string form = null)
        {
            using (HttpWebResponse response = Request(path, form))
            {
                // Only a 302 status counts as a redirect; any other status returns its body.
                return response.StatusCode == HttpStatusCode.Redirect ? "redirect " + response.Headers["Location"] : new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
        }

        /// <summary>The parameter json, which most data actions read their request from: a JSON text, or an object serialized.</summary>
        public static string JsonParameter(object json)
        {
            // A string is taken as JSON text, and anything else is serialized; for example, new {
            // page = 1 } gives json=%7B%22page%22%3A1%7D.
            return "json=" + Uri.EscapeDataString(json as string ?? JsonConvert.SerializeObject(json));
        }

        public static JObject Json(string path, object json = null)
        {
            // The parameter is sent in the query string as a GET, not as a form, and the reply
            // must be a JSON object.
            return JObject.Parse(Get(json == null ? path : path + "?" + JsonParameter(json)));
        }

        public static int Code(string reply)
        {
            // Reads the reply's code field as an int; a reply that is not JSON makes Parse throw.
            return (int)JObject.Parse(reply)["code"];
        }
    }

    [Collection("RemoteServer")]
    public class QuizTests : IDisposable
    {
        public QuizTests(RemoteServerFixture remote)
        {
            ModulePages.LogIn();
        }

        /// <summary>Other tests begin signed out.</summary>
        public void Dispose()
        {
            GlobalServices.RequestService.Logout();
        }

        [Fact]
        public void TheQuizListHasTwoQuizzesEachWithItsOwnApps()
        {
            Assert.Contains("<title>测验</title>", ModulePages.Get("/quiz/quiz_list"));

            JObject list = ModulePages.Json("/quiz/GetQuizList", new { pageindex = 1 });

            // The titles come in order, and each quiz has exactly one app of its own.
            Assert.Equal(new[] { "PowerPoint 基础测验", "Word 排版测验" }, list["query"].Select(q => (string)q["Title"]));
            Assert.Equal(new[] { "PowerPoint", "Word" }, list["query"].Select(q => (string)q["Apps"].Single()["FullName"]));
            // The apps are attached to each quiz row, not returned at the top level.
            Assert.Null(list["Apps"]);
        }

        [Fact]
        public void ATakenQuizScoresItsRightAnswersAndIsRatedThenWaitsItsIntervalForAnotherTry()
        {
            Assert.Contains("id=\"StartTest\" data-id=\"1 \"", ModulePages.Get("/quiz/quiz_test?QuizID=1"));
            JObject quests = ModulePages.Json("/quiz/GetQuizQuestAnswer", new { QuizID = 1 });
            // Each of the three questions comes with two answers.
            Assert.Equal(new[] { 2, 2, 2 }, quests["quest"].Select(q => q["answer"].Count()));

            // 111 and 132 are right (40 and 30), 122 is wrong.
            JObject result = ModulePages.Json("/quiz/SubmitQuizQuestAnswer", new { QuizID = 1, AnswerIDs = new[] { 111, 122, 132 } });
            // The two right answers score 40 plus 30, giving 70, and the wrong answer adds
            // nothing.
            Assert.Equal(70, (int)result["QuizScore"]);
            string info = ModulePages.Get("/quiz/quiz_info?QuizID=1&QuizCommID=" + result["QuizCommID"]);
            Assert.Contains("得分：70", info);
            Assert.Contains("不错：PowerPoint 的基本操作你已经掌握了。", info);
            Assert.Contains("我要评分", info);

            // Rating the score with 4 must reply code 1.
            Assert.Equal(1, (int)ModulePages.Json("/quiz/UpdateQuizUserScoreRate", new { ScoreID = result["ScoreID"], Rate = 4 })["code"]);
            Assert.Contains("我的评分：</p><div class=\"staring\"><span id=\"StaringLen\" style=\"width:72px\">", ModulePages.Get("/quiz/quiz_info?QuizID=1&QuizCommID=2"));
            string again = ModulePages.Get("/quiz/quiz_test?QuizID=1");
            // After a submission, the test page loses its start button and shows a waiting notice
            // in its place.
            Assert.DoesNotContain("id=\"StartTest\"", again);
            Assert.Contains("温馨提示：你在59分钟后才能重新测评", again);
        }

        [Fact]
        public void AQuizPageListsItsRelatedCasesAndTheRecommendedOnesWithTheirOwnTagsAndApps()
        {
            Assert.Equal(1, ModulePages.Json("/quiz/GetQuizRelatedCase", new { QuizID = 1, QuizCommID = 2 })["query"].Count());

            JObject recommended = ModulePages.Json("/quiz/GetQuizRecommendCase", new { QuizID = 1 });

            Assert.Equal(new[] { "排版" }, recommended["query"].Single(c => (int)c["CaseID"] == 2)["Tags"].Select(t => (string)t["TagName"]));
            Assert.Equal(new[] { "PowerPoint" }, recommended["query"].Single(c => (int)c["CaseID"] == 1)["Apps"].Select(a => (string)a["FullName"]));
        }

        [Fact]
        public void RequestsThatTheCodeChecksGetItsAnswers()
        {
            string unknown = ModulePages.Get("/quiz/quiz_test?QuizID=99");
            // An unknown QuizID still renders the page, with an empty heading and no start button.
            Assert.Contains("<h1></h1>", unknown);
            Assert.DoesNotContain("id=\"StartTest\"", unknown);

            // A json parameter that does not parse gives an empty body.
            Assert.Equal("", ModulePages.Get("/quiz/GetQuizList?json=not-json"));
            // quiz_info with no query redirects to the error page, with its path URL-encoded as
            // msg.
            Assert.Equal("redirect /error.html?msg=%2fquiz%2fquiz_info", ModulePages.Get("/quiz/quiz_info"));
        }
    }
}
