using System;
using System.Collections;
 

namespace Library
{
	public class VideoCapture
	{
		public ArrayList ListDevice;
		
		unsafe private HWND__*  hWindow;
	public unsafe  void Close()
		{
			//stop preview
			if ((IntPtr)hWindow != IntPtr.Zero)
			{
				// Each message is sent only while the handle still names a live window.
				if (Module.IsWindow(hWindow) != 0)
					Module.SendMessageA(hWindow, 1074u, 0u, 0);
				//Close Video Source
				if (Module.IsWindow(hWindow) != 0)
					Module.SendMessageA(hWindow, 1035u, 0u, 0);
				//close window
				Module.DestroyWindow(hWindow);
				// Clearing the handle makes a later Close call do nothing.
				hWindow = null;
			}

		}
	}
}
