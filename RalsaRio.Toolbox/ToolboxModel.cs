/*
 * Keeps the toolbox download/favourite list as a script file, "var ToolboxDownFav=<json object>",
 * keyed by tool file path. It also provides the helpers the controller uses: a remote permission
 * check, zip extraction, a folder containment test, a running-process test and builders for
 * {"code","msg"} replies. AddDownFavList calls CreateDownFavList() first so the file exists. It
 * then reads the file, strips the text up to the first '=', edits the object and rewrites the
 * whole file.
 */
using System;
using System.Collections.Generic;
using RalsaRio.Interfaces.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Permissions;
using System.Security.Policy;
using System.Runtime.CompilerServices;
using RalsaRio.Interfaces;
using System.Text;
using System.Diagnostics;
namespace RalsaRio.Toolbox
{
    public class ToolboxModel
    {
        /// <summary>
        /// Path of the list script, which every read and write of the list uses.
        /// </summary>
        static string downfavList = GlobalConstants.MiscPath + @"\js\toolboxdownfavlist1.js";

        /// <summary>
        /// 判断用户是否可以使用该工具
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string CheckPermission(string json)
        {
            if (!GlobalStates.IsActiveServerLogined)
            {
                // When not logged in, returns code 1 with the alert text. Otherwise the service's
                // answer is returned without being parsed.
                return ReturnJsonResult(1, GlobalServices.MessageResourceService.GetResourceString("NotActiveServerLoginedAlert"));
            }
            return GlobalServices.RequestService.RequestData(WebService.Content, 1, "Toolbox", "CheckToolboxPermission", new string[] { json });
        }

        /// <summary>
        /// 生成下载兼收藏列表
        /// </summary>
        public static void CreateDownFavList()
        {
            if (!File.Exists(downfavList))
            {
                CreateDownFavList("{}");
            }
        }
        public static void CreateDownFavList(string str)
        {
            // Overwrites the whole file in UTF-8, and str must be a JSON object for AddDownFavList
            // to parse it back.
            File.WriteAllText(downfavList, "var ToolboxDownFav=" + str, Encoding.UTF8);
        }
        /// <summary>
        /// 添加顺序收藏列表
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string AddDownFavList(string json, bool isDown, bool isDel)
        {
            try
            {
                CreateDownFavList();
                string t = File.ReadAllText(downfavList);
                // Removes the "var ToolboxDownFav=" prefix by keeping only the text after the
                // first '='.
                t = t.Substring(t.IndexOf('=') + 1);
                var downlist = JObject.Parse(t);
                var entry = JObject.Parse(json);
                // Only the first property of json is used, and its name is the key. Example:
                // {"ab123.zip":{...}} gives the key "ab123.zip".
                string filePath = ((JProperty)(entry.First)).Name;
                // A key that is not in the list is added at the front whatever the flags are, so
                // the newest entries come first.
                if (downlist[filePath] == null)
                {
                    (downlist).AddFirst(entry.First);
                    CreateDownFavList(JsonConvert.SerializeObject(downlist));
                    return ReturnJsonResult(1, "添加成功！");
                }
                else
                {
                    // Both flags false: an existing entry is removed, which makes favouriting a
                    // toggle.
                    if (!isDown && !isDel)
                    {
                        downlist.Remove(filePath);
                        CreateDownFavList(JsonConvert.SerializeObject(downlist));
                        return ReturnJsonResult(1, "取消成功！");
                    }
                    // isDown without isDel: the old entry is replaced and moved to the front.
                    if (isDown && !isDel)
                    {
                        downlist.Remove(filePath);
                        (downlist).AddFirst(entry.First);
                        CreateDownFavList(JsonConvert.SerializeObject(downlist));
                        return ReturnJsonResult(1, "添加成功！");
                    }
                    // Reached only when isDel is true: the entry is removed.
                    downlist.Remove(filePath);
                    CreateDownFavList(JsonConvert.SerializeObject(downlist));
                    return ReturnJsonResult(1, "删除成功！");
                }
            }
            catch (Exception ee)
            {
                // Any read, parse or write failure is logged and returned as code -1.
                GlobalServices.CommonService.WriteLog(ee);
                return ReturnJsonResult(-1, "操作失败！");
            }

        }

        public static void UnZip(string[] args)
        {
            // args[0] is the archive path and args[1] is the folder to extract into.
            using var stream = new ZipInputStream(File.OpenRead(args[0]));
            ZipEntry entry;
            while ((entry = stream.GetNextEntry()) != null)
            {
                var targetDir = args[1];
                string name = Path.GetFileName(entry.Name);
                Directory.CreateDirectory(targetDir);
                // Directory entries have an empty file name and only create the target folder.
                // Their subfolders are created when a file inside them is written.
                if (name != String.Empty)
                {
                    var file = args[1] + "\\" + entry.Name;
                    // Every file must resolve inside the target folder, otherwise extraction stops
                    // with InvalidDataException and keeps any files already written.
                    if (!IsInsideFolder(args[1], file))
                    {
                        stream.Close();
                        throw new InvalidDataException("Zip entry is outside the target directory: " + entry.Name);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    using var fileStream = File.Create(file);
                    var size = 2048;
                    var data = new byte[2048];
                    while (true)
                    {
                        // Reads in 2048-byte chunks until Read returns 0, which marks the end of
                        // the current entry.
                        size = stream.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            fileStream.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    fileStream.Close();
                }
            }
            stream.Close();
        }

        internal static bool IsInsideFolder(string baseDir, string path)
        {
            // Appending "\\" before resolving stops sibling prefixes from matching: the root
            // "C:\Tools\" is not a prefix of "C:\ToolsX\a".
            string root = Path.GetFullPath(baseDir + "\\");
            string full = Path.GetFullPath(path);
            // The length check makes the base folder itself return false, and the comparison
            // ignores case.
            return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        // 进程是否打开
        public static bool IsProcessRunning(string processName)
        {
            // processName must not include an extension, because GetProcessesByName compares names
            // without ".exe".
            if (Process.GetProcessesByName(processName).Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// 处理json函数
        /// </summary>
        /// <param name="code">代码</param>
        /// <param name="msg">显示的信息</param>
        /// <returns></returns>
        public static string ReturnJsonResult(int code, object msg)
        {
            // msg is serialized as JSON so strings are quoted and escaped, with dates in ISO
            // format. Example: (1, "ok") gives {"code":1,"msg":"ok"}.
            string msgJson = JsonConvert.SerializeObject(msg, new Newtonsoft.Json.Converters.IsoDateTimeConverter());
            return "{\"code\":" + code + ",\"msg\":" + msgJson + "}";
        }

        /// <summary>
        /// 处理json函数
        /// </summary>
        /// <param name="code">代码</param>
        /// <param name="msg">显示的信息</param>
        /// <param name="result">结果数据</param>
        /// <returns></returns>
        public static string ReturnJsonResult(int code, object msg, object result)
        {
            string msgJson = JsonConvert.SerializeObject(msg, new Newtonsoft.Json.Converters.IsoDateTimeConverter());
            string resultJson = JsonConvert.SerializeObject(result, new Newtonsoft.Json.Converters.IsoDateTimeConverter());
            // Same as the two-argument form, with a "result" field added after msg.
            return "{\"code\":" + code + ",\"msg\":" + msgJson + ",\"result\":" + resultJson + "}";
        }
    }
}
