namespace Kernel.Domain.DTO.Configuration.Company
{
    public class CompanyModel
    {
        public int id_company { get; set; }
        public string comercial_name { get; set; }
    }
}
