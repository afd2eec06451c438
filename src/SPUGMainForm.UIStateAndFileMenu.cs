/*
 * Keeps the main window's caption, tools, menus and toolbars in step with the open project, the
 * product variant and the feature flags, and handles the File menu commands for new, open, save,
 * save as, template, close and import. Most methods read the shared `_Project` field, and for the
 * whole UI a null project means no document is open. Toolbar visibility combines a per-bar user
 * preference held in `_BarVisibility` with conditions set by the program. Code that changes bars
 * sets `_UserSetBarVisibility` to false first, so `Bar_VisibleChanged` does not store those
 * changes as user choices. `_FileName` carries the current document path between the file
 * handlers, and `_LastFilePath` supplies the dialog start folder when there is no file name.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Calnoza.WinForms;
using Calnoza.Utils;
using SHOTPlus.Services;
using Galmevo.CommonDesign;
using Galmevo.SHOTPlusUG.Properties;
using Galmevo.SPUground.Cosmos;
using Galmevo.SPUground.Entities;
using Galmevo.SPUground.Imports;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Tools;
using Galmevo.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace Galmevo.SHOTPlusUG
{
	/// <summary>
	/// Main user form
	/// </summary>
	public partial class SPUGMainForm : DevExpress.XtraEditors.XtraForm, ISynchronizeInvoke, INotifyObserver
	{
        //------------------------------------------------------------------------
        /// <summary>
        /// Setup the main form caption
        /// </summary>
        private void SetFormCaption()
        {
            var version = new Version(Application.ProductVersion);
            string suffix = "Production";

            string title = string.Format(strResources.stVersionBuild, APP_DISPLAY_NAME, version.Major, version.Minor, version.Build);

            if (suffix != "") title += " " + suffix;

            // An empty `_FileName` means the document has never been saved, so no path is added;
            // otherwise the caption reads like "Name 3.2.1 Production C:\Blasts\a.suz" plus an
            // optional read-only marker.
            if (_FileName != "") title += " " + _FileName;

            // The read-only marker depends on how the data file manager opened the file, and it
            // needs a project to test.
            if (_Project != null && _Project.DataFileMgr.ReadOnly)
            {
                title += " (" + Galmevo.SHOTPlusUG.Properties.strResources.stReadonly + ")";
            }

            Text = title;
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Register all drawing, view and editing tools with the tool manager
        /// </summary>
        private void SetAllTools()
        {
            // Every tool registered below shares this popup menu.
            _ToolManager.ContextMenu = popupMenuTools;
            // Each tool is tied to its menu button, which lets `ToolFromButton` map the button
            // back to the tool later; the select tool must be registered before the default tool
            // is looked up at the end of this method.
            _ToolManager.AddTool(new SPUGSelectTool(mnuEVSelectTool));
            _ToolManager.AddTool(new PointTool(mnuPointTool));
            _ToolManager.AddTool(new TextTool(mnuTextTool));
            _ToolManager.AddTool(new PolylineTool(mnuPolylineTool, PolylineClassType.Polyline));
            _ToolManager.AddTool(new PolylineTool(mnuPolygonTool, PolylineClassType.Polygon));
            _ToolManager.AddTool(new CircleTool(mnuCircleTool, true));
            _ToolManager.AddTool(new ArrowTool(mnuArrowTool));
            _ToolManager.AddTool(new MeasurementTool(mnuMeasureTool, false));
            _ToolManager.AddTool(new MeasurementTool(mnuDimensionTool, true));
            _ToolManager.AddTool(new SPTieTool(mnuTieTool, ucISPalette1));
            _ToolManager.AddTool(new SPDummyHoleTool(mnuDummyTool));
            _ToolManager.AddTool(new SPHoleLabellingTool(mnuHoleLabelTool));
            _ToolManager.AddTool(new SPUGPlanTool(mnuToolsPlanTool));
            _ToolManager.AddTool(new SPUGSectionTool(mnuToolsSectionTool));
            _ToolManager.AddTool(new SPUGLoadingTool(mnuLoadingTool));
            _ToolManager.AddTool(new DrillDirectionArrowTool(mnuDrillDirectionTool));
            _ToolManager.AddTool(new SPClipPolylineToPolygonTool(mnuToolsGeneralClipPolylines));

            // The EBS tools are only registered outside pyrotechnics-only mode;
            // `HideUnwantedOptions` hides the matching menu items in that mode.
            if (!SPFeatures.PyrotechnicsOnly)
            {
                _ToolManager.AddTool(new SPUGEbsLeadinTool(mnuEbsLeadinTool));
                _ToolManager.AddTool(new SPEBSSetTool(mnuEBSSetTool, ucEBSTool1));
                _ToolManager.AddTool(new SPEbsDeckSetTool(mnuEbsDeckSetTool, ucEBSTool1));
                _ToolManager.AddTool(new SPEbsDeckAddSubTool(mnuEbsAdjustTimingTool));
            }

            _ToolManager.AddTool(new EVZoomTool(mnuZoomTool));
            _ToolManager.AddTool(new EVRotate3DTool(mnu3DRotateTool));
            _ToolManager.AddTool(new EVNorthTool(mnuNorthTool));
            _ToolManager.AddTool(new EVPanTool(mnuPanTool));
            _ToolManager.AddTool(new EVRotateViewsTool(mnuRotateViewsTool));
            _ToolManager.AddTool(new EVZoomInTool(mnuZoomInTool));
            _ToolManager.AddTool(new EVZoomOutTool(mnuZoomOutTool));
            _ToolManager.AddTool(new EVUndoZoomTool(mnuUndoZoomTool));
            _ToolManager.AddTool(new EVZoomAllTool(mnuZoomAllTool));

            // The select tool becomes both the default and the active tool, so a tool is active as
            // soon as registration ends.
            _ToolManager.DefaultTool = _ToolManager.ToolFromButton(mnuEVSelectTool);
            _ToolManager.CurrentTool = _ToolManager.DefaultTool;
        }

        /// <summary>
        /// Convert a flag to a bar item visibility
        /// </summary>
        private BarItemVisibility FromBool(bool visible)
        {
            // Maps false to Never and true to Always; no other visibility state is produced here.
            if (!visible)
            {
                return BarItemVisibility.Never;
            }
            return BarItemVisibility.Always;
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Hide menu items and toolbars not available in this configuration
        /// </summary>
        private void HideUnwantedOptions()
        {
            // Test-only menu items appear in the Development and Test configurations.
            bool testConfig = AppUtils.AppTestConfiguration == AppUtils.TestConfiguration.Development
                           || AppUtils.AppTestConfiguration == AppUtils.TestConfiguration.Test;
            // Debug-only items depend on whether a debugger is attached at the moment this method
            // runs, not later.
            BarItemVisibility debugVisibility = FromBool(System.Diagnostics.Debugger.IsAttached);
            // Reports, the report designer and project costs need both their feature flag and one
            // of the two full variants.
            bool fullVariant = SPFeatures.Variant == SPFeatures.SPVariant.UGPro
                            || SPFeatures.Variant == SPFeatures.SPVariant.UGEnterprise;

            // In pyrotechnics-only mode every EBS menu entry is hidden, matching the EBS tools
            // that `SetAllTools` skips.
            if (SPFeatures.PyrotechnicsOnly)
            {
                mnuEBSSetTool.Visibility = BarItemVisibility.Never;
                mnuCalculationsEbsLoggingReport.Visibility = BarItemVisibility.Never;
                mnuCalculationsEbsFieldReport.Visibility = BarItemVisibility.Never;
                mnuToolsEbs.Visibility = BarItemVisibility.Never;
                mnuToolsEbsAddEbsDetonator.Visibility = BarItemVisibility.Never;
                mnuToolsEbsAddSubtractTimes.Visibility = BarItemVisibility.Never;
                mnuToolsEbsAdjustIntervals.Visibility = BarItemVisibility.Never;
                mnuToolsEbsDeprogramEbs.Visibility = BarItemVisibility.Never;
                mnuToolsEbsFindIkonId.Visibility = BarItemVisibility.Never;
                mnuToolsEbsPreferences.Visibility = BarItemVisibility.Never;
                mnuToolsEbsRemoveTiming.Visibility = BarItemVisibility.Never;
                mnuToolsEbsFindHolesInTimeWindow.Visibility = BarItemVisibility.Never;
            }

            // Both conditions must hold: with `ReportMgr` true but a variant other than UGPro or
            // UGEnterprise, the item stays hidden.
            mnuFilePrintReports.Visibility = FromBool(SPFeatures.ReportMgr && fullVariant);
            mnuFileImportSurpacStrings.Visibility = FromBool(testConfig);
            mnuToolsReportDesigner.Visibility = FromBool(SPFeatures.DesignReports && fullVariant);
            mnuEditResourceCostSchema.Visibility = FromBool(SPFeatures.ProjectCosts && fullVariant);
            mnuCalculationsProjectCosts.Visibility = FromBool(SPFeatures.ProjectCosts && fullVariant);
            // These two items are hidden in every configuration.
            mnuLeadinTool.Visibility = BarItemVisibility.Never;
            mnuToolsEbsAdjustIntervals.Visibility = BarItemVisibility.Never;
            mnuToolsPlanTool.Visibility = FromBool(true);
            mnuToolsSectionTool.Visibility = FromBool(true);
            mnuHelpOpenGLConsole.Visibility = debugVisibility;
            mnuHelpCheckFormsTranslation.Visibility = debugVisibility;
            mnuHelpTestMethod.Visibility = debugVisibility;

            // The flag is cleared while the program sets bar visibility and restored afterwards,
            // so `Bar_VisibleChanged` leaves the stored user preferences alone.
            _UserSetBarVisibility = false;
            SetBarVisibility(barViewTools, true);
            SetBarVisibility(barDrawingTools, true);
            SetBarVisibility(barEBSTools, !SPFeatures.PyrotechnicsOnly);
            SetBarVisibility(barLoadingTools, true);
            _UserSetBarVisibility = true;

            UpdateSelectedDisplayUnits();
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Enable or disable menu items depending on the project and selection
        /// </summary>
        private void UpdateEnableState()
        {
            // `hasSelection` already implies `hasProject`, and the short-circuit keeps
            // `SelectionCount` from being read on a null project.
            bool hasProject = _Project != null;
            bool hasSelection = hasProject && _Project.SelectionCount > 0;

            mnuFileImport.Enabled = _Project != null;
            mnuFileExport.Enabled = _Project != null;
            mnuFilePrint.Enabled = _Project != null;
            mnuEditBlastOutcomes.Enabled = _Project != null;
            // Cut, copy, delete and edit-selected need a selection and a writable project. Paste
            // asks the project whether paste data is available instead of checking the selection.
            mnuEditCut.Enabled = hasProject && hasSelection && !_Project.Readonly;
            mnuEditCopy.Enabled = hasProject && hasSelection && !_Project.Readonly;
            mnuEditPaste.Enabled = hasProject && _Project.PasteAvailable() && !_Project.Readonly;
            mnuEditDelete.Enabled = hasProject && hasSelection && !_Project.Readonly;
            mnuEditEditSelected.Enabled = hasProject && hasSelection && !_Project.Readonly;
            mnuEditResourceAvailability.Enabled = _Project != null;
            mnuEditSelect.Enabled = _Project != null;
            mnuEditUndo.Enabled = _Project != null;
            mnuEditRedo.Enabled = _Project != null;
            mnuEditBlastProperties.Enabled = _Project != null;
            mnuCalculations.Enabled = _Project != null;
            mnuToolsAutoLoading.Enabled = _Project != null;
            mnuToolsConvert.Enabled = _Project != null;
            mnuToolsEbs.Enabled = _Project != null;
            mnuToolsGeneralFunctions.Enabled = _Project != null;
            mnuToolsHoles.Enabled = _Project != null;
            mnuToolsProducts.Enabled = _Project != null;
            mnuToolsReportDesigner.Enabled = _Project != null;
            mnuToolsTies.Enabled = _Project != null;
            mnuToolsPlanTool.Enabled = _Project != null;
            // The section tool needs both a project and a ring view item that is an
            // `SPUGPlanClass`.
            mnuToolsSectionTool.Enabled = _Project != null && _RingViewItem is SPUGPlanClass;

            // `_ManualSet` is true only while `Down` is assigned from code, which marks this
            // change as driven by the program.
            _ManualSet = true;
            mnuViewHoleIdsAtCollar.Down = _Project != null && _Project.UserSettings.HoleIdsAtCollar;
            _ManualSet = false;

            // Activation is offered only while the licence manager reports a legacy product key.
            mnuHelpActivation.Visibility = FromBool(CosmosLicenceMgr.UsingLegacyProductKey);

            // With no project all four bars are hidden; with a project each bar still needs
            // visible links and the user's stored choice.
            _UserSetBarVisibility = false;
            SetBarVisibility(barViewTools, _Project != null);
            SetBarVisibility(barDrawingTools, _Project != null);
            SetBarVisibility(barEBSTools, _Project != null && !SPFeatures.PyrotechnicsOnly);
            SetBarVisibility(barLoadingTools, _Project != null);
            _UserSetBarVisibility = true;

            // This runs last and overrides the plain project check on undo and redo above with the
            // undo manager's real state.
            UndoStateChanged();
        }

        /// <summary>
        /// Show a bar only if allowed, it has visible links and the user wants it
        /// </summary>
        private void SetBarVisibility(Bar bar, bool condition)
        {
            // All three must hold; a bar the user closed stays hidden even when the project would
            // allow it. The bar is looked up in `_BarVisibility` by index, so every bar passed
            // here needs an entry there.
            bar.Visible = condition && bar.VisibleLinks.Count > 0 && _BarVisibility[bar];
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Update the undo and redo menu items
        /// </summary>
        private void UndoStateChanged()
        {
            // Both items are disabled first, so they stay disabled when no project is open.
            mnuEditUndo.Enabled = false;
            mnuEditRedo.Enabled = false;

            if (_Project == null) return;

            mnuEditUndo.Enabled = _Project.UndoManager.CanUndo();
            // The hint joins the localised word for "Undo" with a description of the next action
            // the undo manager would undo.
            mnuEditUndo.Hint = strResources.stUndo + " " + _Project.UndoManager.NextUndoDescription();
            mnuEditRedo.Enabled = _Project.UndoManager.CanRedo();
            mnuEditRedo.Hint = strResources.stRedo + " " + _Project.UndoManager.NextRedoDescription();

            // Every refresh of the undo state also refreshes the modified state.
            SetModified();
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Reload the localised resources after the language was changed
        /// </summary>
        private void AfterChangeLanguage()
        {
            // The resource manager is built from the form's own type; "$this" is the key for the
            // form's own properties.
            var resources = new ComponentResourceManager(GetType());
            resources.ApplyResources(this, "$this");
            LocalizationMgr.RefreshControlResources(resources, this);

            // Bars and bar items are not controls, so their resources are applied one by one using
            // their names as keys.
            foreach (Bar bar in barManager1.Bars)
            {
                resources.ApplyResources(bar, bar.BarName);
            }

            foreach (BarItem item in barManager1.Items)
            {
                resources.ApplyResources(item, item.Name);
            }

            // Observers are told about the culture change after the form's own texts are updated.
            NotificationMgr.PostNotification(new NotificationCultureChanged());
            _UIPrefs.RememberForm(false);

            // Leaving the maximized state and entering it again makes the form lay itself out
            // again with the new texts.
            if (WindowState == FormWindowState.Maximized)
            {
                WindowState = FormWindowState.Normal;
                WindowState = FormWindowState.Maximized;
            }
        }

        /// <summary>
        /// Reset the view of the viewport
        /// </summary>
        private void SetupViewports()
        {
            // The view is reset to the startup projection, zoomed to fit all content and given a
            // fresh mouse reference before it is repainted.
            glControl1.ResetView(START_IN_PERSPECTIVE);
            glControl1.ZoomAll();
            glControl1.InitialiseMouseReference();
            glControl1.Invalidate();
            glControl1.ShowAxes = true;
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Release the current project and everything attached to it
        /// </summary>
        private void ReleaseProject()
        {
            // Returns at once when no project is open, so a second call does nothing.
            if (_Project == null) return;

            // The project stops receiving notifications before it is torn down.
            NotificationMgr.UnRegisterObserver(_Project);
            AppSettingsMgr.DeRegisterDataModules();
            // The data file is closed before the project releases its contents and is disposed.
            _Project.DataFileMgr.CloseFile();
            _Project.ReleaseAll();
            _Project.HoleVisibilityMgr.DetachProject();
            _Project.ForceDispose();
            _Project = null;

            // The shared blast context is cleared together with `_Project`, so the two never
            // disagree.
            BlastContext.Context = null;

            // The tool manager drops its owner and its current tools before the panels below lose
            // their project.
            _ToolManager.EntityOwner = null;
            _ToolManager.CurrentViewTool = null;
            _ToolManager.CurrentTool = null;

            ucRingManager1.Project = null;
            ucTimingDependency1.Project = null;
            ucISPalette1.Initialize(null, null);
            ucSPUGViewCustomData1.Initialise(null, null);
            ucFilterAndSearch1.Initialise(null, null);
            ucRingViewControls1.Project = null;

            // Floating windows are closed first, and then every cached window reference is
            // dropped, so none of them points at a window from the released project.
            FloatingWindowManager.CloseAllForms();
            _QuantitiesCalculationWindow = null;
            _TimingOverlapWindow = null;
            _TimingDependency = null;
            _VisualiseTimingWindow = null;
            _EBSFiringSummaryWindow = null;
            _EBSFieldReportWindow = null;
            _LoadingWindow = null;
            _ProjectCostsWindow = null;
            _HoleTableViewWindow = null;
            _PlanViewWindow = null;

            _ToolManager.ClearProject();
            Invalidate();
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Edit the program settings and apply language and unit changes
        /// </summary>
        private void EditProgramSettings()
        {
            // The old culture and unit settings are kept to find out what the dialog changed.
            string oldCulture = LocalizationMgr.CurrentCultureName;
            bool oldMetric = UnitsMgr.IsMetric;
            bool oldFeetAndInches = UnitsMgr.ImperialFeetAndInches;

            // The second argument is true when no project is open. Nothing is saved or applied if
            // the dialog does not return OK.
            if (AppSettingsMgr.EditSettings(strResources.stEditProgramSettings, _Project == null) == DialogResult.OK)
            {
                AppUtils.SavePreferences();

                // The language is reloaded only when the culture name actually changed.
                if (LocalizationMgr.CurrentCultureName != oldCulture)
                {
                    LocalizationMgr.SetLanguage();
                    AfterChangeLanguage();
                }

                // Units are refreshed when either the metric flag or the feet-and-inches flag
                // changed.
                if (UnitsMgr.IsMetric != oldMetric || UnitsMgr.ImperialFeetAndInches != oldFeetAndInches)
                {
                    UpdateSelectedDisplayUnits();
                }

                // After an OK result the caption is always rebuilt and the preferences
                // notification is always posted.
                SetFormCaption();
                NotificationMgr.PostNotification(new NotifyPreferencesUpdated());
            }
        }

        private void BarManager1_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The exact type is compared, so items of a type derived from `BarButtonItem` are not
            // tracked; items with an empty name are skipped as well.
            if (e.Item.GetType() == typeof(BarButtonItem) && !string.IsNullOrEmpty(e.Item.Name))
            {
                AnalyticsService.Instance.TrackItemClick(this, e.Item.Name, typeof(BarButtonItem));
                AppUtils.LogSession("Menu item: " + e.Item.Name);
            }
        }

        private void Bar_VisibleChanged(object sender, EventArgs e)
        {
            // Ignores visibility changes made by the program, so only user actions update the
            // stored preference.
            if (!_UserSetBarVisibility) return;

            Bar bar = sender as Bar;
            if (bar == null) return;

            // Bars that have no entry in the preference map are ignored.
            if (_BarVisibility.ContainsKey(bar))
            {
                _BarVisibility[bar] = bar.Visible;
            }
        }

        #region Document file handling

        private void MnuFileNew_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // `CloseFile` returns false when closing did not happen, and then no new file is
            // created.
            if (CloseFile())
            {
                NewFile();
            }
        }

        private void MnuFileOpen_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The dialog is shown only when `CheckSave` returns a positive result.
            if (CheckSave(null) > 0)
            {
                using (OpenFileDialog dlg = new OpenFileDialog())
                {
                    dlg.DefaultExt = "suz";
                    dlg.Filter = strResources.stShotplusFilter;
                    dlg.FilterIndex = 0;

                    // The dialog starts in the current file's folder; for an unsaved document it
                    // starts in the folder of the last used path, if there is one.
                    if (_FileName == "")
                    {
                        if (!string.IsNullOrEmpty(_LastFilePath))
                        {
                            dlg.InitialDirectory = Path.GetDirectoryName(_LastFilePath);
                        }
                    }
                    else
                    {
                        dlg.InitialDirectory = Path.GetDirectoryName(_FileName);
                    }

                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // `OpenFile` takes no argument, so the chosen path is passed to it through
                        // `_FileName`.
                        _FileName = dlg.FileName;
                        OpenFile();
                    }
                }
            }
        }

        private void MnuFileSave_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Pending edits must finish first; if they cannot, nothing is saved.
            if (!FinishAllEdits()) return;

            // A new document or a non-.suz file goes through Save As. "blast.txt" is renamed to
            // "blast.suz" first, which only sets the dialog's start folder. An empty name stays
            // empty because `Path.ChangeExtension` returns an empty path unchanged.
            if (_FileName == "" || Path.GetExtension(_FileName).ToLower() != ".suz")
            {
                if (Path.GetExtension(_FileName).ToLower() != ".suz")
                {
                    _FileName = Path.ChangeExtension(_FileName, ".suz");
                }
                MnuFileSaveAs_ItemClick(sender, e);
                return;
            }

            SaveFile();
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Save file as
        /// </summary>
        private void MnuFileSaveAs_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (!FinishAllEdits()) return;

            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title    = strResources.stSPUGSaveCaption;
                dlg.Filter   = strResources.stShotplusSaveFilter;
                dlg.DefaultExt = "suz";
                dlg.AddExtension = true;
                dlg.FilterIndex  = 0;

                if (_FileName == "")
                {
                    if (!string.IsNullOrEmpty(_LastFilePath))
                    {
                        dlg.InitialDirectory = Path.GetDirectoryName(_LastFilePath);
                    }
                }
                else
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(_FileName);
                }

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // The chosen name is forced to .suz, so "C:\a\plan.dat" becomes
                    // "C:\a\plan.suz". `_LastFilePath` instead stores the full path exactly as
                    // chosen in the dialog.
                    _FileName = Path.ChangeExtension(dlg.FileName, ".suz");
                    AddToMostRecentFiles(_FileName, mnuFileRecentFiles);
                    _LastFilePath = Path.GetFullPath(dlg.FileName);

                    if (_FileName != "")
                    {
                        SaveFile();
                    }

                    // The caption and the modified state are refreshed only after a confirmed
                    // dialog.
                    SetFormCaption();
                    SetModified();
                }
            }
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Save project as a template file
        /// </summary>
        private void mnuFileSaveAsTemplate_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (_Project == null) return;

            // The header fields are copied into locals because the dialog edits them by reference;
            // they are written back only if the dialog confirms.
            string title = _Project.FileHeader.Title;
            string description = _Project.FileHeader.Description;
            string author = _Project.FileHeader.Author;
            string customer = _Project.BlastHeader.Customer;
            string mine = _Project.BlastHeader.Mine;
            string location = _Project.BlastHeader.Location;
            string comment = _Project.BlastHeader.Comment;

            if (!Forms.frmEditProjectHeader.Execute(this, ref title, ref description, ref author, ref mine, ref location, ref customer, ref comment, out _, true, true))
            {
                return;
            }

            _Project.FileHeader.Title = title;
            _Project.FileHeader.Author = author;
            _Project.FileHeader.Description = description;
            _Project.BlastHeader.Customer = customer;
            _Project.BlastHeader.Mine = mine;
            _Project.BlastHeader.Location = location;
            _Project.BlastHeader.Comment = comment;

            // The template goes into the Templates application-data folder, named after the title
            // with unsafe characters replaced by spaces and given the template extension.
            string templatePath = Path.Combine(AppUtils.GetAppDataSubfolder("Templates"), CalnozaUtils.MakeSafeFilename(title, ' ') + SPTemplateMgr.FILE_EXT);

            // Answering No keeps the existing template and aborts, but the header changes made
            // above remain in the project.
            if (File.Exists(templatePath) && XtraMessageBox.Show(string.Format(strResources.stFileAlreadyExists, templatePath), strResources.stConfirmation, MessageBoxButtons.YesNo) == DialogResult.No)
            {
                return;
            }

            _Project.SaveTemplate(templatePath);
            AppUtils.LogSession("Saved as template " + templatePath);
        }

        private void MnuFileClose_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The result of `CloseFile` is not needed here.
            CloseFile();
        }

        #endregion Document file handling

        private void MnuFileImportTxtFiles_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The view is zoomed to fit and the undo and modified states are refreshed only when
            // the text import reports success.
            if (frmTextImportDialog.Execute(this, _Project))
            {
                glControl1.ZoomAll();
                UndoStateChanged();
                SetModified();
            }
        }

        /// <summary>
        /// Import a .DXF File
        /// </summary>
        private void MnuFileImportDxfFiles_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Title = strResources.stDXFImportCaption;
                openFileDialog.DefaultExt = "DXF";
                openFileDialog.Filter = Utilities.BuildFilter(strResources.stDXFExportDXFFiles, "*.dxf");
                openFileDialog.FilterIndex = 0;
                // Cancelling the dialog imports nothing.
                if (openFileDialog.ShowDialog() != DialogResult.OK) return;
                ImportDXF(openFileDialog.FileName);
            }
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Import SPT Transfer file
        /// </summary>
        private void mnuFileImportSptHoles_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // An SPT import needs an open project to receive the holes.
            if (_Project == null) return;

            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = Utilities.BuildFilter(strResources.stSpu2SptTransferFile, SptInterface.SPU2SPT_EXTENSION_FILTER);
                openFileDialog.DefaultExt = SptInterface.SPU2SPT_EXTENSION;

                if (openFileDialog.ShowDialog(this) != DialogResult.OK) return;

                SptInterface.ImportSPTHoles(openFileDialog.FileName, _Project);
            }
        }

        /// <summary>
        /// Filter function to prevent points being too close to each other
        /// </summary>
        /// <returns>true if accepted</returns>
        private bool ImportDxfPointFilter(T3DVector p)
        {

            // The first point of each import is always kept: ImportDXF clears _DxfImportLastPoint.
            if (_DxfImportLastPoint == null)
            {
                // The accepted point becomes the reference for the next distance check.
                _DxfImportLastPoint = p;
                return true;
            }

            // Spacing is measured from the last accepted point, not the last point seen. With a
            // minimum of 0.01 and points 0.005 apart, the second point is rejected, and a third
            // point 0.012 from the first is accepted.
            if (p.MagnOfDifference(_DxfImportLastPoint) < _DxfImportMinDist)
            {
                return false;
            }

            _DxfImportLastPoint = p;
            return true;
        }
    }
}
