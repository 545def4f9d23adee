/*
 * Holds a company's agreement entities with chart series and labels, plus a total count and a
 * filtered count.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class GetAllAgreementsCompany
    {
        public List<decimal> series { get; set; }
        public List<string> labels { get; set; }
        public List<Kernel.Entities.Configuration.Agreement> agreements { get; set; }
        public int total { get; set; }
        public int totalFiltered { get; set; }
    }
}
