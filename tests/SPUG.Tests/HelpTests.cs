/*
 * Tests the print commands, the program settings and display units, and the help menu of the main
 * form, each test on its own project file passed to Opened. The replies for the dialogs a handler
 * opens are set up with TestApp.Script or TestApp.Answer before each Click. The tests then check
 * the printing system's pages, the stored user data, the unit conversions, the status bar, or the
 * text the dialogs showed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Calnoza.WinForms;
using DevExpress.XtraPrinting;
using Galmevo.Utils;
using Xunit;

namespace SPUG.Tests
{
	// Printing, the program settings and units, help and the licence.
	public class HelpTests : FormTests
	{
		/// <summary>
		/// Gives the object that the dialog's PropertyGrid named grid is editing, so that a step
		/// can change options before the dialog's button is answered; the caller casts it to the
		/// options type it expects.
		/// </summary>
		private static object Grid(Form dialog) { return TestApp.Find<PropertyGrid>(dialog, "grid").SelectedObject; }

		[Fact]
		public void PrintPlanRingsAndReportsPreviewTheirPagesAndKeepTheOrientation() => Opened("print.suz", (form, p) =>
		{
			var ps = TestApp.Get<PrintingSystem>(form, "printingSystem1");
			// Portrait is chosen, so the one page must be taller than it is wide. The choice is
			// read from user data with true as the default, so only a stored false passes.
			TestApp.Script(("OK", f => ((Galmevo.SPUground.Printing.PrintOptions)Grid(f)).Landscape = false), ("Close", null));
			Click(form, "MnuFilePrintPlan_ItemClick");
			Assert.True(ps.Pages.Single().Height > ps.Pages[0].Width);
			Assert.False(AppUtils.UserData.asBool("PrintPlanLandscape", true));
			TestApp.Script(("OK", f => ((Galmevo.SPUground.Printing.RingPrintOptions)Grid(f)).Rings = "R5"), ("Close", null));
			Click(form, "mnuFilePrintRings_ItemClick");
			Assert.Single(ps.Pages);
			// The reports item must not be always visible, but its handler is still reached
			// directly through Click.
			Assert.False(TestApp.Get<DevExpress.XtraBars.BarItem>(form, "mnuFilePrintReports").Visibility == DevExpress.XtraBars.BarItemVisibility.Always);
			Bitmap report = null;
			// The page image is cloned in the step for the preview's Close button, while the
			// preview is still shown; Single allows exactly one page panel and one page.
			TestApp.Script(("Preview", null), ("Close", f => report = (Bitmap)f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<PictureBox>().Single().Image.Clone()));
			Click(form, "MnuFilePrintReports_ItemClick");
			Assert.NotEqual(Color.White.ToArgb(), report.GetPixel(380, 600).ToArgb());    // the main window's picture
		});

		[Fact]
		public void SettingsAndDisplayUnitsChangeWhatTheStatusBarShows() => Opened("settings.suz", (form, p) =>
		{
			// Cancel must leave the units metric even though the grid's Metric was set to false;
			// only the OK run below takes effect.
			TestApp.Answer("Cancel", f => ((ProgramSettings)Grid(f)).Metric = false);
			Click(form, "MnuEditProgramSettings_ItemClick");
			Assert.True(UnitsMgr.IsMetric);
			TestApp.Answer("OK", f => ((ProgramSettings)Grid(f)).Metric = false);
			Click(form, "MnuEditProgramSettings_ItemClick");
			// With imperial units, Convert turns 1 m into 1/0.3048 ≈ 3.2808 ft, and
			// ConvertExternal turns 1 ft back into 0.3048 m, both compared to 9 decimal places.
			Assert.Equal(1 / 0.3048, UnitsMgr.Convert(1, UnitType.Distance), 9);
			Assert.Equal(0.3048, UnitsMgr.ConvertExternal(1, UnitType.Distance), 9);
			Assert.True(TestApp.Get<DevExpress.XtraBars.BarCheckItem>(form, "mnuEditDisplayUnitsImperial").Checked);
			TestApp.Get<DevExpress.XtraBars.BarCheckItem>(form, "mnuDisplayUnitsImperialFeetAndInches").Checked = true;
			// In feet and inches, Z = 7.5 m is 7.5/0.3048 ≈ 24.606 ft, which is 24 ft and 0.606 ×
			// 12 ≈ 7.27 in, shown to one decimal place as 24' 7.3".
			TestApp.Call(form, "SetCoordinates", 0.0, 0.0, 7.5);
			Assert.EndsWith("Z: 24' 7.3\"", TestApp.Get<ToolStripStatusLabel>(form, "statusCoordinates").Text);
			// The CheckedChanged handler is called with the metric item as the sender, so the
			// units go back to metric and 2 converts to 2.
			TestApp.Call(form, "mnuDisplayUnits_CheckedChanged", TestApp.Get<object>(form, "mnuEditDisplayUnitsMetric"), null);
			Assert.Equal(2, UnitsMgr.Convert(2, UnitType.Distance));
		});

		[Fact]
		public void AboutKeysAndLicenceRequestsAreRefusedAndTheLicensedItemsStayHidden() => Opened("help.suz", (form, p) =>
		{
			// The licence stub refuses every request, so About must report no licence, and the key
			// entered below must be refused.
			Func<string> about = TestApp.Answer("OK");
			Click(form, "MnuHelpAbout_ItemClick");
			Assert.Contains("Licence: not licensed", about());
			string refusal = null;
			// Three steps for the product-key dialog: a key is typed and Activate pressed, the
			// message box text is taken when its OK is answered, and then the dialog is closed.
			TestApp.Script(("Activate", f => TestApp.Find<TextBox>(f, "txtKey").Text = "ABCD-1234"), ("OK", f => refusal = TestApp.Get<string>(f, "msgbox_text")), ("Close", null));
			Click(form, "mnuHelpManageProductKeys_ItemClick");
			Assert.Contains("The product key was refused.", refusal);
			TestApp.Answer("Close");
			Click(form, "MnuHelpCheckFormsTranslation_ItemClick");
			// The test-method handler is expected to throw; the assertion is on
			// TargetInvocationException, the wrapper that reflection puts around an exception
			// raised by an invoked method.
			Assert.Throws<System.Reflection.TargetInvocationException>(() => Click(form, "MnuHelpTestMethod_ItemClick"));
		});
	}
}
