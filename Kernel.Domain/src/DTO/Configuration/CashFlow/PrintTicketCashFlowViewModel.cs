/*
 * Flat data for a printed cash-flow ticket: business and branch header, the user, the period's
 * start and end as separate date and time strings, first and last nim values, and double amounts
 * that set what the system computed beside what the user captured.
 */
namespace Kernel.Domain.DTO.Configuration.CashFlow
{
    public class PrintTicketCashFlowViewModel
    {
        public string nameCommercialLine { get; set; }
        public string logotipo { get; set; }
        public string rfc { get; set; }
        public string name_branch { get; set; }
        public string address { get; set; }
        public string colony { get; set; }
        public string name_states { get; set; }
        public string name_user { get; set; }
        public string time_ini { get; set; }
        public string time_end { get; set; }
        public string date_ini { get; set; }
        public string date_end { get; set; }
        public string nim_ini { get; set; }
        public string nim_end { get; set; }
        public double amount_total { get; set; }
        public double amount_devolutions { get; set; }
        public double amount_discounts { get; set; }
        public double amout_capture_system { get; set; }
        public double amount_capture_user { get; set; }
        /// <summary>
        /// comments is the only nullable field; every other member is a non-nullable string or a
        /// double.
        /// </summary>
        public string? comments { get; set; }
    }
}
