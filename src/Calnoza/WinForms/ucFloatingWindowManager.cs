using System.Windows.Forms;

namespace Calnoza.WinForms
{
	// Lists the open floating windows (every open, non-modal form but the one hosting the panel); activating an item brings its window forward.
	public class ucFloatingWindowManager : UserControl
	{
		private readonly ListView _List = new ListView { Dock = DockStyle.Fill, View = View.List, MultiSelect = false };

		public ucFloatingWindowManager()
		{
			Controls.Add(_List);
			_List.ItemActivate += (s, e) => (_List.FocusedItem?.Tag as Form)?.Activate();
		}

		public void DataUpdated()
		{
			_List.BeginUpdate();
			_List.Items.Clear();
			foreach (Form f in Application.OpenForms)
				if (f != FindForm() && !f.Modal && f.Visible)
					_List.Items.Add(new ListViewItem(f.Text) { Tag = f });
			_List.EndUpdate();
		}
	}
}
