/*
 * Pairs a period id with its from-to span as text.
 */
namespace Kernel.Domain.DTO.Configuration.Agreement
{   
    public class PeriodsByAgreement
    {
        public int id_agreement_period {  get; set; }
        public string from_to {  get; set; }

    }
}
