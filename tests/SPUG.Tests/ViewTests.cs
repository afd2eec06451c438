/*
 * These tests drive the 3D view and its tools on copies of test projects opened by
 * FormTests.Opened. World points are turned into screen pixels with WorldToScreen and sent as
 * mouse events to the OpenGL control's own handlers. A tool is chosen by calling the tool
 * manager's click handler with that tool's bar item, as a toolbar click would. PlanView switches
 * to plan view and zooms to everything first, so that every world point used by a test falls on
 * screen. The assertions read the project's selection, layers, charges and ring manager, along
 * with the form's private ring-view item.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Galmevo.EVLibrary;
using Galmevo.SHOTPlusUG;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Controls;
using Galmevo.SPUground.Entities;
using Galmevo.Utils;
using OpenTK;
using Xunit;

namespace SPUG.Tests
{
	// The 3D view, its tools and ring view.
	public class ViewTests : FormTests
	{
		/// <summary>
		/// The buttons sit in the first child of the ring view controls. Single throws unless
		/// exactly one button has the given text.
		/// </summary>
		private static void Press(SPUGMainForm form, string text) { TestApp.Get<ucRingViewControls>(form, "ucRingViewControls1").Controls[0].Controls.OfType<Button>().Single(b => b.Text == text).PerformClick(); }

		[Fact]
		public void ViewDrawsTheShownItemsAndZoomsAllToThem() => Opened("view.suz", (form, p) =>
		{
			var view = TestApp.Get<EVOpenGLControl>(form, "glControl1");
			Click(form, "MnuViewZoomAll_ItemClick");
			Assert.Equal(new Vector3(0, 1, 7.5f), view.Viewport.WorldCentre);    // the middle of the holes, polygon and text
			Click(form, "mnuViewPlanView_ItemClick");
			// The rendered bitmap is scanned pixel by pixel, with index i giving x = i % width and
			// y = i / width, looking for any orange pixel.
			using (System.Drawing.Bitmap drawn = view.Capture())
				Assert.Contains(System.Drawing.Color.Orange.ToArgb(), Enumerable.Range(0, drawn.Width * drawn.Height).Select(i => drawn.GetPixel(i % drawn.Width, i / drawn.Width).ToArgb()));    // the ANFO decks
		});

		// The view looking down on everything.
		private static EVOpenGLControl PlanView(SPUGMainForm form)
		{
			Click(form, "mnuViewPlanView_ItemClick");
			Click(form, "MnuViewZoomAll_ItemClick");
			return TestApp.Get<EVOpenGLControl>(form, "glControl1");
		}

		/// <summary>
		/// The sender is null and the event arguments carry the named bar item, which is how the
		/// tool manager tells which tool was chosen.
		/// </summary>
		internal static void Tool(SPUGMainForm form, string button) { TestApp.Call(TestApp.Get<ToolManager>(form, "_ToolManager"), "Button_ItemClick", null, new DevExpress.XtraBars.ItemClickEventArgs(TestApp.Get<DevExpress.XtraBars.BarItem>(form, button))); }
		private static void ClickAt(EVOpenGLControl view, Vector3 at, params string[] events)
		{
			// WorldToScreen gives fractional pixel positions, and these are truncated to whole
			// pixels for the mouse event.
			Vector3 p = view.WorldToScreen(at);
			// With no event names this sends OnMouseDown then OnMouseUp, which is a click. With
			// names, only those events are sent, so passing "OnMouseDoubleClick" sends just that
			// one event.
			foreach (string e in events.DefaultIfEmpty("OnMouseDown").Concat(events.Length == 0 ? new[] { "OnMouseUp" } : new string[0]))
				TestApp.Call(view, e, new MouseEventArgs(MouseButtons.Left, 1, (int)p.X, (int)p.Y, 0));
		}

		[Fact]
		public void ToolsMoveTheViewSelectMeasureAndDrawOnTheirLayers() => Opened("tools.suz", (form, p) =>
		{
			var view = TestApp.Get<EVOpenGLControl>(form, "glControl1");
			Click(form, "mnuViewPlanView_ItemClick");
			float size = view.Viewport.ViewSize;
			Tool(form, "mnuZoomInTool");
			// The zoom-in tool halves the view size, so 40 becomes 20. Zooming to everything
			// afterwards brings back the whole project for the clicks that follow.
			Assert.Equal(size / 2, view.Viewport.ViewSize);
			Click(form, "MnuViewZoomAll_ItemClick");

			Tool(form, "mnuEVSelectTool");
			ClickAt(view, new Vector3(-1, 0, 7.5f));    // the collar of R4-1, seen from above
			Assert.Equal("R4-1", ((SPUGHole)p.Selected().Single()).ID);

			Tool(form, "mnuMeasureTool");
			// Choosing the measure tool makes layer 34 current.
			Assert.Equal(34, p.LayerManager.CurrentLayerID);
			ClickAt(view, new Vector3(0, 0, 7.5f));
			ClickAt(view, new Vector3(3, 4, 7.5f));
			// From (0, 0) to (3, 4) the distance is √(9 + 16) = 5. The status text's second word
			// is compared with no decimal places, so pixel rounding of the two clicks does not
			// matter.
			Assert.Equal(5, double.Parse(TestApp.Get<ToolStripStatusLabel>(form, "statusLabel").Text.Split(' ')[1]), 0);    // to the pixel

			Tool(form, "mnuPolylineTool");
			foreach (var at in new[] { new Vector3(0, 6, 7.5f), new Vector3(4, 6, 7.5f), new Vector3(4, 9, 7.5f) })
				ClickAt(view, at);
			// The double-click on the last vertex ends the line. The count of three checks that it
			// adds no fourth vertex.
			ClickAt(view, new Vector3(4, 9, 7.5f), "OnMouseDoubleClick");
			p.SelectAll();
			PolylineClass line = p.Selected().OfType<PolylineClass>().Single(l => l.Type == PolylineClassType.Polyline);
			Assert.Equal(3, line.Vertices.Count);
			Assert.Equal(33, line.Layer);
		});

		[Fact]
		public void HoleToolsTieLoadAndTimeFromThePaletteAndTheEbsTool() => Opened("tie.suz", (form, p) =>
		{
			EVOpenGLControl view = PlanView(form);
			// The blast properties dialog is cancelled, but opening it still reloads the palette
			// that is read next.
			TestApp.Answer("Cancel");
			Click(form, "MnuEditBlastProperties_ItemClick");    // a reload
			var buttons = TestApp.Get<ucISPalette>(form, "ucISPalette1").Controls[0].Controls.OfType<CheckBox>().ToList();
			Assert.Equal(11, buttons.Count);    // the library's six delays and five products
			// Clicking the "42" and "Emul" boxes chooses the delay and product that the tie and
			// loading tools then apply.
			TestApp.Call(buttons.Single(b => b.Text == "42"), "OnClick", EventArgs.Empty);
			TestApp.Call(buttons.Single(b => b.Text == "Emul"), "OnClick", EventArgs.Empty);
			Tool(form, "mnuTieTool");
			ClickAt(view, new Vector3(0, 0, 0));
			ClickAt(view, new Vector3(1, 0, 0));
			p.SelectAll();
			// A tie from R4-2 to R4-3 with delay 42 joins into "R4-2R4-342".
			Assert.Contains(p.Selected().OfType<TieClass>(), t => t.FromHole + t.ToHole + t.Delay == "R4-2R4-342");
			Tool(form, "mnuLoadingTool");
			ClickAt(view, new Vector3(1, 0, 0));
			SPUGCharge deck = p.Holes().Single(h => h.ID == "R4-3").Charges.Single();
			// The deck length is expected to be √(25 + 144) = 13, so the text is "Emulsion 13".
			Assert.Equal("Emulsion " + Math.Sqrt(25 + 144), deck.Product + " " + deck.Length);

			Tool(form, "mnuEBSSetTool");
			ClickAt(view, new Vector3(-1, 0, 0));
			ClickAt(view, new Vector3(0, 0, 0));
			// Single requires each hole to have exactly one EBS charge.
			Func<string, double> time = id => p.Holes().Single(h => h.ID == id).Charges.Single(c => c.EBS).MeanTime;
			Assert.Equal(new[] { 0.0, 25 }, new[] { time("R4-1"), time("R4-2") });    // the EBS tool's next time, then a step on
		});

		[Fact]
		public void PlanAndSectionToolsShowTheirPlanesAndClipKeepsThePiecesInside() => Opened("planes.suz", (form, p) =>
		{
			EVOpenGLControl view = PlanView(form);
			// The line runs from x = −10 to x = 10, across the polygon.
			p.Add("Line", new PolylineClass { Vertices = { new T3DVector(-10, 0, 0), new T3DVector(10, 0, 0) } });
			p.RefreshViews();
			Tool(form, "mnuToolsGeneralClipPolylines");
			ClickAt(view, new Vector3(-8, -1, 0));    // a corner of the polygon
			p.SelectAll();
			// Rounded X values of −8 and 8 show that clipping kept only the stretch inside the
			// polygon.
			Assert.Equal("-8 8", string.Join(" ", p.Selected().OfType<PolylineClass>().Single(l => l.Type == PolylineClassType.Polyline).Vertices.Select(v => Math.Round(v.X))));

			var section = TestApp.Get<DevExpress.XtraBars.BarItem>(form, "mnuToolsSectionTool");
			Tool(form, "mnu3DRotateTool");
			Tool(form, "mnu3DRotateTool");
			Assert.False(section.Enabled);    // only in a plan's ring view
			// A plan tool click enters that plan's ring view, which is stored in _RingViewItem and
			// turns the section tool on.
			Tool(form, "mnuToolsPlanTool");
			ClickAt(view, new Vector3(0, 0, 7.5f));
			Assert.Same(p.RingManager.Plans.Single(), TestApp.Get<IRingViewable>(form, "_RingViewItem"));
			Tool(form, "mnuToolsSectionTool");
			Assert.True(section.Enabled);
			// Two clicks from y = −5 to y = 5 define a vertical section. The view then looks
			// level, so the eye line's Z is 0 to three decimals.
			ClickAt(view, new Vector3(0, -5, 7.5f));
			ClickAt(view, new Vector3(0, 5, 7.5f));
			Assert.Same(p.RingManager.Sections.Single(), TestApp.Get<IRingViewable>(form, "_RingViewItem"));
			Assert.Equal(0, view.Viewport.EyeLine.Z, 3);
		});

		[Fact]
		public void RingManagerEntersRingViewAndTheControlsStepReverseAndKeepViews() => Opened("rings.suz", (form, p) =>
		{
			var view = TestApp.Get<EVOpenGLControl>(form, "glControl1");
			var tree = (TreeView)TestApp.Get<ucRingManager>(form, "ucRingManager1").Controls[0];
			// Double-clicking the first tree node enters ring view on the first ring.
			TestApp.Call(tree, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(tree.Nodes[0], MouseButtons.Left, 2, 0, 0));
			Assert.Same(p.RingManager.Rings[0], TestApp.Get<IRingViewable>(form, "_RingViewItem"));
			Assert.Equal(Vector3.UnitY, view.Viewport.EyeLine);    // square onto the ring's plane (y = 0)

			Press(form, "Reverse");
			Assert.Equal(-Vector3.UnitY, view.Viewport.EyeLine);
			p.Add("Point", new PointClass());
			Click(form, "MnuEditUndo_ItemClick");    // a reload
			// After the reload caused by the undo, the ring controls still step through the rings.
			Press(form, ">");
			Assert.Same(p.RingManager.Rings[1], TestApp.Get<IRingViewable>(form, "_RingViewItem"));
			Press(form, "<");
			Assert.Equal(-Vector3.UnitY, view.Viewport.EyeLine);    // R4 keeps its reversed view
			Press(form, "<");
			Assert.Null(TestApp.Get<IRingViewable>(form, "_RingViewItem"));    // past the first ring
		});
	}
}
