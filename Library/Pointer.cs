using System;
using System.Runtime.InteropServices;

namespace Library {
	/// <summary>
	/// Copies between unmanaged memory (a locked bitmap's Scan0, a native buffer) and managed
	/// arrays; count is in elements, not bytes.
	/// </summary>
	public class Pointer {
		public static int[] GetInt32(IntPtr p, int count) {
			int[] data = new int[count];
			Marshal.Copy(p, data, 0, count);
			return data;
		}
		public static void PutInt32(IntPtr p, int[] data) {
			Marshal.Copy(data, 0, p, data.Length);
		}
		public static byte[] GetByte(IntPtr p, int count) {
			byte[] data = new byte[count];
			Marshal.Copy(p, data, 0, count);
			return data;
		}
		public static void PutByte(IntPtr p, byte[] data) {
			Marshal.Copy(data, 0, p, data.Length);
		}
	}
}
