/*
 * Serves the pattern pages and their AJAX actions: list, search and detail views, used and
 * favourite bookkeeping, and fetching, decrypting and opening or applying downloaded pattern
 * files. Most actions forward a JSON string to a remote service through
 * GlobalServices.RequestService and return its text unchanged, while the detail action builds HTML
 * fragments into ViewData for the Pattern layout. The download, open and apply actions first call
 * PatternModel.CheckPatternPermission and go on only when its code is 0; otherwise they return
 * that reply verbatim. Files are stored under GlobalConstants.DataPath in a subfolder named by the
 * first two characters of FilePath, and open and apply copy them into
 * GlobalConstants.TempFilePath. Download progress is read from the shared GlobalStates.DTaskDatas
 * map, keyed by FilePath.
 */
using System;
using RalsaRio.Interfaces;
using HttpServer.Mvc.Controllers;
using HttpServer.Mvc;
using HttpServer.Mvc.ActionResults;

using RalsaRio.Interfaces.Services;
using RalsaRio.Pattern.Models;
using Newtonsoft.Json.Linq;

using OfficeLib;

using Newtonsoft.Json;

namespace RalsaRio.Pattern.Controllers
{
    [Layout("Pattern")]
    internal class PatternController : Controller
    {
        /// <summary>
        /// An unhandled exception in an action becomes a redirect to the error page, with the
        /// URL-encoded path and query of the failing request passed as msg.
        /// </summary>
        protected override IActionResult OnException(Exception err)
        {
            return Redirect("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(Request.Uri.PathAndQuery));
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares every reference-type field
        /// with this instance.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Returns true when path, once resolved to a full path, lies under baseDir, ignoring case.
        /// The backslash appended to baseDir stops a sibling folder from matching: base C:\Data
        /// gives root C:\Data\, so C:\Data2\x.ppt fails. Any exception from GetFullPath, such as
        /// one caused by illegal characters, yields false, so malformed input counts as outside.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            try
            {
                string root = System.IO.Path.GetFullPath(baseDir + "\\");
                return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region 报表管理

        /// <summary>
        /// Renders the list view without setting any ViewData.
        /// </summary>
        public IActionResult patternlist()
        {
            return Render();
        }

        public IActionResult GetPatternList()
        {
            // The json parameter is HTML-decoded before it is forwarded, unlike SearchPatternList,
            // which passes it raw.
            string result = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Pattern", "GetPatternList",
                new string[] { GlobalServices.CommonService.HtmlDecode(Parameters["json"]) });
            return new StringContent(result);
        }



        #endregion

        #region 报表明细

        public IActionResult patternone()
        {
            #region 参数初始化
            // Each key is first seeded with an empty string, so the branches below that skip a
            // missing intro, empty tags or empty attachments still leave a defined value.
            ViewData["json"] = "";
            ViewData["title"] = "";
            ViewData["appintro"] = "";
            ViewData["viplevel"] = "";
            ViewData["atts"] = "";
            ViewData["tags"] = "";
            ViewData["resurl"] = GlobalConstants.ResURL;
            #endregion

            // pid is spliced in unquoted, so it must be a JSON number: pid=42 gives {"pid":42}.
            string result = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Pattern", "GetPattern",
                new string[] { "{\"pid\":" + Parameters["pid"] + "}" });
            JObject json = JObject.Parse(result);

            // The reply is read as an object holding the query record plus tags and atts arrays.
            ViewData["title"] = json.SelectToken("query.Title").Value<string>();
            // The whole query object is re-serialised into a JSON string for the view.
            ViewData["json"] = JsonConvert.SerializeObject(json.SelectToken("query"));
            ViewData["viplevel"] = GlobalStates.VIPLevel;

            // Value<string>() on a JSON null gives null, so a null AppIntro keeps the empty
            // default.
            if (json.SelectToken("query.AppIntro").Value<string>() != null)
            {
                ViewData["appintro"] = json.SelectToken("query.AppIntro").Value<string>();
            }

            #region 标签
            // A non-null tags[0] means the array has at least one element; an empty array skips
            // the block and leaves tags empty.
            if (json.SelectToken("tags[0]") != null)
            {
                string html = string.Empty;

                foreach(JToken jt in json.SelectToken("tags"))
                {
                    // Each tag becomes a link aimed at the patternlist window, with searchtxt set
                    // to its TagName.
                    html += "<a target=\"patternlist\" href=\"/pattern/patternlist?searchtxt=" + jt["TagName"].Value<string>() + "\">" + jt["TagName"].Value<string>() + "</a>";
                }

                ViewData["tags"] = html;
            }
            #endregion

            #region 下载列表
            if (json.SelectToken("atts[0]") != null)
            {
                string html = string.Empty;

                foreach(JToken jt in json.SelectToken("atts"))
                {
                    string path = jt["FilePath"].Value<string>();
                    // The local path is DataPath\<first two chars>\FilePath, so FilePath ab12.ppt
                    // maps to DataPath\ab\ab12.ppt. DownPattern, OpenPattern and OperatePattern
                    // build the same layout. A FilePath shorter than two characters makes
                    // Substring throw.
                    path = GlobalConstants.DataPath + "\\" + path.Substring(0,2) + "\\" + path;
                    // isExists becomes data-isdown, 1 or 0, marking attachments that are already
                    // on disk.
                    bool isExists = System.IO.File.Exists(path);
                    // A non-empty ThnSubject is made absolute by prefixing ResURL. The token is
                    // changed in place before it is serialised, so data-json carries the full URL.
                    if (jt["ThnSubject"].Type != JTokenType.Null && jt["ThnSubject"].Value<string>() != "")
                    {
                        jt["ThnSubject"] = GlobalConstants.ResURL + jt["ThnSubject"].Value<string>();
                    }

                    // The whole attachment token goes into data-json. Single quotes delimit the
                    // attribute because the serialised JSON uses double quotes.
                    html += "<li><a href=\"javascript:void(0)\" data-json='" + JsonConvert.SerializeObject(jt) + "' data-isdown=\"" + (isExists == true ? 1 : 0) + "\"><img src=\"" + jt["Thumb"].Value<string>() + "\" width=\"78px\" height=\"60px\" /><p>";
                    // An IsVip above 1 adds a level badge class, so IsVip 3 gives lv3_min; 0 and 1
                    // add none.
                    if (jt["IsVip"].Value<int>() > 1)
                    {
                        html += "<span class=\"lv" + jt["IsVip"].Value<int>() + "_min\"></span>";
                    }
                    // This is checked again after the rewrite above, which only ever prefixes
                    // non-empty values, so it is true exactly when the original ThnSubject was
                    // non-empty.
                    if (jt["ThnSubject"].Type != JTokenType.Null && jt["ThnSubject"].Value<string>() != "")
                    {
                        html += "<span class=\"img_video\"></span>";
                    }
                    html += "</p></a></li>";
                }

                ViewData["atts"] = html;
            }
            #endregion

            return Render();
        }

        #endregion

        #region 报表搜索
        public IActionResult SearchPatternList()
        {
            // The json parameter is forwarded as received, with no HTML decoding.
            string result = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Pattern", "SearchPatternList",
                new string[] { Parameters["json"] });
            return new StringContent(result);
        }
        #endregion

        #region 下载列表操作

        public IActionResult patterndown()
        {
            return Render();
        }

        public IActionResult AddDownList()
        {
            // Records the pattern in the user's used list with isbuy fixed to false;
            // PatternModel.AddDownloaded performs the login check.
            string json = "{\"contentid\":" + Parameters["pid"] + ",\"ctype\":" + (int)GlobalEnums.ProductType.Pattern + ",\"isbuy\":false}";
            string result = PatternModel.AddDownloaded(json);

            return new StringContent(result);
        }

        #endregion

        #region 收藏列表操作

        public IActionResult patternfav()
        {
            return Render();
        }

        public IActionResult AddFavList()
        {
            // Same shape as AddDownList without isbuy; PatternModel.AddFav handles the logged-out
            // case.
            string json = "{\"contentid\":" + Parameters["pid"] + ",\"ctype\":" + (int)GlobalEnums.ProductType.Pattern + "}";
            string result = PatternModel.AddFav(json);

            return new StringContent(result);
        }

        public IActionResult GetFavList()
        {
            // Callers that are not logged in get an empty body instead of a service call.
            if (!GlobalStates.IsActiveServerLogined)
            {
                return new StringContent("");
            }

            // Adding ctype pins the query to the pattern product type. JObject.Add throws if the
            // client already sent a ctype property.
            JObject json = JObject.Parse(Parameters["json"]);

            #region 修正参数
            json.Add("ctype", (int)GlobalEnums.ProductType.Pattern);
            #endregion

            string result = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetFavoriteList",
                new string[] { JsonConvert.SerializeObject(json) });

            return new StringContent(result);
        }

        /// <summary>
        /// Mirrors GetFavList, but asks the account service for the used list.
        /// </summary>
        public IActionResult GetUsedList()
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                return new StringContent("");
            }

            JObject json = JObject.Parse(Parameters["json"]);

            #region 修正参数
            json.Add("ctype", (int)GlobalEnums.ProductType.Pattern);
            #endregion

            string result = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetUsedList",
                new string[] { JsonConvert.SerializeObject(json) });

            return new StringContent(result);
        }

        public IActionResult GetFavState()
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                // Callers that are not logged in get code 0 and msg 0 without a service call.
                return new StringContent("{\"code\":0,\"msg\":0}");
            }

            string json = "{\"contentid\":" + Parameters["pid"] + ",\"ctype\":" + (int)GlobalEnums.ProductType.Pattern + "}";
            string result = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetFavState", new string[] { json });

            return new StringContent(result);
        }

        #endregion

        #region 下载分享模板
        /// <summary>
        /// Queues a background download of one attachment. The order of steps is: permission
        /// request, path confinement check, then the code==0 gate. When the file already exists
        /// locally the action returns code 5 without queuing anything; otherwise msg echoes the
        /// AddDownloadTask result.
        /// </summary>
        public IActionResult DownPattern()
        {
            #region 参数获取

            try
            {
                string json = Parameters["json"];
                JObject jobj = JObject.Parse(json);

                // The raw client json doubles as the body of the permission request.
                string PermissionInfo = PatternModel.CheckPatternPermission(json);
                JObject jobj1 = JObject.Parse(PermissionInfo);

                string filepath = jobj["FilePath"].Value<string>();
                //生成文件路径
                filepath = GlobalConstants.DataPath + "\\" + filepath.Substring(0, 2) + "\\" + filepath;
                // Rejects any FilePath that resolves outside DataPath, such as one built from ..\
                // segments, before anything touches the disk.
                if (!IsInsideFolder(GlobalConstants.DataPath, filepath))
                {
                    return new StringContent("{\"code\":-1,\"msg\":-1}");
                }
                int FileSize = jobj["FileSize"].Value<int>();

                string attid = jobj["AttID"].Value<string>();
                if (jobj1["code"].Value<int>() == 0)
                {
                    if (!System.IO.File.Exists(filepath))
                    {
                        #region 添加下载任务
                        DTaskData dataTask = new DTaskData();
                        // The server is asked for the file by its relative FilePath, and the task
                        // is flagged as encrypted, which is why OpenPattern tries DecryptFile
                        // first.
                        dataTask.URL = GlobalConstants.DownloadURL + "?type=pattern&path=" + jobj["FilePath"].Value<string>();
                        dataTask.MD5 = jobj["FilePath"].Value<string>();
                        dataTask.IsPool = false;
                        dataTask.ModuleId = (int)GlobalEnums.ProductType.Pattern;
                        dataTask.ModuleName = "模板";
                        dataTask.IsEncrypt = true;
                        dataTask.FileName = jobj["FilePath"].Value<string>();
                        dataTask.Name = jobj["FilePath"].Value<string>();
                        // An existing entry for this FilePath in the shared map is reset to
                        // NotStarted. GetDownPer then reports its Percentage instead of -1.
                        if (GlobalStates.DTaskDatas.ContainsKey(jobj["FilePath"].Value<string>()))
                        {
                            GlobalStates.DTaskDatas[jobj["FilePath"].Value<string>()].State = DTaskState.NotStarted;
                        }
                        int result = GlobalServices.DownloadCenterService.AddDownloadTask(dataTask);
                        #endregion

                        // Only a result of 1 increments the server-side download count. A result
                        // of -1 becomes code -1, and any other value returns code 0 with that
                        // value as msg.
                        if (result == 1)
                        {
                            string param = ("{\"attid\":" + attid + "}");
                            GlobalServices.RequestService.RequestData(WebService.Content, 1, "Pattern", "UpdatePatternAttDownCount", new string[] { param });
                        }
                        else if (result == -1)
                        {
                            return new StringContent("{\"code\":-1,\"msg\":" + result + "}");
                        }

                        return new StringContent("{\"code\":0,\"msg\":" + result + "}");

                    }
                    else
                    {
                        // Code 5 tells the caller the file is already present locally.
                        return new StringContent("{\"code\":5,\"msg\":5}");
                    }
                }
                else
                {                   
                    // A refused permission check is passed back unchanged.
                    return new StringContent(PermissionInfo);
                }
            }
            catch (Exception err)
            {
                // Any failure, including a JSON parse error or a FilePath too short for Substring,
                // is logged and reported as code -1.
                GlobalServices.CommonService.WriteLog(err);
                return new StringContent("{\"code\":-1,\"msg\":-1}");
            }

            #endregion
        }

        /// <summary>
        /// Reports progress as plain text for the task keyed by the raw filepath parameter: 100
        /// when Completed, Percentage while Running or NotStarted, and -1 for any other state or an
        /// unknown key. The key must equal the FilePath that DownPattern used.
        /// </summary>
        public IActionResult GetDownPer()
        {
            string filePath = Parameters["filepath"];
            if (GlobalStates.DTaskDatas.ContainsKey(filePath))
            {
                if (GlobalStates.DTaskDatas[filePath].State != DTaskState.Running && GlobalStates.DTaskDatas[filePath].State != DTaskState.NotStarted && GlobalStates.DTaskDatas[filePath].State != DTaskState.Completed)
                {
                    return new StringContent("-1");
                }
                else
                {
                    if (GlobalStates.DTaskDatas[filePath].State == DTaskState.Completed)
                    {
                        return new StringContent("100");
                    }
                    else
                    {
                        return new StringContent(GlobalStates.DTaskDatas[filePath].Percentage.ToString());
                    }

                }
            }
            else
            {
                return new StringContent("-1");
            }
        }
        #endregion

        #region 打开下载分享模板
        /// <summary>
        /// Opens a downloaded pattern with its associated program. The stored bytes are decrypted,
        /// and their length must equal FileSize. An existing temp copy is launched as it is;
        /// otherwise the bytes are written to TempFilePath, marked read-only and then launched.
        /// </summary>
        public IActionResult OpenPattern()
        {
            #region 参数获取
            string json = Parameters["json"];
            JObject jobj = JObject.Parse(json);

            string PermissionInfo = PatternModel.CheckPatternPermission(json);
            JObject jobj1 = JObject.Parse(PermissionInfo);

            string filePath = jobj["FilePath"].Value<string>();
            int FileSize = jobj["FileSize"].Value<int>();

            #endregion

            string path = GlobalConstants.DataPath + "\\" + filePath.Substring(0, 2) +@"\"+ filePath;
            // The temp copy is checked as well, because the same FilePath names it inside
            // TempFilePath. Both checks run before the permission gate, so a path that resolves
            // outside either folder gives code -2 whatever the permission reply says.
            if (!IsInsideFolder(GlobalConstants.DataPath, path) || !IsInsideFolder(GlobalConstants.TempFilePath, GlobalConstants.TempFilePath + "\\" + filePath))
            {
                return new StringContent("{\"code\":-2,\"msg\":\"文件不存在，请重新下载！\"}");
            }
            if (jobj1["code"].Value<int>() == 0)
            {
                if (!System.IO.File.Exists(path))
                {
                    return new StringContent("{\"code\":-2,\"msg\":\"文件不存在，请重新下载！\"}");
                }

                byte[] fileBytes = new byte[] { };
                try
                {
                    // If DecryptFile throws, the raw bytes of the file are used instead.
                    fileBytes = GlobalServices.CommonService.DecryptFile(path);                        
                }
                catch
                {
                    fileBytes = System.IO.File.ReadAllBytes(path);
                }

                // A size mismatch, for example FileSize 10240 against 8192 bytes read, deletes the
                // stored file and answers code -2 so that it gets downloaded again.
                if (fileBytes.Length != FileSize)
                {
                    System.IO.File.Delete(path);
                    return new StringContent("{\"code\":-2,\"msg\":\"文件不存在，请重新下载！\"}");
                }

                string tempPath = GlobalConstants.TempFilePath + "\\" + filePath;

                // An existing temp copy is reused without rewriting it. It was made read-only when
                // first written, so opening it again with FileMode.Create would throw.
                if (System.IO.File.Exists(tempPath))
                {
                    System.Diagnostics.Process.Start(tempPath);
                    return new StringContent("{\"code\":0,\"msg\":0}");
                }

                if (!System.IO.Directory.Exists(GlobalConstants.TempFilePath)) System.IO.Directory.CreateDirectory(GlobalConstants.TempFilePath);


                System.IO.FileStream fStream = null;
                try
                {
                    fStream = new System.IO.FileStream(tempPath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                    fStream.Write(fileBytes, 0, fileBytes.Length);                                        
                }
                catch (Exception e)
                {
                    GlobalServices.CommonService.WriteLog(e);
                    return new StringContent("{\"code\":-1,\"msg\":\"生成文件错误！\"}");
                }
                finally
                {
                    // Runs whether or not the write succeeded, releasing the handle before
                    // SetAttributes and Process.Start touch the file.
                    if (fStream != null)
                    {
                        fStream.Close();
                        fStream.Dispose();
                        GC.Collect();
                    }
                }
                // Marking the copy read-only is what sends later calls down the reuse branch
                // above.
                System.IO.File.SetAttributes(tempPath, System.IO.FileAttributes.ReadOnly);
                // Process.Start with a file path opens it in the program associated with its type.
                System.Diagnostics.Process.Start(tempPath);

                return new StringContent("{\"code\":0,\"msg\":0}");
            }
            else
            {
                return new StringContent(PermissionInfo);
            }
        }

        /// <summary>
        /// Runs the same path, permission, decrypt, size and temp-copy steps as OpenPattern, but
        /// instead of launching the file it hands the temp path and oper to
        /// PatternModel.ApplyPattern and returns that JSON. oper is read together with the other
        /// fields, before any file work starts.
        /// </summary>
        public IActionResult OperatePattern()
        {
            #region 参数获取
            string json = Parameters["json"];
            JObject jobj = JObject.Parse(json);

            string PermissionInfo = PatternModel.CheckPatternPermission(json);
            JObject jobj1 = JObject.Parse(PermissionInfo);

            string filePath = jobj["FilePath"].Value<string>();
            int FileSize = jobj["FileSize"].Value<int>();
            int oper = jobj["oper"].Value<int>();
            #endregion

            string path = GlobalConstants.DataPath + "\\" + filePath.Substring(0, 2) + @"\" + filePath;
            if (!IsInsideFolder(GlobalConstants.DataPath, path) || !IsInsideFolder(GlobalConstants.TempFilePath, GlobalConstants.TempFilePath + "\\" + filePath))
            {
                return new StringContent("{\"code\":-2,\"msg\":\"文件不存在，请重新下载！\"}");
            }

            if (jobj1["code"].Value<int>() == 0)
            {
                if (!System.IO.File.Exists(path))
                {
                    return new StringContent("{\"code\":-2,\"msg\":\"文件不存在，请重新下载！\"}");
                }


                byte[] fileBytes = new byte[] { };
                try
                {
                    fileBytes = GlobalServices.CommonService.DecryptFile(path);
                }
                catch
                {
                    fileBytes = System.IO.File.ReadAllBytes(path);
                }

                if (fileBytes.Length != FileSize)
                {
                    System.IO.File.Delete(path);
                    return new StringContent("{\"code\":-2,\"msg\":\"文件不存在，请重新下载！\"}");
                }

                string tempPath = GlobalConstants.TempFilePath + "\\" + filePath;

                if (System.IO.File.Exists(tempPath))
                {
                    // An existing temp copy is applied directly, for the same read-only reason as
                    // in OpenPattern.
                    return new StringContent(PatternModel.ApplyPattern(tempPath, oper));
                }

                if (!System.IO.Directory.Exists(GlobalConstants.TempFilePath)) System.IO.Directory.CreateDirectory(GlobalConstants.TempFilePath);


                System.IO.FileStream fStream = null;
                try
                {
                    fStream = new System.IO.FileStream(tempPath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                    fStream.Write(fileBytes, 0, fileBytes.Length);
                }
                catch (Exception e)
                {
                    GlobalServices.CommonService.WriteLog(e);
                    return new StringContent("{\"code\":-1,\"msg\":\"文件生成错误\"}");
                }
                finally
                {
                    if (fStream != null)
                    {
                        fStream.Close();
                        fStream.Dispose();
                        GC.Collect();
                    }
                }
                System.IO.File.SetAttributes(tempPath, System.IO.FileAttributes.ReadOnly);

                // The freshly written temp copy is applied only after it has been closed and made
                // read-only.
                return new StringContent(PatternModel.ApplyPattern(tempPath, oper));
            }
            else
            {
                return new StringContent(PermissionInfo);
            }
        }
        #endregion
    }
}
