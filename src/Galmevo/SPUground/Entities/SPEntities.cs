using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Classes;
using Galmevo.Utils;
using OpenTK;

namespace Galmevo.SPUground.Entities
{
	public enum PolylineClassType { Polyline, Polygon }

	// An item of the project on a layer. Properties in the "Position" category are what Select exact leaves out.
	[XmlInclude(typeof(SPUGHole)), XmlInclude(typeof(PolylineClass)), XmlInclude(typeof(TextClass)), XmlInclude(typeof(TieClass)), XmlInclude(typeof(PointClass)), XmlInclude(typeof(CircleClass)), XmlInclude(typeof(ArrowClass)), XmlInclude(typeof(DimensionClass))]
	public class SPEntity
	{
		public int Layer { get; set; }
		[XmlIgnore, Browsable(false)]
		public bool Selected { get; set; }
		protected Color Colour(Color normal) { return Selected ? Color.Yellow : normal; }
		// What the 3D view draws and fits with Zoom all.
		internal virtual void Draw(EVOpenGLControl view, SPUGBlast project) { }
		internal virtual IEnumerable<T3DVector> Points() { return new T3DVector[0]; }
	}

	public class PolylineClass : SPEntity
	{
		public PolylineClassType Type { get; set; }
		[Category("Position"), XmlArray("Points")]
		public List<T3DVector> Vertices { get; set; } = new List<T3DVector>();
		internal override IEnumerable<T3DVector> Points() { return Vertices; }
		internal override void Draw(EVOpenGLControl view, SPUGBlast project) { view.Line(Colour(Color.LightGray), 1, Vertices.Concat(Vertices.Take(Type == PolylineClassType.Polygon ? 1 : 0)).Select(p => p.ToVector3()).ToArray()); }
	}

	public class TextClass : SPEntity
	{
		public string Text { get; set; } = "";
		public double Height { get; set; } = 1;
		[Category("Position")]
		public T3DVector Position { get; set; } = new T3DVector();
		internal override IEnumerable<T3DVector> Points() { yield return Position; }
		internal override void Draw(EVOpenGLControl view, SPUGBlast project) { view.Label(Text, Position.ToVector3(), Colour(Color.LightGray)); }
	}

	public class PointClass : SPEntity
	{
		[Category("Position")]
		public T3DVector Position { get; set; } = new T3DVector();
		internal override IEnumerable<T3DVector> Points() { yield return Position; }
		internal override void Draw(EVOpenGLControl view, SPUGBlast project) { view.Dot(Position.ToVector3(), Colour(Color.LightGray), 5); }
	}

	// A circle about its centre, level.
	public class CircleClass : SPEntity
	{
		[Category("Position")]
		public T3DVector Centre { get; set; } = new T3DVector();
		public double Radius { get; set; }
		internal override IEnumerable<T3DVector> Points() { yield return Centre; }
		internal override void Draw(EVOpenGLControl view, SPUGBlast project) { view.Line(Colour(Color.LightGray), 1, Enumerable.Range(0, 49).Select(i => Centre.ToVector3() + new Vector3((float)Math.Cos(i * Math.PI / 24), (float)Math.Sin(i * Math.PI / 24), 0) * (float)Radius).ToArray()); }
	}

	// A line between two points: an arrow (the drill direction arrow in its own colour) or a dimension with its length.
	public class ArrowClass : SPEntity
	{
		[Category("Position")]
		public T3DVector From { get; set; } = new T3DVector();
		[Category("Position")]
		public T3DVector To { get; set; } = new T3DVector();
		public bool DrillDirection { get; set; }
		internal override IEnumerable<T3DVector> Points() { return new[] { From, To }; }

		internal override void Draw(EVOpenGLControl view, SPUGBlast project)
		{
			Vector3 a = From.ToVector3(), b = To.ToVector3(), back = (a - b) / 5, side = Vector3.Cross(back, Math.Abs(back.Z) < back.Length * 0.99f ? Vector3.UnitZ : Vector3.UnitX) / 2;
			view.Line(Colour(DrillDirection ? Color.Orange : Color.LightGray), 1, a, b, b + back + side, b, b + back - side);
		}
	}

	public class DimensionClass : SPEntity
	{
		[Category("Position")]
		public T3DVector From { get; set; } = new T3DVector();
		[Category("Position")]
		public T3DVector To { get; set; } = new T3DVector();
		internal override IEnumerable<T3DVector> Points() { return new[] { From, To }; }

		internal override void Draw(EVOpenGLControl view, SPUGBlast project)
		{
			view.Line(Colour(Color.Khaki), 1, From.ToVector3(), To.ToVector3());
			view.Label(UnitsMgr.Format(From.MagnOfDifference(To)), (From.ToVector3() + To.ToVector3()) / 2, Colour(Color.Khaki));
		}
	}

	// A tie from one hole to the next in the firing sequence, with its delay in ms: a line between their collars.
	public class TieClass : SPEntity
	{
		[Category("Position")]
		public string FromHole { get; set; }
		[Category("Position")]
		public string ToHole { get; set; }
		public double Delay { get; set; }

		internal override void Draw(EVOpenGLControl view, SPUGBlast project)
		{
			SPUGHole from = view.ViewObjects.OfType<SPUGHole>().FirstOrDefault(h => h.ID == FromHole), to = view.ViewObjects.OfType<SPUGHole>().FirstOrDefault(h => h.ID == ToHole);
			if (from == null || to == null || !project.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.TIES)) return;
			view.Line(Colour(Color.Cyan), 1, from.Coords.ToVector3(), to.Coords.ToVector3());
			view.Label(Delay + " ms", (from.Coords.ToVector3() + to.Coords.ToVector3()) / 2, Colour(Color.Cyan));
		}
	}

	// A ring: the holes whose Ring names it; its view (slot 0) looks square onto their plane, slots 1-3 are the user's.
	public class SPUGBasePlane : IRingViewable
	{
		public string Name { get; set; }
		public Guid GlobalId { get; set; } = Guid.NewGuid();
		public bool Visible { get; set; } = true;
		public bool Reversed { get; set; }
		public EVOpenGLControlState[] Views { get; set; } = new EVOpenGLControlState[4];
		[XmlIgnore]
		public List<SPUGHole> Holes { get; } = new List<SPUGHole>();

		public void SaveRingView(EVOpenGLControlState view, int slot) { Views[slot] = view.Clone(); }
		public void ResetRingView() { Views[0] = null; }

		public EVOpenGLControlState GetRingView(int slot)
		{
			if (slot > 0 || Views[0] != null) return Views[slot]?.Clone();
			List<Vector3> points = Holes.SelectMany(h => new[] { h.Coords.ToVector3(), h.ToePt.ToVector3() }).ToList();
			if (points.Count == 0) return new EVOpenGLControlState();
			Vector3 centre = points.Aggregate(Vector3.Zero, (a, b) => a + b) / points.Count, normal = Vector3.Zero;
			// The plane's normal is the largest cross product of two directions from the centre to the ring's points.
			foreach (Vector3 a in points)
				foreach (Vector3 b in points)
				{
					Vector3 n = Vector3.Cross(a - centre, b - centre);
					if (n.Length > normal.Length) normal = Vector3.Dot(n, Vector3.UnitY + Vector3.UnitX * 1e-3f) < 0 ? -n : n;
				}
			if (normal.Length < 1e-6f) normal = Vector3.UnitY;
			normal.Normalize();
			return new EVOpenGLControlState { WorldCentre = centre, EyeLine = Reversed ? -normal : normal, Up = Math.Abs(normal.Z) > 0.99f ? Vector3.UnitY : Vector3.UnitZ, ViewSize = Math.Max(points.Max(p => (p - centre).Length) * 2.4f, 10) };
		}

		// Turns this ring's views (and the given view, the one on screen) to look from the other side.
		public void ToggleViewDirection(EVOpenGLControlState viewport)
		{
			Reversed = !Reversed;
			foreach (EVOpenGLControlState v in Views.Where(v => v != null).Concat(new[] { viewport }))
				v.EyeLine = -v.EyeLine;
		}
	}

	// A plan or section plane, seen square on in ring view (from the other side when reversed).
	public abstract class SPViewPlane : IRingViewable
	{
		public string Name { get; set; }
		public Guid GlobalId { get; set; } = Guid.NewGuid();
		public bool Reversed { get; set; }
		public abstract EVOpenGLControlState GetRingView(int slot);

		public void ToggleViewDirection(EVOpenGLControlState viewport)
		{
			Reversed = !Reversed;
			viewport.EyeLine = -viewport.EyeLine;
		}
	}

	// A level plane through a point, seen from above.
	public class SPUGPlanClass : SPViewPlane
	{
		public T3DVector Centre { get; set; } = new T3DVector();
		public double Size { get; set; } = 100;
		public override EVOpenGLControlState GetRingView(int slot) { return new EVOpenGLControlState { WorldCentre = Centre.ToVector3(), EyeLine = Reversed ? Vector3.UnitZ : -Vector3.UnitZ, ViewSize = (float)Size }; }
	}

	// An upright plane through two points, seen from the right of the line between them.
	public class SectionClass : SPViewPlane
	{
		public T3DVector From { get; set; } = new T3DVector();
		public T3DVector To { get; set; } = new T3DVector();

		public override EVOpenGLControlState GetRingView(int slot)
		{
			Vector3 along = To.ToVector3() - From.ToVector3(), normal = Vector3.Cross(new Vector3(along.X, along.Y, 0), Vector3.UnitZ).Normalized();
			return new EVOpenGLControlState { WorldCentre = (From.ToVector3() + To.ToVector3()) / 2, EyeLine = Reversed ? normal : -normal, Up = Vector3.UnitZ, ViewSize = Math.Max(along.Length * 1.2f, 10) };
		}
	}

	public class SPUGHole : SPEntity
	{
		[Category("Position")]
		public string ID { get; set; } = "";
		[Category("Position")]
		public string Ring { get; set; } = "";
		[Category("Position")]
		public T3DVector Coords { get; set; } = new T3DVector();
		[Category("Position")]
		public T3DVector ToePt { get; set; } = new T3DVector();
		public double Diameter { get; set; }
		public List<SPUGCharge> Charges { get; set; } = new List<SPUGCharge>();
		public string WirelessDrxID { get; set; } = "";
		public string WirelessBoosterID { get; set; } = "";
		public bool Misfired { get; set; }
		// The logger of its EBS detonators; the user's own data.
		public string Logger { get; set; } = "";
		public string CustomData { get; set; } = "";

		// The colours of HoleColours: misfired, charged, empty.
		internal Color State { get { return Misfired ? HoleColours[0].Value : Charges.Count > 0 ? HoleColours[1].Value : HoleColours[2].Value; } }
		public static readonly KeyValuePair<string, Color>[] HoleColours = { new KeyValuePair<string, Color>("Misfired", Color.Red), new KeyValuePair<string, Color>("Charged", Color.Lime), new KeyValuePair<string, Color>("Empty", Color.White), new KeyValuePair<string, Color>("Selected", Color.Yellow) };
		internal override IEnumerable<T3DVector> Points() { return new[] { Coords, ToePt }; }

		// The trace from collar to toe, the charges along it from the toe up in their products' colours, the collar and toe, the ID.
		internal override void Draw(EVOpenGLControl view, SPUGBlast project)
		{
			SPHoleVisibilityMgr shown = project.HoleVisibilityMgr;
			Color colour = Colour(State);
			Vector3 collar = Coords.ToVector3(), toe = ToePt.ToVector3(), along = collar - toe;
			float length = along.Length, from = 0;
			if (shown.IsVisible(SPHoleVisibilityType.TRACES)) view.Line(colour, 1, collar, toe);
			if (shown.IsVisible(SPHoleVisibilityType.CHARGES) && length > 0)
			{
				Dictionary<string, Color> colours = project.ProductColours();
				foreach (SPUGCharge c in Charges)
					view.Line(colours[c.Product], 4, toe + along * from / length, toe + along * (from += (float)c.Length) / length);
			}
			if (shown.IsVisible(SPHoleVisibilityType.COLLARS)) view.Dot(collar, colour, 6);
			if (shown.IsVisible(SPHoleVisibilityType.TOES)) view.Dot(toe, colour, 3);
			if (shown.IsVisible(SPHoleVisibilityType.IDS)) view.Label(ID, project.UserSettings.HoleIdsAtCollar ? collar : toe, colour, new Vector3(-shown.Xoffset, shown.Yoffset, shown.Angle));
		}
	}

	// A deck of the hole's loading, listed from the toe up; an EBS deck has its detonator's id and firing time (ms).
	public class SPUGCharge
	{
		public string Product { get; set; } = "";
		public double Length { get; set; }
		public bool EBS { get; set; }
		public string EBSInitID { get; set; } = "";
		public double MeanTime { get; set; }
		// Loaded by an auto loading rule (Clear rules takes it off).
		public bool ByRule { get; set; }
		public override string ToString() { return Product; }
	}
}
