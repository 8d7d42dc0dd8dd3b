/*
 * Refreshes nine JavaScript data files under the misc js folder from remote services, one after
 * another on the calling thread. For each file, its last write time is sent as the request's date
 * argument, or a fixed 2000-01-01 when the file is absent. A missing file also gets placeholder
 * script defining empty objects, and any non-empty reply overwrites the file. The first three
 * replies are bare data that get a variable assignment prefixed here, while the other six are
 * written exactly as received.
 */
using System;
using RalsaRio.Interfaces;

namespace RalsaRio.UpdataDataModule
{
    public class UpdateDataService
    {
        /// <summary>
        /// Any exception is logged and ends the whole refresh, so a failure in one step skips every
        /// step after it.
        /// </summary>
        public static void UpdateFilterScripts()
        {
            try
            {
                DateTime time = DateTime.Now;
                string appFilter;
                string caseFilter;
                string patternFilter;
                string filterScript;
                string sortScript;
                string courseFilter;
                string messageFilter;
                string exchangeFilter;
                string materialFilter;
                string shareFilter;
                string interestFilter;
                string specFilter;

                // An existing file sends its write time in the 24-hour "yyyy-MM-dd HH:mm:ss" form;
                // a missing file sends the date-only string "2000-01-01".
                if (System.IO.File.Exists(GlobalConstants.MiscPath + @"\js\filter.js"))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + @"\js\filter.js");
                    appFilter = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case", "GetAppCate", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                }
                else
                {
                    appFilter = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case", "GetAppCate", new string[] { "2000-01-01" });
                    // The placeholder is written after the request, so it is only what remains if
                    // the reply turns out empty.
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\filter.js", "var NfilterData = {}");
                }


                // A null or empty reply leaves the file and its write time untouched, so the next
                // run sends the same date again.
                if (!string.IsNullOrEmpty(appFilter))
                {
                    // The reply is raw data; the prefix turns it into a script line that defines
                    // NfilterData.
                    appFilter = "var NfilterData = " + appFilter;
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\filter.js", appFilter);
                }

                if (System.IO.File.Exists(GlobalConstants.MiscPath + @"\js\casefilter.js"))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + @"\js\casefilter.js");
                    caseFilter = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case", "GetCaseCategory", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                }
                else
                {
                    caseFilter = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case", "GetCaseCategory", new string[] { "2000-01-01" });
                    // Same order as filter.js, but this file defines filterData rather than
                    // NfilterData.
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\casefilter.js", "var filterData = {}");
                }
                if (!string.IsNullOrEmpty(caseFilter))
                {
                    caseFilter = "var filterData = " + caseFilter;
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\casefilter.js", caseFilter);
                }
                time = DateTime.Now;
                if (System.IO.File.Exists(GlobalConstants.MiscPath + @"\js\patternfilter.js"))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + @"\js\patternfilter.js");
                    patternFilter = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Pattern", "GetPatternCategory", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                }
                else
                {
                    patternFilter = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Pattern", "GetPatternCategory", new string[] { "2000-01-01" });
                    // The placeholder declares both variables that a pattern reply fills:
                    // filterData and sortData.
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\patternfilter.js", "var filterData = {}; var sortData = {}");
                }
                if (!string.IsNullOrEmpty(patternFilter))
                {
                    // The reply carries two parts joined by "||": the part before it becomes
                    // filterData and the part after it sortData, so "A||B" is written as "var
                    // filterData = A;var sortData = B". Any parts after a second "||" are dropped.
                    // A reply with no "||" makes index 1 out of range, and the exception reaches
                    // the catch and skips every later file.
                    filterScript = "var filterData = " + patternFilter.Split(new string[] { "||" }, StringSplitOptions.None)[0];
                    sortScript = ";var sortData = " + patternFilter.Split(new string[] { "||" }, StringSplitOptions.None)[1];
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\patternfilter.js", filterScript + sortScript);
                }
                // From here each block first uses its result variable to hold the file's relative
                // path and later reuses it for the reply.
                courseFilter = @"\js\coursefilter.js";
                // Reset for every file so an earlier file's write time never carries over; parsing
                // the date-only string gives midnight, so a missing file sends "2000-01-01
                // 00:00:00".
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + courseFilter))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + courseFilter);
                }
                else
                {
                    // Unlike the first three files, the placeholder is written before the request,
                    // but the time has already been chosen, so the request still carries the
                    // fallback date rather than the new file's timestamp.
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + courseFilter, "var filterData = {};");
                }
                courseFilter = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Course", "GetCourseCategory", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                if (!string.IsNullOrEmpty(courseFilter))
                {
                    // The reply is stored verbatim, with no variable prefix added here.
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\coursefilter.js", courseFilter);
                }
                messageFilter = @"\js\messagefilter.js";
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + messageFilter))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + messageFilter);
                }
                else
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + messageFilter, "var filterData = {};");
                }
                messageFilter = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case", "GetMessageType", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                if (!string.IsNullOrEmpty(messageFilter))
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\messagefilter.js", messageFilter);
                }
                exchangeFilter = @"\js\exchangefilter.js";
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + exchangeFilter))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + exchangeFilter);
                }
                else
                {
                    // The placeholder declares filterData and valueData.
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + exchangeFilter, "var filterData = {};var valueData = {}");
                }
                exchangeFilter = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Help", "GetExchangeCategory", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                if (!string.IsNullOrEmpty(exchangeFilter))
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\exchangefilter.js", exchangeFilter);
                }
                materialFilter = @"\js\materialfilter.js";
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + materialFilter))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + materialFilter);
                }
                else
                {
                    // This placeholder pairs filterData with softData.
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + materialFilter, "var filterData = {};var softData = {}");
                }
                materialFilter = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Material", "GetMaterialCategory", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                if (!string.IsNullOrEmpty(materialFilter))
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\materialfilter.js", materialFilter);
                }
                shareFilter = @"\js\sharefilter.js";
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + shareFilter))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + shareFilter);
                }
                else
                {
                    // Same placeholder shape as exchangefilter.js: filterData and valueData.
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + shareFilter, "var filterData = {};var valueData = {}");
                }
                shareFilter = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Share", "GetShareCategory", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                if (!string.IsNullOrEmpty(shareFilter))
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\sharefilter.js", shareFilter);
                }
                interestFilter = @"\js\interestfilter.js";
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + interestFilter))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + interestFilter);
                }
                else
                {
                    // These last two placeholders assign a property on gVar instead of declaring a
                    // variable.
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + interestFilter, "gVar.interestfilter = {}");
                }
                // Interest and spec data both come from one Account service action; the argument
                // is a JSON string holding the date and a type, 0 for this file and 1 for
                // specfilter.js. A missing file therefore sends {"date":"2000-01-01
                // 00:00:00","type":0}.
                interestFilter = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "GetInterestSpecTagCategory", new string[] { "{\"date\":\"" + time.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"type\":0}" });
                if (!string.IsNullOrEmpty(interestFilter))
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\interestfilter.js", interestFilter);
                }
                specFilter = @"\js\specfilter.js";
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + specFilter))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + specFilter);
                }
                else
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + specFilter, "gVar.specfilter = {}");
                }
                // The same action as the interest request, told apart only by type 1.
                specFilter = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "GetInterestSpecTagCategory", new string[] { "{\"date\":\"" + time.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"type\":1}" });
                if (!string.IsNullOrEmpty(specFilter))
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\specfilter.js", specFilter);
                }
            }
            catch (Exception ex)
            {
                // Logging is the only handling and nothing is rethrown, so the caller cannot tell
                // a partial refresh from a full one.
                GlobalServices.CommonService.WriteLog(ex);
            }
        }
    }
}
