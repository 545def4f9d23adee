/*
 * One exam inside a work order for tracking: its three ids, code and name, two check flags, text
 * status and an optional error code.
 */
namespace Kernel.Domain.DTO.Configuration.Trackings
{
    public class ExamViewModel
    {
        #region PROPERTIES
        public int id_exam { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public bool check { get; set; }
        /// <summary>
        /// Nullable, so an exam may carry no error code at all.
        /// </summary>
        public int? code_error { get; set; }
        public string status { get; set; }
        public bool check_specimen { get; set; }
        public int id_work_order_exam { get; set; }
        public int id_work_order { get; set; }
        #endregion
    }
}
