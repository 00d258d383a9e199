/*
 * Reads contacts from the local database into in-memory queryables, each list ordered by id, and
 * upserts single contacts by their server UID.
 */
using System.Linq;
using Evvavex.Core.DAL.Interfaces.Managers;
using Evvavex.Core.Domain;

namespace Evvavex.Core.DAL.Managers
{
    public class ContactManager : IContactManager
    {
        public IQueryable<contact> GetAll(string connectionString)
        {
            return Database.Query<contact>(connectionString, "select * from contacts order by id").AsQueryable();
        }

        public IQueryable<contact> GetAll(string connectionString, string campUID)
        {
            return Database.Query<contact>(connectionString, "select * from contacts where campaign_UID = @p0 order by id", campUID).AsQueryable();
        }

        public long GetLastId(string connectionString)
        {
            // ifnull makes an empty table yield 0 instead of null, which the cast to long could
            // not unbox.
            return (long)Database.Rows(connectionString, "select ifnull(max(id), 0) from contacts")[0][0];
        }

        public IQueryable<contact> GetDataToRender(string connectionString)
        {
            // Soft-deleted contacts are left out of what is shown.
            return Database.Query<contact>(connectionString, "select * from contacts where soft_delete = 0 order by id").AsQueryable();
        }

        /// <summary>Updates the contact with the same contact_UID, else inserts it; the local id and local_UID stay.</summary>
        internal static void Save(string connectionString, contact item)
        {
            // A contact whose contact_UID is null matches no row on update, so it is inserted as a
            // new row.
            Database.Save(connectionString, "contacts", item, "contact_UID", "id", "local_UID");
        }
    }
}
