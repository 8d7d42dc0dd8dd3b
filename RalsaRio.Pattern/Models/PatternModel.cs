/*
 * Static helpers for the pattern controller: login-gated calls to the account and content services
 * for used, favourite and permission records, Office actions that insert or apply a pattern file,
 * and builders for the {code,msg} JSON replies. Two files under MiscPath hold the download and
 * favourite lists as JavaScript variable assignments. The create methods either seed those files
 * with an empty object or overwrite them completely.
 */
using System;
using System.IO;
using System.Text;

using RalsaRio.Interfaces;

using RalsaRio.Pattern.Controllers;
using RalsaRio.Pattern.Models;

using RalsaRio.Interfaces.Services;
using OfficeLib;


using Newtonsoft.Json;

namespace RalsaRio.Pattern.Models
{
    public class PatternModel
    {
        /// <summary>
        /// Both list files are written as JavaScript assignments, such as var PatternDown={},
        /// rather than as bare JSON.
        /// </summary>
        private static string downList = GlobalConstants.MiscPath + @"\js\patterndownlist2.js";
        private static string favList = GlobalConstants.MiscPath + @"\js\patternfavlist2.js";

        /// <summary>
        /// Writes the empty-object assignment only when the file is absent, leaving an existing
        /// list untouched.
        /// </summary>
        public static void CreateDownloadList()
        {
            if (!File.Exists(downList))
            {
                GlobalServices.CommonService.WriteTxt(downList, "var PatternDown={}");
            }
        }

        /// <summary>
        /// Overwrites the whole file: str {"a":1} gives var PatternDown={"a":1}, saved as UTF-8.
        /// </summary>
        public static void CreateDownloadList(string str)
        {
            File.WriteAllText(downList, "var PatternDown=" + str, Encoding.UTF8);
        }

        public static void CreateFavList()
        {
            if (!File.Exists(favList))
            {
                GlobalServices.CommonService.WriteTxt(favList, "var PatternFav={}");
            }
        }

        public static void CreateFavList(string str)
        {
            File.WriteAllText(favList, "var PatternFav=" + str, Encoding.UTF8);
        }

        /// <summary>
        /// Callers that are not logged in get the NotLogined code without any contact with the
        /// service.
        /// </summary>
        public static string AddDownloaded(string json)
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                return ReturnJsonResult((int)GlobalEnums.ForumStatus.NotLogined, "请先登录");
            }

            return GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "InsertUsed", new string[] { json });
        }

        public static string AddFav(string json)
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                return ReturnJsonResult((int)GlobalEnums.ForumStatus.NotLogined, "请先登录");
            }
            return GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "InsertFavorite", new string[] { json });
        }

        /// <summary>
        /// Unlike AddDownloaded and AddFav, a logged-out caller gets NotActiveServerLogined with a
        /// localized alert. The controller proceeds only on code 0 and otherwise returns this reply
        /// to the client.
        /// </summary>
        public static string CheckPatternPermission(string json)
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                return ReturnJsonResult((int)GlobalEnums.ForumStatus.NotActiveServerLogined, GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert"));
            }
            
            return GlobalServices.RequestService.RequestData(WebService.Content, 1, "Pattern", "CheckPatternPermission", new string[] { json });
        }

        /// <summary>
        /// oper 1 and 2 go to PPTClass, while 3 and 4 go to WordClass. Any other value returns code
        /// 0 with a no-op message. An exception from either class is logged and returned as code -1
        /// carrying its message.
        /// </summary>
        public static string ApplyPattern(string filePath,int oper)
        {
            try
            {
                if (oper == 1) {
                    OfficeLib.PPTClass  pptClass=new OfficeLib.PPTClass();
                    pptClass.InsertPPTPageToActivePPT(filePath);
                    return "{\"code\":0,\"msg\":\"插入当前幻灯片后\"}";
                }
                if (oper == 2) {
                    OfficeLib.PPTClass pptClass=new OfficeLib.PPTClass();
                    pptClass.UsePptTemplate(filePath);
                    return "{\"code\":0,\"msg\":\"应用至当前幻灯片\"}";
                }
                if (oper == 3) { 
                    OfficeLib.WordClass  wordClass=new OfficeLib.WordClass();
                    wordClass.UseWordTemplate(filePath);
                    return "{\"code\":0,\"msg\":\"应用至当前WORD文档\"}";
                }
                if (oper == 4) { 
                    OfficeLib.WordClass wordClass=new OfficeLib.WordClass();
                    wordClass.InsertWordCover(filePath);
                    return "{\"code\":0,\"msg\":\"插入至当前WORD文档\"}"; 
                }

                return "{\"code\":0,\"msg\":\"无操作！\"}";
            }
            catch (Exception err)
            {
                GlobalServices.CommonService.WriteLog(err);
                return ReturnJsonResult(-1, err.Message);
            }
        }


        /// <summary>
        /// msg is serialised, so a string gains quotes and escaping: (0, "ok") gives
        /// {"code":0,"msg":"ok"}. Dates are written in ISO format.
        /// </summary>
        public static string ReturnJsonResult(int code, object msg)
        {
            string msgJson = JsonConvert.SerializeObject(msg, new Newtonsoft.Json.Converters.IsoDateTimeConverter());
            return "{\"code\":" + code + ",\"msg\":" + msgJson + "}";
        }

        /// <summary>
        /// Same as the two-argument form, with result serialised the same way and appended as a
        /// third property.
        /// </summary>
        public static string ReturnJsonResult(int code, object msg, object result)
        {
            string msgJson = JsonConvert.SerializeObject(msg, new Newtonsoft.Json.Converters.IsoDateTimeConverter());
            string resultJson = JsonConvert.SerializeObject(result, new Newtonsoft.Json.Converters.IsoDateTimeConverter());
            return "{\"code\":" + code + ",\"msg\":" + msgJson + ",\"result\":" + resultJson + "}";
        }
    }
}
