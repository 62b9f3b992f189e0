using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Xml;

using Library;

namespace Library {
public class FileStore {

	/// <summary>Select file from store folder.</summary>
	///
	/// <param name="parent_form">Dialog parent.</param>
	/// <param name="parent_init">Parent init file.</param>
	/// <param name="grow_rate">Dialog growth factor.</param>
	/// <param name="f_dir">The store folder path.</param>
	/// <param name="f_prefix">The store file prefix.</param>
	///
	/// <returns>Selected file name.</returns>
	public static string Select( 
	  Form parent_form, InitFile parent_init, float grow_rate, string f_dir, string f_prefix) {
		return Select( parent_form, parent_init, grow_rate, f_dir, f_prefix, new ArrayList() );
	}

	/// <summary>Select file from store folder.</summary>
	///
	/// <param name="parent_form">Dialog parent.</param>
	/// <param name="parent_init">Parent init file.</param>
	/// <param name="grow_rate">Dialog growth factor.</param>
	/// <param name="f_dir">The store folder path.</param>
	/// <param name="f_prefix">The store file prefix.</param>
	/// <param name="col_list">List of file column definitions.</param>
	///
	/// <returns>Selected file name.</returns>
	public static string Select(
	  Form parent_form, InitFile parent_init, float grow_rate, 
	  string f_dir, string f_prefix, ArrayList col_list) {
		string f_name = string.Empty;
		try {

			//  Load previous init file.
			string init_file = "FileStore.Init";
			InitFile init = new InitFile();
			 init.Parent = parent_init;
			init.FileLoad( init_file );

			//  Use file list.
			FormFileList list = 
			  new FormFileList( grow_rate, f_dir, f_prefix, col_list );
			  list.Init.Parent = init;
			if (list.ShowDialog( parent_form ) == DialogResult.OK)
				f_name = list.Selected.FileName;

			//  Save init name and size.
			init.FileSave( init_file );

		} catch (Exception e) {
			throw new Exception(
			  "Library.FileStore.Select {" + e.Message + "}");
		}
		return f_name;
	}

	/// <summary>Load from persistent file.</summary>
	///
	///	<param name="f_dir">The store folder path.</param>
	///	<param name="f_prefix">The store file prefix.</param>
	///	<param name="f_name">The store file name.</param>
	///
	///	<return>Array of data packets.</return>
	public static ArrayList Load( 
	  string f_dir, string f_prefix, string f_name ) {
		ArrayList data = new ArrayList();
		try {

			//  Load XML file data in buffer.
			FileStream istream = 
			  new FileStream( f_dir + f_prefix + f_name.Replace(
			    ' ', '_') + ".XML", FileMode.Open, FileAccess.Read );
			// Reads the whole file into one buffer; a file over int.MaxValue bytes would overflow
			// this cast, and a single Read call is relied on to fill the buffer.
			int count = (int)istream.Length;
			byte [] buffer = new byte[count];
			istream.Read( buffer, 0, count );
			istream.Close();
			UTF8Encoding uencoding = new UTF8Encoding();
			string f_text = uencoding.GetString( buffer, 0, count );
			if (f_text.Length > 0 && f_text[0] == '\uFEFF')
				f_text = f_text.Substring( 1 );

			//  Create XML document.
			XmlDocument xml = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while the text is
			// parsed.
			xml.XmlResolver = null;
			xml.LoadXml( f_text );
			//  Locate list root.
			XmlElement root = xml[ "Data" ];
			if (root == null) {
				throw new Exception(
				  "Element \"Data\" not found" );
			}

			//  Walk the list of child data elements.
			XmlNodeList xlist = root.ChildNodes;
			int xcnt = xlist.Count;
			for (int l = 0; l < xcnt; l += 1) {
				// Only element children of Data are accepted; whitespace, comments or text nodes
				// fail the whole load rather than being skipped.
				if (xlist[l].NodeType == XmlNodeType.Element) {
					XmlElement elem = (XmlElement)xlist[l];
					Packet p = new Packet();
					p.Tag = elem.Name;
					// The inner catch adds the element name to the message, so a bad record can be
					// found; the outer catch then wraps it again.
					try {
						p.MarkupIn( elem.OuterXml, elem.Name );
					} catch (Exception ex) {
						throw new Exception(
						  "Element \"" + elem.Name + "\" parse failure {" + 
						  ex.Message + "}" );
					}
					data.Add( p );
				} else {
					throw new Exception(
					  "Node \"" + xlist[l].Name + "\" unknown type");
				}
			}

		} catch (Exception e) {
			throw new Exception(
			  "Library.FileStore.Load   {" + e.Message + "}");
		}
		return data;
	}

	/// <summary>Save to persistent file.</summary>
	///
	///	<param name="f_dir">The store folder path.</param>
	///	<param name="f_prefix">The store file prefix.</param>
	///	<param name="f_name">The store file name.</param>
	///	<param name="data">Data to store.</param>
	public static void Save( string f_dir, string f_prefix, string f_name, 
	  ArrayList data ) {
		try {

			//  Key data file storage markup together.
			string markup = string.Empty;
			markup += "<Data>\r\n";
			int count = data.Count;
			for (int i = 0; i < count; i += 1) {
				if (data[i] is Packet) {
					Packet p = (Packet)data[i];
					if (p.Tag == null) {
						throw new Exception(
						  "Item " + i.ToString() + " does not have a name" );
					}
					// The tag becomes the element name unescaped, so it must be a valid XML name
					// or the saved file will not load back.
					string name = p.Tag.ToString();
					markup += ("<" + name + ">\r\n");
					markup += p.MarkupOut( false );
					markup += ("</" + name + ">\r\n");
				} else {
					throw new Exception(
					  "Item " + i.ToString() + " is not a Library.Packet");
				}
			}
			markup += "</Data>\r\n";

			//  Store content in buffer.
			FileStream ostream = 
			  new FileStream( f_dir + f_prefix + f_name.Replace(
			    ' ', '_') + ".XML", FileMode.Create, FileAccess.Write );
			UTF8Encoding uencoding = new UTF8Encoding();
			byte [] buffer = uencoding.GetBytes(markup);
			int bcnt = buffer.Length;
			ostream.Write( buffer, 0, bcnt );
			ostream.Close();

		} catch (Exception e) {
			throw new Exception(
			  "Library.FileStore.Save   {" + e.Message + "}");
		}
	}

	/// <summary>Delete file from store folder.</summary>
	///
	///	<param name="f_dir">The store folder path.</param>
	///	<param name="f_prefix">The store file prefix.</param>
	///	<param name="f_name">The store file name.</param>
	public static void Delete( string f_dir, string f_prefix, string f_name ) {
		try {
			// Spaces become underscores here exactly as in Load and Save, so all three reach the
			// same file for a given name.
			File.Delete( f_dir + f_prefix + f_name.Replace(
			  ' ', '_') + ".XML" );
		} catch (Exception e) {
			throw new Exception(
			  "Library.FileStore.Delete {" + e.Message + "}");
		}
	}

	/// <summary>Backup storage files.</summary>
	///
	/// <param name="parent_form">Dialog parent.</param>
	/// <param name="parent_init">Parent init file.</param>
	/// <param name="grow_rate">Dialog growth factor.</param>
	/// <param name="build">Application build name.</param>
	/// <param name="f_dir">The source folder path.</param>
	/// <param name="f_prefix">The source folder file prefix.</param>
	/// <param name="b_dir">The backup target folder suggestion path.</param>
	public static void Backup( 
	  Form parent_form, InitFile parent_init, 
	  float grow_rate, string build, string f_dir, string f_prefix, 
	  string b_dir) {
		try {

			//  Find files in store folder.
			int f_count;
			string [] files = Directory.GetFiles( f_dir, f_prefix + "*.XML" );
			f_count = files.Length;
			if (f_count > 0) {
				string names = string.Empty;
				int f_next;
				for (f_next = 0; f_next < f_count; f_next += 1) {
					if (names.Length > 0) {
						names += '\t';
					}
					names += Path.GetFileName( files[f_next] );
				}
				// Joining with tabs and splitting again yields the bare file names without folder;
				// a tab inside a file name would break it apart.
				string [] list = names.Split( '\t' );

				//  Load previous init file.
				string init_file = "FileStore.Init";
				InitFile init = new InitFile();
				 init.Parent = parent_init;
				init.FileLoad( init_file );

				//  Prompt for destination folder.
				string cwd = b_dir;
				// The last folder chosen is remembered in the shared init file and offered again
				// by both Backup and Restore.
				if (init.Exists( "BackupFolder" )) {
					cwd = init.GetString( "BackupFolder" );
				}
				bool retry = true;
				// Cancelling the folder dialog ends the loop; cancelling the annotation dialog
				// reopens the folder dialog.
				while (retry) {
					retry = false;
					FormFolder form = new FormFolder();
						form.Text = "Backup to folder...";
						form.Init.Parent = init;
						form.GrowRate = grow_rate;
						form.PathName = cwd;
					if (form.ShowDialog( parent_form ) == DialogResult.OK) {
						cwd = form.PathName;
						init.TokenSet( "BackupFolder", cwd );

						//  Prompt for backup annotation.
						FormBackupTag tag = new FormBackupTag( grow_rate );
						if (tag.ShowDialog( parent_form ) == DialogResult.OK) {
							string desc = tag.Description;

							//  Open new backup file.
							ArchivePack pack = new ArchivePack();
							PopupMeter meter = 
							  new PopupMeter( parent_form, grow_rate );
							pack.Progress += 
							  new ArchiveProgress( meter.CallbackProgress );
							DateTime when = System.DateTime.Now;
							// The folder path is concatenated directly, so it must already end
							// with a separator. Second-resolution timestamps give each backup a
							// distinct name, e.g. Backup_App_2000-01-02-03-04-05.NETRes.
							string b_name = 
							  cwd + "Backup_" + build + 
							  when.ToString("_yyyy-MM-dd-HH-mm-ss") + ".NETRes";
							pack.Make( b_name, build, desc, when );
							pack.DoBackup( list, f_dir );
							meter.MeterOff();
						} else {
							retry = true;
						}
					}
				}

				//  Save init name and size.
				init.FileSave( init_file );

			} else {
				MessageBox.Show( "The storage folder is empty.", "Error", 
				  MessageBoxButtons.OK, MessageBoxIcon.Information );
			}

		} catch (Exception e) {
			throw new Exception(
			  "Library.FileStore.Backup {" + e.Message + "}");
		}
	}

	/// <summary>Restore storage files.</summary>
	///
	/// <param name="parent_form">Dialog parent.</param>
	/// <param name="parent_init">Parent init file.</param>
	/// <param name="grow_rate">Dialog growth factor.</param>
	/// <param name="build">Application build name.</param>
	/// <param name="f_dir">The store folder path.</param>
	/// <param name="f_prefix">The store file prefix.</param>
	/// <param name="b_dir">The backup source folder suggestion path.</param>
	public static void Restore(
	  Form parent_form, InitFile parent_init, 
	  float grow_rate, string build, string f_dir, string f_prefix, 
	  string b_dir ) {
		try {

			//  Load previous init file.
			string init_file = "FileStore.Init";
			InitFile init = new InitFile();
			 init.Parent = parent_init;
			init.FileLoad( init_file );

			//  Prompt for source folder.
			string cwd = b_dir;
			if (init.Exists( "BackupFolder" )) {
				cwd = init.GetString( "BackupFolder" );
			}
			FormFolder fform1 = new FormFolder();
				fform1.Text = "Restore from folder...";
				fform1.Init.Parent = init;
				fform1.GrowRate = grow_rate;
				fform1.PathName = cwd;

			// Cancelling the archive list sends the user back to the folder dialog; cancelling the
			// folder dialog leaves with nothing restored.
			bool pick_folder = true;
			while (pick_folder) {
				pick_folder = false;
				if (fform1.ShowDialog( parent_form ) != DialogResult.OK)
					break;
				cwd = fform1.PathName;
				init.TokenSet( "BackupFolder", cwd );

				//  Prompt for archive to restore.
				FormBackupList fform2 = 
				  new FormBackupList( grow_rate, cwd, build );
					fform2.Init.Parent = init;
				ArchivePack pack = null;
				bool [] copy = null;
				int count = 0;
				bool chosen = false;
				while (!chosen) {
					if (fform2.ShowDialog( parent_form ) != DialogResult.OK) {
						pick_folder = true;
						break;
					}
					pack = fform2.Selected;

					//  Prompt for action on storage overwrite.
					FormWriteOver ffmode = new FormWriteOver( grow_rate );
					// Cancelling the overwrite dialog returns to the archive list; cancelling the
					// pick list in Choose mode shows the overwrite dialog again.
					while (!chosen) {
						if (ffmode.ShowDialog( parent_form ) != DialogResult.OK)
							break;
						StoreWriteOver mode = ffmode.Mode;
						count = pack.List.Items.Count;
						// The flag array is rebuilt on every pass, so a pass that is cancelled
						// leaves no earlier picks behind.
						copy = new bool[count];

						//  Restore by archive.
						if (mode == StoreWriteOver.Choose) {

							//  Display archive files to pick.
							FormRestore se = 
							  new FormRestore(
							    grow_rate, f_dir, f_prefix, pack);
								se.Init.Parent = init;
							if (se.ShowDialog( parent_form ) == DialogResult.OK) {
								copy = se.Selected;
								chosen = true;
							}

						} else {
							int next;
							for (next = 0; next < count; next += 1) {
								ArchiveItem item = 
								  (ArchiveItem)pack.List.Items[next];
								copy[next] = false;
								string temp = f_dir + item.Name;
								if (File.Exists( temp )) {
									// Round-tripping through a string drops sub-second precision
									// so the file time compares on the same footing as the
									// archived time.
									DateTime date = Convert.ToDateTime(
									  new FileInfo(temp).LastWriteTime.ToString());
									switch (mode) {
									case StoreWriteOver.Never:
										break;
									case StoreWriteOver.Always:
										copy[next] = true;
										break;
									case StoreWriteOver.Update:
										// Update copies only when the stored file is older than
										// the archived copy; Restore copies only when the stored
										// file is newer, rolling it back.
										if (date < item.DateWrite) {
											copy[next] = true;
										}
										break;
									case StoreWriteOver.Restore:
										if (date > item.DateWrite) {
											copy[next] = true;
										}
										break;
									}
								} else {
									// A file missing from the store folder is copied under every
									// non-Choose mode, including Never.
									copy[next] = true;
								}
							}
							chosen = true;
						}
					}
				}

				if (chosen) {
					int restored = 0;
					int next;
					// Counting picks first gives the divisor for the meter and skips the meter
					// entirely when nothing is picked.
					for (next = 0; next < count; next += 1) {
						if (copy[next]) {
							restored += 1;
						}
					}
					if (restored > 0) {
						PopupMeter meter = 
						  new PopupMeter( parent_form, grow_rate );
						int count2 = 0;
						meter.CallbackProgress( 0 );
						for (next = 0; next < count; next += 1) {
							if (copy[next]) {
								pack.DoRestore( next, f_dir );
								count2 += 1;
								// Percent of picked files done so far, e.g. the 2nd of 3 gives
								// 2*100/3 = 66.
								meter.CallbackProgress( count2 * 100 / restored );
							}
						}
						meter.CallbackProgress( 100 );
						meter.MeterOff();
					}
				}
			}
			//  Save init name and size.
			init.FileSave( init_file );

		} catch (Exception e) {
			throw new Exception(
			  "Library.FileStore.Restore {" + e.Message + "}");
		}
	}


	/// <summary>Filter out file unaccepted characters.</summary>
	///
	///	<param name="f_name">The new file name.</param>
	///
	///	<return>Accepted file name.</return>
	public static string Filter( string f_name ) {
		// The result may be empty if the name holds only removed characters. Letters, digits,
		// space, hyphen, comma and backquote pass through.
		string accept = string.Empty;
		int count = f_name.Length;
		for (int l = 0; l < count; l += 1) {
			char temp = f_name[l];
			switch (temp) {
			case '!':
			case '"':
			case '#':
			case '$':
			case '%':
			case '&':
			case '\'':
			case '(':
			case ')':
			case '*':
			case '+':
			case '.':
			case '/':
			case ':':
			case ';':
			case '<':
			case '=':
			case '>':
			case '?':
			case '@':
			case '[':
			case '\\':
			case ']':
			case '^':
			// Underscore is removed because Save maps spaces to underscores, so a stored name
			// keeps one unambiguous spelling.
			case '_':
			case '{':
			case '|':
			case '}':
			case '~':
				continue;
			}
			accept += temp;
		}
		return accept;
	}
}
}
