/*
 * Selects a company, an agreement and an agreement period, with a flag for emailing the result.
 */
namespace Kernel.Domain.DTO.Configuration.Reports
{
	public class GetInformationStamentTransactions
	{
		public int id_company { get; set; }
		public int id_agreement { get; set; }
		public int id_agreement_period { get; set; }
		public bool send_email { get; set; }
	}
}
