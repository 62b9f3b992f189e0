/*
 * Shows the named arrays of a Packet side by side in a read-only grid, with one column per array,
 * one row per index and a Close button. The constructor builds the grid at once through DrawGrid,
 * so a packet with no arrays makes construction throw. Window settings are read from an init file
 * when the form loads and written back in the Closing handler. Row 1 holds the headings and column
 * 1 the indices, so array c sits in column 2 + c.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Library {
    // Form class, used to display packet array
    // Inheritance
    //   Form
    //     FormPacketArray
    public class FormPacketArray : Form
    {
        // Components
        private CtrlLedger LedgerGrid;
        private Button PushClose;

        // Init file info
        private string IName;                   // File name
        public InitFile Init;                   // Init instance variable

        private Container components = null;

        // Constructor
        public FormPacketArray(Packet data)
        {
            InitializeComponent();

            // Init file info
            AssemblyInfo Info = new AssemblyInfo();
            string RPath = Info.RPath;
            IName = RPath + "FormPacketArray.Init";
            Init = new InitFile();

            // Draw the packet array
            DrawGrid(data);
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
            PushClose = new Button();
            LedgerGrid = new CtrlLedger();
            SuspendLayout();

            //
            // PushClose
            //
            PushClose.Anchor = (AnchorStyles.Bottom);
            PushClose.DialogResult = DialogResult.OK;
            PushClose.Location = new Point(93,158);
            PushClose.Name = "PushClose";
            PushClose.Size = new Size(72,24);
            PushClose.TabIndex = 1;
            PushClose.Text = "Close";
            PushClose.Click += new EventHandler(PushClose_Click);

            //
            // LedgerGrid
            //
            LedgerGrid.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            LedgerGrid.CanScrollH = true;
            LedgerGrid.CanScrollV = true;
            LedgerGrid.CellAlignX = JustifyX.Left;
            LedgerGrid.CellAlignY = JustifyY.Top;
            LedgerGrid.HeadingSize = 0;
            LedgerGrid.HotTracking = true;
            LedgerGrid.Location = new Point(8,8);
            LedgerGrid.Name = "LedgerGrid";
            LedgerGrid.Size = new Size(240,144);
            LedgerGrid.TabIndex = 0;
            LedgerGrid.TabStop = false;
            LedgerGrid.TipActive = true;

            //
            // Form
            //
            AutoScaleBaseSize = new Size(5,13);
            ClientSize = new Size(254,184);
            ControlBox = false;
            Controls.Add(LedgerGrid);
            Controls.Add(PushClose);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(262,192);
            Name = "FormPacketArray";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Packet Array";
            Closing += new CancelEventHandler(FormPacketArray_Closing);
            Load += new EventHandler(FormPacketArray_Load);
            ResumeLayout(false);
        }

        // Close button event handler
        void PushClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        // Form load event handler - Load the init file
        void FormPacketArray_Load(object sender, EventArgs e)
        {
            // Load init file
            Init.FileLoad(IName);
            Init.FormLoad(this);
        }

        // Form closing event handler - Save the init file
        void FormPacketArray_Closing(object sender, CancelEventArgs e)
        {
            // Save init file
            Init.FormSave(this);
            Init.FileSave(IName);
        }

        // Draw packet array
        private void DrawGrid(Packet Data)
        {
            int c, i, n;

            // List all packet array names
            string[] Arrays = Data.ListArray();
            c = Arrays.Length;
            // An empty packet leaves nothing to show, so construction fails here.
            if (c == 0)
                throw new Exception("No arrays");

            // Determine first and last indices
            int MinIndex = 0, MaxIndex = 0;
            // MinIndex becomes the smallest first non-null index over all arrays and MaxIndex the
            // largest array size, so leading slots that are null in every array get no rows; e.g.
            // sizes 5 and 3 with first values at 2 and 1 give rows for indices 1 to 4.
            for (c=0;c<Arrays.Length;c++) {
                int NumData = Data.SizeArray(Arrays[c]);

                for (i=0;i<NumData;i++) {
                    object Value = Data[Arrays[c],i];

                    // Are we okay?
                    if (Value != null) {
                        // If no value is found, i ends at NumData, so an all-null or empty array
                        // counts as starting past its end.
                        break;
                    }
                }

                // Set max and min
                if (c == 0) {
                    MinIndex = i;
                    MaxIndex = NumData;
                }
                else {
                    MinIndex = Math.Min(MinIndex,i);
                    MaxIndex = Math.Max(MaxIndex,NumData);
                }
            }

            // Setup the grid
            LedgerGrid.Suspend();
            // Grid updates are suspended while the cells are filled and resumed at the end.
            LedgerGrid.FontName = "Arial";
            LedgerGrid.HeadingSize = 1;

            // Prepare index column
            LedgerGrid.YSize(1,16);
            LedgerGrid.FontSize = 12;
            LedgerGrid.FontBold = true;
            LedgerGrid.CellAlignX = JustifyX.Center;
            LedgerGrid[1,1] = "Age";
            LedgerGrid.FontSize = 10;
            LedgerGrid.FontBold = false;
            LedgerGrid.CellAlignX = JustifyX.Right;
            for (i=MinIndex;i<MaxIndex;i++) {
                int GridY = 2 + (i-MinIndex);

                // Display index
                LedgerGrid.YSize(GridY,12);
                LedgerGrid[1,GridY] = i.ToString();
            }
            // Each column is widened to its automatic width plus 12 after its cells are written.
            LedgerGrid.XSize(1,LedgerGrid.XAuto(1) + 12);

            // Prepare array columns
            for (c=0;c<Arrays.Length;c++) {
                int GridX = 2 + c;

                // Display column name
                LedgerGrid.FontSize = 12;
                LedgerGrid.FontBold = true;
                LedgerGrid.CellAlignX = JustifyX.Center;
                LedgerGrid[GridX,1] = Arrays[c];

                // Load array values
                LedgerGrid.FontSize = 10;
                LedgerGrid.FontBold = false;
                LedgerGrid.CellAlignX = JustifyX.Right;
                n = Data.SizeArray(Arrays[c]);
                for (i=MinIndex;i<MaxIndex;i++) {
                    // MinIndex never exceeds this array's own first non-null index, which is at
                    // most n, so i starts at or below n and this stops a shorter array at its end,
                    // leaving its lower rows blank.
                    if (i == n)
                        break;

                    // Add items
                    int GridY = 2 + (i-MinIndex);
                    object Item = Data[Arrays[c],i];

                    // Add item data
                    if (Item != null) {
                        if (Item is short || Item is int || Item is long) {
                            LedgerGrid[GridX,GridY] = TextForm.SetInteger(Convert.ToInt64(Item));
                        }
                        else if (Item is decimal || ((Item is float || Item is double) && Math.Abs(Convert.ToDouble(Item)) < (double)decimal.MaxValue)) {
                            // Reals are shown with two decimals. NaN, infinity, and values beyond
                            // the range of decimal fall through to ToString, since
                            // Convert.ToDecimal throws OverflowException for them.
                            LedgerGrid[GridX,GridY] = TextForm.SetReal(Convert.ToDecimal(Item),2);
                        }
                        else {
                            LedgerGrid[GridX,GridY] = Item.ToString();
                        }
                    }
                }

                // Set column width
                LedgerGrid.XSize(GridX,LedgerGrid.XAuto(GridX) + 12);
            }

            // Return
            LedgerGrid.Resume();
        }
    }
}
