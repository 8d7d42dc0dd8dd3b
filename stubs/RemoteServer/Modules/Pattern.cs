// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
using Newtonsoft.Json.Linq;
using static RemoteServer.Tables;

namespace RemoteServer.Modules
{
    /// <summary>The pattern search over the list of replies/Pattern/GetPatternList.json and the tags of each pattern's GetPattern/pid.json.</summary>
    public static class Pattern
    {
        /// <summary>{"keyword"}: the patterns whose title or tags hold it.</summary>
        public static string SearchPatternList(Server server, Session session, string[] args)
        {
            return Search(Table(server, "Pattern/GetPatternList"), "PID", "Title", args, p => Table(server, "Pattern/GetPattern/" + p["PID"])["tags"] ?? new JArray());
        }
    }
}
