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
		public void StartShowsShellAndIgnoresAFileThatIsNotSuz()
		{
			using (var form = TestApp.Start("plan.txt"))
			{
				Assert.True(form.Visible);
				Assert.True(TestApp.Get<Bar>(form, "barMainMenu").Visible);
				Assert.Contains(form.Controls.OfType<MenuStrip>().Single().Items.Cast<ToolStripItem>(), i => i.Text.Replace("&", "") == "File");
				Assert.Same(form, TestApp.Get<DockPanel>(form, "dockRingManager").FindForm());
				Assert.Equal("", TestApp.Get<string>(form, "_FileName"));
				Assert.Null(TestApp.Get<object>(form, "_Project"));
				form.Close();
			}
		}

		[Fact]
		public void FirstStartAsksEulaOnceAndDeclineCloses()
		{
			TestApp.Answered(false);
			try
			{
				TestApp.Answer("Decline");
				var declined = TestApp.Start();
				Assert.True(declined.IsDisposed);
				Assert.False(AppUtils.UserData.asBool("General/EULAAccepted", false));

				TestApp.Answer("Accept");
				var ceip = TestApp.Answer("No");
				using (var form = TestApp.Start())
				{
					Assert.False(form.IsDisposed);
					Assert.NotNull(ceip());
					Assert.True(AppUtils.UserData.asBool("General/EULAAccepted", false));
					Assert.True(AppUtils.UserData.asBool("General/CEIPAnswered", false));
					form.Close();
				}
			}
			finally { TestApp.Answered(true); }
		}

		[Fact]
		public void ExitStoresLayoutVisibilityAndRecentFilesForTheNextStart()
		{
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
				form.Bounds = new System.Drawing.Rectangle(40, 30, 900, 700);
				form.Close();
			}
			Assert.Single(AppUtils.UserData.asStringArray("Files/MainFileMRU"), recent);
			Assert.Equal(recent, AppUtils.UserData.asStringArray("Files/MainFileMRU").Last());
			using (var form = TestApp.Start())
			{
				var visibility = TestApp.Get<System.Collections.Generic.Dictionary<Bar, bool>>(form, "_BarVisibility");
				Assert.False(visibility[TestApp.Get<Bar>(form, "barEBSTools")]);
				Assert.True(visibility[TestApp.Get<Bar>(form, "barViewTools")]);
				Assert.Equal(DockVisibility.Hidden, TestApp.Get<DockPanel>(form, "dockRingManager").Visibility);
				Assert.Equal(recent, TestApp.Get<System.Collections.Generic.List<string>>(form, "_MRUFiles").First());
				Assert.Equal(new System.Drawing.Rectangle(40, 30, 900, 700), form.Bounds);
				TestApp.Get<DockPanel>(form, "dockRingManager").Visibility = DockVisibility.Visible;
				form.Close();
			}
		}

		[Fact]
		public void RestoreUILayoutBringsBackTheLayoutOfTheStart()
		{
			using (var form = TestApp.Start())
			{
				var item = TestApp.Get<BarItem>(form, "mnuFileNew");
				item.Visibility = BarItemVisibility.Never;
				TestApp.Call(form, "MnuHelpRestoreUILayout_ItemClick", null, null);
				Assert.Equal(BarItemVisibility.Always, item.Visibility);
				form.Close();
			}
		}

		[Fact]
		public void StatusTextAndErrorNotificationWithReplay()
		{
			using (var form = TestApp.Start())
			{
				TestApp.Call(form, "SetStatus", "Ready");
				Assert.Equal("Ready", TestApp.Get<ToolStripStatusLabel>(form, "statusLabel").Text);
				TestApp.Call(form, "SetProgress", 40);
				Assert.Equal(40, TestApp.Get<ToolStripProgressBar>(form, "statusProgress").Value);
				var view = TestApp.Get<Control>(form, "glControl1");
				TestApp.Call(view, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, view.Width / 2 + 50, view.Height / 2, 0));
				float x = (view.Width / 2 + 50 - view.Width / 2f) * 100f / view.Height, y = -(view.Height / 2 - view.Height / 2f) * 100f / view.Height;
				Assert.Equal(string.Format("X: {0:F2}  Y: {1:F2}  Z: 0.00", x, y), TestApp.Get<ToolStripStatusLabel>(form, "statusCoordinates").Text);

				NotificationMgr.PostNotification(new NotificationInformError { InformMessage = "Disk full" });
				Application.DoEvents();
				var toaster = TestApp.Get<TaskbarNotifier>(form, "_TaskbarNotifier");
				Assert.True(toaster.Visible);
				Assert.True(TestApp.Get<BarItem>(form, "barButtonNotification").Enabled);
				Assert.Equal("Disk full", TestApp.Get<string>(form, "_LastTaskbarNotifierMessage"));
				toaster.Hide();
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
				TestApp.Call(form, "MnuHelpLogfileDebug_ItemClick", null, null);
				Assert.NotEqual(level, LogFile.Instance.DiagnosticLevel);
				TestApp.Call(form, "MnuHelpLogfile_Popup", null, System.EventArgs.Empty);
				Assert.Equal(LogFile.Instance.DiagnosticLevel == LogLevel.debug, TestApp.Get<BarCheckItem>(form, "mnuHelpLogfileDebug").Checked);
				AppUtils.LogDebug("debug line");
				Assert.Equal(LogFile.Instance.DiagnosticLevel == LogLevel.debug, File.ReadAllText(LogFile.Instance.FileName).Contains("debug line"));
				TestApp.Call(form, "MnuHelpLogfileDebug_ItemClick", null, null);
				Assert.Equal(level, LogFile.Instance.DiagnosticLevel);
				form.Close();
			}
		}
	}
}
