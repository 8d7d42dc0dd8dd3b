// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace RemoteServer
{
    /// <summary>One client, known by its cookie from ConnectServer on.</summary>
    public class Session
    {
        /// <summary>The session id: the cipher key of this client's arguments and replies.</summary>
        public string Key;

        /// <summary>The signed-in user's file from data/users, null for a visitor.</summary>
        public JObject User;

        /// <summary>Set when the same user signs in from another session; the next KeepAlive answers "-99".</summary>
        public bool LoggedInElsewhere;

        /// <summary>The code of the last captcha image sent to this client.</summary>
        public string AuthCode;

        /// <summary>Whether code is that of the last captcha image sent to this client.</summary>
        public bool IsAuthCode(JToken code)
        {
            return AuthCode != null && AuthCode == (string)code;
        }
    }

    /// <summary>
    /// The account (port 3050) and content (3051) SOAP services, the update service and the plain HTTP
    /// download, upload, captcha and resource URLs, all over one data folder.
    /// </summary>
    public partial class Server
    {
        private const string CookieName = "RemoteSession";

        /// <summary>Purchases and permissions: refused unless a test has called Permit.</summary>
        private static readonly Regex Guarded = new Regex(@"^Check\w*Permission$|^CheckCanDownload$|^DownloadShareAtt$|Payment$|^Recharge|VIP|Buy|Purchase");

        /// <summary>The commands of part 017's filter scripts that answer their file, sent the date of the program's script.</summary>
        private static readonly Regex Refreshed = new Regex(@"^Get\w*Cate(gory)?$|^GetMessageType$");

        /// <summary>Download types whose files the program decrypts (the case attachments have no type).</summary>
        private static readonly string[] EncryptedTypes = { "case", "material", "pattern" };

        public readonly string DataPath;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly HashSet<string> permitted = new HashSet<string>();
        private readonly Dictionary<string, JObject> members = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The code of the last captcha image drawn, for a test to type it.</summary>
        public string LastAuthCode { get; private set; }

        public Server(string dataPath)
        {
            DataPath = Path.GetFullPath(dataPath);
            foreach (string folder in new[] { "users", "replies", "messages", "update", "files", "uploads", "res" })
            {
                Directory.CreateDirectory(Path.Combine(DataPath, folder));
            }
            listener.Prefixes.Add("http://127.0.0.1:3050/");
            listener.Prefixes.Add("http://127.0.0.1:3051/");
        }

        /// <summary>
        /// Accepts with callbacks, not a thread waiting in GetContext: under Mono such a thread
        /// does not wake when the listener closes and crashes the unloading of the tests' domain.
        /// </summary>
        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(Accept, null);
        }

        private void Accept(IAsyncResult result)
        {
            try
            {
                HttpListenerContext context = listener.EndGetContext(result);
                listener.BeginGetContext(Accept, null);
                Handle(context);
            }
            catch
            {
                // The listener has stopped.
            }
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>Lets a purchase or permission command answer its reply file instead of its refusal.</summary>
        public void Permit(string module, string command)
        {
            lock (permitted)
            {
                permitted.Add(module + "/" + command);
            }
        }

        public void Forbid(string module, string command)
        {
            lock (permitted)
            {
                permitted.Remove(module + "/" + command);
            }
        }

        public bool IsPermitted(string module, string command)
        {
            lock (permitted)
            {
                return permitted.Contains(module + "/" + command);
            }
        }

        /// <summary>
        /// Every member of data/users, each read once: what the commands change stays in memory,
        /// but for a new password (SavePassword).
        /// </summary>
        public JObject[] Members()
        {
            lock (members)
            {
                foreach (string file in Directory.GetFiles(Path.Combine(DataPath, "users"), "*.json"))
                {
                    if (!members.ContainsKey(Path.GetFileNameWithoutExtension(file)))
                    {
                        members[Path.GetFileNameWithoutExtension(file)] = JObject.Parse(File.ReadAllText(file));
                    }
                }
                return members.Values.ToArray();
            }
        }

        /// <summary>The member of this login name, or null.</summary>
        public JObject Member(string loginName)
        {
            return Members().FirstOrDefault(m => string.Equals((string)m["LoginName"], loginName, StringComparison.OrdinalIgnoreCase));
        }

        public JObject Member(JToken memberId)
        {
            return Members().FirstOrDefault(m => (string)m["MemberID"] == (string)memberId);
        }

        /// <summary>A new member (a registration), kept in memory only.</summary>
        public void AddMember(JObject member)
        {
            lock (members)
            {
                members[(string)member["LoginName"]] = member;
            }
        }

        /// <summary>Sets the member's password (MD5 hex) and saves it in his file of the data copy.</summary>
        public void SavePassword(JObject member, JToken password)
        {
            string file = DataFile("users", (string)member["LoginName"] + ".json");
            JObject saved = JObject.Parse(File.ReadAllText(file));
            member["Password"] = saved["Password"] = password;
            File.WriteAllText(file, saved.ToString());
        }

        /// <summary>A file under data/folder, or null for a path that leaves that folder.</summary>
        public string DataFile(string folder, string relative)
        {
            string root = Path.Combine(DataPath, folder);
            string file = Path.GetFullPath(Path.Combine(root, (relative ?? "").Replace('\\', '/').TrimStart('/')));
            return file.StartsWith(root + Path.DirectorySeparatorChar) ? file : null;
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            // Closing each connection leaves no socket waiting when the server stops.
            response.KeepAlive = false;
            try
            {
                string path = context.Request.Url.AbsolutePath.ToLowerInvariant();
                Session session = FindSession(context.Request);
                if (path.EndsWith(".asmx"))
                {
                    Soap(context, session);
                }
                else if (path == "/download.aspx")
                {
                    NameValueCollection query = context.Request.QueryString;
                    string type = string.IsNullOrEmpty(query["type"]) ? "case" : query["type"];
                    Console.WriteLine("download " + type + " " + query["path"]);
                    string file = DataFile("files", type + "/" + query["path"]);
                    // What the program uploaded (e.g. a question's attachment) downloads again.
                    string uploaded = DataFile("uploads", type + "/" + query["path"]);
                    if (file != null && !File.Exists(file) && uploaded != null && File.Exists(uploaded))
                    {
                        file = uploaded;
                    }
                    // A media attachment, kept with its extension, goes as it is: the player streams it while it downloads.
                    string media = file == null || File.Exists(file) || !Directory.Exists(Path.GetDirectoryName(file)) ? null
                        : Directory.GetFiles(Path.GetDirectoryName(file), Path.GetFileName(file) + ".*").FirstOrDefault();
                    SendFile(response, media ?? file, media == null && EncryptedTypes.Contains(type));
                }
                else if (path == "/upload.aspx")
                {
                    Upload(context, session);
                }
                else if (path == "/authcode.aspx")
                {
                    AuthCode(response, session);
                }
                else if (path.StartsWith("/res/"))
                {
                    string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring(5));
                    string file = DataFile("res", relative);
                    // What the program uploaded (a member's new face) shows too.
                    SendFile(response, file != null && !File.Exists(file) ? DataFile("uploads", relative) : file, false);
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                response.StatusCode = 500;
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch
                {
                }
            }
        }

        private Session FindSession(HttpListenerRequest request)
        {
            Cookie cookie = request.Cookies[CookieName];
            Session session = null;
            lock (sessions)
            {
                if (cookie != null)
                {
                    sessions.TryGetValue(cookie.Value, out session);
                }
            }
            return session;
        }

        private Session NewSession(HttpListenerResponse response)
        {
            string token = Guid.NewGuid().ToString("N");
            Session session = new Session { Key = Guid.NewGuid().ToString("N") };
            lock (sessions)
            {
                sessions[token] = session;
            }
            response.AppendHeader("Set-Cookie", CookieName + "=" + token + "; path=/");
            return session;
        }

        private static void Write(HttpListenerResponse response, byte[] data, string contentType)
        {
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }

        private static void SendFile(HttpListenerResponse response, string file, bool encrypt)
        {
            if (file == null || !File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            byte[] data = File.ReadAllBytes(file);
            // An unencrypted .htm/.html page (e.g. a course's under res/) is shown, not downloaded.
            string type = !encrypt && Path.GetExtension(file).StartsWith(".htm") ? "text/html; charset=utf-8" : "application/octet-stream";
            Write(response, encrypt ? Cipher.Transform(data, Cipher.DefaultKey, true) : data, type);
        }

        /// <summary>
        /// Saves the first file of a multipart upload under data/uploads/path, named by the query's
        /// filename or else its own; overwrite=false keeps a file already there. A face (path=face) that a
        /// signed-in session uploads becomes his Face.
        /// </summary>
        private void Upload(HttpListenerContext context, Session session)
        {
            NameValueCollection query = context.Request.QueryString;
            byte[] body;
            using (MemoryStream stream = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(stream);
                body = stream.ToArray();
            }
            Encoding bytes = Encoding.GetEncoding(28591);
            string text = bytes.GetString(body);
            string boundary = "--" + context.Request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            int start = text.IndexOf("\r\n\r\n") + 4;
            int end = text.IndexOf("\r\n" + boundary, start);
            string original = Encoding.UTF8.GetString(bytes.GetBytes(Regex.Match(text.Substring(0, start), "filename=\"([^\"]*)\"").Groups[1].Value));
            string name = string.IsNullOrEmpty(query["filename"]) ? Path.GetFileName(original) : query["filename"];
            string file = DataFile("uploads", query["path"] + "/" + name);
            if (file == null || start < 4 || end < 0)
            {
                context.Response.StatusCode = 400;
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (!File.Exists(file) || !"false".Equals(query["overwrite"], StringComparison.OrdinalIgnoreCase))
            {
                File.WriteAllBytes(file, body.Skip(start).Take(end - start).ToArray());
            }
            if (session?.User != null && "face".Equals(query["path"], StringComparison.OrdinalIgnoreCase))
            {
                session.User["Face"] = name;
            }
            Console.WriteLine("upload " + file);
            // A picture (type=0) goes into a post as it is: its download address.
            string answer = query["type"] == "0" ? context.Request.Url.GetLeftPart(UriPartial.Authority) + "/download.aspx?type=" + query["path"] + "&path=" + name : query["path"] + "/" + name;
            Write(context.Response, Encoding.UTF8.GetBytes(answer), "text/plain");
        }

        /// <summary>A captcha image of four digits, which the session keeps to check.</summary>
        private void AuthCode(HttpListenerResponse response, Session session)
        {
            string code = LastAuthCode = new Random().Next(1000, 10000).ToString();
            if (session != null)
            {
                session.AuthCode = code;
            }
            using (Bitmap image = new Bitmap(60, 22))
            using (Graphics graphics = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericMonospace, 12))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                graphics.DrawString(code, font, Brushes.Black, 4, 2);
                image.Save(stream, ImageFormat.Png);
                Write(response, stream.ToArray(), "image/png");
            }
        }

        /// <summary>
        /// The reply to a data request: the time for GetServerTime, a handler method RemoteServer.Modules.Module.Command(server,
        /// session, args) if one is written, else data/replies/Module/Command.json with {state},
        /// {arg0}…, {LoginName}, {MemberID} and {NickName} filled in, or where Command is a folder
        /// data/replies/Module/Command/value.json for the first value in args[0]; null when there is none.
        /// A purchase or permission, or a command that has a Command.denied.json, answers that
        /// refusal unless Permit was called for it.
        /// </summary>
        public string Reply(Session session, int state, string module, string command, string[] args)
        {
            if (string.IsNullOrEmpty(module) && command == "GetServerTime")
            {
                return DateTime.Now.ToString("s");
            }
            string name = (string.IsNullOrEmpty(module) ? "" : module + "/") + command;
            string file = DataFile("replies", name + ".json");
            if (file == null)
            {
                return null;
            }
            string denied = Path.ChangeExtension(file, ".denied.json");
            if ((Guarded.IsMatch(command) || File.Exists(denied)) && !IsPermitted(module, command))
            {
                return File.Exists(denied) ? File.ReadAllText(denied) : "{\"code\":0,\"msg\":\"not permitted\"}";
            }
            MethodInfo handler = Type.GetType("RemoteServer.Modules." + module)?.GetMethod(command, BindingFlags.Public | BindingFlags.Static);
            if (handler != null)
            {
                return (string)handler.Invoke(null, new object[] { this, session, args });
            }
            if (Directory.Exists(Path.ChangeExtension(file, null)))
            {
                // One reply per item: named by the first value of the request's JSON.
                file = DataFile("replies", name + "/" + JObject.Parse(args[0]).Properties().First().Value + ".json") ?? file;
            }
            if (!File.Exists(file))
            {
                Console.WriteLine("  no reply: " + file);
                return null;
            }
            if (Refreshed.IsMatch(command) && !Tables.Newer(this, args.FirstOrDefault(), DateTime.MinValue, name))
            {
                return null;
            }
            string reply = File.ReadAllText(file).Replace("{state}", state.ToString());
            for (int i = 0; i < args.Length; i++)
            {
                reply = reply.Replace("{arg" + i + "}", args[i]);
            }
            foreach (string field in new[] { "LoginName", "MemberID", "NickName" })
            {
                reply = reply.Replace("{" + field + "}", (string)session?.User?[field]);
            }
            return reply;
        }

        /// <summary>The message files meant for this session: no "To", or "To" its user's login name.</summary>
        private List<KeyValuePair<string, JObject>> Messages(Session session)
        {
            List<KeyValuePair<string, JObject>> messages = new List<KeyValuePair<string, JObject>>();
            foreach (string file in Directory.GetFiles(Path.Combine(DataPath, "messages"), "*.json"))
            {
                try
                {
                    JObject message = JObject.Parse(File.ReadAllText(file));
                    string to = (string)message["To"];
                    if (string.IsNullOrEmpty(to) || string.Equals(to, (string)session.User?["LoginName"], StringComparison.OrdinalIgnoreCase))
                    {
                        messages.Add(new KeyValuePair<string, JObject>(file, message));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("  skipped " + file + ": " + ex.Message);
                }
            }
            return messages.OrderBy(m => (int)m.Value["MsgID"]).ToList();
        }

        /// <summary>
        /// The signed-in member's messages, null for a visitor: each message file meant for him is kept
        /// in his data (with IsRead) from the first time KeepAlive or a message command sees it.
        /// </summary>
        public JArray Inbox(Session session)
        {
            JObject member = session.User;
            if (member == null)
            {
                return null;
            }
            lock (member)
            {
                JArray inbox = (JArray)member["messages"] ?? (JArray)(member["messages"] = new JArray());
                foreach (JObject message in Messages(session).Select(m => m.Value).Where(m => inbox.All(k => (int)k["MsgID"] != (int)m["MsgID"])))
                {
                    JObject kept = (JObject)message.DeepClone();
                    kept.Remove("To");
                    kept["IsRead"] = false;
                    inbox.Add(kept);
                }
                return inbox;
            }
        }
    }
}
