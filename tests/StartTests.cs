/*
 * Starts the add-in as Excel does when the campaign workbook opens, then checks the database file
 * and the Leads and DNC sheets. Open builds a two-sheet workbook with a Contact Name header on the
 * DNC sheet and passes settings for this test's database, optionally overriding one value. Calling
 * Open twice reuses the database, so the second start is a manual sync.
 */
using System.Linq;
using Evvavex.Core.DAL;
using Evvavex.Core.DAL.Managers;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace ZenmeBex.Tests
{
    /// <summary>The add-in as Excel starts it when the campaign workbook opens.</summary>
    public class StartTests : ServerTest
    {
        readonly string database = Lab.NewPath(".db");

        Workbook Open(string setting = null, string value = null)
        {
            var workbook = new Workbook(Lab.NewPath(".txt"), "Leads", "DNC");
            Lab.Sheet(workbook, 2).Cells[1, 1].Value2 = "Contact Name";
            var settings = Lab.Settings(database);
            if (setting != null)
                settings[setting] = value;
            new ThisAddIn(settings).Application_WorkbookOpen(workbook);
            return workbook;
        }

        int SyncStatus()
        {
            // Single throws unless sync_status holds exactly one row, so this also checks that one
            // start wrote one record.
            return System.Convert.ToInt32(Database.Rows("Data Source=" + database, "select status from sync_status").Single()[0]);
        }

        [Fact]
        public void First_start_downloads_the_campaign_and_renders_its_contacts()
        {
            Workbook workbook = Open();
            Worksheet leads = Lab.Sheet(workbook, 1);

            // The three server contacts fill rows 3 to 5 in order with UIDs in column 46, and row
            // 6 stays empty.
            Assert.Equal(new object[] { "Ana", "HOT", "c-1001" }, new[] { 1, 29, 46 }.Select(c => Lab.Cell(leads, 3, c)));
            Assert.Equal("c-1003", Lab.Cell(leads, 5, 46));
            Assert.Null(Lab.Cell(leads, 6, 46));
            Assert.NotEqual("0", Lab.Plugin(database).GetLastSyncTimeFromDB());
            Assert.Single(Database.Rows("Data Source=" + database, "select * from sync_status where sync_type = 'First Time Sync' and status = 1"));
            Assert.Equal("Contact Name", Lab.Cell(Lab.Sheet(workbook, 2), 1, 1));
        }

        [Fact]
        public void A_start_that_the_server_refuses_is_recorded_as_failed()
        {
            Open("Token", "expired");

            // A refused token leaves the one sync record with status 0.
            Assert.Equal(0, SyncStatus());
        }

        [Fact]
        public void A_first_start_for_an_employee_without_campaigns_completes_and_protects_the_DNC_sheet()
        {
            // An employee without campaigns still finishes with status 1, and the DNC sheet ends
            // up protected.
            Workbook workbook = Open("EmployeeID", "8");

            Assert.Equal(1, SyncStatus());
            Assert.True(Lab.Sheet(workbook, 2).ProtectContents);
        }

        [Fact]
        public void Next_start_brings_server_changes_into_the_database_and_the_sheets()
        {
            Open();
            Lab.ChangeOnServer(new { contact_UID = "c-1002", title = "CEO" });

            Workbook workbook = Open();

            Assert.Equal("CEO", new ContactManager().GetAll("Data Source=" + database).Single(c => c.contact_UID == "c-1002").title);
            // c-1002 is the second contact, so its new title lands in row 4, column 5.
            Assert.Equal("CEO", Lab.Cell(Lab.Sheet(workbook, 1), 4, 5));
            Worksheet dnc = Lab.Sheet(workbook, 2);
            // The DNC list fills rows 2 and 3 under the kept header, and row 4 stays empty.
            Assert.Equal(new object[] { "Eve Marsh", "Frank Dole", null }, new[] { 2, 3, 4 }.Select(r => Lab.Cell(dnc, r, 1)));
            Assert.Single(Database.Rows("Data Source=" + database, "select * from sync_status where sync_type = 'Manual Sync' and status = 1"));
        }
    }
}
