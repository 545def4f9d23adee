/*
 * One sample of a quoter with its links to a type, site, area, sample, patient and thermometer,
 * along with its readings, its price data and its determinations.
 */
using System;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.Micro.Quoter
{
    public class ItemDetailSample
    {
        public int id_quoter_type_sample { get; set; }
        public int id_mic_type_sample { get; set; }
        public string folio { get; set; }
        public int id_quoter { get; set; }
        public int? id_mic_detail_sample { get; set; }
        public int? id_mic_sampling { get; set; }
        public int? id_mic_site { get; set; }
        public int? id_mic_site_areas { get; set; }
        public int? id_mic_sample { get; set; }
        public int? id_patient { get; set; }
        public int? id_thermometer { get; set; }
        /// <summary>
        /// temperature and quantity are strings, while factor_correction is a nullable decimal.
        /// </summary>
        public string temperature { get; set; }
        public decimal? factor_correction { get; set; }
        public string quantity { get; set; }
        public string observations { get; set; }
        /// <summary>
        /// not_collected and required_temperature are nullable, so each can be true, false or
        /// unset.
        /// </summary>
        public bool? not_collected { get; set; }
        public int? id_price { get; set; }
        public decimal? price { get; set; }
        public decimal? discount { get; set; }
        /// <summary>
        /// config_iva and value_iva repeat the bool and double pair used in ListDeterminations.
        /// </summary>
        public bool config_iva { get; set; }
        public bool? required_temperature { get; set; }
        public double value_iva { get; set; }
        public DateTime? date_collected { get; set; }
        public List<ListDeterminations> listDeterminations { get; set; }
    }
}
