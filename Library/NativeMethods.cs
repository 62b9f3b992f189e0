/*
 * Declares the P/Invoke entry points into user32.dll and gdi32.dll, plus the two sequential
 * structs that WinAPI copies to and from. With ExactSpelling, the runtime binds only to the exact
 * export names, so the A-suffixed methods reach the ANSI exports and take narrow strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Library
{
    /// <summary>
    /// SuppressUnmanagedCodeSecurity makes the runtime skip the unmanaged-code permission stack
    /// walk on each call into these imports.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern int MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, int bRepaint);

        [DllImport("gdi32.dll", ExactSpelling = true)]
        public static extern int BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        /// <summary>
        /// Each name is a raw pointer to a zero-terminated byte string, and a null pointer leaves
        /// that criterion unused in the search.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern unsafe IntPtr FindWindowA(sbyte* lpClassName, sbyte* lpWindowName);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern IntPtr GetFocus();

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern IntPtr GetCapture();

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern IntPtr SetCapture(IntPtr hWnd);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern int ReleaseCapture();

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern int IsChild(IntPtr hWndParent, IntPtr hWnd);

        /// <summary>
        /// wParam, lParam and the result are pointer-sized, matching WPARAM, LPARAM and LRESULT on
        /// both 32-bit and 64-bit processes.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern IntPtr SendMessageA(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern int PostMessageA(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Field order follows the Win32 MSG layout, with its POINT flattened into ptX and ptY, so
        /// the struct can be passed by reference without conversion.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public UIntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int ptX;
            public int ptY;
        }

        /// <summary>
        /// The two POINTs and the RECT are flattened into eleven 4-byte fields, with length first
        /// as the native layout requires.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public uint length;
            public uint flags;
            public uint showCmd;
            public int ptMinX, ptMinY;
            public int ptMaxX, ptMaxY;
            public int left, top, right, bottom;
        }

        /// <summary>
        /// The return is int because GetMessageA can return -1 as well as 0 and positive values.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern int GetMessageA(ref MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern IntPtr DispatchMessageA(ref MSG lpMsg);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern int GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// The flags arrive as uint, and the face name is a pointer to a narrow zero-terminated
        /// string pinned by the caller.
        /// </summary>
        [DllImport("gdi32.dll", ExactSpelling = true)]
        public static extern unsafe IntPtr CreateFontA(int nHeight, int nWidth, int nEscapement, int nOrientation, int fnWeight, uint fdwItalic, uint fdwUnderline, uint fdwStrikeOut, uint fdwCharSet, uint fdwOutputPrecision, uint fdwClipPrecision, uint fdwQuality, uint fdwPitchAndFamily, sbyte* lpszFace);
    }
}
