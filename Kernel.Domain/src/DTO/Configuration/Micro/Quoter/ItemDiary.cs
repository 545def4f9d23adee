/*
 * Holds the company, patient and diary shapes nested by FindDetailQuoter and DataSampling.
 * DataCompany and DataPatient give full records, and ItemDiary is one quoter's summary row with
 * contact details and a sample count.
 */
namespace Kernel.Domain.DTO.Configuration.Micro.Quoter
{
    /// <summary>
    /// A company business-name record. cp is an int, so any leading zero in its digits is lost; for
    /// example, 01234 is stored as 1234.
    /// </summary>
    public class DataCompany
    {
        public int id_company_business_name { get; set; }
        public int id_company { get; set; }
        public int id_state { get; set; }
        public int id_municipality { get; set; }
        public int id_tax_regime { get; set; }
        public string rfc { get; set; }
        public string business_name { get; set; }
        public string address { get; set; }
        public string colony { get; set; }
        public int cp { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public bool is_default { get; set; }
        public string code { get; set; }
    }

    /// <summary>
    /// A patient record with age as an int, birthday as a string, and an optional
    /// id_social_gender_patient.
    /// </summary>
    public class DataPatient
    {
        public int id_patient { get; set; }
        public string name_patient { get; set; }
        public int age { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string birthday { get; set; }
        public string gender { get; set; }
        public string curp { get; set; }
        public string name { get; set; }
        public string paternal_surname { get; set; }
        public string maternal_surname { get; set; }
        public string code { get; set; }
        public bool is_complete { get; set; }
        public string membership { get; set; }
        public string unique_uuid { get; set; }
        public int? id_social_gender_patient { get; set; }
    }

    /// <summary>
    /// One quoter in a diary list. date_sampling is a string, id_patient and id_company are
    /// nullable, cp is a nullable int here, and no_samples holds the count.
    /// </summary>
    public class ItemDiary
    {
        public int id_quoter { get; set; }
        public string date_sampling { get; set; }
        public string code { get; set; }
        public int? id_patient { get; set; }
        public string name_patient { get; set; }
        public int? id_company { get; set; }
        public string name_company { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public string colony { get; set; }
        public int? cp { get; set; }
        public int no_samples { get; set; }
    }
}
