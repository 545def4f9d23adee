/*
 * Holds the text printed on a sticker: patient, order, branch, section and exam details, with
 * every value, including date, age and birthday, kept as a preformatted string.
 */
namespace Kernel.Domain.DTO.Configuration.Sticker
{
    public class Sticker25X55InfoViewModel
    {
        #region PROPERTIES
        public string name { get; set; }
        public string date { get; set; }
        public string nim { get; set; }
        public string codebar { get; set; }
        public string branch_name { get; set;}
        public string gender { get; set; }
        public string age { get; set; }
        public string transport { get; set; }
        public string exam_name { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null, so a sticker built without a page still
        /// yields text.
        /// </summary>
        public string page { get; set; } = string.Empty;
        public string section_name { get; set;}
        public string birthday  { get; set; }
        #endregion
    }
}
