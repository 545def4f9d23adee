/*
 * Brand record that pairs the local id with an optional external id and a status flag.
 */
namespace Kernel.Domain.DTO.Apis.BrandApi
{
    public class BrandViewApi
    {
        public int id_brand { get; set; }
        public int? id_dalvetix_brand { get; set; }
        public string name { get; set; }
        public bool status { get; set; }
    }
}
