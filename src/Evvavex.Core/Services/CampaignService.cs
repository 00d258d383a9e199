using System;
using System.Collections.Generic;
using Evvavex.Core.BusinessLogic;
using Evvavex.Core.DAL.API;
using Evvavex.Core.Domain;
using Evvavex.Core.Services.Interfaces;

namespace Evvavex.Core.Services
{
    public class CampaignService : ICampaignService
    {
        /// <summary>The employee's campaigns; none when the server sends no list.</summary>
        public List<campaign> FetchCampains(PluginManager pluginManager)
        {
            // This never returns null: a null answer becomes an empty list.
            return ApiClient.Send<List<campaign>>("GET", "campaigns?employee_id=" + pluginManager.EmployeeID, pluginManager.UserInfo.Token) ?? new List<campaign>();
        }

        /// <summary>The campaign's contacts: all of them, or those changed since the last sync when not all and there was one.</summary>
        public List<contact> FetchCampainContacts(string campUID, int employeeID, DateTime? lastSync, bool all, string token)
        {
            string path = "campaigns/" + campUID + "/contacts?employee_id=" + employeeID;
            // since is sent only for a partial fetch with a known last sync. It is sent in UTC
            // round-trip format.
            if (!all && lastSync.HasValue)
                path += "&since=" + lastSync.Value.ToUniversalTime().ToString("o");
            // Unlike FetchCampains, a null answer stays null here.
            return ApiClient.Send<List<contact>>("GET", path, token);
        }
    }
}
