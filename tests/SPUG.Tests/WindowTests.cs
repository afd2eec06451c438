/*
 * These tests open the View and Calculations windows and the docked panels on copies of test
 * projects, and read their contents as text rows. Rows joins each list item's sub-items with
 * spaces, and Content reaches the control two levels inside a window form. Changes go through the
 * project (selection, Change, hole-table edits), and the windows are checked after RefreshViews or
 * a posted notification. Closing the file is checked to dispose or empty the windows and panels
 * that depend on the project.
 */
using System.Linq;
using System.Windows.Forms;
using Calnoza.WinForms;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Controls;
using Galmevo.SPUground.Entities;
using Xunit;

namespace SPUG.Tests
{
	// The windows of the View and Calculations menus and the docked panels.
	public class WindowTests : FormTests
	{
		private static string[] Rows(Control list) { return ((ListView)list).Items.Cast<ListViewItem>().Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray(); }
		private static Control Content(Form form, string window) { return TestApp.Get<Form>(form, window).Controls[0].Controls[0]; }

		[Fact]
		public void HoleLoadingShowsTheSelectedHoleAndTheEbsViewTheHoveredOne() => Opened("loading.suz", (form, p) =>
		{
			// The hole is selected before the window opens, so the chart starts on R4-1. Selecting
			// the last hole and refreshing the views then moves the chart to it.
			p.Holes().First().Selected = true;
			Click(form, "MnuViewHoleLoading_ItemClick");
			var chart = (LoadingChart)TestApp.Get<Form>(form, "_LoadingWindow").Controls[0];
			Assert.Equal("R4-1", chart.GetHoleData().ID);
			p.SelectNone();
			p.Holes().Last().Selected = true;
			p.RefreshViews();
			Assert.Equal("R5-3", chart.GetHoleData().ID);
			ViewTests.Tool(form, "mnuEBSSetTool");
			Assert.True(TestApp.Get<DevExpress.XtraBars.Docking.DockPanel>(form, "dockEBSHoleView").Visibility == DevExpress.XtraBars.Docking.DockVisibility.Visible);
			// Posting the mouse-over notification directly makes the EBS hole view show that hole
			// without any real mouse movement.
			NotificationMgr.PostNotification(new NotifyMouseOverHole { _Hole = p.Holes().First() });
			Assert.Equal("R4-1", TestApp.Get<LoadingChart>(form, "loadingChart1").GetHoleData().ID);
		});

		[Fact]
		public void WindowsOpenOnceFollowTheProjectAndCloseWithIt()
		{
			// These rates apply before the project opens. The expected cost of 285.55 is twice
			// 142.775, which the row above shows as 142.78, and the 0.0 rate adds nothing.
			AppUtils.UserData.SetValue("CostSchema/ANFO", 2.0);
			AppUtils.UserData.SetValue("CostSchema/Booster", 0.0);
			Opened("windows.suz", (form, p) =>
			{
				foreach (string item in new[] { "mnuViewHoleTable_ItemClick", "mnuViewPlanViewWindow_ItemClick", "MnuCalculationsVisualise_ItemClick", "MnuCalculationsTimingEnvelope_ItemClick", "MnuCalculationsTimingDependency_ItemClick", "MnuCalculationsQuantities_ItemClick", "mnuViewHoleTable_ItemClick" })
					Click(form, item);
				// There are seven clicks but six windows, so the second hole-table click reuses
				// the window that is already open instead of adding one.
				Assert.Equal(6, ((ListView)TestApp.Get<UserControl>(form, "ucFloatingWindowManager1").Controls[0]).Items.Cast<ListViewItem>().Count(i => ((Form)i.Tag).Owner == form));
				// Holes less than 8 ms apart (R4-1 fires at 25, R4-2 at 50, R5-1 at 75); 27 m of ANFO (0.85) and 0.6 of booster (1.6).
				Assert.Equal(new[] { "R4-3 0 R5-2 0", "R4-3 0 R5-3 0", "R5-2 0 R5-3 0" }, Rows(Content(form, "_TimingOverlapWindow")));
				// Skip(6) passes over the first six rows and compares the two that follow.
				Assert.Equal(new[] { "6 holes  81  27 142.78 0.6 5.97", "Cost     285.55  0" }, Rows(Content(form, "_QuantitiesCalculationWindow")).Skip(6));
				var grid = (DataGridView)Content(form, "_HoleTableViewWindow");
				// Setting column 4 of the first row records an undo step named after the hole.
				// DoEvents lets the grid commit the edit first.
				grid[4, 0].Value = 102.0;
				Application.DoEvents();
				Assert.Equal("Edit hole R4-1", Project(form).UndoManager.NextUndoDescription());
				grid[0, 0].Value = "R4-9";
				Assert.Equal("R4-9", Project(form).EntitiesOfType(ItemSelection.All).OfType<TieClass>().Single().FromHole);    // the tie follows
				// The sixth row now shows 156.04 where it showed 142.78, following the column 4
				// edit.
				Assert.Contains(" 27 156.04 ", Rows(Content(form, "_QuantitiesCalculationWindow"))[6]);
				Form table = TestApp.Get<Form>(form, "_HoleTableViewWindow");
				table.Close();
				// Closing the table only hides it. It is disposed once the file is closed, and
				// clearing the dirty flag first lets CloseFile run without a save question.
				Assert.False(table.Visible || table.IsDisposed);
				Project(form).IsDirty = false;
				TestApp.Call(form, "CloseFile");
				Assert.True(table.IsDisposed);
			});
		}

		[Fact]
		public void PanelsShowTimingLoggersCustomDataAndPostTheSearches() => Opened("panels.suz", (form, p) =>
		{
			TreeView tree = (TreeView)TestApp.Get<ucTimingDependency>(form, "ucTimingDependency1").Controls[0];
			// Only one node in the timing tree has children. Its text and its first child's text
			// are joined with "/".
			Assert.Equal("R4-1  25 ms/R4-2  50 ms", tree.Nodes.Cast<TreeNode>().Single(n => n.Nodes.Count > 0).Text + "/" + tree.Nodes.Cast<TreeNode>().Single(n => n.Nodes.Count > 0).Nodes[0].Text);
			SPUGHole hole = p.Holes().First();
			// Change groups the logger, custom data and selection edits under one name. The panels
			// show them after RefreshViews.
			p.Change("Logger", () => { hole.Logger = "L1"; hole.CustomData = "Wet"; hole.Selected = true; });
			p.RefreshViews();
			Assert.Contains("L1 R4-1", Rows(TestApp.Get<Control>(form, "ucLoggerAssignment1").Controls[0]));
			Assert.Equal(new[] { "R4-1 Wet" }, Rows(TestApp.Get<Control>(form, "ucSPUGViewCustomData1").Controls[0]));
			var filters = (ListView)TestApp.Get<Control>(form, "ucFilterAndSearch1").Controls[0];
			// The "Loaded" filter is focused and then activated, which selects the matching holes,
			// three of them here.
			filters.Items.Cast<ListViewItem>().Single(i => i.Text == "Loaded").Focused = true;
			TestApp.Call(filters, "OnItemActivate", System.EventArgs.Empty);
			Assert.Equal(3, p.SelectionCount);
			// The cleared dirty flag lets the file close without a question. The timing tree must
			// be empty afterwards.
			p.IsDirty = false;
			TestApp.Call(form, "CloseFile");
			Assert.Empty(tree.Nodes);
		});
	}
}
