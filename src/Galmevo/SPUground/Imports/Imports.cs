using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calnoza.WinForms;
using Galmevo.SHOTPlusUG.Forms;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Entities;
using Galmevo.Utils;

namespace Galmevo.SPUground.Imports
{
	public class SPSurpacFiles
	{
		public bool ImportDTMFile(string path, SPUGBlast blast, out string results) { throw new NotImplementedException(); }
		public bool ImportFile(string path, SPUGBlast blast, out string results) { throw new NotImplementedException(); }
	}

	// Holes as comma-separated text with a header row (the fields below): the text import and export, and the SPT transfer file.
	public static class HoleText
	{
		public static readonly string[] Fields = { "ID", "Ring", "CollarX", "CollarY", "CollarZ", "ToeX", "ToeY", "ToeZ", "Diameter" };

		public static void Write(string path, IEnumerable<SPUGHole> holes)
		{
			File.WriteAllLines(path, new[] { string.Join(",", Fields) }.Concat(holes.Select(h => string.Join(",", new object[] { h.ID, h.Ring, h.Coords.X, h.Coords.Y, h.Coords.Z, h.ToePt.X, h.ToePt.Y, h.ToePt.Z, h.Diameter }.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))))));
		}

		// The rows of a text file split at commas, tabs or semicolons; the first is the header.
		public static List<string[]> Rows(string path) { return File.ReadAllLines(path).Where(l => l.Trim() != "").Select(l => l.Split(',', '\t', ';').Select(v => v.Trim()).ToArray()).ToList(); }

		// The holes of the rows after the header, each field from its column (-1: none); a number that cannot be read fails the
		// import with its message (null).
		public static List<SPUGHole> Holes(List<string[]> rows, int[] columns)
		{
			Func<string[], int, string> text = (row, field) => columns[field] < 0 || columns[field] >= row.Length ? "" : row[columns[field]];
			Func<string[], int, double> number = (row, field) => text(row, field) == "" ? 0 : double.Parse(text(row, field), CultureInfo.InvariantCulture);
			try { return rows.Skip(1).Select(r => new SPUGHole { ID = text(r, 0), Ring = text(r, 1), Coords = new T3DVector(number(r, 2), number(r, 3), number(r, 4)), ToePt = new T3DVector(number(r, 5), number(r, 6), number(r, 7)), Diameter = number(r, 8) }).ToList(); }
			catch (FormatException ex)
			{
				MessageBoxEnh.Show(ex.Message);
				return null;
			}
		}

		// The column of each field: the header's column of the same name.
		public static int[] Columns(string[] header) { return Fields.Select(f => Array.FindIndex(header, h => string.Equals(h, f, StringComparison.OrdinalIgnoreCase))).ToArray(); }
	}

	public static class SptInterface
	{
		public const string SPU2SPT_EXTENSION_FILTER = "*.spx";
		public const string SPU2SPT_EXTENSION = "spx";

		public static void ImportSPTHoles(string path, SPUGBlast blast)
		{
			List<string[]> rows = HoleText.Rows(path);
			List<SPUGHole> holes = HoleText.Holes(rows, HoleText.Columns(rows.FirstOrDefault() ?? new string[0]));
			if (holes == null) return;
			blast.Add("Import SPT holes", holes.ToArray());
			blast.RefreshViews();
		}

		public static void ExportSPUHoles(string path, IEnumerable<SPUGHole> holes) { HoleText.Write(path, holes); }
	}

	public class frmImportSurpacHoles : Form
	{
		public static bool Execute(IWin32Window owner, SPUGBlast blast) { throw new NotImplementedException(); }
	}

	public class frmSurpacImportDialog : Form
	{
		public static bool Execute(IWin32Window owner, SPUGBlast blast, out bool zoomExtent) { throw new NotImplementedException(); }
	}

	// A delimited text file with a header row: each field takes a column (matched by name at first), and the rows become holes
	// or, as string points, the points of strings (a string for each run of rows with the same ID).
	public class frmTextImportDialog : AppDialogBase
	{
		private readonly ComboBox[] _Columns = new ComboBox[HoleText.Fields.Length];
		private readonly CheckBox _Points = new CheckBox { Name = "chkPoints", Text = "String points (collar X, Y, Z)", AutoSize = true };

		private frmTextImportDialog(string[] header) : base("Import text", 320, 320)
		{
			var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(6) };
			int[] columns = HoleText.Columns(header);
			for (int i = 0; i < _Columns.Length; i++)
			{
				table.Controls.Add(new Label { Text = HoleText.Fields[i], AutoSize = true, Anchor = AnchorStyles.Left });
				table.Controls.Add(_Columns[i] = new ComboBox { Name = "cbo" + HoleText.Fields[i], DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 });
				_Columns[i].Items.Add("(none)");
				_Columns[i].Items.AddRange(header);
				_Columns[i].SelectedIndex = columns[i] + 1;
			}
			table.Controls.Add(_Points);
			Controls.Add(table);
			CancelButton = AddButton("btnCancel", "Cancel", DialogResult.Cancel);
			AcceptButton = AddButton("btnOK", "OK", DialogResult.OK);
		}

		public static bool Execute(IWin32Window owner, SPUGBlast blast)
		{
			using (var open = new OpenFileDialog { Filter = Utilities.BuildFilterAllFiles("Text", "*.csv", "*.txt") })
			{
				if (open.ShowDialog(owner) != DialogResult.OK) return false;
				List<string[]> rows = HoleText.Rows(open.FileName);
				using (var dlg = new frmTextImportDialog(rows.FirstOrDefault() ?? new string[0]))
				{
					if (dlg.ShowDialog(owner) != DialogResult.OK) return false;
					List<SPUGHole> holes = HoleText.Holes(rows, dlg._Columns.Select(c => c.SelectedIndex - 1).ToArray());
					if (holes == null) return false;
					blast.Add("Import text", !dlg._Points.Checked ? holes.ToArray<SPEntity>() : holes.Where((h, i) => i == 0 || h.ID != holes[i - 1].ID).Select(h => new PolylineClass { Vertices = holes.SkipWhile(p => p != h).TakeWhile(p => p.ID == h.ID).Select(p => p.Coords).ToList() }).ToArray<SPEntity>());
					blast.RefreshViews();
					return true;
				}
			}
		}
	}
}

namespace Galmevo.SPUground.Imports.DXF
{
	public static class SPDxfReader
	{
		public delegate bool DxfPointFilter(T3DVector point);

		public static void ReadDXF(string fileName, SPUGBlast blast, bool createBoundary, bool useClosestPoint, DxfPointFilter filter, out int entCount, out int pointCount, out int failCount, double scale) { throw new NotImplementedException(); }
	}

	public static class SPnetDxfReader
	{
		public static void ReadDXF(string fileName, SPUGBlast blast, bool createBoundary, bool useClosestPoint, SPDxfReader.DxfPointFilter filter, out int entCount, out int pointCount, out int failCount, out string message, double scale) { throw new NotImplementedException(); }
	}

	public class frmDXFImportOptions : Form
	{
		public static bool Execute(IWin32Window owner, out bool useLegacyReader, out double minDistBetweenPoints, out bool createBoundary, out bool useClosestPoint) { throw new NotImplementedException(); }
	}
}
