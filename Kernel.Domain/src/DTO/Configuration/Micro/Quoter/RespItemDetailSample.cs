/*
 * A sample detail as returned: the ids of the detail, its quoter sample type and sampling, names
 * of the site, area, type and sample, patient data, and the recorded readings as text.
 */
using System;

namespace Kernel.Domain.DTO.Configuration.Micro.Quoter
{
    public class RespItemDetailSample
    {
        public int id_mic_detail_sample { get; set; }
        public int id_quoter_type_sample { get; set; }
        public int id_mic_sampling { get; set; }
        public string site { get; set; }
        public string area { get; set; }
        public string type_sample { get; set; }
        public string sample { get; set; }
        public string patient { get; set; }
        public string birthday { get; set; }
        public int? id_gender { get; set; }
        /// <summary>
        /// All the _send fields are strings, so values such as compliance or a corrected
        /// temperature are kept as text and not checked as numbers.
        /// </summary>
        public string temperature { get; set; }
        public string temperature_send { get; set; }
        public string comply_temperature_send { get; set; }
        public string temperature_corrected_send { get; set; }
        public string identification_send { get; set; }
        public string container_send { get; set; }
        public string quantity_send { get; set; }
        public string comments { get; set; }
        public string quantity { get; set; }
        public string observations { get; set; }
        public string folio { get; set; }
        public DateTime? date_collected { get; set; }
    }
}
