/*
 * Shows a small, semi-transparent "Connecting ... " box with no control box; FormCritical and
 * FormMain show it, with its owner disabled, while a blocking update call runs, and close it
 * afterward.
 */
namespace LaunchCritical
{
	using LaunchCritical.Properties;

	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel.Design.Serialization;

	/// <summary>
	/// Summary description for FormConnect.
	/// </summary>
	public class FormConnect : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label TextUpdating;
		private System.ComponentModel.Container components = null;
	
		public FormConnect()
		{
			InitializeComponent();
			System.Drawing.Point	the_offset;

			// icon.

			Icon = (System.Drawing.Icon)Resources.GetObject("MyIcon");

			// text offset.

			the_offset = NetRuntimeSystem.GetOffsetSize();
			// The designer position is the base, and the offset from NetRuntimeSystem is added
			// once here, as FormFatal does for its labels.
			TextUpdating.Location = new System.Drawing.Point(TextUpdating.Location.X + the_offset.X,TextUpdating.Location.Y + the_offset.Y);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.TextUpdating = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// TextUpdating
			// 
			this.TextUpdating.BackColor = System.Drawing.SystemColors.Window;
			this.TextUpdating.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			this.TextUpdating.Location = new System.Drawing.Point(6, 8);
			this.TextUpdating.Name = "TextUpdating";
			this.TextUpdating.Size = new System.Drawing.Size(81, 16);
			this.TextUpdating.TabIndex = 0;
			this.TextUpdating.Text = "Connecting ... ";
			this.TextUpdating.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// FormConnect
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.CausesValidation = false;
			this.ClientSize = new System.Drawing.Size(180, 32);
			this.ControlBox = false;
			this.Controls.Add(this.TextUpdating);
			this.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormConnect";
			this.Opacity = 0.8;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Program Update";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
