using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Module = Library.Video.Module;
 

namespace Library
{
	public class VideoCapture
	{
		public ArrayList ListDevice;
		
		unsafe private HWND__*  hWindow;

		// Capture window messages (WM_CAP_START is WM_USER, 1024)
		private const uint WM_CAP_DRIVER_CONNECT = 1034u;
		private const uint WM_CAP_EDIT_COPY = 1054u;
		private const uint WM_CAP_SET_PREVIEW = 1074u;
		private const uint WM_CAP_SET_PREVIEWRATE = 1076u;
		private const uint WM_CAP_SET_SCALE = 1077u;
		private const uint WM_CAP_GRAB_FRAME = 1084u;

	public unsafe VideoCapture()
		{
			ListDevice = new ArrayList();
			hWindow = null;
			// The capture drivers are numbered 0 to 9; each one present gives its name. Without
			// the capture library (no Windows, no video) the list stays empty: no video device.
			try
			{
				sbyte* name = stackalloc sbyte[80];
				sbyte* version = stackalloc sbyte[80];
				for (uint i = 0; i < 10; i++)
				{
					if (Module.capGetDriverDescriptionA(i, name, 80, version, 80) != 0)
						ListDevice.Add(new string(name));
				}
			}
			catch (DllNotFoundException)
			{
			}
			catch (EntryPointNotFoundException)
			{
			}
		}

	/// <summary>
	/// Opens a device and shows its live picture in a child window of the parent, at x, y with
	/// the size w, h.
	/// </summary>
	public unsafe void Open(int device, int x, int y, int w, int h, IntPtr parent)
		{
			Close();
			if (device < 0 || device >= ListDevice.Count)
				throw new Exception("Library.VideoCapture - Invalid device number");
			sbyte* title = stackalloc sbyte[8];
			string t = "Capture";
			for (int i = 0; i < t.Length; i++)
				title[i] = (sbyte)t[i];
			title[t.Length] = 0;
			// WS_CHILD | WS_VISIBLE
			hWindow = Module.capCreateCaptureWindowA(title, 0x50000000u, x, y, w, h, (HWND__*)parent, 0);
			if ((IntPtr)hWindow == IntPtr.Zero)
			{
				hWindow = null;
				throw new Exception("Library.VideoCapture - Cannot create the capture window");
			}
			if (Module.SendMessageA(hWindow, WM_CAP_DRIVER_CONNECT, (uint)device, 0) == 0)
			{
				Module.DestroyWindow(hWindow);
				hWindow = null;
				throw new Exception("Library.VideoCapture - Cannot connect to \"" + (string)ListDevice[device] + "\"");
			}
			// The picture is scaled to the window and refreshed about 15 times a second.
			Module.SendMessageA(hWindow, WM_CAP_SET_SCALE, 1u, 0);
			Module.SendMessageA(hWindow, WM_CAP_SET_PREVIEWRATE, 66u, 0);
			Module.SendMessageA(hWindow, WM_CAP_SET_PREVIEW, 1u, 0);
		}

	/// <summary>
	/// Takes the picture now shown and saves it to the file as a bitmap.
	/// </summary>
	public unsafe void Frame(string file_name)
		{
			if ((IntPtr)hWindow == IntPtr.Zero)
				throw new Exception("Library.VideoCapture - No video device open");
			// The frame is grabbed (which stops the preview) and copied out through the clipboard,
			// since the 32-bit message parameters cannot carry a file name pointer in 64 bits.
			if (Module.SendMessageA(hWindow, WM_CAP_GRAB_FRAME, 0u, 0) == 0)
				throw new Exception("Library.VideoCapture - Cannot grab a frame");
			Module.SendMessageA(hWindow, WM_CAP_EDIT_COPY, 0u, 0);
			Image frame = Clipboard.GetImage();
			if (frame == null)
				throw new Exception("Library.VideoCapture - No frame was taken");
			Bitmap b = new Bitmap(frame);
			frame.Dispose();
			Picture.SafeSave(b, file_name, ImageFormat.Bmp);
			b.Dispose();
		}
	public unsafe  void Close()
		{
			//stop preview
			if ((IntPtr)hWindow != IntPtr.Zero)
			{
				// Each message is sent only while the handle still names a live window.
				if (Module.IsWindow(hWindow) != 0)
					Module.SendMessageA(hWindow, WM_CAP_SET_PREVIEW, 0u, 0);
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
