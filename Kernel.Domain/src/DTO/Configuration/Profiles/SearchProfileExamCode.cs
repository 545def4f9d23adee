/*
 * Carries a single id_code string, which is null until set.
 */
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class SearchProfileExamCode
    {
        public string id_code { get; set; }

    }
}
