/*
 * Contract for fetching campaigns, and one campaign's contacts, from the lead server using the
 * user's token.
 */
using System;
using System.Collections.Generic;
using Evvavex.Core.BusinessLogic;
using Evvavex.Core.Domain;

namespace Evvavex.Core.Services.Interfaces
{
    public interface ICampaignService
    {
        List<campaign> FetchCampains(PluginManager pluginManager);
        List<contact> FetchCampainContacts(string campUID, int employeeID, DateTime? lastSync, bool all, string token);
    }
}
