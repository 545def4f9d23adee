/*
 * Links an app code method id to an exam, together with the method name.
 */
namespace Kernel.Domain.DTO.Configuration.ExamMethods
{
    public class AppCodeMethodView
    {
        public int id_app_code_method { get; set; }
        public int id_exam { get; set; }
        public string name_method { get; set; }
    }
}
