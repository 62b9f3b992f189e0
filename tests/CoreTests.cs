using System;
using System.IO;
using System.Text;
using Library;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The library core the launcher starts on: a resource file written by ResFile and read by
	/// ResLoad as "file|entry", its Launch.Init read by InitFile through TextParse; the checksums
	/// and the compression the resource and update files rest on; the script words of the update
	/// and first-run scripts. Each test works in a folder of its own and removes it.
	/// </summary>
	public class CoreTests : IDisposable
	{
		readonly string dir;

		public CoreTests()
		{
			Bin.Enter();
			dir = Path.Combine(Path.GetTempPath(), "CoreTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
		}

		// The launcher shows its splash, and sizes itself to it, from the shipped resource file.
		[Fact]
		public void LauncherSplashIsShipped()
		{
			using (System.Drawing.Bitmap splash = new ResLoad().LoadImage("LaunchCritical.NETRes|Splash.bmp"))
				Assert.True(splash.Width > 160 && splash.Height > 120);
		}

		/// <summary>
		/// As the launcher reads it: LaunchCritical.NETRes made by ResFile (Make, Insert, LZW where
		/// it pays), Launch.Init loaded by ResLoad and parsed by InitFile.
		/// </summary>
		[Fact]
		public void LaunchInitPackedReadAndParsed()
		{
			string src = Path.Combine(dir, "src");
			Directory.CreateDirectory(src);
			string init = Path.Combine(src, "Launch.Init");
			File.WriteAllText(init,
				"FormName = \"StretchForm\"\r\n" +
				"FormType = \"LibBaseForm\"\r\n" +
				"\r\n" +
				"ServiceURL = \"http://localhost:8080/Service.asmx\"\r\n" +
				"ServiceTimeout = 30000\r\n" +
				"StoreLocal = True\r\n" +
				"ContactName = \"Support \\\"Desk\\\"\"\r\n" +
				"NameProduct =\r\n");
			string logo = Path.Combine(src, "Splash.bmp");
			byte[] image = new byte[20000];
			for (int i = 0; i < image.Length; i++) image[i] = (byte)(i % 13);
			File.WriteAllBytes(logo, image);

			string res = Path.Combine(dir, "LaunchCritical.NETRes");
			ResFile file = new ResFile();
			file.Make(res);
			file.Insert(res, new string[] { init, logo }, ResCompress.Auto);

			// entries are named by file name, whatever the separator of the path they came from
			ResFileDir d = file.GetDir(res);
			Assert.Equal(2, d.Directory.Count);
			Assert.Equal("Launch.Init", ((ResFileDirEntry)d.Directory[0]).Name);
			Assert.Equal((byte)ResCompress.LZW, ((ResFileDirEntry)d.Directory[1]).Compress);

			ResLoad load = new ResLoad();
			InitFile com = new InitFile();
			com.FileText(load.LoadString(res + "|" + "Launch.Init"));

			Assert.Equal("StretchForm", com.GetString(com.TokenAssert("FormName")));
			Assert.Equal("LibBaseForm", com.GetString(com.TokenAssert("FormType")));
			Assert.Equal("http://localhost:8080/Service.asmx", com.GetString("ServiceURL"));
			Assert.Equal(30000, com.GetInt32("ServiceTimeout"));
			Assert.True(com.GetBoolean("StoreLocal"));
			Assert.Equal("Support \"Desk\"", com.GetString("ContactName"));
			Assert.Equal(string.Empty, com.GetString("NameProduct"));
			Assert.Equal(image, load.LoadByte(res + "|Splash.bmp"));

			// InitFile writes what it reads back
			InitFile again = new InitFile();
			again.FileText(com.ToString());
			Assert.Equal("Support \"Desk\"", again.GetString("ContactName"));
		}

		/// <summary>
		/// The launcher's error paths: an entry the file lacks, a file that is no resource file,
		/// a Launch.Init line that is not "key = value".
		/// </summary>
		[Fact]
		public void MissingEntryBrokenFileAndBadLineThrow()
		{
			string init = Path.Combine(dir, "Launch.Init");
			File.WriteAllText(init, "FormName = \"StretchForm\"\r\n");
			string res = Path.Combine(dir, "LaunchCritical.NETRes");
			ResFile file = new ResFile();
			file.Make(res);
			file.Insert(res, new string[] { init }, ResCompress.Auto);

			ResLoad load = new ResLoad();
			Exception e = Assert.Throws<Exception>(() => load.LoadString(res + "|Credential.Init"));
			Assert.Contains("\"Credential.Init\" not found", e.Message);
			Assert.False(load.Exists(res + "|Credential.Init"));
			Assert.True(load.Exists(res + "|Launch.Init"));

			string broken = Path.Combine(dir, "Broken.NETRes");
			File.WriteAllText(broken, "FormName = \"StretchForm\"\r\n");
			Assert.Throws<Exception>(() => load.LoadString(broken + "|Launch.Init"));

			InitFile com = new InitFile();
			e = Assert.Throws<Exception>(() => com.FileText("FormName = \"StretchForm\"\r\nFormType LibBaseForm\r\n"));
			Assert.Contains("line 2", e.Message);
		}

		[Fact]
		public void ChecksumsOfKnownString()
		{
			byte[] data = new UTF8Encoding().GetBytes("123456789");

			CRC32 crc32 = new CRC32();
			crc32.Start();
			crc32.DoData(data, 4);
			crc32.DoData(new UTF8Encoding().GetBytes("56789"));
			crc32.Stop();
			Assert.Equal(0xCBF43926L, crc32.CRC);

			CRC16 crc16 = new CRC16();
			crc16.Start();
			crc16.DoData(data);
			crc16.Stop();
			Assert.Equal(0xBB3D, crc16.CRC);
		}

		// A value written by AutoType.Text reads back the same under a culture with other separators.
		[Fact]
		public void AutoTypeReadsBackWhatItWrites()
		{
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				Assert.Equal(1.5m, AutoType.Data(AutoType.Text(1.5m)));
				Assert.Equal(new DateTime(2020, 1, 2), AutoType.Data(AutoType.Text(new DateTime(2020, 1, 2))));
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		/// <summary>
		/// CompOut gives back what CompIn packed, across table resets; data that does not shrink
		/// comes back unchanged, which callers take as "stored raw".
		/// </summary>
		[Fact]
		public void CompLZWRoundTrip()
		{
			byte[] text = new byte[200000];
			for (int i = 0; i < text.Length; i++) text[i] = (byte)("Stretch IRA " + (i / 12 % 1000))[i % 12];
			byte[] packed = CompLZW.CompIn(text);
			Assert.True(packed.Length < text.Length / 4);
			Assert.Equal(text, CompLZW.CompOut(packed));

			byte[] noise = new byte[5000];
			new Random(7).NextBytes(noise);
			Assert.Equal(noise, CompLZW.CompIn(noise));

			Assert.Throws<Exception>(() => CompLZW.CompOut(new byte[] { 255, 255, 0, 0, 1 }));
		}

		// A packet's markup, as ModStretch stores DataIn, keeps a double that prints in exponent form.
		[Fact]
		public void PacketMarkupKeepsASmallDouble()
		{
			Packet p = new Packet();
			p["Rate"] = 0.00001d;
			Packet q = new Packet();
			q.MarkupIn("<Packet>" + p.MarkupOut(false) + "</Packet>", "Packet");
			Assert.Equal(0.00001d, q.GetDouble("Rate"));
		}

		/// <summary>
		/// Words as the scripts and Packet read them: a quoted literal with escapes, an indexed
		/// variable, a date literal, numbers and marks.
		/// </summary>
		[Fact]
		public void TextParseQuotedAndIndexedWords()
		{
			TextParse p = new TextParse();
			p.FileText("Set list[i, 2] = \"a \\\"b\\\"\\r\\n\" 'Jan 31, 2004', -5\r\n\r\nx");

			TextParseWord w = p.NextWord();
			Assert.Equal("Set", w.text);
			Assert.False(p.EndOfLine);

			w = p.NextWord();
			Assert.Equal("list", w.text);
			Assert.False(w.quoted);
			Assert.Equal(2, w.index.Count);
			Assert.Equal("i", ((TextParseWord)w.index[0]).text);
			Assert.Equal(2L, ((TextParseWord)w.index[1]).data);

			Assert.Equal("=", p.NextWord().text);

			w = p.NextWord();
			Assert.True(w.quoted);
			Assert.Equal('"', w.quote);
			Assert.Equal("String", w.type);
			Assert.Equal("a \"b\"\r\n", w.text);
			Assert.Equal("\"a \\\"b\\\"\\r\\n\"", TextParse.Escape(w.text, '"'));

			w = p.NextWord();
			Assert.Equal('\'', w.quote);
			Assert.Equal("DateTime", w.type);
			Assert.Equal(new DateTime(2004, 1, 31), w.data);

			// a sign after a mark
			Assert.Equal(",", p.NextWord().text);
			w = p.NextWord();
			Assert.Equal(-5L, w.data);
			Assert.True(p.EndOfLine);
			Assert.Equal(3, p.LineNumber);
			Assert.Equal("x", p.NextWord().text);
			Assert.True(p.EndOfFile);

			p.FileText("Set s = \"open");
			p.NextWord(); p.NextWord(); p.NextWord();
			Exception e = Assert.Throws<Exception>(() => p.NextWord());
			Assert.Contains("Unterminated", e.Message);
		}

		/// <summary>
		/// The update and first-run scripts: blocks, loops and jumps run on the parser's lines and
		/// saved cursors; an error names the line of the command.
		/// </summary>
		[Fact]
		public void ScriptRunsBlocksLoopsAndJumps()
		{
			ScriptEngine engine = new ScriptEngine();
			Packet bank = new Packet();
			object result = engine.Process(
				"; count to five\r\n" +
				"Set i = 0\r\n" +
				"Set s = \"\"\r\n" +
				"Do\r\n" +
				"  Set i = i + 1\r\n" +
				"  If i = 3\r\n" +
				"    Set s = s + \"3\"\r\n" +
				"  Else\r\n" +
				"    Set s = s + \".\" ; not three\r\n" +
				"  EndIf\r\n" +
				"Loop i < 5\r\n" +
				"Goto done\r\n" +
				"Set s = \"skipped\"\r\n" +
				": done\r\n" +
				"Return s\r\n", bank);
			Assert.Equal("..3..", result);
			Assert.Equal(5L, bank["i"]);

			Exception e = Assert.Throws<Exception>(() => engine.Process("Set a = 1\r\n\r\nEndIf\r\n", bank));
			Assert.Contains("line 3", e.Message);
		}

		/// <summary>
		/// A packet's markup that starts with an XML declaration, and a value that is only a slash.
		/// </summary>
		[Fact]
		public void PacketMarkupWithDeclarationAndSlashValue()
		{
			Packet bank = new Packet();
			bank.MarkupIn("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Packet>\r\n\t<Sep Data=\"/\" />\r\n</Packet>\r\n", "Packet");
			Assert.Equal("/", bank.GetString("Sep"));
		}
	}
}
