/*
 * An identification test with its id, a name and a description, none of them validated.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Micro.IdentificationTests
{
    public class IdentificationTestModel
    {
        public int id_mic_identification_test { get; set; }
        public string name { get; set; }
        public string description { get; set; }
    }
}
