/*
 * Shows a startup window that first checks an update web service for newer program files and then
 * loads the application's modules. The form's load handler starts two threads: a background thread
 * compares the server's file list with local and staged files, while an STA thread waits on a
 * ManualResetEvent before it loads modules through a reflected service. When updates are found,
 * the window grows to show the update panel and the event stays unset until the user installs or
 * skips. Installing downloads each file into a temp folder beside the program folder, moves the
 * files over the installed copies, then releases the loading thread. Any file left in the temp
 * folder causes a relaunch of AppStart.exe instead of loading.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpZipLib.BZip2;
using RalsaRio.StartUpApplication.UpdateServer;

namespace RalsaRio.StartUpApplication
{
    /// <summary>
    /// RalsaRio 启动画面
    /// </summary>
    public class frmWait : Form
    {
        #region 定义委托用于跨线程访问界面UI组件

        /// <summary>
        /// Parameterless callback that worker threads pass to Control.Invoke so label, panel and
        /// size changes run on the UI thread.
        /// </summary>
        private delegate void DelUserInterfaceThread();

        #endregion

        #region 定义委托用于跨线程访问界面UI组件

        /// <summary>
        /// Callback type handed to the load service, which reports each progress text through it
        /// and ends with the sentinel text "FinishedLoading".
        /// </summary>
        private delegate void DelSetLoadAssemblyName(string loadInfo);

        #endregion

        #region 自动更新文件配置

        /// <summary>
        /// Proxy read from the network configuration service in the constructor; the update web
        /// service and the update-log download both use it.
        /// </summary>
        public static IWebProxy proxy = null;
        /// <summary>
        /// Fallback service address, tried when the primary one cannot be reached; an url2 element
        /// in UpdateConfig.xml replaces it.
        /// </summary>
        private static string AUTOUPDATEURL = "http://update.example/updateserver/AppStartUpdate.asmx";
        /// <summary>
        /// Primary service address, tried first; an url1 element in UpdateConfig.xml replaces it.
        /// </summary>
        private static string AUTOUPDATEURLPri = "http://update.example/updateserver/AppStartUpdate.asmx";
        private static string UpdateConfig = Application.StartupPath + "\\UpdateConfig.xml";
        /// <summary>
        /// Name of the server-side update list; it is passed to both the file-list call and each
        /// file download call.
        /// </summary>
        private const string REMOTEUPDATECONFIGFILE = "RenteMexNewClientUpdate.xml";
        private static readonly string ResURL = RalsaRio.Interfaces.GlobalConstants.ResURL + "AppRes"; //在线资源地址

        #endregion

        #region 自动更新

        /// <summary>
        /// Blocks module loading until the update step is finished. It is set when nothing needs
        /// updating, when the check fails, after a successful install, or on skip; once set it
        /// stays set.
        /// </summary>
        private System.Threading.ManualResetEvent holdUpdateAssemblies = new System.Threading.ManualResetEvent(false);
        private Thread thUpdater;
        private bool isUpdated = false;
        private Updater updater;

        /// <summary>
        /// Download or install progress counters shared by the worker threads and the progress
        /// setters; they are the numerator and denominator of both progress bars.
        /// </summary>
        private int totalupdate = 0;
        private int currupdated = 0;
        /// <summary>
        /// Files still to download, as server entries of {relative name, timestamp text, force
        /// flag}; downloads remove entries, so after a failure only the failed files remain.
        /// </summary>
        private ArrayList updateFileList = null;

        /// <summary>
        /// Parent of the startup folder, e.g. a startup path of C:\App\bin gives C:\App; every
        /// update is installed relative to it.
        /// </summary>
        private string BASEPATH = Application.StartupPath.Substring(0,Application.StartupPath.LastIndexOf(Path.DirectorySeparatorChar));
        /// <summary>
        /// Staging folder beside the program folder, e.g. C:\App\UpdateTemp; downloads go here
        /// first, and any file left here triggers a restart.
        /// </summary>
        private string UPDATETEMP = Application.StartupPath.Substring(0, Application.StartupPath.LastIndexOf(Path.DirectorySeparatorChar)) + "\\UpdateTemp";

        #endregion

        #region 启动设置

        private object loadService = null;
        private object networkService = null;
        private IContainer components;

        /// <summary>
        /// Load服务
        /// </summary>
        private object LoadService
        {
            // Created once on first use from the LoadModule assembly and cached; it is only
            // reached through reflection, so the method name used in DoLoading must match that
            // service.
            get
            {
                if (this.loadService == null)
                    this.loadService = AppDomain.CurrentDomain.CreateInstanceAndUnwrap("LoadModule", "LoadModule.LoadService");
                return this.loadService;
            }
        }

        /// <summary>
        /// 网络配置服务
        /// </summary>
        private object NetworkService
        {
            // Created lazily and cached like LoadService; the constructor uses it only to fetch
            // the web proxy.
            get
            {
                if (this.networkService == null)
                    this.networkService = AppDomain.CurrentDomain.CreateInstanceAndUnwrap("RalsaRio.NetworkConfig", "RalsaRio.NetworkConfig.NetworkConfigService");

                return this.networkService;
            }
        }

        #endregion

        #region 界面

        /// <summary>
        /// 启动画面的提示信息
        /// </summary>
        public string Msg
        {
            get
            {
                return lblMsg.Text;
            }
            // Invoke is synchronous, so the calling worker thread waits until the label is updated
            // on the UI thread.
            set
            {
                //界面UI组件访问委托
                DelUserInterfaceThread setUserInterface = delegate
                                                              {
                                                                  lblMsg.Text = value; //设置Label
                                                              };
                //通过封送处理器 主线程访问句柄
                this.Invoke(setUserInterface);
                //处理挂起的Windows消息
                Application.DoEvents();
            }
        }

        public string UpdateMsg
        {
            set
            {
                //界面UI组件访问委托
                DelUserInterfaceThread setUserInterface = delegate
                {
                    lblUpdateMsg.Text = value; //设置Label
                    // Percentage of downloaded files, e.g. 3 of 8 gives 37.5, which
                    // Convert.ToInt32 rounds to 38.
                    pbUpdate.Value = System.Convert.ToInt32(((currupdated + 0.0) / totalupdate) * 100);
                };
                //通过封送处理器 主线程访问句柄
                this.Invoke(setUserInterface);
                //处理挂起的Windows消息
                Application.DoEvents();
            }
        }

        public string InstallMsg
        {
            set
            {
                //界面UI组件访问委托
                DelUserInterfaceThread setUserInterface = delegate
                {
                    lblInstallMsg.Text = value; //设置Label
                    // Math.Min keeps the value at 100 or below, because MoveFolder counts every
                    // file it finds in the temp folder and that count can exceed totalupdate.
                    pbInstall.Value = Math.Min(100, System.Convert.ToInt32(((currupdated + 0.0) / totalupdate) * 100));
                };
                //通过封送处理器 主线程访问句柄
                this.Invoke(setUserInterface);
                //处理挂起的Windows消息
                Application.DoEvents();
            }
        }

        private Label lblMsg;
        #endregion

        #region 程序启动

        public frmWait()
        {
            // The proxy is fetched before any update request is made, and the two config elements
            // override the default addresses only when they are present and not empty.
            InitializeComponent();
            proxy = (IWebProxy)this.NetworkService.GetType().GetMethod("LoadWebProxy").Invoke(this.NetworkService,
                                                                                               new object[] { });
            string url1 = ReadXMLValue(UpdateConfig, "url1");
            string url2 = ReadXMLValue(UpdateConfig, "url2");
            if (!string.IsNullOrEmpty(url1))
            {
                AUTOUPDATEURLPri = ReadXMLValue(UpdateConfig, "url1");
            }
            if (!string.IsNullOrEmpty(url2))
            {
                AUTOUPDATEURL = ReadXMLValue(UpdateConfig, "url2");
            }
        }

        #endregion

        #region 窗体事件

        private ProgressBar pbUpdate;

        private void frmWait_Load(object sender, System.EventArgs e)
        {
            // Collapses the window to the message strip; CheckForUpdates enlarges it only when
            // updates are found.
            this.Height = 100 + SystemInformation.CaptionHeight;
            ThreadCheckForUpdates();
            // Loading runs on its own foreground STA thread so that the wait below does not block
            // the UI thread.
            Thread thLoadAssemblies = new Thread(new ThreadStart(DoLoading));
            //设置为单线程单元
            thLoadAssemblies.SetApartmentState(ApartmentState.STA);
            //启动线程
            thLoadAssemblies.Start();
        }

        private void DoLoading()
        {
            //设置提示信息
            this.Msg = "正在检查更新，请稍候......";
            // Blocks here until the update step releases the event; see holdUpdateAssemblies for
            // the cases that set it.
            holdUpdateAssemblies.WaitOne();
            // Runs after every update outcome, so staged files left by a failed move, or by an
            // earlier run, lead to a restart rather than loading over old files.
            CheckRestart();

            this.Msg = "正在加载模块，请稍候......";
            DelSetLoadAssemblyName setLoad = new DelSetLoadAssemblyName(OnSetLoadAssemblyName);
            // The load service receives the callback and reports progress through
            // OnSetLoadAssemblyName.
            this.LoadService.GetType().GetMethod("LoadAssemblies").Invoke(this.LoadService, new object[] { setLoad });
        }

        private void CheckRestart()
        {
            // AllDirectories counts files in subfolders as well, while empty subfolders left after
            // a move do not count. When any file is found, AppStart.exe in BASEPATH is started
            // with the argument r and this process exits.
            if (Directory.Exists(this.UPDATETEMP))
            {
                string[] filelist = Directory.GetFiles(this.UPDATETEMP, "*.*", SearchOption.AllDirectories);
                if (filelist.Length > 0)
                {
                    System.Diagnostics.Process app = new System.Diagnostics.Process();
                    app.StartInfo.FileName = BASEPATH + "\\AppStart.exe";
                    app.StartInfo.Arguments = "r";
                    app.Start();

                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// 加载信息处理
        /// </summary>
        /// <param name="loadInfo"></param>
        private void OnSetLoadAssemblyName(string loadInfo)
        {
            // The sentinel text hides the splash window; every other report is shown in the
            // message label.
            if (loadInfo == "FinishedLoading")
            {
                //界面UI组件访问委托
                DelUserInterfaceThread setUserInterface = delegate
                {
                    this.Visible = false; //使窗体不可见
                };
                //通过封送处理器 主线程访问句柄
                this.Invoke(setUserInterface);
                //处理挂起的Windows消息
                Application.DoEvents();
            }
            else
            {
                //界面UI组件访问委托
                DelUserInterfaceThread setUserInterface = delegate
                {
                    lblMsg.Text = loadInfo; //设置Label
                };
                //通过封送处理器 主线程访问句柄
                this.Invoke(setUserInterface);
                //处理挂起的Windows消息
                Application.DoEvents();
            }
        }

        #endregion

        #region 更新程序

        //得到文件的最后修改时间
        private static DateTime LastModFromDisk(string filePath)
        {
            // Local modification time, compared against the server timestamp of each entry.
            FileInfo fi = new FileInfo(filePath);
            return fi.LastWriteTime;

        }

        //判断路径是否位于指定文件夹内
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                // Both paths are made absolute and the root gets exactly one trailing separator,
                // so C:\App matches C:\App\x.dll but not C:\AppOld\x.dll, and a name such as
                // ..\x.dll resolves outside and fails. Paths that cannot be resolved count as
                // outside.
                string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        //使用进度自动跟新程序
        private void ThreadCheckForUpdates()
        {
            // Background thread, so it does not keep the process alive on its own.
            this.thUpdater = new System.Threading.Thread(new ThreadStart(CheckForUpdates));
            this.thUpdater.IsBackground = true;
            this.thUpdater.Start();
        }

        private void ThreadInstallUpdates()
        {
            // Installation runs off the UI thread because the progress setters block in Invoke and
            // the file moves take time.
            Thread thInstaller = new Thread(new ThreadStart(InstallUpdates));
            //设置为单线程单元
            thInstaller.SetApartmentState(ApartmentState.STA);
            //启动线程
            thInstaller.Start();
        }

        /// <summary>
        /// 自动更新执行
        /// </summary>
        private void CheckForUpdates()
        {
            if (InitWebService())
            {
                try
                {
                    // Each entry is an object array of relative file name, timestamp text in
                    // yyyy-MM-dd HH:mm:ss form, and force flag.
                    object[] files = this.updater.GetUpdateFileList(REMOTEUPDATECONFIGFILE);

                    ArrayList arrUpdateList = new ArrayList();
                    foreach (object[] file in files)//更新低版本主程序和主程序变化的问题
                    {
                        string fileName = file[0].ToString();
                        string localFilePath = this.BASEPATH + "\\" + fileName;//本地文件

                        string serverFilePath = this.UPDATETEMP + "\\" + fileName;//临时文件

                        // Entries whose names resolve outside the program or staging folder are
                        // ignored.
                        if (!IsInsideFolder(this.BASEPATH, localFilePath) || !IsInsideFolder(this.UPDATETEMP, serverFilePath))
                        {
                            continue;
                        }

                        // A file missing both locally and in staging is always downloaded.
                        if (!File.Exists(localFilePath) && !File.Exists(serverFilePath))
                        {
                            arrUpdateList.Add(file);
                        }
                        else if (File.Exists(serverFilePath))
                        {
                            // A staged copy exists: it is kept when its write time is within 60
                            // seconds of the server stamp, e.g. 30 seconds off keeps it and 90
                            // seconds off deletes and re-fetches it.
                            TimeSpan timeSpan = LastModFromDisk(serverFilePath) -
                                                GetDateTime(file[1].ToString());

                            if (Math.Abs(timeSpan.TotalSeconds) >= 60)
                            {
                                if (File.Exists(serverFilePath))
                                {
                                    File.Delete(serverFilePath);
                                }
                                arrUpdateList.Add(file);
                            }
                        }
                        else if (!File.Exists(serverFilePath))
                        {
                            //本地文件与服务器文件日期不同且要求强制更新时确认更新
                            TimeSpan timeSpan = LastModFromDisk(localFilePath) -
                                                GetDateTime(file[1].ToString());

                            // Only the local copy exists: a time difference of 60 seconds or more
                            // in either direction leads to an update only when the entry's force
                            // flag parses as true.
                            if (Math.Abs(timeSpan.TotalSeconds) >= 60)
                            {
                                bool isForceUpdate = bool.Parse(file[2].ToString());
                                if (isForceUpdate)
                                {
                                    arrUpdateList.Add(file);
                                }
                            }
                        }
                    }

                    // When updates are needed the event is left unset, so loading waits until the
                    // user chooses install or skip.
                    if (arrUpdateList != null && arrUpdateList.Count != 0)
                    {
                        // If the log cannot be read, ReadURLString returns null and a default text
                        // is shown instead.
                        string updatelog = ReadURLString(ResURL + @"/updatelogs.txt");
                        if (string.IsNullOrEmpty(updatelog))
                        {
                            updatelog = "程序更新";
                        }
                        //界面UI组件访问委托
                        DelUserInterfaceThread setUserInterface = delegate
                                                                      {
                                                                          // Enlarges the window so the docked update panel,
                                                                          // 370 pixels high, is visible above the message
                                                                          // strip.
                                                                          this.Height = 380 + SystemInformation.CaptionHeight;
                                                                          this.panelUpdate.Visible = true;
                                                                          this.txtUpdate.Text = updatelog;
                                                                          this.Refresh();
                                                                      };
                        //通过封送处理器 主线程访问句柄
                        this.Invoke(setUserInterface);
                        //处理挂起的Windows消息
                        Application.DoEvents();

                        updateFileList = arrUpdateList;
                        totalupdate = arrUpdateList.Count;
                    }
                    else
                    {
                        holdUpdateAssemblies.Set();
                    }
                }
                catch
                {
                    // Any failure in the check releases loading rather than leaving it blocked.
                    holdUpdateAssemblies.Set();
                }
            }
            else
            {
                holdUpdateAssemblies.Set();
            }

        }

        private void InstallUpdates()
        {
            //下载需要更新的文件
            bool isUpdate = AutoUpdateFilesOneByOne(updateFileList);
            // Resets the counter so install progress, or a retry, starts again from zero.
            currupdated = 0;
            if (!isUpdate)
            {
                // Nothing is installed after a failed download: the files not fetched stay listed, and 立即更新 (or Alt+E) is offered again.
                totalupdate = updateFileList.Count;
                this.UpdateMsg = "下载进度：下载失败，请重新更新";
                this.Invoke((DelUserInterfaceThread)delegate { this.btnUpdate.Enabled = this.btnSkip.Enabled = this.txtUpdate.Enabled = true; });
                return;
            }
            //** 把Tempupdate下面的所有文件移动到BaseDirectory(本地当前文件夹)下面
            this.MoveFolder(this.UPDATETEMP + "\\", this.BASEPATH + "\\");
            holdUpdateAssemblies.Set();
            //界面UI组件访问委托
            DelUserInterfaceThread setUserInterface = delegate
            {
                this.Height = 100 + SystemInformation.CaptionHeight;
                this.panelUpdate.Visible = false;
            };
            //通过封送处理器 主线程访问句柄
            this.Invoke(setUserInterface);
            //处理挂起的Windows消息
            Application.DoEvents();
        }

        private void MoveFolder(string strFromPath, string strToPath)
        {
            try
            {
                //取文件夹名称
                string strFromPathFolderName = strFromPath.Substring(strFromPath.LastIndexOf("\\") + 1, strFromPath.Length - strFromPath.LastIndexOf("\\") - 1);
                //如果没有此文件夹,则创建
                if (!Directory.Exists(strToPath + "\\" + strFromPathFolderName))
                {
                    Directory.CreateDirectory(strToPath + "\\" + strFromPathFolderName);
                }
                //取文件名称
                string[] curfilenames = System.IO.Directory.GetFiles(strFromPath);
                //移动本文件夹文件
                for (int i = 0; i < curfilenames.Length; i++)
                {
                    string strCurFileName = Path.GetFileName(curfilenames[i]);//文件名
                    //将原来文件夹中的文件进行移动
                    try
                    {
                        try
                        {//清除文件中只读属性
                            // Clears the read-only flag on the installed copy so the delete below
                            // can succeed; the error when no copy exists yet is ignored.
                            File.SetAttributes(strToPath + "\\" + strFromPathFolderName + "\\" + strCurFileName, FileAttributes.Normal);
                        }
                        catch
                        {

                        }
                        // Counted before the move, so a file that fails to move still advances the
                        // progress.
                        currupdated++;
                        this.InstallMsg = "安装进度：正在安装 " + strFromPathFolderName + "\\" + strCurFileName + " (" + currupdated.ToString() + "/" + totalupdate.ToString() + ")";
                        // The old copy is deleted first because File.Move fails when the target
                        // exists; a failure here leaves the file in staging, which CheckRestart
                        // later detects.
                        File.Delete(strToPath + "\\" + strFromPathFolderName + "\\" + strCurFileName);
                        File.Move(curfilenames[i], strToPath + "\\" + strFromPathFolderName + "\\" + strCurFileName);
                    }
                    catch
                    {

                    }
                }
                //创建DirectoryInfo实例，用当前执行目录做为子目录
                DirectoryInfo di = new DirectoryInfo(strFromPath);
                //获取所有子目录
                DirectoryInfo[] subdir = di.GetDirectories();
                for (int t = 0; t < subdir.Length; t++)
                {
                    // Recurses into each subfolder with the current target folder as the parent,
                    // so the staged tree is mirrored under BASEPATH.
                    MoveFolder(strFromPath + "\\" + subdir[t].Name, strToPath + "\\" + strFromPathFolderName);
                }
            }
            catch { }
        }

        /// <summary>
        /// 将日期格式的字符串转化为日期类型
        /// </summary>
        /// <param name="strDateTime">yyyy-MM-dd HH:mm:ss格式的日期字符串</param>
        /// <returns>DateTime日期类型</returns>
        private DateTime GetDateTime(string strDateTime)
        {
            // Reads fixed character positions: year 0-3, month 5-6, day 8-9, hour 11-12, minute
            // 14-15, second 17-18; the separator characters are not checked, and shorter text
            // throws.
            return new DateTime(int.Parse(strDateTime.Substring(0, 4)), int.Parse(strDateTime.Substring(5, 2)),
                                int.Parse(strDateTime.Substring(8, 2)),
                                int.Parse(strDateTime.Substring(11, 2)), int.Parse(strDateTime.Substring(14, 2)),
                                int.Parse(strDateTime.Substring(17, 2)));
        }

        /// <summary>
        /// 升级文件(待升级文件集合)
        /// </summary>
        /// <param name="objWantedFileList">待升级文件集合</param>
        /// <returns></returns>
        private bool AutoUpdateFilesOneByOne(ArrayList objWantedFileList)
        {
            // The list passed in is updateFileList itself, so entries removed here are gone for
            // later retries too.
            bool isUpdate = true;

            //下载失败的文件记录
            string errorLogFile = Application.StartupPath + "\\Error.bin";

            // Count is reread on every pass because successful entries are removed inside the
            // loop.
            for (int k = 0; k < objWantedFileList.Count; k++)
            {
                //反馈当前正在升级的文件信息
                string remoteSaveFilePath = ((object[])objWantedFileList[k])[0].ToString();//远程文件

                string tempFolder = this.UPDATETEMP + "\\"; //先下载到本地的临时文件夹下面
                string tempFile = tempFolder + remoteSaveFilePath;

                //下载远程文件到本地临时文件

                if (!Directory.Exists(tempFolder))
                {
                    Directory.CreateDirectory(tempFolder);
                }

                try
                {
                    // Counted before the download so the label shows the file being fetched, e.g.
                    // 1/3 for the first file.
                    currupdated++;
                    this.UpdateMsg = "下载进度：正在下载 " + remoteSaveFilePath + " (" + currupdated.ToString() + "/" + totalupdate.ToString() + ")";
                    // Names that resolve outside the staging folder are treated as failed
                    // downloads.
                    if (!IsInsideFolder(this.UPDATETEMP, tempFile))
                    {
                        throw new IOException("Invalid update file path: " + remoteSaveFilePath);
                    }
                    //取得服务器文件
                    object[] fileInfo = updater.GetWantedFileByCfg(REMOTEUPDATECONFIGFILE, remoteSaveFilePath);
                    int intPos = remoteSaveFilePath.LastIndexOf('\\');
                    string dirPath = "";
                    // A name with a backslash needs its subfolder created in staging before the
                    // file can be written.
                    if (intPos != -1)
                    {
                        dirPath = remoteSaveFilePath.Substring(0, intPos);
                        if (!Directory.Exists(tempFolder + dirPath))
                        {
                            Directory.CreateDirectory(tempFolder + dirPath);
                        }
                    }

                    byte[] datum = (byte[])fileInfo[0];

                    int length = (int)fileInfo[2];//文件的实际大小
                    string lastWriteDateTime = fileInfo[1].ToString();

                    // The server-reported length sets the size of the output buffer.
                    byte[] decompressed = Unzip(datum, length);

                    FileStream fs = File.Open(tempFile, FileMode.Create, FileAccess.Write);
                    try
                    {
                        fs.Write(decompressed, 0, decompressed.Length);
                    }
                    finally
                    {
                        fs.Close();
                    }

                    // Stamps the staged file with the server time so the next check, which allows
                    // 60 seconds of difference, treats it as current.
                    DateTime dt = GetDateTime(lastWriteDateTime);
                    File.SetLastWriteTime(tempFile, dt);

                    //到此就复制了 文件并已经设置了时间属性了
                    //从List移除
                    objWantedFileList.RemoveAt(k);
                    k--;
                }
                catch (Exception)
                {
                    // A failed entry stays in the list and the loop continues with the next file.
                    isUpdate = false;
                }
                // Refreshes the progress bar after each file, whether it succeeded or failed.
                this.UpdateMsg = "下载进度：正在下载 " + remoteSaveFilePath + " (" + currupdated.ToString() + "/" + totalupdate.ToString() + ")";
            }

            //删除旧的错误文件
            if (File.Exists(errorLogFile))
            {
                File.Delete(errorLogFile);
            }

            //保存错误错误文件
            if (objWantedFileList.Count > 0)
            {
                // Writes the remaining entries with BinaryFormatter through the writer's
                // underlying stream.
                BinaryFormatter formatter = new BinaryFormatter();
                StreamWriter strW = new StreamWriter(errorLogFile);
                formatter.Serialize(strW.BaseStream, objWantedFileList);
                strW.Close();
            }

            return isUpdate;
        }

        /// <summary>
        /// 解压缩
        /// </summary>
        /// <param name="data"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private static byte[] Unzip(byte[] data, int length)
        {
            // Decompresses BZip2 data into a buffer of exactly the given length with a single Read
            // call.
            MemoryStream ms = new MemoryStream(data);
            BZip2InputStream strmUnzip = new BZip2InputStream(ms);
            byte[] block = new byte[length];
            strmUnzip.Read(block, 0, length);
            strmUnzip.Close();
            ms.Close();

            return block;
        }

        private bool InitWebService()
        {
            try
            {
                // Tries the primary address first; if its probe returns false or throws, it
                // switches to the fallback and probes once more. It returns false only when that
                // second probe, or creating the proxy, throws; the second probe's result is not
                // checked.
                this.updater = new Updater();
                updater.Url = AUTOUPDATEURLPri;
                updater.Proxy = proxy;
                bool isConnect = false;
                try
                {
                    isConnect = updater.CanConnectServer();
                }
                catch
                {

                }
                if (!isConnect)
                {
                    updater.Url = AUTOUPDATEURL;
                    updater.CanConnectServer();
                }
                return true;
            }
            catch { return false; }
        }
        #endregion

        #region 事件

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // Disables the choices so that a second click, or Alt+E, cannot start another install
            // or a skip while one is running.
            this.btnUpdate.Enabled = false;
            this.btnSkip.Enabled = false;
            this.txtUpdate.Enabled = false;
            ThreadInstallUpdates();
        }

        private void btnSkip_Click(object sender, EventArgs e)
        {
            // The default button is No, so pressing Enter keeps the update.
            if (MessageBox.Show("如果跳过更新，可能导致程序不能正常运行，是否跳过更新？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                return;
            }
            //界面UI组件访问委托
            DelUserInterfaceThread setUserInterface = delegate
                                                          {
                                                              this.Height = 100 + SystemInformation.CaptionHeight;
                                                              this.panelUpdate.Visible = false;
                                                          };
            //通过封送处理器 主线程访问句柄
            this.Invoke(setUserInterface);
            //处理挂起的Windows消息
            Application.DoEvents();
            // Releases the loading thread, which still runs CheckRestart, so files already staged
            // lead to a restart.
            holdUpdateAssemblies.Set();
        }
        #endregion

        private void frmWait_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Ends the whole process, including the foreground loading and installer threads, so
            // closing the splash window never leaves them running.
            Environment.Exit(0);
        }

        #region 读取地址数据

        /// <summary>
        /// 读取地址内容
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string ReadURLString(string url)
        {
            string output = null;
            WebResponse webResponse = null;
            StreamReader reader = null;
            try
            {
                // Returns the body decoded as GB2312, or null on any request or read failure; the
                // finally block closes the reader and response in either case.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Proxy = proxy;
                req.Method = "GET";
                webResponse = req.GetResponse();

                reader = new StreamReader(webResponse.GetResponseStream(), Encoding.GetEncoding("gb2312"));
                output = reader.ReadToEnd();
            }
            catch { }

            finally
            {
                if (reader != null) { reader.Close(); }
                if (webResponse != null) { webResponse.Close(); }
            }
            return output;
        }
        /// <summary>
        /// 读取配置文件的相关节点的特定值
        /// </summary>
        /// <param name="xmlPath"></param>
        /// <param name="elementName"></param>
        /// <returns></returns>
        private string ReadXMLValue(string xmlPath, string elementName)
        {
            // Returns null when the file is missing; a malformed file makes Load throw, and that
            // error reaches the constructor.
            if (!File.Exists(xmlPath))
            {
                return null;
            }

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(xmlPath);

            // The name is an XPath relative to the root element, so only a direct child with that
            // name matches.
            XmlNode node = xmldoc.DocumentElement.SelectSingleNode(elementName);

            if (node != null)
            {
                return node.InnerText;
            }

            return null;
        }
        #endregion

        #region 链接按钮

        private LinkLabel liHomeUrl;

        private void liHomeUrl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the link text through the shell, which hands it to the default handler.
            System.Diagnostics.Process.Start(this.liHomeUrl.Text);
        }

        private void frmWait_KeyDown(object sender, KeyEventArgs e)
        {
            // Once the update has started (its buttons are disabled), it is not skipped.
            if (e.KeyCode == Keys.E && e.Alt && this.btnSkip.Enabled)
            {
                btnSkip_Click(null, null);
            }
        }
        #endregion

        #region 窗体生成


        private TextBox txtUpdate;
        private Label lblUpdateLog;
        private Button btnUpdate;
        private Button btnSkip;
        private Panel panelUpdate;
        private Label lblUpdateMsg;
        private Panel panelMsg;
        private ProgressBar pbInstall;
        private Label lblInstallMsg;

        /// <summary>
        /// 清理所有正在使用的资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only on an explicit dispose; the base class releases
            // the rest.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The skip button is created hidden, so skipping is only reachable
        /// through Alt+E, which frmWait_KeyDown gets because KeyPreview is on. The update panel
        /// docks at the top and starts hidden, and the message panel fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWait));
            this.lblMsg = new System.Windows.Forms.Label();
            this.pbUpdate = new System.Windows.Forms.ProgressBar();
            this.txtUpdate = new System.Windows.Forms.TextBox();
            this.lblUpdateLog = new System.Windows.Forms.Label();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.btnSkip = new System.Windows.Forms.Button();
            this.panelUpdate = new System.Windows.Forms.Panel();
            this.liHomeUrl = new System.Windows.Forms.LinkLabel();
            this.pbInstall = new System.Windows.Forms.ProgressBar();
            this.lblInstallMsg = new System.Windows.Forms.Label();
            this.lblUpdateMsg = new System.Windows.Forms.Label();
            this.panelMsg = new System.Windows.Forms.Panel();
            this.panelUpdate.SuspendLayout();
            this.panelMsg.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblMsg
            // 
            this.lblMsg.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblMsg.AutoSize = true;
            this.lblMsg.BackColor = System.Drawing.Color.Transparent;
            this.lblMsg.Location = new System.Drawing.Point(62, 42);
            this.lblMsg.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new System.Drawing.Size(0, 12);
            this.lblMsg.TabIndex = 0;
            // 
            // pbUpdate
            // 
            this.pbUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pbUpdate.Location = new System.Drawing.Point(20, 268);
            this.pbUpdate.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pbUpdate.Name = "pbUpdate";
            this.pbUpdate.Size = new System.Drawing.Size(359, 29);
            this.pbUpdate.TabIndex = 2;
            // 
            // txtUpdate
            // 
            this.txtUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtUpdate.BackColor = System.Drawing.Color.White;
            this.txtUpdate.Location = new System.Drawing.Point(20, 27);
            this.txtUpdate.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.txtUpdate.Multiline = true;
            this.txtUpdate.Name = "txtUpdate";
            this.txtUpdate.ReadOnly = true;
            this.txtUpdate.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtUpdate.Size = new System.Drawing.Size(359, 185);
            this.txtUpdate.TabIndex = 5;
            this.txtUpdate.Text = "程序更新";
            // 
            // lblUpdateLog
            // 
            this.lblUpdateLog.AutoSize = true;
            this.lblUpdateLog.BackColor = System.Drawing.Color.Transparent;
            this.lblUpdateLog.Location = new System.Drawing.Point(17, 11);
            this.lblUpdateLog.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblUpdateLog.Name = "lblUpdateLog";
            this.lblUpdateLog.Size = new System.Drawing.Size(65, 12);
            this.lblUpdateLog.TabIndex = 3;
            this.lblUpdateLog.Text = "更新日志：";
            // 
            // btnUpdate
            // 
            this.btnUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUpdate.Location = new System.Drawing.Point(142, 221);
            this.btnUpdate.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(116, 24);
            this.btnUpdate.TabIndex = 0;
            this.btnUpdate.Text = "立即更新";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // btnSkip
            // 
            this.btnSkip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSkip.Location = new System.Drawing.Point(133, 220);
            this.btnSkip.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnSkip.Name = "btnSkip";
            this.btnSkip.Size = new System.Drawing.Size(146, 24);
            this.btnSkip.TabIndex = 1;
            this.btnSkip.Text = "跳过，暂不更新";
            this.btnSkip.UseVisualStyleBackColor = true;
            this.btnSkip.Visible = false;
            this.btnSkip.Click += new System.EventHandler(this.btnSkip_Click);
            // 
            // panelUpdate
            // 
            this.panelUpdate.BackColor = System.Drawing.SystemColors.Control;
            this.panelUpdate.Controls.Add(this.btnUpdate);
            this.panelUpdate.Controls.Add(this.liHomeUrl);
            this.panelUpdate.Controls.Add(this.pbUpdate);
            this.panelUpdate.Controls.Add(this.pbInstall);
            this.panelUpdate.Controls.Add(this.lblInstallMsg);
            this.panelUpdate.Controls.Add(this.lblUpdateLog);
            this.panelUpdate.Controls.Add(this.btnSkip);
            this.panelUpdate.Controls.Add(this.txtUpdate);
            this.panelUpdate.Controls.Add(this.lblUpdateMsg);
            this.panelUpdate.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelUpdate.Location = new System.Drawing.Point(0, 0);
            this.panelUpdate.Margin = new System.Windows.Forms.Padding(0);
            this.panelUpdate.Name = "panelUpdate";
            this.panelUpdate.Size = new System.Drawing.Size(400, 370);
            this.panelUpdate.TabIndex = 6;
            this.panelUpdate.Visible = false;
            // 
            // liHomeUrl
            // 
            this.liHomeUrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.liHomeUrl.AutoSize = true;
            this.liHomeUrl.Location = new System.Drawing.Point(278, 9);
            this.liHomeUrl.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.liHomeUrl.Name = "liHomeUrl";
            this.liHomeUrl.Size = new System.Drawing.Size(101, 12);
            this.liHomeUrl.TabIndex = 7;
            this.liHomeUrl.TabStop = true;
            this.liHomeUrl.Text = "www.vendor.example";
            this.liHomeUrl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.liHomeUrl_LinkClicked);
            // 
            // pbInstall
            // 
            this.pbInstall.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pbInstall.Location = new System.Drawing.Point(20, 324);
            this.pbInstall.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pbInstall.Name = "pbInstall";
            this.pbInstall.Size = new System.Drawing.Size(360, 29);
            this.pbInstall.TabIndex = 4;
            // 
            // lblInstallMsg
            // 
            this.lblInstallMsg.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblInstallMsg.AutoSize = true;
            this.lblInstallMsg.BackColor = System.Drawing.Color.Transparent;
            this.lblInstallMsg.Location = new System.Drawing.Point(17, 305);
            this.lblInstallMsg.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblInstallMsg.Name = "lblInstallMsg";
            this.lblInstallMsg.Size = new System.Drawing.Size(65, 12);
            this.lblInstallMsg.TabIndex = 6;
            this.lblInstallMsg.Text = "安装进度：";
            // 
            // lblUpdateMsg
            // 
            this.lblUpdateMsg.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUpdateMsg.AutoSize = true;
            this.lblUpdateMsg.BackColor = System.Drawing.Color.Transparent;
            this.lblUpdateMsg.Location = new System.Drawing.Point(17, 249);
            this.lblUpdateMsg.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblUpdateMsg.Name = "lblUpdateMsg";
            this.lblUpdateMsg.Size = new System.Drawing.Size(65, 12);
            this.lblUpdateMsg.TabIndex = 0;
            this.lblUpdateMsg.Text = "下载进度：";
            // 
            // panelMsg
            // 
            this.panelMsg.BackColor = System.Drawing.SystemColors.Control;
            this.panelMsg.Controls.Add(this.lblMsg);
            this.panelMsg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMsg.Location = new System.Drawing.Point(0, 370);
            this.panelMsg.Margin = new System.Windows.Forms.Padding(0);
            this.panelMsg.Name = "panelMsg";
            this.panelMsg.Size = new System.Drawing.Size(400, 102);
            this.panelMsg.TabIndex = 7;
            // 
            // frmWait
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(400, 472);
            this.Controls.Add(this.panelMsg);
            this.Controls.Add(this.panelUpdate);
            this.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmWait";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Office资源宝库-SoEasy办公效率平台 - 更新";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmWait_FormClosing);
            this.Load += new System.EventHandler(this.frmWait_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmWait_KeyDown);
            this.panelUpdate.ResumeLayout(false);
            this.panelUpdate.PerformLayout();
            this.panelMsg.ResumeLayout(false);
            this.panelMsg.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
