using System;
using System.IO;
using System.Text;

namespace Library {
	////////////////////////////////////////////////////////////////////////////
	// MyXML
	////////////////////////////////////////////////////////////////////////////
	public class MyXML {
		////////////////////////////////////////////////////////////////////////
		// NoN
		////////////////////////////////////////////////////////////////////////
		public MyXML() {
			// NoN
			data=String.Empty;
			cursor=new MyXMLCursor();
		}
		////////////////////////////////////////////////////////////////////////
		// Interface
		////////////////////////////////////////////////////////////////////////
		// FileLoad
		// Note: FileLoad simply establishes the text buffer and then calls the
		// primary FileText method.
		////////////////////////////////////////////////////////////////////////
		public void FileLoad(string fname) {
			// Unlike InitFile.FileLoad, a missing file throws.
			if(File.Exists(fname)) {
				// read the data
				FileStream fs=new FileStream(fname,FileMode.Open,FileAccess.Read);
				int count=(int)fs.Length;
				byte[] buffer=new byte[count];
				fs.Read(buffer,0,count);
				fs.Close();
				UTF8Encoding u=new UTF8Encoding();
				string text=u.GetString(buffer,0,count);
				if(text.Length>0&&text[0]=='\uFEFF') text=text.Substring(1);
				FileText(text);
			}
			else {
				throw new Exception(
					"Library.TextParse - "+
					"File \""+fname+"\" not found"
				);
			}
		}
		////////////////////////////////////////////////////////////////////////
		// FileText
		// Note: FileText allows the data to already be available as memory.
		////////////////////////////////////////////////////////////////////////
		public void FileText(string text) {
			// Replaces the buffer and rewinds, so the next Parse starts at the beginning.
			data=text;
			Rewind();
		}
		////////////////////////////////////////////////////////////////////////
		// Rewind
		// Note: keep the data but return the cursor to the very beginning.
		////////////////////////////////////////////////////////////////////////
		public void Rewind() {
			cursor.Rewind();
		}
		////////////////////////////////////////////////////////////////////////
		// Parse
		// Note: parsing is recursive; each start tag descends into DoElement
		// until its matching stop tag is found.
		////////////////////////////////////////////////////////////////////////
		public void Parse(EventMyXMLItem callback,object user) {
			// An empty name means document level. Failures are rethrown with the 1-based line and
			// character where the cursor stopped.
			try {
				DoElement(callback,user,String.Empty);
			}
			catch(Exception e) {
				throw new Exception(
					"Library.MyXML - "+
					"Parse failure on line "+
					(cursor.y+1).ToString()+
					", character "+
					(cursor.x+1).ToString()+
					" {"+e.Message+"}"
				);
			}
		}
		////////////////////////////////////////////////////////////////////////
		// <<protected>> Classes
		////////////////////////////////////////////////////////////////////////
		// MyXMLCursor
		//
		// MyXMLTag
		// Note: an intermediate stage during parsing, storing the name and
		// attribute list while they're in the shaping phase.
		////////////////////////////////////////////////////////////////////////
		// <<private>>
		////////////////////////////////////////////////////////////////////////
		private string data; // text data being parsed
		private MyXMLCursor cursor; // current cursor while parsing
		////////////////////////////////////////////////////////////////////////
		// Internal
		////////////////////////////////////////////////////////////////////////
		private void DoElement(EventMyXMLItem callback,object user,string name) {
			// in this method we start at the current cursor and process any
			// XML tags while sending them off to a caller registered callback
			MyXMLCursor cursorTagStart=new MyXMLCursor();
			MyXMLCursor cursorWordStart=new MyXMLCursor();
			MyXMLTag tag=new MyXMLTag();
			MyXMLAtt att=new MyXMLAtt();
			string content=String.Empty;
			// Set after the first root returns; a second top-level start tag then throws.
			bool flagRoot=false;
			bool flagIntag=false;
			// 0 means no attribute is pending, 1 means a name was read and awaits "=", and 2 means
			// "=" was read and awaits a value.
			int flagAtt=0;
			bool flagComplete=false;
			while(true) {
				if(cursor.index<data.Length) {
					// buffer remains
					string word=String.Empty; // buffer state
					int count=0; // buffer state
					char stop='"'; // buffer state
					bool flagRead=false; // buffer state
					bool flagStop=false; // buffer state
					bool flagEscape=false; // buffer state
					do {
						if(cursor.index<data.Length) {
							// buffer remains
							bool bufferAdd=false; // meaning: add at end of block
							bool loopNext=false; // meaning: perform cursor.Next
							// bufferAdd-> (1) extend buffer
							// loopNext-> (2) loop to next character
							// flagRead-> (3) terminate loop
							// flagStop-> (4) quoted text
							// flagEscape-> (5) special character
							char c=data[cursor.index];
							if(flagIntag) {
								// process compound tag
								if(flagStop) {
									// handle quote termination
									if(c==stop) {
										// match quote -- end of text -- break
										loopNext=true;
										// The closing quote is consumed, and the quoted text is
										// unescaped.
										flagRead=true;
										flagEscape=true;
									}
									else {
										// handle no-match -- continue trying
										bufferAdd=true;
									}
								}
								else {
									// handle unquoted text and special characters
									switch(c) {
									// whitespace
									case '\t':
									case '\n':
									case '\r':
									case ' ':
										// Leading whitespace is skipped. Trailing whitespace ends
										// the word without being consumed, and the next pass skips
										// it.
										if(count==0) {
											// whitespace -- skip
											loopNext=true;
										}
										else {
											// text remains -- break
											flagRead=true;
										}
										break;
									// quote
									case '\'':
									case '"':
										// A quote can only open a value right after "="; anywhere
										// else it is a format error.
										if(count==0) {
											if(
												flagAtt==2||
												tag.type==MyXMLTag.MyXMLTagIgnore
											) {
												// begin quoted text
												stop=c;
												flagStop=true;
												loopNext=true;
											}
											else {
												// error
												throw new Exception(
													"Invalid format"
												);
											}
										}
										else {
											// text remains -- break
											flagRead=true;
										}
										break;
									// self-terminator
									case '<':
									case '>':
									case '?':
									case '!':
									case '[':
									case ']':
									case '|':
									case '/':
									case '=':
									case '(':
									case ')':
										// Each punctuation mark is a one-character word. If text
										// is pending, the word ends and the mark is read on the
										// next pass.
										if(count==0) {
											// add terminator
											bufferAdd=true;
										}
										// existing text -- break
										flagRead=true;
										break;
									// text
									default:
										bufferAdd=true;
										break;
									}
								}
							}
							else {
								// process begin of tag
								if(c=='<') {
									// self-terminator
									if(count==0) {
										// add terminator
										bufferAdd=true;
									}
									else {
										// content ends -- unescape it
										flagEscape=true;
									}
									// existing text -- break
									flagRead=true;
								}
								else {
									// process Content
									bufferAdd=true;
								}
							}
							// bufferAdd
							if(bufferAdd) {
								// Marks where the word starts, for the Substring below.
								if(count==0) {
									// track start of buffer
									cursorWordStart.Copy(cursor);
								}
								count++;
								loopNext=true;
							}
							// loopNext
							if(loopNext) {
								// advance
								cursor.Next(c);
							}
						}
						else {
							// premature end -- break
							flagRead=true;
						}
						// flagRead
						if(flagRead) {
							// At end of data, the word is whatever has been gathered so far.
							word=data.Substring(cursorWordStart.index,count);
						}
					} while(!flagRead);
					// flagEscape
					if(flagEscape) {
						word=MyXMLEscape.In(word);
					}
					// parser
					if(flagIntag) {
						// Empty words are dropped, except a value after "=", so a value of "" is
						// still accepted.
						if(word.Length<=0&&flagAtt!=2) {
							continue;
						}
						if(!flagStop&&String.Compare(word,">",true)==0) {
							// tag completion
							if(flagAtt>0) {
								throw new Exception(
									"Incomplete attribute"
								);
							}
							else {
								switch(tag.type) {
								case MyXMLTag.MyXMLTagInvalid:
									// error
									throw new Exception(
										"Invalid format"
									);
								case MyXMLTag.MyXMLTagStart:
									// At top level, a second root throws.
									if(name.Length==0) {
										// root 1
										if(flagRoot) {
											// root 2
											throw new Exception(
												"Multiple roots"
											);
										}
									}
									// broadcast
									if(callback!=null) {
										callback(
											user,
											new MyXMLTagStart(
												this,
												tag.name,
												tag.list
											)
										);
									}
									// --->recursion<---
									DoElement(
										callback,
										user,
										tag.name
									);
									// root 3
									flagRoot=true;
									break;
								case MyXMLTag.MyXMLTagStop:
									// A stop tag at top level puts the cursor back on its "<" and
									// ends the parse without a callback.
									if(name.Length==0) {
										// root 1
										cursor.Copy(cursorTagStart);
									}
									else {
										// The stop tag must match the enclosing name, ignoring
										// case.
										if(
											String.Compare(
												tag.name,
												name,
												true
											)!=0
										) {
											// mismatch
											throw new Exception(
												"Tag mismatch"
											);
										}
										// broadcast
										if(callback!=null) {
											callback(
												user,
												new MyXMLTagStop(
													tag.name
												)
											);
										}
									}
									// obligatory return
									flagComplete=true;
									break;
								case MyXMLTag.MyXMLTagEmpty:
									// A self-closing tag cannot be the root.
									if(
										name.Length==0
									) {
										// error
										throw new Exception(
											"Orphan tag"
										);
									}
									// broadcast
									if(callback!=null) {
										callback(
											user,
											new MyXMLTagEmpty(
												tag.name,
												tag.list
											)
										);
									}
									break;
								// Every word in a "<?" or "<!" tag is dropped until ">".
								case MyXMLTag.MyXMLTagIgnore:
									// processing instruction or declaration -- skipped
									break;
								}
								// clear for next tag
								tag=new MyXMLTag();
								// no longer inside tag
								flagIntag=false;
							}
						}
						else {
							switch(tag.type) {
							case MyXMLTag.MyXMLTagIgnore:
								// skip everything and search for the end of the tag
								break;
							case MyXMLTag.MyXMLTagInvalid:
								if(
									String.Compare(word,"?",true)==0||
									String.Compare(word,"!",true)==0
								) {
									// qmark or exclam
									tag.type=MyXMLTag.MyXMLTagIgnore;
								}
								else if(String.Compare(word,"/",true)==0) {
									// slash
									tag.type=MyXMLTag.MyXMLTagStop;
								}
								else {
									// token
									tag.type=MyXMLTag.MyXMLTagStart;
									// The first word after "<" names a start tag.
									tag.name=word;
								}
								break;
							case MyXMLTag.MyXMLTagStart:
								if(!flagStop&&String.Compare(word,"/",true)==0) {
									// slash
									if(flagAtt>0) {
										throw new Exception(
											"Incomplete attribute"
										);
									}
									// A "/" after a start tag makes it self-closing; any later
									// word before ">" throws.
									tag.type=MyXMLTag.MyXMLTagEmpty;
								}
								else if(!flagStop&&String.Compare(word,"=",true)==0) {
									// equal
									if(flagAtt==1) {
										flagAtt=2;
									}
									else {
										throw new Exception(
											"Invalid format"
										);
									}
								}
								else {
									if(flagAtt==2) {
										// value after =
										att.data=word;
										att.type=AutoType.Test(word);
										tag.list.Add(att);
										// The added attribute is held by reference, so the next
										// one needs a new object.
										att=new MyXMLAtt();
										flagAtt=0;
									}
									else {
										if(flagAtt>0) {
											throw new Exception(
												"Incomplete attribute"
											);
										}
										// name
										att.name=word;
										flagAtt=1;
									}
								}
								break;
							case MyXMLTag.MyXMLTagStop:
								if(tag.name.Length==0) {
									tag.name=word;
								}
								else {
									throw new Exception(
										"Invalid format"
									);
								}
								break;
							case MyXMLTag.MyXMLTagEmpty:
								throw new Exception(
									"Invalid format"
								);
							default:
								break;
							}
						}
					}
					else {
						// Whitespace-only text between tags is ignored; other text is passed on
						// untrimmed.
						if(word.Trim().Length>0) {
							if(String.Compare(word,"<",true)==0) {
								// tag begin
								if(content.Length>0) {
									// dump Content
									if(callback!=null) {
										callback(
											user,
											new MyXMLContent(content)
										);
									}
									// reset Content
									content=String.Empty;
								}
								// signal begin of tag
								flagIntag=true;
								// save start of tag cursor
								cursorTagStart.Copy(cursorWordStart);
							}
							else {
								// Content
								if(name.Length==0) {
									// Text outside every element throws.
									throw new Exception(
										"Orphan content"
									);
								}
								// Text is read as one word up to the next "<", so a single
								// assignment holds the whole run.
								content=word;
							}
						}
					}
				}
				else {
					// end of buffer
					if(flagIntag) {
						// premature
						throw new Exception(
							"Unexpected end of data"
						);
					}
					else {
						// Running out of data at top level ends parsing normally; inside an
						// element it throws.
						if(name.Length==0) {
							// basically not an error
							flagComplete=true;
						}
						else {
							// premature
							throw new Exception(
								"Unexpected end of data"
							);
						}
					}
				}
				// flagComplete
				if(flagComplete) {
					break;
				}
			}
		}
		////////////////////////////////////////////////////////////////////////
		// <<protected>> Classes
		////////////////////////////////////////////////////////////////////////
		protected class MyXMLCursor {
			public int index,x,y;
			public MyXMLCursor() {
				Rewind();
			}
			/// <summary>
			/// x and y are zero-based. "\n" starts a new line, while "\r" only resets the column,
			/// so CRLF counts as one line.
			/// </summary>
			public void Next(char c) {
				index++;
				switch(c) {
				case '\n':
					x=0;
					y++;
					break;
				case '\r':
					x=0;
					break;
				default:
					x++;
					break;
				}
			}
			public void Rewind() {
				index=0;
				x=0;
				y=0;
			}
			/// <summary>
			/// Copies values, because each cursor object is reused for the whole call.
			/// </summary>
			public void Copy(MyXMLCursor cursor) {
				index=cursor.index;
				x=cursor.x;
				y=cursor.y;
			}
		}
		protected class MyXMLTag {
			////////////////////////////////////////////////////////////////////
			// Constants
			////////////////////////////////////////////////////////////////////
			public const int MyXMLTagInvalid=0;
			public const int MyXMLTagStart=1;
			public const int MyXMLTagStop=2;
			public const int MyXMLTagEmpty=3;
			// processing instructions (<?...>) and declarations (<!...>)
			public const int MyXMLTagIgnore=-1;
			////////////////////////////////////////////////////////////////////
			// NoN
			////////////////////////////////////////////////////////////////////
			public MyXMLTag() {
				type=MyXMLTagInvalid;
				name=String.Empty;
				list=new MyXMLAttList();
			}
			////////////////////////////////////////////////////////////////////
			// Internal
			////////////////////////////////////////////////////////////////////
			public int type;
			public string name;
			public MyXMLAttList list;
		}
	}
}
