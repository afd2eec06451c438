using System;
using System.Collections.Generic;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Classes;
using Galmevo.Utils;

namespace Galmevo.SPUground.Entities
{
	public enum PolylineClassType { Polyline, Polygon }

	public class SPEntity { }

	// Entities of an open project: rings, plans and sections come with issue C, holes and charges with issue E.
	public class SPUGBasePlane : IRingViewable
	{
		public List<SPUGHole> Holes { get { throw new NotImplementedException(); } }
		public bool Visible { set { throw new NotImplementedException(); } }
		public Guid GlobalId { get { throw new NotImplementedException(); } }
		public void SaveRingView(EVOpenGLControlState view, int slot) { throw new NotImplementedException(); }
		public void ResetRingView() { throw new NotImplementedException(); }
		public EVOpenGLControlState GetRingView(int slot) { throw new NotImplementedException(); }
		public void ToggleViewDirection(EVOpenGLControlState viewport) { throw new NotImplementedException(); }
	}

	public class SPUGPlanClass : IRingViewable
	{
		public EVOpenGLControlState GetRingView(int slot) { throw new NotImplementedException(); }
		public void ToggleViewDirection(EVOpenGLControlState viewport) { throw new NotImplementedException(); }
	}

	public class SectionClass : IRingViewable
	{
		public EVOpenGLControlState GetRingView(int slot) { throw new NotImplementedException(); }
		public void ToggleViewDirection(EVOpenGLControlState viewport) { throw new NotImplementedException(); }
	}

	public class SPUGHole
	{
		public T3DVector Coords { get { throw new NotImplementedException(); } }
		public T3DVector ToePt { get { throw new NotImplementedException(); } }
		public IEnumerable<SPUGCharge> Charges { get { throw new NotImplementedException(); } }
	}

	public class SPUGCharge
	{
		public bool EBS { get { throw new NotImplementedException(); } }
		public double MeanTime { get { throw new NotImplementedException(); } }
	}
}
