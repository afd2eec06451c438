/*
 * Start-up dialogs built in code on AppDialogBase: the About box, which reports whether Close
 * program was chosen; the project header editor, which hands edited fields back through ref
 * parameters together with an optional template file; and a launcher that shows the product key
 * status.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galmevo.SPUground.Classes;

namespace Galmevo.SHOTPlusUG.Forms
{
	// The program's name, version and licence state; Close program asks the program to end.
	public class frmAbout : AppDialogBase
	{
		private frmAbout() : base("About", 320, 110) { }

		public static void Execute(out bool closeApplication, IWin32Window owner)
		{
			using (var dlg = new frmAbout())
			{
				dlg.Controls.Add(new Label { Name = "lblAbout", Dock = DockStyle.Fill, Padding = new Padding(8), Text = Application.ProductName + " " + Application.ProductVersion + "\nLicence: " + Galmevo.Utils.Forms.frmProtectionDlg.Status("SPUG2PRO") });
				// Close program ends the dialog with Abort, the only result that sets
				// closeApplication; OK or the close box leave it false.
				dlg.AcceptButton = dlg.AddButton("btnOK", "OK", DialogResult.OK);
				dlg.AddButton("btnCloseProgram", "Close program", DialogResult.Abort);
				closeApplication = dlg.ShowDialog(owner) == DialogResult.Abort;
			}
		}
	}

	// The project's header; for a new project also the template it starts from ("" for none).
	public class frmEditProjectHeader : AppDialogBase
	{
		/// <summary>
		/// Order matches the ref parameters, so the field labelled Reference edits customer.
		/// </summary>
		private static readonly string[] Labels = { "Title", "Description", "Author", "Mine", "Location", "Reference", "Comment" };
		private readonly TextBox[] _Fields = new TextBox[Labels.Length];
		private readonly ComboBox _Template;
		/// <summary>
		/// Read when the dialog is built; combo index i maps to _Templates[i - 1], since index 0 is
		/// "(none)".
		/// </summary>
		private readonly string[] _Templates = SPTemplateMgr.Templates(SPTemplateMgr.FILE_EXT);

		private frmEditProjectHeader(string[] values, bool editable, bool forTemplate) : base(forTemplate ? "Save as template" : "Project header", 420, 270)
		{
			var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(6) };
			for (int i = 0; i < Labels.Length; i++)
			{
				table.Controls.Add(new Label { Text = Labels[i] + ":", AutoSize = true, Anchor = AnchorStyles.Left });
				table.Controls.Add(_Fields[i] = new TextBox { Name = "txt" + Labels[i], Text = values[i], Width = 300, ReadOnly = !editable });
			}
			// When saving as a template there is no combo and _Template stays null.
			if (!forTemplate)
			{
				table.Controls.Add(new Label { Text = "Template:", AutoSize = true, Anchor = AnchorStyles.Left });
				table.Controls.Add(_Template = new ComboBox { Name = "cboTemplate", DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 });
				_Template.Items.Add("(none)");
				_Template.Items.AddRange(_Templates.Select(Path.GetFileNameWithoutExtension).ToArray<object>());
				_Template.SelectedIndex = 0;
			}
			Controls.Add(table);
			AddOKCancel();
		}

		public static bool Execute(IWin32Window owner, ref string title, ref string description, ref string author, ref string mine, ref string location, ref string customer, ref string comment, out string templateFile, bool editable, bool forTemplate)
		{
			using (var dlg = new frmEditProjectHeader(new[] { title, description, author, mine, location, customer, comment }, editable, forTemplate))
			{
				templateFile = "";
				// A cancelled dialog leaves every ref value unchanged and templateFile empty.
				if (dlg.ShowDialog(owner) != DialogResult.OK)
					return false;
				string[] v = dlg._Fields.Select(f => f.Text).ToArray();
				title = v[0]; description = v[1]; author = v[2]; mine = v[3]; location = v[4]; customer = v[5]; comment = v[6];
				// With no combo the null-conditional comparison is false, so templateFile stays
				// "".
				if (dlg._Template?.SelectedIndex > 0)
					templateFile = dlg._Templates[dlg._Template.SelectedIndex - 1];
				return true;
			}
		}
	}

	public class frmProductKeyMgr : Form
	{
		public static void Execute(IWin32Window owner) { new Galmevo.Utils.Forms.frmProtectionDlg { ProductID = "SPUG2PRO", SearchIDs = new[] { "SPUG2PRO" }, TrialProductID = "" }.ShowStatus(); }
	}
}
