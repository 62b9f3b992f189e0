using System;

namespace Library
{

/// <summary>
/// The ArchiveList Class (second part)
/// </summary>
/// <remarks> Support for the ArchivePack Class
/// Reset empties the archive list: no items, no ID or description.
/// </remarks>
public partial class ArchiveList
	{

// -- Functions --

	public void Reset (
		)
		{
		// MarkupIn and ArchivePack.Make rely on this to drop every earlier item before the list
		// is filled again.
		Items.Clear ();
		ID = string.Empty;
		Description = string.Empty;
		// Dates are rounded through "G" like those the catalog stores.
		DateCreate = System.Convert.ToDateTime (System.DateTime.Now.ToString ("G"));
		DateWrite = DateCreate;
		}
	}
}
