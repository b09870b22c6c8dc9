/*
 * Reads a window's placement into a WINDOWPLACEMENT struct whose layout matches the user32 one. On
 * Win32NT the native GetWindowPlacement fills it; on any other platform the handle is looked up as
 * a WinForms Form, and only the normal rectangle and the show state are filled from that form.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZENTEFEN.Tools
{
    /// <summary>
    /// Window placement of user32. Where there is no user32 (Mono on Linux), the placement is taken from the form.
    /// </summary>
    public static class User32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
        static extern bool NativeGetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        public static bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement)
        {
            // user32 requires length to be set to the struct size before the call, so it is set
            // first on both paths.
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return NativeGetWindowPlacement(hWnd, ref placement);
            Form form = Control.FromHandle(hWnd) as Form;
            // A handle that does not belong to a Form yields false, and the struct keeps whatever
            // the caller put in it apart from length.
            if (form == null)
                return false;
            // When the form is maximized or minimized, RestoreBounds holds the rectangle it
            // returns to, which is what rcNormalPosition means.
            Rectangle r = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            placement.rcNormalPosition = new RECT { Left = r.Left, Top = r.Top, Right = r.Right, Bottom = r.Bottom };
            // These are the user32 show commands: 3 maximized, 2 minimized, 1 normal; flags,
            // ptMinPosition and ptMaxPosition stay as the caller left them.
            placement.showCmd = form.WindowState == FormWindowState.Maximized ? 3 : form.WindowState == FormWindowState.Minimized ? 2 : 1;
            return true;
        }
    }
}
