/*
 * Filters for a metadata search: rfc, a date range given as strings, and a type_reception value.
 * The cancellation filter is a nullable bool, so it can be true, false or left null.
 */
namespace Kernel.Domain.DTO.Configuration.Metadata
{
    public class SearchMetadataViewModel
    {
        public string rfc { get; set; }
        public string date_start { get; set; }
        public string date_end { get; set; }
        public bool? cancellation { get; set; }
        public string type_reception { get; set; }
    }
}
