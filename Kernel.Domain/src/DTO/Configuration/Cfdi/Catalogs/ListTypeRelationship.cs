/*
 * Relationship type catalog entry with an id, a code and a name for related CFDI.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi.Catalogs
{
    public class ListTypeRelationship
    {
        public int id_type_releationship { get; set; }
        public string code { get; set; }
        public string name { get; set; }
    }
}
