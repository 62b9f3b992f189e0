// Stand-in for the TWAIN bridge of FormAcquire: the original passes a scan from a TWAIN
// data source (a scanner driver, through the TWAIN source manager twain_32.dll) into a file.
// No scanner and no TWAIN source manager are on this machine, so the bridge finds no source and
// says so; FormAcquire shows the message and goes back to the choice of source.
using System;

namespace Library
{
	public class TWAINBridge
	{
		/// <summary>
		/// Scans one image into the file; returns false when the user cancels the scan.
		/// </summary>
		public static bool Image(string file_name)
		{
			throw new Exception("No TWAIN scanner found");
		}
	}
}
