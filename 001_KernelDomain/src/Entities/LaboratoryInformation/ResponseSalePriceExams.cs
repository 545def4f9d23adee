namespace Kernel.Entities.LaboratoryInformation
{
    /// <summary>
    /// Sale price of an exam with its promotion, discount and tax terms.
    /// </summary>
    public class ResponseSalePriceExams
    {
        public decimal price { get; set; }
        public decimal? aplication_taxes { get; set; }
        public bool? is_promotion { get; set; }
        public bool promotion { get; set; }
        public bool? Only_on_prescription { get; set; }
        public DateTime? date_start { get; set; }
        public DateTime? date_end { get; set; }
        public bool? is_promotion_health_insurance { get; set; }
        public decimal? exam_discount { get; set; }
        public decimal? percentage { get; set; }
        public bool medical_consultation_required { get; set; }
        public decimal discount { get; set; }
        public decimal discount_exam { get; set; }
        public int id_exam_discount { get; set; }
        public int id_health_insurance_company { get; set; }
        public bool individual_sale { get; set; }
        public decimal percentage_discount { get; set; }
    }
}
