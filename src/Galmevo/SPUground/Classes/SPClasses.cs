using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Calnoza.WinForms;
using Galmevo.SHOTPlusUG.Forms;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPUground.Entities;

namespace Galmevo.SPUground.Classes
{
	[Flags]
	public enum SPInvalidationSet : long
	{
		INVLD_SELECTION = 1, INVLD_LAYERS = 2, INVLD_LAYERPROPS = 4, INVLD_TIMING = 8, INVLD_QUANTITIES = 16, INVLD_MATBOUNDS = 32, INVLD_EBSTIMINGOBJ = 64, INVLD_ALL = ~0L
	}

	public enum FindHoleMode { ByID, ByEBSInitID, ByWirelessDrxID, ByWirelessBoosterID, Empty, LoadedWithChargingData, Misfired, IkonNotProgrammed }

	public enum ItemSelection { All, Selected }

	public enum SPHoleVisibilityType { COLLARS, Grid, TRACES, TOES, IDS, CHARGES, TIES }

	public interface IRingViewable
	{
		Guid GlobalId { get; }
		EVOpenGLControlState GetRingView(int slot);
		void ToggleViewDirection(EVOpenGLControlState viewport);
	}

	// Feature switches of the licensed variant. Nothing can be licensed here (the licence server always refuses), so every switch keeps its unlicensed default.
	public static class SPFeatures
	{
		public enum SPVariant { None, UGPro, UGEnterprise }
		public static SPVariant Variant { get; } = SPVariant.None;
		public static bool PyrotechnicsOnly { get; }
		public static bool ReportMgr { get; }
		public static bool DesignReports { get; }
		public static bool ProjectCosts { get; }
	}

	// Templates are projects saved in the Templates folder of the program's data.
	public static class SPTemplateMgr
	{
		public const string FILE_EXT = ".spt";
		public static string[] Templates(string extension) { return Directory.GetFiles(AppUtils.GetAppDataSubfolder("Templates"), "*" + extension); }
	}

	public class SPUserSettings
	{
		public const string PREF_NODENAME = "Exceptions";
		public const string PREF_ExceptionLoadingTolerance = "LoadingTolerance";
		public const string PREF_ExceptionRechargeInDays = "RechargeInDays";
		public const string PREF_ExceptionRechargeMax = "RechargeMax";
		public const string PREF_ExceptionRechargeMin = "RechargeMin";
		public const string PREF_ExceptionPowderFactorMax = "PowderFactorMax";
		public const string PREF_ExceptionPowderFactorMin = "PowderFactorMin";
		public bool HoleIdsAtCollar { get; set; }
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class SPBlastHeader
	{
		public string Customer { get; set; } = "";
		public string Mine { get; set; } = "";
		public string Location { get; set; } = "";
		public string Comment { get; set; } = "";
		public Guid Guid { get; set; } = Guid.NewGuid();
		// The blast's outcome notes (Edit > Blast outcomes).
		public string Outcome { get; set; } = "";
	}

	// An auto loading rule: the holes it takes (ring, diameter and length ranges) and the product it loads (length 0: fill).
	public class SPLoadingRule
	{
		public string Ring { get; set; } = "";
		public double MinDiameter { get; set; }
		public double MaxDiameter { get; set; } = 1000;
		public double MinLength { get; set; }
		public double MaxLength { get; set; } = 1000;
		public string Product { get; set; } = "";
		public double Length { get; set; }

		internal bool Takes(SPUGHole h)
		{
			double length = h.Coords.MagnOfDifference(h.ToePt);
			return (Ring == "" || Ring == h.Ring) && h.Diameter >= MinDiameter && h.Diameter <= MaxDiameter && length >= MinLength && length <= MaxLength;
		}
	}

	// What Edit rules and Blast properties show in their property grids.
	public class SPRulesView { public List<SPLoadingRule> Rules { get; set; } }

	public class SPBlastProperties
	{
		public Galmevo.Utils.FileHeader File { get; set; }
		public SPBlastHeader Blast { get; set; }
	}

	public class SPUIDefaults
	{
		public SPHoleVisibilityMgr HoleVisibility { get; set; }
		public EVOpenGLControlState MainWindowState { get; set; }
		public string RingManagerTreeState { get; set; }
		public bool InRingView { get; set; }
		public Guid RingViewId { get; set; }
	}

	// The project's resources as the palette shows them.
	public class SPResources
	{
		private readonly SPUGBlast _Project;
		public SPResources(SPUGBlast project) { _Project = project; }
		public PickLists PickLists { get { return _Project.PickLists; } }
	}

	// Before each edit the project's XML is kept with the edit's description; Undo puts it back and keeps the current state for Redo.
	public class SPUndoManager
	{
		private readonly SPUGBlast _Project;
		private readonly List<KeyValuePair<string, string>> _Undo = new List<KeyValuePair<string, string>>(), _Redo = new List<KeyValuePair<string, string>>();

		public SPUndoManager(SPUGBlast project) { _Project = project; }

		public bool CanUndo() { return _Undo.Count > 0; }
		public bool CanRedo() { return _Redo.Count > 0; }
		public string NextUndoDescription() { return CanUndo() ? _Undo[0].Key : ""; }
		public string NextRedoDescription() { return CanRedo() ? _Redo[0].Key : ""; }
		public IEnumerable<string> AllUndoDescriptions() { return _Undo.Select(u => u.Key); }
		public void Undo() { Step(_Undo, _Redo); }
		public void Redo() { Step(_Redo, _Undo); }

		internal void Keep(string description, string xml)
		{
			_Undo.Insert(0, new KeyValuePair<string, string>(description, xml));
			_Redo.Clear();
		}

		private void Step(List<KeyValuePair<string, string>> from, List<KeyValuePair<string, string>> to)
		{
			if (from.Count == 0) return;
			to.Insert(0, new KeyValuePair<string, string>(from[0].Key, _Project.ToXml()));
			_Project.Restore(from[0].Value);
			from.RemoveAt(0);
			NotificationMgr.PostNotification(new NotifyLayersUpdated());
		}
	}

	// What the views must rebuild (e.g. material bounds, EBS timing objects) after a change.
	public class SPDataState
	{
		public SPInvalidationSet Invalid { get; private set; }
		public void Set(SPInvalidationSet flags) { Invalid |= flags; }
		public void Clear(SPInvalidationSet flags) { Invalid &= ~flags; }
	}

	public class SPLayer : ILayer
	{
		public int ID { get; set; }
		public string Name { get; set; }
		public bool Visible { get; set; } = true;
	}

	public class SPLayerManager
	{
		public List<SPLayer> Layers { get; set; } = new List<SPLayer>();
		public int CurrentLayerID { get; set; }
		[XmlIgnore]
		public SPDataState DataState { get; } = new SPDataState();
		[XmlIgnore]
		public ILayer CurrentLayer { get { return LayerByID(CurrentLayerID); } set { CurrentLayerID = value.ID; } }
		public ILayer LayerByID(int id) { return Layers.Find(l => l.ID == id); }
		public void Invalidate(SPInvalidationSet flags) { DataState.Set(flags); }
		public void ShowAll() { Layers.ForEach(l => l.Visible = true); Update(); }

		// Brings the layer combo and the views in step with the layers.
		public void Update()
		{
			NotificationMgr.PostNotification(new NotifyLayersUpdated());
			NotificationMgr.PostNotification(new NotifyProjectRefreshViews());
		}
	}

	// The rings, plans and sections. A ring is made for each ring name the holes carry and dropped when it has no hole left.
	public class SPRingManager
	{
		public List<SPUGBasePlane> Rings { get; set; } = new List<SPUGBasePlane>();
		public List<SPUGPlanClass> Plans { get; set; } = new List<SPUGPlanClass>();
		public List<SectionClass> Sections { get; set; } = new List<SectionClass>();

		internal void Link(IEnumerable<SPUGHole> holes)
		{
			Rings.ForEach(r => r.Holes.Clear());
			foreach (SPUGHole h in holes.Where(h => !string.IsNullOrEmpty(h.Ring)))
			{
				SPUGBasePlane ring = Rings.Find(r => r.Name == h.Ring);
				if (ring == null) Rings.Add(ring = new SPUGBasePlane { Name = h.Ring });
				ring.Holes.Add(h);
			}
			Rings.RemoveAll(r => r.Holes.Count == 0);
		}

		// The ring after (before) the given one; null past the last (first).
		public SPUGBasePlane NextRing(SPUGBasePlane current) { return Rings.ElementAtOrDefault(Rings.IndexOf(current) + 1); }
		public SPUGBasePlane PrevRing(SPUGBasePlane current) { return Rings.ElementAtOrDefault(Rings.IndexOf(current) - 1); }
	}

	// The hole data shown (all but Hidden), and the hole texts' shift (pixels) and turn (degrees clockwise).
	public class SPHoleVisibilityMgr
	{
		public List<SPHoleVisibilityType> Hidden { get; set; } = new List<SPHoleVisibilityType>();
		public float Xoffset { get; set; }
		public float Yoffset { get; set; }
		public float Angle { get; set; }
		public bool IsVisible(SPHoleVisibilityType type) { return !Hidden.Contains(type); }
		public void AssignData(SPHoleVisibilityMgr source)
		{
			Hidden = new List<SPHoleVisibilityType>(source.Hidden);
			Xoffset = source.Xoffset;
			Yoffset = source.Yoffset;
			Angle = source.Angle;
		}

		public void SetVisible(SPHoleVisibilityType type, bool visible)
		{
			Hidden.Remove(type);
			if (!visible) Hidden.Add(type);
		}

		// Holds nothing of the project.
		public void DetachProject() { }
		public void ShowAllHoles() { Hidden.RemoveAll(t => t != SPHoleVisibilityType.Grid); }
		public void ClearAllHoleData() { ShowAllHoles(); Hidden.AddRange(Enum.GetValues(typeof(SPHoleVisibilityType)).Cast<SPHoleVisibilityType>().Where(t => t != SPHoleVisibilityType.Grid)); }
		public void IncXoffset() { Xoffset += 2; }
		public void DecXoffset() { Xoffset -= 2; }
		public void IncYoffset() { Yoffset += 2; }
		public void DecYoffset() { Yoffset -= 2; }
		public void IncAngle() { Angle += 15; }
		public void DecAngle() { Angle -= 15; }
		public void ResetText() { Xoffset = Yoffset = Angle = 0; }
	}

	// The EBS menu's work: EBS detonators for the selected holes, deprogramming, finding a detonator ID, the EBS preferences.
	public class SPEBSUtils
	{
		private readonly SPUGBlast _Project;
		public SPEBSUtils(SPUGBlast project) { _Project = project; }

		// Each selected hole without an EBS deck gets the library's EBS unit as a deck at its toe.
		public void AddEbsToHoles(IWin32Window owner)
		{
			RMProduct unit = _Project.PickLists.Products.Find(p => p.Kind == "EBS");
			List<SPUGHole> holes = _Project.Selected().OfType<SPUGHole>().Where(h => !h.Charges.Any(c => c.EBS)).ToList();
			if (unit != null && holes.Count > 0) _Project.Change("Add EBS detonator", () => holes.ForEach(h => h.Charges.Insert(0, new SPUGCharge { Product = unit.Name, EBS = true })));
		}

		// Clears the detonator IDs and times of the EBS decks (of every hole, or of the selected ones).
		public void DeProgramEBS(IWin32Window owner, bool allHoles)
		{
			List<SPUGCharge> decks = (allHoles ? _Project.Holes() : _Project.Selected().OfType<SPUGHole>()).SelectMany(h => h.Charges).Where(c => c.EBS).ToList();
			_Project.Change("Deprogram EBS", () => decks.ForEach(c => { c.EBSInitID = ""; c.MeanTime = 0; }));
		}

		public void FindID(IWin32Window owner)
		{
			string id = AppDialogBase.Prompt(owner, "Find EBS detonator ID", "");
			if (id == null) return;
			_Project.SelectNone();
			_Project.SelectRange(_Project.Matching(FindHoleMode.ByEBSInitID, id, true), true);
		}

		public void EditEBSOptions(IWin32Window owner) { AppSettingsMgr.EditPreferences(owner, "EBS preferences", "SPDesignData", new SPEBSOptions()); }
	}

	// The EBS preferences (UserData SPDesignData/...).
	public class SPEBSOptions
	{
		public double EBSInterDeckDelay1 { get; set; }
		public double EBSIntraDeckDelay1 { get; set; }
		public double EBSMaxFiringTime { get; set; }
		public bool EBSMarkManualTimes { get; set; }
		public bool EBSUseOffsets { get; set; }
		public bool EBSSupportReload { get; set; }
	}
}
