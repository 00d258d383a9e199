using System;
using System.Collections.Specialized;
using Excel = Microsoft.Office.Interop.Excel;
using Evvavex.Core.BusinessLogic;
using Evvavex.Core.DAL.API;
using Evvavex.Core.Helpers;
using Evvavex.Core.Services.Dtos.Api;
using ZenmeBex.Forms;
using ZenmeBex.Helpers;

namespace ZenmeBex
{
    /// <summary>
    /// The add-in: Excel calls Application_WorkbookOpen when a campaign workbook opens. The employee, campaign, token and
    /// local database come from the host's appSettings (EmployeeID, CampUID, Token, DatabasePath, and ApiBaseUrl for another
    /// lead server); the sign-in is not part of this code.
    /// </summary>
    public class ThisAddIn
    {
        readonly NameValueCollection appSettings;

        public ThisAddIn(NameValueCollection appSettings)
        {
            this.appSettings = appSettings;
        }

        public void Application_WorkbookOpen(Excel.Workbook wb)
        {
            try
            {
                // A missing or non-numeric EmployeeID makes int.Parse throw. The catch logs it and
                // no sync runs.
                var pluginManager = new PluginManager
                {
                    EmployeeID = int.Parse(appSettings["EmployeeID"]),
                    CampUID = appSettings["CampUID"],
                    UserInfo = new UserInfo { Token = appSettings["Token"] },
                    ConnectionString = "Data Source=" + appSettings["DatabasePath"]
                };
                // BaseUrl is static, so this applies to every later API call in the process.
                // Without the setting, the current value stays.
                ApiClient.BaseUrl = appSettings["ApiBaseUrl"] ?? ApiClient.BaseUrl;
                CampaignDetailsForm.browseFileName = wb.FullName;
                bool isFirstLogin = ActiveSheetWrapper.CheckIsFirstLogin(pluginManager);
                new ActiveSheetWrapper(pluginManager, (Excel.Worksheet)wb.Sheets[1]).Instance_OnLoginMessage(wb, pluginManager, isFirstLogin);
            }
            catch (Exception ex)
            {
                // Errors are logged here and never reach Excel.
                Utility.LogExceptionMessage("ThisAddIn", "Application_WorkbookOpen", ex);
            }
        }
    }
}
