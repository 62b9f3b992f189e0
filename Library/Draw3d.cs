// STAND-IN: Draw3d stands in for the 3-D renderer that Graph drew its charts with (a native
// OpenGL-style renderer into an off-screen bitmap: matrix stack, lit solids, outline text). It is
// not rebuilt. This plain stand-in keeps the renderer's calls and its conventions (model units,
// rotations in degrees applied as a matrix stack, colours packed 0x00BBGGRR, the bitmap handed
// back by handle) and draws each solid as flat GDI+ polygons: every face is projected without
// perspective, shaded by its angle to the light, and painted far to near.

using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace Library {

	/// <summary>
	/// A point or a size in the renderer's model units.
	/// </summary>
	public class Vector3d {

		public float X, Y, Z;

		public Vector3d() {
		}

		public Vector3d(float x, float y, float z) {
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3d(float[] v) {
			X = v[0];
			Y = v[1];
			Z = v[2];
		}

	}

	/// <summary>
	/// A rotation by Angle degrees about the axis (X, Y, Z), counter-clockwise looking down the
	/// axis. In a list, as on a matrix stack, the last rotation is applied to a point first.
	/// </summary>
	public class Rotate3d {

		public float Angle, X, Y, Z;

		public Rotate3d(float angle, float x, float y, float z) {
			Angle = angle;
			X = x;
			Y = y;
			Z = z;
		}

	}

	public class Draw3d {

		// A 3x4 affine matrix: rows are x, y, z; column 3 is the translation.
		private class Matrix3d {

			public double[,] m = new double[3, 4];

			public static Matrix3d Identity() {
				Matrix3d a = new Matrix3d();
				a.m[0, 0] = 1;
				a.m[1, 1] = 1;
				a.m[2, 2] = 1;
				return a;
			}

			public static Matrix3d Rotation(Rotate3d r) {
				Matrix3d a = Identity();
				double len = Math.Sqrt(r.X * r.X + r.Y * r.Y + r.Z * r.Z);
				if (len == 0) {
					return a;
				}
				double x = r.X / len, y = r.Y / len, z = r.Z / len;
				double t = r.Angle * Math.PI / 180;
				double c = Math.Cos(t), s = Math.Sin(t), k = 1 - c;
				a.m[0, 0] = x * x * k + c;
				a.m[0, 1] = x * y * k - z * s;
				a.m[0, 2] = x * z * k + y * s;
				a.m[1, 0] = y * x * k + z * s;
				a.m[1, 1] = y * y * k + c;
				a.m[1, 2] = y * z * k - x * s;
				a.m[2, 0] = z * x * k - y * s;
				a.m[2, 1] = z * y * k + x * s;
				a.m[2, 2] = z * z * k + c;
				return a;
			}

			public static Matrix3d Rotations(ArrayList list) {
				Matrix3d a = Identity();
				if (list != null) {
					foreach (Rotate3d r in list) {
						a = a.Times(Rotation(r));
					}
				}
				return a;
			}

			public Matrix3d Times(Matrix3d b) {
				Matrix3d a = new Matrix3d();
				for (int i = 0; i < 3; i++) {
					for (int j = 0; j < 4; j++) {
						double v = 0;
						for (int k = 0; k < 3; k++) {
							v += m[i, k] * b.m[k, j];
						}
						if (j == 3) {
							v += m[i, 3];
						}
						a.m[i, j] = v;
					}
				}
				return a;
			}

			public double[] Apply(double x, double y, double z) {
				return new double[] {
					m[0, 0] * x + m[0, 1] * y + m[0, 2] * z + m[0, 3],
					m[1, 0] * x + m[1, 1] * y + m[1, 2] * z + m[1, 3],
					m[2, 0] * x + m[2, 1] * y + m[2, 2] * z + m[2, 3] };
			}

		}

		// One thing to paint: a filled face, a line or a text, at its depth.
		private class Item {
			public double depth;
			public PointF[] points;
			public Color color;
			public float width;		// line width in pixels; 0 for a face
			public string text;		// text at points[0] (its lower left corner)
			public float size;		// text height in pixels
		}

		private Bitmap b_draw;
		private IntPtr h_bitmap;
		private Matrix3d m_view;
		private Matrix3d m_model;
		private Stack s_model;
		private double[] v_light;
		private Color c_mask;
		private float x_scale, y_scale;
		private int x_size, y_size;
		private ArrayList l_item;
		private FontFamily f_family;

		public Draw3d() {
			b_draw = null;
			h_bitmap = IntPtr.Zero;
			s_model = new Stack();
			l_item = new ArrayList();
			f_family = FontFamily.GenericSansSerif;
		}

		public void BitmapNew(int xsize, int ysize) {
			BitmapDelete();
			x_size = Math.Max(1, xsize);
			y_size = Math.Max(1, ysize);
			b_draw = new Bitmap(x_size, y_size);
		}

		/// <summary>
		/// The rendered bitmap as a GDI bitmap handle (Image.FromHbitmap reads it); made at
		/// RenderStop, freed by BitmapDelete.
		/// </summary>
		public IntPtr BitmapHandle {
			get {
				return h_bitmap;
			}
		}

		public void BitmapDelete() {
			if (h_bitmap != IntPtr.Zero) {
				// Under Mono the handle is a GDI+ image of libgdiplus; on Windows a GDI object.
				if (Environment.OSVersion.Platform == PlatformID.Unix) {
					GdipDisposeImage(h_bitmap);
				} else {
					DeleteObject(h_bitmap);
				}
				h_bitmap = IntPtr.Zero;
			}
			if (b_draw != null) {
				b_draw.Dispose();
				b_draw = null;
			}
		}

		/// <summary>
		/// Starts a scene: the model volume (its size maps onto the whole bitmap, centred on the
		/// origin), the view and light rotations, and the mask colour the bitmap is cleared to.
		/// </summary>
		public void RenderStart(Vector3d size, ArrayList rr_view, ArrayList rr_light, int mask) {
			c_mask = MakeColor(mask);
			x_scale = x_size / Math.Max(1f, size.X);
			y_scale = y_size / Math.Max(1f, size.Y);
			m_view = Matrix3d.Rotations(rr_view);
			m_model = Matrix3d.Identity();
			s_model.Clear();
			l_item.Clear();
			// The light shines along -Z (from the viewer) turned by the light rotations.
			Matrix3d m_light = Matrix3d.Rotations(rr_light);
			v_light = Normal(m_light.Apply(0, 0, 1));
		}

		/// <summary>
		/// Paints the scene far to near into the bitmap and makes its handle.
		/// </summary>
		public void RenderStop() {

			Graphics g = Graphics.FromImage(b_draw);
			g.Clear(c_mask);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = TextRenderingHint.AntiAlias;

			// Stable sort by depth: items at one depth keep the order they were drawn in.
			Item[] all = (Item[])l_item.ToArray(typeof(Item));
			int[] order = new int[all.Length];
			double[] keys = new double[all.Length];
			for (int i = 0; i < all.Length; i++) {
				order[i] = i;
				keys[i] = all[i].depth;
			}
			Array.Sort(order, delegate (int a, int b) {
				int c = keys[a].CompareTo(keys[b]);
				return c != 0 ? c : a.CompareTo(b);
			});

			foreach (int i in order) {
				Item t = all[i];
				if (t.text != null) {
					Font f = new Font(f_family, Math.Max(1f, t.size), GraphicsUnit.Pixel);
					Brush b = new SolidBrush(t.color);
					g.DrawString(t.text, f, b, t.points[0].X, t.points[0].Y - t.size, StringFormat.GenericTypographic);
					b.Dispose();
					f.Dispose();
				} else if (t.width > 0) {
					Pen p = new Pen(t.color, t.width);
					p.StartCap = LineCap.Round;
					p.EndCap = LineCap.Round;
					g.DrawLines(p, t.points);
					p.Dispose();
				} else {
					Brush b = new SolidBrush(t.color);
					g.FillPolygon(b, t.points);
					b.Dispose();
				}
			}

			g.Dispose();
			l_item.Clear();

			h_bitmap = b_draw.GetHbitmap();
		}

		public void MatrixPush(Vector3d move, ArrayList rotate, Vector3d scale) {
			s_model.Push(m_model);
			Matrix3d a = Matrix3d.Identity();
			a.m[0, 3] = move.X;
			a.m[1, 3] = move.Y;
			a.m[2, 3] = move.Z;
			a = a.Times(Matrix3d.Rotations(rotate));
			Matrix3d s = Matrix3d.Identity();
			s.m[0, 0] = scale.X;
			s.m[1, 1] = scale.Y;
			s.m[2, 2] = scale.Z;
			m_model = m_model.Times(a.Times(s));
		}

		public void MatrixPull() {
			if (s_model.Count > 0) {
				m_model = (Matrix3d)s_model.Pop();
			}
		}

		/// <summary>
		/// The font of the text calls. The stand-in takes the family of the GDI font when it can
		/// be read and keeps a sans-serif one otherwise; the outline deviation is not used.
		/// </summary>
		public void TextFont(IntPtr hfont, float deviation) {
			try {
				Font f = Font.FromHfont(hfont);
				f_family = f.FontFamily;
			} catch (Exception) {
				f_family = FontFamily.GenericSansSerif;
			}
		}

		/// <summary>
		/// Text of the given height in model units, its lower left corner at the point; it faces
		/// the viewer.
		/// </summary>
		public void DrawString(Vector3d at, int size, int color, string text) {
			if (text == null || text.Length == 0) {
				return;
			}
			double[] v = View(at.X, at.Y, at.Z);
			Item t = new Item();
			t.depth = v[2];
			t.points = new PointF[] { Screen(v) };
			t.color = MakeColor(color);
			t.text = text;
			t.size = size * y_scale;
			l_item.Add(t);
		}

		public void DrawLine(Vector3d from, Vector3d to, int width, int color) {
			double[] a = View(from.X, from.Y, from.Z);
			double[] b = View(to.X, to.Y, to.Z);
			Item t = new Item();
			// A line (a grid line on the walls) is painted at its far end, behind the solids.
			t.depth = Math.Min(a[2], b[2]);
			t.points = new PointF[] { Screen(a), Screen(b) };
			t.color = MakeColor(color);
			t.width = Math.Max(1f, width);
			l_item.Add(t);
		}

		/// <summary>
		/// A flat polygon through the points, in order.
		/// </summary>
		public void DrawPolygon(ArrayList points, int color) {
			if (points == null || points.Count < 3) {
				return;
			}
			double[][] v = new double[points.Count][];
			for (int i = 0; i < points.Count; i++) {
				Vector3d p = (Vector3d)points[i];
				v[i] = View(p.X, p.Y, p.Z);
			}
			Face(v, MakeColor(color));
		}

		/// <summary>
		/// A box of the given size centred on the point.
		/// </summary>
		public void DrawCube(Vector3d centre, ArrayList rotate, Vector3d size, int color, int style) {
			PushSolid(centre, rotate);
			float x = size.X / 2, y = size.Y / 2, z = size.Z / 2;
			double[][] c = new double[8][];
			for (int i = 0; i < 8; i++) {
				c[i] = View((i & 1) == 0 ? -x : x, (i & 2) == 0 ? -y : y, (i & 4) == 0 ? -z : z);
			}
			Color col = MakeColor(color);
			int[][] faces = new int[][] {
				new int[] { 0, 1, 3, 2 }, new int[] { 4, 5, 7, 6 },
				new int[] { 0, 1, 5, 4 }, new int[] { 2, 3, 7, 6 },
				new int[] { 0, 2, 6, 4 }, new int[] { 1, 3, 7, 5 } };
			foreach (int[] f in faces) {
				Face(new double[][] { c[f[0]], c[f[1]], c[f[2]], c[f[3]] }, col);
			}
			MatrixPull();
		}

		/// <summary>
		/// A ball of the given radius: a shaded disc.
		/// </summary>
		public void DrawSphere(Vector3d centre, float radius, int slices, int stacks, int color) {
			double[] v = View(centre.X, centre.Y, centre.Z);
			PointF p = Screen(v);
			float rx = radius * x_scale, ry = radius * y_scale;
			int n = Math.Max(8, slices);
			PointF[] ring = new PointF[n];
			for (int i = 0; i < n; i++) {
				double a = Math.PI * 2 * i / n;
				ring[i] = new PointF(p.X + (float)(rx * Math.Cos(a)), p.Y + (float)(ry * Math.Sin(a)));
			}
			Item t = new Item();
			t.depth = v[2] + radius;
			t.points = ring;
			t.color = Shade(MakeColor(color), 1.0);
			l_item.Add(t);
		}

		/// <summary>
		/// A rod of the given length along the local X axis, centred on the point and turned by
		/// the rotations; radius from r_from at one end to r_to at the other.
		/// </summary>
		public void DrawCylinder(Vector3d centre, ArrayList rotate, float r_from, float r_to, float length, int slices, int color, int style) {
			PushSolid(centre, rotate);
			double[] a = View(-length / 2, 0, 0);
			double[] b = View(+length / 2, 0, 0);
			MatrixPull();
			PointF pa = Screen(a), pb = Screen(b);
			double dx = pb.X - pa.X, dy = pb.Y - pa.Y;
			double len = Math.Sqrt(dx * dx + dy * dy);
			if (len == 0) {
				return;
			}
			// The rod's outline on screen: a quadrilateral as wide as its diameter.
			double nx = -dy / len, ny = dx / len;
			double wa = r_from * y_scale, wb = r_to * y_scale;
			Item t = new Item();
			t.depth = Math.Max(a[2], b[2]);
			t.points = new PointF[] {
				new PointF((float)(pa.X + nx * wa), (float)(pa.Y + ny * wa)),
				new PointF((float)(pb.X + nx * wb), (float)(pb.Y + ny * wb)),
				new PointF((float)(pb.X - nx * wb), (float)(pb.Y - ny * wb)),
				new PointF((float)(pa.X - nx * wa), (float)(pa.Y - ny * wa)) };
			t.color = Shade(MakeColor(color), 0.9);
			l_item.Add(t);
		}

		/// <summary>
		/// A pie wedge lying flat: outer radius, height, from angle a1 to a2 (radians, measured
		/// from +Z toward +X), cut in up to the given number of slices for a full turn.
		/// </summary>
		public void DrawWedge(Vector3d centre, ArrayList rotate, float radius, float height, float a1, float a2, int slices, int color, int style) {
			PushSolid(centre, rotate);
			int n = Math.Max(1, (int)Math.Ceiling(Math.Max(1, slices) * (a2 - a1) / (Math.PI * 2)));
			float h = height / 2;
			double[][] top = new double[n + 1][];
			double[][] bottom = new double[n + 1][];
			for (int i = 0; i <= n; i++) {
				double a = a1 + (a2 - a1) * i / n;
				float x = (float)(radius * Math.Sin(a)), z = (float)(radius * Math.Cos(a));
				top[i] = View(x, h, z);
				bottom[i] = View(x, -h, z);
			}
			double[] c_top = View(0, h, 0);
			double[] c_bottom = View(0, -h, 0);
			MatrixPull();
			Color col = MakeColor(color);
			for (int i = 0; i < n; i++) {
				Face(new double[][] { bottom[i], bottom[i + 1], top[i + 1], top[i] }, col);
			}
			Face(new double[][] { c_bottom, bottom[0], top[0], c_top }, col);
			Face(new double[][] { c_bottom, bottom[n], top[n], c_top }, col);
			double[][] cap = new double[n + 2][];
			cap[0] = c_top;
			for (int i = 0; i <= n; i++) {
				cap[i + 1] = top[i];
			}
			Face(cap, col);
		}

		// === utilities

		private void PushSolid(Vector3d centre, ArrayList rotate) {
			MatrixPush(centre, rotate, new Vector3d(1, 1, 1));
		}

		// Model point to view space (x right, y up, z toward the viewer).
		private double[] View(double x, double y, double z) {
			double[] a = m_model.Apply(x, y, z);
			return m_view.Apply(a[0], a[1], a[2]);
		}

		private PointF Screen(double[] v) {
			return new PointF((float)(x_size / 2.0 + v[0] * x_scale), (float)(y_size / 2.0 - v[1] * y_scale));
		}

		private void Face(double[][] v, Color color) {
			int n = v.Length;
			// Newell's normal of the face, in view space.
			double nx = 0, ny = 0, nz = 0, depth = 0;
			for (int i = 0; i < n; i++) {
				double[] a = v[i], b = v[(i + 1) % n];
				nx += (a[1] - b[1]) * (a[2] + b[2]);
				ny += (a[2] - b[2]) * (a[0] + b[0]);
				nz += (a[0] - b[0]) * (a[1] + b[1]);
				depth += a[2];
			}
			double[] normal = Normal(new double[] { nx, ny, nz });
			double light = Math.Abs(normal[0] * v_light[0] + normal[1] * v_light[1] + normal[2] * v_light[2]);
			Item t = new Item();
			t.depth = depth / n;
			t.points = new PointF[n];
			for (int i = 0; i < n; i++) {
				t.points[i] = Screen(v[i]);
			}
			t.color = Shade(color, light);
			l_item.Add(t);
		}

		private static double[] Normal(double[] v) {
			double len = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
			if (len == 0) {
				return new double[] { 0, 0, 1 };
			}
			return new double[] { v[0] / len, v[1] / len, v[2] / len };
		}

		// Ambient 40% plus 60% of the light falling square on the face.
		private Color Shade(Color c, double light) {
			double k = 0.4 + 0.6 * Math.Max(0, Math.Min(1, light));
			Color s = Color.FromArgb((int)(c.R * k), (int)(c.G * k), (int)(c.B * k));
			// A shade equal to the mask would turn transparent: nudge it off.
			if (s.R == c_mask.R && s.G == c_mask.G && s.B == c_mask.B) {
				s = Color.FromArgb(s.R ^ 1, s.G, s.B);
			}
			return s;
		}

		private static Color MakeColor(int c) {
			return Color.FromArgb(c & 0xFF, (c >> 8) & 0xFF, (c >> 16) & 0xFF);
		}

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr handle);

		[DllImport("gdiplus.dll")]
		private static extern int GdipDisposeImage(IntPtr image);

	}

}
