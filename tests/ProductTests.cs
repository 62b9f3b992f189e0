using System;
using System.IO;
using Library;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Job 10: product illustrations. ProdFormLoad (LibProdForm.DLL) loads "X.DLL" and its class
	/// "X.X"; the products' profiles (ProdProfile) are filtered for the case by SysItem.Profiles.
	/// </summary>
	public class ProductTests
	{
		private const string Markup =
			"<Profile>\r\n" +
			"\t<Product Index=\"1\">\r\n" +
			"\t\t<Index Data=\"SPDA-1\"/>\r\n" +
			"\t\t<Name Data=\"Single Premium\"/>\r\n" +
			"\t\t<Type Data=\"SPDA\"/>\r\n" +
			"\t\t<Rate Type=\"Double\" Data=\"3.5\"/>\r\n" +
			"\t\t<DateOn Type=\"DateTime\" Data=\"2000-01-01\"/>\r\n" +
			"\t\t<DateOff Type=\"DateTime\"/>\r\n" +
			"\t\t<State>\r\n\t\t\t<CA Data=\"1\"/>\r\n\t\t\t<NY Data=\"1\"/>\r\n\t\t</State>\r\n" +
			"\t\t<Age>\r\n\t\t\t<Mode Data=\"0\"/>\r\n\t\t\t<IssueMin Data=\"0\"/>\r\n\t\t\t<IssueMax Data=\"85\"/>\r\n\t\t</Age>\r\n" +
			"\t</Product>\r\n" +
			"</Profile>\r\n";

		public ProductTests()
		{
			Bin.Enter();
		}

		private static string TempFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "ProductTests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(dir);
			return dir;
		}

		// The launcher's GetInfoXML and StretchForm's Invoke both refuse a class "X.X" of "X.DLL"
		// whose base is not Library.ProdForm (StretchForm.StretchForm derives from BaseForm).
		[Fact]
		public void ClassNotDerivedFromProdFormIsRefused()
		{
			Exception info = Assert.ThrowsAny<Exception>(() => ProdFormLoad.GetInfoXML(String.Empty, "StretchForm"));
			Assert.Equal("ProdFormLoad.GetInfo - Class \"StretchForm\" was not derived from Library.ProdForm", info.Message);

			Exception invoke = Assert.ThrowsAny<Exception>(() => ProdFormLoad.Invoke(String.Empty, "StretchForm", null, true));
			Assert.Equal("ProdFormLoad.Invoke - Class \"StretchForm\" was not derived from Library.ProdForm", invoke.Message);
		}

		[Fact]
		public void MissingProductFileIsReported()
		{
			Exception e = Assert.ThrowsAny<Exception>(() => ProdFormLoad.GetInfoXML(String.Empty, "NoSuchProduct"));
			Assert.StartsWith("ProdFormLoad.GetInfo - Cannot load file \"NoSuchProduct.DLL\"", e.Message);
		}

		// A record's values written to a profile file (ProfileMake, ProfileOut) are read back by
		// ProfileIn into a profile loaded from the same markup, each in its entry's type; the
		// record's Index is structural and is not written.
		[Fact]
		public void ProfileIsReadBack()
		{
			string dir = TempFolder();
			try
			{
				ProdProfile written = new ProdProfile();
				written.MarkupIn(Markup, "Profile");
				written["Product(1).Name"] = "Single Premium Plus";
				written["Product(1).Rate"] = 4.25;
				written["Product(1).DateOn"] = new DateTime(2024, 7, 1);
				written["Product(1).Index"] = "changed";
				FileStream f = written.ProfileMake(dir + "Product.Profile");
				written.ProfileOut(f, "Product(1)");
				f.Close();

				ProdProfile read = new ProdProfile();
				read.MarkupIn(Markup, "Profile");
				read.ProfileIn(dir + "Product.Profile");
				Assert.Equal("Single Premium Plus", read.GetString("Product(1).Name"));
				Assert.Equal(4.25, read.GetData("Product(1).Rate"));
				Assert.Equal(new DateTime(2024, 7, 1), read.GetData("Product(1).DateOn"));
				Assert.Equal("SPDA-1", read.GetString("Product(1).Index"));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void FileOfAnotherKindIsNotReadAsAProfile()
		{
			string dir = TempFolder();
			try
			{
				File.WriteAllText(dir + "Other.Profile", "not a profile at all");
				ProdProfile read = new ProdProfile();
				read.MarkupIn(Markup, "Profile");
				Exception e = Assert.ThrowsAny<Exception>(() => read.ProfileIn(dir + "Other.Profile"));
				Assert.Contains("\"Profile\" header expected", e.Message);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		// SysItem.Profiles (the list StretchForm's Illustration offers): a record is kept for the
		// client's state and age (limits inclusive, Mode 0 = age nearest) while its dates are
		// open, and only for the product types the system names.
		[Fact]
		public void ProfilesAreFilteredForTheCase()
		{
			string dir = TempFolder();
			try
			{
				File.WriteAllText(dir + "Profiles.XML", Markup);
				SysItem item = new SysItem();
				item.RPath = dir;
				item.Info["Profiles"] = "Profiles";
				item.Info["ProductType"] = "SPDA,FPDA";

				Assert.Equal(new string[] { "Product(1)" }, item.Profiles("CA", 84, 85).ListRecord(String.Empty));
				Assert.Empty(item.Profiles("TX", 60, 60).ListRecord(String.Empty));
				Assert.Empty(item.Profiles("CA", 85, 86).ListRecord(String.Empty));

				item.Info["ProductType"] = "FPDA";
				Assert.Empty(item.Profiles("CA", 60, 60).ListRecord(String.Empty));

				item.Info["ProductType"] = "SPDA";
				File.WriteAllText(dir + "Profiles.XML", Markup.Replace("<DateOff Type=\"DateTime\"/>",
					"<DateOff Type=\"DateTime\" Data=\"" + DateTime.Today.ToString("yyyy-MM-dd") + "\"/>"));
				Assert.Empty(item.Profiles("CA", 60, 60).ListRecord(String.Empty));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
