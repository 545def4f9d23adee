namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Names mix English and Spanish spellings; renaming one changes its mapped name.
    /// </summary>
    public class SocialGender
    {
        public int id_social_gender { get; set; }
        public string? abrev { get; set; }
        public string? descripcion { get; set; }
        public string? name_social_gender { get; set; }
    }
}
