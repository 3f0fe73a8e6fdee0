/*
 * Gathers P/Invoke declarations for user32, kernel32 and ole32, plus one constant and one struct;
 * it keeps no state and runs nothing itself.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Utility
{
    /// <summary>
    /// The Windows API calls that ExcelControl makes, with the parameter types its call sites pass:
    /// window handles go as int where the control casts them so.
    /// </summary>
    public class Win32API
    {
        /// <summary>
        /// The GetWindow command for the window below the given one in Z order. With GetTopWindow
        /// and GetNextWindow, it lets a caller step through windows from the top down.
        /// </summary>
        public const uint GW_HWNDNEXT = 2;

        /// <summary>
        /// Sequential layout of four 32-bit ints in this order matches the Windows RECT, so
        /// GetWindowRect fills the fields by position; reordering them would swap the edges.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        /// <summary>
        /// The handle it returns, or zero on failure, has to be given back through CloseHandle.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr OpenProcess(uint dwDesiredAccess, int bInheritHandle, uint dwProcessId);

        [DllImport("kernel32.dll")]
        public static extern bool IsWow64Process(IntPtr hProcess, out bool wow64Process);

        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("user32.dll")]
        public static extern int SetParent(int hWndChild, int hWndNewParent);

        [DllImport("user32.dll")]
        public static extern int GetSystemMenu(int hWnd, bool bRevert);

        [DllImport("user32.dll")]
        public static extern int GetMenuItemCount(int hMenu);

        [DllImport("user32.dll")]
        public static extern int RemoveMenu(int hMenu, int nPosition, int wFlags);

        [DllImport("user32.dll")]
        public static extern bool DrawMenuBar(int hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(int hWnd, ref RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(int hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll")]
        public static extern IntPtr GetTopWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// GetNextWindow exists in Windows only as a macro over GetWindow, so the import binds to
        /// GetWindow.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindow")]
        public static extern IntPtr GetNextWindow(IntPtr hWnd, uint wCmd);

        /// <summary>
        /// Both ole32 calls take 0 as the reserved argument and return an HRESULT, which is 0 on
        /// success.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

        [DllImport("ole32.dll")]
        public static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);
    }
}
