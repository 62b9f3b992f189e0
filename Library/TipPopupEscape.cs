/*
 * Converts text to and from the popup markup's escaping, in which an underscore makes the next
 * character literal. Out doubles every underscore and puts one before every tilde. Unescape drops
 * each escaping underscore and keeps the character after it.
 */
namespace Library {
////////////////////////////////////////////////////////////////
public class TipPopupEscape {
  //////////////////////////////////////////////////////////////
  // Coding
  //////////////////////////////////////////////////////////////
  public static string Out(string t) {
    // Escape out
    t = t.Replace("_", "__");
    // Underscores must be doubled first, or the underscores added before tildes would be doubled
    // too. Example: "a_~" becomes "a__~" and then "a___~".
    t = t.Replace("~", "_~");
    return t;
  }

  //////////////////////////////////////////////////////////////
  // Decoding
  //////////////////////////////////////////////////////////////
  public static string Unescape(string t) {
    // Unescape in
    string w = string.Empty;
    bool e = false;
    for (int n = t.Length, i = 0; i < n; i++) {
      char c = t[i];
      // Control
      if (!e && c == '_') {
        // The escaped character is appended as is, even another underscore. "a___~" gives "a_~",
        // and a lone trailing underscore is dropped.
        e = true;
        continue;
      }
      // Normal
      w += c;
      e = false;
    }
    return w;
  }
}
////////////////////////////////////////////////////////////////
}
