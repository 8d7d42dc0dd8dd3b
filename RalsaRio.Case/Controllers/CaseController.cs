/*
 * Serves the local case (案例) pages and their JSON endpoints. Detail pages are built by parsing one
 * JSON reply and filling ViewData with values and HTML from templates. Attachments are stored
 * under DataPath in a folder named by the first two characters of their hash. OperateAtt decides
 * whether an attachment must be downloaded, streamed from the in-memory pool, played through
 * PlayAtt, or decrypted and opened locally by OpenAtt. The other actions forward the client's json
 * parameter to CaseModel or RequestService and return the reply unchanged, or read the shared
 * download task and pool state in GlobalStates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HttpServer;
using HttpServer.Mvc;
using HttpServer.Mvc.ActionResults;
using HttpServer.Mvc.Controllers;
using RalsaRio.Interfaces;
using System.IO;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using HttpServer.Headers;

namespace RalsaRio.Case.Controllers
{
    [Layout("Case")]
    class CaseController : Controller
    {
        #region 异常
        /// <summary>
        /// Any exception thrown by an action lands here and becomes a redirect to the error page,
        /// with the failing path and query URL-encoded into msg.
        /// </summary>
        protected override IActionResult OnException(Exception err)
        {
            return Redirect("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(Request.Uri.PathAndQuery));
        }
        #endregion
        #region 克隆
        public override object Clone()
        {
            // Returns a shallow copy made by MemberwiseClone, so any reference fields would be
            // shared with the copy.
            return MemberwiseClone();
        }
        #endregion
        #region 案例列表
        #region learning_list
        /// <summary>
        /// learning_list
        /// </summary>
        /// <returns></returns>
        public IActionResult learning_list()
        {
            return Render();
        }
        #endregion
        #endregion
        #region 案例详细
        #region learning_one
        public IActionResult learning_one()
        {
            // The request JSON is built by concatenation, so caseid is inserted as raw JSON text;
            // top is fixed at 6 in this request.
            string json = @"{""caseid"":" + Parameters["caseid"] + ",\"top\":6}";
            string result = CaseModel.GetOneCaseInfo(json);
            JObject jo = JObject.Parse(result);
            // Every field is read from the first element of the query array; the related, tags,
            // atts and rate tokens read below sit at the root of the same reply.
            ViewData["CaseID"] = jo.SelectToken("query[0].CaseID").Value<int>();
            ViewData["Title"] = jo.SelectToken("query[0].CaseSubject").Value<string>();
            ViewData["HitCount"] = jo.SelectToken("query[0].HitCount").Value<int>();
            ViewData["BuyCount"] = jo.SelectToken("query[0].BuyCount").Value<int>();
            ViewData["CaseContent"] = jo.SelectToken("query[0].CaseContent").Value<string>();
            ViewData["PublishTime"] = jo.SelectToken("query[0].PublishTime").Value<DateTime>().ToLongDateString();
            ViewData["UpdateTime"] = jo.SelectToken("query[0].UpdateTime").Value<DateTime>().ToLongDateString();
            ViewData["CaseLevel"] = GlobalServices.TemplateService.ConvertCaseLevel(jo.SelectToken("query[0].CaseLevel").Value<int>());
            ViewData["Thumbnail"] = jo.SelectToken("query[0].CaseThumb").Value<string>();
            // Json holds the whole first query record re-serialized, so the view can use fields
            // not copied out individually.
            ViewData["Json"] = JsonConvert.SerializeObject(jo.SelectToken("query[0]"));
            //积分
            ViewData["isVip"] = jo.SelectToken("query[0].IsVip").Value<int>();
            int IsVip = jo.SelectToken("query[0].IsVip").Value<int>();
            bool isBuy = jo.SelectToken("query[0].IsBuy").Value<bool>();
            decimal SEM = jo.SelectToken("query[0].SEMoney").Value<decimal>();
            // The label stays empty when no branch matches, for example IsVip 0, or IsVip 1 with
            // IsBuy true.
            ViewData["SEMoney"]="";
            if (IsVip==1&&isBuy==false)
            {
                ViewData["SEMoney"] = "免费";
            }
            else if (IsVip==10&&isBuy==true)
            {
                ViewData["SEMoney"] = SEM;
            }
            else if (IsVip>1&&isBuy==true)
            {
                ViewData["SEMoney"] = SEM + " | V" + IsVip + "及以上会员免费";
            }
            else if (IsVip>1&&isBuy==false)
            {
                ViewData["SEMoney"] = "V" + IsVip + "及以上会员专属";
            }
            // Stored as text, unlike the numeric values above.
            ViewData["RateCount"] = jo.SelectToken("query[0].RateCount").Value<int>().ToString();
            string rateStr;
            if (jo.SelectToken("query[0].Rate") != null)
            {
                // Width is the rate times 13 and the shown number is rounded to 2 places; a rate
                // of 4.5 gives width 58.5 and text 4.5. ViewData["Rate"] is left unset when the
                // reply has no Rate.
                rateStr = GlobalServices.TemplateService.GetTemplate("CaseRate").Replace("{width}", (jo.SelectToken("query[0].Rate").Value<float>() * 13).ToString()).Replace("{rate}", Math.Round(jo.SelectToken("query[0].Rate").Value<float>(), 2).ToString());
                ViewData["Rate"] = rateStr;
            }
            string myRateStr;
            // The root-level rate token (the user's own rating) is read only while logged in; a
            // positive value shows it, anything else shows the grading template.
            if (GlobalStates.IsActiveServerLogined)
            {
                myRateStr = "";
                if (jo.SelectToken("rate").Value<float>() > 0)
                {
                    myRateStr = GlobalServices.TemplateService.GetTemplate("CaseMyRate").Replace("{rate}", jo.SelectToken("rate").Value<float>().ToString());
                }
                else
                {
                    myRateStr = GlobalServices.TemplateService.GetTemplate("CaseGradeRate");
                }
                ViewData["MyRate"] = myRateStr;
            }
            else
            {
                ViewData["MyRate"] = string.Empty;
            }
            string tagsStr;
            List<string> tagsArray;
            // Checking tags[0] instead of tags treats an empty array the same as a missing one.
            if (jo.SelectToken("tags[0]") != null)
            {
                tagsStr = string.Empty;
                tagsArray = new List<string>();
                foreach (var tag in jo.SelectToken("tags").ToArray())
                {
                    // Each tag link points back to learning_list filtered by TagID, with the name
                    // URL-encoded for the query string.
                    tagsStr += GlobalServices.TemplateService.GetTemplate("CaseTag").Replace("{text}", tag["TagName"].Value<string>()).Replace("{title}", tag["TagName"].Value<string>()).Replace("{href}", "/case/learning_list?tags=" + tag["TagID"].Value<int>() + "&tagname=" + GlobalServices.CommonService.MyUrlEnCode(tag["TagName"].Value<string>()));
                    tagsArray.Add(tag["TagName"].Value<string>());
                }
                ViewData["Tags"] = tagsStr;
                // TagsArray is a JSON array of tag names only, and is set only when at least one
                // tag exists.
                ViewData["TagsArray"] = JsonConvert.SerializeObject(tagsArray);
            }
            else
            {
                ViewData["Tags"] = string.Empty;
            }
            if (jo.SelectToken("atts[0]") != null)
            {
                string attsStr = string.Empty;
                // i runs from 1 so that i - 1 indexes the array; the atts array is rebuilt on each
                // pass.
                for (int i = 1; i <= jo.SelectToken("atts").ToArray().Count(); i++)
                {
                    string attitem = string.Empty;
                    JToken jt = jo.SelectToken("atts").ToArray()[i - 1];
                    int fileSize = 0;
                    if (jt[@"FileSize"] != null)
                    {
                        // Integer division truncates: 1500 bytes shows as 1 KB, and anything under
                        // 1024 bytes shows as 0 KB.
                        fileSize = jt[@"FileSize"].Value<int>() / 1024;
                    }
                    string md5 = jt["CRCCode"].Value<string>();
                    string fileExt = jt["FileExt"].Value<string>();
                    bool playable = GlobalServices.TemplateService.GetAttIsPlay(fileExt);
                    // Playable attachments are not listed. Each one overwrites PlayValue and
                    // PlaySize, so the last playable attachment is the one the view receives.
                    if (playable)
                    {
                        // The raw byte size and the hash go into data- attributes; these are the
                        // values OperateAtt later receives as size and md5.
                        ViewData["PlayValue"] = " data-parent=\"" + jt["CaseID"].Value<string>() + "\" data-class=\"" + fileExt + "\" data-size=\"" + jt["FileSize"].Value<string>() + "\" data-md5=\"" + md5 + "\"";
                        ViewData["PlaySize"] = fileSize.ToString() + " KB";
                    }
                    else
                    {
                        // Non-playable attachments are listed through the CaseAtt1 template, which
                        // gets both the raw byte size and the KB text.
                        attitem = GlobalServices.TemplateService.GetTemplate("CaseAtt1").Replace("{title}", jt["AttachSubject"].Value<string>()).Replace("{type}", GlobalServices.TemplateService.GetAttType(fileExt)).Replace("{bsize}", jt["FileSize"].Value<string>()).Replace("{size}", fileSize.ToString() + " KB").Replace("{id}", md5).Replace("{ext}", fileExt).Replace("{caseid}", jt["CaseID"].Value<string>());
                        attsStr += attitem;
                    }
                }
                ViewData["Atts"] = attsStr;
            }
            else
            {
                ViewData["Atts"] = "";
            }
            if (jo.SelectToken("related[0]") != null)
            {
                string relatedStr = string.Empty;
                for (int i = 1; i <= jo.SelectToken("related").ToArray().Count(); i++)
                {
                    string relatedItem = string.Empty;
                    JToken jt = jo.SelectToken("related").ToArray()[i - 1];
                    // Only the first related case gets the "first" CSS class.
                    if (i == 1)
                    {
                        relatedItem = "<li class=\"first\"><a href=\"/case/learning_one?caseid=" + jt["CaseID"].Value<int>() + "\">" + jt["CaseSubject"].Value<string>() + "</a></li>";
                    }
                    else
                    {
                        relatedItem = "<li><a href=\"/case/learning_one?caseid=" + jt["CaseID"].Value<int>() + "\">" + jt["CaseSubject"].Value<string>() + "</a></li>";
                    }
                    relatedStr += relatedItem;
                }
                ViewData["Related"] = relatedStr;
            }
            else
            {
                ViewData["Related"] = string.Empty;
            }
            return Render();
        }
        #endregion
        #endregion
        #region 收藏列表
        #region learningfav
        public IActionResult learningfav()
        {
            return Render();
        }
        #endregion
        #endregion
        #region 下载列表
        #region learningdown
        public IActionResult learningdown()
        {
            return Render();
        }
        #endregion
        #endregion
        #region 数据访问处理
        #region 获取案例信息
        public IActionResult GetCase()
        {
            try
            {
                // Any failure, including a model exception, is answered with an empty body instead
                // of reaching OnException.
                string result = CaseModel.GetCase(Parameters["json"]);
                return new StringContent(result);
            }
            catch (Exception)
            {
                return new StringContent("");
            }
        }
        #endregion
        #region 获取搜索的列表
        /// <summary>
        /// 获取搜索的列表
        /// </summary>
        /// <returns></returns>
        public IActionResult GetSearchCases()
        {
            try
            {
                // Like GetCase, errors are swallowed into an empty response.
                string result = CaseModel.GetSearchCases(Parameters["json"]);
                return new StringContent(result);
            }
            catch (Exception)
            {
                return new StringContent("");
            }
        }
        #endregion
        #region 获取案例热点
        #region home
        public IActionResult GetCaseHotHome()
        {
            string json = Parameters["json"];
            // There is no try here, so a failure goes through OnException and the caller gets a
            // redirect instead of JSON.
            string result = CaseModel.GetCaseHotHome(json);
            return new StringContent(result);
        }
        #endregion
        #region list
        public IActionResult GetCaseHot()
        {
            string json = Parameters["json"];
            string result = CaseModel.GetCaseHot(json);
            return new StringContent(result);
        }
        #endregion
        #endregion
        #endregion
        #region 案例附件相关操作
        #region 打开附件
        /// <summary>
        /// 打开附件
        /// </summary>
        /// <returns></returns>
        public IActionResult OperateAtt()
        {
            // Expects json with caseid, md5 (hash file name with extension) and size in bytes; the
            // permission check receives the same text.
            string json = Parameters["json"];
            JObject jo = JObject.Parse(json);
            string msg = CaseModel.CheckAttPermission(json);
            JObject mjo = JObject.Parse(msg);
            // A code of 0 from the permission service means access is allowed; any other reply is
            // passed back to the client as it came.
            if (mjo["code"].Value<int>() == 0)//如果有权限
            {
                // For md5 "ab12cd.flv", md5 becomes "ab12cd", ext ".flv", and the stored file is
                // DataPath\ab\ab12cd; Substring throws if the name is shorter than two characters.
                string md5 = Path.GetFileNameWithoutExtension(jo["md5"].Value<string>());
                int size = jo["size"].Value<int>();
                string ext = Path.GetExtension(jo["md5"].Value<string>());
                string fullPath = GlobalConstants.DataPath + '\\' + md5.Substring(0,2) + '\\' + md5;//存放地址
                string caseid = jo["caseid"].Value<string>();
                string fileName = jo["md5"].Value<string>();
                if (!File.Exists(fullPath))
                {
                    // A download is queued only when the file is absent and the pool has no data
                    // for it; an absent file with pool data falls through to the streaming reply
                    // below.
                    if ((!GlobalStates.AttPool.ContainsKey(md5)) || (GlobalStates.AttPool[md5].Count() == 0))
                    {
                        DTaskData tdata = null;
                        // Only .swf and .flv tasks are flagged IsPool; both branches take caseid,
                        // casetitle, filename and attachsubject from the request parameters, not
                        // from the json.
                        if (ext.ToLower() == ".swf" || ext.ToLower() == ".flv")
                        {
                            tdata = new DTaskData() { URL = GlobalConstants.DownloadURL + "?path=" + md5, MD5 = md5, IsPool = true, CaseId = Parameters["caseid"], CaseTitle = Parameters["casetitle"], ModuleId = (int)GlobalEnums.ProductType.Case, ModuleName = "案例", IsEncrypt = true, FileName = Parameters["filename"], Name = Parameters["attachsubject"] };
                        }
                        else
                        {
                            tdata = new DTaskData() { URL = GlobalConstants.DownloadURL + "?path=" + md5, MD5 = md5, IsPool = false, CaseId = Parameters["caseid"], CaseTitle = Parameters["casetitle"], ModuleId = (int)GlobalEnums.ProductType.Case, ModuleName = "案例", IsEncrypt = true, FileName = Parameters["filename"], Name = Parameters["attachsubject"] };
                        }
                        //附件检查置顶状态
                        if (GlobalStates.DTaskDatas.ContainsKey(md5))
                        {
                            // An existing task for this hash is switched to Retry before the new
                            // task is added.
                            GlobalStates.DTaskDatas[md5].State = DTaskState.Retry;
                        }
                        int result = GlobalServices.DownloadCenterService.AddDownloadTask(tdata);
                        // The download count on the server is updated only when AddDownloadTask
                        // returns 1; the raw result is always passed back as msg with code 0.
                        if (result == 1)
                        {
                            string attId = "{\"caseid\":" + caseid + ",\"md5\":\"" + Path.GetFileNameWithoutExtension(jo["md5"].Value<string>()) + "\"}";
                            GlobalServices.RequestService.RequestData(WebService.Content, 1, "Case", "UpdateCaseDownloadCount", new string[] { attId });
                        }
                        return new StringContent("{\"code\":0,\"msg\":" + result + "}");
                    }
                }
                if (!File.Exists(fullPath) && GlobalStates.AttPool.ContainsKey(md5))
                {
                    // Code 4 tells the client to play from /case/playatt; the Ticks value makes
                    // each URL distinct, and lrc points at an XML file under the local web server.
                    return new StringContent("{\"code\":4,\"msg\":\"/case/playatt?size=" + size + "&v=" + DateTime.Now.Ticks + "&caseid=" + caseid + "&md5=" + fileName + "\",\"lrc\":\"" + GlobalStates.WebServerUrl + "/lrc/" + md5 + ".xml\"}");
                }
                if (ext.ToLower() == ".swf" || ext.ToLower() == ".flv")
                {
                    // This point is reached only when the file already exists on disk; playing a
                    // local .swf or .flv first sends an AddMemberExperience request with operid 4,
                    // and that request's reply is embedded as result.
                    string result = GlobalServices.RequestService.RequestData(WebService.Account, 1, "Account", "AddMemberExperience", new string[] { "{\"operid\":" + "4" + "}" });
                    return new StringContent("{\"code\":4,\"msg\":\"/case/playatt?size=" + size + "&v=" + DateTime.Now.Ticks + "&caseid=" + caseid + "&md5=" + fileName + "\",\"lrc\":\"" + GlobalStates.WebServerUrl + "/lrc/" + md5 + ".xml\",\"result\":" + result + "}");
                }
                //直接打开文件
                OpenAtt(jo["md5"].Value<string>(), size);
                return new StringContent("{\"code\":5,\"msg\":5}");
            }
            else
            {
                return new StringContent(msg);
            }
        }
        #endregion
        #region 视频播放
        /// <summary>
        /// 播放附件
        /// </summary>
        /// <returns></returns>
        public IActionResult PlayAtt()
        {
            string caseid = Parameters["caseid"];
            string fileName = Parameters["md5"];
            string size = Parameters["size"];
            // Rebuilds the json shape used by OperateAtt from the query parameters, so caseid must
            // be valid JSON text.
            string json = "{\"caseid\":" + caseid + ",\"md5\":\"" + fileName + "\"}";
            JObject jo = JObject.Parse(json);
            string md5 = Path.GetFileNameWithoutExtension(jo["md5"].Value<string>());
            string ext = Path.GetExtension(jo["md5"].Value<string>());
            string fullPath = GlobalConstants.DataPath + '\\' + md5.Substring(0, 2) + '\\' + md5;//存放地址
            // While the file is still downloading but pool data exists, playback is redirected to
            // /playatt, which takes the full file name.
            if ((!System.IO.File.Exists(fullPath)) && (GlobalStates.AttPool.ContainsKey(md5)))
            {
                return Redirect("/playatt?path=" + jo["md5"].Value<string>());
            }
            // Once the file is on disk, any pooled copy is dropped and a collection is forced to
            // free its memory.
            if (GlobalStates.AttPool.ContainsKey(md5))
            {
                GlobalStates.AttPool[md5] = null;
                GlobalStates.AttPool.Remove(md5);
                GC.Collect();
            }
            byte[] fileBytes = new byte[0];
            try
            {
                // Stored files are expected to be encrypted; when decryption throws, the file is
                // read as plain bytes instead.
                fileBytes = GlobalServices.CommonService.DecryptFile(fullPath);
            }
            catch
            {
                // File.ReadAllBytes throws when the file is absent, and OnException then turns
                // that into a redirect to the error page.
                fileBytes = File.ReadAllBytes(fullPath);
                // The plain-byte length is compared as decimal text with the size parameter, so
                // "2048" matches 2048 bytes. On a mismatch the file is deleted and the client is
                // sent back through OperateAtt, which queues a fresh download.
                if (fileBytes.Length.ToString() != size)
                {
                    File.Delete(fullPath);
                    fileBytes = null;
                    return Redirect("/case/OperateAtt?v=" + DateTime.Now.Ticks + @" &json={""caseid"":""" + caseid + @""",""md5"":""" + fileName + @""",""size"":" + size + "}");
                }
            }
            ContentTypeHeader mtype = null;
            // Only .swf and .flv get a content type; for any other extension ContentType is set to
            // null.
            if (ext.ToLower() == ".swf")
            {
                mtype = new ContentTypeHeader("application/x-shockwave-flash");
            }
            else if (ext.ToLower() == ".flv")
            {
                mtype = new ContentTypeHeader("video/x-flv");
            }
            Response.ContentType = mtype;
            Response.ContentLength.Value = fileBytes.Length;
            // The bytes are written straight to the response body before Render is returned.
            BinaryWriter bw = new BinaryWriter(Response.Body);
            bw.Write(fileBytes);
            bw.Flush();
            fileBytes = null;
            GC.Collect();
            return Render();
        }
        #endregion
        #region 打开附件
        /// <summary>
        /// 操作附件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="size"></param>
        public void OpenAtt(string path, int size)
        {
            //MD5路径
            string md5 = Path.GetFileNameWithoutExtension(path);
            //绝对路径
            string fullPath = GlobalConstants.DataPath + '\\' + md5.Substring(0, 2) + '\\' + md5;
            // OpenAtt returns without any signal when the stored file is absent, after decryption
            // and size check fail, or when writing the temp file fails.
            if (!File.Exists(fullPath))
            {
                return;
            }
            byte[] fileBytes = new byte[0];
            try
            {
                fileBytes = GlobalServices.CommonService.DecryptFile(fullPath);
            }
            catch
            {
                fileBytes = File.ReadAllBytes(fullPath);
                // Here size is compared as an int in bytes; a plain file of the wrong length is
                // deleted so that a later OperateAtt call downloads it again.
                if (fileBytes.Length != size)
                {
                    File.Delete(fullPath);
                    return;
                }
            }
            // The temp copy keeps the original name and extension, and FileMode.Create overwrites
            // any earlier copy with the same name.
            string filePath = GlobalConstants.TempFilePath + '\\' + Path.GetFileName(path);
            if (!Directory.Exists(GlobalConstants.TempFilePath))
            {
                Directory.CreateDirectory(GlobalConstants.TempFilePath);
            }
            FileStream fs = null;
            try
            {
                fs = new FileStream(filePath, FileMode.Create);
                fs.Write(fileBytes, 0, fileBytes.Length);
            }
            catch
            {
                return;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    GC.Collect();
                }
            }
            // Process.Start with a file path opens the file through the shell, so the program
            // associated with its extension is used.
            Process.Start(filePath);
        }
        #endregion
        #region 取消下载
        /// <summary>
        /// 取消下载
        /// </summary>
        /// <returns></returns>
        public IActionResult Canceldownload()
        {
            // The path parameter is passed to CancelDownloadTask as it is; the reply is always
            // empty.
            GlobalServices.DownloadCenterService.CancelDownloadTask(Parameters["path"]);
            return new StringContent("");
        }
        #endregion
        #region 评价
        #region GradeCase
        /// <summary>
        /// 评价
        /// </summary>
        /// <returns></returns>
        public IActionResult GradeCase()
        {
            string json = Parameters["json"];
            // The client's json is forwarded to the Content service's Case/GradeCase call, and its
            // reply is returned unchanged.
            string result = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Case", "GradeCase", new string[] { json });
            return new StringContent(result);
        }
        #endregion
        #endregion
        #region 获取附件下载进度
        public IActionResult GetDownAttPer()
        {
            string json = Parameters["json"];
            JObject jo = new JObject();
            // Expects json of the form {"md5":[...]} holding bare hashes without extensions,
            // because those are the keys of DTaskDatas.
            JObject jp = JObject.Parse(json);
            JArray md5 = (JArray)jp["md5"];
            foreach (JToken item in md5)
            {
                JValue jv = (JValue)item;
                if (GlobalStates.DTaskDatas.ContainsKey(jv.Value<string>()))
                {
                    // Failed and Retry both report -1, Completed reports 100, and any other state
                    // reports the task's Percentage. JObject.Add throws if the same hash appears
                    // twice in the array.
                    if (GlobalStates.DTaskDatas[jv.Value<string>()].State == DTaskState.Failed || GlobalStates.DTaskDatas[jv.Value<string>()].State == DTaskState.Retry)
                    {
                        jo.Add(jv.Value<string>(), -1);
                    }
                    else if (GlobalStates.DTaskDatas[jv.Value<string>()].State == DTaskState.Completed)
                    {
                        jo.Add(jv.Value<string>(), 100);
                    }
                    else { jo.Add(jv.Value<string>(), GlobalStates.DTaskDatas[jv.Value<string>()].Percentage); }
                }
                else
                {
                    // Hashes with no task also report -1, the same value as a failed task.
                    jo.Add(jv.Value<string>(), -1);
                }
            }
            return new StringContent(JsonConvert.SerializeObject(jo));
        }
        #endregion
        #region 关闭附件的时候把内存释放掉
        /// <summary>
        /// 资源释放
        /// </summary>
        /// <returns></returns>
        public IActionResult CloseAtt()
        {
            // Only forces a garbage collection; nothing else is released here.
            GC.Collect();
            return new StringContent("");
        }
        #endregion
        #endregion
        #region 购买
        public IActionResult BuyCase()
        {
            string json = Parameters["json"];
            // The purchase request json is passed to CaseModel.BuyCase and its reply is returned
            // as it came.
            string result = CaseModel.BuyCase(json);
            return new StringContent(result);
        }
        #endregion
        #region 播放flash
        /// <summary>
        /// 播放flash
        /// </summary>
        /// <returns></returns>
        public IActionResult playflash()
        {
            // The caseid and md5 request parameters are appended to msg with & separators before
            // it goes to the view; lrc is passed through unchanged.
            ViewData["msg"] = Parameters["msg"] + "&caseid=" + Parameters["caseid"] + "&md5=" + Parameters["md5"];
            ViewData["lrc"] = Parameters["lrc"];
            return Render();
        }
        #endregion
        #region 加入收藏
        #region AddToFavoriteList
        /// <summary>
        /// 加入收藏
        /// </summary>
        /// <returns></returns>
        public IActionResult AddFavList()
        {
            // The request sends the case id together with the Case product type as ctype.
            string favjson = "{\"contentid\":" + Parameters["caseid"] + ",\"ctype\":" + (int)GlobalEnums.ProductType.Case + "}";
            string result = CaseModel.AddFav(favjson);
            return new StringContent(result);
        }
        #endregion
        #endregion
        #region 单个案例的收藏状态
        #region getCaseFavState
        /// <summary>
        /// 单个案例的收藏状态
        /// </summary>
        /// <returns></returns>
        public IActionResult GetCaseFavState()
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                // When not logged in, code 0 and msg 0 are returned without asking the server.
                return new StringContent(@"{""code"":0,""msg"":0}");
            }
            string json = "{\"contentid\":" + Parameters["caseid"] + ",\"ctype\":" + (int)GlobalEnums.ProductType.Case + "}";
            string result = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetFavState", json);
            return new StringContent(result);
        }
        #endregion
        #endregion
        #region 加入已下载栏目
        #region AddToDownList
        /// <summary>
        /// 加入已下载栏目
        /// </summary>
        /// <returns></returns>
        public IActionResult AddDownList()
        {
            // isbuy is always sent as false for entries added here.
            string downjson = "{\"contentid\":" + Parameters["caseid"] + ",\"ctype\":" + (int)GlobalEnums.ProductType.Case + ",\"isbuy\":false}";
            string result = CaseModel.AddDown(downjson);
            return new StringContent(result);
        }
        #endregion
        #endregion
        #region 收藏
        #region getFavList
        /// <summary>
        /// 获取收藏列表
        /// </summary>
        /// <returns></returns>
        public IActionResult GetFavList()
        {
            // Returns an empty body when not logged in. Otherwise ctype is added to the client's
            // json, and JObject.Add throws if ctype is already present.
            if (!GlobalStates.IsActiveServerLogined)
            {
                return new StringContent("");
            }
            JObject jo = JObject.Parse(Parameters["json"]);
            jo.Add("ctype", (int)GlobalEnums.ProductType.Case);
            string result = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetFavoriteList", JsonConvert.SerializeObject(jo));
            return new StringContent(result);
        }
        #endregion
        #endregion
        #region 获取已下载内容列表
        /// <summary>
        /// 获取已下载内容列表
        /// </summary>
        /// <returns></returns>
        public IActionResult GetUsedList()
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                return new StringContent("");
            }
            JObject jo = JObject.Parse(Parameters["json"]);
            // Same pattern as GetFavList, with isbuy -1 also added; both Add calls throw if the
            // client already sent that key.
            jo.Add("ctype", (int)GlobalEnums.ProductType.Case);
            jo.Add("isbuy", -1);
            string result = GlobalServices.RequestService.RequestData(WebService.Account, 1, @"User", @"GetUsedList", JsonConvert.SerializeObject(jo));
            return new StringContent(result);
        }
        #endregion
    }
}
