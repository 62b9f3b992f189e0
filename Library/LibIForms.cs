/*
 * Reads form definitions stored as binary .NETIForms files and queries XML form documents.
 * FormLib.GetFile finds a form file by name and optional version across folders and their
 * subfolders. FormItem opens such a file and reads its version, title, tree, custom packet and
 * language key from a header whose layout grows with a structure number. IFormsDoc walks an
 * XmlDocument along a '|' separated path to an attribute or text content. Its typed getters
 * convert that string and fall back to defaults when lookup or conversion fails.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Drawing;
using System.Xml;

namespace Library
{
	public class FormItem
	{
		public string file, name, ver, title, tree;
		public Packet custom;
		public string lang_key;

		public FormItem()
		{
			this.file = String.Empty; this.name = String.Empty; this.ver = "1"; this.title = String.Empty; this.tree = String.Empty; this.custom = new Packet();
			this.lang_key = String.Empty;
		}

		public FormItem(string file)
		{
			this.file = file; this.name = this.GetName(file); this.ver = "1"; this.title = String.Empty; this.tree = String.Empty; this.custom = new Packet();
			this.lang_key = String.Empty;
			this.Load();
		}

		public FormItem(string path, string name)
		{
			// The path is joined by plain concatenation, so it must end in a separator:
			// "C:\forms\" and "Order" give "C:\forms\Order.NETIForms".
			this.file = path + name + ".NETIForms"; this.name = this.GetName(this.file); this.ver = "1"; this.title = String.Empty; this.tree = String.Empty; this.custom = new Packet();
			this.lang_key = String.Empty;
			this.Load();
		}

		public override string ToString()
		{
			return this.title;
		}

		/// <summary>
		/// Throws if the file is missing. Each field is a length-prefixed block or a fixed-size
		/// number, and the structure byte decides which exist, so the reads must stay in exactly
		/// this order; blocks not kept are still read to move the stream past them.
		/// </summary>
		private void Load()
		{
			if (File.Exists(this.file))
			{
				FileStream fs = new FileStream(this.file, FileMode.Open, FileAccess.Read);
				// Test is called on the open stream first, and the reads below start wherever it
				// leaves the stream.
				IFormsHead head = new IFormsHead(); head.Test(fs);
				UTF8Encoding code = new UTF8Encoding(); int size; byte[] bytes;
				int fileStructure = ByteStream.GetByte(fs);
				if (fileStructure > 8)
				{
					// Version text exists from structure 9 on; older files keep the default "1".
					size = ByteStream.GetInt16(fs); bytes = new byte[size]; fs.Read(bytes, 0, size); this.ver = code.GetString(bytes, 0, size);
				}
				size = ByteStream.GetInt16(fs); bytes = new byte[size]; fs.Read(bytes, 0, size); this.title = code.GetString(bytes, 0, size);
				if (fileStructure > 7)
				{
					size = ByteStream.GetInt16(fs); bytes = new byte[size]; fs.Read(bytes, 0, size); this.tree = code.GetString(bytes, 0, size);
				}
				if (fileStructure > 9)
				{
					size = ByteStream.GetInt32(fs); bytes = new byte[size]; fs.Read(bytes, 0, size);
					size = ByteStream.GetInt32(fs); bytes = new byte[size]; fs.Read(bytes, 0, size);
				}
				size = ByteStream.GetInt32(fs); bytes = new byte[size]; fs.Read(bytes, 0, size);
				size = ByteStream.GetInt32(fs); bytes = new byte[size]; fs.Read(bytes, 0, size);
				size = ByteStream.GetInt32(fs); bytes = new byte[size]; fs.Read(bytes, 0, size);
				size = ByteStream.GetInt32(fs); bytes = new byte[size]; fs.Read(bytes, 0, size);
				size = ByteStream.GetInt16(fs); bytes = new byte[size]; fs.Read(bytes, 0, size);
				// Fields follow file order, not level order: this level 3 block and its two 16-bit
				// numbers come before the level 1 values.
				if (fileStructure > 2)
				{
					size = ByteStream.GetInt16(fs); bytes = new byte[size]; fs.Read(bytes, 0, size);
					int mX = ByteStream.GetInt16(fs);
					int mY = ByteStream.GetInt16(fs);
				}
				if (fileStructure > 0)
				{
					int visibleWidth = ByteStream.GetInt32(fs);
					int visibleHeight = ByteStream.GetInt32(fs);
				}
				if (fileStructure > 1)
				{
					size = ByteStream.GetInt16(fs); bytes = new byte[size]; fs.Read(bytes, 0, size);
				}
				if (fileStructure > 2)
				{
					size = ByteStream.GetInt16(fs); bytes = new byte[size]; fs.Read(bytes, 0, size);
				}
				if (fileStructure > 3)
				{
					size = ByteStream.GetInt16(fs); bytes = new byte[size]; fs.Read(bytes, 0, size);
				}
				if (fileStructure > 4)
				{
					byte windowStyle = ByteStream.GetByte(fs);
					byte videoMode = ByteStream.GetByte(fs);
				}
				if (fileStructure > 5)
				{
					size = ByteStream.GetInt16(fs);
					bytes = new byte[size];
					fs.Read(bytes, 0, size);
					// From structure 6 on, a text block is parsed into the custom packet.
					this.custom.TextIn(code.GetString(bytes, 0, size));
				}
				if (fileStructure > 6)
				{
					size = ByteStream.GetInt16(fs);
					bytes = new byte[size];
					fs.Read(bytes, 0, size);
					this.lang_key = code.GetString(bytes, 0, size);
				}
				fs.Close();
			}
			else throw new Exception("Library.FormItem.Load - File \"" + this.file + "\" not found.");
		}

		/// <summary>
		/// Takes the text after the last backslash up to the first '!', else the first '.', else
		/// the end: "C:\forms\Order!2.NETIForms" gives s=8, e=14 and so "Order". With no backslash
		/// s is -1 and the name starts at index 0.
		/// </summary>
		private string GetName(string fname)
		{
			int s = fname.LastIndexOf('\\');
			int e = fname.IndexOf('!', s + 1);
			if (e == -1) { e = fname.IndexOf('.', s + 1); if (e == -1) e = fname.Length; }
			string name = fname.Substring(s + 1, e - s - 1);
			return name;
		}
	}

	public delegate object CallbackExecute(string s, string n);

	public delegate Bitmap CallbackSignature(float r, float b);

	public delegate bool CallbackStatus(bool dirty);

	public class FormLib
	{
		/// <summary>
		/// Folders are tried in list order; the first non-empty result wins, else an empty string.
		/// </summary>
		public static string GetFile(ArrayList paths, string name, string ver)
		{
			string file = String.Empty;
			for (int p = paths.Count, i = 0; i < p; i++) { file = GetFile((string)paths[i], name, ver); if (file.Length > 0) break; }
			return file;
		}

		/// <summary>
		/// A file named name!ver.NETIForms here wins; otherwise name.NETIForms is accepted if no
		/// version was asked for or its stored version matches, ignoring case. If neither is found,
		/// each subfolder is searched the same way, depth first, stopping at the first hit.
		/// </summary>
		public static string GetFile(string path, string name, string ver)
		{
			string file = String.Empty;
			// versioned
			if (ver.Length > 0)
			{
				string[] files = Directory.GetFiles(path, name + "!" + ver + ".NETIForms");
				if (files.Length > 0) file = files[0];
			}
			// next best
			if (file.Length == 0)
			{
				string[] files = Directory.GetFiles(path, name + ".NETIForms");
				if (files.Length > 0)
				{
					file = files[0];
					if (ver.Length > 0)
					{
						// Files with structure 8 or lower carry no version text and count as "1",
						// the same default FormItem uses.
						string fver = "1";
						// check version number
						FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
						IFormsHead head = new IFormsHead(); head.Test(fs);
						UTF8Encoding code = new UTF8Encoding(); int size; byte[] bytes;
						int fileStructure = ByteStream.GetByte(fs);
						if (fileStructure > 8)
						{
							size = ByteStream.GetInt16(fs); bytes = new byte[size]; fs.Read(bytes, 0, size); fver = code.GetString(bytes, 0, size);
						}
						fs.Close();
						// negate if not match
						if (String.Compare(fver, ver, true) != 0) file = String.Empty;
					}
				}
				// search recursively
				if (file.Length == 0)
				{
					string[] subs = Directory.GetDirectories(path, "*.*");
					foreach (string sub in subs) { file = GetFile(sub + System.IO.Path.DirectorySeparatorChar, name, ver); if (file.Length > 0) break; }
				}
			}
			return file;
		}
	}

	public class IFormsDoc
	{
		/// <summary>
		/// Walks children from last to first so removing a text node does not shift a child not yet
		/// visited.
		/// </summary>
		public static void DumpContent(XmlElement e)
		{
			int last = e.ChildNodes.Count;
			for (int q = last; q > 0; q--)
			{
				int test = q - 1;
				XmlNode node = e.ChildNodes[test];
				if (node.NodeType == XmlNodeType.Text) e.RemoveChild(node);
				else if (node.NodeType == XmlNodeType.Element) DumpContent((XmlElement)node);
			}
		}

		/// <summary>
		/// From the document element, the second-to-last part matches a Data child and earlier
		/// parts a Form child, each by Name attribute ignoring case; the last part names an
		/// attribute, or "Content" for the first text child. "Main|Address|Street" reads Street on
		/// Data "Address" inside Form "Main". A missing element or attribute gives an empty string;
		/// an empty path, empty part or missing root throws.
		/// </summary>
		public static string GetString(XmlDocument d, string path)
		{
			string result = String.Empty;
			if (path.Length > 0)
			{
				string[] parts = path.Split('|');
				XmlElement e = d.DocumentElement;
				if (e == null) throw new Exception("Invalid document");
				int last = parts.Length;
				for (int q = 0; q < last; q++)
				{
					string name = parts[q].Trim();
					if (name.Length > 0)
					{
						if (q == (last - 1))
						{
							// last one
							if (String.Compare(name, "Content", true) == 0)
							{
								XmlNodeList elements = e.ChildNodes;
								foreach (XmlNode node in elements)
								{
									if (node.NodeType == XmlNodeType.Text) { result = node.Value; break; }
								}
							}
							else
							{
								if (!e.HasAttribute(name)) break;
								result = e.GetAttribute(name);
							}
						}
						else
						{
							string name2 = "Form";
							// after data
							if (q == (last - 2)) name2 = "Data";
							// search
							XmlElement n = null;
							foreach (XmlNode node in e.ChildNodes)
							{
								if (node.NodeType == XmlNodeType.Element)
								{
									XmlElement key = (XmlElement)node;
									if (String.Compare(key.Name, name2, true) == 0 && key.HasAttribute("Name") && String.Compare(key.GetAttribute("Name"), name, true) == 0)
									{
										n = key; break;
									}
								}
							}
							if (n == null) break;
							e = n;
						}
					}
					else throw new Exception("Invalid name in path \"" + path + "\"");
				}
			}
			else throw new Exception("Invalid path");
			return result;
		}

		/// <summary>
		/// Any failure, from lookup or conversion, an empty string included, yields false.
		/// </summary>
		public static bool GetBoolean(XmlDocument d, string path)
		{
			bool result = false;
			try { result = Convert.ToBoolean(IFormsDoc.GetString(d, path)); }
			catch { }
			return result;
		}

		public static int GetInt32(XmlDocument d, string path)
		{
			int result = 0;
			try { result = Convert.ToInt32(IFormsDoc.GetString(d, path)); }
			catch { }
			return result;
		}

		public static decimal GetDecimal(XmlDocument d, string path)
		{
			decimal result = 0;
			try { result = Convert.ToDecimal(IFormsDoc.GetString(d, path)); }
			catch { }
			return result;
		}

		public static DateTime GetDateTime(XmlDocument d, string path)
		{
			// Failure yields the current time, so a missing value reads differently on each call.
			DateTime result = DateTime.Now;
			try { result = Convert.ToDateTime(IFormsDoc.GetString(d, path)); }
			catch { }
			return result;
		}

		/// <summary>
		/// Errors from lookup or Base64 decoding are not caught here; only a failed load gives
		/// null, and the temporary file is deleted after the load attempt.
		/// </summary>
		public static Bitmap GetBitmap(XmlDocument d, string path)
		{
			Bitmap result = null;
			string image = IFormsDoc.GetString(d, path);
			if (image.Length > 0)
			{
				byte[] bytes = Convert.FromBase64String(image);
				int size = bytes.Length;
				string f = System.IO.Path.GetTempFileName();
				FileStream fs = new FileStream(f, FileMode.Create, FileAccess.Write);
				fs.Write(bytes, 0, size);
				fs.Close();
				try { result = Picture.SafeLoad(f); }
				catch { }
				File.Delete(f);
			}
			return result;
		}
	}
}
