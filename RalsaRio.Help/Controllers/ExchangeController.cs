/*
 * Serves the question-and-answer pages and their AJAX endpoints. Page actions call Render; the two
 * detail pages first fetch a topic through GlobalServices.RequestService.RequestData and put the
 * reply JSON and fields read from it into ViewData. Data actions mostly pass the request's json
 * parameter to RequestData under the "Help" module and return the reply string unchanged as the
 * body. Some first rewrite the JSON, and the favorite actions check
 * GlobalStates.IsActiveServerLogined before calling. Exceptions that reach OnException become a
 * redirect to the error page.
 */
using System;
using HttpServer.Mvc;
using HttpServer.Mvc.ActionResults;
using RalsaRio.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;

namespace RalsaRio.Help.Controllers
{
    [Layout("Exchange")]
    class ExchangeController : HttpServer.Mvc.Controllers.Controller
    {
        /// <summary>
        /// Puts the failing request's path and query, encoded by MyUrlEnCode, into the msg
        /// parameter. A JSON parse error in any action, for example, ends here rather than in a
        /// partial response.
        /// </summary>
        protected override IActionResult OnException(Exception err)
        {
            return Redirect("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(Request.Uri.PathAndQuery));
        }

        /// <summary>
        /// MemberwiseClone is a shallow copy, so reference-typed fields stay shared between the
        /// original and the clone.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Builds an id token from a raw parameter. "42" parses as a long and becomes the JSON
        /// number 42, while "abc" stays the JSON string "abc". A missing parameter fails TryParse
        /// and becomes a JValue holding a null string.
        /// </summary>
        private static JToken JsonId(string value)
        {
            long id;
            return long.TryParse(value, out id) ? new JValue(id) : new JValue(value);
        }
        #region 问答


        //问答列表
        public IActionResult exchangelist()
        {
            return Render();
        }


        //问答提问
        public IActionResult addexchange()
        {
            return Render();
        }

        //问答详细页
        public IActionResult exchangedetail()
        {
            // The topicid parameter goes through JsonId, so numeric ids are sent as numbers rather
            // than quoted strings.
            string strJson =
                GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetOneExchangeTopicPost",
                                                          new[] { JsonConvert.SerializeObject(new JObject { { "topicid", JsonId(Parameters["topicid"]) } }) });
            // The full reply is handed to the view as json. Title and ispublic are also read out
            // here for the page itself, so a reply that is not valid JSON throws and goes to
            // OnException.
            JObject jObj = JObject.Parse(strJson);
            ViewData["json"] = strJson;
            ViewData["title"] = jObj.SelectToken("topic.title").Value<string>();
            ViewData["userid"] = GlobalStates.MemberID;
            // The view gets 1 when GlobalStates.TeamJson holds any text, and 0 when it is null or
            // empty.
            ViewData["isteam"] = String.IsNullOrEmpty(GlobalStates.TeamJson) ? 0 : 1;
            ViewData["downurl"] = GlobalConstants.DownloadURL;
            ViewData["ispublic"] = jObj.SelectToken("topic.ispublic").Value<int>();
            return Render();
        }

        //问答评论
        public IActionResult exchangetalk()
        {
            // Both topicid and parentid go through JsonId, so each is sent as a number when it
            // parses as a long.
            string strJson =
               GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetExchangePostForTalk",
                                                         new[] { JsonConvert.SerializeObject(new JObject { { "topicid", JsonId(Parameters["topicid"]) }, { "parentid", JsonId(Parameters["parentid"]) } }) });
            JObject jObj = JObject.Parse(strJson);
            ViewData["title"] = jObj.SelectToken("topic.title").Value<string>();
            ViewData["json"] = strJson;
            ViewData["userid"] = GlobalStates.MemberID;
            ViewData["isteam"] = String.IsNullOrEmpty(GlobalStates.TeamJson) ? 0 : 1;
            ViewData["downurl"] = GlobalConstants.DownloadURL;
            // atuserid is passed to the view as received, without JsonId conversion.
            ViewData["atuserid"] = Parameters["atuserid"];
            return Render();
        }

        //收藏问答列表
        public IActionResult exchangefavlist()
        {
            return Render();
        }

        //搜索问答
        public IActionResult searchexchangelist()
        {
            return Render();
        }


        //得到私有货币余额
        public IActionResult GetPrivateSEMoney()
        {
            // The call has an empty argument array, so the result depends only on state held
            // outside this request.
            string strXml = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetPrivateSEMoney", new string[] { });
            return new StringContent(strXml);
        }

        //加载问答列表
        public IActionResult GetAllExchangeTopicList()
        {
            // This action and the next three differ only in the remote method name. The client's
            // json string is forwarded without parsing, so its shape is checked only by the
            // receiver.
            string strJson =
                GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetAllExchangeTopicList",
                                                          new[] { Parameters["json"] });
            return new StringContent(strJson);
        }

        //加载我的问答列表
        public IActionResult GetMyExchangeTopicList()
        {
            string strJson =
                GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetMyExchangeTopicList",
                                                          new[] { Parameters["json"] });
            return new StringContent(strJson);
        }

        //加载我回答的问题列表
        public IActionResult GetJoinExchangeTopicList()
        {
            string strJson =
                GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetJoinExchangeTopicList",
                                                          new[] { Parameters["json"] });
            return new StringContent(strJson);
        }

        //加载搜索问答列表
        public IActionResult GetSearchExchangeTopicList()
        {
            string strJson =
                GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetSearchExchangeTopicList",
                                                          new[] { Parameters["json"] });
            return new StringContent(strJson);
        }

        //提问
        public IActionResult InsertExchangeTopic()
        {
            // The json parameter must hold string fields named body and title, since both are read
            // and replaced in place before sending.
            JObject jObj = JObject.Parse(Parameters["json"]);
            // Every occurrence of GlobalStates.WebServerUrl is removed from the body. A link that
            // starts with that URL keeps only the part after it.
            jObj["body"].Replace(jObj["body"].Value<String>().Replace(GlobalStates.WebServerUrl, ""));
            // The title is HTML-encoded before sending, so "a<b" is stored as "a&lt;b". The body
            // is not encoded.
            jObj["title"].Replace(HttpUtility.HtmlEncode(jObj["title"].Value<string>()));
            String strJson = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "InsertExchangeTopic", new[] { JsonConvert.SerializeObject(jObj) });
            return new StringContent(strJson);
        }

        //回答问题
        public IActionResult InsertReplyExchangeTopic()
        {
            // Same body and title rewrite as InsertExchangeTopic, sent to a different remote
            // method.
            JObject jObj = JObject.Parse(Parameters["json"]);
            jObj["body"].Replace(jObj["body"].Value<String>().Replace(GlobalStates.WebServerUrl, ""));
            jObj["title"].Replace(HttpUtility.HtmlEncode(jObj["title"].Value<string>()));
            String strJson = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "InsertReplyExchangeTopic", new[] { JsonConvert.SerializeObject(jObj) });
            return new StringContent(strJson);
        }


        //关闭问题
        public IActionResult CloseExchangeTopic()
        {
            JObject jObj = JObject.Parse(Parameters["json"]);
            // JObject.Add throws if the client JSON already has a state or islock property, so the
            // client cannot supply these values.
            jObj.Add("state", 3);
            jObj.Add("islock", -1);
            String strJson = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "UpdateExchangeTopicState", new[] { JsonConvert.SerializeObject(jObj) });
            return new StringContent(strJson);
        }

        //删除问题
        public IActionResult UpdateExchangeTopicState()
        {

            JObject jObj = JObject.Parse(Parameters["json"]);
            // Sends to the same remote method as CloseExchangeTopic. Only the added fields differ:
            // state -1 here, with no islock.
            jObj.Add("state", -1);
            String strJson = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "UpdateExchangeTopicState", new[] { JsonConvert.SerializeObject(jObj) });
            return new StringContent(strJson);

        }


        //删除回答
        public IActionResult UpdateExchangePostState()
        {
            // Unlike the topic actions above, no state is added here; the client's json goes out
            // exactly as received.
            String strJson = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "UpdateExchangePostState", new[] { Parameters["json"] });
            return new StringContent(strJson);
        }

        //打赏SE币
        public IActionResult RewardSEMoney()
        {
            String strJson = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "RewardSEMoney", new[] { Parameters["json"] });
            return new StringContent(strJson);
        }

        //选择最终答案
        public IActionResult SelectedAnswer()
        {
            String strJson = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "SelectedAnswer", new[] { Parameters["json"] });
            return new StringContent(strJson);
        }

        //根据问答ID获取新的评论
        public IActionResult GetNewExchangePostForTalk()
        {
            String strJson = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetNewExchangePostForTalk", new[] { Parameters["json"] });
            return new StringContent(strJson);
        }

        //问答收藏
        public IActionResult AddFavList()
        {
            // When not logged in, the client gets a fixed JSON reply with code 3 and no remote
            // call is made.
            if (!GlobalStates.IsActiveServerLogined)
            {
                return new StringContent("{\"code\":3,\"msg\":\"请先登录\"}");
            }
            // The request is built on the server from topicid and a fixed ctype of 2. It goes to
            // the Account service's "User" module instead of Content/"Help".
            String json = JsonConvert.SerializeObject(new JObject { { "contentid", JsonId(Parameters["topicid"]) }, { "ctype", 2 } });
            String state = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "InsertFavorite", new[] { json });
            return new StringContent(state);
        }

        //判断是否有收藏
        public IActionResult GetFavState()
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                // When not logged in, the reply reports code 0 and msg 0 without asking the
                // Account service.
                return new StringContent("{\"code\":0,\"msg\":0}");
            }
            String json = JsonConvert.SerializeObject(new JObject { { "contentid", JsonId(Parameters["topicid"]) }, { "ctype", 2 } });
            // Sends the same contentid and ctype JSON as AddFavList, so both actions address the
            // same favorite record.
            String state = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetFavState", new[] { json });
            return new StringContent(state);
        }

        //获取我收藏的问答
        public IActionResult GetExchangeFavList()
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                // When not logged in, the body is an empty string rather than JSON, so the client
                // must handle an empty reply.
                return new StringContent("");
            }
            String strJson = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetExchangeFavList", new[] { Parameters["json"] });
            return new StringContent(strJson);
        }

        //回复评论
        public IActionResult InsertReplyExchangePosts()
        {
            // Repeats the body URL stripping and title encoding of InsertExchangeTopic. Note that
            // the remote method name is singular, InsertReplyExchangePost.
            JObject jObj = JObject.Parse(Parameters["json"]);
            jObj["body"].Replace(jObj["body"].Value<String>().Replace(GlobalStates.WebServerUrl, ""));
            jObj["title"].Replace(HttpUtility.HtmlEncode(jObj["title"].Value<string>()));
            String strJson =
                GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help",
                                                          "InsertReplyExchangePost",
                                                          new[] { JsonConvert.SerializeObject(jObj) });
            return new StringContent(strJson);
        }

        //修改问题的分类
        public IActionResult ChangeExchangeCategory()
        {
            // Forwards the client's json unchanged. Any check on the new category is left to the
            // receiving method.
            String strJson = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "ChangeExchangeCategory", new[] { Parameters["json"] });
            return new StringContent(strJson);
        }
        #endregion

    }
}
