// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.BZip2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteServer
{
    /// <summary>The SOAP 1.1 methods of the account, content and update services, as the program's proxies call them.</summary>
    public partial class Server
    {
        private static readonly XNamespace SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";

        /// <summary>The fields of a member's file that LoginOn answers as his memberinfo.</summary>
        private static readonly string[] MemberInfo = { "LoginName", "MemberID", "NickName", "Status", "LastLoginTime", "VIPState", "VIPExpiredDate", "VIPLevel" };

        private static readonly string[] QuizMethods = { "GetQuizList", "GetOneQuizInfo", "GetQuizRelatedCase", "GetQuizQuestAnswer",
            "SubmitQuizQuestAnswer", "GetQuizCommentInfo", "GetQuizRecommendCase", "UpdateQuizUserScoreRate" };

        private void Soap(HttpListenerContext context, Session session)
        {
            XElement call = XDocument.Load(context.Request.InputStream).Root.Element(SoapNs + "Body").Elements().First();
            string method = call.Name.LocalName;
            Func<string, string> text = name =>
            {
                XElement element = call.Elements().FirstOrDefault(e => e.Name.LocalName == name);
                return element == null || element.Attribute(Xsi + "nil") != null ? null : element.Value;
            };
            XElement body;
            try
            {
                object result = Call(context, session, method, text, call);
                body = new XElement(Tempuri + (method + "Response"), result == null ? null : Element(Tempuri + (method + "Result"), result, false));
            }
            catch (Exception ex)
            {
                Console.WriteLine(method + " failed: " + ex);
                context.Response.StatusCode = 500;
                body = new XElement(SoapNs + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message));
            }
            XElement envelope = new XElement(SoapNs + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", SoapNs), new XAttribute(XNamespace.Xmlns + "xsi", Xsi), new XAttribute(XNamespace.Xmlns + "xsd", Xsd),
                new XElement(SoapNs + "Body", body));
            Write(context.Response, Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting)), "text/xml; charset=utf-8");
        }

        /// <summary>A result element; an object[] holds anyType items, which carry their xsi:type.</summary>
        private static XElement Element(XName name, object value, bool typed)
        {
            XElement element = new XElement(name);
            object[] items = value as object[];
            if (items != null)
            {
                element.Add(typed ? new XAttribute(Xsi + "type", "ArrayOfAnyType") : null, items.Select(item => Element(Tempuri + "anyType", item, true)));
                return element;
            }
            if (typed)
            {
                element.Add(new XAttribute(Xsi + "type", "xsd:" + (value is byte[] ? "base64Binary" : value is int ? "int" : value is bool ? "boolean" : "string")));
            }
            element.Value = value is byte[] ? Convert.ToBase64String((byte[])value) : value is bool ? ((bool)value ? "true" : "false") : value.ToString();
            return element;
        }

        private object Call(HttpListenerContext context, Session session, string method, Func<string, string> text, XElement call)
        {
            string service = context.Request.Url.AbsolutePath.Split('/')[1];
            if (method == "ConnectServer")
            {
                session = NewSession(context.Response);
                Console.WriteLine(service + " ConnectServer from " + text("ip"));
                return Cipher.Encrypt(session.Key, Cipher.DefaultKey);
            }
            if (method == "CanConnectServer")
            {
                return true;
            }
            if (method == "GetUpdateFileList")
            {
                string root = Path.Combine(DataPath, "update");
                Console.WriteLine(service + " GetUpdateFileList " + text("cfgFile"));
                return Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                    .Select(f => (object)new object[] { f.Substring(root.Length + 1).Replace('/', '\\'), File.GetLastWriteTime(f).ToString("yyyy-MM-dd HH:mm:ss"), true })
                    .ToArray();
            }
            if (method == "GetWantedFileByCfg")
            {
                string file = DataFile("update", text("fileName"));
                Console.WriteLine(service + " GetWantedFileByCfg " + file);
                byte[] data = File.ReadAllBytes(file);
                using (MemoryStream stream = new MemoryStream())
                {
                    using (BZip2OutputStream bzip2 = new BZip2OutputStream(stream))
                    {
                        bzip2.IsStreamOwner = false;
                        bzip2.Write(data, 0, data.Length);
                    }
                    return new object[] { stream.ToArray(), File.GetLastWriteTime(file).ToString("yyyy-MM-dd HH:mm:ss"), data.Length };
                }
            }
            if (session == null)
            {
                // An unknown session (none yet, or this stand-in restarted) gets no answer, so the
                // program connects again.
                Console.WriteLine(service + " " + method + " without a session");
                return null;
            }
            if (QuizMethods.Contains(method))
            {
                Console.WriteLine(service + " " + method + " " + text("json"));
                return Reply(session, 1, "Quiz", method, new[] { text("json") });
            }
            switch (method)
            {
                case "KeepAlive":
                    if (session.LoggedInElsewhere)
                    {
                        session.LoggedInElsewhere = false;
                        return Cipher.Encrypt("-99", session.Key);
                    }
                    Inbox(session);
                    return Cipher.Encrypt(new JObject { ["query"] = new JArray(Messages(session).Select(m => m.Value)) }.ToString(Formatting.None), session.Key);
                case "AcceptMessages":
                    int id = int.Parse(text("id"));
                    Console.WriteLine(service + " AcceptMessages " + id);
                    foreach (var message in Messages(session).Where(m => (int)m.Value["MsgID"] <= id))
                    {
                        File.Delete(message.Key);
                    }
                    return null;
                case "LoginOn":
                    return Cipher.Encrypt(LoginOn(session, Cipher.Decrypt(text("json"), session.Key)).ToString(Formatting.None), session.Key);
                case "Logout":
                    Console.WriteLine(service + " Logout " + session.User?["LoginName"]);
                    session.User = null;
                    return "{\"code\":1}";
                case "RequestData":
                    int state = int.Parse(text("state"));
                    XElement argsElement = call.Elements().FirstOrDefault(e => e.Name.LocalName == "args");
                    string[] args = argsElement == null ? new string[0]
                        : argsElement.Elements().Select(e => e.Attribute(Xsi + "nil") != null ? null : Cipher.Decrypt(e.Value, session.Key)).ToArray();
                    Console.WriteLine(service + " RequestData state=" + state + " " + text("module") + "/" + text("command") + " " + string.Join(" | ", args));
                    return Cipher.Encrypt(Reply(session, state, text("module"), text("command"), args), session.Key);
            }
            throw new InvalidOperationException("no method " + method);
        }

        /// <summary>
        /// Checks the login name and password (MD5 hex) against data/users, msg 2 for an account not activated (Status 0);
        /// a new sign-in of the same user ends the old one's.
        /// </summary>
        private JObject LoginOn(Session session, string json)
        {
            Console.WriteLine("LoginOn " + json);
            JObject request = JObject.Parse(json);
            JObject user = Member((string)request["LoginName"]);
            if (user == null || !string.Equals((string)user["Password"], (string)request["Password"], StringComparison.OrdinalIgnoreCase))
            {
                return new JObject { ["msg"] = 0, ["result"] = new JObject() };
            }
            if ((int?)user["Status"] == 0)
            {
                // Registered, not activated yet (the activation mail is not sent here).
                return new JObject { ["msg"] = 2, ["result"] = new JObject() };
            }
            lock (sessions)
            {
                foreach (Session other in sessions.Values.Where(s => s != session && (string)s.User?["LoginName"] == (string)user["LoginName"]))
                {
                    other.User = null;
                    other.LoggedInElsewhere = true;
                }
            }
            session.User = user;
            JObject info = new JObject(MemberInfo.Select(field => new JProperty(field, user[field])));
            // A VIP level is bought: nobody has one here.
            info["VIPState"] = 0;
            info["VIPLevel"] = 0;
            return new JObject { ["msg"] = 1, ["result"] = new JObject { ["memberinfo"] = new JArray(info), ["memberteams"] = user["memberteams"] ?? new JArray() } };
        }
    }
}
