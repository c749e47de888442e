using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ObroVik.AddIns.Common;
using ObroVik.AddIns.Templates.Localization;

namespace ObroVik.AddIns.Templates
{
    /// <summary>What the about and trial forms show of a product, with its licensing object.</summary>
    public class RegistratorInfo
    {
        public string ProductName { get; private set; }
        public string SupportMail { get; private set; }
        public string HomePage { get; private set; }
        public string BuyPage { get; private set; }
        /// <summary>The about form gets the product's version here, the trial form its product code.</summary>
        public string Version { get; private set; }
        public string HelpFile { get; private set; }
        public ObdelixWMThread.ObdelixWMThreadClass Thread { get; private set; }
        /// <summary>When null, the company logo.</summary>
        public Image Logo { get; private set; }

        public RegistratorInfo(string productName, string supportMail, string homePage, string buyPage, string version, string helpFile, ObdelixWMThread.ObdelixWMThreadClass thread, Image logo)
        {
            ProductName = productName;
            SupportMail = supportMail;
            HomePage = homePage;
            BuyPage = buyPage;
            Version = version;
            HelpFile = helpFile;
            Thread = thread;
            Logo = logo;
        }

        public bool Registered { get { return Thread != null && Thread.Property3; } }
        public bool Activated { get { return Thread != null && Thread.Property4; } }
        public int TrialDays { get { return Thread == null ? 0 : Thread.Property7; } }

        public string LicenceState
        {
            get
            {
                if (Registered) return messages.LicenceRegistered;
                if (Activated) return messages.LicenceActivated;
                return TrialDays > 0 ? string.Format(messages.LicenceTrialFormat, TrialDays) : messages.LicenceExpired;
            }
        }
    }

    /// <summary>
    /// The frame of the about and trial forms: logo, product name, the given lines, links and a row
    /// of buttons.
    /// </summary>
    public class RegistratorForm : Form
    {
        protected readonly RegistratorInfo info;
        private readonly FlowLayoutPanel body = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(12) };
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 42, Padding = new Padding(6) };

        protected RegistratorForm(RegistratorInfo info, string caption)
        {
            this.info = info;
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(DPIUtils.GetSizeFromDpiInt(440), DPIUtils.GetSizeFromDpiInt(300));
            Controls.Add(body);
            Controls.Add(buttons);
            body.Controls.Add(new PictureBox { Image = info.Logo ?? DPIImages.logo, SizeMode = PictureBoxSizeMode.AutoSize });
            AddLine(info.ProductName).Font = new Font(Font, FontStyle.Bold);
        }

        protected Label AddLine(string text)
        {
            Label label = new Label { Text = text, AutoSize = true, MaximumSize = new Size(ClientSize.Width - 30, 0) };
            body.Controls.Add(label);
            return label;
        }

        /// <summary>A link opening target with the program the system has for it (browser, mail, help).</summary>
        protected void AddLink(string text, string target)
        {
            LinkLabel link = new LinkLabel { Text = text, AutoSize = true };
            link.LinkClicked += delegate { Process.Start(target); };
            body.Controls.Add(link);
        }

        protected void AddControl(Control control)
        {
            body.Controls.Add(control);
        }

        /// <summary>Buttons line up from the right in the order they are added.</summary>
        protected Button AddButton(string text, DialogResult result)
        {
            Button button = new Button { Text = text, DialogResult = result, AutoSize = true };
            buttons.Controls.Add(button);
            return button;
        }

        protected void CenterIn(Rectangle area)
        {
            StartPosition = FormStartPosition.Manual;
            Location = new Point(area.Left + (area.Width - Width) / 2, area.Top + (area.Height - Height) / 2);
        }
    }

    /// <summary>The about form: product, version, licence state and the product's links.</summary>
    public class aboutForm : RegistratorForm
    {
        public aboutForm(RegistratorInfo info)
            : base(info, string.Format(messages.AboutCaptionFormat, info.ProductName))
        {
            AddLine(string.Format(messages.VersionFormat, info.Version));
            AddLine(info.LicenceState);
            AddLink(messages.HomePage, info.HomePage);
            if (!info.Registered && !info.Activated)
                AddLink(messages.BuyNow, info.BuyPage);
            AddLink(messages.Support, info.SupportMail);
            AddLink(messages.Help, info.HelpFile);
            AcceptButton = CancelButton = AddButton(messages.OK, DialogResult.OK);
        }

        public aboutForm(RegistratorInfo info, Control centerInControl)
            : this(info)
        {
            CenterIn(centerInControl.RectangleToScreen(centerInControl.ClientRectangle));
        }

        public aboutForm(RegistratorInfo info, Rectangle centerInExcelWindow)
            : this(info)
        {
            CenterIn(centerInExcelWindow);
        }

        /// <summary>office2013: the flat, white look of Office 2013 and later.</summary>
        public aboutForm(RegistratorInfo info, bool office2013)
            : this(info)
        {
            if (office2013)
                BackColor = Color.White;
        }
    }

    /// <summary>
    /// The trial form: licence state, the key field and the buy link. A key goes to the licensing
    /// object, and only a key it accepts closes the form with OK; Continue trial is there only
    /// while trial days are left.
    /// </summary>
    public class trialForm : RegistratorForm
    {
        private readonly TextBox keyBox = new TextBox { Name = "keyBox", Width = 300 };
        private readonly Label stateLabel;

        public trialForm(RegistratorInfo info)
            : base(info, string.Format(messages.TrialCaptionFormat, info.ProductName))
        {
            AddLine(string.Format(messages.ProductCodeFormat, info.Version));
            stateLabel = AddLine(info.LicenceState);
            AddLine(messages.LicenceKey);
            AddControl(keyBox);
            AddLink(messages.BuyNow, info.BuyPage);
            AddLink(messages.Support, info.SupportMail);
            CancelButton = AddButton(messages.Close, DialogResult.Cancel);
            if (info.TrialDays > 0)
                AddButton(messages.ContinueTrial, DialogResult.OK);
            Button register = AddButton(messages.Register, DialogResult.None);
            register.Click += delegate { Register(); };
            AcceptButton = register;
        }

        private void Register()
        {
            if (info.Thread != null && info.Thread.Method4(keyBox.Text.Trim()))
                DialogResult = DialogResult.OK;
            else
                stateLabel.Text = messages.KeyRefused;
        }
    }

    /// <summary>The special offer shown to users on trial.</summary>
    public static class specialOffer
    {
        public static void Execute()
        {
            Messages.ShowInformation(messages.SpecialOffer, messages.SpecialOfferCaption);
        }
    }
}
