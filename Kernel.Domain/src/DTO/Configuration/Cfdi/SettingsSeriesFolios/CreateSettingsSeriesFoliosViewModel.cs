/*
 * Input for a new series and folio setting; the commercial line and branch ids are optional, and
 * final_folio can be left open.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi.SettingsSeriesFolios
{
    public class CreateSettingsSeriesFoliosViewModel
    {
        public int? id_commercial_line { get; set; }
        public int? id_branch { get; set; }
        public int id_type_document { get; set; }
        public string code { get; set; }
        public string serie { get; set; }
        public int initial_folio { get; set; }
        public int? final_folio { get; set; }
        public bool is_default { get; set; }

    }
}
