/*
 * Builds the project's small dialogs and its floating tool windows. The modal dialogs create their
 * controls on the fly, show them with ShowDialog and write the results back only on OK: blast
 * edits go through blast.Change as one named change, costs go to the user data store, and
 * templates are changed on disk. The find dialog and the floating windows are modeless and kept
 * alive between uses; they receive their project through Show arguments or the DataOwner setter
 * before use. SPFloatingWindow hosts one view control and forwards the project and refreshes to
 * it, and the timing replay drives its view from a timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calnoza.WinForms;
using Galmevo.SHOTPlusUG.Forms;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Controls;
using Galmevo.SPUground.Entities;
using Galmevo.SPUground.Printing;
using Galmevo.Utils;

namespace Galmevo.SPUground.Forms
{
	/// <summary>
	/// Called after each search with the criteria used, the number of matches and, for Find next,
	/// the match index; Find all passes null for the index.
	/// </summary>
	public delegate void FindHoleCallback(string criteria, bool wildcardsAllowed, int numMatches, int? matchIndex);

	// Asks whether all the items or only the selected ones.
	public class frmAllOrSelectedDlg : AppDialogBase
	{
		private frmAllOrSelectedDlg(string caption) : base(caption, 260, 100) { }

		/// <summary>
		/// Radio buttons in the same container exclude each other, so allHoles is false exactly
		/// when "Selected" is chosen. selectedFirst preselects "Selected", and allHoles is set even
		/// when the dialog is cancelled.
		/// </summary>
		public static bool Execute(IWin32Window owner, out bool allHoles, string caption, string itemName, bool selectedFirst)
		{
			using (var dlg = new frmAllOrSelectedDlg(caption))
			{
				var all = new RadioButton { Name = "rbAll", Text = "All " + itemName, Checked = !selectedFirst, Dock = DockStyle.Top };
				dlg.Controls.Add(new RadioButton { Name = "rbSelected", Text = "Selected " + itemName, Checked = selectedFirst, Dock = DockStyle.Top });
				dlg.Controls.Add(all);
				dlg.AddOKCancel();
				bool ok = dlg.ShowDialog(owner) == DialogResult.OK;
				allHoles = all.Checked;
				return ok;
			}
		}
	}

	// The holes that misfired (checked) and the blast's outcome notes, as one undo step.
	public class frmBlastOutcomesDlg : AppDialogBase
	{
		private frmBlastOutcomesDlg() : base("Blast outcomes", 300, 300) { }

		/// <summary>
		/// The list holds every hole in the order of blast.Holes(), checked where it is already
		/// marked misfired. Cancel leaves the blast untouched.
		/// </summary>
		public static void Execute(IWin32Window owner, SPUGBlast blast)
		{
			using (var dlg = new frmBlastOutcomesDlg())
			{
				var holes = new CheckedListBox { Name = "lstMisfired", Dock = DockStyle.Fill, CheckOnClick = true, DisplayMember = "ID" };
				var notes = new TextBox { Name = "txtOutcome", Dock = DockStyle.Bottom, Multiline = true, Height = 60, Text = blast.BlastHeader.Outcome };
				foreach (SPUGHole h in blast.Holes()) holes.Items.Add(h, h.Misfired);
				dlg.Controls.Add(holes);
				dlg.Controls.Add(notes);
				dlg.AddOKCancel();
				if (dlg.ShowDialog(owner) == DialogResult.OK)
					blast.Change("Blast outcomes", () =>
					{
						// The check states are written back by position, which relies on the list
						// order matching the hole order. The notes then replace the outcome text,
						// all within the one change.
						for (int i = 0; i < holes.Items.Count; i++) ((SPUGHole)holes.Items[i]).Misfired = holes.GetItemChecked(i);
						blast.BlastHeader.Outcome = notes.Text;
					});
			}
		}
	}

	// The unit cost of each product of the library (per kg), kept in the preferences (CostSchema/product).
	public class frmEditCostSchema : AppDialogBase
	{
		private frmEditCostSchema() : base("Resource cost schema", 280, 220) { }

		/// <summary>
		/// Each product gets a spinner named after it, loaded from "CostSchema/&lt;name&gt;" (0
		/// when unset) and limited to 0..100000 with two decimals. Values are saved only on OK, one
		/// key per product name, and the return value says whether they were.
		/// </summary>
		public static bool Execute(IWin32Window owner)
		{
			using (var dlg = new frmEditCostSchema())
			{
				var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(6) };
				var costs = RMLibrary.PickLists.Library().Products.Select(p => new NumericUpDown { Name = p.Name, Maximum = 100000, DecimalPlaces = 2, Value = (decimal)Calnoza.WinForms.AppUtils.UserData.asDouble("CostSchema/" + p.Name, 0) }).ToList();
				costs.ForEach(c => table.Controls.AddRange(new Control[] { new Label { Text = c.Name, AutoSize = true, Anchor = AnchorStyles.Left }, c }));
				dlg.Controls.Add(table);
				dlg.AddOKCancel();
				if (dlg.ShowDialog(owner) != DialogResult.OK) return false;
				costs.ForEach(c => Calnoza.WinForms.AppUtils.UserData.SetValue("CostSchema/" + c.Name, (double)c.Value));
				return true;
			}
		}
	}

	// A time window (ms), ends included.
	public class frmEnterTimeWindow : Form
	{
		public class TimeWindow
		{
			public double Start { get; set; }
			public double End { get; set; }
		}

		/// <summary>
		/// Both ends start at 0 and are returned as entered, also when the grid is cancelled, with
		/// nothing putting them in order.
		/// </summary>
		public static bool Execute(IWin32Window owner, out double startValue, out double endValue)
		{
			var window = new TimeWindow();
			bool ok = frmPropertyGrid.Execute(owner, "Time window (ms)", new object[] { window }, false);
			startValue = window.Start;
			endValue = window.End;
			return ok;
		}
	}

	// Offers to remove the items beyond 5x the median distance from the median centre.
	public class frmProcessIsolatedData : Form
	{
		/// <summary>
		/// Works on the objects of the given view, each of which must be an SPEntity, and keeps
		/// only those that have points. Each object's centre is the mean of its points, in single
		/// precision.
		/// </summary>
		public static bool Execute(IWin32Window owner, EVOpenGLControl view, SPUGBlast blast)
		{
			var centres = view.ViewObjects.Cast<SPEntity>().Where(o => o.Points().Any()).Select(o => new { o, c = o.Points().Aggregate(OpenTK.Vector3.Zero, (a, p) => a + p.ToVector3()) / o.Points().Count() }).ToList();
			// With fewer than three centres there is no meaningful median, so nothing is offered.
			if (centres.Count < 3) return false;
			// Takes the element at Count/2 of the sorted values: the middle one for an odd count,
			// the upper of the two middle ones for an even count.
			Func<Func<OpenTK.Vector3, float>, float> median = f => centres.Select(x => f(x.c)).OrderBy(v => v).ElementAt(centres.Count / 2);
			// The middle is the median of each axis taken separately, so it need not be any item's
			// centre.
			var middle = new OpenTK.Vector3(median(c => c.X), median(c => c.Y), median(c => c.Z));
			// The limit is five times the median distance to the middle, with that distance raised
			// to at least 1. Distances 0.5, 2, 3 and 40 give a median of 3 and a limit of 15, so
			// only the item at 40 is far; when all items lie within 1, the limit is 5.
			float limit = 5 * Math.Max(median(c => (c - middle).Length), 1);
			List<SPEntity> far = centres.Where(x => (x.c - middle).Length > limit).Select(x => x.o).ToList();
			if (far.Count == 0 || MessageBoxEnh.Show(far.Count + " items lie far from the rest. Remove them?", "Isolated data", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return false;
			// Each far item is replaced by nothing, all within one named change.
			blast.Change("Remove isolated data", () => far.ForEach(o => blast.Replace(o, new SPEntity[0])));
			blast.RefreshViews();
			return true;
		}
	}

	// The view printed at a chosen scale.
	public class frmScalePrintingDlg : Form
	{
		/// <summary>
		/// Previews a single page, built from the options the preview holds, at the scale chosen
		/// there.
		/// </summary>
		public static void Execute(IWin32Window owner, BlastPrintManager printManager, bool b) { printManager.Preview(owner, "Print plan", new PrintOptions(), o => new[] { printManager.Page(null, o.Scale, "") }); }
	}

	// The templates in the Templates folder: delete or rename them.
	public class frmTemplateList : AppDialogBase
	{
		private readonly ListBox _List = new ListBox { Name = "lstTemplates", Dock = DockStyle.Fill, IntegralHeight = false };
		private readonly string _Extension;

		private frmTemplateList(string extension) : base("Templates", 360, 260)
		{
			_Extension = extension;
			Controls.Add(_List);
			// Close is the cancel button, so Escape closes the dialog. Delete and Rename use
			// DialogResult.None, so the dialog stays open after them.
			CancelButton = AddButton("btnClose", "Close", DialogResult.Cancel);
			// Delete asks for confirmation before removing the file.
			AddButton("btnDelete", "Delete", DialogResult.None).Click += (s, e) => Act(path => { if (MessageBoxEnh.Show("Delete " + _List.SelectedItem + "?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) File.Delete(path); });
			// Rename offers the current name and does nothing on an empty answer. The file stays
			// in its folder and keeps the same extension.
			AddButton("btnRename", "Rename", DialogResult.None).Click += (s, e) => Act(path =>
			{
				string name = Prompt(this, "Rename", _List.SelectedItem.ToString());
				if (!string.IsNullOrEmpty(name)) File.Move(path, Path.Combine(Path.GetDirectoryName(path), name + _Extension));
			});
			Fill();
		}

		private void Fill()
		{
			_List.Items.Clear();
			// Names are listed without folder or extension; Act rebuilds the path from them.
			_List.Items.AddRange(SPTemplateMgr.Templates(_Extension).Select(Path.GetFileNameWithoutExtension).ToArray());
		}

		/// <summary>
		/// Runs an action on the selected template's full path in the Templates application-data
		/// folder, built from the listed name plus the extension; with nothing selected it does
		/// nothing. An IOException, such as renaming onto an existing name, is shown to the user
		/// rather than thrown. The list is always reloaded afterwards so that it matches the disk.
		/// </summary>
		private void Act(Action<string> action)
		{
			if (_List.SelectedItem == null) return;
			try { action(Path.Combine(AppUtils.GetAppDataSubfolder("Templates"), _List.SelectedItem + _Extension)); }
			catch (IOException ex) { MessageBoxEnh.Show(ex.Message); }
			Fill();
		}

		public static void Execute(IWin32Window owner, string extension)
		{
			using (var dlg = new frmTemplateList(extension))
				dlg.ShowDialog(owner);
		}
	}

	// Finds holes by ID (or EBS or wireless ID): Find all selects every match, Find next the next one; the callback reports.
	public class frmFindHoleByIDDlg : AppDialogBase
	{
		private readonly TextBox _Criteria = new TextBox { Name = "txtCriteria", Dock = DockStyle.Top };
		private readonly CheckBox _Wildcards = new CheckBox { Name = "chkWildcards", Text = "Wildcards (* and ?)", Dock = DockStyle.Top };
		/// <summary>
		/// Set by Show before the form first appears; the button handlers rely on these fields.
		/// </summary>
		private SPUGBlast _Blast;
		private FindHoleMode _Mode;
		private FindHoleCallback _Callback;

		public frmFindHoleByIDDlg() : base("Find holes", 280, 80)
		{
			Controls.Add(_Wildcards);
			Controls.Add(_Criteria);
			// Setting CancelButton turns a button's None result into Cancel, so the next line puts
			// None back. Escape and Close then only run the Click handler, which hides the form so
			// it can be shown again instead of closing it.
			CancelButton = AddButton("btnClose", "Close", DialogResult.None);
			CancelButton.DialogResult = DialogResult.None;
			((Button)CancelButton).Click += (s, e) => Hide();
			AddButton("btnFindNext", "Find next", DialogResult.None).Click += (s, e) =>
			{
				// The tuple's first item is passed on as the match index and its second as the
				// match count.
				var r = _Blast.FindNextMatchingHoleByEBSInitID(_Criteria.Text, _Wildcards.Checked, true, _Mode);
				Found(r.Item2, r.Item1);
			};
			AddButton("btnFindAll", "Find all", DialogResult.None).Click += (s, e) =>
			{
				// Find all replaces the selection with every match and reports no index.
				List<SPUGHole> found = _Blast.Matching(_Mode, _Criteria.Text, _Wildcards.Checked).ToList();
				_Blast.SelectNone();
				_Blast.SelectRange(found, true);
				Found(found.Count, null);
			};
		}

		/// <summary>
		/// Refreshes the views so that the new selection shows, then reports through the callback
		/// given to Show.
		/// </summary>
		private void Found(int count, int? index)
		{
			_Blast.RefreshViews();
			_Callback(_Criteria.Text, _Wildcards.Checked, count, index);
		}

		public void Show(IWin32Window owner, SPUGBlast blast, FindHoleCallback callback, Tuple<string, bool> defaultFindArgs) { Show(owner, blast, FindHoleMode.ByID, callback, defaultFindArgs); }

		/// <summary>
		/// Each call replaces the blast, mode and callback and resets both fields from
		/// defaultFindArgs, using empty text and no wildcards when it is null. A form that is
		/// already visible is updated in place rather than shown again.
		/// </summary>
		public void Show(IWin32Window owner, SPUGBlast blast, FindHoleMode mode, FindHoleCallback callback, Tuple<string, bool> defaultFindArgs)
		{
			_Blast = blast;
			_Mode = mode;
			_Callback = callback;
			_Criteria.Text = defaultFindArgs?.Item1 ?? "";
			_Wildcards.Checked = defaultFindArgs?.Item2 ?? false;
			if (!Visible) Show(owner);
		}
	}

	public class frmFindHoleByEBSInitIDDlg : frmFindHoleByIDDlg { }

	// A floating window of the project around one view: the user's close hides it; it closes with the project.
	public class SPFloatingWindow : Form, IDataViewer
	{
		protected readonly Control _View;

		/// <summary>
		/// The view fills the form and must implement IDataViewer for the forwarding members below
		/// to work.
		/// </summary>
		public SPFloatingWindow(string caption, Control view)
		{
			Text = caption;
			Size = new System.Drawing.Size(520, 400);
			ShowInTaskbar = false;
			_View = view;
			view.Dock = DockStyle.Fill;
			Controls.Add(view);
			// Only a close by the user is cancelled and turned into Hide, so the window and its
			// view live on for the next showing. Other close reasons, such as the owner or the
			// application closing, go through.
			FormClosing += (s, e) =>
			{
				if (e.CloseReason != CloseReason.UserClosing) return;
				e.Cancel = true;
				Hide();
			};
		}

		public IDataViewer DataViewer { get { return (IDataViewer)_View; } }
		public IDataViewer Viewer { get { return DataViewer; } }
		/// <summary>
		/// Virtual so that a subclass can also keep the project; frmVisualiseTiming does this.
		/// </summary>
		public virtual SPUGBlast DataOwner { set { DataViewer.DataOwner = value; } }
		public virtual void RefreshView() { DataViewer.RefreshView(); }
		/// <summary>
		/// The invalidation flags are ignored, so any update refreshes the whole view.
		/// </summary>
		public void Update(SPInvalidationSet flags) { RefreshView(); }
		// The main view, whose background this view takes.
		public EVOpenGLControl _ParentWindow { set { ((EVOpenGLControl)_View).BlackBackground = value.BlackBackground; } }
	}

	public class frmHoleTableView : SPFloatingWindow { public frmHoleTableView() : base("Hole table", new ucHoleTable()) { } }
	public class frmSingleHoleView : SPFloatingWindow { public frmSingleHoleView() : base("Hole loading", new LoadingChart()) { } }
	public class frmTimingOverlap : SPFloatingWindow { public frmTimingOverlap() : base("Timing envelope", new ucTimingOverlap()) { } }
	public class TimingOverviewWindow : SPFloatingWindow { public TimingOverviewWindow() : base("Timing dependency", new ucTimingDependency()) { } }

	// A second plan view, zoomed to all.
	public class frmLayoutViewWindow : SPFloatingWindow
	{
		public frmLayoutViewWindow() : base("Plan view", new EVOpenGLControl()) { }
		/// <summary>
		/// Blast is a second name for the DataOwner setter; Palette is only stored.
		/// </summary>
		public SPUGBlast Blast { set { DataOwner = value; } }
		public ucISPalette Palette { get; set; }

		/// <summary>
		/// Every refresh also zooms to the full extent, so no user zoom survives a refresh.
		/// </summary>
		public override void RefreshView()
		{
			base.RefreshView();
			((EVOpenGLControl)_View).ZoomAll();
		}
	}

	// Replays the firing order: the holes appear in time order at a tenth of the real pace, with their bangs.
	public class frmVisualiseTiming : SPFloatingWindow
	{
		/// <summary>
		/// Each 50 ms tick advances the firing clock by 5 ms in Step, which gives the tenth-of-real
		/// pace.
		/// </summary>
		private readonly Timer _Timer = new Timer { Interval = 50 };
		private SPUGBlast _Project;
		/// <summary>
		/// Holes paired with their firing times, sorted ascending; _Fired counts how many of them
		/// are already shown.
		/// </summary>
		private List<KeyValuePair<SPUGHole, double>> _Order;
		private int _Fired;
		private double _Time;

		public frmVisualiseTiming() : base("Visualise timing", new EVOpenGLControl())
		{
			var play = new Button { Name = "btnPlay", Text = "Play", Dock = DockStyle.Bottom };
			Controls.Add(play);
			play.Click += (s, e) =>
			{
				RefreshView();
				// The view is refreshed first, and then every hole with a firing time is taken out
				// of it, so each hole reappears only when Step reaches its time. _Project must
				// already have been set through DataOwner.
				_Order = _Project.FiringTimes().OrderBy(t => t.Value).ToList();
				_Order.ForEach(t => View.ViewObjects.Remove(t.Key));
				_Fired = 0;
				// The clock starts 5 ms before the earliest firing so that the first tick lands
				// exactly on it; with no firing times it starts at -5.
				_Time = _Order.Select(t => t.Value).DefaultIfEmpty().First() - 5;
				SoundManager.Play("DetBang.WAV");
				_Timer.Start();
			};
			_Timer.Tick += (s, e) => Step();
			// The current time is drawn at the top left after every frame.
			View.AfterRender += (s, e) => View.DrawText(_Time + " ms", 6, 6, System.Drawing.Color.White);
		}

		private EVOpenGLControl View { get { return (EVOpenGLControl)_View; } }
		public override SPUGBlast DataOwner { set { base.DataOwner = _Project = value; } }
		public void InitialiseView() { View.ResetView(false); }
		public void ZoomAll() { View.ZoomAll(); }
		public void InvalidateView() { View.InvalidateView(); }

		// 5 ms of firing a step: the holes due by then light up.
		private void Step()
		{
			_Time += 5;
			// Every hole due by now fires in the same tick, in time order. With times 0, 0 and 25
			// and the clock at -5, two holes fire on the first tick and the third on the sixth,
			// which then stops the timer.
			for (; _Fired < _Order.Count && _Order[_Fired].Value <= _Time; _Fired++)
			{
				View.ViewObjects.Add(_Order[_Fired].Key);
				SoundManager.Play("HoleBang.WAV");
			}
			// An empty order stops the timer on the first tick.
			if (_Fired == _Order.Count) _Timer.Stop();
			View.Invalidate();
		}
	}
}
