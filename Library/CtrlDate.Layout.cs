using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
    /// <summary>
    /// Provides a Windows time value input control: the layout half.
    /// </summary>
    public partial class CtrlDate
    {
        #region Private methods

        /// <summary>
        /// Places the parts inside the sunken border: the drop-down button on the right, as wide
        /// as a scroll bar, and the text area on its left, with the editor centred in it
        /// vertically.
        /// </summary>
        private void DisplayLayout()
        {
            int w = this.ClientSize.Width;
            int h = this.ClientSize.Height;

            // inside the 3D border...

            int bx = SystemInformation.Border3DSize.Width;
            int by = SystemInformation.Border3DSize.Height;

            Rectangle inner = new Rectangle(bx, by, Math.Max(0, w - bx * 2), Math.Max(0, h - by * 2));

            // the button, never wider than the space...

            int pw = Math.Min(SystemInformation.VerticalScrollBarWidth, inner.Width);

            this.hot_push = new Rectangle(inner.Right - pw, inner.Top, pw, inner.Height);
            this.hot_text = new Rectangle(inner.Left, inner.Top, inner.Width - pw, inner.Height);

            // the editor, one pixel in from the left, as tall as its font allows...

            int th = Math.Min(this.TextDate.PreferredHeight, this.hot_text.Height);
            int ty = this.hot_text.Top + (this.hot_text.Height - th) / 2;

            this.TextDate.SetBounds(this.hot_text.Left + 1, ty, Math.Max(0, this.hot_text.Width - 2), th);

            this.DisplayDraw();
        }

        #endregion
    }
}
