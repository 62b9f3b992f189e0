/*
 * Converts between text and numbers without throwing. The nested Filter strips input down to
 * digits, one leading minus and, for reals, one dot, and the Get methods parse the result with a
 * zero fallback. The Set methods format with a fresh NumberFormatInfo and add a currency, percent
 * or hex form.
 */
using System;
using System.Globalization;

namespace Library
{

public class TextForm
{
	/// <summary>
	/// Protected, so only TextForm and its subclasses use these filters.
	/// </summary>
	protected class Filter
	{
		public static string Real(string t)
		{
			string result = string.Empty;
			for(int i = 0, n = t.Length; i < n; i++)
			{
				char c = t[i];
				if(c == '-')
				{
					// A minus is kept only as the first kept character and later ones vanish, so
					// "12-3" becomes "123".
					if(result.Length == 0)
						result += c;
					continue;
				}
				if(c == '.')
				{
					// Later dots are dropped and the digits around them joined: "$-1,234.5.6"
					// becomes "-1234.56".
					if(result.IndexOf('.') == -1)
						result += c;
					continue;
				}
				switch(c)
				{
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
						result += c;
						continue;
				}
			}
			return result;
		}
		public static string Integer(string t)
		{
			string result = string.Empty;
			for(int i = 0, n = t.Length; i < n; i++)
			{
				char c = t[i];
				if(c == '-')
				{
					if(result.Length == 0)
						result += c;
					continue;
				}
				// Stops at the first dot, truncating: "3.99" becomes "3".
				if(c == '.')
					break;
				switch(c)
				{
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
						result += c;
						continue;
				}
			}
			return result;
		}
	}

	public static decimal GetDecimal(string t)
	{
		decimal result = (decimal)0;
		// An empty or lone "-" filter result, or an overflow, throws inside Convert and is
		// swallowed, leaving 0.
		try{result = Convert.ToDecimal(Filter.Real(t), CultureInfo.InvariantCulture);}catch{}
		return result;
	}
	public static double GetDouble(string t)
	{
		double result = 0;
		try{result = Convert.ToDouble(Filter.Real(t), CultureInfo.InvariantCulture);}catch{}
		return result;
	}
	public static float GetSingle(string t)
	{
		float result = 0;
		try{result = Convert.ToSingle(Filter.Real(t), CultureInfo.InvariantCulture);}catch{}
		return result;
	}
	public static long GetInt64(string t)
	{
		long result = 0;
		try{result = Convert.ToInt64(Filter.Integer(t));}catch{}
		return result;
	}
	public static int GetInt32(string t)
	{
		int result = 0;
		try{result = Convert.ToInt32(Filter.Integer(t));}catch{}
		return result;
	}
	public static short GetInt16(string t)
	{
		short result = 0;
		try{result = Convert.ToInt16(Filter.Integer(t));}catch{}
		return result;
	}
	public static string SetReal(decimal v, int p)
	{
		// A new NumberFormatInfo has invariant settings, so output uses "," groups and a "."
		// decimal point whatever the current culture: 1234.5 with p 2 gives "1,234.50".
		NumberFormatInfo nfi = new NumberFormatInfo();
		nfi.NumberDecimalDigits = p;
		return v.ToString("N", nfi);
	}
	public static string SetReal(double v, int p)
	{
		NumberFormatInfo nfi = new NumberFormatInfo();
		nfi.NumberDecimalDigits = p;
		return v.ToString("N", nfi);
	}
	public static string SetReal(float v, int p)
	{
		NumberFormatInfo nfi = new NumberFormatInfo();
		nfi.NumberDecimalDigits = p;
		return v.ToString("N", nfi);
	}
	public static string SetInteger(long v)
	{
		NumberFormatInfo nfi = new NumberFormatInfo();
		nfi.NumberDecimalDigits = 0;
		return v.ToString("N", nfi);
	}
	public static string SetInteger(int v)
	{
		NumberFormatInfo nfi = new NumberFormatInfo();
		nfi.NumberDecimalDigits = 0;
		return v.ToString("N", nfi);
	}
	public static string SetInteger(short v)
	{
		NumberFormatInfo nfi = new NumberFormatInfo();
		nfi.NumberDecimalDigits = 0;
		return v.ToString("N", nfi);
	}
	public static string SetDollar(decimal v, int p)
	{
		string s = SetReal(v, p);
		// Puts the sign before the symbol, giving "-$1,234.50"; "N" output is never empty, so s[0]
		// exists.
		int n = s[0] == '-' ? 1 : 0;
		return s.Insert(n, "$");
	}
	public static string SetDollar(double v, int p)
	{
		string s = SetReal(v, p);
		int n = s[0] == '-' ? 1 : 0;
		return s.Insert(n, "$");
	}
	public static string SetDollar(float v, int p)
	{
		string s = SetReal(v, p);
		int n = s[0] == '-' ? 1 : 0;
		return s.Insert(n, "$");
	}
	public static string SetPercent(decimal v, int p)
	{
		// The value is not scaled, so 0.5 gives "0.50%".
		return SetReal(v, p) + "%";
	}
	public static string SetPercent(double v, int p)
	{
		return SetReal(v, p) + "%";
	}
	public static string SetPercent(float v, int p)
	{
		return SetReal(v, p) + "%";
	}
	public static string SetHex(long v, int d)
	{
		// Negative values print in two's complement at the type's width (-1 as an int is
		// "FFFFFFFF"), and PadLeft widens to d but never shortens.
		return v.ToString("X").PadLeft(d,'0');
	}
	public static string SetHex(int v, int d)
	{
		return v.ToString("X").PadLeft(d,'0');
	}
	public static string SetHex(short v, int d)
	{
		return v.ToString("X").PadLeft(d,'0');
	}
	public static string SetHex(byte v, int d)
	{
		return v.ToString("X").PadLeft(d,'0');
	}
	public static long GetHex(string h)
	{
		long result = 0;
		string s = h.ToUpper();
		string d = "0123456789ABCDEF";
		for(int i = 0, n = s.Length; i < n; i++)
		{
			char c = s[i];
			// Characters that are not hex digits are skipped, so "0x1F" reads as 31, and bits past
			// 64 shift out unchecked.
			int j = d.IndexOf(c);
			if(j != -1)
			{
				result = (result << 4) + j;
			}
		}
		return result;
	}
}
}
