/*
 * Shows each item of the archive's list as a row in a checkbox grid, with a display name and a
 * status that compares the file on disk with the item's stored write date. The caller passes the
 * grow rate, the store directory, the file-name prefix and the archive. On Load the form is sized,
 * settings are read from the init file and the grid is filled. Check changes and the All On and
 * All Off buttons refresh the count label. After the dialog closes, Selected reads the check
 * states back in the same order as the archive list.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace Library
 { ///<summary>Form to choose files to restore/write-over</summary>
   public class FormRestore: Form
    { ///<summary>Panel: Button Select</summary>
      private System.Windows.Forms.Panel PanelSelect;
      ///<summary>Button: Cancel</summary>
      private System.Windows.Forms.Button PushCancel;
      ///<summary>Button: OK</summary>
      private System.Windows.Forms.Button PushOK;
      ///<summary>Ledger: List</summary>
      private CtrlLedger GridList;
      ///<summary>Label: Count</summary>
      private System.Windows.Forms.Label LabelCount;
      ///<summary>Button: All On</summary>
      private System.Windows.Forms.Button PushAllOn;
      ///<summary>Button: All Off</summary>
      private System.Windows.Forms.Button PushAllOff;

      ///<summary>Initialize file name</summary>
      private string IName;
      ///<summary>Initialization (read/write)</summary> 
      public InitFile Init;
      ///<summary>Sizer</summary> 
      private Sizer TheSizer;

      ///<summary>Scaling rate for default width, 1.0 = 100% rate</summary> 
      private System.Single GrowRate;
      ///<summary>Directory that store files are put in</summary>
      private string FileDir;
      ///<summary>File name prefix for storing</summary>
      private string FilePrefix;
      ///<summary>Target archive file</summary>
      private ArchivePack TheArchive;

      #region Create

       ///<summary>Creates an instance of the object</summary>
       public FormRestore(System.Single grow_rate,string f_dir,string f_prefix,
                                                   ArchivePack   the_archive)
        { //Required for Visual C# .NET Forms designer support
          // Must run first, because the later setup and the Load handler use the grid and label it
          // creates.
          InitializeComponent();
          //Default Setup: Ini File
          IName="FormRestore.Init";
          Init=new InitFile();
          //Sizer
          TheSizer=new Sizer(this);

          GrowRate=grow_rate;
          FileDir=f_dir; FilePrefix=f_prefix; TheArchive=the_archive;
        }
      ///<summary>Selected</summary>
      public bool[] Selected
       { get{ int t=TheArchive.List.Items.Count;
              bool[] selected=new bool[t];
              for(int i=0;i<t;i++)
               { int v=i+(GridList.HeadingSize+1);
                 // Row index follows the layout written by ShowFile, so index i in the returned
                 // array matches archive list item i.
                 selected[i]=GridList.GetCheck(1,v);
               }
              return selected;
            }
       }
      #endregion

      #region Dispose

       ///<summary>Clean up resources</summary>
       protected override void Dispose(bool disposing)
        { if(disposing)
           { if(components!=null) components.Dispose();
           }
          base.Dispose(disposing);
        }
      #endregion

      #region Designer.Generated

       #region Designer

        ///<summary>Required designer variable</summary>
        private System.ComponentModel.Container components=null;

        ///<summary>Required method for Designer support - don't modify!</summary>
        private void InitializeComponent()
         {//Create
           this.PushAllOn=new System.Windows.Forms.Button();
           this.PanelSelect=new System.Windows.Forms.Panel();
            this.LabelCount=new System.Windows.Forms.Label();
            this.GridList=new CtrlLedger();
           this.PushCancel=new System.Windows.Forms.Button();
           this.PushOK=new System.Windows.Forms.Button();
           this.PushAllOff=new System.Windows.Forms.Button();
           this.PanelSelect.SuspendLayout();
           this.SuspendLayout();

           //Setup
           PushAllOn.Anchor=AnchorStyles.Right|AnchorStyles.Top;
           PushAllOn.Location=new System.Drawing.Point(212, 8);
           PushAllOn.Name="PushAllOn";
           PushAllOn.Size=new System.Drawing.Size(48, 28);
           PushAllOn.TabIndex=1;
           PushAllOn.Text="All On";
           PushAllOn.Click+=new EventHandler(PushAllOn_Click);

           PanelSelect.Anchor=(AnchorStyles.Top|AnchorStyles.Bottom|
                               AnchorStyles.Left|AnchorStyles.Right);
           PanelSelect.Controls.Add(LabelCount);
           PanelSelect.Controls.Add(GridList);
           PanelSelect.Controls.Add(PushCancel);
           PanelSelect.Controls.Add(PushOK);
           PanelSelect.Location=new System.Drawing.Point(4,4);
           PanelSelect.Name="PanelSelect";
           PanelSelect.Size=new System.Drawing.Size(204,172);
           PanelSelect.TabIndex=0;

            LabelCount.Anchor=AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
            LabelCount.Location=new Point(4,128);
            LabelCount.Name="LabelCount";
            LabelCount.Size=new Size(196,16);
            LabelCount.TabIndex=1;

            GridList.Anchor=AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
            GridList.AutoSelect=LedgerAutoSelect.None;
            GridList.CanScrollH=true;
            GridList.CanScrollV=true;
            GridList.CellAlignX=0;
            GridList.CellAlignY=0;
            GridList.Effects=true;
            GridList.Font=new Font("Microsoft Sans Serif",12,FontStyle.Regular,GraphicsUnit.Point,((byte)(0)));
            GridList.FootnoteSize=0;
            GridList.GridLines=LedgerGridLines.None;
            GridList.HeadingSize=0;
            GridList.HotTracking=false;
            GridList.Location=new System.Drawing.Point(4,4);
            GridList.Name="GridList";
            GridList.SelectedX=-1;
            GridList.SelectedY=-1;
            GridList.Size=new Size(196,120);
            GridList.TabIndex=0;
            GridList.TabStop=false;
            GridList.TipActive=false;
            GridList.CheckChange+=new EventLedgerCheckChange(this.GridList_CheckChange);

           PushCancel.Anchor=AnchorStyles.Bottom;
           PushCancel.DialogResult=DialogResult.Cancel;
           PushCancel.Location=new System.Drawing.Point(118, 148);
           PushCancel.Name="PushCancel";
           PushCancel.Size=new System.Drawing.Size(64, 24);
           PushCancel.TabIndex=3;
           PushCancel.Text="Cancel";

           PushOK.Anchor=AnchorStyles.Bottom;
           PushOK.DialogResult=DialogResult.OK;
           PushOK.Location=new System.Drawing.Point(22, 148);
           PushOK.Name="PushOK";
           PushOK.Size=new System.Drawing.Size(64, 24);
           PushOK.TabIndex=2;
           PushOK.Text="OK";

           PushAllOff.Anchor=AnchorStyles.Right|AnchorStyles.Top;
           PushAllOff.Location=new System.Drawing.Point(212, 44);
           PushAllOff.Name="PushAllOff";
           PushAllOff.Size=new System.Drawing.Size(48, 28);
           PushAllOff.TabIndex=2;
           PushAllOff.Text="All Off";
           PushAllOff.Click+=new EventHandler(PushAllOff_Click);

           AcceptButton=PushOK;
           AutoScaleBaseSize=new System.Drawing.Size(5, 13);
           CancelButton=PushCancel;
           ClientSize=new System.Drawing.Size(264, 178);
           ControlBox=false;
           Controls.Add(PushAllOff);
           Controls.Add(PanelSelect);
           Controls.Add(PushAllOn);
           MaximizeBox=false;
           MinimizeBox=false;
           MinimumSize=new System.Drawing.Size(272, 172);
           Name="FormRestore";
           ShowInTaskbar=false;
           StartPosition=System.Windows.Forms.FormStartPosition.Manual;
           Text="Choose File(s)";
           Closing+=new System.ComponentModel.CancelEventHandler(FormRestore_Closing);
           Load+=new System.EventHandler(FormRestore_Load);
           PanelSelect.ResumeLayout(false);
           ResumeLayout(false);
         }
        #endregion

       ///<summary>Form: Load</summary>
       private void FormRestore_Load(object sender,System.EventArgs e)
        { //Update Sizer
          // The Sizer is updated before FormMin applies the grow rate to the form's minimum size.
          TheSizer.Update(GrowRate);
          TheSizer.FormMin(GrowRate);

          //Read Ini File
          Init.FileLoad(IName);

          //Show List
          ShowList();
          #region DefaultSize
           { //Initialize Sizing
            
             // A default size is computed only when the init file holds no stored WinSize, so a
             // size the user saved earlier is kept.
             if(!Init.Exists("WinSize"))
              { //Width: Scroll Width+Cell Sizes
                Size s=new Size
                ( SystemInformation.VerticalScrollBarWidth,
                  SystemInformation.HorizontalScrollBarHeight
                );
                // The width starts from the vertical scroll bar and adds the width reported for
                // grid column 0.
                s.Width+=GridList.GetXSize(0);
                //Height: Heading Sizes+Point Size*6-Lines
                int y=0;
                for(;y<GridList.HeadingSize;y++)
                 { s.Height+=GridList.GetYSize(1+y);
                 }
                // Room for six item rows, using the first row after the headings. For example, a
                // heading of 18 and rows of 14 give 18+6*14=102, plus the scroll bar height.
                s.Height+=(GridList.GetYSize(1+y)*6);

                //Target Size: Current+(Header+Lines)
                Size tz=Size.Empty;
                // The form grows by the gap between the needed grid size and the grid's current
                // size, plus a 4-pixel margin. For example, a form 264 wide with a needed 220
                // against an actual 196 gives 264+24+4=292.
                tz.Width= Size.Width     + (s.Width -GridList.Width ) +4;
                tz.Height=Size.Height    + (s.Height-GridList.Height) +4;

                //Save
                Init.TokenSet("WinSize",tz);
              }
           }
          #endregion
          // Runs after the default WinSize has been stored, so a first run also has a size entry
          // when form settings are applied.
          Init.FormLoad(this);
        }
       ///<summary>Form: Closing Event</summary>
       private void FormRestore_Closing(object sender,CancelEventArgs e)
        { //Save Restore/Cancel?
          // Only a close that isn't vetoed saves settings. Pressing Cancel does not set e.Cancel,
          // so it still saves the window layout.
          if(!e.Cancel)
           { //Save Ini File
             Init.FormSave(this);
             Init.FileSave(IName);
           }
        }

      ///<summary>Grid: Check Changed</summary>
      private void GridList_CheckChange(int x,int y)
       { ShowText();
       }

      ///<summary>Button: All On</summary>
      private void PushAllOn_Click(object sender,System.EventArgs e)
       { GridList.Suspend();
         // Column 1 holds the checkbox. Suspend and Resume wrap the batch so the grid updates
         // once, and ShowText then recounts.
         int c=TheArchive.List.Items.Count;
         for(int i=0;i<c;i++)
          { int y=i+(GridList.HeadingSize+1);
            GridList.SetCheck(1,y,true);
          }
         GridList.Resume();
         ShowText();
       }
      ///<summary>Button: All Off</summary>
      private void PushAllOff_Click(object sender,System.EventArgs e)
       { GridList.Suspend();
         int c=TheArchive.List.Items.Count;
         for(int i=0;i<c;i++)
          { int y=i+(GridList.HeadingSize+1);
            GridList.SetCheck(1,y,false);
          }
         GridList.Resume();
         ShowText();
       }
      #endregion

      ///<summary>Show List</summary>
      private void ShowList()
       { //Clear
         GridList.Suspend();
         // Reset clears the grid, so the scroll and effect settings that follow are applied again
         // on each rebuild.
         GridList.Reset();

         //Grid Setting
         GridList.CanScrollV=true;
         GridList.CanScrollH=true;
         GridList.HotTracking=false;
         GridList.TipActive=false;
         GridList.Effects=true;

         //Default Files
         int t=TheArchive.List.Items.Count;
         // Headings and rows are built only when the archive has items; an empty list leaves a
         // blank grid and the label reads 0 of 0.
         if(t!=0)
          {
            //Header Font+Size
            GridList.HeadingSize=1;
            GridList.FontName=GridList.Font.Name;
            // The Font settings take effect on cells written afterwards. Headings use 1.25 times
            // the base size: 12 becomes 15, and the row height is 15*120/100=18.
            GridList.FontSize=(int)(GridList.Font.Size*1.250F);
            GridList.FontBold=true; GridList.FontItalic=false; GridList.FontUnder=false;
            GridList.YSize(1,(GridList.FontSize*120)/100);

            //Format File Headers
            GridList.CellAlignX=0;
            GridList[1,1]="";
            GridList[2,1]="File";
            GridList[3,1]="Existing Copy";
            //Item Font+Size
            GridList.FontName=GridList.Font.Name;
            // Item cells go back to the base size: 12 gives rows of 12*120/100=14 after integer
            // division.
            GridList.FontSize=(int)(GridList.Font.Size*1.000F);
            GridList.FontBold=false; GridList.FontItalic=false; GridList.FontUnder=false;
           
            for(int i=0;i<t;i++)
             { ShowFile(i);
             }

            //Add in Font-Width and AutoSize
            GridList.XSize(1,GridList.XAuto(1)+(int)(GridList.Font.Size*1.000F));
            // Each column gets its auto-fit width plus one font size of padding.
            GridList.XSize(2,GridList.XAuto(2)+(int)(GridList.Font.Size*1.000F));
            GridList.XSize(3,GridList.XAuto(3)+(int)(GridList.Font.Size*1.000F));
          }

         // The grid resumes before the label is counted, so the count sees the finished rows.
         GridList.Resume();
         ShowText();
       }
      ///<summary>Show File Entry</summary>
      private void ShowFile(int k)
       { //Data
         // Each list entry is cast to ArchiveItem; an entry of another type throws
         // InvalidCastException.
         ArchiveItem ai=(ArchiveItem)TheArchive.List.Items[k];

         //Default Row
         int y=k+(GridList.HeadingSize+1);
         GridList.YSize(y,(GridList.FontSize*120)/100);

         //Name
         GridList.CellAlignX=0;
         // The extension and the first FilePrefix.Length characters are dropped and underscores
         // become spaces. For example, with prefix Save_, Save_My_Game.dat becomes My Game. A stem
         // shorter than the prefix makes Substring throw.
         GridList[2,y]=Path.GetFileNameWithoutExtension(ai.Name)
                                       .Substring(FilePrefix.Length)
                                       .Replace('_',' ');

         //Find Status
         string path=FileDir+ai.Name;
         string st=string.Empty;
         // The path is plain concatenation, so FileDir needs its trailing separator.
         if(System.IO.File.Exists(path))
          { //Grab Date
            // Formatting with G and parsing back drops the sub-second part, so the comparison with
            // DateWrite works to whole seconds.
            DateTime nm=Convert.ToDateTime(File.GetLastWriteTime(path).ToString("G"));
            //Archive Date vs Current Date
            if(nm>ai.DateWrite) st="Newer";
            if(nm<ai.DateWrite) st="Older";
          }
         else
          { st="Missing";
          }

         //Status
         if(st.Length>0) GridList.FontBold=true;
         // Equal times leave st empty and show Same in normal weight. Any other status is written
         // bold, and bold is then switched off for the next cell.
         GridList[3,y]=(st.Length>0)?st:"Same";
         GridList.FontBold=false;

         //Check
         GridList.HasCheck(1,y,true);
       }
      ///<summary>Show Text</summary>
      private void ShowText()
       { int c=0;
         // Counts the checked rows, giving for example Restore 2 of 5 File(s).
         int t=TheArchive.List.Items.Count;
         //Checked
         for(int i=0;i<t;i++)
          { int y=i+(GridList.HeadingSize+1);
            if(GridList.GetCheck(1,y)) c+=1;
          }
         //Text
         LabelCount.Text="Restore "+c+" of "+t+" File(s)";
       }
    }
 }
