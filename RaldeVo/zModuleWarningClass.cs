/*
 * MyIcon keeps a shape path, a color and a render style, and draws into a bitmap. It copies the
 * path, scales it evenly to fit the target rectangle minus a border, centers it, and hands it to
 * ShapeRender. WarnItem is a highlight-rendered rounded triangle turned 180 degrees, and carries a
 * span that orders items and serves as a threshold.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Library;

namespace RaldeVo
{

 public abstract class MyIcon
 {
  public IconRender TheRender;
  public Color TheColor;
  public GraphicsPath ThePath;

  public MyIcon()
  {
   TheRender = IconRender.Button;
   TheColor = Color.Empty;
   ThePath = new GraphicsPath();
  }

  public void Draw(Rectangle r , Bitmap b)
  {
   Draw(new RectangleF((float) r.X , (float) r.Y , (float) r.Width , (float) r.Height) , b);
  }

  public void Draw(RectangleF r , Bitmap b)
  {
   // Button leaves a 3-unit border and Highlight a 1-unit border. Any other render value gets no
   // border and, below, no drawing.
   float Border = 0.0f;

   switch (TheRender)
   {
    case IconRender.Button:
     Border = 3.0f;
     break;
    case IconRender.Highlight:
     Border = 1.0f;
     break;
   }

   // Only the width and height shrink, so the free space ends up at the right and bottom edges.
   RectangleF BorderR = new RectangleF(r.X , r.Y , r.Width - Border , r.Height - Border);
   GraphicsPath GP = new GraphicsPath();
   // The path is copied so that ThePath keeps its size and place across repeated draws.
   GP.AddPath(ThePath , false);
   RectangleF TheR = GP.GetBounds();

   // Grow/Shrink to Fit

   float Ratio = System.Math.Min(BorderR.Width / TheR.Width , BorderR.Height / TheR.Height);
   Matrix M1 = new Matrix();
   M1.Scale(Ratio , Ratio);
   GP.Transform(M1);
   // Bounds are read again because scaling also moves the path's origin.
   TheR = GP.GetBounds();

   // Position

   float X = BorderR.X + BorderR.Width / 2 - (TheR.X + TheR.Width / 2);
   float Y = BorderR.Y + BorderR.Height / 2 - (TheR.Y + TheR.Height / 2);
   Matrix M2 = new Matrix();
   M2.Translate(X , Y);
   GP.Transform(M2);

   // Render

   switch (TheRender)
   {
    case IconRender.Button:
     ShapeRender.Button(b , GP , TheColor);
     break;
    case IconRender.Highlight:
     ShapeRender.Highlight(b , GP , TheColor);
     break;
   }

  }

 }

 public class WarnItem : MyIcon
 {
  public int TheSpan;

  public WarnItem(int TheSpan , Color TheColor)
  {
   this.TheSpan = TheSpan;
   this.TheRender = IconRender.Highlight;
   this.TheColor = TheColor;
   // The triangle is built in a 32×32 box. Its final size does not matter, since Draw rescales it.
   this.ThePath = AutoShape.TriangleRounded(new RectangleF(0.0f , 0.0f , 32.0f , 32.0f) , 2.0f);
   ShapeUtility.Spin(ThePath , 180.0f);
  }

  public int Compare(WarnItem That)
  {
   int Delta = 0;

   // The result is -1, 0 or +1 by span, in the style of a comparer.
   if (this.TheSpan < That.TheSpan)
   {
    Delta = -1;
   }
   else if (this.TheSpan > That.TheSpan)
   {
    Delta = +1;
   }
   return Delta;
  }

  public bool Hit(int TheSpan)
  {
   // A span hits when it is at or below this item's span. With TheSpan 7, Hit(5) and Hit(7) are
   // true and Hit(8) is false.
   if (TheSpan <= this.TheSpan)
   {
    return true;
   }
   return false;
  }

 }

}
