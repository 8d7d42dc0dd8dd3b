// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static RemoteServer.Tables;

namespace RemoteServer.Modules
{
    /// <summary>The account commands over the signed-in member's data.</summary>
    public static class Account
    {
        /// <summary>
        /// The signed-in member's U币, level and personal data (nobody has a VIP level), with the names of
        /// the levels ("query" of replies/Account/GetAccountHome.json).
        /// </summary>
        public static string GetAccountHome(Server server, Session session, string[] args)
        {
            JObject member = session.User;
            if (member == null)
            {
                return null;
            }
            JObject info = (JObject)member["info"] ?? new JObject();
            return new JObject
            {
                ["SEMoney"] = member["SEMoney"],
                ["VIPLevel"] = 0,
                ["VIPExpiredDate"] = member["VIPExpiredDate"],
                ["Face"] = "/common/GetPic?path=face/" + member["Face"],
                ["RealName"] = info["RealName"],
                ["Birthday"] = info["Birthday"],
                ["Sex"] = (int?)info["Sex"] == 1,
                ["Career"] = info["Career"],
                ["Title"] = info["Title"],
                ["Level"] = member["Level"],
                ["query"] = JObject.Parse(File.ReadAllText(server.DataFile("replies", "Account/GetAccountHome.json")))["query"]
            }.ToString(Formatting.None);
        }

        /// <summary>The signed-in member's payments ("payments" of his file, the newest first), the last balance his SEMoney.</summary>
        public static string GetAccountPayments(Server server, Session session, string[] args)
        {
            JArray payments = session.User == null ? new JArray() : User.List(session.User, "payments");
            return new JObject { ["total"] = payments.Count, ["query"] = payments }.ToString(Formatting.None);
        }

        /// <summary>SN, Password, authcode (only when a test permits a recharge): code 4 for a wrong captcha, else 2, as no card is known here.</summary>
        public static string RechargeBySN(Server server, Session session, string[] args)
        {
            return Answer(session.IsAuthCode(Request(args)["authcode"]) ? 2 : 4, "");
        }
    }
}
