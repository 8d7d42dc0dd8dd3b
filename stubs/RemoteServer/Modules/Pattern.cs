// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
using System.IO;
using System.Text.RegularExpressions;

namespace RemoteServer.Modules
{
    /// <summary>Pattern commands whose reply depends on the request.</summary>
    public static class Pattern
    {
        /// <summary>The pattern that the request's pid names, data/replies/Pattern/GetPattern/&lt;pid&gt;.json; no such pattern: an empty query.</summary>
        public static string GetPattern(Server server, Session session, string[] args)
        {
            Match pid = Regex.Match(args[0], "^\\{\"pid\":(\\d+)\\}$");
            string file = pid.Success ? server.DataFile("replies", "Pattern/GetPattern/" + pid.Groups[1].Value + ".json") : null;
            return file != null && File.Exists(file) ? File.ReadAllText(file) : "{\"code\":0,\"msg\":\"没有该模板\",\"query\":null}";
        }
    }
}
