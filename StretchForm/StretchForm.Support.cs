using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Xml.Serialization;
using Library;

namespace StretchForm
{
	public partial class StretchForm : BaseForm
	{
		#region Event Handlers

		private void ResolveClientDOB(bool enabled)
		{
			bool p_enabled = enabled;
			bool p_disabled = !(enabled);
			// test for change
			if ((DateClientDOB.Enabled != p_enabled) ||
				(TextClientAge.Enabled != p_disabled))
			{
				// set disposition
				DateClientDOB.Enabled = p_enabled;
				TextClientAge.Enabled = p_disabled;

				// Blank CustomFormat hides the date while age is typed directly. When the date is
				// in use, the age box is filled from it.
				if (!(enabled))
				{
					// set format
					DateClientDOB.CustomFormat = "          ";
					// test for age range error
					if (TheAge.Changed(TextForm.GetInt32(TextClientAge.Text)))
					{
					}
				}
				else
				{
					// set format
					DateClientDOB.CustomFormat = "MM/dd/yyyy";
					// test for age range error
					if (TheAge.Changed(DateClientDOB.Value))
					{
						// set age on control
						TextClientAge.Text = TextForm.SetInteger(TheAge.AgeLast);
					}
				}
			}
		}

		private void ResolveSpouseDOB()
		{
			// test value
			if (CheckSpouseDOB.Checked)
			{
				TextSpouseAge.Enabled = false;
				DateSpouseDOB.Enabled = true;
				DateSpouseDOB.CustomFormat = "MM/dd/yyyy";
				// Enabling the date recomputes the age from it right away.
				ResolveSpouseAge();
			}
			else
			{
				DateSpouseDOB.CustomFormat = "          ";
				DateSpouseDOB.Enabled = false;
				TextSpouseAge.Enabled = true;
			}
		}

		private void ResolveSpouseAge()
		{
			DateTime today = DateTime.Today;
			DateTime dob = DateSpouseDOB.Value;

			// compute age
			int age = today.Year - dob.Year;

			// account for birthday not yet achieved
			if ((today.Month < dob.Month) ||
				((today.Month == dob.Month) && (today.Day < dob.Day)))
			{
				age--;
			}

			// set age on control
			TextSpouseAge.Text = TextForm.SetInteger(age);
		}

		/// <summary>
		/// All spouse fields are cleared first. Unchecking drops anything entered, and re-checking
		/// starts from the defaults.
		/// </summary>
		private void ResolveHasSpouse()
		{
			// reset controls
			TextSpouseNameFirst.Text = String.Empty;
			TextSpouseNameMiddle.Text = String.Empty;
			TextSpouseNameLast.Text = String.Empty;
			CheckSpouseDOB.Checked = false;
			DateSpouseDOB.CustomFormat = "          ";
			DateSpouseDOB.Enabled = false;
			DateSpouseDOB.Value = DateTime.Today;
			TextSpouseAge.Enabled = true;
			TextSpouseAge.Text = String.Empty;
			RadioSpouseSexMale.Checked = false;
			RadioSpouseSexFemale.Checked = false;
			TextSpouseGrowth.Text = String.Empty;
			TextSpouseDeath.Text = String.Empty;

			// test for spouse
			if (CheckHasSpouse.Checked)
			{
				// enable controls
				PanelHasSpouse.Enabled = true;
				PanelSpouseDeath.Enabled = true;

				// set defaults
				TextSpouseAge.Text = TextForm.SetInteger(0);
				// Spouse sex defaults to the opposite of the client's. If the client's sex is
				// unset, the spouse becomes male.
				if (RadioClientSexMale.Checked)
				{
					RadioSpouseSexFemale.Checked = true;
				}
				else
				{
					RadioSpouseSexMale.Checked = true;
				}
				TextSpouseGrowth.Text = TextForm.SetPercent(3.00M, 2);
				// Death age defaults to the current age, "0".
				TextSpouseDeath.Text = TextSpouseAge.Text;
			}
			else
			{
				// disable controls
				PanelHasSpouse.Enabled = false;
				PanelSpouseDeath.Enabled = false;
			}
		}

		#endregion

		#region Title Support

		/// <summary>
		/// Bubble sort of list_ultimate: higher Age first, and equal ages by NameReverse ascending.
		/// index is a list position, and it is moved with its packet through every swap, so the
		/// same entry stays selected. For example, ages [40, 60] with index 0 become [60, 40] and
		/// the method returns 1. With 0 or 1 entries the loop never runs and index comes back
		/// unchanged.
		/// </summary>
		private int UltimateSort(int index)
		{
			for (int p = (list_ultimate.Count - 1); p > 0; p--)
			{
				for (int j = 0; j < p; j++)
				{
					bool exchange = false;
					Packet t_first = (Packet)list_ultimate[j];
					Packet t_second = (Packet)list_ultimate[j + 1];

					int first_age = t_first.GetInt32("Age");
					int second_age = t_second.GetInt32("Age");
					if (first_age < second_age)
					{
						exchange = true;
					}
					else if (first_age == second_age)
					{
						string first_name = t_first.GetString("NameReverse");
						string second_name = t_second.GetString("NameReverse");
						// Only a swap on a positive comparison keeps entries with equal keys in
						// their current order.
						if (String.Compare(first_name, second_name) == 1)
						{
							exchange = true;
						}
					}

					if (exchange)
					{
						list_ultimate[j] = t_second;
						list_ultimate[j + 1] = t_first;
						if (j == index)
						{
							index++;
						}
						else if ((j + 1) == index)
						{
							index--;
						}
					}
				}
			}
			return index;
		}

		private void UltimateFill(int index)
		{
			// text lines under headings
			// data lines under text lines

			// suspend
			GridUltimate.Suspend();

			// reset
			GridUltimate.Reset();

			// set geometry
			GridUltimate.AutoSelect = LedgerAutoSelect.Row;

			// declare value
			int t_row, t_count, j;
			decimal d_total = 0;

			// get font factor
			float ff = GetFontFactor(GetFontSize());

			// fixed colum widths
			GridUltimate.XSize(01, (int)(216 * ff));
			GridUltimate.XSize(02, (int)(024 * ff));
			GridUltimate.XSize(03, (int)(080 * ff));

			// sizes
			GridUltimate.YSize(1, (int)(16 * ff));
			GridUltimate.YSize(2, (int)(16 * ff));
			GridUltimate.HeadingSize = 2;

			// set font
			GridUltimate.FontName = GridUltimate.Font.Name;
			GridUltimate.FontSize = (int)((float)GridUltimate.Font.Size * 1.00F);
			GridUltimate.FontBold = false;

			// titles
			GridUltimate.CellAlignX = (int)StringAlignment.Near;
			GridUltimate[1, 2] = "Name";
			GridUltimate.CellAlignX = (int)StringAlignment.Center;
			GridUltimate[2, 2] = "Age";
			GridUltimate[3, 1] = "Disbursal";
			GridUltimate[3, 2] = "Percentage";

			// test for have items
			t_count = list_ultimate.Count;
			if (t_count > 0)
			{
				// set font
				GridUltimate.FontName = GridUltimate.Font.Name;
				GridUltimate.FontSize = (int)((float)GridUltimate.Font.Size * 1.00F);
				GridUltimate.FontBold = false;

				// loop through items
				for (j = 0; j < t_count; j++)
				{
					// locate row
					t_row = GridUltimate.HeadingSize + j + 1;
					GridUltimate.YSize(t_row, (int)(16 * ff));

					// get fields
					Packet pack = (Packet)list_ultimate[j];

					// package for display
					GridUltimate.CellAlignX = (int)StringAlignment.Near;
					string p_first = pack.GetString("NameFirst");
					string p_middle = pack.GetString("NameMiddle");
					string p_last = pack.GetString("NameLast");
					GridUltimate[1, t_row] = PersonName.NameFullReverse(p_first, p_middle, p_last);
					GridUltimate.CellAlignX = (int)StringAlignment.Far;
					GridUltimate[2, t_row] = TextForm.SetInteger(pack.GetInt32("Age"));
					GridUltimate[3, t_row] = TextForm.SetPercent(pack.GetDecimal("Disburse"), 2);
					// The total is a plain sum of the Disburse values.
					d_total = d_total + pack.GetDecimal("Disburse");
				}

				// set bold
				GridUltimate.FontName = GridUltimate.Font.Name;
				GridUltimate.FontSize = (int)((float)GridUltimate.Font.Size * 1.00F);
				GridUltimate.FontBold = true;

				// set total
				t_row = GridUltimate.HeadingSize + t_count + 1;
				GridUltimate.CellAlignX = (int)StringAlignment.Near;
				GridUltimate[1, t_row] = "Total:  " + t_count.ToString();
				GridUltimate.CellAlignX = (int)StringAlignment.Far;
				GridUltimate[3, t_row] = TextForm.SetPercent(d_total, 2);

				// include footnote
				GridUltimate.FootnoteSize = 1;

				// reset selection
				GridUltimate.SelectedY = index;

				// enable controls
				GridUltimate.Enabled = true;
				// Adding is blocked once the list reaches list_ultimate_max entries.
				if (t_count < list_ultimate_max)
				{
					PushUltAdd.Enabled = true;
				}
				else
				{
					PushUltAdd.Enabled = false;
				}
				PushUltEdit.Enabled = true;
				PushUltDelete.Enabled = true;
			}
			else
			{
				// disable controls
				GridUltimate.Enabled = false;
				PushUltAdd.Enabled = true;
				PushUltEdit.Enabled = false;
				PushUltDelete.Enabled = false;
			}

			// resume
			GridUltimate.Resume();
		}

		#endregion

		#region Value Support

		private int GetAccountType()
		{
			// Returns the index of the first checked button, or -1 if none is checked.
			int r_val = -1;
			for (int j = 0; j < ctrl_a_type.Count; j++)
			{
				if (((RadioButton)ctrl_a_type[j]).Checked)
				{
					r_val = j;
					break;
				}
			}
			return r_val;
		}

		private void SetAccountType(int t)
		{
			// resolve value
			t = Math.Max(0, Math.Min((ctrl_a_type.Count - 1), t));

			// select radio button
			((RadioButton)ctrl_a_type[t]).Checked = true;
		}

		private int GetProductType()
		{
			int r_val = -1;
			for (int j = 0; j < ctrl_p_type.Count; j++)
			{
				if (((RadioButton)ctrl_p_type[j]).Checked)
				{
					r_val = j;
					break;
				}
			}
			return r_val;
		}

		private void SetProductType(int t)
		{
			// resolve value
			t = Math.Max(0, Math.Min((ctrl_p_type.Count - 1), t));

			// Steps down from the clamped index to the nearest enabled button.
			while (!((RadioButton)ctrl_p_type[t]).Enabled)
			{
				t--;
			}

			// select radio button
			((RadioButton)ctrl_p_type[t]).Checked = true;
		}

		#endregion

		#region Calculation Support

		/// <summary>
		/// Runs a goal-seek calculation with its results in DataFind. Describe, person and input
		/// pages are pulled in that order, and the first Validation failure switches to its tab,
		/// focuses its control and skips the calculation.
		/// </summary>
		private void DoFind(int find_type, decimal find_target)
		{
			QuoteDirty = true;
			Application.DoEvents();
			bool ignore = false;

			// update packets
			try
			{
				// pull data from describe page
				PullDataDescribe(false);

				// pull data from person page
				PullDataPerson(false);

				// pull data from input page
				PullDataIn(false);
			}
			catch (Validation e)
			{
				ignore = true;

				// select page
				TabMain.SelectedTab = e.TheTab;

				// set control focus
				e.TheControl.Focus();

				// display error text
				MessageBox.Show(e.Message, "Error",
					MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation);
			}

			// test for errors
			if (!ignore)
			{
				// denote find
				DataIn["FindType"] = find_type;
				DataIn["FindTarget"] = find_target;

				// cursor to hourglass
				this.Cursor = Cursors.WaitCursor;

				// test for proxy
				if (p_mode == ProxyMode.Server)
				{
					BaseCalcLoad.Service(this, p_setup,
						ServiceURL, ServiceTimeout,
						ServiceGate, ServiceKey,
						"StretchCalc", DataPerson, DataIn, DataFind, "Find");
				}
				else
				{
					// make the calculations
					BaseCalcLoad.Invoke(RPath, "StretchCalc",
						DataPerson, DataIn, DataFind, "Find");
				}

				// disable dependencies
				NoValue();

				// cursor to default
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Each Do method builds only when its Valid flag is false and calls the method it depends
		/// on first. A validation failure leaves the flag false, so the next call tries again.
		/// </summary>
		private bool DoValue()
		{
			if (!ValidValue)
			{
				QuoteDirty = true;
				Application.DoEvents();
				bool ignore = false;

				// update packets
				try
				{
					// pull data from describe page
					PullDataDescribe(false);

					// pull data from person page
					PullDataPerson(false);

					// pull data from input page
					PullDataIn(false);
				}
				catch (Validation e)
				{
					ignore = true;

					// select page
					TabMain.SelectedTab = e.TheTab;

					// set control focus
					e.TheControl.Focus();

					// display error text
					MessageBox.Show(e.Message, "Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Exclamation);
				}

				// test for errors
				if (!ignore)
				{
					// cursor to hourglass
					this.Cursor = Cursors.WaitCursor;

					// test for proxy
					if (p_mode == ProxyMode.Server)
					{
						BaseCalcLoad.Service(this, p_setup,
							ServiceURL, ServiceTimeout,
							ServiceGate, ServiceKey,
							"StretchCalc", DataPerson, DataIn, DataOut, "Values");
					}
					else
					{
						// make the calculations
						BaseCalcLoad.Invoke(RPath, "StretchCalc",
							DataPerson, DataIn, DataOut, "Values");
					}

					// denote valid data
					ValidValue = true;

					// denote graphs for this quote
					string l = DataOut.GetString("GraphList");
					// Splitting an empty string would give one empty name, so an empty GraphList
					// yields an empty array.
					string[] g_list = new string[0];
					if (l.Length > 0)
					{
						g_list = l.Split(',');
					}
					GraphNameList(g_list);

					// denote presentations for this quote
					string l1 = String.Empty;

					// informational items
					l1 = l1 + "\tStretch_LeastFavoriteUncle";
					l1 = l1 + "\tStretchConcept";
					l1 = l1 + "\tRisk";

					// normal exit
					string[] present_list = new string[0];
					if (l1.Length > 0)
					{
						// The list starts with a tab. Trim removes it, and Split with no arguments
						// splits on whitespace, giving three names.
						present_list = l1.Trim().Split();
					}
					PresentNameList(present_list);

					// cursor to default
					this.Cursor = Cursors.Default;
				}
			}
			return ValidValue;
		}

		private bool DoGraphMake()
		{
			// perform preparation for graphs
			if (!ValidGraphMake)
			{
				// perform dependency
				if (DoValue())
				{
					QuoteDirty = true;
					Application.DoEvents();

					// locate graph item
					StretchForm.GraphItem t_item = null;
					if (DropGraph.SelectedItem != null)
					{
						t_item = (StretchForm.GraphItem)DropGraph.SelectedItem;
					}

					// test for have graph
					if (t_item != null)
					{
						// prepare for this graph
						GraphInvoke(t_item.name, TheGraph);

						// prepare for clip slider
						TrackGraph.Visible = false;
						TrackGraph.Tag = null;
						TrackGraph.Value = 0;
						TrackGraph.Minimum = 0;
						TrackGraph.Maximum = 0;

						// test for clipping
						if (t_item.track)
						{
							ArrayList list = TheGraph.ColumnGet();
							// A slider needs at least two columns. Otherwise it stays hidden and
							// Tag stays null, and the graph is drawn unclipped.
							if (list.Count > 1)
							{
								TrackGraph.Maximum = list.Count - 1;
								TrackGraph.Minimum = 0;
								decimal drate = GetClipRate(t_item.name);
								TrackGraph.Value = (int)((decimal)TrackGraph.Maximum
									* drate * 0.01M);
								int p_start = 0;
								// The slider position picks a column, and that column's index is
								// where the clipping ends. With 11 columns and a clip rate of 50,
								// Maximum is 10, Value is 5 and clipping runs up to column 5's
								// index.
								int p_last = ((GraphColumn)list[TrackGraph.Value]).index;
								TheGraph.ClippingOn(p_start, p_last);
								// Tag holds the graph name only while the slider is active.
								TrackGraph.Tag = t_item.name;
								TrackGraph.Visible = true;
							}
						}

						// describe graph
						LabelGraphText.Text = TheGraph.Description;

						// denote valid data
						ValidGraphMake = true;
					}
				}
			}

			// return value
			return ValidGraphMake;
		}

		private bool DoGraphShow()
		{
			// perform preparation for show
			if (!ValidGraphShow)
			{
				// perform dependency
				if (DoGraphMake())
				{
					Application.DoEvents();

					// denote graph
					GraphDisplay(TheGraph, PictureGraph);

					// denote valid data
					ValidGraphShow = true;
				}
			}

			// return value
			return ValidGraphShow;
		}

		private bool DoOutput()
		{
			// perform preparation for output
			if (!ValidOutput)
			{
				// perform dependency
				if (DoValue())
				{
					QuoteDirty = true;
					Application.DoEvents();
					bool ignore = false;

					// update options packet
					try
					{
						// test for validations
						switch (Mode)
						{
							// batch and main cases
							case BaseFormMode.Batch:
							case BaseFormMode.Main:
								if (DataPerson.GetString("AgentName").Length == 0)
								{
									throw new Validation("Enter the advisor name",
										TextAgentNameFirst);
								}
								if (DataPerson.GetString("AgentAgency").Length == 0)
								{
									throw new Validation("Enter the advisor company",
										TextAgentAgency);
								}
								if (DataPerson.GetString("ClientName").Length == 0)
								{
									throw new Validation("Enter the client name",
										TextClientNameFirst);
								}
								break;
						}

						// pull data from options page
						PullDataOptPrint(false);
					}
					catch (Validation e)
					{
						ignore = true;

						// select page
						TabMain.SelectedTab = e.TheTab;

						// set control focus
						e.TheControl.Focus();

						// display error text
						MessageBox.Show(e.Message, "Error",
							MessageBoxButtons.OK,
							MessageBoxIcon.Exclamation);
					}

					// test for errors
					if (!ignore)
					{
						// cursor to hourglass
						this.Cursor = Cursors.WaitCursor;

						// reset data needed for print preview
						TheCanvas.Reset(String.Empty);

						// determine if any pages are being printed
						bool any_page = false;
						string[] o_list = DataOptPrint.ListValue();
						foreach (string o_name in o_list)
						{
							// Printing happens only if some option whose name starts with "Page"
							// is set to 1. If none is, the canvas stays reset but ValidOutput
							// still becomes true.
							if (o_name.StartsWith("Page"))
							{
								if (DataOptPrint.GetInt32(o_name) == 1)
								{
									any_page = true;
									break;
								}
							}
						}

						// print to memory canvas
						if (any_page)
						{
							// test for proxy
							if (p_mode == ProxyMode.Server)
							{
								BasePrintLoad.Service(this, p_setup,
									ServiceURL, ServiceTimeout,
									ServiceGate, ServiceKey,
									"StretchPrint", "TIFF",
									DataPerson, DataIn, DataOut, DataOptPrint, TheCanvas);
							}
							else
							{
								BasePrintLoad.Invoke(RPath, "StretchPrint",
									DataPerson, DataIn, DataOut, DataOptPrint, TheCanvas);
							}
						}

						// denote valid data
						ValidOutput = true;

						// cursor to default
						this.Cursor = Cursors.Default;
					}
				}
			}
			return ValidOutput;
		}

		private bool DoPreview()
		{
			// test for need to build
			if (!ValidPreview)
			{
				// perform dependency
				if (DoOutput())
				{
					Application.DoEvents();

					// determine dots per inch
					int p_dpi = PreviewPrint.PixelPerInch((decimal)TheCanvas.PageMaxWidth / 1440);

					// build preview
					TheCanvas.DrawResolution = p_dpi;
					TheCanvas.ToPreview(PreviewPrint);

					// denote valid data
					ValidPreview = true;
				}
			}

			// return status
			return ValidPreview;
		}

		/// <summary>
		/// Invalidation cascades in the same order the Do methods build: value, then graph make and
		/// output, then graph show and preview. Each level clears only if it was valid, so repeated
		/// calls from every TextChanged handler cost little. QuoteDirty is set even when nothing
		/// was valid.
		/// </summary>
		private void NoValue()
		{
			QuoteDirty = true;
			// invalidate downstream
			if (ValidValue)
			{
				ValidValue = false;
				NoGraphMake();
				NoOutput();
			}
		}

		private void NoGraphMake()
		{
			QuoteDirty = true;
			if (ValidGraphMake)
			{
				ValidGraphMake = false;
				TheGraph.Reset();
				LabelGraphText.Text = String.Empty;
				NoGraphShow();
			}
		}

		private void NoGraphShow()
		{
			// enforce dependencies
			if (ValidGraphShow)
			{
				// prepare for re-display
				ValidGraphShow = false;
				PictureGraph.Image = null;
			}
		}

		private void NoOutput()
		{
			QuoteDirty = true;
			if (ValidOutput)
			{
				ValidOutput = false;
				TheCanvas.Reset(string.Empty);
				NoPreview();
			}
		}

		private void NoPreview()
		{
			if (ValidPreview)
			{
				ValidPreview = false;

				// unload previous sheets
				PreviewPrint.Reset();
			}
		}

		#endregion

		#region Font Size Support

		private int GetFontSize()
		{
			return font_size;
		}

		private float GetFontFactor(int f_size)
		{
			return FontSize.Factor(f_size);
		}

		private void FontSizeChange(int f_size)
		{
			// set new size
			font_size = f_size;

			// set menu toggle
			FontSizeMenu();

			// update geometry
			ResolveSizer();

			// set initialization
			Init.TokenSet("FontSize", font_size);
		}

		private void FontSizeMenu()
		{
			// set check indication
			int i_count = MainViewSize.MenuItems.Count;

			// loop over menu items
			for (int j = 0; j < i_count; j++)
			{
				// test for font size
				if (j == font_size)
				{
					// set bit
					MainViewSize.MenuItems[j].Checked = true;
				}
				else
				{
					// clear bit
					MainViewSize.MenuItems[j].Checked = false;
				}
			}
		}

		#endregion 

		#region Sizer Support

		private void ResolveSizer()
		{
			float ff = GetFontFactor(GetFontSize());
			TheSizer.Update(ff);
			TheSizer.FormMin(ff);
		}

		#endregion

		#region Form Event Handlers

		private void StretchForm_Load(object sender, System.EventArgs e)
		{
			// apply font size
			ResolveSizer();

			// open database access
			Init.FormLoad(this);
		}

		private void StretchForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// test for form mode
			switch (Mode)
			{
				// Batch mode saves the current entries as defaults with no validation. Main mode
				// cancels the close if StoreResolve returns false.
				case BaseFormMode.Batch:
					// save current item to memory
					PullDataDescribe(true);
					PullDataPerson(true);
					PullDataIn(true);
					PullDataOptPrint(true);
					StoreSaveDefault();
					break;
				case BaseFormMode.Main:
					// test for abandon
					if (!StoreResolve())
					{
						e.Cancel = true;
					}
					break;
				// A Quote closed with OK needs a successful output build and, if the description
				// page is shown, a non-empty description. Otherwise the close is cancelled.
				case BaseFormMode.Quote:
					// test for print to file
					if (DialogResult == DialogResult.OK)
					{
						// enforce valid entry
						if (DoOutput())
						{
							// test description
							if (TabMain.TabPages.Contains(PageDescription) &&
								(DataDescribe.GetString("Description").Length == 0))
							{
								TabMain.SelectedTab = PageDescription;
								TextDescription.Focus();
								MessageBox.Show("Enter a description", "Error",
									MessageBoxButtons.OK,
									MessageBoxIcon.Exclamation);
								e.Cancel = true;
							}
						}
						else
						{
							e.Cancel = true;
						}
					}
					break;
				default:
					// do nothing
					break;
			}

			// validate closing
			if (!e.Cancel)
			{
				Init.FormSave(this);
			}
		}

		private void StretchForm_Activated(object sender, System.EventArgs e)
		{
			// test for expired
			if (AutoExpire)
			{
				// The flag is cleared before showing About, so the reactivation that follows the
				// dialog does not show it again.
				AutoExpire = false;
				MainHelpAbout.PerformClick();

				// allow the screen to display before continuing
				Application.DoEvents();
			}

			// test for automatic
			if (Init.Exists("AutoTutorial"))
			{
				if (Init.GetBoolean("AutoTutorial"))
				{
					ShowTutorial();
				}
				// The token is removed after the first check, so the tutorial starts automatically
				// at most once.
				Init.TokenClear("AutoTutorial");
			}
		}

		#endregion

		#region Main Callbacks

		private void MainFileNew_Click(object sender, System.EventArgs e)
		{
			if (StoreResolve())
			{
				// prepare for new content
				StoreReset();

				// build defaults
				StoreNew();
			}
		}

		private void MainFileOpen_Click(object sender, System.EventArgs e)
		{
			// resolve dependencies
			if (StoreResolve())
			{
				// load from database
				StoreLoad();
			}
		}

		private void MainFileSave_Click(object sender, System.EventArgs e)
		{
			// enforce valid entry
			if (DoValue())
			{
				// force save
				StoreSave();
			}
		}

		private void MainFileSaveDefault_Click(object sender, EventArgs e)
		{
			// save current item to memory
			PullDataDescribe(true);
			PullDataPerson(true);
			PullDataIn(true);
			PullDataOptPrint(true);
			StoreSaveDefault();
		}

		private void MainFileBackup_Click(object sender, EventArgs e)
		{
			// create backup
			TheStore.Backup(this, Init, GetFontFactor(GetFontSize()));
		}

		private void MainFileRestore_Click(object sender, EventArgs e)
		{
			// restore backup
			TheStore.Restore(this, Init, GetFontFactor(GetFontSize()));
		}

		private void MainFileUpdate_Click(object sender, System.EventArgs e)
		{
			// force abort
			if (IsBetaUpgrade)
			{
				MessageBox.Show(this, "This beta version of the software cannot use internet update.",
					"Beta Version", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			// perform update
			if (AppUpdate.UpdateAsk(this, GetFontFactor(GetFontSize()),
				p_setup, false) == DialogResult.Yes)
			{
				// restart: DoForm runs the update once the form has closed with Retry
				this.DialogResult = DialogResult.Retry;
			}
		}

		private void MainFileExit_Click(object sender, System.EventArgs e)
		{
			// cancel  close
			this.DialogResult = DialogResult.Cancel;
		}

		private void MainViewSizeSmallest_Click(object sender, EventArgs e)
		{
			FontSizeChange(0);
		}

		private void MainViewSizeSmall_Click(object sender, EventArgs e)
		{
			FontSizeChange(1);
		}

		private void MainViewSizeMedium_Click(object sender, EventArgs e)
		{
			FontSizeChange(2);
		}

		private void MainViewSizeLarge_Click(object sender, EventArgs e)
		{
			FontSizeChange(3);
		}

		private void MainViewSizeLargest_Click(object sender, EventArgs e)
		{
			FontSizeChange(4);
		}

		private void MainHelpContents_Click(object sender, System.EventArgs e)
		{
			ShowHelpFile(string.Empty);
		}

		private void MainHelpTutorial_Click(object sender, System.EventArgs e)
		{
			ShowTutorial();
		}

		private void MainHelpAbout_Click(object sender, System.EventArgs e)
		{
			// form packets
			string t_code = CRecord.code;
			string t_effective = CRecord.date_on;
			string t_expire = CRecord.date_off;

			// provide details
			FormAbout ab = new FormAbout(RName, t_code,
				t_effective, t_expire, UpdateNext, CompanyLink);
			ab.Text = "About " + NameProduct;
			ab.ShowDialog(this);
		}

		#endregion Main Callbacks

		#region Tab Event Handlers

		#region Tabs Event Handlers

		private void TabMain_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// test for constructing
			if (this.IsHandleCreated)
			{
				// allow tab to finish painting
				Application.DoEvents();

				// test for selector
				switch (TabMain.SelectedTab.Name)
				{
					case "PageGraph":
						DoGraphShow();
						break;
					case "PagePreview":
						DoPreview();
						break;
					case "PagePresent":
						DoValue();
						break;
				}
			}
		}
		#endregion

		#region Person Event Handlers

		#region Client Events

		private void TextAgentNameFirst_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextAgentNameMiddle_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextAgentNameLast_TextChanged(object sender, EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void CheckTaxAdvisor_CheckedChanged(object sender, EventArgs e)
		{
			// invalidate all
			NoValue();

			// resolve enabled for broker data
			ResolveBroker();
		}

		private void TextAgentAgency_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextAgentAddress_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextAgentCity_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void DropAgentState_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextAgentZip_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextAgentPhone_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextAgentEMail_TextChanged(object sender, EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextAgentLicense_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		#endregion

		#region Broker Events

		private void TextBrokerName_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextBrokerAddress_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextBrokerCity_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void DropBrokerState_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextBrokerZip_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextBrokerPhone_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		#endregion

		#region Client Events

		private void TextClientNameFirst_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextClientNameMiddle_TextChanged(object sender, EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextClientNameLast_TextChanged(object sender, EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextClientAddress_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextClientCity_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void DropClientState_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// update rate
			TheState.Changed((StateItem)DropClientState.SelectedItem);

			// invalidate all
			NoValue();
		}

		private void TextClientZip_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextClientPhone_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextClientEMail_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void CheckClientDOB_CheckedChanged(object sender, System.EventArgs e)
		{
			// resolve enabled state
			ResolveClientDOB(CheckClientDOB.Checked);

			// invalidate all
			NoValue();
		}

		private void DateClientDOB_ValueChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void DateClientDOB_Leave(object sender, System.EventArgs e)
		{
			// test for age range error
			if (TheAge.Changed(DateClientDOB.Value))
			{
				// set age on control
				TextClientAge.Text = TextForm.SetInteger(TheAge.AgeLast);
			}
		}

		private void TextClientAge_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextClientAge_Leave(object sender, EventArgs e)
		{
			// set and validate age range
			TextClientAge.Text = TextForm.SetInteger(TextForm.GetInt32(TextClientAge.Text));
			TheAge.Changed(TextForm.GetInt32(TextClientAge.Text));
		}

		private void RadioClientSexMale_CheckedChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void RadioClientSexFemale_CheckedChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void PushNotes_Click(object sender, EventArgs e)
		{
			// transfer notes
			FormEditNotes f = new FormEditNotes(GetFontFactor(GetFontSize()));
			f.Init.Parent = this.Init;
			f.TextNotes.Text = client_notes;

			// test for save
			if (f.ShowDialog(this) == DialogResult.OK)
			{
				client_notes = f.TextNotes.Text;

				// validate name as it is used in graphs
				NoValue();
			}
		}

		#endregion

		private void TextDescription_TextChanged(object sender, EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		#region Spouse Events

		private void CheckHasSpouse_CheckedChanged(object sender, EventArgs e)
		{
			// resolve spouse data
			ResolveHasSpouse();

			// invalidate all
			NoValue();
		}

		private void TextSpouseNameFirst_TextChanged(object sender, EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextSpouseNameMiddle_TextChanged(object sender, EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextSpouseNameLast_TextChanged(object sender, EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void CheckSpouseDOB_CheckedChanged(object sender, EventArgs e)
		{
			// resolve spouse age methods enabled state
			ResolveSpouseDOB();

			// invalidate all
			NoValue();
		}

		private void DateSpouseDOB_ValueChanged(object sender, EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void DateSpouseDOB_Leave(object sender, EventArgs e)
		{
			// resolve age
			ResolveSpouseAge();
		}

		private void TextSpouseAge_TextChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void TextSpouseAge_Enter(object sender, EventArgs e)
		{
			// signal no change
			TextSpouseAge.Tag = TextSpouseAge.Text;
		}

		private void TextSpouseAge_Leave(object sender, EventArgs e)
		{
			int age = TextForm.GetInt32(TextSpouseAge.Text);
			// Rewriting the parsed value normalizes the text before it is compared with Tag.
			TextSpouseAge.Text = TextForm.SetInteger(age);

			// test for change
			if ((string)TextSpouseAge.Tag != TextSpouseAge.Text)
			{
				// invalidate all
				NoValue();
			}
		}

		private void RadioSpouseSexMale_CheckedChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		private void RadioSpouseSexFemale_CheckedChanged(object sender, System.EventArgs e)
		{
			// invalidate all
			NoValue();
		}

		#endregion

		#endregion

		#endregion
	}
}
