/*
 * Returns a printer point without its password, since this shape has no password member.
 */
namespace Kernel.Domain.DTO.Configuration.PrinterPoints
{
    public class PrinterPointViewModel
    {
        public int id_printer_point { get; set; }
        public string name { get; set; }
        public string username { get; set; }
    }
}
