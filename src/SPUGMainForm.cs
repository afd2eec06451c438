/*
 * Runs the application's main window around one open project held in _Project. On load it
 * registers sounds, starts the background worker, sizes dock panels and hooks overlay drawing onto
 * the 3D view. When first shown it parses the command line, snapshots the toolbar layout and
 * restores saved layouts. It then asks for EULA and telemetry consent, offers recovery files when
 * CountProcesses returns 1, and opens a file. While running, Notification sends each posted
 * message by type to status updates, layer changes, tool-driven layer switches and ring-view
 * navigation. The ring shown is kept in _RingViewItem, and its view is saved in slot 0 whenever
 * ring view switches or closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using SHOTPlus.Services;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraBars.Docking;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Entities;
using Galmevo.SPUground.Forms;
using Galmevo.SPUground.ViewObjects;
using Galmevo.Utils;
using Calnoza.WinForms;
using Galmevo.SPUground.Tools;
using Galmevo.SHOTPlusUG.Forms;

namespace Galmevo.SHOTPlusUG
{
	public partial class SPUGMainForm : XtraForm, ISynchronizeInvoke, INotifyObserver
	{
		/// <summary>
		/// Title used by the caption and message boxes elsewhere in the form.
		/// </summary>
		private const string APP_DISPLAY_NAME = "SPUG";
		private const bool START_IN_PERSPECTIVE = false;
		private const int MAX_RECENT_FILES = 10;
		// Caption height of a DockPanel (the DevExpress stand-in's header).
		private const int DOCK_PANEL_HEADER_HEIGHT = 20;
		// The help and the release notes are files shipped beside the exe.
		private static readonly string helpAddress = Path.Combine( Application.StartupPath, "SPUG Help.txt" );
		private static readonly string releaseNotesAddress = Path.Combine( Application.StartupPath, "Release Notes.txt" );
		private const uint WMAPP_FORCECLOSE = 0x8000 + 1; // WM_APP + 1

		/// <summary>
		/// Null until a file is opened, recovered or created; many handlers below check it before
		/// use.
		/// </summary>
		private SPUGBlast _Project;
		private ToolManager _ToolManager;
		/// <summary>
		/// _LayoutDefaultsRestore is the temp XML path written in Shown and deleted in FormClosing;
		/// it stays empty until Shown runs.
		/// </summary>
		private string _FileName = "", _LastFilePath = "", _LayoutDefaultsRestore = "";
		private List< string > _MRUFiles = new List< string >();
		private Dictionary< Bar, bool > _BarVisibility = new Dictionary< Bar, bool >();
		private bool _UserSetBarVisibility, _ManualSet, _FormClosing, _FormLoaded;
		/// <summary>
		/// The ring, plan or section now shown in ring view, or null when ring view is off;
		/// EnterRingViewMode sets it and CloseRingViewMode clears it.
		/// </summary>
		private IRingViewable _RingViewItem;
		private UserInterfacePrefs _UIPrefs;
		private TaskbarNotifier _TaskbarNotifier;
		private Control _TaskbarNotifierParent;
		private string _LastTaskbarNotifierCaption, _LastTaskbarNotifierMessage;
		private DateTime _LastTaskbarNotifierTime;
		private T3DVector _DxfImportLastPoint;
		private double _DxfImportMinDist;
		private Galmevo.SPUground.Printing.BlastPrintManager _ProjectPrintManager;
		private frmSingleHoleView _LoadingWindow;
		private frmLayoutViewWindow _PlanViewWindow;
		private frmHoleTableView _HoleTableViewWindow;
		private frmVisualiseTiming _VisualiseTimingWindow;
		private frmTimingOverlap _TimingOverlapWindow;
		private TimingOverviewWindow _TimingDependency;
		private Galmevo.SPUground.Exports.Quantities.frmQuantitiesCalculation _QuantitiesCalculationWindow;
		private Form _EBSFiringSummaryWindow, _EBSFieldReportWindow, _ProjectCostsWindow;
		private frmFindHoleByIDDlg findByHoleIDDialog;
		private frmFindHoleByEBSInitIDDlg findByEBSInitIDDialog;
		private Tuple< FindHoleMode, string, bool > lastFindHoleCriteria;

		/// <summary>
		/// The tool manager exists and preferences are loaded before the form registers as an
		/// observer, so Notification can be called from this point on.
		/// </summary>
		public SPUGMainForm()
		{
			InitializeComponent();
			_ToolManager = new ToolManager();
			_UIPrefs = new UserInterfacePrefs( this );
			LoadUserPreferences( false );
			NotificationMgr.RegisterObserver( this );
		}

		/// <summary>
		/// Appends " *" to the caption built by SetFormCaption only when a project is open and has
		/// unsaved changes.
		/// </summary>
		private void SetModified()
		{
			SetFormCaption();
			if ( _Project != null && _Project.IsDirty )
				Text += " *";
		}

		/// <summary>
		/// Refresh repaints the status strip at once, so the text shows even while the UI thread is
		/// busy with long synchronous work.
		/// </summary>
		private void SetStatus( string text )
		{
			SetStatusSimple( text );
			statusStrip1.Refresh();
		}

		/// <summary>
		/// Sets the text only; it is painted on the next pass of the message loop.
		/// </summary>
		private void SetStatusSimple( string text )
		{
			statusLabel.Text = text;
		}

		/// <summary>
		/// A negative value hides the bar; any other value shows it, clamped to Maximum, so 150
		/// with a Maximum of 100 shows a full bar and 0 shows an empty one.
		/// </summary>
		private void SetProgress( int progress )
		{
			statusProgress.Visible = progress >= 0;
			if ( progress >= 0 )
				statusProgress.Value = Math.Min( progress, statusProgress.Maximum );
		}

		private void SetCoordinates( double x, double y, double z )
		{
			// Each coordinate is formatted by UnitsMgr, so the text follows the metric or imperial
			// display setting.
			statusCoordinates.Text = string.Format( "X: {0}  Y: {1}  Z: {2}", UnitsMgr.Format( x ), UnitsMgr.Format( y ), UnitsMgr.Format( z ) );
		}

		/// <summary>
		/// Rebuilds the layer list from scratch; with no project the combo is left empty.
		/// </summary>
		private void PopulateLayerCombo()
		{
			repositoryItemComboLayers.Items.Clear();
			if ( _Project == null )
				return;
			// The visible layers; the current one is selected.
			foreach ( ILayer layer in _Project.LayerManager.Layers )
				if ( layer.Visible )
					repositoryItemComboLayers.Items.Add( new ListItemHelperBase< string, ILayer >( layer.Name, layer ) );
			// Hidden layers are not in the list, so the lookup can only match the current layer
			// when it is visible.
			barLayerCombo.EditValue = ListItemHelperBase< string, ILayer >.FindHelperInList( repositoryItemComboLayers.Items, _Project.LayerManager.CurrentLayer );
		}

		private void BarLayerCombo_EditValueChanged( object sender, EventArgs e )
		{
			// Only a list item carries a layer; any other edit value leaves the current layer as
			// it is.
			if ( _Project != null && barLayerCombo.EditValue is ListItemHelperBase< string, ILayer > item )
				_Project.LayerManager.CurrentLayer = item.Value;
		}

		private void MnuViewHoleIdsAtCollar_ItemClick( object sender, ItemClickEventArgs e )
		{
			if ( _Project != null )
			{
				// The setting is written through _Project.Change under a named label, and the
				// views are redrawn afterwards so the new label position shows.
				_Project.Change( "Hole IDs at collar", () => _Project.UserSettings.HoleIdsAtCollar = mnuViewHoleIdsAtCollar.Down );
				_Project.RefreshViews();
			}
		}

		// Over the 3D view: the target radius while it is shown, then the legends of the hole data shown, the hole colours
		// and the products' colours.
		private void AfterRender( object sender, EventArgs e )
		{
			// When there is no context the null-conditional yields null, and null > 0 is false, so
			// no radius is drawn.
			if ( Galmevo.CommonDesign.BlastContext.Context?.HoleTargetRadius > 0 )
				glControl1.DrawTargetRadius( Galmevo.CommonDesign.BlastContext.Context.HoleTargetRadius );
		}

		private void AfterRender_HoleLegend( object sender, EventArgs e )
		{
			// Lists each hole visibility type except Grid that HoleVisibilityMgr reports as
			// visible, lowercased and all in dim gray; nothing is drawn when the project has no
			// holes.
			if ( _Project != null && _Project.Holes().Any() )
				glControl1.DrawLegend( "Shown", Enum.GetValues( typeof( SPHoleVisibilityType ) ).Cast< SPHoleVisibilityType >().Where( t => t != SPHoleVisibilityType.Grid && _Project.HoleVisibilityMgr.IsVisible( t ) ).Select( t => new KeyValuePair< string, Color >( t.ToString().ToLower(), Color.DimGray ) ) );
		}

		private void AfterRender_HoleColorLegend( object sender, EventArgs e )
		{
			// The hole colour legend is drawn only when at least one hole exists.
			if ( _Project != null && _Project.Holes().Any() )
				glControl1.DrawLegend( "Holes", SPUGHole.HoleColours );
		}

		private void AfterRender_ExplColorLegend( object sender, EventArgs e )
		{
			// The legend is skipped when the project has no product colours.
			if ( _Project != null && _Project.ProductColours().Count > 0 )
				glControl1.DrawLegend( "Products", _Project.ProductColours() );
		}

		// On a printed page: the project's title at the foot.
		private void AfterPrintRender( object sender, EventArgs e )
		{
			// The title is drawn 6 pixels from the left and 20 pixels above the bottom edge of the
			// view.
			if ( _Project != null )
				glControl1.DrawText( _Project.FileHeader.Title, 6, glControl1.Height - 20, Color.Gray );
		}
		/// <summary>
		/// The captured bitmap is disposed after saving; it is always written as JPEG, whatever
		/// extension fileName has.
		/// </summary>
		private void SaveScreenBitmapToFile( string fileName )
		{
			using ( Bitmap image = glControl1.Capture() )
				image.Save( fileName, System.Drawing.Imaging.ImageFormat.Jpeg );
		}

		/// <summary>
		/// Null or empty names are skipped, and any exception from the delete is swallowed, so a
		/// locked file leaves no error.
		/// </summary>
		private static void SafeDelete( string fileName )
		{
			try
			{
				if ( !string.IsNullOrEmpty( fileName ) )
					File.Delete( fileName );
			}
			catch { }
		}

		private void mnuDisplayUnits_CheckedChanged( object sender, ItemClickEventArgs e )
		{
			// Shared by both unit menu items: the metric item selects metric and any other sender
			// selects imperial; the posted notification makes observers, this form included,
			// reload preferences and redraw.
			UnitsMgr.IsMetric = sender == mnuEditDisplayUnitsMetric;
			UpdateSelectedDisplayUnits();
			NotificationMgr.PostNotification( new NotifyPreferencesUpdated() );
		}

		private void mnuDisplayUnitsImperialFeetAndInches_CheckedChanged( object sender, ItemClickEventArgs e )
		{
			// Feet-and-inches follows the check state of its menu item, independent of the metric
			// choice.
			UnitsMgr.ImperialFeetAndInches = mnuDisplayUnitsImperialFeetAndInches.Checked;
			UpdateSelectedDisplayUnits();
			NotificationMgr.PostNotification( new NotifyPreferencesUpdated() );
		}

		// Stand-in for user32's PostMessage, which does not exist under Mono: a window of this
		// process is sent WMAPP_FORCECLOSE by closing its form (posted, not waited for); windows of
		// other processes and other messages are left alone.
		private static bool PostMessage( IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam )
		{
			// Control.FromHandle finds only controls of this process, so foreign windows give null
			// and the call returns false, as does any message other than WMAPP_FORCECLOSE.
			Form form = Control.FromHandle( hWnd ) as Form;
			if ( form == null || msg != WMAPP_FORCECLOSE )
				return false;
			// BeginInvoke queues Close on the form's own thread and returns at once, so this can
			// be called from another thread without waiting for the form to close.
			form.BeginInvoke( new Action( form.Close ) );
			return true;
		}

		private void SPUGMainForm_Load( object sender, EventArgs e )
		{
			// The designer runs Load too; returning here keeps sounds, recording and background
			// loading out of design time.
			if ( DesignMode )
				return;

			SoundManager.Initialize();

			SoundManager.RegisterSound( "Snap.WAV", AppUtils.ExePath() + @"Sounds\Snap.WAV" , false );
			SoundManager.RegisterSound( "StartTie.WAV", AppUtils.ExePath() + @"Sounds\StartTie.WAV" , false );
			SoundManager.RegisterSound( "MultiTie.WAV", AppUtils.ExePath() + @"Sounds\MultiTie.WAV" , false );
			SoundManager.RegisterSound( "EndTie.WAV", AppUtils.ExePath() + @"Sounds\EndTie.WAV" , false );
			SoundManager.RegisterSound( "DetBang.WAV", AppUtils.ExePath() + @"Sounds\DetBang.WAV", true );
			SoundManager.RegisterSound( "HoleBang.WAV", AppUtils.ExePath() + @"Sounds\HoleBang.WAV", true );

			// init screen recorder
			AviRecorder.Initialize( false );

			// load data in background thread to prevent unresponsive program
			backgroundWorker1.RunWorkerAsync();
			// Keeps the floating palette sized to its buttons whenever the palette reports a size
			// change.
			ucISPalette1.ucISPaletteSizeChanged += ISPalette_SizeChanged;
			dockISPalette.OriginalSize = new System.Drawing.Size( ucISPalette1.ButtonWidth + 2 + 6, ucISPalette1.ButtonHeight + 2 + 3 + SystemInformation.CaptionHeight );
			dockRingViewControls.OriginalSize = new System.Drawing.Size( 525, 70 );
			// The EBS panel height is the tool's height plus the panel caption height.
			dockEBSControls.OriginalSize = new System.Drawing.Size( 704, ucEBSTool1.Height + DOCK_PANEL_HEADER_HEIGHT );
			// The tool manager receives the same notifications as this form, in addition to the
			// ones the form handles.
			NotificationMgr.RegisterObserver( _ToolManager );
			_ToolManager.EditView = glControl1;
			_ToolManager._BarManager = barManager1;
			glControl1.MinimumZoomSize = 10f;
			// Missing preference keys fall back to true for the background, grid and full 3D
			// rotation settings.
			glControl1.BlackBackground = AppUtils.UserData.asBool( "General/BlackBackground", true );
			glControl1.ShowGrid = AppUtils.UserData.asBool( "General/ShowGrid", true );
			glControl1.GridMode = EVGridMode.WOrigin;
			glControl1.GridObject.GridDimension = EVGridDimension.Dim3d;
			AppUtils.Full3DRotate = AppUtils.UserData.asBool( "General/Full3DRotate", true );
			// The AfterRender handlers run in the order they are added: the target radius first,
			// then the three legends; FormClosing removes all four.
			glControl1.AfterRender += AfterRender;
			glControl1.AfterRender += AfterRender_HoleLegend;
			glControl1.AfterRender += AfterRender_HoleColorLegend;
			glControl1.AfterRender += AfterRender_ExplColorLegend;
			ucRingViewControls1.GlControl = glControl1;
			_TaskbarNotifierParent = this;
		}

		private void SPUGMainForm_Shown(object sender, EventArgs e)
		{
			if (DesignMode)
				return;

			// Window position and size are remembered, with both width and height restorable.
			this._UIPrefs.RememberForm(UIPrefsFormResize.ResizeWidthAndHeight);

			glControl1.TextureProvider = new SPHoleBitmaps(glControl1);
			glControl1.UniqueID = "MAIN_WINDOW";

			bool isRecoveringFile = false;
			List<string> commands = new List<string>();
			List<string> filenames = new List<string>();

			// An argument longer than one character that starts with "/" or "-" is a command
			// without its prefix, so "-debug" becomes "debug"; a lone "-" or "/" is treated as a
			// file name, and empty arguments are dropped.
			foreach ( string k in AppUtils.CmdLineParams )
			{
				if ( k.Length > 1 && ( k[0] == '/' || k[0] == '-' ) )
					commands.Add( k.Substring( 1 ) );
				else
				{
					if ( !string.IsNullOrEmpty( k ) )
						filenames.Add( k );
				}
			}

			ucRingViewControls1.ToolManager = _ToolManager;
			// Tools are installed before SetStates so their enabled states are set against the
			// full tool set.
			SetAllTools();

			_ToolManager.SetStates();

			HideUnwantedOptions();

			// NOTE: DevExpress has a bug where the "MergeId" gets confused when MDI is in use
			// The first MDI child window with the MERGEDITEMLINKS group tag will have it's
			// merge Id's mixed up
			_LayoutDefaultsRestore = Path.GetTempFileName();
			barManager1.ForceInitialize();
			barManager1.SaveLayoutToXml( _LayoutDefaultsRestore );
			barManager1.RestoreLayoutFromXml( _LayoutDefaultsRestore );

			RestoreBarLayout();
			mnuHelpRestoreUILayout.Visibility = BarItemVisibility.Always;
			// The restore-layout item is added to the Help menu only if the restored layout
			// doesn't already contain it.
			if ( !mnuHelp.ContainsItem( mnuHelpRestoreUILayout ) )
			{
				mnuHelp.AddItem( mnuHelpRestoreUILayout );
			}

			RestoreDockLayout();

            // Check for EULA agreement
            if (!Forms.frmEULA.Execute(this))
            {
                // Declining the EULA closes the form and skips telemetry and file opening;
                // FormClosing still runs its save check.
                Close();
                return;
            }

            //Launch telemetry service
            AnalyticsService.Instance.Enabled = frmCEIP.Execute(this);
            AnalyticsService.Instance.UserID = Program.GetApplicationInsightsUserId();

            if (AnalyticsService.Instance.Enabled)
            {
                AppUtils.LogInfo("Begin Application Insights Session: " + AnalyticsService.Instance.SessionID);
                AppUtils.LogSession("Begin Application Insights Session: " + AnalyticsService.Instance.SessionID);
            }
            AnalyticsService.Instance.TrackSystemInfo();
            TrackUpdates();

            // Recovery is offered only when CountProcesses returns 1.
            if ( CountProcesses() == 1 )
			{
				List< string > recList = DataFileMgr.CheckForRecovery();

				// For each recovery file, Yes opens it and stops the loop, No deletes it and moves
				// on to the next, and any other answer stops and keeps the rest. With two files,
				// No then Yes deletes the first and opens the second.
				while ( recList.Count > 0 )
				{
					DialogResult res = MessageBoxEnh.Show( string.Format( Properties.strResources.stRecoverFile, Path.GetFileName( recList[0] ) ), Properties.strResources.stRecoverCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question );

					if ( res == DialogResult.Yes )
					{
						// After opening, the file name is cleared and the project is marked dirty,
						// so it stands as an untitled project with unsaved changes rather than the
						// recovery file.
						_FileName = recList[0];
						OpenFile();
						_FileName = "";
						_Project.DataFileMgr.Filename = "";
						_Project.IsDirty = true;
						SetModified();
						DataFileMgr.RemoveRecoveryFile( recList[0] );
						isRecoveringFile = true;
						break;
					}
					if ( res == DialogResult.No )
					{
						DataFileMgr.RemoveRecoveryFile( recList[0] );
						recList.RemoveAt( 0 );
					}
					else
						break;
				}
			}

			// Command-line and startup-dialog files are skipped when a recovery file was opened.
			if ( !isRecoveringFile )
			{
				// An unexpanded "%1" argument counts the same as no file at all.
				if ( filenames.Count == 0 || filenames[0] == "%1" )
				{
					if ( AppUtils.UserData.asBool( "General/ShowProgramStartup", true ) )
					{
						// The startup dialog returns "" to do nothing, "<new>" for a new project,
						// or a path to open.
						_FileName = frmProgramStartup.ExecuteDialog();
						if ( _FileName != "" )
						{
							if ( _FileName == "<new>" )
								NewFile();
							else
								OpenFile();
						}
					}
				}
				else
				{
					// With two or more file arguments the second is used, so "a.suz b.suz" opens
					// b.suz.
					if ( filenames.Count < 2 )
						_FileName = filenames[0];
					else
						_FileName = filenames[1];

					// Only a ".suz" extension, compared case-insensitively, is opened; any other
					// file is ignored and _FileName is cleared.
					if ( Path.GetExtension( _FileName ).ToLower() == ".suz" )
						OpenFile();
					else
						_FileName = "";
				}
			}

			UpdateEnableState();
		}

		private void SPUGMainForm_FormClosing( object sender, FormClosingEventArgs e )
		{
			// CheckSave must return a positive value to let the form close; zero or a negative
			// value cancels the close and skips all of the teardown below.
			e.Cancel = CheckSave() <= 0;
			
			if ( e.Cancel )
				return;

			// Set only after the save check has passed, so a cancelled close leaves the form
			// running normally.
			_FormClosing = true;

			glControl1.AfterRender -= AfterRender;
			glControl1.AfterRender -= AfterRender_HoleLegend;
			glControl1.AfterRender -= AfterRender_HoleColorLegend;
			glControl1.AfterRender -= AfterRender_ExplColorLegend;

			SaveUserPreferences();

			AppUtils.LogInfo( "End session" );
			_UIPrefs.Save();
			
			// The form unregisters before NotificationMgr shuts down, so no further messages reach
			// Notification during teardown.
			NotificationMgr.UnRegisterObserver( this );
			NotificationMgr.ShutDown();
			
			OpenGLTestConsole.Finish();
			
			try
			{
				// Removes the layout snapshot from Shown; a failed delete is ignored so closing
				// goes on.
				if ( _LayoutDefaultsRestore != "" && File.Exists( _LayoutDefaultsRestore ) )
					File.Delete( _LayoutDefaultsRestore );
			}
			catch { }
		}

		/// <summary>
		/// Coordinates, errors and floating-window updates return early; every other message goes
		/// through one else-if chain, so only its first matching type is handled.
		/// </summary>
		public void Notification( NotificationMessage anObject )
		{
			NotifyMouseRealCoords coords = anObject as NotifyMouseRealCoords;
			if ( coords != null )
			{
				SetCoordinates( coords.X, coords.Y, coords.Z );
				return;
			}

			NotificationInformError error = anObject as NotificationInformError;
			if ( error != null )
			{
				ShowNotification( Properties.strResources.stError, error.InformMessage );
				return;
			}

			if ( anObject is NotificationFloatingWindow )
			{
				ucFloatingWindowManager1.DataUpdated();
				return;
			}

			if ( anObject is NotifyLayersUpdated )
			{
				PopulateLayerCombo();
			}
			else if ( anObject is NotifyOwnerRefreshed )
			{
				// After a reload (undo, redo, a cancelled edit) ring view follows its ring, or closes.
				IRingViewable ring = _RingViewItem == null ? null : _Project.RingByGuid( _RingViewItem.GlobalId );
				if ( ring == null && _RingViewItem != null )
					CloseRingViewMode( false );
				else if ( ring != _RingViewItem )
					EnterRingViewMode( _RingViewItem = ring, false );
				UpdateEnableState();
			}
			else if ( anObject is NotifyPreferencesUpdated )
			{
				if ( _Project != null )
					_Project.DataFileMgr.ReadPreferences();

				// Re-reads the display preferences after a preferences change, then repaints the
				// 3D view.
				glControl1.BlackBackground = AppUtils.UserData.asBool( "General/BlackBackground", true );
				glControl1.GridObject.GridDimension = glControl1.GridObject.GridDimension;
				Application.DoEvents();
				glControl1.Invalidate();
				glControl1.Refresh();

				// When the key is unset, the current firing delay is kept as its own default.
				RepositoryItem.EditValueChangedFiringDelay = AppUtils.UserData.asInteger( "General/EditValueChangedFiringDelay", RepositoryItem.EditValueChangedFiringDelay );
				AppUtils.Full3DRotate = AppUtils.UserData.asBool( "General/Full3DRotate", true );
			}
			else if ( anObject is NotifyImmediateRefreshGLControl )
			{
				// The control carried in the message is refreshed when given; otherwise the main
				// view is.
				if ( ( anObject as NotifyImmediateRefreshGLControl )._glControl != null )
					( anObject as NotifyImmediateRefreshGLControl )._glControl.RefreshViewImmediate();
				else
					glControl1.RefreshViewImmediate();
			}
			else if ( anObject is NotifyMouseOverHole )
			{
				NotifyMouseOverHole nmoh = anObject as NotifyMouseOverHole;
				// The loading chart is redrawn only while the EBS hole view is visible and the
				// hovered hole differs from the one shown, so moving over the same hole does no
				// work.
				if ( ( dockEBSHoleView.Visibility == DevExpress.XtraBars.Docking.DockVisibility.Visible ) && ( loadingChart1.GetHoleData() != nmoh._Hole ) )
				{
					loadingChart1.Loading = nmoh._Hole;
					loadingChart1.Refresh();
				}
			}
			else if ( anObject is NotifyEBSToolState )
			{
				// The EBS hole view panel is shown while the EBS tool is active and hidden when it
				// is not.
				if ( ( anObject as NotifyEBSToolState )._State ) // activated
					dockEBSHoleView.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Visible;
				else
					dockEBSHoleView.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Hidden;
			}
			else if ( anObject is NotificationStatusProgress )
			{
				NotificationStatusProgress nmsp = anObject as NotificationStatusProgress;
				// A null status or a negative progress value leaves that part of the status bar
				// unchanged.
				if ( nmsp._Status != null )
					SetStatus( nmsp._Status );
				if ( nmsp._Progress >= 0 )
					SetProgress( nmsp._Progress );
			}
			else if ( anObject is NotifyProjectRefreshViews )
			{
				if ( _Project != null )
					_Project.RefreshViews();
			}
			else if ( anObject is NotificationSnapToGrid )
			{
				glControl1.SnapToGrid = ( anObject as NotificationSnapToGrid )._NewState;
			}
			else if ( anObject is NotifyToolChanged )
			{
				NotifyToolChanged ntc = anObject as NotifyToolChanged;
				// Tool changes from other tool managers are ignored.
				if ( ntc._ToolManager == _ToolManager )
				{
					BaseTool bt = ntc._NewTool;
					// Before the combo is pointed at the tool's layer, that layer is made visible,
					// so the combo lists it.
					if ( ( bt is SimpleLineTool ) || ( bt is CircleTool ) || ( bt is PointTool ) || ( bt is PolylineTool ) )
					{
						MakeLayerVisibleAndDefault( 33 );
						// Drawing layer
						barLayerCombo.EditValue = ListItemHelperBase< string, ILayer >.FindHelperInList( repositoryItemComboLayers.Items, _Project.LayerManager.LayerByID( 33 ) );
					}
					else if ( bt is SimpleTextTool )
					{
						MakeLayerVisibleAndDefault( 7 );
						// Annotation layer
						barLayerCombo.EditValue = ListItemHelperBase< string, ILayer >.FindHelperInList( repositoryItemComboLayers.Items, _Project.LayerManager.LayerByID( 7 ) );
					}
					else if ( bt is MeasurementTool )
					{
						MakeLayerVisibleAndDefault( 34 );
						// Measurements layer
						barLayerCombo.EditValue = ListItemHelperBase< string, ILayer >.FindHelperInList( repositoryItemComboLayers.Items, _Project.LayerManager.LayerByID( 34 ) );
					}
				}
			}
			else if ( anObject is NotifyViewToolChanged )
			{
				NotifyViewToolChanged ntc = anObject as NotifyViewToolChanged;
				if ( ntc._ToolManager == _ToolManager )
				{
					BaseTool bt = ntc._NewTool;
					// Rotating or north tools leave ring view and save the current viewport into
					// the ring's slot 0.
					if ( ( bt is EVRotate3DTool ) || ( bt is EVNorthTool ) )
					{
						CloseRingViewMode( false );
					}
				}
			}
			else if ( anObject is NotifyActionToolChanged )
			{
				NotifyActionToolChanged ntc = anObject as NotifyActionToolChanged;
				if ( ntc._ToolManager == _ToolManager )
				{
					BaseTool bt = ntc._NewTool;
					// Zoom-all, undo-zoom and rotate-views pass true, so the view from before
					// their temporary change is the one saved.
					if ( ( bt is EVZoomAllTool ) || ( bt is EVUndoZoomTool ) || ( bt is EVRotateViewsTool ) )
					{
						CloseRingViewMode( true );
					}
				}
			}
			else if ( anObject is NotifyProductLengthsUpdate )
			{
				ucISPalette1.Sync( _Project.Resources );
			}
			else if ( anObject is NotifyHoleVisibilityChanged )
			{
			}
			else if ( anObject is NotificationSelectionChanged )
			{
			}
			else if ( anObject is NotificationUndoStateChanged )
			{
				UndoStateChanged();
			}
			else if ( anObject is NotificationProjectChanged )
			{
				UpdateEnableState();
			}
			else if ( anObject is NotificationEnterMode )
			{
				NotificationEnterMode nem = anObject as NotificationEnterMode;
				if ( nem._Mode == "RingView" )
				{
					EnterRingViewMode( nem._Target as IRingViewable, false );
				}
			}
			else if ( anObject is NotificationExitMode )
			{
				if ( ( anObject as NotificationExitMode )._Mode == "RingView" )
				{
					CloseRingViewMode( false );
				}
			}
			else if ( anObject is NotificationRingViewIncrement )
			{
				// Stepping past the last ring closes ring view; otherwise the next ring's slot 0
				// view is shown.
				SPUGBasePlane p = _Project.RingManager.NextRing( _RingViewItem as SPUGBasePlane );
				if ( p == null ) // end of the line
					CloseRingViewMode( false );
				else
					EnterRingViewMode( p, false );
			}
			else if ( anObject is NotificationRingViewDecrement )
			{
				// Stepping back past the first ring closes ring view, the same as stepping forward
				// past the last.
				SPUGBasePlane p = _Project.RingManager.PrevRing( _RingViewItem as SPUGBasePlane );
				if ( p == null ) // end of the line
					CloseRingViewMode( false );
				else
					EnterRingViewMode( p, false );
			}
			else if ( anObject is NotificationReverseView )
			{
				// With ReverseAll set, the project reverses every ring view, then the current ring
				// is toggled against the live viewport and the trackbar and direction control are
				// reset.
				if ( ( anObject as NotificationReverseView )._ReverseAll )
					_Project.ReverseRingViews( _RingViewItem );
				if ( _RingViewItem != null )
				{
					_RingViewItem.ToggleViewDirection( glControl1.Viewport );
					glControl1.SetViewState( glControl1.Viewport );
					_Project.Invalidate( SPInvalidationSet.INVLD_SELECTION );
					glControl1.Update( SPInvalidationSet.INVLD_SELECTION );
					glControl1.RefreshView();
					ResetRingViewDirection( glControl1.Viewport );
					ResetRingViewTrackbar();
				}
			}
			else if ( anObject is NotificationRingViewOnlyCurrent )
			{
				if ( _RingViewItem != null && _Project != null )
				{
					// The show-current-only flag is copied from the ring view controls, then ring
					// view is re-entered on the same ring to redraw.
					_Project.ShowCurrentRingOnly = ucRingViewControls1.ShowCurrentOnly;
					EnterRingViewMode( _RingViewItem, false );
					_Project.Invalidate( SPInvalidationSet.INVLD_SELECTION );
					glControl1.Update( SPInvalidationSet.INVLD_LAYERS );
					glControl1.RefreshView();
				}
			}
			else if ( anObject is NotificationSaveView )
			{
				SPUGBasePlane p = _RingViewItem as SPUGBasePlane;
				if ( p != null )
				{
					EVOpenGLControl v = _ToolManager.EditView as EVOpenGLControl;
					// The view id is parsed as an integer, and the viewport is saved into that
					// slot of the current ring.
					if ( v != null )
						p.SaveRingView( v.Viewport, int.Parse( ( anObject as NotificationSaveView )._ViewId ) );
				}
			}
			else if ( anObject is NotificationRestoreView )
			{
				SPUGBasePlane p = _RingViewItem as SPUGBasePlane;
				if ( p != null )
				{
					EVOpenGLControl v = _ToolManager.EditView as EVOpenGLControl;
					if ( v != null )
					{
						int id = int.Parse( ( anObject as NotificationRestoreView )._ViewId );
						// Slot 0 is reset before it is read, so restoring view 0 returns the
						// ring's reset view rather than the last one saved.
						if ( id == 0 )
							p.ResetRingView();
						EVOpenGLControlState view = p.GetRingView( id );
						if ( view != null )
						{
							v.SetViewState( view );
							v.SetMouseRefPoint( view.WorldCentre, false );
							_Project.Invalidate( SPInvalidationSet.INVLD_SELECTION );
							v.Update( SPInvalidationSet.INVLD_SELECTION );
							v.RefreshView();
						}
						// The trackbar is reset even when no view was stored for that id; the
						// direction control is reset only when a view was found.
						ResetRingViewTrackbar();
						if ( view != null )
							ResetRingViewDirection( view );
					}
				}
			}
			else if ( anObject is NotificationFindHolesRequest )
			{
				FindHoles( ( anObject as NotificationFindHolesRequest )._Type );
			}
		}

		/// <summary>
		/// The combo lists only visible layers, so a layer missing from it is hidden; it is then
		/// shown, the layers are updated and the combo is rebuilt.
		/// </summary>
		private void MakeLayerVisibleAndDefault( int id )
		{
			if ( ListItemHelperBase< string, ILayer >.FindHelperInList( repositoryItemComboLayers.Items, _Project.LayerManager.LayerByID( id ) ) == null )
			{
				// Layer hidden, make it shown and refresh layer combo
				_Project.LayerManager.LayerByID( id ).Visible = true;
				_Project.LayerManager.Invalidate( SPInvalidationSet.INVLD_LAYERS );
				_Project.LayerManager.Update();
				PopulateLayerCombo();
			}
		}

		private void EnterRingViewMode( IRingViewable ring, bool closeTools = true )
		{
			// The outgoing ring's viewport is saved into its slot 0 before switching, so returning
			// to it restores where the user left off.
			SPUGBasePlane oldRV = _RingViewItem as SPUGBasePlane;
			if ( oldRV != null )
			{
				EVOpenGLControl gl = _ToolManager.EditView as EVOpenGLControl;
				if ( gl != null )
					oldRV.SaveRingView( gl.Viewport, 0 );
			}

			SPUGBasePlane basePlane = ring as SPUGBasePlane;

			// The casts set only the fields that fit: a ring leaves FocussedPlan null and a plan
			// leaves FocussedRing null; a null ring clears all of them.
			_RingViewItem = ring;
			glControl1.FocussedObject = basePlane;
			_Project.FocussedRing = basePlane;
			_Project.FocussedPlan = ring as SPUGPlanClass;
			glControl1.RefreshView();
			ucRingManager1.SelectedRing = ring;
			ucRingViewControls1.SelectedRing = ring;

			if ( _RingViewItem != null )
			{
				// Callers in Notification pass false, so tools stay open during ring navigation;
				// only the default closes them.
				if ( closeTools )
					_ToolManager.CloseAllTools();
				if ( basePlane != null )
					basePlane.Visible = true;

				// The new ring's slot 0 view is applied and becomes the mouse reference point,
				// then the trackbar and direction control are set from it.
				EVOpenGLControlState view = ring.GetRingView( 0 );
				EVOpenGLControl gl = _ToolManager.EditView as EVOpenGLControl;
#pragma warning disable RCS1155
				if (gl != null)
				{ 
					gl.SetViewState(view);
					gl.SetMouseRefPoint(view.WorldCentre, false);
				}
#pragma warning restore RCS1155
				dockRingViewControls.Visibility = DockVisibility.Visible;
				ResetRingViewTrackbar();
				ResetRingViewDirection( view );
			}
			// Grid mode and zooming are switched to ring view even when ring is null.
			glControl1.GridMode = EVGridMode.WRingView;
			glControl1.Zoomable = ZoomMode.AllDirections;

			UpdateEnableState();
		}

		private void CloseRingViewMode( bool viewChanged )
		{
			// Focus, show-current-only and zooming are cleared even when ring view is not active;
			// the early return below only skips saving the view and the redraw.
			glControl1.FocussedObject = null;
			if ( _Project != null )
			{
				_Project.FocussedRing = null;
				_Project.FocussedPlan = null;
				_Project.ShowCurrentRingOnly = false;
			}
			if ( ucRingViewControls1 != null )
				ucRingViewControls1.ShowCurrentOnly = false;
			glControl1.Zoomable = ZoomMode.None;
			if ( _RingViewItem == null )
				return;

			EVOpenGLControl gl = _ToolManager.EditView as EVOpenGLControl;
#pragma warning disable RCS1155
			if (gl != null)
			{ 
				// True saves LastViewState, the view from before a temporary change, when one
				// exists; false saves the live viewport. Both write slot 0.
				if (viewChanged)
				{
					// The view may have changed temporarily but some tools need to keep the
					// assoc. ringview up to date
					if (gl.LastViewState != null)
					{
						SPUGBasePlane p = _RingViewItem as SPUGBasePlane;
						if (p != null)
							p.SaveRingView(gl.LastViewState, 0);
					}
				}
				else
				{
					SPUGBasePlane p = _RingViewItem as SPUGBasePlane;
					if (p != null)
						p.SaveRingView(gl.Viewport, 0);
				}
			}
#pragma warning restore RCS1155

			_RingViewItem = null;
			// The EBS lead-in tool is dropped as the current tool when ring view ends.
			if ( _ToolManager.CurrentTool is SPUGEbsLeadinTool )
				_ToolManager.CurrentTool = null;
			glControl1.ResetClipPlanes();
			UpdateEnableState();
			dockRingViewControls.Visibility = DockVisibility.Hidden;
			glControl1.GridMode = EVGridMode.WOrigin;
			_Project.Invalidate( SPInvalidationSet.INVLD_SELECTION );
			glControl1.Update( SPInvalidationSet.INVLD_LAYERS );
			glControl1.RefreshView();
		}

		/// <summary>
		/// Sets the clip-depth slider range for the current ring view; nothing is done when the
		/// controls are absent.
		/// </summary>
		private void ResetRingViewTrackbar()
		{
			if ( ucRingViewControls1 == null )
				return;

			SPUGBasePlane basePlane = _RingViewItem as SPUGBasePlane;
			if ( basePlane != null )
			{
				if ( basePlane.Holes.Count == 0 )
				{
					// A ring without holes gets a fixed range of -0.5 to 0.5.
					ucRingViewControls1.ResetTrackbarLimits( -0.5, 0.5 );
				}
				else
				{
					// The range spans the clip depth of each hole's collar and toe plus 0.5 either
					// side; depths from -2 to 3 give -2.5 to 3.5.
					double min = double.MaxValue;
					double max = double.MinValue;
					foreach ( SPUGHole hole in basePlane.Holes )
					{
						double w = glControl1.WorldToClipZ( hole.Coords );
						min = Math.Min( min, w );
						max = Math.Max( max, w );
						w = glControl1.WorldToClipZ( hole.ToePt );
						min = Math.Min( min, w );
						max = Math.Max( max, w );
					}
					ucRingViewControls1.ResetTrackbarLimits( min - .5, max + .5 );
				}
			}
			else if ( _RingViewItem is SPUGPlanClass )
			{
				// Plans and sections use the control's default limits.
				ucRingViewControls1.ResetTrackbarLimits();
			}
			else if ( _RingViewItem is SectionClass )
			{
				ucRingViewControls1.ResetTrackbarLimits();
			}
		}

		private void ResetRingViewDirection(EVOpenGLControlState viewport)
		{
			// The eye line of the given view state sets the direction shown by the ring view
			// controls.
			ucRingViewControls1.SetRingViewDirection( T3DVector.FromVector3( viewport.EyeLine ) );
		}

		private void ISPalette_SizeChanged()
		{
			// Only a floating palette is resized, to the size its buttons need plus a window
			// caption; a docked palette is left as it is.
			if ( dockISPalette.Dock == DevExpress.XtraBars.Docking.DockingStyle.Float )
				dockISPalette.FloatSize = new System.Drawing.Size( ucISPalette1.NecessaryWidth(), ucISPalette1.NecessaryHeight() + SystemInformation.CaptionHeight );
		}

		private bool FinishAllEdits()
		{
			// Returns true when there is no tool manager; otherwise the tool manager's
			// FinishAllEdits result decides.
			return _ToolManager == null || _ToolManager.FinishAllEdits();
		}
	}
}
