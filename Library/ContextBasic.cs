/*
 * Holds a security level plus signature and reason strings; the default constructor sets zero and
 * empty strings, the other assigns its arguments.
 */
using System;

namespace Library
{
	public class ContextBasic
	{
		public int the_security;
		public String the_signature;
		public String the_reason;

		public ContextBasic()
		{
			the_security = 0;
			the_signature = String.Empty;
			the_reason = String.Empty;
		}

		public ContextBasic(int the_security, String the_signature, String the_reason)
		{
			this.the_security = the_security;
			this.the_signature = the_signature;
			this.the_reason = the_reason;
		}
	}
}
