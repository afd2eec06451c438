using System;
using System.Windows.Forms;

namespace Galmevo.SHOTPlusUG.Forms
{
	public class frmAbout : Form
	{
		public static void Execute(out bool closeApplication, IWin32Window owner) { throw new NotImplementedException(); }
	}

	public class frmEditProjectHeader : Form
	{
		public static bool Execute(IWin32Window owner, ref string title, ref string description, ref string author, ref string mine, ref string location, ref string customer, ref string comment, out string templateFile, bool b1, bool b2) { throw new NotImplementedException(); }
	}

	public class frmProductKeyMgr : Form
	{
		public static void Execute(IWin32Window owner) { throw new NotImplementedException(); }
	}
}
