/*
 * Carries the strings and flags for a printed results header: watermark and logo, branch details,
 * patient and order details, and an account-statement block. Nearly every member is a string, ages
 * and dates included, so any formatting happens before they are set. The three bools
 * (show_background, view_data_branch, view_data_patient) are independent flags, and no code here
 * ties them to the strings beside them.
 */
namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class ConfigHeaderPrintResults
    {
        public string _waterMark { get; set; }
        public string _logo { get; set; }
        public string _first_impresion { get; set; }
        public bool show_background { get; set; }
        //posición sucursal
        public string _name_branch { get; set; }
        public string _address_branch { get; set; }
        public string _telephone_branch { get; set; }
        /// <summary>
        /// Like the other two flags, this one is false until a caller sets it.
        /// </summary>
        public bool view_data_branch { get; set; }
        //posición cliente
        public bool view_data_patient { get; set; }
        public string _name_patient { get; set; }
        public string _age_patient { get; set; }
        public string _birthday_patient { get; set; }
        public string _gender_patient { get; set; }
        public string _phone_patient { get; set; }
        public string _type_client { get; set; }
        public string _nim { get; set; }
        public string _password { get; set; }
        public string _date_reception { get; set; }
        public string _date_print { get; set; }
        public string _name_company { get; set; }
        public string _address_company { get; set; }
        //posición estado de cuenta
        public string _address { get; set; }
        public string _email { get; set; }
        public string _phone { get; set; }
        public string _dearsirmadam { get; set; }
        public string _name_doctor { get; set; }
        public string _date_issue { get; set; }
        public string _date_sampling { get; set; }
        public string _number_quoter { get; set; }
    }
}
