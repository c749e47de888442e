/*
 * Provides a reusable pane frame: a header panel on top, a fill panel for content, and a foot
 * strip with a logo and four flat buttons. The constructor creates every control, docks it, and
 * wires each click to Raise, which fires the matching Obdelix*Click event only when something is
 * subscribed. The visibility properties store their value and show or hide the matching control at
 * once. Setting ThreadInfoProperties to an activated product hides the Activate button, and
 * Dispose releases the container that owns the bar manager.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using ObroVik.AddIns.Common;
using ObroVik.AddIns.Templates.Localization;

namespace ObroVik.AddIns.Templates
{
    /// <summary>
    /// The frame of an add-in's pane: a header panel for the pane's bar dock, the inner panel for
    /// its controls, and a foot with the logo and the help, about, support and activate buttons,
    /// each raising its Obdelix*Click event. Its bar manager serves the pane's bars.
    /// </summary>
    public class TaskPaneTemplate : XtraUserControl
    {
        public delegate void ClickEventHandler(object sender, EventArgs e);

        public event ClickEventHandler ObdelixHelpClick;
        public event ClickEventHandler ObdelixAboutClick;
        public event ClickEventHandler ObdelixSupportClick;
        public event ClickEventHandler ObdelixActivateClick;
        public event ClickEventHandler ObdelixLogoClick;

        /// <summary>
        /// Owns the bar manager, so disposing the container in Dispose disposes the manager too.
        /// </summary>
        private readonly IContainer components = new Container();
        public BarManager addinBarManager;
        private readonly Panel logoPanel = new Panel { Name = "Logo", Dock = DockStyle.Bottom };
        private readonly Label separationLine = new Label { Dock = DockStyle.Top, Height = 1, BackColor = System.Drawing.SystemColors.ControlDark };
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, WrapContents = false };
        private readonly Button helpButton, activateButton;
        /// <summary>
        /// The flags start true, matching the panels' default visibility, until a setter changes
        /// the flag and the control together.
        /// </summary>
        private bool showHeaderPanel = true, showLogoPanel = true, showLogoSeparationLine = true;
        private BarItemVisibility showHelpButton, showActivateButton;
        private ObdelixThreadInfoProperties threadInfoProperties;

        public TaskPaneTemplate()
        {
            // Form = this attaches the bars to this control; subclasses reach the manager through
            // AddinBarManager.
            addinBarManager = new BarManager(components) { Form = this };
            InnerPanel = new PanelControl { Name = "Panel", Dock = DockStyle.Fill };
            HeaderPanel = new PanelControl { Name = "Header", Dock = DockStyle.Top, Height = DPIUtils.GetSizeFromDpiInt(57) };
            logoPanel.Height = DPIUtils.GetSizeFromDpiInt(36);

            // The logo is 8 pixels wider than its picture, and the hand cursor marks it as
            // clickable.
            PictureBox logo = new PictureBox { Name = "logo", Image = DPIImages.logo, SizeMode = PictureBoxSizeMode.CenterImage, Dock = DockStyle.Left, Width = DPIImages.logo.Width + 8, Cursor = Cursors.Hand };
            logo.Click += delegate { Raise(ObdelixLogoClick); };
            // Buttons are added in the order Activate, Support, About, Help into a right-to-left
            // flow, so Activate sits at the right edge and Help leftmost. The Activate and Help
            // buttons are kept in fields so they can be hidden later.
            activateButton = AddButton("activateButton", messages.Activate, delegate { Raise(ObdelixActivateClick); });
            AddButton("supportButton", messages.Support, delegate { Raise(ObdelixSupportClick); });
            AddButton("aboutButton", messages.About, delegate { Raise(ObdelixAboutClick); });
            helpButton = AddButton("helpButton", messages.Help, delegate { Raise(ObdelixHelpClick); });
            // Docking in the foot starts from the last control added: the separation line takes
            // the top pixel, the logo takes the left side, and the buttons fill the rest.
            logoPanel.Controls.Add(buttons);
            logoPanel.Controls.Add(logo);
            logoPanel.Controls.Add(separationLine);

            // Docking goes from the last control added to the first, so the inner panel fills
            // what the header and the foot leave.
            Controls.Add(InnerPanel);
            Controls.Add(HeaderPanel);
            Controls.Add(logoPanel);
        }

        public PanelControl HeaderPanel { get; private set; }
        public PanelControl InnerPanel { get; private set; }

        public BarManager AddinBarManager
        {
            get { return addinBarManager; }
        }

        public int HeaderPanelHeight
        {
            get { return HeaderPanel.Height; }
            set { HeaderPanel.Height = value; }
        }

        public bool ShowHeaderPanel
        {
            get { return showHeaderPanel; }
            // The getter returns the last value set, not whether the panel is actually on screen
            // at the moment.
            set { HeaderPanel.Visible = showHeaderPanel = value; }
        }

        public bool ShowLogoPanel
        {
            get { return showLogoPanel; }
            set { logoPanel.Visible = showLogoPanel = value; }
        }

        public bool ShowLogoSeparationLine
        {
            get { return showLogoSeparationLine; }
            set { separationLine.Visible = showLogoSeparationLine = value; }
        }

        public BarItemVisibility ShowHelpButton
        {
            get { return showHelpButton; }
            // Only Always and OnlyInRuntime show the button; the chosen value is kept as given for
            // the getter.
            set { showHelpButton = value; helpButton.Visible = Shown(value); }
        }

        public BarItemVisibility ShowActivateButton
        {
            get { return showActivateButton; }
            set { showActivateButton = value; activateButton.Visible = Shown(value); }
        }

        public BarItemVisibility ShowOptionsButton { get; set; }

        /// <summary>The product of the pane: an activated product needs no Activate button.</summary>
        public ObdelixThreadInfoProperties ThreadInfoProperties
        {
            get { return threadInfoProperties; }
            set
            {
                // The value is stored first. A null value or a product that is not activated
                // leaves the Activate button as it was, and nothing here makes the button visible
                // again.
                threadInfoProperties = value;
                if (value != null)
                    using (ObdelixThreadInfo thr = new ObdelixThreadInfo(value))
                        if (thr.ActivatedVersion)
                            ShowActivateButton = BarItemVisibility.Never;
            }
        }

        private Button AddButton(string name, string text, EventHandler click)
        {
            // Flat with no border, sized to its text, with a 1 pixel margin between neighbours.
            Button button = new Button { Name = name, Text = text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(1), FlatStyle = FlatStyle.Flat };
            button.FlatAppearance.BorderSize = 0;
            button.Click += click;
            buttons.Controls.Add(button);
            return button;
        }

        private static bool Shown(BarItemVisibility visibility)
        {
            // Never and OnlyInCustomizing both hide the control.
            return visibility == BarItemVisibility.Always || visibility == BarItemVisibility.OnlyInRuntime;
        }

        private void Raise(ClickEventHandler handler)
        {
            // The null check skips events that have no subscribers; the sender is always this
            // template.
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            // Only when disposing: the container, and with it the bar manager, is released before
            // the base class disposes the child controls.
            if (disposing)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
