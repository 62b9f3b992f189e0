/*
 * Declares callback signatures for reading lines and words, advancing, script jumps and stack
 * operations; read results come as untyped ArrayList elements that callers must cast.
 */
using System.Collections;


namespace Library
{
	public delegate ArrayList CallbackReadLine();
	public delegate void CallbackReadNext();
	public delegate ArrayList CallbackReadWord();
	public delegate void CallbackScriptJump(TextParseWord l);
	public delegate void CallbackStackLoop();
	public delegate StackObject CallbackStackPeek();
	public delegate void CallbackStackPull();
	public delegate void CallbackStackPush(StackObject o);
}
