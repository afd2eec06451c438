/*
 * Startup dialog that lists recent files and offers Open... and New, reporting the choice as a
 * string. Every choice goes through Finish, which records _Result and sets DialogResult so the
 * modal dialog closes. Cancel leaves _Result empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calnoza.WinForms;
using Galmevo.SHOTPlusUG.Properties;

namespace Galmevo.SHOTPlusUG.Forms
{
	public class frmProgramStartup : AppDialogBase
	{
		private readonly ListBox _RecentFiles;
		private string _Result = "";

		private frmProgramStartup() : base("Start", 480, 300)
		{
			StartPosition = FormStartPosition.CenterScreen;
			_RecentFiles = new ListBox { Name = "lstRecentFiles", Dock = DockStyle.Fill, IntegralHeight = false };
			// "Files/MainFileMRU" is stored oldest first (SaveUserPreferences); newest is shown first.
			_RecentFiles.Items.AddRange(AppUtils.UserData.asStringArray("Files/MainFileMRU").Reverse().Where(File.Exists).Distinct().ToArray());
			_RecentFiles.DoubleClick += (s, e) => OpenRecent();
			Controls.Add(_RecentFiles);
			Controls.Add(new Label { Text = "Recent files:", Dock = DockStyle.Top, Height = 22, Padding = new Padding(6, 6, 0, 0) });
			CancelButton = AddButton("btnCancel", "Cancel", DialogResult.Cancel);
			AddButton("btnOpenRecent", "Open recent", DialogResult.None).Click += (s, e) => OpenRecent();
			AddButton("btnOpen", "Open...", DialogResult.None).Click += (s, e) => OpenOther();
			AddButton("btnNew", "New", DialogResult.None).Click += (s, e) => Finish("<new>");
		}

		/// <summary>
		/// Setting DialogResult on a modal form closes it, so this must come after _Result is
		/// stored.
		/// </summary>
		private void Finish(string result)
		{
			_Result = result;
			DialogResult = DialogResult.OK;
		}

		private void OpenRecent()
		{
			// With nothing selected, nothing happens and the dialog stays open.
			if (_RecentFiles.SelectedItem is string path)
				Finish(path);
		}

		private void OpenOther()
		{
			using (var dlg = new OpenFileDialog { DefaultExt = "suz", Filter = strResources.stShotplusFilter })
			{
				// The last folder is used as the starting folder only while it still exists;
				// otherwise the file dialog chooses its own.
				string lastPath = AppUtils.UserData.asString("Files/LastFilePath", "");
				if (Directory.Exists(lastPath))
					dlg.InitialDirectory = lastPath;
				if (dlg.ShowDialog(this) == DialogResult.OK)
					Finish(dlg.FileName);
			}
		}

		// Returns "" (open nothing), "<new>" (new file) or the path of a file to open.
		public static string ExecuteDialog()
		{
			using (var dlg = new frmProgramStartup())
			{
				dlg.ShowDialog();
				return dlg._Result;
			}
		}
	}
}
