using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Library;
using RaldeVo;
using Stretch;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The hosted module, Stretch.ModStretch over the module API (RaldeVo), as a record-keeping
	/// host drives it: the host's records are ModuleData over TableBasic, its answers the
	/// delegates. DoAdd builds the illustration's DataIn from the person; MakeTheDraw draws a
	/// stored record's tile into a ModuleDraw.
	/// </summary>
	public class HostTests
	{
		/// <summary>A host record: a TableBasic with the given fields (RaldeVo ModuleData).</summary>
		class Record : ModuleData
		{
			public Record(string table, string extension, ArrayList fields)
			{
				the_table = new TableBasic(table);
				DataList(fields);
				the_table["Extension"].MyData = extension;
				the_table.New();
			}
		}

		/// <summary>ModStretch with StretchForm's dialog left out: the record it would open.</summary>
		class Mod : ModStretch
		{
			public ModuleData Opened;
			public override bool OpenTheData(ModuleData MyData)
			{
				Opened = MyData;
				return true;
			}
		}

		/// <summary>The tile's display list and links.</summary>
		class Draw : ModuleDraw
		{
			public Draw() : base("Microsoft Sans Serif", "Microsoft Sans Serif", "Microsoft Sans Serif", Color.Navy, Color.Black, Color.Blue,
				Color.FromArgb(176, 196, 222), Color.FromArgb(70, 100, 160), 1.0F, Size.Empty) { }
			public DrawEngine Engine { get { return the_draw; } }
			public ArrayList Links { get { return list_link; } }
			public ArrayList Of(Type t)
			{
				ArrayList a = new ArrayList();
				foreach (object o in the_draw.Items) if (o.GetType() == t) a.Add(o);
				return a;
			}
			public List<string> Texts()
			{
				List<string> a = new List<string>();
				foreach (DrawText t in Of(typeof(DrawText))) a.Add(t.TheString);
				return a;
			}
		}

		Hashtable records = new Hashtable();
		Hashtable parents = new Hashtable();
		Hashtable actions = new Hashtable();
		InitFile parent = new InitFile();
		string current;
		ModuleData stored;

		static ArrayList PersonFields()
		{
			ArrayList a = new ArrayList();
			a.Add(new DataString("NameFirst", 40));
			a.Add(new DataString("NameMiddle", 40));
			a.Add(new DataString("NameLast", 40));
			a.Add(new DataInteger("HasDOB", 0, 1));
			a.Add(new DataDateTime("DateBirth"));
			a.Add(new DataInteger("Age", 0, 150));
			a.Add(new DataInteger("Sex", 0, 1));
			return a;
		}

		string Person(string parent, string first, string middle, string last, DateTime? birth, int age, int sex)
		{
			Record r = new Record("Person", "Individual", PersonFields());
			r.SetField("NameFirst", first);
			r.SetField("NameMiddle", middle);
			r.SetField("NameLast", last);
			r.SetField("HasDOB", birth.HasValue ? 1 : 0);
			if (birth.HasValue) r.SetField("DateBirth", birth.Value);
			r.SetField("Age", age);
			r.SetField("Sex", sex);
			records[r.ID] = r;
			parents[r.ID] = parent;
			return r.ID;
		}

		Mod Hosted()
		{
			Bin.Enter();
			Mod m = new Mod();
			m.GetID = delegate { return current; };
			m.GetData = delegate(string id) { return (ModuleData)records[id]; };
			m.SetData = delegate(ModuleData d) { stored = d; };
			m.WhoIsParent = delegate(string id) { return (string)parents[id]; };
			m.ModuleAction = delegate(string id, string command) { return actions[id + "|" + command]; };
			m.SystemAction = delegate(string command) { return command == "GetInitParent" ? parent : null; };
			return m;
		}

		string Illustration(Mod m, string person)
		{
			Record r = new Record(m.Table, m.Extension, m.ListData);
			records[r.ID] = r;
			parents[r.ID] = person;
			current = r.ID;
			return r.ID;
		}

		/// <summary>
		/// A person aged 66 with a spouse, two children and a grandchild, an IRA of $750,000 with
		/// $1,000 a year going in: DataIn carries the life-expectancy ages of both, the spouse's
		/// names, birth date, age and sex, the three heirs sharing 100 (33.33/33.33/33.34), the
		/// account value and the yearly amounts from 66 to 69.
		/// </summary>
		[Fact]
		public void DoAddFillsDataInFromThePerson()
		{
			Mod m = Hosted();
			string p = Person("", "Robert", "J", "Miller", new DateTime(1958, 5, 20), 66, 0);
			string s = Person("", "Linda", "", "Miller", new DateTime(1960, 9, 2), 64, 1);
			string c1 = Person(p, "Karen", "A", "Miller", new DateTime(1986, 1, 15), 39, 1);
			string c2 = Person(p, "David", "R", "Miller", null, 35, 0);
			string g1 = Person(c1, "Emma", "", "Stone", new DateTime(2016, 3, 1), 9, 1);
			Packet full = new Packet();
			full["ClientLifeExpAge"] = 86;
			full["SpouseLifeExpAge"] = 89;
			FundsList funds = new FundsList();
			funds.list.Add(new FundsItem(1, "IRA", "Traditional IRA", 3, 2, 5.00M, 750000M, 1000M, 0, null, null));
			actions[p + "|GetPacketFull"] = full;
			actions[p + "|Spouse"] = s;
			actions[p + "|ChildList"] = new string[] { c1, c2 };
			actions[p + "|GrandchildList"] = new string[] { g1 };
			actions[p + "|SourceFunds"] = funds.MarkupOut();
			actions[p + "|Age"] = 66;
			string id = Illustration(m, p);

			m.DoAdd(new Packet());

			Assert.Same(records[id], m.Opened);
			Assert.Same(records[id], stored);
			Assert.Equal(funds.MarkupOut(), (string)stored.GetField("SourceFunds"));
			Packet data_in = new Packet();
			data_in.MarkupIn((string)stored.GetField("DataIn"), "Packet");
			Assert.Equal(86, data_in.GetInt32("ClientAgeDeath"));
			Assert.Equal(89, data_in.GetInt32("SpouseAgeDeath"));
			Assert.True(data_in.GetBoolean("HasSpouse"));
			Assert.Equal("Linda Miller", data_in.GetString("SpouseName"));
			Assert.Equal("Miller, Linda", data_in.GetString("SpouseNameReverse"));
			Assert.Equal(new DateTime(1960, 9, 2), data_in.GetDateTime("SpouseDOB"));
			Assert.Equal(64, data_in.GetInt32("SpouseAge"));
			Assert.Equal(1, data_in.GetInt32("SpouseSex"));

			Assert.Equal(3, data_in.SizeArray("UltimateIn"));
			string[] names = { "Karen A Miller", "David R Miller", "Emma Stone" };
			int[] ages = { 39, 35, 9 };
			decimal[] shares = { 33.33M, 33.33M, 33.34M };
			for (int j = 0; j < 3; j++)
			{
				Packet heir = data_in.GetPacket("UltimateIn", j);
				Assert.Equal(names[j], heir.GetString("Name"));
				Assert.Equal(ages[j], heir.GetInt32("Age"));
				Assert.Equal(shares[j], heir.GetDecimal("Disburse"));
			}
			Assert.False(data_in.GetPacket("UltimateIn", 1).TestValue("DOB"));
			Assert.Equal(new DateTime(1986, 1, 15), data_in.GetPacket("UltimateIn", 0).GetDateTime("DOB"));

			Assert.Equal(750000M, data_in.GetDecimal("AccountValue"));
			for (int a = 66; a < 70; a++)
				Assert.Equal(1000M, data_in.GetDecimal("MD", a));
			Assert.Null(data_in.GetData("MD", 70));

			Packet print = new Packet();
			print.MarkupIn((string)stored.GetField("DataOptPrint"), "Packet");
			Assert.Equal(1, print.GetInt32("PageCover"));
		}

		/// <summary>
		/// A person with no spouse, no heirs and an empty funds answer: the module neither opens
		/// nor stores the record (an empty answer is an error; only a null one skips the funds).
		/// </summary>
		[Fact]
		public void DoAddWithNoFundsOpensNothing()
		{
			Mod m = Hosted();
			string p = Person("", "Ann", "", "Lee", null, 70, 1);
			actions[p + "|GetPacketFull"] = new Packet();
			actions[p + "|Spouse"] = "";
			actions[p + "|ChildList"] = new string[0];
			actions[p + "|GrandchildList"] = new string[0];
			actions[p + "|SourceFunds"] = "";
			string id = Illustration(m, p);

			m.DoAdd(new Packet());

			Assert.Null(m.Opened);
			Assert.Null(stored);
			Packet data_in = new Packet();
			data_in.MarkupIn((string)((ModuleData)records[id]).GetField("DataIn"), "Packet");
			Assert.False(data_in.TestValue("HasSpouse"));
			Assert.False(data_in.TestArray("UltimateIn"));

			// a null answer skips the funds and the record opens
			actions[p + "|SourceFunds"] = null;
			m.DoAdd(new Packet());
			Assert.Same(records[id], stored);
		}

		string Stored(Mod m, bool graph)
		{
			string p = Person("", "Robert", "J", "Miller", new DateTime(1958, 5, 20), 66, 0);
			string id = Illustration(m, p);
			ModuleData d = (ModuleData)records[id];
			Packet data_in = new Packet();
			data_in["DateIll"] = new DateTime(2025, 3, 4);
			data_in["AccountValue"] = 750000M;
			Packet data_out = new Packet();
			data_out["UseSpouse"] = true;
			data_out["ClientBegBalance"] = 750000M;
			data_out["ClientTotalDist"] = 400000M;
			data_out["SpouseBegBalance"] = 500000M;
			data_out["SpouseTotalDist"] = 300000M;
			Packet u0 = new Packet(); u0["BegBalance"] = 200000M; u0["TotalDist"] = 600000M;
			Packet u1 = new Packet(); u1["BegBalance"] = 150000M; u1["TotalDist"] = 500000M;
			data_out["UltimateOut", 0] = u0;
			data_out["UltimateOut", 1] = u1;
			data_out["TextStretchMap"] = "Client, Spouse, Beneficiaries";
			data_out["TotalYrs"] = 45;
			data_out["TotalInc"] = 1800000M;
			d.SetField("Description", "Miller IRA");
			d.SetField("DataIn", "<Packet>\r\n" + data_in.MarkupOut(false) + "</Packet>\r\n");
			string graphs = String.Empty;
			if (graph)
			{
				data_out["GraphList"] = "Comparison";
				Graph g = new Graph();
				g.DataAdd("Value", 2025, 2030, Color.Green, 1);
				for (int y = 2025; y <= 2030; y++) g.SetValue("Value", y, 1000.0 * (y - 2020));
				g.AutoColumn();
				string file = Path.GetTempFileName();
				g.FileOut(file);
				graphs = Convert.ToBase64String(File.ReadAllBytes(file));
				File.Delete(file);
			}
			d.SetField("DataOut", "<Packet>\r\n" + data_out.MarkupOut(false) + "</Packet>\r\n");
			d.SetField("TheGraphs", graphs);
			return id;
		}

		/// <summary>
		/// The module's setup (StretchSetup.Init) as the host keeps it: a token of the host's init
		/// file, the parent the module asks for.
		/// </summary>
		void Setup(bool hide_diagram, bool hide_graph)
		{
			InitFile setup = new InitFile();
			setup.TokenSet("HideDiagram", hide_diagram);
			setup.TokenSet("HideGraph", hide_graph);
			setup.Parent = parent;
			setup.FileSave("StretchSetup.Init");
		}

		/// <summary>
		/// A stored record with a spouse, two beneficiaries and one graph: the heading and the three
		/// rows, three mats (client, spouse, beneficiaries) with their values, the leads and the
		/// income arrow, one graph thumbnail whose link views graph 0; the tile sized for it all.
		/// </summary>
		[Fact]
		public void MakeTheDrawDrawsAStoredRecord()
		{
			Mod m = Hosted();
			string id = Stored(m, true);
			Draw draw = new Draw();
			Setup(false, false);
			m.MakeTheDraw((ModuleData)records[id], draw);

			List<string> texts = draw.Texts();
			Assert.Equal(m.Comment, texts[0]);
			foreach (string t in new string[] { "Description:", "Date:", "Current Value:", "Miller IRA", "03/04/2025", TextForm.SetDollar(750000M, 0),
				"Client", "Spouse", "2 Beneficiaries", "Value " + TextForm.SetDollar(350000M, 0), "Income " + TextForm.SetDollar(1100000M, 0),
				"Total Income " + TextForm.SetDollar(1800000M, 0) + " Over 45 Years" })
				Assert.Contains(t, texts);
			Assert.Equal(3, draw.Of(typeof(DrawMat)).Count);
			Assert.Equal(3, draw.Of(typeof(DrawLine)).Count);
			ArrayList images = draw.Of(typeof(DrawImage));
			Assert.Single(images);
			DrawImage image = (DrawImage)images[0];
			Assert.Equal(new Size(80, 60), image.DrawArea.Size);
			Assert.NotNull(image.TheImage);
			MyLink link = (MyLink)Assert.Single(draw.Links);
			Assert.Equal("ViewGraph 0", link.Command);
			Assert.Equal(image.DrawArea, link.Area);
			Assert.Equal(70 + 96 + 70, draw.Engine.TheSize.Height);
			Assert.True(draw.Engine.TheSize.Width >= 292 + 160 + 4);

			// A line of a thumbnail document is drawn in the area it is given, as its other items are.
			draw = new Draw();
			new ThumbLine(new Point(0, 0), new Point(20, 10), 1).Draw(draw, new Rectangle(100, 50, 40, 20), ThumbXAlign.Center, ThumbYAlign.Top);
			DrawLine line = (DrawLine)Assert.Single(draw.Of(typeof(DrawLine)));
			Assert.Equal(new Point(110, 50), line.DrawA);
			Assert.Equal(new Point(130, 60), line.DrawB);
		}

		/// <summary>
		/// The setup's choice: with the diagram and graphs hidden the tile shows the stretch, years
		/// and income as rows, no mats, no lines, no thumbnails.
		/// </summary>
		[Fact]
		public void MakeTheDrawFollowsTheSetup()
		{
			Mod m = Hosted();
			string id = Stored(m, true);
			Draw draw = new Draw();
			Setup(true, true);
			m.MakeTheDraw((ModuleData)records[id], draw);

			List<string> texts = draw.Texts();
			foreach (string t in new string[] { "Stretch:", "Total Years:", "Total Income:", "Client, Spouse, Beneficiaries", "45" })
				Assert.Contains(t, texts);
			Assert.Empty(draw.Of(typeof(DrawMat)));
			Assert.Empty(draw.Of(typeof(DrawLine)));
			Assert.Empty(draw.Of(typeof(DrawImage)));
			Assert.Empty(draw.Links);
			Assert.Equal(70 + 48, draw.Engine.TheSize.Height);
		}
	}
}
