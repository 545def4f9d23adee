/*
 * Maps one LOINC code row identified by the text loinc_num, with its descriptive columns, ranks
 * and status fields, plus an optional LoincEs row. Unlike most entities here, it implements none
 * of ICreate, IUpdate or ISoftDelete, so it has no created, updated or deleted times.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Entities.Configuration
{
    public class Loinc
    {
        [Required]
        public string loinc_num { get; set; }
        public string? component { get; set; }
        public string? property { get; set; }
        public string? time_aspct { get; set; }
        public string? system { get; set; }
        public string? scale_typ { get; set; }
        public string? method_typ { get; set; }
        /// <summary>
        /// class is a C# keyword, so the @ prefix lets the property be named class; the name EF
        /// Core sees has no @.
        /// </summary>
        public string? @class { get; set; }
        public string? VersionLastChanged { get; set; }
        public string? chng_type { get; set; }
        public string? DefinitionDescription { get; set; }
        public string? status { get; set; }
        public string? consumer_name { get; set; }
        /// <summary>
        /// classtype and the three rank fields are non-nullable ints, so a NULL in those columns
        /// cannot be read into them; such rows need a number such as 0.
        /// </summary>
        public int classtype { get; set; }
        public string? formula { get; set; }
        public string? exmpl_answers { get; set; }
        public string? survey_quest_text { get; set; }
        public string? survey_quest_src { get; set; }
        public string? unitsrequired { get; set; }
        public string? submitted_units { get; set; }
        public string? relatednames2 { get; set; }
        public string? shortname { get; set; }
        public string? order_obs { get; set; }
        public string? cdisc_common_tests { get; set; }
        public string? hl7_field_subfield_id { get; set; }
        public string? external_copyright_notice { get; set; }
        public string? example_units { get; set; }
        public string? long_common_name { get; set; }
        public string? UnitsAndRange { get; set; }
        public string? example_ucum_units { get; set; }
        public string? example_si_ucum_units { get; set; }
        /// <summary>
        /// status_reason and the strings from ExternalCopyrightLink onward are declared without ?,
        /// unlike the other text fields; in a nullable context EF Core treats them as required
        /// columns.
        /// </summary>
        public string status_reason { get; set; }
        public string? status_text { get; set; }
        public string? change_reason_public { get; set; }
        public int common_test_rank { get; set; }
        public int common_order_rank { get; set; }
        public int common_si_test_rank { get; set; }
        public string? hl7_attachment_structure { get; set; }
        public string ExternalCopyrightLink { get; set; }
        public string PanelType { get; set; }
        public string AskAtOrderEntry { get; set; }
        public string AssociatedObservations { get; set; }
        public string VersionFirstReleased { get; set; }
        public string ValidHL7AttachmentRequest { get; set; }
        public string DisplayName { get; set; }
        
        /// <summary>
        /// virtual lets EF Core lazy-loading proxies override this navigation when that feature is
        /// enabled. It is the other end of LoincEs.Loinc.
        /// </summary>
        virtual public LoincEs? LoincEs { get; set; }
    }
}
