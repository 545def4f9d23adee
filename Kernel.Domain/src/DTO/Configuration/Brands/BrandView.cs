/*
 * Brand record carrying both its local id and its id_dalvetix counterpart, plus status.
 */
namespace Kernel.Domain.DTO.Configuration.Brands
{
    public class BrandView
    {
        public int id_brand { get; set; }
        public int id_dalvetix_brand { get; set; }
        public string name { get; set; }
        public string status { get; set; }
    }
}
