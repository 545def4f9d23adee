/*
 * Stored series and folio setting; folios start at initial_folio, and final_folio may be null. The
 * branch id is spelled id_brach here, against id_branch in the create and view models.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi.SettingsSeriesFolios
{
    public class SettingsSeriesFoliosModel
    {
        public int id_invoice_settings { get; set; }
        public int? id_commercial_line { get; set; }
        public int? id_brach { get; set; }
        public int id_type_document { get; set; }
        public string code { get; set; }
        public string serie { get; set; }
        public int initial_folio { get; set; }
        public int? final_folio { get; set; }
        public bool is_default { get; set; }
    }
}
