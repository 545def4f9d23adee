/*
 * One work-order row in a results listing: nim, date, patient, branch, income type, company and
 * section, plus a check flag and an int gender.
 */
using Kernel.Entities.Configuration;
using System.ComponentModel.DataAnnotations.Schema;
namespace Kernel.Domain.DTO.Configuration.ProcessExam
{
    public class ResultWorkOrders
    {
        public int id_work_order { get; set; }
        public string nim { get; set; }
        public string date { get; set; }
        public string patient { get; set; }
        public string branch { get; set; }
        public string type_income { get; set; }
        public bool check { get; set; }
        public int gender { get; set; }
        public int? id_company { get; set; }
        public string name_company { get; set; }
        public int? id_exam { get; set; }
        /// <summary>
        /// Entity Framework Core reads this attribute to use id_exam as the key for exam; because
        /// id_exam is int?, a null id means no linked exam.
        /// </summary>
        [ForeignKey("id_exam")]
        public Exam exam { get; set; }
        public string name_section { get; set; }
    }
}
