/*
 * Pairs a print type id with its print_type name string.
 */
namespace Kernel.Domain.DTO.Configuration.PrintType
{
    public class PrintTypeViewModel
    {
         public int id_print_type { get; set; }
         public string print_type { get; set; }
    }
}
