/*
 * Keeps the main form's user-interface state and secondary windows in step with the open project.
 * It saves and restores the bar and dock layouts as strings in user settings and logs OpenGL
 * capabilities. It also handles Surpac imports, the text, DXF, quantity, timing and transfer-file
 * exports, and file drag-and-drop. Most menu handlers return at once when `_Project` is null.
 * Floating windows are built on first use, registered with `FloatingWindowManager` and attached to
 * the project as views, then reused and re-shown when hidden. Layouts round-trip through a
 * `MemoryStream`: they are saved as text and restored from the UTF-8 bytes of that text.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using System.IO;
using Galmevo.Utils;
using Galmevo.SPUground.Entities;
using Calnoza.Utils;
using Galmevo.EVLibrary;
using System.Drawing.Imaging;
using System.Linq;
using DevExpress.XtraEditors.Repository;
using Calnoza.WinForms;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Controls;
using Galmevo.SPUground.Exports.Excel;
using Galmevo.SPUground.Exports.Quantities;
using Galmevo.SPUground.Exports.Text;
using Galmevo.SPUground.Forms;
using Galmevo.SPUground.Imports;
using Galmevo.SHOTPlusUG.Properties;
using Galmevo.SPUground.Exports.DXF;


namespace Galmevo.SHOTPlusUG
{
    using DevExpress.XtraBars.Docking;

    public partial class SPUGMainForm : XtraForm, ISynchronizeInvoke , INotifyObserver
    {
        private void BarButtonNotification_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Re-shows the caption and message held in the two `_LastTaskbarNotifier` fields;
            // nothing new is built here.
            ShowNotification(_LastTaskbarNotifierCaption, _LastTaskbarNotifierMessage);
        }

        private void SaveBarLayout()
        {
            MemoryStream ms = new MemoryStream();
            this.barManager1.SaveLayoutToStream(ms);
            // Rewind is needed because saving leaves the position at the end; without it
            // `ReadToEnd` returns an empty string, which `RestoreBarLayout` treats as "nothing
            // saved".
            ms.Position = 0;
            // Disposing the reader also disposes the memory stream it wraps.
            using (StreamReader sr = new StreamReader(ms))
            {
                AppUtils.UserData.SetValue("BarLayout", sr.ReadToEnd());
            }
        }

        private void RestoreBarLayout()
        {
            // An empty string means no layout was ever stored, so the restore is skipped and the
            // designer layout stays.
            string l = AppUtils.UserData.asString("BarLayout", "");
            if (l != "")
            {
                // A corrupt or incompatible stored layout is ignored, leaving whatever layout the
                // bar manager already had.
                try
                {
                    barManager1.RestoreLayoutFromStream(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(l)));
                }
                catch (Exception)
                {
                }
                // Runs whenever a stored layout exists, even when the restore above threw.
                barMainMenu.Reset();
            }

            // Records each bar's visibility as it stands after the restore.
            foreach (var bar in barManager1.Bars)
            {
                // Keeps the first value recorded for a bar, so calling this again neither
                // overwrites it nor adds the same bar twice.
                if (!_BarVisibility.ContainsKey(bar))
                {
                    _BarVisibility.Add(bar, bar.Visible);
                }
            }
            //Stop user from removing docking control bar
            this.barViewTools.OptionsBar.AllowQuickCustomization = false;
        }

        private void SaveDockLayout()
        {
            // Hiding the EBS hole view before saving means the stored layout never reopens with
            // that panel shown. It also hides the panel on screen at that moment.
            if (dockEBSHoleView.Visibility == DevExpress.XtraBars.Docking.DockVisibility.Visible)
            {
                dockEBSHoleView.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Hidden;
            }
            MemoryStream ms = new MemoryStream();
            this.dockManager1.SaveLayoutToStream(ms);
            ms.Position = 0;
            using (StreamReader sr = new StreamReader(ms))
            {
                AppUtils.UserData.SetValue("DockLayout", sr.ReadToEnd());
            }
        }

        private void RestoreDockLayout()
        {
            // Reads the same key that `SaveDockLayout` writes; an empty value skips the restore.
            string l = AppUtils.UserData.asString("DockLayout", "");
            if (l != "")
            {
                try
                {
                    this.dockManager1.RestoreLayoutFromStream(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(l)));
                    // Runs only when the restore succeeds; if the restore throws, this call is
                    // skipped along with it.
                    HideUnwantedOptions();
                }
                catch (Exception)
                {
                }
            }
            // Enforced again here because a layout saved elsewhere, or the designer default, might
            // still have the panel visible.
            if (dockEBSHoleView.Visibility == DevExpress.XtraBars.Docking.DockVisibility.Visible)
            {
                dockEBSHoleView.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Hidden;
            }
            // The floating EBS panel is a fixed 798 wide and exactly tall enough for the tool plus
            // the panel header.
            dockEBSControls.FloatSize = new Size(798, ucEBSTool1.Height + DOCK_PANEL_HEADER_HEIGHT);
            // Both docked and floating sizes follow the palette's own measurement. For example, a
            // `NecessaryWidth` of 200 gives a width of 205, and the header constant is added to
            // the height.
            dockISPalette.Size = dockISPalette.FloatSize = new Size(ucISPalette1.NecessaryWidth() + 5, ucISPalette1.NecessaryHeight() + DOCK_PANEL_HEADER_HEIGHT);
            
            // Sizes the ring view panel to its control's maximum size plus the header, and then
            // hides it regardless of the restored layout.
            dockRingViewControls.Size = dockRingViewControls.FloatSize = ucRingViewControls1.MaximumSize + new Size(0, DOCK_PANEL_HEADER_HEIGHT);
            
            dockRingViewControls.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Hidden;
        }

        /// <summary>
        /// Logs the OpenGL version, every extension and the context's pixel format to the session
        /// log. The parsed major and minor numbers are stored in machine data under "OpenGL". Any
        /// exception ends the method with a single failure line; values already stored before that
        /// point are kept.
        /// </summary>
        private static void OutputOpenGLDetails(EVOpenGLControl glControl)
        {
            try
            {
                string version = OpenTK.Graphics.OpenGL.GL.GetString(OpenTK.Graphics.OpenGL.StringName.Version);
                AppUtils.LogSession("OpenGL version " + version);
                // Parse version into known major and minor version
                // Example: a version string of 4.6.0 followed by vendor text gives major 4 and
                // minor 6. The third group may be empty because the dots and trailing digits are
                // optional.
                var m = new System.Text.RegularExpressions.Regex(@"(\d+)\.(\d+)\.*(\d*)").Match(version);
                if (!m.Success || m.Groups.Count < 3)
                {
                    AppUtils.LogSession("Failed to parse OpenGL version");
                }
                else
                {
                    // The groups hold only digits, but a run too long for an int makes
                    // `Convert.ToInt32` throw. That exception lands in the catch below and skips
                    // the extension listing.
                    int major_version = Convert.ToInt32(m.Groups[1].Value);
                    int minor_version = Convert.ToInt32(m.Groups[2].Value);
                    AppUtils.MachineData.NavigatePath("OpenGL").SetInteger("MajorVersion", major_version);
                    AppUtils.MachineData.NavigatePath("OpenGL").SetInteger("MinorVersion", minor_version);
                    AppUtils.LogSession("Parsed OpenGL version " + major_version + "." + minor_version);
                }
                // Splits on single spaces, so a trailing or doubled space yields empty entries
                // that log as blank indented lines.
                string[] split = OpenTK.Graphics.OpenGL.GL.GetString(OpenTK.Graphics.OpenGL.StringName.Extensions).Split(" ".ToCharArray());
                AppUtils.LogSession("OpenGL extensions:");
                foreach (var ext in split)
                {
                    AppUtils.LogSession("    " + ext);
                }
                // Reads the pixel format from the control's current context rather than from GL
                // queries.
                AppUtils.LogSession(String.Format("{0:d} bits per pixel, {1:d} depth bits, {2:d} stencil buffer bits",
                                                  glControl.Context.GraphicsMode.ColorFormat.BitsPerPixel,
                                                  glControl.Context.GraphicsMode.Depth,
                                                  glControl.Context.GraphicsMode.Stencil));
            }
            catch (Exception)
            {
                AppUtils.LogSession("Failed to find OpenGL extensions");
            }
        }

        /// <summary>
        /// Counts running processes whose name contains this process's name, including this one.
        /// The match is a substring test: a current name of "App" also counts a process named
        /// "AppHelper".
        /// </summary>
        private static int CountProcesses()
        {
            int retVal = 0;
            var currentProcName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            foreach (var p in System.Diagnostics.Process.GetProcesses())
            {
                try
                {
                    // Reading `ProcessName` can throw for a process that has exited since the list
                    // was taken.
                    if (p.ProcessName.Contains(currentProcName))
                    {
                        retVal++;
                    }
                }
                catch (InvalidOperationException)    // it ended after it was listed: not counted
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Asks for a `.dtm` file and imports it into the project. The folder is remembered under a
        /// key shared with the `.str` import, so both dialogs open in the last folder used by
        /// either. Cancelling returns before anything changes.
        /// </summary>
        private void ImportSurpacDTM()
        {
            string filepath;
            using (OpenFileDialog dlgFile = new OpenFileDialog())
            {
                dlgFile.DefaultExt = "dtm";
                dlgFile.Filter = Utilities.BuildFilterAllFiles(strResources.stStrFiles, "*.dtm");
                dlgFile.InitialDirectory = AppUtils.UserData.asString("SurpacImport/LastFolder", "");
                dlgFile.FilterIndex = 0;
                if (dlgFile.ShowDialog(this) != DialogResult.OK) return;               // Do nothing - user cancelled
                // The folder is stored as soon as a file is picked, even if the import then fails.
                AppUtils.UserData.SetValue("SurpacImport/LastFolder", Path.GetDirectoryName(dlgFile.FileName));
                filepath = dlgFile.FileName;
            }
            string results;
            // On failure `results` holds the text shown to the user; on success it is not
            // displayed.
            if (new SPSurpacFiles().ImportDTMFile(filepath, _Project, out results))
            {
                glControl1.ZoomAll();
                // Marks the project dirty, records the modification and redraws before updating
                // undo state, so undo sees the imported data.
                _Project.IsDirty = true;
                _Project.SetModified();
                _Project.RefreshViews();
                UndoStateChanged();
            }
            else
            {
                XtraMessageBox.Show(results);
            }
            // Runs after both success and failure, so the isolated-data dialog can appear even
            // when the import reported an error.
            ProcessIsolatedData();
            UpdateEnableState();
        }

        /// <summary>
        /// Same flow as the DTM import but for `.str` string files, using the general `ImportFile`
        /// routine.
        /// </summary>
        private void ImportSurpacStr()
        {
            string filepath;
            using (OpenFileDialog dlgFile = new OpenFileDialog())
            {
                dlgFile.DefaultExt = "str";
                dlgFile.Filter = Utilities.BuildFilterAllFiles(strResources.stStrFiles, "*.str");
                dlgFile.InitialDirectory = AppUtils.UserData.asString("SurpacImport/LastFolder", "");
                dlgFile.FilterIndex = 0;
                if (dlgFile.ShowDialog(this) != DialogResult.OK) return;               // Do nothing - user cancelled
                AppUtils.UserData.SetValue("SurpacImport/LastFolder", Path.GetDirectoryName(dlgFile.FileName));
                filepath = dlgFile.FileName;
            }

            string results;
            if (new SPSurpacFiles().ImportFile(filepath, _Project, out results))
            {
                glControl1.ZoomAll();
                _Project.IsDirty = true;
                _Project.SetModified();
                _Project.RefreshViews();
                UndoStateChanged();
            }
            else
            {
                XtraMessageBox.Show(results);
            }
            ProcessIsolatedData();
            UpdateEnableState();
        }

        /// <summary>
        /// Offers the isolated-data dialog only when the 3D view holds objects and a project is
        /// open. A true result from the dialog is treated as a change to the model, so undo state,
        /// the modified flag and enabled commands are all refreshed.
        /// </summary>
        private void ProcessIsolatedData()
        {
            if (glControl1.ViewObjects.Count == 0 || _Project == null) return;
            if (frmProcessIsolatedData.Execute(this, glControl1, _Project))
            {
                UndoStateChanged();
				SetModified();
                UpdateEnableState();
            }
        }

        private void mnuFileExportText_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project == null) return;
            // The dialog owns the whole text export, including file choice and writing.
            frmTextExportDialog.Execute(this, _Project);
        }

        /// <summary>
        /// Picks the DXF file first, then the export options, then writes. Cancelling the options
        /// dialog therefore leaves no file written.
        /// </summary>
        private void mnuFileExportDXF_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project == null) return;
            string dxfFileName;
            using (var sfd = new SaveFileDialog())
            {
                sfd.Title = strResources.stDXFExportCaption;
                sfd.DefaultExt = "dxf";
                sfd.Filter = Utilities.BuildFilter(strResources.stDXFExportDXFFiles, "*.dxf");
                sfd.FilterIndex = 0;
                // Suggests a name from the project file. For example, `C:\jobs\pit.suz` starts the
                // dialog in `C:\jobs` with `pit.dxf`. An unsaved project gives no suggestion.
                if (_FileName != "")
                {
                    sfd.InitialDirectory = Path.GetDirectoryName(_FileName);
                    sfd.FileName = Path.GetFileName(Path.ChangeExtension(_FileName, "dxf"));
                }
                if (sfd.ShowDialog() == DialogResult.Cancel) return;
                dxfFileName = sfd.FileName;
            }

            ItemSelection itemSel;
            SPDxfWriter.DxfExportFormat format;
            SPDxfWriter.SurfaceExportMode surfaceMode;
            if (frmDXFExportOptions.Execute(this, out itemSel, out format, out surfaceMode))
            {
                int numItems;
                // `numItems` reports how many items the writer output, and it is shown in the
                // result message.
                SPDxfWriter.WriteDXF(dxfFileName, _Project.EntitiesOfType(itemSel).ToList(), format, surfaceMode, out numItems);
                _Project.RefreshViews();
                XtraMessageBox.Show(String.Format(strResources.stDXFExportResult, dxfFileName, numItems.ToString()));
            }
        }

        /// <summary>
        /// Exports quantities to a CSV or Excel file chosen first, then uses the selection and
        /// format chosen in the options dialog.
        /// </summary>
        private void mnuFileExportQuantities_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project == null) return;
            string fileName;
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.DefaultExt = "csv";
                dlg.Filter = Utilities.BuildFilterAllFiles(strResources.stExportExcelFiles, "*.csv", "*.xls", "*.xlsx");
                dlg.CheckFileExists = false;
                dlg.CheckPathExists = true;
                dlg.OverwritePrompt = true;
                dlg.Title = strResources.stSaveTextFile;
                if (dlg.ShowDialog() != DialogResult.OK) return;
                fileName = dlg.FileName;
            }

            ItemSelection itemSel;
            ExcelExportFormat format;
            // Returning false from the options dialog abandons the export after the file name was
            // chosen; nothing is written.
            if (!frmExcelExportOptions.Execute(this, out itemSel, out format, null, strResources.stLowercaseRings, ItemSelection.Selected)) return;

            try
            {
                ExcelExport.ExportQuantities(fileName, _Project, itemSel, format);
                SetStatus(strResources.stAfterQuantitiesExport);
            }
            catch (Exception)
            {
                Calnoza.WinForms.MessageBoxEnh.Show(strResources.stUnableToCreateExportFile);
            }
        }

        private void mnuFileExportFiringDataCosines_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project == null) return;
            // Format 1 and format 2 (the handler below) are the two layouts passed to
            // `WriteTimingLinkedList`.
            ExportLinkedList(1);
        }

        private void mnuFileExportFiringExtendedCosines_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project == null) return;
            ExportLinkedList(2);
        }

        /// <summary>
        /// Callers check `_Project` for null before calling, because this method does not.
        /// </summary>
        private void ExportLinkedList(int format)
        {
            string fileName;
            using (var saveFileDialog = new SaveFileDialog { DefaultExt = "TXT", Filter = Utilities.BuildFilterAllFiles(strResources.stExportTextFiles, "*.csv", "*.txt"), CheckFileExists = false, CheckPathExists = true, OverwritePrompt = true, Title = strResources.stSaveTextFile })
            {
                if (saveFileDialog.ShowDialog() != DialogResult.OK) return;
                fileName = saveFileDialog.FileName;
            }
            try
            {
                int points;
                int connectors;
                // The whole timing text is built in memory before the file is written, so a
                // failure while building leaves any existing file untouched.
                File.WriteAllText(fileName, _Project.WriteTimingLinkedList(out connectors, out points, true, format, true));
                XtraMessageBox.Show(this, strResources.stAfterLinkedExport);
                SetStatus(strResources.stAfterLinkedExport);
            }
            catch (Exception ex)
            {
                // Unlike the quantities export, this failure message includes the exception text,
                // joined after a comma.
                XtraMessageBox.Show(this, String.Join(",", strResources.stUnableToCreateExportFile1, ex.Message));
            }

        }

        private void mnuFileExportShotplusT_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Requires at least one selected hole. A null project gets the same "no holes
            // selected" message.
            if (_Project == null || _Project.Selected().OfType<SPUGHole>().Count() == 0)
            {
                XtraMessageBox.Show(strResources.stNoHolesSelected, strResources.stError);
                return;
            }
            using (var saveFileDialog = new SaveFileDialog { Filter = Utilities.BuildFilter(strResources.stSpu2SptTransferFile, SptInterface.SPU2SPT_EXTENSION_FILTER), DefaultExt = SptInterface.SPU2SPT_EXTENSION })
            {
                if (saveFileDialog.ShowDialog(this) != DialogResult.OK) return;
                // The export runs inside the dialog's `using` block, so the dialog is disposed
                // only after the file is written.
                SptInterface.ExportSPUHoles(saveFileDialog.FileName, _Project.Selected().OfType<SPUGHole>());
            }
        }

        /// <summary>
        /// Accepts exactly one existing file. A `.DXF` file is imported only when a project is
        /// open. A `.SUZ` file replaces the project only when `CheckSave(null)` returns a value
        /// above zero.
        /// </summary>
        private void SPUGMainForm_DragDrop(object sender, DragEventArgs e)
        {
            string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (filenames.Length != 1 || !File.Exists(filenames[0])) return;
            // Upper-casing makes the extension test case-insensitive, so `plan.dxf` and `PLAN.DXF`
            // behave the same.
            string extension = Path.GetExtension(filenames[0]).ToUpper();
            if (_Project != null && extension.ToUpper() == ".DXF")
            {
                ImportDXF(filenames[0]);
            }
            if (extension.ToUpper() == ".SUZ" && CheckSave(null) > 0)
            {
                _FileName = filenames[0];
                OpenFile();
            }
        }

        private void SPUGMainForm_DragEnter(object sender, DragEventArgs e)
        {
            // Starts from "no drop" so that any unmatched case shows the no-drop cursor.
            e.Effect = DragDropEffects.None;
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
                // The extension is taken from the first name before the count check. Only
                // single-file drags can get the copy effect; these rules match the ones
                // `SPUGMainForm_DragDrop` applies.
                string extension = Path.GetExtension(filenames[0]).ToUpper();
				if (filenames.Length == 1)
                {
					if (_Project != null && extension == ".DXF")
                    {
                        e.Effect = DragDropEffects.Copy;
					}
                    else if (extension == ".SUZ")
                    {
                        e.Effect = DragDropEffects.Copy;
                    }
                }
			}
        }

        private void SPUGMainForm_DragOver(object sender, DragEventArgs e)
        {

        }

        private void MnuView_Popup(object sender, EventArgs e)
        {
            // Syncs the check mark with the GL control each time the menu opens, since the flag
            // can change elsewhere.
            mnuViewReverseDrawOrder.Checked = glControl1.ReverseDrawOrder;
        }

        private void MnuViewViewEverything_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project != null)
            {
                // Shows every layer and all hole data, then redraws once for both changes.
                _Project.LayerManager.ShowAll();
                _Project.HoleVisibilityMgr.ShowAllHoles();
                _Project.RefreshViews();
            }
        }

        private void MnuViewCollarsOnly_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project == null) return;
            // Clears all hole display data first, so collars become the only hole data shown.
            _Project.HoleVisibilityMgr.ClearAllHoleData();
            _Project.HoleVisibilityMgr.SetVisible(SPHoleVisibilityType.COLLARS, true);
            _Project.RefreshViews();
        }

        private void MnuViewReverseDrawOrder_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Toggles the flag, mirrors it on the menu item, and forces a repaint because the draw
            // order only takes effect when drawn.
            glControl1.ReverseDrawOrder = !glControl1.ReverseDrawOrder;
            mnuViewReverseDrawOrder.Checked = glControl1.ReverseDrawOrder;
            glControl1.Invalidate();
        }

        private void MnuViewLayerManager_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Shows the dock panel whatever its current state; the panel itself is not recreated.
            dockLayerManager.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Visible;
        }

        private void MnuViewVisibilityManager_ItemClick(object sender, ItemClickEventArgs e)
        {
            dockViewDataMgr.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Visible;
        }

        private void MnuViewWindowManager_ItemClick(object sender, ItemClickEventArgs e)
        {
            dockWindowManager.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Visible;
        }

        private void MnuViewRingManager_ItemClick(object sender, ItemClickEventArgs e)
        {
            dockRingManager.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Visible;
        }

        private void MnuViewTimingDependency_ItemClick(object sender, ItemClickEventArgs e)
        {
            dockTimingDependency.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Visible;
        }

        private void mnuViewLoggerAssignment_ItemClick(object sender, ItemClickEventArgs e)
        {
            dockLoggerAssignment.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Visible;
        }

        private void MnuViewHoleLoading_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Like the other floating windows here: created once, registered with the floating
            // window manager, attached to the project as a view, and later only re-shown if it was
            // hidden.
            if (_Project == null) return;
            if (_LoadingWindow == null)
            {
                _LoadingWindow = new frmSingleHoleView { Owner = this };
                _LoadingWindow.Show(this);
                FloatingWindowManager.AddWindow(_LoadingWindow);
                // Attaching the viewer before setting `DataOwner` lets the window receive project
                // refreshes from the start.
                _Project.AttachView(_LoadingWindow.DataViewer);
                _LoadingWindow.DataOwner = _Project;
                _LoadingWindow.Invalidate();
            }
            else if (!_LoadingWindow.Visible)
            {
                _LoadingWindow.Show(this);
            }
        }

        private void mnuViewPlanViewWindow_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project == null) return;
            if (_PlanViewWindow == null)
            {
                _PlanViewWindow = new frmLayoutViewWindow();
                _PlanViewWindow.Owner = this;
                // The plan view takes the main GL control, the project and the palette before it
                // is shown.
                _PlanViewWindow._ParentWindow = glControl1;
                _PlanViewWindow.Blast = _Project;
                _PlanViewWindow.Palette = ucISPalette1;
                _PlanViewWindow.Show(this);
                FloatingWindowManager.AddWindow(_PlanViewWindow);
                _Project.AttachView(_PlanViewWindow);
                // Invalidating layer properties before refreshing makes the new view draw with
                // current layer settings.
                _Project.Invalidate(SPInvalidationSet.INVLD_LAYERPROPS);
                _Project.RefreshViews();
            }
            else if (!_PlanViewWindow.Visible)
            {
                _PlanViewWindow.Show(this);
            }
        }

        private void mnuViewHoleTable_ItemClick(object sender, ItemClickEventArgs e)
        {
            // A project is needed only to create the table; once created, it is re-shown even if
            // no project is open.
            if (_HoleTableViewWindow == null)
            {
                if (_Project != null)
                {
                    _HoleTableViewWindow = new frmHoleTableView { Owner = this };
                    _Project.AttachView(_HoleTableViewWindow);
                    _HoleTableViewWindow.Show(this);
                    FloatingWindowManager.AddWindow(_HoleTableViewWindow);
                }
            }
            else if (!_HoleTableViewWindow.Visible)
            {
                _HoleTableViewWindow.Show(this);
            }
        }

        private void MnuCalculationsVisualise_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project == null) return;

            if (_VisualiseTimingWindow == null)
            {
                // The timing view is set up after attaching: initialise, invalidate timing,
                // refresh, zoom to fit, then post an immediate redraw notification for its viewer.
                _VisualiseTimingWindow = new frmVisualiseTiming {Owner = this, _ParentWindow = glControl1};
                _VisualiseTimingWindow.Show(this);
                FloatingWindowManager.AddWindow(_VisualiseTimingWindow);
                _Project.AttachView(_VisualiseTimingWindow.Viewer);
                _VisualiseTimingWindow.DataOwner = _Project;
                _VisualiseTimingWindow.InitialiseView();
                _Project.Invalidate(SPInvalidationSet.INVLD_TIMING);
                _Project.RefreshViews();
                _VisualiseTimingWindow.ZoomAll();
                _VisualiseTimingWindow.InvalidateView();
                NotificationMgr.PostNotification(new NotifyImmediateRefreshGLControl(_VisualiseTimingWindow.Viewer as EVOpenGLControl));
            }
            else if (!_VisualiseTimingWindow.Visible)
            {
                _VisualiseTimingWindow.Show(this);
            }
        }

        private void MnuCalculationsTimingEnvelope_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project == null) return;

            if (_TimingOverlapWindow == null)
            {
                // Unlike the hole-loading window, this one is registered and attached before it is
                // shown.
                _TimingOverlapWindow = new frmTimingOverlap { Owner = this };
                FloatingWindowManager.AddWindow(_TimingOverlapWindow);
                _Project.AttachView(_TimingOverlapWindow.DataViewer);
                _TimingOverlapWindow.DataOwner = _Project;
                _TimingOverlapWindow.Show(this);
                _Project.Invalidate(SPInvalidationSet.INVLD_TIMING);
                _Project.RefreshViews();
            }
            else if (!_TimingOverlapWindow.Visible)
            {
                _TimingOverlapWindow.Show(this);
            }
        }

        private void MnuCalculationsTimingDependency_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project == null) return;

            if (_TimingDependency == null)
            {
                _TimingDependency = new TimingOverviewWindow { Owner = this };
                FloatingWindowManager.AddWindow(_TimingDependency);
                _Project.AttachView(_TimingDependency.DataViewer);
                _TimingDependency.DataOwner = _Project;
                _TimingDependency.Show(this);
                // Invalidating timing before the refresh makes the new dependency view compute
                // from current data rather than cached results.
                _Project.Invalidate(SPInvalidationSet.INVLD_TIMING);
                _Project.RefreshViews();
            }
            else if (!_TimingDependency.Visible)
            {
                _TimingDependency.Show(this);
            }
        }

        private void MnuCalculationsQuantities_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_Project == null) return;

            if (_QuantitiesCalculationWindow == null)
            {
                _QuantitiesCalculationWindow = new frmQuantitiesCalculation { Owner = this };
                _QuantitiesCalculationWindow.Show(this);
                FloatingWindowManager.AddWindow(_QuantitiesCalculationWindow);
                _Project.AttachView(_QuantitiesCalculationWindow.DataViewer);
                _QuantitiesCalculationWindow.DataOwner = _Project;
                // Invalidating quantities makes the refresh recompute them for the new window.
                _Project.Invalidate(SPInvalidationSet.INVLD_QUANTITIES);
                _Project.RefreshViews();
            }
            else if (!_QuantitiesCalculationWindow.Visible)
            {
                _QuantitiesCalculationWindow.Show(this);
            }
        }
    }
}
