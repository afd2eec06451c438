/*
 * Tests the hole tools of the main form on small project files: finding holes by ID, by emptiness
 * and by wireless ID, the EBS menu, loading rules, and the resource, outcome, cost and
 * blast-property dialogs. Each test drives menu handlers through Click, with the dialog replies
 * set up first. It then checks the project's selection, charges or headers, and for some items the
 * status text or stored user data.
 */
using System.Linq;
using System.Windows.Forms;
using Galmevo.SPUground.Entities;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Forms;
using Xunit;

namespace SPUG.Tests
{
	// Finding holes, EBS, loading rules, resources.
	public class HoleTests : FormTests
	{
		[Fact]
		public void FindHolesByIdWithWildcardsFindNextWrapsAndByState() => Opened("find.suz", (form, p) =>
		{
			var status = TestApp.Get<ToolStripStatusLabel>(form, "statusLabel");
			Click(form, "mnuToolsHolesFindHolesByID_ItemClick");
			var dialog = TestApp.Get<frmFindHoleByIDDlg>(form, "findByHoleIDDialog");
			TestApp.Find<TextBox>(dialog, "txtCriteria").Text = "r4-?";
			TestApp.Find<CheckBox>(dialog, "chkWildcards").Checked = true;
			// The lower-case pattern with ? must still find the upper-case IDs R4-1 to R4-3, and
			// the status text quotes the criteria as they were typed.
			TestApp.Find<Button>(dialog, "btnFindAll").PerformClick();
			Assert.Equal(new[] { "R4-1", "R4-2", "R4-3" }, p.Selected().Cast<SPUGHole>().Select(h => h.ID));
			Assert.Equal("Found 3 hole(s) with ID \"r4-?\".", status.Text);
			// Find Next is clicked four times over the three holes that Find All found.
			for (int i = 0; i < 4; i++)
				Click(form, "mnuToolsHolesFindHolesNext_ItemClick");
			Assert.Equal("R4-1", ((SPUGHole)p.Selected().Single()).ID);    // past the last, the first again

			Click(form, "mnuToolsHolesFindHolesEmpty_ItemClick");
			// The empty-hole search must select exactly these three holes, in project order.
			Assert.Equal(new[] { "R4-3", "R5-2", "R5-3" }, p.Selected().Cast<SPUGHole>().Select(h => h.ID));

			Click(form, "mnuToolsHolesFindHolesWirelessDrxID_ItemClick");
			Click(form, "mnuToolsHolesFindHolesWirelessBoosterID_ItemClick");    // the open dialog takes the new search
			TestApp.Find<Button>(TestApp.Get<Form>(form, "findByEBSInitIDDialog"), "btnFindAll").PerformClick();
			Assert.Contains("booster", status.Text);
			dialog.Close();
		});

		[Fact]
		public void EbsMenuAddsFindsTimesDeprogramsAndKeepsPreferences() => Opened("ebs.suz", (form, p) =>
		{
			// Gives the single EBS charge of the hole with the given ID, or null when it has none.
			// It throws if the ID is missing or if the hole holds more than one EBS charge.
			System.Func<string, SPUGCharge> ebs = id => p.Holes().Single(h => h.ID == id).Charges.SingleOrDefault(c => c.EBS);
			// Only R4-3 is selected before the click, and its new EBS charge must have the product
			// EBS unit.
			p.SelectRange(p.Holes().Where(h => h.ID == "R4-3"), true);
			Click(form, "mnuToolsEbsAddEbsDetonator_ItemClick");
			Assert.Equal("EBS unit", ebs("R4-3").Product);
			// Find Ikon ID takes the ID typed into the value dialog and must select hole R5-1
			// alone.
			TestApp.Answer("OK", f => TestApp.Find<TextBox>(f, "txtValue").Text = "e1003");
			Click(form, "mnuToolsEbsFindIkonId_ItemClick");
			Assert.Equal("R5-1", ((SPUGHole)p.Selected().Single()).ID);
			// The selection is cleared first, so whatever is selected afterwards comes only from
			// the time-window search for 25 to 50.
			p.SelectNone();
			TestApp.Answer("OK", f => { var w = (frmEnterTimeWindow.TimeWindow)TestApp.Find<PropertyGrid>(f, "grid").SelectedObject; w.Start = 25; w.End = 50; });
			Click(form, "mnuToolsEbsFindHolesInTimeWindow_ItemClick");
			Assert.Equal(new[] { "R4-1", "R4-2" }, p.Selected().Cast<SPUGHole>().Select(h => h.ID));    // both ends included
			TestApp.Answer("OK");
			Click(form, "mnuToolsEbsRemoveTiming_ItemClick");    // all holes
			Assert.Equal(0, ebs("R5-1").MeanTime);
			Click(form, "mnuToolsEbsDeprogramEbs_ItemClick");
			// The result is used as a count: after deprogramming, four holes hold an unprogrammed
			// EBS unit.
			Assert.Equal(4, p.FindAllHolesWithUnprogrammedEBSInits(false));
		});

		[Fact]
		public void LoadingRulesApplyToTheHolesTheyTakeAndClearTakesThemOff() => Opened("rules.suz", (form, p) =>
		{
			// The rule takes holes of ring R5 that are at least 14 m long and gives each a 3 m
			// Emulsion charge; it is added to the rules view before the edit dialog's OK.
			TestApp.Answer("OK", f => ((SPRulesView)TestApp.Find<PropertyGrid>(f, "grid").SelectedObject).Rules.Add(new SPLoadingRule { Ring = "R5", MinLength = 14, Product = "Emulsion", Length = 3 }));
			Click(form, "MnuToolsAutoLoadingEdit_ItemClick");
			Click(form, "MnuToolsAutoLoadingApply_ItemClick");
			Assert.Equal(new[] { "R5-2" }, p.Holes().Where(h => h.Charges.Any(c => c.Product == "Emulsion" && c.Length == 3)).Select(h => h.ID));    // the 15 m hole of R5
			Click(form, "MnuToolsAutoLoadingClear_ItemClick");
			Assert.DoesNotContain(p.Holes(), h => h.Charges.Any(c => c.Product == "Emulsion"));
			Assert.Equal(6, p.Holes().Sum(h => h.Charges.Count));    // what the file loaded stays
		});

		[Fact]
		public void ResourcesOutcomesCostsAndBlastProperties() => Opened("resources.suz", (form, p) =>
		{
			// Emulsion is unchecked in the availability list, which must mark that product
			// unavailable in the pick lists.
			TestApp.Answer("OK", f => { var l = TestApp.Find<CheckedListBox>(f, "lstProducts"); l.SetItemChecked(l.Items.IndexOf("Emulsion"), false); });
			Click(form, "MnuEditResourceAvailability_ItemClick");
			Assert.False(p.PickLists.Products.Single(r => r.Name == "Emulsion").Available);
			// Item 2 of the misfire list is checked and an outcome typed; the misfire count and
			// the outcome text are checked together as one string.
			TestApp.Answer("OK", f => { TestApp.Find<CheckedListBox>(f, "lstMisfired").SetItemChecked(2, true); TestApp.Find<TextBox>(f, "txtOutcome").Text = "R4-3 misfired"; });
			Click(form, "MnuEditBlastOutcomes_ItemClick");
			Assert.Equal("1 R4-3 misfired", p.FindAllMisfiredHoles(false) + " " + p.BlastHeader.Outcome);
			TestApp.Answer("OK", f => TestApp.Find<NumericUpDown>(f, "ANFO").Value = 1.5M);
			Click(form, "mnuEditResourceCostSchema_ItemClick");    // a licensed item, tried behind its check
			// The value is read with 0 as the default, so the check passes only if the dialog
			// stored 1.5.
			Assert.Equal(1.5, Calnoza.WinForms.AppUtils.UserData.asDouble("CostSchema/ANFO", 0));
			TestApp.Answer("OK", f => ((SPBlastProperties)TestApp.Find<PropertyGrid>(f, "grid").SelectedObject).Blast.Mine = "South Mine");
			Click(form, "MnuEditBlastProperties_ItemClick");
			Assert.Equal("South Mine", p.BlastHeader.Mine);
			// Cancel must keep South Mine even though the grid's copy was changed to West.
			TestApp.Answer("Cancel", f => ((SPBlastProperties)TestApp.Find<PropertyGrid>(f, "grid").SelectedObject).Blast.Mine = "West");
			Click(form, "MnuEditBlastProperties_ItemClick");
			Assert.Equal("South Mine", p.BlastHeader.Mine);
		});
	}
}
