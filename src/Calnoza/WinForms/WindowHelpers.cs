using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Calnoza.Utils.IO;

namespace Calnoza.WinForms
{
	public enum UIPrefsFormResize { None, ResizeWidthAndHeight }

	// Remembers a form's position, size and state in UserData under UIPrefs/Forms/<form type>.
	public class UserInterfacePrefs
	{
		private readonly Form _Form;

		public UserInterfacePrefs(Form form) { _Form = form; }

		private string Key { get { return UserInterfacePrefsMgr.FORMS_PATH + "/" + _Form.GetType().Name; } }

		public void RememberForm(bool resize) { RememberForm(resize ? UIPrefsFormResize.ResizeWidthAndHeight : UIPrefsFormResize.None); }

		// Puts the form back where Save left it (the size too with ResizeWidthAndHeight), if that place is on a screen.
		public void RememberForm(UIPrefsFormResize resize)
		{
			if (!AppUtils.UserData.DoesPathExist(Key + "/X")) return;
			PreferenceNode n = AppUtils.UserData.NavigatePath(Key);
			bool size = resize == UIPrefsFormResize.ResizeWidthAndHeight;
			Rectangle r = new Rectangle(n.asInteger("X", _Form.Left), n.asInteger("Y", _Form.Top), size ? n.asInteger("Width", _Form.Width) : _Form.Width, size ? n.asInteger("Height", _Form.Height) : _Form.Height);
			if (r.Width < 50 || r.Height < 50 || !Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(r))) return;
			_Form.StartPosition = FormStartPosition.Manual;
			_Form.WindowState = FormWindowState.Normal;
			_Form.Bounds = r;
			if ((FormWindowState)n.asEnum("State", typeof(FormWindowState), FormWindowState.Normal) == FormWindowState.Maximized) _Form.WindowState = FormWindowState.Maximized;
		}

		public void Save()
		{
			PreferenceNode n = AppUtils.UserData.NavigatePath(Key);
			Rectangle r = _Form.WindowState == FormWindowState.Normal ? _Form.Bounds : _Form.RestoreBounds;
			n.SetInteger("X", r.X);
			n.SetInteger("Y", r.Y);
			n.SetInteger("Width", r.Width);
			n.SetInteger("Height", r.Height);
			n.SetValue("State", _Form.WindowState == FormWindowState.Maximized ? FormWindowState.Maximized : FormWindowState.Normal);
			AppUtils.SavePreferences();
		}
	}

	public static class UserInterfacePrefsMgr
	{
		internal const string FORMS_PATH = "UIPrefs/Forms";
		public static void ClearFormPositions() { AppUtils.UserData.RemovePath(FORMS_PATH); }
	}

	// Open floating windows; a window leaves the list when it closes. Changes are posted as NotificationFloatingWindow.
	public static class FloatingWindowManager
	{
		private static readonly List<Form> _Windows = new List<Form>();

		public static void AddWindow(Form window)
		{
			if (window == null || _Windows.Contains(window)) return;
			_Windows.Add(window);
			window.FormClosed += (s, e) => { _Windows.Remove(window); NotificationMgr.PostNotification(new NotificationFloatingWindow()); };
			window.TextChanged += (s, e) => NotificationMgr.PostNotification(new NotificationFloatingWindow());
			NotificationMgr.PostNotification(new NotificationFloatingWindow());
		}

		// Disposed rather than closed: a floating window hides when closed.
		public static void CloseAllForms()
		{
			foreach (Form f in _Windows.ToArray()) f.Dispose();
			_Windows.Clear();
			NotificationMgr.PostNotification(new NotificationFloatingWindow());
		}
	}

	// A (text, value) pair for list and combo boxes; shows its text.
	public class ListItemHelperBase<TText, TValue>
	{
		public TText Text { get; set; }
		public TValue Value { get; set; }
		public ListItemHelperBase(TText text, TValue value) { Text = text; Value = value; }
		public override string ToString() { return Text == null ? "" : Text.ToString(); }

		public static ListItemHelperBase<TText, TValue> FindHelperInList(IList list, TValue value)
		{
			foreach (object o in list)
			{
				ListItemHelperBase<TText, TValue> h = o as ListItemHelperBase<TText, TValue>;
				if (h != null && Equals(h.Value, value)) return h;
			}
			return null;
		}
	}

	// The user-interface language is the UserData entry General/Culture (the system's when unset).
	public static class LocalizationMgr
	{
		public static string CurrentCultureName { get { return AppUtils.UserData.asString("General/Culture", CultureInfo.CurrentUICulture.Name); } }

		public static string CurrentCultureDisplayName
		{
			get
			{
				try { return CultureInfo.GetCultureInfo(CurrentCultureName).DisplayName; }
				catch (CultureNotFoundException) { return CurrentCultureName; }
			}
		}

		public static void SetLanguage()
		{
			try { Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo(CurrentCultureName); }
			catch (CultureNotFoundException) { AppUtils.LogError("Unknown culture " + CurrentCultureName); }
		}

		// Applies the resources to every named child control; a user control's own children keep their own resources.
		public static void RefreshControlResources(ComponentResourceManager resources, Control control)
		{
			foreach (Control c in control.Controls)
			{
				if (!string.IsNullOrEmpty(c.Name)) resources.ApplyResources(c, c.Name);
				if (!(c is UserControl)) RefreshControlResources(resources, c);
			}
		}
	}
}
