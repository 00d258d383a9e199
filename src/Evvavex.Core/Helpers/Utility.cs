/*
 * Provides the add-in's file log and the mapping between lead-sheet columns and contact fields.
 * Logging appends timestamped lines under a lock. Column lists come from one table of
 * "SheetColumn:field" pairs, so sheet headers and database fields stay in one order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Evvavex.Core.Helpers
{
    public static class Utility
    {
        /// <summary>The add-in's log: ZenmeBex/sync.log in the user's local application data folder.</summary>
        public static readonly string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenmeBex", "sync.log");
        /// <summary>
        /// Serialises appends from threads in this process so that lines do not interleave.
        /// </summary>
        static readonly object logLock = new object();

        // The leads sheet's columns in their order, each with its field of contact.
        static readonly string[] columns =
        {
            "FirstName:first_name", "LastName:last_name", "Email:email", "AlternateEmail:alternate_email", "Title:title",
            "Department:department", "Phone:contact_number", "Fax:fax_number", "Website:website", "CompanyName:company_name",
            "Revenue:revenue", "TeamSize:team_size", "BedCount:bed_count", "Aum:aum", "Type:type", "Specialties:specialties",
            "Vertical:vertical", "Domain1:domain1", "Domain2:domain2", "FoundedYear:founded_year", "CompanySource:company_source",
            "ContactSource:contact_source", "Street:address", "City:city", "State:state", "Zip:zip", "Country:country", "TimeZone:time_zone"
        };

        public static void LogMessage(string message)
        {
            lock (logLock)
            {
                // Creates the folder first, so the first write on a new machine does not fail.
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                // The timestamp is UTC, for example "2000-01-31 13:05:09 " before the message.
                File.AppendAllText(LogFile, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
            }
        }

        public static void LogLine()
        {
            LogMessage(new string('-', 60));
        }

        public static void LogExceptionMessage(string className, string methodName, Exception ex)
        {
            LogMessage(className + "." + methodName + " failed: " + ex);
        }

        public static List<string> GetColumnNames()
        {
            return columns.Select(c => c.Split(':')[0]).ToList();
        }

        public static Dictionary<string, string> GetDBColumnNames()
        {
            // For "Phone:contact_number" the key is Phone and the value is contact_number; a
            // duplicate header would make ToDictionary throw.
            return columns.ToDictionary(c => c.Split(':')[0], c => c.Split(':')[1]);
        }

        public static bool IsValidEmail(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
