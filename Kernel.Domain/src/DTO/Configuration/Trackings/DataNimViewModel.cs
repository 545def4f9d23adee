/*
 * Request data for one nim, paired with the ids of the section, process, user and branch involved.
 */
namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class DataNimViewModel
    {
        #region PROPERTIES
        public string nim { get; set; }
        public int id_section { get; set; }
        public int id_process { get; set; }
        public int id_user { get; set; }
        public int id_branch { get; set; }
        #endregion
    }
}
