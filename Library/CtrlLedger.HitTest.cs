using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
  // Control ledger: hit testing and the alignment names
  public partial class CtrlLedger
  {
    // Cell x alignment names (CellAlignX)
    public static class LedgerAlignCellX
    {
      public const int Left = 0;
      public const int Center = 1;
    }

    // Cell y alignment names (CellAlignY)
    public static class LedgerAlignCellY
    {
      public const int Top = 0;
    }

    // Translate a control position to a cell
    public void Translate(int x_in, int y_in, ref int x_out, ref int y_out, ref Rectangle r_out, ref Point p_out)
    {
      // The result is the cell under the point as Paint lays it out: its column and row (0, 0
      // when the point is on no cell), its rectangle in control coordinates (the whole span of a
      // spanning cell) and the point relative to that rectangle. Heading rows are fixed at the
      // top, body and footnote rows scroll under them.
      x_out = 0;
      y_out = 0;
      r_out = Rectangle.Empty;
      p_out = Point.Empty;
      int w_bar = SystemInformation.VerticalScrollBarWidth;
      int h_bar = SystemInformation.HorizontalScrollBarHeight;
      int w_view = this.ClientSize.Width - w_bar;
      int h_view = this.ClientSize.Height - h_bar;
      if (x_in < 0 || y_in < 0 || x_in >= w_view || y_in >= h_view)
        return;
      // Find the part under the point, its first and last rows, origin and scroll offset
      int j_first, j_last, y_origin, y_scroll;
      if (ypel.head == 0)
      {
        // Heading to body
        j_first = hsize + 1;
        j_last = gsize.Height;
        y_origin = 0;
        y_scroll = y_index;
      }
      else if (ypel.head > h_view || y_in <= ypel.head)
      {
        // Heading, with the line under it
        j_first = 1;
        j_last = hsize;
        y_origin = 0;
        y_scroll = 0;
      }
      else
      {
        // Body below the heading and its line
        j_first = hsize + 1;
        j_last = gsize.Height;
        y_origin = ypel.head + 1;
        y_scroll = y_index;
      }
      // Row under the point, rows of size 0 take no space
      int v = y_in - y_origin + y_scroll;
      int top = 0;
      int j;
      for (j = j_first; j <= j_last; j++)
      {
        int h_pixel = (int) gcell[0, j];
        if (h_pixel > 0 && v >= top && v < top + h_pixel)
          break;
        top += h_pixel;
      }
      if (j > j_last)
        return;
      // Column under the point, columns scroll in heading and body alike
      int u = x_in + x_index;
      int left = 0;
      int i;
      for (i = 1; i <= gsize.Width; i++)
      {
        int w_pixel = (int) gcell[i, 0];
        if (w_pixel > 0 && u >= left && u < left + w_pixel)
          break;
        left += w_pixel;
      }
      if (i > gsize.Width)
        return;
      // An empty slot may lie under a cell spanning from the left or from above
      Size size = new Size((int) gcell[i, 0], (int) gcell[0, j]);
      if (gcell[i, j] is CellItem)
      {
        size = SpanSize((CellItem) gcell[i, j], i, j);
      }
      else
      {
        bool found = false;
        int t = top;
        for (int jj = j; jj >= j_first && !found; jj--)
        {
          if (jj < j)
            t -= (int) gcell[0, jj];
          int l = left;
          for (int ii = i; ii >= 1; ii--)
          {
            if (ii < i)
              l -= (int) gcell[ii, 0];
            if (gcell[ii, jj] is CellItem)
            {
              CellItem c = (CellItem) gcell[ii, jj];
              if (ii + c.x_span - 1 >= i && jj + c.y_span - 1 >= j)
              {
                i = ii;
                j = jj;
                left = l;
                top = t;
                size = SpanSize(c, ii, jj);
                found = true;
                break;
              }
            }
          }
        }
      }
      x_out = i;
      y_out = j;
      r_out = new Rectangle(left - x_index, top - y_scroll + y_origin, size.Width, size.Height);
      p_out = new Point(x_in - r_out.X, y_in - r_out.Y);
    }
  }
}
