/*
 * Tests the server half of the sync against the campaign service: uploading new and edited
 * contacts, taking lead status from the server, dropping contacts it no longer lists, and fetching
 * changes since a time. The constructor runs UpdateDb for the campaign before each test, and the
 * tests rely on it leaving c-1001 to c-1003 in the local database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvavex.Core.BusinessLogic;
using Evvavex.Core.DAL.Managers;
using Evvavex.Core.Domain;
using Evvavex.Core.Services;
using Microsoft.Office.Interop.Excel;
using Xunit;
using ZenmeBex.BusinessLogic;

namespace ZenmeBex.Tests
{
    public class ServerSyncTests : ServerTest
    {
        readonly UpdateAndSyncManager manager = new UpdateAndSyncManager();
        readonly PluginManager plugin = Lab.Plugin();
        readonly ContactManager contacts = new ContactManager();

        public ServerSyncTests()
        {
            manager.UpdateDb(7, Lab.CampUID, new Workbook(Lab.NewPath(".txt"), "Leads", "DNC"), plugin);
        }

        List<contact> OnServer()
        {
            // A null since-time with true asks for the whole campaign list, not only recent
            // changes.
            return new CampaignService().FetchCampainContacts(Lab.CampUID, 7, null, true, Lab.Token);
        }

        [Fact]
        public void Upload_gives_valid_new_contacts_a_UID_keeps_incomplete_ones_local_and_sends_edits()
        {
            // An edit to server contact c-1002, a complete new row, and a new row with a blank
            // City that is expected to stay local.
            plugin.ConvertLocalExcelDatatoContactAndSave(Lab.Rows(
                Lab.Row("c-1002", "ben.okafor@lakeside.example", "Title", "CEO"),
                Lab.Row(null, "new@new.example"),
                Lab.Row(null, "half@new.example", "City", null)));
            // These four calls run in this order before anything is checked; the return value of
            // the last one is not used.
            plugin.UpdateLocalUID();
            plugin.SyncLocalUpdatedDataToServer(plugin.getUpdatedDataFromLocalDB());
            manager.ValidateData(plugin);
            plugin.getUnsyncedDataFromLocalDB(50);

            var local = contacts.GetAll(plugin.ConnectionString).ToDictionary(c => c.email);
            // The complete row got a UID and reached the server; the half row kept a null UID and
            // was not sent.
            Assert.NotNull(local["new@new.example"].contact_UID);
            Assert.Null(local["half@new.example"].contact_UID);
            Assert.Empty(plugin.getUpdatedDataFromLocalDB());
            var server = OnServer().ToDictionary(c => c.contact_UID);
            Assert.Equal("new@new.example", server[local["new@new.example"].contact_UID].email);
            Assert.Equal("CEO", server["c-1002"].title);
            Assert.DoesNotContain(server.Values, c => c.email == "half@new.example");
        }

        [Fact]
        public void Lead_status_comes_from_the_server_and_contacts_it_no_longer_lists_go()
        {
            Lab.ChangeOnServer(new { contact_UID = "c-1001", status = "QUALIFIED" });
            plugin.SaveDataToDb(new[] { new contact { contact_UID = "c-gone", campaign_UID = Lab.CampUID } }.AsQueryable(), new contact[0].AsQueryable());

            // With false, c-gone, which the server doesn't list, is only marked soft-deleted and
            // stays until UpdateSoftDelete removes it.
            plugin.UpdateContactStatusToLocalDB(7, Lab.CampUID, false);

            Assert.Equal("QUALIFIED", contacts.GetAll(plugin.ConnectionString).Single(c => c.contact_UID == "c-1001").status);
            Assert.Equal(1, contacts.GetAll(plugin.ConnectionString).Single(c => c.contact_UID == "c-gone").soft_delete);
            plugin.UpdateSoftDelete();
            Assert.Equal(new[] { "c-1001", "c-1002", "c-1003" }, contacts.GetAll(plugin.ConnectionString).Select(c => c.contact_UID));

            plugin.SaveDataToDb(new[] { new contact { contact_UID = "c-gone", campaign_UID = Lab.CampUID } }.AsQueryable(), new contact[0].AsQueryable());
            // With true the unlisted contact is removed in the same call, leaving just the three
            // server contacts.
            plugin.UpdateContactStatusToLocalDB(7, Lab.CampUID, true);
            Assert.Equal(new[] { "c-1001", "c-1002", "c-1003" }, contacts.GetAll(plugin.ConnectionString).Select(c => c.contact_UID));
        }

        [Fact]
        public void A_manual_sync_fetches_only_contacts_changed_since_the_last_sync()
        {
            // Taken before the server change, so c-1002 is the only contact changed after it; with
            // true the since-time is ignored and all three come back.
            DateTime lastSync = DateTime.UtcNow;
            Lab.ChangeOnServer(new { contact_UID = "c-1002", title = "CEO" });

            var service = new CampaignService();
            Assert.Equal(new[] { "c-1002" }, service.FetchCampainContacts(Lab.CampUID, 7, lastSync, false, Lab.Token).Select(c => c.contact_UID));
            Assert.Equal(3, service.FetchCampainContacts(Lab.CampUID, 7, lastSync, true, Lab.Token).Count);
        }
    }
}
