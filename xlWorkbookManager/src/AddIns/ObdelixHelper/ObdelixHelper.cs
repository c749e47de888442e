using System;
using System.Linq;
using System.Windows.Forms;

namespace ObdelixHelper
{
    public enum OfficeHostVersion { Excel }

    /// <summary>Ribbon: the host shows a ribbon (Office 2007 and later).</summary>
    public enum OfficeTheme { Ribbon }

    /// <summary>Closes the add-in's forms still open when the add-in ends.</summary>
    public class FormsManager : IDisposable
    {
        private static FormsManager instance;

        public static void Initialize(OfficeHostVersion hostVersion, OfficeTheme theme)
        {
        }

        public static FormsManager GetInstance()
        {
            return instance ?? (instance = new FormsManager());
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(FormsManager).Assembly).ToArray())
            {
                form.Close();
                form.Dispose();
            }
            instance = null;
        }
    }
}

namespace ObdelixHelper.API
{
    /// <summary>A window known by its handle, as an owner for dialogs.</summary>
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
