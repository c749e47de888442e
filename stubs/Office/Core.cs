// Stand-in for the Office shared library (Microsoft.Office.Core: ribbon callbacks, language
// settings, command bars) and for Extensibility.dll (the COM add-in connection interface).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace Microsoft.Office.Core
{
    public interface IRibbonControl
    {
        string Id { get; }
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public enum MsoAppLanguageID { msoLanguageIDInstall = 1, msoLanguageIDUI = 2, msoLanguageIDHelp = 3, msoLanguageIDExeMode = 4, msoLanguageIDUIPrevious = 5 }
    public enum MsoControlType { msoControlCustom = 0, msoControlButton = 1, msoControlEdit = 2, msoControlDropdown = 3, msoControlComboBox = 4, msoControlPopup = 10 }
    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3, msoButtonIconAndWrapCaption = 7, msoButtonIconAndCaptionBelow = 11, msoButtonWrapCaption = 14, msoButtonIconAndWrapCaptionBelow = 15 }
    public enum MsoBarPosition { msoBarLeft = 0, msoBarTop = 1, msoBarRight = 2, msoBarBottom = 3, msoBarFloating = 4, msoBarPopup = 5, msoBarMenuBar = 6 }

    public class LanguageSettings
    {
        /// <summary>The language of the user interface (the process's UI culture; English where that culture is the invariant one).</summary>
        public int get_LanguageID(MsoAppLanguageID Id)
        {
            // The Id argument is ignored, so the install, help and UI languages all give the
            // process's UI culture, whereas Office answers each kind separately.
            var culture = CultureInfo.CurrentUICulture;
            return culture.Equals(CultureInfo.InvariantCulture) ? 1033 : culture.LCID;
        }
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars : IEnumerable
    {
        /// <summary>
        /// The list starts empty, so Office's built-in bars such as the Cell menu don't exist here,
        /// and looking one up by name throws.
        /// </summary>
        readonly List<CommandBar> list = new List<CommandBar>();
        public CommandBar this[object Index]
        {
            get
            {
                var name = Index as string;
                var bar = name != null ? list.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)) : list.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                if (bar == null) throw new ArgumentException("Invalid procedure call or argument");
                return bar;
            }
        }
        public IEnumerator GetEnumerator() { return list.ToList().GetEnumerator(); }

        public CommandBar Add(object Name = null, object Position = null, object MenuBar = null, object Temporary = null)
        {
            string name = Name as string ?? "Custom " + (list.Count + 1);
            if (list.Any(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase))) throw new ArgumentException("Invalid procedure call or argument");
            var bar = new CommandBar(list) { Name = name };
            list.Add(bar);
            return bar;
        }
    }

    public class CommandBar
    {
        readonly List<CommandBar> owner;
        internal CommandBar(List<CommandBar> owner) { this.owner = owner; Controls = new CommandBarControls(); }
        public string Name { get; set; }
        public bool Visible { get; set; }
        public CommandBarControls Controls { get; private set; }
        public void Delete() { owner.Remove(this); }
    }

    public class CommandBarControls : IEnumerable
    {
        internal readonly List<CommandBarControl> List = new List<CommandBarControl>();
        public int Count { get { return List.Count; } }
        public IEnumerator GetEnumerator() { return List.ToList().GetEnumerator(); }

        /// <summary>A button, a popup (with its own controls) or a plain control, before the 1-based Before or last.</summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            // Id, Parameter and Temporary are ignored, so no built-in control can be copied by Id
            // as in Office. Edit, dropdown and combo box types give a plain control, where Office
            // returns a CommandBarComboBox.
            var type = Type is MsoControlType || Type is int ? (MsoControlType)Convert.ToInt32(Type) : MsoControlType.msoControlButton;
            var control = type == MsoControlType.msoControlButton ? new CommandBarButton() : type == MsoControlType.msoControlPopup ? new CommandBarPopup() : new CommandBarControl();
            control.Owner = this;
            int at = Before is int ? (int)Before - 1 : List.Count;
            if (at < 0 || at > List.Count) throw new ArgumentException("Invalid procedure call or argument");
            List.Insert(at, control);
            return control;
        }
    }

    public class CommandBarControl
    {
        internal CommandBarControls Owner;
        public string Caption { get; set; }
        public string Tag { get; set; }
        public string TooltipText { get; set; }
        public bool Enabled { get; set; } = true;
        public void Delete(object Temporary = null) { Owner.List.Remove(this); }
        /// <summary>Does what a click does: a button raises Click when enabled.</summary>
        public virtual void Execute() { }
    }

    public class CommandBarButton : CommandBarControl
    {
        public MsoButtonStyle Style { get; set; }
        public event _CommandBarButtonEvents_ClickEventHandler Click;
        public override void Execute()
        {
            bool cancelDefault = false;
            if (Enabled && Click != null) Click(this, ref cancelDefault);
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarControls Controls { get; } = new CommandBarControls();
    }
}

namespace Extensibility
{
    public enum ext_ConnectMode { ext_cm_AfterStartup = 0, ext_cm_Startup = 1, ext_cm_External = 2, ext_cm_CommandLine = 3, ext_cm_Solution = 4, ext_cm_UISetup = 5 }
    public enum ext_DisconnectMode { ext_dm_HostShutdown = 0, ext_dm_UserClosed = 1, ext_dm_UISetupComplete = 2, ext_dm_SolutionClosed = 3 }

    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }
}
