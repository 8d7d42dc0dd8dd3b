/*
 * Serves the course pages and relays course data requests to the Content web service. chapterlist
 * reads the courseid parameter, fetches that course, fills the view's fields from the "query",
 * "teacher", "vipdiscount" and "isbuy" parts of the reply, and renders the view. The other data
 * actions pass the request's "json" parameter to the service and return the reply text unchanged,
 * with PlayVideo going through CourseModel.CheckCoursePermission. An exception thrown in any
 * action ends in OnException, which redirects to the error page.
 */
using System;
using HttpServer;
using HttpServer.Mvc;
using HttpServer.Mvc.Controllers;
using HttpServer.Mvc.ActionResults;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;


namespace RalsaRio.Course.Controllers
{
    [Layout("Course")]
    internal class CourseController : Controller
    {
        /// <summary>
        /// The redirect carries the URL-encoded path and query of the failed request rather than
        /// the exception text, so a missing courseid or a missing reply key in chapterlist ends up
        /// here.
        /// </summary>
        protected override IActionResult OnException(Exception err)
        {
            return Redirect("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode(Request.Uri.PathAndQuery));
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }

        public IActionResult courselist()
        {
            return Render();
        }

        public IActionResult chapterlist()
        {
            // On success every key but Buy is overwritten below; Buy keeps the purchase link
            // unless the course is already bought or the user's VIP level covers it.
            ViewData["CourseTitle"] = "";
            ViewData["Memo"] = "";
            ViewData["Duration"] = "";
            ViewData["CourseDetail"] = "";
            ViewData["Thn"] = "";
            ViewData["Name"] = "";
            ViewData["Intro"] = "";
            ViewData["Url"] = "";
            ViewData["SEMoney"] = "";
            ViewData["Buy"] = "<a href=\"javascript:void(0)\" class=\"m_blurbt r\" id=\"BuyCourse\">购买</a>";
            ViewData["Language"] = "";
            ViewData["AppIntro"] = "";
            ViewData["ApplytoUser"] = "";
            ViewData["CourseUrl"] = "";
            // Parsing uses the invariant culture and throws on a missing or non-numeric courseid,
            // which sends the request to OnException.
            var courseQuery = new JObject(new JProperty("courseid", long.Parse(Parameters["courseid"], System.Globalization.CultureInfo.InvariantCulture)));
            var rs = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Course", "GetCourse", new[] { courseQuery.ToString(Formatting.None) });
            var js = JObject.Parse(rs);
            ViewData["CourseTitle"] = js["query"]["CourseTitle"].Value<string>();
            ViewData["Memo"] = js["query"]["Memo"].Value<string>();
            ViewData["Duration"] = js["query"]["Duration"].Value<string>();
            // Details longer than 150 characters are cut to their first 150 followed by a space; a
            // 200-character detail shows 150.
            if ((js["query"]["CourseDetail"].Value<string>()).Length > 150)
            {
                ViewData["CourseDetail"] = js["query"]["CourseDetail"].Value<string>().Substring(0, 150) + " ";
            }
            else
            {
                ViewData["CourseDetail"] = js["query"]["CourseDetail"].Value<string>();
            }
            ViewData["Thn"] = js["teacher"]["Thn"].Value<string>();
            ViewData["Name"] = js["teacher"]["Name"].Value<string>();
            ViewData["Intro"] = js["teacher"]["Intro"].Value<string>();
            ViewData["Url"] = js["teacher"]["Url"].Value<string>();
            ViewData["Language"] = js["query"]["Language"].Value<string>();
            ViewData["AppIntro"] = js["query"]["AppIntro"].Value<string>();
            ViewData["ApplytoUser"] = js["query"]["ApplytoUser"].Value<string>();
            ViewData["CourseUrl"] = js["query"]["Url"].Value<string>();                      
            // vipdiscount comes as a JSON string inside the reply, so it is parsed again; key "1"
            // holds the general price multiplier and key "2" the one used for V2.
            var vipRule = JObject.Parse(js["vipdiscount"].Value<string>());
            var html = "";
            // With SEMoney 100 and rule "1" of 0.8 the markup is "<del>100</del><em>80"; with a
            // rule of 1 or more it is "100<em>". decimal.Round to 0 places rounds halves to even.
            if (vipRule["1"].Value<decimal>() < 1)
            {
                html = html + "<del>" + js["query"]["SEMoney"].Value<string>() + "</del><em>" + decimal.Round(js["query"]["SEMoney"].Value<decimal>()* vipRule["1"].Value<decimal>(),0);
            }
            else
            {
                html += js["query"]["SEMoney"].Value<string>() + "<em>";
            }
            // IsVip 2 adds a free-for-V2 note and IsVip 3 adds a V2 price from rule "2" (100 × 0.5
            // gives 50); any other value adds nothing before the closing tag.
            if (js["query"]["IsVip"].Value<int>() == 2)
            {
                html += " / V2会员免费";
            }
            else
            {
                if (js["query"]["IsVip"].Value<int>() == 3) html += " / V2 " + decimal.Round(js["query"]["SEMoney"].Value<decimal>() * vipRule["2"].Value<decimal>(), 0);
            }
            html += "</em>";
            ViewData["SEMoney"] = html.ToString();
            if (js["isbuy"].Value<bool>())
            {
                ViewData["Buy"] = "";
            }
            else
            {
                // A user whose VIP level is at least the course's IsVip value gets no buy link.
                if (GlobalStates.VIPLevel >= js["query"]["IsVip"].Value<int>())
                {
                    ViewData["Buy"] = "";
                }
            }
            return Render();
        }

        public IActionResult GetCourseList()
        {
            // The request's json parameter goes through unchanged and the service's raw reply is
            // returned as the response body.
            var rs = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Course", "GetCourseList", new[] { Parameters["json"] });
            return new StringContent(rs);
        }

        public IActionResult GetChapterList()
        {
            var rs = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Course", "GetChapterList", new[] { Parameters["json"] });
            return new StringContent(rs);
        }

        public IActionResult PlayVideo()
        {
            var json = Parameters["json"];
            var js = JObject.Parse(json);
            // The permission reply, or a not-logged-in message, is returned as the body.
            var result = CourseModel.CheckCoursePermission(json);
            return new StringContent(result);
        }

        public IActionResult UpdateCourseBuyCount()
        {
            // The service reply is not used; the action only renders its view.
            var rs = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Course", "UpdateCourseBuyCount", new[] { Parameters["json"] });
            return Render();
        }

        public IActionResult GetBuyCourseInfo()
        {
            var json = Parameters["json"];
            var js = JObject.Parse(json);
            var result = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Course", "GetBuyCourseInfo", new[] { Parameters["json"] });
            return new StringContent(result);
        }
    }
}
