/*
 * An MVC controller for the share board pages, rendered inside the "Share" layout. Page actions
 * such as sharetopics, topicdetail and postmodify set view defaults, ask the backend through
 * GlobalServices.RequestService.RequestData, copy chosen JSON fields into ViewData and call
 * Render. Data actions mostly pass the client's "json" parameter through unchanged and return the
 * backend's reply text as StringContent. Write actions build their own JObject from every request
 * parameter first, and favorite, used-list and own-topic calls return a fixed reply when
 * GlobalStates.IsActiveServerLogined is false. Post lists and single posts go through ShareModel,
 * which nests attachments into each post.
 */
using System;
using HttpServer;
using HttpServer.Mvc;
using HttpServer.Mvc.Controllers;
using HttpServer.Mvc.ActionResults;
using RalsaRio.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaRio.Share.Models;
using System.Web;

namespace RalsaRio.Share.Controllers
{
    [Layout("Share")]
    class ShareController : Controller
    {
        /// <summary>
        /// Returns a shallow copy made by MemberwiseClone, so reference-typed fields are shared
        /// between the copy and the source.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        protected override IActionResult OnException(Exception err)
        {
            // Sends the browser to the error page with the failing request's path and query,
            // encoded by MyUrlEnCode, as the msg parameter.
            return Redirect("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(Request.Uri.PathAndQuery));
        }

        public IActionResult shareindex()
        {
            return Render();
        }

        public IActionResult addtopic()
        {
            return Render();
        }

        public IActionResult searchtopic()
        {
            return Render();
        }

        public IActionResult sharetopics()
        {
            var jBoardPar = new JObject();
            // int.Parse throws when boardid is not a valid integer, so the board id must always be
            // supplied as digits.
            jBoardPar.Add("boardid", int.Parse(Parameters["boardid"]));
            string sBoardinfo = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.POST, "Share", "GetShareBoard", JsonConvert.SerializeObject(jBoardPar));
            JObject jBoardinfo = JObject.Parse(sBoardinfo);
            ViewData["userid"] = GlobalStates.MemberID;
            // SelectToken returns null for a missing path, and Value on it then fails instead of
            // defaulting, so the reply must carry query.topicnum, postnum, boardmaster and
            // boardname.
            ViewData["topicnum"] = jBoardinfo.SelectToken("query.topicnum").Value<int>();
            ViewData["postnum"] = jBoardinfo.SelectToken("query.postnum").Value<int>();
            // A JSON null boardmaster reads as a null string; it is stored as "" so the view
            // always gets a string.
            if (jBoardinfo.SelectToken("query.boardmaster").Value<string>() == null)
                ViewData["boardmaster"] = "";
            else
                ViewData["boardmaster"] = jBoardinfo.SelectToken("query.boardmaster").Value<string>();
            ViewData["boardname"] = jBoardinfo.SelectToken("query.boardname").Value<string>();

            return Render();
        }

        public IActionResult topicdetail()
        {
            // Every key the view reads gets a default first, so it renders the same set of keys
            // whatever the backend returns.
            ViewData["userid"] = GlobalStates.MemberID;
            ViewData["isAdmin"] = 0;
            ViewData["topicState"] = "";
            ViewData["topic"] = "";
            ViewData["isbest"] = 0;
            ViewData["istop"] = 0;
            ViewData["ishighlight"] = 0;
            ViewData["islock"] = 0;
            ViewData["downurl"] = GlobalConstants.DownloadURL;

            JObject jTopicinfo = new JObject();
            string sIsBoardAdmin;
            // Admin rights are checked only when a boardid is passed; without one isAdmin stays 0.
            if (Parameters.Exists("boardid"))
            {
                var jAdminPar = new JObject();
                jAdminPar.Add("boardid", int.Parse(Parameters["boardid"]));
                sIsBoardAdmin = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.POST, "Share", "GetShareIsBoardAdmin", JsonConvert.SerializeObject(jAdminPar));
                // jTopicinfo only holds this admin reply until the topic reply replaces it below;
                // just its top-level code is read, and only 1 counts as admin.
                jTopicinfo = JObject.Parse(sIsBoardAdmin);
                if (jTopicinfo["code"].Value<int>() == 1)
                    ViewData["isAdmin"] = 1;
            }

            var jTopicPar = new JObject();
            jTopicPar.Add("topicid", int.Parse(Parameters["topicid"]));
            string sTopicinfo = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.POST, "Share", "GetShareTopic", JsonConvert.SerializeObject(jTopicPar));
            jTopicinfo = JObject.Parse(sTopicinfo);
            // topicState collects icon spans in order: islock 2 adds the lock span, then isbest 1
            // adds the best span. For islock 2 and isbest 1 both spans are appended, lock first;
            // for any other values it stays "".
            if (jTopicinfo.SelectToken("query.islock").Value<int>() == 2)
                ViewData["topicState"] += "<span class=\"m_lock\"></span>";
            if (jTopicinfo.SelectToken("query.isbest").Value<int>() == 1)
                ViewData["topicState"] += "<span class=\"m_best\"></span>";

            ViewData["isbest"] = jTopicinfo.SelectToken("query.isbest").Value<int>();
            ViewData["istop"] = jTopicinfo.SelectToken("query.istop").Value<int>();
            ViewData["ishighlight"] = jTopicinfo.SelectToken("query.ishighlight").Value<int>();
            ViewData["islock"] = jTopicinfo.SelectToken("query.islock").Value<int>();

            ViewData["topic"] = jTopicinfo.SelectToken("query.title").Value<string>();
            // tagname sits at the top level of the reply, not under query. ToString is used
            // instead of Value<string>, so a token of any type still yields text.
            ViewData["tagname"] = jTopicinfo.SelectToken("tagname").ToString();
            ViewData["boardid"] = jTopicinfo.SelectToken("query.boardid").ToString();
                        
            return Render();
        }

        public IActionResult GetShareBoards()
        {
            string sGetShareBoards = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.POST, "Share", "GetShareBoards");
            return new StringContent(sGetShareBoards);
        }

        public IActionResult GetShareTopics()
        {
            string sGetShareTopics = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.POST, "Share", "GetShareTopics", Parameters["json"]);
            return new StringContent(sGetShareTopics);
        }

        public IActionResult GetSearchShareTopic()
        {
            string sGetSearchShareTopic = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.POST, "Share", "GetSearchShareTopic", Parameters["json"]);
            return new StringContent(sGetSearchShareTopic);
        }

        /// <summary>
        /// Forwards a new topic as a PUT. Each request parameter becomes one JSON property under
        /// the same name; JObject.Add throws if two parameters share a name.
        /// </summary>
        public IActionResult InsertShareTopic()
        {
            var jPar = new JObject();

	        foreach (var item in Parameters) {
                if (item.Name == "body")
                {
                    // Every occurrence of GlobalStates.WebServerUrl is removed from the body, so a
                    // link written as WebServerUrl + "/img/a.png" is stored as "/img/a.png".
                    jPar.Add(item.Name, item.Value.Replace(GlobalStates.WebServerUrl, ""));
                }
                else if (item.Name == "title")
                {
                    // The title is HTML-encoded before sending, so "<b>" is stored as "&lt;b&gt;".
                    jPar.Add(item.Name, HttpUtility.HtmlEncode(item.Value));
                }
                else
                {
                    jPar.Add(item.Name, item.Value);
                }
	        }

	        string sInsertTopic = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "InsertShareTopic", JsonConvert.SerializeObject(jPar));
            return new StringContent(sInsertTopic);
        }

        public IActionResult submittopic()
        {
            // Fills the message, id and panel keys the view reads; both the success and error
            // panels start with the "hide" value.
            ViewData["msg"] = "";
            ViewData["topicid"] = "";
            ViewData["boardid"] = "";
            ViewData["success"] = "hide";
            ViewData["error"] = "hide";

            return Render();
        }

        public IActionResult GetSharePosts()
        {
            // Goes through ShareModel so each post arrives with its own atts and logs; the model
            // returns null if the fetch or merge throws.
            string sPosts = ShareModel.GetSharePosts(Parameters["json"]);

            return new StringContent(sPosts);
        }

        /// <summary>
        /// Same parameter mapping as InsertShareTopic (body stripped of WebServerUrl, title
        /// HTML-encoded), sent to the ReplySharePost endpoint.
        /// </summary>
        public IActionResult ReplyShareTopic()
        {
            var jPar = new JObject();

	        foreach (var item in Parameters) {
                if (item.Name == "body")
                {
                    jPar.Add(item.Name, item.Value.Replace(GlobalStates.WebServerUrl, ""));
                }
                else if (item.Name == "title")
                {
                    jPar.Add(item.Name, HttpUtility.HtmlEncode( item.Value));
                }
                else
                {
                    jPar.Add(item.Name, item.Value);
                }
	        }

	        string sReplySharePost = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "ReplySharePost", JsonConvert.SerializeObject(jPar));
            
            return new StringContent(sReplySharePost);
        }

        public IActionResult InsertSharePostComment()
        {
	        var jPar = new JObject();

	        // Unlike the topic and reply actions, only body is rewritten here; a title parameter
	        // is passed on without HTML encoding.
	        foreach (var item in Parameters) {
                if (item.Name == "body")
                {
                    jPar.Add(item.Name, item.Value.Replace(GlobalStates.WebServerUrl, ""));
                }
                else
                {
                    jPar.Add(item.Name, item.Value);
                }
	        }

	        string sInsertPostComments = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "InsertSharePostComment", JsonConvert.SerializeObject(jPar));
            
            return new StringContent(sInsertPostComments);
        }

        public IActionResult sharedownload()
	    {
		    ViewData["msg"] = "";
		    ViewData["downurl"] = "";
		    ViewData["filename"] = "";
		    ViewData["topicid"] = "";
		    ViewData["boardid"] = "";

            // Performs the payment first, then renders the result page. The same json parameter is
            // parsed again below to get the file and topic fields.
            string sDownPayResult = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "DownloadPayment", Parameters["json"]);
		    var jDownPayResult = JObject.Parse(sDownPayResult);
		    var jDownPayPar = JObject.Parse(Parameters["json"]);

		    // A code of 1 or more is treated as success and is the only case that builds a
		    // download link; otherwise just the backend message is shown.
		    if (jDownPayResult["code"].Value<int>() >= 1)
            {
			    ViewData["msg"] =  jDownPayResult["msg"].Value<string>();
			    // Builds a custom-scheme link from the request's filepath and filename, joined in
			    // as given without URL encoding.
			    ViewData["downurl"] =  "ralsario://DownloadShare/?type=share&saveas=&path=" + jDownPayPar["filepath"].Value<string>() + "&filename=" + jDownPayPar["filename"].Value<string>();
			    ViewData["filename"] =  jDownPayPar["filename"].Value<string>();
		    }
            else
            {
			    ViewData["msg"] =  jDownPayResult["msg"].Value<string>();
            }

		    // topicid and boardid come from the request json in both branches, so they must be
		    // present and numeric even when the payment fails.
		    ViewData["topicid"] =  jDownPayPar["topicid"].Value<int>();
		    ViewData["boardid"] =  jDownPayPar["boardid"].Value<int>();

		    return Render();
	    }

        public IActionResult UpdateShareTopicState()
        {
            string sUpdateResult = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "UpdateShareTopicState", Parameters["json"]);

            return new StringContent(sUpdateResult);
        }

        public IActionResult UpdateSharePostState()
        {
            string sUpdateResult = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "UpdateSharePostState", Parameters["json"]);


            return new StringContent(sUpdateResult);
        }

        public IActionResult UpdateSharePostCommentState()
        {
            string sUpdateResult = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "UpdateSharePostCommentState", Parameters["json"]);

            return new StringContent(sUpdateResult);
        }

        public IActionResult UpdateShareTags()
        {
            string sUpdateResult = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "UpdateShareTags", Parameters["json"]);

            return new StringContent(sUpdateResult);
        }

        public IActionResult GetShareComments()
        {
            string sComments = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.POST, "Share", "GetShareComments", Parameters["json"]);

            return new StringContent(sComments);
        }

        public IActionResult CheckCanDownload()
        {
            // Only asks the backend whether a download is allowed and returns its reply as is.
            string sCanDownload = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "CheckCanDownload", Parameters["json"]);

            return new StringContent(sCanDownload);
        }

        public IActionResult DownloadPayment()
        {
            // Same backend call as sharedownload, but the raw reply is returned instead of a
            // rendered page.
            string sCanDownload = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "DownloadPayment", Parameters["json"]);

            return new StringContent(sCanDownload);
        }

        public IActionResult postmodify()
        {
            ViewData["topic"] = "";
            ViewData["body"] = "";
            // The json default is an empty query list, so the view has valid data even when no
            // post is found.
            ViewData["json"] = "{\"query\":[]}";
            ViewData["hiden"] = "";

            var jPostPar = new JObject();
            jPostPar.Add("boardid", int.Parse(Parameters["boardid"]));
            jPostPar.Add("topicid", int.Parse(Parameters["topicid"]));
            jPostPar.Add("postid", int.Parse(Parameters["postid"]));
            string sPost = ShareModel.GetSharePost(JsonConvert.SerializeObject(jPostPar));
            // ShareModel returns the string "0" unchanged when the backend finds no post; the form
            // is then marked "hide" and rendered with the defaults.
            if (sPost == "0")
            {
                ViewData["hiden"] = "hide";
                return Render();
            }

            // A null from ShareModel, which is its error result, makes JObject.Parse throw here.
            JObject jPost = JObject.Parse(sPost);
            // Only the first entry of query fills the title and body fields; the whole reply still
            // goes to the view as json.
            ViewData["topic"] = jPost.SelectToken("query[0].topic").Value<string>();
            ViewData["body"] = jPost.SelectToken("query[0].body").Value<string>();
            
            ViewData["json"] = sPost;

            return Render();
        }

        /// <summary>
        /// Edits an existing post. It uses the same parameter mapping as InsertShareTopic and sends
        /// the result to the UpdateSharePost endpoint.
        /// </summary>
        public IActionResult UpdateShareNote()
        {
	        var jPar = new JObject();

	        foreach (var item in Parameters) {
                if (item.Name == "body")
                {
                    jPar.Add(item.Name, item.Value.Replace(GlobalStates.WebServerUrl, ""));
                }
                else if (item.Name == "title")
                {
                    jPar.Add(item.Name, HttpUtility.HtmlEncode(item.Value));
                }
                else
                {
                    jPar.Add(item.Name, item.Value);
                }
	        }

	        string sUpdateSharePost = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "UpdateSharePost", JsonConvert.SerializeObject(jPar));
            
            return new StringContent(sUpdateSharePost);
        }

        public IActionResult UpdateShareTopicBoard()
        {
            string sUpdateResult = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "UpdateShareTopicBoard", Parameters["json"]);

            return new StringContent(sUpdateResult);
        }

        public IActionResult AddFavList()
        {
            // Without a login this returns a fixed JSON reply with code 3 and a message, and the
            // account service is never called.
            if (!GlobalStates.IsActiveServerLogined)
        	    return new StringContent("{\"code\":3,\"msg\":\"请先登录\"}");

            var jFavPar = new JObject();
            // The topic id is sent as contentid, and ctype tags the favorite as share content.
            jFavPar.Add("contentid", int.Parse(Parameters["topicid"]));
            jFavPar.Add("ctype", (int)GlobalEnums.ProductType.Share);
            string sFavPar = JsonConvert.SerializeObject(jFavPar);
            string sFavResult = GlobalServices.RequestService.RequestData(WebService.Account, RequestHttpVerb.PUT, "User", "InsertFavorite", sFavPar);

            return new StringContent(sFavResult);
        }

        public IActionResult GetFavList()
        {
            if (!GlobalStates.IsActiveServerLogined)
        	    return new StringContent("");

	        var jPar = JObject.Parse(Parameters["json"]);
	        // ctype is added to the client's json; JObject.Add throws if the client already sent a
	        // ctype.
	        jPar.Add("ctype", (int)GlobalEnums.ProductType.Share);
	        
            string sFavList = GlobalServices.RequestService.RequestData(WebService.Account, RequestHttpVerb.PUT, "User", "GetFavoriteList", JsonConvert.SerializeObject(jPar));

            return new StringContent(sFavList);
        }

        public IActionResult GetFavState()
        {
            if (!GlobalStates.IsActiveServerLogined)
                return new StringContent("{\"code\":0,\"msg\":0}");

            var jFavPar = new JObject();
            jFavPar.Add("contentid", int.Parse(Parameters["topicid"]));
            jFavPar.Add("ctype", (int)GlobalEnums.ProductType.Share);
            string sFavPar = JsonConvert.SerializeObject(jFavPar);
            string sFavState = GlobalServices.RequestService.RequestData(WebService.Account, RequestHttpVerb.PUT, "User", "GetFavState", sFavPar);

            return new StringContent(sFavState);
        }

        public IActionResult sharefav()
        {
            return Render();
        }

        public IActionResult GetUsedList()
        {
            if (!GlobalStates.IsActiveServerLogined)
        	    return new StringContent("");

	        var jPar = JObject.Parse(Parameters["json"]);
	        jPar.Add("ctype", (int)GlobalEnums.ProductType.Share);
	        // isbuy is always sent as -1, together with the share ctype, on top of the client's
	        // own fields.
	        jPar.Add("isbuy", -1);
	        
            string sUsedList = GlobalServices.RequestService.RequestData(WebService.Account, RequestHttpVerb.PUT, "User", "GetUsedList", JsonConvert.SerializeObject(jPar));

            return new StringContent(sUsedList);
        }

        public IActionResult GetMyShareTopic()
        {
            // Returns an empty string without calling the backend when not logged in.
            if (!GlobalStates.IsActiveServerLogined)
        	    return new StringContent("");
        	    
            string sTopic = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "GetMyShareTopic", Parameters["json"]);

            return new StringContent(sTopic);
        }

        public IActionResult DownloadShareAtt()
        {
            // Passes the client json through and returns the backend's reply, whatever text it is.
            string sAttPath = GlobalServices.RequestService.RequestData(WebService.Content, RequestHttpVerb.PUT, "Share", "DownloadShareAtt", Parameters["json"]);

            return new StringContent(sAttPath);
        }


    }
}
