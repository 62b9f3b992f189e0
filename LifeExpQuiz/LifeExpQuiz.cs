/*
 * Computes a life expectancy age for a quiz module derived from External, whose DoModule is called
 * with an action name and a shared Packet of answers. On "Enter" it stores a starting age taken
 * from an annuity rate table and fills in a default for each listed question that has no answer
 * yet. On "End" it recomputes that starting age and adjusts it by fixed year amounts for body mass
 * index, family history and lifestyle answers. It then clamps the result and writes it back under
 * LifeExpCalcAge. Both actions share CalcLifeExp, which depends on RPath being set in the
 * constructor, and End logs each adjustment to a Debug instance.
 */
using System;
using System.Xml.XPath;
using Library;

namespace LifeExpQuiz
{
  public class LifeExpQuiz : External
  {
    /// <summary>
    /// Copies version, description and resource path from AssemblyInfo into the inherited fields;
    /// RPath matters most, because CalcLifeExp prefixes it to the rate table's resource name.
    /// </summary>
    public LifeExpQuiz()
    {
      AssemblyInfo AI = new AssemblyInfo();
      VNum = AI.Version.ToString();
      Comment = AI.Description;
      RPath = AI.RPath;
      // This literal is assigned after the value read from AssemblyInfo, so VNum ends up holding
      // this string.
      VNum = "2007.1.0";
    }

    /// <summary>
    /// Dispatches on Action: "Enter" and "End" are handled, and any other value throws after the
    /// client fields below have been read.
    /// </summary>
    public override void DoModule(Packet DataBank, string Action)
    {
      // Both values are read before the switch, for every action; client_sex later indexes a
      // two-entry table in CalcLifeExp, so only 0 and 1 work there.
      int client_age = DataBank.GetInt32("ClientAge");
      int client_sex = DataBank.GetInt32("ClientSex");

      switch (Action)
      {
        case "Enter":
          {
            // 0 maps to Male and any other value to Female, the same order as the sex table in
            // CalcLifeExp.
            if (DataBank.GetInt32("ClientSex") == 0)
              DataBank["MySex"] = "Male";
            else
              DataBank["MySex"] = "Female";
            // The unadjusted table age is stored here so a starting figure exists before any
            // answers are scored; End replaces it.
            int lifeExp = CalcLifeExp(client_sex, client_age);
            DataBank["LifeExpCalcAge"] = TextForm.SetInteger(lifeExp);
            // Each default is written only when TestValue reports the key absent, so answers
            // already in the packet survive a repeated Enter. The codes line up with End's
            // branches: Exercise 1 takes the no-exercise branch (-1 year), Smoke 2 the no-smoking
            // branch and Driving 4 the no-tickets branch.
            if (!DataBank.TestValue("Alone"))
              DataBank["Alone"] = 1;
            if (!DataBank.TestValue("Exercise"))
              DataBank["Exercise"] = 1;
            if (!DataBank.TestValue("Aerobic"))
              DataBank["Aerobic"] = 1;
            if (!DataBank.TestValue("Diet"))
              DataBank["Diet"] = 1;
            if (!DataBank.TestValue("Smoke"))
              DataBank["Smoke"] = 2;
            if (!DataBank.TestValue("Smoker"))
              DataBank["Smoker"] = 1;
            if (!DataBank.TestValue("Alcohol"))
              DataBank["Alcohol"] = 1;
            if (!DataBank.TestValue("Driving"))
              DataBank["Driving"] = 4;
            if (!DataBank.TestValue("Seatbelt"))
              DataBank["Seatbelt"] = 0;
            if (!DataBank.TestValue("Stress"))
              DataBank["Stress"] = 0;
            // With these height and weight defaults, End gets 5 ft 10 in and 175 lb, a BMI of
            // 25.11, which falls in the 25 to 30 band and costs 3 years.
            if (!DataBank.TestValue("HFeet"))
              DataBank["HFeet"] = 5;
            if (!DataBank.TestValue("HInches"))
              DataBank["HInches"] = 10;
            if (!DataBank.TestValue("Weight"))
              DataBank["Weight"] = 175;
            if (!DataBank.TestValue("BPressure"))
              DataBank["BPressure"] = 0;
            if (!DataBank.TestValue("Cholesterol"))
              DataBank["Cholesterol"] = 0;
            if (!DataBank.TestValue("Sleep"))
              DataBank["Sleep"] = 0;
            if (!DataBank.TestValue("Coffee"))
              DataBank["Coffee"] = 0;
            if (!DataBank.TestValue("Tea"))
              DataBank["Tea"] = 1;
            if (!DataBank.TestValue("Stroke"))
              DataBank["Stroke"] = 1;
            if (!DataBank.TestValue("Suntan"))
              DataBank["Suntan"] = 1;
            break;
          }

        case "End":
          {
            // Every log line below goes to this Debug instance, and EndOfData runs after the try
            // block whether or not an exception was caught.
            string DebugPath = String.Empty;
            Debug Dbg = new Debug(DebugPath);
            try
            {
              // Starts again from the table age rather than from the stored LifeExpCalcAge, so
              // running End twice does not apply the adjustments twice.
              int lifeExp = CalcLifeExp(client_sex, client_age);

              Dbg.AppendText("Beginning Life Expectancy = " + lifeExp.ToString());
              Dbg.EndOfLine();
              double Feet = DataBank.GetDouble("HFeet");
              double Inches = DataBank.GetDouble("HInches");
              double Weight = DataBank.GetDouble("Weight");
              Dbg.AppendText("feet = " + Feet.ToString() + "  inches = " + Inches.ToString() + "  weight = " + Weight.ToString());
              Dbg.EndOfLine();
              double BMI = 0.0;
              // Height is folded into total inches before the BMI formula, so 5 ft 10 in becomes
              // 70.
              Inches = Inches + (Feet * 12.0);
              // If total inches is zero or less, BMI stays 0.0 and the division is skipped; that
              // value lands in the under-19 band and costs one year.
              if (Inches > 0.0)
              {
                // Pounds over inches squared times 703 is the imperial BMI formula, rounded to two
                // places: 175 / (70 * 70) * 703 = 25.107, stored as 25.11.
                BMI = System.Math.Round((Weight / (Inches * Inches)) * 703.0, 2);
              }
              // The bands are tested in ascending order, so each branch covers the range from the
              // previous bound up to, but not including, its own. For example, 24.99 changes
              // nothing, while exactly 25 and 25.11 both fail the first two tests and lose 3
              // years.
              if (BMI < 19)
              {
                lifeExp -= 1;
                Dbg.AppendText("BMI = " + BMI.ToString() + "   Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else if (BMI < 25)
              {
                Dbg.AppendText("BMI = " + BMI.ToString() + "   Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else if (BMI < 30)
              {
                lifeExp -= 3;
                Dbg.AppendText("BMI = " + BMI.ToString() + "   Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else if (BMI < 35)
              {
                lifeExp -= 4;
                Dbg.AppendText("BMI = " + BMI.ToString() + "   Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else if (BMI < 40)
              {
                lifeExp -= 5;
                Dbg.AppendText("BMI = " + BMI.ToString() + "   Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                lifeExp -= 6;
                Dbg.AppendText("BMI = " + BMI.ToString() + "   Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // Each true parent flag adds 2 years and each grandparent flag adds 1, so these six
              // checks together can add up to 8 years.
              if (DataBank.GetBoolean("Mother"))
              {
                lifeExp += 2;
                Dbg.AppendText("Mother = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("MGMother"))
              {
                lifeExp += 1;
                Dbg.AppendText("MGMother = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("MGFather"))
              {
                lifeExp += 1;
                Dbg.AppendText("MGFather = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("Father"))
              {
                lifeExp += 2;
                Dbg.AppendText("Father = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("PGMother"))
              {
                lifeExp += 1;
                Dbg.AppendText("PGMother = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("PGFather"))
              {
                lifeExp += 1;
                Dbg.AppendText("PGFather = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // For these integer answers, 0 is the affirmative choice, as the log text shows.
              // Alone and Aerobic change the age only on 0, while Exercise and Diet move it in
              // either direction.
              if (DataBank.GetInt32("Alone") == 0)
              {
                lifeExp -= 3;
                Dbg.AppendText("Lives Alone    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetInt32("Exercise") == 0)
              {
                lifeExp += 4;
                Dbg.AppendText("Exercise = yes    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                lifeExp -= 1;
                Dbg.AppendText("Exercise = no    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetInt32("Aerobic") == 0)
              {
                lifeExp += 3;
                Dbg.AppendText("Aerobic = yes    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetInt32("Diet") == 0)
              {
                lifeExp += 2;
                Dbg.AppendText("Diet = yes    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                lifeExp -= 3;
                Dbg.AppendText("Diet = no    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // Smoker and Smoke are scored independently, so an answer of 0 to both costs 1 + 4 =
              // 5 years.
              if (DataBank.GetInt32("Smoker") == 0)
              {
                lifeExp -= 1;
                Dbg.AppendText("Smoker = yes    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                Dbg.AppendText("Smoker = no    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // 0 costs 4 years, 1 costs 3, and any other value, including the Enter default of 2,
              // leaves the age unchanged.
              if (DataBank.GetInt32("Smoke") == 0)
              {
                lifeExp -= 4;
                Dbg.AppendText("Smoke 1 Pack    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else if (DataBank.GetInt32("Smoke") == 1)
              {
                lifeExp -= 3;
                Dbg.AppendText("Smoke 1/2 Pack    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                Dbg.AppendText("No Smoking    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // 0 costs 3 years, 1 adds a year, and any other value leaves the age unchanged.
              if (DataBank.GetInt32("Alcohol") == 0)
              {
                lifeExp -= 3;
                Dbg.AppendText("Alcohol 2+ Drinks    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else if (DataBank.GetInt32("Alcohol") == 1)
              {
                lifeExp += 1;
                Dbg.AppendText("Alcohol 1 Drink    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                Dbg.AppendText("No Alcohol    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // Codes 0 to 3 subtract the code plus one (0 gives -1, 3 gives -4); any other value,
              // such as the default 4, subtracts nothing.
              if (DataBank.GetInt32("Driving") == 0)
              {
                lifeExp -= 1;
                Dbg.AppendText("Driving, 1 Ticket    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else if (DataBank.GetInt32("Driving") == 1)
              {
                lifeExp -= 2;
                Dbg.AppendText("Driving, 2 Tickets    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else if (DataBank.GetInt32("Driving") == 2)
              {
                lifeExp -= 3;
                Dbg.AppendText("Driving, 3 Tickets    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else if (DataBank.GetInt32("Driving") == 3)
              {
                lifeExp -= 4;
                Dbg.AppendText("Driving, 4 Tickets    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                Dbg.AppendText("Driving, No Tickets    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // Only 0 adds a year; any other value leaves the age as it is.
              if (DataBank.GetInt32("Seatbelt") == 0)
              {
                lifeExp += 1;
                Dbg.AppendText("Seatbelt = yes    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                Dbg.AppendText("Seatbelt = no    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // This answer has no neutral value: 0 adds 4 years and anything else subtracts 3.
              if (DataBank.GetInt32("Stress") == 0)
              {
                lifeExp += 4;
                Dbg.AppendText("Stress Management = yes    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                lifeExp -= 3;
                Dbg.AppendText("Stress Management = no    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // 0 adds 4 years and 1 adds 2; 2 and every other value both subtract 2.
              if (DataBank.GetInt32("BPressure") == 0)
              {
                lifeExp += 4;
                Dbg.AppendText("Blood Pressure: Normal    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else if (DataBank.GetInt32("BPressure") == 1)
              {
                lifeExp += 2;
                Dbg.AppendText("Blood Pressure: High, Under Control    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else if (DataBank.GetInt32("BPressure") == 2)
              {
                lifeExp -= 2;
                Dbg.AppendText("Blood Pressure: High    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                lifeExp -= 2;
                Dbg.AppendText("Blood Pressure: Don't Know    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // 0 adds 4 years, 1 adds 2, and every other value subtracts 2.
              if (DataBank.GetInt32("Cholesterol") == 0)
              {
                lifeExp += 4;
                Dbg.AppendText("Cholesterol, Normal    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else if (DataBank.GetInt32("Cholesterol") == 1)
              {
                lifeExp += 2;
                Dbg.AppendText("Cholesterol, High, Under Control    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                lifeExp -= 2;
                Dbg.AppendText("Cholesterol, Don't Know    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // Unlike most answers here, the penalty is on 1; 0 and every other value count as
              // enough sleep.
              if (DataBank.GetInt32("Sleep") == 1)
              {
                lifeExp -= 4;
                Dbg.AppendText("Sleep = no    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                Dbg.AppendText("Sleep = yes    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // Only 0 costs 2 years; the Enter default of 0 therefore applies this penalty unless
              // the answer is changed.
              if (DataBank.GetInt32("Coffee") == 0)
              {
                lifeExp -= 2;
                Dbg.AppendText("Coffee = yes    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                Dbg.AppendText("Coffee = no    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // Only 0 adds 2 years; the Enter default of 1 leaves the age unchanged.
              if (DataBank.GetInt32("Tea") == 0)
              {
                lifeExp += 2;
                Dbg.AppendText("Tea = yes    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                Dbg.AppendText("Tea = no    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // 0 costs 7 years, the largest single deduction in this block.
              if (DataBank.GetInt32("Stroke") == 0)
              {
                lifeExp -= 7;
                Dbg.AppendText("Stroke = yes    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                Dbg.AppendText("Stroke = no    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // 0 costs 4 years; any other value, such as the default 1, costs nothing.
              if (DataBank.GetInt32("Suntan") == 0)
              {
                lifeExp -= 4;
                Dbg.AppendText("Suntan = yes    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else
              {
                Dbg.AppendText("Suntan = no    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }

              // Cancer history is summed apart from lifeExp so that it can be capped: each parent
              // counts 2 and each other relative 1, for at most 10 before the cap. For example,
              // mother, father and an aunt give 5, which is cut to 4. The log lines in this block
              // show lifeExp before the total is subtracted.
              int CancerYears = 0;
              if (DataBank.GetBoolean("CMother"))
              {
                CancerYears += 2;
                Dbg.AppendText("Cancer Mother = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("CMGMother"))
              {
                CancerYears += 1;
                Dbg.AppendText("Cancer Maternal Grandmother = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("CMGFather"))
              {
                CancerYears += 1;
                Dbg.AppendText("Cancer Maternal Grandfather = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("CFather"))
              {
                CancerYears += 2;
                Dbg.AppendText("Cancer Father = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("CPGMother"))
              {
                CancerYears += 1;
                Dbg.AppendText("Cancer Paternal Grandmother = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("CPGFather"))
              {
                CancerYears += 1;
                Dbg.AppendText("Cancer Paternal Grandfather = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("CAunt"))
              {
                CancerYears += 1;
                Dbg.AppendText("Cancer Aunt = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("CUncle"))
              {
                CancerYears += 1;
                Dbg.AppendText("Cancer Uncle = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // The cap limits the whole cancer block to a 4-year deduction, however many
              // relatives are flagged.
              if (CancerYears > 4)
                CancerYears = 4;
              lifeExp -= CancerYears;

              // Depression history uses the same weights and the same cap of 4 as the cancer
              // block, and its log lines likewise show lifeExp before the deduction.
              int DepressionYears = 0;
              if (DataBank.GetBoolean("DMother"))
              {
                DepressionYears += 2;
                Dbg.AppendText("Depression Mother = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("DMGMother"))
              {
                DepressionYears += 1;
                Dbg.AppendText("Depression Maternal Grandmother = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("DMGFather"))
              {
                DepressionYears += 1;
                Dbg.AppendText("Depression Maternal Grandfather = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("DFather"))
              {
                DepressionYears += 2;
                Dbg.AppendText("Depression Father = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("DPGMother"))
              {
                DepressionYears += 1;
                Dbg.AppendText("Depression Paternal Grandmother = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("DPGFather"))
              {
                DepressionYears += 1;
                Dbg.AppendText("Depression Paternal Grandfather = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("DAunt"))
              {
                DepressionYears += 1;
                Dbg.AppendText("Depression Aunt = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DataBank.GetBoolean("DUncle"))
              {
                DepressionYears += 1;
                Dbg.AppendText("Depression Uncle = true    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              if (DepressionYears > 4)
                DepressionYears = 4;
              lifeExp -= DepressionYears;

              // The final value is held within 74 to 115, so a computed 70 is reported as 74 and a
              // computed 120 as 115.
              if (lifeExp < 74)
              {
                lifeExp = 74;
                Dbg.AppendText("Adjusted to Minimum:    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              else if (lifeExp > 115)
              {
                lifeExp = 115;
                Dbg.AppendText("Adjusted to Maximum:    Life Expectancy = " + lifeExp.ToString());
                Dbg.EndOfLine();
              }
              // This runs only if every step above succeeded. If any step throws, the catch skips
              // it and LifeExpCalcAge keeps whatever value it already held, such as the one Enter
              // stored.
              DataBank["LifeExpCalcAge"] = TextForm.SetInteger(lifeExp);
            }
            catch (Exception E)
            {
              // Only the message is logged, and the exception is not rethrown, so End returns
              // normally even when scoring fails.
              Dbg.Exception(E.Message);
            }
            Dbg.EndOfData();
            break;
          }

        default:
          // Any Action other than "Enter" or "End" ends here, after the client age and sex have
          // already been read.
          throw new Exception("Unknown action \"" + Action + "\"");
      }
    }

    /// <summary>
    /// Returns the age at which the running sum of the table's rates, starting from the client's
    /// current age, first reaches 500. Both Enter and End use it as their starting point.
    /// </summary>
    private int CalcLifeExp(int client_sex, int client_age)
    {
      Rate R = new Rate();
      ResLoad RL = new ResLoad();

      // The rate table is loaded and parsed again on each call, from the resource named by RPath
      // plus a fixed name, with "Rate" passed to MarkupIn.
      R.MarkupIn(RL.LoadString(RPath + "DALRATRALifeExp.NETRes|Annuity2000.xml"), "Rate");

      string[] TableSex = new string[] { "Male", "Female" };
      // A client_sex of 0 selects the Male table and 1 the Female table; any other value throws
      // IndexOutOfRangeException before any rate is read.
      string TableName = "Ann2k" + TableSex[client_sex];

      decimal RateTotal = 0.0M;
      // Age starts one below the client's age because the loop increments before reading, so the
      // first rate added is the one for client_age itself.
      int Age = client_age - 1;
      // The loop stops at the first age where the total is at least 500 and returns that age. For
      // example, if the rates for ages 40, 41 and 42 were 200, 200 and 150, the totals would run
      // 200, 400 and 550, and 42 would be returned. If the first rate alone reached 500,
      // client_age itself would be returned.
      while (RateTotal < 500.0M)
      {
        Age++;
        RateTotal += R.GetRate(TableName, Age);
      }

      return Age;
    }
  }
}
