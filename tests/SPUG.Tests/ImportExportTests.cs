using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galmevo.SHOTPlusUG;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Entities;
using Xunit;

namespace SPUG.Tests
{
	// Jobs D1 to D9: imports and exports from the File menu.
	public class ImportExportTests : FormTests
	{

		[Fact]
		public void TextImportMapsColumnsToHolesOrStringPointsAndExportReadsBack()
		{
			string csv = TestApp.Data("holes.csv"), export = Path.Combine(TestApp.DataFolder, "export.csv");
			using (var form = TestApp.Open("text.suz"))
			{
				SPUGBlast p = Project(form);
				TestApp.Script(("Open", f => TestApp.FileName(f, csv)), ("OK", f => { TestApp.Find<ComboBox>(f, "cboID").SelectedItem = "Hole"; TestApp.Find<ComboBox>(f, "cboDiameter").SelectedItem = "Dia"; }));
				Click(form, "MnuFileImportTxtFiles_ItemClick");
				Assert.Equal(12, p.Holes().Count());
				SPUGHole b2 = p.Holes().Single(h => h.ID == "B2");
				Assert.Equal("R2 0; 12.5; 0.5 0; 12.5; 15 102", b2.Ring + " " + b2.Coords + " " + b2.ToePt + " " + b2.Diameter);
				Assert.Equal("Import text", p.UndoManager.NextUndoDescription());

				TestApp.Script(("Open", f => TestApp.FileName(f, csv)), ("OK", f => { TestApp.Find<ComboBox>(f, "cboID").SelectedItem = "Ring"; TestApp.Find<CheckBox>(f, "chkPoints").Checked = true; }));
				Click(form, "MnuFileImportTxtFiles_ItemClick");
				p.SelectAll();
				Assert.Equal(new[] { 3, 3 }, p.Selected().OfType<PolylineClass>().Where(l => l.Type == PolylineClassType.Polyline).Select(l => l.Vertices.Count));

				p.SelectNone();
				p.SelectRange(new[] { b2 }, true);
				TestApp.Script(("OK", null), ("Save", f => TestApp.FileName(f, export)));
				Click(form, "mnuFileExportText_ItemClick");
				Assert.Equal(new[] { "ID,Ring,CollarX,CollarY,CollarZ,ToeX,ToeY,ToeZ,Diameter", "B2,R2,0,12.5,0.5,0,12.5,15,102" }, File.ReadAllLines(export));
				p.IsDirty = false;
				form.Close();
			}
		}

		[Fact]
		public void SptTransferOfTheSelectedHolesReadsBackAndNeedsASelection()
		{
			string spx = Path.Combine(TestApp.DataFolder, "rings.spx");
			using (var form = TestApp.Open("spt.suz"))
			{
				SPUGBlast p = Project(form);
				TestApp.Answer("OK");
				Click(form, "mnuFileExportShotplusT_ItemClick");    // nothing selected: the error
				Assert.False(File.Exists(spx));
				p.SelectRange(p.Holes().Where(h => h.Ring == "R5"), true);
				TestApp.Answer("Save", f => TestApp.FileName(f, spx));
				Click(form, "mnuFileExportShotplusT_ItemClick");
				TestApp.Answer("Open", f => TestApp.FileName(f, spx));
				Click(form, "mnuFileImportSptHoles_ItemClick");
				Assert.Equal(new[] { "R5-1", "R5-2", "R5-3" }, p.Holes().Skip(6).Select(h => h.ID));
				Assert.Equal(p.Holes().Where(h => h.Ring == "R5").Take(3).Select(h => h.ToePt.ToString()), p.Holes().Skip(6).Select(h => h.ToePt.ToString()));

				File.WriteAllText(spx, "ID,CollarX\nX1,not a number");
				TestApp.Script(("Open", f => TestApp.FileName(f, spx)), ("OK", null));
				Click(form, "mnuFileImportSptHoles_ItemClick");    // the reader's message, nothing added
				Assert.Equal(9, p.Holes().Count());
				p.IsDirty = false;
				form.Close();
			}
		}
	}
}
