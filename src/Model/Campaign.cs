using Evvavex.Core.Domain;

namespace ZenmeBex.Model
{
    /// <summary>A campaign as the add-in shows it: the stored campaign and whether it is the open one.</summary>
    public class Campaign : campaign
    {
        /// <summary>
        /// False by default; nothing in this class sets it.
        /// </summary>
        public bool IsCurrent { get; set; }
    }
}
