/*
 * Lets the user pick a report, then draws the blast summary onto one page bitmap and opens it in a
 * DevExpress print preview. The page holds the title and description, the mine and location, a
 * blank line, the quantity rows, and the main window's picture when its file exists.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galmevo.SHOTPlusUG.Forms;
using Galmevo.SPUground.Classes;

namespace Galmevo.SPReporting.Forms
{
	// The reports: the blast summary is the headers, the quantities and the main window's picture.
	public class frmSelectReportDlg : AppDialogBase
	{
		private frmSelectReportDlg() : base("Print reports", 280, 140) { }

		public static void Execute(IWin32Window owner, SPUGBlast blast)
		{
			using (var dlg = new frmSelectReportDlg())
			{
				var list = new ListBox { Name = "lstReports", Dock = DockStyle.Fill };
				list.Items.Add("Blast summary");
				list.SelectedIndex = 0;
				dlg.Controls.Add(list);
				dlg.CancelButton = dlg.AddButton("btnCancel", "Cancel", DialogResult.Cancel);
				dlg.AcceptButton = dlg.AddButton("btnPreview", "Preview", DialogResult.OK);
				// A Cancel returns before any page is drawn. The chosen entry is not read, because
				// the summary is the only one listed.
				if (dlg.ShowDialog(owner) != DialogResult.OK) return;
			}
			var page = new Bitmap(760, 1108);
			using (Graphics g = Graphics.FromImage(page))
			using (var font = new Font(FontFamily.GenericMonospace, 9))
			{
				g.Clear(Color.White);
				// Each quantity value is left-aligned in 12 characters, and numbers keep at most
				// two decimals. For example, 3.14159 becomes "3.14" followed by eight spaces.
				string text = string.Join("\n", new[] { blast.FileHeader.Title, blast.FileHeader.Description, blast.BlastHeader.Mine + "  " + blast.BlastHeader.Location, "" }.Concat(SPUground.Controls.ucQuantities.Rows(blast).Select(r => string.Join(" ", r.Select(v => string.Format("{0,-12:0.##}", v))))));
				g.DrawString(text, font, Brushes.Black, 10, 10);
				if (File.Exists(blast.MainWindowBitmapFilename))
					using (Image picture = Image.FromFile(blast.MainWindowBitmapFilename))
						g.DrawImage(picture, 10, 20 + g.MeasureString(text, font).Height, 740, 740f * picture.Height / picture.Width);
			}
			var ps = new DevExpress.XtraPrinting.PrintingSystem();
			ps.Pages.Add(page);
			ps.PreviewDialog(owner);
		}
	}
}
