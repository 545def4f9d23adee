/*
 * Pairs one report's id, name, description and link with a list of BiList items that hold only
 * id_pbi_report and report.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class Bi
    {
        /// <summary>
        /// Required rejects a null list during model validation but accepts an empty one.
        /// </summary>
        [Required]
        public List<BiList> BiList { get; set; }
        public int id_pbi_report { get; set; }
        public string report { get; set; }
        public string description { get; set; }
        public string link { get; set; }
    }
    public class BiList
    {
        public int id_pbi_report { get; set; }
        public string report { get; set; }

    }
}
