// Stand-in for the outside HttpServer library (not served by any registry), written from its callers
// in 019 (Start.cs, AttModule.cs) and the controllers and models of 001-018: only the members they use.
// This file: listening (on System.Net.HttpListener), one request and its buffered response, parameters.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using HttpServer.Headers;

namespace HttpServer
{
    /// <summary>Listens on one address and port and hands each request, on its own thread, to the server.</summary>
    public class HttpListener
    {
        private readonly System.Net.HttpListener listener = new System.Net.HttpListener();

        public static HttpListener Create(IPAddress address, int port)
        {
            HttpListener result = new HttpListener();
            result.listener.Prefixes.Add("http://" + (address.Equals(IPAddress.Any) ? "*" : address.ToString()) + ":" + port + "/");
            return result;
        }

        /// <summary>
        /// Throws when the port is taken. Accepts with callbacks, not a thread waiting in GetContext:
        /// under Mono such a thread does not wake when the listener stops.
        /// </summary>
        internal void Start(WaitCallback process)
        {
            listener.Start();
            listener.BeginGetContext(Accept, process);
        }

        private void Accept(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(Accept, result.AsyncState);
            }
            catch
            {
                return; // stopped
            }
            ((WaitCallback)result.AsyncState)(context);
        }

        public void Stop()
        {
            listener.Stop();
        }
    }

    public enum ProcessingResult
    {
        /// <summary>Not this module's request: the next module or the controllers get it.</summary>
        Continue,
        /// <summary>Handled: the response is sent as it stands.</summary>
        Abort
    }

    public interface IHttpContext
    {
        /// <summary>The connection, for writing after the headers are sent.</summary>
        Stream Stream { get; }
    }

    public interface IRequest
    {
        Uri Uri { get; }
        IParameterCollection QueryString { get; }
        HttpFileCollection Files { get; }
    }

    public interface IResponse
    {
        /// <summary>Buffered; sent when the request is done, unless the headers went out already.</summary>
        Stream Body { get; }
        ContentTypeHeader ContentType { get; set; }
        ContentLengthHeader ContentLength { get; }
        HttpStatusCode Status { get; set; }
        string Reason { get; set; }
        Encoding Encoding { get; }
    }

    public class RequestContext
    {
        internal RequestContext(HttpContext context)
        {
            HttpContext = context;
            Request = context;
            Response = context;
        }

        public IHttpContext HttpContext { get; }
        public IRequest Request { get; }
        public IResponse Response { get; }
    }

    public class ErrorPageEventArgs : EventArgs
    {
        internal ErrorPageEventArgs(HttpContext context, Exception exception)
        {
            Request = context;
            Response = context;
            Exception = exception;
        }

        public IRequest Request { get; }
        public IResponse Response { get; }
        public Exception Exception { get; }
        public bool IsHandled { get; set; }
    }

    public interface IParameter
    {
        string Name { get; }
        string Value { get; }
    }

    public interface IParameterCollection : IEnumerable<IParameter>
    {
        /// <summary>The value, or null when there is none.</summary>
        string this[string name] { get; }
        bool Exists(string name);
    }

    internal class Parameter : IParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    internal class ParameterCollection : List<IParameter>, IParameterCollection
    {
        public string this[string name]
        {
            get { return Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value; }
        }

        public bool Exists(string name)
        {
            return this[name] != null;
        }

        public void Add(NameValueCollection values)
        {
            foreach (string name in values)
            {
                Add(new Parameter { Name = name, Value = values[name] });
            }
        }
    }

    /// <summary>An uploaded file, saved to a temporary file.</summary>
    public class HttpFile
    {
        public string Name { get; set; }
        public string OriginalFileName { get; set; }
        public string TempFileName { get; set; }
    }

    public class HttpFileCollection : List<HttpFile>
    {
        public HttpFile this[string name]
        {
            get { return Find(f => f.Name == name); }
        }
    }

    /// <summary>One request: its query, form fields and files, and its response.</summary>
    internal class HttpContext : IHttpContext, IRequest, IResponse
    {
        private readonly HttpListenerContext listener;
        private readonly MemoryStream body = new MemoryStream();
        private bool headersSent;

        public HttpContext(HttpListenerContext listener)
        {
            this.listener = listener;
        }

        public ParameterCollection Parameters { get; } = new ParameterCollection();
        public Uri Uri => listener.Request.Url;
        public IParameterCollection QueryString { get; } = new ParameterCollection();
        public HttpFileCollection Files { get; } = new HttpFileCollection();
        public Stream Stream => listener.Response.OutputStream;
        public Stream Body => body;
        public ContentTypeHeader ContentType { get; set; }
        public ContentLengthHeader ContentLength { get; } = new ContentLengthHeader();
        public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;
        public string Reason { get; set; } = "OK";
        public Encoding Encoding => Encoding.UTF8;

        /// <summary>Parameters are the query string, then the urlencoded or multipart form fields.</summary>
        public void Read()
        {
            ((ParameterCollection)QueryString).Add(HttpUtility.ParseQueryString(Uri.Query.TrimStart('?')));
            Parameters.AddRange(QueryString);
            string type = listener.Request.ContentType ?? "";
            if (type.StartsWith("application/x-www-form-urlencoded"))
            {
                Parameters.Add(HttpUtility.ParseQueryString(new StreamReader(listener.Request.InputStream).ReadToEnd()));
            }
            else if (type.StartsWith("multipart/form-data"))
            {
                // Latin-1 keeps every byte as one char, so files come through unchanged.
                Encoding bytes = Encoding.GetEncoding(28591);
                MemoryStream data = new MemoryStream();
                listener.Request.InputStream.CopyTo(data);
                string boundary = "--" + type.Substring(type.IndexOf("boundary=") + 9).Trim('"');
                foreach (string part in bytes.GetString(data.ToArray()).Split(new[] { boundary }, StringSplitOptions.None))
                {
                    int end = part.IndexOf("\r\n\r\n");
                    if (end < 0)
                    {
                        continue;
                    }
                    string head = part.Substring(0, end);
                    string value = part.Substring(end + 4, part.Length - end - 6);
                    string name = Attribute(head, "name"), file = Attribute(head, "filename");
                    if (file == null)
                    {
                        Parameters.Add(new Parameter { Name = name, Value = Encoding.GetString(bytes.GetBytes(value)) });
                    }
                    else if (file != "")
                    {
                        HttpFile upload = new HttpFile { Name = name, OriginalFileName = Encoding.GetString(bytes.GetBytes(file)), TempFileName = Path.GetTempFileName() };
                        File.WriteAllBytes(upload.TempFileName, bytes.GetBytes(value));
                        Files.Add(upload);
                    }
                }
            }
        }

        private static string Attribute(string head, string name)
        {
            Match match = Regex.Match(head, "; " + name + "=\"([^\"]*)\"");
            return match.Success ? match.Groups[1].Value : null;
        }

        public void Write(string text)
        {
            byte[] data = Encoding.GetBytes(text ?? "");
            body.Write(data, 0, data.Length);
        }

        public void Redirect(string url)
        {
            Status = HttpStatusCode.Redirect;
            Reason = "Found";
            listener.Response.RedirectLocation = url;
        }

        public void SendHeaders(long length)
        {
            headersSent = true;
            listener.Response.StatusCode = (int)Status;
            listener.Response.StatusDescription = Reason;
            listener.Response.ContentType = ContentType?.Value ?? "text/html; charset=utf-8";
            listener.Response.ContentLength64 = length;
        }

        /// <summary>Sends the buffered response, or only ends one that was streamed.</summary>
        public void Send()
        {
            if (!headersSent)
            {
                SendHeaders(body.Length);
                body.WriteTo(listener.Response.OutputStream);
            }
            listener.Response.Close();
        }
    }
}

namespace HttpServer.Headers
{
    public class ContentTypeHeader
    {
        public ContentTypeHeader(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class ContentLengthHeader
    {
        public long Value { get; set; }
    }
}

namespace HttpServer.Messages
{
    public class ResponseWriter
    {
        /// <summary>Sends the status and headers, with the length from response.ContentLength; the body follows on context.Stream.</summary>
        public void SendHeaders(IHttpContext context, IResponse response)
        {
            ((HttpContext)context).SendHeaders(response.ContentLength.Value);
        }
    }
}

namespace HttpServer.Modules
{
    public interface IModule
    {
        ProcessingResult Process(RequestContext context);
    }
}
