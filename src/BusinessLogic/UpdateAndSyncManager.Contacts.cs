/*
 * Validates contact rows held in a local database, checks single edited values, pulls campaign
 * contacts from a remote service and writes contact lists back into an Excel worksheet. Imported
 * sheet rows reach the database through SaveDataToLocalDB. ValidateData then runs a set of SQL
 * checks over unsynced rows, collects the ids that fail and hands them to the plugin manager in
 * one call. ParallelSyncContacts splits server contacts into new and existing ones by contact_UID
 * before saving them, and UpdateExcel and InvalidDataRender turn contact lists into 2-D arrays
 * written to a sheet in one range assignment. All methods except lengthValidate catch and log
 * their own exceptions, so callers get a default result instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Evvavex.Core.BusinessLogic;
using Evvavex.Core.DAL.Interfaces.Managers;
using Evvavex.Core.DAL.Managers;
using Evvavex.Core.Domain;
using Evvavex.Core.Helpers;
using Evvavex.Core.Services;
using Evvavex.Core.Services.Dtos.Api;
using Evvavex.Core.Services.Interfaces;

namespace ZenmeBex.BusinessLogic
{
    /// <summary>
    /// Contains sync logic.
    /// </summary>
    public partial class UpdateAndSyncManager
    {
        /// <summary>
        /// Length validation
        /// </summary>
        public bool lengthValidate(string cellValue, int maxLength)
        {
            // A value whose length equals maxLength still passes: "abcd" with maxLength 4 gives
            // true, and "abcde" gives false. There is no try block here, so a null cellValue
            // throws to the caller.
            bool isValidlength = true;
            if (cellValue.Length > maxLength)
            {
                isValidlength = false;
            }
            return isValidlength;
        }
        /// <summary>
        /// Update campaign
        /// </summary>
        private void UpdateCampaign(PluginManager manager)
        {
            try
            {
                // Exceptions are logged and swallowed, so the caller cannot tell whether the
                // campaign update succeeded.
                manager.UpdateCampaign();
            }
            catch (Exception exc)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "UpdateCampaign", exc);
            }
        }

        /// <summary>
        /// Save data to local DB
        /// </summary>
        private void SaveDataToLocalDB(Dictionary<int, Dictionary<string, object>> excelTracker, PluginManager pluginManager)
        {
            try
            {
                // The tracker goes through unchanged, and any failure while converting or saving
                // is only logged.
                pluginManager.ConvertLocalExcelDatatoContactAndSave(excelTracker);
            }
            catch (Exception exc)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "SaveDataToLocalDB", exc);
            }
        }
        #region Dupe validation
        /// <summary>
        /// Validate Excel data based on required fields and format. Excluding the existing contacts records. 
        /// </summary>
        public void ValidateData(PluginManager pluginManager)
        {
            try
            {
                // Ids from every check go into one list, so a row that fails several checks
                // appears more than once, and the joined string keeps those repeats.
                List<String> ids = new List<string>();
                // Flags a row if any listed column is NULL. An empty string is not NULL and
                // passes, and alternate_email is not required. Like most checks here, it only
                // looks at rows with no contact_UID that are still marked valid.
                string queryRequiredDataValid =
                    "select id from contacts where (first_name is null or last_name is null or email is null or title is null or company_name is  null or vertical is null or website is null or company_source is null or contact_source is null or domain1 is null or domain2 is null or address is null or city is null or state is null or zip is null or country is null or contact_number is null or fax_number is null or department is null or founded_year is null or type is null or specialties is null  or revenue is null or team_size is null or bed_count is null or aum is null) and contact_UID is null and is_valid = 1 ; ";
                ids.AddRange(pluginManager.DBValidateQuries(queryRequiredDataValid));

                // Flags rows whose revenue, team_size, bed_count or aum changes when cast to a
                // number, which catches non-numeric text. A NULL casts to NULL and "NULL IS NOT
                // NULL" is false, so empty numeric fields pass here and are left to the
                // required-field check.
                string queryEmployeeRevCountValid =
                    "SELECT id FROM contacts WHERE  ((CAST(revenue as decimal) is NOT revenue) or (CAST(team_size as integer) is NOT team_size) or (CAST(bed_count as integer) is NOT bed_count)  or  (CAST(aum as integer) is NOT aum) ) and contact_UID is null  and is_valid = 1 ; ";
                ids.AddRange(pluginManager.DBValidateQuries(queryEmployeeRevCountValid));

                string queryEmailFormatValid =
                    "SELECT id FROM contacts WHERE ((email NOT LIKE '%_@__%.__%') or (alternate_email != '' and alternate_email NOT LIKE '%_@__%.__%') ) and contact_UID is null  and is_valid = 1 ; ";
                ids.AddRange(pluginManager.DBValidateQuries(queryEmailFormatValid));

                // The inner query counts each email across all rows, synced or not. The outer
                // query returns every valid row in a duplicated group, ordered by email and then
                // id so that members of a group arrive together with the lowest id first.
                string queryEmailDupe =
                    "select  o.id, o.email from contacts o inner join(SELECT email, COUNT(*) AS dupeCount FROM contacts  GROUP BY email HAVING COUNT(*) > 1) oc on o.email = oc.email where is_valid = 1  order by o.email,id; ";
                ids.AddRange(pluginManager.GetDuplicateIds(queryEmailDupe));

                // Same grouping as for email, but rows with an empty alternate_email are left out
                // so that blanks are not treated as duplicates of each other.
                string queryAltEmailDupe = "select  o.id, o.alternate_email from contacts o inner join(SELECT alternate_email, COUNT(*) AS dupeCount FROM contacts  GROUP BY alternate_email HAVING COUNT(*) > 1) oc on o.alternate_email = oc.alternate_email where o.is_valid = 1 and  oc.alternate_email != '' order by o.alternate_email,id; ";
                ids.AddRange(pluginManager.GetDuplicateIds(queryAltEmailDupe));

                // Pairs a row's email with any row whose non-empty alternate_email matches it.
                // That can be the same row when a contact's two addresses are equal. Both ids come
                // back for CrossEmailValidation to resolve.
                string queryEmailAlternateEmailAgainsToEachOtherDupe = "select o.id, o.email,oc.id as ocid,oc.alternate_email  from contacts o inner  join (SELECT id, alternate_email FROM contacts  where alternate_email != '') oc on o.email = oc.alternate_email where is_valid = 1  order by o.email,oc.id; ";
                ids.AddRange(pluginManager.CrossEmailValidation(queryEmailAlternateEmailAgainsToEachOtherDupe));

                string queryDNC =
   "select cont.id, cont.email,cont.website,cont.company_name,substr(cont.email, instr(cont.email, '@') + 1) as email_domain,substr(cont.alternate_email, instr(cont.alternate_email, '@') + 1) as alternate_email_domain, substr(substr(cont.website,(case instr(cont.website, '//') WHEN 0 THEN case instr(cont.website, 'www.') when 0 then 0  else 5 END ELSE  instr(cont.website, '//') + 2 + ( case instr(cont.website, 'www.') when 0 then 0 else 4 END ) END), 35), 1, ( CASE instr(substr(cont.website, instr(cont.website, '//') + 2, 35), '/') WHEN 0 THEN length(cont.website) else instr(substr(cont.website, instr(cont.website, '//') + 2, 35), '/') - 1  END) ) AS web_domain from contacts as cont where exists(select 1 from dnc as d where cont.email = d.email or cont.company_name = d.company_name or cont.website = d.website or email_domain = d.website_domain or alternate_email_domain = d.website_domain or web_domain = d.website_domain) and cont.contact_UID is null  and cont.is_valid = 1 ; ";
                ids.AddRange(pluginManager.DBValidateQuries(queryDNC));

                // With no failing ids the update is skipped entirely. Otherwise ids such as 3 and
                // 7 are sent as the single string "3,7".
                if (ids.Count > 0)
                {
                    string commaSeparatedIds = string.Join(",", ids);
                    pluginManager.UpdateValididty(commaSeparatedIds);
                }
            }
            catch (Exception exc)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "ValidateData", exc);
            }
        }
        /// <summary>
        /// validating contact data
        /// </summary>
        public bool UpdateContactValidate(PluginManager pluginManager, string columnName, string newValue, string contactUID)
        {
            // The result is true when the value is rejected. Only website, company_name, email and
            // alternate_email are checked, so an edit to any other column returns false and logs
            // an empty message.
            string _errorMessage = string.Empty;
            bool _isInValid = false;
            try
            {
                if (columnName == "website")
                {
                    _isInValid = pluginManager.ValidateWebsiteDNC(newValue);
                    if (_isInValid)
                    {
                        _errorMessage = "Website is in DNC : " + newValue;
                    }
                }

                if (columnName == "company_name")
                {
                    _isInValid = pluginManager.ValidateCompanyDNC(newValue);
                    if (_isInValid)
                    {
                        _errorMessage = "Company name is in DNC : " + newValue;
                    }
                }
                if (columnName == "email" || columnName == "alternate_email")
                {
                    // The format check runs on the raw value, while the database and DNC lookups
                    // use the lowercased, trimmed form. The DNC lookup runs only when the email is
                    // not already stored, so the first failure found is the one reported.
                    if (Utility.IsValidEmail(newValue))
                    {
                        newValue = newValue.ToLower().Trim();
                        _isInValid = pluginManager.CheckEmailInDB(newValue);
                        if (_isInValid)
                        {
                            _errorMessage = "Email already exists : " + newValue;

                        }
                        if (!_isInValid)
                        {
                            _isInValid = pluginManager.ValidateEmailDNC(newValue);
                            if (_isInValid)
                            {
                                _errorMessage = "Email is in DNC : " + newValue;
                            }
                        }
                    }
                    else
                    {
                        _errorMessage = "Email not valid : " + newValue;
                        _isInValid = true;
                    }
                }
                // The message is written between separator lines even when it is empty because the
                // value passed.
                Utility.LogLine();
                Utility.LogMessage(_errorMessage);
                Utility.LogLine();
            }
            catch (Exception exc)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "UpdateCampaign", exc);
                // A failure during lookup counts as invalid, so an edit is rejected rather than
                // accepted unchecked.
                _isInValid = true;
            }

            return _isInValid;
        }
        #endregion

        /// <summary>
        /// Build a contact from the column values of an invalid row
        /// </summary>
        public contact formatInvalidData(Dictionary<string, object> columnsAndValuesInfo)
        {
            // Each key must be present with a non-null value. A missing key throws
            // KeyNotFoundException and a null value throws NullReferenceException; both are
            // caught, and the contact is returned with only the fields set before the failure and
            // without color_code. time_zone is not copied.
            contact invalidContact = new contact();
            try
            {
                invalidContact.first_name = columnsAndValuesInfo["FirstName"].ToString();
                invalidContact.last_name = columnsAndValuesInfo["LastName"].ToString();
                invalidContact.email = columnsAndValuesInfo["Email"].ToString();
                invalidContact.alternate_email = columnsAndValuesInfo["AlternateEmail"].ToString();
                invalidContact.title = columnsAndValuesInfo["Title"].ToString();
                invalidContact.department = columnsAndValuesInfo["Department"].ToString();
                invalidContact.contact_number = columnsAndValuesInfo["Phone"].ToString();
                invalidContact.fax_number = columnsAndValuesInfo["Fax"].ToString();
                invalidContact.website = columnsAndValuesInfo["Website"].ToString();
                invalidContact.company_name = columnsAndValuesInfo["CompanyName"].ToString();
                invalidContact.revenue = columnsAndValuesInfo["Revenue"].ToString();
                invalidContact.team_size = columnsAndValuesInfo["TeamSize"].ToString();
                invalidContact.bed_count = columnsAndValuesInfo["BedCount"].ToString();
                invalidContact.aum = columnsAndValuesInfo["Aum"].ToString();
                invalidContact.type = columnsAndValuesInfo["Type"].ToString();
                invalidContact.specialties = columnsAndValuesInfo["Specialties"].ToString();
                invalidContact.vertical = columnsAndValuesInfo["Vertical"].ToString();
                invalidContact.domain1 = columnsAndValuesInfo["Domain1"].ToString();
                invalidContact.domain2 = columnsAndValuesInfo["Domain2"].ToString();
                invalidContact.founded_year = columnsAndValuesInfo["FoundedYear"].ToString();
                invalidContact.company_source = columnsAndValuesInfo["CompanySource"].ToString();
                invalidContact.contact_source = columnsAndValuesInfo["ContactSource"].ToString();
                invalidContact.city = columnsAndValuesInfo["City"].ToString();
                invalidContact.state = columnsAndValuesInfo["State"].ToString();
                invalidContact.zip = columnsAndValuesInfo["Zip"].ToString();
                invalidContact.country = columnsAndValuesInfo["Country"].ToString();
                invalidContact.address = columnsAndValuesInfo["Street"].ToString();
                // Two colour codes joined by '|', a near-white one and red, in the same scheme
                // InvalidDataRender uses for rejected rows.
                invalidContact.color_code = "#FFFFFE|#FF0000";
            }
            catch (Exception exc)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "formatInvalidData", exc);
            }
            return invalidContact;
        }

        #region Update New Rows
        /// <summary>
        /// Checking for new rows.
        /// </summary>
        public decimal checkNewRows(PluginManager pluginManager)
        {
            decimal returnValue;
            try
            {
                var contactManager = new ContactManager();
                // Loads every stored contact and filters in memory, keeping rows with no
                // contact_UID that are not soft-deleted.
                var contactDetails = contactManager.GetAll(pluginManager.ConnectionString).Where(t => t.contact_UID == null && t.soft_delete == 0);
                returnValue = contactDetails.Count();
            }
            catch (Exception exc)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "checkNewRows", exc);
                // A failure returns 0, which a caller cannot tell apart from having no new rows.
                returnValue = 0;
            }

            return returnValue;
        }
        #endregion

        /// <summary>
        /// Sync other system records
        /// </summary>
        public void ParallelSyncContacts(PluginManager pluginManager)
        {
            try
            {
                ICampaignService campaignService = new CampaignService();
                // Without UserInfo there is no token for the service call, so nothing is fetched
                // or saved.
                if (pluginManager.UserInfo != null)
                {
                    // Only contacts changed since LastSyncDateTime are requested for this campaign
                    // and employee.
                    List<contact> serverContacts = campaignService.FetchCampainContacts(pluginManager.CampUID, pluginManager.EmployeeID, pluginManager.LastSyncDateTime, false, pluginManager.UserInfo.Token);
                    IContactManager contactManager = new ContactManager();
                    List<contact> contacts = contactManager.GetAll(pluginManager.ConnectionString, pluginManager.CampUID).ToList();
                    long maxcontactId = contactManager.GetLastId(pluginManager.ConnectionString);
                    List<contact> updatedContacts = new List<contact>();
                    List<contact> newContacts = new List<contact>();
                    if (serverContacts != null && serverContacts.Count > 0)
                    {
                        foreach (var item in serverContacts)
                        {
                            // Matching is by contact_UID alone, with a linear search of the
                            // campaign's local contacts for each server contact.
                            var localContact =
                                contacts.Where(t => t.contact_UID == item.contact_UID).FirstOrDefault();

                            // Every incoming contact is marked synced before saving, whether it is
                            // inserted or updated.
                            item.sync_status = (int)EntityStatus.Sycned;
                            if (localContact != null)
                            {
                                updatedContacts.Add(item);
                            }
                            else
                            {
                                newContacts.Add(item);
                            }
                        }
                        // New and existing contacts go to the database together in one call, after
                        // the whole server list has been classified.
                        pluginManager.SaveDataToDb(newContacts.AsQueryable(), updatedContacts.AsQueryable());
                        newContacts = null;
                        serverContacts = null;
                    }
                    else
                    {
                        Utility.LogMessage("There are no parllel contacts from other system to sync");
                    }
                }
            }
            catch (Exception exc)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "ParallelSyncContacts", exc);
            }
        }

        /// <summary>
        /// Render the validation failures for row validation during contact sync
        /// </summary>
        public void InvalidDataRender(List<contact> contacts, Worksheet sheet)
        {
            try
            {

                if (contacts != null && contacts.Count > 0)
                {
                    // UsedRange.Rows.Count is taken as the last used row, which assumes the used
                    // range starts at row 1.
                    Range usedRange = sheet.UsedRange;

                    int lastUsedRow = usedRange.Rows.Count;
                    // The sheet is unprotected with no password, auto-filter is cleared and all
                    // rows and columns are unhidden before writing, so the appended rows can be
                    // written and are visible. Protection is not restored afterwards.
                    sheet.Unprotect(Type.Missing);
                    if (sheet.AutoFilter != null)
                    {
                        sheet.AutoFilterMode = false;
                    }
                    sheet.Columns.Hidden = false;
                    sheet.Rows.Hidden = false;
                    int totalContactCount = contacts.Count;
                    int totalCols = Utility.GetColumnNames().Count;
                    // The loop fills 28 columns (0 to 27), so GetColumnNames must return at least
                    // 28 names or the array indexing throws.
                    object[,] inputArray = new object[totalContactCount, totalCols];
                    int count = 0;
                    foreach (contact item in contacts)
                    {
                        inputArray[count, 0] = item.first_name;
                        inputArray[count, 1] = item.last_name;
                        inputArray[count, 2] = item.email;
                        inputArray[count, 3] = item.alternate_email;
                        inputArray[count, 4] = item.title;
                        inputArray[count, 5] = item.department;
                        inputArray[count, 6] = item.contact_number;
                        inputArray[count, 7] = item.fax_number;
                        inputArray[count, 8] = item.website;
                        inputArray[count, 9] = item.company_name;
                        inputArray[count, 10] = item.revenue;
                        inputArray[count, 11] = item.team_size;
                        inputArray[count, 12] = item.bed_count;
                        inputArray[count, 13] = item.aum;
                        inputArray[count, 14] = item.type;
                        inputArray[count, 15] = item.specialties;
                        inputArray[count, 16] = item.vertical;
                        inputArray[count, 17] = item.domain1;
                        inputArray[count, 18] = item.domain2;
                        inputArray[count, 19] = item.founded_year;
                        inputArray[count, 20] = item.company_source;
                        inputArray[count, 21] = item.contact_source;
                        inputArray[count, 22] = item.address;
                        inputArray[count, 23] = item.city;
                        inputArray[count, 24] = item.state;
                        inputArray[count, 25] = item.zip;
                        inputArray[count, 26] = item.country;
                        inputArray[count, 27] = item.time_zone;
                        count++;
                    }
                    // With 10 used rows and 3 contacts, the range runs from row 11 to row 13, from
                    // column 1 to column totalCols, and the array fills it in one write.
                    totalContactCount = totalContactCount + lastUsedRow;
                    lastUsedRow = lastUsedRow + 1;
                    dynamic writeRange = sheet.Range[sheet.Cells[lastUsedRow, 1], sheet.Cells[totalContactCount, totalCols]];
                    writeRange.Value = inputArray;
                    // Rows written here get a white fill with red borders and red text, which
                    // marks them as rejected.
                    writeRange.Interior.Color = System.Drawing.Color.White;
                    writeRange.Borders.Color = System.Drawing.Color.Red;
                    writeRange.Font.Color = System.Drawing.Color.Red;
                }


            }
            catch (Exception exc)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "InvalidDataRender(Render)", exc);
            }
        }

        /// <summary>
        /// Render the contacts into the leads sheet from row 3, below the two header rows: the sheet columns,
        /// the lead status in column 29 and the contact UID in column 46
        /// </summary>
        public void UpdateExcel(List<contact> contacts, Worksheet sheet, PluginManager pluginManager)
        {
            try
            {
                // Deletes every row from 3 to the end of the sheet, keeping the two header rows,
                // so the new data replaces rather than merges with the old.
                sheet.get_Range("A3", "A" + sheet.Rows.Count).EntireRow.Delete(XlDirection.xlUp);
                List<string> columnNames = Utility.GetColumnNames();
                Dictionary<string, string> dbColumnNames = Utility.GetDBColumnNames();
                // The array is 46 columns wide whatever the number of sheet columns. Columns not
                // filled by the mapping stay null, apart from index 28 (sheet column 29) and index
                // 45 (sheet column 46).
                object[,] inputArray = new object[contacts.Count, 46];
                for (int count = 0; count < contacts.Count; count++)
                {
                    for (int col = 0; col < columnNames.Count; col++)
                    {
                        // Each sheet column name is mapped to a database column name, and the
                        // contact property of that name supplies the value through reflection. A
                        // name missing from the map throws KeyNotFoundException, and a mapped name
                        // with no matching property gives a null PropertyInfo and a
                        // NullReferenceException.
                        inputArray[count, col] = typeof(contact).GetProperty(dbColumnNames[columnNames[col]]).GetValue(contacts[count]);
                    }
                    // These two writes come after the mapping loop, so they overwrite anything the
                    // loop put at indexes 28 and 45.
                    inputArray[count, 28] = contacts[count].status;
                    inputArray[count, 45] = contacts[count].contact_UID;
                }
                // Value2 writes the whole array in one call. With 5 contacts the target is rows 3
                // to 7, columns 1 to 46.
                sheet.Range[sheet.Cells[3, 1], sheet.Cells[contacts.Count + 2, 46]].Value2 = inputArray;
            }
            catch (Exception exc)
            {
                Utility.LogExceptionMessage("UpdateAndSyncManager", "UpdateExcel", exc);
            }
        }

    }


}
