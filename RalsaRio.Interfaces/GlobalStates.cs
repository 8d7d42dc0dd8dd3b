/*
 * Holds the process-wide login, connection and session values and the shared collections as static
 * properties without locking, so every part and thread reads and writes the same values. The
 * collections start as empty instances, so readers need no null check, though any setter may
 * replace them.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace RalsaRio.Interfaces
{
    /// <summary>The program's shared state.</summary>
    public static class GlobalStates
    {
        public static bool IsServerLogined { get; set; }
        public static bool IsActiveUser { get; set; }
        public static bool IsConnectServer { get; set; }

        /// <summary>Logged in to the server with an active account.</summary>
        public static bool IsActiveServerLogined
        {
            // True only when the login flag and the active-account flag are both set.
            get { return IsServerLogined && IsActiveUser; }
        }

        public static int WebServerPort { get; set; }

        /// <summary>The in-process web server, without a trailing slash.</summary>
        public static string WebServerUrl
        {
            get { return "http://127.0.0.1:" + WebServerPort; }
        }

        public static IWebProxy Proxy { get; set; }
        /// <summary>
        /// Every HttpClient built with this one container shares the cookies the server sets, such
        /// as the login session's.
        /// </summary>
        public static CookieContainer Cookies { get; set; } = new CookieContainer();
        public static string SessionID { get; set; }
        public static string LocalIP { get; set; }
        public static string LoginName { get; set; }
        public static string EnPassword { get; set; }
        public static string LoginJson { get; set; }
        public static int MemberID { get; set; }
        public static string NickName { get; set; }
        public static int Status { get; set; }
        public static DateTime VIPExpiredDate { get; set; }
        public static string CardNo { get; set; }
        public static DateTime LastLoginTime { get; set; }
        public static string UserDataPath { get; set; }
        public static string TeamJson { get; set; }
        public static int VIPState { get; set; }
        public static int VIPLevel { get; set; }

        public static List<Message> Messages { get; set; } = new List<Message>();
        public static List<Bookmark> Bookmarks { get; set; } = new List<Bookmark>();
        /// <summary>
        /// Keyed by DTaskData.MD5. The download threads write to this dictionary and the pool below
        /// without a lock.
        /// </summary>
        public static Dictionary<string, DTaskData> DTaskDatas { get; set; } = new Dictionary<string, DTaskData>();
        public static Dictionary<string, byte[]> AttPool { get; set; } = new Dictionary<string, byte[]>();
    }
}
