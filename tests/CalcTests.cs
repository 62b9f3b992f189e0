/*
 * Runs the stretch and federal tax calculations end to end by loading their DLLs through
 * BaseCalcLoad, and checks outputs against hand-worked numbers and the program's own life tables.
 * MakeCase fills a fixed case, and tests vary only the spouse's birth date and the second
 * beneficiary's share. Values and QuickTax each invoke one action of a calculation DLL. Table
 * reads a life table from RMDCalc.NETRes so tests can compare factors with the table rather than
 * with copied numbers. Every loader call is preceded by Bin.Enter, so the DLLs and resources are
 * found in the output folder.
 */
using System;
using Library;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The stretch calculation as StretchForm runs it: BaseCalcLoad loads StretchCalc.DLL from the
	/// output folder with the action "Values", and StretchCalc loads RMDCalc.DLL (life tables from
	/// RMDCalc.NETRes) and Tax1040Calc.DLL (federal tax) the same way.
	/// </summary>
	public class CalcTests
	{
		/// <summary>
		/// A fixed illustration date keeps ages and ledger years independent of the day the tests
		/// run: with 15 client years and 8 spouse years, the beneficiary ledger starts in 2025 + 23
		/// = 2048.
		/// </summary>
		static readonly DateTime IllDate = new DateTime(2025, 3, 1);

		/// <summary>
		/// A case: client 70 (born March 1955, so RMDs start at 70), a spouse, two beneficiaries
		/// taking 60% and 40%, $500,000 in a traditional IRA growing at 5%.
		/// </summary>
		internal static void MakeCase(Packet person, Packet data_in, DateTime spouse_dob, decimal share_2)
		{
			person["ClientName"] = "Walter Case";
			person["ClientDOB"] = new DateTime(1955, 3, 15);
			// The test expects ClientAgeCalc of 70, so the calculation works out the age it uses
			// and does not take this 69 as given.
			person["ClientAge"] = 69;
			person["ClientSex"] = 0;

			data_in["DateIll"] = IllDate;
			data_in["HasSpouse"] = true;
			data_in["SpouseName"] = "Helen Case";
			data_in["SpouseDOB"] = spouse_dob;
			data_in["SpouseSex"] = 1;
			data_in["SpouseGrowth"] = 5m;

			Packet u0 = new Packet();
			u0["Name"] = "Anne Case";
			u0["DOB"] = new DateTime(1985, 6, 1);
			u0["Age"] = 39;
			u0["Sex"] = 1;
			u0["Growth"] = 5m;
			u0["Disburse"] = 60m;
			data_in["UltimateIn", 0] = u0;

			Packet u1 = new Packet();
			u1["Name"] = "Paul Case";
			u1["DOB"] = new DateTime(1988, 9, 1);
			u1["Age"] = 36;
			u1["Sex"] = 0;
			u1["Growth"] = 5m;
			// 60 plus share_2 must reach 100: 40 passes, and 30 gives 90 and raises the percentage
			// error.
			u1["Disburse"] = share_2;
			data_in["UltimateIn", 1] = u1;

			data_in["AccountType"] = 0;
			data_in["ProductType"] = 0;
			data_in["AccountValue"] = 500000m;
			data_in["AccountRate"] = 5m;
			data_in["AccountGuarantee"] = 0m;
			data_in["AccountBonus"] = 0m;
			for (int i = 0; i <= 115; i++)
			{
				data_in["MD", i] = 0m;
				data_in["MW", i] = 0m;
			}
			data_in["EstateValue"] = 0m;
			data_in["EstateRate"] = 0m;
			// These death ages fix the phase lengths: the client goes from 70 to 85, giving 15
			// years, and the spouse, 67 in 2025, is 82 when the client dies, leaving 8 years to
			// 90.
			data_in["ClientAgeDeath"] = 85;
			data_in["SpouseAgeDeath"] = 90;
		}

		internal static Packet Values(Packet person, Packet data_in)
		{
			// The current directory must be the output folder before BaseCalcLoad runs.
			Bin.Enter();
			Packet data_out = new Packet();
			BaseCalcLoad.Invoke("", "StretchCalc", person, data_in, data_out, "Values");
			return data_out;
		}

		static Rate Table(string entry)
		{
			Bin.Enter();
			Rate r = new Rate();
			// The name before "|" is the resource file and the part after it is the entry, read as
			// markup under the tag "Rate".
			r.MarkupIn(new ResLoad().LoadString("RMDCalc.NETRes|" + entry), "Rate");
			return r;
		}

		[Fact]
		public void ValuesGiveTheLedgersTotalsAndComparisonsWithTheFirstRmdFromTheTable()
		{
			Packet person = new Packet(), data_in = new Packet();
			MakeCase(person, data_in, new DateTime(1958, 5, 1), 40m);

			Packet o = Values(person, data_in);

			// Spouse 67 is not more than 10 years younger: the uniform lifetime table, 27.4 at 70.
			Assert.Equal(70, o.GetInt32("ClientAgeCalc"));
			Assert.Equal(27.4m, o.GetDecimal("ClientRMDFactor", 0));
			// 500000 / 27.4 = 18248.175..., which rounds to 18248.18.
			Assert.Equal(Math.Round(500000m / 27.4m, 2), o.GetDecimal("ClientRMDAmount", 0));

			Assert.Equal(15, o.GetInt32("ClientYrs"));
			Assert.True(o.GetBoolean("UseSpouse"));
			Assert.Equal(8, o.GetInt32("SpouseYrs"));
			Assert.Equal(2, o.SizeArray("UltimateOut"));
			Assert.Equal(0.6m, o.GetPacket("UltimateOut", 0).GetDecimal("Pct"));
			Assert.Equal("Client to Spouse to 2 Beneficiaries", o.GetString("TextStretchMap"));
			Assert.Equal("Comparison,Client,Spouse,Ultimate_0,Ultimate_1,All", o.GetString("GraphList"));

			decimal spouse_end = o.GetDecimal("SpouseEndBalance");
			// The spouse's ending balance is split among the beneficiaries with nothing lost, so
			// their starting balances add back up to it.
			decimal shares = o.GetPacket("UltimateOut", 0).GetDecimal("BegBalance") + o.GetPacket("UltimateOut", 1).GetDecimal("BegBalance");
			Assert.Equal(spouse_end, shares);
			Assert.Equal(o.GetDecimal("ClientTotalDist") + o.GetDecimal("SpouseTotalDist")
				+ o.GetPacket("UltimateOut", 0).GetDecimal("TotalDist") + o.GetPacket("UltimateOut", 1).GetDecimal("TotalDist"),
				o.GetDecimal("TotalInc"));

			// The full stretch (PIT-4) leaves the family more after tax than lump sums (PIT-2).
			Assert.True(o.GetDecimal("Pit4Total") > o.GetDecimal("Pit2Total"));
			Assert.True(o.GetDecimal("Pit1Total") > 0m);
		}

		[Fact]
		public void SharesNotTotalling100RaiseTheError()
		{
			Packet person = new Packet(), data_in = new Packet();
			MakeCase(person, data_in, new DateTime(1958, 5, 1), 30m);

			// 60% + 30% = 90%, so the calculation refuses the case.
			Exception e = Assert.ThrowsAny<Exception>(() => Values(person, data_in));
			Assert.Contains("The disbursal percentage for the ultimate beneficiaries must total 100%", e.Message);
		}

		[Fact]
		public void SpouseMoreThanTenYearsYoungerUsesTheJointTable()
		{
			Packet person = new Packet(), data_in = new Packet();
			MakeCase(person, data_in, new DateTime(1970, 2, 1), 40m);

			Packet o = Values(person, data_in);

			// The spouse, born in 1970, is 55 at the end of 2025, so the factor comes from the
			// column for age 55 at the client's age of 70.
			decimal joint = Table("JointLastSurvivor.xml")["JointLastSurvivor_055", 70];
			Assert.NotEqual(27.4m, joint);
			Assert.Equal(joint, o.GetDecimal("ClientRMDFactor", 0));
			Assert.Equal(Math.Round(500000m / joint, 2), o.GetDecimal("ClientRMDAmount", 0));
			// The next year both are a year older on the same table.
			Assert.Equal(Table("JointLastSurvivor.xml")["JointLastSurvivor_056", 71], o.GetDecimal("ClientRMDFactor", 1));
		}

		[Fact]
		public void BeneficiaryPhaseRunsOnTheSingleLifeTable()
		{
			Packet person = new Packet(), data_in = new Packet();
			MakeCase(person, data_in, new DateTime(1958, 5, 1), 40m);

			Packet o = Values(person, data_in);
			Packet u = o.GetPacket("UltimateOut", 1);
			Rate single = Table("SingleLifeExpectancy.xml");

			// Paul is 37 at the end of 2025; the account reaches him after 15 + 8 years, at 60.
			int start = u.GetInt32("AgeStart");
			Assert.Equal(60, start);
			Assert.Equal(single["SingleLifeExpectancy", 60], u.GetDecimal("RMDFactor", 0));
			// This is the single-life factor at age 60, which is where the beneficiary phase
			// starts.
			Assert.Equal(25.2m, u.GetDecimal("RMDFactor", 0));
			Assert.Equal(Math.Round(u.GetDecimal("BegBalance") / 25.2m, 2), u.GetDecimal("RMDAmount", 0));
			// The factor is not looked up again: one less each year.
			Assert.Equal(24.2m, u.GetDecimal("RMDFactor", 1));
			Assert.Equal(2048, u.GetInt32("LedgerYear", 0));
		}

		static Packet QuickTax(decimal agi)
		{
			Bin.Enter();
			Packet data_in = new Packet(), data_out = new Packet();
			// Filing status 1 is the single filer, as the bracket figures below assume.
			data_in["FilingStatus"] = 1;
			data_in["Exemptions"] = 1;
			data_in["DeductStandard"] = true;
			data_in["AdjustedGross"] = agi;
			BaseCalcLoad.Invoke("", "Tax1040Calc", new Packet(), data_in, data_out, "QuickTax");
			return data_out;
		}

		[Fact]
		public void TaxBracketBoundary()
		{
			// 2024, single: standard deduction 14,600; the 12% bracket ends at 47,150 taxable.
			Packet at = QuickTax(14600m + 47150m);
			// An AGI of 61,750 minus the 14,600 standard deduction leaves 47,150 taxable. Tax is
			// 10% of 11,600 (1,160) plus 12% of 35,550 (4,266), which is 5,426.
			Assert.Equal(47150m, at.GetDecimal("TaxableIncome"));
			Assert.Equal(5426m, at.GetDecimal("Tax"));
			Assert.Equal(12m, at.GetDecimal("TaxBracket"));

			Packet over = QuickTax(14600m + 47151m);
			// The one extra dollar is taxed at 22%, adding 0.22.
			Assert.Equal(5426.22m, over.GetDecimal("Tax"));
			Assert.Equal(22m, over.GetDecimal("TaxBracket"));

			// Income equal to the standard deduction leaves nothing taxable, so the tax is zero.
			Packet none = QuickTax(14600m);
			Assert.Equal(0m, none.GetDecimal("Tax"));
		}

		[Fact]
		public void TaxForAFilingStatusNotCoveredIsAnError()
		{
			Bin.Enter();
			Packet data_in = new Packet(), data_out = new Packet();
			// No other inputs are set, because the unsupported filing status is rejected with its
			// own error.
			data_in["FilingStatus"] = 2;
			data_in["AdjustedGross"] = 50000m;
			Exception e = Assert.ThrowsAny<Exception>(() => BaseCalcLoad.Invoke("", "Tax1040Calc", new Packet(), data_in, data_out, "QuickTax"));
			Assert.Contains("Filing status 2 is not supported", e.Message);
		}
	}
}
