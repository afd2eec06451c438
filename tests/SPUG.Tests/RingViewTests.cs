using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galmevo.EVLibrary;
using Galmevo.SHOTPlusUG;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Controls;
using Galmevo.SPUground.Entities;
using OpenTK;
using Xunit;

namespace SPUG.Tests
{
	// Job C6: ring view from the ring manager and the ring view controls.
	public class RingViewTests : System.IDisposable
	{
		public void Dispose() { Galmevo.Utils.DataFileMgr.CheckForRecovery().ForEach(File.Delete); }

		private static void Press(SPUGMainForm form, string text) { TestApp.Get<ucRingViewControls>(form, "ucRingViewControls1").Controls[0].Controls.OfType<Button>().Single(b => b.Text == text).PerformClick(); }

		[Fact]
		public void RingManagerEntersRingViewAndTheControlsStepReverseAndKeepViews()
		{
			string path = TestApp.Data("sixholes.suz", "rings.suz");
			using (var form = TestApp.Start())
			{
				TestApp.Set(form, "_FileName", path);
				TestApp.Call(form, "OpenFile");
				var project = TestApp.Get<SPUGBlast>(form, "_Project");
				var view = TestApp.Get<EVOpenGLControl>(form, "glControl1");
				var tree = (TreeView)TestApp.Get<ucRingManager>(form, "ucRingManager1").Controls[0];
				TestApp.Call(tree, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(tree.Nodes[0], MouseButtons.Left, 2, 0, 0));
				SPUGBasePlane r4 = project.RingManager.Rings[0];
				Assert.Same(r4, TestApp.Get<IRingViewable>(form, "_RingViewItem"));
				Assert.Equal(Vector3.UnitY, view.Viewport.EyeLine);    // square onto the ring's plane (y = 0)
				Assert.Equal(new Vector3(0, 0, 39.5f / 6), view.Viewport.WorldCentre);
				Assert.Equal(-5, ((TrackBar)TestApp.Get<ucRingViewControls>(form, "ucRingViewControls1").Controls[0].Controls[0]).Minimum);

				Press(form, "Reverse");
				Assert.Equal(-Vector3.UnitY, view.Viewport.EyeLine);
				Press(form, ">");
				Assert.Same(project.RingManager.Rings[1], TestApp.Get<IRingViewable>(form, "_RingViewItem"));
				Press(form, "<");
				Assert.Equal(-Vector3.UnitY, view.Viewport.EyeLine);    // R4 keeps its reversed view
				((NumericUpDown)TestApp.Get<ucRingViewControls>(form, "ucRingViewControls1").Controls[0].Controls.OfType<NumericUpDown>().Single()).Value = 2;
				Press(form, "Save");
				view.ZoomIn();
				Press(form, "Restore");
				Assert.Equal(r4.GetRingView(2).ViewSize, view.Viewport.ViewSize);

				TestApp.Set(form, "_FileName", path);
				TestApp.Call(form, "SaveFile");
				Press(form, "Exit");
				Assert.Null(TestApp.Get<IRingViewable>(form, "_RingViewItem"));
				TestApp.Call(form, "OpenFile");
				Assert.Equal(r4.GlobalId, ((SPUGBasePlane)TestApp.Get<IRingViewable>(form, "_RingViewItem")).GlobalId);
				Press(form, "<");
				Assert.Null(TestApp.Get<IRingViewable>(form, "_RingViewItem"));    // past the first ring
				form.Close();
			}
		}
	}
}
