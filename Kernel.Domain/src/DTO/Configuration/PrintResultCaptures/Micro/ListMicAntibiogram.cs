/*
 * Shapes microbiology results for printing. It lists isolated microorganisms with their
 * identification test, and antibiograms that group a bacterium's antibiotics, each with its cim
 * value and interpretation as text. An antibiogram links to its work order exam through
 * id_work_order_exam.
 */
using Kernel.Domain.DTO.Configuration.Selects;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures.Micro
{
    public class ListIsolatedMicroorganism
    {
        public string name_isolated_microorganism { get; set; }
        public string name_bacterium { get; set; }
        public string result { get; set; }
        public string name_mic_identification_test { get; set; }
    }
    public class ListMicAntibiogram
    {
        public int id_mic_bacterium { get; set; }
        public int id_mic_antibiogram { get; set; }
        public string name_mic_bacterium { get; set; }
        public string name_mic_antibiogram { get; set; }
        /// <summary>
        /// antibiotics is not initialized, so it is null until filled.
        /// </summary>
        public List<ListAntibiotics> antibiotics { get; set; }
        public int id_work_order_exam { get; set; }
    }

    public class ListAntibiotics
    {
        public int id_mic_antibiotic { get; set; }
        public int id_mic_antibiotic_group { get; set; }
        public string antibiotic { get; set; }
        public string cim { get; set; }
        public string interpretacion { get; set; }

    }
}
