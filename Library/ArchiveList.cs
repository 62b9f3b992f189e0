/*
 * Holds the archive's header fields and its entries as ArchiveItem objects, and converts them to
 * and from markup text. MarkupOut writes one List element with one Item element per entry.
 * MarkupIn parses that text through a callback that uses a MarkupState object to track whether the
 * List element is open. Find and Sort work on entry names, ignoring case.
 */
using System;
using System.Collections;
using System.Text;

namespace Library
{
/// <summary>
/// The ArchiveList Class
/// </summary>
/// <remarks> Support for the ArchivePack Class
/// The ArchiveList class supports handling of the archive list that supports
/// convenient access the archive, to help considerably speed up the Backup
/// process. This complements the ArchivePack function by providing an archive
/// list of the archive contents. The archive list is an extended markup
/// list. It contains file name, creation date, write date, and hash
/// </remarks>
public partial class ArchiveList
	{

// -- Objects --

	public ArrayList Items; // of ArchiveItem

// -- Declarations --

	public string ID;
	public string Description;
	public System.DateTime DateCreate; // archive file time
	public System.DateTime DateWrite;

	private string TagList;
	private string TagItem;

// -- Initialization --

	public ArchiveList (
		)
		{
		TagList = "List";
		TagItem = "Item";
		Items = new ArrayList ();
		Reset ();
		}

// -- Functions --

	public int Find (
		string the_name
		)
		{
		// Linear search that ignores case and returns the index of the first item with a matching
		// Name, or -1 when there is none or the list is empty.
		int i, n, r;
		r = -1;
		n = Items.Count;
		for (i = 0; i < n; i++)
			{
			ArchiveItem a;
			a = (ArchiveItem) Items [i];
			if (string.Compare (the_name, a.Name, true) == 0)
				{
				r = i;
				break;
				}
			}
		return r;
		}

	public void Sort (
		)
		{
		// Bubble sort: each outer pass moves the greatest remaining name to position i, so the
		// inner loop stops one place earlier each time; lists of 0 or 1 items are left unchanged.
		int i, j;
		for (i = Items.Count - 1; i > 0; i--)
			for (j = 0; j < i; j ++)
				{
				ArchiveItem x = (ArchiveItem) Items [j];
				ArchiveItem y = (ArchiveItem) Items [j + 1];
				string a = x.Name;
				string b = y.Name;
				// Names without a backslash are compared with a leading null character added; only
				// the local copies change, never the stored Name.
				if (!(a.IndexOf('\\') >= 0))
					{
					a = '\0' + a;
					}
				if (!(b.IndexOf('\\') >= 0))
					{
					b = '\0' + b;
					}
				if (string.Compare (a, b, true) > 0)
					{
					Items [j] = y;
					Items [j + 1] = x;
					}
				}
		}

// -- Markup --

	const string TagID = "ID";
	const string TagDescription = "Description";
	const string TagDateCreate = "DateCreate";
	const string TagDateWrite = "DateWrite";
	const string TagName = "Name";
	const string TagCRC = "CRC";

	public string MarkupOut (
		)
		{
		// Dates are written with the "G" format and the CRC in decimal, unlike the hex entry name
		// from GetName; each element ends with CRLF and items are tab-indented.
		string r = string.Empty;
		int i, n;
		r += "<" + TagList +
			" " + TagID + "=" + '"' + MyXMLEscape.Out (ID) + '"'
			+ " " + TagDescription + "=" + '"' + MyXMLEscape.Out (Description) + '"'
			+ " " + TagDateCreate + "=" + '"' + MyXMLEscape.Out (DateCreate.ToString ("G")) + '"'
			+ " " + TagDateWrite + "=" + '"' + MyXMLEscape.Out (DateWrite.ToString ("G")) + '"'
			+ " " + ">" + "\r\n";
		n = Items.Count;
		for (i = 0; i < n; i++)
			{
			ArchiveItem a = (ArchiveItem) Items [i];
			r += "\t"
				+ "<" + TagItem
				+ " " + TagName + "=" + '"' + MyXMLEscape.Out (a.Name) + '"'
				+ " " + TagDateCreate + "=" + '"' + MyXMLEscape.Out (a.DateCreate.ToString ("G")) + '"'
				+ " " + TagDateWrite + "=" + '"' + MyXMLEscape.Out (a.DateWrite.ToString ("G")) + '"'
				+ " " + TagCRC + "=" + '"' + MyXMLEscape.Out (a.CRC.ToString ()) + '"'
				+ " " + "/>" + "\r\n";
			}
		r += "</" + TagList + ">" + "\r\n";
		return r;
		}

	public void MarkupIn (
		string text
		)
		{
		Reset ();
		MyXML markup = new MyXML ();
		markup.FileText (text);
		// The parser calls MarkupItem for each item found, sharing one MarkupState so the callback
		// knows whether it is inside the List element.
		markup.Parse (new EventMyXMLItem (MarkupItem), new MarkupState ());
		}

	protected class MarkupState
		{
		public bool open;
		public MarkupState ()
			{
			open = false;
			}
		}

	private void MarkupItem (
		object user,
		object item
		)
		{
		try
			{
			// Outside the list, only a List start tag is accepted; inside it, only Item empty tags
			// and a stop tag. Anything else throws, and every error is rethrown with a "Markup
			// error" prefix. A stop tag closes the state, so a later List start tag would be
			// accepted again and overwrite the header.
			MarkupState state = (MarkupState) user;
			if (state.open)
				{
				if (item is MyXMLTagEmpty)
					{
					MyXMLTagEmpty emptytag = (MyXMLTagEmpty) item;
					if (string.Compare (emptytag.name, TagItem, true) == 0)
						{
						ArchiveItem a = new ArchiveItem ();
						// Missing attributes fall back to defaults: an empty name, the current
						// time for both dates, and 0 for the CRC.
						a.Name = emptytag.list.Get (TagName, string.Empty, "String").GetString ().Trim ();
						a.DateCreate = emptytag.list.Get (TagDateCreate, System.DateTime.Now.ToString ("G"), "DateTime").GetDateTime ();
						a.DateWrite = emptytag.list.Get (TagDateWrite, System.DateTime.Now.ToString ("G"), "DateTime").GetDateTime ();
						a.CRC = emptytag.list.Get (TagCRC, "0", "Int64").GetInt64 ();
						Items.Add (a);
						}
					else
						{
						throw new Exception ("Unexpected data");
						}
					}
				else if (item is MyXMLTagStop)
					{
					state.open = false;
					}
				else
					{
					throw new Exception ("Unexpected data");
					}
				}
			else // closed
				{
				if (item is MyXMLTagStart)
					{
					MyXMLTagStart starttag = (MyXMLTagStart) item;
					string name = starttag.name;
					if (string.Compare (name, TagList, true) == 0)
						{
						ID = starttag.list.Get (TagID, string.Empty, "String").GetString ().Trim ();
						Description = starttag.list.Get (TagDescription, string.Empty, "String").GetString ().Trim ();
						DateCreate = starttag.list.Get (TagDateCreate, System.DateTime.Now.ToString ("G"), "DateTime").GetDateTime ();
						DateWrite = starttag.list.Get (TagDateWrite, System.DateTime.Now.ToString ("G"), "DateTime").GetDateTime ();
						state.open = true;
						}
					else
						{
						throw new Exception ("Unexpected data");
						}
					}
				else // not tag start
					{
					throw new Exception ("Unexpected data");
					}
				}
			}
		catch (Exception e)
			{
			throw new Exception ("Library.ArchiveList - Markup error {" + e.Message + "}");
			}
		}
	}
}
