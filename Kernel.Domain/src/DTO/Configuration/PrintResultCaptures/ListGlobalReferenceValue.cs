/*
 * Attaches a block of text to one exam, which it names both by id and by name.
 */
namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class ListGlobalReferenceValue
    {
        public int id_exam { get; set; }
        public string name_exam { get; set; }
        public string text  { get; set; }
    }
}
