/*
 * Builds a printed stretch-IRA proposal on a canvas. DoPrint extracts an RTF layout from the
 * resource bundle, chosen by product type and beneficiary count. It registers token substitutions
 * from the person, input, output and option packets, resolves the template's conditionals and
 * substitutions, and fills the ledger tables. It then renders to the canvas and stamps footers on
 * the report pages. Graph images, the logo, the watermark and the bust image are written to
 * temporary files that are deleted at the end. PropDate, PropVersion and the page fields are set
 * during DoPrint and read later in the same call by the footer loop.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

namespace StretchPrint
{
	public class StretchPrint : Library.BasePrint
	{
		/// <summary>
		/// Cast directly from the integer stored under AccountType; a value outside 0–2 matches
		/// none of the account branches, so $ZRA, isAnnuity and isIRA stay unset.
		/// </summary>
		protected enum MyAccount
		{
			TradIRA = 0,
			RothIRA = 1,
			NonQualified = 2,
		}
		/// <summary>
		/// Cast from ProductType; only TradFixed and FixedIndexed select the "A" layout variant,
		/// and any other value, including one outside this list, selects the plain variant.
		/// </summary>
		protected enum MyProduct
		{
			TradFixed = 0,
			FixedIndexed = 1,
			Variable = 2,
			MutualFund = 3,
			Investment = 4,
		}
		//
		private string PropDate;		// filled on print
		/// <summary>
		/// Built from the input version, output version, VNum and the layout's own VNum comment,
		/// unless StampOutput overrides it; used in a token and in every footer.
		/// </summary>
		private string PropVersion;		// assigned on print
		//
		private int PageFrom;
		/// <summary>
		/// First and last canvas pages of this print; together with PagePre and PagePost they bound
		/// the footer loop.
		/// </summary>
		private int PageTo;
		//
		private int PagePre;
		/// <summary>
		/// Leading and trailing pages kept out of footers; both are reset to zero at the start of
		/// each DoPrint, and only PagePre is incremented (once each for cover and disclosure).
		/// </summary>
		private int PagePost;
		//
		//==========
		//
		public StretchPrint()
		{
			// RPath from the assembly info is the root for the resource bundle, the graph loader
			// and the $FilePath token.
			Library.AssemblyInfo assy = new Library.AssemblyInfo();
			//
			VNum = assy.Version.ToString();
			Comment = assy.Description;
			RPath = assy.RPath;
			//
			VNum = "6";
			// The last value assigned to VNum is the one that feeds the third part of PropVersion.
			VNum = "7";
		}
		//
		//==========
		//
		public override void DoPrint(
			Library.Packet DataPerson,
			Library.Packet DataIn,
			Library.Packet DataOut,
			Library.Packet DataOption,
			Library.Canvas C)
		{
			int u, v, w;

			//-----
			// Generate Date

			ArrayList tempFiles = new ArrayList();

			// Full month name, day without padding, four-digit year; used for $ProposalDate and
			// the "Printed" footer line.
			PropDate = DateTime.Today.ToString("MMMM d, yyyy");

			//-----
			// Instantiate and configure layout template

			Library.Template layout = new Library.Template();
			// Markers the template recognises for conditional blocks and repeating tables; DoLogic
			// and DoTable depend on these being set before FileRead.
			layout.LogicIf = "$#if";
			layout.LogicElse = "$#else";
			layout.LogicEnd = "$#endif";
			//
			layout.TableStart = "$#table";
			layout.TableStop = "$#endtable";
			layout.EntryStart = "$#entry";
			layout.EntryStop = "$#endentry";

			//-----
			// Identify NETRes
			// Extract layout

			string NETRFile = RPath + "StretchPrint.NETRes";
			MyAccount AccountType = (MyAccount)DataIn.GetInt32("AccountType");
			MyProduct ProductType = (MyProduct)DataIn.GetInt32("ProductType");
			// Number of beneficiary packets; it picks the layout file and bounds both beneficiary
			// loops, so the layout must define tokens and tables for exactly this many.
			int BenCount = DataIn.SizeArray("UltimateIn");

			Library.ResLoad loader = new Library.ResLoad();
			// GetTempFileName creates an empty file; every temp path is added to tempFiles so the
			// cleanup loop at the end deletes it.
			string LayoutPath = Path.GetTempFileName();
			if ((ProductType == MyProduct.TradFixed) || (ProductType == MyProduct.FixedIndexed))
			{
				// For example, two beneficiaries with a FixedIndexed product extract
				// "Stretch_2A.RTF"; the same count with a Variable product extracts
				// "Stretch_2.RTF".
				loader.Extract(NETRFile + "|Stretch_" + BenCount.ToString() + "A.RTF", LayoutPath);
			}
			else
			{
				loader.Extract(NETRFile + "|Stretch_" + BenCount.ToString() + ".RTF", LayoutPath);
			}
			tempFiles.Add(LayoutPath);

			// Extract Layout

			Library.TemplateInfo TI = layout.FileRead(LayoutPath);

			//-----
			// Establish format number

			string FormatNumber = string.Empty;
			// The layout's own VNum comment, when present, becomes a dot-prefixed fourth part of
			// the version stamp; without it the stamp has three parts.
			if (TI.Comments.TestValue("VNum"))
			{
				FormatNumber = "." + TI.Comments.GetString("VNum");
			}
			PropVersion = DataIn.GetString("Version") + "."
				+ DataOut.GetString("Version") + "."
				+ VNum + FormatNumber;
			if (DataIn.TestValue("StampOutput"))
			{
				PropVersion = DataIn.GetString("StampOutput");
			}

			//-----
			// Extract Client Logo, if specified

			string TempLogo = TI.Comments.GetString("Logo");
			// The layout names its logo resource in a comment; an empty name skips extraction and
			// leaves $Logo unregistered.
			if (TempLogo.Length > 0)
			{
				string LogoPath = Path.GetTempFileName();
				tempFiles.Add(LogoPath);
				loader.Extract(NETRFile + "|" + TempLogo, LogoPath);
				// Each path placed into the layout is escaped by CanvasEscape.Out and then has
				// every backslash doubled.
				layout.SubToken("$Logo",
					Library.CanvasEscape.Out(LogoPath).Replace("\\", "\\\\"));
			}

			//-----
			// Extract Client Watermark, if specified

			string TempWatermark = TI.Comments.GetString("Watermark");
			if (TempWatermark.Length > 0)
			{
				string WatermarkPath = Path.GetTempFileName();
				tempFiles.Add(WatermarkPath);
				loader.Extract(NETRFile + "|" + TempWatermark, WatermarkPath);
				layout.SubToken("$Watermark",
					Library.CanvasEscape.Out(WatermarkPath).Replace("\\", "\\\\"));
			}

			//-----

			DateTime DateIll = DataIn.GetDateTime("DateIll");

			layout.SubToken("$ProposalDate", PropDate);
			layout.SubToken("$ProposalVersion", PropVersion);

			//--------------------
			// Agent

			layout.SubToken("$ANameFirst", DataPerson.GetString("AgentNameFirst"));
			layout.SubToken("$ANameMiddle", DataPerson.GetString("AgentNameMiddle"));
			layout.SubToken("$ANameLast", DataPerson.GetString("AgentNameLast"));
			layout.SubToken("$AName", DataPerson.GetString("AgentName"));
			// Flag tokens like this one are substituted with an empty string only when their
			// condition holds, so their presence alone carries the condition into the template.
			if (DataPerson.GetBoolean("AgentTaxAdvisor"))
			{
				layout.SubToken("$IsTaxAdvisor", string.Empty);
			}
			//
			Conditional(layout, "$AAgency", DataPerson.GetString("AgentAgency"));
			Conditional(layout, "$AAddress", DataPerson.GetString("AgentAddress"));
			Conditional(layout, "$ACity", DataPerson.GetString("AgentCity"));
			layout.SubToken("$AStateCode", DataPerson.GetString("AgentStateCode"));
			layout.SubToken("$AStateName", DataPerson.GetString("AgentStateName"));
			Conditional(layout, "$AZip", DataPerson.GetString("AgentZip"));
			// The same three fields are passed through GetLocale so the locale token stays empty
			// when the city is empty.
			Conditional(layout, "$ALocale",
				GetLocale(DataPerson.GetString("AgentCity")
					, DataPerson.GetString("AgentStateCode")
					, DataPerson.GetString("AgentZip")));
			//
			Conditional(layout, "$APhone", DataPerson.GetString("AgentPhone"));
			Conditional(layout, "$AEmail", DataPerson.GetString("AgentEmail"));

			string TempLicense = DataPerson.GetString("AgentLicense");
			// The "License: " prefix is added only for a non-blank license; a whitespace-only
			// value registers nothing.
			if (TempLicense.Trim().Length > 0)
			{
				layout.SubToken("$ALicense", "License: " + TempLicense);
			}

			//--------------------
			// Broker

			layout.SubToken("$BName", DataPerson.GetString("BrokerName"));
			layout.SubToken("$BAddress", DataPerson.GetString("BrokerAddress"));
			layout.SubToken("$BCity", DataPerson.GetString("BrokerCity"));
			layout.SubToken("$BStateCode", DataPerson.GetString("BrokerStateCode"));
			layout.SubToken("$BStateName", DataPerson.GetString("BrokerStateName"));
			layout.SubToken("$BZip", DataPerson.GetString("BrokerZip"));
			layout.SubToken("$BLocale",
				GetLocale(DataPerson.GetString("BrokerCity")
					, DataPerson.GetString("BrokerStateCode")
					, DataPerson.GetString("BrokerZip")));
			// Address and locale are joined by GetAddressLine, which adds ", " only when both
			// parts are non-empty.
			layout.SubToken("$BAddressLine",
				GetAddressLine(DataPerson.GetString("BrokerAddress")
					, GetLocale(DataPerson.GetString("BrokerCity")
						, DataPerson.GetString("BrokerStateCode")
						, DataPerson.GetString("BrokerZip"))));
			//
			layout.SubToken("$BPhone", DataPerson.GetString("BrokerPhone"));

			//--------------------
			// Client

			layout.SubToken("$CFirst", DataPerson.GetString("ClientNameFirst"));
			layout.SubToken("$CNameFirst", DataPerson.GetString("ClientNameFirst"));
			layout.SubToken("$CNameMiddle", DataPerson.GetString("ClientNameMiddle"));
			layout.SubToken("$CNameLast", DataPerson.GetString("ClientNameLast"));
			layout.SubToken("$CName", DataPerson.GetString("ClientName"));
			//
			Conditional(layout, "$CAddress", DataPerson.GetString("ClientAddress"));
			Conditional(layout, "$CCity", DataPerson.GetString("ClientCity"));
			layout.SubToken("$CStateCode", DataPerson.GetString("ClientStateCode"));
			layout.SubToken("$CStateName", DataPerson.GetString("ClientStateName"));
			Conditional(layout, "$CZip", DataPerson.GetString("ClientZip"));
			Conditional(layout, "$CLocale",
				GetLocale(DataPerson.GetString("ClientCity")
							, DataPerson.GetString("ClientStateCode")
							, DataPerson.GetString("ClientZip")));
			//
			int Age = DataPerson.GetInt32("ClientAge");
			// Without a DOB, the birth date defaults to January 1 of the illustration year minus
			// the stated age; with a DOB, the age is recomputed from it by CalculateAge.
			DateTime DateBirth = new DateTime(DateIll.Year-Age, 1, 1);
			if (DataPerson.TestValue("ClientDOB"))
			{
				DateBirth = DataPerson.GetDateTime("ClientDOB");
				Age = CalculateAge(DateBirth, DateIll);
			}
			layout.SubToken("$CDOB", DateBirth.ToString("MMMM d, yyyy"));
			layout.SubToken("$CAge", Age.ToString());
			// Sex code 0 selects male wording; every other value selects female wording.
			if (DataPerson.GetInt32("ClientSex") == 0)
			{
				layout.SubToken("$CSex", "Male");
				layout.SubToken("$his", "his");
			} else {
				layout.SubToken("$CSex", "Female");
				layout.SubToken("$his", "her");
			}
			layout.SubToken("$CAgeDeath", DataIn.GetInt32("ClientAgeDeath").ToString());
			layout.SubToken("$Cptp", Library.TextForm.SetPercent(DataIn.GetDecimal("AccountRate"),2));
			// The literal placeholder text "x.xx" in the layout is replaced as well as the $Cptp
			// token.
			layout.SubToken("x.xx", Library.TextForm.SetPercent(DataIn.GetDecimal("AccountRate"),2));
			// Bonus
			decimal TempRate = DataIn.GetDecimal("AccountRate");
			decimal Guaranteed = DataIn.GetDecimal("AccountGuarantee");
			layout.SubToken("$GuarRate", Library.TextForm.SetPercent(Guaranteed, 2));
			decimal Bonus = DataIn.GetDecimal("AccountBonus");
			// Whole-number bonuses print with no decimals and others with two; for example 5
			// prints with 0 places and 5.5 with 2.
			if (Math.Round(Bonus, 0) == Bonus)
			{
				layout.SubToken("$BonusPct", Library.TextForm.SetPercent(Bonus, 0));
			} else {
				layout.SubToken("$BonusPct", Library.TextForm.SetPercent(Bonus, 2));
			}
			//
			if (Bonus > 0m)
			{
				layout.SubToken("isBonus", "");
			}
			//
			int ClientYrs = DataOut.GetInt32("ClientYrs");
			// $UseClient is flagged only when the client ledger has at least one year; ClientYrs
			// also bounds the deposit sum and the client ledger table.
			if (ClientYrs > 0)
			{
				layout.SubToken("$UseClient", string.Empty);
			}
			layout.SubToken("$CAgeCalc", DataOut.GetInt32("ClientAgeCalc").ToString());
			layout.SubToken("$CAgeWith", DataOut.GetInt32("ClientAgeWith").ToString());
			//
			layout.SubToken("$CAcct", Library.TextForm.SetDollar(DataOut.GetDecimal("ClientBegBalance"), 0));
			layout.SubToken("$CEndBal", Library.TextForm.SetDollar(DataOut.GetDecimal("ClientEndBalance"), 0));
			layout.SubToken("$CTInc", Library.TextForm.SetDollar(DataOut.GetDecimal("ClientTotalDist"), 0));
			// Starting balance plus every client deposit over ClientYrs years; for example 100,000
			// plus deposits of 5,000 in each of 3 years gives 115,000.
			decimal TotalDepGain = DataOut.GetDecimal("ClientBegBalance");
			for (v=0; v < ClientYrs; v++)
			{
				TotalDepGain += DataOut.GetDecimal("ClientDeposit", v);
			}
			layout.SubToken("$TDep", Library.TextForm.SetDollar(TotalDepGain, 0));
			layout.SubToken("$CYrs", ClientYrs.ToString());
			//
			layout.SubToken("Pit1Spouse", Library.TextForm.SetDollar(DataOut.GetDecimal("SpouseBegBalance"), 0));
			// The first scenario's children amount is always printed as zero.
			layout.SubToken("Pit1Kids", Library.TextForm.SetDollar(0m, 0));
			layout.SubToken("Pit1Federal", Library.TextForm.SetDollar(DataOut.GetDecimal("SpouseLumpTax"), 0));
			layout.SubToken("Pit1Total", Library.TextForm.SetDollar(DataOut.GetDecimal("SpouseLumpNet"), 0));
			//
			layout.SubToken("Pit2Spouse", Library.TextForm.SetDollar(DataOut.GetDecimal("SpouseTotalDist"), 0));
			layout.SubToken("Pit2Kids", Library.TextForm.SetDollar(DataOut.GetDecimal("Pit2Kids"), 0));
			layout.SubToken("Pit2Federal", Library.TextForm.SetDollar(DataOut.GetDecimal("Pit2Federal"), 0));
			layout.SubToken("Pit2Total", Library.TextForm.SetDollar(DataOut.GetDecimal("Pit2Total"), 0));
			//
			layout.SubToken("Pit3Spouse", Library.TextForm.SetDollar(DataOut.GetDecimal("SpouseTotalDist"), 0));
			layout.SubToken("Pit3Kids", Library.TextForm.SetDollar(DataOut.GetDecimal("Pit3Kids"), 0));
			layout.SubToken("Pit3Federal", Library.TextForm.SetDollar(DataOut.GetDecimal("Pit3Federal"), 0));
			layout.SubToken("Pit3Total", Library.TextForm.SetDollar(DataOut.GetDecimal("Pit3Total"), 0));
			//
			layout.SubToken("Pit4Spouse", Library.TextForm.SetDollar(DataOut.GetDecimal("SpouseTotalDist"), 0));
			layout.SubToken("Pit4Kids", Library.TextForm.SetDollar(DataOut.GetDecimal("Pit4Kids"), 0));
			layout.SubToken("Pit4Federal", Library.TextForm.SetDollar(DataOut.GetDecimal("Pit4Federal"), 0));
			layout.SubToken("Pit4Total", Library.TextForm.SetDollar(DataOut.GetDecimal("Pit4Total"), 0));

			//--------------------
			// Second beneficiary

			if (DataIn.GetBoolean("HasSpouse"))
			{
				layout.SubToken("$HasSpouse", string.Empty);
				layout.SubToken("$SFirst", DataIn.GetString("SpouseNameFirst"));
				layout.SubToken("$SNameFirst", DataIn.GetString("SpouseNameFirst"));
				layout.SubToken("$SNameMiddle", DataIn.GetString("SpouseNameMiddle"));
				layout.SubToken("$SNameLast", DataIn.GetString("SpouseNameLast"));
				layout.SubToken("$SName", DataIn.GetString("SpouseName"));
				int YrsS = DataIn.GetInt32("SpouseAge");
				DateTime DOBS = new DateTime(DateIll.Year-YrsS, 1, 1);
				if (DataIn.TestValue("SpouseDOB"))
				{
					DOBS = DataIn.GetDateTime("SpouseDOB");
					YrsS = CalculateAge(DOBS, DateIll);
				}
				layout.SubToken("$SDOB", DOBS.ToString("MMMM d, yyyy"));
				layout.SubToken("$SAge", YrsS.ToString());
				if (DataIn.GetInt32("SpouseSex") == 0)
				{
					layout.SubToken("$SSex", "Male");
					layout.SubToken("$her", "his");
				} else {
					layout.SubToken("$SSex", "Female");
					layout.SubToken("$her", "her");
				}
				//
				layout.SubToken("$SAgeDeath", DataIn.GetInt32("SpouseAgeDeath").ToString());
				layout.SubToken("$Sptp", Library.TextForm.SetPercent(DataIn.GetDecimal("SpouseGrowth"),2));
				layout.SubToken("y.yy", Library.TextForm.SetPercent(DataIn.GetDecimal("SpouseGrowth"),2));
				if (DataOut.GetBoolean("UseSpouse") && (DataOut.GetInt32("SpouseYrs") > 0))
				{
					layout.SubToken("$UseSpouse", string.Empty);
					layout.SubToken("$SAgeCalc", DataOut.GetInt32("SpouseAgeCalc").ToString());
					layout.SubToken("$SAgeWith", DataOut.GetInt32("SpouseAgeWith").ToString());
					layout.SubToken("$SSA", DataOut.GetInt32("SpouseAgeStart").ToString());
					//
					layout.SubToken("$SAcct", Library.TextForm.SetDollar(DataOut.GetDecimal("SpouseBegBalance"), 0));
					layout.SubToken("$SEndBal", Library.TextForm.SetDollar(DataOut.GetDecimal("SpouseEndBalance"), 0));
					layout.SubToken("$STInc", Library.TextForm.SetDollar(DataOut.GetDecimal("SpouseTotalDist"), 0));
					int YrsSpan = DataOut.GetInt32("SpouseYrs");
					layout.SubToken("$SYrs", YrsSpan.ToString());
					// Depth grows linearly with the spouse year span; for example 10 years gives
					// (94 + 110 + 8) × 20 = 4240.
					int BenSpoDepth = 94 + 11*YrsSpan + 8;
					BenSpoDepth *= 20;
					layout.SubToken("$DepthSpouse", BenSpoDepth.ToString());
				}
			}

			//--------------------
			// Beneficiary

			if (DataIn.TestArray("UltimateIn"))
			{
				// Only the singular or plural wording depends on the count; a count of zero still
				// takes the singular branch here, but the loop below then does nothing.
				if (BenCount > 1)
				{
					layout.SubToken("$BeneUpper", "Beneficiaries");
					layout.SubToken("$BeneLower", "beneficiaries");
				} else {
					layout.SubToken("$BeneUpper", "Beneficiary");
					layout.SubToken("$BeneLower", "beneficiary");
				}
				for (v=0; v < BenCount; v++)
				{
					// The input and output beneficiary arrays are read at the same index, so
					// UltimateOut must hold at least BenCount packets.
					Library.Packet In_ben = DataIn.GetPacket("UltimateIn", v);
					Library.Packet Out_ben = DataOut.GetPacket("UltimateOut", v);
					// Tokens are numbered from 1: the first beneficiary uses "$B1", the second
					// "$B2", and so on.
					string BenToken = "$B" + (v+1).ToString();

					layout.SubToken(BenToken + "First", In_ben.GetString("NameFirst"));
					layout.SubToken(BenToken + "NameFirst", In_ben.GetString("NameFirst"));
					layout.SubToken(BenToken + "NameMiddle", In_ben.GetString("NameMiddle"));
					layout.SubToken(BenToken + "NameLast", In_ben.GetString("NameLast"));
					layout.SubToken(BenToken + "Name", In_ben.GetString("Name"));

					Age = In_ben.GetInt32("Age");
					DateTime DOBL = new DateTime(DateIll.Year-Age, 1, 1);
					if (In_ben.TestValue("DOB"))
					{
						DOBL = In_ben.GetDateTime("DOB");
						Age = CalculateAge(DOBL, DateIll);
					}
					layout.SubToken(BenToken + "DOB", DOBL.ToString("MMMM d, yyyy"));
					layout.SubToken(BenToken+"Age", Age.ToString());

					decimal TempPercent = In_ben.GetDecimal("Disburse");
					// The disbursement share follows the same whole-number rule as the bonus: 50
					// prints with 0 decimals and 33.33 with 2.
					if (Math.Round(TempPercent, 0) == TempPercent)
					{
						layout.SubToken(BenToken + "SP", Library.TextForm.SetPercent(TempPercent, 0));
					} else {
						layout.SubToken(BenToken + "SP", Library.TextForm.SetPercent(TempPercent, 2));
					}
					layout.SubToken(BenToken + "ptp", Library.TextForm.SetPercent(In_ben.GetDecimal("Growth"), 2));
					layout.SubToken(BenToken + "AgeCalc", Out_ben.GetInt32("AgeCalc").ToString());
					layout.SubToken(BenToken + "SA", Out_ben.GetInt32("AgeStart").ToString());
					layout.SubToken(BenToken + "Acct", Library.TextForm.SetDollar(Out_ben.GetDecimal("BegBalance"), 0));
					layout.SubToken(BenToken + "TInc", Library.TextForm.SetDollar(Out_ben.GetDecimal("TotalDist"), 0));
					layout.SubToken(BenToken + "Yrs", Out_ben.GetInt32("Yrs").ToString());
					layout.SubToken(BenToken+"LumpTax", Library.TextForm.SetDollar(Out_ben.GetDecimal("LumpTax"), 0));
					layout.SubToken(BenToken+"LumpNet", Library.TextForm.SetDollar(Out_ben.GetDecimal("LumpNet"), 0));
					layout.SubToken(BenToken+"LumpGrowth", Library.TextForm.SetDollar(Out_ben.GetDecimal("LumpGrowth"), 0));
					layout.SubToken(BenToken+"RMDTax", Library.TextForm.SetDollar(Out_ben.GetDecimal("RMDTax"), 0));
					layout.SubToken(BenToken+"RMDNet", Library.TextForm.SetDollar(Out_ben.GetDecimal("RMDNet"), 0));
					layout.SubToken(BenToken+"RMDGrowth", Library.TextForm.SetDollar(Out_ben.GetDecimal("RMDGrowth"), 0));
					layout.SubToken(BenToken + "TBL", Library.TextForm.SetPercent(Out_ben.GetDecimal("TBL"), 2));
					layout.SubToken(BenToken + "TBR", Library.TextForm.SetPercent(Out_ben.GetDecimal("TBR"), 2));
					layout.SubToken(BenToken + "atl", Library.TextForm.SetPercent(Out_ben.GetDecimal("ATL"), 2));
					layout.SubToken(BenToken + "atr", Library.TextForm.SetPercent(Out_ben.GetDecimal("ATR"), 2));
				}
			}
			//--------------------
			// Generic

			int YearIll = DateIll.Year;
			// Literal "YYYY" and "YYY1" in the layout become the illustration year and the year
			// before it.
			int YearBefore = DateIll.Year-1;
			layout.SubToken("YYYY", YearIll.ToString());
			layout.SubToken("YYY1", YearBefore.ToString());
			//
			layout.SubToken("$AccountType", DataIn.GetString("AccountTypeText"));
			if (AccountType == MyAccount.TradIRA)
			{
				layout.SubToken("$ZRA", "IRA");
			} else if (AccountType == MyAccount.RothIRA)
			{
				layout.SubToken("$ZRA", "Roth IRA");
			} else if (AccountType == MyAccount.NonQualified)
			{
				layout.SubToken("$ZRA", "Annuity");
			}
			layout.SubToken("$ProductType", DataIn.GetString("ProductTypeText"));
			// NotRoth is flagged for every account value other than RothIRA, including values
			// outside the enum.
			if (AccountType != MyAccount.RothIRA)
			{
				layout.SubToken("NotRoth", "");
			}
			//
			if (AccountType == MyAccount.NonQualified)
			{
				layout.SubToken("isAnnuity", "");
			} else if (AccountType == MyAccount.TradIRA)
			{
				layout.SubToken("isIRA", "");
			}
			//
			layout.SubToken("XY", DataOut.GetInt32("TotalYrs").ToString());

			if (Bonus > 0m)
			{
				// The plan value is increased by the bonus percentage; for example 100,000 with a
				// 5 bonus gives 100,000 × 1.05 = 105,000.
				layout.SubToken("$PlanValue", Library.TextForm.SetDollar(DataIn.GetDecimal("AccountValue")*(1m+(Bonus/100m)), 0));
			} else {
				layout.SubToken("$PlanValue", Library.TextForm.SetDollar(DataIn.GetDecimal("AccountValue"), 0));
			}
			layout.SubToken("$TotalInc", Library.TextForm.SetDollar(DataOut.GetDecimal("TotalInc"), 0));
			//
			decimal Estate = DataOut.GetDecimal("EstateGrowth");
			// $HasEstateTax is flagged only when the estate growth figure is strictly above
			// 1,200,000.
			if (Estate > Convert.ToDecimal("1200000"))
			{
				layout.SubToken("$HasEstateTax", "");
			}

			//-----
			//

			Boolean AnyPage = false;
			PagePre = 0;
			PagePost = 0;

			// Each page flag equal to 1 enables its section and sets AnyPage; cover and disclosure
			// also count as leading pages that get no footer.
			if (DataOption.GetInt32("PageCover") == 1)
			{
				AnyPage = true;
				layout.SubToken("$PageCover", "");
				PagePre++;
			}
			if (DataOption.GetInt32("PageDisclosure") == 1)
			{
				AnyPage = true;
				layout.SubToken("$PageDisclosure", "");
				// An empty broker name selects the default disclosure instead of the broker
				// disclosure.
				if (DataPerson.GetString("BrokerName").Length > 0)
				{
					layout.SubToken("$DiscloseBroker", "");
				} else {
					layout.SubToken("$DiscloseDefault", "");
				}
				PagePre++;
			}
			if (DataOption.GetInt32("PageCompare") == 1)
			{
				AnyPage = true;
				layout.SubToken("$PageCompare", "");

				// Make Comparison field
				string gName = "Comparison";
				// The comparison graph is built whenever the compare page is on, independent of
				// the graph list; its temp path is returned for cleanup.
				tempFiles.Add(MakeGraphFile(DataPerson, DataIn, DataOut, DataOption, layout, gName));
			}
			if (DataOption.GetInt32("PageReport") == 1)
			{
				AnyPage = true;
				layout.SubToken("$PageReport", "");

				//-----
				// Extract bust

				string BustPath = Path.GetTempFileName();
				// The bust image is embedded through an inline image token in the template's own
				// escaped-brace syntax, with the escaped path in the middle.
				loader.Extract(NETRFile + "|FranklinBust.jpg", BustPath);
				tempFiles.Add(BustPath);
				string BustToken = "\\{Image,0,0,2520,3505," +
					Library.CanvasEscape.Out(BustPath).Replace("\\", "\\\\") + ",True\\}";
				layout.SubToken("$Bust", BustToken);
				
				//-----

				layout.SubToken("$PageTax", "");
			}
			if (DataOption.GetInt32("PageGraph") == 1)
			{
				string GraphList = DataOut.GetString("GraphList");
				// GraphList is a comma-separated list of graph names from the output; an empty
				// list still enables the graph page but builds no graph files.
				if (GraphList.Length > 0)
				{
					string[] graphs = GraphList.Split(new[] { ',' });

					// Make Graph fields
					foreach (string gName in graphs)
					{
						// Comparison is skipped here because the compare page builds it, which
						// avoids a second temp file and a second registration of its tokens.
						if (gName != "Comparison")
						{
							tempFiles.Add(MakeGraphFile(DataPerson, DataIn, DataOut, DataOption, layout, gName));
						}
					}
				}
				AnyPage = true;
				layout.SubToken("$PageGraph", "");
			}

			//-----

			if (! AnyPage)
			{
				// At least one page flag must be set, otherwise the print stops with this
				// exception before anything is drawn.
				throw(new Exception("Empty output (\"Page...\" indicators all off)"));
			}

			layout.SubToken("$FilePath",
				Library.CanvasEscape.Out(RPath).Replace("\\", "\\\\"));

			//-----
			// Logic

			layout.DoLogic();
			// Conditional blocks are resolved first, using the flags registered so far, and only
			// then are the values substituted.
			layout.DoSub();
			// Clearing the registered substitutions means the next DoSub applies only the phrase
			// replacements registered below.
			layout.SubClear();

			//-----
			//

			if (YearIll == 2009)
			{
				// For this one illustration year, fixed sentence endings in the rendered text are
				// extended with an added sentence; matching depends on the exact wording,
				// including the leading space.
				layout.SubToken(" is named beneficiary.",
					" is named beneficiary. Calculations reflect that Congress suspended RMDs for the 2009 plan year.");
				layout.SubToken(" is distributed to the named beneficiaries.",
					" is distributed to the named beneficiaries. Calculations reflect that Congress suspended RMDs for the 2009 plan year.");
				layout.SubToken(" is distributed to the named beneficiary.",
					" is distributed to the named beneficiary. Calculations reflect that Congress suspended RMDs for the 2009 plan year.");
			}

			// The second substitution pass applies only the phrase replacements, if any were
			// registered.
			layout.DoSub();

			//-----
			//

			string TR;

			// Each table starts with TableClear so rows from an earlier table do not carry over;
			// rows are "~"-separated fields, nine for the client ledger.
			layout.TableClear();
			u = ClientYrs;
			for (v=0; v < u; v++)
			{
				TR = string.Empty;
				TR += DataOut.GetInt32("ClientLedgerYear", v).ToString();
				TR += "~" + DataOut.GetInt32("ClientLedgerAge", v).ToString();
				// The spouse age column is derived from the client age and the fixed difference
				// between the two calculation ages; for example ledger age 72 with ages 65 and 70
				// gives 67.
				if (DataOut.GetBoolean("UseSpouse"))
				{
					w = DataOut.GetInt32("ClientLedgerAge", v) +
						(DataOut.GetInt32("SpouseAgeCalc") - DataOut.GetInt32("ClientAgeCalc"));
					TR += "~" + w.ToString();
				} else {
					TR += "~";
				}
				decimal TempRMDFactor = DataOut.GetDecimal("ClientRMDFactor", v);
				// A zero RMD factor prints as an empty field rather than 0.0.
				if (TempRMDFactor == 0)
				{
					TR += "~";
				} else {
					TR += "~" + Library.TextForm.SetReal(TempRMDFactor, 1);
				}
				TR += "~" + Library.TextForm.SetReal(DataOut.GetDecimal("ClientInterest", v), 0);
				TR += "~" + Library.TextForm.SetReal(DataOut.GetDecimal("ClientRMDAmount", v), 0);
				TR += "~" + Library.TextForm.SetReal(DataOut.GetDecimal("ClientDeposit", v), 0);
				TR += "~" + Library.TextForm.SetReal(DataOut.GetDecimal("ClientWithdrawal", v), 0);
				TR += "~" + Library.TextForm.SetReal(DataOut.GetDecimal("ClientAccountValue", v), 0);
				layout.TableEntry(TR);
			}
			layout.DoTable("LedgerClient");

			// The spouse ledger is built only when the output marks the spouse as used; its rows
			// have eight fields and no deposit column.
			if (DataOut.GetBoolean("UseSpouse"))
			{
				layout.TableClear();
				u = DataOut.GetInt32("SpouseYrs");
				for (v=0; v < u; v++)
				{
					TR = string.Empty;
					TR += DataOut.GetInt32("SpouseLedgerYear", v).ToString();
					// An empty second field keeps the spouse age in the third column, where it
					// sits in the client ledger.
					TR += "~";
					TR += "~" + DataOut.GetInt32("SpouseLedgerAge", v).ToString();
					decimal TempRMDFactor = DataOut.GetDecimal("SpouseRMDFactor", v);
					if (TempRMDFactor == 0)
					{
						TR += "~";
					} else {
						TR += "~" + Library.TextForm.SetReal(TempRMDFactor, 1);
					}
					TR += "~" + Library.TextForm.SetReal(DataOut.GetDecimal("SpouseInterest", v), 0);
					TR += "~" + Library.TextForm.SetReal(DataOut.GetDecimal("SpouseRMDAmount", v), 0);
					TR += "~" + Library.TextForm.SetReal(DataOut.GetDecimal("SpouseWithdrawal", v), 0);
					TR += "~" + Library.TextForm.SetReal(DataOut.GetDecimal("SpouseAccountValue", v), 0);
					layout.TableEntry(TR);
				}
				layout.DoTable("LedgerSpouse");
			}
			if (DataIn.TestArray("UltimateIn"))
			{
				for (w=0; w < BenCount; w++)
				{
					Library.Packet Out_ben = DataOut.GetPacket("UltimateOut", w);
					layout.TableClear();
					u = Out_ben.GetInt32("Yrs");
					// Each beneficiary ledger is laid out in two halves side by side; for example
					// 7 years give 4 rows, where row 0 pairs years 0 and 4 and row 3 holds only
					// year 3.
					for (v=0; v < (u+1)/2; v++)
					{
						TR = string.Empty;
						int v_0 = v;
						TR += Out_ben.GetInt32("LedgerYear", v_0).ToString();
						TR += "~" + Out_ben.GetInt32("LedgerAge", v_0).ToString();
						TR += "~" + Library.TextForm.SetReal(Out_ben.GetDecimal("RMDFactor", v_0), 1);
						TR += "~" + Library.TextForm.SetReal(Out_ben.GetDecimal("RMDAmount", v_0), 0);
						TR += "~" + Library.TextForm.SetReal(Out_ben.GetDecimal("AccountValue", v_0), 0);
						// The right-half index is offset by the row count and is written only
						// while it is still inside the year range, so the last row may have 5
						// fields instead of 10.
						v_0 = v + (u+1)/2;
						if (v_0 < u)
						{
							TR += "~" + Out_ben.GetInt32("LedgerYear", v_0).ToString();
							TR += "~" + Out_ben.GetInt32("LedgerAge", v_0).ToString();
							TR += "~" + Library.TextForm.SetReal(Out_ben.GetDecimal("RMDFactor", v_0), 1);
							TR += "~" + Library.TextForm.SetReal(Out_ben.GetDecimal("RMDAmount", v_0), 0);
							TR += "~" + Library.TextForm.SetReal(Out_ben.GetDecimal("AccountValue", v_0), 0);
						}
						layout.TableEntry(TR);
					}
					// Table names are zero-based ("LedgerBen0", "LedgerBen1", …), while the
					// beneficiary tokens above start at 1.
					layout.DoTable("LedgerBen" + w.ToString());
				}
			}

			//-----
			// Canvas

			PageFrom = C.PageTotal;
			// Rendering begins on the page after any the canvas already holds, so several prints
			// can share one canvas.
			PageFrom++;
			C.PageNumber = PageFrom;
			// Page size comes from the layout file; all four margins are set to 1440 with no
			// indent before rendering.
			C.SetPageSize(PageFrom, new Size(TI.PageXSize, TI.PageYSize));
			//
			C.MarginTop = 1440;
			C.MarginBottom = 1440;
			C.MarginLeft = 1440;
			C.MarginRight = 1440;
			C.MarginIndent = 0;
			//
			layout.ToCanvas(C);

			//-----
			//

			PageTo = C.PageTotal;

			// now do page footers...
			C.MarginTop = 0;
			C.MarginBottom = 0;
			C.FontName = "Arial";
			C.FontSize = 8;
			// Footers skip the leading pages; for example PageFrom 1, PagePre 2, PageTo 10 and
			// PagePost 0 give 10 − 0 − 3 + 1 = 8 footer pages, starting at page 3.
			int ReportPages = PageTo - PagePost - (PageFrom+PagePre) + 1;
			for (u=0; u < ReportPages; u++)
			{
				// The footer's "Page n of m" count restarts at 1 on the first report page, not on
				// the first canvas page.
				C.PageNumber = PageFrom + PagePre + u;

				C.FontSize = 6;
				C.FontBold = false;
				C.FontItalic = false;
				// Each of the three footer blocks resets CursorY to the same position, 14760, so
				// they share a vertical position and differ only in Justify.
				C.CursorY = Convert.ToInt32(10.25d * 1440d);
				//
				C.Justify = 0;
				C.PutText("Printed " + PropDate);
				C.NewParagraph();
				C.PutText("Presented by " + DataPerson.GetString("AgentName")
					+ " " + DataPerson.GetString("AgentPhone"));
				C.NewParagraph();

				C.CursorY = Convert.ToInt32(10.25d * 1440d);
				//
				C.Justify = 1;
				C.PutText("Page " + (u+1).ToString() + " of " + ReportPages.ToString());
				C.NewParagraph();

				C.CursorY = Convert.ToInt32(10.25d * 1440d);
				//
				C.Justify = 2;
				C.PutText("Stretch IRA " + PropVersion);
				C.NewParagraph();
				C.PutText("Copyright " + DateTime.Today.Year.ToString() + ", TelnoVio, Inc. All rights reserved.");
				C.NewParagraph();
			}

			//-----
			// Clean up

			u = tempFiles.Count;
			// Only files recorded in tempFiles are removed, covering the layout, logo, watermark,
			// bust image and graph bitmaps.
			for (v=0; v < u; v++)
			{
				File.Delete((string)tempFiles[v]);
			}

			//-----
			// THE END
		} // DoPrint


		//----------
		// Assistance
		//

		private Boolean ExtractImage(Library.ResLoad loader, string sname, string tname)
		{
			Boolean Extracted = false;
			try
			{
				loader.Extract(sname, tname);
 				Extracted = true;
			} catch
			{
			}
			return Extracted;
		} // ExtractImage

		//-----
		//

		private string GetAddressLine(string d_address, string d_locale)
		{
			// The address comes first and the locale is appended after ", " only when both are
			// non-empty; with an empty address the result is just the locale.
			string Result = string.Empty;
			//
			Result += d_address;
			if (d_locale.Length > 0)
			{
				if (Result.Length > 0)
				{
					Result += ", ";
				}
				Result += d_locale;
			}
			//
			return Result;
		} // GetAddressLine


		//-----
		//

		private string GetLocale(string d_city, string d_state, string d_zip)
		{
			// The result depends on the city: with an empty city it is empty even if state and zip
			// are set; otherwise it is city, ", ", state, then two spaces and the zip when the zip
			// is present.
			string Result = string.Empty;
			//
			if (d_city.Length > 0)
			{
				Result += d_city + ", " + d_state;
				if (d_zip.Length > 0)
				{
					Result += "  " + d_zip;
				}
			}
			//
			return Result;
		} // GetLocale


		//-----
		//

		private void Conditional(Library.Template layout, string tkey, string tdata)
		{
			// Blank or whitespace-only data registers no substitution at all for the token.
			if (tdata.Trim().Length == 0)
			{
				return;
			}
			layout.SubToken(tkey, tdata);
		} // Conditional


		//-----
		//

		private int CalculateAge(DateTime dob, DateTime dop)
		{
			// Only calendar years are compared, so month and day are ignored; a birth date on or
			// after the reference date gives 0.
			int Result = 0;
			if (dob < dop)
			{
				Result = dop.Year - dob.Year;
			}
			//
			return Result;
		} // CalculateAge


		//-----
		//

		private string MakeGraphFile(
			Library.Packet DataPerson,
			Library.Packet DataIn,
			Library.Packet DataOut,
			Library.Packet DataOption,
			Library.Template layout,
			string gName)
		{
			// The named graph is filled by the external "StretchGraph" loader and drawn to a temp
			// bitmap. Its path and description are registered as $GraphFile and $GraphText tokens
			// for that name, and the path is returned so the caller can delete it.
			Library.Graph SomeGraph = new Library.Graph();

			Library.Packet Env = new Library.Packet();
			Env["Graph"] = gName;
			// An option named "Layout" plus the graph name, when present, is passed on as the
			// graph's layout.
			if (DataOption.TestValue("Layout" + gName))
			{
				Env["Layout"] = DataOption.GetString("Layout" + gName);
			}
			Env["Theme"] = 1;
			Library.BaseGraphLoad.Invoke(RPath, "StretchGraph", DataPerson, DataIn, DataOut,
				Env,
				SomeGraph);

			string tName = Path.GetTempFileName();
			// The graph is always drawn at 512 × 384 and saved uncompressed as BMP.
			Bitmap map = SomeGraph.Draw(512, 384);
			map.Save(tName, ImageFormat.Bmp);
			layout.SubToken("$GraphFile" + gName,
				Library.CanvasEscape.Out(tName).Replace("\\", "\\\\"));

			String Words = SomeGraph.Description;
			// Line breaks in the description become "\par " so they work in the RTF layout.
			Words = Words.Replace("\r\n", "\\par ");
			layout.SubToken("$GraphText" + gName, Words);
			// GraphText uses \par instead of CRLF

			return tName;
		} // MakeGraphFile


	} // class StretchPrint
} // namespace StretchPrint
