/*
 * Projects a retirement account through up to three generations of owners and reports the payouts,
 * taxes and balances. DoCalc merges the person and input packets, validates them, builds the
 * client, spouse and ultimate objects, and passes them to CalculateValues. CalculateValues runs
 * the account year by year through the client's years. When the spouse outlives the client, it
 * continues through the spouse's extra years, then splits the remaining balance among the
 * ultimates by percentage and runs each share until it is empty. Tax comes from repeated
 * Tax1040Calc calls minus a fixed baseline tax, and divisors come from RMDCalc tables. The person
 * objects hold the yearly ledgers, PacketOut writes them into DataOut, and DoCalc then sums the
 * ultimate packets into the PIT comparison totals.
 */
using System;
using System.Collections;
using Library;

namespace StretchCalc
{
#region class StretchCalc

    public partial class StretchCalc : BaseCalc
    {
        /// <summary>
        /// Fills the version, description and resource path from AssemblyInfo. RPath is later
        /// prefixed to the debug file name and passed as the first argument to every
        /// BaseCalcLoad.Invoke call, so it must be set before DoCalc runs.
        /// </summary>
        public StretchCalc()
        {
            AssemblyInfo info = new AssemblyInfo();
            VNum = info.Version.ToString();
            Comment = info.Description;
            RPath = info.RPath;

            // 2007.3.13.0   Initial release
            VNum = "8";
        }

        /// <summary>
        /// Only the "VALUES" action is handled; anything else throws. Every exception, including
        /// validation failures, is caught below and handed to the debug object, so no exception
        /// reaches the caller. DataOut then holds only what was written before the failure, which
        /// always includes Version, and EndOfData runs on both paths.
        /// </summary>
        public override void DoCalc(
            Packet      DataPerson, 
            Packet      DataIn, 
            Packet      DataOut, 
            string      Action
            )
        {
            // Reset comes first so keys from an earlier call cannot mix into this result.
            DataOut.Reset();
            DataOut["Version"] = VNum;

            // Local Declarations. 

            int i;
            int n_count;
            int n;
            string n_debug_file = string.Empty;

            // The debug file is only named when the Debug flag equals MyYesNo.Yes. Its path is
            // echoed in DataOut so the caller can locate it.
            if (DataIn.GetInt32("Debug") == (int)MyYesNo.Yes)
            {
                n_debug_file = RPath + "Debug.txt";
                DataOut["Debug"] = n_debug_file;
            }
            // Created before the try block so both the catch handler and the final EndOfData call
            // can use it.
            Debug n_debug = new Library.Debug(n_debug_file);

            try
            {
                // Trimming and upper-casing let input such as " values" match the "VALUES" case.
                switch (Action.Trim().ToUpper())
                {
                    case "VALUES":

                        ////////////////////////////////
                        // Retrieve and validate input.
                        ////////////////////////////////

                        Packet nPacketIn = new Packet();
                        // Person fields and calculation fields are merged into one packet so the
                        // client, spouse and ultimate readers can all work from it.
                        nPacketIn.Import(DataPerson);
                        nPacketIn.Import(DataIn);

                        // The illustration date is passed to every person reader, and its year
                        // later becomes the first calendar year of every ledger.
                        DateTime n_ill_date = nPacketIn.GetDateTime("DateIll");

                        MyClient n_client = new MyClient();
                        n_client.PacketIn(nPacketIn, n_ill_date);

                        MySpouse n_spouse = new MySpouse();
                        n_spouse.PacketIn(nPacketIn, n_ill_date);

                        // Holds MyUltimate objects in input order; position i here becomes element
                        // i of UltimateOut and the name Ultimate_i in GraphList.
                        ArrayList n_ultimate = new ArrayList();
                        // With no UltimateIn array the list stays empty. The percentage check
                        // below then fails because a total of 0 is not 1, so at least one ultimate
                        // is required.
                        if (nPacketIn.TestArray("UltimateIn"))
                        {
                            n_count = nPacketIn.SizeArray("UltimateIn");
                            for (i = 0; i < n_count; i++)
                            {
                                MyUltimate n_item = new MyUltimate();
                                n_item.PacketIn(nPacketIn.GetPacket("UltimateIn", i), n_ill_date);
                                n_ultimate.Add(n_item);
                            }
                        }

                        // 2007.3.13.0  Use the lesser of the client or spouse ages.

                        n = n_client.AgeCalc;
                        // The age limit is the younger of client and spouse when a spouse exists.
                        // For example, client 72 and spouse 68 give a limit of 68, and an ultimate
                        // aged 69 is rejected.
                        if (n_spouse.HasSpouse)
                        {
                            n = Math.Min(n_client.AgeCalc, n_spouse.AgeCalc);
                        }
                        n_count = n_ultimate.Count;
                        for (i = 0; i < n_count; i++)
                        {
                            MyUltimate n_item = (MyUltimate)n_ultimate[i];
                            if (n_item.AgeCalc > n)
                            {
                                throw new Exception("The ultimate beneficiaries cannot be older than the client or spouse");
                            }
                        }

                        // Pct values are already fractions (scaled by 0.01 in
                        // MyUltimate.PacketIn). They must sum to exactly 1: shares of 60 and 40
                        // give 0.60 + 0.40 = 1.00 and pass, while three shares of 33.33 give
                        // 0.9999 and fail.
                        decimal n_total_pct = new decimal(0);
                        n_count = n_ultimate.Count;
                        for (i = 0; i < n_count; i++)
                        {
                            MyUltimate n_item = (MyUltimate)n_ultimate[i];
                            n_total_pct += n_item.Pct;
                        }
                        if (n_total_pct != new decimal(1))
                        {
                            throw new Exception("The disbursal percentage for the ultimate beneficiaries must total 100%");
                        }

                        // The range is checked before the cast because casting an int to an enum
                        // accepts any value; 0 to 2 matches the three MyAccount members.
                        n = nPacketIn.GetInt32("AccountType");
                        if (n < 0 || n > 2)
                        {
                            throw new Exception("Invalid \"AccountType\"");
                        }
                        MyAccount n_type_account = (MyAccount)n;

                        // 0 to 4 matches the five MyProduct members.
                        n = nPacketIn.GetInt32("ProductType");
                        if (n < 0 || n > 4)
                        {
                            throw new Exception("Invalid \"ProductType\"");
                        }
                        MyProduct n_type_product = (MyProduct)n;

                        // Negative inputs are clamped to zero. Rate, guarantee and bonus are
                        // entered as percentages and multiplied by decimal(1,0,0,false,2), which
                        // is 0.01, so 5 becomes 0.05.
                        decimal n_account_value = Math.Max(new decimal(0), nPacketIn.GetDecimal("AccountValue"));
                        decimal n_account_rate = Math.Max(new decimal(0), nPacketIn.GetDecimal("AccountRate")) * new decimal(1, 0, 0, false, 2);
                        decimal n_account_guarantee = Math.Max(new decimal(0), nPacketIn.GetDecimal("AccountGuarantee")) * new decimal(1, 0, 0, false, 2);
                        decimal n_account_bonus = Math.Max(new decimal(0), nPacketIn.GetDecimal("AccountBonus")) * new decimal(1, 0, 0, false, 2);

                        // MD and MW are per-age tables with one entry for each age from 0 through
                        // MaxAge. CalculateValues reads them with an age counter capped at MaxAge,
                        // so they are never read past the end there.
                        decimal[] n_md = new decimal[Constants.MaxAge + 1];
                        decimal[] n_mw = new decimal[Constants.MaxAge + 1];
                        for (n = 0; n <= Constants.MaxAge; n++)
                        {
                            n_md[n] = Math.Max(new decimal(0), nPacketIn.GetDecimal("MD", n));
                            n_mw[n] = Math.Max(new decimal(0), nPacketIn.GetDecimal("MW", n));
                        }

                        // A zero starting balance is accepted only if there is a nonzero MD amount
                        // at the client's current Age and at least one client year in which to
                        // deposit it.
                        if (n_account_value == new decimal(0))
                        {
                            if (n_md[n_client.Age] == new decimal(0) || n_client.LifeExpYrs == 0)
                            {
                                throw new Exception("Invalid account value.");
                            }
                        }

                        // Both values are scaled the same way, so equal percentages pass and only
                        // a lower hypothetical rate is rejected.
                        if (n_account_rate < n_account_guarantee)
                        {
                            throw new Exception("The hypothetical rate of return cannot be less than the guaranteed rate of return.");
                        }

                        // Estate inputs are read from DataIn directly rather than from the merged
                        // packet.
                        decimal n_estate_value = Math.Max(new decimal(0), DataIn.GetDecimal("EstateValue"));
                        decimal n_estate_rate = Math.Max(new decimal(0), DataIn.GetDecimal("EstateRate")) * new decimal(1, 0, 0, false, 2);

                        decimal n_estate_growth = new decimal(0);

                        /////////////////////////////////
                        // Perform Actuarial calculation.
                        /////////////////////////////////

                        int n_total_yrs = 0;
                        decimal n_total_inc = new decimal(0);

                        CalculateValues(
                            n_ill_date,
                            n_client,
                            n_spouse,
                            n_ultimate,
                            n_type_account,
                            n_type_product,
                            n_account_value,
                            n_account_rate,
                            n_account_guarantee,
                            n_account_bonus,
                            n_md,
                            n_mw,
                            ref n_total_yrs,
                            ref n_total_inc,
                            n_estate_value,
                            n_estate_rate,
                            ref n_estate_growth
                        );

                        // TotalYrs is the client years, plus the spouse years when the spouse
                        // phase ran, plus the longest ultimate run.
                        DataOut["TotalYrs"] = n_total_yrs;
                        DataOut["TotalInc"] = n_total_inc;

                        // If the spouse phase did not run, these are the unset field values.
                        DataOut["SpouseLumpTax"] = n_spouse.LumpTax;
                        DataOut["SpouseLumpNet"] = n_spouse.LumpNet;

                        DataOut["EstateGrowth"] = Math.Round(n_estate_growth, 0);

                        // The map text follows the phases that ran. For example, a used spouse and
                        // two ultimates give "Client to Spouse to 2 Beneficiaries".
                        string n_map = "Client";
                        if (n_spouse.UseSpouse)
                        {
                            n_map += " to Spouse";
                        }
                        n_count = n_ultimate.Count;
                        if (n_count > 0)
                        {
                            if (n_count == 1)
                            {
                                n_map += " to 1 Beneficiary";
                            }
                            else
                            {
                                n_map += " to " + n_count.ToString() + " Beneficiaries";
                            }
                        }
                        DataOut["TextStretchMap"] = n_map;

                        // Client and spouse write prefixed keys straight into DataOut. Each
                        // ultimate writes unprefixed keys into its own packet, stored as element i
                        // of UltimateOut, which is why the totals below read them back from there.
                        n_client.PacketOut(DataOut);
                        n_spouse.PacketOut(DataOut);
                        n_count = n_ultimate.Count;
                        for (i = 0; i < n_count; i++)
                        {
                            MyUltimate n_item = (MyUltimate)n_ultimate[i];

                            Packet nPacketUlt = new Packet();
                            n_item.PacketOut(nPacketUlt);
                            DataOut["UltimateOut", i] = nPacketUlt;
                        }

                        decimal n_total_lump_tax = new decimal(0);
                        decimal n_total_lump_net = new decimal(0);
                        decimal n_total_rmd_dist = new decimal(0);
                        decimal n_total_rmd_tax = new decimal(0);
                        decimal n_total_rmd_net = new decimal(0);
                        decimal n_total_pit3_tax = new decimal(0);
                        decimal n_total_pit3_net = new decimal(0);
                        // The totals are read back from the packets just written, so they depend
                        // on the key names MyUltimate.PacketOut and MyPerson.PacketOut emit.
                        if (n_count > 0)
                        {
                            for (i = 0; i < n_count; i++)
                            {
                                Packet nPacketUlt = DataOut.GetPacket("UltimateOut", i);

                                n_total_rmd_dist += nPacketUlt.GetDecimal("TotalDist");

                                n_total_lump_tax += nPacketUlt.GetDecimal("LumpTax");
                                n_total_lump_net += nPacketUlt.GetDecimal("LumpNet");

                                n_total_rmd_tax += nPacketUlt.GetDecimal("RMDTax");
                                n_total_rmd_net += nPacketUlt.GetDecimal("RMDNet");

                                n_total_pit3_tax += nPacketUlt.GetDecimal("Pit3Tax");
                                n_total_pit3_net += nPacketUlt.GetDecimal("Pit3Net");
                            }
                        }
                        
                        // PIT-1 is the spouse's net lump sum. PIT-2, PIT-3 and PIT-4 all add the
                        // spouse's yearly tax and net amounts and differ only in the ultimates'
                        // part: lump sums, the Pit3 track, or yearly RMDs.
                        DataOut["Pit1Total"] = n_spouse.LumpNet;

                        // PIT-2
                        DataOut["Pit2Kids"] = n_total_lump_tax + n_total_lump_net;
                        DataOut["Pit2Federal"] = n_spouse.RMDTax + n_total_lump_tax;
                        DataOut["Pit2Total"] = n_spouse.RMDNet + n_total_lump_net;

                        // PIT-3
                        DataOut["Pit3Kids"] = n_total_pit3_tax + n_total_pit3_net;
                        DataOut["Pit3Federal"] = n_spouse.RMDTax + n_total_pit3_tax;
                        DataOut["Pit3Total"] = n_spouse.RMDNet + n_total_pit3_net;

                        // PIT-4
                        DataOut["Pit4Kids"] = n_total_rmd_tax + n_total_rmd_net;
                        DataOut["Pit4Federal"] = n_spouse.RMDTax + n_total_rmd_tax;
                        DataOut["Pit4Total"] = n_spouse.RMDNet + n_total_rmd_net;

                        // Each name is added with a leading comma, and Substring(1) removes the
                        // first one. This is always valid because ",Comparison" is always added.
                        // For example, client years with no spouse and two ultimates give
                        // "Comparison,Client,Ultimate_0,Ultimate_1,All".
                        string n_spread = string.Empty;
                        {
                            n_spread += ",Comparison";
                            if (n_client.Yrs > 0)
                            {
                                n_spread += ",Client";
                            }
                            // The spouse is listed only when a spouse exists, the spouse phase
                            // ran, and it produced at least one year.
                            if (n_spouse.HasSpouse && n_spouse.UseSpouse && n_spouse.Yrs > 0)
                            {
                                n_spread += ",Spouse";
                            }
                            n_count = n_ultimate.Count;
                            for (i = 0; i < n_count; i++)
                            {
                                n_spread += ",Ultimate_" + i.ToString();
                            }
                            n_spread += ",All";
                        }
                        n_spread = n_spread.Substring(1);
                        DataOut["GraphList"] = n_spread;

                        break;

                    default:
                        // The message quotes the raw action text, before trimming; it is caught
                        // below like any other error.
                        throw new Exception("Unknown action \"" + Action + "\"");
                }

            }

            catch(Exception e)
            {
                // Only the message is recorded. Processing of the action stops at the throw, so
                // later outputs are missing from DataOut.
                n_debug.Exception(e.Message);
            }

            n_debug.EndOfData();
        }

        /////////////
        // Functions
        /////////////

        private void CalculateValues(
            DateTime            IllDate,
            MyClient            client,
            MySpouse            spouse,
            ArrayList           ultimate,
            MyAccount           AccountType,
            MyProduct           ProductType,
            decimal             AccountValue,
            decimal             AccountRate,
            decimal             AccountGuarantee,
            decimal             AccountBonus,
            decimal[]           MD,
            decimal[]           MW,
            ref int             TotalYears,
            ref decimal         TotalIncome,
            decimal             EstateValue,
            decimal             EstateRate,
            ref decimal         EstateGrowth
            )
        {
            // Runs three phases that share n_principal. The client phase runs for client.Yrs
            // years. The spouse phase runs only if the spouse outlives the client. The ultimate
            // phase splits the remaining balance by Pct and runs each share until it is empty.
            // Results go into the person objects and the ref totals.
            int i, j, k;

            // The bonus is applied once to the opening balance. For example, 100,000 with a bonus
            // of 0.05 gives 105,000.00.
            decimal n_principal = Math.Round(AccountValue * (new decimal(1) + AccountBonus), 2);
            // Only NonQualified accounts get a nonzero value: the unbonused AccountValue. The
            // ultimate phase shares it out by Pct to exclude part of the payouts from tax. For the
            // IRA types it stays 0, which turns that exclusion off.
            decimal n_fto_value = new decimal(0);
            if (AccountType == MyAccount.NonQualified)
            {
                n_fto_value = AccountValue;
            }

            // Used for the client phase, then replaced by spouse.Rate and by each ult.Rate in the
            // later phases.
            decimal n_account_rate = AccountRate;

            decimal n_total_dist = new decimal(0);

            // These three packets are reused for every Tax1040Calc call. After the setup below,
            // only AdjustedGross changes, so each call prices the same single filer at a different
            // income.
            Packet nParameter1 = new Packet();
            Packet nData1 = new Packet();
            Packet nResult1 = new Packet();

            // Both tables are sized MaxAge+5. The joint table is filled only under the age-gap
            // condition below; otherwise it stays all zeros and is never read.
            decimal[] n_factor_ult = new decimal[Constants.MaxAge + 5];
            decimal[] n_factor_joint = new decimal[Constants.MaxAge +5];

            GetFactorULT(n_factor_ult);

            // The joint table is used only when the spouse is more than 10 years younger. For
            // example, client 75 and spouse 64 qualify (64 < 65), but spouse 65 does not.
            if (spouse.HasSpouse && spouse.AgeCalc < (client.AgeCalc - 10))
            {
                GetFactorJoint(n_factor_joint, client.AgeCalc, spouse.AgeCalc);
            }

            // Once n_reduced_mw turns false it stays false for the rest of the call, including the
            // spouse phase.
            decimal n_min_est = new decimal(500000, 0, 0, false, 2);
            bool n_reduced_mw = true;

            // Calculate the tax for the client death year.

            decimal n_current_tax = new decimal(0);
            decimal n_current_bracket = new decimal(0);

            // Uses a $50,000 AGI 
            decimal n_current_agi = new decimal(50000);

            nData1["FilingStatus"] = (int)MyFiling.Single;
            nData1["Exemptions"] = 1;
            nData1["DeductStandard"] = true;
            nData1["AdjustedGross"] = n_current_agi;

            // The QuickTax entry returns Tax and TaxBracket. TaxBracket is treated as a
            // percentage, since the after-tax rate formulas divide it by 100.
            BaseCalcLoad.Invoke(RPath, "Tax1040Calc", nParameter1, nData1, nResult1, "QuickTax");
            n_current_tax = nResult1.GetDecimal("Tax");
            n_current_bracket = nResult1.GetDecimal("TaxBracket");

            // Calculate values for each year until the account is depleted.
            // These include the account balance, amounts withdrawn, RMD factors, etc.
            // The client age on December 31 is used to determine the amount
            // withdrawn and the delay receiving income.

            TotalYears = 0;
            TotalIncome = new decimal(0);
            EstateGrowth = EstateValue;

            // The client's ledger opens with the bonused principal.
            client.BegBalance = n_principal;

            // Starts at the client's Age, not AgeCalc, and indexes MD and MW. It rises once per
            // client year and keeps rising through the spouse years, capped at MaxAge when used.
            int n_year_death = client.Age;
            // A client.Yrs of zero skips the loop, and the balance passes straight on to the
            // spouse or the ultimates.
            client.Yrs = client.LifeExpYrs;

            for (i = 0; i < client.Yrs; i++)
            {
                int n_year_dec31 = i + IllDate.Year;
                int n_age_dec31 = i + client.AgeCalc;

                // Captured before the deposit and interest; the RMD below divides this opening
                // balance.
                decimal n_begin_bal = n_principal;

                client.LedgerYear[i] = n_year_dec31;
                client.LedgerAge[i] = n_age_dec31;

                // The deposit is added before interest, so it earns interest in the same year. For
                // example, 100,000 plus an MD of 10,000 at 0.05 gives interest of 5,500.00.
                decimal n_md = MD[Math.Min(Constants.MaxAge, n_year_death)];
                client.Deposit[i] = n_md;
                n_principal += n_md;

                decimal n_interest = Math.Round(n_principal * n_account_rate, 2);
                n_principal += n_interest;
                client.Interest[i] = n_interest;

                // The joint factor applies only while the spouse is still within spouse.LifeExpYrs
                // and the age gap exceeds 10; after that the ULT table is used.
                decimal n_factor = new decimal(0);
                if (spouse.HasSpouse && spouse.AgeCalc < (client.AgeCalc - 10) && i < spouse.LifeExpYrs)
                {
                    n_factor = n_factor_joint[n_age_dec31];
                }
                else
                {
                    n_factor = n_factor_ult[n_age_dec31];
                }
                // The table factor is stored before the year and age gates, so the ledger shows it
                // even in years with no RMD.
                client.RMDFactor[i] = n_factor;

                // No RMD is applicable in year 2009

                if (n_year_dec31 == 2009)
                {
                    n_factor = new decimal(0);
                }

                decimal n_rmd_amount = new decimal(0);
                // An RMD is taken only from AgeWith onward and only for TradIRA, so RothIRA and
                // NonQualified clients never have one. For example, an opening balance of 200,000
                // and a factor of 25.0 give 8,000.00.
                if (n_age_dec31 >= client.AgeWith)
                {

                    // The Roth IRA effectively does not have any RMD.

                    if (AccountType == MyAccount.TradIRA && n_factor > new decimal(0))
                    {
                        n_rmd_amount = Math.Round(n_begin_bal / n_factor, 2);
                    }
                }
                else
                {
                    n_factor = new decimal(0);
                }
                client.RMDAmount[i] = n_rmd_amount;
                n_principal -= n_rmd_amount;

                // The reduced MW is only applied to income comprised of RMDs. If the remaining
                // balance will be greater or equal than the EED (Account < $500K), none of 
                // the RMD withdrawals are subject to the bonus reduction.  

                decimal n_withdrawal = new decimal(0);
                // The top-up withdrawal is the MW amount for the age, minus the RMD, floored at
                // zero. For example, MW 6,000 and RMD 4,000 give 2,000. If taking it would leave
                // less than n_min_est, nothing is taken, and the flag is cleared for all remaining
                // client and spouse years.
                if (n_reduced_mw)
                {
                    n_withdrawal = Math.Max(
                        new decimal(0),
                        MW[Math.Min(Constants.MaxAge, n_year_death)] - n_rmd_amount
                        );
                    if (n_withdrawal > 0 && n_principal - n_withdrawal < n_min_est)
                    {
                        n_withdrawal = new decimal(0);
                        n_reduced_mw = false;
                    }
                }
                client.Withdrawal[i] = n_withdrawal;
                n_principal -= n_withdrawal;

                // The account value is not allowed to become negative. "Estate Depletion
                // Date" is used to indicate when the bonus withdrawals begin.

                client.AccountValue[i] = n_principal;

                // The cumulative distribution counts RMDs and withdrawals but not MD deposits.
                n_total_dist += n_rmd_amount;
                n_total_dist += n_withdrawal;
                client.DistToDate[i] = n_total_dist;

                // The estate compounds once per client year only. For example, 200,000 at 0.03
                // over two years gives 212,180.
                EstateGrowth *= (new decimal(1) + EstateRate);

                n_year_death++;
            }

            // This end balance is what passes to the spouse or the ultimates.
            client.EndBalance = n_principal;
            client.TotalDist = n_total_dist;
            TotalIncome += n_total_dist;
            TotalYears += client.Yrs;

            // The account's end balance is added to the grown estate once, after compounding.
            EstateGrowth += client.EndBalance;

            // Calculate the values for the spouse.
            // These may be the same as the client for the qualified alternate 
            // calculations, or may be different for the non-qualified contracts. 

            if (spouse.HasSpouse && spouse.LifeExpYrs > client.LifeExpYrs)
            {
                spouse.UseSpouse = true;
                // The spouse's own growth rate replaces the account rate, and the distribution
                // total restarts for the spouse ledger.
                n_account_rate = spouse.Rate;
                n_total_dist = new decimal(0);

                spouse.BegBalance = n_principal;
                // The spouse's age on taking over: AgeCalc plus the client years.
                spouse.AgeStart = client.Yrs + spouse.AgeCalc;
                spouse.Yrs = spouse.LifeExpYrs - client.LifeExpYrs;
                spouse.LumpTax = new decimal(0);
                spouse.TBL = new decimal(0);
                spouse.LumpNet = new decimal(0);
                spouse.RMDNet = new decimal(0);
                spouse.RMDTax = new decimal(0);

                // The lump-sum option is priced as if the whole balance were received in one year,
                // at AGI 50,000 plus the balance. For RothIRA no tax is computed, so LumpNet
                // equals the balance.
                if (AccountType != MyAccount.RothIRA)
                {
                    nData1["AdjustedGross"] = (n_current_agi + n_principal);

                    BaseCalcLoad.Invoke(RPath, "Tax1040Calc", nParameter1, nData1, nResult1, "QuickTax");
                    decimal n_spouse_tax = nResult1.GetDecimal("Tax");
                    decimal n_spouse_bracket = nResult1.GetDecimal("TaxBracket");

                    spouse.LumpTax = n_spouse_tax - n_current_tax;
                    spouse.TBL = n_spouse_bracket;
                }

                spouse.LumpNet = Math.Round(n_principal - spouse.LumpTax, 2);

                // Recalculate the account value beginning when the client died.

                for (i = 0; i < spouse.Yrs; i++)
                {
                    int n_year_dec31 = client.Yrs + i + IllDate.Year;
                    int n_age_dec31 = client.Yrs + i + spouse.AgeCalc;

                    decimal n_begin_bal = n_principal;

                    spouse.LedgerYear[i] = n_year_dec31;
                    spouse.LedgerAge[i] = n_age_dec31;

                    decimal n_interest = Math.Round(n_principal * n_account_rate, 2);
                    n_principal += n_interest;
                    spouse.Interest[i] = n_interest;

                    decimal n_factor = n_factor_ult[n_age_dec31];
                    spouse.RMDFactor[i] = n_factor;

                    // No RMD is applicable in year 2009

                    if (n_year_dec31 == 2009)
                    {
                        n_factor = new decimal(0);
                    }

                    decimal n_rmd_amount = new decimal(0);
                    if (n_age_dec31 >= spouse.AgeWith)
                    {

                        // The Roth IRA effectively does not have any RMD.

                        if (AccountType == MyAccount.TradIRA && n_factor > new decimal(0))
                        {
                            n_rmd_amount = Math.Round(n_begin_bal / n_factor, 2);
                        }
                    }
                    else
                    {
                        n_factor = new decimal(0);
                    }
                    spouse.RMDAmount[i] = n_rmd_amount;
                    n_principal -= n_rmd_amount;

                    // The reduced MW is only applied to income comprised of RMDs.  If the remaining
                    // balance will be greater or equal than the EED (Account < $500K), none of 
                    // the RMD withdrawals are subject to the bonus reduction.      

                    decimal n_withdrawal = new decimal(0);
                    // Shares n_reduced_mw and n_year_death with the client phase, so the MW lookup
                    // continues from the client's ages, and a cleared flag stays cleared.
                    if (n_reduced_mw)
                    {
                        n_withdrawal = Math.Max(
                            new decimal(0),
                            MW[Math.Min(Constants.MaxAge, n_year_death)] - n_rmd_amount
                            );
                        if (n_withdrawal > 0 && n_principal - n_withdrawal < n_min_est)
                        {
                            n_withdrawal = new decimal(0);
                            n_reduced_mw = false;
                        }
                    }
                    spouse.Withdrawal[i] = n_withdrawal;
                    n_principal -= n_withdrawal;

                    // Accumulate the tax on the distributions.

                    decimal n_agi_adj = n_withdrawal + n_rmd_amount;
                    decimal n_spouse_rmd_tax = new decimal(0);
                    if (AccountType != MyAccount.RothIRA)
                    {
                        nData1["AdjustedGross"] = (n_current_agi + n_agi_adj);

                        BaseCalcLoad.Invoke(RPath, "Tax1040Calc", nParameter1, nData1, nResult1, "QuickTax");
                        decimal n_spouse_tax = nResult1.GetDecimal("Tax");
                        decimal n_spouse_bracket = nResult1.GetDecimal("TaxBracket");

                        n_spouse_rmd_tax = n_spouse_tax - n_current_tax;
                    }
                    decimal n_spouse_rmd_net = n_agi_adj - n_spouse_rmd_tax;
                    spouse.RMDTax += n_spouse_rmd_tax;
                    spouse.RMDNet += n_spouse_rmd_net;

                    // The account value is not allowed to become negative. "Estate Depletion
                    // Date" is used to indicate when the bonus withdrawals begin.

                    spouse.AccountValue[i] = n_principal;

                    n_total_dist += n_rmd_amount;
                    n_total_dist += n_withdrawal;
                    spouse.DistToDate[i] = n_total_dist;

                    n_year_death++;
                }

                spouse.EndBalance = n_principal;
                spouse.TotalDist = n_total_dist;
                TotalIncome += n_total_dist;
                TotalYears += spouse.Yrs;
            }

            // Calculate values for the ultimates similarly.
            // These are normal ultimates calculations.  The beginning balance
            // is in accordance with the contract designation at the death of the
            // account holder (spouse or other ultimate).

            int n_ultimate_yrs = 0;
            decimal n_begin_principal = n_principal;
            decimal n_principal_share = new decimal(0);
            decimal n_principal_fto_share = new decimal(0);
            // Set from the first ultimate's first-year age and reused for every ultimate's PIT-3
            // track below.
            int n_age_start = 0;

            int j_count = ultimate.Count;
            for (j = 0; j < j_count; j++)
            {
                MyUltimate ult = (MyUltimate)ultimate[j];

                // For example, a remaining 300,000 with Pct 0.40 gives a share of 120,000.00, and
                // the FTO share is scaled the same way.
                n_principal = Math.Round(n_begin_principal * ult.Pct, 2);
                n_principal_fto_share = Math.Round(n_fto_value * ult.Pct, 2);
                n_account_rate = ult.Rate;
                ult.TotalDist = new decimal(0);
                // RMDTax, RMDNet, RMDGrowth, Pit3Tax and Pit3Net are accumulated with += and are
                // not reset here. They start from the fresh MyUltimate created by DoCalc.
                n_total_dist = new decimal(0);

                ult.BegBalance = n_principal;
                n_principal_share = n_principal;

                // Calculate the tax paid upon receipt of the proceeds.

                decimal n_new_tax = new decimal(0);
                decimal n_new_bracket = new decimal(0);

                ult.LumpTax = new decimal(0);
                if (AccountType != MyAccount.RothIRA)
                {
                    nData1["AdjustedGross"] = (n_current_agi + n_principal);

                    BaseCalcLoad.Invoke(RPath, "Tax1040Calc", nParameter1, nData1, nResult1, "QuickTax");
                    n_new_tax = nResult1.GetDecimal("Tax");
                    n_new_bracket = nResult1.GetDecimal("TaxBracket");

                    ult.LumpTax = n_new_tax - n_current_tax;
                }
                else
                {
                    n_new_tax = n_current_tax;
                    n_new_bracket = n_current_bracket;
                }
                ult.LumpNet = n_principal - ult.LumpTax;
                ult.TBL = n_new_bracket;

                ult.LumpGrowth = ult.LumpNet;

                // The age at which this ultimate inherits: AgeCalc plus the client and spouse
                // years.
                ult.AgeStart = client.Yrs + spouse.Yrs + ult.AgeCalc;
                decimal[] n_factor_single = new decimal[Constants.MaxAge + 5];
                // A single-life table is fetched for each ultimate starting at its AgeStart;
                // entries below that age stay zero.
                GetFactorSingle(n_factor_single, ult.AgeStart);

                int n_lump_year_inc = 0;
                bool n_past_fto = false;
                i = 0;
                // The do-while runs at least one year and stops once the principal reaches zero. A
                // factor of 1 or less, including the zero entries outside the filled range,
                // withdraws the whole balance and ends the loop.
                do {
                    int n_year_dec31 = client.Yrs + spouse.Yrs + i + IllDate.Year;
                    int n_age_dec31 = client.Yrs + spouse.Yrs + i + ult.AgeCalc;

                    // Determine the delay lump sum year.

                    if (i == 0)
                    {
                        // Convert.ToInt32 rounds the first factor to the nearest integer (ties go
                        // to even) before the integer halving. For example, 30.6 gives 31 and then
                        // 15, so ATR and ATL are captured in year 15. If the loop ends sooner,
                        // they stay unset.
                        n_lump_year_inc = Convert.ToInt32(n_factor_single[n_age_dec31]) / 2;
                    }

                    // Determine the age of first ultimate (client on December
                    // 31 of illustration year).

                    if (j == 0 && i == 0)
                    {
                        n_age_start = n_age_dec31;
                    }

                    decimal n_begin_bal = n_principal;
                    // The PIT-3 track's opening balance for this year, used as its RMD base below.
                    decimal n_principal_fto_begin_bal = n_principal_share;

                    ult.LedgerYear[i] = n_year_dec31;
                    ult.LedgerAge[i] = n_age_dec31;

                    // Interest is added before the RMD, but the RMD divides the opening balance.
                    // For example, 120,000 with a factor of 30.0 gives 4,000.00.
                    decimal n_interest = Math.Round(n_principal * n_account_rate, 2);
                    n_principal += n_interest;
                    ult.Interest[i] = n_interest;

                    decimal n_factor = n_factor_single[n_age_dec31];
                    ult.RMDFactor[i] = n_factor;

                    decimal n_rmd_amount = new decimal(0);
                    if (n_year_dec31 != 2009)
                    {

                        // The Roth IRA effectively does not have any RMD.
                        // And the divisor may be a "1," or less.

                        if (n_factor > new decimal(1))
                        {
                            n_rmd_amount = Math.Round(n_begin_bal / n_factor, 2);
                        }
                        else
                        {
                            n_rmd_amount = n_principal;
                        }

                        if (n_rmd_amount < new decimal(0))
                        {
                            n_rmd_amount = new decimal(0);
                        }
                    }
                    ult.RMDAmount[i] = n_rmd_amount;
                    n_principal -= n_rmd_amount;

                    // Insure that the amount is not less than zero.

                    if (n_principal < new decimal(0))
                    {
                        n_principal = new decimal(0);
                    }

                    ult.AccountValue[i] = n_principal;

                    n_total_dist += n_rmd_amount;
                    ult.DistToDate[i] = n_total_dist;

                    // Recomputed every year. For NonQualified, once the pre-RMD balance (principal
                    // plus this RMD) is no more than the FTO share, the RMD is treated as untaxed
                    // for the yearly RMD tax.
                    n_past_fto = false;
                    if (AccountType == MyAccount.NonQualified && n_principal + n_rmd_amount <= n_principal_fto_share)
                    {
                        n_past_fto = true;
                    }

                    decimal n_agi_adj = n_rmd_amount;
                    decimal n_ultimate_rmd_tax = new decimal(0);
                    if (AccountType != MyAccount.RothIRA && !n_past_fto)
                    {
                        nData1["AdjustedGross"] = (n_current_agi + n_rmd_amount);

                        BaseCalcLoad.Invoke(RPath, "Tax1040Calc", nParameter1, nData1, nResult1, "QuickTax");
                        n_new_tax = nResult1.GetDecimal("Tax");
                        n_new_bracket = nResult1.GetDecimal("TaxBracket");

                        n_ultimate_rmd_tax = n_new_tax - n_current_tax;
                    }
                    decimal n_ultimate_rmd_net = n_agi_adj - n_ultimate_rmd_tax;
                    ult.RMDTax += n_ultimate_rmd_tax;
                    ult.RMDNet += n_ultimate_rmd_net;

                    // RMDGrowth models reinvesting the net RMDs. Last year's pot earns interest,
                    // the interest is taxed as extra income, and the net interest plus this year's
                    // net RMD is added.
                    decimal n_interest_rmd = Math.Round(ult.RMDGrowth * n_account_rate, 2);
                    if (n_interest_rmd < 0)
                    {
                        n_interest_rmd = new decimal(0);
                    }

                    decimal n_ult_tax_interest = new decimal(0);

                    nData1["AdjustedGross"] = (n_current_agi + n_interest_rmd);

                    BaseCalcLoad.Invoke(RPath, "Tax1040Calc", nParameter1, nData1, nResult1, "QuickTax");
                    n_new_tax = nResult1.GetDecimal("Tax");
                    n_new_bracket = nResult1.GetDecimal("TaxBracket");

                    n_ult_tax_interest = n_new_tax - n_current_tax;

                    decimal n_ult_net_interest = n_interest_rmd - n_ult_tax_interest;

                    ult.RMDGrowth += n_ult_net_interest + n_ultimate_rmd_net;

                    // Use the first year bracket to compute the after-tax rate of return.

                    if (i == n_lump_year_inc)
                    {
                        ult.TBR = n_new_bracket;
                        ult.ATR = Math.Round(ult.Rate * (new decimal(1) - n_new_bracket / new decimal(100)), 4) * new decimal(100);
                    }
                    
                    // LumpGrowth models investing the net lump sum: each year's interest is taxed
                    // as extra income, and only the net is added.
                    decimal n_interest_lump = Math.Round(ult.LumpGrowth * n_account_rate, 2);
                    if (n_interest_lump < new decimal(0))
                    {
                        n_interest_lump = new decimal(0);
                    }

                    decimal n_ult_tax_lump = new decimal(0);

                    nData1["AdjustedGross"] = (n_current_agi + n_interest_lump);

                    BaseCalcLoad.Invoke(RPath, "Tax1040Calc", nParameter1, nData1, nResult1, "QuickTax");
                    n_new_tax = nResult1.GetDecimal("Tax");
                    n_new_bracket = nResult1.GetDecimal("TaxBracket");

                    n_ult_tax_lump = n_new_tax - n_current_tax;

                    decimal n_ult_net_lump = n_interest_lump - n_ult_tax_lump;

                    ult.LumpGrowth += n_ult_net_lump;

                    // Use the first year bracket to compute the after-tax rate of return.
                    // The RMD and Lump Sum rates use the same bracket, but this calculation
                    // is placed here for shorter code.

                    if (i == n_lump_year_inc)
                    {
                        ult.ATL = Math.Round(ult.Rate * (new decimal(1) - n_new_bracket / new decimal(100)), 4) * new decimal(100);
                    }

                    // Calculate the remaining PIT-3 if the account remains undepleted.

                    if (n_principal_share > new decimal(0))
                    {
                        n_interest = Math.Round(n_principal_share * n_account_rate, 2);
                        n_principal_share += n_interest;

                        n_age_dec31 = i + n_age_start;
                        n_factor = n_factor_single[n_age_dec31];

                        n_rmd_amount = new decimal(0);
                        if (n_year_dec31 != 2009)
                        {

                            // The Roth IRA effectively does not have any RMD.

                            if (n_factor > new decimal(1))
                            {
                                n_rmd_amount = Math.Round(n_principal_fto_begin_bal / n_factor, 2);
                            }
                            else
                            {
                                n_rmd_amount = n_principal_share;
                            }

                            if (n_rmd_amount < new decimal(0))
                            {
                                n_rmd_amount = new decimal(0);
                            }
                        }
                        n_principal_share -= n_rmd_amount;

                        // The first year through the remaining FTO exclusion, the
                        // payout amount is excluded.

                        if (AccountType == MyAccount.NonQualified && n_principal_share + n_rmd_amount < n_principal_fto_share)
                        {
                            if (n_rmd_amount <= n_principal_fto_share)
                            {
                                n_principal_fto_share -= n_rmd_amount;
                                n_rmd_amount = new decimal(0);
                            }
                            else
                            {
                                n_rmd_amount -= n_principal_fto_share;
                                n_principal_fto_share = new decimal(0);
                            }
                        }

                        n_agi_adj = n_rmd_amount;
                        n_ultimate_rmd_tax = new decimal(0);
                        if (AccountType != MyAccount.RothIRA)
                        {
                            nData1["AdjustedGross"] = (n_current_agi + n_rmd_amount);

                            BaseCalcLoad.Invoke(RPath, "Tax1040Calc", nParameter1, nData1, nResult1, "QuickTax");
                            n_new_tax = nResult1.GetDecimal("Tax");
                            n_new_bracket = nResult1.GetDecimal("TaxBracket");

                            n_ultimate_rmd_tax = n_new_tax - n_current_tax;
                        }
                        n_ultimate_rmd_net = n_agi_adj - n_ultimate_rmd_tax;

                        ult.Pit3Tax += n_ultimate_rmd_tax;
                        ult.Pit3Net += n_ultimate_rmd_net;
                    }

                    // i ends as the number of years run, which becomes ult.Yrs.
                    i++;
                } while (n_principal > new decimal(0));

                ult.Yrs = i;
                ult.EndBalance = n_principal;
                ult.TotalDist = n_total_dist;
                TotalIncome += n_total_dist;
                // Ultimates run side by side, so TotalYears gains only the longest run, not the
                // sum.
                n_ultimate_yrs = Math.Max(n_ultimate_yrs, ult.Yrs);
            }
            TotalYears += n_ultimate_yrs;
        }

        /// <summary>
        /// Fills factor[0..MaxAge] from the RMDCalc ULTFactorArray result, with ClientAge 0 and
        /// Recalc on, so the whole age range is available. The last four slots of the MaxAge+5
        /// array stay zero.
        /// </summary>
        private void GetFactorULT(
            decimal[]       factor
            )
        {
            Packet nParameter1 = new Packet();
            Packet nData1 = new Packet();
            Packet nResult1 = new Packet();

            nParameter1["ClientAge"] = 0;
            nData1["Recalc"] = true;
            BaseCalcLoad.Invoke(RPath, "RMDCalc", nParameter1, nData1, nResult1, "ULTFactorArray");
            for (int i = 0; i <= Constants.MaxAge; i++)
            {
                factor[i] = nResult1.GetDecimal("RMDFactor", i);
            }
        }

        /// <summary>
        /// Fills factor only from client_age through MaxAge from the RMDCalc SingleLifeArray
        /// result, without recalculation. Lower ages keep the zeros of the freshly allocated array.
        /// </summary>
        private void GetFactorSingle(
            decimal[]       factor,
            int             client_age
            )
        {
            Packet nParameter1 = new Packet();
            Packet nData1 = new Packet();
            Packet nResult1 = new Packet();

            nParameter1["ClientAge"] = client_age;
            nData1["Recalc"] = false;
            BaseCalcLoad.Invoke(RPath, "RMDCalc", nParameter1, nData1, nResult1, "SingleLifeArray");
            for (int i = client_age; i <= Constants.MaxAge; i++)
            {
                factor[i] = nResult1.GetDecimal("LifeExpectancy", i);
            }
        }

        /// <summary>
        /// Fills factor from client_age through MaxAge with joint-life values for the given spouse
        /// age. The client phase reads it starting at client.AgeCalc, which is the client_age
        /// passed in.
        /// </summary>
        private void GetFactorJoint(
            decimal[]       factor,
            int             client_age,
            int             spouse_age
            )
        {
            Packet nParameter1 = new Packet();
            Packet nData1 = new Packet();
            Packet nResult1 = new Packet();

            nParameter1["ClientAge"] = client_age;
            nData1["SpouseAge"] = spouse_age;
            nData1["Recalc"] = true;
            BaseCalcLoad.Invoke(RPath, "RMDCalc", nParameter1, nData1, nResult1, "JointLifeArray");
            for (int i = client_age; i <= Constants.MaxAge; i++)
            {
                factor[i] = nResult1.GetDecimal("LifeExpectancy", i);
            }
        }

#region class MyPerson

        protected abstract partial class MyPerson
        {
            /// <summary>
            /// Prepended to every output key: "Client" and "Spouse" share DataOut, while ultimates
            /// use an empty prefix because each writes into its own packet.
            /// </summary>
            protected string Prefix;

            public DateTime DOP;
            public string Name;
            public DateTime DOB;
            /// <summary>
            /// Age starts the MD/MW age counter, while AgeCalc is the base for ledger ages (AgeCalc
            /// plus the year offset).
            /// </summary>
            public int Age;
            public int Sex;
            public int AgeCalc;
            public decimal BegBalance;
            public decimal EndBalance;
            public decimal TotalDist;
            /// <summary>
            /// The number of ledger rows filled; PacketOut writes exactly this many entries of each
            /// array.
            /// </summary>
            public int Yrs;
            /// <summary>
            /// The per-year arrays are indexed by the year offset within the owner's phase and
            /// sized MaxAge+5.
            /// </summary>
            public int[] LedgerYear = new int[Constants.MaxAge + 5];
            public int[] LedgerAge = new int[Constants.MaxAge + 5];
            public decimal[] RMDFactor = new decimal[Constants.MaxAge + 5];
            public decimal[] RMDAmount = new decimal[Constants.MaxAge + 5];
            public decimal[] DistToDate = new decimal[Constants.MaxAge + 5];
            public decimal[] AccountValue = new decimal[Constants.MaxAge + 5];
            public decimal[] Interest = new decimal[Constants.MaxAge + 5];

            public MyPerson(string Prefix)
            {
                this.Prefix = Prefix;
                // DOB defaults to today until input is read.
                this.DOB = DateTime.Today;
            }

            /// <summary>
            /// Writes the scalars, then rows 0 to Yrs-1 of every ledger array; with Yrs 0 only the
            /// scalars appear.
            /// </summary>
            public virtual void PacketOut(Packet p)
            {
                p[Prefix + "AgeCalc"] = AgeCalc;
                p[Prefix + "BegBalance"] = BegBalance;
                p[Prefix + "EndBalance"] = EndBalance;
                p[Prefix + "TotalDist"] = TotalDist;
                p[Prefix + "Yrs"] = Yrs;

                int n = Yrs;
                if (n > 0)
                {
                    for (int b = 0; b < n; b++)
                    {
                        p[Prefix + "LedgerYear", b] = LedgerYear[b];
                        p[Prefix + "LedgerAge", b] = LedgerAge[b];
                        p[Prefix + "RMDFactor", b] = RMDFactor[b];
                        p[Prefix + "RMDAmount", b] = RMDAmount[b];
                        p[Prefix + "DistToDate", b] = DistToDate[b];
                        p[Prefix + "AccountValue", b] = AccountValue[b];
                        p[Prefix + "Interest", b] = Interest[b];
                    }
                }
            }

            /// <summary>
            /// Counts whole years from dob to dop, subtracting one if the birthday has not yet come
            /// that year. For example, someone born in August and measured in March of a year 70
            /// years later is 69. A dob on or after dop gives 0.
            /// </summary>
            private int CalculateAge(DateTime dob, DateTime dop)
            {
                int age = 0;

                if (dob < dop)
                {
                    age = dop.Year - dob.Year;
                    if (dop.Month < dob.Month || (dop.Month == dob.Month && dop.Day < dob.Day))
                    {
                        age--;
                    }
                }

                return age;
            }
        }

        protected class MyClient : MyPerson
        {
            /// <summary>
            /// Must be at least AgeCalc; checked in PacketIn.
            /// </summary>
            public int AgeDeath;
            public int AgeWith;
            public int LifeExpYrs;
            /// <summary>
            /// The MD deposit and MW withdrawal made in each client year.
            /// </summary>
            public decimal[] Deposit = new decimal[Constants.MaxAge + 5];
            public decimal[] Withdrawal = new decimal[Constants.MaxAge + 5];

            public MyClient() : base("Client")
            {

            }

            /// <summary>
            /// The shared fields are read by the base reader first, because the death-age check and
            /// LifeExpYrs depend on AgeCalc.
            /// </summary>
            public override void PacketIn(Packet p, DateTime IllDate)
            {
                base.PacketIn(p, IllDate);
                AgeDeath = p.GetInt32(Prefix + "AgeDeath");
                if (AgeDeath < AgeCalc)
                {
                    throw new Exception("The client age at death must be greater than or equal " + AgeCalc.ToString() + " (the client age on December 31," + DOP.Year.ToString() + ")");
                }

                // 70, or 71 for someone born July through December; the client phase takes RMDs
                // only from this age.
                AgeWith = 70;
                if (DOB.Month > 6)
                {
                    AgeWith++;
                }

                // For example, a death age of 85 and an AgeCalc of 72 give 13 client years.
                LifeExpYrs = AgeDeath - AgeCalc;
            }

            /// <summary>
            /// Writes the client-only values and deposit and withdrawal rows, then the shared
            /// ledger through the base method.
            /// </summary>
            public override void PacketOut(Packet p)
            {
                p[Prefix + "AgeWith"] = AgeWith;
                p[Prefix + "LifeExpYrs"] = LifeExpYrs;

                int n = Yrs;
                if (n > 0)
                {
                    for (int b = 0; b < n; b++)
                    {
                        p[Prefix + "Deposit", b] = Deposit[b];
                        p[Prefix + "Withdrawal", b] = Withdrawal[b];
                    }
                }
                
                base.PacketOut(p);
            }
        }

        protected class MySpouse : MyPerson
        {
            /// <summary>
            /// HasSpouse comes from input. UseSpouse is set only when CalculateValues runs a spouse
            /// phase.
            /// </summary>
            public bool HasSpouse;
            public bool UseSpouse;
            public decimal Rate;
            public int AgeDeath;
            public int AgeWith;
            public int AgeStart;
            public int LifeExpYrs;
            public decimal LumpTax;
            public decimal LumpNet;
            public decimal TBL;
            public decimal RMDTax;
            public decimal RMDNet;

            /// <summary>
            /// The yearly MW top-up taken during the spouse phase.
            /// </summary>
            public decimal[] Withdrawal = new decimal[Constants.MaxAge + 5];

            public MySpouse() : base("Spouse")
            {

            }

            /// <summary>
            /// Without a spouse nothing else is read, so every other spouse field keeps its unset
            /// value, which the calculation's HasSpouse checks skip.
            /// </summary>
            public override void PacketIn(Packet p, DateTime IllDate)
            {
                HasSpouse = p.GetBoolean("HasSpouse");
                if (HasSpouse)
                {
                    base.PacketIn(p, IllDate);
                    // "SpouseGrowth" is a percentage, scaled by 0.01 into a rate.
                    Rate = p.GetDecimal(Prefix + "Growth") * new decimal(1, 0, 0, false, 2);
                    AgeDeath = p.GetInt32(Prefix + "AgeDeath");
                    if (AgeDeath < AgeCalc)
                    {
                        throw new Exception("The spouse age at death must be greater than or equal " + AgeCalc.ToString() + " (the spouse age on December 31," + DOP.Year.ToString() + ")");
                    }

                    AgeWith = 70;
                    if (DOB.Month > 6)
                    {
                        AgeWith++;
                    }

                    LifeExpYrs = AgeDeath - AgeCalc;
                }
            }

            /// <summary>
            /// The UseSpouse flag is written without a prefix. The detail keys and ledger appear
            /// only when the spouse phase actually ran.
            /// </summary>
            public override void PacketOut(Packet p)
            {

                if (HasSpouse)
                {
                    p["UseSpouse"] = UseSpouse;
                    if (UseSpouse)
                    {
                        p[Prefix + "LumpTax"] = LumpTax;
                        p[Prefix + "LumpNet"] = LumpNet;
                        p[Prefix + "TBL"] = TBL;
                        p[Prefix + "AgeWith"] = AgeWith;
                        p[Prefix + "AgeStart"] = AgeStart;
                        p[Prefix + "LifeExpYrs"] = LifeExpYrs;
                        p[Prefix + "RMDTax"] = RMDTax;
                        p[Prefix + "RMDNet"] = RMDNet;

                        int n = Yrs;
                        if (n > 0)
                        {
                            for (int b = 0; b < n; b++)
                            {
                                p[Prefix + "Withdrawal", b] = Withdrawal[b];
                            }
                        }

                        base.PacketOut(p);
                    }
                }

            }
        }

        protected class MyUltimate : MyPerson
        {
            /// <summary>
            /// A fraction of the remaining balance, from "Disburse" scaled by 0.01; DoCalc requires
            /// all Pct values to sum to exactly 1.
            /// </summary>
            public decimal Pct;
            public decimal Rate;
            public int AgeStart;
            public decimal LumpTax;
            public decimal LumpNet;
            /// <summary>
            /// The net lump sum reinvested with after-tax interest, in parallel with RMDGrowth for
            /// comparison.
            /// </summary>
            public decimal LumpGrowth;
            public decimal TBL;
            public decimal ATL;
            public decimal Pit3Net;
            public decimal Pit3Tax;
            public decimal RMDTax;
            public decimal RMDNet;
            public decimal RMDGrowth;
            public decimal TBR;
            public decimal ATR;

            public MyUltimate() : base(string.Empty)
            {

            }

            /// <summary>
            /// Reads the shared fields first, then the share and growth percentages, both converted
            /// to fractions.
            /// </summary>
            public override void PacketIn(Packet p, DateTime IllDate)
            {
                base.PacketIn(p, IllDate);
                Pct = p.GetDecimal(Prefix + "Disburse") * new decimal(1, 0, 0, false, 2);
                Rate = p.GetDecimal(Prefix + "Growth") * new decimal(1, 0, 0, false, 2);
            }

            /// <summary>
            /// Writes unprefixed keys, which DoCalc reads back by these exact names to build the
            /// PIT totals.
            /// </summary>
            public override void PacketOut(Packet p)
            {
                p[Prefix + "Pct"] = Pct;
                p[Prefix + "AgeStart"] = AgeStart;
                p[Prefix + "LumpTax"] = LumpTax;
                p[Prefix + "LumpNet"] = LumpNet;
                p[Prefix + "LumpGrowth"] = LumpGrowth;
                p[Prefix + "TBL"] = TBL;
                p[Prefix + "ATL"] = ATL;
                p[Prefix + "Pit3Tax"] = Pit3Tax;
                p[Prefix + "Pit3Net"] = Pit3Net;
                p[Prefix + "RMDTax"] = RMDTax;
                p[Prefix + "RMDNet"] = RMDNet;
                p[Prefix + "RMDGrowth"] = RMDGrowth;
                p[Prefix + "TBR"] = TBR;
                p[Prefix + "ATR"] = ATR;

                base.PacketOut(p);
            }
        }
#endregion

#region enums

        /// <summary>
        /// The values match the 0 to 2 range check in DoCalc.
        /// </summary>
        protected enum MyAccount : int
        {
            TradIRA = 0,
            RothIRA = 1,
            NonQualified = 2
        }

        /// <summary>
        /// The values match the 0 to 4 range check in DoCalc.
        /// </summary>
        protected enum MyProduct : int
        {
            TradFixed = 0,
            FixedIndexed = 1,
            Variable = 2,
            MutualFund = 3,
            Investment = 4
        }
#endregion
    }
#endregion

}
