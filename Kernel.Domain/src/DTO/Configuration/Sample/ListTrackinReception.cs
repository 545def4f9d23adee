/*
 * Carries a date range as two strings, together with an exam name, a section name and the
 * section's numeric id.
 */
namespace Kernel.Domain.DTO.Configuration.Sample
{
    public class ListTrackinReception
    {
        public string initFech { get; set; }
        public string finallyFech { get; set; }
        public string nameExam { get; set; }
        public string nameSection { get; set; }
        public int    idSection { get; set; }
    }

}
