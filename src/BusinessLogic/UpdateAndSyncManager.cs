/*
 * Syncs a campaign's contacts between a server, a local database and an Excel workbook, and can
 * also list which rows of a spreadsheet need attention. UpdateDb fetches campaigns and contacts
 * through the plugin manager and saves them locally. It then reads the local data back and writes
 * it to the first worksheet, writes DNC data to the second and formats the sheet. excelDatatoTable
 * reads a sheet through OLE DB, using the connection string that ExcelDataTableConnectionString
 * builds, and returns 1-based row numbers.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.IO;
using System.Windows.Forms;

using ZenmeBex.Extensions;
using ZenmeBex.Helpers;
using ZenmeBex.Forms;

using Evvavex.Core.DAL.Interfaces.Managers;
using Evvavex.Core.DAL.Managers;
using Evvavex.Core.Services;
using Evvavex.Core.Domain;
using Evvavex.Core.Services.Interfaces;
using Evvavex.Core.BusinessLogic;
using Evvavex.Core.Helpers;


namespace ZenmeBex.BusinessLogic
{
    public partial class UpdateAndSyncManager
    {
        double _empID;
        string _campID;

        /// <summary>
        /// Picks the Jet 4.0 provider for ".xls" files and the ACE 12.0 provider for any other
        /// extension. IMEX=1 makes the driver read mixed-type columns as text. Header is placed
        /// into HDR as given. If building the string fails, the error is logged and the partly
        /// built string is still returned.
        /// </summary>
        public string ExcelDataTableConnectionString(string FileName, string Header)
        {
            var connection = new OleDbConnectionStringBuilder();
            try
            {
                if (Path.GetExtension(FileName).ToUpper() == ".XLS")
                {
                    connection.Provider = "Microsoft.Jet.OLEDB.4.0";
                    connection.Add("Extended Properties", string.Format("Excel 8.0;IMEX=1;HDR={0};", Header));
                }
                else
                {
                    connection.Provider = "Microsoft.ACE.OLEDB.12.0";
                    connection.Add("Extended Properties", string.Format("Excel 12.0;IMEX=1;HDR={0};", Header));
                }

                connection.DataSource = FileName;
            }
            catch (Exception ex)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "ExcelDataTableConnectionString", ex);
            }
            return connection.ConnectionString;
        }

        /// <summary>
        /// Returns the 1-based worksheet row numbers of rows whose column 45 is null or whose
        /// column 49 is filled, and logs each one. On any failure it logs the error and returns
        /// what was collected, possibly an empty list.
        /// </summary>
        public List<int> excelDatatoTable(string fileName, string sheetName)
        {
            var lstRowInt = new List<int>();
            DataTable tbl = new DataTable();
            try
            {
                // Closing brackets are removed from the sheet name so it cannot end the bracketed
                // table name early; a null name gives the table "[$]".
                string sqlquery = "SELECT * FROM [" + (sheetName ?? string.Empty).Replace("]", string.Empty) + "$]";
                using (OleDbConnection cn = new OleDbConnection
                {
                    ConnectionString = ExcelDataTableConnectionString(fileName, "No"),
                })
                {
                    using (OleDbCommand cmd = new OleDbCommand
                    {
                        CommandText = sqlquery,
                        Connection = cn
                    })
                    {
                        if (cn.State == ConnectionState.Open)
                        {
                            cn.Close();
                        }
                        cn.Open();
                        OleDbDataReader dr = cmd.ExecuteReader();
                        tbl.Load(dr);
                        dr.Close();

                    }
                    cn.Close();
                }
                // A sheet with zero or one row produces no results.
                if (tbl.Rows.Count > 1)
                {
                    IEnumerable<DataRow> query = from row in tbl.AsEnumerable()
                                                 where row.Field<string>(45) == null || row.Field<string>(49) != null
                                                 select row;
                    int rowsModified = query.Count();
                    int rowsModifiedCount = 0;
                    Utility.LogLine();
                    foreach (DataRow row in query)
                    {
                        int index = tbl.Rows.IndexOf(row);
                        // Table rows 0 and 1, the first two sheet rows, are never reported.
                        if (index > 1)
                        {
                            rowsModifiedCount++;
                            // Converts the zero-based table index to the Excel row number: table
                            // index 2 becomes row 3.
                            index++;
                            Utility.LogMessage("Row Number :" + index.ToString());
                            Utility.LogMessage("Contact UID :" + row[45].ToString());
                            Utility.LogMessage("Email :" + row[2].ToString());
                            lstRowInt.Add(index);
                            Utility.LogLine();
                        }
                    }
                    Utility.LogMessage("Modified Rows Count :  " + rowsModifiedCount);
                }
            }
            catch (Exception ex)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "excelDatatoTable", ex);
            }
            tbl.Clear();
            return lstRowInt;
        }

        /// <summary>
        /// The workbook must have at least two sheets: sheet 1 receives contacts and sheet 2
        /// receives DNC data. Steps run in a fixed order: save server data locally, update statuses
        /// and UIDs, then render from the local database. Any exception stops the remaining steps
        /// and sets SyncedProperly to false.
        /// </summary>
        public void UpdateDb(double employeeId, string campID, Microsoft.Office.Interop.Excel.Workbook wb, PluginManager pluginManager)
        {
            CampaignDetailsForm campaignDetailsForm = new CampaignDetailsForm();
            try
            {
                bool deleteNotInCampaigns = true;

                Microsoft.Office.Interop.Excel.Sheets xlSheets = wb.Sheets;
                Microsoft.Office.Interop.Excel.Worksheet myWorkSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[1];
                Microsoft.Office.Interop.Excel.Worksheet myWorkSheet2 = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[2];
                ActiveSheetWrapper activeSheetWrapper = new ActiveSheetWrapper(myWorkSheet, (int)employeeId, campID);

                // Filters and hidden rows or columns are cleared so that the data written later
                // lands in fully visible cells.
                if (myWorkSheet.AutoFilter != null)
                {
                    myWorkSheet.AutoFilterMode = false;
                }



                myWorkSheet.Columns.Hidden = false;
                myWorkSheet.Rows.Hidden = false;
                ICampaignService campaignService = new CampaignService();

                campaignDetailsForm.SyncStatusMessage("Getting Campaign Details from server");

                List<campaign> allCampaigns = campaignService.FetchCampains(pluginManager);
                campaignDetailsForm.SyncStatusMessage("Getting Campaign contacts from server");
                // Contacts are requested with the plugin manager's campaign UID, employee ID, last
                // sync time and token.
                List<contact> allContacts = campaignService.FetchCampainContacts(pluginManager.CampUID, pluginManager.EmployeeID, pluginManager.LastSyncDateTime, true, pluginManager.UserInfo.Token);

                if (allCampaigns != null && allCampaigns.Count > 0)
                {
                    if (allContacts != null && allContacts.Count > 0)
                    {
                        // Fetched contacts are attached only to the campaign whose UID matches
                        // CampUID. If no campaign matches, or the campaign list is empty, the
                        // contacts are not part of what SaveAll stores.
                        campaign selectedCampaign = allCampaigns.Where(t => t.campaign_UID == pluginManager.CampUID).FirstOrDefault();
                        if (selectedCampaign != null)
                        {
                            selectedCampaign.contacts.AddRange(allContacts);
                        }
                    }
                }
                ICampaignManager campaignManager = new CampaignManager();
                campaignManager.SaveAll(pluginManager.ConnectionString, allCampaigns.AsQueryable());

                allContacts = null;

                campaignDetailsForm.SyncStatusMessage("Camaping contacts stored successfully");
                // deleteNotInCampaigns is always true here, so this status update runs with
                // deletion enabled.
                pluginManager.UpdateContactStatusToLocalDB((int)employeeId, campID, deleteNotInCampaigns);

                campaignDetailsForm.SyncStatusMessage("Lead status updated successfully");
                pluginManager.UpdateLocalUID();
                // Sync status is set to One only after the campaign data has been saved and the
                // statuses and UIDs have been updated.
                pluginManager.updateSyncStatus(Constants.NumericConstants.One, null);



                IContactManager contactManager = new ContactManager();
                campaignDetailsForm.SyncStatusMessage("Getting data from local sql to render in excel");
                // The sheet is filled from the local database, not from the server response, so it
                // shows the merged local state.
                allContacts = contactManager.GetDataToRender(pluginManager.ConnectionString).ToList();
                int intContactsCount = allContacts.Count;
                Utility.LogMessage("MMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMM");
                campaignDetailsForm.SyncStatusMessage("Total contacts to display in excel are : " + intContactsCount);
                Utility.LogMessage("Contacts to render count : " + intContactsCount);
                Utility.LogMessage("MMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMM");

                // The contact write is skipped when there is nothing to render, but DNC updating
                // and formatting still run.
                if (allContacts != null && intContactsCount > 0)
                {
                    UpdateExcel(allContacts, myWorkSheet, pluginManager);
                }


                campaignDetailsForm.SyncStatusMessage("Updating DNC in excel");
                UpdateDncInExcel(pluginManager.EmployeeID, pluginManager.CampUID, pluginManager, myWorkSheet2);



                allContacts = null;
                campaignDetailsForm.SyncStatusMessage("Formating Excel sheet");
                sheetAlignment(myWorkSheet, pluginManager.EmployeeID, pluginManager.CampUID, pluginManager);


            }
            catch (Exception ex)
            {
                pluginManager.SyncedProperly = false;
                Utility.LogExceptionMessage("UpdateAndSyncManager", "UpdateDb", ex);
            }
        }
    }
}
