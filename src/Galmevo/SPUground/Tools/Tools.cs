/*
 * Drawing and editing tools for the 3D view: each reacts to mouse and key events and changes the
 * project through Owner, with Add for a new item or Change around a lambda. Most derive from
 * PointsTool, which gathers clicked world points and hands them to Finish when Count is reached or
 * the user ends the run; SPUGSelectTool and SPTieTool handle clicks themselves. Hits go through
 * SPUGSelectTool.Pick, which measures items' points against the click in screen pixels, and
 * PickHole narrows this to holes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Calnoza.WinForms;
using DevExpress.XtraBars;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SHOTPlusUG.Forms;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Controls;
using Galmevo.SPUground.Entities;
using Galmevo.Utils;
using OpenTK;

namespace Galmevo.SPUground.Tools
{
	// Takes Count points clicked (a double-click or Enter ends a run, Escape drops it); each item made is one undo step.
	public abstract class PointsTool : BaseTool
	{
		/// <summary>
		/// World points of the current run, in click order; cleared when a run ends or is dropped.
		/// </summary>
		protected readonly List<Vector3> _Points = new List<Vector3>();
		private Vector3 _Mouse;

		protected PointsTool(BarItem b) : base(b) { }
		protected virtual int Count { get { return 1; } }
		protected abstract void Finish(EVOpenGLControl view, List<T3DVector> points);
		public override bool FinishEdit() { _Points.Clear(); return true; }
		public override void DoubleClick(EVOpenGLControl view, MouseEventArgs e) { End(view); }
		public override void Draw(EVOpenGLControl view) { if (_Points.Count > 0) view.Line(Color.White, 1, _Points.Concat(new[] { _Mouse }).ToArray()); }

		public override void MouseUp(EVOpenGLControl view, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left) return;
			Vector3 p = view.ScreenToWorld(e.Location);
			// A click at the same world point as the last one is not added again, so no
			// zero-length step is kept.
			if (_Points.Count == 0 || _Points.Last() != p) _Points.Add(p);
			// With Count at int.MaxValue this is never reached in practice, and only Enter or a
			// double-click ends the run.
			if (_Points.Count == Count) End(view);
		}

		public override void MouseMove(EVOpenGLControl view, MouseEventArgs e)
		{
			_Mouse = view.ScreenToWorld(e.Location);
			if (_Points.Count > 0) view.Invalidate();
			SPUGHole hole = PickHole(view, _Mouse);
			if (hole != null) NotificationMgr.PostNotification(new NotifyMouseOverHole { _Hole = hole });
		}

		public override void KeyDown(EVOpenGLControl view, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter) End(view);
			if (e.KeyCode == Keys.Escape) FinishEdit();
			view.Invalidate();
		}

		private void End(EVOpenGLControl view)
		{
			// The points are copied and the list cleared before Finish, so a run ended by Enter
			// with fewer than Count points still reaches Finish, and each Finish checks the count
			// it needs. An empty run calls no Finish but still refreshes the views.
			List<T3DVector> points = _Points.Select(T3DVector.FromVector3).ToList();
			_Points.Clear();
			if (points.Count > 0) Finish(view, points);
			Owner.RefreshViews();
		}

		/// <summary>
		/// Turns the world point back into screen pixels so a hole is picked by the same 8-pixel
		/// rule as a selection click.
		/// </summary>
		protected internal static SPUGHole PickHole(EVOpenGLControl view, Vector3 at) { return SPUGSelectTool.Pick(view, view.WorldToScreen(at).Xy, view.ViewObjects.OfType<SPUGHole>()) as SPUGHole; }
	}

	// A click selects the item under the mouse (Shift adds it), a dragged box the items wholly inside it.
	public class SPUGSelectTool : BaseTool
	{
		private Point _Start;

		public SPUGSelectTool(BarItem b) : base(b) { }
		public override void MouseDown(EVOpenGLControl view, MouseEventArgs e) { _Start = e.Location; }

		public override void MouseUp(EVOpenGLControl view, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left) return;
			var box = RectangleF.FromLTRB(Math.Min(_Start.X, e.X), Math.Min(_Start.Y, e.Y), Math.Max(_Start.X, e.X), Math.Max(_Start.Y, e.Y));
			IEnumerable<SPEntity> items = view.ViewObjects.Cast<SPEntity>();
			// A box under 4 pixels both ways counts as a click and picks one item. A dragged box
			// takes items whose every point projects inside it; items with no points, such as
			// ties, can never be box-selected.
			items = box.Width < 4 && box.Height < 4 ? new[] { Pick(view, new Vector2(e.X, e.Y), items) } : items.Where(o => o.Points().Any() && o.Points().All(p => box.Contains(view.WorldToScreen(p.ToVector3()).X, view.WorldToScreen(p.ToVector3()).Y)));
			// Without Shift the previous selection is dropped first; a click on nothing then just
			// clears it, as the null from Pick is skipped below.
			if ((Control.ModifierKeys & Keys.Shift) == 0) Owner.SelectNone();
			foreach (SPEntity o in items.Where(o => o != null)) o.Selected = true;
			Owner.RefreshViews();
		}

		// The item with a point nearest the pixel, within 8 pixels.
		internal static SPEntity Pick(EVOpenGLControl view, Vector2 at, IEnumerable<SPEntity> items)
		{
			// Each item's distance is that of its nearest point to the pixel; an item with no
			// points gets 99 and is never picked. Example: points 5 and 12 pixels away give 5,
			// under 8, so the item is a candidate, and the nearest candidate wins.
			return items.Select(o => new { o, d = o.Points().Select(p => (view.WorldToScreen(p.ToVector3()).Xy - at).Length).DefaultIfEmpty(99).Min() }).Where(x => x.d < 8).OrderBy(x => x.d).FirstOrDefault()?.o;
		}
	}

	public class PointTool : PointsTool
	{
		public PointTool(BarItem b) : base(b) { }
		protected override void Finish(EVOpenGLControl view, List<T3DVector> points) { Owner.Add("Point", new PointClass { Position = points[0] }); }
	}

	public class SimpleTextTool : PointsTool
	{
		public SimpleTextTool(BarItem b) : base(b) { }

		protected override void Finish(EVOpenGLControl view, List<T3DVector> points)
		{
			string text = AppDialogBase.Prompt(view.FindForm(), "Text", "");
			if (!string.IsNullOrEmpty(text)) Owner.Add("Text", new TextClass { Text = text, Position = points[0] });
		}
	}

	public class TextTool : SimpleTextTool { public TextTool(BarItem b) : base(b) { } }

	// Two points make a line item.
	public abstract class SimpleLineTool : PointsTool
	{
		protected SimpleLineTool(BarItem b) : base(b) { }
		protected override int Count { get { return 2; } }
	}

	public class ArrowTool : SimpleLineTool
	{
		public ArrowTool(BarItem b) : base(b) { }
		/// <summary>
		/// DrillDirection is set only when the tool is a DrillDirectionArrowTool; the two-point
		/// check drops a run ended after one point.
		/// </summary>
		protected override void Finish(EVOpenGLControl view, List<T3DVector> points) { if (points.Count == 2) Owner.Add("Arrow", new ArrowClass { From = points[0], To = points[1], DrillDirection = this is DrillDirectionArrowTool }); }
	}

	public class DrillDirectionArrowTool : ArrowTool { public DrillDirectionArrowTool(BarItem b) : base(b) { } }

	public class PolylineTool : PointsTool
	{
		private readonly PolylineClassType _Type;
		public PolylineTool(BarItem b, PolylineClassType type) : base(b) { _Type = type; }
		/// <summary>
		/// Only Enter or a double-click ends the line; a single point adds nothing, and the item is
		/// named after the type, Polyline or Polygon.
		/// </summary>
		protected override int Count { get { return int.MaxValue; } }
		protected override void Finish(EVOpenGLControl view, List<T3DVector> points) { if (points.Count > 1) Owner.Add(_Type.ToString(), new PolylineClass { Type = _Type, Vertices = points }); }
	}

	// The centre, then a point on the circle.
	public class CircleTool : PointsTool
	{
		public CircleTool(BarItem b, bool flag) : base(b) { }
		protected override int Count { get { return 2; } }
		protected override void Finish(EVOpenGLControl view, List<T3DVector> points) { if (points.Count == 2) Owner.Add("Circle", new CircleClass { Centre = points[0], Radius = points[0].MagnOfDifference(points[1]) }); }
	}

	// Measures a distance (to the status bar, in display units), or (dimension) leaves a dimension line; both on layer 34.
	public class MeasurementTool : PointsTool
	{
		private readonly bool _Dimension;
		public MeasurementTool(BarItem b, bool dimension) : base(b) { _Dimension = dimension; }
		protected override int Count { get { return 2; } }

		protected override void Finish(EVOpenGLControl view, List<T3DVector> points)
		{
			if (points.Count < 2) return;
			if (_Dimension) Owner.Add("Dimension", new DimensionClass { From = points[0], To = points[1] });
			else NotificationMgr.PostNotification(new NotificationStatusProgress { _Status = "Distance: " + UnitsMgr.Format(points[0].MagnOfDifference(points[1])) + (UnitsMgr.ImperialFeetAndInches ? "" : UnitsMgr.IsMetric ? " m" : " ft"), _Progress = -1 });
		}
	}

	// A collar, then a toe: a hole without charges on the ring in ring view.
	public class SPDummyHoleTool : PointsTool
	{
		public SPDummyHoleTool(BarItem b) : base(b) { }
		protected override int Count { get { return 2; } }
		/// <summary>
		/// IDs number on from the count of all holes: with 12 holes the new one is D13. Ring is
		/// empty when no ring has focus.
		/// </summary>
		protected override void Finish(EVOpenGLControl view, List<T3DVector> points) { if (points.Count == 2) Owner.Add("Dummy hole", new SPUGHole { ID = "D" + (Owner.Holes().Count() + 1), Ring = Owner.FocussedRing?.Name ?? "", Coords = points[0], ToePt = points[1] }); }
	}

	// A click on a hole asks for its new ID.
	public class SPHoleLabellingTool : PointsTool
	{
		public SPHoleLabellingTool(BarItem b) : base(b) { }

		protected override void Finish(EVOpenGLControl view, List<T3DVector> points)
		{
			SPUGHole hole = PickHole(view, points[0].ToVector3());
			// No prompt appears when the click misses every hole; an empty answer leaves the ID as
			// it is.
			string id = hole == null ? null : AppDialogBase.Prompt(view.FindForm(), "Hole ID", hole.ID);
			if (!string.IsNullOrEmpty(id)) Owner.Change("Hole ID", () => Owner.Rename(hole, id));
		}
	}

	// A click makes a plan through the point (two clicks, in a plan's ring view, a section), shown at once in ring view.
	public class SPUGPlanTool : PointsTool
	{
		public SPUGPlanTool(BarItem b) : base(b) { }

		protected override void Finish(EVOpenGLControl view, List<T3DVector> points)
		{
			SPViewPlane plane = Make(view, points);
			if (plane == null) return;
			// The plan or section joins its list inside Change, and ring view is then entered for
			// it.
			Owner.Change(plane.Name, () => { if (plane is SectionClass s) Owner.RingManager.Sections.Add(s); else Owner.RingManager.Plans.Add((SPUGPlanClass)plane); });
			NotificationMgr.PostNotification(new NotificationEnterMode { _Mode = "RingView", _Target = plane });
		}

		/// <summary>
		/// Names count the existing plans (two plans give Plan 3), and the plan takes the current
		/// view size.
		/// </summary>
		protected virtual SPViewPlane Make(EVOpenGLControl view, List<T3DVector> points) { return new SPUGPlanClass { Name = "Plan " + (Owner.RingManager.Plans.Count + 1), Centre = points[0], Size = view.Viewport.ViewSize }; }
	}

	public class SPUGSectionTool : SPUGPlanTool
	{
		public SPUGSectionTool(BarItem b) : base(b) { }
		protected override int Count { get { return 2; } }
		protected override SPViewPlane Make(EVOpenGLControl view, List<T3DVector> points) { return points.Count < 2 ? null : new SectionClass { Name = "Section " + (Owner.RingManager.Sections.Count + 1), From = points[0], To = points[1] }; }
	}

	// A click on a polygon keeps of every polyline only the pieces inside it (seen from above).
	public class SPClipPolylineToPolygonTool : PointsTool
	{
		public SPClipPolylineToPolygonTool(BarItem b) : base(b) { }

		protected override void Finish(EVOpenGLControl view, List<T3DVector> points)
		{
			var shape = SPUGSelectTool.Pick(view, view.WorldToScreen(points[0].ToVector3()).Xy, view.ViewObjects.OfType<PolylineClass>().Where(p => p.Type == PolylineClassType.Polygon)) as PolylineClass;
			if (shape == null) return;
			List<Vector2> edge = shape.Vertices.Select(v => v.ToVector3().Xy).ToList();
			// Even-odd test in plan: count the polygon edges that a ray from p towards +X crosses;
			// an odd count means inside. The division only runs for edges whose ends straddle p's
			// Y, so it never divides by zero.
			Func<Vector2, bool> inside = p => edge.Select((a, i) => new { a, b = edge[(i + 1) % edge.Count] }).Count(s => (s.a.Y > p.Y) != (s.b.Y > p.Y) && p.X < s.a.X + (p.Y - s.a.Y) * (s.b.X - s.a.X) / (s.b.Y - s.a.Y)) % 2 == 1;
			Owner.Change("Clip", () =>
			{
				foreach (PolylineClass line in view.ViewObjects.OfType<PolylineClass>().Where(p => p.Type == PolylineClassType.Polyline).ToList())
				{
					// Each segment is cut where it crosses the polygon; the pieces with their middle inside stay, joined where they meet.
					var pieces = new List<List<T3DVector>>();
					for (int i = 1; i < line.Vertices.Count; i++)
					{
						Vector3 a = line.Vertices[i - 1].ToVector3(), b = line.Vertices[i].ToVector3();
						var cuts = new List<float> { 0, 1 };
						for (int j = 0; j < edge.Count; j++)
						{
							Vector2 c = edge[j], r = b.Xy - a.Xy, q = edge[(j + 1) % edge.Count] - c;
							// t is where the crossing falls on the segment and u where it falls on
							// the edge; parallel edges give d = 0 and fail the test below.
							float d = Cross(r, q), t = Cross(c - a.Xy, q) / d, u = Cross(c - a.Xy, r) / d;
							if (d != 0 && t > 0 && t < 1 && u >= 0 && u <= 1) cuts.Add(t);
						}
						cuts.Sort();
						for (int k = 1; k < cuts.Count; k++)
						{
							// Each span between cuts lies wholly in or wholly out, so its middle
							// decides. Example: one crossing at t = 0.4 tests t = 0.2 and t = 0.7
							// and keeps one of the two spans.
							if (!inside(Vector3.Lerp(a, b, (cuts[k - 1] + cuts[k]) / 2).Xy)) continue;
							T3DVector from = T3DVector.FromVector3(Vector3.Lerp(a, b, cuts[k - 1])), to = T3DVector.FromVector3(Vector3.Lerp(a, b, cuts[k]));
							// A span starting where the last kept piece ends extends that piece;
							// otherwise a new piece starts.
							if (pieces.Count == 0 || pieces.Last().Last().MagnOfDifference(from) > 1e-6) pieces.Add(new List<T3DVector> { from });
							pieces.Last().Add(to);
						}
					}
					// A line wholly outside yields no pieces, so nothing takes its place; the
					// pieces keep its layer.
					Owner.Replace(line, pieces.Select(p => new PolylineClass { Layer = line.Layer, Vertices = p }));
				}
			});
		}

		private static float Cross(Vector2 a, Vector2 b) { return a.X * b.Y - a.Y * b.X; }
	}

	// A click on a hole fills what is left of it with the product pressed in the palette.
	public class SPUGLoadingTool : PointsTool
	{
		public SPUGLoadingTool(BarItem b) : base(b) { }

		protected override void Finish(EVOpenGLControl view, List<T3DVector> points)
		{
			SPUGHole hole = PickHole(view, points[0].ToVector3());
			RMProduct product = Owner.PickLists.Products.Find(p => p.Name == Owner.PickLists.Product);
			// What is left is the collar-to-toe length less the charges: a hole 20 long with 5 and
			// 3 loaded gets 12. A missed click or a full hole loads nothing.
			double left = hole == null ? 0 : hole.Coords.MagnOfDifference(hole.ToePt) - hole.Charges.Sum(c => c.Length);
			if (left > 0 && product != null)
				Owner.Change("Load", () => hole.Charges.Add(new SPUGCharge { Product = product.Name, Length = left, EBS = product.Kind == "EBS" }));
		}
	}

	// Clicks on holes tie each to the one before with the palette's delay, until Escape or a double-click.
	public class SPTieTool : BaseTool
	{
		private readonly ucISPalette _Palette;
		/// <summary>
		/// Hole the next tie starts from; null before the first click of a chain.
		/// </summary>
		private SPUGHole _From;
		private bool _Chained;

		public SPTieTool(BarItem b, ucISPalette palette) : base(b) { _Palette = palette; }
		public override bool FinishEdit() { _From = null; return true; }
		public override void DoubleClick(EVOpenGLControl view, MouseEventArgs e) { FinishEdit(); }
		public override void KeyDown(EVOpenGLControl view, KeyEventArgs e) { if (e.KeyCode == Keys.Escape) FinishEdit(); }

		public override void MouseUp(EVOpenGLControl view, MouseEventArgs e)
		{
			SPUGHole hole = e.Button == MouseButtons.Left ? PointsTool.PickHole(view, view.ScreenToWorld(e.Location)) : null;
			// Right clicks, misses and a second click on the same hole do nothing.
			if (hole == null || hole == _From) return;
			if (_From == null) SoundManager.Play("StartTie.WAV");
			else
			{
				// The tie keeps the holes' IDs, which TieClass looks up again when drawn.
				Owner.Add("Tie", new TieClass { FromHole = _From.ID, ToHole = hole.ID, Delay = _Palette.Delay });
				SoundManager.Play(_Chained ? "MultiTie.WAV" : "EndTie.WAV");
				Owner.RefreshViews();
			}
			// Clicks on A, B, C: A plays the start sound; B ties A to B with the end sound; C ties
			// B to C with the multi-tie sound, since each tie's end becomes the next start.
			_Chained = _From != null;
			_From = hole;
		}
	}

	// Clicks on holes give their EBS decks the EBS tool's next time.
	public class SPEBSSetTool : PointsTool
	{
		private readonly ucEBSTool _EbsTool;
		public SPEBSSetTool(BarItem b, ucEBSTool ebsTool) : base(b) { _EbsTool = ebsTool; }

		protected override void Finish(EVOpenGLControl view, List<T3DVector> points)
		{
			List<SPUGCharge> decks = Decks(view, points[0].ToVector3());
			// NextTime is only called once decks are found, and every deck of the click gets that
			// one time.
			if (decks.Count == 0) return;
			double time = _EbsTool.NextTime();
			Owner.Change("EBS time", () => decks.ForEach(d => d.MeanTime = time));
		}

		protected virtual List<SPUGCharge> Decks(EVOpenGLControl view, Vector3 at) { return PickHole(view, at)?.Charges.Where(c => c.EBS).ToList() ?? new List<SPUGCharge>(); }

		// The EBS deck of the hole clicked whose middle is nearest the click (none, or one).
		internal static List<SPUGCharge> NearestDeck(EVOpenGLControl view, Vector3 at)
		{
			SPUGHole hole = PickHole(view, at);
			if (hole == null) return new List<SPUGCharge>();
			Vector3 toe = hole.ToePt.ToVector3(), along = (hole.Coords.ToVector3() - toe).Normalized();
			double from = 0;
			// Charges run from the toe up, so a deck's middle is the running length less half its
			// own: lengths 2 and 3 give middles 1 and 3.5 from the toe. The EBS deck whose middle
			// lies nearest the click on screen is kept.
			return hole.Charges.Select(c => new { c, middle = toe + along * (float)((from += c.Length) - c.Length / 2) }).Where(x => x.c.EBS).OrderBy(x => (view.WorldToScreen(x.middle) - view.WorldToScreen(at)).Xy.Length).Take(1).Select(x => x.c).ToList();
		}
	}

	// A click gives the EBS deck nearest it the EBS tool's next time.
	public class SPEbsDeckSetTool : SPEBSSetTool
	{
		public SPEbsDeckSetTool(BarItem b, ucEBSTool ebsTool) : base(b, ebsTool) { }
		protected override List<SPUGCharge> Decks(EVOpenGLControl view, Vector3 at) { return NearestDeck(view, at); }
	}

	// A click asks how many ms to add to (or, negative, take from) the time of the EBS deck nearest it.
	public class SPEbsDeckAddSubTool : PointsTool
	{
		public SPEbsDeckAddSubTool(BarItem b) : base(b) { }

		protected override void Finish(EVOpenGLControl view, List<T3DVector> points)
		{
			List<SPUGCharge> decks = SPEBSSetTool.NearestDeck(view, points[0].ToVector3());
			// Input that does not parse changes nothing, and a negative number lowers the time.
			if (decks.Count > 0 && double.TryParse(AppDialogBase.Prompt(view.FindForm(), "Add to the EBS time (ms)", "0"), out double ms))
				Owner.Change("EBS time", () => decks.ForEach(d => d.MeanTime += ms));
		}
	}

	// The EBS lead-in line of a ring: clicks (on a hole, its collar) until a double-click or Enter.
	public class SPUGEbsLeadinTool : PointsTool
	{
		public SPUGEbsLeadinTool(BarItem b) : base(b) { }
		protected override int Count { get { return int.MaxValue; } }
		/// <summary>
		/// Each point near a hole snaps to that hole's collar; other points stay where clicked.
		/// </summary>
		protected override void Finish(EVOpenGLControl view, List<T3DVector> points) { if (points.Count > 1) Owner.Add("EBS lead-in", new PolylineClass { Vertices = points.Select(p => PickHole(view, p.ToVector3())?.Coords ?? p).ToList() }); }
	}
}
