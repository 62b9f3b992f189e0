/*
 * Implements a module that, on the "Setup" action, reads numbers, dates and flags already in the
 * shared Packet and writes them back under new keys as display strings: dollar and percent text,
 * integer text and year text. The UltimateIn and UltimateOut arrays are read in parallel by index
 * to fill a numbered block of keys for each entry, plus a count, the largest Yrs value and a
 * summed TotalDist. The constructor fills the inherited version, comment and path fields from
 * AssemblyInfo.
 */
using System;
using Library;

namespace StretchConcept
{
	public class StretchConcept : External
	{
		public StretchConcept()
		{
			AssemblyInfo a = new AssemblyInfo();
			VNum = a.Version.ToString();
			Comment = a.Description;
			RPath = a.RPath;
			VNum = "2015.1.0";
		}

		/// <summary>
		/// Runs at most once through the loop: the "Setup" case ends in a return on every path, and
		/// any other Action falls out of the switch into the throw, whose message includes the
		/// action name.
		/// </summary>
		public override void DoModule(Packet DataBank, string Action)
		{
			for (; ; )
			{
				switch (Action)
				{
					case "Setup":
						{
							DataBank["chkBeneIncome1"] = (object)true;
							DataBank["chkBeneIncome2"] = (object)true;
							DataBank["chkBeneIncome3"] = (object)true;
							DataBank["ChkSummary1"] = (object)false;
							DataBank["ChkSummary2"] = (object)false;
							DataBank["ChkSummary3"] = (object)false;
							DataBank["ChkSummary4"] = (object)false;
							DataBank["ChkSummary5"] = (object)false;
							DataBank["ChkSummary6"] = (object)false;
							DataBank["ChkSummary7"] = (object)false;
							DataBank["ChkSummary8"] = (object)false;
							DataBank["ChkSummary9"] = (object)false;
							DataBank["ChkSummary10"] = (object)false;
							DataBank["ChkSummary11"] = (object)false;
							// Integer inputs are stored as their ToString text, so every value
							// this case writes is a string rather than a number.
							DataBank["CAgeCalc"] = (object)DataBank.GetInt32("ClientAgeCalc").ToString();
							DataBank["CAgeWith"] = (object)DataBank.GetInt32("ClientAgeWith").ToString();
							DataBank["CYrs"] = (object)DataBank.GetInt32("ClientYrs").ToString();
							DataBank["Pit1Spouse"] = (object)TextForm.SetDollar(DataBank.GetDecimal("SpouseBegBalance"), 0);
							// Pit1Kids is always the zero amount; the other three Pit rows copy
							// their Kids value from the packet.
							DataBank["Pit1Kids"] = (object)TextForm.SetDollar(0M, 0);
							DataBank["Pit1Federal"] = (object)TextForm.SetDollar(DataBank.GetDecimal("SpouseLumpTax"), 0);
							DataBank["Pit1Total"] = (object)TextForm.SetDollar(DataBank.GetDecimal("SpouseLumpNet"), 0);
							DataBank["Pit2Spouse"] = (object)TextForm.SetDollar(DataBank.GetDecimal("SpouseTotalDist"), 0);
							DataBank["Pit2Kids"] = (object)TextForm.SetDollar(DataBank.GetDecimal("Pit2Kids"), 0);
							DataBank["Pit2Federal"] = (object)TextForm.SetDollar(DataBank.GetDecimal("Pit2Federal"), 0);
							DataBank["Pit2Total"] = (object)TextForm.SetDollar(DataBank.GetDecimal("Pit2Total"), 0);
							DataBank["Pit3Spouse"] = (object)TextForm.SetDollar(DataBank.GetDecimal("SpouseTotalDist"), 0);
							DataBank["Pit3Kids"] = (object)TextForm.SetDollar(DataBank.GetDecimal("Pit3Kids"), 0);
							DataBank["Pit3Federal"] = (object)TextForm.SetDollar(DataBank.GetDecimal("Pit3Federal"), 0);
							DataBank["Pit3Total"] = (object)TextForm.SetDollar(DataBank.GetDecimal("Pit3Total"), 0);
							DataBank["Pit4Spouse"] = (object)TextForm.SetDollar(DataBank.GetDecimal("SpouseTotalDist"), 0);
							DataBank["Pit4Kids"] = (object)TextForm.SetDollar(DataBank.GetDecimal("Pit4Kids"), 0);
							DataBank["Pit4Federal"] = (object)TextForm.SetDollar(DataBank.GetDecimal("Pit4Federal"), 0);
							DataBank["Pit4Total"] = (object)TextForm.SetDollar(DataBank.GetDecimal("Pit4Total"), 0);
							DataBank["CBegBalance"] = (object)TextForm.SetDollar(DataBank.GetDecimal("ClientBegBalance"), 0);
							DataBank["SBegBalance"] = (object)TextForm.SetDollar(DataBank.GetDecimal("SpouseBegBalance"), 0);
							DataBank["CEndBalance"] = (object)TextForm.SetDollar(DataBank.GetDecimal("ClientEndBalance"), 0);
							// The boolean UseSpouse is replaced by the string "true" or "false",
							// so later reads of this key get text.
							if (DataBank.GetBoolean("UseSpouse"))
							{
								DataBank["UseSpouse"] = (object)"true";
								DataBank["SEndBalance"] = (object)TextForm.SetDollar(DataBank.GetDecimal("SpouseEndBalance"), 0);
							}
							else
							{
								DataBank["UseSpouse"] = (object)"false";
								// With no spouse, SEndBalance repeats the client's end balance
								// rather than reading SpouseEndBalance.
								DataBank["SEndBalance"] = (object)TextForm.SetDollar(DataBank.GetDecimal("ClientEndBalance"), 0);
							}
							DataBank["CTInc"] = (object)TextForm.SetDollar(DataBank.GetDecimal("ClientTotalDist"), 0);
							DataBank["STInc"] = (object)TextForm.SetDollar(DataBank.GetDecimal("SpouseTotalDist"), 0);
							DataBank["xxx"] = (object)TextForm.SetPercent(DataBank.GetDecimal("AccountRate"), 2);
							DataBank["yyy"] = (object)TextForm.SetPercent(DataBank.GetDecimal("SpouseGrowth"), 2);
							DateTime dt = DataBank.GetDateTime("DateIll");
							int y1 = dt.Year;
							// Example: a DateIll in 2015 gives YYYY "2015" and YYY1 "2014".
							int y0 = dt.Year - 1;
							DataBank["YYYY"] = (object)y1.ToString();
							DataBank["YYY1"] = (object)y0.ToString();
							// Without an UltimateIn array the case returns here, so NumUltimates,
							// LY, TUInc and AllInc are not written.
							if (!DataBank.TestArray("UltimateIn"))
								return;
							int sa = DataBank.SizeArray("UltimateIn");
							DataBank["NumUltimates"] = (object)sa.ToString();
							decimal total_ult_inc = 0M;
							int iLY = 0;
							for (int ia = 0; ia < sa; ia++)
							{
								Packet din = DataBank.GetPacket("UltimateIn", ia);
								// Assumes UltimateOut has an entry at every index that UltimateIn
								// has, since the loop is bounded by UltimateIn's size alone.
								Packet dout = DataBank.GetPacket("UltimateOut", ia);
								// Keys are numbered from 1, so index 0 writes B1First, B1Age and
								// so on, and index 2 writes B3First.
								string V = "B" + (ia + 1).ToString();
								DataBank[V + "First"] = (object)din.GetString("NameFirst");
								int iage = din.GetInt32("Age");
								DataBank[V + "Age"] = (object)iage.ToString();
								DataBank[V + "SP"] = (object)TextForm.SetPercent(din.GetDecimal("Disburse"), 2);
								DataBank[V + "ptp"] = (object)TextForm.SetPercent(din.GetDecimal("Growth"), 2);
								DataBank[V + "AgeCalc"] = (object)dout.GetInt32("AgeCalc").ToString();
								DataBank[V + "SA"] = (object)dout.GetInt32("AgeStart").ToString();
								DataBank[V + "Acct"] = (object)TextForm.SetDollar(dout.GetDecimal("BegBalance"), 0);
								DataBank[V + "TInc"] = (object)TextForm.SetDollar(dout.GetDecimal("TotalDist"), 0);
								// The total is summed from the unformatted decimals, and only the
								// final sum is formatted, at TUInc.
								total_ult_inc += dout.GetDecimal("TotalDist");
								DataBank[V + "Yrs"] = (object)dout.GetInt32("Yrs").ToString();
								// iLY keeps the largest Yrs seen; for Yrs of 10, 25 and 18 LY
								// becomes "25". It starts at 0, so if no Yrs exceeds 0, LY stays
								// "0".
								if (dout.GetInt32("Yrs") > iLY)
									iLY = dout.GetInt32("Yrs");
								DataBank[V + "LumpTax"] = (object)TextForm.SetDollar(dout.GetDecimal("LumpTax"), 0);
								DataBank[V + "LumpNet"] = (object)TextForm.SetDollar(dout.GetDecimal("LumpNet"), 0);
								DataBank[V + "LumpGrowth"] = (object)TextForm.SetDollar(dout.GetDecimal("LumpGrowth"), 0);
								DataBank[V + "RMDTax"] = (object)TextForm.SetDollar(dout.GetDecimal("RMDTax"), 0);
								DataBank[V + "RMDNet"] = (object)TextForm.SetDollar(dout.GetDecimal("RMDNet"), 0);
								DataBank[V + "RMDGrowth"] = (object)TextForm.SetDollar(dout.GetDecimal("RMDGrowth"), 0);
								DataBank[V + "TBL"] = (object)TextForm.SetPercent(dout.GetDecimal("TBL"), 2);
								DataBank[V + "TBR"] = (object)TextForm.SetPercent(dout.GetDecimal("TBR"), 2);
								DataBank[V + "atl"] = (object)TextForm.SetPercent(dout.GetDecimal("ATL"), 2);
								DataBank[V + "atr"] = (object)TextForm.SetPercent(dout.GetDecimal("ATR"), 2);
							}
							DataBank["LY"] = (object)iLY.ToString();
							DataBank["TUInc"] = (object)TextForm.SetDollar(total_ult_inc, 0);
							DataBank["AllInc"] = (object)TextForm.SetDollar(DataBank.GetDecimal("TotalInc"), 0);
							return;
						}
				}
				throw new Exception("Unknown action \"" + Action + "\"");
			}
		}
	}
}
