using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Library;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The presentations (FormShow, PreShow) and the external modules they call through
	/// ExternalLoad: LifeExpQuiz with the Annuity 2000 table of DALRATRALifeExp.NETRes, Risk;
	/// the first-run package StartUp. The modules run as the shows run them: loaded by
	/// name from the program's folder, on the show's data bank, with the show's action words.
	/// </summary>
	public class PresentationTests
	{
		// The answers a quiz page leaves in the bank: radio buttons the index of the line,
		// check boxes true or false, number boxes a decimal.
		static Packet Quiz(int age, int sex)
		{
			Bin.Enter();
			var bank = new Packet();
			bank["ClientName"] = "John Smith";
			bank["ClientAge"] = age;
			bank["ClientSex"] = sex;
			ExternalLoad.Invoke(string.Empty, "LifeExpQuiz", bank, "Enter");
			return bank;
		}

		[Fact]
		public void LifeExpQuizScoresKnownAnswers()
		{
			Packet bank = Quiz(65, 0);
			// Before the answers: the first age at which the Annuity 2000 male rates from 65 on
			// add up to 500 per 1000.
			Assert.Equal(85, bank.GetInt32("LifeExpCalcAge"));
			Assert.Equal("Male", bank.GetString("MySex"));

			bank["Mother"] = true;        // +2
			bank["Father"] = true;        // +2
			bank["Exercise"] = 0;         // +4
			bank["Aerobic"] = 0;          // +3
			bank["Diet"] = 0;             // +2
			bank["Alcohol"] = 2;          // none: 0
			bank["Coffee"] = 1;           // 0
			bank["Tea"] = 0;              // +2
			bank["Weight"] = 160m;        // 5 ft 10 in: BMI 22.96, 0
			bank["CMother"] = true;       // cancer 2
			bank["CAunt"] = true;         // and 1: -3
			// The defaults of the rest: seat belt +1, stress managed +4, blood pressure +4,
			// cholesterol +4.
			ExternalLoad.Invoke(string.Empty, "LifeExpQuiz", bank, "End");

			Assert.Equal(85 + 25, bank.GetInt32("LifeExpCalcAge"));
		}

		[Fact]
		public void LifeExpQuizKeepsTheAgeFrom74To115()
		{
			Packet best = Quiz(65, 1);
			Assert.Equal(88, best.GetInt32("LifeExpCalcAge"));
			foreach (string relative in new[] { "Mother", "Father", "MGMother", "MGFather", "PGMother", "PGFather" })
				best[relative] = true;
			best["Exercise"] = 0; best["Aerobic"] = 0; best["Diet"] = 0; best["Tea"] = 0; best["Coffee"] = 1;
			best["Weight"] = 150m;
			ExternalLoad.Invoke(string.Empty, "LifeExpQuiz", best, "End");
			Assert.Equal(115, best.GetInt32("LifeExpCalcAge"));   // 88 + 33

			Packet worst = Quiz(65, 0);
			worst["Alone"] = 0; worst["Smoker"] = 0; worst["Smoke"] = 0; worst["Alcohol"] = 0;
			worst["Driving"] = 3; worst["Seatbelt"] = 1; worst["Stress"] = 1; worst["BPressure"] = 2;
			worst["Cholesterol"] = 2; worst["Sleep"] = 1; worst["Stroke"] = 0; worst["Suntan"] = 0;
			worst["Weight"] = 300m;
			foreach (string relative in new[] { "Mother", "Father", "MGMother", "MGFather", "PGMother", "PGFather", "Aunt", "Uncle" })
			{
				worst["C" + relative] = true;
				worst["D" + relative] = true;
			}
			ExternalLoad.Invoke(string.Empty, "LifeExpQuiz", worst, "End");
			Assert.Equal(74, worst.GetInt32("LifeExpCalcAge"));
		}

		[Fact]
		public void LifeExpQuizOutsideTheTableFailsThroughTheLoader()
		{
			Bin.Enter();
			var bank = new Packet();
			bank["ClientAge"] = 2;     // the table starts at age 5
			bank["ClientSex"] = 0;
			Exception e = Assert.Throws<Exception>(() => ExternalLoad.Invoke(string.Empty, "LifeExpQuiz", bank, "Enter"));
			Assert.StartsWith("ExternalLoad.Invoke - Error in class \"LifeExpQuiz\"", e.Message);
			Assert.Contains("outside rate table \"Ann2kMale\"", e.Message);
			Assert.False(bank.TestValue("LifeExpCalcAge"));
		}

		[Theory]
		// Age 40 and the answers "Enter" fills in: 7+10+5+6+5+3+1+1+2+10.
		[InlineData(40, null, 50, 3, "Balanced")]
		// Every answer at its boldest.
		[InlineData(30, new[] { 4, 2, 2, 2, 0, 0, 3, 0, 4 }, 100, 5, "Aggressive")]
		// Every answer at its most careful: the total goes below zero.
		[InlineData(70, new[] { 0, 4, 0, 1, 3, 2, 0, 2, 0 }, -7, 1, "Conservative")]
		// The bound between the first two levels: 4+3+1+1+5-5+1+1+2+1, then one more.
		[InlineData(60, new[] { 1, 3, 0, 0, 3, 2, 0, 2, 0 }, 14, 1, "Conservative")]
		[InlineData(60, new[] { 2, 3, 0, 0, 3, 2, 0, 2, 0 }, 15, 2, "Cautious")]
		public void RiskScoresAnswersIntoAProfile(int age, int[] answers, int score, int level, string profile)
		{
			Bin.Enter();
			var bank = new Packet();
			bank["ClientAge"] = age;
			string[] names = { "Withdraw", "Income", "Down", "Diversify", "StockFund", "Bond", "Treasure", "Game", "Stream" };
			if (answers != null)
				for (int i = 0; i < names.Length; i++)
					bank[names[i]] = answers[i];
			ExternalLoad.Invoke(string.Empty, "Risk", bank, "Enter");
			ExternalLoad.Invoke(string.Empty, "Risk", bank, "End");

			Assert.Equal(score, bank.GetInt32("MyScore"));
			Assert.Equal(level, bank.GetInt32("MyLevel"));
			Assert.Equal(profile, bank.GetString("MyProfile"));
		}

		[Fact]
		public void ModuleThatIsNoExternalIsRefused()
		{
			Bin.Enter();
			// RMDCalc.DLL holds RMDCalc.RMDCalc, a calculation plug-in, not an external module.
			Exception e = Assert.Throws<Exception>(() => ExternalLoad.Invoke(string.Empty, "RMDCalc", new Packet(), "Enter"));
			Assert.Equal("ExternalLoad.Invoke - Class \"RMDCalc\" was not derived from Library.External", e.Message);
		}

		static List<PreFrame> Frames(PreShow show)
		{
			var list = new List<PreFrame>();
			foreach (PreSlide slide in show.List)
				foreach (PreFrame frame in slide.List)
					list.Add(frame);
			return list;
		}

		static string Variable(PreFrame frame)
		{
			FieldInfo f = frame.GetType().GetField("Variable");
			return f == null ? null : (string)f.GetValue(frame);
		}

		[Fact]
		public void PresentationIsWrittenAndReadBack()
		{
			Bin.Enter();
			var show = new PreShow();
			show.FileIn("Risk.NETPresent");
			Assert.Equal("Risk Tolerance", show.Title);
			Assert.Equal("Risk|Enter", show.ExtEnter);
			Assert.Equal("Risk|End", show.GetSlide("Choices").ExtExit);

			string temp = Path.GetTempFileName();
			try
			{
				show.FileOut(temp);
				var again = new PreShow();
				again.FileIn(temp);

				Assert.Equal(show.Title, again.Title);
				Assert.Equal(show.ExtEnter, again.ExtEnter);
				Assert.Equal(show.List.Count, again.List.Count);
				for (int i = 0; i < show.List.Count; i++)
				{
					PreSlide a = (PreSlide)show.List[i], b = (PreSlide)again.List[i];
					Assert.Equal(a.Name, b.Name);
					Assert.Equal(a.ExtExit, b.ExtExit);
					Assert.Equal(a.ColorTo.ToArgb(), b.ColorTo.ToArgb());
					Assert.Equal(a.List.Count, b.List.Count);
					for (int j = 0; j < a.List.Count; j++)
					{
						PreFrame fa = (PreFrame)a.List[j], fb = (PreFrame)b.List[j];
						Assert.Equal(fa.Type, fb.Type);
						Assert.Equal(fa.Area, fb.Area);
						Assert.Equal(fa.Stamp, fb.Stamp);
						Assert.Equal(Variable(fa), Variable(fb));
					}
				}
				PreFrameRadio radio = (PreFrameRadio)again.GetSlide("Time").List.Find(typeof(PreFrameRadio));
				Assert.Equal("Withdraw", radio.Variable);
				Assert.Equal(5, radio.Text.Split('\r').Length);
			}
			finally
			{
				File.Delete(temp);
			}
		}

		[Fact]
		public void ShowOfANewerVersionIsRefused()
		{
			Bin.Enter();
			string temp = Path.GetTempFileName();
			try
			{
				File.Copy("Risk.NETPresent", temp, true);
				byte[] b = File.ReadAllBytes(temp);
				int at = HeadLength(temp);
				b[at] = 9;                    // the show's version byte, after the file head
				File.WriteAllBytes(temp, b);
				Exception e = Assert.Throws<Exception>(() => new PreShow().FileIn(temp));
				Assert.Equal("Library.PreShow.FileIn - Updated version required", e.Message);
			}
			finally
			{
				File.Delete(temp);
			}
		}

		static int HeadLength(string fname)
		{
			using (var f = new FileStream(fname, FileMode.Open, FileAccess.Read))
			{
				new PreHead().Test(f);
				return (int)f.Position;
			}
		}

		[Fact]
		public void QuizPagesAreBoundToTheQuizVariables()
		{
			Bin.Enter();
			var show = new PreShow();
			show.FileIn("LifeExpQuiz.NETPresent");
			Assert.Equal("LifeExpQuiz|Enter", show.ExtEnter);
			var bound = new HashSet<string>();
			foreach (PreFrame frame in Frames(show))
				if (Variable(frame) != null) bound.Add(Variable(frame));
			string[] answers = { "Mother", "MGMother", "MGFather", "Father", "PGMother", "PGFather", "Alone",
				"Exercise", "Aerobic", "Diet", "Smoker", "Smoke", "Alcohol", "Driving", "Seatbelt", "Stress",
				"BPressure", "Cholesterol", "Sleep", "Coffee", "Tea", "Stroke", "Suntan", "HFeet", "HInches",
				"Weight" };
			foreach (string answer in answers)
				Assert.Contains(answer, bound);
			foreach (string relative in new[] { "Mother", "Father", "MGMother", "MGFather", "PGMother", "PGFather", "Aunt", "Uncle" })
			{
				Assert.Contains("C" + relative, bound);
				Assert.Contains("D" + relative, bound);
			}
			// The last question page scores the answers; the page after it shows the age.
			PreSlide last = (PreSlide)show.List[show.List.Count - 1];
			Assert.Equal("LifeExpQuiz|End", ((PreSlide)show.List[show.List.Count - 2]).ExtExit);
			bool shown = false;
			foreach (PreFrame frame in last.List)
				if (frame is PreFrameText && ((PreFrameText)frame).Text.Contains("{LifeExpCalcAge}")) shown = true;
			Assert.True(shown);
		}

		[Fact]
		public void CaseShowsUseTheFiguresStretchConceptSets()
		{
			Bin.Enter();
			var bank = new Packet();
			bank["ClientName"] = "Walter Case";      // the case: person, input and output data
			bank["AgentName"] = "Ann Advisor";
			bank["DateIll"] = new DateTime(2025, 3, 1);
			bank["ClientBegBalance"] = 500000m;
			bank["AccountRate"] = 5m;
			bank["UseSpouse"] = true;
			for (int i = 0; i < 4; i++)
			{
				var u = new Packet();
				u["NameFirst"] = "Child" + i;
				bank["UltimateIn", i] = u;
				bank["UltimateOut", i] = new Packet();
			}
			ExternalLoad.Invoke(string.Empty, "StretchConcept", bank, "Setup");
			Assert.Equal("$500,000", bank.GetString("CBegBalance"));
			Assert.Equal("5.00%", bank.GetString("xxx"));

			foreach (string name in new[] { "StretchConcept.NETPresent", "Stretch_LeastFavoriteUncle.NETPresent" })
			{
				var show = new PreShow();
				show.FileIn(name);
				Assert.Equal("StretchConcept|Setup", show.ExtEnter);
				int shown = 0;
				foreach (PreFrame frame in Frames(show))
				{
					PreFrameText text = frame as PreFrameText;
					if (text == null) continue;
					foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(text.Text, @"\{(\w+)\}"))
					{
						Assert.True(bank.TestValue(m.Groups[1].Value), name + " shows {" + m.Groups[1].Value + "}, which the case does not have");
						shown++;
					}
				}
				Assert.True(shown > 10);
			}
		}

		/// <summary>
		/// Plays a show in FormShow as a user does, pressing Enter on each page once it has come
		/// in (its transition and frames drawn), and returns how the show closed. `end`, if given,
		/// is done on the last page instead of Enter.
		/// </summary>
		static DialogResult Play(FormShow form, List<string> messages, Action end = null)
		{
			int pages = 0;
			Timer anim = (Timer)typeof(FormShow).GetField("TimerAnim", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
			EventHandler idle = delegate(object sender, EventArgs e)
			{
				if (anim.Enabled) return;
				foreach (Form f in Application.OpenForms)
				{
					if (f != form && f.Visible && f.GetType().Name.IndexOf("MessageBox", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						messages.Add(f.Text);
						f.DialogResult = DialogResult.OK;
						return;
					}
				}
				if (!form.Visible || ++pages > 200) return;
				if (end != null && form.GetStackCount() == form.TheShow.List.Count) { end(); return; }
				MethodInfo key = typeof(FormShow).GetMethod("FormShow_KeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
				key.Invoke(form, new object[] { form, new KeyEventArgs(Keys.Enter) });
			};
			Application.Idle += idle;
			try
			{
				return form.DoShow(null);
			}
			finally
			{
				Application.Idle -= idle;
			}
		}

		[Fact]
		public void QuizPlayedToTheEndGivesTheAge()
		{
			Bin.Enter();
			var form = new FormShow();
			form.TheShow.FileIn("LifeExpQuiz.NETPresent");
			form.DataBank["ClientName"] = "Mary Smith";
			form.DataBank["ClientAge"] = 65;
			form.DataBank["ClientSex"] = 1;
			form.DataBank["Tea"] = 0;     // an answer given before: the page shows it, "Enter" keeps it
			var messages = new List<string>();

			DialogResult r = Play(form, messages);

			Assert.Empty(messages);
			Assert.Equal(DialogResult.OK, r);
			// Every page was visited, and the radio buttons put back the index Enter had set.
			Assert.Equal(form.TheShow.List.Count, form.GetStackCount());
			Assert.Equal(4, form.DataBank.GetInt32("Driving"));
			// 88, with the defaults (+5) and tea (+2).
			Assert.Equal(95, form.DataBank.GetInt32("LifeExpCalcAge"));

			// A page's array variable is read and set at its index.
			form.DataBank["Ages", 0] = 60;
			form.DataBank["Ages", 1] = 62;
			Assert.Equal(62, form.TheShow.GetObject("Ages[1]"));
			form.TheShow.SetObject("Ages[ 1 ]", 64);
			Assert.Equal(64, form.DataBank.GetInt32("Ages", 1));
			Assert.Equal(60, form.DataBank.GetInt32("Ages", 0));
		}

		[Fact]
		public void ShowEndedFromItsMenuStillPaintsAsItCloses()
		{
			Bin.Enter();
			var form = new FormShow();
			form.TheShow.FileIn(Path.Combine("Help", "Tutor_Stretch.NETPresent"));
			var messages = new List<string>();
			Exception error = null;

			// Next on the menu of the last page ends the show; the panel is then painted again, as
			// the menu's DoEvents has it, while the show closes.
			DialogResult r = Play(form, messages, delegate
			{
				DialogDriver.Call(form, "MenuNext", null, EventArgs.Empty);
				using (var b = new System.Drawing.Bitmap(8, 8))
				using (var g = System.Drawing.Graphics.FromImage(b))
				{
					try { DialogDriver.Call(form, "PanelShow_Paint", null, new PaintEventArgs(g, System.Drawing.Rectangle.Empty)); }
					catch (Exception v) { error = v; }
				}
			});

			Assert.Null(error);
			Assert.Empty(messages);
			Assert.Equal(DialogResult.OK, r);
		}

		// A graph frame with no graph yet paints its placeholder even in a small preview.
		[Fact]
		public void GraphFramePaintsInASmallPreview()
		{
			var frame = new PreFrameGraph();
			frame.Area = new System.Drawing.Rectangle(0, 0, 1000, 100);
			using (var b = new System.Drawing.Bitmap(160, 120))
			using (var g = System.Drawing.Graphics.FromImage(b))
				Assert.True(frame.Paint(g, b.Size, 0));
		}

		[Fact]
		public void StartUpRunsOnceAndRemovesItsPackage()
		{
			Bin.Enter();
			string dir = Path.Combine(Path.GetTempPath(), "StartUpTest" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(dir);
			var info = new Packet();
			info["ServiceGate"] = "PresentationTests";
			info["UpdateBuild"] = "StartUp" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string folder = WorkPath.FolderBuild(WorkPathType.Committed, info.GetString("ServiceGate"), info.GetString("UpdateBuild"));
			try
			{
				File.Copy("StartUp.NETRes", dir + "StartUp.NETRes");

				Assert.True(StartUp.Run(null, dir, info, new InitFile()));
				Assert.False(File.Exists(dir + "StartUp.NETRes"));
				Assert.True(File.Exists(folder + "ReadMe.txt"));
				var init = new InitFile();
				init.FileLoad(folder + "StartUp.Init");
				Assert.Equal(info.GetString("UpdateBuild"), init.GetString("Build"));

				var stats = new StartUpStat();
				StartUp.StatGet(info.GetString("ServiceGate"), info.GetString("UpdateBuild"), stats);
				Assert.Equal(1, stats.RunCount);

				// The next start finds no package: nothing runs, the start is only counted.
				Assert.False(StartUp.Run(null, dir, info, new InitFile()));
				StartUp.StatGet(info.GetString("ServiceGate"), info.GetString("UpdateBuild"), stats);
				Assert.Equal(2, stats.RunCount);
			}
			finally
			{
				Directory.Delete(dir, true);
				if (Directory.Exists(folder)) Directory.Delete(folder, true);
				var key = new WorkRegKey(WorkRegType.System, WorkRegMode.Write);
				if (WorkReg.KeyBuild(key, info.GetString("ServiceGate"), info.GetString("UpdateBuild")))
					key.Close(true);
			}
		}
	}

	static class FrameListExtension
	{
		public static object Find(this System.Collections.ArrayList list, Type type)
		{
			foreach (object o in list)
				if (type.IsInstanceOfType(o)) return o;
			return null;
		}
	}
}
