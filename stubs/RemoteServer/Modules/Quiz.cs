// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static RemoteServer.Tables;

namespace RemoteServer.Modules
{
    /// <summary>
    /// The quizzes of the content service. The quizzes are the rows of replies/Quiz/GetQuizList.json,
    /// their questions and answers (each answer with its Score) those of GetQuizQuestAnswer.json, and
    /// the comment of each score range those of GetQuizCommentInfo.json, and each quiz's cases those of
    /// GetQuizRelatedCase.json and GetQuizRecommendCase.json. A user's submitted scores are kept in memory.
    /// </summary>
    public static class Quiz
    {
        private static readonly JArray scores = new JArray();

        private static JObject Table(Server server, string command)
        {
            return JObject.Parse(File.ReadAllText(server.DataFile("replies", "Quiz/" + command + ".json")));
        }

        /// <summary>The signed-in user's last score in a quiz, or null.</summary>
        private static JObject LastScore(Session session, int quizId)
        {
            lock (scores)
            {
                return scores.OfType<JObject>().LastOrDefault(s => (int)s["QuizID"] == quizId && (string)s["LoginName"] == (string)session.User?["LoginName"]);
            }
        }

        /// <summary>{"quizid"}: the quiz as "query", its "apps", and the time of the user's last try as "comment"; {} for no such quiz.</summary>
        public static string GetOneQuizInfo(Server server, Session session, string[] args)
        {
            JObject list = Table(server, "GetQuizList");
            int id;
            int.TryParse((string)JObject.Parse(args[0])["quizid"], out id);
            JToken quiz = list["query"].FirstOrDefault(q => (int)q["QuizID"] == id);
            if (quiz == null)
            {
                return "{}";
            }
            JObject reply = new JObject { ["query"] = quiz, ["apps"] = new JArray(list["Apps"].Where(a => (int)a["QuizID"] == id)) };
            JObject last = LastScore(session, id);
            if (last != null)
            {
                reply["comment"] = new JObject { ["QuizTime"] = last["QuizTime"] };
            }
            return reply.ToString(Formatting.None);
        }

        /// <summary>{"QuizID"}: the quiz's questions ("quest") and their answers ("answer"), without the answers' scores.</summary>
        public static string GetQuizQuestAnswer(Server server, Session session, string[] args)
        {
            JObject table = Table(server, "GetQuizQuestAnswer");
            int id = (int)JObject.Parse(args[0])["QuizID"];
            JToken[] quests = table["quest"].Where(q => (int)q["QuizID"] == id).ToArray();
            JArray answers = new JArray(table["answer"].Where(a => quests.Any(q => (int)q["QuestID"] == (int)a["QuestID"])));
            foreach (JObject answer in answers)
            {
                answer.Remove("Score");
            }
            return new JObject { ["quest"] = new JArray(quests), ["answer"] = answers }.ToString(Formatting.None);
        }

        /// <summary>
        /// {"QuizID","AnswerIDs"}: the score is the sum of the Scores of the chosen answers of this
        /// quiz; it is kept with the comment of its range, whose QuizCommID the reply names.
        /// </summary>
        public static string SubmitQuizQuestAnswer(Server server, Session session, string[] args)
        {
            if (session.User == null)
            {
                return Answer(3, "请先登录");
            }
            JObject request = JObject.Parse(args[0]);
            int id = (int)request["QuizID"];
            int[] chosen = (request["AnswerIDs"] ?? new JArray()).Select(a => (int)a).ToArray();
            JObject table = Table(server, "GetQuizQuestAnswer");
            int[] quests = table["quest"].Where(q => (int)q["QuizID"] == id).Select(q => (int)q["QuestID"]).ToArray();
            int score = table["answer"].Where(a => quests.Contains((int)a["QuestID"]) && chosen.Contains((int)a["AnswerID"])).Sum(a => (int)a["Score"]);
            JToken comment = Table(server, "GetQuizCommentInfo")["query"].FirstOrDefault(c => (int)c["QuizID"] == id && (int)c["MinScore"] <= score && score <= (int)c["MaxScore"]);
            if (comment == null)
            {
                return Answer(0, "没有这个测验");
            }
            JObject record;
            lock (scores)
            {
                record = new JObject
                {
                    ["ScoreID"] = scores.Count + 1,
                    ["QuizID"] = id,
                    ["LoginName"] = session.User["LoginName"],
                    ["QuizScore"] = score,
                    ["QuizCommID"] = comment["QuizCommID"],
                    ["QuizTime"] = DateTime.Now.ToString("s"),
                    ["CommRate"] = null
                };
                scores.Add(record);
            }
            return new JObject { ["code"] = 1, ["msg"] = "提交成功", ["QuizCommID"] = record["QuizCommID"], ["ScoreID"] = record["ScoreID"], ["QuizScore"] = score }.ToString(Formatting.None);
        }

        /// <summary>{"QuizID","QuizCommID"}: the quiz's title, the comment, and the user's last score, its id and rating.</summary>
        public static string GetQuizCommentInfo(Server server, Session session, string[] args)
        {
            JObject request = JObject.Parse(args[0]);
            int id = (int)request["QuizID"];
            JToken quiz = Table(server, "GetQuizList")["query"].FirstOrDefault(q => (int)q["QuizID"] == id);
            JToken comment = Table(server, "GetQuizCommentInfo")["query"].FirstOrDefault(c => (int)c["QuizID"] == id && (int)c["QuizCommID"] == (int)request["QuizCommID"]);
            JArray query = new JArray();
            if (quiz != null && comment != null)
            {
                JObject last = LastScore(session, id);
                query.Add(new JObject
                {
                    ["Title"] = quiz["Title"],
                    ["Comment"] = comment["Comment"],
                    ["QuizScore"] = last?["QuizScore"],
                    ["ScoreID"] = last?["ScoreID"],
                    ["CommRate"] = last?["CommRate"]
                });
            }
            return new JObject { ["query"] = query }.ToString(Formatting.None);
        }

        /// <summary>{"QuizID"}: the cases related to the quiz.</summary>
        public static string GetQuizRelatedCase(Server server, Session session, string[] args)
        {
            return Cases(server, "GetQuizRelatedCase", args);
        }

        /// <summary>{"QuizID"}: the cases recommended after the quiz, with their tags and apps.</summary>
        public static string GetQuizRecommendCase(Server server, Session session, string[] args)
        {
            return Cases(server, "GetQuizRecommendCase", args);
        }

        /// <summary>The quiz's rows of the table ("query", each with its QuizID) and of its other lists those of their cases.</summary>
        private static string Cases(Server server, string command, string[] args)
        {
            int id = (int)JObject.Parse(args[0])["QuizID"];
            return Keep(Table(server, command), "CaseID", c => (int)c["QuizID"] == id);
        }

        /// <summary>{"ScoreID","Rate"}: the user rates the comment of one of their scores.</summary>
        public static string UpdateQuizUserScoreRate(Server server, Session session, string[] args)
        {
            if (session.User == null)
            {
                return Answer(3, "请先登录");
            }
            JObject request = JObject.Parse(args[0]);
            lock (scores)
            {
                JObject record = scores.OfType<JObject>().FirstOrDefault(s => (int)s["ScoreID"] == (int)request["ScoreID"] && (string)s["LoginName"] == (string)session.User["LoginName"]);
                if (record == null)
                {
                    return Answer(0, "没有这次测验");
                }
                record["CommRate"] = (int)request["Rate"];
            }
            return Answer(1, "评分成功");
        }
    }
}
