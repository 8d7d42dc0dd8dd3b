/*
 * Lets the embedded web page attach files by picking one, checking its extension, name length and
 * size, and uploading it asynchronously to GlobalConstants.UploadURL under a name built from the
 * GetMD5Hash result. Each entry method replies through SetWebBrowserSafe with a JSON object. Its
 * code is -1 when the dialog is dismissed, 0 when the file is refused or the upload fails, 2 when
 * an attachment upload has started, and 1 when an attachment has finished. Every upload creates a
 * new client in the shared wcShare field. The completion and progress handlers find the display
 * name, sender and host again from the UserState array given to UploadFileAsync. The attachment
 * methods and the image method pack that array in different orders, so each handler pair works
 * only with the methods that attach it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaRio.Interfaces;
using RalsaRio.UI.Controls;
using System.Threading;

namespace RalsaRio.Shell
{
    public partial class ShellForm : RalsaRioForm
    {
        //Share发送附件
        private void AddShareAttach(object sender, string host, string filepaths)
        {
            // Reply for the page; every refusal adds code and msg and returns at once, so on those
            // paths the keys are added only once.
            JObject jobjResult = new JObject();
            // File details (size, extension, display name, server path), nested under msg only
            // once the upload is about to start.
            JObject jobjFile = new JObject();

            try
            {
                // The part after the bar is the dialog's pattern list, and the same string is
                // reused below as the whitelist for the extension check.
                string strFilter = "上传文件|*.rar;*.zip;*.7z";
                openFileDialog1.Filter = strFilter;
                // Any dialog result other than OK goes to the else branch and sends code -1.
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(openFileDialog1.FileName) && File.Exists(openFileDialog1.FileName))
                    {
                        //文件名MD5及原文件名
                        string md5String = "";

                        // The extension check builds "*" plus the lowercased extension plus ";"
                        // and searches the filter with a ";" appended, so the last pattern can
                        // match too. ".7Z" becomes "*.7z;" and is found at the end of "...;*.7z;",
                        // while ".tar" gives "*.tar;" and is refused.
                        System.IO.FileInfo fInfo = new System.IO.FileInfo(openFileDialog1.FileName);
                        //格式不合法
                        if ((strFilter + ";").IndexOf("*" + fInfo.Extension.ToLower() + ";") < 0)
                        {
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "文件格式不合法，不能上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }

                        //文件名长度不合法
                        if (fInfo.Name.Length > 250)
                        {
                            // fInfo.Name includes the extension, so a name of 251 characters or
                            // more in total is refused.
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "文件名长度不能大于250个字符，请修改文件名后再上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }

                        // An empty file is refused before the upper size limit is tested.
                        if (fInfo.Length == 0)
                        {
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "附件大小为0字节，不能上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }
                        //大于5M
                        if (fInfo.Length > 1024 * 1024 * 5)
                        {
                            // The limit is 1024 * 1024 * 5 = 5,242,880 bytes; the test is strictly
                            // greater, so a file of exactly that size passes.
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "附件大于5M，不能上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }

                        // The hash is taken only after the cheaper checks pass; the hash plus the
                        // extension becomes the file name sent in the upload URL.
                        md5String = GlobalServices.CommonService.GetMD5Hash(openFileDialog1.FileName);
                        // filepaths is searched as plain text, so the file is refused if its hash
                        // string appears anywhere in what the page sent, such as among earlier
                        // filepath values.
                        if (filepaths.Contains(md5String))
                        {
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "已经上传，不能重复上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }

                        // A new client replaces wcShare on every upload; the handlers are attached
                        // before UploadFileAsync so progress and completion events reach this
                        // form.
                        wcShare = new HttpClient(GlobalStates.Cookies);
                        wcShare.Proxy = GlobalStates.Proxy;
                        wcShare.UploadProgressChanged += new System.Net.UploadProgressChangedEventHandler(wcShare_UploadProgressChanged);
                        wcShare.UploadFileCompleted += new UploadFileCompletedEventHandler(wcShare_UploadFileCompleted);

                        this.SetStateMsg("正在上传附件 " + Path.GetFileName(openFileDialog1.FileName));
                        // Code 2 is sent before the transfer begins, so the page can list the file
                        // while it uploads; the final outcome arrives later from the completion
                        // handler.
                        jobjResult.Add("code", 2);
                        jobjFile.Add("filesize", fInfo.Length);
                        jobjFile.Add("fileext", fInfo.Extension);
                        jobjFile.Add("filename", fInfo.Name);
                        // Same value as the filename query parameter below, which lets a later
                        // duplicate check against filepaths find this file.
                        jobjFile.Add("filepath", md5String + fInfo.Extension);
                        jobjResult.Add("msg", jobjFile);
                        this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                        // UserState is ordered display name, sender, host;
                        // wcShare_UploadFileCompleted and wcShare_UploadProgressChanged read it by
                        // those positions. The query fixes type=1, overwrite=false and path=share.
                        wcShare.UploadFileAsync(new Uri(GlobalConstants.UploadURL + "?type=1&overwrite=false&path=share&filename=" + md5String + fInfo.Extension), null, openFileDialog1.FileName, new object[] { 
                            Path.GetFileName(openFileDialog1.FileName),sender,host
                        });
                    }
                }
                else
                {
                    jobjResult.Add("code", -1);
                    jobjResult.Add("msg", "取消上传");
                    this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                }
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while validating or starting the upload land here; the
                // transfer's own outcome is handled through e.Error in
                // wcShare_UploadFileCompleted.
                GlobalServices.CommonService.WriteLog(ex);
                this.SetStateMsg("上传 " + Path.GetFileName(openFileDialog1.FileName) + "失败");
                // The indexer is used instead of Add because code may already hold 2 if the
                // exception came after the start message was built; the indexer overwrites, while
                // Add would throw on the duplicate key.
                jobjResult["code"] = 0;
                jobjResult["msg"] = "上传 " + Path.GetFileName(openFileDialog1.FileName) + " 失败";
                this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
            }
        }

        /// <summary>
        /// Completion handler for attachment uploads. It checks Error before Cancelled and sends
        /// exactly one reply, to the sender in UserState slot 1 and the host in slot 2.
        /// </summary>
        private void wcShare_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            JObject jobjResult = new JObject();
            if (e.Error != null)
            {
                this.SetStateMsg("上传 " + ((object[])e.UserState)[0] + " 失败!");
                jobjResult.Add("code", 0);
                jobjResult.Add("msg", "上传 " + ((object[])e.UserState)[0] + " 失败!");
                this.SetWebBrowserSafe(((object[])e.UserState)[1], ((object[])e.UserState)[2].ToString(), JsonConvert.SerializeObject(jobjResult));
                return;
            }

            // A cancelled transfer reports code 0, not -1, so the page treats it like a failure
            // rather than a dismissed dialog.
            if (e.Cancelled)
            {
                this.SetStateMsg("取消上传");
                jobjResult.Add("code", 0);
                jobjResult.Add("msg", "取消上传");
                this.SetWebBrowserSafe(((object[])e.UserState)[1], ((object[])e.UserState)[2].ToString(), JsonConvert.SerializeObject(jobjResult));
                return;
            }

            this.SetStateMsg("上传 " + ((object[])e.UserState)[0] + " 成功");
            //正常返回js
            jobjResult.Add("code", 1);
            // On success msg carries only the display name from slot 0, not the server response;
            // the page already has the file details from the code 2 message.
            jobjResult.Add("msg", ((object[])e.UserState)[0].ToString());
            this.SetWebBrowserSafe(((object[])e.UserState)[1], ((object[])e.UserState)[2].ToString(), JsonConvert.SerializeObject(jobjResult));
        }

        private void wcShare_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            // Slot 0 is the display name; the percentage comes straight from the event.
            this.SetStateMsg("正在上传附件 " + ((object[])e.UserState)[0] + "，进度：" + e.ProgressPercentage + " %");
        }

        //Share发送图片
        private void AddShareImg(object sender, string host)
        {
            // The image path has no file-details object; its success reply is the server's own
            // response.
            JObject jobjResult = new JObject();

            try
            {
                // The description before the bar separates patterns with commas, so the whitelist
                // match only hits the part after the bar. With the appended ";", ".png" becomes
                // "*.png;" and is found.
                string strFilter = "图片文件(*.jpg,*.jpeg,*.gif,*.bmp,*.png)|*.jpg;*.jpeg;*.gif;*.bmp;*.png";
                openFileDialog1.Filter = strFilter;
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(openFileDialog1.FileName) && File.Exists(openFileDialog1.FileName))
                    {
                        //文件名MD5及原文件名
                        string md5String = GlobalServices.CommonService.GetMD5Hash(openFileDialog1.FileName);
                        // Here the hash is taken before validation, and there is no name-length or
                        // duplicate check.
                        System.IO.FileInfo fInfo = new System.IO.FileInfo(openFileDialog1.FileName);
                        //格式不合法
                        if ((strFilter + ";").IndexOf("*" + fInfo.Extension.ToLower() + ";") < 0)
                        {
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "文件格式不合法，不能上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }

                        if (fInfo.Length == 0)
                        {
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "附件大小为0字节，不能上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }
                        //大于512KB
                        if (fInfo.Length > 1024 * 512)
                        {
                            // The limit is 1024 * 512 = 524,288 bytes; a 600,000-byte picture is
                            // refused.
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "图片大于512KB，不能上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }
                        // The image handlers are attached here; they read UserState in a different
                        // order from the attachment handlers.
                        wcShare = new HttpClient(GlobalStates.Cookies);
                        wcShare.Proxy = GlobalStates.Proxy;
                        wcShare.UploadProgressChanged += new System.Net.UploadProgressChangedEventHandler(wcShareImg_UploadProgressChanged);
                        wcShare.UploadFileCompleted += new UploadFileCompletedEventHandler(wcShareImg_UploadFileCompleted);

                        this.SetStateMsg("正在上传图片" + Path.GetFileName(openFileDialog1.FileName));
                        // The server name is the hash alone, with no extension, and type=0.
                        // UserState is ordered host, display name, sender to match
                        // wcShareImg_UploadFileCompleted.
                        wcShare.UploadFileAsync(new Uri(GlobalConstants.UploadURL + "?type=0&overwrite=false&path=share&filename=" + md5String), null, openFileDialog1.FileName, new object[] { host,
                            Path.GetFileName(openFileDialog1.FileName),sender});
                    }
                }
                else
                {
                    // A dismissed dialog sends code -1, the same as for attachments.
                    jobjResult.Add("code", -1);
                    jobjResult.Add("msg", "取消上传");
                    this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                }
            }
            catch (Exception ex)
            {
                // Nothing has been added to jobjResult before the validation returns, so Add is
                // used here.
                GlobalServices.CommonService.WriteLog(ex);
                jobjResult.Add("code", 0);
                jobjResult.Add("msg", "上传 " + Path.GetFileName(openFileDialog1.FileName) + " 失败");
                this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
            }
        }

        /// <summary>
        /// Completion handler for image uploads: the host is in slot 0, the display name in slot 1
        /// and the sender in slot 2.
        /// </summary>
        private void wcShareImg_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            JObject jobjResult = new JObject();
            if (e.Error != null)
            {
                this.SetStateMsg("上传 " + ((object[])e.UserState)[1] + " 失败!");
                jobjResult.Add("code", 0);
                jobjResult.Add("msg", "上传 " + ((object[])e.UserState)[1] + " 失败!");
                this.SetWebBrowserSafe(((object[])e.UserState)[2], ((object[])e.UserState)[0].ToString(), JsonConvert.SerializeObject(jobjResult));
                return;
            }

            // Cancellation is reported with code 0, matching the attachment handler.
            if (e.Cancelled)
            {
                this.SetStateMsg("取消上传");
                jobjResult.Add("code", 0);
                jobjResult.Add("msg", "取消上传");
                this.SetWebBrowserSafe(((object[])e.UserState)[2], ((object[])e.UserState)[0].ToString(), JsonConvert.SerializeObject(jobjResult));
                return;
            }

            // On success the response bytes are decoded as UTF-8 and passed to the page unchanged,
            // so the page gets whatever the upload endpoint returned rather than a code 1 object.
            this.SetStateMsg("上传 " + ((object[])e.UserState)[1].ToString() + " 成功");
            //正常返回js
            this.SetWebBrowserSafe(((object[])e.UserState)[2], ((object[])e.UserState)[0].ToString(), Encoding.UTF8.GetString(e.Result));
        }

        private void wcShareImg_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            // Slot 1 is the display name in the image UserState order.
            this.SetStateMsg("正在上传 " + ((object[])e.UserState)[1] + "，进度：" + e.ProgressPercentage + " %");
        }



        //发送附件Exchange专有
        private void AddExchangeAttach(object sender, string host, string filepaths, int totalLength)
        {
            // Same flow as AddShareAttach, plus a limit on the combined size of all attachments,
            // and it uploads to path=exchange.
            JObject jobjResult = new JObject();
            JObject jobjFile = new JObject();

            try
            {
                // A wider whitelist covering images, archives, office documents and video; the
                // same trailing-";" match applies.
                string strFilter = "上传文件|*.jpg;*.gif;*.bmp;*.png;*.jpeg;*.rar;*.zip;*.7z;*.pdf;*.doc;*.docx;*.dot;*.dotx;*.xls;*.xlsx;*.ppt;*.pptx;*.pps;*.ppsx;*.pot;*.potx;*.prj;*.prjx;*.mdb;*.mdbx;*.mda;*.mdax;*.avi;*.wmv;*.flv";
                openFileDialog1.Filter = strFilter;
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(openFileDialog1.FileName) && File.Exists(openFileDialog1.FileName))
                    {
                        //文件名MD5及原文件名
                        string md5String = "";

                        System.IO.FileInfo fInfo = new System.IO.FileInfo(openFileDialog1.FileName);
                        //格式不合法
                        if ((strFilter + ";").IndexOf("*" + fInfo.Extension.ToLower() + ";") < 0)
                        {
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "文件格式不合法，不能上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }

                        //文件名长度不合法
                        if (fInfo.Name.Length > 250)
                        {
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "文件名长度不能大于250个字符，请修改文件名后再上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }

                        if (fInfo.Length == 0)
                        {
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "附件大小为0字节，不能上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }
                        //大于5M
                        if (fInfo.Length > 1024 * 1024 * 5)
                        {
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "附件大于5M，不能上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }
                        // totalLength, supplied by the caller, plus this file must stay within
                        // 5,242,880 bytes. With 4,000,000 already attached, a 1,300,000-byte file
                        // sums to 5,300,000 and is refused, while a 1,000,000-byte file sums to
                        // 5,000,000 and passes. The int totalLength is widened to long in the sum.
                        if (totalLength + fInfo.Length > 1024 * 1024 * 5)
                        {
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "附件总大小大于5M，不能上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }

                        md5String = GlobalServices.CommonService.GetMD5Hash(openFileDialog1.FileName);
                        // Same substring duplicate test as the share path, run only after both
                        // size limits pass.
                        if (filepaths.Contains(md5String))
                        {
                            jobjResult.Add("code", 0);
                            jobjResult.Add("msg", "已经上传，不能重复上传！");
                            this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                            return;
                        }

                        // Reuses the attachment handlers, so UserState must keep the name, sender,
                        // host order.
                        wcShare = new HttpClient(GlobalStates.Cookies);
                        wcShare.Proxy = GlobalStates.Proxy;
                        wcShare.UploadProgressChanged += new System.Net.UploadProgressChangedEventHandler(wcShare_UploadProgressChanged);
                        wcShare.UploadFileCompleted += new UploadFileCompletedEventHandler(wcShare_UploadFileCompleted);

                        this.SetStateMsg("正在上传附件 " + Path.GetFileName(openFileDialog1.FileName));
                        jobjResult.Add("code", 2);
                        jobjFile.Add("filesize", fInfo.Length);
                        jobjFile.Add("fileext", fInfo.Extension);
                        jobjFile.Add("filename", fInfo.Name);
                        jobjFile.Add("filepath", md5String + fInfo.Extension);
                        jobjResult.Add("msg", jobjFile);
                        this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                        // Differs from the share upload only in path=exchange.
                        wcShare.UploadFileAsync(new Uri(GlobalConstants.UploadURL + "?type=1&overwrite=false&path=exchange&filename=" + md5String + fInfo.Extension), null, openFileDialog1.FileName, new object[] { 
                            Path.GetFileName(openFileDialog1.FileName),sender,host
                        });
                    }
                }
                else
                {
                    jobjResult.Add("code", -1);
                    jobjResult.Add("msg", "取消上传");
                    this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                }
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                this.SetStateMsg("上传 " + Path.GetFileName(openFileDialog1.FileName) + "失败");
                // The indexer overwrites a code of 2 that may already be present.
                jobjResult["code"] = 0;
                jobjResult["msg"] = "上传 " + Path.GetFileName(openFileDialog1.FileName) + " 失败";
                this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
            }
        }

        //截屏发送附件Exchange专有
        private void CutScreenExchange(object sender, string host, int totalLength)
        {
            // Captures a screenshot instead of opening a dialog, checks only the combined size
            // limit, and uploads it through the attachment handlers.
            JObject jobjResult = new JObject();
            JObject jobjFile = new JObject();
            try
            {
                //隐藏准备编辑的邮件窗口
                Form currentForm = ((WebBrowser)sender).FindForm();
                // sender is cast to WebBrowser; a sender of another type throws here and reaches
                // the catch. Hiding the containing form keeps the window out of the capture.
                currentForm.Visible = false;
                // The 200 ms pause gives the hidden window time to leave the screen before
                // capture.
                System.Threading.Thread.Sleep(200);

                CaptureScreenService csService = new CaptureScreenService();
                // A null or empty path means no image was produced and leads to the else branch.
                string imgpath = csService.CaptureScreenFilePath();
                //显示准备编辑的邮件窗口
                currentForm.Visible = true;
                // The form is shown again before the result is checked, so it returns even when
                // the capture produced nothing.
                currentForm.Show();
                if (!string.IsNullOrEmpty(imgpath))
                {
                    System.IO.FileInfo fInfo = new System.IO.FileInfo(imgpath);
                    // Same combined-size test as AddExchangeAttach; there is no per-file,
                    // zero-size or duplicate check here.
                    if (totalLength + fInfo.Length > 1024 * 1024 * 5)
                    {
                        jobjResult.Add("code", 0);
                        jobjResult.Add("msg", "附件总大小大于5M，不能上传！");
                        this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                        return;
                    }

                    string md5String = GlobalServices.CommonService.GetMD5Hash(imgpath);

                    wcShare = new HttpClient(GlobalStates.Cookies);
                    wcShare.Proxy = GlobalStates.Proxy;
                    wcShare.UploadProgressChanged += new System.Net.UploadProgressChangedEventHandler(wcShare_UploadProgressChanged);
                    wcShare.UploadFileCompleted += new UploadFileCompletedEventHandler(wcShare_UploadFileCompleted);

                    // The display name is "截屏_" plus the local time as yyyyMMddHHmmss plus ".jpg".
                    // fileext and the server name use the captured file's own extension instead.
                    string fileName = "截屏_"+DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
                    this.SetStateMsg("正在上传附件 " + fileName);
                    jobjResult.Add("code", 2);
                    jobjFile.Add("filesize", fInfo.Length);
                    jobjFile.Add("fileext", fInfo.Extension);
                    jobjFile.Add("filename", fileName);
                    jobjFile.Add("filepath", md5String + fInfo.Extension);
                    jobjResult.Add("msg", jobjFile);
                    this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                    // UserState is ordered display name, sender, host, as
                    // wcShare_UploadFileCompleted expects.
                    wcShare.UploadFileAsync(new Uri(GlobalConstants.UploadURL + "?type=1&overwrite=false&path=exchange&filename=" + md5String + fInfo.Extension), null, imgpath, new object[] { 
                        fileName,sender,host
                    });
                }
                else
                {
                    // With no image, jobjResult is still empty, so the page receives "{}" with
                    // neither code nor msg.
                    this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
                }
            }
            catch (Exception ex)
            {
                GlobalServices.CommonService.WriteLog(ex);
                this.SetStateMsg("上传 " + Path.GetFileName(openFileDialog1.FileName) + "失败");
                // The indexer overwrites a code of 2 that may already be present.
                jobjResult["code"] = 0;
                jobjResult["msg"] = "上传 " + Path.GetFileName(openFileDialog1.FileName) + " 失败";
                this.SetWebBrowserSafe(sender, host, JsonConvert.SerializeObject(jobjResult));
            }
        }
    }
}
