/*
 * Builds one row of display data for a file: its path, name, creation and last-write times, and
 * one text cell plus an alignment code per requested column. When columns are requested, the whole
 * file is read as UTF-8 XML and each cell comes from a "Data" attribute found by walking element
 * names below the root "Data" element. With no columns, the single cell is the file name.
 */
using System.IO;
using System.Collections;
using System.Xml;
using System.Text;

namespace Library
{
	//************************************************************************
	// Class "FileItem"
	//************************************************************************
	public class FileItem {
		public string FilePath;
		public string FileName;
		public System.DateTime DateCreate;
		public System.DateTime DateWrite;
		public string[] ColData;
		public int[] ColAlign;

		public FileItem(string f_path, string f_name, ArrayList col_list)
		{

			FilePath = f_path;
			FileName = f_name;
			DateCreate = File.GetCreationTime(f_path);
			DateWrite = File.GetLastWriteTime(f_path);

			// Column Data
			int i;
			int j;
			// Each column spec is comma-separated: the second field is a slash-separated element
			// path, and an optional third field picks a number format.
			int col_max = col_list.Count;
			if( col_max > 0 ) {
				ColData = new string[col_max];
				ColAlign = new int[col_max];
				for( j = 0; j < col_max; j++ ) {
					// Columns whose path or attribute is absent keep this empty text and alignment
					// 0.
					ColData[j] = string.Empty;
					ColAlign[j] = 0;
				}

				// Read File
				FileStream f = new FileStream(f_path, FileMode.Open, FileAccess.Read);
				int file_len = (int)f.Length;
				byte[] buff = new byte[file_len];
				f.Read(buff, 0, file_len);
				f.Close();
				UTF8Encoding utf8 = new UTF8Encoding();
				string xml = utf8.GetString(buff, 0, file_len);
				// The UTF-8 decoder keeps a byte order mark as a leading U+FEFF character, so it
				// is removed before parsing.
				if( xml.Length > 0 && xml[0] == '\uFEFF' ) xml = xml.Substring(1);

				// Xml
				XmlDocument doc = new XmlDocument();
				// A null resolver keeps the load from fetching external resources.
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				XmlElement docRoot = doc["Data"];
				if( docRoot != null ) {
					for( j = 0; j < col_max; j++ ) {
						string col_name = (string)col_list[j];
						string[] col_name_sp = col_name.Split(',');
						// For example, "Price,Item/Cost,$2" walks Data, then Item, then Cost, and
						// shows Cost's Data attribute as dollars with 2 decimals.
						string[] Element_name = col_name_sp[1].Split('/');
						XmlElement docEntry = docRoot;
						for( i = 0; i < Element_name.Length; i++ ) {
							XmlElement doc2 = docEntry[Element_name[i]];
							// A missing element ends the walk and leaves the column blank.
							if( doc2 == null ) break;

							if( (i+1) == Element_name.Length ) {
								// Attribute
								if( doc2.HasAttribute("Data") ) {
									string str = doc2.GetAttribute("Data");

									int align = 0;
									if( col_name_sp.Length > 2 ) {
										// Only the first character selects the format, and the
										// rest is the decimal count, so "d3" means 3 decimals. Any
										// other code leaves the raw text with alignment 0.
										if( col_name_sp[2].StartsWith("I") || col_name_sp[2].StartsWith("i") ) {
											str = TextForm.SetInteger(TextForm.GetInt32(str));
											align = 2;
										}
										else if( col_name_sp[2].StartsWith("D") || col_name_sp[2].StartsWith("d") ) {
											int decimal_length = 0;
											if( col_name_sp[2].Length > 1 ) {
												decimal_length = TextForm.GetInt32(col_name_sp[2].Substring(1));
											}
											str = TextForm.SetReal(TextForm.GetDecimal(str), decimal_length);
											align = 2;
										}
										else if( col_name_sp[2].StartsWith("$") ) {
											int decimal_length = 0;
											if( col_name_sp[2].Length > 1 ) {
												decimal_length = TextForm.GetInt32(col_name_sp[2].Substring(1));
											}
											str = TextForm.SetDollar(TextForm.GetDecimal(str), decimal_length);
											align = 2;
										}
										else if( col_name_sp[2].StartsWith("%") ) {
											int decimal_length = 0;
											if( col_name_sp[2].Length > 1 ) {
												decimal_length = TextForm.GetInt32(col_name_sp[2].Substring(1));
											}
											str = TextForm.SetPercent(TextForm.GetDecimal(str), decimal_length);
											align = 2;
										}
									}
									ColData[j] = str;
									ColAlign[j] = align;
								}
							}
							else {
								docEntry = doc2;
							}
						}
					}
				}
			}
			else {
				ColData = new string[1];
				ColAlign = new int[1];

				ColData[0] = f_name;
				ColAlign[0] = 0;
			}

		}

	}
}
