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
                if (request.Uri.AbsolutePath != "/playatt")
                {
                    return ProcessingResult.Continue;
                }
                path = Path.GetFileNameWithoutExtension(request.QueryString["path"]);
                extension = Path.GetExtension(request.QueryString["path"]);
                string str3 = $"{GlobalConstants.DataPath}\\{path.Substring(0, 2)}\\{path}";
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
                    response.ContentLength.Value = GlobalStates.DTaskDatas[path].Size;
                    HttpServer.Messages.ResponseWriter writer = new HttpServer.Messages.ResponseWriter();
                    writer.SendHeaders(context.HttpContext, context.Response);
                    BinaryWriter writer2 = new BinaryWriter(context.HttpContext.Stream);
                    int num = 0;
                    int length = 0;
                    int num3 = 0;
                    while (true)
                    {
                        byte[] buffer = GlobalStates.AttPool[path];
                        num = buffer.Length;
                        if (num > length)
                        {
                            num3 = 0;
                            byte[] buffer2 = new byte[num - length];
                            Buffer.BlockCopy(buffer, length, buffer2, 0, num - length);
                            writer2.Write(buffer2);
                            writer2.Flush();
                            length = num;
                        }
                        else if (num == length)
                        {
                            if (num3 >= 3)
                            {
                                break;
                            }
                            num3++;
                            Thread.Sleep(0x7d0);
                            continue;
                        }
                        if (GlobalStates.DTaskDatas[path].Size == 0L)
                        {
                            GlobalStates.DTaskDatas[path].State = DTaskState.Failed;
                            break;
                        }
                        if ((GlobalStates.DTaskDatas[path].State != DTaskState.Running) || (num == GlobalStates.DTaskDatas[path].Size))
                        {
                            if (GlobalStates.DTaskDatas[path].State == DTaskState.Running)
                            {
                                GlobalStates.DTaskDatas[path].State = DTaskState.Finish;
                            }
                            break;
                        }
                        Thread.Sleep(100);
                    }
                    GlobalStates.AttPool[path] = null;
                    GlobalStates.AttPool.Remove(path);
                    GC.Collect();
                }
                return ProcessingResult.Abort;
            }
            catch (Exception err)
            {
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
