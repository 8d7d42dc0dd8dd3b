/*
 * Adds a bookmark from a JSON request holding title, type and url by passing them to the global
 * bookmark service. It answers with a code/msg JSON string: 1 when the service reports success, 2
 * otherwise.
 */
using HttpServer;
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace RalsaRio.User.Models
{
    public class CommonModel
    {
        #region 添加书签

        public static string AddBookmark(string json)
        {
            // Malformed input JSON throws here, before the bookmark service is called.
            JObject jsonJObject = JObject.Parse(json);

            bool result = GlobalServices.BookmarkService.AddBookmark(jsonJObject["title"].Value<string>(), jsonJObject["type"].Value<int>(), jsonJObject["url"].Value<string>());
            if (result)
            {
                return ReturnJsonResult(1, "添加书签成功！");
            }
            else
            {
                return ReturnJsonResult(2, "添加书签失败！");
            }
        }

        #endregion

        #region 输出结果

        /// <summary>
        /// 输出结果
        /// </summary>
        /// <param name="code"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ReturnJsonResult(int code, object msg)
        {
            // Built by concatenation, with msg serialized so the message text is quoted and
            // escaped; (2, "x") gives {"code":2,"msg":"x"}.
            return @"{""code"":" + code + @",""msg"":" + JsonConvert.SerializeObject(msg, new IsoDateTimeConverter()) + "}";
        }

        #endregion
    }
}
