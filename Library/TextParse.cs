using System;
using System.Collections;
using System.Globalization;


namespace Library
{
	/// <summary>
	/// Position of a TextParse in its text. Values are copied in and out (TheCursor), so a saved
	/// cursor is not moved by later reads.
	/// </summary>
	public class TextParseCursor
	{
		/// <summary>Index of the next character to read.</summary>
		public int index;
		/// <summary>1-based line of that character.</summary>
		public int line;
		/// <summary>The last word read was the last one of its line.</summary>
		public bool eol;

		public TextParseCursor()
		{
			Rewind();
		}

		public void Rewind()
		{
			index = 0;
			line = 1;
			eol = false;
		}

		public void Copy(TextParseCursor cursor)
		{
			index = cursor.index;
			line = cursor.line;
			eol = cursor.eol;
		}
	}

	/// <summary>
	/// One word read by TextParse. text is the word as written, without quotes and with escapes
	/// resolved. type and data are the typed value (AutoType names: "String", "Int64", "Decimal",
	/// "Boolean", "DateTime"); a double-quoted word is always a "String"; a single-quoted one is
	/// typed from its text, which is how a date literal is written. Punctuation marks are one-
	/// character "String" words. index holds the words between brackets after the word: a[i] has
	/// one, a[i,j] and a[i][j] two.
	/// </summary>
	public class TextParseWord
	{
		public string text;
		public object data;
		public string type;
		public bool quoted;
		public char quote;
		public ArrayList index;

		public TextParseWord()
		{
			text = String.Empty;
			data = String.Empty;
			type = "String";
			quoted = false;
			quote = (char)0;
			index = new ArrayList();
		}
	}

	/// <summary>
	/// Tokenizer for the library's text formats: InitFile (key = value lines), Packet (name =
	/// value, name = {a,b} lines) and ScriptEngine (command lines). Words are separated by blanks;
	/// the marks = { } [ ] ( ) , ; : + - * / &lt; &gt; ! | are words of their own; "..." and '...'
	/// are literals with backslash escapes (\" \' \\ \t \r \n). NextWord crosses line ends;
	/// EndOfLine tells whether the word just read ended its line.
	/// </summary>
	public class TextParse
	{
		private string data;
		private TextParseCursor cursor;

		private const string Marks = "={}[](),;:+-*/<>!|";

		public TextParse()
		{
			data = String.Empty;
			cursor = new TextParseCursor();
		}

		/// <summary>
		/// Takes the text to read and goes back to its start.
		/// </summary>
		public void FileText(string text)
		{
			data = (text == null) ? String.Empty : text;
			Rewind();
		}

		public void Rewind()
		{
			cursor.Rewind();
		}

		/// <summary>
		/// The word just read was the last of its line. Setting it true makes SkipLine callers
		/// (ScriptEngine) treat the line as done; setting it false starts a new line for them.
		/// </summary>
		public bool EndOfLine
		{
			get { return cursor.eol; }
			set { cursor.eol = value; }
		}

		/// <summary>
		/// No word is left: only blanks and line ends remain.
		/// </summary>
		public bool EndOfFile
		{
			get
			{
				int i = cursor.index;
				int line = cursor.line;
				SkipSpace(ref i, ref line, true);
				return i >= data.Length;
			}
		}

		/// <summary>
		/// 1-based line of the next word to be read (of the end of the text when none is left).
		/// </summary>
		public int LineNumber
		{
			get
			{
				int i = cursor.index;
				int line = cursor.line;
				SkipSpace(ref i, ref line, true);
				return line;
			}
		}

		public TextParseCursor TheCursor
		{
			get
			{
				TextParseCursor c = new TextParseCursor();
				c.Copy(cursor);
				return c;
			}
			set
			{
				cursor.Copy(value);
			}
		}

		/// <summary>
		/// Reads the next word, on this line or a later one, and sets EndOfLine when nothing but
		/// blanks follows it on its line. Past the last word it throws.
		/// </summary>
		public TextParseWord NextWord()
		{
			int i = cursor.index;
			int line = cursor.line;

			SkipSpace(ref i, ref line, true);
			if (i >= data.Length)
				throw new Exception("Library.TextParse - Unexpected end of file in line " + line.ToString());

			TextParseWord w = ReadWord(ref i, ref line);

			// Blanks after the word are passed; a line end or the end of the text closes the line.
			SkipSpace(ref i, ref line, false);
			cursor.index = i;
			cursor.line = line;
			cursor.eol = (i >= data.Length || IsLineEnd(data[i]));

			return w;
		}

		/// <summary>
		/// Drops the rest of the current line, line end included.
		/// </summary>
		public void SkipLine()
		{
			int i = cursor.index;
			int line = cursor.line;

			while (i < data.Length && !IsLineEnd(data[i]))
				i++;
			SkipLineEnd(ref i, ref line);

			cursor.index = i;
			cursor.line = line;
			cursor.eol = true;
		}

		/// <summary>
		/// Writes text as a literal that NextWord reads back unchanged: in quotes, with the quote,
		/// the backslash and the control characters escaped.
		/// </summary>
		public static string Escape(string text, char quote)
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder();

			s.Append(quote);
			if (text != null)
			{
				foreach (char c in text)
				{
					if (c == quote || c == '\\')
					{
						s.Append('\\');
						s.Append(c);
					}
					else if (c == '\t')
						s.Append("\\t");
					else if (c == '\r')
						s.Append("\\r");
					else if (c == '\n')
						s.Append("\\n");
					else
						s.Append(c);
				}
			}
			s.Append(quote);

			return s.ToString();
		}

		#region Reading

		private static bool IsLineEnd(char c)
		{
			return c == '\n' || c == '\r';
		}

		/// <summary>
		/// Blanks, and the byte order mark a text editor may leave at the start of a file.
		/// </summary>
		private static bool IsBlank(char c)
		{
			return !IsLineEnd(c) && (Char.IsWhiteSpace(c) || c == '\uFEFF');
		}

		private static bool IsMark(char c)
		{
			return Marks.IndexOf(c) >= 0;
		}

		/// <summary>
		/// Passes one line end ("\r\n", "\n" or a lone "\r") and counts it.
		/// </summary>
		private void SkipLineEnd(ref int i, ref int line)
		{
			if (i < data.Length && data[i] == '\r')
			{
				i++;
				if (i < data.Length && data[i] == '\n')
					i++;
				line++;
			}
			else if (i < data.Length && data[i] == '\n')
			{
				i++;
				line++;
			}
		}

		private void SkipSpace(ref int i, ref int line, bool lines)
		{
			while (i < data.Length)
			{
				char c = data[i];
				if (IsBlank(c))
					i++;
				else if (lines && IsLineEnd(c))
					SkipLineEnd(ref i, ref line);
				else
					break;
			}
		}

		/// <summary>
		/// A '+' or '-' is the sign of a number when a digit follows it and it does not come after
		/// a value (a word, a literal, ')' or ']'): "x = -5" holds -5, "a - 5" and "a-5" a minus.
		/// </summary>
		private bool IsSign(int i)
		{
			char c = data[i];
			if (c != '+' && c != '-')
				return false;
			if (i + 1 >= data.Length || !Char.IsDigit(data[i + 1]))
				return false;

			int j = i - 1;
			while (j >= 0 && IsBlank(data[j]))
				j--;
			if (j < 0 || IsLineEnd(data[j]))
				return true;
			char p = data[j];
			return IsMark(p) && p != ')' && p != ']';
		}

		private TextParseWord ReadWord(ref int i, ref int line)
		{
			TextParseWord w = new TextParseWord();
			char c = data[i];

			if (c == '"' || c == '\'')
			{
				// Literal
				w.text = ReadLiteral(ref i, ref line, c);
				w.quoted = true;
				w.quote = c;
				if (c == '\'')
				{
					// A date literal: any date the invariant culture reads ('2004-01-31',
					// 'Jan 31, 2004', '01/31/2004 10:30'); other text is typed as AutoType does.
					DateTime date;
					if (DateTime.TryParse(w.text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
					{
						w.type = "DateTime";
						w.data = date;
					}
					else
					{
						w.type = AutoType.Test(w.text);
						w.data = TypedData(w.text, w.type);
					}
				}
				else
				{
					w.type = "String";
					w.data = w.text;
				}
			}
			else if (IsMark(c) && !IsSign(i))
			{
				// Mark
				w.text = c.ToString();
				w.data = w.text;
				i++;
			}
			else
			{
				// Name or number
				int start = i;
				i++;
				while (i < data.Length)
				{
					char d = data[i];
					if (IsBlank(d) || IsLineEnd(d) || IsMark(d) || d == '"' || d == '\'')
						break;
					i++;
				}
				w.text = data.Substring(start, i - start);
				w.type = AutoType.Test(w.text);
				w.data = TypedData(w.text, w.type);
			}

			// Index: brackets right after the word
			while (i < data.Length && data[i] == '[')
			{
				i++;
				bool done = false;
				while (!done)
				{
					SkipSpace(ref i, ref line, false);
					if (i >= data.Length || IsLineEnd(data[i]) || data[i] == ']' || data[i] == ',')
						throw new Exception("Library.TextParse - Invalid index in line " + line.ToString());
					w.index.Add(ReadWord(ref i, ref line));
					SkipSpace(ref i, ref line, false);
					if (i < data.Length && data[i] == ',')
						i++;
					else if (i < data.Length && data[i] == ']')
					{
						i++;
						done = true;
					}
					else
						throw new Exception("Library.TextParse - Invalid index in line " + line.ToString());
				}
			}

			return w;
		}

		/// <summary>
		/// Reads a literal that starts at i with the quote q; a literal may run over line ends,
		/// which are counted. A missing closing quote throws.
		/// </summary>
		private string ReadLiteral(ref int i, ref int line, char q)
		{
			int first = line;
			System.Text.StringBuilder s = new System.Text.StringBuilder();

			i++;
			while (true)
			{
				if (i >= data.Length)
					throw new Exception("Library.TextParse - Unterminated literal in line " + first.ToString());
				char c = data[i];
				if (c == q)
				{
					i++;
					break;
				}
				if (c == '\\' && i + 1 < data.Length)
				{
					char e = data[i + 1];
					i += 2;
					switch (e)
					{
						case 't':
							s.Append('\t');
							break;
						case 'r':
							s.Append('\r');
							break;
						case 'n':
							s.Append('\n');
							break;
						default:
							// \" \' \\ and any other escaped character stand for themselves.
							s.Append(e);
							break;
					}
					continue;
				}
				if (IsLineEnd(c))
				{
					int before = i;
					SkipLineEnd(ref i, ref line);
					s.Append(data, before, i - before);
					continue;
				}
				s.Append(c);
				i++;
			}

			return s.ToString();
		}

		/// <summary>
		/// Numbers are read in the invariant culture, so "1.5" is one and a half on every machine;
		/// the other types convert as AutoType does.
		/// </summary>
		private static object TypedData(string text, string type)
		{
			switch (type)
			{
				case "Int64":
					{
						long n;
						if (Int64.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out n))
							return n;
						break;
					}
				case "Decimal":
					{
						decimal n;
						if (Decimal.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out n))
							return n;
						break;
					}
			}
			return AutoType.Data(text, type);
		}

		#endregion
	}

	/// <summary>
	/// Names of script variables, commands and labels: a letter or '_', then letters, digits or
	/// '_' (ASCII, as InitFile keys).
	/// </summary>
	public class ScriptIdentity
	{
		public static bool Validate(string name)
		{
			if (name == null || name.Length == 0)
				return false;
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				bool ok = ('A' <= c && c <= 'Z') || ('a' <= c && c <= 'z') || c == '_' || (i > 0 && '0' <= c && c <= '9');
				if (!ok)
					return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Entry of the ScriptEngine block stack: data names the open block ("If", "Else", "Do").
	/// </summary>
	public class StackObject
	{
		public object data;

		public StackObject(object data)
		{
			this.data = data;
		}
	}

	/// <summary>
	/// Result of "Return" with no value (or a null one): ScriptEngine.Process stops and returns
	/// null, where a plain null result means "go on with the next line".
	/// </summary>
	public class NullReturn
	{
	}
}
