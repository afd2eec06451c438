/*
 * Builds message dialogs: two pass-throughs to MessageBox, and a box assembled at run time from
 * MessageBoxEnhButton descriptions that returns the chosen button's Result. TaskbarNotifier is a
 * borderless top-most form that paints a title, content and an optional close cross in set
 * rectangles, and hides itself when its timer runs out. Its Show sizes the form from those
 * rectangles, so they must be set before Show is called.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calnoza.WinForms
{
	public static class MessageBoxEnh
	{
		public static DialogResult Show(string text) { return MessageBox.Show(text, Application.ProductName); }
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) { return MessageBox.Show(text, caption, buttons, icon); }

		// A box with the given buttons; returns the Result of the one chosen (Esc or the close box choose the cancel button; without one a button must be clicked).
		public static int Show(IWin32Window owner, string text, string caption, string details, MessageBoxIcon icon, params MessageBoxEnhButton[] buttons)
		{
			// GrowAndShrink fits the form to its table; the using block disposes the form and its
			// controls once the dialog closes.
			using (Form f = new Form { Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(10), StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent })
			{
				TableLayoutPanel table = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, RowCount = 2, Dock = DockStyle.Fill };
				// Icons other than these four kinds leave the picture cell empty; the message
				// still sits in column 1.
				Icon ic = icon == MessageBoxIcon.Error ? SystemIcons.Error : icon == MessageBoxIcon.Warning ? SystemIcons.Warning : icon == MessageBoxIcon.Question ? SystemIcons.Question : icon == MessageBoxIcon.Information ? SystemIcons.Information : null;
				if (ic != null) table.Controls.Add(new PictureBox { Image = ic.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(0, 0, 10, 10) }, 0, 0);
				// Details follow after a blank line; the 480 px maximum width makes long text
				// wrap, and height 0 leaves the height unlimited.
				table.Controls.Add(new Label { Text = string.IsNullOrEmpty(details) ? text : text + "\n\n" + details, AutoSize = true, MaximumSize = new Size(480, 0), Margin = new Padding(0, 0, 0, 15) }, 1, 0);
				FlowLayoutPanel flow = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right, WrapContents = false };
				// The button row takes row 1 across both columns and keeps to the right.
				table.Controls.Add(flow, 0, 1);
				table.SetColumnSpan(flow, 2);
				f.Controls.Add(table);
				ToolTip tips = new ToolTip();
				// Stays null until a button is clicked or the cancel button's result is taken on
				// closing.
				int? result = null;
				MessageBoxEnhButton cancel = null;
				foreach (MessageBoxEnhButton b in buttons)
				{
					Button btn = new Button { Text = b.Text, AutoSize = true };
					// Each foreach iteration has its own b, so each handler returns its own
					// button's Result.
					btn.Click += (s, e) => { result = b.Result; f.Close(); };
					if (!string.IsNullOrEmpty(b.Hint)) tips.SetToolTip(btn, b.Hint);
					// When several buttons are flagged, the last one wins.
					if (b.IsDefault) f.AcceptButton = btn;
					if (b.IsCancel) { f.CancelButton = btn; cancel = b; }
					flow.Controls.Add(btn);
				}
				// Without a cancel button the title bar has no close box.
				f.ControlBox = cancel != null;
				// A close that no click preceded, such as Alt+F4, is refused while result is still
				// null.
				f.FormClosing += (s, e) => { if (result == null && cancel != null) result = cancel.Result; e.Cancel = result == null; };
				// Focus moves only once the form is shown, since a hidden control cannot take it.
				if (f.AcceptButton != null) f.Shown += (s, e) => ((Control)f.AcceptButton).Focus();
				f.ShowDialog(owner);
				// The ToolTip is not owned by the form, so it is disposed here.
				tips.Dispose();
				// The FormClosing handler lets the dialog close only with result set.
				return result.Value;
			}
		}
	}

	public class MessageBoxEnhButton
	{
		public string Text { get; }
		public int Result { get; }
		public string Hint { get; }
		public bool IsDefault { get; }
		public bool IsCancel { get; }
		public MessageBoxEnhButton(string text, int result, string hint, bool isDefault, bool isCancel) { Text = text; Result = result; Hint = hint; IsDefault = isDefault; IsCancel = isCancel; }
	}

	// A small borderless "toaster" that appears with its lower right corner at the given point and hides itself.
	public class TaskbarNotifier : Form
	{
		/// <summary>
		/// A Windows Forms timer, so Tick runs on the UI thread and may hide the form directly.
		/// </summary>
		private readonly Timer _Timer = new Timer();
		/// <summary>
		/// Layout in client pixels; the close area stays empty until SetCloseBitmap sets it.
		/// </summary>
		private Rectangle _TitleRect = new Rectangle(60, 8, 250, 24), _ContentRect = new Rectangle(60, 36, 250, 60), _CloseRect = Rectangle.Empty;
		private string _Title = "", _Content = "";
		private bool _CloseClickable;

		public TaskbarNotifier()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			TopMost = true;
			StartPosition = FormStartPosition.Manual;
			BackColor = Color.FromArgb(255, 255, 225);
			DoubleBuffered = true;
			_Timer.Tick += (s, e) => { _Timer.Stop(); Hide(); };
		}

		/// <summary>
		/// Showing the notifier does not take focus from the active window.
		/// </summary>
		protected override bool ShowWithoutActivation { get { return true; } }
		public Rectangle TitleRectangle { set { _TitleRect = value; } }
		public Rectangle ContentRectangle { set { _ContentRect = value; } }
		public bool CloseClickable { set { _CloseClickable = value; } }
		public void SetBackgroundBitmap(Color transparencyColor) { TransparencyKey = transparencyColor; }
		public void SetCloseBitmap(Color transparencyColor, Point position) { _CloseRect = new Rectangle(position, new Size(14, 14)); }

		public void Show(string title, string content, int timeToShow, int timeToStay, int timeToHide, Point position)
		{
			_Title = title ?? "";
			_Content = content ?? "";
			// The form spans all layout rectangles plus 10 px right and bottom; with the defaults
			// the union reaches (310, 96), giving 320 by 106.
			Rectangle all = Rectangle.Union(Rectangle.Union(_TitleRect, _ContentRect), _CloseRect.IsEmpty ? _TitleRect : _CloseRect);
			Size = new Size(all.Right + 10, all.Bottom + 10);
			Rectangle screen = Screen.FromPoint(position).WorkingArea;
			// The point is clamped into the working area and taken as the lower right corner, e.g.
			// X 1920 on a 1920 px wide screen with Width 320 gives Left 1600, while X 100 gives 0
			// rather than -220.
			Location = new Point(Math.Max(screen.Left, Math.Min(position.X, screen.Right) - Width), Math.Max(screen.Top, Math.Min(position.Y, screen.Bottom) - Height));
			Invalidate();
			Show();
			// A second Show while visible restarts the countdown; the three durations run as one
			// interval, after which the form hides at once, e.g. 500 + 3000 + 500 shows it for
			// 4000 ms.
			_Timer.Stop();
			_Timer.Interval = Math.Max(1, timeToShow + timeToStay + timeToHide);
			_Timer.Start();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
			// The icon is drawn only when the content area leaves at least 48 px on its left.
			if (_ContentRect.Left >= 48) g.DrawIcon(SystemIcons.Information, 16, _TitleRect.Top);
			using (Font bold = new Font(Font, FontStyle.Bold)) TextRenderer.DrawText(g, _Title, bold, _TitleRect, Color.Black, TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
			TextRenderer.DrawText(g, _Content, Font, _ContentRect, Color.Black, TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
			if (_CloseClickable && !_CloseRect.IsEmpty) { g.DrawLine(Pens.DimGray, _CloseRect.Left + 3, _CloseRect.Top + 3, _CloseRect.Right - 3, _CloseRect.Bottom - 3); g.DrawLine(Pens.DimGray, _CloseRect.Right - 3, _CloseRect.Top + 3, _CloseRect.Left + 3, _CloseRect.Bottom - 3); }
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			// A click in the close area ends the display before the timer does.
			if (_CloseClickable && _CloseRect.Contains(e.Location)) { _Timer.Stop(); Hide(); }
		}

		protected override void Dispose(bool disposing) { if (disposing) _Timer.Dispose(); base.Dispose(disposing); }
	}
}
