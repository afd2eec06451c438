// Stand-in for the DevExpress WinForms controls (not served by any registry): look-and-feel and printing-system values only.
using System.ComponentModel;

namespace DevExpress.LookAndFeel
{
	public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }

	public class UserLookAndFeel
	{
		public static UserLookAndFeel Default { get; } = new UserLookAndFeel();
		public LookAndFeelStyle Style { get; set; }
		public string SkinName { get; set; } = "";
	}

	public class DefaultLookAndFeel : Component
	{
		public DefaultLookAndFeel() { }
		public DefaultLookAndFeel(IContainer c) { c?.Add(this); }
		public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
	}
}

namespace DevExpress.XtraPrinting
{
	public class XtraPageSettings
	{
		public bool Landscape { get; set; }
	}

	public class PrintingSystem : Component
	{
		public PrintingSystem() { }
		public PrintingSystem(IContainer c) { c?.Add(this); }
		public XtraPageSettings PageSettings { get; } = new XtraPageSettings();
	}
}
