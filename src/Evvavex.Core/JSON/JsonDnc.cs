/*
 * The fields of a Do-Not-Contact entry, without the local id or the campaign.
 */
namespace Evvavex.Core.JSON
{
    public class JsonDnc
    {
        public string contact_name { get; set; }
        public string company_name { get; set; }
        public string email { get; set; }
        public string website { get; set; }
        public string website_domain { get; set; }
    }
}
