// Stand-in for the DevExpress WinForms controls (not served by any registry): dock manager and captioned dock panels on plain Panels.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DevExpress.XtraBars.Docking
{
	// Float and the sides have the numbers of DockStyle (None, Top, Bottom, Left, Right, Fill).
	public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }
	public enum DockVisibility { Visible, Hidden, AutoHide }
	public delegate void VisibilityChangedEventHandler(object sender, VisibilityChangedEventArgs e);
	public class VisibilityChangedEventArgs : EventArgs { }

	public class DockManager : Component
	{
		private Form _Form;
		private readonly List<DockPanel> _Panels = new List<DockPanel>();

		public DockManager(IContainer c) { c?.Add(this); }

		// Panels are placed again when the form's handle is made (z-order: inside the bars, outside the rest) and when it is shown (floats).
		public Form Form
		{
			get => _Form;
			set
			{
				_Form = value;
				if (value == null) return;
				EventHandler a = (s, e) => _Panels.ForEach(p => p.Apply());
				value.HandleCreated += a;
				value.Shown += a;
				a(null, null);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) _Panels.ForEach(p => p.Dispose());
			base.Dispose(disposing);
		}

		public DockPanel AddPanel(DockingStyle dock, string caption)
		{
			DockPanel p = new DockPanel(this) { Text = caption };
			_Panels.Add(p);
			p.Dock = dock;
			return p;
		}

		public void SaveLayoutToStream(Stream stream)
		{
			new XDocument(new XElement("DockLayout", _Panels.Select(p => new XElement("Panel", new XAttribute("Name", p.Name),
				new XAttribute("Visibility", p.Visibility), new XAttribute("Dock", p.Dock), new XAttribute("Width", p.Width), new XAttribute("Height", p.Height))))).Save(stream);
		}

		public void RestoreLayoutFromStream(Stream stream)
		{
			foreach (XElement e in XDocument.Load(stream).Root.Elements("Panel"))
				foreach (DockPanel p in _Panels.Where(x => x.Name == (string)e.Attribute("Name")))
				{
					p.Dock = (DockingStyle)Enum.Parse(typeof(DockingStyle), (string)e.Attribute("Dock"));
					p.Size = new Size((int)e.Attribute("Width"), (int)e.Attribute("Height"));
					p.Visibility = (DockVisibility)Enum.Parse(typeof(DockVisibility), (string)e.Attribute("Visibility"));
				}
		}
	}

	// A captioned panel; added controls fill the space below the caption. Float puts it in a small tool window owned by the form.
	public class DockPanel : Panel
	{
		private readonly DockManager _Manager;
		private readonly Label _Caption;
		private DockingStyle _Dock = DockingStyle.Left;
		private DockVisibility _Visibility = DockVisibility.Visible;
		private Size _FloatSize;
		private Form _Float;

		internal DockPanel(DockManager manager)
		{
			_Manager = manager;
			_Caption = new Label { Dock = DockStyle.Top, Height = 20, TextAlign = ContentAlignment.MiddleLeft, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText };
			Label close = new Label { Text = "×", Dock = DockStyle.Right, Width = 18, TextAlign = ContentAlignment.MiddleCenter };
			close.Click += (s, e) => Visibility = DockVisibility.Hidden;
			_Caption.Controls.Add(close);
			Controls.Add(_Caption);
		}

		public Size OriginalSize { get; set; }
		public event VisibilityChangedEventHandler VisibilityChanged;

		public Size FloatSize
		{
			get => _FloatSize;
			set { _FloatSize = value; if (_Float != null) _Float.ClientSize = value; }
		}

		public new DockingStyle Dock { get => _Dock; set { _Dock = value; Apply(); } }

		public DockVisibility Visibility
		{
			get => _Visibility;
			set
			{
				if (_Visibility == value) return;
				_Visibility = value;
				Apply();
				VisibilityChanged?.Invoke(this, new VisibilityChangedEventArgs());
			}
		}

		protected override void Dispose(bool disposing)
		{
			Form f = _Float;
			_Float = null;
			if (disposing) f?.Dispose();
			base.Dispose(disposing);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			_Caption.Text = Text;
			if (_Float != null) _Float.Text = Text;
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			if (e.Control == _Caption) return;
			e.Control.Dock = DockStyle.Fill;
			e.Control.BringToFront();
		}

		internal void Apply()
		{
			Form f = _Manager.Form;
			if (f == null) return;
			// AutoHide counts as shown in this stub, so the panel stays fully open; in DevExpress
			// an auto-hidden panel collapses to a tab on the form's edge and slides out when
			// pointed at.
			bool show = _Visibility != DockVisibility.Hidden;
			if (_Dock == DockingStyle.Float)
			{
				if (_Float == null)
				{
					_Float = new Form { FormBorderStyle = FormBorderStyle.SizableToolWindow, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, Text = Text };
					_Float.FormClosing += (s, e) => { if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; Visibility = DockVisibility.Hidden; } };
				}
				_Float.ClientSize = _FloatSize.IsEmpty ? Size : _FloatSize;
				Parent = _Float;
				base.Dock = DockStyle.Fill;
				Visible = true;
				if (!show) _Float.Hide();
				else if (f.Visible && !_Float.Visible)
				{
					if (_Float.Owner == null) { _Float.Owner = f; _Float.Location = f.PointToScreen(new Point(40, 80)); }
					_Float.Show();
				}
				return;
			}
			_Float?.Hide();
			base.Dock = (DockStyle)_Dock;
			Visible = show;
			if (Parent != f) f.Controls.Add(this);
			Control.ControlCollection c = f.Controls;
			c.SetChildIndex(this, c.Count - 1);
			int i = c.Count - 1;
			while (i > 0 && (c[i - 1] is ToolStrip || c[i - 1] is BarArea)) i--;
			c.SetChildIndex(this, i);
		}
	}
}
