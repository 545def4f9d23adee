/*
 * Links a work-order exam to a return reason id, together with an origen string.
 */
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class CreateViewRefusedGlobal
    {
        public int id_work_order_exam { get; set; }
        public int id_return_reason { get; set; }
        public string origen {get; set;}
    }
}
