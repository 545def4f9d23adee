/*
 * Lists one method linked to an application code. Brand, machine model and analyte names are
 * resolved, and the record also holds the code, a status flag and a conversion factor kept as a
 * string.
 */
namespace Kernel.Domain.DTO.Configuration.AppCodeMethods
{
    public class AppCodeMethodView
    {
        public int id_app_code_method { get; set; }
        public int id_app_code { get; set; }
        public int id_method { get; set; }
        public string name_method { get; set; }
        public string name_brand { get; set; }
        public string name_machine_model { get; set; }
        public string name_info_analyte { get; set; }
        public string code { get; set; }
        public bool status { get; set; }
        public string covertion_factor { get; set; }
    }

}
