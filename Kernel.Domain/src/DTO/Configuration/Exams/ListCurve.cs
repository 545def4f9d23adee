/*
 * A curve price row with an exist flag, nullable curve and profile price ids, a sampling count,
 * and a time given as a label and value. id_price and price are strings here.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ListCurve
    {
        public bool exist { get; set; }
        public int? id_profile_curve_price { get; set; }

        public int? id_profile_price { get; set; }
        public string id_price { get; set; }   

        public int? number_sampling { get; set; }
        public string price { get; set; }
        public TimeList time { get; set; }
        public class TimeList
        {
            public string label { get; set; }

            public int value { get; set; }
        }
    }
}
