using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Galmevo.EVLibrary;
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

	public enum SPHoleVisibilityType { COLLARS, Grid }

	public interface IRingViewable
	{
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

	public static class SPTemplateMgr
	{
		public const string FILE_EXT = ".spt";
	}

	public class SPUserSettings
	{
		public const string PREF_NODENAME3 = "Exceptions";
		public const string PREF_ExceptionLoadingTolerance = "LoadingTolerance";
		public const string PREF_ExceptionRechargeInDays = "RechargeInDays";
		public const string PREF_ExceptionRechargeMax = "RechargeMax";
		public const string PREF_ExceptionRechargeMin = "RechargeMin";
		public const string PREF_ExceptionPowderFactorMax = "PowderFactorMax";
		public const string PREF_ExceptionPowderFactorMin = "PowderFactorMin";
		public bool HoleIdsAtCollar { get { throw new NotImplementedException(); } }
	}

	public class SPBlastHeader
	{
		public string Customer { get; set; } = "";
		public string Mine { get; set; } = "";
		public string Location { get; set; } = "";
		public string Comment { get; set; } = "";
		public Guid Guid { get; } = Guid.NewGuid();
	}

	public class SPUIDefaults
	{
		public SPHoleVisibilityMgr HoleVisibility { get; set; }
		public EVOpenGLControlState MainWindowState { get; set; }
		public string RingManagerTreeState { get; set; }
		public bool InRingView { get; set; }
		public Guid RingViewId { get; set; }
	}

	public class SPResources { }

	// The managers below work on an open project: issues B (undo, layers, visibility), C (rings) and E (EBS).
	public class SPUndoManager
	{
		public bool CanUndo() { throw new NotImplementedException(); }
		public bool CanRedo() { throw new NotImplementedException(); }
		public string NextUndoDescription() { throw new NotImplementedException(); }
		public string NextRedoDescription() { throw new NotImplementedException(); }
		public void Undo() { throw new NotImplementedException(); }
		public void Redo() { throw new NotImplementedException(); }
		public IEnumerable<string> AllUndoDescriptions() { throw new NotImplementedException(); }
	}

	public class SPDataState
	{
		public void Clear(SPInvalidationSet flags) { throw new NotImplementedException(); }
	}

	public class SPLayerManager
	{
		public SPDataState DataState { get { throw new NotImplementedException(); } }
		public ILayer LayerByID(int id) { throw new NotImplementedException(); }
		public void Invalidate(SPInvalidationSet flags) { throw new NotImplementedException(); }
		public void Update() { throw new NotImplementedException(); }
		public void ShowAll() { throw new NotImplementedException(); }
	}

	public class SPRingManager
	{
		public SPUGBasePlane NextRing(SPUGBasePlane current) { throw new NotImplementedException(); }
		public SPUGBasePlane PrevRing(SPUGBasePlane current) { throw new NotImplementedException(); }
	}

	public class SPHoleVisibilityMgr
	{
		public void AssignData(SPHoleVisibilityMgr source) { throw new NotImplementedException(); }
		public void SetVisible(SPHoleVisibilityType type, bool visible) { throw new NotImplementedException(); }
		public void DetachProject() { throw new NotImplementedException(); }
		public void ShowAllHoles() { throw new NotImplementedException(); }
		public void ClearAllHoleData() { throw new NotImplementedException(); }
		public void IncXoffset() { throw new NotImplementedException(); }
		public void DecXoffset() { throw new NotImplementedException(); }
		public void IncYoffset() { throw new NotImplementedException(); }
		public void DecYoffset() { throw new NotImplementedException(); }
		public void IncAngle() { throw new NotImplementedException(); }
		public void DecAngle() { throw new NotImplementedException(); }
		public void ResetText() { throw new NotImplementedException(); }
	}

	public class SPEBSUtils
	{
		public void AddEbsToHoles(IWin32Window owner) { throw new NotImplementedException(); }
		public void DeProgramEBS(IWin32Window owner, bool b) { throw new NotImplementedException(); }
		public void FindID(IWin32Window owner) { throw new NotImplementedException(); }
		public void EditEBSOptions(IWin32Window owner) { throw new NotImplementedException(); }
	}
}
