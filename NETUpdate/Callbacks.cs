using System;
using System.Xml;

namespace NETUpdate
{
	/// <summary>Shows a line of progress ("Request x", "Update x", ...) in the update window.</summary>
	public delegate void CallbackStatus(string text);

	/// <summary>Sends one command to the update service and returns its answer (FormMain.DoService).</summary>
	public delegate XmlDocument CallbackService(string the_service, string the_command, string parameters);
}
