using System;
using System.Runtime.InteropServices;

namespace WelvaTra.Shared.Revit
{
    internal static class NativeMethods
    {
        internal enum KeyboardCommands : uint
        {
            WM_KEYDOWN = 0x0100
        }

        internal enum VirtualKeyStates : uint
        {
            VK_ESCAPE = 0x1B
        }

        internal const uint MOUSEEVENTF_MIDDLEDOWN = 0x0020;
        internal const uint MOUSEEVENTF_MIDDLEUP = 0x0040;

        [StructLayout(LayoutKind.Sequential)]
        internal struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool PostMessage(IntPtr hWnd, uint msg, nuint wParam, nint lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        internal static extern void mouse_event(uint flags, int dx, int dy, uint data, nuint extraInfo);
    }
}
