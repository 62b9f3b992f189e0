/*
 * Lists the XML files in a folder whose names start with a given prefix, so the user can open or
 * delete one. On load it sorts the files, wraps each in a FileItem and fills a CtrlLedger grid,
 * with an optional heading row taken from the column list. It then preselects the file remembered
 * under "AutoSelect". Hovering over a row shows a popup with the file's name and dates, and
 * double-clicking a row presses OK. On an OK close the chosen file name is saved so it can be
 * preselected next time.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;

namespace Library
{
	// FormFileList - 次の読み込み用のファイルを選ぶフォーム
	//-------------------------------------
	public class FormFileList : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button PushDelete;
		private System.Windows.Forms.Panel PanelSelect;
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private CtrlLedger GridList;
		private System.Windows.Forms.Label LabelCount;
		private System.ComponentModel.Container components = null;

		private string			IName;
		public InitFile			Init;
		private Sizer			TheSizer;
		private float			GrowRate;
		private ArrayList		Items;
		private string			FileDir;
		private string			FilePrefix;
		private ArrayList		ColList;
		private TipPopup		t_popup;
		/// <summary>
		/// Pixel offset of the popup from the cursor on both axes.
		/// </summary>
		private int				t_offset;
		private int				t_on;
		private int				t_off;
		/// <summary>
		/// Last mouse position seen over the grid; -1 means none, so the next move always
		/// recomputes the popup.
		/// </summary>
		private int				hit_x;
		private int				hit_y;

		// FormFileList - コンストラクタ
		//-------------------------------------
		public FormFileList(float grow_rate, string f_dir, string f_prefix, ArrayList col_list)
		{
			InitializeComponent();
			IName = "FormFileList.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
			GrowRate = grow_rate;
			Items = new ArrayList();
			FileDir = f_dir;
			FilePrefix = f_prefix;
			ColList = col_list;
			hit_x = -1;
			hit_y = -1;
			t_popup = new TipPopup();
			t_offset = 24;
			t_on = 10;
			t_off = 200;
		}

		// プロパティ
		//-------------------------------------
		public FileItem Selected
		{
			get
			{
				FileItem file_item = null;
				// Returns null when no row is selected (-1).
				int i = GridList.SelectedY;
				if(i != -1)
				{
					file_item = (FileItem)Items[i];
				}
				return file_item;
			}
		}

		// 後始末
		//-------------------------------------
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		// Windows フォーム デザイナでは、この宣言が必要です
		//-------------------------------------
		private void InitializeComponent()
		{
			PushDelete = new System.Windows.Forms.Button();
			PanelSelect = new System.Windows.Forms.Panel();
			LabelCount = new System.Windows.Forms.Label();
			GridList = new CtrlLedger();
			PushCancel = new System.Windows.Forms.Button();
			PushOK = new System.Windows.Forms.Button();
			PanelSelect.SuspendLayout();
			SuspendLayout();
			// PushDelete
			PushDelete.Anchor = (AnchorStyles.Right | AnchorStyles.Top);
			PushDelete.Location = new System.Drawing.Point(212, 8);
			PushDelete.Name = "PushDelete";
			PushDelete.Size = new System.Drawing.Size(48, 28);
			PushDelete.TabIndex = 1;
			PushDelete.Text = "Delete";
			PushDelete.Click += new System.EventHandler(this.PushDelete_Click);
			// PanelSelect
			PanelSelect.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
			PanelSelect.Controls.Add(LabelCount);
			PanelSelect.Controls.Add(GridList);
			PanelSelect.Controls.Add(PushCancel);
			PanelSelect.Controls.Add(PushOK);
			PanelSelect.Location = new System.Drawing.Point(4, 4);
			PanelSelect.Name = "PanelSelect";
			PanelSelect.Size = new System.Drawing.Size(204, 172);
			PanelSelect.TabIndex = 0;
			// LabelCount
			LabelCount.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom);
			LabelCount.Location = new System.Drawing.Point(4, 128);
			LabelCount.Name = "LabelCount";
			LabelCount.Size = new System.Drawing.Size(196, 16);
			LabelCount.TabIndex = 1;
			// GridList
			GridList.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
			GridList.AutoSelect = Library.LedgerAutoSelect.None;
			GridList.CanScrollH = true;
			GridList.CanScrollV = true;
			GridList.CellAlignX = 0;
			GridList.CellAlignY = 0;
			GridList.Effects = true;
			GridList.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			GridList.FootnoteSize = 0;
			GridList.GridLines = Library.LedgerGridLines.Vertical;
			GridList.HeadingSize = 0;
			GridList.HotTracking = false;
			GridList.Location = new System.Drawing.Point(4, 4);
			GridList.Name = "GridList";
			GridList.SelectedX = -1;
			GridList.SelectedY = -1;
			GridList.Size = new System.Drawing.Size(196, 120);
			GridList.TabIndex = 0;
			GridList.TabStop = false;
			GridList.TipActive = false;
			GridList.DoubleClick += new System.EventHandler(this.GridList_DoubleClick);
			GridList.MouseMove += new MouseEventHandler(this.GridList_MouseMove);
			GridList.MouseLeave += new EventHandler(this.GridList_MouseLeave);
			// PushCancel
			PushCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			PushCancel.DialogResult = DialogResult.Cancel;
			PushCancel.Location = new System.Drawing.Point(118, 148);
			PushCancel.Name = "PushCancel";
			PushCancel.Size = new System.Drawing.Size(64, 24);
			PushCancel.TabIndex = 3;
			PushCancel.Text = "Cancel";
			// PushOK
			PushOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			PushOK.DialogResult = DialogResult.OK;
			PushOK.Location = new System.Drawing.Point(22, 148);
			PushOK.Name = "PushOK";
			PushOK.Size = new System.Drawing.Size(64, 24);
			PushOK.TabIndex = 2;
			PushOK.Text = "OK";
			// FormFileList
			AcceptButton = PushOK;
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			CancelButton = PushCancel;
			ClientSize = new System.Drawing.Size(264, 178);
			ControlBox = false;
			Controls.Add(PanelSelect);
			Controls.Add(PushDelete);
			MaximizeBox = false;
			MinimizeBox = false;
			MinimumSize = new System.Drawing.Size(272, 172);
			Name = "FormFileList";
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			Text = "Open a File";
			Closing += new System.ComponentModel.CancelEventHandler(this.FormFileList_Closing);
			Load += new System.EventHandler(this.FormFileList_Load);
			PanelSelect.ResumeLayout(false);
			ResumeLayout(false);
		}

		// フォーム - ロード
		//-------------------------------------
		private void FormFileList_Load(object sender, System.EventArgs e)
		{
			int i, j;
			string[] ss;
			Size size;

			TheSizer.Update(GrowRate);
			TheSizer.FormMin(GrowRate);
			Init.FileLoad(IName);
			string select = Init.GetString("AutoSelect");
			ss = Directory.GetFiles(FileDir, FilePrefix + "*.XML");
			// Case-insensitive ascending bubble sort on the full paths. For example, "b.XML" and
			// "A.XML" are swapped so "A.XML" comes first.
			for(i=ss.Length-1; i>0; i--)
			{
				for(j=0; j<i; j++)
				{
					if(String.Compare(ss[j], ss[j+1], true) > 0)
					{
						string t = ss[j];
						ss[j] = ss[j+1];
						ss[j+1] = t;
					}
				}
			}
			Items.Clear();
			for(j=0; j<ss.Length; j++)
			{
				string f = ss[j];
				// The display name is the base name with the prefix cut off and underscores turned
				// into spaces. For example, prefix "Log" and "LogMy_Day.XML" give "My Day".
				string g = Path.GetFileNameWithoutExtension(f).Substring(FilePrefix.Length);
				try
				{
					// A file whose FileItem cannot be built is silently left out of the list.
					Items.Add(new FileItem(f, g.Replace('_', ' '), ColList));
				}
				catch
				{
				}
			}
			ShowList(select);
			//size
			if(!Init.Exists("WinSize"))
			{
				size = new Size(SystemInformation.VerticalScrollBarWidth, SystemInformation.HorizontalScrollBarHeight);
				size.Width += GridList.GetXSize(0);	// 全体としての幅
				for(i=0; i<GridList.HeadingSize; i++)
				{
					size.Height += GridList.GetYSize(i + 1);	// 見出しの高さ
				}
				// After the loop i equals HeadingSize, so GetYSize(i + 1) is the height of the
				// first data row.
				size.Height += GridList.GetYSize(i + 1) * 6;	// 行の高さ * 6行
				Size window = Size.Empty;
				window.Width = this.Size.Width + (size.Width - GridList.Width) + 4;
				window.Height = this.Size.Height + (size.Height - GridList.Height) + 4;
				Init.TokenSet("WinSize", window);
			}
			Init.FormLoad(this);
		}

		// フォーム - クローズ
		//-------------------------------------
		private void FormFileList_Closing(object sender, CancelEventArgs e)
		{
			// The popup is closed even when the close is then cancelled.
			t_popup.DisplayOff();
			if(!e.Cancel)
			{
				if(this.DialogResult == DialogResult.OK)
				{
					// Only the file name is stored, because ShowList matches against
					// Path.GetFileName.
					Init.TokenSet("AutoSelect", Path.GetFileName(Selected.FilePath));
				}
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}

		// グリッド - マウスリーブ
		//-------------------------------------
		private void GridList_MouseLeave(object sender, EventArgs e)
		{
			hit_x = -1;
			hit_y = -1;
			t_popup.DisplayOff();
		}

		// グリッド - マウスムーブ
		//-------------------------------------
		private void GridList_MouseMove(object sender, MouseEventArgs e)
		{
			// MouseMove can repeat at the same point; the popup is rebuilt only when the position
			// changes.
			if((hit_x != e.X) || (hit_y != e.Y))
			{
				hit_x = e.X;
				hit_y = e.Y;
				t_popup.DisplayOff();
				int x = 0;
				int y = 0;
				GridList.HitTest(hit_x, hit_y, ref x, ref y);
				if(y > 0)
				{
					// Converts the grid row to an Items index. With one heading row, grid row 3
					// gives k = 1.
					int k = y - (GridList.HeadingSize + 1);
					int size = GridList.FontSize;
					FileItem cp = (FileItem)Items[k];
					string contents;
					// The popup text carries its own formatting tokens. With font size 12, the
					// title uses bold size 14, details use size 11, labels sit at x 12 and values
					// at x 84.
					string note1 = "~Font,Microsoft Sans Serif," + (size + 2).ToString() + ",true,false,false~";
					string note2 = "~Font,Microsoft Sans Serif," + (size - 1).ToString() + ",false,false,false~";
					string tab1 = "~XTab," + size.ToString() + "~";
					string tab2 = "~XTab," + (size * 7).ToString() + "~";
					contents = note1 + cp.FileName
						+ note2 + "~YTab,-1~" 
						+ tab1 + "Created:" + tab2 + cp.DateCreate.ToString("MM-dd-yyyy")
						+ "~YTab,-1~" + tab1 + "Last Saved:" + tab2 + cp.DateWrite.ToString("MM-dd-yyyy");
					if(contents.Length > 0)
					{
						t_popup.DisplayTimer(true, this, contents, Cursor.Position.X + t_offset, Cursor.Position.Y + t_offset, t_on, t_off);
					}
				}
			}
		}

		// グリッド - ダブルクリック
		//-------------------------------------
		private void GridList_DoubleClick(object sender, EventArgs e)
		{
			// DoubleClick gives no coordinates, so the cursor's screen position is shifted into
			// the grid's client space.
			Point s = Cursor.Position;
			Point p = GridList.PointToScreen(Point.Empty);
			int x = s.X - p.X;
			int y = s.Y - p.Y;
			int ix = 0, iy = 0;
			GridList.HitTest(x, y, ref ix, ref iy);
			// Row 0 means no row was hit. PushOK is only enabled when the list has files.
			if(iy != 0)
			{
				if(PushOK.Enabled)
				{
					PushOK.PerformClick();
				}
			}
		}

		// デリート
		//-------------------------------------
		private void PushDelete_Click(object sender, System.EventArgs e)
		{
			int i = GridList.SelectedY;
			if(i != -1)
			{
				if(MessageBox.Show("Delete the selected file?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					try
					{
						// The file is removed from disk first; if that throws, Items and the grid
						// are left unchanged.
						File.Delete(((FileItem)Items[i]).FilePath);
						Items.RemoveAt(i);
						// Passing no name makes the first row the selection after the redraw.
						ShowList();
					}
					catch
					{
						MessageBox.Show("Could not delete the file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
			}
			else
			{
				MessageBox.Show("Select a file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		//リスト表示
		//-------------------------------------
		private void ShowList()
		{
			ShowList(String.Empty);
		}

		//リスト表示
		//-------------------------------------
		private void ShowList(string auto)
		{
			// s stays 0 when no file name matches, so the first item is selected.
			int i, j, s = 0;

			//ロック
			PushDelete.Enabled = false;
			PushOK.Enabled = false;
			PushCancel.Enabled = false;
			GridList.Suspend();

			//初期化
			GridList.Reset();
			GridList.CanScrollV = true;
			GridList.CanScrollH = true;
			GridList.HotTracking = false;
			GridList.TipActive = false;
			GridList.Effects = true;
			GridList.AutoSelect = LedgerAutoSelect.Up;

			j = Items.Count;
			if(j != 0)
			{
				if(ColList.Count > 0)
				{
					// The heading row uses the text before the first comma of each column entry,
					// in bold at 1.25 times the font size.
					GridList.HeadingSize = 1;
					GridList.FontName = GridList.Font.Name;
					GridList.FontSize = (int)(GridList.Font.Size * 1.25f);
					GridList.FontBold = true;
					GridList.FontItalic = false;
					GridList.FontUnder = false;
					GridList.YSize(1, GridList.FontSize * 120 / 100);
					GridList.CellAlignX = 0;
					for(i=0; i<ColList.Count; i++)
					{
						string[] sp = ((string)ColList[i]).Split(',');
						GridList[i+1, 1] = sp[0];
					}
				}
				GridList.FontName = GridList.Font.Name;
				GridList.FontSize = (int)(GridList.Font.Size * 1.0);
				GridList.FontBold = false;
				GridList.FontItalic = false;
				GridList.FontUnder = false;
				for(i=0; i<j; i++)
				{
					ShowFile(i);
					// The file name match is case-insensitive; if several names match, the last
					// one wins.
					if(String.Compare(auto, Path.GetFileName(((FileItem)Items[i]).FilePath), true) == 0)
					{
						s = i;
					}
				}
				// At least one column is sized, each to its automatic width plus one font size of
				// padding.
				for(i=0; i<Math.Max(1, ColList.Count); i++)
				{
					GridList.XSize(i+1, GridList.XAuto(i+1) + (int)(GridList.Font.Size * 1.0));
				}
				GridList.SelectedY = s;
			}

			//アンロック
			GridList.Resume();
			LabelCount.Text = j.ToString() + " File(s)";
			if(j == 0)
			{
				PushCancel.Enabled = true;
			}
			else
			{
				PushDelete.Enabled = true;
				PushOK.Enabled = true;
				PushCancel.Enabled = true;
			}
		}

		//アイテム表示
		//-------------------------------------
		private void ShowFile(int k)
		{
			FileItem ci = (FileItem)Items[k];
			// Item k goes to grid row k + HeadingSize + 1. With one heading row, item 0 lands on
			// row 2, and its height is 120% of the font size (12 gives 14).
			int i = k + (GridList.HeadingSize + 1);
			GridList.YSize(i, GridList.FontSize * 120 / 100);
			GridList.CellAlignX = 0;
			for(int j=0; j<ci.ColData.Length; j++)
			{
				string s = ci.ColData[j];
				int a = ci.ColAlign[j];
				// Cells with alignment code 2 get five trailing spaces appended.
				if(a == 2)
				{
					s += "     ";
				}
				// As with the font settings, CellAlignX is set before each cell is written, so
				// every column keeps its own alignment.
				GridList.CellAlignX = a;
				GridList[j+1, i] = s;
			}
		}
	}
}
