// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
// The User commands that check the request against data/users, and the favourites.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServer.Modules
{
    public static class User
    {
        private static JObject[] Users(Server server)
        {
            return Directory.GetFiles(Path.Combine(server.DataPath, "users"), "*.json").Select(f => JObject.Parse(File.ReadAllText(f))).ToArray();
        }

        /// <summary>"1" when the login name is taken, else "0".</summary>
        public static string CheckLoginName(Server server, Session session, string[] args)
        {
            return Users(server).Any(u => string.Equals((string)u["LoginName"], args[0], StringComparison.OrdinalIgnoreCase)) ? "1" : "0";
        }

        /// <summary>msg 1 when the nickname is taken, else 0.</summary>
        public static string CheckNickName(Server server, Session session, string[] args)
        {
            return "{\"msg\":" + (Users(server).Any(u => (string)u["NickName"] == args[0]) ? 1 : 0) + "}";
        }

        /// <summary>msg names each field in error; else 1, the account waiting for its activation mail (which is not sent here).</summary>
        public static string Insert_MemberReg(Server server, Session session, string[] args)
        {
            JObject request = JObject.Parse(args[0]);
            JObject errors = new JObject();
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
            return new JObject { ["msg"] = errors.HasValues ? (JToken)errors : 1 }.ToString();
        }

        /// <summary>Checks the signed-in user's password (MD5 hex) and saves the new one.</summary>
        public static string ModifyPassword(Server server, Session session, string[] args)
        {
            JObject request = JObject.Parse(args[0]);
            int msg = session.User == null ? -3
                : !string.Equals((string)session.User["Password"], (string)request["orgPassword"], StringComparison.OrdinalIgnoreCase) ? 0
                : (string)request["newPassword"] != (string)request["agnPassword"] ? -2 : 1;
            if (msg == 1)
            {
                session.User["Password"] = request["newPassword"];
                File.WriteAllText(server.DataFile("users", (string)session.User["LoginName"] + ".json"), session.User.ToString());
            }
            return "{\"code\":" + (msg == 1 ? 1 : 0) + ",\"msg\":" + msg + "}";
        }

        /// <summary>Refuses an empty feedback.</summary>
        public static string InsertNewFeedback(Server server, Session session, string[] args)
        {
            return string.IsNullOrWhiteSpace((string)JObject.Parse(args[0])["feedbacktext"]) ? "{\"code\":0,\"msg\":\"反馈内容不能为空！\"}" : "{\"code\":1,\"msg\":\"\"}";
        }

        /// <summary>
        /// {"date","type"}: the script of part 017's interest (type 0) or specialty (type 1) filter,
        /// made of the tags in replies/User/GetInterestSpecTags.json.
        /// </summary>
        public static string GetInterestSpecTagCategory(Server server, Session session, string[] args)
        {
            JObject tags = JObject.Parse(File.ReadAllText(server.DataFile("replies", "User/GetInterestSpecTags.json")));
            bool spec = (int)JObject.Parse(args[0])["type"] == 1;
            return (spec ? "gVar.specfilter = " : "gVar.interestfilter = ") + new JObject { ["query"] = tags[spec ? "specs" : "interests"] }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>Each member's favourites, as "ctype/contentid", kept in memory.</summary>
        private static readonly Dictionary<int, HashSet<string>> favorites = new Dictionary<int, HashSet<string>>();

        private static HashSet<string> Favorites(Session session)
        {
            lock (favorites)
            {
                int member = (int)session.User["MemberID"];
                if (!favorites.ContainsKey(member))
                {
                    favorites[member] = new HashSet<string>();
                }
                return favorites[member];
            }
        }

        public static bool IsFavorite(Session session, int ctype, JToken contentId)
        {
            lock (favorites)
            {
                return session?.User != null && Favorites(session).Contains(ctype + "/" + contentId);
            }
        }

        /// <summary>{"contentid","ctype"}: saves a favourite of the signed-in user.</summary>
        public static string InsertFavorite(Server server, Session session, string[] args)
        {
            JObject request = JObject.Parse(args[0]);
            if (session?.User == null)
            {
                return "{\"code\":3,\"msg\":\"请先登录\"}";
            }
            lock (favorites)
            {
                Favorites(session).Add(request["ctype"] + "/" + request["contentid"]);
            }
            return "{\"code\":1,\"msg\":\"收藏成功\"}";
        }

        /// <summary>{"contentid","ctype"}: msg 1 when the signed-in user has saved it, else 0.</summary>
        public static string GetFavState(Server server, Session session, string[] args)
        {
            JObject request = JObject.Parse(args[0]);
            return "{\"code\":1,\"msg\":" + (IsFavorite(session, (int)request["ctype"], request["contentid"]) ? 1 : 0) + "}";
        }
    }
}
