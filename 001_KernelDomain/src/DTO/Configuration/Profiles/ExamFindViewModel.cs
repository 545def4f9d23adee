namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class ExamFindViewModel
    {
        public int id_exam { get; set; }
        public int id_company { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public decimal? price { get; set; }
        public string sample { get; set; }
        public string quotation { get; set; }
        public string result_type { get; set; }
        public string utility_type { get; set; }
        public string indications { get; set; }
        public string indications_after { get; set; }
        public string controlled_indications { get; set; }
        public string print_indications { get; set; }
        public bool required_diagnosis { get; set; }
        public string transfer { get; set; }
        public bool is_curve { get; set; }
        public bool? is_role { get; set; }
        public bool validated_sample { get; set; }
    }
}
