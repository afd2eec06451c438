/*
 * Small application-wide helpers: unit display, file-dialog filter strings, a name-keyed sound
 * registry, a file header record, and DataFileMgr. Unit display reads and writes its choice in
 * AppUtils.UserData on every access. DataFileMgr writes a recovery copy of the project through a
 * writer supplied by its caller, at most once per configured interval, and deletes it on close.
 * Its recovery settings are read at construction and again whenever ReadPreferences is called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using Calnoza.WinForms;

namespace Galmevo.Utils
{
	public enum UnitType { Distance }

	// Internal values are metric; imperial shows feet. The choice lives in UserData General/Units.
	public static class UnitsMgr
	{
		private const double METRES_PER_FOOT = 0.3048;
		/// <summary>
		/// This is read from preferences on each access, so a change takes effect everywhere at
		/// once. Metric is the default when the key is absent.
		/// </summary>
		public static bool IsMetric { get { return AppUtils.UserData.asBool("General/Units/Metric", true); } set { AppUtils.UserData.SetValue("General/Units/Metric", value); } }
		public static bool ImperialFeetAndInches { get { return !IsMetric && AppUtils.UserData.asBool("General/Units/FeetAndInches", false); } set { AppUtils.UserData.SetValue("General/Units/FeetAndInches", value); } }
		/// <summary>
		/// The unit type is not consulted. In imperial, a metre value is divided by 0.3048, so 7.5
		/// m shows as about 24.61 ft. ConvertExternal is the inverse and turns a typed feet value
		/// back into metres.
		/// </summary>
		public static double Convert(double value, UnitType type) { return IsMetric ? value : value / METRES_PER_FOOT; }
		public static double ConvertExternal(double value, UnitType type) { return IsMetric ? value : value * METRES_PER_FOOT; }

		// A distance shown: metres or feet to two places, or feet and inches (24' 7.3").
		public static string Format(double metres)
		{
			// Inches are rounded to one decimal before the split: 1 m is 3.2808 ft, or 39.4 in,
			// which gives 3' 3.4". The split works on the absolute value, so the sign is put in
			// front once, and -1 m gives -3' 3.4".
			double shown = Convert(metres, UnitType.Distance), inches = Math.Round(Math.Abs(shown) * 12, 1);
			return ImperialFeetAndInches ? string.Format("{0}{1}' {2:F1}\"", shown < 0 ? "-" : "", Math.Floor(inches / 12), inches % 12) : shown.ToString("F2");
		}
	}

	// Filter strings for file dialogs ("Text (*.csv;*.txt)|*.csv;*.txt").
	public static class Utilities
	{
		public static string BuildFilter(string description, string pattern) { return description + " (" + pattern + ")|" + pattern; }
		public static string BuildFilterAllFiles(string description, params string[] patterns) { return BuildFilter(description, string.Join(";", patterns)) + "|All files (*.*)|*.*"; }
	}

	// Named sounds; a sound whose file is missing or cannot be played is skipped silently.
	public static class SoundManager
	{
		private static readonly Dictionary<string, SoundPlayer> _Sounds = new Dictionary<string, SoundPlayer>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Disposes and forgets every registered player, so a full set can be registered again.
		/// </summary>
		public static void Initialize() { foreach (SoundPlayer p in _Sounds.Values) p.Dispose(); _Sounds.Clear(); }

		public static void RegisterSound(string name, string path, bool preload)
		{
			// Backslashes become the platform separator, so Windows-style paths resolve on other
			// systems as well.
			path = path.Replace('\\', Path.DirectorySeparatorChar);
			if (!File.Exists(path)) return;
			SoundPlayer p = new SoundPlayer(path);
			// A later registration under the same name, in any letter case, replaces this entry.
			_Sounds[name] = p;
			// Preloading reads the file now; if that fails, the name is dropped and Play does
			// nothing for it. Without preload, the file is loaded on the first Play.
			if (preload) try { p.Load(); } catch (Exception ex) when (ex is InvalidOperationException || ex is IOException || ex is TimeoutException) { _Sounds.Remove(name); }
		}

		public static void Play(string name)
		{
			SoundPlayer p;
			// Unknown names are ignored, and so are playback failures of these three exception
			// kinds.
			if (_Sounds.TryGetValue(name, out p)) try { p.Play(); } catch (Exception ex) when (ex is InvalidOperationException || ex is IOException || ex is TimeoutException) { }
		}
	}

	// Screen recording is not offered.
	public static class AviRecorder
	{
		public static void Initialize(bool flag) { }
	}

	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class FileHeader
	{
		public string Title { get; set; } = "";
		public string Description { get; set; } = "";
		public string Author { get; set; } = "";
		/// <summary>
		/// Defaults to the version of the assembly that holds this class.
		/// </summary>
		public string ApplicationVersion { get; set; } = typeof(FileHeader).Assembly.GetName().Version.ToString();
	}

	// The project's file, read-only state, thumbnail, and the recovery copy kept while it has unsaved changes (Recovery/*).
	public class DataFileMgr
	{
		private readonly Action<string> _Write;
		/// <summary>
		/// A token for each instance, placed in the recovery file name, so two open projects with
		/// the same name write to different files.
		/// </summary>
		private readonly string _RecoveryID = Guid.NewGuid().ToString("N");
		private string _RecoveryFile;
		private bool _AutoRecovery;
		private double _Interval;

		public DataFileMgr(Action<string> write)
		{
			_Write = write;
			ReadPreferences();
		}

		public static List<string> CheckForRecovery()
		{
			// Returns every file in the recovery folder, newest write first, whichever instance
			// wrote it.
			return new DirectoryInfo(AppUtils.GetAppDataSubfolder("Recovery")).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).Select(f => f.FullName).ToList();
		}

		public static void RemoveRecoveryFile(string path)
		{
			// Only IO and access failures are logged and swallowed; any other exception
			// propagates.
			try { File.Delete(path); }
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { AppUtils.LogError("Cannot remove recovery file " + path + ": " + ex.Message); }
		}

		public string Filename { get; set; } = "";
		public bool ReadOnly { get; internal set; }
		public Image Thumbnail { get; set; }

		public void ReadPreferences()
		{
			_AutoRecovery = AppUtils.UserData.asBool("Recovery/AutoRecovery", true);
			// The interval is in minutes and defaults to 5.
			_Interval = AppUtils.UserData.asInteger("Recovery/Interval", 5);
		}

		public void WriteRecoveryFile()
		{
			// Returns early when auto-recovery is off, or when this instance's recovery file
			// exists and was written within the last _Interval minutes. With 5, a file written 3
			// minutes ago is kept and one written 6 minutes ago is replaced.
			if (!_AutoRecovery || _RecoveryFile != null && File.Exists(_RecoveryFile) && File.GetLastWriteTimeUtc(_RecoveryFile) > DateTime.UtcNow.AddMinutes(-_Interval)) return;
			// The old file is deleted first because its name follows Filename, which may have
			// changed since it was written.
			ClearRecoveryFile();
			string name = string.IsNullOrEmpty(Filename) ? "Untitled" : Path.GetFileNameWithoutExtension(Filename);
			// For "Stope12.spu" the copy is "Stope12~" plus the token plus ".suz"; with no
			// filename it starts "Untitled~".
			_RecoveryFile = Path.Combine(AppUtils.GetAppDataSubfolder("Recovery"), name + "~" + _RecoveryID + ".suz");
			_Write(_RecoveryFile);
		}

		public void CloseFile() { ClearRecoveryFile(); }

		public void ClearRecoveryFile()
		{
			if (_RecoveryFile != null) RemoveRecoveryFile(_RecoveryFile);
			_RecoveryFile = null;
		}
	}
}
