/*
 * Holds a native module handle and a window handle, created empty before Load runs; Dispose
 * destroys the window through Close, clears the device list, then frees the module.
 */
using System;
using System.Collections;
using Module = Library.Tablet.Module;

namespace Library {

	public partial class TabletCapture {

		public ArrayList ListDevice;

		private IntPtr hModule;
		private IntPtr hWindow;

		public TabletCapture() {

			hModule = IntPtr.Zero;
			hWindow = IntPtr.Zero;

			ListDevice = new ArrayList();

			Load();
		}

		public void Dispose() {

			Close();

			ListDevice.Clear();
			// Zeroing each handle after release makes repeated Dispose or Close calls skip the
			// native call.
			if ( hModule != IntPtr.Zero ) {
				Module.FreeLibrary(hModule);
				hModule = IntPtr.Zero;
			}
		}

		public void Close() {

			if ( hWindow != IntPtr.Zero ) {
				Module.DestroyWindow(hWindow);
				hWindow = IntPtr.Zero;
			}
		}

	}
}
