using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Calnoza.WinForms;

namespace Galmevo.RMLibrary
{
	// A product of the library: its name, what it is (Explosive, Booster, Detonator, EBS) and its density in kg/l.
	public class RMProduct
	{
		public string Name { get; set; }
		public string Kind { get; set; }
		public double Density { get; set; }
		// Whether the project may use it (Edit > Resource availability).
		public bool Available { get; set; } = true;
	}

	// The delays (ms) and products a project may use: a new project takes the library's (Data/Library.xml beside the program) and keeps them.
	public class PickLists
	{
		public List<double> Delays { get; set; } = new List<double>();
		public List<RMProduct> Products { get; set; } = new List<RMProduct>();
		// The name of the product pressed in the palette, for the loading tool.
		public string Product { get; set; }

		public static PickLists Library()
		{
			using (var r = File.OpenText(Path.Combine(AppUtils.ExePath(), "Data", "Library.xml")))
				return (PickLists)new XmlSerializer(typeof(PickLists)).Deserialize(r);
		}
	}
}
