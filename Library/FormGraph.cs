/*
 * Shows a graph as an image next to its read-only description and redraws the image when the
 * picture area is resized or the view dialog returns OK. DisplayOn renders a 4:3 image fitted to
 * the picture box, and DisplayOff disposes it. Because DisplayOn draws only when no image is set,
 * the two are always called as an off-then-on pair to refresh. A settings file beside the assembly
 * is loaded on Load and saved on Closing, and it holds the window layout and splitter position.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;

namespace Library
 {// Class //
  public class FormGraph : System.Windows.Forms.Form
   {// Form //
    // Declarations
    private string IName;
    public InitFile Init;
    private TextBox ImageText;
    private Splitter Split;
    private PictureBox ImageGraph;
    private MainMenu MenuMain;
    private MenuItem MainFile;
    private MenuItem MainFileClose;
    private Graph TheGraph;
    private TipPopup T_Popup;
    private int T_Offset;
    private int T_On;
    private int T_Off;
    private int XMouse;
    private int YMouse;
    private System.ComponentModel.Container components = null;
    // Constructor
    public FormGraph(Graph the_graph)
     {// FormGraph //
      // Initializations
      InitializeComponent();
      string SName;
      // CodeBase is a URI, so LocalPath turns it into a file path, and the substring keeps
      // everything up to and including the last backslash. For example, C:\App\Lib.dll becomes
      // C:\App\.
      SName = Assembly.GetExecutingAssembly().CodeBase;
      SName = new System.Uri(SName).LocalPath;
      SName = SName.Substring(0,SName.LastIndexOf('\\') + 1);
      IName = SName + "LibFormGraph.Init";
      this.Init = new InitFile();
      this.TheGraph = the_graph;
      this.T_Popup = new TipPopup();
      this.T_Offset = 24;
      this.T_On = 10;
      this.T_Off = 200;
      // A position of -1 means none is known yet, so the first MouseMove always counts as a move
      // and can show the tip.
      this.XMouse = -1;
      this.YMouse = -1;
     }// FormGraph //
    // Dispose
    protected override void Dispose(bool disposing)
     {// Dispose //
      if(disposing && components != null) components.Dispose();
      base.Dispose(disposing);
     }// Dispose //
#region VisualStudioGenerated
    private void InitializeComponent()
     {// InitializeComponent //
      System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(FormGraph));
      this.ImageText = new System.Windows.Forms.TextBox();
      this.Split = new System.Windows.Forms.Splitter();
      this.ImageGraph = new System.Windows.Forms.PictureBox();
      this.MenuMain = new System.Windows.Forms.MainMenu();
      this.MainFile = new System.Windows.Forms.MenuItem();
      this.MainFileClose = new System.Windows.Forms.MenuItem();
      this.SuspendLayout();
      // ImageText
      this.ImageText.Dock = System.Windows.Forms.DockStyle.Left;
      this.ImageText.Location = new System.Drawing.Point(0, 0);
      this.ImageText.Multiline = true;
      this.ImageText.Name = "ImageText";
      this.ImageText.ReadOnly = true;
      this.ImageText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.ImageText.Size = new System.Drawing.Size(160, 241);
      this.ImageText.TabIndex = 0;
      this.ImageText.Text = "";
      // Split
      this.Split.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.Split.Location = new System.Drawing.Point(160, 0);
      this.Split.MinExtra = 240;
      this.Split.MinSize = 160;
      this.Split.Name = "Split";
      this.Split.Size = new System.Drawing.Size(8, 241);
      this.Split.TabIndex = 1;
      this.Split.TabStop = false;
      // ImageGraph
      this.ImageGraph.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.ImageGraph.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ImageGraph.Location = new System.Drawing.Point(168, 0);
      this.ImageGraph.Name = "ImageGraph";
      this.ImageGraph.Size = new System.Drawing.Size(264, 241);
      this.ImageGraph.TabIndex = 3;
      this.ImageGraph.TabStop = false;
      this.ImageGraph.SizeChanged += new System.EventHandler(ImageGraph_SizeChanged);
      this.ImageGraph.MouseMove += new System.Windows.Forms.MouseEventHandler(ImageGraph_MouseMove);
      this.ImageGraph.MouseLeave += new System.EventHandler(ImageGraph_MouseLeave);
      this.ImageGraph.MouseDown += new System.Windows.Forms.MouseEventHandler(ImageGraph_MouseDown);
      // MenuMain
      this.MenuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.MainFile});
      this.MainFile.Index = 0;
      this.MainFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.MainFileClose});
      this.MainFile.Text = "File";
      this.MainFileClose.Index = 0;
      this.MainFileClose.Text = "Close";
      this.MainFileClose.Click += new System.EventHandler(MainFileClose_Click);
      // FormGraph
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(432, 241);
      this.Controls.Add(this.ImageGraph);
      this.Controls.Add(this.Split);
      this.Controls.Add(this.ImageText);
      this.Icon = ((System.Drawing.Icon)(rm.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.Menu = this.MenuMain;
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(440, 256);
      this.Name = "FormGraph";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "Graph Viewer";
      this.Closing += new System.ComponentModel.CancelEventHandler(FormGraph_Closing);
      this.Load += new System.EventHandler(FormGraph_Load);
      this.Deactivate += new System.EventHandler(FormGraph_Deactivate);
      this.ResumeLayout(false);
     }// InitializeComponent //
#endregion VisualStudioGenerated
    // Events
    private void FormGraph_Load(object sender, System.EventArgs e)
     {// FormGraph_Load //
      // The file must be loaded before any setting is read below.
      Init.FileLoad(IName);
      Init.FormLoad( this, new FormSize( FormSizeMode.Relative, 0.75F,FormSizeMode.Relative, 0.75F ));
      this.Split.SplitPosition = Init.GetInt32("SplitPos");
      DisplayOn();
      this.ImageText.Text = TheGraph.Description;
      // Puts the caret at the start with nothing selected.
      this.ImageText.Select(0,0);
     }// FormGraph_Load //
    private void FormGraph_Closing(object sender, System.ComponentModel.CancelEventArgs e)
     {// FormGraph_Closing //
      // Releases the rendered image before the settings are written.
      DisplayOff();
      Init.TokenSet("SplitPos",Split.SplitPosition);
      Init.FormSave(this);
      Init.FileSave(IName);
     }// FormGraph_Closing //
    private void FormGraph_Deactivate(object sender, System.EventArgs e)
     {// FormGraph_Deactivate //
      T_Popup.DisplayOff();
      XMouse = -1;
      YMouse = -1;
     }// FormGraph_Deactivate //
    // Main Menu Item Events
    private void MainFileClose_Click(object sender, System.EventArgs e)
     {// MainFileClose_Click //
      // Setting DialogResult closes the form when it is shown with ShowDialog.
      this.DialogResult = System.Windows.Forms.DialogResult.OK;
     }// MainFileClose_Click //
    // Picture Box Events
    private void ImageGraph_SizeChanged(object sender, System.EventArgs e)
     {// ImageGraph_SizeChanged //
      // No redraw happens while minimized, so no image is rendered for the collapsed client area.
      if(this.WindowState != FormWindowState.Minimized)
       {// Maximized, Normal //
        if(ImageGraph.Visible)
         {// Visible //
          // DisplayOn does nothing while an image exists, so the old one is disposed first to
          // force a new render at the new size.
          DisplayOff();
          DisplayOn();
         }// Visible //
       }// Maximized, Normal //
     }// ImageGraph_SizeChanged //
    // Mouse Events
    private void ImageGraph_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
     {// ImageGraph_MouseMove //
      // MouseMove can repeat at the same point, and this check stops the tip from being hidden and
      // its timer restarted each time.
      if((XMouse != e.X) || (YMouse != e.Y))
       {// Mouse Move //
        XMouse = e.X;
        YMouse = e.Y;
        T_Popup.DisplayOff();
        if(ImageGraph.Image != null)
         {// Image //
          // The 4:3 image can be narrower or shorter than the box, so tips and clicks only react
          // over the drawn part.
          if(e.X < ImageGraph.Image.Size.Width)
           {// Width //
            if(e.Y < ImageGraph.Image.Size.Height)
             {// Compatible Size //
              string tip = "Click the graph to adjust the view";
              T_Popup.DisplayTimer( true, this, tip, Cursor.Position.X + T_Offset, Cursor.Position.Y + T_Offset, T_On, T_Off);
             }// Compatible Size //
           }// Width //
         }// Image //
       }// Mouse Move //
     }// ImageGraph_MouseMove //
    private void ImageGraph_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
     {// ImageGraph_MouseDown //
      if(ImageGraph.Image != null)
       {// Image //
        if(e.X < ImageGraph.Image.Size.Width)
         {// Width //
          if(e.Y < ImageGraph.Image.Size.Height)
           {// Compatible Size //
            try
             {// Show Graph Viewer //
              FormGraphView f_view = new FormGraphView();
              // The dialog shares this form's settings as its parent and works on the same graph
              // object.
              f_view.Init.Parent = Init;
              f_view.TheGraph = TheGraph;
              // Only an OK result means the view changed, so only then is the graph redrawn.
              if(f_view.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
               {// View Changed //
                DisplayOff();
                DisplayOn();
               }// View Changed //
             }// Show Graph Viewer //
            catch(Exception exception)
             {// Error //
              MessageBox.Show(exception.Message, "Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
             }// Error //
           }// Compatible Size //
         }// Width //
       }// Image //
     }// ImageGraph_MouseDown //
    private void ImageGraph_MouseLeave(object sender, System.EventArgs e)
     {// ImageGraph_MouseLeave //
      T_Popup.DisplayOff();
      XMouse = -1;
      YMouse = -1;
     }// ImageGraph_MouseLeave //
    // Routines
    private void DisplayOff()
     {// DisplayOff //
      if(ImageGraph.Image != null)
       {// Image Exists //
        ImageGraph.Image.Dispose();
        ImageGraph.Image = null;
       }// Image Exists //
     }// DisplayOff //
    private void DisplayOn()
     {// DisplayOn //
      if( ImageGraph.Image == null )
       {// No Image //
        int width    = ImageGraph.Size.Width;
        int height   = ImageGraph.Size.Height;
        // Fits the largest 4:3 area into the box using integer math. A 400x240 box gives 240*4/3 =
        // 320, so the image is 320x240. A 300x300 box gives 400, which is not greater than 300, so
        // the height becomes 300*3/4 = 225.
        if(width > (height * 4 / 3))
         {// Adjust Width //
          width = height * 4 / 3;
         }// Adjust Width //
        else
         {// Adjust Height //
          height = width * 3 / 4;
         }// Adjust Height //
        this.Cursor = Cursors.WaitCursor;
        ImageGraph.Image = TheGraph.Draw(width,height);
        this.Cursor = Cursors.Default;
       }// No Image //
     }// DisplayOn //
   }// Form //
 }// Class //
