/*
 * Copies values between the form's controls and the data packets DataPerson, DataIn and
 * DataOptPrint, and keeps the graph and presentation selectors in step with that data. Pull
 * methods read the controls into a packet. When mute is false they throw Validation at the first
 * bad value. Push methods write a packet back into the controls, clamping numbers to fixed ranges.
 * PullDataIn reads ClientAge from DataPerson, so PullDataPerson must run first. The Resolve
 * methods enable or disable dependent controls, and PushDataIn calls them in an order that decides
 * which fields get values.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using Library;
namespace StretchForm
{	public partial class StretchForm : BaseForm
	{	
	/// <summary>
	/// Fills DataPerson only in Input or Output mode; any other mode returns without touching the
	/// packet. Every text value is trimmed, and the full agent name is built from the trimmed
	/// parts.
	/// </summary>
	private void PullDataPerson(bool mute)
		{	switch (Mode)
			{	default:		return;
				case BaseFormMode.Input:
				case BaseFormMode.Output:
					DataPerson.Reset();
					string name_first  = TextAgentNameFirst.Text.Trim();
					string name_middle = TextAgentNameMiddle.Text.Trim();
					string name_last   = TextAgentNameLast.Text.Trim();
					string name_full   = PersonName.NameFull(name_first,name_middle,name_last);
					DataPerson["AgentNameFirst"]   = name_first;
					DataPerson["AgentNameMiddle"]  = name_middle;
					DataPerson["AgentNameLast"]    = name_last;
					DataPerson["AgentName"]        = name_full;
					DataPerson["AgentTaxAdvisor"]  = CheckTaxAdvisor.Checked;
					DataPerson["AgentAgency"]      = TextAgentAgency.Text.Trim();
					DataPerson["AgentAddress"]     = TextAgentAddress.Text.Trim();
					DataPerson["AgentCity"]        = TextAgentCity.Text.Trim();
					// Each state drop-down stores its StateItem, so both the code and the display
					// name come from that one selected item.
					StateItem my_item = (StateItem)DropAgentState.SelectedItem;
					DataPerson["AgentStateCode"]   = my_item.StateCode;
					DataPerson["AgentStateName"]   = my_item.StateName;
					DataPerson["AgentZip"]         = TextAgentZip.Text.Trim();
					DataPerson["AgentPhone"]       = TextAgentPhone.Text.Trim();
					DataPerson["AgentEMail"]       = TextAgentEMail.Text.Trim();
					DataPerson["AgentLicense"]     = TextAgentLicense.Text.Trim();
					// Broker keys are written only while GroupBroker is enabled. ResolveBroker
					// disables it for a tax advisor, so an advisor's packet carries no broker
					// keys.
					if (GroupBroker.Enabled)
					{	DataPerson["BrokerName"]      = TextBrokerName.Text.Trim();
						DataPerson["BrokerAddress"]   = TextBrokerAddress.Text.Trim();
						DataPerson["BrokerCity"]      = TextBrokerCity.Text.Trim();
						my_item = (StateItem)DropBrokerState.SelectedItem;
						DataPerson["BrokerStateCode"] = my_item.StateCode;
						DataPerson["BrokerStateName"] = my_item.StateName;
						DataPerson["BrokerZip"]       = TextBrokerZip.Text.Trim();
						DataPerson["BrokerPhone"]     = TextBrokerPhone.Text.Trim();
					}
					name_first  = TextClientNameFirst.Text.Trim();
					name_middle = TextClientNameMiddle.Text.Trim();
					name_last   = TextClientNameLast.Text.Trim();
					name_full   = PersonName.NameFull(name_first,name_middle,name_last);
					// Only the client gets a reversed-order name as well as the normal full name;
					// the agent does not.
					string name_rotate = PersonName.NameFullReverse(name_first,name_middle,name_last);
					DataPerson["ClientNameFirst"]   = name_first;
					DataPerson["ClientNameMiddle"]  = name_middle;
					DataPerson["ClientNameLast"]    = name_last;
					DataPerson["ClientName"]        = name_full;
					DataPerson["ClientNameReverse"] = name_rotate;
					DataPerson["ClientAddress"]     = TextClientAddress.Text.Trim();
					DataPerson["ClientCity"]        = TextClientCity.Text.Trim();
					my_item = (StateItem)DropClientState.SelectedItem;
					DataPerson["ClientStateCode"]   = my_item.StateCode;
					DataPerson["ClientStateName"]   = my_item.StateName;
					DataPerson["ClientZip"]         = TextClientZip.Text.Trim();
					DataPerson["ClientPhone"]       = TextClientPhone.Text.Trim();
					DataPerson["ClientEMail"]       = TextClientEMail.Text.Trim();
					// ClientDOB is stored only when its checkbox is ticked, so readers must test
					// for the key. ClientAge is stored in every case.
					if (CheckClientDOB.Checked) DataPerson["ClientDOB"] = DateClientDOB.Value;
					DataPerson["ClientAge"]   = TextForm.GetInt32(TextClientAge.Text);
					// Sex is stored as 0 for male and 1 for anything else.
					if (RadioClientSexMale.Checked) DataPerson["ClientSex"] = 0;
					else                            DataPerson["ClientSex"] = 1;
					// The client notes field is stored as UTF-8 bytes, not as a string.
					UTF8Encoding enc = new UTF8Encoding();
					DataPerson["Notes"] = enc.GetBytes(client_notes);				
					return;
			}
		}
		
		/// <summary>
		/// Fills the controls from DataIn. Order matters: ResolveHasSpouse runs after the checkbox
		/// is set. The account type is resolved before the product type because ResolveAccountType
		/// can disable the product radios. The product type is resolved before the guarantee and
		/// bonus are written, because those are filled only while enabled.
		/// </summary>
		private void PushDataIn()
		{	int i;
		
			bool my_has = DataIn.GetBoolean("HasSpouse");
			CheckHasSpouse.Checked = my_has;
			ResolveHasSpouse();
			if (my_has)
			{	TextSpouseNameFirst.Text  = DataIn.GetString("SpouseNameFirst");
				TextSpouseNameMiddle.Text = DataIn.GetString("SpouseNameMiddle");
				TextSpouseNameLast.Text   = DataIn.GetString("SpouseNameLast");
				// A stored DOB wins. Otherwise the age is capped at 99 (a stored 104 shows as 99),
				// the date defaults to today and the DOB checkbox is cleared.
				if (DataIn.TestValue("SpouseDOB"))
				{	DateSpouseDOB.Value            = DataIn.GetDateTime("SpouseDOB");
					CheckSpouseDOB.Checked         = true;
				}
				else
				{	int my_spouse_age1 = Math.Min(99,DataIn.GetInt32("SpouseAge"));
					TextSpouseAge.Text             = TextForm.SetInteger(my_spouse_age1);
					DateSpouseDOB.Value            = DateTime.Today;
					CheckSpouseDOB.Checked         = false;
				}
				ResolveSpouseDOB();
				if (DataIn.GetInt32("SpouseSex") == 0)
				{	RadioSpouseSexMale.Checked = true;
				}
				else
				{	RadioSpouseSexFemale.Checked = true;
				}
				// The growth ceiling depends on CheckTaxAdvisor: 18% for an advisor, otherwise 8%,
				// with a floor of 0. For example, 12.5 becomes 8.00 for a non-advisor. That
				// checkbox therefore needs its state before this runs.
				if (CheckTaxAdvisor.Checked)
				{	TextSpouseGrowth.Text = TextForm.SetPercent(Math.Max(0.0m,Math.Min(18.00m,DataIn.GetDecimal("SpouseGrowth"))),2);
				}
				else
				{	TextSpouseGrowth.Text = TextForm.SetPercent(Math.Max(0.0m,Math.Min( 8.0m,DataIn.GetDecimal("SpouseGrowth"))),2);
				}
			}
			// The beneficiary list is rebuilt from the UltimateIn array. If the array is absent
			// the list stays empty, and it is still sorted and redrawn.
			list_ultimate.Clear();
			if (DataIn.TestArray("UltimateIn"))
			{	int count_ultimate = DataIn.SizeArray("UltimateIn");
				for (i = 0; i < count_ultimate; i++)
				{	list_ultimate.Add(DataIn.GetPacket("UltimateIn",i));
				}
			}
			UltimateSort(0);
			UltimateFill(0);
		
			// MD and MW are loaded only for ages from TheAge.AgeLast through 115 inclusive.
			// Entries below the current age keep whatever they held.
			int my_age  = TheAge.AgeLast;
			int my_stop = 115;
			// When IsRothIRA is present it takes precedence over AccountType: true selects type 1
			// and false selects type 0.
			if (DataIn.TestValue("IsRothIRA"))
			{	int my_id = 0;
				if (DataIn.GetBoolean("IsRothIRA")) my_id = 1;
				SetAccountType(my_id);
			}
			else
			{	SetAccountType(DataIn.GetInt32("AccountType"));
			}
			ResolveAccountType();
			SetProductType(DataIn.GetInt32("ProductType"));
			ResolveProductType();
			
			// A negative account value shows as 0, formatted as dollars with no decimals.
			TextAccountValue.Text    = TextForm.SetDollar(Math.Max(0.0m,DataIn.GetDecimal("AccountValue")),0);
			for (i = my_age; i <= my_stop; i++)
			{	MD[i] = DataIn.GetDecimal("MD",i);
				MW[i] = DataIn.GetDecimal("MW",i);
			}
			if (CheckTaxAdvisor.Checked)
			{	TextAccountRate.Text = TextForm.SetPercent(Math.Max(0.0m,Math.Min(18.00m,DataIn.GetDecimal("AccountRate"))),2);
			}
			else
			{	TextAccountRate.Text = TextForm.SetPercent(Math.Max(0.0m,Math.Min( 8.00m,DataIn.GetDecimal("AccountRate"))),2);
			}
			// Guarantee (0 to 4%) and bonus (0 to 20%) are written only when enabled, which
			// ResolveProductType allows just for product types 0 and 1.
			if (TextAccountGuarantee.Enabled)
			{	TextAccountGuarantee.Text = TextForm.SetPercent(Math.Max(0.0m,Math.Min(4.00m,DataIn.GetDecimal("AccountGuarantee"))),2);
			}
			if (TextAccountBonus.Enabled)
			{	TextAccountBonus.Text = TextForm.SetPercent(Math.Max(0.0m,Math.Min(20.00m,DataIn.GetDecimal("AccountBonus"))),2);
			}
			
			// The estate rate is held to 0 to 10%, and each death age to 0 to 115. The spouse's
			// death age is set only when there is a spouse.
			TextEstateValue.Text = TextForm.SetDollar(Math.Max(0.0m,DataIn.GetDecimal("EstateValue")),0);
			TextEstateRate.Text  = TextForm.SetPercent(Math.Max(0.0m,Math.Min(10.0m,DataIn.GetDecimal("EstateRate"))),2);
			TextClientDeath.Text = TextForm.SetInteger(Math.Max(0,Math.Min(115,DataIn.GetInt32("ClientAgeDeath"))));
			if (my_has) TextSpouseDeath.Text = TextForm.SetInteger(Math.Max(0,Math.Min(115,DataIn.GetInt32("SpouseAgeDeath"))));
			// These three packets are kept in fields untouched and written back unchanged by
			// PullDataIn.
			life_exp_client = DataIn.GetPacket("LifeExpClient");
			life_exp_spouse = DataIn.GetPacket("LifeExpSpouse");
			risk_present    = DataIn.GetPacket("RiskPresent");
			return;
		}
		
		/// <summary>
		/// Rebuilds DataIn from the controls. With mute false, the first failed check throws
		/// Validation naming the control to fix, which leaves DataIn only partly filled. With mute
		/// true, every check is skipped and values are stored as entered.
		/// </summary>
		private void PullDataIn(bool mute)
		{	int count,i,id;
			
			DataIn.Reset();
			// BetaRelease contents go in first, then the keys below are set.
			DataIn.Import(BetaRelease);
			DataIn["Debug"]           = Debug;
			DataIn["Version"]         = VNum;
			DateTime now = DateTime.Today;
			// DateTime.Today carries no time part, and the same value is used below for the
			// age-by-year checks.
			DataIn["DateIll"]         = now;
			bool my_has = CheckHasSpouse.Checked;
			DataIn["HasSpouse"]       = my_has;
			
			if (my_has)
			{	string spouse_first_name  = TextSpouseNameFirst.Text.Trim();
				string spouse_middle_name = TextSpouseNameMiddle.Text.Trim();
				string spouse_last_name   = TextSpouseNameLast.Text.Trim();
				// At least one of the three spouse name parts must be non-empty.
				if (spouse_first_name.Length == 0 && spouse_middle_name.Length == 0 && spouse_last_name.Length == 0 && !mute)
				{	throw new Validation("Enter the spouse beneficiary name.",TextSpouseNameFirst);
				}
				string spouse_name = PersonName.NameFull(spouse_first_name,spouse_middle_name,spouse_last_name);
				string name_spouseR = PersonName.NameFullReverse(spouse_first_name,spouse_middle_name,spouse_last_name);
				DataIn["SpouseNameFirst"]   = spouse_first_name;
				DataIn["SpouseNameMiddle"]  = spouse_middle_name;
				DataIn["SpouseNameLast"]    = spouse_last_name;
				DataIn["SpouseName"]        = spouse_name;
				DataIn["SpouseNameReverse"] = name_spouseR;
				if (CheckSpouseDOB.Checked) DataIn["SpouseDOB"] = DateSpouseDOB.Value;
				DataIn["SpouseAge"]       = TextForm.GetInt32(TextSpouseAge.Text);
				if (RadioSpouseSexMale.Checked)   DataIn["SpouseSex"] = 0;
				else                              DataIn["SpouseSex"] = 1;
				DataIn["SpouseGrowth"]    = TextForm.GetDecimal(TextSpouseGrowth.Text);
			}
			
			count = list_ultimate.Count;
			if (count == 0 && !mute) throw new Validation("Enter the ultimate beneficiaries.",PushUltAdd);
			// Beneficiaries may be no older than the younger of client and spouse. For example,
			// with client 70 and spouse 66, a beneficiary aged 68 is rejected. SpouseAge comes
			// from the key written just above.
			int my_age = DataPerson.GetInt32("ClientAge");
			if (my_has) my_age = Math.Min(my_age,DataIn.GetInt32("SpouseAge"));
			decimal ultimate_total = 0.0m;
			for (i = 0; i < count; i++)
			{	Packet my_packet = (Packet)list_ultimate[i];
				if (my_packet.GetInt32("Age") > my_age && !mute) throw new Validation("The ultimate beneficiaries cannot be older than the client or spouse",PushUltEdit);
				// The disbursal total must be exactly 100 in decimal. Three shares of 33.33 sum to
				// 99.99 and fail.
				ultimate_total += my_packet.GetDecimal("Disburse");
				DataIn["UltimateIn",i] = my_packet;
			}
			if (ultimate_total != 100.0m && !mute) throw new Validation("The disbursal percentage for the ultimate beneficiaries must total 100%",PushUltAdd);
			
			id = GetAccountType();
			DataIn["AccountType"]     = id;
			// The type id indexes the radio list directly, and that radio's caption is stored as
			// the readable text.
			DataIn["AccountTypeText"] = ((RadioButton)ctrl_a_type[id]).Text;
			id = GetProductType();
			DataIn["ProductType"]     = id;
			DataIn["ProductTypeText"] = ((RadioButton)ctrl_p_type[id]).Text;
			decimal my_account  = TextForm.GetDecimal(TextAccountValue.Text);
			decimal my_rate     = TextForm.GetDecimal(TextAccountRate.Text);
			decimal my_guarante = TextForm.GetDecimal(TextAccountGuarantee.Text);
			decimal my_bonus    = TextForm.GetDecimal(TextAccountBonus.Text);
			DataIn["AccountValue"]     = my_account;
			DataIn["AccountRate"]      = my_rate;
			DataIn["AccountGuarantee"] = my_guarante;
			DataIn["AccountBonus"]     = my_bonus;
			if (my_rate < my_guarante && !mute) throw new Validation("The hypothetical rate of return cannot be\r\nless than the guaranteed rate of return",TextAccountRate);
			// Saves the same age range, TheAge.AgeLast through 115, that PushDataIn loads.
			int my_start = TheAge.AgeLast;
			int my_stop  = 115;
			for (i = my_start; i <= my_stop; i++)
			{	DataIn["MD",i]   = MD[i];
				DataIn["MW",i]   = MW[i];
			}

			decimal my_estate = TextForm.GetDecimal(TextEstateValue.Text);
			decimal my_erate  = TextForm.GetDecimal(TextEstateRate.Text);
			DataIn["EstateValue"]     = my_estate;
			DataIn["EstateRate"]      = my_erate;
			
			int my_clientA = TextForm.GetInt32(TextClientAge.Text);
			// An age from a DOB is a plain year difference, the age reached by December 31. Anyone
			// born 70 years before the current year counts as 70, whatever their birthday.
			if (CheckClientDOB.Checked) my_clientA = now.Year - DateClientDOB.Value.Year;
			int my_clientD = TextForm.GetInt32(TextClientDeath.Text);
			if (my_clientD < my_clientA && !mute) throw new Validation("The assumed age at death for the client must be "+my_clientA.ToString()+" or greater (age on December 31, "+now.Year.ToString()+").",TextClientDeath);
			DataIn["ClientAgeDeath"] = my_clientD;
			if (my_has)
			{	int my_spouseA = TextForm.GetInt32(TextSpouseAge.Text);
				if (CheckSpouseDOB.Checked) my_spouseA = now.Year - DateSpouseDOB.Value.Year;
				int my_spouseD = TextForm.GetInt32(TextSpouseDeath.Text);
				if (my_spouseD < my_spouseA && !mute) throw new Validation("The assumed age at death for the spouse must be "+my_spouseA.ToString()+" or greater (age on December 31, "+now.Year.ToString()+").",TextSpouseDeath);
				DataIn["SpouseAgeDeath"] = my_spouseD;
			}
			
			DataIn["LifeExpClient"] = life_exp_client;
			DataIn["LifeExpSpouse"] = life_exp_spouse;
			// A zero account value is rejected if there is no MD amount at the starting age, or if
			// the death age equals the current age. For example, value 0, MD 5000, age 70 and
			// death 90 passes.
			if (DataIn.GetDecimal("AccountValue") == 0.0m && (MD[my_start] == 0.0m || my_clientD == my_clientA) && !mute) throw new Validation("Enter the account value.",TextAccountValue);
			DataIn["RiskPresent"] = risk_present;
			return;
		}
		
		/// <summary>
		/// Any nonzero page flag ticks its checkbox. For the printer, the system default is
		/// selected first. It is replaced by the first name that matches the stored printer
		/// ignoring case, and the method returns early on that match.
		/// </summary>
		private void PushDataOptPrint()
		{	if (DataOptPrint.GetInt32("PageCover") == 0) CheckPrintCover.Checked = false; else CheckPrintCover.Checked = true;
			if (DataOptPrint.GetInt32("PageDisclosure") == 0) CheckPrintDisclosure.Checked = false; else CheckPrintDisclosure.Checked = true;
			if (DataOptPrint.GetInt32("PageCompare") == 0) CheckPrintCompare.Checked = false; else CheckPrintCompare.Checked = true;
			if (DataOptPrint.GetInt32("PageReport") == 0) CheckPrintReport.Checked = false; else CheckPrintReport.Checked = true;
			if (DataOptPrint.GetInt32("PageGraph") == 0) CheckPrintGraph.Checked = false; else CheckPrintGraph.Checked = true;
			if (DropPrinter.Enabled)
			{	DropPrinter.SelectedItem = TheCanvas.DefaultPrinter;
				string my_printer = DataOptPrint.GetString("Printer");
				for (int my_count = DropPrinter.Items.Count, i = 0; i < my_count; i++)
				{	if (string.Compare((string)DropPrinter.Items[i],my_printer,true) == 0)
					{	DropPrinter.SelectedIndex = i;
						return;
					}
				}
			}
			return;
		}
	
		/// <summary>
		/// Layout strings from Init are copied only for pages being printed. Comparison comes from
		/// the compare flag, and each other graph from DataOut's comma-separated GraphList, so
		/// DataOut must already be filled.
		/// </summary>
		private void PullDataOptPrint(bool mute)
		{	DataOptPrint.Reset();
			if (CheckPrintCover.Checked) DataOptPrint["PageCover"] = 1; else DataOptPrint["PageCover"] = 0;
			if (CheckPrintDisclosure.Checked) DataOptPrint["PageDisclosure"] = 1; else DataOptPrint["PageDisclosure"] = 0;
			if (CheckPrintCompare.Checked)
			{	DataOptPrint["PageCompare"] = 1;
				string my_graph = "Comparison";
				DataOptPrint["Layout"+my_graph] = Init.GetString("Layout"+my_graph);
			}
			else
			{	DataOptPrint["PageCompare"] = 0;
			}
			if (CheckPrintReport.Checked) DataOptPrint["PageReport"] = 1; else DataOptPrint["PageReport"] = 0;
			if (CheckPrintGraph.Checked)
			{	DataOptPrint["PageGraph"] = 1;
				string my_list = DataOut.GetString("GraphList");
				if (my_list.Length > 0)
				{	string[] gname = my_list.Split(',');
					foreach (string current_graph in gname)
					{	if (current_graph != "Comparison") DataOptPrint["Layout"+current_graph] = Init.GetString("Layout"+current_graph);
					}
				}
			}
			else
			{	DataOptPrint["PageGraph"] = 0;
			}
			if (DropPrinter.Enabled) DataOptPrint["Printer"] = (string)DropPrinter.SelectedItem;
			return;
		}
	
		/// <summary>
		/// Returns an empty string when nothing is selected.
		/// </summary>
		private string GraphNameGet()
		{	string g = string.Empty;
			if (DropGraph.SelectedItem != null) g = ((GraphItem)DropGraph.SelectedItem).name;
			return g;
		}

		/// <summary>
		/// The match is exact and case-sensitive. An empty or unmatched name selects the first
		/// item, and an empty list is left alone.
		/// </summary>
		private void GraphNameSet(string g)
		{	int i;
			int count = DropGraph.Items.Count;
			if (count > 0)
			{	bool missing = true;
				if (g.Length > 0)
				{	for (i = 0; i < count; i++)
					{	if (string.Compare(g,((GraphItem)DropGraph.Items[i]).name) == 0)
						{	DropGraph.SelectedIndex = i;
							// Clearing the flag here stops the fallback to the first item below.
							missing = false;
							break;
						}
					}
				}
				if (missing) DropGraph.SelectedIndex = 0;
			}
			return;
		}

		/// <summary>
		/// Rebuilds the graph drop-down but keeps the current choice by name. Client, Spouse, All
		/// and Ultimate_n entries get readable captions, with bracketed placeholders for blank
		/// names.
		/// </summary>
		private void GraphNameList(string[] gname)
		{	int i,count;
		
			string my_graph = GraphNameGet();
			DropGraph.Items.Clear();
			count = gname.Length;
			for (i = 0; i < count; i++)
			{	if (gname[i] == "Client")
				{	string my_name = DataPerson.GetString("ClientName");
					if (my_name.Length == 0) my_name = "[client]";
					DropGraph.Items.Add(new GraphItem(gname[i],my_name,true));
				}
				else if (gname[i] == "Spouse")
				{	string my_name = DataIn.GetString("SpouseName");
					if (my_name.Length == 0) my_name = "[spouse]";
					DropGraph.Items.Add(new GraphItem(gname[i],my_name,true));
				}
				else if (gname[i].StartsWith("Ultimate_"))
				{	try
					{	int pos = Convert.ToInt32(gname[i].Substring(gname[i].IndexOf('_')+1));
						Packet u = DataIn.GetPacket("UltimateIn",pos);
						string my_name = u.GetString("Name");
						if (my_name.Length == 0) my_name = "[ultimate beneficiary "+pos.ToString()+"]";
						DropGraph.Items.Add(new GraphItem(gname[i],my_name,true));
					}
					catch { }
				}
				else if (gname[i] == "All")
				{	string my_name = "All Years";
					DropGraph.Items.Add(new GraphItem(gname[i],my_name,true));
				}
				else
				{	DropGraph.Items.Add(new GraphItem(gname[i]));
				}
			}
			GraphNameSet(my_graph);
			return;
		}

		/// <summary>
		/// Resets DataOptGraph to the graph name, its Init layout and theme 0. In Service mode it
		/// renders through the remote service with the connection settings; otherwise it uses the
		/// local RPath.
		/// </summary>
		private void GraphInvoke(string g,Graph the_graph)
		{	DataOptGraph.Reset();
			DataOptGraph["Graph"]  = g;
			DataOptGraph["Layout"] = Init.GetString("Layout"+g);
			DataOptGraph["Theme"]  = 0;
			this.Cursor = Cursors.WaitCursor;
			if (p_mode == ProxyMode.Service)
			{	BaseGraphLoad.Service(this,p_setup,ServiceURL,ServiceTimeout,ServiceGate,ServiceKey,"StretchGraph",DataPerson,DataIn,DataOut,DataOptGraph,the_graph);
			}
			else
			{	BaseGraphLoad.Invoke(RPath,"StretchGraph",DataPerson,DataIn,DataOut,DataOptGraph,the_graph);
			}
			this.Cursor = Cursors.Default;
			return;
		}

		/// <summary>
		/// Fits the largest 4:3 area inside the control, using integer math. An 800x450 box becomes
		/// 600x450, and a 400x600 box becomes 400x300.
		/// </summary>
		private void GraphDisplay(Graph the_graph,PictureBox the_control)
		{	int w = the_control.Size.Width;
			int h = the_control.Size.Height;
			if (w > h*4/3)
			{	w = h*4/3;
			}
			else
			{	h = w*3/4;
			}
			this.Cursor = Cursors.WaitCursor;
			the_control.Image = the_graph.Draw(w,h);
			this.Cursor = Cursors.Default;
			return;
		}

		/// <summary>
		/// The order here is what PresentSetup stacks by and what both name searches walk through.
		/// </summary>
		private ArrayList PresentControl()
		{	ArrayList my_list = new ArrayList();
			my_list.Add(RadioPresent0);
			my_list.Add(RadioPresent1);
			my_list.Add(RadioPresent2);
			return my_list;
		}
		
		/// <summary>
		/// Shown buttons are stacked downward from the first button's original bounds, one height
		/// apart, so hidden ones leave no gap. Hidden buttons get empty bounds, which
		/// PresentNameList later uses to skip them. With none shown, the tab is removed; otherwise
		/// the first enabled button is checked.
		/// </summary>
		private void PresentSetup(string my_parent)
		
		{	ArrayList control = PresentControl();
			Rectangle select_rectangle = ((RadioButton)control[0]).Bounds;
			int select_count           = 0;
			for (int control_count = control.Count,i = 0; i < control_count; i++)
			{	RadioButton the_control = (RadioButton)control[i];
				bool select_ok = false;
				string my_name = (string)the_control.Tag;
				// The "Risk" presentation is always hidden when the parent is VelmeRixForm. Every
				// other presentation is shown only if its .NETPresent file exists in RPath.
				if (string.Compare(my_name,"Risk",true) != 0 || string.Compare(my_parent,"VelmeRixForm",true) != 0)
				{	select_ok = File.Exists(RPath+my_name+".NETPresent");
				}
				the_control.Checked = false;
				if (select_ok)
				{	select_count++;
					the_control.Bounds  = select_rectangle;
					the_control.Visible = true;
					the_control.Enabled = true;
					select_rectangle.Offset(0,select_rectangle.Height);
				}
				else
				{	the_control.Enabled = false;
					the_control.Visible = false;
					the_control.Bounds  = Rectangle.Empty;
				}
				TheSizer.Reset(the_control);
			}
			if (select_count == 0)
			{	TabMain.TabPages.Remove(PagePresent);
			}
			else
			{	PresentNameSet(control,string.Empty);
			}
			return;
		}
		
		/// <summary>
		/// Returns the Tag of the first checked button, or an empty string if none is checked.
		/// </summary>
		private string PresentNameGet(ArrayList control)
		{	string p = string.Empty;
			for (int control_count = control.Count,i = 0; i < control_count; i++)
			{	RadioButton the_control = (RadioButton)control[i];
				if (the_control.Checked)
				{	p = (string)the_control.Tag;
					break;
				}
			}
			return p;
		}
		
		/// <summary>
		/// Checks the enabled button whose Tag matches p, ignoring case. Otherwise it falls back to
		/// the first enabled button, and if none is enabled nothing stays checked.
		/// </summary>
		private void PresentNameSet(ArrayList control,string p)
		{	int i;
			int control_count = control.Count;
			bool found = false;

			if (p.Length > 0)
			{	for (i = 0; i < control_count; i++)
				{	RadioButton the_control = (RadioButton)control[i];
					if (the_control.Enabled && string.Compare(p,(string)the_control.Tag,true) == 0)
					{	the_control.Checked = true;
						found = true;
						break;
					}
				}
			}
			if (!found)
			{	for (i = 0; i < control_count; i++)
				{	RadioButton the_control = (RadioButton)control[i];
					if (the_control.Enabled)
					{	the_control.Checked = true;
						break;
					}
				}
			}
			return;
		}
		
		/// <summary>
		/// Among buttons shown at setup, only those whose Tag appears in pname (ignoring case) stay
		/// enabled. The previous choice is restored if still enabled, otherwise the first enabled
		/// one is used.
		/// </summary>
		private void PresentNameList(string[] pname)
		{	int i,pcount;

			ArrayList control = PresentControl();
			string p = PresentNameGet(control);
			for (int control_count = control.Count,j = 0; j < control_count; j++)
			{	RadioButton the_control = (RadioButton)control[j];
				if (!the_control.Bounds.IsEmpty)
				{	the_control.Checked = false;
					bool found = false;
					for (pcount = pname.Length,i = 0; i < pcount; i++)
					{	if (string.Compare((string)the_control.Tag,pname[i],true) == 0)
						{	found = true;
							break;
						}
					}
					the_control.Enabled = found;
				}
			}
			PresentNameSet(control,p);
			return;
		}
		
		/// <summary>
		/// The caption is an optional BetaRelease stamp and a space, then the product name. In
		/// Input or Output mode it adds the company edition suffix.
		/// </summary>
		private void SetCaption()
		{	string text = string.Empty;
			if (BetaRelease.TestValue("StampInput")) text += BetaRelease.GetString("StampInput");
			if (text.Length > 0) text += " ";
			text += NameProduct;
			switch (Mode)
			{	case BaseFormMode.Initialize:			break;
				case BaseFormMode.Input:
				case BaseFormMode.Output:				text += @" - "+NameCompany+" Edition";	break;
			}
			this.Text = text;
			return;
		}
		
		/// <summary>
		/// Types 0 and 1 enable both product radios. Type 2 clears and disables them, then applies
		/// the product type again. Any other value changes nothing.
		/// </summary>
		private void ResolveAccountType()
		{	switch (GetAccountType())
			{	default:
						break;
				case 0:
				case 1: RadioProductMutualFund.Enabled = true;
						RadioProductInvestment.Enabled = true;
						break;
				// The product type is read before the radios are cleared so the same type can be
				// set back.
				case 2:	int  id = GetProductType();
						RadioProductMutualFund.Checked = false;
						RadioProductInvestment.Checked = false;
						RadioProductMutualFund.Enabled = false;
						RadioProductInvestment.Enabled = false;
						SetProductType(id);
						ResolveProductType();
						break;
			}
			return;
		}
		
		/// <summary>
		/// Types 0 and 1 enable guarantee and bonus and reformat their text as two-decimal
		/// percents. Types 2 to 4 blank and disable them. Other values change nothing.
		/// </summary>
		private void ResolveProductType()
		{	switch (GetProductType())
			{	default:
						break;
				case 0:
				case 1:	LabelAccountGuarantee.Enabled = true;
						LabelAccountBonus.Enabled     = true;
						TextAccountGuarantee.Enabled  = true;
						TextAccountBonus.Enabled      = true;
						TextAccountGuarantee.Text = TextForm.SetPercent(TextForm.GetDecimal(TextAccountGuarantee.Text),2);
						TextAccountBonus.Text     = TextForm.SetPercent(TextForm.GetDecimal(TextAccountBonus.Text),2);
						break;
				case 2:
				case 3:
				case 4:	LabelAccountGuarantee.Enabled = false;
						LabelAccountBonus.Enabled     = false;
						TextAccountGuarantee.Text     = string.Empty;
						TextAccountBonus.Text         = string.Empty;
						TextAccountGuarantee.Enabled  = false;
						TextAccountBonus.Enabled      = false;
						break;
			}
			return;
		}

		/// <summary>
		/// For a tax advisor, every broker field is cleared and the group disabled. Otherwise the
		/// group is enabled and the broker state is reset to TheState's default.
		/// </summary>
		private void ResolveBroker()
		{	if (CheckTaxAdvisor.Checked)
			{	TextBrokerName.Text          = string.Empty;
				TextBrokerAddress.Text       = string.Empty;
				TextBrokerCity.Text          = string.Empty;
				DropBrokerState.SelectedIndex= -1;
				TextBrokerZip.Text           = string.Empty;
				TextBrokerPhone.Text         = string.Empty;
				GroupBroker.Enabled          = false;
			}
			else
			{	GroupBroker.Enabled          = true;
				DropBrokerState.SelectedItem = TheState.GetStateItem(DropBrokerState,TheState.Default);
			}
			return;
		}
	}
}
