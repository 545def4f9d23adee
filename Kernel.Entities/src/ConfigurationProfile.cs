/*
 * Configuration row identified by id_configuration, with a username text.
 */
namespace Kernel.Entities.Configuration
{
    public class ConfigurationProfile
    {
        public int id_configuration { get; set; }
        public string? username { get; set; }
    }
}
