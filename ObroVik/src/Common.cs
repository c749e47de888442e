using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ObroVik.Extensions {
	/// <summary>
	/// The framework's log: lines go to Debug and to ObroVik.log in the user's local application
	/// data folder (ObroVik subfolder).
	/// </summary>
	public static class Log {
		private static readonly object sync = new object();

		public static string FileName {
			get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ObroVik"), "ObroVik.log"); }
		}

		public static void AddMessage(string message) {
			Write("MESSAGE " + message);
		}

		public static void AddException(string message, string details) {
			Write("ERROR " + message + Environment.NewLine + details);
		}

		private static void Write(string text) {
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text;
			Debug.WriteLine(line);
			lock (sync) {
				try {
					Directory.CreateDirectory(Path.GetDirectoryName(FileName));
					File.AppendAllText(FileName, line + Environment.NewLine);
				}
				catch (IOException) { }
				catch (UnauthorizedAccessException) { }
			}
		}
	}

	internal static class Utils {
		/// <summary>
		/// True when the window belongs to one of the framework's forms (a managed form of this
		/// process); formHandle gets the handle of that form, else zero.
		/// </summary>
		public static bool IsObdelixFormHandle(IntPtr hWnd, ref IntPtr formHandle) {
			Control control = hWnd == IntPtr.Zero ? null : Control.FromChildHandle(hWnd);
			Form form = control == null ? null : (control as Form ?? control.FindForm());
			formHandle = form == null ? IntPtr.Zero : form.Handle;
			return form != null;
		}

		public static bool IsWebBrowser(IntPtr hWnd) {
			return hWnd != IntPtr.Zero && WindowsAPI.GetClassName(hWnd) == "Internet Explorer_Server";
		}
	}

	/// <summary>Switches read from HKCU\Software\ObroVik\Extensions (DWORD values, 1 = on).</summary>
	internal static class RegistrySettings {
		public const string KeyName = @"Software\ObroVik\Extensions";

		public static bool DisableKeyboardHook {
			get { return ReadSwitch("DisableKeyboardHook"); }
		}

		public static bool DisableWndProcHook {
			get { return ReadSwitch("DisableWndProcHook"); }
		}

		public static bool DisableRetWndProcHook {
			get { return ReadSwitch("DisableRetWndProcHook"); }
		}

		private static bool ReadSwitch(string name) {
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName)) {
				return key != null && Convert.ToInt32(key.GetValue(name, 0)) != 0;
			}
		}
	}
}
