/*
 * Statement for a client's agreement. It holds the agreement's ids, contract number, validity and
 * payment terms, the sales and payment contacts, the company and pay method names, the limit and
 * used amounts, period counters, and the agreement's transactions.
 */
using System.Collections.Generic;
using Kernel.Domain.DTO.Configuration.Agreement;

namespace Kernel.Domain.DTO.Configuration.Reports
{
	public class StatementByClientViewModel
    {

		public int id_agreement { get; set; }
		public int id_company { get; set; }
		public int id_pay_method { get; set; }
		public int id_commercial_line { get; set; }
		public int id_use_cfdi { get; set; }
		public int id_financing_methods { get; set; }
		/// <summary>
		/// contract_number is an int here, while ListDetailPercentageAgreementsViewModel carries it
		/// as a string, so a mapping between the two needs a conversion.
		/// </summary>
		public int contract_number { get; set; }
		public string validity { get; set; }
		public string payment_terms { get; set; }
		public string sales_name { get; set; }
		public string sales_phone { get; set; }
		public string sales_email { get; set; }
		public string payment_name { get; set; }
		public string payment_phone { get; set; }
		public string payment_email { get; set; }
		public string observations { get; set; }
		public string seller_name { get; set; } = null;
		public bool status { get; set; }
		public string name_company { get; set; }
		public string code_company { get; set; }
		public string name_pay_method { get; set; }
		public string abbrevition_pay_method { get; set; }
		public float limit { get; set; }
		public float used { get; set; }
		/// <summary>
		/// cont_periods and number_period are plain ints, so an unset value reads as 0 rather than
		/// missing.
		/// </summary>
		public int cont_periods { get; set; } 
		public int number_period { get; set; }
        public List<TransactionAgreement> listTransactions { get; set; }
    }
}
