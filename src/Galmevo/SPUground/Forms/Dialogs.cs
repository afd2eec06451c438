using System;
using System.Windows.Forms;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Controls;
using Galmevo.SPUground.Printing;

namespace Galmevo.SPUground.Forms
{
	public delegate void FindHoleCallback(string criteria, bool wildcardsAllowed, int numMatches, int? matchIndex);

	public class frmAllOrSelectedDlg : Form
	{
		public static bool Execute(IWin32Window owner, out bool allHoles, string caption, string itemName, bool b) { throw new NotImplementedException(); }
	}

	public class frmBlastOutcomesDlg : Form
	{
		public static void Execute(IWin32Window owner, SPUGBlast blast) { throw new NotImplementedException(); }
	}

	public class frmEditCostSchema : Form
	{
		public static bool Execute(IWin32Window owner) { throw new NotImplementedException(); }
	}

	public class frmEnterTimeWindow : Form
	{
		public static bool Execute(IWin32Window owner, out double startValue, out double endValue) { throw new NotImplementedException(); }
	}

	public class frmProcessIsolatedData : Form
	{
		public static bool Execute(IWin32Window owner, EVOpenGLControl view, SPUGBlast blast) { throw new NotImplementedException(); }
	}

	public class frmScalePrintingDlg : Form
	{
		public static void Execute(IWin32Window owner, BlastPrintManager printManager, bool b) { throw new NotImplementedException(); }
	}

	public class frmTemplateList : Form
	{
		public static void Execute(IWin32Window owner, string extension) { throw new NotImplementedException(); }
	}

	public class frmFindHoleByIDDlg : Form
	{
		public void Show(IWin32Window owner, SPUGBlast blast, FindHoleCallback callback, Tuple<string, bool> defaultFindArgs) { throw new NotImplementedException(); }
	}

	public class frmFindHoleByEBSInitIDDlg : Form
	{
		public void Show(IWin32Window owner, SPUGBlast blast, FindHoleMode mode, FindHoleCallback callback, Tuple<string, bool> defaultFindArgs) { throw new NotImplementedException(); }
	}

	public class frmHoleTableView : Form, IDataViewer
	{
	}

	public class frmLayoutViewWindow : Form, IDataViewer
	{
		public EVOpenGLControl _ParentWindow { set { throw new NotImplementedException(); } }
		public SPUGBlast Blast { set { throw new NotImplementedException(); } }
		public ucISPalette Palette { set { throw new NotImplementedException(); } }
	}

	public class frmSingleHoleView : Form
	{
		public IDataViewer DataViewer { get { throw new NotImplementedException(); } }
		public SPUGBlast DataOwner { set { throw new NotImplementedException(); } }
	}

	public class frmTimingOverlap : Form
	{
		public IDataViewer DataViewer { get { throw new NotImplementedException(); } }
		public SPUGBlast DataOwner { set { throw new NotImplementedException(); } }
	}

	public class TimingOverviewWindow : Form
	{
		public IDataViewer DataViewer { get { throw new NotImplementedException(); } }
		public SPUGBlast DataOwner { set { throw new NotImplementedException(); } }
	}

	public class frmVisualiseTiming : Form
	{
		public EVOpenGLControl _ParentWindow { set { throw new NotImplementedException(); } }
		public IDataViewer Viewer { get { throw new NotImplementedException(); } }
		public SPUGBlast DataOwner { set { throw new NotImplementedException(); } }
		public void InitialiseView() { throw new NotImplementedException(); }
		public void ZoomAll() { throw new NotImplementedException(); }
		public void InvalidateView() { throw new NotImplementedException(); }
	}
}
