/*
 * Tests the records database with no engine behind it: TableBasic records built by Client are
 * stored in, and read back from, the single row of a DataTable made by Rows, which stands where
 * the engine's row set would be. Records also round-trip through markup, once for their values and
 * once for their schema. Insert, Write and Log add entries to a log book that is kept in the row's
 * Logbook column. A Write or Delete whose copy is out of date with the row returns a CrashBasic,
 * and the resolution choice then depends on that conflict's checksum. Tree schemas and root
 * queries round-trip through markup and yield SQL text.
 */
using System;
using System.Collections;
using System.Data;
using Library;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The records database without an engine: a record's markup (values and schema),
	/// its log book, a tree schema and a storage conflict, with System.Data tables standing where
	/// Jet or SQL Server would hand the rows over.
	/// </summary>
	public class DatabaseTests
	{
		/// <summary>
		/// Each call builds a new schema with six fields, so a test can get a second record of the
		/// same shape, or a table for MarkupIn to match names against.
		/// </summary>
		static TableBasic Client()
		{
			TableBasic t = new TableBasic("Client");
			t.FieldAdd(new FieldString("Name", 40));
			t.FieldAdd(new FieldInteger("Age", 0, 130));
			t.FieldAdd(new FieldDecimal("Balance", 12, 2, -1000000m, 1000000m, 0m));
			t.FieldAdd(new FieldDateTime("Born"));
			t.FieldAdd(new FieldBoolean("Active", true));
			t.FieldAdd(new FieldText("Notes"));
			return t;
		}

		/// <summary>
		/// A row set with the record's columns, as Database fills it from the engine.
		/// </summary>
		static DataTable Rows(TableBasic t)
		{
			// Every column is typed object, so the row takes whatever value the record stores, of
			// any field type.
			DataTable d = new DataTable(t.MyName);
			ArrayList a = new ArrayList();
			t.AllFields(a);
			foreach (Field f in a) d.Columns.Add(f.MyName, typeof(object));
			// The one empty row, at index 0, is the row that Insert, Write, Read, Sync and Delete
			// all address.
			d.Rows.Add(d.NewRow());
			return d;
		}

		[Fact]
		public void RecordMarkupOutAndInForDataAndSchema()
		{
			TableBasic t = Client();
			t.New();
			t.ParentTable = "Advisor";
			t.ParentGuid = Guid.NewGuid().ToString("D");
			t["Name"].MyData = "Ann \"Nan\" O'Neil & <Co>";
			// "142" is a string above the field's range of 0 to 130, and the read-back below
			// expects 130.
			t["Age"].MyData = "142";
			// The value has three decimals against the field's declared two, and the test expects
			// 1234.567 to come back unchanged.
			t["Balance"].MyData = 1234.567m;
			t["Born"].MyData = new DateTime(1960, 2, 29);
			t["Notes"].MyData = "line 1\r\nline 2 <&>";
			string data = t.MarkupOut(TableModeMarkup.Data);

			TableBasic u = (TableBasic)Client().Clone(false);
			// Markup written as Data is read in Physical mode and, further down, written in Saved
			// mode, where it must match the original text exactly.
			u.MarkupIn(TableModeMarkup.Physical, data);
			Assert.Equal(t.MyGuid, u.MyGuid);
			Assert.Equal("Advisor", u.ParentTable);
			Assert.Equal(t.ParentGuid, u.ParentGuid);
			Assert.Equal("Ann \"Nan\" O'Neil & <Co>", u["Name"].GetString());
			Assert.Equal(130L, u["Age"].GetInt64());
			Assert.Equal(1234.567m, u["Balance"].GetDecimal());
			Assert.Equal(new DateTime(1960, 2, 29), u["Born"].GetDateTime());
			// Active was never set on t, so it reads true from the default given to FieldBoolean
			// in Client.
			Assert.True(u["Active"].GetBoolean());
			Assert.Equal("line 1\r\nline 2 <&>", u["Notes"].GetString());
			Assert.Equal(data, u.MarkupOut(TableModeMarkup.Saved));

			string schema = t.MarkupOut(TableModeMarkup.Schema);
			Assert.DoesNotContain("MyGuid", schema);
			TableBasic s = new TableBasic();
			// s starts with no fields and learns its name and all six fields, with their limits
			// and defaults, from the schema markup alone.
			s.MarkupIn(TableModeMarkup.Archive, schema);
			Assert.Equal("Client", s.MyName);
			Assert.Equal(6, s.FieldCount);
			Assert.IsType<FieldInteger>(s["Age"]);
			Assert.Equal(130L, ((FieldInteger)s["Age"]).MaxValue);
			Assert.True(s["Active"].GetBoolean());
			Assert.Equal(schema, s.MarkupOut(TableModeMarkup.Schema));
			// A schema that names the same field twice throws.
			Assert.Throws<Exception>(() => s.MarkupIn(TableModeMarkup.Schema, "<Table Name=\"Client\"><Age Type=\"Integer\"/><Age Type=\"Integer\"/></Table>"));
		}

		[Fact]
		public void LogBookEntriesAndChecksum()
		{
			// 0xCBF43926 is the standard CRC-32 check value for "123456789".
			Assert.Equal(0xCBF43926L, Table.GetCRC32("123456789"));

			TableBasic t = Client();
			t.New();
			t["Name"].MyData = "Ann";
			DataTable d = Rows(t);
			t.Insert(d, 0, new ContextBasic(0, "advisor", "new client"));
			long c1 = t.TheLogbook.DataCRC;
			t["Age"].MyData = 60;
			// Write returns null when there is no conflict, and the change of Age moves the log
			// book's data checksum.
			Assert.Null(t.Write(d, 0, new ContextBasic(0, "advisor", "age"), 0));
			Assert.NotEqual(c1, t.TheLogbook.DataCRC);
			t.Log(d, 0, new ContextBasic(0, "auditor", "viewed"));

			// The stored log is markup; parsing it gives the three entries in the order they were
			// made, and Log changes no data, so the row's checksum matches the record's.
			BasicLogBook b = new BasicLogBook((string)d.Rows[0]["Logbook"]);
			Assert.Equal(3, b.EntryCount);
			Assert.Equal("Insert", b[0].TheAction);
			Assert.Equal("Write", b[1].TheAction);
			Assert.Equal("Log", b[2].TheAction);
			Assert.Equal("auditor", b[2].TheSignature);
			Assert.Equal(0, b.IndexCreate);
			Assert.Equal(t.TheLogbook.DataCRC, b.DataCRC);
			Assert.Equal(Table.GetCRC32(b.MarkupOut()), Table.GetCRC32(t.TheLogbook.MarkupOut()));

			TableBasic r = (TableBasic)Client().Clone(false);
			r.Read(d, 0);
			Assert.Equal(60L, r["Age"].GetInt64());
			// Reading the row back rebuilds the record with the same checksum as the copy that
			// wrote it.
			Assert.Equal(t.MyCRC, r.MyCRC);

			// A damaged stored log reads as one "Log Truncated" entry, so the record conflicts.
			d.Rows[0]["Logbook"] = "<Journal></Journal>";
			CrashBasic c = (CrashBasic)r.Sync(d, 0);
			Assert.Equal("Log Truncated", c.that_log[0].TheAction);
		}

		[Fact]
		public void TreeSchemaMarkupForANestedSchema()
		{
			TableBasic client = Client();
			TableBasic account = new TableBasic("Account");
			account.FieldAdd(new FieldDecimal("Balance", 12, 2, 0m, 1000000000m));
			TableBasic heir = new TableBasic("Heir");
			heir.FieldAdd(new FieldString("Name", 40));

			// The arguments are table, where clause and order; an empty string leaves that
			// attribute out of the markup.
			BasicNodeSchema n = new BasicNodeSchema(client, "Active <> 0", "Name");
			BasicNodeSchema a = new BasicNodeSchema(account, "Balance > 0", string.Empty);
			a.my_child.Add(new BasicNodeSchema(heir, string.Empty, "Name", true));
			n.my_child.Add(a);
			BasicTreeSchema tree = new BasicTreeSchema();
			tree.my_child.Add(n);
			// Depth counts the levels of nodes, here Client, Account and Heir, which makes 3.
			Assert.Equal(3, tree.Depth);

			string text = tree.MarkupOut();
			Assert.Equal(
				"<Tree  >\r\n" +
				"<Node>\r\n" +
				"\t<Table Name=\"Client\"  Where=\"Active &lt;&gt; 0\" Order=\"Name\" />\r\n" +
				"\t<Child>\r\n" +
				"<Node>\r\n" +
				"\t<Table Name=\"Account\"  Where=\"Balance &gt; 0\" />\r\n" +
				"\t<Child>\r\n" +
				"<Node>\r\n" +
				"\t<Table Name=\"Heir\"  Order=\"Name\" Recurse=\"True\" />\r\n" +
				"</Node>\r\n" +
				"\t</Child>\r\n" +
				"</Node>\r\n" +
				"\t</Child>\r\n" +
				"</Node>\r\n" +
				"</Tree>\r\n", text);

			BasicTreeSchema back = new BasicTreeSchema();
			// Table names are looked up in the list given, so its order does not matter.
			back.MarkupIn(text, new ArrayList(new object[] { heir, account, client }));
			Assert.Equal(text, back.MarkupOut());
			Assert.True(back[0][0][0].recurse);
			Assert.Equal(3, back.Master.Count);

			QueryItem q = new QueryItem(back[0].my_table, back[0].where, back[0].order);
			Assert.Equal("SELECT * FROM Client WHERE Active <> 0 ORDER BY Name", q.local);
			Assert.Equal("<QueryItem Table=\"Client\" Where=\"Active &lt;&gt; 0\" Order=\"Name\" />", q.MarkupOut());

			// A where clause on two lines is read back on two lines.
			n.where = "Active <> 0\r\nAND Name > ''";
			back.MarkupIn(tree.MarkupOut(), new ArrayList(new object[] { heir, account, client }));
			Assert.Equal(n.where, back[0].where);
		}

		[Fact]
		public void RootQueryParametersComeBackAsQueryItems()
		{
			BasicRootQuery r = new BasicRootQuery();
			r.root_guid = Guid.NewGuid().ToString("D");
			// The fourth argument lists the excluded fields, and it comes back after the markup
			// round trip.
			r.q_list.Add(new QueryItem(Client(), "Age > 40", "Name", new string[] { "Notes" }));
			string t = r.MarkupOut(RootModeMarkup.Parameters);

			BasicRootQuery s = new BasicRootQuery();
			// s has to hold a QueryItem over a Client before MarkupIn; the where, order and
			// exclude list then come from the markup.
			s.q_list.Add(new QueryItem(Client()));
			s.MarkupIn(RootModeMarkup.Parameters, t);
			QueryItem q = (QueryItem)s.q_list[0];
			Assert.Equal("Client", q.t.MyName);
			Assert.Equal(6, q.t.FieldCount);
			Assert.Equal("SELECT * FROM Client WHERE Age > 40 ORDER BY Name", q.local);
			Assert.Equal(new string[] { "Notes" }, q.exclude);
			Assert.Equal(t, s.MarkupOut(RootModeMarkup.Parameters));
		}

		[Fact]
		public void ServerQueryKeepsAHashInsideAQuotedValue()
		{
			// Only the date marks become quotes; the value's own '#' stays.
			QueryItem q = new QueryItem(Client(), "Name = 'Apt #5' AND Born > #2020-01-01#", "Name");
			Assert.Equal("SELECT * FROM Client WHERE Name = 'Apt #5' AND Born > '2020-01-01' ORDER BY Name", q.server);
		}

		[Fact]
		public void ConflictAndItsResolution()
		{
			TableBasic t = Client();
			t.New();
			t["Name"].MyData = "Ann";
			DataTable d = Rows(t);
			t.Insert(d, 0, new ContextBasic(0, "advisor", "new client"));
			// Two copies with data act as two users who hold the same version of the record.
			TableBasic other = (TableBasic)t.Clone(true);
			TableBasic mine = (TableBasic)t.Clone(true);

			other["Age"].MyData = 61;
			Assert.Null(other.Write(d, 0, new ContextBasic(0, "assistant", "age"), 0));
			mine["Age"].MyData = 62;
			// other wrote first, so mine is out of date: it gets a conflict and the row keeps 61.
			CrashBasic c = (CrashBasic)mine.Write(d, 0, new ContextBasic(0, "advisor", "age"), 0);
			Assert.NotNull(c);
			Assert.Equal(1, c.index);
			Assert.True(c.can_replace);
			Assert.Equal("Pending Write", c.p_action);
			Assert.Equal(CrashModeResolve.KeepMy, c.mode_resolve);
			Assert.Equal(61L, Convert.ToInt64(d.Rows[0]["Age"]));

			// The choice survives the conflict's markup, as the service passes it.
			c.mode_resolve = CrashModeResolve.IndicateThat;
			// After the markup round trip, IndicateThat reads back as KeepOther.
			CrashBasic back = new CrashBasic();
			back.MarkupIn(c.MarkupOut());
			Assert.Equal(CrashModeResolve.KeepOther, back.mode_resolve);
			Assert.Equal(c.that_crc, back.that_crc);
			Assert.Equal(mine.MyGuid, back.key_data);
			// The other side's log holds two entries, the Insert and the assistant's Write.
			Assert.Equal(2, back.that_log.EntryCount);

			// Keeping my changes: writing again with the other copy's checksum replaces it.
			Assert.Null(mine.Write(d, 0, new ContextBasic(0, "advisor", "age"), c.that_crc));
			Assert.Equal(62L, Convert.ToInt64(d.Rows[0]["Age"]));

			// A locked entry on the other side cannot be replaced: the choice is to merge.
			TableBasic stale = (TableBasic)mine.Clone(true);
			Assert.Null(mine.Write(d, 0, new ContextBasic(BasicLogEntry.SecurityLock, "notary", "signed"), 0));
			CrashBasic l = (CrashBasic)stale.Delete(d, 0, new ContextBasic(0, "advisor", "remove"), 0);
			Assert.False(l.can_replace);
			Assert.Equal(CrashModeResolve.Merge, l.mode_resolve);
			Assert.Equal("Pending Delete", l.p_action);
			// Even with the other copy's checksum, a locked entry still gives a conflict and the
			// record is not marked deleted.
			Assert.NotNull(stale.Delete(d, 0, new ContextBasic(0, "advisor", "remove"), l.that_crc));
			Assert.Equal(0L, Convert.ToInt64(d.Rows[0]["IsDeleted"]));
		}
	}
}
