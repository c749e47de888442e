/*
 * Installs thread-local Windows hooks (keyboard, window-procedure call, its return variant, mouse,
 * get-message) for a host application, and lets the classes in the Outlook region route keys and
 * focus changes into the framework's managed forms. OBDELIXHook registers its procedure when
 * constructed; Windows calls HookProcedure, which runs CallbackFunction, and subclasses override
 * CallbackFunction. The keyboard hook records each key's pressed or released state in AuditKeys
 * before its callback runs, so the callback can test whether Alt or Ctrl is held. ADXOLMessageHook
 * writes the focused framework form into the shared ADXOLHook's ActiveFormHandle on WM_SETFOCUS,
 * and ADXOLKeyboardHook reads it back, so keys are pre-processed only while a framework form has
 * focus. OBDELIXCustomHostHook owns the hook objects: disabling or disposing removes them, while
 * creating them is left to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObroVik.Extensions {
	internal enum OBDELIXHostVersion { v2000 = 9, v2002 = 10, v2003 = 11, v2007 = 12, v2010 = 14 }
	internal enum OBDELIXHostType { Excel, Word, Outlook }
	internal enum OBDELIXEnabledHooks { keyboard, callWndProc, retWndProc }
	internal enum OBDELIXKeyFilterAction { SendToObdelixForm, SendToHostApplication }
	internal enum AuditKeyState { csReleased, csPressed }
	internal delegate void ObdelixXLCellEventHandler();

	internal interface IProcessHookEvent {
		void ProcessHookEvent(IntPtr hWnd, int Message, IntPtr wParam, IntPtr lParam);
		bool StopWatch { get; set; }
		bool WatchEngineIsHook { get; set; }
	}

	/// <summary>
	/// A window hook on the current thread: installed on creation with CallbackFunction as its
	/// procedure, passed on with CallNextHookEx, removed on Dispose.
	/// </summary>
	internal abstract class OBDELIXHook : IDisposable {
		/// <summary>
		/// Handle returned by SetWindowsHookEx. It is zero when installation failed or after
		/// Dispose, and Dispose checks for zero so it never unhooks twice.
		/// </summary>
		protected int HookHandle;
		// Kept in a field so the delegate handed to Windows is not collected.
		private readonly WindowsAPI.HookProc hookProc;

		protected OBDELIXHook(int hookType) {
			hookProc = new WindowsAPI.HookProc(HookProcedure);
			// The native thread id limits the hook to messages of the calling thread, and the zero
			// module handle is what a thread-local hook takes.
			HookHandle = WindowsAPI.SetWindowsHookEx(hookType, hookProc, IntPtr.Zero, AppDomain.GetCurrentThreadId());
		}

		/// <summary>
		/// Entry point Windows calls. Subclasses override it for work that must run before
		/// CallbackFunction whatever the callback does, such as the keyboard hook's key audit.
		/// </summary>
		protected virtual int HookProcedure(int code, IntPtr wParam, IntPtr lParam) {
			return CallbackFunction(code, wParam, lParam);
		}

		protected virtual int CallbackFunction(int code, IntPtr wParam, IntPtr lParam) {
			return WindowsAPI.CallNextHookEx(HookHandle, code, wParam, lParam);
		}

		public virtual void Dispose() {
			if (HookHandle != 0) {
				WindowsAPI.UnhookWindowsHookEx(HookHandle);
				HookHandle = 0;
			}
			// A second Dispose finds HookHandle zero and only repeats this call.
			GC.SuppressFinalize(this);
		}
	}

	internal class OBDELIXMessageHook : OBDELIXHook {
		public OBDELIXMessageHook() : base(WindowsAPI.WH_CALLWNDPROC) { }
	}

	internal class OBDELIXMessageRetHook : OBDELIXHook {
		protected WindowsAPI.CWPRETSTRUCT msg = new WindowsAPI.CWPRETSTRUCT();
		public OBDELIXMessageRetHook() : base(WindowsAPI.WH_CALLWNDPROCRET) { }
	}

	internal class OBDELIXMouseHook : OBDELIXHook {
		protected WindowsAPI.MOUSEHOOKSTRUCT msg = new WindowsAPI.MOUSEHOOKSTRUCT();
		public OBDELIXMouseHook() : base(WindowsAPI.WH_MOUSE) { }
	}

	internal class OBDELIXGetMessageHook : OBDELIXHook {
		public OBDELIXGetMessageHook() : base(WindowsAPI.WH_GETMESSAGE) { }

		public void PutMessageToQueue(ref WindowsAPI.MSG msg) {
			// PostMessage only queues the message and returns at once; the window handles it later
			// from its queue.
			WindowsAPI.PostMessage(msg.hwnd, msg.message, msg.wParam, msg.lParam);
		}
	}

	internal class AuditKey {
		public AuditKeyState State = AuditKeyState.csReleased;
	}

	/// <summary>The pressed or released state of every key the keyboard hook has seen.</summary>
	internal class AuditKeyCollection {
		private readonly Dictionary<Keys, AuditKey> keys = new Dictionary<Keys, AuditKey>();

		/// <summary>
		/// A key seen for the first time gets a new entry, so every key reads as released until the
		/// hook records a press.
		/// </summary>
		public AuditKey this[Keys key] {
			get {
				AuditKey item;
				if (!keys.TryGetValue(key, out item))
					keys[key] = item = new AuditKey();
				return item;
			}
		}
	}

	internal class OBDELIXKeyEvent {
		public bool Alt;
		public bool Control;
		public bool Shift;
		public Keys KeyCode;
		public AuditKeyState State;
		public int KeyValue;
	}

	/// <summary>
	/// Keyboard hook: audits the state of every key before CallbackFunction runs, and gives its
	/// subclasses the ways to hand a key to the framework's form that has focus.
	/// </summary>
	internal class OBDELIXKeyboardHook : OBDELIXHook {
		protected IntPtr fFormHandle = IntPtr.Zero;
		protected IntPtr HostHandle = IntPtr.Zero;
		protected bool lockMessage = false;
		protected OBDELIXKeyFilterAction keyFilterAction = OBDELIXKeyFilterAction.SendToObdelixForm;
		protected OBDELIXKeyEvent obdelixKeyEvent = new OBDELIXKeyEvent();
		protected readonly AuditKeyCollection AuditKeys = new AuditKeyCollection();

		public OBDELIXKeyboardHook() : base(WindowsAPI.WH_KEYBOARD) { }

		protected virtual IntPtr FormHandle {
			get { return fFormHandle; }
			set { fFormHandle = value; }
		}

		protected override int HookProcedure(int code, IntPtr wParam, IntPtr lParam) {
			// Only HC_ACTION carries a real keystroke. Bit 31 of lParam is the transition flag:
			// lParam 0xC0000001 (bit set) records a release, 0x00000001 records a press.
			if (code == WindowsAPI.HC_ACTION)
				AuditKeys[(Keys)(int)wParam].State = IsKeyUp(lParam.ToInt64()) ? AuditKeyState.csReleased : AuditKeyState.csPressed;
			return base.HookProcedure(code, wParam, lParam);
		}

		private static bool IsKeyUp(long keyData) {
			return (keyData & 0x80000000) != 0;
		}

		/// <summary>Builds the key message for the window that has focus.</summary>
		internal WindowsAPI.MSG GetMSG(int KeyCode, int KeyData) {
			WindowsAPI.MSG msg = new WindowsAPI.MSG();
			msg.hwnd = WindowsAPI.GetFocus();
			// Bit 31 of KeyData chooses WM_KEYUP over WM_KEYDOWN. The time and cursor fields are
			// filled as a queued message would have them.
			msg.message = IsKeyUp((uint)KeyData) ? WindowsAPI.WM_KEYUP : WindowsAPI.WM_KEYDOWN;
			msg.wParam = new IntPtr(KeyCode);
			msg.lParam = new IntPtr(KeyData);
			msg.time = Environment.TickCount;
			msg.pt.x = Control.MousePosition.X;
			msg.pt.y = Control.MousePosition.Y;
			return msg;
		}

		/// <summary>Sends the key straight to the focused window, past the host's message loop.</summary>
		protected bool ProcessKeyAction(int KeyCode, int KeyData) {
			WindowsAPI.MSG msg = GetMSG(KeyCode, KeyData);
			// When no window of this thread has focus, nothing is sent and the caller learns the
			// key was not delivered.
			if (msg.hwnd == IntPtr.Zero)
				return false;
			// SendMessage runs the target's window procedure before returning, so the key is
			// handled before the hook chain goes on.
			SendMessage(msg.hwnd, msg.message, msg.wParam, msg.lParam);
			return true;
		}

		/// <summary>
		/// Lets the focused control pre-process a key press (shortcuts, Tab and other dialog keys)
		/// as the form's own message loop would; true when the control used it.
		/// </summary>
		protected bool PreProcessCustomKey(int KeyCode, int KeyData, bool alt) {
			// Only presses are pre-processed. A release returns false and passes through
			// unchanged.
			if (IsKeyUp((uint)KeyData))
				return false;
			IntPtr focus = WindowsAPI.GetFocus();
			Control control = Control.FromChildHandle(focus);
			if (control == null)
				return false;
			// Alt combinations are built as WM_SYSKEYDOWN, the message Windows uses for them, so
			// the control treats them as system keys such as mnemonics. A true result from
			// PreProcessMessage means the control consumed the key.
			Message m = Message.Create(focus, alt ? WindowsAPI.WM_SYSKEYDOWN : WindowsAPI.WM_KEYDOWN, new IntPtr(KeyCode), new IntPtr(KeyData));
			return control.PreProcessMessage(ref m);
		}

		/// <summary>Clipboard keys go to the embedded web browser instead of the host.</summary>
		protected bool ProcessWebBrowser(IntPtr wParam, IntPtr lParam, bool clipboardKey) {
			// Keys that are not clipboard keys return false, so the caller keeps its default
			// routing.
			if (!clipboardKey)
				return false;
			return ProcessKeyAction((int)wParam, (int)lParam.ToInt64());
		}

		/// <summary>Asks the task pane that owns FormHandle where the key in obdelixKeyEvent goes.</summary>
		protected OBDELIXKeyFilterAction GetKeyFilterAction() {
			// If FormHandle is not a task pane, keys go to the framework form. Otherwise the pane
			// decides from obdelixKeyEvent, which the caller must fill first.
			ObroVik.XL.OBDELIXExcelTaskPane pane = Control.FromHandle(FormHandle) as ObroVik.XL.OBDELIXExcelTaskPane;
			return pane == null ? OBDELIXKeyFilterAction.SendToObdelixForm : pane.DoKeyFilter(obdelixKeyEvent);
		}

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
	}

	/// <summary>The hooks of one host application and the state they share.</summary>
	internal abstract class OBDELIXCustomHostHook : IDisposable {
		protected OBDELIXHostVersion hostVersion;
		protected OBDELIXHostType hostType;
		protected OBDELIXKeyboardHook keyboardHook;
		protected OBDELIXMessageHook messageHook;
		protected OBDELIXMessageRetHook messageRetHook;
		protected OBDELIXGetMessageHook getMessageHook;
		protected OBDELIXInternalResource intResource;

		public IntPtr ActiveFormHandle { get; set; }
		public bool MenuActive { get; set; }
		public bool IsIMEComposition { get; set; }

		public OBDELIXHostVersion HostVersion {
			get { return hostVersion; }
		}

		protected void InitializeIntResource() {
			try {
				// If construction throws, the error is logged and intResource stays null, so code
				// using it must allow for null.
				intResource = new OBDELIXInternalResource();
			}
			catch (Exception err) {
				Log.AddException(err.Message, "OBDELIXCustomHostHook.InitializeIntResource\n" + err.StackTrace);
			}
		}

		/// <summary>Disabling removes the hook; subclasses create hooks when enabling.</summary>
		internal virtual void EnableHooks(OBDELIXEnabledHooks hookID, bool enable) {
			// Enabling does nothing here; only disabling is handled at this level.
			if (enable)
				return;
			switch (hookID) {
				case OBDELIXEnabledHooks.keyboard:
					Release(ref keyboardHook);
					break;
				case OBDELIXEnabledHooks.callWndProc:
					Release(ref messageHook);
					break;
				case OBDELIXEnabledHooks.retWndProc:
					Release(ref messageRetHook);
					break;
			}
		}

		/// <summary>
		/// Disposing and clearing the reference means a later Dispose, or disabling the same hook
		/// again, skips it.
		/// </summary>
		private static void Release<T>(ref T hook) where T : OBDELIXHook {
			if (hook != null) {
				hook.Dispose();
				hook = null;
			}
		}

		public virtual void Dispose() {
			Release(ref keyboardHook);
			Release(ref messageHook);
			Release(ref messageRetHook);
			Release(ref getMessageHook);
		}
	}

	/// <summary>Places a region window where the host's window position says.</summary>
	internal class OBDELIXInternalResource {
		public void DoUpdateOLExplorerParam(IntPtr ARegionHandle, IntPtr AWindowPosPtr) {
			// AWindowPosPtr must point to a WINDOWPOS, such as the lParam of WM_WINDOWPOSCHANGED.
			// Only its position and size are copied; the z-order and activation of the region
			// window stay as they are.
			WindowsAPI.WINDOWPOS pos = (WindowsAPI.WINDOWPOS)Marshal.PtrToStructure(AWindowPosPtr, typeof(WindowsAPI.WINDOWPOS));
			WindowsAPI.SetWindowPos(ARegionHandle, IntPtr.Zero, pos.x, pos.y, pos.cx, pos.cy, WindowsAPI.SWP_NOZORDER | WindowsAPI.SWP_NOACTIVATE);
		}
	}

	/// <summary>
	/// Watches a form and its container with a mouse hook: a button press outside both hides a
	/// floating container.
	/// </summary>
	internal class OBDELIXFormHook : IDisposable {
		private readonly Form form;
		private readonly Control container;
		private OBDELIXFormMouseHook mouseHook;

		public OBDELIXFormHook(Form form, Control container) {
			this.form = form;
			this.container = container;
			// The mouse hook is installed at construction and removed by Dispose.
			mouseHook = new OBDELIXFormMouseHook(this);
		}

		public IntPtr FormHandle {
			get { return form.Handle; }
		}

		public IntPtr ContainerHandle {
			get { return container.Handle; }
		}

		public void ContainerHideFloating() {
			Form floating = container as Form;
			// Only a top-level, visible Form is hidden; a container docked inside another control
			// stays.
			if (floating != null && floating.TopLevel && floating.Visible)
				floating.Hide();
		}

		public void Dispose() {
			if (mouseHook != null) {
				mouseHook.Dispose();
				mouseHook = null;
			}
		}
	}

	#region Outlook
	internal class ADXOLKeyboardHook : OBDELIXKeyboardHook {
		private readonly ADXOLHook fParent;

		public ADXOLKeyboardHook(ADXOLHook parent) {
			fParent = parent;
		}

		protected override IntPtr FormHandle {
			// Each read takes the parent's current ActiveFormHandle and stores it in fFormHandle,
			// so code reading the base field sees the same form.
			get { return fFormHandle = fParent.ActiveFormHandle; }
			set { fFormHandle = value; }
		}

		protected override int CallbackFunction(int code, IntPtr wParam, IntPtr lParam) {
			try {
				// Reset on every call so a key swallowed earlier does not block the next one.
				lockMessage = false;
				if (code == WindowsAPI.HC_ACTION && FormHandle != IntPtr.Zero) {
					Keys key = (Keys)((int)wParam);
					// Alt counts only while the Menu key is held and the current key is not Menu
					// itself, so Alt pressed alone is no combination. Example: Ctrl+C finds
					// ControlKey pressed and key C, so control is true.
					bool alt = AuditKeys[Keys.Menu].State == AuditKeyState.csPressed && key != Keys.Menu;
					bool control = AuditKeys[Keys.ControlKey].State == AuditKeyState.csPressed && key != Keys.ControlKey;
					// Pre-processed keys: Alt or Ctrl combinations, Tab, F1 to F24, Delete and
					// Insert. All other keys go straight down the chain.
					if (alt || control || key == Keys.Tab || (key >= Keys.F1 && key <= Keys.F24) || key == Keys.Delete || key == Keys.Insert)
						lockMessage = PreProcessCustomKey((int)wParam, (int)lParam.ToInt64(), alt);
				}
				if (lockMessage) {
					// When the key was used, the chain still runs but with zeroed parameters, and
					// the nonzero return tells Windows to discard the key so the host does not act
					// on it as well.
					WindowsAPI.CallNextHookEx(HookHandle, code, IntPtr.Zero, IntPtr.Zero);
					return 1;
				}
				return WindowsAPI.CallNextHookEx(HookHandle, code, wParam, lParam);
			}
			catch (Exception err) {
				Log.AddException(err.Message, String.Format("ADXOLKeyboardHook.CallbackFunction code = {0}, wParam = {1},  lParam = {2} \n{3}", code, wParam, lParam, err.StackTrace));
				// After an error is logged, 0 is returned without calling the next hook: the key
				// reaches the window, but later hooks in the chain do not see it.
				return 0;
			}
		}
	}

	/// <summary>Follows the focus into the framework's forms and hands messages to watch objects.</summary>
	internal class ADXOLMessageHook : OBDELIXMessageHook {
		private readonly ADXOLHook fParent;
		private readonly List<IProcessHookEvent> watchObjects = new List<IProcessHookEvent>();

		public ADXOLMessageHook(IntPtr ObdelixHostHandle, ADXOLHook parent) {
			fParent = parent;
		}

		public void AddWatchObjects(IProcessHookEvent watchObject) {
			// The Contains check makes each watcher receive every message at most once.
			if (!watchObjects.Contains(watchObject))
				watchObjects.Add(watchObject);
		}

		protected override int CallbackFunction(int code, IntPtr wParam, IntPtr lParam) {
			try {
				if (code == WindowsAPI.HC_ACTION) {
					WindowsAPI.CWPSTRUCT msg = (WindowsAPI.CWPSTRUCT)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.CWPSTRUCT));
					// Records the focused framework form, or zero when focus moves to a window
					// that is not the framework's, which turns the keyboard filtering off.
					if (msg.message == WindowsAPI.WM_SETFOCUS) {
						IntPtr formHandle = IntPtr.Zero;
						Utils.IsObdelixFormHandle(msg.hWnd, ref formHandle);
						fParent.ActiveFormHandle = formHandle;
					}
					// Watchers with StopWatch set are dropped before dispatch. The ToArray copy
					// lets a watcher add watchers during the loop without breaking the
					// enumeration.
					watchObjects.RemoveAll(w => w.StopWatch);
					foreach (IProcessHookEvent watchObject in watchObjects.ToArray())
						watchObject.ProcessHookEvent(msg.hWnd, msg.message, msg.wParam, msg.lParam);
				}
				return WindowsAPI.CallNextHookEx(HookHandle, code, wParam, lParam);
			}
			catch (Exception err) {
				Log.AddException(err.Message, String.Format("ADXOLMessageHook.CallbackFunction code = {0}, wParam = {1},  lParam = {2} \n{3}", code, wParam, lParam, err.StackTrace));
				return 0;
			}
		}
	}

	/// <summary>Subclasses a host scroll bar; answers msgExists so the host's code knows it is there.</summary>
	internal class ObdelixAppScrollWindow : NativeWindow, IDisposable {
		public new IntPtr Handle {
			get { return base.Handle; }
			// The previous subclass is released before another is attached; assigning zero only
			// detaches.
			set {
				if (base.Handle != IntPtr.Zero)
					ReleaseHandle();
				if (value != IntPtr.Zero)
					AssignHandle(value);
			}
		}

		protected override void WndProc(ref Message m) {
			// msgExists is answered with a fixed nonzero result; every other message goes on to
			// the original window procedure.
			if (m.Msg == (int)SubclassMessages.msgExists)
				m.Result = new IntPtr(77);
			else
				base.WndProc(ref m);
		}

		public void Dispose() {
			Handle = IntPtr.Zero;
		}
	}
	#endregion
}
