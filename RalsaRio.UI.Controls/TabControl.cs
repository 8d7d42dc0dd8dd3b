using System.Drawing;

namespace RalsaRio.UI.Controls
{
    /// <summary>The Shell's tab host; its tab bar is drawn by the pages, so it is a plain tab control.</summary>
    public class TabControl : System.Windows.Forms.TabControl
    {
        /// <summary>
        /// Creates the handle first, as Windows Forms does, so that the pages have their real bounds
        /// before the form is shown (Mono sizes them only once the handle exists).
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get
            {
                if (!this.IsHandleCreated && !this.IsDisposed && this.Parent != null)
                    this.CreateHandle();
                return base.DisplayRectangle;
            }
        }
    }
}
