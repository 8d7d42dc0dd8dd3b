/*
 * Runs each download on its own background thread, streaming the URL into a .part file under
 * DataPath and moving it into place at the end. AddDownloadTask registers the key in running,
 * resets the task and publishes it in GlobalStates.DTaskDatas before the thread starts. Download
 * then updates State, Size and Percentage on that same object, so readers of DTaskDatas see the
 * progress. CancelDownloadTask only raises the flag, which the loop checks once per chunk. The
 * finally block removes the key, so a later AddDownloadTask for that key starts afresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;

namespace RalsaRio.DownloadCenter
{
    /// <summary>
    /// Downloads the tasks' files in the background into DataPath\&lt;first two letters of the key&gt;\&lt;key&gt;
    /// (the key is DTaskData.MD5), keeping GlobalStates.DTaskDatas[key] and, for a pooled task,
    /// GlobalStates.AttPool[key] current.
    /// </summary>
    public class DownloadCenterService : IDownloadCenterService
    {
        /// <summary>The tasks downloading now, by key; a task set here is cancelled.</summary>
        private readonly Dictionary<string, bool> running = new Dictionary<string, bool>();

        /// <summary>1 for a new download, 0 for one already downloading (it goes on), -1 for an error.</summary>
        public int AddDownloadTask(DTaskData task)
        {
            try
            {
                // The first two characters of the key become the subfolder, so key "ab12…" goes to
                // DataPath\ab\ab12…. A null key, or one shorter than two characters, throws here
                // before anything is registered and ends in -1.
                string path = Path.Combine(GlobalConstants.DataPath, task.MD5.Substring(0, 2), task.MD5);
                // The check and the insert share one lock, so two calls for the same key cannot
                // both start a thread. The value false means not cancelled.
                lock (running)
                {
                    if (running.ContainsKey(task.MD5))
                    {
                        return 0;
                    }
                    running[task.MD5] = false;
                }
                task.State = DTaskState.NotStarted;
                task.Percentage = 0;
                // Replaces any earlier task object under this key, such as a completed or failed
                // one.
                GlobalStates.DTaskDatas[task.MD5] = task;
                if (task.IsPool)
                {
                    // An empty array lets readers find the key in the pool before the first chunk
                    // arrives.
                    GlobalStates.AttPool[task.MD5] = new byte[0];
                }
                Thread thread = new Thread(() => Download(task, path));
                // A background thread does not keep the process alive when the program exits.
                thread.IsBackground = true;
                thread.Start();
                return 1;
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return -1;
            }
        }

        public void CancelDownloadTask(string md5)
        {
            lock (running)
            {
                // An unknown or already finished key is ignored. Cancelling takes effect at the
                // next chunk, not during a Read that is still blocked.
                if (running.ContainsKey(md5))
                {
                    running[md5] = true;
                }
            }
        }

        /// <summary>
        /// The file is written beside its place and moved there when complete, so that it exists
        /// only whole; a failed or cancelled download leaves nothing.
        /// </summary>
        private void Download(DTaskData task, string path)
        {
            string part = path + ".part";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // The shared cookie container makes the download carry the logged-in session's
                // cookies.
                using (HttpClient client = new HttpClient(GlobalStates.Cookies))
                {
                    client.Proxy = GlobalStates.Proxy;
                    using (Stream input = client.OpenRead(task.URL))
                    using (FileStream output = File.Create(part))
                    {
                        // ResponseHeaders is filled once OpenRead returns. Without a
                        // Content-Length the size is 0, so Percentage stays 0 until the download
                        // completes. A value that is not a number throws, and the task becomes
                        // Failed.
                        task.Size = long.Parse(client.ResponseHeaders["Content-Length"] ?? "0");
                        task.State = DTaskState.Running;
                        MemoryStream pool = task.IsPool ? new MemoryStream() : null;
                        byte[] buffer = new byte[65536];
                        long received = 0;
                        int count;
                        while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            lock (running)
                            {
                                // Cancellation is raised as an exception so that the catch deletes
                                // the .part file and clears the pool.
                                if (running[task.MD5])
                                {
                                    throw new OperationCanceledException();
                                }
                            }
                            output.Write(buffer, 0, count);
                            received += count;
                            if (pool != null)
                            {
                                pool.Write(buffer, 0, count);
                                // The array stored after each chunk holds every byte received so
                                // far.
                                GlobalStates.AttPool[task.MD5] = pool.ToArray();
                            }
                            task.State = DTaskState.Running;
                            // The multiply comes before the divide, in long: 300,000 of 1,000,000
                            // bytes gives 30.
                            task.Percentage = task.Size > 0 ? (int)(received * 100 / task.Size) : 0;
                        }
                    }
                }
                // File.Move fails when the target exists, so an old copy is deleted first. Delete
                // does not throw when there is none.
                File.Delete(path);
                File.Move(part, path);
                task.Percentage = 100;
                task.State = DTaskState.Completed;
            }
            catch (Exception ex)
            {
                // A cancelled download is also marked Failed.
                task.State = DTaskState.Failed;
                File.Delete(part);
                if (task.IsPool)
                {
                    // A pooled task's partial bytes are dropped from the pool.
                    GlobalStates.AttPool.Remove(task.MD5);
                }
                // A cancel is expected, so only real errors are logged.
                if (!(ex is OperationCanceledException))
                {
                    GlobalServices.CommonService.WriteLog(ex);
                }
            }
            finally
            {
                lock (running)
                {
                    // Frees the key even after a failure, so the same task can be added again.
                    running.Remove(task.MD5);
                }
            }
        }
    }
}
