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
    /// The case lists and searches over the list of replies/Case/GetCases.json and the members' grades of the
    /// cases of replies/Case/GetOneCaseInfo/, kept in memory.
    /// </summary>
    public static class Case
    {
        /// <summary>Each case's grades, by member.</summary>
        private static readonly Dictionary<int, Dictionary<int, int>> grades = new Dictionary<int, Dictionary<int, int>>();

        /// <summary>{"keyword"}: the cases whose title or tags hold it.</summary>
        public static string GetSearchCases(Server server, Session session, string[] args)
        {
            JObject list = Table(server, "Case/GetCases");
            return Search(list, "CaseID", "CaseSubject", args, c => list["Tags"].Where(t => (int)t["CaseID"] == (int)c["CaseID"]));
        }

        /// <summary>{"tags","appid"} (either optional): the cases with that tag and app.</summary>
        public static string GetCases(Server server, Session session, string[] args)
        {
            JObject list = Table(server, "Case/GetCases"), request = Request(args);
            Func<JToken, string, string, string, bool> has = (c, rows, key, sent) => request[sent] == null
                || list[rows].Any(r => (int)r["CaseID"] == (int)c["CaseID"] && (string)r[key] == (string)request[sent]);
            return Keep(list, "CaseID", c => has(c, "Tags", "TagID", "tags") && has(c, "Apps", "AppID", "appid"));
        }

        /// <summary>The page of the case (GetOneCaseInfo/caseid.json), null for none.</summary>
        private static JObject Page(Server server, JToken caseId)
        {
            string file = server.DataFile("replies", "Case/GetOneCaseInfo/" + caseId + ".json");
            return file != null && File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        /// <summary>{"caseid"}: the case's page, its rate and count with the members' grades, and the signed-in member's own as "rate".</summary>
        public static string GetOneCaseInfo(Server server, Session session, string[] args)
        {
            JObject page = Page(server, JObject.Parse(args[0])["caseid"]);
            if (page == null)
            {
                return null;
            }
            JObject row = (JObject)page["query"][0];
            lock (grades)
            {
                Dictionary<int, int> given;
                if (grades.TryGetValue((int)row["CaseID"], out given))
                {
                    int count = (int)row["RateCount"];
                    row["Rate"] = ((double)row["Rate"] * count + given.Values.Sum()) / (count + given.Count);
                    row["RateCount"] = count + given.Count;
                    page["rate"] = session.User != null && given.ContainsKey((int)session.User["MemberID"]) ? given[(int)session.User["MemberID"]] : 0;
                }
            }
            return page.ToString(Formatting.None);
        }

        /// <summary>{"caseid","rate"}: the signed-in member's grade (1 to 5) of the case, which replaces his last.</summary>
        public static string GradeCase(Server server, Session session, string[] args)
        {
            JObject request = Request(args);
            int rate = (int?)request["rate"] ?? 0;
            JObject page = Page(server, request["caseid"]);
            if (session.User == null)
            {
                return Answer(3, "请先登录");
            }
            if (page == null || rate < 1 || rate > 5)
            {
                return Answer(0, "评价失败");
            }
            lock (grades)
            {
                int caseId = (int)page["query"][0]["CaseID"];
                if (!grades.ContainsKey(caseId))
                {
                    grades[caseId] = new Dictionary<int, int>();
                }
                grades[caseId][(int)session.User["MemberID"]] = rate;
            }
            return Answer(1, "评价成功");
        }
    }
}
