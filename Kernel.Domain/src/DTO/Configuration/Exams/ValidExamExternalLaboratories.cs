/*
 * An external laboratory for an exam, with its price id, name and decimal price.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ValidExamExternalLaboratories
    {
        public int id_external_laboratory { get; set; }
        public int id_price { get; set; }
        public string name_external_laboratory { get; set; }
        public decimal price { get; set; }
    }
}
