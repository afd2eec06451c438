using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Calnoza.WinForms;
using System.Windows.Forms;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Entities;
using Galmevo.Utils;

namespace Galmevo.SPUground.Controls
{
	// Base of the docked panels that show a project: one list filling the panel, empty while no project is open.
	public class SPPanel : UserControl, IDataViewer
	{
		protected readonly Control _Content;
		protected SPUGBlast _Project;

		public SPPanel() : this(new ListView { View = View.Details, FullRowSelect = true }) { }

		protected SPPanel(Control content)
		{
			_Content = content;
			content.Dock = DockStyle.Fill;
			Controls.Add(content);
		}

		public SPUGBlast DataOwner { set { Attach(value); } }
		public void Update(SPInvalidationSet flags) { RefreshView(); }

		public virtual void RefreshView()
		{
			(_Content as ListView)?.Items.Clear();
			(_Content as TreeView)?.Nodes.Clear();
		}

		protected void Attach(SPUGBlast project)
		{
			_Project = project;
			RefreshView();
		}

		// Lists the rows (the first value of each is its tag) under the columns, numbers to two places; none without rows.
		protected void Fill(IEnumerable<object> columns, IEnumerable<object[]> rows)
		{
			var list = (ListView)_Content;
			list.Items.Clear();
			if (rows == null) return;
			list.Columns.Clear();
			foreach (object c in columns) list.Columns.Add(c.ToString(), 90);
			list.Items.AddRange(rows.Select(r => new ListViewItem(r.Select(v => v is double d ? d.ToString("0.##") : Convert.ToString(v)).ToArray()) { Tag = r[0] }).ToArray());
		}
	}

	// The rings and their holes; its state is the names of the expanded rings. A double-click on a ring shows it in ring view.
	public class ucRingManager : SPPanel
	{
		private TreeView Tree { get { return (TreeView)_Content; } }

		public ucRingManager() : base(new TreeView { HideSelection = false })
		{
			Tree.NodeMouseDoubleClick += (s, e) =>
			{
				if (e.Node.Tag is SPUGBasePlane ring)
					NotificationMgr.PostNotification(new NotificationEnterMode { _Mode = "RingView", _Target = ring });
			};
		}

		public SPUGBlast Project { set { Attach(value); } }
		public IRingViewable SelectedRing { set { Tree.SelectedNode = Tree.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Tag == value); } }

		public string TreeListViewState
		{
			get { return string.Join("\n", Tree.Nodes.Cast<TreeNode>().Where(n => n.IsExpanded).Select(n => n.Text)); }
			set { foreach (TreeNode n in Tree.Nodes) if (value.Split('\n').Contains(n.Text)) n.Expand(); }
		}

		public override void RefreshView()
		{
			string state = TreeListViewState;
			base.RefreshView();
			if (_Project == null) return;
			foreach (SPUGBasePlane ring in _Project.RingManager.Rings)
				Tree.Nodes.Add(new TreeNode(ring.Name, ring.Holes.Select(h => new TreeNode(h.ID) { Tag = h }).ToArray()) { Tag = ring });
			TreeListViewState = state;
		}
	}

	// Which hole initiates which, from the first holes, with the firing times.
	public class ucTimingDependency : SPPanel
	{
		public ucTimingDependency() : base(new TreeView()) { }
		public SPUGBlast Project { set { Attach(value); } }

		public override void RefreshView()
		{
			base.RefreshView();
			if (_Project == null) return;
			Dictionary<SPUGHole, double> times = _Project.FiringTimes();
			List<TieClass> ties = _Project.EntitiesOfType(ItemSelection.All).OfType<TieClass>().ToList();
			var shown = new HashSet<SPUGHole>();
			Func<SPUGHole, TreeNode> node = null;
			node = h => new TreeNode(h.ID + "  " + times[h] + " ms", ties.Where(t => t.FromHole == h.ID).SelectMany(t => times.Keys.Where(o => o.ID == t.ToHole && shown.Add(o))).Select(node).ToArray());
			((TreeView)_Content).Nodes.AddRange(times.Keys.Where(h => !ties.Any(t => t.ToHole == h.ID) && shown.Add(h)).OrderBy(h => times[h]).Select(node).ToArray());
		}
	}

	// The EBS holes each logger programs.
	public class ucLoggerAssignment : SPPanel
	{
		public SPUGBlast Project { set { Attach(value); } }

		public override void RefreshView() { Fill(new[] { "Logger", "EBS holes" }, _Project?.Holes().Where(h => h.Charges.Any(c => c.EBS)).GroupBy(h => h.Logger).Select(g => new object[] { g.Key, string.Join(", ", g.Select(h => h.ID)) })); }
	}

	// The custom data of the selected holes.
	public class ucSPUGViewCustomData : SPPanel
	{
		public void Initialise(SPUGBlast project, ToolManager toolManager) { Attach(project); }

		public override void RefreshView() { Fill(new[] { "Hole", "Custom data" }, _Project?.Selected().OfType<SPUGHole>().Select(h => new object[] { h.ID, h.CustomData })); }
	}

	// The hole searches; activating one asks the main window to run it.
	public class ucFilterAndSearch : SPPanel
	{
		public ucFilterAndSearch() : base(new ListView { View = View.List }) { ((ListView)_Content).ItemActivate += (s, e) => NotificationMgr.PostNotification(new NotificationFindHolesRequest { _Type = (NotificationFindHolesRequestType)((ListView)s).FocusedItem.Tag }); }
		public void Initialise(SPUGBlast project, ToolManager toolManager) { Attach(project); }

		public override void RefreshView()
		{
			base.RefreshView();
			if (_Project != null)
				foreach (NotificationFindHolesRequestType type in Enum.GetValues(typeof(NotificationFindHolesRequestType)))
					((ListView)_Content).Items.Add(new ListViewItem(type.ToString()) { Tag = type });
		}
	}

	// The timing envelope: the pairs of holes firing less than the window (ms) apart.
	public class ucTimingOverlap : SPPanel
	{
		private readonly NumericUpDown _Window = new NumericUpDown { Dock = DockStyle.Top, Maximum = 10000, Value = 8 };

		public ucTimingOverlap()
		{
			Controls.Add(_Window);
			_Window.ValueChanged += (s, e) => RefreshView();
		}

		public override void RefreshView()
		{
			base.RefreshView();
			if (_Project == null) return;
			List<KeyValuePair<SPUGHole, double>> times = _Project.FiringTimes().OrderBy(t => t.Value).ToList();
			Fill(new[] { "Hole", "Time", "With", "Time" }, times.SelectMany((a, i) => times.Skip(i + 1).TakeWhile(b => b.Value - a.Value < (double)_Window.Value).Select(b => new object[] { a.Key.ID, a.Value, b.Key.ID, b.Value })));
		}
	}

	// The holes in a grid; an edited ID, ring or diameter changes the hole as one undo step.
	public class ucHoleTable : SPPanel
	{
		private bool _Filling;
		private DataGridView Grid { get { return (DataGridView)_Content; } }

		public ucHoleTable() : base(new DataGridView { AllowUserToAddRows = false, RowHeadersVisible = false })
		{
			foreach (string c in new[] { "ID", "Ring", "Collar", "Length", "Diameter", "Charges", "Time" })
				Grid.Columns[Grid.Columns.Add(c, c)].ReadOnly = Grid.Columns.Count > 2 && c != "Diameter";
			Grid.Columns[4].ValueType = typeof(double);
			Grid.CellValueChanged += (s, e) =>
			{
				if (_Filling) return;
				var hole = (SPUGHole)Grid.Rows[e.RowIndex].Tag;
				object value = Grid[e.ColumnIndex, e.RowIndex].Value;
				_Project.Change("Edit hole " + hole.ID, () => { if (e.ColumnIndex == 0) _Project.Rename(hole, (string)value); else if (e.ColumnIndex == 1) hole.Ring = (string)value; else hole.Diameter = (double)value; });
				BeginInvoke(new Action(_Project.RefreshViews));
			};
		}

		public override void RefreshView()
		{
			_Filling = true;
			Grid.Rows.Clear();
			Dictionary<SPUGHole, double> times = _Project?.FiringTimes() ?? new Dictionary<SPUGHole, double>();
			foreach (SPUGHole h in times.Keys)
				Grid.Rows[Grid.Rows.Add(h.ID, h.Ring, h.Coords, Math.Round(h.Coords.MagnOfDifference(h.ToePt), 2), h.Diameter, string.Join(", ", h.Charges), times[h])].Tag = h;
			_Filling = false;
		}
	}

	// The quantities of each hole and their totals.
	public class ucQuantities : SPPanel
	{
		public override void RefreshView()
		{
			List<object[]> rows = _Project == null ? null : Rows(_Project);
			Fill(rows?[0], rows?.Skip(1));
		}

		// The header, the row of each hole, the totals and the costs when the cost schema has them.
		public static List<object[]> Rows(SPUGBlast project)
		{
			List<object[]> rows = Exports.Excel.ExcelExport.QuantityRows(project, project.Holes().ToList());
			object[] header = rows[0], total = header.Select((c, i) => i == 0 ? rows.Count - 1 + " holes" : i == 1 || i == 3 ? "" : (object)rows.Skip(1).Sum(r => (double)r[i])).ToArray();
			object[] cost = header.Select((c, i) => i == 0 ? "Cost" : c.ToString().EndsWith(" kg") ? (object)((double)total[i] * AppUtils.UserData.asDouble("CostSchema/" + c.ToString().Substring(0, c.ToString().Length - 3), 0)) : "").ToArray();
			rows.AddRange(new[] { total, cost }.Take(cost.OfType<double>().Any(c => c > 0) ? 2 : 1));
			return rows;
		}
	}

	// The layers with a check box each: checking shows the layer, as one undo step.
	public class frmLayerManager : SPPanel
	{
		private bool _Filling;

		public frmLayerManager() : base(new ListView { View = View.List, CheckBoxes = true })
		{
			((ListView)_Content).ItemChecked += (s, e) =>
			{
				var layer = (ILayer)e.Item.Tag;
				if (_Filling || layer.Visible == e.Item.Checked) return;
				_Project.Change("Layer visibility", () => layer.Visible = e.Item.Checked);
				_Project.LayerManager.Update();
			};
		}

		public override void RefreshView()
		{
			_Filling = true;
			base.RefreshView();
			if (_Project != null)
				foreach (SPLayer layer in _Project.LayerManager.Layers)
					((ListView)_Content).Items.Add(new ListViewItem(layer.Name) { Checked = layer.Visible, Tag = layer });
			_Filling = false;
		}
	}

	// The EBS tool: the time (ms) the EBS set tools give next, and the step it goes up by after each.
	public class ucEBSTool : UserControl
	{
		private readonly NumericUpDown _Time = new NumericUpDown { Maximum = 100000, DecimalPlaces = 1 }, _Step = new NumericUpDown { Maximum = 10000, DecimalPlaces = 1, Value = 25 };

		public ucEBSTool()
		{
			Height = 90;
			var row = new FlowLayoutPanel { Dock = DockStyle.Fill };
			row.Controls.AddRange(new Control[] { new Label { Text = "Next time (ms)", AutoSize = true }, _Time, new Label { Text = "Step (ms)", AutoSize = true }, _Step });
			Controls.Add(row);
		}

		public double NextTime()
		{
			decimal time = _Time.Value;
			_Time.Value = Math.Min(_Time.Maximum, time + _Step.Value);
			return (double)time;
		}
	}

	// A hole's decks from the toe up in their products' colours; in a project's window, the first selected hole.
	public class LoadingChart : SPPanel
	{
		private SPUGHole _Hole;

		public LoadingChart() : base(new PictureBox { BackColor = Color.White }) { _Content.Paint += (s, e) => Draw(e.Graphics); }

		public SPUGHole GetHoleData() { return _Hole; }
		public SPUGHole Loading { set { _Hole = value; _Content.Invalidate(); } }
		public override void RefreshView() { if (_Project != null) Loading = _Project.Selected().OfType<SPUGHole>().FirstOrDefault(); }

		private void Draw(Graphics g)
		{
			if (_Hole == null) return;
			float length = (float)Math.Max(_Hole.Coords.MagnOfDifference(_Hole.ToePt), _Hole.Charges.Sum(c => c.Length)), scale = (Height - 40) / Math.Max(length, 0.01f), y = Height - 10;
			Dictionary<string, Color> colours = (_Project ?? CommonDesign.BlastContext.Context as SPUGBlast)?.ProductColours() ?? new Dictionary<string, Color>();
			g.DrawString(_Hole.ID, Font, Brushes.Black, 4, 4);
			g.DrawRectangle(Pens.Black, 10, y - length * scale, 30, length * scale);
			foreach (SPUGCharge c in _Hole.Charges)
				using (var brush = new SolidBrush(colours.TryGetValue(c.Product, out Color colour) ? colour : Color.Gray))
				{
					g.FillRectangle(brush, 10, y -= (float)c.Length * scale, 30, (float)c.Length * scale);
					g.DrawString(c.Product + " " + c.Length.ToString("0.##") + (c.EBS ? " EBS " + c.MeanTime + " ms" : ""), Font, Brushes.Black, 44, y);
				}
		}
	}

	// Palette: a button per pick-list delay and product; the pressed ones are what the tie and loading tools use.
	public class ucISPalette : UserControl
	{
		private readonly FlowLayoutPanel _Buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
		private readonly ToolTip _Tips = new ToolTip();

		public event Action ucISPaletteSizeChanged;
		public int ButtonWidth { get { return 32; } }
		public int ButtonHeight { get { return 32; } }
		public double Delay { get { return Pressed<double>(); } }

		public ucISPalette() { Controls.Add(_Buttons); }

		// Room for the buttons (at least one) with their 2-pixel gaps, plus the palette's border.
		public int NecessaryWidth() { return ButtonWidth + 2 + 6; }
		public int NecessaryHeight() { return Math.Max(1, _Buttons.Controls.Count) * (ButtonHeight + 2) + 3; }

		private T Pressed<T>() { return _Buttons.Controls.OfType<CheckBox>().Where(b => b.Checked && b.Tag is T).Select(b => (T)b.Tag).FirstOrDefault(); }

		public void Initialize(SPResources resources, PickLists pickLists)
		{
			_Buttons.Controls.Clear();
			if (pickLists != null)
				foreach (object item in pickLists.Delays.Cast<object>().Concat(pickLists.Products.Where(p => p.Available)))
				{
					string text = (item as RMProduct)?.Name ?? item.ToString();
					var button = new CheckBox { Appearance = Appearance.Button, Size = new Size(ButtonWidth, ButtonHeight), Margin = new Padding(1), Tag = item, Text = text.Length > 4 ? text.Substring(0, 4) : text, Font = new Font(Font.FontFamily, 7) };
					_Tips.SetToolTip(button, text);
					button.Click += (s, e) =>
					{
						foreach (CheckBox b in _Buttons.Controls) b.Checked = b == s || b.Checked && b.Tag.GetType() != item.GetType();
						resources.PickLists.Product = Pressed<RMProduct>()?.Name;
					};
					button.Checked = !_Buttons.Controls.OfType<CheckBox>().Any(b => b.Tag.GetType() == item.GetType());
					_Buttons.Controls.Add(button);
				}
			if (pickLists != null) pickLists.Product = Pressed<RMProduct>()?.Name;
			ucISPaletteSizeChanged?.Invoke();
		}

		// After an undo the buttons are made again from the project's pick lists.
		public void Sync(SPResources resources) { Initialize(resources, resources.PickLists); }
	}

	// Ring view controls: depth (front clip), direction, current ring only, next/previous, reverse, view slots (0: the ring's own).
	public class ucRingViewControls : UserControl
	{
		private EVOpenGLControl _GlControl;
		private string _Ring;
		private readonly TrackBar _Depth = new TrackBar { AutoSize = false, Size = new Size(120, 22), TickStyle = TickStyle.None };
		private readonly Label _Direction = new Label { Width = 110, TextAlign = ContentAlignment.MiddleLeft };
		private readonly CheckBox _CurrentOnly = new CheckBox { Text = "Current only", AutoSize = true };
		private readonly NumericUpDown _Slot = new NumericUpDown { Minimum = 0, Maximum = 3, Width = 40 };

		public ucRingViewControls()
		{
			MaximumSize = Size = new Size(525, 48);
			var row = new FlowLayoutPanel { Dock = DockStyle.Fill };
			Func<string, Func<NotificationMessage>, Button> button = (text, message) =>
			{
				var b = new Button { Text = text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(1) };
				b.Click += (s, e) => NotificationMgr.PostNotification(message());
				return b;
			};
			row.Controls.AddRange(new Control[] { _Depth, _Direction, button("<", () => new NotificationRingViewDecrement()), button(">", () => new NotificationRingViewIncrement()),
				button("Reverse", () => new NotificationReverseView()), button("Reverse all", () => new NotificationReverseView { _ReverseAll = true }), _CurrentOnly, _Slot,
				button("Save", () => new NotificationSaveView { _ViewId = _Slot.Value.ToString() }), button("Restore", () => new NotificationRestoreView { _ViewId = _Slot.Value.ToString() }),
				button("Exit", () => new NotificationExitMode { _Mode = "RingView" }) });
			Controls.Add(row);
			_CurrentOnly.CheckedChanged += (s, e) => NotificationMgr.PostNotification(new NotificationRingViewOnlyCurrent());
			_Depth.ValueChanged += (s, e) => { _GlControl.Viewport.ClipFront = _Depth.Value / 10f; _GlControl.Invalidate(); };
		}

		public EVOpenGLControl GlControl { set { _GlControl = value; } }
		public ToolManager ToolManager { get; set; }
		public bool ShowCurrentOnly { get { return _CurrentOnly.Checked; } set { _CurrentOnly.Checked = value; } }
		public SPUGBlast Project { get; set; }
		public IRingViewable SelectedRing { set { _Ring = (value as SPUGBasePlane)?.Name ?? (value as SPViewPlane)?.Name; } }

		// Depths along the eye line from the view centre, in 0.1 steps; the trackbar starts where nothing is clipped.
		public void ResetTrackbarLimits(double min, double max)
		{
			_Depth.SetRange((int)Math.Floor(min * 10), (int)Math.Ceiling(max * 10));
			_Depth.Value = _Depth.Minimum;
		}

		// For a plan or section: the depths of everything in the view.
		public void ResetTrackbarLimits()
		{
			List<double> depths = _GlControl.ViewObjects.Cast<SPEntity>().SelectMany(o => o.Points()).Select(_GlControl.WorldToClipZ).DefaultIfEmpty().ToList();
			ResetTrackbarLimits(depths.Min() - .5, depths.Max() + .5);
		}

		// The ring and the compass bearing the view looks along.
		public void SetRingViewDirection(T3DVector direction) { _Direction.Text = string.Format("{0} looking {1:F0}°", _Ring, (Math.Atan2(direction.X, direction.Y) * 180 / Math.PI + 360) % 360); }
	}
}
