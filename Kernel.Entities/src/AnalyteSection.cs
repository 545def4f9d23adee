/*
 * Links an analyte section id to one section, which loads through the Section navigation on
 * id_section.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    /// <summary>Section an analyte is captured under (ExamService.MobileCapture).</summary>
    public class AnalyteSection
    {
        public int id_analyte_section { get; set; }
        public int id_section { get; set; }

        [ForeignKey("id_section")] public Section? Section { get; set; }
    }
}
