/*
 * Carries a new status for an agreement along with the id of the user authorizing the change.
 */
namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class UpdateStatusViewModel
    {
        public int id_agreement { get; set; }
        public bool status { get; set; }
        public int id_user_authorize { get; set; }
    }
}
