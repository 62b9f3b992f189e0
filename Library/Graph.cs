/*
 * Holds the contents of a chart and renders it to a bitmap: column labels, row (value-axis)
 * labels, indexed data series, pie wedges, and display settings such as backdrop, wallpaper, view
 * and light angles, colours and title. Callers fill the lists through ColumnAdd, RowAdd, DataAdd
 * with SetValue, or WedgeAdd with SetShare and SetTag, and may use AutoColumn or PeekRow to choose
 * labels; Draw then paints backdrop and wallpaper with GDI+, builds a 3D scene with Draw3d,
 * overlays the rendered image and finally paints title and legend. If any wedge exists, Draw draws
 * only the pie and ignores columns, rows and series. FileOut writes every setting as a byte-tagged
 * record, and FileIn resets and replays those records through the same public methods, so loading
 * applies the same checks and clamps as calls made in code. Text sizes are measured once, with the
 * shared f_text font, when labels and tags are added.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Text;

using Library;

namespace Library {

	public partial class Graph {

		// === protected types

		protected class GraphHead : FileHead {

			/// <summary>
			/// One instance is written at the start of every file by FileOut, and one is passed to
			/// Test in FileIn before any record is read, so both sides use the same name and the
			/// numbers 1 and 0.
			/// </summary>
			public GraphHead() : base("Graph", (byte)1, (byte)0) {
			}

		}

		/// <summary>
		/// One row of the legend: the text that PaintLegend prints and the colour of its swatch.
		/// PaintLegend builds these from the wedges or, when there are none, from the data series.
		/// </summary>
		protected class GraphLegend {

			public string		ID;			// id string
			public Color		c_draw;		// color to draw

			public GraphLegend(string ID, Color c_draw) {
				this.ID = ID;
				this.c_draw = c_draw;
			}

		}

		// === protected data -- title details

		protected class MyTitle {

			/// <summary>
			/// Lines are painted top to bottom, one line height apart. An empty string still takes
			/// up a line.
			/// </summary>
			public string[]		text;			// array of text strings
			/// <summary>
			/// Line height as a fraction of the visible height, clamped by TitleText to 0.05..0.2.
			/// For example, 0.1 on a 600 pixel image gives 60 pixel lines in PaintTitle.
			/// </summary>
			public float		s_text;			// scale of text strings

			public MyTitle() {
				Reset();
			}

			public void Reset() {
				text = new string[0];
				s_text = 0f;
			}

		}

		// === protected data -- clip details

		protected class MyClip {

			/// <summary>
			/// Mode 0 is off and mode 1 is on. Draw reads index_min and index_max only in mode 1,
			/// where they narrow the x range plotted for each series.
			/// </summary>
			public int			mode;			// mode
			public int			index_min;		// minimum index
			public int			index_max;		// maximum index

			public MyClip() {
				Reset();
			}

			public void Reset() {
				mode = 0;
				index_min = 0;
				index_max = 0;
			}

		}

		// === protected data -- backdrop details

		protected class MyBack {

			/// <summary>
			/// Mode 0 paints nothing, mode 1 fills with c_from, and mode 2 fades from c_from at the
			/// top to c_to at the bottom.
			/// </summary>
			public int			mode;			// mode
			public Color		c_from;			// from color
			public Color		c_to;			// to color

			public MyBack() {
				Reset();
			}

			public void Reset() {
				mode = 0;
				c_from = Color.Black;			// from color
				c_to = Color.Black;				// fade color
			}

			/// <summary>
			/// Paints into a work bitmap the size of the visible area, then copies it to g_draw at
			/// the origin in one DrawImage call.
			/// </summary>
			public void Paint(Graphics g_draw) {

				if (mode == 0) {
					return;
				}

				// get visible size of graphics, create given size of work bitmap

				int vx_size = System.Convert.ToInt32(g_draw.VisibleClipBounds.Width);
				int vy_size = System.Convert.ToInt32(g_draw.VisibleClipBounds.Height);

				// VisibleClipBounds is converted to whole pixels, so the work bitmap matches the
				// target's visible area.
				Bitmap b_draw = new Bitmap(vx_size, vy_size);

				// get and fill drawing graphics using mode

				Graphics g = Graphics.FromImage(b_draw);

				switch (mode) {

					case 1:
						// solid mode, back-fill with solid color
						Brush b_fill_1 = new SolidBrush(c_from);
						g.FillRectangle(b_fill_1, 0, 0, vx_size, vy_size);
						b_fill_1.Dispose();
						break;

					case 2:
						// fade mode, back-fill with fade color

						// set fade values

						int i_scale = 48;								// fade scaling
						// The fade is made of 48 horizontal bands. The first 2 bands use c_from
						// and the last 2 use c_to, so each end has a solid strip.
						int i_margin = 2;								// scaling margin

						// With 48 bands and a margin of 2 this is 44. For bands 2..45, j runs
						// 0..43, so the blend starts exactly at c_from and stops one step short of
						// c_to. Bands 46 and 47 reach j = 44 and 45 and take c_to.
						int i_scale_margin = i_scale - i_margin * 2;	// calculator

						// These differences may be negative. Integer multiply-then-divide below
						// keeps each channel between the two end values. For example, a red
						// channel going from 0 to 48 at j = 22 gives 0 + 48 * 22 / 44 = 24.
						int r_dif = c_to.R - c_from.R;
						int g_dif = c_to.G - c_from.G;
						int b_dif = c_to.B - c_from.B;

						for (int i = 0; i < i_scale; i++) {

							// calculate fade color

							Color c_draw = Color.Empty;

							if (i < i_margin) {

								c_draw = c_from;

							} else {

								int j = i - i_margin;

								if (j < i_scale_margin) {

									c_draw = Color.FromArgb(
										c_from.R + r_dif * j / i_scale_margin,
										c_from.G + g_dif * j / i_scale_margin,
										c_from.B + b_dif * j / i_scale_margin);

								} else {

									c_draw = c_to;

								}

							}

							// fill with brush

							Brush b_fill_2 = new SolidBrush(c_draw);
							// Band tops come from integer division, so adjacent tops can differ by
							// one pixel more than the band height. The +1 closes that gap. For a
							// height of 600, the tops are 0, 12, 25, 37… and each band is 13
							// pixels tall.
							g.FillRectangle(b_fill_2, 0, vy_size * i / i_scale, vx_size, vy_size / i_scale + 1);
							b_fill_2.Dispose();


						}

						break;

				}

				// dispose graphics, paint and dispose drawing bitmap

				g.Dispose();
				// The work graphics is disposed before the bitmap is drawn, so everything drawn on
				// it is in b_draw.
				g_draw.DrawImage(b_draw, 0, 0);
				b_draw.Dispose();

			}

		}

		// === protected data -- wallpaper details

		protected class MyPaper {

			/// <summary>
			/// Mode 0 is off, 1 centres the image, 2 tiles it and 3 stretches it. Paint also does
			/// nothing while no bitmap is set.
			/// </summary>
			public int			mode;			// mode
			/// <summary>
			/// Owned by this instance. The b_paper setter disposes the previous bitmap before
			/// storing a new one, and the finalizer disposes the last one.
			/// </summary>
			private Bitmap		b_draw;			// drawing bitmap

			public MyPaper() {
				Reset();
			}

			~MyPaper() {
				if (b_draw != null) {
					b_draw.Dispose();
				}
			}

			public void Reset() {
				mode = 0;						// mode
				// Assigning through the property, not the field, disposes any bitmap already held.
				b_paper = null;					// draw bitmap
			}

			/// <summary>
			/// Getter and setter work on the same bitmap as b_draw. Setting a bitmap hands it to
			/// this instance, which will dispose it on the next assignment or on Reset.
			/// </summary>
			public Bitmap b_paper {
				get {
					return b_draw;
				}
				set {
					if (b_draw != null) {
						b_draw.Dispose();
					}
					b_draw = value;
				}
			}

			public void Paint(Graphics g_draw) {

				if (mode == 0 || b_draw == null) {
					return;
				}

				// get visible size of graphics

				int vx_size = System.Convert.ToInt32(g_draw.VisibleClipBounds.Width);
				int vy_size = System.Convert.ToInt32(g_draw.VisibleClipBounds.Height);

				// get drawing style, do draw

				switch (mode) {

					case 1:

						// centre mode, center image horizontally and vertically

						int x_start = (vx_size - b_draw.Width) / 2;
						int y_start = (vy_size - b_draw.Height) / 2;

						g_draw.DrawImage(b_draw, x_start, y_start);
						break;

					case 2:

						// wrap mode, tile graph across and down

						int x_pos = 0;
						int y_pos = 0;

						// The do-while always draws at least one tile at the origin. It then moves
						// right one image width at a time and, once x reaches the visible width,
						// returns to 0 and moves down one image height until y passes the visible
						// height.
						do {

							g_draw.DrawImage(b_draw, x_pos, y_pos);

							// b_paper returns b_draw, so this is the same width used for the tile.
							x_pos += b_paper.Width;

							if (x_pos >= vx_size) {

								x_pos = 0;
								y_pos += b_draw.Height;

							}

						} while (y_pos < vy_size);

						break;

					case 3:

						// fit mode, stretch bitmap to bounds

						g_draw.DrawImage(b_draw, 0, 0, vx_size, vy_size);
						break;

				}

			}

		}

		// === protected data -- column details

		protected class MyColumn {

			/// <summary>
			/// Integer x index that this label marks. l_column is kept in ascending index order,
			/// and Draw spaces its columns evenly by list position, not by index value.
			/// </summary>
			public int			index;			// index
			public string		text;			// text
			/// <summary>
			/// Pixel size of text in the shared f_text font. It is measured once when the column is
			/// added and used to centre labels and keep them from overlapping.
			/// </summary>
			public Size			s_text;			// size of text

			public MyColumn() {
				index = 0;
				text = string.Empty;
				s_text = Size.Empty;
			}

		}

		// === protected data -- row details

		protected class MyRow {

			/// <summary>
			/// Value on the vertical axis where this label sits. Unlike a column index it is a
			/// double, and it is placed in proportion between the layout's y_min and y_max.
			/// </summary>
			public double		index;			// index
			public string		text;			// text
			public Size			s_text;			// size of text

			public MyRow() {
				index = 0;
				text = string.Empty;
				s_text = Size.Empty;
			}

		}

		// === protected data -- data details

		protected class MyData {

			/// <summary>
			/// Looked up case-insensitively by GetValue, SetValue and DataAdd's duplicate check.
			/// </summary>
			public string		ID;				// id
			public int			index_min;		// index minimum
			public int			index_max;		// index maximum
			/// <summary>
			/// Holds one value per index from index_min to index_max inclusive, stored at offset i
			/// - index_min.
			/// </summary>
			public double[]		data;			// data values
			public Color		c_draw;			// draw color
			/// <summary>
			/// Draw reads 1 as stepped solid shapes between columns, 2 as one block per column, and
			/// 3 as spheres joined by cylinders. DataAdd accepts only these three values.
			/// </summary>
			public int			type;			// diagram type
			/// <summary>
			/// Combination of the data-series option flags, such as OptionStack, OptionMaskPlus,
			/// OptionMaskMinus and OptionAreaPlateau.
			/// </summary>
			public int			option;			// bit-flagged options

			// create constructor

			public MyData(int index_min, int index_max) {
				ID = string.Empty;
				this.index_min = index_min;
				this.index_max = index_max;
				// The array length covers both ends. For example, index_min 3 and index_max 7 give
				// 5 slots, and every value starts at zero.
				data = new double[index_max - index_min + 1];
				for (int i = index_min; i <= index_max; i++) {
					data[i - index_min] = 0;
				}
				c_draw = Color.Black;
				type = 0;
				option = 0;
			}

			// double methods and properties -- data value

			public double Get(int i) {

				// Indexes outside the stored range throw instead of returning zero. Callers that
				// may go past the ends, such as LayoutData, check the range first.
				double Result = 0;

				if (i < index_min || i > index_max) {
					throw new Exception("Library.Graph - Invalid index");
				}

				Result = data[i - index_min];

				return Result;

			}

			public void Set(int i, double d) {
				if (i < index_min || i > index_max) {
					throw new Exception("Library.Graph - Invalid index");
				}
				data[i - index_min] = d;
			}

			// bool method -- test whether to draw based on options

			public bool Draw(int i) {

				// Decides visibility from the value's sign and the option flags. OptionMaskPlus
				// hides positive values, OptionMaskMinus hides negative values, and zero is always
				// drawn. Each flag is tested by comparing the masked bits with the whole flag.
				bool Result = true;

				if (i < index_min || i > index_max) {
					throw new Exception("Library.Graph - Invalid index");
				}

				double d = data[i - index_min];

				if ((option & Graph.OptionMaskPlus) == Graph.OptionMaskPlus && d > 0) {
					Result = false;
				}

				if ((option & Graph.OptionMaskMinus) == Graph.OptionMaskMinus && d < 0) {
					Result = false;
				}

				return Result;

			}

		}

		// === protected data -- wedge details

		protected class MyWedge {

			/// <summary>
			/// Wedges are looked up case-insensitively by ID. The ID is also the text shown for the
			/// wedge in the legend.
			/// </summary>
			public string		ID;				// id
			/// <summary>
			/// Share of the pie. Draw gives the wedge an angle in proportion to this value over the
			/// total, and draws only wedges whose value is greater than zero.
			/// </summary>
			public double		data;			// data value
			public Color		c_draw;			// draw color
			/// <summary>
			/// Only OptionBreakout is tested for wedges. It moves the wedge outward from the
			/// centre.
			/// </summary>
			public int			option;			// bit-flagged options
			public string		tag;			// tag string
			/// <summary>
			/// Measured by SetTag with f_text. Draw uses the width to place the tag on the left
			/// half of the pie.
			/// </summary>
			public Size			s_tag;			// size of tag

			public MyWedge() {
				ID = string.Empty;
				data = 0;
				c_draw = Color.Black;
				option = 0;
				tag = string.Empty;
				s_tag = Size.Empty;
			}

		}

		// === protected data -- point of layout

		protected class LayoutPoint {

			/// <summary>
			/// Bottom and top of this series' segment at one x, as fractions of the layout's y
			/// range: 0 at y_min and 1 at y_max.
			/// </summary>
			public double		n_min, n_max;	// minimum to maximum

			/// <summary>
			/// b is the running base at one x, passed by reference and moved up by data, so the
			/// next series laid out at the same x begins where this one ends. For example, with y
			/// range 0..100, b = 20 and data = 30 gives n_min 0.2 and n_max 0.5 and leaves b at 50.
			/// A negative value swaps the ends so n_min never exceeds n_max.
			/// </summary>
			public LayoutPoint(double y_min, double y_max, ref double b, double data) {

				double a = b;
				b = b + data;
				double c = b;

				if (a > c) {
					double buf = a;
					a = c;
					c = buf;
				}

				n_min = (a - y_min) / (y_max - y_min);
				n_max = (c - y_min) / (y_max - y_min);

			}

		}

		// === protected data -- data of layout

		protected class LayoutData {

			/// <summary>
			/// One LayoutPoint per x from x_min to x_max. GetPoint therefore takes an offset from
			/// x_min, not the x index itself.
			/// </summary>
			public ArrayList	the_points;		// collated points
			public int			index;			// index

			/// <summary>
			/// b holds one running base per x offset and is updated in place, so each LayoutData
			/// constructed with the same array stacks on the previous ones. Indexes outside the
			/// series range add zero, which leaves the base unchanged.
			/// </summary>
			public LayoutData(int x_min, int x_max, double y_min, double y_max, int z_num, MyData d, double[] b) {

				// create array of collated points

				the_points = new ArrayList();

				// Stored one below the depth count passed in. Draw multiplies it by the depth
				// slice to choose how far back this series is drawn.
				index = z_num - 1;

				for (int i = x_min; i <= x_max; i++) {
					double data = 0;
					if (i >= d.index_min && i <= d.index_max) {
						data = d.Get(i);
					}
					the_points.Add(new LayoutPoint(y_min, y_max, ref b[i - x_min], data));
				}

			}

			public LayoutPoint GetPoint(int i) {
				return (LayoutPoint)the_points[i];
			}

		}

		// === protected data -- data of layout

		protected partial class LayoutGraph {

			/// <summary>
			/// Entries follow the order of l_data, so Draw pairs l_data[q] with GetData(q). x_min
			/// is the offset base for GetPoint. Draw skips all plotting when y_min equals y_max.
			/// </summary>
			public ArrayList	the_data;		// all data layouts
			public int			x_min, x_max;	// x minimum and maximum
			public double		y_min, y_max;	// Y minimum and maximum
			/// <summary>
			/// Number of depth slices. Draw divides the core depth by it to get each slice's
			/// thickness.
			/// </summary>
			public int			z_num;			// Z depth

			public LayoutData GetData(int i) {
				return (LayoutData)the_data[i];
			}

		}

		// === public elements

		public object		Tag;				// user's tag

		// === private members

		private ArrayList		l_column;		// column array list
		/// <summary>
		/// l_column and l_row stay in ascending index order, because ColumnAdd and RowAdd insert at
		/// the sorted position and AutoColumn appends ascending indexes. Draw and the label code
		/// rely on that order.
		/// </summary>
		private ArrayList		l_row;			// row array list
		private ArrayList		l_data;			// data array list
		/// <summary>
		/// When this list is not empty, Draw renders only the pie. PaintLegend then lists wedges
		/// instead of data series.
		/// </summary>
		private ArrayList		l_wedge;		// wedge array list

		private MyTitle			title;			// title array
		private PointF			p_title;		// title point
		private PointF			p_legend;		// legend point

		private MyClip			clip;			// clipping region
		private MyBack			back;			// backdrop
		private MyPaper			paper;			// wallpaper
		/// <summary>
		/// Degrees. ViewX and ViewY clamp them, and Draw adds 25 to the Y angle when wedges are
		/// shown.
		/// </summary>
		private PointF			r_view;			// view angles
		private PointF			r_light;		// light angles

		private int				m_label;		// label mode
		private int				m_title;		// title mode
		private int				m_legend;		// legend mode

		private Color			c_mask;			// mask color
		private Color			c_base;			// base color
		private Color			c_label;		// label color
		private Color			c_title;		// title color
		private Color			c_legend;		// legend color
		private Color			c_plate;		// plate color

		/// <summary>
		/// Multiplied by 8 in Draw to get the thickness of lines and spheres in type 3 series.
		/// </summary>
		private float			w_scale;		// line-width scale

		/// <summary>
		/// Arial at 24 pixels, used only to measure label and tag sizes. PaintTitle and PaintLegend
		/// create their own fonts sized to the image.
		/// </summary>
		private Font			f_text;			// text font
		private string			describe;		// description text

		// === options

		public static int		OptionStack			= 0x00000001;
		/// <summary>
		/// Data-series flags tested against MyData.option: OptionStack (declared just above) with
		/// DataAdd's stacking checks, the two masks by MyData.Draw, and OptionAreaPlateau by type 1
		/// drawing.
		/// </summary>
		public static int		OptionMaskPlus		= 0x00000010;
		public static int		OptionMaskMinus		= 0x00000020;
		public static int		OptionAreaPlateau	= 0x00000100;

		/// <summary>
		/// Wedge flag tested against MyWedge.option. Its value is the same as OptionStack, but the
		/// two are never checked against the same field.
		/// </summary>
		public static int		OptionBreakout		= 0x00000001;

		// === construct and destruct

		public Graph() {

			// set defaults

			Tag = null;

			// The lists and helper objects must exist before Reset runs at the end, because Reset
			// clears and configures them. The neutral values set here are then replaced by Reset's
			// defaults.
			l_column = new ArrayList();
			l_row = new ArrayList();
			l_data = new ArrayList();
			l_wedge = new ArrayList();

			title = new MyTitle();
			p_title = PointF.Empty;
			p_legend = PointF.Empty;

			clip = new MyClip();
			back = new MyBack();
			paper = new MyPaper();
			r_view = PointF.Empty;
			r_light = PointF.Empty;

			m_label = 0;
			m_title = 0;
			m_legend = 0;

			c_mask = Color.Empty;
			c_base = Color.Empty;
			c_label = Color.Empty;
			c_title = Color.Empty;
			c_legend = Color.Empty;
			c_plate = Color.Empty;

			w_scale = 0;

			f_text = new Font("Arial", 24, GraphicsUnit.Pixel);
			describe = string.Empty;

			// call utilites

			Reset();

		}

		// === properties

		public float ViewX {
			get {
				return r_view.X;
			}
			// Clamped to -25..+25 degrees, so out-of-range values from code, Layout or a file are
			// limited rather than rejected.
			set {
				float v = value;
				if (v < -25) {
					v = -25;
				}
				if (v > +25) {
					v = +25;
				}
				r_view.X = v;

			}
		}

		public float ViewY {

			get {
				return r_view.Y;
			}
			// Clamped to 0..20 degrees, so the chart is viewed level or from above.
			set {

				float v = value;
				if (v < 0) {
					v = 0;
				}
				if (v > +20) {
					v = +20;
				}
				r_view.Y = v;

			}
		}

		public float LightX {
			get {
				return r_light.X;
			}
			// Clamped to -45..+45 degrees.
			set {
				float v = value;
				if (v < -45) {
					v = -45;
				}
				if (v > +45) {
					v = +45;
				}
				r_light.X = v;
			}
		}

		public float LightY {
			get {
				return r_light.Y;
			}
			// Clamped to -75..-25 degrees, so this light angle is always negative.
			set {
				float v = value;
				if (v < -75) {
					v = -75;
				}
				if (v > -25) {
					v = -25;
				}
				r_light.Y = v;
			}
		}

		public int ModeLabel {
			get {
				return m_label;
			}
			// Only 0, 1 and 2 are stored, and anything else throws. 0 hides axis labels. In Draw,
			// 1 and 2 pick which side the row labels sit on and which guide lines are drawn.
			set {
				int i = value;
				switch (i) {
					case 0:
					case 1:
					case 2:
						m_label = i;
						break;
					default:
						throw new Exception("Library.Graph - Invalid \"ModeLabel\"");
				}
			}
		}

		public int ModeTitle {
			get {
				return m_title;
			}
			// 0 hides the title, 1 draws the text only, and 2 draws it on a plate of ColorOfPlate.
			// Other values throw.
			set {
				int i = value;
				switch (i) {
					case 0:
					case 1:
					case 2:
						m_title = i;
						break;
					default:
						throw new Exception("Library.Graph - Invalid \"ModeTitle\"");
				}
			}
		}

		public int ModeLegend {
			get {
				return m_legend;
			}
			// Same value range as ModeTitle, applied to the legend.
			set {
				int i = value;
				switch (i) {
					case 0:
					case 1:
					case 2:
						m_legend = i;
						break;
					default:
						throw new Exception("Library.Graph - Invalid \"ModeLegend\"");
				}
			}
		}

		/// <summary>
		/// Passed to the renderer, and pixels of this colour in the rendered image are then made
		/// transparent. The backdrop and wallpaper show through wherever this colour appears.
		/// </summary>
		public Color ColorOfMask {
			get {
				return c_mask;
			}
			set {
				c_mask = value;
			}
		}

		public Color ColorOfBase {
			get {
				return c_base;
			}
			set {
				c_base = value;
			}
		}

		public Color ColorOfLabel {
			get {
				return c_label;
			}
			set {
				c_label = value;
			}
		}

		public Color ColorOfTitle {
			get {
				return c_title;
			}
			set {
				c_title = value;
			}
		}

		public Color ColorOfLegend {
			get {
				return c_legend;
			}
			set {
				c_legend = value;
			}
		}

		/// <summary>
		/// Fill for title and legend plates in mode 2. Any colour other than pure black also gets a
		/// drop shadow and black border, and alpha is ignored in that test.
		/// </summary>
		public Color ColorOfPlate {
			get {
				return c_plate;
			}
			set {
				c_plate = value;
			}
		}

		public float LineWidthScale {
			get {
				return w_scale;
			}
			// Clamped to 0.1..10.
			set {
				float v = value;
				if (v < 0.1f) {
					v = 0.1f;
				}
				if (v > 10f) {
					v = 10f;
				}
				w_scale = v;
			}
		}

		public float TitleX {

			get {
				return p_title.X;
			}
			// Horizontal centre of the title plate as a fraction of the image width, clamped to
			// 0..1.
			set {

				float v = value;
				if (v < 0) {
					v = 0;
				}
				if (v > 1) {
					v = 1;
				}
				p_title.X = v;

			}
		}

		public float TitleY {

			get {
				return p_title.Y;
			}
			// Vertical centre of the title plate as a fraction of the image height, clamped to
			// 0..1.
			set {

				float v = value;
				if (v < 0) {
					v = 0;
				}
				if (v > 1) {
					v = 1;
				}
				p_title.Y = v;

			}
		}

		public float LegendX {
			get {
				return p_legend.X;
			}
			// Horizontal centre of the legend plate as a fraction of the image width, clamped to
			// 0..1.
			set {
				float v = value;
				if (v < 0) {
					v = 0;
				}
				if (v > 1) {
					v = 1;
				}
				p_legend.X = v;
			}
		}

		public float LegendY {
			get {
				return p_legend.Y;
			}
			// Vertical centre of the legend plate as a fraction of the image height, clamped to
			// 0..1.
			set {
				float v = value;
				if (v < 0) {
					v = 0;
				}
				if (v > 1) {
					v = 1;
				}
				p_legend.Y = v;
			}
		}

		public string Layout {

			get {

				// create and return string

				string Result = string.Empty;

				// Produces four items, View, Light, Title and Legend, each holding two numbers and
				// separated by '|'. Angles use one decimal place and positions two, as passed to
				// TextForm.SetReal. The setter reads the same shape back.
				Result += "View(" + TextForm.SetReal(r_view.X, 1) + "," + TextForm.SetReal(r_view.Y, 1) + ")";
				Result += "|Light(" + TextForm.SetReal(r_light.X, 1) + "," + TextForm.SetReal(r_light.Y, 1) + ")";
				Result += "|Title(" + TextForm.SetReal(p_title.X, 2) + "," + TextForm.SetReal(p_title.Y, 2) + ")";
				Result += "|Legend(" + TextForm.SetReal(p_legend.X, 2) + "," + TextForm.SetReal(p_legend.Y, 2) + ")";

				return Result;

			}
			set {

				// decode string

				try {

					// An empty or blank string changes nothing. Each item must look like
					// Name(x,y), for example "view(10,5)|Legend(0.9,0.2)". Items are applied in
					// order, so items before one that fails stay applied when the exception is
					// raised.
					string txt = value.Trim();

					if (txt.Length > 0) {

						string[] a = txt.Split('|');

						foreach (string t1 in a) {

							string t2 = t1.Trim();

							if (t2.Length > 0) {

								// select item name and parameter string

								int i = t2.IndexOf('(');
								if (i != -1) {

									int j = t2.IndexOf(')', i + 1);
									// The closing parenthesis must be the last character of the
									// item. Text after it, such as "View(1,2)x", is rejected as a
									// bad format.
									if (j != -1 && j == t2.Length - 1) {

										string t3 = t2.Substring(0, i).Trim();

										if (t3.Length > 0) {

											string t4 = t2.Substring(i + 1, j - i - 1).Trim();

											if (t4.Length > 0) {

												// Names are matched without regard to case, and
												// unknown names are skipped without an error. Values
												// go through the clamping property setters, so
												// out-of-range numbers are limited, not rejected.
												switch (t3.ToUpper()) {

													case "VIEW":
														PointF t5 = PullPointF(t4);
														ViewX = t5.X;
														ViewY = t5.Y;
														break;

													case "LIGHT":
														PointF t6 = PullPointF(t4);
														LightX = t6.X;
														LightY = t6.Y;
														break;

													case "TITLE":
														PointF t7 = PullPointF(t4);
														TitleX = t7.X;
														TitleY = t7.Y;
														break;

													case "LEGEND":
														PointF t8 = PullPointF(t4);
														LegendX = t8.X;
														LegendY = t8.Y;
														break;

												}

											} else {
												throw new Exception("Invalid item parameter.");
											}

										} else {
											throw new Exception("Invalid item name.");
										}

									} else {
										throw new Exception("Invalid item format.");
									}

								} else {
									throw new Exception("Invalid item format.");
								}

							}

						}

					}

				} catch (Exception exc) {
					// Any failure, including number parsing in PullPointF, is rethrown with the
					// inner message inside braces after the "Layout" text.
					throw new Exception("Library.Graph - Invalid \"Layout\" {" + exc.Message + "}");
				}

			}
		}

		public string Description {
			get {
				return describe;
			}
			set {
				describe = value;
			}
		}

		// === diagram methods

		public void Reset() {

			// reset data

			l_column.Clear();
			// Returns every setting to its default and empties all four lists. FileIn calls this
			// first, so any record missing from a file keeps these values.
			l_row.Clear();
			l_data.Clear();
			l_wedge.Clear();

			title.Reset();
			p_title.X = 0.5f;
			p_title.Y = 0.1f;
			p_legend.X = 0.85f;
			p_legend.Y = 0.1f;

			// reset graphics

			clip.Reset();
			back.Reset();
			// The default backdrop is a fade from black to a dark blue, not an empty background.
			back.mode = 2;
			back.c_from = Color.FromArgb(0, 0, 0);
			back.c_to = Color.FromArgb(48, 48, 128);
			paper.Reset();
			r_view.X = -18;
			r_view.Y = +12;
			r_light.X = -45;
			r_light.Y = -60;

			// reset rendering

			m_label = 1;
			m_title = 1;
			m_legend = 1;

			c_mask = Color.FromArgb(0, 0, 0);
			c_base = Color.FromArgb(128, 255, 128);
			c_label = Color.FromArgb(255, 255, 255);
			c_title = Color.FromArgb(255, 255, 255);
			c_legend = Color.FromArgb(255, 255, 255);
			c_plate = Color.FromArgb(128, 128, 128);

			w_scale = 1;

			describe = string.Empty;

		}

		// === column methods

		public ArrayList ColumnGet() {

			// Returns new GraphColumn objects built from index and text, so changing the returned
			// list does not change the chart.
			ArrayList Result = new ArrayList();

			foreach (MyColumn b in l_column) {
				Result.Add(new GraphColumn(b.index, b.text));
			}

			return Result;

		}

		public void ColumnSet(ArrayList list) {
			// Goes through ColumnAdd, so the result is sorted, negative indexes throw, and only
			// the first entry for a repeated index is kept.
			ColumnClear();
			foreach (GraphColumn a in list) {
				ColumnAdd(a.index, a.text);
			}
		}

		public void ColumnClear() {
			l_column.Clear();
		}

		public void ColumnAdd(int index, string text) {

			// Negative indexes are rejected. Any value from zero upward can be added, even one no
			// data series covers.
			if (index < 0) {
				throw new Exception("Library.Graph - Invalid index");
			}

			bool okay = false;
			int count = l_column.Count;
			int p = 0;
			// The loop stops at the first entry with an equal or larger index, so p is the
			// insertion point. For example, with indexes 1, 3 and 5, adding 4 stops at p = 2 and
			// inserts before 5. An equal index returns with no change, so the earlier text is
			// kept.
			for (; p < count; p++) {
				MyColumn t = (MyColumn)l_column[p];
				if (t.index == index) {
					okay = true;
					break;
				}
				if (t.index > index) {
					break;
				}
			}

			if (okay) {
				return;
			}

			MyColumn a = new MyColumn();

			a.index = index;
			a.text = text;
			a.s_text = TextSize(text, f_text);

			l_column.Insert(p, a);
		}

		// === row methods

		public ArrayList RowGet() {

			ArrayList Result = new ArrayList();

			foreach (MyRow b in l_row) {
				Result.Add(new GraphRow(b.index, b.text));
			}

			return Result;

		}

		public void RowSet(ArrayList list) {
			RowClear();
			foreach (GraphRow a in list) {
				RowAdd(a.index, a.text);
			}
		}

		public void RowClear() {
			l_row.Clear();
		}

		public void RowAdd(double index, string text) {

			// Same sorted insert as ColumnAdd but with double values. Negative values are allowed,
			// and a duplicate is only detected on exact equality.
			bool okay = false;
			int count = l_row.Count;
			int p = 0;
			for (; p < count; p++) {
				MyRow t = (MyRow)l_row[p];
				if (t.index == index) {
					okay = true;
					break;
				}
				if (t.index > index) {
					break;
				}
			}

			if (okay) {
				return;
			}

			MyRow a = new MyRow();

			a.index = index;
			a.text = text;
			a.s_text = TextSize(text, f_text);

			l_row.Insert(p, a);

		}

		// === data methods

		public void DataClear() {
			l_data.Clear();
		}

		public void DataAdd(string ID, int index_min, int index_max, Color c_draw, int type) {
			DataAdd(ID, index_min, index_max, c_draw, type, 0);
		}

		public void DataAdd(string ID, int index_min, int index_max, Color c_draw, int type, int option) {

			// index_min must be zero or more and no larger than index_max. A single-index series
			// with both equal is allowed.
			if (index_min < 0 || index_max < index_min) {
				throw new Exception("Library.Graph - Invalid index");
			}

			switch (type) {

				case 1:
				case 2:
				case 3:

					// check duplicate

					bool okay = false;
					// The duplicate check compares IDs without regard to case, so "Sales" and
					// "SALES" clash.
					int count = l_data.Count;

					for (int i = 0; i < count; i++) {
						MyData d = (MyData)l_data[i];
						if (string.Compare(d.ID, ID, true) == 0) {
							okay = true;
							break;
						}
					}

					if (okay) {
						throw new Exception("Library.Graph - Duplicate ID");
					}

					// check stacking option

					if ((option & OptionStack) != 0) {
						if (count == 0) {
							throw new Exception("Library.Graph - Option \"Stack\" not valid for initial data");
						}
						if (type != ((MyData)l_data[count - 1]).type) {
							throw new Exception("Library.Graph - Option \"Stack\" not valid for different types");
						}
					}

					// add to data

					MyData b = new MyData(index_min, index_max);

					b.ID = ID;
					b.c_draw = c_draw;
					b.type = type;
					b.option = option;

					l_data.Add(b);
					break;

				default:
					throw new Exception("Library.Graph - Invalid value");

			}

		}

		/// <summary>
		/// Returns the first series whose ID matches without regard to case. It throws for an
		/// unknown ID, and MyData.Get throws for an index outside the series range.
		/// </summary>
		public double GetValue(string ID, int index) {

			double Result = 0;

			bool miss = true;

			int count = l_data.Count;
			for (int i = 0; i < count; i++) {
				MyData t = (MyData)l_data[i];
				if (string.Compare(t.ID, ID, true) == 0) {
					Result = t.Get(index);
					miss = false;
					break;
				}
			}

			if (miss) {
				throw new Exception("Library.Graph - Invalid ID");
			}

			return Result;

		}

		/// <summary>
		/// Same lookup as GetValue. The value is stored only when the index is inside the series
		/// range, otherwise MyData.Set throws.
		/// </summary>
		public void SetValue(string ID, int index, double data) {

			bool miss = true;

			int count = l_data.Count;
			for (int i = 0; i < count; i++) {
				MyData t = (MyData)l_data[i];
				if (string.Compare(t.ID, ID, true) == 0) {
					t.Set(index, data);
					miss = false;
					break;
				}
			}

			if (miss) {
				throw new Exception("Library.Graph - Invalid ID");
			}

		}

		// === wedge methods

		public void WedgeClear() {
			l_wedge.Clear();
		}

		public void WedgeAdd(string ID, Color c_draw) {
			WedgeAdd(ID, c_draw, 0);
		}

		/// <summary>
		/// A new wedge starts with a share of zero and no tag, so Draw shows nothing for it until
		/// SetShare gives it a positive value.
		/// </summary>
		public void WedgeAdd(string ID, Color c_draw, int option) {

			// check duplicate

			bool okay = false;
			int count = l_wedge.Count;
			for (int i = 0; i < count; i++) {
				MyWedge l = (MyWedge)l_wedge[i];
				if (string.Compare(l.ID, ID, true) == 0) {
					okay = true;
					break;
				}
			}

			if (okay) {
				throw new Exception("Library.Graph - Duplicate ID");
			}

			// add to wedges

			MyWedge a = new MyWedge();

			a.ID = ID;
			a.c_draw = c_draw;
			a.option = option;

			l_wedge.Add(a);

		}

		/// <summary>
		/// Case-insensitive lookup on wedge ID. It throws if no wedge matches.
		/// </summary>
		public double GetShare(string ID) {

			double Result = 0;

			bool miss = true;

			int count = l_wedge.Count;
			for (int i = 0; i < count; i++) {
				MyWedge l = (MyWedge)l_wedge[i];
				if (string.Compare(l.ID, ID, true) == 0) {
					Result = l.data;
					miss = false;
					break;
				}
			}

			if (miss) {
				throw new Exception("Library.Graph - Invalid ID");
			}

			return Result;

		}

		public void SetShare(string ID, double data) {

			bool miss = true;

			int count = l_wedge.Count;
			for (int i = 0; i < count; i++) {
				MyWedge l = (MyWedge)l_wedge[i];
				if (string.Compare(l.ID, ID, true) == 0) {
					l.data = data;
					miss = false;
					break;
				}
			}

			if (miss) {
				throw new Exception("Library.Graph - Invalid ID");
			}

		}

		public string GetTag(string ID) {

			string Result = string.Empty;

			bool miss = true;

			int count = l_wedge.Count;
			for (int i = 0; i < count; i++) {
				MyWedge l = (MyWedge)l_wedge[i];
				if (string.Compare(l.ID, ID, true) == 0) {
					Result = l.tag;
					miss = false;
					break;
				}
			}

			if (miss) {
				throw new Exception("Library.Graph - Invalid ID");
			}

			return Result;

		}

		public void SetTag(string ID, string tag) {

			bool miss = true;

			int count = l_wedge.Count;
			for (int i = 0; i < count; i++) {
				MyWedge l = (MyWedge)l_wedge[i];
				if (string.Compare(l.ID, ID, true) == 0) {
					l.tag = tag;
					// The tag size is measured here with f_text, because Draw needs the width to
					// place tags on the left half of the pie.
					l.s_tag = TextSize(tag, f_text);
					miss = false;
					break;
				}
			}

			if (miss) {
				throw new Exception("Library.Graph - Invalid ID");
			}

		}

		// === utility methods

		public void AutoColumn() {

			// clear current columns

			ColumnClear();

			// check whether data present

			int i, p;
			// Replaces all columns with labels chosen by MakeColumn over the range covered by
			// every series. With no series the column list is simply left empty.
			int count = l_data.Count;

			if (count == 0) {
				return;
			}

			// calculate range of data

			int min = 0, max = 0;
			// The first series starts the range and later ones widen it. For example, series 2..10
			// and 0..6 give 0..10.
			for (p = 0; p < count; p++) {
				MyData d = (MyData)l_data[p];
				if (p == 0) {
					min = d.index_min;
					max = d.index_max;
					continue;
				}
				if (min > d.index_min) {
					min = d.index_min;
				}
				if (max < d.index_max) {
					max = d.index_max;
				}
			}

			// create array of column indexes

			ArrayList a = MakeColumn(min, max);

			// add columns

			for (i = 0; i < a.Count; i++) {

				// create column

				MyColumn c = new MyColumn();
				c.index = (int)a[i];
				// The label text is the index in decimal, and its size is measured now for layout.
				c.text = c.index.ToString();
				c.s_text = TextSize(c.text, f_text);

				// add to columns

				l_column.Add(c);

			}

		}

		/// <summary>
		/// Returns the indexes MakeColumn would choose for this range without changing any columns.
		/// </summary>
		public ArrayList PeekColumn(int index_min, int index_max) {
			return MakeColumn(index_min, index_max);
		}

		/// <summary>
		/// Returns the values MakeRow would choose for this range without adding any rows.
		/// </summary>
		public ArrayList PeekRow(double data_min, double data_max) {
			return MakeRow(data_min, data_max);
		}

		public void BackdropSolid(Color c_back) {
			// Reset first, so a solid backdrop does not keep the fade colour from an earlier fade.
			back.Reset();
			back.mode = 1;
			back.c_from = c_back;
		}

		public void BackdropFade(Color c_from, Color c_to) {
			back.Reset();
			back.mode = 2;
			back.c_from = c_from;
			back.c_to = c_to;
		}

		public void WallpaperOff() {
			paper.Reset();
		}

		public void WallpaperOn(int mode, string fname) {
			if (File.Exists(fname)) {
				Bitmap b = Picture.SafeLoad(fname);
				WallpaperOn(mode, b);
				return;
			}
			// Only a missing file is reported here. Loading goes through Picture.SafeLoad, and the
			// loaded bitmap is then owned by the wallpaper.
			throw new Exception("Library.Graph - Image file \"" + fname + "\" not found");
		}

		public void WallpaperOn(int mode, Bitmap b_paper) {
			// Reset runs before the mode is checked, so an invalid mode throws after the current
			// wallpaper has already been removed and disposed.
			paper.Reset();
			switch (mode) {
				case 1:
				case 2:
				case 3:
					paper.mode = mode;
					paper.b_paper = b_paper;
					break;
				default:
					throw new Exception("Library.Graph - Invalid value");
			}
		}

		public void ClippingOff() {
			clip.Reset();
		}

		public void ClippingOn(int index_min, int index_max) {
			clip.Reset();
			clip.mode = 1;
			clip.index_min = index_min;
			clip.index_max = index_max;
		}

		/// <summary>
		/// The array is copied, so later changes to the caller's array do not affect the title. A
		/// null array means no title lines.
		/// </summary>
		public void TitleText(string[] text, float s_text) {

			// clear title

			title.Reset();

			// copy text array

			if (text == null) {
				title.text = new string[0];
			} else {
				int count = text.Length;
				title.text = new string[count];
				for (int i = 0; i < count; i++) {
					title.text[i] = text[i];
				}
			}

			// set text scaling

			if (s_text < 0.05f) {
				s_text = 0.05f;
			}

			if (s_text > 0.2f) {
				s_text = 0.2f;
			}

			title.s_text = s_text;

		}

		public Bitmap Draw(Size size) {
			return Draw(size.Width, size.Height);
		}

		/// <summary>
		/// Returns a new bitmap of the given size that the caller owns. The drawing order is
		/// backdrop, wallpaper, the rendered 3D scene with mask-coloured pixels made transparent,
		/// then title and legend. All 3D geometry is laid out in a fixed virtual space, not in
		/// pixels.
		/// </summary>
		public Bitmap Draw(int xsize, int ysize) {

			// set constants

			int i, p, q;

			// Virtual scene of 800 x 600 x 800, centred on the origin. For example, the base plate
			// becomes 480 x 18 x 240 with its centre at y = -192, the data core 440 x 330 x 200
			// with its centre at y = -18, and the wedge radii 60 and 240.
			float[] v_graph = new float[3];	// graph data size
			v_graph[0] = 800;
			v_graph[1] = 600;
			v_graph[2] = 800;

			float[] v_base = new float[3];	// base plate size
			v_base[0] = v_graph[0] * 60 / 100;
			v_base[1] = v_graph[1] * 3 / 100;
			v_base[2] = v_graph[2] * 30 / 100;

			float[] o_base = new float[3];	// base plate origin
			o_base[0] = 0;
			o_base[1] = -v_graph[1] / 2 + v_graph[1] * 18 / 100;
			o_base[2] = 0;

			float[] v_core = new float[3]; // core data size
			v_core[0] = v_graph[0] * 55 / 100;
			v_core[1] = v_graph[1] * 55 / 100;
			v_core[2] = v_graph[2] * 25 / 100;

			float[] o_data = new float[3];	// core data origin
			o_data[0] = 0;
			// Places the core directly on the plate: -192 + 18 / 2 + 330 / 2 = -18, so the bottom
			// of the core is at -183, the top of the plate.
			o_data[1] = o_base[1] + v_base[1] / 2 + v_core[1] / 2;
			o_data[2] = 0;

			float r_wedge1 = v_graph[1] * 10 / 100;		// radius of share wedge 1
			float r_wedge2 = v_graph[1] * 40 / 100;		// radius of share wedge 2
			// For example, a LineWidthScale of 1 gives a line thickness of 8 scene units and
			// sphere radii of 14.
			float w_line = this.w_scale * 8;				// line width scaled

			// create drawing bitmap

			Bitmap b_draw = new Bitmap(xsize, ysize);

			Graphics g_draw = Graphics.FromImage(b_draw);
			g_draw.SmoothingMode = SmoothingMode.HighQuality;
			g_draw.InterpolationMode = InterpolationMode.HighQualityBicubic;
			g_draw.TextRenderingHint = TextRenderingHint.AntiAlias;

			// draw backdrop

			back.Paint(g_draw);

			// draw wallpaper

			this.paper.Paint(g_draw);

			// create renderer

			Draw3d d3 = new Draw3d();

			d3.BitmapNew(xsize, ysize);

			// set renderer perspective

			float r_angle_x = r_view.X;
			float r_angle_y = r_view.Y;

			// When a pie is shown the view is tilted 25 degrees more, so the pie is seen more from
			// above.
			if (this.l_wedge.Count > 0) {
				r_angle_y += 25;
			}

			ArrayList rr_view = new ArrayList();

			rr_view.Add(new Rotate3d(r_angle_x, 0, 1, 0));
			// The second rotation's vector is built from the first angle in degrees through the
			// Sin and Cos helpers. The light rotations below are built the same way from the light
			// angles.
			rr_view.Add(new Rotate3d(r_angle_y, Cos(r_angle_x), 0, Sin(r_angle_x)));

			ArrayList rr_light = new ArrayList();

			rr_light.Add(new Rotate3d(r_light.X, 0, 1, 0));
			rr_light.Add(new Rotate3d(r_light.Y, Cos(r_light.X), 0, Sin(r_light.X)));

			// The mask colour goes to the renderer in its packed RGB form. After rendering, the
			// same colour is made transparent in the copied bitmap.
			d3.RenderStart(new Vector3d(v_graph), rr_view, rr_light, ConvertColor(c_mask));

			d3.TextFont(this.f_text.ToHfont(), 0.1f);

			ArrayList v_none = new ArrayList();

			int w_plain = 27;

			int w_z0 = 1;

			int w_wedge = 29;

			// check wedges to draw

			int n_wedge = l_wedge.Count;

			// Wedges and the XZ chart are exclusive. When any wedge exists, columns, rows and
			// series are not drawn.
			if (n_wedge != 0) {

				// calculate total data

				double d_total = 0;

				for (i = 0; i < n_wedge; i++) {
					MyWedge a4 = (MyWedge)l_wedge[i];
					d_total += a4.data;
				}

				// draw share wedges

				if (d_total > 0) {

					double d_start = 0;
					double d_end = 0;

					for (i = 0; i < n_wedge; i++) {

						MyWedge a5 = (MyWedge)l_wedge[i];

						if (a5.data > 0) {

							d_end = d_start + a5.data;

							// Angles are in radians and add up as d_start advances. For example,
							// shares 1 and 3 give 0..π/2 for the first wedge and π/2..2π for the
							// second.
							float r_1 = (float)(System.Math.PI * 2 * d_start / d_total);
							float r_2 = (float)(System.Math.PI * 2 * d_end / d_total);

							// create origin

							float[] o_wedge = new float[3];
							o_wedge[0] = 0;
							o_wedge[1] = -v_graph[1] * 10 / 100;
							o_wedge[2] = 0;

							// check breakout
							if ((a5.option & Graph.OptionBreakout) == Graph.OptionBreakout) {
								// A breakout wedge is moved 60 scene units along the sine and
								// cosine of its mean angle, with sine on x and cosine on z. This
								// pushes it outward from the pie centre.
								float r_origin = v_graph[1] * 10 / 100;
								float r_average = (r_1 + r_2) / 2;
								o_wedge[0] = (float)(r_origin * System.Math.Sin(r_average));
								o_wedge[2] = (float)(r_origin * System.Math.Cos(r_average));
							}

							// draw wedge
							d3.DrawWedge(new Vector3d(o_wedge), v_none, r_wedge2, r_wedge1, r_1, r_2, 360, ConvertColor(a5.c_draw), w_wedge);

							// draw tag inside back face of wedge
							if (a5.tag.Length > 0) {

								// calculate reversed rotation, select orientation, normalize and save Z

								float[] v_tag = new float[3];

								float tag_r1 = -90;

								float tag_r2 = (r_1 + r_2) / 2;	// mean radian of wedge back
								// Converted to degrees so the side can be chosen. Above 180 the
								// tag is placed on the negative x side and shifted left by its own
								// width. Otherwise it starts at +270, just past the outer radius
								// of 240.
								tag_r2 = Radian_Degree(tag_r2);

								if (tag_r2 > 180) {
									v_tag[0] = -v_graph[1] * 45 / 100 - a5.s_tag.Width;
								} else {
									v_tag[0] = +v_graph[1] * 45 / 100;
								}
								v_tag[1] = -a5.s_tag.Height * 20 / 100;
								v_tag[2] = -v_graph[1] * 4 / 100;

								// create rotations
								ArrayList rr_tag = new ArrayList();
								rr_tag.Add(new Rotate3d(tag_r1, 1, 0, 0));
								// The second tag rotation is the mean angle minus 270 on one half
								// and minus 90 on the other, so each half gets its own text
								// orientation.
								if (tag_r2 > 180) {
									rr_tag.Add(new Rotate3d(tag_r2 - 270, 0, 0, 1));
								} else {
									rr_tag.Add(new Rotate3d(tag_r2 - 90, 0, 0, 1));
								}

								// push, draw string and pull (no style needed)
								d3.MatrixPush(new Vector3d(), rr_tag, new Vector3d(1, 1, 1));
								d3.DrawString(new Vector3d(v_tag), 24, ConvertColor(c_label), a5.tag);
								d3.MatrixPull();

							}

							// continue
							d_start = d_end;

						}

					}

				}

			} else {

				// start drawing project

				int n_column = l_column.Count;
				int n_row = l_row.Count;
				int n_data = l_data.Count;

				// create base plate for XZ data

				if (n_column != 0 || n_data != 0) {

					d3.DrawCube(new Vector3d(o_base), v_none, new Vector3d(v_base), ConvertColor(this.c_base), w_plain);

					// plot area and labels present

					bool labelled = true;

					// pull actual mode

					switch (this.m_label) {
						case 0:
							labelled = false;
							break;
					}

					// check and draw columns and rows and data planes for XZ data

					LayoutGraph lg = new LayoutGraph(this.l_column, this.l_row, this.l_data);

					// With no vertical span the series and row labels are skipped, but the column
					// labels below are still drawn.
					if (lg.y_min != lg.y_max) {

						// set data core vectors and calculate layout steps

						float core_x1 = o_data[0] - v_core[0] / 2;
						float core_y1 = o_data[1] - v_core[1] / 2;
						float core_z1 = o_data[2] + v_core[2] / 2;

						float step_x1, step_y1, step_x0, step_y0, step_z0;

						step_x1 = 0;
						step_y1 = 0;
						step_x0 = 0;
						step_y0 = 0;

						// Columns get equal slots along the 440-unit core, for example 110 each
						// for 4 columns. Bars take 80% of the slot (88), centred by off_x (11). A
						// single column uses 40%. Each series gets 80% of its depth slice.
						float step_x = v_core[0] / n_column;
						float step_y = v_core[1];
						float step_z = v_core[2] / lg.z_num;

						float len_x = step_x * 80 / 100;
						float len_y = step_y;
						float len_z = step_z * 80 / 100;

						if (n_column == 1) {
							len_x = step_x * 40 / 100;
						}

						float off_x = (step_x - len_x) / 2;

						float ray_z0 = 0;

						for (q = 0; q < n_data; q++) {

							MyData d_input = (MyData)this.l_data[q];
							LayoutData v_input = lg.GetData(q);

							// calculate neater Z steps

							step_z0 = v_core[2] * v_input.index / lg.z_num;

							// check end of data points

							int start_x = d_input.index_min;
							int final_x = d_input.index_max;

							// With clipping on, only the part of the series range that lies inside
							// the clip range is plotted.
							switch (this.clip.mode) {
								case 1:
									start_x = System.Math.Max(start_x, this.clip.index_min);
									final_x = System.Math.Min(final_x, this.clip.index_max);
									break;
							}

							bool draw_start = true;

							float last_y2 = 0;
							float last_y0 = 0;
							int last_x = 0;

							for (p = 0; p < n_column; p++) {

								// quickly get data column and value

								MyColumn d_column = (MyColumn)l_column[p];
								// Left edges of the current slot and of the previous one. step_x0
								// is only meaningful once p is at least 1.
								step_x1 = v_core[0] * p / n_column;
								step_x0 = 0;
								if (p != 0) {
									step_x0 = v_core[0] * (p - 1) / n_column;
								}

								// The column's index minus lg.x_min gives the layout offset.
								LayoutPoint v_column = v_input.GetPoint(d_column.index - lg.x_min);

								// A value is visible only when the column lies inside the series
								// range and MyData.Draw allows its sign.
								bool draw_on = d_column.index >= d_input.index_min && d_column.index <= d_input.index_max && d_input.Draw(d_column.index);

								// collate and pull actual Y measurements

								float value_minimum = len_y * (float)v_column.n_min;
								float value_maximum = len_y * (float)v_column.n_max;

								step_y1 = value_minimum;

								// check diagram type - columns, steps or lines

								switch (d_input.type) {

									case 1:

										// columns diagram

										if (p == 0 && n_column == 1 && value_minimum != value_maximum) {

											// plot sole Column

											if (draw_on) {

												float[] v_alone = new float[3];
												v_alone[0] = len_x;
												v_alone[1] = value_maximum - value_minimum;
												v_alone[2] = len_z;
												float[] vv_alone = new float[3];
												vv_alone[0] = core_x1 + step_x1 + off_x + v_alone[0] / 2;
												vv_alone[1] = core_y1 + step_y1 + step_y0 + v_alone[1] / 2;
												vv_alone[2] = core_z1 - step_z0 - ray_z0 - v_alone[2] / 2;
												d3.DrawCube(new Vector3d(vv_alone), v_none, new Vector3d(v_alone), ConvertColor(d_input.c_draw), w_plain);

											}

										}

										if (p != 0) {

											// plot steps between columns

											float half_x0 = step_x0 + step_x / 2;
											float half_x1 = step_x1 + step_x / 2;

											// Every index between the previous column and this one
											// becomes one sub-step. For example, columns at 0 and
											// 5 give 5 sub-steps, each covering a fifth of the
											// distance between the two slot centres.
											int i_all = d_column.index - last_x;

											for (i = 0; i < i_all; i++) {

												int give_x = last_x + i + 1;

												// catch minus and plus step

												v_column = v_input.GetPoint(give_x - lg.x_min);
												// The height comes from give_x, but visibility is
												// tested on the index before it.
												draw_on = give_x - 1 >= d_input.index_min && give_x - 1 <= d_input.index_max && d_input.Draw(give_x - 1);

												value_minimum = len_y * (float)v_column.n_min;
												value_maximum = len_y * (float)v_column.n_max;

												float y_minus = value_minimum;
												float y_plus = value_maximum;

												// check outside range, just shift

												if (give_x < start_x || give_x > final_x || give_x == start_x) {
													last_y2 = value_minimum;
													last_y0 = value_maximum;
													continue;
												}

												// check visibility of step, just shift

												if (!draw_on) {
													last_y2 = value_minimum;
													last_y0 = value_maximum;
													continue;
												}

												// calculate point location

												bool first_time = false;
												bool final_time = false;

												if (draw_start) {
													draw_start = false;
													first_time = true;
												}

												// The right wall is drawn at the end of the plotted
												// range or on the last sub-step of the last column.
												if (give_x == final_x || p == n_column - 1 && i == i_all - 1) {
													final_time = true;
												}

												// Plateau mode draws each sub-step flat at the
												// previous heights and closes both sides, so the
												// area shows as separate level blocks.
												if ((d_input.option & Graph.OptionAreaPlateau) == Graph.OptionAreaPlateau) {
													first_time = true;
													final_time = true;
													y_minus = last_y2;
													y_plus = last_y0;
												}

												// draw step if necessary

												if (last_y2 != last_y0 || y_minus != y_plus) {

													// create base-line for connection, scales for half modes

													float scale_1 = (half_x1 - half_x0) * i / i_all;
													float scale_2 = (half_x1 - half_x0) * (i + 1) / i_all;

													ArrayList plate = new ArrayList();
													plate.Clear();

													// The front face has three or four corners. A
													// zero-height end collapses to one point instead of
													// two equal ones.
													if (y_minus != y_plus) {
														plate.Add(new Vector3d(core_x1 + half_x0 + scale_2, core_y1 + y_plus, core_z1 - step_z0));
													}

													plate.Add(new Vector3d(core_x1 + half_x0 + scale_2, core_y1 + y_minus, core_z1 - step_z0));
													plate.Add(new Vector3d(core_x1 + half_x0 + scale_1, core_y1 + last_y2, core_z1 - step_z0));

													if (last_y2 != last_y0) {
														plate.Add(new Vector3d(core_x1 + half_x0 + scale_1, core_y1 + last_y0, core_z1 - step_z0));
													}

													d3.DrawPolygon(plate, ConvertColor(d_input.c_draw));

													// draw vertical parts

													if (final_time && y_minus != y_plus) {

														// create parallelepiped for righthand side vertical

														plate.Clear();
														plate.Add(new Vector3d(core_x1 + half_x0 + scale_2, core_y1 + y_plus, core_z1 - step_z0 - len_z));
														plate.Add(new Vector3d(core_x1 + half_x0 + scale_2, core_y1 + y_minus, core_z1 - step_z0 - len_z));
														plate.Add(new Vector3d(core_x1 + half_x0 + scale_2, core_y1 + y_minus, core_z1 - step_z0));
														plate.Add(new Vector3d(core_x1 + half_x0 + scale_2, core_y1 + y_plus, core_z1 - step_z0));
														d3.DrawPolygon(plate, ConvertColor(d_input.c_draw));

													}

													if (first_time && last_y2 != last_y0) {

														// create parallelepiped for lefthand side vertical

														plate.Clear();
														plate.Add(new Vector3d(core_x1 + half_x0 + scale_1, core_y1 + last_y0, core_z1 - step_z0));
														plate.Add(new Vector3d(core_x1 + half_x0 + scale_1, core_y1 + last_y2, core_z1 - step_z0));
														plate.Add(new Vector3d(core_x1 + half_x0 + scale_1, core_y1 + last_y2, core_z1 - step_z0 - len_z));
														plate.Add(new Vector3d(core_x1 + half_x0 + scale_1, core_y1 + last_y0, core_z1 - step_z0 - len_z));
														d3.DrawPolygon(plate, ConvertColor(d_input.c_draw));

													}

													// create parallelepiped for topside

													plate.Clear();
													plate.Add(new Vector3d(core_x1 + half_x0 + scale_2, core_y1 + y_plus, core_z1 - step_z0 - len_z));
													plate.Add(new Vector3d(core_x1 + half_x0 + scale_2, core_y1 + y_plus, core_z1 - step_z0));
													plate.Add(new Vector3d(core_x1 + half_x0 + scale_1, core_y1 + last_y0, core_z1 - step_z0));
													plate.Add(new Vector3d(core_x1 + half_x0 + scale_1, core_y1 + last_y0, core_z1 - step_z0 - len_z));
													d3.DrawPolygon(plate, ConvertColor(d_input.c_draw));

												}

												// shift to this step

												last_y2 = value_minimum;
												last_y0 = value_maximum;

											}

										}

										break;

									case 2:

										// validate and plot daub

										if (d_column.index >= start_x && d_column.index <= final_x && value_minimum != value_maximum) {

											if (draw_on) {
												float[] g_daub = new float[3];
												g_daub[0] = len_x;
												g_daub[1] = value_maximum - value_minimum;
												g_daub[2] = len_z;
												float[] p_daub = new float[3];
												p_daub[0] = core_x1 + step_x1 + off_x + g_daub[0] / 2;
												p_daub[1] = core_y1 + step_y1 + step_y0 + g_daub[1] / 2;
												p_daub[2] = core_z1 - step_z0 - ray_z0 - g_daub[2] / 2;
												d3.DrawCube(new Vector3d(p_daub), v_none, new Vector3d(g_daub), ConvertColor(d_input.c_draw), w_plain);
											}

										}

										break;

									case 3:

										// check and plot first spot

										if (p == 0 && n_column == 1 && value_minimum != value_maximum) {

											if (draw_on) {

												float[] m_point = new float[3];
												m_point[0] = core_x1 + step_x1 + step_x / 2;
												// The point's height is the segment's span (top
												// minus bottom), measured from the core bottom, not
												// the segment's top.
												m_point[1] = core_y1 + (value_maximum - value_minimum);
												m_point[2] = core_z1 - step_z0 - step_z / 2;
												d3.DrawSphere(new Vector3d(m_point), w_line * 1.75f, 32, 20, ConvertColor(d_input.c_draw));

											}

										}

										if (p != 0 && d_column.index >= start_x && d_column.index <= final_x && d_column.index != start_x) {

											// check and draw first column spot

											if (last_y0 != last_y2 || value_minimum != value_maximum) {

												if (draw_on) {

													// pick new centre of old column

													float[] last_point = new float[3];

													// check first time

													if (draw_start) {

														// create centre of first column and draw

														draw_start = false;
														last_point[0] = core_x1 + step_x0 + step_x / 2;
														last_point[1] = core_y1 + (last_y0 - last_y2);
														last_point[2] = core_z1 - step_z0 - step_z / 2;
														d3.DrawSphere(new Vector3d(last_point), w_line * 1.75f, 32, 20, ConvertColor(d_input.c_draw));

													}

													// create centre of current column and draw point

													last_point[0] = core_x1 + step_x1 + step_x / 2;
													last_point[1] = core_y1 + (value_maximum - value_minimum);
													last_point[2] = core_z1 - step_z0 - step_z / 2;
													d3.DrawSphere(new Vector3d(last_point), w_line * 1.75f, 32, 20, ConvertColor(d_input.c_draw));

													// calculate lines between spots

													float c_1 = step_x + 1;
													float c_2 = (float)(value_maximum - value_minimum - (last_y0 - last_y2));

													float[] point = new float[3];
													point[0] = last_point[0] - c_1 / 2;
													// The cylinder is placed at the midpoint between the
													// two centres.
													point[1] = last_point[1] - c_2 / 2;
													point[2] = last_point[2];

													float angle_z = Atan(c_2 / c_1);

													ArrayList rr_line = new ArrayList();
													rr_line.Add(new Rotate3d(angle_z, 0, 0, 1));

													float stack_z = (float)System.Math.Sqrt(c_1 * c_1 + c_2 * c_2);

													d3.DrawCylinder(new Vector3d(point), rr_line, w_line, w_line, stack_z, 32, ConvertColor(d_input.c_draw), w_z0);

												}

											} else {

												// continue

												draw_start = true;

											}

										}

										break;

								}

								// continue

								last_x = d_column.index;
								last_y2 = value_minimum;
								last_y0 = value_maximum;

							}

						}

						// draw axial labels

						if (labelled) {

							// check and create rows column labels

							bool column_left = false;
							bool column_right = false;

							// Mode 1 puts row labels on the left when ViewX is zero or less and on
							// the right when it is positive. Mode 2 does the reverse.
							switch (this.m_label) {
								case 1:
									if (this.r_view.X > 0) {
										column_right = true;
									} else {
										column_left = true;
									}
									break;
								case 2:
									if (this.r_view.X > 0) {
										column_left = true;
									} else {
										column_right = true;
									}
									break;
							}

							// Starts at the bottom of the core and then tracks the top of the
							// previous label. Because rows are sorted, each label is pushed up
							// just enough to avoid overlapping the one below.
							float last_z = o_data[1] - v_core[1] / 2;

							for (p = 0; p < n_row; p++) {

								// skip empty rows

								MyRow d_row = (MyRow)this.l_row[p];

								// The row's value is scaled into the core height. For example,
								// value 50 with y range 0..100 gives 165.
								float row_up = step_y * (float)((d_row.index - lg.y_min) / (lg.y_max - lg.y_min));

								// bind distance of base front edge

								if (row_up > 0) {

									if (m_label == 1) {
										if (column_left) {
											d3.DrawLine(new Vector3d(o_base[0] - v_base[0] / 2, o_base[1] + v_base[1] / 2 + row_up, o_base[2] + v_base[2] / 2), new Vector3d(o_base[0] - v_base[0] / 2, o_base[1] + v_base[1] / 2 + row_up, o_base[2] - v_base[2] / 2), 1, ConvertColor(this.c_label));
										}
									}

									d3.DrawLine(new Vector3d(o_base[0] - v_base[0] / 2, o_base[1] + v_base[1] / 2 + row_up, o_base[2] - v_base[2] / 2), new Vector3d(o_base[0] + v_base[0] / 2, o_base[1] + v_base[1] / 2 + row_up, o_base[2] - v_base[2] / 2), 1, ConvertColor(this.c_label));

									if (m_label == 1) {
										if (column_right) {
											d3.DrawLine(new Vector3d(o_base[0] + v_base[0] / 2, o_base[1] + v_base[1] / 2 + row_up, o_base[2] - v_base[2] / 2), new Vector3d(o_base[0] + v_base[0] / 2, o_base[1] + v_base[1] / 2 + row_up, o_base[2] + v_base[2] / 2), 1, ConvertColor(this.c_label));
										}
									}

								}

								// get drawing vector and text size

								float[] y_t_rm = new float[3];

								// check alignment of text

								if (column_left) {
									// On the left the label ends 5 units before the plate edge,
									// using its measured width. On the right it starts 5 units
									// past the edge.
									y_t_rm[0] = o_base[0] - v_base[0] / 2 - d_row.s_text.Width - 5;
								}

								if (column_right) {
									y_t_rm[0] = o_base[0] + v_base[0] / 2 + 5;
								}

								// calculate vector

								y_t_rm[1] = o_base[1] + v_base[1] / 2 + row_up;

								// normalize and save Y

								if (y_t_rm[1] < last_z) {
									y_t_rm[1] = last_z;
								}

								// Mode 1 puts row text on the front edge of the plate and mode 2
								// on the back edge.
								if (m_label == 1) {
									y_t_rm[2] = o_base[2] + v_base[2] / 2;
								}

								if (m_label == 2) {
									y_t_rm[2] = o_base[2] - v_base[2] / 2;
								}

								d3.DrawString(new Vector3d(y_t_rm), 24, ConvertColor(this.c_label), d_row.text);

								// continue

								last_z = y_t_rm[1] + d_row.s_text.Height;

							}

						}

					}

					// draw column labels

					if (labelled) {

						float last_x = o_data[0] - v_core[0] / 2;

						for (i = 0; i < n_column; i++) {

							MyColumn d_column = (MyColumn)l_column[i];

							float[] y_t_cm = new float[3];

							// Each label is centred in its slot. For example, with 4 columns and
							// text 30 wide, label i starts at -220 + 110 * i + 40.
							y_t_cm[0] = o_data[0] - v_core[0] / 2 + v_core[0] * i / n_column + (v_core[0] / n_column - d_column.s_text.Width) / 2;
							y_t_cm[1] = o_base[1] - v_base[1] / 2 - d_column.s_text.Height;
							y_t_cm[2] = o_base[2] + v_base[2] / 2;

							// Labels are moved right when needed so they never overlap the
							// previous one.
							if (y_t_cm[0] < last_x) {
								y_t_cm[0] = last_x;
							}

							d3.DrawString(new Vector3d(y_t_cm), 24, ConvertColor(this.c_label), d_column.text);

							last_x = y_t_cm[0] + d_column.s_text.Width;

						}

					}

				}

			}

			// end rendering

			d3.RenderStop();


			// pull rendering bitmap and draw to graphics

			Bitmap b_all_of_it = Image.FromHbitmap(d3.BitmapHandle);
			b_all_of_it.MakeTransparent(this.c_mask);
			g_draw.DrawImage(b_all_of_it, 0, 0);

			// drop rendering bitmap

			d3.BitmapDelete();

			// draw title if required

			switch (this.m_title) {
				case 1:
					PaintTitle(g_draw, false);
					break;
				case 2:
					PaintTitle(g_draw, true);
					break;
			}

			// draw legend if required

			switch (this.m_legend) {
				case 1:
					PaintLegend(g_draw, false);
					break;
				case 2:
					PaintLegend(g_draw, true);
					break;
			}

			// dispose graphics

			g_draw.Dispose();

			// return new bitmap

			return b_draw;

		}

		/// <summary>
		/// Writes the header and then records that each start with a type byte: 1 for data, 2 for
		/// columns, 3 for rows, 4..16 for settings, 17 for wedges, and 0 to end. Strings are a
		/// 16-bit byte count followed by UTF-8 bytes. FileIn must read each record's fields in
		/// exactly this order.
		/// </summary>
		public void FileOut(string fname) {

			int i, p;

			// make UTF-8 encoding, open stream

			UTF8Encoding u8 = new UTF8Encoding();
			FileStream g_save = new FileStream(fname, FileMode.Create, FileAccess.Write);

			// write header

			GraphHead a0 = new GraphHead();
			a0.Write(g_save);

			// write all data

			int count;

			// Series are written in list order. FileIn replays them with DataAdd, whose stacking
			// check looks at the series added just before.
			count = l_data.Count;
			for (p = 0; p < count; p++) {

				MyData d = (MyData)l_data[p];

				ByteStream.PutByte(g_save, (byte)(1));

				byte[] buf1 = u8.GetBytes(d.ID);
				int len1 = buf1.Length;
				ByteStream.PutInt16(g_save, (short)len1);
				g_save.Write(buf1, 0, len1);

				// The index range is written as two 16-bit values, followed by one double for
				// every index from index_min to index_max inclusive.
				ByteStream.PutInt16(g_save, (short)d.index_min);
				ByteStream.PutInt16(g_save, (short)d.index_max);
				ByteStream.PutInt32(g_save, d.c_draw.ToArgb());
				ByteStream.PutByte(g_save, (byte)d.type);
				ByteStream.PutInt32(g_save, d.option);

				for (i = d.index_min; i <= d.index_max; i++) {
					ByteStream.PutDouble(g_save, d.Get(i));
				}

			}

			// write all columns

			count = l_column.Count;
			for (p = 0; p < count; p++) {
				MyColumn a = (MyColumn)l_column[p];
				ByteStream.PutByte(g_save, (byte)2);
				ByteStream.PutInt16(g_save, (short)a.index);
				byte[] buf1 = u8.GetBytes(a.text);
				int len1 = buf1.Length;
				ByteStream.PutInt16(g_save, (short)len1);
				g_save.Write(buf1, 0, len1);
			}

			// write all rows

			count = l_row.Count;
			for (p = 0; p < count; p++) {

				MyRow b = (MyRow)l_row[p];

				ByteStream.PutByte(g_save, (byte)3);
				ByteStream.PutDouble(g_save, b.index);
				byte[] buf1 = u8.GetBytes(b.text);
				int len1 = buf1.Length;
				ByteStream.PutInt16(g_save, (short)len1);
				g_save.Write(buf1, 0, len1);

			}

			// write clipping mode and range

			ByteStream.PutByte(g_save, (byte)4);
			ByteStream.PutByte(g_save, (byte)clip.mode);
			ByteStream.PutInt16(g_save, (short)clip.index_min);
			ByteStream.PutInt16(g_save, (short)clip.index_max);

			// write view angles

			ByteStream.PutByte(g_save, (byte)5);
			ByteStream.PutSingle(g_save, r_view.X);
			ByteStream.PutSingle(g_save, r_view.Y);

			// write light angles

			ByteStream.PutByte(g_save, (byte)6);
			ByteStream.PutSingle(g_save, r_light.X);
			ByteStream.PutSingle(g_save, r_light.Y);

			// write backdrop

			ByteStream.PutByte(g_save, (byte)7);
			ByteStream.PutByte(g_save, (byte)back.mode);
			ByteStream.PutInt32(g_save, back.c_from.ToArgb());
			ByteStream.PutInt32(g_save, back.c_to.ToArgb());

			// write wallpaper

			ByteStream.PutByte(g_save, (byte)8);
			ByteStream.PutByte(g_save, (byte)paper.mode);

			// write in form of .bmp image

			if (paper.b_paper == null) {

				// write zero length as none

				ByteStream.PutInt32(g_save, 0);

			} else {

				// create and open temporary file

				string temp_name = Path.GetTempFileName();

				paper.b_paper.Save(temp_name, ImageFormat.Bmp);
				FileStream pic = new FileStream(temp_name, FileMode.Open, FileAccess.Read);

				int len = (int)pic.Length;
				byte[] buf1 = new byte[len];
				pic.Read(buf1, 0, len);
				pic.Close();
				File.Delete(temp_name);

				ByteStream.PutInt32(g_save, len);
				g_save.Write(buf1, 0, len);

			}

			// write rendering choices

			ByteStream.PutByte(g_save, (byte)9);
			ByteStream.PutByte(g_save, (byte)m_label);
			ByteStream.PutInt32(g_save, c_label.ToArgb());

			ByteStream.PutByte(g_save, (byte)10);
			ByteStream.PutByte(g_save, (byte)m_title);
			ByteStream.PutInt32(g_save, c_title.ToArgb());
			ByteStream.PutSingle(g_save, p_title.X);
			ByteStream.PutSingle(g_save, p_title.Y);
			count = title.text.Length;
			// The number of title lines is written as a single byte.
			ByteStream.PutByte(g_save, (byte)count);
			for (p = 0; p < count; p++) {
				byte[] buf1 = u8.GetBytes(title.text[p]);
				int len1 = buf1.Length;
				ByteStream.PutInt16(g_save, (short)len1);
				g_save.Write(buf1, 0, len1);
			}
			ByteStream.PutSingle(g_save, title.s_text);

			ByteStream.PutByte(g_save, (byte)11);
			ByteStream.PutByte(g_save, (byte)m_legend);
			ByteStream.PutInt32(g_save, c_legend.ToArgb());
			ByteStream.PutSingle(g_save, p_legend.X);
			ByteStream.PutSingle(g_save, p_legend.Y);

			// write colour data

			ByteStream.PutByte(g_save, (byte)12);
			ByteStream.PutInt32(g_save, c_mask.ToArgb());

			ByteStream.PutByte(g_save, (byte)13);
			ByteStream.PutInt32(g_save, c_base.ToArgb());

			ByteStream.PutByte(g_save, (byte)14);
			ByteStream.PutInt32(g_save, c_plate.ToArgb());

			// write description

			ByteStream.PutByte(g_save, (byte)15);
			// A description is written as its length followed by its bytes, with a zero length
			// when it is empty.
			if (describe.Length == 0) {
				ByteStream.PutInt16(g_save, 0);		// none
			} else {
				byte[] buf = u8.GetBytes(describe);
				int len = buf.Length;
				ByteStream.PutInt16(g_save, (short)len);
				g_save.Write(buf, 0, len);
			}

			// write linewidth scale

			ByteStream.PutByte(g_save, (byte)16);
			ByteStream.PutSingle(g_save, w_scale);

			// write all wedges

			count = l_wedge.Count;
			for (p = 0; p < count; p++) {

				MyWedge q = (MyWedge)l_wedge[p];

				ByteStream.PutByte(g_save, (byte)17);

				byte[] buf = u8.GetBytes(q.ID);
				int len = buf.Length;
				ByteStream.PutInt16(g_save, (short)len);
				g_save.Write(buf, 0, len);

				buf = u8.GetBytes(q.tag);
				len = buf.Length;
				ByteStream.PutInt16(g_save, (short)len);
				g_save.Write(buf, 0, len);

				ByteStream.PutInt32(g_save, q.c_draw.ToArgb());
				ByteStream.PutInt32(g_save, q.option);
				ByteStream.PutDouble(g_save, q.data);

			}
			// write end marker
			ByteStream.PutByte(g_save, 0);

			g_save.Close();

		}

		/// <summary>
		/// Reset runs first, so state is cleared even when the file is missing and the method
		/// throws. Each record is applied through the public methods, so duplicate IDs, stacking
		/// rules, mode ranges and clamps are enforced on file contents. Reading continues until
		/// record 0.
		/// </summary>
		public void FileIn(string fname) {

			int i, p;

			// create to defaults and exit if file not present

			this.Reset();

			if (!File.Exists(fname)) {
				throw new Exception("Library.Graph - File \"" + fname + "\" not found");
			}

			// make UTF-8 encoding, open file

			UTF8Encoding u8 = new UTF8Encoding();
			FileStream g_load = new FileStream(fname, FileMode.Open, FileAccess.Read);

			// read and test header

			GraphHead a0 = new GraphHead();
			a0.Test(g_load);

			// read and decode all records

			bool more = true;

			do {

				int i1, i2, i3, i5;
				int t32;
				double d0;

				// get record type

				switch (ByteStream.GetByte(g_load)) {

					case 0:

						// quit

						more = false;
						break;

					case 1:

						// add data

						i1 = ByteStream.GetInt16(g_load);
						byte[] buf1 = new byte[i1];
						g_load.Read(buf1, 0, i1);
						string tin1 = u8.GetString(buf1, 0, i1);

						i2 = ByteStream.GetInt16(g_load);
						i3 = ByteStream.GetInt16(g_load);
						Color c_draw = Color.FromArgb(ByteStream.GetInt32(g_load));
						i5 = ByteStream.GetByte(g_load);
						t32 = ByteStream.GetInt32(g_load);
						// The series is added first and then filled one value at a time, so
						// SetValue's lookup finds the new series by ID.
						DataAdd(tin1, i2, i3, c_draw, i5, t32);

						for (i = i2; i <= i3; i++) {
							d0 = ByteStream.GetDouble(g_load);
							SetValue(tin1, i, d0);
						}

						break;

					case 2:

						// add column item

						i1 = ByteStream.GetInt16(g_load);
						i2 = ByteStream.GetInt16(g_load);
						byte[] buf3 = new byte[i2];
						g_load.Read(buf3, 0, i2);
						ColumnAdd(i1, u8.GetString(buf3, 0, i2));
						break;

					case 3:

						// add row item

						d0 = ByteStream.GetDouble(g_load);
						i1 = ByteStream.GetInt16(g_load);
						byte[] buf5 = new byte[i1];
						g_load.Read(buf5, 0, i1);
						RowAdd(d0, u8.GetString(buf5, 0, i1));
						break;

					case 4:

						// setting clipping

						i1 = ByteStream.GetByte(g_load);
						i2 = ByteStream.GetInt16(g_load);
						i3 = ByteStream.GetInt16(g_load);
						switch (i1) {
							case 0:
								ClippingOff();
								break;
							case 1:
								ClippingOn(i2, i3);
								break;
							default:
								throw new Exception("Library.Graph - Invalid clipping mode");
						}

						break;

					case 5:

						// setting view angles

						ViewX = ByteStream.GetSingle(g_load);
						ViewY = ByteStream.GetSingle(g_load);
						break;

					case 6:

						// setting light angles

						LightX = ByteStream.GetSingle(g_load);
						LightY = ByteStream.GetSingle(g_load);
						break;

					case 7:

						// setting backdrop

						i1 = ByteStream.GetByte(g_load);
						Color c_back1 = Color.FromArgb(ByteStream.GetInt32(g_load));
						Color c_back2 = Color.FromArgb(ByteStream.GetInt32(g_load));
						// Mode 0 does nothing here, so the backdrop keeps the defaults set by
						// Reset.
						switch (i1) {
							case 0:
								break;
							case 1:
								BackdropSolid(c_back1);
								break;
							case 2:
								BackdropFade(c_back1, c_back2);
								break;
							default:
								throw new Exception("Library.Graph - Invalid backdrop mode");
						}

						break;

					case 8:

						// setting wallpaper

						i1 = ByteStream.GetByte(g_load);
						Bitmap b_fit = null;

						// check none or fetch

						i2 = ByteStream.GetInt32(g_load);
						// A positive length means BMP bytes follow. They are written to a
						// temporary file, loaded with Picture.SafeLoad, and the file is then
						// deleted.
						if (i2 > 0) {

							// read .bmp image through temporary file

							byte[] buf7 = new byte[i2];
							g_load.Read(buf7, 0, i2);
							string temp_name = Path.GetTempFileName();
							FileStream pix = new FileStream(temp_name, FileMode.Create, FileAccess.Write);
							pix.Write(buf7, 0, i2);
							pix.Close();
							b_fit = Picture.SafeLoad(temp_name);
							File.Delete(temp_name);

						}

						// paint wallpaper

						switch (i1) {
							case 0:
								WallpaperOff();
								break;
							case 1:
							case 2:
							case 3:
								// Modes 1..3 go through WallpaperOn, which replaces any wallpaper
								// set by an earlier record.
								WallpaperOn(i1, b_fit);
								break;
							default:
								throw new Exception("Library.Graph - Invalid wallpaper mode");
						}

						break;

					case 9:

						// setting label mode and colour

						ModeLabel = ByteStream.GetByte(g_load);
						ColorOfLabel = Color.FromArgb(ByteStream.GetInt32(g_load));
						break;

					case 10:

						// setting title

						ModeTitle = ByteStream.GetByte(g_load);
						ColorOfTitle = Color.FromArgb(ByteStream.GetInt32(g_load));
						TitleX = ByteStream.GetSingle(g_load);
						TitleY = ByteStream.GetSingle(g_load);

						i = ByteStream.GetByte(g_load);
						string[] lines = new string[i];
						for (p = 0; p < i; p++) {
							i2 = ByteStream.GetInt16(g_load);
							byte[] buf9 = new byte[i2];
							g_load.Read(buf9, 0, i2);
							lines[p] = u8.GetString(buf9, 0, i2);
						}

						d0 = ByteStream.GetSingle(g_load);
						// TitleText copies the lines and clamps the stored scale again.
						TitleText(lines, (float)d0);

						break;

					case 11:

						// setting legend

						ModeLegend = ByteStream.GetByte(g_load);
						ColorOfLegend = Color.FromArgb(ByteStream.GetInt32(g_load));
						LegendX = ByteStream.GetSingle(g_load);
						LegendY = ByteStream.GetSingle(g_load);
						break;

					case 12:

						// setting mask

						ColorOfMask = Color.FromArgb(ByteStream.GetInt32(g_load));
						break;

					case 13:

						// setting base plate

						ColorOfBase = Color.FromArgb(ByteStream.GetInt32(g_load));
						break;

					case 14:

						// setting plate colour

						ColorOfPlate = Color.FromArgb(ByteStream.GetInt32(g_load));
						break;

					case 15:

						// setting description

						i = ByteStream.GetInt16(g_load);
						buf1 = new byte[i];
						g_load.Read(buf1, 0, i);
						Description = u8.GetString(buf1, 0, i);
						break;

					case 16:

						// setting line width

						w_scale = ByteStream.GetSingle(g_load);
						break;

					case 17:

						// add share wedge

						i1 = ByteStream.GetInt16(g_load);
						byte[] buf11 = new byte[i1];
						g_load.Read(buf11, 0, i1);
						string tin11 = u8.GetString(buf11, 0, i1);

						i1 = ByteStream.GetInt16(g_load);
						byte[] buf12 = new byte[i1];
						g_load.Read(buf12, 0, i1);
						string tin12 = u8.GetString(buf12, 0, i1);

						Color t14 = Color.FromArgb(ByteStream.GetInt32(g_load));
						int t15 = ByteStream.GetInt32(g_load);
						double t16 = ByteStream.GetDouble(g_load);

						// Wedge records are applied in order: add, then share, then tag. SetTag
						// also measures the tag size for layout.
						WedgeAdd(tin11, t14, t15);
						SetShare(tin11, t16);
						SetTag(tin11, tin12);

						break;

					default:

						// error and quit

						throw new Exception("Library.Graph - Unknown record type in file \"" + fname + "\"");

				}

			} while (more);

			// close file

			g_load.Close();

		}

		// === hidden methods

		private PointF PullPointF(string t) {

			// The text must split on ',' into exactly two parts, each parsed with
			// Convert.ToSingle. Any failure is rethrown with the message "Invalid parameter" and
			// the inner reason in braces.
			PointF Result = PointF.Empty;

			try {

				// get two float values from one line

				// calculate item pair

				string[] a;

				a = t.Split(',');

				if (a.Length == 2) {
					Result.X = System.Convert.ToSingle(a[0]);
					Result.Y = System.Convert.ToSingle(a[1]);
				} else {
					throw new Exception("Invalid format");
				}

			} catch (Exception exc) {
				throw new Exception("Invalid parameter {" + exc.Message + "}");
			}

			return Result;

		}

		/// <summary>
		/// Sin, Cos and Tan take degrees, and Asin, Acos and Atan return degrees, all through these
		/// two conversions.
		/// </summary>
		private float Degree_Radian(float a) {
			return (float)(a * System.Math.PI / 180);
		}

		private float Radian_Degree(float a) {
			return (float)(a / System.Math.PI * 180);
		}

		private float Sin(float a) {
			return (float)(System.Math.Sin(Degree_Radian(a)));
		}

		private float Cos(float a) {
			return (float)(System.Math.Cos(Degree_Radian(a)));
		}

		private float Tan(float a) {
			return (float)(System.Math.Tan(Degree_Radian(a)));
		}

		private float Asin(float d) {
			return Radian_Degree((float)System.Math.Asin(d));
		}

		private float Acos(float d) {
			return Radian_Degree((float)System.Math.Acos(d));
		}

		private float Atan(float d) {
			return Radian_Degree((float)System.Math.Atan(d));
		}

		/// <summary>
		/// Packs the colour as 0x00BBGGRR with red in the low byte, the Win32 COLORREF layout, and
		/// drops alpha. For example, (48, 48, 128) becomes 0x803030.
		/// </summary>
		private int ConvertColor(Color color) {
			return color.R | color.G << 8 | color.B << 16;
		}

		/// <summary>
		/// An empty string returns a size of zero without creating a graphics object. Measurements
		/// are cut to whole pixels.
		/// </summary>
		private Size TextSize(string text, Font font) {

			Size Result = Size.Empty;

			if (text.Length > 0) {
				Bitmap b = new Bitmap(1, 1);
				Graphics g = Graphics.FromImage(b);
				SizeF s = g.MeasureString(text, font, 0, StringFormat.GenericTypographic);
				Result.Width = (int)s.Width;
				Result.Height = (int)s.Height;
				g.Dispose();
				b.Dispose();
			}

			return Result;

		}

		/// <summary>
		/// Text lines are stacked in a box centred at TitleX and TitleY of the visible area. For
		/// example, a 600 pixel height with scale 0.1 gives 60 pixel lines in a 50 pixel bold font.
		/// Nothing is painted without lines, or when every line is empty.
		/// </summary>
		private void PaintTitle(Graphics g_draw, bool plate) {

			int n_title = this.title.text.Length;
			if (n_title == 0) {
				return;
			}

			// get visible size of graphics

			int vx_size = System.Convert.ToInt32(g_draw.VisibleClipBounds.Width);
			int vy_size = System.Convert.ToInt32(g_draw.VisibleClipBounds.Height);

			// create font using text scale and line count

			int t_high = (int)(vy_size * this.title.s_text);

			Font f_text = new Font("Arial", t_high * 5 / 6, FontStyle.Bold, GraphicsUnit.Pixel);

			// calculate width of each text line and maxima of width and height

			int t_wide_max = 0;
			int t_high_tot = 0;

			int[] t_wide = new int[n_title];

			for (int i = 0; i < n_title; i++) {

				// calculate width of text

				if (this.title.text[i].Length == 0) {
					t_wide[i] = 0;
				} else {
					SizeF t = g_draw.MeasureString(this.title.text[i], f_text, 0, StringFormat.GenericTypographic);
					t_wide[i] = (int)t.Width;
				}

				// calculate maxima

				if (t_wide_max < t_wide[i]) {
					t_wide_max = t_wide[i];
				}
				t_high_tot += t_high;

			}

			if (t_wide_max > 0 && t_high_tot > 0) {

				// set size of title plate

				t_wide_max += 4;
				// 4 pixels of padding are added to both the width and height of the plate.
				t_high_tot += 4;

				// calculate placement of title plate

				int x_title = (int)(vx_size * this.p_title.X - t_wide_max / 2);
				int y_title = (int)(vy_size * this.p_title.Y - t_high_tot / 2);

				// create and draw title clinch

				if (plate) {

					// The shadow and black border are added only when the plate colour is not pure
					// black, judged on RGB only.
					if (this.c_plate.R != 0 || this.c_plate.G != 0 || this.c_plate.B != 0) {

						int f_title = 4;

						Brush b_blur = new SolidBrush(Color.FromArgb(128, 0, 0, 0));
						g_draw.FillRectangle(b_blur, x_title + f_title, y_title + f_title, t_wide_max, t_high_tot);
						b_blur.Dispose();

						Brush b_clinch = Brushes.Black;
						g_draw.FillRectangle(b_clinch, x_title - 1, y_title - 1, t_wide_max + 2, t_high_tot + 2);

					}

					Brush b_plate = new SolidBrush(this.c_plate);
					g_draw.FillRectangle(b_plate, x_title, y_title, t_wide_max, t_high_tot);
					b_plate.Dispose();

				}

				// print title lines

				int i_pixel = 2;

				for (int i = 0; i < n_title; i++) {

					// calculate horizontal position

					int i_across = (t_wide_max - t_wide[i]) / 2;

					// draw string with outline

					if (this.c_title.R != 0 || this.c_title.G != 0 || this.c_title.B != 0) {

						// Text that is not pure black gets a half-transparent shadow offset by a
						// tenth of the font size.
						int o_hot = (int)(f_text.Size * 0.1f);
						Brush b_oops = new SolidBrush(Color.FromArgb(128, 0, 0, 0));
						g_draw.DrawString(this.title.text[i], f_text, b_oops, x_title + i_across + o_hot, y_title + i_pixel + o_hot, StringFormat.GenericTypographic);
						b_oops.Dispose();

					}

					Brush b_good = new SolidBrush(this.c_title);
					g_draw.DrawString(this.title.text[i], f_text, b_good, x_title + i_across, y_title + i_pixel, StringFormat.GenericTypographic);
					b_good.Dispose();

					// continue vertically

					i_pixel += t_high;

				}

			}

			// dispose font

			f_text.Dispose();

		}

		/// <summary>
		/// Shows one swatch and name for each wedge or, when there are no wedges, for each data
		/// series, in list order. Line height is a 26th of the visible height, for example 23
		/// pixels on a 600 pixel image with a 19 pixel font.
		/// </summary>
		private void PaintLegend(Graphics g_draw, bool plate) {

			// define legend array

			ArrayList l_legend = new ArrayList();

			// add wedges, then plot data

			int count;

			count = this.l_wedge.Count;
			if (count != 0) {
				for (int i = 0; i < count; i++) {
					MyWedge w = (MyWedge)this.l_wedge[i];
					l_legend.Add(new GraphLegend(w.ID, w.c_draw));
				}
			} else {
				count = this.l_data.Count;
				if (count != 0) {
					for (int i = 0; i < count; i++) {
						MyData d = (MyData)this.l_data[i];
						l_legend.Add(new GraphLegend(d.ID, d.c_draw));
					}
				}
			}

			int all_two = l_legend.Count;
			if (all_two > 0) {

				// calculate dimensions and create font

				int vx_size = System.Convert.ToInt32(g_draw.VisibleClipBounds.Width);
				int vy_size = System.Convert.ToInt32(g_draw.VisibleClipBounds.Height);

				int t_high = vy_size / 26;

				Font f_text = new Font("Arial", t_high * 5 / 6, GraphicsUnit.Pixel);

				// find vertical text size

				int l_wide_max = 0;
				int l_high_tot = 0;

				for (int i = 0; i < all_two; i++) {
					GraphLegend g = (GraphLegend)l_legend[i];
					Size s = g_draw.MeasureString(g.ID, f_text, 0, StringFormat.GenericTypographic).ToSize();
					if (l_wide_max < s.Width) {
						l_wide_max = s.Width;
					}
					l_high_tot += t_high;
				}

				if (l_wide_max > 0 && l_high_tot > 0) {

					// set size of title plate and calculate place

					l_wide_max += 4 + t_high;
					l_high_tot += 4;

					int x_title = (int)(vx_size * this.p_legend.X - l_wide_max / 2);
					int y_title = (int)(vy_size * this.p_legend.Y - l_high_tot / 2);

					// draw title clinch

					if (plate) {

						if (this.c_plate.R != 0 || this.c_plate.G != 0 || this.c_plate.B != 0) {

							int f_title = 4;

							Brush b_blur = new SolidBrush(Color.FromArgb(128, 0, 0, 0));
							g_draw.FillRectangle(b_blur, x_title + f_title, y_title + f_title, l_wide_max, l_high_tot);
							b_blur.Dispose();

							Brush b_clinch = Brushes.Black;
							g_draw.FillRectangle(b_clinch, x_title - 1, y_title - 1, l_wide_max + 2, l_high_tot + 2);

						}

						Brush b_plate = new SolidBrush(this.c_plate);
						g_draw.FillRectangle(b_plate, x_title, y_title, l_wide_max, l_high_tot);
						b_plate.Dispose();

					}

					// print title lines

					int i_pixel = 2;

					for (int i = 0; i < all_two; i++) {

						// set vertical offset

						int i_offset = 2;

						// select legend and draw two shadows and coloured square

						GraphLegend g = (GraphLegend)l_legend[i];

	// Two black rectangles behind the coloured square give it a shadow and an outline.
	g_draw.FillRectangle(System.Drawing.Brushes.Black, x_title + i_offset + 4, y_title + i_pixel + 4, t_high - 6, t_high - 6);
	g_draw.FillRectangle(System.Drawing.Brushes.Black, x_title + i_offset + 1, y_title + i_pixel + 1, t_high - 4, t_high - 4);
	g_draw.FillRectangle(new SolidBrush(g.c_draw), x_title + i_offset + 2, y_title + i_pixel + 2, t_high - 6, t_high - 6);

						// cover space

						i_offset += t_high;

						// print string to the left

						if (this.c_legend.R != 0 || this.c_legend.G != 0 || this.c_legend.B != 0) {

							int o_hot = (int)(f_text.Size * 0.1f);
							Brush b_oops = new SolidBrush(Color.FromArgb(128, 0, 0, 0));
							g_draw.DrawString(g.ID, f_text, b_oops, x_title + i_offset + o_hot, y_title + i_pixel + o_hot, StringFormat.GenericTypographic);

						}

						Brush b_good = new SolidBrush(this.c_legend);
						g_draw.DrawString(g.ID, f_text, b_good, x_title + i_offset, y_title + i_pixel, StringFormat.GenericTypographic);
						b_good.Dispose();

						// continue vertically

						i_pixel += t_high;

					}

				}

				// dispose font

				f_text.Dispose();

			}

		}

		/// <summary>
		/// Chooses label indexes for index_min..index_max. It tries step sizes 1, 2, 5, 10, 20, 50
		/// and 100 and always keeps both ends, giving at most 15 labels. For example, 0..40 needs
		/// 41 labels at step 1 and 21 at step 2, so it settles on step 5: 0, 5, …, 40.
		/// </summary>
		private ArrayList MakeColumn(int index_min, int index_max) {

			// set some constants

			ArrayList Result = new ArrayList();

			int i, p, q;

			int[] index_safe = new int[] { 1, 2, 5, 10, 20, 50, 100, 0 };

			int column_show = 15;

			// calculate dynamic index

			for (i = 0; ; i++) {

				// clear array and select frequency

				Result.Clear();

				// The 0 at the end of the list is a sentinel. When every step gives too many
				// labels, only the two ends are returned.
				if (index_safe[i] == 0) {

					Result.Add(index_min);
					Result.Add(index_max);
					break;

				}

				// iterate and add

				bool quit = false;

				for (p = index_min; p <= index_max; p++) {

					if (p == index_min || p == index_max || ((p % index_safe[i]) == 0)) {

						// strip last to maximum

						if (p == index_max && Result.Count > 0) {
							q = Result.Count - 1;
							// A multiple that is closer than half a step to the maximum is dropped
							// so the last two labels do not crowd each other.
							if (p - (int)Result[q] < index_safe[i] >> 1) {
								Result.RemoveAt(q);
							}
						}

						// test whether too many

						if (Result.Count == column_show) {
							quit = true;
							break;
						}

						// add

						Result.Add(p);

					}

				}

				// stop unless too many, else try next frequency

				if (!quit) {
					break;
				}

			}

			return Result;

		}

		/// <summary>
		/// Chooses up to 10 evenly spaced values covering data_min..data_max. Each non-zero end is
		/// extended by 10% of the range, and it tries steps from 1 to 10 million. For example,
		/// 0..80 is too crowded at steps 1 and 5, so it uses step 10: 0, 10, …, 80.
		/// </summary>
		private ArrayList MakeRow(double data_min, double data_max) {

			// set some constants

			ArrayList Result = new ArrayList();

			int i;

			double data_safe = System.Math.Abs(data_max - data_min) * 0.1;

			// An end equal to zero is not padded, so ranges that start or stop at zero keep zero
			// as a bound.
			double data_low = data_min == 0 ? 0 : data_min - data_safe;
			double data_high = data_max == 0 ? 0 : data_max + data_safe;

			double[] all_safe = new double[] { 1, 5, 10, 50, 100, 250, 500, 1000, 2500, 5000, 10000, 25000, 50000, 100000, 250000, 500000, 1000000, 2500000, 5000000, 10000000, 0 };

			int row_show = 10;

			// calculate dynamic data

			for (i = 0; ; i++) {

				// clear array and select frequency

				Result.Clear();

				if (all_safe[i] == 0) {

					// Fallback when every step gives too many values: the two ends, with 0 in
					// between when the range crosses zero.
					Result.Add(data_min);
					if (data_min < 0 && data_max > 0) {
						Result.Add(0);
					}
					Result.Add(data_max);
					break;

				}

				// iterate and add

				bool quit = false;

				// Integer truncation followed by one step back starts below data_min, and the loop
				// then walks up to the first multiple that is not below data_low. For example, -37
				// with step 10 starts at -40.
				double equ = ((int)(data_min / all_safe[i]) - 1) * all_safe[i];
				while (equ < data_low) {
					equ += all_safe[i];
				}

				do {

					// test for outer series

					if (Result.Count == row_show) {
						quit = true;
						break;
					}

					// add

					Result.Add(equ);

					// iterate

					equ += all_safe[i];

				} while (equ <= data_high);

				// stop unless too many, else try next frequency

				if (!quit) {
					break;
				}

			}

			return Result;

		}

	}

}
