/*
 * Takes one window message, posts it back unchanged, then lets Windows Forms process what is
 * queued.
 */
using System;
using System.Windows.Forms;

namespace Library
{
	public class PopupWait
	{
		public static void DoEvents ()
        {
			WinMSG TheMsg = new WinMSG ();
			WinAPI._GetMessage (TheMsg, IntPtr.Zero, 0, 0);
			// Reposting returns the taken message, so Application.DoEvents below can still
			// dispatch it.
			WinAPI._PostMessage (TheMsg.hwnd, TheMsg.message, TheMsg.wParam, TheMsg.lParam);
			Application.DoEvents ();
		}	
	}
}
