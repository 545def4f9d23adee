/*
 * Returns an alert flag together with a list of imaging document strings.
 */
using System.Collections.Generic;
namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class ReturnPainResults
    {
        public bool is_alertResult { get; set; }
        public List<string> ListImaaginingDocuments { get; set; }
    }
}
