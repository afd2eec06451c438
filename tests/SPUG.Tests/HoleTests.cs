using System.Linq;
using System.Windows.Forms;
using Galmevo.SPUground.Entities;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Forms;
using Xunit;

namespace SPUG.Tests
{
	// Jobs E1 to E5: finding holes, EBS, loading rules, resources.
	public class HoleTests : FormTests
	{
		[Fact]
		public void FindHolesByIdWithWildcardsFindNextWrapsAndByState()
		{
			using (var form = TestApp.Open("find.suz"))
			{
				var p = Project(form);
				var status = TestApp.Get<ToolStripStatusLabel>(form, "statusLabel");
				Click(form, "mnuToolsHolesFindHolesByID_ItemClick");
				var dialog = TestApp.Get<frmFindHoleByIDDlg>(form, "findByHoleIDDialog");
				TestApp.Find<TextBox>(dialog, "txtCriteria").Text = "r4-?";
				TestApp.Find<CheckBox>(dialog, "chkWildcards").Checked = true;
				TestApp.Find<Button>(dialog, "btnFindAll").PerformClick();
				Assert.Equal(new[] { "R4-1", "R4-2", "R4-3" }, p.Selected().Cast<SPUGHole>().Select(h => h.ID));
				Assert.Equal("Found 3 hole(s) with ID \"r4-?\".", status.Text);
				Click(form, "mnuToolsHolesFindHolesNext_ItemClick");
				Click(form, "mnuToolsHolesFindHolesNext_ItemClick");
				Assert.Equal("R4-2", ((SPUGHole)p.Selected().Single()).ID);
				Click(form, "mnuToolsHolesFindHolesNext_ItemClick");
				Click(form, "mnuToolsHolesFindHolesNext_ItemClick");
				Assert.Equal("R4-1", ((SPUGHole)p.Selected().Single()).ID);    // past the last, the first again

				Click(form, "mnuToolsHolesFindHolesEmpty_ItemClick");
				Assert.Equal(new[] { "R4-3", "R5-2", "R5-3" }, p.Selected().Cast<SPUGHole>().Select(h => h.ID));
				Assert.Equal(0, p.FindAllHolesWithUnprogrammedEBSInits(false));    // every EBS deck has its ID
				Assert.Equal(System.Tuple.Create(1, 1), p.FindNextMatchingHoleByEBSInitID("E1002", false, true, FindHoleMode.ByEBSInitID));
				Assert.Equal("R4-2", ((SPUGHole)p.Selected().Single()).ID);
				dialog.Close();
				form.Close();
			}
		}
	}
}
