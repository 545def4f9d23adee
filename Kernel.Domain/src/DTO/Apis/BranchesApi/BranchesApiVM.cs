/*
 * Branch payloads for the external API. The read shape holds the local id_branch beside the
 * external ids. The create and update shapes carry only external keys, contact, address and
 * process-center data.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Apis.BranchesApi
{
    public class BranchViewModelApi
    {
        public int id_branch { get; set; }
        public int id_dalvetix_commercial_line { get; set; }
        public int id_state { get; set; }
        public int? id_dalvetix_branch { get; set; }
        public int? id_municipality { get; set; }
        public string name { get; set; }
        public string number_phone { get; set; }
        public string email { get; set; }
        public string address { get; set; }
        public string colony { get; set; }
        public int? cp { get; set; }
        /// <summary>
        /// The read shape holds toma as a bool, but the create and update shapes take it as a
        /// string, so callers must convert between the two forms.
        /// </summary>
        public bool toma { get; set; }
        public string? whatsapp_phone { get; set; }
        public int id_process_center { get; set; }
    }

    public class CreateViewModelApi
    {
        /// <summary>
        /// Only the create shape has a nullable local commercial line id as well as the external
        /// one. id_municipality is mandatory here, but nullable in the read and update shapes.
        /// </summary>
        public int? id_commercial_line { get; set; }
        public int id_dalvetix_commercial_line { get; set; }
        public int? id_dalvetix_branch { get; set; }
        public int id_state { get; set; }
        public int id_municipality { get; set; }
        public string name { get; set; }
        public string number_phone { get; set; }
        public string email { get; set; }
        public string address { get; set; }
        public string colony { get; set; }
        public int? cp { get; set; }
        public string? whatsapp_phone { get; set; }
        public string toma { get; set; }
        public int id_process_center { get; set; }
    }

    /// <summary>
    /// The update is keyed by id_dalvetix_branch, so that id must be known.
    /// </summary>
    public class UpdateViewModelApi
    {
        public int id_dalvetix_branch { get; set; }
        public int id_dalvetix_commercial_line { get; set; }
        public int id_state { get; set; }
        public int? id_municipality { get; set; }
        public string name { get; set; }
        public string number_phone { get; set; }
        public string email { get; set; }
        public string address { get; set; }
        public string colony { get; set; }
        public string whatsapp_phone { get; set; }
        public string toma { get; set; }
        public int? cp { get; set; }
        public int id_process_center { get; set; }
    }
}
