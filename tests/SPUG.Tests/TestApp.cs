using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calnoza.WinForms;
using Galmevo.SHOTPlusUG;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SPUG.Tests
{
	// Tests through the main window; a failed test's recovery copies are removed.
	public abstract class FormTests : IDisposable
	{
		public void Dispose() { Galmevo.Utils.DataFileMgr.CheckForRecovery().ForEach(File.Delete); }
		protected static Galmevo.SPUground.Classes.SPUGBlast Project(SPUGMainForm form) { return TestApp.Get<Galmevo.SPUground.Classes.SPUGBlast>(form, "_Project"); }
		protected static void Click(SPUGMainForm form, string handler) { TestApp.Call(form, handler, null, null); }

		// The test on a copy of the six-hole project; its changes are not kept.
		protected static void Opened(string name, Action<SPUGMainForm, Galmevo.SPUground.Classes.SPUGBlast> test)
		{
			using (var form = TestApp.Open(name))
			{
				test(form, Project(form));
				if (Project(form) != null) Project(form).IsDirty = false;
				form.Close();
			}
		}
	}

	// The program's own code in a temporary application-data folder.
	internal static class TestApp
	{
		private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "spug-tests-" + Guid.NewGuid().ToString("N"));

		static TestApp()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataFolder);
			Answered(true);
		}

		// A user who has answered the EULA and CEIP questions.
		public static void Answered(bool answered)
		{
			AppUtils.UserData.SetValue("General/EULAAccepted", answered);
			AppUtils.UserData.SetValue("General/CEIPAnswered", answered);
			AppUtils.UserData.SetValue("General/ShowProgramStartup", false);
		}

		public static SPUGMainForm Start(params string[] args)
		{
			AppUtils.CmdLineParams = args;
			var form = new SPUGMainForm();
			form.Show();
			Application.DoEvents();
			return form;
		}

		// A copy of tests/data/sixholes.suz opened as from the File menu.
		public static SPUGMainForm Open(string name)
		{
			var form = Start();
			Set(form, "_FileName", Data("sixholes.suz", name));
			Call(form, "OpenFile");
			return form;
		}

		public static T Get<T>(object o, string name)
		{
			FieldInfo f = o.GetType().GetField(name, Any);
			return (T)(f != null ? f.GetValue(o) : o.GetType().GetProperty(name, Any).GetValue(o));
		}

		public static void Set(object o, string name, object value) { o.GetType().GetField(name, Any).SetValue(o, value); }

		public static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethods(Any).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o, args);
		}

		// Clicks the button on the next modal dialog that shows it; returns its text.
		public static Func<string> Answer(string buttonText, Action<Form> fill = null) { return Script((buttonText, fill)); }

		// Answers modal dialogs in turn: each step fills the dialog with its button, then clicks.
		public static Func<string> Script(params (string Button, Action<Form> Fill)[] steps)
		{
			string seen = null;
			int step = 0;
			var timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Modal).Reverse().ToList())
				{
					Control button = All(f).FirstOrDefault(c => c is Button && c.Text.Replace("&", "") == steps[step].Button);
					if (button == null) continue;
					steps[step].Fill?.Invoke(f);
					seen = string.Join(" ", All(f).Where(c => c is Label || c is TextBoxBase).Select(c => c.Text));
					if (++step == steps.Length) timer.Stop();
					f.BeginInvoke(new Action(((Button)button).PerformClick));
					return;
				}
			};
			timer.Start();
			return () => seen;
		}

		public static T Find<T>(Form form, string name) where T : Control { return (T)form.Controls.Find(name, true)[0]; }

		// Fills the file name of a file dialog (its editable combo box).
		public static void FileName(Form dialog, string path) { All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path; }

		// A copy of a file of tests/data in the temporary folder.
		public static string Data(string name, string copyName = null)
		{
			string path = Path.Combine(Directory.CreateDirectory(DataFolder).FullName, copyName ?? name);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), path, true);
			return path;
		}

		private static System.Collections.Generic.IEnumerable<Control> All(Control c)
		{
			return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
		}
	}
}
