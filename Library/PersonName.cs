using System;

namespace Library
{

/// <summary>
/// Joins the parts of a person's name for display. Each part is trimmed and an empty part is
/// left out with its separator, so no double blanks or stray commas appear.
/// </summary>
public class PersonName
{
	/// <summary>
	/// "First Middle Last", e.g. "John Q Public".
	/// </summary>
	public static string NameFull(string name_first, string name_middle, string name_last)
	{
		string result = Given(name_first, name_middle);
		string last = Part(name_last);
		if(last.Length > 0)
		{
			if(result.Length > 0)
				result += " ";
			result += last;
		}
		return result;
	}

	/// <summary>
	/// "Last, First Middle", e.g. "Public, John Q", for lists sorted by family name; without a
	/// last name it is "First Middle", without the others just "Last".
	/// </summary>
	public static string NameFullReverse(string name_first, string name_middle, string name_last)
	{
		string result = Part(name_last);
		string given = Given(name_first, name_middle);
		if(given.Length > 0)
		{
			if(result.Length > 0)
				result += ", ";
			result += given;
		}
		return result;
	}

	private static string Given(string name_first, string name_middle)
	{
		string result = Part(name_first);
		string middle = Part(name_middle);
		if(middle.Length > 0)
		{
			if(result.Length > 0)
				result += " ";
			result += middle;
		}
		return result;
	}

	private static string Part(string name)
	{
		return (name == null) ? string.Empty : name.Trim();
	}
}

}
