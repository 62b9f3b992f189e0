/*
 * Scores a risk questionnaire kept in a Packet, in two phases chosen by the Action string. On
 * "Enter", DoModule fills in a default answer for each question not yet in the packet, and bases
 * the Withdraw and Stream defaults on the years left until age 65. On "End", it reads each answer
 * as an integer, adds a fixed number of points for that answer's value, and maps the total to one
 * of five levels with a profile name. It then writes MyScore, MyLevel and MyProfile back into the
 * same packet. Both phases read ClientAge, and any other action throws.
 */
using System;
using Library;

namespace Risk
{
    /// <summary>
    /// Risk is a questionnaire that is used to assess your current risk profile.
    /// </summary>
    public class Risk : External
    {
        /// <summary>
        /// Copies the version, description and RPath from AssemblyInfo into the inherited VNum,
        /// Comment and RPath fields.
        /// </summary>
        public Risk()
        {
            AssemblyInfo AI = new AssemblyInfo();
            VNum = AI.Version.ToString();
            Comment = AI.Description;
            RPath = AI.RPath;

            // This fixed string replaces the assembly version assigned above, so VNum reports this
            // value.
            VNum = "2006.1.1";
        }

        public override void DoModule(Packet DataBank, string Action)
        {
            int Age = DataBank.GetInt32("ClientAge");
            // Counts the years left until 65, clamped at zero: age 40 gives 25, while age 70 gives
            // 0 rather than -5.
            int YearsLeft = Math.Max(0, 65 - Age);

            // Only the "End" branch adds to Score; "Enter" leaves it unused.
            const int BaseScore = 0;
            int Score = BaseScore;

            switch (Action)
            {
                // Each default is written only when TestValue reports the key as absent, so
                // answers already in the packet survive a repeated "Enter".
                case "Enter":
                    // 1 = Conservative, 2 = Cautious, 3 = Balanced, 4 = Growth, 5 = Aggressive

                    if (!DataBank.TestValue("Withdraw"))
                    {
                        // The comparisons are strict: 21 or more years gives 4, 11–20 gives 3,
                        // 6–10 gives 2, and 0–5 gives 1. For example, age 50 leaves 15 years,
                        // which gives 3.
                        if (YearsLeft > 20)
                        {
                            DataBank["Withdraw"] = 4;
                        }
                        else if (YearsLeft > 10)
                        {
                            DataBank["Withdraw"] = 3;
                        }
                        else if (YearsLeft > 5)
                        {
                            DataBank["Withdraw"] = 2;
                        }
                        else
                        {
                            DataBank["Withdraw"] = 1;
                        }
                    }

                    if (!DataBank.TestValue("Income"))
                    {
                        DataBank["Income"] = 0;
                    }

                    if (!DataBank.TestValue("Down"))
                    {
                        DataBank["Down"] = 1;
                    }

                    if (!DataBank.TestValue("Diversify"))
                    {
                        DataBank["Diversify"] = 0;
                    }

                    if (!DataBank.TestValue("StockFund"))
                    {
                        DataBank["StockFund"] = 2;
                    }

                    if (!DataBank.TestValue("Bond"))
                    {
                        DataBank["Bond"] = 2;
                    }

                    if (!DataBank.TestValue("Treasure"))
                    {
                        DataBank["Treasure"] = 0;
                    }

                    if (!DataBank.TestValue("Game"))
                    {
                        DataBank["Game"] = 2;
                    }

                    // This early break leaves the whole "Enter" case. It must stay after the other
                    // defaults, or those defaults would be skipped whenever Stream is already set.
                    if (DataBank.TestValue("Stream"))
                    {
                        break;
                    }
                    // Under 5 years left (over age 60) gives 3, otherwise 4. For example, age 61
                    // leaves 4 years and gives 3, while age 60 leaves 5 years and gives 4.
                    if (YearsLeft < 5)
                    {
                        DataBank["Stream"] = 3;
                    }
                    else
                    {
                        DataBank["Stream"] = 4;
                    }
                    break;

                // Each answer chain ends in a plain else, so any value outside the listed cases,
                // including negatives, takes that last branch's points.
                case "End":

                    // Age bands: under 31 gives 10, 31–49 gives 7, 50–65 gives 4, and 66 or older
                    // gives 1.
                    if (Age < 31)
                    {
                        Score += 10;
                    }
                    else if (Age < 50)
                    {
                        Score += 7;
                    }
                    else if (Age < 66)
                    {
                        Score += 4;
                    }
                    else
                    {
                        Score += 1;
                    }

                    // Withdraw values 0–3 give 1, 3, 4 and 7 points. Any other value, including
                    // the default of 4 for more than 20 years left, gives 10.
                    if (DataBank.GetInt32("Withdraw") == 0)
                    {
                        Score += 1;
                    }
                    else if (DataBank.GetInt32("Withdraw") == 1)
                    {
                        Score += 3;
                    }
                    else if (DataBank.GetInt32("Withdraw") == 2)
                    {
                        Score += 4;
                    }
                    else if (DataBank.GetInt32("Withdraw") == 3)
                    {
                        Score += 7;
                    }
                    else
                    {
                        Score += 10;
                    }

                    // Points are not monotonic here: 2 scores highest, 3 scores only 1, and any
                    // other value subtracts 5, which can lower the total.
                    if (DataBank.GetInt32("Income") == 0)
                    {
                        Score += 5;
                    }
                    else if (DataBank.GetInt32("Income") == 1)
                    {
                        Score += 7;
                    }
                    else if (DataBank.GetInt32("Income") == 2)
                    {
                        Score += 10;
                    }
                    else if (DataBank.GetInt32("Income") == 3)
                    {
                        Score += 1;
                    }
                    else
                    {
                        Score -= 5;
                    };

                    // Down gives 1 for 0, 6 for 1, and 10 for anything else.
                    if (DataBank.GetInt32("Down") == 0)
                    {
                        Score += 1;
                    }
                    else if (DataBank.GetInt32("Down") == 1)
                    {
                        Score += 6;
                    }
                    else
                    {
                        Score += 10;
                    }

                    // Diversify 1 subtracts 5, while values other than 0 and 1 give the most
                    // points.
                    if (DataBank.GetInt32("Diversify") == 0)
                    {
                        Score += 5;
                    }
                    else if (DataBank.GetInt32("Diversify") == 1)
                    {
                        Score -= 5;
                    }
                    else
                    {
                        Score += 10;
                    }

                    // Points fall as StockFund rises, and 3 or above (or a negative value)
                    // subtracts 5.
                    if (DataBank.GetInt32("StockFund") == 0)
                    {
                        Score += 10;
                    }
                    else if (DataBank.GetInt32("StockFund") == 1)
                    {
                        Score += 6;
                    }
                    else if (DataBank.GetInt32("StockFund") == 2)
                    {
                        Score += 3;
                    }
                    else
                    {
                        Score -= 5;
                    }

                    // Bond falls the same way: 0 gives 10, 1 gives 4, and anything else gives 1.
                    if (DataBank.GetInt32("Bond") == 0)
                    {
                        Score += 10;
                    }
                    else if (DataBank.GetInt32("Bond") == 1)
                    {
                        Score += 4;
                    }
                    else
                    {
                        Score += 1;
                    }

                    // Treasure runs the other way: higher values give more points, up to 10 for 3
                    // or more.
                    if (DataBank.GetInt32("Treasure") == 0)
                    {
                        Score += 1;
                    }
                    else if (DataBank.GetInt32("Treasure") == 1)
                    {
                        Score += 3;
                    }
                    else if (DataBank.GetInt32("Treasure") == 2)
                    {
                        Score += 6;
                    }
                    else
                    {
                        Score += 10;
                    }

                    // Game 0 gives the most points, and any value above 1 gives 2.
                    if (DataBank.GetInt32("Game") == 0)
                    {
                        Score += 10;
                    }
                    else if (DataBank.GetInt32("Game") == 1)
                    {
                        Score += 5;
                    }
                    else
                    {
                        Score += 2;
                    }

                    // Stream points rise with the value, so the "Enter" defaults of 3 and 4 give 7
                    // and 10.
                    if (DataBank.GetInt32("Stream") == 0)
                    {
                        Score += 1;
                    }
                    else if (DataBank.GetInt32("Stream") == 1)
                    {
                        Score += 3;
                    }
                    else if (DataBank.GetInt32("Stream") == 2)
                    {
                        Score += 5;
                    }
                    else if (DataBank.GetInt32("Stream") == 3)
                    {
                        Score += 7;
                    }
                    else
                    {
                        Score += 10;
                    }

                    int Level = 0;
                    string Profile = string.Empty;

                    // Score bands: below 15 is level 1 (negative totals included), 15–30 is 2,
                    // 31–60 is 3, 61–80 is 4, and 81 or more is 5. With every "Enter" default at
                    // age 40, the parts are 7+10+5+6+5+3+1+1+2+10 = 50, which is Balanced.
                    if (Score < 15)
                    {
                        Level = 1;
                        Profile = "Conservative";
                    }
                    else if (Score < 31)
                    {
                        Level = 2;
                        Profile = "Cautious";
                    }
                    else if (Score < 61)
                    {
                        Level = 3;
                        Profile = "Balanced";
                    }
                    else if (Score < 81)
                    {
                        Level = 4;
                        Profile = "Growth";
                    }
                    else
                    {
                        Level = 5;
                        Profile = "Aggressive";
                    }

                    // Results go back into the same packet, so callers read them from MyScore,
                    // MyLevel and MyProfile.
                    DataBank["MyScore"] = Score;
                    DataBank["MyLevel"] = Level;
                    DataBank["MyProfile"] = Profile;

                    break;

                default:
                    // Matching on Action is exact and case-sensitive, so "enter" lands here too.
                    throw new Exception("Unknown action \"" + Action + "\"");
            }
        }
    }
}
