/*
 * Builds a consistent illustration case and runs the StretchPrint output onto a Canvas, checking
 * the page count, the page size and the text per page. Further tests cover the Canvas itself: its
 * file round trip, the refusal of foreign files, page deletion and import, line and page breaking,
 * PDF export and device status. Template is tested on small RTF layouts written to temporary
 * files, covering $#if logic, token substitution and $#table repetition. Layout and Set are the
 * shared helpers that read a layout and flatten what the template put onto a canvas.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Library;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Illustration output as StretchForm makes it: BasePrintLoad loads StretchPrint.DLL from the
	/// output folder, which fills its RTF layout from StretchPrint.NETRes through Template into a
	/// Canvas; then the canvas's own file, the template's rules and the canvas's page rules.
	/// </summary>
	public class OutputTests
	{
		/// <summary>
		/// A case with made-up figures that hang together: client Carl, 70, spouse Sue, n
		/// beneficiaries, a fixed annuity in a traditional IRA; the ledgers have the years given.
		/// </summary>
		internal static void MakeCase(int n, int client_yrs, int spouse_yrs, int ben_yrs,
			out Packet person, out Packet din, out Packet dout, out Packet option)
		{
			// Agent and client identity. Broker fields are present but empty.
			person = new Packet();
			person["AgentNameFirst"] = "Alice"; person["AgentNameMiddle"] = "B"; person["AgentNameLast"] = "Agent";
			person["AgentName"] = "Alice B Agent"; person["AgentTaxAdvisor"] = false;
			person["AgentAgency"] = "Agent Agency"; person["AgentAddress"] = "1 Main St"; person["AgentCity"] = "Springfield";
			person["AgentStateCode"] = "IL"; person["AgentStateName"] = "Illinois"; person["AgentZip"] = "62701";
			person["AgentPhone"] = "555-0100"; person["AgentEmail"] = "alice@example.com"; person["AgentLicense"] = "";
			person["BrokerName"] = ""; person["BrokerAddress"] = ""; person["BrokerCity"] = "";
			person["BrokerStateCode"] = ""; person["BrokerStateName"] = ""; person["BrokerZip"] = ""; person["BrokerPhone"] = "";
			person["ClientNameFirst"] = "Carl"; person["ClientNameMiddle"] = "D"; person["ClientNameLast"] = "Client";
			person["ClientName"] = "Carl D Client"; person["ClientAddress"] = "3 Elm St"; person["ClientCity"] = "Peoria";
			person["ClientStateCode"] = "IL"; person["ClientStateName"] = "Illinois"; person["ClientZip"] = "61602";
			person["ClientAge"] = 70; person["ClientSex"] = 0;

			// ClientAgeDeath is 70 + client_yrs and SpouseAgeDeath is 65 + client_yrs +
			// spouse_yrs, so the spouse's phase begins where the client's ends. For example,
			// MakeCase(1, 3, 0, 3) gives a client death age of 73, which the layout test looks
			// for.
			din = new Packet();
			din["AccountType"] = 0; din["ProductType"] = 0; din["Version"] = "5";
			din["DateIll"] = new DateTime(2026, 6, 1); din["ClientAgeDeath"] = 70 + client_yrs;
			din["AccountRate"] = 5.0m; din["AccountGuarantee"] = 3.0m; din["AccountBonus"] = 5.0m;
			din["HasSpouse"] = true; din["SpouseNameFirst"] = "Sue"; din["SpouseNameMiddle"] = "E"; din["SpouseNameLast"] = "Client";
			din["SpouseName"] = "Sue E Client"; din["SpouseAge"] = 65; din["SpouseSex"] = 1; din["SpouseAgeDeath"] = 65 + client_yrs + spouse_yrs; din["SpouseGrowth"] = 4.5m;
			din["AccountTypeText"] = "Traditional IRA"; din["ProductTypeText"] = "Fixed Annuity"; din["AccountValue"] = 100000m;

			dout = new Packet();
			// TotalYrs is the sum of the three phases. For (1, 3, 0, 3) that is 6, which appears
			// as "Over 6 years" on the tax summary.
			dout["Version"] = "2"; dout["ClientYrs"] = client_yrs; dout["ClientAgeCalc"] = 70; dout["ClientAgeWith"] = 70;
			dout["ClientBegBalance"] = 105000m; dout["ClientEndBalance"] = 120000m; dout["ClientTotalDist"] = 60000m;
			dout["UseSpouse"] = true; dout["SpouseYrs"] = spouse_yrs; dout["SpouseAgeCalc"] = 65; dout["SpouseAgeWith"] = 70;
			dout["SpouseAgeStart"] = 65 + client_yrs; dout["SpouseBegBalance"] = 120000m; dout["SpouseEndBalance"] = 90000m; dout["SpouseTotalDist"] = 80000m;
			dout["SpouseLumpTax"] = 30000m; dout["SpouseLumpNet"] = 90000m;
			dout["Pit2Kids"] = 1m; dout["Pit2Federal"] = 2m; dout["Pit2Total"] = 3m; dout["Pit3Kids"] = 4m; dout["Pit3Federal"] = 5m; dout["Pit3Total"] = 6m;
			dout["Pit4Kids"] = 7m; dout["Pit4Federal"] = 8m; dout["Pit4Total"] = 9m;
			dout["TotalYrs"] = client_yrs + spouse_yrs + ben_yrs; dout["TotalInc"] = 400000m; dout["EstateGrowth"] = 500000m;
			dout["GraphList"] = "";
			// Client ledger rows are indexed 0 to client_yrs - 1, with the age running from 70
			// upward.
			for (int v = 0; v < client_yrs; v++)
			{
				dout["ClientLedgerYear", v] = 2026 + v; dout["ClientLedgerAge", v] = 70 + v; dout["ClientRMDFactor", v] = 27.4m - v;
				dout["ClientInterest", v] = 5000m; dout["ClientRMDAmount", v] = 3800m; dout["ClientDeposit", v] = 0m;
				dout["ClientWithdrawal", v] = 0m; dout["ClientAccountValue", v] = 105000m + 1000m * v;
			}
			// Spouse rows continue the client's years, so the age starts at 65 + client_yrs.
			for (int v = 0; v < spouse_yrs; v++)
			{
				dout["SpouseLedgerYear", v] = 2026 + client_yrs + v; dout["SpouseLedgerAge", v] = 65 + client_yrs + v; dout["SpouseRMDFactor", v] = 20m - v * 0.5m;
				dout["SpouseInterest", v] = 4000m; dout["SpouseRMDAmount", v] = 6000m; dout["SpouseWithdrawal", v] = 0m; dout["SpouseAccountValue", v] = 120000m - 1000m * v;
			}
			// Each beneficiary gets Disburse = 100 / n, left unrounded; for example, 3
			// beneficiaries each get 33.33… When n is 0 the loop never runs, so no division takes
			// place.
			for (int b = 0; b < n; b++)
			{
				Packet bi = new Packet();
				bi["NameFirst"] = "Kid" + (b + 1); bi["NameMiddle"] = "F"; bi["NameLast"] = "Client"; bi["Name"] = "Kid" + (b + 1) + " F Client";
				bi["Age"] = 40 + b; bi["Disburse"] = 100m / n; bi["Growth"] = 4m;
				din["UltimateIn", b] = bi;
				Packet bo = new Packet();
				bo["AgeCalc"] = 60 + b; bo["AgeStart"] = 61 + b; bo["BegBalance"] = 90000m / n; bo["TotalDist"] = 150000m / n; bo["Yrs"] = ben_yrs;
				bo["LumpTax"] = 1000m; bo["LumpNet"] = 2000m; bo["LumpGrowth"] = 3000m; bo["RMDTax"] = 4000m; bo["RMDNet"] = 5000m; bo["RMDGrowth"] = 6000m;
				bo["TBL"] = 25m; bo["TBR"] = 15m; bo["ATL"] = 3m; bo["ATR"] = 3.4m;
				for (int v = 0; v < ben_yrs; v++)
				{
					bo["LedgerYear", v] = 2050 + v; bo["LedgerAge", v] = 61 + b + v; bo["RMDFactor", v] = 24m - v; bo["RMDAmount", v] = 3000m; bo["AccountValue", v] = 90000m - 2000m * v;
				}
				dout["UltimateOut", b] = bo;
			}

			// Cover, disclosure and report are on; compare and graph are off.
			option = new Packet();
			option["PageCover"] = 1; option["PageDisclosure"] = 1; option["PageCompare"] = 0; option["PageReport"] = 1; option["PageGraph"] = 0;
		}

		[Fact]
		public void StretchPrintSetsTheLayoutOnTheCanvas()
		{
			Bin.Enter();
			Packet person, din, dout, option;
			MakeCase(1, 3, 0, 3, out person, out din, out dout, out option);
			// The spouse is turned off in both DataIn and DataOut.
			din["HasSpouse"] = false;
			dout["UseSpouse"] = false;
			Canvas c = new Canvas();
			c.Reset(string.Empty);
			BasePrintLoad.Invoke(string.Empty, "StretchPrint", person, din, dout, option, c);

			// cover, disclosure, the report, its tax summary
			Assert.Equal(4, c.PageTotal);
			// At 1440 per inch (the scale the comment in the text-breaking test uses) this is 8.5
			// by 11 inches.
			Assert.Equal(new Size(12240, 15840), c.GetPageSize(1));
			Assert.Contains("Carl D Client", c.TextOf(1));
			Assert.Contains("December", c.TextOf(1));
			Assert.Contains("does not give tax or legal advice", c.TextOf(2));
			Assert.Contains("Kid1 F Client", c.TextOf(3));
			Assert.Contains("2027", c.TextOf(3));			// the client's ledger, second year
			// the client's phase runs from the ledger's first age to the age at death, not to ClientAgeWith
			Assert.Contains("from age 70 until his death at age 73", c.TextOf(3).Replace("\n", " "));
			Assert.Contains("Page 1 of 2", c.TextOf(3));	// cover and disclosure are not numbered
			Assert.DoesNotContain("Sue", c.TextOf(3));		// no spouse: the layout's spouse part is left out
			Assert.Contains("Over 6 years", c.TextOf(4));
			Assert.Contains("Stretch IRA 5.2.7.1", c.TextOf(4));	// the layout's VNum comment
			// Every "$" followed by a digit is removed first, so any "$" still left marks a token
			// the layout did not replace.
			for (int p = 1; p <= c.PageTotal; p++)
				Assert.DoesNotContain("$", c.TextOf(p).Replace("$1", "").Replace("$2", "").Replace("$3", "").Replace("$4", "")
					.Replace("$5", "").Replace("$6", "").Replace("$7", "").Replace("$8", "").Replace("$9", "").Replace("$0", ""));
		}

		[Fact]
		public void StretchPrintWithoutPagesFails()
		{
			Bin.Enter();
			Packet person, din, dout, option;
			MakeCase(2, 2, 2, 2, out person, out din, out dout, out option);
			// Compare and graph are already 0, so no page is selected at all.
			option["PageCover"] = 0; option["PageDisclosure"] = 0; option["PageReport"] = 0;
			Exception e = Assert.Throws<Exception>(() => BasePrintLoad.Invoke(string.Empty, "StretchPrint", person, din, dout, option, new Canvas()));
			Assert.Contains("Empty output", e.Message);
		}

		[Fact]
		public void CanvasFileRoundTrip()
		{
			Canvas c = new Canvas();
			c.Reset(string.Empty, 12240, 15840);
			c.FontName = "Arial";
			c.FontSize = 14;
			c.FontBold = true;
			c.PutText("Heading");
			c.NewParagraph();
			c.FontBold = false;
			c.ColorOfText = Color.Navy;
			c.PutText("A second line of text.");
			c.NewParagraph();
			c.PutLine(1440, 4000, 10800, 4000, 20);
			Bitmap b = new Bitmap(40, 30);
			using (Graphics g = Graphics.FromImage(b)) { g.Clear(Color.Transparent); g.FillEllipse(Brushes.Red, 0, 0, 40, 30); }
			c.PutImage(1440, 5000, 2880, 2160, b, false);
			// Setting PageNumber to 2 starts the second page, and SetPageSize makes that page
			// alone landscape.
			c.PageNumber = 2;
			c.SetPageSize(2, new Size(15840, 12240));
			c.Justify = 2;
			c.PutText("Right");
			c.NewParagraph();

			string file = Path.GetTempFileName();
			try
			{
				c.FileOut(file);
				Canvas d = new Canvas();
				d.FileIn(file);
				Assert.Equal(2, d.PageTotal);
				Assert.Equal(new Size(15840, 12240), d.GetPageSize(2));
				Assert.Equal(c.TextOf(1), d.TextOf(1));
				// PageMaxWidth reports the widest page, here the landscape width of page 2.
				Assert.Equal(15840m, d.PageMaxWidth);
				// Both canvases draw at the same resolution so the bitmaps can be compared,
				// sampling every third pixel in each direction.
				c.DrawResolution = d.DrawResolution = 50;
				for (int p = 1; p <= 2; p++)
				{
					Bitmap x = c.Draw(p), y = d.Draw(p);
					Assert.Equal(x.Size, y.Size);
					for (int i = 0; i < x.Width; i += 3)
						for (int j = 0; j < x.Height; j += 3)
							Assert.Equal(x.GetPixel(i, j), y.GetPixel(i, j));
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void CanvasFileInRefusesOtherFiles()
		{
			string file = Path.GetTempFileName();
			try
			{
				File.WriteAllText(file, "not a canvas");
				Exception e = Assert.Throws<Exception>(() => new Canvas().FileIn(file));
				// The error message begins with the method that refused the file.
				Assert.StartsWith("Library.Canvas.FileIn", e.Message);
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// Writes a minimal RTF layout with a title, a doccomm holding VNum and Logo, and a
		/// landscape paper size, then reads it with FileRead. It asserts on the parsed info. The
		/// file is deleted at once, so later template calls work only on what FileRead kept.
		/// </summary>
		static Template Layout(string body)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\r\n"
				+ "{\\info{\\title Test layout}{\\doccomm VNum=7\\par Logo=\"Logo.jpg\"}}\\paperw15840\\paperh12240\r\n"
				+ body + "}\r\n", Encoding.ASCII);
			Template t = new Template();
			TemplateInfo info = t.FileRead(file);
			File.Delete(file);
			Assert.Equal("Test layout", info.Title);
			Assert.Equal("7", info.Comments.GetString("VNum"));
			Assert.Equal("Logo.jpg", info.Comments.GetString("Logo"));
			Assert.Equal(15840, info.PageXSize);
			return t;
		}

		/// <summary>
		/// Runs the template onto a fresh canvas and appends "|" after each page's text. A result
		/// ending in a single "|" therefore means exactly one page.
		/// </summary>
		static string Set(Template t)
		{
			Canvas c = new Canvas();
			c.Reset(string.Empty);
			c.PageNumber = 1;
			t.ToCanvas(c);
			StringBuilder s = new StringBuilder();
			for (int p = 1; p <= c.PageTotal; p++) s.Append(c.TextOf(p)).Append("|");
			return s.ToString();
		}

		[Fact]
		public void TemplateLogicKeepsTheBranchOfEachToken()
		{
			// $Set is given as an empty string and still counts as set, while $Unset is never
			// given and counts as false. The blocks trace as follows: the first keeps "A ", the
			// second takes the else branch "D" with the nested "E", and "!$Unset" keeps F. "$Name
			// $NameFirst" becoming "Ann Lee Ann" shows the shorter token does not eat the longer
			// one.
			Template t = Layout(
				"$#if $Set\r\n\\pard A $Set\\par\r\n$#else\r\n\\pard B\\par\r\n$#endif\r\n"
				+ "$#if $Unset\r\n\\pard C\\par\r\n$#else\r\n\\pard D $#if $Set E$#endif \\par\r\n$#endif\r\n"
				+ "$#if !$Unset\r\n\\pard F $Name $NameFirst\\par\r\n$#endif\r\n");
			t.SubToken("$Set", "");
			t.SubToken("$Name", "Ann Lee");
			t.SubToken("$NameFirst", "Ann");
			t.DoLogic();
			t.DoSub();
			Assert.Equal("A \nD E\nF Ann Lee Ann\n|", Set(t));
		}

		[Fact]
		public void TemplateLogicOutOfOrderFails()
		{
			// An $#if without $#endif fails with a message starting "Template.DoLogic". A stray
			// $#endif with no $#if also fails.
			Template t = Layout("$#if $X\r\n\\pard A\\par\r\n");
			Exception e = Assert.Throws<Exception>(() => t.DoLogic());
			Assert.StartsWith("Template.DoLogic", e.Message);
			t = Layout("\\pard A\\par\r\n$#endif\r\n");
			Assert.Throws<Exception>(() => t.DoLogic());
		}

		[Fact]
		public void TemplateTableRepeatsItsEntryPerRow()
		{
			// Each "~" is a cell slot filled in order by the "~"-separated fields of a TableEntry.
			string row = "\\trowd\\trgaph60\\cellx1440\\cellx2880\\cellx4320\r\n\\pard\\intbl ~\\cell ~\\cell ~\\cell\\row\r\n";
			Template t = Layout(
				"$#table Ledger\r\n\\trowd\\trhdr\\cellx1440\\cellx2880\\cellx4320\r\n\\pard\\intbl Year\\cell Age\\cell Value\\cell\\row\r\n"
				+ "$#entry\r\n" + row + "$#endentry\r\n$#endtable\r\n"
				+ "$#table Other\r\n$#entry\r\n" + row + "$#endentry\r\n$#endtable\r\n"
				+ "\\pard After\\par\r\n");
			// TableClear empties the row list; the entries then go to the table named in DoTable.
			// "2027~71" has two fields, so its third cell stays empty. "Other" gets no DoTable
			// call and its whole block is dropped.
			t.TableClear();
			t.TableEntry("2026~70~1,000");
			t.TableEntry("2027~71");
			t.DoTable("Ledger");
			// "Other" got no rows: it is left out; a row's missing fields are empty.
			Assert.Equal("Year\nAge\nValue\n2026\n70\n1,000\n2027\n71\nAfter\n|", Set(t));
		}

		[Fact]
		public void TemplateTableRowThatDoesNotFitGoesToTheNextPageUnderItsHeading()
		{
			// The \trhdr row is the heading. 80 one-line rows overflow a letter page, so page 2
			// must start with "Head". Counting "Row" lines across all pages proves no row was lost
			// or doubled.
			StringBuilder b = new StringBuilder("$#table T\r\n\\trowd\\trhdr\\cellx4320\r\n\\pard\\intbl Head\\cell\\row\r\n$#entry\r\n");
			b.Append("\\trowd\\cellx4320\r\n\\pard\\intbl ~\\cell\\row\r\n$#endentry\r\n$#endtable\r\n");
			Template t = Layout(b.ToString());
			t.TableClear();
			for (int i = 0; i < 80; i++) t.TableEntry("Row" + i.ToString());
			t.DoTable("T");
			Canvas c = new Canvas();
			c.Reset(string.Empty, 12240, 15840);
			t.ToCanvas(c);
			Assert.True(c.PageTotal >= 2);
			Assert.StartsWith("Head\n", c.TextOf(2));
			int rows = 0;
			for (int p = 1; p <= c.PageTotal; p++)
				foreach (string s in c.TextOf(p).Split('\n')) if (s.StartsWith("Row")) rows++;
			Assert.Equal(80, rows);
		}

		[Fact]
		public void CanvasDeleteKeepsOnePageWhenNegative()
		{
			Canvas c = new Canvas();
			for (int p = 1; p <= 3; p++)
			{
				c.PageNumber = p;
				c.PutText("Page" + p.ToString());
			}
			Canvas d = new Canvas();
			// Import copies all three pages. Delete(-2) keeps only page 2. Import(c, true) then
			// adds the three pages after it, giving 4, and Delete(1) removes that kept page,
			// leaving Page1 first.
			d.Import(c);
			d.Delete(-2);
			Assert.Equal(1, d.PageTotal);
			Assert.Equal("Page2\n", d.TextOf(1));
			d.Import(c, true);
			Assert.Equal(4, d.PageTotal);
			d.Delete(1);
			Assert.Equal("Page1\n", d.TextOf(1));
		}

		[Fact]
		public void CanvasTextBreaksAtTheRightMarginAndOnToTheNextPage()
		{
			Canvas c = new Canvas();
			c.Reset(string.Empty, 4320, 2880);	// 3 by 2 inches, margins of an inch: one inch of text
			c.FontSize = 10;
			// Thirty words at 10 points do not fit one inch, so they wrap and run onto further
			// pages. Each line on page 1, with its trailing space trimmed, must measure at most
			// 1440 wide, and the last word lands on the last page.
			for (int i = 0; i < 30; i++) c.PutText("word" + i.ToString() + " ");
			c.NewParagraph();
			Assert.True(c.PageTotal > 1);
			foreach (string line in c.TextOf(1).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
				Assert.True(c.Measure(line.TrimEnd()).Width <= 1440, line);
			Assert.Contains("word29", c.TextOf(c.PageTotal));
		}

		[Fact]
		public void CanvasExportsEachPageToPDF()
		{
			Canvas c = new Canvas();
			c.PutText("One");
			c.PageNumber = 2;
			c.PutText("Two");
			string file = Path.GetTempFileName();
			try
			{
				// The file must start with the PDF header and its page tree must count both pages.
				c.ExportToPDF(file);
				string pdf = Encoding.ASCII.GetString(File.ReadAllBytes(file));
				Assert.StartsWith("%PDF", pdf);
				Assert.Contains("/Count 2", pdf);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void CanvasStatusFaultsAnUnknownDevice()
		{
			Canvas c = new Canvas();
			// A fresh canvas reports no fault; after Reset to an unknown printer name, Status
			// returns true.
			Assert.False(c.Status());
			c.Reset("No Such Printer");
			Assert.True(c.Status());
		}
	}
}
