using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using RalsaRio.Shell;
using Xunit;
using static RalsaRio.Tests.ModulePages;

namespace RalsaRio.Tests
{
    [Collection("RemoteServer")]
    public class HelpTests : IDisposable
    {
        private readonly RemoteServerFixture remote;

        public HelpTests(RemoteServerFixture remote)
        {
            // The fixture gives access to the server's uploads folder, where the attachment is
            // checked.
            this.remote = remote;
            ModulePages.LogIn();
        }

        /// <summary>Other tests begin signed out.</summary>
        public void Dispose()
        {
            GlobalServices.RequestService.Logout();
        }

        private static string Form(params string[] fields)
        {
            // Takes the fields as name, value pairs and escapes each value with
            // Uri.EscapeDataString. For example, Form("a", "x y", "b", "") gives "a=x%20y&b=". A
            // trailing odd field is dropped by the division.
            return string.Join("&", Enumerable.Range(0, fields.Length / 2).Select(i => fields[2 * i] + "=" + Uri.EscapeDataString(fields[2 * i + 1])));
        }

        /// <summary>Posts one file as the field upfile of a multipart form.</summary>
        private static string Upload(string path, string name, byte[] data)
        {
            var request = (HttpWebRequest)WebRequest.Create(GlobalStates.WebServerUrl + path);
            // With no proxy the request goes straight to the local web server.
            request.Proxy = null;
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=XyZ";
            // The part carries no Content-Type of its own: just the disposition, a blank line,
            // then the raw bytes.
            byte[] head = Encoding.UTF8.GetBytes("--XyZ\r\nContent-Disposition: form-data; name=\"upfile\"; filename=\"" + name + "\"\r\n\r\n");
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--XyZ--\r\n");
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(head, 0, head.Length);
                stream.Write(data, 0, data.Length);
                stream.Write(tail, 0, tail.Length);
            }
            using (WebResponse response = request.GetResponse())
            {
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
        }

        [Fact]
        public void AQuestionIsAskedWithAnAttachmentWhichIsUploaded()
        {
            // The first step's form posts to the third step's action.
            Assert.Contains("<form method=\"post\" action=\"/help/question_p3\">", ModulePages.Get("/help/question_p1"));
            // The server time is matched only as HH:mm, since it changes.
            Assert.Matches("免费提问 <span id=\"free\">1</span> 次，已提问 <span id=\"askcount\">2</span> 次，现在是 <span id=\"servertime\">\\d\\d:\\d\\d</span>", ModulePages.Get("/help/question_p2"));

            // A new Guid makes the content unique, so the final byte comparison cannot match an
            // upload from an earlier run.
            byte[] data = Encoding.UTF8.GetBytes("picture " + Guid.NewGuid());
            string page = Upload("/help/upfile", "截图.png", data);
            // The JSON answer is wrapped in the layout. Cutting at <body> and then taking from the
            // first '{' to the last '}' isolates it.
            page = page.Substring(page.IndexOf("<body>")); // the answer in the layout's body
            JObject att = JObject.Parse(page.Substring(page.IndexOf('{'), page.LastIndexOf('}') - page.IndexOf('{') + 1));
            Assert.Equal(1, (int)att["code"]);
            string md5 = (string)att["msg"]["md5"];

            // The upload's msg object is passed back unchanged as atts.
            page = ModulePages.Get("/help/question_p3", Form("title", "PowerPoint 动画课件怎样加音乐", "questioncontent", "<p>请看截图</p>", "atts", att["msg"].ToString(), "contextImgs", ""));
            // On success the hidden paragraph is empty, unlike the refused case below.
            Assert.Contains("<div class=\"hide\"><p></p>", page);
            // The new question's id is read from the first question_page link in the page.
            string id = page.Split(new[] { "question_page?questionid=" }, StringSplitOptions.None)[1].Split('"')[0];

            page = ModulePages.Get("/help/question_page?questionid=" + id);
            Assert.Contains("<h1>PowerPoint 动画课件怎样加音乐</h1>", page);
            // The file name in the link is encoded with HttpUtility.UrlEncode.
            Assert.Contains("?type=ques&path=" + md5 + ".png&filename=" + System.Web.HttpUtility.UrlEncode("截图.png"), page);
            string uploaded = Path.Combine(remote.Server.DataPath, "uploads", "ques", md5 + ".png");
            // The upload to the server runs in the background, so this polls up to 10 s for it.
            for (int i = 0; i < 100 && !File.Exists(uploaded); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(data, File.ReadAllBytes(uploaded));
        }

        [Fact]
        public void AnEmptyQuestionIsRefusedWithTheServersMessage()
        {
            string page = ModulePages.Get("/help/question_p3", Form("title", "", "questioncontent", "<p>x</p>", "atts", "", "contextImgs", ""));
            // Even a refused question shows the hidden paragraph with text, followed by the
            // server's refusal message.
            Assert.Contains("<div class=\"hide\"><p>问题已提交。</p>", page);
            Assert.Contains("<p>问题的标题和内容不能为空！</p>", page);
        }

        [Fact]
        public void CategoriesAndTheCasesRelatedToATitle()
        {
            // Only the two categories under parent 1, in this order.
            Assert.Equal(new[] { "PowerPoint", "Word" }, ModulePages.Json("/help/SelectQuestionCategory", new { parentid = 1 })["query"].Select(c => (string)c["CateName"]));

            JObject related = JObject.Parse(ModulePages.Get("/help/GetHelpRelatedCase?title=" + Uri.EscapeDataString("PowerPoint 动画怎么做")));
            // TagID is expected as "11 ", trailing space included.
            Assert.Equal("11 ", (string)related["TagID"]);
            JToken found = related["query"].Single();
            Assert.Equal(1, (int)found["CaseID"]);
            Assert.Equal(new[] { 11, 12 }, found["Tags"].Select(t => (int)t["TagID"]));
            Assert.Equal(new[] { 1 }, found["Apps"].Select(a => (int)a["AppID"]));
            // Tags and apps come nested in the found case, with no top-level Tags list.
            Assert.Null(related["Tags"]);
        }

        [Fact]
        public void AQuestionPageShowsItsTwoAnswersAndTheAskerAddsToIt()
        {
            string page = ModulePages.Get("/help/question_page?questionid=1");
            Assert.Contains("<h1>PowerPoint 动画怎样一个接一个播放？</h1>", page);
            // The name is expected encoded the same way WebUtility.HtmlEncode encodes it.
            Assert.Contains("<strong>" + WebUtility.HtmlEncode("李老师") + "</strong>", page);
            Assert.Contains("<div class=\"questiontext\">也可以给后两个动画各设一个延迟。</div>", page);
            Assert.Contains("</span></p><div class=\"questiontext\">动画窗格在哪里打开？</div></dd>", page);
            Assert.Contains("?type=ques&path=9e107d9d372bb6826bd81d3542a419d6.pptx", page);
            Assert.Contains("<h4>李老师 于：", page);
            Assert.Contains("问题补充</a>", page);

            string reply = Form("type", "0", "questionid", "1", "parentid", "1", "qmemberid", "1", "amemberid", "1", "questioncontent", "<p>补充：用的是 2010 版。</p>", "atts", "", "contextImgs", "");
            // Get reports a redirect as "redirect " followed by its target.
            Assert.Equal("redirect /help/question_page?questionid=1", ModulePages.Get("/help/ReplayQuestion", reply));
            Assert.Contains("<dl><dd><p class=\"posttime\">", ModulePages.Get("/help/question_page?questionid=1"));
            // The page is fetched again so that the added dl appears in a fresh render.
            Assert.Contains("<div class=\"questiontext\"><p>补充：用的是 2010 版。</p></div>", ModulePages.Get("/help/question_page?questionid=1"));

            // Refused: the action writes the message itself, without the layout.
            Assert.Equal("发送数据失败，请稍后重试！", ModulePages.Get("/help/ReplayQuestion", Form("type", "0", "questionid", "1", "parentid", "1", "questioncontent", " ", "atts", "", "contextImgs", "")).Trim());
        }

        [Fact]
        public void AQuestionIsTakenFromTheMissionsAnsweredAndMarked()
        {
            // Question 2 must be among the open missions before it is taken.
            Assert.Contains(2, ModulePages.Json("/help/GetMyQuestionMission", new { })["query"].Select(q => (int)q["QuestionID"]));
            Assert.Contains("[我来解答]", ModulePages.Get("/help/question_page?questionid=2"));

            // After taking the question, its page shows Demo as the answerer, and the take link is
            // gone.
            Assert.Equal(1, Code(ModulePages.Get("/help/SelectedQuestion?" + ModulePages.JsonParameter(new { questionid = 2, parentid = 5, qmemberid = 2, amemberid = 1, SolveTime = 10 }))));
            string page = ModulePages.Get("/help/question_page?questionid=2");
            Assert.Contains("<h4>Demo 于：", page);
            Assert.DoesNotContain("[我来解答]", page);

            Assert.StartsWith("redirect", ModulePages.Get("/help/ReplayQuestion", Form("type", "1", "questionid", "2", "parentid", "5", "qmemberid", "2", "amemberid", "1", "questioncontent", "在第二节插入分节符，页码从 1 开始。", "atts", "", "contextImgs", "")));
            // The largest QBodyID among the answer bodies is taken as the reply just posted.
            int answer = ModulePages.Json("/help/GetQuestionBodyForChat", new { questionid = 2, answerid = 5 })["abodys"].Max(b => (int)b["QBodyID"]);
            Assert.Contains("标记答案</a>", ModulePages.Get("/help/question_page?questionid=2"));
            // parentid is that body's id, so the mark lands on the new reply.
            Assert.Equal(1, Code(ModulePages.Get("/help/MarkProvideAnswer?" + ModulePages.JsonParameter(new { questionid = 2, parentid = answer, qmemberid = 2, amemberid = 1, questioncontent = "已按此法解决" }))));
            Assert.Contains("<div class=\"markanswer clearfloat\"><span></span><p>已按此法解决</p></div>", ModulePages.Get("/help/question_page?questionid=2"));
        }

        [Fact]
        public void TheAskerRatesAMarkedAnswer()
        {
            // The data-json holds exactly the ids the rating call below sends.
            Assert.Contains("<div class=\"makesolved\" data-json=\"{'questionid':3,'qbodyid':7,'qmemberid':1,'amemberid':2}\">", ModulePages.Get("/help/question_page?questionid=3"));
            // somesays holds angle brackets to check that the page escapes them.
            Assert.Equal(1, Code(ModulePages.Get("/help/UpdateQuestionResolved?" + ModulePages.JsonParameter(new { questionid = 3, qbodyid = 7, amemberid = 2, solved = 2, satisfaction = 5, answerspeed = 4, behavelevel = 3, somesays = "<很好>" }))));
            string page = ModulePages.Get("/help/question_page?questionid=3");
            Assert.Contains("<p class=\"solved\">完全解决</p>", page);
            // The widths follow 13px per star: satisfaction 5 → 65px, speed 4 → 52px, attitude 3 →
            // 39px.
            Assert.Contains("style=\"width:65px\"></span></span></p><p>回答速度 <span class=\"stars\"><span style=\"width:52px\"></span></span></p><p>回答态度 <span class=\"stars\"><span style=\"width:39px\">", page);
            Assert.Contains("<p class=\"somesays\">" + WebUtility.HtmlEncode("<很好>") + "</p>", page);
            // Once rated, the rating form is no longer offered.
            Assert.DoesNotContain("makesolved", page);
        }

        [Fact]
        public void MyQuestionPagesNeedTheSignIn()
        {
            // Each of these pages renders an empty list whose id is the page's own name.
            foreach (string page in new[] { "qs_ongoing", "qs_willclose", "qs_center", "qs_resolved" })
            {
                Assert.Contains("<ul id=\"" + page + "\"></ul>", ModulePages.Get("/help/" + page));
            }
            // Every returned question must be unresolved. An empty list passes too.
            Assert.All(ModulePages.Json("/help/GetMyQuestion", new { isResolved = 0 })["query"], q => Assert.Equal(0, (int)q["isResolved"]));

            GlobalServices.RequestService.Logout();
            // Signed out, qs_ongoing sends to the login page. qs_resolved and question pages send
            // to notpermission instead.
            Assert.Equal("redirect /user/login", ModulePages.Get("/help/qs_ongoing"));
            Assert.StartsWith("redirect /user/notpermission?msg=", ModulePages.Get("/help/qs_resolved"));
            Assert.StartsWith("redirect /user/notpermission?msg=", ModulePages.Get("/help/question_page?questionid=1"));
        }

        [Fact]
        public void TheChatWindowShowsTheAnswersTalkAndWhatIsNew()
        {
            Assert.Contains("action=\"/help/ReplayQuestion\"", ModulePages.Get("/help/questions_im?type=2&questionid=1&answerid=2&qmemberid=1&amemberid=2"));
            JObject chat = ModulePages.Json("/help/GetQuestionBodyForChat", new { questionid = 1, answerid = 2 });
            Assert.Equal(1, (int)chat["qbodys"][0]["QBodyID"]);
            Assert.Equal("动画.pptx", (string)chat["qbodys"][0]["atts"].Single()["Filename"]);
            // Only the first two answer bodies are pinned. Posts from other tests may follow them.
            Assert.Equal(new[] { 2, 4 }, chat["abodys"].Take(2).Select(b => (int)b["QBodyID"]));
            // Attachments come per body, not as a top-level list.
            Assert.Null(chat["atts"]);
            // The highest body id so far, used below to ask only for what is newer.
            int last = chat["abodys"].Max(b => (int)b["QBodyID"]);

            // The chat page's form posts with the window's query.
            Assert.StartsWith("redirect", ModulePages.Get("/help/ReplayQuestion?type=2&questionid=1&answerid=2&qmemberid=1&amemberid=2", Form("questioncontent", "找到了，谢谢", "atts", "", "contextImgs", "")));
            // Exactly one body is newer than last: the one just posted.
            Assert.Equal("找到了，谢谢", (string)ModulePages.Json("/help/GetNewAnswerBodyForChat", new { questionid = 1, answerid = 2, lastid = last })["abodys"].Single()["QuestionText"]);
        }

        private static int[] TopicIds(string action, object json)
        {
            // Reads topicid from each row of the action's query list.
            return ModulePages.Json("/exchange/" + action, json)["query"].Select(t => (int)t["topicid"]).ToArray();
        }

        [Fact]
        public void TheExchangeListsShowTheTopics()
        {
            Assert.Contains("<ul id=\"exchangelist\"></ul>", ModulePages.Get("/exchange/exchangelist"));
            Assert.Contains("action=\"/exchange/GetSearchExchangeTopicList\"", ModulePages.Get("/exchange/searchexchangelist"));
            Assert.Contains(1, TopicIds("GetAllExchangeTopicList", new { pageindex = 1 }));
            Assert.Contains(2, TopicIds("GetMyExchangeTopicList", new { pageindex = 1 }));
            Assert.Contains(1, TopicIds("GetJoinExchangeTopicList", new { pageindex = 1 }));
            // The keyword matches only topic 2.
            Assert.Equal(new[] { 2 }, TopicIds("GetSearchExchangeTopicList", new { keyword = "表头" }));
        }

        [Fact]
        public void ATopicIsAskedAnsweredTalkedAboutAndClosed()
        {
            Assert.Contains("action=\"/exchange/InsertExchangeTopic\"", ModulePages.Get("/exchange/addexchange"));
            // The image src carries the web server's full address. The stored body keeps only the
            // path.
            string image = "<img src=\"" + GlobalStates.WebServerUrl + "/face/1.gif\">";
            int topic = (int)ModulePages.Json("/exchange/InsertExchangeTopic", new { title = "<b>新</b>问题", body = image, categoryid = 1, ispublic = 1 })["topicid"];
            string page = ModulePages.Get("/exchange/exchangedetail?topicid=" + topic);
            // Tags in the title are HTML-escaped in the heading.
            Assert.Contains("<h1>&lt;b&gt;新&lt;/b&gt;问题</h1>", page);
            // The body appears inside JSON on the page, so its quotes are backslash-escaped.
            Assert.Contains("\"body\":\"<img src=\\\"/face/1.gif\\\">\"", page);

            int answer = (int)ModulePages.Json("/exchange/InsertReplyExchangeTopic", new { topicid = topic, title = "", body = "答" })["postid"];
            // A talk post under the answer, aimed at user 1.
            Assert.Equal(1, Code(ModulePages.Get("/exchange/InsertReplyExchangePosts?" + ModulePages.JsonParameter(new { topicid = topic, parentid = answer, title = "", body = "追问", atuserid = 1 }))));
            page = ModulePages.Get("/exchange/exchangetalk?topicid=" + topic + "&parentid=" + answer + "&atuserid=1");
            // The talk page keeps the atuserid it was opened with.
            Assert.Contains("data-atuserid=\"1\"", page);
            Assert.Contains("\"body\":\"追问\"", page);
            Assert.Equal(1, Code(ModulePages.Get("/exchange/ChangeExchangeCategory?" + ModulePages.JsonParameter(new { topicid = topic, categoryid = 2 }))));

            // State -1 is set on the answer post, not on the topic.
            Assert.Equal(1, Code(ModulePages.Get("/exchange/UpdateExchangePostState?" + ModulePages.JsonParameter(new { postid = answer, state = -1 }))));
            Assert.Equal(1, Code(ModulePages.Get("/exchange/CloseExchangeTopic?" + ModulePages.JsonParameter(new { topicid = topic }))));
            // CloseExchangeTopic sends state 3, and a closed topic takes no answer; UpdateExchangeTopicState sends -1, deleted.
            Assert.Equal(0, Code(ModulePages.Get("/exchange/InsertReplyExchangeTopic?" + ModulePages.JsonParameter(new { topicid = topic, title = "", body = "晚了" }))));
            Assert.Equal(1, Code(ModulePages.Get("/exchange/UpdateExchangeTopicState?" + ModulePages.JsonParameter(new { topicid = topic }))));
            // A deleted topic no longer appears in the user's own list.
            Assert.DoesNotContain(topic, TopicIds("GetMyExchangeTopicList", new { pageindex = 1 }));
        }

        [Fact]
        public void TheAskerSelectsAnAnswerAndItsRewardIsRefusedUnpaid()
        {
            Assert.Equal(1, Code(ModulePages.Get("/exchange/SelectedAnswer?" + ModulePages.JsonParameter(new { topicid = 2, postid = 3 }))));

            // The balance is read before and after, so a refused reward must leave it unchanged.
            int points = (int)JObject.Parse(ModulePages.Get("/exchange/GetPrivateSEMoney"))["msg"];
            Assert.Equal("{\"code\":0,\"msg\":\"U币不足，打赏没有完成\"}", ModulePages.Get("/exchange/RewardSEMoney?" + ModulePages.JsonParameter(new { postid = 3, money = 10 })));
            Assert.Equal(points, (int)JObject.Parse(ModulePages.Get("/exchange/GetPrivateSEMoney"))["msg"]);
        }

        [Fact]
        public void AFavouriteTopicsStateComesBackAsSavedAndItIsListed()
        {
            Assert.Contains("<ul id=\"exchangefavlist\"></ul>", ModulePages.Get("/exchange/exchangefavlist"));
            // Signed in, the state is code 1; msg goes from 0 to 1 once the topic is added.
            Assert.Equal("{\"code\":1,\"msg\":0}", ModulePages.Get("/exchange/GetFavState?topicid=2"));
            Assert.Equal(1, Code(ModulePages.Get("/exchange/AddFavList?topicid=2")));
            Assert.Equal("{\"code\":1,\"msg\":1}", ModulePages.Get("/exchange/GetFavState?topicid=2"));
            Assert.Equal(new[] { 2 }, TopicIds("GetExchangeFavList", new { pageindex = 1 }));

            GlobalServices.RequestService.Logout();
            // Signed out, adding asks to log in, the state falls back to code 0, and the favourite
            // list is empty.
            Assert.Equal("{\"code\":3,\"msg\":\"请先登录\"}", ModulePages.Get("/exchange/AddFavList?topicid=2"));
            Assert.Equal("{\"code\":0,\"msg\":0}", ModulePages.Get("/exchange/GetFavState?topicid=2"));
            Assert.Equal("", ModulePages.Get("/exchange/GetExchangeFavList?json={}"));
        }
    }

    /// <summary>The Shell's exchange talk and chat windows.</summary>
    [Collection("RemoteServer")]
    public class ExchangeWindowTests : IDisposable
    {
        /// <summary>
        /// One Shell form is shared by all tests through its static instance.
        /// </summary>
        private readonly ShellFixture shell = ShellFixture.Instance;

        public ExchangeWindowTests(RemoteServerFixture remote)
        {
            ModulePages.LogIn();
        }

        public void Dispose()
        {
            GlobalServices.RequestService.Logout();
        }

        private void Navigate(object browser, string url)
        {
            shell.Run(() => typeof(ShellForm).GetMethod("webBrowser_Navigating", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(shell.Form, new object[] { browser, new WebBrowserNavigatingEventArgs(new Uri(url), "") }));
        }

        [Fact]
        public void TheTalkWindowOpensOncePerAnswerAndReportsTheUserOfflineWhenClosed()
        {
            Navigate(shell.Field("wbMain"), "ralsario://showexchangetalk?topicid=1&parentid=1&atuserid=2");
            // The same topic and parent, this time without atuserid, must reuse the open window
            // and keep AtUserID 2.
            Navigate(shell.Field("wbMain"), "ralsario://showexchangetalk?topicid=1&parentid=1");
            frmExchange window = shell.Form.ExchangeForms.Single();
            Assert.Equal(new[] { 1, 1, 2 }, new[] { window.TopicID, window.ParentID, window.AtUserID });

            // What the window's page asks: the talk (the user is online in it from then on) and what is new.
            Assert.Contains("<h1>PowerPoint 里的背景音乐怎样循环播放？</h1>", ModulePages.Get("/exchange/exchangetalk?topicid=1&parentid=1&atuserid=2"));
            // lastid 0 asks for every post since the start.
            JObject news = ModulePages.Json("/exchange/GetNewExchangePostForTalk", new { topicid = 1, parentid = 1, lastid = 0 });
            Assert.Contains(2, news["posts"].Select(p => (int)p["postid"]));
            // Member 1 is online once the talk page has been fetched.
            Assert.Equal(new[] { 1 }, news["online"].Select(m => (int)m));

            // Closed on the shell's thread. Run takes a function, hence the null.
            shell.Run(() => { window.Close(); return null; });
            Assert.Empty(shell.Form.ExchangeForms);
            // Closing the window must take member 1 off the online list.
            Assert.Empty(ModulePages.Json("/exchange/GetNewExchangePostForTalk", new { topicid = 1, parentid = 1, lastid = 0 })["online"]);
        }

        [Fact]
        public void TheChatWindowOpensOncePerAnswerAndLeavesTheListWhenClosed()
        {
            Navigate(shell.Field("wbMain"), "ralsario://chat?type=2&questionid=1&answerid=2&qmemberid=1&amemberid=2");
            // The same chat link twice must still give a single window.
            Navigate(shell.Field("wbMain"), "ralsario://chat?type=2&questionid=1&answerid=2&qmemberid=1&amemberid=2");
            frmChat window = shell.Form.ChatForms.Single();
            // Type, question, answer, asker and answerer ids all come from the link's query.
            Assert.Equal(new[] { 2, 1, 2, 1, 2 }, new[] { window.Type, window.QuestionID, window.AnswerID, window.QMemberID, window.AMemberID });

            shell.Run(() => { window.Close(); return null; });
            Assert.Empty(shell.Form.ChatForms);
        }
    }
}
