/*
 * Fields returned by OCR: curp, name, both surnames, birthday and name_ine, all kept as strings.
 */
namespace Kernel.Domain.DTO.Configuration.OCR
{
    public class OCRIneReturn
    {
        public string curp { get; set; }
        public string name { get; set; }
        public string paternal_surname { get; set; }
        public string maternal_surname { get; set; }
        public string birthday { get; set; }
        public string name_ine { get; set; }
    }
}
