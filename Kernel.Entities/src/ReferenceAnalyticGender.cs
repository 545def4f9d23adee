namespace Kernel.Entities.Configuration
{
    public class ReferenceAnalyticGender
    {
        public int id_reference_analytic_gender { get; set; }
        /// <summary>
        /// id_gender is a plain int with no navigation, so it reads as 0 when unset.
        /// </summary>
        public int id_gender { get; set; }
    }
}
