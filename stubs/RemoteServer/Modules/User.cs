// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
// The User commands over the members of data/users: registration, passwords and e-mail, each
// member's personal data, interests and specialities, system messages, favourites and used items.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using static RemoteServer.Tables;

namespace RemoteServer.Modules
{
    public static class User
    {
        /// <summary>"1" when the login name is taken, else "0".</summary>
        public static string CheckLoginName(Server server, Session session, string[] args)
        {
            return server.Member(args[0]) != null ? "1" : "0";
        }

        /// <summary>msg 1 when the nickname is taken, else 0.</summary>
        public static string CheckNickName(Server server, Session session, string[] args)
        {
            return "{\"msg\":" + (server.Members().Any(u => (string)u["NickName"] == args[0]) ? 1 : 0) + "}";
        }

        /// <summary>
        /// msg names each field in error; else 1, the new member kept (in memory) with Status 0, his account waiting
        /// for its activation mail (which is not sent here).
        /// </summary>
        public static string Insert_MemberReg(Server server, Session session, string[] args)
        {
            JObject request = JObject.Parse(args[0]);
            JObject errors = new JObject();
            if (!session.IsAuthCode(request["authcode"]))
            {
                errors["authcode"] = 1;
            }
            if (CheckLoginName(server, session, new[] { (string)request["LoginName"] }) == "1")
            {
                errors["LoginName"] = 1;
            }
            else if (!((string)request["LoginName"] ?? "").Contains("@"))
            {
                errors["LoginName1"] = 1;
            }
            if (CheckNickName(server, session, new[] { (string)request["NickName"] }).Contains("1"))
            {
                errors["NickName"] = 1;
            }
            if ((string)request["newPassword"] != (string)request["agnPassword"])
            {
                errors["agnPassword"] = 1;
            }
            if (!errors.HasValues)
            {
                server.AddMember(new JObject
                {
                    ["LoginName"] = request["LoginName"],
                    ["Password"] = request["newPassword"],
                    ["MemberID"] = server.Members().Max(m => (int)m["MemberID"]) + 1,
                    ["NickName"] = request["NickName"],
                    ["Status"] = 0
                });
            }
            return new JObject { ["msg"] = errors.HasValues ? (JToken)errors : 1 }.ToString();
        }

        /// <summary>Checks the captcha and the signed-in user's password (MD5 hex) and saves the new one.</summary>
        public static string ModifyPassword(Server server, Session session, string[] args)
        {
            JObject request = JObject.Parse(args[0]);
            int msg = session.User == null ? -3
                : !session.IsAuthCode(request["authcode"]) ? -1
                : !string.Equals((string)session.User["Password"], (string)request["orgPassword"], StringComparison.OrdinalIgnoreCase) ? 0
                : (string)request["newPassword"] != (string)request["agnPassword"] ? -2 : 1;
            if (msg == 1)
            {
                server.SavePassword(session.User, request["newPassword"]);
            }
            return "{\"code\":" + (msg == 1 ? 1 : 0) + ",\"msg\":" + msg + "}";
        }

        /// <summary>{"LoginName"}: code 1 and the account's password question; 0 for no such account, 2 for none set.</summary>
        public static string GetMemberQuestion(Server server, Session session, string[] args)
        {
            JObject member = server.Member((string)Request(args)["LoginName"]);
            if (member == null)
            {
                return Answer(0, "");
            }
            return string.IsNullOrEmpty((string)member["Question"]) ? Answer(2, "") : Answer(1, member["Question"]);
        }

        /// <summary>LoginName, answer, newPassword, agnPassword (MD5 hex), authcode: saves the new password when the answer is the account's.</summary>
        public static string ResetPassword(Server server, Session session, string[] args)
        {
            JObject request = Request(args);
            JObject member = server.Member((string)request["LoginName"]);
            int msg = !session.IsAuthCode(request["authcode"]) ? -1
                : (string)request["newPassword"] != (string)request["agnPassword"] ? -2
                : member == null || string.IsNullOrEmpty((string)member["Answer"]) || (string)member["Answer"] != ((string)request["answer"] ?? "").Trim() ? 0 : 1;
            if (msg == 1)
            {
                server.SavePassword(member, request["newPassword"]);
            }
            return "{\"code\":" + (msg == 1 ? 1 : 0) + ",\"msg\":" + msg + "}";
        }

        /// <summary>
        /// newLoginName, agnLoginName, authcode: code 1, the new address waiting for its binding mail (which is
        /// not sent here, so nothing changes); -3 for two different addresses or one that a member has.
        /// </summary>
        public static string SubmitChangeEmail(Server server, Session session, string[] args)
        {
            JObject request = Request(args);
            int code = session.User == null ? -1
                : !session.IsAuthCode(request["authcode"]) ? -2
                : (string)request["newLoginName"] != (string)request["agnLoginName"] || server.Member((string)request["newLoginName"]) != null ? -3 : 1;
            return Answer(code, "");
        }

        /// <summary>LoginName, authcode: code 1 (the activation mail is not sent here), 0 for a wrong captcha, 2 for no such account.</summary>
        public static string RetryActiveMail(Server server, Session session, string[] args)
        {
            JObject request = Request(args);
            return Answer(!session.IsAuthCode(request["authcode"]) ? 0 : server.Member((string)request["LoginName"]) == null ? 2 : 1, "");
        }

        /// <summary>Refuses an empty feedback.</summary>
        public static string InsertNewFeedback(Server server, Session session, string[] args)
        {
            return string.IsNullOrWhiteSpace((string)JObject.Parse(args[0])["feedbacktext"]) ? "{\"code\":0,\"msg\":\"反馈内容不能为空！\"}" : "{\"code\":1,\"msg\":\"\"}";
        }

        /// <summary>The member's list of this name, made empty where his file has none.</summary>
        internal static JArray List(JObject member, string name)
        {
            return (JArray)member[name] ?? (JArray)(member[name] = new JArray());
        }

        /// <summary>Lets change alter the signed-in member's data; it answers null, or why it did not.</summary>
        internal static string Change(Session session, Func<JObject, string> change)
        {
            if (session.User == null)
            {
                return Answer(3, "请先登录");
            }
            lock (session.User)
            {
                string error = change(session.User);
                return error == null ? Answer(1, "操作成功！") : Answer(0, error);
            }
        }

        /// <summary>The signed-in member's login name, personal data ("query"), interests and specialities.</summary>
        public static string GetMemberInfo(Server server, Session session, string[] args)
        {
            JObject member = session.User;
            return member == null ? null : new JObject
            {
                ["LoginName"] = member["LoginName"],
                ["interests"] = List(member, "interests"),
                ["specs"] = List(member, "specs"),
                ["query"] = member["info"] ?? new JObject()
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>The personal data's fields: msg 1 when they are kept, 0 for a birthday or sex that is none.</summary>
        public static string SaveMemberInfo(Server server, Session session, string[] args)
        {
            JObject request = Request(args);
            if (session.User == null)
            {
                return "{\"msg\":-1}";
            }
            DateTime birthday = default(DateTime);
            int sex = 0;
            string birth = (string)request["Birthday"];
            if (!string.IsNullOrEmpty(birth) && !DateTime.TryParse(birth, CultureInfo.InvariantCulture, DateTimeStyles.None, out birthday)
                || request["Sex"] != null && !int.TryParse((string)request["Sex"], out sex))
            {
                return "{\"msg\":0}";
            }
            Change(session, member =>
            {
                JObject info = (JObject)member["info"] ?? (JObject)(member["info"] = new JObject());
                foreach (JProperty field in request.Properties())
                {
                    info[field.Name] = field.Value;
                }
                info["Birthday"] = string.IsNullOrEmpty(birth) ? null : birthday.ToString("s");
                info["Sex"] = sex;
                return null;
            });
            return "{\"msg\":1}";
        }

        /// <summary>{"userid"}: that member's nickname, face, prestige and introduction; an empty query for none.</summary>
        public static string GetUserDetail(Server server, Session session, string[] args)
        {
            JObject member = server.Member(Request(args)["userid"]);
            return new JObject
            {
                ["query"] = member == null ? new JArray() : new JArray(new JObject
                {
                    ["MemberID"] = member["MemberID"],
                    ["NickName"] = member["NickName"],
                    ["Face"] = member["Face"],
                    ["PrestigeLevel"] = member["PrestigeLevel"],
                    ["Intro"] = member["info"]?["Intro"]
                })
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static JObject Tags(Server server)
        {
            return JObject.Parse(File.ReadAllText(server.DataFile("replies", "User/GetInterestSpecTags.json")));
        }

        /// <summary>
        /// {"date","type"}: the script of part 017's interest (type 0) or specialty (type 1) filter,
        /// made of the tags in replies/User/GetInterestSpecTags.json; nothing new where that file is not newer than the date.
        /// </summary>
        public static string GetInterestSpecTagCategory(Server server, Session session, string[] args)
        {
            JObject request = JObject.Parse(args[0]);
            bool spec = (int)request["type"] == 1;
            if (!Newer(server, request["date"], DateTime.MinValue, "User/GetInterestSpecTags"))
            {
                return null;
            }
            return (spec ? "gVar.specfilter = " : "gVar.interestfilter = ") + new JObject { ["query"] = Tags(server)[spec ? "specs" : "interests"] }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>{"name"}: one of the tags of GetInterestSpecTags.json's list joins the signed-in member's own.</summary>
        private static string AddTag(Server server, Session session, string[] args, string list)
        {
            string name = (string)Request(args)["name"];
            JToken tag = Tags(server)[list].FirstOrDefault(t => (string)t["Name"] == name);
            return Change(session, member =>
            {
                if (tag == null || List(member, list).Any(t => (int)t["ID"] == (int)tag["ID"]))
                {
                    return tag == null ? "没有这个标签！" : "已经添加过了！";
                }
                List(member, list).Add(tag);
                return null;
            });
        }

        /// <summary>{"id"}: a tag leaves the signed-in member's own.</summary>
        private static string DeleteTag(Session session, string[] args, string list)
        {
            JToken id = Request(args)["id"];
            return Change(session, member =>
            {
                JObject tag = Find(List(member, list), "ID", id);
                if (tag == null)
                {
                    return "没有这个标签！";
                }
                tag.Remove();
                return null;
            });
        }

        public static string AddMemberInterest(Server server, Session session, string[] args)
        {
            return AddTag(server, session, args, "interests");
        }

        public static string DeleteMemberInterest(Server server, Session session, string[] args)
        {
            return DeleteTag(session, args, "interests");
        }

        public static string AddMemberUserSpec(Server server, Session session, string[] args)
        {
            return AddTag(server, session, args, "specs");
        }

        public static string DeleteMemberSpec(Server server, Session session, string[] args)
        {
            return DeleteTag(session, args, "specs");
        }

        /// <summary>The signed-in member's specialities.</summary>
        public static string GetMemberSpecs(Server server, Session session, string[] args)
        {
            return new JObject { ["query"] = session.User == null ? new JArray() : List(session.User, "specs") }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>The signed-in member's specialities, each with the count of the members who have it.</summary>
        public static string GetUserToMemberSpec(Server server, Session session, string[] args)
        {
            JObject[] members = server.Members();
            JArray specs = session.User == null ? new JArray() : List(session.User, "specs");
            return new JObject
            {
                ["query"] = new JArray(specs.Select(s => new JObject
                {
                    ["ID"] = s["ID"],
                    ["Name"] = s["Name"],
                    ["Count"] = members.Count(m => List(m, "specs").Any(o => (int)o["ID"] == (int)s["ID"]))
                }))
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>The signed-in member's messages that he has not deleted, the newest first.</summary>
        private static JObject[] Messages(Server server, Session session)
        {
            return (server.Inbox(session) ?? new JArray()).OfType<JObject>().Where(m => m["Deleted"] == null).OrderByDescending(m => (int)m["MsgID"]).ToArray();
        }

        public static string GetUserMessages(Server server, Session session, string[] args)
        {
            JObject[] messages = Messages(server, session);
            return new JObject { ["total"] = messages.Length, ["query"] = new JArray(messages) }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>The count of the signed-in member's unread messages.</summary>
        public static string GetUserNewMessageCount(Server server, Session session, string[] args)
        {
            return Messages(server, session).Count(m => !(bool)m["IsRead"]).ToString();
        }

        /// <summary>Lets change alter the signed-in member's messages of the request's msgid (all without one).</summary>
        private static string ChangeMessages(Server server, Session session, string[] args, Action<JObject> change)
        {
            JToken id = Request(args)["msgid"];
            JObject[] messages = Messages(server, session).Where(m => id == null || (string)m["MsgID"] == (string)id).ToArray();
            return Change(session, member =>
            {
                Array.ForEach(messages, change);
                return messages.Length == 0 && id != null ? "没有这条消息！" : null;
            });
        }

        /// <summary>{"msgid","readed"}: the message is read (or unread again).</summary>
        public static string UpdateUserMessageRead(Server server, Session session, string[] args)
        {
            bool read = (bool?)Request(args)["readed"] ?? true;
            return ChangeMessages(server, session, args, m => m["IsRead"] = read);
        }

        /// <summary>{"msgid"}: the message is deleted.</summary>
        public static string DeleteUserMessage(Server server, Session session, string[] args)
        {
            return Request(args)["msgid"] == null ? Answer(0, "没有这条消息！") : ChangeMessages(server, session, args, m => m["Deleted"] = true);
        }

        public static string DeleteUserAllMessage(Server server, Session session, string[] args)
        {
            return ChangeMessages(server, session, new string[0], m => m["Deleted"] = true);
        }

        /// <summary>Whether the signed-in member has saved the item of this ctype and contentid.</summary>
        public static bool IsFavorite(Session session, int ctype, JToken contentId)
        {
            return session?.User != null && Item(List(session.User, "favorites"), ctype, contentId) != null;
        }

        private static JToken Item(JArray items, JToken ctype, JToken contentId)
        {
            return items.FirstOrDefault(i => (string)i["ctype"] == (string)ctype && (string)i["contentid"] == (string)contentId);
        }

        /// <summary>{"contentid","ctype"[,"isbuy"]}: the item joins (again, as the newest) the signed-in member's list.</summary>
        private static string Keep(Session session, string[] args, string list, string done)
        {
            JObject request = Request(args);
            if (session?.User == null)
            {
                return Answer(3, "请先登录");
            }
            lock (session.User)
            {
                JArray items = List(session.User, list);
                Item(items, request["ctype"], request["contentid"])?.Remove();
                items.Add(new JObject { ["ctype"] = request["ctype"], ["contentid"] = request["contentid"], ["isbuy"] = request["isbuy"] ?? false, ["AddTime"] = DateTime.Now.ToString("s") });
            }
            return Answer(1, done);
        }

        public static string InsertFavorite(Server server, Session session, string[] args)
        {
            return Keep(session, args, "favorites", "收藏成功");
        }

        public static string InsertUsed(Server server, Session session, string[] args)
        {
            return Keep(session, args, "used", "ok");
        }

        /// <summary>{"contentid","ctype"}: msg 1 when the signed-in user has saved it, else 0.</summary>
        public static string GetFavState(Server server, Session session, string[] args)
        {
            JObject request = Request(args);
            return Answer(1, IsFavorite(session, (int)request["ctype"], request["contentid"]) ? 1 : 0);
        }

        /// <summary>Each ctype's module list: its reply file (null: the shared topics), the id and the title of its rows.</summary>
        private static readonly Dictionary<string, string[]> Lists = new Dictionary<string, string[]>
        {
            ["1"] = new[] { "Case/GetCases", "CaseID", "CaseSubject" },
            ["3"] = new[] { "Material/GetMaterialList", "MID", "Title" },
            ["4"] = new[] { "Pattern/GetPatternList", "PID", "Title" },
            ["7"] = new[] { null, "topicid", "title" }
        };

        /// <summary>
        /// {"ctype"[,"isbuy"]}: the signed-in member's items of that ctype (bought or not, -1 all), the newest
        /// first, each with the title of its row in its module's list (cases 1, materials 3, patterns 4, shared topics 7).
        /// </summary>
        private static string Items(Server server, Session session, string[] args, string list)
        {
            JObject request = Request(args);
            int isbuy = (int?)request["isbuy"] ?? -1;
            string ctype = (string)request["ctype"];
            string[] of = Lists.ContainsKey(ctype ?? "") ? Lists[ctype] : null;
            JToken rows = of == null ? new JArray() : of[0] == null ? Share.Topics(server) : Table(server, of[0])["query"];
            JArray items = new JArray();
            foreach (JToken item in (session.User == null ? new JArray() : List(session.User, list)).Reverse())
            {
                JToken row = rows.FirstOrDefault(r => (string)r[of[1]] == (string)item["contentid"]);
                if ((string)item["ctype"] == ctype && row != null && (isbuy < 0 || (bool)item["isbuy"] == (isbuy == 1)))
                {
                    JObject shown = new JObject { ["ContentID"] = item["contentid"], ["CType"] = item["ctype"], ["Title"] = row[of[2]], ["AddTime"] = item["AddTime"] };
                    if (list == "used")
                    {
                        shown["IsBuy"] = item["isbuy"];
                    }
                    items.Add(shown);
                }
            }
            return new JObject { ["code"] = 1, ["total"] = items.Count, ["query"] = items }.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static string GetFavoriteList(Server server, Session session, string[] args)
        {
            return Items(server, session, args, "favorites");
        }

        public static string GetUsedList(Server server, Session session, string[] args)
        {
            return Items(server, session, args, "used");
        }
    }
}
