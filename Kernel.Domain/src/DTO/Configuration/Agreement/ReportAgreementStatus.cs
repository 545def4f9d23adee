/*
 * Summarizes an agreement's account status. It holds chart series per transaction type and totals
 * for balance, overdue, current, positive balance and paid. The agreement's name, id, payment
 * method, payment condition and optional financing method id come with it.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class ReportAgreementStatus
    {
        public List<ReportSeriesAgreementStatus> series { get; set; }
        public string payment_condition { get; set; }
        public decimal total_balance { get; set; }
        public decimal total_overdue {  get; set; }
        public decimal current_total {  get; set; }
        public decimal positive_balance { get; set; }
        public decimal balance_paid {  get; set; }
        public string name_agreement {  get; set; }
        public int id_agreement {  get; set; }
        public string payment_method {  get; set; }
        public int? id_financing_method {  get; set; }
    }
}
