/*
 * Runs a workbook sync for one employee and campaign through UpdateAndSyncManager, with a
 * PluginManager supplying the IDs, the stored sync times and the status flags. CheckIsFirstLogin
 * decides from the stored last sync time whether this is a first login. Instance_OnLoginMessage
 * takes that flag, checks that the server is reachable, and on repeat syncs refreshes the DNC data
 * from the second sheet. It then calls UnprotectExcel, which unprotects the first sheet and hands
 * off to either a full update or an update-and-sync. PluginManager.SyncedProperly is set true
 * before this work and cleared on failure, and the new sync time is saved only if it is still
 * true.
 */
using System;
using System.Net.Mail;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using ZenmeBex.BusinessLogic;
using ZenmeBex.Forms;
using ZenmeBex.Helpers;
using ZenmeBex.Model;
using Evvavex.Core.BusinessLogic;
using Evvavex.Core.Helpers;
using Evvavex.Core.Domain;

namespace ZenmeBex.Helpers
{
    /// <summary>
    /// Holds the worksheet together with the employee ID and campaign UID it was created for. The
    /// sync methods below take their IDs from the PluginManager argument they receive.
    /// </summary>
    public class ActiveSheetWrapper
    {
        private Excel.Worksheet _workSheet;
        private readonly string _campId;
        private readonly int _empId;

        public ActiveSheetWrapper(Excel.Worksheet sheet, int employeeID, string campUID)
        {
            try
            {
                _workSheet = sheet;
                _empId = employeeID;
                _campId = campUID;
            }
            catch (Exception ex)
            {
                Utility.LogExceptionMessage("ActiveSheetWrapper", "ActiveSheetWrapper", ex);
            }
        }

        /// <summary>
        /// Copies the IDs from the plugin manager at construction time, so later changes to its
        /// CampUID or EmployeeID do not show up in this wrapper.
        /// </summary>
        public ActiveSheetWrapper(PluginManager pluginManager, Excel.Worksheet sheet)
        {
            try
            {
                _workSheet = sheet;
                _empId = pluginManager.EmployeeID;
                _campId = pluginManager.CampUID;
                if (_workSheet == null)
                    return;

            }
            catch (Exception ex)
            {
                Utility.LogExceptionMessage("ActiveSheetWrapper", "ActiveSheetWrapper", ex);
            }
        }

        /// <summary>
        /// A stored last sync time of "0" marks a first login: the saved sync time is reset to null
        /// and true is returned. Any other value is saved back unchanged and gives false. An
        /// exception also gives false, because returnvalue starts out false.
        /// </summary>
        public static bool CheckIsFirstLogin(PluginManager pluginManager)
        {
            bool returnvalue = false;
            try
            {
                string campID = pluginManager.CampUID;
                string lastSynctime = pluginManager.GetLastSyncTimeFromDB();
                Utility.LogMessage(campID + " Last sync time  : " + lastSynctime);
                if (lastSynctime == "0")
                {
                    pluginManager.SaveLastSync(null);
                    returnvalue = true;
                }
                else
                {
                    pluginManager.SaveLastSync(lastSynctime);
                    returnvalue = false;
                }
            }
            catch (Exception ex)
            {
                Utility.LogExceptionMessage("ActiveSheetWrapper", "CheckIsFirstLogin", ex);
            }
            return returnvalue;
        }

        public void Instance_OnLoginMessage(Excel.Workbook wb, PluginManager pluginManager, bool IsFirstLogin)
        {
            try
            {
                CampaignDetailsForm campaignDetailsForm = new CampaignDetailsForm();
                string syncType = string.Empty;
                DateTime syncStartTime = DateTime.UtcNow;

                int empID = pluginManager.EmployeeID;
                string campID = pluginManager.CampUID;
                BusinessLogic.UpdateAndSyncManager updateAndSyncManager = new BusinessLogic.UpdateAndSyncManager();

                Utility.LogMessage("pluginManager.CampUID" + pluginManager.CampUID);
                // When the caller passes first login but checkContactsCount returns true, the sync
                // runs as a repeat sync. In that case syncType stays empty, because only the other
                // two branches assign it.
                if (IsFirstLogin)
                {
                    if (updateAndSyncManager.checkContactsCount(empID, campID, pluginManager))
                        IsFirstLogin = false;
                    else
                    {
                        IsFirstLogin = true;
                        syncType = "First Time Sync";
                    }
                }
                else
                {
                    syncType = "Manual Sync";
                }

                Utility.LogMessage(pluginManager.CampUID + " First Time Login : " + IsFirstLogin.ToString());

                // When the server cannot be reached, nothing is synced and no sync status row is
                // written. The user only sees an error dialog.
                if (Utilities.CheckForInternetConnection())
                {
                    Utility.LogMessage("\r\n");
                    Utility.LogLine();
                    Utility.LogMessage(campID + " Sync Started at : " + DateTime.UtcNow);
                    try
                    {
                        // Set before any work so that UnprotectExcel's catch block can clear it.
                        // The check further down then decides whether this sync counts as
                        // successful.
                        pluginManager.SyncedProperly = true;
                        Utility.LogMessage("BBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBB   CAMPUID  BBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBB");
                        Utility.LogMessage("Current campaign UID : " + campID);
                        Utility.LogMessage("BBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBB   CAMPUID  BBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBB");

                        if (!IsFirstLogin)
                        {
                            Excel.Sheets xlSheets = wb.Sheets;
                            // Excel's Sheets collection is 1-based, so index 2 is the workbook's
                            // second sheet. This DNC update runs only on repeat syncs.
                            Excel.Worksheet ws = (Excel.Worksheet)xlSheets[2];  // from this sheet it will the dnc updated and load

                            updateAndSyncManager.UpdateDNCs(empID, campID, pluginManager, ws);
                        }

                        UnprotectExcel(IsFirstLogin, wb, pluginManager);

                        pluginManager.LastSyncDateTime = DateTime.UtcNow;
                        Utility.LogMessage(string.Format("Last Sync DateTime: {0}", DateTime.UtcNow));

                        // Current UTC time as year-month-day hour:minute. This string, not
                        // LastSyncDateTime, is what UpdateLastSyncTime stores on success.
                        string synctime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm");
                        Utility.LogMessage("vvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvv   pluginManager.SyncedProperly : " + pluginManager.SyncedProperly.ToString());
                        int status = 0;
                        // On failure the stored sync time is left unchanged, no success message is
                        // shown, and status stays 0 for the status record below.
                        if (pluginManager.SyncedProperly)
                        {
                            Utility.LogMessage("Sync End at : " + DateTime.UtcNow);
                            pluginManager.UpdateLastSyncTime(synctime);
                            campaignDetailsForm.SyncStatusMessage("Sync completed Successfully");
                            Utility.LogLine();
                            status = 1;
                        }
                        // Runs for both outcomes. Whatever SyncStatusInsert returns is kept in the
                        // form's static total_sync_time.
                        CampaignDetailsForm.total_sync_time = pluginManager.SyncStatusInsert(syncType, syncStartTime, DateTime.UtcNow, status);
                    }

                    catch (Exception ex)
                    {
                        BugsnagManager.Instance.Notify(ex);
                        Utility.LogExceptionMessage("ActiveSheetWrapper", "Instance_OnLoginMessage", ex);
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("There is an netwrok issue or server is down", "Network Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            catch (Exception ex)
            {
                BugsnagManager.Instance.Notify(ex);
                Utility.LogExceptionMessage("ActiveSheetWrapper", "Instance_OnLoginMessage", ex);
            }
        }

        /// <summary>
        /// Sends a fixed message over SMTP on port 587 with SSL, then shows a confirmation box.
        /// There is no try/catch, so any send failure propagates to the caller and the box is not
        /// shown.
        /// </summary>
        public void SendSyncStatus()
        {
            string mailTo = "sync.reports@mail.example";
            string subject = "Test";
            string body = "Test";
            MailMessage msg = new MailMessage();
            SmtpClient smtp = new SmtpClient("smtp.gmail.com");
            msg.To.Add(mailTo);
            msg.Subject = subject;
            msg.Body = body;
            smtp.Port = 587;
            smtp.EnableSsl = true;
            smtp.Send(msg);
            MessageBox.Show("mail Send");
        }
        public void UpdateActivityText(string text, PluginManager pluginManager)
        {
            try
            {
                ViewContext viewContext = new ViewContext() { CampUID = pluginManager.CampUID, EmployeeID = pluginManager.EmployeeID };
            }
            catch (Exception ex)
            {
                Utility.LogExceptionMessage("ActiveSheetWrapper", "UpdateActivityText", ex);
            }
        }

        /// <summary>
        /// Unprotects the first sheet without passing a password and clears IsLogOut. It then runs
        /// the full update for a first login, or reloads the last sync time from settings before
        /// starting the update-and-sync.
        /// </summary>
        private void UnprotectExcel(bool isFirstLogin, Excel.Workbook wb, PluginManager pluginManager)
        {
            try
            {
                Excel.Sheets xlSheets = wb.Sheets;
                Excel.Worksheet origLeadsSheet = (Excel.Worksheet)xlSheets[1];
                int empID = pluginManager.EmployeeID;
                string campID = pluginManager.CampUID;
                pluginManager.IsLogOut = false;
                origLeadsSheet.Unprotect(Type.Missing);
                if (isFirstLogin)
                {
                    UpdateDbAsync(empID, campID, wb, pluginManager);
                }
                else
                {
                    pluginManager.ReadLastSyncTimeFromSettings();
                    UpdateAndSyncDbAsync(empID, campID, wb, pluginManager);
                }
            }

            catch (Exception ex)
            {
                // Only exceptions raised in this method itself reach this handler, such as one
                // from the Unprotect call. The two helpers below log and swallow their own errors,
                // so their failures do not clear SyncedProperly through this path.
                pluginManager.SyncedProperly = false;
                Utility.LogExceptionMessage("ActiveSheetWrapper", "UnprotectExcel", ex);
            }
        }

        /// <summary>
        /// Calls UpdateAndSync on a fresh UpdateAndSyncManager. The int employee ID passed in by
        /// the caller widens to double implicitly.
        /// </summary>
        private void UpdateAndSyncDbAsync(double employeeId, string campUid, Excel.Workbook wb, PluginManager pluginManager)
        {
            try
            {
                BusinessLogic.UpdateAndSyncManager updateAndSyncManager = new BusinessLogic.UpdateAndSyncManager();

                updateAndSyncManager.UpdateAndSync(employeeId, campUid, wb, pluginManager);
            }
            catch (Exception ex)
            {
                Utility.LogExceptionMessage("ActiveSheetWrapper", "UpdateAndSyncDbAsync", ex);
            }
        }

        /// <summary>
        /// The same kind of wrapper for the first-login path, calling UpdateDb on a fresh manager.
        /// </summary>
        private void UpdateDbAsync(double employeeId, string campID, Excel.Workbook wb, PluginManager pluginManager)
        {
            try
            {
                BusinessLogic.UpdateAndSyncManager updateAndSyncManager = new BusinessLogic.UpdateAndSyncManager();
                updateAndSyncManager.UpdateDb(employeeId, campID, wb, pluginManager);
            }
            catch (Exception ex)
            {
                Utility.LogExceptionMessage("ActiveSheetWrapper", "UpdateDbAsync", ex);
            }
        }
    }
}
