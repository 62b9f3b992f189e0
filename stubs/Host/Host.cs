// Stands in for the record-keeping host program (the RaldeVo host), which is not in the tree: the
// host's part of the module API (RaldeVo) for one module, Stretch.ModStretch. It keeps Person
// records and the module's records in memory and supplies the delegates the module calls. Not
// part of the product.

using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Library;
using RaldeVo;
using Stretch;

namespace StretchHost
{
	public class Host
	{
		public const string PersonType = "Person.Individual";
		/// <summary>
		/// A product-illustration module (a LibProdForm product of class Annuity) as the host would
		/// list it among its modules; that module is not in the tree, so the host only keeps the
		/// records ModStretch's AddIllustration adds for it.
		/// </summary>
		public const string ProductType = "Annuity.Product";
		/// <summary>The host's settings (the modules keep theirs in it, as tokens), in its folder.</summary>
		public const string InitName = "StretchHost.Init";

		public ModStretch Stretch;
		public InitFile Init;
		public int FontSize;
		public ProxySetup Proxy;
		public StateList States;
		public Form Window;

		/// <summary>Every record by ID, in the order added; the parent of each.</summary>
		public Hashtable Records;
		public ArrayList Order;
		public Hashtable Parents;
		/// <summary>The tile of each record, as the module last drew it.</summary>
		public Hashtable Tiles;

		private string current_id;
		private bool stored;

		public Host()
		{
			Records = new Hashtable();
			Order = new ArrayList();
			Parents = new Hashtable();
			Tiles = new Hashtable();
			current_id = String.Empty;
			Init = new InitFile();
			Init.FileLoad(InitName);
			FontSize = 1;
			States = new StateList();
			States.Default = "NY";

			Stretch = new ModStretch();
			Stretch.GetID = new CallbackGetID(GetID);
			Stretch.GetData = new CallbackGetData(GetData);
			Stretch.SetData = new CallbackSetData(SetData);
			Stretch.GetDraw = new CallbackGetDraw(GetDraw);
			Stretch.SetDraw = new CallbackSetDraw(SetDraw);
			Stretch.WhoIsParent = new CallbackWhoIsParent(WhoIsParent);
			Stretch.WhatCanAddTo = new CallbackWhatCanAddTo(WhatCanAddTo);
			Stretch.ModuleAdd = new CallbackModuleAdd(ModuleAdd);
			Stretch.ModuleAction = new CallbackModuleAction(ModuleAction);
			Stretch.MasterAction = new CallbackMasterAction(MasterAction);
			Stretch.SystemAction = new CallbackSystemAction(SystemAction);
			Stretch.OnEnter();
		}

		// ---- the host's own records

		public static ArrayList PersonFields()
		{
			ArrayList a = new ArrayList();
			a.Add(new DataString("NameFirst", 40));
			a.Add(new DataString("NameMiddle", 40));
			a.Add(new DataString("NameLast", 40));
			a.Add(new DataInteger("HasDOB", 0, 1));
			a.Add(new DataDateTime("DateBirth"));
			a.Add(new DataInteger("Age", 0, 150));
			a.Add(new DataInteger("Sex", 0, 1));				// 0 male, 1 female
			a.Add(new DataString("StateCode", 2));
			a.Add(new DataInteger("LifeExpAge", 0, 120));
			a.Add(new DataString("Spouse", 36));				// ID of the spouse's record
			a.Add(new DataText("Funds"));						// FundsList markup (RaldeVo)
			return a;
		}

		/// <summary>
		/// A Person record, under parent_id (a child under a parent), its age kept from the birth
		/// date.
		/// </summary>
		public string AddPerson(string parent_id, string first, string middle, string last, DateTime birth, int sex, int life_exp_age)
		{
			string[] t = PersonType.Split('.');
			HostData d = new HostData(t[0], t[1], PersonFields());
			d.SetField("NameFirst", first);
			d.SetField("NameMiddle", middle);
			d.SetField("NameLast", last);
			d.SetField("HasDOB", 1);
			d.SetField("DateBirth", birth);
			d.SetField("Age", PersonAge.CalcAgeLast(birth, DateTime.Today));
			d.SetField("Sex", sex);
			d.SetField("StateCode", "NY");
			d.SetField("LifeExpAge", life_exp_age);
			d.SetField("Funds", String.Empty);
			Keep(d, parent_id);
			return d.ID;
		}

		public void Marry(string a, string b)
		{
			GetData(a).SetField("Spouse", b);
			GetData(b).SetField("Spouse", a);
		}

		/// <summary>One traditional IRA of the given balance, as the person's funds.</summary>
		public void GiveIRA(string id, decimal balance)
		{
			FundsList funds = new FundsList();
			funds.list.Add(new FundsItem(1, "IRA", "Traditional IRA", 3, 2, 5.00M, balance, 0, 0, null, null));
			GetData(id).SetField("Funds", funds.MarkupOut());
		}

		private void Keep(HostData d, string parent_id)
		{
			Records[d.ID] = d;
			Order.Add(d.ID);
			Parents[d.ID] = parent_id;
		}

		private void Drop(string id)
		{
			Records.Remove(id);
			Order.Remove(id);
			Parents.Remove(id);
			Tiles.Remove(id);
		}

		public bool IsPerson(string id)
		{
			HostData d = (HostData)Records[id];
			return d != null && String.Compare(d.Type, PersonType, true) == 0;
		}

		public bool IsStretch(string id)
		{
			HostData d = (HostData)Records[id];
			return d != null && Module.TypeCompare(d.Type, Stretch.Type);
		}

		public string NameOf(string id)
		{
			ModuleData p = GetData(id);
			return PersonName.NameFull((string)p.GetField("NameFirst"), (string)p.GetField("NameMiddle"), (string)p.GetField("NameLast"));
		}

		public string[] ChildrenOf(string id)
		{
			ArrayList a = new ArrayList();
			foreach (string c in Order)
			{
				if (IsPerson(c) && (string)Parents[c] == id)
					a.Add(c);
			}
			return (string[])a.ToArray(typeof(string));
		}

		// ---- what the host does with the module

		/// <summary>
		/// The host's Add: a new record of the module's type under the person; the module fills it
		/// (DoAdd) and stores it through SetData, or it is dropped.
		/// </summary>
		public string AddIllustration(string person_id, MyAdd the_add)
		{
			HostData d = new HostData(Stretch.Table, Stretch.Extension, Stretch.ListData);
			Keep(d, person_id);
			current_id = d.ID;
			stored = false;
			Stretch.DoAdd(the_add.DataNew);
			if (!stored)
			{
				Drop(d.ID);
				return null;
			}
			Show(d.ID);
			return d.ID;
		}

		public void Edit(string id)
		{
			current_id = id;
			stored = false;
			Stretch.DoEdit();
			if (stored)
				Show(id);
		}

		public void Show(string id)
		{
			current_id = id;
			Stretch.DoShow();
		}

		public object Action(string id, string command)
		{
			current_id = id;
			return Stretch.DoAction(command);
		}

		/// <summary>A new setup redraws every tile of the module (OnNewSetup).</summary>
		public bool Setup()
		{
			if (!Stretch.DoSetup())
				return false;
			foreach (string id in (string[])Order.ToArray(typeof(string)))
			{
				if (IsStretch(id))
				{
					current_id = id;
					Stretch.OnNewSetup();
				}
			}
			return true;
		}

		public Packet Submit(string id)
		{
			current_id = id;
			object can = Stretch.DoAction("CanSubmit");
			if (!(can is bool) || !(bool)can)
				return null;
			return (Packet)Stretch.DoAction("GetSubmit");
		}

		public bool Cut(string id)
		{
			current_id = id;
			return Stretch.CanCut();
		}

		public bool Paste(string id)
		{
			current_id = id;
			return Stretch.CanPaste();
		}

		// ---- the delegates

		private string GetID()
		{
			return current_id;
		}

		private ModuleData GetData(string id)
		{
			ModuleData d = (ModuleData)Records[id];
			if (d == null)
				throw new Exception("Host.GetData - no record \"" + id + "\"");
			return d;
		}

		private void SetData(ModuleData d)
		{
			Records[d.ID] = d;
			stored = true;
		}

		private ModuleDraw GetDraw(Size the_size)
		{
			return new HostDraw(FontScale(), the_size);
		}

		private void SetDraw(ModuleDraw the_draw)
		{
			Tiles[current_id] = the_draw;
			if (Window != null)
				Window.Invalidate(true);
		}

		private string WhoIsParent(string id)
		{
			return (string)Parents[id];
		}

		private string[] WhatCanAddTo(string type)
		{
			ArrayList a = new ArrayList();
			foreach (MyParent p in Stretch.ListParent)
			{
				if (Module.TypeCompare(type, p.Type))
					a.Add(Stretch.Type);
			}
			if (Module.TypeCompare(type, PersonType))
				a.Add(ProductType);
			return (string[])a.ToArray(typeof(string));
		}

		private string ModuleAdd(string parent_id, string type, Packet data_new)
		{
			string table = String.Empty, extension = String.Empty;
			Module.TypeSplit(type, ref table, ref extension);
			ArrayList fields = new ArrayList();
			fields.Add(new DataString("Description", 40));
			fields.Add(new DataText("DataIn"));
			HostData d = new HostData(table, extension, fields);
			d.SetField("Description", data_new.GetString("Description"));
			d.SetField("DataIn", "<Packet>\r\n" + data_new.GetPacket("DataIn").MarkupOut(false) + "</Packet>\r\n");
			Keep(d, parent_id);
			if (Window != null)
				Window.Invalidate(true);
			return d.ID;
		}

		private object ModuleAction(string id, string command)
		{
			ModuleData p = GetData(id);
			switch (command.Trim().ToUpper())
			{
				case "GETPACKET":
				case "GETPACKETFULL":
				{
					Packet r = new Packet();
					string f = (string)p.GetField("NameFirst"), m = (string)p.GetField("NameMiddle"), l = (string)p.GetField("NameLast");
					r["ClientNameFirst"] = f;
					r["ClientNameMiddle"] = m;
					r["ClientNameLast"] = l;
					r["ClientName"] = PersonName.NameFull(f, m, l);
					r["ClientNameReverse"] = PersonName.NameFullReverse(f, m, l);
					if ((long)p.GetField("HasDOB") != 0)
						r["ClientDOB"] = (DateTime)p.GetField("DateBirth");
					r["ClientAge"] = p.GetField("Age");
					r["ClientSex"] = p.GetField("Sex");
					r["ClientStateCode"] = p.GetField("StateCode");
					if (String.Compare(command.Trim(), "GetPacketFull", true) == 0)
					{
						r["ClientLifeExpAge"] = p.GetField("LifeExpAge");
						string s = (string)p.GetField("Spouse");
						if (s.Length > 0)
							r["SpouseLifeExpAge"] = GetData(s).GetField("LifeExpAge");
					}
					return r;
				}
				case "SPOUSE":
					return (string)p.GetField("Spouse");
				case "CHILDLIST":
				{
					ArrayList a = new ArrayList(ChildrenOf(id));
					string s = (string)p.GetField("Spouse");
					if (s.Length > 0)
						foreach (string c in ChildrenOf(s))
							if (!a.Contains(c)) a.Add(c);
					return (string[])a.ToArray(typeof(string));
				}
				case "GRANDCHILDLIST":
				{
					ArrayList a = new ArrayList();
					foreach (string c in (string[])ModuleAction(id, "ChildList"))
						a.AddRange(ChildrenOf(c));
					return (string[])a.ToArray(typeof(string));
				}
				case "SOURCEFUNDS":
					return (string)p.GetField("Funds");
				case "AGE":
					return (int)(long)p.GetField("Age");
			}
			return null;
		}

		private object MasterAction(string type, string command)
		{
			if (Module.TypeCompare(type, Stretch.Type))
			{
				if (String.Compare(command, "GetInfo", true) == 0)
					return Stretch.Info;
				if (command.StartsWith("GetListAdd ", StringComparison.OrdinalIgnoreCase))
				{
					ArrayList a = new ArrayList();
					foreach (MyParent p in Stretch.ListParent)
						if (Module.TypeCompare(command.Substring(11).Trim(), p.Type))
							a.AddRange(p.ListAdd);
					return a;
				}
			}
			if (Module.TypeCompare(type, ProductType))
			{
				if (String.Compare(command, "GetInfo", true) == 0)
				{
					Packet info = new Packet();
					info["ProductClass"] = "Annuity";
					Packet r = new Packet();
					r["FormType"] = "LibProdForm";
					r["FormName"] = "Product";
					r["Info"] = info;
					return r;
				}
				if (command.StartsWith("GetListAdd ", StringComparison.OrdinalIgnoreCase))
				{
					Packet data_new = new Packet();
					data_new["Description"] = "Fixed Annuity (IRA)";
					ArrayList a = new ArrayList();
					a.Add(new MyAdd("Fixed Annuity Illustration", data_new));
					return a;
				}
			}
			return null;
		}

		private object SystemAction(string command)
		{
			string[] c = command.Trim().Split(' ');
			switch (c[0].ToUpper())
			{
				case "GETINITPARENT":
					return Init;
				case "GETFONTFACTOR":
					return FontScale();
				case "GETFONTSIZE":
					return FontSize;
				case "GETPROXYSETUP":
					if (Proxy == null)
						Proxy = new ProxySetup();
					return Proxy;
				case "GETSTATELIST":
					return States;
				case "GETUPDATELAST":
					// The host keeps no update stamp for its modules: 0, so the module runs its own
					// credential check and update test, as under the launcher.
					return 0L;
				case "WHOISPARENT":
					return "StretchHost";
				case "NODESCRIPTION":
					return false;
				case "EXIT":
					if (Window != null)
						Window.Close();
					return null;
				case "INTERNETUPDATE":
					MessageBox.Show("The host has no update of its own.", "Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return null;
			}
			return null;
		}

		private float FontScale()
		{
			return Library.FontSize.Factor(FontSize);
		}
	}
}
