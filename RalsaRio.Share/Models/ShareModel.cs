/*
 * Fetches share posts and nests each post's attachments, and for lists also its logs, into the
 * post object. The backend sends them as top-level "atts" and "logs" arrays keyed by postid; each
 * post gets the matching entries and the top-level arrays are removed. For example, atts
 * [{postid:5},{postid:7}] with query [{postid:5}] gives post 5 atts [{postid:5}]. Failures are
 * logged and turn into a null result.
 */
using RalsaRio.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace RalsaRio.Share.Models
{
    public class ShareModel
    {
        public static string GetSharePosts(string json)
        {
            try {
                string sPosts = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.POST, "Share", "GetSharePosts", json);
                var jPosts = JObject.Parse(sPosts);

                foreach (var item in jPosts["query"])
                {
                    var jData = item as JObject;

                    // Each post scans the whole atts array; a post with no match gets an empty
                    // array.
                    JToken jtAtts = JToken.FromObject(jPosts["atts"].Where(c => (int)c["postid"] == (int)jData["postid"]));
                    jData.Add("atts", jtAtts);

                    JToken jtLogs = JToken.FromObject(jPosts["logs"].Where(c => (int)c["postid"] == (int)jData["postid"]));
                    jData.Add("logs", jtLogs);
                }
                jPosts.Remove("atts");
                jPosts.Remove("logs");

                return JsonConvert.SerializeObject(jPosts);
            }
            catch (Exception err) {
				GlobalServices.CommonService.WriteLog(err);
                return null;
            }
        }

        public static string GetSharePost(string json)
        {
            try
            {
                string sPost = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "GetSharePost", json);
                // "0" is returned unparsed as a not-found signal, which postmodify checks for.
                if (sPost == "0")
                    return sPost;
                
                var jPost = JObject.Parse(sPost);

                foreach (var item in jPost["query"])
                {
                    var jData = item as JObject;
                    JToken jtAtts = JToken.FromObject(jPost["atts"].Where(c => (int)c["postid"] == (int)jData["postid"]));
                    jData.Add("atts", jtAtts);
                }
                jPost.Remove("atts");

                return JsonConvert.SerializeObject(jPost);
            }
            catch (Exception err)
            {
                GlobalServices.CommonService.WriteLog(err);
                return null;
            }
        }
    }
}
