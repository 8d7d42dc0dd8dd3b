/*
 * Serves the help-desk pages and their AJAX calls. Page actions check GlobalStates (login flag,
 * MemberID, TeamJson), fill ViewData and call Render. Data actions pass the posted "json" or
 * "title" parameter to a remote "Help" service method through GlobalServices.RequestService or
 * HelpModel, and return the reply as StringContent. question_page does the most work: it parses
 * one question's detail JSON and builds HTML fragments for the root body, its attachments, the
 * asker's follow-ups, viewer-dependent buttons and the answers list. Any exception an action does
 * not catch goes to OnException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using HttpServer;
using HttpServer.Mvc;
using HttpServer.Mvc.ActionResults;
using HttpServer.Mvc.Controllers;
using RalsaRio.Help.Models;
using RalsaRio.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalsaRio.Help.Controllers
{
    [Layout("Help")]
    class HelpController : Controller
    {
        #region 全局模板文件解析
        /// <summary>
        /// Any exception that escapes an action ends here. The user is redirected to /error.html,
        /// and the msg parameter carries the current path and query encoded by MyUrlEnCode, not the
        /// exception text.
        /// </summary>
        protected override IActionResult OnException(Exception err)
        {
            return Redirect("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(Request.Uri.PathAndQuery));
        }
        #region 解决复制对象 跨域问题
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so reference-typed fields of the controller are
        /// shared between the copy and the original.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
        #endregion
        #endregion
        #region 服务台页面
        /// <summary>
        /// 发起问题
        /// </summary>
        /// <returns></returns>
        public IActionResult question_p1()
        {
            // The key is set to empty first so the view always finds it. The team left-menu
            // template is loaded only when GlobalStates.TeamJson is non-empty.
            ViewData["HelpTeamLeftMenu"] = "";
            if (!string.IsNullOrEmpty(GlobalStates.TeamJson))
            {
                ViewData["HelpTeamLeftMenu"] = GlobalServices.TemplateService.GetTemplate("HelpTeamLeftMenu");
            }

            return Render();
        }
        /// <summary>
        /// 问题分类
        /// </summary>
        /// <returns></returns>
        public IActionResult question_p2()
        {
            // Any failure below is caught and becomes a redirect to the not-permission page with a
            // fixed message. This includes a missing "free" or "askcount" key, a non-integer value
            // or an unparsable server time.
            try
            {
                // InitProcess3 gets one empty-string argument. GetServerTime is called with a null
                // service name and no argument array.
                string json = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "InitProcess3", new[] { "" });
                string StrServerTime = GlobalServices.RequestService.RequestData(WebService.Content, 1, null, "GetServerTime");

                // These defaults are used when the service returns null: zero counts and the local
                // clock formatted as HH:mm, for example 14:05.
                ViewData["free"] = 0;
                ViewData["AskCount"] = 0;
                ViewData["ServerTime"] = DateTime.Now.ToString("HH:mm");
                if (json != null)
                {
                    JObject result = JObject.Parse(json);

                    ViewData["free"] = result["free"].Value<int>();
                    ViewData["AskCount"] = result["askcount"].Value<int>();
                    // The server's time replaces the local one only when the detail JSON is
                    // non-null and the time string is non-empty.
                    if (!string.IsNullOrEmpty(StrServerTime))
                    {
                        ViewData["ServerTime"] = DateTime.Parse(StrServerTime).ToString("HH:mm");
                    }
                }
                return Render();
            }
            catch
            {
                return Redirect("/user/notpermission?msg=" + GlobalServices.CommonService.MyUrlEnCode("页面错误！"));
            }
        }
        /// <summary>
        /// 提交问题,初始化转到问题详情页
        /// </summary>
        /// <returns></returns>
        public IActionResult question_p3()
        {
            // Posting a question needs an active server login. Without it, the user goes to the
            // not-permission page with the NotActiveServerLoginedAlert resource text.
            if (!GlobalStates.IsActiveServerLogined)
            {
                return Redirect("/user/notpermission?msg=" + GlobalServices.CommonService.MyUrlEnCode(GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert")));
            }
            // The reply is parsed with no null check, so a null or malformed reply throws and is
            // handled by OnException.
            string json = HelpModel.InsertNewQuestion(Parameters);

            JObject result = JObject.Parse(json);

            // All four keys are cleared so the view can show one of two panels. When code is 1 the
            // error panel gets the "hide" class; otherwise the success panel does.
            ViewData["msg"] = "";
            ViewData["success"] = "";
            ViewData["error"] = "";
            ViewData["QuestionID"] = "";

            if (result["code"].Value<int>() == 1)
            {
                ViewData["error"] = "hide";
                // On success the new question id is read from the second element of the "msg"
                // array. For example, msg = ["ok", "123"] gives "123".
                ViewData["QuestionID"] = result.SelectToken("msg[1]").Value<string>();
            }
            else
            {
                ViewData["success"] = "hide";
                // On failure "msg" is read as a single string, not as an array.
                ViewData["msg"] = result["msg"].Value<string>();
            }

            return Render();
        }
        /// <summary>
        /// 问题详情页面
        /// </summary>
        /// <returns></returns>
        public IActionResult question_page()
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                return Redirect("/user/notpermission?msg=" + GlobalServices.CommonService.MyUrlEnCode(GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert")));
            }
            // questionid is taken directly from the request parameters. The reply is parsed with
            // no null check, so a null reply throws into OnException.
            string json = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetOneQuetionDetail", new[] { Parameters["questionid"] });

            JObject result = JObject.Parse(json);


            // All four stay 0 when the reply has no question[0]. The body filters below then
            // compare against these zeros.
            int questionID = 0, questionBodyID = 0, qmemberid = 0, isResolved = 0;
            if (result.SelectToken("question[0]") != null)
            {
                questionID = result.SelectToken("question[0].QuestionID").Value<int>();
                qmemberid = result.SelectToken("question[0].MemberID").Value<int>();
                ViewData["QuestionID"] = questionID;
                // isResolved is compared with 4 further down. Values below 4 still show the
                // follow-up and first-answer controls.
                isResolved = result.SelectToken("question[0].isResolved").Value<int>();
                // Title and question are filled from the same Question field, HTML-encoded both
                // times.
                ViewData["QuestionTitle"] = HttpUtility.HtmlEncode(result.SelectToken("question[0].Question").Value<string>());
                ViewData["Question"] = HttpUtility.HtmlEncode(result.SelectToken("question[0].Question").Value<string>());
                ViewData["NickName"] = HttpUtility.HtmlEncode(result.SelectToken("question[0].MemberName").Value<string>());
                ViewData["VipLevel"] = GlobalStates.VIPLevel;

                ViewData["AnsweringUser"]="";
                // The "responding" line is added only when AnsweringUser is non-null. Its time is
                // shown with the first pattern the current culture gives for the 'g' (short date,
                // short time) format.
                if( result.SelectToken("question[0].AnsweringUser").Value<string>()!=null)
                {
                    ViewData["AnsweringUser"] = "<span class=\"line\"></span><h4>" + HttpUtility.HtmlEncode(result.SelectToken("question[0].AnsweringUser").Value<string>()) + " 于：" + result.SelectToken("question[0].AnsweringTime").Value<DateTime>().GetDateTimeFormats('g')[0] + " 响应服务请求</h4>";
                }



                //是系统关联问题，并且是团队id相等的问题
                if (result.SelectToken("cate").ToString() != "null" && result.SelectToken("cate.C1ID").Value<string>() != null && GlobalStates.MemberID != qmemberid && !string.IsNullOrEmpty(GlobalStates.TeamJson))
                {
                    // This branch runs when cate is not JSON null, C1ID is present, the viewer is
                    // not the asker and the viewer has team data. The line shows level-1 and
                    // level-2 names, and C3Name appears only in the title tooltip.
                    ViewData["Cate"] = "分类：<span title=\"" + HttpUtility.HtmlEncode(result.SelectToken("cate.C3Name").Value<string>()) + "\">" + HttpUtility.HtmlEncode(result.SelectToken("cate.C1Name").Value<string>()) + " - " + HttpUtility.HtmlEncode(result.SelectToken("cate.C2Name").Value<string>()) + "</span>";
                }
                ///拥有此电脑授权的求助人
                else if (!string.IsNullOrEmpty(GlobalStates.TeamJson) && GlobalStates.MemberID != qmemberid)
                {
                    // A team member viewing someone else's uncategorised question gets an edit
                    // link with id SetCate, which the page script can use.
                    ViewData["Cate"] = "未设置分类:<span id=\"SetCate\">[编辑分类]</span>";
                }
                else
                {
                    // The asker, or a viewer without team data, sees no category line.
                    ViewData["Cate"] = "";
                }

            }

            // Defaults to empty so the view has the key even when there are no bodies.
            ViewData["ZhuiWen"] = "";
            if (result.SelectToken("bodys[0]") != null)
            {
                // Root bodies have ParentID 0. If there are several, each loop pass overwrites the
                // same ViewData keys, so the last root's values and QBodyID remain.
                var roots = from p in result["bodys"]
                            where (int)p["ParentID"] == 0
                            select p;
                foreach (JToken q in roots)
                {
                    questionBodyID = (int)q["QBodyID"];

                    ViewData["QuestionText"] = GlobalServices.CommonService.HtmlDecode(q["QuestionText"].Value<string>());
                    ViewData["PostTime"] = q["PostTime"].Value<DateTime>().GetDateTimeFormats('g')[0];
                    ViewData["Atts"] = "";

                    // Each attachment's stored name is CRCCode, trimmed, plus the extension of
                    // Filename without its dot. For example, "ab12 " and "log.TXT" give "ab12.TXT"
                    // and the CSS class "txt".
                    if (result.SelectToken("atts[0]") != null)
                    {
                        string atts = "";
                        var askatt = from a in result["atts"]
                                     where (int)a["QBodyID"] == questionBodyID
                                     select a;
                        foreach (JToken att in askatt)
                        {
                            string path = att["CRCCode"].Value<string>();
                            string ext = Path.GetExtension(att["Filename"].Value<string>()).TrimStart('.');
                            string name = att["Filename"].Value<string>();
                            string file = HttpUtility.UrlEncode(path.Trim() + "." + ext);

                            // Each file yields two links to DownloadURL: a normal download and a
                            // second one with the extra saveas parameter. The original filename is
                            // passed URL-encoded for the download name.
                            atts += "<a href=\"" + GlobalConstants.DownloadURL + "?type=ques&path=" + file + "&filename=" + HttpUtility.UrlEncode(name) + "\" target=\"_blank\" class=\"" + HttpUtility.HtmlEncode(ext.ToLower()) + "\">" +
                                HttpUtility.HtmlEncode(name) +
                                "</a><a href=\"" + GlobalConstants.DownloadURL + "?saveas=&type=ques&path=" + file + "&filename=" + HttpUtility.UrlEncode(name) + "\" target=\"_blank\" class=\"othersave\" title=\"另存为\"></a>";
                        }
                        // The wrapper div is emitted only when at least one attachment matched
                        // this root body.
                        if (!string.IsNullOrEmpty(atts))
                        {
                            ViewData["Atts"] = "<div class=\"dialogue_ft\"><div class=\"annex\"><span>附件：</span>" + atts + "</div></div>";
                        }
                    }


                    int num = 0;
                    var zhui = "";
                    // Follow-ups are the bodies under this root that the asker wrote. Each one
                    // fills the question_page_zhuiwen template, and the results are concatenated
                    // into a single dl block.
                    foreach (JToken appendQuestion in result["bodys"].Where(c => (int)c["ParentID"] == questionBodyID && (int)c["MemberID"] == qmemberid))
                    {
                        num++;
                        string appendtext = GlobalServices.TemplateService.GetTemplate("question_page_zhuiwen");
                        // {posttime} uses the same 'g' date format as above. {questiontext} is
                        // passed through CommonService.HtmlDecode, so stored markup renders as
                        // HTML rather than being encoded.
                        appendtext = appendtext.Replace("{posttime}", appendQuestion["PostTime"].Value<DateTime>().GetDateTimeFormats('g')[0]).
                            Replace("{questiontext}", GlobalServices.CommonService.HtmlDecode(appendQuestion["QuestionText"].Value<string>()));

                        string atts = "";
                        // Attachments are matched by this follow-up's own QBodyID, not by the
                        // root's.
                        if (result.SelectToken("atts[0]") != null)
                        {
                            var txtatt = from a in result["atts"]
                                         where (int)a["QBodyID"] == (int)appendQuestion["QBodyID"]
                                         select a;
                            foreach (JToken att in txtatt)
                            {
                                string path = att["CRCCode"].Value<string>();
                                string ext = Path.GetExtension(att["Filename"].Value<string>()).TrimStart('.');
                                string name = att["Filename"].Value<string>();
                                string file = HttpUtility.UrlEncode(path.Trim() + "." + ext);

                                atts += "<a href=\"" + GlobalConstants.DownloadURL + "?type=ques&path=" + file + "&filename=" + HttpUtility.UrlEncode(name) + "\" target=\"_blank\" class=\"" + HttpUtility.HtmlEncode(ext.ToLower()) + "\">" +
                                    HttpUtility.HtmlEncode(name) +
                                    "</a><a href=\"" + GlobalConstants.DownloadURL + "?saveas=&type=ques&path=" + file + "&filename=" + HttpUtility.UrlEncode(name) + "\" target=\"_blank\" class=\"othersave\" title=\"另存为\"></a>";
                            }

                            if (!string.IsNullOrEmpty(atts))
                            {
                                atts = "<div class=\"dialogue_ft\"><div class=\"annex\"><span>附件：</span>" + atts + "</div></div>";
                            }
                        }
                        // {atts} is always replaced, with an empty string when there are no files,
                        // so the placeholder never reaches the page.
                        appendtext = appendtext.Replace("{atts}", atts);

                        zhui += appendtext;
                    }
                    if (!string.IsNullOrEmpty(zhui))
                    {
                        ViewData["ZhuiWen"] = "<dl>" + zhui + "</dl>";
                    }

                    ViewData["QuestionButton"] = "";
                    ViewData["QuestionForm"] = "";
                    // The local strings accumulate the markup. ViewData gets them only in the
                    // branches below, otherwise the keys stay empty.
                    string QuestionButton = "", QuestionForm = "";
                    //是否问题本人
                    if (GlobalStates.MemberID == qmemberid && isResolved <4)
                    {
                        // The asker gets a "supplement" button while isResolved is below 4. Its
                        // data-json has type 0 plus the question id, root body id and member ids;
                        // the asker's id appears twice here.
                        QuestionForm = "<div class=\"button clearfloat\"><a href=\"javascript:void(0)\" id=\"aa\" class=\"AnswerAddedBt m_blurbt\" data-form=\"q1\" data-json=\"{'type':0,'questionid':" + questionID + ",'parentid':" + questionBodyID + ",'qmemberid':" + qmemberid + ",'amemberid':" + GlobalStates.MemberID + "}\">问题补充</a></div>";
                        QuestionForm += "<div  class=\"aboutquestion\" id=\"q1\"></div>";
                        ViewData["QuestionForm"] = QuestionForm;
                    }
                    else
                    {
                        //判断是否有效的问题第一次解答
                        if (result["bodys"].Where(c => (int)c["ParentID"] == questionBodyID && (int)c["MemberID"] == GlobalStates.MemberID).Count() == 0 && isResolved <4)//第一次解答
                        {
                            if (result.SelectToken("question[0].SolveTime").Value<string>() == null)//没人解决
                            {

                                // A null SolveTime means nobody has taken the question. The viewer
                                // then sees radio choices from 5 to 30 minutes (5 is checked) and
                                // a take-on button carrying the ids.
                                QuestionButton = "<div><span>预计解答时间:</span>" +
                                            "<input type=\"radio\" name=\"SolveTime\" value=\"5\" id=\"SolveTime_5\" checked=\"checked\"/><label for=\"SolveTime_5\">5分钟</label>" +
                                            "<input type=\"radio\" name=\"SolveTime\" value=\"10\" id=\"SolveTime_10\"/><label for=\"SolveTime_10\">10分钟</label>" +
                                            "<input type=\"radio\" name=\"SolveTime\" value=\"15\" id=\"SolveTime_15\"/><label for=\"SolveTime_15\">15分钟</label>" +
                                            "<input type=\"radio\" name=\"SolveTime\" value=\"20\" id=\"SolveTime_20\"/><label for=\"SolveTime_20\">20分钟</label>" +
                                            "<input type=\"radio\" name=\"SolveTime\" value=\"25\" id=\"SolveTime_25\"/><label for=\"SolveTime_25\">25分钟</label>" +
                                            "<input type=\"radio\" name=\"SolveTime\" value=\"30\" id=\"SolveTime_30\"/><label for=\"SolveTime_30\">30分钟</label>" +
                                            "<span class=\"button\" id=\"SolveTimeBt\" data-json=\"'questionid':" + questionID + ",'parentid':" + questionBodyID + ",'qmemberid':" + qmemberid + ",'amemberid':" + GlobalStates.MemberID + "\">[我来解答]</span><span class=\"tips\" id=\"SolveTimeResult\"></span></div>";
                            }
                            else if (result.SelectToken("question[0].SolveID").Value<int>() != GlobalStates.MemberID)
                            {
                                // The question is taken by someone else, so the solver's name is
                                // shown with a reply button. If the viewer is the solver,
                                // QuestionButton stays empty.
                                QuestionButton = "<p>问题已经被<span>" + HttpUtility.HtmlEncode(result.SelectToken("question[0].SolveUser").Value<string>()) + "</span>接手,你是否继续<span  class=\"button\" id=\"ReplyTimeBt\">回复问题</span>?</p>";
                            }

                            ViewData["QuestionButton"] = QuestionButton;

                            // A hidden ToAnswer trigger (type 1) and the q1 container are added in
                            // every first-answer case, whatever the button state.
                            QuestionForm = QuestionForm + "<a href=\"javascript:void(0)\" id=\"ToAnswer\" class=\"AnswerAddedBt m_blurbt hide\" data-form=\"q1\" data-json=\"{'type':1,'questionid':" + questionID + ",'parentid':" + questionBodyID + ",'qmemberid':" + qmemberid + ",'amemberid':" + GlobalStates.MemberID + "}\" ></a>";
                            QuestionForm = QuestionForm + "<div  class=\"aboutquestion\" id=\"q1\"></div>";
                            ViewData["QuestionForm"] = QuestionForm;
                        }
                    }
                }

                // Answers are bodies under the last root that the asker did not write. The solveds
                // exclusion list is empty here, so every such body passes.
                string daan = "";
                ViewData["daan"] = "";
                int[] solveds = { };
                var solved = from b in result["bodys"]
                             where (int)b["ParentID"] == questionBodyID && !solveds.Contains((int)b["QBodyID"]) &&
                             !((int)b["MemberID"] == qmemberid)
                             select b;

                ///已解决问题验证
                daan += HelpModel.MakeAnswers(result, solved, qmemberid, questionID, isResolved, false);
                // MakeAnswers builds the answer markup from the whole result, the filtered bodies,
                // the ids and isResolved, with the last flag false.
                ViewData["daan"] = daan;
            }

            // Render also runs when the reply had no bodies; some question keys are then never
            // set.
            return Render();
        }
        #endregion

        /// <summary>
        /// 正在解决的问题页面
        /// </summary>
        /// <returns></returns>
        public IActionResult qs_ongoing()
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                // Unlike the neighbouring pages, an inactive login here goes straight to
                // /user/login.
                return Redirect("/user/login");
            }

            // Same team-menu rule as question_p1: empty unless TeamJson is present.
            ViewData["HelpTeamLeftMenu"] = "";
            if (!string.IsNullOrEmpty(GlobalStates.TeamJson))
            {
                ViewData["HelpTeamLeftMenu"] = GlobalServices.TemplateService.GetTemplate("HelpTeamLeftMenu");
            }

            return Render();
        }

        /// <summary>
        /// 快要报废问题页面
        /// </summary>
        /// <returns></returns>
        public IActionResult qs_willclose()
        {            
            if (!GlobalStates.IsActiveServerLogined)
            {
                return Redirect("/user/notpermission?msg=" + GlobalServices.CommonService.MyUrlEnCode(GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert")));
            }

            // The login check runs before the team-menu lookup, so logged-out users never load the
            // template.
            ViewData["HelpTeamLeftMenu"] = "";
            if (!string.IsNullOrEmpty(GlobalStates.TeamJson))
            {
                ViewData["HelpTeamLeftMenu"] = GlobalServices.TemplateService.GetTemplate("HelpTeamLeftMenu");
            }

            return Render();
        }
        /// <summary>
        /// 问题 服务中心页面
        /// </summary>
        /// <returns></returns>
        public IActionResult qs_center()
        {
            // Only the login check applies here; no ViewData is prepared.
            if (!GlobalStates.IsActiveServerLogined)
            {
                return Redirect("/user/notpermission?msg=" + GlobalServices.CommonService.MyUrlEnCode(GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert")));
            }
            return Render();
        }
        /// <summary>
        /// 已解决问题页面
        /// </summary>
        /// <returns></returns>
        public IActionResult qs_resolved()
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                return Redirect("/user/notpermission?msg=" + GlobalServices.CommonService.MyUrlEnCode(GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert")));
            }
            // Same team-menu rule as the other list pages.
            ViewData["HelpTeamLeftMenu"] = "";
            if (!string.IsNullOrEmpty(GlobalStates.TeamJson))
            {
                ViewData["HelpTeamLeftMenu"] = GlobalServices.TemplateService.GetTemplate("HelpTeamLeftMenu");
            }

            return Render();
        }
        #region 问题中心
        /// <summary>
        /// 分析相关问题
        /// </summary>
        /// <returns></returns>
        public IActionResult GetHelpRelatedCase()
        {
            // The title is analysed first. An empty reply short-circuits to an empty query list so
            // the client always gets valid JSON.
            string rtnstr = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "AnalyseQuestion", new[] { Parameters["title"] });
            if (string.IsNullOrEmpty(rtnstr)) return new StringContent("{\"query\":[]}");


            string appid = "", tagid = "";
            JObject result = JObject.Parse(rtnstr);
            // Tag and app ids are joined with a trailing space each. For example, tags 3 and 7
            // give "3 7 ", and a JSON null list leaves an empty string.
            if (result.SelectToken("tags").ToString() != "null")
            {
                foreach (JToken tag in result.SelectToken("tags"))
                {
                    tagid += tag["TagID"].Value<string>() + " ";
                }
            }
            if (result.SelectToken("apps").ToString() != "null")
            {
                foreach (JToken app in result.SelectToken("apps"))
                {
                    appid += app["AppID"].Value<string>() + " ";
                }
            }

            // The ids are sent as a serialized object, for example {"TagID":"3 7 ","AppID":""}, to
            // GetHelpRelatedCase.
            JObject query = new JObject();
            query.Add("TagID",tagid);
            query.Add("AppID",appid);

            rtnstr = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetHelpRelatedCase", new[] { JsonConvert.SerializeObject(query) });
            if (string.IsNullOrEmpty(rtnstr)) return new StringContent("{\"query\":[]}");

            //解析json
            result = JObject.Parse(rtnstr);
            // Each case gets its own Tags and Apps arrays, filtered by matching CaseID from the
            // top-level lists.
            foreach (JObject r in result["query"]) {
                JToken a = JToken.FromObject(result["Tags"].Where(c => (int)c["CaseID"] == (int)r["CaseID"]));
                r.Add("Tags", a);

                a = JToken.FromObject(result["Apps"].Where(c => (int)c["CaseID"] == (int)r["CaseID"]));
                r.Add("Apps", a);
            }
            // The top-level lists are dropped once copied into the cases, and the tag id string is
            // added for the client.
            result.Remove("Tags");
            result.Remove("Apps");
            result.Add("TagID", tagid);

            return new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(result));
        }

        #endregion
        #region 问题解决模块
        /// <summary>
        /// 发起问题，上传附件
        /// </summary>
        /// <returns></returns>
        public IActionResult upfile()
        {
            ViewData["json"] = "";
            try
            {
                // Only the file field named "upfile" is read. If there are no files or an
                // exception occurs, the page still renders, and json may stay empty.
                if (Request.Files.Count > 0)
                {
                    HttpFile hpf = Request.Files["upfile"];
                    ViewData["json"] = HelpModel.AddAttach(hpf);
                }
                return Render();
            }
            catch
            {
                return Render();
            }
        }
        /// <summary>
        /// 获取新分配问题
        /// </summary>
        /// <returns></returns>
        public IActionResult GetMyQuestion()
        {
            // The posted json is forwarded unchanged and the service reply is returned as-is.
            string result = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetMyQuestion", new[] { Parameters["json"] });
            return new StringContent(result);
        }
        /// <summary>
        /// 获取新分配的任务
        /// </summary>
        /// <returns></returns>
        public IActionResult GetMyQuestionMission()
        {
            // Same pass-through pattern, for the GetMyQuestionMission method.
            string result = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetMyQuestionMission", new[] { Parameters["json"] });
            return new StringContent(result);
        }
        /// <summary>
        /// 问题详情 追问答复
        /// </summary>
        /// <returns></returns>
        public IActionResult ReplayQuestion()
        {
            // On success the browser goes back to the question's detail page. On failure a fixed
            // message is written to the response body as UTF-8 before the view renders.
            if (HelpModel.ReplyQuestion(Parameters)) return Redirect("/help/question_page?questionid=" + Parameters["questionid"]);
            else
            {
                StreamWriter output = new StreamWriter(Response.Body, Encoding.UTF8);
                output.WriteLine("发送数据失败，请稍后重试！");
                output.Flush();
                return Render();
            }
        }
        public IActionResult SelectedQuestion()
        {
            // Unlike the pass-through actions, this goes through HelpModel.SelectedQuestion rather
            // than calling RequestService directly.
            string rtnstr = HelpModel.SelectedQuestion(Parameters["json"]);
            return new StringContent(rtnstr);
        }
        /// <summary>
        /// 问题解决程度
        /// </summary>
        /// <returns></returns>
        public IActionResult UpdateQuestionResolved()
        {
            // Pass-through; the resolved-state values are whatever the posted json carries.
            string rtnstr = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "UpdateQuestionResolved", new[] { Parameters["json"] });
            return new StringContent(rtnstr);
        }
        /// <summary>
        /// 问题分类选择
        /// </summary>
        /// <returns></returns>
        public IActionResult SelectQuestionCategory()
        {
            // Pass-through to SelectQuestionCategory.
            string rtnstr = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "SelectQuestionCategory", new[] { Parameters["json"] });
            return new StringContent(rtnstr);
        }
        /// <summary>
        /// 回答采纳
        /// </summary>
        /// <returns></returns>
        public IActionResult MarkProvideAnswer()
        {
            // Pass-through to MarkProvideAnswer; the reply string is returned unchanged.
            string json = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "MarkProvideAnswer", new[] { Parameters["json"] });
            return new StringContent(json);
        }
        #endregion
        #region 聊天功能
        public IActionResult questions_im()
        {
            // The chat page needs an active login like the other help pages.
            if (!GlobalStates.IsActiveServerLogined)
            {
                return Redirect("/user/notpermission?msg=" + GlobalServices.CommonService.MyUrlEnCode(GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert")));
            }

            // The download base URL is handed to the view so chat attachments can be linked from
            // the client side.
            ViewData["downurl"] = GlobalConstants.DownloadURL;
            return Render();
        }
        public IActionResult GetQuestionBodyForChat()
        {
            // Any exception becomes an empty response body, so the chat client gets "" instead of
            // the error-page redirect.
            try
            {
                string result = HelpModel.GetQuestionBodyForChat(Parameters["json"]);

                return new StringContent(result);
            }
            catch (Exception)
            {
                return new StringContent("");
            }
        }

        public IActionResult GetNewAnswerBodyForChat()
        {
            try
            {
                // Same error handling as GetQuestionBodyForChat: failures return an empty string.
                string result = HelpModel.GetNewAnswerBodyForChat(Parameters["json"]);
                return new StringContent(result);
            }
            catch (Exception)
            {
                return new StringContent("");
            }
        }
        #endregion
    }
}
