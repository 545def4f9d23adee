/*
 * Stores a code and a conversion factor text for one InfoAnalyte record. The brand, analyzer and
 * machine model that narrow it are optional, and so is the app-code method id.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class AppCode: ICreate, IUpdate, ISoftDelete
    {
        public int id_app_code { get; set; }
        public int? id_brand { get; set; }
        public int? id_analyzer { get; set; }
        public int? id_machine_model { get; set; }
        public int id_info_analyte { get; set; }
        public string code { get; set; }
        /// <summary>
        /// The conversion factor is a string, so it has to be parsed before it can be used in
        /// arithmetic.
        /// </summary>
        public string convertion_factor { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }

        /// <summary>
        /// id_brand and id_machine_model are nullable, which makes these relationships optional
        /// even though the navigation types are non-nullable.
        /// </summary>
        [ForeignKey("id_brand")]
        public Brand Brand { get; set; }
        [ForeignKey("id_machine_model")]
        public MachineModel MachineModel { get; set; }
        [ForeignKey("id_info_analyte")]
        public InfoAnalyte InfoAnalyte { get; set; }
        public int? id_app_code_method { get; set; }
    }
}
