namespace RalsaRio.WebServer
{
    using HttpServer;
    using HttpServer.Mvc;
    using HttpServer.Mvc.Views;
    using HttpServer.Resources;
    using HttpServer.Routing;
    using RalsaRio.Interfaces;
    using RalsaRio.Interfaces.Services;
    using RalsaRio.WebServer;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Threading;

    public class Start : IWorkItem, IWebServerService
    {
        private static HttpServer.HttpListener httpListener;
        private Thread threadServer;

        public static void startServer()
        {
            #region
            MvcServer server = new MvcServer();
            server.ErrorPageRequested += new EventHandler<ErrorPageEventArgs>(Start.server_ErrorPageRequested);
            ResourceProvider source = new ResourceProvider();
            server.ViewEngines.Add(new TinyViewEngine(source));
            server.Add(new SimpleRouter("/", "/"));
            if (GlobalStates.WebServerPort == 0)
            {
                GlobalStates.WebServerPort = GetFreePort();
            }
            httpListener = HttpServer.HttpListener.Create(IPAddress.Any, GlobalStates.WebServerPort);
            server.Add(httpListener);
            Assembly assembly = null;
            try
            {
                assembly = Assembly.Load("RalsaRio.Res");
                ResourceFileModule module = new ResourceFileModule();
                module.AddResources("/res", assembly, "RalsaRio.Res");
                server.Add(module);
            }
            catch
            {
            }
            try
            {
                assembly = Assembly.Load("RalsaRio.Editor");
                ResourceFileModule module2 = new ResourceFileModule();
                module2.AddResources("/editor", assembly, "RalsaRio.Editor");
                server.Add(module2);
            }
            catch
            {
            }
            try
            {
                FileModule module3 = new FileModule();
                module3.Resources.Add(new FileResources("/", GlobalConstants.MiscPath));
                server.Add(new AttModule());
                server.Add(module3);
            }
            catch
            {
            }
            BootStrapper bootStrapper = new BootStrapper(server);
            EmbeddedResourceLoader loader = null;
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
            while (true)
            {
                try
                {
                    server.Start(0x50);
                }
                catch
                {
                    server.Remove(httpListener);
                    GlobalStates.WebServerPort += new Random().Next(100, 0x2710);
                    if (GlobalStates.WebServerPort > 0xffff)
                    {
                        GlobalStates.WebServerPort = GetFreePort();
                    }
                    httpListener = HttpServer.HttpListener.Create(IPAddress.Any, GlobalStates.WebServerPort);
                    server.Add(httpListener);
                    continue;
                }
                break;
            }
            Thread.Sleep(0x3e8);
            GlobalServices.EventService.PublishEvent("holdInitWebServer", new object[0]);
            #endregion
        }

        private static void server_ErrorPageRequested(object sender, ErrorPageEventArgs e)
        {
            string str = "<html>\r\n    <head>\r\n        <meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\r\n        <title>{1}</title>\r\n    </head>\r\n    <body>\r\n        <h1>{0} - {1}</h1>\r\n        <pre>{2}</pre>\r\n        <p>内部错误！（如果重复出现，请重新启动程序）</p>\r\n        <p><a href=\"{3}\">返回上一页</a>  <a href=\"/user/index\" target=\"home\">返回\"我的账号\"</a></p>\r\n    </body>\r\n</html>";
            string s = string.Format(str, (int)e.Response.Status, WebUtility.HtmlEncode(e.Response.Reason), WebUtility.HtmlEncode(Convert.ToString(e.Exception)), WebUtility.HtmlEncode(e.Request.Uri.PathAndQuery));
            byte[] bytes = e.Response.Encoding.GetBytes(s);
            e.Response.Body.Write(bytes, 0, bytes.Length);
            e.IsHandled = true;
        }

        public void ConstructWorkItem()
        {
            GlobalServices.WebServerService = this;
            this.threadServer = new Thread(new ThreadStart(Start.startServer));
            this.threadServer.IsBackground = true;
            this.threadServer.Start();
        }

        public void DestroyWorkItem()
        {
        }

        private static int GetFreePort()
        {
            for (int i = 0x68e; i < 0x6a2; i++)
            {
                if (!IsUsedIPEndPoint(i))
                {
                    return i;
                }
            }
            return 0xea60;
        }

        public static IList<IPEndPoint> GetUsedIPEndPoint()
        {
            IPGlobalProperties iPGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] activeTcpListeners = iPGlobalProperties.GetActiveTcpListeners();
            IPEndPoint[] activeUdpListeners = iPGlobalProperties.GetActiveUdpListeners();
            TcpConnectionInformation[] activeTcpConnections = iPGlobalProperties.GetActiveTcpConnections();
            IList<IPEndPoint> list = new List<IPEndPoint>();
            foreach (IPEndPoint point in activeTcpListeners)
            {
                list.Add(point);
            }
            foreach (IPEndPoint point2 in activeUdpListeners)
            {
                list.Add(point2);
            }
            foreach (TcpConnectionInformation information in activeTcpConnections)
            {
                list.Add(information.LocalEndPoint);
            }
            return list;
        }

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
                if (httpListener != null)
                {
                    httpListener.Stop();
                    httpListener = null;
                }
                this.threadServer.Abort();
                this.threadServer = null;
                GC.Collect();
                this.threadServer = new Thread(new ThreadStart(Start.startServer));
                this.threadServer.IsBackground = true;
                this.threadServer.Start();
            }
        }
    }
}
