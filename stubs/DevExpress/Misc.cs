// Stand-in for DevExpress (no registry serves it): look-and-feel values, and a printing system of page images with a preview.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace DevExpress.LookAndFeel
{
	public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }

	public class UserLookAndFeel
	{
		public static UserLookAndFeel Default { get; } = new UserLookAndFeel();
		/// <summary>
		/// Setting Style or SkinName changes no drawing in this stub, unlike DevExpress, where it
		/// restyles the controls.
		/// </summary>
		public LookAndFeelStyle Style { get; set; }
		public string SkinName { get; set; } = "";
	}

	public class DefaultLookAndFeel : Component
	{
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
		public List<object> Links { get; } = new List<object>();
		/// <summary>
		/// Pages are plain images in this stub; DevExpress builds its own page objects from the
		/// links.
		/// </summary>
		public List<Image> Pages { get; } = new List<Image>();

		// The pages one under another, Print and Close.
		public void PreviewDialog(IWin32Window owner)
		{
			using (var preview = new Form { Text = "Print preview", Size = new Size(640, 800), StartPosition = FormStartPosition.CenterParent })
			{
				var pages = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };
				foreach (Image page in Pages)
					pages.Controls.Add(new PictureBox { Image = page, SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(580, 580 * page.Height / page.Width), BorderStyle = BorderStyle.FixedSingle });
				var print = new Button { Name = "btnPrint", Text = "Print", Dock = DockStyle.Top };
				print.Click += (s, e) =>
				{
					int page = 0;
					var document = new PrintDocument();
					document.PrintPage += (o, a) =>
					{
						a.Graphics.DrawImage(Pages[page], a.MarginBounds);
						a.HasMorePages = ++page < Pages.Count;
					};
					try
					{
						document.DefaultPageSettings.Landscape = PageSettings.Landscape;
						document.Print();
					}
					catch (InvalidPrinterException ex) { MessageBox.Show(ex.Message); }
				};
				preview.Controls.Add(pages);
				preview.Controls.Add(print);
				preview.Controls.Add(new Button { Name = "btnClose", Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel });
				preview.ShowDialog(owner);
			}
		}
	}
}
