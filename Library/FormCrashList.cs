/*
 * Shows a list of storage conflicts, one row per CrashListItem, with each description and its
 * chosen resolution, in a CtrlLedger grid. On load the form is scaled with Sizer, its saved
 * settings are restored under IName, and DrawList builds the footnote, heading and item rows.
 * Hovering over a row highlights it through Target, which tracks the row in HitMouse and redraws
 * only the rows that change. A left click opens that conflict's own form and then redraws its row.
 * The settings are saved again under the same name when the form closes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Library;

namespace Library
{
	public class FormCrashList : Form
	{
		private CtrlLedger GridList;   
		private System.Windows.Forms.Button PushOK;

		private string IName;
		public InitFile Init;
		private Sizer TheSizer;

		private float GrowRate;
		
		private ArrayList TheList;
		
		/// <summary>
		/// Index into TheList of the highlighted row, or -1 when no row is highlighted; DrawItem
		/// reads it to pick the back color.
		/// </summary>
		private int HitMouse;
		/// <summary>
		/// Counter raised by Deactivate and lowered by Activated; the mouse handlers act only when
		/// it is exactly 0.
		/// </summary>
		private int MouseLock;
	
		private System.ComponentModel.Container components = null;

		#region Constructor / Deconstructor

		public FormCrashList(float grow_rate,ArrayList the_list)
		{
			InitializeComponent();

			IName="FormCrashList.Init";
			Init=new InitFile();
			TheSizer=new Sizer(this);

			GrowRate=grow_rate;

			TheList=the_list;

			HitMouse=-1;

			// Starts at 1, so the first Activated brings it to 0. Hover and click are ignored
			// until the form is active, and again whenever it loses focus.
			MouseLock=0;
			MouseLock++;
			}
           
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components!=null)
				{
					components.Dispose();
                   }
				}
			base.Dispose(disposing);
			}
        
		private void InitializeComponent()
		{
            this.PushOK = new System.Windows.Forms.Button();
            this.GridList = new CtrlLedger();
            this.SuspendLayout();
            // 
            // PushOK
            // 
            this.PushOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.PushOK.Location = new System.Drawing.Point(134, 160);
            this.PushOK.Name = "PushOK";
            this.PushOK.Size = new System.Drawing.Size(64, 24);
            this.PushOK.TabIndex = 1;
            this.PushOK.Text = "OK";
            // 
            // GridList
            // 
            this.GridList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.GridList.AutoSelect = Library.LedgerAutoSelect.None;
            this.GridList.CanScrollH = true;
            this.GridList.CanScrollV = true;
            this.GridList.CellAlignX = 0;
            this.GridList.CellAlignY = 0;
            this.GridList.Effects = false;
            this.GridList.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.GridList.FootnoteSize = 0;
            this.GridList.GridLines = Library.LedgerGridLines.None;
            this.GridList.HeadingSize = 0;
            this.GridList.HotTracking = false;
            this.GridList.Location = new System.Drawing.Point(4, 4);
            this.GridList.Name = "GridList";
            this.GridList.SelectedX = -1;
            this.GridList.SelectedY = -1;
            this.GridList.Size = new System.Drawing.Size(324, 152);
            this.GridList.TabIndex = 0;
            this.GridList.TabStop = false;
            this.GridList.TipActive = false;
            this.GridList.CellClick += new Library.EventLedgerCellClick(this.GridList_CellClick);
            this.GridList.CellOver += new Library.EventLedgerCellOver(this.GridList_CellOver);
            // 
            // FormCrashList
            // 
            this.AcceptButton = this.PushOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(332, 186);
            this.ControlBox = false;
            this.Controls.Add(this.GridList);
            this.Controls.Add(this.PushOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(340, 180);
            this.Name = "FormCrashList";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Storage Conflict List";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormCrashList_Closing);
            this.Load += new System.EventHandler(this.FormCrashList_Load);
            this.Activated += new System.EventHandler(this.FormCrashList_Activated);
            this.Deactivate += new System.EventHandler(this.FormCrashList_Deactivate);
            this.ResumeLayout(false);

		}
		#endregion

		#region Form Methods
        
		private void FormCrashList_Load(object sender,System.EventArgs e)
		{		
			TheSizer.Update(GrowRate);
			TheSizer.FormMin(GrowRate);
			
			// Drawing comes last, after scaling and restoring settings.
			Init.FileLoad(IName);
			Init.FormLoad(this);
			
			DrawList(GridList,TheList);
			}

		private void FormCrashList_Closing(object sender,System.ComponentModel.CancelEventArgs e)
		{
			// Runs on every close, including the one caused by PushOK, whose DialogResult closes
			// the dialog.
			Init.FormSave(this);
			Init.FileSave(IName);
			}

		private void FormCrashList_Activated(object sender, System.EventArgs e)
		{
			MouseLock--;
			}
			
		private void FormCrashList_Deactivate(object sender, System.EventArgs e)
		{
			MouseLock++;
			}
			
		#endregion

		#region Grid Methods
		
		private void GridList_CellOver(int x,int y)
		{
			if(MouseLock==0)
				{
					if(y<=GridList.HeadingSize)
						{ 
						Target(-1);
						}
					else
						{
						// When HeadingSize is 2, rows 1 and 2 hold the footnote and heading, so
						// grid row 3 maps to list item 0.
						int item=y-GridList.HeadingSize-1;
						Target(item);
						}
					}
			}
			
		private void GridList_CellClick(int x, int y,Rectangle cell_rectangle, Point mouse_offset, MouseButtons mouse_button)
		{
			if(MouseLock==0)
				{
					// A click on the footnote or heading row only clears the highlight.
					if(y<=GridList.HeadingSize)
						{ 
						Target(-1);
						}
					else
						{
						int item=y-GridList.HeadingSize-1;
						Target(item);

						// Other mouse buttons only move the highlight.
						if(mouse_button==MouseButtons.Left)
							{
							CrashListItem listi=(CrashListItem)TheList[item];
							// The form may change mode_resolve, so the row is redrawn afterwards
							// to show the new resolution.
							listi.the_crash.DoForm(this,Init,GrowRate,listi.description);
							
							GridList.Suspend();
							DrawItem(GridList,TheList,item);
							GridList.Resume();
							}
						}
					}
			}
			
		/// <summary>
		/// Moves the highlight to item k, or removes it when k is -1. Nothing is redrawn when k is
		/// already highlighted.
		/// </summary>
		private void Target(int k)
		{
			if(HitMouse!=k)
				{
				// Suspend and Resume bracket both redraws, so the old and new rows change
				// together.
				GridList.Suspend();
				
				//Erase Old Screen Select
				if(HitMouse!=-1)
					{
					// HitMouse is cleared first because DrawItem highlights the row whose index
					// equals HitMouse. Otherwise the old row would be redrawn still highlighted.
					int hold=HitMouse;
					HitMouse=-1;
					DrawItem(GridList,TheList,hold);
					}					
					
				//Set New Screen Select 
				HitMouse=k;
				if(HitMouse!=-1)
					{
					DrawItem(GridList,TheList,k);
					}
			
				GridList.Resume();
				}
		    }
		    
		#endregion 
        
		#region Draw Requests
		
		private void DrawItem(CtrlLedger grid,ArrayList list,int k)
		{
			CrashListItem listi=(CrashListItem)list[k];

			// The font and color properties are set before each cell write that uses them.
			grid.CellAlignX=0;
			grid.FontName=grid.Font.Name;
			grid.FontSize=(int)(grid.Font.Size*1);
			grid.FontItalic=false;
			grid.FontBold=false;
											
			//Get Colors	
			if(k==HitMouse)
				{ grid.ColorOfBack=SystemColors.ControlLightLight; }
			else
				{ grid.ColorOfBack=SystemColors.Control; }

			//Use Text Color				
			grid.ColorOfText=SystemColors.ControlText;				
			
			//Row Colums
			int M=k+grid.HeadingSize+1;
			// Item k sits at grid row k+HeadingSize+1, so item 0 is at row 3.
			grid[1,M]=listi.description;
		
			//Resolution
			switch(listi.the_crash.mode_resolve)
			    {
				// Any other mode leaves column 2 unwritten.
				case CrashModeResolve.KeepMy:
					// The text color changes only for the resolution cell, because the description
					// was already written in the normal color.
					grid.ColorOfText=Crash.ColorThis;
					grid[2,M]="Keep My Changes";
					break;
				case CrashModeResolve.KeepOther:
					grid.ColorOfText=Crash.ColorThat;
					grid[2,M]="Keep Other Changes";
					break;
				}
			}

		private void DrawList(CtrlLedger grid,ArrayList list)
		{
			grid.Suspend();
			// Reset clears the grid first, then HeadingSize is set to 2 to reserve row 1 for the
			// footnote and row 2 for the heading.
			grid.Reset();
			grid.CanScrollH=true;
			grid.CanScrollV=true;
			grid.TipActive=true;
			grid.HeadingSize=2;			
			
			//Do Heading

			//Column 1
			grid.CellAlignX=0;
			grid.FontName=grid.Font.Name;
			// Heading text is 1.25 times the grid font, truncated, so 12 gives 15.
			grid.FontSize=(int)(grid.Font.Size*1.25);
			grid.FontItalic=false;
			grid.FontBold=true;
			
			grid.ColorOfBack=SystemColors.Control;
			grid.ColorOfText=SystemColors.ControlText; 
			
			grid[1,2]="Description";
			grid[2,2]="Resolution";

			// Each row's height is fitted to its content with YAuto.
			grid.YSize(2,grid.YAuto(2));

			//Widthes
			{
			int M;
			// HitMouse is still -1 on load, so no row is drawn highlighted.
			for(int k=0;k<list.Count;k++)
			    {
				DrawItem(grid,list,k);

				M=k+grid.HeadingSize+1;
				grid.YSize(M,grid.YAuto(M));
				}
			}

			// Widths are the auto width plus 16. They are measured before the footnote is written,
			// so the footnote's text does not widen column 1.
			grid.XSize(1,grid.XAuto(1)+16);
			grid.XSize(2,grid.XAuto(2)+16);

			//Footnote			
			grid.CellAlignX=1;
			grid.FontName=grid.Font.Name;
			grid.FontSize=(int)(grid.Font.Size*1);
			grid.FontItalic=true;
			grid.FontBold=false;
			
			grid.ColorOfBack=SystemColors.Control;
			grid.ColorOfText=SystemColors.ControlText;
			
			grid[1,1]="(Click the record to resolve)";
			grid.YSize(1,grid.YAuto(1));
			// The footnote in row 1 spans both columns.
			grid.SetSpan(1,1,new Size(2,1));
			
			grid.Resume();
			}
		#endregion 
		}
	}
