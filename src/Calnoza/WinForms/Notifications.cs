/*
 * A publish-subscribe hub: observers register once, and PostNotification hands each message to the
 * observers registered at that moment, choosing the thread from the observer's type. The
 * NotificationMessage subclasses are the messages; a few carry data in public fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Calnoza.WinForms
{
	public interface INotifyObserver { void Notification(NotificationMessage anObject); }

	public class NotificationMessage { }

	// The one notification hub: each message goes to every registered observer, on the observer's own thread when it is a control.
	public static class NotificationMgr
	{
		private static readonly List<INotifyObserver> _Observers = new List<INotifyObserver>();

		/// <summary>
		/// Null and duplicate registrations are ignored, so an observer gets a message once.
		/// </summary>
		public static void RegisterObserver(INotifyObserver observer) { lock (_Observers) if (observer != null && !_Observers.Contains(observer)) _Observers.Add(observer); }
		public static void UnRegisterObserver(INotifyObserver observer) { lock (_Observers) _Observers.Remove(observer); }
		public static void ShutDown() { lock (_Observers) _Observers.Clear(); }

		public static void PostNotification(NotificationMessage message)
		{
			INotifyObserver[] observers;
			// The snapshot lets observers register or unregister while a message is being
			// delivered.
			lock (_Observers) observers = _Observers.ToArray();
			foreach (INotifyObserver o in observers)
			{
				// Skips an observer that an earlier one unregistered during this same post.
				lock (_Observers) if (!_Observers.Contains(o)) continue;
				Control c = o as Control;
				if (c != null && c.IsDisposed) continue;
				ISynchronizeInvoke si = o as ISynchronizeInvoke;
				// From another thread the call is queued on the control's thread and
				// PostNotification returns before it runs; otherwise the observer is called
				// directly.
				if (si != null && si.InvokeRequired) si.BeginInvoke(new Action<NotificationMessage>(o.Notification), new object[] { message });
				else o.Notification(message);
			}
		}
	}

	public class NotificationCultureChanged : NotificationMessage { }
	public class NotificationFloatingWindow : NotificationMessage { }
	public class NotificationInformError : NotificationMessage { public string InformMessage; }
	public class NotificationProjectChanged : NotificationMessage { }
	public class NotificationSelectionChanged : NotificationMessage { }
	public class NotificationSnapToGrid : NotificationMessage { public bool _NewState; }
	public class NotificationStatusProgress : NotificationMessage { public string _Status; public int _Progress; }
	public class NotificationUndoStateChanged : NotificationMessage { }
	public class NotificationUpdate : NotificationMessage { }
}
