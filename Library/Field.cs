/*
 * Models a typed column value that keeps a name, a current value and a default, and passes
 * assignments through the subclass's Import so the value takes the subclass's own .NET type or is
 * null. Subclasses differ in how Import converts and clamps input, in the SQL type text from
 * Schema, in how Compare orders values and in which DataColumn types Valid reports. MyStore is the
 * form exchanged with a database. ObjectIn and ObjectOut translate between DBNull and null on that
 * path, and the Get methods read the value back as a chosen type.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Library;

namespace Library
{
//---------------------
//- Plus Code Start
//---------------------

public abstract class Field
{
    protected string my_name;
    /// <summary>
    /// The current value, already converted by Import when set through MyData; null means no value.
    /// </summary>
    protected object my_data;
    /// <summary>
    /// The default value, also passed through Import when set through MyDefault.
    /// </summary>
    protected object my_default;

//-------------------------
public Field()
    {
    my_name    = String.Empty;
    my_data    = null;
    my_default = null;
    }
//-------------------------
public Field(string my_name)
    {
    this.my_name = my_name;
    my_data      = null;
    my_default   = null;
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
public virtual object MyData
    {
    get
        {
        return my_data;
        }
    set
        {
        // Each assignment is normalized by the subclass, so a FieldInteger given the text "42"
        // stores the long 42.
        my_data = Import(value);
        }
    }
//-------------------------
public virtual object MyStore
    {
    get
        {
        // The storage view used by the table's row transfer; here it equals MyData, and
        // FieldBoolean overrides it to exchange integers.
        return MyData;
        }
    set
        {
        MyData = value;
        }
    }
//-------------------------
public virtual object MyDefault
    {
    get
        {
        return my_default;
        }
    set
        {
        my_default = Import(value);
        }
    }
//-------------------------
public object Known
    {
    get
        {
        // Returns what Import makes of an empty string. Because Import swallows the failed
        // conversions, that gives "" for text, 0 (then clamped into range) for integer, decimal
        // and identity, false for boolean and today's date for date-time.
        return Import(String.Empty);
        }
    }
//-------------------------
public virtual bool ReadOnly
    {
    get
        {
        // Among the shown classes only FieldIdentity overrides this to true; Table's DataOut then
        // reads such fields from rows instead of writing them.
        return false;
        }
    }
//-------------------------
public static object ObjectIn(object o)    // from database to field
    {
    // Turns a database null into a plain null, so a null column reaches the field as null.
    if (o is DBNull)
        o = null;

    return o;
    }
//-------------------------
public static object ObjectOut(object o)    // from field to database
    {
    // The reverse of ObjectIn: a null field value is written to the row as DBNull.Value.
    if (o == null)
        o = DBNull.Value;

    return o;
    }
//-------------------------
public static string ObjectText(object o)
    {
    string t = String.Empty;

    // A null value gives an empty string rather than throwing, so callers can concatenate the
    // result directly.
    if (o != null)
        t = o.ToString();

    return t;
    }
//-------------------------
public string GetString()
    {
    string v = String.Empty;

    // A failed conversion is swallowed and the empty starting value is returned.
    try { v = Convert.ToString(my_data); } catch { }

    return v;
    }
//-------------------------
public short GetInt16()
    {
    short v = 0;

    // Each typed getter works the same way: a value that cannot be converted, or that overflows
    // the target type, leaves the zero default. For example, a stored long 70000 read through
    // GetInt16 returns 0.
    try { v = Convert.ToInt16(my_data); } catch { }

    return v;
    }
//-------------------------
public int GetInt32()
    {
    int v = 0;

    try { v = Convert.ToInt32(my_data); } catch { }

    return v;
    }
//-------------------------
public long GetInt64()
    {
    long v = 0;

    try { v = Convert.ToInt64(my_data); } catch { }

    return v;
    }
//-------------------------
public float GetSingle()
    {
    float v = 0;

    try { v = Convert.ToSingle(my_data); } catch { }

    return v;
    }
//-------------------------
public double GetDouble()
    {
    double v = 0;

    try { v = Convert.ToDouble(my_data); } catch { }

    return v;
    }
//-------------------------
public decimal GetDecimal()
    {
    decimal v = 0;

    try { v = Convert.ToDecimal(my_data); } catch { }

    return v;
    }
//-------------------------
public bool GetBoolean()
    {
    bool v = false;

    try { v = Convert.ToBoolean(my_data); } catch { }

    return v;
    }
//-------------------------
public DateTime GetDateTime()
    {
    // new DateTime(0) is the earliest representable moment; it is returned when the value is not a
    // date.
    DateTime v = new DateTime(0);

    try { v = Convert.ToDateTime(my_data); } catch { }

    return v;
    }
//-------------------------
public abstract string  Schema                    { get; }
public abstract Field   Clone(bool has_data);
public abstract int     Compare(object d, bool reverse);
public abstract bool    Valid(DataColumn column);
/// <summary>
/// In every subclass here, a null input yields null and any other input yields a value of the
/// subclass type, with conversion errors swallowed.
/// </summary>
protected abstract object Import(object o);
//-------------------------
}

//-------------------------

public class FieldText : Field
{
//-------------------------
public FieldText(string my_name)
    {
    // The base constructor runs first and leaves both the value and the default null.
    this.my_name = my_name;
    }
//-------------------------
public FieldText(string my_name, object my_default)
    {
    this.my_name = my_name;
    // The default is set before the data so both go through Import and start out equal.
    MyDefault    = my_default;
    MyData       = my_default;
    }
//-------------------------
public override string Schema
    {
    get
        {
        return "NTEXT";
        }
    }
//-------------------------
public override Field Clone(bool has_data)
    {
    // The constructor copies the default into the clone's value. When has_data is true, the
    // current value then replaces it directly, skipping Import because it is already normalized.
    FieldText f = new FieldText(my_name, my_default);

    if (has_data)
        {
        f.my_data = my_data;
        }

    return f;
    }
//-------------------------
public override int Compare(object d, bool reverse)
    {
    int c = 0;

    // Null orders below any value and two nulls are equal; reverse then flips the sign. For
    // example, null against "a" gives -1, or 1 when reversed.
    if (my_data != null)
        {
        if (d != null)
            {
            // The comparison ignores case; the cast relies on Import storing strings.
            c = String.Compare((string)my_data, Convert.ToString(d), true);
            }
        else
            {
            c = 1;
            }
        }
    else
        {
        if (d != null)
            {
            c = -1;
            }
        }

    if (reverse)
        c *= -1;

    return c;
    }
//-------------------------
public override bool Valid(DataColumn column)
    {
    bool v = true;

    // The result starts true and becomes false only for a string column whose MaxLength exceeds
    // 255. Every other column, including a string column with the unset MaxLength of -1, returns
    // true.
    switch (column.DataType.ToString())
        {
        case "System.String":
            if (column.MaxLength > 255)
                v = false;

            break;
        }

    return v;
    }
//-------------------------
protected override object Import(object o)
    {
    object o2 = null;

    if (o != null)
        {
        string s = String.Empty;

        // A failed conversion leaves the empty string, so a non-null input never becomes null.
        try { s = Convert.ToString(o); } catch { }

        o2 = s;
        }

    return o2;
    }
//-------------------------
}

//-------------------------

public class FieldString : Field
{
    /// <summary>
    /// The maximum character count, used for the NVARCHAR size and for truncation in Import.
    /// </summary>
    private int length;

//-------------------------
public FieldString(string my_name, int length)
    {
    this.my_name = my_name;
    this.length  = length;
    }
//-------------------------
public FieldString(string my_name, int length, object my_default)
    {
    this.my_name = my_name;
    this.length  = length;
    MyDefault    = my_default;
    MyData       = my_default;
    }
//-------------------------
public override string Schema
    {
    get
        {
        return "NVARCHAR(" + length.ToString() + ")";
        }
    }
//-------------------------
public int MaxLength
    {
    get
        {
        return length;
        }
    }
//-------------------------
public override Field Clone(bool has_data)
    {
    FieldString f = new FieldString(my_name, length, my_default);

    if (has_data)
        {
        f.my_data = my_data;
        }

    return f;
    }
//-------------------------
public override int Compare(object d, bool reverse)
    {
    int c = 0;

    if (my_data != null)
        {
        if (d != null)
            {
            // Same ordering as FieldText: case-insensitive, with nulls first.
            c = String.Compare((string)my_data, Convert.ToString(d), true);
            }
        else
            {
            c = 1;
            }
        }
    else
        {
        if (d != null)
            {
            c = -1;
            }
        }

    if (reverse)
        c *= -1;

    return c;
    }
//-------------------------
public override bool Valid(DataColumn column)
    {
    bool v = true;

    switch (column.DataType.ToString())
        {
        case "System.String":
            // Returns false only for a string column whose MaxLength equals this field's length.
            if (column.MaxLength == length)
                v = false;
            break;

        }

    return v;
    }
//-------------------------
protected override object Import(object o)
    {
    object o2 = null;

    if (o != null)
        {
        string s = String.Empty;

        try { s = Convert.ToString(o); } catch { }

        // Longer input is cut, not rejected: with length 5, "abcdefg" stores "abcde".
        if (s.Length > length)
            s = s.Substring(0, length);

        o2 = s;
        }

    return o2;
    }
//-------------------------
}

//-------------------------

public class FieldInteger : Field
{
    /// <summary>
    /// Inclusive bounds applied by Import; Table's markup reader passes long.MinValue and
    /// long.MaxValue when no bounds are given.
    /// </summary>
    private long minimum;
    private long maximum;

//-------------------------
public FieldInteger(string my_name, long minimum, long maximum)
    {
    this.my_name = my_name;
    this.minimum = minimum;
    this.maximum = maximum;
    }
//-------------------------
public FieldInteger(string my_name, long minimum, long maximum, object my_default)
    {
    this.my_name = my_name;
    this.minimum = minimum;
    this.maximum = maximum;
    MyDefault    = my_default;
    MyData       = my_default;
    }
//-------------------------
public override string Schema
    {
    get
        {
        return "INTEGER";
        }
    }
//-------------------------
public long MinValue
    {
    get
        {
        return minimum;
        }
    }
//-------------------------
public long MaxValue
    {
    get
        {
        return maximum;
        }
    }
//-------------------------
public override Field Clone(bool has_data)
    {
    FieldInteger f = new FieldInteger(my_name, minimum, maximum, my_default);

    if (has_data)
        {
        f.my_data = my_data;
        }

    return f;
    }
//-------------------------
public override int Compare(object d, bool reverse)
    {
    int c = 0;

    if (my_data != null)
        {
        if (d != null)
            {
            // Unboxing to long relies on Import storing a long. The other side is converted with
            // Convert.ToInt64, which accepts numeric types and numeric strings.
            long l1 = (long)my_data;
            long l2 = Convert.ToInt64(d);

            if (l1 > l2)
                c = 1;
            else if (l1 < l2)
                c = -1;
            }
        else
            {
            c = 1;
            }
        }
    else
        {
        if (d != null)
            {
            c = -1;
            }
        }

    if (reverse)
        c *= -1;

    return c;
    }
//-------------------------
public override bool Valid(DataColumn column)
    {
    bool v = true;

    switch (column.DataType.ToString())
        {
        // Returns false for 32-bit or 64-bit integer columns and true for any other type.
        case "System.Int32":
        case "System.Int64":
            v = false;
            break;

        }

    return v;
    }
//-------------------------
protected override object Import(object o)
    {
    object o2 = null;

    if (o != null)
        {
        long l = 0;

        // Unparseable input falls back to 0 before clamping. So with minimum 10 and maximum 100,
        // the text "abc" stores 10 and "250" stores 100.
        try { l = Convert.ToInt64(o); } catch { }

        if (l < minimum)
            l = minimum;

        if (l > maximum)
            l = maximum;

        o2 = l;
        }

    return o2;
    }
//-------------------------
}

//-------------------------

public class FieldDecimal : Field
{
    /// <summary>
    /// Precision and scale only shape the DECIMAL type text; Import neither rounds values nor
    /// checks their digits against them.
    /// </summary>
    private int     precision;
    private int     scale;
    private decimal minimum;
    private decimal maximum;

//-------------------------
public FieldDecimal(string my_name, int precision, int scale, decimal minimum, decimal maximum)
    {
    this.my_name   = my_name;
    this.precision = precision;
    this.scale     = scale;
    this.minimum   = minimum;
    this.maximum   = maximum;
    }
//-------------------------
public FieldDecimal(string my_name, int precision, int scale, decimal minimum, decimal maximum, object my_default)
    {
    this.my_name   = my_name;
    this.precision = precision;
    this.scale     = scale;
    this.minimum   = minimum;
    this.maximum   = maximum;
    MyDefault      = my_default;
    MyData         = my_default;
    }
//-------------------------
public override string Schema
    {
    get
        {
        return "DECIMAL(" + precision.ToString() + "," + scale.ToString() + ")";
        }
    }
//-------------------------
public int ThePrecision
    {
    get
        {
        return precision;
        }
    }
//-------------------------
public int TheScale
    {
    get
        {
        return scale;
        }
    }
//-------------------------
public decimal MinValue
    {
    get
        {
        return minimum;
        }
    }
//-------------------------
public decimal MaxValue
    {
    get
        {
        return maximum;
        }
    }
//-------------------------
public override Field Clone(bool has_data)
    {
    FieldDecimal f = new FieldDecimal(my_name, precision, scale, minimum, maximum, my_default);

    if (has_data)
        {
        f.my_data = my_data;
        }

    return f;
    }
//-------------------------
public override int Compare(object d, bool reverse)
    {
    int c = 0;

    if (my_data != null)
        {
        if (d != null)
            {
            // Unboxing to decimal relies on Import storing decimals.
            decimal l1 = (decimal)my_data;
            decimal l2 = Convert.ToDecimal(d);

            if (l1 > l2)
                c = 1;
            else if (l1 < l2)
                c = -1;
            }
        else
            {
            c = 1;
            }
        }
    else
        {
        if (d != null)
            {
            c = -1;
            }
        }

    if (reverse)
        c *= -1;

    return c;
    }
//-------------------------
public override bool Valid(DataColumn column)
    {
    bool v = true;

    switch (column.DataType.ToString())
        {
        // Returns false only for decimal columns.
        case "System.Decimal":
            v = false;
            break;

        }

    return v;
    }
//-------------------------
protected override object Import(object o)
    {
    object o2 = null;

    if (o != null)
        {
        decimal l = 0;

        // Same fallback to 0 and the same clamping as FieldInteger, applied to decimal values.
        try { l = Convert.ToDecimal(o); } catch { }

        if (l < minimum)
            l = minimum;

        if (l > maximum)
            l = maximum;

        o2 = l;
        }

    return o2;
    }
//-------------------------
}

//-------------------------

public class FieldDateTime : Field
{
//-------------------------
public FieldDateTime(string my_name)
    {
    this.my_name = my_name;
    }
//-------------------------
public FieldDateTime(string my_name, object my_default)
    {
    this.my_name = my_name;
    MyDefault    = my_default;
    MyData       = my_default;
    }
//-------------------------
public override string Schema
    {
    get
        {
        return "DATETIME";
        }
    }
//-------------------------
public override Field Clone(bool has_data)
    {
    FieldDateTime f = new FieldDateTime(my_name, my_default);

    if (has_data)
        {
        f.my_data = my_data;
        }

    return f;
    }
//-------------------------
public override int Compare(object d, bool reverse)
    {
    int c = 0;

    if (my_data != null)
        {
        if (d != null)
            {
            // Orders values chronologically with DateTime.Compare, with nulls sorted first.
            c = DateTime.Compare((DateTime)my_data, Convert.ToDateTime(d));
            }
        else
            {
            c = 1;
            }
        }
    else
        {
        if (d != null)
            {
            c = -1;
            }
        }

    if (reverse)
        c *= -1;

    return c;
    }
//-------------------------
public override bool Valid(DataColumn column)
    {
    bool v = true;

    switch (column.DataType.ToString())
        {
        // Returns false only for DateTime columns.
        case "System.DateTime":
            v = false;
            break;

        }

    return v;
    }
//-------------------------
protected override object Import(object o)
    {
    object o2 = null;

    if (o != null)
        {
        // A non-null value that cannot be read as a date becomes today's date at midnight rather
        // than null or an error.
        DateTime dt = DateTime.Today;

        try { dt = Convert.ToDateTime(o); } catch { }

        o2 = dt;
        }

    return o2;
    }
//-------------------------
}

//-------------------------

public class FieldBoolean : Field
{
//-------------------------
public FieldBoolean(string my_name)
    {
    this.my_name = my_name;
    }
//-------------------------
public FieldBoolean(string my_name, object my_default)
    {
    this.my_name = my_name;
    MyDefault    = my_default;
    MyData       = my_default;
    }
//-------------------------
public override object MyStore
    {
    get
        {
        // Exchanges the flag with storage as a long, 1 for true and 0 for false, matching the
        // INTEGER schema; null stays null.
        object o;

        if (my_data == null)
            o = null;
        else if ((bool)my_data)
            o = 1L;
        else
            o = 0L;

        return o;
        }
    set
        {
        if (value == null)
            {
            my_data = null;
            }
        else
            {
            // The setter writes my_data directly with a bool, so Import is not involved on this
            // path.
            bool v = false;

            // Any nonzero number reads as true, so a stored 5 becomes true; a value that
            // Convert.ToInt64 rejects becomes false.
            try { if (Convert.ToInt64(value) != 0) v = true; } catch { }

            my_data = v;
            }
        }
    }
//-------------------------
public override string Schema
    {
    get
        {
        return "INTEGER";
        }
    }
//-------------------------
public override Field Clone(bool has_data)
    {
    FieldBoolean f = new FieldBoolean(my_name, my_default);

    if (has_data)
        {
        f.my_data = my_data;
        }

    return f;
    }
//-------------------------
public override int Compare(object d, bool reverse)
    {
    int c = 0;

    if (my_data != null)
        {
        if (d != null)
            {
            bool b1 = (bool)my_data;
            bool b2 = Convert.ToBoolean(d);

            // false sorts before true.
            if (b1 == true && b2 == false)
                c = 1;
            else if (b1 == false && b2 == true)
                c = -1;
            }
        else
            {
            c = 1;
            }
        }
    else
        {
        if (d != null)
            {
            c = -1;
            }
        }

    if (reverse)
        c *= -1;

    return c;
    }
//-------------------------
public override bool Valid(DataColumn column)
    {
    bool v = true;

    switch (column.DataType.ToString())
        {
        // Reports false for the same integer column types as FieldInteger, since booleans are
        // stored as integers.
        case "System.Int32":
        case "System.Int64":
            v = false;
            break;

        }

    return v;
    }
//-------------------------
protected override object Import(object o)
    {
    object o2 = null;

    if (o != null)
        {
        bool v = false;

        // Convert.ToBoolean accepts "true" and "false" text in any case and treats nonzero numbers
        // as true; anything it rejects becomes false.
        try { v = Convert.ToBoolean(o); } catch { }

        o2 = v;
        }

    return o2;
    }
//-------------------------
}

//-------------------------

public class FieldIdentity : Field
{
//-------------------------
public FieldIdentity(string my_name)
    {
    this.my_name = my_name;
    }
//-------------------------
public override object MyDefault
    {
    get
        {
        return my_default;
        }
    set
        {
        // Any attempt to set a default throws. The only constructor takes just a name, so the
        // default stays null.
        throw new Exception(
            "Library." + "FieldIdentity" + " - " +
            "Cannot set default for" + " " +
            "read-only field"
            );
        }
    }
//-------------------------
public override string Schema
    {
    get
        {
        // The IDENTITY keyword marks the column as numbered by the database.
        return "INTEGER" + " " + "IDENTITY";
        }
    }
//-------------------------
public override bool ReadOnly
    {
    get
        {
        return true;
        }
    }
//-------------------------
public override Field Clone(bool has_data)
    {
    // The clone has no default to carry over, so without has_data its value is null.
    FieldIdentity f = new FieldIdentity(my_name);

    if (has_data)
        {
        f.my_data = my_data;
        }

    return f;
    }
//-------------------------
public override int Compare(object d, bool reverse)
    {
    int c = 0;

    if (my_data != null)
        {
        if (d != null)
            {
            long l1 = (long)my_data;
            long l2 = Convert.ToInt64(d);

            if (l1 > l2)
                c = 1;
            else if (l1 < l2)
                c = -1;
            }
        else
            {
            c = 1;
            }
        }
    else
        {
        if (d != null)
            {
            c = -1;
            }
        }

    if (reverse)
        c *= -1;

    return c;
    }
//-------------------------
public override bool Valid(DataColumn column)
    {
    bool v = true;

    switch (column.DataType.ToString())
        {
        case "System.Int32":
        case "System.Int64":
            // Returns false only for an integer column with AutoIncrement set.
            if (column.AutoIncrement)
                v = false;
            break;

        }

    return v;
    }
//-------------------------
protected override object Import(object o)
    {
    object o2 = null;

    if (o != null)
        {
        long l = 0;

        // Converted to long with no range clamping, unlike FieldInteger.
        try { l = Convert.ToInt64(o); } catch { }

        o2 = l;
        }

    return o2;
    }
//-------------------------
}

//---------------------
//- Plus Code End
//---------------------
}
