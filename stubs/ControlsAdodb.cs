// Stand-in for the ADODB interop assembly (Microsoft ActiveX Data Objects, a COM library that is
// not on this machine): only what SMTP uses of it, the Fields collection of a CDO
// configuration, a table of named values that Update commits.
using System;
using System.Collections;

namespace ADODB
{
	public class Field
	{
		private string name;
		public object Value;

		public Field(string name)
		{
			this.name = name;
			Value = null;
		}

		public string Name
		{
			get { return name; }
		}
	}

	public class Fields
	{
		private Hashtable pending = new Hashtable();
		private Hashtable committed = new Hashtable();

		// A field is made on first use, as a CDO configuration has every field by name.
		public Field this[object Index]
		{
			get
			{
				string key = Index.ToString().ToLowerInvariant();
				Field f = (Field)pending[key];
				if (f == null)
				{
					f = new Field(Index.ToString());
					pending[key] = f;
				}
				return f;
			}
		}

		// Values set since the last Update count only after it.
		public void Update()
		{
			foreach (DictionaryEntry e in pending)
				committed[e.Key] = ((Field)e.Value).Value;
		}

		internal object Committed(string name)
		{
			return committed[name.ToLowerInvariant()];
		}
	}
}
