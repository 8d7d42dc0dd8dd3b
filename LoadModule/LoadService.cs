/*
 * Runs application startup in a fixed order: proxy and local IP setup, server connection, then
 * module loading by assembly name. It then waits for the web server module's signal, starts the
 * channel, loads and shows the shell, and finally destroys every loaded work item and ends the
 * process.
 */
using System;
using System.Threading;
using System.Collections;
using System.Reflection;
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;

namespace LoadModule
{
    public class LoadService: ILoadService
    {
        /// <summary>
        /// Holds every object StartAssembly creates, in load order, so UnLoadAll can destroy them.
        /// </summary>
        ArrayList workItems = new ArrayList();
        ManualResetEvent holdInitWebServer = new ManualResetEvent(false);

        public void LoadAssemblies(Delegate setLoadInfo)
        {
            GlobalStates.Proxy = GlobalServices.NetworkConfigService.LoadWebProxy();
            GlobalStates.LocalIP = GlobalServices.CommonService.GetLocalIP();

            //连接服务端
            GlobalServices.RequestService.ConnectServer();
            if (GlobalStates.IsConnectServer)
            { 
                //启动更新模块
                StartAssembly("RalsaRio.UpdataDataModule");
            }
            
            //启动服务端http请求接受模块，从服务端初始化Ip和Port
            GlobalServices.EventService.SubscribeEvent("holdInitWebServer", OnHoldInitWebServer);
            // The handler is subscribed before this load so a signal raised while the module
            // constructs is still caught.
            StartAssembly("RalsaRio.WebServer");
            // Blocks the loading thread with no timeout until the "holdInitWebServer" event fires;
            // if RalsaRio.WebServer never raises it, loading never continues.
            holdInitWebServer.WaitOne(); 

            GlobalServices.RequestService.StartChannel();
            StartAssembly("RalsaRio.Shell");
            setLoadInfo.DynamicInvoke("FinishedLoading");

            GlobalServices.UIService.ShowShellForm();
            UnLoadAll();
        }

        private void OnHoldInitWebServer(params object[] args)
        {
            holdInitWebServer.Set();
        }

        public void StartAssembly(string assemblyName, params object[] args)
        {
            Assembly workItemAssembly = AppDomain.CurrentDomain.Load(assemblyName);
            Type[] types = workItemAssembly.GetExportedTypes();
            foreach (Type type in types)
            {
                // Exported types with a public ConstructWorkItem method are created through their
                // parameterless constructor and called with args. Types without that method are
                // skipped.
                MethodInfo mi = type.GetMethod("ConstructWorkItem");
                if (mi != null)
                {
                    object workItem = Activator.CreateInstance(type);
                    workItems.Add(workItem);
                    mi.Invoke(workItem, args);
                }
            }
        }

        public void UnLoadAll()
        {
            foreach (IWorkItem workItem in workItems)
                workItem.DestroyWorkItem();

            // Reached only after every work item's DestroyWorkItem returns, and exits with code 0.
            Environment.Exit(0); 
        }
    }
}
