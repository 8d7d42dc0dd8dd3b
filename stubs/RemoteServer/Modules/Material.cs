// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
using System.Linq;
using Newtonsoft.Json.Linq;
using static RemoteServer.Tables;

namespace RemoteServer.Modules
{
    /// <summary>The materials of replies/Material/GetMaterialList.json.</summary>
    public static class Material
    {
        /// <summary>{"keyword"}: the materials whose title or tags hold it.</summary>
        public static string GetMaterialList(Server server, Session session, string[] args)
        {
            JObject list = Table(server, "Material/GetMaterialList");
            return Search(list, "MID", "Title", args, m => list["Tags"].Where(t => (int)t["MID"] == (int)m["MID"]));
        }
    }
}
