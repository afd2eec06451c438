using System;
using System.Collections.Generic;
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
		public BaseTool CurrentTool { get { return _CurrentTool; } set { _CurrentTool = value; SetStates(); } }
		public BaseTool CurrentViewTool { set { _CurrentViewTool = value; SetStates(); } }
		public SPUGBlast EntityOwner { set { _EntityOwner = value; SetStates(); } }

		// No tool reacts to notifications yet.
		public void Notification(NotificationMessage anObject) { }

		public void AddTool(BaseTool tool)
		{
			tool.Manager = this;
			_Tools.Add(tool);
			tool.Button.ItemClick += Button_ItemClick;
		}

		private void Button_ItemClick(object sender, ItemClickEventArgs e) { throw new NotImplementedException(); }

		public BaseTool ToolFromButton(BarItem button) { return _Tools.Find(t => t.Button == button); }

		// Enables the tools that can work now and presses the buttons of the current tools.
		public void SetStates()
		{
			foreach (BaseTool t in _Tools)
			{
				t.Button.Enabled = _EntityOwner != null || !t.NeedsOwner;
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
		// Tools that edit the project are usable only while a project is open.
		public virtual bool NeedsOwner { get { return true; } }
		// Ends an edit in progress; false keeps it (and stops a close). No tool holds an edit yet.
		public virtual bool FinishEdit() { return true; }
	}

	public abstract class EVViewTool : BaseTool
	{
		protected EVViewTool(BarItem b) : base(b) { }
		public override bool NeedsOwner { get { return false; } }
	}

	public class EVZoomTool : EVViewTool { public EVZoomTool(BarItem b) : base(b) { } }
	public class EVRotate3DTool : EVViewTool { public EVRotate3DTool(BarItem b) : base(b) { } }
	public class EVNorthTool : EVViewTool { public EVNorthTool(BarItem b) : base(b) { } }
	public class EVPanTool : EVViewTool { public EVPanTool(BarItem b) : base(b) { } }
	public class EVRotateViewsTool : EVViewTool { public EVRotateViewsTool(BarItem b) : base(b) { } }
	public class EVZoomInTool : EVViewTool { public EVZoomInTool(BarItem b) : base(b) { } }
	public class EVZoomOutTool : EVViewTool { public EVZoomOutTool(BarItem b) : base(b) { } }
	public class EVUndoZoomTool : EVViewTool { public EVUndoZoomTool(BarItem b) : base(b) { } }
	public class EVZoomAllTool : EVViewTool { public EVZoomAllTool(BarItem b) : base(b) { } }
}
