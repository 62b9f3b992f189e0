/*
 * Shows a ScoreList in a dialog: its date and version, a ledger grid of per-item scores with a
 * veto mark, a meter image of the percentage, and the comments of the selected row. On load, the
 * size, position and splitter are restored from an InitFile stored under IName, and they are saved
 * back on closing. When animate is set and the list has items, a timer reveals one row per tick
 * and recomputes the meter from the revealed scores, keeping Close disabled until every row is
 * shown. Otherwise all rows and the list's own percent are shown at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Library;

namespace RaldeVo
{
	public class FormScore : Form
	{
		private System.Windows.Forms.Panel PanelLower;
		private System.Windows.Forms.Splitter Splitter;
		private System.Windows.Forms.Panel PanelUpper;
		private System.Windows.Forms.Label LabelDate;
		private System.Windows.Forms.TextBox TextDate;
		private System.Windows.Forms.TextBox TextVersion;
		private System.Windows.Forms.Label LabelVersion;
		private System.Windows.Forms.PictureBox PictureMeter;
		private Library.CtrlLedger GridList;
		private System.Windows.Forms.Label LabelComments;
		private System.Windows.Forms.TextBox TextComments;
		private System.Windows.Forms.Button PushClose;
		private System.Windows.Forms.Timer TimerMain;
		private System.ComponentModel.IContainer components;

		public InitFile Init;

		private string IName;
		private Sizer TheSizer;
		private float GrowRate;

		private ScoreList TheList;
		private bool Animate;

		/// <summary>
		/// The grow rate is only used on load, where Sizer sizes the form and sets its minimum.
		/// </summary>
		public FormScore(float grow_rate, ScoreList the_list, bool animate)
		{
			this.InitializeComponent();
			this.IName = "FormScore.Init";
			this.Init = new InitFile();
			this.TheSizer = new Sizer(this);
			this.GrowRate = grow_rate;
			this.TheList = the_list;
			this.Animate = animate;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if ((components != null))
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.PanelLower = new System.Windows.Forms.Panel();
			this.PushClose = new System.Windows.Forms.Button();
			this.TextComments = new System.Windows.Forms.TextBox();
			this.LabelComments = new System.Windows.Forms.Label();
			this.Splitter = new System.Windows.Forms.Splitter();
			this.PanelUpper = new System.Windows.Forms.Panel();
			this.GridList = new Library.CtrlLedger();
			this.PictureMeter = new System.Windows.Forms.PictureBox();
			this.TextVersion = new System.Windows.Forms.TextBox();
			this.LabelVersion = new System.Windows.Forms.Label();
			this.TextDate = new System.Windows.Forms.TextBox();
			this.LabelDate = new System.Windows.Forms.Label();
			this.TimerMain = new System.Windows.Forms.Timer(this.components);
			this.PanelLower.SuspendLayout();
			this.PanelUpper.SuspendLayout();
			this.SuspendLayout();
			// 
			// PanelLower
			// 
			this.PanelLower.Controls.Add(this.PushClose);
			this.PanelLower.Controls.Add(this.TextComments);
			this.PanelLower.Controls.Add(this.LabelComments);
			this.PanelLower.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.PanelLower.Location = new System.Drawing.Point(0, 298);
			this.PanelLower.Name = "PanelLower";
			this.PanelLower.Size = new System.Drawing.Size(392, 148);
			this.PanelLower.TabIndex = 2;
			// 
			// PushClose
			// 
			this.PushClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PushClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushClose.Location = new System.Drawing.Point(164, 120);
			this.PushClose.Name = "PushClose";
			this.PushClose.Size = new System.Drawing.Size(64, 24);
			this.PushClose.TabIndex = 2;
			this.PushClose.Text = "Close";
			// 
			// TextComments
			// 
			this.TextComments.AcceptsReturn = true;
			this.TextComments.Anchor = ((AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
			this.TextComments.AutoSize = false;
			this.TextComments.Location = new System.Drawing.Point(4, 28);
			this.TextComments.Multiline = true;
			this.TextComments.Name = "TextComments";
			this.TextComments.ReadOnly = true;
			this.TextComments.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.TextComments.Size = new System.Drawing.Size(384, 88);
			this.TextComments.TabIndex = 1;
			this.TextComments.Text = "";
			// 
			// LabelComments
			// 
			this.LabelComments.Location = new System.Drawing.Point(8, 8);
			this.LabelComments.Name = "LabelComments";
			this.LabelComments.Size = new System.Drawing.Size(80, 16);
			this.LabelComments.TabIndex = 0;
			this.LabelComments.Text = "Comments";
			// 
			// Splitter
			// 
			this.Splitter.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Splitter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.Splitter.Location = new System.Drawing.Point(0, 290);
			this.Splitter.MinExtra = 240;
			this.Splitter.MinSize = 148;
			this.Splitter.Name = "Splitter";
			this.Splitter.Size = new System.Drawing.Size(392, 8);
			this.Splitter.TabIndex = 1;
			this.Splitter.TabStop = false;
			// 
			// PanelUpper
			// 
			this.PanelUpper.Controls.Add(this.GridList);
			this.PanelUpper.Controls.Add(this.PictureMeter);
			this.PanelUpper.Controls.Add(this.TextVersion);
			this.PanelUpper.Controls.Add(this.LabelVersion);
			this.PanelUpper.Controls.Add(this.TextDate);
			this.PanelUpper.Controls.Add(this.LabelDate);
			this.PanelUpper.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PanelUpper.Location = new System.Drawing.Point(0, 0);
			this.PanelUpper.Name = "PanelUpper";
			this.PanelUpper.Size = new System.Drawing.Size(392, 290);
			this.PanelUpper.TabIndex = 0;
			// 
			// GridList
			// 
			this.GridList.Anchor = ((AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
			this.GridList.AutoSelect = Library.LedgerAutoSelect.None;
			this.GridList.CanScrollH = true;
			this.GridList.CanScrollV = true;
			this.GridList.CellAlignX = Library.LedgerAlignX.Left;
			this.GridList.CellAlignY = Library.LedgerAlignY.Upper;
			this.GridList.Effects = false;
			this.GridList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.GridList.FootnoteSize = 0;
			this.GridList.GridLines = Library.LedgerGridLines.None;
			this.GridList.HeadingSize = 0;
			this.GridList.HotTracking = false;
			this.GridList.Location = new System.Drawing.Point(4, 108);
			this.GridList.Name = "GridList";
			this.GridList.SelectedX = -1;
			this.GridList.SelectedY = -1;
			this.GridList.Size = new System.Drawing.Size(384, 176);
			this.GridList.TabIndex = 5;
			this.GridList.TabStop = false;
			this.GridList.TipActive = false;
			this.GridList.SelectChange += new Library.EventLedgerSelectChange(this.GridList_SelectChange);
			// 
			// PictureMeter
			// 
			this.PictureMeter.Anchor = ((AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.PictureMeter.Location = new System.Drawing.Point(244, 8);
			this.PictureMeter.Name = "PictureMeter";
			this.PictureMeter.Size = new System.Drawing.Size(128, 96);
			this.PictureMeter.TabIndex = 4;
			this.PictureMeter.TabStop = false;
			// 
			// TextVersion
			// 
			this.TextVersion.Location = new System.Drawing.Point(88, 32);
			this.TextVersion.Name = "TextVersion";
			this.TextVersion.ReadOnly = true;
			this.TextVersion.Size = new System.Drawing.Size(80, 20);
			this.TextVersion.TabIndex = 3;
			this.TextVersion.Text = "";
			// 
			// LabelVersion
			// 
			this.LabelVersion.Location = new System.Drawing.Point(8, 36);
			this.LabelVersion.Name = "LabelVersion";
			this.LabelVersion.Size = new System.Drawing.Size(80, 16);
			this.LabelVersion.TabIndex = 2;
			this.LabelVersion.Text = "Version";
			// 
			// TextDate
			// 
			this.TextDate.Location = new System.Drawing.Point(88, 8);
			this.TextDate.Name = "TextDate";
			this.TextDate.ReadOnly = true;
			this.TextDate.Size = new System.Drawing.Size(128, 20);
			this.TextDate.TabIndex = 1;
			this.TextDate.Text = "";
			// 
			// LabelDate
			// 
			this.LabelDate.Location = new System.Drawing.Point(8, 12);
			this.LabelDate.Name = "LabelDate";
			this.LabelDate.Size = new System.Drawing.Size(80, 16);
			this.LabelDate.TabIndex = 0;
			this.LabelDate.Text = "Date";
			// 
			// TimerMain
			// 
			this.TimerMain.Tick += new System.EventHandler(this.TimerMain_Tick);
			// 
			// FormScore
			// 
			this.AcceptButton = this.PushClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(392, 446);
			this.ControlBox = false;
			this.Controls.Add(this.PanelUpper);
			this.Controls.Add(this.Splitter);
			this.Controls.Add(this.PanelLower);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 440);
			this.Name = "FormScore";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Score";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormScore_Closing);
			this.SizeChanged += new System.EventHandler(this.FormScore_SizeChanged);
			this.Load += new System.EventHandler(this.FormScore_Load);
			this.Activated += new System.EventHandler(this.FormScore_Activated);
			this.PanelLower.ResumeLayout(false);
			this.PanelUpper.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void FormScore_Load(object sender, EventArgs e)
		{
			// position
			this.TheSizer.Update(this.GrowRate);
			this.TheSizer.FormMin(this.GrowRate);
			// The file is loaded first so that FormLoad and the SplitPos lookup read the values
			// saved under IName.
			this.Init.FileLoad(this.IName);
			this.Init.FormLoad(this);
			if (this.Init.Exists("SplitPos"))
				this.Splitter.SplitPosition = this.Init.GetInt32("SplitPos");

			// values
			if (TheList.date.Ticks > 0)
				this.ShowText(this.TextDate, TheList.date.ToString("g"));
			if (TheList.version.Length > 0)
				this.ShowText(this.TextVersion, TheList.version);
			if (this.Animate && (TheList.Count > 0))
			{
				// Tag holds the count of rows revealed so far, and each timer tick raises it by
				// one.
				int id = 0;
				GridList.Tag = id;
				this.ShowList(id);
ShowMeter(0);
PushClose.Enabled = false;
				this.TimerMain.Enabled = true;
			}
			else
			{
				this.ShowList(TheList.Count);
				this.ShowMeter(TheList.percent);
			}
		}

		private void FormScore_Closing(object sender, CancelEventArgs e)
		{
			// Settings are saved only when the close has not been cancelled.
			if (!e.Cancel)
			{
				this.Init.TokenSet("SplitPos", this.Splitter.SplitPosition);
				this.Init.FormSave(this);
				this.Init.FileSave(this.IName);
			}
		}

		private void FormScore_Activated(object sender, EventArgs e)
		{
			this.GridList.Focus();
		}
		
		private void FormScore_SizeChanged(object sender, EventArgs e)
		{
			// The current position is reassigned so the splitter applies it again after the form
			// is resized.
			this.Splitter.SplitPosition = this.Splitter.SplitPosition;
		}

		private void TimerMain_Tick(object sender, EventArgs e)
		{
			// While the splitter is being dragged, the tick is skipped and the row is revealed on
			// a later tick.
			if (this.Splitter.Capture)
				return;
			int count = (int)GridList.Tag;
			count++;
			GridList.Tag = count;
			this.ShowList(count);
			decimal pc = 0;
			int s = 0;
			// Sums the scores of the revealed items only. For example, scores 3 and 5 against a
			// total of 20 give 40 percent. A total of zero leaves the meter at 0.
			for (int k = 0; k < count; k++)
			{
				ScoreItem item = this.TheList[k];
				s += item.score;
			}
			int total = TheList.total;
			if (total > 0)
				pc = ((decimal)s * 100) / (decimal)total;
			this.ShowMeter(pc);
			// Once the last row is revealed, the timer stops and Close becomes usable again.
			if (count == TheList.Count)
			{
				this.TimerMain.Enabled = false;
				PushClose.Enabled = true;
			}
		}

		private void GridList_SelectChange()
		{
			int k = GridList.SelectedY;
			// A value of -1 means no row is selected.
			if (k != -1)
			{
				ScoreItem item = this.TheList[k];
				this.ShowText(this.TextComments, item.comments);
			}
		}

		private void ShowText(TextBox control, string text)
		{
			control.Text = text;
			control.Select(0, 0);
			control.Update();
		}

		private void ShowMeter(decimal percent)
		{
			// The old bitmap is kept and disposed only after the new one is assigned, so the
			// PictureBox never shows a disposed image.
			Bitmap bit = (Bitmap)this.PictureMeter.Image;
			PictureMeter.Image = ScoreUtil.MakeMeter(PictureMeter.Width, percent, this.ForeColor);
			PictureMeter.Update();
			if (bit != null)
				bit.Dispose();
		}

		private void ShowList(int count)
		{
			// Rebuilds the grid from scratch. Row 1 holds the headings, and the columns are 1
			// mark, 2 name, 3 score. Only the first count items are filled in.
			GridList.Suspend();
			GridList.Reset();
			GridList.CanScrollV = true;
			GridList.CanScrollH = true;
			GridList.HotTracking = false;
			GridList.TipActive = false;
			GridList.Effects = true;
			GridList.AutoSelect = LedgerAutoSelect.Off;
			int fixs = count;

			GridList.HeadingSize = 1;
			GridList.FontName = this.GridList.Font.Name;
			GridList.FontSize = (int)(this.GridList.Font.Size * 1.25F);
			GridList.FontBold = true;
			GridList.FontItalic = false;
			GridList.FontUnder = false;
			GridList.CellAlignX = LedgerAlignX.Left;
			GridList[2, 1] = "Test";
			GridList.CellAlignX = LedgerAlignX.Right;
			GridList[3, 1] = "Score";
			GridList.YSize(1, GridList.YAuto(1));

			if (fixs > 0)
			{
				GridList.FontName = this.GridList.Font.Name;
				GridList.FontSize = (int)(this.GridList.Font.Size * 1.00F);
				GridList.FontBold = false;
				GridList.FontItalic = false;
				GridList.FontUnder = false;
				for (int k = 0; k < fixs; k++)
					this.ShowItem(k);
				GridList.SelectedY = 0;
			}
			
			// Column widths scale with the font size. For example, 11.25 truncates to 11, giving
			// widths 22, at least 242, and 88.
			int colx = (int)(this.GridList.Font.Size * 1.00F);
			GridList.XSize(1, colx * 2);
			GridList.XSize(2, Math.Max(colx * 22, GridList.XAuto(2) + colx));
			GridList.XSize(3, colx * 8);
			GridList.Resume();
		}

		private void ShowItem(int k)
		{
			ScoreItem item = this.TheList[k];
			// With HeadingSize 1, item k goes to row k + 2, so item 0 sits just under the heading.
			int row = k + (GridList.HeadingSize + 1);
			GridList.CellAlignX = LedgerAlignX.Left;
			if (item.veto)
			{
				// The vetoed mark is drawn red and bold, then the color and weight are restored so
				// the later cells stay plain.
				this.GridList.ColorOfText = Color.Red;
				this.GridList.FontBold = true;
				GridList[1, row] = new string('●', 1);
				this.GridList.FontBold = false;
				this.GridList.ColorOfText = this.GridList.ForeColor;
			}
			else
				GridList[1, row] = string.Empty;
			GridList[2, row] = item.name;
			GridList.CellAlignX = LedgerAlignX.Right;
			string score = item.score.ToString() + " / " + item.total.ToString();
			GridList[3, row] = score;
			GridList.YSize(row, GridList.YAuto(row));
		}
	}
}
