/*
 * Series and folio setting for display, which adds the commercial line, branch and document type
 * names to their ids.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi.SettingsSeriesFolios
{
    public class SettingsSeriesFoliosViewModel
    {
        public int id_invoice_settings { get; set; }
        public int? id_commercial_line { get; set; }
        public int? id_branch { get; set; }
        public int id_type_document { get; set; }
        /// <summary>
        /// name_commercial_line and name_branch are non-nullable strings even though their ids are
        /// nullable.
        /// </summary>
        public string name_commercial_line { get; set; }
        public string name_branch { get; set; }
        public string name_type_document { get; set; }
        public string code { get; set; }
        public string serie { get; set; }
        public int initial_folio { get; set; }
        public int? final_folio { get; set; }
        public bool is_default { get; set; }
    }
}
