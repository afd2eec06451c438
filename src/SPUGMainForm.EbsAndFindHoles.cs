/*
 * Handles the main form's EBS tools menu, the buttons that move, rotate and resize hole label
 * text, the target-radius spinner and its timer, the hole-finding commands, the grid-spacing popup
 * and the display-units menu checks. The find commands share the lastFindHoleCriteria field: each
 * find stores its mode, and the ID-style finds also store the search text and wildcard flag, so
 * that Find Next can repeat the same search. The ID-style dialogs are kept and reused, and they
 * report results through the AfterFindMatching callbacks. Those callbacks, like the count-based
 * finds, end in AfterFindHole, which refreshes the views and zooms to the selection.
 */
using Calnoza.Utils.IO;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.SHOTPlusUG.Properties;
using Galmevo.SPUground.Classes;
using Galmevo.SPUground.Entities;
using Galmevo.SPUground.Forms;
using Galmevo.Utils;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Galmevo.SHOTPlusUG {
	public partial class SPUGMainForm : XtraForm {
		/// <summary>
		/// Does nothing when no project is open; otherwise the project's EBS helper does the work
		/// with this form as owner, and the views are refreshed afterwards so they show the result.
		/// </summary>
		private void mnuToolsEbsAddEbsDetonator_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (_Project == null) return;

			_Project.EBSUtils.AddEbsToHoles(this);
			_Project.RefreshViews();
		}

		private void mnuToolsEbsDeprogramEbs_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (_Project == null) return;

			_Project.EBSUtils.DeProgramEBS(this, true);
			_Project.RefreshViews();
		}

		private void mnuToolsEbsFindIkonId_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (_Project == null) return;

			_Project.EBSUtils.FindID(this);
			_Project.RefreshViews();
		}

		/// <summary>
		/// The dialog returns true only when the user confirms and sets allHoles to pick between
		/// all holes and the current selection; nothing changes on cancel.
		/// </summary>
		private void mnuToolsEbsRemoveTiming_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			bool allHoles;

			if (frmAllOrSelectedDlg.Execute(this, out allHoles, strResources.stEmptyHoles, strResources.stHoles, false)) {
				_Project.RemoveTiming(allHoles);
				SetStatus(strResources.stAfterEmpty);
				_Project.RefreshViews();
			}
		}

		private void mnuToolsEbsFindHolesInTimeWindow_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			double startValue, endValue;

			// The window comes from the user; cancelling leaves the selection untouched.
			if (!frmEnterTimeWindow.Execute(this, out startValue, out endValue))
				return;

			// A hole qualifies when at least one of its charges is EBS and has a MeanTime inside
			// the inclusive window. For example, with a 100 to 200 window, a hole whose EBS charge
			// has mean time 200 is selected, but a hole whose only charge at 150 is not EBS is
			// not.
			_Project.SelectRange(from x in _Project.Holes() where x.Charges.Any(y => y.EBS && y.MeanTime >= startValue && y.MeanTime <= endValue) select x, true);
			_Project.RefreshViews();
		}

		private void mnuToolsEbsPreferences_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (_Project == null) return;

			_Project.EBSUtils.EditEBSOptions(this);
			_Project.RefreshViews();
		}

		/// <summary>
		/// Each label button changes one HoleVisibilityMgr setting and redraws at once; Up and Down
		/// are paired Dec/Inc on the Y offset, and Left and Right are paired Inc/Dec on the X
		/// offset.
		/// </summary>
		private void btnTextUp_Click(object sender, EventArgs e) {
			if (_Project != null) {
				_Project.HoleVisibilityMgr.DecYoffset();
				glControl1.RefreshViewImmediate();
			}
		}

		private void btnTextLeft_Click(object sender, EventArgs e) {
			if (_Project != null) {
				_Project.HoleVisibilityMgr.IncXoffset();
				glControl1.RefreshViewImmediate();
			}
		}

		private void btnTextRight_Click(object sender, EventArgs e) {
			if (_Project != null) {
				_Project.HoleVisibilityMgr.DecXoffset();
				glControl1.RefreshViewImmediate();
			}
		}

		private void btnTextDown_Click(object sender, EventArgs e) {
			if (_Project != null) {
				_Project.HoleVisibilityMgr.IncYoffset();
				glControl1.RefreshViewImmediate();
			}
		}

		/// <summary>
		/// The two rotation buttons are the same pair of angle steps in opposite directions.
		/// </summary>
		private void btnTextCWise_Click(object sender, EventArgs e) {
			if (_Project != null) {
				_Project.HoleVisibilityMgr.IncAngle();
				glControl1.RefreshViewImmediate();
			}
		}

		private void btnTextAntiCWise_Click(object sender, EventArgs e) {
			if (_Project != null) {
				_Project.HoleVisibilityMgr.DecAngle();
				glControl1.RefreshViewImmediate();
			}
		}

		/// <summary>
		/// Font size lives on the view control, not the project, so these two buttons work even
		/// with no project open.
		/// </summary>
		private void btnTextSmaller_Click(object sender, EventArgs e) {
			glControl1.DecreaseFontSize();
		}

		private void btnTextLarger_Click(object sender, EventArgs e) {
			glControl1.IncreaseFontSize();
		}

		private void btnTextReset_Click(object sender, EventArgs e) {
			if (_Project != null) {
				_Project.HoleVisibilityMgr.ResetText();
				glControl1.RefreshViewImmediate();
			}
		}

		/// <summary>
		/// Shows the saved auto-connect distance as the hole target radius until the timer fires
		/// and clears it again.
		/// </summary>
		private void barButtonTargetRadius_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (BlastContext.Context == null)
				return;
			BlastContext.Context.HoleTargetRadius = BlastContext.Context.SPDefaultValues.AutoConnectDist;

			// Turning the timer off and on restarts its countdown, so the radius stays visible for
			// a full interval from the latest change.
			timerHoleSearchRadius.Enabled = false;
			timerHoleSearchRadius.Enabled = true;
			glControl1.InvalidateView();
		}

		/// <summary>
		/// Changes made before the form has finished loading are ignored, so setting the initial
		/// spinner value does not write back to the preferences.
		/// </summary>
		private void spinTargetRadius_EditValueChanged(object sender, EventArgs e) {
			if (!_FormLoaded) return;

			// The spinner shows display units; the value is converted to internal distance units
			// and held at 0.05 or more before it is stored.
			double radius = UnitsMgr.ConvertExternal((double)spinTargetRadius.Value, UnitType.Distance);
			radius = Math.Max(radius, 0.05);

			if (BlastContext.Context != null)
				BlastContext.Context.SPDefaultValues.AutoConnectDist = radius;
			// The radius is stored in the current context (when one exists) and also in user
			// preferences, so it outlasts the session.
			PreferenceMgr.UserData.SetDouble("AutoConnectDist", radius);

			// The step grows with the radius: a radius of 1.5 gives steps of 0.1, 3 gives 0.2, and
			// 7 gives 0.5.
			if (radius < 2.0)
				spinTargetRadius.Properties.Increment = 0.1M;
			else if (radius < 5.0)
				spinTargetRadius.Properties.Increment = 0.2M;
			else
				spinTargetRadius.Properties.Increment = 0.5M;

			barButtonTargetRadius.Hint = string.Format(strResources.stTargetRadiusHint, radius.ToString(spinTargetRadius.Properties.Increment < 0.1M ? "F2" : "F1"));
			// Without a context there is no radius to show, so the view and timer are left alone.
			if (BlastContext.Context != null) {
				BlastContext.Context.HoleTargetRadius = radius;
				glControl1.InvalidateView();
				timerHoleSearchRadius.Enabled = false;
				timerHoleSearchRadius.Enabled = true;
			}
		}

		/// <summary>
		/// One-shot: clears the shown radius and stops itself, so it fires only once per restart.
		/// </summary>
		private void timerHoleSearchRadius_Tick(object sender, EventArgs e) {
			if (BlastContext.Context != null) {
				BlastContext.Context.HoleTargetRadius = 0.0;
				glControl1.InvalidateView();
			}
			timerHoleSearchRadius.Enabled = false;
		}

		/// <summary>
		/// Maps a find request from the filter-and-search control to the matching menu handler,
		/// passing that control as sender and no event args; request types not listed here do
		/// nothing.
		/// </summary>
		private void FindHoles(NotificationFindHolesRequestType type) {
			switch (type) {
				case NotificationFindHolesRequestType.Next:
					mnuToolsHolesFindHolesNext_ItemClick(ucFilterAndSearch1, null);
					break;
				case NotificationFindHolesRequestType.ByHoleID:
					mnuToolsHolesFindHolesByID_ItemClick(ucFilterAndSearch1, null);
					break;
				case NotificationFindHolesRequestType.ByIkonID:
					mnuToolsHolesFindHolesByEBSInitID_ItemClick(ucFilterAndSearch1, null);
					break;
				case NotificationFindHolesRequestType.Empty:
					mnuToolsHolesFindHolesEmpty_ItemClick(ucFilterAndSearch1, null);
					break;
				case NotificationFindHolesRequestType.Loaded:
					mnuToolsHolesFindHolesWithChargingData_ItemClick(ucFilterAndSearch1, null);
					break;
				case NotificationFindHolesRequestType.Misfired:
					mnuToolsHolesFindHolesMisfires_ItemClick(ucFilterAndSearch1, null);
					break;
				case NotificationFindHolesRequestType.IkonNotProgrammed:
					mnuToolsHolesFindHolesUnprogrammedEBSInits_ItemClick(ucFilterAndSearch1, null);
					break;
				case NotificationFindHolesRequestType.ByDrxID:
					mnuToolsHolesFindHolesWirelessDrxID_ItemClick(ucFilterAndSearch1, null);
					break;
				case NotificationFindHolesRequestType.ByBoosterID:
					mnuToolsHolesFindHolesWirelessBoosterID_ItemClick(ucFilterAndSearch1, null);
					break;
			}
		}

		/// <summary>
		/// The dialog is created once and kept; a new one is made only if none exists or the old
		/// one has been disposed.
		/// </summary>
		private void mnuToolsHolesFindHolesByID_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (_Project == null) return;
			
			if (findByHoleIDDialog == null || findByHoleIDDialog.IsDisposed)
				findByHoleIDDialog = new frmFindHoleByIDDlg();

			// A dialog that is already visible is left as it is; otherwise it is centred on this
			// form. For example, with the form at X=100 and width 1000 and the dialog 400 wide, X
			// = 100 + (1000 - 400) / 2 = 400.
			if (!findByHoleIDDialog.Visible) {
				findByHoleIDDialog.StartPosition = FormStartPosition.Manual;
				findByHoleIDDialog.Location = new Point(Location.X + (Width - findByHoleIDDialog.Width) / 2, Location.Y + (Height - findByHoleIDDialog.Height) / 2);
				// The last search text and wildcard flag are offered again only when the previous
				// find was by hole ID and no hole is selected; otherwise the dialog gets null.
				var defaultFindArgs = lastFindHoleCriteria == null || lastFindHoleCriteria.Item1 != FindHoleMode.ByID || _Project.Selected().OfType<SPUGHole>().Any()
					? null
					: new Tuple<string, bool>(lastFindHoleCriteria.Item2, lastFindHoleCriteria.Item3);
				findByHoleIDDialog.Show(this, _Project, AfterFindMatchingHoleByID, defaultFindArgs);
			}
		}

		/// <summary>
		/// One dialog instance serves the EBS init ID, wireless Drx ID and wireless booster ID
		/// searches, so the title is reset on every call and the mode is passed to Show.
		/// </summary>
		private void mnuToolsHolesFindHolesByEBSInitID_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (_Project != null) {
				if (findByEBSInitIDDialog == null || findByEBSInitIDDialog.IsDisposed)
					findByEBSInitIDDialog = new frmFindHoleByEBSInitIDDlg();
				findByEBSInitIDDialog.Text = strResources.stFindByEBSInitID;

				if (!findByEBSInitIDDialog.Visible) {
					findByEBSInitIDDialog.StartPosition = FormStartPosition.Manual;
					findByEBSInitIDDialog.Location = new Point(Location.X + (Width - findByEBSInitIDDialog.Width) / 2, Location.Y + (Height - findByEBSInitIDDialog.Height) / 2);
				}
				// Unlike the hole ID dialog, Show is called here even when the dialog is already
				// visible, so it picks up the new mode and default text.
				var defaultFindArgs = lastFindHoleCriteria == null || lastFindHoleCriteria.Item1 != FindHoleMode.ByEBSInitID || _Project.Selected().OfType<SPUGHole>().Any()
					? null
					: new Tuple<string, bool>(lastFindHoleCriteria.Item2, lastFindHoleCriteria.Item3);
				findByEBSInitIDDialog.Show(this, _Project, FindHoleMode.ByEBSInitID, AfterFindMatchingHoleByEBSInitID, defaultFindArgs);
			}
		}

		/// <summary>
		/// These four finds select every matching hole at once and report the count returned by the
		/// project; AfterFindHole records only the mode, so Find Next later steps through holes of
		/// the same kind.
		/// </summary>
		private void mnuToolsHolesFindHolesEmpty_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (_Project != null) {
				AfterFindHole(FindHoleMode.Empty, string.Format(Properties.strResources.stAfterFindAllEmptyHoles, _Project.FindAllEmptyHoles(true)));
			}
		}

		private void mnuToolsHolesFindHolesWithChargingData_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (_Project != null) {
				AfterFindHole(FindHoleMode.LoadedWithChargingData, string.Format(Properties.strResources.stAfterFindAllHolesWithChargingData, _Project.FindAllHolesWithChargingData(true)));
			}
		}

		private void mnuToolsHolesFindHolesMisfires_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (_Project != null) {
				AfterFindHole(FindHoleMode.Misfired, string.Format(Properties.strResources.stAfterFindAllMisfires, _Project.FindAllMisfiredHoles(true)));
			}
		}

		private void mnuToolsHolesFindHolesUnprogrammedEBSInits_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (_Project != null) {
				AfterFindHole(FindHoleMode.IkonNotProgrammed, string.Format(Properties.strResources.stAfterFindAllHolesWithUnprogrammedEBSInits, _Project.FindAllHolesWithUnprogrammedEBSInits(true)));
			}
		}

		private void mnuToolsHolesFindHolesWirelessDrxID_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (_Project == null) return;

			if (findByEBSInitIDDialog == null || findByEBSInitIDDialog.IsDisposed)
				findByEBSInitIDDialog = new frmFindHoleByEBSInitIDDlg();
			findByEBSInitIDDialog.Text = strResources.stFindByWirelessDrxID;

			if (!findByEBSInitIDDialog.Visible) {
				findByEBSInitIDDialog.StartPosition = FormStartPosition.Manual;
				findByEBSInitIDDialog.Location = new Point(Location.X + (Width - findByEBSInitIDDialog.Width) / 2, Location.Y + (Height - findByEBSInitIDDialog.Height) / 2);
			}
			var defaultFindArgs = lastFindHoleCriteria == null || lastFindHoleCriteria.Item1 != FindHoleMode.ByWirelessDrxID || _Project.Selected().OfType<SPUGHole>().Any()
				? null
				: new Tuple<string, bool>(lastFindHoleCriteria.Item2, lastFindHoleCriteria.Item3);
			findByEBSInitIDDialog.Show(this, _Project, FindHoleMode.ByWirelessDrxID, AfterFindMatchingHoleByWirelessDrxID, defaultFindArgs);
		}

		private void mnuToolsHolesFindHolesWirelessBoosterID_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (_Project == null) return;
			
			if (findByEBSInitIDDialog == null || findByEBSInitIDDialog.IsDisposed)
				findByEBSInitIDDialog = new frmFindHoleByEBSInitIDDlg();
			findByEBSInitIDDialog.Text = strResources.stFindByWirelessBoosterID;

			if (!findByEBSInitIDDialog.Visible) {
				findByEBSInitIDDialog.StartPosition = FormStartPosition.Manual;
				findByEBSInitIDDialog.Location = new Point(Location.X + (Width - findByEBSInitIDDialog.Width) / 2, Location.Y + (Height - findByEBSInitIDDialog.Height) / 2);
			}
			var defaultFindArgs = lastFindHoleCriteria == null || lastFindHoleCriteria.Item1 != FindHoleMode.ByWirelessBoosterID || _Project.Selected().OfType<SPUGHole>().Any()
				? null
				: new Tuple<string, bool>(lastFindHoleCriteria.Item2, lastFindHoleCriteria.Item3);
			findByEBSInitIDDialog.Show(this, _Project, FindHoleMode.ByWirelessBoosterID, AfterFindMatchingHoleByWirelessBoosterID, defaultFindArgs);
		}

		/// <summary>
		/// Repeats the last find. With no previous find it opens the hole ID dialog.
		/// </summary>
		private void mnuToolsHolesFindHolesNext_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			if (_Project != null) {
				if (lastFindHoleCriteria == null)
					mnuToolsHolesFindHolesByID_ItemClick(sender, e);
				else if (lastFindHoleCriteria.Item1 == FindHoleMode.ByID) {
					// The returned pair holds the match position in Item1 and the match count in
					// Item2; they are passed to the callback in reverse order as numMatches and
					// matchIndex.
					var indices = _Project.FindNextMatchingHoleByID(lastFindHoleCriteria.Item2, lastFindHoleCriteria.Item3, true);
					AfterFindMatchingHoleByID(lastFindHoleCriteria.Item2, lastFindHoleCriteria.Item3, indices.Item2, indices.Item1);
				} else if (lastFindHoleCriteria.Item1 == FindHoleMode.ByEBSInitID) {
					var indices = _Project.FindNextMatchingHoleByEBSInitID(lastFindHoleCriteria.Item2, lastFindHoleCriteria.Item3, true, FindHoleMode.ByEBSInitID);
					AfterFindMatchingHoleByEBSInitID(lastFindHoleCriteria.Item2, lastFindHoleCriteria.Item3, indices.Item2, indices.Item1);
				} else if (lastFindHoleCriteria.Item1 == FindHoleMode.ByWirelessBoosterID) {
					var indices = _Project.FindNextMatchingHoleByWirelessBoosterID(lastFindHoleCriteria.Item2, lastFindHoleCriteria.Item3, true);
					AfterFindMatchingHoleByWirelessBoosterID(lastFindHoleCriteria.Item2, lastFindHoleCriteria.Item3, indices.Item2, indices.Item1);
				} else if (lastFindHoleCriteria.Item1 == FindHoleMode.ByWirelessDrxID) {
					var indices = _Project.FindNextMatchingHoleByWirelessDrxID(lastFindHoleCriteria.Item2, lastFindHoleCriteria.Item3, true);
					AfterFindMatchingHoleByWirelessDrxID(lastFindHoleCriteria.Item2, lastFindHoleCriteria.Item3, indices.Item2, indices.Item1);
				} else if (lastFindHoleCriteria.Item1 == FindHoleMode.Empty) {
					// With at least one match, the message gives the position and the total, for
					// example 3 and 5 for the third of five empty holes. With none, the find-all
					// message reports 0.
					var indices = _Project.FindNextEmptyHole(true);
					string message = indices.Item2 > 0
						? string.Format(Properties.strResources.stAfterFindNextEmptyHole, indices.Item1, indices.Item2)
						: string.Format(Properties.strResources.stAfterFindAllEmptyHoles, indices.Item2);
					AfterFindHole(FindHoleMode.Empty, message);
				} else if (lastFindHoleCriteria.Item1 == FindHoleMode.LoadedWithChargingData) {
					var indices = _Project.FindNextHoleWithChargingData(true);
					string message = indices.Item2 > 0
						? string.Format(Properties.strResources.stAfterFindNextHoleWithChargingData, indices.Item1, indices.Item2)
						: string.Format(Properties.strResources.stAfterFindAllHolesWithChargingData, indices.Item2);
					AfterFindHole(FindHoleMode.LoadedWithChargingData, message);
				} else if (lastFindHoleCriteria.Item1 == FindHoleMode.Misfired) {
					var indices = _Project.FindNextMisfiredHole(true);
					string message = indices.Item2 > 0
						? string.Format(Properties.strResources.stAfterFindNextMisfire, indices.Item1, indices.Item2)
						: string.Format(Properties.strResources.stAfterFindAllMisfires, indices.Item2);
					AfterFindHole(FindHoleMode.Misfired, message);
				} else if (lastFindHoleCriteria.Item1 == FindHoleMode.IkonNotProgrammed) {
					var indices = _Project.FindNextHoleWithUnprogrammedEBSInits(true);
					string message = indices.Item2 > 0
						? string.Format(Properties.strResources.stAfterFindNextHoleWithUnprogrammedEBSInits, indices.Item1, indices.Item2)
						: string.Format(Properties.strResources.stAfterFindAllHolesWithUnprogrammedEBSInits, indices.Item2);
					AfterFindHole(FindHoleMode.IkonNotProgrammed, message);
				}
			}
		}

		private void AfterFindHole(string message = null) {
			// Every view and the menus follow the selection; the view zooms only to the first
			// selected hole.
			_Project.RefreshViews();
			// Only the first selected hole is used for zooming; Refresh redraws at once after
			// ZoomTo.
			var firstHole = _Project.Selected().OfType<SPUGHole>().FirstOrDefault();
			if (firstHole != null) {
				glControl1.ZoomTo(firstHole.Coords);
				glControl1.Refresh();
			}

			// A blank or null message leaves the status text as it was.
			if (!string.IsNullOrWhiteSpace(message))
				SetStatus(message);
		}
		/// <summary>
		/// Count-based finds have no text to search for, so the stored criteria are null and false.
		/// </summary>
		private void AfterFindHole(FindHoleMode mode, string message = null) {
			lastFindHoleCriteria = new Tuple<FindHoleMode, string, bool>(mode, null, false);
			AfterFindHole(message);
		}

		/// <summary>
		/// Storing the criteria here is what lets Find Next repeat this search. When matchIndex is
		/// null or there are no matches, the find-all message is shown with the count; otherwise
		/// the message shows the position, the total and the search text.
		/// </summary>
		private void AfterFindMatchingHoleByID(string criteria, bool wildcardsAllowed, int numMatches, int? matchIndex = null) {
			lastFindHoleCriteria = new Tuple<FindHoleMode, string, bool> (FindHoleMode.ByID, criteria, wildcardsAllowed);

			string message = matchIndex != null && numMatches > 0
				? string.Format(Properties.strResources.stAfterFindNextMatchingHoleByID, matchIndex, numMatches, criteria)
				: string.Format(Properties.strResources.stAfterFindAllMatchingHolesByID, numMatches, criteria);
			AfterFindHole(message);
		}

		/// <summary>
		/// Same pattern as the hole ID callback, but the mode is recorded as EBS init ID so that
		/// Find Next calls the EBS init search.
		/// </summary>
		private void AfterFindMatchingHoleByEBSInitID(string criteria, bool wildcardsAllowed, int numMatches, int? matchIndex = null) {
			lastFindHoleCriteria = new Tuple<FindHoleMode, string, bool> (FindHoleMode.ByEBSInitID, criteria, wildcardsAllowed);

			string message = matchIndex != null && numMatches > 0
				? string.Format(Properties.strResources.stAfterFindNextMatchingHoleByEBSInitID, matchIndex, numMatches, criteria)
				: string.Format(Properties.strResources.stAfterFindAllMatchingHolesByEBSInitID, numMatches, criteria);
			AfterFindHole(message);
		}

		/// <summary>
		/// Records the wireless Drx ID mode so that Find Next calls the Drx search and this
		/// callback again.
		/// </summary>
		private void AfterFindMatchingHoleByWirelessDrxID(string criteria, bool wildcardsAllowed, int numMatches, int? matchIndex = null) {
			lastFindHoleCriteria = new Tuple<FindHoleMode, string, bool>(FindHoleMode.ByWirelessDrxID, criteria, wildcardsAllowed);

			string message = matchIndex != null && numMatches > 0
				? string.Format(Properties.strResources.stAfterFindNextMatchingHoleByWirelessDrxID, matchIndex, numMatches, criteria)
				: string.Format(Properties.strResources.stAfterFindAllMatchingHolesByWirelessDrxID, numMatches, criteria);
			AfterFindHole(message);
		}

		/// <summary>
		/// Records the wireless booster ID mode so that Find Next calls the booster search and this
		/// callback again.
		/// </summary>
		private void AfterFindMatchingHoleByWirelessBoosterID(string criteria, bool wildcardsAllowed, int numMatches, int? matchIndex = null) {
			lastFindHoleCriteria = new Tuple<FindHoleMode, string, bool>(FindHoleMode.ByWirelessBoosterID, criteria, wildcardsAllowed);

			string message = matchIndex != null && numMatches > 0
				? string.Format(Properties.strResources.stAfterFindNextMatchingHoleByWirelessBoosterID, matchIndex, numMatches, criteria)
				: string.Format(Properties.strResources.stAfterFindAllMatchingHolesByWirelessBoosterID, numMatches, criteria);
			AfterFindHole(message);
		}

		private void mnuTieTool_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {

		}

		/// <summary>
		/// A floating panel is sized to the controls' maximum size plus the header. For example,
		/// with a maximum of 300x500 and a 20-pixel header, it becomes 300x520.
		/// </summary>
		private void dockRingViewControls_VisibilityChanged(object sender, VisibilityChangedEventArgs e) {
			if (dockRingViewControls.Dock == DockingStyle.Float) {
				dockRingViewControls.Size = dockRingViewControls.FloatSize = ucRingViewControls1.MaximumSize + new Size(0, DOCK_PANEL_HEADER_HEIGHT);
			}
		}

		/// <summary>
		/// Picking a spacing also turns the grid on and stores that in the project's visibility
		/// settings. The radio index is cast straight to EVGridDimension, so the radio items must
		/// follow the enum's order.
		/// </summary>
		private void radioGridSpacing_SelectedIndexChanged(object sender, EventArgs e) {
			glControl1.ShowGrid = true;
			_Project.HoleVisibilityMgr.SetVisible(SPHoleVisibilityType.Grid, glControl1.ShowGrid);
			glControl1.GridObject.GridDimension = (EVGridDimension)radioGridSpacing.SelectedIndex;

			glControl1.RefreshViewImmediate();
			popupControlContainer2.HidePopup();
		}

		private void popupControlContainer2_Popup(object sender, EventArgs e) {
			// Opening the popup shows the current grid dimension, using the same index-to-enum
			// mapping.
			radioGridSpacing.SelectedIndex = (int)glControl1.GridObject.GridDimension;
		}

		private void mnuViewGrid_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {

		}

		/// <summary>
		/// The handlers are detached while the checks are set from UnitsMgr, so these changes do
		/// not run them, and they are attached again afterwards.
		/// </summary>
		private void UpdateSelectedDisplayUnits() {
			mnuEditDisplayUnitsMetric.CheckedChanged -= mnuDisplayUnits_CheckedChanged;
			mnuEditDisplayUnitsImperial.CheckedChanged -= mnuDisplayUnits_CheckedChanged;
			mnuDisplayUnitsImperialFeetAndInches.CheckedChanged -= mnuDisplayUnitsImperialFeetAndInches_CheckedChanged;

			mnuEditDisplayUnitsMetric.Checked = UnitsMgr.IsMetric;
			// Feet and inches can be chosen only in imperial mode, so the item is enabled exactly
			// when imperial is checked.
			mnuEditDisplayUnitsImperial.Checked = mnuDisplayUnitsImperialFeetAndInches.Enabled = !UnitsMgr.IsMetric;
			mnuDisplayUnitsImperialFeetAndInches.Checked = UnitsMgr.ImperialFeetAndInches;

			mnuEditDisplayUnitsMetric.CheckedChanged += mnuDisplayUnits_CheckedChanged;
			mnuEditDisplayUnitsImperial.CheckedChanged += mnuDisplayUnits_CheckedChanged;
			mnuDisplayUnitsImperialFeetAndInches.CheckedChanged += mnuDisplayUnitsImperialFeetAndInches_CheckedChanged;
		}
	}
}
