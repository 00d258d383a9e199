// Does Excel's part and no more: makes the campaign workbook (sheets "Leads" and "DNC") at the path it is given,
// hands it to the add-in as Excel does when a workbook opens, and saves it. Settings: App.config.
// Usage: mono Example.exe WORKBOOK_PATH
using System.Configuration;
using System.IO;
using Microsoft.Office.Interop.Excel;
using ZenmeBex;

public static class Program
{
    public static void Main(string[] args)
    {
        var workbook = new Workbook(Path.GetFullPath(args[0]), "Leads", "DNC");
        new ThisAddIn(ConfigurationManager.AppSettings).Application_WorkbookOpen(workbook);
        workbook.Save();
    }
}
