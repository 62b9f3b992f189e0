/*
 * Lets the user pick one of five write-over modes with radio buttons, and keeps the last confirmed
 * choice in an init file. Mode maps the radio buttons to and from StoreWriteOver values. The
 * constructor selects Choose. Load then sizes the form, applies stored form settings and replaces
 * the mode with the stored WriteOver value if it is one of the five. Closing stores the mode only
 * when the dialog wasn't cancelled, but saves form settings on any close that isn't vetoed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Library
 { ///<summary>Form to choose the write-over mode</summary>
   public class FormWriteOver: Form
    { ///<summary>Button: Cancel</summary>
      private System.Windows.Forms.Button PushCancel;
      ///<summary>Button: OK</summary>
      private System.Windows.Forms.Button PushOK;

      ///<summary>Radio: Never</summary>
      private System.Windows.Forms.RadioButton RadioNever;
      ///<summary>Radio: Always</summary>
      private System.Windows.Forms.RadioButton RadioAlways;
      ///<summary>Radio: Update</summary>
      private System.Windows.Forms.RadioButton RadioUpdate;
      ///<summary>Radio: Restore</summary>
      private System.Windows.Forms.RadioButton RadioRestore;
      ///<summary>Radio: Choose</summary>
      private System.Windows.Forms.RadioButton RadioChoose;

      ///<summary>Initialize file name</summary>
      private string IName;
      ///<summary>Initialization (read/write)</summary> 
      public InitFile Init;
      ///<summary>Sizer</summary> 
      private Sizer TheSizer;

      ///<summary>Scaling rate for default width, 1.0 = 100% rate</summary> 
      private System.Single GrowRate;

      #region Create

       ///<summary>Creates an instance of the object</summary>
       public FormWriteOver(System.Single grow_rate)
        { //Required for Visual C# .NET Forms designer support
          InitializeComponent();
          //Default Setup: Ini File
          IName="FormWriteOver.Init";
          Init=new InitFile();
          //Sizer
          TheSizer=new Sizer(this);

          //Grow
          GrowRate=grow_rate;
          //Default Choose
          Mode=StoreWriteOver.Choose;
        }

       ///<summary>Store Write-Over Mode</summary> 
       public StoreWriteOver Mode
        { get{ StoreWriteOver wo=StoreWriteOver.Choose;
                   // The buttons are tested in order; if none is checked the getter falls back to
                   // Choose.
                   if(RadioNever.Checked)  wo=StoreWriteOver.Never;
              else if(RadioAlways.Checked) wo=StoreWriteOver.Always;
              else if(RadioUpdate.Checked) wo=StoreWriteOver.Update;
              else if(RadioRestore.Checked)wo=StoreWriteOver.Restore;
              else if(RadioChoose.Checked) wo=StoreWriteOver.Choose;
              return wo;
            }
          set{ StoreWriteOver wo=value;
               // A value outside the five cases leaves the radio buttons unchanged.
               switch(wo)
                { case StoreWriteOver.Never:  RadioNever.Checked=true;   break;
                  case StoreWriteOver.Always: RadioAlways.Checked=true;  break;
                  case StoreWriteOver.Update: RadioUpdate.Checked=true;  break;
                  case StoreWriteOver.Restore:RadioRestore.Checked=true; break;
                  case StoreWriteOver.Choose: RadioChoose.Checked=true;  break;
                }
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
           this.PushCancel=new System.Windows.Forms.Button();
           this.PushOK=new System.Windows.Forms.Button();
           this.RadioNever=new System.Windows.Forms.RadioButton();
           this.RadioAlways=new System.Windows.Forms.RadioButton();
           this.RadioUpdate=new System.Windows.Forms.RadioButton();
           this.RadioRestore=new System.Windows.Forms.RadioButton();
           this.RadioChoose=new System.Windows.Forms.RadioButton();
           this.SuspendLayout();

           //Setup
           PushCancel.DialogResult=DialogResult.Cancel;
           PushCancel.Location=new System.Drawing.Point(92, 100);
           PushCancel.Name="PushCancel";
           PushCancel.Size=new System.Drawing.Size(64, 24);
           PushCancel.TabIndex=6;
           PushCancel.Text="Cancel";

           PushOK.DialogResult=DialogResult.OK;
           PushOK.Location=new System.Drawing.Point(20, 100);
           PushOK.Name="PushOK";
           PushOK.Size=new System.Drawing.Size(64, 24);
           PushOK.TabIndex=5;
           PushOK.Text="OK";

           RadioNever.Location=new System.Drawing.Point(12, 12);
           RadioNever.Name="RadioNever";
           RadioNever.Size=new System.Drawing.Size(152, 16);
           RadioNever.TabIndex=0;
           RadioNever.Text="Never";

           RadioAlways.Location=new System.Drawing.Point(12, 28);
           RadioAlways.Name="RadioAlways";
           RadioAlways.Size=new System.Drawing.Size(152, 16);
           RadioAlways.TabIndex=1;
           RadioAlways.Text="Always";

           RadioUpdate.Location=new System.Drawing.Point(12, 44);
           RadioUpdate.Name="RadioUpdate";
           RadioUpdate.Size=new System.Drawing.Size(152, 16);
           RadioUpdate.TabIndex=2;
           RadioUpdate.Text="Update (Older files only)";

           RadioRestore.Location=new System.Drawing.Point(12, 60);
           RadioRestore.Name="RadioRestore";
           RadioRestore.Size=new System.Drawing.Size(152, 16);
           RadioRestore.TabIndex=3;
           RadioRestore.Text="Restore (Newer files only)";

           RadioChoose.Location=new System.Drawing.Point(12, 76);
           RadioChoose.Name="RadioChoose";
           RadioChoose.Size=new System.Drawing.Size(152, 16);
           RadioChoose.TabIndex=4;
           RadioChoose.Text="Let me choose...";

           AcceptButton=PushOK;
           AutoScaleBaseSize=new System.Drawing.Size(5, 13);
           CancelButton=PushCancel;
           ClientSize=new System.Drawing.Size(176, 132);
           ControlBox=false;
           Controls.Add(RadioChoose);
           Controls.Add(RadioRestore);
           Controls.Add(RadioUpdate);
           Controls.Add(RadioAlways);
           Controls.Add(RadioNever);
           Controls.Add(PushCancel);
           Controls.Add(PushOK);
           FormBorderStyle=FormBorderStyle.FixedDialog;
           MaximizeBox=false;
           MinimizeBox=false;
           Name="FormWriteOver";
           ShowInTaskbar=false;
           StartPosition=System.Windows.Forms.FormStartPosition.Manual;
           Text="Write-Over Existing Copy";
           Closing+=new System.ComponentModel.CancelEventHandler(FormWriteOver_Closing);
           Load+=new System.EventHandler(FormWriteOver_Load);
           ResumeLayout(false);
         }
        #endregion

       ///<summary>Form: Load</summary>
       private void FormWriteOver_Load(object sender,System.EventArgs e)
        { //Update Sizer
          TheSizer.Update(GrowRate);
          // FormSize applies the grow rate to the form's size.
          TheSizer.FormSize(GrowRate);

          //Read Ini File
          Init.FileLoad(IName);
          // Form settings load before the mode flag, and both come from the file just read.
          Init.FormLoad(this);

          //Load Flag
          int wo=Init.GetInt32("WriteOver");
          switch(wo)
           { case (int)StoreWriteOver.Never:
             case (int)StoreWriteOver.Always:
             case (int)StoreWriteOver.Update:
             case (int)StoreWriteOver.Restore:
             // A stored number that matches none of the five values is ignored, so Mode stays at
             // the constructor's Choose.
             case (int)StoreWriteOver.Choose: Mode=(StoreWriteOver)wo; break;
           }
        }
       ///<summary>Form: Closing Event</summary>
       private void FormWriteOver_Closing(object sender,CancelEventArgs e)
        { //Save Restore/Cancel?
          // Nothing is saved on a cancelled close, and Cancel keeps the previous mode.
          if(!e.Cancel)
           { //Save Flag
             // Mode is stored as its integer value, which Load reads back through GetInt32.
             if(DialogResult!=DialogResult.Cancel)
               Init.TokenSet("WriteOver",(int)Mode);

             //Save Ini File
             Init.FormSave(this);
             // FileSave runs after both tokens are set, so the mode and the form settings are
             // written in one save.
             Init.FileSave(IName);
           }
        }
      #endregion
    }
 }
