using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class ReferenceAnalytic
    {
        public int id_reference_analytic { get; set; }
        public int id_analyte { get; set; }
        /// <summary>
        /// A null id_reference_analytic_gender leaves ReferenceAnalyticGender null after loading.
        /// </summary>
        public int? id_reference_analytic_gender { get; set; }

        [ForeignKey("id_reference_analytic_gender")] public ReferenceAnalyticGender? ReferenceAnalyticGender { get; set; }
    }
}
