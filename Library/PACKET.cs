/*
 * Stores named scalar values and named integer-indexed arrays, each name trimmed, checked by
 * Validate and looked up without regard to case, while listing order follows insertion. Packet is
 * a thin layer over one DataBank: the typed getters go through GetData and return a fallback value
 * when a name is missing or the conversion fails, and the setters create entries on demand.
 * DataBank keeps a list per kind for order and a hashtable from upper-cased name to list position,
 * so any removal must rebuild that hashtable. Contents round-trip through a line-based text form
 * (TextOut/TextIn) and a tag-based markup form (MarkupOut/MarkupIn); nested packets and byte
 * arrays reach only the markup form, since Format throws for them.
 */
using System;
using System.IO;
using System.Collections;

using Library;

namespace Library
{
	public class Packet
	{
		/// <summary>
		/// All of the packet's contents live here; Reset and the Drop methods change it in place.
		/// </summary>
		private DataBank	bank;
		/// <summary>
		/// Owned by the caller: Reset, Import and the serializers neither read nor change it.
		/// </summary>
		public object		Tag;

		public Packet ()
		{
			bank	= new DataBank ();
			Tag		= null;
		}

		/// <summary>
		/// Empties both the values and the arrays; Tag is left as it is.
		/// </summary>
		public void Reset ()
		{
			bank.Clear ();
		}

		public void Import (Packet p)
		{
			Import (p, true);
		}

		/// <summary>
		/// Values are copied first, then arrays. With replace false, an existing value is kept, and
		/// an array slot is filled only when its index lies outside this packet's current range for
		/// that array. Test checks the range, not the content, so a null slot inside the range is
		/// also kept. For example, if this array has floor 0 and Count 2 and p's array has indices
		/// 0..3, only indices 2 and 3 are copied. Stored objects are assigned by reference, so a
		/// nested Packet or byte[] ends up shared by both packets.
		/// </summary>
		public void Import (Packet p, bool replace)
		{
			string[]	values = p.ListValue ();
			string[]	arrays = p.ListArray ();

			foreach	( string name in values )
			{
				if	( replace || !bank.TestValue (name) )
				{
					bank.SetValue (name).data = p [name];
				}
			}

			foreach	( string name in arrays )
			{
				// The array is created even when p's array is empty, so its name still shows up in
				// ListArray afterwards.
				DataArray	a = bank.SetArray (name);
				int			b = p.BaseArray (name);
				int			n = p.SizeArray (name);

				for (int i=0; i < n; i++)
				{
					// Indices keep p's own base, so a negative index in p extends this array
					// downward through DataArray.Set.
					int k = b + i;

					if	( replace || !a.Test (k) )
					{
						a.Set (k, p [name, k]);
					}
				}
			}
		}

		/// <summary>
		/// Element i of data goes to index i of the named array. Slots at other indices are left
		/// untouched. A zero-length data creates nothing.
		/// </summary>
		public void ImportArray (string name, Array data)
		{
			if	( data.Rank != 1 )
			{
				throw new Exception ("Library.Packet - Invalid array");
			}

			int n = data.Length;
			for (int i=0; i < n; i++)
			{
				SetData (data.GetValue (i), name, i);
			}
		}

		/// <summary>
		/// Throws through DataBank.GetValue when the name is missing; every typed getter below
		/// relies on that exception to fall back to its default.
		/// </summary>
		public object GetData (string name)
		{
			return (bank.GetValue (name).data);
		}

		/// <summary>
		/// Throws when the array is missing, but returns null for an index outside
		/// floor..floor+Count-1.
		/// </summary>
		public object GetData (string name, int index)
		{
			return (bank.GetArray (name).Get (index));
		}

		public string GetString (string name)
		{
			// Convert.ToString turns a stored null into an empty string, so a missing name and a
			// null value look the same to the caller.
			string	answer = string.Empty;
			try
			{
				answer = Convert.ToString (GetData (name));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public string GetString (string name, int index)
		{
			string	answer = string.Empty;
			try
			{
				answer = Convert.ToString (GetData (name, index));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public short GetInt16 (string name)
		{
			// This method and each numeric or boolean getter after it returns zero or false on a
			// missing name, an out-of-range number or unparsable text, because every exception is
			// swallowed.
			short	answer = 0;
			try
			{
				answer = Convert.ToInt16 (GetData (name));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public short GetInt16 (string name, int index)
		{
			short	answer = 0;
			try
			{
				answer = Convert.ToInt16 (GetData (name, index));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public int GetInt32 (string name)
		{
			int		answer = 0;
			try
			{
				answer = Convert.ToInt32 (GetData (name));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public int GetInt32 (string name, int index)
		{
			int		answer = 0;
			try
			{
				answer = Convert.ToInt32 (GetData (name, index));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public long GetInt64 (string name)
		{
			long	answer = 0L;
			try
			{
				answer = Convert.ToInt64 (GetData (name));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public long GetInt64 (string name, int index)
		{
			long	answer = 0L;
			try
			{
				answer = Convert.ToInt64 (GetData (name, index));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public float GetSingle (string name)
		{
			float	answer = 0f;
			try
			{
				answer = Convert.ToSingle (GetData (name));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public float GetSingle (string name, int index)
		{
			float	answer = 0f;
			try
			{
				answer = Convert.ToSingle (GetData (name, index));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public double GetDouble (string name)
		{
			double	answer = 0d;
			try
			{
				answer = Convert.ToDouble (GetData (name));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public double GetDouble (string name, int index)
		{
			double	answer = 0d;
			try
			{
				answer = Convert.ToDouble (GetData (name, index));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public decimal GetDecimal (string name)
		{
			decimal	answer = 0m;
			try
			{
				answer = Convert.ToDecimal (GetData (name));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public decimal GetDecimal (string name, int index)
		{
			decimal	answer = 0m;
			try
			{
				answer = Convert.ToDecimal (GetData (name, index));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public bool GetBoolean (string name)
		{
			bool	answer = false;
			try
			{
				answer = Convert.ToBoolean (GetData (name));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public bool GetBoolean (string name, int index)
		{
			bool	answer = false;
			try
			{
				answer = Convert.ToBoolean (GetData (name, index));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public DateTime GetDateTime (string name)
		{
			// The fallback is the current time, so callers cannot tell a missing or unparsable
			// entry from a real timestamp.
			DateTime	answer = DateTime.Now;
			try
			{
				answer = Convert.ToDateTime (GetData (name));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public DateTime GetDateTime (string name, int index)
		{
			DateTime	answer = DateTime.Now;
			try
			{
				answer = Convert.ToDateTime (GetData (name, index));
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public Packet GetPacket (string name)
		{
			// The fallback is a new empty Packet that is not stored. A stored Packet is returned
			// as the same instance, so changes made to it show up in this packet.
			Packet	answer = new Packet ();
			try
			{
				object	o = GetData (name);
				if	( o is Packet )
				{
					answer = (Packet) o;
				}
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public Packet GetPacket (string name, int index)
		{
			Packet	answer = new Packet ();
			try
			{
				object	o = GetData (name, index);
				if	( o is Packet )
				{
					answer = (Packet) o;
				}
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public byte[] GetFile (string name)
		{
			// Returns the stored byte array itself rather than a copy, or a fresh zero-length
			// array when the entry is missing or holds some other type.
			byte[]	answer = new byte [0];
			try
			{
				object	o = GetData (name);
				if	( o is byte[] )
				{
					answer = (byte[]) o;
				}
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public byte[] GetFile (string name, int index)
		{
			byte[]	answer = new byte [0];
			try
			{
				object	o = GetData (name, index);
				if	( o is byte[] )
				{
					answer = (byte[]) o;
				}
			}
			catch	( Exception )
			{
			}
			return (answer);
		}

		public void SetData (object data, string name)
		{
			// Creates the entry on first use. Validate throws for a new name that is empty or has
			// characters other than letters, digits and underscore.
			bank.SetValue (name).data = data;
		}

		public void SetData (object data, string name, int index)
		{
			// Grows the array as needed; the DataArray.Set comment shows how the growth works.
			bank.SetArray (name).Set (index, data);
		}

		public object this [string name]
		{
			get
			{
				return (GetData (name));
			}
			set
			{
				SetData (value, name);
			}
		}

		public object this [string name, int index]
		{
			get
			{
				return (GetData (name, index));
			}
			set
			{
				SetData (value, name, index);
			}
		}

		public string[] ListValue ()
		{
			// Names come back in insertion order, spelled as they were first stored, trimmed.
			return (bank.ListValue ());
		}

		public string[] ListArray ()
		{
			return (bank.ListArray ());
		}

		public void DropValue (string name)
		{
			bank.DropValue (name);
		}

		public void DropArray (string name)
		{
			bank.DropArray (name);
		}

		/// <summary>
		/// Only the names in p matter, not its data. Names missing here are skipped, and matching
		/// ignores case.
		/// </summary>
		public void DropPacket (Packet p)
		{
			string[]	values = p.ListValue ();
			string[]	arrays = p.ListArray ();

			foreach	( string name in values )
			{
				if	( bank.TestValue (name) )
				{
					bank.DropValue (name);
				}
			}

			foreach	( string name in arrays )
			{
				if	( bank.TestArray (name) )
				{
					bank.DropArray (name);
				}
			}
		}

		public bool TestValue (string name)
		{
			return (bank.TestValue (name));
		}

		public bool TestArray (string name)
		{
			return (bank.TestArray (name));
		}

		public int BaseArray (string name)
		{
			// The lowest stored index, which becomes negative after a write below zero.
			return (bank.GetArray (name).floor);
		}

		public int SizeArray (string name)
		{
			// Counts every slot from floor upward, including null gaps.
			return (bank.GetArray (name).Count);
		}

		public string TextOut ()
		{
			// Throws when any array has a non-zero floor or any value holds a type that Format
			// does not handle.
			return (bank.TextOut ());
		}

		public void TextIn (string text)
		{
			bank.TextIn (text);
		}

		public string MarkupOut (bool has_type)
		{
			// Writes only the inner elements, with no root tag, while MarkupIn requires a root
			// element; the caller supplies the wrapper.
			return (bank.MarkupOut (has_type));
		}

		public void MarkupIn (string text, string root)
		{
			// Elements before the root start tag are skipped. A first start tag whose name differs
			// from root, compared without case, throws. Existing contents are not cleared first.
			bank.MarkupIn (text, root);
		}

		//	P r i v a t e   S t r u c t i o n s
		// ===========================================================================

		protected class DataValue
		{
			/// <summary>
			/// Keeps the trimmed name in its original case for listing and output; lookups go
			/// through the upper-cased hashtable key instead.
			/// </summary>
			public string	name;
			public object	data;
			
			public DataValue	(string n)
			{
				name	= n;
				data	= null;
			}
		}
		
		protected class DataArray
		{
			public string	name;
			/// <summary>
			/// The index held in data[0]. Valid indices are always floor..floor+Count-1.
			/// </summary>
			public int		floor;
			private ArrayList	data;

			public DataArray	(string n)
			{
				name	= n;
				floor	= 0;
				data	= new ArrayList ();
			}
			
			public void Clear ()
			{
				floor = 0;
				data.Clear ();
			}

			public int Count 
			{
			    get 
				{
					// Zero Based
					return (data.Count);
				}
			}

			/// <summary>
			/// With floor -2 and three slots, indices -2, -1 and 0 are readable. Get(1) returns
			/// null instead of throwing.
			/// </summary>
			public object Get (int i)
			{
				object	x = null;
				
				if	( i >= floor && i < (data.Count + floor) )
				{
					x = data [i - floor];
				}
				
				return (x);
			}

			/// <summary>
			/// Grows the array downward by inserting nulls at the front and lowering floor, and
			/// upward by appending nulls. With floor 0 and Count 2, Set(-2, x) inserts two nulls,
			/// floor becomes -2 and x lands in data[0]. With floor 0 and Count 2, Set(5, y) appends
			/// four nulls, giving Count 6, and y lands in data[5].
			/// </summary>
			public void Set (int i, object d)
			{
				while	(i < floor)
				{
					data.Insert (0, null);
					floor --;
				}
				
				while	(i >= (data.Count + floor))
				{
					data.Add (null);
				}

				data [i - floor] = d;
			}
			
			public bool Test	(int i)
			{
				// True for any index inside the current range, even when its slot holds null.
				bool	answer = true;
				
				if	( i < floor )
				{
					answer = false;
				}
				
				if	( i >= (data.Count + floor) )
				{
					answer = false;
				}

				return	(answer);
			}
		}

		protected class DataBank
		{
			/// <summary>
			/// Ordered storage; positions here are what the hashtables below point at.
			/// </summary>
			private ArrayList	l_value;
			private ArrayList	l_array;
			/// <summary>
			/// Each maps an upper-cased name to the boxed list position of that entry. Every list
			/// entry must have a key holding its current position.
			/// </summary>
			private Hashtable	h_value;
			private Hashtable	h_array;
			
			public DataBank ()
			{
				l_value = new ArrayList ();
				l_array = new ArrayList ();
				h_value	= new Hashtable ();
				h_array	= new Hashtable ();
			}

			public void Clear	()
			{
				l_value.Clear ();
				l_array.Clear ();
				h_value.Clear ();
				h_array.Clear ();
			}
			
			public DataValue GetValue	(string name)
			{
				DataValue	d = null;
				string		n = name.Trim ();
				
				int index = FindValue (n);
				
				if	( index == -1 )
				{
					throw new Exception ("Library.Packet - Value \""+n+"\" not found");
				}
				
				d = (DataValue) l_value [index];
				return (d);
			}
			
			public DataArray GetArray	(string name)
			{
				DataArray	a = null;
				string		n = name.Trim ();
				
				int index = FindArray (n);
				
				if	( index == -1 )
				{
					throw new Exception ("Library.Packet - Array \""+n+"\" not found");
				}
				
				a = (DataArray) l_array [index];
				return (a);
			}

			/// <summary>
			/// Returns the existing entry, or else creates one. Validate runs before anything is
			/// inserted, so a bad name leaves the bank unchanged. The hash gets l_value.Count
			/// before Add because that count is exactly the position the new entry takes.
			/// </summary>
			public DataValue SetValue	(string name)
			{
				DataValue	d = null;
				string		n = name.Trim ();
				
				int index = FindValue (n);
				
				if	( index == -1 )
				{
					Validate (n);
					
					h_value [n.ToUpper ()] = l_value.Count;
					
					d = new DataValue (n);
					l_value.Add (d);
				}
				else
				{
					d = (DataValue) l_value [index];
				}
				
				return (d);
			}
			
			public DataArray SetArray	(string name)
			{
				DataArray	a = null;
				string		n = name.Trim ();
				
				int index = FindArray (n);
				
				if	( index == -1 )
				{
					Validate (n);

					h_array [n.ToUpper ()] = l_array.Count;
					
					a = new DataArray (n);
					l_array.Add (a);
				}
				else
				{
					a = (DataArray) l_array [index];
				}
				
				return (a);
			}

			/// <summary>
			/// Names are joined with tabs and then split. Validate keeps tabs out of names, so the
			/// split gives back the exact names. The empty check matters because splitting an empty
			/// string yields one empty element rather than none.
			/// </summary>
			public string[] ListValue ()
			{
				string[]	answer = new string [0];
				string		list = string.Empty;
				
				int c = l_value.Count;
				for (int i=0; i < c; i++)
				{
					DataValue	d = (DataValue) l_value [i];
					
					if	( list.Length > 0 )
					{
						list = list + '\t';
					}
					list += d.name;
				}
				
				if	( list.Length != 0 )
				{
				answer = list.Split ('\t');
				}
				
				return (answer);
			}
			
			public string[] ListArray ()
			{
				string[]	answer = new string [0];
				string		list = string.Empty;
				
				int c = l_array.Count;
				for (int i=0; i < c; i++)
				{
					DataArray	a = (DataArray) l_array [i];
					
					if	( list.Length > 0 )
					{
						list = list + '\t';
					}
					list += a.name;
				}
				
				if	( list.Length != 0 )
				{
				answer = list.Split ('\t');
				}
				
				return (answer);
			}

			/// <summary>
			/// RemoveAt shifts every later entry down by one, so the old hash positions go stale.
			/// Removing position 1 of 3 moves the entry at 2 to 1. The whole table is rebuilt from
			/// the list for that reason.
			/// </summary>
			public void DropValue (string name)
			{
				string		n = name.Trim ();
				
				int index = FindValue (n);
				
				if	( index == -1 )
				{
					throw new Exception ("Library.Packet - Value \""+n+"\" not found");
				}
				
				l_value.RemoveAt (index);
				h_value.Clear ();

				// Regenerate hash for all keys

				int kount = l_value.Count;
				for	( int i=0; i < kount; i++ )
				{
					DataValue d = (DataValue) l_value [i];
					h_value [d.name.ToUpper ()] = i;
				}
			}
			
			/// <summary>
			/// Same rebuild as DropValue, applied to the array list and its hashtable.
			/// </summary>
			public void DropArray (string name)
			{
				string		n = name.Trim ();
				
				int index = FindArray (n);
				
				if	( index == -1 )
				{
					throw new Exception ("Library.Packet - Array \""+n+"\" not found");
				}
				
				l_array.RemoveAt (index);
				h_array.Clear ();

				// Regenerate hash for all keys

				int kount = l_array.Count;
				for	( int i=0; i < kount; i++ )
				{
					DataArray a = (DataArray) l_array [i];
					h_array [a.name.ToUpper ()] = i;
				}
			}
			
			public bool TestValue	(string name)
			{
				bool	answer = true;
				string	n = name.Trim ();
				
				int index = FindValue (n);
				
				if	( index == -1 )
				{
					answer = false;
				}
				return	(answer);
			}
			
			public bool TestArray (string name)
			{
				bool		answer = true;
				string	n = name.Trim ();
				int		index = FindArray (n);
				
				if	( index == -1 )
				{
					answer = false;
				}
				return	(answer);
			}

			/// <summary>
			/// Writes one line per entry, values first, then arrays. A value 5 named x becomes
			/// x="5". A null value becomes x= with nothing after it. An array holding 1, null and
			/// "a" becomes a={"1",,"a"}.
			/// </summary>
			public string TextOut	()
			{
				string	pack = string.Empty;
				
				int n = l_value.Count;
				for (int i=0; i < n; i++)
				{
					DataValue d = (DataValue) l_value [i];
					pack += d.name + "=" + TextValue (d.data) + "\r\n";
				}
				
				n = l_array.Count;
				for (int i=0; i < n; i++)
				{
					DataArray d = (DataArray) l_array [i];
					
					if ( d.floor == 0 )
					{
						pack += d.name + "=" + TextArray (d) + "\r\n";
					}
					else
					{
						throw new Exception ("Library.Packet - \"TextOut\" cannot support non-zero base array");
					}
				}
				
				return	( pack );
			}
			
			/// <summary>
			/// Reads words from TextParse with a five-state machine: 0 expects a name, 1 expects
			/// "=", 2 expects a value or "{", 3 expects an element, "," or "}", and 4 expects ","
			/// or "}". The EndOfLine checks force each statement onto one line: a value or "}" must
			/// end it, and a name, "{" or an element must not. Arrays are appended at Count, so an
			/// array name already present gets its new elements after the old ones. Errors from the
			/// bank are rethrown with the line number added.
			/// </summary>
			public void TextIn	(string t)
			{
				string		name = string.Empty;
				int			index = 0;
				TextParse	l = new TextParse ();
				
				l.FileText (t);

				while	( l.EndOfFile == false )
				{
					int				num	= l.LineNumber;
					TextParseWord	w	= l.NextWord ();
					
					switch	( index )
					{
						// Name
						
						case 0:
							if	( l.EndOfLine )
							{
								throw new Exception ("Library.Packet - Invalid format in line "+num);
							}
							else
							{
								name = w.text;
							}
							
							index = 1;
							break;
							
						// =

						case 1:
							if	( String.Compare (w.text, "=", true) == 0 )
							{
								if	( l.EndOfLine )
								{
									try
									{
										// "=" ending the line stores a null value, matching what
										// TextValue writes for null.
										SetValue (name).data = null;
									}
									catch	( Exception e )
									{
										throw new Exception (e.Message+" in line "+num);
									}

									name = string.Empty;
									index = 0;
								}
								else
								{
									index = 2;
								}
							}
							else
							{
								throw new Exception ("Library.Packet - Invalid format in line "+num);
							}
							break;
							
						// Value or "{" of an Array
							   
						case 2:
							if	( String.Compare (w.text, "{", true) == 0 )
							{
								if	( l.EndOfLine )
								{
									throw new Exception ("Library.Packet - Invalid format in line "+num);
								}
								else
								{
									index = 3;
								}
							}
							else if	( l.EndOfLine )
							{
								try
								{
									SetValue (name).data = w.data;
								}
								catch	( Exception e )
								{
									throw new Exception (e.Message+" in line "+num);
								}
								
								name = string.Empty;
								index = 0;
							}
							else
							{
								throw new Exception ("Library.Packet - Invalid format in line "+num);
							}
							break;
							                            
						// Data or         "}" of an Array

						case 3:
							if	( String.Compare (w.text, "}", true) == 0 )
							{
								if	( l.EndOfLine )
								{
									try
									{
										// "}" met in state 3, meaning right after "{" or after
										// ",", adds a trailing null slot. {"x",} reads back as "x"
										// followed by null, just as TextArray writes it.
										DataArray a = SetArray (name);
										a.Set (a.Count, null);
									}
									catch	( Exception e )
									{
										throw new Exception (e.Message+" in line "+num);
									}

									name = string.Empty;
									index = 0;
								}
								else
								{
									throw new Exception ("Library.Packet - Invalid format in line "+num);
								}
							}
							else
							{
								if	( l.EndOfLine )
								{
									throw new Exception ("Library.Packet - Invalid format in line "+num);
								}
								else if	( String.Compare (w.text, ",", true) == 0 )
								{
									try
									{
										// A "," where an element is expected stands for a null
										// slot, so {,"x"} gives null at 0 and "x" at 1.
										DataArray a = SetArray (name);
										a.Set (a.Count, null);
									}
									catch	( Exception e )
									{
										throw new Exception (e.Message+" in line "+num);
									}
								}
								else
								{
									try
									{
										DataArray a = SetArray (name);
										a.Set (a.Count, w.data);
									}
									catch	( Exception e )
									{
										throw new Exception (e.Message+" in line "+num);
									}

									index = 4;
								}
							}
							break;

						// [ , ] or
						//     }

						case 4:
							if	( String.Compare (w.text, "}", true) == 0 )
							{
								if	( l.EndOfLine )
								{
									name = string.Empty;
									index = 0;
								}
								else
								{
									throw new Exception ("Library.Packet - Invalid format in line "+num);
								}
							}
							else
							{
								if	( l.EndOfLine )
								{
									throw new Exception ("Library.Packet - Invalid format in line "+num);
								}
								else if	( String.Compare (w.text, ",", true) == 0 )
								{
									index = 3;
								}
								else
								{
									throw new Exception ("Library.Packet - Invalid format in line "+num);
								}
							}
							break;
					}
				}
			}
			
			/// <summary>
			/// Null values become empty elements. Each array becomes an element with no Type
			/// attribute, which MarkupIn reads as an array by default. Each non-null slot inside it
			/// is written as a child named "_" plus its index. Null slots are left out, but the
			/// indexed names keep positions intact: floor -1 yields children _-1, _0 and so on.
			/// </summary>
			public string MarkupOut (bool has_type)
			{
				string		answer = string.Empty;
				int			l;
				DataValue	v;
				DataArray	a;
				int			c;
				int			i;
				int			j;
				int			k;
				object		d;
				string		n;
				
				l = l_value.Count;
				for (i=0; i < l; i++)
				{
					v = (DataValue) l_value [i];
					
					if	( v.data == null )
					{
						answer += "\t<" + v.name + "/>\r\n";
					}
					else
					{
						answer += MarkupData (has_type, "\t", v.name, v.data);
					}
				}
				
				l = l_array.Count;
				for (i=0; i < l; i++)
				{
					a = (DataArray) l_array [i];

					answer += "\t<" + a.name + ">\r\n";

					c = a.Count;
					for	( j=0; j < c; j++)
					{
						k = a.floor + j;
						d = a.Get (k);
						
						if	( d != null )
						{
							n = "_" + k;
							answer += MarkupData (has_type, "\t\t", n, d);
						}
					}

					answer += "\t</" + a.name + ">\r\n";
				}
				
				return (answer);
			}

			public void MarkupIn (string t, string r)
			{
				MyXML	x = new MyXML ();
				
				x.FileText (t);
				
				x.Parse (new EventMyXMLItem (MarkupItem), new MarkupState (r));
			}
			
			/// <summary>
			/// Used for a nested packet: the same parser continues, and the expected root is
			/// "Packet", matching the wrapper element that MarkupData writes.
			/// </summary>
			public void MarkupIn (MyXML p)
			{
				p.Parse (new EventMyXMLItem (MarkupItem), new MarkupState ("Packet"));
			}

			/// <summary>
			/// Called for each parsed item, with state kept in MarkupState. The first start tag
			/// must match the root and sets open. Inside the root, a start tag opens an array, a
			/// nested packet or a file. An empty tag stores a scalar. Text content is accepted only
			/// inside a file. A stop tag clears the innermost active flag in the order file,
			/// packet, array, and otherwise closes the root. Arrays cannot nest, and no element may
			/// start inside a packet or file element.
			/// </summary>
			private void MarkupItem	(object user, object item)
			{
				MarkupState	s = (MarkupState) user;

				if	( s.open == true )
				{
					if	( item is MyXMLTagStart )
					{
						// < NAME TYPE="type" >

						MyXMLTagStart	tag = (MyXMLTagStart) item;
						
						if	( s.packet == true || s.file == true )
						{
							throw new Exception ("Library.Packet - Markup error {Unexpected element}");
						}
						
						string	nam = tag.name;
						string	typ = tag.list.Get ("Type", string.Empty, "String").GetString ();

						if	( typ.Length == 0 )
						{
							// A start tag without a Type is taken as an array; that is how
							// MarkupOut writes arrays.
							typ = "Array";	// Default
						}
						
						switch	( typ )
						{
							case "Array":
								if	( s.array == true )
								{
									throw new Exception ("Library.Packet - Markup error {Unexpected element}");
								}
								
								s.array = true;
								s.name = nam;
								
								SetArray (s.name);
								break;
								
							case "Packet":
								// The packet flag stays set until the matching stop tag, so a
								// stray start tag at this level is rejected. The nested content is
								// read by the new packet's bank.
								s.packet = true;
								
								Packet	p = new Packet ();
								p.bank.MarkupIn (tag.parent);
								
								if	( s.array == true )
								{
									int	i = 0;

									// Inside an array, child names must be "_" followed by an
									// integer. "_3" gives index 3 and "_-1" gives index -1, and
									// anything else throws.
									if	( nam [0] != '_' )
									{
										throw new Exception ("Library.Packet - Markup error {Array index \""+nam+"\" is invalid}");
									}
									
									try
									{
										i = Convert.ToInt32 (nam.Substring (1));
									}
									catch
									{
										throw new Exception ("Library.Packet - Markup error {Array index \""+nam+"\" is invalid}");
									}
									
									s.index = i;
									SetArray (s.name).Set (i, p);
								}
								else
								{
									s.name = nam;
									SetValue (s.name).data = p;
								}
								break;
								
							case "File":
								// A null placeholder is stored at the name or index now, and
								// s.name and s.index are recorded. The base64 content item that
								// follows then replaces the placeholder at the same spot.
								s.file = true;
						
								byte[]	f = null;
						
								if	( s.array == true )
								{
									int	i = 0;

									if	( nam [0] != '_' )
									{
										throw new Exception ("Library.Packet - Markup error {Array index \""+nam+"\" is invalid}");
									}
									
									try
									{
										i = Convert.ToInt32 (nam.Substring (1));
									}
									catch
									{
										throw new Exception ("Library.Packet - Markup error {Array index \""+nam+"\" is invalid}");
									}
									
									s.index = i;
									SetArray (s.name).Set (i, f);
								}
								else
								{
									s.name = nam;
									SetValue (s.name).data = f;
								}
								break;
								
							default:
								throw new Exception ("Library.Packet - Markup error {Element \""+nam+"\" has an unknown type \""+typ+"\"}");
						
						}
					}
					else if	( item is MyXMLTagEmpty )
					{
						// < NAME TYPE="type" VALUE="value" />

						MyXMLTagEmpty	tag = (MyXMLTagEmpty) item;
						
						if	( s.packet == true || s.file == true )
						{
							throw new Exception ("Library.Packet - Markup error {Unexpected element}");
						}

						string		nam	= tag.name;
						string		typ	= tag.list.Get ("Type", string.Empty, "String").GetString ();
						object		value	= null;

						// The value's type comes from the Type attribute, or else from the Data
						// attribute's own type. Without a Data attribute the stored value stays
						// null, which is how MarkupOut writes null values.
						MyXMLAtt	att = tag.list.Find ("Data");
						
						if	( att != null )
						{
							// Use this data value's type if tag's type is empty
							
							if	( typ.Length == 0 )
							{
								typ = att.type;
							}

							switch ( typ )
							{
								case "String":
									value = att.GetString ();
									break;
								case "Int16":
									value = att.GetInt16 ();
									break;
								case "Int32":
									value = att.GetInt32 ();
									break;
								case "Int64":
									value = att.GetInt64 ();
									break;
								case "Single":
									value = att.GetSingle ();
									break;
								case "Double":
									value = att.GetDouble ();
									break;
								case "Decimal":
									value = att.GetDecimal ();
									break;
								case "Boolean":
									value = att.GetBoolean ();
									break;
								case "DateTime":
									value = att.GetDateTime ();
									break;
								default:
									throw new Exception ("Library.Packet - Markup error {Element \""+nam+"\" has an unknown type \""+typ+"\"}");
							}
						}

						if	( s.array == true )
						{
							int	i = 0;
							
							if	( nam [0] != '_' )
							{
								throw new Exception ("Library.Packet - Markup error {Array index \""+nam+"\" is invalid}");
							}

							try
							{
								i = Convert.ToInt32 (nam.Substring (1));
							}
							catch
							{
								throw new Exception ("Library.Packet - Markup error {Array index \""+nam+"\" is invalid}");
							}
							
							s.index = i;
							SetArray (s.name).Set (i, value);
						}
						else
						{
							s.name = nam;
							SetValue (s.name).data = value;
						}
					}
					else if	( item is MyXMLContent )
					{
						MyXMLContent	tag = (MyXMLContent) item;

						if	( s.file == true )
						{
							// Convert.FromBase64String throws on malformed text, and that
							// exception is not wrapped.
							Byte[]	f = Convert.FromBase64String (tag.text);
							
							if	( s.array == true )
							{
								SetArray (s.name).Set (s.index, f);
							}
							else
							{
								SetValue (s.name).data = f;
							}
						}
						else
						{
							throw new Exception ("Library.Packet - Markup error {Unexpected content}");
						}
					}
					else if	( item is MyXMLTagStop )
					{
						//  </ >

						if	( s.file == true )
						{
							s.file = false;
						}
						else if	( s.packet == true )
						{
							s.packet = false;
						}
						else if	( s.array == true )
						{
							s.array = false;
						}
						else
						{
							s.open = false;
						}
					}
					else
					{
						// Skip this item
					}
				}
				else
				{
					// Not opened - Look for a <Root>
					
					if	( item is MyXMLTagStart )
					{
						MyXMLTagStart	tag = (MyXMLTagStart) item;
						
						string	nam	= tag.name;
						
						// Only the root start tag opens parsing; any other item before it is
						// ignored.
						if	( String.Compare (nam, s.root, true) == 0 )
						{
							s.open = true;
						}
						else
						{
							throw new Exception ("Library.Packet - Markup error {Invalid root \""+nam+"\" (expected \""+s.root+"\")}");
						}
					}
					else
					{
						// Skip this item
					}
				}

			}

			/// <summary>
			/// A Packet is nested inside a &lt;Packet&gt; wrapper and written with the same
			/// has_type. A byte[] is written inline as base64. Any other value goes through Format,
			/// then escaping, into a Data attribute. The Type attribute is added when has_type is
			/// set, or when a String value's text would be classified by AutoType.Test as some
			/// other type; either way the value is read back as the type it was written with.
			/// </summary>
			private		string		MarkupData		(bool has_type, string tab, string name, object data)
			{
				string	answer = string.Empty;
				
				if	( data is Packet )
				{
					answer	=	tab	+	"<"	+	name	+	" Type=\"Packet\">"				+	"\r\n"
								+			"<Packet>"										+	"\r\n"
								+			((Packet) data).MarkupOut (has_type)
								+			"</Packet>"										+	"\r\n"
								+			tab	+	"</"	+	name	+	">"					+	"\r\n";
				}
				else if	( data is byte [] )
				{
					answer	=	tab	+	"<"	+	name	+	" Type=\"File\">"				+
								System.Convert.ToBase64String ((byte[]) data)				+
								"</"	+	name	+	">"									+	"\r\n";
				}
				else
				{
					string	type = string.Empty;
					string	text = string.Empty;

					Format (data, out type, out text);
					
					text = MyXMLEscape.Out (text);

					// Save type if requested or when string content could be mis-interpreted

					if	( has_type == true || type == "String" && AutoType.Test (text) != "String" )							
					{
						answer	=	tab	+	"<"	+	name						+
														" Type=\"" + type	+ "\""	+
														" Data=\"" + text	+ "\""	+
										"/>"										+	"\r\n";
					}
					else
					{
						answer	=	tab	+	"<"	+	name						+
														" Data=\"" + text	+ "\""	+
										"/>"										+	"\r\n";
					}
				}
				
				return	(answer);
			}

			private void Validate (string n)
			{
				// Only ASCII letters, digits and underscore are accepted, and the name must not be
				// empty. A leading digit is allowed. Keeping tabs out is what lets ListValue split
				// on tabs.
				bool	bad = false;
				int		l = n.Length;
				
				if	( l == 0 )
				{
					bad = true;
				}
				else
				{
					for (int i=0; i < l; i++)
					{
						char c = n [i];
						
						if	( c >= '0' && c <= '9' )
						{
						}
						else if	( c >= 'A' && c <= 'Z' )
						{
						}
						else if	( c >= 'a' && c <= 'z' )
						{
						}
						else if	( c == '_' )
						{
						}
						else
						{
							bad = true;
							break;
						}
					}
				}
				
				if	( bad == true )
				{
					throw new Exception ("Library.Packet - Name \""+n+"\" invalid");
				}
			}

			private int FindValue (string n)
			{
				// The Hashtable gives null for a missing key, which becomes -1. Keys are
				// upper-cased, so "Foo" and "FOO" find the same entry.
				object	o = h_value [n.ToUpper ()];
				
				if	( o == null )
				{
					o = -1;
				}

				return ((int) o);
			}

			private int FindArray (string n)
			{
				object	o = h_array [n.ToUpper ()];
				
				if	( o == null )
				{
					o = -1;
				}

				return ((int) o);
			}

			private string TextValue (object data)
			{
				string	answer = string.Empty;
				
				// A null value is written as nothing at all, which TextIn reads back as null; any
				// other value is quoted and escaped.
				if	( data != null )
				{
					string	type = String.Empty;
					string	text = String.Empty;
					
					Format (data, out type, out text);
					
					answer = "\"" + TextEscape (text) + "\"";
				}
				
				return ( answer );
			}
			
			private string TextArray (DataArray d)
			{
				// Three slots holding 1, null and "a" give {"1",,"a"}. A null slot is simply empty
				// between the commas.
				string	answer = string.Empty;
				answer += '{';
				
				int b = d.floor;
				int n = d.Count;
				for (int i=0; i < n; i++)
				{
					int j = b + i;
					
					if	( i > 0 )
					{
						answer += ',';
					}
					answer += TextValue (d.Get (j));
				}
				
				answer += '}';
				return ( answer );
			}

			/// <summary>
			/// Maps each supported runtime type to a type name and its text form. Any other type
			/// throws, which includes Packet and byte[].
			/// </summary>
			private void Format (object data, out string type, out string text)
			{
				if	( data is string )
				{
					type = "String";
					text = data.ToString ();
				}
				else
				if	( data is Int16 )
				{
					type = "Int16";
					text = data.ToString ();
				}
				else
				if	( data is Int32 )
				{
					type = "Int32";
					text = data.ToString ();
				}
				else
				if	( data is Int64 )
				{
					type = "Int64";
					text = data.ToString ();
				}
				else
				if	( data is Single )
				{
					type = "Single";
					text = data.ToString ();
					
					// Whole-number text gets ".0" appended, so 3.0 written as "3" becomes "3.0"
					// and -2 becomes "-2.0". Text such as "1.5" or "1E+20" is left as it is.
					if	( IsWholeText (text) )
					{
						text += ".0"; // IMPORTANT: *FORCE* into Double
					}
				}
				else
				if	( data is Double )
				{
					type = "Double";
					text = data.ToString ();
					
					if	( IsWholeText (text) )
					{
						text += ".0"; // IMPORTANT: *FORCE* into Double
					}
				}
				else
				if	( data is Decimal )
				{
					type = "Decimal";
					text = data.ToString ();
					
					// Decimal checks only for a '.', so 4m, written as "4", becomes "4.0".
					if	( text.IndexOf ('.') == -1 )
					{
						text += ".0"; // IMPORTANT: *FORCE* into Double
					}
				}
				else
				if	( data is Boolean )
				{
					type = "Boolean";
					text = data.ToString ();
				}
				else
				if	( data is DateTime )
				{
					type = "DateTime";
					text = ((DateTime) data).ToString ("G");
				}
				else
				{
					throw new Exception ("Cannot format unknown type \"" + data.GetType ().Name + "\"");
				}
			}
			
			private bool IsWholeText (string t)
			{
				// True when every character is a digit, allowing a minus sign only in the first
				// position. "12" and "-7" pass, while "1.5", "1E+20" and the empty string do not.
				int		l = t.Length;

				if	( l == 0 )
				{
					return (false);
				}

				for (int i=0; i < l; i++)
				{
					char	c = t [i];

					if	( (c < '0' || c > '9') && !(i == 0 && c == '-') )
					{
						return (false);
					}
				}

				return (true);
			}

			private string TextEscape (string t)
			{
				// Backslash and double quote are escaped, and tab, CR and LF become \t, \r and \n.
				// The value therefore stays on one line inside its quotes: a"b becomes a\"b.
				string	answer = string.Empty;
				int		l = t.Length;
					
				for (int i=0; i < l; i++)
				{
					char	o = t [i];
						
					switch ( o )
					{
					case '\"':
						answer += "\\\"";
						break;
					case '\\':
						answer += "\\\\";
						break;
					
					case '\t':
						answer += "\\t";
						break;
					case '\r':
						answer += "\\r";
						break;
					case '\n':
						answer += "\\n";
						break;
						
					default:
						answer += o;
						break;
					}
				}
				
				return (answer);
			}

			/// <summary>
			/// Parse state for one MarkupIn call: the expected root name, a flag for each open
			/// scope, and the current value or array name with the index of the last indexed child.
			/// </summary>
			protected class MarkupState
			{
				public	string	root;
				public	bool	open, array, packet, file;
				public	string	name;
				public	int		index;
				
				public MarkupState (string r)
				{
					root	= r;
					open	= false;
					array	= false;
					packet	= false;
					file	= false;
					name	= string.Empty;
					index	= 0;
				}
			}
		}
	}
}
