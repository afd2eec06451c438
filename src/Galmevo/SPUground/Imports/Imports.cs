using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calnoza.WinForms;
using Galmevo.SHOTPlusUG.Forms;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Entities;
using Galmevo.Utils;

namespace Galmevo.SPUground.Imports
{
	// Surpac .str: two header lines, then "string, Y, X, Z" records (string 0 ends a run, END the file); its .dtm: triangles of
	// the .str's points (from 1) after TRISOLATION.
	public class SPSurpacFiles
	{
		/// <summary>
		/// Consecutive records with the same string number form one string, and a 0 record or a
		/// change of number starts the next one. Numbers 1, 1, 0, 1, 2 therefore give three
		/// strings: [1, 1], [1] and [2]. The file holds Y before X, so fields 2, 1 and 3 become X,
		/// Y and Z. Reading stops at the first record whose fifth field is END.
		/// </summary>
		private static List<List<T3DVector>> Strings(string path)
		{
			var strings = new List<List<T3DVector>>();
			string last = "0";
			foreach (string[] f in File.ReadLines(path).Skip(2).Select(l => l.Split(',').Select(v => v.Trim()).ToArray()).TakeWhile(f => f.Length < 5 || f[4] != "END"))
			{
				// A blank line fails here too, since it splits into a single field.
				if (f.Length < 4) throw new FormatException("A string record needs a string number, Y, X and Z: " + string.Join(",", f));
				if (f[0] != "0" && f[0] != last) strings.Add(new List<T3DVector>());
				if (f[0] != "0") strings.Last().Add(new T3DVector(double.Parse(f[2], CultureInfo.InvariantCulture), double.Parse(f[1], CultureInfo.InvariantCulture), double.Parse(f[3], CultureInfo.InvariantCulture)));
				last = f[0];
			}
			return strings;
		}

		/// <summary>
		/// read() is fully materialised before blast.Add, so a file that fails halfway adds
		/// nothing. Format, I/O and index errors become the message in results and return false;
		/// any other exception propagates.
		/// </summary>
		private static bool Import(SPUGBlast blast, string description, Func<IEnumerable<SPEntity>> read, out string results)
		{
			try
			{
				SPEntity[] items = read().ToArray();
				blast.Add(description, items);
				blast.RefreshViews();
				results = items.Length + " items imported.";
				return true;
			}
			catch (Exception ex) when (ex is FormatException || ex is IOException || ex is IndexOutOfRangeException || ex is ArgumentOutOfRangeException)
			{
				results = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// The triangle vertices come from the .str file with the same name next to the .dtm, its
		/// strings flattened in file order and numbered from 1.
		/// </summary>
		public bool ImportDTMFile(string path, SPUGBlast blast, out string results)
		{
			return Import(blast, "Import DTM", () =>
			{
				List<T3DVector> points = Strings(Path.ChangeExtension(path, ".str")).SelectMany(p => p).ToList();
				// Only lines after the first TRISOLATION line that have at least four fields and a
				// positive integer first field are triangles. Fields 1 to 3 are point numbers, so
				// "1,4,5,6" joins the 4th, 5th and 6th points. A number past the point count
				// throws ArgumentOutOfRangeException, which fails the import. A file without
				// TRISOLATION imports no items.
				return File.ReadLines(path).SkipWhile(l => !l.StartsWith("TRISOLATION")).Skip(1).Select(l => l.Split(',')).Where(f => f.Length >= 4 && int.TryParse(f[0], out int id) && id > 0)
					.Select(f => new PolylineClass { Type = PolylineClassType.Polygon, Vertices = f.Skip(1).Take(3).Select(i => points[int.Parse(i) - 1]).ToList() });
			}, out results);
		}

		/// <summary>
		/// A string of one point becomes a point, and a longer string becomes a polyline.
		/// </summary>
		public bool ImportFile(string path, SPUGBlast blast, out string results) { return Import(blast, "Import strings", () => Strings(path).Select(p => p.Count == 1 ? new PointClass { Position = p[0] } : (SPEntity)new PolylineClass { Vertices = p }), out results); }
	}

	// Holes as comma-separated text with a header row (the fields below): the text import and export, and the SPT transfer file.
	public static class HoleText
	{
		/// <summary>
		/// The field order is the contract between the members below: Write emits the fields in
		/// this order, and Columns and Holes address them by these indexes, from 0 for ID to 8 for
		/// Diameter.
		/// </summary>
		public static readonly string[] Fields = { "ID", "Ring", "CollarX", "CollarY", "CollarZ", "ToeX", "ToeY", "ToeZ", "Diameter" };

		/// <summary>
		/// The header is exactly Fields, so Columns maps a written file straight back. Values are
		/// written in invariant culture and joined by commas as they are.
		/// </summary>
		public static void Write(string path, IEnumerable<SPUGHole> holes)
		{
			File.WriteAllLines(path, new[] { string.Join(",", Fields) }.Concat(holes.Select(h => string.Join(",", new object[] { h.ID, h.Ring, h.Coords.X, h.Coords.Y, h.Coords.Z, h.ToePt.X, h.ToePt.Y, h.ToePt.Z, h.Diameter }.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))))));
		}

		// The rows of a text file split at commas, tabs or semicolons; the first is the header.
		public static List<string[]> Rows(string path) { return File.ReadAllLines(path).Where(l => l.Trim() != "").Select(l => l.Split(',', '\t', ';').Select(v => v.Trim()).ToArray()).ToList(); }

		// The holes of the rows after the header (column -1: none); null after the message of a bad number.
		public static List<SPUGHole> Holes(List<string[]> rows, int[] columns)
		{
			// A field whose column is -1, or past the end of a short row, reads as empty text, and
			// empty text reads as the number 0. With only ID, ring and collar mapped,
			// "H1,,10,20,5" gives ID H1, an empty ring, a collar at (10, 20, 5), a toe at the
			// origin and diameter 0.
			Func<string[], int, string> text = (row, field) => columns[field] < 0 || columns[field] >= row.Length ? "" : row[columns[field]];
			Func<string[], int, double> number = (row, field) => text(row, field) == "" ? 0 : double.Parse(text(row, field), CultureInfo.InvariantCulture);
			// The first row is the header and is skipped. ToList forces the lazy parsing to run
			// inside the try, so a bad number is caught here.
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

	/// <summary>
	/// Reads and writes the SPX transfer file in the hole text layout. The two constants are the
	/// extension with and without its wildcard.
	/// </summary>
	public static class SptInterface
	{
		public const string SPU2SPT_EXTENSION_FILTER = "*.spx";
		public const string SPU2SPT_EXTENSION = "spx";

		/// <summary>
		/// The first row is the header; an empty file gives an empty header and no holes. A null
		/// from Holes has already shown its message, so the import just stops.
		/// </summary>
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

	// Surpac string files into the project, and whether to zoom to them.
	public class frmSurpacImportDialog : Form
	{
		/// <summary>
		/// zoomExtent is asked once, before anything is imported, and stays false when the file
		/// dialog is cancelled. Each file is its own import and change, and a failure shows its
		/// message while the remaining files continue. The result is true if any file was imported.
		/// </summary>
		public static bool Execute(IWin32Window owner, SPUGBlast blast, out bool zoomExtent)
		{
			zoomExtent = false;
			using (var open = new OpenFileDialog { Multiselect = true, Filter = Utilities.BuildFilterAllFiles("Surpac strings", "*.str") })
			{
				if (open.ShowDialog(owner) != DialogResult.OK) return false;
				zoomExtent = MessageBoxEnh.Show("Zoom to the imported data?", "Surpac", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
				bool imported = false;
				foreach (string file in open.FileNames)
				{
					bool ok = new SPSurpacFiles().ImportFile(file, blast, out string results);
					if (!ok) MessageBoxEnh.Show(results);
					imported |= ok;
				}
				return imported;
			}
		}
	}

	// Text with a header row: each field takes a column; rows become holes, or string points (a string per run of one ID).
	public class frmTextImportDialog : AppDialogBase
	{
		/// <summary>
		/// One combo per field, in Fields order: item 0 is "(none)" and item k+1 is header column
		/// k.
		/// </summary>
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
				// Columns gives -1 where nothing matches, so +1 preselects "(none)" there and the
				// matching header column elsewhere; duplicate header names preselect the first.
				_Columns[i].SelectedIndex = columns[i] + 1;
			}
			table.Controls.Add(_Points);
			Controls.Add(table);
			AddOKCancel();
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
					// SelectedIndex - 1 undoes the offset, turning "(none)" back into -1.
					List<SPUGHole> holes = HoleText.Holes(rows, dlg._Columns.Select(c => c.SelectedIndex - 1).ToArray());
					if (holes == null) return false;
					// In points mode, each run of consecutive rows that share an ID becomes one
					// polyline of their collars, so IDs A, A, B, A give three polylines of 2, 1
					// and 1 points.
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
	// An ASCII DXF file: the entities of its ENTITIES section, each its type and its group code / value pairs.
	public static class DxfFile
	{
		/// <summary>
		/// Lines are read in pairs, group code then value, both trimmed. A trailing unpaired line
		/// is ignored, and a non-integer code throws FormatException giving its line number counted
		/// from 1. Only pairs between an ENTITIES section and the next ENDSEC are kept. Each code 0
		/// starts an entity named by its value, and the pairs that follow belong to it, so "0
		/// POINT, 8 0, 10 1.5" yields POINT with (8, "0") and (10, "1.5").
		/// </summary>
		public static List<KeyValuePair<string, List<KeyValuePair<int, string>>>> Entities(string path)
		{
			string[] lines = File.ReadAllLines(path);
			var entities = new List<KeyValuePair<string, List<KeyValuePair<int, string>>>>();
			bool inEntities = false;
			for (int i = 0; i + 1 < lines.Length; i += 2)
			{
				if (!int.TryParse(lines[i].Trim(), out int code)) throw new FormatException("Line " + (i + 1) + " holds no group code.");
				string value = lines[i + 1].Trim();
				if (code == 0 && value == "ENDSEC") inEntities = false;
				else if (code == 2 && value == "ENTITIES" && i > 0 && lines[i - 1].Trim() == "SECTION") inEntities = true;
				else if (inEntities && code == 0) entities.Add(new KeyValuePair<string, List<KeyValuePair<int, string>>>(value, new List<KeyValuePair<int, string>>()));
				else if (inEntities && entities.Count > 0) entities.Last().Value.Add(new KeyValuePair<int, string>(code, value));
			}
			return entities;
		}
	}

	// Reads POINT, LINE, (LW)POLYLINE, 3DFACE, CIRCLE and TEXT as one undo step; boundary: the convex hull in plan.
	public static class SPDxfReader
	{
		/// <summary>
		/// Returns true to keep a point; a null filter keeps every point.
		/// </summary>
		public delegate bool DxfPointFilter(T3DVector point);

		/// <summary>
		/// Coordinates and sizes are multiplied by scale. entCount is the number of items added,
		/// boundary included; pointCount is the vertices kept by the filter; failCount is the
		/// entities of types not read. Nothing is added to the blast when no item results.
		/// </summary>
		public static void ReadDXF(string fileName, SPUGBlast blast, bool createBoundary, bool useClosestPoint, DxfPointFilter filter, out int entCount, out int pointCount, out int failCount, double scale)
		{
			var items = new List<SPEntity>();
			int points = 0, fails = 0;
			foreach (var e in DxfFile.Entities(fileName))
			{
				// A missing group reads as 0.
				Func<int, double> number = c => double.Parse(e.Value.Where(g => g.Key == c).Select(g => g.Value).FirstOrDefault() ?? "0", CultureInfo.InvariantCulture);
				// X, Y and Z sit at codes c, c + 10 and c + 20.
				Func<int, T3DVector> at = c => new T3DVector(number(c) * scale, number(c + 10) * scale, number(c + 20) * scale);
				List<T3DVector> vertices;
				switch (e.Key)
				{
					case "POINT": vertices = new List<T3DVector> { at(10) }; break;
					case "LINE": vertices = new List<T3DVector> { at(10), at(11) }; break;
					// A triangle written as a face repeats a corner, so dropping corners within
					// 1e-9 of each other leaves its three points.
					case "3DFACE": vertices = new[] { at(10), at(11), at(12), at(13) }.Distinct(new T3DVectorComparer()).ToList(); break;
					// Each group 10 is an X, and the pair right after it is taken as its Y. Group
					// 38, the elevation, gives every vertex the same Z.
					case "LWPOLYLINE": vertices = e.Value.Select((g, i) => new { g, i }).Where(x => x.g.Key == 10).Select(x => new T3DVector(double.Parse(x.g.Value, CultureInfo.InvariantCulture) * scale, double.Parse(e.Value[x.i + 1].Value, CultureInfo.InvariantCulture) * scale, number(38) * scale)).ToList(); break;
					case "VERTEX":
						// A polyline item with Layer -1 is still open, and each VERTEX entity adds
						// one point to it. SEQEND sets Layer 0 to close it, after which stray
						// vertices are ignored.
						if (items.LastOrDefault() is PolylineClass open && open.Layer < 0 && (filter == null || filter(at(10)))) { open.Vertices.Add(at(10)); points++; }
						continue;
					case "SEQEND":
						if (items.LastOrDefault() is PolylineClass done) done.Layer = 0;
						continue;
					case "POLYLINE":
						// Bit 1 of group 70 marks a closed polyline, which becomes a polygon.
						items.Add(new PolylineClass { Type = ((int)number(70) & 1) == 1 ? PolylineClassType.Polygon : PolylineClassType.Polyline, Layer = -1 });
						continue;
					case "CIRCLE": items.Add(new CircleClass { Centre = at(10), Radius = number(40) * scale }); continue;
					// The text is the first group 1, or empty when there is none; MTEXT is read
					// the same way as TEXT.
					case "TEXT": case "MTEXT": items.Add(new TextClass { Text = e.Value.FirstOrDefault(g => g.Key == 1).Value ?? "", Height = number(40) * scale, Position = at(10) }); continue;
					// Any other entity type is skipped and counted in failCount.
					default: fails++; continue;
				}
				// Only POINT, LINE, 3DFACE and LWPOLYLINE reach this point, so circles and texts
				// are never filtered.
				vertices = vertices.Where(v => filter == null || filter(v)).ToList();
				points += vertices.Count;
				// One remaining vertex makes a point and several make a polyline. A shape with no
				// vertices left adds nothing and does not count as a failure.
				if (vertices.Count == 1) items.Add(new PointClass { Position = vertices[0] });
				else if (vertices.Count > 1) items.Add(new PolylineClass { Vertices = vertices, Type = e.Key == "3DFACE" || ((int)number(70) & 1) == 1 ? PolylineClassType.Polygon : PolylineClassType.Polyline });
			}
			// Text positions are left out, so texts cannot snap to each other.
			List<T3DVector> all = items.SelectMany(i => i is TextClass ? new T3DVector[0] : i.Points()).ToList();
			// Each text is moved onto the nearest point in 3D. This runs before the boundary is
			// added, so the boundary's corners are never candidates.
			if (useClosestPoint && all.Count > 0)
				foreach (TextClass t in items.OfType<TextClass>()) t.Position = all.OrderBy(p => p.MagnOfDifference(t.Position)).First();
			// The boundary needs at least three points; it joins the items and so counts in
			// entCount.
			if (createBoundary && all.Count > 2) items.Add(new PolylineClass { Type = PolylineClassType.Polygon, Vertices = Hull(all) });
			entCount = items.Count;
			pointCount = points;
			failCount = fails;
			if (items.Count > 0) blast.Add("Import DXF", items.ToArray());
		}

		// The convex hull in plan (monotone chain), at the points' mean level.
		private static List<T3DVector> Hull(List<T3DVector> points)
		{
			// Every hull point is flattened to the mean Z of all the points.
			double z = points.Average(p => p.Z);
			var hull = new List<T3DVector>();
			// The ascending pass (by X, then Y) builds the lower chain and the descending pass the
			// upper one; together they run counter-clockwise in plan.
			foreach (var run in new[] { points.OrderBy(p => p.X).ThenBy(p => p.Y).ToList(), points.OrderByDescending(p => p.X).ThenByDescending(p => p.Y).ToList() })
			{
				// start keeps the second pass from popping points kept by the first.
				int start = hull.Count;
				// The cross product of (last - previous) and (p - previous) is positive for a left
				// turn; anything else, collinear points included, pops the last point. For the
				// square (0,0), (1,0), (1,1), (0,1) with (0.5,0.5) inside, the centre is dropped
				// and the four corners come out in that order.
				foreach (T3DVector p in run)
				{
					while (hull.Count >= start + 2 && (hull[hull.Count - 1].X - hull[hull.Count - 2].X) * (p.Y - hull[hull.Count - 2].Y) - (hull[hull.Count - 1].Y - hull[hull.Count - 2].Y) * (p.X - hull[hull.Count - 2].X) <= 0) hull.RemoveAt(hull.Count - 1);
					hull.Add(p);
				}
				// Each pass ends on the point where the other pass starts, so that point is
				// removed to avoid listing it twice.
				hull.RemoveAt(hull.Count - 1);
			}
			return hull.Select(p => new T3DVector(p.X, p.Y, z)).ToList();
		}

		/// <summary>
		/// Equality within 1e-9 cannot be hashed consistently, so every vector hashes to 0 and
		/// Distinct always falls back to Equals.
		/// </summary>
		private class T3DVectorComparer : IEqualityComparer<T3DVector>
		{
			public bool Equals(T3DVector a, T3DVector b) { return a.MagnOfDifference(b) < 1e-9; }
			public int GetHashCode(T3DVector v) { return 0; }
		}
	}

	// The newer reader: the same, and says what it could not read.
	public static class SPnetDxfReader
	{
		public static void ReadDXF(string fileName, SPUGBlast blast, bool createBoundary, bool useClosestPoint, SPDxfReader.DxfPointFilter filter, out int entCount, out int pointCount, out int failCount, out string message, double scale)
		{
			SPDxfReader.ReadDXF(fileName, blast, createBoundary, useClosestPoint, filter, out entCount, out pointCount, out failCount, scale);
			message = failCount == 0 ? "" : failCount + " entities of other types were not read.";
		}
	}

	/// <summary>
	/// Edited in a property grid; every option starts at false or 0.
	/// </summary>
	public class DxfImportOptions
	{
		public bool LegacyReader { get; set; }
		public double MinDistanceBetweenPoints { get; set; }
		public bool CreateBoundary { get; set; }
		public bool UseClosestPoint { get; set; }
	}

	public class frmDXFImportOptions : Form
	{
		/// <summary>
		/// The minimum distance is converted with UnitsMgr.ConvertExternal as a distance; the outs
		/// are filled even when the grid is cancelled.
		/// </summary>
		public static bool Execute(IWin32Window owner, out bool useLegacyReader, out double minDistBetweenPoints, out bool createBoundary, out bool useClosestPoint)
		{
			var o = new DxfImportOptions();
			bool ok = frmPropertyGrid.Execute(owner, "DXF import", new object[] { o }, false);
			useLegacyReader = o.LegacyReader;
			minDistBetweenPoints = UnitsMgr.ConvertExternal(o.MinDistanceBetweenPoints, UnitType.Distance);
			createBoundary = o.CreateBoundary;
			useClosestPoint = o.UseClosestPoint;
			return ok;
		}
	}
}
