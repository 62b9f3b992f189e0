/*
 * Holds one logbook record as five values fixed at construction: a date string, an action name, a
 * security number, a signature and a reason. MarkupOut renders the record as one self-closing
 * Entry line with every attribute escaped, which is the form BasicLogBook reads back. Match
 * compares two records field by field.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace Library
	{
	////////////////////////////////////////////////////////////////////////////////
	//
	//	BasicLogEntry
	//
	////////////////////////////////////////////////////////////////////////////////

	// Static Properties
		// SecurityLock
		
	// Properties
		// TheDate
		// TheAction
		// TheSecurity
		// TheSignature
		// TheReason

	// Methods
		// MarkupOut (one line)
		// Match

	public class BasicLogEntry
		{
		public static int 					SecurityLock= 1;

		// Attributes

		string 								the_date;
		string								the_action;
		int									the_security;

		string 								the_signature;
		string 								the_reason;

		// Constructor

		public BasicLogEntry (string the_date, string the_action, int the_security, string the_signature, string the_reason)
			{
			this.the_date      = the_date;
			this.the_action    = the_action;
			this.the_security  = the_security;
			this.the_signature = the_signature;
			this.the_reason    = the_reason;
			return;
			}

		/// <summary>
		/// Security, signature and reason are copied from the ContextBasic fields, so the acting
		/// context supplies them while the caller gives the date and action.
		/// </summary>
		public BasicLogEntry (string the_date, string the_action, ContextBasic c)
			{
			this.the_date      = the_date;
			this.the_action    = the_action;
			this.the_security  = c.the_security;
			this.the_signature = c.the_signature;
			this.the_reason    = c.the_reason;
			return;
			}

		// Properties

		public static string MarkupRoot
			{
			get {return "Entry";}
			}

		public string TheDate
			{
			get {return the_date;}
			}

		public string TheAction
			{
			get {return the_action;}
			}

		public int TheSecurity
			{
			get {return the_security;}
			}

		public string TheSignature
			{
			get {return the_signature;}
			}

		public string TheReason
			{
			get {return the_reason;}
			}

		public string MarkupOut
			{
			get
				{
				string t = string.Empty;
				// An action that is empty or only whitespace yields an empty string, so such an
				// entry is dropped whenever its book is written.
				if(the_action.Trim().Length > 0)
					t += "\t<"+MarkupRoot+
						" Date=\""+MyXMLEscape.Out(the_date)+
						"\" Action=\""+MyXMLEscape.Out(the_action)+
						"\" Security=\""+MyXMLEscape.Out(the_security.ToString())+
						"\" Signature=\""+MyXMLEscape.Out(the_signature)+
						"\" Reason=\""+MyXMLEscape.Out(the_reason)+
						"\"/>\r\n";
				return t;
				}
			}

		// Methods

		public bool Match (BasicLogEntry that)
			{
			bool result = false;
			// String equality here is ordinal and case-sensitive, unlike the case-insensitive
			// action matching in BasicLogBook.
			if(the_date    == that.the_date    &&
				the_action == that.the_action &&
				the_security == that.the_security &&
				the_signature == that.the_signature &&
				the_reason == that.the_reason)
				result = true;
			return result;
			}

		}
	}
