/*
 * Carries a status text and a message text as a reply.
 */
namespace Kernel.Domain.DTO.Configuration.ExamProductionCost
{
    public class DetailViewModel
    {
        public string estatus { get; set; }
        public string mensaje { get; set; }
    }
}
