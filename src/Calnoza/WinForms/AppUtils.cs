using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Calnoza.Utils.IO;

namespace Calnoza.WinForms
{
	public static class AppUtils
	{
		public enum TestConfiguration { Release, Development, Test }

		private static IEnumerable<string> _CmdLineParams;

		// The program's folder under the user's application data; read on every call so a test can point XDG_CONFIG_HOME elsewhere first.
		internal static string AppDataFolder { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SPUG"); } }

		// Chosen per machine (MachineData "TestConfiguration"); a release installation has no entry.
		public static TestConfiguration AppTestConfiguration { get { return (TestConfiguration)MachineData.asEnum("TestConfiguration", typeof(TestConfiguration), TestConfiguration.Release); } }
		public static bool Full3DRotate { get; set; } = true;
		public static IEnumerable<string> CmdLineParams { get { return _CmdLineParams ?? Environment.GetCommandLineArgs().Skip(1); } set { _CmdLineParams = value; } }
		public static PreferenceNode UserData { get { return PreferenceMgr.UserData; } }
		public static PreferenceNode MachineData { get { return PreferenceMgr.MachineData; } }

		public static string ExePath()
		{
			string dir = Path.GetDirectoryName(typeof(AppUtils).Assembly.Location);
			return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
		}

		public static string GetAppDataSubfolder(string subFolder) { return Directory.CreateDirectory(Path.Combine(AppDataFolder, subFolder)).FullName; }
		public static void SavePreferences() { UserData.Save(); MachineData.Save(); }
		public static void LogDebug(string msg) { LogFile.Add(LogLevel.debug, msg); }
		public static void LogInfo(string msg) { LogFile.Add(LogLevel.info, msg); }
		public static void LogError(string msg) { LogFile.Add(LogLevel.error, msg); }
		public static void LogException(Exception ex) { LogFile.Add(LogLevel.error, ex.ToString()); }
		public static void LogSession(string msg) { LogFile.Instance.AddSession(msg); }
	}

	// The open project's settings pages (none register yet); the program and preference settings dialogs.
	public static class AppSettingsMgr
	{
		private static readonly List<object> _DataModules = new List<object>();
		public static void DeRegisterDataModules() { _DataModules.Clear(); }
		public static System.Windows.Forms.DialogResult EditSettings(string caption, bool noProjectOpen)
		{
			return EditPreferences(System.Windows.Forms.Form.ActiveForm, caption, null, new ProgramSettings()) ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Cancel;
		}

		// Preferences in a property dialog: each property is UserData node/name (or category/name); OK sets them.
		public static bool EditPreferences(System.Windows.Forms.IWin32Window owner, string caption, string node, object options)
		{
			System.Reflection.PropertyInfo[] properties = options.GetType().GetProperties();
			Func<System.Reflection.PropertyInfo, string> path = p => (node ?? ((CategoryAttribute)p.GetCustomAttributes(typeof(CategoryAttribute), false)[0]).Category) + "/" + p.Name;
			foreach (var p in properties)
				p.SetValue(options, AppUtils.UserData.asObject(path(p), p.PropertyType) ?? p.GetValue(options));
			if (!Galmevo.SHOTPlusUG.Forms.frmPropertyGrid.Execute(owner, caption, new[] { options }, false)) return false;
			foreach (var p in properties)
				AppUtils.UserData.SetValue(path(p), p.GetValue(options));
			return true;
		}
		// The open blast's properties (its file and blast headers) in a property grid; OK is an edit of the project.
		public static System.Windows.Forms.DialogResult EditDataCaption(string caption)
		{
			var blast = Galmevo.CommonDesign.BlastContext.Context as Galmevo.SPUground.Classes.SPUGBlast;
			return blast != null && blast.EditInGrid(caption, new Galmevo.SPUground.Classes.SPBlastProperties { File = blast.FileHeader, Blast = blast.BlastHeader }) ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Cancel;
		}
	}

	// The program settings that the code reads, with the defaults it reads them with.
	public class ProgramSettings
	{
		[Category("General"), TypeConverter(typeof(CultureConverter))] public string Culture { get; set; } = LocalizationMgr.CurrentCultureName;
		[Category("General")] public bool BlackBackground { get; set; } = true;
		[Category("General")] public bool ShowGrid { get; set; } = true;
		[Category("General")] public bool ShowProgramStartup { get; set; } = true;
		[Category("General")] public bool Full3DRotate { get; set; } = true;
		[Category("General")] public int EditValueChangedFiringDelay { get; set; } = DevExpress.XtraEditors.Repository.RepositoryItem.EditValueChangedFiringDelay;
		[Category("General/Units")] public bool Metric { get; set; } = true;
		[Category("General/Units")] public bool FeetAndInches { get; set; }
		[Category("Recovery")] public bool AutoRecovery { get; set; } = true;
		[Category("Recovery")] public int Interval { get; set; } = 5;
	}

	// The languages the program has resources for: its own (English) and each folder of satellite resources beside it.
	public class CultureConverter : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			return new StandardValuesCollection(new[] { "en" }.Concat(Directory.GetDirectories(AppUtils.ExePath()).Where(d => File.Exists(Path.Combine(d, "SPUG.resources.dll"))).Select(Path.GetFileName)).ToArray());
		}
	}
}
