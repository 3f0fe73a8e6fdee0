using System;
using System.Windows.Forms;

namespace Utility
{
    /// <summary>
    /// A native window handle seen as a Windows Forms owner, so that a message box opens over it.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        private readonly IntPtr hwnd;

        public WindowWrapper(IntPtr handle)
        {
            hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return hwnd; }
        }
    }
}
