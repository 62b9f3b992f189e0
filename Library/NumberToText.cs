/*
 * Spells integers in English words and writes decimals as words plus a fraction. Integer peels off
 * millions and thousands by recursion, then hundreds, tens and ones from the word tables.
 */
using System;

namespace Library
{
public class NumberToText
{
	string[] One;
	string[] Ten;
	string Hundred;
	string Thousand;
	string Million;
	public NumberToText()
	{
		One = new string[]{"Zero","One","Two","Three","Four","Five","Six","Seven","Eight","Nine","Ten","Eleven","Twelve","Thirteen","Fourteen","Fifteen","Sixteen","Seventeen","Eighteen","Nineteen"};
		Ten = new string[]{"Zero","Ten","Twenty","Thirty","Forty","Fifty","Sixty","Seventy","Eighty","Ninety"};
		Hundred = "Hundred";
		Thousand = "Thousand";
		Million = "Million";
	}
	public string Integer(int v)
	{
		string s = string.Empty;
		if(v < 0)
		{
			s = "Minus";
			// Splitting off the millions before negating keeps int.MinValue in range: -2147483648
			// gives 2147 million, then 483648.
			if(v / 1000000 != 0)
			{
				s += " " + Integer(-(v / 1000000)) + " " + Million;
			}
			v = -(v % 1000000);
		}
		if(v > 999999)
		{
			s += (s.Length > 0 ? " " : string.Empty) + Integer(v / 1000000) + " " + Million;
			v %= 1000000;
		}
		if(v > 999)
		{
			s += (s.Length > 0 ? " " : string.Empty) + Integer(v / 1000) + " " + Thousand;
			v %= 1000;
		}
		if(v > 99)
		{
			s += (s.Length > 0 ? " " : string.Empty) + One[v / 100] + " " + Hundred;
			v %= 100;
		}
		// Values up to 19 have their own word, so tens words are used only from 20.
		if(v > One.Length - 1)
		{
			s += (s.Length > 0 ? " " : string.Empty) + Ten[v / 10];
			v %= 10;
		}
		if(v > 0 || s.Length == 0)
		{
			s += (s.Length > 0 ? " " : string.Empty) + One[v];
		}
		return s;
	}
	public string Real(decimal v, int p)
	{
		string s = string.Empty;
		// The cast truncates toward zero, so -0.5 gives w = 0 and the sign is added here.
		// Real(12.345m, 2) gives "Twelve and 34/100", with the fraction truncated, not rounded.
		int w = (int)v;
		s += (v < 0 && w == 0 ? "Minus " : string.Empty) + Integer(w);
		if(p > 0)
		{
			decimal d = Math.Abs(v - w);
			decimal r = (decimal)Math.Pow(10, p);
			decimal f = d * r;
			int i = (int)f;
			s += " and " + i.ToString().PadLeft(p, '0') + "/" + r.ToString();
		}
		return s;
	}
	public string Dollar(decimal v, int p)
	{
		return Real(v, p);
	}
	public string Percent(decimal v, int p)
	{
		return Real(v, p);
	}
}
}
