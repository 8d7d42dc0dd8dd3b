/*
 * Builds the code and message JSON replies and checks course permission. ReturnJsonResult
 * serializes its values with ISO-formatted dates. CheckCoursePermission forwards the request only
 * when the active server is logged in.
 */
using Newtonsoft.Json;
using RalsaRio.Interfaces;
using HttpServer.Mvc;

namespace RalsaRio.Course
{
    public class CourseModel
    {
        public static string ReturnJsonResult(int code, object msg)
        {
            string msgJson = JsonConvert.SerializeObject(msg,new Newtonsoft.Json.Converters.IsoDateTimeConverter());
            // ReturnJsonResult(0, "ok") yields {"code":0,"msg":"ok"}; msg is written as JSON, so
            // strings come out quoted.
            return "{\"code\":" + code + ",\"msg\":" + msgJson + "}";
        }
        public static string ReturnJsonResult(int code, object msg, object result)
        {
            string msgJson = JsonConvert.SerializeObject(msg, new Newtonsoft.Json.Converters.IsoDateTimeConverter());
            string resultJson = JsonConvert.SerializeObject(result, new Newtonsoft.Json.Converters.IsoDateTimeConverter());
            return "{\"code\":" + code + ",\"msg\":" + msgJson + ",\"result\":" + resultJson + "}";
        }
        public static string CheckCoursePermission(string json)
        {
            if (GlobalStates.IsActiveServerLogined)
            {
                return GlobalServices.RequestService.RequestData(WebService.Content, 1, "Course", "CheckCoursePermission", new[] { json });
            }
            else
            {
                // This reply has the same code and msg shape as the service replies, with code 1
                // and a localized message, so callers read both the same way.
                return CourseModel.ReturnJsonResult(1, GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert"));
            }
        }
    }
}
