/*
 * Returns a preparation with its transport type's id and name next to its own name and
 * abbreviation.
 */
namespace Kernel.Domain.DTO.Configuration.PreparationTypeTransports
{
    public class PreparationTypeTransportViewModel
    {
        public int id_preparation_type_transport { get; set; }
        public int id_type_transport { get; set; }
        public string name_type_transport { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
    }
}
