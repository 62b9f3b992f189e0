/*
 * Converts card expiry text to a DateTime and back. Parse reads a month, an optional separator and
 * a year, widens two-digit years and checks the year range, then hands off to Normalize, which
 * pins each expiry to the last day of its month.
 */
using System;

namespace Library
{

public class CreditCardDate
{
	public static DateTime Normalize(DateTime d)
	{
		int year = d.Year;
		int month = d.Month;
		return Normalize(year, month);
	}
	public static DateTime Normalize(int year, int month)
	{
		return new DateTime(year, month, DateTime.DaysInMonth(year, month));
	}
	public static string ToString(DateTime d)
	{
		// The "/" in a custom format string is the culture's date separator.
		return d.ToString("MM/yyyy");
	}
	public static DateTime Parse(string t, int min_year, int max_year)
	{
		// Ticks 0 equals DateTime.MinValue, and it is what every rejected input returns, empty
		// text included.
		DateTime d = new DateTime(0);
		//Parse
		string n1 = string.Empty;
		string n2 = string.Empty;
		string n3 = string.Empty;
		int index = 0;
		bool error = false;
		for(int i = 0, n = t.Length; i < n; i++)
		{
			char c = t[i];
			// A stage that ends falls through to the next stage in the same pass, so the character
			// that stopped it is read again: "07 / 25" gives n1 "07", n2 "/" and n3 "25".
			if(index == 0)
			{
				if(!char.IsWhiteSpace(c) || n1.Length > 0)
				{
					if(char.IsDigit(c))
						n1 += c;
					else
						index++;
				}
			}
			if(index == 1)
			{
				if(!char.IsWhiteSpace(c) || n2.Length > 0)
				{
					if(char.IsDigit(c) || char.IsWhiteSpace(c))
						index++;
					else
						n2 += c;
				}
			}
			if(index == 2)
			{
				if(!char.IsWhiteSpace(c) || n3.Length > 0)
				{
					if(char.IsDigit(c))
						n3 += c;
					else
						index++;
				}
			}
			if(index == 3)
			{
				if(!char.IsWhiteSpace(c))
				{
					error = true;
					break;
				}
			}
		}
		//Check
		if(!error)
		{
			if((index == 2 || index == 3) && n1.Length > 0 && n3.Length > 0)
			{
				if(n2 == "" || n2 == @"\" || n2 == "/" || n2 == "-")
				{
					int month = Convert.ToInt32(n1);
					if(month >= 1 && month <= 12)
					{
						int year = Convert.ToInt32(n3);
						if(year < 100)
						{
							// Two-digit years pivot at 80, so 25 becomes 2025 and 85 becomes 1985.
							if(year < 80)
							{
								year += 2000;
							}
							else
							{
								year += 1900;
							}
						}
						if(year >= min_year && year <= max_year)
						{
							//Assign
							d = Normalize(year, month);
						}
					}
				}
			}
		}
		return d;
	}
}
}
