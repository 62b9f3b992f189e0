using System;
using System.Collections;
using System.Runtime.InteropServices;
using Module = Library.Tablet.Module;

namespace Library {

	public partial class TabletCapture {

		// The tablet driver library, as the WinTab capture (WinTabCapture) uses it.
		private const string DriverName = "WinTab32.dll";

		private void Load() {

			// The driver library is held loaded while the device list is in use and freed by
			// Dispose. Where there is no such library (no tablet, or no Windows: kernel32 itself is
			// missing) the list stays empty, which is the "no tablet found" answer.
			IntPtr name = Marshal.StringToHGlobalAnsi(DriverName);
			try {
				hModule = Module.LoadLibraryA(name);
			}
			catch ( DllNotFoundException ) {
				hModule = IntPtr.Zero;
			}
			catch ( EntryPointNotFoundException ) {
				hModule = IntPtr.Zero;
			}
			finally {
				Marshal.FreeHGlobal(name);
			}

			if ( hModule != IntPtr.Zero ) {
				// Each digitizer the driver reports is listed by its name.
				WinTabDeviceList devices = new WinTabDeviceList();
				foreach ( WinTabDevice d in devices.List ) {
					ListDevice.Add(d.Name);
				}
			}
		}

	}
}
