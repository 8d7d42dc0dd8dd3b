/*
 * Lets a borderless form be moved and resized by mouse. A press decides from where it landed
 * whether the drag moves the window (caption band) or sizes it (8-pixel corner grip). Mouse moves
 * apply that drag, and releasing the button ends both. Painting draws the caption text and a gray
 * border, and DisplayRectangle keeps docked children inside those two.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RalsaRio.UI.Controls
{
    public enum RoundStyle
    {
        None
    }

    /// <summary>
    /// A borderless form that draws its own caption (Text in CaptionFont and CaptionColor) and a
    /// border of BorderWidth; it is moved by dragging the caption and, when CanResize, sized by
    /// dragging its lower right corner. Child controls are laid out below the caption.
    /// </summary>
    public class RalsaRioForm : Form
    {
        /// <summary>
        /// When moving, the press point in client coordinates; when sizing, the distance from the
        /// press to the form's right and bottom edges.
        /// </summary>
        private Point dragStart;
        private bool moving;
        private bool sizing;

        public RalsaRioForm()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            // ResizeRedraw repaints the whole form on each size change, so the border and caption
            // are redrawn at the new edges rather than only on the newly exposed strip.
            this.SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public int BorderWidth { get; set; } = 1;
        public Color CaptionColor { get; set; } = Color.Black;
        public Font CaptionFont { get; set; } = Control.DefaultFont;
        public RoundStyle RoundStyle { get; set; }
        public bool CanResize { get; set; } = true;
        public int CaptionHeight { get; set; } = 29;
        public Size CloseBoxSize { get; set; }

        public override Rectangle DisplayRectangle
        {
            get
            {
                Size size = this.ClientSize;
                // With the defaults and an 800×600 client area this gives (1, 29, 798, 570):
                // docked children stay off the caption and off the border on the other three
                // sides.
                return new Rectangle(BorderWidth, CaptionHeight, size.Width - 2 * BorderWidth, size.Height - CaptionHeight - BorderWidth);
            }
        }

        private bool InSizeGrip(Point p)
        {
            // The grip is the 8×8 pixel square in the lower right corner; on an 800×600 client
            // area the point (795, 596) falls inside it.
            return CanResize && p.X >= this.ClientSize.Width - 8 && p.Y >= this.ClientSize.Height - 8;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle caption = new Rectangle(BorderWidth + 6, 0, this.ClientSize.Width, CaptionHeight);
            TextRenderer.DrawText(e.Graphics, this.Text, CaptionFont, caption, CaptionColor, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            if (BorderWidth > 0)
            {
                // The pen is centered on its line, so offsetting by half the width keeps the whole
                // stroke inside the client area.
                using (Pen pen = new Pen(Color.Gray, BorderWidth))
                    e.Graphics.DrawRectangle(pen, BorderWidth / 2f, BorderWidth / 2f, this.ClientSize.Width - BorderWidth, this.ClientSize.Height - BorderWidth);
            }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            // The caption is painted here rather than by a system title bar, so a new Text shows
            // only after a repaint.
            this.Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;
            sizing = InSizeGrip(e.Location);
            // A press on the grip takes precedence; moving starts only in the caption band and
            // only in the Normal window state.
            moving = !sizing && e.Y < CaptionHeight && this.WindowState == FormWindowState.Normal;
            // Storing Width - X keeps the pointer's offset from the corner: a press at (795, 596)
            // on an 800×600 form stores (5, 4), so a later move to (900, 700) gives a size of
            // 905×704.
            dragStart = sizing ? new Point(this.Width - e.X, this.Height - e.Y) : e.Location;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (moving)
                this.Location = new Point(this.Left + e.X - dragStart.X, this.Top + e.Y - dragStart.Y);
            else if (sizing)
                this.Size = new Size(e.X + dragStart.X, e.Y + dragStart.Y);
            // The sizing cursor also shows over the grip before any press.
            this.Cursor = sizing || InSizeGrip(e.Location) ? Cursors.SizeNWSE : Cursors.Default;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            moving = sizing = false;
        }
    }
}
