/*
 * Two dialogs show log histories in a CtrlLedger grid. FormBasicLog lists every entry of one
 * BasicLogBook, can add a pending "Now" row, and recolors rows from a chosen index onward.
 * FormCrashBasic shows two histories side by side, starting from a shared index. Its radio buttons
 * set which side to keep, and that choice is written back into the CrashBasic when the form
 * closes. Both forms run their Sizer on load and restore saved settings under their IName before
 * filling the grid, then save those settings again on closing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Library {
	/// <summary>
	/// Read-only dialog over a BasicLogBook. Callers must set the public CrashIndex, CrashColor and
	/// pending fields after construction and before the form loads, because Populate reads them
	/// only in the Load handler.
	/// </summary>
	public class FormBasicLog : System.Windows.Forms.Form {

		private CtrlLedger GridLog;
		private Button PushOK;

		/// <summary>
		/// Key passed to Init for loading and saving this form's settings; each form class uses its
		/// own key.
		/// </summary>
		string IName;
		public InitFile Init;

		private Sizer TheSizer;
		private float GrowRate;

		private BasicLogBook TheLog;

		public int      CrashIndex;
		public Color    CrashColor;

		/// <summary>
		/// Both pending fields default to empty, and an empty PendingAction suppresses the "Now"
		/// row.
		/// </summary>
		public string   PendingAction;
		public string   PendingSignature;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The log is only stored here; it is not read until Load, so entries added before showing
		/// still appear.
		/// </summary>
		public FormBasicLog(float grow_rate,BasicLogBook the_log) {
			InitializeComponent();
			//
			this.IName = "FormBasicLog.Init";
			this.Init  = new InitFile();
			//
			this.TheSizer = new Sizer(this);
			this.GrowRate = grow_rate;
			//
			this.TheLog = the_log;
			//
			this.CrashIndex   = -1;
			// Rows from CrashIndex onward take this color; -1 matches no row, so nothing is
			// recolored.
			this.CrashColor   = Color.FromKnownColor(KnownColor.GrayText);
			this.PendingAction    = "";
			this.PendingSignature = "";
		}

		protected override void Dispose(bool disposing) {
			if(disposing)
				if(components != null)
					components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.PushOK = new Button();
			this.GridLog = new CtrlLedger();
			this.SuspendLayout();
			// 
			// PushOK
			// 
			this.PushOK.Anchor = AnchorStyles.Bottom;
			this.PushOK.DialogResult = DialogResult.OK;
			this.PushOK.Location = new Point(184,152);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new Size(64,24);
			this.PushOK.TabIndex = 1;
			this.PushOK.Text = "OK";
			// 
			// GridLog
			// 
			this.GridLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.GridLog.AutoSelect = LedgerAutoSelect.None;
			this.GridLog.CanScrollH = true;
			this.GridLog.CanScrollV = true;
			this.GridLog.CellAlignX = CtrlLedger.LedgerAlignCellX.Left;
			this.GridLog.CellAlignY = CtrlLedger.LedgerAlignCellY.Top;
			this.GridLog.Effects = false;
			this.GridLog.Font = new Font("Microsoft Sans Serif",12F,FontStyle.Regular,GraphicsUnit.Point,((System.Byte)(0)));
			this.GridLog.FootnoteSize = 0;
			this.GridLog.GridLines = LedgerGridLines.None;
			this.GridLog.HeadingSize = 0;
			this.GridLog.HotTracking = false;
			this.GridLog.Location = new Point(8,8);
			this.GridLog.Name = "GridLog";
			this.GridLog.SelectedX = -1;
			this.GridLog.SelectedY = -1;
			this.GridLog.Size = new Size(420,138);
			this.GridLog.TabIndex = 0;
			this.GridLog.TabStop = false;
			this.GridLog.TipActive = false;
			//
			// FormBasicLog
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new Size(5,13);
			this.ClientSize = new Size(432,178);
			this.ControlBox = false;
			this.Controls.Add(this.GridLog);
			this.Controls.Add(this.PushOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new Size(440,172);
			this.Name = "FormBasicLog";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Logbook";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormBasicLog_Closing);
			this.Load += new System.EventHandler(this.FormBasicLog_Load);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Sizing runs first and saved settings are applied after it, both before the grid is
		/// filled.
		/// </summary>
		private void FormBasicLog_Load(object sender,System.EventArgs e) {

			this.TheSizer.Update(this.GrowRate);
			this.TheSizer.FormMin(this.GrowRate);

			this.Init.FileLoad (this.IName);
			this.Init.FormLoad (this);

			// Runs after the saved settings are loaded, so the grid is filled only once per
			// showing.
			this.Populate(this.GridLog,this.TheLog,this.PendingAction,this.PendingSignature,this.CrashIndex,this.CrashColor);

		}

		/// <summary>
		/// Saves the form state under IName so the next dialog with that name can restore it.
		/// </summary>
		private void FormBasicLog_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// Form state is captured into Init before the file is written under IName.
			this.Init.FormSave(this);
			this.Init.FileSave(this.IName);
		}

		/// <summary>
		/// Row 1 holds the headings and entry i goes on row i+2. With count 3 and a pending action,
		/// entries fill rows 2 to 4 and "Now" fills row 5.
		/// </summary>
		private void Populate(CtrlLedger grid,BasicLogBook log, string p_action,string p_signature,int c_index,Color c_color) {

			// Reset clears any earlier content; Suspend is paired with the Resume at the end so
			// the grid redraws once after all cells are set.
			grid.Suspend();
			grid.Reset();

			grid.CanScrollH = true;
			grid.CanScrollV = true;
			grid.TipActive  = true;

			int this_line;
			int this_count;

			grid.HeadingSize = 1;

			grid.CellAlignX  = CtrlLedger.LedgerAlignCellX.Left;

			grid.FontName    = grid.Font.Name;
			// Font settings apply to cells written after them. For example, 12pt becomes a 15pt
			// heading.
			grid.FontSize    = (int) (grid.Font.Size * 1.25f);
			grid.FontItalic  = false;
			grid.FontBold    = true;

			grid[1,1] = "Date";
			grid[2,1] = "Action";
			grid[3,1] = "Signature";
			grid[4,1] = "Reason";

			// Row height is fitted only after the heading text and font are set, so it matches the
			// larger heading font.
			grid.YSize(1,grid.YAuto(1));

			grid.CellAlignX  = CtrlLedger.LedgerAlignCellX.Left;

			grid.FontName    = grid.Font.Name;
			// Returns to the base font size for data rows, so later cells are not drawn at heading
			// size.
			grid.FontSize    = (int) (grid.Font.Size * 1.00f);
			grid.FontItalic  = false;
			grid.FontBold    = false;

			this_count = log.EntryCount;
			// Runs one step past the last entry to add the pending row.
			for(int i = 0;i <= this_count;i ++) {

				// ColorOfText is never reset in the loop, so every row from c_index on keeps
				// c_color.
				if(i == c_index)
					grid.ColorOfText = c_color;

				this_line = grid.HeadingSize + i + 1;

				if(i == this_count) {
					// An empty pending action means no "Now" row. The pending row has no reason
					// column.
					if(p_action.Length <= 0)
						break;

					grid[1,this_line] = "Now";
					grid[2,this_line] = p_action;
					grid[3,this_line] = p_signature;

				} else {
					// Reached only for i below EntryCount, so the indexer is never asked for the
					// pending position.
					BasicLogEntry entry = log[i];

					grid[1,this_line] = entry.TheDate;
					grid[2,this_line] = entry.TheAction;
					grid[3,this_line] = entry.TheSignature;
					grid[4,this_line] = entry.TheReason;

				}

				grid.YSize(this_line,grid.YAuto(this_line));
			}

			// Columns are sized after all rows are filled, plus 16 padding.
			grid.XSize(1,grid.XAuto(1)+16);
			// Widths are fitted to the widest cell in each column, which includes the heading.
			grid.XSize(2,grid.XAuto(2)+16);
			grid.XSize(3,grid.XAuto(3)+16);
			grid.XSize(4,grid.XAuto(4)+16);

			grid.Resume();

		}

	}

	/// <summary>
	/// Conflict dialog comparing two histories of one record. The user's choice is read from the
	/// radio buttons into TheCrash.mode_resolve on closing.
	/// </summary>
	public class FormCrashBasic : System.Windows.Forms.Form {

		private Button PushOK;
		private System.Windows.Forms.Label LabelNote;
		private System.Windows.Forms.Label LabelMessage;
		private System.Windows.Forms.PictureBox PictureIcon;
		private System.Windows.Forms.RadioButton RadioKeepMy;
		private System.Windows.Forms.RadioButton RadioKeepOther;
		private CtrlLedger GridCrash;

		string IName;
		public InitFile Init;

		private Sizer TheSizer;
		private float GrowRate;

		private CrashBasic TheCrash;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// When can_replace is false, "Keep My Changes" is disabled, so only the other side or no
		/// choice can be picked.
		/// </summary>
		public FormCrashBasic(float grow_rate,CrashBasic the_crash) {
			InitializeComponent();
			//
			this.IName = "FormCrashBasic.Init";
			this.Init  = new InitFile();
			//
			this.TheSizer = new Sizer(this);
			this.GrowRate = grow_rate;
			//
			this.TheCrash = the_crash;
			//
			if(TheCrash.can_replace == false)
				this.RadioKeepMy.Enabled = false;
			//
			this.PictureIcon.Image = SystemIcons.Question.ToBitmap();
		}

		protected override void Dispose(bool disposing) {
			if(disposing)
				if(components != null)
					components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.PushOK = new Button();
			this.LabelNote = new System.Windows.Forms.Label();
			this.LabelMessage = new System.Windows.Forms.Label();
			this.PictureIcon = new System.Windows.Forms.PictureBox();
			this.RadioKeepMy = new System.Windows.Forms.RadioButton();
			this.RadioKeepOther = new System.Windows.Forms.RadioButton();
			this.GridCrash = new CtrlLedger();
			this.SuspendLayout();
			// 
			// PushOK
			// 
			this.PushOK.Anchor = AnchorStyles.Bottom;
			this.PushOK.DialogResult = DialogResult.OK;
			this.PushOK.Location = new Point(292,216);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new Size(64,24);
			this.PushOK.TabIndex = 2;
			this.PushOK.Text = "OK";
			// 
			// LabelNote
			// 
			this.LabelNote.Location = new Point(216,8);
			this.LabelNote.Name = "LabelNote";
			this.LabelNote.Size = new Size(304,32);
			this.LabelNote.TabIndex = 1;
			this.LabelNote.Text = "This record has been modified concurrently from another source (see details below" +
				").  What would you like to do?";
			// 
			// LabelMessage
			// 
			this.LabelMessage.Font = new Font("Microsoft Sans Serif",14.25F,FontStyle.Bold,GraphicsUnit.Point,((System.Byte)(0)));
			this.LabelMessage.Location = new Point(44,8);
			this.LabelMessage.Name = "LabelMessage";
			this.LabelMessage.Size = new Size(160,28);
			this.LabelMessage.TabIndex = 0;
			this.LabelMessage.Text = "Storage Conflict";
			// 
			// PictureIcon
			// 
			this.PictureIcon.Location = new Point(8,8);
			this.PictureIcon.Name = "PictureIcon";
			this.PictureIcon.Size = new Size(32,32);
			this.PictureIcon.SizeMode = PictureBoxSizeMode.StretchImage;
			this.PictureIcon.TabIndex = 17;
			this.PictureIcon.TabStop = false;
			// 
			// RadioKeepMy
			// 
			this.RadioKeepMy.Location = new Point(524,8);
			this.RadioKeepMy.Name = "RadioKeepMy";
			this.RadioKeepMy.Size = new Size(128,16);
			this.RadioKeepMy.TabIndex = 2;
			this.RadioKeepMy.Text = "Keep My Changes";
			// 
			// RadioKeepOther
			// 
			this.RadioKeepOther.Location = new Point(524,24);
			this.RadioKeepOther.Name = "RadioKeepOther";
			this.RadioKeepOther.Size = new Size(128,16);
			this.RadioKeepOther.TabIndex = 3;
			this.RadioKeepOther.Text = "Keep Other Changes";
			// 
			// GridCrash
			// 
			this.GridCrash.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.GridCrash.AutoSelect = LedgerAutoSelect.None;
			this.GridCrash.CanScrollH = false;
			this.GridCrash.CanScrollV = true;
			this.GridCrash.CellAlignX = CtrlLedger.LedgerAlignCellX.Left;
			this.GridCrash.CellAlignY = CtrlLedger.LedgerAlignCellY.Top;
			this.GridCrash.Effects = false;
			this.GridCrash.Font = new Font("Microsoft Sans Serif",12F,FontStyle.Regular,GraphicsUnit.Point,((System.Byte)(0)));
			this.GridCrash.FootnoteSize = 0;
			this.GridCrash.GridLines = LedgerGridLines.None;
			this.GridCrash.HeadingSize = 0;
			this.GridCrash.HotTracking = false;
			this.GridCrash.Location = new Point(8,44);
			this.GridCrash.Name = "GridCrash";
			this.GridCrash.SelectedX = -1;
			this.GridCrash.SelectedY = -1;
			this.GridCrash.Size = new Size(644,168);
			this.GridCrash.TabIndex = 18;
			this.GridCrash.TabStop = false;
			this.GridCrash.TipActive = false;
			this.GridCrash.MouseDown += new System.Windows.Forms.MouseEventHandler(this.GridCrash_MouseDown);
			// 
			// FormCrashBasic
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new Size(5,13);
			this.ClientSize = new Size(656,242);
			this.ControlBox = false;
			this.Controls.Add(this.GridCrash);
			this.Controls.Add(this.RadioKeepOther);
			this.Controls.Add(this.RadioKeepMy);
			this.Controls.Add(this.LabelNote);
			this.Controls.Add(this.LabelMessage);
			this.Controls.Add(this.PictureIcon);
			this.Controls.Add(this.PushOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new Size(664,236);
			this.Name = "FormCrashBasic";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Crash";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormCrashBasic_Closing);
			this.Load += new System.EventHandler(this.FormCrashBasic_Load);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Settings are restored before the radios are set from mode_resolve, so the saved form
		/// state cannot override the crash's current choice.
		/// </summary>
		private void FormCrashBasic_Load(object sender,System.EventArgs e) {

			this.TheSizer.Update(this.GrowRate);
			this.TheSizer.FormMin(this.GrowRate);

			this.Init.FileLoad (this.IName);
			this.Init.FormLoad (this);

			// Any other mode leaves both radios unchecked.
			switch(this.TheCrash.mode_resolve) {
				case CrashModeResolve.IndicateThis:   RadioKeepMy.Checked    = true; break;
				case CrashModeResolve.IndicateThat:   RadioKeepOther.Checked = true; break;
				default:
				  break;
			}

			// Filled last, after sizing and settings, as in FormBasicLog.
			this.Populate(this.GridCrash,this.TheCrash);
		}

		private void FormCrashBasic_Closing(object sender, System.ComponentModel.CancelEventArgs e) {

			// If neither radio is checked, mode_resolve keeps its prior value.
			if(this.RadioKeepMy.Checked)
				this.TheCrash.mode_resolve = CrashModeResolve.IndicateThis;
			if(this.RadioKeepOther.Checked)
				this.TheCrash.mode_resolve = CrashModeResolve.IndicateThat;

			this.Init.FormSave(this);
			this.Init.FileSave(this.IName);
		}

		/// <summary>
		/// Only a right click opens a full log; any other button does nothing.
		/// </summary>
		private void GridCrash_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			if(e.Button == MouseButtons.Right) {
				int gridx   = 0;
				int gridy   = 0;
				Rectangle r = Rectangle.Empty;
				Point p     = Point.Empty;
				// Translate turns the pixel position into a grid column and row. Columns outside 1
				// to 6 match neither branch below.
				this.GridCrash.Translate(e.X,e.Y,ref gridx,ref gridy,ref r,ref p);
				// Columns 1-3 show my history and 4-6 the other one. Only my log gets the pending
				// entry.
				if(gridx == 1 || gridx == 2 || gridx == 3)
					this.TheCrash.this_log.DoForm(this,Init,this.GrowRate,this.Text + " - My Changes"   ,this.TheCrash.index,Crash.ColorThis,this.TheCrash.p_action,this.TheCrash.p_signature);
				// The other log's form gets the same index and the ColorThat color, but no pending
				// values.
				if(gridx == 4 || gridx == 5 || gridx == 6) 
					this.TheCrash.that_log.DoForm(this,Init,this.GrowRate,this.Text + " - Other Changes",this.TheCrash.index,Crash.ColorThat);
			}
		}

		/// <summary>
		/// Fills the left half (columns 1-3) from this_log with a possible pending row, then the
		/// right half (4-6) from that_log, with both halves starting at crash.index. Titles and
		/// hints are added last.
		/// </summary>
		private void Populate(CtrlLedger grid,CrashBasic crash) {

			grid.Suspend();
			grid.Reset();

			grid.CanScrollH = true;
			grid.CanScrollV = true;
			grid.TipActive  = true;

			int this_line;
			int this_count;

			// Row 1 is the title, row 2 the hint and row 3 the column headings. Data starts on row
			// 4.
			grid.HeadingSize = 3;

			grid.CellAlignX  = CtrlLedger.LedgerAlignCellX.Left;

			grid.FontName    = grid.Font.Name;
			grid.FontSize    = (int) (grid.Font.Size * 1.00f);
			grid.FontItalic  = false;
			grid.FontBold    = true;

			// Each heading group takes the color of its side, matching the data and titles below
			// it.
			grid.ColorOfText = Crash.ColorThis;
			grid[1,3] = "Date";
			grid[2,3] = "Action";
			grid[3,3] = "Signature";

			grid.ColorOfText = Crash.ColorThat;
			grid[4,3] = "Date";
			grid[5,3] = "Action";
			grid[6,3] = "Signature";

			grid.YSize(3,grid.YAuto(3));

			grid.CellAlignX  = CtrlLedger.LedgerAlignCellX.Left;

			grid.FontName    = grid.Font.Name;
			grid.FontSize    = (int) (grid.Font.Size * 1.00f);
			grid.FontItalic  = false;
			grid.FontBold    = false;

			grid.ColorOfText = Crash.ColorThis;
			this_count = crash.this_log.EntryCount;
			// If crash.index is greater than EntryCount the loop never runs. If it equals
			// EntryCount, only the pending row can appear.
			for(int i = crash.index;i <= this_count;i ++) {

				// Only entries from crash.index on are listed, and that entry lands on row 4. With
				// index 5, entry 7 goes on row 6.
				this_line = grid.HeadingSize + i - crash.index + 1;

				if(i == this_count) {
					if(crash.p_action.Length <= 0)
						break;

					grid[1,this_line] = "Now";
					grid[2,this_line] = crash.p_action;
					grid[3,this_line] = crash.p_signature;

				} else {
					// Only date, action and signature are shown here; the reason column appears
					// only in the full log form.
					BasicLogEntry entry = crash.this_log[i];

					grid[1,this_line] = entry.TheDate;
					grid[2,this_line] = entry.TheAction;
					grid[3,this_line] = entry.TheSignature;

				}

				grid.YSize(this_line,grid.YAuto(this_line));
			}

			grid.XSize(1,grid.XAuto(1)+16);
			grid.XSize(2,grid.XAuto(2)+16);
			grid.XSize(3,grid.XAuto(3)+16);

			grid.ColorOfText = Crash.ColorThat;
			this_count = crash.that_log.EntryCount;
			// Uses < rather than <=, so the other history has no pending row.
			for(int i = crash.index;i < this_count;i ++) {

				// The same row formula as the left half, so entries with equal index sit on the
				// same row across both halves.
				this_line = grid.HeadingSize + i - crash.index + 1;

					BasicLogEntry entry = crash.that_log[i];

					grid[4,this_line] = entry.TheDate;
					grid[5,this_line] = entry.TheAction;
					grid[6,this_line] = entry.TheSignature;

				grid.YSize(this_line,grid.YAuto(this_line));
			}

			// Sized after the right half is filled; the wider title cells come later, so they do
			// not affect these widths.
			grid.XSize(4,grid.XAuto(4)+16);
			grid.XSize(5,grid.XAuto(5)+16);
			grid.XSize(6,grid.XAuto(6)+16);

			// Titles are written after the columns are sized. Each spans three columns, at 12pt
			// times 1.35, which gives 16pt.
			grid.CellAlignX  = CtrlLedger.LedgerAlignCellX.Center;

			grid.FontName    = grid.Font.Name;
			grid.FontSize    = (int) (grid.Font.Size * 1.35f);
			grid.FontItalic  = false;
			grid.FontBold    = true;

			grid.ColorOfText = Crash.ColorThis;
			grid[1,1] = "My Changes";

			grid.ColorOfText = Crash.ColorThat;
			grid[4,1] = "Other Changes";

			grid.FontName    = grid.Font.Name;
			grid.FontSize    = (int) (grid.Font.Size * 1.00f);
			grid.FontItalic  = true;
			grid.FontBold    = false;

			grid.ColorOfText = Crash.ColorThis;
			grid[1,2] = "(Click to view the complete log)";
			grid.ColorOfText = Crash.ColorThat;
			grid[4,2] = "(Click to view the complete log)";

			grid.YSize(1,grid.YAuto(1));
			grid.YSize(2,grid.YAuto(2));

			// Spans are set after the title and hint rows are fitted, so each title covers its
			// three data columns.
			grid.SetSpan(1,1,new Size(3,1));
			grid.SetSpan(1,2,new Size(3,1));

			grid.SetSpan(4,1,new Size(3,1));
			grid.SetSpan(4,2,new Size(3,1));

			// Paired with the Suspend at the start, so every change above shows in one redraw.
			grid.Resume();

		}

	}

}
