/*
 * Two dialogs built on AppDialogBase. One reports the activation status of a set of product IDs
 * and sends a typed key to the licence server. The other lists the resource strings that the
 * current UI culture's resources lack for each open form. The activation dialog's caller sets
 * ProductID, SearchIDs and TrialProductID, then calls ShowStatus. ShowStatus fills the status
 * label, and opens the dialog modally if it is not already visible.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Calnoza.WinForms;
using Galmevo.SHOTPlusUG.Forms;

namespace Galmevo.Utils.Forms
{
	// The products' activation status, and a product key for the licence server to check.
	public class frmProtectionDlg : AppDialogBase
	{
		private readonly TextBox _Key = new TextBox { Name = "txtKey", Dock = DockStyle.Top };
		private readonly Label _Status = new Label { Name = "lblStatus", Dock = DockStyle.Top, Height = 40 };

		public frmProtectionDlg() : base("Product activation", 320, 100)
		{
			Controls.Add(_Key);
			Controls.Add(_Status);
			CancelButton = AddButton("btnClose", "Close", DialogResult.Cancel);
			// DialogResult.None keeps the dialog open after Activate so the refreshed status can
			// be read. The key is trimmed of surrounding spaces before it is sent under ProductID.
			AddButton("btnActivate", "Activate", DialogResult.None).Click += (s, e) =>
			{
				bool activated = Licensing.LicenceServer.ActivateKey(ProductID, _Key.Text.Trim());
				MessageBoxEnh.Show(activated ? "The product is activated." : "The product key was refused.");
				ShowStatus();
			};
		}

		public string ProductID { get; set; }
		public string[] SearchIDs { get; set; } = new string[0];
		public string TrialProductID { get; set; }

		// A product is licensed only when the licence server grants it, which here it never does.
		public static string Status(string productId) { return Licensing.LicenceServer.RequestLicence(productId, System.Environment.UserName, System.Environment.MachineName) ? "licensed" : "not licensed"; }

		public void ShowStatus()
		{
			// Each search ID gets its own line, and a trial line follows only when TrialProductID
			// is set. With no search IDs and no trial, the label is empty. Each line asks the
			// server again through Status.
			_Status.Text = string.Join("\n", SearchIDs.Select(id => id + ": " + Status(id))) + (string.IsNullOrEmpty(TrialProductID) ? "" : "\nTrial " + TrialProductID + ": " + Status(TrialProductID));
			// When this runs from the Activate handler, the dialog is already open, so it only
			// refreshes the label.
			if (!Visible) ShowDialog();
		}
	}

	// The texts of the open forms that the current language does not translate (none for English, the program's own).
	public class frmTranslationCheck : AppDialogBase
	{
		private frmTranslationCheck() : base("Check forms translation", 420, 300) { }

		public static void Execute(IWin32Window owner)
		{
			CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
			var missing = new List<string>();
			if (culture.TwoLetterISOLanguageName != "en")
				foreach (Form f in Application.OpenForms)
				{
					var resources = new ComponentResourceManager(f.GetType());
					// The invariant set holds the form's own texts. Passing false for tryParents
					// stops the culture set from falling back to them, so a key absent from the
					// culture's own resources counts as missing.
					ResourceSet own = resources.GetResourceSet(CultureInfo.InvariantCulture, true, false), translated = resources.GetResourceSet(culture, true, false);
					// Only string values are checked, and each entry reads "form caption: resource
					// key". If the culture has no set, every string counts as missing. A form with
					// no invariant set adds nothing.
					missing.AddRange(own?.Cast<System.Collections.DictionaryEntry>().Where(e => e.Value is string && translated?.GetString((string)e.Key) == null).Select(e => f.Text + ": " + e.Key) ?? new string[0]);
				}
			using (var dlg = new frmTranslationCheck())
			{
				var list = new ListBox { Name = "lstMissing", Dock = DockStyle.Fill };
				list.Items.AddRange(missing.ToArray<object>());
				dlg.Controls.Add(list);
				dlg.CancelButton = dlg.AddButton("btnClose", "Close", DialogResult.Cancel);
				dlg.ShowDialog(owner);
			}
		}
	}
}
