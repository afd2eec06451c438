using System;
using System.Windows.Forms;
using Galmevo.SPUground.Classes;

namespace Galmevo.SPReporting.Forms
{
	public class frmSelectReportDlg : Form
	{
		public static void Execute(IWin32Window owner, SPUGBlast blast) { throw new NotImplementedException(); }
	}
}
