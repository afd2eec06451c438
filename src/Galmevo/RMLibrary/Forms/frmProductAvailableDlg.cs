/*
 * Shows the project's products in a checked list, each ticked by its Available flag. On OK the
 * ticks are written back to the same pick lists, and Cancel leaves them unchanged.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Galmevo.SHOTPlusUG.Forms;

namespace Galmevo.RMLibrary.Forms
{
	// The products the project may use, checked; detonators are listed only with the pyrotechnics display.
	public class frmProductAvailableDlg : AppDialogBase
	{
		[Flags]
		public enum ShowTypes { RingMap = 1, StripMap = 2, PyroDisplay = 4 }

		private frmProductAvailableDlg() : base("Resource availability", 260, 220) { }

		public static bool Execute(IWin32Window owner, PickLists pickLists, ShowTypes allowed)
		{
			using (var dlg = new frmProductAvailableDlg())
			{
				var list = new CheckedListBox { Name = "lstProducts", Dock = DockStyle.Fill, CheckOnClick = true };
				// Detonators are left out unless PyroDisplay is among the allowed flags, so
				// RingMap or StripMap alone never lists them.
				foreach (RMProduct p in pickLists.Products.Where(p => p.Kind != "Detonator" || (allowed & ShowTypes.PyroDisplay) != 0))
					list.Items.Add(p.Name, p.Available);
				dlg.Controls.Add(list);
				dlg.AddOKCancel();
				if (dlg.ShowDialog(owner) != DialogResult.OK) return false;
				// Detonators left out of the list keep their Available flag as it was.
				for (int i = 0; i < list.Items.Count; i++)
					pickLists.Products.Find(p => p.Name == (string)list.Items[i]).Available = list.GetItemChecked(i);
				return true;
			}
		}
	}
}
