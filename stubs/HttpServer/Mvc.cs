// Stand-in for the outside HttpServer library (not served by any registry), written from its callers
// in 019 (Start.cs) and the controllers of 001-018: only the members they use.
// This file: the server, controllers and their results, the view engine (README, "Views"), routing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using HttpServer.Modules;
using HttpServer.Mvc.ActionResults;
using HttpServer.Mvc.Controllers;
using HttpServer.Mvc.Views;
using HttpServer.Resources;
using HttpServer.Routing;

namespace HttpServer.Mvc
{
    /// <summary>
    /// Serves each request through the modules in the order added; one that none handles goes to
    /// /controller/action, the public action method of that name (any case); else 404.
    /// </summary>
    public class MvcServer
    {
        private readonly List<HttpListener> listeners = new List<HttpListener>();
        private readonly List<IModule> modules = new List<IModule>();
        private readonly List<SimpleRouter> routers = new List<SimpleRouter>();
        private readonly Dictionary<string, Controller> controllers = new Dictionary<string, Controller>(StringComparer.OrdinalIgnoreCase);

        public event EventHandler<ErrorPageEventArgs> ErrorPageRequested;

        public List<TinyViewEngine> ViewEngines { get; } = new List<TinyViewEngine>();

        public void Add(HttpListener listener)
        {
            listeners.Add(listener);
        }

        public void Remove(HttpListener listener)
        {
            listeners.Remove(listener);
        }

        public void Add(IModule module)
        {
            modules.Add(module);
        }

        public void Add(SimpleRouter router)
        {
            routers.Add(router);
        }

        internal void Add(Controller controller)
        {
            controllers[Name(controller)] = controller;
        }

        /// <summary>Throws when a listener's port is taken.</summary>
        public void Start(int backlog)
        {
            foreach (HttpListener listener in listeners)
            {
                listener.Start(Process);
            }
        }

        private static string Name(Controller controller)
        {
            return controller.GetType().Name.Replace("Controller", "");
        }

        private void Process(object state)
        {
            HttpContext context = new HttpContext((HttpListenerContext)state);
            try
            {
                try
                {
                    context.Read();
                    RequestContext request = new RequestContext(context);
                    if (modules.TrueForAll(m => m.Process(request) == ProcessingResult.Continue) && !Invoke(context))
                    {
                        Error(context, HttpStatusCode.NotFound, "Not Found", null);
                    }
                }
                catch (Exception e)
                {
                    Error(context, HttpStatusCode.InternalServerError, "Internal Server Error", e);
                }
                context.Send();
            }
            catch
            {
                // the client went away
            }
        }

        private void Error(HttpContext context, HttpStatusCode status, string reason, Exception exception)
        {
            context.Status = status;
            context.Reason = reason;
            context.Body.SetLength(0);
            ErrorPageEventArgs args = new ErrorPageEventArgs(context, exception);
            ErrorPageRequested?.Invoke(this, args);
            if (!args.IsHandled)
            {
                context.Write((int)status + " " + reason);
            }
        }

        private bool Invoke(HttpContext context)
        {
            string path = context.Uri.AbsolutePath;
            routers.ForEach(r => path = r.Route(path));
            string[] names = path.Trim('/').Split('/');
            Controller prototype;
            if (names.Length != 2 || !controllers.TryGetValue(names[0], out prototype))
            {
                return false;
            }
            MethodInfo action = Array.Find(prototype.GetType().GetMethods(), m => m.Name.Equals(names[1], StringComparison.OrdinalIgnoreCase)
                && m.GetParameters().Length == 0 && typeof(IActionResult).IsAssignableFrom(m.ReturnType));
            if (action == null)
            {
                return false;
            }
            Controller controller = (Controller)prototype.Clone();
            controller.Request = context;
            controller.Response = context;
            controller.Parameters = context.Parameters;
            controller.ViewData = new Dictionary<string, object>();
            controller.ActionName = action.Name;
            try
            {
                Execute(controller, (IActionResult)action.Invoke(controller, null), context);
            }
            catch (Exception e)
            {
                Exception error = e is TargetInvocationException ? e.InnerException : e;
                IActionResult result = controller.HandleException(error);
                if (result == null)
                {
                    ExceptionDispatchInfo.Capture(error).Throw();
                }
                Execute(controller, result, context);
            }
            return true;
        }

        private void Execute(Controller controller, IActionResult result, HttpContext context)
        {
            if (result is StringContent text)
            {
                context.Write(text.Body);
            }
            else if (result is RedirectResult redirect)
            {
                context.Redirect(redirect.Url);
            }
            else if (result is ViewResult view && context.Body.Length == 0) // an action that wrote the body itself gets no view
            {
                string path = "/" + Name(controller) + "/" + view.Name;
                string layout = ((LayoutAttribute)Attribute.GetCustomAttribute(controller.GetType(), typeof(LayoutAttribute)))?.Name;
                string html = null;
                foreach (TinyViewEngine engine in ViewEngines)
                {
                    html = html ?? engine.Render(path, layout, controller.ViewData);
                }
                if (html == null)
                {
                    throw new FileNotFoundException("No view " + path + ".html or layout " + layout);
                }
                context.Write(html);
            }
        }
    }

    /// <summary>Finds the controllers of a part; its views are read through the view engine's ResourceProvider.</summary>
    public class BootStrapper
    {
        private readonly MvcServer server;

        public BootStrapper(MvcServer server)
        {
            this.server = server;
        }

        /// <summary>Nothing to do here: views are read on each render from the loaders added to the ResourceProvider.</summary>
        public void LoadEmbeddedViews(Assembly assembly)
        {
        }

        public void LoadControllers(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(Controller)) && !type.IsAbstract)
                {
                    server.Add((Controller)Activator.CreateInstance(type, true));
                }
            }
        }
    }

    public interface IActionResult
    {
    }

    /// <summary>The result of Render: the view of this name, inside the controller's layout.</summary>
    public interface IViewData : IActionResult
    {
    }

    internal class ViewResult : IViewData
    {
        public string Name;
    }

    /// <summary>The layout that every view of the controller is rendered in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LayoutAttribute : Attribute
    {
        public LayoutAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace HttpServer.Mvc.Controllers
{
    /// <summary>Each request gets Clone() of the loaded controller, with its own Request, Response, Parameters and empty ViewData.</summary>
    public abstract class Controller : ICloneable
    {
        public IRequest Request { get; internal set; }
        public IResponse Response { get; internal set; }
        /// <summary>The query string and the form fields; uploaded files are in Request.Files.</summary>
        public IParameterCollection Parameters { get; internal set; }
        public Dictionary<string, object> ViewData { get; internal set; }
        internal string ActionName;

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>Gets an action's exception; null makes it an error page.</summary>
        protected virtual IActionResult OnException(Exception err)
        {
            return null;
        }

        internal IActionResult HandleException(Exception err)
        {
            return OnException(err);
        }

        protected IViewData Render()
        {
            return Render(ActionName);
        }

        protected IViewData Render(string name)
        {
            return new ViewResult { Name = name };
        }

        protected IActionResult Redirect(string url)
        {
            return new RedirectResult(url);
        }
    }
}

namespace HttpServer.Mvc.ActionResults
{
    /// <summary>Writes its text as the body, as it is.</summary>
    public class StringContent : IActionResult
    {
        public StringContent(string body)
        {
            Body = body;
        }

        public string Body { get; }
    }

    public class RedirectResult : IActionResult
    {
        public RedirectResult(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }
}

namespace HttpServer.Mvc.Views
{
    /// <summary>
    /// Fills a view, /controller/action.html, and then its layout, /layouts/Name.html: "{{key}}"
    /// becomes ViewData[key] as it is (an unknown key becomes empty), and "{{view}}" in the layout
    /// the filled view.
    /// </summary>
    public class TinyViewEngine
    {
        private readonly ResourceProvider source;

        public TinyViewEngine(ResourceProvider source)
        {
            this.source = source;
        }

        /// <summary>Null when the view or the layout is not found.</summary>
        internal string Render(string path, string layout, Dictionary<string, object> viewData)
        {
            string view = source.ReadText(path + ".html");
            string frame = layout == null ? "{{view}}" : source.ReadText("/layouts/" + layout + ".html");
            if (view == null || frame == null)
            {
                return null;
            }
            Dictionary<string, object> data = new Dictionary<string, object>(viewData);
            data["view"] = Fill(view, viewData);
            return Fill(frame, data);
        }

        private static string Fill(string template, Dictionary<string, object> data)
        {
            return Regex.Replace(template, @"\{\{(\w+)\}\}", m => data.TryGetValue(m.Groups[1].Value, out object value) ? Convert.ToString(value) : "");
        }
    }
}

namespace HttpServer.Routing
{
    /// <summary>Rewrites a path that starts with one prefix to start with another.</summary>
    public class SimpleRouter
    {
        private readonly string from, to;

        public SimpleRouter(string from, string to)
        {
            this.from = from;
            this.to = to;
        }

        internal string Route(string path)
        {
            return path.StartsWith(from) ? to + path.Substring(from.Length) : path;
        }
    }
}
