// Stand-in for the DevExpress WinForms controls (not served by any registry): bar manager, bars, bar items and popups on MenuStrip/ToolStrip.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
	public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }
	public enum BarButtonStyle { Default, Check, DropDown }
	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
	public delegate void ListItemClickEventHandler(object sender, ListItemClickEventArgs e);

	public class ItemClickEventArgs : EventArgs
	{
		public ItemClickEventArgs(BarItem item) { Item = item; }
		public BarItem Item { get; }
	}

	public class ListItemClickEventArgs : EventArgs
	{
		public ListItemClickEventArgs(int index) { Index = index; }
		public int Index { get; }
	}

	public class BarItemLink
	{
		internal BarItemLink(BarItem item) { Item = item; }
		public BarItem Item { get; }
	}

	/// <summary>
	/// This collection only holds a count of the shown items and has no links to index. In
	/// DevExpress, the collection holds the BarItemLink objects themselves.
	/// </summary>
	public class BarItemLinkReadOnlyCollection
	{
		internal BarItemLinkReadOnlyCollection(int count) { Count = count; }
		public int Count { get; }
	}

	public class BarOptions
	{
		/// <summary>
		/// This option is stored but nothing here reads it, so no bar gets the quick-customization
		/// button that DevExpress adds at the end of a bar when it is true.
		/// </summary>
		public bool AllowQuickCustomization { get; set; } = true;
	}

	// Holds the toolbars, docked top below the main menu.
	internal class BarArea : FlowLayoutPanel { }

	public class Bars : Collection<Bar>
	{
		private readonly BarManager _Manager;
		internal Bars(BarManager manager) { _Manager = manager; }
		protected override void InsertItem(int index, Bar item) { if (!Contains(item)) { base.InsertItem(index, item); _Manager.Place(item); } }
	}

	public class BarManagerItems : Collection<BarItem>
	{
		protected override void InsertItem(int index, BarItem item) { if (!Contains(item)) base.InsertItem(index, item); }
	}

	public class BarManager : Component
	{
		private Form _Form;
		private BarArea _Area;

		public BarManager() { Bars = new Bars(this); }
		public BarManager(IContainer c) : this() { c?.Add(this); }
		public Bars Bars { get; }
		public BarManagerItems Items { get; } = new BarManagerItems();
		public event ItemClickEventHandler ItemClick;
		internal void RaiseItemClick(ItemClickEventArgs e) => ItemClick?.Invoke(this, e);

		// The strips go on the form when its handle is made (or at ForceInitialize): bars and items may come in any order.
		public Form Form
		{
			get => _Form;
			set
			{
				_Form = value;
				if (value == null) return;
				value.HandleCreated += (s, e) => Build();
				if (value.IsHandleCreated) Build();
			}
		}

		// Also records the item visibility Bar.Reset goes back to.
		public void ForceInitialize()
		{
			Build();
			foreach (Bar b in Bars) b.Snap();
		}

		private void Build()
		{
			if (_Area != null || _Form == null) return;
			_Area = new BarArea { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
			_Form.Controls.Add(_Area);
			_Area.SendToBack();
			foreach (Bar b in Bars) Place(b);
		}

		internal void Place(Bar bar)
		{
			if (_Area == null) return;
			ToolStrip s = bar.MakeStrip();
			s.MouseUp += ShowBarsMenu;
			if (!bar.IsMainMenu)
			{
				_Area.Controls.Add(s);
				return;
			}
			_Form.Controls.Add(s);
			_Form.MainMenuStrip = (MenuStrip)s;
			s.SendToBack();
		}

		// A right click on a bar lists the toolbars, checked when shown; choosing one shows or hides it.
		private void ShowBarsMenu(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right) return;
			var menu = new ContextMenuStrip();
			foreach (Bar b in Bars.Where(x => !x.IsMainMenu))
				menu.Items.Add(new ToolStripMenuItem(b.Text, null, (o, a) => b.Visible = !b.Visible) { Checked = b.Visible });
			menu.Closed += (o, a) => menu.BeginInvoke(new Action(menu.Dispose));
			menu.Show((Control)sender, e.Location);
		}

		public void SaveLayoutToXml(string xmlFile) => Layout().Save(xmlFile);
		public void RestoreLayoutFromXml(string xmlFile) => Apply(XDocument.Load(xmlFile));
		public void SaveLayoutToStream(Stream stream) => Layout().Save(stream);
		public void RestoreLayoutFromStream(Stream stream) => Apply(XDocument.Load(stream));

		/// <summary>
		/// Only each bar's name and visibility, and the visibility of each item that has a name,
		/// are saved. DevExpress also stores bar docking and positions in its layout.
		/// </summary>
		private XDocument Layout()
		{
			return new XDocument(new XElement("BarLayout",
				Bars.Select(b => new XElement("Bar", new XAttribute("Name", b.BarName ?? ""), new XAttribute("Visible", b.Visible))),
				Items.Where(i => !string.IsNullOrEmpty(i.Name)).Select(i => new XElement("Item", new XAttribute("Name", i.Name), new XAttribute("Visibility", i.Visibility)))));
		}

		private void Apply(XDocument d)
		{
			foreach (XElement e in d.Root.Elements("Bar"))
				foreach (Bar b in Bars.Where(x => x.BarName == (string)e.Attribute("Name")))
					b.SetVisible((bool)e.Attribute("Visible"), false);
			foreach (XElement e in d.Root.Elements("Item"))
				foreach (BarItem i in Items.Where(x => x.Name == (string)e.Attribute("Name")))
					i.Visibility = (BarItemVisibility)Enum.Parse(typeof(BarItemVisibility), (string)e.Attribute("Visibility"));
		}
	}

	public class Bar : Component
	{
		private readonly List<BarItem> _Items = new List<BarItem>();
		private ToolStrip _Strip;
		private bool _Visible = true;
		private string _Text = "";
		private Dictionary<BarItem, BarItemVisibility> _Snap;

		public Bar(BarManager manager, string barName) { BarName = barName; manager.Bars.Add(this); }
		public string BarName { get; set; }
		public bool IsMainMenu { get; set; }
		public BarOptions OptionsBar { get; } = new BarOptions();
		public event EventHandler VisibleChanged;
		public string Text { get => _Text; set { _Text = value; if (_Strip != null) _Strip.Text = value; } }
		public BarItemLinkReadOnlyCollection VisibleLinks => new BarItemLinkReadOnlyCollection(_Items.Count(i => i.IsShown));

		public bool Visible { get => _Visible; set => SetVisible(value, true); }

		// A restored layout is no user's choice: it sets the visibility without raising VisibleChanged.
		internal void SetVisible(bool value, bool raise)
		{
			if (_Visible == value) return;
			_Visible = value;
			if (_Strip != null) _Strip.Visible = value;
			if (raise) VisibleChanged?.Invoke(this, EventArgs.Empty);
		}

		public BarItemLink AddItem(BarItem item)
		{
			_Items.Add(item);
			_Strip?.Items.Add(item.CreateLink(IsMainMenu));
			return new BarItemLink(item);
		}

		public void AddItems(params BarItem[] items) { foreach (BarItem i in items) AddItem(i); }

		internal ToolStrip MakeStrip()
		{
			_Strip = IsMainMenu ? new MenuStrip() : new ToolStrip { Dock = DockStyle.None, GripStyle = ToolStripGripStyle.Hidden };
			_Strip.Text = _Text;
			_Strip.Visible = _Visible;
			foreach (BarItem i in _Items) _Strip.Items.Add(i.CreateLink(IsMainMenu));
			return _Strip;
		}

		internal void Snap()
		{
			if (_Snap != null) return;
			_Snap = new Dictionary<BarItem, BarItemVisibility>();
			BarItem.Walk(_Items, i => _Snap[i] = i.Visibility);
		}

		// Sets the visibility of the bar's items (sub-items too) back to what it was at ForceInitialize.
		public void Reset()
		{
			if (_Snap != null) foreach (var p in _Snap) p.Key.Visibility = p.Value;
		}
	}

	// Keeps the ToolStripItems it is shown as (toolbar and menus) and sets its state on all of them.
	public class BarItem : Component
	{
		internal readonly List<ToolStripItem> _Links = new List<ToolStripItem>();
		private string _Caption, _Hint = "";
		private bool _Enabled = true;
		private BarItemVisibility _Visibility;

		protected BarItem(BarManager manager, string caption) { _Caption = caption ?? ""; Manager = manager; manager?.Items.Add(this); }
		public BarManager Manager { get; }
		public string Name { get; set; } = "";
		public object Tag { get; set; }
		public event ItemClickEventHandler ItemClick;
		public string Caption { get => _Caption; set { _Caption = value; Update(); } }
		public string Hint { get => _Hint; set { _Hint = value; Update(); } }
		public bool Enabled { get => _Enabled; set { _Enabled = value; Update(); } }
		public BarItemVisibility Visibility { get => _Visibility; set { _Visibility = value; Update(); } }
		internal bool IsShown => _Visibility == BarItemVisibility.Always || _Visibility == BarItemVisibility.OnlyInRuntime;
		protected void Update() { foreach (ToolStripItem t in _Links) Apply(t); }

		protected virtual void Apply(ToolStripItem t)
		{
			if (!(t is ToolStripControlHost)) t.Text = _Caption;
			t.ToolTipText = _Hint;
			t.Enabled = _Enabled;
			t.Available = IsShown;
		}

		protected static void SetCheck(ToolStripItem t, bool value)
		{
			if (t is ToolStripMenuItem m) m.Checked = value;
			else if (t is ToolStripButton b) b.Checked = value;
		}

		protected static ToolStripDropDownItem DropItem(bool inMenu) => inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();

		internal ToolStripItem CreateLink(bool inMenu)
		{
			ToolStripItem t = Make(inMenu);
			t.Tag = this;
			_Links.Add(t);
			Apply(t);
			return t;
		}

		protected virtual ToolStripItem Make(bool inMenu)
		{
			ToolStripItem t = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
			t.Click += (s, e) => PerformClick();
			return t;
		}

		internal virtual void PerformClick()
		{
			ItemClickEventArgs e = new ItemClickEventArgs(this);
			ItemClick?.Invoke(this, e);
			Manager?.RaiseItemClick(e);
		}

		internal static void Walk(IEnumerable<BarItem> items, Action<BarItem> action)
		{
			foreach (BarItem i in items)
			{
				action(i);
				if (i is BarSubItem s) Walk(s._Items, action);
			}
		}
	}

	public class BarButtonItem : BarItem
	{
		private bool _Down;

		public BarButtonItem(BarManager manager, string caption) : base(manager, caption) { }
		public BarButtonStyle ButtonStyle { get; set; }
		public PopupMenu DropDownControlMenu { get; set; }
		public PopupControlContainer DropDownControl { get; set; }
		public bool Down { get => _Down; set { _Down = value; Update(); } }
		protected override void Apply(ToolStripItem t) { base.Apply(t); SetCheck(t, _Down); }

		// On a toolbar the arrow opens the drop-down (the button clicks, or opens it too); in a menu it is a plain command.
		protected override ToolStripItem Make(bool inMenu)
		{
			ToolStripDropDown d = DropDownControlMenu?._Strip ?? DropDownControl?.DropDown;
			if (d == null || inMenu && ButtonStyle == BarButtonStyle.DropDown) return base.Make(inMenu);
			if (inMenu) return new ToolStripMenuItem { DropDown = d };
			ToolStripSplitButton s = new ToolStripSplitButton { DropDown = d };
			// Shown directly: Mono does not open an empty drop-down (a PopupMenu filled in BeforePopup) itself.
			Action open = () => d.Show(s.Owner, new Point(s.Bounds.X, s.Bounds.Bottom));
			s.ButtonClick += (o, e) => { if (ButtonStyle == BarButtonStyle.DropDown) PerformClick(); else open(); };
			s.MouseDown += (o, e) => { if (!d.Visible && s.DropDownButtonBounds.Contains(e.Location)) open(); };
			return s;
		}

		internal override void PerformClick()
		{
			if (ButtonStyle == BarButtonStyle.Check) Down = !Down;
			base.PerformClick();
		}
	}

	public class BarCheckItem : BarItem
	{
		private bool _Checked;

		public BarCheckItem(BarManager manager, string caption) : base(manager, caption) { }
		public event ItemClickEventHandler CheckedChanged;
		protected override void Apply(ToolStripItem t) { base.Apply(t); SetCheck(t, _Checked); }

		public bool Checked
		{
			get => _Checked;
			set
			{
				if (_Checked == value) return;
				_Checked = value;
				Update();
				CheckedChanged?.Invoke(this, new ItemClickEventArgs(this));
			}
		}

		internal override void PerformClick()
		{
			Checked = !Checked;
			base.PerformClick();
		}
	}

	public class BarSubItem : BarItem
	{
		internal readonly List<BarItem> _Items = new List<BarItem>();

		public BarSubItem(BarManager manager, string caption) : base(manager, caption) { }
		public event EventHandler Popup;
		public bool ContainsItem(BarItem item) => _Items.Contains(item);
		public void AddItems(params BarItem[] items) { foreach (BarItem i in items) AddItem(i); }

		public BarItemLink AddItem(BarItem item)
		{
			_Items.Add(item);
			foreach (ToolStripDropDownItem d in _Links) d.DropDownItems.Add(item.CreateLink(true));
			return new BarItemLink(item);
		}

		protected override ToolStripItem Make(bool inMenu)
		{
			ToolStripDropDownItem d = DropItem(inMenu);
			foreach (BarItem i in _Items) d.DropDownItems.Add(i.CreateLink(true));
			d.DropDownOpening += (s, e) => Popup?.Invoke(this, EventArgs.Empty);
			return d;
		}
	}

	// A sub-menu of the strings, read again each time it opens.
	public class BarListItem : BarItem
	{
		public BarListItem(BarManager manager, string caption) : base(manager, caption) { }
		public StringCollection Strings { get; } = new StringCollection();
		public event ListItemClickEventHandler ListItemClick;

		protected override ToolStripItem Make(bool inMenu)
		{
			ToolStripDropDownItem d = DropItem(inMenu);
			Fill(d);
			d.DropDownOpening += (s, e) => Fill(d);
			return d;
		}

		private void Fill(ToolStripDropDownItem d)
		{
			d.DropDownItems.Clear();
			for (int i = 0; i < Strings.Count; i++)
			{
				int n = i;
				d.DropDownItems.Add(Strings[i], null, (s, e) => ListItemClick?.Invoke(this, new ListItemClickEventArgs(n)));
			}
			if (Strings.Count == 0) d.DropDownItems.Add("(none)").Enabled = false;
		}
	}

	public class BarEditItem : BarItem
	{
		private RepositoryItem _Edit;
		private object _Value;
		private bool _Sync;

		public BarEditItem(BarManager manager, string caption) : base(manager, caption) { }
		public int Width { get; set; } = 120;
		public event EventHandler EditValueChanged;
		public object EditValue { get => _Value; set { _Value = value; Update(); EditValueChanged?.Invoke(this, EventArgs.Empty); } }
		public RepositoryItem Edit { get => _Edit; set { _Edit = value; if (value is RepositoryItemComboBox c) c.Items.Changed += Update; Update(); } }

		protected override ToolStripItem Make(bool inMenu)
		{
			ToolStripComboBox c = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, AutoSize = false, Width = Width };
			c.SelectedIndexChanged += (s, e) => { if (!_Sync) EditValue = c.SelectedItem; };
			return c;
		}

		protected override void Apply(ToolStripItem t)
		{
			base.Apply(t);
			ToolStripComboBox c = t as ToolStripComboBox;
			if (c == null) return;
			_Sync = true;
			c.Items.Clear();
			if (_Edit is RepositoryItemComboBox r) foreach (object o in r.Items) c.Items.Add(o);
			c.SelectedItem = _Value;
			_Sync = false;
		}
	}

	public class PopupMenu : Component
	{
		internal readonly ContextMenuStrip _Strip = new ContextMenuStrip();

		public PopupMenu(BarManager manager)
		{
			manager?.Container?.Add(this);
			_Strip.Opening += (s, e) =>
			{
				CancelEventArgs a = new CancelEventArgs();
				BeforePopup?.Invoke(this, a);
				e.Cancel = a.Cancel || _Strip.Items.Count == 0;
			};
		}

		public event CancelEventHandler BeforePopup;
		protected override void Dispose(bool disposing) { if (disposing) _Strip.Dispose(); base.Dispose(disposing); }
		public void ShowPopup(Point screenPoint) => _Strip.Show(screenPoint);

		public BarItemLink AddItem(BarItem item)
		{
			_Strip.Items.Add(item.CreateLink(true));
			return new BarItemLink(item);
		}

		public void ClearLinks()
		{
			foreach (ToolStripItem t in _Strip.Items) ((BarItem)t.Tag)._Links.Remove(t);
			_Strip.Items.Clear();
		}
	}

	// A panel shown in a drop-down from its BarButtonItem (DropDownControl).
	public class PopupControlContainer : Panel
	{
		private ToolStripDropDown _Drop;
		private BarManager _Manager;

		public PopupControlContainer() { BorderStyle = BorderStyle.FixedSingle; }
		public BarManager Manager { get => _Manager; set { _Manager = value; value?.Container?.Add(this); } }
		public event EventHandler Popup;
		protected override void Dispose(bool disposing) { if (disposing) _Drop?.Dispose(); base.Dispose(disposing); }
		public void HidePopup() => _Drop?.Close();

		internal ToolStripDropDown DropDown
		{
			get
			{
				if (_Drop != null) return _Drop;
				_Drop = new ToolStripDropDown { Padding = Padding.Empty };
				_Drop.Opening += (s, e) => { Host(); e.Cancel = false; Popup?.Invoke(this, EventArgs.Empty); };
				Host();
				return _Drop;
			}
		}

		private void Host()
		{
			if (Parent == _Drop) return;
			_Drop.Items.Clear();
			_Drop.Items.Add(new ToolStripControlHost(this) { AutoSize = false, Size = Size });
		}
	}
}
