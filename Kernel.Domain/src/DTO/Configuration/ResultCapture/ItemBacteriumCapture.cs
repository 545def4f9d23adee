/*
 * One bacterium result to save for a work order exam, with quantity text and units, an optional
 * identification test, and the antibiogram text.
 */
namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class ItemBacteriumCapture
    {
        public int id_bacterium { get; set; }
        public int id_work_order_exam { get; set; }
        public string cantidad_texto { get; set; }
        public string cantidad_unidades { get; set; }
        public int? id_mic_identification_test { get; set; }
        public string antibiogram { get; set; }
    }
}
