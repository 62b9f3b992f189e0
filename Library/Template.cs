/*
 * Fills an RTF layout with values and sets it on a canvas. FileRead loads the raw RTF into my_text
 * and reads its info group. SubToken and TableEntry collect values, and DoLogic, DoSub and DoTable
 * each rewrite my_text in place. ToCanvas drops any table still left, parses the text with
 * RtfReader into a list of Para, Row and PageBreak blocks plus font and colour tables, and
 * RtfLayout draws those blocks on the Canvas. DoLogic tests only the tokens set when it runs, and
 * DoTable uses only the rows given since the last TableClear, so values must be given before the
 * matching Do call.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Collections;

namespace Library {
  /// <summary>
  /// An RTF layout filled in before it is set on a canvas. The RTF source holds tokens (any text,
  /// "$Name" by custom), blocks kept or dropped by whether a token is set ("$#if $Token", "$#else",
  /// "$#endif", nested), and tables whose entry part repeats once per row given ("$#table Name",
  /// "$#entry", "$#endentry", "$#endtable"; each "~" of the entry part takes the next field of the
  /// row, fields joined with "~"). Values are RTF source: a backslash in plain text is doubled.
  /// DoLogic settles the blocks by the tokens set so far (an empty value sets a token), DoSub puts
  /// the values in, the longest token first where several start at one place, DoTable the rows.
  /// In the text of the layout two commands stand in braces ("\{" and "\}" in the RTF), their fields
  /// escaped by CanvasEscape.Out: {Image,x,y,w,h,file,flow} sets an image file w by h twips, in the
  /// line of text moved by x,y if flow is True, else at x,y on the page; {Need,depth} goes on to a
  /// new page unless depth twips are left on this one.
  /// </summary>
  public class Template {

    /// <summary>
    /// The directive marks can be changed before the Do methods run; At never matches a null or
    /// empty mark, so DoLogic then sees no such directive.
    /// </summary>
    public string LogicIf;
    public string LogicElse;
    public string LogicEnd;
    public string TableStart;
    public string TableStop;
    public string EntryStart;
    public string EntryStop;

    /// <summary>
    /// my_text is the one working copy that every Do method replaces; my_subs maps token to value,
    /// and my_entries keeps the rows in the order they were given.
    /// </summary>
    private string   my_text;
    private Hashtable my_subs;
    private ArrayList my_entries;

    public Template() {
      LogicIf    = "$#if";
      LogicElse  = "$#else";
      LogicEnd   = "$#endif";
      TableStart = "$#table";
      TableStop  = "$#endtable";
      EntryStart = "$#entry";
      EntryStop  = "$#endentry";
      my_text    = string.Empty;
      my_subs    = new Hashtable();
      my_entries = new ArrayList();
    }

    //  ........................................  ........................................
    //
    //    Layout file
    //
    //  ........................................  ........................................

    /// <summary>
    /// Reads the RTF layout and returns what its \info group and page size say; the comments
    /// (\doccomm) are lines of name=value, read into a packet.
    /// </summary>
    public TemplateInfo FileRead(string a_file) {
      try {
        // Code page 28591 turns each byte into one char with the same code, so the RTF source and
        // its \'hh escapes come through byte for byte.
        my_text = File.ReadAllText(a_file, Encoding.GetEncoding(28591));
      }
      catch (Exception e) {
        // Only the inner message is kept in the new exception, together with the file name.
        throw new Exception("Template.FileRead - Cannot read \""+a_file+"\" {"+e.Message+"}");
      }
      TemplateInfo info = new TemplateInfo();
      // This reader pass is used only for the info group and the page size; its blocks are thrown
      // away and ToCanvas parses the filled text again.
      RtfReader r = new RtfReader(my_text);
      r.Read();
      info.Title   = r.InfoText("title");
      info.Author  = r.InfoText("author");
      info.Company = r.InfoText("company");
      string comments = r.InfoText("doccomm");
      // A comment made only of blanks is skipped, so TextIn never sees it.
      if (comments.Trim().Length > 0) {
        try {
          info.Comments.TextIn(comments);
        }
        catch (Exception e) {
          throw new Exception("Template.FileRead - Comments of \""+a_file+"\" {"+e.Message+"}");
        }
      }
      // A date is present only if the reader could build a valid DateTime from it; otherwise the
      // info keeps its own default.
      if (r.InfoDates.ContainsKey("creatim")) info.DateCreated = (DateTime)r.InfoDates["creatim"];
      if (r.InfoDates.ContainsKey("revtim"))  info.DateRevised = (DateTime)r.InfoDates["revtim"];
      // InfoNumber gives 0 for a missing number.
      info.Revision = r.InfoNumber("version");
      info.NumPages = r.InfoNumber("nofpages");
      info.NumWords = r.InfoNumber("nofwords");
      info.NumChars = r.InfoNumber("nofchars");
      // A missing or zero \paperw or \paperh leaves TemplateInfo's own page size.
      if (r.PaperWidth > 0)  info.PageXSize = r.PaperWidth;
      if (r.PaperHeight > 0) info.PageYSize = r.PaperHeight;
      return info;
    }

    //  ........................................  ........................................
    //
    //    Tokens
    //
    //  ........................................  ........................................

    public void SubToken(string a_token, string a_value) {
      // An empty token is refused because DoSub indexes t[0] and would throw on it.
      if (a_token == null || a_token.Length == 0) return;
      // A null value is stored as empty, which still counts as set for HasToken and so for
      // DoLogic.
      my_subs[a_token] = a_value == null ? string.Empty : a_value;
    }

    public bool HasToken(string a_token) {
      // Tests presence only, so a token set to an empty string passes.
      return my_subs.ContainsKey(a_token);
    }

    public void SubClear() {
      my_subs.Clear();
    }

    /// <summary>
    /// Puts each token's value in its place, in one pass: a value is not searched again, and where
    /// several tokens start at one place the longest is taken ("$B1Name" before "$B1").
    /// </summary>
    public void DoSub() {
      if (my_subs.Count == 0) return;
      // Tokens are grouped by their first char, so each text position compares only the tokens
      // that could start there; for example "$A", "$B1" and "$B1Name" all go under '$'.
      Hashtable by_first = new Hashtable();
      foreach (string t in my_subs.Keys) {
        ArrayList l = (ArrayList)by_first[t[0]];
        if (l == null) { l = new ArrayList(); by_first[t[0]] = l; }
        l.Add(t);
      }
      // Sorting longest first makes the first match the longest one: at "$B1Name x", "$B1Name" is
      // compared before "$B1" and wins.
      foreach (ArrayList l in by_first.Values) l.Sort(new LongestFirst());
      StringBuilder s = new StringBuilder(my_text.Length);
      int i = 0, n = my_text.Length;
      while (i < n) {
        ArrayList l = (ArrayList)by_first[my_text[i]];
        string found = null;
        if (l != null) {
          foreach (string t in l) {
            // The compare is ordinal, so it is case sensitive, and the token must fit in what is
            // left of the text.
            if (t.Length <= n - i && string.CompareOrdinal(my_text, i, t, 0, t.Length) == 0) { found = t; break; }
          }
        }
        if (found != null) {
          s.Append((string)my_subs[found]);
          // Jumping past the token means the value just written is never scanned, so a value that
          // contains token text stays as written.
          i += found.Length;
        }
        else {
          s.Append(my_text[i]);
          i++;
        }
      }
      my_text = s.ToString();
    }

    private class LongestFirst : IComparer {
      public int Compare(object a, object b) {
        // A negative result puts a first: for a = "$B1Name" (7) and b = "$B1" (3), d = -4. Equal
        // lengths fall back to ordinal order, so the sort is fixed.
        int d = ((string)b).Length - ((string)a).Length;
        return d != 0 ? d : string.CompareOrdinal((string)a, (string)b);
      }
    }

    //  ........................................  ........................................
    //
    //    Logic
    //
    //  ........................................  ........................................

    /// <summary>
    /// Keeps the part of each "$#if Token" block that the token decides (set: up to "$#else" or
    /// "$#endif"; not set: from "$#else"); "$#if !Token" asks the other way round. Each directive is
    /// removed with the one space or line end after it.
    /// </summary>
    public void DoLogic() {
      // on says whether text is copied at the current position; directives are never copied, and
      // nothing is written to my_text unless the whole pass succeeds.
      StringBuilder s = new StringBuilder(my_text.Length);
      // Per open block: is its current part kept, was the part before kept, has "else" passed
      Stack keep = new Stack();
      bool on = true;
      int i = 0, n = my_text.Length;
      while (i < n) {
        if (At(i, LogicIf)) {
          int j = SkipBlank(i + LogicIf.Length);
          int k = WordEnd(j);
          string cond = my_text.Substring(j, k - j);
          // A directive followed by a line end or by markup yields an empty name, because
          // SkipBlank skips only spaces and tabs.
          if (cond.Length == 0) throw new Exception("Template.DoLogic - \""+LogicIf+"\" without a token");
          bool not = cond.StartsWith("!");
          if (not) cond = cond.Substring(1);
          // The != turns the test around for "!": with Name set, "$#if !Name" gives true != true,
          // which is false.
          bool test = HasToken(cond) != not;
          keep.Push(new bool[] { on, test, false });
          // A nested block inside a dropped part stays dropped: with the outer on false and the
          // inner test true, on stays false.
          on = on && test;
          i = EatOne(k);
        }
        else if (At(i, LogicElse)) {
          if (keep.Count == 0) throw new Exception("Template.DoLogic - \""+LogicElse+"\" outside a block");
          bool[] b = (bool[])keep.Peek();
          if (b[2]) throw new Exception("Template.DoLogic - two \""+LogicElse+"\" in one block");
          b[2] = true;
          // The else part is kept only when the enclosing text was kept and the test failed; for
          // example outer on with test false gives on = true.
          on = b[0] && !b[1];
          i = EatOne(i + LogicElse.Length);
        }
        else if (At(i, LogicEnd)) {
          if (keep.Count == 0) throw new Exception("Template.DoLogic - \""+LogicEnd+"\" outside a block");
          bool[] b = (bool[])keep.Pop();
          // Restoring the saved value means the text after "$#endif" is kept exactly when the text
          // before "$#if" was.
          on = b[0];
          i = EatOne(i + LogicEnd.Length);
        }
        else {
          if (on) s.Append(my_text[i]);
          i++;
        }
      }
      // An unclosed block throws before my_text is replaced, so the layout is left as it was.
      if (keep.Count > 0) throw new Exception("Template.DoLogic - \""+LogicIf+"\" without \""+LogicEnd+"\"");
      my_text = s.ToString();
    }

    private bool At(int i, string mark) {
      // The length check comes before CompareOrdinal, so a mark near the end of the text is never
      // read past it.
      return mark != null && mark.Length > 0 && mark.Length <= my_text.Length - i
        && string.CompareOrdinal(my_text, i, mark, 0, mark.Length) == 0;
    }

    private int SkipBlank(int i) {
      while (i < my_text.Length && (my_text[i] == ' ' || my_text[i] == '\t')) i++;
      return i;
    }

    // A token or a table name ends at a blank, a line end or RTF markup.
    private int WordEnd(int i) {
      while (i < my_text.Length && " \t\r\n\\{}".IndexOf(my_text[i]) < 0) i++;
      return i;
    }

    /// <summary>
    /// Eats either one space or tab, or one line end written as CR, LF or CR LF. In "$#else  x"
    /// only the first space goes.
    /// </summary>
    private int EatOne(int i) {
      if (i < my_text.Length && (my_text[i] == ' ' || my_text[i] == '\t')) return i + 1;
      if (i < my_text.Length && my_text[i] == '\r') i++;
      if (i < my_text.Length && my_text[i] == '\n') i++;
      return i;
    }

    //  ........................................  ........................................
    //
    //    Tables
    //
    //  ........................................  ........................................

    public void TableClear() {
      // All tables share one row list, so clear it between DoTable calls for different tables.
      my_entries.Clear();
    }

    public void TableEntry(string a_row) {
      // A null row becomes empty; Split then gives one empty field, so the entry part still
      // appears once, with every "~" empty.
      my_entries.Add(a_row == null ? string.Empty : a_row);
    }

    /// <summary>
    /// Sets the rows given since TableClear in each table of that name: its part before "$#entry"
    /// and after "$#endentry" once, the entry part once per row with the row's fields for its "~"
    /// marks in order (missing fields empty). A layout without that table is left as it is.
    /// </summary>
    public void DoTable(string a_name) {
      // from moves past each finished table, so text just put in is not searched again for another
      // table of the same name.
      int from = 0;
      while (true) {
        int start = FindTable(a_name, from);
        if (start < 0) break;
        // head is just past the mark, the name and one blank or line end: where the table's own
        // text begins.
        int head = EatOne(WordEnd(SkipBlank(start + TableStart.Length)));
        int e1 = my_text.IndexOf(EntryStart, head, StringComparison.Ordinal);
        int stop = my_text.IndexOf(TableStop, head, StringComparison.Ordinal);
        if (stop < 0) throw new Exception("Template.DoTable - \""+a_name+"\" without \""+TableStop+"\"");
        StringBuilder s = new StringBuilder();
        // An "$#entry" found after "$#endtable" belongs to a later table. Without an entry part
        // the table text is kept once and no rows are used.
        if (e1 >= 0 && e1 < stop) {
          int e2 = my_text.IndexOf(EntryStop, e1, StringComparison.Ordinal);
          if (e2 < 0 || e2 > stop) throw new Exception("Template.DoTable - \""+a_name+"\" without \""+EntryStop+"\"");
          int body = EatOne(e1 + EntryStart.Length);
          string entry = my_text.Substring(body, e2 - body);
          s.Append(my_text, head, e1 - head);
          // Each row is split at "~": "a~b~c" gives the fields a, b and c for one copy of the
          // entry part.
          foreach (string row in my_entries) s.Append(FillEntry(entry, row.Split('~')));
          int tail = EatOne(e2 + EntryStop.Length);
          s.Append(my_text, tail, stop - tail);
        }
        else s.Append(my_text, head, stop - head);
        int end = EatOne(stop + TableStop.Length);
        string made = s.ToString();
        // The whole table, from its mark to just past "$#endtable" and one blank, is replaced by
        // the filled text.
        my_text = my_text.Substring(0, start) + made + my_text.Substring(end);
        // For example, a table at 100 filled to 250 chars makes the next search start at 350.
        from = start + made.Length;
      }
    }

    private int FindTable(string a_name, int from) {
      while (true) {
        int i = my_text.IndexOf(TableStart, from, StringComparison.Ordinal);
        if (i < 0) return -1;
        int j = SkipBlank(i + TableStart.Length);
        int k = WordEnd(j);
        // A null name matches any table; WithoutTables uses it. Otherwise the name must match
        // exactly, case included.
        if (a_name == null || my_text.Substring(j, k - j) == a_name) return i;
        // The search goes on after the name of a table that did not match.
        from = k;
      }
    }

    // "~" not written "\~" (the RTF no-break space) takes the next field.
    private static string FillEntry(string entry, string[] fields) {
      StringBuilder s = new StringBuilder(entry.Length + 64);
      int f = 0;
      for (int i = 0; i < entry.Length; i++) {
        char c = entry[i];
        // A backslash and the char after it are copied as a pair, so "\~" stays a no-break space;
        // in "\\~" the escaped backslash is copied and the "~" then takes a field.
        if (c == '\\' && i + 1 < entry.Length) {
          s.Append(c);
          s.Append(entry[i + 1]);
          i++;
        }
        else if (c == '~') {
          // Extra "~" marks get nothing and extra fields are dropped: the row "a~b" in "~|~|~"
          // gives "a|b|".
          if (f < fields.Length) s.Append(fields[f]);
          f++;
        }
        else s.Append(c);
      }
      return s.ToString();
    }

    // Tables that got no rows set are left out.
    private string WithoutTables() {
      // FindTable works on my_text, so the cut is made there and the original is put back in
      // finally. ToCanvas therefore leaves the layout untouched and can be called again.
      string keep = my_text;
      try {
        while (true) {
          int start = FindTable(null, 0);
          if (start < 0) break;
          // Each table is cut from its mark through the first "$#endtable" after it and one blank
          // or line end.
          int stop = my_text.IndexOf(TableStop, start, StringComparison.Ordinal);
          if (stop < 0) throw new Exception("Template.ToCanvas - \""+TableStart+"\" without \""+TableStop+"\"");
          my_text = my_text.Substring(0, start) + my_text.Substring(EatOne(stop + TableStop.Length));
        }
        return my_text;
      }
      finally {
        my_text = keep;
      }
    }

    //  ........................................  ........................................
    //
    //    Canvas
    //
    //  ........................................  ........................................

    /// <summary>
    /// Sets the layout on the canvas from the top of its current page, between the canvas's
    /// margins, adding pages: at a page break of the layout (not after the last), where text runs
    /// past the bottom margin, and before a table row that does not fit (a row goes whole; the
    /// table's heading rows, \trhdr, go again on top of the new page).
    /// </summary>
    public void ToCanvas(Canvas c) {
      // The filled text is parsed again here, so the commands and values put in by DoSub and
      // DoTable are read as RTF.
      RtfReader r = new RtfReader(WithoutTables());
      r.Read();
      new RtfLayout(c).Set(r.Blocks, r.Fonts, r.Colors);
    }

    //  ........................................  ........................................
    //
    //    RTF reading
    //
    //  ........................................  ........................................

    internal class CharFormat {
      public int  Font;
      /// <summary>
      /// The default of 24 half points is 12 points, which is also what \plain and a bare \fs give.
      /// </summary>
      public int  Half;        // size in half points
      public bool Bold, Italic, Under, Sub, Super, Hidden;
      public int  Color;
      public CharFormat() { Reset(); }
      public void Reset() {
        Font = 0; Half = 24; Bold = false; Italic = false; Under = false;
        Sub = false; Super = false; Hidden = false; Color = 0;
      }
      /// <summary>
      /// MemberwiseClone is enough because all fields are values.
      /// </summary>
      public CharFormat Copy() { return (CharFormat)MemberwiseClone(); }
      /// <summary>
      /// Text uses this to decide whether a new char can join the last run.
      /// </summary>
      public bool Same(CharFormat o) {
        return Font == o.Font && Half == o.Half && Bold == o.Bold && Italic == o.Italic && Under == o.Under
          && Sub == o.Sub && Super == o.Super && Hidden == o.Hidden && Color == o.Color;
      }
    }

    internal class ParFormat {
      /// <summary>
      /// \qj also maps to 0, so justified text is set flush left.
      /// </summary>
      public int  Align;       // 0 left, 1 centre, 2 right
      public int  Left, Right, First, Before, After;
      public bool InTable;
      public ArrayList Tabs;
      public ParFormat() { Reset(); }
      public void Reset() {
        Align = 0; Left = 0; Right = 0; First = 0; Before = 0; After = 0; InTable = false;
        // Reset makes a new list, so a \pard never empties a list already held by a stored
        // paragraph.
        Tabs = new ArrayList();
      }
      public ParFormat Copy() {
        ParFormat p = (ParFormat)MemberwiseClone();
        // The tab list is copied because MemberwiseClone would share it, and a later \tx would
        // then add stops to paragraphs already ended.
        p.Tabs = new ArrayList(Tabs);
        return p;
      }
    }

    internal class Run {
      public string Text;      // "\t" a tab, "\n" a line break
      public CharFormat Format;
    }

    internal class Para {
      public ArrayList Runs = new ArrayList();
      public ParFormat Format;
      public CharFormat Mark;  // the paragraph mark's format: the height of an empty line
    }

    internal class Border {
      public int Width;        // twips, 0 none
      public int Color;
    }

    internal class RowDef {
      public int Left;         // \trleft
      public int Gap;          // \trgaph
      public int Height;       // \trrh (at least)
      public bool Header;      // \trhdr
      /// <summary>
      /// CellX holds the right edges from \cellx, measured from the left margin; Shade and Borders
      /// are indexed by cell and grow as the cell definitions arrive.
      /// </summary>
      public ArrayList CellX = new ArrayList();
      public ArrayList Shade = new ArrayList();     // colour index per cell, -1 none
      public ArrayList Borders = new ArrayList();   // Border[4] per cell: top, left, bottom, right
      /// <summary>
      /// Six slots: top, left, bottom and right from \trbrdrt..\trbrdrr, then the inside horizontal
      /// (\trbrdrh) and inside vertical (\trbrdrv) borders.
      /// </summary>
      public Border[] RowBorders = new Border[] { null, null, null, null, null, null };
      /// <summary>
      /// The lists are new, but the Border arrays and Border objects in them are the same ones;
      /// \trowd starts a new def, so the next row's borders do not reach them.
      /// </summary>
      public RowDef Copy() {
        RowDef d = (RowDef)MemberwiseClone();
        d.CellX = new ArrayList(CellX);
        d.Shade = new ArrayList(Shade);
        d.Borders = new ArrayList(Borders);
        d.RowBorders = (Border[])RowBorders.Clone();
        return d;
      }
    }

    internal class Row {
      public RowDef Def;
      public ArrayList Cells = new ArrayList();     // ArrayList of Para per cell
    }

    /// <summary>
    /// A page break in the block list; it carries no data.
    /// </summary>
    internal class PageBreak {
    }

    /// <summary>
    /// Reads RTF in one pass. A stack of State objects follows the groups, the destination decides
    /// where plain chars go, and the text ends up as Para, Row and PageBreak blocks plus font,
    /// colour and info tables.
    /// </summary>
    internal class RtfReader {
      private string src;
      private int pos;

      // Destinations: what the text of a group is
      private const int DestText = 0, DestSkip = 1, DestFonts = 2, DestColors = 3, DestInfo = 4;

      /// <summary>
      /// Each group works on a copy of this state, taken at '{' and dropped at '}', so format
      /// changes inside a group end with it.
      /// </summary>
      private class State {
        public CharFormat Char;
        public ParFormat Par;
        public int Dest;
        public string InfoName;
        public int SkipUnicode;
        public State Copy() {
          State s = (State)MemberwiseClone();
          s.Char = Char.Copy();
          s.Par = Par.Copy();
          return s;
        }
      }

      /// <summary>
      /// Blocks keeps document order. Fonts maps font number to name, Colors keeps the colour table
      /// in order, and Info holds strings for text fields and ints for numbers.
      /// </summary>
      public ArrayList Blocks = new ArrayList();
      public Hashtable Fonts = new Hashtable();
      public ArrayList Colors = new ArrayList();
      public Hashtable Info = new Hashtable();
      public Hashtable InfoDates = new Hashtable();
      public int PaperWidth, PaperHeight;

      private State st;
      private Stack stack = new Stack();
      /// <summary>
      /// para is the paragraph being gathered, cell the paragraphs of the open cell, row the row
      /// being built, and def the row definition since the last \trowd.
      /// </summary>
      private Para para;
      private ArrayList cell;
      private Row row;
      private RowDef def;
      private Border border;       // the border that \brdrw and \brdrcf describe
      private StringBuilder font_name = new StringBuilder();
      private int font_index;
      private int red, green, blue;
      private bool color_any;
      private StringBuilder info = new StringBuilder();
      /// <summary>
      /// Fields in order: year, month, day, hour, minute, from \yr \mo \dy \hr \min.
      /// </summary>
      private int[] date = new int[5];
      private bool star;           // "\*": the next word names a destination to skip unless known

      public RtfReader(string a_src) {
        src = a_src;
        pos = 0;
        st = new State();
        st.Char = new CharFormat();
        st.Par = new ParFormat();
        st.Dest = DestText;
        st.SkipUnicode = 1;
        def = new RowDef();
        NewPara();
      }

      public string InfoText(string name) {
        string s = (string)Info[name];
        return s == null ? string.Empty : s;
      }

      /// <summary>
      /// Only \version, \nofpages and the like store ints; a name holding text also gives 0.
      /// </summary>
      public int InfoNumber(string name) {
        object o = Info[name];
        return o is int ? (int)o : 0;
      }

      private void NewPara() {
        para = new Para();
      }

      /// <summary>
      /// Braces push and pop the state, a backslash starts a control, and raw line ends are ignored
      /// because in RTF only \par ends a paragraph.
      /// </summary>
      public void Read() {
        int n = src.Length;
        while (pos < n) {
          char c = src[pos];
          if (c == '{') {
            // The outer state is saved as it stands, and the group goes on with a copy of it.
            stack.Push(st);
            st = st.Copy();
            pos++;
          }
          else if (c == '}') {
            EndGroup();
            pos++;
          }
          else if (c == '\\') {
            pos++;
            Control();
          }
          else if (c == '\r' || c == '\n') {
            pos++;
          }
          else {
            PutChar(c);
            pos++;
          }
        }
        // What stands after the last paragraph mark is a paragraph too.
        if (para.Runs.Count > 0) EndPara(false);
        // A row whose cells were not closed by \row is still kept.
        if (row != null && row.Cells.Count > 0) Blocks.Add(row);
      }

      private void EndGroup() {
        // A group nested inside a field inherits its InfoName, so the value is stored only when
        // the outermost group of that field closes: in {\title Report {\b x}} the inner close
        // stores nothing and the outer close stores "Report x".
        if (st.Dest == DestInfo && st.InfoName != null) {
          State outer = stack.Count > 0 ? (State)stack.Peek() : null;
          if (outer == null || outer.InfoName != st.InfoName) {
            if (st.InfoName == "creatim" || st.InfoName == "revtim") {
              try {
                // Month and day are raised to at least 1, so a date without \mo or \dy is still
                // built; a value the constructor refuses throws, and that date is left out.
                InfoDates[st.InfoName] = new DateTime(date[0], Math.Max(1, date[1]), Math.Max(1, date[2]), date[3], date[4], 0);
              }
              catch {
              }
            }
            else if (st.InfoName.Length > 0 && !Info.ContainsKey(st.InfoName)) Info[st.InfoName] = info.ToString();
          }
        }
        // A font entry whose group closes without a ';' is still taken.
        if (st.Dest == DestFonts && font_name.Length > 0) EndFont();
        // An extra '}' with no open group keeps the current state.
        if (stack.Count > 0) st = (State)stack.Pop();
      }

      private void EndFont() {
        string name = font_name.ToString().Trim();
        // " Arial;" becomes "Arial"; an empty name is not stored, and the buffer is emptied either
        // way.
        if (name.EndsWith(";")) name = name.Substring(0, name.Length - 1).Trim();
        if (name.Length > 0) Fonts[font_index] = name;
        font_name.Length = 0;
      }

      private void PutChar(char c) {
        switch (st.Dest) {
        case DestText:
          // Text under \v is dropped here.
          if (st.Char.Hidden) return;
          Text(c.ToString());
          break;
        case DestFonts:
          font_name.Append(c);
          if (c == ';') EndFont();
          break;
        case DestColors:
          // A colour entry ends at ';'. An entry with no \red, \green or \blue gives black, and
          // "\red255;" gives (255, 0, 0).
          if (c == ';') {
            Colors.Add(color_any ? System.Drawing.Color.FromArgb(red, green, blue) : System.Drawing.Color.Black);
            red = green = blue = 0;
            color_any = false;
          }
          break;
        case DestInfo:
          if (st.InfoName != null) info.Append(c);
          break;
        }
      }

      private void Text(string t) {
        if (st.Dest != DestText || st.Char.Hidden) return;
        Run last = para.Runs.Count > 0 ? (Run)para.Runs[para.Runs.Count - 1] : null;
        // Tabs and line breaks always stay runs of their own. Other text joins the last run when
        // the format is the same, so "ab" followed by a bold "c" makes two runs.
        if (last != null && last.Text != "\t" && last.Text != "\n" && t != "\t" && t != "\n" && last.Format.Same(st.Char)) {
          last.Text += t;
          return;
        }
        Run r = new Run();
        r.Text = t;
        r.Format = st.Char.Copy();
        para.Runs.Add(r);
      }

      private void EndPara(bool mark) {
        // The paragraph takes the formats in force at its mark; the mark's char format later sets
        // the height of an empty line.
        para.Format = st.Par.Copy();
        para.Mark = st.Char.Copy();
        if (st.Par.InTable) {
          if (cell == null) cell = new ArrayList();
          cell.Add(para);
        }
        else {
          // A paragraph outside a table first closes any open table, so the row comes before it in
          // Blocks.
          if (row != null) EndTable();
          Blocks.Add(para);
        }
        NewPara();
      }

      private void EndTable() {
        if (row != null && row.Cells.Count > 0) Blocks.Add(row);
        row = null;
      }

      private void EndCell() {
        if (cell == null) cell = new ArrayList();
        // An empty last paragraph is added only when the cell has none, so an empty cell still
        // holds one paragraph that gives it a line height.
        if (para.Runs.Count > 0 || cell.Count == 0) {
          para.Format = st.Par.Copy();
          para.Mark = st.Char.Copy();
          cell.Add(para);
        }
        NewPara();
        // The row is made at its first cell, with a copy of the current definition.
        if (row == null) { row = new Row(); row.Def = def.Copy(); }
        row.Cells.Add(cell);
        cell = null;
      }

      private void EndRow() {
        // Text after the last \cell is closed as one more cell.
        if (cell != null || para.Runs.Count > 0) EndCell();
        if (row == null) { row = new Row(); }
        // The definition is copied again at \row, so the row takes def as it stands at its end; a
        // \row with no cells adds an empty row.
        row.Def = def.Copy();
        Blocks.Add(row);
        row = null;
      }

      private void Control() {
        if (pos >= src.Length) return;
        char c = src[pos];
        // Control symbols: "\\", "\{" and "\}" give the literal char, "\~" a no-break space, "\_"
        // a hyphen, and "\-" is dropped. A backslash before a line end ends a paragraph.
        if (!Char.IsLetter(c)) {
          pos++;
          switch (c) {
          case '\\': case '{': case '}': PutChar(c); break;
          case '~': PutChar('\u00A0'); break;
          case '_': PutChar('-'); break;
          case '-': break;
          case '*': star = true; break;
          case '\'':
            if (pos + 2 <= src.Length) {
              int v;
              // Two hex digits go through Ansi. If they are not hex nothing is written, but the
              // two chars are still skipped.
              if (int.TryParse(src.Substring(pos, 2), System.Globalization.NumberStyles.HexNumber, null, out v)) PutChar(Ansi(v));
              pos += 2;
            }
            break;
          case '\r': case '\n': if (st.Dest == DestText) EndPara(true); break;
          }
          return;
        }
        // A control word is its letters, then an optional signed number; one space after it is its
        // delimiter and is used up. "\fs20 Hi" gives fs with 20, then "Hi"; "\li-360" gives -360.
        int s = pos;
        while (pos < src.Length && Char.IsLetter(src[pos])) pos++;
        string word = src.Substring(s, pos - s);
        bool has = false;
        int arg = 0;
        if (pos < src.Length && (src[pos] == '-' || Char.IsDigit(src[pos]))) {
          int a = pos;
          pos++;
          while (pos < src.Length && Char.IsDigit(src[pos])) pos++;
          // A lone "-" does not parse, so has stays false and arg 0.
          has = int.TryParse(src.Substring(a, pos - a), out arg);
        }
        if (pos < src.Length && src[pos] == ' ') pos++;
        Word(word, has, arg);
      }

      // The Windows code page's letters in 0x80..0x9F; the rest is Latin-1.
      private static char Ansi(int v) {
        switch (v) {
        case 0x91: return '\u2018';
        case 0x92: return '\u2019';
        case 0x93: return '\u201C';
        case 0x94: return '\u201D';
        case 0x95: return '\u2022';
        case 0x96: return '\u2013';
        case 0x97: return '\u2014';
        case 0x80: return '\u20AC';
        case 0x85: return '\u2026';
        case 0x99: return '\u2122';
        }
        // Any other value becomes the char with the same code.
        return (char)v;
      }

      /// <summary>
      /// Index CellX.Count is the cell being defined, because each \cellx closes one definition.
      /// Width 15 holds until \brdrw or \brdrnone changes it.
      /// </summary>
      private Border CellBorder(int side) {
        while (def.Borders.Count < def.CellX.Count + 1) def.Borders.Add(new Border[4]);
        Border[] b = (Border[])def.Borders[def.CellX.Count];
        if (b[side] == null) b[side] = new Border();
        b[side].Width = 15;
        return b[side];
      }

      private void Word(string w, bool has, int arg) {
        // After "\*" the group is skipped, except \company inside the info group, which is read as
        // a field.
        if (star) {
          star = false;
          if (!(st.Dest == DestInfo && w == "company")) {
            st.Dest = DestSkip;
            return;
          }
        }
        // Destinations
        switch (w) {
        case "fonttbl": st.Dest = DestFonts; return;
        case "colortbl": st.Dest = DestColors; return;
        // Clearing InfoName means info text outside a named field is dropped.
        case "info": st.Dest = DestInfo; st.InfoName = null; return;
        case "stylesheet": case "pict": case "object": case "header": case "footer":
        case "headerl": case "headerr": case "headerf": case "footerl": case "footerr": case "footerf":
        case "footnote": case "listtable": case "listoverridetable": case "revtbl": case "fldinst":
        case "themedata": case "colorschememapping": case "latentstyles": case "datastore": case "xmlnstbl":
          st.Dest = DestSkip; return;
        }
        // Nested groups copy DestSkip, so everything inside a skipped group is ignored, including
        // table and paragraph words.
        if (st.Dest == DestSkip) return;
        if (st.Dest == DestFonts) {
          // \f starts the next font entry; a name still waiting without its ';' is stored first.
          if (w == "f" && has) { if (font_name.Length > 0) EndFont(); font_index = arg; }
          return;
        }
        if (st.Dest == DestColors) {
          if (w == "red") { red = arg; color_any = true; }
          else if (w == "green") { green = arg; color_any = true; }
          else if (w == "blue") { blue = arg; color_any = true; }
          return;
        }
        if (st.Dest == DestInfo) {
          switch (w) {
          case "title": case "author": case "company": case "doccomm": case "subject": case "operator":
          case "keywords": case "comment": case "manager": case "category":
            // The shared buffer starts again for each text field.
            st.InfoName = w; info.Length = 0; return;
          case "creatim": case "revtim": case "printim": case "buptim":
            st.InfoName = w; date = new int[5]; return;
          case "yr": date[0] = arg; return;
          case "mo": date[1] = arg; return;
          case "dy": date[2] = arg; return;
          case "hr": date[3] = arg; return;
          case "min": date[4] = arg; return;
          case "version": case "nofpages": case "nofwords": case "nofchars": case "edmins": case "vern":
            Info[w] = arg; return;
          case "par": case "line": if (st.InfoName != null) info.Append("\r\n"); return;
          case "tab": if (st.InfoName != null) info.Append('\t'); return;
          // RTF writes code points above 32767 as negative numbers, and adding 65536 gives them
          // back: -3913 becomes 61623.
          case "u": if (st.InfoName != null) info.Append((char)(arg < 0 ? arg + 65536 : arg)); SkipFallback(); return;
          }
          return;
        }
        switch (w) {
        // Document
        case "paperw": PaperWidth = arg; break;
        case "paperh": PaperHeight = arg; break;
        case "uc": st.SkipUnicode = arg; break;
        // Characters
        case "plain": st.Char.Reset(); break;
        case "f": st.Char.Font = arg; break;
        // \fs with no number goes back to 12 points.
        case "fs": st.Char.Half = has ? arg : 24; break;
        case "b": st.Char.Bold = !has || arg != 0; break;
        case "i": st.Char.Italic = !has || arg != 0; break;
        case "ul": st.Char.Under = !has || arg != 0; break;
        case "ulnone": st.Char.Under = false; break;
        case "sub": st.Char.Sub = true; st.Char.Super = false; break;
        case "super": st.Char.Super = true; st.Char.Sub = false; break;
        case "nosupersub": st.Char.Sub = false; st.Char.Super = false; break;
        case "cf": st.Char.Color = arg; break;
        case "v": st.Char.Hidden = !has || arg != 0; break;
        // Paragraphs
        case "pard": st.Par.Reset(); break;
        case "ql": case "qj": st.Par.Align = 0; break;
        case "qc": st.Par.Align = 1; break;
        case "qr": st.Par.Align = 2; break;
        case "li": st.Par.Left = arg; break;
        case "ri": st.Par.Right = arg; break;
        case "fi": st.Par.First = arg; break;
        case "sb": st.Par.Before = arg; break;
        case "sa": st.Par.After = arg; break;
        case "intbl": st.Par.InTable = true; break;
        case "tx": st.Par.Tabs.Add(arg); break;
        case "par": EndPara(true); break;
        case "line": Text("\n"); break;
        case "tab": Text("\t"); break;
        case "page":
          // The open paragraph ends and any open table closes first, so the break stands between
          // them in Blocks.
          if (para.Runs.Count > 0) EndPara(false);
          EndTable();
          Blocks.Add(new PageBreak());
          break;
        // Special characters
        case "u": PutChar((char)(arg < 0 ? arg + 65536 : arg)); SkipFallback(); break;
        case "emdash": PutChar('\u2014'); break;
        case "endash": PutChar('\u2013'); break;
        case "bullet": PutChar('\u2022'); break;
        case "lquote": PutChar('\u2018'); break;
        case "rquote": PutChar('\u2019'); break;
        case "ldblquote": PutChar('\u201C'); break;
        case "rdblquote": PutChar('\u201D'); break;
        case "emspace": case "enspace": case "qmspace": PutChar(' '); break;
        // Tables
        case "trowd": def = new RowDef(); break;
        case "trleft": def.Left = arg; break;
        case "trgaph": def.Gap = arg; break;
        // A negative \trrh is taken by its size, -400 becoming 400; RowAt uses it as the least row
        // height.
        case "trrh": def.Height = Math.Abs(arg); break;
        case "trhdr": def.Header = true; break;
        case "cellx":
          while (def.Shade.Count < def.CellX.Count + 1) def.Shade.Add(-1);
          while (def.Borders.Count < def.CellX.Count + 1) def.Borders.Add(new Border[4]);
          def.CellX.Add(arg);
          border = null;
          break;
        case "clcbpat":
          while (def.Shade.Count < def.CellX.Count + 1) def.Shade.Add(-1);
          // \clcbpat must come before its cell's \cellx, because the slot is chosen by the number
          // of cells defined so far.
          def.Shade[def.CellX.Count] = arg;
          break;
        case "clbrdrt": border = CellBorder(0); break;
        case "clbrdrl": border = CellBorder(1); break;
        case "clbrdrb": border = CellBorder(2); break;
        case "clbrdrr": border = CellBorder(3); break;
        case "trbrdrt": border = def.RowBorders[0] = new Border(); border.Width = 15; break;
        case "trbrdrl": border = def.RowBorders[1] = new Border(); border.Width = 15; break;
        case "trbrdrb": border = def.RowBorders[2] = new Border(); border.Width = 15; break;
        case "trbrdrr": border = def.RowBorders[3] = new Border(); border.Width = 15; break;
        case "trbrdrh": border = def.RowBorders[4] = new Border(); border.Width = 15; break;
        case "trbrdrv": border = def.RowBorders[5] = new Border(); border.Width = 15; break;
        // These act on the border named last, whether a cell border or a row border.
        case "brdrw": if (border != null) border.Width = arg; break;
        case "brdrcf": if (border != null) border.Color = arg; break;
        case "brdrnone": if (border != null) border.Width = 0; break;
        case "cell": EndCell(); break;
        case "row": EndRow(); break;
        }
      }

      private void SkipFallback() {
        for (int k = 0; k < st.SkipUnicode && pos < src.Length; k++) {
          if (src[pos] == '\\') {
            // a fallback written as \'hh
            if (pos + 1 < src.Length && src[pos + 1] == '\'') pos += 4;
            else break;
          }
          else if (src[pos] == '{' || src[pos] == '}') break;
          else pos++;
        }
      }
    }

    //  ........................................  ........................................
    //
    //    Setting on the canvas
    //
    //  ........................................  ........................................

    internal class RtfLayout {
      /// <summary>
      /// left and right are the canvas margins as found; cells and paragraphs change the canvas
      /// margins, and these values are put back.
      /// </summary>
      private Canvas c;
      private int left, right;     // the canvas's margins: where the text stands
      /// <summary>
      /// page_used says whether anything has been set on this page; a page break counts only then.
      /// </summary>
      private bool page_used;
      /// <summary>
      /// The heading rows of the table being set, kept so they can go again at the top of a new
      /// page.
      /// </summary>
      private ArrayList headers = new ArrayList();
      private Hashtable fonts;
      private ArrayList colors;

      public RtfLayout(Canvas a_canvas) {
        c = a_canvas;
      }

      public void Set(ArrayList blocks) {
        Set(blocks, null, null);
      }

      /// <summary>
      /// Margins, indent and justify are saved first and put back in finally, even if a block
      /// throws.
      /// </summary>
      public void Set(ArrayList blocks, Hashtable a_fonts, ArrayList a_colors) {
        fonts = a_fonts;
        colors = a_colors;
        left = c.MarginLeft;
        right = c.MarginRight;
        int indent = c.MarginIndent;
        int justify = c.Justify;
        c.PageNumber = c.PageNumber;
        page_used = false;
        bool pending = false;
        object before = null;
        try {
          foreach (object b in blocks) {
            if (b is PageBreak) {
              // A break only marks a new page as pending. The page is added when a later block
              // comes, so a break at the end adds no page, and two breaks in a row or a break on
              // an empty page add at most one.
              if (page_used) pending = true;
              before = b;
              continue;
            }
            if (pending) {
              NextPage();
              pending = false;
            }
            if (b is Para) {
              headers.Clear();
              // The space before a paragraph is left out when it starts at the top margin.
              SetPara((Para)b, left, right, c.CursorY == c.MarginTop);
            }
            else if (b is Row) {
              // Headings carry on only across rows that follow one another; a row after a
              // paragraph starts a new table.
              if (!(before is Row)) headers.Clear();
              SetRow((Row)b);
            }
            before = b;
          }
          c.Settle();
        }
        finally {
          c.FlowBreak = true;
          c.MarginLeft = left;
          c.MarginRight = right;
          c.MarginIndent = indent;
          c.Justify = justify;
        }
      }

      /// <summary>
      /// Moves on by raising the canvas page number and resetting the left margin; page_used goes
      /// back to false.
      /// </summary>
      private void NextPage() {
        c.MarginLeft = left;
        c.PageNumber = c.PageNumber + 1;
        page_used = false;
      }

      private void Format(CharFormat f) {
        string name = fonts != null ? (string)fonts[f.Font] : null;
        // A font missing from the table is set as Arial.
        c.FontName = name != null ? name : "Arial";
        // Half points round up to whole points, with at least 1: 21 gives 11 and 24 gives 12.
        c.FontSize = Math.Max(1, (f.Half + 1) / 2);
        c.FontBold = f.Bold;
        c.FontItalic = f.Italic;
        c.FontUnder = f.Under;
        c.FontSub = f.Sub;
        c.FontSuper = f.Super;
        c.ColorOfText = ColorOf(f.Color);
      }

      private Color ColorOf(int index) {
        // Index 0 and any index past the table give black, so \cf0 is black whatever colour entry
        // 0 holds.
        if (colors != null && index > 0 && index < colors.Count) return (Color)colors[index];
        return Color.Black;
      }

      private void SetPara(Para p, int a_left, int a_right, bool at_top) {
        ParFormat f = p.Format;
        // The margins given, the table's or a cell's, are widened by the paragraph's own indents.
        c.MarginLeft = a_left + f.Left;
        c.MarginRight = a_right + f.Right;
        c.MarginIndent = f.First;
        c.Justify = f.Align;
        if (!at_top) c.CursorY = c.CursorY + f.Before;
        c.CursorX = c.MarginLeft + f.First;
        int[] tabs = null;
        if (f.Tabs.Count > 0) {
          tabs = new int[f.Tabs.Count];
          // \tx positions count from the paragraph's left indent here: \li720 with \tx2160 gives
          // 1440. They are sorted because \tx may come in any order.
          for (int i = 0; i < tabs.Length; i++) tabs[i] = (int)f.Tabs[i] - f.Left;
          Array.Sort(tabs);
        }
        foreach (Run r in p.Runs) {
          Format(r.Format);
          if (r.Text == "\t") c.PutTab(tabs);
          else if (r.Text == "\n") c.NewLine();
          else PutText(r.Text);
        }
        // The mark's format is set before NewParagraph, so an empty paragraph still takes its font
        // height.
        Format(p.Mark);
        c.NewParagraph();
        c.CursorY = c.CursorY + f.After;
        page_used = true;
      }

      // Text with the commands in it
      private void PutText(string t) {
        // Braces here are literal text, from "\{" and "\}" in the RTF. Text with no closing brace
        // is written as it is, and a command is seen only if it lies within one run, that is, in
        // one format.
        int i = 0;
        while (i < t.Length) {
          int a = t.IndexOf('{', i);
          int b = a >= 0 ? t.IndexOf('}', a) : -1;
          if (a < 0 || b < 0) {
            c.PutText(t.Substring(i));
            break;
          }
          if (a > i) c.PutText(t.Substring(i, a - i));
          string cmd = t.Substring(a + 1, b - a - 1);
          // A command that is not recognised is written out as it stands, braces included.
          if (!Command(cmd)) c.PutText(t.Substring(a, b - a + 1));
          i = b + 1;
        }
      }

      private bool Command(string cmd) {
        string[] f = cmd.Split(',');
        // Fields are unescaped after the split, so an escaped comma stays inside its field; each
        // field is then trimmed.
        for (int i = 0; i < f.Length; i++) f[i] = CanvasEscape.In(f[i]).Trim();
        int[] v = new int[f.Length];
        switch (f[0]) {
        case "Image":
          if (f.Length != 7) return false;
          // Image needs seven fields, with x, y, w and h whole numbers; otherwise the text is
          // written as it stands.
          for (int i = 1; i <= 4; i++) if (!int.TryParse(f[i], out v[i])) return false;
          Bitmap map;
          try {
            map = Picture.SafeLoad(f[5]);
          }
          catch (Exception e) {
            // A file that does not load stops the whole layout, with the file named in the
            // message.
            throw new Exception("Template.ToCanvas - Cannot load image \""+f[5]+"\" {"+e.Message+"}");
          }
          // flow is compared without case; any value other than True sets the image at a fixed
          // place on the page.
          bool flow = string.Compare(f[6], "True", true) == 0;
          // The inline call takes the width and height first, then the x and y offset.
          if (flow) c.PutImageInline(map, v[3], v[4], v[1], v[2], true);
          else c.PutImage(v[1], v[2], v[3], v[4], map, true);
          return true;
        case "Need":
          if (f.Length != 2 || !int.TryParse(f[1], out v[1])) return false;
          // Settle comes first so that CursorY includes any line still waiting to be set.
          c.Settle();
          // A new page comes only when something already stands on this page and the depth does
          // not fit. With the cursor at 14000, a need of 2000 and a limit of 15000, 16000 passes
          // the limit.
          if (c.CursorY > c.MarginTop && c.CursorY + v[1] > c.BottomLimit) {
            int x = c.MarginLeft;
            NextPage();
            // The paragraph's left margin is kept across the page, and the cursor goes to its
            // indent.
            c.MarginLeft = x;
            c.CursorX = c.MarginLeft + c.MarginIndent;
          }
          return true;
        }
        return false;
      }

      private void SetRow(Row r) {
        int top = c.CursorY;
        // The row is drawn once to measure it. If it runs past the bottom and is not at the top of
        // the page, its items are rolled back to the mark, a page is added, the headings are drawn
        // again (unless this row is itself a heading), and the row is drawn once more. A row
        // taller than a whole page is set as it is.
        c.FlowBreak = false;
        int mark = c.ItemMark();
        int h = RowAt(r, top, mark);
        if (top + h > c.BottomLimit && top > c.MarginTop) {
          c.ItemRollback(mark);
          NextPage();
          if (!r.Def.Header) {
            foreach (Row hr in headers) {
              int y = c.CursorY;
              int hh = RowAt(hr, y, c.ItemMark());
              c.CursorY = y + hh;
            }
          }
          top = c.CursorY;
          h = RowAt(r, top, c.ItemMark());
        }
        c.FlowBreak = true;
        // The cursor goes below the row, and the margins changed by the cells are put back.
        c.CursorY = top + h;
        c.MarginLeft = left;
        c.MarginRight = right;
        // A heading row is stored only after it is set, so it is never repeated above itself.
        if (r.Def.Header) headers.Add(r);
        page_used = true;
      }

      private const int Pad = 30;  // above and below the text of a cell

      private int RowAt(Row r, int top, int mark) {
        RowDef d = r.Def;
        int width = c.PageWidth;
        int n = r.Cells.Count;
        int[] x0 = new int[n], x1 = new int[n];
        // Each cell starts where the one before ends, the first at left plus \trleft. With left
        // 1440, \trleft 0 and \cellx 2880 and 5760, the cells span 1440..4320 and 4320..7200; a
        // cell with no \cellx is 1440 wide.
        int at = left + d.Left;
        for (int i = 0; i < n; i++) {
          x0[i] = at;
          x1[i] = i < d.CellX.Count ? left + (int)d.CellX[i] : at + 1440;
          at = x1[i];
        }
        int bottom = top + d.Height;
        for (int i = 0; i < n; i++) {
          c.CursorY = top + Pad;
          bool first = true;
          foreach (Para p in (ArrayList)r.Cells[i]) {
            // The right margin is the distance from the page's right edge: PageWidth 12240, x1
            // 4320 and a gap of 108 give 8028.
            SetPara(p, x0[i] + d.Gap, width - (x1[i] - d.Gap), first);
            first = false;
          }
          c.Settle();
          // The row is as tall as its tallest cell plus the pad, and at least \trrh.
          bottom = Math.Max(bottom, c.CursorY + Pad);
        }
        int h = bottom - top;
        for (int i = 0; i < n; i++) {
          int s = i < d.Shade.Count ? (int)d.Shade[i] : -1;
          // The fill is given the mark taken before the cells were drawn. Index 0 and "none" (-1)
          // give no fill.
          if (s > 0) c.ItemFill(mark, new Rectangle(x0[i], top, x1[i] - x0[i], h), ColorOf(s));
          Border[] b = i < d.Borders.Count ? (Border[])d.Borders[i] : new Border[4];
          // The cell's own border wins. Otherwise top and bottom take the outer row border, then
          // the inside horizontal one; left and right take the outer border only at the first and
          // last cell, and the inside vertical one between cells.
          Border bt = b[0] != null ? b[0] : d.RowBorders[0] != null ? d.RowBorders[0] : d.RowBorders[4];
          Border bl = b[1] != null ? b[1] : (i == 0 ? d.RowBorders[1] : d.RowBorders[5]);
          Border bb = b[2] != null ? b[2] : d.RowBorders[2] != null ? d.RowBorders[2] : d.RowBorders[4];
          Border br = b[3] != null ? b[3] : (i == n - 1 ? d.RowBorders[3] : d.RowBorders[5]);
          Line(bt, x0[i], top, x1[i], top);
          Line(bl, x0[i], top, x0[i], bottom);
          Line(bb, x0[i], bottom, x1[i], bottom);
          Line(br, x1[i], top, x1[i], bottom);
        }
        return h;
      }

      private void Line(Border b, int xa, int ya, int xb, int yb) {
        // A missing border, or one with no width, draws nothing.
        if (b == null || b.Width <= 0) return;
        c.ColorOfLine = ColorOf(b.Color);
        c.PutLine(xa, ya, xb, yb, b.Width);
      }
    }
  }

}
