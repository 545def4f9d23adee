/*
 * A file queued for a printer point. is_document flags its kind, and printed_at stays null until a
 * print time is set.
 */
namespace Kernel.Entities.Configuration
{
    public class PrinterTask
    {
        public int id_printer_task { get; set; }
        public string? filename { get; set; }
        public int id_printer_point { get; set; }
        public bool is_document { get; set; }
        public DateTime? printed_at { get; set; }
    }
}
