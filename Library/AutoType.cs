/*
 * Guesses a value type for a piece of text, converts text to a value of a named type, and turns
 * values back into text. Test trims blanks, sets a bit for each kind of character it meets, and
 * maps the final bit mask to a type name, calling DateTime.ParseExact to confirm date and time
 * shapes. Data feeds that name, or one the caller gives, into a conversion that yields a typed
 * zero instead of throwing. Text writes numbers with a decimal point and dates in invariant form,
 * so typical output is classified by Test as Decimal or DateTime again.
 */
using System;
using System.Collections;
using System.Globalization;
namespace Library
{
	public class AutoType
	{
		/// <summary>
		/// Returns "String" for empty or all-blank text and whenever the mask matches no case
		/// below; the outer loop only skips leading blanks, since it always breaks after reaching
		/// the first non-blank character.
		/// </summary>
		public static string Test(string text)
		{
			String type = "String";

			int n = text.Length;
			int i = 0;
			while (i < n)
			{
				char c = text[i];
				if (c == '\t' || c == ' ')
				{
					++i;
					continue;
				}

				// Scans back from the end to the last non-blank; it cannot pass i because text[i]
				// is non-blank.
				int j = n;
				do
					c = text[--j];
				while (c == '\t' || c == ' ');

				// Bits: 0x01 other characters such as letters, 0x02 digits, 0x04 and 0x08 a
				// leading plus or minus, 0x10 the first point, 0x20 slash, 0x40 colon, 0x80
				// anything that rules out numbers and dates, 0x100 inner blanks, 0x200 control
				// characters.
				int flags32 = 0;
				int e;
				for (e = i; e <= j; e++)
				{
					c = text[e];
					switch (c)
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
							flags32 |= 0x02;
							break;
						case '+':
							// A sign counts only as the very first character; anywhere else it
							// sets 0x80, so "5-3" gets 0x82 and stays String.
							if (flags32 == 0x00)
								flags32 |= 0x04;
							else
								flags32 |= 0x80;
							break;
						case '-':
							if (flags32 == 0x00)
								flags32 |= 0x08;
							else
								flags32 |= 0x80;
							break;
						case '.':
							// A point is accepted only after nothing, a sign or digits, and only
							// once; "-1.5" goes 0x08, 0x0a, 0x1a, 0x1a and becomes Decimal, while
							// "1.2.3" picks up 0x80.
							if (flags32 == 0x00 || flags32 == 0x02 ||
								flags32 == 0x04 || flags32 == 0x06 ||
								flags32 == 0x08 || flags32 == 0x0a)
								flags32 |= 0x10;
							else
								flags32 |= 0x80;
							break;
						case '/':
							flags32 |= 0x20;
							break;
						case ':':
							flags32 |= 0x40;
							break;
						case '!':
						case '"':
						case '#':
						case '$':
						case '%':
						case '&':
						case '\'':
						case '(':
						case ')':
						case '*':
						case ',':
						case ';':
						case '<':
						case '=':
						case '>':
						case '?':
						case '@':
						case '[':
						case '\\':
						case ']':
						case '^':
						case '_':
						case '{':
						case '|':
						case '}':
						case '~':
							flags32 |= 0x80;
							break;
						case '\t':
						case ' ':
							flags32 |= 0x0100;
							break;
						case '\n':
						case '\v':
						case '\f':
						case '\r':
						case '\x0E':
						case '\x0F':
						case '\x10':
						case '\x11':
						case '\x12':
						case '\x13':
						case '\x14':
						case '\x15':
						case '\x16':
						case '\x17':
						case '\x18':
						case '\x19':
						case '\x1a':
						case '\x1b':
						case '\x1c':
						case '\x1d':
						case '\x1e':
						case '\x1f':
							flags32 |= 0x200;
							break;
						default:
							// Unlisted characters below 32 count as control characters; everything
							// else, including letters and non-ASCII characters, sets 0x01.
							if (c < 32)
								flags32 |= 0x200;
							else
								flags32 |= 0x01;
							break;
					}
				}

				// The mask must match a case exactly, so one stray bit, such as the comma in
				// "1,000" giving 0x82, leaves the type as String.
				switch (flags32)
				{
					case 0x01:
						string s = text.Substring(i, j - i + 1);
						// The comparison ignores case, so "TRUE" and "false" both count as
						// Boolean.
						if (String.Compare(s, Boolean.FalseString, true) == 0 ||
							String.Compare(s, Boolean.TrueString, true) == 0)
							type = "Boolean";
						break;
					// Digits with at most one leading sign, e.g. "+42" gives 0x06.
					case 0x02:
					case 0x06:
					case 0x0a:
						type = "Int64";
						break;
					case 0x12:
					case 0x16:
					case 0x1a:
						type = "Decimal";
						break;

					// Digits and colons only, such as "9:30"; the untrimmed text is tried as a
					// short or long time in en-US and then invariant culture, both tries always
					// run, and either success makes it DateTime.
					case 0x42:
						{
							bool s1 = false;
							try
							{
								DateTime.ParseExact(text, new String[] { "t", "T" },
									new CultureInfo("en-US", false), DateTimeStyles.AllowLeadingWhite |
									DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite);
								s1 = true;
							}
							catch
							{ }
							try
							{
								DateTime.ParseExact(text, new String[] { "t", "T" },
									CultureInfo.InvariantCulture, DateTimeStyles.AllowLeadingWhite |
									DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite);
								s1 = true;
							}
							catch
							{
							}
							if (s1)
								type = "DateTime";
						}
						break;
					// Digits and slashes only; tried as a short date in both cultures.
					case 0x22:
						{
							bool s1 = false;
							try
							{
								DateTime.ParseExact(text, new String[] { "d" },
									new CultureInfo("en-US", false), DateTimeStyles.AllowLeadingWhite |
									DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite);
								s1 = true;
							}
							catch
							{ }
							try
							{
								DateTime.ParseExact(text, new String[] { "d" },
									CultureInfo.InvariantCulture, DateTimeStyles.AllowLeadingWhite |
									DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite);
								s1 = true;
							}
							catch
							{ }
							if (s1)
								type = "DateTime";
						}
						break;
					// Digits, slashes, colons and inner blanks, with 0x163 also allowing letters
					// such as an AM or PM designator; tried against the general date and time
					// patterns.
					case 0x162:
					case 0x163:
						{
							bool s1 = false;
							try
							{
								DateTime.ParseExact(text, new String[] { "g", "G" },
									new CultureInfo("en-US", false), DateTimeStyles.AllowLeadingWhite |
									DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite);
								s1 = true;
							}
							catch
							{ }
							try
							{
								DateTime.ParseExact(text, new String[] { "g", "G" },
									CultureInfo.InvariantCulture, DateTimeStyles.AllowLeadingWhite |
									DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite);
								s1 = true;
							}
							catch
							{ }
							if (s1)
								type = "DateTime";
						}
						break;
				}

				break;
			}

			return type;
		}

		/// <summary>
		/// Classifies the text with Test and converts it to that type.
		/// </summary>
		public static object Data(string text)
		{
			return Data(text, AutoType.Test(text));
		}

		public static object Data(string text, string type)
		{
			// Fills the shared name table on the first call while it is still null; the conversion
			// below switches on the name itself.
			if (TypeCodeCache.TypeCodes == null)
			{
				Hashtable key = new Hashtable(20, 0.5f);
				key.Add("String", 0);
				key.Add("Int16", 1);
				key.Add("Int32", 2);
				key.Add("Int64", 3);
				key.Add("Single", 4);
				key.Add("Double", 5);
				key.Add("Decimal", 6);
				key.Add("Boolean", 7);
				key.Add("DateTime", 8);
				TypeCodeCache.TypeCodes = key;
			}

			object data = null;
			// Unknown names return the text unchanged; each failing conversion yields the type's
			// zero, false, or a DateTime of zero ticks, so callers never see a format or overflow
			// error.
			switch (type)
			{
				default:
					data = text;
					break;
				case "String":
					data = text;
					break;

				// Int16, Int32, Single and Double convert with the current culture; only Decimal
				// and DateTime pass the invariant culture.
				case "Int16":
					try { data = Convert.ToInt16(text); }
					catch { data = (short)0; }
					break;
				case "Int32":
					try { data = Convert.ToInt32(text); }
					catch { data = (int)0; }
					break;
				case "Int64":
					try { data = Convert.ToInt64(text); }
					catch { data = (long)0; }
					break;
				case "Single":
					try { data = Convert.ToSingle(text); }
					catch { data = (float)0; }
					break;
				case "Double":
					try { data = Convert.ToDouble(text); }
					catch { data = (double)0; }
					break;
				case "Decimal":
					// Invariant culture makes the point the decimal separator, matching what Test
					// accepts and Text writes.
					try { data = Convert.ToDecimal(text, CultureInfo.InvariantCulture); }
					catch { data = (decimal)0; }
					break;
				case "Boolean":
					try { data = Convert.ToBoolean(text); }
					catch { data = false; }
					break;
				case "DateTime":
					try { data = Convert.ToDateTime(text, CultureInfo.InvariantCulture); }
					catch { data = new DateTime(0L); }
					break;
			}

			return data;
		}

		public static string Text(object data)
		{
			string text = String.Empty;
			if (data == null)
				return text;

			// Strings pass through; integers, booleans and other types use ToString at the end, so
			// true becomes "True", which Test maps back to Boolean.
			if (data is String)
				text = (string)data;
			else
				if (data is float)
				{
					try
					{
						// Going through decimal gives a short form, and ".0" is added when no
						// point appears: 3.0 becomes "3" then "3.0", which Test reads as Decimal.
						text = Convert.ToDecimal(data).ToString("G", CultureInfo.InvariantCulture);
						if (text.IndexOf('.') == -1)
							text += ".0";
					}
					catch (OverflowException)
					{
						// Values outside decimal range, such as 1e30, fall back to the round-trip
						// format.
						text = ((float)data).ToString("R", CultureInfo.InvariantCulture);
					}
				}
				else
					if (data is double)
					{
						try
						{
							text = Convert.ToDecimal(data).ToString("G", CultureInfo.InvariantCulture);
							if (text.IndexOf('.') == -1)
								text += ".0";
						}
						catch (OverflowException)
						{
							text = ((double)data).ToString("R", CultureInfo.InvariantCulture);
						}
					}
					else
						if (data is decimal)
						{
							text = ((decimal)data).ToString("G", CultureInfo.InvariantCulture);
							if (text.IndexOf('.') == -1)
								text += ".0";
						}
						else
							if (data is DateTime)
							{
								DateTime d = (DateTime)data;
								string f = "G";
								// Midnight values drop the time: invariant "d" gives MM/dd/yyyy,
								// which Test sees as 0x22, while "G" adds the time and yields
								// 0x162.
								if (d.TimeOfDay == TimeSpan.Zero)
									f = "d";
								text = d.ToString(f, CultureInfo.InvariantCulture);
							}
							else
								text = data.ToString();

			return text;
		}
	}
}

/// <summary>
/// Holds the name table built by Data, shared by every caller through a static field.
/// </summary>
internal class TypeCodeCache
{
	internal static System.Collections.Hashtable TypeCodes;
}
