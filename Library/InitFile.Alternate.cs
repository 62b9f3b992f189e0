/*
 * Keeps named string settings in a sorted list, read from and written as "key=value" lines. Typed
 * getters parse the stored text and return a zero-like default on any failure. Typed setters
 * format values into the text form those getters read. With no Parent, FileLoad and FileSave read
 * and write a UTF-8 file. With a Parent, the whole text is kept as one value in the parent, keyed
 * by the file name without folder and extension, so one settings set can hold others. FileText
 * replaces all entries, so loading is never a merge.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Text;

namespace Library {
	////////////////////////////////////////////////////////////////////////////
	// InitFile
	////////////////////////////////////////////////////////////////////////////
	public class InitFile {
		////////////////////////////////////////////////////////////////////////
		// NoN
		////////////////////////////////////////////////////////////////////////
		public InitFile() {
			// NoN
			Parent=null;
			// The SortedList keeps keys ordered, which fixes the order of both List and ToString.
			Token=new SortedList();
		}
		////////////////////////////////////////////////////////////////////////
		// Interface
		////////////////////////////////////////////////////////////////////////
		public InitFile Parent;
		////////////////////////////////////////////////////////////////////////
		// Interface - Convenience
		////////////////////////////////////////////////////////////////////////
		public string GetString(string tkey) {
			// A missing key gives an empty string rather than null.
			return TokenGet(tkey);
		}
		public short GetInt16(string tkey) {
			// A missing key yields an empty string, which fails conversion and gives 0. Missing,
			// unparseable and out-of-range values such as "40000" therefore all look the same.
			string s=TokenGet(tkey);
			short result=0;
			try {
				result=Convert.ToInt16(s);
			}
			catch {
				result=0; // :(
			}
			return result;
		}
		public int GetInt32(string tkey) {
			string s=TokenGet(tkey);
			int result=0;
			try {
				result=Convert.ToInt32(s);
			}
			catch {
				result=0; // :(
			}
			return result;
		}
		public long GetInt64(string tkey) {
			string s=TokenGet(tkey);
			long result=0L;
			try {
				result=Convert.ToInt64(s);
			}
			catch {
				result=0L; // :(
			}
			return result;
		}
		/// <summary>
		/// Parsed with the current culture, matching the culture the float TokenSet overload writes
		/// with; only the PointF and SizeF forms use the invariant culture.
		/// </summary>
		public float GetSingle(string tkey) {
			string s=TokenGet(tkey);
			float result=0.0F;
			try {
				result=Convert.ToSingle(s);
			}
			catch {
				result=0.0F; // :(
			}
			return result;
		}
		public double GetDouble(string tkey) {
			string s=TokenGet(tkey);
			double result=0.0;
			try {
				result=Convert.ToDouble(s);
			}
			catch {
				result=0.0; // :(
			}
			return result;
		}
		public decimal GetDecimal(string tkey) {
			string s=TokenGet(tkey);
			decimal result=0.0m;
			try {
				result=Convert.ToDecimal(s);
			}
			catch {
				result=0.0m; // :(
			}
			return result;
		}
		public bool GetBoolean(string tkey) {
			string s=TokenGet(tkey);
			bool result=false;
			try {
				result=Convert.ToBoolean(s);
			}
			catch {
				result=false; // :(
			}
			return result;
		}
		public DateTime GetDateTime(string tkey) {
			string s=TokenGet(tkey);
			// Zero ticks, midnight of 1 January of year 1, stands for a missing or unreadable
			// date.
			DateTime result=new DateTime(0L);
			try {
				result=Convert.ToDateTime(s);
			}
			catch {
				result=new DateTime(0L); // :(
			}
			return result;
		}
		public Color GetColor(string tkey) {
			// Expects exactly three comma-separated parts "r,g,b"; any other count, or a part
			// outside 0-255, which makes FromArgb throw, leaves Black.
			string s=TokenGet(tkey);
			Color result=Color.Black;
			try {
				string[] array=s.Split(new char[]{',',});
				if(array.Length==3) {
					int r=Convert.ToInt32(array[0]);
					int g=Convert.ToInt32(array[1]);
					int b=Convert.ToInt32(array[2]);
					result=Color.FromArgb(r,g,b);
				}
			}
			catch {
				// ignore
			}
			return result;
		}
		public Point GetPoint(string tkey) {
			// X is assigned before Y is parsed, so "12,abc" returns (12,0) rather than
			// Point.Empty.
			string s=TokenGet(tkey);
			Point result=Point.Empty;
			try {
				string[] array=s.Split(new char[]{',',});
				if(array.Length==2) {
					result.X=Convert.ToInt32(array[0]);
					result.Y=Convert.ToInt32(array[1]);
				}
			}
			catch {
				// ignore
			}
			return result;
		}
		public PointF GetPointF(string tkey) {
			string s=TokenGet(tkey);
			// Converting Point.Empty gives a PointF of (0,0).
			PointF result=(PointF)Point.Empty;
			try {
				string[] array=s.Split(new char[]{',',});
				if(array.Length==2) {
					result.X=Convert.ToSingle(array[0],CultureInfo.InvariantCulture);
					result.Y=Convert.ToSingle(array[1],CultureInfo.InvariantCulture);
				}
			}
			catch {
				// ignore
			}
			return result;
		}
		public Size GetSize(string tkey) {
			string s=TokenGet(tkey);
			Size result=Size.Empty;
			try {
				string[] array=s.Split(new char[]{',',});
				if(array.Length==2) {
					result.Width=Convert.ToInt32(array[0]);
					result.Height=Convert.ToInt32(array[1]);
				}
			}
			catch {
				// ignore
			}
			return result;
		}
		public SizeF GetSizeF(string tkey) {
			string s=TokenGet(tkey);
			SizeF result=SizeF.Empty;
			try {
				string[] array=s.Split(new char[]{',',});
				if(array.Length==2) {
					result.Width=Convert.ToSingle(array[0],CultureInfo.InvariantCulture);
					result.Height=Convert.ToSingle(array[1],CultureInfo.InvariantCulture);
				}
			}
			catch {
				// ignore
			}
			return result;
		}
		////////////////////////////////////////////////////////////////////////
		// Interface - List
		////////////////////////////////////////////////////////////////////////
		public string[] List() {
			// return list of tokens
			string s=String.Empty;
			// Keys are joined with tabs and split again. New keys pass ValidateKey, so they hold
			// no tab and each comes back whole. With no keys, an empty array is returned.
			int count=Token.Count;
			if(count>0) {
				for(int a=0;a<count;a++) {
					if(a>0) {
						s+='\t';
					}
					s+=(string)Token.GetKey(a);
				}
			}
			string[] result=new string[0];
			if(s.Length!=0) {
				result=s.Split(new char[]{'\t',});
			}
			return result;
		}
		////////////////////////////////////////////////////////////////////////
		// Interface - Key
		////////////////////////////////////////////////////////////////////////
		public bool Exists(string tkey) {
			// Keys are trimmed both here and when stored, so " size " and "size" name the same
			// entry.
			string key=tkey.Trim();
			bool result=true;
			if(Token.IndexOfKey(key)==-1) {
				result=false;
			}
			return result;
		}
		/// <summary>
		/// Returns the key as given, untrimmed, so it can be passed straight to a getter, or throws
		/// if the key is absent.
		/// </summary>
		public string TokenAssert(string tkey) {
			if(!Exists(tkey)) {
				throw new Exception(
					"Library.InitFile - Key \""+
					tkey+
					"\" not found"
				);
			}
			return tkey;
		}
		public void TokenClear() {
			Token.Clear();
		}
		////////////////////////////////////////////////////////////////////////
		// Interface - Value Get
		////////////////////////////////////////////////////////////////////////
		public string TokenGet(string tkey) {
			// Only the key is trimmed; the stored value comes back exactly as saved.
			string key=tkey.Trim();
			string result=String.Empty;
			int index=Token.IndexOfKey(key);
			if(index!=-1) {
				result=(string)Token.GetByIndex(index);
			}
			return result;
		}
		////////////////////////////////////////////////////////////////////////
		// Interface - Value Set
		////////////////////////////////////////////////////////////////////////
		public void TokenSet(string tkey,string tdata) {
			// Both key and value are trimmed, so a value with leading or trailing spaces cannot be
			// stored. An existing key is overwritten without checks; only a new key goes through
			// ValidateKey, which throws for a bad name.
			string key=tkey.Trim();
			string data=tdata.Trim();
			int index=Token.IndexOfKey(key);
			if(index!=-1) {
				Token.SetByIndex(index,data);
			}
			else {
				ValidateKey(key);
				Token.Add(key,data);
			}
		}
		public void TokenSet(string tkey,short tdata) {
			TokenSet(tkey,tdata.ToString());
		}
		public void TokenSet(string tkey,int tdata) {
			TokenSet(tkey,tdata.ToString());
		}
		public void TokenSet(string tkey,long tdata) {
			TokenSet(tkey,tdata.ToString());
		}
		public void TokenSet(string tkey,float tdata) {
			TokenSet(tkey,tdata.ToString());
		}
		public void TokenSet(string tkey,double tdata) {
			TokenSet(tkey,tdata.ToString());
		}
		public void TokenSet(string tkey,decimal tdata) {
			TokenSet(tkey,tdata.ToString());
		}
		public void TokenSet(string tkey,bool tdata) {
			TokenSet(tkey,tdata.ToString());
		}
		public void TokenSet(string tkey,DateTime tdata) {
			// A date whose time is exactly midnight is stored as the short date ("d"), any other
			// as the general date and time ("G"), both in the current culture.
			string format="G";
			if(tdata.TimeOfDay==TimeSpan.Zero) {
				format="d";
			}
			TokenSet(tkey,tdata.ToString(format));
		}
		public void TokenSet(string tkey,Color tdata) {
			// Only red, green and blue are written, so alpha is lost and GetColor returns an
			// opaque colour.
			TokenSet(tkey,tdata.R.ToString()+","+tdata.G.ToString()+","+tdata.B.ToString());
		}
		public void TokenSet(string tkey,Point tdata) {
			TokenSet(tkey,tdata.X.ToString()+","+tdata.Y.ToString());
		}
		public void TokenSet(string tkey,PointF tdata) {
			TokenSet(tkey,tdata.X.ToString(CultureInfo.InvariantCulture)+","+tdata.Y.ToString(CultureInfo.InvariantCulture));
		}
		public void TokenSet(string tkey,Size tdata) {
			TokenSet(tkey,tdata.Width.ToString()+","+tdata.Height.ToString());
		}
		public void TokenSet(string tkey,SizeF tdata) {
			TokenSet(tkey,tdata.Width.ToString(CultureInfo.InvariantCulture)+","+tdata.Height.ToString(CultureInfo.InvariantCulture));
		}
		////////////////////////////////////////////////////////////////////////
		// Interface - File
		////////////////////////////////////////////////////////////////////////
		public void FileLoad(string fname) {
			// Without a Parent, a missing file leaves text empty, so FileText clears every entry
			// and loads nothing.
			string text=String.Empty;
			if(Parent==null) {
				// load from file
				if(File.Exists(fname)) {
					// The whole file is read in one call, and the bytes are decoded as UTF-8.
					FileStream fs=new FileStream(fname,FileMode.Open,FileAccess.Read);
					int count=(int)fs.Length;
					byte[] buffer=new byte[count];
					fs.Read(buffer,0,count);
					fs.Close();
					UTF8Encoding u=new UTF8Encoding();
					text=u.GetString(buffer,0,count);
				}
			}
			else {
				// load from dictionary
				int a=-1;
				int z=-1;
				// For "C:\cfg\app.ini", a is the last backslash and z the last dot, so the key is
				// "app". With no dot, or a dot only in a folder name, z moves to the end; with no
				// backslash, a is -1 and the name starts at index 0.
				a=fname.LastIndexOf('\\');
				z=fname.LastIndexOf('.');
				if(z<=a) {
					z=fname.Length;
				}
				string key=fname.Substring(a+1,z-a-1);
				text=Parent.TokenGet(key);
			}
			FileText(text);
		}
		public void FileText(string text) {
			// Entries are cleared first, so after an exception only the lines before the bad one
			// remain loaded.
			TokenClear();
			string key=String.Empty;
			string val=String.Empty;
			// State 0 expects a key, 1 expects "=", and 2 expects the value that must end the
			// line.
			int state=0;
			TextParse parse=new TextParse();
			parse.FileText(text);
			while(!parse.EndOfFile) {
				// The line is read before NextWord, so errors report the line the word came from.
				int line=parse.LineNumber;
				TextParseWord tpw=parse.NextWord();
				switch(state) {
				case 0:
					// A key that is alone on its line has no "=", so the line is rejected.
					if(parse.EndOfLine) {
						throw new Exception(
							"Library.InitFile - Invalid format in line "+
							line.ToString()
						);
					}
					key=tpw.text;
					state=1;
					break;
				case 1:
					if(String.Compare(tpw.text,"=",true)==0) {
						// val
						if(parse.EndOfLine) {
							try {
								TokenSet(key,val);
							}
							catch(Exception e) {
								// Rethrows a TokenSet failure, such as an invalid key, with the
								// line number appended.
								throw new Exception(
									e.Message+
									" in line "+
									line.ToString()
								);
							}
							key=String.Empty;
							val=String.Empty;
							state=0;
						}
						else {
							state=2;
						}
					}
					else {
						throw new Exception(
							"Library.InitFile - Invalid format in line "+
							line.ToString()
						);
					}
					break;
				case 2:
					// The value must be the last word on the line; a further word makes the line
					// invalid.
					if(parse.EndOfLine) {
						val=tpw.text;
						try {
							TokenSet(key,val);
						}
						catch(Exception e) {
							throw new Exception(
								e.Message+
								" in line "+line.ToString()
							);
						}
						key=String.Empty;
						val=String.Empty;
						state=0;
					}
					else {
						throw new Exception(
							"Library.InitFile - Invalid format in line "+
							line.ToString()
						);
					}
					break;
				}
			}
		}
		public void FileSave(string fname) {
			// The text is built once, whichever target is used.
			string text=ToString();
			if(Parent==null) {
				// save to file
				FileStream fs=new FileStream(fname,FileMode.Create,FileAccess.Write);
				UTF8Encoding u=new UTF8Encoding();
				byte[] buffer=u.GetBytes(text);
				int count=buffer.Length;
				fs.Write(buffer,0,count);
				fs.Close();
			}
			else {
				// save to dictionary
				int a=-1;
				int z=-1;
				a=fname.LastIndexOf('\\');
				z=fname.LastIndexOf('.');
				if(z<=a) {
					z=fname.Length;
				}
				string key=fname.Substring(a+1,z-a-1);
				// This only updates the parent in memory; the parent's own FileSave is what writes
				// it out. The derived key must pass the parent's ValidateKey when it is new.
				Parent.TokenSet(key,text);
			}
		}
		////////////////////////////////////////////////////////////////////////
		// Interface - C# Indexer
		////////////////////////////////////////////////////////////////////////
		public string this [string tkey] {
			get {
				// Same trimming and missing-key rules as TokenGet and TokenSet.
				return TokenGet(tkey);
			}
			set {
				TokenSet(tkey,value);
			}
		}
		////////////////////////////////////////////////////////////////////////
		// Internal Overrides
		////////////////////////////////////////////////////////////////////////
		public override string ToString() {
			// return native format
			string s=String.Empty;
			// Writes one key=value line per entry, ending in CRLF, in key order, with each value
			// passed through TextParse.Escape.
			for(int a=Token.Count,b=0;b<a;b++) {
				s+=(string)Token.GetKey(b);
				s+="=";
				s+=TextParse.Escape((string)Token.GetByIndex(b),'"');
				s+="\r\n";
			}
			return s;
		}
		////////////////////////////////////////////////////////////////////////
		// Internal
		////////////////////////////////////////////////////////////////////////
		private SortedList Token;
		////////////////////////////////////////////////////////////////////////
		// Internal
		////////////////////////////////////////////////////////////////////////
		private void ValidateKey(string qkey) {
			// Keys must be ASCII letters, digits or underscores, not start with a digit, and not
			// be empty. "_a1" passes, while "1a" and "a-b" throw.
			bool invalid=false;
			int length=qkey.Length;
			if(length==0) {
				invalid=true;
			}
			for(int a=0;a<length;a++) {
				char c=qkey[a];
				if(
					((c>='A')&&(c<='Z'))||
					((c>='a')&&(c<='z'))||
					(c=='_')
				) {
					// valid at any position
					continue;
				}
				if(
					(a>0)&&(
						(c>='0')&&(c<='9')
					)
				) {
					// valid subsequent character
					continue;
				}
				invalid=true;
				break;
			}
			if(invalid) {
				throw new Exception(
					"Library.InitFile - Key \""+
					qkey+
					"\" invalid"
				);
			}
		}
	}
}
