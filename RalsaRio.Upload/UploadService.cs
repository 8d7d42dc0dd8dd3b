using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;

namespace RalsaRio.Upload
{
    /// <summary>
    /// Uploads files one after another in the background, publishing ShowStartUploadMsg (file name)
    /// for each and ShowEndUploadMsg when none is left. The uploads not done are kept in the signed-in
    /// user's folder, and LoadUploadTask takes them up after the next sign-in.
    /// </summary>
    public class UploadService : IUploadService
    {
        /// <summary>Appended to GlobalStates.UserDataPath, like GlobalConstants.BookmarkFile.</summary>
        private const string PendingFile = "\\uploads.json";

        /// <summary>Each task is { local file, upload URL }.</summary>
        private readonly List<string[]> queue = new List<string[]>();
        private readonly List<string[]> failed = new List<string[]>();
        private bool uploading;

        public void AddUploadTask(string localFile, string uploadUrl)
        {
            lock (queue)
            {
                queue.Add(new[] { localFile, uploadUrl });
                Save();
                if (uploading)
                {
                    return;
                }
                uploading = true;
            }
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public void LoadUploadTask()
        {
            string file = GlobalStates.UserDataPath + PendingFile;
            if (string.IsNullOrEmpty(GlobalStates.UserDataPath) || !File.Exists(file))
            {
                return;
            }
            List<string[]> tasks = JsonConvert.DeserializeObject<List<string[]>>(File.ReadAllText(file));
            lock (queue)
            {
                failed.Clear();
            }
            foreach (string[] task in tasks)
            {
                bool queued;
                lock (queue)
                {
                    queued = queue.Any(t => t[0] == task[0] && t[1] == task[1]);
                }
                if (!queued)
                {
                    AddUploadTask(task[0], task[1]);
                }
            }
        }

        private void Run()
        {
            while (true)
            {
                string[] task;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        uploading = false;
                        break;
                    }
                    task = queue[0];
                }
                GlobalServices.EventService.PublishEvent("ShowStartUploadMsg", Path.GetFileName(task[0]));
                try
                {
                    using (HttpClient client = new HttpClient(GlobalStates.Cookies))
                    {
                        client.Proxy = GlobalStates.Proxy;
                        client.UploadFile(task[1], task[0]);
                    }
                }
                catch (Exception ex)
                {
                    GlobalServices.CommonService.WriteLog(ex);
                    // A file that still exists is tried again after the next sign-in.
                    if (File.Exists(task[0]))
                    {
                        lock (queue)
                        {
                            failed.Add(task);
                        }
                    }
                }
                lock (queue)
                {
                    queue.Remove(task);
                    Save();
                }
            }
            GlobalServices.EventService.PublishEvent("ShowEndUploadMsg");
        }

        /// <summary>Keeps the uploads not done in the signed-in user's folder.</summary>
        private void Save()
        {
            if (!string.IsNullOrEmpty(GlobalStates.UserDataPath))
            {
                File.WriteAllText(GlobalStates.UserDataPath + PendingFile, JsonConvert.SerializeObject(queue.Concat(failed)));
            }
        }
    }
}
