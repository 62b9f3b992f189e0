/*
 * Abstract base for calculation plug-ins; its three string fields start empty and DoCalc does
 * nothing unless overridden.
 */
using System;

namespace Library {
	public abstract class  BaseCalc {
		public string VNum;
		public string Comment;
		public string RPath;

		public BaseCalc() {
			this.VNum = string.Empty;
			this.Comment = string.Empty;
			this.RPath = string.Empty;
		}

		public virtual void DoCalc(Packet DataPerson, Packet DataIn, Packet DataOut, string Action) {

        }

	}
}
