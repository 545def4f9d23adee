/*
 * Shapes the data of a quoter: the input to create one, the detail read back, the input to update
 * one, and a small id-and-code result. Company and patient ids are both nullable, and a quoter
 * holds a list of sample types. Each sample type holds its determinations, and each determination
 * may hold ListNom entries and profile exams, so the data nests three levels below the quoter.
 * ListDeterminationsSimple, ListableQuoter and Listypesample are flatter rows with prices,
 * discounts and quantities. Most prices use decimal, but ListDeterminationsSimple uses double and
 * int.
 */
using Kernel.Domain.DTO.Configuration.Patients;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Micro.Quoter
{
    /// <summary>
    /// Create input, with no id_quoter, unlike FindDetailQuoter and UpdateQuoter.
    /// </summary>
    public class CreateQuoterModel
    {
        public int? id_company { get; set; }
        public int? id_patient { get; set; }
        /// <summary>
        /// Non-nullable, so it defaults to 0 when not set.
        /// </summary>
        public int id_type_client { get; set; }
        /// <summary>
        /// A plain string, so the type checks no date format.
        /// </summary>
        public string date_sample { get; set; }
        public bool is_sampling { get; set; }
        public int id_branch { get; set; }
        public string observations { get; set; }
        public List<ListTypeSamples> list_type_samples { get; set; }
        public string roleUser { get; set; }
    }

    /// <summary>
    /// The detail read back for one quoter: the ids, company and patient as lists of DataCompany
    /// and DataPatient, and a nullable is_sampling, unlike the plain bool in the create and update
    /// inputs.
    /// </summary>
    public class FindDetailQuoter 
    {
        public int id_quoter { get; set; }
        public int? id_company { get; set; }
        public List<DataCompany> company { get; set; }
        public int? id_patient { get; set; }
        public List<DataPatient> patient { get; set; }
        public int id_type_client { get; set; }
        public string date_sample { get; set; }
        public bool? is_sampling { get; set; }
        public int id_branch { get; set; }
        public string observations { get; set; }
        public List<ListTypeSamples> list_type_samples { get; set; }
        
    }
    /// <summary>
    /// One sample type in a quoter: its price, a count cant, optional name parts for a person, and
    /// its determinations. Here id_type_client is a string, while the quoter models use an int.
    /// </summary>
    public class ListTypeSamples {
        public int id { get; set; }
        public string name_sample { get; set; }
        public string id_type_client { get; set; }
        public decimal price_sample { get; set; }
        public string name_human { get; set; }
        public string paternal_human { get; set; }
        public string maternal_human { get; set; }
        public int cant { get; set; }
        public List<ListDeterminations> list_determinations { get; set; }

    }

    /// <summary>
    /// One determination. id_exam and id_profile are both nullable, and listExams holds profile
    /// exam entries.
    /// </summary>
    public class ListDeterminations
    {
        public int? id_profile { get; set; }
        public int? id_quoter_determination { get; set; }
        public int? id_exam { get; set; }
        public int? id_price { get; set; }
        /// <summary>
        /// price and price_discount are non-nullable decimals that default to 0, while discount_par
        /// and price_discount_par may be null.
        /// </summary>
        public decimal price { get; set; }
        public decimal price_discount { get; set; }
        public int? id_profile_price { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public bool? is_curve { get; set; }
        public int? id_agreement { get; set; }
        /// <summary>
        /// discount is a whole-number int, while discount_par is a nullable decimal.
        /// </summary>
        public int discount { get; set; }
        public decimal? discount_par { get; set; }
        public decimal? price_discount_par { get; set; }
        public string abbreviation { get; set; }
        /// <summary>
        /// config_iva is a bool flag and value_iva a double, kept apart from the decimal prices.
        /// </summary>
        public bool config_iva { get; set; }
        public double value_iva { get; set; }
        public bool new_determination { get; set; }
        public List<ListNom> list_nom { get; set; }
        public string observations_det { get; set; }
        public List<ProfileExamViewModelSanitary> listExams { get; set; }

    }

    /// <summary>
    /// A profile exam entry with its ids and a name, listed under ListDeterminations.listExams.
    /// </summary>
    public class ProfileExamViewModelSanitary
    {
        public int id_profile_exam { get; set; }
        public int id_exam { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// A ListNom entry has an int code, unlike the string codes on determinations.
    /// </summary>
    public class ListNom {
        public int code { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// A flat variant of a determination. price is a nullable double, value_iva an int, discount a
    /// double and is_curve a non-nullable bool. listExams is a single string, not a list.
    /// </summary>
    public class ListDeterminationsSimple
    {
        public int? id_exam { get; set; }
        public int? id_price { get; set; }
        public double? price { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public bool is_curve { get; set; }
        public string abbreviation { get; set; }
        public bool config_iva { get; set; }
        public int value_iva { get; set; }
        public double discount { get; set; }
        public string listExams { get; set; }
    }

    /// <summary>
    /// One table row for a determination: its sample type, metod, prices, discounts, cantidad and
    /// an optional delivery_time. count and cantidad are non-nullable, while the price fields are
    /// nullable decimals.
    /// </summary>
    public class ListableQuoter
    {
        public int count { get; set; }
        public string determination { get; set; }
        public string type_sample { get; set; }
        public string metod { get; set; }
        public decimal? price_normal { get; set; }
        public int? discount { get; set; }
        public decimal? precio_discount { get; set; }
        public decimal? discount_par { get; set; }
        public decimal? price_discount_par { get; set; }
        public int cantidad { get; set; }
        public int? delivery_time { get; set; }
    }

    /// <summary>
    /// Groups ListableQuoter rows under one sample type, with its name and cant.
    /// </summary>
    public class Listypesample
    {
        public int id_type_sample { get; set; }
        public string name_type_sample { get; set; }
        public int cant { get; set; }
        public List<ListableQuoter> list_determinations_table { get; set; }
    }

    /// <summary>
    /// Carries only a quoter's id and code.
    /// </summary>
    public class QuoterReturn 
    {
        public int id_quoter { get; set; }

        public string code { get; set; }
    }

    /// <summary>
    /// Update input: the create fields without roleUser, plus id_quoter and the updatedatesample
    /// flag.
    /// </summary>
    public class UpdateQuoter
    {
        public int? id_company { get; set; }
        public int? id_patient { get; set; }
        public int id_type_client { get; set; }
        public string date_sample { get; set; }
        public bool is_sampling { get; set; }
        public int id_branch { get; set; }
        public string observations { get; set; }
        public int id_quoter { get; set; }
        public bool updatedatesample { get; set; }
        public List<ListTypeSamples> list_type_samples { get; set; }
    }
}
