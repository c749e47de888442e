/*
 * Windows hook callbacks that keep an add-in's forms working inside the Excel, Word and Outlook
 * host processes. Each host object (ADXXLHook, ADXWDHook, ADXOLHook) builds its hooks in its
 * constructor unless a RegistrySettings flag disables them, and EnableHooks can create a missing
 * hook later. The hooks share state through their parent host object. Message hooks watch focus,
 * menu and IME messages and set ActiveFormHandle, MenuActive and IsIMEComposition. The keyboard
 * hooks read this state to decide whether a key goes to an add-in form, goes back to the host, or
 * is swallowed. A separate mouse hook hides an OBDELIXFormHook's floating container when a click
 * lands outside it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ObroVik.Extensions {
	#region DLR
	/// <summary>
	/// Mouse hook owned by an OBDELIXFormHook. On any button press outside both the form window and
	/// its container window, it asks the parent to hide the floating container, then lets the base
	/// class continue the chain.
	/// </summary>
	internal class OBDELIXFormMouseHook : OBDELIXMouseHook {
		private OBDELIXFormHook fParent;

		public OBDELIXFormMouseHook(OBDELIXFormHook AParent) {
			fParent = AParent;
		}

		/// <summary>
		/// Only HC_ACTION events carry a valid MOUSEHOOKSTRUCT in lParam, so the structure is read
		/// into the inherited msg field only inside that branch.
		/// </summary>
		protected override int CallbackFunction(int code, IntPtr wParam, IntPtr lParam) {
			try {
				if (code == WindowsAPI.HC_ACTION) {
					msg = (WindowsAPI.MOUSEHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.MOUSEHOOKSTRUCT));
					switch ((int)wParam) {
						case WindowsAPI.WM_NCLBUTTONDOWN:
						case WindowsAPI.WM_NCRBUTTONDOWN:
						case WindowsAPI.WM_NCMBUTTONDOWN:
						case WindowsAPI.WM_LBUTTONDOWN:
						case WindowsAPI.WM_RBUTTONDOWN:
						case WindowsAPI.WM_MBUTTONDOWN:
							// Both rectangles and msg.pt are in screen coordinates. A press inside
							// either rectangle keeps the container shown, so clicking the
							// container itself does not close it.
							WindowsAPI.RECT rect;
							WindowsAPI.GetWindowRect(Parent.FormHandle, out rect);
							WindowsAPI.RECT cont_rect;
							WindowsAPI.GetWindowRect(Parent.ContainerHandle, out cont_rect);
							if (!WindowsAPI.PtInRect(ref rect, msg.pt) && !WindowsAPI.PtInRect(ref cont_rect, msg.pt))
								Parent.ContainerHideFloating();
							break;
					}
				}
				// Every code, including non-action codes, reaches the base class, which decides
				// how the chain continues.
				return base.CallbackFunction(code, wParam, lParam);
			}
			catch (Exception err) {
				// The exception is logged with the raw hook arguments and then rethrown. The host
				// keyboard and message hooks below instead log and return 0.
				Log.AddException(err.Message, String.Format("OBDELIXFormMouseHook.CallbackFunction code = {0}, wParam = {1},  lParam = {2} \n{3}", code, wParam, lParam, err.StackTrace));
				throw err;
			}
		}

		public OBDELIXFormHook Parent {
			get { return fParent; }
		}
	}
	#endregion

	#region assistance objects for work with keyboard
	/// <summary>
	/// Base type for objects the hooks watch. The redraw pair are empty virtual methods that
	/// subclasses may override. Dispose only suppresses finalization and logs the runtime type
	/// name.
	/// </summary>
	internal class HookWatchObject : IDisposable {
		public HookWatchObject() {}
		#region IDispose
		public virtual void Dispose() {
			GC.SuppressFinalize(this);
			Log.AddMessage(GetType().Name + ".dispose");
		}
		#endregion
		#region interface (anchor is public virtual)
		// method
		public virtual void START_WM_SETREDRAW(IntPtr window) { }
		public virtual void END_WM_SETREDRAW(IntPtr window) { }
		#endregion
	}

	/// <summary>
	/// Watch object bound to a host handle and a window handle. Its ProcessHookEvent and redraw
	/// overrides do nothing, so subclasses supply the behaviour. StopWatch and WatchEngineIsHook
	/// are plain flags exposed through IProcessHookEvent.
	/// </summary>
	internal class ControlHandleHookWatchObject : HookWatchObject, IProcessHookEvent {
		private bool _stopWatch = false;
		private IntPtr _hostHandle = IntPtr.Zero;
		private IntPtr _windowHandle = IntPtr.Zero;
		/// <summary>
		/// Starts true. ADXOLHook.AddHandleHookWatchObject also sets it to true before registering
		/// the object.
		/// </summary>
		private bool watchEngineIsHook = true;

		#region constructor
		public ControlHandleHookWatchObject(IntPtr hostHandle, IntPtr windowHandle) {
			_hostHandle = hostHandle;
			_windowHandle = windowHandle;
		}
		#endregion
		#region interface
		public IntPtr HostHandle {
			get { return _hostHandle; }
		}

		public IntPtr WindowHandle {
			get { return _windowHandle; }
		}

		#endregion

		#region IMouseHookEvent
		public virtual void ProcessHookEvent(IntPtr hWnd, int Message, IntPtr wParam, IntPtr lParam) {}
		#endregion

		#region IProcessHookEvent Members

		public bool StopWatch {
			get { return _stopWatch; }
			set { _stopWatch = value; }
		}

		#endregion

		#region IDispose
		/// <summary>
		/// Clears both handles, so later reads of HostHandle and WindowHandle return IntPtr.Zero.
		/// </summary>
		public override void Dispose() {
			_hostHandle = IntPtr.Zero;
			_windowHandle = IntPtr.Zero;
		}
		#endregion

		public bool WatchEngineIsHook {
			get { return watchEngineIsHook; }
			set { watchEngineIsHook = value; }
		}

		#region WM_SETREDRAW watch
		public override void START_WM_SETREDRAW(IntPtr window) {
		}
		public override void END_WM_SETREDRAW(IntPtr window) {
		}

		#endregion
	}
	#endregion

	#region Excel
	/// <summary>
	/// Перекрываетм поведение OBDELIXKeyboardHook для обработки форм в Excel
	/// вызов тут идет из OBDELIXHook. Тут мы переопределеяем FormHandle - заменяем ссылки на фактическую форму 
	/// в Excel, которую можно определить по ActiveFormHandle
	/// </summary>
	internal class ADXXLKeyboardHook : OBDELIXKeyboardHook {
		/// <summary>
		/// Each read reloads the handle from the parent ADXXLHook's ActiveFormHandle. The value
		/// last stored there by the message hook or by this callback therefore wins over anything
		/// assigned through the setter.
		/// </summary>
		protected override IntPtr FormHandle {
			get {
				fFormHandle = fParent.ActiveFormHandle;
				return fFormHandle;
			}
			set { fFormHandle = value; }
		}

		/// <summary>
		/// Arrow keys that go to ProcessKeyAction instead of PreProcessCustomKey when pressed with
		/// Alt alone while a form is known.
		/// </summary>
		internal System.Windows.Forms.Keys[] SearchArrow = new System.Windows.Forms.Keys[] {
																																											System.Windows.Forms.Keys.Left,
																																											System.Windows.Forms.Keys.Right,
																																											System.Windows.Forms.Keys.Up,
																																											System.Windows.Forms.Keys.Down
																																										};
		private ADXXLHook fParent = null;

		/// <summary>
		/// HostHandle keeps the host window handle, and focus is returned to it for keys the filter
		/// sends to the host application.
		/// </summary>
		public ADXXLKeyboardHook(IntPtr ObdelixHostHandle, ADXXLHook parent) {
			fParent = parent;
			HostHandle = ObdelixHostHandle;
		}

		public override void Dispose() {
			base.Dispose();
		}

		/// <summary>
		/// Decides for each key event whether the add-in handles and swallows it. lockMessage and
		/// keyFilterAction are reset at the top, so no result from the previous key carries into
		/// this one.
		/// </summary>
		protected override int CallbackFunction(int code, IntPtr wParam, IntPtr lParam) {
			try {
				lockMessage = false;
				keyFilterAction = OBDELIXKeyFilterAction.SendToObdelixForm;
				if (code == WindowsAPI.HC_ACTION) {
					// получаем код клавиши
					Keys key = (Keys)((int)wParam);
					// включен ли флаг Alt
					bool alt = (AuditKeys[Keys.Menu].State == AuditKeyState.csPressed) && (key != Keys.Menu);
					// включен ли флаг Shift
					bool shift = (AuditKeys[Keys.ShiftKey].State == AuditKeyState.csPressed) && (key != Keys.ShiftKey);
					// включен ли флаг Ctrl
					bool control = (AuditKeys[Keys.ControlKey].State == AuditKeyState.csPressed) && (key != Keys.ControlKey);
					// проверка, что клавиша с цифро буквенным кодом нажата только с клавишой Alt
					bool _pressedAlt = alt && !shift && !control;
					// если нажата функциональная клавиша или Delete, Insert
					bool _isFunctionKey = ((key >= Keys.F1 && key <= Keys.F24) || key == Keys.Delete) || key == Keys.Insert;
					// если нажата функциональная клавиша, Delete, Insert или комбинация клавиш Shift, Ctrl, Alt
					bool _pressedFuncKey = (alt || shift || control) ? true : _isFunctionKey;
					// если нажата Цифробуквена клавиша с клавишей ALT
					bool _pressedAltKey = ((key >= Keys.D0 && key <= Keys.Z)) ? _pressedAlt : false;
					// GetFocus returns the focused window of this thread.
					// Utils.IsObdelixFormHandle reports whether that window belongs to an add-in
					// form and writes the form into ActiveFormHandle.
					IntPtr hActiveFocus = WindowsAPI.GetFocus();
					IntPtr ActiveFormHandle = IntPtr.Zero;
					bool res = Utils.IsObdelixFormHandle(hActiveFocus, ref ActiveFormHandle);
					if (ActiveFormHandle != IntPtr.Zero) {
						// A found form without WS_CHILD is a top-level window, not one embedded in
						// the host. Its keys are passed straight on, with no processing and no
						// change to the parent's ActiveFormHandle.
						int style = (int)WindowsAPI.GetWindowLongCheckUnicode(ActiveFormHandle, WindowsAPI.GWL_STYLE);
						if ((style & WindowsAPI.WS_CHILD) == 0)
							return WindowsAPI.CallNextHookEx(HookHandle, code, wParam, lParam);
					}

					// если не поймали в поле вспомогательной формы наш токен
					if (!res)
						fParent.ActiveFormHandle = IntPtr.Zero;
					else {
						fParent.ActiveFormHandle = ActiveFormHandle;
					}
					// Nothing is processed while a host menu is open, or for the Alt key itself
					// while it is down, so Alt menu navigation reaches the host untouched.
					// Example: Alt+F4 on a known form makes alt and _pressedFuncKey true; F4 is
					// not in SearchArrow, so PreProcessCustomKey gets it.
					if (!fParent.MenuActive && !((key == Keys.Menu) && (AuditKeys[Keys.Menu].State == AuditKeyState.csPressed))) {
						// Если нажата функциональная клавиша - обработаем событие нажатия кнопки
						if (_pressedFuncKey && (FormHandle != IntPtr.Zero)) {
							// клавиша со стрелкой нажата только с Alt
							if (Array.IndexOf(SearchArrow, key) >= 0 && _pressedAlt)
								lockMessage = ProcessKeyAction((int)wParam, (int)lParam);
							else
								lockMessage = PreProcessCustomKey((int)wParam, (int)lParam, alt);
						}
						// обработка веб-браузера
						if (!lockMessage && Utils.IsWebBrowser(hActiveFocus)) {
							// Ctrl+C, Ctrl+V, Ctrl+X, Ctrl+Insert and Shift+Insert are flagged as
							// clipboard keys for ProcessWebBrowser. These checks read the raw
							// AuditKeys states rather than the alt, shift and control flags above.
							bool _pressedControl1 = (key == Keys.C || key == Keys.V || key == Keys.X) && AuditKeys[Keys.ControlKey].State == AuditKeyState.csPressed;
							bool _pressedControl2 = _pressedControl1 || (key == Keys.Insert && (AuditKeys[Keys.ControlKey].State == AuditKeyState.csPressed || AuditKeys[Keys.ShiftKey].State == AuditKeyState.csPressed));
							lockMessage = ProcessWebBrowser(wParam, lParam, _pressedControl2);
						}
						// Alt with a letter or digit and no other modifier skips this block, so
						// such keys are neither filtered nor sent to ProcessKeyAction.
						if (!lockMessage && !_pressedAltKey) {
							// The key event is filled in and the filter asked only for modifier or
							// function keys on a known form; otherwise keyFilterAction keeps its
							// SendToObdelixForm default.
							if (_pressedFuncKey && (FormHandle != IntPtr.Zero)) {

								// GetKeyFilterAction reads the filled obdelixKeyEvent; KeyValue
								// carries the raw lParam.
								obdelixKeyEvent.Alt = alt;
								obdelixKeyEvent.Control = control;
								obdelixKeyEvent.Shift = shift;
								obdelixKeyEvent.KeyCode = key;
								obdelixKeyEvent.State = AuditKeys[key].State;
								obdelixKeyEvent.KeyValue = (int)lParam;
								keyFilterAction = GetKeyFilterAction();
							}
							// SendToObdelixForm sends Tab to PreProcessCustomKey and every other
							// key except bare Ctrl and Shift to ProcessKeyAction. Any other action
							// value leaves lockMessage false.
							switch (keyFilterAction) {
								case OBDELIXKeyFilterAction.SendToObdelixForm:
									if (key == Keys.Tab)
										lockMessage = PreProcessCustomKey((int)wParam, (int)lParam, alt);
									else
										if (key != Keys.ControlKey && key != Keys.ShiftKey)
											lockMessage = ProcessKeyAction((int)wParam, (int)lParam);
									break;

								case OBDELIXKeyFilterAction.SendToHostApplication:
									// Focus moves to the host only while AuditKeys reports the key
									// as pressed, so the release of the same key does not move it
									// again.
									if (AuditKeys[key].State == AuditKeyState.csPressed)
										WindowsAPI.SetFocus(HostHandle);
									break;
							}
						}
					}
				}
				// A consumed key is still passed down the chain, but with zero wParam and lParam.
				// Returning 1 keeps the system from delivering the key to its target window.
				if (lockMessage) {
					WindowsAPI.CallNextHookEx(HookHandle, code, IntPtr.Zero, IntPtr.Zero);
					return 1;
				}
				else
					return WindowsAPI.CallNextHookEx(HookHandle, code, wParam, lParam);
			}
			catch (Exception err) {
				// Errors are logged and 0 is returned without calling the next hook, so the key
				// continues to its window.
				Log.AddException(err.Message, String.Format("ADXXLKeyboardHook.CallbackFunction code = {0}, wParam = {1},  lParam = {2} \n{3}", code, wParam, lParam, err.StackTrace));
				return 0;
			}
		}
	}

	/// <summary>
	/// Keeps a reference to the ADXXLHook that created it; everything else comes from
	/// OBDELIXGetMessageHook.
	/// </summary>
	internal class ADXXLGetMessageHook : OBDELIXGetMessageHook {
		private ADXXLHook parent = null;
		internal ADXXLGetMessageHook(ADXXLHook AParent) {
			parent = AParent;
		}
	}

	/// <summary>
	/// Message hook for the Excel host. It reads each CWPSTRUCT to keep the parent's MenuActive,
	/// ActiveFormHandle and IsIMEComposition current, to raise the cell-edit events, and to restore
	/// an add-in form when the main window is reactivated.
	/// </summary>
	internal class ADXXLMessageHook : OBDELIXMessageHook {
		private ADXXLHook fParent;

		protected IntPtr HostHandle = IntPtr.Zero;
		protected IntPtr ActiveControl = IntPtr.Zero;
		protected IntPtr ActiveFocus = IntPtr.Zero;
		protected IntPtr FormHandle = IntPtr.Zero;
		protected IntPtr LastFocus = IntPtr.Zero;

		/// <summary>
		/// True between DoBeforeCellEdit and DoAfterCellEdit, so each edit raises one before event
		/// and one after event even if focus changes several times in between.
		/// </summary>
		private bool fEditMode = false;
		private WindowsAPI.CWPSTRUCT msg = new WindowsAPI.CWPSTRUCT();

		public ADXXLMessageHook(IntPtr ObdelixHostHandle, ADXXLHook parent) {
			HostHandle = ObdelixHostHandle;
			fParent = parent;
		}

		protected override int CallbackFunction(int code, IntPtr wParam, IntPtr lParam) {
			try {
				String ch = "";
				IntPtr ActiveFormHandle = IntPtr.Zero;

				if (code == WindowsAPI.HC_ACTION) {
					msg = (WindowsAPI.CWPSTRUCT)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.CWPSTRUCT));
					switch (msg.message) {
						// On versions 2000 to 2003, WM_ENTERIDLE from the XLMAIN window with
						// MSGF_MENU means a menu loop is running. MenuActive is set, and the
						// keyboard hook then leaves keys alone.
						case WindowsAPI.WM_ENTERIDLE:
							if ((fParent.HostVersion == OBDELIXHostVersion.v2000) || (fParent.HostVersion == OBDELIXHostVersion.v2002) || (fParent.HostVersion == OBDELIXHostVersion.v2003)) {
								if (!fParent.MenuActive) {
									if (WindowsAPI.GetClassName(msg.hWnd) == "XLMAIN" && (((int)msg.wParam) == WindowsAPI.MSGF_MENU))
										fParent.MenuActive = true;
								}
							}
							break;

						// The menu counts as closed when a command bar window loses capture and no
						// window takes it, which shows as a zero lParam.
						case WindowsAPI.WM_CAPTURECHANGED:
							if ((fParent.HostVersion == OBDELIXHostVersion.v2000) || (fParent.HostVersion == OBDELIXHostVersion.v2002) || (fParent.HostVersion == OBDELIXHostVersion.v2003)) {
								if (fParent.MenuActive)
									if (msg.lParam == IntPtr.Zero) {
										ch = WindowsAPI.GetClassName(msg.hWnd);
										if (ch == "MsoCommandBar" || ch == "MsoCommandBarPopup")
											fParent.MenuActive = false;
									}
							}
							break;

						case WindowsAPI.WM_PARENTNOTIFY:
							// WM_PARENTNOTIFY carries the child event in the low word of wParam,
							// and the cast to short keeps only that word. For example, a high word
							// of 5 over 0x0201 still yields 0x0201, WM_LBUTTONDOWN.
							short notifyEvent = (short)((int)msg.wParam);
							if (notifyEvent == WindowsAPI.WM_LBUTTONDOWN || notifyEvent == WindowsAPI.WM_RBUTTONDOWN || notifyEvent == WindowsAPI.WM_MBUTTONDOWN) {
								// A click in the XLDESK window while an add-in form is active
								// hands focus back to the host window, but only if that window is
								// visible.
								if (fParent.ActiveFormHandle != IntPtr.Zero) {
									if (WindowsAPI.GetClassName(msg.hWnd) == "XLDESK")		// форма некто в XLDESK
										if (WindowsAPI.IsWindowVisible(HostHandle))
											WindowsAPI.SetFocus(HostHandle);
								}
							}
							break;

						// On the older versions, SC_KEYMENU means the menu bar was opened from the
						// keyboard, so MenuActive is set.
						case WindowsAPI.WM_SYSCOMMAND:
							if ( (fParent.HostVersion ==  OBDELIXHostVersion.v2000) || (fParent.HostVersion ==  OBDELIXHostVersion.v2002) || (fParent.HostVersion ==  OBDELIXHostVersion.v2003)) {
								if (((int)msg.wParam) == WindowsAPI.SC_KEYMENU)
									fParent.MenuActive = true;
							}
							break;

						case WindowsAPI.WM_SETFOCUS:
							// ActiveFocus remembers the window that received focus. WM_ACTIVATE
							// later uses it to find the form to restore.
							ActiveFocus = msg.hWnd;
							if (!Utils.IsObdelixFormHandle(ActiveFocus, ref ActiveFormHandle))
								fParent.ActiveFormHandle = IntPtr.Zero;
							else
								fParent.ActiveFormHandle = ActiveFormHandle;
							ch = WindowsAPI.GetClassName(msg.hWnd);
							if (!fEditMode) {
								// wParam here is the window that lost focus. An edit starts when
								// focus moves from EXCEL7 to EXCEL6, or into any EXCEL< window,
								// and fEditMode keeps the event from firing twice.
								if ((WindowsAPI.GetClassName(msg.wParam) == "EXCEL7" && ch == "EXCEL6") || ch == "EXCEL<") {
									fParent.DoBeforeCellEdit();
									fEditMode = true;
								}
							}
							break;

						case WindowsAPI.WM_KILLFOCUS:
							// On 2007 and 2010, a NetUIHWND under an NUIPane losing focus means
							// the ribbon closed. MenuActive is then cleared and focus goes back to
							// the saved add-in form in LastFocus. When such a window gains focus
							// instead, the ribbon is marked active and the window losing focus is
							// saved.
							if ((fParent.HostVersion == OBDELIXHostVersion.v2007) || (fParent.HostVersion == OBDELIXHostVersion.v2010)) {
								if (WindowsAPI.GetClassName(msg.hWnd) == "NetUIHWND") {
									ch = WindowsAPI.GetClassName(WindowsAPI.GetParent(msg.hWnd));
									if (ch == "NUIPane") {
										fParent.MenuActive = false;
										if (Utils.IsObdelixFormHandle(LastFocus, ref ActiveFormHandle))
											if (WindowsAPI.IsWindowVisible(LastFocus))
												WindowsAPI.SetFocus(LastFocus);
									}
								}
								else {
									if (WindowsAPI.GetClassName(msg.wParam) == "NetUIHWND") {
										ch = WindowsAPI.GetClassName(WindowsAPI.GetParent(msg.wParam));
										if (ch == "NUIPane") {
											fParent.MenuActive = true;
											LastFocus = msg.hWnd;
										}
									}
								}
							}
							// For every version, the window gaining focus (wParam) decides
							// ActiveFormHandle, which is cleared when that window is not part of
							// an add-in form.
							if (!Utils.IsObdelixFormHandle(msg.wParam, ref ActiveFormHandle))
								fParent.ActiveFormHandle = IntPtr.Zero;
							else
								fParent.ActiveFormHandle = ActiveFormHandle;
							String _Class = WindowsAPI.GetClassName(msg.wParam);
							ch = WindowsAPI.GetClassName(msg.hWnd);
							if (fEditMode) {
								// An edit ends when focus goes from EXCEL6, EXCEL< or XLMAIN to
								// EXCEL7. Clearing the flag lets the next edit start fire again.
								if (_Class == "EXCEL7" && (ch == "EXCEL6" || ch == "EXCEL<" || ch == "XLMAIN")) {
									fParent.DoAfterCellEdit();
									fEditMode = false;
								}
							}
							break;

						case WindowsAPI.WM_ACTIVATE:
							if (WindowsAPI.GetClassName(msg.hWnd) == "XLMAIN") {
								// LOWORD of wParam is the activation state and HIWORD the
								// minimized flag.
								int activation = (((int)msg.wParam) & 0xFFFF);
								int minimized = (((int)msg.wParam) >> 16);
								// Example: wParam 0x00010001 gives activation 1 and minimized 1,
								// so it takes the else branch, as does any deactivation with
								// activation 0. On activation without minimizing,
								// msgObdelixCommand with value 44 is posted once to the saved
								// control, and the saved handle is then cleared.
								if (activation != 0 && minimized == 0) {
									if (ActiveControl != IntPtr.Zero) {
										WindowsAPI.PostMessage(ActiveControl, (int)SubclassMessages.msgObdelixCommand, new IntPtr(44), IntPtr.Zero);
										ActiveControl = IntPtr.Zero;
									}
								}
								else {
									// On deactivation or minimize, the add-in form holding focus
									// is remembered in ActiveControl. The ref argument writes
									// straight into the FormHandle field.
									if (Utils.IsObdelixFormHandle(ActiveFocus, ref FormHandle))		// ну вдруг..
										ActiveControl = FormHandle;
								}

							}
							break;

						case WindowsAPI.WM_IME_STARTCOMPOSITION:
							// IsIMEComposition on the parent stays true from the start to the end
							// of an input-method composition.
							fParent.IsIMEComposition = true;
							break;

						case WindowsAPI.WM_IME_ENDCOMPOSITION:
							fParent.IsIMEComposition = false;
							break;
					}
				}
				// Reached for every message, so the chain continues unless an exception is caught.
				return WindowsAPI.CallNextHookEx(HookHandle, code, wParam, lParam);
			}
			catch (Exception err) {
				Log.AddException(err.Message, String.Format("ADXXLMessageHook.CallbackFunction code = {0}, wParam = {1},  lParam = {2} \n{3}", code, wParam, lParam, err.StackTrace));
				// Errors are logged and 0 is returned without calling the next hook.
				return 0;
			}
		}
	}

	/// <summary>
	/// Host object for the Excel host type. It owns the Excel keyboard and message hooks and holds
	/// the shared state they read and write.
	/// </summary>
	internal class ADXXLHook : OBDELIXCustomHostHook {
		#region event and cache
		public event ObdelixXLCellEventHandler BeforeCellEdit;
		public event ObdelixXLCellEventHandler AfterCellEdit;
		#endregion

		private IntPtr hostHandle = IntPtr.Zero;

		/// <summary>
		/// AHostVersion is cast directly to OBDELIXHostVersion. Each hook is created only when its
		/// RegistrySettings disable flag is false.
		/// </summary>
		public ADXXLHook(int AHostVersion, IntPtr AHostHandle) {
			hostHandle = AHostHandle;
			hostVersion = (OBDELIXHostVersion)AHostVersion;
			hostType = OBDELIXHostType.Excel;
			if (RegistrySettings.DisableWndProcHook == false)
				messageHook = new ADXXLMessageHook(AHostHandle, this);

			if (RegistrySettings.DisableKeyboardHook == false)
				keyboardHook = new ADXXLKeyboardHook(AHostHandle, this);
		}

		/// <summary>
		/// Called by the message hook at the start and end of a cell edit; an event with no
		/// subscribers is skipped.
		/// </summary>
		internal void DoBeforeCellEdit() {
			if (BeforeCellEdit != null)
				BeforeCellEdit();
		}

		internal void DoAfterCellEdit() {
			if (AfterCellEdit != null)
				AfterCellEdit();
		}

		/// <summary>
		/// Builds a MSG from the key data through the keyboard hook and queues it through
		/// getMessageHook, so both hooks must already exist.
		/// </summary>
		internal void PutKeyMessageToQueue(int KeyCode, int KeyData) {
			WindowsAPI.MSG _msg = keyboardHook.GetMSG(KeyCode, KeyData);
			getMessageHook.PutMessageToQueue(ref _msg);
		}

		/// <summary>
		/// Enabling only creates a hook that is missing, so repeated calls keep the existing one.
		/// Kinds other than keyboard and callWndProc are ignored when enabling, and disabling is
		/// left to the base class.
		/// </summary>
		internal override void EnableHooks(OBDELIXEnabledHooks hookID, bool enable) {
			if (enable) {
				switch (hookID) {
					case OBDELIXEnabledHooks.keyboard:
						if (keyboardHook == null)
							keyboardHook = new ADXXLKeyboardHook(hostHandle, this);
						break;
					case OBDELIXEnabledHooks.callWndProc:
						if (messageHook == null)
							messageHook = new ADXXLMessageHook(hostHandle, this);
						break;
				}
			}
			else
				base.EnableHooks(hookID, enable);
		}
	}
	#endregion

	#region Word
	/// <summary>
	/// Keyboard hook for the Word host. It has no menu check and no filter action; it only handles
	/// custom keys, browser clipboard keys and Tab.
	/// </summary>
	internal class ADXWDKeyboardHook : OBDELIXKeyboardHook {
		/// <summary>
		/// Caches the first non-zero ActiveFormHandle read from the parent. Once cached, that
		/// handle is returned even if the parent's value changes, until something is assigned
		/// through the setter.
		/// </summary>
		protected override IntPtr FormHandle {
			get {
				if (fFormHandle != IntPtr.Zero)
					return fFormHandle;
				else {
					fFormHandle = fParent.ActiveFormHandle;
					return fFormHandle;
				}
			}
			set { fFormHandle = value; }
		}

		private ADXWDHook fParent = null;

		public ADXWDKeyboardHook(ADXWDHook parent) {
			fParent = parent;
		}

		protected override int CallbackFunction(int code, IntPtr wParam, IntPtr lParam) {
			try {
				lockMessage = false;
				if (code == WindowsAPI.HC_ACTION) {
					// получаем код клавиши
					Keys key = (Keys)((int)wParam);
					// включен ли флаг Alt
					bool alt = (AuditKeys[Keys.Menu].State == AuditKeyState.csPressed) && (key != Keys.Menu);
					// включен ли флаг Shift
					bool shift = (AuditKeys[Keys.ShiftKey].State == AuditKeyState.csPressed) && (key != Keys.ShiftKey);
					// включен ли флаг Ctrl
					bool control = (AuditKeys[Keys.ControlKey].State == AuditKeyState.csPressed) && (key != Keys.ControlKey);
					// проверка, что клавиша с цифро буквенным кодом нажата только с клавишей Alt
					bool _pressedAlt = alt && !shift && !control;
					// если нажата функциональная клавиша или Delete, Insert
					bool _isFunctionKey = ((key >= Keys.F1 && key <= Keys.F24) || key == Keys.Delete) || key == Keys.Insert;
					// если нажата функциональная клавиша, Delete, Insert или комбинация клавиш Shift, Ctrl, Alt
					bool _pressedFuncKey = (alt || shift || control) ? true : _isFunctionKey;
					// если нажата Цифробуквена клавиша с клавишей ALT
					bool _pressedAltKey = ((key >= Keys.D0 && key <= Keys.Z)) ? _pressedAlt : false;
					IntPtr hActiveFocus = WindowsAPI.GetFocus();
					// A function key, Delete, Insert, or any key with a modifier goes to
					// PreProcessCustomKey only while a form is known.
					if ((_pressedFuncKey || _pressedAltKey) && (FormHandle != IntPtr.Zero))
						lockMessage = PreProcessCustomKey((int)wParam, (int)lParam, alt);
					// обработка веб-браузера
					if (!lockMessage && Utils.IsWebBrowser(hActiveFocus)) {
						bool _pressedControl1 = (key == Keys.C || key == Keys.V || key == Keys.X) && AuditKeys[Keys.ControlKey].State == AuditKeyState.csPressed;
						bool _pressedControl2 = _pressedControl1 || (key == Keys.Insert && (AuditKeys[Keys.ControlKey].State == AuditKeyState.csPressed || AuditKeys[Keys.ShiftKey].State == AuditKeyState.csPressed));
						lockMessage = ProcessWebBrowser(wParam, lParam, _pressedControl2);
					}
					// Tab goes to PreProcessCustomKey even when no form is known, unless the
					// browser path already consumed the key.
					if (!lockMessage) {
						//обработаем событие нажатия кнопки
						if (key == Keys.Tab)
							lockMessage = PreProcessCustomKey((int)wParam, (int)lParam, alt);
					}
				}
				// As in the Excel hook, a consumed key goes down the chain with zeroed arguments
				// and returns 1.
				if (lockMessage) {
					WindowsAPI.CallNextHookEx(HookHandle, code, IntPtr.Zero, IntPtr.Zero);
					return 1;
				}
				else
					return WindowsAPI.CallNextHookEx(HookHandle, code, wParam, lParam);
			}
			catch (Exception err) {
				Log.AddException(err.Message, String.Format("ADXWDKeyboardHook.CallbackFunction code = {0}, wParam = {1},  lParam = {2} \n{3}", code, wParam, lParam, err.StackTrace));
				return 0;
			}
		}
	}

	/// <summary>
	/// Return-value message hook for the Word host. It reads CWPRETSTRUCT, which holds the window's
	/// answer as well as the message.
	/// </summary>
	internal class ADXWDMessageRetHook : OBDELIXMessageRetHook {
		private ADXWDHook fParent = null;
		public ADXWDMessageRetHook(ADXWDHook parent) {
			fParent = parent;
		}

		protected override int CallbackFunction(int code, IntPtr wParam, IntPtr lParam) {
			if (code == WindowsAPI.HC_ACTION) {
				msg = (WindowsAPI.CWPRETSTRUCT)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.CWPRETSTRUCT));
				switch (msg.message) {
					case WindowsAPI.WM_MOUSEACTIVATE:
						// MA_ACTIVATEANDEAT
						if (msg.result == 2) {
							// When the window activated itself and discarded the click, the click
							// is posted again as a left-button press at the current cursor
							// position, so the press is not lost.
							Point point = System.Windows.Forms.Control.MousePosition;
							// The cursor is made relative to the window's client area and packed
							// as y in the high word and x in the low word; for example, x = 10 and
							// y = 20 give 0x0014000A.
							WindowsAPI.ScreenToClient(msg.hWnd, ref point);
							// MK_LBUTTON
							WindowsAPI.PostMessage(msg.hWnd, WindowsAPI.WM_LBUTTONDOWN, new System.IntPtr(1), new System.IntPtr(point.X + (point.Y << 16)));
						}
						break;
				}
			}
			// Every code reaches the base class, which continues the chain.
			return base.CallbackFunction(code, wParam, lParam);
		}
	}

	/// <summary>
	/// Word counterpart of ADXXLMessageHook. It does the same menu and focus tracking keyed to
	/// OpusApp and MsoCommandBar, but has no cell-edit, activation, parent-notify or IME handling.
	/// </summary>
	internal class ADXWDMessageHook : OBDELIXMessageHook {
		private ADXWDHook fParent;

		protected IntPtr HostHandle = IntPtr.Zero;
		protected IntPtr ActiveControl = IntPtr.Zero;
		protected IntPtr ActiveFocus = IntPtr.Zero;
		protected IntPtr FormHandle = IntPtr.Zero;
		protected IntPtr LastFocus = IntPtr.Zero;

		private WindowsAPI.CWPSTRUCT msg = new WindowsAPI.CWPSTRUCT();

		public ADXWDMessageHook(ADXWDHook parent) {
			fParent = parent;
		}

		protected override int CallbackFunction(int code, IntPtr wParam, IntPtr lParam) {
			try {
				IntPtr ActiveFormHandle = IntPtr.Zero;

				if (code == WindowsAPI.HC_ACTION) {
					msg = (WindowsAPI.CWPSTRUCT)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.CWPSTRUCT));
					switch (msg.message) {
						case WindowsAPI.WM_ENTERIDLE:
							if ((fParent.HostVersion == OBDELIXHostVersion.v2000) || (fParent.HostVersion == OBDELIXHostVersion.v2002) || (fParent.HostVersion == OBDELIXHostVersion.v2003)) {
								if (!fParent.MenuActive)
									if (WindowsAPI.GetClassName(msg.hWnd) == "OpusApp" && (((int)msg.wParam) == WindowsAPI.MSGF_MENU))
										fParent.MenuActive = true;

							}
							break;

						// Only MsoCommandBar losing capture to no window closes the menu here; the
						// Excel hook also accepts MsoCommandBarPopup.
						case WindowsAPI.WM_CAPTURECHANGED:
							if ((fParent.HostVersion == OBDELIXHostVersion.v2000) || (fParent.HostVersion == OBDELIXHostVersion.v2002) || (fParent.HostVersion == OBDELIXHostVersion.v2003)) {
								if (fParent.MenuActive)
									if (WindowsAPI.GetClassName(msg.hWnd) == "MsoCommandBar")
										if (msg.lParam == IntPtr.Zero) {
											fParent.MenuActive = false;
										}
							}
							break;

						case WindowsAPI.WM_SYSCOMMAND:
							if ((fParent.HostVersion == OBDELIXHostVersion.v2000) || (fParent.HostVersion == OBDELIXHostVersion.v2002) || (fParent.HostVersion == OBDELIXHostVersion.v2003)) {
								if (((int)msg.wParam) == WindowsAPI.SC_KEYMENU)
									fParent.MenuActive = true;
							}
							break;

						case WindowsAPI.WM_SETFOCUS:
							ActiveFocus = msg.hWnd;
							if (!Utils.IsObdelixFormHandle(ActiveFocus, ref ActiveFormHandle))
								fParent.ActiveFormHandle = IntPtr.Zero;
							else
								fParent.ActiveFormHandle = ActiveFormHandle;
							break;

						case WindowsAPI.WM_KILLFOCUS:
							if ((fParent.HostVersion == OBDELIXHostVersion.v2007) || (fParent.HostVersion == OBDELIXHostVersion.v2010)) {
								String ch;
								if (WindowsAPI.GetClassName(msg.hWnd) == "NetUIHWND") {
									ch = WindowsAPI.GetClassName(WindowsAPI.GetParent(msg.hWnd));
									if (ch == "NUIPane") {
										fParent.MenuActive = false;
										// Unlike the Excel hook, focus goes back to LastFocus
										// without checking that it is visible.
										if (Utils.IsObdelixFormHandle(LastFocus, ref ActiveFormHandle))
											WindowsAPI.SetFocus(LastFocus);
									}
								}
								else {
									if (WindowsAPI.GetClassName(msg.wParam) == "NetUIHWND") {
										ch = WindowsAPI.GetClassName(WindowsAPI.GetParent(msg.wParam));
										if (ch == "NUIPane") {
											fParent.MenuActive = true;
											LastFocus = msg.hWnd;
										}
									}
								}
							}
							// For every version, the window gaining focus decides
							// ActiveFormHandle.
							if (!Utils.IsObdelixFormHandle(msg.wParam, ref ActiveFormHandle))
								fParent.ActiveFormHandle = IntPtr.Zero;
							else
								fParent.ActiveFormHandle = ActiveFormHandle;
							break;
					}
				}
				return WindowsAPI.CallNextHookEx(HookHandle, code, wParam, lParam);
			}
			catch (Exception err) {
				Log.AddException(err.Message, String.Format("ADXWDMessageHook.CallbackFunction code = {0}, wParam = {1},  lParam = {2} \n{3}", code, wParam, lParam, err.StackTrace));
				return 0;
			}
		}
	}

	/// <summary>
	/// Host object for the Word host type. Unlike the other hosts, it also owns a return-value
	/// message hook, which EnableHooks creates under retWndProc.
	/// </summary>
	internal class ADXWDHook : OBDELIXCustomHostHook {
		public ADXWDHook(int AHostVersion) {
			hostVersion = (OBDELIXHostVersion)AHostVersion;
			hostType = OBDELIXHostType.Word;

			if (RegistrySettings.DisableWndProcHook == false)
				messageHook = new ADXWDMessageHook(this);

			if (RegistrySettings.DisableRetWndProcHook == false)
				messageRetHook = new ADXWDMessageRetHook(this);
			if (RegistrySettings.DisableKeyboardHook == false)
				keyboardHook = new ADXWDKeyboardHook(this);
		}

		internal override void EnableHooks(OBDELIXEnabledHooks hookID, bool enable) {
			if (enable) {
				switch (hookID) {
					case OBDELIXEnabledHooks.keyboard:
						if (keyboardHook == null)
							keyboardHook = new ADXWDKeyboardHook(this);
						break;
					case OBDELIXEnabledHooks.callWndProc:
						if (messageHook == null)
							messageHook = new ADXWDMessageHook(this);
						break;
					case OBDELIXEnabledHooks.retWndProc:
						if (messageRetHook == null)
							messageRetHook = new ADXWDMessageRetHook(this);
						break;
				}
			}
			else
				base.EnableHooks(hookID, enable);
		}
	}
	#endregion

	#region Outlook
	/// <summary>
	/// Host object for the Outlook host type. It owns a keyboard hook, a message hook created with
	/// a zero host handle, and an ObdelixAppScrollWindow created on first use.
	/// </summary>
	internal class ADXOLHook : OBDELIXCustomHostHook {
		/// <summary>
		/// Created on first access and kept until Dispose.
		/// </summary>
		internal ObdelixAppScrollWindow AppScrollWindow {
			get {
				if (obdelixAppScrollWindow == null)
					obdelixAppScrollWindow = new ObdelixAppScrollWindow();
				return obdelixAppScrollWindow;
			}
		}
		private ObdelixAppScrollWindow obdelixAppScrollWindow = null;
		public ADXOLHook(int AHostVersion) {
			hostVersion = (OBDELIXHostVersion)AHostVersion;
			hostType = OBDELIXHostType.Outlook;
			if (RegistrySettings.DisableKeyboardHook == false)
				keyboardHook = new ADXOLKeyboardHook(this);
			if (RegistrySettings.DisableWndProcHook == false)
				messageHook = new ADXOLMessageHook(IntPtr.Zero, this);
		}

		/// <summary>
		/// The base hooks are released first. The scroll window is then disposed and cleared, so a
		/// later AppScrollWindow read builds a new one.
		/// </summary>
		public override void Dispose() {
			base.Dispose();
			if (obdelixAppScrollWindow != null) {
				obdelixAppScrollWindow.Dispose();
				obdelixAppScrollWindow = null;
			}
		}

		internal override void EnableHooks(OBDELIXEnabledHooks hookID, bool enable) {
			if (enable) {
				switch (hookID) {
					case OBDELIXEnabledHooks.keyboard:
						if (keyboardHook == null)
							keyboardHook = new ADXOLKeyboardHook(this);
						break;
					case OBDELIXEnabledHooks.callWndProc:
						if (messageHook == null)
							messageHook = new ADXOLMessageHook(IntPtr.Zero, this);
						break;
				}
			}
			else
				base.EnableHooks(hookID, enable);
		}

		/// <summary>
		/// A null watch object is ignored. Otherwise it is marked as hook-driven, and it is
		/// registered only when the message hook exists.
		/// </summary>
		public void AddHandleHookWatchObject(IProcessHookEvent watchObject) {
			if (watchObject != null) {
				watchObject.WatchEngineIsHook = true;
				if (messageHook != null) {
					(messageHook as ADXOLMessageHook).AddWatchObjects(watchObject);
				}
			}
		}

		/// <summary>
		/// intResource is initialised on first use; if it is still null afterwards, the update is
		/// skipped.
		/// </summary>
		internal void UpdateOLExplorerParam(IntPtr ARegionHandle, IntPtr AWindowPosPtr) {
			if (intResource == null)
				InitializeIntResource();
			if (intResource != null)
				intResource.DoUpdateOLExplorerParam(ARegionHandle, AWindowPosPtr);
		}

		/// <summary>
		/// The scroll bar's parent window is asked through its current window procedure with
		/// msgExists. Only the reply 77 rebinds the scroll window: Handle is first set to zero,
		/// then to ScrollHandle.
		/// </summary>
		internal void UpdateOLScrollBar(IntPtr ScrollHandle) {
			IntPtr hFolderView = WindowsAPI.GetParent(ScrollHandle);
			IntPtr oldProc = WindowsAPI.GetWindowLongCheckUnicode(hFolderView, WindowsAPI.GWL_WNDPROC);
			int existsResult = WindowsAPI.CallWindowProc(oldProc, hFolderView, (int)SubclassMessages.msgExists, IntPtr.Zero, IntPtr.Zero).ToInt32();
			if (existsResult == 77) {
				AppScrollWindow.Handle = IntPtr.Zero;
				AppScrollWindow.Handle = ScrollHandle;
			}
		}
	}
	#endregion
}
