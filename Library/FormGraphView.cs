/*
 * Shows a graph's picture and lets the user reshape it in place: the four sliders write viewing
 * and lighting angles into the graph, and clicks write title or legend positions. Each change
 * disposes the shown picture and has the graph draw a new one sized to the box. The Layout string
 * saved by the TheGraph setter is written back on closing unless the dialog ended with OK.
 * MyLoading keeps slider events from touching the graph until Shown. TheGraph must be set before
 * the form loads, and form state is read through Init under IName at Load and saved at closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Library
 {// Class //
  /// <summary>
  /// Adjusts the view of a graph: the viewing and lighting angles on four sliders, and the places
  /// of the title (left click on the picture) and of the legend (right click). The graph is
  /// changed in place; OK keeps the changes, Cancel puts the layout back as it was.
  /// </summary>
  public class FormGraphView : System.Windows.Forms.Form
   {// Form //
    // Declarations
    private string IName;
    public InitFile Init;
    private Graph MyGraph;
    private string MyLayout;
    /// <summary>
    /// While true, Track_ValueChanged ignores slider moves, so setting slider values from code
    /// neither changes the graph nor redraws it.
    /// </summary>
    private bool MyLoading;
    private PictureBox ImageGraph;
    private Label LabelViewX;
    private Label LabelViewY;
    private Label LabelLightX;
    private Label LabelLightY;
    private Label LabelNote;
    private TrackBar TrackViewX;
    private TrackBar TrackViewY;
    private TrackBar TrackLightX;
    private TrackBar TrackLightY;
    private Button PushOK;
    private Button PushCancel;
    private System.ComponentModel.Container components = null;
    // Constructor
    public FormGraphView()
     {// FormGraphView //
      InitializeComponent();
      this.IName = "FormGraphView.Init";
      this.Init = new InitFile();
      this.MyGraph = null;
      this.MyLayout = string.Empty;
      this.MyLoading = true;
     }// FormGraphView //
    // Properties
    public Graph TheGraph
     {// TheGraph //
      get { return MyGraph; }
      // The layout in force when the graph is handed over is what Cancel restores.
      set { MyGraph = value; MyLayout = (value == null) ? string.Empty : value.Layout; }
     }// TheGraph //
    // Dispose
    protected override void Dispose(bool disposing)
     {// Dispose //
      if(disposing && components != null) components.Dispose();
      base.Dispose(disposing);
     }// Dispose //
#region VisualStudioGenerated
    private void InitializeComponent()
     {// InitializeComponent //
      this.ImageGraph = new System.Windows.Forms.PictureBox();
      this.LabelViewX = new System.Windows.Forms.Label();
      this.LabelViewY = new System.Windows.Forms.Label();
      this.LabelLightX = new System.Windows.Forms.Label();
      this.LabelLightY = new System.Windows.Forms.Label();
      this.LabelNote = new System.Windows.Forms.Label();
      this.TrackViewX = new System.Windows.Forms.TrackBar();
      this.TrackViewY = new System.Windows.Forms.TrackBar();
      this.TrackLightX = new System.Windows.Forms.TrackBar();
      this.TrackLightY = new System.Windows.Forms.TrackBar();
      this.PushOK = new System.Windows.Forms.Button();
      this.PushCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // ImageGraph
      this.ImageGraph.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
      this.ImageGraph.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.ImageGraph.Location = new System.Drawing.Point(8, 8);
      this.ImageGraph.Name = "ImageGraph";
      this.ImageGraph.Size = new System.Drawing.Size(404, 304);
      this.ImageGraph.TabIndex = 0;
      this.ImageGraph.TabStop = false;
      this.ImageGraph.SizeChanged += new System.EventHandler(ImageGraph_SizeChanged);
      this.ImageGraph.MouseDown += new System.Windows.Forms.MouseEventHandler(ImageGraph_MouseDown);
      // LabelNote
      this.LabelNote.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
      this.LabelNote.Location = new System.Drawing.Point(8, 316);
      this.LabelNote.Name = "LabelNote";
      this.LabelNote.Size = new System.Drawing.Size(404, 16);
      this.LabelNote.Text = "Click the picture to place the title, right-click to place the legend";
      // LabelViewX
      this.LabelViewX.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
      this.LabelViewX.Location = new System.Drawing.Point(8, 342);
      this.LabelViewX.Name = "LabelViewX";
      this.LabelViewX.Size = new System.Drawing.Size(80, 16);
      this.LabelViewX.Text = "View across";
      // TrackViewX
      this.TrackViewX.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
      this.TrackViewX.Location = new System.Drawing.Point(88, 336);
      this.TrackViewX.Minimum = -25;
      this.TrackViewX.Maximum = 25;
      this.TrackViewX.TickFrequency = 5;
      this.TrackViewX.Name = "TrackViewX";
      this.TrackViewX.Size = new System.Drawing.Size(104, 32);
      this.TrackViewX.TabIndex = 1;
      this.TrackViewX.ValueChanged += new System.EventHandler(Track_ValueChanged);
      // LabelViewY
      this.LabelViewY.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
      this.LabelViewY.Location = new System.Drawing.Point(204, 342);
      this.LabelViewY.Name = "LabelViewY";
      this.LabelViewY.Size = new System.Drawing.Size(72, 16);
      this.LabelViewY.Text = "View down";
      // TrackViewY
      this.TrackViewY.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
      this.TrackViewY.Location = new System.Drawing.Point(276, 336);
      this.TrackViewY.Minimum = 0;
      this.TrackViewY.Maximum = 20;
      this.TrackViewY.TickFrequency = 5;
      this.TrackViewY.Name = "TrackViewY";
      this.TrackViewY.Size = new System.Drawing.Size(104, 32);
      this.TrackViewY.TabIndex = 2;
      this.TrackViewY.ValueChanged += new System.EventHandler(Track_ValueChanged);
      // LabelLightX
      this.LabelLightX.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
      this.LabelLightX.Location = new System.Drawing.Point(8, 378);
      this.LabelLightX.Name = "LabelLightX";
      this.LabelLightX.Size = new System.Drawing.Size(80, 16);
      this.LabelLightX.Text = "Light across";
      // TrackLightX
      this.TrackLightX.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
      this.TrackLightX.Location = new System.Drawing.Point(88, 372);
      this.TrackLightX.Minimum = -45;
      this.TrackLightX.Maximum = 45;
      this.TrackLightX.TickFrequency = 15;
      this.TrackLightX.Name = "TrackLightX";
      this.TrackLightX.Size = new System.Drawing.Size(104, 32);
      this.TrackLightX.TabIndex = 3;
      this.TrackLightX.ValueChanged += new System.EventHandler(Track_ValueChanged);
      // LabelLightY
      this.LabelLightY.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
      this.LabelLightY.Location = new System.Drawing.Point(204, 378);
      this.LabelLightY.Name = "LabelLightY";
      this.LabelLightY.Size = new System.Drawing.Size(72, 16);
      this.LabelLightY.Text = "Light down";
      // TrackLightY
      this.TrackLightY.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
      this.TrackLightY.Location = new System.Drawing.Point(276, 372);
      this.TrackLightY.Minimum = -75;
      this.TrackLightY.Maximum = -25;
      this.TrackLightY.TickFrequency = 10;
      this.TrackLightY.Name = "TrackLightY";
      this.TrackLightY.Size = new System.Drawing.Size(104, 32);
      this.TrackLightY.TabIndex = 4;
      this.TrackLightY.ValueChanged += new System.EventHandler(Track_ValueChanged);
      // PushOK
      this.PushOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
      this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.PushOK.Location = new System.Drawing.Point(136, 412);
      this.PushOK.Name = "PushOK";
      this.PushOK.Size = new System.Drawing.Size(64, 24);
      this.PushOK.TabIndex = 5;
      this.PushOK.Text = "OK";
      // PushCancel
      this.PushCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
      this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.PushCancel.Location = new System.Drawing.Point(220, 412);
      this.PushCancel.Name = "PushCancel";
      this.PushCancel.Size = new System.Drawing.Size(64, 24);
      this.PushCancel.TabIndex = 6;
      this.PushCancel.Text = "Cancel";
      // FormGraphView
      this.AcceptButton = this.PushOK;
      this.CancelButton = this.PushCancel;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(420, 444);
      this.Controls.Add(this.ImageGraph);
      this.Controls.Add(this.LabelNote);
      this.Controls.Add(this.LabelViewX);
      this.Controls.Add(this.TrackViewX);
      this.Controls.Add(this.LabelViewY);
      this.Controls.Add(this.TrackViewY);
      this.Controls.Add(this.LabelLightX);
      this.Controls.Add(this.TrackLightX);
      this.Controls.Add(this.LabelLightY);
      this.Controls.Add(this.TrackLightY);
      this.Controls.Add(this.PushOK);
      this.Controls.Add(this.PushCancel);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(440, 480);
      this.Name = "FormGraphView";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "Graph View";
      this.Closing += new System.ComponentModel.CancelEventHandler(FormGraphView_Closing);
      this.Load += new System.EventHandler(FormGraphView_Load);
      this.Shown += new System.EventHandler(FormGraphView_Shown);
      this.ResumeLayout(false);
     }// InitializeComponent //
#endregion VisualStudioGenerated
    // Events
    private void FormGraphView_Load(object sender, System.EventArgs e)
     {// FormGraphView_Load //
      // TheGraph has to be set before the form is shown; Load fails without it.
      if(MyGraph == null) throw new Exception("Library.FormGraphView - No graph");
      Init.FileLoad(IName);
      Init.FormLoad(this);
      TracksFromGraph();
      // DisplayOn draws only when the box holds no picture, so any old one is cleared first.
      DisplayOff();
      DisplayOn();
     }// FormGraphView_Load //
    private void FormGraphView_Shown(object sender, System.EventArgs e)
     {// FormGraphView_Shown //
      // The sliders only move the graph once the window is up: set them again from the graph,
      // then let them act.
      TracksFromGraph();
      MyLoading = false;
     }// FormGraphView_Shown //
    private void FormGraphView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
     {// FormGraphView_Closing //
      // Only a close that goes ahead restores the layout and saves form state; a cancelled close
      // changes nothing.
      if(e.Cancel == false)
       {// Closing //
        // Anything but OK leaves the graph's layout as it was handed over.
        if(this.DialogResult != System.Windows.Forms.DialogResult.OK) MyGraph.Layout = MyLayout;
        DisplayOff();
        Init.FormSave(this);
        Init.FileSave(IName);
       }// Closing //
     }// FormGraphView_Closing //
    private void Track_ValueChanged(object sender, System.EventArgs e)
     {// Track_ValueChanged //
      if(MyLoading) return;
      // All four angles are copied whichever slider moved, so the graph always matches every
      // slider.
      MyGraph.ViewX  = TrackViewX.Value;
      MyGraph.ViewY  = TrackViewY.Value;
      MyGraph.LightX = TrackLightX.Value;
      MyGraph.LightY = TrackLightY.Value;
      DisplayOff();
      DisplayOn();
     }// Track_ValueChanged //
    private void ImageGraph_SizeChanged(object sender, System.EventArgs e)
     {// ImageGraph_SizeChanged //
      // The box size can change before a graph is set; no redraw happens then, while minimized or
      // while the box is hidden.
      if(this.WindowState != FormWindowState.Minimized && MyGraph != null && ImageGraph.Visible)
       {// Visible //
        DisplayOff();
        DisplayOn();
       }// Visible //
     }// ImageGraph_SizeChanged //
    private void ImageGraph_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
     {// ImageGraph_MouseDown //
      if(ImageGraph.Image == null) return;
      int width  = ImageGraph.Image.Size.Width;
      int height = ImageGraph.Image.Size.Height;
      // The picture is anchored top-left and can be smaller than the box, so clicks right of or
      // below it are ignored.
      if(e.X >= width || e.Y >= height) return;
      // Title and legend places are fractions of the picture, as the graph keeps them.
      float x = (float)e.X / width;
      float y = (float)e.Y / height;
      // The right button places the legend; any other button places the title. A click at (100,
      // 75) on a 400 x 300 picture sets 0.25 and 0.25.
      if(e.Button == MouseButtons.Right)
       {// Legend //
        MyGraph.LegendX = x;
        MyGraph.LegendY = y;
       }// Legend //
      else
       {// Title //
        MyGraph.TitleX = x;
        MyGraph.TitleY = y;
       }// Title //
      DisplayOff();
      DisplayOn();
     }// ImageGraph_MouseDown //
    // Routines
    private void TracksFromGraph()
     {// TracksFromGraph //
      // Set without redrawing for each one.
      bool loading = MyLoading;
      MyLoading = true;
      // Graph angles are rounded to whole steps and must lie within the slider ranges (-25..25,
      // 0..20, -45..45, -75..-25), or setting Value throws.
      TrackViewX.Value  = (int)Math.Round(MyGraph.ViewX);
      TrackViewY.Value  = (int)Math.Round(MyGraph.ViewY);
      TrackLightX.Value = (int)Math.Round(MyGraph.LightX);
      TrackLightY.Value = (int)Math.Round(MyGraph.LightY);
      // The earlier flag is put back, so a call while sliders are live leaves them live.
      MyLoading = loading;
     }// TracksFromGraph //
    private void DisplayOff()
     {// DisplayOff //
      if(ImageGraph.Image != null)
       {// Image Exists //
        // Disposing and clearing the picture frees its bitmap and makes the next DisplayOn draw
        // anew.
        ImageGraph.Image.Dispose();
        ImageGraph.Image = null;
       }// Image Exists //
     }// DisplayOff //
    private void DisplayOn()
     {// DisplayOn //
      if(ImageGraph.Image == null && MyGraph != null)
       {// No Image //
        int width  = ImageGraph.ClientSize.Width;
        int height = ImageGraph.ClientSize.Height;
        // The largest 4:3 area in the box, anchored top-left, as FormGraph draws it.
        if(width > (height * 4 / 3)) width = height * 4 / 3;
        else height = width * 3 / 4;
        // A 500 x 300 box gives 400 x 300, and a 400 x 500 box also gives 400 x 300; a box too
        // small for 4 x 3 pixels stays blank.
        if(width < 4 || height < 3) return;
        this.Cursor = Cursors.WaitCursor;
        ImageGraph.Image = MyGraph.Draw(width,height);
        this.Cursor = Cursors.Default;
       }// No Image //
     }// DisplayOn //
   }// Form //
 }// Class //
