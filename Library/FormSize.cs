using System.Drawing;
using System.Windows.Forms;

namespace Library
{
  /// <summary>
  /// Min scales the lower bound passed to GetSize and Max scales the upper bound; each axis picks
  /// its own mode.
  /// Fraction, Relative and Scalar are the names the forms use for a fraction of the target area,
  /// which is Max.
  /// </summary>
  public enum FormSizeMode { Min, Max, Fraction = Max, Relative = Max, Scalar = Max };

  /// <summary>
  /// Calculate dimension of a window based on some predicted values.
  /// </summary>
  /// <remarks>
  /// <para>Suppose you can have different default values for window dimension 
  /// varing several parameter, like the dimension of your target sreen or of your parent window.
  /// It is important also to calculate borders and caption.</para>
  /// <para>Note that the Width will be used to reference the minum wide while 
  /// Height will be used to reference the hieght of the screen. 
  /// Minimum dimension of the target area include the item placed in the taskbar.</para>
  /// <para>You can also fix a ratio Width/Height. MANage this carefully because
  /// the windows is limited in the screen lenght and fixing a too big ratio
  /// not allow to grant proportion.</para>
  /// </remarks>
  public class FormSize
  {
    private FormSizeMode XMode;
    private float XFactor;

    private FormSizeMode YMode;
    private float YFactor;

    /// <summary>
    /// Width/height ratio of the client area; zero means no ratio is enforced.
    /// </summary>
    private float Ratio;

    /// <summary>
    /// Initialize size object with minimum value is same of target area 
    /// and maximum value is proporto 1.0 of it
    /// </summary>
    public FormSize()
    {
      XMode = FormSizeMode.Min; 
      XFactor = 1.0f;

      YMode = FormSizeMode.Min; 
      YFactor = 1.0f;

      Ratio = 0.0f;
    }

    /// <summary>
    /// Ratio is left at zero, so GetSize returns the scaled bounds without proportion correction.
    /// </summary>
    public FormSize(FormSizeMode XMode, float XFactor, FormSizeMode YMode, float YFactor)
    {
      this.XMode = XMode;
      this.XFactor = XFactor;

      this.YMode = YMode;
      this.YFactor = YFactor;

      this.Ratio = 0.0f;
    }

    public FormSize(FormSizeMode XMode, float XFactor, FormSizeMode YMode, float YFactor, float Ratio)
    {
      this.XMode = XMode;
      this.XFactor = XFactor;

      this.YMode = YMode;
      this.YFactor = YFactor;

      this.Ratio = Ratio;
    }

    /// <summary>
    /// Calucalte new Size object.
    /// </summary>
    /// <param name="s_min">Minimum size allow for wiondows window size</param>
    /// <param name="s_max">Maximum size allow for wiondows window size</param>
    /// <returns>New window size</returns>
    public Size GetSize(Size s_min, Size s_max)
    {
      // A mode outside Min and Max leaves that dimension at zero.
      Size ret = Size.Empty;
      
      // Update Size
      switch (this.XMode)
      {
        case FormSizeMode.Min:
          // Truncates toward zero, e.g. a width of 500 with factor 0.8 gives 400.
          ret.Width = (int)((float)s_min.Width * this.XFactor);
          break;
        case FormSizeMode.Max:
          ret.Width = (int)((float)s_max.Width * this.XFactor);
          break;
      }

      switch (this.YMode)
      {
        case FormSizeMode.Min:
          ret.Height = (int)((float)s_min.Height * this.YFactor);
          break;
        case FormSizeMode.Max:
          ret.Height = (int)((float)s_max.Height * this.YFactor);
          break;
      }

      // Update proportion
      if (this.Ratio != 0)
      {
        // calculate border and caption
        int borderWidth = SystemInformation.FrameBorderSize.Width * 2;
        int borderHeight = SystemInformation.FrameBorderSize.Height * 2 +
          SystemInformation.CaptionHeight;

        // calculate viewable area
        int viewWidth = ret.Width - borderWidth;
        int viewHeight = ret.Height - borderHeight;

        // calculate new size
        int newWidth = 0;
        int newHeight = 0;
        // A window that is no taller than its caption and borders makes viewHeight zero or
        // negative, and this division then gives infinity or a negative ratio.
        float newRatio = (float)viewWidth / (float)viewHeight;

        // The rectangle only ever shrinks. If the target is wider than the area, the width is kept
        // and the height reduced; otherwise the height is kept and the width reduced. Example: a
        // 600x400 view with ratio 2.0 gives 600x300.
        if (this.Ratio > newRatio)
        {
          newWidth = viewWidth;
          newHeight = (int)(viewWidth / this.Ratio);
        }
        else
        {
          newWidth = (int)(viewHeight * this.Ratio);
          newHeight = viewHeight;
        }

        ret.Width = newWidth + borderWidth;
        ret.Height = newHeight + borderHeight;
      }

      return ret;
    }
  }
}
