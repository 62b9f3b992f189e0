/*
 * In-memory model of a presentation. It holds show-wide settings, optional header and footer
 * images kept in the shared PrePool, and an ordered list of PreSlide objects. FileOut writes a
 * header, a version byte, the fields with strings as an Int16 byte count plus UTF-8 bytes, the
 * pool, then each slide after a marker byte 1, and finally a 0 terminator. FileIn reads the same
 * order and gates fields added later on the stored version. Images are referred to by pool index,
 * so HeadOn, HeadOff, FootOn and FootOff keep the pool reference counts balanced.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Library
{
	//
	// -- memory mapping for a present show
	//
	// -- contains slides and pool

	public delegate string CallbackSubstitute(string s);
	public delegate object CallbackGetObject(string n);
	public delegate void CallbackSetObject(string n, object o);
	public delegate void CallbackDoAction(string a);

	public class PreShow
	{
		// --

		public bool Design;
		/// <summary>
		/// Path and Name are taken from the file name on each FileOut or FileIn.
		/// </summary>
		public string Path;
		public string Name;

		public string Title;

		/// <summary>
		/// Aspect ratio numerator and denominator, default 4:3. GetSize uses them.
		/// </summary>
		public int AspectX;
		public int AspectY;

		/// <summary>
		/// 0 means no header image; FileIn clamps the value to 0 to 3. HeadIndex is a pool key and
		/// is only meaningful while HeadMode is above 0.
		/// </summary>
		public int HeadMode;
		public long HeadIndex;
		public int HeadSize;
		/// <summary>
		/// Defaults to 255. FileIn reduces the stored value modulo 256, so 300 becomes 44.
		/// </summary>
		public int HeadOpacity;

		public int FootMode;
		public long FootIndex;
		public int FootSize;
		public int FootOpacity;

		/// <summary>
		/// FileIn clamps this to 0 to 6.
		/// </summary>
		public int Button;

		public Packet Custom;
		public string LangKey;

		public string ExtEnter;
		public string ExtExit;

		public string GoNext;

		// --

		public PrePool Pool;
		/// <summary>
		/// PreSlide objects in show order. FileIn and Import set each one's Parent to this show.
		/// </summary>
		public ArrayList List;

		public CallbackSubstitute Substitute;
		public CallbackGetObject GetObject;
		public CallbackSetObject SetObject;
		public CallbackDoAction DoAction;

		public PreShow()
		{
			Design = false;
			Path = String.Empty;
			Name = String.Empty;

			Title = String.Empty;

			AspectX = 4;
			AspectY = 3;

			HeadMode = 0;
			HeadIndex = 0;
			HeadSize = 100;
			HeadOpacity = 255;

			FootMode = 0;
			FootIndex = 0;
			FootSize = 100;
			FootOpacity = 255;

			Button = 0;

			Custom = new Packet();

			LangKey = "en-us";

			ExtEnter = String.Empty;
			ExtExit = String.Empty;

			GoNext = String.Empty;

			Pool = new PrePool();

			List = new ArrayList();
		}

		~PreShow()
		{
			Release();
		}

		public int Version
		{
			get
			{
				return (3);
			}
		}

		public void Release()
		{
			Pool.Release();
		}

		/// <summary>
		/// Field order here must match FileIn, ShowItem.Load and GetTitle, which read the same
		/// layout.
		/// </summary>
		public void FileOut(string fname)
		{
			FileStream f = new FileStream(fname, FileMode.Create, FileAccess.Write);		
			PreHead head = new PreHead();
			head.Write(f);

			UTF8Encoding x = new UTF8Encoding();
			ByteStream.PutByte(f, (Byte)Version);

			// Each string is written as an Int16 byte count followed by its UTF-8 bytes.
			Byte[] b = x.GetBytes(Title);
			int n = b.Length;
			ByteStream.PutInt16(f, (Int16)n);
			f.Write(b, 0, n);

			ByteStream.PutInt16(f, (Int16)AspectX);
			ByteStream.PutInt16(f, (Int16)AspectY);

			ByteStream.PutByte(f, (Byte)HeadMode);
			ByteStream.PutInt64(f, HeadIndex);
			ByteStream.PutInt16(f, (Int16)HeadSize);
			ByteStream.PutInt16(f, (Int16)HeadOpacity);

			ByteStream.PutByte(f, (Byte)FootMode);
			ByteStream.PutInt64(f, FootIndex);
			ByteStream.PutInt16(f, (Int16)FootSize);
			ByteStream.PutInt16(f, (Int16)FootOpacity);

			ByteStream.PutByte(f, (Byte)Button);

			string s = Custom.TextOut();
			b = x.GetBytes(s);
			n = b.Length;
			ByteStream.PutInt16(f, (Int16)n);
			f.Write(b, 0, n);

			b = x.GetBytes(LangKey);
			n = b.Length;
			ByteStream.PutInt16(f, (Int16)n);
			f.Write(b, 0, n);

			b = x.GetBytes(ExtEnter);
			n = b.Length;
			ByteStream.PutInt16(f, (Int16)n);
			f.Write(b, 0, n);

			b = x.GetBytes(ExtExit);
			n = b.Length;
			ByteStream.PutInt16(f, (Int16)n);
			f.Write(b, 0, n);

			b = x.GetBytes(GoNext);
			n = b.Length;
			ByteStream.PutInt16(f, (Int16)n);
			f.Write(b, 0, n);

			// The pool is written before the slide records, matching the order FileIn reads them
			// back.
			Pool.FileOut(f);

			n = List.Count;
			for (int i=0 ; i < n ; i++)
			{
				PreSlide slide = (PreSlide)List[i];
				// Each slide is preceded by a 1, and the list ends with a 0, so no slide count is
				// stored.
				ByteStream.PutByte(f, (Byte)1);
				slide.FileOut(f);
			}

			ByteStream.PutByte(f, (Byte)0);			
			f.Close();

			// Path and Name are updated only after the file has been written and closed.
			Path = GetPath(fname);
			Name = GetName(fname);
		}

		public void FileIn(string fname)
		{
			if (File.Exists(fname))
			{
				FileStream f = new FileStream(fname, FileMode.Open, FileAccess.Read);		
				PreHead head = new PreHead();
				head.Test(f);

				Path = GetPath(fname);
				Name = GetName(fname);

				UTF8Encoding x = new UTF8Encoding();
				
				// Files from a newer version are rejected. Older ones load, and fields they lack
				// keep their current values.
				int v = ByteStream.GetByte(f);
				if (v > Version)
				{
					throw (new Exception("Library.PreShow.FileIn - Updated version required"));
				}

				byte[] b;
				int n = ByteStream.GetInt16(f);
				b = new Byte[n];
				f.Read(b, 0, n);
				Title = x.GetString(b, 0, n);

				AspectX = ByteStream.GetInt16(f);
				AspectY = ByteStream.GetInt16(f);

				// An out-of-range mode byte is clamped, so a value of 9 becomes 3.
				HeadMode = Math.Min(3, Math.Max(0, (int)ByteStream.GetByte(f)));
				HeadIndex = ByteStream.GetInt64(f);
				HeadSize = ByteStream.GetInt16(f);
				// Opacity fields exist only from version 2 on.
				if (v > 1)
				{
					HeadOpacity = ByteStream.GetInt16(f) % 256;
				}

				FootMode = Math.Min(3, Math.Max(0, (int)ByteStream.GetByte(f)));
				FootIndex = ByteStream.GetInt64(f);
				FootSize = ByteStream.GetInt16(f);
				if (v > 1)
				{
					FootOpacity = ByteStream.GetInt16(f) % 256;
				}

				Button = Math.Min(6, Math.Max(0, (int)ByteStream.GetByte(f)));

				// Custom and LangKey exist only from version 3 on.
				if (v > 2)
				{
					n = ByteStream.GetInt16(f);
					b = new Byte[n];
					f.Read(b, 0, n);
					Custom.TextIn(x.GetString(b, 0, n));

					n = ByteStream.GetInt16(f);
					b = new Byte[n];
					f.Read(b, 0, n);
					LangKey = x.GetString(b, 0, n);
				}

				n = ByteStream.GetInt16(f);
				b = new Byte[n];
				f.Read(b, 0, n);
				ExtEnter = x.GetString(b, 0, n);

				// ExtExit exists only from version 1 on.
				if (v > 0)
				{
					n = ByteStream.GetInt16(f);
					b = new Byte[n];
					f.Read(b, 0, n);
					ExtExit = x.GetString(b, 0, n);
				}

				n = ByteStream.GetInt16(f);
				b = new Byte[n];
				f.Read(b, 0, n);
				GoNext = x.GetString(b, 0, n);

				Pool.FileIn(f);

				List.Clear();

				bool exit = false;
				while (!exit)
				{
					// Reads record markers until a 0. Any value other than 0 or 1 throws.
					switch (ByteStream.GetByte(f))
					{
						case 0:
							exit = true;
							break;
						case 1:
							PreSlide slide = new PreSlide();
							slide.Parent = this;
							slide.FileIn(f);
							List.Add(slide);
							break;
						default:
							throw (new Exception("Library.PreShow.FileIn - Unknown record type"));
					}
				}

				f.Close();
			}
			else
			{
				throw (new Exception("Library.PreShow.FileIn - File \"" + fname + "\" not found."));
			}
		}

		/// <summary>
		/// Makes this show a copy of d. Strings are copied, Custom is rebuilt through a markup
		/// round trip, the pool is imported, and each slide is imported under this show as Parent.
		/// </summary>
		public void Import(PreShow d)
		{
			Design = d.Design;
			Path = String.Copy(d.Path);
			Name = String.Copy(d.Name);

			Title = String.Copy(d.Title);

			AspectX = d.AspectX;
			AspectY = d.AspectY;

			HeadMode = d.HeadMode;
			HeadIndex = d.HeadIndex;
			HeadSize = d.HeadSize;
			HeadOpacity = d.HeadOpacity;

			FootMode = d.FootMode;
			FootIndex = d.FootIndex;
			FootSize = d.FootSize;
			FootOpacity = d.FootOpacity;

			Button = d.Button;

			Custom.Reset();
			Custom.MarkupIn("<Packet>" + d.Custom.MarkupOut(false) + "</Packet>", "Packet");

			LangKey = String.Copy(d.LangKey);

			ExtEnter = String.Copy(d.ExtEnter);
			ExtExit = String.Copy(d.ExtExit);

			GoNext = String.Copy(d.GoNext);

			Pool.Import(d.Pool);

			List.Clear();
			int n = d.List.Count;
			for (int i=0 ; i < n ; i++)
			{
				PreSlide slide = new PreSlide();
				slide.Parent = this;
				slide.Import((PreSlide)d.List[i]);
				List.Add(slide);
			}
		}

		/// <summary>
		/// Repoints every use of pool key index_from to index_to, in each slide and in the header
		/// and footer. Header and footer are changed only while their mode is above 0.
		/// </summary>
		public void DoUpdate(long index_from, long index_to)
		{
			int n = List.Count;
			for (int i=0 ; i < n ; i++)
			{
				PreSlide slide = (PreSlide)List[i];
				slide.DoUpdate(index_from, index_to);
			}
			if ((HeadMode > 0) && (HeadIndex == index_from))
			{
				HeadIndex = index_to;
			}
			if ((FootMode > 0) && (FootIndex == index_from))
			{
				FootIndex = index_to;
			}
		}

		/// <summary>
		/// HeadOff runs first, so the previous image's pool reference is released before the new
		/// one is counted.
		/// </summary>
		public void HeadOn(int mode, Bitmap b)
		{
			HeadOff();
			HeadMode = mode;
			HeadIndex = Pool.ItemIn(b);
		}

		/// <summary>
		/// Does nothing when no header is set, which avoids an ItemOut call for an index the pool
		/// may not hold.
		/// </summary>
		public void HeadOff()
		{
			if (HeadMode > 0)
			{
				HeadMode = 0;
				Pool.ItemOut(HeadIndex);
				HeadIndex = 0;
			}
		}

		public void FootOn(int mode, Bitmap b)
		{
			FootOff();
			FootMode = mode;
			FootIndex = Pool.ItemIn(b);
		}

		public void FootOff()
		{
			if (FootMode > 0)
			{
				FootMode = 0;
				Pool.ItemOut(FootIndex);
				FootIndex = 0;
			}
		}

		/// <summary>
		/// Compares names ignoring case and returns the first match, or null.
		/// </summary>
		public PreSlide GetSlide(string name)
		{
			PreSlide find = null;
			int n = List.Count;
			for (int i=0 ; i < n ; i++)
			{
				PreSlide s = (PreSlide)List[i];
				if (String.Compare(name, s.Name, true) == 0)
				{
					find = s;
					break;
				}
			}
			return (find);
		}

		/// <summary>
		/// Fits the show's aspect ratio inside v. For v = 800x600 at 16:9, ba 1.78 is greater than
		/// va 1.33, so bx = 800 and by = 450. At 4:3 in 1000x600, the height is kept: bx = 800 and
		/// by = 600.
		/// </summary>
		public void GetSize(Size v, ref int bx, ref int by)
		{
			float va = (float)v.Width / (float)v.Height;
			float ba = (float)AspectX / (float)AspectY;

			if (ba > va)
			{
				bx = v.Width;
				by = (int)((float)v.Width / ba);
			}
			else
			{
				bx = (int)((float)v.Height * ba);
				by = v.Height;
			}
		}

		/// <summary>
		/// Reads only the header, the version byte and the title, without loading the rest of the
		/// file.
		/// </summary>
		public static string GetTitle(string fname)
		{
			string result = String.Empty;

			if (File.Exists(fname))
			{
				FileStream f = new FileStream(fname, FileMode.Open, FileAccess.Read);		
				PreHead head = new PreHead();
				head.Test(f);

				UTF8Encoding x = new UTF8Encoding();
				
				int v = ByteStream.GetByte(f);

				byte[] b;
				int n = ByteStream.GetInt16(f);
				b = new Byte[n];
				f.Read(b, 0, n);
				result = x.GetString(b, 0, n);

				f.Close();
			}
			else
			{
				throw (new Exception("Library.PreShow.GetTitle - File \"" + fname + "\" not found."));
			}

			return (result);
		}

		/// <summary>
		/// Returns everything up to and including the last backslash, or an empty string if there
		/// is none.
		/// </summary>
		private string GetPath(string fname)
		{
			return (fname.Substring(0, fname.LastIndexOf('\\') + 1));
		}

		/// <summary>
		/// For "C:\shows\demo.x" the result is "demo". If the last dot comes before the last
		/// backslash, as in "a.b\demo", the name runs to the end of the string.
		/// </summary>
		private string GetName(string fname)
		{
			int start = fname.LastIndexOf('\\');
			int end = fname.LastIndexOf('.');
			if (end <= start)
			{
				end = fname.Length;
			}
			return (fname.Substring(start + 1, end - start - 1));
		}
	}
}
