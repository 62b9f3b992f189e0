/*
 * Keeps an ordered list of BasicLogEntry records together with a stored data checksum, and reads
 * and writes them as a Log element holding one Entry element per record. Entries are only ever
 * appended or cleared. After each change, GetKeyEntry rescans the list to find the entries that
 * mark creation, the last write and a standing deletion, and the index and date properties expose
 * these. MarkupIn parses through MarkupItem with a MarkupState, and DoForm shows the book in a
 * modal FormBasicLog.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace Library
	{
	////////////////////////////////////////////////////////////////////////////////
	//
	//	BasicLogBook
	//
	////////////////////////////////////////////////////////////////////////////////

	// No  static properties
	
	// Properties
		// DataCRC
		// EntryCount
		// [i]

		// IndexCreate
		// IndexLastWrite
		// IndexDelete

		// DateCreate
		// DateLastWrite
		// DateDelete

	// Methods
		// DoForm
		// EntryClear
		// EntryAdd
		// EntryGet
		// MarkupOut
		// MarkupIn

	public class BasicLogBook
		{
		// Attributes

		long				data_crc;
		/// <summary>
		/// Holds BasicLogEntry objects in the order they were added, and MarkupOut writes them in
		/// this order.
		/// </summary>
		ArrayList			entry_array;

		/// <summary>
		/// These indices into entry_array are set only by GetKeyEntry, and -1 means there is no
		/// such entry.
		/// </summary>
		int					i_create;
		int					i_lastwrite;
		int					i_delete;

		// Constructor

		public BasicLogBook ()
			{
			// -1 means no checksum, and MarkupOut then omits the DataCRC attribute.
			data_crc    = -1;
			entry_array = new ArrayList();
			// Sets the three key indices to -1 for the empty list.
			GetKeyEntry();
			}

		public BasicLogBook (string t)
			{
			data_crc    = -1;
			entry_array = new ArrayList();
			// MarkupIn resets the checksum and entries itself, and a parse error from it leaves
			// this constructor with an exception.
			MarkupIn(t);
			}

		// Properties

		public long DataCRC
			{
			get {return data_crc;}
			set {data_crc = value;}
			}

		public int EntryCount
			{
			get {return entry_array.Count;}
			}

		// Computed by GetKeyEntry

		public int IndexCreate
			{
			get {return i_create;}
			}

		public int IndexLastWrite
			{
			get {return i_lastwrite;}
			}

		public int IndexDelete
			{
			get {return i_delete;}
			}

		public DateTime DateCreate
			{
			get
				{
				// A DateTime of zero ticks is returned when there is no create entry or when its
				// date string does not convert; DateLastWrite and DateDelete follow the same rule.
				DateTime d = new DateTime(0);
				if(i_create != -1)
					{
					BasicLogEntry e = (BasicLogEntry)entry_array[i_create];
					try {d = Convert.ToDateTime(e.TheDate);}
					catch {/*Mute*/}
					}
				return d;
				}
			}

		public DateTime DateLastWrite
			{
			get
				{
				DateTime d = new DateTime(0);
				if(i_lastwrite != -1)
					{
					BasicLogEntry e = (BasicLogEntry)entry_array[i_lastwrite];
					try {d = Convert.ToDateTime(e.TheDate);}
					catch {/*Mute*/}
					}
				return d;
				}
			}

		public DateTime DateDelete
			{
			get
				{
				DateTime d = new DateTime(0);
				if(i_delete != -1)
					{
					BasicLogEntry e = (BasicLogEntry)entry_array[i_delete];
					try {d = Convert.ToDateTime(e.TheDate);}
					catch {/*Mute*/}
					}
				return d;
				}
			}

		public static string MarkupRoot
			{
			get {return "Log";}
			}

		// Methods

		public void DoForm (Form parent_form, InitFile parent_init, float grow_rate, string description)
			{
			int     c_index = -1;
			Color   c_color = Color.FromKnownColor(KnownColor.GrayText);
			// The values -1 and GrayText are passed on to the form as CrashIndex and CrashColor.
			DoForm(parent_form,parent_init,grow_rate,description,c_index,c_color);
			return;
			}

		public void DoForm (Form parent_form, InitFile parent_init, float grow_rate, string description, int c_index, Color c_color)
			{
			string  p_action    = string.Empty;
			string  p_signature = string.Empty;
			DoForm(parent_form,parent_init,grow_rate,description,c_index,c_color,p_action,p_signature);
			return;
			}

		public void DoForm (Form parent_form, InitFile parent_init, float grow_rate, string description, int c_index, Color c_color, string p_action, string p_signature)
			{
			// The form gets this book by reference, so it works on the live entries.
			FormBasicLog f    = new FormBasicLog(grow_rate,this);
			f.CrashIndex      = c_index;
			f.CrashColor      = c_color;
			f.PendingAction     = p_action;
			f.PendingSignature  = p_signature;
			f.Text            = description;
			f.Init.Parent     = parent_init;
			f.ShowDialog(parent_form);
			return;
			}

		public void EntryClear ()
			{
			entry_array.Clear();
			// Recomputes the indices, which all become -1 now that the list is empty; DataCRC is
			// left as it is.
			GetKeyEntry();
			return;
			}

		// There is no EntryInsert to force entry to end of list

		public int EntryAdd (BasicLogEntry e)
			{
			// ArrayList.Add returns the new entry's position, which is always the last index.
			int local_result = entry_array.Add(e);
			// Recalc
			GetKeyEntry();
			return local_result;
			}

		public BasicLogEntry EntryGet (int i)
			{
			// Range check
			int min = 0;
			// Valid indices run from 0 to Count-1; an empty book has max -1, so every index
			// throws.
			int max = entry_array.Count-1;
			if(i < min || i > max)
				throw new Exception("Library.BasicLogBook - Invalid entry index");
			BasicLogEntry s = (BasicLogEntry)entry_array[i];
			return s;
			}

		public BasicLogEntry this [int i]
			{
			get {return EntryGet(i);}
			}

		public string MarkupOut ()
			{
			string t = string.Empty;
			string s = string.Empty;

			// With a checksum of 123 the opening tag reads Log DataCRC="123"; with -1 it is just
			// Log.
			if(data_crc != -1)
				s += " DataCRC=\""+data_crc.ToString()+"\"";

			t += "<"+MarkupRoot+s+">\r\n";

			int max = entry_array.Count;
			if(max > 0)
				{
				for(int i=0; i < max; i++)
					{
					BasicLogEntry e = (BasicLogEntry)entry_array[i];
					t += e.MarkupOut;
					}
				}

			t += "</"+MarkupRoot+">\r\n";
			return t;
			}

		public void MarkupIn (string t)
			{
			// Always start fresh
			DataCRC = -1;
			// EntryClear also resets the key indices before parsing starts.
			EntryClear();
			// Create state data
			MarkupState mys = new MarkupState(MarkupRoot);
			// Decode state data
			MyXML x = new MyXML();
			x.FileText(t);
			x.Parse(new EventMyXMLItem(MarkupItem),mys);
			// MarkupItem adds entries straight to entry_array and bypasses EntryAdd, so the
			// indices are recomputed once here.
			GetKeyEntry();
			return;
			}

		public void MarkupIn (MyXML p)
			{
			// Always start fresh
			DataCRC = -1;
			EntryClear();
			// Create state data
			MarkupState mys = new MarkupState(MarkupRoot);
			// Decode state data
			p.Parse(new EventMyXMLItem(MarkupItem),mys);
			GetKeyEntry();
			return;
			}

		// Protected

		protected class MarkupState
			{
			public string           root;
			public bool             open;

			public MarkupState (string r)
				{
				root = r;
				open = false;
				return;
				}
			}

		private void MarkupItem (object user, object item)
			{
			MarkupState mys = (MarkupState)user;
			// Inside the root, a nested start tag is rejected, Entry empty tags (matched ignoring
			// case) become entries, other empty tags and content are ignored, and a stop tag
			// closes the root.
			if(mys.open == true)
				{
				if(item is MyXMLTagStart)
					{
					throw new Exception("Library.BasicLogBook - Markup error {Unexpected element}");
					}
				if(item is MyXMLTagEmpty)
					{
					MyXMLTagEmpty s = (MyXMLTagEmpty)item;
					string        n = s.name;
					if(string.Compare(n,BasicLogEntry.MarkupRoot,true) == 0)
						{
						// Missing attributes fall back to empty strings and to security 0.
						string e = s.list.Get("Date",string.Empty,"String").GetString();
						string a = s.list.Get("Action",string.Empty,"String").GetString();
						int    l = s.list.Get("Security","0","Int32").GetInt32();
						string g = s.list.Get("Signature",string.Empty,"String").GetString();
						string r = s.list.Get("Reason",string.Empty,"String").GetString();
						entry_array.Add(new BasicLogEntry(e,a,l,g,r));
						return;
						}
					}
				if(item is MyXMLTagStop)
					{
					mys.open = false;				// Set state closed
					return;
					}
				return;
				}

			if(item is MyXMLTagStart)
				{
				MyXMLTagStart s = (MyXMLTagStart)item;
				string        n = s.name;
				// Before the root opens, only a start tag named Log (ignoring case) is accepted,
				// and any other start tag throws; DataCRC stays -1 when the attribute is absent.
				if(string.Compare(n,mys.root,true) == 0)
					{
					mys.open = true;
					MyXMLAtt a = s.list.Find("DataCRC");
					if(a != null)
						{
						data_crc = a.GetInt64();
						return;
						}
					}
				else
					throw new Exception("Library.BasicLogBook - Markup error {Invalid root \""+n+"\" (expected \""+mys.root+"\")}");
				}

			return;
			}


		// Get indices to key locations -- can't fail

		void GetKeyEntry ()
			{
			// Scans all entries in order and matches actions ignoring case. For Insert, Write,
			// Delete and Undelete at indices 0 to 3, the result is create 0, last write 1 and
			// delete -1, because Undelete cancels an earlier Delete. Insert sets the last write as
			// well, and only the first Insert counts as create.
			i_create	= -1;
			i_lastwrite	= -1;
			i_delete	= -1;
			int max = entry_array.Count;
			for(int i=0; i < max; i++)
				{
				BasicLogEntry e = (BasicLogEntry)entry_array[i];
				if(string.Compare(e.TheAction,"Insert",true) == 0)
					{
					if(i_create == -1)
						i_create = i;
					i_lastwrite = i;
					}
				if(string.Compare(e.TheAction,"Write",true) == 0)
					i_lastwrite = i;
				if(string.Compare(e.TheAction,"Delete",true) == 0)
					i_delete = i;
				if(string.Compare(e.TheAction,"Undelete",true) == 0)
					i_delete = -1;
				}
			return;
			}
		}
	}
