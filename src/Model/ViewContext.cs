/*
 * Carries the campaign UID and employee id for the view.
 */
namespace ZenmeBex.Model
{
    public class ViewContext
    {
        public string CampUID { get; set; }
        public int EmployeeID { get; set; }
    }
}
