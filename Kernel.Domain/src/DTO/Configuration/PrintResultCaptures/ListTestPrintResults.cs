/*
 * Bundles printable results as an int-keyed dictionary and a list of ExamCapturePrint, together
 * with imaging document strings and a FirstImpresion string.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class ListTestPrintResults
    {
        public Dictionary<int, ExamCapturePrint> ListProfiles { get; set; }
        public List<ExamCapturePrint> ListExams { get; set; }
        public List<string> ListImaaginingDocuments { get; set; }
        public string FirstImpresion { get; set; }
    }
}
