using System;
using System.Windows.Forms;

namespace Galmevo.RMLibrary.Forms
{
	public class frmProductAvailableDlg : Form
	{
		[Flags]
		public enum ShowTypes { RingMap = 1, StripMap = 2, PyroDisplay = 4 }

		public static bool Execute(IWin32Window owner, PickLists pickLists, ShowTypes allowed) { throw new NotImplementedException(); }
	}
}
