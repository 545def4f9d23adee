/*
 * Returns one specimen origin with its ids and a nullable display name beside each. Among the ids
 * only id_preparation_type_transport can be null, matching the create model, where it is the one
 * optional id.
 */
namespace Kernel.Domain.DTO.Configuration.SpecimenOrigins
{
    public class SpecimenOriginViewModel
    {
        public int id_specimen_origin { get; set; }
        public int id_specimen { get; set; }
        public int id_specimen_provenance { get; set; }
        public int id_type_transport { get; set; }
        public int? id_preparation_type_transport { get; set; }
        public string? name { get; set; }
        public string? abbreviation { get; set; }
        public string? name_especimen { get; set; }
        public string? name_specimen_provenances { get; set; }
        public string? name_type_transport { get; set; }
        public string? name_preparation_type_transport { get; set; }
    }
}
