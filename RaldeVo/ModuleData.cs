/*
 * Wraps a table of typed fields as a module record. DataList rebuilds the table from descriptor
 * objects and always puts a reserved Extension string field first. GetField, SetField and IsValid
 * then reach the other fields by name. The Markup property writes the non-reserved fields under a
 * root element named by Type and parses the same shape back into the table. Names pass through
 * IsInternal, so callers of these members cannot read or write the Extension field by name.
 */
using System;

using System.Collections;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace RaldeVo
{
	using System;

	using System.Windows.Forms;
	using System.Xml;
	
	using Library;
	

	/// <summary>
	/// Every member below dereferences the_table, so a subclass must set it before use; DataList
	/// only fills an existing table.
	/// </summary>
	public abstract class ModuleData 
	{
		//	CLASS ACCESS.

		protected	TableBasic	the_table;

		public string Table 
		{
			get 
			{
				return (the_table.MyName);
			}
		}

		public string ID 
		{
			get 
			{
				return (the_table.MyGuid);
			}
		}

		public long CRC 
		{
			get 
			{
				return (the_table.MyCRC);
			}
		}

		public BasicLogBook	Log 
		{
			get 
			{
				// A fresh logbook is built from the table logbook's markup output on every read.
				BasicLogBook	result	= new BasicLogBook(the_table.TheLogbook.MarkupOut());

				return (result);
			}
		}

		public string Extension 
		{
			get
			{
				return (the_table["Extension"].GetString());
			}
		}

		public string Type 
		{
			get 
			{
				return (Module.TypeJoin(Table, Extension));
			}
		}
		
		public string Markup 
		{
			get 
			{
				string	result = "";

				// Each field gets one tab-indented line. A null field becomes an empty element,
				// and a text field puts its UTF-8 bytes as Base64 between tags. Any other field
				// carries its escaped string value in a Data attribute. No line break follows the
				// opening root tag.
				result += @"<" + Type + ">";

				int	n	= the_table.FieldCount;

				for (int i=0; i<n; i++) 
				{
					Field	f	= the_table[i];

					if (IsInternal(f.MyName) == false)
					{
						if (f.MyData == null) 
						{
							result += @"	<" + f.MyName + @"/>" + "\r\n";
						}
						else if (f is FieldText) 
						{
							result += @"	<" + f.MyName + @">" + "\r\n";
							// Base64 keeps line breaks and markup characters in free text intact;
							// the setter reverses it with the same UTF-8 encoding.
							result += Convert.ToBase64String(new System.Text.UTF8Encoding().GetBytes(f.MyData.ToString()));
							result += @"" + "\r\n";
							result += @"	</" + f.MyName + @">" + "\r\n";
						}
						else 
						{
							result += @"	<" + f.MyName + @" Data=""" + MyXMLEscape.Out(f.MyData.ToString()) + @"""" + @"/>" + "\r\n";
						}
					}
				}

				result += @"</" + Type + @">";

				return (result);
			}

			set 
			{
				try 
				{
					XmlDocument		d	= new XmlDocument();

					// A null resolver keeps LoadXml from fetching external resources the markup
					// refers to.
					d.XmlResolver = null;
			
					d.LoadXml(value);

					// The indexer returns the first child element with exactly this name, so a
					// root that does not match Type leads to the throw below.
					XmlElement	n	= d[Type];

					if (n != null)
					{
						int	c	= the_table.FieldCount;

						for (int i=0; i<c; i++) 
						{
							Field		f	= the_table[i];

							if (IsInternal(f.MyName) == false)
							{
								XmlElement	m	= n[f.MyName];
		
								// Some fields keep their current values: fields with no matching
								// element, text fields whose first text node is empty or missing,
								// and other fields without a Data attribute.
								if (m != null)
								{
									if (f is FieldText) 
									{
										string	text	= string.Empty;
			
										foreach (XmlNode node in m.ChildNodes) 
										{
											if (node.NodeType == XmlNodeType.Text) 
											{
												// Only the first text child is decoded; later text
												// nodes are ignored.
												text	= node.Value;
												break;
											}
										}
			
										if (text.Length > 0) 
										{
											f.MyData = new System.Text.UTF8Encoding().GetString(Convert.FromBase64String(text));
										}
									}
									else if (m.HasAttribute("Data") == true) 
									{
										f.MyData = m.GetAttribute("Data");
									}
								}
							}
						}
					}
					else 
					{
						throw (new Exception("Root \"" + Type + "\" not found"));
					}
				}
				catch (Exception e) 
				{
					// Every failure reaches the caller as one exception with the inner message in
					// braces. This includes a missing root, bad XML or Base64, or anything thrown
					// while assigning a field.
					throw (new Exception("ModuleData.Markup - Cannot parse markup {" + e.Message + "}"));
				}
			}
		}
		
		public object GetField(string name) 
		{
			return (GetField(name, null));
		}

		public object GetField(string name, object def) 
		{
			object result = null;

			try 
			{
				if (IsInternal(name) == true)
				{
					throw (new Exception("Name \"" + name + "\" is reserved."));
				}
				
				Field field = the_table[name];
				
				result = field.MyData;

				// A stored null falls back to def, and a null def falls back to the field's Known
				// value, so GetField(name) returns Known for an empty field.
				if (result == null) 
				{
					if (def == null) 
					{
						def = field.Known;
					}

					result = def;
				}
			}
			catch (Exception e) 
			{
				// A reserved name and an unknown name both come out wrapped in this same message.
				throw (new Exception("ModuleData.GetField - Name \"" + name + "\" not found in table \"" + the_table.MyName + "\" {" + e.Message + "}"));
			}
            
			return (result);
		}

		public void SetField(string name, object data) 
		{
			try 
			{
				if (IsInternal(name) == true)
				{
					throw (new Exception("Name \"" + name + "\" is reserved."));
				}

				Field field = the_table[name];

				field.MyData = data;
			}
			catch (Exception e) 
			{
				throw (new Exception("ModuleData.SetField - Name \"" + name + "\" not found in table \"" + the_table.MyName + "\" {" + e.Message + "}"));
			}
		}
		
		public bool IsValid(string name) 
		{
			bool	result;

			if (IsInternal(name) == true)
			{
				result = (false);
			}
			else 
			{
				// The reserved name yields false above even though the table does hold that field.
				result = the_table.FieldTest(name);
			}

			return (result);
		}
		
		protected bool IsInternal(string name) 
		{
			bool	result = false;

			// The comparison ignores case, so "extension" is reserved as well.
			if (string.Compare(name, "Extension", true) == 0)
			{
				result = true;
			}

			return (result);
		}

		protected void DataList(ArrayList data_list) 
		{
			// Clearing first makes each call replace the whole field set, with Extension always
			// re-added at index 0 with length 16.
			the_table.FieldClear();

			the_table.FieldAdd(
							new	FieldString(
									"Extension", 16
									));

			for (int i=0; i<data_list.Count; i++) 
			{
				Field	f = null;
				object	o = data_list[i];

				if (o is DataText) 
				{
					DataText	t = (DataText)o;

					f = new FieldText(t.Name);
				}
				else if (o is DataString) 
				{
					DataString	s = (DataString)o;

					f = new FieldString(s.Name, s.Length);
				}
				else if (o is DataInteger) 
				{
					DataInteger	a = (DataInteger)o;

					f = new FieldInteger(a.Name, a.Minimum, a.Maximum);
				}
				else if (o is DataDecimal) 
				{
					DataDecimal	m = (DataDecimal)o;

					f = new FieldDecimal(m.Name, m.Precision, m.Scale, m.Minimum, m.Maximum);
				}
				else if (o is DataDateTime) 
				{
					DataDateTime	t = (DataDateTime)o;

					f = new FieldDateTime(t.Name);
				}
				else if (o is DataBoolean) 
				{
					DataBoolean	s = (DataBoolean)o;

					f = new FieldBoolean(s.Name);
				}
				else 
				{
					// A throw here or below leaves the table holding Extension plus the fields
					// added before the bad entry.
					throw (new Exception("Unknown data object {Index " + i.ToString() + "}"));
				}


				if (IsInternal(f.MyName) == true)
				{
					throw (new Exception("Name \"" + f.MyName + "\" is reserved."));
				}
				
				// Testing before FieldAdd makes a second descriptor with an existing name throw
				// instead of being added.
				if (the_table.FieldTest(f.MyName) == true)
				{
					throw (new Exception("Name \"" + f.MyName + "\" collision."));
				}
				
				the_table.FieldAdd(f);
			}
		}
	}
}
