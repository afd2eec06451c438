using System;
using System.Diagnostics;
using System.IO;
using Calnoza.WinForms;

namespace Calnoza.Utils.IO
{
	// Ordered by verbosity: a message is written when its level is at or below DiagnosticLevel.
	public enum LogLevel { error, info, debug }

	// Logs/SPUG.log keeps every session; Logs/Session.log is started afresh by each run.
	public class LogFile
	{
		private static LogFile _Instance;
		private static readonly object _Sync = new object();

		public static LogFile Instance { get { lock (_Sync) return _Instance ?? (_Instance = new LogFile()); } }
		public LogLevel DiagnosticLevel { get; set; } = LogLevel.info;
		public string FileName { get { return Path.Combine(AppUtils.GetAppDataSubfolder("Logs"), "SPUG.log"); } }
		public string SessionFileName { get { return Path.Combine(AppUtils.GetAppDataSubfolder("Logs"), "Session.log"); } }

		private LogFile() { Write(SessionFileName, "Session started", false); }

		public static void Add(LogLevel level, string message)
		{
			if (level <= Instance.DiagnosticLevel) Instance.Write(Instance.FileName, level.ToString().ToUpperInvariant() + " " + message, true);
		}

		internal void AddSession(string message) { Write(SessionFileName, message, true); }

		private void Write(string file, string message, bool append)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine;
			lock (_Sync)
			{
				try { if (append) File.AppendAllText(file, line); else File.WriteAllText(file, line); }
				catch (IOException) { }
				catch (UnauthorizedAccessException) { }
			}
		}

		public void OpenFolder() { Open(Path.GetDirectoryName(FileName)); }
		public void OpenFile() { Open(FileName); }
		public void OpenSessionFile() { Open(SessionFileName); }

		// Hands the path to the desktop; when no program takes it, the path is shown instead.
		private void Open(string path)
		{
			if (!Directory.Exists(path) && !File.Exists(path)) Write(path, "Log created", true);
			try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); }
			catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException || ex is FileNotFoundException)
			{
				Add(LogLevel.error, "Cannot open " + path + ": " + ex.Message);
				MessageBoxEnh.Show(path);
			}
		}
	}
}
