/*
 * Records a result for one analyte within one work-order exam as a number, a text or a precoded
 * text id. All three value columns are nullable, so one row may carry any mix of them, including
 * none.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AnalyteExamValues: ICreate, IUpdate, ISoftDelete
    {
        [Required]
        public int id_analyte_exam_value { get; set; }
        [Required]
        public int id_work_order_exam { get; set; }
        [Required]
        public int id_analyte { get; set; }
        public int? id_precoded_text { get; set; }
        /// <summary>
        /// float keeps about seven significant digits, so a value such as 123456.78 is not stored
        /// exactly.
        /// </summary>
        public float? number { get; set; }
        public string? text { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
        [ForeignKey("id_work_order_exam")]
        public WorkOrderExam WorkOrderExam { get; set; }
        [ForeignKey("id_analyte")]
        public Analyte analyte { get; set; }
        [ForeignKey("id_precoded_text")]
        public PrecodedText? precodedText { get; set; }
    }
}
