/*
 * Wraps user32 and gdi32 window, focus, capture, message and font calls in static methods that
 * take and return plain Int32, Boolean, String and class types. Several wrappers first test
 * WindowMethods.Native, and when it is false they hand the same arguments to WindowMethods instead
 * of the native import. On the native path, nonzero results become true and strings are turned
 * into zero-terminated byte arrays that stay pinned for the call. Message and placement data are
 * copied field by field between the caller's classes and the sequential structs in NativeMethods.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;

namespace Library
{
    #region structures

    public class WinPOINT
    {
        public Int32 x, y;
    }

    public class WinSIZE
    {
        public Int32 cx, cy;
    }

    public class WinRECT
    {
        public Int32 left, top, right, bottom;
    }

    /// <summary>
    /// The point and rectangle members are reference fields, so GetWindowPlacement writes through
    /// them into objects the caller already holds.
    /// </summary>
    public class WinWINDOWPLACEMENT
    {
        public Int32 flags;
        public Int32 showCmd;
        public WinPOINT ptMinPosition;
        public WinPOINT ptMaxPosition;
        public WinRECT rcNormalPosition;

        /// <summary>
        /// Creating the nested objects here lets GetWindowPlacement assign their fields directly;
        /// without them, that copy would throw a NullReferenceException.
        /// </summary>
        public WinWINDOWPLACEMENT()
        {
            this.ptMinPosition = new WinPOINT();
            this.ptMaxPosition = new WinPOINT();
            this.rcNormalPosition = new WinRECT();
        }
    }

    public class WinMSG
    {
        public IntPtr hwnd;
        public Int32 message;
        public Int32 wParam;
        public Int32 lParam;
        public Int32 time;
        public WinPOINT pt;

        /// <summary>
        /// _GetMessage writes pt.x and pt.y straight into this object, so pt must exist before a
        /// WinMSG is passed there.
        /// </summary>
        public WinMSG()
        {
            this.pt = new WinPOINT();
        }
    }
    #endregion

    public class WinAPI
    {
        #region Win APIs

        public static bool ShowWindow(IntPtr hWnd, Int32 nCmdShow)
        {
            // When Native is false, the call goes to WindowMethods with the same arguments; on
            // either path a nonzero return reads as true.
            if (!WindowMethods.Native) return WindowMethods.ShowWindow(hWnd, nCmdShow) != 0;
            return NativeMethods.ShowWindow(hWnd, nCmdShow) != 0;
        }

        public static bool MoveWindow(IntPtr hWnd, Int32 X, Int32 Y, Int32 nWidth, Int32 nHeight, Boolean bRepaint)
        {
            // bRepaint becomes 1 or 0 because both targets take an int.
            if (!WindowMethods.Native) return WindowMethods.MoveWindow(hWnd, X, Y, nWidth, nHeight, bRepaint == true ? 1 : 0) != 0;
            return NativeMethods.MoveWindow(hWnd, X, Y, nWidth, nHeight, bRepaint == true ? 1 : 0) != 0;
        }

        public static bool BitBlt(IntPtr hdcDest, Int32 nXDest, Int32 nYDest, Int32 nWidth, Int32 nHeight, IntPtr hdcSrc, Int32 nXSrc, Int32 nYSrc, Int32 dwRop)
        {
            // BitBlt has no WindowMethods branch, and dwRop keeps its bit pattern when cast to
            // UInt32, so a negative Int32 reaches gdi32 as the matching unsigned raster code.
            return NativeMethods.BitBlt(hdcDest, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, (UInt32)dwRop) != 0;
        }

        public unsafe static IntPtr _FindWindow(String lpClassName, String lpWindowName)
        {
            // A null class or window name stays a null array, which the fixed blocks below pass
            // to FindWindowA as a null pointer.
            sbyte[] className = lpClassName == null ? null : ToNarrowString(lpClassName);
            sbyte[] windowName = lpWindowName == null ? null : ToNarrowString(lpWindowName);
            // The arrays stay pinned only inside these fixed blocks, so the pointers are valid
            // just for the FindWindowA call.
            fixed (sbyte* p0 = className)
            {
                fixed (sbyte* p1 = windowName)
                {
                    return NativeMethods.FindWindowA(p0, p1);
                }
            }
        }

        public static IntPtr GetWindow(IntPtr hWnd, Int32 uCmd)
        {
            return NativeMethods.GetWindow(hWnd, (UInt32)uCmd);
        }

        public static IntPtr GetFocus()
        {
            return NativeMethods.GetFocus();
        }

        public static IntPtr SetFocus(IntPtr hWnd)
        {
            return NativeMethods.SetFocus(hWnd);
        }

        public static IntPtr GetCapture()
        {
            return NativeMethods.GetCapture();
        }

        public static IntPtr SetCapture(IntPtr hWnd)
        {
            return NativeMethods.SetCapture(hWnd);
        }

        public static Boolean ReleaseCapture()
        {
            return NativeMethods.ReleaseCapture() != 0;
        }

        public static bool IsChild(IntPtr hWndParent, IntPtr hWnd)
        {
            if (!WindowMethods.Native) return WindowMethods.IsChild(hWndParent, hWnd) != 0;
            return NativeMethods.IsChild(hWndParent, hWnd) != 0;
        }

        public static Int32 _SendMessage(IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam)
        {
            // _SendMessage has no WindowMethods branch. wParam goes through UInt32, so -1 arrives
            // as 0xFFFFFFFF, while lParam is sign-extended by IntPtr. The pointer-sized result is
            // widened to Int64 and then cut to its low 32 bits.
            return (Int32)NativeMethods.SendMessageA(hWnd, (UInt32)Msg, new UIntPtr((UInt32)wParam), new IntPtr(lParam)).ToInt64();
        }

        public static Int32 _PostMessage(IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam)
        {
            if (!WindowMethods.Native) return WindowMethods.PostMessage(hWnd, Msg, wParam, lParam);
            // PostMessageA's int result is returned as it is, nonzero on success, rather than
            // turned into a bool.
            return NativeMethods.PostMessageA(hWnd, (UInt32)Msg, new UIntPtr((UInt32)wParam), new IntPtr(lParam));
        }

        public static bool GetWindowPlacement(IntPtr hWnd, WinWINDOWPLACEMENT lpwndpl)
        {
            if (!WindowMethods.Native) return WindowMethods.GetWindowPlacement(hWnd, lpwndpl) != 0;
            // The native structure is filled, then copied into the caller's classes.
            NativeMethods.WINDOWPLACEMENT wp = new NativeMethods.WINDOWPLACEMENT();
            // Win32 reads length before filling the struct; eleven 4-byte fields give 44 bytes.
            wp.length = (UInt32)System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.WINDOWPLACEMENT));
            bool res = NativeMethods.GetWindowPlacement(hWnd, ref wp) != 0;
            // The copy runs whether or not the call succeeded, and res is what tells the caller
            // which.
            lpwndpl.flags = (Int32)wp.flags;
            lpwndpl.showCmd = (Int32)wp.showCmd;
            lpwndpl.ptMinPosition.x = wp.ptMinX;
            lpwndpl.ptMinPosition.y = wp.ptMinY;
            lpwndpl.ptMaxPosition.x = wp.ptMaxX;
            lpwndpl.ptMaxPosition.y = wp.ptMaxY;
            lpwndpl.rcNormalPosition.left = wp.left;
            lpwndpl.rcNormalPosition.top = wp.top;
            lpwndpl.rcNormalPosition.right = wp.right;
            lpwndpl.rcNormalPosition.bottom = wp.bottom;
            return res;
        }

        public static Int32 _GetMessage(WinMSG lpMsg, IntPtr hWnd, Int32 wMsgFilterMin, Int32 wMsgFilterMax)
        {
            if (!WindowMethods.Native) return WindowMethods.GetMessage(lpMsg, hWnd, wMsgFilterMin, wMsgFilterMax);
            // GetMessageA returns 0 for WM_QUIT and -1 on error; the message is copied into the
            // caller's class, the parameters cut to their low 32 bits.
            NativeMethods.MSG msg = new NativeMethods.MSG();
            Int32 res = NativeMethods.GetMessageA(ref msg, hWnd, (UInt32)wMsgFilterMin, (UInt32)wMsgFilterMax);
            lpMsg.hwnd = msg.hwnd;
            lpMsg.message = (Int32)msg.message;
            // For example, a wParam of 0xFFFFFFFF comes out as -1 after the cast to Int32.
            lpMsg.wParam = (Int32)msg.wParam.ToUInt64();
            lpMsg.lParam = (Int32)msg.lParam.ToInt64();
            lpMsg.time = (Int32)msg.time;
            lpMsg.pt.x = msg.ptX;
            lpMsg.pt.y = msg.ptY;
            return res;
        }

        public static Int32 _DispatchMessage(WinMSG lpMsg)
        {
            if (!WindowMethods.Native) return WindowMethods.DispatchMessage(lpMsg);
            // This is the reverse of the copy in _GetMessage: wParam is rebuilt through UInt32 and
            // lParam is sign-extended, as in _SendMessage.
            NativeMethods.MSG msg = new NativeMethods.MSG();
            msg.hwnd = lpMsg.hwnd;
            msg.message = (UInt32)lpMsg.message;
            msg.wParam = new UIntPtr((UInt32)lpMsg.wParam);
            msg.lParam = new IntPtr(lpMsg.lParam);
            msg.time = (UInt32)lpMsg.time;
            msg.ptX = lpMsg.pt.x;
            msg.ptY = lpMsg.pt.y;
            // The pointer-sized result is cut to its low 32 bits.
            return (Int32)NativeMethods.DispatchMessageA(ref msg).ToInt64();
        }

        public unsafe static IntPtr _CreateFont(Int32 nHeight, Int32 nWidth, Int32 nEscapement, Int32 nOrientation, Int32 fnWeight, Boolean fdwItalic, Boolean fdwUnderline, Boolean fdwStrikeOut, Int32 fdwCharSet, Int32 fdwOutputPrecision, Int32 fdwClipPrecision, Int32 fdwQuality, Int32 fdwPitchAndFamily, String lpszFace)
        {
            // lpszFace goes through ToNarrowString without a null check, and each Boolean becomes
            // 1u or 0u for the uint parameters.
            sbyte[] faceName = ToNarrowString(lpszFace);
            fixed (sbyte* p13 = faceName)
            {
                return NativeMethods.CreateFontA(nHeight, nWidth, nEscapement, nOrientation, fnWeight, fdwItalic == true ? 1u : 0u, fdwUnderline == true ? 1u : 0u, fdwStrikeOut == true ? 1u : 0u, (UInt32)fdwCharSet, (UInt32)fdwOutputPrecision, (UInt32)fdwClipPrecision, (UInt32)fdwQuality, (UInt32)fdwPitchAndFamily, p13);
            }
        }
        #endregion

        // Copies each character into one byte and appends a terminating zero.
        private static sbyte[] ToNarrowString(String text)
        {
            int length = text.Length;
            sbyte[] buffer = new sbyte[length + 1];
            for (int i = 0; i < length; i++)
            {
                // Each char keeps only its low 8 bits, and the last element stays at its default
                // of 0 as the terminator, so "AB" gives {65, 66, 0}.
                buffer[i] = (sbyte)text[i];
            }
            return buffer;
        }
    }
}
