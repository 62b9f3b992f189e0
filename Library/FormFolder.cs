/*
 * Shows a folder-picker dialog whose tree starts with the logical drives and lists a folder's
 * subfolders the first time it is selected. The PathName getter builds the selected path by
 * walking up the tree, and its setter walks down the tree selecting each segment of a path.
 * Settings are read from an init file beside the assembly on load and written back when the dialog
 * closes. OK or a double-click on a node's label accepts, but an OK close is refused while nothing
 * is selected.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;

namespace Library
{
	public class FormFolder : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private CtrlTree TreeFolder;

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		string IName;
		public InitFile Init;
		Sizer TheSizer;
		public float GrowRate;
		int draw_style;
		Bitmap b_folder;

		public FormFolder()
		{
			InitializeComponent();

			// Keeps the assembly's directory with its trailing backslash, so the init and resource
			// file names are simply appended to it.
			string CodePath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
			CodePath = CodePath.Substring(0, CodePath.LastIndexOf('\\') + 1);
			IName = CodePath + "LibFormFolder.Init";

			Init = new InitFile();
			TheSizer = new Sizer(this);
			GrowRate = 1;

			// Major version below 6 picks index 0 of the image names below, anything else index 1.
			if (System.Environment.OSVersion.Version.Major < 6)
				draw_style = 0; // XP
			else
				draw_style = 1; // Vista

			string Name = CodePath + "LibFormFolder.NETRes";
			// The dialog cannot be built without this resource file; the constructor throws
			// instead of showing nodes with no image.
			if (File.Exists(Name))
			{
				ResLoad RL = new ResLoad();
				string[] SL = { "FolderXP.BMP", "FolderVista.BMP" };
				b_folder = RL.LoadImage(Name + "|" + SL[draw_style]);
				b_folder.MakeTransparent(Color.Black);
			}
			else
				throw new Exception("Library.FormFolder - File \"" + Name + "\" is missing");

			string[] DL = Directory.GetLogicalDrives();
			foreach (string s in DL)
			{
				// Where paths have no drive letters (Linux) every mount point lies under the one
				// root "/", which stands alone as the tree's root.
				if (s.IndexOf(':') < 0 && s != Path.GetPathRoot(s))
					continue;
				// Drive roots such as "C:\" are cut to "C:" so that PathName adds exactly one
				// separator after the drive; "/" stays whole.
				CtrlTreeNode N = new CtrlTreeNode(s.IndexOf(':') < 0 ? s : s.Substring(0, s.IndexOf(':') + 1), false);
				N.MyTip = s;
				N.MyImage = new Bitmap(b_folder);
				TreeFolder.Root.NodeAdd(N);
			}
		}

		public int DrawStyle
		{
			get { return draw_style; }
		}

		// Path and name of selected folder
		public string PathName
		{
			get
			{
				string RV = string.Empty;
				// Walks from the selected node up to the root, prepending each name plus a
				// separator, so selecting Windows under C: gives "C:\Windows\" (and home under / gives
				// "/home/"). The result always ends in a separator and is empty when nothing is
				// selected.
				for (CtrlTreeBase T = TreeFolder.NodeSelected; T != null; T = T.Parent)
				{
					if (T is CtrlTreeNode)
					{
						CtrlTreeNode N = (CtrlTreeNode)T;
						RV = N.MyText.TrimEnd('\\', '/') + Path.DirectorySeparatorChar + RV;
					}
				}
				return RV;
			}
			set
			{
				// An empty or blank value falls back to the current directory; anything else is
				// made absolute first.
				string Name = value.Trim();
				if (Name.Length == 0)
					Name = Directory.GetCurrentDirectory();
				else
					Name = Path.GetFullPath(Name);

				// "C:\Windows" splits into "C:" and "Windows", and "/home" into "" and "home",
				// where "" matches the "/" root once its separator is trimmed.
				string[] DL = Name.Split(new char[] { '\\', '/' });
				CtrlTreeBase B = TreeFolder.Root;
				foreach (string s in DL)
				{
					bool Found = false;
					int n = B.NodeCount;
					// Only children already in the tree can match, and the first segment with no
					// match ends the walk, leaving its parent selected.
					for (int i = 0; i < n; i++)
					{
						CtrlTreeNode T = B[i];
						if (string.Compare(s, T.MyText.TrimEnd('\\', '/'), true) == 0)
						{
							T.Select();
							B = T;
							Found = true;
							break;
						}
					}
					if (!Found)
						break;
				}
				return;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.TreeFolder = new CtrlTree();
			this.SuspendLayout();

			this.PushCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(112, 220);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 2;
			this.PushCancel.Text = "Cancel";

			this.PushOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(16, 220);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 1;
			this.PushOK.Text = "OK";

			this.TreeFolder.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.TreeFolder.ColorOfBack = System.Drawing.SystemColors.Window;
			this.TreeFolder.ColorOfLine = System.Drawing.SystemColors.GrayText;
			this.TreeFolder.HotTracking = true;
			this.TreeFolder.Location = new System.Drawing.Point(4, 8);
			this.TreeFolder.Name = "TreeFolder";
			this.TreeFolder.NodeSelected = null;
			this.TreeFolder.NodeTracked = null;
			this.TreeFolder.ShowLines = false;
			this.TreeFolder.Size = new System.Drawing.Size(184, 208);
			this.TreeFolder.TabIndex = 0;
			this.TreeFolder.TabStop = false;
			this.TreeFolder.TipActive = true;
			this.TreeFolder.TreeNodeSelect += new EventTreeNodeSelect(TreeFolder_TreeNodeSelect);
			this.TreeFolder.DoubleClick += new System.EventHandler(this.TreeFolder_DoubleClick);

			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(192, 246);
			this.ControlBox = false;
			this.Controls.Add(this.TreeFolder);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(200, 240);
			this.Name = "FormFolder";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Select a Folder";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormFolder_Closing);
			this.Load += new System.EventHandler(this.FormFolder_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void FormFolder_Load(object sender, System.EventArgs e)
		{
			TheSizer.Update(GrowRate);
			TheSizer.FormMin(GrowRate);
			Init.FileLoad(IName);
			Init.FormLoad(this);
		}

		private void FormFolder_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the close keeps the dialog open until a folder is chosen or Cancel is
			// pressed.
			if ((DialogResult == DialogResult.OK) && (PathName.Length == 0))
			{
				MessageBox.Show(this, "Please select a folder", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.Cancel = true;
			}

			// Settings are saved only when the dialog really closes.
			if (!e.Cancel)
			{
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}

		private void TreeFolder_TreeNodeSelect(CtrlTreeNode n)
		{
			if (n != null)
			{
				TreeFolder.Suspend();
				// A false Tag marks a node whose subfolders have not been listed yet.
				if ((bool)n.Tag == false)
				{
					this.Cursor = Cursors.WaitCursor;
					try
					{
						// PathName here is the just-selected node's path, which ends in a
						// separator.
						string[] DL = System.IO.Directory.GetDirectories(PathName, "*");
						foreach (string s in DL)
						{
							DirectoryInfo ChildDI = new DirectoryInfo(s);
							// Hidden folders are left out of the tree.
							if ((ChildDI.Attributes & FileAttributes.Hidden) == 0)
							{
								CtrlTreeNode N = new CtrlTreeNode(Path.GetFileName(s), false);
								N.MyTip = s;
								N.MyImage = new Bitmap(b_folder);
								n.NodeAdd(N);
							}
						}
						// Set only after a full listing, so a listing that throws is tried again
						// the next time the node is selected.
						n.Tag = true;
					}
					catch (Exception e)
					{
						MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					this.Cursor = Cursors.Default;
				}
				TreeFolder.BringIntoViewAll(n);
				TreeFolder.Resume();
			}
		}

		private void TreeFolder_DoubleClick(object sender, System.EventArgs e)
		{
			// Converts the screen cursor position to tree coordinates for HitTest, then to
			// coordinates relative to the node's area.
			Point P = Cursor.Position;
			Point Q = TreeFolder.PointToScreen(Point.Empty);
			int x = P.X - Q.X;
			int y = P.Y - Q.Y;
			CtrlTreeNode N = TreeFolder.HitTest(ref x, ref y);
			if (N != null)
			{
				x -= N.Area.Location.X;
				y -= N.Area.Location.Y;
				// Double-clicks inside the indent, or inside the check box plus two pixels, do not
				// accept the dialog.
				int XL = N.SizeOfIndent;
				if (N.CheckBox)
					XL += N.SizeOfCheck + 1 + 1;
				if ((x >= XL) && PushOK.Enabled)
					PushOK.PerformClick();
			}
		}
	}
}
