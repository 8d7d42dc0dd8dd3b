/*
 * Hands out one shared instance of each service. For the lazily created ones, Get takes a lock,
 * builds the object the first time its property is read by loading it from an assembly name and
 * type name, and returns the stored instance after that. A part is therefore found at run time by
 * name. UIService and WebServerService are plain settable properties and stay null until someone
 * sets them.
 */
using System;
using RalsaRio.Interfaces.Services;

namespace RalsaRio.Interfaces
{
    /// <summary>
    /// The service locator. UIService and WebServerService are set by their parts' Start; every other
    /// service is created on first use from its assembly and type name.
    /// </summary>
    public static class GlobalServices
    {
        /// <summary>
        /// One lock guards every lazy field, so two threads reading the same property for the first
        /// time create only one instance.
        /// </summary>
        private static readonly object sync = new object();
        private static IRequestService requestService;
        private static ICommonService commonService;
        private static IEventService eventService;
        private static IMessageResourceService messageResourceService;
        private static ITemplateService templateService;
        private static IDownloadCenterService downloadCenterService;
        private static IUploadService uploadService;
        private static INetworkConfigService networkConfigService;
        private static IMessageCenterService messageCenterService;
        private static IBookmarkService bookmarkService;

        /// <summary>
        /// The ref parameter lets one method fill whichever field is passed. If loading or creating
        /// the object throws, the field stays null and the next read tries again. A type that does
        /// not implement T throws InvalidCastException at the cast.
        /// </summary>
        private static T Get<T>(ref T service, string assemblyName, string typeName) where T : class
        {
            lock (sync)
            {
                if (service == null)
                {
                    // Within the same AppDomain this returns the object itself. The type needs a
                    // public parameterless constructor.
                    service = (T)AppDomain.CurrentDomain.CreateInstanceAndUnwrap(assemblyName, typeName);
                }
                return service;
            }
        }

        /// <summary>
        /// Not locked and not created on demand, so a read before the part starts gives null.
        /// </summary>
        public static IUIService UIService { get; set; }

        public static IWebServerService WebServerService { get; set; }

        public static IRequestService RequestService
        {
            get { return Get(ref requestService, "RequestModule", "RequestModule.RequestService"); }
        }

        public static ICommonService CommonService
        {
            get { return Get(ref commonService, "RalsaRio.Common", "RalsaRio.Common.CommonService"); }
        }

        public static IEventService EventService
        {
            get { return Get(ref eventService, "EventModule", "EventModule.EventService"); }
        }

        public static IMessageResourceService MessageResourceService
        {
            get { return Get(ref messageResourceService, "RalsaRio.MessageResource", "RalsaRio.MessageResource.MessageResourceService"); }
        }

        public static ITemplateService TemplateService
        {
            get { return Get(ref templateService, "RalsaRio.Template", "RalsaRio.Template.TemplateService"); }
        }

        public static IDownloadCenterService DownloadCenterService
        {
            get { return Get(ref downloadCenterService, "RalsaRio.DownloadCenter", "RalsaRio.DownloadCenter.DownloadCenterService"); }
        }

        public static IUploadService UploadService
        {
            get { return Get(ref uploadService, "RalsaRio.Upload", "RalsaRio.Upload.UploadService"); }
        }

        public static INetworkConfigService NetworkConfigService
        {
            get { return Get(ref networkConfigService, "RalsaRio.NetworkConfig", "RalsaRio.NetworkConfig.NetworkConfigService"); }
        }

        public static IMessageCenterService MessageCenterService
        {
            get { return Get(ref messageCenterService, "RalsaRio.MessageCenter", "RalsaRio.MessageCenter.MessageCenterService"); }
        }

        public static IBookmarkService BookmarkService
        {
            get { return Get(ref bookmarkService, "RalsaRio.Bookmarks", "RalsaRio.Bookmarks.BookmarkService"); }
        }
    }
}
