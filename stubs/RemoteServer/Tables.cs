// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteServer
{
    /// <summary>What the modules that keep their tables in memory share.</summary>
    public static class Tables
    {
        /// <summary>
        /// The request, args[0] as JSON (or none). Until loaded, load first reads the module's tables:
        /// it gets each of the module's reply files by its command's name.
        /// </summary>
        public static JObject Request(Server server, string module, string[] args, bool loaded, Action<Func<string, JObject>> load)
        {
            if (!loaded)
            {
                load(command => JObject.Parse(File.ReadAllText(server.DataFile("replies", module + "/" + command + ".json"))));
            }
            return Request(args);
        }

        public static JObject Request(string[] args)
        {
            return args.Length > 0 && (args[0] ?? "").TrimStart().StartsWith("{") ? JObject.Parse(args[0]) : new JObject();
        }

        /// <summary>The row whose key is id, or null.</summary>
        public static JObject Find(JArray table, string key, JToken id)
        {
            int value;
            return int.TryParse((string)id, out value) ? table.OfType<JObject>().FirstOrDefault(r => (int?)r[key] == value) : null;
        }

        public static int NextId(JArray table, string key)
        {
            return table.Count == 0 ? 1 : table.Max(r => (int)r[key]) + 1;
        }

        public static string Answer(int code, JToken msg)
        {
            return new JObject { ["code"] = code, ["msg"] = msg }.ToString(Formatting.None);
        }
    }
}
