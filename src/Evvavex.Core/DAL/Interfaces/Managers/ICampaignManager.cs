/*
 * Contract for storing fetched campaigns in the local database.
 */
using System.Linq;
using Evvavex.Core.Domain;

namespace Evvavex.Core.DAL.Interfaces.Managers
{
    public interface ICampaignManager
    {
        void SaveAll(string connectionString, IQueryable<campaign> campaigns);
    }
}
