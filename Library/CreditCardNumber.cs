/*
 * Validates, recognises and formats payment card numbers by type code. IsValid checks length,
 * prefix and the Luhn checksum against per-type tables, and AutoType tries the codes from
 * GetTypeCodes in order, keeping the first that passes. Expand groups the digits by type, and
 * Display masks Expand's output.
 */
using System;
using System.Collections;

namespace Library
{
public class CreditCardNumber
{
	public static string[] GetTypeCodes()
	{
		string s = string.Empty;
		s += "VISA" + "\t";
		s += "MASTERCARD" + "\t";
		s += "AMEX" + "\t";
		s += "DINERS" + "\t";
		s += "DISCOVER" + "\t";
		s = s.Trim();
		// Trim removes only the trailing tab, so the split yields the five codes in this order,
		// which AutoType relies on.
		return s.Split('\t');
	}
	public static string GetTypeName(string type_code)
	{
		string s = string.Empty;
		switch(type_code.Trim().ToUpper())
		{
			case "VISA": s = "VISA"; break;
			case "MASTERCARD": s = "MasterCard"; break;
			case "AMEX": s = "American Express"; break;
			case "DINERS": s = "Diners Club"; break;
			case "DISCOVER": s = "Discover"; break;
		}
		// Unknown codes give an empty string, and a null code throws from Trim.
		return s;
	}
	public static bool CanParse(string number)
	{
		bool t = false;
		for(int i = 0; i < number.Length; i++)
		{
			char c = number[i];
			if(!char.IsDigit(c) && !char.IsWhiteSpace(c))
			{
				t = true;
				break;
			}
		}
		return !t;
	}
	public static bool IsValid(string number, string type_code)
	{
		// t marks failure: each failed step sets it and skips the later steps, and an unknown code
		// fails at once.
		bool t = false;
		ArrayList l1 = new ArrayList();
		ArrayList l2 = new ArrayList();
		switch(type_code.Trim().ToUpper())
		{
			case "VISA":
				l1.Add(13);
				l1.Add(16);
				l2.Add("4");
				break;
			case "MASTERCARD":
				l1.Add(16);
				l2.Add("51");
				l2.Add("52");
				l2.Add("53");
				l2.Add("54");
				l2.Add("55");
				break;
			case "AMEX":
				l1.Add(15);
				l2.Add("34");
				l2.Add("37");
				break;
			case "DINERS":
				l1.Add(14);
				l2.Add("300");
				l2.Add("301");
				l2.Add("302");
				l2.Add("303");
				l2.Add("304");
				l2.Add("305");
				l2.Add("36");
				l2.Add("38");
				break;
			case "DISCOVER":
				l1.Add(16);
				l2.Add("6011");
				break;
			default: t = true; break;
		}
		if(!t)
		{
			//Collapse
			string n = string.Empty;
			// Whitespace is dropped, but any other non-digit such as a dash rejects the number,
			// unlike Collapse.
			for(int i = 0; i < number.Length; i++)
			{
				char c = number[i];
				if(char.IsDigit(c))
					n += c;
				else if(!char.IsWhiteSpace(c))
				{
					t = true;
					break;
				}
			}
			//Check Length
			if(!t)
			{
				int i = -1;
				for(int j = 0; j < l1.Count; j++)
				{
					if(n.Length == (int)l1[j])
					{
						i = j;
						break;
					}
				}
				if(i == -1)
				{
					t = true;
				}
				else
				{
					//Check Prefixes
					i = -1;
					for(int j = 0; j < l2.Count; j++)
					{
						if(n.StartsWith((string)l2[j]))
						{
							i = j;
							break;
						}
					}
					if(i == -1)
					{
						t = true;
					}
					else
					{
						//Check Checksum
						int c = 0;
						// Luhn check from the rightmost digit: even positions add as they are, and
						// odd ones are doubled with their digits summed (7 becomes 14, adding
						// 1+4). For 4111111111111111 the sum is 8+14+8 = 30, which passes.
						for(i = 0; i < n.Length; i++)
						{
							int j = n.Length - i - 1;
							char d = n[j];
							int s = d - '0';
							if(i % 2 == 0)
							{
								c += s;
							}
							else
							{
								s *= 2;
								c += s / 10;
								c += s % 10;
							}
						}
						if(c % 10 != 0)
						{
							t = true;
						}
					}
				}
			}
		}
		return !t;
	}
	public static string AutoType(string number)
	{
		string s = string.Empty;
		string[] l = GetTypeCodes();
		for(int i = 0, n = l.Length; i < n; i++)
		{
			string t = l[i];
			if(IsValid(number, t))
			{
				s = t;
				break;
			}
		}
		return s;
	}
	public static string Collapse(string number)
	{
		string s = string.Empty;
		for(int i = 0; i < number.Length; i++)
		{
			char c = number[i];
			if(char.IsDigit(c))
				s += c;
		}
		return s;
	}
	public static string Expand(string number, string type_code)
	{
		string s = Collapse(number);
		// Other lengths stay bare digits, so a 13-digit VISA is never grouped; unknown codes also
		// get bare digits.
		switch(type_code.Trim().ToUpper())
		{
			case "VISA":
				if(s.Length == 16)
					s = s.Substring(0, 4) + " " + s.Substring(4, 4) + " " + s.Substring(8, 4) + " " + s.Substring(12, 4);
				break;
			case "MASTERCARD":
				if(s.Length == 16)
					s = s.Substring(0, 4) + " " + s.Substring(4, 4) + " " + s.Substring(8, 4) + " " + s.Substring(12, 4);
				break;
			case "AMEX":
				if(s.Length == 15)
					s = s.Substring(0, 4) + " " + s.Substring(4, 6) + " " + s.Substring(10, 5);
				break;
			case "DINERS":
				if(s.Length == 14)
					s = s.Substring(0, 4) + " " + s.Substring(4, 6) + " " + s.Substring(10, 4);
				break;
			case "DISCOVER":
				if(s.Length == 16)
					s = s.Substring(0, 4) + " " + s.Substring(4, 4) + " " + s.Substring(8, 4) + " " + s.Substring(12, 4);
				break;
		}
		return s;
	}
	public static string Display(string number, string type_code)
	{
		string s = string.Empty;
		string n = Expand(number, type_code);
		// Digits up to the last space are masked. With no space, only the last four show, and text
		// of four or fewer characters shows unmasked. "4111 1111 1111 1111" becomes "xxxx xxxx
		// xxxx 1111", and an AMEX shows its final five.
		int i = n.LastIndexOf(' ');
		if(i == -1 && n.Length > 4)
			i = n.Length - 4 - 1;
		char c = 'x';
		for(int j = 0, x = n.Length; j < x; j++)
		{
			char r = n[j];
			if(char.IsDigit(r))
			{
				if(j > i)
					s += r;
				else
					s += c;
			}
			else
				s += r;
		}
		return s;
	}
	public static bool IsMatch(string a, string b)
	{
		bool t = false;
		//Collapse
		string n1 = Collapse(a);
		string n2 = Collapse(b);
		//Compare
		if(string.Compare(n1, n2, true) == 0)
			t = true;
		return t;
	}
}
}
