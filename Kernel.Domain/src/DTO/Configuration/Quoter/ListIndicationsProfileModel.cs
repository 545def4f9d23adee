/*
 * Groups per-test indication lists under a profile name, which nests ListIndicationsModel one
 * level deeper.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class ListIndicationsProfileModel
    {
        public string? name_profile { get; set; }
        public List<ListIndicationsModel> listIndications { get; set; }
    }
}
