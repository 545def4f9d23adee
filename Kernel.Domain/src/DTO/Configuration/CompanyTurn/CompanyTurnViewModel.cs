/*
 * Holds one company turn by id, code and name; CompanyViewModel refers to it through
 * id_company_turn.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.CompanyTurn
{
    public class CompanyTurnViewModel
    {
        [Required]
        public int id_company_turn { get; set; }
        [Required]
        public string code { get; set; }
        [Required]
        public string name { get; set; }
    }
}
