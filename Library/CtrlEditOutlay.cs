/*
 * Edits a grid of decimal values through a hosted CtrlLedger, with one column per added series and
 * one row per age from AgeStart to AgeStop. Each column keeps a working array and a baseline
 * array. Set writes both; Put, popup edits and copy commands write only the working array, which
 * lets the Revert menu restore the baseline. Data cell (x, y) maps to ledger cell (x + 3,
 * HeadingSize + y + 1): ledger columns 1 and 2 hold the row label and padding, and the top rows
 * hold headings. Ledger mouse events track a hovered cell and an optional marked cell, open a
 * TextBox or ComboBox editor on left click, and open a Copy/Revert menu on right click, while
 * Reset, Add, IndexMode and font changes rebuild the whole ledger through DisplayInit.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Library;


namespace Library
{
public class CtrlEditOutlay : Control
{
/// <summary>
/// One column of the grid, with arrays indexed by row offset from AgeStart rather than by age.
/// </summary>
protected class MyData
    {
        /// <summary>
        /// Working values, which are shown and edited; Copy is the baseline that Revert restores.
        /// </summary>
        public decimal[] Data;
        public decimal[] Copy;
        /// <summary>
        /// Heading lines stacked above the column and aligned to the bottom of the heading area.
        /// </summary>
        public string[] Heading;
        public int Format;
        public int Digits;
        /// <summary>
        /// MyKey entries; when this is non-empty the column is edited through a dropdown instead of
        /// a text box.
        /// </summary>
        public ArrayList Keys;

        public MyData (int age_start, int age_stop)
            {
            // Ages 20 to 65, for example, give 46 slots.
            int wide = age_stop - age_start + 1;
            
            Data = new decimal [wide];
            Copy = new decimal [wide];
            Heading = new string [0];
            Format = 0;
            Digits = 0;
            Keys = new ArrayList ();
            }

        public string KeyText (int i)
            {
            // The index is not checked, so callers pass one returned by KeyFind.
            MyKey K = (MyKey) Keys [i];
            return K.Text;
            }
        /// <summary>
        /// Linear search for the first key whose value equals d exactly, returning -1 when no key
        /// matches.
        /// </summary>
        public int KeyFind (decimal d)
            {
            int i = -1;
            int n = Keys.Count;
            
            for (int k = 0; k < n; k++) {
                MyKey K = (MyKey) Keys [k];
                if (K.Data == d) {
                    i = k;
                    break;
                    }
                }

            return i;
            }
        /// <summary>
        /// A format outside 0–2 yields an empty string, but Add accepts only 0–2.
        /// </summary>
        public string TextOut(decimal d)
			{
			string s = string . Empty;
			switch ( Format ) {
				case 0:{
					s = TextForm . SetReal( d , Digits );
					break;
					}
				case 1:{
					s = TextForm . SetDollar( d , Digits );
					break;
					}
				case 2:{
					s = TextForm . SetPercent( d , Digits );
					break;
					}
				}
			return s;
			}


        /// <summary>
        /// True when the working value differs from the baseline, which is what makes a cell
        /// revertible.
        /// </summary>
        public bool CanRestoreThis (int i)
            {
            bool b = false;
            if (Data [i] != Copy [i]) {
                b = true;
                }
            return b;
            }
        /// <summary>
        /// Stops at the first changed cell, since one is enough to enable reverting the column.
        /// </summary>
        public bool CanRestoreData ()
            {
            bool b = false;

            int n = Data.Length;
            for (int i = 0; i < n; i++) {
                if (CanRestoreThis (i)) {
                    b = true;
                    break;
                    }
                }

            return b;
            }
        
        }
/// <summary>
/// Pairs a display label with the decimal value stored when that label is chosen.
/// </summary>
protected class MyKey
    {
        public string Text;
        public decimal Data;

        public MyKey ()
            {
            Text = string . Empty;
            Data = 0;
            }
        public MyKey (string the_text, decimal the_data)
            {
            Text = the_text;
            Data = the_data;
            }

        /// <summary>
        /// The ComboBox shows items through ToString, so the dropdown lists labels.
        /// </summary>
        public override string ToString()
            {
            return Text;
            }
        }
/// <summary>
/// Data coordinates: X is the column index and Y is the row offset from AgeStart, not ledger
/// coordinates.
/// </summary>
protected class MyCell
    {
        public int X;
        public int Y;

        public MyCell ()
            {
            X = 0;
            Y = 0;
            }
        public MyCell (int x, int y)
            {
            X = x;
            Y = y;
            }

        public bool Test (int x, int y)
            {
            bool b = false;
            if (X == x) {
                if (Y == y) {
                    b = true;
                    }
                }
            return b;
            }
        }
/// <summary>
/// Carries the right-clicked cell, so menu handlers can recover it through GetContextMenu.
/// </summary>
protected class MyMenu : ContextMenu
    {
        public int X;
        public int Y;

        public MyMenu (int x, int y)
            {
            X = x;
            Y = y;
            }
        }
protected class PopupTextBox : TextBox
    {
        /// <summary>
        /// Reporting these keys as input keys lets them reach Text_KeyDown instead of being
        /// consumed by focus navigation or dialog key handling.
        /// </summary>
        protected override bool IsInputKey (Keys keyData) 
            {
            bool b = false;
            
            switch (keyData) {
                case Keys.Tab:
                case Keys.Enter:
                case Keys.Escape:
                case Keys.Tab | Keys.Shift: {
                    b = true;
                    break;
                    }
                default: {
                    b = base.IsInputKey(keyData); 
                    break;
                    }
                }

            return b;
            }
        }
protected class PopupComboBox : ComboBox
    {
        /// <summary>
        /// Same key handling as PopupTextBox, so List_KeyDown receives Tab, Enter and Escape.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
            {
            bool b = false;
            
            switch (keyData) {
                case Keys.Tab:
                case Keys.Enter:
                case Keys.Escape:
                case Keys.Tab | Keys.Shift: {
                    b = true;
                    break;
                    }
                default: {
                    b = base.IsInputKey(keyData);
                    break;
                    }
                }

            return b;
            }
        }


public CtrlLedger Ledger;

/// <summary>
/// 0 labels rows with ages; 1 labels them with 1-based row numbers.
/// </summary>
private int index_mode;
/// <summary>
/// MyData columns in the order added; the position in this list is the x used everywhere.
/// </summary>
private ArrayList Data;
private int AgeStart;
private int AgeStop;

/// <summary>
/// MouseOver is drawn with a Window background. MouseMark is the source of a pending "Through Age"
/// copy and is drawn bold. Both are null when unused.
/// </summary>
private MyCell MouseOver;
private MyCell MouseMark;

/// <summary>
/// Pixel widths derived from the font size in DisplayInit and reused by Wide.
/// </summary>
private int wide_age;
private int wide_pad;
private int wide_data;


public CtrlEditOutlay ()
    {
    TabStop = false;
    Resize += new EventHandler (Control_Resize);
    FontChanged += new EventHandler (Control_FontChanged);

    // The ledger fills the control and is anchored on all sides, so it resizes with it.
    Ledger = new CtrlLedger ();
    Ledger.Location = new Point (0, 0);
    Ledger.Size = new Size (Size.Width, Size.Height);
    Ledger.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
    Ledger.CellOver += new EventLedgerCellOver (Ledger_CellOver);
    Ledger.CellClick += new EventLedgerCellClick (Ledger_CellClick);
    Ledger.Scrolled += new EventLedgerScrolled (Ledger_Scrolled);
    Controls.Add (Ledger);

    index_mode = 0;

    Data = new ArrayList ();
    // Starts with ages 0 to 100 and no columns.
    Reset (0, 100);
    }

public int IndexMode
    {
    get
        {
        return index_mode;
        }
    set
        {
		// Only 0 and 1 are accepted, and the ledger is rebuilt so the row labels change.
		switch ( value ) {
			case 0:
			case 1:{
			    index_mode = value;
			    DisplayInit ();
			    break;
				}
			default:{
			    throw new Exception ("Library.CtrlEditOutlay - Invalid \"IndexMode\"");
				}
			}
        }
    }

public int XMin
    {
    get
        {
        return 0;
        }
    }
public int XMax
    {
    get
        {
        // Gives -1 when no column has been added.
        return Data.Count - 1;
        }
    }
public int YMin
    {
    get
        {
        // YMin and YMax are absolute ages, the y accepted by Get, Set and Put.
        return AgeStart;
        }
    }
public int YMax
    {
    get
        {
        return AgeStop;
        }
    }

public void Reset (int age_start, int age_stop)
    {
    // All columns are dropped, because their arrays are sized for the old range.
    Data.Clear ();

    if (age_start > age_stop) {
        // Reversed bounds are swapped, so Reset(65, 20) covers 20 to 65.
        Utility.Swap (ref age_start, ref age_stop);
        }
    AgeStart = age_start;
    AgeStop = age_stop;

    DisplayInit ();
    }

public void Add (string[] heading, int format, int digits)
    {
    Add (heading, format, digits, new ArrayList ());
    }
public void Add (string [] heading, int format, int digits, SortedList keys)
    {
    ArrayList k = new ArrayList ();

    // Each entry must pair a string key with a decimal value, or the call throws. Entries are
    // taken in sorted key order and encoded as "text\tvalue" for the ArrayList overload.
    int n = keys.Count;
    for (int i = 0; i < n; i++) {
        object o_key = keys.GetKey (i);
        if (o_key is string) {
            string s_key = (string) o_key;
            object o_data = keys.GetByIndex (i);
            if (o_data is decimal) {
                decimal d_data = (decimal) o_data;
                // Converted with decimal.ToString and parsed back by Convert.ToDecimal in the
                // other overload.
                k.Add (s_key + "\t" + d_data.ToString ());
                }
            else {
                throw new Exception ("Library.CtrlEditOutlay - Invalid key definition");
                }
            }
        else {
            throw new Exception ("Library.CtrlEditOutlay - Invalid key definition");
            }
        }

    Add (heading, format, digits, k);
    }
public void Add (string [] heading, int format, int digits, ArrayList keys)
    {
    // Arrays are sized from the current age range, and a later Reset discards this column.
    MyData data = new MyData (AgeStart, AgeStop);

    int h = heading.Length;
    // An empty heading keeps the zero-length array set by MyData.
    if (h > 0) {
        data.Heading = new string [h];
        heading.CopyTo (data.Heading, 0);
        }

	switch ( format ) {
		case 0:
		case 1:
		case 2:{
	        data.Format = format;
			break;
			}
		default:{
		    throw new Exception ("Library.CtrlEditOutlay - Invalid \"Format\"");
			}
		}

    // Digits is not range-checked; it sets display digits and the rounding in Text_Leave.
    data.Digits = digits;

    for (int i = 0; i < keys.Count; i++) {
        if (keys [i] is string) {
            string s = (string) keys [i];
            // "Low\t1" becomes label "Low" with value 1. A label containing a tab splits into more
            // than two parts and throws. Because the column is added only after the loop, a bad
            // key leaves Data unchanged.
            string [] w = s.Split (new char [] {'\t'});
            if (w.Length == 2) {
                string the_text = w [0];
                decimal the_data = Convert.ToDecimal (w [1]);
                MyKey m = new MyKey (the_text, the_data);
                data.Keys.Add (m);
                }
            else {
                throw new Exception ("Library.CtrlEditOutlay - Invalid key definition");
                }
            }
        else {
            throw new Exception ("Library.CtrlEditOutlay - Invalid key definition");
            }
        }

    Data.Add (data);

    // Every Add rebuilds the whole ledger.
    DisplayInit ();
    }

/// <summary>
/// x is a column index and y an absolute age; with AgeStart 20, Get(0, 25) reads slot 5 of column
/// 0.
/// </summary>
public decimal Get (int x, int y)
    {
    decimal z = 0;
    
    if (x < 0) {
        throw new Exception ("Library.CtrlEditOutlay - Invalid index {X = " + x.ToString () + "}");
        }

    if (x < Data.Count) {
    
        if (y < AgeStart || y > AgeStop) {
            throw new Exception ("Library.CtrlEditOutlay - Invalid index {Y = " + y.ToString () + "}");
            }

        y = y - AgeStart;
        MyData data = (MyData) Data [x];
        z = data.Data [y];
        }
    else {
        throw new Exception ("Library.CtrlEditOutlay - Invalid index {X = " + x.ToString () + "}");
        }

    return z;
    }
/// <summary>
/// Writes both the working value and the baseline, so the cell counts as unchanged and Revert
/// returns to this value.
/// </summary>
public void Set (int x, int y, decimal d)
    {
    if (x < 0) {
        throw new Exception ("Library.CtrlEditOutlay - Invalid index {X = " + x.ToString () + "}");
        }

    if (x < Data.Count) {

        if (y < AgeStart || y > AgeStop) {
            throw new Exception ("Library.CtrlEditOutlay - Invalid index {Y = " + y.ToString () + "}");
            }

        y = y - AgeStart;
        MyData data = (MyData) Data [x];
        data.Data [y] = d;
        data.Copy [y] = d;
        // Display takes the row offset, not the age.
        Display (x, y);
        }
    else {
        throw new Exception ("Library.CtrlEditOutlay - Invalid index {X = " + x.ToString () + "}");
        }
    }
public decimal this [int x, int y]
    {
    get
        {
        return Get (x, y);
        }
    set
        {
        Set (x, y, value);
        }
    }
/// <summary>
/// Writes only the working value, so the cell shows as changed in the Revert menu.
/// </summary>
public void Put (int x, int y, decimal d)
    {
    if (x < 0) {
        throw new Exception ("Library.CtrlEditOutlay - Invalid index {X = " + x.ToString () + "}");
        }

    if (x < Data.Count) {

        if (y < AgeStart || y > AgeStop) {
            throw new Exception ("Library.CtrlEditOutlay - Invalid index {Y = " + y.ToString () + "}");
            }

        y = y - AgeStart;
        MyData data = (MyData) Data [x];
        data.Data [y] = d;
        Display (x, y);
        }
    else {
        throw new Exception ("Library.CtrlEditOutlay - Invalid index {X = " + x.ToString () + "}");
        }
    }
/// <summary>
/// Fills an age range after swapping reversed ends; both ends are validated before any write, and
/// the whole grid is redrawn while the ledger is suspended.
/// </summary>
public void Put (int x, int y_start, int y_stop, decimal d)
    {
    if (x < 0) {
        throw new Exception ("Library.CtrlEditOutlay - Invalid index {X = " + x.ToString () + "}");
        }

    if (x < Data.Count) {

        if (y_start > y_stop) {
            Utility.Swap (ref y_start, ref y_stop);
            }

        if (y_start < AgeStart || y_stop > AgeStop) {
            throw new Exception ("Library.CtrlEditOutlay - Invalid index range {Y = " + y_start.ToString () + " to " + y_stop.ToString () + "}");
            }

        MyData data = (MyData) Data [x];
        for (int i = y_start; i <= y_stop; i++) {
            int j = i - AgeStart;
            data.Data [j] = d;
            }

        Ledger.Suspend ();
        DisplayAll ();
        Ledger.Resume ();
        }
    else {
        throw new Exception ("Library.CtrlEditOutlay - Invalid index {X = " + x.ToString () + "}");
        }
    }

/// <summary>
/// With font size 10 the widths are 25, 5 and 80, so Wide(2) is 190 pixels plus the vertical scroll
/// bar width.
/// </summary>
public int Wide (int x)
    {
    return wide_age + wide_pad + wide_data * x + SystemInformation.VerticalScrollBarWidth;
    }

/// <summary>
/// The ledger's bold, back colour and text colour are set before the cell text is written. A marked
/// cell is bold, a hovered cell gets the Window background, and a keyed column whose value matches
/// no key shows the formatted number in gray.
/// </summary>
private void Display (int x, int y)
    {
    Ledger.FontBold = false;
    if (MouseMark != null) {
        if (MouseMark.Test (x, y)) {
            Ledger.FontBold = true;
            }
        }
        
    Ledger.ColorOfBack = Color.FromKnownColor (KnownColor.Control);
    if (MouseOver != null) {
        if (MouseOver.Test (x, y)) {
            Ledger.ColorOfBack = Color.FromKnownColor (KnownColor.Window);
            }
        }

    MyData data = (MyData) Data [x];
    string text = string . Empty;
    if (data.Keys.Count == 0) {
        text = data.TextOut (data.Data [y]);
        Ledger.ColorOfText = Color.FromKnownColor (KnownColor.ControlText);
        }
    else {
        int i = data.KeyFind (data.Data [y]);
        if (i == -1) {
            text = data.TextOut (data.Data [y]);
            Ledger.ColorOfText = Color.FromKnownColor (KnownColor.GrayText);
            }
        else {
            text = data.KeyText (i);
            Ledger.ColorOfText = Color.FromKnownColor (KnownColor.ControlText);
            }
        }

    // Converts data coordinates to ledger coordinates past the label, padding and heading rows.
    Ledger [x + 3, Ledger.HeadingSize + y + 1] = text;
    }
private void DisplayAll ()
    {
    int wide = Data.Count;
    for (int x = 0; x < wide; x++) {
        int high = AgeStop - AgeStart + 1;
        for (int y = 0; y < high; y++) {
            Display (x, y);
            }
        }
    }
/// <summary>
/// Font size 10 gives height 12 and width 10, and from them wide_age 25, wide_pad 5 and wide_data
/// 80.
/// </summary>
private void DisplayInit ()
    {
    string font = Font.Name;
    float size = Font.Size;
    int height = (int) (size * 1.2f);
    int width = (int) (size * 1.0f);

    wide_age = (int) (width * 2.5);
    wide_pad = (int) (width * 0.5);
    wide_data = (int) (width * 8.0);

    // Hover and mark are cleared because the ledger is reset and its shape may change.
    MouseOver = null;
    MouseMark = null;

    Ledger.Reset ();

    Ledger.Suspend ();

    Ledger.XSize (1, wide_age);
    Ledger.XSize (2, wide_pad);

    // Starting at 1 keeps a row for the Age/Year label even when no column has headings.
    int heading = 1;
    int wide = Data.Count;
    for (int x = 0; x < wide; x++) {
        MyData data = (MyData) Data [x];
        int size_of_heading = data.Heading.Length;
        if (heading < size_of_heading) {
            heading = size_of_heading;
            }
        Ledger.XSize (x + 3, wide_data);
        }
    Ledger.HeadingSize = heading;

    for (int i = 0; i < heading; i++) {
        Ledger.YSize (i + 1, height + 6);
        }

    Ledger.CellAlignX = CtrlLedger.LedgerAlignCellX.Center;

    Ledger.FontName = font;
    Ledger.FontSize = height;
    Ledger.FontBold = true;

    // The label sits in the last heading row, directly above the first data row.
    if (index_mode == 0) {
        Ledger [1, heading] = "Age";
        }
    else {
        Ledger [1, heading] = "Year";
        }

    for (int x = 0; x < wide; x++) {
        MyData data = (MyData) Data [x];
        int heading_per_data = data.Heading.Length;
        for (int y = 0; y < heading_per_data; y++) {
            // Bottom alignment: with 3 heading rows, a one-line heading goes to row 3 and a
            // two-line heading to rows 2 and 3.
            Ledger [x + 3, heading - heading_per_data + y + 1] = data.Heading [y];
            }
        }

    Ledger.CellAlignX = 2;

    Ledger.FontName = font;
    // Data rows use the plain font size, while headings use the larger height.
    Ledger.FontSize = width;
    Ledger.FontBold = false;

    int high = AgeStop - AgeStart + 1;
    for (int y = 0; y < high; y++) {
        Ledger.YSize (heading + y + 1, width + 6);
        string s;
        if (index_mode == 0) {
            // With AgeStart 30, row 0 shows "30" in mode 0 and "1" in mode 1.
            s = (AgeStart + y).ToString ();
            }
        else {
            s = (y + 1).ToString ();
            }
        Ledger [1, heading + y + 1] = s;
        }

    // Values are written only after the layout and labels are in place.
    DisplayAll ();

    Ledger.Resume ();
    }

/// <summary>
/// Redraws only when the hover moves to a different cell, clearing the old highlight before drawing
/// the new one.
/// </summary>
private void Target (int x, int y)
    {
    if (MouseOver != null) {
        if (!MouseOver.Test (x, y)) {
            MyCell m = MouseOver;
            MouseOver = new MyCell (x, y);
            Display (m.X, m.Y);
            Display (x, y);
            }
        }
    else {
        MouseOver = new MyCell (x, y);
        Display (x, y);
        }
    }
/// <summary>
/// Finds the popup editor by the name "input", ignoring case, searching from the end and stopping
/// at the first match. The editor's position is fixed from the cell rectangle at click time, which
/// is why resize, font change and scroll close it.
/// </summary>
private void CloseInput ()
    {
    int count = Ledger.Controls.Count;
    for (int i = count; i > 0; i--) {
        int j = i - 1;
        Control c = Ledger.Controls [j];
        if (string.Compare (c.Name, "input", true) == 0) {
            c.Hide ();
            c.Dispose ();
            Ledger.Controls.Remove (c);
            break;
            }
        }
    }
/// <summary>
/// True if any column has a cell that differs from its baseline.
/// </summary>
private bool CanRestoreAll ()
    {
    bool b = false;

    int wide = Data.Count;
    for (int x = 0; x < wide; x++) {
        MyData data = (MyData) Data [x];
        if (data.CanRestoreData ()) {
            b = true;
            break;
            }
        }

    return b;
    }
private void RestoreThis (object sender, System.EventArgs e)
    {
    MyMenu m = (MyMenu) ((MenuItem) sender).GetContextMenu ();
    MyData data = (MyData) Data [m.X];
    // The ref local writes straight into the array slot; m.Y is a row offset.
    ref decimal d = ref data.Data [m.Y];
    d = data.Copy [m.Y];
    Display (m.X, m.Y);
    }
private void RestoreData (object sender, System.EventArgs e)
    {
    MyMenu m = (MyMenu) ((MenuItem) sender).GetContextMenu ();
    MyData data = (MyData) Data [m.X];
    // Overwrites the whole working column with its baseline.
    data.Copy.CopyTo (data.Data, 0);
    Ledger.Suspend ();
    DisplayAll ();
    Ledger.Resume ();
    }
private void RestoreAll (object sender, System.EventArgs e)
    {
    int wide = Data.Count;
    for (int x = 0; x < wide; x++) {
        MyData data = (MyData) Data [x];
        data.Copy.CopyTo (data.Data, 0);
        }
    Ledger.Suspend ();
    DisplayAll ();
    Ledger.Resume ();
    }

/// <summary>
/// Only marks the source cell. The fill happens on the next left click in the same column, and a
/// right click cancels it.
/// </summary>
private void CopyToAge (object sender, System.EventArgs e)
    {
    MyMenu m = (MyMenu) ((MenuItem) sender).GetContextMenu ();

    MouseMark = new MyCell (m.X, m.Y);

    Display (m.X, m.Y);
    Cursor = Cursors.Hand;
    }
private void CopyToEnd (object sender, System.EventArgs e)
    {
    MyMenu m = (MyMenu) ((MenuItem) sender).GetContextMenu ();

    MyData data = (MyData) Data [m.X];
    int set_start = m.Y;
    // With ages 20 to 65 and the click on row 10 (age 30), rows 10 to 45 receive that value; only
    // working values change.
    int set_stop = AgeStop - AgeStart;
    decimal d = data.Data [m.Y];

    SetData (m.X, set_start, set_stop, d);
    }

/// <summary>
/// Commits unless Escape cleared Tag. The text is parsed by TextForm.GetDecimal and rounded to
/// Digits, so Digits 2 turns 3.14159 into 3.14. The editor then removes and disposes itself.
/// </summary>
private void Text_Leave (object sender, EventArgs e)
    {
    TextBox T = (TextBox) sender;

    if (T.Tag != null) {
        if (T.Tag is MyCell) {
            MyCell c = (MyCell) T.Tag;
            MyData data = (MyData) Data [c.X];
            ref decimal d = ref data.Data [c.Y];
            d = Math.Round (TextForm.GetDecimal (T.Text), data.Digits);
            Display (c.X, c.Y);
            }
        }

    T.Hide ();
    T.Parent.Controls.Remove (T);
    T.Dispose ();
    }
private void Text_KeyDown (object sender, KeyEventArgs e)
    {
    TextBox T = (TextBox) sender;

    switch (e.KeyCode) {
        case Keys.Tab: {
            // Moving focus to the parent makes the box lose focus, so Text_Leave commits before
            // the next cell is brought into view.
            T.Parent.Focus ();
            MyCell c = (MyCell) T.Tag;
            int x = c.X;
            int y = c.Y;
            if (e.Shift) {
                // Shift+Tab steps up and Tab steps down within 0 to AgeStop - AgeStart; at an edge
                // the editor still closes but nothing else is brought into view.
                if (y > 0) {
                    y--;
                    Ledger.BringIntoView (x + 3, Ledger.HeadingSize + y + 1, MouseButtons.Left);
                    }
                }
            else {
                if (y < (AgeStop - AgeStart)) {
                    y++;
                    Ledger.BringIntoView (x + 3, Ledger.HeadingSize + y + 1, MouseButtons.Left);
                    }
                }
            e.Handled = true;
            break;
            }
        case Keys.Enter: {
            T.Parent.Focus ();
            e.Handled = true;
            break;
            }
        case Keys.Escape: {
            // Clearing Tag makes Text_Leave discard the typed text.
            T.Tag = null;
            T.Parent.Focus ();
            e.Handled = true;
            break;
            }
        }
    }

/// <summary>
/// With no selection the value is kept but the cell is still redrawn; an Escape-cleared Tag skips
/// both.
/// </summary>
private void List_Leave (object sender, EventArgs e)
    {
    ComboBox B = (ComboBox) sender;

    if (B.Tag != null) {
        if (B.Tag is MyCell) {
            MyCell c = (MyCell) B.Tag;
            MyData data = (MyData) Data [c.X];
            ref decimal d = ref data.Data [c.Y];
            MyKey k = (MyKey) B.SelectedItem;
            if (k != null) {
                d = k.Data;
                }
            Display (c.X, c.Y);
            }
        }

    B.Hide ();
    B.Parent.Controls.Remove (B);
    B.Dispose();
    }
/// <summary>
/// Mirrors Text_KeyDown: Tab and Enter commit through List_Leave, and Escape clears Tag so nothing
/// is written.
/// </summary>
private void List_KeyDown (object sender, KeyEventArgs e)
    {
    ComboBox B = (ComboBox) sender;
    switch (e.KeyCode) {
        case Keys.Tab: {
            B.Parent.Focus ();
            MyCell c = (MyCell) B.Tag;
            int x = c.X;
            int y = c.Y;
            if (e.Shift) {
                if (y > 0) {
                    y--;
                    Ledger.BringIntoView (x + 3, Ledger.HeadingSize + y + 1, MouseButtons.Left);
                    }
                }
            else {
                if (y < (AgeStop - AgeStart)) {
                    y++;
                    Ledger.BringIntoView (x + 3, Ledger.HeadingSize + y + 1, MouseButtons.Left);
                    }
                }
			e.Handled = true;
            break;
            }
        case Keys.Enter: {
            B.Parent.Focus ();
            e.Handled = true;
            break;
            }
        case Keys.Escape: {
            B.Tag = null;
            B.Parent.Focus ();
            e.Handled = true;
            break;
            }
        }
    }

/// <summary>
/// Takes row offsets, not ages, writes only working values, and redraws each cell while the ledger
/// is suspended.
/// </summary>
private void SetData (int x, int set_start, int set_stop, decimal d)
    {
    if (set_start > set_stop) {
        Utility.Swap (ref set_start, ref set_stop);
        }

    MyData data = (MyData) Data [x];

    Ledger.Suspend ();
    for (int i = set_start; i <= set_stop; i++) {
        data.Data [i] = d;
        Display (x, i);
        }
    Ledger.Resume ();
    }

private void Control_Resize (object sender, EventArgs e)
    {
    CloseInput ();
    }
private void Control_FontChanged (object sender, EventArgs e)
    {
    CloseInput ();
    // Widths and font sizes come from the font, so the grid is rebuilt.
    DisplayInit ();
    }

private void Ledger_CellOver (int x, int y)
    {
    int LEFT_CELL = 3;
    int TOP_CELL = Ledger.HeadingSize + 1;

	// With HeadingSize 2, ledger cell (4, 5) becomes data cell (1, 2). Points over the label,
	// padding or heading rows clear the hover.
	x = x - LEFT_CELL;
	y = y - TOP_CELL;

	if (x >= 0 && y >= 0) {
	    Target (x, y);
		}
	else {
        if (MouseOver != null) {
            MyCell c = MouseOver;
            MouseOver = null;
            Display (c.X, c.Y);
            }
		}
	}
private void Ledger_CellClick (int x, int y, Rectangle cell_rectangle, Point mouse_offset, MouseButtons mouse_button)
    {
	// Updates MouseOver to the clicked cell; a click outside the data area leaves it null and is
	// ignored.
	Ledger_CellOver (x, y);

    if (MouseOver != null) {
        x = MouseOver.X;
        y = MouseOver.Y;
        switch (mouse_button) {
            case MouseButtons.Left: {
                // With a pending mark, a click in the same column fills from the mark row to the
                // clicked row. Mark at row 2 and click at row 7 fill rows 2 to 7; a click at row 0
                // is swapped to fill 0 to 2. A click in another column just cancels the mark.
                if (MouseMark != null) {
                    MyCell m = MouseMark;
                    MouseMark = null;
                    if (x == m.X) {
                        MyData data = (MyData) Data [x];
                        int set_start = m.Y;
                        int set_stop = y;
                        decimal d = data.Data [m.Y];
                        SetData (x, set_start, set_stop, d);
                        }
                    else {
                        Display (m.X, m.Y);
                        }
                    Cursor = Cursors.Default;
                    }
                else {
                    // Growing the rectangle by one pixel on each side lets the editor cover the
                    // cell border.
                    cell_rectangle.Inflate (1, 1);
                    MyData data = (MyData) Data [x];
                    if (data.Keys.Count == 0) {
                        TextBox T = new PopupTextBox ();
                        T.Name = "input";
                        T.Font = new Font (Font.Name, Font.Size, Font.Style, GraphicsUnit.Pixel);
                        T.Tag = new MyCell (x, y);
                        T.TabIndex = 0;
                        T.TabStop = false;
                        T.Location = new Point (Ledger.Location.X + cell_rectangle.X, Ledger.Location.Y + cell_rectangle.Y);
                        T.Size = cell_rectangle.Size;
                        T.TextAlign = HorizontalAlignment.Right;
                        // Prefilled with the formatted value and fully selected, so typing
                        // replaces it.
                        T.Text = data.TextOut (data.Data [y]);
                        T.SelectAll ();
                        T.Leave += new System.EventHandler (Text_Leave);
                        T.KeyDown += new KeyEventHandler (Text_KeyDown);
                        Ledger.Controls.Add (T);
                        T.BringToFront ();
                        T.Show ();
                        T.Focus ();
                        }
                    else {
                        ComboBox B = new PopupComboBox ();
                        B.Name = "input";
                        B.Font = new Font (Font.Name, Font.Size, Font.Style, GraphicsUnit.Pixel);
                        B.Tag = new MyCell (x, y);
                        B.TabIndex = 0;
                        B.TabStop = false;
                        B.Location = new Point (Ledger.Location.X + cell_rectangle.X, Ledger.Location.Y + cell_rectangle.Y);
                        B.Size = cell_rectangle.Size;
                        // DropDownList allows only the listed items to be chosen.
                        B.DropDownStyle = ComboBoxStyle.DropDownList;

                        int n = data.Keys.Count;
                        for (int i = 0; i < n; i++) {
                            MyKey k = (MyKey) data.Keys [i];
                            B.Items.Add (k);
                            if (k.Data == data.Data [y]) {
                                B.SelectedItem = k;
                                }
                            }
                        // A baseline value that matches no key is added as an extra item labelled
                        // with its formatted number, so it can still be chosen.
                        decimal d = data.Copy [y];
                        if (data.KeyFind (d) == -1) {
                            MyKey k = new MyKey (data.TextOut (d), d);
                            B.Items.Add (k);
                            if (k.Data == data.Data [y]) {
                                B.SelectedItem = k;
                                }
                            }

                        B.Leave += new System.EventHandler (List_Leave);
                        B.KeyDown += new KeyEventHandler (List_KeyDown);
                        Ledger.Controls.Add (B);
                        B.BringToFront ();
                        B.Show ();
                        B.Focus ();
                        }
                    }
                break;
                }
            case MouseButtons.Right: {
                // A right click cancels any pending mark before the menu opens.
                if (MouseMark != null) {
                    MyCell m = MouseMark;
                    MouseMark = null;
                    Display (m.X, m.Y);
                    Cursor = Cursors.Default;
                    }
                
                MyData data = (MyData) Data [x];

                MyMenu m0 = new MyMenu (x, y);
                // Copy is disabled when a keyed column's current value matches no key.
                bool b = true;
                if (data.Keys.Count > 0) {
	                if (data.KeyFind (data.Data [y]) == -1) {
	                    b = false;
	                    }
	                }

                MenuItem m1 = new MenuItem ("Copy");
                
                if (b == true) {
                    m1.MenuItems.Add (new MenuItem ("Through Age...", new EventHandler (CopyToAge)));
                    m1.MenuItems.Add (new MenuItem ("Through End", new EventHandler (CopyToEnd)));
                    }
                else {
                    m1.Enabled = false;
                    }

                MenuItem m2 = new MenuItem ("Revert");

                bool b1 = false;
                bool b2 = false;
                bool b3 = false;
                // b1 is this cell, b2 this column and b3 any column. A changed cell implies the
                // other two, hence the cascade.
                if (data.CanRestoreThis (y)) {
                    b1 = true;
                    b2 = true;
                    b3 = true;
                    }
                else if (data.CanRestoreData ()) {
                    b2 = true;
                    b3 = true;
                    }
                else if (CanRestoreAll ()) {
                    b3 = true;
                    }
                if (b1 || b2 || b3) {
                    // The item names the baseline value, using the key label when one matches.
                    string text = string . Empty;
                    if (data.Keys.Count == 0) {
                        text = data.TextOut (data.Copy [y]);
                        }
                    else {
                        int i = data.KeyFind (data.Copy [y]);
                        if (i == -1) {
                            text = data.TextOut (data.Copy [y]);
                            }
                        else {
                            text = data.KeyText (i);
                            }
                        }
                    MenuItem m3 = new MenuItem ("This Item to " + text, new EventHandler (RestoreThis));
                    if (!b1) {
                        m3.Enabled = false;
                        }
                    m2.MenuItems.Add (m3);
                    // "This Column" is offered only with more than one column; with one column it
                    // would repeat "All".
                    if (Data.Count > 1) {
                        MenuItem m4 = new MenuItem ("This Column", new EventHandler (RestoreData));
                        if (!b2) {
                            m4.Enabled = false;
                            }
                        m2.MenuItems.Add (m4);
                        }
                    MenuItem m5 = new MenuItem ("All", new EventHandler (RestoreAll));
                    if (!b3) {
                        m5.Enabled = false;
                        }
                    m2.MenuItems.Add (m5);
                    }
                else {
                    m2.Enabled = false;
                    }

                m0.MenuItems.Add (m1);
                m0.MenuItems.Add (new MenuItem ("-"));
                m0.MenuItems.Add (m2);

                // The menu opens at the cell corner plus the mouse offset, in this control's
                // coordinates.
                Point p = new Point (Ledger.Location.X + cell_rectangle.X + mouse_offset.X, Ledger.Location.Y + cell_rectangle.Y + mouse_offset.Y);
                m0.Show (this, p);

                break;
                }
            }
        }
    }
private void Ledger_Scrolled ()
    {
    // Scrolling moves cells away from the editor's fixed position, so the editor is closed.
    CloseInput ();
}
}
}
