/*
 * Serves as the base class for script commands: a subclass overrides Keyword and Process, and
 * Process uses the protected helpers to turn parsed words into values or assignments in a Packet.
 * GetObject does the core resolution: a word becomes a literal, a variable's value, or a cell of
 * an array with one index. It widens Int16/Int32 to long and float/double to decimal, and it
 * rejects any other type. The typed Get* helpers and SetVariable build on GetObject. TypeResolve
 * brings two operands to one type. Nothing in this class invokes the callback fields.
 */
using System;
using System.Collections;

namespace Library

{
	// The Callback* delegates are declared once, in Main.cs, with the signatures ScriptEngine
	// binds.

	public abstract class ScriptCommand
	{
		/// <summary>
		/// These public delegate fields stay null until something outside assigns them, so an
		/// override that invokes one earlier gets a NullReferenceException.
		/// </summary>
		public CallbackScriptJump ScriptJump;
		public CallbackReadNext ReadNext;
		public CallbackReadWord ReadWord;
		public CallbackReadLine ReadLine;
		public CallbackStackPush StackPush;
		public CallbackStackPeek StackPeek;
		public CallbackStackPull StackPull;
		public CallbackStackLoop StackLoop;

		public virtual string Keyword
		{
			get
			{
				// The base returns the empty string unless a subclass overrides the property.
				return String.Empty;
			}
		}
		public virtual object Process(Packet bank, ArrayList words)
		{
			// The default does nothing and returns null.
			return null;
		}

		protected string GetEqual(TextParseWord w)
		{
			string result = String.Empty;
			bool error = true;
			// A token counts only when it is unindexed, unquoted and of type "String", so a quoted
			// "=" is a literal and throws here.
			if (w.index.Count == 0 && !w.quoted && w.type == "String")
			{
				if (w.text == "=")
				{
					error = false;
					result = w.text;
				}
			}
			if (error)
			{
				throw new Exception("\"=\" expected");
			}
			return result;
		}
		protected string GetCompare(TextParseWord w)
		{
			string result = String.Empty;
			bool error = true;
			if (w.index.Count == 0 && !w.quoted && w.type == "String")
			{
				// "!" is accepted as one of the four single-character comparison tokens.
				if (w.text == "<" || w.text == ">" || w.text == "=" || w.text == "!")
				{
					error = false;
					result = w.text;
				}
			}
			if (error)
			{
				throw new Exception("\"<\", \">\", \"=\", or \"!\" expected");
			}
			return result;
		}
		protected string GetOperator(TextParseWord w)
		{
			string result = String.Empty;
			bool error = true;
			if (w.index.Count == 0 && !w.quoted && w.type == "String")
			{
				// Only these four single-character operators pass; any other token throws.
				if (w.text == "+" || w.text == "-" || w.text == "*" || w.text == "/")
				{
					error = false;
					result = w.text;
				}
			}
			if (error)
			{
				throw new Exception("\"+\", \"-\", \"*\", or \"/\" expected");
			}
			return result;
		}
		protected string GetKeyword(TextParseWord w)
		{
			string result = String.Empty;
			bool error = true;
			if (w.index.Count == 0 && !w.quoted && w.type == "String")
			{
				// Any name that passes ScriptIdentity.Validate is returned; whether it is a known
				// command is left to the caller.
				if (ScriptIdentity.Validate(w.text))
				{
					error = false;
					result = w.text;
				}
			}
			if (error)
			{
				throw new Exception("Syntax error");
			}
			return result;
		}
		protected object GetObject(TextParseWord w, Packet bank)
		{
			object cell = null;
			
			// check is unindexed
			if (w.index.Count == 0)
			{
				// return as literal
				if (w.quoted)
				{
					cell = w.text;
				}

				// otherwise is variable
				else if (w.type == "String")
				{
					if (ScriptIdentity.Validate(w.text))
					{
						// An undefined variable leaves cell null instead of throwing, so callers
						// receive null.
						if (bank.TestValue(w.text))
						{
							cell = bank[w.text];
						}
					}
					else
					{
						throw new Exception("Variable name \"" + w.text + "\" not valid");
					}
				}

				// otherwise return the object
				else
				{
					// Unquoted words whose type is not "String" already carry a parsed value in
					// data, which is then widened below.
					cell = w.data;
				}
			}

			// otherwise is indexed
			else
			{
				// An index may follow only a bare name, never a quoted literal.
				if (w.quoted)
				{
					// syntax error
					throw new Exception("Syntax error");
				}
				if (w.type == "String")
				{
					if (ScriptIdentity.Validate(w.text))
					{
						// A name that is not an array falls through and yields null.
						if (bank.TestArray(w.text))
						{
							if (w.index.Count == 1)
							{
								// fetch index from
								object obj = this.GetObject((TextParseWord) w.index[0], bank);
								if (obj is long)
								{
									// A long outside the int range makes Convert.ToInt32 throw an
									// OverflowException.
									int index = Convert.ToInt32(obj);
									// An index at or past SizeArray returns null rather than
									// raising an error.
									if (index < bank.SizeArray(w.text))
									{
										cell = bank[w.text, index];
									}
								}
								else
								{
									throw new Exception("Array index must be an integer");
								}
							}
							else
							{
								// more than one level of indexing not available
								throw new Exception("Multiple array index not valid");
							}
						}
					}
					else
					{
						throw new Exception("Variable name \"" + w.text + "\" not valid");
					}
				}
				else
				{
					// syntax error
					throw new Exception("Syntax error");
				}
			}
			if (cell != null)
			{
				// Widening keeps the value space to five types: for example, Int32 5 becomes 5L
				// and double 1.5 becomes 1.5m.
				if (cell is Int16 || cell is Int32)
				{
					cell = Convert.ToInt64(cell);
				}
				if (cell is float || cell is double)
				{
					cell = Convert.ToDecimal(cell);
				}
			}
			if (cell != null)
			{
				// A null cell skips this check, so undefined values reach callers as null.
				if (! (cell is string || cell is long || cell is decimal || cell is bool || cell is DateTime))
				{
					throw new Exception("Unknown object type");
				}
			}
			return cell;
		}
		protected string GetString(TextParseWord w, Packet bank)
		{
			object obj = this.GetObject(w, bank);
			// A null result from an undefined variable fails this test, so it throws "String
			// expected"; the other typed getters behave the same way.
			if (! (obj is string))
			{
				throw new Exception("String expected");
			}
			return (string) obj;
		}
		protected long GetInt64(TextParseWord w, Packet bank)
		{
			object obj = this.GetObject(w, bank);
			if (! (obj is long))
			{
				throw new Exception("Integer expected");
			}
			return (long) obj;
		}
		protected decimal GetDecimal(TextParseWord w, Packet bank)
		{
			object obj = this.GetObject(w, bank);
			if (! (obj is decimal))
			{
				throw new Exception("Decimal expected");
			}
			return (decimal) obj;
		}
		protected bool GetBoolean(TextParseWord w, Packet bank)
		{
			object obj = this.GetObject(w, bank);
			if (! (obj is bool))
			{
				throw new Exception("Boolean expected");
			}
			return (bool) obj;
		}
		protected DateTime GetDateTime(TextParseWord w, Packet bank)
		{
			object obj = this.GetObject(w, bank);
			if (! (obj is DateTime))
			{
				throw new Exception("Date expected");
			}
			return (DateTime) obj;
		}

		// set variable
		protected void SetVariable(TextParseWord w, Packet bank, object data)
		{
			// check is variable
			if (w.quoted)
			{
				// The target must be a bare unquoted name; a literal cannot be assigned.
				throw new Exception("Variable name expected");
			}
			if (w.type == "String")
			{
				if (ScriptIdentity.Validate(w.text))
				{
					if (w.index.Count == 0)
					{
						// put to unindexed cell
						bank[w.text] = data;
					}
					else
					{
						// fetch index from
						if (w.index.Count == 1)
						{
							// put to indexed cell
							object obj = this.GetObject((TextParseWord) w.index[0], bank);
							// The index is resolved the same way as in GetObject and must be a
							// long.
							if (obj is long)
							{
								int index = Convert.ToInt32(obj);
								// Unlike a read, no TestArray or size check is made; the Packet
								// indexer alone handles the write.
								bank[w.text, index] = data;
							}
							else
							{
								throw new Exception("Array index must be an integer");
							}
						}
						else
						{
							throw new Exception("Multiple array index not valid");
						}
					}
				}
				else
				{
					throw new Exception("Variable name \"" + w.text + "\" not valid");
				}
			}
			else
			{
				throw new Exception("Variable name expected");
			}
		}

		protected string TypeResolve(ref object a, ref object b)
		{
			// The helper returns the common type's name and may replace either argument in place.
			// A null takes the other side's default, for example null with 7L sets a to 0L and
			// returns "Int64". A long paired with a decimal is widened, for example 2L with 1.5m
			// sets a to 2m and returns "Decimal". Any other mix throws "Type mismatch".
			string result = String.Empty;
			bool error = false;
			if (a == null)
			{
				if (b == null)
				{
					result = "Null";
				}
				else if (b is string)
				{
					a = String.Empty;
					result = "String";
				}
				else if (b is long)
				{
					a = (long) 0;
					result = "Int64";
				}
				else if (b is decimal)
				{
					a = (decimal) 0;
					result = "Decimal";
				}
				else if (b is bool)
				{
					a = false;
					result = "Boolean";
				}
				else if (b is DateTime)
				{
					// A null paired with a date becomes today's date at midnight.
					a = DateTime.Today;
					result = "DateTime";
				}
				else
				{
					throw new Exception("Unknown type");
				}
			}
			else if (a is string)
			{
				if (b == null)
				{
					b = String.Empty;
					result = "String";
				}
				else if (b is string)
				{
					result = "String";
				}
				else
				{
					error = true;
				}
			}
			else if (a is long)
			{
				if (b == null)
				{
					b = (long) 0;
					result = "Int64";
				}
				else if (b is long)
				{
					result = "Int64";
				}
				else if (b is decimal)
				{
					a = Convert.ToDecimal(a);
					result = "Decimal";
				}
				else
				{
					error = true;
				}
			}
			else if (a is decimal)
			{
				if (b == null)
				{
					b = (decimal) 0;
					result = "Decimal";
				}
				else if (b is long)
				{
					b = Convert.ToDecimal(b);
					result = "Decimal";
				}
				else if (b is decimal)
				{
					result = "Decimal";
				}
				else
				{
					error = true;
				}
			}
			else if (a is bool)
			{
				if (b == null)
				{
					b = false;
					result = "Boolean";
				}
				else if (b is bool)
				{
					result = "Boolean";
				}
				else
				{
					error = true;
				}
			}
			else if (a is DateTime)
			{
				if (b == null)
				{
					b = DateTime.Today;
					result = "DateTime";
				}
				else if (b is DateTime)
				{
					result = "DateTime";
				}
				else
				{
					error = true;
				}
			}
			else
			{
				throw new Exception("Unknown type");
			}
			// Mismatches are collected in the error flag and reported once here, while unknown
			// types throw immediately.
			if (error)
			{
				throw new Exception("Type mismatch");
			}
			return result;
		}
	}

}
