/*
 * Declares the Win32 video capture and window functions that VideoCapture calls through raw
 * pointers: it queries driver names, creates a capture window as a child of a given parent, drives
 * it by messages and finally destroys it.
 */
using System.Runtime.InteropServices;
 

// The video module's own namespace, so that its Module does not meet the other modules' ones.
namespace Library.Video
{
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal class Module
    {
        /// <summary>
        /// Writes ANSI text into the name and version buffers, up to the given byte counts; a
        /// nonzero result means a driver exists at that index.
        /// </summary>
        [DllImport("avicap32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true, ThrowOnUnmappableChar = true)]
        public static extern unsafe int capGetDriverDescriptionA(uint p0, sbyte* p1, int p2, sbyte* p3, int p4);

        [DllImport("user32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true, ThrowOnUnmappableChar = true)]
        public static extern unsafe int DestroyWindow(HWND__* p0);

        [DllImport("User32.dll", EntryPoint = "SendMessageA", ExactSpelling = true, SetLastError = true, ThrowOnUnmappableChar = true)]
        public static extern unsafe int SendMessageA(HWND__* p0, uint p1, uint p2, int p3);

        [DllImport("User32.dll", ExactSpelling = true, SetLastError = true, ThrowOnUnmappableChar = true)]
        public static extern unsafe int IsWindow(HWND__* p0);

        [DllImport("User32.dll", ExactSpelling = true, SetLastError = true, ThrowOnUnmappableChar = true)]
        public static extern unsafe int MoveWindow(HWND__* p0, int p1, int p2, int p3, int p4, int p5);

        /// <summary>
        /// Returns a null handle on failure, which Open checks before it sends any message to the
        /// window.
        /// </summary>
        [DllImport("avicap32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true, ThrowOnUnmappableChar = true)]
        public static extern unsafe HWND__* capCreateCaptureWindowA(sbyte* p0, uint p1, int p2, int p3, int p4, int p5, HWND__* p6, int p7);
    }
}
