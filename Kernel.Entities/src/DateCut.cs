/*
 * Initial date for one branch, stored under its own id.
 */
namespace Kernel.Entities.Configuration
{
    public class DateCut
    {
        public int id_date_cut { get; set; }
        public int id_branch { get; set; }
        public DateTime initial_date { get; set; }
    }
}
