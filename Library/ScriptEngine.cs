/*
 * Runs a small line-based script language. Process reads the first word of each line, matches it
 * against the registered commands ignoring case, and hands the rest of the line to that command's
 * Process. Commands call back into the engine through the handlers that Command attaches, which
 * let them read further lines, jump to a ": label" line, and push, inspect, pop or loop to entries
 * on a block stack. Each stack entry pairs a marker string ("If", "Else", "Do") with the parser
 * position at push time, so If/Else/EndIf skip code by reading ahead, while Do/Loop repeat code by
 * restoring the saved position. A command that returns a non-null value ends the run, and any
 * error is rethrown carrying the line number where the failing line began.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Library
{
	// ScriptEngine
	public class ScriptEngine
	{
		#region Protected

		// StackEntry
		protected class StackEntry
		{
			/// <summary>
			/// Parser position captured when the entry is pushed; SubStackLoop moves the parser
			/// back here so a Do block runs again from just after its Do line.
			/// </summary>
			public TextParseCursor the_cursor;
			/// <summary>
			/// Marker whose string data ("If", "Else" or "Do") tells Else, EndIf and Loop which
			/// block they are closing.
			/// </summary>
			public StackObject the_object;

			// StackEntry
			public StackEntry() {
				// SubStackPush replaces both fields, so these defaults only matter for an entry
				// built elsewhere.
				this.the_cursor = new TextParseCursor();
				this.the_object = null;
			}
		}

		// MySet
		protected class MySet : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "Set";
				}
			}

			// GetWord
			private TextParseWord GetWord(ArrayList words, int i) {
				// Returns word i or throws "Unexpected end of line", so a truncated expression
				// such as "Set x = 1 +" fails here rather than with an index error.
				TextParseWord result = null;
				if (i < words.Count)
					result = (TextParseWord)words[i];
				else
					throw new Exception("Unexpected end of line");
				return result;
			}

			// IsParenOpen
			private bool IsParenOpen(TextParseWord w) {
				bool result = false;
				// A paren counts only as a bare, unquoted, unindexed String word whose whole text
				// is "(", so a quoted "(" stays an ordinary value.
				if (w.index.Count == 0 && !w.quoted && w.type == "String" && w.text == "(")
					result = true;
				return result;
			}

			// IsParenClose
			private bool IsParenClose(TextParseWord w) {
				bool result = false;
				if (w.index.Count == 0 && !w.quoted && w.type == "String" && w.text == ")")
					result = true;
				return result;
			}

			// Expression
			private object Expression(Packet bank, ArrayList words, ref int i, bool paren) {
				// Evaluates strictly left to right with no operator precedence: "1 + 2 * 3" sets
				// first = 1, then 1 + 2 = 3, then 3 * 3 = 9. A "(" recurses with paren true, and
				// the nested call consumes everything up to and including its ")".
				object first = null;
				object second = null;
				TextParseWord w = GetWord(words, i++);
				if (IsParenOpen(w))
					first = Expression(bank, words, ref i, true);
				else if (IsParenClose(w))
					throw new Exception("Unexpected parenthesis");
				else
					first = GetObject(w, bank);
				bool done = false;
				do {
					// Outside parentheses the expression ends at the end of the line; inside them
					// only a ")" ends it, so a missing ")" makes GetWord run past the end and
					// throw.
					if (!(paren) && i == words.Count)
						done = true;
					else {
						w = GetWord(words, i++);
						if (IsParenOpen(w))
							throw new Exception("Unexpected parenthesis");
						else if (IsParenClose(w)) {
							if (paren)
								done = true;
							else
								throw new Exception("Unexpected parenthesis");
						}
						else {
							// After each operand the next word must be an operator, followed by
							// another operand or a parenthesised group.
							string op = GetOperator(w);
							second = null;
							w = GetWord(words, i++);
							if (IsParenOpen(w))
								second = Expression(bank, words, ref i, true);
							else if (IsParenClose(w))
								throw new Exception("Unexpected parenthesis");
							else
								second = GetObject(w, bank);
							// TypeResolve may rewrite both operands by ref and names the type to
							// combine them as; a null or unlisted name leaves first unchanged.
							string tr = TypeResolve(ref first, ref second);
							if (tr != null)
								switch (tr) {
									case "Null":
										break;
									case "String":
										// When GetOperator yields null, the running value is kept
										// and second is not used.
										if (op == null) {}
										else if (op == "+")
											first = (string)first + (string)second;
										else if (op == "-" || op == "*" || op == "/")
											throw new Exception("\"-\", \"*\", and \"/\" not valid for string");
										break;
									case "Int64":
										// Integer division truncates, so 7 / 2 gives 3, and
										// dividing by zero throws DivideByZeroException, which the
										// engine reports with the line number.
										if (op == null) {}
										else if (op == "+")
											first = (Int64)first + (Int64)second;
										else if (op == "-")
											first = (Int64)first - (Int64)second;
										else if (op == "*")
											first = (Int64)first * (Int64)second;
										else if (op == "/")
											first = (Int64)first / (Int64)second;
										break;
									case "Decimal":
										// Decimal division by zero also throws
										// DivideByZeroException.
										if (op == null) {}
										else if (op == "+")
											first = (decimal)first + (decimal)second;
										else if (op == "-")
											first = (decimal)first - (decimal)second;
										else if (op == "*")
											first = (decimal)first * (decimal)second;
										else if (op == "/")
											first = (decimal)first / (decimal)second;
										break;
									case "Boolean":
										// Boolean and DateTime values pass through unchanged but
										// reject every arithmetic operator.
										if (op == null) {}
										else if (op == "+" || op == "-" || op == "*" || op == "/")
											throw new Exception("\"+\", \"-\", \"*\", and \"/\" not valid for boolean");
										break;
									case "DateTime":
										if (op == null) {}
										else if (op == "+" || op == "-" || op == "*" || op == "/")
											throw new Exception("\"+\", \"-\", \"*\", and \"/\" not valid for date");
										break;
								}
						}
					}
				} while (!done);
				return first;
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				// Expects "name = expression": word 0 is the target, word 1 is checked by
				// GetEqual, and the expression runs from word 2 to the end of the line.
				int i = 0;
				TextParseWord w = GetWord(words, i++);
				GetEqual(GetWord(words, i++));
				SetVariable(w, bank, Expression(bank, words, ref i, false));
				// A null result tells the engine loop to go on with the next line.
				return null;
			}
		}

		// MyGoto
		protected class MyGoto : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "Goto";
				}
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				// Takes exactly one word, the label; ScriptJump leaves the parser just after the
				// matching label line, so the engine continues from there.
				if (words.Count == 1) {
					TextParseWord w = (TextParseWord)words[0];
					ScriptJump(w);
				}
				else
					throw new Exception("Wrong number of parameters");
				return null;
			}
		}

		// MyReturn
		protected class MyReturn : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "Return";
				}
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				// A bare Return yields NullReturn rather than null, because the engine loop reads
				// a null result as "keep running".
				object result = null;
				if (words.Count == 0)
					result = new NullReturn();
				else if (words.Count == 1) {
					TextParseWord w = (TextParseWord)words[0];
					result = GetObject(w, bank);
					// A value that evaluates to null is wrapped the same way, so the script still
					// stops.
					if (result == null)
						result = new NullReturn();
				}
				else
					throw new Exception("Wrong number of parameters");
				return result;
			}
		}

		// MyIf
		protected class MyIf : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "If";
				}
			}

			// GetWord
			private TextParseWord GetWord(ArrayList words, int i) {
				// Same bounds check as in MySet: running off the end of the line throws
				// "Unexpected end of line".
				TextParseWord result = null;
				if (i < words.Count)
					result = (TextParseWord)words[i];
				else
					throw new Exception("Unexpected end of line");
				return result;
			}

			// IsParenOpen
			private bool IsParenOpen(TextParseWord w) {
				bool result = false;
				if (w.index.Count == 0 && !w.quoted && w.type == "String" && w.text == "(")
					result = true;
				return result;
			}

			// IsParenClose
			private bool IsParenClose(TextParseWord w) {
				bool result = false;
				if (w.index.Count == 0 && !w.quoted && w.type == "String" && w.text == ")")
					result = true;
				return result;
			}

			// Condition
			private bool Condition(Packet bank, ArrayList words, ref int i, bool paren) {
				// Combines comparisons left to right with no precedence. op starts as "OR", so the
				// first test becomes the result, and "a OR b AND c" is evaluated as (a OR b) AND
				// c. Each term is either a parenthesised group or exactly three words: operand,
				// comparison, operand.
				bool result = false;
				string op = "OR";
				bool done = false;
				do {
					bool test = false;
					TextParseWord w = GetWord(words, i++);
					if (IsParenOpen(w))
						test = Condition(bank, words, ref i, true);
					else if (IsParenClose(w))
						throw new Exception("Unexpected parenthesis");
					else {
						object first = GetObject(w, bank);
						w = GetWord(words, i++);
						// Parentheses are rejected inside a single comparison, so "(x) = 1" is
						// invalid; only whole comparisons can be grouped.
						if (IsParenOpen(w) || IsParenClose(w))
							throw new Exception("Unexpected parenthesis");
						string com = GetCompare(w);
						w = GetWord(words, i++);
						if (IsParenOpen(w) || IsParenClose(w))
							throw new Exception("Unexpected parenthesis");
						object second = GetObject(w, bank);
						string tr = TypeResolve(ref first, ref second);
						if (tr != null)
							switch (tr) {
								// Null operands support only "=", which is true; "!" leaves the
								// test false, and "<" or ">" throw.
								case "Null":
									if (com == null) {}
									else if (com == "<")
										throw new Exception("\"<\" and \">\" not valid for null");
									else if (com == ">")
										throw new Exception("\"<\" and \">\" not valid for null");
									else if (com == "=")
										test = true;
									break;
								case "String":
									if (com == null) {}
									else if (com == "<") {
										// string.Compare is case-sensitive and culture-aware, so
										// "a" < "B" can be true even though the character codes
										// order them the other way.
										if (string.Compare((string)first, (string)second) < 0)
											test = true;
									}
									else if (com == ">") {
										if (string.Compare((string)first, (string)second) > 0)
											test = true;
									}
									else if (com == "=") {
										if (string.Compare((string)first, (string)second) == 0)
											test = true;
									}
									else if (com == "!") {
										if (string.Compare((string)first, (string)second) != 0)
											test = true;
									}
									break;
								case "Int64":
									if (com == null) {}
									else if (com == "<") {
										if ((Int64)first < (Int64)second)
											test = true;
									}
									else if (com == ">") {
										if ((Int64)first > (Int64)second)
											test = true;
									}
									else if (com == "=") {
										if ((Int64)first == (Int64)second)
											test = true;
									}
									else if (com == "!") {
										if ((Int64)first != (Int64)second)
											test = true;
									}
									break;
								case "Decimal":
									if (com == null) {}
									else if (com == "<") {
										if ((decimal)first < (decimal)second)
											test = true;
									}
									else if (com == ">") {
										if ((decimal)first > (decimal)second)
											test = true;
									}
									else if (com == "=") {
										if ((decimal)first == (decimal)second)
											test = true;
									}
									else if (com == "!") {
										if ((decimal)first != (decimal)second)
											test = true;
									}
									break;
								case "Boolean":
									// Booleans support only "=" and "!"; ordering comparisons
									// throw.
									if (com == null) {}
									else if (com == "<")
										throw new Exception("\"<\" and \">\" not valid for boolean");
									else if (com == ">")
										throw new Exception("\"<\" and \">\" not valid for boolean");
									else if (com == "=") {
										if ((bool)first == (bool)second)
											test = true;
									}
									else if (com == "!") {
										if ((bool)first != (bool)second)
											test = true;
									}
									break;
								case "DateTime":
									if (com == null) {}
									else if (com == "<") {
										if ((DateTime)first < (DateTime)second)
											test = true;
									}
									else if (com == ">") {
										if ((DateTime)first > (DateTime)second)
											test = true;
									}
									else if (com == "=") {
										if ((DateTime)first == (DateTime)second)
											test = true;
									}
									else if (com == "!") {
										if ((DateTime)first != (DateTime)second)
											test = true;
									}
									break;
							}
					}
					// Every term is evaluated before it is combined, with no short-circuit, so an
					// error in a later comparison still throws even when the result is already
					// decided.
					if (op == null) {}
					else if (op == "OR")
						result = result || test;
					else if (op == "AND")
						result = result && test;
					// Same end rule as in expressions: at top level the end of the line finishes
					// the condition; inside a group only ")" does.
					if (!(paren) && i == words.Count)
						done = true;
					else {
						w = GetWord(words, i++);
						if (IsParenOpen(w))
							throw new Exception("Unexpected parenthesis");
						else if (IsParenClose(w)) {
							if (paren)
								done = true;
							else
								throw new Exception("Unexpected parenthesis");
						}
						else {
							// Between terms the next word must be Or or And in any case; its
							// upper-case form becomes the operator for the next term.
							string keyword = GetKeyword(w);
							switch (keyword.ToUpper()) {
								case "OR":
								case "AND":
									op = keyword.ToUpper();
									break;
								default:
									throw new Exception("\"Or\" or \"And\" expected");
							}
						}
					}
				} while (!done);
				return result;
			}

			// BypassCode
			private bool BypassCode(bool stop_on_else) {
				// Skips lines without running them until EndIf, or until an Else when stop_on_else
				// is true, and returns true only when it stopped on Else. Only the first word of
				// each line is read, and the next ReadNext discards the rest. A missing EndIf ends
				// in ReadNext's "Unexpected end of file".
				bool first_is_else = false;
				bool done = false;
				do {
					ReadNext();
					ArrayList words = ReadWord();
					if (words.Count == 1) {
						TextParseWord w = (TextParseWord)words[0];
						if (w.index.Count == 0 && !w.quoted && w.type == "String") {
							if (String.Compare(w.text, "If", true) == 0) {
								// We found an embedded if block.  We can do this
								//  because we don't have to know the result, just
								//  how much code to skip.
								BypassCode(false);
							}
							else if (String.Compare(w.text, "EndIf", true) == 0)
								done = true;
							else if (stop_on_else && String.Compare(w.text, "Else", true) == 0) {
								// The Else line itself is consumed, so execution resumes on the
								// line after it.
								first_is_else = true;
								done = true;
							}
						}
					}
				} while (!done);
				return first_is_else;
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				// A true condition pushes "If" and lets the following lines run; a later Else sees
				// that entry and skips its own branch.
				bool success = false;
				int i = 0;
				success = Condition(bank, words, ref i, false);
				if (success)
					StackPush(new StackObject("If"));
				else {
					// A false condition skips ahead. Stopping on Else pushes "Else" so the
					// matching EndIf has an entry to pop; stopping on EndIf consumes that line
					// here and pushes nothing.
					if (BypassCode(true))
						StackPush(new StackObject("Else"));
				}
				return null;
			}
		}

		// MyElse
		protected class MyElse : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "Else";
				}
			}

			// BypassCode
			private bool BypassCode(bool stop_on_else) {
				// Same scan as MyIf's BypassCode; Else uses it to skip its branch after the true
				// branch has run.
				bool first_is_else = false;
				bool done = false;
				do {
					ReadNext();
					ArrayList words = ReadWord();
					if (words.Count == 1) {
						TextParseWord w = (TextParseWord)words[0];
						if (w.index.Count == 0 && !w.quoted && w.type == "String") {
							if (String.Compare(w.text, "If", true) == 0) {
								// We found an embedded if block.  We can do this
								//  because we don't have to know the result, just
								//  how much code to skip.
								BypassCode(false);
							}
							else if (String.Compare(w.text, "EndIf", true) == 0)
								done = true;
							else if (stop_on_else && String.Compare(w.text, "Else", true) == 0) {
								first_is_else = true;
								done = true;
							}
						}
					}
				} while (!done);
				return first_is_else;
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				// Else takes no words and is valid only when the top entry is "If", meaning the If
				// branch ran; a false If has already consumed its Else during its own skip.
				if (words.Count == 0) {
					bool orphan = true;
					// StackPeek throws on an empty stack, and this catch turns that into the
					// orphan case.
					try {
						StackObject so = StackPeek();
						if (so.data is string) {
							switch ((string)so.data) {
								case "If":
									orphan = false;
									break;
							}
						}
					}
					catch {}
					if (orphan)
						throw new Exception("Orphan \"Else\"");
					// A second Else at the same level stops the skip early and is reported as an
					// orphan.
					if (BypassCode(true))
						throw new Exception("Orphan \"Else\"");
					// Pops the "If" entry, because the skip has already consumed the EndIf.
					StackPull();
				}
				else
					throw new Exception("Syntax error");
				return null;
			}
		}

		// MyEndIf
		protected class MyEndIf : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "EndIf";
				}
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				// EndIf accepts either "If" (true branch with no Else) or "Else" (false branch
				// that reached an Else) on top of the stack, and pops it.
				if (words.Count == 0) {
					bool orphan = true;
					try {
						StackObject so = StackPeek();
						if (so.data is string) {
							switch ((string)so.data) {
								case "If":
								case "Else":
									orphan = false;
									break;
							}
						}
					}
					catch {}
					if (orphan)
						throw new Exception("Orphan \"EndIf\"");
					StackPull();
				}
				else
					throw new Exception("Syntax error");
				return null;
			}
		}

		// MyDo
		protected class MyDo : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "Do";
				}
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				// Pushes "Do" with the parser position reached after this line, the point where
				// Loop sends execution back.
				if (words.Count == 0)
					StackPush(new StackObject("Do"));
				else
					throw new Exception("Syntax error");
				return null;
			}
		}

		// MyLoop
		protected class MyLoop : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "Loop";
				}
			}

			// GetWord
			private TextParseWord GetWord(ArrayList words, int i) {
				// Same bounds check as in MySet.
				TextParseWord result = null;
				if (i < words.Count)
					result = (TextParseWord)words[i];
				else
					throw new Exception("Unexpected end of line");
				return result;
			}

			// IsParenOpen
			private bool IsParenOpen(TextParseWord w) {
				bool result = false;
				if (w.index.Count == 0 && !w.quoted && w.type == "String" && w.text == "(")
					result = true;
				return result;
			}

			// IsParenClose
			private bool IsParenClose(TextParseWord w) {
				bool result = false;
				if (w.index.Count == 0 && !w.quoted && w.type == "String" && w.text == ")")
					result = true;
				return result;
			}

			// Condition
			private bool Condition(Packet bank, ArrayList words, ref int i, bool paren) {
				// Same left-to-right Or/And evaluation as MyIf.Condition, with no precedence.
				bool result = false;
				string op = "OR";
				bool done = false;
				do {
					bool test = false;
					TextParseWord w = GetWord(words, i++);
					if (IsParenOpen(w))
						test = Condition(bank, words, ref i, true);
					else if (IsParenClose(w))
						throw new Exception("Unexpected parenthesis");
					else {
						object first = GetObject(w, bank);
						w = GetWord(words, i++);
						if (IsParenOpen(w) || IsParenClose(w))
							throw new Exception("Unexpected parenthesis");
						string com = GetCompare(w);
						w = GetWord(words, i++);
						if (IsParenOpen(w) || IsParenClose(w))
							throw new Exception("Unexpected parenthesis");
						object second = GetObject(w, bank);
						string tr = TypeResolve(ref first, ref second);
						if (tr != null)
							switch (tr) {
								case "Null":
									if (com == null) {}
									else if (com == "<")
										throw new Exception("\"<\" and \">\" not valid for null");
									else if (com == ">")
										throw new Exception("\"<\" and \">\" not valid for null");
									else if (com == "=")
										test = true;
									break;
								case "String":
									if (com == null) {}
									else if (com == "<") {
										if (string.Compare((string)first, (string)second) < 0)
											test = true;
									}
									else if (com == ">") {
										if (string.Compare((string)first, (string)second) > 0)
											test = true;
									}
									else if (com == "=") {
										if (string.Compare((string)first, (string)second) == 0)
											test = true;
									}
									else if (com == "!") {
										if (string.Compare((string)first, (string)second) != 0)
											test = true;
									}
									break;
								case "Int64":
									if (com == null) {}
									else if (com == "<") {
										if ((Int64)first < (Int64)second)
											test = true;
									}
									else if (com == ">") {
										if ((Int64)first > (Int64)second)
											test = true;
									}
									else if (com == "=") {
										if ((Int64)first == (Int64)second)
											test = true;
									}
									else if (com == "!") {
										if ((Int64)first != (Int64)second)
											test = true;
									}
									break;
								case "Decimal":
									if (com == null) {}
									else if (com == "<") {
										if ((decimal)first < (decimal)second)
											test = true;
									}
									else if (com == ">") {
										if ((decimal)first > (decimal)second)
											test = true;
									}
									else if (com == "=") {
										if ((decimal)first == (decimal)second)
											test = true;
									}
									else if (com == "!") {
										if ((decimal)first != (decimal)second)
											test = true;
									}
									break;
								case "Boolean":
									if (com == null) {}
									else if (com == "<")
										throw new Exception("\"<\" and \">\" not valid for boolean");
									else if (com == ">")
										throw new Exception("\"<\" and \">\" not valid for boolean");
									else if (com == "=") {
										if ((bool)first == (bool)second)
											test = true;
									}
									else if (com == "!") {
										if ((bool)first != (bool)second)
											test = true;
									}
									break;
								case "DateTime":
									if (com == null) {}
									else if (com == "<") {
										if ((DateTime)first < (DateTime)second)
											test = true;
									}
									else if (com == ">") {
										if ((DateTime)first > (DateTime)second)
											test = true;
									}
									else if (com == "=") {
										if ((DateTime)first == (DateTime)second)
											test = true;
									}
									else if (com == "!") {
										if ((DateTime)first != (DateTime)second)
											test = true;
									}
									break;
							}
					}
					if (op == null) {}
					else if (op == "OR")
						result = result || test;
					else if (op == "AND")
						result = result && test;
					if (!(paren) && i == words.Count)
						done = true;
					else {
						w = GetWord(words, i++);
						if (IsParenOpen(w))
							throw new Exception("Unexpected parenthesis");
						else if (IsParenClose(w)) {
							if (paren)
								done = true;
							else
								throw new Exception("Unexpected parenthesis");
						}
						else {
							string keyword = GetKeyword(w);
							switch (keyword.ToUpper()) {
								case "OR":
								case "AND":
									op = keyword.ToUpper();
									break;
								default:
									throw new Exception("\"Or\" or \"And\" expected");
							}
						}
					}
				} while (!done);
				return result;
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				// Loop must close a "Do" on top of the stack; an empty stack or any other marker
				// counts as an orphan.
				bool orphan = true;
				try {
					StackObject so = StackPeek();
					if (so.data is string) {
						switch ((string)so.data) {
							case "Do":
								orphan = false;
								break;
						}
					}
				}
				catch {}
				if (orphan)
					throw new Exception("Orphan \"Loop\"");
				bool success = false;
				int i = 0;
				// Loop needs a condition, so a bare Loop throws "Unexpected end of line". The body
				// repeats while the condition holds, so it always runs at least once.
				success = Condition(bank, words, ref i, false);
				// True keeps the "Do" entry and restores its cursor for another pass; false pops
				// the entry, and execution falls through past Loop.
				if (success)
					StackLoop();
				else
					StackPull();
				return null;
			}
		}

		// MyMessOK
		protected class MyMessOK : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "MessageOK";
				}
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				// Word 0 is the dialog caption and word 1 is the message text; both must evaluate
				// to strings.
				if (words.Count == 2) {
					object o1 = GetObject((TextParseWord)words[0], bank);
					if (o1 is string) {
						object o2 = GetObject((TextParseWord)words[1], bank);
						if (o2 is string)
							MessageBox.Show((string)o2, (string)o1, MessageBoxButtons.OK, MessageBoxIcon.Information);
						else
							throw new Exception("Message - string expected");
					}
					else
						throw new Exception("Message - string expected");
				}
				else
					throw new Exception("Wrong number of parameters");
				return null;
			}
		}

		// MyMessYesNo
		protected class MyMessYesNo : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "MessageYesNo";
				}
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				// Same caption and text as MessageOK; word 2 names the variable that gets true for
				// Yes and false for No.
				if (words.Count == 3) {
					object o1 = GetObject((TextParseWord)words[0], bank);
					if (o1 is string) {
						object o2 = GetObject((TextParseWord)words[1], bank);
						if (o2 is string) {
							bool tf = false;
							if (MessageBox.Show((string)o2, (string)o1, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
								tf = true;
							SetVariable((TextParseWord)words[2], bank, tf);
						}
						else
							throw new Exception("Message - string expected");
					}
					else
						throw new Exception("Message - string expected");
				}
				else
					throw new Exception("Wrong number of parameters");
				return null;
			}
		}

		// MyMessOption
		protected class MyMessOption : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "MessageOption";
				}
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				if (words.Count == 3) {
					object o1 = GetObject((TextParseWord)words[0], bank);
					if (o1 is string) {
						object o2 = GetObject((TextParseWord)words[1], bank);
						if (o2 is string) {
							// Options are separated by '|', so "Red|Green|Blue" gives three items.
							string[] items = ((string)o2).Split('|');
							FormOption fo = new FormOption(items);
							fo.Text = (string)o1;
							int index = 0;
							// Word 2 is both input and output: its current value sets the initial
							// selection, and any value that will not convert to int starts at 0.
							try {
								index = Convert.ToInt32(GetObject((TextParseWord)words[2], bank));
							} catch {}
							fo.SelNum = index;
							fo.ShowDialog();
							// The selection the form holds after the dialog closes is written back
							// to that same variable.
							SetVariable((TextParseWord)words[2], bank, fo.SelNum);
						}
						else
							throw new Exception("Message - string expected");
					}
					else
						throw new Exception("Message - string expected");
				}
				else
					throw new Exception("Wrong number of parameters");
				return null;
			}
		}

		// MyToString
		protected class MyToString : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "ToString";
				}
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				// Word 0 is the target variable and word 1 the source value; the same layout holds
				// for every To... command.
				if (words.Count == 2) {
					object o2 = GetObject((TextParseWord)words[1], bank);
					string tmp = String.Empty;
					// Convert.ToString of null gives an empty string, and a failed conversion
					// leaves the empty default.
					try {
						tmp = Convert.ToString(o2);
					} catch {}
					SetVariable((TextParseWord)words[0], bank, tmp);
				}
				else
					throw new Exception("Wrong number of parameters");
				return null;
			}
		}

		// MyToInteger
		protected class MyToInteger : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "ToInteger";
				}
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				if (words.Count == 2) {
					object o2 = GetObject((TextParseWord)words[1], bank);
					Int64 tmp = 0;
					// A failed conversion, such as the string "abc", stores 0 instead of stopping
					// the script; Convert.ToInt64 rounds a decimal to the nearest even integer, so
					// 2.5 becomes 2.
					try {
						tmp = Convert.ToInt64(o2);
					} catch {}
					SetVariable((TextParseWord)words[0], bank, tmp);
				}
				else
					throw new Exception("Wrong number of parameters");
				return null;
			}
		}

		// MyToDecimal
		protected class MyToDecimal : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "ToDecimal";
				}
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				if (words.Count == 2) {
					object o2 = GetObject((TextParseWord)words[1], bank);
					decimal tmp = new decimal(0);
					// A failed conversion stores 0.
					try {
						tmp = Convert.ToDecimal(o2);
					} catch {}
					SetVariable((TextParseWord)words[0], bank, tmp);
				}
				else
					throw new Exception("Wrong number of parameters");
				return null;
			}
		}

		// MyToBoolean
		protected class MyToBoolean : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "ToBoolean";
				}
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				if (words.Count == 2) {
					object o2 = GetObject((TextParseWord)words[1], bank);
					bool tmp = false;
					// Convert.ToBoolean accepts "True" or "False" in any case, and any nonzero
					// number as true; any other value falls back to false.
					try {
						tmp = Convert.ToBoolean(o2);
					} catch {}
					SetVariable((TextParseWord)words[0], bank, tmp);
				}
				else
					throw new Exception("Wrong number of parameters");
				return null;
			}
		}

		// MyToDateTime
		protected class MyToDateTime : ScriptCommand
		{
			// Keyword
			public override string Keyword {
				get {
					return "ToDateTime";
				}
			}

			// Process
			public override object Process(Packet bank, ArrayList words) {
				if (words.Count == 2) {
					object o2 = GetObject((TextParseWord)words[1], bank);
					DateTime tmp = DateTime.Today;
					// A value that cannot be converted stores today's date at midnight.
					try {
						tmp = Convert.ToDateTime(o2);
					} catch {}
					SetVariable((TextParseWord)words[0], bank, tmp);
				}
				else
					throw new Exception("Wrong number of parameters");
				return null;
			}
		}

		#endregion

		// Private variables
		private TextParse parser;
		/// <summary>
		/// Registered commands, searched in registration order with a keyword match that ignores
		/// case.
		/// </summary>
		private ArrayList commands;
		/// <summary>
		/// Block stack of StackEntry items; the last element is the top.
		/// </summary>
		private ArrayList stack;

		// ScriptEngine
		public ScriptEngine() {
			this.parser = new TextParse();
			this.commands = new ArrayList();
			this.stack = new ArrayList();
			// Registers the built-in keywords; Command rejects duplicates, so a custom command
			// added later cannot reuse any of these names.
			Command(new MySet());
			Command(new MyGoto());
			Command(new MyReturn());
			Command(new MyIf());
			Command(new MyElse());
			Command(new MyEndIf());
			Command(new MyDo());
			Command(new MyLoop());
			Command(new MyMessOK());
			Command(new MyMessYesNo());
			Command(new MyMessOption());
			Command(new MyToString());
			Command(new MyToInteger());
			Command(new MyToDecimal());
			Command(new MyToBoolean());
			Command(new MyToDateTime());
		}

		// Command
		public void Command(ScriptCommand the_command) {
			// The keyword is trimmed and must pass ScriptIdentity.Validate; duplicates are
			// detected ignoring case, so "set" clashes with "Set".
			string key = the_command.Keyword.Trim();
			if (!ScriptIdentity.Validate(key))
				throw new Exception("Library.ScriptEngine - Invalid keyword \"" + key + "\"");
			int count = this.commands.Count;
			for (int i = 0; i < count; i++) {
				ScriptCommand current = (ScriptCommand)this.commands[i];
				if (String.Compare(key, current.Keyword.Trim(), true) == 0)
					throw new Exception("Library.ScriptEngine - Duplicate keyword \"" + key + "\"");
			}
			this.commands.Add(the_command);
			// Attaches this engine's handlers, so the command's callbacks act on this engine's
			// parser and stack.
			the_command.ScriptJump += this.SubScriptJump;
			the_command.ReadNext += this.SubReadNext;
			the_command.ReadWord += this.SubReadWord;
			the_command.ReadLine += this.SubReadLine;
			the_command.StackPush += this.SubStackPush;
			the_command.StackPeek += this.SubStackPeek;
			the_command.StackPull += this.SubStackPull;
			the_command.StackLoop += this.SubStackLoop;
		}

		// Process
		public object Process(string text, Packet bank) {
			object result = null;
			// Loads the script; EndOfLine is set so the first ReadNext does not skip the first
			// line.
			this.parser.FileText(text);
			this.parser.EndOfLine = true;
			int linenumber = 0;
			try {
				while (!this.parser.EndOfFile) {
					// Captured before the line is read, so an error names the line where the
					// failing statement began even if a command has read further lines.
					linenumber = this.parser.LineNumber;
					ReadNext();
					ArrayList words = ReadWord();
					// ReadWord returns at most one word; zero words means an empty or comment-only
					// line.
					if (words.Count == 1) {
						TextParseWord w = (TextParseWord)words[0];
						if (w.index.Count == 0 && !w.quoted && w.type == "String") {
							// A label line ": name" is checked and passed over; labels only matter
							// to SubScriptJump.
							if (w.text == ":") {
								words = ReadLine();
								if (words.Count == 1) {
									w = (TextParseWord)words[0];
									if (w.index.Count == 0 && !w.quoted && w.type == "String" && ScriptIdentity.Validate(w.text))
										// We found a label, continue on
										continue;
									else
										throw new Exception("Invalid label");
								}
								else
									throw new Exception("Syntax error");
							}
							// Find command
							bool found = false;
							bool breakout = false;
							string keyword = w.text.Trim();
							if (!ScriptIdentity.Validate(keyword))
								throw new Exception("Invalid command \"" + keyword + "\"");
							int count = this.commands.Count;
							for (int i = 0; i < count; i++) {
								ScriptCommand current = (ScriptCommand)this.commands[i];
								if (String.Compare(keyword, current.Keyword.Trim(), true) == 0) {
									found = true;
									// The rest of the line after the keyword becomes the command's
									// words.
									words = ReadLine();
									result = current.Process(bank, words);
									// Any non-null result stops the script; NullReturn is turned
									// into null, so a Return with no value ends the run with null.
									if (result != null) {
										if (result is NullReturn) {
											// Return [Null]
											// Set to null result and break out
											result = null;
											breakout = true;
										}
										else
											// Break with non-null result
											breakout = true;
									}
									break;
								}
							}
							if (!found)
								throw new Exception("Command \"" + keyword + "\" not found");
							// For a return, break out of the script
							if (breakout)
								break;
						}
						else
							throw new Exception("Syntax error");
					}
					else
						// Empty line, continue on
						continue;
				}
			}
			catch (Exception e) {
				// Every error, including those from commands, is rewrapped with the line number;
				// the original exception type is not kept.
				throw new Exception("Library.ScriptEngine - Error on line " + linenumber + " {" + e.Message + "}");
			}
			return result;
		}

		#region Read...

		// Translate
		private void Translate(TextParseWord w) {
			// Single quotes mark date literals only. A single-quoted word that the parser typed as
			// DateTime is unmarked as quoted, so later checks treat it as a value; any other
			// single-quoted word throws.
			if (w.quoted && w.quote == '\'') {
				if (w.type == "DateTime") {
					w.quote = (char)0;
					w.quoted = false;
				}
				else
					throw new Exception("Invalid date literal");
			}
			// Sub-words held in index are checked the same way.
			int count = w.index.Count;
			for (int i = 0; i < count; i++)
				Translate((TextParseWord)w.index[i]);
		}

		// ReadParse
		private ArrayList ReadParse(bool step) {
			// With step true at most one word is returned; with false, the rest of the line is
			// returned.
			ArrayList words = new ArrayList();
			while (!this.parser.EndOfLine) {
				TextParseWord w = this.parser.NextWord();
				Translate(w);
				// A bare ";" starts a comment: the remainder of the line is discarded, and words
				// before it are kept.
				if (w.index.Count == 0 && !w.quoted && w.type == "String" && w.text == ";") {
					// comment, done with this line
					ReadSkip();
					break;
				}
				words.Add(w);
				if (step)
					break;
			}
			return words;
		}

		// ReadSkip
		private void ReadSkip() {
			// Discards any unread remainder of the current line.
			if (!this.parser.EndOfLine)
				this.parser.SkipLine();
		}

		// ReadNext
		private void ReadNext() {
			// Moves to the next line and clears EndOfLine so ReadParse reads its words.
			ReadSkip();
			this.parser.EndOfLine = false;
		}

		// ReadWord
		private ArrayList ReadWord() {
			return ReadParse(true);
		}

		// ReadLine
		private ArrayList ReadLine() {
			return ReadParse(false);
		}

		#endregion

		#region Subroutines

		// SubScriptJump
		private void SubScriptJump(TextParseWord l) {
			// Rewinds and scans the whole script for a line ": label" whose name matches ignoring
			// case; the first match wins and leaves the parser right after it. The block stack is
			// left unchanged.
			if (l.index.Count == 0 && !l.quoted && l.type == "String" && ScriptIdentity.Validate(l.text)) {
				bool found = false;
				this.parser.Rewind();
				// Setting EndOfLine makes the first ReadNext start at the first line rather than
				// skip it.
				this.parser.EndOfLine = true;
				while (!this.parser.EndOfFile) {
					ReadNext();
					ArrayList words = ReadWord();
					if (words.Count == 1) {
						TextParseWord w = (TextParseWord)words[0];
						if (w.index.Count == 0 && !w.quoted && w.type == "String" && w.text == ":") {
							words = ReadLine();
							if (words.Count == 1) {
								w = (TextParseWord)words[0];
								if (w.index.Count == 0 && !w.quoted && w.type == "String"
										&& ScriptIdentity.Validate(w.text) && String.Compare(w.text, l.text, true) == 0) {
									found = true;
									break;
								}
							}
						}
					}
				}
				// Reaching the end of the file without a match throws.
				if (!found)
					throw new Exception("Label \"" + l.text + "\" not found");
			}
			else
				throw new Exception("Invalid label");
		}

		// SubReadNext
		private void SubReadNext() {
			// These guards turn reading past the end into "Unexpected end of file", which is how
			// BypassCode reports a missing EndIf.
			if (this.parser.EndOfFile)
				throw new Exception("Unexpected end of file");
			ReadNext();
		}

		// SubReadWord
		private ArrayList SubReadWord() {
			if (this.parser.EndOfFile)
				throw new Exception("Unexpected end of file");
			return ReadWord();
		}

		// SubReadLine
		private ArrayList SubReadLine() {
			if (this.parser.EndOfFile)
				throw new Exception("Unexpected end of file");
			return ReadLine();
		}

		// SubStackPush
		private void SubStackPush(StackObject o) {
			StackEntry se = new StackEntry();
			// Stores the parser position reached after the pushing line's words were read.
			se.the_cursor = this.parser.TheCursor;
			se.the_object = o;
			this.stack.Add(se);
		}

		// SubStackPeek
		private StackObject SubStackPeek() {
			StackObject result = null;
			int count = this.stack.Count;
			// An empty stack throws "Stack underflow"; Else, EndIf and Loop catch this and treat
			// it as an orphan.
			if (count == 0)
				throw new Exception("Stack underflow");
			StackEntry se = (StackEntry)this.stack[count - 1];
			result = se.the_object;
			return result;
		}

		// SubStackPull
		private void SubStackPull() {
			int count = this.stack.Count;
			if (count == 0)
				throw new Exception("Stack underflow");
			this.stack.RemoveAt(count - 1);
		}

		// SubStackLoop
		private void SubStackLoop() {
			int count = this.stack.Count;
			if (count == 0)
				throw new Exception("Stack underflow");
			StackEntry se = (StackEntry)this.stack[count - 1];
			// Jumps back but leaves the entry in place, so the next Loop finds the same "Do".
			this.parser.TheCursor = se.the_cursor;
		}

		#endregion
	}
}
