/*
 * Message types for the notification manager. Each carries at most two fields, and the ones with
 * none signal by their type alone.
 */
using Calnoza.WinForms;
using Galmevo.SPUground.Entities;

namespace Galmevo.SPUground.Classes
{
	/// <summary>
	/// These are the kinds of hole search a find request can name.
	/// </summary>
	public enum NotificationFindHolesRequestType { Next, ByHoleID, ByIkonID, Empty, Loaded, Misfired, IkonNotProgrammed, ByDrxID, ByBoosterID }

	/// <summary>
	/// _Mode names the mode entered, and _Target is the object it works on.
	/// </summary>
	public class NotificationEnterMode : NotificationMessage { public string _Mode; public object _Target; }
	public class NotificationExitMode : NotificationMessage { public string _Mode; }
	public class NotificationFindHolesRequest : NotificationMessage { public NotificationFindHolesRequestType _Type; }
	/// <summary>
	/// _ViewId names the saved view to put back.
	/// </summary>
	public class NotificationRestoreView : NotificationMessage { public string _ViewId; }
	public class NotificationReverseView : NotificationMessage { public bool _ReverseAll; }
	public class NotificationRingViewDecrement : NotificationMessage { }
	public class NotificationRingViewIncrement : NotificationMessage { }
	public class NotificationRingViewOnlyCurrent : NotificationMessage { }
	/// <summary>
	/// _ViewId names the slot the current view is saved under.
	/// </summary>
	public class NotificationSaveView : NotificationMessage { public string _ViewId; }
	public class NotifyEBSToolState : NotificationMessage { public bool _State; }
	public class NotifyHoleVisibilityChanged : NotificationMessage { }
	/// <summary>
	/// _Hole is the hole this message is about.
	/// </summary>
	public class NotifyMouseOverHole : NotificationMessage { public SPUGHole _Hole; }
	public class NotifyProductLengthsUpdate : NotificationMessage { }
}
