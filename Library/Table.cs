/*
 * Holds an ordered set of Field objects for one named table, found by index or by case-insensitive
 * name. It moves their values between the fields, XML-style markup and rows of a DataTable. Fields
 * are added directly or built from markup tags whose Type attribute picks the Field subclass, and
 * BaseMarkup writes either current data or the schema back in that same tag form. DataIn,
 * DataInAuto and DataOut copy row values through each field's MyStore, and DataCRC hashes the
 * concatenated stored values. Subclasses supply the keys, SQL conditions and row operations,
 * several of which return a Crash.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Text;
using System.Collections;
using Library;

namespace Library
{
//---------------------
//- Plus Code Start
//---------------------

public abstract class Table
{
    protected string        my_name;
    /// <summary>
    /// Fields in insertion order; a field's position here is the index stored in field_hash.
    /// </summary>
    protected ArrayList     field_array;
    /// <summary>
    /// Maps each upper-cased field name to its index in field_array.
    /// </summary>
    protected Hashtable     field_hash;
    /// <summary>
    /// A free slot for the caller; nothing here reads it.
    /// </summary>
    public    object        Tag;

//-------------------------
public Table()
    {
    my_name     = String.Empty;
    field_array = new ArrayList();
    field_hash  = new Hashtable();
    Tag = null;
    }
//-------------------------
public Table(string my_name)
    {
    this.my_name = my_name;
    field_array  = new ArrayList();
    field_hash   = new Hashtable();
    Tag = null;
    }
//-------------------------
public static string MarkupRoot
    {
    get
        {
        return "Table";
        }
    }
//-------------------------
public string MyName
    {
    get
        {
        return my_name;
        }
    }
//-------------------------
public virtual string Schema
    {
    get
        {
        // The base returns only the statement head with the table name.
        return
            "CREATE" + " " +
            "TABLE" + " " +
            my_name;
        }
    }
//-------------------------
public int FieldCount
    {
    get
        {
        return field_array.Count;
        }
    }
//-------------------------
public void FieldClear()
    {
    // Both collections are cleared together; otherwise names would point at indices that no longer
    // exist.
    field_array.Clear();
    field_hash.Clear();
    }
//-------------------------
public int FieldAdd(Field f)
    {
    // The name goes into the hash first. Hashtable.Add throws on a duplicate key, so adding "id"
    // after "ID" fails before the array changes.
    field_hash.Add(f.MyName.ToUpper(), field_array.Count);

    // ArrayList.Add returns the new position, which equals the count recorded in the hash just
    // above.
    return field_array.Add(f);
    }
//-------------------------
protected int FieldAdd(MyXMLTagEmpty tag)
    {
    Field f = null;

    // get any field default

    MyXMLAtt a;

    object d = null;

    // Find returns null when the attribute is absent, which leaves the default null.
    a = tag.list.Find("Default");

    if (a != null)
        d = a.data;

    // create the requested field

    string type = tag.list.Get("Type", String.Empty, "String").GetString();

    // The type is trimmed and upper-cased, so " integer" and "Integer" both select FieldInteger.
    switch (type.Trim().ToUpper())
        {
        case "TEXT":
            f = new FieldText(tag.name, d);
            break;

        case "STRING":
            int length = tag.list.Get("Length", "0", "Integer").GetInt32();
            f = new FieldString(tag.name, length, d);
            break;

        case "INTEGER":
            // Without Min or Max attributes the bounds are the full long range, which BaseMarkup
            // recognizes and leaves out on output.
            long l1 = long.MinValue;
            long l2 = long.MaxValue;

            a = tag.list.Find("Min");

            if (a != null)
                l1 = a.GetInt64();

            a = tag.list.Find("Max");

            if (a != null)
                l2 = a.GetInt64();

            f = new FieldInteger(tag.name, l1, l2, d);
            break;

        case "DECIMAL":
            int precision = tag.list.Get("Precision", "0", "Integer").GetInt32();
            int scale = tag.list.Get("Scale", "0", "Integer").GetInt32();
            // All mantissa bits set with scale zero give the largest-magnitude negative and
            // positive decimals, mirroring the long extremes above. BaseMarkup compares against
            // the same two values.
            decimal m1 = new Decimal((int)(-1), (int)(-1), (int)(-1), true, (byte)(0));
            decimal m2 = new Decimal((int)(-1), (int)(-1), (int)(-1), false, (byte)(0));

            a = tag.list.Find("Min");

            if (a != null)
                m1 = a.GetDecimal();

            a = tag.list.Find("Max");

            if (a != null)
                m2 = a.GetDecimal();

            f = new FieldDecimal(tag.name, precision, scale, m1, m2, d);
            break;

        case "DATETIME":
            f = new FieldDateTime(tag.name, d);
            break;

        case "BOOLEAN":
            f = new FieldBoolean(tag.name, d);
            break;

        case "IDENTITY":
            // An identity field carrying a Default attribute is rejected, with the field's name in
            // the message.
            if (d != null)
                throw new Exception(
                    "Library." + "Table" + " - " +
                    "Cannot set default for" + " " +
                    "read-only field" + " " +
                    "\"" + tag.name + "\""
                    );

            f = new FieldIdentity(tag.name);
            break;

        default:
            // An unrecognized type aborts the add before any field is created or stored.
            throw new Exception(
                "Library." + "Table" + " - " +
                "Markup error" + " " +
                "{" +
                "Unknown field type" + " " +
                "\"" + type + "\"" +
                "}"
                );

        }

    return FieldAdd(f);
    }
//-------------------------
public bool FieldTest(string n)
    {
    bool r = false;

    // The Hashtable indexer returns null for a missing key, so this is a case-insensitive
    // existence test.
    if (field_hash[n.ToUpper()] != null)
        r = true;

    return r;
    }
//-------------------------
public Field FieldGet(string n)
    {
    object o = field_hash[n.ToUpper()];

    if (o == null)
        throw new Exception(
            "Library." + "Table" + " - " +
            "Field name" + " " +
            "\"" + n + "\"" + " " +
            "not found"
            );

    // The hash holds a boxed int index, which is unboxed here to find the field.
    return (Field)(field_array[(int)o]);
    }
//-------------------------
public Field FieldGet(int i)
    {
    int l = 0;
    int u = field_array.Count - 1;

    // Valid indices run from 0 to FieldCount - 1, so an empty table rejects every index.
    if (i < l || i > u)
        throw new Exception(
            "Library." + "Table" + " - " +
            "Invalid field index"
            );

    return (Field)(field_array[i]);
    }
//-------------------------
public Field this[string n]
    {
    get
        {
        return FieldGet(n);
        }
    }
//-------------------------
public Field this[int i]
    {
    get
        {
        return FieldGet(i);
        }
    }
//-------------------------
public virtual void AllFields(ArrayList a)
    {
    // Appends this table's fields to the caller's list without clearing the list first.
    foreach (Field f in field_array)
        a.Add(f);
    }
//-------------------------
public static long GetCRC32(string t)
    {
    // Hashes the UTF-8 bytes of the text, calling Start, DoData and Stop in that order before CRC
    // is read.
    CRC32 crc = new CRC32();

    crc.Start();
    crc.DoData((new UTF8Encoding()).GetBytes(t));
    crc.Stop();

    return crc.CRC;
    }
//-------------------------
protected string BaseMarkup(TableModeMarkup m)
    {
    string s = String.Empty;
    int n = field_array.Count;

    for (int i = 0; i < n; i++)
        {
        Field f = (Field)field_array[i];

        // Data mode writes current values; Schema mode writes the tag form that
        // FieldAdd(MyXMLTagEmpty) reads back.
        switch (m)
            {
            case TableModeMarkup.Data:
                // A null value becomes an empty element with no Data attribute, keeping null
                // distinct from an empty string.
                if (f.MyData == null)
                    {
                    s = s + "\t" + "<" + f.MyName + "/>" + "\r\n";
                    }
                else if (f is FieldText)
                    {
                    // Text values are Base64-encoded from UTF-8 and placed in the element body
                    // with an empty Data attribute, so line breaks and markup characters survive
                    // without escaping.
                    s = s + "\t" + "<" + f.MyName + " " + "Data=" + "\"" + "\"" + ">" + "\r\n";
                    s = s + Convert.ToBase64String((new UTF8Encoding()).GetBytes(f.MyData.ToString()));
                    s = s + "\r\n";
                    s = s + "\t" + "<" + "/" + f.MyName + ">" + "\r\n";

                    }
                else
                    {
                    // Other types write their ToString form escaped into the Data attribute; a
                    // boolean, for example, writes True or False.
                    s = s + "\t" + "<" + f.MyName + " " + "Data=" + "\"" + MyXMLEscape.Out(f.MyData.ToString()) + "\"" + "/>" + "\r\n";

                    }

                break;

            case TableModeMarkup.Schema:
                string d = String.Empty;

                // Read-only fields never get a Default attribute, in line with FieldAdd rejecting
                // one for identity fields.
                if (f.ReadOnly == false)
                    {
                    if (f.MyDefault != null)
                        d = d + " " + "Default" + "=" + "\"" + MyXMLEscape.Out(f.MyDefault.ToString()) + "\"";
                    }

                // The type tests are separate, but only one matches a given field because each
                // shown subclass derives directly from Field.
                if (f is FieldText)
                    {
                    FieldText ft = (FieldText)f;

                    s =
                        s +
                        "\t" + "<" + ft.MyName + " " +
                        "Type" + "=" + "\"" + "Text" + "\"" +
                        d +
                        "/" + ">" + "\r\n";
                    }

                if (f is FieldString)
                    {
                    FieldString fs = (FieldString)f;

                    s =
                        s +
                        "\t" + "<" + fs.MyName + " " +
                        "Type" + "=" + "\"" + "String" + "\"" + " " +
                        "Length" + "=" + "\"" + fs.MaxLength.ToString() + "\"" +
                        d +
                        "/" + ">" + "\r\n";
                    }

                if (f is FieldInteger)
                    {
                    FieldInteger fi = (FieldInteger)f;

                    string x = String.Empty;

                    // Bounds equal to the full long range are left out, so reading the markup back
                    // restores the same unbounded field.
                    if (fi.MinValue != long.MinValue)
                        x = x + " " + "Min" + "=" + "\"" + fi.MinValue.ToString() + "\"";

                    if (fi.MaxValue != long.MaxValue)
                        x = x + " " + "Max" + "=" + "\"" + fi.MaxValue.ToString() + "\"";

                    s =
                        s +
                        "\t" + "<" + fi.MyName + " " +
                        "Type" + "=" + "\"" + "Integer" + "\"" +
                        x + d +
                        "/" + ">" + "\r\n";
                    }

                if (f is FieldDecimal)
                    {
                    FieldDecimal fd = (FieldDecimal)f;

                    string x = String.Empty;
                    // The same extreme decimals built in FieldAdd decide whether Min and Max are
                    // written.
                    if (fd.MinValue != new Decimal((int)(-1), (int)(-1), (int)(-1), true, (byte)(0)))
                        x = x + " " + "Min" + "=" + "\"" + fd.MinValue.ToString() + "\"";

                    if (fd.MaxValue != new Decimal((int)(-1), (int)(-1), (int)(-1), false, (byte)(0)))
                        x = x + " " + "Max" + "=" + "\"" + fd.MaxValue.ToString() + "\"";

                    s =
                        s +
                        "\t" + "<" + fd.MyName + " " +
                        "Type" + "=" + "\"" + "Decimal" + "\"" + " " +
                        "Precision" + "=" + "\"" + fd.ThePrecision.ToString() + "\"" + " " +
                        "Scale" + "=" + "\"" + fd.TheScale.ToString() + "\"" +
                        x + d +
                        "/" + ">" + "\r\n";
                    }

                if (f is FieldDateTime)
                    {
                    FieldDateTime fdt = (FieldDateTime)f;

                    s =
                        s +
                        "\t" + "<" + fdt.MyName + " " +
                        "Type" + "=" + "\"" + "DateTime" + "\"" +
                        d +
                        "/" + ">" + "\r\n";
                    }

                if (f is FieldBoolean)
                    {
                    FieldBoolean fb = (FieldBoolean)f;

                    s =
                        s +
                        "\t" + "<" + fb.MyName + " " +
                        "Type" + "=" + "\"" + "Boolean" + "\"" +
                        d +
                        "/" + ">" + "\r\n";
                    }

                if (f is FieldIdentity)
                    {
                    FieldIdentity fid = (FieldIdentity)f;

                    s =
                        s +
                        "\t" + "<" + fid.MyName + " " +
                        "Type" + "=" + "\"" + "Identity" + "\"" +
                        d +
                        "/" + ">" + "\r\n";
                    }

                break;

            }
        }

    return s;
    }
//-------------------------
protected void DataClone(Table t, bool has_data)
    {
    int n = field_array.Count;

    for (int i = 0; i < n; i++)
        {
        // Clones are added in the same order, so field indices match between the two tables. t
        // must not already hold these names, or FieldAdd throws.
        t.FieldAdd(((Field)field_array[i]).Clone(has_data));
        }
    }
//-------------------------
protected void DataIn(DataTable table, int r)
    {
    int n = field_array.Count;

    for (int i = 0; i < n; i++)
        {
        Field f = (Field)field_array[i];

        // Columns are looked up by field name, and each value passes through ObjectIn and then
        // MyStore. So DBNull becomes null and a boolean column's integer becomes a bool.
        f.MyStore = Field.ObjectIn(table.Rows[r][f.MyName]);
        }
    }
//-------------------------
protected void DataInAuto(DataTable table, int r)
    {
    int n = field_array.Count;

    for (int i = 0; i < n; i++)
        {
        Field f = (Field)field_array[i];

        // Only read-only fields are refreshed from the row; all other field values stay as they
        // are.
        if (f.ReadOnly)
            f.MyStore = Field.ObjectIn(table.Rows[r][f.MyName]);
        }
    }
//-------------------------
protected void DataOut(DataTable table, int r)
    {
    int n = field_array.Count;

    for (int i = 0; i < n; i++)
        {
        Field f = (Field)field_array[i];

        // Read-only fields flow from the row into the field while all others flow from the field
        // into the row, so this method never writes identity values to the DataTable.
        if (f.ReadOnly)
            f.MyStore = Field.ObjectIn(table.Rows[r][f.MyName]);
        else
            table.Rows[r][f.MyName] = Field.ObjectOut(f.MyStore);
        }
    }
//-------------------------
protected long DataCRC()
    {
    string s = String.Empty;
    int n = field_array.Count;

    for (int i = 0; i < n; i++)
        {
        Field f = (Field)field_array[i];

        // Stored forms are joined in field order with no separator, so a true boolean contributes
        // "1" and a null contributes nothing.
        s = s + Field.ObjectText(f.MyStore);
        }

    return GetCRC32(s);
    }
//-------------------------
public abstract long                MyCRC                   { get; }
/// <summary>
/// Key and condition text for SQL statements are left to each concrete table.
/// </summary>
public abstract string              PrimaryKey              { get; }
public abstract string              WhereNew                { get; }
public abstract string              WhereThis               { get; }
public abstract string              WhereAll                { get; }
public abstract string              Defaults                { get; }
public abstract string              MarkupOut               (TableModeMarkup m);
public abstract void                MarkupIn                (TableModeMarkup m, string t);
public abstract Table               Clone                   (bool has_data);
public abstract void                New                     ();
public abstract void                Insert                  (DataTable table, int r, object context);
/// <summary>
/// Delete, Undelete, Write, Update, Sync and Copy return a Crash, and all of them except Sync also
/// take a crc_replace value alongside the row.
/// </summary>
public abstract Crash               Delete                  (DataTable table, int r, object context, long crc_replace);
public abstract Crash               Undelete                (DataTable table, int r, object context, long crc_replace);
public abstract void                Read                    (DataTable table, int r);
public abstract Crash               Write                   (DataTable table, int r, object context, long crc_replace);
public abstract Crash               Update                  (DataTable table, int r, object context, long crc_replace);
public abstract void                Log                     (DataTable table, int r, object context);
public abstract Crash               Sync                    (DataTable table, int r);
public abstract Crash               Copy                    (DataTable table, int r, long crc_replace);
//-------------------------
}

//---------------------
//- Plus Code End
//---------------------
}
