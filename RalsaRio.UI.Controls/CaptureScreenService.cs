using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using RalsaRio.Interfaces;

namespace RalsaRio.UI.Controls
{
    public class CaptureScreenService
    {
        /// <summary>
        /// Captures the primary screen into a JPEG file in the program's temp folder and returns its
        /// path. Callers hide their window first so that it stays out of the picture.
        /// </summary>
        public string CaptureScreenFilePath()
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            using (Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                string path = Path.Combine(GlobalConstants.TempFilePath, "capture_" + DateTime.Now.Ticks + ".jpg");
                bitmap.Save(path, ImageFormat.Jpeg);
                return path;
            }
        }
    }
}
