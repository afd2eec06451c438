/*
 * These tests check how the main window starts and closes. Each test starts a window with
 * TestApp.Start, calls private handlers by name with TestApp.Call, reads private fields with
 * TestApp.Get, and then closes the window. Settings persist in AppUtils.UserData, so a second
 * Start in the same test sees what the first window stored when it closed. The tests put back the
 * EULA answers, the log level and the ring panel's visibility after changing them.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calnoza.Utils.IO;
using Calnoza.WinForms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using Xunit;

namespace SPUG.Tests
{
	public class ShellTests
	{
		[Fact]
		public void FirstStartAsksEulaOnceDeclineClosesAndAFileThatIsNotSuzIsIgnored()
		{
			// Clearing both answers makes the next start behave as a first run. The finally block
			// sets them again so later tests start without the questions.
			TestApp.Answered(false);
			try
			{
				// A timer clicks "Decline" on the next modal dialog that shows that button.
				// Declining makes Start return a window that is already disposed.
				TestApp.Answer("Decline");
				Assert.True(TestApp.Start().IsDisposed);
				Assert.False(AppUtils.UserData.asBool("General/EULAAccepted", false));

				TestApp.Answer("Accept");
				// A second timer answers the CEIP question. The returned function gives that
				// dialog's label and text-box text, and it stays null unless the dialog appeared.
				var ceip = TestApp.Answer("No");
				using (var form = TestApp.Start("plan.txt"))
				{
					Assert.False(form.IsDisposed);
					Assert.Null(TestApp.Get<object>(form, "_Project"));
					Assert.NotNull(ceip());
					Assert.True(AppUtils.UserData.asBool("General/EULAAccepted", false));
					Assert.True(AppUtils.UserData.asBool("General/CEIPAnswered", false));
					Assert.False(SHOTPlus.Services.AnalyticsService.Instance.Enabled);    // declined
					form.Close();
				}
			}
			finally { TestApp.Answered(true); }
		}

		[Fact]
		public void ExitStoresLayoutVisibilityAndRecentFilesForTheNextStart()
		{
			// The file only needs to exist. It is added to the MRU list twice, and the stored list
			// must still hold it once.
			string recent = Path.Combine(TestApp.DataFolder, "recent.suz");
			File.WriteAllText(recent, "");
			using (var form = TestApp.Start())
			{
				var bar = TestApp.Get<Bar>(form, "barEBSTools");
				bar.Visible = true;
				bar.Visible = false;    // the user closes the EBS bar
				TestApp.Get<DockPanel>(form, "dockRingManager").Visibility = DockVisibility.Hidden;
				TestApp.Call(form, "AddToMostRecentFiles", recent, TestApp.Get<BarListItem>(form, "mnuFileRecentFiles"));
				TestApp.Call(form, "AddToMostRecentFiles", recent, TestApp.Get<BarListItem>(form, "mnuFileRecentFiles"));
				form.Close();
			}
			Assert.Single(AppUtils.UserData.asStringArray("Files/MainFileMRU"), recent);
			// This second start reads back what the first close stored: the bar's remembered
			// visibility, the hidden dock panel and the head of the MRU list.
			using (var form = TestApp.Start())
			{
				Assert.False(TestApp.Get<System.Collections.Generic.Dictionary<Bar, bool>>(form, "_BarVisibility")[TestApp.Get<Bar>(form, "barEBSTools")]);
				Assert.Equal(DockVisibility.Hidden, TestApp.Get<DockPanel>(form, "dockRingManager").Visibility);
				Assert.Equal(recent, TestApp.Get<System.Collections.Generic.List<string>>(form, "_MRUFiles").First());
				// Showing the ring panel again means it is stored as visible, so later starts see
				// it shown.
				TestApp.Get<DockPanel>(form, "dockRingManager").Visibility = DockVisibility.Visible;
				form.Close();
			}
		}

		[Fact]
		public void StatusTextAndErrorNotificationWithReplay()
		{
			using (var form = TestApp.Start())
			{
				var view = TestApp.Get<Galmevo.EVLibrary.EVOpenGLControl>(form, "glControl1");
				// A move with no buttons at (10, 10) sets the coordinate label. The expected text
				// is the same point converted by ScreenToWorld, with two decimals per axis.
				TestApp.Call(view, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 10, 10, 0));
				OpenTK.Vector3 at = view.ScreenToWorld(new System.Drawing.Point(10, 10));
				Assert.Equal(string.Format("X: {0:F2}  Y: {1:F2}  Z: {2:F2}", at.X, at.Y, at.Z), TestApp.Get<ToolStripStatusLabel>(form, "statusCoordinates").Text);

				TestApp.Call(form, "mnuHelpRequestBlastIqLicence_ItemClick", null, null);    // refused
				// Pumping messages lets the refusal show its taskbar notification.
				Application.DoEvents();
				var toaster = TestApp.Get<TaskbarNotifier>(form, "_TaskbarNotifier");
				Assert.True(toaster.Visible);
				toaster.Hide();
				// The notification button shows the hidden notifier again.
				TestApp.Call(form, "BarButtonNotification_ItemClick", null, null);
				Assert.True(toaster.Visible);
				form.Close();
			}
		}

		[Fact]
		public void LogMenuTogglesDebugLoggingAndShowsTheCheckMark()
		{
			using (var form = TestApp.Start())
			{
				var level = LogFile.Instance.DiagnosticLevel;
				// The first click moves the level away from its starting value, and the second
				// click puts it back.
				TestApp.Call(form, "MnuHelpLogfileDebug_ItemClick", null, null);
				Assert.NotEqual(level, LogFile.Instance.DiagnosticLevel);
				// The popup handler sets the check mark from whether the level is debug.
				TestApp.Call(form, "MnuHelpLogfile_Popup", null, System.EventArgs.Empty);
				Assert.Equal(LogFile.Instance.DiagnosticLevel == LogLevel.debug, TestApp.Get<BarCheckItem>(form, "mnuHelpLogfileDebug").Checked);
				TestApp.Call(form, "MnuHelpLogfileDebug_ItemClick", null, null);
				form.Close();
			}
		}
	}
}
