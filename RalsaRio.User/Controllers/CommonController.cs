/*
 * Serves shared endpoints under the "Common" layout: it relays remote images, checks login and
 * bookmarks, copies question images and returns system notices. GetPic and GetAuthCode send an
 * HttpWebRequest that uses the cookie container and proxy held in GlobalStates, then stream the
 * remote bytes straight into the response body. The remaining actions return JSON text, either
 * built by CommonModel or fetched through RequestService from the Content web service.
 */
#region

using System;
using System.IO;
using System.Net;
using HttpServer.Mvc;
using HttpServer.Mvc.ActionResults;
using HttpServer.Mvc.Controllers;
using RalsaRio.Interfaces;
using RalsaRio.User.Models;

#endregion

namespace RalsaRio.User.Controllers
{
    [Layout("Common")]
    internal class CommonController : Controller
    {
        #region Public Methods

        public override object Clone()
        {
            return MemberwiseClone();
        }

        #endregion

        #region Actions

        /// <summary>
        ///     读取资源文件
        /// </summary>
        /// <returns></returns>
        public IActionResult GetPic()
        {
            BinaryReader sr = null;
            BinaryWriter sw = null;
            try
            {
                // The "path" parameter is appended directly to the resource base URL to form the
                // remote address.
                var request = (HttpWebRequest) WebRequest.Create(GlobalConstants.ResURL + Parameters["path"]);
                request.CookieContainer = GlobalStates.Cookies;
                request.Proxy = GlobalStates.Proxy;
                using var response = (HttpWebResponse) request.GetResponse();
                sr = new BinaryReader(response.GetResponseStream());
                sw = new BinaryWriter(Response.Body);
                // The remote bytes are written to the response body before Render is returned.
                sr.BaseStream.CopyTo(sw.BaseStream);
                return Render();
            }
            catch (Exception e)
            {
                (e as WebException)?.Response?.Close();
                // Any failure produces an empty body. The error response attached to a
                // WebException is closed first so that its connection is released.
                return new StringContent("");
            }
        }

        /// <summary>
        ///     获取验证码
        /// </summary>
        /// <returns></returns>
        public IActionResult GetAuthCode()
        {
            BinaryReader sr = null;
            BinaryWriter sw = null;
            try
            {
                var request =
                    (HttpWebRequest) WebRequest.Create(GlobalConstants.GetAuthCodeURL);
                // The shared cookie container keeps any cookie the server sets along with the code
                // image for later requests made with the same container.
                request.CookieContainer = GlobalStates.Cookies;
                request.Proxy = GlobalStates.Proxy;
                using var response = (HttpWebResponse) request.GetResponse();
                sr = new BinaryReader(response.GetResponseStream());
                sw = new BinaryWriter(Response.Body);
                sr.BaseStream.CopyTo(sw.BaseStream);
                return Render();
            }
            catch (Exception e)
            {
                (e as WebException)?.Response?.Close();
                return new StringContent("");
            }
        }

        public IActionResult AddBookmark() //添加用户书签
        {
            // When logged out, the add call is skipped and ReturnJsonResult(0, 0) is returned
            // instead.
            if (GlobalStates.IsActiveServerLogined)
            {
                var jsonResult = CommonModel.AddBookmark(Parameters["json"]);
                return
                    new StringContent(jsonResult);
            }
            var result = CommonModel.ReturnJsonResult(0, 0);
            return
                new StringContent(result);
        }

        public IActionResult GetLastBookmark()
        {
            // The newest bookmark is taken as the last entry in the list. When the list is empty
            // or the user is logged out, the view renders without Title or Url.
            if (GlobalStates.Bookmarks.Count > 0)
            {
                if (!GlobalStates.IsActiveServerLogined)
                    return Render();
                else
                {
                    var bookmark = GlobalStates.Bookmarks[GlobalStates.Bookmarks.Count - 1];
                    ViewData["Title"] = bookmark.Title;
                    ViewData["Url"] = bookmark.Url;
                }
            }
            return Render();
        }

        /// <summary>
        ///     判断是否登陆
        /// </summary>
        /// <returns></returns>
        public IActionResult CheckIsLogin()
        {
            if (GlobalStates.IsActiveServerLogined)
                return
                    new StringContent(CommonModel.ReturnJsonResult(1, 1));
            return
                new StringContent(CommonModel.ReturnJsonResult(0, 0));
        }

        /// <summary>
        ///     把上传的图片插入到问题附件目录里面
        /// </summary>
        /// <returns></returns>
        public IActionResult InsertQuesImg()
        {
            // The target name is the MD5 hash of the full source path plus its original extension.
            // The same source path therefore always maps to one target file, which Copy
            // overwrites.
            var frompath = Parameters["filepath"];
            var extensionName = Path.GetExtension(frompath); //后缀
            var md5fromname = GlobalServices.CommonService.GetMD5Hash(frompath);
            //组合路径
            var topath = GlobalConstants.QuestionFilePath + @"\" + md5fromname + extensionName;
            File.Copy(frompath, topath, true);
            // The destination path is returned as plain text for the caller to reference.
            return new StringContent(topath);
        }

        public IActionResult Test()
        {
            return new StringContent("OK");
        }

        public IActionResult GetSystemNotices()
        {
            var json = Parameters["json"];
            // The notice query is forwarded to the Content service with 0 as the second argument,
            // and its reply is returned as is.
            var jsonResult = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case",
                "GetSystemNotices", json);
            return new StringContent(jsonResult);
        }

        public IActionResult GetOneSysteNotice()
        {
            var jsonResult = GlobalServices.RequestService.RequestData(WebService.Content, 0, "Case",
                "GetOneSysteNotice", Parameters["json"]);
            return new StringContent(jsonResult);
        }

        #endregion
    }
}
