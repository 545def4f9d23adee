/*
 * Input for updating a profile by id_profile: name, abbreviation, code, curve and critic flags,
 * and exam rows grouped by commercial line.
 */
using System.Collections.Generic;
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class UpdateViewModel
    {
        public int id_profile { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        public string code { get; set; }
        public bool is_curve { get; set; }
        public bool is_critic { get; set; }
        public List<ListUpdateProfileCommercialLines> listProfileCommercialLines { get; set; }

    }
}
