/*
 * Ties a work order and one of its exams to a list of ListSpecimen check_forwarded flags.
 */
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ListCheckSpecimen
    {
        public int id_work_order { get; set; }
        public int id_work_order_exam { get; set; }
        public List<ListSpecimen> list_specimensToma { get; set; }

    }
}
