/*
 * Animated transitions from one bitmap to another of the same size, drawn one frame per call. The
 * caller passes a step number. Each subclass builds the frame in an offscreen bitmap, then draws
 * it at p_pos. Paint returns true only on the frame that shows the finished result. The base class
 * skips the animation and shows the target image at once.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Library
{
	public class PreAnim
	{
		public Bitmap Image1;
		public Bitmap Image2;

		public int bx;
		public int by;

		/// <summary>
		/// Throws if the sizes differ, because every subclass copies rectangles using the shared bx
		/// and by.
		/// </summary>
		public PreAnim(Bitmap image_1, Bitmap image_2)
		{
			Image1 = image_1;
			Image2 = image_2;
			if (Image1.Size != Image2.Size)
			{
				throw (new Exception("Library.PreAnim - Images 1 and 2 must be the same size"));
			}
			bx = Image1.Size.Width;
			by = Image1.Size.Height;
		}

		/// <summary>
		/// Draws the target image and reports completion for any step.
		/// </summary>
		public virtual bool Paint(Graphics g, Point p_pos, int step)
		{
			g.DrawImage(Image2, p_pos.X, p_pos.Y);
			return (true);
		}
	}

	public class PreAnimFade : PreAnim
	{
		/// <summary>
		/// Total step count. Paint shows the finished image when step equals this value.
		/// </summary>
		public int f;

		public PreAnimFade(Bitmap image_1, Bitmap image_2) : base(image_1, image_2)
		{
			f = 10;
		}

		/// <summary>
		/// Starts from Image1 and blends Image2 over it with an alpha of step/f.
		/// </summary>
		public override bool Paint(Graphics g, Point p_pos, int step)
		{
			bool result = false;

			Bitmap output = new Bitmap(bx, by);
			Graphics graphic = Graphics.FromImage(output);

			if (step == f)
			{
				result = true;
				graphic.DrawImage(Image2, 0, 0);
			}
			else
			{
				graphic.DrawImage(Image1, 0, 0);

				// With f = 10 and step 4, opacity is 0.4, so Image2 is 40 percent opaque over
				// Image1.
				float opacity = ((float)1 * step )/ f;

				ColorMatrix colormatrix = new ColorMatrix();
				colormatrix.Matrix00 = 1;
				colormatrix.Matrix11 = 1;
				colormatrix.Matrix22 = 1;
				// Only the alpha channel is scaled. The colour channels pass through unchanged
				// because their diagonal entries are 1.
				colormatrix.Matrix33 = opacity;
				colormatrix.Matrix44 = 1;
				ImageAttributes ia = new ImageAttributes();
				ia.SetColorMatrix(colormatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
				graphic.DrawImage(Image2, new Rectangle(0, 0, bx, by), 0, 0, bx, by, GraphicsUnit.Pixel, ia);
			}
			// The Graphics is disposed before its target bitmap is drawn, so all drawing on the
			// frame is finished first.
			graphic.Dispose();

			g.DrawImage(output, p_pos.X, p_pos.Y);
			output.Dispose();

			return (result);
		}
	}

	public class PreAnimWeave : PreAnim
	{
		/// <summary>
		/// The direction values: Out weaves in vertical bands, In in horizontal bands.
		/// </summary>
		public class MyMode
		{
			public const int Out = 0;
			public const int In = 1;
		}

		/// <summary>
		/// f is the step count, b the number of bands, and d one of the MyMode values.
		/// </summary>
		public int f;
		public int b;
		public int d;

		public PreAnimWeave(Bitmap image_1, Bitmap image_2, int direction) : base(image_1, image_2)
		{
			f = 12;
			b = 6;
			d = direction;
		}

		public override bool Paint(Graphics g, Point p_pos, int step)
		{
			bool result = false;

			Bitmap output = new Bitmap(bx, by);
			Graphics graphic = Graphics.FromImage(output);

			if (step == f)
			{
				result = true;
				graphic.DrawImage(Image2, 0, 0);
			}
			else
			{
				graphic.DrawImage(Image1, 0, 0);

				Rectangle r = Rectangle.Empty;
				int dx = 0;
				int dy = 0;

				for (int j=0 ; j < b ; j++)
				{
					switch (d)
					{
						case MyMode.Out:
							// Band j covers columns bx*j/b up to bx*(j+1)/b. With bx = 600 and b =
							// 6, band 2 covers x 200 to 299. With by = 480, step 3 and f = 12, it
							// is 120 pixels tall.
							r.X = (bx * j)     / b;
							r.Width = (bx * (j+1)) / b - r.X;
							r.Height = (by * step) / f;
							// Even bands grow down from the top and odd bands grow up from the
							// bottom, so neighbouring bands move in opposite directions.
							if ((j & 1) == 0)
							{
								r.Y = 0;
							}
							else
							{
								r.Y = by - r.Height;
							}
							// Source offsets are the reverse of the anchoring. An even band shows
							// the bottom rows of Image2, so the image appears to slide down into
							// place.
							dx = r.X;
							if ((j & 1) == 0)
							{
								dy = by - r.Height;
							}
							else
							{
								dy = 0;
							}
							break;
						case MyMode.In:
							// Works like Out with rows and columns swapped. Even bands grow from
							// the left edge and show the right part of Image2; odd bands do the
							// reverse.
							r.Width = (bx * step) / f;
							if ((j & 1) == 0)
							{
								r.X = 0;
							}
							else
							{
								r.X = bx - r.Width;
							}
							r.Y = (by * j)     / b;
							r.Height = (by * (j+1)) / b - r.Y;
							if ((j & 1) == 0)
							{
								dx = bx - r.Width;
							}
							else
							{
								dx = 0;
							}
							dy = r.Y;
							break;
					}

					// Copies the part of Image2 at (dx, dy) into band rectangle r, over Image1.
					graphic.DrawImage(Image2, r, dx, dy, r.Width, r.Height, GraphicsUnit.Pixel);
				}
			}
			graphic.Dispose();

			g.DrawImage(output, p_pos.X, p_pos.Y);
			output.Dispose();

			return (result);
		}
	}

	public class PreAnimSlide : PreAnim
	{
		/// <summary>
		/// The direction values: up, down, to the left and to the right.
		/// </summary>
		public class MyMode
		{
			public const int ToU = 0;
			public const int ToD = 1;
			public const int ToUL = 2;
			public const int ToUR = 3;
		}

		/// <summary>
		/// f is the step count and d one of the MyMode values. If d matches no case, nothing is
		/// drawn into the frame until the last step.
		/// </summary>
		public int f;
		public int d;

		public PreAnimSlide(Bitmap image_1, Bitmap image_2, int direction) : base(image_1, image_2)
		{
			f = 12;
			d = direction;
		}

		public override bool Paint(Graphics g, Point p_pos, int step)
		{
			bool result = false;

			Bitmap output = new Bitmap(bx, by);
			Graphics graphic = Graphics.FromImage(output);

			if (step == f)
			{
				result = true;
				graphic.DrawImage(Image2, 0, 0);
			}
			else
			{
				switch (d)
				{
					case MyMode.ToU:
					{
						// Image1 moves up by dy and the top of Image2 enters from the bottom. With
						// by = 480, step 3 and f = 12, dy is 120. Image1 rows 120 to 479 go to
						// rows 0 to 359, and Image2 rows 0 to 119 go to rows 360 to 479.
						int dy = (by * step) / f;
						graphic.DrawImage(Image1, new Rectangle(0,  0, bx, by - dy), 0, dy, bx, by - dy, GraphicsUnit.Pixel);
						graphic.DrawImage(Image2, new Rectangle(0, by - dy, bx, dy), 0, 0,  bx, dy,      GraphicsUnit.Pixel);
						break;
					}
					case MyMode.ToD:
					{
						int dy = (by * step) / f;
						// Image1 moves down by dy, and the bottom dy rows of Image2 fill the gap
						// at the top.
						graphic.DrawImage(Image1, new Rectangle(0, dy, bx, by - dy), 0, 0,      bx, by - dy, GraphicsUnit.Pixel);
						graphic.DrawImage(Image2, new Rectangle(0, 0,  bx, dy),      0, by - dy, bx, dy,      GraphicsUnit.Pixel);
						break;
					}
					case MyMode.ToUL:
					{
						int dx = (bx * step) / f;
						// Image1 moves left by dx, and the left dx columns of Image2 enter at the
						// right edge.
						graphic.DrawImage(Image1, new Rectangle(0, 0, bx - dx, by), dx,      0, bx - dx, by, GraphicsUnit.Pixel);
						graphic.DrawImage(Image2, new Rectangle(bx - dx, 0, dx, by), 0,      0, dx,      by, GraphicsUnit.Pixel);
						break;
					}
					case MyMode.ToUR:
					{
						int dx = (bx * step) / f;
						// Image1 moves right by dx, and the right dx columns of Image2 fill the
						// gap at the left.
						graphic.DrawImage(Image1, new Rectangle(dx, 0, bx - dx, by), 0, 0, bx - dx, by, GraphicsUnit.Pixel);
						graphic.DrawImage(Image2, new Rectangle(0, 0, dx, by),      bx - dx, 0, dx, by, GraphicsUnit.Pixel);
						break;
					}
				}
			}
			graphic.Dispose();

			g.DrawImage(output, p_pos.X, p_pos.Y);
			output.Dispose();

			return (result);
		}
	}
}
