/*
 * Defines the rows of the local database and the objects exchanged with the lead server. These are
 * a contact, a campaign with its nested contacts, and a Do-Not-Contact entry. Property names
 * double as column names, because Database maps them by name. sync_status holds an EntityStatus
 * value as an int.
 */
using System.Collections.Generic;

namespace Evvavex.Core.Domain
{
    /// <summary>
    /// Stored in sync_status: New contacts have no contact_UID yet, Updated ones do, and Sycned
    /// marks rows the server has accepted.
    /// </summary>
    public enum EntityStatus { New = 0, Sycned = 1, Updated = 2 }

    /// <summary>A lead of a campaign, as stored in the local database and sent to the lead server.</summary>
    public class contact
    {
        /// <summary>
        /// The local row id, which ContactManager.Save never writes.
        /// </summary>
        public long id { get; set; }
        public string campaign_UID { get; set; }
        /// <summary>
        /// Null until the server assigns one; updates are matched on this value.
        /// </summary>
        public string contact_UID { get; set; }
        /// <summary>
        /// Matches each uploaded new contact to the server's reply, which returns it beside the
        /// assigned contact_UID.
        /// </summary>
        public string local_UID { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
        public string alternate_email { get; set; }
        public string title { get; set; }
        public string department { get; set; }
        public string contact_number { get; set; }
        public string fax_number { get; set; }
        public string website { get; set; }
        public string company_name { get; set; }
        public string revenue { get; set; }
        public string team_size { get; set; }
        public string bed_count { get; set; }
        public string aum { get; set; }
        public string type { get; set; }
        public string specialties { get; set; }
        public string vertical { get; set; }
        public string domain1 { get; set; }
        public string domain2 { get; set; }
        public string founded_year { get; set; }
        public string company_source { get; set; }
        public string contact_source { get; set; }
        public string address { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string country { get; set; }
        public string time_zone { get; set; }
        public string color_code { get; set; }
        public string status { get; set; }
        /// <summary>
        /// 1 hides the contact from GetDataToRender until soft-deleted rows are purged.
        /// </summary>
        public int soft_delete { get; set; }
        public int sync_status { get; set; }
        /// <summary>
        /// Defaults to 1, so a contact counts as valid until a check sets it to 0; only valid
        /// contacts are uploaded.
        /// </summary>
        public int is_valid { get; set; } = 1;
    }

    public class campaign
    {
        public long id { get; set; }
        public string campaign_UID { get; set; }
        public string campaign_name { get; set; }
        public string account_name { get; set; }
        public string status { get; set; }
        public string launch_date { get; set; }
        public string created_at { get; set; }
        public string created_by { get; set; }
        public string updated_at { get; set; }
        public string updated_by { get; set; }
        public int bounced { get; set; }
        public int cold { get; set; }
        public int hot { get; set; }
        public int lead { get; set; }
        public int negative { get; set; }
        public int not_contacted { get; set; }
        public int lqps { get; set; }
        public int campaigner_target { get; set; }
        public int researcher_target { get; set; }
        public int weekly_target { get; set; }
        public int campaign_contacts { get; set; }
        public int number_of_contacts { get; set; }
        public int current_contact_created { get; set; }
        public int weekly_contact_created { get; set; }
        public int companies_created { get; set; }
        /// <summary>
        /// Not a column, since Database writes only value types and strings; it starts empty so
        /// SaveAll can loop over it without a null check.
        /// </summary>
        public ICollection<contact> contacts { get; set; } = new List<contact>();
        /// <summary>
        /// Local bookkeeping that CampaignManager.SaveAll skips when it updates an existing row.
        /// </summary>
        public int sync_status { get; set; }
        public string last_sync_time { get; set; }
    }

    /// <summary>A Do-Not-Contact entry of a campaign.</summary>
    public class dnc
    {
        /// <summary>
        /// Skipped on insert when the server's list replaces the local one.
        /// </summary>
        public long id { get; set; }
        public string campaign_UID { get; set; }
        public string contact_name { get; set; }
        public string company_name { get; set; }
        public string email { get; set; }
        public string website { get; set; }
        public string website_domain { get; set; }
    }
}
