/*
 * One exam of a work order as shown for result capture. It holds exam and section identity,
 * imagenology and micro flags, its methods, analytes and bacteria, release state, branch and
 * origin branch, and print position and order.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class ExamCapture
    {
        public int id_work_order_exam { get; set; }
        public int id_exam { get; set; }
        public int id_section { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }
        public string name_section { get; set; }
        public bool is_imagenology { get; set; }
        public bool is_micro { get; set; }
        public bool use_antibiogram { get; set; }
        public List<MethodExam> methods { get; set; }
        public List<AnalyteCapture> analytes { get; set; }
        /// <summary>
        /// bacteriums and the later bacteria are two separate lists of BacteriumCapture; filling
        /// one does not fill the other.
        /// </summary>
        public List<BacteriumCapture> bacteriums { get; set; }
        public ImagenologyCapture? imagenology { get; set; }
        public int? method_selected { get; set; }
        public int? id_app_code_method_default { get; set; }
        public bool isRelease { get; set; }
        public string? release_date { get; set; }
        /// <summary>
        /// User is the full entity from Kernel.Entities.Security, not a DTO, so serializing this
        /// type also serializes that entity's public properties.
        /// </summary>
        public Kernel.Entities.Security.User? User { get; set; }
        public bool is_internal_maquila { get; set; }
        public int id_branch { get; set; }
        public string name_branch { get; set; }
        public int id_branch_origin { get; set; }
        public int? id_mic_detail_sample { get; set; }
        public int? id_estatus_exam { get; set; }
        public bool? is_send3 { get; set; }
        public bool? refused_check_specimen { get; set; }
        public int? position_print { get; set; }
        public int id_exam_section { get; set; }
        public string? exam_section { get; set; }
        public int order { get; set; }
        public List<BacteriumCapture> bacteria { get; set; }
    }
}
