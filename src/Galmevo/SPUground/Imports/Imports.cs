using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Entities;
using Galmevo.Utils;

namespace Galmevo.SPUground.Imports
{
	public class SPSurpacFiles
	{
		public bool ImportDTMFile(string path, SPUGBlast blast, out string results) { throw new NotImplementedException(); }
		public bool ImportFile(string path, SPUGBlast blast, out string results) { throw new NotImplementedException(); }
	}

	public static class SptInterface
	{
		public const string SPU2SPT_EXTENSION_FILTER = "*.spx";
		public const string SPU2SPT_EXTENSION = "spx";

		public static void ImportSPTHoles(string path, SPUGBlast blast) { throw new NotImplementedException(); }
		public static void ExportSPUHoles(string path, IEnumerable<SPUGHole> holes) { throw new NotImplementedException(); }
	}

	public class frmImportSurpacHoles : Form
	{
		public static bool Execute(IWin32Window owner, SPUGBlast blast) { throw new NotImplementedException(); }
	}

	public class frmSurpacImportDialog : Form
	{
		public static bool Execute(IWin32Window owner, SPUGBlast blast, out bool zoomExtent) { throw new NotImplementedException(); }
	}

	public class frmTextImportDialog : Form
	{
		public static bool Execute(IWin32Window owner, SPUGBlast blast) { throw new NotImplementedException(); }
	}
}

namespace Galmevo.SPUground.Imports.DXF
{
	public static class SPDxfReader
	{
		public delegate bool DxfPointFilter(T3DVector point);

		public static void ReadDXF(string fileName, SPUGBlast blast, bool createBoundary, bool useClosestPoint, DxfPointFilter filter, out int entCount, out int pointCount, out int failCount, double scale) { throw new NotImplementedException(); }
	}

	public static class SPnetDxfReader
	{
		public static void ReadDXF(string fileName, SPUGBlast blast, bool createBoundary, bool useClosestPoint, SPDxfReader.DxfPointFilter filter, out int entCount, out int pointCount, out int failCount, out string message, double scale) { throw new NotImplementedException(); }
	}

	public class frmDXFImportOptions : Form
	{
		public static bool Execute(IWin32Window owner, out bool useLegacyReader, out double minDistBetweenPoints, out bool createBoundary, out bool useClosestPoint) { throw new NotImplementedException(); }
	}
}
