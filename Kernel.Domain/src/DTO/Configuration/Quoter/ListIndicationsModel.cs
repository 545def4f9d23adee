/*
 * A test name paired with its list of indication texts; the name may be null.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Quoter
{
    public class ListIndicationsModel
    {
        public string? name_test { get; set; }
        public List<string> listIndications { get; set; }
    }
}
