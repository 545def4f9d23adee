/*
 * Describes a sampling visit for a quotation: date, sampler user, client name, optional firm
 * fields for sampler, client and supervisor, an optional plan and observations, and timestamps;
 * detail samples link to it.
 */
namespace Kernel.Entities.Configuration.Micro
{
    public class Sampling : ICreate, IUpdate, ISoftDelete
    {
        public int id_mic_sampling { get; set; }
        public int id_quoter { get; set; }
        public DateTime date_sampling { get; set; }
        public string? observations { get; set; }
        public int id_user_sampler { get; set; }
        public string? firm_sampler { get; set; }
        public string name_client { get; set; }
        public string? firm_client { get; set; }
        public string? firm_superv { get; set; }
        public string? sampling_plan { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
