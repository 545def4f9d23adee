/*
 * Update input that groups ListUpdateProfilesExam rows under one commercial line id.
 */
using Kernel.Entities.Configuration;
using System.Collections.Generic;
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ListUpdateProfileCommercialLines
    { 
        public int id_commercial_line { get; set; }
        public List<ListUpdateProfilesExam> exams { get; set; }
    }
}
