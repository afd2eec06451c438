using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Classes;
using Galmevo.Utils;

namespace Galmevo.SPUground.Entities
{
	public enum PolylineClassType { Polyline, Polygon }

	// An item of the project on a layer. Properties in the "Position" category are what Select exact leaves out.
	[XmlInclude(typeof(SPUGHole)), XmlInclude(typeof(PolylineClass)), XmlInclude(typeof(TextClass)), XmlInclude(typeof(TieClass))]
	public class SPEntity
	{
		public int Layer { get; set; }
		[XmlIgnore, Browsable(false)]
		public bool Selected { get; set; }
	}

	public class PolylineClass : SPEntity
	{
		public PolylineClassType Type { get; set; }
		[Category("Position")]
		public List<T3DVector> Points { get; set; } = new List<T3DVector>();
	}

	public class TextClass : SPEntity
	{
		public string Text { get; set; } = "";
		public double Height { get; set; } = 1;
		[Category("Position")]
		public T3DVector Position { get; set; } = new T3DVector();
	}

	// A tie from one hole to the next in the firing sequence, with its delay in ms.
	public class TieClass : SPEntity
	{
		[Category("Position")]
		public string FromHole { get; set; }
		[Category("Position")]
		public string ToHole { get; set; }
		public double Delay { get; set; }
	}

	// A ring: the holes whose Ring names it (SPRingManager.Link fills Holes).
	public class SPUGBasePlane : IRingViewable
	{
		public string Name { get; set; }
		public Guid GlobalId { get; set; } = Guid.NewGuid();
		[XmlIgnore]
		public List<SPUGHole> Holes { get; } = new List<SPUGHole>();
		// Ring views come with issue C.
		public bool Visible { set { throw new NotImplementedException(); } }
		public void SaveRingView(EVOpenGLControlState view, int slot) { throw new NotImplementedException(); }
		public void ResetRingView() { throw new NotImplementedException(); }
		public EVOpenGLControlState GetRingView(int slot) { throw new NotImplementedException(); }
		public void ToggleViewDirection(EVOpenGLControlState viewport) { throw new NotImplementedException(); }
	}

	public class SPUGPlanClass : IRingViewable
	{
		public string Name { get; set; }
		public Guid GlobalId { get; set; } = Guid.NewGuid();
		public EVOpenGLControlState GetRingView(int slot) { throw new NotImplementedException(); }
		public void ToggleViewDirection(EVOpenGLControlState viewport) { throw new NotImplementedException(); }
	}

	public class SectionClass : IRingViewable
	{
		public string Name { get; set; }
		public Guid GlobalId { get; set; } = Guid.NewGuid();
		public EVOpenGLControlState GetRingView(int slot) { throw new NotImplementedException(); }
		public void ToggleViewDirection(EVOpenGLControlState viewport) { throw new NotImplementedException(); }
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
	}

	// A deck of the hole's loading, listed from the toe up; an EBS deck has its detonator's id and firing time (ms).
	public class SPUGCharge
	{
		public string Product { get; set; } = "";
		public double Length { get; set; }
		public bool EBS { get; set; }
		public string EBSInitID { get; set; } = "";
		public double MeanTime { get; set; }
		public override string ToString() { return Product; }
	}
}
