/*
 * Wraps the remote material and account services for the controller, sending every request through
 * GlobalServices.RequestService. The permission, download-count and favourite calls first check
 * GlobalStates.IsActiveServerLogined and, when not logged in, answer with a local code/msg JSON
 * built by ReturnJsonResult. GetMaterialList reshapes the list reply by moving tags onto their
 * items. The two pairs of list methods maintain the script files materialdownlist1.js and
 * materialfavlist1.js under MiscPath.
 */
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using Newtonsoft.Json.Converters;
namespace RalsaRio.Material.Models
{
    public class MaterialModel
    {
        /// <summary>
        /// Both list files are scripts assigning a JSON value to a global variable, MaterialDown or
        /// MaterialFav.
        /// </summary>
        private static string downList = GlobalConstants.MiscPath + "\\js\\materialdownlist1.js";
        private static string favList = GlobalConstants.MiscPath + "\\js\\materialfavlist1.js";
        /// <summary>
        /// Each item in query receives its own Tags array, built from the top-level Tags by
        /// matching MID, and the top-level array is then dropped. Example: Tags [{MID:7},{MID:9}]
        /// gives the item with MID 7 a Tags array holding only the first. Exceptions are logged and
        /// give null.
        /// </summary>
        public static string GetMaterialList(string json)
        {
            try
            {
                string result = GlobalServices.RequestService.RequestData(
                    WebService.Content, 
                    0, 
                    "Material",
                    "GetMaterialList", 
                    json
                );
                if (result == null)
                {
                    // A null reply becomes a fixed object with query null, so callers still get
                    // parseable JSON.
                    return JsonConvert.SerializeObject(new { query = result, UP = 1, X = 0, Y = 0 });
                }
                var returnedResult = JObject.Parse(result);
                // Replies whose query is empty or missing are returned untouched, top-level Tags
                // included.
                if (returnedResult.SelectToken("query[0]") == null)
                {
                    return result;
                }
                JToken tags;
                foreach (JObject item in returnedResult["query"])
                {
                    tags = JToken.FromObject(
                        returnedResult["Tags"].Where(
                            tag => (int)tag["MID"] == (int)item["MID"]
                        )
                    );
                    item.Add("Tags", tags);
                }

                returnedResult.Remove("Tags");
                return JsonConvert.SerializeObject(returnedResult);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }

        #region 素材下载列表

        /// <summary>
        /// Writes the empty default only when the file is missing, so existing content survives.
        /// </summary>
        public static void CreateDownloadList()
        {
            if (!File.Exists(downList))
            {
                GlobalServices.CommonService.WriteTxt(downList, "var MaterialDown={}");
            }
        }

        /// <summary>
        /// Overwrites the whole file in UTF-8 with str as the assigned value; str is written as
        /// given.
        /// </summary>
        public static void CreateDownloadList(string str)
        {
            File.WriteAllText(downList, "var MaterialDown=" + str, Encoding.UTF8);
        }
        #endregion

        #region 素材收藏列表
        public static void CreateFavList()
        {
            if (!File.Exists(favList))
            {
                GlobalServices.CommonService.WriteTxt(favList, "var MaterialFav={}");
            }
        }

        public static void CreateFavList(string str)
        {
            File.WriteAllText(favList, "var MaterialFav=" + str, Encoding.UTF8);
        }
        #endregion

        #region 素材交互
        /// <summary>
        /// Makes two calls in order. First it updates the download count on the content service and
        /// discards the reply. Then it calls InsertUsed on the account service and returns that
        /// reply.
        /// </summary>
        public static string AddDownloaded(string json)
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                return ReturnJsonResult((int)GlobalEnums.ForumStatus.NotLogined, "请先登录");
            }
            else 
            {
                GlobalServices.RequestService.RequestData(
                    WebService.Content,
                    1,
                    "Material",
                    "UpdateMaterialDownCount",
                    json
                );

                return GlobalServices.RequestService.RequestData(
                    WebService.Account,
                    1,
                    "User",
                    "InsertUsed",
                    json
                );
            }
        }
        public static string AddFav(string json)
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                return ReturnJsonResult((int)GlobalEnums.ForumStatus.NotLogined, "请先登录");
            }
            else 
            {
                return GlobalServices.RequestService.RequestData(
                    WebService.Account,
                    1,
                    "User",
                    "InsertFavorite",
                    json
                );
            }
        }

        /// <summary>
        /// Not logged in gives code 1 with a localized message; the controller treats any code
        /// other than 0 as denial and forwards this text.
        /// </summary>
        public static string CheckMaterialPermission(string json)
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                return ReturnJsonResult(1, GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert"));
            }
            return GlobalServices.RequestService.RequestData(
                WebService.Content, 
                1, 
                "Material", 
                "CheckMaterialPermission", 
                json
                );
        }

        /// <summary>
        /// msg is serialized rather than concatenated, so a string becomes a quoted, escaped JSON
        /// string and DateTime values come out in ISO 8601: code 1 with msg "x" yields
        /// {"code":1,"msg":"x"}.
        /// </summary>
        public static string ReturnJsonResult(int code, object msg)
        {
            var msgJson = JsonConvert.SerializeObject(msg, new IsoDateTimeConverter());

            return "{\"code\":" + code + ",\"msg\":" + msgJson + "}";
        }

        /// <summary>
        /// Adds a third member, result, serialized the same way as msg.
        /// </summary>
        public static string ReturnJsonResult(int code, object msg, object result)
        {
            var msgJson = JsonConvert.SerializeObject(msg, new IsoDateTimeConverter());
            var resultJson = JsonConvert.SerializeObject(result, new IsoDateTimeConverter());
            
            return "{\"code\":" + code + ",\"msg\":" + msgJson + ",\"result\":" + resultJson+"}";
        }
        #endregion
    }

}
