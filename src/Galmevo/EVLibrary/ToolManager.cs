using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Calnoza.WinForms;
using DevExpress.XtraBars;
using Galmevo.SPUground.Classes;

namespace Galmevo.EVLibrary
{
	// Holds the tools of one view, their buttons and which one is current.
	public class ToolManager : INotifyObserver
	{
		private readonly List<BaseTool> _Tools = new List<BaseTool>();
		private BaseTool _CurrentTool, _CurrentViewTool;
		private PopupMenu _ContextMenu;
		private SPUGBlast _EntityOwner;

		public BarManager _BarManager;

		public IEditView EditView { get; set; }
		public PopupMenu ContextMenu { set { _ContextMenu = value; } }
		public BaseTool DefaultTool { get; set; }
		// Taking up or putting down an EBS timing tool shows or hides the EBS hole view.
		public BaseTool CurrentTool
		{
			get { return _CurrentTool; }
			set
			{
				Func<BaseTool, bool> ebs = t => t is SPUground.Tools.SPEBSSetTool || t is SPUground.Tools.SPEbsDeckAddSubTool;
				if (ebs(_CurrentTool) != ebs(value)) NotificationMgr.PostNotification(new NotifyEBSToolState { _State = ebs(value) });
				_CurrentTool = value;
				SetStates();
			}
		}
		public BaseTool CurrentViewTool { set { _CurrentViewTool = value; SetStates(); } }
		public SPUGBlast EntityOwner { set { _EntityOwner = value; SetStates(); } }

		// Tools take no notifications.
		public void Notification(NotificationMessage anObject) { }

		public void AddTool(BaseTool tool)
		{
			tool.Manager = this;
			_Tools.Add(tool);
			tool.Button.ItemClick += Button_ItemClick;
			// The context menu offers every tool.
			_ContextMenu?.AddItem(tool.Button);
		}

		// A tool's button: an action tool acts at once, a view tool is taken up (or put down), any other becomes the current tool.
		private void Button_ItemClick(object sender, ItemClickEventArgs e)
		{
			BaseTool tool = ToolFromButton(e.Item);
			if (tool is EVActionTool action)
			{
				action.Act(EditView);
				SetStates();
				NotificationMgr.PostNotification(new NotifyActionToolChanged { _ToolManager = this, _NewTool = tool });
			}
			else if (tool is EVViewTool)
			{
				CurrentViewTool = _CurrentViewTool == tool ? null : tool;
				NotificationMgr.PostNotification(new NotifyViewToolChanged { _ToolManager = this, _NewTool = _CurrentViewTool });
			}
			else
			{
				CurrentTool = tool;
				NotificationMgr.PostNotification(new NotifyToolChanged { _ToolManager = this, _NewTool = tool });
			}
		}

		// The view's mouse and keys go to the view tool taken up, else to the current tool; a right click opens the context menu.
		private BaseTool Active { get { return _CurrentViewTool ?? _CurrentTool; } }
		internal SPUGBlast Owner { get { return _EntityOwner; } }

		public void Mouse(EVOpenGLControl view, MouseEventArgs e, Func<BaseTool, Action<EVOpenGLControl, MouseEventArgs>> handler)
		{
			if (Active != null && (_EntityOwner != null || !Active.NeedsOwner))
				handler(Active)(view, e);
		}

		public void ShowContextMenu(Control view, Point p) { _ContextMenu?.ShowPopup(view.PointToScreen(p)); }

		public void KeyDown(EVOpenGLControl view, KeyEventArgs e) { if (_EntityOwner != null || Active?.NeedsOwner == false) Active?.KeyDown(view, e); }
		public void Draw(EVOpenGLControl view) { Active?.Draw(view); }

		public BaseTool ToolFromButton(BarItem button) { return _Tools.Find(t => t.Button == button); }

		// Enables the tools that can work now and presses the buttons of the current tools.
		public void SetStates()
		{
			foreach (BaseTool t in _Tools)
			{
				t.Button.Enabled = _EntityOwner != null ? !(t is SPUground.Tools.SPUGSectionTool) || _EntityOwner.FocussedPlan != null : !t.NeedsOwner;
				BarButtonItem b = t.Button as BarButtonItem;
				if (b != null && b.ButtonStyle == BarButtonStyle.Check)
					b.Down = t == _CurrentTool || t == _CurrentViewTool;
			}
		}

		public void CloseAllTools()
		{
			_CurrentViewTool = null;
			CurrentTool = DefaultTool;
		}

		public bool FinishAllEdits() { return _Tools.TrueForAll(t => t.FinishEdit()); }

		public void ClearProject()
		{
			_CurrentViewTool = null;
			EntityOwner = null;
		}
	}

	public class BaseTool
	{
		public BaseTool(BarItem button) { Button = button; }

		public BarItem Button { get; }
		public ToolManager Manager { get; internal set; }
		protected SPUGBlast Owner { get { return Manager.Owner; } }
		// Tools that edit the project are usable only while a project is open.
		public virtual bool NeedsOwner { get { return true; } }
		// Ends an edit in progress; false keeps it (and stops a close).
		public virtual bool FinishEdit() { return true; }
		public virtual void MouseDown(EVOpenGLControl view, MouseEventArgs e) { }
		public virtual void MouseMove(EVOpenGLControl view, MouseEventArgs e) { }
		public virtual void MouseUp(EVOpenGLControl view, MouseEventArgs e) { }
		public virtual void DoubleClick(EVOpenGLControl view, MouseEventArgs e) { }
		public virtual void KeyDown(EVOpenGLControl view, KeyEventArgs e) { }
		// What the tool shows in the view while it works (in world coordinates).
		public virtual void Draw(EVOpenGLControl view) { }
	}

	// A view tool moves the view with the left button held down.
	public abstract class EVViewTool : BaseTool
	{
		protected Point _Start, _Last;
		protected EVViewTool(BarItem b) : base(b) { }
		public override bool NeedsOwner { get { return false; } }
		public override void MouseDown(EVOpenGLControl view, MouseEventArgs e) { _Start = _Last = e.Location; }

		public override void MouseMove(EVOpenGLControl view, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left) return;
			Drag(view, _Last, e.Location);
			_Last = e.Location;
		}

		protected virtual void Drag(EVOpenGLControl view, Point from, Point to) { }
	}

	// An action tool acts once on the view when its button is clicked.
	public abstract class EVActionTool : EVViewTool
	{
		protected EVActionTool(BarItem b) : base(b) { }
		public abstract void Act(IEditView view);
	}

	// Zoom window: drag a rectangle to fill the view with it.
	public class EVZoomTool : EVViewTool
	{
		public EVZoomTool(BarItem b) : base(b) { }
		protected override void Drag(EVOpenGLControl view, Point from, Point to) { view.Invalidate(); }
		public override void MouseUp(EVOpenGLControl view, MouseEventArgs e) { if (Math.Abs(e.X - _Start.X) > 3 && Math.Abs(e.Y - _Start.Y) > 3) view.ZoomWindow(Rectangle.FromLTRB(Math.Min(_Start.X, e.X), Math.Min(_Start.Y, e.Y), Math.Max(_Start.X, e.X), Math.Max(_Start.Y, e.Y))); }
		public override void Draw(EVOpenGLControl view) { if (Control.MouseButtons == MouseButtons.Left) view.Line(Color.White, 1, new[] { _Start, new Point(_Last.X, _Start.Y), _Last, new Point(_Start.X, _Last.Y), _Start }.Select(view.ScreenToWorld).ToArray()); }
	}

	public class EVRotate3DTool : EVViewTool { public EVRotate3DTool(BarItem b) : base(b) { } protected override void Drag(EVOpenGLControl view, Point from, Point to) { view.Orbit(to.X - from.X, to.Y - from.Y, false); } }
	public class EVNorthTool : EVViewTool { public EVNorthTool(BarItem b) : base(b) { } protected override void Drag(EVOpenGLControl view, Point from, Point to) { view.Orbit(to.X - from.X, 0, true); } }
	public class EVPanTool : EVViewTool { public EVPanTool(BarItem b) : base(b) { } protected override void Drag(EVOpenGLControl view, Point from, Point to) { view.Pan(from, to); } }
	// Turns the view a quarter turn about its line of sight.
	public class EVRotateViewsTool : EVActionTool { public EVRotateViewsTool(BarItem b) : base(b) { } public override void Act(IEditView view) { (view as EVOpenGLControl)?.RollView(); } }
	public class EVZoomInTool : EVActionTool { public EVZoomInTool(BarItem b) : base(b) { } public override void Act(IEditView view) { view.ZoomIn(); } }
	public class EVZoomOutTool : EVActionTool { public EVZoomOutTool(BarItem b) : base(b) { } public override void Act(IEditView view) { view.ZoomOut(); } }
	public class EVUndoZoomTool : EVActionTool { public EVUndoZoomTool(BarItem b) : base(b) { } public override void Act(IEditView view) { view.UndoZoom(); } }
	public class EVZoomAllTool : EVActionTool { public EVZoomAllTool(BarItem b) : base(b) { } public override void Act(IEditView view) { view.ZoomAll(); } }
}
