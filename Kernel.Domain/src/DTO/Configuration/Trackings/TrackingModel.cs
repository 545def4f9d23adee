using System;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Trackings
{
    /// <summary>
    /// One tracking step for a nim in a process and section.
    /// </summary>
    public class TrackingModel
    {
        #region PROPERTIES
        public int? id_tracking { get; set; }
        public string nim { get; set; }
        public int id_user { get; set; }
        public int id_process { get; set; }
        public int id_section { get; set; }
        /// <summary>
        /// Rack and work order are optional.
        /// </summary>
        public int? id_rack { get; set; }
        public int? id_work_order { get; set; }
        /// <summary>
        /// Nullable, while the return reason is a plain int that defaults to 0.
        /// </summary>
        public bool? is_refused { get; set; }
        public int id_return_reason { get; set; }
        public DateTime? init_time { get; set; }
        public DateTime? end_time { get; set; } 
        public int? minutes { get; set; }
        /// <summary>
        /// Exam ids sent with the step as a list.
        /// </summary>
        public List<int> list_not_exams { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        /// <summary>
        /// Nullable options, so an omitted value stays apart from false.
        /// </summary>
        public bool? validate_exams_pending { get; set; }
        public bool? force_execute { get; set; }
        /// <summary>
        /// InitTracking: the exam row the step acts on, the step that follows, whether the sample
        /// is taken as received, and the aliquot options (template, validate flag); the codes of the
        /// aliquots it makes are gathered in mergeInformixExamTubes.
        /// </summary>
        public int id_work_order_exam { get; set; }
        public int? id_process_next { get; set; }
        public bool reception { get; set; }
        public bool? validate { get; set; }
        public bool? use_template { get; set; }
        public int? id_template { get; set; }
        public List<string> mergeInformixExamTubes { get; set; } = new List<string>();
        #endregion
    }
}
