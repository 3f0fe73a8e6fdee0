using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Utility
{
    /// <summary>
    /// Hooks the keyboard of the thread that owns a window and raises KeyDown and KeyUp for the
    /// keys in HookedKeys only; a handler that sets Handled keeps the key from the window.
    /// </summary>
    public class globalKeyboardHook
    {
        private delegate IntPtr keyboardHookProc(int code, IntPtr wParam, IntPtr lParam);

        private const int WH_KEYBOARD = 2;

        public List<Keys> HookedKeys = new List<Keys>();
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        private IntPtr hhook = IntPtr.Zero;
        // Kept in a field so that the collector does not free the procedure while it is hooked.
        private readonly keyboardHookProc hookProc;

        public globalKeyboardHook(IntPtr hWnd)
        {
            hookProc = hookProcedure;
            uint processId;
            uint threadId = Win32API.GetWindowThreadProcessId(hWnd, out processId);
            hhook = SetWindowsHookEx(WH_KEYBOARD, hookProc, LoadLibrary("User32"), threadId);
        }

        ~globalKeyboardHook()
        {
            unhook();
        }

        public void unhook()
        {
            if (hhook != IntPtr.Zero)
                UnhookWindowsHookEx(hhook);
            hhook = IntPtr.Zero;
        }

        /// <summary>
        /// For a thread's keyboard hook, wParam is the virtual key, and bit 31 of lParam is set
        /// when the key goes up.
        /// </summary>
        private IntPtr hookProcedure(int code, IntPtr wParam, IntPtr lParam)
        {
            Keys key = (Keys)wParam.ToInt32();
            if (code >= 0 && HookedKeys.Contains(key))
            {
                KeyEventArgs args = new KeyEventArgs(key);
                KeyEventHandler handler = (lParam.ToInt64() & 0x80000000) != 0 ? KeyUp : KeyDown;
                if (handler != null)
                    handler(this, args);
                if (args.Handled)
                    return new IntPtr(1);
            }
            return CallNextHookEx(hhook, code, wParam, lParam);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, keyboardHookProc callback, IntPtr hInstance, uint threadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hInstance);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr idHook, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string lpFileName);
    }
}
