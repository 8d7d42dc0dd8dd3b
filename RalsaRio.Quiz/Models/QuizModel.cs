/*
 * Fetches quiz data from the content web service through RequestService.RequestData and reshapes
 * the JSON replies for callers. Several replies carry parent rows and child rows as separate
 * top-level arrays, so the methods nest each parent's matching children inside it and then drop
 * the flat child array. The two static helpers build the {code,msg,result} reply strings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Json = Newtonsoft.Json;


namespace RalsaRio.Quiz.Models
{
    public class QuizModel
    {
        public string GetQuizList(string json)
        {
            try
            {
                // Parsing and reserializing normalizes the caller's text; invalid JSON throws here
                // and ends in the catch, which returns null.
                JObject par = JObject.Parse(json);
                string sJson = JsonConvert.SerializeObject(par);

                string reply = RalsaRio.Interfaces.GlobalServices.RequestService.RequestData(RalsaRio.Interfaces.WebService.Content, 1, "Quiz", "GetQuizList", sJson);
                JObject jobj = JObject.Parse(reply);
                foreach (JObject item in jobj["query"])
                {
                    // Matching is by integer QuizID: a query item with QuizID 3 gets every Apps
                    // entry whose QuizID is 3, or an empty array when none match.
                    var matched = JToken.FromObject(jobj["Apps"].Where(p => (int)p["QuizID"] == (int)item["QuizID"]));
                    item.Add("Apps", matched);
                }
                // Removal waits until the loop ends, because every query item is matched against
                // the full Apps array.
                jobj.Remove("Apps");
                return JsonConvert.SerializeObject(jobj);
            }
            catch (Exception e)
            {
                // Any failure, including a missing query or Apps array or a non-numeric QuizID, is
                // logged and turns into a null return.
                RalsaRio.Interfaces.GlobalServices.CommonService.WriteLog(e);
                return null;
            }
        }

        public string GetOneQuizInfo(string quizID)
        {
            JObject par = new JObject();
            // The id is sent as a JSON string under the lowercase key quizid, and the raw reply is
            // returned unchanged.
            par.Add("quizid", quizID);
            string sJson = JsonConvert.SerializeObject(par);

            return RalsaRio.Interfaces.GlobalServices.RequestService.RequestData(RalsaRio.Interfaces.WebService.Content, 1, "Quiz", "GetOneQuizInfo", sJson);
        }

        public string GetQuizQuestAnswer(string json)
        {
            // Unlike GetQuizList, the caller's JSON is sent as is, and there is no try block, so
            // parse or cast errors reach the caller.
            string reply = RalsaRio.Interfaces.GlobalServices.RequestService.RequestData(RalsaRio.Interfaces.WebService.Content, 1, "Quiz", "GetQuizQuestAnswer", json);
            JObject jobj = JObject.Parse(reply);
            foreach (JObject item in jobj["quest"])
            {
                var matched = JToken.FromObject(jobj["answer"].Where(p => (int)p["QuestID"] == (int)item["QuestID"]));
                item.Add("answer", matched);
            }
            jobj.Remove("answer");
            return JsonConvert.SerializeObject(jobj);
        }

        public string GetQuizRecommendCase(string json)
        {
            string reply = RalsaRio.Interfaces.GlobalServices.RequestService.RequestData(RalsaRio.Interfaces.WebService.Content, 1, "Quiz", "GetQuizRecommendCase", json);
            JObject jobj = JObject.Parse(reply);
            foreach (JObject item in jobj["query"])
            {
                // Each case is matched twice by CaseID, once for Tags and once for Apps, before
                // either flat array is removed.
                var matched = JToken.FromObject(jobj["Tags"].Where(p => (int)p["CaseID"] == (int)item["CaseID"]));
                item.Add("Tags", matched);
                matched = JToken.FromObject(jobj["Apps"].Where(p => (int)p["CaseID"] == (int)item["CaseID"]));
                item.Add("Apps", matched);
            }
            jobj.Remove("Tags");
            jobj.Remove("Apps");
            return JsonConvert.SerializeObject(jobj);
        }

        #region -- 通用成功\失败返回 --

        /// <summary>
        /// 通用成功\失败返回
        /// </summary>
        /// <param name="code">要返回的代码</param>
        /// <param name="obj">返回的消息\结果对象只提供不带结果集的返回，结果为该JSON对象的result的属性</param>
        /// <returns>含有result的最简洁的JSON字符串对象</returns>
        public static string ReturnJsonResult(int code, object msg)
        {
            var msgJson = JsonConvert.SerializeObject(msg, new Json.Converters.IsoDateTimeConverter());
            // The reply is concatenated by hand; msgJson is already JSON text, so a string becomes
            // quoted and null becomes null, for example {"code":0,"msg":"ok"}.
            return "{\"code\":" + code + ",\"msg\":" + msgJson + "}";
        }

        /// <summary>
        /// 通用成功\失败返回
        /// </summary>
        /// <param name="code">要返回的代码</param>
        /// <param name="msg">msg</param>
        /// <param name="result">result</param>
        /// <returns>含有result的最简洁的JSON字符串对象</returns>
        public static string ReturnJsonResult(int code, Object msg, Object result)
        {
            // Both values are serialized separately, so result is embedded as a JSON value, not as
            // a quoted string.
            var strmsg = JsonConvert.SerializeObject(msg, new Json.Converters.IsoDateTimeConverter());
            var strresult = JsonConvert.SerializeObject(result, new Json.Converters.IsoDateTimeConverter());
            return "{\"code\":" + code + ",\"msg\":" + strmsg + ",\"result\":" + strresult + "}";
        }

        #endregion
    }
}
