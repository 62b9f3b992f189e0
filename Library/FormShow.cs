/*
 * Runs a slide presentation as a modal dialog. DoShow loads the three navigation button bitmaps
 * and opens the form. Its Load handler picks the first slide from the show's GoNext setting and
 * pushes its index on Stack. A 50 ms timer then plays the transition into that slide and animates
 * its frames one by one into TheImage, which the panel paints centred with the Back, Stop and Next
 * buttons. Keys, mouse clicks, the context menu and actions raised by the show through the
 * Substitute, GetObject, SetObject and DoAction callbacks move between slides, while External runs
 * code through ExternalLoad when the show or a slide is entered or left. Output lays out previews
 * of the visited slides on canvas pages for FormOutputView.
 */
#region Using directives

using System;
using System.IO;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Reflection;

using Library;

#endregion

namespace Library
{
	public class FormShow : Form
	{
		private System.ComponentModel.IContainer components;
		private MyPanel PanelShow;
		private System.Windows.Forms.Timer TimerAnim;

		// * *

		public string VNum;
		public string Comment;
		public string RPath;
		/// <summary>
		/// Path of the settings file; set in Load and written back in Closing.
		/// </summary>
		private string IName;
		public InitFile Init;
		/// <summary>
		/// Help popup shown after a click on an inactive part of the slide; every key, press or
		/// move hides it.
		/// </summary>
		private TipPopup t_popup;
		private int t_offset;
		private int t_on;
		private int t_off;
		/// <summary>
		/// Counter rather than a flag: mouse handlers act only while it is 0, and deactivation and
		/// the context menu each raise it by one.
		/// </summary>
		private int MouseLock;
		/// <summary>
		/// Last mouse position seen by the panel, or -1 when unknown; MouseMove ignores events at
		/// this same position.
		/// </summary>
		private int hit_x;
		private int hit_y;
		public PreShow TheShow;
		public Packet DataBank;
		public ProxyMode proxy_mode;
		public ProxySetup proxy_setup;
		public string TheURL;
		public int TheTimeout;
		public string TheGate;
		public string TheKey;
		/// <summary>
		/// Indices into TheShow.List of the slides visited so far; the last entry is the current
		/// slide, and going back pops it.
		/// </summary>
		private ArrayList Stack;
		/// <summary>
		/// -1 while the transition into a new slide plays; otherwise the index of the frame being
		/// animated, equal to the frame count once all are done.
		/// </summary>
		private int AnimFrame;
		/// <summary>
		/// Step within the current transition or frame; 0 means it has not started and the next
		/// tick sets it up.
		/// </summary>
		private int AnimStep;
		private PreAnim TheAnim;
		/// <summary>
		/// Image of the current slide sized to fit DSize, with each finished frame painted into it.
		/// </summary>
		private Bitmap TheImage;
		/// <summary>
		/// DSize is the panel size and DPos the offset that centres TheImage in it; mouse positions
		/// have DPos subtracted to get image coordinates.
		/// </summary>
		private Size DSize;
		private Point DPos;
		private Bitmap BBack;
		private Bitmap BNext;
		private Bitmap BStop;
		/// <summary>
		/// Button rectangles in image coordinates, so hit tests use the mouse position minus DPos.
		/// </summary>
		private Rectangle RBack;
		private Rectangle RNext;
		private Rectangle RStop;
		/// <summary>
		/// Index of the OnMouseClient frame under the mouse, or -1.
		/// </summary>
		private int UserMouseOver;
		/// <summary>
		/// Index of the frame holding a mouse press, or -1; while set, moves are passed to that
		/// frame as drags.
		/// </summary>
		private int UserMouseClick;
		/// <summary>
		/// Index of the frame with text input focus, or -1; while set, Enter, Escape and Tab act on
		/// the input instead of navigating.
		/// </summary>
		private int UserInput;

		public FormShow()
		{
			// Required for a Windows Form

				InitializeComponent();

			// Equipment
	
				AssemblyInfo info = new AssemblyInfo();
				VNum = info.Version.ToString();
				Comment = info.Description;
				RPath = info.RPath;

			// Variables

				VNum = "1";
				IName = String.Empty;
				Init = new InitFile();
				t_popup = new TipPopup();
				t_offset = 24;
				t_on = 0;
				t_off = 200;
				MouseLock = 0;
				// MouseLock starts at 1, so the mouse is ignored until the first Activated event
				// brings it down to 0.
				MouseLock++;
				hit_x = -1;
				hit_y = -1;
				TheShow = new PreShow();
				// The show calls back into this form to expand braced variables, read and write
				// DataBank values and run actions.
				TheShow.Substitute += new CallbackSubstitute(Substitute);
				TheShow.GetObject += new CallbackGetObject(GetObject);
				TheShow.SetObject += new CallbackSetObject(SetObject);
				TheShow.DoAction += new CallbackDoAction(DoAction);
				DataBank = new Packet();
				proxy_mode = ProxyMode.Disabled;
				proxy_setup = new ProxySetup();
				TheURL = String.Empty;
				TheTimeout = 0;
				TheGate = String.Empty;
				TheKey = String.Empty;
				Stack = new ArrayList();
				AnimFrame = 0;
				AnimStep = 0;
				TheAnim = null;
				TheImage = null;
				DSize = Size.Empty;
				DPos = Point.Empty;
				BBack = null;
				BNext = null;
				BStop = null;
				RBack = Rectangle.Empty;
				RNext = Rectangle.Empty;
				RStop = Rectangle.Empty;
				UserMouseOver = -1;
				UserMouseClick = -1;
				UserInput = -1;

			// Keyboard

				KeyPreview = true;
		}

		// * *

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
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormShow));
			this.PanelShow = new MyPanel();
			this.TimerAnim = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// PanelShow
			// 
			this.PanelShow.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.PanelShow.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.PanelShow.Location = new System.Drawing.Point(4, 4);
			this.PanelShow.Name = "PanelShow";
			this.PanelShow.Size = new System.Drawing.Size(512, 426);
			this.PanelShow.TabIndex = 0;
			this.PanelShow.SizeChanged += new System.EventHandler(this.PanelShow_SizeChanged);
			this.PanelShow.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PanelShow_MouseUp);
			this.PanelShow.Paint += new System.Windows.Forms.PaintEventHandler(this.PanelShow_Paint);
			this.PanelShow.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PanelShow_MouseMove);
			this.PanelShow.MouseLeave += new System.EventHandler(this.PanelShow_MouseLeave);
			this.PanelShow.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PanelShow_MouseDown);
			// 
			// TimerAnim
			// 
			this.TimerAnim.Interval = 50;
			this.TimerAnim.Tick += new System.EventHandler(this.TimerAnim_Tick);
			// 
			// FormShow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(520, 434);
			this.Controls.Add(this.PanelShow);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(528, 428);
			this.Name = "FormShow";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Presentation";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormShow_KeyDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormShow_Closing);
			this.Load += new System.EventHandler(this.FormShow_Load);
			this.Activated += new System.EventHandler(this.FormShow_Activated);
			this.Deactivate += new System.EventHandler(this.FormShow_Deactivate);
			this.ResumeLayout(false);

		}
		#endregion

		// * *

		/// <summary>Release.</summary>
		public void Release()
		{
			TheShow.Release();
		}

		/// <summary>Do presentation with default parent.</summary>
		public DialogResult DoShow()
		{
			// The owner is whichever form is active at call time, which may be null when none is.
			return DoShow( Form.ActiveForm );
		}

		/// <summary>Do presentation.</summary>
		/// <param name="the_parent">Dialog parent.</param>
		public DialogResult DoShow( Form the_parent )
		{
			DialogResult Result = DialogResult.None;

				// With no slides, an error box is shown and Abort returned without loading
				// resources or opening the dialog.
				if( TheShow.List.Count == 0 )
				{
					MessageBox.Show( the_parent, "The presentation is empty.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
					Result = DialogResult.Abort;
				}
				else
				{
					// The three button bitmaps must load before the dialog opens, because ContMap
					// and ContDraw use them. Black in them becomes transparent. They and the slide
					// image are disposed only after the dialog closes: Mono raises Closing as soon
					// as DialogResult is set, and the panel may still paint after that.
					string FName = RPath + "LibPresent.NETRes";
					if( File.Exists( FName ) )
					{
						ResLoad TheRes = new ResLoad();
						BBack = TheRes.LoadImage( FName + "|DoBack.BMP" );
						BBack.MakeTransparent( System.Drawing.Color.FromKnownColor( System.Drawing.KnownColor.Black ) );
						BNext = TheRes.LoadImage( FName + "|DoNext.BMP" );
						BNext.MakeTransparent( System.Drawing.Color.FromKnownColor( System.Drawing.KnownColor.Black ) );
						BStop = TheRes.LoadImage( FName + "|DoStop.BMP" );
						BStop.MakeTransparent( System.Drawing.Color.FromKnownColor( System.Drawing.KnownColor.Black ) );
					}
					else
					{
						throw new Exception( "Library.FormShow - File \"" + FName + "\" is missing" );
					}

	                // ShowDialog blocks until DialogResult is set by Load, navigation, stop, the
	                // close box or a timer error.
	                Result = ShowDialog( the_parent );

					BBack.Dispose();
					BNext.Dispose();
					BStop.Dispose();
					// Frees the last slide image left in TheImage.
					DumpImage();
				}

			return Result;
		}

		/// <summary>Output.</summary>
		/// <param name="the_parent">Owner.</param>
		/// <param name="init_parent">Initialization file parent.</param>
		/// <param name="grow_rate">Magnification rate.</param>
		public void Output( Form the_parent, InitFile init_parent, float grow_rate )
		{
			// Default

				FormOutputAsk ToAsk = new FormOutputAsk( grow_rate );
				if( TheShow.Title.Length > 0 )
				{
					ToAsk.Text = TheShow.Title;
				}
				ToAsk.Init.Parent = init_parent;

			// Loop

				do
				{
					// Any answer but Yes ends the loop; a Cancel from the preview brings this
					// dialog back.
					if( ToAsk.ShowDialog( the_parent ) != DialogResult.Yes )
					{
						break;
					}

					// Prepare

						int per_page = ToAsk.PerPage;
						// Page sizes, margins and gaps are in units of 1440 per inch; dpi converts
						// them to pixels for drawing the previews.
						int dpi = 120;
						int margin = 1440;
						int gap = 720;
						int cols = 0;
						int rows = 0;
						int page_w = 0;
						int page_h = 0;
						switch( per_page )
						{
							// Each layout picks a grid and a page orientation; per_page must be 1,
							// 2, 4 or 8.
							case 1  : cols =  1; rows = 1; page_w = 15840; page_h = 12240; break;
							case 2  : cols =  1; rows = 2; page_w = 12240; page_h = 15840; break;
							case 4  : cols =  2; rows = 2; page_w = 15840; page_h = 12240; break;
							case 8  : cols =  2; rows = 4; page_w = 12240; page_h = 15840; break;
							default : throw new Exception( "Unknown page layout" );
						}
						// For 4 per page: cell_w = (15840 - 2880 - 720) / 2 = 6120 and cell_h =
						// (12240 - 2880 - 720) / 2 = 4320, so cell_size = 510 by 360 pixels.
						int cell_w = (page_w - margin * 2 - gap * (cols - 1)) / cols;
						int cell_h = (page_h - margin * 2 - gap * (rows - 1)) / rows;
						Size cell_size = new Size( cell_w * dpi / 1440, cell_h * dpi / 1440 );
						Canvas canvas = new Canvas();
						canvas.Reset( String.Empty, page_w, page_h );
						int page = 1;
						int col = 1;
						int row = 1;
						// Slides are printed in the order they were visited, so a slide visited
						// twice appears twice.
						int count = Stack.Count;
						for( int i = 0; i < count; i++ )
						{
							int index = (int)Stack[i];
							PreSlide slide = (PreSlide)TheShow.List[index];
							// The slide is entered before drawing and left afterwards, the same
							// pairing used when it is shown on screen.
							slide.DoEnter();
							Bitmap image = slide.DrawSlide( cell_size, SlideMode.MakePreview );
							slide.DoExit();
							// Converts the preview's pixel size back to page units; a 510 pixel
							// wide image gives 510 * 1440 / 120 = 6120.
							int img_w = image.Width  * 1440 / dpi;
							int img_h = image.Height * 1440 / dpi;
							// Centres the image in its cell of the grid, counting columns and rows
							// from 1.
							int x = margin + (cell_w + gap) * (col - 1) + (cell_w - img_w) / 2;
							int y = margin + (cell_h + gap) * (row - 1) + (cell_h - img_h) / 2;
							canvas.PageNumber = page;
							canvas.PutImage( x, y, img_w, img_h, image, false );
							// Advances column first, then row, then page; in a 2 by 2 grid the
							// fourth image sets col and row to 0, increments page, and both are
							// then raised back to 1.
							if( col == cols )
							{
								col = 0;
								if( row == rows )
								{
									row = 0;
									page++;
								}
								row++;
							}
							col++;
						}

					// View

						FormOutputView ToView = new FormOutputView( grow_rate, canvas );
						if( TheShow.Title.Length > 0 )
						{
							ToView.Text = TheShow.Title;
						}
						ToView.Init.Parent = init_parent;
						DialogResult view_result = ToView.ShowDialog( the_parent );
						// Releases the canvas pages once the preview dialog has closed.
						canvas.Reset();

					// Back

						if( view_result != DialogResult.Cancel )
						{
							// Any preview result other than Cancel ends Output; Cancel goes back
							// to the layout question.
							break;
						}

				} while( true );
		}

		/// <summary>GetStackCount.</summary>
		public int GetStackCount()
		{
			return Stack.Count;
		}

		/// <summary>GetStackSlide.</summary>
		public int GetStackSlide( int i )
		{
			// Valid indices run from 0 to Stack.Count - 1; anything else throws.
			int first = 0;
			int last = Stack.Count - 1;
			if( i < first || i > last )
			{
				throw new Exception( "Library.FormShow - Invalid stack index" );
			}
			return (int)Stack[i];
		}

		// * *

		/// <summary>WndProc.</summary>
		protected override void WndProc( ref System.Windows.Forms.Message m )
		{
			int msg = m.Msg;
			// Only the system close command is handled here; every message still reaches the base
			// procedure.
			if( msg == 274 /* WM_SYSCOMMAND */ )
			{
				msg = m.WParam.ToInt32();
				if( msg == 61536 /* SC_CLOSE */ )
				{
					// Stops the animation, cancels input, releases the mouse and exits the current
					// slide before the form closes; GetSlide needs at least one entry in Stack.
					Interrupt();
					DoInputOff( true );
					DoMouseUp();
					DoMouseOff();
					GetSlide().DoExit();
				}
			}
			base.WndProc( ref m );
		}

		/// <summary>FormShow_Load.</summary>
		private void FormShow_Load( object sender, System.EventArgs e )
		{
			// Equipment

				IName = RPath + "LibFormShow.Init";
				// Form position and size come from the settings file before the first slide is
				// chosen.
				Init.FileLoad( IName );
				// Default size is 0.8 of the relative width and height, with the show's AspectX to
				// AspectY ratio.
				Init.FormLoad( this, new FormSize( FormSizeMode.Relative, 0.8F, FormSizeMode.Relative, 0.8F, (float)TheShow.AspectX / (float)TheShow.AspectY ) );
			
			// Variables

				if( TheShow.Title.Length > 0 )
				{
					Text = TheShow.Title;
				}
				// Load starts from an empty history and a blank image of the show's size, so the
				// first transition fades in from the panel colour.
				Stack.Clear();
				DSize.Width  = PanelShow.Size.Width;
				DSize.Height = PanelShow.Size.Height;
				DumpImage();
				TheImage = MakeEmpty();
				// Example: a 512 pixel wide panel and a 480 pixel wide image give DPos.X = 16.
				DPos.X = (DSize.Width  - TheImage.Size.Width ) / 2;
				DPos.Y = (DSize.Height - TheImage.Size.Height) / 2;
				// Button rectangles depend on TheImage, so they are placed only after it exists.
				ContMap();

			// Slide

				if( !External( TheShow.ExtEnter ) )
				{
					// This runs only when the show's entry code succeeded; a failure takes the
					// else branch and closes with Cancel.
					string next_name = Substitute( TheShow.GoNext.Trim() ).Trim();
					// BACK as the first target leaves the presentation at once.
					if( String.Compare( next_name, "BACK", true ) == 0 )
					{
						DialogResult = DialogResult.Cancel;
					}
					else
					{
						// An empty target or NEXT starts at slide 0; END targets one past the last
						// slide; any other text must match a slide name, ignoring case.
						int index = 0;
						if( next_name.Length > 0 )
						{
							if( String.Compare( next_name, "NEXT", true ) != 0 )
							{
								if( String.Compare( next_name, "END", true ) == 0 )
								{
									index = TheShow.List.Count;
								}
								else
								{
									index = -1;
									int count = TheShow.List.Count;
									for( int i = 0; i < count; i++ )
									{
										if( String.Compare( next_name, ((PreSlide)TheShow.List[i]).Name, true ) == 0 )
										{
											index = i;
											break;
										}
									}
									if( index == -1 )
									{
										throw new Exception( "Slide \"" + next_name + "\" not found" );
									}
								}
							}
						}
						// Targeting the end closes the dialog with OK without showing any slide.
						if( index == TheShow.List.Count )
						{
							DialogResult = DialogResult.OK;
						}
						else
						{
							PreSlide slide = (PreSlide)TheShow.List[index];
							// If the slide's entry code fails, nothing is pushed and the dialog
							// closes with Cancel.
							if( !External( slide.ExtEnter ) )
							{
								slide.DoEnter();
								Stack.Add( index );
								// AnimFrame -1 makes the timer begin with the transition into this
								// slide.
								AnimFrame = -1;
								AnimStep = 0;
								TimerAnim.Enabled = true;
							}
							else
							{
								DialogResult = DialogResult.Cancel;
							}
						}
					}
				}
				else
				{
					DialogResult = DialogResult.Cancel;
				}
		}

		/// <summary>FormShow_Closing.</summary>
		private void FormShow_Closing( object sender, CancelEventArgs e )
		{
			// The result of the show's exit code is ignored; settings are saved whether it fails
			// or not.
			External( TheShow.ExtExit );
			Init.FormSave( this );
			Init.FileSave( IName );
		}

		/// <summary>FormShow_Activated.</summary>
		private void FormShow_Activated( object sender, System.EventArgs e )
		{
			// Activation releases the lock taken at construction or on deactivation.
			MouseLock--;
		}

		/// <summary>FormShow_Deactivate.</summary>
		private void FormShow_Deactivate( object sender, System.EventArgs e )
		{
			MouseLock++;
			t_popup.DisplayOff();
		}

		/// <summary>FormShow_KeyDown.</summary>
		private void FormShow_KeyDown( object sender, System.Windows.Forms.KeyEventArgs e )
		{
			t_popup.DisplayOff();
			switch( e.KeyCode )
			{

				case Keys.Left      :
				case Keys.Up        :
				case Keys.PageUp    :
				case Keys.Back      :
					// Navigation keys work only when no frame has input focus; otherwise they are
					// left unhandled.
					if( UserInput == -1 )
					{
						GoBack();
						e.Handled = true;
					}
					break;

				case Keys.Right     :
				case Keys.Down      :
				case Keys.PageDown  :
					if( UserInput == -1 )
					{
						GoNext();
						e.Handled = true;
					}
					break;

				case Keys.Escape    :
					if( UserInput == -1 )
					{
						AskStop();
						e.Handled = true;
					}
					else
					{
						// Escape during input cancels the input rather than asking to stop.
						DoInputOff( true );
						e.Handled = true;
					}
					break;

				// End and Home are ignored.
				case Keys.End       :
				case Keys.Home      :
					break;

				case Keys.Enter     :
					if( UserInput == -1 )
					{
						GoNext();
						e.Handled = true;
					}
					else
					{
						// Enter during input tries to close the input without cancelling; the
						// frame may refuse.
						DoInputOff( false );
						e.Handled = true;
					}
					break;

                case Keys.Tab       :
					if( UserInput == -1 )
					{
              			if( e.Shift )
						{
							GoBack();
						}
						else
						{
							GoNext();
						}
						e.Handled = true;
					}
					else
					{

						// Cycles from the focused frame to the next input frame, wrapping round.
						// With 4 frames and focus on 2, Tab tries 3, 0, 1 and stops on reaching 2
						// again; Shift+Tab tries 1, 0, then 3.
						PreSlide slide = GetSlide();
						int count = slide.List.Count;
						int index = UserInput;
						bool done = false;
						while( !done )
						{
							if( e.Shift )
							{
								if( index == 0 )
								{
									index = count;
								}
								index--;
							}
							else
							{
								index++;
								if( index == count )
								{
									index = 0;
								}
							}
							if( index == UserInput )
							{
								done = true;
							}
							else
							{
								PreFrame frame = (PreFrame)slide.List[index];
								switch( frame.Mode )
								{
									case PreFrame.BehaveMode.OnInputClient :
									// The current input must close before focus moves; if it
									// refuses, focus stays where it is.
									case PreFrame.BehaveMode.OnInputAction : if( !DoInputOff( false ) ) { DoInputOn( index, 0, 0 ); } done = true; break;
								}
							}
						}

						e.Handled = true;
					}
					break;

			}
		}

		/// <summary>PanelShow_SizeChanged.</summary>
		private void PanelShow_SizeChanged( object sender, System.EventArgs e )
		{
			// Before Load pushes a slide there is nothing to redraw.
			if( Stack.Count > 0 )
			{
				// Input is cancelled and any animation stopped before the slide is redrawn at the
				// new size and recentred.
				DoInputOff( true );
				Interrupt();
				DSize.Width  = PanelShow.Size.Width;
				DSize.Height = PanelShow.Size.Height;
				DumpImage();
				TheImage = GetSlide().DrawSlide( DSize, SlideMode.MakePreview );
				DPos.X = (DSize.Width  - TheImage.Size.Width ) / 2;
				DPos.Y = (DSize.Height - TheImage.Size.Height) / 2;
				ContMap();
				PanelShow.Invalidate();
				PanelShow.Update();
			}
		}

		/// <summary>PanelShow_Paint.</summary>
		private void PanelShow_Paint( object sender, PaintEventArgs e )
		{
			// Paints through an off-screen buffer of the panel's size; with a zero size nothing is
			// painted.
			if( DSize.Width > 0 && DSize.Height > 0 )
			{
				Bitmap buffer = new Bitmap( DSize.Width, DSize.Height );
				Graphics g = Graphics.FromImage( buffer );
				SolidBrush brush = new SolidBrush( PanelShow.BackColor );
				g.FillRectangle( brush, 0, 0, DSize.Width, DSize.Height );
				brush.Dispose();
				g.DrawImage( TheImage, DPos.X, DPos.Y );
				ContDraw( g, DPos.X, DPos.Y );
				g.Dispose();
				e.Graphics.DrawImage( buffer, 0, 0 );
				buffer.Dispose();
			}
		}

		/// <summary>PanelShow_MouseDown.</summary>
		private void PanelShow_MouseDown( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			// Presses are ignored while MouseLock is raised.
			if( MouseLock == 0 )
			{
				hit_x = e.X;
				hit_y = e.Y;
				t_popup.DisplayOff();
				switch( e.Button )
				{

					// Left

						case MouseButtons.Left :
							int mx = e.X - DPos.X;
							int my = e.Y - DPos.Y;

							// Buttons
							
								bool button_hit = false;
								// Button value 0 hides the buttons, so their rectangles are not
								// tested.
								if( TheShow.Button > 0 )
								{
									if( RBack.Contains( mx, my ) )
									{
										GoBack();
										button_hit = true;
									}
									else if( RStop.Contains( mx, my ) )
									{
										AskStop();
										button_hit = true;
									}
									else if( RNext.Contains( mx, my ) )
									{
										GoNext();
										button_hit = true;
									}
								}

							// Click

								if( !button_hit )
								{
							
									// Busy

										if( TimerAnim.Enabled )
										{
											// Clicks on the slide are ignored while the timer
											// animates, but the buttons above still work and stop
											// the animation.
											return;
										}

									// Map

										int hx = (mx * 1000) / TheImage.Size.Width;
										int hy = (my * 1000) / TheImage.Size.Height;
										// hx and hy are the position in thousandths of the image;
										// with a 500 pixel wide image, mx = 250 gives hx = 500.
										int hit = GetSlide().HitTest( hx, hy );
										bool show_info = false;

									// Hit
						
										if( hit == -1 )
										{
											// A click outside every frame closes any input,
											// releases the mouse and shows the help popup.
											if( !DoInputOff( false ) )
											{
												DoMouseUp();
												DoMouseOff();
												show_info = true;
											}
										}
										else
										{
											switch( GetFrame(hit).Mode )
											{
		
												case PreFrame.BehaveMode.Default :
													if( !DoInputOff( false ) )
													{
														DoMouseUp();
														DoMouseOff();
														show_info = true;
													}
													break;

												case PreFrame.BehaveMode.OnMouseClient :
													if( !DoInputOff( false ) )
													{
														DoMouseUp();
														// A press on an OnMouseClient frame moves the hover
														// state to it before passing the press on.
														if( UserMouseOver != hit )
														{
															DoMouseOff();
														}
														DoMouseOn( hit, mx, my );
														DoMouseDown( hit, mx, my );
													}
													break;

												case PreFrame.BehaveMode.OnInputClient :
													DoMouseUp();
													DoMouseOff();
													// OnInputClient starts input only if focus is not
													// already on this frame and the previous input
													// closed.
													if( UserInput != hit && !DoInputOff( false ) )
													{
														DoInputOn( hit, mx, my );
													}
													break;

												case PreFrame.BehaveMode.OnInputAction :
													DoMouseUp();
													DoMouseOff();
													// OnInputAction starts input again even when this
													// frame already has focus.
													if( !DoInputOff( false ) )
													{
														DoInputOn( hit, mx, my );
													}
													break;

											}
										}

									// Info

										if( show_info )
										{
											string m =
												@"~XTab,0~~YTab,0~" +
												@"~Font,Microsoft Sans Serif,14,false,false,false~Press the " +
												@"~Font,Microsoft Sans Serif,14,true,false,false~[Enter]" +
												@"~Font,Microsoft Sans Serif,14,false,false,false~ key to move forward" +
												@"~XTab,0~~YTab,16~" +
												@"~Font,Microsoft Sans Serif,14,false,false,false~Press the " +
												@"~Font,Microsoft Sans Serif,14,true,false,false~[Backspace]" +
												@"~Font,Microsoft Sans Serif,14,false,false,false~ key to move backward" +
												@"~XTab,0~~YTab,32~" +
												@"~Font,Microsoft Sans Serif,14,false,false,false~Press the " +
												@"~Font,Microsoft Sans Serif,14,true,false,false~[Esc]" +
												@"~Font,Microsoft Sans Serif,14,false,false,false~ key to stop the presentation" +
												@"~XTab,0~~YTab,56~" +
												@"~Font,Microsoft Sans Serif,14,false,false,true~Right-click for options";
											// The popup appears t_offset pixels right of and below
											// the cursor.
											t_popup.DisplayTimer( true, this, m, Cursor.Position.X + t_offset, Cursor.Position.Y + t_offset, t_on, t_off );
										}
								}
							break;

						// Right

							case MouseButtons.Right :
								// The lock keeps mouse events raised while the menu is open from
								// being processed.
								MouseLock++;

								// Construct

									ContextMenu Menu = new ContextMenu();
									Menu.MenuItems.Add( new MenuItem( "Next", new System.EventHandler( MenuNext ) ) );
									Menu.MenuItems.Add( new MenuItem( "Back", new System.EventHandler( MenuBack ) ) );
									Menu.MenuItems.Add( "-" );
									Menu.MenuItems.Add( new MenuItem( "Stop", new System.EventHandler( MenuStop ) ) );
									Menu.MenuItems.Add( "-" );
									Menu.MenuItems.Add( new MenuItem( "Restart", new System.EventHandler( MenuRestart ) ) );

								// Show

									Menu.Show( this, PointToClient( Cursor.Position ) );
									// Lets the chosen menu command run before the lock is
									// released.
									Application.DoEvents();

								MouseLock--;
								break;
				}
			}
		}

		/// <summary>PanelShow_MouseUp.</summary>
		private void PanelShow_MouseUp( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			// Releases take effect only when MouseLock is 0 and no animation runs; the press is
			// released, then hover is recomputed at the release point.
			if( MouseLock == 0 )
			{
				hit_x = e.X;
				hit_y = e.Y;

				// Busy

					if( TimerAnim.Enabled )
					{
						return;
					}
				
				// Restore

					DoMouseUp();

				// Map

					int mx = e.X - DPos.X;
					int my = e.Y - DPos.Y;
					int hx = (mx * 1000) / TheImage.Size.Width;
					int hy = (my * 1000) / TheImage.Size.Height;
					int hit = GetSlide().HitTest( hx, hy );

				// Hit

					if( hit != -1 && GetFrame(hit).Mode == PreFrame.BehaveMode.OnMouseClient )
					{
						if( UserMouseOver != hit )
						{
							DoMouseOff();
						}
						DoMouseOn( hit, mx, my );
					}
					else
					{
						DoMouseOff();
					}
			}
		}

		/// <summary>PanelShow_MouseMove.</summary>
		private void PanelShow_MouseMove( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			if( MouseLock == 0 )
			{
				// Repeated events at the same position are skipped.
				if( hit_x != e.X || hit_y != e.Y )
				{
					hit_x = e.X;
					hit_y = e.Y;
					t_popup.DisplayOff();

					// Busy

						if( TimerAnim.Enabled )
						{
							return;
						}
				
					// Drag

						int mx = e.X - DPos.X;
						int my = e.Y - DPos.Y;
						int click = UserMouseClick;
						// While a frame holds a press, moves go to it as drags instead of hover
						// tests.
						if( click != -1 )
						{
							if( GetFrame(click).MouseDrag( mx, my, PanelShow, DPos, TheImage.Size ) )
							{
								Display();
							}
						}
						else
						{

							// Map

								int hx = (mx * 1000) / TheImage.Size.Width;
								int hy = (my * 1000) / TheImage.Size.Height;
								int hit = GetSlide().HitTest( hx, hy );

							// Hit

								if( hit != -1 && GetFrame(hit).Mode == PreFrame.BehaveMode.OnMouseClient )
								{
									if( UserMouseOver != hit )
									{
										DoMouseOff();
									}
									DoMouseOn( hit, mx, my );
								}
								else
								{
									DoMouseOff();
								}

						}
				}
			}
		}

		/// <summary>PanelShow_MouseLeave.</summary>
		private void PanelShow_MouseLeave( object sender, System.EventArgs e )
		{
			if( MouseLock == 0 )
			{
				// Resetting the position makes the next move inside the panel count as new.
				hit_x = -1;
				hit_y = -1;
				t_popup.DisplayOff();

				// Busy

					if( TimerAnim.Enabled )
					{
						return;
					}
				
				// Restore

					DoMouseUp();
					DoMouseOff();
			}
		}

		/// <summary>MenuBack.</summary>
		private void MenuBack( object sender, System.EventArgs e )
		{
			GoBack();
		}

		/// <summary>MenuNext.</summary>
		private void MenuNext( object sender, System.EventArgs e )
		{
			GoNext();
		}

		/// <summary>MenuStop.</summary>
		private void MenuStop( object sender, System.EventArgs e )
		{
			AskStop();
		}

		/// <summary>MenuRestart.</summary>
		private void MenuRestart( object sender, System.EventArgs e )
		{
			AskRestart();
		}

		/// <summary>MenuMaximize.</summary>
		private void MenuMaximize( object sender, System.EventArgs e )
		{
		}

		/// <summary>TimerAnim_Tick.</summary>
		private void TimerAnim_Tick( object sender, System.EventArgs e )
		{
			try
			{

				// Paint

					if( TimerAnim.Enabled )
					{
						// Ticks are painted straight onto the panel rather than through Paint.
						Graphics panel_g = PanelShow.CreateGraphics();

						// Slide

							if( AnimFrame == -1 )
							{
								// On the first tick the transition object is built from the
								// current image and the new slide's template image.
								if( AnimStep == 0 )
								{
									PreSlide slide = GetSlide();
									Bitmap next_image = slide.DrawSlide( DSize, SlideMode.MakeTemplate );
									switch( slide.Animate )
									{
										case PreSlide.AnimateMode.Fade      : TheAnim = new PreAnimFade( TheImage, next_image ); break;
										case PreSlide.AnimateMode.WeaveOut  : TheAnim = new PreAnimWeave( TheImage, next_image, PreAnimWeave.MyMode.Out ); break;
										case PreSlide.AnimateMode.WeaveIn   : TheAnim = new PreAnimWeave( TheImage, next_image, PreAnimWeave.MyMode.In ); break;
										case PreSlide.AnimateMode.SlideU    : TheAnim = new PreAnimSlide( TheImage, next_image, PreAnimSlide.MyMode.ToU ); break;
										case PreSlide.AnimateMode.SlideUR   : TheAnim = new PreAnimSlide( TheImage, next_image, PreAnimSlide.MyMode.ToUR ); break;
										case PreSlide.AnimateMode.SlideUL   : TheAnim = new PreAnimSlide( TheImage, next_image, PreAnimSlide.MyMode.ToUL ); break;
										case PreSlide.AnimateMode.SlideD    : TheAnim = new PreAnimSlide( TheImage, next_image, PreAnimSlide.MyMode.ToD ); break;
										// Animate values not listed use the base PreAnim.
										default : TheAnim = new PreAnim( TheImage, next_image ); break;
									}
								}
								// The transition is made on the first tick and painted one step on
								// every tick until it ends.
								{
									// Each tick draws one transition step with the buttons on top.
									Bitmap frame_image = new Bitmap( TheAnim.bx, TheAnim.by );
									Graphics g = Graphics.FromImage( frame_image );
									AnimStep++;
									bool flag = TheAnim.Paint( g, Point.Empty, AnimStep );
									ContDraw( g, 0, 0 );
									g.Dispose();
									panel_g.DrawImage( frame_image, DPos.X, DPos.Y );
									frame_image.Dispose();
									if( flag )
									{
										// When the transition reports done, its second image
										// becomes TheImage and frame animation starts at frame 0.
										DumpImage();
										TheImage = TheAnim.Image2;
										TheAnim = null;
										AnimFrame++;
										AnimStep = 0;
									}
								}
							}

						// Frame

							else
							{
								PreSlide slide = GetSlide();
								bool finished = false;
								// Frames with Stamp set are skipped; reaching the frame count ends
								// the animation.
								if( AnimStep == 0 )
								{
									bool found = false;
									do
									{
										if( AnimFrame == slide.List.Count )
										{
											finished = true;
											found = true;
										}
										else
										{
											PreFrame frame = (PreFrame)slide.List[AnimFrame];
											if( !frame.Stamp )
											{
												found = true;
											}
											else
											{
												AnimFrame++;
											}
										}
									} while( !found );
								}
								if( finished )
								{
									// Stopping the timer marks the slide as fully shown, which
									// re-enables clicks, moves and releases.
									TimerAnim.Enabled = false;
				 				}
								else
								{
									PreFrame frame = (PreFrame)slide.List[AnimFrame];
									// Each step is painted on a copy, so TheImage holds only
									// finished frames.
									Bitmap buffer = new Bitmap( TheImage );
									Graphics g = Graphics.FromImage( buffer );
									g.SmoothingMode = SmoothingMode.AntiAlias;
									g.InterpolationMode = InterpolationMode.HighQualityBilinear;
									g.TextRenderingHint = TextRenderingHint.AntiAlias;
									AnimStep++;
									bool flag = frame.Paint( g, buffer.Size, AnimStep );
									ContDraw( g, 0, 0 );
									g.Dispose();
									panel_g.DrawImage( buffer, DPos.X, DPos.Y );
									buffer.Dispose();
									if( flag )
									{
										// A finished frame is painted once more, with step 0,
										// directly into TheImage so later frames build on it.
										Graphics g2 = Graphics.FromImage( TheImage );
										g2.SmoothingMode = SmoothingMode.AntiAlias;
										g2.InterpolationMode = InterpolationMode.HighQualityBilinear;
										g2.TextRenderingHint = TextRenderingHint.AntiAlias;
										frame.Paint( g2, TheImage.Size, 0 );
										g2.Dispose();
										AnimFrame++;
										AnimStep = 0;
									}
								}
							}

						panel_g.Dispose();
					}

			}
			catch( System.Exception v )
			{
				// Any error stops the timer, reports it and closes the dialog with Abort.
				TimerAnim.Enabled = false;
				MessageBox.Show( v.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
				DialogResult = DialogResult.Abort;
			}
		}

		// * *

		/// <summary>Substitute.</summary>
		private string Substitute( string s )
		{
			// Copies characters and replaces each braced variable with its text through VarText; a
			// lone closing brace is an error.
			string s1 = String.Empty;
			int l = s.Length;
			if( l > 0 )
			{
				try
				{
					int p = 0;
					while( p < l )
					{
						char c = s[p++];
						if( c == '{' )
						{
							s1 += VarText( s, ref p );
						}
						else if( c != '}' )
						{
							s1 += c;
						}
						else
						{
							throw new Exception( "Unexpected variable terminator" );
						}
					}
				}
				catch( Exception e )
				{
					// On failure the message is shown and the text built up to that point is
					// returned.
					MessageBox.Show( this, "Substitue (\"" + s + "\") failure {" + e.Message + "}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
				}
			}
			return s1;
		}

		/// <summary>GetObject.</summary>
		private object GetObject( string s )
		{
			// Expands braces first, then reads the value or array element the text names; an empty
			// string or a failure gives null.
			object o = null;
			int l = s.Length;
			if( l > 0 )
			{
				try
				{
					int p = 0;
					o = VarObject( Substitute( s ), ref p );
				}
				catch( Exception e )
				{
					MessageBox.Show( this, "GetObject (\"" + s + "\") failure {" + e.Message + "}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
				}
			}
			return o;
		}

		/// <summary>SetObject.</summary>
		private void SetObject( string s, object o )
		{
			// Stores o under a plain name, or at name[index] where the index is itself read by
			// VarObject; only names that AutoType.Test classes as "String" are accepted.
			int l = s.Length;
			if( l > 0 )
			{
				try
				{
					int p = 0;
					string Name = String.Empty;
					bool array_flag = false;
					while( p < l )
					{
						char c = s[p++];
						if( c == '[' )
						{
							int index = 0;
							object o1 = VarObject( s, ref p );
							if( o1 != null )
							{
								try
								{
									// The index must convert to an integer; an empty index gives
									// element 0.
									index = Convert.ToInt32( o1 );
								}
								catch
								{
									throw new Exception( "Variable index must be an integer" );
								}
							}
							Name = Name.Trim();
							if( Name.Length == 0 )
							{
								throw new Exception( "Invalid variable name" );
							}						
							string Type = AutoType.Test( Name );
							switch( Type )
							{
								case "String" : DataBank[ Name, index ] = o; break;
								default       : throw new Exception( "Invalid variable name" );
							}
							// After the closing bracket only spaces and tabs may follow.
							array_flag = true;
						}
						else if( c == ']' )
						{
							throw new Exception( "Syntax error in variable name" );
						}
						else
						{
							if( array_flag )
							{
								if( c != ' ' && c != '\t' )
								{
									throw new Exception( "Syntax error in variable name" );
								}
							}
							else
							{
								Name += c;
							}
							// Without brackets, the whole trimmed text is the name, stored when
							// the last character is read.
							if( p == s.Length )
							{
								Name = Name.Trim();
								if( Name.Length == 0 )
								{
									throw new Exception( "Invalid variable name" );
								}						
								string Type = AutoType.Test( Name );
								switch( Type )
								{
									case "String" : DataBank[ Name ] = o; break;
									default       : throw new Exception( "Invalid variable name" );
								}
							}
						}
					}
				}
				catch( Exception e )
				{
					MessageBox.Show( this, "SetObject (\"" + s + "\") failure {" + e.Message + "}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
				}
			}
		}

		/// <summary>DoAction.</summary>
		private void DoAction( string s )
		{
			// The action is braced-expanded, then split at the first space into a name and a
			// parameter; unknown names do nothing.
			s = Substitute( s.Trim() ).Trim();
			string Name = String.Empty;
			string Param = String.Empty;
			int i = s.IndexOf( ' ' );
			if( i == -1 )
			{
				Name = s;
			}
			else
			{
				Name = s.Substring( 0, i ).Trim();
				Param = s.Substring( (i+1) ).Trim();
			}
			if( Name.Length > 0 )
			{
				switch( Name.Trim().ToUpper() )
				{
					case "BACK" :
						// BACK, NEXT, STOP and RESTART take no parameter; EXTERNAL requires one.
						if( Param.Length > 0 )
						{
							throw new Exception( "Invalid action \"" + s + "\"" );
						}
						GoBack();
						break;

					case "NEXT" :
						if( Param.Length > 0 )
						{
							throw new Exception( "Invalid action \"" + s + "\"" );
						}
						GoNext();
						break;

					case "STOP" :
						if( Param.Length > 0 )
						{
							throw new Exception( "Invalid action \"" + s + "\"" );
						}
						DoStop();
						break;

					case "RESTART" :
						if( Param.Length > 0 )
						{
							throw new Exception( "Invalid action \"" + s + "\"" );
						}
						DoRestart();
						break;

					case "EXTERNAL" :
						if( Param.Length == 0 )
						{
							throw new Exception( "Invalid action \"" + s + "\"" );
						}
						// Animation stops before external code runs.
						Interrupt();
						External( Param );
						break;

				}
			}
		}

		/// <summary>VarText.</summary>
		private string VarText( string s, ref int k )
		{
			// Reads one variable from just after its opening brace up to the matching closing
			// brace, advancing k. An unknown name gives empty text.
			string Text = String.Empty;
			string Name = String.Empty;
			string Index = String.Empty;
			// t is 0 while reading the name, 1 inside brackets and -1 after the closing bracket.
			int t = 0;
			bool done = false;
			do
			{
				if( k == s.Length )
				{
					throw new Exception( "Missing variable name terminator" );
				}
				char c = s[k++];
				if( c == '{' )
				{
					if( t == 0 )
					{
						// Nested braces are expanded first, so "{Score[{i}]}" reads i and then
						// uses its text as the index.
						Name += VarText( s, ref k );
					}
					else if( t == 1 )
					{
						Index += VarText( s, ref k );
					}
					else
					{
						throw new Exception( "Syntax error in variable name" );
					}
				}
				else if( c == '}' )
				{
					Name = Name.Trim();
					if( Name.Length > 0 )
					{
						if( t == 0 )
						{
							// Plain names come from DataBank; if absent, RPATH and WPATH, ignoring
							// case, give the resource path and the show's path.
							if( DataBank.TestValue( Name ) )
							{
								Text = DataBank[ Name ].ToString();
							}
							else
							{
								switch( Name.ToUpper() )
								{
									case "RPATH"  : Text = RPath; break;
									case "WPATH"  : Text = TheShow.Path; break;
								}
							}
						}
						else if( t == 1 )
						{
							throw new Exception( "Missing variable index terminator" );
						}
						else
						{
							// After brackets, an empty index means element 0; the element is read
							// only if DataBank has the array.
							int i = 0;
							Index = Index.Trim();
							if( Index.Length > 0 )
							{
								try
								{
									i = Convert.ToInt32( Index );
								}
								catch
								{
									throw new Exception( "Variable index must be an integer" );
								}
							}
							if( DataBank.TestArray( Name ) )
							{
								Text = DataBank[ Name, i ].ToString();
							}
						}
					}
					done = true;
				}
				else if( c == '[' )
				{
					if( t == 0 )
					{
						t = 1;
					}
					else
					{
						throw new Exception( "Syntax error in variable name" );
					}
				}
				else if( c == ']' )
				{
					if( t == 1 )
					{
						t = -1;
					}
					else
					{
						throw new Exception( "Syntax error in variable name" );
					}
				}
				else if( t == 0 )
				{
					Name += c;
				}
				else if( t == 1 )
				{
					Index += c;
				}
				else
				{
					throw new Exception( "Syntax error in variable name" );
				}
			} while( !done );
			return Text;
		}

		/// <summary>VarObject.</summary>
		private object VarObject( string n, ref int k )
		{
			// Reads a name or name[index] from n, starting at k, and returns its DataBank value or
			// null when it is absent.
			object o = null;
			bool sub_sw = false;
			// Only a call starting at 0 is top level; recursive calls read an index and stop at
			// its closing bracket.
			if( k == 0 )
			{
				sub_sw = true;
			}
			string Name = String.Empty;
			bool array_flag = false;
			while( k < n.Length )
			{
				char c = n[k++];
				if( c == '[' )
				{
					int index = 0;
					// The recursive call leaves k after the closing bracket.
					object o1 = VarObject( n, ref k );
					if( o1 != null )
					{
						try
						{
							index = Convert.ToInt32( o1 );
						}
						catch
						{
							throw new Exception( "Variable index must be an integer" );
						}
					}
					Name = Name.Trim();
					if( Name.Length == 0 )
					{
						throw new Exception( "Invalid variable name" );
					}						
					string Type = AutoType.Test( Name );
					switch( Type )
					{
						case "String" : if( DataBank.TestArray( Name ) ) { o = DataBank[ Name, index ]; } break;
						default       : throw new Exception( "Invalid variable name" );
					}
					array_flag = true;
				}
				else if( c == ']' )
				{
					if( !sub_sw )
					{
						break;
					}
					throw new Exception( "Syntax error in variable name" );
				}
				else
				{
					if( array_flag )
					{
						if( c != ' ' && c != '\t' )
						{
							throw new Exception( "Syntax error in variable name" );
						}
					}
					else
					{
						Name += c;
					}
					// Inside an index the name is complete when the next character is the closing
					// bracket.
					if( k == n.Length || !sub_sw && n[k] == ']' )
					{
						Name = Name.Trim();
						if( Name.Length == 0 )
						{
							throw new Exception( "Invalid variable name" );
						}						
						string Type = AutoType.Test( Name );
						switch( Type )
						{
							case "String" : if( DataBank.TestValue( Name ) ) { o = DataBank[ Name ]; } break;
							// Inside an index, text of any type other than "String" becomes a
							// literal through AutoType.Data; at top level it is an error.
							default       : if( sub_sw ) { throw new Exception( "Invalid variable name" ); } o = AutoType.Data( Name, Type ); break;
						}
					}
				}
			}
			return o;
		}

		// * *

		/// <summary>ContMap.</summary>
		private void ContMap()
		{
			// The row is Back, Stop and Next with 4 pixel gaps; i is its width and j its height.
			int i = BBack.Width + 4 + BStop.Width + 4 + BNext.Width;
			int j = BBack.Height;
			int x = 8;
			int y = 8;
			// Button 2 centres the row at the top, 3 puts it top right, 4 bottom left, 5 bottom
			// centre and 6 bottom right; any other value keeps 8, 8. With 32 pixel buttons and a
			// 640 wide image, i = 104 and button 2 gives x = 268.
			switch( TheShow.Button )
			{
				case 2 : x = (TheImage.Width - i) / 2; break;
				case 3 : x = TheImage.Width - i - 8; break;
				case 4 : y = TheImage.Height - j - 8; break;
				case 5 : x = (TheImage.Width - i) / 2; y = TheImage.Height - j - 8; break;
				case 6 : x = TheImage.Width - i - 8; y = TheImage.Height - j - 8; break;
			}
			RBack.X = x;
			RBack.Y = y;
			RBack.Width = BBack.Width;
			RBack.Height = BBack.Height;
			x += RBack.Width + 4;
			RStop.X = x;
			RStop.Y = y;
			RStop.Width = BStop.Width;
			RStop.Height = BStop.Height;
			x += RStop.Width + 4;
			RNext.X = x;
			RNext.Y = y;
			RNext.Width = BNext.Width;
			RNext.Height = BNext.Height;
		}

		/// <summary>ContDraw.</summary>
		private void ContDraw( Graphics g, int px, int py )
		{
			// px and py shift the image coordinates to where the image is drawn.
			if( TheShow.Button > 0 )
			{
				g.DrawImage( BBack, px + RBack.X, py + RBack.Y );
				g.DrawImage( BStop, px + RStop.X, py + RStop.Y );
				g.DrawImage( BNext, px + RNext.X, py + RNext.Y );
			}
		}

		/// <summary>DumpImage.</summary>
		private void DumpImage()
		{
			if( TheImage != null )
			{
				TheImage.Dispose();
				TheImage = null;
			}
		}

		/// <summary>MakeEmpty.</summary>
		private Bitmap MakeEmpty()
		{
			int nx = 0;
			int ny = 0;
			// TheShow.GetSize sets the image size for the current display area.
			TheShow.GetSize( DSize, ref nx, ref ny );
			Bitmap n = new Bitmap( nx, ny );
			Graphics g = Graphics.FromImage( n );
			Color c = PanelShow.BackColor;
			Brush b = new SolidBrush( c );
			g.FillRectangle( b, 0, 0, nx, ny );
			b.Dispose();
			g.Dispose();
			return n;
		}

		/// <summary>GetSlide.</summary>
		private PreSlide GetSlide()
		{
			// The current slide is the one at the top of Stack.
			return (PreSlide)TheShow.List[(int)Stack[(Stack.Count-1)]];
		}

		/// <summary>GetFrame.</summary>
		private PreFrame GetFrame( int f )
		{
			return (PreFrame)GetSlide().List[f];
		}

		/// <summary>Display.</summary>
		private void Display()
		{
			// Replaces TheImage with a full preview of the current slide and repaints at once.
			DumpImage();TheImage = GetSlide().DrawSlide( DSize, SlideMode.MakePreview );
			PanelShow.Invalidate();
			PanelShow.Update();
		}

		/// <summary>Interrupt.</summary>
		private void Interrupt()
		{
			// Stopping mid-animation frees both transition images and shows the slide complete.
			if( TimerAnim.Enabled )
			{
				TimerAnim.Enabled = false;
				if( TheAnim != null ) 
				{ 
					TheAnim.Image1.Dispose();
					TheAnim.Image2.Dispose();
					TheAnim = null; 
				}
				Display();
			}
		}

		/// <summary>GoBack.</summary>
		private void GoBack()
		{
			bool go_back = false;
			// Leaving the first slide asks for confirmation; popping the last entry closes with
			// Cancel.
			if( Stack.Count == 1 )
			{
				if( MessageBox.Show( this, "Exit the presentation?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
				{
					go_back = true;
				}
			}
			else
			{
				go_back = true;
			}
			if( go_back )
			{
				Interrupt();
				DoInputOff( true );
				DoMouseUp();
				DoMouseOff();
				GetSlide().DoExit();
				Stack.RemoveAt( Stack.Count - 1 );
				if( Stack.Count == 0 )
				{
					DialogResult = DialogResult.Cancel;
				}
				else
				{
					GetSlide().DoEnter();
					Display();
				}
			}
		}

		/// <summary>GoNext.</summary>
		private void GoNext()
		{
			Interrupt();
			// Nothing happens while the current input refuses to close.
			if( !DoInputOff( false ) )
			{
				DoMouseUp();
				DoMouseOff();
				// A frame reporting a validation problem keeps the slide and may take input focus.
				if( !DoValidate() )
				{
					GetSlide().DoExit();
					bool display_flag = true;
					// If the slide's exit code fails, display_flag stays true and the current
					// slide is entered again.
					if( !External( GetSlide().ExtExit ) )
					{
						string s = Substitute( GetSlide().GoNext.Trim() ).Trim();
						// BACK pops the current slide without animation.
						if( String.Compare( s, "BACK", true ) == 0 )
						{
							Stack.RemoveAt( Stack.Count - 1 );
							if( Stack.Count == 0 )
							{
								DialogResult = DialogResult.Cancel;
							}
							else
							{
								GetSlide().DoEnter();
								Display();
							}
							display_flag = false;
						}
						else
						{
							// Defaults to the following slide; NEXT or an empty target keeps it,
							// END points past the last slide and any other text must name a slide.
							int i = (int)Stack[(Stack.Count-1)] + 1;
							if( s.Length > 0 )
							{
								if( String.Compare( s, "NEXT", true ) != 0 )
								{
									if( String.Compare( s, "END", true ) == 0 )
									{
										i = TheShow.List.Count;
									}
									else
									{
										i = -1;
										int c = TheShow.List.Count;
										for( int j = 0; j < c; j++ )
										{
											if( String.Compare( s, ((PreSlide)TheShow.List[j]).Name, true ) == 0 )
											{
												i = j;
												break;
											}
										}
										if( i == -1 )
										{
											throw new Exception( "Slide \"" + s + "\" not found" );
										}
									}
								}
							}
							// Reaching past the last slide closes with OK.
							if( i == TheShow.List.Count )
							{
								DialogResult = DialogResult.OK;
								display_flag = false;
							}
							else
							{
								PreSlide slide = (PreSlide)TheShow.List[i];
								// A failed entry leaves display_flag true, so the current slide is
								// entered again and redrawn.
								if( !External( slide.ExtEnter ) )
								{
									slide.DoEnter();
									Stack.Add( i );
									AnimFrame = -1;
									AnimStep = 0;
									TimerAnim.Enabled = true;
									display_flag = false;
								}
							}
						}
					}
					if( display_flag )
					{
						GetSlide().DoEnter();
						Display();
					}
				}
			}
		}

		/// <summary>DoStop.</summary>
		private void DoStop()
		{
			Interrupt();
			DoInputOff( true );
			DoMouseUp();
			DoMouseOff();
			GetSlide().DoExit();
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>DoRestart.</summary>
		private void DoRestart()
		{
			Interrupt();
			DoInputOff( true );
			DoMouseUp();
			DoMouseOff();
			GetSlide().DoExit();
			// Restart returns to the first visited slide with an empty history and animates it in
			// from a blank image.
			int first = (int)Stack[0];
			Stack.Clear();
			DumpImage();
			TheImage = MakeEmpty();
			PanelShow.Invalidate();
			PanelShow.Update();
			PreSlide slide = (PreSlide)TheShow.List[first];
			slide.DoEnter();
			Stack.Add( first );
			AnimFrame = -1;
			AnimStep = 0;
			TimerAnim.Enabled = true;
		}

		/// <summary>AskStop.</summary>
		private void AskStop()
		{
			if( MessageBox.Show( this, "Stop the presentation?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
			{
				DoStop();
			}
		}

		/// <summary>AskRestart.</summary>
		private void AskRestart()
		{
			if( MessageBox.Show( this, "Restart the presentation?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
			{
				DoRestart();
			}
		}

		/// <summary>External.</summary>
		private bool External( string m )
		{
			// Returns true when the external call fails; empty text after expansion runs nothing
			// and returns false.
			bool f = false;
			m = Substitute( m.Trim() ).Trim();
			if( m.Length > 0 )
			{
				string Dll = String.Empty;
				string Param = String.Empty;
				// Text before the first | names what to run and the rest is its parameter.
				int i = m.IndexOf( '|' );
				if( i == -1 )
				{
					Dll = m;
				}
				else
				{
					Dll = m.Substring( 0, i ).Trim();
					Param = m.Substring( (i+1) ).Trim();
				}
				Cursor = Cursors.WaitCursor;
				try
				{
					// Proxy mode sends the call through ExternalLoad.Service with the URL, gate
					// and key; otherwise it is invoked from the show's path.
					if( proxy_mode == ProxyMode.Enabled )
					{
						ExternalLoad.Service( this, proxy_setup, TheURL, TheTimeout, TheGate, TheKey, Dll, DataBank, Param );
					}
					else
					{
						ExternalLoad.Invoke( TheShow.Path, Dll, DataBank, Param );
					}
				}
				catch( Exception e )
				{
					MessageBox.Show( e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
					f = true;
				}
				Cursor = Cursors.Default;
			}
			return f;
		}

		/// <summary>DoMouseOff.</summary>
		private void DoMouseOff()
		{
			// Ends hover on the current frame and resets the cursor; a true return from the frame
			// means it must be redrawn.
			int f = UserMouseOver;
			if( f != -1 )
			{
				PreFrame frame = GetFrame(f);
				if( frame.MouseOff() )
				{
					Display();
				}
				UserMouseOver = -1;
				Cursor = Cursors.Default;
			}
		}

		/// <summary>DoMouseOn.</summary>
		private void DoMouseOn( int f, int mx, int my )
		{
			PreFrame frame = GetFrame(f);
			if( frame.MouseOn( mx, my, PanelShow, DPos, TheImage.Size ) )
			{
				Display();
			}
			UserMouseOver = f;
			// The hand cursor shows only over the frame's hot spot.
			if( frame.HotSpot( mx, my, TheImage.Size ) )
			{
				Cursor = Cursors.Hand;
			}
			else
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>DoMouseUp.</summary>
		private void DoMouseUp()
		{
			// A true return from MouseUp triggers a redraw.
			int f = UserMouseClick;
			if( f != -1 )
			{
				if( GetFrame(f).MouseUp() )
				{
					Display();
				}
				UserMouseClick = -1;
			}
		}

		/// <summary>DoMouseDown.</summary>
		private void DoMouseDown( int f, int mx, int my )
		{
			if( GetFrame(f).MouseDown( mx, my, PanelShow, DPos, TheImage.Size ) )
			{
				Display();
			}
			UserMouseClick = f;
		}

		/// <summary>DoInputOff.</summary>
		private bool DoInputOff( bool cancel )
		{
			// Returns true only when the focused frame refuses to close its input; otherwise focus
			// is cleared, with a redraw unless cancelling.
			bool f = false;
			int t = UserInput;
			if( t != -1 )
			{
				if( GetFrame(t).InputOff( cancel ) )
				{
					f = true;
				}
				else
				{
					if( !cancel )
					{
						Display();
					}
					UserInput = -1;
				}
			}
			return f;
		}

		/// <summary>DoInputOn.</summary>
		private bool DoInputOn( int f, int mx, int my )
		{
			bool Result = false;
			// UserInput is set only when InputOn returns false.
			if( GetFrame(f).InputOn( mx, my, PanelShow, DPos, TheImage.Size ) )
			{
				Result = true;
			}
			else
			{
				UserInput = f;
			}
			return Result;
		}

		/// <summary>DoValidate.</summary>
		private bool DoValidate()
		{
			// Returns true at the first frame whose Validate returns true, giving it input focus
			// if it is an input frame.
			bool Result = false;
			PreSlide slide = (PreSlide)TheShow.List[(int)Stack[(Stack.Count-1)]];
			int c = slide.List.Count;
			for( int i = 0; i < c; i++ )
			{
				PreFrame frame = (PreFrame)slide.List[i];
				if( frame.Validate() )
				{
					Result = true;
					if( frame.Mode == PreFrame.BehaveMode.OnInputClient || frame.Mode == PreFrame.BehaveMode.OnInputAction )
					{
						DoInputOn( i, 0, 0 );
					}
					break;
				}
			}
			return Result;
		}

		// * *

		// Panel that paints its background only at design time.

			private class MyPanel : Panel
			{
				/// <summary>
				/// The panel's Paint handler fills the whole area from its own buffer, so the
				/// background is painted only in the designer.
				/// </summary>
				protected override void OnPaintBackground( PaintEventArgs pevent )
				{
					if( DesignMode ) { base.OnPaintBackground( pevent ); }
				}
			}

	}
}
