// Stand-in for the DevExpress WinForms controls (not served by any registry): form, message box and editors on plain WinForms controls.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	public class XtraForm : Form { }

	public class SimpleButton : Button { }

	public static class XtraMessageBox
	{
		/// <summary>
		/// Opens a plain WinForms message box, unlike DevExpress, whose XtraMessageBox draws its
		/// own skinned form.
		/// </summary>
		public static DialogResult Show(string text) => MessageBox.Show(text);
		public static DialogResult Show(string text, string caption) => MessageBox.Show(text, caption);
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(text, caption, buttons);
		public static DialogResult Show(IWin32Window owner, string text) => MessageBox.Show(owner, text);
		public static DialogResult Show(IWin32Window owner, string text, string caption) => MessageBox.Show(owner, text, caption);
	}

	public class BaseEdit : Control
	{
		public event EventHandler EditValueChanged;
		protected void OnEditValueChanged() => EditValueChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// In this stub the control holds no editor, so it shows nothing and never raises
	/// EditValueChanged; the DevExpress FontEdit is a drop-down list of the installed fonts.
	/// </summary>
	public class FontEdit : BaseEdit
	{
		public RepositoryItemFontEdit Properties { get; } = new RepositoryItemFontEdit();
	}

	// A NumericUpDown; its step and decimal places follow Properties.Increment.
	public class SpinEdit : BaseEdit
	{
		private readonly NumericUpDown _Num = new NumericUpDown { Dock = DockStyle.Fill, Minimum = -1000000000M, Maximum = 1000000000M };

		public SpinEdit()
		{
			Properties.Changed = () =>
			{
				_Num.Increment = Properties.Increment;
				_Num.DecimalPlaces = (decimal.GetBits(Properties.Increment)[3] >> 16) & 255;
			};
			_Num.ValueChanged += (s, e) => OnEditValueChanged();
			Controls.Add(_Num);
		}

		public RepositoryItemSpinEdit Properties { get; } = new RepositoryItemSpinEdit();
		public decimal Value { get => _Num.Value; set => _Num.Value = value; }
	}

	// One radio button per item of Properties.Items.
	public class RadioGroup : BaseEdit
	{
		private int _Index = -1;

		public RadioGroup() { Properties.Items.Changed = Build; }
		public RepositoryItemRadioGroup Properties { get; } = new RepositoryItemRadioGroup();
		public event EventHandler SelectedIndexChanged;

		public int SelectedIndex
		{
			get => _Index;
			set
			{
				if (value == _Index) return;
				_Index = value;
				for (int i = 0; i < Controls.Count; i++) ((RadioButton)Controls[i]).Checked = i == value;
				SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
				OnEditValueChanged();
			}
		}

		private void Build()
		{
			Controls.Clear();
			for (int i = 0; i < Properties.Items.Count; i++)
			{
				int n = i;
				RadioButton b = new RadioButton { Text = Properties.Items[i].Description, AutoSize = true, Location = new Point(4, 2 + 22 * i), Checked = i == _Index };
				b.CheckedChanged += (s, e) => { if (b.Checked) SelectedIndex = n; };
				Controls.Add(b);
			}
		}
	}
}

namespace DevExpress.XtraEditors.Controls
{
	public class RadioGroupItem
	{
		public RadioGroupItem(object value, string description) { Value = value; Description = description; }
		public object Value { get; set; }
		public string Description { get; set; }
	}

	public class RadioGroupItemCollection : Collection<RadioGroupItem>
	{
		internal Action Changed;
		protected override void InsertItem(int index, RadioGroupItem item) { base.InsertItem(index, item); Changed?.Invoke(); }
		protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(); }
	}

	public class ComboBoxItemCollection : CollectionBase
	{
		internal event Action Changed;
		public int Add(object item) => List.Add(item);
		protected override void OnInsertComplete(int index, object value) => Changed?.Invoke();
		protected override void OnRemoveComplete(int index, object value) => Changed?.Invoke();
		protected override void OnClearComplete() => Changed?.Invoke();
	}
}

namespace DevExpress.XtraEditors.Repository
{
	public class RepositoryItem : Component, ISupportInitialize
	{
		public static int EditValueChangedFiringDelay { get; set; }
		/// <summary>
		/// Both do nothing in this stub, whereas DevExpress suspends updates of the item between
		/// them and applies them at EndInit.
		/// </summary>
		public void BeginInit() { }
		public void EndInit() { }
	}

	public class RepositoryItemComboBox : RepositoryItem
	{
		public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
	}

	public class RepositoryItemSpinEdit : RepositoryItem
	{
		private decimal _Increment = 1M;
		internal Action Changed;
		public decimal Increment { get => _Increment; set { _Increment = value; Changed?.Invoke(); } }
	}

	public class RepositoryItemFontEdit : RepositoryItem { }

	public class RepositoryItemRadioGroup : RepositoryItem
	{
		public RadioGroupItemCollection Items { get; } = new RadioGroupItemCollection();
	}
}
