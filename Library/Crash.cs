/*
 * Holds one record of a mismatch between two CRC values for a keyed row of a named table, along
 * with the chosen resolution. It writes its shared fields as tab-indented, CRLF-terminated
 * XML-style elements. Subclasses supply the form, MarkupOut and MarkupIn, and BaseMarkup gives
 * them the common element lines to build on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
//---------------------
//- Plus Code Start
//---------------------

public abstract class Crash
{
public string                   table_name;
public object                   key_data;
public long                     this_crc;
public long                     that_crc;
public CrashModeResolve         mode_resolve;

//-------------------------
public Crash()
    {
    table_name   = String.Empty;
    key_data     = null;
    this_crc     = 0;
    that_crc     = 0;
    mode_resolve = CrashModeResolve.KeepMy;
    }
//-------------------------
public Crash(string table_name, object key_data, long this_crc, long that_crc)
    {
    this.table_name   = table_name;
    this.key_data     = key_data;
    this.this_crc     = this_crc;
    this.that_crc     = that_crc;
    // Both constructors start the resolution at KeepMy until something changes it.
    this.mode_resolve = CrashModeResolve.KeepMy;
    }
//-------------------------
public static string MarkupRoot
    {
    get
        {
        return "Crash";
        }
    }
//-------------------------
public static Color ColorThis = Color.FromArgb(32, 128, 32);
public static Color ColorThat = Color.FromArgb(128, 32, 32);
public virtual void DoForm(Form parent_form, InitFile parent_init, float grow_rate, string description) { }
protected string BaseMarkup()
    {
    string s = String.Empty;

    s = s + "\t" + "<" + "Table" + " " + "Name" + "=" + "\"" + table_name + "\"" + "/>" + "\r\n";
    
    // A null key is written as an empty Key element with no Data attribute, so in markup it
    // differs from a key whose text is empty.
    if (key_data == null)
        {
        s = s + "\t" + "<" + "Key" + "/>" + "\r\n";
        }
    else
        {
        // Key text goes through MyXMLEscape.Out because it lands inside a quoted attribute; the
        // CRCs and the mode are numeric and are written raw.
        s = s + "\t" + "<" + "Key" + " " + "Data" + "=" + "\"" + MyXMLEscape.Out(key_data.ToString()) + "\"" + "/>" + "\r\n";
        }

    s = s + "\t" + "<" + "ThisCRC" + " " + "Data" + "=" + "\"" + this_crc.ToString() + "\"" + "/>" + "\r\n";
    s = s + "\t" + "<" + "ThatCRC" + " " + "Data" + "=" + "\"" + that_crc.ToString() + "\"" + "/>" + "\r\n";
    // The resolution is stored as its integer enum value, not its name.
    s = s + "\t" + "<" + "Resolve" + " " + "Data" + "=" + "\"" + ((int)mode_resolve).ToString() + "\"" + "/>" + "\r\n";

    return s;
    }
//-------------------------
public abstract string MarkupOut();
public abstract void MarkupIn(string t);
//-------------------------
}

//---------------------
//- Plus Code End
//---------------------
}
