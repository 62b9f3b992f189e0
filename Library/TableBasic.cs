/*
 * Extends Table with a GUID key, a parent table and GUID, a soft-delete flag and a logbook column.
 * Delete, Undelete, Write, Update and Copy first compare the loaded logbook with the one stored in
 * the row through CrashTest. On a clash they leave the row alone and return a CrashBasic.
 * Otherwise they flush header and data through HeadOut and DataOut, and Delete, Undelete and Write
 * also append a log entry. Insert skips the test, while Read and Log load the row through HeadIn
 * and DataIn, and MarkupOut and MarkupIn carry the same values as markup in Physical or Archive
 * mode.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Data;
using System.Runtime.CompilerServices;

namespace Library
	{
	////////////////////////////////////////////////////////////////////////////////
	//
	//	TableBasic
	//
	////////////////////////////////////////////////////////////////////////////////

	// Properties
	// Abstract
		// MyCRC
		// Schema
		// PrimaryKey
		// WhereNew
		// WhereThis
		// WhereAll
		// Defaults
	// Common
		// MyGuid
		// ParentTable
		// ParentGuid
		// IsDeleted
		// TheLogbook

	// Methods
	// Virtual
// PUBLIC
	// AllFields
	// MarkupOut - Group
// PRIVATE
	// MarkupItem

	public class TableBasic:Table
		{
		// Attributes

		private TableBasicEventRead		eventread;
		protected string				my_guid;
		protected string				parent_table;
		protected string				parent_guid;
		protected bool					is_deleted;
		/// <summary>
		/// HeadIn replaces this object outright with a book parsed from the row, so holders of an
		/// earlier TheLogbook reference keep the old object.
		/// </summary>
		protected BasicLogBook			the_logbook;

		public TableBasic ():base ()
			{
			my_guid      = string.Empty;
			parent_table = string.Empty;
			parent_guid  = string.Empty;
			is_deleted   = false;
			the_logbook  = new BasicLogBook();
			}

		public TableBasic (string my_name):base (my_name)
			{
			my_guid      = string.Empty;
			parent_table = string.Empty;
			parent_guid  = string.Empty;
			is_deleted   = false;
			the_logbook  = new BasicLogBook();
			}

		// Events

		public event TableBasicEventRead EventRead
			{
			// The Synchronized attribute locks the instance while the handler list changes.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {eventread += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {eventread -= value;}
			}

		// Properties

		// Abstract -- ACCESS is PUBLIC
		// ---------------------------

		public override long MyCRC
			{
			// The checksum covers the logbook markup, DataCRC attribute included, so it changes
			// with each added entry.
			get {return GetCRC32(the_logbook.MarkupOut());}
			}

		public override string Schema
			{
			// These columns are appended to base.Schema; MyGuid is 36 characters wide, the length
			// of a GUID in the D format that New produces.
			get {return base.Schema+" ( MyGuid       NVARCHAR(36) PRIMARY KEY, "
								+"ParentTable  NVARCHAR(20), "
								+"ParentGuid   NVARCHAR(36), "
								+"IsDeleted    INTEGER     , "
								+"Logbook      NTEXT )";}
			}

		public override string PrimaryKey
			{
			get {return "MyGuid";}
			}

		public override string WhereNew
			{
			// SqlText doubles single quotes so the GUID stays one literal, and WhereThis builds
			// the same clause.
			get {return "MyGuid = '"+SqlText(my_guid)+"'";}
			}

		public override string WhereThis
			{
			get {return "MyGuid = '"+SqlText(my_guid)+"'";}
			}

		public override string WhereAll
			{
			// Rows marked deleted are kept in the table but left out of the whole-table selection.
			get {return "IsDeleted = 0";}
			}

		public override string Defaults
			{
			// Gives an insert clause that fills only the key column.
			get {return "(MyGuid) VALUES ('"+SqlText(my_guid)+"')";}
			}

		// Common

		public string MyGuid
			{
			get {return my_guid;}
			set {my_guid = value;}
			}

		public string ParentTable
			{
			get {return parent_table;}
			set {parent_table = value;}
			}

		public string ParentGuid
			{
			get {return parent_guid;}
			set {parent_guid = value;}
			}

		public bool IsDeleted
			{
			get {return is_deleted;}
			set {is_deleted = value;}
			}

		public BasicLogBook TheLogbook
			{
			get {return the_logbook;}
			}

		// Methods

		// Virtual

		public override void AllFields (ArrayList a)
			{
			// Header fields are listed ahead of the base class fields.
			a.Add(new FieldString("MyGuid",36));
			a.Add(new FieldString("ParentTable",20));
			a.Add(new FieldString("ParentGuid",36));
			a.Add(new FieldInteger("IsDeleted",0,1));
			a.Add(new FieldText("Logbook"));
			base.AllFields(a);
			return;
			}

		public override string MarkupOut (TableModeMarkup m)
			{return MarkupOut(m,string.Empty);}

		public string MarkupOut (TableModeMarkup m, string attrib)
			{
			string     t = string.Empty;
			string     s = string.Empty;

			// A Tag is written only when it is a string, and other Tag values are dropped.
			if(Tag is string)
				s = " Tag=\""+MyXMLEscape.Out((string)Tag)+"\" ";

			t += "<"+MarkupRoot+" Name=\""+my_name+"\" "+s+attrib+" >\r\n";

			switch(m)
				{
				// Physical mode writes the header as Data attributes and nests the logbook markup;
				// Archive mode writes no header, and both modes then append BaseMarkup.
				case TableModeMarkup.Physical:
					t += "\t<MyGuid Data=\""+my_guid+"\"/>\r\n";
					t += "\t<ParentTable Data=\""+parent_table+"\"/>\r\n";
					t += "\t<ParentGuid Data=\""+parent_guid+"\"/>\r\n";
					// bool.ToString gives True or False, which the Boolean read in MarkupItem
					// accepts.
					t += "\t<IsDeleted Data=\""+is_deleted.ToString()+"\"/>\r\n";
					t += "\t<TheLogbook>\r\n"+the_logbook.MarkupOut()+"\t</TheLogbook>\r\n";
					break;
				case TableModeMarkup.Archive:
					break;
				}

			t += BaseMarkup(m);
			t += "</"+MarkupRoot+">\r\n";
			return t;
			}

		public override void MarkupIn (TableModeMarkup m, string t)
			{
			// Archive input declares each field through FieldAdd, and a repeated name throws, so
			// the existing fields are cleared first.
			if(m == TableModeMarkup.Archive)FieldClear();
			MarkupState mys = new MarkupState(MarkupRoot,m);
			MyXML x = new MyXML();
			x.FileText(t);
			x.Parse(new EventMyXMLItem(MarkupItem),mys);
			// Handlers run only after the whole text is parsed.
			if(eventread != null)eventread(this);
			return;
			}

		public override Table Clone (bool has_data)
			{
			TableBasic t = new TableBasic(my_name);
			if(has_data)
				{
				// The logbook is copied by writing its markup and parsing it again, so the clone
				// owns separate entries.
				t.my_guid = string.Copy(my_guid);
				t.parent_table = string.Copy(parent_table);
				t.parent_guid = string.Copy(parent_guid);
				t.is_deleted = is_deleted;
				t.the_logbook.MarkupIn(the_logbook.MarkupOut());
				}
			DataClone(t,has_data);
			// The clone shares the same EventRead handlers.
			t.eventread = eventread;
			return t;
			}

		public override void New ()
			{
			// The D format gives 32 hex digits with hyphens, 36 characters in all.
			my_guid = Guid.NewGuid().ToString("D");
			parent_table = string.Empty;
			parent_guid = string.Empty;
			is_deleted = false;
			the_logbook.EntryClear();
			return;
			}

		public override void Insert (DataTable table, int r, object context)
			{
			if(!(context is ContextBasic))throw new Exception("Library.TableBasic.Insert - Invalid context");
			// The date is the local time in the current culture's general format; it is kept as
			// text, and BasicLogBook converts it back with Convert.ToDateTime.
			BasicLogEntry e = new BasicLogEntry(
							DateTime.Now.ToString("G"),
							"Insert",
							(ContextBasic)context);
			the_logbook.EntryAdd(e);
			// Insert runs no CrashTest, and DataCRC is set before HeadOut so the stored logbook
			// carries it.
			the_logbook.DataCRC = DataCRC();
			// Flush
			HeadOut(table,r);
			DataOut(table,r);
			return;
			}

		public override Crash Delete (DataTable table, int r, object context, long crc_replace)
			{
			if(!(context is ContextBasic))throw new Exception("Library.TableBasic.Delete - Invalid context");
			// The row's stored logbook is parsed and compared with the loaded one, and null means
			// no clash.
			CrashBasic c = CrashTest(the_logbook,GetLogBook(table.Rows[r]["Logbook"]),crc_replace);
			if(c == null)
				{
				is_deleted = true;
				BasicLogEntry e = new BasicLogEntry(
										DateTime.Now.ToString("G"),
										"Delete",
										(ContextBasic)context);
				the_logbook.EntryAdd(e);
				the_logbook.DataCRC = DataCRC();
				// Flush
				HeadOut(table,r);
				DataOut(table,r);
				}
			else
				{
				// On a clash nothing is written, and the intended action and its signer travel on
				// the crash.
				c.p_action	   = "Pending Delete";
				c.p_signature  = ((ContextBasic)context).the_signature;
				}
			return c;
			}

		public override Crash Undelete (DataTable table, int r, object context, long crc_replace)
			{
			if(!(context is ContextBasic))throw new Exception("Library.TableBasic.Undelete - Invalid context");
			CrashBasic c = CrashTest(the_logbook,GetLogBook(table.Rows[r]["Logbook"]),crc_replace);
			if(c == null)
				{
				is_deleted = false;
				BasicLogEntry e = new BasicLogEntry(
										DateTime.Now.ToString("G"),
										"Undelete",
										(ContextBasic)context);
				the_logbook.EntryAdd(e);
				the_logbook.DataCRC = DataCRC();
				// Flush
				HeadOut(table,r);
				DataOut(table,r);
				}
			else
				{
				c.p_action = "Pending Undelete";
				c.p_signature = ((ContextBasic)context).the_signature;
				}
			return c;
			}

		public override void Read (DataTable table, int r)
			{
			HeadIn(table,r);
			DataIn(table,r);
			if(eventread != null)eventread(this);
			return;
			}

		public override Crash Write (DataTable table, int r, object context, long crc_replace)
			{
			if(!(context is ContextBasic))throw new Exception("Library.TableBasic.Write - Invalid context");
			CrashBasic c = CrashTest(the_logbook,GetLogBook(table.Rows[r]["Logbook"]),crc_replace);
			if(c == null)
				{
				BasicLogEntry e = new BasicLogEntry(
										DateTime.Now.ToString("G"),
										"Write",
										(ContextBasic)context);
				the_logbook.EntryAdd(e);
				the_logbook.DataCRC = DataCRC();
				// Flush
				HeadOut(table,r);
				DataOut(table,r);
				}
			else
				{
				c.p_action = "Pending Write";
				c.p_signature = ((ContextBasic)context).the_signature;
				}
			return c;
			}

		public override Crash Update (DataTable table, int r, object context, long crc_replace)
			{
			if(!(context is ContextBasic))throw new Exception("Library.TableBasic.Update - Invalid context");
			CrashBasic c = CrashTest(the_logbook,GetLogBook(table.Rows[r]["Logbook"]),crc_replace);
			if(c == null)
				{
				// Update adds no log entry; it refreshes DataCRC and writes the row.
				the_logbook.DataCRC = DataCRC();
				// Flush
				HeadOut(table,r);
				DataOut(table,r);
				}
			else
				{
				c.p_action = "Pending Update";
				c.p_signature = ((ContextBasic)context).the_signature;
				}
			return c;
			}

		public override void Log (DataTable table, int r, object context)
			{
			if(!(context is ContextBasic))throw new Exception("Library.TableBasic.Log - Invalid context");
			// Log reloads the row into this object first, then appends a Log entry and writes only
			// the Logbook column; it makes no clash test and no checksum update.
			HeadIn(table,r);
			DataIn(table,r);
			BasicLogEntry e = new BasicLogEntry(
					DateTime.Now.ToString("G"),
					"Log",
					(ContextBasic)context);
			the_logbook.EntryAdd(e);
			table.Rows[r]["Logbook"] = MyXMLText.Collapse(the_logbook.MarkupOut());
			return;
			}

		public override Crash Sync (DataTable table, int r)
			{
			// Sync only reports whether the stored and loaded logbooks differ, writes nothing, and
			// passes 0 as crc_replace.
			CrashBasic c = CrashTest(the_logbook,GetLogBook(table.Rows[r]["Logbook"]),0);
			return c;
			}

		public override Crash Copy (DataTable table, int r, long crc_replace)
			{
			// Copy writes the row without adding an entry or touching DataCRC.
			CrashBasic c = CrashTest(the_logbook,GetLogBook(table.Rows[r]["Logbook"]),crc_replace);
			if(c == null)
				{
				HeadOut(table,r);
				DataOut(table,r);
				}
			return c;
			}

		// Methods

		// Private

		private void MarkupItem (object user, object item)
			{
			MarkupState mys = (MarkupState)user;
			// Inside the root, Physical mode accepts header empty tags, field elements and one
			// nested TheLogbook, while Archive mode accepts only empty tags, each declaring a new
			// field.
			if(mys.open == true)
				{
				if(item is MyXMLTagStart)
					{
					MyXMLTagStart s = (MyXMLTagStart)item;
					string        n = s.name;
					switch(mys.mode)
						{
						case TableModeMarkup.Physical:
							// The log and text flags mark an open child element, and a start tag
							// inside one of them throws.
							if(mys.log == true || mys.text == true)
								throw new Exception("Library.TableBasic - Markup error {Unexpected element}");
							switch(n)
								{
								case "TheLogbook":
									// The parser is handed to the logbook, which reads the nested
									// Log element with its own callback; the log flag makes the
									// next stop tag seen here close TheLogbook instead of the
									// root.
									the_logbook.MarkupIn(s.parent);
									mys.log = true;
									break;
								default:
									// Other start tags open a field element, and an unknown name
									// leaves name empty so its content is skipped.
									mys.text = true;
									mys.name = string.Empty;
									if(FieldTest(n))
										{
										Field     f = FieldGet(n);
										MyXMLAtt a = s.list.Find("Data");
										if(a == null)
											f.MyData = null;
										else
											f.MyData = a.data;
										// Only text fields take their value from the element
										// content, which is decoded below.
										if(f is FieldText)
											mys.name = n;
										}
									break;
								}
						break;
						case TableModeMarkup.Archive:
							throw new Exception("Library.TableBasic - Markup error {Unexpected element \""+n+"\"}");
						}
					return;
					}
				if(item is MyXMLTagEmpty)
					{
					MyXMLTagEmpty s = (MyXMLTagEmpty)item;
					string        n = s.name;
					switch(mys.mode)
						{
						case TableModeMarkup.Physical:
							if(mys.log == true || mys.text == true)
								throw new Exception("Library.TableBasic - Markup error {Unexpected element \""+n+"\"}");
							switch(n)
								{
								case "MyGuid":
									// A missing Data attribute gives an empty string, or False for
									// IsDeleted.
									my_guid = s.list.Get("Data","","String").GetString();
									break;
								case "ParentTable":
									parent_table = s.list.Get("Data","","String").GetString();
									break;
								case "ParentGuid":
									parent_guid = s.list.Get("Data","","String").GetString();
									break;
								case "IsDeleted":
									is_deleted = s.list.Get("Data","False","Boolean").GetBoolean();
									break;
								default:
									// A known field with no Data attribute is set to null, and
									// unknown names are ignored.
									if(FieldTest(n))
										{
										Field     f = FieldGet(n);
										MyXMLAtt  a = s.list.Find("Data");
										if(a == null)
											f.MyData = null;
										else
											f.MyData = a.data;
										}
									break;
								}
							break;
						case TableModeMarkup.Archive:
							if(FieldTest(n) == true)
								throw new Exception("Library.TableBasic - Markup error {Duplicate field name \""+n+"\"}");
							FieldAdd(s);
							break;
						}
					return;
					}
				if(item is MyXMLContent)
					{
					MyXMLContent t = (MyXMLContent)item;
					// Content outside a field element throws, and so does content that is not
					// valid Base64.
					if(mys.text == true)
						{
						if(mys.name.Length > 0)
							FieldGet(mys.name).MyData = new System.Text.UTF8Encoding().GetString(System.Convert.FromBase64String(t.text));
						}
					else
						throw new Exception("Library.TableBasic - Markup error {Unexpected content}");
					return;
					}
				if(item is MyXMLTagStop)
					{
					switch(mys.mode)
						{
						case TableModeMarkup.Physical:
							// Physical stop tags close the innermost open state first: a field
							// element, then TheLogbook, then the root.
							if(mys.text == true)
								{mys.text = false;return;}
							if(mys.log == true)
								{mys.log = false;return;}
							mys.open = false;
							break;
						case TableModeMarkup.Archive:
							mys.open = false;
							break;
						}
					return;
					}
				return;
				}

			if(item is MyXMLTagStart)
				{
				MyXMLTagStart s = (MyXMLTagStart)item;
				string        n = s.name;
				if(string.Compare(n,mys.root,true) == 0)
					{
					// The Name attribute fills my_name only when it is empty, so a table that
					// already has a name keeps it.
					MyXMLAtt a = s.list.Find("Name");
					if(a != null)
						if(my_name.Length == 0)
							my_name = a.GetString();
					a = s.list.Find("Tag");
					if(a != null)
						Tag = a.GetString();
					mys.open = true;
					return;
					}
				// Any other start tag before the root throws.
				throw new Exception("Library.TableBasic - Markup error {Invalid root \""+n+"\" (expected \""+mys.root+"\")}");
				}

			return;
			}

		private CrashBasic CrashTest (BasicLogBook this_log, BasicLogBook that_log, long crc_replace)
			{
			// When the loaded book has no checksum, the stored book's DataCRC is dropped too, so a
			// checksum difference alone cannot raise a clash and only the entries are compared.
			CrashBasic result = null;
			// Mark field as changed
			if(this_log.DataCRC == -1)
				that_log.DataCRC = -1;
			// Compare logbooks
			string this_markup = this_log.MarkupOut();
			string that_markup = that_log.MarkupOut();
			// Compares the CRC32 values of the two markups, and equal values mean no clash.
			long   this_crc    = GetCRC32(this_markup);
			long   that_crc    = GetCRC32(that_markup);
			if(this_crc != that_crc)
				{
				CrashBasic c = new CrashBasic(my_name,my_guid,this_crc,that_crc,this_markup,that_markup);
				// A clash is passed over only when can_replace is set and the stored CRC equals
				// crc_replace; with can_replace true, that_crc 500 and crc_replace 500, the result
				// is null.
				if(c.can_replace == false || that_crc != crc_replace)
					result = c;
				}
			return result;
			}

		private BasicLogBook GetLogBook (object o)
			{
			// Never throws: unreadable markup yields a book holding one Log Truncated entry, which
			// then differs in CrashTest unless the loaded book holds that same single entry.
			BasicLogBook b = new BasicLogBook();
			try
				{
				b.MarkupIn(ToString(o));
				}
			catch
				{
				BasicLogEntry e = new BasicLogEntry(
						string.Empty,
						"Log Truncated",
						0,
						"Database Library",
						"Log Damaged - Error while attempting to read");
				b.EntryAdd(e);
				}
			return b;
			}

		private string ToString (object o)
			{
			string result = string.Empty;
			try
				{
				// Conversion errors give an empty string, and DBNull converts to an empty string
				// as well.
				result = Convert.ToString(o);
				}
			// hide all exceptions
			catch (Exception)
				{
				}
			return result;
			}

		private long ToInt64 (object o)
			{
			long result = 0;
			try
				{
				// Conversion errors, DBNull among them, give 0.
				result = Convert.ToInt64(o);
				}
			// hide all exceptions
			catch (Exception)
				{
				}
			return result;
			}

		private static string SqlText (string s)
			{
			if(s == null)
				return string.Empty;
			// Doubles quotes for SQL literals, so a'b becomes a''b, and null becomes an empty
			// string.
			return s.Replace("'","''");
			}

		// This infrastructure method will not fail -- but we must assume
		// the data in any specific column is invalid and write default
		// guaranteed results.

		private void HeadIn (DataTable table, int r)
			{
			my_guid      = ToString(table.Rows[r]["MyGuid"]);
			parent_table = ToString(table.Rows[r]["ParentTable"]);
			parent_guid  = ToString(table.Rows[r]["ParentGuid"]);
			// Zero or an unreadable value means not deleted, and any other number means deleted.
			if(ToInt64(table.Rows[r]["IsDeleted"]) == 0)
				is_deleted = false;
			else
				is_deleted = true;
			// Note default contructor in case of error
			the_logbook  = GetLogBook(table.Rows[r]["Logbook"]);
			return;
			}

		private void HeadOut (DataTable table, int r)
			{
			table.Rows[r]["MyGuid"]      = my_guid;
			table.Rows[r]["ParentTable"] = parent_table;
			table.Rows[r]["ParentGuid"]  = parent_guid;
			// Stored as 1 or 0 to match the INTEGER column.
			if(is_deleted)
				table.Rows[r]["IsDeleted"] = 1;
			else
				table.Rows[r]["IsDeleted"] = 0;
			// The logbook markup is stored after MyXMLText.Collapse, and GetLogBook parses it
			// back.
			table.Rows[r]["Logbook"]     = MyXMLText.Collapse(the_logbook.MarkupOut());
			return;
			}

		// Markup State

		protected class MarkupState
			{
			public string           root;
			public TableModeMarkup  mode;
			public bool             open;

			/// <summary>
			/// log is set while inside TheLogbook and text while inside a field element; name holds
			/// that field's name only when it is a text field.
			/// </summary>
			public bool             log;
			public bool             text;
			public string           name;

			public MarkupState (string r, TableModeMarkup m)
				{
				root = r;
				mode = m;
				open = false;
				log  = false;
				text = false;
				name = string.Empty;
				return;
				}
			}
		}
	}
