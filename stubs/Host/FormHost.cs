// Stands in for the record-keeping host program (the RaldeVo host), which is not in the tree: its
// window, reduced to what a module needs. The records tree on the left (persons, under each its
// records), the selected record's tile on the right (a click on a graph opens it), the module's
// menu (ListMenu) with Edit, Submit, Cut and Paste, and the module's Setup. Not part of the
// product. Start it from the program's folder: cd bin && MONO_IOMAP=all mono StretchHost.exe

using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Library;
using RaldeVo;

namespace StretchHost
{
	public class FormHost : Form
	{
		private Host host;
		private TreeView tree;
		private Panel tile;
		private ToolTip tip;
		private MenuItem menu_add;
		private MenuItem menu_record;

		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.Run(new FormHost());
		}

		public FormHost()
		{
			Text = "Example host - Stretch.ModStretch";
			ClientSize = new Size(1000, 640);
			StartPosition = FormStartPosition.CenterScreen;

			host = new Host();
			host.Window = this;
			Sample();

			tree = new TreeView();
			tree.Dock = DockStyle.Left;
			tree.Width = 300;
			tree.HideSelection = false;
			tree.AfterSelect += delegate { tile.Invalidate(); ResolveMenu(); };
			tree.NodeMouseClick += delegate(object s, TreeNodeMouseClickEventArgs e) { if (e.Button == MouseButtons.Right) tree.SelectedNode = e.Node; };
			tree.NodeMouseDoubleClick += delegate(object s, TreeNodeMouseClickEventArgs e) { if (host.IsStretch(SelectedID())) host.Edit(SelectedID()); };
			tile = new Panel();
			tile.Dock = DockStyle.Fill;
			tile.BackColor = Color.WhiteSmoke;
			tile.Paint += new PaintEventHandler(TilePaint);
			tile.MouseUp += new MouseEventHandler(TileClick);
			tile.MouseMove += new MouseEventHandler(TileMove);
			tip = new ToolTip();
			Controls.Add(tile);
			Controls.Add(tree);

			MainMenu main = new MainMenu();
			MenuItem menu_file = main.MenuItems.Add("&File");
			menu_file.MenuItems.Add("E&xit", delegate { Close(); });
			menu_add = main.MenuItems.Add("&Add");
			menu_record = main.MenuItems.Add("&Record");
			MenuItem menu_module = main.MenuItems.Add("&Module");
			menu_module.MenuItems.Add("&Setup " + host.Stretch.Comment + "...", delegate { host.Setup(); });
			Menu = main;

			Fill();
			ResolveMenu();
			FormClosed += delegate { host.Init.FileSave(Host.InitName); };
		}

		/// <summary>A person (birth date, sex), a spouse, two children, an IRA.</summary>
		private void Sample()
		{
			string p = host.AddPerson(String.Empty, "Robert", "J", "Miller", new DateTime(1958, 5, 20), 0, 86);
			string s = host.AddPerson(String.Empty, "Linda", "", "Miller", new DateTime(1960, 9, 2), 1, 89);
			host.Marry(p, s);
			host.AddPerson(p, "Karen", "A", "Miller", new DateTime(1986, 1, 15), 1, 90);
			host.AddPerson(p, "David", "R", "Miller", new DateTime(1990, 7, 4), 0, 87);
			host.GiveIRA(p, 750000M);
		}

		private string SelectedID()
		{
			return tree.SelectedNode == null ? String.Empty : (string)tree.SelectedNode.Tag;
		}

		private string SelectedPerson()
		{
			string id = SelectedID();
			while (id.Length > 0 && !host.IsPerson(id))
				id = (string)host.Parents[id];
			return id;
		}

		/// <summary>The records tree: persons (children under parents), each with its records.</summary>
		private void Fill()
		{
			string keep = SelectedID();
			tree.BeginUpdate();
			tree.Nodes.Clear();
			foreach (string id in host.Order)
				if (host.IsPerson(id) && ((string)host.Parents[id]).Length == 0)
					tree.Nodes.Add(Node(id));
			tree.ExpandAll();
			tree.EndUpdate();
			Select(tree.Nodes, keep);
		}

		private TreeNode Node(string id)
		{
			ModuleData d = (ModuleData)host.Records[id];
			TreeNode n = new TreeNode();
			n.Tag = id;
			if (host.IsPerson(id))
			{
				n.Text = host.NameOf(id) + "  (" + d.GetField("Age").ToString() + ")";
				foreach (string r in host.Order)
					if (!host.IsPerson(r) && (string)host.Parents[r] == id)
						n.Nodes.Add(Node(r));
				foreach (string c in host.ChildrenOf(id))
					n.Nodes.Add(Node(c));
			}
			else if (host.IsStretch(id))
				n.Text = host.Stretch.Comment + ": " + host.Stretch.MakeTheTag(d);
			else
				n.Text = d.Type + ": " + (string)d.GetField("Description");
			return n;
		}

		private bool Select(TreeNodeCollection nodes, string id)
		{
			foreach (TreeNode n in nodes)
			{
				if ((string)n.Tag == id) { tree.SelectedNode = n; return true; }
				if (Select(n.Nodes, id)) return true;
			}
			return false;
		}

		/// <summary>
		/// Add: the module's entries for a person ("A|B" is a submenu A with B). Record: Edit, the
		/// module's ListMenu (refilled by OnEnter), Submit, Cut, Paste.
		/// </summary>
		private void ResolveMenu()
		{
			menu_add.MenuItems.Clear();
			string person = SelectedPerson();
			foreach (MyParent p in host.Stretch.ListParent)
			{
				if (!Module.TypeCompare(Host.PersonType, p.Type)) continue;
				foreach (MyAdd a in p.ListAdd)
				{
					MyAdd the_add = a;
					string[] t = a.Text.Split('|');
					Menu.MenuItemCollection at = menu_add.MenuItems;
					for (int i = 0; i < t.Length - 1; i++)
					{
						MenuItem sub = null;
						foreach (MenuItem m in at) if (m.Text == t[i]) sub = m;
						if (sub == null) sub = at.Add(t[i]);
						at = sub.MenuItems;
					}
					MenuItem item = at.Add(t[t.Length - 1] + "...", delegate
					{
						string id = host.AddIllustration(SelectedPerson(), the_add);
						Fill();
						if (id != null) Select(tree.Nodes, id);
					});
					item.Enabled = person.Length > 0;
				}
			}

			menu_record.MenuItems.Clear();
			string rec = SelectedID();
			bool is_stretch = host.IsStretch(rec);
			menu_record.MenuItems.Add("&Edit...", delegate { host.Edit(SelectedID()); Fill(); }).Enabled = is_stretch;
			menu_record.MenuItems.Add("-");
			host.Stretch.OnEnter();
			foreach (MyMenu m in host.Stretch.ListMenu)
			{
				string command = m.Command;
				if (m.Text == "-")
					menu_record.MenuItems.Add("-");
				else
					menu_record.MenuItems.Add(m.Text, delegate { Run(command); }).Enabled = is_stretch;
			}
			menu_record.MenuItems.Add("-");
			menu_record.MenuItems.Add("S&ubmit", delegate { Submit(); }).Enabled = is_stretch;
			menu_record.MenuItems.Add("Cu&t", delegate { if (host.Cut(SelectedID())) MessageBox.Show("Cut."); }).Enabled = is_stretch;
			menu_record.MenuItems.Add("&Paste", delegate { if (host.Paste(SelectedID())) MessageBox.Show("Pasted."); }).Enabled = is_stretch;
			tree.ContextMenu = new ContextMenu();
			foreach (MenuItem m in menu_record.MenuItems)
				tree.ContextMenu.MenuItems.Add(m.CloneMenu());
		}

		private void Run(string command)
		{
			try
			{
				host.Action(SelectedID(), command);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			Fill();
		}

		/// <summary>What a submission carries: the thumbnail drawn by the host, the data packet.</summary>
		private void Submit()
		{
			Packet p = host.Submit(SelectedID());
			if (p == null) return;
			ThumbItem thumb = ThumbItem.DocumentIn(p.GetString("Thumbnail"));
			Size sz = thumb == null ? new Size(200, 20) : thumb.Size;
			HostDraw d = new HostDraw(1.0F, sz);
			if (thumb != null) thumb.Draw(d, new Rectangle(Point.Empty, sz), ThumbXAlign.Left, ThumbYAlign.Top);
			Packet data = new Packet();
			data.MarkupIn(p.GetString("DataPacket"), "Packet");

			Form f = new Form();
			f.Text = "Submit: " + p.GetString("Node");
			f.StartPosition = FormStartPosition.CenterParent;
			f.ClientSize = new Size(Math.Max(360, sz.Width + 16), sz.Height + 110);
			Panel pic = new Panel();
			pic.SetBounds(8, 8, sz.Width, sz.Height);
			pic.Paint += delegate(object s, PaintEventArgs e) { d.Paint(e.Graphics); };
			Label l = new Label();
			l.SetBounds(8, sz.Height + 16, f.ClientSize.Width - 16, 60);
			l.Text = "Account value " + TextForm.SetDollar(data.GetDecimal("AccountValue"), 0) + "\r\n" +
				"Total years " + data.GetInt32("TotalYrs").ToString() + "\r\n" +
				"Total income " + TextForm.SetDollar(data.GetDecimal("TotalInc"), 0) + "\r\n" +
				"Canvas " + p.GetString("TheCanvas").Length.ToString() + " characters";
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(f.ClientSize.Width - 88, f.ClientSize.Height - 32, 80, 24);
			f.Controls.AddRange(new Control[] { pic, l, ok });
			f.AcceptButton = ok;
			f.ShowDialog(this);
		}

		private HostDraw Tile()
		{
			string id = SelectedID();
			if (!host.IsStretch(id)) return null;
			if (host.Tiles[id] == null) host.Show(id);
			return (HostDraw)host.Tiles[id];
		}

		private void TilePaint(object sender, PaintEventArgs e)
		{
			HostDraw d = Tile();
			if (d == null) return;
			e.Graphics.TranslateTransform(12, 12);
			e.Graphics.DrawRectangle(Pens.Gray, -1, -1, d.Pixels.Width + 1, d.Pixels.Height + 1);
			d.Paint(e.Graphics);
		}

		private void TileClick(object sender, MouseEventArgs e)
		{
			HostDraw d = Tile();
			if (d == null) return;
			if (e.Button == MouseButtons.Right)
			{
				tree.ContextMenu.Show(tile, e.Location);
				return;
			}
			MyLink l = d.LinkAt(new Point(e.X - 12, e.Y - 12));
			if (l != null) Run(l.Command);
		}

		private void TileMove(object sender, MouseEventArgs e)
		{
			HostDraw d = Tile();
			MyLink l = d == null ? null : d.LinkAt(new Point(e.X - 12, e.Y - 12));
			string hint = l == null ? String.Empty : l.Hint;
			if (tip.GetToolTip(tile) != hint) tip.SetToolTip(tile, hint);
			tile.Cursor = l == null ? Cursors.Default : Cursors.Hand;
		}
	}
}
