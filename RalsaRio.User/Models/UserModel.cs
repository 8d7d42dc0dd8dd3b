/*
 * Sends account and friend operations from the desktop UI to the account web service and turns the
 * replies back into JSON strings for the caller. Incoming JSON is parsed, and each password field
 * is replaced by the result of MD5EncryptStr. The request goes through
 * GlobalServices.RequestService, and the numeric msg or code in the reply is mapped to a Chinese
 * message and wrapped by ReturnJsonResult as {code, msg[, result]}. After a successful login,
 * LoginOn and AutoLogin both set GlobalStates.UserDataPath under the current login name and then
 * load bookmarks and upload tasks. A remembered login is stored as an encrypted file that
 * AutoLogin replays. The friend and group methods pass their JSON through unchanged and return the
 * raw reply, or null after logging an exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RalsaRio.Interfaces;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace RalsaRio.User.Models
{
    /// <summary>
    /// Holds only static methods and no fields of its own. Any state that outlives a call is kept
    /// in GlobalStates or in files under GlobalConstants paths.
    /// </summary>
    public class UserModel
    {
        /// <summary>
        /// 20130828已完成
        /// </summary>
        public static string Insert_MemberReg(string json)
        {
            // The input must be valid JSON holding at least newPassword, agnPassword, LoginName
            // and NickName; a parse failure is not caught here and propagates to the caller.
            JObject joResult = JObject.Parse(json);
            JObject joResponse = new JObject();


            // Both the password and its confirmation are hashed the same way, so the server can
            // still compare them for equality without receiving the plain text.
            JToken jt = GlobalServices.CommonService.MD5EncryptStr((string)joResult["newPassword"]);
            joResult["newPassword"].Replace(jt);

            jt = GlobalServices.CommonService.MD5EncryptStr((string)joResult["agnPassword"]);
            joResult["agnPassword"].Replace(jt);

            string newJson = JsonConvert.SerializeObject(joResult);

            // The hashed copy is sent, not the caller's original string.
            string newResult = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "Insert_MemberReg", newJson);

            joResponse = JObject.Parse(newResult);

            Dictionary<string, string> dicJson = new Dictionary<string, string>();

            Dictionary<string, string> dicAccount = new Dictionary<string, string>();

            // On validation failure the server returns msg as an object whose keys name the
            // offending fields; each key found adds one user-facing message under its own key.
            if (joResponse.SelectToken("msg.authcode") != null)
            {
                dicJson.Add( "authcode", "验证码输入不正确！");
            }
            if (joResponse.SelectToken("msg.LoginName") != null)
            {
                dicJson.Add( "LoginName", "电子邮箱已被使用！");
            }

            if (joResponse.SelectToken("msg.NickName") != null)
            {
                dicJson.Add( "NickName", "该昵称已被使用！");
            }

            if (joResponse.SelectToken("msg.agnPassword") != null)
            {
                dicJson.Add( "agnPassword", "输入的密码不同，请重新输入!");
            }

            // A LoginName1 key is reported under the generic "error" key rather than under
            // LoginName, so the UI shows it as a general error.
            if (joResponse.SelectToken("msg.LoginName1") != null)
            {
                dicJson.Add( "error", "电子邮箱格式不正确！");
            }            

            // The account names are taken from the request, not the reply, and are returned only
            // on success so the caller can show which mailbox to check.
            dicAccount.Add("LoginName", (string)joResult["LoginName"]);
            dicAccount.Add("NickName", (string)joResult["NickName"]);

            // Any field error ends the call here with code 0. Only when no field key matched is
            // msg read as an integer status below.
            if (dicJson.Count > 0)
            {
                return ReturnJsonResult(0, dicJson);
            }

            // Status 1 is the only success: the reply then carries the success message plus the
            // LoginName and NickName dictionary as result. Statuses 0, -1 and -2 give code 0 with
            // an error message, and any other value yields an empty string.
            switch ((int)joResponse.SelectToken("msg"))
            {
                case 1:
                    dicJson.Add( "success", "注册成功，请检查邮件，按步骤激活账号！");
                    return ReturnJsonResult(1, dicJson,dicAccount);                  
                case 0:
                    dicJson.Add( "error", "注册失败，请重试！#0");
                    return ReturnJsonResult(0, dicJson);                   
                case -1:
                    dicJson.Add( "error", "发送邮件失败，请更换其他邮箱！");
                    return ReturnJsonResult(0, dicJson);                    
                case -2:
                    dicJson.Add( "error", "注册失败，意外错误！");
                    return ReturnJsonResult(0, dicJson);                    
                default:
                    return "";
            }
        }

        #region  用于桌面版的方法
        
        /// <summary>
        /// 会员登录
        /// </summary>
        /// <param name="json">{"LoginName":"","Password":"","isremember":""}</param>
        public static string LoginOn(string json)
        {
            // Expects {"LoginName","Password","isremember"}; the password is replaced by its hash
            // before anything is sent or stored.
            JObject joResult = JObject.Parse(json);            
            //对密码进行加密
            
            JToken jt = GlobalServices.CommonService.MD5EncryptStr((string)joResult["Password"]);
            joResult["Password"].Replace(jt);
            // The machine's address from GlobalStates is added to the request body, so it is also
            // part of the saved auto-login JSON.
            joResult.Add("LocalIP",GlobalStates.LocalIP);
            int isRemember=0;
            // TryParse leaves isRemember at 0 for any value other than an integer string, so only
            // an exact "1" turns on remembering.
            int.TryParse(joResult["isremember"].Value<string>(), out isRemember);

            string newJson = JsonConvert.SerializeObject(joResult);
            // Login uses its own RequestService.LoginOn call instead of the generic RequestData
            // used by the other methods.
            string result = GlobalServices.RequestService.LoginOn(newJson);
                        
            joResult = JObject.Parse(result);

            Dictionary<string, string> dicJson = new Dictionary<string, string>();
            switch ((int)joResult.SelectToken("msg"))
            {
                case 1:
                    // The per-user folder is named from GlobalStates.LoginName as it stands after
                    // the login call and is created on first login. For example, a base path B and
                    // login name n give B\n.
                    if (!System.IO.Directory.Exists(GlobalConstants.BasePath + "\\" + GlobalStates.LoginName))
                    {
                        System.IO.Directory.CreateDirectory(GlobalConstants.BasePath + "\\" + GlobalStates.LoginName);
                    }
                    // UserDataPath is assigned before bookmarks and upload tasks are loaded.
                    // AutoLogin repeats the same three steps in the same order.
                    GlobalStates.UserDataPath = GlobalConstants.BasePath + "\\" + GlobalStates.LoginName;
                    GlobalStates.Bookmarks = GlobalServices.BookmarkService.LoadBookmarks();

                    GlobalServices.UploadService.LoadUploadTask();

                    #region  保存 自动登录文件
                    if (isRemember == 1)
                    {
                        // What is saved is the exact JSON that was sent, including the hashed
                        // password and LocalIP, encrypted with EncryptString. AutoLogin decrypts
                        // and replays it unchanged.
                        GlobalServices.CommonService.WriteTxt(GlobalConstants.LoginFilePath, GlobalServices.CommonService.EncryptString(newJson));
                    }
                    #endregion
                    
                    string nextUrl = "";
                    // A login name that is empty or the literal text "null" sends the UI to the
                    // register page; any other name goes to the user index.
                    if (GlobalStates.LoginName == "null" || string.IsNullOrEmpty(GlobalStates.LoginName))//未登录
                    {
                        nextUrl = "/user/register";
                        
                    }
                    else//已登录
                    {
                        nextUrl = "/user/index";
                        
                    }
                    // The server's result token is forwarded unchanged beside the next URL.
                    return ReturnJsonResult(1, nextUrl, joResult.SelectToken("result"));                    
                // Every non-success status deletes the saved auto-login file, so a stale
                // remembered login is not retried. File.Delete does nothing if the file is absent.
                case 2:
                    System.IO.File.Delete(GlobalConstants.LoginFilePath);
                    dicJson.Add("error", "没有激活，请检查邮箱并通过激活邮件激活账号！（如果收不到，可以在垃圾邮件中查找）");
                    // Status 2 (account not activated) keeps its own code 2 instead of 0, so the
                    // caller can tell it apart from a wrong password.
                    return ReturnJsonResult(2, dicJson, joResult.SelectToken("result"));                   
                case 0:
                    System.IO.File.Delete(GlobalConstants.LoginFilePath);
                    dicJson.Add("error", "登录失败！（用户名或密码错误）");
                    return ReturnJsonResult(0, dicJson, joResult.SelectToken("result"));                   
                case -1:
                    System.IO.File.Delete(GlobalConstants.LoginFilePath);
                    dicJson.Add("error", "登录失败！（意外错误！）");
                    return ReturnJsonResult(0, dicJson, joResult.SelectToken("result"));                    
                case -2:
                    System.IO.File.Delete(GlobalConstants.LoginFilePath);
                    dicJson.Add("error", "登录失败！（用户帐号已过期！）");
                    return ReturnJsonResult(0, dicJson, joResult.SelectToken("result"));                    
                default:
                    return "";
            }
        }
        
        /// <summary>
        /// 自动登录
        /// </summary>
        public static bool AutoLogin(out string result)
        {
            // Returns true and the raw server reply in result only when a saved login file exists
            // and the server answers msg 1. Every other path, including any exception, ends with
            // false and result "{}".
            try
            {
                if (System.IO.File.Exists(GlobalConstants.LoginFilePath))
                {
                    string loginJson = System.IO.File.ReadAllText(GlobalConstants.LoginFilePath, System.Text.Encoding.UTF8);
                    // The file holds the text written by LoginOn through EncryptString, so it must
                    // be decrypted before it is sent.
                    loginJson=GlobalServices.CommonService.DecryptString(loginJson);

                    result = GlobalServices.RequestService.LoginOn(loginJson);
                    JObject joResult = JObject.Parse(result);
                    if ((int)joResult.SelectToken("msg") == 1)
                    {
                        // Mirrors the success branch of LoginOn so that an automatic login leaves
                        // the same global state as a manual one.
                        if (!System.IO.Directory.Exists(GlobalConstants.BasePath + "\\" + GlobalStates.LoginName))
                        {
                            System.IO.Directory.CreateDirectory(GlobalConstants.BasePath + "\\" + GlobalStates.LoginName);
                        }

                        GlobalStates.UserDataPath = GlobalConstants.BasePath + "\\" + GlobalStates.LoginName;
                        GlobalStates.Bookmarks = GlobalServices.BookmarkService.LoadBookmarks();
                        GlobalServices.UploadService.LoadUploadTask();
                        return true;
                    }
                    // A rejected saved login removes the file. The server's reply is then
                    // discarded and replaced by "{}" below.
                    System.IO.File.Delete(GlobalConstants.LoginFilePath);
                }
            }
            catch { }
            result = "{}";
            return false;
        }
        #endregion

        
        /// <summary>
        /// 20130828已完成
        /// </summary>
        /// <param name="json">{"LoginName":"","orgPassword":"","newPassword":"","agnPassword":"","authcode":"" }</param>
        public static string ModifyPassword(string json)
        {
            // Expects {"LoginName","orgPassword","newPassword","agnPassword","authcode"}. All
            // three password fields are hashed so the server compares hashes only.
            JObject joResult = JObject.Parse(json);

            JToken jt = GlobalServices.CommonService.MD5EncryptStr((string)joResult["orgPassword"]);
            joResult["orgPassword"].Replace(jt);

            jt = GlobalServices.CommonService.MD5EncryptStr((string)joResult["newPassword"]);
            joResult["newPassword"].Replace(jt);

            jt = GlobalServices.CommonService.MD5EncryptStr((string)joResult["agnPassword"]);
            joResult["agnPassword"].Replace(jt);

            string newResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "ModifyPassword", JsonConvert.SerializeObject(joResult));

            JObject joResponse = JObject.Parse(newResult);

            Dictionary<string, string> dicJson = new Dictionary<string, string>();

            // The message is chosen from msg, but success is decided separately from code below.
            // An unknown msg therefore leaves the dictionary empty while still returning that
            // outcome.
            switch ((int)joResponse.SelectToken("msg"))
            {
                case -1:
                    dicJson.Add( "error", "验证码输入不正确！");
                    break;
                case -2:
                    dicJson.Add( "error", "两次输入的密码不同，请重新输入!");
                    break;
                case -3:
                    dicJson.Add( "error", "修改密码失败！（意外错误！）");
                    break;
                case 0:
                    dicJson.Add( "error", "原密码错误，修改失败！");
                    break;
                case 1:
                    dicJson.Add( "success", "修改密码成功。");
                    break;
                default:
                    break;
            }
            
            // Reads code as an integer; a reply without a code field throws here, and the
            // exception is not caught in this method.
            int code=joResponse["code"].Value<int>();
            if (code == 1)
            {
                // After success the in-memory hashed password becomes the new hash. Every
                // occurrence of the old hash inside the stored login JSON string is replaced by
                // the new one. For example, a LoginJson containing hash h1 has h1 swapped for h2,
                // so later reuse of LoginJson sends the new password.
                GlobalStates.EnPassword = (string)joResult["newPassword"];
                GlobalStates.LoginJson = GlobalStates.LoginJson.Replace((string)joResult["orgPassword"], GlobalStates.EnPassword);
                return ReturnJsonResult(1, dicJson);
            }
            return ReturnJsonResult(0, dicJson);
        }
        
        /// <summary>
        /// 20130829 已完成
        /// </summary>
        public static string ResetPassword(string json)
        {
            // Same hashing as ModifyPassword, but with no original password, since this path
            // resets a forgotten password.
            JObject joResult = JObject.Parse(json);

            JToken jt = GlobalServices.CommonService.MD5EncryptStr((string)joResult["newPassword"]);
            joResult["newPassword"].Replace(jt);

            jt = GlobalServices.CommonService.MD5EncryptStr((string)joResult["agnPassword"]);
            joResult["agnPassword"].Replace(jt);

            string newJson = JsonConvert.SerializeObject(joResult);


            // Uses the RequestData overload that takes only controller, action and body, unlike
            // the other calls here.
            string newResult = GlobalServices.RequestService.RequestData("User", "ResetPassword", newJson);
            joResult = JObject.Parse(newResult);

            Dictionary<string, string> dicJson = new Dictionary<string, string>();

            switch ((int)joResult.SelectToken("msg"))
            {
                case -1:
                    dicJson.Add( "error", "验证码输入不正确！");
                    break;
                case -2:
                    dicJson.Add( "error", "两次输入的密码不同，请重新输入!");
                    break;
                case -3:
                    dicJson.Add( "error", "修改密码失败！（意外错误！）");
                    break;
                case 0:
                    // Status 0 gets a generic numbered failure text here, while ModifyPassword
                    // maps 0 to "wrong original password".
                    dicJson.Add( "error", "修改密码失败！#2");
                    break;
                case 1:
                    dicJson.Add( "success", "修改密码成功。");
                    break;
                default:
                    break;
            }

            int code=joResult["code"].Value<int>();
            // On success the current login name is cleared, which makes the login-name test in
            // LoginOn treat the user as not logged in.
            if (code == 1)
            {
                GlobalStates.LoginName = string.Empty;
                return ReturnJsonResult(1, dicJson);
            }

            return ReturnJsonResult(0, dicJson);
        }

        /// <summary>
        /// 该方法已弃用（忘记密码、重置密码是一起的）
        /// </summary>
        public static string SendGetPasswordEmail(string json)
        {
            // The caller's JSON is forwarded as is; nothing in this request is hashed.
            string newResult = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "GetPasswordByEmail", json);

            JObject joResult = JObject.Parse(newResult);

            Dictionary<string, string> dicJson = new Dictionary<string, string>();
            // msg picks the message. Statuses -1 to -4 and 0 map to errors and 1 to success, while
            // any other value leaves the dictionary empty.
            switch ((int)joResult.SelectToken("msg"))
            {
                case -1:
                    dicJson.Add( "error", "验证码输入不正确！");
                    break;
                case -2:
                    dicJson.Add( "error", "邮箱没有绑定，不能使用该功能！");
                    break;
                case -3:
                    dicJson.Add( "error", "发送邮件失败！（意外错误！）");
                    break;
                case -4:
                    dicJson.Add( "error", "邮件发送失败！(插入数据失败#0）");
                    break;
                case 0:
                    dicJson.Add( "error", "邮件发送失败！");
                    break;
                case 1:
                    dicJson.Add( "success", "找回密码邮件发送成功，请到邮箱查收邮件，并按提示重置密码。");
                    break;
                default:
                    break;

            }

            // As in the password methods, only code decides between result code 1 and 0.
            if ((int)joResult["code"] == 1)
            {
                return ReturnJsonResult(1, dicJson);
            }

            return ReturnJsonResult(0, dicJson);
        }

        /// <summary>
        /// 2013年9月3日 检查昵称是否已经存在
        /// </summary>
        public static string CheckIsExistNickName(string nickName)
        {
            // The returned code is inverted relative to success: 0 means the nickname is free and
            // 1 means it is taken.
            Dictionary<string, string> dicJson = new Dictionary<string, string>();

            // The user's own current nickname is reported as usable without asking the server, so
            // re-saving an unchanged profile is not flagged.
            if (nickName == GlobalStates.NickName)
            {
                dicJson.Add( "success", "昵称可以使用！");
                return ReturnJsonResult(0, dicJson);
            }
            // The nickname itself, not a JSON object, is sent as the request body.
            string newResult = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "CheckNickName", nickName);

            // Server msg 0 means free; 1 and -1 both mean taken. Any other value returns an empty
            // string.
            switch ((int)JObject.Parse(newResult)["msg"])
            {
                case 0:
                    dicJson.Add( "success", "昵称可以使用！");
                    return ReturnJsonResult(0, dicJson);
                case 1:
                    dicJson.Add( "error", "昵称已经使用！");
                    return ReturnJsonResult(1, dicJson);
                case -1:
                    dicJson.Add( "error", "昵称已经使用！");
                    return ReturnJsonResult(1, dicJson);
                default:
                    return "";
            }
        }

        /// <summary>
        /// 2013年9月3日 保存用户个人信息
        /// </summary>
        public static string SaveMemberInfo(string json)
        {
            JObject joResult = JObject.Parse(json);      

            // The caller's JSON is forwarded unchanged; joResult above is parsed but not used
            // afterwards.
            string newResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "SaveMemberInfo", json);

            // Here msg is a plain string, not a dictionary. Status -2 is the server rejecting a
            // duplicate nickname.
            switch ((int)JObject.Parse(newResult)["msg"])
            {
                case 0:
                    return ReturnJsonResult(0, "保存失败！");
                case 1:
                    return ReturnJsonResult(1, "保存成功！");
                case -1:
                    return ReturnJsonResult(0, "意外错误!#02");
                case -2:
                    return ReturnJsonResult(0, "昵称已经被使用！");
                default:
                    return "";
            }
        }

        /// <summary>
        /// 基本转换
        /// </summary>
        /// <param name="code">代码</param>
        /// <param name="obj">附带的数据，如果是字符还会加上双引号</param>
        public static string ReturnJsonResult(int code, object msg)
        {

            // Dates inside msg are written in ISO 8601 form by IsoDateTimeConverter.
            string msgJson = JsonConvert.SerializeObject(msg, new Newtonsoft.Json.Converters.IsoDateTimeConverter());

            // The envelope is built by string concatenation around the serialized msg. A string
            // msg therefore arrives quoted and a dictionary becomes an object. For example, code 1
            // with "ok" gives {"code":1,"msg":"ok"}, and code 0 with a dictionary holding error
            // gives {"code":0,"msg":{"error":"..."}}.
            return "{\"code\":" + code + ",\"msg\":" + msgJson + "}";
        }

        /// <summary>
        /// Same envelope with a third member, result, serialized the same way. A null result
        /// serializes as null, and a JToken is written as its JSON.
        /// </summary>
        public static string ReturnJsonResult(int code, object msg,object result)
        {

            string msgJson = JsonConvert.SerializeObject(msg, new Newtonsoft.Json.Converters.IsoDateTimeConverter());

            string resultJson = JsonConvert.SerializeObject(result, new Newtonsoft.Json.Converters.IsoDateTimeConverter());


            // The member order is always code, msg, result.
            return "{\"code\":" + code + ",\"msg\":" + msgJson + ",\"result\":" + resultJson +"}";
        }

        public static string UploadFace(string json)
        {
            try
            {
                // Expects filePath relative to GlobalConstants.FaceFilePath, plus a scale factor
                // multiple and a crop rectangle x, y, w and h, all passed to ImgScaleCut.
                JObject joResult = JObject.Parse(json);

                string path = Path.Combine(GlobalConstants.FaceFilePath, joResult["filePath"].Value<string>());

                // The temporary name keeps only the file name and inserts _temp before the
                // extension. For example, a.png becomes a_temp.png, and it is written back into
                // the same face folder.
                string pathTemp = Path.GetFileNameWithoutExtension(path) + "_temp" + Path.GetExtension(path);

                double multiple = joResult.SelectToken("multiple").Value<double>();


                int x = joResult["x"].Value<int>();
                int y = joResult["y"].Value<int>();
                int w = joResult["w"].Value<int>();
                int h = joResult["h"].Value<int>();

                using System.Drawing.Image source = System.Drawing.Image.FromFile(path);


                using System.Drawing.Image image = GlobalServices.CommonService.ImgScaleCut(source, multiple, x, y, w, h);

                // The cropped image is saved first so that GetMD5Hash can be given the temp file's
                // path and produce the final file name.
                image.Save(Path.Combine(GlobalConstants.FaceFilePath, pathTemp));


                string fileName = GlobalServices.CommonService.GetMD5Hash(GlobalConstants.FaceFilePath + "\\" + pathTemp);

                string pathNew = Path.Combine(GlobalConstants.FaceFilePath, fileName + ".jpg");

                // The final copy goes through SaveImg with a quality value of 98 and always gets a
                // .jpg name built from the hash.
                GlobalServices.CommonService.SaveImg(image, 98L, pathNew);


                // Only the temp file is removed; the original source and the hashed .jpg stay in
                // the face folder.
                File.Delete(GlobalConstants.FaceFilePath + "\\" + pathTemp);

                // The upload reuses the logged-in session's cookies and proxy. The query asks the
                // server to overwrite and to store the file under the face path.
                HttpClient client = new HttpClient(GlobalStates.Cookies);
                client.Proxy = GlobalStates.Proxy;
                client.UploadFile(GlobalConstants.UploadURL + "?Overwrite=true&path=face", pathNew);

                return ReturnJsonResult(1, "修改头像成功！");
            }
            catch
            {
                return ReturnJsonResult(0, "修改头像失败！");
            }
        }

        /// <summary>
        /// 20130926 完成
        /// </summary>
        public static string RetryActiveMail(string json)
        {
            try
            {
                // Unlike the earlier methods, the server's own JSON is returned. Only its msg is
                // replaced with a readable text chosen by code, so any other fields pass through.
                string newResult = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "RetryActiveMail", json);

                JObject joResult = JObject.Parse(newResult);

                switch (joResult["code"].Value<int>())
                {
                    case -1:
                        joResult["msg"] = JToken.FromObject("意外错误，请稍后重试！");
                        break;
                    case 0:
                        joResult["msg"] = JToken.FromObject("验证码错误！");
                        break;
                    case 1:
                        joResult["msg"] = JToken.FromObject("发送邮件成功，请查收并按步骤激活账号！（如果收不到，可以在垃圾邮件中查找）");
                        break;
                    case 2:
                        joResult["msg"] = JToken.FromObject("输入账号不存在，请检查！");
                        break;
                    case 3:
                        joResult["msg"] = JToken.FromObject("发送邮件失败！");
                        break;
                    // Unrecognised codes keep whatever msg the server sent.
                    default:
                        break;
                }
                return JsonConvert.SerializeObject(joResult);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return ReturnJsonResult(-1, "意外错误，请稍后重试！");
            }
        }

        /// <summary>
        /// 2013年9月26日 获取输入账号的忘记密码问题
        /// </summary>
        public static string GetMemberQuestion(string json)
        {
            try
            {
                // As in RetryActiveMail, the server reply is returned with msg rewritten. Code 1
                // is not rewritten, so on success the server's msg, which carries the question,
                // reaches the caller.
                string newResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "GetMemberQuestion", json);

                JObject joResult = JObject.Parse(newResult);

                switch (joResult["code"].Value<int>())
                {
                    case -1:
                        joResult["msg"] = JToken.FromObject("意外错误，请稍后重试！");
                        break;
                    case 0:
                        joResult["msg"] = JToken.FromObject("账号不存在！");
                        break;
                    case 2:
                        joResult["msg"] = JToken.FromObject("没有设置密码保护问题！");
                        break;
                    default:
                        break;
                }
                return JsonConvert.SerializeObject(joResult);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return ReturnJsonResult(-1, "意外错误，请稍后重试！");
            }
        }

        /// <summary>
        /// 20130926 提交改变邮箱请求
        /// </summary>
        public static string SubmitChangeMail(string json)
        {
            try
            {
                // The request is parsed only to read newLoginName for the success text; a missing
                // field throws and ends in the catch below.
                JObject joRequest = JObject.Parse(json);

                string newResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "SubmitChangeEmail", json);

                JObject joResponse = JObject.Parse(newResult);

                switch (joResponse["code"].Value<int>())
                {
                    case -5:
                        joResponse["msg"] = JToken.FromObject("邮件发送失败！(插入数据失败#0）");
                        break;
                    case -4:
                        joResponse["msg"] = JToken.FromObject("邮件发送失败！");
                        break;
                    case -3:
                        joResponse["msg"] = JToken.FromObject("两次输入邮箱地址不一样！");
                        break;
                    case -2:
                        joResponse["msg"] = JToken.FromObject("验证码错误！");
                        break;
                    case -1:
                        joResponse["msg"] = JToken.FromObject("意外错误，请稍后重试！");
                        break;
                    case 1:
                        // The success text names the new address taken from the request, not from
                        // the reply.
                        joResponse["msg"] = JToken.FromObject("绑定邮件已发到 "+joRequest["newLoginName"].Value<string>()+"，请查收邮件并按步骤绑定邮箱！");
                        break;
                    default:
                        break;
                }

                return JsonConvert.SerializeObject(joResponse);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return ReturnJsonResult(-1, "意外错误，请稍后重试！");
            }
        }

        public static string InsertNewFeedback(string json)
        {
            JObject joResult = JObject.Parse(json);
            // Every occurrence of GlobalStates.WebServerUrl is removed from the feedback text. For
            // example, if WebServerUrl is X, then "see X/a.png" becomes "see /a.png", so embedded
            // links are stored relative to the server.
            JToken jt = joResult["feedbacktext"].Value<string>().Replace(GlobalStates.WebServerUrl, "");

            joResult["feedbacktext"].Replace(jt);

            // The current nickname is added to the body; JObject.Add throws if the caller's JSON
            // already has a nickname property.
            joResult.Add("nickname", GlobalStates.NickName);

            string newResult = GlobalServices.RequestService.RequestData(WebService.Account, 1, "User", "InsertNewFeedback", JsonConvert.SerializeObject(joResult));

            joResult = JObject.Parse(newResult);

            // Code 1 gives a fixed success text and code 0 passes the server's msg through. Any
            // other code gives -1 with a generic message.
            if (joResult["code"].Value<int>() == 1)
            {
                return ReturnJsonResult(1, "反馈发布成功！");
            }
            else if (joResult["code"].Value<int>() == 0)
            {
                return ReturnJsonResult(0, joResult["msg"].Value<string>());
            }

            return ReturnJsonResult(-1, "意外错误，请稍后重试！");
        }

        /// <summary>
        /// 获取好友列表
        /// </summary>
        public static string GetFriendList(string json)
        {
            try
            {
                // The friend and group methods below share one shape. Each forwards the caller's
                // JSON to the Friend controller and returns the raw reply unchanged. On an
                // exception it logs and returns null, so callers must handle a null result.
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "GetFriendList", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 根据好友id获取好友
        /// </summary>
        public static string GetFriend(string json)
        {
            try
            {
                // GetFriend passes 0 as the second RequestData argument, where the other friend
                // calls in this class pass 1.
                return GlobalServices.RequestService.RequestData(WebService.Account, 0, "Friend", "GetFriend", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 获取分组
        /// </summary>
        public static string GetGroup(string json)
        {
            try
            {
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "GetGroup", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 根据好友id获取他所在组的信息
        /// </summary>
        public static string GetFriendGroupInfo(string json)
        {
            try
            {
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "GetFriendGroupInfo", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 添加好友
        /// </summary>
        public static string AddFriend(string json)
        {
            try
            {
                // The reply is not inspected, so success and error codes are left for the caller
                // to read.
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "AddFriend", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);

                return null;
            }
        }

        /// <summary>
        /// 删除好友
        /// </summary>
        public static string DeleteFriend(string json)
        {
            try
            {
                // Same pass-through as AddFriend; nothing local, such as cached lists, is updated
                // here.
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "DeleteFriend", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);

                return null;
            }
        }

        /// <summary>
        /// 把好友添加到组
        /// </summary>
        public static string AddFriendToGroup(string json)
        {
            try
            {
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "AddFriendToGroup", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);

                return null;
            }
        }

        /// <summary>
        /// 把好友从组里面 删掉
        /// </summary>
        public static string DeleteFriendFromGroup(string json)
        {
            try
            {
                // Moving a friend between groups presumably takes this call plus AddFriendToGroup
                // in the caller's chosen order. This class does not combine or order them.
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "DeleteFriendFromGroup", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);

                return null;
            }
        }

        /// <summary>
        /// 创建分组
        /// </summary>
        public static string CreateGroup(string json)
        {
            try
            {
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "CreateGroup", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);

                return null;
            }
        }

        /// <summary>
        /// 删除分组
        /// </summary>
        public static string DeleteGroup(string json)
        {
            try
            {
                // Deleting a group only forwards the request; any effect on friends in that group
                // is decided by the server.
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "DeleteGroup", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 修改好友备注
        /// </summary>
        public static string UpdateRemark(string json)
        {
            try
            {
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "UpdateRemark", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 修改好友描述
        /// </summary>
        public static string UpdateDescription(string json)
        {
            try
            {
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "UpdateDescription", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 申请亲密好友
        /// </summary>
        public static string AddCloseFriend(string json)
        {
            try
            {
                // The three close-friend calls (apply, release, request) all use the same
                // pass-through and return null after logging a failure.
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "AddCloseFriend", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 解除亲密好友
        /// </summary>
        public static string DeleteCloseFriend(string json)
        {
            try
            {
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "DeleteCloseFriend", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 修改组名
        /// </summary>
        public static string UpdateGroupName(string json)
        {
            try
            {
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "UpdateGroupName", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 请求亲密好友
        /// </summary>
        public static string RequestCloseFriend(string json)
        {
            try
            {
                // The last pass-through; like the others it gives null after logging, never an
                // error JSON.
                return GlobalServices.RequestService.RequestData(WebService.Account, 1, "Friend", "RequestCloseFriend", json);
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                return null;
            }
        }
    }
}
