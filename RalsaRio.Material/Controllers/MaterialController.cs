/*
 * Serves the material pages and the JSON endpoints behind them: listing, permission-checked
 * download, open, save, copy and insert-into-slide of material files, plus favourite, used-list
 * and download-progress queries. The file actions share one path. Each parses the json parameter
 * and asks MaterialModel.CheckMaterialPermission. It builds the cache path DataPath\<first two
 * chars of FilePath>\FilePath and confines it with IsInsideFolder. Only on permission code 0 does
 * it touch the disk; any other permission reply is forwarded verbatim. DownMaterial queues a task
 * with DownloadCenterService keyed by FilePath, and GetDownPer reads GlobalStates.DTaskDatas by
 * that same key. The other file actions expect the cached file to exist, decrypt it, check its
 * length against Size and write a plain copy under TempFilePath.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using HttpServer.Mvc;
using HttpServer.Mvc.ActionResults;
using HttpServer.Mvc.Controllers;
using RalsaRio.Interfaces;
using RalsaRio.Material.Models;
using RalsaRio.Interfaces.Services;
using OfficeLib;
using System.Diagnostics;
using System;
using System.IO;
namespace RalsaRio.Material.Controllers
{
    [Layout("Material")]
    public class MaterialController : Controller
    {
        /// <summary>
        /// Returns a shallow copy: every field of the copy refers to the same objects as the
        /// original's.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Tests whether path resolves to a location under folder. The root gets a trailing
        /// separator so that a sibling whose name merely starts with the same text is rejected:
        /// with folder C:\Data the root is C:\Data\, so C:\Data\ab\abc.png passes while
        /// C:\DataOld\x fails. Both sides go through GetFullPath, so ".." segments are resolved
        /// before the prefix compare, and the compare ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder + "\\");
            // Ensures the root ends in a separator even if normalisation dropped the one appended
            // above.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += "\\";
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        ///<summary>异常捕获</summary>
        protected override IActionResult OnException(Exception err)
        {
            // Turns the exception into a redirect to the error page, carrying the failed request's
            // path and query through MyUrlEnCode as msg.
            return Redirect("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(Request.Uri.PathAndQuery));
        }

        #region 素材模块页面

        /// <summary>
        /// Each page action exposes the current VIP level to its view through ViewData["viplevel"]
        /// before rendering.
        /// </summary>
        public IActionResult materialdown()
        {
            ViewData["viplevel"] = GlobalStates.VIPLevel;

            return Render();
        }
        public IActionResult materialfav()
        {
            ViewData["viplevel"] = GlobalStates.VIPLevel;

            return Render();
        }

        public IActionResult Materiallist()
        {
            ViewData["viplevel"] = GlobalStates.VIPLevel;

            return Render();
        }
        
        #endregion

        #region 素材交互

        #region 素材列表

        public IActionResult GetMaterialList()
        {
            
            // Passes the client's json filter to MaterialModel unchanged; the model attaches tags
            // to each item and returns null if the request throws.
            string jsonResult = MaterialModel.GetMaterialList(Parameters["json"]);
            
            return new StringContent(jsonResult);
        }
        #endregion

        #region 下载、保存素材



        /// <summary>
        /// Queues a background download for a material not yet cached. Replies code 0 with
        /// AddDownloadTask's result, or code 5 if the cached file already exists. Replies code -1
        /// on a path outside DataPath, a failed queue or any exception. Otherwise it forwards the
        /// permission service's own JSON unchanged.
        /// </summary>
        public IActionResult DownMaterial()
        {
            try
            {
                
                string json = Parameters["json"];
                var jo = JObject.Parse(json);
                string permission = MaterialModel.CheckMaterialPermission(json);
                var jo2 = JObject.Parse(permission);
                string filePath = jo["FilePath"].Value<string>();
                // Cached files are sharded by the first two characters of FilePath: "ab12.png"
                // maps to DataPath\ab\ab12.png. A FilePath shorter than two characters throws here
                // and lands in the catch below.
                string path = GlobalConstants.DataPath + "\\" + filePath.Substring(0, 2) + "\\" + filePath;
                if (!IsInsideFolder(GlobalConstants.DataPath, path))
                {
                    return new StringContent("{\"code\":-1,\"msg\":-1}");
                }
                int size = jo["Size"].Value<int>();
                

                string mID = jo["MID"].Value<string>();

                // Only permission code 0 allows a download.
                if (jo2["code"].Value<int>() == 0)
                {
                    if (!File.Exists(path))
                    {
                        // MD5, FileName and Name all carry FilePath, the same key GetDownPer looks
                        // up in DTaskDatas.
                        DTaskData dtaskData = new DTaskData
                        {
                            URL = GlobalConstants.DownloadURL + "?type=material&path=" + filePath,
                            MD5 = filePath,
                            IsPool = false,
                            ModuleId = (int)GlobalEnums.ProductType.Material,
                            ModuleName = "素材",
                            IsEncrypt = true,
                            FileName = filePath,
                            Name = filePath
                        };
                        // An existing task entry for this file is marked Copying before the new
                        // task is added, so GetDownPer reports -1 for it in the meantime.
                        if (GlobalStates.DTaskDatas.ContainsKey(filePath))
                        {
                            GlobalStates.DTaskDatas[filePath].State = DTaskState.Copying;
                        }
                        // A result of -1 is reported as failure; any other value is echoed as msg
                        // with code 0.
                        int res = GlobalServices.DownloadCenterService.AddDownloadTask(dtaskData);
                        if (res == -1)
                        {
                            return new StringContent("{\"code\":-1,\"msg\":" + res + "}");
                        }
                        

                        return new StringContent("{\"code\":0,\"msg\":" + res + "}");
                    }
                    else
                    {
                        return new StringContent("{\"code\":5,\"msg\":5}");
                    }
                }
                else
                {
                    return new StringContent(permission);
                }
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                
                return new StringContent("{\"code\":-1,\"msg\":-1}");
            }
           

        }



        /// <summary>
        /// Decrypts the cached material, writes a plain copy to TempFilePath\FilePath and hands it
        /// to Process.Start. Code -2 means the cache file is missing, or it had the wrong length
        /// and was deleted, so the client can download it again. Code -1 means a path check or the
        /// temp write failed. Unlike DownMaterial, parse errors and a FilePath under two characters
        /// are not caught here.
        /// </summary>
        public IActionResult OpenMaterial()
        {
            
            string json = Parameters["json"];
            var jo = JObject.Parse(json);
            string permission = MaterialModel.CheckMaterialPermission(json);
            var jo2 = JObject.Parse(permission);
            string filePath = jo["FilePath"].Value<string>();
            int size = jo["Size"].Value<int>();
            string path = GlobalConstants.DataPath + "\\" + filePath.Substring(0, 2) + "\\" + filePath;
            // The second check confines the temp copy too, since FilePath is appended directly to
            // TempFilePath below.
            if (!IsInsideFolder(GlobalConstants.DataPath, path) || !IsInsideFolder(GlobalConstants.TempFilePath, GlobalConstants.TempFilePath + "\\" + filePath))
            {
                return new StringContent("{\"code\":-1,\"msg\":-1}");
            }
            if (jo2["code"].Value<int>() == 0)
            {
                if (!File.Exists(path))
                {
                    return new StringContent("{\"code\":-2,\"msg\":-2}");
                }
                else
                {
                    byte[] content=new byte[0] ;
                    try
                    {
                        // If DecryptFile throws, the file is read as raw bytes instead, so both
                        // encrypted and unencrypted cache files are accepted.
                        content=GlobalServices.CommonService.DecryptFile(path);
                    }
                    catch
                    {
                        content = File.ReadAllBytes(path);
                    }
                    // Size from the request is the expected plain length. A mismatch deletes the
                    // cache file, so DownMaterial later sees it as missing and queues it again.
                    // Example: Size 2048 with 1024 bytes read deletes the file and replies -2.
                    if (content.Length != size)
                    {
                        File.Delete(path);
                        return new StringContent("{\"code\":-2,\"msg\":-2}");
                    }
                    string tempPath = GlobalConstants.TempFilePath + "\\" + filePath;
                    if (!Directory.Exists(GlobalConstants.TempFilePath))
                        Directory.CreateDirectory(GlobalConstants.TempFilePath);
                    
                    FileStream fs = null;
                    try
                    {
                        // FileMode.Create overwrites any earlier copy of the same material.
                        fs = new FileStream(tempPath, FileMode.Create);
                        fs.Write(content, 0, content.Length);
                        
                    }
                    catch (Exception ex)
                    {
                        GlobalServices.CommonService.WriteLog(ex);
                        
                        return new StringContent("{\"code\":-1,\"msg\":-1}");
                    }
                    finally
                    {
                        // finally runs after both the normal write and the early return in catch,
                        // so the stream is closed either way.
                        if (fs != null)
                        {
                            fs.Close();
                            fs.Dispose();
                            GC.Collect();
                        }
                    }
                    // Runs only after finally has closed the stream, so the file is fully written
                    // and no longer held open.
                    Process.Start(tempPath);
                    

                    return new StringContent("{\"code\":0,\"msg\":0}");
                }
            }
            else
            {
                return new StringContent(permission);
            }

        }

        /// <summary>
        /// Same decrypt, verify and temp-write steps as OpenMaterial, but the temp file is not
        /// opened. On success msg is the temp path, passed through MyUrlEnCode and quoted as a JSON
        /// string for the client to use.
        /// </summary>
        public IActionResult SaveMaterial()
        {
            
            string json = Parameters["json"];
            var jo = JObject.Parse(json);
            string permission = MaterialModel.CheckMaterialPermission(json);
            var jo2 = JObject.Parse(permission);
            string filePath = jo["FilePath"].Value<string>();
            int size = jo["Size"].Value<int>();
            string path = GlobalConstants.DataPath + "\\" + filePath.Substring(0, 2) + "\\" + filePath;
            if (!IsInsideFolder(GlobalConstants.DataPath, path) || !IsInsideFolder(GlobalConstants.TempFilePath, GlobalConstants.TempFilePath + "\\" + filePath))
            {
                return new StringContent("{\"code\":-1,\"msg\":-1}");
            }
            
            if (jo2["code"].Value<int>() == 0)
            {
                if (!File.Exists(path))
                {
                    return new StringContent("{\"code\":-2,\"msg\":-2}");
                }
                else
                {
                    byte[] content=new byte[0] ;
                    try
                    {
                        content=GlobalServices.CommonService.DecryptFile(path);
                    }
                    catch
                    {
                        content = File.ReadAllBytes(path);
                    }
                    
                    // As in OpenMaterial, a length mismatch deletes the cached file and replies
                    // -2.
                    if (content.Length != size)
                    {
                        File.Delete(path);
                        return new StringContent("{\"code\":-2,\"msg\":-2}");
                    }
                    string tempPath = GlobalConstants.TempFilePath + "\\" + filePath;
                    if (!Directory.Exists(GlobalConstants.TempFilePath))
                        Directory.CreateDirectory(GlobalConstants.TempFilePath);
                   
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(tempPath, FileMode.Create);
                        fs.Write(content, 0, content.Length);
                        
                    }
                    catch (Exception ex)
                    {
                        GlobalServices.CommonService.WriteLog(ex);
                        
                        return new StringContent("{\"code\":-1,\"msg\":-1}");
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
                    return new StringContent("{\"code\":0,\"msg\":\"" + GlobalServices.CommonService.MyUrlEnCode(tempPath) + "\"}");
                }
            }
            else
            {
                return new StringContent(permission);
            }

        }

        /// <summary>
        /// Performs the same steps and gives the same replies as SaveMaterial, including the
        /// encoded temp path on success.
        /// </summary>
        public IActionResult CopyMaterial()
        {
            
            string json = Parameters["json"];
            var jo = JObject.Parse(json);
            string permission = MaterialModel.CheckMaterialPermission(json);
            var jo2 = JObject.Parse(permission);
            string filePath = jo["FilePath"].Value<string>();
            int size = jo["Size"].Value<int>();
            string path = GlobalConstants.DataPath + "\\" + filePath.Substring(0, 2) + "\\" + filePath;
            if (!IsInsideFolder(GlobalConstants.DataPath, path) || !IsInsideFolder(GlobalConstants.TempFilePath, GlobalConstants.TempFilePath + "\\" + filePath))
            {
                return new StringContent("{\"code\":-1,\"msg\":-1}");
            }
            
            if (jo2["code"].Value<int>() == 0)
            {
                if (!File.Exists(path))
                {
                    return new StringContent("{\"code\":-2,\"msg\":-2}");
                }
                else
                {
                    byte[] content=new byte[0] ;
                    try
                    {
                        content=GlobalServices.CommonService.DecryptFile(path);
                    }
                    catch
                    {
                        content = File.ReadAllBytes(path);
                    }
                    
                    // As in OpenMaterial, a length mismatch deletes the cached file and replies
                    // -2.
                    if (content.Length != size)
                    {
                        File.Delete(path);
                        return new StringContent("{\"code\":-2,\"msg\":-2}");
                    }
                    string tempPath = GlobalConstants.TempFilePath + "\\" + filePath;
                    if (!Directory.Exists(GlobalConstants.TempFilePath))
                        Directory.CreateDirectory(GlobalConstants.TempFilePath);
                    
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(tempPath, FileMode.Create);
                        fs.Write(content, 0, content.Length);
                        
                    }
                    catch (Exception ex)
                    {
                        GlobalServices.CommonService.WriteLog(ex);
                        
                        return new StringContent("{\"code\":-1,\"msg\":-1}");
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
                    return new StringContent("{\"code\":0,\"msg\":\"" + GlobalServices.CommonService.MyUrlEnCode(tempPath) + "\"}");
                }
            }
            else
            {
                return new StringContent(permission);
            }

        }





        /// <summary>
        /// Writes the temp copy as OpenMaterial does, then inserts it as an image into the active
        /// presentation through PPTClass. Insertion errors are logged and returned as code -1 with
        /// the exception message.
        /// </summary>
        public IActionResult InsertMaterialToPPT()
        {
            
            string json = Parameters["json"];
            var jo = JObject.Parse(json);
            string permission = MaterialModel.CheckMaterialPermission(json);
            var jo2 = JObject.Parse(permission);
            string filePath = jo["FilePath"].Value<string>();
            int size = jo["Size"].Value<int>();
            string path = GlobalConstants.DataPath + "\\" + filePath.Substring(0, 2) + "\\" + filePath;
            if (!IsInsideFolder(GlobalConstants.DataPath, path) || !IsInsideFolder(GlobalConstants.TempFilePath, GlobalConstants.TempFilePath + "\\" + filePath))
            {
                return new StringContent("{\"code\":-1,\"msg\":-1}");
            }
            if (jo2["code"].Value<int>() == 0)
            {
                if (!File.Exists(path))
                {
                    return new StringContent("{\"code\":-2,\"msg\":-2}");
                }
                else
                {
                    byte[] content=new byte[0] ;
                    try
                    {
                        content=GlobalServices.CommonService.DecryptFile(path);
                    }
                    catch
                    {
                        content = File.ReadAllBytes(path);
                    }
                    
                    // As in OpenMaterial, a length mismatch deletes the cached file and replies
                    // -2.
                    if (content.Length != size)
                    {
                        File.Delete(path);
                        return new StringContent("{\"code\":-2,\"msg\":-2}");
                    }
                    string tempPath = GlobalConstants.TempFilePath + "\\" + filePath;
                    if (!Directory.Exists(GlobalConstants.TempFilePath))
                        Directory.CreateDirectory(GlobalConstants.TempFilePath);
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(tempPath, FileMode.Create);
                        fs.Write(content, 0, content.Length);
                        
                    }
                    catch (Exception ex)
                    {
                        GlobalServices.CommonService.WriteLog(ex);
                        
                        return new StringContent("{\"code\":-1,\"msg\":-1}");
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
                    //插入PPT
                    try
                    {
                        PPTClass pclass = new PPTClass();
                        pclass.InsertImageToActivePPT(tempPath);
                        
                        return new StringContent("{\"code\":0,\"msg\":\"插入当前幻灯片后\"}");
                    }
                    catch (Exception ex)
                    {
                        GlobalServices.CommonService.WriteLog(ex);
                        
                        // The message goes through JsonConvert.SerializeObject so quotes and
                        // backslashes in it are escaped into a valid JSON string.
                        return new StringContent("{\"code\":-1,\"msg\":" + JsonConvert.SerializeObject(ex.Message) + "}");
                    }
                }
            }
            else
            {
                return new StringContent(permission);
            }

        }

        #endregion

        #region 收藏、下载列表
        ///<summary>素材下载按钮触发模块下载计数</summary>
        public IActionResult AddDownList()
        {
            // mid is inserted unquoted as both mid and contentid, so the text parses only when mid
            // is a JSON number; for mid 42: {"mid":42,"contentid":42,"ctype":<material
            // type>,"isbuy":false}.
            string json = "{\"mid\":" + Parameters["mid"] + ",\"contentid\":" + Parameters["mid"] + ",\"ctype\":" + (int)GlobalEnums.ProductType.Material + ",\"isbuy\":false}";
            string res = MaterialModel.AddDownloaded(json);
            return new StringContent(res);
        }

        ///<summary>加入素材收藏</summary>
        public IActionResult AddFavList()
        {
            // Same unquoted mid rule as AddDownList; the body carries only contentid and ctype.
            string json = "{\"contentid\":" + Parameters["mid"] + ",\"ctype\":" + (int)GlobalEnums.ProductType.Material + "}";
            string res = MaterialModel.AddFav(json);
            return new StringContent(res);
        }

        public IActionResult GetFavList()
        {
            // When not logged in the reply is an empty string rather than JSON.
            if (GlobalStates.IsActiveServerLogined)
            {
                JObject para = JObject.Parse(Parameters["json"]);
                // JObject.Add throws if the client's json already has a ctype key.
                para.Add("ctype", (int)GlobalEnums.ProductType.Material);
                var result = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetFavoriteList", JsonConvert.SerializeObject(para));
                return new StringContent(result);
            }
            else
            {
                return new StringContent("");
            }
        }

        public IActionResult GetUsedList()
        {
            if (GlobalStates.IsActiveServerLogined)
            {
                JObject para = JObject.Parse(Parameters["json"]);
                para.Add("ctype", (int)GlobalEnums.ProductType.Material);
                // isbuy -1 is added next to ctype for the used-list query; a client-sent isbuy key
                // would make this Add throw.
                para.Add("isbuy", -1);
                var result = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetUsedList", JsonConvert.SerializeObject(para));
                return new StringContent(result);
            }
            else
            {
                return new StringContent("");
            }
        }

        public IActionResult GetFavState()
        {
            if (GlobalStates.IsActiveServerLogined)
            {
                string json = "{\"contentid\":" + Parameters["mid"] + ",\"ctype\":" + (int)GlobalEnums.ProductType.Material + "}";
                var result = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetFavState", json);
                return new StringContent(result);
            }
            else
            {
                // When not logged in, replies code 0 with msg 0 instead of querying the account
                // service.
                return new StringContent("{\"code\":0,\"msg\":0}");
            }
        }
        #endregion

        /// <summary>
        /// Returns download progress as plain text: "-1" for an unknown key or a Failed or Copying
        /// task, "100" for Completed, otherwise the task's Percentage. The key must be the FilePath
        /// used by DownMaterial.
        /// </summary>
        public IActionResult GetDownPer()
        {
            string filePath = Parameters["filepath"];
            if (GlobalStates.DTaskDatas.ContainsKey(filePath))
            {
                if (GlobalStates.DTaskDatas[filePath].State == DTaskState.Failed || GlobalStates.DTaskDatas[filePath].State == DTaskState.Copying)
                {
                    return new StringContent("-1");
                }
                if (GlobalStates.DTaskDatas[filePath].State == DTaskState.Completed)
                {
                    return new StringContent("100");
                }
                return new StringContent(GlobalStates.DTaskDatas[filePath].Percentage.ToString());
            }
            return new StringContent("-1");
        }
        #endregion
    }
}
