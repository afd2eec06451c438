/*
 * A 3D view control that draws a blast project with OpenTK immediate-mode OpenGL, together with
 * its camera state and grid helper. When its handle is created it builds a GL context for that
 * window (Windows or, under Mono, X11); if that fails it falls back to clearing with GDI. Each
 * paint first loads the camera from EVOpenGLControlState and draws the grid, axes, view objects
 * and current tool in world coordinates. It then switches to pixel coordinates for the queued
 * labels and the AfterRender legends before swapping buffers. View changes push the old camera
 * onto a stack that UndoZoom pops.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Calnoza.WinForms;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Entities;
using Galmevo.Utils;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Platform;

namespace Galmevo.EVLibrary
{
	public enum EVGridDimension { Dim2d, Dim3d }
	public enum EVGridMode { WOrigin, WRingView }
	public enum ZoomMode { None, AllDirections }

	// A view of a project: AttachView hands it the project (null when released), RefreshViews and Invalidate reach it.
	public interface IDataViewer
	{
		SPUGBlast DataOwner { set; }
		void RefreshView();
		void Update(SPInvalidationSet flags);
	}
	public interface ITextureProvider { }
	public interface ILayer { int ID { get; } string Name { get; } bool Visible { get; set; } }
	public interface IEditView { void ZoomAll(); void ZoomIn(); void ZoomOut(); void UndoZoom(); }

	public class EVGrid
	{
		private readonly Control _Owner;
		private EVGridDimension _GridDimension;

		public EVGrid(Control owner) { _Owner = owner; }

		/// <summary>
		/// Setting the dimension repaints the owner, because the grid is drawn from it on every
		/// paint.
		/// </summary>
		public EVGridDimension GridDimension { get { return _GridDimension; } set { _GridDimension = value; _Owner.Invalidate(); } }

		// The power of ten that puts about five to fifty lines across a view of the given height.
		public static float Spacing(float viewSize) { return (float)Math.Pow(10, Math.Floor(Math.Log10(Math.Max(viewSize, 1e-3f) / 5))); }
	}

	// Camera of a view: centre, eye line, up, height in world units, projection and clip planes.
	public class EVOpenGLControlState
	{
		/// <summary>
		/// The default offset of both clip planes from the centre, far enough that nothing is
		/// clipped.
		/// </summary>
		public const float FarClip = 1e5f;
		public static readonly float FieldOfView = MathHelper.PiOver4;

		public Vector3 WorldCentre { get; set; }
		public Vector3 EyeLine { get; set; } = -Vector3.UnitZ;
		public Vector3 Up { get; set; } = Vector3.UnitY;
		public float ViewSize { get; set; } = 100f;
		public bool Perspective { get; set; }
		public float ClipFront { get; set; } = -FarClip;
		public float ClipBack { get; set; } = FarClip;

		/// <summary>
		/// In perspective the eye sits where the 45° vertical field of view spans exactly ViewSize
		/// at the centre: for a size of 100 that is 50 / tan(22.5°) ≈ 120.7. Orthographic mode uses
		/// ViewSize, which only places the near and far planes.
		/// </summary>
		public float EyeDistance { get { return Perspective ? ViewSize / 2 / (float)Math.Tan(FieldOfView / 2) : ViewSize; } }
		/// <summary>
		/// The eye sits EyeDistance back from WorldCentre, against the eye line, looking at the
		/// centre.
		/// </summary>
		public Matrix4 ViewMatrix { get { return Matrix4.LookAt(WorldCentre - EyeLine.Normalized() * EyeDistance, WorldCentre, Up); } }

		public Matrix4 ProjectionMatrix(float aspect)
		{
			// The clip planes are offsets from the centre along the eye line, so adding the eye
			// distance turns them into near and far distances from the eye. Orthographic
			// projection accepts a negative near plane, so the ±1e5 defaults keep everything.
			float d = EyeDistance, n = d + ClipFront, f = d + ClipBack, h = ViewSize / 2;
			if (!Perspective)
				return Matrix4.CreateOrthographicOffCenter(-h * aspect, h * aspect, -h, h, n, f);
			// Perspective needs a positive near plane, so it is kept at no less than a hundredth
			// of the eye distance, and the far plane at no less than twice the near one. The
			// default ClipFront of -1e5 therefore becomes d/100.
			n = Math.Max(n, d / 100);
			return Matrix4.CreatePerspectiveFieldOfView(FieldOfView, aspect, n, Math.Max(f, n * 2));
		}

		/// <summary>
		/// Copies every field, so a state taken from the zoom stack restores the camera completely;
		/// Clone is built on this.
		/// </summary>
		public void AssignData(EVOpenGLControlState s)
		{
			WorldCentre = s.WorldCentre; EyeLine = s.EyeLine; Up = s.Up; ViewSize = s.ViewSize;
			Perspective = s.Perspective; ClipFront = s.ClipFront; ClipBack = s.ClipBack;
		}

		public EVOpenGLControlState Clone() { var c = new EVOpenGLControlState(); c.AssignData(this); return c; }
	}

	// The 3D view, with its own OpenTK context on its handle (or a GDI background without one).
	public class EVOpenGLControl : UserControl, IEditView, IDataViewer
	{
		/// <summary>
		/// Null means there is no OpenGL: painting then only clears with GDI and Capture returns a
		/// plain background.
		/// </summary>
		private IGraphicsContext _Context;
		private IWindowInfo _WindowInfo;
		private readonly EVOpenGLControlState _State = new EVOpenGLControlState();
		/// <summary>
		/// Earlier camera states, each pushed before a view change and popped by UndoZoom;
		/// ResetView empties it.
		/// </summary>
		private readonly Stack<EVOpenGLControlState> _ZoomStack = new Stack<EVOpenGLControlState>();
		private readonly List<object> _ViewObjects = new List<object>();
		/// <summary>
		/// _Painted is set by DoPaint so OnPaint can tell whether a Paint handler has already
		/// drawn.
		/// </summary>
		private bool _BlackBackground = true, _ShowGrid, _ShowAxes, _Painted;
		private float _MinimumZoomSize, _FontSize = 10f;
		private EVGridMode _GridMode;
		private Vector3 _MouseRef;
		private object _FocussedObject;
		private ToolManager _ToolManager;
		private SPUGBlast _Owner;
		/// <summary>
		/// Labels queued during a paint (text, world point, colour, pixel shift with angle), drawn
		/// and cleared at the end of that paint.
		/// </summary>
		private readonly List<Tuple<string, Vector3, Color, Vector3>> _Labels = new List<Tuple<string, Vector3, Color, Vector3>>();
		/// <summary>
		/// A GL texture id and pixel size for each combination of text, colour and font size.
		/// </summary>
		private readonly Dictionary<string, Tuple<int, Size>> _Textures = new Dictionary<string, Tuple<int, Size>>();
		/// <summary>
		/// The pixel row for the next legend, reset to 6 before AfterRender on each paint.
		/// </summary>
		private int _LegendTop;

		public EVOpenGLControl()
		{
			// Opaque and AllPaintingInWmPaint stop WinForms from erasing the background, so no GDI
			// clear flickers over the GL frame.
			SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			GridObject = new EVGrid(this);
		}

		public event EventHandler AfterRender;

		public IGraphicsContext Context { get { return _Context; } }
		public EVGrid GridObject { get; }
		public EVOpenGLControlState Viewport { get { return _State; } }
		/// <summary>
		/// The state UndoZoom would restore, or null when the stack is empty.
		/// </summary>
		public EVOpenGLControlState LastViewState { get { return _ZoomStack.Count > 0 ? _ZoomStack.Peek() : null; } }
		public ICollection<object> ViewObjects { get { return _ViewObjects; } }
		public float MinimumZoomSize { set { _MinimumZoomSize = value; } }
		public bool BlackBackground { get { return _BlackBackground; } set { _BlackBackground = value; Invalidate(); } }
		public bool ShowGrid { get { return _ShowGrid; } set { _ShowGrid = value; Invalidate(); } }
		public bool ShowAxes { set { _ShowAxes = value; Invalidate(); } }
		public bool Perspective { set { _State.Perspective = value; Invalidate(); } }
		public bool ReverseDrawOrder { get; set; }
		public bool SnapToGrid { get; set; }
		public EVGridMode GridMode { set { _GridMode = value; Invalidate(); } }
		public ZoomMode Zoomable { get; set; }
		public object FocussedObject { set { _FocussedObject = value; Invalidate(); } }
		public ITextureProvider TextureProvider { get; set; }
		public string UniqueID { get; set; }
		public ToolManager ToolManager { set { _ToolManager = value; } }
		/// <summary>
		/// Setting the project rebuilds the view objects at once.
		/// </summary>
		public SPUGBlast DataOwner { set { _Owner = value; RefreshView(); } }

		private Color BackgroundColour { get { return _BlackBackground ? Color.Black : Color.White; } }

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			try
			{
				// The Mono.Runtime type exists only under Mono. There the X11 display, screen and
				// root window are read by reflection from Mono's WinForms driver, because OpenTK
				// needs them to bind the context.
				if (Type.GetType("Mono.Runtime") == null)
					_WindowInfo = OpenTK.Platform.Utilities.CreateWindowsWindowInfo(Handle);
				else
				{
					Type x11 = Type.GetType("System.Windows.Forms.XplatUIX11, System.Windows.Forms", true);
					Func<string, object> f = n => x11.GetField(n, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(null);
					_WindowInfo = OpenTK.Platform.Utilities.CreateX11WindowInfo((IntPtr)f("DisplayHandle"), (int)f("ScreenNo"), Handle, (IntPtr)f("RootWindow"), IntPtr.Zero);
				}
				// The context is made current before LoadAll loads the GL entry points for it. A
				// failure at any step is logged and leaves the control in its GDI fallback.
				_Context = new GraphicsContext(GraphicsMode.Default, _WindowInfo);
				_Context.MakeCurrent(_WindowInfo);
				((IGraphicsContextInternal)_Context).LoadAll();
			}
			catch (Exception ex)
			{
				_Context = null;
				AppUtils.LogError("No OpenGL context for the 3D view: " + ex.Message);
			}
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			// The context belongs to this handle, so it is released with it; a recreated handle
			// builds a new context in OnHandleCreated.
			_Context?.Dispose();
			_Context = null;
			base.OnHandleDestroyed(e);
		}

		/// <summary>
		/// Right is the screen's rightward direction in world space. ScreenUp is the upward
		/// direction made perpendicular to both Right and the eye line, even when Up is not.
		/// </summary>
		private Vector3 Right { get { return Vector3.Cross(_State.EyeLine, _State.Up).Normalized(); } }
		private Vector3 ScreenUp { get { return Vector3.Cross(Right, _State.EyeLine).Normalized(); } }

		// The point under a pixel on the plane through the view centre that faces the viewer.
		public Vector3 ScreenToWorld(Point p) { return _State.WorldCentre + (Right * (p.X - Width / 2f) - ScreenUp * (p.Y - Height / 2f)) * (_State.ViewSize / Math.Max(Height, 1)); }

		// The point under the mouse goes to the status bar; the mouse and keys go to the current tool.
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			Vector3 p = ScreenToWorld(e.Location);
			NotificationMgr.PostNotification(new NotifyMouseRealCoords { X = p.X, Y = p.Y, Z = p.Z });
			// The selector lambda picks which method of the active tool receives the event.
			_ToolManager?.Mouse(this, e, t => t.MouseMove);
		}

		/// <summary>
		/// Taking focus here lets later key presses reach OnKeyDown and the tool.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); Focus(); _ToolManager?.Mouse(this, e, t => t.MouseDown); }
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Releasing the right button opens the context menu instead of reaching the tool.
			if (e.Button == MouseButtons.Right) _ToolManager?.ShowContextMenu(this, e.Location);
			else _ToolManager?.Mouse(this, e, t => t.MouseUp);
		}
		protected override void OnMouseDoubleClick(MouseEventArgs e) { base.OnMouseDoubleClick(e); _ToolManager?.Mouse(this, e, t => t.DoubleClick); }
		protected override void OnKeyDown(KeyEventArgs e) { base.OnKeyDown(e); _ToolManager?.KeyDown(this, e); }

		// Moving the view: by pixels, turning it about its centre (about the vertical only, or freely), zooming to a rectangle of pixels, rolling it.
		public void Pan(Point from, Point to) { _State.WorldCentre += ScreenToWorld(from) - ScreenToWorld(to); Invalidate(); }

		public void Orbit(float dx, float dy, bool verticalAxisOnly)
		{
			// A drag of 100 pixels turns the view one radian. Horizontal drag turns it about world
			// Z; vertical drag turns it about the screen's right axis, which is applied first. The
			// eye line and up turn together while WorldCentre stays put, so the view orbits its
			// centre.
			Matrix4 turn = Matrix4.CreateRotationZ(-dx / 100f);
			if (!verticalAxisOnly) turn = Matrix4.CreateFromAxisAngle(Right, -dy / 100f) * turn;
			_State.EyeLine = Vector3.TransformNormal(_State.EyeLine, turn);
			_State.Up = Vector3.TransformNormal(_State.Up, turn);
			Invalidate();
		}

		public void ZoomWindow(Rectangle r)
		{
			// The old state is pushed first so that UndoZoom returns to it.
			PushView();
			_State.WorldCentre = ScreenToWorld(new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
			// The size scales by the larger of the rectangle's height and width fractions, so the
			// whole rectangle stays in view. Example: a 100×50 rectangle in an 800×400 view gives
			// max(50/400, 100/800) = 0.125, so a size of 100 becomes 12.5, but never less than
			// MinimumZoomSize.
			_State.ViewSize = Math.Max(_State.ViewSize * Math.Max(r.Height / (float)Height, r.Width / (float)Math.Max(Width, 1)), _MinimumZoomSize);
			Invalidate();
		}

		/// <summary>
		/// The new up is the old right, which turns the picture a quarter turn about the line of
		/// sight.
		/// </summary>
		public void RollView() { PushView(); _State.Up = Right; Invalidate(); }

		// The Paint event (the form's handler calls DoPaint) is raised first; if nobody painted, paint here.
		protected override void OnPaint(PaintEventArgs e)
		{
			// _Painted is cleared before Paint is raised, so a handler that calls DoPaint is
			// detected and the frame is not drawn twice.
			_Painted = false;
			base.OnPaint(e);
			if (!_Painted)
				DoPaint();
		}

		public void DoPaint()
		{
			_Painted = true;
			if (_Context == null)
			{
				// Without GL the view is only cleared to its background colour.
				using (Graphics g = CreateGraphics())
					g.Clear(BackgroundColour);
				return;
			}
			_Context.MakeCurrent(_WindowInfo);
			GL.Viewport(0, 0, Math.Max(Width, 1), Math.Max(Height, 1));
			GL.ClearColor(BackgroundColour);
			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
			// The aspect ratio is width over height, with the height clamped to 1 so a collapsed
			// control does not divide by zero.
			Matrix4 p = _State.ProjectionMatrix(Width / (float)Math.Max(Height, 1)), v = _State.ViewMatrix;
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadMatrix(ref p);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadMatrix(ref v);
			// With depth testing off, later drawing covers earlier drawing, so ReverseDrawOrder
			// decides which objects end up on top.
			GL.Disable(EnableCap.DepthTest);
			GL.LineWidth(1);
			// The grid and axes share this one Lines batch, so both only emit vertex pairs and
			// never call Begin or End themselves.
			GL.Begin(PrimitiveType.Lines);
			if (_ShowGrid)
				DrawGrid();
			if (_ShowAxes)
				DrawAxes();
			GL.End();
			// Every view object must be an SPEntity, because Cast throws on anything else.
			foreach (SPEntity o in ReverseDrawOrder ? _ViewObjects.Cast<SPEntity>().Reverse() : _ViewObjects.Cast<SPEntity>())
				o.Draw(this, _Owner);
			_ToolManager?.Draw(this);
			// Then in pixels: the labels, and what the AfterRender handlers draw over the view (legends).
			List<Vector3> at = _Labels.Select(l => WorldToScreen(l.Item2)).ToList();
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadIdentity();
			// This is pixel space with Y downward and (0, 0) at the top left, matching WinForms
			// coordinates.
			GL.Ortho(0, Width, Height, 0, -1, 1);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadIdentity();
			for (int i = 0; i < _Labels.Count; i++)
			{
				GL.PushMatrix();
				// Each label is placed 4 pixels right of its point and one font height up, plus
				// its own shift, then turned by shift.Z degrees about that spot.
				GL.Translate(at[i].X + 4 + _Labels[i].Item4.X, at[i].Y - _FontSize + _Labels[i].Item4.Y, 0);
				GL.Rotate(_Labels[i].Item4.Z, Vector3.UnitZ);
				DrawText(_Labels[i].Item1, 0, 0, _Labels[i].Item3);
				GL.PopMatrix();
			}
			// Labels last for one paint only, so drawing code must queue them again on every
			// paint.
			_Labels.Clear();
			_LegendTop = 6;
			AfterRender?.Invoke(this, EventArgs.Empty);
			// The buffers are swapped only after every overlay has been drawn, so the finished
			// frame appears at once.
			_Context.SwapBuffers();
		}

		private void DrawGrid()
		{
			// n lines on each side of the centre cover the wider of the view's height and width.
			// Example: a size of 100 in an 800×400 control gives a spacing of 10 and n = 200/10 +
			// 1 = 21, so the lines run from −210 to +210 about the centre.
			float s = EVGrid.Spacing(_State.ViewSize);
			int n = (int)(_State.ViewSize * Math.Max(1, Width / (float)Math.Max(Height, 1)) / s) + 1;
			GL.Color3(_BlackBackground ? Color.DimGray : Color.LightGray);
			// In ring view mode a single grid lies in the screen plane through the centre, so it
			// moves with the view.
			if (_GridMode == EVGridMode.WRingView)
			{
				GridPlane(_State.WorldCentre, Right, ScreenUp, s, n);
				return;
			}
			Vector3 c = _State.WorldCentre;
			// Otherwise the centre is snapped to a multiple of the spacing, so the world-aligned
			// lines stay fixed while panning. Example: x = 123 with a spacing of 10 becomes 120.
			c = new Vector3((float)Math.Round(c.X / s) * s, (float)Math.Round(c.Y / s) * s, (float)Math.Round(c.Z / s) * s);
			GridPlane(c, Vector3.UnitX, Vector3.UnitY, s, n);
			// Dim2d draws only the XY plane; Dim3d adds the XZ and YZ planes.
			if (GridObject.GridDimension != EVGridDimension.Dim3d)
				return;
			GridPlane(c, Vector3.UnitX, Vector3.UnitZ, s, n);
			GridPlane(c, Vector3.UnitY, Vector3.UnitZ, s, n);
		}

		/// <summary>
		/// Each step emits one segment along v and one along u, each spanning ±n·s, giving 2n+1
		/// lines each way. It emits vertices only, so the caller owns Begin and End.
		/// </summary>
		private static void GridPlane(Vector3 c, Vector3 u, Vector3 v, float s, int n)
		{
			for (int i = -n; i <= n; i++)
			{
				GL.Vertex3(c + u * (i * s) - v * (n * s)); GL.Vertex3(c + u * (i * s) + v * (n * s));
				GL.Vertex3(c + v * (i * s) - u * (n * s)); GL.Vertex3(c + v * (i * s) + u * (n * s));
			}
		}

		private void DrawAxes()
		{
			// The axes run from the world origin and are a fifth of the view height long: X red, Y
			// green, Z blue.
			float l = _State.ViewSize / 5;
			GL.Color3(Color.Red); GL.Vertex3(Vector3.Zero); GL.Vertex3(Vector3.UnitX * l);
			GL.Color3(Color.Lime); GL.Vertex3(Vector3.Zero); GL.Vertex3(Vector3.UnitY * l);
			GL.Color3(Color.Blue); GL.Vertex3(Vector3.Zero); GL.Vertex3(Vector3.UnitZ * l);
		}

		public void SetupViewport()
		{
			// The context must be current before GL.Viewport, because GL calls act on the current
			// context.
			if (_Context != null)
			{
				_Context.MakeCurrent(_WindowInfo);
				GL.Viewport(0, 0, Math.Max(Width, 1), Math.Max(Height, 1));
			}
			Invalidate();
		}

		public void ResizeWindow()
		{
			// The context is updated first so that it follows the window's new size before the
			// viewport is reset.
			_Context?.Update(_WindowInfo);
			SetupViewport();
		}

		// Drawing primitives for the view objects (in world coordinates) and the AfterRender handlers (in pixels).
		public void Line(Color colour, float width, params Vector3[] points)
		{
			// Each call is its own LineStrip, so the points are joined in order; the width stays
			// in effect for later lines until it is set again.
			GL.LineWidth(width);
			GL.Color3(colour);
			GL.Begin(PrimitiveType.LineStrip);
			foreach (Vector3 p in points) GL.Vertex3(p);
			GL.End();
		}

		public void Dot(Vector3 p, Color colour, float size)
		{
			GL.PointSize(size);
			GL.Color3(colour);
			GL.Begin(PrimitiveType.Points);
			GL.Vertex3(p);
			GL.End();
		}

		// A label at a point, shifted by pixels and turned by degrees (shift.Z).
		public void Label(string text, Vector3 at, Color colour, Vector3 shift = default(Vector3)) { _Labels.Add(Tuple.Create(text, at, colour, shift)); }

		public Vector3 WorldToScreen(Vector3 p)
		{
			// This uses the same matrices as DoPaint, then maps normalised device coordinates to
			// pixels. x from −1 to 1 becomes 0 to Width, and y is flipped so that +1 is the top
			// row; Z is the normalised depth.
			Vector4 v = Vector4.Transform(new Vector4(p, 1), _State.ViewMatrix * _State.ProjectionMatrix(Width / (float)Math.Max(Height, 1)));
			return new Vector3((v.X / v.W + 1) * Width / 2, (1 - v.Y / v.W) * Height / 2, v.Z / v.W);
		}

		// Text as a textured quad, its top left at (x, y) pixels; the textures are kept per text, colour and size.
		public void DrawText(string text, float x, float y, Color colour)
		{
			// The text, colour and font size are joined by newlines, so a change in any of them
			// makes a new texture.
			string key = text + "\n" + colour.ToArgb() + "\n" + _FontSize;
			if (!_Textures.TryGetValue(key, out Tuple<int, Size> t))
				using (var font = new Font(FontFamily.GenericSansSerif, _FontSize, GraphicsUnit.Pixel))
				using (var bitmap = new Bitmap(TextRenderer.MeasureText(text, font).Width + 2, font.Height + 2))
				{
					using (Graphics g = Graphics.FromImage(bitmap))
					using (var brush = new SolidBrush(colour))
						g.DrawString(text, font, brush, 0, 0);
					// The bitmap stores BGRA bytes top row first. The upload therefore uses Bgra,
					// and texture row 0, the top of the text, lands at y in the downward pixel
					// space.
					var data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					_Textures[key] = t = Tuple.Create(GL.GenTexture(), bitmap.Size);
					GL.BindTexture(TextureTarget.Texture2D, t.Item1);
					// Nearest filtering keeps text crisp, since the quad is drawn at the bitmap's
					// own pixel size.
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
					GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, bitmap.Width, bitmap.Height, 0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
					bitmap.UnlockBits(data);
				}
			GL.Enable(EnableCap.Texture2D);
			// Alpha blending lets the view show through the transparent background of the bitmap.
			GL.Enable(EnableCap.Blend);
			GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			GL.BindTexture(TextureTarget.Texture2D, t.Item1);
			// The colour is set to white so the text texture is not tinted by whatever colour was
			// current.
			GL.Color3(Color.White);
			GL.Begin(PrimitiveType.Quads);
			GL.TexCoord2(0, 0); GL.Vertex2(x, y);
			GL.TexCoord2(1, 0); GL.Vertex2(x + t.Item2.Width, y);
			GL.TexCoord2(1, 1); GL.Vertex2(x + t.Item2.Width, y + t.Item2.Height);
			GL.TexCoord2(0, 1); GL.Vertex2(x, y + t.Item2.Height);
			GL.End();
			GL.Disable(EnableCap.Texture2D);
		}

		// A legend in the top left corner, below the legends drawn before it in this paint: a title and a swatch per entry.
		public void DrawLegend(string title, IEnumerable<KeyValuePair<string, Color>> entries)
		{
			// Each entry moves down one line of font size plus 6 pixels, and after the last entry
			// half a line more is added. Example: at font 10 a line is 16, so a title and 2
			// entries starting at 6 leave _LegendTop at 6 + 32 + 24 = 62.
			int line = (int)_FontSize + 6;
			DrawText(title, 6, _LegendTop, Color.Gray);
			foreach (var entry in entries)
			{
				_LegendTop += line;
				GL.Color3(entry.Value);
				// The swatch is a filled square the size of the font, nudged 3 pixels down to line
				// up with its text.
				GL.Rect(8, _LegendTop + 3, 8 + _FontSize, _LegendTop + 3 + _FontSize);
				DrawText(entry.Key, 12 + _FontSize, _LegendTop, Color.Gray);
			}
			_LegendTop += line * 3 / 2;
		}

		// The target radius as a circle around the mouse's reference point.
		public void DrawTargetRadius(double radius)
		{
			// The circle is drawn in pixels, so this must run after the pixel matrices are loaded,
			// as in AfterRender. The radius scales by Height / ViewSize: 5 units in a view 400
			// pixels high of size 100 is 20 pixels, drawn as 48 segments of 7.5°.
			Vector3 c = WorldToScreen(_MouseRef);
			float r = (float)(radius * Height / _State.ViewSize);
			GL.Color3(Color.Orange);
			GL.Begin(PrimitiveType.LineLoop);
			for (int i = 0; i < 48; i++)
				GL.Vertex2(c.X + r * Math.Cos(i * Math.PI / 24), c.Y + r * Math.Sin(i * Math.PI / 24));
			GL.End();
		}

		public void ProjectionChanged() { Invalidate(); }
		public void Update(SPInvalidationSet flags) { RefreshView(); }

		// The view objects are the project's items on visible layers; with the current ring only, no hole of another ring.
		public void RefreshView()
		{
			// The list is rebuilt from the project each time, and with no project the view is
			// emptied.
			_ViewObjects.Clear();
			if (_Owner != null)
				_ViewObjects.AddRange(_Owner.Shown().Where(e => !(e is SPUGHole h) || _Owner.RingManager.Rings.Find(r => r.Name == h.Ring)?.Visible != false && (!_Owner.ShowCurrentRingOnly || _Owner.FocussedRing == null || _Owner.FocussedRing.Holes.Contains(h))));
			Invalidate();
		}
		public void InvalidateView() { Invalidate(); }
		public void RefreshViewImmediate() { Refresh(); }

		/// <summary>
		/// A copy is pushed, so later changes to _State leave the saved states unchanged.
		/// </summary>
		private void PushView() { _ZoomStack.Push(_State.Clone()); }

		public void SetViewState(EVOpenGLControlState state) { PushView(); _State.AssignData(state); Invalidate(); }

		public void ResetView(bool perspective)
		{
			// After the stack is emptied, UndoZoom cannot return to any view from before the
			// reset.
			_ZoomStack.Clear();
			_State.AssignData(new EVOpenGLControlState { Perspective = perspective });
			Invalidate();
		}

		public void ResetClipPlanes()
		{
			_State.ClipFront = -EVOpenGLControlState.FarClip;
			_State.ClipBack = EVOpenGLControlState.FarClip;
			Invalidate();
		}

		// Depth of a point along the eye line, measured from the view centre (the clip planes' coordinate).
		public double WorldToClipZ(T3DVector point) { return Vector3.Dot(point.ToVector3() - _State.WorldCentre, _State.EyeLine.Normalized()); }

		public void InitialiseMouseReference() { _MouseRef = _State.WorldCentre; }
		public void SetMouseRefPoint(Vector3 point, bool redraw) { _MouseRef = point; if (redraw) Invalidate(); }

		// Fits the view objects (or the origin, with none) in the view, keeping the direction.
		public void ZoomAll()
		{
			// DefaultIfEmpty adds the origin when the objects have no points, so the aggregates
			// below never run on an empty list.
			List<Vector3> points = _ViewObjects.Cast<SPEntity>().SelectMany(o => o.Points()).Select(p => p.ToVector3()).DefaultIfEmpty().ToList();
			Vector3 centre = (points.Aggregate(Vector3.ComponentMin) + points.Aggregate(Vector3.ComponentMax)) / 2;
			PushView();
			_State.WorldCentre = centre;
			// The size is 2.2 times the farthest point's distance from the bounding-box centre,
			// the diameter plus 10%, and no less than MinimumZoomSize or 1. Example: points
			// spanning ±30 in x give 66. With no objects the view is 100 around the origin.
			_State.ViewSize = _ViewObjects.Count == 0 ? 100f : Math.Max(points.Max(p => (p - centre).Length) * 2.2f, Math.Max(_MinimumZoomSize, 1));
			Invalidate();
		}

		public void ZoomIn() { PushView(); _State.ViewSize = Math.Max(_State.ViewSize / 2, _MinimumZoomSize); Invalidate(); }
		public void ZoomOut() { PushView(); _State.ViewSize *= 2; Invalidate(); }
		/// <summary>
		/// Restores the last pushed state; with an empty stack it only repaints.
		/// </summary>
		public void UndoZoom() { if (_ZoomStack.Count > 0) _State.AssignData(_ZoomStack.Pop()); Invalidate(); }
		public void ZoomTo(T3DVector point) { PushView(); _State.WorldCentre = point.ToVector3(); Invalidate(); }
		/// <summary>
		/// The font size does not go below 4 pixels.
		/// </summary>
		public void DecreaseFontSize() { _FontSize = Math.Max(_FontSize - 1, 4); Invalidate(); }
		public void IncreaseFontSize() { _FontSize++; Invalidate(); }
		// Plan view: looking straight down, north up.
		public void SetViewPlanSkew()
		{
			PushView();
			_State.EyeLine = -Vector3.UnitZ;
			_State.Up = Vector3.UnitY;
			Invalidate();
		}
		// The view as last drawn, 128 pixels wide.
		public Image GetThumbnail()
		{
			using (Bitmap image = Capture())
				return new Bitmap(image, 128, Math.Max(1, 128 * image.Height / image.Width));
		}

		public void CopyToClipboard()
		{
			using (Bitmap image = Capture())
				Clipboard.SetImage(image);
		}

		// The view as last drawn.
		public Bitmap Capture()
		{
			var image = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1));
			if (_Context == null)
				using (Graphics g = Graphics.FromImage(image)) g.Clear(BackgroundColour);
			else
			{
				_Context.MakeCurrent(_WindowInfo);
				var data = image.LockBits(new Rectangle(Point.Empty, image.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				// ReadPixels fills rows from the bottom of the view up, so the image is flipped
				// vertically after unlocking.
				GL.ReadPixels(0, 0, image.Width, image.Height, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
				image.UnlockBits(data);
				image.RotateFlip(RotateFlipType.RotateNoneFlipY);
			}
			return image;
		}

		public string Describe()
		{
			if (_Context == null)
				return "No OpenGL context";
			_Context.MakeCurrent(_WindowInfo);
			// The vendor, renderer, version and pixel mode come first, then a blank line, then the
			// extension list one per line.
			return string.Join(Environment.NewLine, GL.GetString(StringName.Vendor), GL.GetString(StringName.Renderer), GL.GetString(StringName.Version), _Context.GraphicsMode.ToString(), "", GL.GetString(StringName.Extensions).Replace(' ', '\n').Replace("\n", Environment.NewLine));
		}
	}

	/// <summary>
	/// A window showing the OpenGL description of the view passed to Connect.
	/// </summary>
	public static class OpenGLTestConsole
	{
		private static EVOpenGLControl _Control;
		private static Form _Form;

		public static void Connect(EVOpenGLControl control) { _Control = control; }

		public static void Show()
		{
			// The window is built once and reused until it is closed, and its text is taken from
			// the control only when it is built.
			if (_Form == null || _Form.IsDisposed)
			{
				_Form = new Form { Text = "OpenGL", Size = new Size(520, 420) };
				_Form.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = _Control == null ? "" : _Control.Describe() });
			}
			_Form.Show();
			_Form.BringToFront();
		}

		public static void Finish()
		{
			if (_Form != null && !_Form.IsDisposed)
				_Form.Close();
			// Both references are dropped, so the next Show builds a new window.
			_Form = null;
			_Control = null;
		}
	}
}
