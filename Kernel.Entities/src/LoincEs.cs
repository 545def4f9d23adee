/*
 * Maps a second set of LOINC text columns for one code, linked back to Loinc through its own
 * loinc_num. Both sides hold single references, so one Loinc pairs with at most one LoincEs. All
 * text here is declared without ?, unlike most of Loinc.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class LoincEs
    {
        public string loinc_num { get; set; }
        public string component { get; set; }
        public string property { get; set; }
        public string time_aspct { get; set; }
        public string system { get; set; }
        public string scale_typ { get; set; }
        public string method_typ { get; set; }
        public string @class { get; set; }
        public string shortname { get; set; }
        public string long_common_name { get; set; }
        public string RelatedNames2 { get; set; }
        public string LinguisticVariantDisplayName { get; set; }

        [ForeignKey("loinc_num")]
        public Loinc? Loinc { get; set; }
    }
}
