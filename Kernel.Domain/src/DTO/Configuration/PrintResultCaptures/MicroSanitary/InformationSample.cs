/*
 * Describes one sample for a sanitary microbiology report: its folios, type, site, area, handling
 * notes and the exams captured for it.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures.MicroSanitary
{
    public class InformationSample
    {
        public int Id_mic_detail_sample { get; set; }
        public string FolioQuoter { get; set; }
        public string Folio { get; set; }
        public string NameTypeSample { get; set; }
        public string NameSample { get; set; }
        public string NameSite { get; set; }

        public string NameArea { get; set; }

        /// <summary>
        /// Tempture, Quantity and their _Send pair are plain strings, so no number or unit is
        /// checked or parsed here.
        /// </summary>
        public string Tempture { get; set; }

        public string Quantity { get; set; }
        public string Observations { get; set; }
        public string PlaceName { get; set; }

        public string Tempture_Send { get; set; }

        public string Quantity_Send { get; set; }

        public string sampling_plan { get; set; }
        public string expiration { get; set; }
        public string brand_and_lot { get; set; }

        public List<ExamCapturePrint> ListExamsMicroSan { get; set; }
    }
}
