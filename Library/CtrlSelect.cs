/*
 * A Windows Forms control that shows a column or row of image buttons and lets one of them be
 * selected. CtrlSelectItem keeps a color bitmap and a grayscale copy, and returns one or the other
 * depending on Enabled. CtrlSelect keeps its items in an ArrayList whose slots may be null,
 * divides its client area evenly among them, and paints every button into an offscreen bitmap.
 * Mouse moves set a hover target through MouseHit and MouseTarget, and a mouse down turns that
 * target into the selection and raises SelectChange. Setting Count empties every slot and clears
 * the selection, so items must be assigned through the indexer after Count.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.CompilerServices;
using Library;

namespace Library {
// ==================================================
public class CtrlSelectItem {
	// ==================================================

	private Bitmap i_color;
	/// <summary>
	/// Made in the Image setter. Release disposes both this copy and i_color, so the bitmap passed
	/// in is owned by the item from then on.
	/// </summary>
	private Bitmap i_gray;		// copy with GrayScale effect

	public bool Enabled;
	public object Tag;

	//////////////////////////////////////////////////

	public CtrlSelectItem() {
		Image = null;
		Enabled = true;
		Tag = null;
	}

	//--------------------------------------------------

	public CtrlSelectItem(Bitmap Image) {
		this.Image = Image;
		Enabled = true;
		Tag = null;
	}

	//--------------------------------------------------

	public CtrlSelectItem(string FName) {
		if(File.Exists(FName)) {
			// A missing file throws before any image is stored, so no item is built from an absent
			// file.
			Image = Picture.SafeLoad(FName);
		} else {
			// file does not exist
			throw new Exception("Library.CtrlSelectItem - Image file \"" + FName + "\" not found");
		}
		Enabled = true;
		Tag = null;
	}

	//--------------------------------------------------

	~CtrlSelectItem() {
		// Disposes both bitmaps, including the one the caller passed in.
		Release();
	}

	//--------------------------------------------------

	public Bitmap Image {
		// Property to set and get item image

		get {
			Bitmap Bmp;

			// The choice is made on each read, so changing Enabled switches the returned bitmap
			// without setting the image again.
			if(Enabled) {
				Bmp = i_color;
			} else {
				Bmp = i_gray;
			}
			return(Bmp);
		}

		set {
			Release();

			// test for null

			if(value == null) {
				i_color = null;
				i_gray = null;
				return;
			}

			// store image and grayscale copy

			i_color = value;
			// The grayscale effect is applied in place to the copy, so the caller's bitmap stays
			// in color.
			i_gray = Picture.SafeCopy(value);
			Imaging.GrayScale(i_gray);
		}
	}

	//--------------------------------------------------

	private void Release() {
		// release images

		if(i_color != null) i_color.Dispose();
		if(i_gray  != null) i_gray.Dispose();
	}
}

// ==================================================
public class CtrlSelect : Control {
	// ==================================================

	private const int LAYOUT_VERT = 0;
	private const int LAYOUT_HORZ = 1;

	/// <summary>
	/// Selected item, or -1 for none. Only a non-null, enabled slot can become the selection.
	/// </summary>
	private int index;
	/// <summary>
	/// Item under the mouse, or -1. Like index, it only takes non-null, enabled slots.
	/// </summary>
	private int target;
	private bool track;
	private ArrayList items;
	/// <summary>
	/// LAYOUT_VERT stacks items top to bottom and LAYOUT_HORZ places them left to right.
	/// </summary>
	private int layout;

	/// <summary>
	/// Called with no arguments after the selection changes, whether through SelectIndex or a
	/// click.
	/// </summary>
	private EventSelectChange o_Select;

	//////////////////////////////////////////////////

	public CtrlSelect() {
		// no TAB-Stop
		TabStop = false;

		// other initialization
		Cursor = Cursors.Hand;

		// attach event handlers
		Paint += new PaintEventHandler(Select_Paint);
		Resize += new EventHandler(Select_Resize);
		MouseMove += new MouseEventHandler(Select_MouseMove);
		MouseDown += new MouseEventHandler(Select_MouseDown);
		MouseLeave += new EventHandler(Select_MouseLeave);

		// initialize variables
		index = -1;
		target = -1;
		track = false;
		items = new ArrayList();
		layout = LAYOUT_VERT;
	}

	//--------------------------------------------------

	public int SelectIndex {
		// Property to set and get the selected item index

		get {
			return(index);
		}

		set {
			// Setting the current value does nothing and raises no event. With 3 items and item 1
			// disabled, setting 1 leaves index unchanged, while setting 5 throws from Verify.
			if(index != value) {
				bool Ok = false;

				if(value == -1) {
					Ok = true;
				} else {
					Verify(value);
					CtrlSelectItem Item = (CtrlSelectItem) items[value];
					if((Item != null) && Item.Enabled) Ok = true;
				}
				if(Ok) {
					index = value;
					Draw();
					if(o_Select != null) o_Select();
				}
			}
		}
	}

	//--------------------------------------------------

	public bool HotTracking {
		// Property to set and get mouse hot tracking
		// hot tracking shows the enabled item under the
		// mouse pointer

		get {
			return(track);
		}

		set {
			if(track != value) {
				track = value;
				Draw();
			}
		}
	}

	//--------------------------------------------------

	public int Count {
		// Property to get and set number of items

		get {
			return(items.Count);
		}

		set {
			// Resets selection and target without raising SelectChange, and refills with null
			// slots even when the count is the same. A negative value leaves zero items.
			index = -1;
			target = -1;
			items.Clear();
			for(int i = 0; i < value; i++) {
				items.Add(null);
			}
			Draw();
		}
	}

	//--------------------------------------------------

	public CtrlSelectItem this[int i] {
		// Property to get and set an item

		get {
			// get item

			Verify(i);
			return((CtrlSelectItem) items[i]);
		}

		set {
			// set item

			Verify(i);
			// A null value is allowed. The slot is then drawn with its border only.
			items[i] = value;
			Draw();
		}
	}

	//--------------------------------------------------

	public int ItemLayout {
		// Property to get and set item layout

		get {
			return(layout);
		}

		set {
			// Only 0 or 1 are accepted, and any other value throws.
			if(layout != value) {
				switch(value) {
					case LAYOUT_VERT:
					case LAYOUT_HORZ: {
						layout = value;
						Draw();
					} break;
					default: {
						// invalid layout
						throw new Exception("Library.CtrlSelect - Invalid layout");
					}
				}
			}
		}
	}

	//--------------------------------------------------

	private void Draw() {
		// display all items

		Invalidate(false);
		// Invalidate followed by Update repaints at once instead of waiting for the message loop.
		Update();
	}

	//--------------------------------------------------

	private void Verify(int i) {
		// verify an index and notify if invalid

		if((i < 0) || (i >= items.Count)) {
			// index out of range
			throw new Exception("Library.CtrlSelect - Invalid index");
		}
	}

	//--------------------------------------------------

	private int MouseHit(int x, int y) {
		// find index of the item at the specified location

		int index;
		int count;
		int size_h;
		int size_w;
		int size_t;

		index = -1;
		count = items.Count;
		if(count > 0) {
			if(layout == LAYOUT_VERT) {
				size_h = ClientSize.Height;
				size_t = size_h / count;
				// Integer cell size. For a vertical layout with height 100 and 3 items, size_t is
				// 33, so y=70 gives 2 and y=99 gives -1 because the leftover pixels belong to no
				// item. When there are more items than pixels, size_t is 0 and -1 is returned,
				// which avoids dividing by zero.
				if((size_t > 0) && (y >= 0) && (y < count * size_t)) {
					index = (y / size_t);
				}
			} else {
				size_w = ClientSize.Width;
				size_t = size_w / count;
				if((size_t > 0) && (x >= 0) && (x < count * size_t)) {
					index = (x / size_t);
				}
			}
		}
		return(index);
	}

	//--------------------------------------------------

	private bool MouseTarget(int i) {
		// set the target of the mouse to index
		// return value indicates whether the target was changed

		bool Ok = false;

		// Returns false only when the pointer is over a null or disabled slot, and in that case
		// the previous target stays. Moving to -1 or to an enabled item succeeds.
		if(target != i) {
			// target has changed
			if(i == -1) {
				Ok = true;
			} else {
				CtrlSelectItem Item = (CtrlSelectItem) items[i];
				if((Item != null) && Item.Enabled) Ok = true;
			}
			if(Ok) {
				target = i;
				// Hovering only affects the picture when hot tracking is on.
				if(track) Draw();
			}
		} else {
			// target has not changed
			Ok = true;
		}
		return(Ok);
	}

	//--------------------------------------------------

	public event EventSelectChange SelectChange {
		// event triggered when the select index changes

		[MethodImpl(MethodImplOptions.Synchronized)]
		add {
			o_Select += value;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		remove {
			o_Select -= value;
		}
	}

	//--------------------------------------------------

	protected override void OnPaintBackground(PaintEventArgs pevent) {
	}

	//--------------------------------------------------

	private void Select_Paint(object sender, PaintEventArgs e) {
		// display items

		int width = ClientSize.Width;
		int height = ClientSize.Height;

		// Everything is drawn into this bitmap first and copied to the screen in one DrawImage at
		// the end.
		Bitmap Bmp = new Bitmap(width, height);
		Graphics G = Graphics.FromImage(Bmp);

		// background

		Brush Back = new SolidBrush(BackColor);
		G.FillRectangle(Back, 0, 0, width, height);
		Back.Dispose();

		// items

		int count = items.Count;
		if(count > 0) {
			int width_i;
			int height_i;
			if(layout == LAYOUT_VERT) {
				width_i = ClientSize.Width;
				// Uses the same integer division as MouseHit, so the painted cells match the hit
				// areas. Leftover pixels at the far end show plain background.
				height_i = ClientSize.Height / count;
			} else {
				width_i = ClientSize.Width / count;
				height_i = ClientSize.Height;
			}

			Pen light = new Pen(Color.FromKnownColor(KnownColor.ControlLightLight));
			Pen dark = new Pen(Color.FromKnownColor(KnownColor.ControlDark));
			Pen mid = new Pen(Color.FromKnownColor(KnownColor.ControlDarkDark));
			Pen dark_dark = new Pen(Color.FromKnownColor(KnownColor.Black));

			for(int i = 0; i < count; i++) {
				ButtonState State;
				if(i == index) {
					State = ButtonState.Pushed;
				} else {
					State = ButtonState.Normal;
				}

				// item area

				Rectangle ItemRect;
				if(layout == LAYOUT_VERT) {
					ItemRect = new Rectangle(0, i * height_i, width_i, height_i);
				} else {
					ItemRect = new Rectangle(i * width_i, 0, width_i, height_i);
				}
				Rectangle TargetRect = ItemRect;
				// The picture sits one pixel inside the border.
				TargetRect.Inflate(-1, -1);

				// draw item picture

				CtrlSelectItem Item = (CtrlSelectItem) items[i];
				if((Item != null) && (Item.Image != null)) {
					if(Item.Enabled) {
						bool lite = false;
						if(i == index) {
							// The selected item is shifted by one pixel to look pressed and is
							// never highlighted.
							TargetRect.Offset(1, 1);
						} else if(i == target) {
							// The highlight applies only to the enabled target that is not
							// selected, and only while tracking is on.
							if(track) lite = true;
						}
						if(lite) {
							ImageAttributes Attrib = new ImageAttributes();
							Attrib.SetGamma((float) 0.7);
							G.DrawImage(Item.Image, TargetRect, 0, 0, Item.Image.Width, Item.Image.Height, GraphicsUnit.Pixel, Attrib);
						} else {
							G.DrawImage(Item.Image, TargetRect);
						}
					} else {
						// The Image getter already returns the gray copy here. This matrix keeps
						// RGB and halves alpha, so the item is drawn at half opacity.
						ColorMatrix CM = new ColorMatrix();
						CM.Matrix00 = (float) 1.0;
						CM.Matrix11 = (float) 1.0;
						CM.Matrix22 = (float) 1.0;
						CM.Matrix33 = (float) 0.5;
						CM.Matrix44 = (float) 1.0;
						ImageAttributes Attrib = new ImageAttributes();
						Attrib.SetColorMatrix(CM, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
						G.DrawImage(Item.Image, TargetRect, 0, 0, Item.Image.Width, Item.Image.Height, GraphicsUnit.Pixel, Attrib);
					}
				}

				// draw border

				switch(State) {
					case ButtonState.Normal: {
						G.DrawLine(light, ItemRect.Left, ItemRect.Bottom - 1, ItemRect.Left, ItemRect.Top);
						G.DrawLine(light, ItemRect.Left, ItemRect.Top, ItemRect.Right - 1, ItemRect.Top);
						G.DrawLine(dark_dark, ItemRect.Left, ItemRect.Bottom - 1, ItemRect.Right - 1, ItemRect.Bottom - 1);
						G.DrawLine(dark_dark, ItemRect.Right - 1, ItemRect.Bottom - 1, ItemRect.Right - 1, ItemRect.Top);
						G.DrawLine(mid, ItemRect.Left + 1, ItemRect.Bottom - 2, ItemRect.Right - 2, ItemRect.Bottom - 2);
						G.DrawLine(mid, ItemRect.Right - 2, ItemRect.Bottom - 2, ItemRect.Right - 2, ItemRect.Top + 1);
					} break;
					case ButtonState.Pushed: {
						G.DrawLine(light, ItemRect.Left, ItemRect.Bottom - 1, ItemRect.Right - 1, ItemRect.Bottom - 1);
						G.DrawLine(light, ItemRect.Right - 1, ItemRect.Bottom - 1, ItemRect.Right - 1, ItemRect.Top);
						G.DrawLine(mid, ItemRect.Left, ItemRect.Bottom - 1, ItemRect.Left, ItemRect.Top);
						G.DrawLine(mid, ItemRect.Left, ItemRect.Top, ItemRect.Right - 1, ItemRect.Top);
						G.DrawLine(dark, ItemRect.Left + 1, ItemRect.Bottom - 2, ItemRect.Left + 1, ItemRect.Top + 1);
						G.DrawLine(dark, ItemRect.Left + 1, ItemRect.Top + 1, ItemRect.Right - 2, ItemRect.Top + 1);
					} break;
				}
			}

			light.Dispose();
			dark.Dispose();
			mid.Dispose();
			dark_dark.Dispose();
		}

		G.Dispose();
		// The bitmap is copied at the origin and then disposed.
		e.Graphics.DrawImage(Bmp, 0, 0);
		Bmp.Dispose();
	}

	//--------------------------------------------------

	private void Select_Resize(object sender, EventArgs e) {
		// recalc sizes and display items

		if(!ClientSize.IsEmpty) {
			// Skips the repaint when the client area is empty, for example when the control is
			// minimized.
			Draw();
		}
	}

	//--------------------------------------------------

	private void Select_MouseLeave(object sender, EventArgs e) {
		// turn mouse hot tracking OFF

		MouseTarget(-1);
	}

	//--------------------------------------------------

	private void Select_MouseMove(object sender, MouseEventArgs e) {
		// turn mouse hot tracking ON if it is having an effect

		MouseTarget(MouseHit(e.X, e.Y));
	}

	//--------------------------------------------------

	private void Select_MouseDown(object sender, MouseEventArgs e) {
		// Any mouse button counts. Over a disabled or null slot MouseTarget returns false and
		// nothing changes. A click on the leftover pixels hits -1, which sets the target and the
		// index to -1, so the selection is cleared and SelectChange is raised.
		if(MouseTarget(MouseHit(e.X, e.Y))) {
			if(index !=target) {
				// change the index
				index = target;
				Draw();
				if(o_Select != null) o_Select();
			}
		}
	}
}

//--------------------------------------------------

public delegate void EventSelectChange();
}
