/*
 * Describes one analyte line of a printed result: its value, unit, range, alert texts and comment,
 * its print styling flags, and, for curves, a list of AnalytePrintCurve samples and
 * AnalytePrintCurveFile name pairs. Instances sit in ExamCapturePrint.listAnalytes and
 * IndividualExam.analytes. Nothing initializes the arrays or lists, so each stays null until a
 * caller assigns it.
 */
using Kernel.Domain.DTO.Configuration.ResultCapture;
using System.Collections.Generic;
using CsvHelper.Configuration.Attributes;

namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class AnalytePrint
    {
        public int id_analyte { get; set; }
        public int? id_analyte_references { get; set; }
        public int? id_analyte_group { get; set; }
        public string name { get; set; }
        public string result { get; set; }
        public string unit { get; set; }
        public string range { get; set; }
        public string alert { get; set; }
        public string[] text_alerts { get; set; }
        public string comment { get; set; }
        public bool? is_required { get; set; }
        public bool is_curve { get; set; }

        /// <summary>
        /// CsvHelper's NullValues attribute is applied here with an empty list, and it only affects
        /// this member when the class is read or written through CsvHelper.
        /// </summary>
        [NullValues()]
        public string method { get; set; }
        public List<AnalytePrintCurve> analyteCurves { get; set; }
        public List<AnalytePrintCurveFile> analytePrintCurveFiles { get; set; }

        //CONFIG
        public bool print_pdf_analyte { get; set; }
        public bool print_bold_font { get; set; }
        public bool print_italics_font { get; set; }
        public bool print_underline_font { get; set; }
        public int print_format_transform { get; set; }

        public bool is_file { get; set; }
        public string url_chart { get; set; }
        public bool is_observation { get; set; }
    }

    public class AnalytePrintCurve
    {
        public string name { get; set; }
        public string result { get; set; }
        /// <summary>
        /// A plain int, so an unset sample count reads as 0.
        /// </summary>
        public int number_sampling { get; set; }
        public string unit { get; set; }
        public string range { get; set; }
        public string[] text_alerts_curve { get; set; }
        public string url_chart { get; set; }
        public string comment { get; set; }
    }

    public class AnalytePrintCurveFile
    {
        public string name { get; set; }
        public string name_file { get; set; }
    }
}
