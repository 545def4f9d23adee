/*
 * Edits a quote's observations and test lines. The list is nullable, and an id_quoter of 0 still
 * passes Required.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class UpdateViewModel
    {
        [Required]
        public int id_quoter { get; set; }
        public string observations { get; set; }
        public List<ListUpdateQuoterTest>? ListQuoterTests { get; set; }
    }
}
