/*
 * Named, described identification-test row, keyed on id_mic_identification_test and exposed as
 * IdentificationTests.
 */
namespace Kernel.Entities.Configuration
{
    public class IdentificationTest
    {
        public int id_mic_identification_test { get; set; }
        public string? description { get; set; }
        public string? name { get; set; }
    }
}
