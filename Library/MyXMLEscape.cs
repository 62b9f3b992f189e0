/*
 * Escapes text for XML attribute values with entity references and reverses that; In also decodes
 * &apos; and &#x9;, which Out never produces, and leaves single quotes and tabs unescaped on
 * output.
 */
using System;

namespace Library
{
    public class MyXMLEscape
    {
        public static string Out(string t)
        {
            // Ampersands go first so the entities added below stay intact, e.g. "<" becomes "&lt;"
            // rather than "&amp;lt;".
            t = t.Replace("&", "&amp;");
            t = t.Replace("\n", "&#xA;");
            t = t.Replace("\r", "&#xD;");
            t = t.Replace(">", "&gt;");
            t = t.Replace("<", "&lt;");
            t = t.Replace("\"", "&quot;");
            return t;
        }
        public static string In(string t)
        {
            t = t.Replace("&quot;", "\"");
            t = t.Replace("&apos;", "'");
            t = t.Replace("&lt;", "<");
            t = t.Replace("&gt;", ">");
            // Decoded after &quot;, &lt; and &gt;, so "&amp;lt;" yields "&lt;" rather than "<".
            t = t.Replace("&amp;", "&");
            t = t.Replace("&#xD;", "\r");
            t = t.Replace("&#xA;", "\n");
            t = t.Replace("&#x9;", "\t");
            return t;
        }
    }
}
