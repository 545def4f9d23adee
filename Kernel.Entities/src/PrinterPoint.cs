/*
 * A named printer point with a username and a password hash and salt stored as byte arrays, not
 * the password itself.
 */
namespace Kernel.Entities.Configuration
{
    public class PrinterPoint
    {
        public int id_printer_point { get; set; }
        public string? name { get; set; }
        public byte[] password_hash { get; set; }
        public byte[] password_salt { get; set; }
        public string? username { get; set; }
    }
}
