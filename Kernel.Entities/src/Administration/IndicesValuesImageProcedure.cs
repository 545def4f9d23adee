/*
 * Row tied by id to a work order and to one ValuesImageProcedure row, with text fields and an
 * integer status.
 */
namespace Kernel.Entities.Administration
{
    public class IndicesValuesImageProcedure
    {
        public int id_index_image_procedure { get; set; }
        public int id_values_image_procedure { get; set; }
        public int id_work_order { get; set; }
        public string? indice_radiologico { get; set; }
        /// <summary>
        /// order_by is text, so sorting on it puts "10" before "2".
        /// </summary>
        public string? order_by { get; set; }
        public int status { get; set; }
        public string? title { get; set; }
    }
}
