/*
 * Wraps a remote "Database" service for a Windows Forms client. Each public method builds an XML
 * request with a Data root that holds Gate, Service and Command elements and a Parameter section,
 * and it hashes that request with the key. It then sends the request through a manager taken from
 * proxy_setup and reads the XML reply. The settings in the public fields are read fresh on every
 * call. The single-record methods wrap their argument in a one-element BatchBasic list, call the
 * matching Batch method, and turn any per-item error text that method stored into an exception.
 * Every caught failure is rethrown as an Exception whose message is prefixed with the class and
 * method name.
 */
using System;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// Keeps no state between calls apart from its public fields. Each public method does one
	/// complete request and reply exchange and asks proxy_setup for a manager each time.
	/// </summary>
	public class DatabaseService
	{
		/// <summary>
		/// Source of the manager that every request goes through. Each method calls GetManager and
		/// then sets Parent, Url and Timeout before Service, so values from an earlier call are
		/// overwritten before each send.
		/// </summary>
		public ProxySetup proxy_setup;

		/* de facto private data. Needs to be public so deriver classes can use it */

		public string the_url;
		/// <summary>
		/// Copied into the manager's Timeout on every call. The two shorter constructors leave it
		/// at 0.
		/// </summary>
		public int the_timeout;
		/// <summary>
		/// Written as the Data attribute of the Gate element that heads every request.
		/// </summary>
		public string the_gate;
		/// <summary>
		/// Appended to the collapsed request text only while computing the hash. It never appears
		/// in the request text that is passed to Service.
		/// </summary>
		public string the_key;
		/// <summary>
		/// Sent as the Name of the Database element in every request's Parameter section.
		/// </summary>
		public string name_database;
		
		/// <summary>
		/// Creates its own ProxySetup and starts every setting empty or 0. The fields must be
		/// assigned before the first request, because each call reads them directly.
		/// </summary>
		public DatabaseService ()
		{
			proxy_setup = new ProxySetup ();
			the_url = string.Empty;
			the_timeout = 0;
			the_gate = string.Empty;
			the_key = string.Empty;
			name_database = string.Empty;
		}

		/// <summary>
		/// Uses the caller's ProxySetup, so managers come from that setup. The remaining settings
		/// start empty or 0 and are filled through the public fields.
		/// </summary>
		public DatabaseService (ProxySetup proxy_setup)
		{
			this.proxy_setup = proxy_setup;
			the_url = string.Empty;
			the_timeout = 0;
			the_gate = string.Empty;
			the_key = string.Empty;
			name_database = string.Empty;
		}

		/// <summary>
		/// Stores each setting exactly as given, with no checks. A null string is treated as empty
		/// text by C# string concatenation when requests are built.
		/// </summary>
		public DatabaseService (ProxySetup proxy_setup, string the_url, int the_timeout, string the_gate, string the_key, string name_database)
		{
			this.proxy_setup = proxy_setup;
			this.the_url = the_url;
			this.the_timeout = the_timeout;
			this.the_gate = the_gate;
			this.the_key = the_key;
			this.name_database = name_database;
		}

		/* credential function */

		public void Credential (Form form_parent, string my_guid)
		{
			// Sends the given GUID as the Name of a Credential element for the configured database
			// and then only checks the reply for a top-level Error. Nothing is read back, so
			// success means the call returns without throwing.
			try
			{
				// Every request names the Database service. The command string selects the
				// operation and is the only part of the header that differs between methods.
				string my_service = "Database";
				string my_command = "Credential";

				string my_data;
				string my_hash;
				XmlDocument xml_out;
				ManagerObj proxy_manager;

				/* build the output package and hash */

				my_data = 
					"<Data>\r\n" +
					"	<Gate Data=\"" + the_gate + "\" />\r\n" +
					"	<Service Data=\"" + my_service + "\" />\r\n" +
					"	<Command Data=\"" + my_command + "\" />\r\n" +
					"	<Parameter>\r\n" +
					"		<Database Name=\"" + name_database + "\" />\r\n" +
					"		<Credential Name=\"" + my_guid + "\" />\r\n" +
					"	</Parameter>\r\n" +
					"</Data>\r\n";

				// Collapse runs before hashing so the hash covers exactly the string that is later
				// passed to Service. Editing my_data after this point would make the sent text and
				// its hash disagree.
				my_data = MyXMLText.Collapse (my_data);

				// The hash is MD5 over the UTF-8 bytes of the collapsed text followed by the_key,
				// encoded in Base64. The 16 digest bytes always become a 24-character string that
				// ends in two '=' padding characters.
				my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
					(new UTF8Encoding().GetBytes ((my_data + the_key))));

				xml_out = new XmlDocument ();

				// Parent, Url and Timeout are set just before Service, so the request uses the
				// field values as they stand at this moment.
				proxy_manager = proxy_setup.GetManager ();

				proxy_manager.Parent = form_parent;

				proxy_manager.Url = the_url;

				proxy_manager.Timeout = the_timeout;

				// Service receives the request text and its hash and returns the reply as a
				// string. LoadXml throws on text that is not well-formed XML, and the catch below
				// rewraps that exception.
				xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

				// A top-level Error element under Data means the whole request failed, and its
				// Data attribute becomes the exception message. If the reply has no Data root,
				// xml_out["Data"] is null, and the access raises a NullReferenceException that is
				// also rewrapped.
				if (xml_out["Data"]["Error"] != null)
				{
					throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
				}
			}
			catch (Exception caught)
			{
				// The new Exception keeps only the caught message, with the method prefix in
				// front. The original exception type and stack trace are not attached as an inner
				// exception.
				throw new Exception ("DatabaseService.Credential - " + caught.Message);
			}
		}

		/* database schema */

		public ArrayList GetSchema (Form form_parent)
		{
			// Returns one TableBasic for each Table element under the reply's Schema element, in
			// reply order. The list is created before the try, so when the reply has no Schema the
			// caller gets an empty list rather than null.
			ArrayList my_list = new ArrayList ();

			try
			{
				// Only the database name goes in the Parameter section; the reply decides which
				// tables are returned.
				string my_service = "Database";
				string my_command = "GetSchema";

				string my_data;
				string my_hash;
				XmlDocument xml_out;
				ManagerObj proxy_manager;
				XmlElement xml_record;
				XmlNodeList xml_list;
				int index_max;
				int index;
				TableBasic my_table;

				/* build the output package and hash */

				my_data = 
					"<Data>\r\n" +
					"	<Gate Data=\"" + the_gate + "\" />\r\n" +
					"	<Service Data=\"" + my_service + "\" />\r\n" +
					"	<Command Data=\"" + my_command + "\" />\r\n" +
					"	<Parameter>\r\n" +
					"		<Database Name=\"" + name_database + "\" />\r\n" +
					"	</Parameter>\r\n" +
					"</Data>\r\n";
			
				my_data = MyXMLText.Collapse (my_data);

				my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
					(new UTF8Encoding().GetBytes ((my_data + the_key))));

				xml_out = new XmlDocument ();

				proxy_manager = proxy_setup.GetManager ();

				proxy_manager.Parent = form_parent;
				
				proxy_manager.Url = the_url;

				proxy_manager.Timeout = the_timeout;

				xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

				if (xml_out["Data"]["Error"] != null)
				{
					throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
				}

				// A missing Schema element is not treated as an error; the method then returns the
				// empty list.
				xml_record = xml_out["Data"]["Schema"];

				if (xml_record != null)
				{
					xml_list = xml_record.ChildNodes;

					index_max = xml_list.Count;

					for (index = 0; index < index_max; index ++)
					{
						// The NodeType test skips text, whitespace and comment nodes. Element
						// names are compared with Table.MarkupRoot ignoring case, so any other
						// element kind is ignored.
						if (xml_list[index].NodeType == XmlNodeType.Element && 
							string.Compare (xml_list[index].Name, Table.MarkupRoot, true) == 0)
						{
							my_table = new TableBasic ();

							// Each element reaches a fresh TableBasic as its OuterXml string in
							// Compact mode, the same mode BatchRevise uses when it sends tables.
							my_table.MarkupIn (TableModeMarkup.Compact, xml_list[index].OuterXml);

							my_list.Add (my_table);
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.GetSchema - " + caught.Message);
			}

			return my_list;
		}

		/* table */

		public void TableRevise (Form form_parent, TableBasic my_table)
		{
			// Runs BatchRevise on a one-element list and turns the per-table error text into an
			// exception. Exceptions from BatchRevise pass through uncaught. A server-level error
			// "X" therefore reaches the caller as "DatabaseService.BatchRevise - X", while a
			// per-table error "Y" becomes "DatabaseService.TableRevise - Y".
			BatchBasic my_batch;
			ArrayList my_list;

			my_batch = new BatchBasic (my_table);
				
			my_list = new ArrayList ();

			my_list.Add (my_batch);

			BatchRevise (form_parent, my_list);

			// BatchRevise never throws for a per-item error; it only stores the text in my_error.
			// This check is what makes a table-level failure visible to the caller.
			if (my_batch.my_error.Length > 0)
			{
				throw new Exception ("DatabaseService.TableRevise - " + my_batch.my_error);
			}
		}
		
		/* batch */

		public void BatchRevise (Form form_parent, ArrayList my_list)
		{
			// Sends the Compact markup of every batch's table inside one Schema element under the
			// TableRevise command. It then loads the reply tables back into the matching batches.
			// Replies are matched by table name through BatchByName, whereas the record batch
			// methods match by GUID.
			try
			{
				int index;
				int total;

				// With zero items no request is built or sent, and the method simply returns.
				total = my_list.Count;

				if (total > 0)
				{
					int x;
					string batch = string.Empty;

					for (x = 0; x < total; x ++)
					{
						// The whole list is validated before any request is built. For example, a
						// null at position 2 throws "Item 2 is missing", and nothing is sent.
						if (my_list[x] == null)
						{
							throw new Exception ("Item " + x.ToString () + " is missing");
						}

						if (my_list[x] is BatchBasic)
						{
							// Tables are concatenated in list order. The reply order need not
							// match, because each reply is looked up by name.
							batch += ((BatchBasic) my_list[x]).my_table.MarkupOut (TableModeMarkup.Compact);
						}
						else
						{
							throw new Exception ("Item " + x.ToString () + " is not a \"BatchBasic\"");
						}
					}

					string my_service = "Database";
					string my_command = "TableRevise";

					string my_data;
					string my_hash;
					XmlDocument xml_out;
					ManagerObj proxy_manager;
					XmlElement xml_record;
					XmlNodeList xml_list;

					/* build the output package and hash */

					my_data = 
						"<Data>\r\n" +
						"	<Gate Data=\"" + the_gate + "\" />\r\n" +
						"	<Service Data=\"" + my_service + "\" />\r\n" +
						"	<Command Data=\"" + my_command + "\" />\r\n" +
						"	<Parameter>\r\n" +
						"		<Database Name=\"" + name_database + "\" />\r\n" +
						"		<Schema>\r\n" + 
						batch +
						"		</Schema>\r\n" +
						"	</Parameter>\r\n" +
						"</Data>\r\n";

					my_data = MyXMLText.Collapse (my_data);

					my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
						(new UTF8Encoding().GetBytes ((my_data + the_key))));

					xml_out = new XmlDocument ();

					proxy_manager = proxy_setup.GetManager ();

					proxy_manager.Parent = form_parent;
				
					proxy_manager.Url = the_url;

					proxy_manager.Timeout = the_timeout;

					xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

					if (xml_out["Data"]["Error"] != null)
					{
						throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
					}

					// Results come back under a Record element, even though the request carried
					// its tables under Schema.
					xml_record = xml_out["Data"]["Record"];

					if (xml_record != null)
					{
						xml_list = xml_record.ChildNodes;

						total = xml_list.Count;

						for (x = 0; x < total; x ++)
						{
							if (xml_list[x].NodeType == XmlNodeType.Element)
							{
								// A reply Table element is matched by its Name attribute to the
								// first batch with that name, ignoring case. A reply for a name
								// that no batch has is dropped.
								if (string.Compare (xml_list[x].Name, Table.MarkupRoot, true) == 0)
								{
									index = BatchByName (my_list, ((XmlElement) xml_list[x]).GetAttribute ("Name"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).my_table.MarkupIn (TableModeMarkup.Compact, 
											xml_list[x].OuterXml);
									}
								}
								else if (string.Compare (xml_list[x].Name, "Error", true) == 0)
								{
									// A per-table error names its table through a nested Table
									// element. If that child is absent, the indexer yields null,
									// and the resulting exception ends the whole loop through the
									// outer catch.
									index = BatchByName (my_list, xml_list[x]["Table"].GetAttribute ("Name"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).my_error = xml_list[x]["Text"].GetAttribute ("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.BatchRevise - " + caught.Message);
			}
		}

		/// <summary>
		/// Insert with no limits: forwards an empty limit list to the full overload.
		/// </summary>
		public void RecordInsert (Form form_parent, TableBasic my_table, ContextBasic context)
		{
			RecordInsert (form_parent, my_table, context, new ArrayList ());
		}

		/// <summary>
		/// Builds one BatchBasic from the table, attaches the caller's limits, and lets BatchInsert
		/// do the request; a per-record error is raised here as an exception. The foreach casts
		/// each element to TableLimit. A wrong element type therefore throws InvalidCastException
		/// before any request, without a method prefix, because this code is outside any try.
		/// </summary>
		public void RecordInsert (Form form_parent, TableBasic my_table, ContextBasic context, ArrayList limit_list)
		{
			BatchBasic my_batch;
			ArrayList my_list;

			my_batch = new BatchBasic (my_table);

			foreach (TableLimit my_limit in limit_list)
			{
				// Each limit is added as the result of its Clone, not as the caller's object.
				my_batch.limit_list.Add (my_limit.Clone ());
			}

			my_list = new ArrayList ();

			my_list.Add (my_batch);

			BatchInsert (form_parent, my_list, context);

			if (my_batch.my_error.Length > 0)
			{
				throw new Exception ("DatabaseService.RecordInsert - " + my_batch.my_error);
			}
		}

		/// <summary>
		/// Sends the MarkupOut text of every batch inside a Record element, plus a Log section
		/// built from context, under the RecordInsert command. Reply Table elements are routed back
		/// by their MyGuid child and Error elements by their Key child, both through BatchByGuid.
		/// The matching batch's own MarkupIn then takes in the reply.
		/// </summary>
		public void BatchInsert (Form form_parent, ArrayList my_list, ContextBasic context)
		{
			try
			{
				int index;
				int total;

				// An empty list means no request and no change to anything, so context is not even
				// read.
				total = my_list.Count;

				if (total > 0)
				{
					int x;
					string batch = string.Empty;

					for (x = 0; x < total; x ++)
					{
						if (my_list[x] == null)
						{
							throw new Exception ("Item " + x.ToString () + " is missing");
						}

						if (my_list[x] is BatchBasic)
						{
							// Here the batch's own MarkupOut is used, not its table's Compact
							// markup as in BatchRevise.
							batch += ((BatchBasic) my_list[x]).MarkupOut ();
						}
						else
						{
							throw new Exception ("Item " + x.ToString () + " is not a \"BatchBasic\"");
						}
					}

					string my_service = "Database";
					// The Log section that follows carries context.the_security through ToString,
					// and the signature and reason after MyXMLEscape.Out, so those two may hold
					// characters that are special inside attribute values.
					string my_command = "RecordInsert";

					string my_data;
					string my_hash;
					XmlDocument xml_out;
					ManagerObj proxy_manager;
					XmlElement xml_record;
					XmlNodeList xml_list;

					/* build the output package and hash */

					my_data = 
						"<Data>\r\n" +
						"	<Gate Data=\"" + the_gate + "\" />\r\n" +
						"	<Service Data=\"" + my_service + "\" />\r\n" +
						"	<Command Data=\"" + my_command + "\" />\r\n" +
						"	<Parameter>\r\n" +
						"		<Database Name=\"" + name_database + "\" />\r\n" +
						"		<Log>\r\n" +
						"			<Security Data=\"" + context.the_security.ToString () + "\" />\r\n" +
						"			<Signature Data=\"" + MyXMLEscape.Out (context.the_signature) + "\" />\r\n" +
						"			<Reason Data=\"" + MyXMLEscape.Out (context.the_reason) + "\" />\r\n" +
						"		</Log>\r\n" +
						"		<Record>\r\n" + 
						batch +
						"		</Record>\r\n" +
						"	</Parameter>\r\n" +
						"</Data>\r\n";

					my_data = MyXMLText.Collapse (my_data);

					my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
						(new UTF8Encoding().GetBytes ((my_data + the_key))));

					xml_out = new XmlDocument ();

					proxy_manager = proxy_setup.GetManager ();

					proxy_manager.Parent = form_parent;

					proxy_manager.Url = the_url;

					proxy_manager.Timeout = the_timeout;

					xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

					if (xml_out["Data"]["Error"] != null)
					{
						throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
					}

					xml_record = xml_out["Data"]["Record"];

					if (xml_record != null)
					{
						xml_list = xml_record.ChildNodes;

						total = xml_list.Count;

						for (x = 0; x < total; x ++)
						{
							if (xml_list[x].NodeType == XmlNodeType.Element)
							{
								if (string.Compare (xml_list[x].Name, Table.MarkupRoot, true) == 0)
								{
									// A reply record is matched by the Data attribute of its
									// MyGuid child against each batch's MyGuid, ignoring case. A
									// GUID that matches no batch is ignored, and if the list holds
									// duplicate GUIDs only the first such batch is updated.
									index = BatchByGuid (my_list, xml_list[x]["MyGuid"].GetAttribute ("Data"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).MarkupIn (xml_list[x].OuterXml);
									}
								}
								else if (string.Compare (xml_list[x].Name, "Error", true) == 0)
								{
									// Error elements identify their record through a Key child,
									// not MyGuid. The message is read from the Data attribute of a
									// Text child.
									index = BatchByGuid (my_list, xml_list[x]["Key"].GetAttribute ("Data"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).my_error = xml_list[x]["Text"].GetAttribute ("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.BatchInsert - " + caught.Message);
			}
		}

		/// <summary>
		/// Delete with no limits. crc_replace is passed through to the BatchBasic constructor
		/// unchanged.
		/// </summary>
		public CrashBasic RecordDelete (Form form_parent, TableBasic my_table, ContextBasic context, long crc_replace)
		{
			return RecordDelete (form_parent, my_table, context, crc_replace, new ArrayList ());
		}

		/// <summary>
		/// Wraps BatchDelete for one record and returns the batch's my_crash afterwards. That value
		/// is replaced only when the reply holds a crash element keyed to this record; otherwise it
		/// is whatever BatchBasic set at construction.
		/// </summary>
		public CrashBasic RecordDelete (Form form_parent, TableBasic my_table, ContextBasic context, long crc_replace, ArrayList limit_list)
		{
			BatchBasic my_batch;
			ArrayList my_list;

			my_batch = new BatchBasic (my_table, crc_replace);

			foreach (TableLimit my_limit in limit_list)
			{
				my_batch.limit_list.Add (my_limit.Clone ());
			}

			my_list = new ArrayList ();

			my_list.Add (my_batch);

			BatchDelete (form_parent, my_list, context);

			// The error is checked before my_crash is returned, so a record that has both an error
			// and a crash throws, and the crash never reaches the caller.
			if (my_batch.my_error.Length > 0)
			{
				throw new Exception ("DatabaseService.RecordDelete - " + my_batch.my_error);
			}

			return my_batch.my_crash;
		}

		/// <summary>
		/// Builds the same request as BatchInsert under the RecordDelete command. The reply may
		/// also hold elements named Crash.MarkupRoot; each is parsed into a new CrashBasic and
		/// stored on the batch whose GUID matches its Key child.
		/// </summary>
		public void BatchDelete (Form form_parent, ArrayList my_list, ContextBasic context)
		{
			try
			{
				int index;
				int total;

				total = my_list.Count;

				if (total > 0)
				{
					int x;
					string batch = string.Empty;

					for (x = 0; x < total; x ++)
					{
						if (my_list[x] == null)
						{
							throw new Exception ("Item " + x.ToString () + " is missing");
						}

						if (my_list[x] is BatchBasic)
						{
							// The per-batch markup is the same as for inserts; only the command
							// string tells the service to delete.
							batch += ((BatchBasic) my_list[x]).MarkupOut ();
						}
						else
						{
							throw new Exception ("Item " + x.ToString () + " is not a \"BatchBasic\"");
						}
					}

					string my_service = "Database";
					string my_command = "RecordDelete";

					string my_data;
					string my_hash;
					XmlDocument xml_out;
					ManagerObj proxy_manager;
					XmlElement xml_record;
					XmlNodeList xml_list;
					CrashBasic my_crash;

					/* build the output package and hash */

					my_data = 
						"<Data>\r\n" +
						"	<Gate Data=\"" + the_gate + "\" />\r\n" +
						"	<Service Data=\"" + my_service + "\" />\r\n" +
						"	<Command Data=\"" + my_command + "\" />\r\n" +
						"	<Parameter>\r\n" +
						"		<Database Name=\"" + name_database + "\" />\r\n" +
						"		<Log>\r\n" +
						"			<Security Data=\"" + context.the_security.ToString () + "\" />\r\n" +
						"			<Signature Data=\"" + MyXMLEscape.Out (context.the_signature) + "\" />\r\n" +
						"			<Reason Data=\"" + MyXMLEscape.Out (context.the_reason) + "\" />\r\n" +
						"		</Log>\r\n" +
						"		<Record>\r\n" + 
						batch +
						"		</Record>\r\n" +
						"	</Parameter>\r\n" +
						"</Data>\r\n";

					my_data = MyXMLText.Collapse (my_data);

					my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
						(new UTF8Encoding().GetBytes ((my_data + the_key))));

					xml_out = new XmlDocument ();

					proxy_manager = proxy_setup.GetManager ();

					proxy_manager.Parent = form_parent;

					proxy_manager.Url = the_url;

					proxy_manager.Timeout = the_timeout;

					xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

					if (xml_out["Data"]["Error"] != null)
					{
						throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
					}

					xml_record = xml_out["Data"]["Record"];

					if (xml_record != null)
					{
						xml_list = xml_record.ChildNodes;

						total = xml_list.Count;

						for (x = 0; x < total; x ++)
						{
							if (xml_list[x].NodeType == XmlNodeType.Element)
							{
								// Names are tested in the order Table, Crash, Error. An element
								// that matches none of the three is skipped silently.
								if (string.Compare (xml_list[x].Name, Table.MarkupRoot, true) == 0)
								{
									index = BatchByGuid (my_list, xml_list[x]["MyGuid"].GetAttribute ("Data"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).MarkupIn (xml_list[x].OuterXml);
									}
								}
								else if (string.Compare (xml_list[x].Name, Crash.MarkupRoot, true) == 0)
								{
									index = BatchByGuid (my_list, xml_list[x]["Key"].GetAttribute ("Data"));

									if (index != -1)
									{
										// A new CrashBasic is made for each crash element, so a
										// second crash element for the same GUID replaces the
										// first on that batch.
										my_crash = new CrashBasic ();

										my_crash.MarkupIn (xml_list[x].OuterXml);

										((BatchBasic) my_list[index]).my_crash = my_crash;
									}
								}
								else if (string.Compare (xml_list[x].Name, "Error", true) == 0)
								{
									index = BatchByGuid (my_list, xml_list[x]["Key"].GetAttribute ("Data"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).my_error = xml_list[x]["Text"].GetAttribute ("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.BatchDelete - " + caught.Message);
			}
		}

		/// <summary>
		/// Undelete with no limits; the other arguments are forwarded unchanged.
		/// </summary>
		public CrashBasic RecordUndelete (Form form_parent, TableBasic my_table, ContextBasic context, long crc_replace)
		{
			return RecordUndelete (form_parent, my_table, context, crc_replace, new ArrayList ());
		}

		/// <summary>
		/// Same wrapping as RecordDelete around BatchUndelete. It throws on the per-record error
		/// and otherwise returns the batch's my_crash.
		/// </summary>
		public CrashBasic RecordUndelete (Form form_parent, TableBasic my_table, ContextBasic context, long crc_replace, ArrayList limit_list)
		{
			BatchBasic my_batch;
			ArrayList my_list;

			my_batch = new BatchBasic (my_table, crc_replace);

			foreach (TableLimit my_limit in limit_list)
			{
				my_batch.limit_list.Add (my_limit.Clone ());
			}

			my_list = new ArrayList ();

			my_list.Add (my_batch);

			BatchUndelete (form_parent, my_list, context);

			if (my_batch.my_error.Length > 0)
			{
				throw new Exception ("DatabaseService.RecordUndelete - " + my_batch.my_error);
			}

			return my_batch.my_crash;
		}

		/// <summary>
		/// Matches BatchDelete except for the RecordUndelete command. Table, Crash and Error reply
		/// elements are routed the same way, by GUID through BatchByGuid.
		/// </summary>
		public void BatchUndelete (Form form_parent, ArrayList my_list, ContextBasic context)
		{
			try
			{
				int index;
				int total;

				total = my_list.Count;

				if (total > 0)
				{
					int x;
					string batch = string.Empty;

					for (x = 0; x < total; x ++)
					{
						if (my_list[x] == null)
						{
							throw new Exception ("Item " + x.ToString () + " is missing");
						}

						if (my_list[x] is BatchBasic)
						{
							batch += ((BatchBasic) my_list[x]).MarkupOut ();
						}
						else
						{
							throw new Exception ("Item " + x.ToString () + " is not a \"BatchBasic\"");
						}
					}

					string my_service = "Database";
					string my_command = "RecordUndelete";

					string my_data;
					string my_hash;
					XmlDocument xml_out;
					ManagerObj proxy_manager;
					XmlElement xml_record;
					XmlNodeList xml_list;
					CrashBasic my_crash;

					/* build the output package and hash */

					my_data = 
						"<Data>\r\n" +
						"	<Gate Data=\"" + the_gate + "\" />\r\n" +
						"	<Service Data=\"" + my_service + "\" />\r\n" +
						"	<Command Data=\"" + my_command + "\" />\r\n" +
						"	<Parameter>\r\n" +
						"		<Database Name=\"" + name_database + "\" />\r\n" +
						"		<Log>\r\n" +
						"			<Security Data=\"" + context.the_security.ToString () + "\" />\r\n" +
						"			<Signature Data=\"" + MyXMLEscape.Out (context.the_signature) + "\" />\r\n" +
						"			<Reason Data=\"" + MyXMLEscape.Out (context.the_reason) + "\" />\r\n" +
						"		</Log>\r\n" +
						"		<Record>\r\n" + 
						batch +
						"		</Record>\r\n" +
						"	</Parameter>\r\n" +
						"</Data>\r\n";

					my_data = MyXMLText.Collapse (my_data);

					my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
						(new UTF8Encoding().GetBytes ((my_data + the_key))));

					xml_out = new XmlDocument ();

					proxy_manager = proxy_setup.GetManager ();

					proxy_manager.Parent = form_parent;

					proxy_manager.Url = the_url;

					proxy_manager.Timeout = the_timeout;

					xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

					if (xml_out["Data"]["Error"] != null)
					{
						throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
					}

					xml_record = xml_out["Data"]["Record"];

					if (xml_record != null)
					{
						xml_list = xml_record.ChildNodes;

						total = xml_list.Count;

						for (x = 0; x < total; x ++)
						{
							if (xml_list[x].NodeType == XmlNodeType.Element)
							{
								if (string.Compare (xml_list[x].Name, Table.MarkupRoot, true) == 0)
								{
									index = BatchByGuid (my_list, xml_list[x]["MyGuid"].GetAttribute ("Data"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).MarkupIn (xml_list[x].OuterXml);
									}
								}
								else if (string.Compare (xml_list[x].Name, Crash.MarkupRoot, true) == 0)
								{
									index = BatchByGuid (my_list, xml_list[x]["Key"].GetAttribute ("Data"));

									if (index != -1)
									{
										my_crash = new CrashBasic ();

										my_crash.MarkupIn (xml_list[x].OuterXml);

										((BatchBasic) my_list[index]).my_crash = my_crash;
									}
								}
								else if (string.Compare (xml_list[x].Name, "Error", true) == 0)
								{
									index = BatchByGuid (my_list, xml_list[x]["Key"].GetAttribute ("Data"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).my_error = xml_list[x]["Text"].GetAttribute ("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.BatchUndelete - " + caught.Message);
			}
		}

		/// <summary>
		/// Reads with no chain. The null chain means no Chain attribute goes into the request.
		/// </summary>
		public void RecordRead (Form form_parent, TableBasic my_table)
		{
			RecordRead (form_parent, my_table, null);
		}

		/// <summary>
		/// Attaches the optional chain to the batch so that BatchRead can send its parameters and
		/// fill it from the reply. The per-record error becomes an exception here.
		/// </summary>
		public void RecordRead (Form form_parent, TableBasic my_table, BasicChainList my_chain)
		{
			BatchBasic my_batch;
			ArrayList my_list;

			my_batch = new BatchBasic (my_table);
				
			my_batch.my_chain = my_chain;

			my_list = new ArrayList ();

			my_list.Add (my_batch);

			BatchRead (form_parent, my_list);

			if (my_batch.my_error.Length > 0)
			{
				throw new Exception ("DatabaseService.RecordRead - " + my_batch.my_error);
			}
		}

		/// <summary>
		/// For each batch, sends only a Table element with the name, the GUID and an optional Chain
		/// attribute, and reads full records back; no Log section is sent. Reply tables are routed
		/// by MyGuid. When a reply table has a Chain attribute, its content is Base64-decoded, read
		/// as UTF-8 and loaded into that batch's chain in Data mode.
		/// </summary>
		public void BatchRead (Form form_parent, ArrayList my_list)
		{
			try
			{
				int index;
				int total;

				total = my_list.Count;

				if (total > 0)
				{
					int x;
					string batch = string.Empty;

					for (x = 0; x < total; x ++)
					{
						if (my_list[x] == null)
						{
							throw new Exception ("Item " + x.ToString () + " is missing");
						}

						if (my_list[x] is BatchBasic)
						{
							BatchBasic my_batch;
							string my_xml;

							my_batch = (BatchBasic) my_list[x];

							my_xml = string.Empty;

							if (my_batch.my_chain != null)
							{
								// The chain's Parameters markup is collapsed, UTF-8 encoded and
								// then Base64 encoded so it fits in one attribute value. Base64
								// output uses only letters, digits, '+', '/' and '=', none of
								// which need escaping inside a quoted attribute.
								my_xml += " Chain=\"" + Convert.ToBase64String (new UTF8Encoding ().GetBytes
									(MyXMLText.Collapse (my_batch.my_chain.MarkupOut (ChainModeMarkup.Parameters)))) + "\"";
							}

							string batch_item = string.Empty;

							// The element name comes from Table.MarkupRoot, the same name the
							// reply loop tests for. The name and GUID are taken straight from the
							// batch's table.
							batch_item += "<" + Table.MarkupRoot + " Name=\"" + my_batch.my_table.MyName + "\" " + my_xml + " >\r\n";
							batch_item += "	<MyGuid Data=\"" + my_batch.my_table.MyGuid + "\"/>\r\n";
							batch_item += "</" + Table.MarkupRoot + ">\r\n";

							batch += batch_item;
						}
						else
						{
							throw new Exception ("Item " + x.ToString () + " is not a \"BatchBasic\"");
						}
					}

					string my_service = "Database";
					string my_command = "RecordRead";

					string my_data;
					string my_hash;
					XmlDocument xml_out;
					ManagerObj proxy_manager;
					XmlElement xml_record;
					XmlNodeList xml_list;
					XmlElement xml_table;
					BatchBasic batch_target;

					/* build the output package and hash */

					my_data = 
						"<Data>\r\n" +
						"	<Gate Data=\"" + the_gate + "\" />\r\n" +
						"	<Service Data=\"" + my_service + "\" />\r\n" +
						"	<Command Data=\"" + my_command + "\" />\r\n" +
						"	<Parameter>\r\n" +
						"		<Database Name=\"" + name_database + "\" />\r\n" +
						"		<Record>\r\n" + 
						batch +
						"		</Record>\r\n" +
						"	</Parameter>\r\n" +
						"</Data>\r\n";

					my_data = MyXMLText.Collapse (my_data);

					my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
						(new UTF8Encoding().GetBytes ((my_data + the_key))));

					xml_out = new XmlDocument ();

					proxy_manager = proxy_setup.GetManager ();

					proxy_manager.Parent = form_parent;
				
					proxy_manager.Url = the_url;

					proxy_manager.Timeout = the_timeout;

					xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

					if (xml_out["Data"]["Error"] != null)
					{
						throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
					}

					xml_record = xml_out["Data"]["Record"];

					if (xml_record != null)
					{
						xml_list = xml_record.ChildNodes;

						total = xml_list.Count;

						for (x = 0; x < total; x ++)
						{
							if (xml_list[x].NodeType == XmlNodeType.Element)
							{
								if (string.Compare (xml_list[x].Name, Table.MarkupRoot, true) == 0)
								{
									xml_table = (XmlElement ) xml_list[x];

									index = BatchByGuid (my_list, xml_table["MyGuid"].GetAttribute ("Data"));

									if (index != -1)
									{
										batch_target = (BatchBasic) my_list[index];

										// The whole reply element goes to the batch's MarkupIn
										// first; the Chain attribute is handled after that.
										batch_target.MarkupIn (xml_table.OuterXml);

										// Reverses the send-side encoding: Base64 decode, then
										// UTF-8 decode, then MarkupIn in Data mode. This step
										// needs batch_target.my_chain to be non-null.
										if (xml_table.HasAttribute ("Chain"))
										{
											batch_target.my_chain.MarkupIn (ChainModeMarkup.Data, 
												new UTF8Encoding ().GetString 
												(Convert.FromBase64String (xml_table.GetAttribute ("Chain"))));
										}
									}
								}
								else if (string.Compare (xml_list[x].Name, "Error", true) == 0)
								{
									// Read errors are keyed by a Key child, as in the write paths,
									// and are stored rather than thrown.
									index = BatchByGuid (my_list, xml_list[x]["Key"].GetAttribute ("Data"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).my_error = xml_list[x]["Text"].GetAttribute ("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.BatchRead - " + caught.Message);
			}
		}

		/// <summary>
		/// Write with no limits; forwards an empty limit list.
		/// </summary>
		public CrashBasic RecordWrite (Form form_parent, TableBasic my_table, ContextBasic context, long crc_replace)
		{
			return RecordWrite (form_parent, my_table, context, crc_replace, new ArrayList ());
		}

		/// <summary>
		/// Wraps BatchWrite for one record. It throws the per-record error, otherwise it returns
		/// my_crash as the reply left it.
		/// </summary>
		public CrashBasic RecordWrite (Form form_parent, TableBasic my_table, ContextBasic context, long crc_replace, ArrayList limit_list)
		{
			BatchBasic my_batch;
			ArrayList my_list;

			// crc_replace is handed to the BatchBasic constructor; this method does not read it
			// again.
			my_batch = new BatchBasic (my_table, crc_replace);

			foreach (TableLimit my_limit in limit_list)
			{
				my_batch.limit_list.Add (my_limit.Clone ());
			}

			my_list = new ArrayList ();

			my_list.Add (my_batch);

			BatchWrite (form_parent, my_list, context);

			if (my_batch.my_error.Length > 0)
			{
				throw new Exception ("DatabaseService.RecordWrite - " + my_batch.my_error);
			}

			return my_batch.my_crash;
		}

		/// <summary>
		/// Builds the same request as BatchDelete under the RecordWrite command: each batch's
		/// MarkupOut inside Record, a Log section from context, and Table, Crash and Error replies
		/// routed by GUID.
		/// </summary>
		public void BatchWrite (Form form_parent, ArrayList my_list, ContextBasic context)
		{
			try
			{
				int index;
				int total;

				total = my_list.Count;

				if (total > 0)
				{
					int x;
					string batch = string.Empty;

					for (x = 0; x < total; x ++)
					{
						if (my_list[x] == null)
						{
							throw new Exception ("Item " + x.ToString () + " is missing");
						}

						if (my_list[x] is BatchBasic)
						{
							batch += ((BatchBasic) my_list[x]).MarkupOut ();
						}
						else
						{
							throw new Exception ("Item " + x.ToString () + " is not a \"BatchBasic\"");
						}
					}

					string my_service = "Database";
					string my_command = "RecordWrite";

					string my_data;
					string my_hash;
					XmlDocument xml_out;
					ManagerObj proxy_manager;
					XmlElement xml_record;
					XmlNodeList xml_list;
					CrashBasic my_crash;

					/* build the output package and hash */

					my_data = 
						"<Data>\r\n" +
						"	<Gate Data=\"" + the_gate + "\" />\r\n" +
						"	<Service Data=\"" + my_service + "\" />\r\n" +
						"	<Command Data=\"" + my_command + "\" />\r\n" +
						"	<Parameter>\r\n" +
						"		<Database Name=\"" + name_database + "\" />\r\n" +
						"		<Log>\r\n" +
						"			<Security Data=\"" + context.the_security.ToString () + "\" />\r\n" +
						"			<Signature Data=\"" + MyXMLEscape.Out (context.the_signature) + "\" />\r\n" +
						"			<Reason Data=\"" + MyXMLEscape.Out (context.the_reason) + "\" />\r\n" +
						"		</Log>\r\n" +
						"		<Record>\r\n" + 
						batch +
						"		</Record>\r\n" +
						"	</Parameter>\r\n" +
						"</Data>\r\n";

					my_data = MyXMLText.Collapse (my_data);

					my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
						(new UTF8Encoding().GetBytes ((my_data + the_key))));

					xml_out = new XmlDocument ();

					proxy_manager = proxy_setup.GetManager ();

					proxy_manager.Parent = form_parent;

					proxy_manager.Url = the_url;

					proxy_manager.Timeout = the_timeout;

					xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

					if (xml_out["Data"]["Error"] != null)
					{
						throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
					}

					xml_record = xml_out["Data"]["Record"];

					if (xml_record != null)
					{
						xml_list = xml_record.ChildNodes;

						total = xml_list.Count;

						for (x = 0; x < total; x ++)
						{
							if (xml_list[x].NodeType == XmlNodeType.Element)
							{
								if (string.Compare (xml_list[x].Name, Table.MarkupRoot, true) == 0)
								{
									// The batch that sent a record receives the reply copy through
									// MarkupIn, so the caller's batch objects carry the result
									// after the call.
									index = BatchByGuid (my_list, xml_list[x]["MyGuid"].GetAttribute ("Data"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).MarkupIn (xml_list[x].OuterXml);
									}
								}
								else if (string.Compare (xml_list[x].Name, Crash.MarkupRoot, true) == 0)
								{
									index = BatchByGuid (my_list, xml_list[x]["Key"].GetAttribute ("Data"));

									if (index != -1)
									{
										my_crash = new CrashBasic ();

										my_crash.MarkupIn (xml_list[x].OuterXml);

										((BatchBasic) my_list[index]).my_crash = my_crash;
									}
								}
								else if (string.Compare (xml_list[x].Name, "Error", true) == 0)
								{
									index = BatchByGuid (my_list, xml_list[x]["Key"].GetAttribute ("Data"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).my_error = xml_list[x]["Text"].GetAttribute ("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.BatchWrite - " + caught.Message);
			}
		}

		/// <summary>
		/// Update with no limits; forwards an empty limit list.
		/// </summary>
		public CrashBasic RecordUpdate (Form form_parent, TableBasic my_table, ContextBasic context, long crc_replace)
		{
			return RecordUpdate (form_parent, my_table, context, crc_replace, new ArrayList ());
		}

		/// <summary>
		/// Wraps BatchUpdate for one record, with the same error-then-crash order as RecordWrite.
		/// </summary>
		public CrashBasic RecordUpdate (Form form_parent, TableBasic my_table, ContextBasic context, long crc_replace, ArrayList limit_list)
		{
			BatchBasic my_batch;
			ArrayList my_list;

			my_batch = new BatchBasic (my_table, crc_replace);

			foreach (TableLimit my_limit in limit_list)
			{
				my_batch.limit_list.Add (my_limit.Clone ());
			}

			my_list = new ArrayList ();

			my_list.Add (my_batch);

			BatchUpdate (form_parent, my_list, context);

			if (my_batch.my_error.Length > 0)
			{
				throw new Exception ("DatabaseService.RecordUpdate - " + my_batch.my_error);
			}

			return my_batch.my_crash;
		}

		/// <summary>
		/// Builds the same request and reply handling as BatchWrite, but under the RecordUpdate
		/// command.
		/// </summary>
		public void BatchUpdate (Form form_parent, ArrayList my_list, ContextBasic context)
		{
			try
			{
				int index;
				int total;

				total = my_list.Count;

				if (total > 0)
				{
					int x;
					string batch = string.Empty;

					for (x = 0; x < total; x ++)
					{
						if (my_list[x] == null)
						{
							throw new Exception ("Item " + x.ToString () + " is missing");
						}

						if (my_list[x] is BatchBasic)
						{
							batch += ((BatchBasic) my_list[x]).MarkupOut ();
						}
						else
						{
							throw new Exception ("Item " + x.ToString () + " is not a \"BatchBasic\"");
						}
					}

					string my_service = "Database";
					string my_command = "RecordUpdate";

					string my_data;
					string my_hash;
					XmlDocument xml_out;
					ManagerObj proxy_manager;
					XmlElement xml_record;
					XmlNodeList xml_list;
					CrashBasic my_crash;

					/* build the output package and hash */

					my_data = 
						"<Data>\r\n" +
						"	<Gate Data=\"" + the_gate + "\" />\r\n" +
						"	<Service Data=\"" + my_service + "\" />\r\n" +
						"	<Command Data=\"" + my_command + "\" />\r\n" +
						"	<Parameter>\r\n" +
						"		<Database Name=\"" + name_database + "\" />\r\n" +
						"		<Log>\r\n" +
						"			<Security Data=\"" + context.the_security.ToString () + "\" />\r\n" +
						"			<Signature Data=\"" + MyXMLEscape.Out (context.the_signature) + "\" />\r\n" +
						"			<Reason Data=\"" + MyXMLEscape.Out (context.the_reason) + "\" />\r\n" +
						"		</Log>\r\n" +
						"		<Record>\r\n" + 
						batch +
						"		</Record>\r\n" +
						"	</Parameter>\r\n" +
						"</Data>\r\n";

					my_data = MyXMLText.Collapse (my_data);

					my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
						(new UTF8Encoding().GetBytes ((my_data + the_key))));

					xml_out = new XmlDocument ();

					proxy_manager = proxy_setup.GetManager ();

					proxy_manager.Parent = form_parent;

					proxy_manager.Url = the_url;

					proxy_manager.Timeout = the_timeout;

					xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

					if (xml_out["Data"]["Error"] != null)
					{
						throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
					}

					xml_record = xml_out["Data"]["Record"];

					if (xml_record != null)
					{
						xml_list = xml_record.ChildNodes;

						total = xml_list.Count;

						for (x = 0; x < total; x ++)
						{
							if (xml_list[x].NodeType == XmlNodeType.Element)
							{
								if (string.Compare (xml_list[x].Name, Table.MarkupRoot, true) == 0)
								{
									index = BatchByGuid (my_list, xml_list[x]["MyGuid"].GetAttribute ("Data"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).MarkupIn (xml_list[x].OuterXml);
									}
								}
								else if (string.Compare (xml_list[x].Name, Crash.MarkupRoot, true) == 0)
								{
									index = BatchByGuid (my_list, xml_list[x]["Key"].GetAttribute ("Data"));

									if (index != -1)
									{
										my_crash = new CrashBasic ();

										my_crash.MarkupIn (xml_list[x].OuterXml);

										((BatchBasic) my_list[index]).my_crash = my_crash;
									}
								}
								else if (string.Compare (xml_list[x].Name, "Error", true) == 0)
								{
									index = BatchByGuid (my_list, xml_list[x]["Key"].GetAttribute ("Data"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).my_error = xml_list[x]["Text"].GetAttribute ("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.BatchUpdate - " + caught.Message);
			}
		}

		/// <summary>
		/// Requests the log for one record. No limits or crc value are involved, and the reply
		/// record is loaded into the batch through MarkupIn.
		/// </summary>
		public void RecordLog (Form form_parent, TableBasic my_table, ContextBasic context)
		{
			BatchBasic my_batch;
			ArrayList my_list;

			my_batch = new BatchBasic (my_table);

			my_list = new ArrayList ();

			my_list.Add (my_batch);

			BatchLog (form_parent, my_list, context);

			if (my_batch.my_error.Length > 0)
			{
				throw new Exception ("DatabaseService.RecordLog - " + my_batch.my_error);
			}
		}

		/// <summary>
		/// Like BatchRead, sends only the name and GUID for each table. Unlike BatchRead, it also
		/// sends a Log section from context and does no chain handling.
		/// </summary>
		public void BatchLog (Form form_parent, ArrayList my_list, ContextBasic context)
		{
			try
			{
				int index;
				int total;

				total = my_list.Count;

				if (total > 0)
				{
					int x;
					string batch = string.Empty;

					for (x = 0; x < total; x ++)
					{
						if (my_list[x] == null)
						{
							throw new Exception ("Item " + x.ToString () + " is missing");
						}

						if (my_list[x] is BatchBasic)
						{
							BatchBasic my_batch;

							my_batch = (BatchBasic) my_list[x];

							string batch_item = string.Empty;

							// Only identifying data is sent, so the table's other contents have no
							// effect on the request.
							batch_item += "<" + Table.MarkupRoot + " Name=\"" + my_batch.my_table.MyName + "\">\r\n";
							batch_item += "	<MyGuid Data=\"" + my_batch.my_table.MyGuid + "\"/>\r\n";
							batch_item += "</" + Table.MarkupRoot + ">\r\n";

							batch += batch_item;
						}
						else
						{
							throw new Exception ("Item " + x.ToString () + " is not a \"BatchBasic\"");
						}
					}

					string my_service = "Database";
					string my_command = "RecordLog";

					string my_data;
					string my_hash;
					XmlDocument xml_out;
					ManagerObj proxy_manager;
					XmlElement xml_record;
					XmlNodeList xml_list;

					/* build the output package and hash */

					my_data = 
						"<Data>\r\n" +
						"	<Gate Data=\"" + the_gate + "\" />\r\n" +
						"	<Service Data=\"" + my_service + "\" />\r\n" +
						"	<Command Data=\"" + my_command + "\" />\r\n" +
						"	<Parameter>\r\n" +
						"		<Database Name=\"" + name_database + "\" />\r\n" +
						"		<Log>\r\n" +
						"			<Security Data=\"" + context.the_security.ToString () + "\" />\r\n" +
						"			<Signature Data=\"" + MyXMLEscape.Out (context.the_signature) + "\" />\r\n" +
						"			<Reason Data=\"" + MyXMLEscape.Out (context.the_reason) + "\" />\r\n" +
						"		</Log>\r\n" +
						"		<Record>\r\n" + 
						batch +
						"		</Record>\r\n" +
						"	</Parameter>\r\n" +
						"</Data>\r\n";

					my_data = MyXMLText.Collapse (my_data);

					my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
						(new UTF8Encoding().GetBytes ((my_data + the_key))));

					xml_out = new XmlDocument ();

					proxy_manager = proxy_setup.GetManager ();

					proxy_manager.Parent = form_parent;

					proxy_manager.Url = the_url;

					proxy_manager.Timeout = the_timeout;

					xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

					if (xml_out["Data"]["Error"] != null)
					{
						throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
					}

					xml_record = xml_out["Data"]["Record"];

					if (xml_record != null)
					{
						xml_list = xml_record.ChildNodes;

						total = xml_list.Count;

						for (x = 0; x < total; x ++)
						{
							if (xml_list[x].NodeType == XmlNodeType.Element)
							{
								if (string.Compare (xml_list[x].Name, Table.MarkupRoot, true) == 0)
								{
									index = BatchByGuid (my_list, xml_list[x]["MyGuid"].GetAttribute ("Data"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).MarkupIn (xml_list[x].OuterXml);
									}
								}
								else if (string.Compare (xml_list[x].Name, "Error", true) == 0)
								{
									index = BatchByGuid (my_list, xml_list[x]["Key"].GetAttribute ("Data"));

									if (index != -1)
									{
										((BatchBasic) my_list[index]).my_error = xml_list[x]["Text"].GetAttribute ("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.BatchLog - " + caught.Message);
			}
		}

		/// <summary>
		/// Queries one table with where and order text, both passed through MyXMLEscape.Out, and
		/// returns one TableBasic for each reply Table element in reply order. Each result is built
		/// on my_table.Clone(false) and filled in Data mode, rather than on my_table itself.
		/// </summary>
		public ArrayList DataQuery (Form form_parent, TableBasic my_table, string where, string order)
		{
			ArrayList my_list = new ArrayList ();

			try
			{
				// Only the table's name is sent; the table object is used afterwards as the source
				// of clones.
				string name_table = my_table.MyName;
				string my_service = "Database";
				string my_command = "DataQuery";

				string my_data;
				string my_hash;
				XmlDocument xml_out;
				ManagerObj proxy_manager;
				XmlElement xml_record;
				XmlNodeList xml_list;
				int index_max;
				int index;
				TableBasic my_record;

				/* build the output package and hash */

				my_data = 
					"<Data>\r\n" +
					"	<Gate Data=\"" + the_gate + "\" />\r\n" +
					"	<Service Data=\"" + my_service + "\" />\r\n" +
					"	<Command Data=\"" + my_command + "\" />\r\n" +
					"	<Parameter>\r\n" +
					"		<Database Name=\"" + name_database + "\" />\r\n" +
					"		<Table Name=\"" + name_table + "\" />\r\n" +
					"		<Where Data=\"" + MyXMLEscape.Out (where) + "\" />\r\n" +
					"		<Order Data=\"" + MyXMLEscape.Out (order) + "\" />\r\n" +
					"	</Parameter>\r\n" +
					"</Data>\r\n";

				my_data = MyXMLText.Collapse (my_data);

				my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
					(new UTF8Encoding().GetBytes ((my_data + the_key))));

				xml_out = new XmlDocument ();

				proxy_manager = proxy_setup.GetManager ();

				proxy_manager.Parent = form_parent;

				proxy_manager.Url = the_url;

				proxy_manager.Timeout = the_timeout;

				xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

				if (xml_out["Data"]["Error"] != null)
				{
					throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
				}

				xml_record = xml_out["Data"]["Record"];

				if (xml_record != null)
				{
					xml_list = xml_record.ChildNodes;

					index_max = xml_list.Count;

					for (index = 0; index < index_max; index ++)
					{
						if (xml_list[index].NodeType == XmlNodeType.Element && 
							string.Compare (xml_list[index].Name, Table.MarkupRoot, true) == 0)
						{
							// Clone(false) is called once per reply element, so each returned
							// record is a separate object.
							my_record = (TableBasic) my_table.Clone (false);

							my_record.MarkupIn (TableModeMarkup.Data, xml_list[index].OuterXml);

							my_list.Add (my_record);
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.DataQuery - " + caught.Message);
			}

			return my_list;
		}

		/// <summary>
		/// Sends several queries in one QueryList and returns the parsed records of all of them as
		/// one flat list in reply order. Each reply Table element is matched by its Name attribute
		/// to the first QueryItem whose t.MyName equals it, ignoring case, and that item's t is
		/// cloned to hold the data. Two queries on the same table therefore both use the first
		/// query's table as their template.
		/// </summary>
		public ArrayList DataQuery (Form form_parent, ArrayList q_list)
		{
			ArrayList my_list = new ArrayList ();

			try
			{
				string my_list_list = string.Empty;

				// An empty list still sends a request, with an empty QueryList element, unlike the
				// Batch methods, which skip the request entirely.
				if (q_list.Count == 0)
				{
					my_list_list += "		<QueryList/>";
				}
				else
				{
					my_list_list += "		<QueryList>";

					// An element that is not a QueryItem throws InvalidCastException here, inside
					// the try, so its message gets the DataQuery prefix.
					foreach (QueryItem my_query in q_list)
					{
						my_list_list += "			" + my_query.MarkupOut () + "\r\n";
					}
				
					my_list_list += "		</QueryList>";
				}

				{
					string my_service = "Database";
					string my_command = "DataQuery";

					{
						string my_data;
						string my_hash;
						XmlDocument xml_out;
						ManagerObj proxy_manager;
						XmlElement xml_record;
						XmlNodeList xml_list;
						int index_max;
						int index;
						XmlNode xml_node;
						XmlElement xml_table;
						string my_name_table;
						TableBasic my_record;

						/* build the output package and hash */

						my_data = 
							"<Data>\r\n" +
							"	<Gate Data=\"" + the_gate + "\" />\r\n" +
							"	<Service Data=\"" + my_service + "\" />\r\n" +
							"	<Command Data=\"" + my_command + "\" />\r\n" +
							"	<Parameter>\r\n" +
							"		<Database Name=\"" + name_database + "\" />\r\n" +
							my_list_list +
							"	</Parameter>\r\n" +
							"</Data>\r\n";

						my_data = MyXMLText.Collapse (my_data);

						my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
							(new UTF8Encoding().GetBytes ((my_data + the_key))));

						xml_out = new XmlDocument ();

						proxy_manager = proxy_setup.GetManager ();

						proxy_manager.Parent = form_parent;

						proxy_manager.Url = the_url;

						proxy_manager.Timeout = the_timeout;

						xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

						if (xml_out["Data"]["Error"] != null)
						{
							throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
						}

						xml_record = xml_out["Data"]["Record"];

						if (xml_record != null)
						{
							xml_list = xml_record.ChildNodes;

							index_max = xml_list.Count;

							for (index = 0; index < index_max; index ++)
							{
								xml_node = xml_list[index];

								if (xml_node.NodeType == XmlNodeType.Element && 
									string.Compare (xml_node.Name, Table.MarkupRoot, true) == 0)
								{
									xml_table = (XmlElement) xml_node;

									// Elements with no Name attribute, or whose name matches no
									// query, are skipped and add nothing to the result.
									if (xml_table.HasAttribute ("Name"))
									{
										my_name_table = xml_table.GetAttribute ("Name");

										foreach (QueryItem my_query in q_list)
										{
											if (string.Compare (my_name_table, my_query.t.MyName, true) == 0)
											{
												my_record = (TableBasic) my_query.t.Clone (false);

												my_record.MarkupIn (TableModeMarkup.Data, xml_node.OuterXml);

												my_list.Add (my_record);

												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.DataQuery - " + caught.Message);
			}

			return my_list;
		}

		/// <summary>
		/// Asks for a list of values from one table, keyed by key_field and optionally limited to
		/// the named fields. It returns the Data attribute of each Item under the reply's List
		/// element as strings, in reply order.
		/// </summary>
		public ArrayList DataList (Form form_parent, string name_table, string key_field, string [] field_list, string where, string order)
		{
			ArrayList my_list = new ArrayList ();

			try
			{
				string the_field_list = string.Empty;

				// An empty field array sends an empty List element. A null array throws
				// NullReferenceException, which is rewrapped with the DataList prefix.
				if (field_list.Length == 0)
				{
					the_field_list += "<List/>";
				}
				else
				{
					the_field_list += "<List>";

					foreach (string my_field in field_list)
					{
						the_field_list += "<Field Name=\"" + my_field + "\" />";
					}
				
					the_field_list += "</List>";
				}

				string my_service = "Database";
				string my_command = "DataList";

				string my_data;
				string my_hash;
				XmlDocument xml_out;
				ManagerObj proxy_manager;
				XmlElement xml_record;
				XmlNodeList xml_list;
				int index_max;
				int index;
				XmlElement xml_item;

				/* build the output package and hash */

				my_data = 
					"<Data>\r\n" +
					"	<Gate Data=\"" + the_gate + "\" />\r\n" +
					"	<Service Data=\"" + my_service + "\" />\r\n" +
					"	<Command Data=\"" + my_command + "\" />\r\n" +
					"	<Parameter>\r\n" +
					"		<Database Name=\"" + name_database + "\" />\r\n" +
					"		<Table Name=\"" + name_table + "\" />\r\n" +
					"		<Key Name=\"" + key_field + "\" />\r\n" +
					the_field_list +
					"		<Where Data=\"" + MyXMLEscape.Out (where) + "\" />\r\n" +
					"		<Order Data=\"" + MyXMLEscape.Out (order) + "\" />\r\n" +
					"	</Parameter>\r\n" +
					"</Data>\r\n";

				my_data = MyXMLText.Collapse (my_data);

				my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
					(new UTF8Encoding().GetBytes ((my_data + the_key))));

				xml_out = new XmlDocument ();

				proxy_manager = proxy_setup.GetManager ();

				proxy_manager.Parent = form_parent;

				proxy_manager.Url = the_url;

				proxy_manager.Timeout = the_timeout;

				xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

				if (xml_out["Data"]["Error"] != null)
				{
					throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
				}

				xml_record = xml_out["Data"]["List"];

				if (xml_record != null)
				{
					xml_list = xml_record.ChildNodes;

					index_max = xml_list.Count;

					for (index = 0; index < index_max; index ++)
					{
						if (xml_list[index].NodeType == XmlNodeType.Element && 
							string.Compare (xml_list[index].Name, "Item", true) == 0)
						{
							xml_item = (XmlElement) xml_list[index];

							// Items without a Data attribute are skipped, so the result can be
							// shorter than the number of Item elements.
							if (xml_item.HasAttribute ("Data"))
							{
								my_list.Add (xml_item.GetAttribute ("Data"));
							}
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.DataList - " + caught.Message);
			}

			return my_list;
		}

		/// <summary>
		/// Sends several list requests as one ListList. The reply is read from a single List
		/// element, so the strings for all requests are merged into one flat list with no marker of
		/// which request each came from.
		/// </summary>
		public ArrayList DataList (Form form_parent, ArrayList l_list)
		{
			ArrayList my_list = new ArrayList ();

			try
			{
				string my_item_list = string.Empty;

				// Empty input still produces a request, carrying an empty ListList element.
				if (l_list.Count == 0)
				{
					my_item_list += "		<ListList/>";
				}
				else
				{
					my_item_list += "		<ListList>";

					foreach (ListItem my_item in l_list)
					{
						my_item_list += "			" + my_item.MarkupOut () + "\r\n";
					}
				
					my_item_list += "		</ListList>";
				}

				string my_service = "Database";
				string my_command = "DataList";

				string my_data;
				string my_hash;
				XmlDocument xml_out;
				ManagerObj proxy_manager;
				XmlElement xml_record;
				XmlNodeList xml_list;
				int index_max;
				int index;
				XmlElement xml_item;

				/* build the output package and hash */

				my_data = 
					"<Data>\r\n" +
					"	<Gate Data=\"" + the_gate + "\" />\r\n" +
					"	<Service Data=\"" + my_service + "\" />\r\n" +
					"	<Command Data=\"" + my_command + "\" />\r\n" +
					"	<Parameter>\r\n" +
					"		<Database Name=\"" + name_database + "\" />\r\n" +
					my_item_list +
					"	</Parameter>\r\n" +
					"</Data>\r\n";

				my_data = MyXMLText.Collapse (my_data);

				my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
					(new UTF8Encoding().GetBytes ((my_data + the_key))));

				xml_out = new XmlDocument ();

				proxy_manager = proxy_setup.GetManager ();

				proxy_manager.Parent = form_parent;

				proxy_manager.Url = the_url;

				proxy_manager.Timeout = the_timeout;

				xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

				if (xml_out["Data"]["Error"] != null)
				{
					throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
				}

				xml_record = xml_out["Data"]["List"];

				if (xml_record != null)
				{
					xml_list = xml_record.ChildNodes;

					index_max = xml_list.Count;

					for (index = 0; index < index_max; index ++)
					{
						if (xml_list[index].NodeType == XmlNodeType.Element && 
							string.Compare (xml_list[index].Name, "Item", true) == 0)
						{
							xml_item = (XmlElement) xml_list[index];

							if (xml_item.HasAttribute ("Data"))
							{
								my_list.Add (xml_item.GetAttribute ("Data"));
							}
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.DataList - " + caught.Message);
			}

			return my_list;
		}

		/// <summary>
		/// Counts without a filter by sending an empty where string.
		/// </summary>
		public int DataCount (Form form_parent, string name_table, string key_field)
		{
			return DataCount (form_parent, name_table, key_field, string.Empty);
		}

		/// <summary>
		/// Returns the integer in the Data attribute of the reply's Count element. It returns -1
		/// when that element is missing or its value does not parse.
		/// </summary>
		public int DataCount (Form form_parent, string name_table, string key_field, string where)
		{
			int my_count = -1;

			try
			{
				string my_service = "Database";
				string my_command = "DataCount";

				string my_data;
				string my_hash;
				XmlDocument xml_out;
				ManagerObj proxy_manager;
				XmlElement xml_record;

				/* build the output package and hash */

				my_data = 
					"<Data>\r\n" +
					"	<Gate Data=\"" + the_gate + "\" />\r\n" +
					"	<Service Data=\"" + my_service + "\" />\r\n" +
					"	<Command Data=\"" + my_command + "\" />\r\n" +
					"	<Parameter>\r\n" +
					"		<Database Name=\"" + name_database + "\" />\r\n" +
					"		<Table Name=\"" + name_table + "\" />\r\n" +
					"		<Key Name=\"" + key_field + "\" />\r\n" +
					"		<Where Data=\"" + MyXMLEscape.Out (where) + "\" />\r\n" +
					"	</Parameter>\r\n" +
					"</Data>\r\n";

				my_data = MyXMLText.Collapse (my_data);

				my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
					(new UTF8Encoding().GetBytes ((my_data + the_key))));

				xml_out = new XmlDocument ();

				proxy_manager = proxy_setup.GetManager ();
				
				proxy_manager.Parent = form_parent;

				proxy_manager.Url = the_url;

				proxy_manager.Timeout = the_timeout;

				xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));
			
				if (xml_out["Data"]["Error"] != null)
				{
					throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
				}

				xml_record = xml_out["Data"]["Count"];

				if (xml_record != null)
				{
					// Parse failures are swallowed and leave my_count at -1. For example, "12"
					// yields 12, while "12a" or an empty attribute yields -1.
					try
					{
						my_count = Convert.ToInt32 (xml_out["Data"]["Count"].GetAttribute ("Data"));
					}
					catch {}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.DataCount - " + caught.Message);
			}
		
			return my_count;
		}

		/// <summary>
		/// Sends one CountItem element per entry and fills each entry's count field from the reply.
		/// The return value is the total from the Count element's own Data attribute, or -1.
		/// </summary>
		public int DataCount (Form form_parent, ArrayList c_list)
		{
			int count_all = -1;

			try
			{
				string my_data_list = string.Empty;

				if (c_list.Count == 0)
				{
					my_data_list += "		<CountList/>";
				}
				else
				{
					my_data_list += "		<CountList>";

					// Table and key go in as given; only where passes through MyXMLEscape.Out. A
					// non-CountItem entry throws InvalidCastException inside the try.
					foreach (CountItem my_count in c_list)
					{
						my_data_list += 
							"			<CountItem Table=\"" + my_count.table_name + "\" Key=\"" + my_count.key_field + 
							"\" Where=\"" + MyXMLEscape.Out (my_count.where) + "\" />\r\n";
					}
				
					my_data_list += "		</CountList>";
				}

				string my_service = "Database";
				string my_command = "DataCount";

				string my_data;
				string my_hash;
				XmlDocument xml_out;
				ManagerObj proxy_manager;
				XmlElement xml_record;
				XmlNodeList xml_list;
				int index_max;
				int index;
				XmlElement xml_item;

				/* build the output package and hash */

				my_data = 
					"<Data>\r\n" +
					"	<Gate Data=\"" + the_gate + "\" />\r\n" +
					"	<Service Data=\"" + my_service + "\" />\r\n" +
					"	<Command Data=\"" + my_command + "\" />\r\n" +
					"	<Parameter>\r\n" +
					"		<Database Name=\"" + name_database + "\" />\r\n" +
					my_data_list +
					"	</Parameter>\r\n" +
					"</Data>\r\n";

				my_data = MyXMLText.Collapse (my_data);

				my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
					(new UTF8Encoding().GetBytes ((my_data + the_key))));

				xml_out = new XmlDocument ();

				proxy_manager = proxy_setup.GetManager ();
				
				proxy_manager.Parent = form_parent;

				proxy_manager.Url = the_url;

				proxy_manager.Timeout = the_timeout;

				xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));

				if (xml_out["Data"]["Error"] != null)
				{
					throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
				}

				xml_record = xml_out["Data"]["Count"];

				if (xml_record != null)
				{
					try
					{
						// A missing or unparsable total leaves -1, but the per-item counts below
						// are still processed.
						count_all = Convert.ToInt32 (xml_out["Data"]["Count"].GetAttribute ("Data"));
					}
					catch {}

					// Item children are matched to c_list by position, not by name: the first Item
					// goes to c_list[0], the second to c_list[1], and so on.
					xml_list = xml_record.ChildNodes;

					index_max = xml_list.Count;

					int index_out = 0;

					for (index = 0; index < index_max; index ++)
					{
						if (xml_list[index].NodeType == XmlNodeType.Element && 
							string.Compare (xml_list[index].Name, "Item", true) == 0)
						{
							xml_item = (XmlElement) xml_list[index];

							// An Item without Data leaves that entry's count unchanged but still
							// advances index_out, which keeps later positions aligned. If the
							// reply has more Items than c_list has entries, the index error for an
							// extra Item with Data is raised inside this try and swallowed, so
							// extra Items are ignored.
							if (xml_item.HasAttribute ("Data"))
							{
								try
								{
									((CountItem) c_list[index_out]).count = Convert.ToInt32 (xml_item.GetAttribute ("Data"));
								}
								catch {}
							}

							index_out ++;
						}
					}
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.DataCount - " + caught.Message);
			}
		
			return count_all;
		}

		/// <summary>
		/// Sends the chain's Parameters markup and loads the reply's Chain element back into the
		/// same object in Data mode, so the caller's chain is the output. If the reply has no Chain
		/// element, the chain is left as it was.
		/// </summary>
		public void DataChainList (Form form_parent, BasicChainList my_chain)
		{
			try
			{
				string my_service = "Database";
				string my_command = "DataChainList";
				string my_data;
				string my_hash;
				XmlDocument xml_out;
				ManagerObj proxy_manager;
				XmlElement xml_record;

				/* build the output package and hash */

				my_data = 
					"<Data>\r\n" +
					"	<Gate Data=\"" + the_gate + "\" />\r\n" +
					"	<Service Data=\"" + my_service + "\" />\r\n" +
					"	<Command Data=\"" + my_command + "\" />\r\n" +
					"	<Parameter>\r\n" +
					"		<Database Name=\"" + name_database + "\" />\r\n" +
					my_chain.MarkupOut (ChainModeMarkup.Parameters) +
					"	</Parameter>\r\n" +
					"</Data>\r\n";

				my_data = MyXMLText.Collapse (my_data);

				my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
					(new UTF8Encoding().GetBytes ((my_data + the_key))));

				xml_out = new XmlDocument ();

				proxy_manager = proxy_setup.GetManager ();
				
				proxy_manager.Parent = form_parent;

				proxy_manager.Url = the_url;

				proxy_manager.Timeout = the_timeout;

				xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));
			
				if (xml_out["Data"]["Error"] != null)
				{
					throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
				}

				xml_record = xml_out["Data"]["Chain"];

				if (xml_record != null)
				{
					my_chain.MarkupIn (ChainModeMarkup.Data, xml_record.OuterXml);
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.DataChainList - " + caught.Message);
			}
		}

		/// <summary>
		/// Does the same exchange as DataChainList for a BasicChainRead, under the DataChainRead
		/// command. The chain is filled from the reply's Chain element only when that element is
		/// present.
		/// </summary>
		public void DataChainRead (Form form_parent, BasicChainRead my_chain)
		{
			try
			{
				string my_service = "Database";
				string my_command = "DataChainRead";
				string my_data;
				string my_hash;
				XmlDocument xml_out;
				ManagerObj proxy_manager;
				XmlElement xml_record;

				/* build the output package and hash */

				my_data = 
					"<Data>\r\n" +
					"	<Gate Data=\"" + the_gate + "\" />\r\n" +
					"	<Service Data=\"" + my_service + "\" />\r\n" +
					"	<Command Data=\"" + my_command + "\" />\r\n" +
					"	<Parameter>\r\n" +
					"		<Database Name=\"" + name_database + "\" />\r\n" +
					my_chain.MarkupOut (ChainModeMarkup.Parameters) +
					"	</Parameter>\r\n" +
					"</Data>\r\n";

				my_data = MyXMLText.Collapse (my_data);

				my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
					(new UTF8Encoding().GetBytes ((my_data + the_key))));

				xml_out = new XmlDocument ();

				proxy_manager = proxy_setup.GetManager ();
				
				proxy_manager.Parent = form_parent;

				proxy_manager.Url = the_url;

				proxy_manager.Timeout = the_timeout;

				xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));
			
				if (xml_out["Data"]["Error"] != null)
				{
					throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
				}

				xml_record = xml_out["Data"]["Chain"];

				if (xml_record != null)
				{
					my_chain.MarkupIn (ChainModeMarkup.Data, xml_record.OuterXml);
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.DataChainRead - " + caught.Message);
			}
		}
	
		/// <summary>
		/// Sends the root query's Parameters markup and loads the reply's Root element back into
		/// the same object in Data mode. Without a Root element, the object is left unchanged.
		/// </summary>
		public void DataRootQuery (Form form_parent, BasicRootQuery my_root)
		{
			try
			{
				string my_service = "Database";
				string my_command = "DataRootQuery";
				string my_data;
				string my_hash;
				XmlDocument xml_out;
				ManagerObj proxy_manager;
				XmlElement xml_record;

				/* build the output package and hash */

				my_data = 
					"<Data>\r\n" +
					"	<Gate Data=\"" + the_gate + "\" />\r\n" +
					"	<Service Data=\"" + my_service + "\" />\r\n" +
					"	<Command Data=\"" + my_command + "\" />\r\n" +
					"	<Parameter>\r\n" +
					"		<Database Name=\"" + name_database + "\" />\r\n" +
					my_root.MarkupOut (RootModeMarkup.Parameters) +
					"	</Parameter>\r\n" +
					"</Data>\r\n";

				my_data = MyXMLText.Collapse (my_data);

				my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
					(new UTF8Encoding().GetBytes ((my_data + the_key))));

				xml_out = new XmlDocument ();

				proxy_manager = proxy_setup.GetManager ();
				
				proxy_manager.Parent = form_parent;

				proxy_manager.Url = the_url;

				proxy_manager.Timeout = the_timeout;

				xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));
			
				if (xml_out["Data"]["Error"] != null)
				{
					throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
				}

				xml_record = xml_out["Data"]["Root"];

				if (xml_record != null)
				{
					my_root.MarkupIn (RootModeMarkup.Data, xml_record.OuterXml);
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.DataRootQuery - " + caught.Message);
			}
		}

		/// <summary>
		/// Does the same exchange as DataRootQuery for a BasicRootList, under the DataRootList
		/// command.
		/// </summary>
		public void DataRootList (Form form_parent, BasicRootList my_root)
		{
			try
			{
				string my_service = "Database";
				string my_command = "DataRootList";
				string my_data;
				string my_hash;
				XmlDocument xml_out;
				ManagerObj proxy_manager;
				XmlElement xml_record;

				/* build the output package and hash */

				my_data = 
					"<Data>\r\n" +
					"	<Gate Data=\"" + the_gate + "\" />\r\n" +
					"	<Service Data=\"" + my_service + "\" />\r\n" +
					"	<Command Data=\"" + my_command + "\" />\r\n" +
					"	<Parameter>\r\n" +
					"		<Database Name=\"" + name_database + "\" />\r\n" +
					my_root.MarkupOut (RootModeMarkup.Parameters) +
					"	</Parameter>\r\n" +
					"</Data>\r\n";

				my_data = MyXMLText.Collapse (my_data);

				my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
					(new UTF8Encoding().GetBytes ((my_data + the_key))));

				xml_out = new XmlDocument ();

				proxy_manager = proxy_setup.GetManager ();
				
				proxy_manager.Parent = form_parent;

				proxy_manager.Url = the_url;

				proxy_manager.Timeout = the_timeout;

				xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));
			
				if (xml_out["Data"]["Error"] != null)
				{
					throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
				}

				xml_record = xml_out["Data"]["Root"];

				if (xml_record != null)
				{
					my_root.MarkupIn (RootModeMarkup.Data, xml_record.OuterXml);
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.DataRootList - " + caught.Message);
			}
		}

		/// <summary>
		/// Sends the parent GUID and the tree schema's markup and returns the tree that
		/// tree_schema.Parse builds from the reply's Tree element. When the reply has no Tree
		/// element, the BasicTreeData created at the start is returned.
		/// </summary>
		public BasicTreeData DataTree (Form form_parent, BasicTreeSchema tree_schema, string parent_guid)
		{
			BasicTreeData tree_data = new BasicTreeData ();

			try
			{
				string my_service = "Database";
				string my_command = "DataTree";
				string my_data;
				string my_hash;
				XmlDocument xml_out;
				ManagerObj proxy_manager;
				XmlElement xml_tree;

				/* build the output package and hash */

				my_data = 
					"<Data>\r\n" +
					"	<Gate Data=\"" + the_gate + "\" />\r\n" +
					"	<Service Data=\"" + my_service + "\" />\r\n" +
					"	<Command Data=\"" + my_command + "\" />\r\n" +
					"	<Parameter>\r\n" +
					"		<Database Name=\"" + name_database + "\" />\r\n" +
					"		<MyGuid Data=\"" + parent_guid + "\" />\r\n" +
					tree_schema.MarkupOut () +
					"	</Parameter>\r\n" +
					"</Data>\r\n";

				my_data = MyXMLText.Collapse (my_data);

				my_hash = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash 
					(new UTF8Encoding().GetBytes ((my_data + the_key))));

				xml_out = new XmlDocument ();

				proxy_manager = proxy_setup.GetManager ();
				
				proxy_manager.Parent = form_parent;

				proxy_manager.Url = the_url;

				proxy_manager.Timeout = the_timeout;

				xml_out.LoadXml (proxy_manager.Service (my_data, my_hash));
			
				if (xml_out["Data"]["Error"] != null)
				{
					throw new Exception (xml_out["Data"]["Error"].GetAttribute ("Data"));
				}

				xml_tree = xml_out["Data"]["Tree"];

				if (xml_tree != null)
				{
					tree_data = tree_schema.Parse (xml_tree.OuterXml);
				}
			}
			catch (Exception caught)
			{
				throw new Exception ("DatabaseService.DataTree - " + caught.Message);
			}

			return tree_data;
		}

		/// <summary>
		/// Linear search that returns the index of the first batch whose MyName equals my_name
		/// ignoring case, or -1. Each element is cast to BatchBasic, which holds because the
		/// callers validated the list before sending.
		/// </summary>
		private int BatchByName (ArrayList my_list, string my_name)
		{
			int index = -1;

			int total = my_list.Count;

			for (int x = 0; x < total; x ++)
			{
				if (string.Compare (my_name, ((BatchBasic) my_list[x]).MyName, true) == 0)
				{
					index = x;

					break;
				}
			}

			return index;
		}

		/// <summary>
		/// Linear search that returns the index of the first batch whose MyGuid equals my_guid
		/// ignoring case, or -1. For example, a reply GUID in upper case still matches a batch
		/// holding the same GUID in lower case.
		/// </summary>
		private int BatchByGuid (ArrayList my_list, string my_guid)
		{
			int index = -1;

			int total = my_list.Count;

			for (int x = 0; x < total; x ++)
			{
				if (string.Compare (my_guid, ((BatchBasic) my_list[x]).MyGuid, true) == 0)
				{
					index = x;

					break;
				}
			}

			return index;
		}
	}
}
