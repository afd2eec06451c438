/*
 * The entry point stores the command-line arguments, installs a UI-thread exception handler, sets
 * the UI language and runs the main form. Two preference readers follow. One supplies a persistent
 * telemetry user ID, created on first request. The other supplies the updater's proxy settings.
 */
using System;
using System.Windows.Forms;
using Calnoza.WinForms;

namespace Galmevo.SHOTPlusUG
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			AppUtils.CmdLineParams = args;
			// As on Windows (Mono would end), a handler's exception shows the standard error dialog.
			Application.ThreadException += (s, e) => { using (var d = new ThreadExceptionDialog(e.Exception)) if (d.ShowDialog() == DialogResult.Abort) Application.Exit(); };
			LocalizationMgr.SetLanguage();
			Application.Run(new SPUGMainForm());
		}

		public static string GetApplicationInsightsUserId()
		{
			const string key = "General/ApplicationInsightsUserId";
			string id = AppUtils.UserData.asString(key, "");
			// An empty value means no ID exists yet. The new one is saved to disk at once, so
			// later runs return the same ID.
			if (id == "")
			{
				id = Guid.NewGuid().ToString();
				AppUtils.UserData.SetValue(key, id);
				AppUtils.SavePreferences();
			}
			return id;
		}

		public static void GetProxySettingsForUpdater(out string userProxyAddress, out int? userProxyPort, out string userProxyUsername, out string userProxyPassword)
		{
			var prefs = AppUtils.UserData;
			userProxyAddress = prefs.asString("Updater/ProxyAddress", null);
			// The port is null rather than zero when the key is absent, so callers can tell an
			// unset port from a stored value.
			userProxyPort = prefs.DoesPathExist("Updater/ProxyPort") ? prefs.asInteger("Updater/ProxyPort", 0) : (int?)null;
			userProxyUsername = prefs.asString("Updater/ProxyUsername", null);
			userProxyPassword = prefs.asString("Updater/ProxyPassword", null);
		}
	}
}
