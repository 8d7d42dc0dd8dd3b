/*
 * Serves the quiz pages and their JSON endpoints. The page actions quiz_list, quiz_test and
 * quiz_info fill ViewData with values and ready-made HTML fragments, then render inside the "Quiz"
 * layout. The data actions pass the raw "json" request parameter either to a QuizModel or straight
 * to the remote "Quiz" service through RequestData, and return the reply string unchanged. When a
 * data action fails, it returns an empty body or a -1 JSON result. OnException turns other
 * exceptions into a redirect to the error page.
 */
using System;
using System.Linq;

using HttpServer.Mvc;
using HttpServer.Mvc.ActionResults;
using HttpServer.Mvc.Controllers;
using HttpServer;

using RalsaRio.Interfaces;
using RalsaRio.Quiz.Models;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;

namespace RalsaRio.Quiz.Controllers
{
    [Layout("Quiz")]
    class QuizController : Controller
    {
        /// <summary>
        /// Each controller instance gets one QuizModel, and because Clone copies shallowly, every
        /// clone shares this same instance.
        /// </summary>
        QuizModel _quizModel = new QuizModel();


        /// <summary>
        /// Sends the user to the static error page instead of the requested page, putting the
        /// current path and query, URL-encoded by the common service, in the msg parameter.
        /// </summary>
        protected override IActionResult OnException(Exception err)
        {
            return Redirect("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(Request.Uri.PathAndQuery));
        }
        #region
        /// <summary>
        /// MemberwiseClone copies fields by reference, so _quizModel is shared with the clone
        /// rather than recreated.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
        #endregion

        #region 问卷

        /// <summary>
        /// Renders only the list page; its rows are fetched afterwards through GetQuizList.
        /// </summary>
        public IActionResult quiz_list()
        {
            return Render();
        }

        public IActionResult GetQuizList()
        {
            try
            {
                // The "json" parameter is forwarded unchanged, and the model's string reply
                // becomes the response body.
                string result = _quizModel.GetQuizList(this.Parameters["json"]);
                return new StringContent(result);
            }
            catch (Exception ex)
            {
                // Any failure yields an empty body rather than the -1 result object that
                // GetQuizQuestAnswer returns.
                return new StringContent("");
            }
        }

        public IActionResult quiz_test()
        {
            string quizInfo = _quizModel.GetOneQuizInfo(this.Parameters["QuizID"]);
            // A reply that is not valid JSON throws here, which ends in the OnException redirect.
            JObject quizInfoObj = JObject.Parse(quizInfo);
            //存取值进入页面
            if (quizInfoObj.SelectToken("query.QuizID") != null)
            {
                // These keys are set only when the reply contains query.QuizID; otherwise the page
                // renders without them.
                this.ViewData["Title"] = quizInfoObj.SelectToken("query.Title").Value<string>();
                this.ViewData["QuizID"] = quizInfoObj.SelectToken("query.QuizID").Value<int>();
                this.ViewData["Content"] = quizInfoObj.SelectToken("query.Content").Value<string>();
                this.ViewData["QuizNum"] = quizInfoObj.SelectToken("query.QuizNum").Value<int>();
                this.ViewData["TimeLimit"] = quizInfoObj.SelectToken("query.TimeLimit").Value<int>();
                this.ViewData["Apps"] = "";
                // Each app becomes an empty span whose CSS class is its lowercased FullName, so
                // FullName "Mobile" gives <span class="mobile"></span>; with no apps, Apps stays
                // "".
                if (quizInfoObj.SelectToken("apps[0]") != null)
                {
                    string apps = string.Empty;
                    foreach (JToken tk in quizInfoObj.SelectToken("apps").ToArray())
                    {
                        apps += "<span class=\"" + tk["FullName"].Value<string>().ToLower() + "\"></span>";
                    }
                    this.ViewData["Apps"] = apps;
                }

                // Both keys default to empty so the view finds them even when no button or tip
                // applies.
                this.ViewData["StartTestButton"] = "";//开始测试按钮
                this.ViewData["Tips"] = "";


                // Interval is the number of minutes the user must wait between attempts, as the
                // AddMinutes calls below show.
                int interval = quizInfoObj.SelectToken("query.Interval").Value<int>();

                //按 QuizTime 判断重新测评的间隔时间
                if (quizInfoObj.SelectToken("comment.QuizTime") != null)
                {
                    // comment.QuizTime is the time of the previous attempt, and the start link
                    // appears once QuizTime plus Interval minutes lies in the past.
                    DateTime quizTime = quizInfoObj.SelectToken("comment.QuizTime").Value<DateTime>();
                    if (quizTime.AddMinutes(interval) < DateTime.Now)
                    {
                        this.ViewData["StartTestButton"] = "<a href=\"javascript:void(0)\" class=\"m_blurbt\" id=\"StartTest\" data-id=\"" + quizInfoObj.SelectToken("query.QuizID").Value<int>() + " \">开始测试</a>";
                    }
                    else
                    {
                        // Only the largest non-zero unit of the remaining time is shown, with the
                        // rest dropped: 1 day 5 hours left gives "1天", 2 hours 40 minutes gives
                        // "2小时", and under a minute falls through to seconds.
                        TimeSpan timeSpan = quizTime.AddMinutes(interval) - DateTime.Now;
                        string tip = "";
                        if (timeSpan.Days != 0)
                        {
                            tip += timeSpan.Days + "天";
                        }
                        else if (timeSpan.Hours != 0)
                        {
                            tip += timeSpan.Hours + "小时";
                        }
                        else if (timeSpan.Minutes != 0)
                        {
                            tip += timeSpan.Minutes + "分钟";
                        }
                        else
                        {
                            tip += timeSpan.Seconds + "秒";
                        }
                        this.ViewData["Tips"] = "温馨提示：你在" + tip + "后才能重新测评";
                    }

                }
                else
                {
                    // When there is no earlier result, an input button is shown instead of a link;
                    // both carry id StartTest and the quiz ID in data-id for the client script.
                    this.ViewData["StartTestButton"] = "<input type=\"button\" class=\"m_bt\" value=\"开始测试\" id=\"StartTest\" data-id=\"" + quizInfoObj.SelectToken("query.QuizID").Value<int>() + " \"/>";

                }
            }
            return Render();
        }

        public IActionResult quiz_info()
        {

            JObject par = new JObject();
            // int.Parse throws on a missing or non-numeric QuizID or QuizCommID, leading to the
            // OnException redirect.
            par.Add("QuizID", int.Parse(this.Parameters["QuizID"]));
            par.Add("QuizCommID", int.Parse(this.Parameters["QuizCommID"]));
            // The two IDs are serialized into one JSON string and sent as the single argument of
            // the remote GetQuizCommentInfo call.
            string result = GlobalServices.RequestService.RequestData(
                WebService.Content, 1, "Quiz", "GetQuizCommentInfo",
                new string[] {
                    JsonConvert.SerializeObject(par)
                });

            //设置页面显示内容
            JObject commentInfo = JObject.Parse(result);
            // Only the first row of query is used for the page.
            this.ViewData["Title"] = commentInfo.SelectToken("query[0].Title").Value<string>();
            this.ViewData["ScoreTAG"] = commentInfo.SelectToken("query[0].QuizScore").Value<string>();
            this.ViewData["Comment"] = commentInfo.SelectToken("query[0].Comment").Value<string>();
            this.ViewData["ScoreID"] = commentInfo.SelectToken("query[0].ScoreID").Value<string>();
            // These are echoed from the request parameters as strings, not from the service reply.
            this.ViewData["QuizID"] = this.Parameters["QuizID"];
            this.ViewData["CommID"] = this.Parameters["QuizCommID"];
            this.ViewData["Rate"] = "";
            // An existing rating is drawn as a star bar 18 px wide per point, so CommRate 4 gives
            // 72px. Without one, five links titled 1分 to 5分 let the user rate.
            if (commentInfo.SelectToken("query[0].CommRate").Value<string>() != null)
            {
                this.ViewData["Rate"] = "<div id=\"RatingBox\" class=\"ratingbox clearfloat\"><p class=\"staringfraction\">我的评分：</p><div class=\"staring\"><span id=\"StaringLen\" style=\"width:"
                 + (commentInfo.SelectToken("query[0].CommRate").Value<int>() * 18) + "px\"></span></div></div>";
            }
            else
            {
                this.ViewData["Rate"] = "<div class=\"ratingbox clearfloat\" id=\"RatingBox\"><p>我要评分:</p><ul id=\"Rating\" class=\"m_rating\"><li><a class=\"m_rating_1\" title=\"1分\" href=\"javascript:void(0)\"></a></li><li><a class=\"m_rating_2\" title=\"2分\" href=\"javascript:void(0)\"></a></li><li><a class=\"m_rating_3\" title=\"3分\" href=\"javascript:void(0)\"></a></li><li><a class=\"m_rating_4\" title=\"4分\" href=\"javascript:void(0)\"></a></li><li><a class=\"m_rating_5\" title=\"5分\" href=\"javascript:void(0)\"></a></li></ul><em id=\"RatingResult\"></em><span id=\"RatingInfo\"></span></div>";
            }

            return Render();
        }




        public IActionResult GetQuizQuestAnswer()
        {
            try
            {
                // On failure the exception is logged, and a -1 JSON result carrying the failure
                // message is returned.
                string result = _quizModel.GetQuizQuestAnswer(this.Parameters["json"]);
                return new StringContent(result);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return new StringContent(QuizModel.ReturnJsonResult(-1, "获取题目失败！"));
            }
        }

        public IActionResult GetQuizRelatedCase()
        {
            try
            {
                // The json parameter goes straight to the remote GetQuizRelatedCase without the
                // model, and any failure yields an empty body.
                string result = GlobalServices.RequestService.RequestData(
                    WebService.Content, 1, "Quiz", "GetQuizRelatedCase", new string[]{this.Parameters["json"]});
                return new StringContent(result);
            }
            catch (Exception ex)
            {
                return new StringContent("");
            }
        }

        public IActionResult SubmitQuizQuestAnswer()
        {
            try
            {
                // The answers are forwarded to the remote service unchanged, and any failure
                // becomes a -1 JSON result with the submit-failed message.
                string result = GlobalServices.RequestService.RequestData(
                    WebService.Content, 1, "Quiz", "SubmitQuizQuestAnswer", new string[]{this.Parameters["json"]});
                return new StringContent(result);
            }
            catch
            {
                return new StringContent(QuizModel.ReturnJsonResult(-1, "提交失败！"));
            }
        }


        /// <summary>
        /// 获取推荐问卷
        /// </summary>
        /// <returns></returns>
        public IActionResult GetQuizRecommendCase()
        {
            try
            {
                // Recommended quizzes come from the model, and a failure returns an empty body.
                string result = _quizModel.GetQuizRecommendCase(this.Parameters["json"]);
                return new StringContent(result);
            }
            catch (Exception ex)
            {
                return new StringContent("");
            }
        }

        public IActionResult UpdateQuizUserScoreRate()
        {
            try
            {
                // The rating update is forwarded unchanged, and any failure becomes a -1 JSON
                // result with the rating-failed message.
                string result = GlobalServices.RequestService.RequestData(
                    WebService.Content, 1, "Quiz", "UpdateQuizUserScoreRate", new string[]{this.Parameters["json"]});
                return new StringContent(result);
            }
            catch
            {
                return new StringContent(QuizModel.ReturnJsonResult(-1, "评分失败！"));
            }
        }
        #endregion
    }
}
