/*
 * Serves "/playatt" requests by streaming a file's bytes to the client while they are still
 * arriving in a shared in-memory pool. The file key comes from the query string and must exist in
 * both GlobalStates.AttPool and GlobalStates.DTaskDatas. Headers go out first, with the length
 * taken from the task data. The body is then sent by polling the pool buffer and writing only the
 * bytes appended since the last pass. The pool entry is removed once streaming stops.
 */
namespace RalsaRio.WebServer
{
    using HttpServer;
    using HttpServer.Headers;
    using HttpServer.Messages;
    using HttpServer.Modules;
    using RalsaRio.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    public class AttModule : IModule
    {
        public ProcessingResult Process(RequestContext context)
        {
            IRequest request = context.Request;
            IResponse response = context.Response;
            string path = "";
            string extension = "";
            try
            {
                // Requests for any other path are left to the next module.
                if (request.Uri.AbsolutePath != "/playatt")
                {
                    return ProcessingResult.Continue;
                }
                // The pool key is the file name without its extension, and the extension alone
                // picks the content type.
                path = Path.GetFileNameWithoutExtension(request.QueryString["path"]);
                extension = Path.GetExtension(request.QueryString["path"]);
                string dataFile = $"{GlobalConstants.DataPath}\\{path.Substring(0, 2)}\\{path}";
                // If either table lacks the key, nothing is written and the request still ends
                // with Abort.
                if (GlobalStates.AttPool.ContainsKey(path) && GlobalStates.DTaskDatas.ContainsKey(path))
                {
                    ContentTypeHeader header = null;
                    if (extension.ToLower() == ".swf")
                    {
                        header = new ContentTypeHeader("application/x-shockwave-flash");
                    }
                    else if (extension.ToLower() == ".flv")
                    {
                        header = new ContentTypeHeader("video/x-flv");
                    }
                    response.ContentType = header;
                    // The length is the task's full expected size, not the bytes available now, so
                    // the client waits while the body grows.
                    response.ContentLength.Value = GlobalStates.DTaskDatas[path].Size;
                    HttpServer.Messages.ResponseWriter writer = new HttpServer.Messages.ResponseWriter();
                    writer.SendHeaders(context.HttpContext, context.Response);
                    BinaryWriter bodyWriter = new BinaryWriter(context.HttpContext.Stream);
                    int received = 0;
                    int sent = 0;
                    int idleChecks = 0;
                    while (true)
                    {
                        // The pool entry is read again on each pass, since it may be replaced by a
                        // longer array between polls.
                        byte[] buffer = GlobalStates.AttPool[path];
                        received = buffer.Length;
                        if (received > sent)
                        {
                            idleChecks = 0;
                            // Worked example: with a 5000-byte buffer and 3000 bytes sent, 2000
                            // bytes from offset 3000 are copied and sent becomes 5000.
                            byte[] chunk = new byte[received - sent];
                            Buffer.BlockCopy(buffer, sent, chunk, 0, received - sent);
                            bodyWriter.Write(chunk);
                            bodyWriter.Flush();
                            sent = received;
                        }
                        else if (received == sent)
                        {
                            // Streaming ends after three 2-second sleeps with no growth, about six
                            // seconds idle.
                            if (idleChecks >= 3)
                            {
                                break;
                            }
                            idleChecks++;
                            Thread.Sleep(2000);
                            continue;
                        }
                        if (GlobalStates.DTaskDatas[path].Size == 0L)
                        {
                            GlobalStates.DTaskDatas[path].State = DTaskState.Failed;
                            break;
                        }
                        // The loop stops once the task is not running or the buffer reaches the
                        // expected size, and a running task is marked Finish.
                        if ((GlobalStates.DTaskDatas[path].State != DTaskState.Running) || (received == GlobalStates.DTaskDatas[path].Size))
                        {
                            if (GlobalStates.DTaskDatas[path].State == DTaskState.Running)
                            {
                                GlobalStates.DTaskDatas[path].State = DTaskState.Finish;
                            }
                            break;
                        }
                        Thread.Sleep(100);
                    }
                    // Dropping the entry lets the buffer be collected, and a later request for
                    // this key finds no pool entry.
                    GlobalStates.AttPool[path] = null;
                    GlobalStates.AttPool.Remove(path);
                    GC.Collect();
                }
                return ProcessingResult.Abort;
            }
            catch (Exception err)
            {
                // On error the exception is logged and the key is dropped from the pool.
                GlobalServices.CommonService.WriteLog(err);
                if (path != null)
                {
                    GlobalStates.AttPool.Remove(path);
                }
            }
            GC.Collect();
            return ProcessingResult.Abort;
        }
    }
}
