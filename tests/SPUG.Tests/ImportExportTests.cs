/*
 * Tests the File menu's imports and exports: text files, ShotPlus-T hole transfers, DXF, Surpac
 * strings and DTMs, the firing timing list and the quantity reports. Most tests import or export
 * through a menu handler with the file dialogs answered in advance. They then read back the
 * project's holes and shapes or the file that was written. Output files are placed under
 * TestApp.DataFolder.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Entities;
using Galmevo.SPUground.Imports.DXF;
using Xunit;

namespace SPUG.Tests
{
	// Imports and exports from the File menu.
	public class ImportExportTests : FormTests
	{

		[Fact]
		public void TextImportMapsColumnsToHolesOrStringPointsAndExportReadsBack()
		{
			string csv = TestApp.Data("holes.csv"), export = Path.Combine(TestApp.DataFolder, "export.csv");
			Opened("text.suz", (form, p) =>
			{
				// The first import maps the Hole column to the hole ID and the Dia column to the
				// diameter.
				TestApp.Script(("Open", f => TestApp.FileName(f, csv)), ("OK", f => { TestApp.Find<ComboBox>(f, "cboID").SelectedItem = "Hole"; TestApp.Find<ComboBox>(f, "cboDiameter").SelectedItem = "Dia"; }));
				Click(form, "MnuFileImportTxtFiles_ItemClick");
				Assert.Equal(12, p.Holes().Count());
				SPUGHole b2 = p.Holes().Single(h => h.ID == "B2");
				// The fields are joined with spaces: ring R2, collar 0; 12.5; 0.5, toe 0; 12.5; 15
				// and diameter 102. Each point prints its axes separated by semicolons.
				Assert.Equal("R2 0; 12.5; 0.5 0; 12.5; 15 102", b2.Ring + " " + b2.Coords + " " + b2.ToePt + " " + b2.Diameter);

				// The same file is read again with Ring as the ID and chkPoints ticked, which
				// turns its rows into string points.
				TestApp.Script(("Open", f => TestApp.FileName(f, csv)), ("OK", f => { TestApp.Find<ComboBox>(f, "cboID").SelectedItem = "Ring"; TestApp.Find<CheckBox>(f, "chkPoints").Checked = true; }));
				Click(form, "MnuFileImportTxtFiles_ItemClick");
				p.SelectAll();
				// The rows give two open polylines of three vertices each.
				Assert.Equal(new[] { 3, 3 }, p.Selected().OfType<PolylineClass>().Where(l => l.Type == PolylineClassType.Polyline).Select(l => l.Vertices.Count));

				p.SelectNone();
				// Only B2 is selected, so the export writes a single data row under the header.
				p.SelectRange(new[] { b2 }, true);
				TestApp.Script(("OK", null), ("Save", f => TestApp.FileName(f, export)));
				Click(form, "mnuFileExportText_ItemClick");
				Assert.Equal(new[] { "ID,Ring,CollarX,CollarY,CollarZ,ToeX,ToeY,ToeZ,Diameter", "B2,R2,0,12.5,0.5,0,12.5,15,102" }, File.ReadAllLines(export));
			});
		}

		[Fact]
		public void SptTransferOfTheSelectedHolesReadsBackAndNeedsASelection()
		{
			string spx = Path.Combine(TestApp.DataFolder, "rings.spx");
			Opened("spt.suz", (form, p) =>
			{
				TestApp.Answer("OK");
				Click(form, "mnuFileExportShotplusT_ItemClick");    // nothing selected: the error
				Assert.False(File.Exists(spx));
				// The three holes of R5 are exported and then imported back into the same project,
				// so they follow the six holes already there.
				p.SelectRange(p.Holes().Where(h => h.Ring == "R5"), true);
				TestApp.Answer("Save", f => TestApp.FileName(f, spx));
				Click(form, "mnuFileExportShotplusT_ItemClick");
				TestApp.Answer("Open", f => TestApp.FileName(f, spx));
				Click(form, "mnuFileImportSptHoles_ItemClick");
				Assert.Equal(new[] { "R5-1", "R5-2", "R5-3" }, p.Holes().Skip(6).Select(h => h.ID));

				File.WriteAllText(spx, "ID,CollarX\nX1,not a number");
				TestApp.Script(("Open", f => TestApp.FileName(f, spx)), ("OK", null));
				Click(form, "mnuFileImportSptHoles_ItemClick");    // the reader's message, nothing added
				// Nine is the six holes of spt.suz plus the three read back above; the file with a
				// non-numeric CollarX adds none.
				Assert.Equal(9, p.Holes().Count());
			});
		}

		[Fact]
		public void DxfImportFiltersPointsMakesABoundaryAndExportReadsBack()
		{
			string dxf = TestApp.Data("plan.dxf"), export = Path.Combine(TestApp.DataFolder, "export.dxf");
			Opened("dxf.suz", (form, p) =>
			{
				// Four replies: the file, the import options (points closer than 0.5 are dropped
				// and a boundary is made), an OK and Keep view. The returned result is read after
				// the import for its summary text.
				var result = TestApp.Script(("Open", f => TestApp.FileName(f, dxf)), ("OK", f => { var o = (DxfImportOptions)TestApp.Find<PropertyGrid>(f, "grid").SelectedObject; o.MinDistanceBetweenPoints = 0.5; o.CreateBoundary = true; }), ("OK", null), ("Keep view", null));
				TestApp.Set(form, "_DxfImportLastPoint", new Galmevo.Utils.T3DVector(10, 10, 5));    // an earlier import's last point
				Click(form, "MnuFileImportDxfFiles_ItemClick");
				Assert.Contains("6 point(s), 5 entities, 1 failed", result());
				p.SelectAll();
				// 0.6 is kept even though it lies only 0.3 from the dropped point, so the spacing
				// is measured from kept points only.
				Assert.Equal(new[] { 0, 0.6 }, p.Selected().OfType<PointClass>().Select(q => q.Position.X));    // 0.3 is nearer than 0.5 to 0
				// Only polygons lying wholly at Z 5, the Z of the last point set before the
				// import, are counted.
				Assert.Equal(new[] { 4, 5 }, p.Selected().OfType<PolylineClass>().Where(l => l.Type == PolylineClassType.Polygon && l.Vertices.All(v => v.Z == 5)).Select(l => l.Vertices.Count));    // the polygon, and the hull of all points

				TestApp.Script(("Save", f => TestApp.FileName(f, export)), ("OK", null), ("OK", null));
				Click(form, "mnuFileExportDXF_ItemClick");
				// The expected counts follow the order of the type array: 6 LINE, 3 POLYLINE, 2
				// TEXT and 2 POINT.
				var types = DxfFile.Entities(export).Select(e => e.Key).ToList();
				Assert.Equal("6 3 2 2", string.Join(" ", new[] { "LINE", "POLYLINE", "TEXT", "POINT" }.Select(t => types.Count(x => x == t))));    // holes as lines

			});
		}

		[Fact]
		public void SurpacStringsAndDtmImportAndIsolatedDataIsOfferedForRemoval()
		{
			string str = TestApp.Data("pit.str"), dtm = TestApp.Data("pit.dtm");
			Opened("surpac.suz", (form, p) =>
			{
				TestApp.Script(("Open", f => TestApp.FileName(f, str)), ("Yes", null));
				Click(form, "MnuFileImportStrFiles_ItemClick");
				TestApp.Script(("Open", f => TestApp.FileName(f, dtm)), ("No", null));
				Click(form, "mnuFileImportSurpacDtm_ItemClick");    // keeps the isolated data
				p.SelectAll();
				// Only polylines that start beyond X 100 are taken, which leaves out the shapes
				// the project already had.
				var lines = p.Selected().OfType<PolylineClass>().Where(l => l.Vertices[0].X > 100).ToList();
				Assert.Equal("200; 100; 50 210; 100; 50 210; 110; 51|200; 120; 52 205; 120; 52", string.Join("|", lines.Take(2).Select(l => string.Join(" ", l.Vertices))));    // Y before X in the file
				Assert.Equal(4, lines.Count);    // and the two triangles
				TestApp.Answer("Yes");
				// ProcessIsolatedData is called directly; the Yes reply must remove the Surpac
				// shapes while all six holes stay.
				TestApp.Call(form, "ProcessIsolatedData");
				p.SelectAll();
				Assert.DoesNotContain(p.Selected().OfType<PolylineClass>(), l => l.Vertices[0].X > 100);
				Assert.Equal(6, p.Holes().Count());
			});
		}

		[Fact]
		public void FiringDataListsHolesByTimeWithTheirDirectionCosines() => Opened("firing.suz", (form, p) =>
		{
			// The text is returned, and the connector and point counts come out through the out
			// parameters: 1 connector and 6 points here.
			string[] lines = Project(form).WriteTimingLinkedList(out int connectors, out int points, true, 2, true).Trim().Split('\n');
			Assert.Equal("1 6 ID,X,Y,Z,Time,CosX,CosY,CosZ,Length,Diameter,Ring,TiedFrom", connectors + " " + points + " " + lines[0].Trim());
			Assert.StartsWith("R4-3,1,0,0,0,0.38", lines[1]);    // an empty hole without a tie fires at 0
			// The last row is R5-1 at X -1, Y 2.5, Z 0 with time 75.
			Assert.Equal("R5-1,-1,2.5,0,75", string.Join(",", lines.Last().Split(',').Take(5)));
		});

		[Fact]
		public void QuantitiesPerHoleAsTextOrWorksheets()
		{
			string csv = Path.Combine(TestApp.DataFolder, "q.csv"), xlsx = Path.Combine(TestApp.DataFolder, "q.xlsx");
			Opened("quantities.suz", (form, p) =>
			{
				p.SelectRange(p.Holes().Where(h => h.ID == "R4-1"), true);
				TestApp.Script(("Save", f => TestApp.FileName(f, csv)), ("OK", null));
				Click(form, "mnuFileExportQuantities_ItemClick");    // the selected hole
				string[] lines = File.ReadAllLines(csv);
				Assert.Equal("ID,Ring,Length,Diameter,ANFO length,ANFO kg,Booster length,Booster kg", lines[0]);
				// π × 0.0445² m² × 8 m ≈ 0.04977 m³ = 49.77 l, and 49.77 l × 0.85 kg/l ≈ 42.3 kg.
				Assert.StartsWith("R4-1,R4,13,89,8,42.3", lines[1]);    // 0.85 kg/l over 8 m of 89 mm
				// This call passes ItemSelection.All, so the selection of R4-1 does not limit the
				// workbook; its first sheet must have 7 rows.
				Galmevo.SPUground.Exports.Excel.ExcelExport.ExportQuantities(xlsx, p, ItemSelection.All, Galmevo.SPUground.Exports.Excel.ExcelExportFormat.ByFileExtension);
				using (var file = File.OpenRead(xlsx))
					Assert.Equal(7, new NPOI.XSSF.UserModel.XSSFWorkbook(file).GetSheetAt(0).PhysicalNumberOfRows);
			});
		}
	}
}
