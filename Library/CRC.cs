using System;

namespace Library {
	/// <summary>
	/// CRC-16 (the ARC variant: reflected polynomial 0xA001, start 0, no final xor), fed in blocks:
	/// Start, DoData as often as needed, Stop, then read CRC (0..0xFFFF).
	/// "123456789" gives 0xBB3D.
	/// </summary>
	public class CRC16 {
		private static int[] table;
		private int crc;
		private int result;

		public CRC16() {
			crc = 0;
			result = 0;
		}

		private static int[] Table() {
			if (table == null) {
				int[] t = new int[256];
				for (int n = 0; n < 256; n++) {
					int c = n;
					for (int k = 0; k < 8; k++) {
						c = ((c & 1) != 0) ? (0xA001 ^ (c >> 1)) : (c >> 1);
					}
					t[n] = c;
				}
				table = t;
			}
			return table;
		}

		public void Start() {
			crc = 0;
			result = 0;
		}

		public void DoData(byte[] data) {
			DoData(data, data.Length);
		}

		/// <summary>
		/// Only the first len bytes count, so a block buffer that is not full can be passed whole.
		/// </summary>
		public void DoData(byte[] data, int len) {
			int[] t = Table();
			int c = crc;
			for (int i = 0; i < len; i++) {
				c = t[(c ^ data[i]) & 0xff] ^ (c >> 8);
			}
			crc = c;
		}

		public void Stop() {
			result = crc & 0xffff;
		}

		public int CRC {
			get {
				return result;
			}
		}
	}

	/// <summary>
	/// CRC-32 (IEEE 802.3, as in zip and PNG: reflected polynomial 0xEDB88320, start and final xor
	/// 0xFFFFFFFF), fed like CRC16; CRC is the unsigned value as a long. "123456789" gives
	/// 0xCBF43926.
	/// </summary>
	public class CRC32 {
		private static uint[] table;
		private uint crc;
		private long result;

		public CRC32() {
			crc = 0xffffffff;
			result = 0;
		}

		private static uint[] Table() {
			if (table == null) {
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++) {
					uint c = n;
					for (int k = 0; k < 8; k++) {
						c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);
					}
					t[n] = c;
				}
				table = t;
			}
			return table;
		}

		public void Start() {
			crc = 0xffffffff;
			result = 0;
		}

		public void DoData(byte[] data) {
			DoData(data, data.Length);
		}

		public void DoData(byte[] data, int len) {
			uint[] t = Table();
			uint c = crc;
			for (int i = 0; i < len; i++) {
				c = t[(c ^ data[i]) & 0xff] ^ (c >> 8);
			}
			crc = c;
		}

		public void Stop() {
			result = (long)(crc ^ 0xffffffff);
		}

		public long CRC {
			get {
				return result;
			}
		}
	}
}
