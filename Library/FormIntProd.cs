/*
 * Lets the user pick one integrated product from a list, shown as a three-level tree grouped by
 * company, then system, with one product leaf per list item. Each leaf's tag is its position in
 * the input list, and SelectIndex maps between that position and the tree selection. The OK button
 * is enabled only while some node is selected. On load the form is sized with the grow rate and
 * then its saved layout is restored from an init file beside the executing assembly. On closing,
 * the layout is written back to that file.
 */
using System;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// Summary description for FormIntProd.
	/// </summary>
	public class FormIntProd : Form
	{
		private Button PushCancel;
		private Button PushOK;
		private CtrlTree TreeProduct;

		private string IName; //init file name
		public InitFile Init; //init file

		private Sizer TheSizer;
		private float GrowRate;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="grow_rate">Form grow rate</param>
		/// <param name="int_list">List of integrated product items</param>
		public FormIntProd(float grow_rate, ArrayList int_list)
		{
			InitializeComponent();

			string file_path = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
			// Keeps the directory part with its trailing backslash, so "C:\App\Lib.dll" becomes
			// "C:\App\".
			file_path = file_path.Substring(0, file_path.LastIndexOf('\\') + 1);
			IName = file_path + "FormIntProd.Init";
			Init = new InitFile();

			TheSizer = new Sizer(this);
			GrowRate = grow_rate;

			TreeProduct.Root.NodeClear();
			for (int i = 0, iEnd = int_list.Count; i < iEnd; i++)
			{
				IntProdItem int_prod_item = (IntProdItem)int_list[i];
				
				int index;
				
				//Level 1 node.
				index = TreeProduct.Root.NodeIndex(int_prod_item.name_company);
				CtrlTreeNode n1;
				if (index == -1)
				{
					n1 = new CtrlTreeNode(int_prod_item.name_company);
					n1.FontSize = 16;
					// Group nodes are disabled and carry no integer tag, so only product leaves
					// yield a selection value.
					n1.IsEnabled = false;
					n1.IsExpanded = false;
					TreeProduct.Root.NodeAdd(n1);
				}
				else n1 = TreeProduct.Root[index];

				//Level 2 node.
				index = n1.NodeIndex(int_prod_item.name_system);
				CtrlTreeNode n2;
				if (index == -1)
				{
					n2 = new CtrlTreeNode(int_prod_item.name_system);
					n2.FontSize = 14;
					n2.IsEnabled = false;
					n2.IsExpanded = false;
					n1.NodeAdd(n2);
				}
				else n2 = n1[index];

				//Level 3 node.
				CtrlTreeNode n3 = new CtrlTreeNode(int_prod_item.name_product, i);
				n2.NodeAdd(n3);
			}
			ResolveSelect();
		}

		/// <summary>
		/// Get or set index of selected item
		/// </summary>
		public int SelectIndex
		{
			get
			{
				int index = -1;

				CtrlTreeNode n = TreeProduct.NodeSelected;
				// A selected node without an Int32 tag gives -1, the same value as no selection.
				if (n != null && n.Tag != null && n.Tag is Int32) index = (Int32)n.Tag;

				return index;
			}
			set
			{
				int index = value;

				//Deselect.
				if (index == -1)
				{
					TreeProduct.NodeSelected = null;
					return;
				}

				// Any other value whose leaf is not found, such as one at or beyond the list
				// count, throws.
				if (!SelectItem(TreeProduct.Root, index)) throw new Exception("Node not found.");
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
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
			this.TreeProduct = new Library.CtrlTree();
			this.SuspendLayout();
			// 
			// PushCancel
			// 
			this.PushCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(132, 160);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 2;
			this.PushCancel.Text = "Cancel";
			// 
			// PushOK
			// 
			this.PushOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(36, 160);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 1;
			this.PushOK.Text = "OK";
			// 
			// TreeProduct
			// 
			this.TreeProduct.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.TreeProduct.ColorOfBack = System.Drawing.SystemColors.Window;
			this.TreeProduct.ColorOfLine = System.Drawing.SystemColors.GrayText;
			this.TreeProduct.HotTracking = true;
			this.TreeProduct.Location = new System.Drawing.Point(8, 8);
			this.TreeProduct.Name = "TreeProduct";
			this.TreeProduct.NodeSelected = null;
			this.TreeProduct.NodeTracked = null;
			this.TreeProduct.Size = new System.Drawing.Size(220, 148);
			this.TreeProduct.TabIndex = 0;
			this.TreeProduct.TabStop = false;
			this.TreeProduct.TipActive = false;
			this.TreeProduct.TreeNodeSelect += new Library.EventTreeNodeSelect(this.TreeProduct_TreeNodeSelect);
			// 
			// FormIntProd
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(232, 186);
			this.ControlBox = false;
			this.Controls.Add(this.TreeProduct);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(240, 180);
			this.Name = "FormIntProd";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Select a Product";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormIntProd_Closing);
			this.Load += new System.EventHandler(this.FormIntProd_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void FormIntProd_Load(object sender, EventArgs e)
		{
			//Last (resize, init load) to work around a known issue with form resize not obeying form min size.
			TheSizer.Update(GrowRate);
			TheSizer.FormMin(GrowRate);
			Init.FileLoad(IName);
			Init.FormLoad(this);
		}

		private void FormIntProd_Closing(object sender, CancelEventArgs e)
		{
			Init.FormSave(this);
			Init.FileSave(IName);
		}

		private void TreeProduct_TreeNodeSelect(CtrlTreeNode n)
		{
			ResolveSelect();
		}

		private void ResolveSelect()
		{
			if (TreeProduct.NodeSelected == null) PushOK.Enabled = false;
			else PushOK.Enabled = true;
		}

		private bool SelectItem(CtrlTreeBase b, int i)
		{
			bool found = false;

			// Depth-first search that tests each node before recursing into its children and stops
			// at the first node tagged with i.
			for (int iEnd = b.NodeCount, nx = 0; nx < iEnd; nx++)
			{
				CtrlTreeNode n = b[nx];

				if (n.Tag != null && n.Tag is Int32 && (int)n.Tag == i)
				{
					n.View();
					n.Select();
					found = true;
					break;
				}

				if (SelectItem(n, i))
				{
					found = true;
					break;
				}
			}
			return found;
		}
	}
}
