/*
 * Contract for reading one campaign's Do-Not-Contact entries from the local database.
 */
using System.Linq;
using Evvavex.Core.Domain;

namespace Evvavex.Core.DAL.Interfaces.Managers
{
    public interface IDncManager
    {
        IQueryable<dnc> GetAll(string connectionString, string campUID);
    }
}
