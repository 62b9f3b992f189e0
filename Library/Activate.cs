using System;
using System.Text;

namespace Library
{
	/// <summary>User activation</summary>
	public class Activate
	{
		/// <summary>Reduce name to upper case letters and numbers only</summary>
		/// <param name="name_first">First name</param>
		/// <param name="name_middle">Middle name</param>
		/// <param name="name_last">Last name</param>
		public static string NameResolve(string name_first,string name_middle,string name_last)
		{
			string n = (name_first + name_middle + name_last).Trim().ToUpper();
			string r = string.Empty;

			for (int i = 0,imax = n.Length;i < imax;++i)
			{
				char c = n[i];
				if ((c >= 'A' && c <= 'Z') ||
					(c >= '0' && c <= '9'))
					r += c;
			}

			return r;
		}

		/// <summary>Create a key</summary>
		/// <param name="name">User name</param>
		/// <param name="product">Product/version</param>
		/// <param name="expire">Expiry date / 0=unlimited</param>
		public static string PasswordOut(string name,string product,int expire)
		{
			string s = name + product + expire.ToString();
			UTF8Encoding uni = new UTF8Encoding();
			CRC32 crc = new CRC32();

			crc.Start();
			crc.DoData(uni.GetBytes(s));
			crc.Stop();

			// The key is always 8 uppercase hex digits. PasswordIn upper-cases its input, so
			// lowercase entry still matches.
			return crc.CRC.ToString("X").PadLeft(8,'0');
		}

		/// <summary>Check a key</summary>
		/// <param name="password">Key</param>
		/// <param name="name">User name</param>
		/// <param name="product">Product/version</param>
		/// <returns>Expiry date encoded</returns>
		public static int PasswordIn(string password,string name,string product)
		{
			int expire = 0;		// unlimited assumed

			string p = password.Trim().ToUpper();
			// A key made with expire 0 (unlimited) is tried first. Only if it does not match are
			// dated keys searched.
			if (p != PasswordOut(name,product,expire))			// this happens most times
			{
				bool ok = false;
				const int days = 365 * 5;						// 5 years 
				// This gives 1825 + 1824/1460 + 1 = 1827 days, a margin for leap days over five
				// years.
				const int zmax = days + (days-1) / 1460 + 1;	// set maximum

				for (int z = 1;z <= zmax;++z)
				{
					// The expiry is counted in days since 2000-01-01. Only dates from tomorrow up
					// to zmax days ahead are tried, so a key that expires today or earlier is
					// rejected.
					int n = (DateTime.Today.AddDays(z) - new DateTime(2000,1,1)).Days;
					if (p == PasswordOut(name,product,n))
					{
						expire = n;
						ok = true;
						break;
					}
				}

				if (!ok)
					throw new Exception("Activation.PasswordIn - invalid password");
			}

			return expire;
		}
	}
}
