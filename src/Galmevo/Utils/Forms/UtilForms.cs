using System;
using System.Windows.Forms;

namespace Galmevo.Utils.Forms
{
	public class frmProtectionDlg : Form
	{
		public string ProductID { set { throw new NotImplementedException(); } }
		public string[] SearchIDs { set { throw new NotImplementedException(); } }
		public string TrialProductID { set { throw new NotImplementedException(); } }
		public void ShowStatus() { throw new NotImplementedException(); }
	}

	public class frmTranslationCheck : Form
	{
		public static void Execute(IWin32Window owner) { throw new NotImplementedException(); }
	}
}
