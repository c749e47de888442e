/*
 * Declares the components an add-in module reads to build its interface: ribbon tabs, groups and
 * buttons nested through their Controls collections, and command bars holding buttons and popups.
 * Each constructor adds the component to the given container, which is how OBDELIXAddinModule
 * later finds components by type; the nesting in Controls decides where a child appears. Buttons
 * hold the click events that the module's ribbon callbacks and the host's command bar buttons pass
 * on.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Core;
using ObroVik.Extensions;

namespace ObroVik.MSO {
	[Flags]
	public enum OBDELIXOfficeHostApp { ohaExcel = 1 }
	[Flags]
	public enum OBDELIXRibbons { msrExcelWorkbook = 1, adxrbExcelWorkbook = msrExcelWorkbook }
	public enum OBDELIXRibbonXControlSize { Regular, Large }
	/// <summary>
	/// Cast straight to MsoButtonStyle in Attach, so its values must match that enum's.
	/// </summary>
	public enum OBDELIXMsoButtonStyle { obdelixMsoButtonAutomatic = 0 }

	/// <summary>The control a ribbon callback is about.</summary>
	public interface IRibbonControl { }

	public delegate void OBDELIXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
	public delegate void OBDELIXClick_EventHandler(object sender);

	/// <summary>
	/// Passed to OnClick handlers by OnAction; it carries no data.
	/// </summary>
	internal class OBDELIXRibbonControlInfo : IRibbonControl { }

	/// <summary>A ribbon tab, group or button: what the module writes into the ribbon XML.</summary>
	public class OBDELIXRibbonComponent : Component {
		private readonly Collection<OBDELIXRibbonComponent> controls = new Collection<OBDELIXRibbonComponent>();

		public OBDELIXRibbonComponent(IContainer container) {
			// With a null container the component is never found by type; a button reached only
			// through its parent's Controls still appears in the ribbon, but OnAction and
			// GetEnabled can't find it, so its clicks are ignored and it shows as enabled.
			if (container != null)
				container.Add(this);
		}

		public string Id { get; set; }
		public string Caption { get; set; }
		public OBDELIXRibbons Ribbons { get; set; }
		public bool Shared { get; set; }
		public Image Glyph { get; set; }
		public Color ImageTransparentColor { get; set; }

		public Collection<OBDELIXRibbonComponent> Controls {
			get { return controls; }
		}
	}

	public class OBDELIXRibbonTab : OBDELIXRibbonComponent {
		public OBDELIXRibbonTab(IContainer container) : base(container) { }
	}

	public class OBDELIXRibbonGroup : OBDELIXRibbonComponent {
		public OBDELIXRibbonGroup(IContainer container) : base(container) { }
	}

	public class OBDELIXRibbonButton : OBDELIXRibbonComponent {
		public OBDELIXRibbonButton(IContainer container) : base(container) {
			// Starts true, so a new button can be clicked until a handler turns it off.
			Enabled = true;
		}

		public event OBDELIXRibbonOnAction_EventHandler OnClick;

		public OBDELIXRibbonXControlSize Size { get; set; }
		public string ScreenTip { get; set; }
		public string SuperTip { get; set; }
		/// <summary>Read by the host through the module's GetEnabled callback.</summary>
		public bool Enabled { get; set; }
		public bool Pressed { get; set; }

		internal void DoClick(IRibbonControl control) {
			// Pressed is passed as stored; nothing here toggles it.
			if (OnClick != null)
				OnClick(this, control, Pressed);
		}
	}

	/// <summary>A command bar control (button or popup) that the module creates on the host's bars.</summary>
	public class OBDELIXCommandBarControl : Component {
		public OBDELIXCommandBarControl(IContainer container) {
			if (container != null)
				container.Add(this);
		}

		public string Caption { get; set; }
		public string ControlTag { get; set; }
		public int UpdateCounter { get; set; }
	}

	public class OBDELIXCommandBarPopup : OBDELIXCommandBarControl {
		private readonly Collection<OBDELIXCommandBarControl> controls = new Collection<OBDELIXCommandBarControl>();

		public OBDELIXCommandBarPopup(IContainer container) : base(container) { }

		public Collection<OBDELIXCommandBarControl> Controls {
			get { return controls; }
		}
	}

	public class OBDELIXCommandBarButton : OBDELIXCommandBarControl {
		public OBDELIXCommandBarButton(IContainer container) : base(container) { }

		public event OBDELIXClick_EventHandler Click;

		public bool BeginGroup { get; set; }
		public ImageList ImageList { get; set; }
		public int Image { get; set; }
		public Color ImageTransparentColor { get; set; }
		public OBDELIXMsoButtonStyle Style { get; set; }
		public string TooltipText { get; set; }

		/// <summary>Ties the button to the host's button: its clicks come here.</summary>
		internal void Attach(CommandBarButton button) {
			button.Style = (MsoButtonStyle)Style;
			// Each call adds another handler, so attaching twice to one host button raises Click
			// twice. A handler's exception is logged, and CancelDefault is left as the host set
			// it.
			button.Click += delegate(CommandBarButton Ctrl, ref bool CancelDefault) {
				try {
					if (Click != null)
						Click(this);
				}
				catch (Exception err) {
					Log.AddException(err.Message, "OBDELIXCommandBarButton.Click " + Caption + "\n" + err.StackTrace);
				}
			};
		}
	}

	/// <summary>A command bar of the host: a new one named CommandBarName, or the existing bar of that name.</summary>
	public class OBDELIXCommandBar : Component {
		private readonly Collection<OBDELIXCommandBarControl> controls = new Collection<OBDELIXCommandBarControl>();

		public OBDELIXCommandBar(IContainer container) {
			if (container != null)
				container.Add(this);
		}

		public string CommandBarName { get; set; }
		public string CommandBarTag { get; set; }
		public OBDELIXOfficeHostApp SupportedApps { get; set; }
		public int UpdateCounter { get; set; }

		public Collection<OBDELIXCommandBarControl> Controls {
			get { return controls; }
		}
	}
}
