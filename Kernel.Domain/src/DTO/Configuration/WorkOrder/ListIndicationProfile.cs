/*
 * Groups a profile's exams by the profile's code and name, and each exam holds its own list of
 * indication texts.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListIndicationProfile
    {
        public string code { get; set; }
        public string name { get; set; }
        public List<ListIndications> list_indications { get; set; }
    }
}
