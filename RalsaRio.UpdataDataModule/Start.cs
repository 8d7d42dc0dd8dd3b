/*
 * Constructing the work item starts one background thread that runs a single filter-script refresh
 * and then aborts itself; destroying the item does nothing.
 */
using System.Threading;
using RalsaRio.Interfaces;

namespace RalsaRio.UpdataDataModule
{
    public class Start : IWorkItem
    {
        private Thread thread;
        public void ConstructWorkItem()
        {
            thread = new Thread(new ThreadStart(DoUpdateData));
            thread.IsBackground = true;
            thread.Start();
        }

        public void DestroyWorkItem()
        { }

        private void DoUpdateData()
        {
            UpdateDataService.UpdateFilterScripts();
            thread.Abort();
        }
    }
}
