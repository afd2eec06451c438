using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Galmevo.SPUground.Forms;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Entities;

namespace Galmevo.SPUground.Exports.DXF
{
	public static class SPDxfWriter
	{
		public enum DxfExportFormat { }
		public enum SurfaceExportMode { }

		public static void WriteDXF(string fileName, List<SPEntity> entities, DxfExportFormat format, SurfaceExportMode surfaceMode, out int numItems) { throw new NotImplementedException(); }
	}

	public class frmDXFExportOptions : Form
	{
		public static bool Execute(IWin32Window owner, out ItemSelection itemSel, out SPDxfWriter.DxfExportFormat format, out SPDxfWriter.SurfaceExportMode surfaceMode) { throw new NotImplementedException(); }
	}
}

namespace Galmevo.SPUground.Exports.Excel
{
	public enum ExcelExportFormat { }

	public static class ExcelExport
	{
		public static void ExportQuantities(string fileName, SPUGBlast blast, ItemSelection itemSel, ExcelExportFormat format) { throw new NotImplementedException(); }
	}

	public class frmExcelExportOptions : Form
	{
		public static bool Execute(IWin32Window owner, out ItemSelection itemSel, out ExcelExportFormat format, string unknownNullArgument, string itemsName, ItemSelection defaultSelection) { throw new NotImplementedException(); }
	}
}

namespace Galmevo.SPUground.Exports.Text
{
	// The holes, all or the selected ones, as the text the text import reads.
	public class frmTextExportDialog : Form
	{
		public static void Execute(IWin32Window owner, SPUGBlast blast)
		{
			if (!frmAllOrSelectedDlg.Execute(owner, out bool all, "Export text", "holes", blast.SelectionCount > 0)) return;
			using (var save = new SaveFileDialog { Filter = Galmevo.Utils.Utilities.BuildFilterAllFiles("Text", "*.csv", "*.txt"), DefaultExt = "csv" })
				if (save.ShowDialog(owner) == DialogResult.OK)
					Imports.HoleText.Write(save.FileName, all ? blast.Holes() : blast.Selected().OfType<SPUGHole>());
		}
	}
}

namespace Galmevo.SPUground.Exports.Quantities
{
	public class frmQuantitiesCalculation : Form
	{
		public IDataViewer DataViewer { get { throw new NotImplementedException(); } }
		public SPUGBlast DataOwner { set { throw new NotImplementedException(); } }
	}
}
