using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Evvavex.Core.BusinessLogic;
using Evvavex.Core.DAL;
using Evvavex.Core.DAL.API;
using Evvavex.Core.Domain;
using Evvavex.Core.Helpers;
using Evvavex.Core.Services.Dtos.Api;
using LeadServer;
using Microsoft.Office.Interop.Excel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenmeBex.Tests
{
    /// <summary>What the tests share: a new database, the settings Excel's host gives, sheet rows, DNC rows.</summary>
    static class Lab
    {
        public const string CampUID = "camp-hospitals", Token = "demo-token-7";

        public static string NewPath(string extension)
        {
            // The GUID in the name keeps each path apart from those of other tests.
            return Path.Combine(Path.GetTempPath(), "zenmebex-" + Guid.NewGuid() + extension);
        }

        public static PluginManager Plugin(string database = null)
        {
            // Without a database argument, each manager gets its own new file; pass the same path
            // so that two managers share one.
            return new PluginManager
            {
                CampUID = CampUID,
                EmployeeID = 7,
                UserInfo = new UserInfo { Token = Token },
                ConnectionString = "Data Source=" + (database ?? NewPath(".db"))
            };
        }

        public static NameValueCollection Settings(string database)
        {
            // There is no ApiBaseUrl here, so ThisAddIn keeps the ApiClient.BaseUrl that
            // ServerTest set.
            return new NameValueCollection { { "EmployeeID", "7" }, { "CampUID", CampUID }, { "Token", Token }, { "DatabasePath", database } };
        }

        public static Worksheet Sheet(Workbook workbook, int index)
        {
            return (Worksheet)workbook.Sheets[index];
        }

        public static object Cell(Worksheet sheet, int row, int column)
        {
            return sheet.Cells[row, column].Value2;
        }

        /// <summary>A complete sheet row, keyed as UpdateAndSync builds it, with the given column changes.</summary>
        public static Dictionary<string, object> Row(string contactUID, string email, params string[] changes)
        {
            // Every column starts as "<column> of <email>", so rows built for different emails
            // differ in every text field.
            var row = Utility.GetColumnNames().ToDictionary(c => c, c => (object)(c + " of " + email));
            foreach (string number in new[] { "Revenue", "TeamSize", "BedCount", "Aum" })
                row[number] = "10";
            row["Email"] = email;
            row["AlternateEmail"] = "";
            for (int i = 0; i < changes.Length; i += 2)
                row[changes[i]] = changes[i + 1];
            // Contact_UID is set after the changes are applied, so a pair in them cannot override
            // it.
            row["Contact_UID"] = contactUID;
            return row;
        }

        public static Dictionary<int, Dictionary<string, object>> Rows(params Dictionary<string, object>[] rows)
        {
            // The keys start at 3: the first row gets key 3 and the second gets key 4.
            return rows.Select((row, i) => new { row, i }).ToDictionary(r => r.i + 3, r => r.row);
        }

        /// <summary>Changes a contact on the lead server, as another system does.</summary>
        public static void ChangeOnServer(object change)
        {
            ApiClient.Send<List<contact>>("PUT", "contacts", Token, new[] { change });
        }

        /// <summary>A synced contact and the DNC rows of the stand-in's data, saved locally.</summary>
        public static void Seed(PluginManager pluginManager)
        {
            var synced = new contact { contact_UID = "c-1", campaign_UID = CampUID, first_name = "Ivy", email = "taken@x.example", alternate_email = "alt@x.example", title = "CFO", status = "HOT" };
            // c-1 goes in as a new contact, with no updated ones.
            pluginManager.SaveDataToDb(new[] { synced }.AsQueryable(), new contact[0].AsQueryable());
            Database.Insert(pluginManager.ConnectionString, "dnc", new dnc { campaign_UID = CampUID, contact_name = "Eve Marsh", company_name = "Blocked Medical", email = "eve@blocked.example", website = "http://www.blocked.example", website_domain = "blocked.example" }, "id");
        }
    }

    /// <summary>Starts the lead server stand-in on a free port and points the API and, as http_proxy does, the connection check at it.</summary>
    public abstract class ServerTest : IDisposable
    {
        readonly Server server;

        protected ServerTest()
        {
            // Port 0 lets the system choose a free port; the probe is stopped so that the server
            // can bind to that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The data file is read from the current working directory.
            server = new Server(port, "data.json");
            server.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            ApiClient.BaseUrl = "http://127.0.0.1:" + port + "/api/";
        }

        public void Dispose()
        {
            server.Stop();
        }
    }
}
