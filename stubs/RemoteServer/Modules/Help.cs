// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static RemoteServer.Tables;

namespace RemoteServer.Modules
{
    /// <summary>
    /// The questions and answers and the exchange topics of the content service. Its tables are read
    /// once from replies/Help: the questions with their bodies, attachments, ratings and categories
    /// (GetOneQuetionDetail.json), the tags and apps a title is analysed into (AnalyseQuestion.json),
    /// the cases they lead to (GetHelpRelatedCase.json), the topics (GetAllExchangeTopicList.json
    /// "query") and their posts (GetOneExchangeTopicPost.json "posts"), and the questions each member
    /// may ask (InitProcess3.json "free"). What is posted or changed is
    /// kept in memory. The members' U币 are their files' SEMoney; spending them is refused as unpaid
    /// unless a test permits it (RewardSEMoney by its .denied.json).
    /// </summary>
    public static class Help
    {
        private static readonly object sync = new object();
        private static JObject analysis, cases;
        private static JArray questions, bodys, atts, quesext, categories, topics, posts;
        private static int allowance;
        private static readonly HashSet<string> online = new HashSet<string>();

        /// <summary>The request, args[0] as JSON (or none); the tables are read on the first one.</summary>
        private static JObject Request(Server server, string[] args)
        {
            return Tables.Request(server, "Help", args, questions != null, file =>
            {
                JObject questionFile = file("GetOneQuetionDetail");
                bodys = (JArray)questionFile["bodys"];
                atts = (JArray)questionFile["atts"];
                quesext = (JArray)questionFile["quesext"];
                categories = (JArray)questionFile["cate"];
                analysis = file("AnalyseQuestion");
                cases = file("GetHelpRelatedCase");
                topics = (JArray)file("GetAllExchangeTopicList")["query"];
                posts = (JArray)file("GetOneExchangeTopicPost")["posts"];
                allowance = (int)file("InitProcess3")["free"];
                questions = (JArray)questionFile["question"];
            });
        }

        private static int Me(Session session)
        {
            return session?.User == null ? 0 : (int)session.User["MemberID"];
        }

        private static string Json(JObject reply)
        {
            return reply.ToString(Formatting.None);
        }

        #region 问题

        /// <summary>A new body of a question from the signed-in user, with the attachments of "atts" (upfile's answers joined by "|").</summary>
        private static JObject NewBody(Session session, int questionId, int parentId, int type, JObject request)
        {
            JObject body = new JObject
            {
                ["QBodyID"] = NextId(bodys, "QBodyID"),
                ["QuestionID"] = questionId,
                ["ParentID"] = parentId,
                ["MemberID"] = Me(session),
                ["Nickname"] = session.User["NickName"],
                ["QuestionText"] = request["questioncontent"],
                ["PostTime"] = DateTime.Now.ToString("s"),
                ["QBodyType"] = type
            };
            bodys.Add(body);
            foreach (string att in ((string)request["atts"] ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                JObject file = JObject.Parse(att);
                atts.Add(new JObject { ["QBodyID"] = body["QBodyID"], ["CRCCode"] = file["md5"], ["Filename"] = file["filename"] });
            }
            return body;
        }

        private static JArray AttsOf(IEnumerable<JToken> ofBodys)
        {
            HashSet<int> ids = new HashSet<int>(ofBodys.Select(b => (int)b["QBodyID"]));
            return new JArray(atts.Where(a => ids.Contains((int)a["QBodyID"])));
        }

        /// <summary>A level-3 category with its parents, as the question page reads it; their fields are null for none.</summary>
        private static JObject Cate(JToken cateId)
        {
            JObject c3 = Find(categories, "CateID", cateId);
            JObject c2 = c3 == null ? null : Find(categories, "CateID", c3["ParentID"]);
            JObject c1 = c2 == null ? null : Find(categories, "CateID", c2["ParentID"]);
            return new JObject
            {
                ["C1ID"] = c1?["CateID"], ["C1Name"] = c1?["CateName"],
                ["C2ID"] = c2?["CateID"], ["C2Name"] = c2?["CateName"],
                ["C3ID"] = c3?["CateID"], ["C3Name"] = c3?["CateName"]
            };
        }

        private static int Asked(Session session)
        {
            return questions.Count(q => (int)q["MemberID"] == Me(session));
        }

        /// <summary>The signed-in user's questions left ("free") and asked ("askcount").</summary>
        public static string InitProcess3(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                Request(server, args);
                return Json(new JObject { ["free"] = Math.Max(0, allowance - Asked(session)), ["askcount"] = Asked(session) });
            }
        }

        /// <summary>title, questioncontent, atts, cateid: a new question, while the user has some left; msg is [its first body, the question].</summary>
        public static string InsertNewQuestion(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                if (session?.User == null)
                {
                    return Answer(3, "请先登录");
                }
                if (string.IsNullOrWhiteSpace((string)request["title"]) || string.IsNullOrWhiteSpace((string)request["questioncontent"]))
                {
                    return Answer(0, "问题的标题和内容不能为空！");
                }
                if (Asked(session) >= allowance)
                {
                    return Answer(4, "提问次数不足");
                }
                int questionId = NextId(questions, "QuestionID");
                questions.Add(new JObject
                {
                    ["QuestionID"] = questionId,
                    ["MemberID"] = Me(session),
                    ["MemberName"] = session.User["NickName"],
                    ["Question"] = request["title"],
                    ["CateID"] = request["cateid"],
                    ["isResolved"] = 0,
                    ["PostTime"] = DateTime.Now.ToString("s"),
                    ["AnsweringUser"] = null,
                    ["AnsweringTime"] = null,
                    ["SolveTime"] = null,
                    ["SolveID"] = null,
                    ["SolveUser"] = null
                });
                JObject body = NewBody(session, questionId, 0, 0, request);
                return Answer(1, new JArray(body["QBodyID"], questionId));
            }
        }

        /// <summary>args[0] the question's id: the question, its category, bodies, attachments and rating.</summary>
        public static string GetOneQuetionDetail(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                Request(server, args);
                JObject question = Find(questions, "QuestionID", args[0]);
                JArray questionBodys = new JArray(bodys.Where(b => question != null && (int)b["QuestionID"] == (int)question["QuestionID"]));
                return Json(new JObject
                {
                    ["question"] = question == null ? new JArray() : new JArray(question),
                    ["cate"] = Cate(question?["CateID"]),
                    ["bodys"] = questionBodys,
                    ["atts"] = AttsOf(questionBodys),
                    ["quesext"] = new JArray(quesext.Where(q => question != null && (int)q["QuestionID"] == (int)question["QuestionID"]))
                });
            }
        }

        /// <summary>
        /// questionid, parentid (the chat window's answerid), questioncontent, atts: a body under another of
        /// an open question (a supplement, an answer or a talk on an answer).
        /// </summary>
        public static string ReplyQuestion(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject question = Find(questions, "QuestionID", request["questionid"]);
                JObject parent = Find(bodys, "QBodyID", request["parentid"] ?? request["answerid"]);
                if (session?.User == null)
                {
                    return Answer(3, "请先登录");
                }
                if (question == null || parent == null || (int)parent["QuestionID"] != (int)question["QuestionID"] || (int)question["isResolved"] >= 4)
                {
                    return Answer(0, "问题不存在或已关闭");
                }
                if (string.IsNullOrWhiteSpace((string)request["questioncontent"]))
                {
                    return Answer(0, "内容不能为空");
                }
                return Answer(1, NewBody(session, (int)question["QuestionID"], (int)parent["QBodyID"], 1, request)["QBodyID"]);
            }
        }

        /// <summary>questionid, SolveTime (minutes): the signed-in user takes a question that nobody else has.</summary>
        public static string SelectedQuestion(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject question = Find(questions, "QuestionID", request["questionid"]);
                if (question == null || session?.User == null || (int)question["MemberID"] == Me(session))
                {
                    return Answer(0, "不能解答这个问题");
                }
                if (question["SolveID"].Type != JTokenType.Null && (int)question["SolveID"] != Me(session))
                {
                    return Answer(0, "问题已经被" + question["SolveUser"] + "接手");
                }
                question["SolveID"] = Me(session);
                question["SolveUser"] = question["AnsweringUser"] = session.User["NickName"];
                question["SolveTime"] = request["SolveTime"] ?? 5;
                question["AnsweringTime"] = DateTime.Now.ToString("s");
                question["isResolved"] = Math.Max((int)question["isResolved"], 1);
                return Answer(1, "接手成功");
            }
        }

        /// <summary>questionid, parentid (the answer), questioncontent: the answer's author marks it as the answer.</summary>
        public static string MarkProvideAnswer(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject question = Find(questions, "QuestionID", request["questionid"]);
                JObject answer = Find(bodys, "QBodyID", request["parentid"]);
                if (question == null || answer == null || (int)answer["QuestionID"] != (int)question["QuestionID"] || (int)answer["MemberID"] != Me(session) || (int)question["isResolved"] >= 3)
                {
                    return Answer(0, "不能标记这个答案");
                }
                request["questioncontent"] = (string)request["questioncontent"] ?? "";
                NewBody(session, (int)question["QuestionID"], (int)answer["QBodyID"], 2, request);
                question["isResolved"] = 3;
                quesext.Add(new JObject { ["QuestionID"] = question["QuestionID"], ["AMemberID"] = Me(session), ["QBodyID"] = answer["QBodyID"] });
                return Answer(1, "标记成功");
            }
        }

        /// <summary>questionid, solved, satisfaction, answerspeed, behavelevel, somesays: the asker rates the marked answer.</summary>
        public static string UpdateQuestionResolved(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject question = Find(questions, "QuestionID", request["questionid"]);
                JObject rating = Find(quesext, "QuestionID", request["questionid"]);
                if (question == null || rating == null || (int)question["MemberID"] != Me(session))
                {
                    return Answer(0, "没有可以评价的答案");
                }
                rating["Solved"] = (int)request["solved"];
                rating["Satisfaction"] = (int)request["satisfaction"];
                rating["AnswerSpeed"] = (int)request["answerspeed"];
                rating["BehaveLevel"] = (int)request["behavelevel"];
                rating["SomeSays"] = request["somesays"];
                question["isResolved"] = 4;
                return Answer(1, "评价成功");
            }
        }

        /// <summary>{"parentid"}: the categories under it (0: the first level); {"questionid","cateid"}: sets the question's category.</summary>
        public static string SelectQuestionCategory(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                if (request["questionid"] != null)
                {
                    JObject question = Find(questions, "QuestionID", request["questionid"]);
                    if (question == null)
                    {
                        return Answer(0, "没有这个问题");
                    }
                    question["CateID"] = request["cateid"];
                    return Answer(1, "分类已设置");
                }
                int parent = (int?)request["parentid"] ?? 0;
                return Json(new JObject { ["query"] = new JArray(categories.Where(c => (int)c["ParentID"] == parent)) });
            }
        }

        /// <summary>args[0] a title: the tags and apps named in it.</summary>
        public static string AnalyseQuestion(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                Request(server, args);
                string title = args[0] ?? "";
                return Json(new JObject
                {
                    ["tags"] = new JArray(analysis["tags"].Where(t => title.IndexOf((string)t["TagName"], StringComparison.OrdinalIgnoreCase) >= 0)),
                    ["apps"] = new JArray(analysis["apps"].Where(a => title.IndexOf((string)a["AppName"], StringComparison.OrdinalIgnoreCase) >= 0))
                });
            }
        }

        /// <summary>{"TagID","AppID"} (ids joined by spaces): the cases with one of them, with their tags and apps.</summary>
        public static string GetHelpRelatedCase(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                Func<string, string[]> ids = key => ((string)request[key] ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                HashSet<int> found = new HashSet<int>(cases["Tags"].Where(t => ids("TagID").Contains((string)t["TagID"]))
                    .Concat(cases["Apps"].Where(a => ids("AppID").Contains((string)a["AppID"]))).Select(r => (int)r["CaseID"]));
                Func<string, JArray> ofFound = key => new JArray(cases[key].Where(r => found.Contains((int)r["CaseID"])));
                return Json(new JObject { ["query"] = ofFound("query"), ["Tags"] = ofFound("Tags"), ["Apps"] = ofFound("Apps") });
            }
        }

        private static string Questions(Func<JToken, bool> filter)
        {
            return Json(new JObject { ["query"] = new JArray(questions.Where(filter).OrderByDescending(q => (int)q["QuestionID"])) });
        }

        /// <summary>{"isResolved"} (optional): the questions the signed-in user asked or took.</summary>
        public static string GetMyQuestion(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                int? state = (int?)Request(server, args)["isResolved"];
                int me = Me(session);
                return Questions(q => me != 0 && ((int)q["MemberID"] == me || (int?)q["SolveID"] == me) && (state == null || (int)q["isResolved"] == state));
            }
        }

        /// <summary>The open questions of others that nobody has taken yet.</summary>
        public static string GetMyQuestionMission(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                Request(server, args);
                int me = Me(session);
                return Questions(q => me != 0 && (int)q["MemberID"] != me && q["SolveID"].Type == JTokenType.Null && (int)q["isResolved"] < 3);
            }
        }

        /// <summary>The bodies under an answer with a greater id than lastid (the answer itself with none).</summary>
        private static JArray AnswerBodys(JObject request)
        {
            int answer = (int?)request["answerid"] ?? 0, last = (int?)request["lastid"] ?? 0;
            return new JArray(bodys.Where(b => ((int)b["ParentID"] == answer || ((int)b["QBodyID"] == answer && last == 0)) && (int)b["QBodyID"] > last));
        }

        /// <summary>{"questionid","answerid"}: the question's bodies from its asker and the answer's talk, with their attachments.</summary>
        public static string GetQuestionBodyForChat(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject question = Find(questions, "QuestionID", request["questionid"]);
                if (question == null)
                {
                    return Answer(0, "问题不存在");
                }
                JObject root = bodys.OfType<JObject>().First(b => (int)b["QuestionID"] == (int)question["QuestionID"] && (int)b["ParentID"] == 0);
                JArray qbodys = new JArray(bodys.Where(b => b == root || ((int)b["ParentID"] == (int)root["QBodyID"] && (int)b["MemberID"] == (int)question["MemberID"])));
                JArray abodys = AnswerBodys(request);
                return Json(new JObject { ["question"] = question, ["qbodys"] = qbodys, ["abodys"] = abodys, ["atts"] = AttsOf(qbodys.Concat(abodys)) });
            }
        }

        /// <summary>{"answerid","lastid"}: the answer's talk after lastid.</summary>
        public static string GetNewAnswerBodyForChat(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JArray abodys = AnswerBodys(Request(server, args));
                return Json(new JObject { ["abodys"] = abodys, ["atts"] = AttsOf(abodys) });
            }
        }

        #endregion

        #region 交流

        /// <summary>Topics not deleted, the newest first, each with its count of answers.</summary>
        private static string Topics(Func<JToken, bool> filter)
        {
            JArray rows = new JArray(topics.Where(t => (int)t["state"] >= 0 && filter(t)).OrderByDescending(t => (int)t["topicid"]).Select(t =>
            {
                JObject row = (JObject)t.DeepClone();
                row["replycount"] = posts.Count(p => (int)p["topicid"] == (int)t["topicid"] && (int)p["parentid"] == 0 && (int)p["state"] >= 0);
                return row;
            }));
            return Json(new JObject { ["code"] = 1, ["total"] = rows.Count, ["query"] = rows });
        }

        /// <summary>{"categoryid"} (optional): all topics.</summary>
        public static string GetAllExchangeTopicList(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JToken category = Request(server, args)["categoryid"];
                return Topics(t => category == null || (string)t["categoryid"] == (string)category);
            }
        }

        public static string GetMyExchangeTopicList(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                Request(server, args);
                return Topics(t => (int)t["memberid"] == Me(session));
            }
        }

        /// <summary>The topics that the signed-in user has posted in.</summary>
        public static string GetJoinExchangeTopicList(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                Request(server, args);
                return Topics(t => posts.Any(p => (int)p["topicid"] == (int)t["topicid"] && (int)p["memberid"] == Me(session) && (int)p["state"] >= 0));
            }
        }

        /// <summary>{"keyword"}: the topics whose title holds it.</summary>
        public static string GetSearchExchangeTopicList(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                string keyword = (string)Request(server, args)["keyword"] ?? "";
                return Topics(t => ((string)t["title"]).IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        /// <summary>The topics among the signed-in user's favourites (ctype 2).</summary>
        public static string GetExchangeFavList(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                Request(server, args);
                return Topics(t => User.IsFavorite(session, 2, t["topicid"]));
            }
        }

        private static JArray PostsOf(JToken topic, int parent)
        {
            return new JArray(posts.Where(p => (int)p["topicid"] == (int)topic["topicid"] && (int)p["parentid"] == parent && (int)p["state"] >= 0));
        }

        /// <summary>{"topicid"}: the topic (with its state: 3 closed) and its answers; topic null for a deleted one or none.</summary>
        public static string GetOneExchangeTopicPost(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args), topic = Find(topics, "topicid", request["topicid"]);
                topic = (int?)topic?["state"] < 0 ? null : topic;
                return Json(new JObject { ["topic"] = topic, ["posts"] = topic == null ? new JArray() : PostsOf(topic, 0) });
            }
        }

        /// <summary>The members whose talk window on this answer is open.</summary>
        private static JArray Online(JObject request)
        {
            string talk = request["topicid"] + "-" + request["parentid"] + "-";
            return new JArray(online.Where(o => o.StartsWith(talk)).Select(o => int.Parse(o.Substring(talk.Length))));
        }

        /// <summary>{"topicid","parentid"}: the talk on an answer; the signed-in user is online in it from now on.</summary>
        public static string GetExchangePostForTalk(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject topic = Find(topics, "topicid", request["topicid"]);
                if (topic == null)
                {
                    return Json(new JObject { ["topic"] = null });
                }
                if (Me(session) != 0)
                {
                    online.Add(request["topicid"] + "-" + request["parentid"] + "-" + Me(session));
                }
                return Json(new JObject { ["topic"] = topic, ["post"] = Find(posts, "postid", request["parentid"]), ["posts"] = PostsOf(topic, (int)request["parentid"]), ["online"] = Online(request) });
            }
        }

        /// <summary>{"topicid","parentid","lastid"}: the talk's posts after lastid, and who is online.</summary>
        public static string GetNewExchangePostForTalk(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject topic = Find(topics, "topicid", request["topicid"]);
                int last = (int?)request["lastid"] ?? 0;
                JArray talk = topic == null ? new JArray() : new JArray(PostsOf(topic, (int)request["parentid"]).Where(p => (int)p["postid"] > last));
                return Json(new JObject { ["code"] = 1, ["posts"] = talk, ["online"] = Online(request) });
            }
        }

        /// <summary>{"topicid","parentid","online"}: the talk window of the signed-in user opened or closed.</summary>
        public static string UpdateExchangeTalkOnlineStatus(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                string key = request["topicid"] + "-" + request["parentid"] + "-" + Me(session);
                if ((bool)request["online"])
                {
                    online.Add(key);
                }
                else
                {
                    online.Remove(key);
                }
                return Answer(1, "");
            }
        }

        /// <summary>title, body, categoryid, ispublic, money, atts: a new topic; its reward (money) is refused as unpaid unless a test permits it.</summary>
        public static string InsertExchangeTopic(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                if (session?.User == null)
                {
                    return Answer(3, "请先登录");
                }
                if (string.IsNullOrWhiteSpace((string)request["title"]) || string.IsNullOrWhiteSpace((string)request["body"]))
                {
                    return Answer(0, "标题和内容不能为空");
                }
                if ((int?)request["money"] > 0 && !server.IsPermitted("Help", "InsertExchangeTopic"))
                {
                    return Answer(0, "U币不足，悬赏没有完成");
                }
                JObject topic = new JObject
                {
                    ["topicid"] = NextId(topics, "topicid"),
                    ["categoryid"] = request["categoryid"] ?? 0,
                    ["title"] = request["title"],
                    ["body"] = request["body"],
                    ["memberid"] = Me(session),
                    ["nickname"] = session.User["NickName"],
                    ["posttime"] = DateTime.Now.ToString("s"),
                    ["ispublic"] = request["ispublic"] ?? 1,
                    ["state"] = 0,
                    ["islock"] = 0,
                    ["money"] = request["money"] ?? 0,
                    ["bestpostid"] = 0,
                    ["atts"] = request["atts"] ?? new JArray()
                };
                topics.Add(topic);
                return Json(new JObject { ["code"] = 1, ["msg"] = "提问成功", ["topicid"] = topic["topicid"] });
            }
        }

        /// <summary>An answer (parent 0) or a talk post on one, to a topic neither closed (state 3), deleted nor locked.</summary>
        private static string Post(Session session, JObject request, int parent)
        {
            JObject topic = Find(topics, "topicid", request["topicid"]);
            if (session?.User == null)
            {
                return Answer(3, "请先登录");
            }
            if (topic == null || (int)topic["state"] == 3 || (int)topic["state"] < 0 || (int)topic["islock"] == 1)
            {
                return Answer(0, "问题不存在或已关闭");
            }
            if (parent != 0 && PostsOf(topic, 0).All(p => (int)p["postid"] != parent))
            {
                return Answer(0, "回答不存在");
            }
            if (string.IsNullOrWhiteSpace((string)request["body"]))
            {
                return Answer(0, "内容不能为空");
            }
            JObject post = new JObject
            {
                ["postid"] = NextId(posts, "postid"),
                ["topicid"] = topic["topicid"],
                ["parentid"] = parent,
                ["memberid"] = Me(session),
                ["nickname"] = session.User["NickName"],
                ["body"] = request["body"],
                ["atuserid"] = request["atuserid"] ?? 0,
                ["posttime"] = DateTime.Now.ToString("s"),
                ["state"] = 0,
                ["atts"] = request["atts"] ?? new JArray()
            };
            posts.Add(post);
            return Json(new JObject { ["code"] = 1, ["msg"] = "发表成功", ["postid"] = post["postid"] });
        }

        /// <summary>topicid, title, body, atts: an answer.</summary>
        public static string InsertReplyExchangeTopic(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                return Post(session, Request(server, args), 0);
            }
        }

        /// <summary>topicid, parentid (the answer), title, body, atuserid, atts: a post in the talk on an answer.</summary>
        public static string InsertReplyExchangePost(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                return Post(session, request, (int?)request["parentid"] ?? 0);
            }
        }

        /// <summary>{"topicid","state"[,"islock"]}: the topic's author closes (3) or deletes (-1) it.</summary>
        public static string UpdateExchangeTopicState(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject topic = Find(topics, "topicid", request["topicid"]);
                if (topic == null || (int)topic["memberid"] != Me(session))
                {
                    return Answer(0, "没有权限");
                }
                topic["state"] = (int)request["state"];
                if (request["islock"] != null)
                {
                    topic["islock"] = (int)request["islock"];
                }
                return Answer(1, "修改成功");
            }
        }

        /// <summary>{"postid","state"}: the post's or the topic's author deletes (-1) a post.</summary>
        public static string UpdateExchangePostState(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject post = Find(posts, "postid", request["postid"]);
                JObject topic = post == null ? null : Find(topics, "topicid", post["topicid"]);
                if (topic == null || ((int)post["memberid"] != Me(session) && (int)topic["memberid"] != Me(session)))
                {
                    return Answer(0, "没有权限");
                }
                post["state"] = (int)request["state"];
                return Answer(1, "修改成功");
            }
        }

        /// <summary>{"topicid","postid"}: the topic's author picks another member's answer as the best; the topic is resolved (state 2).</summary>
        public static string SelectedAnswer(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject topic = Find(topics, "topicid", request["topicid"]);
                JObject post = Find(posts, "postid", request["postid"]);
                if (topic == null || post == null || (int)topic["memberid"] != Me(session) || (int)post["topicid"] != (int)topic["topicid"] || (int)post["parentid"] != 0 || (int)post["memberid"] == Me(session))
                {
                    return Answer(0, "不能选择这个答案");
                }
                topic["bestpostid"] = post["postid"];
                topic["state"] = 2;
                return Answer(1, "已选为最佳答案");
            }
        }

        /// <summary>{"categoryid","topicid"}: moves a topic to another category.</summary>
        public static string ChangeExchangeCategory(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject topic = Find(topics, "topicid", request["topicid"]);
                if (topic == null || Me(session) == 0)
                {
                    return Answer(0, "没有权限");
                }
                topic["categoryid"] = request["categoryid"];
                return Answer(1, "修改成功");
            }
        }

        /// <summary>The signed-in user's U币.</summary>
        public static string GetPrivateSEMoney(Server server, Session session, string[] args)
        {
            return session?.User == null ? Answer(3, "请先登录") : Answer(1, session.User["SEMoney"]);
        }

        /// <summary>
        /// {"postid","money"} (only when a test permits the payment): the signed-in user rewards another
        /// member's post, paid outside his U币; the author gets it. msg is the giver's U币.
        /// </summary>
        public static string RewardSEMoney(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject post = Find(posts, "postid", request["postid"]);
                int money = (int?)request["money"] ?? 0;
                if (post == null || Me(session) == 0 || (int)post["memberid"] == Me(session) || money <= 0)
                {
                    return Answer(0, "不能打赏这个回答");
                }
                JObject author = server.Member(post["memberid"]);
                if (author != null)
                {
                    author["SEMoney"] = (int)author["SEMoney"] + money;
                }
                return Answer(1, session.User["SEMoney"]);
            }
        }

        #endregion
    }
}
