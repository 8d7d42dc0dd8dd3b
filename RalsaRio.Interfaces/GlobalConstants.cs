using System;
using System.IO;

namespace RalsaRio.Interfaces
{
    /// <summary>
    /// Addresses and folders. The remote servers are on this machine; the folders are under the
    /// program's own folder and exist once this class is first used.
    /// </summary>
    public static class GlobalConstants
    {
        private static readonly string AppPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        private const string RemoteServer = "http://127.0.0.1:3050";

        public static readonly string AccountServiceURLPri = RemoteServer + "/AccountService/Service.asmx";
        public static readonly string ContentServiceURLPri = "http://127.0.0.1:3051/ContentService/Service.asmx";
        public static readonly string DownloadURL = RemoteServer + "/download.aspx";
        public static readonly string UploadURL = RemoteServer + "/upload.aspx";
        public static readonly string GetAuthCodeURL = RemoteServer + "/authcode.aspx";
        public static readonly string ResURL = RemoteServer + "/res/";

        /// <summary>Keep-alive period in milliseconds while a user is logged in, and for a visitor.</summary>
        public static readonly int CheckInterval = 5000;
        public static readonly int CheckIntervalVisitor = 5000;

        public static readonly string MiscPath = Folder("Misc");
        public static readonly string DataPath = Folder("Data");
        public static readonly string TempFilePath = Folder("Temp");
        public static readonly string ToolPath = Folder("Tools");
        public static readonly string QuestionFilePath = Folder("Question");
        public static readonly string BasePath = Folder("Users");
        public static readonly string FaceFilePath = Folder(Path.Combine("Misc", "face"));
        public static readonly string LoginFilePath = Path.Combine(AppPath, "login.dat");
        public static readonly string BookmarkFile = "\\bookmarks.dat";

        private static string Folder(string name)
        {
            string path = Path.Combine(AppPath, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
