/*
 * Holds two lists: profiles that carry their own nested exams, and exams held directly.
 */
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ListExamAndProfile
    {
        public List<ItemProfileSample> profiles { get; set; }
        public List<ItemExamSample> exams { get; set; }
    }
}
