/*
 * Message types posted through NotificationMgr. Each carries only what its receivers need, such as
 * the tool manager and new tool after a tool change, the control to refresh, or the world point
 * under the mouse. The empty ones serve as plain signals.
 */
using Calnoza.WinForms;

namespace Galmevo.EVLibrary
{
	public class NotifyActionToolChanged : NotificationMessage { public ToolManager _ToolManager; public BaseTool _NewTool; }
	public class NotifyImmediateRefreshGLControl : NotificationMessage { public EVOpenGLControl _glControl; public NotifyImmediateRefreshGLControl(EVOpenGLControl control) { _glControl = control; } }
	public class NotifyLayersUpdated : NotificationMessage { }
	public class NotifyMouseRealCoords : NotificationMessage { public double X, Y, Z; }
	public class NotifyOwnerRefreshed : NotificationMessage { }
	public class NotifyPreferencesUpdated : NotificationMessage { }
	public class NotifyProjectRefreshViews : NotificationMessage { }
	public class NotifyToolChanged : NotificationMessage { public ToolManager _ToolManager; public BaseTool _NewTool; }
	public class NotifyViewToolChanged : NotificationMessage { public ToolManager _ToolManager; public BaseTool _NewTool; }
}
