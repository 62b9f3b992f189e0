using System;
using System.Text;

namespace Library {
	////////////////////////////////////////////////////////////////////////////
	// EventMyXMLItem
	// Note: MyXML.Parse hands each item it meets (MyXMLTagStart, MyXMLTagStop,
	// MyXMLTagEmpty, MyXMLContent) to this callback with the caller's state.
	////////////////////////////////////////////////////////////////////////////
	public delegate void EventMyXMLItem(object user,object item);
	////////////////////////////////////////////////////////////////////////////
	// MyXMLText
	////////////////////////////////////////////////////////////////////////////
	public class MyXMLText {
		////////////////////////////////////////////////////////////////////////
		// Collapse
		// Note: drops the layout of markup text -- the line breaks and indents
		// that stand alone between two tags, and those before the first tag and
		// after the last -- so the same markup always gives the same bytes,
		// whatever its layout (the service requests are signed over them).
		// Text inside an element and inside attribute values is kept as is.
		////////////////////////////////////////////////////////////////////////
		public static string Collapse(string text) {
			if(text==null) {
				return String.Empty;
			}
			StringBuilder result=new StringBuilder(text.Length);
			int count=text.Length;
			int a=0;
			while(a<count) {
				char c=text[a];
				if(Char.IsWhiteSpace(c)) {
					// find the end of the whitespace run
					int z=a;
					while(z<count&&Char.IsWhiteSpace(text[z])) {
						z++;
					}
					// layout: at the start, at the end, or between '>' and '<'
					bool before=(a==0||text[a-1]=='>');
					bool after=(z==count||text[z]=='<');
					if(!(before&&after)) {
						result.Append(text,a,z-a);
					}
					a=z;
				}
				else {
					result.Append(c);
					a++;
				}
			}
			return result.ToString();
		}
	}
}
