/*
 * Shows read-only text in a fixed-width, scrollable box with a Close button, and keeps the
 * window's settings in an init file under the assembly's RPath. The Load handler reads that file
 * and applies it to the form, and the Closing handler captures the form's state and writes it
 * back. FileLoad replaces the box's text with a file decoded as UTF-8.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Library {
    // Form class, used to present debug to user
    // Inheritance
    //   Form
    //     FormDebug
    public class FormDebug : Form
    {
        // Components
        private TextBox EditText;
        private Button PushClose;
        private Container components = null;

        // Init file info
        private string IName;                   // File name
        public InitFile Init;                   // Init instance variable

        // Constructor
        public FormDebug()
        {
            // Creates the controls and attaches the Load and Closing handlers first; those
            // handlers use IName and Init, which are set below but only read once the form is
            // shown or closed.
            InitializeComponent();

            // Init file info
            AssemblyInfo Info = new AssemblyInfo();
            string RPath = Info.RPath;
            IName = RPath + "LibFormDebug.Init";
            Init = new InitFile();
        }

        // Load file into text box
        public void FileLoad(string fname)
        {
            // Open file for read
            if (File.Exists(fname)) {
                // Inside this block File names this stream, not System.IO.File; a missing file
                // leaves the box's text unchanged.
                FileStream File  = new FileStream(fname,FileMode.Open, FileAccess.Read);
                int FileSize = (int) File.Length;
                byte[] Buffer = new byte[FileSize];

                // Read the file
                File.Read(Buffer,0,FileSize);
                File.Close();

                // Initialize text box
                UTF8Encoding Encoder = new UTF8Encoding();
                EditText.Text = Encoder.GetString(Buffer,0,FileSize);

                // Clear the selection
                EditText.Select(0,0);
            }
        }

        // Clean up resources
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        // REQUIRED METHOD FOR DESIGNER SUPPORT - DO NOT MODIFY
        private void InitializeComponent()
        {
            // Instantiate components
            EditText = new TextBox();
            PushClose = new Button();
            SuspendLayout();

            //
            // EditText
            //
            EditText.AcceptsReturn = true;
            EditText.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            EditText.Font = new Font("Courier New",8.25F,FontStyle.Regular,GraphicsUnit.Point,0);
            EditText.Location = new Point(4,4);
            EditText.MaxLength = 65536;
            EditText.Multiline = true;
            EditText.Name = "EditText";
            EditText.ReadOnly = true;
            EditText.ScrollBars = ScrollBars.Both;
            EditText.Size = new Size(304,210);
            EditText.TabIndex = 0;
            EditText.Text = "";
            EditText.WordWrap = false;

            //
            // PushClose
            //
            PushClose.Anchor = (AnchorStyles.Bottom);
            PushClose.DialogResult = DialogResult.OK;
            PushClose.Location = new Point(124,218);
            PushClose.Name = "PushClose";
            PushClose.Size = new Size(64,24);
            PushClose.TabIndex = 1;
            PushClose.Text = "Close";

            //
            // Form
            //
            AcceptButton = PushClose;
            AutoScaleBaseSize = new Size(5,13);
            ClientSize = new Size(312,246);
            ControlBox = false;
            Controls.Add(PushClose);
            Controls.Add(EditText);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(320,240);
            Name = "FormDebug";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Debug Text";
            Closing += new CancelEventHandler(FormDebug_Closing);
            Load += new EventHandler(FormDebug_Load);
            ResumeLayout(false);
        }

        // Form load event handler - Load the init file
        void FormDebug_Load(object sender, EventArgs e)
        {
            // Load init file
            Init.FileLoad(IName);
            Init.FormLoad(this);
        }

        // Form closing event handler - Save the init file
        void FormDebug_Closing(object sender, CancelEventArgs e)
        {
            // Save init file
            Init.FormSave(this);
            // The form's state is captured into Init before writing, so the file holds the state
            // at close.
            Init.FileSave(IName);
        }
    }
}
