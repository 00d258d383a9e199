/*
 * Static helpers for date formatting, a server reachability check and a fixed status-name lookup.
 * Both date formatters follow the same steps: parse, convert to UTC, then format. If the input is
 * empty or cannot be parsed, they fall back to returning the input string.
 */
using System.Collections.Generic;
using System;
using System.Net;
using Excel = Microsoft.Office.Interop.Excel;
using Evvavex.Core.Helpers;

namespace ZenmeBex.Helpers
{
    public class Utilities
    {
        /// <summary>
        /// Parses with the current culture, converts to UTC and formats as two-digit month and day,
        /// four-digit year, and 24-hour hours and minutes. A string without an offset is treated as
        /// local time before the conversion. Null or empty input is returned unchanged, and
        /// unparseable input is logged and also returned unchanged.
        /// </summary>
        internal static string FormatDateTime(string dateTime)
        {
            try
            {
                if (!string.IsNullOrEmpty(dateTime))
                {
                    try
                    {
                        var dt = DateTime.Parse(dateTime).ToUniversalTime();
                        return string.Format("{0:MM/dd/yyyy HH:mm}", dt);
                    }
                    catch (Exception ex)
                    {
                        Utility.LogExceptionMessage("Utilities", "FormatDateTime", ex);
                    }
                } return dateTime;
            }
            catch (Exception ex)
            {
                Utility.LogExceptionMessage("Utilities", "FormatDateTime", ex);
                return null;
            }
        }

        /// <summary>
        /// Follows the same steps as FormatDateTime but formats as full month name, two-digit day
        /// and four-digit year, dropping the time of day.
        /// </summary>
        internal static string FormatDate(string dateTime)
        {
            try
            {
                if (!string.IsNullOrEmpty(dateTime))
                {
                    try
                    {
                        var dt = DateTime.Parse(dateTime).ToUniversalTime();
                        return string.Format("{0:MMMM dd, yyyy}", dt);
                    }
                    catch (Exception ex)
                    {
                        Utility.LogExceptionMessage("Utilities", "FormatDate", ex);
                    }
                } return dateTime;
            }
            catch (Exception ex)
            {
                Utility.LogExceptionMessage("Utilities", "FormatDate", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns true as soon as a read stream to the fixed site opens, and both the client and
        /// the stream are disposed. Any exception, whether a name lookup failure or an HTTP error
        /// status, is logged and yields false.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                {
                    using (var stream = client.OpenRead("http://app.leadsync.example"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.LogExceptionMessage("Utilities", "CheckForInternetConnection", ex);
                return false;
            }
        }

        /// <summary>
        /// Builds a new dictionary on every call, mapping upper-case status names to numeric code
        /// strings. Keys use the default case-sensitive comparer, so "Hot" is not found, and
        /// looking up an unknown name with the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> evvavexLeadsStatusDict()
        {
            Dictionary<string, string> leadsStatus = new Dictionary<string, string>
            {
                {"FRESH","0"},
                {"HOT","2"},
                {"NEW","3"},
                {"NEGATIVE","4"},
                {"COLD","5"},
                {"QUALIFIED","6"},
                {"DISQUALIFIED","7"},
                {"ACCEPTED","8"},
                {"REJECTED","9"},
                {"SCHEDULED","10"},
                {"RESCHEDULED","11"},
                {"MEETING DONE","12"},
                {"NO SHOW","13"},
                 {"TO BE SCHEDULED","14"},
                {"IGNORE","15"},
                {"UNDER DISPUTE","16"},
                {"DISPUTE RESOLVED","17"}
            };
            return leadsStatus;
        }
    }
}
