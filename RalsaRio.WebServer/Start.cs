/*
 * Hosts the program's local web server on a background thread. StartServer builds an MvcServer
 * with a view engine, a router, resource and file modules, and the views and controllers of each
 * module assembly that loads. It then starts the server on GlobalStates.WebServerPort, moving to
 * another port whenever starting fails, and finally publishes "holdInitWebServer".
 * ConstructWorkItem registers this instance as GlobalServices.WebServerService and launches that
 * thread. RestartWebServer stops the shared listener, aborts the thread and launches a new one,
 * which rebuilds the whole server.
 */
namespace RalsaRio.WebServer
{
    using HttpServer;
    using HttpServer.Mvc;
    using HttpServer.Mvc.Views;
    using HttpServer.Resources;
    using HttpServer.Routing;
    using RalsaRio.Interfaces;
    using RalsaRio.Interfaces.Services;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Threading;

    public class Start : IWorkItem, IWebServerService
    {
        /// <summary>
        /// Static, so every instance shares it. StartServer replaces it each time the port changes,
        /// and RestartWebServer stops it and sets it to null.
        /// </summary>
        private static HttpServer.HttpListener httpListener;
        /// <summary>
        /// Null until ConstructWorkItem runs; while it is null, RestartWebServer does nothing.
        /// </summary>
        private Thread threadServer;

        public static void StartServer()
        {
            #region
            MvcServer server = new MvcServer();
            server.ErrorPageRequested += new EventHandler<ErrorPageEventArgs>(Start.server_ErrorPageRequested);
            ResourceProvider source = new ResourceProvider();
            // The view engine reads views through source, which is still empty here; the
            // embedded-resource loaders for each module assembly are added to it further down.
            server.ViewEngines.Add(new TinyViewEngine(source));
            server.Add(new SimpleRouter("/", "/"));
            // Zero means no port has been chosen yet; a nonzero port that is already set is tried
            // as it stands.
            if (GlobalStates.WebServerPort == 0)
            {
                GlobalStates.WebServerPort = GetFreePort();
            }
            // Create turns IPAddress.Any into the "*" host of the listener prefix, so requests to
            // any host name on this port are accepted.
            httpListener = HttpServer.HttpListener.Create(IPAddress.Any, GlobalStates.WebServerPort);
            server.Add(httpListener);
            Assembly assembly = null;
            // Each assembly load has an empty catch: if an assembly is missing or fails to load,
            // its routes are left out and startup goes on without them.
            try
            {
                assembly = Assembly.Load("RalsaRio.Res");
                ResourceFileModule resModule = new ResourceFileModule();
                resModule.AddResources("/res", assembly, "RalsaRio.Res");
                server.Add(resModule);
            }
            catch
            {
            }
            try
            {
                assembly = Assembly.Load("RalsaRio.Editor");
                ResourceFileModule editorModule = new ResourceFileModule();
                editorModule.AddResources("/editor", assembly, "RalsaRio.Editor");
                server.Add(editorModule);
            }
            catch
            {
            }
            try
            {
                FileModule fileModule = new FileModule();
                // Files under GlobalConstants.MiscPath are served from the root path. AttModule is
                // added to the server before this file module.
                fileModule.Resources.Add(new FileResources("/", GlobalConstants.MiscPath));
                server.Add(new AttModule());
                server.Add(fileModule);
            }
            catch
            {
            }
            BootStrapper bootStrapper = new BootStrapper(server);
            EmbeddedResourceLoader loader = null;
            // The same four steps repeat for each module assembly, reusing assembly and loader. If
            // a later step throws, the earlier ones stay in effect: when LoadControllers fails,
            // the loader and views are already registered.
            try
            {
                assembly = Assembly.Load("RalsaRio.Case");
                loader = new EmbeddedResourceLoader("/", assembly, "RalsaRio.Case.Views");
                source.Add(loader);
                bootStrapper.LoadEmbeddedViews(assembly);
                bootStrapper.LoadControllers(assembly);
            }
            catch
            {
            }
            try
            {
                assembly = Assembly.Load("RalsaRio.User");
                loader = new EmbeddedResourceLoader("/", assembly, "RalsaRio.User.Views");
                source.Add(loader);
                bootStrapper.LoadEmbeddedViews(assembly);
                bootStrapper.LoadControllers(assembly);
            }
            catch
            {
            }
            try
            {
                assembly = Assembly.Load("RalsaRio.Help");
                loader = new EmbeddedResourceLoader("/", assembly, "RalsaRio.Help.Views");
                source.Add(loader);
                bootStrapper.LoadEmbeddedViews(assembly);
                bootStrapper.LoadControllers(assembly);
            }
            catch
            {
            }
            try
            {
                assembly = Assembly.Load("RalsaRio.Quiz");
                loader = new EmbeddedResourceLoader("/", assembly, "RalsaRio.Quiz.Views");
                source.Add(loader);
                bootStrapper.LoadEmbeddedViews(assembly);
                bootStrapper.LoadControllers(assembly);
            }
            catch
            {
            }
            try
            {
                assembly = Assembly.Load("RalsaRio.Material");
                loader = new EmbeddedResourceLoader("/", assembly, "RalsaRio.Material.Views");
                source.Add(loader);
                bootStrapper.LoadEmbeddedViews(assembly);
                bootStrapper.LoadControllers(assembly);
            }
            catch
            {
            }
            try
            {
                assembly = Assembly.Load("RalsaRio.Pattern");
                loader = new EmbeddedResourceLoader("/", assembly, "RalsaRio.Pattern.Views");
                source.Add(loader);
                bootStrapper.LoadEmbeddedViews(assembly);
                bootStrapper.LoadControllers(assembly);
            }
            catch
            {
            }
            try
            {
                assembly = Assembly.Load("RalsaRio.Toolbox");
                loader = new EmbeddedResourceLoader("/", assembly, "RalsaRio.Toolbox.Views");
                source.Add(loader);
                bootStrapper.LoadEmbeddedViews(assembly);
                bootStrapper.LoadControllers(assembly);
            }
            catch
            {
            }
            try
            {
                assembly = Assembly.Load("RalsaRio.Custom");
                loader = new EmbeddedResourceLoader("/", assembly, "RalsaRio.Custom.Views");
                source.Add(loader);
                bootStrapper.LoadEmbeddedViews(assembly);
                bootStrapper.LoadControllers(assembly);
            }
            catch
            {
            }
            try
            {
                assembly = Assembly.Load("RalsaRio.Share");
                loader = new EmbeddedResourceLoader("/", assembly, "RalsaRio.Share.Views");
                source.Add(loader);
                bootStrapper.LoadEmbeddedViews(assembly);
                bootStrapper.LoadControllers(assembly);
            }
            catch
            {
            }
            try
            {
                assembly = Assembly.Load("RalsaRio.Course");
                loader = new EmbeddedResourceLoader("/", assembly, "RalsaRio.Course.Views");
                source.Add(loader);
                bootStrapper.LoadEmbeddedViews(assembly);
                bootStrapper.LoadControllers(assembly);
            }
            catch
            {
            }
            // The loop repeats until a start succeeds. On each failure, the listener is swapped
            // for one on a new port.
            while (true)
            {
                try
                {
                    server.Start(80);
                }
                catch
                {
                    server.Remove(httpListener);
                    // Random.Next(100, 10000) adds between 100 and 9999. For example, 1678 plus
                    // 2500 gives 4178 as the next port. Past 65535, the port falls back to
                    // GetFreePort.
                    GlobalStates.WebServerPort += new Random().Next(100, 10000);
                    if (GlobalStates.WebServerPort > IPEndPoint.MaxPort)
                    {
                        GlobalStates.WebServerPort = GetFreePort();
                    }
                    httpListener = HttpServer.HttpListener.Create(IPAddress.Any, GlobalStates.WebServerPort);
                    server.Add(httpListener);
                    continue;
                }
                break;
            }
            // The server waits a second after a successful start, then publishes the event with an
            // empty argument array.
            Thread.Sleep(1000);
            GlobalServices.EventService.PublishEvent("holdInitWebServer", new object[0]);
            #endregion
        }

        private static void server_ErrorPageRequested(object sender, ErrorPageEventArgs e)
        {
            // {0} is the numeric status, {1} the reason, {2} the exception text and {3} the
            // failing request's path and query, which becomes the first link's href.
            string template = "<html>\r\n    <head>\r\n        <meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\r\n        <title>{1}</title>\r\n    </head>\r\n    <body>\r\n        <h1>{0} - {1}</h1>\r\n        <pre>{2}</pre>\r\n        <p>内部错误！（如果重复出现，请重新启动程序）</p>\r\n        <p><a href=\"{3}\">返回上一页</a>  <a href=\"/user/index\" target=\"home\">返回\"我的账号\"</a></p>\r\n    </body>\r\n</html>";
            // The reason, exception and path are HTML-encoded, so their text cannot break the
            // page's markup.
            string html = string.Format(template, (int)e.Response.Status, WebUtility.HtmlEncode(e.Response.Reason), WebUtility.HtmlEncode(Convert.ToString(e.Exception)), WebUtility.HtmlEncode(e.Request.Uri.PathAndQuery));
            byte[] bytes = e.Response.Encoding.GetBytes(html);
            e.Response.Body.Write(bytes, 0, bytes.Length);
            // Set only after the page is written to the buffered response body.
            e.IsHandled = true;
        }

        public void ConstructWorkItem()
        {
            // The instance is registered before the thread starts, so other code can reach
            // RestartWebServer while the server is still starting.
            GlobalServices.WebServerService = this;
            this.threadServer = new Thread(new ThreadStart(Start.StartServer));
            this.threadServer.IsBackground = true;
            this.threadServer.Start();
        }

        /// <summary>
        /// Nothing is torn down: the listener keeps running, and the background thread ends with
        /// the process.
        /// </summary>
        public void DestroyWorkItem()
        {
        }

        /// <summary>
        /// Scans ports 1678 to 1697 and returns the first one not in use. If 1678 and 1679 are
        /// taken, it returns 1680. If all twenty are taken, it returns 60000 without checking it.
        /// </summary>
        private static int GetFreePort()
        {
            for (int i = 1678; i < 1698; i++)
            {
                if (!IsUsedIPEndPoint(i))
                {
                    return i;
                }
            }
            return 60000;
        }

        /// <summary>
        /// A snapshot of the local endpoints of active TCP listeners, UDP listeners and TCP
        /// connections; duplicates are kept. A port found free here can still be taken before the
        /// listener starts, which the retry loop in StartServer handles.
        /// </summary>
        public static IList<IPEndPoint> GetUsedIPEndPoint()
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] activeTcpListeners = properties.GetActiveTcpListeners();
            IPEndPoint[] activeUdpListeners = properties.GetActiveUdpListeners();
            TcpConnectionInformation[] activeTcpConnections = properties.GetActiveTcpConnections();
            IList<IPEndPoint> endPoints = new List<IPEndPoint>();
            foreach (IPEndPoint point in activeTcpListeners)
            {
                endPoints.Add(point);
            }
            foreach (IPEndPoint point in activeUdpListeners)
            {
                endPoints.Add(point);
            }
            foreach (TcpConnectionInformation connection in activeTcpConnections)
            {
                endPoints.Add(connection.LocalEndPoint);
            }
            return endPoints;
        }

        /// <summary>
        /// Only the port number is compared, whatever the address or protocol, so a UDP listener on
        /// 1680 also marks 1680 as used. The full list is rebuilt on every call.
        /// </summary>
        public static bool IsUsedIPEndPoint(int port)
        {
            foreach (IPEndPoint point in GetUsedIPEndPoint())
            {
                if (point.Port == port)
                {
                    return true;
                }
            }
            return false;
        }

        public void RestartWebServer()
        {
            if (this.threadServer != null)
            {
                // The listener is stopped before the thread is aborted.
                if (httpListener != null)
                {
                    httpListener.Stop();
                    httpListener = null;
                }
                this.threadServer.Abort();
                this.threadServer = null;
                GC.Collect();
                // The new thread rebuilds everything. GlobalStates.WebServerPort keeps its last
                // value, so the restart tries the same port first and skips GetFreePort.
                this.threadServer = new Thread(new ThreadStart(Start.StartServer));
                this.threadServer.IsBackground = true;
                this.threadServer.Start();
            }
        }
    }
}
