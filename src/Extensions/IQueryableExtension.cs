/*
 * Converts queried entity rows into plain objects and bulk-adds items to collections, and every
 * public method here catches its own exceptions and logs them under this class's name. The two
 * converters enumerate the query they are given, which runs it, copy selected fields into a new
 * object per row, and return the list, or null if anything throws. AddRange returns nothing and
 * swallows its errors.
 */
using Evvavex.Core.Domain;
using Evvavex.Core.Helpers;
using Evvavex.Core.JSON;
using ZenmeBex.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenmeBex.Extensions
{
    public static class IQueryableExtension
    {
        /// <summary>
        /// Iterating the query executes it. Each row becomes a new Campaign with the same field
        /// values, except IsCurrent, which is always set to false, so no converted campaign starts
        /// out marked current.
        /// </summary>
        public static List<Campaign> ToCampaigns(this IQueryable<campaign> campaignsList)
        {
            try
            {
                List<Campaign> campaigns = new List<Campaign>();
                foreach (campaign camp in campaignsList)
                {
                    Campaign campaign = new Campaign()
                    {
                        account_name = camp.account_name,
                        bounced = camp.bounced,
                        id = camp.id,
                        campaign_name = camp.campaign_name,
                        cold = camp.cold,
                        created_at = camp.created_at,
                        campaigner_target = camp.campaigner_target,
                        campaign_contacts = camp.campaign_contacts,
                        contacts = camp.contacts,
                        created_by = camp.created_by,
                        current_contact_created = camp.current_contact_created,
                        IsCurrent = false,
                        lqps = camp.lqps,
                        researcher_target = camp.researcher_target,
                        status = camp.status,
                        updated_by = camp.updated_by,
                        weekly_contact_created = camp.weekly_contact_created,
                        launch_date = camp.launch_date,
                        lead = camp.lead,
                        negative = camp.negative,
                        not_contacted = camp.not_contacted,
                        hot = camp.hot,
                        number_of_contacts = camp.number_of_contacts,
                        updated_at = camp.updated_at,
                        weekly_target = camp.weekly_target,
                        campaign_UID = camp.campaign_UID,
                        companies_created = camp.companies_created
                    };
                    campaigns.Add(campaign);
                }
                return campaigns;
            }
            catch (Exception ex)
            {
                // A failure anywhere, including while the query runs, discards the partly built
                // list and returns null, so callers must check for null and not just for an empty
                // list.
                Utility.LogExceptionMessage("IQueryableExtension", "ToCampaigns", ex);
                return null;
            }
        }


        /// <summary>
        /// Uses List&lt;T&gt;.AddRange when the destination really is a List&lt;T&gt;, and
        /// otherwise adds items one at a time through ICollection&lt;T&gt;.Add. A null source
        /// throws inside the try block, so it is logged and ignored.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> destination,
                                                      IEnumerable<T> source)
        {
            try
            {
                var list = destination as List<T>;
                if (list != null)
                {
                    list.AddRange(source);
                }
                else
                {
                    foreach (var item in source)
                    {
                        destination.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so in the item-by-item path any items
                // added before the failure stay in the destination.
                Utility.LogExceptionMessage("IQueryableExtension", "AddRange", ex);
            }
        }

        /// <summary>
        /// Copies only the company, contact, email, website and website_domain fields of each row.
        /// Like ToCampaigns, it runs the query while iterating and returns null, not a partial
        /// list, on any exception.
        /// </summary>
        public static List<JsonDnc> ToJSONdnc(this IQueryable<dnc> dncList)
        {
            try
            {
                List<JsonDnc> jsonDnc = new List<JsonDnc>();
                foreach (dnc dnc in dncList)
                {
                    JsonDnc Jdnc = new JsonDnc()
                    {
                        company_name = dnc.company_name,
                        contact_name = dnc.contact_name,
                        email = dnc.email,
                        website = dnc.website,
                        website_domain = dnc.website_domain
                    };
                    jsonDnc.Add(Jdnc);
                }
                return jsonDnc;
            }
            catch (Exception ex)
            {
                Utility.LogExceptionMessage("IQueryableExtension", "ToJSONdnc", ex);
                return null;
            }
        }
    }
}
