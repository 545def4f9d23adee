/*
 * Carries a work order id together with a username and password supplied for that request.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class GetInformationWorkOrder
    {
        public int id_work_order { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }
}
