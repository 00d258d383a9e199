using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Evvavex.Core.DAL;
using Evvavex.Core.DAL.API;
using Evvavex.Core.DAL.Managers;
using Evvavex.Core.Domain;
using Evvavex.Core.Helpers;
using Evvavex.Core.JSON;
using Evvavex.Core.Services;
using Evvavex.Core.Services.Dtos.Api;

namespace Evvavex.Core.BusinessLogic
{
    /// <summary>
    /// The open campaign workbook's state, and what the sync does with its local database and the lead server.
    /// Errors are left to the callers, which log them.
    /// </summary>
    public class PluginManager
    {
        const string LastSyncKey = "last_sync";

        public string CampUID { get; set; }
        public int EmployeeID { get; set; }
        public DateTime? LastSyncDateTime { get; set; }
        public UserInfo UserInfo { get; set; }
        public string ConnectionString { get; set; }
        public bool SyncedProperly { get; set; }
        public bool IsLogOut { get; set; }
        public List<JsonDnc> DNCsList { get; set; }

        #region Local database
        /// <summary>The campaign's last sync time, "0" when it has none.</summary>
        public string GetLastSyncTimeFromDB()
        {
            var rows = Database.Rows(ConnectionString, "select last_sync_time from campaigns where campaign_UID = @p0", CampUID);
            return rows.Count == 0 || rows[0][0] == null ? "0" : rows[0][0].ToString();
        }

        public void UpdateLastSyncTime(string syncTime)
        {
            Execute("update campaigns set last_sync_time = @p0 where campaign_UID = @p1", syncTime, CampUID);
        }

        public void SaveLastSync(string syncTime)
        {
            Execute("insert or replace into settings (key, value) values (@p0, @p1)", LastSyncKey, syncTime);
        }

        public void ReadLastSyncTimeFromSettings()
        {
            var rows = Database.Rows(ConnectionString, "select value from settings where key = @p0", LastSyncKey);
            string value = rows.Count == 0 ? null : (string)rows[0][0];
            LastSyncDateTime = string.IsNullOrEmpty(value) ? (DateTime?)null
                : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        public void updateSyncStatus(int status, string campaignUID)
        {
            Execute("update campaigns set sync_status = @p0 where campaign_UID = @p1", status, campaignUID ?? CampUID);
        }

        /// <summary>Records one sync and returns how long it took.</summary>
        public string SyncStatusInsert(string syncType, DateTime startTime, DateTime endTime, int status)
        {
            Execute("insert into sync_status (campaign_UID, sync_type, start_time, end_time, status) values (@p0, @p1, @p2, @p3, @p4)",
                CampUID, syncType, startTime.ToString("o"), endTime.ToString("o"), status);
            return (endTime - startTime).ToString();
        }

        /// <summary>Gives each contact without a local_UID a new one: the key that matches a new contact to the server's answer.</summary>
        public void UpdateLocalUID()
        {
            Execute("update contacts set local_UID = lower(hex(randomblob(16))) where local_UID is null");
        }

        public string getContactValueByContactUID(string column, string contactUID)
        {
            var rows = Database.Rows(ConnectionString, "select " + column + " from contacts where contact_UID = @p0", contactUID);
            return rows.Count == 0 ? null : Convert.ToString(rows[0][0], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Saves the sheet's rows (keyed by column name, plus Contact_UID): a row with a UID updates that contact, one without
        /// is a new contact. New contacts live in the sheet until the server gives them a UID, so those saved before are replaced.
        /// </summary>
        public void ConvertLocalExcelDatatoContactAndSave(Dictionary<int, Dictionary<string, object>> excelRows)
        {
            Dictionary<string, string> fields = Utility.GetDBColumnNames();
            Execute("delete from contacts where contact_UID is null");
            foreach (Dictionary<string, object> row in excelRows.Values)
            {
                string uid = row["Contact_UID"] as string;
                var item = new contact { campaign_UID = CampUID, contact_UID = string.IsNullOrEmpty(uid) ? null : uid };
                item.sync_status = (int)(item.contact_UID == null ? EntityStatus.New : EntityStatus.Updated);
                foreach (var field in fields)
                    typeof(contact).GetProperty(field.Value).SetValue(item, row[field.Key] as string);
                Database.Save(ConnectionString, "contacts", item, "contact_UID", "id", "local_UID", "status", "soft_delete", "color_code", "is_valid");
            }
        }

        public List<contact> getUpdatedDataFromLocalDB()
        {
            return Database.Query<contact>(ConnectionString, "select * from contacts where contact_UID is not null and sync_status = @p0 order by id", (int)EntityStatus.Updated);
        }

        /// <summary>The first column of each row.</summary>
        public List<string> DBValidateQuries(string query)
        {
            return Database.Rows(ConnectionString, query).Select(r => Convert.ToString(r[0], CultureInfo.InvariantCulture)).ToList();
        }

        /// <summary>Of rows (id, value) ordered by value: in each group of equal values, every id but the first.</summary>
        public List<string> GetDuplicateIds(string query)
        {
            var rows = Database.Rows(ConnectionString, query);
            return rows.Where((r, i) => i > 0 && Equals(r[1], rows[i - 1][1])).Select(r => Convert.ToString(r[0], CultureInfo.InvariantCulture)).ToList();
        }

        /// <summary>Of rows (id, email, other id, alternate email) that pair two contacts: the later id of each pair.</summary>
        public List<string> CrossEmailValidation(string query)
        {
            return Database.Rows(ConnectionString, query).Select(r => Math.Max(Convert.ToInt64(r[0]), Convert.ToInt64(r[2])).ToString()).ToList();
        }

        public void UpdateValididty(string commaSeparatedIds)
        {
            Execute("update contacts set is_valid = 0 where id in (" + commaSeparatedIds + ")");
        }

        public bool CheckEmailInDB(string email)
        {
            return Any("select count(*) from contacts where email = @p0 or alternate_email = @p0", email);
        }

        public bool ValidateEmailDNC(string email)
        {
            return Any("select count(*) from dnc where email = @p0 or website_domain = @p1", email, email.Substring(email.IndexOf('@') + 1));
        }

        public bool ValidateWebsiteDNC(string website)
        {
            string domain = Regex.Match(website, @"^(\w+://)?(www\.)?([^/]*)").Groups[3].Value;
            return Any("select count(*) from dnc where website = @p0 or website_domain = @p1", website, domain);
        }

        public bool ValidateCompanyDNC(string companyName)
        {
            return Any("select count(*) from dnc where company_name = @p0", companyName);
        }

        /// <summary>Inserts the new contacts and updates the changed ones, by contact_UID.</summary>
        public void SaveDataToDb(IQueryable<contact> newContacts, IQueryable<contact> updatedContacts)
        {
            foreach (contact item in newContacts.Concat(updatedContacts))
                ContactManager.Save(ConnectionString, item);
        }

        public void UpdateSoftDelete()
        {
            Execute("delete from contacts where soft_delete = 1");
        }
        #endregion

        #region Lead server
        /// <summary>Replaces the campaign's local DNC list with the server's.</summary>
        public void UpdateDNCs(string campUID)
        {
            List<dnc> dncs = ApiClient.Send<List<dnc>>("GET", "campaigns/" + campUID + "/dnc", UserInfo.Token);
            Execute("delete from dnc where campaign_UID = @p0", campUID);
            foreach (dnc item in dncs)
            {
                item.campaign_UID = campUID;
                Database.Insert(ConnectionString, "dnc", item, "id");
            }
        }

        /// <summary>
        /// Copies each contact's lead status from the server; a local contact that the server no longer lists is deleted,
        /// or soft-deleted when not deleteNotInCampaigns.
        /// </summary>
        public void UpdateContactStatusToLocalDB(int employeeID, string campUID, bool deleteNotInCampaigns)
        {
            var serverContacts = new CampaignService().FetchCampainContacts(campUID, employeeID, null, true, UserInfo.Token).ToDictionary(c => c.contact_UID);
            foreach (contact local in new ContactManager().GetAll(ConnectionString, campUID).Where(c => c.contact_UID != null))
            {
                contact server;
                if (serverContacts.TryGetValue(local.contact_UID, out server))
                    Execute("update contacts set status = @p0 where id = @p1", server.status, local.id);
                else
                    Execute(deleteNotInCampaigns ? "delete from contacts where id = @p0" : "update contacts set soft_delete = 1 where id = @p0", local.id);
            }
        }

        public void SyncLocalUpdatedDataToServer(List<contact> contacts)
        {
            ApiClient.Send<List<contact>>("PUT", "contacts", UserInfo.Token, contacts);
            foreach (contact item in contacts)
                Execute("update contacts set sync_status = @p0 where id = @p1", (int)EntityStatus.Sycned, item.id);
        }

        /// <summary>Uploads the next page of valid new contacts and stores the UIDs the server gives them. Returns the page.</summary>
        public List<contact> getUnsyncedDataFromLocalDB(int pageLength)
        {
            List<contact> page = Database.Query<contact>(ConnectionString,
                "select * from contacts where contact_UID is null and is_valid = 1 and soft_delete = 0 order by id limit @p0", pageLength);
            if (page.Count > 0)
                foreach (contact saved in ApiClient.Send<List<contact>>("POST", "campaigns/" + CampUID + "/contacts", UserInfo.Token, page))
                    Execute("update contacts set contact_UID = @p0, sync_status = @p1 where local_UID = @p2 and contact_UID is null",
                        saved.contact_UID, (int)EntityStatus.Sycned, saved.local_UID);
            return page;
        }

        /// <summary>Fetches the campaigns again and saves the current one's figures.</summary>
        public void UpdateCampaign()
        {
            List<campaign> campaigns = new CampaignService().FetchCampains(this);
            new CampaignManager().SaveAll(ConnectionString, campaigns.Where(c => c.campaign_UID == CampUID).AsQueryable());
        }
        #endregion

        void Execute(string sql, params object[] args)
        {
            Database.Execute(ConnectionString, sql, args);
        }

        bool Any(string sql, params object[] args)
        {
            return Convert.ToInt64(Database.Rows(ConnectionString, sql, args)[0][0]) > 0;
        }
    }
}
