/*
 * Shows the licence agreement and the customer experience question once per user, keeping each
 * answer in the user preferences so later calls skip the dialog. Each Execute first checks its
 * preference flag. It shows its private dialog only while that flag is unset, then writes the
 * answer and saves the preferences at once.
 */
using System.Windows.Forms;
using Calnoza.WinForms;

namespace Galmevo.SHOTPlusUG.Forms
{
	public class frmEULA : AppDialogBase
	{
		private const string PREF_ACCEPTED = "General/EULAAccepted";
		private const string EULA_TEXT = "END USER LICENCE AGREEMENT\r\n\r\n"
			+ "This program is licensed, not sold. You may install and use it to design blasts for your own operations. "
			+ "You may not copy, modify, rent or distribute it except as the licence allows.\r\n\r\n"
			+ "Blast designs made with the program must be checked by a qualified person before they are used. "
			+ "The program is provided as is, without warranty of any kind; the supplier is not liable for any loss "
			+ "arising from its use.\r\n\r\n"
			+ "Features that need a licence stay locked until a valid licence is granted.\r\n\r\n"
			+ "Click Accept to agree to these terms, or Decline to close the program.";

		private frmEULA() : base("Licence agreement", 520, 360)
		{
			// The agreement fills the dialog and is read-only, so the only choices are the two
			// buttons.
			Controls.Add(new TextBox { Name = "txtAgreement", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = EULA_TEXT });
			CancelButton = AddButton("btnDecline", "Decline", DialogResult.Cancel);
			AcceptButton = AddButton("btnAccept", "Accept", DialogResult.OK);
			ActiveControl = (Control)AcceptButton;
		}

		/// <summary>
		/// Once the flag is set this returns true without showing anything. Decline, or closing the
		/// dialog, returns false and leaves the flag unset, so the agreement is shown again at the
		/// next call.
		/// </summary>
		public static bool Execute(IWin32Window owner)
		{
			if (AppUtils.UserData.asBool(PREF_ACCEPTED, false))
				return true;
			using (var dlg = new frmEULA())
				if (dlg.ShowDialog(owner) != DialogResult.OK)
					return false;
			// The flag is written only after Accept, and the preferences are saved here rather
			// than left for later code.
			AppUtils.UserData.SetValue(PREF_ACCEPTED, true);
			AppUtils.SavePreferences();
			return true;
		}
	}

	public class frmCEIP : AppDialogBase
	{
		private const string PREF_ANSWERED = "General/CEIPAnswered";
		private const string PREF_JOINED = "General/CEIPJoined";

		private frmCEIP() : base("Customer experience improvement program", 440, 150)
		{
			Controls.Add(new Label { Name = "lblQuestion", Dock = DockStyle.Fill, Padding = new Padding(10), Text = "Would you like to join the customer experience improvement program?\r\n\r\n"
				+ "Usage information (the commands you use and basic system information) is written to the program's session log. No project data is collected." });
			CancelButton = AddButton("btnNo", "No", DialogResult.No);
			AcceptButton = AddButton("btnYes", "Yes", DialogResult.Yes);
		}

		/// <summary>
		/// Any answer but Yes, including closing the dialog, is stored as not joined, and either
		/// way the question counts as answered and is not asked again. The result is always read
		/// back from the preferences, so it is the stored answer whether or not the dialog ran.
		/// </summary>
		public static bool Execute(IWin32Window owner)
		{
			var prefs = AppUtils.UserData;
			if (!prefs.asBool(PREF_ANSWERED, false))
			{
				bool joined;
				using (var dlg = new frmCEIP())
					joined = dlg.ShowDialog(owner) == DialogResult.Yes;
				prefs.SetValue(PREF_JOINED, joined);
				prefs.SetValue(PREF_ANSWERED, true);
				AppUtils.SavePreferences();
			}
			return prefs.asBool(PREF_JOINED, false);
		}
	}
}
