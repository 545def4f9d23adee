/*
 * Agreement payment shapes: a create request with company, user and amount, a row for each payment
 * with its id, and a client view that groups payment rows under each agreement code. Dates and
 * times travel as preformatted strings. ListPayments adds a period label in place of the payment
 * id.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.AgreementPayment
{
    public class CreateAgreementPaymentViewModel
    {
        public int id_agreement { get; set; }
        public int id_company { get; set; }
        public int id_user { get; set; }
        [Column(TypeName = "18,2")]
        public decimal amount { get; set; }
    }

    public class ListAgreementByClient
    {
        public int id_agreement { get; set; }
        public string code_agreement { get; set; }
        public List<ListPayments> ListPayments { get; set; }
    }

    public class ListAgreementPayment
    {
        public int id_agreement_payment { get; set; }
        public int id_user { get; set; }
        public decimal amount { get; set; }
        public string name_user { get; set; }
        public string date { get; set; }
        public string time { get; set; }
    }

    /// <summary>
    /// This row has no id_agreement_payment, so rows from this list cannot be passed to a delete by
    /// id.
    /// </summary>
    public class ListPayments
    {
        public int id_user { get; set; }
        public decimal amount { get; set; }
        public string name_user { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public string periodo { get; set; }
    }
}
