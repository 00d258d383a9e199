/*
 * Rebuilds a protected do-not-contact worksheet from the data layer, formats a worksheet's used
 * range, and reports whether any contacts exist. UpdateDNCs first runs the plugin manager's own
 * DNC update for the campaign, then calls UpdateDncInExcel. That method clears every row below the
 * header, reloads the list into pluginManager.DNCsList and writes it back as one block.
 * sheetAlignment and checkContactsCount stand on their own. Every method catches its exceptions
 * and logs them through Utility.LogExceptionMessage instead of rethrowing.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System.Drawing;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Evvavex.Core.Domain;
using Evvavex.Core.Helpers;
using ZenmeBex.Extensions;
using Evvavex.Core.JSON;
using Evvavex.Core.DAL.Interfaces.Managers;
using Evvavex.Core.DAL.Managers;
using Evvavex.Core.BusinessLogic;
using Evvavex.Core.DAL.API;

namespace ZenmeBex.BusinessLogic
{
    public partial class UpdateAndSyncManager
    {
        public void UpdateDncInExcel(double employee_id, string campID, PluginManager pluginManager, Excel.Worksheet dncSheet)
        {
            try
            {
                // The sheet has to be unprotected before rows can be deleted or values written; it
                // is protected again only after a non-null list has been written.
                dncSheet.Unprotect(Type.Missing);

                int startingCell = 2;
                // Rows.Count is the total row count of the sheet, not just the used rows, so the
                // range runs from A2 to the last worksheet row and every row below the header is
                // cleared.
                int endingCell = dncSheet.Rows.Count;

                string start = "A" + startingCell;
                string end = "A" + endingCell;

                Excel.Range rng = dncSheet.get_Range(start, end);

                rng.EntireRow.Delete(Excel.XlDirection.xlUp);

                // Create DNC list
                IDncManager dncManager = new DncManager();
                // The loaded list is stored on pluginManager, so it stays available through that
                // object after this call returns.
                pluginManager.DNCsList = dncManager.GetAll(pluginManager.ConnectionString, campID).ToJSONdnc();
                if (pluginManager.DNCsList != null)
                {
                    int dncCount = pluginManager.DNCsList.Count;

                    // Create a 2D array for placing allDNCs data
                    object[,] arr = new Object[dncCount, 4];

                    // Array item counter
                    int i = 0;

                    // Loop through allDNCs collection
                    foreach (var dncItem in pluginManager.DNCsList)
                    {
                        // 2D array position equal to DNC
                        arr[i, 0] = dncItem.contact_name;
                        arr[i, 1] = dncItem.company_name;
                        arr[i, 2] = dncItem.email;
                        arr[i, 3] = dncItem.website;

                        i++;
                    }

                    //Data starts in the second row, below the header
                    int startRow = 2;
                    // Turns the item count into the last target row, because data starts at row 2:
                    // for 3 entries the block spans rows 2 to 4, columns A to D, which matches the
                    // 3-by-4 array.
                    dncCount += 1;
                    //Data covers columns A to D
                    Excel.Range firstCell = dncSheet.Cells[startRow, 1];
                    Excel.Range lastCell = dncSheet.Cells[dncCount, 4];

                    //Range based on Contact Name, Company Name, Email, and Website
                    Excel.Range dncRange = dncSheet.get_Range(firstCell, lastCell);

                    //Place the actual array back in the sheet
                    if (arr.Length > 0)
                        dncRange.Value2 = arr;

                    // Re-protects the sheet using default options for every argument.
                    dncSheet.Protect(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
            }
            catch (Exception e)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "UpdateDncInExcel(Render)", e);
            }
        }
        public void UpdateDNCs(double employeeId, string campID, PluginManager pluginManager, Excel.Worksheet dncSheet)
        {
            try
            {
                // The plugin manager's update runs before the sheet is rebuilt from the data
                // layer.
                pluginManager.UpdateDNCs(campID);
                UpdateDncInExcel(employeeId, campID, pluginManager, dncSheet);
            }
            catch (Exception e)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "UpdateDNCs", e);
            }
        }

        /// <summary>
        /// Formatting is applied to the whole sheet first, and then the first two rows of the used
        /// range override it.
        /// </summary>
        public static void sheetAlignment(Excel.Worksheet sheet, double employeeId, string campUID, PluginManager pluginManager)
        {
            try
            {
                Excel.Range xlRngobj = sheet.UsedRange;
                xlRngobj.Font.Name = "Arial";
                xlRngobj.Font.Size = 10;
                // Every row gets wrapped text and a height of 13; the header row and the second
                // row are then raised to 25.
                sheet.Rows.WrapText = true;
                sheet.Rows.RowHeight = 13;
                sheet.Cells.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;

                //Headers
                Excel.Range headerRowObj = xlRngobj.Rows[1];
                headerRowObj.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                headerRowObj.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                headerRowObj.Rows.RowHeight = 25;
                headerRowObj.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                headerRowObj.Font.Bold = false;

                // This formats only the second row of the used range, giving it borders and a
                // light grey fill.
                Excel.Range dataRowsObj = xlRngobj.Rows[2];
                dataRowsObj.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                dataRowsObj.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                dataRowsObj.Rows.RowHeight = 25;
                dataRowsObj.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
                dataRowsObj.Font.Bold = false;
                dataRowsObj.Interior.Color = Color.LightGray;

                sheet.Cells.ClearHyperlinks();
            }
            catch (Exception e)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "sheetAlignment", e);
            }
        }
        public bool checkContactsCount(double employeeId, string campUId, PluginManager pluginManager)
        {
            // The method returns false both when no contacts are found and when loading them
            // throws.
            bool boolContactsExist = false;
            try
            {
                IContactManager contactManager = new ContactManager();
                List<contact> customContactLists = contactManager.GetAll(pluginManager.ConnectionString).ToList();
                if (customContactLists != null && customContactLists.Count > 0)
                {
                    boolContactsExist = true;
                }
            }
            catch (Exception exp)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "checkContactsCount", exp);
            }
            return boolContactsExist;
        }
    }
}
