/*
 * Carries an edit to a printer point, including a password, with no validation on any field.
 */
namespace Kernel.Domain.DTO.Configuration.PrinterPoints
{
    public class UpdateViewModel
    {
        public int id_printer_point { get; set; }
        public string name { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }
}
