/*
 * Shows a dialog that lists the backup archives in a directory, keeps only those whose archive ID
 * matches a given build, and lets the user pick one or delete one. On load it reads its saved
 * settings, scans and sorts the archives oldest first, fills the grid and sizes the window. On
 * close it stores the chosen file name and the window placement back to the same settings file.
 * Selected turns the grid's selected row into an entry of Items.
 */
namespace Library {
	using System;
	using System.IO;
	using System.Collections;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class FormBackupList : Form {
		private System.Windows.Forms.Button PushDelete;
		private System.Windows.Forms.Panel PanelSelect;
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private CtrlLedger GridList;
		private Label LabelCount;
		/// <summary>
		/// Name passed to InitFile for loading and saving this dialog's settings.
		/// </summary>
		private string IName;
		public InitFile Init;
		private Sizer TheSizer;
		private float GrowRate;
		/// <summary>
		/// Holds the loaded ArchivePack objects in display order; grid rows and deletions index
		/// into it.
		/// </summary>
		private ArrayList Items;
		private string BackDir;
		private string TheBuild;

		private System.ComponentModel.Container components = null;

		public FormBackupList(float grow_rate, string b_dir, string the_build) {
			InitializeComponent();
			IName = "FormBackupList.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
			GrowRate = grow_rate;
			Items = new ArrayList();
			BackDir = b_dir;
			TheBuild = the_build;
			}

		public ArchivePack Selected {
			get {
				ArchivePack f = null;
				int YPos = GridList.SelectedY;
				// A selected row of -1 means nothing is selected, so null is returned.
				if (YPos != -1) { f = (ArchivePack) Items[YPos]; }
				return f;
				}
			}

		protected override void Dispose(bool disposing) {
			if (disposing) { if (components != null) { components.Dispose(); } }
			base.Dispose(disposing);
			}

		private void InitializeComponent() {
			this.PushDelete = new System.Windows.Forms.Button();
			this.PanelSelect = new System.Windows.Forms.Panel();
			this.LabelCount = new System.Windows.Forms.Label();
			this.GridList = new Library.CtrlLedger();
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.PanelSelect.SuspendLayout();
			this.SuspendLayout();
			// 
			// PushDelete
			// 
			this.PushDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.PushDelete.Location = new System.Drawing.Point(212, 8);
			this.PushDelete.Name = "PushDelete";
			this.PushDelete.Size = new System.Drawing.Size(48, 28);
			this.PushDelete.TabIndex = 1;
			this.PushDelete.Text = "Delete";
			this.PushDelete.Click += new System.EventHandler(this.PushDelete_Click);
			// 
			// PanelSelect
			// 
			this.PanelSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.PanelSelect.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.LabelCount,
																					  this.GridList,
																					  this.PushCancel,
																					  this.PushOK});
			this.PanelSelect.Location = new System.Drawing.Point(4, 4);
			this.PanelSelect.Name = "PanelSelect";
			this.PanelSelect.Size = new System.Drawing.Size(204, 172);
			this.PanelSelect.TabIndex = 0;
			// 
			// LabelCount
			// 
			this.LabelCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.LabelCount.Location = new System.Drawing.Point(4, 128);
			this.LabelCount.Name = "LabelCount";
			this.LabelCount.Size = new System.Drawing.Size(196, 16);
			this.LabelCount.TabIndex = 1;
			// 
			// GridList
			// 
			this.GridList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.GridList.AutoSelect = Library.LedgerAutoSelect.Lines;
			this.GridList.CanScrollH = true;
			this.GridList.CanScrollV = true;
			this.GridList.CellAlignX = Library.Align.Left;
			this.GridList.CellAlignY = Library.Align.Left;
			this.GridList.Effects = true;
			this.GridList.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.GridList.FootnoteSize = 0;
			this.GridList.GridLines = Library.LedgerGridLines.None;
			this.GridList.HeadingSize = 0;
			this.GridList.HotTracking = false;
			this.GridList.Location = new System.Drawing.Point(4, 4);
			this.GridList.Name = "GridList";
			this.GridList.SelectedX = -1;
			this.GridList.SelectedY = -1;
			this.GridList.Size = new System.Drawing.Size(196, 120);
			this.GridList.TabIndex = 0;
			this.GridList.TabStop = false;
			this.GridList.TipActive = false;
			this.GridList.DoubleClick += new System.EventHandler(this.GridList_DoubleClick);
			// 
			// PushCancel
			// 
			this.PushCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(118, 148);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 3;
			this.PushCancel.Text = "Cancel";
			// 
			// PushOK
			// 
			this.PushOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(22, 148);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 2;
			this.PushOK.Text = "OK";
			// 
			// FormBackupList
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(264, 178);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.PanelSelect,
																		  this.PushDelete});
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(272, 172);
			this.Name = "FormBackupList";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Restore";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormBackupList_Closing);
			this.Load += new System.EventHandler(this.FormBackupList_Load);
			this.PanelSelect.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void FormBackupList_Load(object sender, System.EventArgs e) {
			// Fonts & size
			TheSizer.Update(GrowRate);
			TheSizer.FormMin(GrowRate);

			// Restore
			Init.FileLoad(IName);

			// Get Last Selection
			string SelectedFile = Init.GetString("AutoSelect");

			// Get resource files
			Items.Clear();
			// Only the archive files directly in BackDir are read. An archive that fails to load
			// is skipped by the empty catch, so it never shows up in the list.
			string[] FileList = Directory.GetFiles(BackDir, "*.NETRes");
			int i, l = FileList.Length;
			for (i = 0; i < l; i++) {
				try {
					ArchivePack f = new ArchivePack();
					f.Load(FileList[i]);
					if (String.Compare(f.List.ID, TheBuild, true) == 0) { Items.Add(f); }
					} catch {}
				}

			// Sort by date entered
			l = Items.Count - 1;
			// Bubble sort by creation date, oldest first. Because it only swaps on a strict
			// greater-than, equal dates keep their file order. For example, dates 3,1,2 become
			// 1,2,3 after the first pass.
			for (; l > 0; l--) {
				for (i = 0; i < l; i++) {
					ArchivePack f1 = (ArchivePack) Items[i];
					ArchivePack f2 = (ArchivePack) Items[i + 1];
					if (f1.List.DateCreate > f2.List.DateCreate) {
						Items[i] = f2;
						Items[i + 1] = f1;
						}
					}
				}

			// Show them
			ShowList(SelectedFile);

			// Size window
			if (!Init.Exists("WinSize")) {
				// Used only when no saved size exists. It starts from the scroll bar sizes, adds
				// the width of column 0, the heading rows and six rows' height, then grows the
				// form by the difference from the grid's current size plus 4 pixels.
				Size TheGrid = new Size(SystemInformation.VerticalScrollBarWidth, SystemInformation.HorizontalScrollBarHeight);
				TheGrid.Width += GridList.GetXSize(0);
				for (i = 0; i < GridList.HeadingSize; i++) { TheGrid.Height += GridList.GetYSize(i + 1); }
				TheGrid.Height += GridList.GetYSize(i + 1) * 6;
				Size TheInit = Size.Empty;
				TheInit.Width = Size.Width + (TheGrid.Width - GridList.Width) + 4;
				TheInit.Height = Size.Height + (TheGrid.Height - GridList.Height) + 4;
				Init.TokenSet("WinSize", TheInit);
				}

			// Position
			Init.FormLoad(this);
			}

		private void FormBackupList_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			if (!e.Cancel) {
				if (DialogResult == DialogResult.OK) {
					// Only the file name is stored, without the path, because ShowList matches
					// entries by file name.
					Init.TokenSet("AutoSelect", Path.GetFileName(Selected.Name));
					}
				// Placement and settings are saved on Cancel as well as on OK.
				Init.FormSave(this);
				Init.FileSave(IName);
				}
			}

		private void GridList_DoubleClick(object sender, System.EventArgs e) {
			Point TheCursor = Cursor.Position;
			Point TheOrigin = GridList.PointToScreen(Point.Empty);
			// Converts the screen cursor position into coordinates relative to the grid before hit
			// testing.
			int x = TheCursor.X - TheOrigin.X;
			int y = TheCursor.Y - TheOrigin.Y;
			int xx = 0, yy = 0;
			GridList.HitTest(x, y, ref xx, ref yy);
			if ((yy != 0) && PushOK.Enabled) { PushOK.PerformClick(); }
			}

		private void PushDelete_Click(object sender, System.EventArgs e) {

			// Get selected
			int YPos = GridList.SelectedY;

			// If one selected
			if (YPos != -1) {

				// Confirm
				if (MessageBox.Show("Delete the selected backup?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
					try {
						// Delete it and refresh
						File.Delete(((ArchivePack) Items[YPos]).Name);
						// The entry is removed only after the file delete succeeds. The refresh
						// passes an empty name, so the first entry becomes selected.
						Items.RemoveAt(YPos);
						ShowList();
						} catch {
						MessageBox.Show("Could not delete the backup.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
					}

				}
			else { MessageBox.Show("Select a backup.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning); }

			}

		private void ShowList() { ShowList(String.Empty); }

		private void ShowList(string auto) {

			// Disable controls
			PushDelete.Enabled = false;
			// All buttons stay disabled while the grid is rebuilt. Cancel is always re-enabled
			// afterwards, and OK and Delete only when there are entries.
			PushOK.Enabled = false;
			PushCancel.Enabled = false;

			// Grid
			GridList.Suspend();
			GridList.Reset();
			GridList.CanScrollV = true;
			GridList.CanScrollH = true;
			GridList.HotTracking = false;
			GridList.TipActive = false;
			GridList.Effects = true;
			GridList.AutoSelect = LedgerAutoSelect.Cell;

			// Show records
			int i, l = Items.Count;
			if (l != 0) {

				// Columns
				GridList.HeadingSize = 1;
				GridList.FontName = GridList.Font.Name;
				// The heading font is 1.25 times the grid font and the row height is 120% of that
				// size. For example, a 12 point font gives a 15 point heading and a row height of
				// 18.
				GridList.FontSize = (int) (GridList.Font.Size * 1.25F);
				GridList.FontBold = true;
				GridList.FontItalic = false;
				GridList.FontUnder = false;
				GridList.YSize(1, (GridList.FontSize * 120 / 100));
				GridList.CellAlignX = Align.Left;
				GridList[1, 1] = "Backup Date";
				GridList[2, 1] = "Description";

				// Show lines
				GridList.FontName = GridList.Font.Name;
				GridList.FontSize = (int) (GridList.Font.Size * 1F);
				GridList.FontBold = false;
				GridList.FontItalic = false;
				GridList.FontUnder = false;
				int j = 0;
				for (i = 0; i < l; i++) {
					ShowFile(i);
					// If several entries match, the last one wins. With no match, j stays 0.
					if (String.Compare(auto, Path.GetFileName(((ArchivePack) Items[i]).Name), true) == 0) { j = i; }
					}

				// Resize
				GridList.XSize(1, GridList.XAuto(1) + (int) (GridList.Font.Size * 1F));
				GridList.XSize(2, GridList.XAuto(2) + (int) (GridList.Font.Size * 1F));

				// Select last selection or first one
				GridList.SelectedY = j;
				}

			// Resume grid
			GridList.Resume();

			// Count
			LabelCount.Text = l.ToString() + " Backup(s)";

			// Enable controls
			if (l == 0) { PushCancel.Enabled = true; }
			else {
				PushDelete.Enabled = true;
				PushOK.Enabled = true;
				PushCancel.Enabled = true;
				}
			}

		private void ShowFile(int k) {
			ArchivePack f = (ArchivePack) Items[k];
			// Entries start below the heading rows. With HeadingSize 1, entry 0 goes to row 2.
			int n = k + (GridList.HeadingSize + 1);
			GridList.YSize(n, (GridList.FontSize * 120 / 100));
			GridList.CellAlignX = Align.Left;
			// The date is shown on a 12-hour clock with AM/PM.
			GridList[1, n] = f.List.DateCreate.ToString("MM-dd-yyyy hh:mm tt");
			GridList[2, n] = f.List.Description;
			}

		}
	}
