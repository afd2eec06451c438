/*
 * Writes the project's entities to an ASCII DXF file and the holes' charge quantities to CSV or an
 * NPOI workbook, and shows the option dialogs and file prompts that supply their arguments. The
 * DXF writer builds the whole file in memory through small appending helpers and writes it once at
 * the end. The quantities export builds its table of rows once, then writes it either as
 * comma-separated text or as sheet cells. The option forms edit a plain options object in a
 * property grid and copy its properties to their out parameters, so callers must check the
 * returned flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Galmevo.SHOTPlusUG.Forms;
using Galmevo.SPUground.Forms;
using Galmevo.Utils;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Entities;

namespace Galmevo.SPUground.Exports.DXF
{
	// An ASCII DXF of the items: holes as lines, polylines (or LINEs), triangles as 3DFACEs (or polylines), points, circles, texts.
	public static class SPDxfWriter
	{
		public enum DxfExportFormat { Polylines, Lines }
		public enum SurfaceExportMode { Faces, Polylines }

		/// <summary>
		/// Writes only an ENTITIES section, with every entity on layer "0" and numbers in invariant
		/// culture. numItems counts entities handled, not DXF records: a polygon written as four
		/// LINEs counts once, and an entity that matches no branch is skipped without being
		/// counted.
		/// </summary>
		public static void WriteDXF(string fileName, List<SPEntity> entities, DxfExportFormat format, SurfaceExportMode surfaceMode, out int numItems)
		{
			var w = new StringBuilder("0\nSECTION\n2\nENTITIES\n");
			// Each group takes two lines, the code and then its value.
			Action<int, object> g = (code, value) => w.Append(code).Append('\n').Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append('\n');
			// A point takes three codes ten apart: at(10, p) writes X at 10, Y at 20 and Z at 30.
			Action<int, T3DVector> at = (code, p) => { g(code, p.X); g(code + 10, p.Y); g(code + 20, p.Z); };
			Action<string> start = type => { g(0, type); g(8, "0"); };
			Action<T3DVector, T3DVector> line = (a, b) => { start("LINE"); at(10, a); at(11, b); };
			numItems = 0;
			foreach (SPEntity e in entities)
			{
				// Polylines take the first three branches. In Faces mode a three-point polygon
				// becomes a 3DFACE whatever the format, and its fourth corner repeats the third
				// (Math.Min(i, 2)). In Lines format each segment becomes a LINE, and a polygon
				// gets one more segment that closes back on its first point, so four points give
				// 0-1, 1-2, 2-3 and 3-0, while an open polyline gets only the first three.
				var poly = e as PolylineClass;
				List<T3DVector> points = e.Points().ToList();
				// Otherwise a polyline becomes a POLYLINE: 66=1 says that vertices follow, flag 70
				// is 8 for a 3D polyline plus 1 when it is closed, each VERTEX carries flag 32,
				// and SEQEND ends the run. Any other entity with exactly two points becomes a
				// single LINE.
				if (poly != null && poly.Type == PolylineClassType.Polygon && points.Count == 3 && surfaceMode == SurfaceExportMode.Faces) { start("3DFACE"); for (int i = 0; i < 4; i++) at(10 + i, points[Math.Min(i, 2)]); }
				else if (poly != null && format == DxfExportFormat.Lines) for (int i = 1; i < points.Count + (poly.Type == PolylineClassType.Polygon ? 1 : 0); i++) line(points[i - 1], points[i % points.Count]);
				else if (poly != null) { start("POLYLINE"); g(66, 1); g(70, poly.Type == PolylineClassType.Polygon ? 9 : 8); points.ForEach(p => { start("VERTEX"); at(10, p); g(70, 32); }); start("SEQEND"); }
				else if (e is TextClass t) { start("TEXT"); at(10, t.Position); g(40, t.Height); g(1, t.Text); }
				else if (e is CircleClass c) { start("CIRCLE"); at(10, c.Centre); g(40, c.Radius); }
				else if (e is PointClass pt) { start("POINT"); at(10, pt.Position); }
				else if (points.Count == 2) line(points[0], points[1]);
				else continue;
				numItems++;
			}
			// ENDSEC closes the section and EOF the file; the text is written in one go and
			// replaces any existing file.
			g(0, "ENDSEC");
			g(0, "EOF");
			File.WriteAllText(fileName, w.ToString());
		}
	}

	/// <summary>
	/// Edited in a property grid. Items starts at All, and Format and Surfaces start at Polylines
	/// and Faces, the first members of their enums.
	/// </summary>
	public class DxfExportOptions
	{
		public ItemSelection Items { get; set; } = ItemSelection.All;
		public SPDxfWriter.DxfExportFormat Format { get; set; }
		public SPDxfWriter.SurfaceExportMode Surfaces { get; set; }
	}

	public class frmDXFExportOptions : Form
	{
		/// <summary>
		/// The out values are copied from the options object even when the grid is cancelled; only
		/// the returned flag tells the two cases apart.
		/// </summary>
		public static bool Execute(IWin32Window owner, out ItemSelection itemSel, out SPDxfWriter.DxfExportFormat format, out SPDxfWriter.SurfaceExportMode surfaceMode)
		{
			var o = new DxfExportOptions();
			bool ok = frmPropertyGrid.Execute(owner, "DXF export", new object[] { o }, false);
			itemSel = o.Items;
			format = o.Format;
			surfaceMode = o.Surfaces;
			return ok;
		}
	}
}

namespace Galmevo.SPUground.Exports.Excel
{
	/// <summary>
	/// ByFileExtension is resolved from the file name before anything is written.
	/// </summary>
	public enum ExcelExportFormat { ByFileExtension, Csv, Xls, Xlsx }

	// Each hole's ID, ring, length, diameter and each product's length and kg, as .csv, .xls or .xlsx.
	public static class ExcelExport
	{
		/// <summary>
		/// Only holes among the chosen items are exported. A ByFileExtension format is parsed from
		/// the extension, ignoring case: "q.xlsx" gives Xlsx. "q.txt" parses to nothing, which
		/// leaves format at its default value, and that falls through to CSV, as Csv itself does.
		/// </summary>
		public static void ExportQuantities(string fileName, SPUGBlast blast, ItemSelection itemSel, ExcelExportFormat format)
		{
			List<object[]> rows = QuantityRows(blast, blast.EntitiesOfType(itemSel).OfType<SPUGHole>().ToList());
			if (format == ExcelExportFormat.ByFileExtension) Enum.TryParse(Path.GetExtension(fileName).TrimStart('.'), true, out format);
			if (format != ExcelExportFormat.Xls && format != ExcelExportFormat.Xlsx)
			{
				// Cells are joined by commas, each value in invariant culture.
				File.WriteAllLines(fileName, rows.Select(r => string.Join(",", r.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))));
				return;
			}
			// Xls takes the older binary HSSF workbook and Xlsx the XSSF one.
			NPOI.SS.UserModel.IWorkbook book = format == ExcelExportFormat.Xls ? (NPOI.SS.UserModel.IWorkbook)new NPOI.HSSF.UserModel.HSSFWorkbook() : new NPOI.XSSF.UserModel.XSSFWorkbook();
			NPOI.SS.UserModel.ISheet sheet = book.CreateSheet("Quantities");
			for (int i = 0; i < rows.Count; i++)
			{
				NPOI.SS.UserModel.IRow row = sheet.CreateRow(i);
				// Cells holding doubles become numeric cells; everything else, headers included,
				// becomes text.
				for (int j = 0; j < rows[i].Length; j++)
					if (rows[i][j] is double d) row.CreateCell(j).SetCellValue(d);
					else row.CreateCell(j).SetCellValue(Convert.ToString(rows[i][j]));
			}
			// File.Create replaces any existing file before the workbook is streamed into it.
			using (var file = File.Create(fileName))
				book.Write(file);
		}

		// The header, then a row per hole.
		public static List<object[]> QuantityRows(SPUGBlast blast, List<SPUGHole> holes)
		{
			// The product columns are the distinct products charged in any of the holes, in order
			// of first appearance. Every row therefore has the same width: four fixed cells plus
			// two per product.
			List<string> products = holes.SelectMany(h => h.Charges).Select(c => c.Product).Distinct().ToList();
			var rows = new List<object[]> { new object[] { "ID", "Ring", "Length", "Diameter" }.Concat(products.SelectMany(p => new[] { p + " length", p + " kg" })).ToArray() };
			// A hole's length is the distance from its collar to its toe.
			foreach (SPUGHole h in holes)
				rows.Add(new object[] { h.ID, h.Ring, h.Coords.MagnOfDifference(h.ToePt), h.Diameter }.Concat(products.SelectMany(p =>
				{
					// A product that a hole does not carry gets length 0, and one missing from the
					// pick list gets density 0 and so 0 kg. The mass is density × 1000 × π ×
					// (diameter / 2000)² × charge length: density 1.2, diameter 102 and length 3
					// give 1200 × π × 0.051² × 3 ≈ 29.4.
					double length = h.Charges.Where(c => c.Product == p).Sum(c => c.Length), density = blast.PickLists.Products.Find(r => r.Name == p)?.Density ?? 0;
					return new object[] { length, density * 1000 * Math.PI * Math.Pow(h.Diameter / 2000, 2) * length };
				})).ToArray());
			return rows;
		}
	}

	public class ExcelExportOptions
	{
		public ItemSelection Items { get; set; }
		public ExcelExportFormat Format { get; set; }
	}

	public class frmExcelExportOptions : Form
	{
		/// <summary>
		/// Items starts at defaultSelection and Format at ByFileExtension; as with the DXF options,
		/// the outs are set even on cancel.
		/// </summary>
		public static bool Execute(IWin32Window owner, out ItemSelection itemSel, out ExcelExportFormat format, string unknownNullArgument, string itemsName, ItemSelection defaultSelection)
		{
			var o = new ExcelExportOptions { Items = defaultSelection };
			bool ok = frmPropertyGrid.Execute(owner, "Export quantities (" + itemsName + ")", new object[] { o }, false);
			itemSel = o.Items;
			format = o.Format;
			return ok;
		}
	}
}

namespace Galmevo.SPUground.Exports.Text
{
	// The holes, all or the selected ones, as the text the text import reads.
	public class frmTextExportDialog : Form
	{
		/// <summary>
		/// Nothing is written if either the all-or-selected prompt or the save dialog is cancelled.
		/// "Selected" is preselected when anything is selected, and in that case only the selected
		/// entities that are holes are written.
		/// </summary>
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
	/// <summary>
	/// A floating window hosting the quantities control.
	/// </summary>
	public class frmQuantitiesCalculation : SPFloatingWindow { public frmQuantitiesCalculation() : base("Quantities", new Controls.ucQuantities()) { } }
}
