/*
 * Writes fetched campaigns and their nested contacts into the local database, upserting each by
 * its server UID.
 */
using System.Linq;
using Evvavex.Core.DAL.Interfaces.Managers;
using Evvavex.Core.Domain;

namespace Evvavex.Core.DAL.Managers
{
    public class CampaignManager : ICampaignManager
    {
        /// <summary>Saves the campaigns by campaign_UID and their contacts by contact_UID, as synced.</summary>
        public void SaveAll(string connectionString, IQueryable<campaign> campaigns)
        {
            foreach (campaign camp in campaigns)
            {
                // sync_status and last_sync_time are skipped, so an update keeps the local sync
                // bookkeeping of an existing campaign row.
                Database.Save(connectionString, "campaigns", camp, "campaign_UID", "sync_status", "last_sync_time");
                foreach (contact item in camp.contacts)
                {
                    // Each contact takes its parent's UID and is marked synced before saving,
                    // since it came from the server.
                    item.campaign_UID = camp.campaign_UID;
                    item.sync_status = (int)EntityStatus.Sycned;
                    ContactManager.Save(connectionString, item);
                }
            }
        }
    }
}
