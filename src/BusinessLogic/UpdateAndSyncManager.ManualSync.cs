/*
 * Reads the rows of a workbook's first worksheet that are reported as modified, cleans each cell
 * and checks it against the values already stored for that contact. It then saves the accepted
 * rows locally, syncs them to the server and redraws the sheet from local data. Rows with an empty
 * UID cell that fail a length check are kept apart and written back as invalid data. The employee
 * and campaign ids are copied into the shared _empID and _campID fields first, so later steps can
 * use them. Any exception is logged and sets SyncedProperly to false instead of propagating.
 */
using Microsoft.Office.Interop.Excel;
using Evvavex.Core;
using Evvavex.Core.Helpers;
using Evvavex.Core.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Newtonsoft.Json;
using Evvavex.Core.DAL.Managers;
using Evvavex.Core.DAL.Interfaces.Managers;
using Evvavex.Core.BusinessLogic;
using System.Collections.Concurrent;
using ZenmeBex.Forms;

namespace ZenmeBex.BusinessLogic
{
    public partial class UpdateAndSyncManager
    {
        /// <summary>
        /// Steps run in a fixed order: the sheet is read, contacts are synced, accepted rows are
        /// saved and pushed, local data is rendered, and the workbook is saved last so it keeps
        /// every sheet change made before it.
        /// </summary>
        public void UpdateAndSync(double employeeId, string campUId, Workbook wb, PluginManager pluginManager)
        {
            try
            {
                List<contact> invalidContacts = new List<contact>();
                // These fields are set before anything else so the helpers called later see the
                // current employee and campaign.
                _empID = employeeId;
                _campID = campUId;
                Sheets xlsheets = wb.Sheets;
                //selected sheet
                Worksheet pasteSheet = (Worksheet)xlsheets[1];
                //used range in selected sheet
                Range last = pasteSheet.UsedRange;

                Helpers.ActiveSheetWrapper asw = new Helpers.ActiveSheetWrapper(pasteSheet, (int)_empID, _campID);

                // Removing the filter and unhiding all rows and columns makes every used cell
                // visible before the sheet is read and rewritten.
                if (pasteSheet.AutoFilter != null)
                    pasteSheet.AutoFilterMode = false;

                //Expose hidden columns and rows
                pasteSheet.Columns.Hidden = false;
                pasteSheet.Rows.Hidden = false;

                //Database column names
                List<string> columnNames = Utility.GetColumnNames();

                // Maps sheet column names to database labels; a column name with no entry makes
                // the lookup below throw, which ends the whole sync in the catch block.
                Dictionary<string, string> dbColumnNames = Utility.GetDBColumnNames();

                //Modified rows in excel
                List<int> modifiedRows = excelDatatoTable(CampaignDetailsForm.browseFileName, pasteSheet.Name);

                // Keyed by sheet row number; each value maps column names to cleaned values, plus
                // a Contact_UID entry.
                Dictionary<int, Dictionary<string, object>> dictContact = new Dictionary<int, Dictionary<string, object>>();

                for (int i = 0; i < modifiedRows.Count; i++)
                {
                    Dictionary<string, object> tempContact = new Dictionary<string, object>();
                    // j moves in step with colNumber, so sheet column N is paired with
                    // columnNames[N-1].
                    int j = 0;
                    bool validLenth = true;
                    // Reset for each row; once a length check fails for a row without a UID, the
                    // whole row is rejected.
                    bool labelIsValid = true;

                    // Column 46 holds the contact UID; a row with no UID is treated as a new
                    // contact with no stored values.
                    var uId = ((Range)last.Cells[modifiedRows[i], 46]).Value2;
                    var contactUId = uId == null ? null : uId.ToString();

                    for (int colNumber = 1; colNumber <= columnNames.Count; colNumber++)
                    {
                        string labelToUpdate = string.Empty;
                        string storedValue = string.Empty;

                        var cellValue = ((Range)last.Cells[modifiedRows[i], colNumber]).Value2;
                        var value = cellValue == null ? null : cellValue.ToString();
                        string columnName = columnNames[j];

                        if (contactUId != null && contactUId != "")
                        {
                            labelToUpdate = dbColumnNames[columnName];
                            // The stored value is the fallback when a cell is empty or an edit is
                            // rejected; for new contacts it stays an empty string.
                            storedValue = pluginManager.getContactValueByContactUID(labelToUpdate, contactUId);
                        }

                        if (value != null && value != "")
                        {
                            value = value.Trim();
                            if (columnName == "Email" || columnName == "AlternateEmail")
                            {
                                value = value.ToLower();
                            }
                            // Removes every run of non-ASCII characters, so "Café" becomes "Caf".
                            value = Regex.Replace(value, @"[^\u0000-\u007F]+", string.Empty);
                        }
                        else
                        {
                            // Only these two columns can be cleared from Excel; any other empty
                            // cell keeps the stored value, so clearing it does not erase saved
                            // data.
                            if (columnName == "AlternateEmail" || columnName == "TimeZone")
                            {
                                if (string.IsNullOrEmpty(value))
                                {
                                    value = "";
                                }
                            }
                            else
                            {
                                Utility.LogLine();
                                Utility.LogMessage(columnName + " value empty : " + value);
                                Utility.LogLine();
                                value = storedValue;
                            }
                        }

                        if (labelToUpdate != "" && contactUId != null && contactUId != "")
                        {
                            if (labelToUpdate == "email" || labelToUpdate == "alternate_email" || labelToUpdate == "website" || labelToUpdate == "company_name")
                            {
                                // For these four labels, a true result from UpdateContactValidate
                                // throws away the sheet edit and keeps the stored value.
                                if (UpdateContactValidate(pluginManager, labelToUpdate, value, contactUId))
                                {
                                    value = storedValue;
                                }
                            }
                        }
                        // The length checks for Specialties (1000), Title (100) and Type (500)
                        // work the same way: a 150-character Title reverts to the stored value
                        // when the row has a UID, but marks the row invalid when it has none.
                        if (columnName == "Specialties")
                        {
                            validLenth = lengthValidate(value, 1000);
                            if (!validLenth)
                            {
                                if (contactUId != null && contactUId != "")
                                {
                                    value = storedValue;
                                }
                                else
                                {
                                    labelIsValid = false;
                                }
                            }
                        }
                        if (columnName == "Title")
                        {
                            validLenth = lengthValidate(value, 100);
                            if (!validLenth)
                            {
                                if (contactUId != null && contactUId != "")
                                {
                                    value = storedValue;
                                }
                                else
                                {
                                    labelIsValid = false;
                                }
                            }
                        }
                        if (columnName == "Type")
                        {
                            validLenth = lengthValidate(value, 500);
                            if (!validLenth)
                            {
                                if (contactUId != null && contactUId != "")
                                {
                                    value = storedValue;
                                }
                                else
                                {
                                    labelIsValid = false;
                                }
                            }
                        }
                        // Add throws if columnNames contains the same name twice.
                        tempContact.Add(columnName, value);
                        j++;
                    }

                    if (tempContact.Count > 0)
                    {
                        tempContact.Add("Contact_UID", contactUId);
                        if (labelIsValid)
                        {
                            dictContact.Add(modifiedRows[i], tempContact);
                        }
                        else
                        {
                            // Only rows whose UID cell was null are collected for the invalid-data
                            // render.
                            if (contactUId == null)
                            {
                                invalidContacts.Add(formatInvalidData(tempContact));
                            }
                        }
                    }
                }

                // Runs whether or not any row passed validation, before the local save.
                ParallelSyncContacts(pluginManager);
                pluginManager.UpdateLocalUID();

                //Save changes to Local DB
                if (dictContact.Count > 0)
                {
                    SaveDataToLocalDB(dictContact, pluginManager);
                    // UIDs are refreshed again after saving so the server push below uses current
                    // identifiers.
                    pluginManager.UpdateLocalUID();
                    var updatedData = pluginManager.getUpdatedDataFromLocalDB();
                    if (updatedData.Count > 0)
                    {
                        pluginManager.SyncLocalUpdatedDataToServer(updatedData);
                    }

                    decimal totalRecords = checkNewRows(pluginManager);
                    if (totalRecords > 0)
                    {
                        ValidateData(pluginManager);
                        int pageLength = 50;
                        Utility.LogMessage("Total new Contacts Count : " + totalRecords);
                        // Decimal division rounds up: 120 new rows with a page length of 50 gives
                        // 2.4, so 3 calls, each asking for 50 unsynced rows.
                        for (int page = 1; page <= Convert.ToInt32(Math.Ceiling(totalRecords / pageLength)); page++)
                        {
                            pluginManager.getUnsyncedDataFromLocalDB(pageLength);
                        }
                    }
                }
                // Sync status 2 is recorded even when no rows were saved.
                pluginManager.updateSyncStatus(2, null);
                bool deleteNotInCampaigns = false;
                pluginManager.UpdateContactStatusToLocalDB((int)_empID, _campID, deleteNotInCampaigns);

                //render data
                IContactManager objContactManager = new ContactManager();
                // The sheet is redrawn from local database contents, not from the values just
                // read.
                List<contact> localContactToRender = objContactManager.GetDataToRender(pluginManager.ConnectionString).ToList();

                if (localContactToRender != null && localContactToRender.Count > 0)
                {
                    UpdateExcel(localContactToRender, pasteSheet, pluginManager);
                }
                if (invalidContacts.Count > 0)
                {
                    Utility.LogMessage("Invalida Data count: " + invalidContacts.Count);
                    // Invalid rows are written after the rendered contacts so they sit alongside
                    // the refreshed data.
                    InvalidDataRender(invalidContacts, pasteSheet);
                }
                UpdateCampaign(pluginManager);
                pluginManager.UpdateSoftDelete();
                localContactToRender.Clear();

                sheetAlignment(pasteSheet, _empID, _campID, pluginManager);
                wb.Save();

            }
            catch (Exception ex)
            {
                // No exception leaves this method, so callers learn of a failure only through this
                // flag and the log.
                pluginManager.SyncedProperly = false;
                Utility.LogExceptionMessage("UpdateAndSyncManager", "UpdateAndSync", ex);
            }
        }
    }
}
