using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Calnoza.WinForms;
using DevExpress.LookAndFeel;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraPrinting;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Controls;

namespace Galmevo.SHOTPlusUG
{
	partial class SPUGMainForm
	{
		private IContainer components;

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		private BarManager barManager1;
		private DockManager dockManager1;
		private DefaultLookAndFeel defaultLookAndFeel1;
		private PrintingSystem printingSystem1;
		private BackgroundWorker backgroundWorker1;
		private System.Windows.Forms.Timer timerNotificationMsg, timerHoleSearchRadius;
		private EVOpenGLControl glControl1;
		private StatusStrip statusStrip1;
		private ToolStripStatusLabel statusLabel, statusCoordinates;
		private ToolStripProgressBar statusProgress;
		private Bar barMainMenu, barViewTools, barDrawingTools, barEBSTools, barLoadingTools;
		private PopupMenu popupMenuTools, popupMenuUndoMenu;
		private PopupControlContainer popupControlContainer2, popupControlContainerText, popupControlContainerRadius;
		private RadioGroup radioGridSpacing;
		private SpinEdit spinTargetRadius;
		private SimpleButton btnTextUp, btnTextLeft, btnTextRight, btnTextDown, btnTextCWise, btnTextAntiCWise, btnTextSmaller, btnTextLarger, btnTextReset;
		private RepositoryItemComboBox repositoryItemComboLayers;
		private BarEditItem barLayerCombo;
		private BarListItem mnuFileRecentFiles;
		private BarCheckItem mnuEditDisplayUnitsMetric, mnuEditDisplayUnitsImperial, mnuDisplayUnitsImperialFeetAndInches, mnuHelpLogfileDebug, mnuViewReverseDrawOrder;
		private BarSubItem mnuFile, mnuFileImport, mnuFileExport, mnuFilePrint, mnuEdit, mnuEditSelect, mnuEditDisplayUnits, mnuView, mnuCalculations,
			mnuTools, mnuToolsAutoLoading, mnuToolsConvert, mnuToolsEbs, mnuToolsGeneralFunctions, mnuToolsHoles, mnuToolsHolesFindHoles, mnuToolsProducts, mnuToolsTies,
			mnuHelp, mnuHelpLogfile;
		private BarButtonItem barButtonNotification, barButtonTargetRadius, barButtonHoleText,
			mnuFileNew, mnuFileOpen, mnuFileClose, mnuFileSave, mnuFileSaveAs, mnuFileSaveAsTemplate, mnuFileExit,
			mnuFileImportTxtFiles, mnuFileImportDxfFiles, mnuFileImportSptHoles, mnuFileImportStrFiles, mnuFileImportSurpacDtm, mnuFileImportSurpacStrings,
			mnuFileExportText, mnuFileExportDXF, mnuFileExportQuantities, mnuFileExportFiringDataCosines, mnuFileExportFiringExtendedCosines, mnuFileExportShotplusT,
			mnuFilePrintPlan, mnuFilePrintRings, mnuFilePrintReports,
			mnuEditUndo, mnuEditRedo, mnuEditCut, mnuEditCopy, mnuEditCopyImage, mnuEditPaste, mnuEditDelete, mnuEditEditSelected,
			mnuEditSelectAll, mnuEditSelectNone, mnuEditSelectLike, mnuEditSelectExact, mnuEditSelectInvert,
			mnuEditBlastProperties, mnuEditBlastOutcomes, mnuEditResourceAvailability, mnuEditResourceCostSchema, mnuEditTemplates, mnuEditProgramSettings,
			mnuViewAll, mnuViewViewEverything, mnuViewCollarsOnly, mnuViewHoleIdsAtCollar, mnuViewZoomAll, mnuViewZoomIn, mnuViewZoomOut, mnuViewUndoZoom,
			mnuViewPlanView, mnuViewGrid, mnuViewLayerManager, mnuViewVisibilityManager, mnuViewWindowManager, mnuViewRingManager, mnuViewTimingDependency,
			mnuViewLoggerAssignment, mnuViewHoleLoading, mnuViewPlanViewWindow, mnuViewHoleTable,
			mnuCalculationsVisualise, mnuCalculationsTimingEnvelope, mnuCalculationsTimingDependency, mnuCalculationsQuantities,
			mnuCalculationsEbsLoggingReport, mnuCalculationsEbsFieldReport, mnuCalculationsProjectCosts,
			mnuToolsPlanTool, mnuToolsSectionTool, mnuToolsAutoLoadingEdit, mnuToolsAutoLoadingApply, mnuToolsAutoLoadingClear,
			mnuToolsEbsAddEbsDetonator, mnuToolsEbsAddSubtractTimes, mnuToolsEbsAdjustIntervals, mnuToolsEbsDeprogramEbs, mnuToolsEbsFindIkonId,
			mnuToolsEbsRemoveTiming, mnuToolsEbsFindHolesInTimeWindow, mnuToolsEbsPreferences, mnuToolsGeneralClipPolylines,
			mnuToolsHolesFindHolesByID, mnuToolsHolesFindHolesByEBSInitID, mnuToolsHolesFindHolesEmpty, mnuToolsHolesFindHolesWithChargingData,
			mnuToolsHolesFindHolesMisfires, mnuToolsHolesFindHolesUnprogrammedEBSInits, mnuToolsHolesFindHolesWirelessDrxID,
			mnuToolsHolesFindHolesWirelessBoosterID, mnuToolsHolesFindHolesNext, mnuToolsReportDesigner,
			mnuHelpContents, mnuHelpRevisions, mnuHelpSendEmailSupport, mnuHelpCheckForUpdates, mnuHelpManageProductKeys, mnuHelpActivation,
			mnuHelpRequestBlastIqLicence, mnuHelpLogfileOpen, mnuHelpLogfileFind, mnuHelpLogfileSessionLog, mnuHelpOpenGLConsole,
			mnuHelpCheckFormsTranslation, mnuHelpTestMethod, mnuHelpRestoreUILayout, mnuHelpAbout,
			mnuEVSelectTool, mnuZoomTool, mnuZoomInTool, mnuZoomOutTool, mnuZoomAllTool, mnuUndoZoomTool, mnuPanTool, mnu3DRotateTool, mnuNorthTool,
			mnuRotateViewsTool, mnuPointTool, mnuTextTool, mnuPolylineTool, mnuPolygonTool, mnuCircleTool, mnuArrowTool, mnuMeasureTool, mnuDimensionTool,
			mnuDrillDirectionTool, mnuDummyTool, mnuHoleLabelTool, mnuTieTool, mnuLoadingTool, mnuLeadinTool,
			mnuEbsLeadinTool, mnuEBSSetTool, mnuEbsDeckSetTool, mnuEbsAdjustTimingTool;
		private DockPanel dockISPalette, dockRingViewControls, dockEBSControls, dockEBSHoleView, dockLayerManager, dockLoggerAssignment,
			dockRingManager, dockTimingDependency, dockViewDataMgr, dockWindowManager;
		private ucISPalette ucISPalette1;
		private ucRingViewControls ucRingViewControls1;
		private ucEBSTool ucEBSTool1;
		private LoadingChart loadingChart1;
		private frmLayerManager frmLayerManager1;
		private ucLoggerAssignment ucLoggerAssignment1;
		private ucRingManager ucRingManager1;
		private ucTimingDependency ucTimingDependency1;
		private ucSPUGViewCustomData ucSPUGViewCustomData1;
		private ucFilterAndSearch ucFilterAndSearch1;
		private ucFloatingWindowManager ucFloatingWindowManager1;

		// Captions and hints come from SPUGMainForm.resx, applied by name at the end.
		private void InitializeComponent()
		{
			components = new Container();
			var resources = new ComponentResourceManager( typeof( SPUGMainForm ) );
			BarManager m = barManager1 = new BarManager( components );
			dockManager1 = new DockManager( components );
			defaultLookAndFeel1 = new DefaultLookAndFeel( components );
			printingSystem1 = new PrintingSystem( components );
			backgroundWorker1 = new BackgroundWorker();
			backgroundWorker1.DoWork += BackgroundWorker1_DoWork;
			backgroundWorker1.RunWorkerCompleted += BackgroundWorker1_RunWorkerCompleted;
			timerNotificationMsg = new System.Windows.Forms.Timer( components ) { Interval = 1000 };
			timerNotificationMsg.Tick += TimerNotificationMsg_Tick;
			timerHoleSearchRadius = new System.Windows.Forms.Timer( components ) { Interval = 2000 };
			timerHoleSearchRadius.Tick += timerHoleSearchRadius_Tick;
			SuspendLayout();

			T I<T>( T item, ItemClickEventHandler click ) where T : BarItem
			{
				if ( click != null )
					item.ItemClick += click;
				return item;
			}
			BarButtonItem B( ItemClickEventHandler click = null ) => I( new BarButtonItem( m, "" ), click );
			BarButtonItem Tool( ItemClickEventHandler click = null ) { var b = B( click ); b.ButtonStyle = BarButtonStyle.Check; return b; }
			BarCheckItem C( ItemClickEventHandler click = null ) => I( new BarCheckItem( m, "" ), click );
			BarSubItem S( params BarItem[] items ) { var s = new BarSubItem( m, "" ); s.AddItems( items ); return s; }
			Bar NewBar( string name, params BarItem[] items ) { var b = new Bar( m, name ); b.AddItems( items ); b.VisibleChanged += Bar_VisibleChanged; return b; }
			PopupControlContainer Popup( BarButtonItem button, Size size, params Control[] content )
			{
				var p = new PopupControlContainer { Manager = m, Size = size };
				p.Controls.AddRange( content );
				button.ButtonStyle = BarButtonStyle.DropDown;
				button.DropDownControl = p;
				return p;
			}

			// Menus
			mnuFile = S(
				mnuFileNew = B( MnuFileNew_ItemClick ),
				mnuFileOpen = B( MnuFileOpen_ItemClick ),
				mnuFileRecentFiles = new BarListItem( m, "" ),
				mnuFileClose = B( MnuFileClose_ItemClick ),
				mnuFileSave = B( MnuFileSave_ItemClick ),
				mnuFileSaveAs = B( MnuFileSaveAs_ItemClick ),
				mnuFileSaveAsTemplate = B( mnuFileSaveAsTemplate_ItemClick ),
				mnuFileImport = S(
					mnuFileImportTxtFiles = B( MnuFileImportTxtFiles_ItemClick ),
					mnuFileImportDxfFiles = B( MnuFileImportDxfFiles_ItemClick ),
					mnuFileImportSptHoles = B( mnuFileImportSptHoles_ItemClick ),
					mnuFileImportStrFiles = B( MnuFileImportStrFiles_ItemClick ),
					mnuFileImportSurpacDtm = B( mnuFileImportSurpacDtm_ItemClick ),
					mnuFileImportSurpacStrings = B( mnuFileImportSurpacStrings_ItemClick ) ),
				mnuFileExport = S(
					mnuFileExportText = B( mnuFileExportText_ItemClick ),
					mnuFileExportDXF = B( mnuFileExportDXF_ItemClick ),
					mnuFileExportQuantities = B( mnuFileExportQuantities_ItemClick ),
					mnuFileExportFiringDataCosines = B( mnuFileExportFiringDataCosines_ItemClick ),
					mnuFileExportFiringExtendedCosines = B( mnuFileExportFiringExtendedCosines_ItemClick ),
					mnuFileExportShotplusT = B( mnuFileExportShotplusT_ItemClick ) ),
				mnuFilePrint = S(
					mnuFilePrintPlan = B( MnuFilePrintPlan_ItemClick ),
					mnuFilePrintRings = B( mnuFilePrintRings_ItemClick ),
					mnuFilePrintReports = B( MnuFilePrintReports_ItemClick ) ),
				mnuFileExit = B( MnuFileExit_ItemClick ) );
			mnuFileRecentFiles.ListItemClick += MnuFileRecentFiles_ListItemClick;

			mnuEdit = S(
				mnuEditUndo = B( MnuEditUndo_ItemClick ),
				mnuEditRedo = B( MnuEditRedo_ItemClick ),
				mnuEditCut = B( MnuEditCut_ItemClick ),
				mnuEditCopy = B( MnuEditCopy_ItemClick ),
				mnuEditCopyImage = B( mnuEditCopyImage_ItemClick ),
				mnuEditPaste = B( MnuEditPaste_ItemClick ),
				mnuEditDelete = B( MnuEditDelete_ItemClick ),
				mnuEditEditSelected = B( MnuEditEditSelected_ItemClick ),
				mnuEditSelect = S(
					mnuEditSelectAll = B( MnuEditSelectAll_ItemClick ),
					mnuEditSelectNone = B( MnuEditSelectNone_ItemClick ),
					mnuEditSelectLike = B( MnuEditSelectLike_ItemClick ),
					mnuEditSelectExact = B( MnuEditSelectExact_ItemClick ),
					mnuEditSelectInvert = B( MnuEditSelectInvert_ItemClick ) ),
				mnuEditBlastProperties = B( MnuEditBlastProperties_ItemClick ),
				mnuEditBlastOutcomes = B( MnuEditBlastOutcomes_ItemClick ),
				mnuEditResourceAvailability = B( MnuEditResourceAvailability_ItemClick ),
				mnuEditResourceCostSchema = B( mnuEditResourceCostSchema_ItemClick ),
				mnuEditTemplates = B( mnuEditTemplates_ItemClick ),
				mnuEditDisplayUnits = S(
					mnuEditDisplayUnitsMetric = C(),
					mnuEditDisplayUnitsImperial = C(),
					mnuDisplayUnitsImperialFeetAndInches = C() ),
				mnuEditProgramSettings = B( MnuEditProgramSettings_ItemClick ) );
			popupMenuUndoMenu = new PopupMenu( m );
			popupMenuUndoMenu.BeforePopup += PopupMenuUndoMenu_BeforePopup;
			mnuEditUndo.ButtonStyle = BarButtonStyle.DropDown;
			mnuEditUndo.DropDownControlMenu = popupMenuUndoMenu;

			mnuView = S(
				mnuViewAll = B( MnuViewAll_ItemClick ),
				mnuViewViewEverything = B( MnuViewViewEverything_ItemClick ),
				mnuViewCollarsOnly = B( MnuViewCollarsOnly_ItemClick ),
				mnuViewHoleIdsAtCollar = B( MnuViewHoleIdsAtCollar_ItemClick ),
				mnuViewReverseDrawOrder = C( MnuViewReverseDrawOrder_ItemClick ),
				mnuViewZoomAll = B( MnuViewZoomAll_ItemClick ),
				mnuViewZoomIn = B( MnuViewZoomIn_ItemClick ),
				mnuViewZoomOut = B( MnuViewZoomOut_ItemClick ),
				mnuViewUndoZoom = B( MnuViewUndoZoom_ItemClick ),
				mnuViewPlanView = B( mnuViewPlanView_ItemClick ),
				mnuViewLayerManager = B( MnuViewLayerManager_ItemClick ),
				mnuViewVisibilityManager = B( MnuViewVisibilityManager_ItemClick ),
				mnuViewRingManager = B( MnuViewRingManager_ItemClick ),
				mnuViewTimingDependency = B( MnuViewTimingDependency_ItemClick ),
				mnuViewLoggerAssignment = B( mnuViewLoggerAssignment_ItemClick ),
				mnuViewWindowManager = B( MnuViewWindowManager_ItemClick ),
				mnuViewHoleLoading = B( MnuViewHoleLoading_ItemClick ),
				mnuViewPlanViewWindow = B( mnuViewPlanViewWindow_ItemClick ),
				mnuViewHoleTable = B( mnuViewHoleTable_ItemClick ) );
			mnuViewHoleIdsAtCollar.ButtonStyle = BarButtonStyle.Check;
			mnuView.Popup += MnuView_Popup;

			mnuCalculations = S(
				mnuCalculationsVisualise = B( MnuCalculationsVisualise_ItemClick ),
				mnuCalculationsTimingEnvelope = B( MnuCalculationsTimingEnvelope_ItemClick ),
				mnuCalculationsTimingDependency = B( MnuCalculationsTimingDependency_ItemClick ),
				mnuCalculationsQuantities = B( MnuCalculationsQuantities_ItemClick ),
				mnuCalculationsEbsLoggingReport = B(),
				mnuCalculationsEbsFieldReport = B(),
				mnuCalculationsProjectCosts = B() );

			mnuTools = S(
				mnuToolsPlanTool = Tool(),
				mnuToolsSectionTool = Tool(),
				mnuToolsAutoLoading = S(
					mnuToolsAutoLoadingEdit = B( MnuToolsAutoLoadingEdit_ItemClick ),
					mnuToolsAutoLoadingApply = B( MnuToolsAutoLoadingApply_ItemClick ),
					mnuToolsAutoLoadingClear = B( MnuToolsAutoLoadingClear_ItemClick ) ),
				mnuToolsConvert = S(),
				mnuToolsEbs = S(
					mnuToolsEbsAddEbsDetonator = B( mnuToolsEbsAddEbsDetonator_ItemClick ),
					mnuToolsEbsAddSubtractTimes = B(),
					mnuToolsEbsAdjustIntervals = B(),
					mnuToolsEbsDeprogramEbs = B( mnuToolsEbsDeprogramEbs_ItemClick ),
					mnuToolsEbsFindIkonId = B( mnuToolsEbsFindIkonId_ItemClick ),
					mnuToolsEbsRemoveTiming = B( mnuToolsEbsRemoveTiming_ItemClick ),
					mnuToolsEbsFindHolesInTimeWindow = B( mnuToolsEbsFindHolesInTimeWindow_ItemClick ),
					mnuToolsEbsPreferences = B( mnuToolsEbsPreferences_ItemClick ) ),
				mnuToolsGeneralFunctions = S(
					mnuToolsGeneralClipPolylines = Tool() ),
				mnuToolsHoles = S(
					mnuToolsHolesFindHoles = S(
						mnuToolsHolesFindHolesByID = B( mnuToolsHolesFindHolesByID_ItemClick ),
						mnuToolsHolesFindHolesByEBSInitID = B( mnuToolsHolesFindHolesByEBSInitID_ItemClick ),
						mnuToolsHolesFindHolesEmpty = B( mnuToolsHolesFindHolesEmpty_ItemClick ),
						mnuToolsHolesFindHolesWithChargingData = B( mnuToolsHolesFindHolesWithChargingData_ItemClick ),
						mnuToolsHolesFindHolesMisfires = B( mnuToolsHolesFindHolesMisfires_ItemClick ),
						mnuToolsHolesFindHolesUnprogrammedEBSInits = B( mnuToolsHolesFindHolesUnprogrammedEBSInits_ItemClick ),
						mnuToolsHolesFindHolesWirelessDrxID = B( mnuToolsHolesFindHolesWirelessDrxID_ItemClick ),
						mnuToolsHolesFindHolesWirelessBoosterID = B( mnuToolsHolesFindHolesWirelessBoosterID_ItemClick ),
						mnuToolsHolesFindHolesNext = B( mnuToolsHolesFindHolesNext_ItemClick ) ) ),
				mnuToolsProducts = S(),
				mnuToolsTies = S(),
				mnuToolsReportDesigner = B() );

			mnuHelp = S(
				mnuHelpContents = B( MnuHelpContents_ItemClick ),
				mnuHelpRevisions = B( MnuHelpRevisions_ItemClick ),
				mnuHelpSendEmailSupport = B( MnuHelpSendEmailSupport_ItemClick ),
				mnuHelpCheckForUpdates = B( mnuHelpCheckForUpdates_ItemClick ),
				mnuHelpManageProductKeys = B( mnuHelpManageProductKeys_ItemClick ),
				mnuHelpActivation = B( MnuHelpActivation_ItemClick ),
				mnuHelpRequestBlastIqLicence = B( mnuHelpRequestBlastIqLicence_ItemClick ),
				mnuHelpLogfile = S(
					mnuHelpLogfileDebug = C( MnuHelpLogfileDebug_ItemClick ),
					mnuHelpLogfileOpen = B( MnuHelpLogfileOpen_ItemClick ),
					mnuHelpLogfileFind = B( MnuHelpLogfileFind_ItemClick ),
					mnuHelpLogfileSessionLog = B( MnuHelpLogfileSessionLog_ItemClick ) ),
				mnuHelpOpenGLConsole = B( MnuHelpOpenGLTestConsole_ItemClick ),
				mnuHelpCheckFormsTranslation = B( MnuHelpCheckFormsTranslation_ItemClick ),
				mnuHelpTestMethod = B( MnuHelpTestMethod_ItemClick ),
				mnuHelpRestoreUILayout = B( MnuHelpRestoreUILayout_ItemClick ),
				mnuHelpAbout = B( MnuHelpAbout_ItemClick ) );
			mnuHelpLogfile.Popup += MnuHelpLogfile_Popup;

			// Tool buttons, the layer combo and the drop-down panels
			repositoryItemComboLayers = new RepositoryItemComboBox();
			barLayerCombo = new BarEditItem( m, "" ) { Edit = repositoryItemComboLayers, Width = 160 };
			barLayerCombo.EditValueChanged += BarLayerCombo_EditValueChanged;
			barButtonNotification = B( BarButtonNotification_ItemClick );
			barButtonNotification.Enabled = false;
			barButtonTargetRadius = B( barButtonTargetRadius_ItemClick );
			barButtonHoleText = B();
			mnuViewGrid = B( mnuViewGrid_ItemClick );

			radioGridSpacing = new RadioGroup { Dock = DockStyle.Fill };
			// One item per EVGridDimension value, in the enum's order (the index is cast to it).
			foreach ( EVGridDimension d in Enum.GetValues( typeof( EVGridDimension ) ) )
				radioGridSpacing.Properties.Items.Add( new RadioGroupItem( d, resources.GetString( "GridDimension." + d ) ?? d.ToString() ) );
			// Set before the handler is wired: the view starts with a 3D grid (SPUGMainForm_Load).
			radioGridSpacing.SelectedIndex = (int)EVGridDimension.Dim3d;
			radioGridSpacing.SelectedIndexChanged += radioGridSpacing_SelectedIndexChanged;
			popupControlContainer2 = Popup( mnuViewGrid, new Size( 120, 6 + 22 * radioGridSpacing.Properties.Items.Count ), radioGridSpacing );
			popupControlContainer2.Popup += popupControlContainer2_Popup;

			spinTargetRadius = new SpinEdit { Dock = DockStyle.Fill };
			spinTargetRadius.Properties.Increment = 0.1M;
			spinTargetRadius.EditValueChanged += spinTargetRadius_EditValueChanged;
			popupControlContainerRadius = Popup( barButtonTargetRadius, new Size( 100, 24 ), spinTargetRadius );

			SimpleButton TB( EventHandler click ) { var b = new SimpleButton { Size = new Size( 72, 26 ) }; b.Click += click; return b; }
			var textButtons = new FlowLayoutPanel { Dock = DockStyle.Fill };
			textButtons.Controls.AddRange( new Control[] {
				btnTextUp = TB( btnTextUp_Click ), btnTextLeft = TB( btnTextLeft_Click ), btnTextRight = TB( btnTextRight_Click ),
				btnTextDown = TB( btnTextDown_Click ), btnTextCWise = TB( btnTextCWise_Click ), btnTextAntiCWise = TB( btnTextAntiCWise_Click ),
				btnTextSmaller = TB( btnTextSmaller_Click ), btnTextLarger = TB( btnTextLarger_Click ), btnTextReset = TB( btnTextReset_Click ) } );
			popupControlContainerText = Popup( barButtonHoleText, new Size( 246, 100 ), textButtons );

			// Bars
			barMainMenu = NewBar( "barMainMenu", mnuFile, mnuEdit, mnuView, mnuCalculations, mnuTools, mnuHelp, barButtonNotification );
			barMainMenu.IsMainMenu = true;
			barViewTools = NewBar( "barViewTools", mnuEditUndo, mnuEditRedo, mnuEVSelectTool = Tool(), mnuZoomTool = Tool(),
				mnuZoomInTool = Tool(), mnuZoomOutTool = Tool(), mnuZoomAllTool = Tool(),
				mnuUndoZoomTool = Tool(), mnuPanTool = Tool(), mnu3DRotateTool = Tool(),
				mnuNorthTool = Tool(), mnuRotateViewsTool = Tool(), mnuViewGrid );
			barDrawingTools = NewBar( "barDrawingTools", barLayerCombo, mnuPointTool = Tool(), mnuTextTool = Tool(),
				mnuPolylineTool = Tool(), mnuPolygonTool = Tool(), mnuCircleTool = Tool(),
				mnuArrowTool = Tool(), mnuMeasureTool = Tool(), mnuDimensionTool = Tool(),
				mnuDrillDirectionTool = Tool() );
			barLoadingTools = NewBar( "barLoadingTools", mnuDummyTool = Tool(), mnuHoleLabelTool = Tool(),
				barButtonHoleText, mnuLoadingTool = Tool(), mnuTieTool = Tool( mnuTieTool_ItemClick ),
				mnuLeadinTool = Tool(), barButtonTargetRadius );
			barEBSTools = NewBar( "barEBSTools", mnuEbsLeadinTool = Tool(), mnuEBSSetTool = Tool(),
				mnuEbsDeckSetTool = Tool(), mnuEbsAdjustTimingTool = Tool() );
			popupMenuTools = new PopupMenu( m );
			m.ItemClick += BarManager1_ItemClick;

			// The 3D view fills what the status bar, panels and bars leave (added first, laid out last).
			glControl1 = new EVOpenGLControl { Dock = DockStyle.Fill };
			glControl1.Load += GlControl1_Load;
			glControl1.Paint += GlControl1_Paint;
			glControl1.Resize += GlControl1_Resize;
			Controls.Add( glControl1 );
			statusStrip1 = new StatusStrip { MinimumSize = new Size( 0, 22 ) };
			statusStrip1.Items.AddRange( new ToolStripItem[] {
				statusLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft },
				statusProgress = new ToolStripProgressBar { Visible = false },
				statusCoordinates = new ToolStripStatusLabel() } );
			Controls.Add( statusStrip1 );

			// Docked panels
			dockManager1.Form = this;
			DockPanel P( DockingStyle dock, bool visible, Control content )
			{
				var p = dockManager1.AddPanel( dock, "" );
				p.Controls.Add( content );
				content.Dock = DockStyle.Fill;
				if ( !visible )
					p.Visibility = DockVisibility.Hidden;
				return p;
			}
			dockRingManager = P( DockingStyle.Left, true, ucRingManager1 = new ucRingManager() );
			dockLayerManager = P( DockingStyle.Left, false, frmLayerManager1 = new frmLayerManager() );
			dockViewDataMgr = P( DockingStyle.Left, false, ucSPUGViewCustomData1 = new ucSPUGViewCustomData() );
			// The hole search sits above the view data in the same panel.
			dockViewDataMgr.Controls.Add( ucFilterAndSearch1 = new ucFilterAndSearch() );
			ucFilterAndSearch1.Dock = DockStyle.Top;
			dockViewDataMgr.Controls.SetChildIndex( ucFilterAndSearch1, 1 );
			dockISPalette = P( DockingStyle.Right, true, ucISPalette1 = new ucISPalette() );
			dockWindowManager = P( DockingStyle.Right, false, ucFloatingWindowManager1 = new ucFloatingWindowManager() );
			dockLoggerAssignment = P( DockingStyle.Right, false, ucLoggerAssignment1 = new ucLoggerAssignment() );
			dockEBSHoleView = P( DockingStyle.Right, false, loadingChart1 = new LoadingChart() );
			dockTimingDependency = P( DockingStyle.Bottom, false, ucTimingDependency1 = new ucTimingDependency() );
			dockEBSControls = P( DockingStyle.Bottom, true, ucEBSTool1 = new ucEBSTool() );
			dockRingViewControls = P( DockingStyle.Bottom, false, ucRingViewControls1 = new ucRingViewControls() );
			dockRingViewControls.VisibilityChanged += dockRingViewControls_VisibilityChanged;

			// The bars go on last so they sit outermost at the top.
			m.Form = this;

			AllowDrop = true;
			ClientSize = new Size( 1200, 800 );
			Name = "SPUGMainForm";
			Load += SPUGMainForm_Load;
			Shown += SPUGMainForm_Shown;
			FormClosing += SPUGMainForm_FormClosing;
			DragDrop += SPUGMainForm_DragDrop;
			DragEnter += SPUGMainForm_DragEnter;
			DragOver += SPUGMainForm_DragOver;

			// Every bar item and control gets its field's name; captions and texts come by that name.
			resources.ApplyResources( this, "$this" );
			foreach ( Bar bar in m.Bars )
				resources.ApplyResources( bar, bar.BarName );
			foreach ( FieldInfo f in typeof( SPUGMainForm ).GetFields( BindingFlags.NonPublic | BindingFlags.Instance ) )
			{
				object o = f.GetValue( this );
				if ( o is BarItem item )
					item.Name = f.Name;
				else if ( o is Control c )
					c.Name = f.Name;
				else
					continue;
				resources.ApplyResources( o, f.Name );
			}
			ResumeLayout( false );
			PerformLayout();
		}
	}
}
