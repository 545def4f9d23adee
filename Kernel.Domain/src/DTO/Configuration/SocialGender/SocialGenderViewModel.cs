/*
 * Holds two shapes. SocialGenderList has an id, name, abbreviation and description, while
 * SocialGenderView has no id and uses differently named name and abbreviation fields.
 */
namespace Kernel.Domain.DTO.Configuration.SocialGender
{
    public class SocialGenderList
    {
        public int id_social_gender { get; set; }
        public string name_social_gender { get; set; }
        public string abrev { get; set; }
        public string descripcion { get; set; }

    }
    public class SocialGenderView
    {
        public string name_genderc { get; set; }
        public string abreviaturac { get; set; }
        public string descripcion { get; set; }
    }
}
