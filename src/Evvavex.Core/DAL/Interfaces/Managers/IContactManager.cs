/*
 * Contract for reading contacts from the local database: all of them, one campaign's, the highest
 * id, and those to show.
 */
using System.Linq;
using Evvavex.Core.Domain;

namespace Evvavex.Core.DAL.Interfaces.Managers
{
    public interface IContactManager
    {
        IQueryable<contact> GetAll(string connectionString);
        IQueryable<contact> GetAll(string connectionString, string campUID);
        long GetLastId(string connectionString);
        IQueryable<contact> GetDataToRender(string connectionString);
    }
}
