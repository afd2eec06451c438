using System.Drawing;
using System.Windows.Forms;

namespace Galmevo.SHOTPlusUG.Forms
{
	// Base of the small start-up dialogs built in code: fixed size, a button row at the bottom.
	public class AppDialogBase : Form
	{
		private FlowLayoutPanel _Buttons;

		protected AppDialogBase(string caption, int width, int height)
		{
			Text = caption;
			ClientSize = new Size(width, height);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
		}

		// Add the body controls first: the button row docks below whatever is already there.
		protected Button AddButton(string name, string text, DialogResult result)
		{
			if (_Buttons == null)
			{
				_Buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 38, Padding = new Padding(6) };
				Controls.Add(_Buttons);
			}
			var button = new Button { Name = name, Text = text, DialogResult = result, AutoSize = true };
			_Buttons.Controls.Add(button);
			return button;
		}

		// The OK and Cancel buttons (Enter and Escape).
		protected void AddOKCancel()
		{
			CancelButton = AddButton("btnCancel", "Cancel", DialogResult.Cancel);
			AcceptButton = AddButton("btnOK", "OK", DialogResult.OK);
		}

		// Asks for one line of text; null when cancelled.
		public static string Prompt(IWin32Window owner, string caption, string value)
		{
			using (var dlg = new AppDialogBase(caption, 300, 70))
			{
				var text = new TextBox { Name = "txtValue", Text = value, Dock = DockStyle.Top };
				dlg.Controls.Add(text);
				dlg.AddOKCancel();
				return dlg.ShowDialog(owner) == DialogResult.OK ? text.Text : null;
			}
		}
	}

	// A property dialog: a PropertyGrid over the real objects (shown greyed when read-only).
	public class frmPropertyGrid : AppDialogBase
	{
		private frmPropertyGrid(string caption) : base(caption, 380, 420) { FormBorderStyle = FormBorderStyle.Sizable; }

		public static bool Execute(IWin32Window owner, string caption, object[] objects, bool readOnly)
		{
			using (var dlg = new frmPropertyGrid(caption))
			{
				dlg.Controls.Add(new PropertyGrid { Name = "grid", Dock = DockStyle.Fill, SelectedObjects = objects, Enabled = !readOnly, ToolbarVisible = false });
				dlg.AddOKCancel();
				return dlg.ShowDialog(owner) == DialogResult.OK;
			}
		}
	}
}
