/*
 * Tests the local half of the sync: sheet rows saved as contacts, their validation flags,
 * per-field checks while editing, and contacts and invalid rows written back to worksheets. xUnit
 * builds a new instance for each test, so each starts from a new plugin seeded by the constructor.
 * Results are read back through ContactManager or Lab.Cell.
 */
using System.Collections.Generic;
using System.Linq;
using Evvavex.Core.DAL.Managers;
using Evvavex.Core.Domain;
using Microsoft.Office.Interop.Excel;
using Xunit;
using ZenmeBex.BusinessLogic;

namespace ZenmeBex.Tests
{
    public class LocalSyncTests
    {
        readonly UpdateAndSyncManager manager = new UpdateAndSyncManager();
        readonly Evvavex.Core.BusinessLogic.PluginManager plugin = Lab.Plugin();

        public LocalSyncTests()
        {
            Lab.Seed(plugin);
        }

        [Fact]
        public void ValidateData_marks_each_broken_rule_and_leaves_a_good_new_contact_valid()
        {
            // One good row plus one row per broken rule: a blank Title, a non-numeric Revenue, a
            // malformed email, two addresses already in use and a blocked company name.
            plugin.ConvertLocalExcelDatatoContactAndSave(Lab.Rows(
                Lab.Row(null, "good@new.example"),
                Lab.Row(null, "missing@new.example", "Title", null),
                Lab.Row(null, "revenue@new.example", "Revenue", "lots"),
                Lab.Row(null, "not-an-email"),
                Lab.Row(null, "taken@x.example"),
                Lab.Row(null, "alt@x.example"),
                Lab.Row(null, "dnc@new.example", "CompanyName", "Blocked Medical")));

            manager.ValidateData(plugin);

            var valid = new ContactManager().GetAll(plugin.ConnectionString).Where(c => c.contact_UID == null).ToDictionary(c => c.email, c => c.is_valid);
            Assert.Equal(1, valid["good@new.example"]);
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, new[] { "missing@new.example", "revenue@new.example", "not-an-email", "taken@x.example", "alt@x.example", "dnc@new.example" }.Select(e => valid[e]));
        }

        [Fact]
        public void UpdateContactValidate_refuses_used_dnc_and_malformed_values_and_passes_a_good_one()
        {
            // True means the value is refused and false that it is accepted; each check is made
            // for contact c-1.
            Assert.True(manager.UpdateContactValidate(plugin, "email", "alt@x.example", "c-1"));
            Assert.True(manager.UpdateContactValidate(plugin, "email", "anyone@blocked.example", "c-1"));
            Assert.True(manager.UpdateContactValidate(plugin, "alternate_email", "nope", "c-1"));
            Assert.True(manager.UpdateContactValidate(plugin, "website", "https://www.blocked.example/about", "c-1"));
            Assert.True(manager.UpdateContactValidate(plugin, "company_name", "Blocked Medical", "c-1"));
            Assert.False(manager.UpdateContactValidate(plugin, "email", "fresh@new.example", "c-1"));
            Assert.False(manager.UpdateContactValidate(plugin, "website", "http://open.example", "c-1"));
        }

        [Fact]
        public void Invalid_rows_are_appended_below_the_used_rows()
        {
            // Row 4 holds the last used cell, so the invalid row must go to row 5 and leave row 4
            // as it was.
            Worksheet sheet = Lab.Sheet(new Workbook(Lab.NewPath(".txt"), "Leads"), 1);
            sheet.Cells[4, 1].Value2 = "last";

            manager.InvalidDataRender(new List<contact> { manager.formatInvalidData(Lab.Row(null, "bad@new.example")) }, sheet);

            Assert.Equal("last", Lab.Cell(sheet, 4, 1));
            // Lab.Row fills fields it isn't given with the field name, the word of and the email;
            // columns 1, 3 and 27 hold first name, email and country.
            Assert.Equal("FirstName of bad@new.example", Lab.Cell(sheet, 5, 1));
            Assert.Equal("bad@new.example", Lab.Cell(sheet, 5, 3));
            Assert.Equal("Country of bad@new.example", Lab.Cell(sheet, 5, 27));
        }

        [Fact]
        public void Saving_sheet_rows_updates_the_edited_contact_and_replaces_the_new_one()
        {
            // Only the edited c-1 counts as updated, and changing its Title leaves its HOT status;
            // the row without UID counts as new.
            plugin.ConvertLocalExcelDatatoContactAndSave(Lab.Rows(Lab.Row("c-1", "taken@x.example", "Title", "CEO"), Lab.Row(null, "new@new.example")));

            contact edited = Assert.Single(plugin.getUpdatedDataFromLocalDB());
            Assert.Equal("CEO", edited.title);
            Assert.Equal("HOT", edited.status);
            Assert.Equal(1, manager.checkNewRows(plugin));

            plugin.ConvertLocalExcelDatatoContactAndSave(Lab.Rows(Lab.Row(null, "new@new.example", "Title", "VP")));

            // Saving the same email again without UID replaced the stored new row instead of
            // adding one, so the count stays 1 and the title is VP.
            Assert.Equal(1, manager.checkNewRows(plugin));
            Assert.Equal("VP", new ContactManager().GetAll(plugin.ConnectionString).Single(c => c.contact_UID == null).title);
        }

        [Fact]
        public void UpdateExcel_renders_the_contacts_from_row_3_and_clears_what_was_below()
        {
            var gone = new contact { contact_UID = "c-2", first_name = "Gone", soft_delete = 1 };
            plugin.SaveDataToDb(new[] { gone }.AsQueryable(), new contact[0].AsQueryable());
            Worksheet sheet = Lab.Sheet(new Workbook(Lab.NewPath(".txt"), "Leads"), 1);
            for (int row = 3; row <= 5; row++)
                sheet.Cells[row, 1].Value2 = "stale";

            manager.UpdateExcel(new ContactManager().GetDataToRender(plugin.ConnectionString).ToList(), sheet, plugin);

            // The soft-deleted c-2 is not rendered, so c-1 alone fills row 3, columns 1, 3, 5, 29
            // and 46 holding first name, email, title, status and UID; stale rows 4 and 5 must be
            // cleared.
            Assert.Equal(new object[] { "Ivy", "taken@x.example", "CFO", "HOT", "c-1" }, new[] { 1, 3, 5, 29, 46 }.Select(c => Lab.Cell(sheet, 3, c)));
            Assert.Null(Lab.Cell(sheet, 4, 1));
            Assert.Null(Lab.Cell(sheet, 5, 1));
        }
    }
}
