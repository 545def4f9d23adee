/*
 * Carries an agreement's numeric id together with its code and status, both as nullable strings.
 */
namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class AgreementByCompany
    {
        public int id_agreement { get; set; }
        public string? code { get; set; }
        public string? status { get; set; }
    }
}
