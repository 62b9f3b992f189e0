/*
 * Stores a person-linked illustration as text fields: input, output and print-option packets as
 * markup, a base64 JPEG canvas and tab-joined base64 graphs. DoAdd seeds the input packet from the
 * parent person, spouse, descendants and source funds, then OpenTheData runs the external form in
 * prep mode, which fills the outputs, canvas and graphs that are written back into the fields.
 * MakeTheDraw reads those fields plus the setup init file that DoSetup edits to lay out a summary
 * tile whose graph thumbnails link to "ViewGraph n". OnEnter fills add_list, which
 * "AddIllustration n" indexes, so OnEnter must run before those menu commands can resolve.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using Library;
using RaldeVo;

namespace Stretch
{
	/// <summary>
	/// Module subclass whose constructor declares the record layout and whose overrides build,
	/// redraw, preview and export one illustration record under a person.
	/// </summary>
	public class ModStretch : Module
	{
		public ModStretch()
		{
			// RPath locates this module's resource files (form info, StretchSetup.Init), so it
			// must be set before the form info and setup file are read.
			AssemblyInfo moduleInfo = new AssemblyInfo();
			RPath = moduleInfo.RPath;
			Info["FormType"] = "LibBaseForm";
			Info["FormName"] = "StretchForm";
			Info["Info"] = BaseFormLoad.GetInfo(RPath,"StretchForm");
			VNum = "2";																// module version number
			Comment = "Stretch Concept";											// module comment
			// Optional "_Comment" and "_Extension" values in the form info override the defaults;
			// Comment then feeds the add label, headings, tile text and submission node.
			if (Info.GetPacket("Info").TestValue("_Comment"))
				Comment = Info.GetPacket("Info").GetString("_Comment");
			Company = Info.GetPacket("Info").GetString("NameCompany");				// module company
			Code = 66000;															// last code
			Table = "Stretch";														// SQL table name for module
			Extension = "TelnoVio";												// module extension
			if (Info.GetPacket("Info").TestValue("_Extension"))
				Extension = Info.GetPacket("Info").GetString("_Extension");
			// set allowed relationships ...
			ListParent.Clear();
			// The only allowed parent is any "Person.*" module, and the add label is the fixed
			// text plus Comment, so overriding Comment also changes the add menu text.
			ListParent.Add(new MyParent("Person.*",new MyAdd("Concept Illustration|" + Comment)));
			ListData.Clear();
			// DataIn, DataOut and DataOptPrint hold "<Packet>" markup, TheCanvas holds one base64
			// JPEG and TheGraphs holds base64 graphs joined by tabs; only Description has a length
			// limit (40).
			ListData.Add(new DataText("SourceFunds"));								// set the data structure
			ListData.Add(new DataString("Description",40));
			ListData.Add(new DataText("DataIn"));
			ListData.Add(new DataText("DataOut"));
			ListData.Add(new DataText("DataOptPrint"));
			ListData.Add(new DataText("TheCanvas"));
			ListData.Add(new DataText("TheGraphs"));
			SortBy = new string[1]{"Description"};									// sort methods list
			TreeNode = "Description";												// TreeNode has short description of data
			// Created here so OnEnter can Clear it and DoAction can index it even before any menu
			// has been built.
			add_list = new ArrayList();
		}

		/// <summary>
		/// Callback handed to the form in OpenTheData; "GetUpdateLast" (any case) gets this
		/// module's Type appended, and every other command goes to SystemAction unchanged.
		/// </summary>
		public object SubBaseFormAction(string Command)
		{
			// This is a Form interface to main program functions
			if (String.Compare(Command,"GetUpdateLast",true) == 0)
				Command += " " + Type;
			return SystemAction.Invoke(Command);
		}

		public override void OnEnter()
		{
			// The menu is rebuilt on every entry, together with add_list, so menu entries and list
			// indexes stay in step.
			ListMenu.Clear();
			ListMenu.Add(new MyMenu("Preview","Preview"));
			string T;
			Packet P;
			bool r = false;
			//
			add_list.Clear();
			// Only modules whose FormType is "LibProdForm" and whose comma-separated ProductClass
			// contains "Annuity" or "EIA" (case-insensitive) add entries; each of their add
			// options becomes one menu item.
			string[] M = (string[])WhatCanAddTo.Invoke("Person.*");
			foreach(string m in M)
			{
				P = (Packet)MasterAction.Invoke(m,"GetInfo");
				T = P.GetString("FormType");
				if (String.Compare(T,"LibProdForm",true) == 0)
				{														
					T = P.GetPacket("Info").GetString("ProductClass");
					if (T.Length > 0)
					{
						string[] t = T.Split(',');
						foreach(string t_t in t)
						{
							if (String.Compare(t_t,"Annuity",true) == 0 || String.Compare(t_t,"EIA",true) == 0)
							{
								ArrayList L = (ArrayList)MasterAction.Invoke(m,"GetListAdd Person.*");
								foreach(MyAdd a in L)
								{
									// r makes sure exactly one separator goes in, before the first
									// illustration entry, and none at all when there are no
									// matches.
									if (!r)
									{
										ListMenu.Add(new MyMenu("-",String.Empty));
										r = true;
									}
									// The index in the command is add_list.Count taken before the
									// Add below, so the first entry sends "AddIllustration 0" and
									// maps to add_list[0].
									ListMenu.Add(new MyMenu(a.Text,"AddIllustration " + add_list.Count.ToString()));
									add_list.Add(new add_item(m,a.DataNew));
								}
							}
						}
					}
				}
			}
		}
	
		/// <summary>
		/// Builds the initial input packet for a new record, stores it with default print options,
		/// then opens the form; the record is saved only when no funds error occurred and the form
		/// was accepted.
		/// </summary>
		public override void DoAdd(Packet DataNew)
		{
			bool errors = false;
			//
			ModuleData MyData = GetData(GetID());
			// The parent person supplies the full packet with life-expectancy ages and answers the
			// spouse, descendant, funds and age queries below.
			string SID = WhoIsParent(MyData.ID);
			Packet packFull = (Packet)ModuleAction.Invoke(SID,"GetPacketFull");
			Packet data_in = new Packet();
			//
			data_in["ClientAgeDeath"] = packFull.GetInt32("ClientLifeExpAge");									// option: age
			data_in["AccountRate"] = 3.00M;																		// option: rate
			data_in["EstateValue"] = 1000000M;																	// option: EState
			data_in["EstateRate"] = 3.00M;																		// option: rate
			//
			string SID_spouse = (string)ModuleAction.Invoke(SID,"Spouse");										// let's find the spouse
			// A non-empty spouse ID adds HasSpouse and the Spouse* fields; without one those keys
			// are simply absent from the packet.
			if (SID_spouse.Length > 0)
			{
				ModuleData S = GetData(SID_spouse);
				//
				data_in["HasSpouse"] = true;
				//
				string f_name = (string)S.GetField("NameFirst");
				string m_name = (string)S.GetField("NameMiddle");
				string l_name = (string)S.GetField("NameLast");
				string f_name_m_name_l_name = PersonName.NameFull(f_name,m_name,l_name);
				string l_name_f_name_m_name = PersonName.NameFullReverse(f_name,m_name,l_name);
				
				data_in["SpouseNameFirst"] = f_name;
				data_in["SpouseNameMiddle"] = m_name;
				data_in["SpouseNameLast"] = l_name;
				data_in["SpouseName"] = f_name_m_name_l_name;
				data_in["SpouseNameReverse"] = l_name_f_name_m_name;
				// HasDOB is read as a long flag, and SpouseDOB is written only when it is
				// non-zero, so readers of DataIn must allow a missing date.
				long hasDOB = (long)S.GetField("HasDOB");
				if (hasDOB != 0)
					data_in["SpouseDOB"] = (DateTime)S.GetField("DateBirth");
				data_in["SpouseAge"] = S.GetField("Age");
				data_in["SpouseSex"] = S.GetField("Sex");
				data_in["SpouseGrowth"] = 3.00M;																// option: growth
				data_in["SpouseAgeDeath"] = packFull.GetInt32("SpouseLifeExpAge");								// option: age
				//
			}
			//
			ArrayList L = new ArrayList();							// Add in the descendants of the person: children + grandchildren
			// Children are listed before grandchildren, so when there are more than 10 descendants
			// the cap below drops grandchildren first.
			string[] SID_child = (string[])ModuleAction.Invoke(SID,"ChildList");
			foreach(string S in SID_child)
				L.Add(S);
			SID_child = (string[])ModuleAction.Invoke(SID,"GrandchildList");
			foreach(string S in SID_child)
				L.Add(S);
			//
			int numItems = Math.Min(10,L.Count);
			if (numItems > 0)	// this is a disbursement on the death of the person. max of 10.
			{
				decimal allDis = new decimal(100);
				decimal nowDis = new decimal(0);
				// Each share is 100 divided equally and rounded to cents, and the last beneficiary
				// gets whatever remains so the shares total exactly 100: three give 33.33, 33.33,
				// 33.34, and six give five of 16.67 and a last of 16.65.
				decimal oneDis = Math.Round((allDis / (decimal)numItems),2);
				for (int j = 0; j < numItems; j++)
				{
					Packet pItem = new Packet();
					ModuleData MD = GetData((string)L[j]);
					string f_name = (string)MD.GetField("NameFirst");
					string m_name = (string)MD.GetField("NameMiddle");
					string l_name = (string)MD.GetField("NameLast");
					string f_name_m_name_l_name = PersonName.NameFull(f_name,m_name,l_name);
					string l_name_f_name_m_name = PersonName.NameFullReverse(f_name,m_name,l_name);
					//
					pItem["NameFirst"] = f_name;
					pItem["NameMiddle"] = m_name;
					pItem["NameLast"] = l_name;
					pItem["Name"] = f_name_m_name_l_name;
					pItem["NameReverse"] = l_name_f_name_m_name;
					long hasDOB = (long)MD.GetField("HasDOB");
					if (hasDOB != 0)
						pItem["DOB"] = (DateTime)MD.GetField("DateBirth");
					pItem["Age"] = MD.GetField("Age");
					pItem["Sex"] = MD.GetField("Sex");
					pItem["Growth"] = 3.00M;
					//
					if (j == (numItems - 1))
						oneDis = allDis - nowDis;
					// nowDis keeps the running total of shares already handed out, which is what
					// lets the last share be computed as the remainder.
					pItem["Disburse"] = oneDis;														// option: disburse
					nowDis += oneDis;
					//
					data_in["UltimateIn",j] = pItem;
				}
			}
			//
			string source_funds = (string)ModuleAction.Invoke(SID,"SourceFunds");
			// A null funds answer skips this block with no error, while an empty string sets
			// errors and so keeps the record from being opened and saved.
			if (source_funds != null)
			{
				if (source_funds.Length > 0)
				{
					MyData.SetField("SourceFunds",source_funds);
					// The funds balance becomes AccountValue, and MD is filled with one CashOut
					// per age from the person's current age up to 69; at age 65 that is MD[65] to
					// MD[69], and at 70 or over no entries are written.
					FundsList AnnList = new FundsList(source_funds);
					if (AnnList.Count > 0)
						{
							data_in["AccountValue"] = AnnList.balance;									// option: value
							int minAge = (int)ModuleAction.Invoke(SID,"Age");									// let's do the accum thing
							for (int j = minAge; j < 70; j++)
								data_in["MD",j] = AnnList.CashOut(j);
						}
				} else
					errors = true;																				// there are no funds
			}
			// Every packet field is wrapped in a "<Packet>" element because later reads call
			// MarkupIn with that element name.
			MyData.SetField("DataIn","<Packet>\r\n" + data_in.MarkupOut(false) + "</Packet>\r\n");				// cook the illustration packet
			//
			Packet data_opt_print = new Packet();
			// A new record starts with all four report pages turned on.
			data_opt_print["PageCover"] = 1;
			data_opt_print["PageDisclosure"] = 1;
			data_opt_print["PageCompare"] = 1;
			data_opt_print["PageReport"] = 1;
			// Both fields are set on MyData before OpenTheData reads them back; SetData runs only
			// if no error occurred and the form returned OK.
			MyData.SetField("DataOptPrint","<Packet>\r\n" + data_opt_print.MarkupOut(false) + "</Packet>\r\n");
			//
			if (!errors)
				if (OpenTheData(MyData))
					SetData(MyData);
		}
    
		/// <summary>
		/// Dispatches menu, link and host commands; the result is null except for CanSubmit and
		/// GetSubmit, and unknown commands also return null.
		/// </summary>
		public override object DoAction(string Command)
		{
			object DA_Result = null;
			//
			string[] P = Command.Split(new char[0]);
			if (P.Length > 0)
			{
				switch(P[0].Trim().ToUpper())
				{
					case "CANSUBMIT":													// let the method know the module can be submitted
					{
						DA_Result = true;
						break;
					}
					case "GETSUBMIT":													// ask for the data to be used in a submission
					{
						// The submission packet carries the node text, a thumbnail document, a
						// small data packet and the stored canvas image.
						ModuleData MD = GetData(GetID());
						Packet P_Sub = new Packet();
						P_Sub["Node"] = Comment;
						P_Sub["Thumbnail"] = SubmitThumb(MD);							// thumbnail data
						P_Sub["DataPacket"] = SubmitData(MD);							// data needed as packet for applications
						P_Sub["TheCanvas"] = (string)MD.GetField("TheCanvas");			// graphic of whole form
						DA_Result = P_Sub;
						break;
					}
					case "PREVIEW":														// ask to run the preview
					{
						ModuleData MD = GetData(GetID());
						Packet data_opt_print = new Packet();
						// Printer comes from the stored print options and is passed to the preview
						// form along with the canvas file.
						data_opt_print.MarkupIn((string)MD.GetField("DataOptPrint"),"Packet");
						string printer = data_opt_print.GetString("Printer");
						//
						string data_canvas = (string)MD.GetField("TheCanvas");
						// The stored base64 canvas is written to a temp file for the preview form
						// and deleted once the modal dialog closes.
						string temp_name = Path.GetTempFileName();
						FileWrite(temp_name,Convert.FromBase64String(data_canvas));
						//
						FormOutput F = new FormOutput(printer,temp_name);
						F.Text = "Preview " + Comment + " \"" + (string)MD.GetField("Description") + "\"";
						F.Init.Parent = (InitFile)SystemAction.Invoke("GetInitParent");
						F.ShowDialog(Form.ActiveForm);
						File.Delete(temp_name);
						break;
					}
					case "VIEWGRAPH":													// ask to view a specific graph
					{
						if (P.Length > 1)												// if there is another parameter
						{
							// A non-numeric index makes Convert.ToInt32 throw, and that is
							// replaced with an exception naming the action.
							int graph_no;
							try
							{
								graph_no = Convert.ToInt32(P[1].Trim());				// make it an integer
							}
							catch
							{
								throw new Exception("Action \"ViewGraph\" - parameter invalid");
							}
							//
							ModuleData MD = GetData(GetID());
							string data_graph = (string)MD.GetField("TheGraphs");
							// With no stored graphs, or an index at or past the number of
							// tab-separated images, the command does nothing.
							if (data_graph.Length <= 0)									// there are no graphs
								break;
							string[] imgSav = data_graph.Split('\t');
							if (graph_no >= imgSav.Length)								// if data index too large
								break;													// we are done
							//
							string temp_name = Path.GetTempFileName();
							FileWrite(temp_name,Convert.FromBase64String(imgSav[graph_no]));
							//
							Graph G = new Graph();
							// Graph loads only from a file, so the decoded image goes through a
							// temp file that is deleted straight after loading.
							G.FileIn(temp_name);
							//
							File.Delete(temp_name);
							//
							FormGraph F = new FormGraph(G);
							F.Init.Parent = (InitFile)SystemAction.Invoke("GetInitParent");
							F.ShowDialog(Form.ActiveForm);
						} else
							throw new Exception("Action \"ViewGraph\" - parameter missing");
						break;
					}
					case "ADDILLUSTRATION":												// request to generate and add an annuity
					{
						if (P.Length > 1)												// if there is another parameter
						{
							int add_index;
							try
							{
								add_index = Convert.ToInt32(P[1].Trim());				// make it an integer
							}
							catch
							{
								throw new Exception("Action \"AddIllustration\" - parameter invalid");
							}
							// Valid indexes run from 0 to add_list.Count - 1; with an empty list
							// max_ndx is -1, so every index is rejected.
							int min_ndx = 0;
							int max_ndx = add_list.Count - 1;
							if (add_index < min_ndx || add_index > max_ndx)
								throw new Exception("Action \"AddIllustration\" - parameter invalid {must be from " + min_ndx.ToString() + " to " + max_ndx.ToString() + "}");
							add_item a = (add_item)add_list[add_index];
							ModuleData MD = GetData(GetID());
							Packet data_in = new Packet();
							// This record's stored input seeds the new annuity, so its
							// AccountValue becomes the premium in AddAnnuity.
							data_in.MarkupIn((string)MD.GetField("DataIn"),"Packet");
							string table_name = a.Table;
							Packet new_data = new Packet();
							// The product's template packet is copied and its DataIn replaced, and
							// the new record goes under the same person as this illustration.
							new_data.Import(a.DataNew);
							new_data["DataIn"] = AddAnnuity(data_in);
							string SID = WhoIsParent(MD.ID);
							ModuleAdd(SID,table_name,new_data);
						} else
							throw new Exception("Action \"AddIllustration\" - parameter missing");
						break;
					}
				}
			}
			//
			return DA_Result;
		}
    
		/// <summary>
		/// Shows the diagram and graph switches stored inversely as HideDiagram and HideGraph in
		/// StretchSetup.Init, and saves them and returns true only when the dialog returns OK.
		/// </summary>
		public override bool DoSetup()
		{
			bool DS_Result = false;
			//
			string fname = RPath + "StretchSetup.Init";
			InitFile setup_init = new InitFile();
			setup_init.Parent = (InitFile)SystemAction.Invoke("GetInitParent");
			setup_init.FileLoad(fname);
			//
			FormSetup F = new FormSetup((float)SystemAction.Invoke("GetFontFactor"));
			F.Text = "Setup " + Comment;
			F.Init.Parent = (InitFile)SystemAction.Invoke("GetInitParent");
			F.ShowDiagram = !setup_init.GetBoolean("HideDiagram");
			F.ShowGraph = !setup_init.GetBoolean("HideGraph");
			//
			if (F.ShowDialog(Form.ActiveForm) == DialogResult.OK)
			{
				setup_init.TokenSet("HideDiagram",!F.ShowDiagram);
				setup_init.TokenSet("HideGraph",!F.ShowGraph);
				setup_init.FileSave(fname);
				//
				DS_Result = true;
			}
			return DS_Result;
		}

		/// <summary>
		/// Moving is always refused with a warning, because the record depends on its parent
		/// person's data.
		/// </summary>
		public override bool CanCut()
		{
			MessageBox.Show("The illustration cannot be moved because it is matched to the person.","Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			return false;
		}
 
		/// <summary>
		/// Pasting is refused for the same reason as CanCut.
		/// </summary>
		public override bool CanPaste()
		{
			MessageBox.Show("The illustration cannot be moved because it is matched to the person.","Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			return false;
		}

		/// <summary>
		/// The tree tag is just the stored Description.
		/// </summary>
		public override string MakeTheTag(ModuleData MyData)
		{
			string TheTag = (string)MyData.GetField("Description");			
			return TheTag;
		}
    
		/// <summary>
		/// Lays out the tile in two passes: it first grows a size from every text and optional
		/// section, then calls Reset with it and draws at fixed offsets, so both passes must change
		/// together.
		/// </summary>
		public override void MakeTheDraw(ModuleData MyData,ModuleDraw MyDraw)
		{
			string fname = RPath + "StretchSetup.Init";
			InitFile setup_init = new InitFile();
			setup_init.Parent = (InitFile)SystemAction.Invoke("GetInitParent");
			setup_init.FileLoad(fname);
			bool showDiagram = !setup_init.GetBoolean("HideDiagram");
			bool showGraph = !setup_init.GetBoolean("HideGraph");
			//
			Size sz = Size.Empty;
			Packet options = new Packet();
			options.MarkupIn((string)MyData.GetField("DataIn"),"Packet");
			Packet outputs = new Packet();
			outputs.MarkupIn((string)MyData.GetField("DataOut"),"Packet");			
			string comment_text = (string)MyData.GetField("Description");
			//
			string longText_01 = options.GetDateTime("DateIll").ToString("MM/dd/yyyy");
			string longText_02 = TextForm.SetDollar(options.GetDecimal("AccountValue"),0);
			//
			string name_2 = "Client";
			string text_2_1 = "Value " + TextForm.SetDollar(outputs.GetDecimal("ClientBegBalance"),0);
			string text_2_2 = "Income " + TextForm.SetDollar(outputs.GetDecimal("ClientTotalDist"),0);
			//
			bool hasSpouse = outputs.GetBoolean("UseSpouse");
			string name_3 = "Spouse";
			string text_3_1 = "Value " + TextForm.SetDollar(outputs.GetDecimal("SpouseBegBalance"),0);
			string text_3_2 = "Income " + TextForm.SetDollar(outputs.GetDecimal("SpouseTotalDist"),0);
			//
			decimal begSum = 0;
			decimal incSum = 0;
			// The beneficiary box shows the sums of BegBalance and TotalDist over all UltimateOut
			// entries.
			int numChildren = outputs.SizeArray("UltimateOut");
			for (int j = 0; j < numChildren; j++)
			{
				begSum += outputs.GetPacket("UltimateOut",j).GetDecimal("BegBalance");
				incSum += outputs.GetPacket("UltimateOut",j).GetDecimal("TotalDist");
			}
			// The label is singular only for exactly one, so it reads "1 Beneficiary", "3
			// Beneficiaries" or "0 Beneficiaries".
			string name_4 = numChildren.ToString();
			if (numChildren == 1)
				name_4 += " Beneficiary";
			else
				name_4 += " Beneficiaries";
			string text_4_1 = "Value " + TextForm.SetDollar(begSum,0);
			string text_4_2 = "Income " + TextForm.SetDollar(incSum,0);
			//
			string longText_2_01 = outputs.GetString("TextStretchMap");
			string longText_2_02 = outputs.GetInt32("TotalYrs").ToString();
			string longText_2_03 = TextForm.SetDollar(outputs.GetDecimal("TotalInc"),0);
			//
			int graphCount = 0;
			string graph_list = outputs.GetString("GraphList");
			// graphCount comes from the comma list GraphList and only sizes the tile; the drawing
			// loop uses the number of images in TheGraphs.
			if (graph_list.Length > 0)
				graphCount = graph_list.Split(',').Length;
			//
			string head_text = Comment;
			// Minimum tile is 120 by 70; labels sit at x=4 and values at x=120, so each value
			// needs width 120 + text width + 4.
			sz.Width = 120;
			sz.Height = 70;
			sz.Width = Math.Max(sz.Width,4 + MyDraw.GetSize(head_text,MyDraw.FontHead,18,FontStyle.Bold).Width + 4);
			sz.Width = Math.Max(sz.Width,(120 + MyDraw.GetSize(comment_text,MyDraw.FontText,16,FontStyle.Regular).Width + 4));
			sz.Width = Math.Max(sz.Width,(120 + MyDraw.GetSize(longText_01,MyDraw.FontText,16,FontStyle.Regular).Width + 4));
			sz.Width = Math.Max(sz.Width,(120 + MyDraw.GetSize(longText_02,MyDraw.FontText,16,FontStyle.Regular).Width + 4));
			if (showDiagram)
			{
				// 292 fits two 128-wide boxes spaced 160 apart (right edge 288, plus 4); a spouse
				// box adds one more 160 step. The extra 96 height matches the diagram's 62 plus
				// 34.
				int sum_width = 292;
				if (hasSpouse)
					sum_width += 160;
				sz.Width = Math.Max(sz.Width,(sum_width + 4));
				sz.Height += 48 + 48;
			} else
			{
				sz.Width = Math.Max(sz.Width,(120 + MyDraw.GetSize(longText_2_01,MyDraw.FontText,16,FontStyle.Regular).Width + 4));
				sz.Width = Math.Max(sz.Width,(120 + MyDraw.GetSize(longText_2_02,MyDraw.FontText,16,FontStyle.Regular).Width + 4));
				sz.Width = Math.Max(sz.Width,(120 + MyDraw.GetSize(longText_2_03,MyDraw.FontText,16,FontStyle.Regular).Width + 4));
				sz.Height += 48;
			}
			if (showGraph)
			{
				// Each thumbnail steps 88 pixels to the right, so three graphs need 4 + 264 = 268
				// of width.
				sz.Width = Math.Max(sz.Width,(4 + (88 * graphCount)));
				sz.Height += 70;
			}
			//
			MyDraw.Reset(sz);
			Point pt = Point.Empty;
			pt.X = 4;
			pt.Y = 4;
			MyDraw.PutHead(head_text,pt,DrawTextXAlign.Left,DrawTextYAlign.Top,18,FontStyle.Bold);
			//
			pt.X = 4;
			pt.Y = 22;
			MyDraw.PutText("Description:",pt,DrawTextXAlign.Left,DrawTextYAlign.Top,16,FontStyle.Bold); pt.Y += 16;
			MyDraw.PutText("Date:",pt,DrawTextXAlign.Left,DrawTextYAlign.Top,16,FontStyle.Bold); pt.Y += 16;
			MyDraw.PutText("Current Value:",pt,DrawTextXAlign.Left,DrawTextYAlign.Top,16,FontStyle.Bold); pt.Y += 16;
			pt.X = 120;
			pt.Y = 22;
			MyDraw.PutText(comment_text,pt,DrawTextXAlign.Left,DrawTextYAlign.Top,16,FontStyle.Regular); pt.Y += 16;
			MyDraw.PutText(longText_01,pt,DrawTextXAlign.Left,DrawTextYAlign.Top,16,FontStyle.Regular); pt.Y += 16;
			MyDraw.PutText(longText_02,pt,DrawTextXAlign.Left,DrawTextYAlign.Top,16,FontStyle.Regular); pt.Y += 16;
			//
			// ---- secondary data top
			int baseY = pt.Y;
			//
			// ---- OPTIONAL DIAGRAM CODE
			if (showDiagram)
			{
				//
				pt.X = 0;																							// diagram top
				pt.Y = baseY;
				int width = 128;
				int gap = 32;
				int height = 54;
				//
				Rectangle rtClient = Rectangle.Empty;
				Rectangle rtSpouse = Rectangle.Empty;
				Rectangle rtUlt = Rectangle.Empty;
				// The client box is always built, and the heirs box goes into slot two or three
				// depending on the spouse.
				rtClient = new Rectangle(pt.X + 2,pt.Y + 4,width,height);
				// Without a spouse, the heirs box moves into the second slot, and rtSpouse stays
				// empty so its box and arrow are skipped.
				if (hasSpouse)
				{
					rtSpouse = new Rectangle(pt.X + ((width + gap) * 1),pt.Y + 4,width,height);
					rtUlt = new Rectangle(pt.X + ((width + gap) * 2),pt.Y + 4,width,height);
				} else
					rtUlt = new Rectangle(pt.X + ((width + gap) * 1),pt.Y + 4,width,height);
				//
				if (!rtClient.IsEmpty)
				{
					int center_x = rtClient.X + rtClient.Width / 2;
					//
					MyDraw.PutMat(DrawMatShape.RaisedRectangle,rtClient);
					MyDraw.PutText(name_2,new Point(center_x,rtClient.Y + 4),DrawTextXAlign.Center,DrawTextYAlign.Top,16,FontStyle.Bold);
					MyDraw.PutText(text_2_1,new Point(center_x,rtClient.Y + 24),DrawTextXAlign.Center,DrawTextYAlign.Top,12,FontStyle.Regular);
					MyDraw.PutText(text_2_2,new Point(center_x,rtClient.Y + 38),DrawTextXAlign.Center,DrawTextYAlign.Top,12,FontStyle.Regular);
				}
				if (!rtSpouse.IsEmpty)
				{
					int center_x = rtSpouse.X + rtSpouse.Width / 2;
					int center_y = rtSpouse.Y + rtSpouse.Height / 2;
					//
					MyDraw.PutMat(DrawMatShape.RaisedRectangle,rtSpouse);
					// The arrow starts in the 32-pixel gap and ends 10 pixels inside the box,
					// linking the previous box to this one.
					MyDraw.PutLine(new Point(rtSpouse.X - 32,center_y),new Point(rtSpouse.X + 10,center_y),4,LineCap.Flat,LineCap.ArrowAnchor);
					MyDraw.PutText(name_3,new Point(center_x,rtSpouse.Y + 4),DrawTextXAlign.Center,DrawTextYAlign.Top,16,FontStyle.Bold);
					MyDraw.PutText(text_3_1,new Point(center_x,rtSpouse.Y + 24),DrawTextXAlign.Center,DrawTextYAlign.Top,12,FontStyle.Regular);
					MyDraw.PutText(text_3_2,new Point(center_x,rtSpouse.Y + 38),DrawTextXAlign.Center,DrawTextYAlign.Top,12,FontStyle.Regular);
				}
				if (!rtUlt.IsEmpty)
				{
					int center_x = rtUlt.X + rtUlt.Width / 2;
					int center_y = rtUlt.Y + rtUlt.Height / 2;
					//
					MyDraw.PutMat(DrawMatShape.RaisedRectangle,rtUlt,0.75f);
					MyDraw.PutLine(new Point(rtUlt.X - 32,center_y),new Point(rtUlt.X + 10,center_y),4,LineCap.Flat,LineCap.ArrowAnchor);
					MyDraw.PutText(name_4,new Point(center_x,rtUlt.Y + 4),DrawTextXAlign.Center,DrawTextYAlign.Top,16,FontStyle.Bold);
					MyDraw.PutText(text_4_1,new Point(center_x,rtUlt.Y + 24),DrawTextXAlign.Center,DrawTextYAlign.Top,12,FontStyle.Regular);
					MyDraw.PutText(text_4_2,new Point(center_x,rtUlt.Y + 38),DrawTextXAlign.Center,DrawTextYAlign.Top,12,FontStyle.Regular);
				}
				//
				pt.Y += 62;																		// diagram bottom
				// The total-income arrow runs from x=16 to the right edge of the heirs box, and
				// its caption is centered on it and bottom-aligned so it sits above the line.
				int min_x = 16;
				int max_x = rtUlt.Right;
				int mid_x = (min_x + max_x) / 2;
				//
				Point head = new Point(pt.X + min_x,pt.Y + 16);
				Point tail = new Point(pt.X + max_x,pt.Y + 16);
				MyDraw.PutLine(head,tail,16,LineCap.RoundAnchor,LineCap.ArrowAnchor);
				MyDraw.PutText("Total Income " + longText_2_03 + " Over " + longText_2_02 + " Years",new Point(pt.X + mid_x,pt.Y + 16),DrawTextXAlign.Center,DrawTextYAlign.Bottom,14,FontStyle.Bold);
				//
				pt.Y += 34;
			} else
			{
				// Without the diagram the stretch map, years and income appear as three more label
				// and value rows, which matches the 48 height added in the sizing pass.
				pt.X = 4;
				pt.Y = baseY;
				MyDraw.PutText("Stretch:",pt,DrawTextXAlign.Left,DrawTextYAlign.Top,16,FontStyle.Bold); pt.Y += 16;
				MyDraw.PutText("Total Years:",pt,DrawTextXAlign.Left,DrawTextYAlign.Top,16,FontStyle.Bold); pt.Y += 16;
				MyDraw.PutText("Total Income:",pt,DrawTextXAlign.Left,DrawTextYAlign.Top,16,FontStyle.Bold); pt.Y += 16;
				pt.X = 120;
				pt.Y = baseY;
				MyDraw.PutText(longText_2_01,pt,DrawTextXAlign.Left,DrawTextYAlign.Top,16,FontStyle.Regular); pt.Y += 16;
				MyDraw.PutText(longText_2_02,pt,DrawTextXAlign.Left,DrawTextYAlign.Top,16,FontStyle.Regular); pt.Y += 16;
				MyDraw.PutText(longText_2_03,pt,DrawTextXAlign.Left,DrawTextYAlign.Top,16,FontStyle.Regular); pt.Y += 16;
			}
			//
			baseY = pt.Y;
			// ---- OPTIONAL GRAPH CODE
			if (showGraph)
			{
				string data_graph = (string)MyData.GetField("TheGraphs");
				if (data_graph.Length > 0)
				{
					string[] imgSav = data_graph.Split('\t');
					//
					string temp_name = Path.GetTempFileName();
					//
					int graph_wide = 128;
					int graph_high = 96;
					// Graphs are rendered at 128 by 96 and scaled into an 80 by 60 rectangle
					// (0.625 of each side), and the 88 step leaves an 8-pixel gap.
					int fake_graph_wide = (int)(graph_wide * 0.625);
					int fake_graph_high = (int)(graph_high * 0.625);
					// One temp name is reused for every graph: it is deleted after each load, and
					// FileWrite creates it again for the next.
					for (int j = 0, n = imgSav.Length; j < n; j++)
					{
						FileWrite(temp_name,Convert.FromBase64String(imgSav[j]));
						Graph G = new Graph();
						G.FileIn(temp_name);
						File.Delete(temp_name);
						G.ModeLabel = 0;
						G.ModeTitle = 0;
						G.ModeLegend = 0;
						//
						Rectangle rtGraph = new Rectangle(4 + (88 * j),baseY + 4,fake_graph_wide,fake_graph_high);
						MyDraw.PutImage(G.Draw(graph_wide,graph_high),true,true,rtGraph);
						// The link command "ViewGraph j" uses the same index DoAction uses to pick
						// the image from TheGraphs.
						MyDraw.LinkAdd(rtGraph,"Click to view","ViewGraph " + j.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Runs the form in prep mode on the stored packets and, only on OK, writes back the
		/// description, all three packets, the canvas and the graphs; any exception is shown in a
		/// message box and false is returned.
		/// </summary>
		public override bool OpenTheData(ModuleData MyData)
		{
			bool OK = false;
			//
			Packet data_top = new Packet();			// packet input data at top
			data_top["Description"] = MyData.GetField("Description");
			//
			Packet data_client = (Packet)ModuleAction.Invoke(WhoIsParent(MyData.ID),"GetPacket");
			//
			Packet data_in = new Packet();			// packed input data
			data_in.MarkupIn((string)MyData.GetField("DataIn"),"Packet");
			//
			Packet data_out = new Packet();			// packed output data
			//
			Packet data_opt_print = new Packet();
			data_opt_print.MarkupIn((string)MyData.GetField("DataOptPrint"),"Packet");
		
			Canvas canvas_print = new Canvas();
			ArrayList output_graph = new ArrayList();
			InitFile init = (InitFile)SystemAction.Invoke("GetInitParent");
			ProxySetup proxy_setup = (ProxySetup)SystemAction.Invoke("GetProxySetup");
			StateList state_list = (StateList)SystemAction.Invoke("GetStateList");
			//
			try
			{
				if (BaseFormLoad.Invoke(RPath,"StretchForm",Form.ActiveForm,BaseFormMode.Prep,data_top,data_client,data_in,data_out,data_opt_print,canvas_print,output_graph,init,proxy_setup,state_list,new CallbackBaseFormAction(SubBaseFormAction)) == DialogResult.OK)
				{
					MyData.SetField("Description",data_top.GetString("Description"));
					MyData.SetField("DataIn","<Packet>\r\n" + data_in.MarkupOut(false) + "</Packet>\r\n");
					MyData.SetField("DataOut","<Packet>\r\n" + data_out.MarkupOut(false) + "</Packet>\r\n");
					MyData.SetField("DataOptPrint","<Packet>\r\n" + data_opt_print.MarkupOut(false) + "</Packet>\r\n");
					string temp_name = Path.GetTempFileName();
					string data_canvas = String.Empty;
					// The canvas is saved as JPEG to a temp file, read back and stored as base64;
					// the same temp name is then reused for each graph.
					canvas_print.ImageType = "JPEG";
					canvas_print.FileOut(temp_name);
					data_canvas = Convert.ToBase64String(FileRead(temp_name));
					File.Delete(temp_name);
					MyData.SetField("TheCanvas",data_canvas);
					data_canvas = String.Empty;
					// Graphs are stored in list order joined by tabs, which is the order ViewGraph
					// and the tile thumbnails index.
					int max = output_graph.Count;
					for (int j = 0; j < max; j++)
					{
						((Graph)output_graph[j]).FileOut(temp_name);
						if (data_canvas.Length > 0)
							data_canvas += "\t";
						data_canvas += Convert.ToBase64String(FileRead(temp_name));
						File.Delete(temp_name);
					}
					MyData.SetField("TheGraphs",data_canvas);
					//
					OK = true;
				}
			} catch (Exception E)
			{
				MessageBox.Show(E.Message,"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			//
			return OK;
		}
    
		/// <summary>
		/// A missing file yields an empty array; otherwise the whole file is read with one Read
		/// call sized to its length.
		/// </summary>
		private byte[] FileRead(string fname)
		{
			byte[] info = new byte[0];
			if (File.Exists(fname))
			{
				FileStream FS = new FileStream(fname,FileMode.Open,FileAccess.Read); 
				int size = (int)FS.Length;
				info = new byte[size];
				FS.Read(info,0,size);
				FS.Close();
			}
			return info;
		}

		/// <summary>
		/// FileMode.Create makes a new file or truncates an existing one, so a reused temp file
		/// never keeps old bytes.
		/// </summary>
		private void FileWrite(string fname,byte[] data)
		{
			FileStream FS = new FileStream(fname,FileMode.Create,FileAccess.Write);
			int size = data.Length;
			FS.Write(data,0,size);
			FS.Close();
		}

		/// <summary>
		/// Builds the new annuity's input: an IRA whose premium is the illustration's AccountValue,
		/// with RMD withdrawals and MW entries 0 to 99 all set to -1.
		/// </summary>
		private Packet AddAnnuity(Packet data_in)
		{
			Packet data_ret = new Packet();
			//
			data_ret["Type"] = 1;
			data_ret["IsIRA"] = true;
			data_ret["Premium"] = data_in.GetDecimal("AccountValue");
			//
			data_ret["WithType"] = "RMD";
			for (int j = 0; j < 100; j++)
				data_ret["MW",j] = -1;
			//
			return data_ret;
		}
		
		/// <summary>
		/// Builds the submission thumbnail as a heading plus one grid whose six labels (first
		/// coordinate 0) pair with six values (first coordinate 1) through the second coordinate,
		/// plus a "View" link at (0,6).
		/// </summary>
		private string SubmitThumb(ModuleData MyData)
		{
			ThumbStack thumbStack = new ThumbStack();					// the whole document, stacked 
			//
			thumbStack.Add(new ThumbHeading(Comment));
			//
			ThumbGrid thumbGrid = new ThumbGrid();						// a table in the stack
			//
			string name_1 = "Description";
			string name_2 = "Date";
			string name_3 = "Current Value";
			string name_4 = "Stretch";
			string name_5 = "Total Years";
			string name_6 = "Total Income";
			//
			Packet data_in = new Packet();			// packed input data
			data_in.MarkupIn((string)MyData.GetField("DataIn"),"Packet");
			//
			Packet data_out = new Packet();			// packed output data
			data_out.MarkupIn((string)MyData.GetField("DataOut"),"Packet");
			//
			string text_1 = (string)MyData.GetField("Description");
			string text_2 = data_in.GetDateTime("DateIll").ToString("MM/dd/yyyy");
			string text_3 = TextForm.SetDollar(data_in.GetDecimal("AccountValue"),0);
			string text_4 = data_out.GetString("TextStretchMap");
			string text_5 = data_out.GetInt32("TotalYrs").ToString();
			string text_6 = TextForm.SetDollar(data_out.GetDecimal("TotalInc"),0);
			//
			string link_name = "View";
			string link_popup = "View the document";
			//	
			thumbGrid.Set(new ThumbLabel(name_1),0,0);							// row 0
			thumbGrid.Set(new ThumbLabel(name_2),0,1);
			thumbGrid.Set(new ThumbLabel(name_3),0,2);
			thumbGrid.Set(new ThumbLabel(name_4),0,3);
			thumbGrid.Set(new ThumbLabel(name_5),0,4);
			thumbGrid.Set(new ThumbLabel(name_6),0,5);
			thumbGrid.FixedWidth(0,120);
			//
			thumbGrid.Set(new ThumbText(text_1),1,0);							// row 1
			thumbGrid.Set(new ThumbText(text_2),1,1);
			thumbGrid.Set(new ThumbText(text_3),1,2);
			thumbGrid.Set(new ThumbText(text_4),1,3);
			thumbGrid.Set(new ThumbText(text_5),1,4);
			thumbGrid.Set(new ThumbText(text_6),1,5);
			thumbGrid.Set(new ThumbLink(link_name,link_popup,link_name),0,6);	// row 0
			//
			thumbStack.Add(thumbGrid);
			//
			string ret_value = ThumbItem.DocumentOut(thumbStack);
			//
			return ret_value;
		}

		/// <summary>
		/// The submission packet carries only the account value, total years and total income,
		/// wrapped in the same "&lt;Packet&gt;" markup as the stored fields.
		/// </summary>
		private string SubmitData(ModuleData MyData)
		{
			Packet data_pack = new Packet();		// This will be the return packet
			//
			Packet data_in = new Packet();			// packed input data
			data_in.MarkupIn((string)MyData.GetField("DataIn"),"Packet");
			//
			Packet data_out = new Packet();			// packed output data
			data_out.MarkupIn((string)MyData.GetField("DataOut"),"Packet");
			//
			data_pack["AccountValue"] = data_in.GetDecimal("AccountValue");
			data_pack["TotalYrs"] = data_out.GetInt32("TotalYrs");
			data_pack["TotalInc"] = data_out.GetDecimal("TotalInc");
			//
			string ret_value = "<Packet>\r\n" + data_pack.MarkupOut(false) + "</Packet>\r\n";
			//
			return ret_value;
		}
    
		/// <summary>
		/// Filled by OnEnter and read by "AddIllustration n", so its order must match the menu
		/// indexes.
		/// </summary>
		private ArrayList add_list;
		//
		protected class add_item
		{
			/// <summary>
			/// Table holds the module name returned by WhatCanAddTo, and DataNew holds that
			/// module's add template; both are passed on to ModuleAdd.
			/// </summary>
			public string Table;
			public Packet DataNew;
			public add_item(string Table,Packet DataNew)
			{
				this.Table = Table;
				this.DataNew = DataNew;
			}
		}
	}
}
