// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static RemoteServer.Tables;

namespace RemoteServer.Modules
{
    /// <summary>
    /// Each member's friends and groups ("friends" and "groups" of his file, the friends' nicknames and
    /// faces from theirs) and the private messages between members (read once from the "query" of
    /// replies/Friend/GetMemberPrivateMsgList.json); what changes is kept in memory.
    /// </summary>
    public static class Friend
    {
        private static readonly object sync = new object();
        private static JArray messages;

        private static string Json(JObject reply)
        {
            return reply.ToString(Formatting.None);
        }

        private static JArray Friends(Session session)
        {
            return session.User == null ? new JArray() : User.List(session.User, "friends");
        }

        private static JArray Groups(Session session)
        {
            return session.User == null ? new JArray() : User.List(session.User, "groups");
        }

        /// <summary>A friend as the lists show him: the member's nickname and face with the signed-in member's remark, description and group.</summary>
        private static JObject Row(Server server, JToken friend)
        {
            JObject member = server.Member(friend["FriendID"]);
            return new JObject
            {
                ["FriendID"] = friend["FriendID"],
                ["NickName"] = member?["NickName"],
                ["Remark"] = friend["Remark"],
                ["Description"] = friend["Description"],
                ["Face"] = member?["Face"],
                ["IsClose"] = friend["IsClose"],
                ["GroupID"] = friend["GroupID"]
            };
        }

        /// <summary>The signed-in member's friends, those of the request's groupid where it names one.</summary>
        private static JObject[] Rows(Server server, Session session, string[] args)
        {
            JToken group = Request(args)["groupid"];
            return Friends(session).Where(f => group == null || (string)f["GroupID"] == (string)group).Select(f => Row(server, f)).ToArray();
        }

        public static string GetFriendList(Server server, Session session, string[] args)
        {
            JObject[] rows = Rows(server, session, args);
            return Json(new JObject { ["total"] = rows.Length, ["query"] = new JArray(rows) });
        }

        public static string GetMemberFriendList(Server server, Session session, string[] args)
        {
            JObject[] rows = Rows(server, session, args);
            return Json(new JObject
            {
                ["total"] = rows.Length,
                ["query"] = new JArray(rows.Select(f => new JObject { ["MemberID"] = f["FriendID"], ["NickName"] = f["NickName"], ["Face"] = f["Face"], ["GroupID"] = f["GroupID"] }))
            });
        }

        /// <summary>{"friendid"}: the friend, an empty query for none.</summary>
        public static string GetFriend(Server server, Session session, string[] args)
        {
            JObject friend = Find(Friends(session), "FriendID", Request(args)["friendid"]);
            return Json(new JObject { ["query"] = friend == null ? new JArray() : new JArray(Row(server, friend)) });
        }

        /// <summary>The signed-in member's groups, each with its count of friends.</summary>
        public static string GetGroup(Server server, Session session, string[] args)
        {
            return Json(new JObject
            {
                ["query"] = new JArray(Groups(session).Select(g => new JObject
                {
                    ["GroupID"] = g["GroupID"],
                    ["GroupName"] = g["GroupName"],
                    ["Count"] = Friends(session).Count(f => (int)f["GroupID"] == (int)g["GroupID"])
                }))
            });
        }

        public static string GetMemberGroups(Server server, Session session, string[] args)
        {
            return GetGroup(server, session, args);
        }

        /// <summary>{"friendid"}: the group the friend is in, an empty query for none.</summary>
        public static string GetFriendGroupInfo(Server server, Session session, string[] args)
        {
            JObject friend = Find(Friends(session), "FriendID", Request(args)["friendid"]);
            JObject group = friend == null ? null : Find(Groups(session), "GroupID", friend["GroupID"]);
            return Json(new JObject { ["query"] = group == null ? new JArray() : new JArray(group) });
        }

        /// <summary>{"friendid","groupid"}: another member becomes the signed-in member's friend, in that group of his (or none).</summary>
        public static string AddFriend(Server server, Session session, string[] args)
        {
            JObject request = Request(args);
            JObject member = server.Member(request["friendid"]);
            return User.Change(session, me =>
            {
                if (member == null || member == me)
                {
                    return "没有这个用户！";
                }
                if (Find(Friends(session), "FriendID", member["MemberID"]) != null)
                {
                    return "已经是好友了！";
                }
                JToken group = Find(Groups(session), "GroupID", request["groupid"])?["GroupID"] ?? 0;
                Friends(session).Add(new JObject { ["FriendID"] = member["MemberID"], ["Remark"] = "", ["Description"] = "", ["IsClose"] = false, ["GroupID"] = group });
                return null;
            });
        }

        /// <summary>Lets change alter the signed-in member's friend of the request's friendid.</summary>
        private static string ChangeFriend(Session session, string[] args, Func<JObject, JObject, string> change)
        {
            JObject request = Request(args);
            return User.Change(session, me =>
            {
                JObject friend = Find(Friends(session), "FriendID", request["friendid"]);
                return friend == null ? "没有这个好友！" : change(friend, request);
            });
        }

        public static string DeleteFriend(Server server, Session session, string[] args)
        {
            return ChangeFriend(session, args, (friend, request) =>
            {
                friend.Remove();
                return null;
            });
        }

        /// <summary>{"friendid","groupid"}: the friend goes into one of the signed-in member's groups.</summary>
        public static string AddFriendToGroup(Server server, Session session, string[] args)
        {
            return ChangeFriend(session, args, (friend, request) =>
            {
                JObject group = Find(Groups(session), "GroupID", request["groupid"]);
                if (group == null)
                {
                    return "没有这个分组！";
                }
                friend["GroupID"] = group["GroupID"];
                return null;
            });
        }

        public static string DeleteFriendFromGroup(Server server, Session session, string[] args)
        {
            return ChangeFriend(session, args, (friend, request) =>
            {
                friend["GroupID"] = 0;
                return null;
            });
        }

        /// <summary>{"friendid","remark"}</summary>
        public static string UpdateRemark(Server server, Session session, string[] args)
        {
            return ChangeFriend(session, args, (friend, request) =>
            {
                friend["Remark"] = (string)request["remark"] ?? "";
                return null;
            });
        }

        /// <summary>{"friendid","description"}</summary>
        public static string UpdateDescription(Server server, Session session, string[] args)
        {
            return ChangeFriend(session, args, (friend, request) =>
            {
                friend["Description"] = (string)request["description"] ?? "";
                return null;
            });
        }

        /// <summary>{"friendid"}: the friend becomes a close one.</summary>
        public static string RequestCloseFriend(Server server, Session session, string[] args)
        {
            return ChangeFriend(session, args, (friend, request) =>
            {
                friend["IsClose"] = true;
                return null;
            });
        }

        public static string DeleteCloseFriend(Server server, Session session, string[] args)
        {
            return ChangeFriend(session, args, (friend, request) =>
            {
                friend["IsClose"] = false;
                return null;
            });
        }

        /// <summary>Lets change alter the signed-in member's groups with the request's name, refusing an empty one or one he has.</summary>
        private static string NameGroup(Session session, string[] args, Func<JArray, JObject, string> change)
        {
            JObject request = Request(args);
            string name = ((string)request["groupname"] ?? "").Trim();
            return User.Change(session, me => name == "" ? "分组名不能为空！"
                : Groups(session).Any(g => (string)g["GroupName"] == name) ? "已经有这个分组了！" : change(Groups(session), request));
        }

        /// <summary>{"groupname"}: a new group.</summary>
        public static string CreateGroup(Server server, Session session, string[] args)
        {
            return NameGroup(session, args, (groups, request) =>
            {
                groups.Add(new JObject { ["GroupID"] = NextId(groups, "GroupID"), ["GroupName"] = ((string)request["groupname"]).Trim() });
                return null;
            });
        }

        /// <summary>{"groupid","groupname"}</summary>
        public static string UpdateGroupName(Server server, Session session, string[] args)
        {
            return NameGroup(session, args, (groups, request) =>
            {
                JObject group = Find(groups, "GroupID", request["groupid"]);
                if (group == null)
                {
                    return "没有这个分组！";
                }
                group["GroupName"] = ((string)request["groupname"]).Trim();
                return null;
            });
        }

        /// <summary>{"groupid"}: the group goes; its friends stay, in no group.</summary>
        public static string DeleteGroup(Server server, Session session, string[] args)
        {
            JToken id = Request(args)["groupid"];
            return User.Change(session, me =>
            {
                JObject group = Find(Groups(session), "GroupID", id);
                if (group == null)
                {
                    return "没有这个分组！";
                }
                group.Remove();
                foreach (JToken friend in Friends(session).Where(f => (string)f["GroupID"] == (string)id))
                {
                    friend["GroupID"] = 0;
                }
                return null;
            });
        }

        /// <summary>{"userid"}: the member that a private message talk is with; an empty query for none.</summary>
        public static string GetMemberInfoForPrivateMsgTalk(Server server, Session session, string[] args)
        {
            JObject member = server.Member(Request(args)["userid"]);
            return Json(new JObject
            {
                ["query"] = member == null ? new JArray()
                    : new JArray(new JObject { ["MemberID"] = member["MemberID"], ["NickName"] = member["NickName"], ["PrestigeLevel"] = member["PrestigeLevel"], ["Face"] = member["Face"] })
            });
        }

        /// <summary>The request; the private messages are read on the first one.</summary>
        private static JObject MessageRequest(Server server, string[] args)
        {
            return Request(server, "Friend", args, messages != null, file => messages = (JArray)file("GetMemberPrivateMsgList")["query"]);
        }

        /// <summary>Private messages with their senders' nicknames, the newest first; those to the signed-in member are read from now on.</summary>
        private static string Shown(Server server, Session session, Func<JToken, bool> filter, bool withRead)
        {
            JToken[] shown = messages.Where(filter).OrderByDescending(m => (int)m["ID"]).ToArray();
            JArray rows = new JArray(shown.Select(m =>
            {
                JObject row = new JObject { ["ID"] = m["ID"], ["SenderID"] = m["SenderID"], ["ReceiverID"] = m["ReceiverID"], ["NickName"] = server.Member(m["SenderID"])?["NickName"], ["Body"] = m["Body"], ["CreateTime"] = m["CreateTime"] };
                if (withRead)
                {
                    row["IsRead"] = m["IsRead"];
                }
                return row;
            }));
            foreach (JToken message in shown.Where(m => (string)m["ReceiverID"] == (string)session.User["MemberID"]))
            {
                message["IsRead"] = true;
            }
            return Json(new JObject { ["total"] = rows.Count, ["query"] = rows });
        }

        /// <summary>{"userid"}: the private messages between the signed-in member and that one; without one, all his.</summary>
        public static string GetMemberPrivateMsgList(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                string other = (string)MessageRequest(server, args)["userid"];
                string me = (string)session.User?["MemberID"];
                Func<JToken, bool> with = id => string.IsNullOrEmpty(other) || (string)id == other;
                return Shown(server, session, m => me != null && ((string)m["SenderID"] == me && with(m["ReceiverID"]) || with(m["SenderID"]) && (string)m["ReceiverID"] == me), true);
            }
        }

        /// <summary>{"userid"} (optional): the unread private messages to the signed-in member (from that one).</summary>
        public static string GetMemberPrivateMsgNoRead(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JToken from = MessageRequest(server, args)["userid"];
                string me = (string)session.User?["MemberID"];
                return Shown(server, session, m => me != null && (string)m["ReceiverID"] == me && !(bool)m["IsRead"] && (from == null || (string)m["SenderID"] == (string)from), false);
            }
        }

        /// <summary>{"touserid","body"}: a private message from the signed-in member.</summary>
        public static string InsertMemberPrivateMsg(Server server, Session session, string[] args)
        {
            lock (sync)
            {
                JObject request = MessageRequest(server, args);
                JObject to = server.Member(request["touserid"]);
                if (session.User == null)
                {
                    return Answer(3, "请先登录");
                }
                if (to == null || string.IsNullOrWhiteSpace((string)request["body"]))
                {
                    return Answer(0, to == null ? "没有这个用户！" : "内容不能为空！");
                }
                messages.Add(new JObject
                {
                    ["ID"] = NextId(messages, "ID"),
                    ["SenderID"] = session.User["MemberID"],
                    ["ReceiverID"] = to["MemberID"],
                    ["Body"] = request["body"],
                    ["CreateTime"] = DateTime.Now.ToString("s"),
                    ["IsRead"] = false
                });
                return Answer(1, "发送成功！");
            }
        }
    }
}
