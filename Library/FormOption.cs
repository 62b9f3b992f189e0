/*
 * Builds a fixed-size dialog with one radio button per given string and an OK button. Every button
 * and the client area are sized to fit the widest and tallest measured string. The buttons are
 * kept in Options in input order, so an option's index there is also its index in the input array.
 * SelNum and SelText read and set the checked choice through that index. An empty array keeps the
 * designer layout, with only the OK button.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Library {
	////////////////////////////////////////////////////////////////////////////
	// FormOption
	////////////////////////////////////////////////////////////////////////////
	public class FormOption: Form {
		////////////////////////////////////////////////////////////////////////
		// NoN
		////////////////////////////////////////////////////////////////////////
		public FormOption(string[] list) {
			// components stays null here, so Dispose only disposes it if something later assigns
			// it.
			components=null;
			InitializeComponent();
			Options=new ArrayList(); // RadioButton
			int count=list.Length;
			if(count>0) {
				int a;
				// find max width, max height
				Font font=Font;
				// A 1x1 bitmap gives a Graphics for measuring text without drawing on the form;
				// both are disposed once measuring ends.
				Bitmap bitmap=new Bitmap(1,1);
				Graphics graphics=Graphics.FromImage(bitmap);
				int wmax=0;
				int hmax=0;
				for(a=0;a<count;a++) {
					// A width of 0 means no wrapping, and GenericTypographic leaves out the
					// default padding, so each size covers just the trimmed text.
					Size sz=graphics.MeasureString(list[a].Trim(),font,0,StringFormat.GenericTypographic).ToSize();
					if(wmax<sz.Width) {
						wmax=sz.Width;
					}
					if(hmax<sz.Height) {
						hmax=sz.Height;
					}
				}
				// Room for the radio glyph comes from the caption button width, with 4 pixels on
				// each side of the text. With an 18-pixel button and 100-pixel text, wmax becomes
				// 126.
				wmax=SystemInformation.CaptionButtonSize.Width+4+wmax+4;
				// A 13-pixel text height gives 13*120/100 = 15 by integer division, then 19 with
				// the 2-pixel margins.
				hmax=2+hmax*120/100+2;
				graphics.Dispose();
				bitmap.Dispose();
				// size form
				int w=4+Math.Max(wmax,PushOK.Width)+4;
				// Three options 19 pixels high and a 24-pixel OK button give 4+57+4+24+4 = 93.
				int h=4+hmax*count+4+PushOK.Height+4;
				// PushOK is anchored to the bottom, so this resize moves it down below the area
				// the options will fill.
				SuspendLayout();
				ClientSize=new Size(w,h);
				ResumeLayout(true);
				// create controls
				Point p=new Point((w-wmax)/2,4);
				for(a=0;a<count;a++) {
					RadioButton radio=new RadioButton();
					radio.Name="radio_"+a.ToString();
					radio.Location=p;
					radio.Size=new Size(wmax,hmax);
					radio.TabIndex=a;
					radio.Font=font;
					radio.Text=list[a].Trim();
					Controls.Add(radio);
					Options.Add(radio);
					p.Y+=hmax;
				}
				// After the loop, a equals count, so OK comes in the tab order right after the
				// last option.
				PushOK.TabIndex=a;
			}
		}
		////////////////////////////////////////////////////////////////////////
		// Properties
		////////////////////////////////////////////////////////////////////////
		public int SelNum {
			get {
				// Returns the index of the first checked button, or -1 when none is checked.
				int result=-1;
				for(int a=Options.Count,b=0;b<a;b++) {
					if(((RadioButton)Options[b]).Checked) {
						result=b;
						break;
					}
				}
				return result;
			}
			// Does nothing when there are no options. A value of -1 unchecks every button, and any
			// other value is clamped into range: with three options, -5 checks index 0 and 10
			// checks index 2.
			set {
				if(Options.Count>0) {
					int index=value;
					if(index==-1) {
						for(int a=Options.Count,b=0;b<a;b++) {
							((RadioButton)Options[b]).Checked=false;
						}
					}
					else {
						if(index<0) {
							index=0;
						}
						if(index>Options.Count-1) {
							index=Options.Count-1;
						}
						((RadioButton)Options[index]).Checked=true;
					}
				}
			}
		}
		public string SelText {
			get {
				// Empty string when no button is checked.
				string result=String.Empty;
				int index=SelNum;
				if(index!=-1) {
					result=((RadioButton)Options[index]).Text;
				}
				return result;
			}
			set {
				// Matching ignores case and compares against the trimmed button texts, but the
				// value itself is not trimmed, so " Red" does not match "Red". No match passes -1
				// to SelNum, which unchecks all buttons.
				string s=value;
				int index=-1;
				for(int a=Options.Count,b=0;b<a;b++) {
					if(String.Compare(((RadioButton)Options[b]).Text,s,true)==0) {
						index=b;
						break;
					}
				}
				SelNum=index;
			}
		}
		////////////////////////////////////////////////////////////////////////
		// Interface
		////////////////////////////////////////////////////////////////////////
		public ArrayList Options; // RadioButton list
		////////////////////////////////////////////////////////////////////////
		// Dispose
		////////////////////////////////////////////////////////////////////////
		protected override void Dispose(bool disposing) {
			// Disposes the designer container only on an explicit dispose, then lets the form
			// release its own resources.
			if(disposing&&(components!=null)) {components.Dispose();}
			base.Dispose(disposing);
		}
		////////////////////////////////////////////////////////////////////////
		// Internal
		////////////////////////////////////////////////////////////////////////
		private Container components;
		private Button PushOK;
		////////////////////////////////////////////////////////////////////////
		// Windows.Form Generated Code
		////////////////////////////////////////////////////////////////////////
		private void InitializeComponent() {
			this.PushOK=new Button();
			this.SuspendLayout();
			// 
			// PushOK
			// 
			this.PushOK.Anchor=AnchorStyles.Bottom;
			this.PushOK.DialogResult=DialogResult.OK;
			this.PushOK.Location=new Point(64,40);
			this.PushOK.Name="PushOK";
			this.PushOK.Size=new Size(64,24);
			this.PushOK.TabIndex=0;
			this.PushOK.Text="OK";
			// 
			// FormOption
			// 
			this.AcceptButton=this.PushOK;
			this.AutoScaleBaseSize=new Size(5,13);
			this.ClientSize=new Size(194,68);
			this.ControlBox=false;
			this.Controls.Add(this.PushOK);
			this.FormBorderStyle=FormBorderStyle.FixedDialog;
			this.MaximizeBox=false;
			this.MinimizeBox=false;
			this.Name="FormOption";
			this.ShowInTaskbar=false;
			this.StartPosition=FormStartPosition.CenterParent;
			this.Text="Option";
			this.ResumeLayout(false);
		}
	}
}
