/*
 * Implements the data-entry window for one form: each page of an IFormsForm is shown as a bitmap
 * in a CtrlPreview, and mouse hovers, clicks and the Tab, Enter and Escape keys are routed to the
 * form's data items, while a status line and a ledger of attached child forms sit beside the
 * pages. Child FormEntry windows make a tree held in ChildForms, which DataIn and DataOut read
 * from and write to nested Form and Data XML elements. The form's scripts reach back into the
 * window through the Status, Execute and Signature events and through the ScriptCommand classes at
 * the end of the file. Positions move between form units of 1440 per inch and preview pixels
 * through the resolution field. MouseLock mutes mouse handling while dialogs, menus or animations
 * run.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml;
using System.IO;
using System.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;

namespace Library
{
    /// <summary>
    /// A window that edits one form and is also a node in a tree of attachments. A child's MyParent
    /// points back to the node that created it, and the child's settings chain to the parent's Init
    /// through Init.Parent.
    /// </summary>
    public class FormEntry : System.Windows.Forms.Form
    {
        #region Details

        // generic

        private System.Windows.Forms.MainMenu MenuMain;
        /// <summary>
        /// Tracking menu with its Mode and Color items. FormEntry_Load removes it from child
        /// windows, so only a root window can change tracking.
        /// </summary>
        private System.Windows.Forms.MenuItem MainTrack;
        private System.Windows.Forms.MenuItem MainFile;
        private System.Windows.Forms.MenuItem MainFilePrint;

        private System.Windows.Forms.Panel PanelAttach;
        private System.Windows.Forms.Splitter SplitMain;
        private System.Windows.Forms.Panel PanelEdit;
        private System.Windows.Forms.Label LabelStatus;
        private System.Windows.Forms.Label TextStatus;

        // package creation

        public string VNum;
        /// <summary>
        /// Holds the Comments entry of the executing assembly's file version resource, read in the
        /// constructor.
        /// </summary>
        public string Comment;

        /// <summary>
        /// Folder of the executing assembly, ending in a backslash. Children copy it, and
        /// FormEntry_Load builds the settings file name from it.
        /// </summary>
        public string RPath;
        /// <summary>
        /// Full settings file name, set in FormEntry_Load and reused by FormEntry_Closing so
        /// settings are saved to the same file they were read from.
        /// </summary>
        string IName;
        public InitFile Init;
        /// <summary>
        /// Work item for TimerMain_Tick. A TimerTagFlash drives the highlight animation, and null
        /// makes the next tick stop the timer.
        /// </summary>
        object TimerTag;

        /// <summary>
        /// The form being edited. Its Status, Execute and Signature events are wired to MyStatus,
        /// MyExecute and MySignature in the constructor.
        /// </summary>
        public IFormsForm TheForm;
        /// <summary>
        /// Packet handed down to each new child by Import, and imported into the fresh packet that
        /// every script run uses.
        /// </summary>
        public Packet ThePacket;
        public int ProcCode;
        /// <summary>
        /// Non-empty while the form is being processed. While it is set, Setup, Entry and Exit
        /// scripts are skipped, OK is disabled, page clicks are refused and the status line shows
        /// this text.
        /// </summary>
        public string ProcText;
        /// <summary>
        /// Recomputed by GetStatus. It is true when the status message is empty, no signature is
        /// Required or Pending, and every child's CanLock is true. A form being processed is always
        /// true. Parents and the ledger marker read it.
        /// </summary>
        public bool CanLock;

        // package

        private CtrlPreview PreviewEntry;
        private System.Windows.Forms.Button PushCancel;
        private System.Windows.Forms.Button PushOK;

        // process

        IFormsStatus StatObject;
        /// <summary>
        /// StatObject holds the item DataStatus reported, StatData holds its text or the Status
        /// script's string, and StatSign holds the SignatureStatus value. GetStatus refreshes all
        /// three together. An empty StatData means the form is complete, which the click and
        /// SetProp rules depend on.
        /// </summary>
        string StatData;
        int StatSign;

        // attachments

        public FormEntry MyParent;
        /// <summary>
        /// Ledger in the left panel listing attachments. Row 1 is the heading, and child i sits on
        /// row HeadingSize + 1 + i, which AttachMouse and AttachTarget both assume.
        /// </summary>
        private CtrlLedger GridAttach;
        private System.Windows.Forms.MenuItem MainTrackMode;
        private System.Windows.Forms.MenuItem MainTrackColor;
        private System.Windows.Forms.MenuItem MainTrackModeOff;
        private System.Windows.Forms.MenuItem MainTrackModeLow;
        private System.Windows.Forms.MenuItem MainTrackModeHigh;
        private System.Windows.Forms.Label LabelJump;
        /// <summary>
        /// Ticks every 50 ms while a flash animation runs, and is disabled otherwise.
        /// </summary>
        private System.Windows.Forms.Timer TimerMain;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Attached FormEntry children in display order. AttachOrder sorts the list, and hit_target
        /// and AttachMenuItem.Target are indexes into it, so they go stale if it changes underneath
        /// them.
        /// </summary>
        ArrayList ChildForms;

        #endregion

        #region Constructors (1) 

        /// <summary>
        /// Builds the window with a new IFormsForm and Packet and resets all state fields. Callers
        /// then set RPath, Init.Parent, the packet and the processing fields and call FileIn, as
        /// DataIn, AutoAdd and AttachInsert do for children.
        /// </summary>
        public FormEntry()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // package creation

            FileVersionInfo FVI = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // VNum and Comment come from the assembly's version resource.
            VNum = FVI.FileVersion;
            Comment = FVI.Comments;

            // CodeBase is a URI, so Uri.LocalPath turns it into a file path. The next line keeps
            // everything up to and including the last backslash, so dir\sub\Lib.dll becomes
            // dir\sub\.
            RPath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            RPath = this.RPath.Substring(0,this.RPath.LastIndexOf('\\') + 1);
            VNum = "1";
            Init = new InitFile();
            TimerTag = null;

            this.TheForm = new IFormsForm();
            // Hooking these handlers here routes every later status change, script run and
            // signature request raised by TheForm back to this window.
            this.TheForm.Status += new CallbackStatus(this.MyStatus);
            this.TheForm.Execute += new CallbackExecute(this.MyExecute);
            this.TheForm.Signature += new CallbackSignature(this.MySignature);
            this.ThePacket = new Packet();
            this.ProcCode = 0;
            this.ProcText = string.Empty;
            this.CanLock = false;
            this.StatObject = null;
            this.StatData = string.Empty;
            this.StatSign = 0;

            this.MyParent = null;
            this.ChildForms = new ArrayList();

            // The jump arrow is drawn at the label's own size. For the 24 by 16 label this gives a
            // 16-pixel arrow centred horizontally.
            this.LabelJump.Image = this.GlyphJump(1.0F,this.LabelJump.Width,this.LabelJump.Height);

            // MouseLock is a counter. It starts at 0 and is raised to 1 here because the window is
            // not yet active. FormEntry_Activated drops it to 0, and the mouse handlers act only
            // at 0.
            this.MouseLock = 0;

            this.MouseLock++;
            // A value of -1 in these four fields means no hovered item and no open input.
            this.PFocus = -1 ;
            this.DFocus = -1 ;
            this.PInput = -1;
            this.DInput = -1;

            // Two tip popups are created. The t_ set shows page and item titles over the preview,
            // and the a_ set shows attachment status over the ledger. Each tip opens 24 pixels
            // from the cursor, and its on and off values are passed to DisplayTimer.
            this.t_popup = new TipPopup();
            this.t_offset = 24;
            this.t_on = 10;
            this.t_off = 200;

            this.a_popup = new TipPopup();
            this.a_offset = 24;
            this.a_on = 10;
            this.a_off = 200;

            // -1 means there is no remembered ledger pointer position and no attachment under the
            // pointer.
            this.hit_x = -1;
            this.hit_y = -1;
            this.hit_target = -1;

            // resolution stays 0 until MyMakePage sets pixels per inch. pad is a margin in inches
            // that is added around a field when it is scrolled into view.
            this.resolution = 0;
            this.pad = 1.00m;

            // Mode 0, 1 and 2 match the Off, Low and High menu items. FormEntry_Load replaces
            // these values with stored or parent values.
            this.track_mode = 0;
            this.track_color = Color.Black;

            // An empty device name makes the Print dialog start on the default printer the first
            // time it opens.
            this.print_device = string.Empty;
            this.print_attach = false;

            // package

            this.PreviewEntry.ImageOver += new EventPreviewImageOver(this.PreviewEntry_ImageOver);
            // Preview events feed hover tips, clicks on fields, and closing input when the view
            // scrolls.
            this.PreviewEntry.ImageClick += new EventPreviewImageClick(this.PreviewEntry_ImageClick);
            this.PreviewEntry.Scrolled += new EventPreviewScrolled(this.PreviewEntry_Scrolled);
        }

        #endregion Constructors 

        #region Close (2) 

        /// <summary>
        /// Designer disposal of the component container. It does not touch TheForm or the children;
        /// Free handles those.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }


        /// <summary>
        /// Releases the form and then, through FreeChild, each attachment below it. Each child's
        /// Free recurses again, so the whole subtree is covered.
        /// </summary>
        public void Free()
        {
            this.TheForm.Free();
            this.FreeChild();
        }


        /// <summary>
        /// Calls Free on every child but leaves the children in ChildForms. DataIn clears the list
        /// right after calling this method.
        /// </summary>
        public void FreeChild()
        {
            int li_count = this.ChildForms.Count;
            for (int i = 0; i < li_count; i++)
            {
                FormEntry f_entry = (FormEntry) this.ChildForms[i];
                f_entry.Free();
            }
        }

        #endregion Close 

        #region Data Members (6) 

        /// <summary>
        /// Loads only the form definition. Data, attachments and status come from a later DataNew
        /// or DataIn.
        /// </summary>
        public void FileIn (string fname)
        {
            this.TheForm.FileIn(fname);
        }


        // I/O

        public void DataNew()
        {
            // Starts a blank record. The attachment list is dropped, and GetStatus then sorts and
            // redraws the empty ledger and evaluates the blank form's status.
            this.ChildForms.Clear();
            this.GetStatus();
        }


        /// <summary>
        /// Rebuilds data and attachments from an element written by DataOut. Form children become
        /// new FormEntry children that are loaded recursively. Data children go to the data item of
        /// the same Name. Element names match case-insensitively after trimming, and any other
        /// element or text node is ignored.
        /// </summary>
        public void DataIn(XmlElement the_data)
        {
            // Existing children are freed and removed first, so a reload replaces the attachment
            // set instead of adding to it.
            this.FreeChild();
            this.ChildForms.Clear();

            XmlNodeList cl_list = the_data.ChildNodes;
            int li_count = cl_list.Count;
            for (int i = 0; i < li_count; i++)
            {
                if (cl_list[i].NodeType == XmlNodeType.Element)
                {
                    XmlElement cl_node = (XmlElement) cl_list[i];

                    switch (cl_node.Name.Trim().ToUpper())
                    {
                        case "FORM":
                            // A Form element without a non-empty Name is skipped. continue here
                            // moves on to the next XML node, not just out of the switch.
                            if (!cl_node.HasAttribute("Name"))
                            {
                                continue;
                            }

                            string ls_form = cl_node.GetAttribute("Name");
                            if (ls_form.Length <= 0)
                            {
                                continue;
                            }

                            // A missing Version attribute falls back to version 1.
                            string ls_version = "1";
                            if (cl_node.HasAttribute("Version"))
                            {
                                ls_version = cl_node.GetAttribute("Version");
                            }

                            // -----

                            if (cl_node.HasAttribute("CanLock") &&
                                string.Compare(cl_node.GetAttribute("CanLock"),"true",true) != 0)
                            {
                                // When CanLock is present and is anything but true (any case), the
                                // saved version is dropped, and GetFile is called with an empty
                                // version. A missing CanLock attribute keeps the saved version.
                                ls_version = string.Empty;
                            }

                            string ls_file = FormLib.GetFile(this.TheForm.Path,ls_form,ls_version);
                            if (ls_file.Length == 0)
                            {
                                // A missing name is skipped quietly, but a form file that cannot
                                // be found aborts the whole load with an exception naming the form
                                // and, if present, the version.
                                throw new Exception("Cannot find form \"" + ls_form + "\"" +
                                    (ls_version.Length == 0 ? string.Empty : " version \"" + ls_version + "\""));
                            }

                            // The child takes this window's path, settings parent, packet and
                            // processing state before its form file is loaded. AutoAdd and
                            // AttachInsert follow the same sequence.
                            FormEntry f_child = new FormEntry();

                            f_child.RPath = this.RPath;
                            f_child.Init.Parent = this.Init;
                            f_child.ThePacket.Import(this.ThePacket);
                            f_child.ProcCode = this.ProcCode;
                            f_child.ProcText = this.ProcText;
                            f_child.MyParent = this;
                            f_child.TheForm.FileIn(ls_file);
                            if (cl_node.HasAttribute("Index"))
                            {
                                // Index is set only when present, so a missing attribute keeps
                                // whatever FileIn left.
                                f_child.TheForm.Index = cl_node.GetAttribute("Index");
                            }

                            // An AutoRecur value that Convert.ToBoolean rejects, such as yes, is
                            // read as false instead of failing the load.
                            if (cl_node.HasAttribute("AutoRecur"))
                            {
                                bool lb_value = false;
                                try
                                {
                                    lb_value = Convert.ToBoolean(cl_node.GetAttribute("AutoRecur"));
                                }
                                catch
                                {
                                }
                                f_child.TheForm.AutoRecur = lb_value;
                            }

                            // Only attributes whose names the child's form lists in
                            // Custom.ListValue are copied, converted with AutoType.Data. Any extra
                            // attributes are ignored.
                            string[] a_key = f_child.TheForm.Custom.ListValue();
                            foreach (string s_key in a_key)
                            {
                                if (cl_node.HasAttribute(s_key))
                                {
                                    f_child.TheForm.Custom[s_key] = AutoType.Data(cl_node.GetAttribute(s_key));
                                }
                            }

                            // The recursive call loads the child's own data and nested attachments
                            // from the same element. Its closing GetStatus sets the child's
                            // CanLock before this window's GetStatus reads it.
                            f_child.DataIn(cl_node);

                            this.ChildForms.Add(f_child);
                            break;

                        case "DATA":
                            if (!cl_node.HasAttribute("Name"))
                            {
                                continue;
                            }

                            string ls_data = cl_node.GetAttribute("Name");
                            if (ls_data.Length <= 0)
                            {
                                continue;
                            }
                            // Data for an item name the current form does not have is dropped
                            // silently.
                            IFormsData f_data = this.TheForm.GetData(ls_data);
                            if (f_data != null)
                            {
                                f_data.DataIn(cl_node);
                            }
                            break;
                    }
                }
            }
            // Status is computed only after all children are loaded, because this window's CanLock
            // depends on theirs.
            this.GetStatus();
        }


        /// <summary>
        /// Writes this node in the shape DataIn reads: identifying attributes, custom values and
        /// CanLock, then one Form element per child in ChildForms order, then one Data element per
        /// named data item, page by page. RemoveAll first clears existing attributes and children
        /// of the_data.
        /// </summary>
        public void DataOut(XmlElement the_data)
        {
            the_data.RemoveAll();

            the_data.SetAttribute("Name",this.TheForm.Name);
            the_data.SetAttribute("Version",this.TheForm.Ver);
            the_data.SetAttribute("Index",this.TheForm.Index);

            // bool.ToString writes True or False. Convert.ToBoolean in DataIn accepts both.
            the_data.SetAttribute("AutoRecur",this.TheForm.AutoRecur.ToString());
            string[] a_key = this.TheForm.Custom.ListValue();
            foreach (string s_key in a_key)
            {
                the_data.SetAttribute(s_key,AutoType.Text(this.TheForm.Custom[s_key]));
            }

            // CanLock is written as True or False. DataIn compares it with true ignoring case, so
            // the value round-trips and decides whether the version is kept.
            the_data.SetAttribute("CanLock",this.CanLock.ToString());

            foreach (FormEntry f_child in this.ChildForms)
            {
                // Child elements are created by the same owner document so they can be appended
                // here. The recursion writes each child's subtree inside its element.
                XmlElement cl_node = the_data.OwnerDocument.CreateElement("Form");
                f_child.DataOut(cl_node);
                the_data.AppendChild(cl_node);
            }

            int li_count = this.TheForm.List.Count;
            for (int i = 0; i < li_count; i++)
            {
                IFormsPage f_page = (IFormsPage) this.TheForm.List[i];
                int li_num = f_page.List.Count;
                for (int j = 0; j < li_num; j++)
                {
                    IFormsData f_data = (IFormsData) f_page.List[j];
                    // Unnamed data items are not saved, which matches DataIn looking items up by
                    // name.
                    if (f_data.Name.Length > 0)
                    {
                        XmlElement cl_node = the_data.OwnerDocument.CreateElement("Data");
                        f_data.DataOut(cl_node);
                        the_data.AppendChild(cl_node);
                    }
                }
            }
        }


        /// <summary>
        /// Lays out this form and, when attachment is true, every descendant depth-first in
        /// ChildForms order on the same canvas. MainFilePrint_Click then prints that canvas.
        /// </summary>
        public void ToCanvas(Canvas c, bool attachment)
        {
            TheForm.ToCanvas(c);

            if (attachment)
            {
                int count = ChildForms.Count;
                for (int i = 0; i < count; i++)
                {
                    FormEntry child = (FormEntry)ChildForms[i];
                    child.ToCanvas(c, attachment);
                }
            }
        }


        /// <summary>
        /// Prints directly to p_device and recurses like ToCanvas. Each form is sent through its
        /// own TheForm.Print call instead of being collected on one canvas.
        /// </summary>
        public void Print(string p_device, bool p_attach)
        {
            TheForm.Print(p_device);

            if (p_attach)
            {
                int count = ChildForms.Count;
                for (int i = 0; i < count; i++)
                {
                    FormEntry child = (FormEntry)ChildForms[i];
                    child.Print(p_device, p_attach);
                }
            }
        }

        #endregion Data Members 

        #region Functions (36) 

        /// <summary>
        /// Runs the form's Setup script for a new record. It is skipped while processing. Clean
        /// follows the script, as it does after every script run in this class.
        /// </summary>
        public void DoSetup()
        {
            if (ProcText.Length == 0)
            {
                TheForm.DoScript(TheForm.OnSetup, "Setup");
                TheForm.Clean();
            }
        }


        /// <summary>
        /// Runs one editing session and returns OK or Cancel. When not processing, an Entry script
        /// that returns true accepts the form without showing the window; otherwise the window is
        /// shown modally and the Exit script runs afterwards whatever the result. While processing,
        /// the window is shown and Cancel is always returned. In every case the preview is reset
        /// and page bitmaps are dropped, so FormEntry_Load's MyMakePage call must rebuild them next
        /// time.
        /// </summary>
        public DialogResult DoEntry()
        {
            DialogResult ret = DialogResult.Cancel;

            if (ProcText.Length == 0)
            {
                Object prog_ret = TheForm.DoScript(TheForm.OnEntry, "Entry");
                TheForm.Clean();
                // Only a boolean true skips the dialog. Null, false or a value of another type
                // shows it.
                if (prog_ret is bool && (bool)prog_ret)
                {
                    ret = DialogResult.OK;
                }
                else
                {
                    ret = ShowDialog();
                    TheForm.DoScript(TheForm.OnExit, "Exit");
                    TheForm.Clean();
                }
            }
            else
            {
                ShowDialog();
            }

            // release

            PreviewEntry.Reset();
            // Pages keep their blank, data and view bitmaps between MyMakePage calls. The
            // references are cleared here once the session ends.
            int count = TheForm.List.Count;
            for (int i = 0; i < count; i++)
            {
                IFormsPage page = (IFormsPage)TheForm.List[i];
                page.BPage = null;
                page.BData = null;
                page.BView = null;
            }

            return ret;
        }

        #region Wizard Generated Code

        /// <summary>
        /// Designer layout. The attachment panel is docked left at 180 pixels, followed by an
        /// 8-pixel splitter, and the edit panel fills the rest with the status labels, jump label,
        /// preview and OK and Cancel buttons. KeyPreview is on, so FormEntry_KeyDown sees keys
        /// before the focused control.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.MenuMain = new System.Windows.Forms.MainMenu();
            this.MainFile = new System.Windows.Forms.MenuItem();
            this.MainFilePrint = new System.Windows.Forms.MenuItem();
            this.MainTrack = new System.Windows.Forms.MenuItem();
            this.MainTrackMode = new System.Windows.Forms.MenuItem();
            this.MainTrackModeOff = new System.Windows.Forms.MenuItem();
            this.MainTrackModeLow = new System.Windows.Forms.MenuItem();
            this.MainTrackModeHigh = new System.Windows.Forms.MenuItem();
            this.MainTrackColor = new System.Windows.Forms.MenuItem();
            this.PanelAttach = new System.Windows.Forms.Panel();
            this.GridAttach = new Library.CtrlLedger();
            this.SplitMain = new System.Windows.Forms.Splitter();
            this.PanelEdit = new System.Windows.Forms.Panel();
            this.PushCancel = new System.Windows.Forms.Button();
            this.PushOK = new System.Windows.Forms.Button();
            this.PreviewEntry = new Library.CtrlPreview();
            this.TextStatus = new System.Windows.Forms.Label();
            this.LabelStatus = new System.Windows.Forms.Label();
            this.LabelJump = new System.Windows.Forms.Label();
            this.TimerMain = new System.Windows.Forms.Timer(this.components);
            this.PanelAttach.SuspendLayout();
            this.PanelEdit.SuspendLayout();
            this.SuspendLayout();
            // 
            // MenuMain
            // 
            this.MenuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MainFile,
            this.MainTrack});
            // 
            // MainFile
            // 
            this.MainFile.Index = 0;
            this.MainFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MainFilePrint});
            this.MainFile.Text = "File";
            // 
            // MainFilePrint
            // 
            this.MainFilePrint.Index = 0;
            this.MainFilePrint.Text = "Print";
            this.MainFilePrint.Click += new System.EventHandler(this.MainFilePrint_Click);
            // 
            // MainTrack
            // 
            this.MainTrack.Index = 1;
            this.MainTrack.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MainTrackMode,
            this.MainTrackColor});
            this.MainTrack.Text = "Tracking";
            // 
            // MainTrackMode
            // 
            this.MainTrackMode.Index = 0;
            this.MainTrackMode.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MainTrackModeOff,
            this.MainTrackModeLow,
            this.MainTrackModeHigh});
            this.MainTrackMode.Text = "Mode";
            // 
            // MainTrackModeOff
            // 
            this.MainTrackModeOff.Index = 0;
            this.MainTrackModeOff.Text = "Off";
            this.MainTrackModeOff.Click += new System.EventHandler(this.MainTrackModeOff_Click);
            // 
            // MainTrackModeLow
            // 
            this.MainTrackModeLow.Index = 1;
            this.MainTrackModeLow.Text = "Low";
            this.MainTrackModeLow.Click += new System.EventHandler(this.MainTrackModeLow_Click);
            // 
            // MainTrackModeHigh
            // 
            this.MainTrackModeHigh.Index = 2;
            this.MainTrackModeHigh.Text = "High";
            this.MainTrackModeHigh.Click += new System.EventHandler(this.MainTrackModeHigh_Click);
            // 
            // MainTrackColor
            // 
            this.MainTrackColor.Index = 1;
            this.MainTrackColor.Text = "Color";
            this.MainTrackColor.Click += new System.EventHandler(this.MainTrackColor_Click);
            // 
            // PanelAttach
            // 
            this.PanelAttach.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.GridAttach});
            this.PanelAttach.Dock = System.Windows.Forms.DockStyle.Left;
            this.PanelAttach.Location = new System.Drawing.Point(0, 0);
            this.PanelAttach.Name = "PanelAttach";
            this.PanelAttach.Size = new System.Drawing.Size(180, 271);
            this.PanelAttach.TabIndex = 0;
            // 
            // GridAttach
            // 
            this.GridAttach.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.GridAttach.AutoSelect = Library.LedgerAutoSelect.None;
            this.GridAttach.CanScrollH = true;
            this.GridAttach.CanScrollV = true;
            this.GridAttach.CellAlignX = 0;
            this.GridAttach.CellAlignY = 0;
            this.GridAttach.Effects = false;
            this.GridAttach.FootnoteSize = 0;
            this.GridAttach.GridLines = Library.LedgerGridLines.None;
            this.GridAttach.HeadingSize = 0;
            this.GridAttach.HotTracking = false;
            this.GridAttach.Location = new System.Drawing.Point(4, 4);
            this.GridAttach.Name = "GridAttach";
            this.GridAttach.SelectedX = -1;
            this.GridAttach.SelectedY = -1;
            this.GridAttach.Size = new System.Drawing.Size(172, 262);
            this.GridAttach.TabIndex = 0;
            this.GridAttach.TabStop = false;
            this.GridAttach.TipActive = false;
            this.GridAttach.Resize += new System.EventHandler(this.GridAttach_Resize);
            this.GridAttach.MouseMove += new System.Windows.Forms.MouseEventHandler(this.GridAttach_MouseMove);
            this.GridAttach.MouseLeave += new System.EventHandler(this.GridAttach_MouseLeave);
            this.GridAttach.MouseDown += new System.Windows.Forms.MouseEventHandler(this.GridAttach_MouseDown);
            // 
            // SplitMain
            // 
            this.SplitMain.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.SplitMain.Location = new System.Drawing.Point(180, 0);
            this.SplitMain.MinExtra = 600;
            this.SplitMain.MinSize = 160;
            this.SplitMain.Name = "SplitMain";
            this.SplitMain.Size = new System.Drawing.Size(8, 271);
            this.SplitMain.TabIndex = 1;
            this.SplitMain.TabStop = false;
            // 
            // PanelEdit
            // 
            this.PanelEdit.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.LabelJump,
            this.PushCancel,
            this.PushOK,
            this.PreviewEntry,
            this.TextStatus,
            this.LabelStatus});
            this.PanelEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelEdit.Location = new System.Drawing.Point(188, 0);
            this.PanelEdit.Name = "PanelEdit";
            this.PanelEdit.Size = new System.Drawing.Size(600, 271);
            this.PanelEdit.TabIndex = 2;
            // 
            // PushCancel
            // 
            this.PushCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.PushCancel.Location = new System.Drawing.Point(302, 243);
            this.PushCancel.Name = "PushCancel";
            this.PushCancel.Size = new System.Drawing.Size(64, 24);
            this.PushCancel.TabIndex = 5;
            this.PushCancel.TabStop = false;
            this.PushCancel.Text = "Cancel";
            // 
            // PushOK
            // 
            this.PushOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.PushOK.Location = new System.Drawing.Point(234, 243);
            this.PushOK.Name = "PushOK";
            this.PushOK.Size = new System.Drawing.Size(64, 24);
            this.PushOK.TabIndex = 4;
            this.PushOK.TabStop = false;
            this.PushOK.Text = "OK";
            // 
            // PreviewEntry
            // 
            this.PreviewEntry.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.PreviewEntry.Location = new System.Drawing.Point(4, 24);
            this.PreviewEntry.Name = "PreviewEntry";
            this.PreviewEntry.Size = new System.Drawing.Size(592, 215);
            this.PreviewEntry.TabIndex = 3;
            this.PreviewEntry.TabStop = false;
            this.PreviewEntry.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.PreviewEntry.Resize += new System.EventHandler(this.PreviewEntry_Resize);
            // 
            // TextStatus
            // 
            this.TextStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.TextStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.TextStatus.Location = new System.Drawing.Point(116, 4);
            this.TextStatus.Name = "TextStatus";
            this.TextStatus.Size = new System.Drawing.Size(480, 16);
            this.TextStatus.TabIndex = 2;
            // 
            // LabelStatus
            // 
            this.LabelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.LabelStatus.Location = new System.Drawing.Point(4, 4);
            this.LabelStatus.Name = "LabelStatus";
            this.LabelStatus.Size = new System.Drawing.Size(88, 16);
            this.LabelStatus.TabIndex = 0;
            // 
            // LabelJump
            // 
            this.LabelJump.Cursor = System.Windows.Forms.Cursors.Hand;
            this.LabelJump.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.LabelJump.Location = new System.Drawing.Point(92, 4);
            this.LabelJump.Name = "LabelJump";
            this.LabelJump.Size = new System.Drawing.Size(24, 16);
            this.LabelJump.TabIndex = 1;
            this.LabelJump.Click += new System.EventHandler(this.LabelJump_Click);
            // 
            // TimerMain
            // 
            this.TimerMain.Interval = 50;
            this.TimerMain.Tick += new System.EventHandler(this.TimerMain_Tick);
            // 
            // FormEntry
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(788, 271);
            this.ControlBox = false;
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.PanelEdit,
            this.SplitMain,
            this.PanelAttach});
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Menu = this.MenuMain;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(796, 300);
            this.Name = "FormEntry";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Form";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormEntry_KeyDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormEntry_Closing);
            this.Load += new System.EventHandler(this.FormEntry_Load);
            this.Activated += new System.EventHandler(this.FormEntry_Activated);
            this.Deactivate += new System.EventHandler(this.FormEntry_Deactivate);
            this.PanelAttach.ResumeLayout(false);
            this.PanelEdit.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Restores window placement and preferences from LibIForms.Init in RPath, then builds the
        /// page images and sets the title and the OK button. Tracking settings come from the
        /// settings file only for a root window; a child copies its parent's values.
        /// </summary>
        private void FormEntry_Load(object sender, System.EventArgs e)
        {
            IName = RPath + "LibIForms.Init";
            Init.FileLoad(IName);
            Init.FormLoad(this,new FormSize(FormSizeMode.Scalar,0.8F,FormSizeMode.Scalar,0.8F));
            // SplitPos is restored here and saved again in FormEntry_Closing.
            SplitMain.SplitPosition = Init.GetInt32("SplitPos");

            // tracking

            if (MyParent == null)
            {
                if (Init.Exists("TrackMode"))
                {
                    // Stored modes outside 0 to 2 are clamped, so 5 becomes 2 and -1 becomes 0.
                    // Without a stored value, Low (1) is used.
                    track_mode = Init.GetInt32("TrackMode");
                    if (track_mode < 0)
                    {
                        track_mode = 0;
                    }
                    if (track_mode > 2)
                    {
                        track_mode = 2;
                    }
                }
                else
                {
                    track_mode = 1;
                }
                ShowTrack();

                if (Init.Exists("TrackColor"))
                {
                    track_color = Init.GetColor("TrackColor");
                }
                else
                {
                    // Default tracking colour when none is stored: red 255, green 80, blue 80.
                    track_color = Color.FromArgb(255,80,80);
                }
            }
            else
            {
                // Children share the root's tracking settings. Removing the menu leaves them no
                // way to change those settings.
                this.Menu.MenuItems.Remove(MainTrack);

                track_mode = MyParent.track_mode;
                track_color = MyParent.track_color;
            }

            // printing

            print_device = Init.GetString("PrintDevice");
            // Print choices are loaded per window and saved back on close.
            print_attach = Init.GetBoolean("PrintAttach");

            // load form

            PreviewEntry.Reset();
            // The preview is reset before MyMakePage, which fills preview slots by index and
            // appends pages past the current count with their titles. It also sets resolution,
            // which every coordinate conversion in this class uses.
            MyMakePage();

            // set title

            if (this.TheForm.Title.Length > 0)
            {
                // The window title falls back to the form name when the form has no title.
                this.Text = TheForm.Title;
            }
            else
            {
                this.Text = TheForm.Name;
            }

            // set buttons

            if (ProcText.Length == 0)
            {
                // OK is disabled while processing, which leaves Cancel as the only way out of the
                // dialog.
                PushOK.Enabled = true;
            }
            else
            {
                PushOK.Enabled = false;
            }
        }

        /// <summary>
        /// Any close whose result is Cancel asks whether to save: Yes turns the result into OK, No
        /// keeps Cancel, and Cancel keeps the window open. A close that already carries OK is not
        /// asked. Settings are saved on every close that goes ahead.
        /// </summary>
        private void FormEntry_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogResult result = base.DialogResult;

            if (result == DialogResult.Cancel)
            {
                result = MessageBox.Show("Save changes?","Confirm",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question);
                switch (result)
                {
                    case DialogResult.Yes:
                        this.DialogResult = DialogResult.OK;
                        break;

                    case DialogResult.No:
                        break;

                    case DialogResult.Cancel:
                        e.Cancel = true;
                        break;
                }
            }

            if (!e.Cancel)
            {
                // Placement, splitter and print choices are saved for every window. Each one
                // writes to the same file name, because children copy RPath.
                this.Init.FormSave(this);
                this.Init.TokenSet("SplitPos",SplitMain.SplitPosition);

                if (MyParent == null)
                {
                    // Only the root stores tracking mode and colour, because children take these
                    // values from it.
                    this.Init.TokenSet("TrackMode",track_mode);
                    this.Init.TokenSet("TrackColor",track_color);
                }

                this.Init.TokenSet("PrintDevice",print_device);
                this.Init.TokenSet("PrintAttach",print_attach);

                this.Init.FileSave(IName);
            }
        }

        /// <summary>
        /// Each activation undoes one deactivation's increment. While another window is active, the
        /// hover and click handlers here are muted.
        /// </summary>
        private void FormEntry_Activated(object sender, System.EventArgs e)
        {
            MouseLock--;
        }



        private void FormEntry_Deactivate(object sender, System.EventArgs e)
        {
            // Tips are hidden on deactivation so none stays up over another window.
            MouseLock++;
            t_popup.DisplayOff();
            a_popup.DisplayOff();
        }


        /// <summary>
        /// Drives a five-flash highlight. Every tick first copies the untouched page image from
        /// bview back onto the preview bitmap, and odd steps then paint the saved paths on top, so
        /// steps 1, 3, 5, 7 and 9 show the highlight and even steps clear it. At step 10, about 500
        /// ms at a 50 ms interval, the copy is disposed and the timer stops. A null tag stops it on
        /// the first tick.
        /// </summary>
        private void TimerMain_Tick(object sender, System.EventArgs e)
        {
            bool timer_kill = false;

            if (TimerTag == null)
            {
                timer_kill = true;
            }

            if (TimerTag is TimerTagFlash)
            {
                TimerTagFlash p_tag = (TimerTagFlash) TimerTag;
                Bitmap btemp = PreviewEntry.GetAt(p_tag.pnum);
                Graphics gtemp = Graphics.FromImage(btemp);
                gtemp.DrawImage(p_tag.bview,0,0);

                if (++p_tag.step % 2 == 1)
                {
                    // The fill is orange, graded top to bottom from alpha 8 to alpha 128, with a
                    // border of the same colour at alpha 160.
                    Color cfill = Color.FromArgb(255,160,32);
                    Color cbord = Color.FromArgb(160,cfill.R,cfill.G,cfill.B);
                    Color cs = Color.FromArgb(8,cfill.R,cfill.G,cfill.B);
                    Color ce = Color.FromArgb(128,cfill.R,cfill.G,cfill.B);

                    Pen pbord = new Pen(cbord);                            
                    foreach (GraphicsPath gp in p_tag.path)
                    {
                        LinearGradientBrush ltemp = new LinearGradientBrush(gp.GetBounds(),cs,ce,LinearGradientMode.Vertical);
                        gtemp.FillPath(ltemp,gp);
                        gtemp.DrawPath(pbord,gp);
                        ltemp.Dispose();
                    }
                    pbord.Dispose();
                }

                gtemp.Dispose();
                PreviewEntry.UpdateAt(p_tag.pnum); 
                if (p_tag.step == 10)
                {
                    p_tag.bview.Dispose();
                    timer_kill = true;
                }
            }

            if (timer_kill)
            {
                this.TimerMain.Enabled = false;
                this.TimerTag = null;
            }
        }

        /// <summary>
        /// Tab closes the open input and opens the next enabled Input field, and Shift+Tab the
        /// previous one, wrapping across pages. Enter closes the input unless it is a TextBox that
        /// accepts returns. Escape closes the input with cancel set. Other keys pass through.
        /// </summary>
        private void FormEntry_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Tab:     // tab focus
                    e.Handled = true;

                    int o_jump;
                    int t_jump;
                    bool b_jump;
                    // Tab does nothing when no input is open. When DoInputOff returns true, the
                    // input stays open and focus does not move.
                    if (PInput == -1)
                    {
                        break;
                    }
                    o_jump = PInput;
                    t_jump = DInput;
                    if (DoInputOff(false))
                    {
                        break;
                    }

                    IFormsPage page = (IFormsPage) TheForm.List[o_jump];
                    IFormsData data = (IFormsData) page.List[t_jump];
                    int p_jump = o_jump;
                    int d_jump = t_jump;
                    b_jump = false;
                    // The walk starts at the field just left and stops at the first enabled Input
                    // field, or when it comes back round to the start. Going forward from the last
                    // item of page 0 lands on item 0 of page 1, and from the last page it wraps to
                    // page 0. Going backward from item 0, it moves to the previous page and sets
                    // d_jump to that page's count before decrementing, so it lands on that page's
                    // last item.
                    do
                    {
                        if (e.Shift)
                        {
                            // The inner while loops also skip pages that have no items. Their
                            // count is 0, so the loop condition holds again and the walk moves on.
                            while (d_jump == 0)
                            {
                                if (p_jump == 0)
                                {
                                    p_jump = TheForm.List.Count;
                                }
                                p_jump--;
                                page = (IFormsPage) TheForm.List[p_jump];
                                d_jump =  page.List.Count;
                            }
                            d_jump--;
                        }
                        else
                        {
                            d_jump++;
                            while (d_jump == page.List.Count)
                            {
                                d_jump = 0;
                                p_jump++;
                                if (p_jump == TheForm.List.Count)
                                {
                                    p_jump = 0;
                                }
                                page = (IFormsPage) TheForm.List[p_jump];
                            }
                        }
                        data = (IFormsData) page.List[d_jump];
                        // Arriving back at the starting field means no other field qualifies, so
                        // b_jump stays false and the input stays closed.
                        if (p_jump == o_jump && d_jump == t_jump)
                        {
                            break;
                        }
                        if (data.Enable && data.Mode == (int) IFormsMode.Input)
                        {
                            b_jump = true;
                        }
                    }
                    while (!b_jump);
                    if (!b_jump)
                    {
                        break;
                    }

                    // Area is in 1440ths of an inch, so at resolution 96 an X of 2880 becomes 192
                    // pixels. The rectangle adds pad inches on every side, clipped to the paper,
                    // and is scrolled into view before the field's corner. The second call returns
                    // where that corner now sits in the preview, and the input is opened there.
                    int mx_jump = data.Area.X*resolution/1440;
                    int my_jump = data.Area.Y*resolution/1440;
                    int ml_jump = (Math.Max(0,data.Area.Left - (int) ((this.pad)*1440)))*resolution/1440;
                    int mt_jump = (Math.Max(0,data.Area.Top - (int) ((this.pad)*1440)))*resolution/1440;
                    int mr_jump = (Math.Min(page.Paper.Width,data.Area.Right + (int) ((this.pad)*1440)))*resolution/1440;
                    int mb_jump = (Math.Min(page.Paper.Height,data.Area.Bottom + (int) ((this.pad)*1440)))*resolution/1440;
                    int mw_jump = mr_jump - ml_jump;
                    int mh_jump = mb_jump - mt_jump;

                    PreviewEntry.BringIntoView(p_jump, new Rectangle(ml_jump,mt_jump,mw_jump,mh_jump));
                    Point a_jump = PreviewEntry.BringIntoView(p_jump, new Point(mx_jump,my_jump));
                    DoInputOn(p_jump,d_jump,page,data,a_jump.X,a_jump.Y);
                    break;

                case System.Windows.Forms.Keys.Enter:    // enter metadata
                    e.Handled = true;
                    if (PInput == -1)
                    {
                        break;
                    }

                    // Enter only closes the input when it comes from a control that does not want
                    // line breaks.
                    Control m_temp = InputFind();
                    if (m_temp is TextBox && ((TextBox)m_temp).AcceptsReturn)
                    {
                        // Handled is reset so the TextBox itself receives Enter and inserts a line
                        // break.
                        e.Handled = false;
                        break;
                    }

                    DoInputOff(false);
                    break;

                case System.Windows.Forms.Keys.Escape:  // discard metadata
                    e.Handled = true;
                    if (PInput != -1)
                    {
                        // Escape closes the open input with cancel set, so the edit is discarded.
                        DoInputOff(true);
                    }
                    break;
            }
        }

        private void GridAttach_Resize(object sender, System.EventArgs e)
        {
            // The ledger is redrawn at its new size.
            AttachDrawAll();
        }

        private void GridAttach_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Repeated MouseMove events at the same point are ignored, so the hint is not
            // restarted while the pointer is still.
            if (MouseLock == 0)
            {
                if (hit_x != e.X || hit_y != e.Y)
                {
                    AttachMouse(e.X,e.Y);
                    AttachHintOn();
                }
            }
        }

        /// <summary>
        /// A left click opens the attachment under the pointer for editing. A right click on an
        /// AutoRecur attachment offers Add, and offers Delete only when more than one attachment
        /// shares its name and index, so the last instance cannot be removed from the menu.
        /// MouseLock is held meanwhile so hover handling pauses.
        /// </summary>
        private void GridAttach_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (MouseLock == 0)
            {
                AttachMouse(e.X,e.Y);
                if (hit_target != -1)
                {
                    MouseLock++;
                    // hit_target indexes ChildForms and was just set by AttachMouse.
                    FormEntry f_target = (FormEntry) ChildForms[hit_target];
                    switch (e.Button)
                    {
                        case MouseButtons.Left:
                            AttachEdit(f_target);
                            break;
                        case MouseButtons.Right:
                            if (f_target.TheForm.AutoRecur)
                            {
                                // add context menu

                                ContextMenu popup_menu = new ContextMenu();
                                popup_menu.MenuItems.Add(new AttachMenuItem("Add",new EventHandler(this.AutoAdd),hit_target));
                                // Counting name and index together means instances are compared
                                // only with their own recurring set.
                                if (AttachCount(f_target.TheForm.Name, f_target.TheForm.Index) > 1)
                                {
                                    popup_menu.MenuItems.Add(new AttachMenuItem("Delete",new EventHandler(this.AutoDelete),hit_target));
                                }

                                // show context menu

                                Point pos_menu = this.PointToClient(Cursor.Position);
                                popup_menu.Show(this,pos_menu);
                                Application.DoEvents();
                            }
                            break;
                    }
                    MouseLock--;

                    // After the editor or menu the pointer may have moved. The target is
                    // recomputed from the current cursor position, or cleared when the pointer is
                    // outside the ledger or over one of its child controls.
                    bool b_new = false;
                    Point p_now = GridAttach.PointToClient(Cursor.Position);
                    if (GridAttach.ClientRectangle.Contains(p_now) && GridAttach.GetChildAtPoint(p_now) == null)
                    {
                        b_new = true;
                    }
                    if (b_new)
                    {
                        AttachMouse(p_now.X, p_now.Y);
                        AttachHintOn();
                    }
                    else
                    {
                        AttachMouse(-1,-1);
                    }
                }
            }
        }

        private void GridAttach_MouseLeave(object sender, System.EventArgs e)
        {
            if (MouseLock == 0)
            {
                AttachMouse(-1,-1);
            }
        }

        /// <summary>
        /// Scrolls to the item StatObject names and points the user to it. An Action item flashes,
        /// together with every multi-select check in the same group when the item is such a check.
        /// An Input item is opened for typing. Nothing happens if an open input refuses to close.
        /// </summary>
        private void LabelJump_Click(object sender, System.EventArgs e)
        {
            bool off = false;

            // terminate input

            if (PInput != -1)
            {
                off = DoInputOff(false);
            }

            // jump

            if (!off && StatObject != null)
            {
                int hp = StatObject.pnum;
                int hd = StatObject.dnum;
                // MouseLock blocks hover and clicks while the view scrolls and the flash plays,
                // and is released at the end.
                MouseLock++;
                IFormsPage page = (IFormsPage) TheForm.List[hp];
                IFormsData data = (IFormsData) page.List[hd];
                // move window

                int mx = data.Area.X*resolution/1440;
                // The same pixel conversion and padded scroll rectangle as the Tab handler. For
                // example, pad 1.00 widens the field by 1440 form units, one inch, on each side.
                int my = data.Area.Y*resolution/1440;
                int ml = (Math.Max(0,data.Area.Left - (int) ((this.pad)*1440)))*resolution/1440;
                int mt = (Math.Max(0,data.Area.Top - (int) ((this.pad)*1440)))*resolution/1440;
                int mr = (Math.Min(page.Paper.Width,data.Area.Right + (int) ((this.pad)*1440)))*resolution/1440;
                int mb = (Math.Min(page.Paper.Height,data.Area.Bottom + (int) ((this.pad)*1440)))*resolution/1440;
                int mw = mr - ml;
                int mh = mb - mt;
                PreviewEntry.BringIntoView(hp, new Rectangle(ml,mt,mw,mh));
                Point a = PreviewEntry.BringIntoView(hp, new Point(mx,my));

                // flash

                switch (data.Mode)
                {
                    case (int) IFormsMode.Action:
                        TimerTagFlash ptag = new TimerTagFlash();
                        ptag.pnum = hp;
                        int xsize = resolution;
                        int ysize = resolution;
                        // Paths are built with the same pixels-per-inch values used to draw the
                        // page, so they line up with the bitmap.
                        ptag.path.Add(data.GetPathRounded(xsize,ysize));
                        if (data is IFormsDataCheck)
                        {
                            IFormsDataCheck the_check = (IFormsDataCheck) data;
                            if (the_check.Multi)
                            {
                                int li_size = page.List.Count;
                                for (int i = 0; i < li_size; i++)
                                {
                                    IFormsData f_data = (IFormsData) page.List[i];
                                    if (f_data is IFormsDataCheck)
                                    {
                                        IFormsDataCheck f_check = (IFormsDataCheck) f_data;
                                        // Group names compare ignoring case. Only checks marked
                                        // Multi join the flash.
                                        if (f_check.Multi && string.Compare(the_check.Group,f_check.Group,true) == 0)
                                        {
                                            ptag.path.Add(f_data.GetPathRounded(xsize,ysize));
                                        }
                                    }
                                }
                            }
                        }
                        // A copy of the current page image is kept so each tick can restore it
                        // before drawing.
                        ptag.bview = new Bitmap(PreviewEntry.GetAt(ptag.pnum));
                        TimerTag = ptag;
                        TimerMain.Enabled = true;
                        // The handler waits here, pumping messages through AnimWait.DoEvents,
                        // until TimerMain_Tick disables the timer after the last step.
                        while (TimerMain.Enabled)
                        {
                            AnimWait.DoEvents();
                        }
                        break;

                    case (int) IFormsMode.Input:
                        DoInputOn(hp,hd,page,data,a.X,a.Y);
                        break;

                    default:
                        break;
                }
                MouseLock--;
            }
        }

        /// <summary>
        /// An open input is cancelled on resize. Pages are rebuilt only when TheForm.GetResolution
        /// reports a value different from the one MyMakePage stored.
        /// </summary>
        private void PreviewEntry_Resize(object sender, System.EventArgs e)
        {
            if (PInput != -1)
            {
                DoInputOff(true);
            }
            if (resolution != TheForm.GetResolution(PreviewEntry))
            {
                MyMakePage();
            }
        }

        /// <summary>
        /// Updates hover state from pointer moves over the preview. A pnum of -1 means the pointer
        /// is off every page, which clears focus and the tip. Otherwise the pixel point is
        /// converted to form units, hit-tested, and the page or item title is shown as a tip.
        /// </summary>
        private void PreviewEntry_ImageOver(int pnum, System.Drawing.Point i_target, System.Drawing.Point c_target)
        {
            if (MouseLock == 0)
            {
                if (pnum == -1)
                {
                    MouseFocus(-1, -1);
                    t_popup.DisplayOff();
                    return;
                }
                IFormsPage page = (IFormsPage) TheForm.List[pnum];
                // Pixels become 1440ths of an inch; at 96 pixels per inch, an x of 96 becomes
                // 1440.
                int px = i_target.X*1440/resolution;
                int py = i_target.Y*1440/resolution;
                // HitTest works in form units. -1 means no item under the point, in which case the
                // page title is used.
                int dnum = page.HitTest(px, py);

                string s_temp = string.Empty;
                if (dnum == -1)
                {
                    if (page.Title.Length > 0)
                    {
                        // The tilde-delimited directives are passed to TipPopup ahead of the title
                        // text. A page title uses size 16 and an item title size 14.
                        s_temp += "~XTab,0~~YTab,-1~~Font,Microsoft Sans Serif,16,false,false,false~" + page.Title;
                    }
                }
                else
                {
                    IFormsData the_data = (IFormsData) page.List[dnum];
                    if (the_data.Title.Length > 0)
                    {
                        s_temp += "~XTab,0~~YTab,-1~~Font,Microsoft Sans Serif,14,false,false,false~" + the_data.Title;
                    }
                }
                if (s_temp.Length > 0)
                {
                    t_popup.DisplayTimer(true,this,s_temp
                        ,Cursor.Position.X + t_offset
                        ,Cursor.Position.Y + t_offset
                        ,t_on
                        ,t_off);
                }
                else
                {
                    // With no title to show, any earlier tip is removed.
                    t_popup.DisplayOff();
                }
                // Focus moves after the tip is updated, including to item -1 when over bare paper.
                MouseFocus(pnum,dnum);
            }
        }

        /// <summary>
        /// A left click on an enabled page acts on the item under the pointer. Clicking an empty
        /// spot only closes any open input; otherwise an open input must close first, or the click
        /// is dropped. Right clicks do nothing. While processing, every left click is refused with
        /// a message.
        /// </summary>
        private void PreviewEntry_ImageClick(int pnum, System.Drawing.Point i_target, System.Drawing.Point c_target, System.Windows.Forms.MouseButtons m_button)
        {
            if (MouseLock == 0)
            {
                IFormsPage page = (IFormsPage) TheForm.List[pnum];
                if (page.Enable)
                {
                    int px = i_target.X*1440/resolution;
                    int py = i_target.Y*1440/resolution;
                    int dnum = page.HitTest(px, py);
                    switch (m_button)
                    {
                        case MouseButtons.Left:
                            if (ProcText.Length == 0)
                            {
                                if (dnum == -1)
                                {
                                    if (PInput == -1)
                                    {
                                        break;
                                    }
                                    DoInputOff(false);
                                    break;
                                }
                                bool off = false;
                                if (PInput != -1)
                                {
                                    off = DoInputOff(false);
                                }
                                if (off)
                                {
                                    break;
                                }
                           
                                IFormsData data = (IFormsData) page.List[dnum];
                                if (!data.Enable)
                                {
                                    break;
                                }
                                       
                                bool ok = false;
                                // Signing rules. A signature item that is Complete can be clicked
                                // only when the form has no incomplete message. Other items can be
                                // clicked while the form is incomplete, or when it is complete and
                                // StatSign is 0 or -1. So a complete, signed form refuses edits
                                // until its signatures are cleared.
                                if (data is IFormsDataSig && ((IFormsDataSig) data).Complete)
                                {
                                    if (StatData.Length == 0)
                                    {
                                        ok = true;
                                    }
                                    else
                                    {
                                        MessageBox.Show("This form cannot be signed because it is not complete.","Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
                                    }
                                }
                                else if (StatData.Length == 0)
                                {
                                    if (StatSign == -1 || StatSign == 0)
                                    {
                                        ok = true;
                                    }
                                    else
                                    {
                                        MessageBox.Show("This data cannot be changed because the form has been signed.","Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
                                    }
                                }
                                else
                                {
                                    ok = true;
                                }                            
                                if (!ok)
                                {
                                    break;
                                }

                                // The same padded scroll as LabelJump_Click, so the clicked field
                                // and a margin around it stay in view before it reacts.
                                int mx = data.Area.X*resolution/1440;
                                int my = data.Area.Y*resolution/1440;
                                int ml = (Math.Max(0,data.Area.Left - (int) ((this.pad)*1440)))*resolution/1440;
                                int mt = (Math.Max(0,data.Area.Top - (int) ((this.pad)*1440)))*resolution/1440;
                                int mr = (Math.Min(page.Paper.Width,data.Area.Right + (int) ((this.pad)*1440)))*resolution/1440;
                                int mb = (Math.Min(page.Paper.Height,data.Area.Bottom + (int) ((this.pad)*1440)))*resolution/1440;
                                int mw = mr - ml;
                                int mh = mb - mt;
                                PreviewEntry.BringIntoView(pnum, new Rectangle(ml,mt,mw,mh));

                                Point a = PreviewEntry.BringIntoView(pnum, new Point(mx,my));

                                switch (data.Mode)
                                {
                                    case (int) IFormsMode.Display:
                                        break;

                                    case (int) IFormsMode.Action:
                                        // The last two arguments are the click position relative
                                        // to the item's top-left corner, in 1440ths of an inch.
                                        DoClick(pnum,dnum,page,data,a.X,a.Y,px - data.Area.X,py - data.Area.Y);
                                        break;

                                    case (int) IFormsMode.Input:
                                        DoInputOn(pnum,dnum,page,data,a.X,a.Y);
                                        break;
                                }
                            }
                            else
                            {
                                MessageBox.Show("This form cannot be changed because it is being processed.","Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
                            }
                            break;

                        case MouseButtons.Right:
                            break;
                    }
                }
            }
        }

        private void PreviewEntry_Scrolled()
        {
            // Scrolling hides the title tip and cancels any open input.
            t_popup.DisplayOff();
            if (PInput != -1)
            {
                DoInputOff(true);
            }
        }

        /// <summary>
        /// Asks for a printer and whether to include attachments, and remembers both choices for
        /// the next print and for saving on close. It then lays the chosen forms on one canvas with
        /// zero margins and prints it under the form's title.
        /// </summary>
        private void MainFilePrint_Click(object sender, System.EventArgs e)
        {
            Canvas can = new Canvas();
            string[] printers = can.Printers;
            // Only a null list is treated as having no printers. An empty array goes on to the
            // dialog.
            if (printers == null)
            {
                MessageBox.Show(this,"There are no printers available","Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
                return;
            }
            FormPrint form = new FormPrint(printers);
            if (print_device.Length == 0)
            {
                // The first print of a session starts on the canvas's default printer. After that
                // the last choice is reused.
                print_device = can.DefaultPrinter;
            }
            form.PrintDevice = print_device;
            form.PrintAttach = print_attach;
            if (form.ShowDialog() == DialogResult.OK)
            {
                print_device = form.PrintDevice;
                print_attach = form.PrintAttach;
                Canvas c = new Canvas();
                c.Reset(print_device);
                c.MarginLeft = 0;
                c.MarginRight = 0;
                c.MarginTop = 0;
                c.MarginBottom = 0;
                ToCanvas(c,print_attach);
                c.Print(TheForm.Title);
                c.Reset();
            }
        }

        private void MainTrackModeOff_Click(object sender, System.EventArgs e)
        {
            // Each mode item stores its mode, moves the check mark, and redraws the focused page
            // with the new tracking.
            track_mode = 0;
            ShowTrack();
            PageOn();
        }

        private void MainTrackModeLow_Click(object sender, System.EventArgs e)
        {
            track_mode = 1;
            ShowTrack();
            PageOn();
        }

        private void MainTrackModeHigh_Click(object sender, System.EventArgs e)
        {
            track_mode = 2;
            ShowTrack();
            PageOn();
        }

        /// <summary>
        /// A new colour is applied only when the dialog returns OK, and only the focused page is
        /// redrawn at once.
        /// </summary>
        private void MainTrackColor_Click(object sender, System.EventArgs e)
        {
            FormTrackColor f_set = new FormTrackColor();
            f_set.TheColor = track_color;
            if (f_set.ShowDialog(this) == DialogResult.OK)
            {
                track_color = f_set.TheColor;
                PageOn();
            }
        }

        /// <summary>
        /// Adds another instance of the recurring attachment the menu was opened on. The new
        /// instance has the same name, version and index, a blank record, and has had its Setup
        /// script run. It is appended at the end of the list; AttachOrder places and numbers it
        /// when GetStatus next runs.
        /// </summary>
        private void AutoAdd(object sender, System.EventArgs e)
        {
            AttachMenuItem m_item = (AttachMenuItem) sender;
            FormEntry me_child = (FormEntry) this.ChildForms[m_item.Target];
            if (MessageBox.Show(this,"Add another \"" + me_child.TheForm.RootTitle + "\"?","Attachments",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes)
            {
                string ls_name = me_child.TheForm.Name;
                string ls_ver = me_child.TheForm.Ver;
                string ls_index = me_child.TheForm.Index;
                string ls_file = FormLib.GetFile(TheForm.Path,ls_name,ls_ver);
                if (ls_file.Length == 0)
                {
                    // A form file that cannot be found for the same name and version throws
                    // instead of adding a partial child.
                    throw new Exception("Library.FormEntry.AutoAdd - Cannot find form \"" + ls_name + "\" version \"" + ls_ver + "\"");
                }

                FormEntry f_child = new FormEntry();

                f_child.RPath = this.RPath;
                f_child.Init.Parent = this.Init;
                f_child.ThePacket.Import(this.ThePacket);
                f_child.ProcCode = this.ProcCode;
                f_child.ProcText = this.ProcText;
                f_child.MyParent = this;
                f_child.TheForm.FileIn(ls_file);
                f_child.TheForm.Index = ls_index;

                f_child.DataNew();
                f_child.DoSetup();

                ChildForms.Add(f_child);

                // AutoRecur is set explicitly on the new instance, so it offers Add and Delete
                // like its sibling.
                f_child.TheForm.AutoRecur = true;
                // Dirty followed by Clean on this form records that the attachment set changed.
                TheForm.Dirty = true;
                TheForm.Clean();
            }
        }

        /// <summary>
        /// Removes the chosen attachment after a Yes from the user, then marks this form dirty and
        /// runs Clean as AutoAdd does.
        /// </summary>
        private void AutoDelete(object sender, System.EventArgs e)
        {
            AttachMenuItem m_item = (AttachMenuItem) sender;
            FormEntry me_child = (FormEntry) this.ChildForms[m_item.Target];
            if (MessageBox.Show(this,"Delete \"" + me_child.TheForm.FullTitle + "\"?","Attachments",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes)
            {
                ChildForms.Remove(me_child);
                TheForm.Dirty = true;
                TheForm.Clean();
            }
        }

        /// <summary>
        /// Draws a right-pointing arrow, a shaft and two strokes meeting at its tip, in the largest
        /// centred square of an x by y bitmap scaled by scale. For the 24 by 16 label at scale 1,
        /// the square is 16 pixels, offset 4 pixels horizontally, and the pen is 16/6, about 2.7
        /// pixels, wide.
        /// </summary>
        private Bitmap GlyphJump(float scale, int x, int y)
        {
            int xpos = (int) (((float) scale)*x);
            int ypos = (int) (((float) scale)*y);
            Bitmap glyph = new Bitmap(xpos,ypos);
            Graphics g = Graphics.FromImage(glyph);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            int gsize = Math.Min(xpos,ypos);
            int xoff = (xpos - gsize)/2;
            int yoff = (ypos - gsize)/2;
            float td = (float) (((float) gsize)/6f);

            Pen pen = new Pen(Color.Black,td);
            g.DrawLine(pen,xoff + ((float) gsize)*1/10f,yoff + ((float) gsize)*5/10f,xoff + ((float) gsize)*9/10f,yoff + ((float) gsize)*5/10f);
            g.DrawLine(pen,xoff + ((float) gsize)*5/10f,yoff + ((float) gsize)*1/10f,xoff + ((float) gsize)*9/10f,yoff + ((float) gsize)*5/10f);
            g.DrawLine(pen,xoff + ((float) gsize)*5/10f,yoff + ((float) gsize)*9/10f,xoff + ((float) gsize)*9/10f,yoff + ((float) gsize)*5/10f);
            pen.Dispose();

            g.Dispose();
            return glyph;
        }

        /// <summary>
        /// Recomputes completion, signature and lock state and shows it in the status labels. It
        /// first sorts and redraws the attachment ledger. Unless processing, it takes the item
        /// DataStatus reports or, when there is none, the string the Status script returns. The
        /// jump label is visible only when a specific item is known. Parents read CanLock, so a
        /// child's status must be current before its parent's.
        /// </summary>
        private void GetStatus()
        {
            AttachResolve();

            this.CanLock = false;
            StatObject = null;
            StatData = string.Empty;
            StatSign = 0;

            if (ProcText.Length == 0)
            {
                // A reported item wins over the Status script, which runs only when DataStatus
                // returns null.
                StatObject = TheForm.DataStatus();
                if (StatObject == null)
                {
                    this.LabelJump.Visible = false;
                    StatData = string.Empty;
                    object ret = TheForm.DoScript(TheForm.OnStatus,"Status");
                    // A Status script result that is not a string counts as complete.
                    if (ret is string)
                    {
                        StatData = (string) ret;
                    }
                }
                else
                {
                    LabelJump.Visible = true;
                    StatData = StatObject.text;
                }

                StatSign = TheForm.SignatureStatus();

                // For a complete form, Required or Pending signatures keep CanLock false.
                // Otherwise the form can lock only if every attachment can, and the first one that
                // cannot ends the check.
                if (StatData.Length == 0)
                {
                    this.LabelStatus.Text = "Complete";
                    switch (StatSign)
                    {
                        case (int) IFormsSignature.Required:
                        case (int) IFormsSignature.Pending:
                            this.TextStatus.Text = "Signature(s) Required";
                            break;

                        default:
                            this.CanLock = true;
                            foreach (FormEntry child in this.ChildForms)
                            {
                                if (!child.CanLock)
                                {
                                    this.CanLock = false;
                                    break;
                                }
                            }
                            if (this.CanLock)
                            {
                                this.TextStatus.Text = string.Empty;
                            }
                            else
                            {
                                this.TextStatus.Text = "Attachment(s) incomplete";
                            }
                            break;
                    }
                }
                else
                {
                    this.LabelStatus.Text = "Incomplete";
                    this.TextStatus.Text = StatData;

                    // An incomplete form cannot stay signed. Pending or Completed signatures are
                    // cleared after a warning, and a Required state is left as it is.
                    switch (StatSign)
                    {
                        case (int) IFormsSignature.Required:
                            break;

                        case (int) IFormsSignature.Pending:
                        case (int) IFormsSignature.Completed:
                            MessageBox.Show("The signature(s) must be removed to allow completion of the form.","Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
                            TheForm.SignatureClear();
                            StatSign = 0;
                            break;
                    }
                }
            }
            else
            {
                // While processing, status is not evaluated. The form counts as lockable and shows
                // the processing text.
                this.CanLock = true;
                this.LabelStatus.Text = "Processing";
                this.TextStatus.Text = ProcText;
            }
        }

        #endregion Functions 

        #region Attachments (8) 

        // Function

        protected delegate bool CallbackAttachExist (string path);
        /// <summary>
        /// Callback types that the attachment script commands use to reach this window's private
        /// methods. MyExecute binds each one to the current instance.
        /// </summary>
        protected delegate bool CallbackAttachLock (string path);
        protected delegate void CallbackAttachInsert (string path);
        protected delegate void CallbackAttachEdit(string name);
        protected delegate void CallbackAttachDelete(string path);


        /// <summary>
        /// Counts children whose name and index both match, ignoring case. GridAttach_MouseDown
        /// uses the count to decide whether Delete is offered.
        /// </summary>
        private int AttachCount(string name, string index)
        {
            int li_count = 0;

            int li_size = ChildForms.Count;
            for (int i = 0; i < li_size; i++)
            {
                FormEntry f_child = (FormEntry) ChildForms[i];
                if (string.Compare(name,f_child.TheForm.Name,true) == 0 && string.Compare(index,f_child.TheForm.Index,true) == 0)
                {
                    li_count++;
                }
            }

            return li_count;
        }

        /// <summary>
        /// Sorts ChildForms by each form's SortBy text, ignoring case, with a bubble sort that
        /// swaps keys and entries in step; it swaps only on a strict greater-than, so equal keys
        /// keep their order. It then numbers AutoRecur entries within each run of neighbours
        /// sharing name and index: A, A, B gets 1, 2, 1. Non-recurring entries get 0, and a
        /// recurring entry after one of those with the same name and index gets 0 + 1, which is 1.
        /// </summary>
        private void AttachOrder()
        {
            int li_count = ChildForms.Count;
            if (li_count > 0)
            {
                int i, j;
                string[] a_sort = new string[li_count];
                for (i = 0; i < li_count; i++)
                {
                    FormEntry f_item = (FormEntry) ChildForms[i];
                    a_sort[i] = f_item.TheForm.SortBy;
                }

                for (i = li_count - 1; i > 0; i--)
                {
                    for (j = 0; j < i; j++)
                    {
                        if (string.Compare(a_sort[j],a_sort[j + 1],true) > 0)
                        {
                            string ls_temp = a_sort[j];
                            a_sort[j] = a_sort[j + 1];
                            a_sort[j + 1] = ls_temp;

                            object f_item = ChildForms[j];
                            ChildForms[j] = ChildForms[j + 1];
                            ChildForms[j + 1] = f_item;
                        }
                    }
                }

                FormEntry fp_child = null;
                FormEntry fc_child = null;
                for (i = 0; i < li_count; i++)
                {
                    fc_child = (FormEntry) ChildForms[i];
                    if (fc_child.TheForm.AutoRecur)
                    {
                        if (i == 0)
                        {
                            fc_child.TheForm.Number = 1;
                        }
                        else if (string.Compare(fc_child.TheForm.Name,fp_child.TheForm.Name,true) == 0 && 
                            string.Compare(fc_child.TheForm.Index,fp_child.TheForm.Index,true) == 0)
                        {
                            fc_child.TheForm.Number = fp_child.TheForm.Number + 1;
                        }
                        else
                        {
                            fc_child.TheForm.Number = 1;
                        }
                    }
                    else
                    {
                        fc_child.TheForm.Number = 0;
                    }
                    fp_child = fc_child;
                }
            }
        }

        /// <summary>
        /// Repaints the whole ledger between Suspend and Resume. It writes the heading row, then
        /// one row per child with the hovered one highlighted, or a single [none] row, then blanks
        /// leftover rows from a longer earlier list until column 2 is empty. The ledger is disabled
        /// when there are no attachments.
        /// </summary>
        private void AttachDrawAll()
        {
            // show attachments

            GridAttach.Suspend();
            GridAttach.ColorOfBack = SystemColors.Control;
            GridAttach.ColorOfText = SystemColors.ControlText;

            GridAttach.FontName = GridAttach.Font.Name;
            // The heading uses size 13 bold in a 16-high row. Attachment rows use size 11 regular
            // in 14-high rows.
            GridAttach.FontSize = 13;
            GridAttach.FontBold = true;
            GridAttach.YSize(1,16);
            GridAttach[1,1] = "Attachments";
            GridAttach.HeadingSize = 1;

            GridAttach.FontSize = 11;
            GridAttach.FontBold = false;
            int yi = GridAttach.HeadingSize + 1;
            int count = ChildForms.Count;
            if (count == 0)
            {
                GridAttach.YSize(yi,14);
                GridAttach[2,yi] = "[none]";
                yi++;
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    FormEntry child = (FormEntry)ChildForms[i];
                    GridAttach.YSize(yi,14);
                    bool hl = false;
                    if (i == hit_target)
                    {
                        hl = true;
                    }
                    AttachDraw(child,yi,hl);
                    yi++;
                }
            }
            // Rows after the last written one are cleared only as far as the first one already
            // blank in column 2.
            while (GridAttach[2,yi].Length != 0)
            {
                GridAttach[1,yi] = string.Empty;
                GridAttach[2,yi] = string.Empty;
                yi++;
            }
            // Column 1 holds only the lock marker, so it has a fixed width of 12. Column 2 is
            // sized to its longest title.
            GridAttach.XSize(1,12);
            GridAttach.XSize(2,GridAttach.XAuto(2));
            GridAttach.Resume();

            if (count == 0)
            {
                GridAttach.Enabled = false;
            }
            else
            {
                GridAttach.Enabled = true;
            }
        }

        /// <summary>
        /// Writes one ledger row: column 1 gets a marker character when the child can lock, and
        /// column 2 gets its full title. For a highlighted row, ColorOfBack is switched to Window
        /// only around these writes and set back to Control afterwards.
        /// </summary>
        private void AttachDraw(FormEntry f, int i, bool highlight)
        {
            if (highlight)
            {
                GridAttach.ColorOfBack = SystemColors.Window;
            }

            string ls_temp = string.Empty;
            if (f.CanLock)
            {
                ls_temp += '\x25cf';
            }
            GridAttach[1,i] = ls_temp;

            string ls_text = f.TheForm.FullTitle;
            GridAttach[2,i] = ls_text;

            if (highlight)
            {
                GridAttach.ColorOfBack = SystemColors.Control;
            }
        }

        /// <summary>
        /// Order first, then draw, so ledger rows and ChildForms indexes agree.
        /// </summary>
        private void AttachResolve()
        {
            AttachOrder();
            AttachDrawAll();
        }

        /// <summary>
        /// Shows the hovered child's own LabelStatus and TextStatus text in the attachment tip.
        /// Formatting directives for TipPopup sit between the two parts.
        /// </summary>
        private void AttachHintOn()
        {
            if (hit_target != -1)
            {
                FormEntry f = (FormEntry) ChildForms[hit_target];
                string ls_temp = "~Font,Microsoft Sans Serif,14,true,false,false~" 
                               + f.LabelStatus.Text
                               + "~XTab,92~"
                               + "~Font,Microsoft Sans Serif,14,false,false,true~"
                               + f.TextStatus.Text;
                if (ls_temp.Length > 0)
                {
                    a_popup.DisplayTimer(true,this,ls_temp
                        ,Cursor.Position.X + a_offset
                        ,Cursor.Position.Y + a_offset
                        ,a_on
                        ,a_off);
                }
            }
        }

        private void AttachHintOff()
        {
            a_popup.DisplayOff();
        }

        /// <summary>
        /// Maps a ledger point to a child index: the ledger row minus (HeadingSize + 1), so with
        /// one heading row, row 2 is child 0. Rows past the last child or above the first clear the
        /// target. Any hint is hidden first.
        /// </summary>
        private void AttachMouse(int x, int y)
        {
            AttachHintOff();

            hit_x = x;
            hit_y = y;

            int xpos = 0;
            int ypos = 0;
            GridAttach.HitTest(x,y,ref xpos, ref ypos);
            int hit = ypos - (GridAttach.HeadingSize + 1);
            if (hit < 0 || hit > ChildForms.Count - 1)
            {
                AttachTarget(-1);
            }
            else
            {
                AttachTarget(hit);
            }
        }

        /// <summary>
        /// Moves the highlight only when the target changes. The old row is redrawn plain with the
        /// default cursor, as long as its index still lies inside ChildForms. The new row is
        /// highlighted and shows a hand cursor.
        /// </summary>
        private void AttachTarget(int t)
        {
            if (hit_target != t)
            {
                if (hit_target != -1 && hit_target < ChildForms.Count)
                {
                    FormEntry off = (FormEntry) ChildForms[hit_target];
                    AttachDraw(off,GridAttach.HeadingSize + 1 + hit_target,false);
                    GridAttach.Cursor = Cursors.Default;
                }
                hit_target = t;
                if (hit_target != -1)
                {
                    FormEntry on = (FormEntry) ChildForms[hit_target];
                    AttachDraw(on,GridAttach.HeadingSize + 1 + hit_target,true);
                    GridAttach.Cursor = Cursors.Hand;
                }
            }
        }

        /// <summary>
        /// Finds the first direct child of form_parent whose FullName equals name, trimmed and
        /// ignoring case. A blank name or no match gives null.
        /// </summary>
        private FormEntry AttachFindName(string name, FormEntry form_parent)
        {
            FormEntry form_aux = null;

            string ls_name = name.Trim();

            if (ls_name.Length > 0)
            {
                int li_count = form_parent.ChildForms.Count;
                for (int i = 0; i < li_count; i++)
                {
                    FormEntry f_child = (FormEntry) form_parent.ChildForms[i];
                    if (string.Compare(ls_name,f_child.TheForm.FullName,true) == 0)
                    {
                        form_aux = f_child;
                        break;
                    }
                }
            }

            return form_aux;
        }

        /// <summary>
        /// Walks a |-separated chain of FullNames down from this window, so A|B finds child A and
        /// then A's child B. An empty or blank path returns this window itself. Any step that is
        /// not found returns null.
        /// </summary>
        private FormEntry AttachFindPath(string path)
        {
            FormEntry f_parent = this;

            string ls_path = path.Trim();
            if (ls_path.Length > 0)
            {
                string[] a_path = ls_path.Split('|');

                int li_count = a_path.Length;
                for (int j = 0; j < li_count; j++)
                {
                    f_parent = AttachFindName(a_path[j],f_parent);
                    if (f_parent == null)
                    {
                        break;
                    }
                }
            }
            return f_parent;
        }

        /// <summary>
        /// True when the path resolves. A blank path counts, since it resolves to this window.
        /// </summary>
        private bool AttachExist(string path)
        {
            bool t = true;

            FormEntry f_parent = AttachFindPath(path);
            if (f_parent == null)
            {
                t = false;
            }

            return t;
        }

        /// <summary>
        /// Unlike AttachExist, an unknown path throws. A blank path reports this window's own
        /// CanLock.
        /// </summary>
        private bool AttachLock(string path)
        {
            FormEntry f_parent = AttachFindPath(path);
            if (f_parent == null)
            {
                throw new Exception("Attachment \"" + path + "\" not found");
            }

            return f_parent.CanLock;
        }

        /// <summary>
        /// Splits name(index) with a three-state scan: 0 before the opening parenthesis, 1 inside
        /// it, -1 after the closing one. Only whitespace may follow the closing parenthesis, and a
        /// second opening parenthesis, a stray closing one or an empty name throws. Report ( 2 )
        /// gives Report and 2, Report gives Report and an empty index, and Report(2)x throws. An
        /// unclosed parenthesis keeps the rest of the text as the index.
        /// </summary>
        private void AttachParse(string name, ref string the_name, ref string the_index)
        {
            bool error = false;
            the_name = string.Empty;
            the_index = string.Empty;
            int state = 0;
            int count = name.Length;
            for (int i = 0; i < count; i++)
            {
                char c = name[i];
                if (c == '(')
                {
                    if (state == 0)
                    {
                        state = 1;
                    }
                    else
                    {
                        error = true;
                        break;
                    }
                }
                else if (c == ')')
                {
                    if (state == 1)
                    {
                        state = -1;
                    }
                    else
                    {
                        error = true;
                        break;
                    }
                }
                else
                {
                    if (state == 0)
                    {
                        the_name += c;
                    }
                    else if (state == 1)
                    {
                        the_index += c;
                    }
                    else
                    {
                        if (c != '\r' && c != '\n' && c != '\t' && c != ' ')
                        {
                            error = true;
                            break;
                        }
                    }
                }
            }
            the_name = the_name.Trim();
            the_index = the_index.Trim();
            if (the_name.Length == 0)
            {
                error = true;
            }

            if (error)
            {
                throw new Exception("Invalid attachment name \"" + name + "\"");
            }
        }

        /// <summary>
        /// Handles one or more ;-separated commands, each written as parent path|name(index). Text
        /// after the last | is the new form, and the rest is a parent path resolved by
        /// AttachFindPath, with an empty path meaning this window. So A|B(1); C adds B with index 1
        /// under child A, and C under this window. Each new child gets a blank record and its Setup
        /// script run, is appended to its parent, and marks that parent dirty.
        /// </summary>
        private void AttachInsert(string path)
        {
            string[] a_cmd = path.Split(';');
            foreach (string s_cmd in a_cmd)
            {
                string ls_cmd = s_cmd.Trim();
                if (ls_cmd.Length > 0)
                {
                    string ls_parent = string.Empty;
                    string ls_name = string.Empty;
                    int index = ls_cmd.LastIndexOf('|');
                    if (index == -1)
                    {
                        ls_name = ls_cmd;
                    }
                    else
                    {
                        ls_parent = ls_cmd.Substring(0,index).Trim();
                        ls_name = ls_cmd.Substring(index + 1).Trim();
                    }

                    FormEntry f_parent = AttachFindPath(ls_parent);
                    if (f_parent == null)
                    {
                        throw new Exception("Attachment \"" + ls_parent + "\" not found");
                    }

                    string ls_form = string.Empty;
                    string ls_index = string.Empty;
                    AttachParse(ls_name,ref ls_form,ref ls_index);

                    // Inserted forms are looked up with an empty version, unlike AutoAdd, which
                    // reuses its sibling's version.
                    string ls_file = FormLib.GetFile(TheForm.Path,ls_form,string.Empty);
                    if (ls_file.Length == 0)
                    {
                        throw new Exception("Library.FormEntry.AttachInsert - Cannot find form \"" + ls_form + "\"");
                    }

                    FormEntry f_child = new FormEntry();

                    f_child.RPath = this.RPath;
                    f_child.Init.Parent = this.Init;
                    f_child.ThePacket.Import(this.ThePacket);
                    f_child.ProcCode = this.ProcCode;
                    f_child.ProcText = this.ProcText;
                    // MyParent is the resolved parent, which may be a deeper attachment and not
                    // this window.
                    f_child.MyParent = f_parent;
                    f_child.TheForm.FileIn(ls_file);
                    f_child.TheForm.Index = ls_index;

                    f_child.DataNew();
                    f_child.DoSetup();

                    f_parent.ChildForms.Add(f_child);
                    f_parent.TheForm.Dirty = true;
                }
            }
        }

        /// <summary>
        /// Uses the same command syntax as AttachInsert, but the last part matches either RootName
        /// or FullName, ignoring case, and every match under that parent is removed. The loop runs
        /// from the end so that removing an entry does not shift entries still to be checked.
        /// </summary>
        private void AttachDelete(string path)
        {
            string[] a_cmd = path.Split(';');
            foreach (string s_cmd in a_cmd)
            {
                string ls_cmd = s_cmd.Trim();
                if (ls_cmd.Length > 0)
                {
                    string ls_parent = string.Empty;
                    string ls_name = string.Empty;
                    int index = ls_cmd.LastIndexOf('|');
                    if (index == -1)
                    {
                        ls_name = ls_cmd;
                    }
                    else
                    {
                        ls_parent = ls_cmd.Substring(0,index).Trim();
                        ls_name = ls_cmd.Substring(index + 1).Trim();
                    }

                    FormEntry f_parent = AttachFindPath(ls_parent);
                    if (f_parent == null)
                    {
                        throw new Exception("Attachment \"" + ls_parent + "\" not found");
                    }

                    int li_count = f_parent.ChildForms.Count;
                    for (int i = li_count; i > 0; i--)
                    {
                        FormEntry f_child = (FormEntry) f_parent.ChildForms[i - 1];
                        if (string.Compare(ls_name,f_child.TheForm.RootName,true) == 0 || string.Compare(ls_name,f_child.TheForm.FullName,true) == 0)
                        {
                            f_parent.ChildForms.Remove(f_child);
                            f_parent.TheForm.Dirty = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Script entry point. Only a direct child may be named, so any | is refused before the
        /// lookup.
        /// </summary>
        private void AttachEdit(string name)
        {
            if (name.IndexOf('|') != -1)
            {
                throw new Exception("Immediate attachments only");
            }
            FormEntry f_parent = AttachFindName(name,this);
            if (f_parent == null)
            {
                throw new Exception("Attachment \"" + name + "\" not found");
            }

            AttachEdit(f_parent);
        }

        /// <summary>
        /// Edits an attachment in its own modal window with undo. Its data is first copied into a
        /// detached XML document. If the session ends with anything but OK, DataIn loads that copy
        /// back. On OK only this window's status is refreshed, which also re-sorts and redraws the
        /// ledger.
        /// </summary>
        private void AttachEdit(FormEntry f)
        {
            this.Cursor = Cursors.WaitCursor;
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Form");
            doc.AppendChild(root);
            f.DataOut(root);
            if (f.DoEntry() == DialogResult.OK)
            {
                this.GetStatus();
            }
            else
            {
                f.DataIn(root);
            }
            this.Cursor = Cursors.Default;
        }

        #endregion Attachments 

        #region Script (7) 

        // Function

        protected delegate void CallbackRunForm(string name);
        /// <summary>
        /// Callback types for the Run, GetProperty and SetProperty script commands, bound in
        /// MyExecute.
        /// </summary>
        protected delegate object CallbackGetProp (string path);
        protected delegate bool CallbackSetProp (string path, object data);


        /// <summary>
        /// Replaces the loaded form in place with another form file found by name, and starts a
        /// blank record with Setup run. When the window is showing, open input, hover and tips are
        /// cleared first and the pages are rebuilt; the new form's Entry script can then close the
        /// window with OK by returning true. When the window is hidden, only the form, data and
        /// Setup change.
        /// </summary>
        private void RunForm(string f)
        {
            // clear user interface

            if (Visible)
            {
                if (PInput != -1)
                {
                    DoInputOff(true);
                }
                MouseFocus(-1, -1);
                t_popup.DisplayOff();
                a_popup.DisplayOff();
            }

            // run

            string ls_file = FormLib.GetFile(TheForm.Path,f,string.Empty);
            // The form is looked up with an empty version, and a missing file throws before the
            // current form is touched.
            if (ls_file.Length == 0)
            {
                throw new Exception("Library.FormEntry.RunForm - Cannot find form \"" + f + "\"");
            }
            TheForm.FileIn(ls_file);
            DataNew();

            if (Visible)
            {
                PreviewEntry.Reset();
                MyMakePage();
            }

            DoSetup();
            if (Visible)
            {
                Object prog_ret = TheForm.DoScript(TheForm.OnEntry,"Entry");
                TheForm.Clean();
                if (prog_ret is bool && (bool)prog_ret)
                {
                    this.DialogResult = DialogResult.OK;
                }
            }
        }

        /// <summary>
        /// Keeps exactly one tracking mode item checked. A mode outside 0 to 2 leaves the checks as
        /// they are.
        /// </summary>
        private void ShowTrack()
        {
            switch (track_mode)
            {
                case 0:
                    MainTrackModeOff.Checked = true;
                    MainTrackModeLow.Checked = false;
                    MainTrackModeHigh.Checked = false;
                    break;
                case 1:
                    MainTrackModeOff.Checked = false;
                    MainTrackModeLow.Checked = true;
                    MainTrackModeHigh.Checked = false;
                    break;
                case 2:
                    MainTrackModeOff.Checked = false;
                    MainTrackModeLow.Checked = false;
                    MainTrackModeHigh.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Redraws the focused page from its data bitmap with no tracking flags and no focused
        /// item, which removes the tracking marks before focus leaves the page.
        /// </summary>
        private void PageOff()
        {
            if (PFocus != -1)
            {
                IFormsPage page = (IFormsPage) TheForm.List[PFocus];
                int xsize = resolution;
                int ysize = resolution;
                Bitmap btemp = PreviewEntry.GetAt(PFocus);
                page.DrawView(page.BData,btemp,xsize,ysize,0,-1,track_color,Color.Black);
                PreviewEntry.UpdateAt(PFocus);
            }
        }

        /// <summary>
        /// Redraws the focused page with tracking for the hovered item. Low passes flag 2 to
        /// DrawView, High passes 3 (2 plus 1), and Off passes 0.
        /// </summary>
        private void PageOn()
        {
            if (PFocus != -1)
            {
                IFormsPage page = (IFormsPage) TheForm.List[PFocus];
                int track_flags = 0;
                switch (track_mode)
                {
                    case 1:
                        track_flags |= 2;
                        break;
                    case 2:
                        track_flags |= 3;
                        break;
                }
                int xsize = resolution;
                int ysize = resolution;
                Bitmap btemp = PreviewEntry.GetAt(PFocus);
                page.DrawView(page.BData,btemp,xsize,ysize,track_flags,DFocus,track_color,Color.Black);
                PreviewEntry.UpdateAt(PFocus);
            }
        }

        /// <summary>
        /// Moves hover focus to page pnum and item dnum, where -1 means none. The old item gets
        /// HoverOff and the default cursor. If the page changes, the old page loses its tracking.
        /// The new item gets a hand cursor only when HoverOn returns true. Tracking redraws happen
        /// only when the mode is above 0.
        /// </summary>
        private void MouseFocus(int pnum, int dnum)
        {
            if (PFocus != pnum || DFocus != dnum)
            {
                if (PFocus != -1 && DFocus != -1)
                {
                    IFormsData data = (IFormsData) ((IFormsPage)TheForm.List[PFocus]).List[DFocus];
                    data.HoverOff();
                    PreviewEntry.Cursor = Cursors.Default;
                }
                if (PFocus != pnum && track_mode > 0)
                {
                    PageOff();
                }
                PFocus = pnum;
                DFocus = dnum;
                if (track_mode > 0)
                {
                    PageOn();
                }
                if (PFocus != -1 && DFocus != -1)
                {
                    IFormsData data = (IFormsData) ((IFormsPage)TheForm.List[PFocus]).List[DFocus];
                    if (data.HoverOn())
                    {
                        PreviewEntry.Cursor = Cursors.Hand;
                    }
                }
            }
        }

        /// <summary>
        /// Builds every page's images at the current preview resolution. BPage is the blank page,
        /// BData has the data drawn on it, and a third bitmap receives the view, with tracking only
        /// on the focused page. Existing preview slots are replaced by index, and extra pages are
        /// appended with their titles. A form without pages changes nothing, and resolution keeps
        /// its old value.
        /// </summary>
        private void MyMakePage()
        {
            // generate blank image

            int pcount = TheForm.List.Count;
            if (pcount > 0)
            {
                this.Cursor = Cursors.WaitCursor;
                // resolution is the pixels-per-inch value PixelPerInch returns for the form's
                // MeasureWidth. Every conversion between form units and pixels in this class uses
                // it, and MyMakeData reuses it.
                resolution = PreviewEntry.PixelPerInch(TheForm.MeasureWidth());
                int xsize = resolution;
                int ysize = resolution;
                for (int i = 0; i < pcount; i++)
                {
                    IFormsPage page = (IFormsPage) TheForm.List[i];
                    page.BPage = page.MakePage(xsize,ysize);
                    int psx = page.BPage.Size.Width;
                    int psy = page.BPage.Size.Height;
                    page.BData = new Bitmap(psx,psy);
                    page.DrawData(page.BPage,page.BData,xsize,ysize);
                    Bitmap btemp = new Bitmap(psx,psy);

                    int track_flags = 0;
                    if (PFocus == i)
                    {
                        switch (track_mode)
                        {
                            case 1:
                                track_flags |= 2;
                                break;
                            case 2:
                                track_flags |= 3;
                                break;
                        }
                        page.DrawView(page.BData,btemp,xsize,ysize,track_flags,DFocus,track_color,Color.Black);
                    }
                    else
                    {
                        page.DrawView(page.BData,btemp,xsize,ysize,track_flags,-1,track_color,Color.Black);
                    }
                    
                    if (i < PreviewEntry.Count)
                    {
                        PreviewEntry[i] = btemp;
                    }
                    else
                    {
                        PreviewEntry.TitleSet(PreviewEntry.Add(btemp),page.Title);
                    }
                }
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Redraws data and view into the existing bitmaps after a change, reusing BPage and the
        /// preview's own bitmaps. It relies on MyMakePage having already built them for the same
        /// page count.
        /// </summary>
        private void MyMakeData()
        {
            int pcount = TheForm.List.Count;
            if (pcount > 0)
            {
                int xsize = resolution;
                int ysize = resolution;
                for (int i = 0; i < pcount; i++)
                {
                    IFormsPage page = (IFormsPage) TheForm.List[i];
                    page.DrawData(page.BPage,page.BData,xsize,ysize);
                    Bitmap btemp = PreviewEntry.GetAt(i);

                    int track_flags = 0;
                    if (PFocus == i)
                    {
                        switch (track_mode)
                        {
                            case 1:
                                track_flags |= 2;
                                break;
                            case 2:
                                track_flags |= 3;
                                break;
                        }
                        page.DrawView(page.BData,btemp,xsize,ysize,track_flags,DFocus,track_color,Color.Black);
                    }
                    else
                    {
                        page.DrawView(page.BData,btemp,xsize,ysize,track_flags,-1,track_color,Color.Black);
                    }
                    PreviewEntry.UpdateAt(i);
                }
            }
        }

        /// <summary>
        /// Returns the last preview child control named input, in any case, or null. Searching from
        /// the end finds the most recently added one.
        /// </summary>
        private Control InputFind()
        {
            Control found = null;
            int ip_count = PreviewEntry.Controls.Count;
            for (int i = ip_count; i > 0; i--)
            {
                int ip_item = i - 1;
                if (string.Compare(PreviewEntry.Controls[ip_item].Name,"input",true) == 0)
                {
                    found = PreviewEntry.Controls[ip_item];
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Hands the click to the item with the preview position of its corner and the offset of
        /// the click inside it.
        /// </summary>
        private void DoClick(int pnum, int dnum, IFormsPage p, IFormsData d, int cx, int cy, int ax, int ay)
        {
            int xsize = resolution;
            int ysize = resolution;
            d.Click(xsize,ysize,PreviewEntry,cx,cy,ax,ay);
        }

        /// <summary>
        /// Asks the open item to close its input control, discarding the edit when cancel is true.
        /// A false result means the input closed, and the open-input fields are reset. A true
        /// result means it stays open, and callers then stop what they were doing. PInput and
        /// DInput must be set before calling.
        /// </summary>
        private bool DoInputOff(bool cancel)
        {
            Control input = InputFind();
            IFormsPage page = (IFormsPage) TheForm.List[PInput];
            IFormsData data = (IFormsData) page.List[DInput];
            bool ret = data.InputOff(input,cancel);
            if (!ret)
            {
                PInput = -1;
                DInput = -1;
            }
            return ret;
        }

        /// <summary>
        /// Asks the item to open its input at preview point cx, cy. A false result records the item
        /// as the open input, so later keys, clicks and scrolls close it through DoInputOff.
        /// </summary>
        private bool DoInputOn(int pnum, int dnum, IFormsPage p, IFormsData d, int cx, int cy)
        {
            int xsize = resolution;
            int ysize = resolution;
            bool ret = d.InputOn(xsize,ysize,PreviewEntry,cx,cy);
            if (!ret)
            {
                PInput = pnum;
                DInput = dnum;
            }
            return ret;
        }

        /// <summary>
        /// Handler for the form's Status event. A change in this form, or in any child whose Clean
        /// returns true, redraws the page data when the window is visible and recomputes status;
        /// the method returns whether anything changed. Every child's Clean is called even after a
        /// change has been found.
        /// </summary>
        private bool MyStatus(bool dirty)
        {
            bool changed = dirty;
            foreach (FormEntry child in ChildForms)
            {
                if (child.TheForm.Clean())
                {
                    changed = true;
                }
            }
            if (changed)
            {
                if (Visible)
                {
                    MyMakeData();
                }
                GetStatus();
            }
            return changed;
        }

        /// <summary>
        /// Handler for the Execute event. It builds a ScriptEngine whose commands are bound to this
        /// window, runs the script against a new Packet filled by importing ThePacket, and returns
        /// the script's result. A failure is rethrown as a plain Exception whose message has the
        /// script name and the form's full name appended.
        /// </summary>
        private object MyExecute(string script, string name)
        {
            object ret = null;

            MyGetProp c_getprop = new MyGetProp();
            c_getprop.GetProp += new CallbackGetProp(this.GetProp);
            MySetProp c_setprop = new MySetProp();
            c_setprop.SetProp += new CallbackSetProp(this.SetProp);
            MyAttachExist c_exist = new MyAttachExist();
            c_exist.AttachExist += new CallbackAttachExist(this.AttachExist);
            MyAttachLock c_lock = new MyAttachLock();
            c_lock.AttachLock += new CallbackAttachLock(this.AttachLock);
            MyAttachInsert c_insert = new MyAttachInsert();
            c_insert.AttachInsert += new CallbackAttachInsert(this.AttachInsert);
            MyAttachEdit c_edit = new MyAttachEdit();
            c_edit.AttachEdit += new CallbackAttachEdit(this.AttachEdit);
            MyAttachDelete c_delete = new MyAttachDelete();
            c_delete.AttachDelete += new CallbackAttachDelete(this.AttachDelete);
            MyAttachInsertXML c_insertxml = new MyAttachInsertXML();
            // The XML commands and External resolve names against the form's Path, not against the
            // assembly folder in RPath.
            c_insertxml.RPath = TheForm.Path;
            c_insertxml.AttachInsert += new CallbackAttachInsert(this.AttachInsert);
            MyAttachDeleteXML c_deletexml = new MyAttachDeleteXML();
            c_deletexml.RPath = TheForm.Path;
            c_deletexml.AttachDelete += new CallbackAttachDelete(this.AttachDelete);
            MyRunForm c_run = new MyRunForm();
            c_run.RunForm += new CallbackRunForm(this.RunForm);
            MyExternal c_external = new MyExternal();
            c_external.APath = TheForm.Path;

            ScriptEngine engine = new ScriptEngine();
            engine.Command(c_getprop);
            engine.Command(c_setprop);
            engine.Command(c_exist);
            engine.Command(c_lock);
            engine.Command(c_insert);
            engine.Command(c_edit);
            engine.Command(c_delete);
            engine.Command(c_insertxml);
            engine.Command(c_deletexml);
            engine.Command(c_run);
            engine.Command(c_external);

            Packet bank = new Packet();
            bank.Import(ThePacket);
            try
            {
                ret = engine.Process(script,bank);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " of script " + name + " in form " + TheForm.FullName);
            }

            return ret;
        }

        /// <summary>
        /// Handler for the Signature event. It shows the signature dialog with ratio, base_line and
        /// the form's signature colour passed through, and returns the drawn bitmap. It returns
        /// null when the dialog is not closed with OK, or when the dialog throws, in which case the
        /// error message is shown instead.
        /// </summary>
        private Bitmap MySignature(float ratio, float base_line)
        {
            Bitmap ret = null;
            try
            {
                FormSignature f_sig = new FormSignature();
                f_sig.Init.Parent = this.Init;
                f_sig.Ratio = ratio;
                f_sig.Base = base_line;
                f_sig.CPen = TheForm.ColorOfSig;
                if (f_sig.ShowDialog() == DialogResult.OK)
                {
                    ret = f_sig.Signature;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,"Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
            }
            return ret;
        }

        /// <summary>
        /// Resolves a |-separated property path. All parts except the last two name attachments,
        /// walked by FullName from this window. The second-to-last part is FORM, in any case, for
        /// the form itself, or else a page name or data item name. The last part is the property.
        /// So A|Form|Title reads Title from child A's form. Fewer than two parts throws.
        /// </summary>
        private object GetProp(string path)
        {
            object ret = null;

            string[] a_path = path.Split('|');
            int li_count = a_path.Length;
            if (li_count < 2)
            {
                throw new Exception("Invalid property path");
            }

            FormEntry f_entry = this;
            for (int i = 0; i < li_count - 2; i++)
            {
                f_entry = AttachFindName(a_path[i],f_entry);
                if (f_entry == null)
                {
                    throw new Exception("Attachment item \"" + a_path[i] + "\" not found");
                }
            }

            string ls_item = a_path[li_count - 2];
            string ls_prop = a_path[li_count - 1];
            if (ls_item.Trim().ToUpper() == "FORM")
            {
                ret = f_entry.TheForm.PropGet(ls_prop);
            }
            else
            {
                // A page name takes precedence over a data item of the same name.
                IFormsPage f_page = f_entry.TheForm.GetPage(ls_item);
                if (f_page == null)
                {
                    IFormsData f_data = f_entry.TheForm.GetData(ls_item);
                    if (f_data == null)
                    {
                        throw new Exception("Data item \"" + ls_item + "\" not found");
                    }
                    ret = f_data.PropGet(ls_prop);
                }
                else
                {
                    ret = f_page.PropGet(ls_prop);
                }
            }

            return ret;
        }

        /// <summary>
        /// Uses the same path rules as GetProp. Before writing, a target form that is complete and
        /// has signatures (StatSign above 0) shows a note, and its signatures are cleared, so a
        /// scripted change does not leave them in place.
        /// </summary>
        private bool SetProp(string path, object data)
        {
            bool ret = false;

            string[] a_path = path.Split('|');
            int li_count = a_path.Length;
            if (li_count < 2)
            {
                throw new Exception("Invalid property path");
            }

            FormEntry f_entry = this;
            for (int i = 0; i < li_count - 2; i++)
            {
                f_entry = AttachFindName(a_path[i],f_entry);
                if (f_entry == null)
                {
                    throw new Exception("Attachment item \"" + a_path[i] + "\" not found");
                }
            }

            // The target window's status fields are checked, not this window's, so a change to an
            // attachment clears that attachment's signatures.
            if (f_entry.StatData.Length == 0 && f_entry.StatSign > 0)
            {
                MessageBox.Show("The form \"" + f_entry.TheForm.Title + "\" will be modified and the signatures discarded.","Note",MessageBoxButtons.OK,MessageBoxIcon.Information);
                f_entry.TheForm.SignatureClear();
                f_entry.StatSign = 0;
            }

            string ls_item = a_path[li_count - 2];
            string ls_prop = a_path[li_count - 1];
            if (ls_item.Trim().ToUpper() == "FORM")
            {
                ret = f_entry.TheForm.PropSet(ls_prop,data);
            }
            else
            {
                IFormsPage f_page = f_entry.TheForm.GetPage(ls_item);
                if (f_page == null)
                {
                    IFormsData f_data = f_entry.TheForm.GetData(ls_item);
                    if (f_data == null)
                    {
                        throw new Exception("Data item \"" + ls_item + "\" not found");
                    }
                    ret = f_data.PropSet(ls_prop,data);
                }
                else
                {
                    ret = f_page.PropSet(ls_prop,data);
                }
            }

            return ret;
        }

        #endregion Script 

        #region Details (24) 

        // package

        int PFocus;
        /// <summary>
        /// PFocus and DFocus are the page and item under the pointer; PInput and DInput are the
        /// page and item whose input is open. -1 means none, and DInput is meaningful only while
        /// PInput is not -1.
        /// </summary>
        int DFocus;
        int PInput;
        int DInput;

        /// <summary>
        /// Tip for page and item titles. t_offset is its distance from the cursor in pixels, and
        /// t_on and t_off are passed to DisplayTimer.
        /// </summary>
        private TipPopup t_popup;
        int t_offset;
        int t_on;
        int t_off;

        // attachments

        private TipPopup a_popup;
        /// <summary>
        /// Same settings as the t_ fields, for the attachment status tip over the ledger.
        /// </summary>
        int a_offset;
        int a_on;
        int a_off;

        /// <summary>
        /// A counter, not a flag. Deactivation, editing an attachment, context menus and the jump
        /// animation each add one and remove it afterwards, and the mouse handlers act only when it
        /// is 0, so nested locks stay balanced.
        /// </summary>
        int MouseLock;
        /// <summary>
        /// Last pointer position over the ledger and the child row under it. -1 means none.
        /// </summary>
        int hit_x;
        int hit_y;
        int hit_target;

        // metrics

        int resolution;
        /// <summary>
        /// Margin in inches added around a field when it is scrolled into view. 1.00 gives 1440
        /// form units.
        /// </summary>
        decimal pad;


        // tracking

        int track_mode;
        /// <summary>
        /// track_mode is 0 for Off, 1 for Low or 2 for High. track_color is passed to every
        /// DrawView call.
        /// </summary>
        Color track_color;


        // printing

        string print_device;
        /// <summary>
        /// Printer name and attachment choice from the Print dialog. They are loaded in
        /// FormEntry_Load and saved on close.
        /// </summary>
        bool print_attach;

        #endregion Details 

        #region Details

        /// <summary>
        /// Context menu item that carries the ChildForms index of the attachment the menu was
        /// opened on, so AutoAdd and AutoDelete know which child to act on.
        /// </summary>
        private class AttachMenuItem : MenuItem
        {
            public int Target;

            public AttachMenuItem(string Text, EventHandler Click, int Target)
            {
                this.Text = Text;
                this.Click += Click;
                this.Target = Target;
            }
        }

        #endregion Details

        #region Details

        /// <summary>
        /// State for one flash animation: the page number, the paths to paint in pixels, an
        /// unmodified copy of the page image, and the tick counter that ends the animation at 10.
        /// </summary>
        public class TimerTagFlash
        {
            public int pnum;
            public ArrayList path;
            public Bitmap bview;
            public int step;

            public TimerTagFlash()
            {
                pnum = 0;
                path = new ArrayList();
                bview = null;
                step = 0;
            }
        }

        #endregion Details

        #region Commands

        /// <summary>
        /// Script command GetProperty path, variable. The path must evaluate to a string, and the
        /// property value is stored in the variable. Like the other commands here, it returns null
        /// and throws on a wrong argument count or type.
        /// </summary>
        protected class MyGetProp : ScriptCommand
        {
            public CallbackGetProp GetProp;
            public override string Keyword { get { return "GetProperty"; } }
            public override object Process (Packet bank, ArrayList words)
            {
                if (words.Count == 2)
                {
                    object hold1 = GetObject((TextParseWord)words[0],bank);
                    if (hold1 is string)
                    {
                        SetVariable((TextParseWord)words[1],bank,GetProp((string)hold1));
                    }
                    else
                    {
                        throw new Exception("Property path - string expected");
                    }
                }
                else
                {
                    throw new Exception("Wrong number of parameters");
                }
                return null;
            }
        }

        /// <summary>
        /// Script command SetProperty path, value. The value is passed through without conversion,
        /// and SetProp's boolean result is not returned to the script.
        /// </summary>
        protected class MySetProp : ScriptCommand
        {
            public CallbackSetProp SetProp;
            public override string Keyword { get { return "SetProperty"; } }
            public override object Process (Packet bank, ArrayList words)
            {
                if (words.Count == 2)
                {
                    object hold1 = GetObject((TextParseWord)words[0],bank);
                    if (hold1 is string)
                    {
                        object hold2 = GetObject((TextParseWord)words[1],bank);
                        SetProp((string)hold1,hold2);
                    }
                    else
                    {
                        throw new Exception("Property path - string expected");
                    }
                }
                else
                {
                    throw new Exception("Wrong number of parameters");
                }
                return null;
            }
        }

        /// <summary>
        /// Script command AttachmentExist path, variable. It stores true or false in the variable
        /// and never throws for an unknown path.
        /// </summary>
        protected class MyAttachExist : ScriptCommand
        {
            public CallbackAttachExist AttachExist;
            public override string Keyword { get { return "AttachmentExist"; } }
            public override object Process (Packet bank, ArrayList words)
            {
                if (words.Count == 2)
                {
                    object hold1 = GetObject((TextParseWord)words[0],bank);
                    if (hold1 is string)
                    {
                        SetVariable((TextParseWord)words[1],bank,AttachExist((string)hold1));
                    }
                    else
                    {
                        throw new Exception("Attachment name - string expected");
                    }
                }
                else
                {
                    throw new Exception("Wrong number of parameters");
                }
                return null;
            }
        }

        /// <summary>
        /// Script command AttachmentLock path, variable. It stores the attachment's CanLock in the
        /// variable, and an unknown path throws.
        /// </summary>
        protected class MyAttachLock : ScriptCommand
        {
            public CallbackAttachLock AttachLock;
            public override string Keyword { get { return "AttachmentLock"; } }
            public override object Process (Packet bank, ArrayList words)
            {
                if (words.Count == 2)
                {
                    object hold1 = GetObject((TextParseWord)words[0],bank);
                    if (hold1 is string)
                    {
                        SetVariable((TextParseWord)words[1],bank,AttachLock((string)hold1));
                    }
                    else
                    {
                        throw new Exception("Attachment name - string expected");
                    }
                }
                else
                {
                    throw new Exception("Wrong number of parameters");
                }
                return null;
            }
        }

        /// <summary>
        /// Script command AttachmentInsert commands. The string may carry several ;-separated
        /// insert commands, each with its own parent path.
        /// </summary>
        protected class MyAttachInsert : ScriptCommand
        {
            public CallbackAttachInsert AttachInsert;
            public override string Keyword { get { return "AttachmentInsert"; } }
            public override object Process (Packet bank, ArrayList words)
            {
                if (words.Count == 1)
                {
                    object hold1 = GetObject((TextParseWord)words[0],bank);
                    if (hold1 is string)
                    {
                        AttachInsert((string)hold1);
                    }
                    else
                    {
                        throw new Exception("Attachment name - string expected");
                    }
                }
                else
                {
                    throw new Exception("Wrong number of parameters");
                }
                return null;
            }
        }

        /// <summary>
        /// Script command AttachmentEdit name. It opens a direct child for editing, and the child's
        /// data is restored if that session is not closed with OK.
        /// </summary>
        protected class MyAttachEdit : ScriptCommand
        {
            public CallbackAttachEdit AttachEdit;
            public override string Keyword { get { return "AttachmentEdit"; } }
            public override object Process (Packet bank, ArrayList words)
            {
                if (words.Count == 1)
                {
                    object hold1 = GetObject((TextParseWord)words[0],bank);
                    if (hold1 is string)
                    {
                        AttachEdit((string)hold1);
                    }
                    else
                    {
                        throw new Exception("Attachment name - string expected");
                    }
                }
                else
                {
                    throw new Exception("Wrong number of parameters");
                }
                return null;
            }
        }

        /// <summary>
        /// Script command AttachmentDelete commands, using the same syntax as AttachmentInsert.
        /// </summary>
        protected class MyAttachDelete : ScriptCommand
        {
            public CallbackAttachDelete AttachDelete;
            public override string Keyword { get { return "AttachmentDelete"; } }
            public override object Process (Packet bank, ArrayList words)
            {
                if (words.Count == 1)
                {
                    object hold1 = GetObject((TextParseWord)words[0],bank);
                    if (hold1 is string)
                    {
                        AttachDelete((string)hold1);
                    }
                    else
                    {
                        throw new Exception("Attachment name - string expected");
                    }
                }
                else
                {
                    throw new Exception("Wrong number of parameters");
                }
                return null;
            }
        }

        /// <summary>
        /// Script command AttachmentInsertFromXML source, key, variable. It reads an XML document,
        /// takes the first child of the root element named key, and passes each element child's
        /// Data attribute to AttachInsert. The variable gets true when at least one Data value was
        /// inserted. An empty document leaves the variable false, and a missing file, key or Data
        /// attribute throws.
        /// </summary>
        protected class MyAttachInsertXML : ScriptCommand
        {
            public string RPath;
            public CallbackAttachInsert AttachInsert;
            public override string Keyword { get { return "AttachmentInsertFromXML"; } }
            public override object Process (Packet bank, ArrayList words)
            {
                if (words.Count == 3)
                {
                    object hold1 = GetObject((TextParseWord)words[0],bank);
                    if (hold1 is string)
                    {
                        object hold2 = GetObject((TextParseWord)words[1],bank);
                        if (hold2 is string)
                        {
                            // load xml data

                            bool ok = false;
                            // attach holds the document text, and ok becomes true once any Data
                            // value has been inserted.
                            string attach = string.Empty;

                            string ls_data = (string) hold1;
                            // A source without | is a file under RPath, read as UTF-8. A source
                            // containing | is loaded through ResLoad instead.
                            if (ls_data.IndexOf('|') == -1)
                            {
                                // file

                                if (File.Exists(RPath + ls_data))
                                {
                                    FileStream f_in = new FileStream(RPath + ls_data,FileMode.Open,FileAccess.Read);
                                    int max = (int) f_in.Length;
                                    byte[] b_save = new byte[max];
                                    f_in.Read(b_save,0,max);
                                    f_in.Close();

                                    UTF8Encoding a_temp = new UTF8Encoding();
                                    attach = a_temp.GetString(b_save,0,max);
                                }
                                else
                                {
                                    throw new Exception("File \"" + ls_data + "\" not found");
                                }
                            }
                            else
                            {
                                // resource

                                ResLoad r_temp = new ResLoad();
                                attach = r_temp.LoadString(RPath + ls_data);
                            }

                            // parse

                            if (attach.Length > 0)
                            {
                                XmlDocument xdoc = new XmlDocument();
                                // With XmlResolver set to null, LoadXml does not fetch external
                                // DTDs or entities.
                                xdoc.XmlResolver = null;
                                try
                                {
                                    xdoc.LoadXml(attach);
                                }
                                catch
                                {
                                    throw new Exception("Cannot parse XML document");
                                }
                                XmlElement xroot = xdoc.DocumentElement;
                                if (xroot != null)
                                {
                                    // The indexer returns the first child element with exactly
                                    // that name, or null.
                                    XmlElement xnode = xroot[(string) hold2];
                                    if (xnode != null)
                                    {
                                        foreach (XmlNode xlist in xnode.ChildNodes)
                                        {
                                            if (xlist.NodeType == XmlNodeType.Element)
                                            {
                                                XmlElement xitem = (XmlElement) xlist;
                                                if (xitem.HasAttribute("Data"))
                                                {
                                                    string ls_item = xitem.GetAttribute("Data");
                                                    // Each Data value is a full AttachInsert command
                                                    // string, so it may hold a parent path and several
                                                    // ;-separated entries.
                                                    AttachInsert(ls_item);
                                                    ok = true;
                                                }
                                                else
                                                {
                                                    throw new Exception("XML document {Element \"" + xlist.Name + "\" missing attribute \"Data\"}");
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("XML document {Element \"" + (string) hold2 + "\" not found}");
                                    }
                                }
                                else
                                {
                                    throw new Exception("XML document {Root element not found}");
                                }
                            }
                            // return

                            SetVariable((TextParseWord)words[2],bank,ok);
                        }
                        else
                        {
                            throw new Exception("XML key (String expected}");
                        }
                    }
                    else
                    {
                        throw new Exception("XML file {String expected}");
                    }
                }
                else
                {
                    throw new Exception("Wrong number of parameters");
                }
                return null;
            }
        }

        /// <summary>
        /// Mirror of AttachmentInsertFromXML that calls AttachDelete. Here an entry that fails,
        /// such as one with an unknown parent, is skipped silently. The variable is true when at
        /// least one entry succeeded.
        /// </summary>
        protected class MyAttachDeleteXML : ScriptCommand
        {
            public string RPath;
            public CallbackAttachDelete AttachDelete;
            public override string Keyword { get { return "AttachmentDeleteFromXML"; } }
            public override object Process (Packet bank, ArrayList words)
            {
                if (words.Count == 3)
                {
                    object hold1 = GetObject((TextParseWord)words[0],bank);
                    if (hold1 is string)
                    {
                        object hold2 = GetObject((TextParseWord)words[1],bank);
                        if (hold2 is string)
                        {
                            // load xml

                            bool ok = false;
                            string attach = string.Empty;

                            string ls_data = (string) hold1;
                            if (ls_data.IndexOf('|') == -1)
                            {
                                // file

                                if (File.Exists(RPath + ls_data))
                                {
                                    FileStream f_in = new FileStream(RPath + ls_data,FileMode.Open,FileAccess.Read);
                                    int max = (int) f_in.Length;
                                    byte[] b_save = new byte[max];
                                    f_in.Read(b_save,0,max);
                                    f_in.Close();

                                    UTF8Encoding a_temp = new UTF8Encoding();
                                    attach = a_temp.GetString(b_save,0,max);
                                }
                                else
                                {
                                    throw new Exception("File \"" + ls_data + "\" not found");
                                }
                            }
                            else
                            {
                                // resource

                                ResLoad r_temp = new ResLoad();
                                attach = r_temp.LoadString(RPath + ls_data);
                            }

                            // parse

                            if (attach.Length > 0)
                            {
                                XmlDocument xdoc = new XmlDocument();
                                xdoc.XmlResolver = null;
                                try
                                {
                                    xdoc.LoadXml(attach);
                                }
                                catch
                                {
                                    throw new Exception("Cannot parse XML document");
                                }
                                XmlElement xroot = xdoc.DocumentElement;
                                if (xroot != null)
                                {
                                    XmlElement xnode = xroot[(string) hold2];
                                    if (xnode != null)
                                    {
                                        foreach (XmlNode xlist in xnode.ChildNodes)
                                        {
                                            if (xlist.NodeType == XmlNodeType.Element)
                                            {
                                                XmlElement xitem = (XmlElement) xlist;
                                                if (xitem.HasAttribute("Data"))
                                                {
                                                    string ls_item = xitem.GetAttribute("Data");
                                                    try
                                                    {
                                                        // Errors from a single entry are swallowed so the
                                                        // remaining entries are still processed.
                                                        AttachDelete(ls_item);
                                                        ok = true;
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                                else
                                                {
                                                    throw new Exception("XML document {Element \"" + xlist.Name + "\" missing attribute \"Data\"}");
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("XML document {Element \"" + (string) hold2 + "\" not found}");
                                    }
                                }
                                else
                                {
                                    throw new Exception("XML document {Root element not found}");
                                }
                            }
                            // return

                            SetVariable((TextParseWord)words[2],bank,ok);
                        }
                        else
                        {
                            throw new Exception("XML key (String expected}");
                        }
                    }
                    else
                    {
                        throw new Exception("XML file {String expected}");
                    }
                }
                else
                {
                    throw new Exception("Wrong number of parameters");
                }
                return null;
            }
        }

        /// <summary>
        /// Script command Run formname. It replaces the current form through RunForm and returns a
        /// NullReturn object where the other commands here return null.
        /// </summary>
        protected class MyRunForm : ScriptCommand
        {
            public CallbackRunForm RunForm;
            public override string Keyword { get { return "Run"; } }
            public override object Process (Packet bank, ArrayList words)
            {
                if (words.Count == 1)
                {
                    object hold1 = GetObject((TextParseWord)words[0],bank);
                    if (hold1 is string)
                    {
                        RunForm((string)hold1);
                    }
                    else
                    {
                        throw new Exception("Form name - string expected");
                    }
                }
                else
                {
                    throw new Exception("Wrong number of parameters");
                }

                return new NullReturn();
            }
        }

        /// <summary>
        /// Script command External module|param. It splits at the first |, trimming both parts only
        /// when a | is present, and passes the module, the parameter, the script's packet and the
        /// form's Path to ExternalLoad.Invoke.
        /// </summary>
        protected class MyExternal : ScriptCommand
        {
            public string APath;
            public override string Keyword { get { return "External"; } }
            public override object Process (Packet bank, ArrayList words)
            {
                if (words.Count == 1)
                {
                    object hold1 = GetObject((TextParseWord)words[0],bank);
                    if (hold1 is string)
                    {
                        string s_module = (string) hold1;
                        string ls_module = string.Empty;
                        string ls_param = string.Empty;

                        int index = s_module.IndexOf('|');
                        if (index == -1)
                        {
                            ls_module = s_module;
                        }
                        else
                        {
                            ls_module = s_module.Substring(0,index).Trim();
                            ls_param = s_module.Substring(index + 1).Trim();
                        }

                        ExternalLoad.Invoke(APath,ls_module,bank,ls_param);
                    }
                    else
                    {
                        throw new Exception("External module - string expected");
                    }
                }
                else
                {
                    throw new Exception("Wrong number of parameters");
                }
                return null;
            }
        }

        #endregion Details
    }
}
