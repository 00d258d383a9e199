using System.Windows.Forms;
using Evvavex.Core.Helpers;

namespace ZenmeBex.Forms
{
    /// <summary>The campaign's sync window: shows how the sync goes.</summary>
    public class CampaignDetailsForm : Form
    {
        /// <summary>The open campaign workbook's path.</summary>
        public static string browseFileName;
        public static string total_sync_time;
        readonly Label lblSyncStatus = new Label { Dock = DockStyle.Fill };

        public CampaignDetailsForm()
        {
            Text = "Campaign details";
            Controls.Add(lblSyncStatus);
        }

        public void SyncStatusMessage(string message)
        {
            lblSyncStatus.Text = message;
            Utility.LogMessage(message);
        }
    }
}
