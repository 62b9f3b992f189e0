/*
 * Builds a one-page electronic form in code and checks it several ways. It is written to a file
 * and read back, filled through PropSet, validated field by field and through DataStatus, and its
 * data is written to XML through FormEntry and loaded into a second copy. MakeForm gives each test
 * a fresh form, so values set in one test do not reach another. The two file tests share
 * FormsTest.NETIForms, each writing it before reading. The last test checks a negative dollar
 * amount spelled out in words.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Library;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Electronic forms: a form made with the program's own writer, read back, filled and its
	/// data written out as XML and read in again, and the validation rules of the fields.
	/// </summary>
	public class FormsTests
	{
		/// <summary>
		/// The file name without its extension becomes the Name the read-back form reports.
		/// </summary>
		const string FileName = "FormsTest.NETIForms";

		/// <summary>
		/// Links the field to the page, sets its name, title, required flag and area, and appends
		/// it. Position in p.List is therefore order of addition, which the read-back test compares
		/// index by index.
		/// </summary>
		static T Add<T>(IFormsPage p, T d, string name, string title, int x, int y, int w, int h, bool require) where T : IFormsData
		{
			d.Parent = p;
			d.Name = name;
			d.Title = title;
			d.Require = require;
			d.Area = new Rectangle(x, y, w, h);
			p.List.Add(d);
			return d;
		}

		/// <summary>
		/// A one-page application: name, SSN, card type/number/expiry, birth date (1900..today),
		/// amount (dollars, 0..1000000), a check box and a signature. Areas are in twips (1440 per inch).
		/// </summary>
		public static IFormsForm MakeForm()
		{
			IFormsForm f = new IFormsForm();
			f.Title = "Card Application";
			IFormsPage p = new IFormsPage();
			p.Parent = f;
			p.Name = "Page1";
			p.Title = "Application";
			// In twips the paper is 12240/1440 = 8.5 by 15840/1440 = 11 inches.
			p.Paper = new Size(12240, 15840);
			// The canvas is reset to the paper size before the font is set and the labels are
			// drawn.
			p.TheCanvas.Reset(string.Empty, p.Paper);
			p.TheCanvas.FontName = "Microsoft Sans Serif";
			p.TheCanvas.FontSize = 10;
			string[] labels = { "Name", "SSN", "Card type", "Card number", "Expires", "Birth date", "Amount", "Agree", "Signature" };
			for (int i = 0; i < labels.Length; i++)
			{
				p.TheCanvas.CursorX = 720;
				// Labels sit at x = 720 and run half an inch (720 twips) apart from one inch down.
				// Each field below is placed at its label's y and 2880 across, e.g. Amount at 1440
				// + 6 × 720 = 5760.
				p.TheCanvas.CursorY = 1440 + i * 720;
				p.TheCanvas.PutText(labels[i]);
			}
			f.List.Add(p);
			Add(p, new IFormsDataText(), "Name", "name", 2880, 1440, 5760, 360, true);
			Add(p, new IFormsDataSSN(), "SSN", "SSN", 2880, 2160, 2880, 360, true);
			IFormsDataCCType t = Add(p, new IFormsDataCCType(), "CardType", "card type", 2880, 2880, 2880, 360, false);
			// The type field offers three codes, one per line.
			t.List = "VISA\r\nMASTERCARD\r\nAMEX";
			IFormsDataCCNumber n = Add(p, new IFormsDataCCNumber(), "Card", "card number", 2880, 3600, 4320, 360, true);
			// The number field takes its card type from the field named CardType, so a change of
			// type reaches the number.
			n.LinkToType = "CardType";
			Add(p, new IFormsDataCCExpire(), "Expires", "expiration date", 2880, 4320, 2160, 360, false);
			IFormsDataDate d = Add(p, new IFormsDataDate(), "Birth", "birth date", 2880, 5040, 2880, 360, false);
			d.Min = new DateTime(1900, 1, 1);
			// The upper bound is the day the test runs, so the clamp test compares against
			// DateTime.Today.
			d.Max = DateTime.Today;
			IFormsDataNumber m = Add(p, new IFormsDataNumber(), "Amount", "amount", 2880, 5760, 2880, 360, false);
			m.Style = 1;
			// Precision 2 and the one-million bound govern the amount, shown later in dollars with
			// cents.
			m.Precision = 2;
			m.Max = 1000000m;
			Add(p, new IFormsDataCheck(), "Agree", "agreement", 2880, 6480, 360, 360, false);
			Add(p, new IFormsDataSig(), "Sign", "signature", 2880, 7200, 4320, 720, false);
			return f;
		}

		[Fact]
		public void FormWrittenAndReadBack()
		{
			Bin.Enter();
			IFormsForm f = MakeForm();
			f.GetData("Name").PropSet("TEXT", "Ann Smith");
			f.GetData("SSN").PropSet("TEXT", "123456789");
			// Only name and SSN are filled before writing. The SSN goes out as nine bare digits
			// and comes back formatted with dashes.
			f.FileOut(FileName);

			IFormsForm g = new IFormsForm();
			g.FileIn(FileName);
			Assert.Equal("FormsTest", g.Name);
			Assert.Equal("Card Application", g.Title);
			IFormsPage p = (IFormsPage)g.List[0];
			Assert.Same(g, p.Parent);
			Assert.Equal(new Size(12240, 15840), p.Paper);
			// The drawn labels fill exactly one canvas page.
			Assert.Equal(1, p.TheCanvas.PageTotal);
			IFormsPage q = (IFormsPage)f.List[0];
			Assert.Equal(q.List.Count, p.List.Count);
			for (int i = 0; i < q.List.Count; i++)
			{
				IFormsData a = (IFormsData)q.List[i];
				IFormsData b = (IFormsData)p.List[i];
				Assert.Equal(a.GetType(), b.GetType());
				Assert.Same(p, b.Parent);
				Assert.Equal(a.Name, b.Name);
				Assert.Equal(a.Title, b.Title);
				Assert.Equal(a.Area, b.Area);
				Assert.Equal(a.Require, b.Require);
			}
			Assert.Equal("Ann Smith", g.GetData("Name").ToString());
			Assert.Equal("123-45-6789", ((IFormsDataSSN)g.GetData("SSN")).Text);
			Assert.Equal("CardType", ((IFormsDataCCNumber)g.GetData("Card")).LinkToType);
			Assert.Equal(new DateTime(1900, 1, 1), ((IFormsDataDate)g.GetData("Birth")).Min);
		}

		[Fact]
		public void CardNumberNeedsItsCheckDigit()
		{
			IFormsForm f = MakeForm();
			IFormsDataCCNumber n = (IFormsDataCCNumber)f.GetData("Card");
			// This number differs from the valid one below only in its last digit, which is enough
			// to make it invalid.
			n.PropSet("NUMBER", "4111 1111 1111 1112");
			Assert.False(n.Valid);
			// DataStatus names the first required field still lacking, in page order. That is the
			// name first, then the card number once name and SSN are filled, and null when every
			// required field is valid.
			IFormsStatus s = f.DataStatus();
			Assert.Equal("Enter the name", s.text);
			f.GetData("Name").PropSet("TEXT", "Ann Smith");
			f.GetData("SSN").PropSet("TEXT", "123-45-6789");
			Assert.Equal("Enter the card number", f.DataStatus().text);
			n.PropSet("NUMBER", "4111 1111 1111 1111");
			Assert.True(n.Valid);
			// CardType was never set, so the number's type code is worked out from the number
			// itself.
			Assert.Equal("VISA", n.TypeCode);
			Assert.Null(f.DataStatus());
		}

		[Fact]
		public void CardTypeChangeClearsANumberOfAnotherType()
		{
			IFormsForm f = MakeForm();
			IFormsDataCCNumber n = (IFormsDataCCNumber)f.GetData("Card");
			n.PropSet("NUMBER", "4111111111111111");
			IFormsDataCCType t = (IFormsDataCCType)f.GetData("CardType");
			// The code is matched without regard to case and kept upper case. The number entered
			// before is of another type, so it becomes invalid.
			Assert.True(t.PropSet("TYPECODE", "amex"));
			Assert.Equal("AMEX", t.TypeCode);
			Assert.Equal("American Express", t.ToString());
			Assert.False(n.Valid);
			// A code the field does not offer leaves no selection.
			t.PropSet("TYPECODE", "DISCOVER");
			Assert.False(t.Valid);
		}

		[Fact]
		public void CardTypeKeepsItsCodeWhenTheListChanges()
		{
			IFormsForm f = MakeForm();
			IFormsDataCCType t = (IFormsDataCCType)f.GetData("CardType");
			t.PropSet("TYPECODE", "AMEX");
			// A new list keeps the chosen code while it is still offered. A list without it leaves
			// the field invalid.
			t.List = "AMEX\r\nVISA";
			Assert.Equal("AMEX", t.TypeCode);
			t.List = "VISA";
			Assert.False(t.Valid);
		}

		[Fact]
		public void SocialSecurityNumberNeedsNineDigits()
		{
			IFormsForm f = MakeForm();
			IFormsDataSSN s = (IFormsDataSSN)f.GetData("SSN");
			// Five digits are too few, and Status names the field by its title.
			s.PropSet("TEXT", "12345");
			Assert.False(s.Valid);
			Assert.Equal("Enter the SSN", s.Status);
			// Non-digits are dropped and digits past the ninth ignored. The digits 1234567890
			// yield 123456789, shown as 123-45-6789.
			s.PropSet("TEXT", "abc 123-45-67890");
			Assert.True(s.Valid);
			Assert.Equal("123-45-6789", s.Text);
			// VALID may be set to false, which clears the text, but setting it to true throws.
			Assert.Throws<Exception>(() => s.PropSet("VALID", true));
			s.PropSet("VALID", false);
			Assert.Equal(string.Empty, s.Text);
		}

		[Fact]
		public void DateIsHeldWithinItsBounds()
		{
			IFormsForm f = MakeForm();
			IFormsDataDate d = (IFormsDataDate)f.GetData("Birth");
			// A value outside Min and Max moves to the nearer bound: an earlier date becomes the
			// minimum, a year ahead becomes today.
			d.PropSet("VALUE", new DateTime(1850, 6, 1));
			Assert.Equal(new DateTime(1900, 1, 1), d.Value);
			d.PropSet("VALUE", DateTime.Today.AddYears(1));
			Assert.Equal(DateTime.Today, d.Value);
			d.PropSet("VALUE", new DateTime(1960, 2, 29));
			Assert.Equal(new DateTime(1960, 2, 29), d.Value);
			Assert.True(f.Dirty);
		}

		[Fact]
		public void DateMovedByANewBoundMarksTheFormChanged()
		{
			IFormsForm f = MakeForm();
			IFormsDataDate d = (IFormsDataDate)f.GetData("Birth");
			d.PropSet("VALUE", new DateTime(1960, 2, 29));
			// Dirty is cleared first, so the assertions show that raising MIN above the held value
			// both moves the value up and marks the form changed.
			f.Dirty = false;
			Assert.True(d.PropSet("MIN", new DateTime(1970, 1, 1)));
			Assert.Equal(new DateTime(1970, 1, 1), d.Value);
			Assert.True(f.Dirty);
		}

		[Fact]
		public void CardExpiryIsAMonthInTheTwoDigitYearWindow()
		{
			IFormsForm f = MakeForm();
			IFormsDataCCExpire e = (IFormsDataCCExpire)f.GetData("Expires");
			// An expiry is held as the last day of its month and shown as month/year. A year
			// beyond CtrlCCExpire.MaxYear becomes the last day of that year.
			e.PropSet("VALUE", new DateTime(2027, 3, 5));
			Assert.Equal(new DateTime(2027, 3, 31), e.Value);
			Assert.Equal("03/2027", e.ToString());
			e.PropSet("VALUE", new DateTime(2150, 1, 1));
			Assert.Equal(new DateTime(CtrlCCExpire.MaxYear, 12, 31), e.Value);
		}

		[Fact]
		public void AmountKeepsItsCentsWhereTheCommaIsTheDecimalMark()
		{
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// Even under a culture whose decimal mark is a comma, the amount is expected with a
			// thousands comma and a cents point. The culture is restored in finally so later code
			// on this thread is unaffected.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				IFormsDataNumber m = (IFormsDataNumber)MakeForm().GetData("Amount");
				m.PropSet("VALUE", 1234.5m);
				Assert.Equal("$1,234.50", m.ToString());
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void FieldPropertiesFromScripts()
		{
			IFormsForm f = MakeForm();
			// The field was added as Amount, so this lookup shows that names are matched without
			// regard to case.
			IFormsData d = f.GetData("amount");
			Assert.Equal("Number", d.PropGet("Type"));
			// Hiding the field marks the form dirty. HitTest then fails at (2900, 5800), a point
			// inside the area, which spans 2880..5760 across and 5760..6120 down.
			Assert.True(d.PropSet("Visible", false));
			Assert.False(d.Visible);
			Assert.True(f.Dirty);
			Assert.False(d.HitTest(2900, 5800));
			// Title cannot be set from a script, Enable rejects a string, and an unknown property
			// name throws.
			Assert.Throws<Exception>(() => d.PropSet("Title", "x"));
			Assert.Throws<Exception>(() => d.PropSet("Enable", "yes"));
			Assert.Throws<Exception>(() => d.PropGet("Colour"));
		}

		[Fact]
		public void DataOutAndInThroughFormEntry()
		{
			Bin.Enter();
			// Both FormEntry objects load this same file, so the second holds only what DataIn
			// gives it.
			MakeForm().FileOut(FileName);
			FormEntry a = new FormEntry();
			a.FileIn(FileName);
			IFormsForm f = a.TheForm;
			f.Index = "A-1";
			f.GetData("Name").PropSet("TEXT", "Ann <Smith> & Co");
			f.GetData("SSN").PropSet("TEXT", "123456789");
			f.GetData("CardType").PropSet("TYPECODE", "VISA");
			f.GetData("Card").PropSet("NUMBER", "4111111111111111");
			f.GetData("Expires").PropSet("VALUE", new DateTime(2027, 3, 1));
			f.GetData("Birth").PropSet("VALUE", new DateTime(1960, 2, 29));
			f.GetData("Amount").PropSet("VALUE", 1234.5m);
			f.GetData("Agree").PropSet("CHECK", true);
			XmlDocument x = new XmlDocument();
			XmlElement root = x.CreateElement("Form");
			x.AppendChild(root);
			// DataOut fills the given element. Index becomes an attribute, and the card number is
			// written in groups of four.
			a.DataOut(root);
			Assert.Equal("4111 1111 1111 1111", IFormsDoc.GetString(x, "Card|Number"));
			Assert.Equal("A-1", root.GetAttribute("Index"));

			FormEntry b = new FormEntry();
			b.FileIn(FileName);
			// A deep clone of the root is passed, not the root itself.
			b.DataIn((XmlElement)x.DocumentElement.CloneNode(true));
			IFormsForm g = b.TheForm;
			Assert.Equal("Ann <Smith> & Co", g.GetData("Name").ToString());
			Assert.Equal("123-45-6789", ((IFormsDataSSN)g.GetData("SSN")).Text);
			Assert.Equal("VISA", ((IFormsDataCCType)g.GetData("CardType")).TypeCode);
			Assert.True(((IFormsDataCCNumber)g.GetData("Card")).Valid);
			Assert.Equal(new DateTime(2027, 3, 31), ((IFormsDataCCExpire)g.GetData("Expires")).Value);
			Assert.Equal(new DateTime(1960, 2, 29), ((IFormsDataDate)g.GetData("Birth")).Value);
			Assert.Equal(1234.5m, ((IFormsDataNumber)g.GetData("Amount")).Value);
			Assert.True(((IFormsDataCheck)g.GetData("Agree")).Check);
			// After DataIn, with every required field valid, DataStatus returns null.
			Assert.Null(g.DataStatus());
			a.Dispose();
			b.Dispose();
		}

		// A number field spelled out (FromNum) holds a negative amount.
		[Fact]
		public void NegativeAmountIsSpelledOut()
		{
			// With precision 2, -12.5 reads as Minus, the dollars in words, and the cents as
			// 50/100.
			Assert.Equal("Minus Twelve and 50/100", new NumberToText().Dollar(-12.5m, 2));
		}
	}
}
