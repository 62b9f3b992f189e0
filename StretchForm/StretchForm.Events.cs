/*
 * Event handlers for the stretch IRA form: input fields, the ultimate-increase list, the deposit
 * and withdrawal schedules, life-expectancy estimates, the graph, print and PDF output, the
 * illustration hand-off and presentations. Most text fields use an Enter/Leave pair. Enter saves
 * the displayed text in Tag and, for decimal fields, shows the bare number. Leave clamps and
 * reformats the value, then calls NoValue if the text differs from Tag. Dialog-driven edits copy
 * data out to a child form or Packet and copy it back only on OK, then call NoValue. Print options
 * call NoOutput and rebuild the preview only while it is visible.
 */
using System;
using System.Text;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using Library;

namespace StretchForm {
	/// <summary>
	/// Stretch IRA system.
	/// </summary>
	public partial class StretchForm : BaseForm {
#pragma warning restore 1591

		// SET: spouse growth
		void TextSpouseGrowth_Enter( object sender, EventArgs e ) {
			// Tag holds the formatted text so Leave can tell whether anything changed; the field
			// then shows the plain number in invariant culture for editing.
			TextSpouseGrowth.Tag = TextSpouseGrowth.Text;
			TextSpouseGrowth.Text = TextForm.GetDecimal( TextSpouseGrowth.Text ).ToString(CultureInfo.InvariantCulture);
		}
		void TextSpouseGrowth_Leave( object sender, EventArgs e ) {
			// Clamps to 0..8 and shows two decimals; typed 9.5 becomes 8.00 and -1 becomes 0.00.
			TextSpouseGrowth.Text = TextForm.SetPercent( Math.Max( 0.0M, Math.Min( 8.00M, TextForm.GetDecimal( TextSpouseGrowth.Text ) ) ), 2 );
			// Formatted strings are compared, so a re-entry that formats to the same text does not
			// call NoValue.
			if ( TextSpouseGrowth.Text != (string)TextSpouseGrowth.Tag ) NoValue();
		}

		// SET: ultimate increase
		void GridUltimate_FontChanged( object sender, EventArgs e ) {
			// Refills the grid while keeping the currently selected row.
			UltimateFill( GridUltimate.SelectedY );
		}
		void GridUltimate_DoubleClick( object sender, EventArgs e ) {
			Point mouse = Cursor.Position;
			Point point = GridUltimate.PointToScreen( Point.Empty );
			// Converts the screen cursor position to grid-relative coordinates by subtracting the
			// grid's screen origin.
			int mx = mouse.X - point.X;
			int my = mouse.Y - point.Y;
			int dx = 0;
			int dy = 0;
			GridUltimate.HitTest( mx, my, ref dx, ref dy );
			// A hit whose dy is zero is ignored; otherwise the Edit button's handler runs, and
			// that handler still requires a selected row.
			if ( dy != 0 ) PushUltEdit.PerformClick();
		}
		void PushUltAdd_Click( object sender, EventArgs e ) {
			FormUltimate form = new FormUltimate( GetFontFactor( GetFontSize() ) );
			form.ShowHelpFile += new CallbackShowHelpFile( ShowHelpFile );
			form.Init.Parent = Init;
			Packet data = new Packet();
			// New entries start with Growth of 3.00 before the dialog opens.
			data["Growth"] = 3.00M;
			form.Data = data;
			if ( form.ShowDialog( Form.ActiveForm ) == DialogResult.OK ) {
				list_ultimate.Add( form.Data );
				// The new entry is appended last, and UltimateSort returns the row it occupies
				// after sorting so UltimateFill can select it.
				int row = UltimateSort( list_ultimate.Count - 1 );
				UltimateFill( row );
				NoValue();
			}
		}
		void PushUltEdit_Click( object sender, EventArgs e ) {
			// As with delete, nothing happens unless a row is selected.
			int row = GridUltimate.SelectedY;
			// -1 means no row is selected.
			if ( row == -1 ) return;
			FormUltimate form = new FormUltimate( GetFontFactor( GetFontSize() ) );
			form.ShowHelpFile += new CallbackShowHelpFile( ShowHelpFile );
			form.Init.Parent = Init;
			// The dialog is given the stored Packet itself; on OK the list slot is replaced with
			// whatever form.Data returns.
			form.Data = (Packet)list_ultimate[row];
			if ( form.ShowDialog( Form.ActiveForm ) == DialogResult.OK ) {
				list_ultimate[row] = form.Data;
				// Sorting can move the edited entry, so the returned row is the one reselected.
				row = UltimateSort( row );
				UltimateFill( row );
				NoValue();
			}
		}
		void PushUltDelete_Click( object sender, EventArgs e ) {
			int row = GridUltimate.SelectedY;
			if( row != -1 ) {
				// The confirmation names the entry by its Name field; answering No leaves the list
				// untouched.
				if ( MessageBox.Show( this, "Remove " + ((Packet)list_ultimate[row]).GetString( "Name" ) + "?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes ) {
					list_ultimate.RemoveAt( row );
					// After a removal the selection goes back to row 0.
					UltimateFill( 0 );
					NoValue();
				}
			}
		}

		// SET: account type
		void RadioAccountTradIRA_CheckedChanged( object sender, EventArgs e ) {
			// CheckedChanged fires for the button being cleared as well as the one being set; the
			// Checked test makes each switch run ResolveAccountType and NoValue once.
			if ( ((RadioButton)sender).Checked ) {
				ResolveAccountType();
				NoValue();
			}
		}
		void RadioAccountRothIRA_CheckedChanged( object sender, EventArgs e ) {
			if ( ((RadioButton)sender).Checked ) {
				ResolveAccountType();
				NoValue();
			}
		}
		void RadioAccountNonQualified_CheckedChanged( object sender, EventArgs e ) {
			if ( ((RadioButton)sender).Checked ) {
				ResolveAccountType();
				NoValue();
			}
		}

		// SET: product type
		void RadioProductTradFixed_CheckedChanged( object sender, EventArgs e ) {
			// Same pattern as the account type radios: only the newly checked button triggers
			// ResolveProductType.
			if ( ((RadioButton)sender).Checked ) {
				ResolveProductType();
				NoValue();
			}
		}
		void RadioProductFixedIndexed_CheckedChanged( object sender, EventArgs e ) {
			if ( ((RadioButton)sender).Checked ) {
				ResolveProductType();
				NoValue();
			}
		}
		void RadioProductVariable_CheckedChanged( object sender, EventArgs e ) {
			if ( ((RadioButton)sender).Checked ) {
				ResolveProductType();
				NoValue();
			}
		}
		void RadioProductMutualFund_CheckedChanged( object sender, EventArgs e ) {
			if ( ((RadioButton)sender).Checked ) {
				ResolveProductType();
				NoValue();
			}
		}
		void RadioProductInvestment_CheckedChanged( object sender, EventArgs e ) {
			if ( ((RadioButton)sender).Checked ) {
				ResolveProductType();
				NoValue();
			}
		}

		// SET: account value
		void TextAccountValue_Enter( object sender, EventArgs e ) {
			TextAccountValue.Tag = TextAccountValue.Text;
			TextAccountValue.Text = TextForm.GetDecimal( TextAccountValue.Text ).ToString(CultureInfo.InvariantCulture);
		}
		void TextAccountValue_Leave( object sender, EventArgs e ) {
			// Dollar amounts have a floor of 0, no upper bound and no decimals.
			TextAccountValue.Text = TextForm.SetDollar( Math.Max( 0.0M, TextForm.GetDecimal( TextAccountValue.Text ) ), 0 );
			if ( TextAccountValue.Text != (string)TextAccountValue.Tag ) NoValue();
		}
		void PushDeposits_Click( object sender, EventArgs e ) {
			const int max = 115;

			FormViewOutlay form = new FormViewOutlay( GetFontFactor( GetFontSize() ) );
			form.Text = "Deposits";
			form.ShowHelpFile += new CallbackShowHelpFile( ShowHelpFile );
			form.Init.Parent = Init;
			// The editor covers TheAge.AgeLast through 115 inclusive; at age 70 that is 46 rows,
			// each indexed by age.
			int cfirst = TheAge.AgeLast;
			int clast = max;
			form.OutlayView.Reset( cfirst, clast );
			SortedList keys = new SortedList();
			form.OutlayView.Add( new string[] { "Annual", "Deposit" }, 1, 0, keys );
			// MD is indexed by age, and values are copied back only on OK, so Cancel leaves MD
			// unchanged.
			for ( int m=cfirst; m<=clast; m++ ) form.OutlayView[0,m] = MD[m];
			if ( form.ShowDialog( this ) == DialogResult.OK ) {
				for ( int m=cfirst; m<=clast; m++ ) MD[m] = form.OutlayView[0,m];
				NoValue();
			}
		}
		void PushWithdrawals_Click( object sender, EventArgs e ) {
			const int max = 115;

			FormViewOutlay form = new FormViewOutlay( GetFontFactor( GetFontSize() ) );
			form.Text = "Withdrawals";
			form.ShowHelpFile += new CallbackShowHelpFile( ShowHelpFile );
			form.Init.Parent = Init;
			int cfirst = TheAge.AgeLast;
			int clast = max;
			form.OutlayView.Reset( cfirst, clast );
			SortedList keys = new SortedList();
			form.OutlayView.Add( new string[] { "Minimum", "Annual", "Withdrawal" }, 1, 0, keys );
			// Same age range and copy-back rule as deposits, applied to MW.
			for ( int m=cfirst; m<=clast; m++ ) form.OutlayView[0,m] = MW[m];
			if ( form.ShowDialog( this ) == DialogResult.OK ) {
				for ( int m=cfirst; m<=clast; m++ ) MW[m] = form.OutlayView[0,m];
				NoValue();
			}
		}

		// SET: account rate
		void TextAccountRate_Enter( object sender, EventArgs e ) {
			TextAccountRate.Tag = TextAccountRate.Text;
			TextAccountRate.Text = TextForm.GetDecimal( TextAccountRate.Text ).ToString(CultureInfo.InvariantCulture);
		}
		void TextAccountRate_Leave( object sender, EventArgs e ) {
			// The cap depends on CheckTaxAdvisor: 18.00 when checked, 8.00 otherwise. A typed 12
			// stays 12.00 with the box checked but becomes 8.00 without it. A value already in the
			// field is not re-clamped when the box changes.
			if ( CheckTaxAdvisor.Checked ) TextAccountRate.Text = TextForm.SetPercent( Math.Max( 0.0M, Math.Min( 18.00M, TextForm.GetDecimal( TextAccountRate.Text ) ) ), 2 );
			else TextAccountRate.Text = TextForm.SetPercent( Math.Max( 0.0M, Math.Min( 8.00M, TextForm.GetDecimal( TextAccountRate.Text ) ) ), 2 );
			if ( TextAccountRate.Text != (string)TextAccountRate.Tag ) NoValue();
		}

		// SET: account guarantee
		void TextAccountGuarantee_Enter( object sender, EventArgs e ) {
			TextAccountGuarantee.Tag = TextAccountGuarantee.Text;
			TextAccountGuarantee.Text = TextForm.GetDecimal( TextAccountGuarantee.Text ).ToString(CultureInfo.InvariantCulture);
		}
		void TextAccountGuarantee_Leave( object sender, EventArgs e ) {
			// Guarantee is clamped to 0..4 percent.
			TextAccountGuarantee.Text = TextForm.SetPercent( Math.Max( 0.0M, Math.Min( 4.00M, TextForm.GetDecimal( TextAccountGuarantee.Text ) ) ), 2 );
			if ( TextAccountGuarantee.Text != (string)TextAccountGuarantee.Tag ) NoValue();
		}

		// SET: account bonus
		void TextAccountBonus_Enter( object sender, EventArgs e ) {
			TextAccountBonus.Tag = TextAccountBonus.Text;
			TextAccountBonus.Text = TextForm.GetDecimal( TextAccountBonus.Text ).ToString(CultureInfo.InvariantCulture);
		}
		void TextAccountBonus_Leave( object sender, EventArgs e ) {
			// Bonus is clamped to 0..20 percent.
			TextAccountBonus.Text = TextForm.SetPercent( Math.Max( 0.0M, Math.Min( 20.00M, TextForm.GetDecimal( TextAccountBonus.Text ) ) ), 2 );
			if ( TextAccountBonus.Text != (string)TextAccountBonus.Tag ) NoValue();
		}

		// SET: client death age
		void TextClientDeath_Enter( object sender, EventArgs e ) {
			// Only the text is saved; unlike the decimal fields, nothing is reformatted on entry.
			TextClientDeath.Tag = TextClientDeath.Text;
		}
		void TextClientDeath_Leave( object sender, EventArgs e ) {
			// Whole-number age clamped to 0..115.
			TextClientDeath.Text = TextForm.SetInteger( Math.Max( 0, Math.Min( 115, TextForm.GetInt32( TextClientDeath.Text ) ) ) );
			if ( TextClientDeath.Text != (string)TextClientDeath.Tag ) NoValue();
		}
		void PushClientEstimate_Click( object sender, EventArgs e ) {

			// fill in properties
			Packet person = new Packet();
			string name_first = TextClientNameFirst.Text.Trim();
			string name_middle = TextClientNameMiddle.Text.Trim();
			string name_last = TextClientNameLast.Text.Trim();
			// Names are trimmed before the full and reversed forms are built from them.
			string name_full = PersonName.NameFull( name_first, name_middle, name_last );
			string name_reverse = PersonName.NameFullReverse( name_first, name_middle, name_last );
			person["ClientNameFirst"] = name_first;
			person["ClientNameMiddle"] = name_middle;
			person["ClientNameLast"] = name_last;
			person["ClientName"] = name_full;
			person["ClientNameReverse"] = name_reverse;
			// The state comes from the client's state dropdown.
			StateItem stateitem = (StateItem)DropClientState.SelectedItem;
			person["ClientStateCode"] = stateitem.StateCode;
			person["ClientStateName"] = stateitem.StateName;
			// A date of birth is added only when its checkbox is ticked; otherwise only the typed
			// age goes in.
			if ( CheckClientDOB.Checked ) person["ClientDOB"] = DateClientDOB.Value;
			person["ClientAge"] = TextForm.GetInt32( TextClientAge.Text );
			// Sex is encoded as 0 for male and 1 for anything else.
			if ( RadioClientSexMale.Checked ) person["ClientSex"] = 0;
			else person["ClientSex"] = 1;

			// send packet to presentation
			Packet parm = new Packet();
			// The packet starts with the saved quiz answers, and the current person fields are
			// imported after them.
			parm.Import( life_exp_client );
			parm.Import( person );
			const string name = "LifeExpQuiz";
			if ( DoPresentation( name, parm ) == DialogResult.OK ) {
				// On OK the person fields are dropped from the result, so life_exp_client keeps
				// only the quiz data. Its LifeExpCalcAge then fills the death-age field directly,
				// without the 0..115 clamp that Leave applies.
				parm.DropPacket( person );
				life_exp_client.Reset();
				life_exp_client.Import( parm );
				TextClientDeath.Text = TextForm.SetInteger( life_exp_client.GetInt32( "LifeExpCalcAge" ) );
				NoValue();
			}

		}

		// SET: spouse death age
		void TextSpouseDeath_Enter( object sender, EventArgs e ) {
			TextSpouseDeath.Tag = TextSpouseDeath.Text;
		}
		void TextSpouseDeath_Leave( object sender, EventArgs e ) {
			TextSpouseDeath.Text = TextForm.SetInteger( Math.Max( 0, Math.Min( 115, TextForm.GetInt32( TextSpouseDeath.Text ) ) ) );
			if ( TextSpouseDeath.Text != (string)TextSpouseDeath.Tag ) NoValue();
		}
		void PushSpouseEstimate_Click( object sender, EventArgs e ) {

			// fill in properties
			Packet person = new Packet();
			string name_first = TextSpouseNameFirst.Text.Trim();
			string name_middle = TextSpouseNameMiddle.Text.Trim();
			string name_last = TextSpouseNameLast.Text.Trim();
			string name_full = PersonName.NameFull( name_first, name_middle, name_last );
			string name_reverse = PersonName.NameFullReverse( name_first, name_middle, name_last );
			// Spouse details are stored under Client-prefixed keys, the same keys the client
			// estimate sends to the same LifeExpQuiz presentation.
			person["ClientNameFirst"] = name_first;
			person["ClientNameMiddle"] = name_middle;
			person["ClientNameLast"] = name_last;
			person["ClientName"] = name_full;
			person["ClientNameReverse"] = name_reverse;
			// This also reads DropClientState, so the spouse estimate uses the client's state.
			StateItem stateitem = (StateItem)DropClientState.SelectedItem;
			person["ClientStateCode"] = stateitem.StateCode;
			person["ClientStateName"] = stateitem.StateName;
			if ( CheckSpouseDOB.Checked ) person["ClientDOB"] = DateSpouseDOB.Value;
			person["ClientAge"] = TextForm.GetInt32( TextSpouseAge.Text );
			if ( RadioSpouseSexMale.Checked ) person["ClientSex"] = 0;
			else person["ClientSex"] = 1;

			// send packet to presentation
			Packet parm = new Packet();
			parm.Import( life_exp_spouse );
			parm.Import( person );
			const string name = "LifeExpQuiz";
			if ( DoPresentation( name, parm ) == DialogResult.OK ) {
				parm.DropPacket( person );
				life_exp_spouse.Reset();
				life_exp_spouse.Import( parm );
				// As for the client, the calculated age is written straight into the field,
				// bypassing Leave.
				TextSpouseDeath.Text = TextForm.SetInteger( life_exp_spouse.GetInt32( "LifeExpCalcAge" ) );
				NoValue();
			}

		}

		// SET: estate value
		void TextEstateValue_Enter( object sender, EventArgs e ) {
			TextEstateValue.Tag = TextEstateValue.Text;
			TextEstateValue.Text = TextForm.GetDecimal( TextEstateValue.Text ).ToString(CultureInfo.InvariantCulture);
		}
		void TextEstateValue_Leave( object sender, EventArgs e ) {
			// Estate value has a floor of 0, no upper bound and no decimals.
			TextEstateValue.Text = TextForm.SetDollar( Math.Max( 0.0M, TextForm.GetDecimal( TextEstateValue.Text ) ), 0 );
			if ( TextEstateValue.Text != (string)TextEstateValue.Tag ) NoValue();
		}

		// SET: estate rate
		void TextEstateRate_Enter( object sender, EventArgs e ) {
			TextEstateRate.Tag = TextEstateRate.Text;
			TextEstateRate.Text = TextForm.GetDecimal( TextEstateRate.Text ).ToString(CultureInfo.InvariantCulture);
		}
		void TextEstateRate_Leave( object sender, EventArgs e ) {
			// Estate rate is clamped to 0..10 percent.
			TextEstateRate.Text = TextForm.SetPercent( Math.Max( 0.0M, Math.Min( 10.00M, TextForm.GetDecimal( TextEstateRate.Text ) ) ), 2 );
			if ( TextEstateRate.Text != (string)TextEstateRate.Tag ) NoValue();
		}

		// SET: graph name
		void DropGraph_SelectedIndexChanged( object sender, EventArgs e ) {
			// A null selection is ignored. Otherwise NoGraphMake is called, and the graph is shown
			// again only if the picture is visible.
			if ( DropGraph.SelectedItem != null ) {
				NoGraphMake();
				if ( PictureGraph.Visible ) DoGraphShow();
			}
		}

		// SET: graph scale value
		void TrackGraph_ValueChanged( object sender, EventArgs e ) {
			// Tag holds the channel name; with no Tag the slider does nothing.
			if ( TrackGraph.Tag != null ) {
				string channel = TrackGraph.Tag.ToString();
				decimal val;
				if ( TrackGraph.Value == 0 ) val = 0;
				else if ( TrackGraph.Value == TrackGraph.Maximum ) val = 100;
				else val = (decimal)(int)( ( 100 * (decimal)TrackGraph.Value / (decimal)TrackGraph.Maximum ) + 0.99M );
				SetClipRate( channel, val );
				ArrayList col = TheGraph.ColumnGet();
				int first = 0;
				// The column list is indexed directly by the slider value, so it needs at least
				// Maximum + 1 entries. Clipping runs from index 0 to that column's index.
				int last = ((GraphColumn)col[TrackGraph.Value]).index;
				TheGraph.ClippingOn( first, last );
				GraphDisplay( TheGraph, PictureGraph );
			}
		}

		// SHOW: resize graph
		void PictureGraph_SizeChanged( object sender, EventArgs e ) {
			// Nothing is redrawn while minimized. A visible graph is redrawn at the new size; a
			// hidden one calls NoGraphShow.
			if ( this.WindowState != FormWindowState.Minimized ) {
				if ( PictureGraph.Visible ) {
					GraphDisplay( TheGraph, PictureGraph );
				} else NoGraphShow();
			}
		}

		// DO: edit graph
		void PictureGraph_MouseDown( object sender, MouseEventArgs e ) {
			if ( PictureGraph.Image != null ) {
				// A click counts only inside the drawn image's bounds and only while
				// LabelGraphNote is visible.
				if ( e.X < PictureGraph.Image.Size.Width ) {
				if ( e.Y < PictureGraph.Image.Size.Height ) {
				if ( LabelGraphNote.Visible ) {
					FormGraphView form = new FormGraphView();
					form.Init.Parent = Init;
					form.TheGraph = TheGraph;
					if ( form.ShowDialog( Form.ActiveForm ) == DialogResult.OK ) {
						string name = GraphNameGet();
						// The edited layout is saved in Init under "Layout" plus the graph name,
						// then the graph is redrawn and NoOutput is called.
						Init.TokenSet( "Layout" + name, TheGraph.Layout );
						GraphDisplay( TheGraph, PictureGraph );
						NoOutput();
					}
				}}}
			}
		}

		// SET: cover page on/off
		void CheckPrintCover_CheckedChanged( object sender, EventArgs e ) {
			NoOutput();
			// The preview is rebuilt immediately only when it is showing.
			if ( PreviewPrint.Visible ) DoPreview();
		}

		// SET: disclosure page on/off
		void CheckPrintDisclosure_CheckedChanged( object sender, EventArgs e ) {
			NoOutput();
			if ( PreviewPrint.Visible ) DoPreview();
		}

		// SET: comparison page on/off
		void CheckPrintCompare_CheckedChanged( object sender, EventArgs e ) {
			NoOutput();
			if ( PreviewPrint.Visible ) DoPreview();
		}

		// SET: report page on/off
		void CheckPrintReport_CheckedChanged( object sender, EventArgs e ) {
			NoOutput();
			if ( PreviewPrint.Visible ) DoPreview();
		}

		// SET: graph page on/off
		void CheckPrintGraph_CheckedChanged( object sender, EventArgs e ) {
			NoOutput();
			if ( PreviewPrint.Visible ) DoPreview();
		}

		// SET: select different printer
		void DropPrinter_SelectedIndexChanged( object sender, EventArgs e ) {
			NoOutput();
			if ( PreviewPrint.Visible ) DoPreview();
		}

		// DO: print the report
		void PushPrint_Click( object sender, EventArgs e ) {
			// An empty canvas is reported and nothing is sent to the printer.
			if ( TheCanvas.PageTotal == 0 ) {
				MessageBox.Show( "The output is empty.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}
			Cursor = Cursors.WaitCursor;
			try {
				// A separate canvas bound to the selected printer receives the pages via Import,
				// so TheCanvas itself is not reset.
				Canvas printer_canvas = new Canvas();
				printer_canvas.Reset( (string)DropPrinter.SelectedItem );
				// A true Status() is treated as a failure and raised so it reaches the same catch
				// as any print error.
				if ( printer_canvas.Status() ) throw new Exception( "Status Error" );
				printer_canvas.Import( TheCanvas );
				printer_canvas.Print( "Stretch IRA" );
				printer_canvas.Reset();
			} catch {
				MessageBox.Show( "The selected printer is offline, out of paper, or otherwise unavailable.\r\nPlease correct the problem or select a different printer.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
			// The cursor is restored after both success and failure, since the catch swallows
			// every exception.
			Cursor = Cursors.Default;
		}

		// DO: print the report to PDF
		void PushPDF_Click( object sender, EventArgs e ) {
			if ( TheCanvas.PageTotal == 0 ) {
				MessageBox.Show( "The output is empty.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "Adobe PDF Files (*.PDF)|*.PDF";
			// The dialog opens on the last exported name. The new name is saved before exporting,
			// so it is remembered even if the export fails.
			dialog.FileName = Init.GetString( "ExportPDF" );
			dialog.RestoreDirectory = true;
			if ( dialog.ShowDialog( this ) == DialogResult.OK ) {
				Init.TokenSet( "ExportPDF", dialog.FileName );
				// Pending messages are processed so the closed dialog repaints before the export
				// starts.
				Application.DoEvents();
				Cursor = Cursors.WaitCursor;
				try {
					TheCanvas.ExportToPDF( dialog.FileName );
				} catch {
					MessageBox.Show( this, "Cannot export to PDF (is the file being used by another process?)", "Error", MessageBoxButtons.OK, MessageBoxIcon.Information );
				}
				Cursor = Cursors.Default;
			}
		}

		// DO: convert to sales illustration
		void PushIllustration_Click( object sender, EventArgs e ) {

			// collect list of available products
			Cursor = Cursors.WaitCursor;
			ArrayList product_list = new ArrayList();
			// Scans every system registered under LibProdForm for products that can be
			// illustrated.
			ArrayList profSystems = Integrate.GetSystems( "LibProdForm" );
			for ( int z = 0, zlen = profSystems.Count; z < zlen; z++ ) {
				SysItem item = (SysItem) profSystems[z];
				// A system is skipped unless it is built for Illustration and has NameCompany,
				// NameProduct and ProductClass values.
				if ( !item.IsBuild( Illustration ) ) continue;
				if ( !item.Info.TestValue( "NameCompany" ) ) continue;
				if ( !item.Info.TestValue( "NameProduct" ) ) continue;
				if ( !item.Info.TestValue( "ProductClass" ) ) continue;
				string[] list = new string[0];
				string work = item.Info.GetString( "ProductClass" );
				if ( work.Length > 0 ) {
					// ProductClass is split on commas without trimming, so "Annuity, EIA" matches
					// only through its first entry.
					list = work.Split( new char[]{ ',' } );
					foreach ( string prodType in list ) {
						if ( String.Compare( prodType, "Annuity", true ) == 0 || String.Compare( prodType, "EIA", true ) == 0 ) {
							// Profiles are requested for the current state and both age
							// conventions.
							ProdProfile prof = item.Profiles( TheState.StateCode, TheAge.AgeLast, TheAge.AgeNearest );
							string[] keys = prof.ListRecord( String.Empty );
							foreach ( string key in keys ) {
								string type = prof.GetString( key + ".Type" );
								// Only SPDA or FPDA records become list entries, one entry per
								// qualifying record.
								if ( String.Compare( type, "SPDA", true ) == 0 || String.Compare( type, "FPDA", true ) == 0 ) {
									string assembly_dir = item.RPath;
									string assembly_name = item.FormName;
									string service_gate = item.Info.GetString( "ServiceGate" );
									string assembly_version = item.UpdateBuild;
									string resource_name = item.Info.GetString( "ResourceName" );
									string about = item.Info.GetString( "About" );
									string comp_name = prof.GetString( key + ".Company().Name" );
									string prod_type = item.Info.GetString( "NameProduct" );
									string prod_name = prof.GetString( key + ".Name" );
									string product_index = prof.GetString( key + ".Index" );
									product_list.Add( new IntProdItem( assembly_dir, assembly_name, service_gate, assembly_version, resource_name, about, comp_name, prod_type, prod_name, product_index ) );
								}
							}
							// The break ends the class loop after the first match, so one system's
							// profiles are read at most once.
							break;
						}
					}
				}
			}
			// The wait cursor is cleared before any dialog or message appears.
			Cursor = Cursors.Default;

			// start the illustration
			if ( product_list.Count > 0 ) {
				FormIntProd form = new FormIntProd( GetFontFactor( GetFontSize() ), product_list );
				form.Init.Parent = Init;
				if ( form.ShowDialog( this ) == DialogResult.OK ) {
					// SelectIndex indexes product_list directly.
					IntProdItem sel = (IntProdItem) product_list[form.SelectIndex];
					Packet prod = new Packet();
					prod["ProductIndex"] = sel.product_index;
					Packet rule = new Packet();
					Packet person = new Packet();
					person.Import( DataPerson );
					Packet data = new Packet();
					// The data packet is Type 1, with premium taken from AccountValue, 100 MP
					// entries set to 0, withdrawal type RMD and 100 MW entries set to -1.
					data["Type"] = 1;
					data["Premium"] = DataIn.GetDecimal( "AccountValue" );
					for ( int y = 0; y < 100; y++ ) data["MP",y] = 0;
					data["WithType"] = "RMD";
					for ( int y = 0; y < 100; y++ ) data["MW",y] = -1;
					Packet more = new Packet();
					Packet issue = new Packet();
					// The product form draws into TheCanvas, and the preview shows it only when
					// that form returns OK.
					if ( ProdFormLoad.Invoke( sel.assembly_dir, sel.assembly_name, this, ProdFormMode.CanvasInAssemblyOut, prod, rule, person, data, more, issue, TheCanvas, new ArrayList(), null, p_setup, this.s_list, null ) == DialogResult.OK ) TheCanvas.ToPreview( PreviewPrint );
				}
			} else {
				MessageBox.Show( "There are no illustration systems with a qualifying product available.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Information );
			}
		}

		// SHOW: resize preview
		void PreviewPrint_SizeChanged( object sender, EventArgs e ) {
			if ( this.WindowState != FormWindowState.Minimized ) {
				if ( PreviewPrint.Visible ) {
					// Pages are redrawn only when the computed resolution differs from the
					// canvas's current one.
					int currRes = PreviewPrint.PixelPerInch( (decimal)TheCanvas.PageMaxWidth / 1440 );
					if ( TheCanvas.DrawResolution != currRes ) {
						TheCanvas.DrawResolution = currRes;
						int last = TheCanvas.PageTotal;
						for ( int pg = 0; pg < last; pg++ ) {
							// Preview slots are 0-based while Draw takes 1-based page numbers.
							PreviewPrint[pg] = TheCanvas.Draw( pg + 1 );
						}
					}
				} else NoPreview();
			}
		}

		// DO: present slideshow
		void PushPresentStart_Click( object sender, EventArgs e ) {
			string name = PresentNameGet( PresentControl() );
			Packet parm = new Packet();
			// Only the Risk presentation gets its saved answers imported ahead of the shared data.
			if ( name == "Risk" ) parm.Import( risk_present );
			parm.Import( DataPerson );
			parm.Import( DataIn );
			parm.Import( DataOut );
			if ( DoPresentation( name, parm ) == DialogResult.OK ) {
				// The shared person, input and output data are stripped from the result. Only the
				// Risk case keeps what remains, replacing risk_present.
				parm.DropPacket( DataPerson );
				parm.DropPacket( DataIn );
				parm.DropPacket( DataOut );
				switch ( name ) {
				case "Risk":
					risk_present.Reset();
					risk_present.Import( parm );
					break;
				}
			}
		}

		// GET: clipping channel rate
		decimal GetClipRate( string name ) {
			// The cache key is upper-cased, so "eq" and "EQ" share one entry, while the Init
			// lookup uses the name as given.
			object actual = Clipping[ name.ToUpper() ];
			if ( actual == null ) {
				// The default is 100 unless Init holds "Clip" plus the name. Either value is
				// cached, so later calls never consult Init again.
				actual = 100.00M;
				if ( Init.Exists( "Clip" + name ) ) actual = Init.GetDecimal( "Clip" + name );
				Clipping[ name.ToUpper() ] = actual;
			}
			return (decimal)actual;
		}
#pragma warning disable 1591
	}
}
