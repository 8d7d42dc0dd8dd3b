/*
 * Static helpers that send case queries to the remote Content service and reshape the JSON
 * replies: top-level "Tags" and "Apps" rows are moved into the case they belong to by CaseID.
 * Purchase replies get a fixed "msg" text chosen by their code. Favourite and download lists are
 * kept as local JavaScript files at two shared static paths. Calls that need a login check it
 * before any request, and the ReturnJsonResult overloads build the small code/msg replies used for
 * that.
 */
using RalsaRio.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RalsaRio.Case
{
    /// <summary>
    /// Holds no instance state; the only shared state is the two static file paths further down.
    /// </summary>
    public class CaseModel
    {
        // 获取搜索案件列表
        public static string GetSearchCases(string json)
        {
            try
            {
                // The caller's JSON goes to the Content service unchanged.
                var result = GlobalServices.RequestService.RequestData(WebService.Content, approveRequired: false, controller: "Case", action: "GetSearchCases", postType: PostType.Json, args: json);

                if (result == null)
                {
                    // A null reply becomes a JSON object with a null result, code 1, total 0 and
                    // pageindex 0, so the caller still gets JSON.
                    return JsonConvert.SerializeObject(new { result, code = 1, total = 0, pageindex = 0 });
                }
                else
                {
                    var j = JObject.Parse(result);
                    // Replies with code 0, or with no first element in "query", go back as
                    // received, with Tags and Apps still at the top level.
                    if (j["code"].Value<int>() == 0) // 出错
                    {
                        return result;
                    }
                    else if (j.SelectToken("query[0]") == null)
                    {
                        return result;
                    }


                    // Each case gets its own "Tags" and "Apps" arrays. For example, if query holds
                    // CaseID 5 and 7 and Tags holds rows for 5, 5 and 7, then case 5 gets two tags
                    // and case 7 gets one.
                    foreach (JObject jo in j["query"])
                    {
                        JToken t;
                        // Where throws if the reply has no top-level Tags array, and JObject.Add
                        // throws if a case already has a "Tags" property; the catch below handles
                        // both.
                        t = JToken.FromObject(j["Tags"].Where(c => (int)c["CaseID"] == (int)jo["CaseID"]));
                        jo.Add("Tags", t);

                        t = JToken.FromObject(j["Apps"].Where(c => (int)c["CaseID"] == (int)jo["CaseID"]));
                        jo.Add("Apps", t);
                    }

                    // The top-level arrays are dropped only after every case has its copies.
                    j.Remove("Tags");
                    j.Remove("Apps");
                    return JsonConvert.SerializeObject(j);
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether in parsing, a missing "code" or the merge, is logged and
                // gives null rather than JSON.
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }

        // 获取案件
        public static string GetCase(string json)
        {
            try
            {
                // Parsing and serializing again means invalid input throws here, before any
                // request is sent.
                var j = JObject.Parse(json);

                var s = JsonConvert.SerializeObject(j);
                var result = GlobalServices.RequestService.RequestData(WebService.Content, approveRequired: false, controller: "Case", action: "GetCases", postType: PostType.Json, args: s);

                // The reply is not checked for null; a null or non-JSON reply throws and is caught
                // below.
                JObject r = JObject.Parse(result);

                if (r["code"].Value<int>() == 0) // 出错
                {
                    return result;
                }

                // There is no empty check here: an empty "query" loops zero times, and Tags and
                // Apps are still removed.
                foreach (JObject jo in r["query"])
                {
                    JToken t;
                    t = JToken.FromObject(r["Tags"].Where(c => (int)c["CaseID"] == (int)jo["CaseID"]));
                    jo.Add("Tags", t);

                    t = JToken.FromObject(r["Apps"].Where(c => (int)c["CaseID"] == (int)jo["CaseID"]));
                    jo.Add("Apps", t);
                }

                r.Remove("Tags");
                r.Remove("Apps");
                return JsonConvert.SerializeObject(r);

            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }

        // 获取案件详情
        public static string GetOneCaseInfo(string json)
        {
            // Passes the reply through as received, with no parsing or catch.
            return GlobalServices.RequestService.RequestData(WebService.Content, approveRequired: false, controller: "Case", action: "GetOneCaseInfo", postType: PostType.Json, args: json);
        }

        // 获取热门案件
        public static string GetCaseHot(string json)
        {
            JObject j = JObject.Parse(json);
            // JObject.Add throws if the input already has "cateid". Nothing is caught here, so the
            // exception reaches the caller.
            j.Add("cateid", 0);
            var s = JsonConvert.SerializeObject(j);
            return GlobalServices.RequestService.RequestData(WebService.Content, approveRequired: false, controller: "Case", action: "GetCaseHot", postType: PostType.Json, args: s);
        }

        // 获取首页热门案件
        public static string GetCaseHotHome(string json)
        {
            JObject j = JObject.Parse(json);
            // "home" is added as the string "true". It is sent to the same GetCaseHot action as
            // the plain hot list.
            j.Add("home", "true");
            j.Add("cateid", 0);
            var s = JsonConvert.SerializeObject(j);
            var result = GlobalServices.RequestService.RequestData(WebService.Content, approveRequired: false, controller: "Case", action: "GetCaseHot", postType: PostType.Json, args: s);

            // No reply (the server not reached) and an empty "query" give an empty string, not
            // JSON. Callers have to treat "" as "no hot cases".
            if (string.IsNullOrEmpty(result))
            {
                return "";
            }
            JObject r = JObject.Parse(result);

            if (r.SelectToken("query[0]") == null)
            {
                return "";
            }

            // Same merge by CaseID as in the search, but here a missing array or a duplicate
            // property throws to the caller.
            foreach (JObject jo in r["query"])
            {
                JToken t;
                t = JToken.FromObject(r["Tags"].Where(c => (int)c["CaseID"] == (int)jo["CaseID"]));
                jo.Add("Tags", t);

                t = JToken.FromObject(r["Apps"].Where(c => (int)c["CaseID"] == (int)jo["CaseID"]));
                jo.Add("Apps", t);
            }

            r.Remove("Tags");
            r.Remove("Apps");
            return JsonConvert.SerializeObject(r);
        }

        public static string CheckAttPermission(string json)
        {
            // When not logged in, the method returns code 1 with a localized message and sends no
            // request.
            if (!GlobalStates.IsActiveServerLogined)
            {
                return ReturnJsonResult(1, GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert"));
            }
            var result = GlobalServices.RequestService.RequestData(WebService.Content, approveRequired: true, controller: "Case", action: "CheckCasePermission", postType: PostType.Json, args: json);
            return result;
        }

        public static string BuyCase(string json)
        {
            JObject j = JObject.Parse(json);
            var s = JsonConvert.SerializeObject(j);
            var result = GlobalServices.RequestService.RequestData(WebService.Content, approveRequired: true, controller: "Case", action: "BuyCase", postType: PostType.Json, args: s);
            j = JObject.Parse(result);

            // Codes -1 to 4 overwrite "msg" with fixed text; any other code keeps the server's
            // msg. The reply must be JSON with an integer "code", or this throws uncaught.
            switch (j["code"].Value<int>())
            {
                case -1:
                    j["msg"] = JToken.FromObject("意外错误，请稍后重试！");
                    break;
                case 0:
                    j["msg"] = JToken.FromObject("购买成功！");
                    break;
                case 1:
                    j["msg"] = JToken.FromObject("用户无权限购买！");
                    break;
                case 2:
                    j["msg"] = JToken.FromObject("支付密码错误，请检查！");
                    break;
                case 3:
                    j["msg"] = JToken.FromObject("余额不足，不能购买！");
                    break;
                case 4:
                    j["msg"] = JToken.FromObject("验证码不正确！");
                    break;
            }

            return JsonConvert.SerializeObject(j);
        }

        /// <summary>
        /// Each file holds one JavaScript statement that assigns an object to a global variable.
        /// </summary>
        static string favList = GlobalConstants.MiscPath + @"\js\casefavlist1.js";
        static string downList = GlobalConstants.MiscPath + @"\js\casedownlist1.js";

        /// <summary>
        /// Writes an empty object only when the file is missing, so an existing list is kept.
        /// </summary>
        public static void CreateFavList()
        {
            if (!File.Exists(favList))
            {
                GlobalServices.CommonService.WriteTxt(favList, "var CaseFav={}");
            }
        }

        public static void CreateDownList()
        {
            if (!File.Exists(downList))
            {
                GlobalServices.CommonService.WriteTxt(downList, "var CaseDown={}");
            }
        }

        /// <summary>
        /// Overwrites the whole file. str is inserted as given, not checked, so it must be a valid
        /// object literal: "{\"3\":1}" gives var CaseFav={"3":1}.
        /// </summary>
        public static void CreateFavList(string str)
        {
            File.WriteAllText(favList, "var CaseFav=" + str, Encoding.UTF8);
        }

        public static string AddFav(string json)
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                // Returns the NotLogined status code and sends no request.
                return ReturnJsonResult((int)GlobalEnums.ForumStatus.NotLogined, "请先登录");
            }
            // Favourites go to the Account service's User controller, not to the Content service.
            return GlobalServices.RequestService.RequestData(WebService.Account, approveRequired: true, controller: "User", action: "InsertFavorite", postType: PostType.Json, args: json);
        }

        public static void CreateDownList(string str)
        {
            // Like the favourite list, it replaces the file with the given text unchecked.
            File.WriteAllText(downList, "var CaseDown=" + str, Encoding.UTF8);
        }

        public static string AddDown(string json)
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                return ReturnJsonResult((int)GlobalEnums.ForumStatus.NotLogined, "请先登录");
            }
            // Downloads are recorded through the InsertUsed action.
            return GlobalServices.RequestService.RequestData(WebService.Account, approveRequired: true, controller: "User", action: "InsertUsed", postType: PostType.Json, args: json);
        }


        public static string ReturnJsonResult(int code, object msg)
        {
            // Serializing msg quotes and escapes strings and writes dates as ISO 8601, so
            // ReturnJsonResult(1, "x") gives {"code":1,"msg":"x"}.
            var msgJson = JsonConvert.SerializeObject(msg, new IsoDateTimeConverter());
            return "{\"code\":" + code + ",\"msg\":" + msgJson + "}";
        }

        public static string ReturnJsonResult(int code, object msg, object result)
        {
            var msgJson = JsonConvert.SerializeObject(msg, new IsoDateTimeConverter());
            var resultJson = JsonConvert.SerializeObject(result, new IsoDateTimeConverter());
            // result is serialized the same way; a null result is written as null.
            return "{\"code\":" + code + ",\"msg\":" + msgJson + ",\"result\":" + resultJson + "}";
        }
    }
}
