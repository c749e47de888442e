/*
 * Declares the user32 entry points, hook and message constants and marshaled structures that the
 * window hooks use, plus two helpers that wrap raw calls. The structures are laid out so their
 * fields match the native memory that hook procedures receive through lParam pointers.
 * GetClassName reads the class name into a fixed buffer, and GetWindowLongCheckUnicode picks one
 * of four GetWindowLong exports by process bitness and by the window's character set.
 * SubclassMessages numbers private messages above WM_USER for traffic between the program's own
 * windows.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObroVik.Extensions {
	/// <summary>
	/// Win32 calls, structures and constants used by the window hooks (Windows only: user32 is
	/// absent under Mono, where every call here throws DllNotFoundException).
	/// </summary>
	internal static class WindowsAPI {
		/// <summary>
		/// Callback shape for SetWindowsHookEx. The caller must keep the delegate referenced for as
		/// long as the hook is installed, because the garbage collector does not see the native
		/// pointer to it.
		/// </summary>
		public delegate int HookProc(int code, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// The hook code that tells a hook procedure that wParam and lParam carry a message it may
		/// inspect.
		/// </summary>
		public const int HC_ACTION = 0;
		/// <summary>
		/// The WH_ values are idHook arguments for SetWindowsHookEx, and each one selects which of
		/// the structures below lParam points to.
		/// </summary>
		public const int WH_KEYBOARD = 2;
		public const int WH_GETMESSAGE = 3;
		public const int WH_CALLWNDPROC = 4;
		public const int WH_MOUSE = 7;
		public const int WH_CALLWNDPROCRET = 12;

		/// <summary>
		/// nIndex values for GetWindowLongCheckUnicode. GWL_WNDPROC reads the window procedure, and
		/// GWL_STYLE reads the style bits that are tested against WS_CHILD.
		/// </summary>
		public const int GWL_WNDPROC = -4;
		public const int GWL_STYLE = -16;
		public const int WS_CHILD = 0x40000000;
		/// <summary>
		/// MSGF_MENU is the WM_ENTERIDLE wParam that means a menu is open. SC_KEYMENU is the
		/// WM_SYSCOMMAND wParam for opening the window menu from the keyboard.
		/// </summary>
		public const int MSGF_MENU = 2;
		public const int SC_KEYMENU = 0xF100;

		public const int WM_ACTIVATE = 0x0006;
		public const int WM_SETFOCUS = 0x0007;
		public const int WM_KILLFOCUS = 0x0008;
		public const int WM_MOUSEACTIVATE = 0x0021;
		public const int WM_NCLBUTTONDOWN = 0x00A1;
		public const int WM_NCRBUTTONDOWN = 0x00A4;
		public const int WM_NCMBUTTONDOWN = 0x00A7;
		public const int WM_KEYDOWN = 0x0100;
		public const int WM_KEYUP = 0x0101;
		public const int WM_SYSKEYDOWN = 0x0104;
		public const int WM_IME_STARTCOMPOSITION = 0x010D;
		public const int WM_IME_ENDCOMPOSITION = 0x010E;
		public const int WM_SYSCOMMAND = 0x0112;
		public const int WM_ENTERIDLE = 0x0121;
		public const int WM_LBUTTONDOWN = 0x0201;
		public const int WM_RBUTTONDOWN = 0x0204;
		public const int WM_MBUTTONDOWN = 0x0207;
		public const int WM_PARENTNOTIFY = 0x0210;
		public const int WM_CAPTURECHANGED = 0x0215;
		/// <summary>
		/// The first message number that a window class may use for its own private messages.
		/// SubclassMessages builds on it.
		/// </summary>
		public const int WM_USER = 0x0400;

		/// <summary>
		/// uFlags bits for SetWindowPos that keep the Z order and leave activation unchanged.
		/// </summary>
		public const int SWP_NOZORDER = 0x0004;
		public const int SWP_NOACTIVATE = 0x0010;

		/// <summary>
		/// Sequential layout keeps the fields in their declared order, which the native structure
		/// requires.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct POINT {
			public int x;
			public int y;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct RECT {
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		/// <summary>
		/// The structure a WH_GETMESSAGE hook's lParam points to.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MSG {
			public IntPtr hwnd;
			public int message;
			public IntPtr wParam;
			public IntPtr lParam;
			public int time;
			public POINT pt;
		}

		/// <summary>
		/// The structure a WH_MOUSE hook's lParam points to. hwnd is the window that will receive
		/// the mouse message.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MOUSEHOOKSTRUCT {
			public POINT pt;
			public IntPtr hwnd;
			public int wHitTestCode;
			public IntPtr dwExtraInfo;
		}

		/// <summary>
		/// The structure a WH_CALLWNDPROC hook's lParam points to. The native field order runs
		/// lParam, wParam, message, hWnd, which is the reverse of MSG, so the fields must not be
		/// reordered.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct CWPSTRUCT {
			public IntPtr lParam;
			public IntPtr wParam;
			public int message;
			public IntPtr hWnd;
		}

		/// <summary>
		/// The structure a WH_CALLWNDPROCRET hook's lParam points to. lResult is the value the
		/// window procedure returned.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct CWPRETSTRUCT {
			public IntPtr lResult;
			public IntPtr lParam;
			public IntPtr wParam;
			public int message;
			public IntPtr hWnd;
			/// <summary>
			/// Narrows lResult to 32 bits. In a 64-bit process the explicit IntPtr conversion
			/// throws OverflowException when the value does not fit in an int.
			/// </summary>
			public int result { get { return (int)lResult; } }
		}

		/// <summary>
		/// The structure that positioning messages point lParam at. flags holds SWP_ bits such as
		/// SWP_NOZORDER.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct WINDOWPOS {
			public IntPtr hwnd;
			public IntPtr hwndInsertAfter;
			public int x;
			public int y;
			public int cx;
			public int cy;
			public int flags;
		}

		/// <summary>
		/// Returns zero when the hook could not be installed. A nonzero dwThreadId limits the hook
		/// to that one thread.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);
		[DllImport("user32.dll")]
		public static extern bool UnhookWindowsHookEx(int idHook);
		/// <summary>
		/// Passes the event on to the next hook in the chain. A hook procedure returns this result
		/// unless it means to swallow the event.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll")]
		public static extern IntPtr GetFocus();
		[DllImport("user32.dll")]
		public static extern IntPtr SetFocus(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern IntPtr GetParent(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern bool IsWindowVisible(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern bool IsWindowUnicode(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
		/// <summary>
		/// Takes System.Drawing.Point by ref, whose two ints match the native POINT layout. The
		/// point is converted from screen to client coordinates in place.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool ScreenToClient(IntPtr hWnd, ref System.Drawing.Point lpPoint);
		[DllImport("user32.dll")]
		public static extern bool PtInRect(ref RECT lprc, POINT pt);
		[DllImport("user32.dll")]
		public static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll")]
		public static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);
		/// <summary>
		/// CharSet.Auto binds the Unicode export on NT-based Windows, so the StringBuilder is
		/// marshaled as UTF-16.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
		/// <summary>
		/// 32-bit user32 exports only GetWindowLong, and GetWindowLongPtr exists as an export only
		/// in 64-bit user32. GetWindowLongCheckUnicode branches on IntPtr.Size for this reason.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
		private static extern IntPtr GetWindowLongW(IntPtr hWnd, int nIndex);
		[DllImport("user32.dll", EntryPoint = "GetWindowLongA")]
		private static extern IntPtr GetWindowLongA(IntPtr hWnd, int nIndex);
		[DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
		private static extern IntPtr GetWindowLongPtrW(IntPtr hWnd, int nIndex);
		[DllImport("user32.dll", EntryPoint = "GetWindowLongPtrA")]
		private static extern IntPtr GetWindowLongPtrA(IntPtr hWnd, int nIndex);

		/// <summary>
		/// Passes the builder's capacity of 256 as nMaxCount, so longer names are cut off. A
		/// failing call leaves the builder empty.
		/// </summary>
		public static string GetClassName(IntPtr hWnd) {
			StringBuilder name = new StringBuilder(256);
			GetClassName(hWnd, name, name.Capacity);
			return name.ToString();
		}

		/// <summary>Reads a window long with the call matching the window's character set.</summary>
		public static IntPtr GetWindowLongCheckUnicode(IntPtr hWnd, int nIndex) {
			// Choosing the W or A export to match the window keeps values such as GWL_WNDPROC in
			// the form the window was created with. A mismatched call can return a conversion
			// handle instead of the procedure itself.
			bool unicode = IsWindowUnicode(hWnd);
			// IntPtr.Size is 8 only in a 64-bit process. For example, a Unicode window in a 64-bit
			// process is read with GetWindowLongPtrW, and an ANSI window in a 32-bit process with
			// GetWindowLongA.
			if (IntPtr.Size == 8)
				return unicode ? GetWindowLongPtrW(hWnd, nIndex) : GetWindowLongPtrA(hWnd, nIndex);
			return unicode ? GetWindowLongW(hWnd, nIndex) : GetWindowLongA(hWnd, nIndex);
		}
	}

	/// <summary>Private window messages exchanged between the framework's windows.</summary>
	internal enum SubclassMessages {
		/// <summary>
		/// These work out to 0x0500 and 0x0501, well inside the private range that starts at
		/// WM_USER.
		/// </summary>
		msgObdelixCommand = WindowsAPI.WM_USER + 0x100,
		msgExists = WindowsAPI.WM_USER + 0x101
	}
}
