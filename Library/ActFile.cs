/*
 * Persists an activation record (three name parts, an expiry value and a last-access tick count)
 * to a binary file and restores it. Save stamps Access with the current UTC ticks and stores a
 * checksum over the other fields in Security. Load reads the same layout back after the header
 * check and accepts it only if that checksum matches and the stored access time is not in the
 * future. GetCRC links the two, so Load and Save must keep the same field order and text form.
 */
using System;
using System.IO;
using System.Text;

namespace Library
{
	/// <summary>Read/Write the activation file</summary>
	public class ActFile
	{
		/// <summary>First name</summary>
		public string NameFirst;
		/// <summary>Middle name</summary>
		public string NameMiddle;
		/// <summary>Last name</summary>
		public string NameLast;
		/// <summary>Expiry date / 0=unlimited</summary>
		public int Expire;
		/// <summary>Last access date</summary>
		public long Access;
		/// <summary>Security check</summary>
		public int Security;

		// constructor
		public ActFile()
		{
			NameFirst  = string.Empty;
			NameMiddle = string.Empty;
			NameLast   = string.Empty;
			Expire     = 0;
			Access     = 0;
			Security   = 0;
		}

		/// <summary>Load from a file</summary>
		/// <param name="fname">Name of file</param>
		public void Load(string fname)
		{
			FileStream f = new FileStream(fname,FileMode.Open,FileAccess.Read);
			try
			{
				// create the header object
				ActFileHead h = new ActFileHead();

				// read the header (throws exception on fail)
				h.Test(f);

				UTF8Encoding uni = new UTF8Encoding();
				byte[] bytes;
				int fsize;

				// Skips the single byte that Save writes as 0 after the header; its value is not
				// checked.
				ByteStream.GetByte(f);
				// Each name is stored as a 16-bit byte count followed by that many UTF-8 bytes, in
				// first, middle, last order.
				fsize = ByteStream.GetInt16(f);
				bytes = new byte[fsize];
				f.Read(bytes,0,fsize);
				string name_first  = uni.GetString(bytes,0,fsize);
				fsize = ByteStream.GetInt16(f);
				bytes = new byte[fsize];
				f.Read(bytes,0,fsize);
				string name_middle = uni.GetString(bytes,0,fsize);
				fsize = ByteStream.GetInt16(f);
				bytes = new byte[fsize];
				f.Read(bytes,0,fsize);
				string name_last   = uni.GetString(bytes,0,fsize);

				int  the_expire = ByteStream.GetInt32(f);
				long the_access = ByteStream.GetInt64(f);
				int  the_crc    = ByteStream.GetInt32(f);

				// The checksum is recomputed from the decoded values, and a mismatch with the
				// stored one rejects the file.
				if (the_crc != GetCRC(name_first,name_middle,name_last,the_expire,the_access))
					throw new Exception("ActFile.Load - CRC failure");

				// Rejects a file whose recorded access time lies after the current UTC time, so a
				// clock set earlier than the last save makes loading fail.
				long long_access = the_access;
				long long_now = DateTime.Now.ToUniversalTime().Ticks;
				if (long_access > long_now)
					throw new Exception("ActFile.Load - Access date conflict");

				// Fields are assigned only after both checks pass, so a failed Load leaves the
				// object's previous values in place.
				NameFirst   = name_first;
				NameMiddle  = name_middle;
				NameLast    = name_last;
				Expire      = the_expire;
				Access      = the_access;
				Security    = the_crc;

				f.Close();
			}
			catch
			{
				// Closes the stream on any failure and rethrows the original exception unchanged.
				f.Close();
				throw;
			}
		}

		/// <summary>Save to a file</summary>
		/// <param name="fname">Name of file</param>
		public void Save(string fname)
		{
			// Access must be set before the checksum is computed because GetCRC includes it;
			// Security then matches exactly what is written below.
			Access = DateTime.Now.ToUniversalTime().Ticks;
			Security = GetCRC(NameFirst,NameMiddle,NameLast,Expire,Access);

			FileStream f = new FileStream(fname,FileMode.Create,FileAccess.Write);

			ActFileHead h = new ActFileHead();
			h.Write(f);

			UTF8Encoding uni = new UTF8Encoding();
			byte[] bytes;
			int fsize;

			// Mirrors the layout Load expects: a zero byte, then each name as a 16-bit length and
			// its UTF-8 bytes.
			ByteStream.PutByte(f,0);
			bytes = uni.GetBytes(NameFirst);
			fsize = bytes.Length;
			ByteStream.PutInt16(f,(short)fsize);
			f.Write(bytes,0,fsize);
			bytes = uni.GetBytes(NameMiddle);
			fsize = bytes.Length;
			ByteStream.PutInt16(f,(short)fsize);
			f.Write(bytes,0,fsize);
			bytes = uni.GetBytes(NameLast);
			fsize = bytes.Length;
			ByteStream.PutInt16(f,(short)fsize);
			f.Write(bytes,0,fsize);

			// Expiry, access ticks and checksum follow as 32-, 64- and 32-bit values, in the order
			// Load reads them.
			ByteStream.PutInt32(f,Expire);
			ByteStream.PutInt64(f,Access);
			ByteStream.PutInt32(f,Security);

			f.Close();
		}

		/// <summary>Compute 16-bit CRC</summary>
		/// <param name="name_first">First name</param>
		/// <param name="name_middle">Middle name</param>
		/// <param name="name_last">Last name</param>
		/// <param name="the_expire">Expiry date / 0=unlimited</param>
		/// <param name="the_access">Last access date</param>
		public int GetCRC(string name_first,string name_middle,string name_last,int the_expire,long the_access)
		{
			UTF8Encoding uni = new UTF8Encoding();
			CRC16 crc = new CRC16();
			crc.Start();
			// Fields are joined as text with no separator, with the numbers in decimal form; for
			// example, names A, B, C, expiry 0 and access 5 hash the UTF-8 bytes of "ABC05".
			crc.DoData(uni.GetBytes(name_first + name_middle + name_last + the_expire.ToString() + the_access.ToString()));
			crc.Stop();
			return crc.CRC;
		}

		/// <summary>Header of this file</summary>
		protected class ActFileHead : FileHead
		{
			/// <summary>Constructor for writing/reading header information</summary>
			public ActFileHead() : base(".NETActivate",1,0)
			{
			}
		}
	}
}
