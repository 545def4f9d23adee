/*
 * A section given by id and name.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ListSectionsWorkSheetDay
    {
        public int id_section { get; set; }
        public string name { get; set; }
    }
}
