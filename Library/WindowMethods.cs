using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace Library
{
    /// <summary>
    /// What WinAPI does where there is no user32 (Mono on Linux). The windows the calls name are
    /// this program's own WinForms windows, so they are found with Control.FromHandle, and the
    /// messages are those of the WinForms message queue of this thread (Mono's XplatUI, reached
    /// by reflection since it is internal). Where Windows runs, WinAPI calls user32 as before.
    /// </summary>
    internal static class WindowMethods
    {
        /// <summary>
        /// True where user32 is there to be called.
        /// </summary>
        public static readonly bool Native = (Environment.OSVersion.Platform == PlatformID.Win32NT);

        private static readonly Type xplatui = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
        private static readonly Type msg_type = typeof(Control).Assembly.GetType("System.Windows.Forms.MSG");
        private static readonly Type msg_enum = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");

        /// <summary>
        /// The queue's own message behind each WinMSG that _GetMessage filled, so dispatching or
        /// posting it again passes on what the 32-bit fields cannot hold.
        /// </summary>
        private static readonly ConditionalWeakTable<WinMSG, object> taken = new ConditionalWeakTable<WinMSG, object>();

        [ThreadStatic]
        private static object queue;
        [ThreadStatic]
        private static object last_msg;

        private static MethodInfo Method(string name, params Type[] args)
        {
            if (xplatui == null || msg_type == null)
                return null;
            foreach (Type t in args)
                if (t == null)
                    return null;
            return xplatui.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, args, null);
        }

        private static FieldInfo Field(string name)
        {
            return msg_type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        }

        private static object Call(MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        #region Windows

        public static int ShowWindow(IntPtr hWnd, int nCmdShow)
        {
            Control c = Control.FromHandle(hWnd);
            if (c == null)
                return 0;
            bool was = c.IsHandleCreated && c.Visible;
            MethodInfo m = Method("SetVisible", typeof(IntPtr), typeof(bool), typeof(bool));
            switch (nCmdShow)
            {
                case 0:
                    // SW_HIDE
                    if (m != null)
                        Call(m, new object[] { hWnd, false, false });
                    else
                        c.Visible = false;
                    break;
                case 2:
                case 6:
                case 7:
                    // SW_SHOWMINIMIZED, SW_MINIMIZE, SW_SHOWMINNOACTIVE
                    if (c is Form)
                        ((Form) c).WindowState = FormWindowState.Minimized;
                    break;
                case 3:
                    // SW_SHOWMAXIMIZED
                    if (c is Form)
                        ((Form) c).WindowState = FormWindowState.Maximized;
                    break;
                default:
                    // SW_SHOWNOACTIVATE (4) and SW_SHOWNA (8) show the window and leave the focus
                    // where it is; the others show and activate it.
                    bool activate = !(nCmdShow == 4 || nCmdShow == 8);
                    if (m != null)
                        Call(m, new object[] { hWnd, true, activate });
                    else
                        c.Visible = true;
                    break;
            }
            return was ? 1 : 0;
        }

        public static int MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, int bRepaint)
        {
            // Screen coordinates for a top-level window, parent client coordinates for a child,
            // as SetBounds takes them.
            Control c = Control.FromHandle(hWnd);
            if (c == null)
                return 0;
            c.SetBounds(X, Y, nWidth, nHeight);
            if (bRepaint != 0)
                c.Invalidate(true);
            return 1;
        }

        public static int IsChild(IntPtr hWndParent, IntPtr hWnd)
        {
            // A child is a control inside the parent, at any depth; an owned form is not.
            Control p = Control.FromHandle(hWndParent);
            Control c = Control.FromHandle(hWnd);
            if (p == null || c == null || Object.ReferenceEquals(p, c))
                return 0;
            return p.Contains(c) ? 1 : 0;
        }

        public static int GetWindowPlacement(IntPtr hWnd, WinWINDOWPLACEMENT wp)
        {
            Control c = Control.FromHandle(hWnd);
            if (c == null)
                return 0;
            // The normal position is where the window goes back to from minimized or maximized.
            Rectangle r = c.Bounds;
            wp.flags = 0;
            wp.showCmd = 1; // SW_SHOWNORMAL
            if (c is Form)
            {
                Form f = (Form) c;
                if (f.WindowState != FormWindowState.Normal)
                    r = f.RestoreBounds;
                if (f.WindowState == FormWindowState.Minimized)
                    wp.showCmd = 2; // SW_SHOWMINIMIZED
                if (f.WindowState == FormWindowState.Maximized)
                    wp.showCmd = 3; // SW_SHOWMAXIMIZED
            }
            wp.ptMinPosition.x = -1;
            wp.ptMinPosition.y = -1;
            wp.ptMaxPosition.x = -1;
            wp.ptMaxPosition.y = -1;
            wp.rcNormalPosition.left = r.Left;
            wp.rcNormalPosition.top = r.Top;
            wp.rcNormalPosition.right = r.Right;
            wp.rcNormalPosition.bottom = r.Bottom;
            return 1;
        }

        #endregion

        #region Messages

        public static int GetMessage(WinMSG lpMsg, IntPtr hWnd, int wMsgFilterMin, int wMsgFilterMax)
        {
            MethodInfo m = Method("GetMessage", typeof(object), msg_type == null ? null : msg_type.MakeByRefType(), typeof(IntPtr), typeof(int), typeof(int));
            MethodInfo s = Method("StartLoop", typeof(Thread));
            if (m == null || s == null)
            {
                // No queue to wait on: handle what is there, then report WM_NULL.
                Application.DoEvents();
                Thread.Sleep(10);
                lpMsg.hwnd = IntPtr.Zero;
                lpMsg.message = 0;
                lpMsg.wParam = 0;
                lpMsg.lParam = 0;
                lpMsg.time = Environment.TickCount;
                return 1;
            }
            if (queue == null)
                queue = Call(s, new object[] { Thread.CurrentThread });
            // Blocks until a message arrives; timers tick meanwhile.
            object[] args = new object[] { queue, Activator.CreateInstance(msg_type), hWnd, wMsgFilterMin, wMsgFilterMax };
            bool more = (bool) Call(m, args);
            object msg = args[1];
            lpMsg.hwnd = (IntPtr) Field("hwnd").GetValue(msg);
            lpMsg.message = Convert.ToInt32(Field("message").GetValue(msg));
            lpMsg.wParam = unchecked((int) ((IntPtr) Field("wParam").GetValue(msg)).ToInt64());
            lpMsg.lParam = unchecked((int) ((IntPtr) Field("lParam").GetValue(msg)).ToInt64());
            lpMsg.time = unchecked((int) (uint) Field("time").GetValue(msg));
            Point pt = Cursor.Position;
            lpMsg.pt.x = pt.X;
            lpMsg.pt.y = pt.Y;
            taken.Remove(lpMsg);
            taken.Add(lpMsg, msg);
            last_msg = msg;
            return more ? 1 : 0;
        }

        public static int DispatchMessage(WinMSG lpMsg)
        {
            object msg;
            if (!taken.TryGetValue(lpMsg, out msg))
                msg = NewMsg(lpMsg.hwnd, lpMsg.message, lpMsg.wParam, lpMsg.lParam);
            MethodInfo t = Method("TranslateMessage", msg_type == null ? null : msg_type.MakeByRefType());
            MethodInfo d = Method("DispatchMessage", msg_type == null ? null : msg_type.MakeByRefType());
            if (msg == null || t == null || d == null)
                return 0;
            // Translated first, so key presses also bring their characters, as the loop of
            // Application does.
            object[] args = new object[] { msg };
            Call(t, args);
            return unchecked((int) ((IntPtr) Call(d, args)).ToInt64());
        }

        public static int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam)
        {
            // A message just taken from the queue goes back whole.
            object msg = last_msg;
            if (msg == null || (IntPtr) Field("hwnd").GetValue(msg) != hWnd || Convert.ToInt32(Field("message").GetValue(msg)) != Msg || unchecked((int) ((IntPtr) Field("wParam").GetValue(msg)).ToInt64()) != wParam || unchecked((int) ((IntPtr) Field("lParam").GetValue(msg)).ToInt64()) != lParam)
                msg = NewMsg(hWnd, Msg, wParam, lParam);
            last_msg = null;
            MethodInfo p = Method("PostMessage", msg_type == null ? null : msg_type.MakeByRefType());
            if (msg == null || p == null)
                return 0;
            // WM_NULL to no window asks nothing of anyone.
            if (hWnd == IntPtr.Zero && Msg == 0)
                return 1;
            return ((bool) Call(p, new object[] { msg })) ? 1 : 0;
        }

        private static object NewMsg(IntPtr hWnd, int Msg, int wParam, int lParam)
        {
            if (msg_type == null || msg_enum == null)
                return null;
            object msg = Activator.CreateInstance(msg_type);
            Field("hwnd").SetValue(msg, hWnd);
            Field("message").SetValue(msg, Enum.ToObject(msg_enum, Msg));
            Field("wParam").SetValue(msg, new IntPtr(wParam));
            Field("lParam").SetValue(msg, new IntPtr(lParam));
            return msg;
        }

        #endregion
    }
}
