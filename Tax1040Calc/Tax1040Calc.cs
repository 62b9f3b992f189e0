using System;
using Library;

namespace Tax1040Calc
{
    /// <summary>
    /// Calculation component - federal income tax (Form 1040)
    /// </summary>
    /// This calculation component computes the regular federal income tax on an adjusted gross
    /// income, for the 2024 tax year: the standard deduction and the tax rate schedule published
    /// by the IRS for 2024 (Rev. Proc. 2023-34; Form 1040 instructions, 2024 Tax Rate Schedules).
    /// StretchCalc calls it with "QuickTax" to price each distribution as the extra tax it adds
    /// to a fixed income.
    ///
    public class Tax1040Calc : BaseCalc
    {
        // The tax year whose figures are below.
        private const int TaxYear = 2024;

        // Filing status codes as Form 1040 numbers them (StretchCalc's MyFiling).
        private const int FilingSingle = 1;

        // Personal exemption amount per exemption: $0 for 2018 through 2025 (IRC 151(d)(5)).
        private static readonly decimal ExemptionAmount = 0M;

        // Single: standard deduction and the 2024 Tax Rate Schedule X. Each bracket taxes the
        // income over its floor at its rate, "over floor but not over the next floor".
        private static readonly decimal StandardSingle = 14600M;
        private static readonly decimal[] FloorSingle = new decimal[] { 0M, 11600M, 47150M, 100525M, 191950M, 243725M, 609350M };
        private static readonly decimal[] RateSingle = new decimal[] { 10M, 12M, 22M, 24M, 32M, 35M, 37M };

        /// <summary>
        /// Construction function
        /// </summary>
        public Tax1040Calc()
        {
            AssemblyInfo Assm = new AssemblyInfo();
            VNum = Assm.Version.ToString();
            Comment = Assm.Description;
            RPath = Assm.RPath;
            //
            // When modifying this component, always increase the version
            // number below.
            //
            VNum = "1";
        }

        /// <summary>
        /// Process and calculate one case
        /// </summary>
        /// <param name="DataPerson">Person that the calculation is for (not read)</param>
        /// <param name="DataIn">Input data</param>
        /// <param name="DataOut">Output data for this calculation</param>
        /// <param name="Action">Control information from the calling system</param>
        public override void DoCalc(
            Packet DataPerson, Packet DataIn, Packet DataOut, string Action)
        {
            DataOut.Reset();
            DataOut["Version"] = VNum;

            string DebugPath = string.Empty;
            if (DataIn.GetInt32("Debug") == 1)
            {
                DebugPath = RPath + "Debug.txt";
            }
            Debug MyDebug = new Debug(DebugPath);

            try
            {
                switch (Action.Trim().ToUpper())
                {
                    //
                    // "DataIn" items:
                    //
                    //  Item                Type        Required?   Description
                    //  FilingStatus        int         required    1=single
                    //  AdjustedGross       decimal     required    Adjusted gross income
                    //  Exemptions          int         optional    Number of exemptions (default: 0)
                    //  DeductStandard      bool        optional    Take the standard deduction (default: false)
                    //  DeductItemized      decimal     optional    Itemized deductions, used when
                    //                                              DeductStandard is false
                    //
                    //  "DataOut" items:  Tax (decimal, to the cent), TaxBracket (marginal rate in
                    //  percent, 0 with no taxable income), TaxableIncome, Deduction, Exemption,
                    //  TaxYear.
                    //
                    case "QUICKTAX":
                        int FilingStatus = DataIn.GetInt32("FilingStatus");

                        decimal Standard;
                        decimal[] Floor;
                        decimal[] Rate;
                        switch (FilingStatus)
                        {
                            case FilingSingle:
                                Standard = StandardSingle;
                                Floor = FloorSingle;
                                Rate = RateSingle;
                                break;
                            default:
                                throw new Exception("Filing status " + FilingStatus.ToString() + " is not supported");
                        }

                        decimal AdjustedGross = DataIn.GetDecimal("AdjustedGross");

                        int Exemptions = Math.Max(0, DataIn.GetInt32("Exemptions"));
                        decimal Exemption = Exemptions * ExemptionAmount;

                        decimal Deduction = Standard;
                        if (!DataIn.GetBoolean("DeductStandard"))
                        {
                            Deduction = Math.Max(0M, DataIn.GetDecimal("DeductItemized"));
                        }

                        decimal Taxable = Math.Max(0M, AdjustedGross - Deduction - Exemption);

                        decimal Tax = 0M;
                        decimal Bracket = 0M;
                        for (int i = 0; i < Floor.Length; i++)
                        {
                            if (Taxable > Floor[i])
                            {
                                decimal Top = Taxable;
                                if (i + 1 < Floor.Length)
                                {
                                    Top = Math.Min(Taxable, Floor[i + 1]);
                                }
                                Tax += (Top - Floor[i]) * Rate[i] / 100M;
                                Bracket = Rate[i];
                            }
                        }

                        DataOut["TaxYear"] = TaxYear;
                        DataOut["Deduction"] = Deduction;
                        DataOut["Exemption"] = Exemption;
                        DataOut["TaxableIncome"] = Taxable;
                        DataOut["Tax"] = Math.Round(Tax, 2);
                        DataOut["TaxBracket"] = Bracket;
                        break;

                    default:
                        throw new Exception("Unknown action \"" + Action + "\"");
                }
            }
            catch (Exception ErrObj)
            {
                MyDebug.Exception(ErrObj.Message);
            }
            MyDebug.EndOfData();
        }
    }
}
