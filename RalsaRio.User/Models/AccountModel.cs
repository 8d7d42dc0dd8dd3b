/*
 * Bridges the local HTTP layer and the account web service: recharge-card requests go through the
 * global request service, and uploaded avatar images are checked and copied into the face folder.
 * Each method returns a JSON string with a numeric code and a msg, either the service reply passed
 * on (its msg rewritten where known) or one built by ReturnJsonResult. RechargeBySN also stores
 * the VIP level and expiry from a reply in GlobalStates.
 */
using HttpServer;
using System;
using System.IO;
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace RalsaRio.User.Models
{
    public class AccountModel
    {
        #region 充值

        /// <summary>
        /// 查看充值 SN 详细
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string ViewRechargeSN(string json)
        {
            // Parsing and then serializing the input means malformed JSON throws here, before any
            // request is sent.
            JObject jsonJObject = JObject.Parse(json);

            IRequestService requestService = GlobalServices.RequestService;
            // Goes to the "RechargeBySN" operation of the Account web service, the same call
            // RechargeBySN makes.
            var result = requestService.RequestData(WebService.Account, 1, "Account", "RechargeBySN", JsonConvert.SerializeObject(jsonJObject));

            jsonJObject = JObject.Parse(result);
            // Known failure codes get a readable message in place of the service's msg; any other
            // code keeps the service's msg unchanged.
            switch (jsonJObject["code"].Value<int>())
            {
                case -1:
                    jsonJObject["msg"] = JToken.FromObject("意外错误，请稍后重试！"); break;
                case 1:
                    jsonJObject["msg"] = JToken.FromObject("用户无权限！"); break;
                case 2:
                    jsonJObject["msg"] = JToken.FromObject("充值卡不存在，请检查卡号和密码！"); break;
                case 3:
                    jsonJObject["msg"] = JToken.FromObject("充值卡已被使用！"); break;
                case 4:
                    jsonJObject["msg"] = JToken.FromObject("验证码不正确！"); break;
            }
            return JsonConvert.SerializeObject(jsonJObject);
        }

        /// <summary>
        /// SN 充值
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string RechargeBySN(string json)
        {
            IRequestService requestService = GlobalServices.RequestService;
            var result = requestService.RequestData(WebService.Account, 1, "Account", "RechargeBySN", json);

            // An empty or null reply skips the state update and is returned as is.
            if (!string.IsNullOrEmpty(result))
            {
                JObject jsonJObject = JObject.Parse(result);

                // Level and expiry are read separately, so a reply that carries only one of them
                // updates only that one.
                if (jsonJObject.SelectToken("msg.VIPLevel") != null)
                {
                    GlobalStates.VIPLevel = jsonJObject.SelectToken("msg.VIPLevel").Value<int>();
                }

                if (jsonJObject.SelectToken("msg.VIPExpiredDate") != null)
                {
                    GlobalStates.VIPExpiredDate = jsonJObject.SelectToken("msg.VIPExpiredDate").Value<DateTime>();
                }
            }

            return result;
        }

        #endregion

        #region 设置虚拟形象

        /// <summary>
        /// 添加形象
        /// </summary>
        /// <param name="httpFile"></param>
        /// <returns></returns>
        public static string AddFace(HttpServer.HttpFile httpFile)
        {
            if (File.Exists(httpFile.TempFileName))
            {
                string baseName = "";
                // ToLower makes the extension check case-insensitive, so photo.JPG passes;
                // anything other than .png, .jpg or .gif returns code 0.
                if (Array.IndexOf(".png|.jpg|.gif".Split('|'), Path.GetExtension(httpFile.OriginalFileName).ToLower()) < 0)
                {
                    return ReturnJsonResult(0, "文件格式不合法，不能上传！");
                }
                FileInfo fileInfo = new FileInfo(httpFile.TempFileName);
                // 0x200000 bytes is 2,097,152, i.e. 2 MB; because the test is strictly greater, a
                // file of exactly that size is still accepted.
                if (fileInfo.Length > 0x200000L)
                {
                    return ReturnJsonResult(0, "图片大于 2MB，不能上传！");
                }
                // The target name is fixed, so an upload overwrites any earlier one with the same
                // extension (File.Copy's overwrite flag), while a .png and a .jpg can sit side by
                // side.
                baseName = "uploadimg";
                string path = GlobalConstants.FaceFilePath + @"\" + baseName + Path.GetExtension(httpFile.OriginalFileName);
                if (!Directory.Exists(GlobalConstants.FaceFilePath))
                {
                    Directory.CreateDirectory(GlobalConstants.FaceFilePath);
                }
                File.Copy(httpFile.TempFileName, path, true);
                // The web path keeps the original extension's case, e.g. an upload named a.PNG
                // gives /face/uploadimg.PNG.
                string faceImg = "/face/" + baseName + Path.GetExtension(httpFile.OriginalFileName);
                return ReturnJsonResult(1, faceImg);
            }
            // -1 sets a missing temp file apart from the validation failures, which use 0.
            return ReturnJsonResult(-1, "文件不存在！");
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
            // The JSON is built by concatenation: code is written as a bare number and msg is
            // serialized, so strings are quoted and escaped and dates come out as ISO 8601; (1,
            // "ok") gives {"code":1,"msg":"ok"}.
            return @"{""code"":" + code + @",""msg"":" + JsonConvert.SerializeObject(msg, new IsoDateTimeConverter()) + "}";
        }

        /// <summary>
        /// 输出结果
        /// </summary>
        /// <param name="code"></param>
        /// <param name="msg"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static string ReturnJsonResult(int code, object msg, object result)
        {
            // Same shape as the two-argument form, with a result member appended and serialized
            // the same way.
            return @"{""code"":" + code + @",""msg"":" + JsonConvert.SerializeObject(msg, new IsoDateTimeConverter()) + @",""result"":" + JsonConvert.SerializeObject(result, new IsoDateTimeConverter()) + "}";
        }

        #endregion
    }
}
