namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// A profile that prints num_stickers labels per specimen (setting ConfigApp:multiple_stickers_profiles).
    /// </summary>
    public class ProfileSticker
    {
        public int id_profile { get; set; }
        public int num_stickers { get; set; }
    }
}
