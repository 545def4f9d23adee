/*
 * Company lookup entry with an id, a code and a name.
 */
namespace Kernel.Domain.DTO.Configuration.Companies
{
    public class GetCompanyViewModel
    {
        public int id_company { get; set; }
        public string code { get; set; }
        public string name { get; set; }
    }
}
