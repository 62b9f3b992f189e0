/*
 * Works out required minimum distribution figures for one person per call. DoCalc matches the
 * Action text, checks dates and ages from DataPerson and DataIn, looks up a factor by age and
 * writes the results into DataOut. Each call builds a fresh Debug and Rate, so the Load_Rate_*
 * helpers run inside whichever branch needs a table and no table carries over between calls. The
 * uniform table is filled in from code, and the single and joint tables are read as markup from a
 * resource file under RPath. Exceptions are caught, their message goes to the Debug object, and
 * EndOfData is called last.
 */
using System;
using System.IO;
using Library;

namespace RMDCalc
{
    /// <summary>
    /// Calculation component - required minimum distribution (RMD)
    /// </summary>
    /// This calculation component has two functions:
    ///  1) calculate the RMD for a given person, and 
    ///  2) generate a RMD table for a given person.
    ///  
    /// This calculation component has the following service requirements:
    ///  1) calculates one person at a time, and
    ///  2) calculates future states of the person qualified at claim time.
    ///
    public class RMDCalc : BaseCalc
    {
        /// <summary>
        /// Replaced at the start of every DoCalc call. At the end of the call it receives any
        /// exception message and then the EndOfData call.
        /// </summary>
        private Debug MyDebug;
        /// <summary>
        /// Holds the factor columns, read and written as MyRate[column name, age]. DoCalc replaces
        /// it before any Load_Rate_* call, so the loaders must only run after that point inside
        /// DoCalc.
        /// </summary>
        private Rate MyRate;

        /// <summary>
        /// Column names shared by the loaders and the lookups. They are assigned in DoCalc, not
        /// here, so they are only valid once DoCalc has run that far.
        /// </summary>
        private string key_ult;
        private string key_single;
        /// <summary>
        /// For joint lookups this name is extended with "_" and the younger age padded to three
        /// digits, giving one column per younger age. Within that column, the row is the older age.
        /// </summary>
        private string key_joint;

        /// <summary>
        /// Construction function
        /// </summary>
        public RMDCalc()
        {
            // The version, description and resource path come from assembly metadata. RPath is
            // later used directly as a prefix, with no separator added, for both Debug.txt and
            // RMDCalc.NETRes.
            AssemblyInfo Assm = new AssemblyInfo();
            VNum = Assm.Version.ToString();
            Comment = Assm.Description;
            RPath = Assm.RPath;
            //
            // When modifying this component, always increase the version
            // number below.
            // 
            VNum = "3";
        }

        /// <summary>
        /// Process and calculate one case
        /// </summary>
        /// <param name="DataPerson">Person that the calculation is for</param>
        /// <param name="DataIn">Input data</param>
        /// <param name="DataOut">Output data for this calculation</param>
        /// <param name="Action">Control information from the calling system</param>
        public override void DoCalc(
            Packet DataPerson, Packet DataIn, Packet DataOut, string Action)
        {
            // Version is written straight after the reset. Because the catch below only logs,
            // DataOut keeps whatever was written before a failure, including this version.
            DataOut.Reset();
            DataOut["Version"] = VNum;

            // Stays empty unless Debug is 1 and the action is VALUES. In every other case the
            // Debug object is built with an empty path.
            string DebugPath = string.Empty;

            //
            //// Start:  Debug
            //
            if (DataIn.GetInt32("Debug") == 1)
            {
                switch (Action.Trim().ToUpper())
                {
                    case "VALUES":
                        DebugPath = RPath + "Debug.txt";
                        break;
                }
            }

            // Both objects are created fresh on every call. The tables loaded for an earlier
            // person therefore never reach this one.
            MyDebug = new Debug(DebugPath);
            MyRate = new Rate();

            // These must be set before any Load_Rate_* call below, because the loaders and lookups
            // index MyRate by these names.
            key_ult = "UniformLifetimeTable";
            key_single = "SingleLifeExpectancy";
            key_joint = "JointLastSurvivor";

            //
            //// End:  Debug
            //

            try
            {
                // The match ignores case and surrounding spaces. For example, " values " selects
                // VALUES. The default branch still reports the Action exactly as it was passed in.
                switch (Action.Trim().ToUpper())
                {
                    //
                    // "ItemIn" table items:
                    //
                    //  Item                Type        Required?   Description
                    //  CalcMode            int         required    Calculation mode:
                    //                                                  0=not yet 70.5
                    //                                                  1=distribution after 70.5
                    //                                                  2=distribution after death of #1
                    //  CalcYear            int         required    Calculation year
                    //  UseSpouse           bool        optional    Base calculation on spouse? (default:  false)
                    //  SpouseDOB           DateTime    optional    Date of birth of spouse, if any
                    //
                    //
                    //  Required fields in DataPerson:
                    //
                    //   Item                Type        Required?   Description
                    //   ClientDOB           DateTime    required    Date of birth used in calculation
                    //
                    case "VALUES":
                        //
                        // Check information on client
                        //
                        if (!DataPerson.TestValue("ClientDOB"))
                        {
                            // Only VALUES needs the birth date. Every other action reads ClientAge
                            // instead.
                            throw new Exception("The client date of birth is required.");
                        }
                        DateTime ClientDOB = DataPerson.GetDateTime("ClientDOB");
                        //
                        // Check calculation settings
                        //
                        int CalcMode = DataIn.GetInt32("CalcMode");
                        // CalcMode itself is not checked here. An unknown mode reaches the default
                        // branch of the inner switch and throws there.
                        int CalcYear = DataIn.GetInt32("CalcYear");
                        if (CalcYear < 2001)
                        {
                            throw new Exception("The calculation year must be 2001 or later");
                        }
                        // This ordering check also means the year difference computed next cannot
                        // be negative.
                        if (CalcYear < ClientDOB.Year)                        
                        {
                            throw new Exception("The calculation year must be on or after the client's birth");
                        }

                        // Age is the difference in calendar years, ignoring the birthday, and is
                        // clamped to 0..115 to stay within the table rows. For example, CalcYear
                        // 2024 and a birth on 1950-11-30 give 74.
                        int ClientAgeRMD = Math.Max(0, Math.Min(115, CalcYear - ClientDOB.Year));

                        DataOut["ClientAgeRMD"] = ClientAgeRMD;
                        //
                        // Calculate RMD
                        //
                        string RMDTable = string.Empty;
                        decimal RMDFactor = 0M;

                        // Every valid mode sets both RMDTable and RMDFactor before the break. The
                        // default branch throws, so the RMD step below never runs for a bad mode.
                        switch (CalcMode)
                        {
                            //
                            // Not yet 70.5
                            //
                            case 0:
                                //
                                // Date calculations
                                //                                
                                DateTime Date70 = ClientDOB.AddYears(70);
                                // Adding the years before the months puts the date at exactly 70
                                // years 6 months. For example, a birth date of 1950-08-20 gives
                                // 2020-08-20 and then 2021-02-20.
                                Date70 = Date70.AddMonths(6);

                                // This is April 1 of the year after Date70. For the example above
                                // that is 2022-04-01, and a birth date of 1950-03-15 (Date70 of
                                // 2020-09-15) gives 2021-04-01.
                                DateTime DateRBD = new DateTime(Date70.Year + 1, 4, 1);

                                DataOut["Date70"] = Date70;
                                DataOut["DateRBD"] = DateRBD;
                                //
                                // Calculate age factor
                                //
                                bool UseSpouse = DataIn.GetBoolean("UseSpouse");
                                if (UseSpouse)
                                {
                                    if (!DataIn.TestValue("SpouseDOB"))
                                    {
                                        throw new Exception("The spouse date of birth is required.");
                                    }
                                    DateTime SpouseDOB = DataIn.GetDateTime("SpouseDOB");
                                    // The spouse must be born on or after the client's tenth
                                    // birthday. As a result, the spouse's birth year is at least
                                    // ten greater, and SpouseAgeRMD is the smaller age.
                                    if (SpouseDOB < ClientDOB.AddYears(10))
                                    {
                                        throw new Exception("The spouse must be at least ten years younger than the client");
                                    }
                                    // This uses the same calendar-year difference and 0..115 clamp
                                    // as the client age. Nothing here rejects a spouse born after
                                    // CalcYear, so such a spouse is given age 0.
                                    int SpouseAgeRMD = Math.Max(0, Math.Min(115, CalcYear - SpouseDOB.Year));

                                    DataOut["SpouseAgeRMD"] = SpouseAgeRMD;

                                    RMDTable = "IRS Joint Life Expectancy Table for age " + ClientAgeRMD.ToString() + " / " + SpouseAgeRMD.ToString();

                                    //
                                    // Load Joint Table, and get the factor.
                                    //                     
                                    Load_Rate_Joint();
                                    // The smaller spouse age chooses the column and the client age
                                    // chooses the row. For example, a spouse aged 60 and a client
                                    // aged 75 read column "JointLastSurvivor_060" at row 75.
                                    RMDFactor = MyRate[key_joint + "_" + SpouseAgeRMD.ToString().PadLeft(3, '0'), ClientAgeRMD];
                                }
                                else
                                {
                                    RMDTable = "IRS Uniform Lifetime Table for age " + ClientAgeRMD.ToString();
                                    //
                                    // Load ULT, and get the factor.
                                    //
                                    Load_Rate_ULT();
                                    // Load_Rate_ULT only assigns ages 70 to 115. For a younger
                                    // ClientAgeRMD, the factor is whatever value MakeColumn left
                                    // in that row.
                                    RMDFactor = MyRate[key_ult, ClientAgeRMD];
                                }
                                break;

                            //
                            // After 70.5
                            //
                            case 1:
                                //
                                // Set date at year-end, after year of original planholder's death.
                                //
                                DateTime OriginalDOB = DataIn.GetDateTime("OriginalDOB");
                                // The original planholder's dates come from DataIn, not
                                // DataPerson. They are checked against each other and against the
                                // client before use.
                                DateTime OriginalDOD = DataIn.GetDateTime("OriginalDOD");

                                if (OriginalDOD < OriginalDOB)
                                {
                                    throw new Exception("The original planholder's date of death must be on or after the original planholder's date of birth");
                                }
                                if (OriginalDOD < ClientDOB)
                                {
                                    throw new Exception("The original planholder's date of death must be on or after the client's date of birth");
                                }
                                // For example, a death in 2019 requires a CalcYear of 2020 or
                                // later.
                                if (CalcYear < OriginalDOD.Year + 1)
                                {
                                    throw new Exception("The calculation year must be at least one year after the orginal planholder's death");
                                }

                                // This is December 31 of the year after the death. For example, a
                                // death on 2019-05-01 gives 2020-12-31.
                                DateTime DateAfterRBD = new DateTime(OriginalDOD.Year + 1, 12, 31);
                                DataOut["DateRBD"] = DateAfterRBD;
                                //
                                // Has original planholder died before required 
                                // distribution begins?
                                //
                                DateTime Date70Original = OriginalDOB.AddYears(70);
                                Date70Original = Date70Original.AddMonths(6);

                                // This is December 31 of the year the original planholder reached
                                // 70 years 6 months. For example, a birth on 1960-01-10 reaches
                                // that age on 2030-07-10, which gives 2030-12-31.
                                DateTime StartDate = new DateTime(Date70Original.Year, 12, 31);                                

                                // If that year-end falls after DateAfterRBD, the planholder died
                                // before distributions had to begin. In that case RuleRBD carries
                                // the later date and SpecialRule is true. Otherwise only
                                // SpecialRule=false is written.
                                if (StartDate > DateAfterRBD)
                                {
                                    DataOut["RuleRBD"] = StartDate;
                                    DataOut["SpecialRule"] = true;
                                }
                                else
                                {
                                    DataOut["SpecialRule"] = false;
                                }

                                // This is the client's age in the year DateAfterRBD falls in,
                                // clamped to 0..115. It is reported only; the factor below uses
                                // ClientAgeRMD.
                                int DRage = Math.Max(0, Math.Min(115, DateAfterRBD.Year - ClientDOB.Year));
                                DataOut["ClientAgeRBD"] = DRage;

                                RMDTable = "IRS Single Life Expectancy Table for age " + ClientAgeRMD.ToString();

                                //
                                // Load Single Life Table, and get the factor.
                                //
                                Load_Rate_Single();
                                // The single-life factor is read at the client's age in the
                                // calculation year.
                                RMDFactor = MyRate[key_single, ClientAgeRMD];
                                break;

                            //
                            // After death of primary, non-spouse
                            //
                            case 2:

                                //
                                // Set date at year-end, after year of original planholder's death.
                                //
                                OriginalDOD = DataIn.GetDateTime("OriginalDOD");

                                // OriginalDOD, DateAfterRBD and DRage were declared in case 1.
                                // They share the switch block's scope, so this case assigns them
                                // again rather than redeclaring them.
                                if (OriginalDOD < ClientDOB)
                                {
                                    throw new Exception("The original planholder's date of death must be on or after the client's date of birth");
                                }
                                if (CalcYear < OriginalDOD.Year + 1)
                                {
                                    throw new Exception("The calculation year must be at least one year after the orginal planholder's death");
                                }

                                DateAfterRBD = new DateTime(OriginalDOD.Year + 1, 12, 31);

                                DataOut["DateRBD"] = DateAfterRBD;

                                // This age is fixed at the year after the death. The factor below
                                // starts from it and counts down, rather than being read afresh
                                // each year.
                                DRage = Math.Max(0, Math.Min(115, DateAfterRBD.Year - ClientDOB.Year));
                                DataOut["ClientAgeRBD"] = DRage;

                                //
                                // Load Single Life Table, and get the factor.
                                //
                                int Years = ClientAgeRMD - DRage;
                                // This is the number of years since that starting year. For
                                // example, a client born in 1980, a death in 2019 and a CalcYear
                                // of 2024 give DRage 40, ClientAgeRMD 44 and Years 4.
                                DataOut["Years"] = Years;

                                RMDTable = "IRS Single Life Expectancy Table for age " + DRage.ToString() + " minus " + Years.ToString();

                                Load_Rate_Single();
                                // The factor is the table value at DRage reduced by one per
                                // elapsed year, and never below 1. For example, a table value of
                                // 10.0 with Years 4 gives 6.0, and with Years 12 it would be -2.0
                                // and is raised to 1.
                                RMDFactor = Math.Max(1, MyRate[key_single, DRage] - Years);

                                break;

                            //
                            // Other
                            //
                            default:
                                throw new Exception("Invalid calculation mode");
                        }
                        DataOut["RMDTable"] = RMDTable;
                        DataOut["RMDFactor"] = RMDFactor;
                        //
                        // Calculate distribution amount
                        //
                        decimal AccountValue = DataIn.GetDecimal("AccountValue");
                        decimal RMD = 0M;
                        // A zero factor leaves RMD at 0 instead of dividing. Math.Round on a
                        // decimal with two places rounds midpoints to even. For example, 100000 /
                        // 25.6 gives 3906.25.
                        if (RMDFactor > 0M)
                        {
                            RMD = Math.Round((AccountValue / RMDFactor), 2);
                        }
                        DataOut["RMD"] = RMD;
                        break;

                    // ClientAge is read as a whole number here, not derived from a birth date as
                    // in VALUES.
                    case "ULTFACTOR":
                        //
                        // Get information from Person table
                        //
                        int ClientAge = DataPerson.GetInt32("ClientAge");
                        ClientAge = Math.Max(0, Math.Min(115, ClientAge));
                        //
                        // Calculate factor, and send it back
                        //
                        Load_Rate_ULT();
                        // The same clamp as everywhere else keeps the age within the 0..115 rows,
                        // so the lookup never leaves the column.
                        decimal Factor = MyRate[key_ult, ClientAge];

                        DataOut["RMDFactor"] = Factor;
                        break;


                    //
                    // Same as above, but return table
                    //
                    case "ULTFACTORARRAY":
                        //
                        // Get information from Person table
                        //
                        ClientAge = DataPerson.GetInt32("ClientAge");
                        ClientAge = Math.Max(0, Math.Min(115, ClientAge));

                        // Recalc chooses between reading each year's own table value and counting
                        // down from the starting value.
                        bool Recalc1 = DataIn.GetBoolean("Recalc");
                        //
                        // Calculate factor, and send it back
                        //
                        Load_Rate_ULT();

                        //
                        // Calculate table
                        //
                        if (Recalc1)
                        {
                            // Writes one output entry per age from ClientAge to 115, each holding
                            // that age's own table value.
                            for (int iAge = ClientAge; iAge <= 115; iAge++)
                            {
                                decimal Value = MyRate[key_ult, iAge];
                                DataOut["RMDFactor", iAge] = Value; 
                            }
                        }
                        else
                        {
                            // The starting factor drops by 1 for each later year and stops at 0.
                            // For example, 27.4 at age 70 becomes 26.4 at 71 and 0.4 at 97, and is
                            // 0 from age 98 onward.
                            decimal Value = MyRate[key_ult, ClientAge];

                            for (int iAge = ClientAge; iAge <= 115; iAge++)
                            {
                                DataOut["RMDFactor", iAge] = Value;
                                //
                                // Normally, multiple years at the same factor at older ages.
                                // At age 115, officially, a year at age 115, followed by extinction.
                                // Here, limit at ZERO to avoid negative divisor.
                                //
                                Value = Math.Max(0, Value - 1M);
                            }
                        }
                        break;

                    //
                    // For calculating RMD at age seventy, at which time no interpolation
                    // should be done and the factor used is the age 70 factor.
                    // 
                    case "ULTAMOUNT":
                        //
                        // Get information from Person table
                        //
                        ClientAge = DataPerson.GetInt32("ClientAge");
                        ClientAge = Math.Max(0, Math.Min(115, ClientAge));
                        // This is the balance that is divided by the uniform factor below.
                        decimal LumpSum = DataIn.GetDecimal("LumpSum");
                        //
                        // Calculate factor, and send it back
                        //

                        decimal RMD2 = 0M;
                        decimal Factor2 = 0M;

                        // Only ages 70 and above are looked up, which are the rows Load_Rate_ULT
                        // fills. Younger ages return a factor and an RMD of 0.
                        if (ClientAge > 69)
                        {
                            Load_Rate_ULT();
                            Factor2 = MyRate[key_ult, ClientAge];
                            //
                            // Calculate RMD
                            //
                            if (Factor2 > 0M)
                            {
                                // This uses the same rule as VALUES: two decimal places, midpoints
                                // to even, and no division when the factor is 0.
                                RMD2 = Math.Round((LumpSum / Factor2), 2);
                            }
                        }

                        DataOut["RMDFactor"] = Factor2;
                        DataOut["RMD"] = RMD2;

                        break;

                    case "SINGLELIFE":
                        //
                        // Get information from Person table
                        //
                        ClientAge = DataPerson.GetInt32("ClientAge");
                        ClientAge = Math.Max(0, Math.Min(115, ClientAge));
                        //
                        // Calculate factor, and send it back
                        //
                        Load_Rate_Single();
                        // The value is returned as LifeExpectancy instead of RMDFactor.
                        decimal Value2 = MyRate[key_single, ClientAge];

                        DataOut["LifeExpectancy"] = Value2;
                        break;


                    case "SINGLELIFEARRAY":
                        //
                        // Get information from Person table
                        //
                        ClientAge = DataPerson.GetInt32("ClientAge");
                        ClientAge = Math.Max(0, Math.Min(115, ClientAge));

                        bool Recalc2 = DataIn.GetBoolean("Recalc");
                        //
                        // Calculate factor, and send it back
                        //
                        Load_Rate_Single();
                        // This is the same Recalc choice as ULTFACTORARRAY, but applied to the
                        // single-life column.
                        if (Recalc2)
                        {
                            for (int iAge = ClientAge; iAge <= 115; iAge++)
                            {
                                Value2 = MyRate[key_single, iAge];
                                DataOut["LifeExpectancy", iAge] = Value2; 
                            }
                        }
                        else
                        {
                            // The countdown starts at the client's current value, loses 1 per
                            // year, and is held at 0 once it would go negative.
                            Value2 = MyRate[key_single, ClientAge];
                            for (int iAge = ClientAge; iAge <= 115; iAge++)
                            {
                                DataOut["LifeExpectancy", iAge] = Value2;
                                //
                                // Normally, multiple years at the same factor at older ages.
                                // At age 115, officially, a year at age 115, followed by extinction.
                                // Here, limit at ZERO to avoid negative divisor.
                                //
                                Value2 = Math.Max(0, Value2 - 1M);
                            }
                        }
                        break;

                    case "JOINTLIFE":
                        //
                        // Get information from Person table
                        //
                        ClientAge = DataPerson.GetInt32("ClientAge");
                        ClientAge = Math.Max(0, Math.Min(115, ClientAge));
                        int SpouseAge = DataIn.GetInt32("SpouseAge");
                        SpouseAge = Math.Max(0, Math.Min(115, SpouseAge));

                        // The column and row are ordered by age, not by role, so swapping client
                        // and spouse ages gives the same lookup. AgeMin and AgeMax are also
                        // reported back.
                        int AgeMin = Math.Min(ClientAge, SpouseAge);
                        int AgeMax = Math.Max(ClientAge, SpouseAge);

                        DataOut["AgeMin"] = AgeMin;
                        DataOut["AgeMax"] = AgeMax;
                        //
                        // Calculate factor, and send it back
                        //
                        Load_Rate_Joint();
                        // For example, ages 68 and 71 read column "JointLastSurvivor_068" at row
                        // 71.
                        decimal Value3 = MyRate[key_joint + "_" + AgeMin.ToString().PadLeft(3, '0'), AgeMax];

                        DataOut["LifeExpectancy"] = Value3;

                        break;

                    case "JOINTLIFEARRAY":
                        //
                        // Get information from Person table
                        //
                        ClientAge = DataPerson.GetInt32("ClientAge");
                        ClientAge = Math.Max(0, Math.Min(115, ClientAge));
                        SpouseAge = DataIn.GetInt32("SpouseAge");
                        SpouseAge = Math.Max(0, Math.Min(115, SpouseAge));

                        bool Recalc3 = DataIn.GetBoolean("Recalc");

                        AgeMin = Math.Min(ClientAge, SpouseAge);
                        AgeMax = Math.Max(ClientAge, SpouseAge);

                        DataOut["AgeMin"] = AgeMin;
                        DataOut["AgeMax"] = AgeMax;
                        
                        Load_Rate_Joint();
                        //
                        // Calculate factor, and send it back
                        //
                        if (Recalc3)
                        {
                            // Both ages grow by one each year while the output index runs from
                            // ClientAge to 115. For example, a client aged 65 with a spouse aged
                            // 72 starts at column 065, row 72. By output age 109 the older age
                            // reaches 116, and 0 is written from then on.
                            for (int iAge = ClientAge; iAge <= 115; iAge++)
                            {
                                decimal Value = 0M;
                                // This check keeps the row within 0..115. Without it, a younger
                                // client would run the older age past the table.
                                if (AgeMax <= 115)
                                {
                                    Value = MyRate[key_joint + "_" + AgeMin.ToString().PadLeft(3, '0'), AgeMax];
                                }
                                DataOut["LifeExpectancy", iAge] = Value;
                                AgeMin++;
                                AgeMax++;
                            }
                        }
                        else
                        {
                            // The countdown starts from the joint value at today's ages and falls
                            // by 1 per year, floored at 0. The output is still indexed from
                            // ClientAge to 115.
                            decimal Value = MyRate[key_joint + "_" + AgeMin.ToString().PadLeft(3, '0'), AgeMax];
                            for (int iAge = ClientAge; iAge <= 115; iAge++)
                            {
                                DataOut["LifeExpectancy", iAge] = Value;
                                //
                                // Normally, we may have multiple years at the same 
                                // factor at older ages.  
                                // At age 115, officially, one year at age 115, followed by extinction.
                                // Here, limit at ZERO to avoid negative divisor.
                                //
                                Value = Math.Max(0, Value - 1M);
                            }
                        }
                        break;

                    default:
                        // The message quotes Action as it was passed in, before trimming and
                        // upper-casing.
                        throw new Exception("Unknown action \"" + Action + "\"");
                }
            }
            catch (Exception ErrObj)
            {
                // Any exception from validation, a missing resource file or an unknown action ends
                // here. Only its message is passed on, and DoCalc returns normally.
                MyDebug.Exception(ErrObj.Message);
            }
            // This is reached on every path that gets past the catch, including failures, so the
            // Debug output is always closed off.
            MyDebug.EndOfData();
        }

        /// <summary>
        /// Fills the uniform column from literals in code, without reading the resource file. It
        /// must run after DoCalc has set MyRate and key_ult.
        /// </summary>
        private void Load_Rate_ULT()
        {
            // The column spans ages 0 to 115, but only rows 70 to 115 are assigned below.
            MyRate.MakeColumn(key_ult, 0, 115);

            MyRate[key_ult, 070] = 27.4M;
            MyRate[key_ult, 071] = 26.5M;
            MyRate[key_ult, 072] = 25.6M;
            MyRate[key_ult, 073] = 24.7M;
            MyRate[key_ult, 074] = 23.8M;
            MyRate[key_ult, 075] = 22.9M;
            MyRate[key_ult, 076] = 22.0M;
            MyRate[key_ult, 077] = 21.2M;
            MyRate[key_ult, 078] = 20.3M;
            MyRate[key_ult, 079] = 19.5M;
            MyRate[key_ult, 080] = 18.7M;
            MyRate[key_ult, 081] = 17.9M;
            MyRate[key_ult, 082] = 17.1M;
            MyRate[key_ult, 083] = 16.3M;
            MyRate[key_ult, 084] = 15.5M;
            MyRate[key_ult, 085] = 14.8M;
            MyRate[key_ult, 086] = 14.1M;
            MyRate[key_ult, 087] = 13.4M;
            MyRate[key_ult, 088] = 12.7M;
            MyRate[key_ult, 089] = 12.0M;
            MyRate[key_ult, 090] = 11.4M;
            MyRate[key_ult, 091] = 10.8M;
            MyRate[key_ult, 092] = 10.2M;
            MyRate[key_ult, 093] = 9.6M;
            MyRate[key_ult, 094] = 9.1M;
            MyRate[key_ult, 095] = 8.6M;
            MyRate[key_ult, 096] = 8.1M;
            MyRate[key_ult, 097] = 7.6M;
            MyRate[key_ult, 098] = 7.1M;
            MyRate[key_ult, 099] = 6.7M;
            MyRate[key_ult, 100] = 6.3M;
            MyRate[key_ult, 101] = 5.9M;
            MyRate[key_ult, 102] = 5.5M;
            MyRate[key_ult, 103] = 5.2M;
            MyRate[key_ult, 104] = 4.9M;
            MyRate[key_ult, 105] = 4.5M;
            MyRate[key_ult, 106] = 4.2M;
            MyRate[key_ult, 107] = 3.9M;
            MyRate[key_ult, 108] = 3.7M;
            MyRate[key_ult, 109] = 3.4M;
            MyRate[key_ult, 110] = 3.1M;
            MyRate[key_ult, 111] = 2.9M;
            MyRate[key_ult, 112] = 2.6M;
            MyRate[key_ult, 113] = 2.4M;
            MyRate[key_ult, 114] = 2.1M;
            MyRate[key_ult, 115] = 1.9M;            
        }


        /// <summary>
        /// Reads the single-life table into MyRate from the resource file under RPath. The lookups
        /// then read the column named by key_single, so the loaded markup has to provide that name.
        /// </summary>
        private void Load_Rate_Single()
        {
            string ResourcePath = RPath + "RMDCalc.NETRes";
            if (File.Exists(ResourcePath))
            {
                ResLoad RL = new ResLoad();
                // The text after "|" names the entry inside the resource file that
                // ResLoad.LoadString returns. MarkupIn then reads that text into MyRate under the
                // "Rate" label.
                MyRate.MarkupIn(RL.LoadString(ResourcePath + "|SingleLifeExpectancy.xml"), "Rate");
            }
            else
            {
                // A missing file throws here. DoCalc catches the exception, so the message reaches
                // the Debug object and the lookup never runs.
                throw new Exception("File \"" + ResourcePath + "\" not found.");
            }
        }

        /// <summary>
        /// This works the same way as Load_Rate_Single, but reads the joint table. The lookups
        /// expect that table's columns to be named key_joint plus "_" and a three-digit younger
        /// age.
        /// </summary>
        private void Load_Rate_Joint()
        {
            string ResourcePath = RPath + "RMDCalc.NETRes";
            if (File.Exists(ResourcePath))
            {
                ResLoad RL = new ResLoad();
                MyRate.MarkupIn(RL.LoadString(ResourcePath + "|JointLastSurvivor.xml"), "Rate");
            }
            else
            {
                throw new Exception("File \"" + ResourcePath + "\" not found.");
            }
        }

    }
}
