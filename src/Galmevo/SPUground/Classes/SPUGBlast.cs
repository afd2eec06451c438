using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Calnoza.WinForms;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPUground.Entities;
using Galmevo.Utils;
using OpenTK;
using Galmevo.SHOTPlusUG.Forms;

namespace Galmevo.SPUground.Classes
{
	// What a project file, a template, a recovery copy, an undo step and the clipboard hold: one XML of these plain classes.
	public class SPBlastData
	{
		public FileHeader FileHeader { get; set; } = new FileHeader();
		public SPBlastHeader BlastHeader { get; set; } = new SPBlastHeader();
		public SPUserSettings UserSettings { get; set; } = new SPUserSettings();
		public SPUIDefaults UIDefaults { get; set; } = new SPUIDefaults();
		public SPDefaultValues DefaultValues { get; set; } = new SPDefaultValues();
		public PickLists PickLists { get; set; } = new PickLists();
		public SPLayerManager LayerManager { get; set; } = new SPLayerManager();
		public SPRingManager RingManager { get; set; } = new SPRingManager();
		public List<SPEntity> Entities { get; set; } = new List<SPEntity>();
		public List<SPLoadingRule> Rules { get; set; } = new List<SPLoadingRule>();
		public string Thumbnail { get; set; }
	}

	// The project (document): its file, undo, selection, layers, rings, timing and searches.
	public class SPUGBlast : INotifyObserver, IBlastContext
	{
		private static readonly XmlSerializer _Serializer = new XmlSerializer(typeof(SPBlastData)), _ItemSerializer = new XmlSerializer(typeof(List<SPEntity>));
		// The XML of the items last cut or copied, for Paste in any project of this run.
		private static string _Clipboard;
		private SPBlastData _Data = new SPBlastData();
		private readonly List<IDataViewer> _Views = new List<IDataViewer>();
		private bool _IsDirty;
		private int _FindIndex;
		private string _LastSearch;

		public SPUGBlast()
		{
			UndoManager = new SPUndoManager(this);
			Resources = new SPResources(this);
			EBSUtils = new SPEBSUtils(this);
			DataFileMgr = new DataFileMgr(path => File.WriteAllText(path, ToXml()));
			// Text, drawing and measurements are the layers the tools switch to; holes have their own.
			foreach (var layer in new[] { new SPLayer { ID = 1, Name = "Holes" }, new SPLayer { ID = 7, Name = "Text" }, new SPLayer { ID = 33, Name = "Drawing" }, new SPLayer { ID = 34, Name = "Measurements" } })
				LayerManager.Layers.Add(layer);
			LayerManager.CurrentLayerID = 33;
			_Data.PickLists = PickLists.Library();
		}

		// No notification changes the project yet.
		public void Notification(NotificationMessage anObject) { }
		public SPDefaultValues SPDefaultValues { get { return _Data.DefaultValues; } }
		// The radius circle shown for a moment after the target radius is set (0 hides it).
		public double HoleTargetRadius { get; set; }
		public DataFileMgr DataFileMgr { get; }
		public bool Readonly { get { return DataFileMgr.ReadOnly; } }
		public FileHeader FileHeader { get { return _Data.FileHeader; } }
		public SPBlastHeader BlastHeader { get { return _Data.BlastHeader; } }
		public SPUserSettings UserSettings { get { return _Data.UserSettings; } }
		public SPUIDefaults UIDefaults { get { return _Data.UIDefaults; } }
		public SPUndoManager UndoManager { get; private set; }
		public SPLayerManager LayerManager { get { return _Data.LayerManager; } }
		public SPRingManager RingManager { get { return _Data.RingManager; } }
		public SPHoleVisibilityMgr HoleVisibilityMgr { get; } = new SPHoleVisibilityMgr();
		public SPResources Resources { get; }
		public PickLists PickLists { get { return _Data.PickLists; } }
		public SPEBSUtils EBSUtils { get; }
		public int SelectionCount { get { return Selected().Count(); } }
		// The ring view state the 3D view draws by.
		public bool ShowCurrentRingOnly { get; set; }
		public SPUGBasePlane FocussedRing { get; set; }
		public SPUGPlanClass FocussedPlan { get; set; }
		public string MainWindowBitmapFilename { get; set; }

		// A dirty project keeps a recovery copy; a clean one has none.
		public bool IsDirty
		{
			get { return _IsDirty; }
			set
			{
				_IsDirty = value;
				if (value) DataFileMgr.WriteRecoveryFile();
				else DataFileMgr.ClearRecoveryFile();
			}
		}

		internal string ToXml() { return Write(_Serializer, _Data); }

		internal void Restore(string xml)
		{
			Load(new StringReader(xml));
			SetModified();
		}

		private void Load(TextReader reader)
		{
			using (reader)
				_Data = (SPBlastData)_Serializer.Deserialize(reader);
			// A file saved without pick lists takes the library's.
			if (PickLists.Delays.Count + PickLists.Products.Count == 0) _Data.PickLists = PickLists.Library();
			RingManager.Link(Holes());
		}

		private static string Write(XmlSerializer serializer, object o)
		{
			var w = new StringWriter();
			serializer.Serialize(XmlWriter.Create(w, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }), o);
			return w.ToString();
		}

		public void ReadFile(bool checkReadOnly)
		{
			Load(File.OpenText(DataFileMgr.Filename));
			if (checkReadOnly) DataFileMgr.ReadOnly = new FileInfo(DataFileMgr.Filename).IsReadOnly;
		}

		public void SaveFile()
		{
			using (var png = new MemoryStream())
			{
				DataFileMgr.Thumbnail?.Save(png, ImageFormat.Png);
				_Data.Thumbnail = DataFileMgr.Thumbnail == null ? null : Convert.ToBase64String(png.ToArray());
			}
			File.WriteAllText(DataFileMgr.Filename, ToXml());
		}

		// A project made from a template is a new project: it gets its own Guid.
		public void ReadTemplate(string path)
		{
			Load(File.OpenText(path));
			BlastHeader.Guid = Guid.NewGuid();
		}

		public void SaveTemplate(string path) { File.WriteAllText(path, ToXml()); }

		public void SetModified()
		{
			IsDirty = true;
			NotificationMgr.PostNotification(new NotificationUndoStateChanged());
		}

		// Every edit goes through here: the state before it becomes an undo step.
		public void Change(string description, Action edit)
		{
			UndoManager.Keep(description, ToXml());
			edit();
			SetModified();
		}

		public void AttachView(IDataViewer view)
		{
			if (!_Views.Contains(view)) _Views.Add(view);
			view.DataOwner = this;
		}

		public void RefreshViews()
		{
			RingManager.Link(Holes());
			_Views.ForEach(v => v.RefreshView());
			NotificationMgr.PostNotification(new NotifyOwnerRefreshed());
		}

		public void Invalidate(SPInvalidationSet flags)
		{
			LayerManager.Invalidate(flags);
			_Views.ForEach(v => v.Update(flags));
		}

		public void ReleaseAll()
		{
			_Views.ForEach(v => v.DataOwner = null);
			_Views.Clear();
		}

		public void ForceDispose()
		{
			UndoManager = null;
			_Data = null;
		}

		// New items on the current layer, as one undo step.
		public void Add(string description, params SPEntity[] items)
		{
			foreach (SPEntity item in items) item.Layer = LayerManager.CurrentLayerID;
			Change(description, () => _Data.Entities.AddRange(items));
		}

		// Within an edit: puts the new items in the old one's place.
		public void Replace(SPEntity item, IEnumerable<SPEntity> items)
		{
			int at = _Data.Entities.IndexOf(item);
			_Data.Entities.RemoveAt(at);
			_Data.Entities.InsertRange(at, items);
		}

		public int GetCount() { return _Data.Entities.Count; }
		public bool PasteAvailable() { return _Clipboard != null; }
		public void Copy() { _Clipboard = Write(_ItemSerializer, Selected().ToList()); }

		public void Cut()
		{
			Copy();
			Delete("Cut");
		}

		public void Paste()
		{
			var items = (List<SPEntity>)_ItemSerializer.Deserialize(new StringReader(_Clipboard));
			SelectNone();
			items.ForEach(e => e.Selected = true);
			Change("Paste", () => _Data.Entities.AddRange(items));
		}

		public void Delete() { Delete("Delete"); }
		private void Delete(string description) { Change(description, () => _Data.Entities.RemoveAll(e => e.Selected)); }

		// The selection's copies in a PropertyGrid: OK puts them in place of the items as one undo step, Cancel drops them.
		public void Edit(ToolManager toolManager)
		{
			if (!toolManager.FinishAllEdits()) return;
			List<SPEntity> items = Selected().ToList(), copies = Clone(items);
			if (frmPropertyGrid.Execute(null, "Edit selected", copies.ToArray<object>(), Readonly))
				Change("Edit", () =>
				{
					for (int i = 0; i < items.Count; i++)
					{
						if (items[i] is SPUGHole h) Rename(h, ((SPUGHole)copies[i]).ID);
						_Data.Entities[_Data.Entities.IndexOf(items[i])] = copies[i];
					}
					copies.ForEach(e => e.Selected = true);
				});
		}

		private static List<SPEntity> Clone(List<SPEntity> items) { return (List<SPEntity>)_ItemSerializer.Deserialize(new StringReader(Write(_ItemSerializer, items))); }

		internal IEnumerable<SPEntity> Shown() { return _Data.Entities.Where(e => LayerManager.LayerByID(e.Layer)?.Visible != false); }
		public void SelectAll() { foreach (SPEntity e in Shown()) e.Selected = true; }
		public void SelectNone() { _Data.Entities.ForEach(e => e.Selected = false); }
		public void SelectInvert() { foreach (SPEntity e in Shown()) e.Selected = !e.Selected; }
		public void SelectLike() { SelectMatching(e => e.GetType().Name + "/" + e.Layer); }
		public void SelectExact() { SelectMatching(e => e.GetType().Name + "/" + e.Layer + "/" + ExactKey(e)); }

		// Selects every shown item whose key is the key of a selected item.
		private void SelectMatching(Func<SPEntity, string> key)
		{
			var keys = new HashSet<string>(Selected().Select(key));
			foreach (SPEntity e in Shown()) e.Selected |= keys.Contains(key(e));
		}

		// The item's XML without its identity and position (its "Position" properties).
		private static string ExactKey(SPEntity e)
		{
			List<SPEntity> copy = Clone(new List<SPEntity> { e });
			foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(copy[0]))
				if (p.Category == "Position") p.SetValue(copy[0], null);
			return Write(_ItemSerializer, copy);
		}

		// Within an edit: the hole's new ID, in the ties that name it too.
		public void Rename(SPUGHole hole, string id)
		{
			foreach (TieClass t in _Data.Entities.OfType<TieClass>())
			{
				if (t.FromHole == hole.ID) t.FromHole = id;
				if (t.ToHole == hole.ID) t.ToHole = id;
			}
			hole.ID = id;
		}

		public void SelectRange(IEnumerable<SPUGHole> holes, bool select) { foreach (SPUGHole h in holes) h.Selected = select; }
		public IEnumerable<SPEntity> Selected() { return _Data.Entities.Where(e => e.Selected); }
		public IEnumerable<SPUGHole> Holes() { return _Data.Entities.OfType<SPUGHole>(); }

		// Each product charged gets a colour of its own, in the order the holes first use them.
		public Dictionary<string, Color> ProductColours()
		{
			Color[] palette = { Color.Orange, Color.DeepSkyBlue, Color.Magenta, Color.Gold, Color.SpringGreen, Color.Tomato, Color.Violet, Color.Turquoise };
			return Holes().SelectMany(h => h.Charges).Select(c => c.Product).Distinct().Select((p, i) => new { p, c = palette[i % palette.Length] }).ToDictionary(x => x.p, x => x.c);
		}

		public IRingViewable RingByGuid(Guid id)
		{
			return RingManager.Rings.Find(r => r.GlobalId == id) ?? (IRingViewable)RingManager.Plans.Find(p => p.GlobalId == id) ?? RingManager.Sections.Find(s => s.GlobalId == id);
		}

		public IEnumerable<SPEntity> EntitiesOfType(ItemSelection selection) { return selection == ItemSelection.All ? _Data.Entities : Selected(); }
		// Every other ring's views turn to look from the other side (the caller turns the current one).
		public void ReverseRingViews(IRingViewable current)
		{
			foreach (SPUGBasePlane ring in RingManager.Rings.Where(r => r != current))
				ring.ToggleViewDirection(new EVOpenGLControlState());
		}
		// Part of the project in a property grid: OK keeps the change as one undo step, Cancel puts the project back.
		internal bool EditInGrid(string description, object view)
		{
			string before = ToXml();
			if (!frmPropertyGrid.Execute(null, description, new[] { view }, Readonly))
			{
				Load(new StringReader(before));
				RefreshViews();
				return false;
			}
			UndoManager.Keep(description, before);
			SetModified();
			return true;
		}

		public void EditRules() { EditInGrid("Auto loading rules", new SPRulesView { Rules = _Data.Rules }); }

		// Each rule loads the holes it takes with its product, after what they hold already.
		public void ApplyRules()
		{
			Change("Apply loading rules", () =>
			{
				foreach (SPUGHole h in Holes())
					foreach (SPLoadingRule rule in _Data.Rules.Where(r => r.Takes(h)))
					{
						double left = h.Coords.MagnOfDifference(h.ToePt) - h.Charges.Sum(c => c.Length);
						if (left > 0) h.Charges.Add(new SPUGCharge { Product = rule.Product, Length = rule.Length > 0 ? Math.Min(rule.Length, left) : left, EBS = PickLists.Products.Find(p => p.Name == rule.Product)?.Kind == "EBS", ByRule = true });
					}
			});
		}

		public void ClearRules() { Change("Clear loading rules", () => Holes().ToList().ForEach(h => h.Charges.RemoveAll(c => c.ByRule))); }
		// Takes the timing off the holes (all, or the selected): their EBS times and the ties to and from them.
		public void RemoveTiming(bool allHoles)
		{
			List<SPUGHole> holes = (allHoles ? Holes() : Selected().OfType<SPUGHole>()).ToList();
			Change("Remove timing", () =>
			{
				holes.SelectMany(h => h.Charges).Where(c => c.EBS).ToList().ForEach(c => c.MeanTime = 0);
				_Data.Entities.RemoveAll(e => e is TieClass t && holes.Any(h => h.ID == t.FromHole || h.ID == t.ToHole));
			});
		}
		// Each hole's firing time: its first EBS deck's time, else its tie's delay after the hole before it (0 with neither).
		public Dictionary<SPUGHole, double> FiringTimes()
		{
			List<TieClass> ties = _Data.Entities.OfType<TieClass>().ToList();
			var times = new Dictionary<SPUGHole, double>();
			Func<SPUGHole, double> time = null;
			time = h =>
			{
				if (times.ContainsKey(h)) return times[h];
				times[h] = 0;
				TieClass tie = ties.Find(t => t.ToHole == h.ID);
				SPUGHole from = tie == null ? null : Holes().FirstOrDefault(o => o.ID == tie.FromHole);
				return times[h] = h.Charges.Where(c => c.EBS).Select(c => c.MeanTime).DefaultIfEmpty(from == null ? 0 : time(from) + tie.Delay).Min();
			};
			foreach (SPUGHole h in Holes()) time(h);
			return times;
		}

		// Each hole's collar, firing time and direction cosines (format 2 adds length, diameter, ring, tied from).
		public string WriteTimingLinkedList(out int connectors, out int points, bool header, int format, bool byTime)
		{
			List<TieClass> ties = _Data.Entities.OfType<TieClass>().ToList();
			Dictionary<SPUGHole, double> times = FiringTimes();
			List<SPUGHole> holes = Holes().ToList();
			if (byTime) holes = holes.OrderBy(h => times[h]).ToList();
			var text = new StringBuilder(header ? "ID,X,Y,Z,Time,CosX,CosY,CosZ" + (format == 2 ? ",Length,Diameter,Ring,TiedFrom" : "") + Environment.NewLine : "");
			foreach (SPUGHole h in holes)
			{
				Vector3 d = (h.ToePt.ToVector3() - h.Coords.ToVector3()).Normalized();
				var values = new List<object> { h.ID, h.Coords.X, h.Coords.Y, h.Coords.Z, times[h], d.X, d.Y, d.Z };
				if (format == 2) values.AddRange(new object[] { h.Coords.MagnOfDifference(h.ToePt), h.Diameter, h.Ring, ties.Find(t => t.ToHole == h.ID)?.FromHole });
				text.AppendLine(string.Join(",", values.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture))));
			}
			connectors = ties.Count;
			points = holes.Count;
			return text.ToString();
		}
		// The holes found by ID, EBS or wireless ID (any case, '*' and '?' with wildcards), or by state.
		public IEnumerable<SPUGHole> Matching(FindHoleMode mode, string criteria, bool wildcardsAllowed)
		{
			var pattern = new Regex("^" + (wildcardsAllowed ? Regex.Escape(criteria ?? "").Replace("\\*", ".*").Replace("\\?", ".") : Regex.Escape(criteria ?? "")) + "$", RegexOptions.IgnoreCase);
			Func<SPUGHole, bool> match;
			switch (mode)
			{
				case FindHoleMode.ByID: match = h => pattern.IsMatch(h.ID); break;
				case FindHoleMode.ByEBSInitID: match = h => h.Charges.Any(c => c.EBS && pattern.IsMatch(c.EBSInitID)); break;
				case FindHoleMode.ByWirelessDrxID: match = h => pattern.IsMatch(h.WirelessDrxID); break;
				case FindHoleMode.ByWirelessBoosterID: match = h => pattern.IsMatch(h.WirelessBoosterID); break;
				case FindHoleMode.Empty: match = h => h.Charges.Count == 0; break;
				case FindHoleMode.LoadedWithChargingData: match = h => h.Charges.Count > 0; break;
				case FindHoleMode.Misfired: match = h => h.Misfired; break;
				default: match = h => h.Charges.Any(c => c.EBS && string.IsNullOrEmpty(c.EBSInitID)); break;
			}
			return Holes().Where(match);
		}

		private int FindAll(FindHoleMode mode, bool select)
		{
			List<SPUGHole> found = Matching(mode, null, false).ToList();
			if (select)
			{
				SelectNone();
				SelectRange(found, true);
			}
			return found.Count;
		}

		// The next match after the last found (wrapping; from the first when the search changes): its number and the count.
		private Tuple<int, int> FindNext(FindHoleMode mode, string criteria, bool wildcardsAllowed, bool select)
		{
			List<SPUGHole> found = Matching(mode, criteria, wildcardsAllowed).ToList();
			string search = mode + "\n" + criteria + "\n" + wildcardsAllowed;
			_FindIndex = search == _LastSearch && found.Count > 0 ? (_FindIndex + 1) % found.Count : 0;
			_LastSearch = search;
			if (select && found.Count > 0)
			{
				SelectNone();
				found[_FindIndex].Selected = true;
			}
			return Tuple.Create(found.Count == 0 ? 0 : _FindIndex + 1, found.Count);
		}

		public int FindAllEmptyHoles(bool select) { return FindAll(FindHoleMode.Empty, select); }
		public int FindAllHolesWithChargingData(bool select) { return FindAll(FindHoleMode.LoadedWithChargingData, select); }
		public int FindAllMisfiredHoles(bool select) { return FindAll(FindHoleMode.Misfired, select); }
		public int FindAllHolesWithUnprogrammedEBSInits(bool select) { return FindAll(FindHoleMode.IkonNotProgrammed, select); }
		public Tuple<int, int> FindNextMatchingHoleByID(string criteria, bool wildcardsAllowed, bool select) { return FindNext(FindHoleMode.ByID, criteria, wildcardsAllowed, select); }
		public Tuple<int, int> FindNextMatchingHoleByEBSInitID(string criteria, bool wildcardsAllowed, bool select, FindHoleMode mode) { return FindNext(mode, criteria, wildcardsAllowed, select); }
		public Tuple<int, int> FindNextMatchingHoleByWirelessBoosterID(string criteria, bool wildcardsAllowed, bool select) { return FindNext(FindHoleMode.ByWirelessBoosterID, criteria, wildcardsAllowed, select); }
		public Tuple<int, int> FindNextMatchingHoleByWirelessDrxID(string criteria, bool wildcardsAllowed, bool select) { return FindNext(FindHoleMode.ByWirelessDrxID, criteria, wildcardsAllowed, select); }
		public Tuple<int, int> FindNextEmptyHole(bool select) { return FindNext(FindHoleMode.Empty, null, false, select); }
		public Tuple<int, int> FindNextHoleWithChargingData(bool select) { return FindNext(FindHoleMode.LoadedWithChargingData, null, false, select); }
		public Tuple<int, int> FindNextMisfiredHole(bool select) { return FindNext(FindHoleMode.Misfired, null, false, select); }
		public Tuple<int, int> FindNextHoleWithUnprogrammedEBSInits(bool select) { return FindNext(FindHoleMode.IkonNotProgrammed, null, false, select); }
	}
}
