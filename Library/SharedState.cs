/*
 * Exposes one assembly-wide static Hashtable, which stays null until something assigns it.
 */
using System.Collections;

internal class SharedState {
	internal static Hashtable Bindings;
}
