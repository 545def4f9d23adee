/*
 * One cash-detail row of a work order: nim, amount, method name, fech, hour, user, status and
 * payment ids, flags for company, invoice, full payment and adjustment, the paid amount split by
 * method, the patient name and its abbreviations, and a total.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderDetailCash
    {
        public string? nim { get; set; }
        public decimal amount { get; set; }
        public string? nameMethod { get; set; }
        public string? fech { get; set; }
        public string? name { get; set; }
        public bool? company { get; set; }
        public int status { get; set; }
        public int id_user { get; set; }
        public string? user { get; set; }
        public bool? is_invoice { get; set; }
        public int id_work_order { get; set; }
        public int id_pay_method { get; set; }
        public int id_estatus_order { get; set; }
        public bool is_fullPaid { get; set; }
        public bool? is_adjustP { get; set; }
        /// <summary>
        /// The per-method amounts are nullable decimals, and + on them is lifted, so cash 100 plus
        /// a null credit gives null rather than 100.
        /// </summary>
        public decimal? cash { get; set; }
        public decimal? credit { get; set; }
        public decimal? creditCard { get; set; }
        public decimal? debitCard { get; set; }
        public decimal? electronicTransfer { get; set; }
        public string? namePatiente { get; set; }
        public string? type { get; set; }
        public string? hour { get; set; }
        public string abreviationName { get; set; }
        public string abreviationPaternal { get; set; }
        public string abreviationMaternal { get; set; }
        public decimal total { get; set; }

    }
}
