/*
 * Stores which program version last ran in the user preferences and reads it back, giving null
 * when the value is missing or does not parse.
 */
using System;
using Calnoza.WinForms;

namespace Galmevo.CommonDesign
{
	public static class CommonUtils
	{
		private const string PREF_VERSIONATLASTRUN = "General/VersionAtLastRun";

		// null on the first run.
		public static Version GetVersionAtLastRun()
		{
			return Version.TryParse(AppUtils.UserData.asString(PREF_VERSIONATLASTRUN, ""), out Version version) ? version : null;
		}

		public static void UpdateVersionAtLastRun(Version version)
		{
			AppUtils.UserData.SetValue(PREF_VERSIONATLASTRUN, version.ToString());
			AppUtils.SavePreferences();
		}
	}
}
