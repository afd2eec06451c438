using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Classes;

namespace Galmevo.SPUground.Printing
{
	public class BlastPrintManager
	{
		public BlastPrintManager(PrintingSystem ps, SPUGBlast blast, EVOpenGLControl view, EventHandler afterRender, string title) { throw new NotImplementedException(); }
	}

	public static class PrintOptions
	{
		private static Size _OpenGlControlSize;

		public static Size OpenGlControlSize { set { _OpenGlControlSize = value; } }
	}

	public class frmRingPrinting : Form
	{
		public static void Execute(IWin32Window owner, PrintingSystem ps, SPUGBlast blast, string title, Size controlSize) { throw new NotImplementedException(); }
	}
}
