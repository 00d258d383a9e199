/*
 * Reads a campaign's Do-Not-Contact entries from the local database, ordered by id, as an
 * in-memory queryable.
 */
using System.Linq;
using Evvavex.Core.DAL.Interfaces.Managers;
using Evvavex.Core.Domain;

namespace Evvavex.Core.DAL.Managers
{
    public class DncManager : IDncManager
    {
        public IQueryable<dnc> GetAll(string connectionString, string campUID)
        {
            return Database.Query<dnc>(connectionString, "select * from dnc where campaign_UID = @p0 order by id", campUID).AsQueryable();
        }
    }
}
