/*
 * Document type catalog entry holding only an id and a name.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi.Catalogs
{
    public class ListTypeDocument
    {
        public int id_type_document { get; set; }
        public string name { get; set; }
    }
}
