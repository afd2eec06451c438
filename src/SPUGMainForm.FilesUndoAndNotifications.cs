/*
 * Manages the life of the open blast project (create, open, save and close) and wires each new
 * SPUGBlast into the views, tool manager and notification system. NewFile and OpenFile build a
 * fresh SPUGBlast, attach the same set of views, register it with NotificationMgr, make it the
 * global BlastContext and hand it to the docked controls. SaveFile copies viewport, hole
 * visibility, ring tree and ring-view state into UIDefaults, and OpenFile reads that state back.
 * The _FormLoaded and _FormClosing flags gate OpenGL painting. The rest covers undo and redo
 * menus, zoom commands, analytics payloads and a taskbar toast whose button stays enabled for a
 * limited time.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using Calnoza.Utils.IO;
using Calnoza.WinForms;

using Galmevo.Utils;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Controls;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Entities;
using Galmevo.SPUground.Controls;
using Galmevo.SHOTPlusUG.Properties;
using Galmevo.SHOTPlusUG.Forms;

using SHOTPlus.Services;
using SHOTPlus.Utils;
using Galmevo.RMLibrary;
using RMLIB;


namespace Galmevo.SHOTPlusUG
{	
	public partial class SPUGMainForm : DevExpress.XtraEditors.XtraForm, System.ComponentModel.ISynchronizeInvoke, INotifyObserver
	{
		private void NewFile()
		{
            AppUtils.LogInfo("Begin NewFile()");
            // These start empty and are filled by the header dialog through ref parameters;
            // template comes back through out and stays empty when no template is chosen.
            string title = "";
			string desc = "";
			string author = "";
            string reference = "";
            string mine = "";
            string location = "";
            string comment = "";
            string template = string.Empty;

			// A false result means the dialog was cancelled: only _FileName is cleared, and the
			// current _Project is not replaced.
			if (!frmEditProjectHeader.Execute(this, ref title, ref desc, ref author, ref mine, ref location, ref reference, ref comment, out template, true, false))
			{
				_FileName = "";
				return;
			}

			AppSettingsMgr.DeRegisterDataModules();

			_Project = new SPUGBlast();

            // An empty template skips reading. If the read throws, the partly filled project is
            // discarded for a blank SPUGBlast, so the header values below still land on a usable
            // project.
            if (template != "")
            {
                try
                {
                    _Project.ReadTemplate(template);
                }
                catch (Exception ex)
                {
                    AppUtils.LogInfo(string.Format("Unable to read template: {0}", ex.ToString()));
                    XtraMessageBox.Show(this, Galmevo.SHOTPlusUG.Properties.strResources.stCantReadTemplate);
                    _Project = new SPUGBlast();
                }
            }

			// Code elsewhere reaches the project through BlastContext.Context rather than
			// _Project, so it is published here before the views are attached.
			BlastContext.Context = _Project;

			// The dialog values are written after the template read, so they overwrite any header
			// fields the template supplied. The dialog's reference value goes into
			// BlastHeader.Customer.
			_Project.FileHeader.Title = title;
			_Project.FileHeader.Description = desc;
			_Project.FileHeader.Author = author;

            _Project.BlastHeader.Customer = reference;
            _Project.BlastHeader.Mine = mine;
            _Project.BlastHeader.Location = location;
            _Project.BlastHeader.Comment = comment;

            // OpenFile attaches the same seven views; keep both lists in step when adding a view.
            _Project.AttachView(frmLayerManager1);
			_Project.AttachView(glControl1);
			_Project.AttachView(ucRingManager1);
            _Project.AttachView(ucTimingDependency1);
            _Project.AttachView(ucLoggerAssignment1);
            _Project.AttachView(ucSPUGViewCustomData1);
            _Project.AttachView(ucFilterAndSearch1);

			NotificationMgr.RegisterObserver(_Project);

			glControl1.ToolManager = _ToolManager;

            AppUtils.LogInfo(string.Format("Created project Guid: {0} Author: {1} Title: {2}", _Project.BlastHeader.Guid.ToString(), _Project.FileHeader.Author, _Project.FileHeader.Title));

			_ToolManager.EntityOwner = _Project;

			_Project.RefreshViews();

			// Each docked control gets its own reference to the project. Any control left out here
			// would keep pointing at the previous project.
			ucRingManager1.Project = _Project;
			ucTimingDependency1.Project = _Project;
			ucLoggerAssignment1.Project = _Project;
			ucISPalette1.Initialize(_Project.Resources, _Project.PickLists);
			ucSPUGViewCustomData1.Initialise(_Project, _ToolManager);
            ucFilterAndSearch1.Initialise(_Project, _ToolManager);
            ucRingViewControls1.Project = _Project;

			// A new project has no file yet, so _FileName stays empty until a file name is set
			// elsewhere.
			_FileName = "";

			SetFormCaption();
			SetupViewports();
            PopulateLayerCombo();

            // A new project takes the auto-connect distance from the user preference
            // "AutoConnectDist" (default 1), converted into display distance units. OpenFile reads
            // the project's own SPDefaultValues instead.
            this.spinTargetRadius.Value = (decimal)Galmevo.Utils.UnitsMgr.Convert(PreferenceMgr.UserData.asDouble("AutoConnectDist", 1), UnitType.Distance);

            SetStatus(strResources.stCreatedNewFile);
			SetModified();
			UpdateEnableState();
			glControl1.Invalidate();
		}

		/// <summary>
		/// Expects _FileName to be set before the call. The current ring view and project are torn
		/// down before anything is read.
		/// </summary>
		private void OpenFile()
		{
			AppUtils.LogInfo("Begin OpenFile() file name: " + _FileName);
            AppUtils.LogSession("Begin OpenFile() file name: " + _FileName);

			CloseRingViewMode(false);
			ReleaseProject();

            // The file goes into the recent-files menu before the read is tried, so a file that
            // fails to open still appears there.
            _LastFilePath = System.IO.Path.GetFullPath(_FileName);
            AddToMostRecentFiles(_FileName, mnuFileRecentFiles);

            AppSettingsMgr.DeRegisterDataModules();
            
            // The global context is cleared while loading, so nothing reaches the released project
            // through BlastContext during the read.
            Galmevo.CommonDesign.BlastContext.Context = null;

            Cursor.Current = Cursors.WaitCursor;

			// The finally block restores the cursor even when a catch below returns early.
			try
			{
				_Project = new SPUGBlast();

				// ReadFile takes no path, so the file name has to be on DataFileMgr first.
				_Project.DataFileMgr.Filename = _FileName;
				try
				{
					_Project.ReadFile(true);
				}
                catch (System.Reflection.ReflectionTypeLoadException ex)
                {
                    // Builds one log entry per loader exception: its message, plus the fusion log
                    // when it is a FileNotFoundException that carries one, then a blank line. This
                    // catch must stay ahead of the general Exception catch, or it would never run.
                    StringBuilder errBuilder = new StringBuilder();
                    foreach (Exception expt in ex.LoaderExceptions)
                    {
                        errBuilder.AppendLine(expt.Message);
                        var fileNotFoundException = expt as FileNotFoundException;
                        if (fileNotFoundException != null)
                        {
                            if (!String.IsNullOrEmpty(fileNotFoundException.FusionLog))
                            {
                                errBuilder.AppendLine("Fusion Log:");
                                errBuilder.AppendLine(fileNotFoundException.FusionLog);
                            }
                        }
                        errBuilder.AppendLine();
                    }
                    AppUtils.LogError(errBuilder.ToString());

                    // With _Project set to null, UpdateEnableState treats the form as having no
                    // open project after the failed load.
                    _Project = null;

                    UpdateEnableState();

                    System.Windows.Forms.MessageBox.Show("Loader exception error. Please forward log file to support@vendor.example");
                    return;
                }

				catch (Exception ex)
				{
                    AppUtils.LogException(ex);

					_Project = null;

					UpdateEnableState();

					System.Windows.Forms.MessageBox.Show(strResources.stOpenError);
					return;
				}

				// A read-only file still opens; the user is only warned.
				if (_Project.DataFileMgr.ReadOnly)
				{
                    MessageBoxEnh.Show(strResources.stFileReadOnly);
				}

				_Project.AttachView(frmLayerManager1);
				_Project.AttachView(glControl1);
				_Project.AttachView(ucRingManager1);
                _Project.AttachView(ucTimingDependency1);
                _Project.AttachView(ucLoggerAssignment1);
                _Project.AttachView(ucSPUGViewCustomData1);
                _Project.AttachView(ucFilterAndSearch1);

				glControl1.ToolManager = _ToolManager;

				NotificationMgr.RegisterObserver(_Project);
                AppUtils.LogInfo(string.Format("Opened project Guid: {0} Author: {1} Title: {2}", _Project.BlastHeader.Guid.ToString(), _Project.FileHeader.Author, _Project.FileHeader.Title));

               	BlastContext.Context = _Project;

				_ToolManager.EntityOwner = _Project;

				ucRingManager1.Project = _Project;
				ucTimingDependency1.Project = _Project;
                ucLoggerAssignment1.Project = _Project;
				ucISPalette1.Initialize(_Project.Resources, _Project.PickLists);
				ucSPUGViewCustomData1.Initialise(_Project, _ToolManager);
                ucFilterAndSearch1.Initialise(_Project, _ToolManager);
                ucRingViewControls1.Project = _Project;

				// Hole visibility saved by SaveFile is restored when present. Files without it
				// keep the manager's own defaults.
				if (_Project.UIDefaults.HoleVisibility != null)
				{
					_Project.HoleVisibilityMgr.AssignData(_Project.UIDefaults.HoleVisibility);
				}

				// The grid setting comes from the user preference, not the file, and is pushed
				// into the hole visibility manager. It overrides the Grid entry just restored from
				// the file.
				glControl1.ShowGrid = AppUtils.UserData.asBool("General/ShowGrid", true);

				_Project.HoleVisibilityMgr.SetVisible(SPHoleVisibilityType.Grid, glControl1.ShowGrid);

				// The file name is set again after loading, so DataFileMgr holds _FileName
				// whatever ReadFile did to it.
				_Project.DataFileMgr.Filename = _FileName;

				SetFormCaption();
				SetModified();
				SetStatusSimple(string.Format(strResources.stOpenedFile, Path.GetFileName(_FileName)));
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
			// Reached only after a successful read, because both catch blocks return.
			UpdateEnableState();

			SetupViewports();

			// A saved viewport is restored in the order assign, projection change, viewport setup,
			// clip-plane reset. Without one, the view zooms to fit everything.
			if (_Project.UIDefaults.MainWindowState != null)
			{
				glControl1.Viewport.AssignData(_Project.UIDefaults.MainWindowState);
				glControl1.ProjectionChanged();
				glControl1.SetupViewport();
				glControl1.ResetClipPlanes();
			}
			else
			{
				glControl1.ZoomAll();
			}
            glControl1.InitialiseMouseReference();

			glControl1.Invalidate();

			// These two invalidation flags are cleared before the refresh, so this refresh does
			// not act on them.
			_Project.LayerManager.DataState.Clear(SPInvalidationSet.INVLD_MATBOUNDS);
			_Project.LayerManager.DataState.Clear(SPInvalidationSet.INVLD_EBSTIMINGOBJ);
			_Project.RefreshViews();

			if (!String.IsNullOrEmpty(_Project.UIDefaults.RingManagerTreeState))
			{
				ucRingManager1.TreeListViewState = _Project.UIDefaults.RingManagerTreeState;
			}

            // Ring view is re-entered with the ring whose Guid SaveFile stored. SaveFile stores
            // Guid.Empty when the ring-view item is not an SPUGBasePlane.
            if (_Project.UIDefaults.InRingView)
			{
				EnterRingViewMode(_Project.RingByGuid(_Project.UIDefaults.RingViewId), true);
			}

            PopulateLayerCombo();

            // BlastContext.Context was set to _Project above, so this reads the loaded file's
            // auto-connect distance.
            this.spinTargetRadius.Value = (decimal)Galmevo.Utils.UnitsMgr.Convert(Galmevo.CommonDesign.BlastContext.Context.SPDefaultValues.AutoConnectDist, UnitType.Distance);

            AnalyticsService.Instance.TrackEvent("FileOpened", GetFileInfoForAnalytics(_FileName));
            AnalyticsService.Instance.TrackEvent("Settings", GetSettingsInfoForAnalytics());
        }

		/// <summary>
		/// Requires an open _Project and a chosen _FileName. The UI state captured below is what
		/// OpenFile restores on the next open.
		/// </summary>
		private void SaveFile()
		{
			AppUtils.LogInfo("Begin saveFile() file name: " + _FileName);
            AppUtils.LogSession("Begin save file name: " + _FileName);

			_Project.DataFileMgr.Filename = _FileName;
			// The thumbnail is rendered from the current OpenGL view when the file is saved.
			_Project.DataFileMgr.Thumbnail = glControl1.GetThumbnail();

			_Project.UIDefaults.MainWindowState = glControl1.Viewport;
			_Project.UIDefaults.HoleVisibility = _Project.HoleVisibilityMgr;
			_Project.UIDefaults.RingManagerTreeState = ucRingManager1.TreeListViewState;
			_Project.UIDefaults.InRingView = (_RingViewItem != null);
			// Example: in ring view on an SPUGBasePlane, InRingView is true and its GlobalId is
			// stored. Outside ring view, InRingView is false and Guid.Empty is stored.
			_Project.UIDefaults.RingViewId = _RingViewItem is SPUGBasePlane ? _RingViewItem.GlobalId : Guid.Empty;

			Cursor.Current = Cursors.WaitCursor;
			// If SaveFile throws, the cursor is still restored, but the exception propagates, so
			// IsDirty is not cleared and the file stays marked modified.
			try
			{
				_Project.SaveFile();
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}

			_Project.IsDirty = false;

			SetModified();
			SetStatus(strResources.stFileSaved);

			AnalyticsService.Instance.TrackEvent("FileSaved", GetFileInfoForAnalytics(_FileName));
        }

		/// <summary>
		/// Returns true when no project is open or the project was closed. Returns false only when
		/// CheckSave reports cancel (0). Both "don't save" (1) and "saved" (2) go on to close.
		/// </summary>
		private bool CloseFile()
		{
            if (_Project == null)
            {
                return true;
            }
            AppUtils.LogInfo("Begin CloseFile()");

			if (CheckSave() == 0)
			{
				return false;
			}

			CloseRingViewMode(false);
			ReleaseProject();

			// Clearing the file name leaves the form with no file, which SetFormCaption and
			// UpdateEnableState below then show.
			_FileName = "";

			glControl1.RefreshViewImmediate();
			Invalidate();
			Refresh();

			// While _FormClosing is true, GlControl1_Paint and GlControl1_Resize return early, so
			// the OpenGL control draws nothing during these calls. The flag is reset before
			// returning.
			_FormClosing = true;
			SetStatus(strResources.stFileClosed);
			SetFormCaption();
			SetModified();
			SaveBarLayout();
			UpdateEnableState();
            PopulateLayerCombo();

            _FormClosing = false;

			return true;
		}

		/// <summary>
		///     Returns : 0 = Cancel, 1 = Don't Save , 2 = Saved. </summary>
		private int CheckSave(string wishToSaveMsg = null)
		{
			// finish all edits; e.g. if in middle of move point, end move point
			// or if changing a point property make sure that edit box data is stored

            // Be aware this will prevent shutdown or close when user is typing in a
            // text entry in an inspection grid
			if (!FinishAllEdits())
            {
				// If edits cannot be finished, the result is the same as the user pressing Cancel.
				return 0;
            }

			// With no project or no unsaved changes, the result is 2, so callers go ahead as if
			// the file had been saved.
			if (_Project != null && _Project.IsDirty)
			{
				switch (MessageBoxEnh.Show(wishToSaveMsg ?? strResources.stWishToSave, strResources.stConfirmation, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
				{
                    case DialogResult.Yes:
						// Yes goes through the same handler as the File > Save menu item, and 2 is
						// returned once that handler returns.
						MnuFileSave_ItemClick(null, null);
                        return 2;
					case DialogResult.No:
						// Choosing not to save also clears the recovery file, so the discarded
						// changes are not offered back later.
						_Project.DataFileMgr.ClearRecoveryFile();
                        return 1;
                    case DialogResult.Cancel:
                        return 0;
            		// Any other dialog result is treated as Cancel.
            		default:
                        return 0;
				}
			}

			return 2;
		}

		/// <summary>
		/// Runs on the background worker thread. It builds a FontEdit, initialises its properties
		/// between BeginInit and EndInit, and disposes it when the using block ends; the log lines
		/// mark its start and end.
		/// </summary>
		private void BackgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			AppUtils.LogInfo("Started loading fonts");

			using (var d = new FontEdit())
			{
				((ISupportInitialize)d.Properties).BeginInit();
				d.Name = "fontEdit1";
				((ISupportInitialize)d.Properties).EndInit();
			}
		}

		private void BackgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			AppUtils.LogInfo("Finished loading fonts");
		}

		void GlControl1_Load(object sender, EventArgs e)
		{
			// Until this flag is set, paint and resize events are ignored, so the viewport is
			// first set up here.
			_FormLoaded = true;
			glControl1.Perspective = START_IN_PERSPECTIVE;
			glControl1.SetupViewport();
			OutputOpenGLDetails(glControl1);
		}

		void GlControl1_Paint(object sender, PaintEventArgs e)
		{
			// Skips drawing before the control has loaded and while CloseFile is tearing the
			// project down.
			if (!_FormLoaded || _FormClosing) return;

			glControl1.DoPaint();
		}

		void GlControl1_Resize(object sender, EventArgs e)
		{
			if (!_FormLoaded || this._FormClosing) return;

			glControl1.ResizeWindow();
			glControl1.Invalidate();
		}

		private void MnuEditUndo_ItemClick(object sender, ItemClickEventArgs e)
		{
            // The undo and redo handlers do nothing when no project is open.
            if (_Project == null)
            {
                return;
            }
			// The selection is cleared before the undo is applied, so nothing stays selected
			// across the change.
			_Project.SelectNone();

			_Project.UndoManager.Undo();
			_Project.RefreshViews();

			// The palette is resynchronised with the project resources only when its dock is
			// visible.
			if (dockISPalette.Visibility == DockVisibility.Visible)
				ucISPalette1.Sync(_Project.Resources);

			UpdateEnableState();

			SetModified();

			// The NotificationUpdate goes out through NotificationMgr, which the project was
			// registered with in NewFile and OpenFile.
			NotificationMgr.PostNotification(new NotificationUpdate());
		}

		private void MnuEditRedo_ItemClick(object sender, ItemClickEventArgs e)
		{
            if (_Project == null)
            {
                return;
            }

			_Project.SelectNone();

			_Project.UndoManager.Redo();
			_Project.RefreshViews();

			UpdateEnableState();

			SetModified();

			NotificationMgr.PostNotification(new NotificationUpdate());
		}

		private void PopupMenuUndo_ItemClick(object sender, ItemClickEventArgs e)
		{
            if (_Project == null)
            {
                return;
            }
            // Tag is the item's position in AllUndoDescriptions, and Tag + 1 undos are run.
            // Example: the item with Tag 2 runs Undo for L = 0, 1 and 2, which is three steps.
            for (int L = 0 ; L <= (int)e.Item.Tag ; L++)
				_Project.UndoManager.Undo();

			_Project.RefreshViews();

			UpdateEnableState();

			NotificationMgr.PostNotification(new NotificationUpdate());
		}

		private void PopupMenuUndoMenu_BeforePopup(object sender, CancelEventArgs e)
		{
			// The menu is rebuilt each time it opens. Links are cleared before the null check, so
			// with no project the menu opens empty.
			popupMenuUndoMenu.ClearLinks();
            if (_Project == null)
            {
                return;
            }
			int pos = 0;

            // Each description becomes a button whose Tag is its zero-based position, which
            // PopupMenuUndo_ItemClick turns into a count of undo steps.
            foreach(string desc in _Project.UndoManager.AllUndoDescriptions())
			{
				BarItem item = new BarButtonItem(this.barManager1, desc);
				item.ItemClick += new ItemClickEventHandler(PopupMenuUndo_ItemClick);
				item.Tag = pos;
                ++pos;
                popupMenuUndoMenu.AddItem(item);
			}
		}

		private void MnuViewAll_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (_Project != null)
			{
				// Every layer and every hole is made visible again, then the views are redrawn.
				_Project.LayerManager.ShowAll();
				_Project.HoleVisibilityMgr.ShowAllHoles();
				_Project.RefreshViews();
			}
		}

		private void MnuViewZoomAll_ItemClick(object sender, ItemClickEventArgs e)
		{
			// The zoom commands act on whichever edit view the tool manager currently holds.
			_ToolManager.EditView.ZoomAll();
		}

		private void MnuViewZoomIn_ItemClick(object sender, ItemClickEventArgs e)
		{
			_ToolManager.EditView.ZoomIn();
		}

		private void MnuViewZoomOut_ItemClick(object sender, ItemClickEventArgs e)
		{
			_ToolManager.EditView.ZoomOut();
		}

		private void MnuViewUndoZoom_ItemClick(object sender, ItemClickEventArgs e)
		{
			_ToolManager.EditView.UndoZoom();
		}

		private void mnuViewPlanView_ItemClick(object sender, ItemClickEventArgs e)
		{
			this.glControl1.SetViewPlanSkew();
			this.glControl1.RefreshViewImmediate();
		}

        /// <summary>
        /// With no project the dictionary is empty. Extension and size are added only for an
        /// existing file, so "plan.dat" gives FileExtension ".DAT". Any error from FileInfo is
        /// swallowed, so analytics never stop an open or a save.
        /// </summary>
        private IDictionary<string, string> GetFileInfoForAnalytics(string filePath = null)
        {
            var builder = new AnalyticsDataBuilder();

            if (_Project != null)
            {
                // The path is trimmed, so a path of only spaces is treated as missing.
                filePath = filePath?.Trim();

                if (!string.IsNullOrEmpty(filePath))
                {
                    try
                    {
                        var finfo = new System.IO.FileInfo(filePath);

                        if (finfo.Exists)
                        {
                            builder.Add("FileExtension", finfo.Extension?.ToUpper());
                            builder.AddAmountOfBytes("FileSize", finfo.Length);
                        }
                    }
                    catch
                    {
                        // Ignore Exceptions
                    }
                }

                // The application version comes from the project's file header. When FileHeader is
                // null, a null value is passed to Add.
                builder.Add("FileCreatedWithApplicationVersion", _Project.FileHeader?.ApplicationVersion);
            }

            return builder.ToDictionary();
        }

        /// <summary>
        /// With no project the dictionary is empty. Otherwise it records the UI language, the unit
        /// system and a fixed set of user-data values, each named by a section and a key.
        /// </summary>
        private IDictionary<string, string> GetSettingsInfoForAnalytics()
        {
            var builder = new SettingsAnalyticsDataBuilder();

            if (_Project != null)
            {
                builder.Add("Language", LocalizationMgr.CurrentCultureDisplayName);

                builder.Add("MeasurementSystem", UnitsMgr.IsMetric ? "Metric" : "Imperial");

                builder.AddUserDataBool("General", "AdvancedSound");
                builder.AddUserDataBool("General", "BlackBackground");
                builder.AddUserDataBool("General", "ComPortFullList");
                builder.AddUserDataBool("General", "Full3DRotate");
                builder.AddUserDataBool("General", "FullDXFBlocks");
                builder.AddUserDataBool("General", "MouseWheelZoom");
                builder.AddUserDataBool("General", "ShowAlerts");
                builder.AddUserDataBool("General", "ShowHints");
                builder.AddUserDataBool("General", "ShowProgramStartup");
                builder.AddUserDataBool("General", "SnapObjects");
                builder.AddUserDataBool("General", "SnapSelectedOnly");
                builder.AddUserDataBool("General", "UseLayerColors");
                builder.AddUserDataBool("General", "UseSound");

                // These loading-chart keys are read as LoadDiaShowPosition values rather than
                // plain numbers.
                builder.AddEnum<LoadDiaShowPosition>("LoadingChart", "ExplPosition");
                builder.AddEnum<LoadDiaShowPosition>("LoadingChart", "InitSysPosition");
                builder.AddEnum<LoadDiaShowPosition>("LoadingChart", "InterceptPosition");
                builder.AddEnum<LoadDiaShowPosition>("LoadingChart", "RLPosition");
                builder.AddUserDataBool("LoadingChart", "ShowDiameter");
                builder.AddUserDataBool("LoadingChart", "ShowGrade");
                builder.AddUserDataBool("LoadingChart", "ShowHoleID");
                builder.AddUserDataBool("LoadingChart", "ShowPowderFactor");
                builder.AddUserDataBool("LoadingChart", "ShowWater");

                builder.AddUserDataBool("Recovery", "AutoRecovery");
                builder.AddUserDataInteger("Recovery", "MaxBackupCopies");
                builder.AddUserDataInteger("Recovery", "Interval");

                builder.AddUserDataBool("DefaultValues", "AutoTieConnect");
                builder.AddUserDataBool("DefaultValues", "AutoFlipTies");
                builder.AddUserDataBool("DefaultValues", "UseColorTies");
                builder.AddUserDataInteger("DefaultValues", "EBSModel");
                builder.AddUserDataBool("DefaultValues", "EBSUseNotionalCoords");
                builder.AddUserDataBool("DefaultValues", "AllowMultiTieConnect");

                builder.AddUserDataBool("SPDesignData", "EBSApplyIDsAndDelaysFromUploads");
                builder.AddUserDataDouble("SPDesignData", "EBSInterDeckDelay1");
                builder.AddUserDataDouble("SPDesignData", "EBSIntraDeckDelay1");
                builder.AddUserDataDouble("SPDesignData", "EBSMaxFiringTime");
                builder.AddUserDataBool("SPDesignData", "EBSSupportIkon2Dets");
                builder.AddUserDataBool("SPDesignData", "EBSSupportReload");
                builder.AddUserDataBool("SPDesignData", "EBSMarkManualTimes");
                builder.AddUserDataBool("SPDesignData", "EBSStrataTiming");
                builder.AddUserDataBool("SPDesignData", "PREF_EBSSUBMSTIMES");
                builder.AddUserDataBool("SPDesignData", "LockDesign");
                builder.AddUserDataBool("SPDesignData", "PackagedPrimers");
                builder.AddUserDataBool("SPDesignData", "ShowFirstTimeOnly");
                builder.AddUserDataBool("SPDesignData", "UseBackfillTolerance");
                builder.AddUserDataBool("SPDesignData", "UseNomTimesOnly");
                builder.AddUserDataBool("SPDesignData", "EBSUseOffsets");
                builder.AddUserDataBool("SPDesignData", "UsePrimerWeight");

                builder.AddUserDataBool("SPDesignData", RMSelectorMgr.PREF_USEPILLOWDECKS);
                builder.AddUserDataDouble(RMLibraryMgr.PREF_NODENAME, RMSelectorMgr.PREF_INHOLEWASTE);
                builder.AddUserDataDouble(RMLibraryMgr.PREF_NODENAME, RMSelectorMgr.PREF_MAXPRIMERSTANDOFF);
                builder.AddUserDataDouble(RMLibraryMgr.PREF_NODENAME, RMSelectorMgr.PREF_SURFACEMINTAIL);
                builder.AddUserDataDouble(RMLibraryMgr.PREF_NODENAME, RMSelectorMgr.PREF_SURFACEWASTE);

                builder.AddUserDataDouble(SPUserSettings.PREF_NODENAME, SPUserSettings.PREF_ExceptionLoadingTolerance);
                builder.AddUserDataBool(SPUserSettings.PREF_NODENAME, SPUserSettings.PREF_ExceptionRechargeInDays);
                builder.AddUserDataDouble(SPUserSettings.PREF_NODENAME, SPUserSettings.PREF_ExceptionRechargeMax);
                builder.AddUserDataDouble(SPUserSettings.PREF_NODENAME, SPUserSettings.PREF_ExceptionRechargeMin);
                builder.AddUserDataDouble(SPUserSettings.PREF_NODENAME, SPUserSettings.PREF_ExceptionPowderFactorMax);
                builder.AddUserDataDouble(SPUserSettings.PREF_NODENAME, SPUserSettings.PREF_ExceptionPowderFactorMin);
            }

            return builder.ToDictionary();
        }

        private void TrackUpdates()
        {
            try
            {
                // The current version is stored before the comparison, so the next start compares
                // against this run.
                Version lastVersion = CommonUtils.GetVersionAtLastRun();
                // If ProductVersion does not parse as a Version, the exception is swallowed by the
                // catch below and no event is sent.
                Version currentVersion = new Version(Application.ProductVersion);
                CommonUtils.UpdateVersionAtLastRun(currentVersion);

                // If lastVersion is null then this is the first time the application has been used
                if (lastVersion == null)
                {
                    AnalyticsService.Instance.TrackEvent("ApplicationFirstUse");
                }
                else
                {
                    var data = new Dictionary<string, string>
                    {
                        { "PreviousApplicationVersion", lastVersion.ToString() }
                    };

                    // Equal versions send no event; only a higher or a lower current version is
                    // reported, with the previous version attached.
                    if (lastVersion < currentVersion)
                    {
                        // Upgrade
                        AnalyticsService.Instance.TrackEvent("ApplicationUpdated", data);
                    }
                    else if (lastVersion > currentVersion)
                    {
                        // Downgrade
                        AnalyticsService.Instance.TrackEvent("ApplicationDowngraded", data);
                    }
                }
            }
            catch
            {
                // Ignore Exceptions
            }
        }

        private void SetNotificationWindow()
        {
            // The notifier is created and styled once, then reused for every later notification.
            if (_TaskbarNotifier == null)
            {
                _TaskbarNotifier = new TaskbarNotifier();

                _TaskbarNotifier.SetBackgroundBitmap(Color.FromArgb(255, 0, 255));
                _TaskbarNotifier.SetCloseBitmap(Color.FromArgb(255, 0, 255), new Point(306, 40));
                _TaskbarNotifier.TitleRectangle = new Rectangle(176, 34, 125, 28);
                _TaskbarNotifier.ContentRectangle = new Rectangle(120, 63, 183, 50);
                _TaskbarNotifier.CloseClickable = true;
            }
        }

        private void ShowNotification(string title, string msg)
        {
            SetNotificationWindow();

            // A notification arrives while one is still on screen, or before a parent is set, is
            // dropped. The last caption, message and time then keep the earlier values.
            if ((!_TaskbarNotifier.Visible) && (_TaskbarNotifierParent != null))
            {
                // The toast is placed at the bottom-right corner of the parent's client area,
                // converted to screen coordinates.
                Point toaster = _TaskbarNotifierParent.PointToScreen(new Point(_TaskbarNotifierParent.ClientRectangle.Right, _TaskbarNotifierParent.ClientRectangle.Bottom));

                _LastTaskbarNotifierCaption = title;
                _LastTaskbarNotifierMessage = msg;
                _LastTaskbarNotifierTime = DateTime.Now;

                _TaskbarNotifier.Show(title, msg, 500, 3000, 500, toaster);

                // Enabling the button and the timer starts the window that
                // TimerNotificationMsg_Tick closes.
                barButtonNotification.Enabled = true;
                timerNotificationMsg.Enabled = true;
            }
        }

        private void TimerNotificationMsg_Tick(object sender, EventArgs e)
        {
            // On the first tick more than 180 seconds after the last shown notification, both the
            // timer and the notification button are disabled. The button therefore stays usable
            // for about three minutes.
            if (DateTime.Now.Subtract(_LastTaskbarNotifierTime).TotalSeconds > 180)
            {
                timerNotificationMsg.Enabled = false;
                barButtonNotification.Enabled = false;
            }
        }
    }
}
