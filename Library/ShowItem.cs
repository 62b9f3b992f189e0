/*
 * Light description of a saved show for listing: file, name, title, Custom packet and language
 * key. Load reads these by walking PreShow's file layout and discarding the fields in between. It
 * gates on the stored version the same way PreShow.FileIn does. A missing file leaves the empty
 * defaults.
 */
using System;
using System.IO;
using System.Text;

namespace Library
{
	//
	// -- Utility class for show data
	//

	public class ShowItem
	{
		public string the_file;
		public string the_name;
		public string the_title;
		public Packet custom;
		public string lang_key;

		public ShowItem()
		{
			the_file = String.Empty;
			the_name = String.Empty;
			the_title = String.Empty;
			custom = new Packet();
			lang_key = String.Empty;
		}

		public ShowItem(string the_file)
		{
			this.the_file = the_file;
			// Only the file name without folder and extension is kept as the name.
			this.the_name = Path.GetFileNameWithoutExtension(the_file);
			this.the_title = String.Empty;
			custom = new Packet();
			lang_key = String.Empty;
			Load();
		}

		public ShowItem(string the_path, string the_name)
		{
			// the_path must end with a separator, because it is joined to the name directly.
			this.the_file = the_path + the_name + ".NETPresent";
			this.the_name = the_name;
			this.the_title = String.Empty;
			custom = new Packet();
			lang_key = String.Empty;
			Load();
		}

		/// <summary>
		/// Returns the title, which stays empty if Load found no file.
		/// </summary>
		public override string ToString()
		{
			return (the_title);
		}

		private void Load()
		{
			if (File.Exists(the_file))
			{
				FileStream f = new FileStream(the_file, FileMode.Open, FileAccess.Read);		
				PreHead head = new PreHead();
				head.Test(f);

				UTF8Encoding x = new UTF8Encoding();
				
				int v = ByteStream.GetByte(f);

				byte[] b;
				int n;

				n = ByteStream.GetInt16(f);
				b = new Byte[n];
				f.Read(b, 0, n);
				the_title = x.GetString(b, 0, n);

				// These discarded reads cover, in order, the aspect values, the header and footer
				// fields, and Button. They must stay in step with PreShow.FileOut.
				ByteStream.GetInt16(f);
				ByteStream.GetInt16(f);

				ByteStream.GetByte(f);
				ByteStream.GetInt64(f);
				ByteStream.GetInt16(f);
				if (v > 1)
				{
					ByteStream.GetInt16(f);
				}

				ByteStream.GetByte(f);
				ByteStream.GetInt64(f);
				ByteStream.GetInt16(f);
				if (v > 1)
				{
					ByteStream.GetInt16(f);
				}

				ByteStream.GetByte(f);

				if (v > 2)
				{
					n = ByteStream.GetInt16(f);
					b = new Byte[n];
					f.Read(b, 0, n);
					custom.TextIn(x.GetString(b, 0, n));

					n = ByteStream.GetInt16(f);
					b = new Byte[n];
					f.Read(b, 0, n);
					lang_key = x.GetString(b, 0, n);
				}

				f.Close();
			}
		}
	}
}
