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
	}
}
