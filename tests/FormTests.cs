using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Library;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Answers the program's modal dialogs from the message loop, the way a user would: each form
	/// of a named class gets its action once, when it first shows; message boxes are closed and
	/// their captions kept.
	/// </summary>
	internal sealed class DialogDriver : IDisposable
	{
		readonly Dictionary<string, Action<Form>> actions = new Dictionary<string, Action<Form>>();
		readonly HashSet<Form> done = new HashSet<Form>();
		public readonly List<string> Messages = new List<string>();
		public Exception Failure;

		// A dialog still up after this long is closed (Cancel) and the test fails, rather than
		// waiting for ever.
		readonly Timer watchdog = new Timer { Interval = 30000 };

		// Only the forms of the test's own thread are answered: tests of other classes may run
		// beside it.
		readonly System.Threading.Thread thread = System.Threading.Thread.CurrentThread;

		public DialogDriver()
		{
			Application.Idle += OnIdle;
			watchdog.Tick += OnWatchdog;
			watchdog.Start();
		}

		void OnWatchdog(object sender, EventArgs e)
		{
			foreach (Form f in Mine())
			{
				if (Failure == null) Failure = new TimeoutException(f.GetType().Name + " \"" + f.Text + "\" stayed open");
				f.DialogResult = DialogResult.Cancel;
			}
		}

		public DialogDriver On(string class_name, Action<Form> action)
		{
			actions[class_name] = action;
			return this;
		}

		List<Form> Mine()
		{
			var open = new List<Form>();
			if (System.Threading.Thread.CurrentThread == thread)
				foreach (Form f in Application.OpenForms) if (f.Visible && !f.InvokeRequired) open.Add(f);
			return open;
		}

		void OnIdle(object sender, EventArgs e)
		{
			foreach (Form f in Mine())
			{
				if (done.Contains(f)) continue;
				string name = f.GetType().Name;
				if (name.IndexOf("MessageBox", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					done.Add(f);
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					Messages.Add(f.Text + (text != null ? ": " + text.GetValue(f) : string.Empty));
					f.DialogResult = DialogResult.OK;
					continue;
				}
				Action<Form> act;
				if (!actions.TryGetValue(name, out act)) continue;
				done.Add(f);
				try { act(f); }
				catch (Exception ex)
				{
					if (Failure == null) Failure = ex;
					f.DialogResult = DialogResult.Cancel;
				}
			}
		}

		public void Dispose()
		{
			watchdog.Stop();
			watchdog.Dispose();
			Application.Idle -= OnIdle;
			if (Failure != null) throw new Exception("A dialog action failed", Failure);
		}

		public static object Call(object target, string method, params object[] args)
		{
			MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}

		public static T Field<T>(object target, string field)
		{
			return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}
	}

	/// <summary>
	/// StretchForm run the way a host program runs it (ModStretch passes Prep, BaseFormLoad loads
	/// StretchForm.DLL): the host's case goes into the form's controls (PushData), is computed
	/// from them (DoValue: PullData, then StretchCalc with its life tables and tax) and comes back
	/// to the host on OK. The host asks for the module's own gate (GetUpdateLast 0): the activation
	/// dialog is answered and the service stand-in refuses it, as at any start; the tests begin
	/// behind the update gate, with the registry stamp an update leaves.
	/// </summary>
	[Collection("Dialogs")]
	public class FormTests
	{
		static Packet HostPerson()
		{
			var p = new Packet();
			p["AgentNameFirst"] = "Ann"; p["AgentNameLast"] = "Advisor"; p["AgentName"] = "Ann Advisor";
			p["AgentAgency"] = "Planning Co."; p["AgentStateCode"] = "CA";
			p["ClientNameFirst"] = "John"; p["ClientNameLast"] = "Smith";
			p["ClientName"] = "John Smith"; p["ClientNameReverse"] = "Smith, John";
			p["ClientStateCode"] = "NY"; p["ClientAge"] = 62; p["ClientSex"] = 0;
			return p;
		}

		static Packet Beneficiary(string first, string last, int age, decimal share)
		{
			var u = new Packet();
			u["NameFirst"] = first; u["NameLast"] = last;
			u["Name"] = first + " " + last; u["NameReverse"] = last + ", " + first;
			u["Age"] = age; u["Sex"] = 1; u["Growth"] = 3.00m; u["Disburse"] = share;
			return u;
		}

		static Packet HostCase(decimal second_share)
		{
			var d = new Packet();
			d["HasSpouse"] = true;
			d["SpouseNameFirst"] = "Mary"; d["SpouseNameLast"] = "Smith"; d["SpouseAge"] = 58; d["SpouseSex"] = 1;
			d["SpouseGrowth"] = 3.00m; d["SpouseAgeDeath"] = 88;
			d["UltimateIn", 0] = Beneficiary("Ann", "Smith", 30, 60.00m);
			d["UltimateIn", 1] = Beneficiary("Bob", "Smith", 27, second_share);
			d["AccountType"] = 0; d["ProductType"] = 0;
			d["AccountValue"] = 250000m; d["AccountRate"] = 5.00m; d["AccountGuarantee"] = 3.00m;
			d["ClientAgeDeath"] = 85;
			return d;
		}

		/// <summary>
		/// Runs StretchForm in the host's mode; while it is up, `during` gets the form, then the
		/// form closes with `close`.
		/// </summary>
		static DialogResult RunHosted(Packet person, Packet data_in, Packet data_out, Action<Form> during, DialogResult close, DialogDriver driver, BaseFormMode mode = BaseFormMode.Prep)
		{
			Bin.Enter();
			AppUpdate.LastSet("SSL", "SSL_Stretch", DateTime.Now.Ticks);
			driver.On("CredentialForm", delegate(Form f)
			{
				DialogDriver.Field<TextBox>(f, "TextAgentNameFirst").Text = "Ann";
				DialogDriver.Field<TextBox>(f, "TextAgentNameLast").Text = "Advisor";
				DialogDriver.Field<TextBox>(f, "TextAgentPhone").Text = "2125551212";
				DialogDriver.Field<TextBox>(f, "TextAgentEMail").Text = "ann@example.com";
				f.DialogResult = DialogResult.OK;
			});
			driver.On("FormCredErrMessage", delegate(Form f) { f.DialogResult = DialogResult.OK; });
			driver.On("StretchForm", delegate(Form f)
			{
				try { during(f); }
				finally { f.DialogResult = close; }
			});
			CallbackBaseFormAction host = delegate(string command)
			{
				switch (command)
				{
				case "GetUpdateLast": return 0L;      // the module runs its credential check and update test
				case "NoDescription": return true;    // and keeps no description
				case "GetFontSize":   return 0;
				}
				return null;
			};
			using (var owner = new Form())
			{
				return BaseFormLoad.Invoke(string.Empty, "StretchForm", owner, mode,
					new Packet(), person, data_in, data_out, new Packet(), new Canvas(), new ArrayList(),
					null, null, null, host);
			}
		}

		[Fact]
		public void HostCaseIsComputedAndComesBack()
		{
			Packet person = HostPerson(), data_in = HostCase(40.00m), data_out = new Packet();
			bool valued = false;
			Packet out_in_form = null;
			DialogResult r;
			using (var driver = new DialogDriver())
			{
				r = RunHosted(person, data_in, data_out, delegate(Form f)
				{
					valued = (bool)DialogDriver.Call(f, "DoValue");
					out_in_form = DialogDriver.Field<Packet>(f, "DataOut");
				}, DialogResult.OK, driver);
				Assert.Empty(driver.Messages);
			}

			Assert.True(valued);
			Assert.Equal(DialogResult.OK, r);
			Assert.True(out_in_form.GetInt32("TotalYrs") > 0);
			// The host gets the computed case: the output, and the input as read from the controls.
			Assert.Equal(out_in_form.GetDecimal("TotalInc"), data_out.GetDecimal("TotalInc"));
			Assert.True(data_out.GetDecimal("TotalInc") > 0m);
			Assert.Contains("Client", data_out.GetString("GraphList"));
			Assert.Equal(250000m, data_in.GetDecimal("AccountValue"));
			Assert.Equal(5.00m, data_in.GetDecimal("AccountRate"));
			Assert.Equal("Mary Smith", data_in.GetString("SpouseName"));
			Assert.Equal(2, data_in.SizeArray("UltimateIn"));
			Assert.Equal(40.00m, data_in.GetPacket("UltimateIn", 1).GetDecimal("Disburse"));
			Assert.Equal(85, data_in.GetInt32("ClientAgeDeath"));
			// The person stays the host's: this mode shows no advisor or client page to pull from.
			Assert.Equal("Smith, John", person.GetString("ClientNameReverse"));
		}

		[Fact]
		public void SharesNotTotalling100AreRefused()
		{
			Packet person = HostPerson(), data_in = HostCase(30.00m), data_out = new Packet();
			bool valued = true;
			string tab = null;
			DialogResult r;
			using (var driver = new DialogDriver())
			{
				r = RunHosted(person, data_in, data_out, delegate(Form f)
				{
					valued = (bool)DialogDriver.Call(f, "DoValue");
					tab = DialogDriver.Field<TabControl>(f, "TabMain").SelectedTab.Name;
				}, DialogResult.Cancel, driver);
				Assert.Equal(new[] { "Error: The disbursal percentage for the ultimate beneficiaries must total 100%" }, driver.Messages.ToArray());
			}

			Assert.False(valued);
			Assert.Equal("PageBeneficiaries", tab);
			Assert.Equal(DialogResult.Cancel, r);
			// Cancel leaves the host's packets as they were.
			Assert.Equal(30.00m, data_in.GetPacket("UltimateIn", 1).GetDecimal("Disburse"));
			Assert.False(data_out.TestValue("TotalInc"));
		}

		/// <summary>
		/// The launcher's mode takes OK and Cancel off the form: Enter in a text box leaves the form
		/// open. The first-run package is set aside, as after a first start.
		/// </summary>
		[Fact]
		public void EnterInTheLaunchersFormLeavesItOpen()
		{
			Bin.Enter();
			if (System.IO.File.Exists("StartUp.NETRes")) System.IO.File.Move("StartUp.NETRes", "StartUp.NETRes.aside");
			try
			{
				using (var driver = new DialogDriver())
					RunHosted(HostPerson(), HostCase(40.00m), new Packet(), delegate(Form f)
					{
						DialogDriver.Field<TextBox>(f, "TextClientNameFirst").Focus();
						DialogDriver.Call(f, "ProcessDialogKey", Keys.Return);
						Assert.True(f.Visible);
					}, DialogResult.Cancel, driver, BaseFormMode.Evaluate);
			}
			finally
			{
				if (System.IO.File.Exists("StartUp.NETRes.aside")) System.IO.File.Move("StartUp.NETRes.aside", "StartUp.NETRes");
			}
		}

		[Fact]
		public void AgeFollowsTheBirthdateWithinTheSchedules()
		{
			var age = new MyAge();
			DateTime today = DateTime.Today;
			// A birthday tomorrow is still to come: the age last birthday is one less, nearest one more.
			Assert.True(age.Changed(today.AddDays(1).AddYears(-60)));
			Assert.Equal(59, age.AgeLast);
			Assert.Equal(60, age.AgeNearest);
			// The schedules run to 115: an older client counts as 115, and says so.
			Assert.True(age.Changed(130));
			Assert.Equal(115, age.AgeLast);
			Assert.False(age.Changed(115));
		}
	}
}
