/*
 * A mutable double-precision 3D point that a property grid can expand. It converts to and from
 * OpenTK's single-precision Vector3 and gives the distance between two points.
 */
using System;
using System.ComponentModel;
using OpenTK;

namespace Galmevo.Utils
{
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class T3DVector
	{
		public T3DVector() { }
		public T3DVector(double x, double y, double z) { X = x; Y = y; Z = z; }

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }

		public static T3DVector FromVector3(Vector3 v) { return new T3DVector(v.X, v.Y, v.Z); }
		public Vector3 ToVector3() { return new Vector3((float)X, (float)Y, (float)Z); }

		public override string ToString() { return X + "; " + Y + "; " + Z; }

		/// <summary>
		/// Euclidean distance: (0,0,0) to (3,4,0) gives 5.
		/// </summary>
		public double MagnOfDifference(T3DVector other)
		{
			double dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
			return Math.Sqrt(dx * dx + dy * dy + dz * dz);
		}
	}
}
