/*
 * Describes and checks the card security code for each card type code: a label, its long name, a
 * digits-and-length test and a masked display.
 */
using System;

namespace Library
{
public class CreditCardSecurity
{
	public static string GetType(string type_code)
	{
		string s = string.Empty;
		switch(type_code.Trim().ToUpper())
		{
			case "VISA": s = "CVV2"; break;
			case "MASTERCARD": s = "CVC2"; break;
			case "AMEX": s = "CID"; break;
			case "DINERS": s = "CVV2"; break;
			case "DISCOVER": s = "CID"; break;
		}
		return s;
	}
	public static string GetName(string type_code)
	{
		string s = string.Empty;
		switch(type_code.Trim().ToUpper())
		{
			case "VISA": s = "Card Verification Value"; break;
			case "MASTERCARD": s = "Card Validation Code"; break;
			case "AMEX": s = "Card Identification Number"; break;
			case "DINERS": s = "Card Verification Value"; break;
			case "DISCOVER": s = "Card Identification Number"; break;
		}
		return s;
	}
	public static bool CanParse(string security)
	{
		// Unlike the card number check, whitespace is rejected here; empty text counts as
		// parsable.
		bool t = false;
		for(int i = 0; i < security.Length; i++)
		{
			char c = security[i];
			if(!char.IsDigit(c))
			{
				t = true;
				break;
			}
		}
		return !t;
	}
	public static bool IsValid(string security, string type_code)
	{
		bool t = false;
		int n = 0;
		// AMEX codes take four digits and the others three, and an unknown code fails.
		switch(type_code.Trim().ToUpper())
		{
			case "VISA":		n = 3; break;
			case "MASTERCARD":	n = 3; break;
			case "AMEX":		n = 4; break;
			case "DINERS":		n = 3; break;
			case "DISCOVER":	n = 3; break;
			default: t = true; break;
		}
		if(!t)
		{
			//Chek each character
			int i;
			for(i = 0; i < security.Length; i++)
			{
				char c = security[i];
				if(!char.IsDigit(c))
				{
					t = true;
					break;
				}
			}
			//Check length
			if(!t && security.Length != n)
			{
				t = true;
			}
		}
		return !t;
	}
	public static string Display(string security)
	{
		string s = string.Empty;
		int n = security.Length;
		if(n > 0)
		{
			char c = 'x';
			// One x per character, so the mask shows the code's length but none of its digits.
			s = new string(c, n);
		}
		return s;
	}
}
}
