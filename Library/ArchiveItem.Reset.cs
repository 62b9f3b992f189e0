using System;

namespace Library
{

/// <summary>
/// The ArchiveItem Class (second part)
/// </summary>
/// <remarks> Support for the ArchivePack Class
/// Reset puts an item back to the state of a new, empty entry.
/// </remarks>
public partial class ArchiveItem
	{

// -- Functions --

	public void Reset (
		)
		{
		// An empty item has no name and CRC 0; its dates are the current time, rounded through
		// "G" like the dates Read takes from a file, so a fresh item compares with stored ones.
		Name = string.Empty;
		DateCreate = System.Convert.ToDateTime (System.DateTime.Now.ToString ("G"));
		DateWrite = DateCreate;
		CRC = 0;
		}
	}
}
