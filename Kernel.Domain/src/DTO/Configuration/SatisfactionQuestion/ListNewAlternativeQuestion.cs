/*
 * An alternative question to create, with its text, numeric type, required and visibility flags,
 * and its own answer options as ListNewAlternativeReagent entries.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.SatisfactionQuestion
{
    public class ListNewAlternativeQuestion
    {
        public string question { get; set; }
        public int type { get; set; }
        public bool required { get; set; }
        public bool visibility { get; set; }
        public List<ListNewAlternativeReagent> ListNewAlternativeReagents { get; set; }
    }
}
