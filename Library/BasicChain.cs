/*
 * Walks a parent chain of records from a start record up through each record's ParentTable and
 * ParentGuid until a stop record or the top of the tree is reached. A caller sets the start and
 * stop fields, directly or through MarkupIn in Parameters mode, then calls Trace with a database,
 * then reads the collected links directly or through MarkupOut in Data mode. BasicChainList keeps
 * each step as a tab-joined text row fetched with Database.List. BasicChainRead keeps a filled
 * clone of a template table for each step, so its tables list must be set before Trace or before
 * Data markup is read.
 */
using System;
using System.Collections;
using System.Xml;

namespace Library
{
	/// <summary>
	/// Call MarkupIn to set the search parameters.
	/// Call Trace to populate the result.
	/// Call MarkupOut to get the result.
	/// </summary>
	public abstract class BasicChain
	{
		/// <summary>
		/// An empty string means unset. When all four are empty, Trace stops at once and yields no
		/// links.
		/// </summary>
		public string start_table;
		public string start_guid;
		public string stop_table;
		public string stop_guid;

		public BasicChain()
		{
			start_table = string.Empty;
			start_guid = string.Empty;
			stop_table = string.Empty;
			stop_guid = string.Empty;
		}

		public abstract void MarkupIn(ChainModeMarkup m, string t);

		public abstract string MarkupOut(ChainModeMarkup m);

		public abstract void Trace(Database d);

		/// <summary>
		/// Returns attribute a_name of the first child element named e_name. It returns an empty
		/// string when the element or the attribute is absent, so a missing parameter resets the
		/// field instead of keeping its previous value.
		/// </summary>
		protected string Parameter(XmlElement e_root, string e_name, string a_name)
		{
			string s = string.Empty;
			XmlElement e_p = e_root[e_name];
			if (e_p != null)
			{
				if (e_p.HasAttribute(a_name) == true) s = e_p.GetAttribute(a_name);
			}
			return s;
		}
	}

	/// <summary>
	/// Chain list contains GUIDs (IDs) of the records.
	/// </summary>
	public class BasicChainList: BasicChain
	{
		/// <summary>
		/// Extra columns copied into each link row after the table and guid; set by Parameters
		/// markup.
		/// </summary>
		public string[]	field_name;
		/// <summary>
		/// Holds one string per traced step: the table, a tab, the guid, then the field_name values
		/// in order, each after a tab.
		/// </summary>
		public ArrayList link_list;

		public BasicChainList()
		{
			field_name	= new string[0];
			link_list	= new ArrayList();
		}

		public override void MarkupIn(ChainModeMarkup m, string t)
		{
			// Blank or whitespace-only text leaves every field as it was. Any failure inside,
			// including the parse error, is rethrown with the class name as a prefix.
			if (t.Trim().Length > 0)
			{
				try
				{
					XmlDocument xd = new XmlDocument();
					try
					{
						xd.LoadXml(t);
					}
					catch(Exception ex)
					{
						throw new Exception("Cannot parse document {"+ex.Message+"}");
					}

					XmlElement e_root = xd["Chain"];
					if (e_root == null) throw new Exception("Element \"Chain\" not found");

					switch(m)
					{
						case ChainModeMarkup.Parameters:
										start_table	= Parameter(e_root, "StartTable", "Name");
										start_guid	= Parameter(e_root, "StartGuid", "Data");
										stop_table	= Parameter(e_root, "StopTable", "Name");
										stop_guid	= Parameter(e_root, "StopGuid", "Data");

										// The list is reset first, so a document without List, or
										// with no named Field elements, leaves no fields. Names
										// are gathered into one tab-joined string and then split,
										// which keeps document order; Field elements without Name
										// are skipped.
										field_name	= new string[0];
										XmlElement e_list = e_root["List"];
										if (e_list != null)
										{
											string z = string.Empty;
											XmlNodeList nl = e_list.ChildNodes;
											int nl_n = nl.Count;
											for(int n=0; n<nl_n; n++)
											{
												if (nl[n].NodeType == XmlNodeType.Element)
												{
													if (string.Compare(nl[n].Name, "Field", true) == 0)
													{
														XmlElement e_field = (XmlElement)nl[n];
														if (e_field.HasAttribute("Name") == true)
														{
															if (z.Length > 0) z += '\t';
															z += e_field.GetAttribute("Name");
														}
													}
												}
											}
											if (z.Length > 0) field_name = z.Split('\t');
										}

										break;

						case ChainModeMarkup.Data:
									{
										// Data mode replaces link_list with the Data attribute of
										// each Item child of Chain, in document order, and leaves
										// the start and stop fields untouched.
										link_list.Clear();

										XmlNodeList nl = e_root.ChildNodes;
										int nl_n = nl.Count;
										for(int n=0; n<nl_n; n++)
										{
											if (nl[n].NodeType == XmlNodeType.Element)
											{
												if (string.Compare(nl[n].Name, "Item", true) == 0)
												{
													XmlElement e_item = (XmlElement)nl[n];
													if (e_item.HasAttribute("Data") == true) link_list.Add(e_item.GetAttribute("Data"));
												}
											}
										}

										break;
									}
					}	// switch
				}
				catch(Exception ex)
				{
					throw new Exception("Library.BasicChainList - "+ex.Message);
				}
			}
		}

		/// <summary>
		/// Builds the same shape MarkupIn reads: Parameters writes the four start and stop elements
		/// plus the field list, and Data writes one Item per link. Only field names and link rows
		/// pass through MyXMLEscape.Out.
		/// </summary>
		public override string MarkupOut(ChainModeMarkup m)
		{
			string s = string.Empty;
			s += "<Chain>\r\n";
			switch(m)
			{
				case ChainModeMarkup.Parameters:
										s += "\t<StartTable Name=\""+start_table+"\" />\r\n";
										s += "\t<StartGuid  Data=\""+start_guid+"\" />\r\n";
										s += "\t<StopTable  Name=\""+stop_table+"\" />\r\n";
										s += "\t<StopGuid   Data=\""+stop_guid+"\" />\r\n";
										s += "\t<List>\r\n";
										int nf = field_name.Length;
										for(int f=0; f<nf; f++)
										{
											s += "\t\t<Field Name=\""+MyXMLEscape.Out(field_name[f])+"\" />\r\n";
										}
										s += "\t</List>\r\n";
										break;

				case ChainModeMarkup.Data:
										int nl = link_list.Count;
										for(int l=0; l<nl; l++)
										{
											s += "\t<Item Data=\""+MyXMLEscape.Out((string)link_list[l])+"\" />\r\n";
										}
										break;
			}	// switch
			s += "</Chain>\r\n";
			return s;
		}

		public override void Trace(Database d)
		{
			// The previous result is cleared before walking, so a failed trace leaves only the
			// steps collected before the exception.
			link_list.Clear();
			try
			{
				string t = start_table;
				string g = start_guid;
				int nf = field_name.Length;
				// The request asks for ParentTable, ParentGuid, then field_name, and each returned
				// column sits one index after its request position, behind the leading key value.
				// Example with field_name = {A, B}: the row splits to [guid, parentTable,
				// parentGuid, a, b], so s[1] and s[2] give the next step and s[3] and s[4] the
				// extra values.
				string[] field_list = new string[2+nf];
				field_list[0] = "ParentTable";
				field_list[1] = "ParentGuid";
				for(int f=0; f<nf; f++) field_list[2+f] = field_name[f];

				bool ready = false;
				while(ready == false)
				{
					// Reaching a record with no parent ends the walk quietly only when no stop was
					// requested. With a stop set, running out of parents falls through to the
					// checks below and throws.
					if (t.Length == 0 && g.Length == 0 && stop_table.Length == 0 && stop_guid.Length == 0) break;

					if (t.Length == 0) throw new Exception("Invalid link {No table}");
					if (g.Length == 0) throw new Exception("Invalid link {No guid}");

					// Looks up the current record by MyGuid, doubling single quotes so the guid
					// stays inside the quoted literal. Exactly one match is required.
					ArrayList q = d.List(t, "MyGuid", field_list, "MyGuid = '"+g.Replace("'", "''")+"'", string.Empty);
					switch(q.Count)
					{
						case 0:
									throw new Exception("Missing link {"+t+"="+g+"}");
						case 1:
									string[] s = ((string)q[0]).Split('\t');
									string pt = s[1];
									string pg = s[2];

									// The row for the current step is added before the stop test,
									// so the stop record itself is the last entry.
									string id = string.Empty;
									id += t + "\t" + g;
									for(int f=0; f<nf; f++) id += "\t" + s[3+f];
									link_list.Add(id);

									// With stop_guid set, a guid match ends the walk, and if
									// stop_table is also set the table must match as well or the
									// trace fails. With only stop_table set, the first record of
									// that table ends the walk. All comparisons ignore case.
									if (stop_guid.Length > 0)
									{
										if (string.Compare(stop_guid, g, true) == 0)
										{
											if (stop_table.Length > 0)
											{
												if (string.Compare(stop_table, t, true) == 0) ready = true; else throw new Exception("Link mismatch {Expected table \""+stop_table+"\", found \""+t+"\"}");
											}
											else
											{
												ready = true;
											}
										}
									}
									else
									{
										if (stop_table.Length > 0)
										{
											if (string.Compare(stop_table, t, true) == 0) ready = true;
										}
									}

									// The walk moves to the parent even when ready is set, because
									// the loop test is what ends it.
									t = pt;
									g = pg;
									break;
						default:
									throw new Exception("Multiple links {"+t+"="+g+"}");
					}	// switch
				}	// while
			}
			catch(Exception ex)
			{
				throw new Exception("Library.BasicChainList - "+ex.Message);
			}
		}
	}
	
	/// <summary>
	/// Chain contains links to all entities along the tree backwards to the root.
	/// </summary>
	public class BasicChainRead: BasicChain
	{
		/// <summary>
		/// Templates matched by name, ignoring case, against each step's table; they are cloned and
		/// are never filled themselves.
		/// </summary>
		public ArrayList tables;
		/// <summary>
		/// One filled table clone per traced or loaded step, with the start record first.
		/// </summary>
		public ArrayList links;

		public BasicChainRead()
		{
			tables	= new ArrayList();
			links	= new ArrayList();
		}

		public override void MarkupIn(ChainModeMarkup m, string t)
		{
			if (t.Trim().Length > 0)
			{
				try
				{
					XmlDocument xd = new XmlDocument();
					try
					{
						xd.LoadXml(t);
					}
					catch(Exception ex)
					{
						throw new Exception("Cannot parse document {"+ex.Message+"}");
					}

					XmlElement e_root = xd["Chain"];
					if (e_root == null) throw new Exception("Element \"Chain\" not found");

					switch(m)
					{
						case ChainModeMarkup.Parameters:
										start_table = Parameter(e_root, "StartTable", "Name");
										start_guid	= Parameter(e_root, "StartGuid", "Data");
										stop_table	= Parameter(e_root, "StopTable", "Name");
										stop_guid	= Parameter(e_root, "StopGuid", "Data");
										break;

						// Each Table element under Record must carry Name and match a template in
						// tables, or the whole load fails. Each clone is filled from that
						// element's own XML.
						case ChainModeMarkup.Data:
										links.Clear();

										XmlElement er = e_root["Record"];
										if (er != null)
										{
											XmlNodeList nl = er.ChildNodes;
											int nl_n = nl.Count;
											for(int n=0; n<nl_n; n++)
											{
												if (nl[n].NodeType == XmlNodeType.Element)
												{
													if (string.Compare(nl[n].Name, "Table", true) == 0)
													{
														XmlElement et = (XmlElement)nl[n];
														if (et.HasAttribute("Name") == true)
														{
															string z = et.GetAttribute("Name");
															bool found = false;
															// The loop does not stop at the first match, so each
															// template with that name adds its own clone.
															foreach(TableBasic tb in tables)
															{
																if (string.Compare(z, tb.MyName, true) == 0)
																{
																	TableBasic rt = (TableBasic)tb.Clone(false);
																	rt.MarkupIn(TableModeMarkup.Saved, nl[n].OuterXml);
																	links.Add(rt);
																	found = true;
																}
															}
															if (found == false) throw new Exception("Unknown link \""+z+"\"");
														}
														else
														{
															throw new Exception("Unidentified link");
														}
													}
												}
											}
										}
										break;
					}	// switch
				}
				catch(Exception ex)
				{
					throw new Exception("Library.BasicChainRead - "+ex.Message);
				}
			}
		}

		public override string MarkupOut(ChainModeMarkup m)
		{
			string s = string.Empty;
			s += "<Chain>\r\n";
			switch(m)
			{
				case ChainModeMarkup.Parameters:
										s += "\t<StartTable Name=\""+start_table+"\" />\r\n";
										s += "\t<StartGuid  Data=\""+start_guid+"\" />\r\n";
										s += "\t<StopTable  Name=\""+stop_table+"\" />\r\n";
										s += "\t<StopGuid   Data=\""+stop_guid+"\" />\r\n";
										break;

				case ChainModeMarkup.Data:
										s += "\t<Record>\r\n";
										int nl = links.Count;
										for(int l=0; l<nl; l++)
										{
											// Each link writes its own markup in Saved mode, the
											// same mode MarkupIn reads back.
											s += ((TableBasic)links[l]).MarkupOut(TableModeMarkup.Saved);
										}
										s += "\t</Record>\r\n";
										break;
			}	// switch
			s += "</Chain>\r\n";
			return s;
		}

		public override void Trace(Database d)
		{
			links.Clear();
			try
			{
				string t = start_table;
				string g = start_guid;

				bool ready = false;
				while(ready == false)
				{
					if (t.Length == 0 && g.Length == 0 && stop_table.Length == 0 && stop_guid.Length == 0) break;

					if (t.Length == 0) throw new Exception("Invalid link {No table}");
					TableBasic rt = null;
					// With no break, the last template with a matching name is the one cloned. The
					// table is checked before the guid, so an unknown table is reported even when
					// the guid is empty.
					foreach(TableBasic tb in tables)
					{
						if (string.Compare(t, tb.MyName, true) == 0) rt = (TableBasic)tb.Clone(false);
					}
					if (rt == null) throw new Exception("Invalid link {Unknown table \""+t+"\"}");
					if (g.Length == 0) throw new Exception("Invalid link {No guid}");
					rt.MyGuid = g;

					// d.Read fills the clone for MyGuid, and the next step is taken from the
					// ParentTable and ParentGuid it sets.
					d.Read(rt);
					links.Add(rt);

					// Uses the same stop rules as BasicChainList.Trace, all compared without case.
					if (stop_guid.Length > 0)
					{
						if (string.Compare(stop_guid, g, true) == 0)
						{
							if (stop_table.Length > 0)
							{
								if (string.Compare(stop_table, t, true) == 0) ready = true; else throw new Exception("Link mismatch {Expected table \""+stop_table+"\", found \""+t+"\"}");
							}
							else
							{
								ready = true;
							}
						}
					}
					else
					{
						if (stop_table.Length > 0)
						{
							if (string.Compare(stop_table, t, true) == 0) ready = true;
						}
					}

					t = rt.ParentTable;
					g = rt.ParentGuid;
				}	// while
			}
			catch(Exception ex)
			{
				throw new Exception("Library.BasicChainRead - "+ex.Message);
			}
		}

	}
}
