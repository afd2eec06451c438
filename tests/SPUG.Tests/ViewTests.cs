using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galmevo.EVLibrary;
using Galmevo.SHOTPlusUG;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Controls;
using Galmevo.SPUground.Entities;
using Galmevo.SPUground.Tools;
using Galmevo.Utils;
using OpenTK;
using Xunit;

namespace SPUG.Tests
{
	// Jobs C1 and C6: the 3D view of the project, and ring view from the ring manager and the ring view controls.
	public class ViewTests : FormTests
	{
		private static void Press(SPUGMainForm form, string text) { TestApp.Get<ucRingViewControls>(form, "ucRingViewControls1").Controls[0].Controls.OfType<Button>().Single(b => b.Text == text).PerformClick(); }

		[Fact]
		public void ViewDrawsTheShownItemsAndZoomsAllToThem()
		{
			using (var form = TestApp.Open("view.suz"))
			{
				var view = TestApp.Get<EVOpenGLControl>(form, "glControl1");
				Click(form, "MnuViewZoomAll_ItemClick");
				Assert.Equal(new Vector3(0, 1, 7.5f), view.Viewport.WorldCentre);    // the middle of the holes, polygon and text
				Click(form, "mnuViewPlanView_ItemClick");
				Assert.Equal(-Vector3.UnitZ, view.Viewport.EyeLine);
				string image = Path.Combine(TestApp.DataFolder, "view.jpg");
				TestApp.Call(form, "SaveScreenBitmapToFile", image);
				using (var drawn = new System.Drawing.Bitmap(image))
					Assert.Equal(view.Size, drawn.Size);
				using (System.Drawing.Bitmap drawn = view.Capture())
				{
					var pixels = new int[drawn.Width * drawn.Height];
					var data = drawn.LockBits(new System.Drawing.Rectangle(0, 0, drawn.Width, drawn.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					System.Runtime.InteropServices.Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
					drawn.UnlockBits(data);
					Assert.Contains(System.Drawing.Color.Orange.ToArgb(), pixels);    // the ANFO decks
				}
				var project = Project(form);
				TestApp.Call(form, "btnTextLeft_Click", null, null);
				TestApp.Call(form, "btnTextCWise_Click", null, null);
				Assert.Equal(new Vector2(2, 15), new Vector2(project.HoleVisibilityMgr.Xoffset, project.HoleVisibilityMgr.Angle));
				TestApp.Call(form, "btnTextReset_Click", null, null);
				Assert.Equal(0, project.HoleVisibilityMgr.Xoffset + project.HoleVisibilityMgr.Angle);
				project.LayerManager.LayerByID(1).Visible = false;
				project.RefreshViews();
				Assert.Equal(2, view.ViewObjects.Count);    // the holes and the tie are on the hidden layer
				form.Close();
			}
		}

		// The view looking down on everything.
		private static EVOpenGLControl PlanView(SPUGMainForm form)
		{
			Click(form, "mnuViewPlanView_ItemClick");
			Click(form, "MnuViewZoomAll_ItemClick");
			return TestApp.Get<EVOpenGLControl>(form, "glControl1");
		}

		private static void Tool(SPUGMainForm form, string button) { TestApp.Call(TestApp.Get<ToolManager>(form, "_ToolManager"), "Button_ItemClick", null, new DevExpress.XtraBars.ItemClickEventArgs(TestApp.Get<DevExpress.XtraBars.BarItem>(form, button))); }
		private static void ClickAt(EVOpenGLControl view, Vector3 at, params string[] events)
		{
			Vector3 p = view.WorldToScreen(at);
			foreach (string e in events.DefaultIfEmpty("OnMouseDown").Concat(events.Length == 0 ? new[] { "OnMouseUp" } : new string[0]))
				TestApp.Call(view, e, new MouseEventArgs(MouseButtons.Left, 1, (int)p.X, (int)p.Y, 0));
		}

		[Fact]
		public void ToolsMoveTheViewSelectMeasureAndDrawOnTheirLayers()
		{
			using (var form = TestApp.Open("tools.suz"))
			{
				var project = Project(form);
				var view = TestApp.Get<EVOpenGLControl>(form, "glControl1");
				Click(form, "mnuViewPlanView_ItemClick");
				float size = view.Viewport.ViewSize;
				Tool(form, "mnuZoomInTool");
				Assert.Equal(size / 2, view.Viewport.ViewSize);
				Tool(form, "mnuPanTool");
				Vector3 centre = view.Viewport.WorldCentre;
				TestApp.Call(view, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0));
				TestApp.Call(view, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 1, 150, 100, 0));
				Assert.Equal(centre.X - 50 * view.Viewport.ViewSize / view.Height, view.Viewport.WorldCentre.X, 3);
				Tool(form, "mnuPanTool");    // put down again
				Click(form, "MnuViewZoomAll_ItemClick");

				Tool(form, "mnuEVSelectTool");
				ClickAt(view, new Vector3(-1, 0, 7.5f));    // the collar of R4-1, seen from above
				Assert.Equal("R4-1", ((SPUGHole)project.Selected().Single()).ID);

				Tool(form, "mnuMeasureTool");
				Assert.Equal(34, project.LayerManager.CurrentLayerID);
				ClickAt(view, new Vector3(0, 0, 7.5f));
				ClickAt(view, new Vector3(3, 4, 7.5f));
				Assert.Equal(5, double.Parse(TestApp.Get<ToolStripStatusLabel>(form, "statusLabel").Text.Split(' ')[1]), 0);    // to the pixel

				Tool(form, "mnuPolylineTool");
				foreach (var p in new[] { new Vector3(0, 6, 7.5f), new Vector3(4, 6, 7.5f), new Vector3(4, 9, 7.5f) })
					ClickAt(view, p);
				ClickAt(view, new Vector3(4, 9, 7.5f), "OnMouseDoubleClick");
				project.SelectAll();
				PolylineClass line = project.Selected().OfType<PolylineClass>().Single(l => l.Type == PolylineClassType.Polyline);
				Assert.Equal(3, line.Vertices.Count);
				Assert.Equal(33, line.Layer);
				Assert.Equal("Polyline", project.UndoManager.NextUndoDescription());

				Tool(form, "mnuTextTool");
				TestApp.Answer("OK", f => TestApp.Find<TextBox>(f, "txtValue").Text = "Stope");
				ClickAt(view, new Vector3(2, 2, 7.5f));
				project.SelectAll();
				Assert.Equal(7, project.Selected().OfType<TextClass>().Single(t => t.Text == "Stope").Layer);
				project.IsDirty = false;
				form.Close();
			}
		}

		[Fact]
		public void HoleToolsTieLoadAndTimeFromThePaletteAndTheEbsTool()
		{
			using (var form = TestApp.Open("tie.suz"))
			{
				var project = Project(form);
				EVOpenGLControl view = PlanView(form);
				var buttons = TestApp.Get<ucISPalette>(form, "ucISPalette1").Controls[0].Controls.OfType<CheckBox>().ToList();
				Assert.Equal(11, buttons.Count);    // the library's six delays and five products
				TestApp.Call(buttons.Single(b => b.Text == "42"), "OnClick", EventArgs.Empty);
				TestApp.Call(buttons.Single(b => b.Text == "Emul"), "OnClick", EventArgs.Empty);
				Tool(form, "mnuTieTool");
				ClickAt(view, new Vector3(0, 0, 0));
				ClickAt(view, new Vector3(1, 0, 0));
				project.SelectAll();
				Assert.Contains(project.Selected().OfType<TieClass>(), t => t.FromHole + t.ToHole + t.Delay == "R4-2R4-342");
				Tool(form, "mnuLoadingTool");
				ClickAt(view, new Vector3(1, 0, 0));
				SPUGCharge deck = project.Holes().Single(h => h.ID == "R4-3").Charges.Single();
				Assert.Equal("Emulsion " + Math.Sqrt(25 + 144), deck.Product + " " + deck.Length);

				Tool(form, "mnuEBSSetTool");
				ClickAt(view, new Vector3(-1, 0, 0));
				ClickAt(view, new Vector3(0, 0, 0));
				Func<string, double> time = id => project.Holes().Single(h => h.ID == id).Charges.Single(c => c.EBS).MeanTime;
				Assert.Equal(new[] { 0.0, 25 }, new[] { time("R4-1"), time("R4-2") });    // the EBS tool's next time, then a step on
				Tool(form, "mnuEbsAdjustTimingTool");
				TestApp.Answer("OK", f => TestApp.Find<TextBox>(f, "txtValue").Text = "-5");
				ClickAt(view, new Vector3(0, 0, 0));
				Assert.Equal(20, time("R4-2"));
				Tool(form, "mnuEbsLeadinTool");
				ClickAt(view, new Vector3(-1.02f, 0, 0));
				ClickAt(view, new Vector3(0, 0, 0));
				ClickAt(view, new Vector3(0, 0, 0), "OnMouseDoubleClick");
				project.SelectAll();
				Assert.Contains(project.Selected().OfType<PolylineClass>(), l => string.Join(" ", l.Vertices) == "-1; 0; 0 0; 0; 0.5");    // snapped to the collars
				project.IsDirty = false;
				form.Close();
			}
		}

		[Fact]
		public void PlanAndSectionToolsShowTheirPlanesAndClipKeepsThePiecesInside()
		{
			using (var form = TestApp.Open("planes.suz"))
			{
				var project = Project(form);
				EVOpenGLControl view = PlanView(form);
				project.Add("Line", new PolylineClass { Vertices = { new T3DVector(-10, 0, 0), new T3DVector(10, 0, 0) } });
				project.RefreshViews();
				Tool(form, "mnuToolsGeneralClipPolylines");
				ClickAt(view, new Vector3(-8, -1, 0));    // a corner of the polygon
				project.SelectAll();
				Assert.Equal("-8 8", string.Join(" ", project.Selected().OfType<PolylineClass>().Single(l => l.Type == PolylineClassType.Polyline).Vertices.Select(v => Math.Round(v.X))));

				Tool(form, "mnuToolsPlanTool");
				ClickAt(view, new Vector3(0, 0, 7.5f));
				Assert.Same(project.RingManager.Plans.Single(), TestApp.Get<IRingViewable>(form, "_RingViewItem"));
				Assert.True(TestApp.Get<DevExpress.XtraBars.BarItem>(form, "mnuToolsSectionTool").Enabled);
				Tool(form, "mnuToolsSectionTool");
				ClickAt(view, new Vector3(0, -5, 7.5f));
				ClickAt(view, new Vector3(0, 5, 7.5f));
				Assert.Same(project.RingManager.Sections.Single(), TestApp.Get<IRingViewable>(form, "_RingViewItem"));
				Assert.Equal(0, view.Viewport.EyeLine.Z, 3);
				project.IsDirty = false;
				form.Close();
			}
		}

		[Fact]
		public void RingManagerEntersRingViewAndTheControlsStepReverseAndKeepViews()
		{
			using (var form = TestApp.Open("rings.suz"))
			{
				var project = Project(form);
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
