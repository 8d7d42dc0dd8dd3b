// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
using System;
using System.Collections.Generic;
using System.Globalization;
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

        /// <summary>The reply file replies/name.json, the list that a module's rows are taken from.</summary>
        public static JObject Table(Server server, string name)
        {
            return JObject.Parse(File.ReadAllText(server.DataFile("replies", name + ".json")));
        }

        /// <summary>Whether text holds the keyword (any case); every text holds none.</summary>
        public static bool Holds(JToken text, string keyword)
        {
            return string.IsNullOrEmpty(keyword) || ((string)text ?? "").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// {"keyword"}: a module's list (rows in "query", their id in key) with only the rows whose title or tags
        /// (their TagName) hold it, their count as "total", and of its other lists (such as "Tags") only theirs.
        /// </summary>
        public static string Search(JObject list, string key, string title, string[] args, Func<JToken, IEnumerable<JToken>> tags)
        {
            string keyword = (string)Request(args)["keyword"];
            return Keep(list, key, r => Holds(r[title], keyword) || tags(r).Any(t => Holds(t["TagName"], keyword)));
        }

        /// <summary>A module's list with only the rows kept, their count as "total", and of its other lists only theirs.</summary>
        public static string Keep(JObject list, string key, Func<JToken, bool> keep)
        {
            JArray kept = new JArray(list["query"].Where(keep));
            HashSet<string> ids = new HashSet<string>(kept.Select(r => (string)r[key]));
            foreach (JProperty other in list.Properties().Where(p => p.Name != "query" && p.Value is JArray).ToArray())
            {
                other.Value = new JArray(other.Value.Where(r => ids.Contains((string)r[key])));
            }
            list["total"] = kept.Count;
            list["query"] = kept;
            return list.ToString(Formatting.None);
        }

        /// <summary>
        /// Whether any of the reply files (names as for Table) or changed is newer than date, the date (to the second) of
        /// part 017's filter script: where none is, its command answers nothing new.
        /// </summary>
        public static bool Newer(Server server, JToken date, DateTime changed, params string[] names)
        {
            DateTime since;
            return !DateTime.TryParse((string)date, CultureInfo.InvariantCulture, DateTimeStyles.None, out since)
                || names.Select(n => File.GetLastWriteTime(server.DataFile("replies", n + ".json"))).Concat(new[] { changed }).Max() >= since.AddSeconds(1);
        }

        public static string Answer(int code, JToken msg)
        {
            return new JObject { ["code"] = code, ["msg"] = msg }.ToString(Formatting.None);
        }
    }
}
