/*
 * Serves the toolbox pages and JSON endpoints of a local HTTP server. The view actions make sure
 * the download/favourite list script exists and pass the VIP level to the view. The API actions do
 * several jobs: they forward queries to the remote content service, queue tool archives in the
 * download center, report progress, unpack and launch tools, and remove them. Download, open and
 * delete all build the archive path as DataPath\<first two characters of FilePath>\<FilePath> and
 * the tool folder as ToolPath\<FilePath without extension>. Download and open first call
 * ToolboxModel.CheckPermission and pass its JSON back unchanged when its code is not 0, while
 * progress is read from the shared GlobalStates.DTaskDatas, keyed by FilePath.
 */
using System;
using System.IO;
using System.Security;
using System.Diagnostics;
using HttpServer.Mvc;
using HttpServer.Mvc.Controllers;
using HttpServer.Mvc.ActionResults;
using HttpServer;
using HttpServer.Headers;
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaRio.Toolbox;
using System.Security.Cryptography;

namespace RalsaRio.Toolbox.Controllers
{
    [Layout("Toolbox")]
    class ToolboxController : Controller
    {

        /// <summary>
        /// Returns a shallow copy, so the copy shares every field reference with this controller.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        protected override IActionResult OnException(Exception err)
        {
            // Any unhandled exception in an action redirects to the error page, carrying the
            // URL-encoded path and query of the request that failed.
            return Redirect("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(this.Request.Uri.PathAndQuery));
        }

        #region 视图方法


        ///<summary>
        ///工具箱列表
        ///</summary>
        ///<returns>IActionResult</returns>
        public IActionResult toolboxlist()
        {
            // Writes an empty list script ("{}") only when the file does not exist yet, so the
            // view always has a script to load.
            RalsaRio.Toolbox.ToolboxModel.CreateDownFavList();
            ViewData["viplevel"] = GlobalStates.VIPLevel;
            return Render();
        }

        ///<summary>
        /// 我的工具箱
        ///</summary>
        ///<returns>IActionResult</returns>
        public IActionResult toolboxmy()
        {
            RalsaRio.Toolbox.ToolboxModel.CreateDownFavList();
            ViewData["viplevel"] = GlobalStates.VIPLevel;
            return Render();
        }

        #endregion



        #region API方法

        ///<summary>
        ///获取工具箱列表
        ///</summary>
        ///<returns>IActionResult</returns>
        public IActionResult GetToolboxList()
        {
            // The json parameter is HTML-decoded and sent as the only argument of the remote
            // GetToolboxList call, and the service's response string is returned unchanged.
            return new StringContent(GlobalServices.RequestService.RequestData(WebService.Content, 0, "Toolbox", "GetToolboxList", new string[] { GlobalServices.CommonService.HtmlDecode(this.Parameters["json"]) }));
        }
        ///<summary>
        ///工具箱详细
        ///</summary>
        ///<returns>IActionResult</returns>
        public IActionResult Toolbox()
        {
            return Render();
        }

        ///<summary>
        ///下载工具
        ///</summary>
        ///<returns>IActionResult</returns>
        public IActionResult DownToolbox()
        {
            try
            {
                string json = this.Parameters["json"];
                JObject o = JObject.Parse(json);
                // Permission is checked on the raw json, and the fields below are read before its
                // code is tested. A missing StartFile, FilePath, Size or TID throws, and the catch
                // then returns code -1.
                string re = ToolboxModel.CheckPermission(json);
                JObject r = JObject.Parse(re);
                string startFile = o["StartFile"].Value<string>();
                string filePath = o["FilePath"].Value<string>();
                // Example: FilePath "ab123.zip" gives DataPath\ab\ab123.zip. A FilePath shorter
                // than two characters makes Substring throw.
                string path = GlobalConstants.DataPath + "\\" + filePath.Substring(0, 2) + "\\" + filePath;
                int size = o["Size"].Value<int>();
                string tid = o["TID"].Value<string>();
                if (r["code"].Value<int>() == 0)
                {
                    #region 下载
                    // Matches by process name, which is the start file name without its extension,
                    // so "run.exe" matches any running process named "run".
                    if (ToolboxModel.IsProcessRunning(Path.GetFileNameWithoutExtension(startFile)))
                        return new StringContent("{\"code\":6,\"msg\":\"程序正在运行，不能更新！\"}");

                    if (!File.Exists(path))
                    {
                        DTaskData dTaskData = new DTaskData
                        {
                            URL = GlobalConstants.DownloadURL + "?type=toolbox&path=" + filePath,
                            MD5 = filePath,
                            IsPool = false,
                            ModuleId = (int)GlobalEnums.ProductType.Toolbox,
                            ModuleName = "工具箱",
                            IsEncrypt = false,
                            FileName = filePath,
                            Name = filePath
                        };
                        // When this file already has a tracked task, its state is reset to Waiting
                        // so GetDownPer reports -1 instead of an old Completed or Failed state.
                        if (GlobalStates.DTaskDatas.ContainsKey(filePath))
                            GlobalStates.DTaskDatas[filePath].State = DTaskState.Waiting;
                        int result = GlobalServices.DownloadCenterService.AddDownloadTask(dTaskData);
                        // Only -1 from AddDownloadTask is reported as a failure, and the raw
                        // result is placed in msg as a number.
                        if (result == -1)
                            return new StringContent("{\"code\":-1,\"msg\":" + result + "}");
                        return new StringContent("{\"code\":0,\"msg\":" + result + "}");
                    }
                    else
                        return new StringContent("{\"code\":5,\"msg\":5}");
                    #endregion
                }
                else
                {
                    return new StringContent(re);
                }
            }
            catch (Exception ee)
            {
                GlobalServices.CommonService.WriteLog(ee);

                return new StringContent("{\"code\":-1,\"msg\":-1}");
            }
        }


        ///<summary>
        ///获取下载进度
        ///</summary>
        ///<returns></returns>
        public IActionResult GetDownPer()
        {
            string filePath = this.Parameters["filepath"];
            if (GlobalStates.DTaskDatas.ContainsKey(filePath))
            {
                // Failed and Waiting both give -1, the same as an untracked path, so a caller
                // cannot tell these three cases apart.
                if (GlobalStates.DTaskDatas[filePath].State == DTaskState.Failed || GlobalStates.DTaskDatas[filePath].State == DTaskState.Waiting)
                    return new StringContent("-1");
                if (GlobalStates.DTaskDatas[filePath].State == DTaskState.Completed)
                    return new StringContent("100");
                // Any other state reports the task's Percentage as plain text.
                return new StringContent(GlobalStates.DTaskDatas[filePath].Percentage.ToString());
            }
            else
                return new StringContent("-1");

        }

        ///<summary>
        ///添加下载
        ///</summary>
        ///<returns></returns>
        public IActionResult AddDownList()
        {
            try
            {
                // With isDown true and isDel false, the entry is added or moved to the front of
                // the list.
                var result = ToolboxModel.AddDownFavList(this.Parameters["json"], true, false);

                // The download count update runs after the list file is already written, and its
                // response is ignored. If it throws, the catch still reports failure.
                GlobalServices.RequestService.RequestData(WebService.Content, 1, "Toolbox", "UpdateToolboxDownCount", new string[] { this.Parameters["json"] });
                return new StringContent(result);
            }
            catch
            {
                return new StringContent(ToolboxModel.ReturnJsonResult(-1, "添加失败！"));
            }
        }
        ///<summary>
        ///添加收藏
        ///</summary>
        ///<returns></returns>
        public IActionResult AddFavList()
        {
            // With both flags false, an entry that is already present is removed, so repeated
            // calls toggle the favourite.
            var result = ToolboxModel.AddDownFavList(this.Parameters["json"], false, false);
            return new StringContent(result);
        }


        ///<summary>
        ///打开工具
        ///</summary>
        ///<returns></returns>
        public IActionResult OpenToolbox()
        {
            string json = this.Parameters["json"];
            JObject o = JObject.Parse(json);
            string re = ToolboxModel.CheckPermission(json);
            JObject r = JObject.Parse(re);
            string startFile = o["StartFile"].Value<string>();
            string filePath = o["FilePath"].Value<string>();
            int size = o["Size"].Value<int>();
            // Example: FilePath "ab123.zip" and StartFile "run.exe" give the tool folder
            // ToolPath\ab123 and the start path ToolPath\ab123\run.exe.
            string toolDir = GlobalConstants.ToolPath + "\\" + Path.GetFileNameWithoutExtension(filePath);
            string startpath = GlobalConstants.ToolPath + "\\" + Path.GetFileNameWithoutExtension(filePath) + "\\" + startFile;
            // filePath is reassigned here, so from this point it holds the archive path
            // DataPath\ab\ab123.zip, not the FilePath value.
            filePath = GlobalConstants.DataPath + "\\" + filePath.Substring(0, 2) + "\\" + filePath;
            if (r["code"].Value<int>() == 0)
            {
                #region 下载
                // Each path must resolve strictly inside its parent folder, so values with ".."
                // segments or rooted paths are rejected before anything is unpacked or started.
                if (!ToolboxModel.IsInsideFolder(GlobalConstants.DataPath, filePath) || !ToolboxModel.IsInsideFolder(GlobalConstants.ToolPath, toolDir) || !ToolboxModel.IsInsideFolder(toolDir, startpath))
                    return new StringContent(ToolboxModel.ReturnJsonResult(-1, "操作失败！"));
                if (File.Exists(filePath))
                {
                    // The archive is unpacked into the start file's folder and then deleted, so
                    // later opens find no archive and launch the tool directly.
                    ToolboxModel.UnZip(new string[] { filePath, Path.GetDirectoryName(startpath) });

                    File.Delete(filePath);
                }
                if (!File.Exists(startpath))
                {
                    // Code -2 tells the page that neither an archive nor an unpacked start file is
                    // present.
                    return new StringContent("{\"code\":-2,\"msg\":\"文件不存在，请重新下载！\"}");
                }
                else
                {
                    // Starts the tool with one argument: the MD5 string of the local MAC address,
                    // as returned by CommonService.
                    Process.Start(startpath, GlobalServices.CommonService.MD5EncryptStr(GlobalServices.CommonService.GetLocalMac()));
                    return new StringContent("{\"code\":0,\"msg\":0}");
                }
                #endregion
            }
            else
            {
                return new StringContent(re);
            }
        }

        ///<summary>
        ///工具箱详细
        ///</summary>
        ///<returns>IActionResult</returns>
        public IActionResult toolboxone()
        {

            ViewData["viplevel"] = GlobalStates.VIPLevel;
            //查询资料信息

            ViewData["Json"] = "";
            ViewData["Title"] = "";
            // The tid parameter is inserted into the JSON without quotes, so it must be a numeric
            // literal for the request body to be valid.
            var re = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Toolbox", "GetToolbox", new string[] { "{\"tid\":" + this.Parameters["tid"] + "}" });
            var o = JObject.Parse(re);
            // Title and Json both come from the "query" object of the response. If it is missing,
            // the exception ends in OnException's redirect.
            ViewData["Title"] = o.SelectToken("query.Title").Value<string>();
            ViewData["Json"] = JsonConvert.SerializeObject(o.SelectToken("query"));
            return Render();
        }

        ///<summary>
        ///删除工具
        ///</summary>
        ///<returns></returns>
        public IActionResult DelToolbox()
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                // The not-logged-in reply here uses code 0, while CheckPermission uses code 1 for
                // the same alert.
                return new StringContent(ToolboxModel.ReturnJsonResult(0, GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert")));
            }
            string filePath = this.Parameters["filepath"];
            filePath = GlobalConstants.DataPath + "\\" + filePath.Substring(0, 2) + "\\" + filePath;
            // The trailing backslash has no effect on IsInsideFolder, which resolves the full path
            // before comparing.
            string toolDir = GlobalConstants.ToolPath + "\\" + Path.GetFileNameWithoutExtension(filePath) + "\\";
            if (!ToolboxModel.IsInsideFolder(GlobalConstants.DataPath, filePath) || !ToolboxModel.IsInsideFolder(GlobalConstants.ToolPath, toolDir))
                return new StringContent(ToolboxModel.ReturnJsonResult(-1, "操作失败！"));
            string startFile = this.Parameters["startfile"];
            if (ToolboxModel.IsProcessRunning(Path.GetFileNameWithoutExtension(startFile)))
                return new StringContent("{\"code\":-1,\"msg\":\"程序正在运行，不能删除！\"}");
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            if (Directory.Exists(toolDir))
            {
                // Recursive delete removes the unpacked tool folder together with its contents.
                Directory.Delete(toolDir, true);
            }
            // Both flags true: an entry that is present is removed from the list, and the removal
            // result is returned.
            var result = ToolboxModel.AddDownFavList(this.Parameters["json"], true, true);
            return new StringContent(result);
        }


        #endregion
    }
}
