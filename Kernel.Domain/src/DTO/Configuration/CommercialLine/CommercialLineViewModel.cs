/*
 * Commercial line read model with local and id_dalvetix ids, short and long names, RFC, theme
 * color, postal code, and tax regime id, code and name.
 */
namespace Kernel.Domain.DTO.Configuration.CommercialLine
{
    public class CommercialLineViewModel
    {
        public int id_commercial_line { get; set; }
        public int id_dalvetix_commercial_line { get; set; }
        public string short_name { get; set; }
        public string long_name { get; set; }
        public string rfc { get; set; }
        public string theme_color { get; set; }
        public string? cp { get; set; }
        public int? id_tax_regime { get; set; }
        public string? code_tax_regime { get; set; }
        public string? name_tax_regime { get; set; }
        /// <summary>
        /// type_person is a bool here, while ListBusinessNameModel stores type_person as an int.
        /// </summary>
        public bool type_person { get; set; }
    }
}
