/*
 * Handles the main form's File, Edit, Tools and Help menu commands, and saves and restores user
 * preferences. Most Edit and Tools handlers follow one pattern: check that a project is loaded,
 * call one project operation, then refresh the views and the menu enable state. DXF import and
 * printing gather options through dialogs, run the reader or print manager, and then report or
 * persist the outcome. SaveUserPreferences and LoadUserPreferences write and read the same
 * user-data keys, so the recent-file list, log level and toolbar visibility carry over between
 * sessions. The recent-file list lives in two index-aligned lists, _MRUFiles and the menu strings,
 * and AddToMostRecentFiles always updates both together.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Galmevo.EVLibrary;
using System.ComponentModel;
using DevExpress.XtraEditors;
using Galmevo.SPUground.Printing;
using DevExpress.XtraPrinting;
using DevExpress.XtraBars;
using System.Linq;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using Galmevo.SPUground.Tools;
using Calnoza.Utils.IO;
using Calnoza.WinForms;
using Galmevo.CommonDesign;
using System.Diagnostics;
using Galmevo.Utils;
using Galmevo.SPUground.Forms;
using Fis.Updater;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Entities;
using Galmevo.SPUground.Imports.DXF;
using Galmevo.SPUground.Cosmos;

namespace Galmevo.SHOTPlusUG
{
    public partial class SPUGMainForm : DevExpress.XtraEditors.XtraForm, ISynchronizeInvoke, Calnoza.WinForms.INotifyObserver
    {
        #region "UI - Menu Events"

        /// <summary>
        /// Imports a DXF file into the current project after asking for reader options, then
        /// reports the point, entity and failure counts and may zoom to show everything.
        /// </summary>
        private void ImportDXF(string fileName)
        {
            int entCount = 0;
            int failCount = 0;
            int pointCount = 0;
            int curCount;
            bool useLegacyReader, createBoundary, useClosestPoint;
            double dxfMinDistBetweenPoints;

            // The entity count is taken before anything is read, so it tells later code whether
            // the project was empty before the import. That decides which result message is shown
            // at the end.
            curCount = _Project.GetCount();
            Cursor.Current = Cursors.WaitCursor;
            try
            {

                _Project.SelectNone();
                // A cancelled options dialog returns from inside the try block. The finally block
                // still restores the cursor, but the view refresh and the result message are
                // skipped.
                if (!frmDXFImportOptions.Execute(this, out useLegacyReader, out dxfMinDistBetweenPoints, out createBoundary, out useClosestPoint))
                    return;

                // Both fields are set before either reader runs. A minimum distance of exactly
                // zero passes null instead of the ImportDxfPointFilter callback, so no point
                // filtering is requested.
                _DxfImportMinDist = dxfMinDistBetweenPoints;
                _DxfImportLastPoint = null;
                // The two readers take the same inputs and counters. Only the non-legacy reader
                // also returns a message text.
                if (useLegacyReader)
                    SPDxfReader.ReadDXF(fileName, _Project, createBoundary, useClosestPoint, (dxfMinDistBetweenPoints == 0.0) ? null :
                            new SPDxfReader.DxfPointFilter(ImportDxfPointFilter), out entCount, out pointCount, out failCount, 1d);
                else
                {
                    string message;
                    SPnetDxfReader.ReadDXF(fileName, _Project, createBoundary, useClosestPoint, (dxfMinDistBetweenPoints == 0.0) ? null :
                            new SPDxfReader.DxfPointFilter(ImportDxfPointFilter), out entCount, out pointCount, out failCount, out message, 1d);
                    // A non-empty reader message is only shown as a warning. The import result
                    // stands and the method continues.
                    if (message != "")
                        XtraMessageBox.Show(message, Properties.strResources.stWarning);
                }
                // For imports of more than 1000 entities, the selection is cleared a second time
                // after reading.
                if (entCount > 1000)
                {
                    _Project.SelectNone();
                }
                // The project is marked modified only when at least one entity was read. An import
                // that yields zero entities leaves the modified state unchanged.
                if (entCount > 0) SetModified();
            }
            catch (Exception ex)
            {
                // Read errors are logged with the full exception text. The user sees the resource
                // message and the exception message on separate lines. Execution then continues to
                // the refresh and the result report, which use whatever counts were set before the
                // failure.
                Calnoza.Utils.IO.LogFile.Add(LogLevel.error, ("Error reading DXF " + ex.ToString()));
                XtraMessageBox.Show(this, String.Join(Environment.NewLine, new[] { Properties.strResources.stErrorReadDXF, ex.Message }), Properties.strResources.stError);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            _Project.RefreshViews();

            // When the project was empty before the import, the counts are shown in a plain
            // message box and the view zooms to all.
            if (curCount == 0)
            {
                XtraMessageBox.Show(this, string.Format(Properties.strResources.stDXFImportResult, Path.GetFileName(fileName), pointCount.ToString(), entCount.ToString(), failCount.ToString()));
                glControl1.ZoomAll();
            }
            else
            {
                // Otherwise the user chooses between two buttons. Only the Zoom All button, which
                // returns 1, changes the view; Keep View returns 2 and leaves the camera as it
                // was.
                if (Calnoza.WinForms.MessageBoxEnh.Show(this, string.Format(Properties.strResources.stDXFImportResult, Path.GetFileName(fileName), pointCount.ToString(), entCount.ToString(), failCount.ToString()), Properties.strResources.stDXFImportCaption, null, MessageBoxIcon.Warning,
                                                    new Calnoza.WinForms.MessageBoxEnhButton(Properties.strResources.stZoomAll, 1, "", false, false),
                                                    new Calnoza.WinForms.MessageBoxEnhButton(Properties.strResources.stKeepView, 2, "", true, false)) == 1)
                    glControl1.ZoomAll();
            }
        }

        /// <summary>
        /// Custom Surpac Import
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MnuFileImportStrFiles_ItemClick(object sender, ItemClickEventArgs e)
        {
            bool zoomExtent;
            // The import dialog returns true only when it imported something. It also reports
            // whether the user wants the view zoomed to the new extent.
            if (Galmevo.SPUground.Imports.frmSurpacImportDialog.Execute(this, _Project, out zoomExtent))
            {
                if (zoomExtent) glControl1.ZoomAll();
                UndoStateChanged();
                SetModified();
            }
        }

        private void mnuFileImportSurpacDtm_ItemClick(object sender, ItemClickEventArgs e)
        {
            ImportSurpacDTM();
        }

        private void mnuFileImportSurpacStrings_ItemClick(object sender, ItemClickEventArgs e)
        {
            ImportSurpacStr();
        }

        private void MnuFileExit_ItemClick(object sender, ItemClickEventArgs e)
        {
            Close();
        }

        private void MnuFileRecentFiles_ListItemClick(object sender, ListItemClickEventArgs e)
        {
            // CheckSave must return a positive value before the current project is replaced. The
            // clicked menu index is used directly into _MRUFiles, which relies on the two lists
            // staying aligned.
            if (CheckSave() > 0)
            {
                _FileName = _MRUFiles[e.Index];
                OpenFile();
            }
        }

        private void MnuFilePrintReports_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The GL control size is recorded for the print options before the null-project check,
            // so it is set even when no report is produced.
            PrintOptions.OpenGlControlSize = glControl1.Size;

            if (_Project == null) return;
            // GetTempFileName creates an empty temp file, and the bitmap path is that name with a
            // jpg extension. That leaves two files that have to be removed afterwards.
            string temp = Path.GetTempFileName(), bitmap = Path.ChangeExtension(temp, "jpg");
            try
            {
                SaveScreenBitmapToFile(bitmap);
                AppUtils.LogInfo("Saving screen bitmap: " + bitmap);
            }
            catch (Exception ex)
            {
                AppUtils.LogError("Error saving screen bitmap: " + ex.Message);
                // If the screenshot cannot be saved, the bitmap name is blanked, so the report
                // dialog receives an empty filename instead of a path to a missing file.
                bitmap = "";
            }
            try
            {
                _Project.MainWindowBitmapFilename = bitmap;
                Galmevo.SPReporting.Forms.frmSelectReportDlg.Execute(this, _Project);
            }
            finally
            {
                // Both files are deleted once the report dialog closes, whether it returned
                // normally or threw.
                SafeDelete(bitmap);
                SafeDelete(temp);
            }
        }

        private void MnuFilePrintPlan_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The landscape setting is read from user data, defaulting to true, before the dialog
            // opens. It is written back afterwards, so the orientation chosen in the dialog is
            // kept for the next print.
            printingSystem1.PageSettings.Landscape = (AppUtils.UserData.asBool("PrintPlanLandscape", true));
            // The print manager is created on the first plan or ring print and then reused by
            // later prints from either menu.
            if (_ProjectPrintManager == null)
            {
                _ProjectPrintManager = new BlastPrintManager(printingSystem1, _Project, glControl1, AfterPrintRender, Properties.strResources.stPrintPlanTitle);
            }
            Galmevo.SPUground.Forms.frmScalePrintingDlg.Execute(this, _ProjectPrintManager, false);
            AppUtils.UserData.SetValue("PrintPlanLandscape", printingSystem1.PageSettings.Landscape);
        }

        private void mnuFilePrintRings_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Ring printing reads and writes the same landscape key as plan printing, so the two
            // share one orientation setting. When the ring view item is an SPUGBasePlane, its
            // current view is saved from the GL viewport before the ring printing dialog opens.
            printingSystem1.PageSettings.Landscape = (AppUtils.UserData.asBool("PrintPlanLandscape", true));
            if (_ProjectPrintManager == null)
            {
                _ProjectPrintManager = new BlastPrintManager(printingSystem1, _Project, glControl1, AfterPrintRender, Properties.strResources.stPrintPlanTitle);
            }
            (_RingViewItem as SPUGBasePlane)?.SaveRingView(glControl1.Viewport, 0);
            frmRingPrinting.Execute(this, printingSystem1, _Project, Properties.strResources.stPrintPlanTitle, glControl1.Size);
            AppUtils.UserData.SetValue("PrintPlanLandscape", printingSystem1.PageSettings.Landscape);
        }

        private void MnuEditCut_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                // Cut changes the project contents, so the views are refreshed. UpdateEnableState
                // then updates commands such as Paste that depend on the clipboard.
                _Project.Cut();
                _Project.RefreshViews();
                UpdateEnableState();
            }
        }

        private void MnuEditCopy_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                // Copy leaves the drawing unchanged, so only the enable state is updated and no
                // refresh is needed.
                _Project.Copy();
                UpdateEnableState();
            }
        }

        private void mnuEditCopyImage_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Copies the rendered GL image to the clipboard and confirms it in the status bar.
            glControl1.CopyToClipboard();
            SetStatus(Properties.strResources.stImageCopiedToClipboard);
        }

        private void MnuEditPaste_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                _Project.Paste();
                _Project.RefreshViews();
                UpdateEnableState();
            }
        }

        private void MnuEditEditSelected_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                _Project.Edit(_ToolManager);
                _Project.RefreshViews();
            }
        }

        private void MnuEditDelete_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                _Project.Delete();
                _Project.RefreshViews();
                UpdateEnableState();
            }
        }
        
        private void MnuEditProgramSettings_ItemClick(object sender, ItemClickEventArgs e)
        {
            EditProgramSettings();
        }

        private void mnuEditTemplates_ItemClick(object sender, ItemClickEventArgs e)
        {
            Galmevo.SPUground.Forms.frmTemplateList.Execute(this, SPTemplateMgr.FILE_EXT);
            AppUtils.LogSession("Completed edit templates");
        }

        private void MnuEditBlastProperties_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Project quantities are invalidated and redrawn only when the settings editor returns
            // OK. The notification lets other listeners refresh the statistics headers.
            if (Calnoza.WinForms.AppSettingsMgr.EditDataCaption(Properties.strResources.stEditBlastProperties) == DialogResult.OK)
            {
                if (_Project != null)
                {
                    _Project.Invalidate(SPInvalidationSet.INVLD_ALL);
                    _Project.RefreshViews();
                }

                // Notify and Update Blast Statistics Headers
                Calnoza.WinForms.NotificationMgr.PostNotification(new NotifyPreferencesUpdated());
            }
        }

        private void MnuEditSelectAll_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                _Project.SelectAll();
                _Project.RefreshViews();
            }
        }

        private void MnuEditSelectNone_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                _Project.SelectNone();
                _Project.RefreshViews();
            }
        }

        private void MnuEditSelectLike_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                _Project.SelectLike();
                _Project.RefreshViews();
            }
        }

        private void MnuEditSelectExact_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                _Project.SelectExact();
                _Project.RefreshViews();
            }
        }

        private void MnuEditSelectInvert_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                _Project.SelectInvert();
                _Project.RefreshViews();
            }
        }

        private void MnuEditResourceAvailability_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project == null) return;

            RMLibrary.Forms.frmProductAvailableDlg.ShowTypes allowedShowTypes =
                                            RMLibrary.Forms.frmProductAvailableDlg.ShowTypes.RingMap |
                                              RMLibrary.Forms.frmProductAvailableDlg.ShowTypes.StripMap;

            // Ring and strip maps are always offered. The pyro display type is added only when the
            // pyrotechnics-only feature is active.
            if (SPFeatures.PyrotechnicsOnly)
                allowedShowTypes = allowedShowTypes | RMLibrary.Forms.frmProductAvailableDlg.ShowTypes.PyroDisplay;

            // The product-length notification and the dirty flag are set only when the dialog
            // reports a change. SetModified below runs either way.
            if (RMLibrary.Forms.frmProductAvailableDlg.Execute(this, _Project.PickLists, allowedShowTypes))
            {
                NotificationMgr.PostNotification(new NotifyProductLengthsUpdate());
                _Project.IsDirty = true;
            }
            SetModified();
        }

        private void MnuEditBlastOutcomes_ItemClick(object sender, ItemClickEventArgs e)
        {
            Galmevo.SPUground.Forms.frmBlastOutcomesDlg.Execute(this, _Project);
            _Project.RefreshViews();
            SetModified();
        }

        private void mnuEditResourceCostSchema_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (Galmevo.SPUground.Forms.frmEditCostSchema.Execute(this))
            {
                // A cost schema change invalidates only the quantities, not the whole project.
                _Project.Invalidate(SPInvalidationSet.INVLD_QUANTITIES);
                _Project.RefreshViews();
            }
        }

        // Auto Loading

        private void MnuToolsAutoLoadingEdit_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                // Each auto-loading rule command calls one project method and then refreshes the
                // menu enable state.
                _Project.EditRules();
                UpdateEnableState();
            }
        }

        private void MnuToolsAutoLoadingApply_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                _Project.ApplyRules();
                UpdateEnableState();
            }
        }

        private void MnuToolsAutoLoadingClear_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                _Project.ClearRules();
                UpdateEnableState();
            }
        }

        #endregion

        #region "UI - Help Events"

        private void MnuHelpContents_ItemClick(object sender, ItemClickEventArgs e)
        {
            System.Diagnostics.Process.Start(helpAddress);
        }

        private void MnuHelpAbout_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The About dialog can ask for the application to close.
            Forms.frmAbout.Execute(out bool closeApplication, this);
            if (closeApplication)
            {
                // When it does, the project reference is cleared first. Then the other running
                // instances are signalled and this form closes.
                _Project = null;
                CloseOtherInstances();
                Close();
            }
        }

        private void MnuHelpRevisions_ItemClick(object sender, ItemClickEventArgs e)
        {
            System.Diagnostics.Process.Start(releaseNotesAddress);
        }

        private void mnuHelpManageProductKeys_ItemClick(object sender, ItemClickEventArgs e)
        {
            Forms.frmProductKeyMgr.Execute(this);
        }


        private void mnuHelpCheckForUpdates_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The update check only starts after CheckSave allows it, using the prompt text about
            // saving before checking for updates.
            if (CheckSave(Properties.strResources.stWishToSaveBeforeCheckingUpdates) > 0)
            {
                Calnoza.WinForms.AppUtils.LogDebug("End CheckSave()");

                try
                {
                    Program.GetProxySettingsForUpdater(out string userProxyAddress, out int? userProxyPort, out string userProxyUsername, out string userProxyPassword);
                    // A negative proxy port has its sign dropped by Math.Abs before conversion to
                    // uint?; for example, -8080 becomes 8080. A missing port is passed as null.
                    UpdateHelper.RunUpdater(false, false, userProxyAddress, userProxyPort.HasValue ? (uint?)Math.Abs(userProxyPort.Value) : null, userProxyUsername, userProxyPassword, null);

                }
                catch (Exception ex)
                {
                    // Any failure in reading the proxy settings or starting the updater is logged
                    // and shown to the user, not thrown.
                    AppUtils.LogException(ex);
                    XtraMessageBox.Show(this, ex.Message);
                }
            }
        }


        private void CloseOtherInstances()
        {
            // Finds processes with the same name as this one and posts WMAPP_FORCECLOSE to each of
            // their main windows. This form's own handle is excluded so it does not message
            // itself.
            var runningInstances = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            foreach (var windowHandle in runningInstances.Where(x => x.MainWindowHandle != base.Handle).Select(x => x.MainWindowHandle).ToList())
            {
                PostMessage(windowHandle, WMAPP_FORCECLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }
        private void MnuHelpSendEmailSupport_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                Process.Start("mailto:support@example.com?subject=SHOTPlusUG2 question");
            }
            catch (Exception)
            {
                // Any exception while starting the mail link is reported as a missing email
                // client.
                XtraMessageBox.Show(Properties.strResources.stFailedToFindEmailClient);
            }
        }

        private void MnuHelpActivation_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Opens the protection status display with a single product ID to search for and an
            // empty trial ID.
            Galmevo.Utils.Forms.frmProtectionDlg protectDlg = new Galmevo.Utils.Forms.frmProtectionDlg();
            protectDlg.ProductID = "SPUG2PRO";
            protectDlg.SearchIDs = new string[] { "SPUG2PRO" };
            protectDlg.TrialProductID = "";
            protectDlg.ShowStatus();

        }

        private void mnuHelpRequestBlastIqLicence_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The legacy product-key flag is cleared only when the licence request succeeds.
            if (CosmosLicenceMgr.RequestLicence())
                CosmosLicenceMgr.UsingLegacyProductKey = false;
        }

        private void MnuHelpLogfileDebug_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Toggles between debug and info levels. Any level other than debug, such as warning,
            // switches to debug.
            if (LogFile.Instance.DiagnosticLevel == LogLevel.debug)
                LogFile.Instance.DiagnosticLevel = LogLevel.info;
            else
                LogFile.Instance.DiagnosticLevel = LogLevel.debug;
        }

        private void MnuHelpLogfileFind_ItemClick(object sender, ItemClickEventArgs e)
        {
            LogFile.Instance.OpenFolder();
        }

        private void MnuHelpLogfileOpen_ItemClick(object sender, ItemClickEventArgs e)
        {
            LogFile.Instance.OpenFile();
        }

        private void MnuHelpLogfileSessionLog_ItemClick(object sender, ItemClickEventArgs e)
        {
            LogFile.Instance.OpenSessionFile();
        }

        private void MnuHelpOpenGLTestConsole_ItemClick(object sender, ItemClickEventArgs e)
        {
            OpenGLTestConsole.Connect(glControl1);
            OpenGLTestConsole.Show();
        }

        private void MnuHelpRestoreUILayout_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Restores the bar layout from the stored defaults and clears remembered form
            // positions. The enable state is then reapplied to the restored bars.
            barManager1.RestoreLayoutFromXml(_LayoutDefaultsRestore);
            AppUtils.LogDebug("Searching for add ins.");
            UserInterfacePrefsMgr.ClearFormPositions();
            UpdateEnableState();
        }

        
        

        private void MnuHelpCheckFormsTranslation_ItemClick(object sender, ItemClickEventArgs e)
        {
            Galmevo.Utils.Forms.frmTranslationCheck.Execute(this);
        }

        private void MnuHelpTestMethod_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Throws unconditionally every time the menu item is clicked.
            throw new Exception("Crash");
        }

        private void MnuHelpLogfile_Popup(object sender, EventArgs e)
        {
            // The debug check mark is synced with the current log level each time the Logfile
            // submenu opens.
            mnuHelpLogfileDebug.Checked = LogFile.Instance.DiagnosticLevel == LogLevel.debug;
        }
        #endregion

        #region   Preferences

        private void SaveUserPreferences()
        {
            // The active tool is reset to the default tool before any preferences are written.
            _ToolManager.CurrentTool = _ToolManager.DefaultTool;

            AppUtils.LogSession("Begin SaveUserPreferences()");

            AppUtils.UserData.SetValue("Files/LastFilePath", _LastFilePath);

            // Under a debugger the log level is not saved. LoadUserPreferences forces debug in
            // that case, and skipping the save keeps that forced level out of the stored
            // preferences.
            if (!System.Diagnostics.Debugger.IsAttached)
                AppUtils.UserData.SetValue("LogLevel", LogFile.Instance.DiagnosticLevel);

            SaveBarLayout();
            SaveDockLayout();

            // MRU
            string[] mru = new string[_MRUFiles.Count];
            // The list is saved in reverse, oldest first. With _MRUFiles holding A (newest), B, C,
            // the stored array is C, B, A. Loading inserts each entry at the front, which rebuilds
            // A, B, C.
            for (int i = 0; i < _MRUFiles.Count; i++) mru[(_MRUFiles.Count - 1) - i] = _MRUFiles[i];
            AppUtils.UserData.SetValue("Files/MainFileMRU", mru);

            // SPAppliction settings
            AppUtils.UserData.SetValue("General/EditValueChangedFiringDelay", RepositoryItem.EditValueChangedFiringDelay);
            AppUtils.UserData.SetValue("General/ShowGrid", glControl1.ShowGrid);

            // Bar visibility
            string[] names = new string[_BarVisibility.Count];
            // Bar names and visibility flags are saved as two parallel arrays in dictionary order.
            // Index j in both arrays refers to the same bar.
            bool[] values = new bool[_BarVisibility.Count];
            int j = 0;
            foreach (KeyValuePair<Bar, bool> ent in _BarVisibility)
            {
                names[j] = ent.Key.BarName;
                values[j] = ent.Value;
                j++;
            }
            AppUtils.UserData.SetValue("BarVisibility/Names", names);
            AppUtils.UserData.SetValue("BarVisibility/Visible", values);

            // Save ...
            AppUtils.SavePreferences();
        }

        private void LoadUserPreferences(bool afterEdit)
        {
            AppUtils.LogInfo("Begin LoadUserPreferences(" + afterEdit.ToString() + ")");

            string[] barnames;
            bool[] barvisible;

            // The file path, skin, log level and recent files are loaded only on the first call
            // (afterEdit false). The editor delay and bar visibility are reloaded on every call.
            if (!afterEdit)
            {
                this._LastFilePath = AppUtils.UserData.asString("Files/LastFilePath", "");

                // Colors
                DevExpress.LookAndFeel.UserLookAndFeel.Default.Style = defaultLookAndFeel1.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Skin;
                DevExpress.LookAndFeel.UserLookAndFeel.Default.SkinName = defaultLookAndFeel1.LookAndFeel.SkinName = "Office 2016 Colorful";

                if (System.Diagnostics.Debugger.IsAttached)
                    LogFile.Instance.DiagnosticLevel = LogLevel.debug;
                else
                    LogFile.Instance.DiagnosticLevel = (LogLevel)AppUtils.UserData.asEnum("LogLevel", typeof(LogLevel), LogLevel.info);

                // MRU
                string[] mru = AppUtils.UserData.asStringArray("Files/MainFileMRU");
                // Recent entries whose files no longer exist are dropped while loading. Each kept
                // entry goes through AddToMostRecentFiles, so the count cap also applies here.
                foreach (string mruEnt in mru)
                    if (System.IO.File.Exists(mruEnt))
                        AddToMostRecentFiles(mruEnt, mnuFileRecentFiles);
            }

            // SPAppliction settings
            DevExpress.XtraEditors.Repository.RepositoryItem.EditValueChangedFiringDelay = AppUtils.UserData.asInteger("General/EditValueChangedFiringDelay", DevExpress.XtraEditors.Repository.RepositoryItem.EditValueChangedFiringDelay);

            // Bar visibility
            barnames = AppUtils.UserData.asStringArray("BarVisibility/Names");
            barvisible = (bool[])AppUtils.UserData.asObject("BarVisibility/Visible", typeof(bool[]));
            this._BarVisibility.Clear();
            // Every current bar starts as visible. Stored values then override only the bars that
            // can be matched by name.
            foreach (Bar bar in this.barManager1.Bars) this._BarVisibility.Add(bar, true);
            if (barnames.Length > 0)
            {
                for (int i = 0; i < barnames.Length; i++)
                {
                    Bar bar = BarByName(barnames[i]);
                    // Stored names that match no bar are skipped. A matched name at index i takes
                    // its flag from index i of the visibility array.
                    if (bar != null && _BarVisibility.ContainsKey(bar)) _BarVisibility[bar] = barvisible[i];
                }
            }
            else
                _BarVisibility[this.barEBSTools] = !SPFeatures.PyrotechnicsOnly;
        }

        /// <summary>
        /// Finds a bar by case-insensitive name comparison and returns the first match, or null
        /// when none matches.
        /// </summary>
        private Bar BarByName(string name)
        {
            foreach (Bar bar in this.barManager1.Bars)
                if (bar.BarName.ToLower().Equals(name.ToLower())) return bar;
            return null;
        }

        private void AddToMostRecentFiles(string name, BarListItem list)
        {
            // An existing entry for the same path is removed from both lists at the same index, so
            // the path moves to the top instead of appearing twice.
            for (int i = 0; i < _MRUFiles.Count; i++)
            {
                if (_MRUFiles[i] == name)
                {
                    _MRUFiles.RemoveAt(i);
                    list.Strings.RemoveAt(i);
                }
            }
            // At the MAX_RECENT_FILES limit, the oldest entry is dropped from both lists before
            // the insert, so the count never grows past the limit.
            if (list.Strings.Count >= MAX_RECENT_FILES)
            {
                list.Strings.RemoveAt(list.Strings.Count - 1);
                _MRUFiles.RemoveAt(_MRUFiles.Count - 1);
            }
            // The menu shows the path shortened to 50 characters, while _MRUFiles keeps the full
            // path used to open the file.
            list.Strings.Insert(0, Calnoza.Utils.CalnozaUtils.LimitFilePathToNChars(name, 50));
            _MRUFiles.Insert(0, name);
        }



        #endregion
    }
}
