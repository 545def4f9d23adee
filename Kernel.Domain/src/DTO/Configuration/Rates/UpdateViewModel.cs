/*
 * Input for editing a rate: a required id, name and abbreviation, optional commercial line, branch
 * and rate type ids, and the default flag.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Rates
{
    public class UpdateViewModel
    {
        [Required]
        public int id_rate { get; set; }
        public int? id_commercial_line { get; set; }
        public int? id_branch { get; set; }
        public int? id_type_rate { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        public string abbreviation { get; set; }
        public bool default_rate { get; set; }
    }
}
