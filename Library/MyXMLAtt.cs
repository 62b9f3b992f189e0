/*
 * Holds parsed XML attributes and the event objects MyXML hands to its callback. An attribute
 * keeps a name, its text value and a type name; its getters convert the text and return a
 * zero-like default when conversion fails. MyXMLAttList keeps attributes in insertion order, looks
 * them up by name ignoring case, and rejects a second attribute with the same name. MyXMLTagStart,
 * MyXMLTagStop, MyXMLTagEmpty and MyXMLContent only carry a tag's name and attributes, or a block
 * of text, to the callback.
 */
using System;
using System.Collections;

namespace Library {
	////////////////////////////////////////////////////////////////////////////
	// MyXMLAtt
	////////////////////////////////////////////////////////////////////////////
	public class MyXMLAtt {
		/// <summary>
		/// During parsing, type is set from AutoType.Test on the value text.
		/// </summary>
		public string name,data,type;
		////////////////////////////////////////////////////////////////////////
		// NoN
		////////////////////////////////////////////////////////////////////////
		public MyXMLAtt() {
			// All three fields start empty, so every numeric getter on a fresh attribute fails
			// conversion and returns 0.
			name=String.Empty;
			data=String.Empty;
			type=String.Empty;
		}
		public MyXMLAtt(string name,string data,string type) {
			this.name=name;
			this.data=data;
			this.type=type;
		}
		////////////////////////////////////////////////////////////////////////
		// Convenience
		////////////////////////////////////////////////////////////////////////
		public string GetString() {
			return data;
		}
		public long GetInt64() {
			long result=0L;
			try {
				// Uses the current culture. Text that does not parse or overflows, such as "1e3"
				// or a 20-digit number, gives 0.
				result=Convert.ToInt64(data);
			}
			catch {
				// ignore
			}
			return result;
		}
		public int GetInt32() {
			int result=0;
			try {
				// Same fallback as GetInt64: "3000000000" overflows Int32 and returns 0.
				result=Convert.ToInt32(data);
			}
			catch {
				// ignore
			}
			return result;
		}
		public short GetInt16() {
			short result=0;
			try {
				result=Convert.ToInt16(data);
			}
			catch {
				// ignore
			}
			return result;
		}
		public decimal GetDecimal() {
			decimal result=0;
			try {
				result=Convert.ToDecimal(data);
			}
			catch {
				// ignore
			}
			return result;
		}
		public double GetDouble() {
			double result=0;
			try {
				result=Convert.ToDouble(data);
			}
			catch {
				// ignore
			}
			return result;
		}
		public float GetSingle() {
			float result=0;
			try {
				result=Convert.ToSingle(data);
			}
			catch {
				// ignore
			}
			return result;
		}
		public bool GetBoolean() {
			bool result=false;
			try {
				// Convert.ToBoolean accepts only "True" or "False" in any case, ignoring
				// surrounding spaces; "1" or "yes" give false.
				result=Convert.ToBoolean(data);
			}
			catch {
				// ignore
			}
			return result;
		}
		/// <summary>
		/// The value as the type the parser gave it (AutoType names); the type "Null" stands for
		/// no value, which is what a default made by MyXMLAttList.Get with that type returns.
		/// </summary>
		public object GetObject() {
			object result=null;
			// The check ignores case, so "null" and "NULL" also count as no value.
			if(String.Compare(type,"Null",true)!=0) {
				result=AutoType.Data(data,type);
			}
			return result;
		}
		public DateTime GetDateTime() {
			DateTime result=new DateTime(0L);
			try {
				// Unreadable text gives the zero-tick date, midnight of 1 January of year 1.
				result=Convert.ToDateTime(data);
			}
			catch {
				// ignore
			}
			return result;
		}
	}
	////////////////////////////////////////////////////////////////////////////
	// MyXMLAttList
	////////////////////////////////////////////////////////////////////////////
	public class MyXMLAttList {
		public ArrayList list;
		////////////////////////////////////////////////////////////////////////
		// NoN
		////////////////////////////////////////////////////////////////////////
		public MyXMLAttList() {
			// Order of addition is kept, which is the order the parser met the attributes in.
			list=new ArrayList();
		}
		////////////////////////////////////////////////////////////////////////
		// Interface
		////////////////////////////////////////////////////////////////////////
		public void Add(string name,string data,string type) {
			// Goes through the other Add, so the duplicate check applies here too.
			Add(new MyXMLAtt(name,data,type));
		}
		public void Add(MyXMLAtt att) {
			// attribute names must be unique within a tag
			if(Find(att.name)!=null) {
				// The check uses Find, which ignores case, so adding "Width" after "width" throws.
				// In parsing this ends the whole parse.
				throw new Exception(
					"Library.MyXMLAttList - Duplicate attribute"
				);
			}
			list.Add(att);
		}
		public MyXMLAtt Get(string name,string data,string type) {
			// create or retrieve an attribute
			MyXMLAtt answer=Find(name);
			// A missing name gets a new attribute built from the given data and type, but it is
			// not added to the list; calling Get again returns another fresh object.
			if(answer==null) {
				answer=new MyXMLAtt(name,data,type);
			}
			return answer;
		}
		public MyXMLAtt Find(string name) {
			// find attribute of name and return it or null
			MyXMLAtt answer=null;
			// Linear scan that returns the first attribute whose name matches, ignoring case.
			for(int count=list.Count,a=0;a<count;a++) {
				MyXMLAtt probe=(MyXMLAtt)list[a];
				if(String.Compare(probe.name,name,true)==0) {
					answer=probe;
					break;
				}
			}
			return answer;
		}
	}
	////////////////////////////////////////////////////////////////////////////
	// MyXMLTagStart
	////////////////////////////////////////////////////////////////////////////
	public class MyXMLTagStart {
		public MyXMLTagStart() {
			parent=null;
			name=String.Empty;
			list=new MyXMLAttList();
		}
		/// <summary>
		/// The parser passes itself and the tag's own attribute list; it then starts a new tag, so
		/// this list is not filled further.
		/// </summary>
		public MyXMLTagStart(MyXML parent,string name,MyXMLAttList list) {
			this.parent=parent;
			this.name=name;
			this.list=list;
		}
		public MyXML parent;
		public string name;
		public MyXMLAttList list;
	}
	////////////////////////////////////////////////////////////////////////////
	// MyXMLTagStop
	////////////////////////////////////////////////////////////////////////////
	public class MyXMLTagStop {
		public MyXMLTagStop() {
			name=String.Empty;
		}
		/// <summary>
		/// A stop event carries only the name, as written in the closing tag.
		/// </summary>
		public MyXMLTagStop(string name) {
			this.name=name;
		}
		public string name;
	}
	////////////////////////////////////////////////////////////////////////////
	// MyXMLTagEmpty
	////////////////////////////////////////////////////////////////////////////
	public class MyXMLTagEmpty {
		public MyXMLTagEmpty() {
			name=String.Empty;
			list=new MyXMLAttList();
		}
		/// <summary>
		/// Unlike a start event, an empty-tag event does not refer back to the parser.
		/// </summary>
		public MyXMLTagEmpty(string name,MyXMLAttList list) {
			this.name=name;
			this.list=list;
		}
		public string name;
		public MyXMLAttList list;
	}
	////////////////////////////////////////////////////////////////////////////
	// MyXMLContent
	////////////////////////////////////////////////////////////////////////////
	public class MyXMLContent {
		public MyXMLContent() {
			text=String.Empty;
		}
		public MyXMLContent(string text) {
			this.text=text;
		}
		public string text;
	}
}
