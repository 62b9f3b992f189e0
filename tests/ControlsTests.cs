using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Library;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The shared controls, pop-ups and devices (steps 4 and 14): the smooth scroll's eased path,
	/// the tree's layout, the ledger's hit test, the pop-ups through the user32 calls as they run
	/// here, the crop of an acquired image, the GIF writer and the SMTP mail.
	/// </summary>
	public class ControlsTests
	{
		static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}

		/// <summary>
		/// Runs the loop until the condition holds or the time is out.
		/// </summary>
		static bool PumpUntil(Func<bool> done, int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return done();
		}

		// ----- AnimPath, through the smooth scroll -----------------------------------------

		[Fact]
		public void SmoothScrollGlidesToItsStop()
		{
			var scroll = new SmoothScroll();
			var seen = new List<Point>();
			scroll.ScrollToPoint = delegate(Point p) { seen.Add(p); };
			scroll.Setup(new Point(0, 0), new Point(60, 300));
			scroll.Begin();
			Assert.True(scroll.Busy);
			int ticks = 0;
			while (scroll.Timer()) ticks++;
			Assert.False(scroll.Busy);
			// Both axes arrive together, on the stop, in few ticks, never going back.
			Assert.Equal(new Point(60, 300), seen[seen.Count - 1]);
			Assert.True(ticks <= 12, "took " + ticks + " ticks");
			for (int i = 1; i < seen.Count; i++) Assert.True(seen[i].Y > seen[i - 1].Y);
			Assert.True(seen[1].Y - seen[0].Y < seen[4].Y - seen[3].Y, "the path speeds up");
		}

		[Theory]
		[InlineData(1)]
		[InlineData(5)]
		[InlineData(12)]
		[InlineData(13)]
		[InlineData(40)]
		[InlineData(1000)]
		public void AnimPathLandsExactlyOnStop(int length)
		{
			var path = new AnimPath();
			path.Begin(0, length, 4, 2, 0, 64, new decimal[] { 8, 4 });
			decimal last = 0;
			var moves = new List<decimal>();
			while (path.Timer())
			{
				Assert.True(path.State > last && path.State <= length);
				moves.Add(path.State - last);
				last = path.State;
			}
			Assert.Equal(length, path.State);
			Assert.False(path.Busy);
			// A long path closes with the braking steps.
			if (length > 12) Assert.Equal(new decimal[] { 8, 4 }, moves.GetRange(moves.Count - 2, 2).ToArray());
		}

		[Fact]
		public void AnimPathOfNoLengthDoesNotRun()
		{
			var scroll = new SmoothScroll();
			int calls = 0;
			scroll.ScrollToPoint = delegate(Point p) { calls++; };
			scroll.Setup(new Point(5, 5), new Point(5, 5));
			scroll.Begin();
			Assert.False(scroll.Busy);
			Assert.False(scroll.Timer());
			Assert.Equal(0, calls);
		}

		// ----- CtrlTree layout ---------------------------------------------------------------

		[Fact]
		public void TreeLaysOutNestedNodesByLevel()
		{
			var tree = new CtrlTree();
			tree.Size = new Size(300, 300);
			var a = new CtrlTreeNode("Company");
			var a1 = new CtrlTreeNode("System one");
			var a2 = new CtrlTreeNode("System two");
			var x = new CtrlTreeNode("Product");
			var b = new CtrlTreeNode("Other company");
			tree.Root.NodeAdd(a);
			a.NodeAdd(a1);
			a.NodeAdd(a2);
			a1.NodeAdd(x);
			tree.Root.NodeAdd(b);
			tree.NodeSelected = x;   // lays the tree out
			int indent = tree.Root.SizeOfIndent;

			// Each level one indent in, each row under the one before, in tree order.
			Assert.Equal(0, a.Area.X);
			Assert.Equal(a.Area.X + indent, a1.Area.X);
			Assert.Equal(a1.Area.X + indent, x.Area.X);
			Assert.Equal(a1.Area.X, a2.Area.X);
			Assert.Equal(a.Area.Bottom, a1.Area.Y);
			Assert.Equal(a1.Area.Bottom, x.Area.Y);
			Assert.Equal(x.Area.Bottom, a2.Area.Y);
			Assert.Equal(a2.Area.Bottom, b.Area.Y);
			// A node's whole area holds its children; the root's holds the tree.
			Assert.True(a.AreaAll.Contains(x.Area) && a.AreaAll.Contains(a2.Area));
			Assert.Equal(b.Area.Bottom, tree.Root.AreaAll.Height);
			Assert.True(tree.Root.AreaAll.Width >= x.Area.Right);

			// Closing a node hides its children and moves what follows up.
			a1.IsExpanded = false;
			Assert.False(x.IsExposed);
			Assert.Equal(a1.Area.Bottom, a2.Area.Y);
			Assert.Null(tree.NodeSelected);   // a hidden node cannot stay selected
			// A node made invisible takes no row.
			a2.IsVisible = false;
			Assert.False(a2.IsExposed);
			Assert.Equal(a1.Area.Bottom, b.Area.Y);
			tree.Dispose();
		}

		[Fact]
		public void TreeRowMakesRoomForCheckBox()
		{
			var tree = new CtrlTree();
			tree.Size = new Size(300, 300);
			var n = new CtrlTreeNode("Product");
			tree.Root.NodeAdd(n);
			tree.NodeTracked = n;
			int plain = n.Area.Width;
			n.CheckBox = true;
			Assert.Equal(plain + 1 + tree.Root.SizeOfCheck + 2, n.Area.Width);
			tree.Dispose();
		}

		// ----- CtrlLedger hit testing -------------------------------------------------------

		static CtrlLedger Ledger(int rows)
		{
			return Ledger(rows, 0);
		}

		// A ledger of two columns (100 and 50 px) under one heading row, rows of 16 px; the
		// second column of row `gap` is left empty.
		static CtrlLedger Ledger(int rows, int gap)
		{
			var l = new CtrlLedger();
			l.Size = new Size(300 + SystemInformation.VerticalScrollBarWidth, 200 + SystemInformation.HorizontalScrollBarHeight);
			l.Suspend();
			l.XSize(1, 100);
			l.XSize(2, 50);
			for (int j = 1; j <= rows; j++) l.YSize(j, 16);
			l.HeadingSize = 1;
			l[1, 1] = "Name";
			l[2, 1] = "Age";
			for (int j = 2; j <= rows; j++) { l[1, j] = "Row " + j; if (j != gap) l[2, j] = j.ToString(); }
			l.Resume();
			return l;
		}

		[Fact]
		public void LedgerTranslatesPointsToCells()
		{
			var l = Ledger(10);
			int x = 0, y = 0;
			Rectangle r = Rectangle.Empty;
			Point p = Point.Empty;

			// The heading sits at the top; its line is below it, then the body rows.
			l.Translate(120, 5, ref x, ref y, ref r, ref p);
			Assert.Equal(new[] { 2, 1 }, new[] { x, y });
			Assert.Equal(new Rectangle(100, 0, 50, 16), r);
			Assert.Equal(new Point(20, 5), p);

			l.Translate(120, 52, ref x, ref y, ref r, ref p);
			Assert.Equal(new[] { 2, 4 }, new[] { x, y });
			Assert.Equal(new Rectangle(100, 17 + 32, 50, 16), r);
			Assert.Equal(new Point(20, 3), p);

			// HitTest keeps the body only.
			int hx = -1, hy = -1;
			l.HitTest(120, 5, ref hx, ref hy);
			Assert.Equal(new[] { 0, 0 }, new[] { hx, hy });
			l.HitTest(10, 52, ref hx, ref hy);
			Assert.Equal(new[] { 1, 4 }, new[] { hx, hy });

			// Past the last column or row, or on the scroll bar, is no cell.
			l.Translate(200, 52, ref x, ref y, ref r, ref p);
			Assert.Equal(new[] { 0, 0 }, new[] { x, y });
			Assert.Equal(Rectangle.Empty, r);
			l.Translate(10, 17 + 9 * 16 + 2, ref x, ref y, ref r, ref p);
			Assert.Equal(new[] { 0, 0 }, new[] { x, y });
			l.Translate(305, 52, ref x, ref y, ref r, ref p);
			Assert.Equal(new[] { 0, 0 }, new[] { x, y });
			l.Dispose();
		}

		[Fact]
		public void LedgerSpanningCellOwnsTheSlotsItCovers()
		{
			var l = Ledger(10, 5);
			l.SetSpan(1, 5, new Size(2, 1));
			int x = 0, y = 0;
			Rectangle r = Rectangle.Empty;
			Point p = Point.Empty;
			// Row 5 is at 17 + 3 * 16; column 2's slot is under the span of column 1.
			l.Translate(130, 17 + 48 + 4, ref x, ref y, ref r, ref p);
			Assert.Equal(new[] { 1, 5 }, new[] { x, y });
			Assert.Equal(new Rectangle(0, 65, 150, 16), r);
			Assert.Equal(new Point(130, 4), p);
			l.Dispose();
		}

		[Fact]
		public void LedgerFindsCellsAfterScrollingThemIntoView()
		{
			var l = Ledger(40);
			var f = new Form();
			f.Controls.Add(l);
			f.Show();
			try
			{
				// The smooth scroll runs to its end before BringIntoView returns.
				Point at = l.BringIntoView(1, 40);
				int x = 0, y = 0;
				l.HitTest(at.X + 5, at.Y + 5, ref x, ref y);
				Assert.Equal(new[] { 1, 40 }, new[] { x, y });
				// The heading stays where it was.
				Rectangle r = Rectangle.Empty;
				Point p = Point.Empty;
				l.Translate(5, 5, ref x, ref y, ref r, ref p);
				Assert.Equal(new[] { 1, 1 }, new[] { x, y });
			}
			finally
			{
				f.Close();
				f.Dispose();
			}
		}

		[Fact]
		public void LedgerRowInsertKeepsTheSelectionOnItsRow()
		{
			var l = Ledger(10);
			// No row selected: a new body row selects none.
			l.YInsert(5);
			Assert.Equal(-1, l.SelectedY);
			// A row inserted above the selected one pushes it down.
			l.SelectedY = 3;
			l.YInsert(3);
			Assert.Equal(4, l.SelectedY);
			l.Dispose();
		}

		[Fact]
		public void ColorSwatchesIgnoreThePointerLeftOfThem()
		{
			var f = new FormTrackColor();
			CtrlSelect s = Field<CtrlSelect>(f, "SelectColor");
			MethodInfo move = typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic);
			// A drag out past the left edge hits no swatch.
			move.Invoke(s, new object[] { new MouseEventArgs(MouseButtons.Left, 0, -50, 10, 0) });
			Assert.Equal(0, s.SelectIndex);
			f.Dispose();
		}

		[Fact]
		public void LedgerAliasesAreTheEnumValues()
		{
			// One value per meaning: a row is Y, a cell both axes, vertical lines the X lines.
			Assert.Equal(LedgerAutoSelect.Y, LedgerAutoSelect.Row);
			Assert.Equal(LedgerAutoSelect.Y, LedgerAutoSelect.Lines);
			Assert.Equal(LedgerAutoSelect.Y, LedgerAutoSelect.Up);
			Assert.Equal(LedgerAutoSelect.Both, LedgerAutoSelect.Cell);
			Assert.Equal(LedgerAutoSelect.None, LedgerAutoSelect.Off);
			Assert.Equal(LedgerGridLines.X, LedgerGridLines.Vertical);
			Assert.Equal(PopupSlide.Up, PopupSlide.BottomToTop);
			Assert.Equal(PopupSlide.Down, PopupSlide.TopToBottom);
		}

		// ----- Pop-ups through the user32 calls as they run here ----------------------------

		[Fact]
		public void LedgerHoverShowsItsTip()
		{
			var l = Ledger(10);
			l.TipActive = true;
			var f = new Form();
			f.StartPosition = FormStartPosition.Manual;
			f.Bounds = new Rectangle(0, 0, 400, 300);
			f.Controls.Add(l);
			f.Show();
			try
			{
				Application.DoEvents();
				// The pointer comes to rest over a body cell: the tip shows after its wait.
				WinAPI._PostMessage(l.Handle, 0x0200, 0, (52 << 16) | 20);
				TipPopup tip = Field<TipPopup>(l, "t_popup");
				Assert.True(PumpUntil(() => tip.State, 3000), "no tip shown");
				Assert.EndsWith("Row 4", tip.Text);
				tip.DisplayOff();
			}
			finally
			{
				f.Close();
				f.Dispose();
			}
		}

		[Fact]
		public void CalendarPopupSetsTheChosenDate()
		{
			var f = new Form();
			f.StartPosition = FormStartPosition.Manual;
			f.Bounds = new Rectangle(0, 0, 400, 300);
			f.Show();
			try
			{
				var pc = new PopupCalendar(f, 8.25f);
				DateTime value = new DateTime(2024, 3, 15);
				// Once the calendar waits, the user presses Right twice and Enter.
				var t = new System.Windows.Forms.Timer();
				t.Interval = 300;
				t.Tick += delegate
				{
					Form cal = Field<Form>(pc, "TheCalendar");
					if (cal == null || !cal.Capture) return;
					t.Enabled = false;
					WinAPI._PostMessage(cal.Handle, 0x0100, (int)Keys.Right, 0);
					WinAPI._PostMessage(cal.Handle, 0x0100, (int)Keys.Right, 0);
					WinAPI._PostMessage(cal.Handle, 0x0100, (int)Keys.Enter, 0);
				};
				t.Enabled = true;
				DialogResult result = pc.User(50, 50, "MM/dd/yyyy", new DateTime(2000, 1, 1), new DateTime(2030, 1, 1), ref value);
				t.Dispose();
				Assert.Equal(DialogResult.OK, result);
				Assert.Equal(new DateTime(2024, 3, 17), value);
				Assert.True(f.Enabled);
			}
			finally
			{
				f.Close();
				f.Dispose();
			}
		}

		// A date typed in the control's own format is read in that format, whatever the culture.
		[Fact]
		public void DateIsReadInItsOwnFormat()
		{
			var culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
			try
			{
				var date = new CtrlDate();
				date.CustomFormat = "MM/dd/yyyy";
				Field<TextBox>(date, "TextDate").Text = "12/25/1950";
				Assert.Equal(new DateTime(1950, 12, 25), date.Value);
				date.Dispose();
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void MeterShowsWhileProgressIsReported()
		{
			var f = new Form();
			f.StartPosition = FormStartPosition.Manual;
			f.Bounds = new Rectangle(0, 0, 400, 300);
			f.Show();
			try
			{
				var meter = new PopupMeter(f);
				Assert.False(meter.CallbackProgress(40));
				Assert.True(meter.State);
				Assert.False(f.Enabled);
				meter.MeterOff();
				Assert.False(meter.State);
				Assert.True(f.Enabled);
			}
			finally
			{
				f.Close();
				f.Dispose();
			}
		}

		[Fact]
		public void FormSaveKeepsTheWindowPlace()
		{
			var f = new Form();
			f.StartPosition = FormStartPosition.Manual;
			f.FormBorderStyle = FormBorderStyle.Sizable;
			f.Bounds = new Rectangle(40, 60, 320, 240);
			f.Show();
			try
			{
				Application.DoEvents();
				var init = new InitFile();
				init.FormSave(f);
				Assert.Equal(new Size(f.Width, f.Height), init.GetSize("WinSize"));
				Assert.Equal(f.Location, init.GetPoint("WinPos"));
			}
			finally
			{
				f.Close();
				f.Dispose();
			}
		}

		// ----- Acquire: crop -----------------------------------------------------------------

		[Fact]
		public void CropKeepsTheRatioAndSavesTheFrame()
		{
			string src = Path.Combine(Path.GetTempPath(), "controls_crop_src.bmp");
			string dst = Path.Combine(Path.GetTempPath(), "controls_crop_dst.bmp");
			using (var b = new Bitmap(640, 480))
			{
				using (Graphics g = Graphics.FromImage(b)) { g.Clear(Color.White); g.FillRectangle(Brushes.Red, 64, 48, 10, 10); }
				b.Save(src, System.Drawing.Imaging.ImageFormat.Bmp);
			}
			var crop = new FormCrop();
			crop.Ratio = 4f / 3f;
			crop.ImageLoad(src);
			// The first frame is 80% of the picture, centred, at the ratio.
			Assert.Equal(new Rectangle(64, 48, 512, 384), crop.CRect);
			crop.ImageSave(dst, System.Drawing.Imaging.ImageFormat.Bmp);
			using (var saved = new Bitmap(dst))
			{
				Assert.Equal(new Size(512, 384), saved.Size);
				Assert.Equal(Color.Red.ToArgb(), saved.GetPixel(2, 2).ToArgb());
			}
			crop.Dispose();
			Assert.Throws<Exception>(() => new FormCrop().ImageLoad(src + ".none"));
		}

		[Fact]
		public void NoDeviceHereMeansEmptyLists()
		{
			Assert.Empty(new VideoCapture().ListDevice);
			Assert.Empty(new TabletCapture().ListDevice);
			Assert.Equal("No TWAIN scanner found", Assert.Throws<Exception>(() => TWAINBridge.Image("x.bmp")).Message);
		}

		// ----- GIF writer ----------------------------------------------------------------------

		[Fact]
		public void GifOutputReadsBackAsTheImage()
		{
			string file = Path.Combine(Path.GetTempPath(), "controls_mygif.gif");
			var colors = new[] { Color.Red, Color.Lime, Color.Blue, Color.White, Color.Black };
			using (var b = new Bitmap(37, 23))
			{
				for (int y = 0; y < b.Height; y++)
					for (int x = 0; x < b.Width; x++)
						b.SetPixel(x, y, colors[(x / 5 + y / 4) % colors.Length]);
				MyGIF.Export(b, file);
				using (Image back = Image.FromFile(file))
				{
					Assert.Equal(System.Drawing.Imaging.ImageFormat.Gif, back.RawFormat);
					Assert.Equal(b.Size, back.Size);
					var bb = new Bitmap(back);
					for (int y = 0; y < b.Height; y++)
						for (int x = 0; x < b.Width; x++)
							Assert.Equal(b.GetPixel(x, y).ToArgb(), bb.GetPixel(x, y).ToArgb());
				}
			}
		}

		// ----- SMTP ------------------------------------------------------------------------------

		/// <summary>
		/// A mail catcher on this machine: answers one SMTP session and keeps what it was sent.
		/// </summary>
		sealed class MailCatcher
		{
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			readonly Thread thread;
			public readonly StringBuilder Data = new StringBuilder();
			public readonly List<string> Commands = new List<string>();

			public MailCatcher()
			{
				listener.Start();
				thread = new Thread(Serve);
				thread.IsBackground = true;
				thread.Start();
			}

			public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

			void Serve()
			{
				using (TcpClient c = listener.AcceptTcpClient())
				using (NetworkStream s = c.GetStream())
				{
					var r = new StreamReader(s, Encoding.ASCII);
					var w = new StreamWriter(s, Encoding.ASCII);
					w.NewLine = "\r\n";
					w.AutoFlush = true;
					w.WriteLine("220 catcher ready");
					string line;
					while ((line = r.ReadLine()) != null)
					{
						Commands.Add(line);
						string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
						if (verb == "EHLO" || verb == "HELO") { w.WriteLine("250-catcher"); w.WriteLine("250 AUTH LOGIN PLAIN"); }
						else if (verb == "DATA")
						{
							w.WriteLine("354 go on");
							while ((line = r.ReadLine()) != null && line != ".") Data.AppendLine(line);
							w.WriteLine("250 kept");
						}
						else if (verb == "QUIT") { w.WriteLine("221 bye"); break; }
						else w.WriteLine("250 ok");
					}
				}
				listener.Stop();
			}

			public void Wait() { thread.Join(10000); }
		}

		[Fact]
		public void SmtpSendsTheMailToTheServer()
		{
			var catcher = new MailCatcher();
			string attachment = Path.Combine(Path.GetTempPath(), "controls_mail.txt");
			File.WriteAllText(attachment, "attached text");
			var smtp = new SMTP("127.0.0.1", catcher.Port, string.Empty, string.Empty, "support@example.com");
			smtp.Send("client@example.com", "Your illustration", "<b>Here it is</b>", new ArrayList { attachment }, "advisor@example.com");
			catcher.Wait();
			string data = catcher.Data.ToString();
			Assert.Contains(catcher.Commands, c => c.StartsWith("MAIL FROM:", StringComparison.OrdinalIgnoreCase) && c.Contains("support@example.com"));
			Assert.Contains(catcher.Commands, c => c.StartsWith("RCPT TO:", StringComparison.OrdinalIgnoreCase) && c.Contains("client@example.com"));
			Assert.Contains("Subject: Your illustration", data);
			Assert.Contains("Reply-To: advisor@example.com", data);
			Assert.Contains("text/html", data);
			Assert.Contains("controls_mail.txt", data);

			// With an account, nothing is sent to a server that offers no secure connection.
			catcher = new MailCatcher();
			smtp = new SMTP("127.0.0.1", catcher.Port, "advisor", "secret", "support@example.com");
			Assert.ThrowsAny<Exception>(() => smtp.Send("client@example.com", "Your illustration", "text", new ArrayList(), string.Empty));
			catcher.Wait();
			Assert.DoesNotContain(catcher.Commands, c => c.StartsWith("AUTH", StringComparison.OrdinalIgnoreCase));
			Assert.Empty(catcher.Data.ToString());
		}
	}
}
