/*
 * Renders the 3D view into A4 page images and shows them in the DevExpress print preview.
 * BlastPrintManager adds itself to the printing system's links, and frmRingPrinting.Execute takes
 * the last one added. Preview lets the user edit the options and applies the orientation, then
 * builds the pages through a callback that calls Page once for each ring. Page swaps in the
 * viewport to print, captures it and restores the one on screen.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using Galmevo.EVLibrary;
using Galmevo.SHOTPlusUG.Forms;
using Galmevo.SPUground.Classes;

namespace Galmevo.SPUground.Printing
{
	// A page is the view at a scale on A4 (190 x 277 mm printable) under its title, with afterRender; it is the system's link.
	public class BlastPrintManager
	{
		private const float PIXELS_PER_MM = 4, TITLE_MM = 10;
		private readonly PrintingSystem _Ps;
		private readonly EVOpenGLControl _View;
		private readonly EventHandler _AfterRender;
		private readonly string _Title;

		public BlastPrintManager(PrintingSystem ps, SPUGBlast blast, EVOpenGLControl view, EventHandler afterRender, string title)
		{
			_Ps = ps;
			_View = view;
			_AfterRender = afterRender;
			_Title = title;
			ps.Links.Add(this);
		}

		// The view as it is (or in the state given), titled with the name.
		public Image Page(EVOpenGLControlState state, double scale, string name)
		{
			bool landscape = _Ps.PageSettings.Landscape;
			var page = new Bitmap((int)((landscape ? 277 : 190) * PIXELS_PER_MM), (int)((landscape ? 190 : 277) * PIXELS_PER_MM));
			// A clone of the viewport on screen: it is the default state to print and what is put
			// back afterwards.
			EVOpenGLControlState shown = _View.Viewport.Clone();
			_View.Viewport.AssignData(state ?? shown);
			// ViewSize is the printable height below the title in mm, times the scale, over 1000:
			// portrait at 1:500 gives (277 - 10) * 500 / 1000 = 133.5.
			_View.Viewport.ViewSize = (float)((page.Height / PIXELS_PER_MM - TITLE_MM) * scale / 1000);
			// afterRender is hooked only for this one capture and unhooked before the method
			// returns.
			_View.AfterRender += _AfterRender;
			_View.Refresh();
			using (Bitmap image = _View.Capture())
			using (Graphics g = Graphics.FromImage(page))
			using (var font = new Font(FontFamily.GenericSansSerif, 5 * PIXELS_PER_MM, GraphicsUnit.Pixel))
			{
				// The capture fills the height under the 40-pixel title band and keeps its aspect
				// ratio, centred across the page.
				float top = TITLE_MM * PIXELS_PER_MM, height = page.Height - top, width = image.Width * height / image.Height;
				g.Clear(Color.White);
				g.DrawImage(image, (page.Width - width) / 2, top, width, height);
				g.DrawString(_Title + " " + name + "  1:" + scale, font, Brushes.Black, 0, 0);
			}
			_View.AfterRender -= _AfterRender;
			_View.Viewport.AssignData(shown);
			_View.Refresh();
			return page;
		}

		// Previews the pages made with the options (orientation, scale, rings).
		public void Preview<T>(IWin32Window owner, string caption, T options, Func<T, Image[]> pages) where T : PrintOptions
		{
			options.Landscape = _Ps.PageSettings.Landscape;
			if (!frmPropertyGrid.Execute(owner, caption, new object[] { options }, false)) return;
			// Orientation goes into the page settings before the pages are built, since Page reads
			// it from there to size each image.
			_Ps.PageSettings.Landscape = options.Landscape;
			_Ps.Pages.Clear();
			_Ps.Pages.AddRange(pages(options));
			_Ps.PreviewDialog(owner);
		}
	}

	public class PrintOptions
	{
		public static Size OpenGlControlSize { get; set; }
		public bool Landscape { get; set; }
		public double Scale { get; set; } = 500;
	}

	public class RingPrintOptions : PrintOptions { public string Rings { get; set; } }

	// One page per ring named in the options, each from the ring's saved view.
	public class frmRingPrinting : Form
	{
		public static void Execute(IWin32Window owner, PrintingSystem ps, SPUGBlast blast, string title, Size controlSize)
		{
			BlastPrintManager manager = ps.Links.OfType<BlastPrintManager>().Last();
			// Pages follow the ring manager's order, not the typed list; names are trimmed, a name
			// with no ring gives no page, and a name typed twice still gives one page.
			manager.Preview(owner, "Print rings", new RingPrintOptions { Rings = string.Join(",", blast.RingManager.Rings.Select(r => r.Name)) }, o =>
				blast.RingManager.Rings.Where(r => o.Rings.Split(',').Select(n => n.Trim()).Contains(r.Name)).Select(r => manager.Page(r.GetRingView(0), o.Scale, r.Name)).ToArray());
		}
	}
}
