/*
 * Declares, as static extern methods on one class, the native Windows and C runtime functions that
 * the tablet code calls directly. They cover window class registration and window creation, device
 * contexts and compatible bitmaps, global memory blocks, and C runtime memory and file output.
 * Each declaration is looked up in its library only at its first call, so a missing export appears
 * then as an EntryPointNotFoundException, not when the class loads. Every parameter is a raw
 * IntPtr or integer, so callers do all the marshalling themselves.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

// The tablet module's own namespace, so that its Module is not the global one that every other
// Module in the program would meet first (Library.Video has its own, the host its RaldeVo.Module).
namespace Library.Tablet
{
/// <summary>
/// Skips the runtime's unmanaged code permission check on each call into these functions, a stack
/// walk that would otherwise run on every call.
/// </summary>
[SuppressUnmanagedCodeSecurity]
class Module
{
    /// <summary>
    /// Bound to the export "aj" of user32.dll, not to the method's own name; StdCall matches the
    /// convention of the Win32 libraries.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "aj", CallingConvention = CallingConvention.StdCall)]
    public static extern int WindowCall(IntPtr p0, uint p1, uint p2, int p3);

    /// <summary>
    /// Takes a pointer to a null-terminated ANSI path that the caller has placed in unmanaged
    /// memory; the library stays loaded until FreeLibrary gets the returned handle.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr LoadLibraryA(IntPtr p0);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int FreeLibrary(IntPtr p0);

    /// <summary>
    /// Releases a context obtained from GetDC for the same window; contexts from CreateCompatibleDC
    /// go to DeleteDC instead.
    /// </summary>
    [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int ReleaseDC(IntPtr p0, IntPtr p1);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr GlobalFree(IntPtr p0);

    [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr CreateWindowExA(uint p0, IntPtr p1, IntPtr p2, uint p3, int p4, int p5, int p6, int p7, IntPtr p8, IntPtr p9, IntPtr p10, IntPtr p11);

    [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern ushort RegisterClassA(IntPtr p0);

    [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr LoadCursorA(IntPtr p0, IntPtr p1);

    [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetWindowLongA(IntPtr p0, int p1);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int GlobalUnlock(IntPtr p0);

    /// <summary>
    /// GlobalLock gives the address of a block from GlobalAlloc, whose first argument holds the
    /// flags and second the size in bytes; each lock is ended by GlobalUnlock.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr GlobalLock(IntPtr p0);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr GlobalAlloc(uint p0, uint p1);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int DeleteDC(IntPtr p0);

    /// <summary>
    /// Takes the value SaveDC returned, restoring the context to the state it had when that value
    /// was saved.
    /// </summary>
    [DllImport("gdi32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int RestoreDC(IntPtr p0, int p1);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int DeleteObject(IntPtr p0);

    [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int FillRect(IntPtr p0, IntPtr p1, IntPtr p2);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr CreateSolidBrush(uint p0);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr SelectObject(IntPtr p0, IntPtr p1);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int SaveDC(IntPtr p0);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr CreateCompatibleDC(IntPtr p0);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr CreateCompatibleBitmap(IntPtr p0, int p1, int p2);

    [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr GetDC(IntPtr p0);

    [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int DestroyWindow(IntPtr p0);

    [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int InvalidateRect(IntPtr p0, IntPtr p1, int p2);

    [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr GetPropA(IntPtr p0, IntPtr p1);

    /// <summary>
    /// The C runtime exports use Cdecl, where the caller removes the arguments; the StdCall of the
    /// Win32 functions would leave the stack unbalanced here.
    /// </summary>
    [DllImport("Msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void delete(IntPtr p0);

    [DllImport("Msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int fclose(IntPtr p0);

    [DllImport("Msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint fwrite(IntPtr p0, uint p1, uint p2, IntPtr p3);

    [DllImport("Msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr fopen(IntPtr p0, IntPtr p1);

    /// <summary>
    /// Copies p6-selected pixel data of bitmap p1 into p4, starting at scan line p2 for p3 lines,
    /// in the format the BITMAPINFO at p5 describes.
    /// </summary>
    [DllImport("gdi32.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetDIBits(IntPtr p0, IntPtr p1, uint p2, uint p3, IntPtr p4, IntPtr p5, uint p6);

    [DllImport("Msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr memset(IntPtr p0, int p1, uint p2);

    [DllImport("Msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr @new(uint p0);

    /// <summary>
    /// Like WindowCall, bound by EntryPoint to an export, here "ak" of Msvcrt.dll, with Cdecl.
    /// </summary>
    [DllImport("Msvcrt.dll", EntryPoint = "ak", CallingConvention = CallingConvention.Cdecl)]
    public static extern int BufferCall(IntPtr p0, uint p1, IntPtr p2);

};
}
