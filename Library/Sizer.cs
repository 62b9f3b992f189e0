/*
 * Scales a Windows Forms form and its controls in proportion to the form's size. The constructor
 * hooks the form's Resize event and calls Reset, which records a baseline: the form's minimum,
 * outer and client sizes and font, plus one ControlItem per descendant control that is not a
 * Splitter or scroll bar. While Enable is true, each resize turns the form's size into a grow
 * rate. When that rate changes, Update rescales every font and undocked control from its recorded
 * baseline. One FontList is shared across a single Update so equal fonts are reused.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
namespace Library
{
	public class Sizer
	{
		public Sizer(Form the_form)
		{
			TheForm = the_form;
			TheForm.Resize += new System.EventHandler(Resize);

			ControlList = new ArrayList();
			// The list must exist before Reset, which clears and refills it; Reset also leaves
			// scaling disabled until Enable is set.
			Reset();
		}

		public Size HomeMin
		{
			get
			{
				return new Size(XMin, YMin);
			}
		}

		public Size HomeSize
		{
			get
			{
				return new Size(XSize, YSize);
			}
		}

		public Size HomeClient
		{
			get
			{
				return new Size(XClient, YClient);
			}
		}

		public float GrowRate
		{
			get
			{
				return MyGrowRate;
			}
		}

		public bool Enable
		{
			get
			{
				return MyEnable;
			}
			set
			{
				MyEnable = value;
				if(MyEnable)
				{
					Change();
				}
			}
		}

		public void Reset()
		{
			XMin = TheForm.MinimumSize.Width;
			YMin = TheForm.MinimumSize.Height;
			XSize = TheForm.Size.Width;
			YSize = TheForm.Size.Height;
			XClient = TheForm.ClientSize.Width;
			YClient = TheForm.ClientSize.Height;
			FName = TheForm.Font.Name;
			FSize = TheForm.Font.Size;
			FStyle = TheForm.Font.Style;

			MyGrowRate = 1.0F;
			ControlList.Clear();
			// Append recurses into children, so walking only the form's direct controls records
			// the whole tree.
			for(int i = 0, length = TheForm.Controls.Count; i < length; ++i)
			{
				Append(TheForm.Controls[i]);
			}

			MyEnable = false;
		}

		public void Reset(Control the_control)
		{
			if (the_control.TopLevelControl == TheForm &&
				!(the_control is Splitter) && !(the_control is HScrollBar) &&
				!(the_control is VScrollBar))
			{
				foreach(ControlItem item in ControlList)
				{
					if(ReferenceEquals(item.TheControl, the_control))
					{
						item.Reset();
						break;
					}
				}
			}
		}

		public void Remove(Control the_control)
		{
			if (the_control.TopLevelControl == TheForm && !(the_control is Splitter) &&
				!(the_control is HScrollBar) && !(the_control is VScrollBar))
			{
				foreach(ControlItem item in ControlList)
				{
					if(ReferenceEquals(item.TheControl, the_control))
					{						
						// Children are dropped before their parent, and the loop breaks right
						// after ControlList.Remove, so the enumerator never advances over the
						// changed list.
						for (int i = the_control.Controls.Count, j = 0; j < i; ++j)
						{
							Remove(the_control.Controls[j]);
						}
						
						ControlList.Remove(item);
						break;
					}
				}
			}
		}

		public void Append(Control the_control)
		{
			if (the_control.TopLevelControl == TheForm && !(the_control is Splitter) &&
				!(the_control is HScrollBar) && !(the_control is VScrollBar))
			{
				ControlItem item = new ControlItem(the_control);
				ControlList.Add(item);
				// The control's current bounds and font become its unscaled baseline, then it is
				// scaled to the rate already in force so it matches its siblings.
				if(MyGrowRate != 1.0F)
				{
					item.Refont(MyGrowRate, null);
					item.Resize(MyGrowRate);
				}
					
				for (int i = the_control.Controls.Count, j = 0; j < i; ++j)
				{
					Append(the_control.Controls[j]);
				}
			}
		}

		public void Update(float grow_rate)
		{
			FontList the_fonts = new FontList();
			// For example, a 9-point base font at rate 1.5 becomes 13.5 points.
			float fsize = FSize * grow_rate;
			
			TheForm.Font = the_fonts.Find(FName, fsize, FStyle);
			for(int i = ControlList.Count, j = 0; j < i; ++j)
			{
				ControlItem item = (ControlItem)ControlList[j];
				// Items whose control now belongs to another form are skipped but stay in the
				// list.
				if(item.TheControl.TopLevelControl == TheForm)
				{
					item.Refont(grow_rate, the_fonts);
					item.Resize(grow_rate);
				}
			}
			MyGrowRate = grow_rate;
		}

		private void Change()
		{
			// These are the outer Width and Height, matched against the outer baseline XSize by
			// YSize.
			int client_width = TheForm.Width;
			int client_height = TheForm.Height;
			// This fits the baseline aspect ratio inside the current size, using integer division.
			// With a 400×300 baseline, a 1000×600 form gives width 800 and rate 2.0. A 500×600
			// form gives height 375 and rate 1.25.
			if(client_width > client_height * XSize / YSize)
			{
				client_width = client_height * XSize / YSize;
			}else
			{
				client_height = client_width * YSize / XSize;
			}
			
			float grow_rate = (float)client_height / (float)YSize;
			// An unchanged rate skips the pass, so repeated Resize events do not reassign every
			// font and bound.
			if(MyGrowRate != grow_rate)
			{
				Update(grow_rate);
			}
		}

		public void FormMin(float grow_rate)
		{
			int xmin = (int)(XMin * grow_rate);
			int ymin = (int)(YMin * grow_rate);
			// Each side is the baseline minimum times the rate, truncated toward zero.
			TheForm.MinimumSize = new Size(xmin, ymin);
		}

		public void FormSize(float grow_rate)
		{
			int xclient = (int)(XClient * grow_rate);
			int yclient = (int)(YClient * grow_rate);
			// Changing ClientSize can raise Resize, and while Enable is true that recomputes the
			// rate from the resulting outer size.
			TheForm.ClientSize = new Size(xclient, yclient);
		}

		private void Resize(object sender, System.EventArgs e)
		{
			if(MyEnable)
			{
				Change();
			}
		}

		protected class FontList
		{
			private ArrayList Fonts;

			public FontList()
			{
				Fonts = new ArrayList();
			}

			/// <summary>
			/// Names match case-insensitively, while sizes must be exactly equal floats. A miss
			/// creates and caches a point-unit font.
			/// </summary>
			public Font Find(string font_name, float font_size, FontStyle font_style)
			{
				int index = -1;
				for(int i = Fonts.Count, j = 0; j < i; ++j)
				{
					Font the_font = (Font)Fonts[j];
					if(string.Compare(the_font.Name, font_name, true) == 0 &&
						the_font.Size == font_size && the_font.Style == font_style)
					{
						index = j;
						break;
					}
				}

				if(index == -1)
				{
					index = Fonts.Count;
					Fonts.Add(new Font(font_name, font_size, font_style, GraphicsUnit.Point));
				}
				
				return (Font)Fonts[index];
			}
		}

		protected class ControlItem
		{
			public System.Windows.Forms.Control TheControl;
			public int XSize;
			public int YSize;
			public int ELeft;
			public int ERight;
			public int ETop;
			public int EBottom;
			public string FName;
			public float FSize;
			public FontStyle FStyle;

			public ControlItem(Control the_control)
			{
				TheControl = the_control;
				Reset();
			}

			public void Reset()
			{
				XSize = TheControl.Width;
				YSize = TheControl.Height;
				ELeft = TheControl.Left;
				// This is the gap to the parent's right client edge. A 300-wide parent with a
				// control at left 20 and width 100 gives 180. The control needs a Parent here.
				ERight = TheControl.Parent.ClientSize.Width - XSize - ELeft;
				ETop = TheControl.Top;
				EBottom = TheControl.Parent.ClientSize.Height - YSize - ETop;

				FName = TheControl.Font.Name;
				FSize = TheControl.Font.Size;
				FStyle = TheControl.Font.Style;
			}

			public void Refont(float grow_rate, FontList the_fonts)
			{
				float fsize = FSize * grow_rate;
				if (the_fonts == null)
				{
					// With no list, as when Append calls this, each call builds a new Font.
					TheControl.Font = new Font(FName, fsize, FStyle, GraphicsUnit.Point);
				}else
				{
					TheControl.Font = the_fonts.Find(FName, fsize, FStyle);
				}
			}

			public void Resize(float grow_rate)
			{
				// Docked controls are left to the form's own layout.
				if(TheControl.Dock == DockStyle.None)
				{
					int xsize = (int)(XSize * grow_rate);
					int ysize = (int)(YSize * grow_rate);
					int eleft = (int)(ELeft * grow_rate);
					int eright = (int)(ERight * grow_rate);
					int etop = (int)(ETop * grow_rate);
					int ebottom = (int)(EBottom * grow_rate);
					// The center comes from the current bounds, so a control with no horizontal or
					// vertical anchor keeps its present center on that axis.
					int xcenter = TheControl.Left + TheControl.Width / 2;
					int ycenter = TheControl.Top + TheControl.Height / 2;

					int left;
					switch(TheControl.Anchor & (AnchorStyles.Left | AnchorStyles.Right))
					{
						case AnchorStyles.Left:
							left = eleft;
							break;
						case AnchorStyles.Right:
							left = TheControl.Parent.ClientSize.Width - eright - xsize;
							break;
						case AnchorStyles.Left | AnchorStyles.Right:						
							left = eleft;
							// The control stretches between its scaled margins. At rate 2, margins
							// 20 and 180 become 40 and 360, so a parent now 600 wide gives width
							// 200.
							xsize = TheControl.Parent.ClientSize.Width - eright - eleft;
							break;
						default:
							left = xcenter - xsize / 2;
							break;
					}
					int top;
					switch(TheControl.Anchor & (AnchorStyles.Top | AnchorStyles.Bottom))
					{
						case AnchorStyles.Top:
							top = etop;
							break;
						case AnchorStyles.Bottom:
							top = TheControl.Parent.ClientSize.Height - ebottom - ysize;
							break;
						case AnchorStyles.Top | AnchorStyles.Bottom:						
							top = etop;
							ysize = TheControl.Parent.ClientSize.Height - ebottom - etop;
							break;
						default:
							top = ycenter - ysize / 2;
							break;
					}
					TheControl.SetBounds(left, top, xsize, ysize);
				}
			}
		}	

		private Form TheForm;
		private int XMin;
		private int YMin;
		/// <summary>
		/// Change divides by YSize, so the baseline form height must be non-zero.
		/// </summary>
		private int XSize;
		private int YSize;
		private int XClient;
		private int YClient;
		public string FName;
		public float FSize;
		public FontStyle FStyle;

		/// <summary>
		/// This is the rate last applied. A value of 1.0 means baseline, and Append checks for it.
		/// </summary>
		private float MyGrowRate;
		private ArrayList ControlList;
		private bool MyEnable;
	}

}
