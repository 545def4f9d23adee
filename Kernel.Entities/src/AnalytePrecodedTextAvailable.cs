/*
 * Joins an analyte precoded text to one precoded text using plain int keys. It declares no
 * navigations, so neither side can be loaded from this class.
 */
using System;

namespace Kernel.Entities.Configuration
{
    public class AnalytePrecodedTextAvailable: ICreate, IUpdate, ISoftDelete
    {
        public int id_analyte_precoded_text_available { get; set; }
        public int id_analyte_precoded_text { get; set; }
        public int id_precoded_text { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
