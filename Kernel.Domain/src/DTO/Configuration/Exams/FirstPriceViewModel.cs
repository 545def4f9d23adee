/*
 * A starting price for an exam on one commercial line, with that line's short name. Both the exam
 * create and update models hold lists of these.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class FirstPriceViewModel
    {
        [Required]
        public int id_commercial_line { get; set; }
        public string short_name { get; set; }
        [Required]
        [Column(TypeName = "18,4")]
        public decimal price_commercial_line { get; set; }
        


    }
}
