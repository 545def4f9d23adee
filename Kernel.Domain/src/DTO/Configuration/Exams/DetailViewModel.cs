/*
 * Pairs an exam id with a combined name_code text, and marks both Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class DetailViewModel
    {
        [Required]
        public int id_exam { get; set; }
        [Required]
        public string name_code { get; set; }
    }
}
