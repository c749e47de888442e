namespace ObroVik.AddIns.xlWorkbookManager {
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Win32 calls for watching Excel's windows. They exist on Windows only: elsewhere the first
    /// call throws DllNotFoundException.
    /// </summary>
    internal static class WinAPI_WM
    {
        internal delegate IntPtr MessageHandler(System.Windows.Forms.Message msg);

        /// <summary>
        /// A WH_CALLWNDPROC hook on the creating thread: every message sent to a window of that
        /// thread is passed to OnMessage before the window gets it.
        /// </summary>
        internal class CallWndProcHook : IDisposable
        {
            const int WH_CALLWNDPROC = 4;
            IntPtr hook;
            // Held in a field so the collector does not free the callback while Windows calls it.
            readonly HookProc proc;

            public event MessageHandler OnMessage;

            public CallWndProcHook()
            {
                proc = HookCallback;
                hook = SetWindowsHookEx(WH_CALLWNDPROC, proc, IntPtr.Zero, AppDomain.GetCurrentThreadId());
            }

            IntPtr HookCallback(int code, IntPtr wParam, IntPtr lParam)
            {
                if (code >= 0 && OnMessage != null)
                {
                    CWPSTRUCT s = (CWPSTRUCT)Marshal.PtrToStructure(lParam, typeof(CWPSTRUCT));
                    OnMessage(System.Windows.Forms.Message.Create(s.hwnd, s.message, s.wParam, s.lParam));
                }
                return CallNextHookEx(hook, code, wParam, lParam);
            }

            public void Dispose()
            {
                if (hook != IntPtr.Zero)
                {
                    UnhookWindowsHookEx(hook);
                    hook = IntPtr.Zero;
                }
            }
        }

        internal static string GetWindowClassName(IntPtr hWnd)
        {
            StringBuilder sb = new StringBuilder(256);
            GetClassName(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        [StructLayout(LayoutKind.Sequential)]
        struct CWPSTRUCT
        {
            public IntPtr lParam;
            public IntPtr wParam;
            public int message;
            public IntPtr hwnd;
        }

        delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll")]
        static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        internal static extern bool EnableWindow(IntPtr hWnd, bool bEnable);
    }
}
