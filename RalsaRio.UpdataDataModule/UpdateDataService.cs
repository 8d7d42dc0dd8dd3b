using System;
using RalsaRio.Interfaces;

namespace RalsaRio.UpdataDataModule
{
    /// <summary>
    /// Refreshes each cached filter script in turn; each step's request date comes from that file's
    /// last write time.
    /// </summary>
    public class UpdateDataService
    {
        /// <summary>
        /// Any exception is logged and ends the whole refresh, so a failure in one step skips every
        /// step after it.
        /// </summary>
        public static void UpdateCasesInfo()
        {
            try
            {
                DateTime time = DateTime.Now;
                string strReturn;
                string strReturn2;
                string strReturn3;
                string strReturn4;
                string strReturn5;
                string strReturn6;
                string strReturn7;
                string strReturn8;
                string strReturn9;
                string strReturn10;
                string strReturn11;
                string strReturn12;

                // The file's last write time is sent as the "changed since" date, so the server
                // only needs to return newer data.
                if (System.IO.File.Exists(GlobalConstants.MiscPath + @"\js\filter.js"))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + @"\js\filter.js");
                    strReturn = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case", "GetAppCate", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                }
                else
                {
                    // With no cache file yet, "2000-01-01" is sent as the date and a placeholder
                    // script is written so pages still find the variable.
                    strReturn = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case", "GetAppCate", new string[] { "2000-01-01" });
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\filter.js", "var NfilterData = {}");
                }


                // An empty or null answer leaves the existing file untouched and so keeps its old
                // write time for the next request.
                if (!string.IsNullOrEmpty(strReturn))
                {
                    // The answer is wrapped as a script assignment, e.g. "{...}" becomes "var
                    // NfilterData = {...}".
                    strReturn = "var NfilterData = " + strReturn;
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\filter.js", strReturn);
                }

                if (System.IO.File.Exists(GlobalConstants.MiscPath + @"\js\casefilter.js"))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + @"\js\casefilter.js");
                    strReturn2 = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case", "GetCaseCategory", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                }
                else
                {
                    strReturn2 = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case", "GetCaseCategory", new string[] { "2000-01-01" });
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\casefilter.js", "var filterData = {}");
                }
                if (!string.IsNullOrEmpty(strReturn2))
                {
                    strReturn2 = "var filterData = " + strReturn2;
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\casefilter.js", strReturn2);
                }
                time = DateTime.Now;
                if (System.IO.File.Exists(GlobalConstants.MiscPath + @"\js\patternfilter.js"))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + @"\js\patternfilter.js");
                    strReturn3 = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Pattern", "GetPatternCategory", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                }
                else
                {
                    strReturn3 = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Pattern", "GetPatternCategory", new string[] { "2000-01-01" });
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\patternfilter.js", "var filterData = {}; var sortData = {}");
                }
                if (!string.IsNullOrEmpty(strReturn3))
                {
                    // The answer holds two parts joined by "||": the first becomes filterData and
                    // the second sortData. An answer without "||" throws at the [1] index, and the
                    // catch ends the refresh.
                    strReturn4 = "var filterData = " + strReturn3.Split(new string[] { "||" }, StringSplitOptions.None)[0];
                    strReturn5 = ";var sortData = " + strReturn3.Split(new string[] { "||" }, StringSplitOptions.None)[1];
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\patternfilter.js", strReturn4 + strReturn5);
                }
                // From here on the file path and the server answer share one variable, which is
                // reused after the path is no longer needed.
                strReturn6 = @"\js\coursefilter.js";
                // Resetting the date before each step keeps a missing file from inheriting the
                // previous file's time.
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + strReturn6))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + strReturn6);
                }
                else
                {
                    // When the placeholder is written, the date stays "2000-01-01" because the
                    // write time is not reread.
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + strReturn6, "var filterData = {};");
                }
                // The answer is written as received, with no variable name added, so the server
                // must return complete script text.
                strReturn6 = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Course", "GetCourseCategory", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                if (!string.IsNullOrEmpty(strReturn6))
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\coursefilter.js", strReturn6);
                }
                strReturn7 = @"\js\messagefilter.js";
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + strReturn7))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + strReturn7);
                }
                else
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + strReturn7, "var filterData = {};");
                }
                strReturn7 = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case", "GetMessageType", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                if (!string.IsNullOrEmpty(strReturn7))
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\messagefilter.js", strReturn7);
                }
                strReturn8 = @"\js\exchangefilter.js";
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + strReturn8))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + strReturn8);
                }
                else
                {
                    // The placeholder declares both filterData and valueData, so the script the
                    // server returns should define the same names.
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + strReturn8, "var filterData = {};var valueData = {}");
                }
                strReturn8 = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Help", "GetExchangeCategory", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                if (!string.IsNullOrEmpty(strReturn8))
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\exchangefilter.js", strReturn8);
                }
                strReturn9 = @"\js\materialfilter.js";
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + strReturn9))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + strReturn9);
                }
                else
                {
                    // The placeholder declares filterData and softData.
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + strReturn9, "var filterData = {};var softData = {}");
                }
                strReturn9 = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Material", "GetMaterialCategory", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                if (!string.IsNullOrEmpty(strReturn9))
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\materialfilter.js", strReturn9);
                }
                strReturn10 = @"\js\sharefilter.js";
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + strReturn10))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + strReturn10);
                }
                else
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + strReturn10, "var filterData = {};var valueData = {}");
                }
                strReturn10 = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Share", "GetShareCategory", new string[] { time.ToString("yyyy-MM-dd HH:mm:ss") });
                if (!string.IsNullOrEmpty(strReturn10))
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\sharefilter.js", strReturn10);
                }
                strReturn11 = @"\js\interestfilter.js";
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + strReturn11))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + strReturn11);
                }
                else
                {
                    // This placeholder assigns to gVar.interestfilter, which gVar must already
                    // exist for when the page loads it.
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + strReturn11, "gVar.interestfilter = {}");
                }
                // The date is sent inside a JSON string; type 0 selects interests and type 1
                // specialties. Both use the same server method.
                strReturn11 = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "GetInterestSpecTagCategory", new string[] { "{\"date\":\"" + time.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"type\":0}" });
                if (!string.IsNullOrEmpty(strReturn11))
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\interestfilter.js", strReturn11);
                }
                strReturn12 = @"\js\specfilter.js";
                time = DateTime.Parse("2000-01-01");
                if (System.IO.File.Exists(GlobalConstants.MiscPath + strReturn12))
                {
                    time = System.IO.File.GetLastWriteTime(GlobalConstants.MiscPath + strReturn12);
                }
                else
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + strReturn12, "gVar.specfilter = {}");
                }
                strReturn12 = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "GetInterestSpecTagCategory", new string[] { "{\"date\":\"" + time.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"type\":1}" });
                if (!string.IsNullOrEmpty(strReturn12))
                {
                    GlobalServices.CommonService.WriteTxt(GlobalConstants.MiscPath + @"\js\specfilter.js", strReturn12);
                }
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
            }
        }
    }
}
