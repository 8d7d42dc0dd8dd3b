/*
 * Declares the data objects passed between parts (pushed messages, bookmarks and download tasks)
 * and HttpClient, a WebClient that attaches a given CookieContainer to every HTTP request. Clients
 * built with GlobalStates.Cookies therefore share one cookie session.
 */
using System;
using System.Net;

namespace RalsaRio.Interfaces
{
    /// <summary>A message pushed by the account server.</summary>
    public class Message
    {
        public int MsgID { get; set; }
        public int SenderID { get; set; }
        public string Sender { get; set; }
        public string SenderIP { get; set; }
        public DateTime SendTime { get; set; }
        public int MsgType { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public string TargetUrl { get; set; }
        public string Category { get; set; }
        public bool IsRead { get; set; }
    }

    /// <summary>
    /// The attribute lets the serializers of the runtime write Bookmark instances.
    /// </summary>
    [Serializable]
    public class Bookmark
    {
        public string Title { get; set; }
        public int Type { get; set; }
        public string Url { get; set; }
    }

    /// <summary>A download task of the download centre.</summary>
    public class DTaskData
    {
        public string URL { get; set; }
        /// <summary>
        /// The download centre uses this value as the key for DTaskDatas and AttPool and to build
        /// the file path, so it needs at least two characters.
        /// </summary>
        public string MD5 { get; set; }
        public bool IsPool { get; set; }
        public int ModuleId { get; set; }
        public string ModuleName { get; set; }
        public bool IsEncrypt { get; set; }
        public string FileName { get; set; }
        public string Name { get; set; }
        public string CaseId { get; set; }
        public string CaseTitle { get; set; }
        /// <summary>
        /// State, Percentage and Size are written by the download thread while other threads read
        /// them.
        /// </summary>
        public DTaskState State { get; set; }
        public int Percentage { get; set; }
        public long Size { get; set; }
    }

    /// <summary>A WebClient that sends the session's cookies.</summary>
    public class HttpClient : WebClient
    {
        private readonly CookieContainer cookies;

        public HttpClient(CookieContainer cookies)
        {
            this.cookies = cookies;
        }

        /// <summary>
        /// WebClient builds a new request for each call, so the container is set here every time.
        /// Requests that are not HTTP pass through unchanged.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            HttpWebRequest http = request as HttpWebRequest;
            if (http != null)
            {
                http.CookieContainer = cookies;
            }
            return request;
        }
    }
}
