/*
 * Stores table records either in a local Jet database file reached through OLE DB or on a SQL
 * Server reached through SqlClient, and every public method branches on the storage mode into two
 * matching code paths. Validate and Schema make sure the database and each table's columns exist,
 * creating them when allowed. Insert, Delete, Undelete, Write, Update, Log, Copy, Read and Sync
 * each work on one Table object's current record; the record-changing ones run inside a
 * transaction and recheck any TableLimit queries before committing. Query, List, Count and
 * PingIdentity read rows back as cloned Table objects, tab-separated text lines or counts. Errors
 * are rethrown as plain Exceptions whose message is prefixed with the method name, and methods
 * that change a record restore the Table's in-memory data when they fail.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Library;

namespace Library
{
	/// <summary>
	/// Holds one set of connection settings and builds the connection string once in the
	/// constructor; no setters exist, so MyConnect always matches the other properties. Each
	/// operation opens its own connection and closes it before returning.
	/// </summary>
	public class Database
	{
		/// <summary>
		/// Selects the provider: Local uses OleDb classes against a Jet file, Server uses SqlClient
		/// classes.
		/// </summary>
		private DataModeStore mode_store;
		/// <summary>
		/// Only affects Local connection strings, where it becomes the Jet Mode value;
		/// ConnectString ignores it for Server.
		/// </summary>
		private DataModeAccess mode_access;
		private string my_server;
		private string my_database;
		private string my_user;
		private string my_password;
        /// <summary>
        /// Built by ConnectString from the fields above. It is the connection string that every
        /// method uses except Validate, which builds its own strings for an exclusive Jet
        /// connection or for the server's master database.
        /// </summary>
        private string my_connect;

		/// <summary>
		/// Copies the settings of another instance and rebuilds the connection string from them
		/// rather than copying d.my_connect. The result is the same string, because ConnectString
		/// depends only on these six values.
		/// </summary>
		public Database(Database d)
		{
			this.mode_store = d.mode_store;
			this.mode_access = d.mode_access;
			this.my_server = d.my_server;
			this.my_database = d.my_database;
			this.my_user = d.my_user;
			this.my_password = d.my_password;

            this.my_connect = ConnectString(this.mode_store, this.mode_access, this.my_server, this.my_database, this.my_user, this.my_password);
		}

		/// <summary>
		/// Stores the settings as given and derives my_connect at once, so any connection string
		/// problem shows up only when a method later opens a connection.
		/// </summary>
		public Database
		(
			DataModeStore mode_store,
			DataModeAccess mode_access,
			string my_server,
			string my_database,
			string my_user,
			string my_password
		)
		{
			this.mode_store = mode_store;
			this.mode_access = mode_access;
			this.my_server = my_server;
			this.my_database = my_database;
			this.my_user = my_user;
			this.my_password = my_password;

            this.my_connect = ConnectString(this.mode_store, this.mode_access, this.my_server, this.my_database, this.my_user, this.my_password);
		}

		public DataModeStore ModeStore
		{
			get { return mode_store; }
		}

		public DataModeAccess ModeAccess
		{
			get { return mode_access; }
		}

		public string MyServer
		{
			get { return my_server; }
		}

		public string MyDatabase
		{
			get { return my_database; }
		}

		public string MyUser
		{
			get { return my_user; }
		}

		public string MyPassword
		{
			get { return my_password; }
		}

		public string MyConnect
		{
			get { return my_connect; }
		}

		/// <summary>
		/// Makes sure the database itself exists: for Local, the database file on disk; for Server,
		/// a database of that name in the server's catalog. When can_create is false, a missing
		/// database raises an exception instead of being created. Call it before Schema, because
		/// Schema opens my_connect and expects the database to be there.
		/// </summary>
		public void Validate(bool can_create)
		{
			try
			{
				switch (mode_store)
				{
					case DataModeStore.Local:
					{
						// With a server name the path is a UNC share built by ConnectFile; with an
						// empty server name it is my_database unchanged.
						string path = this.ConnectFile(this.my_server, this.my_database);

						if (!File.Exists(path))
						{
							if (can_create)
							{
								// The template database comes from a resource file named
								// LibDatabase.NETRes in the directory given by AssemblyInfo.RPath.
								// If that file is absent, the branch below throws.
								AssemblyInfo assemblyInfo = new AssemblyInfo();
								string dir = assemblyInfo.RPath;
								string res = dir + "LibDatabase.NETRes";

								if (File.Exists(res))
								{
									ResLoad r = new ResLoad();

									// Passes the resource file and the entry name Database.MDB
									// joined by '|' to ResLoad.Extract, which writes the entry to
									// the target path.
									r.Extract(res + "|Database.MDB", path);

                                    // A freshly extracted file gets a database password only when
                                    // my_password holds something other than whitespace. Otherwise
                                    // the file is left as extracted.
                                    if (this.my_password.Trim().Length > 0)
                                    {
										// Builds a separate connection string with Exclusive
										// access for this step, since Jet only lets the database
										// password be changed while the file is opened
										// exclusively.
										OleDbConnection c = new OleDbConnection(this.ConnectString(DataModeStore.Local, DataModeAccess.Exclusive, my_server, my_database, my_user, my_password));

										c.Open();

										OleDbTransaction t = c.BeginTransaction();

										try
										{
											// Jet syntax that sets the new password first and the
											// old one second; NULL as the old password means the
											// file had none.
											string s = "ALTER DATABASE PASSWORD " + this.my_password + " NULL";
											OleDbCommand m = new OleDbCommand(s, c, t);

											m.ExecuteNonQuery();

											t.Commit();

											c.Close();
										}
										catch
										{
											// Rolls back and closes before rethrowing, so the
											// outer catch only needs to wrap the message.
											t.Rollback();
											c.Close();

											throw;
										}
									}
								}
								else
								{
									// Creation was allowed but there is no template to copy from.
									throw new Exception("File \"" + res + "\" is missing");
								}
							}
							else
							{
								throw new Exception("Database \"" + path + "\" not found");
							}
						}
					}
					break;

					case DataModeStore.Server:
					{
						bool not_found = true;
						// Connects to the master database rather than my_database, because
						// my_database may not exist yet; the access mode plays no part in a Server
						// connection string.
						SqlConnection c = new SqlConnection(this.ConnectString(DataModeStore.Server, DataModeAccess.ReadWrite, my_server, "master", my_user, my_password));

						c.Open();

						try
						{
							// Reads every row of the server's database catalog and checks only its
							// name column.
							string q = "SELECT * FROM SYSDATABASES";
							SqlCommand m = new SqlCommand(q, c);
							SqlDataReader reader = m.ExecuteReader();

							try
							{
								while (reader.Read())
								{
									object o = reader["name"];

									// A NULL name becomes null, and Convert.ToString(null) yields
									// an empty string, so such a row never matches a non-empty
									// database name.
									if (o is System.DBNull)
									{
										o = null;
									}

									string item = string.Empty;

									try
									{
										item = Convert.ToString(o);
									}
									catch (Exception)
									{
									}

									// The third argument makes the comparison ignore case: with
									// my_database "Sales", a catalog entry "SALES" counts as found
									// and stops the scan.
									if (string.Compare(this.my_database, item, true) == 0)
									{
										not_found = false;
										break;
									}
								}

								// The reader is closed on both the normal path and the error path,
								// before the same connection is used for CREATE DATABASE.
								reader.Close();
							}
							catch
							{
								reader.Close();

								throw;
							}

							if (not_found)
							{
								if (can_create)
								{
									try
									{
										// Wraps the name in square brackets and doubles any ']'
										// inside it, so "a]b" becomes "[a]]b]" and the bracket
										// cannot end the identifier early.
										string s = "CREATE DATABASE [" + this.my_database.Replace("]", "]]") + "]";
										SqlCommand n = new SqlCommand(s, c);

										n.ExecuteNonQuery();
									}
									catch
									{
										throw;
									}
								}
								else
								{
									throw new Exception("Database \"" + this.my_database + "\" not found on server \"" + this.my_server + "\"");
								}
							}

							c.Close();
						}
						catch
						{
							c.Close();

							throw;
						}
					}
					break;
				}
			}
			catch (Exception exc)
			{
				// Only the message of the inner exception is kept; its type and stack trace are
				// dropped, so callers can tell failures apart only by message text.
				throw new Exception("Library.Database.Validate {" + exc.Message + "}");
			}
		}

		/// <summary>
		/// Brings the table named t.MyName in line with the Table definition, all inside one
		/// transaction. If the table has no columns it runs t.Schema to create it. Otherwise it
		/// compares each field from t.AllFields with the column of the same name. When can_create
		/// is false, any needed change throws instead, and the rollback leaves the database
		/// untouched.
		/// </summary>
		public void Schema(Table t, bool can_create)
		{
			try
			{
				switch (mode_store)
				{
					case DataModeStore.Local:
					{
						OleDbConnection c = new OleDbConnection(this.my_connect);

						c.Open();

						// The whole sequence (create table, add columns, alter columns) commits
						// together or is rolled back together.
						OleDbTransaction f = c.BeginTransaction();

						try
						{
							OleDbCommand m = new OleDbCommand("SELECT * FROM " + t.MyName, c, f);
							OleDbDataAdapter n = new OleDbDataAdapter(m);
							bool done = false;

							// The first pass may only create the table; the loop then reads the
							// schema again and runs the per-field pass. The loop ends only after a
							// pass that sees columns, so t.Schema must create a table that
							// FillSchema can read.
							do
							{
								DataTable d = new DataTable(t.MyName);

								try
								{
									// Reads column definitions without fetching rows. A missing
									// table makes FillSchema throw; the error is swallowed and
									// shows up as a table with zero columns.
									n.FillSchema(d, SchemaType.Source);
								}
								catch
								{
								}

								if (d.Columns.Count == 0)
								{
									if (can_create)
									{
										OleDbCommand o = new OleDbCommand(t.Schema, c, f);

										o.ExecuteNonQuery();
									}
									else
									{
										throw new Exception("Table \"" + t.MyName + "\" not found in database \"" + this.my_database + "\"");
									}
								}
								else
								{
									ArrayList fieldlist = new ArrayList();
									int i;
									int n_fieldlist;

									// AllFields fills the list the caller passes in; the list
									// starts empty here, so it holds only this table's fields.
									t.AllFields(fieldlist);

									for (i = 0, n_fieldlist = fieldlist.Count; i < n_fieldlist; i++)
									{
										Field field = (Field)fieldlist[i];
										string alter = string.Empty;

										// Column lookup by name in a DataColumnCollection ignores
										// case.
										if (d.Columns.Contains(field.MyName))
										{
											DataColumn col = d.Columns[field.MyName];

											// When Field.Valid returns true for the existing
											// column, the column is re-declared with field.Schema.
											// When it returns false, alter stays empty and the
											// column is left alone.
											if (field.Valid(col))
											{
												alter = "ALTER COLUMN";
											}
										}
										else
										{
											// A field with no matching column is added.
											alter = "ADD";
										}

										if (alter.Length > 0)
										{
											if (can_create)
											{
												// Builds statements such as "ALTER TABLE T ALTER
												// COLUMN F <field.Schema>" or "ALTER TABLE T ADD F
												// <field.Schema>", with names inserted unquoted.
												OleDbCommand o = new OleDbCommand("ALTER TABLE " + t.MyName + " " + alter + " " + field.MyName + " " + field.Schema, c, f);

												o.ExecuteNonQuery();
											}
											else
											{
												throw new Exception("Field \"" + field.MyName + "\" not found or not valid in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
											}
										}
									}

									// One pass over the fields is enough, because each needed
									// change is either executed or ends the method with an
									// exception.
									done = true;
								}
							}
							while (done == false);

							f.Commit();

							c.Close();
						}
						catch
						{
							f.Rollback();
							c.Close();

							throw;
						}
					}
					break;

					// Same steps as the Local branch, using SqlClient classes and error messages
					// that also name the server.
					case DataModeStore.Server:
					{
						SqlConnection c = new SqlConnection(this.my_connect);

						c.Open();

						SqlTransaction f = c.BeginTransaction();

						try
						{
							SqlCommand m = new SqlCommand("SELECT * FROM " + t.MyName, c, f);
							SqlDataAdapter n = new SqlDataAdapter(m);
							bool done = false;

							do
							{
								DataTable d = new DataTable(t.MyName);

								try
								{
									n.FillSchema(d, SchemaType.Source);
								}
								catch
								{
								}

								if (d.Columns.Count == 0)
								{
									if (can_create)
									{
										SqlCommand o = new SqlCommand(t.Schema, c, f);

										o.ExecuteNonQuery();
									}
									else
									{
										throw new Exception("Table \"" + t.MyName + "\" not found in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
									}
								}
								else
								{
									ArrayList fieldlist = new ArrayList();
									int i;
									int n_fieldlist;

									t.AllFields(fieldlist);

									for (i = 0, n_fieldlist = fieldlist.Count; i < n_fieldlist; i++)
									{
										Field field = (Field)fieldlist[i];
										string alter = string.Empty;

										if (d.Columns.Contains(field.MyName))
										{
											DataColumn col = d.Columns[field.MyName];

											if (field.Valid(col))
											{
												alter = "ALTER COLUMN";
											}
										}
										else
										{
											alter = "ADD";
										}

										if (alter.Length > 0)
										{
											if (can_create)
											{
												SqlCommand o = new SqlCommand("ALTER TABLE " + t.MyName + " " + alter + " " + field.MyName + " " + field.Schema, c, f);

												o.ExecuteNonQuery();
											}
											else
											{
												throw new Exception("Field \"" + field.MyName + "\" not found or not valid in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
											}
										}
									}

									done = true;
								}
							}
							while (done == false);

							f.Commit();

							c.Close();
						}
						catch
						{
							f.Rollback();
							c.Close();

							throw;
						}
					}
					break;
				}
			}
			catch (Exception exc)
			{
				// The rollback has already happened inside the branch; this wrapper only prefixes
				// the method name.
				throw new Exception("Library.Database.Schema {" + exc.Message + "}");
			}
		}

		/// <summary>
		/// Runs Insert with no TableLimit checks.
		/// </summary>
		public void Insert(Table t, object context)
		{
			ArrayList limit_list = new ArrayList();

			this.Insert(t, context, limit_list);
		}

		/// <summary>
		/// Adds a new row for t and fills it from t's current data. First it inserts a row of
		/// defaults, then selects that row back with t.WhereNew, lets t.Insert fill row 0, and
		/// writes it through the adapter. Each TableLimit query then runs inside the same
		/// transaction; if any query fails its checks, the whole insert is rolled back. On failure
		/// t's data is reset to what it was before the call.
		/// </summary>
		public void Insert(Table t, object context, ArrayList limit_list)
		{
			// Snapshot of t's data taken before anything runs, so the catch at the end can undo
			// changes that t.Insert made to t during a failed call.
			string old_data = MyXMLText.Collapse(t.MarkupOut(TableModeMarkup.Data));

			try
			{
				switch (mode_store)
				{
					case DataModeStore.Local:
					{
						OleDbConnection c = new OleDbConnection(this.my_connect);

						c.Open();

						OleDbTransaction t0 = c.BeginTransaction();

						try
						{
							// t.Defaults supplies the rest of the statement after the table name,
							// so the row exists with default values before t.Insert sets its
							// fields.
							OleDbCommand c0 = new OleDbCommand("INSERT INTO " + t.MyName + " " + t.Defaults, c, t0);

							c0.ExecuteNonQuery();

							// t.WhereNew must select the row just inserted. Row 0 of the result is
							// the one that t.Insert fills and the adapter writes back.
							OleDbCommand c1 = new OleDbCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereNew, c, t0);
							OleDbDataAdapter a1 = new OleDbDataAdapter(c1);
							// The command builder attaches itself to the adapter and generates the
							// UPDATE, INSERT and DELETE commands that a1.Update needs. Without it,
							// Update has no command for the changed row.
							OleDbCommandBuilder b1 = new OleDbCommandBuilder(a1);
							DataTable d1 = new DataTable(t.MyName);

							a1.Fill(d1);

							t.Insert(d1, 0, context);

							// Sends the row changes made by t.Insert to the database through the
							// transaction.
							a1.Update(d1);

							// Each limit is checked after the write, so its query sees the new row
							// inside the uncommitted transaction. limit.local is the Jet form of
							// the query; the Server branch uses limit.server.
							foreach (TableLimit limit in limit_list)
							{
								OleDbCommand c2 = new OleDbCommand(limit.local, c, t0);
								OleDbDataAdapter a2 = new OleDbDataAdapter(c2);
								OleDbCommandBuilder b2 = new OleDbCommandBuilder(a2);
								DataTable d2 = new DataTable(t.MyName);

								a2.Fill(d2);

								int count = d2.Rows.Count;

								// The allowed range is inclusive at both ends. With min_count 0
								// and max_count 1, a result of 2 rows throws, and the throw rolls
								// back the insert.
								if (count < limit.min_count || limit.max_count < count)
								{
									throw new Exception("Table limit failure (Count=" + count.ToString() + ", Min=" + limit.min_count.ToString() + ", Max=" + limit.max_count.ToString() + ", Query=\"" + limit.local + "\") in database \"" + this.my_database + "\"");
								}

								// A true result from TestCRC on the rows the limit query returned
								// is treated as a failure.
								if (limit.TestCRC(d2))
								{
									throw new Exception("Table limit failure (Query=\"" + limit.local + "\", CRC=\"" + limit.crc_field + "=" + limit.crc_value.ToString() + "\") in database \"" + this.my_database + "\"");
								}
							}

							// Commit is reached only after the insert, the update and every limit
							// check have all succeeded.
							t0.Commit();

							c.Close();
						}
						catch
						{
							// Rolls back the defaults row too, so a failed Insert leaves no
							// partial row behind.
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;

					case DataModeStore.Server:
					{
						SqlConnection c = new SqlConnection(this.my_connect);

						c.Open();

						SqlTransaction t0 = c.BeginTransaction();

						try
						{
							SqlCommand c0 = new SqlCommand("INSERT INTO " + t.MyName + " " + t.Defaults, c, t0);

							c0.ExecuteNonQuery();

							SqlCommand c1 = new SqlCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereNew, c, t0);
							SqlDataAdapter a1 = new SqlDataAdapter(c1);
							SqlCommandBuilder b1 = new SqlCommandBuilder(a1);
							DataTable d1 = new DataTable(t.MyName);

							a1.Fill(d1);

							t.Insert(d1, 0, context);

							a1.Update(d1);

							foreach (TableLimit limit in limit_list)
							{
								SqlCommand c2 = new SqlCommand(limit.server, c, t0);
								SqlDataAdapter a2 = new SqlDataAdapter(c2);
								SqlCommandBuilder b2 = new SqlCommandBuilder(a2);
								DataTable d2 = new DataTable(t.MyName);

								a2.Fill(d2);

								int count = d2.Rows.Count;

								if (count < limit.min_count || limit.max_count < count)
								{
									throw new Exception("Table limit failure (Count=" + count.ToString() + ", Min=" + limit.min_count.ToString() + ", Max=" + limit.max_count.ToString() + ", Query=\"" + limit.server + "\") in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
								}

								if (limit.TestCRC(d2))
								{
									throw new Exception("Table limit failure (Query=\"" + limit.server + "\", CRC=\"" + limit.crc_field + "=" + limit.crc_value.ToString() + "\") in database \"" + this.my_database + "\"");
								}
							}

							t0.Commit();

							c.Close();
						}
						catch
						{
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;
				}
			}
			catch (Exception exc)
			{
				// Puts t's data back to the snapshot taken on entry, so the caller's Table matches
				// the database, which the rollback has left unchanged.
				t.MarkupIn(TableModeMarkup.Data, old_data);

				throw new Exception("Library.Database.Insert {" + exc.Message + "}");
			}
		}

		/// <summary>
		/// Runs Delete with no TableLimit checks.
		/// </summary>
		public Crash Delete(Table t, object context, long crc_replace)
		{
			ArrayList limit_list = new ArrayList();

			return this.Delete(t, context, crc_replace, limit_list);
		}

		/// <summary>
		/// Finds the single row that t.WhereThis matches and lets t.Delete change it in memory,
		/// given crc_replace. A returned Crash means the row is not written; no limits are checked,
		/// and the Crash goes back to the caller. With no Crash, the row is written and the limits
		/// are checked before commit. Zero rows or more than one row matched is an error.
		/// </summary>
		public Crash Delete(Table t, object context, long crc_replace, ArrayList limit_list)
		{
			string old_data = MyXMLText.Collapse(t.MarkupOut(TableModeMarkup.Data));
			Crash crash = null;

			try
			{
				switch (mode_store)
				{
					case DataModeStore.Local:
					{
						OleDbConnection c = new OleDbConnection(this.my_connect);

						c.Open();

						OleDbTransaction t0 = c.BeginTransaction();

						try
						{
							// t.WhereThis identifies t's current record; the same clause is used
							// by Undelete, Read, Write, Update, Log, Sync and Copy.
							OleDbCommand c0 = new OleDbCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c, t0);
							OleDbDataAdapter a0 = new OleDbDataAdapter(c0);
							OleDbCommandBuilder b0 = new OleDbCommandBuilder(a0);
							DataTable d0 = new DataTable(t.MyName);

							a0.Fill(d0);

							// Both checks require exactly one matching row: 0 rows means the
							// record is gone, and 2 or more means WhereThis is not unique.
							if (d0.Rows.Count == 0)
							{
								throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
							}

							if (1 < d0.Rows.Count)
							{
								throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
							}

							// t.Delete receives the DataTable and row index 0, not the connection;
							// the database changes only through a0.Update below.
							crash = t.Delete(d0, 0, context, crc_replace);

							// A non-null Crash skips both the update and the limit checks.
							if (crash == null)
							{
								a0.Update(d0);

								foreach (TableLimit limit in limit_list)
								{
									OleDbCommand c1 = new OleDbCommand(limit.local, c, t0);
									OleDbDataAdapter a1 = new OleDbDataAdapter(c1);
									OleDbCommandBuilder b1 = new OleDbCommandBuilder(a1);
									DataTable d1 = new DataTable(t.MyName);

									a1.Fill(d1);

									int count = d1.Rows.Count;

									if (count < limit.min_count || limit.max_count < count)
									{
										throw new Exception("Table limit failure (Count=" + count.ToString() + ", Min=" + limit.min_count.ToString() + ", Max=" + limit.max_count.ToString() + ", Query=\"" + limit.local + "\") in database \"" + this.my_database + "\"");
									}

									if (limit.TestCRC(d1))
									{
										throw new Exception("Table limit failure (Query=\"" + limit.local + "\", CRC=\"" + limit.crc_field + "=" + limit.crc_value.ToString() + "\") in database \"" + this.my_database + "\"");
									}
								}
							}

							// Also reached when t.Delete returned a Crash. Because only SELECTs
							// ran in that case, committing changes nothing in the database.
							t0.Commit();

							c.Close();
						}
						catch
						{
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;

					case DataModeStore.Server:
					{
						SqlConnection c = new SqlConnection(this.my_connect);

						c.Open();

						SqlTransaction t0 = c.BeginTransaction();

						try
						{
							SqlCommand c0 = new SqlCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c, t0);
							SqlDataAdapter a0 = new SqlDataAdapter(c0);
							SqlCommandBuilder b0 = new SqlCommandBuilder(a0);
							DataTable d0 = new DataTable(t.MyName);

							a0.Fill(d0);

							if (d0.Rows.Count == 0)
							{
								throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
							}

							if (1 < d0.Rows.Count)
							{
								throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
							}

							crash = t.Delete(d0, 0, context, crc_replace);

							if (crash == null)
							{
								a0.Update(d0);

								foreach (TableLimit limit in limit_list)
								{
									SqlCommand c1 = new SqlCommand(limit.server, c, t0);
									SqlDataAdapter a1 = new SqlDataAdapter(c1);
									SqlCommandBuilder b1 = new SqlCommandBuilder(a1);
									DataTable d1 = new DataTable(t.MyName);

									a1.Fill(d1);

									int count = d1.Rows.Count;

									if (count < limit.min_count || limit.max_count < count)
									{
										throw new Exception("Table limit failure (Count=" + count.ToString() + ", Min=" + limit.min_count.ToString() + ", Max=" + limit.max_count.ToString() + ", Query=\"" + limit.server + "\") in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
									}

									if (limit.TestCRC(d1))
									{
										throw new Exception("Table limit failure (Query=\"" + limit.server + "\", CRC=\"" + limit.crc_field + "=" + limit.crc_value.ToString() + "\") in database \"" + this.my_database + "\"");
									}
								}
							}

							t0.Commit();

							c.Close();
						}
						catch
						{
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;
				}
			}
			catch (Exception exc)
			{
				// Restores t's data to the snapshot taken on entry, then rethrows with the method
				// name prefixed.
				t.MarkupIn(TableModeMarkup.Data, old_data);

				throw new Exception("Library.Database.Delete {" + exc.Message + "}");
			}

			return crash;
		}

		/// <summary>
		/// Runs Undelete with no TableLimit checks.
		/// </summary>
		public Crash Undelete(Table t, object context, long crc_replace)
		{
			ArrayList limit_list = new ArrayList();

			return this.Undelete(t, context, crc_replace, limit_list);
		}

		/// <summary>
		/// Same flow as Delete, except that t.Undelete decides the change to row 0 and whether to
		/// return a Crash.
		/// </summary>
		public Crash Undelete(Table t, object context, long crc_replace, ArrayList limit_list)
		{
			string old_data = MyXMLText.Collapse(t.MarkupOut(TableModeMarkup.Data));
			Crash crash = null;

			try
			{
				switch (mode_store)
				{
					case DataModeStore.Local:
					{
						OleDbConnection c = new OleDbConnection(this.my_connect);

						c.Open();

						OleDbTransaction t0 = c.BeginTransaction();

						try
						{
							OleDbCommand c0 = new OleDbCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c, t0);
							OleDbDataAdapter a0 = new OleDbDataAdapter(c0);
							OleDbCommandBuilder b0 = new OleDbCommandBuilder(a0);
							DataTable d0 = new DataTable(t.MyName);

							a0.Fill(d0);

							if (d0.Rows.Count == 0)
							{
								throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
							}

							if (1 < d0.Rows.Count)
							{
								throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
							}

							// A Crash here means the row is not written and the limits are not
							// checked, but the empty transaction is still committed.
							crash = t.Undelete(d0, 0, context, crc_replace);

							if (crash == null)
							{
								a0.Update(d0);

								foreach (TableLimit limit in limit_list)
								{
									OleDbCommand c1 = new OleDbCommand(limit.local, c, t0);
									OleDbDataAdapter a1 = new OleDbDataAdapter(c1);
									OleDbCommandBuilder b1 = new OleDbCommandBuilder(a1);
									DataTable d1 = new DataTable(t.MyName);

									a1.Fill(d1);

									int count = d1.Rows.Count;

									if (count < limit.min_count || limit.max_count < count)
									{
										throw new Exception("Table limit failure (Count=" + count.ToString() + ", Min=" + limit.min_count.ToString() + ", Max=" + limit.max_count.ToString() + ", Query=\"" + limit.local + "\") in database \"" + this.my_database + "\"");
									}

									if (limit.TestCRC(d1))
									{
										throw new Exception("Table limit failure (Query=\"" + limit.local + "\", CRC=\"" + limit.crc_field + "=" + limit.crc_value.ToString() + "\") in database \"" + this.my_database + "\"");
									}
								}
							}

							t0.Commit();

							c.Close();
						}
						catch
						{
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;

					case DataModeStore.Server:
					{
						SqlConnection c = new SqlConnection(this.my_connect);

						c.Open();

						SqlTransaction t0 = c.BeginTransaction();

						try
						{
							SqlCommand c0 = new SqlCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c, t0);
							SqlDataAdapter a0 = new SqlDataAdapter(c0);
							SqlCommandBuilder b0 = new SqlCommandBuilder(a0);
							DataTable d0 = new DataTable(t.MyName);

							a0.Fill(d0);

							if (d0.Rows.Count == 0)
							{
								throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
							}

							if (1 < d0.Rows.Count)
							{
								throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
							}

							crash = t.Undelete(d0, 0, context, crc_replace);

							if (crash == null)
							{
								a0.Update(d0);

								foreach (TableLimit limit in limit_list)
								{
									SqlCommand c1 = new SqlCommand(limit.server, c, t0);
									SqlDataAdapter a1 = new SqlDataAdapter(c1);
									SqlCommandBuilder b1 = new SqlCommandBuilder(a1);
									DataTable d1 = new DataTable(t.MyName);

									a1.Fill(d1);

									int count = d1.Rows.Count;

									if (count < limit.min_count || limit.max_count < count)
									{
										throw new Exception("Table limit failure (Count=" + count.ToString() + ", Min=" + limit.min_count.ToString() + ", Max=" + limit.max_count.ToString() + ", Query=\"" + limit.server + "\") in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
									}

									if (limit.TestCRC(d1))
									{
										throw new Exception("Table limit failure (Query=\"" + limit.server + "\", CRC=\"" + limit.crc_field + "=" + limit.crc_value.ToString() + "\") in database \"" + this.my_database + "\"");
									}
								}
							}

							t0.Commit();

							c.Close();
						}
						catch
						{
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;
				}
			}
			catch (Exception exc)
			{
				t.MarkupIn(TableModeMarkup.Data, old_data);

				throw new Exception("Library.Database.Undelete {" + exc.Message + "}");
			}

			return crash;
		}

		/// <summary>
		/// Loads t's current record from the database into t. This is a read only, so no
		/// transaction is used and t's data is not restored on failure.
		/// </summary>
		public void Read(Table t)
		{
			try
			{
				switch (mode_store)
				{
					case DataModeStore.Local:
					{
						OleDbConnection c = new OleDbConnection(this.my_connect);
						c.Open();

						// Runs outside a transaction. The command builder is created the same way
						// as in the writing methods, but Update is never called here.
						OleDbCommand c0 = new OleDbCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c);
						OleDbDataAdapter a0 = new OleDbDataAdapter(c0);
						OleDbCommandBuilder b0 = new OleDbCommandBuilder(a0);
						DataTable d0 = new DataTable(t.MyName);

						a0.Fill(d0);

						if (d0.Rows.Count == 0)
						{
							throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
						}

						if (1 < d0.Rows.Count)
						{
							throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
						}

						// Exactly one row has been confirmed above, so index 0 is that record.
						t.Read(d0, 0);

						c.Close();
					}
					break;

					case DataModeStore.Server:
					{
						SqlConnection c = new SqlConnection(this.my_connect);
						c.Open();

						SqlCommand c0 = new SqlCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c);
						SqlDataAdapter a0 = new SqlDataAdapter(c0);
						SqlCommandBuilder b0 = new SqlCommandBuilder(a0);
						DataTable d0 = new DataTable(t.MyName);

						a0.Fill(d0);

						if (d0.Rows.Count == 0)
						{
							throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
						}

						if (1 < d0.Rows.Count)
						{
							throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
						}

						t.Read(d0, 0);

						c.Close();
					}
					break;
				}
			}
			catch (Exception exc)
			{
				throw new Exception("Library.Database.Read {" + exc.Message + "}");
			}
		}

		/// <summary>
		/// Runs Write with no TableLimit checks.
		/// </summary>
		public Crash Write(Table t, object context, long crc_replace)
		{
			ArrayList limit_list = new ArrayList();

			return this.Write(t, context, crc_replace, limit_list);
		}

		/// <summary>
		/// Same flow as Delete, with t.Write deciding how row 0 changes and whether a Crash stops
		/// the write.
		/// </summary>
		public Crash Write(Table t, object context, long crc_replace, ArrayList limit_list)
		{
			string old_data = MyXMLText.Collapse(t.MarkupOut(TableModeMarkup.Data));
			Crash crash = null;
			
			try
			{
				switch (mode_store)
				{
					case DataModeStore.Local:
					{
						OleDbConnection c = new OleDbConnection(this.my_connect);
						c.Open();

						OleDbTransaction t0 = c.BeginTransaction();

						try
						{
							OleDbCommand c0 = new OleDbCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c, t0);
							OleDbDataAdapter a0 = new OleDbDataAdapter(c0);
							OleDbCommandBuilder b0 = new OleDbCommandBuilder(a0);
							DataTable d0 = new DataTable(t.MyName);

							a0.Fill(d0);

							if (d0.Rows.Count == 0)
							{
								throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
							}

							if (1 < d0.Rows.Count)
							{
								throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
							}

							// crc_replace is passed through unchanged; this class never reads its
							// value.
							crash = t.Write(d0, 0, context, crc_replace);

							if (crash == null)
							{
								a0.Update(d0);

								foreach (TableLimit limit in limit_list)
								{
									OleDbCommand c1 = new OleDbCommand(limit.local, c, t0);
									OleDbDataAdapter a1 = new OleDbDataAdapter(c1);
									OleDbCommandBuilder b1 = new OleDbCommandBuilder(a1);
									DataTable d1 = new DataTable(t.MyName);

									a1.Fill(d1);

									int count = d1.Rows.Count;

									if (count < limit.min_count || limit.max_count < count)
									{
										throw new Exception("Table limit failure (Count=" + count.ToString() + ", Min=" + limit.min_count.ToString() + ", Max=" + limit.max_count.ToString() + ", Query=\"" + limit.local + "\") in database \"" + this.my_database + "\"");
									}

									if (limit.TestCRC(d1))
									{
										throw new Exception("Table limit failure (Query=\"" + limit.local + "\", CRC=\"" + limit.crc_field + "=" + limit.crc_value.ToString() + "\") in database \"" + this.my_database + "\"");
									}
								}
							}

							t0.Commit();

							c.Close();
						}
						catch
						{
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;

					case DataModeStore.Server:
					{
						SqlConnection c = new SqlConnection(this.my_connect);
						c.Open();

						SqlTransaction t0 = c.BeginTransaction();

						try
						{
							SqlCommand c0 = new SqlCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c, t0);
							SqlDataAdapter a0 = new SqlDataAdapter(c0);
							SqlCommandBuilder b0 = new SqlCommandBuilder(a0);
							DataTable d0 = new DataTable(t.MyName);

							a0.Fill(d0);

							if (d0.Rows.Count == 0)
							{
								throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
							}

							if (1 < d0.Rows.Count)
							{
								throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
							}

							crash = t.Write(d0, 0, context, crc_replace);

							if (crash == null)
							{
								a0.Update(d0);

								foreach (TableLimit limit in limit_list)
								{
									SqlCommand c1 = new SqlCommand(limit.server, c, t0);
									SqlDataAdapter a1 = new SqlDataAdapter(c1);
									SqlCommandBuilder b1 = new SqlCommandBuilder(a1);
									DataTable d1 = new DataTable(t.MyName);

									a1.Fill(d1);

									int count = d1.Rows.Count;

									if (count < limit.min_count || limit.max_count < count)
									{
										throw new Exception("Table limit failure (Count=" + count.ToString() + ", Min=" + limit.min_count.ToString() + ", Max=" + limit.max_count.ToString() + ", Query=\"" + limit.server + "\") in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
									}

									if (limit.TestCRC(d1))
									{
										throw new Exception("Table limit failure (Query=\"" + limit.server + "\", CRC=\"" + limit.crc_field + "=" + limit.crc_value.ToString() + "\") in database \"" + this.my_database + "\"");
									}
								}
							}

							t0.Commit();

							c.Close();
						}
						catch
						{
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;
				}
			}
			catch (Exception exc)
			{
				t.MarkupIn(TableModeMarkup.Data, old_data);

				throw new Exception("Library.Database.Write {" + exc.Message + "}");
			}

			return crash;
		}

		/// <summary>
		/// Runs Update with no TableLimit checks.
		/// </summary>
		public Crash Update(Table t, object context, long crc_replace)
		{
			ArrayList limit_list = new ArrayList();

			return this.Update(t, context, crc_replace, limit_list);
		}

		/// <summary>
		/// Same flow as Write, with t.Update changing row 0. A non-null Crash skips the write and
		/// the limit checks.
		/// </summary>
		public Crash Update(Table t, object context, long crc_replace, ArrayList limit_list)
		{
			string old_data = MyXMLText.Collapse(t.MarkupOut(TableModeMarkup.Data));
			Crash crash = null;
			
			try
			{
				switch (mode_store)
				{
					case DataModeStore.Local:
					{
						OleDbConnection c = new OleDbConnection(this.my_connect);
						c.Open();

						OleDbTransaction t0 = c.BeginTransaction();

						try
						{
							OleDbCommand c0 = new OleDbCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c, t0);
							OleDbDataAdapter a0 = new OleDbDataAdapter(c0);
							OleDbCommandBuilder b0 = new OleDbCommandBuilder(a0);
							DataTable d0 = new DataTable(t.MyName);

							a0.Fill(d0);

							if (d0.Rows.Count == 0)
							{
								throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
							}

							if (1 < d0.Rows.Count)
							{
								throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
							}

							// The call reads and changes the one matched row, and a0.Update below
							// writes whatever it changed.
							crash = t.Update(d0, 0, context, crc_replace);

							if (crash == null)
							{
								a0.Update(d0);

								foreach (TableLimit limit in limit_list)
								{
									OleDbCommand c1 = new OleDbCommand(limit.local, c, t0);
									OleDbDataAdapter a1 = new OleDbDataAdapter(c1);
									OleDbCommandBuilder b1 = new OleDbCommandBuilder(a1);
									DataTable d1 = new DataTable(t.MyName);

									a1.Fill(d1);

									int count = d1.Rows.Count;

									if (count < limit.min_count || limit.max_count < count)
									{
										throw new Exception("Table limit failure (Count=" + count.ToString() + ", Min=" + limit.min_count.ToString() + ", Max=" + limit.max_count.ToString() + ", Query=\"" + limit.local + "\") in database \"" + this.my_database + "\"");
									}

									if (limit.TestCRC(d1))
									{
										throw new Exception("Table limit failure (Query=\"" + limit.local + "\", CRC=\"" + limit.crc_field + "=" + limit.crc_value.ToString() + "\") in database \"" + this.my_database + "\"");
									}
								}
							}

							t0.Commit();

							c.Close();
						}
						catch
						{
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;

					case DataModeStore.Server:
					{
						SqlConnection c = new SqlConnection(this.my_connect);
						c.Open();

						SqlTransaction t0 = c.BeginTransaction();

						try
						{
							SqlCommand c0 = new SqlCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c, t0);
							SqlDataAdapter a0 = new SqlDataAdapter(c0);
							SqlCommandBuilder b0 = new SqlCommandBuilder(a0);
							DataTable d0 = new DataTable(t.MyName);

							a0.Fill(d0);

							if (d0.Rows.Count == 0)
							{
								throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
							}

							if (1 < d0.Rows.Count)
							{
								throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
							}

							crash = t.Update(d0, 0, context, crc_replace);

							if (crash == null)
							{
								a0.Update(d0);

								foreach (TableLimit limit in limit_list)
								{
									SqlCommand c1 = new SqlCommand(limit.server, c, t0);
									SqlDataAdapter a1 = new SqlDataAdapter(c1);
									SqlCommandBuilder b1 = new SqlCommandBuilder(a1);
									DataTable d1 = new DataTable(t.MyName);

									a1.Fill(d1);

									int count = d1.Rows.Count;

									if (count < limit.min_count || limit.max_count < count)
									{
										throw new Exception("Table limit failure (Count=" + count.ToString() + ", Min=" + limit.min_count.ToString() + ", Max=" + limit.max_count.ToString() + ", Query=\"" + limit.server + "\") in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
									}

									if (limit.TestCRC(d1))
									{
										throw new Exception("Table limit failure (Query=\"" + limit.server + "\", CRC=\"" + limit.crc_field + "=" + limit.crc_value.ToString() + "\") in database \"" + this.my_database + "\"");
									}
								}
							}

							t0.Commit();

							c.Close();
						}
						catch
						{
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;
				}
			}
			catch (Exception exc)
			{
				t.MarkupIn(TableModeMarkup.Data, old_data);

				throw new Exception("Library.Database.Update {" + exc.Message + "}");
			}

			return crash;
		}

		/// <summary>
		/// Lets t.Log change the single row that WhereThis matches and writes it back in a
		/// transaction. Unlike Write, no Crash can stop the write and no limits are checked.
		/// </summary>
		public void Log(Table t, object context)
		{
			string old_data = MyXMLText.Collapse(t.MarkupOut(TableModeMarkup.Data));
			
			try
			{
				switch (mode_store)
				{
					case DataModeStore.Local:
					{
						OleDbConnection c = new OleDbConnection(this.my_connect);
						c.Open();

						OleDbTransaction t0 = c.BeginTransaction();

						try
						{
							OleDbCommand c0 = new OleDbCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c, t0);
							OleDbDataAdapter a0 = new OleDbDataAdapter(c0);
							OleDbCommandBuilder b0 = new OleDbCommandBuilder(a0);
							DataTable d0 = new DataTable(t.MyName);

							a0.Fill(d0);

							if (d0.Rows.Count == 0)
							{
								throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
							}

							if (1 < d0.Rows.Count)
							{
								throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
							}

							// Any exception from t.Log or from the update rolls back the
							// transaction and resets t's data to the snapshot.
							t.Log(d0, 0, context);

							a0.Update(d0);

							t0.Commit();

							c.Close();
						}
						catch
						{
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;

					case DataModeStore.Server:
					{
						SqlConnection c = new SqlConnection(this.my_connect);
						c.Open();

						SqlTransaction t0 = c.BeginTransaction();

						try
						{
							SqlCommand c0 = new SqlCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c, t0);
							SqlDataAdapter a0 = new SqlDataAdapter(c0);
							SqlCommandBuilder b0 = new SqlCommandBuilder(a0);
							DataTable d0 = new DataTable(t.MyName);

							a0.Fill(d0);

							if (d0.Rows.Count == 0)
							{
								throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
							}

							if (1 < d0.Rows.Count)
							{
								throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
							}

							t.Log(d0, 0, context);

							a0.Update(d0);

							t0.Commit();

							c.Close();
						}
						catch
						{
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;
				}
			}
			catch (Exception exc)
			{
				t.MarkupIn(TableModeMarkup.Data, old_data);

				throw new Exception("Library.Database.Log {" + exc.Message + "}");
			}
		}

		/// <summary>
		/// Compares t against its stored record without writing anything. It returns whatever Crash
		/// t.Sync produces, null when t.Sync reports none.
		/// </summary>
		public Crash Sync(Table t)
		{
			Crash crash = null;

			try
			{
				switch (mode_store)
				{
					case DataModeStore.Local:
					{
						OleDbConnection c = new OleDbConnection(this.my_connect);
						c.Open();

						OleDbCommand c0 = new OleDbCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c);
						OleDbDataAdapter a0 = new OleDbDataAdapter(c0);
						OleDbCommandBuilder b0 = new OleDbCommandBuilder(a0);
						DataTable d0 = new DataTable(t.MyName);

						a0.Fill(d0);

						if (d0.Rows.Count == 0)
						{
							throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
						}

						if (1 < d0.Rows.Count)
						{
							throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
						}

						// No command runs after the SELECT, so the database is never changed by
						// this method.
						crash = t.Sync(d0, 0);

						c.Close();
					}
					break;

					case DataModeStore.Server:
					{
						SqlConnection c = new SqlConnection(this.my_connect);
						c.Open();

						SqlCommand c0 = new SqlCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c);
						SqlDataAdapter a0 = new SqlDataAdapter(c0);
						SqlCommandBuilder b0 = new SqlCommandBuilder(a0);
						DataTable d0 = new DataTable(t.MyName);

						a0.Fill(d0);

						if (d0.Rows.Count == 0)
						{
							throw new Exception("Cannot find record \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
						}

						if (1 < d0.Rows.Count)
						{
							throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
						}

						crash = t.Sync(d0, 0);

						c.Close();
					}
					break;
				}
			}
			catch (Exception exc)
			{
				throw new Exception("Library.Database.Sync {" + exc.Message + "}");
			}

			return crash;
		}

		/// <summary>
		/// Writes t's data over its record, creating the record first when WhereThis matches
		/// nothing. t's data is not snapshotted, so it is not restored if the call fails.
		/// </summary>
		public Crash Copy(Table t, long crc_replace)
		{
			Crash crash = null;

			try
			{
				switch (mode_store)
				{
					case DataModeStore.Local:
					{
						OleDbConnection c = new OleDbConnection(this.my_connect);
						c.Open();

						OleDbTransaction t0 = c.BeginTransaction();

						try
						{
							OleDbCommand c0 = new OleDbCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c, t0);
							OleDbDataAdapter a0 = new OleDbDataAdapter(c0);
							OleDbCommandBuilder b0 = new OleDbCommandBuilder(a0);
							bool done = false;

							// When no row exists, a defaults row is inserted and the loop selects
							// again. It ends only once the select returns a row, so t.Defaults
							// must produce a row that t.WhereThis matches.
							do
							{
								DataTable d0 = new DataTable(t.MyName);

								a0.Fill(d0);

								if (d0.Rows.Count == 0)
								{
									// The insert is part of the transaction, so it is rolled back
									// if a later step throws.
									OleDbCommand c1 = new OleDbCommand("INSERT INTO " + t.MyName + " " + t.Defaults, c, t0);

									c1.ExecuteNonQuery();
								}
								else
								{
									if (1 < d0.Rows.Count)
									{
										throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\"");
									}

									// With a Crash the row is not written, but a defaults row
									// inserted in an earlier pass still commits below.
									crash = t.Copy(d0, 0, crc_replace);

									if (crash == null)
									{
										a0.Update(d0);
									}

									done = true;
								}
							}
							while (done == false);

							// Commits both the possible defaults insert and the copied values.
							t0.Commit();

							c.Close();
						}
						catch
						{
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;

					case DataModeStore.Server:
					{
						SqlConnection c = new SqlConnection(this.my_connect);
						c.Open();

						SqlTransaction t0 = c.BeginTransaction();

						try
						{
							SqlCommand c0 = new SqlCommand("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis, c, t0);
							SqlDataAdapter a0 = new SqlDataAdapter(c0);
							SqlCommandBuilder b0 = new SqlCommandBuilder(a0);
							bool done = false;

							do
							{
								DataTable d0 = new DataTable(t.MyName);

								a0.Fill(d0);

								if (d0.Rows.Count == 0)
								{
									SqlCommand c1 = new SqlCommand("INSERT INTO " + t.MyName + " " + t.Defaults, c, t0);

									c1.ExecuteNonQuery();
								}
								else
								{
									if (1 < d0.Rows.Count)
									{
										throw new Exception("Multiple records \"" + t.WhereThis + "\" in table \"" + t.MyName + "\" in database \"" + this.my_database + "\" on server \"" + this.my_server + "\"");
									}

									crash = t.Copy(d0, 0, crc_replace);

									if (crash == null)
									{
										a0.Update(d0);
									}

									done = true;
								}
							}
							while (done == false);

							t0.Commit();

							c.Close();
						}
						catch
						{
							t0.Rollback();
							c.Close();

							throw;
						}
					}
					break;
				}
			}
			catch (Exception exc)
			{
				throw new Exception("Library.Database.Copy {" + exc.Message + "}");
			}

			return crash;
		}

		/// <summary>
		/// Wraps a single query into a one-item list. QueryItem builds the SQL from the table, the
		/// where clause and the order.
		/// </summary>
		public ArrayList Query(Table t, string where, string order)
		{
			QueryItem q = new QueryItem(t, where, order);
			ArrayList q_list = new ArrayList();

			q_list.Add(q);

			return this.Query(q_list);
		}

		/// <summary>
		/// Runs each QueryItem and collects one Table per result row into a single list, in item
		/// order and then row order. Each row is read into a fresh clone of the item's Table. The
		/// first failing item throws, so the caller gets no partial list.
		/// </summary>
		public ArrayList Query(ArrayList q_list)
		{
			ArrayList a_list = new ArrayList();

			foreach (QueryItem q in q_list)
			{
				try
				{
					switch (mode_store)
					{
						case DataModeStore.Local:
						{
							// Each item opens and closes its own connection, with no transaction
							// across items.
							OleDbConnection c = new OleDbConnection(this.my_connect);
							c.Open();

							// q.local holds the Jet form of the statement; the Server branch uses
							// q.server.
							OleDbCommand c0 = new OleDbCommand(q.local, c);
							OleDbDataAdapter a0 = new OleDbDataAdapter(c0);
							OleDbCommandBuilder b0 = new OleDbCommandBuilder(a0);
							DataTable d0 = new DataTable(q.t.MyName);

							a0.Fill(d0);

							int i;
							int n_d0 = d0.Rows.Count;

							for (i = 0; i < n_d0; i++)
							{
								// The clone gives each result row its own Table, so the template
								// q.t itself is not overwritten by Read.
								Table t = q.t.Clone(false);

								t.Read(d0, i);

								// QueryItem.Trim is applied to every clone after it is read and
								// before it is added to the result.
								q.Trim(t);

								a_list.Add(t);
							}

							c.Close();
						}
						break;

						case DataModeStore.Server:
						{
							SqlConnection c = new SqlConnection(this.my_connect);
							c.Open();

							SqlCommand c0 = new SqlCommand(q.server, c);
							SqlDataAdapter a0 = new SqlDataAdapter(c0);
							SqlCommandBuilder b0 = new SqlCommandBuilder(a0);
							DataTable d0 = new DataTable(q.t.MyName);

							a0.Fill(d0);

							int i;
							int n_d0 = d0.Rows.Count;

							for (i = 0; i < n_d0; i++)
							{
								Table t = q.t.Clone(false);

								t.Read(d0, i);

								q.Trim(t);

								a_list.Add(t);
							}

							c.Close();
						}
						break;
					}
				}
				catch (Exception exc)
				{
					throw new Exception("Library.Database.Query {" + exc.Message + "}");
				}
			}

			return a_list;
		}

		/// <summary>
		/// Wraps a single request into a one-item list; the result is a list of strings, one per
		/// row.
		/// </summary>
		public ArrayList List(string table_name, string key_field, string[] field_name, string where, string order)
		{
			ListItem l = new ListItem(table_name, key_field, field_name, where, order);
			ArrayList l_list = new ArrayList();

			l_list.Add(l);

			return this.List(l_list);
		}

		/// <summary>
		/// Returns one tab-separated string per row: the key value first, then one value per entry
		/// of field_name, in the order given. A field name starting with "$" turns its value into
		/// the Base64 form of its UTF-8 bytes. A name starting with "#" replaces its value with
		/// Table.GetCRC32 of the text. Items are read in list order and their lines are appended to
		/// one list.
		/// </summary>
		public ArrayList List(ArrayList l_list)
		{
			ArrayList a_list = new ArrayList();

			foreach (ListItem l in l_list)
			{
				// The prefixes are checked in this order, so "$#" applies both transforms, Base64
				// first and then CRC. With "#$name", only "#" is removed and a column called
				// "$name" is looked up.
				string md5_flag = "$";
				string crc_flag = "#";
				// Builds the column list with the prefixes removed: key "ID" and field_name {"A",
				// "$B", "#C"} give "ID, A, B, C".
				string fields = l.key_field;
				int i;
				int n_items = l.field_name.Length;

				for (i = 0; i < n_items; i++)
				{
					string item = l.field_name[i];

					if (item.StartsWith(md5_flag))
					{
						item = item.Substring(md5_flag.Length);
					}

					if (item.StartsWith(crc_flag))
					{
						item = item.Substring(crc_flag.Length);
					}

					fields += ", " + item;
				}

				try
				{
					switch (mode_store)
					{
						case DataModeStore.Local:
						{
							OleDbConnection c = new OleDbConnection(this.my_connect);
							c.Open();

							try
							{
								// SQLSelect.Local builds the Jet form of the SELECT from the
								// table, the column list, the where clause and the order; the
								// Server branch uses SQLSelect.Server.
								OleDbCommand c0 = new OleDbCommand(SQLSelect.Local(l.table_name, fields, l.where, l.order), c);
								OleDbDataReader r0 = c0.ExecuteReader();

								try
								{
									while (r0.Read())
									{
										string line = string.Empty;

										// The key comes first in each line, with no tab before it.
										line += Field.ObjectText(Field.ObjectIn(r0[l.key_field]));

										for (i = 0; i < n_items; i++)
										{
											bool use_md5 = false;
											bool use_crc = false;
											string item = l.field_name[i];

											// The prefixes are stripped again here because the
											// reader needs the plain column name to fetch each
											// value.
											if (item.StartsWith(md5_flag))
											{
												item = item.Substring(md5_flag.Length);
												use_md5 = true;
											}

											if (item.StartsWith(crc_flag))
											{
												item = item.Substring(crc_flag.Length);
												use_crc = true;
											}

											string value = Field.ObjectText(Field.ObjectIn(r0[item]));

											if (use_md5)
											{
												// An empty value stays empty instead of being
												// encoded.
												if (0 < value.Length)
												{
													value = Convert.ToBase64String(new UTF8Encoding().GetBytes(value));
												}
											}

											if (use_crc)
											{
												// Applied even to an empty value, and after the
												// Base64 step when both prefixes are present.
												value = Table.GetCRC32(value).ToString();
											}

											// Each value is preceded by a tab, so a row with key 7
											// and values "x" and "y" becomes "7\tx\ty".
											line += "\t" + value;
										}

										a_list.Add(line);
									}

									r0.Close();
								}
								catch
								{
									r0.Close();

									throw;
								}

								c.Close();
							}
							catch
							{
								c.Close();

								throw;
							}
						}
						break;

						case DataModeStore.Server:
						{
							SqlConnection c = new SqlConnection(this.my_connect);
							c.Open();

							try
							{
								// Same per-row formatting as the Local branch, reading through a
								// SqlDataReader.
								SqlCommand c0 = new SqlCommand(SQLSelect.Server(l.table_name, fields, l.where, l.order), c);
								SqlDataReader r0 = c0.ExecuteReader();

								try
								{
									while (r0.Read())
									{
										string line = string.Empty;

										line += Field.ObjectText(Field.ObjectIn(r0[l.key_field]));

										for (i = 0; i < n_items; i++)
										{
											bool use_md5 = false;
											bool use_crc = false;
											string item = l.field_name[i];

											if (item.StartsWith(md5_flag))
											{
												item = item.Substring(md5_flag.Length);
												use_md5 = true;
											}

											if (item.StartsWith(crc_flag))
											{
												item = item.Substring(crc_flag.Length);
												use_crc = true;
											}

											string value = Field.ObjectText(Field.ObjectIn(r0[item]));

											if (use_md5)
											{
												if (0 < value.Length)
												{
													value = Convert.ToBase64String(new UTF8Encoding().GetBytes(value));
												}
											}

											if (use_crc)
											{
												value = Table.GetCRC32(value).ToString();
											}

											line += "\t" + value;
										}

										a_list.Add(line);
									}

									r0.Close();
								}
								catch
								{
									r0.Close();

									throw;
								}

								c.Close();
							}
							catch
							{
								c.Close();

								throw;
							}
						}
						break;
					}
				}
				catch (Exception exc)
				{
					throw new Exception("Library.Database.List {" + exc.Message + "}");
				}
			}

			return a_list;
		}

		/// <summary>
		/// Counts with an empty where clause, passed on to CountItem.
		/// </summary>
		public int Count(string table_name, string key_field)
		{
			return this.Count(table_name, key_field, string.Empty);
		}

		public int Count(string table_name, string key_field, string where)
		{
			CountItem c = new CountItem(table_name, key_field, where);
			ArrayList c_list = new ArrayList();

			c_list.Add(c);

			return this.Count(c_list);
		}

		/// <summary>
		/// Runs each CountItem query, stores its row count back into that item, and returns the sum
		/// over all items. An empty list returns 0.
		/// </summary>
		public int Count(ArrayList c_list)
		{
			int total = 0;

			foreach (CountItem c in c_list)
			{
				try
				{
					switch (mode_store)
					{
						case DataModeStore.Local:
						{
							OleDbConnection c0 = new OleDbConnection(this.my_connect);
							c0.Open();

							OleDbCommand c1 = new OleDbCommand(c.local, c0);
							OleDbDataAdapter a1 = new OleDbDataAdapter(c1);
							OleDbCommandBuilder b1 = new OleDbCommandBuilder(a1);
							DataTable d1 = new DataTable(c.table_name);

							// The count comes from loading every row the query returns into a
							// DataTable, not from a SQL COUNT.
							a1.Fill(d1);

							// The per-item count stays in the caller's CountItem objects after the
							// call.
							c.count = d1.Rows.Count;

							c0.Close();
						}
						break;

						case DataModeStore.Server:
						{
							SqlConnection c0 = new SqlConnection(this.my_connect);
							c0.Open();

							SqlCommand c1 = new SqlCommand(c.server, c0);
							SqlDataAdapter a1 = new SqlDataAdapter(c1);
							SqlCommandBuilder b1 = new SqlCommandBuilder(a1);
							DataTable d1 = new DataTable(c.table_name);

							a1.Fill(d1);

							c.count = d1.Rows.Count;

							c0.Close();
						}
						break;
					}
				}
				catch (Exception exc)
				{
					throw new Exception("Library.Database.Count {" + exc.Message + "}");
				}

				// Added only after the item's query succeeded; a failure throws before the total
				// is returned.
				total += c.count;
			}

			return total;
		}

		/// <summary>
		/// Finds the highest identity value present by probing single values with Count. Each step
		/// halves a stride that starts at 2^29, so the search covers up to about 2^30 and takes at
		/// most 31 queries. It returns 0 when identity 1 is absent. With rows 1 to 5 present, the
		/// probes go 1, 2^29+1, ..., 9, 5, 7, 6, and the final check moves 6 down to 5.
		/// </summary>
		public int PingIdentity(string table_name, string identity_name)
		{
			int power = 30;
			// 2^30 is 1073741824, which still fits in an int, and halving it 30 times reaches 1 on
			// the last loop step.
			int max = (int)Math.Pow(2.0, (double)power);
			int test_identity = 1;
			int i;

			for (i = 0; i < power; i++)
			{
				int sign = 1;
				string where = identity_name + " = " + test_identity.ToString();

				// A hit moves the probe up by the next stride and a miss moves it down, so the
				// probe closes in on the boundary between present and absent values.
				if (this.Count(table_name, identity_name, where) == 0)
				{
					// If identity 1 itself is missing, the loop stops at once and the final check
					// below lowers the result to 0.
					if (i == 0)
					{
						break;
					}

					sign = -1;
				}

				max /= 2;
				test_identity += max * sign;
			}

			// After the loop, the probe may sit one above the last present value; this check steps
			// it back.
			if (this.Count(table_name, identity_name, identity_name + " = " + test_identity.ToString()) == 0)
			{
				test_identity--;
			}

			return test_identity;
		}

		/// <summary>
		/// Turns a server name and a file path into the path of the Jet file. With server "srv" and
		/// database "D:\Data\app.mdb" the result is "\\srv\D$\Data\app.mdb": every ':' in the whole
		/// string, the server part included, becomes '$'. An empty server name returns the database
		/// path as given.
		/// </summary>
		private string ConnectFile(string the_server, string the_database)
		{
			string result = string.Empty;

			if (0 < the_server.Length)
			{
				result = ("\\\\" + the_server + "\\" + the_database).Replace(':', '$');
			}
			else
			{
				result = the_database;
			}

			return result;
		}

		/// <summary>
		/// Builds the connection string for the given settings. Local gives a Jet OLE DB string for
		/// the file from ConnectFile, with the access mode as the Mode value and the password as
		/// the database password; the user name is not used. Server gives a SqlClient string with
		/// SQL Server login fields, and the access mode is not used.
		/// </summary>
		private string ConnectString
		(
			DataModeStore the_mode_store,
			DataModeAccess the_mode_access,
			string the_server,
			string the_database,
			string the_user,
			string the_password
		)
		{
			string result = string.Empty;

			switch (the_mode_store)
			{
				case DataModeStore.Local:
				{
					string the_file = ConnectFile(the_server, the_database);
					string open_mode = string.Empty;

					// Read maps to "1", ReadWrite to "3" and Exclusive to "12". Any other value
					// leaves Mode empty in the string.
					switch (the_mode_access)
					{
						case DataModeAccess.Read:
						{
							open_mode = "1";
						}
						break;

						case DataModeAccess.ReadWrite:
						{
							open_mode = "3";
						}
						break;

						case DataModeAccess.Exclusive:
						{
							open_mode = "12";
						}
						break;
					}

					// The password is placed into the string unquoted.
					result = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + the_file + "; Mode=" + open_mode + "; Jet OLEDB:Database Password=" + the_password + ";";
				}
				break;

				case DataModeStore.Server:
				{
					// The user name and password become SQL Server login credentials.
					result = "Data Source=" + the_server + "; Initial Catalog=" + the_database + "; User ID=" + the_user + "; Password=" + the_password + ";";
				}
				break;
			}

			return result;
		}

		/// <summary>
		/// Appends a condition to a clause being built: an empty w gets " WHERE " plus the
		/// condition, a non-empty w gets " AND " plus it. Starting from "", "a=1" gives " WHERE
		/// a=1", and adding "b=2" to that gives " WHERE a=1 AND b=2".
		/// </summary>
		private string WhereClause(string w, string where)
		{
			// An empty condition leaves w unchanged.
			if (where.Length > 0)
			{
				if (0 < w.Length)
				{
					w += " AND ";
				}
				else
				{
					w += " WHERE ";
				}

				w += where;
			}

			return w;
		}
	}
}
