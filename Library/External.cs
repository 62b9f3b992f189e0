using System;

namespace Library
{
	/// <summary>
	/// Base of an external module: a class "X.X" in a file X.DLL that a presentation, a form script
	/// or a setup script calls by name through ExternalLoad with the data bank and an action word.
	/// </summary>
	public abstract class External
	{
		public string VNum;
		public string Comment;
		public string RPath;

		public External()
		{
			VNum = String.Empty;
			Comment = String.Empty;
			RPath = String.Empty;
		}

		/// <summary>
		/// Reads and writes the variables of DataBank for the given action; an unknown action
		/// throws.
		/// </summary>
		public abstract void DoModule(Packet DataBank, string Action);
	}
}
