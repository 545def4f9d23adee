/*
 * One bacterium as shown in result capture. It holds identity and gram, morphology, quantity as
 * number and text, identification test and antibiogram, the captured value with its capturing
 * users and validator, and antibiotic, germ, sensitivity and result texts.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class BacteriumCapture
    {
        public int id_mic_bacterium { get; set; }
        public int id_bacterium { get; set; }
        public string? name_bacterium { get; set; }
        public string? gram { get; set; }
        public int id_mic_morphology { get; set; }
        public string? cantidad_numero { get; set; }
        public string? cantidad_texto { get; set; }
        public int? id_mic_identification_test { get; set; }
        public string? antibiogram { get; set; }
        /// <summary>
        /// isCaptured and isValidate are plain flags beside capture and userValidate. The type does
        /// not tie them together, so whoever fills it sets both.
        /// </summary>
        public bool isCaptured { get; set; }
        public ExamAnalyteCapture capture { get; set; }
        public List<UserCapture> usersCapture { get; set; }
        public bool isValidate { get; set; }
        public UserCapture userValidate { get; set; }
        public int? id_analyte { get; set; }
        public int id_antibiotic { get; set; }
        public int id_germ { get; set; }
        public string? antibiotic { get; set; }
        public string? germ { get; set; }
        public string? sensitivity { get; set; }
        public string? degreesMicrogr { get; set; }
        public string? result { get; set; }
        public string? observation { get; set; }
        public string? morphology { get; set; }
        /// <summary>
        /// ageGroup is a non-nullable int, so it is 0 when not set.
        /// </summary>
        public int ageGroup { get; set; }
        public string? m_n { get; set; }
        public string? a_n { get; set; }
    }
}
