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
    /// The sharing forum of the content service. Its tables are read once from the lists in
    /// replies/Share: the boards (GetShareBoards.json "query"), topics (GetShareTopics.json), posts
    /// with their attachments and logs (GetSharePosts.json "query", "atts", "logs") and comments
    /// (GetShareComments.json); what is posted or changed is kept in memory. The moderators' commands
    /// and the paid attachments are refused by their .denied.json replies unless a test permits them.
    /// </summary>
    public static class Share
    {
        private static readonly object sync = new object();
        private static JArray boards, topics, posts, atts, logs, comments;

        /// <summary>When a topic's tags last changed in memory (the share filter script holds them).</summary>
        private static DateTime tagged;

        /// <summary>The request, args[0] (or none); the tables are read on the first one.</summary>
        private static JObject Request(Server server, string[] args)
        {
            return Tables.Request(server, "Share", args, boards != null, file =>
            {
                JObject postFile = file("GetSharePosts");
                posts = (JArray)postFile["query"];
                atts = (JArray)postFile["atts"];
                logs = (JArray)postFile["logs"];
                comments = (JArray)file("GetShareComments")["query"];
                topics = (JArray)file("GetShareTopics")["query"];
                boards = (JArray)file("GetShareBoards")["query"];
            });
        }

        /// <summary>All topics, for the members' favourite and used lists.</summary>
        internal static JArray Topics(Server server)
        {
            lock (sync)
            {
                Request(server, new string[0]);
                return new JArray(topics);
            }
        }

        private static JArray Where(JArray table, string key, JToken id)
        {
            return new JArray(table.Where(r => (string)r[key] == (string)id));
        }

        private static string Query(JToken query)
        {
            return new JObject { ["query"] = query }.ToString(Formatting.None);
        }

        /// <summary>A board with its counts of topics and of posts.</summary>
        private static JObject Board(JObject board)
        {
            JObject row = (JObject)board.DeepClone();
            JArray boardTopics = Where(topics, "boardid", board["boardid"]);
            row["topicnum"] = boardTopics.Count;
            row["postnum"] = posts.Count(p => boardTopics.Any(t => (int)t["topicid"] == (int)p["topicid"]));
            return row;
        }

        /// <summary>Topics, the top ones first and then the newest, each with its count of replies.</summary>
        private static string Topics(Func<JToken, bool> filter)
        {
            return Query(new JArray(topics.Where(filter).OrderByDescending(t => (int)t["istop"]).ThenByDescending(t => (int)t["topicid"]).Select(t =>
            {
                JObject row = (JObject)t.DeepClone();
                row["replynum"] = posts.Count(p => (int)p["topicid"] == (int)t["topicid"]) - 1;
                return row;
            })));
        }

        /// <summary>Sets the fields that the request names of the row whose key it names.</summary>
        private static string Update(JArray table, string key, JObject request, params string[] fields)
        {
            JObject row = Find(table, key, request[key]);
            if (row == null)
            {
                return Answer(0, "没有找到");
            }
            foreach (string field in fields.Where(f => request[f] != null))
            {
                row[field] = request[field];
            }
            return Answer(1, "修改成功");
        }

        /// <summary>
        /// "atts", the page's JSON list of the post's files (each its filename and filepath, uploaded to share/), become
        /// the post's attachments, those it had before kept as they were; none sent leaves them.
        /// </summary>
        private static void Attach(JToken postId, JObject request)
        {
            string sent = (string)request["atts"];
            if (string.IsNullOrEmpty(sent))
            {
                return;
            }
            int next = NextId(atts, "attid");
            JObject[] old = atts.OfType<JObject>().Where(a => (int)a["postid"] == (int)postId).ToArray();
            foreach (JObject att in old)
            {
                atts.Remove(att);
            }
            foreach (JObject file in JArray.Parse(sent))
            {
                atts.Add(old.FirstOrDefault(a => (string)a["filepath"] == (string)file["filepath"])
                    ?? new JObject { ["attid"] = next++, ["postid"] = postId, ["filename"] = file["filename"], ["filepath"] = file["filepath"], ["price"] = 0 });
            }
        }

        private static JObject NewRow(Session session, string key, JArray table, string body)
        {
            JObject row = new JObject
            {
                [key] = NextId(table, key),
                ["memberid"] = session.User["MemberID"],
                ["nickname"] = session.User["NickName"],
                ["body"] = body,
                ["createtime"] = DateTime.Now.ToString("s"),
                ["state"] = 0
            };
            table.Add(row);
            return row;
        }

        public static string GetShareBoards(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                Request(server, args);
                return Query(new JArray(boards.OfType<JObject>().Select(Board)));
            }
        }

        /// <summary>The share filter script (part 017): the boards as filterData, the topics' tags as valueData.</summary>
        public static string GetShareCategory(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                Request(server, new string[0]);
                if (!Newer(server, args.FirstOrDefault(), tagged, "Share/GetShareBoards", "Share/GetShareTopics"))
                {
                    return null;
                }
                JArray names = new JArray(boards.Select(b => new JObject { ["boardid"] = b["boardid"], ["boardname"] = b["boardname"] }));
                JArray tags = new JArray(topics.SelectMany(t => ((string)t["tagname"] ?? "").Split(',')).Where(t => t != "").Distinct());
                return "var filterData = " + Query(names) + ";var valueData = " + Query(tags);
            }
        }

        /// <summary>{"boardid"}: the board, with null as "query" for no such board.</summary>
        public static string GetShareBoard(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args), board = Find(boards, "boardid", request["boardid"]);
                return Query(board == null ? null : Board(board));
            }
        }

        /// <summary>{"boardid"}: the board's topics.</summary>
        public static string GetShareTopics(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                string board = (string)Request(server, args)["boardid"];
                return Topics(t => (string)t["boardid"] == board);
            }
        }

        /// <summary>{"keyword"}: the topics whose title holds it.</summary>
        public static string GetSearchShareTopic(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                string keyword = (string)Request(server, args)["keyword"] ?? "";
                return Topics(t => ((string)t["title"]).IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        /// <summary>The signed-in user's topics.</summary>
        public static string GetMyShareTopic(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                Request(server, args);
                return Topics(t => session.User != null && (int)t["memberid"] == (int)session.User["MemberID"]);
            }
        }

        /// <summary>{"topicid"}: the topic as "query" and its tags as "tagname"; {} for no such topic.</summary>
        public static string GetShareTopic(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args), topic = Find(topics, "topicid", request["topicid"]);
                return topic == null ? "{}" : new JObject { ["query"] = topic, ["tagname"] = topic["tagname"] }.ToString(Formatting.None);
            }
        }

        /// <summary>{"topicid"}: the topic's posts, with the attachments and logs of these posts.</summary>
        public static string GetSharePosts(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JArray topicPosts = Where(posts, "topicid", Request(server, args)["topicid"]);
                Func<JToken, bool> ofPosts = r => topicPosts.Any(p => (int)p["postid"] == (int)r["postid"]);
                return new JObject { ["query"] = topicPosts, ["atts"] = new JArray(atts.Where(ofPosts)), ["logs"] = new JArray(logs.Where(ofPosts)) }.ToString(Formatting.None);
            }
        }

        /// <summary>{"postid"}: one post of the signed-in user's own, with its topic's title as "topic"; "0" for any other.</summary>
        public static string GetSharePost(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args), post = Find(posts, "postid", request["postid"]);
                if (post == null || session.User == null || (int)post["memberid"] != (int)session.User["MemberID"])
                {
                    return "0";
                }
                JObject row = (JObject)post.DeepClone();
                row["topic"] = Find(topics, "topicid", post["topicid"])["title"];
                return new JObject { ["query"] = new JArray(row), ["atts"] = Where(atts, "postid", post["postid"]) }.ToString(Formatting.None);
            }
        }

        /// <summary>{"postid"}: the post's comments.</summary>
        public static string GetShareComments(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                return Query(Where(comments, "postid", Request(server, args)["postid"]));
            }
        }

        /// <summary>boardid, title, body: a new topic and its first post.</summary>
        public static string InsertShareTopic(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject board = Find(boards, "boardid", request["boardid"]);
                if (session.User == null)
                {
                    return Answer(3, "请先登录");
                }
                if (string.IsNullOrWhiteSpace((string)request["title"]) || string.IsNullOrWhiteSpace((string)request["body"]))
                {
                    return Answer(0, "标题和内容不能为空");
                }
                if (board == null)
                {
                    return Answer(0, "没有这个版块");
                }
                int topicId = NextId(topics, "topicid");
                topics.Add(new JObject
                {
                    ["topicid"] = topicId,
                    ["boardid"] = board["boardid"],
                    ["title"] = request["title"],
                    ["memberid"] = session.User["MemberID"],
                    ["nickname"] = session.User["NickName"],
                    ["createtime"] = DateTime.Now.ToString("s"),
                    ["tagname"] = request["tagname"] ?? "",
                    ["isbest"] = 0,
                    ["istop"] = 0,
                    ["ishighlight"] = 0,
                    ["islock"] = 0
                });
                tagged = DateTime.Now;
                JObject post = NewRow(session, "postid", posts, (string)request["body"]);
                post["topicid"] = topicId;
                post["isfirst"] = 1;
                Attach(post["postid"], request);
                return new JObject { ["code"] = 1, ["msg"] = "发表成功", ["topicid"] = topicId, ["boardid"] = board["boardid"] }.ToString(Formatting.None);
            }
        }

        /// <summary>topicid, body: a reply; a locked topic (islock 2) takes none.</summary>
        public static string ReplySharePost(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject topic = Find(topics, "topicid", request["topicid"]);
                if (session.User == null)
                {
                    return Answer(3, "请先登录");
                }
                if (topic == null || (int)topic["islock"] == 2)
                {
                    return Answer(0, "主题不存在或已锁定");
                }
                if (string.IsNullOrWhiteSpace((string)request["body"]))
                {
                    return Answer(0, "内容不能为空");
                }
                JObject post = NewRow(session, "postid", posts, (string)request["body"]);
                post["topicid"] = topic["topicid"];
                post["isfirst"] = 0;
                Attach(post["postid"], request);
                return new JObject { ["code"] = 1, ["msg"] = "回复成功", ["postid"] = post["postid"] }.ToString(Formatting.None);
            }
        }

        /// <summary>postid, body: a comment on a post.</summary>
        public static string InsertSharePostComment(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject post = Find(posts, "postid", request["postid"]);
                if (session.User == null)
                {
                    return Answer(3, "请先登录");
                }
                if (post == null || string.IsNullOrWhiteSpace((string)request["body"]))
                {
                    return Answer(0, "内容不能为空");
                }
                JObject comment = NewRow(session, "commentid", comments, (string)request["body"]);
                comment["postid"] = post["postid"];
                return new JObject { ["code"] = 1, ["msg"] = "评论成功", ["commentid"] = comment["commentid"] }.ToString(Formatting.None);
            }
        }

        /// <summary>postid, title, body: the author edits a post (the first post's title is the topic's), which is logged.</summary>
        public static string UpdateSharePost(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject post = Find(posts, "postid", request["postid"]);
                if (post == null || session.User == null || (int)post["memberid"] != (int)session.User["MemberID"])
                {
                    return Answer(0, "没有权限");
                }
                if (string.IsNullOrWhiteSpace((string)request["body"]))
                {
                    return Answer(0, "内容不能为空");
                }
                post["body"] = request["body"];
                Attach(post["postid"], request);
                if ((int)post["isfirst"] == 1 && !string.IsNullOrWhiteSpace((string)request["title"]))
                {
                    Find(topics, "topicid", post["topicid"])["title"] = request["title"];
                }
                logs.Add(new JObject { ["logid"] = NextId(logs, "logid"), ["postid"] = post["postid"], ["nickname"] = session.User["NickName"], ["action"] = "编辑", ["createtime"] = DateTime.Now.ToString("s") });
                return Answer(1, "修改成功");
            }
        }

        /// <summary>{"topicid","tagname"}: the author sets the topic's tags.</summary>
        public static string UpdateShareTags(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                JObject topic = Find(topics, "topicid", request["topicid"]);
                if (topic == null || session.User == null || (int)topic["memberid"] != (int)session.User["MemberID"])
                {
                    return Answer(0, "没有权限");
                }
                tagged = DateTime.Now;
                return Update(topics, "topicid", request, "tagname");
            }
        }

        /// <summary>{"topicid"} and any of isbest, istop, ishighlight, islock (2 locks): a moderator's marks.</summary>
        public static string UpdateShareTopicState(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                return Update(topics, "topicid", Request(server, args), "isbest", "istop", "ishighlight", "islock");
            }
        }

        /// <summary>{"postid","state"}: a moderator hides (1) or shows (0) a post.</summary>
        public static string UpdateSharePostState(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                return Update(posts, "postid", Request(server, args), "state");
            }
        }

        /// <summary>{"commentid","state"}: a moderator hides (1) or shows (0) a comment.</summary>
        public static string UpdateSharePostCommentState(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                return Update(comments, "commentid", Request(server, args), "state");
            }
        }

        /// <summary>{"topicid","boardid"}: a moderator moves a topic to another board.</summary>
        public static string UpdateShareTopicBoard(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args);
                return Find(boards, "boardid", request["boardid"]) == null ? Answer(0, "没有这个版块") : Update(topics, "topicid", request, "boardid");
            }
        }

        /// <summary>{"attid"}: where a paid attachment is downloaded (files/share/filepath).</summary>
        public static string DownloadShareAtt(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = Request(server, args), att = Find(atts, "attid", request["attid"]);
                return att == null ? Answer(0, "没有这个附件") : new JObject { ["code"] = 1, ["filepath"] = att["filepath"], ["filename"] = att["filename"] }.ToString(Formatting.None);
            }
        }
    }
}
