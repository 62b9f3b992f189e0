/*
 * Shows a popup window with a shadow form behind it while proxy work runs, and records which
 * timeout choice the user makes. The start time, current time and timeout flag live in fields.
 * While the popup is shown, each change is passed on to it at once, and DisplayOn copies them in
 * when it creates the popup, so values set earlier still appear. The popup's retry and fail events
 * set Action, which callers read. DisplayOff closes and disposes both forms, and does nothing when
 * no popup is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	// =======================================================
	// CLASS FOR PROXY USAGE POPUP
	// =======================================================

	public class ProxyPopup
	{
		bool state; // Displayed or not
		FormShadow TheShadow;
		FormProxy ThePopup;
		DateTime d_start, d_now;
		bool timeout;
		ProxyAction action;

		// ===========================================
		// CREATOR
		// ===========================================

		public ProxyPopup()
		{
			state = false;
			TheShadow = null;
			ThePopup = null;
			DateStart = DateTime.Now;
			DateNow = DateTime.Now;
			Timeout = false;
			action = ProxyAction.Wait;
		}

		~ProxyPopup()
		{
			DisplayOff();
		}

		// ===========================================
		// PROPERTIES
		// ===========================================

		public bool State{
			get{ return state; }
		}

		public IntPtr Handle{
			get{
				IntPtr Result = IntPtr.Zero;
				// Zero while hidden, because ThePopup is null then.
				if ( state ) Result = ThePopup.Handle;
				return Result;
			}
		}

		public DateTime DateStart{
			get{ return d_start; }
			set{
				d_start = value;
				if ( state )
					ThePopup.DateStart = DateStart;
			}
		}

		public DateTime DateNow{
			get{ return d_now; }
			set{
				d_now = value;
				if ( state )
					ThePopup.DateNow = DateNow;
			}
		}

		public bool Timeout{
			get{ return timeout; }
			set{
				timeout = value;
				if ( state )
				{
					ThePopup.Timeout = Timeout;
					// ShadowTo is applied again after the popup's Timeout changes, as DisplayOn
					// does after Start.
					TheShadow.ShadowTo(ThePopup);
				}
			}
		} 

		public ProxyAction Action{
			get{ return action; }
		}

		// ===========================================
		// VALUE CHANGED EVENTS
		// ===========================================

		void SubTimeoutRetry()
		{
			// Action keeps Retry or Fail from then on, because nothing in this class sets it back
			// to Wait.
			action = ProxyAction.Retry;
		}

		void SubTimeoutFail()
		{
			action = ProxyAction.Fail;
		}

		// ===========================================
		// DISPLAY PROCEDURES
		// ===========================================

		public void DisplayOn(bool fade,Form the_form,Point the_point)
		{
			DisplayOn(fade,the_form,the_point.X,the_point.Y);
		}

		/// <summary>
		/// Any popup already shown is closed first, so at most one popup and one shadow are owned
		/// at a time.
		/// </summary>
		public void DisplayOn(bool fade,Form the_form,int x_pos,int y_pos)
		{
			// Switch off

			DisplayOff();

			// Setup

			TheShadow = new FormShadow();
			TheShadow.Start(the_form);

			ThePopup = new FormProxy();
			ThePopup.TimeoutRetry += new EventProxyTimeoutRetry(SubTimeoutRetry);
			ThePopup.TimeoutFail += new EventProxyTimeoutFail(SubTimeoutFail);
			ThePopup.DateStart = DateStart;
			ThePopup.DateNow = DateNow;
			ThePopup.Timeout = Timeout;

			ThePopup.Start(the_form,x_pos,y_pos);
			TheShadow.ShadowTo(ThePopup);

			// Animate

			if ( fade )
				TheShadow.FadeIn(ThePopup);
			else
			{
				ThePopup.Opacity = 1;
				TheShadow.Opacity = 0.25;
			}

			// Lets pending window messages run so the forms paint before the caller's work
			// continues.
			Application.DoEvents();

			// Set last, because the property setters forward values to the forms only once state
			// is true.
			state = true;
		}

		// ===========================================

		public void DisplayOff()
		{
			DisplayOff(false);
		}

		public void DisplayOff(bool fade)
		{
			if ( state )
			{
				// Animate

				if ( fade )
					TheShadow.FadeOut(ThePopup);
				else
				{
					TheShadow.Opacity = 0;
					ThePopup.Opacity = 0;
				}

				Application.DoEvents();

				// Stop

				TheShadow.Stop();
				ThePopup.Stop();
				// Detaching with new delegate instances works because delegates compare equal by
				// target and method.
				ThePopup.TimeoutRetry -= new EventProxyTimeoutRetry(SubTimeoutRetry);
				ThePopup.TimeoutFail -= new EventProxyTimeoutFail(SubTimeoutFail);

				// Cleanup

				TheShadow.Dispose();
				ThePopup.Dispose();

				TheShadow = null;
				ThePopup = null;

				state = false;
			}
		}

	} // Class

} // Namespace
