/*
 * Draws bevel shading onto a Graphics surface and applies per-pixel filters, fades, cropping and
 * checksums to bitmaps. Every Imaging method except ColorFade locks the bitmap as 32bpp ARGB,
 * reads it through Pointer as one value per pixel (A in bits 24-31, then R, G, B), and handles the
 * pixel at (x, y) at index y * width + x. Methods that change the image build a separate
 * destination array, write it back through Pointer while the lock is held, and only then unlock.
 * AutoCrop and the CRC methods unlock right after reading. ImagingFade picks the direction of a
 * fade.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Library;

namespace Library {
	public class Effects {
		/// <summary>
		/// Draws two-pixel translucent lines round r, with white on the top and left edges and
		/// black on the bottom and right edges, so the area looks raised; the four pens are
		/// disposed once drawing ends.
		/// </summary>
		public static void Make3dEdge(Graphics g, Rectangle r) {
			Color white96 = Color.FromArgb(96, Color.White);
			Color white120 = Color.FromArgb(120, Color.White);
			Color black96 = Color.FromArgb(96, Color.Black);
			Color black120 = Color.FromArgb(120, Color.Black);
			int thickness = 2;
			Pen pWhite120 = new Pen(white120, thickness);
			Pen pWhite96 = new Pen(white96, thickness);
			Pen pBlack96 = new Pen(black96, thickness);
			Pen pBlack120 = new Pen(black120, thickness);

			g.DrawLine(pBlack120, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
			g.DrawLine(pBlack96, r.Right - 1, r.Bottom, r.Right - 1, r.Top);

			g.DrawLine(pWhite96, r.Left, r.Bottom, r.Left, r.Top);
			g.DrawLine(pWhite120, r.Left, r.Top, r.Right, r.Top);
			
			pWhite96.Dispose();
			pWhite120.Dispose();
			pBlack96.Dispose();
			pBlack120.Dispose();
		}
		public static void Make3dFace(Graphics g, Rectangle r) {
			// The gradient is built in a small bitmap and stretched over r; an 80x40 rectangle
			// gives 10x5, and anything smaller than 32 on a side is held at 4.
			int width = Math.Max(4, r.Width / 8);
			int height = Math.Max(4, r.Height / 8);
			Bitmap image = new Bitmap(width, height);

			// With width 10, the bottom row runs from alpha 28 at x=0 (48/10 is 4) to 72 at the
			// right; the top row is white, brightest (180) at the left. Pixels not set here stay
			// at the new bitmap's transparent default.
			for (int x = 0; x<width; x+=1) {
				image.SetPixel(x, height - 1, Color.FromArgb(24 + 48 * (x + 1) / width, Color.Black));
				image.SetPixel(width - x - 1, 0, Color.FromArgb(60 + 120 * (x + 1) / width, Color.White));
			}
			// Runs after the row loop, so the corners it reaches take the column colours; the
			// top-right corner ends up black rather than white.
			for (int y = 0; y<height; y+=1) {
				image.SetPixel(width - 1, y, Color.FromArgb(24 + 48 * (y + 1) / height, Color.Black));
				image.SetPixel(0, height - y - 1, Color.FromArgb(60 + 120 * (y + 1) / height, Color.White));
			}

			g.DrawImage(image, r, 0, 0, width, height, GraphicsUnit.Pixel);
		}
	};

	public enum ImagingFade {
	    Vertical,
	    Horizontal,
	    Radial,
	    // Names the callers use for the top-to-bottom fade of a reflection.
	    In = Vertical,
	    FadeLinear = Vertical
	}
	
	public class Imaging {
		public static int[] GetPixels(Bitmap b) {
			int width = b.Size.Width;
			int height = b.Size.Height;
			BitmapData data = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			int[] result = (int[]) Pointer.GetInt32(data.Scan0, width * height);
			b.UnlockBits(data);
			return result;
		}
		public static void SetPixels(Bitmap b, int[] d) {
			int width = b.Size.Width;
			int height = b.Size.Height;
			BitmapData data;
			// A wrong-sized array throws before the bitmap is locked, so the bitmap is left
			// unchanged.
			if (d.Length == width * height) {
				data = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				Pointer.PutInt32(data.Scan0, d);
				b.UnlockBits(data);
			} else {
				throw new Exception("Library.Imaging.SetPixels - Invalid array size.");
			}
		}
		public static void OverSample(Bitmap b) {
			int width = b.Size.Width;
			int height = b.Size.Height;
			BitmapData data = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			int[] s = (int[]) Pointer.GetInt32(data.Scan0, width * height);
			// Results go into d, so each pixel is averaged from the original neighbours and not
			// from ones already changed this pass.
			int[] d = new int[width * height];
			int y, x, i, n, ne, e, se, s_, sw, nw, w;
			int A, R, G, B;
			for (y=0; y<height; y+=1) {
				for (x=0; x<width; x+=1) {
					i = y * width + x;

					// A neighbour outside the image is replaced by the centre pixel, so border
					// pixels still divide by the full weight.
					n  = (y > 0        ) ? s[i - width]     : s[i];
					ne = (x < width  - 1 && y > 0) ? s[i - width + 1] : s[i];
					e  = (x < width  - 1) ? s[i + 1]        : s[i];
					se = (x < width  - 1 && y < height - 1) ? s[i + width + 1] : s[i];
					s_ = (y < height - 1) ? s[i + width]     : s[i];
					sw = (x > 0 && y < height - 1) ? s[i + width - 1] : s[i];
					w  = (x > 0        ) ? s[i - 1]         : s[i];
					nw = (x > 0 && y > 0) ? s[i - width - 1] : s[i];

					// The centre pixel itself is left out; side neighbours count twice and
					// diagonals once, totalling 12. Eight neighbours with alpha 255 give 255 * 12
					// / 12 = 255.
					A = ((n >> 24 & 0xff) * 2 + (ne >> 24 & 0xff) + (e >> 24 & 0xff) * 2 + (se >> 24 & 0xff) + (s_ >> 24 & 0xff) * 2 + (sw >> 24 & 0xff) + (w >> 24 & 0xff) * 2 + (nw >> 24 & 0xff)) / 12;
					R = ((n >> 16 & 0xff) * 2 + (ne >> 16 & 0xff) + (e >> 16 & 0xff) * 2 + (se >> 16 & 0xff) + (s_ >> 16 & 0xff) * 2 + (sw >> 16 & 0xff) + (w >> 16 & 0xff) * 2 + (nw >> 16 & 0xff)) / 12;
					G = ((n >> 8 & 0xff) * 2 + (ne >> 8 & 0xff) + (e >> 8 & 0xff) * 2 + (se >> 8 & 0xff) + (s_ >> 8 & 0xff) * 2 + (sw >> 8 & 0xff) + (w >> 8 & 0xff) * 2 + (nw >> 8 & 0xff)) / 12;
					B = ((n & 0xff) * 2 + (ne & 0xff) + (e & 0xff) * 2 + (se & 0xff) + (s_ & 0xff) * 2 + (sw & 0xff) + (w & 0xff) * 2 + (nw & 0xff)) / 12;

					d[i] = A << 24 | R << 16 | G << 8 | B;
				}
			}

			Pointer.PutInt32(data.Scan0, d);
			b.UnlockBits(data);
		}
		public static void GrayScale(Bitmap b) {
			int width = b.Size.Width;
			int height = b.Size.Height;
			BitmapData data = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			int[] s = (int[]) Pointer.GetInt32(data.Scan0, width * height);
			int[] d = new int[width * height];
			int y, x, i, pixel, A, R, G, B, GRAY;
			for (y=0; y<height; y+=1) {
				for (x=0; x<width; x+=1) {
					i = y * width + x;
					pixel = s[i];
					A = pixel >> 24 & 255;
					R = pixel >> 16 & 255;
					G = pixel >> 8 & 255;
					B = pixel & 255;

					// Each term rounds down on its own, so pure white (255, 255, 255) becomes 76 +
					// 150 + 28 = 254.
					GRAY = R * 30 / 100 + G * 59 / 100 + B * 11 / 100;
					R = GRAY;
					G = GRAY;
					B = GRAY;

					d[i] = A << 24 | R << 16 | G << 8 | B;
				}
			}

			Pointer.PutInt32(data.Scan0, d);
			b.UnlockBits(data);
		}
		public static void Shadow(Bitmap b) {
			int width = b.Size.Width;
			int height = b.Size.Height;
			BitmapData data = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			int[] s = (int[]) Pointer.GetInt32(data.Scan0, width * height);
			int[] d = new int[width * height];
			int y, x, i, pixel, A, R, G, B;
			for (y=0; y<height; y+=1) {
				for (x=0; x<width; x+=1) {
					i = y * width + x;
					pixel = s[i];
					A = pixel >> 24 & 255;
					R = pixel >> 16 & 255;
					G = pixel >> 8 & 255;
					B = pixel & 255;

					// Scales alpha to at most 96 and makes the colour black: 255 gives 96, and 128
					// gives 12288 / 255 = 48.
					A = A * 96 / 255;
					R = 0;
					G = 0;
					B = 0;

					d[i] = A << 24 | R << 16 | G << 8 | B;
				}
			}

			Pointer.PutInt32(data.Scan0, d);
			b.UnlockBits(data);
		}
		public static void ColorFade(Bitmap b, ImagingFade m, Color c_from, Color c_to) {
			int width = b.Size.Width;
			int height = b.Size.Height;
			Point center = new Point(width / 2, height / 2);
			// This is the squared radius of the largest circle centred in the image, and is
			// compared against squared distances, so no square root is needed.
			int distance = Math.Min(center.X, center.Y) * Math.Min(center.X, center.Y);
			BitmapData data = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			// The existing pixels are never read; the whole image is replaced by an opaque
			// gradient, and the alpha of both colours is ignored.
			int[] d = new int[width * height];
			int y, x, i, A, R, G, B;
			for (y=0; y<height; y+=1) {
				for (x=0; x<width; x+=1) {
					i = y * width + x;
					A = 255;
					R = 0;
					G = 0;
					B = 0;

					switch (m) {
					case ImagingFade.Vertical:
						// The first row gets c_from and the last row gets c_to, with the rows
						// between interpolated and truncated.
						R = c_from.R + (c_to.R - c_from.R) * y / (height - 1);
						G = c_from.G + (c_to.G - c_from.G) * y / (height - 1);
						B = c_from.B + (c_to.B - c_from.B) * y / (height - 1);
						break;
					case ImagingFade.Horizontal:
						R = c_from.R + (c_to.R - c_from.R) * x / (width  - 1);
						G = c_from.G + (c_to.G - c_from.G) * x / (width  - 1);
						B = c_from.B + (c_to.B - c_from.B) * x / (width  - 1);
						break;
					case ImagingFade.Radial:
						// Past the circle the squared distance is held at the radius. For 100x60,
						// centre (50,30) and distance 900, the centre gets c_from and every pixel
						// 30 or more away gets c_to.
						int p = Math.Min(distance, (x-center.X) * (x-center.X) + (y-center.Y) * (y-center.Y));
						R = c_from.R + (c_to.R - c_from.R) * p / distance;
						G = c_from.G + (c_to.G - c_from.G) * p / distance;
						B = c_from.B + (c_to.B - c_from.B) * p / distance;
						break;
					}

					d[i] = A << 24 | R << 16 | G << 8 | B;
				}
			}

			Pointer.PutInt32(data.Scan0, d);
			b.UnlockBits(data);
		}
		public static void AlphaFade(Bitmap b, ImagingFade m, int a_from, int a_to) {
			// Out-of-range inputs are clamped, so 300 acts as 255 and -5 as 0.
			int alphaFrom = Math.Min(255, Math.Max(0, a_from));
			int alphaTo = Math.Min(255, Math.Max(0, a_to));
			int width = b.Size.Width;
			int height = b.Size.Height;
			Point center = new Point(width / 2, height / 2);
			int distance = Math.Min(center.X, center.Y) * Math.Min(center.X, center.Y);
			BitmapData data = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			int[] s = (int[]) Pointer.GetInt32(data.Scan0, width * height);
			int[] d = new int[width * height];
			int y, x, i, a, R, G, B;
			for (y=0; y<height; y+=1) {
				for (x=0; x<width; x+=1) {
					i = y * width + x;
					a = s[i];
					R = a >> 16 & 255;
					G = a >> 8 & 255;
					B = a & 255;
					a = a >> 24 & 255;

					// Fully transparent pixels keep alpha 0, so the fade only reshapes what is
					// already visible; colour channels always pass through unchanged.
					if (a > 0) {
						switch (m) {
						case ImagingFade.Vertical:
							a = alphaFrom + (alphaTo - alphaFrom) * y / (height - 1);
							break;
						case ImagingFade.Horizontal:
							a = alphaFrom + (alphaTo - alphaFrom) * x / (width - 1);
							break;
						case ImagingFade.Radial:
							int p = Math.Min(distance, (x-center.X) * (x-center.X) + (y-center.Y) * (y-center.Y));
							a = alphaFrom + (alphaTo - alphaFrom) * p / distance;
							break;
						}
					}

					d[i] = a << 24 | R << 16 | G << 8 | B;
				}
			}

			Pointer.PutInt32(data.Scan0, d);
			b.UnlockBits(data);
		}
		/// <summary>
		/// Returns a new bitmap holding the smallest rectangle that covers every pixel which is not
		/// fully transparent and whose RGB differs from c; the alpha of c is not compared. The
		/// source is left unchanged.
		/// </summary>
		public static Bitmap AutoCrop(Bitmap b, Color c) {
			int width = b.Size.Width;
			int height = b.Size.Height;
			BitmapData data = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			int[] s = (int[]) Pointer.GetInt32(data.Scan0, width * height);
			b.UnlockBits(data);
			Rectangle bounds = Rectangle.Empty;
			bool isEmpty = true;

			int y, x, i, A, R, G, B;
			for (y=0; y<height; y+=1) {
				for (x=0; x<width; x+=1) {
					i = y * width + x;
					A = s[i] >> 24 & 255;
					if (A > 0) {
						R = s[i] >> 16 & 255;
						G = s[i] >> 8 & 255;
						B = s[i] & 255;

						// The rectangle starts at the first matching pixel and grows to take in
						// later ones; matches at (3,2) and (7,5) give X=3, Y=2, Width=5, Height=4.
						if (R != c.R || G != c.G || B != c.B) {
							if (!isEmpty) {
								if (x < bounds.X) {
									bounds.Width += bounds.X - x;
									bounds.X = x;
								}
								if (x > bounds.X + bounds.Width - 1) {
									bounds.Width = x - bounds.X + 1;
								}
								if (y < bounds.Y) {
									bounds.Height += bounds.Y - y;
									bounds.Y = y;
								}
								if (y > bounds.Y + bounds.Height - 1) {
									bounds.Height = y - bounds.Y + 1;
								}
							} else {
								bounds.X = x;
								bounds.Y = y;
								bounds.Width = 1;
								bounds.Height = 1;
								isEmpty = false;
							}
						}
					}
				}
			}

			// An image with no matching pixel throws instead of returning an empty bitmap.
			if (isEmpty) {
				throw new Exception("Library.Imaging.AutoCrop - Image empty.");
			}

			// The result keeps the source pixel format, except that an indexed source gives a 32bpp ARGB result.
			Bitmap result = new Bitmap(bounds.Width, bounds.Height, (b.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : b.PixelFormat);
			Graphics g = Graphics.FromImage(result);
			g.DrawImage(b, new Rectangle(0, 0, bounds.Width, bounds.Height), bounds.X, bounds.Y, bounds.Width, bounds.Height, GraphicsUnit.Pixel);
			g.Dispose();
			return result;
		}
		public static int CRC16(Bitmap b) {
			BitmapData data = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			// Each pixel is four bytes in 32bpp ARGB, so the checksum covers width * height * 4
			// bytes.
			int length = b.Size.Width * b.Size.Height * 4;
			byte[] s = (byte[]) Pointer.GetByte(data.Scan0, length);
			b.UnlockBits(data);

			CRC16 c = new CRC16();
			// The checksum object is used in the order Start, DoData, Stop, and CRC is read only
			// after Stop.
			c.Start();
			c.DoData(s, length);
			c.Stop();
			return c.CRC;
		}
		/// <summary>
		/// Covers the same bytes as CRC16, but the result is returned as a long.
		/// </summary>
		public static long CRC32(Bitmap b) {
			BitmapData data = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			int length = b.Size.Width * b.Size.Height * 4;
			byte[] s = (byte[]) Pointer.GetByte(data.Scan0, length);
			b.UnlockBits(data);

			CRC32 c = new CRC32();
			c.Start();
			c.DoData(s, length);
			c.Stop();
			return c.CRC;
		}
	};
};
