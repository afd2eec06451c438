/*
 * Tests the project's life cycle in the main form: new projects and templates, save and open with
 * the view state, bad and read-only files, closing and the recovery copy, undo and redo, selection
 * and the clipboard, and layers. Files are opened by handing a FileDrop to the form's drag-drop
 * handler. Tests that start a second form check what carries over from the first.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;
using Galmevo.EVLibrary;
using Galmevo.SHOTPlusUG;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Controls;
using Galmevo.SPUground.Entities;
using Galmevo.Utils;
using Xunit;

namespace SPUG.Tests
{
	// The project, its file, undo, selection and layers.
	public class ProjectTests : FormTests
	{
		/// <summary>
		/// Feeds the drag-drop handler a DataObject holding one path in the FileDrop format, with
		/// Copy as both the allowed and the chosen effect, and with zero key state and position.
		/// </summary>
		private static void Drop(SPUGMainForm form, string path) { TestApp.Call(form, "SPUGMainForm_DragDrop", null, new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy)); }
		/// <summary>
		/// Turns every hole's ID, ring, collar, toe, diameter and charges into one string, so that
		/// two projects can be compared with a single equality check.
		/// </summary>
		private static string Holes(SPUGBlast p) { return string.Join("|", p.Holes().Select(h => h.ID + h.Ring + h.Coords + h.ToePt + h.Diameter + string.Join(",", h.Charges.Select(c => c.Product + c.Length + c.EBS + c.EBSInitID + c.MeanTime)))); }

		[Fact]
		public void NewAsksTheHeaderAndCancelKeepsNoProject()
		{
			using (var form = TestApp.Start())
			{
				TestApp.Answer("Cancel");
				Click(form, "MnuFileNew_ItemClick");
				Assert.Null(Project(form));
				TestApp.Answer("OK", f => { TestApp.Find<TextBox>(f, "txtTitle").Text = "Ring 4"; TestApp.Find<TextBox>(f, "txtReference").Text = "REF-7"; });
				Click(form, "MnuFileNew_ItemClick");
				// The reference typed into txtReference is expected in BlastHeader.Customer, and
				// the new project has no holes.
				Assert.Equal("Ring 4/REF-7/0", Project(form).FileHeader.Title + "/" + Project(form).BlastHeader.Customer + "/" + Project(form).Holes().Count());
				form.Close();
			}
		}

		[Fact]
		public void SaveThenOpenGivesBackTheProjectAndItsView()
		{
			string copy = Path.Combine(TestApp.DataFolder, "copy.suz"), holes = null;
			Opened("six.suz", (form, p) =>
			{
				// The holes are captured before the save so the reopened copy can be compared
				// against them.
				holes = Holes(p);
				Click(form, "MnuViewCollarsOnly_ItemClick");
				TestApp.Get<EVOpenGLControl>(form, "glControl1").ZoomTo(new T3DVector(5, 6, 7));
				TestApp.Get<ucRingManager>(form, "ucRingManager1").TreeListViewState = "R5";
				// _FileName is pointed at copy.suz and the project marked modified, so that Save
				// writes to that path.
				TestApp.Set(form, "_FileName", copy);
				p.SetModified();
				Click(form, "MnuFileSave_ItemClick");
				Assert.EndsWith("copy.suz", form.Text);
			});
			using (var form = TestApp.Start())
			{
				Drop(form, copy);
				SPUGBlast p = Project(form);
				// Reopened from the dropped copy, the holes and headers must come back, along with
				// the collars-only view with its IDs hidden, the zoom centre and the ring manager
				// state.
				Assert.Equal(holes, Holes(p));
				Assert.Equal("North Mine/J. Miner", p.BlastHeader.Mine + "/" + p.FileHeader.Author);
				Assert.False(p.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.IDS));
				Assert.Equal(new OpenTK.Vector3(5, 6, 7), TestApp.Get<EVOpenGLControl>(form, "glControl1").Viewport.WorldCentre);
				Assert.Equal("R5", TestApp.Get<ucRingManager>(form, "ucRingManager1").TreeListViewState);
				form.Close();
			}
		}

		[Fact]
		public void OpenReportsABadFileAndWarnsOfAReadOnlyOne()
		{
			// locked.suz is a copy of sixholes.suz that is made read only, and bad.suz holds text
			// that is not a project.
			string bad = Path.Combine(TestApp.DataFolder, "bad.suz"), locked = TestApp.Data("sixholes.suz", "locked.suz");
			File.WriteAllText(bad, "not a project");
			File.SetAttributes(locked, FileAttributes.ReadOnly);
			using (var form = TestApp.Start())
			{
				TestApp.Answer("OK");
				Drop(form, bad);
				// The bad file brings up a message, answered with OK, and leaves no project open.
				Assert.Null(Project(form));
				TestApp.Answer("OK");
				Drop(form, locked);
				Assert.Contains("(read only)", form.Text);
				form.Close();
			}
			// File.Delete refuses a read-only file, so the attribute is cleared to let the file be
			// deleted or overwritten later.
			File.SetAttributes(locked, FileAttributes.Normal);
		}

		[Fact]
		public void CloseAsksToSaveAndNoRemovesTheRecoveryCopy() => Opened("close.suz", (form, p) =>
		{
			Project(form).SetModified();
			// A recovery copy must exist while the project is modified.
			Assert.NotEmpty(DataFileMgr.CheckForRecovery());
			TestApp.Answer("Cancel");
			// Cancel at the save question keeps the project open, so CloseFile returns false. No
			// closes it without saving, and the recovery copy must then be gone.
			Assert.False((bool)TestApp.Call(form, "CloseFile"));
			TestApp.Answer("No");
			Assert.True((bool)TestApp.Call(form, "CloseFile"));
			Assert.Null(Project(form));
			Assert.Empty(DataFileMgr.CheckForRecovery());
		});

		[Fact]
		public void NextStartOffersTheRecoveryCopyAsAnUntitledProject()
		{
			var crashed = TestApp.Open("crash.suz");
			// The form is disposed after an edit, with the project still modified, which leaves a
			// recovery copy behind for the next start.
			Project(crashed).Delete();
			Project(crashed).SetModified();
			crashed.Dispose();
			string recovery = DataFileMgr.CheckForRecovery().Single();
			// Yes accepts the recovery offer at the next start. The project must come back dirty,
			// with no file name and six holes, and the recovery file must be removed.
			TestApp.Answer("Yes");
			using (var form = TestApp.Start())
			{
				SPUGBlast p = Project(form);
				Assert.True(p.IsDirty);
				Assert.Equal("", TestApp.Get<string>(form, "_FileName"));
				Assert.Equal(6, p.Holes().Count());
				Assert.False(File.Exists(recovery));
				// IsDirty is cleared so that closing the form raises no save question.
				p.IsDirty = false;
				form.Close();
			}
		}

		[Fact]
		public void TemplatesAreSavedUsedForNewRenamedAndDeleted()
		{
			string templates = Calnoza.WinForms.AppUtils.GetAppDataSubfolder("Templates");
			Opened("template.suz", (form, p) =>
			{
				// The project is saved as the template Two rings; choosing that template in the
				// New dialog must give a project with its six holes.
				TestApp.Answer("OK", f => TestApp.Find<TextBox>(f, "txtTitle").Text = "Two rings");
				Click(form, "mnuFileSaveAsTemplate_ItemClick");
				TestApp.Answer("OK", f => TestApp.Find<ComboBox>(f, "cboTemplate").SelectedItem = "Two rings");
				Click(form, "MnuFileNew_ItemClick");
				Assert.Equal(6, Project(form).Holes().Count());

				// Rename takes the new name through txtValue; afterwards the templates folder must
				// hold only Stope.spt.
				TestApp.Script(("Rename", f => TestApp.Find<ListBox>(f, "lstTemplates").SelectedIndex = 0), ("OK", f => TestApp.Find<TextBox>(f, "txtValue").Text = "Stope"), ("Close", null));
				Click(form, "mnuEditTemplates_ItemClick");
				Assert.Equal(new[] { "Stope.spt" }, Directory.GetFiles(templates).Select(Path.GetFileName));
				TestApp.Script(("Delete", f => TestApp.Find<ListBox>(f, "lstTemplates").SelectedIndex = 0), ("Yes", null), ("Close", null));
				Click(form, "mnuEditTemplates_ItemClick");
				Assert.Empty(Directory.GetFiles(templates));
			});
		}

		[Fact]
		public void UndoRedoAndTheUndoDropDownWithTheirHints() => Opened("undo.suz", (form, p) =>
		{
			// Two holes are deleted and then everything is cut, which gives two undo steps with
			// Cut as the latest.
			p.SelectRange(p.Holes().Take(2), true);
			Click(form, "MnuEditDelete_ItemClick");
			p.SelectAll();
			Click(form, "MnuEditCut_ItemClick");
			// The hint is read only after DoEvents has handled the pending messages.
			Application.DoEvents();
			Assert.Equal("Undo Cut", TestApp.Get<BarItem>(form, "mnuEditUndo").Hint);
			Click(form, "MnuEditUndo_ItemClick");
			// Undoing the cut brings back the four holes that were left after the delete.
			Assert.Equal(4, p.Holes().Count());
			Click(form, "MnuEditRedo_ItemClick");
			// After the redo, both edits can be undone again, latest first.
			Assert.Equal(new[] { "Cut", "Delete" }, p.UndoManager.AllUndoDescriptions());
			// Tag 1 picks the second entry of the drop-down, so Cut and Delete are undone
			// together; all six holes come back and the undo list is empty.
			TestApp.Call(form, "PopupMenuUndo_ItemClick", null, new ItemClickEventArgs(new BarButtonItem(null, "") { Tag = 1 }));
			Assert.Equal(6, p.Holes().Count());
			Assert.False(p.UndoManager.CanUndo());
			p.Delete();
			Assert.False(p.UndoManager.CanRedo());    // a new edit ends what could be redone
		});

		[Fact]
		public void SelectLikeExactInvertCopyPasteAndEditSelected() => Opened("select.suz", (form, p) =>
		{
			SPUGHole uncharged = p.Holes().First(h => h.ID == "R4-3");
			p.SelectRange(new[] { uncharged }, true);
			// Select Exact, starting from the uncharged hole R4-3, must select the holes that
			// match it: R4-3, R5-2 and R5-3.
			Click(form, "MnuEditSelectExact_ItemClick");
			Assert.Equal(new[] { "R4-3", "R5-2", "R5-3" }, p.Selected().Cast<SPUGHole>().Select(h => h.ID));
			Click(form, "MnuEditSelectInvert_ItemClick");
			Assert.Equal(6, p.SelectionCount);    // the other holes, the tie, the polygon and the text
			Click(form, "MnuEditSelectNone_ItemClick");

			p.SelectRange(new[] { uncharged }, true);
			Click(form, "MnuEditCopy_ItemClick");
			// The paste adds a second hole that keeps the ID R4-3.
			Click(form, "MnuEditPaste_ItemClick");
			Assert.Equal(2, p.Holes().Count(h => h.ID == "R4-3"));
			// The grid edits SelectedObjects[0], the pasted hole that is now the only selection,
			// and OK applies diameter 102 to it.
			TestApp.Answer("OK", f => ((SPUGHole)TestApp.Find<PropertyGrid>(f, "grid").SelectedObjects[0]).Diameter = 102);
			Click(form, "MnuEditEditSelected_ItemClick");
			Assert.Equal(102, ((SPUGHole)p.Selected().Single()).Diameter);
		});

		[Fact]
		public void LayerComboLayerManagerAndVisibilityMenus() => Opened("layers.suz", (form, p) =>
		{
			var combo = TestApp.Get<RepositoryItemComboBox>(form, "repositoryItemComboLayers");
			// Four layers are listed at first. Hiding the Text layer drops the list to three, and
			// View All brings it back to four.
			Assert.Equal(4, combo.Items.Count);
			// Picking the first entry in the combo must make layer 1 current.
			TestApp.Get<BarEditItem>(form, "barLayerCombo").EditValue = combo.Items.Cast<object>().First();
			Assert.Equal(1, p.LayerManager.CurrentLayerID);
			((ListView)TestApp.Get<frmLayerManager>(form, "frmLayerManager1").Controls[0]).Items.Cast<ListViewItem>().Single(i => i.Text == "Text").Checked = false;
			Application.DoEvents();
			Assert.Equal(3, combo.Items.Count);
			p.SelectAll();
			Assert.Equal(8, p.SelectionCount);    // not the text on the hidden layer
			Click(form, "MnuViewAll_ItemClick");
			Assert.Equal(4, combo.Items.Count);
			// The item is set down before its handler runs, and the handler must copy that state
			// into UserSettings.HoleIdsAtCollar.
			TestApp.Get<BarButtonItem>(form, "mnuViewHoleIdsAtCollar").Down = true;
			Click(form, "MnuViewHoleIdsAtCollar_ItemClick");
			Assert.True(p.UserSettings.HoleIdsAtCollar);
		});
	}
}
