/*
 * An area with its own id, an external id and a name.
 */
namespace Kernel.Domain.DTO.Configuration.Areas
{
    public  class AreaViewModel
    {
        
        public int id_area { get; set; }
        public int id_external { get; set; }
        public string name { get; set; }
    }
}
