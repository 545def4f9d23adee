using Kernel.Entities.Configuration;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Profiles
{
    /// <summary>
    /// One exam (or nested package) of a package found by ProfileService.FindProfileId, with its priced
    /// commercial lines.
    /// </summary>
    public class ProfileExamsFindViewModel
    {
        public int id_exam { get; set; }
        public int id_profile_exam { get; set; }
        public int? order { get; set; }
        public bool is_profile { get; set; }
        public ExamFindViewModel exam { get; set; }
        public List<Profile_comercial_line> commercial_line_lines { get; set; }
    }
}
