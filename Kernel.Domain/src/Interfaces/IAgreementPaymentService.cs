/*
 * Agreement payment operations: create and delete single payments, list the payments of one
 * agreement for a period number, and list the agreements of a company with their payments grouped
 * under each.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.AgreementPayment;

namespace Kernel.Domain.Interfaces
{
    public interface IAgreementPaymentService
    {
        Task Create(CreateAgreementPaymentViewModel model);
        Task<List<ListAgreementPayment>> List(int id_agreement, int number_period);
        Task Delete(int id_agreement_payment);
        Task<List<ListAgreementByClient>> ListAgreements(int id_company);
    }
}
