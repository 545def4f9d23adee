/*
 * An existing test range to update, identified by its own id and its agreement test, with its
 * bounds and percentage.
 */
namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class UpdateListTestRangesViewModel
    {
        public int id_agreement_test_range { get; set; }
        public int id_agreement_test { get; set; }
        public int min { get; set; }
        public int? max { get; set; }
        public float percentage { get; set; }
    }
}
