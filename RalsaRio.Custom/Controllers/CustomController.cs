/*
 * MVC controller using the "Custom" layout: it renders the customlist view and redirects any
 * action exception to an error page.
 */
using HttpServer.Routing;
using HttpServer.Mvc;
using HttpServer;
using System;
using RalsaRio.Interfaces;

namespace RalsaRio.Custom.Controllers
{
    [Layout("Custom")]
    class CustomController : HttpServer.Mvc.Controllers.Controller
    {
        public override object Clone()
        {
            return MemberwiseClone();
        }

        protected override IActionResult OnException(Exception err)
        {
            // The msg parameter carries the failing request's URL-encoded path and query, not the
            // exception text.
            return Redirect("/error.html?msg=" + Interfaces.GlobalServices.CommonService.MyUrlEnCode(Request.Uri.PathAndQuery));
        }

        public IActionResult customlist()
        {
            return Render();
        }

    }
}
