using System;
using System.Collections.Generic;
using Calnoza.WinForms;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPUground.Entities;
using Galmevo.Utils;

namespace Galmevo.SPUground.Classes
{
	// The project (document). Its work comes with issues B (files, undo, selection, layers), C (rings), D (export) and E (holes, EBS, rules).
	public class SPUGBlast : INotifyObserver, IBlastContext
	{
		public SPUGBlast() { throw new NotImplementedException(); }
		public void Notification(NotificationMessage anObject) { throw new NotImplementedException(); }
		public SPDefaultValues SPDefaultValues { get { throw new NotImplementedException(); } }
		public double HoleTargetRadius { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public DataFileMgr DataFileMgr { get { throw new NotImplementedException(); } }
		public bool IsDirty { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public bool Readonly { get { throw new NotImplementedException(); } }
		public FileHeader FileHeader { get { throw new NotImplementedException(); } }
		public SPBlastHeader BlastHeader { get { throw new NotImplementedException(); } }
		public SPUserSettings UserSettings { get { throw new NotImplementedException(); } }
		public SPUIDefaults UIDefaults { get { throw new NotImplementedException(); } }
		public SPUndoManager UndoManager { get { throw new NotImplementedException(); } }
		public SPLayerManager LayerManager { get { throw new NotImplementedException(); } }
		public SPRingManager RingManager { get { throw new NotImplementedException(); } }
		public SPHoleVisibilityMgr HoleVisibilityMgr { get { throw new NotImplementedException(); } }
		public SPResources Resources { get { throw new NotImplementedException(); } }
		public PickLists PickLists { get { throw new NotImplementedException(); } }
		public SPEBSUtils EBSUtils { get { throw new NotImplementedException(); } }
		public int SelectionCount { get { throw new NotImplementedException(); } }
		public bool ShowCurrentRingOnly { set { throw new NotImplementedException(); } }
		public SPUGBasePlane FocussedRing { set { throw new NotImplementedException(); } }
		public SPUGPlanClass FocussedPlan { set { throw new NotImplementedException(); } }
		public string MainWindowBitmapFilename { set { throw new NotImplementedException(); } }
		public void ReadFile(bool flag) { throw new NotImplementedException(); }
		public void SaveFile() { throw new NotImplementedException(); }
		public void ReadTemplate(string path) { throw new NotImplementedException(); }
		public void SaveTemplate(string path) { throw new NotImplementedException(); }
		public void SetModified() { throw new NotImplementedException(); }
		public void AttachView(IDataViewer view) { throw new NotImplementedException(); }
		public void RefreshViews() { throw new NotImplementedException(); }
		public void Invalidate(SPInvalidationSet flags) { throw new NotImplementedException(); }
		public void ReleaseAll() { throw new NotImplementedException(); }
		public void ForceDispose() { throw new NotImplementedException(); }
		public int GetCount() { throw new NotImplementedException(); }
		public bool PasteAvailable() { throw new NotImplementedException(); }
		public void Cut() { throw new NotImplementedException(); }
		public void Copy() { throw new NotImplementedException(); }
		public void Paste() { throw new NotImplementedException(); }
		public void Delete() { throw new NotImplementedException(); }
		public void Edit(ToolManager toolManager) { throw new NotImplementedException(); }
		public void SelectAll() { throw new NotImplementedException(); }
		public void SelectNone() { throw new NotImplementedException(); }
		public void SelectLike() { throw new NotImplementedException(); }
		public void SelectExact() { throw new NotImplementedException(); }
		public void SelectInvert() { throw new NotImplementedException(); }
		public void SelectRange(IEnumerable<SPUGHole> holes, bool select) { throw new NotImplementedException(); }
		public IEnumerable<object> Selected() { throw new NotImplementedException(); }
		public IEnumerable<SPUGHole> Holes() { throw new NotImplementedException(); }
		public IEnumerable<SPEntity> EntitiesOfType(ItemSelection selection) { throw new NotImplementedException(); }
		public IRingViewable RingByGuid(Guid id) { throw new NotImplementedException(); }
		public void ReverseRingViews(IRingViewable current) { throw new NotImplementedException(); }
		public void EditRules() { throw new NotImplementedException(); }
		public void ApplyRules() { throw new NotImplementedException(); }
		public void ClearRules() { throw new NotImplementedException(); }
		public void RemoveTiming(bool allHoles) { throw new NotImplementedException(); }
		public string WriteTimingLinkedList(out int connectors, out int points, bool b1, int format, bool b2) { throw new NotImplementedException(); }
		public int FindAllEmptyHoles(bool select) { throw new NotImplementedException(); }
		public int FindAllHolesWithChargingData(bool select) { throw new NotImplementedException(); }
		public int FindAllMisfiredHoles(bool select) { throw new NotImplementedException(); }
		public int FindAllHolesWithUnprogrammedEBSInits(bool select) { throw new NotImplementedException(); }
		public Tuple<int, int> FindNextMatchingHoleByID(string criteria, bool wildcardsAllowed, bool select) { throw new NotImplementedException(); }
		public Tuple<int, int> FindNextMatchingHoleByEBSInitID(string criteria, bool wildcardsAllowed, bool select, FindHoleMode mode) { throw new NotImplementedException(); }
		public Tuple<int, int> FindNextMatchingHoleByWirelessBoosterID(string criteria, bool wildcardsAllowed, bool select) { throw new NotImplementedException(); }
		public Tuple<int, int> FindNextMatchingHoleByWirelessDrxID(string criteria, bool wildcardsAllowed, bool select) { throw new NotImplementedException(); }
		public Tuple<int, int> FindNextEmptyHole(bool select) { throw new NotImplementedException(); }
		public Tuple<int, int> FindNextHoleWithChargingData(bool select) { throw new NotImplementedException(); }
		public Tuple<int, int> FindNextMisfiredHole(bool select) { throw new NotImplementedException(); }
		public Tuple<int, int> FindNextHoleWithUnprogrammedEBSInits(bool select) { throw new NotImplementedException(); }
	}
}
