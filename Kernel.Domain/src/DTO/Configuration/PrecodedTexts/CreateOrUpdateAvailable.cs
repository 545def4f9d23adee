/*
 * Holds precoded-text requests: an entry used for reordering, and an analyte with a list of
 * available texts, each given with its type id. list_availables stays null unless the client sends
 * it.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.PrecodedTexts
{
    public class ChangeOrderPrecodedText
    {
        public int id { get; set; }
        public int id_precoded_text { get; set; }
        public string title { get; set; }
    }

    public class CreateOrUpdateAvailable
    {
        public int id_analyte { get; set; }
        public int id_analyte_precoded_text { get; set; }
        public List<ElementAnalytePrecodedText> list_availables { get; set; }
    }

    public class ElementAnalytePrecodedText
    {
        public int id_precoded_text { get; set; }
        public int id_type_precoded_text { get; set; }
    }
}
