/*
 * Stores a brand's name and boolean status with its own key and two optional outside keys. AppCode
 * rows can refer to a brand through id_brand.
 */
using System;

namespace Kernel.Entities.Configuration
{
    public class Brand: ICreate, IUpdate, ISoftDelete
    {
        public int id_brand { get; set; }
        public int? id_dalvetix_brand { get; set; }
        public int? id_external { get; set; }
        public string name { get; set; }
        public bool status { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
