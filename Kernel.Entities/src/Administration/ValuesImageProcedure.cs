/*
 * Diagnostic text for one classified item of a work order, with an integer status and no
 * navigation properties.
 */
namespace Kernel.Entities.Administration
{
    public class ValuesImageProcedure
    {
        public int id_values_image_procedure { get; set; }
        public string? diagnostic { get; set; }
        public int id_item_clasification { get; set; }
        public int id_work_order { get; set; }
        public int status { get; set; }
    }
}
