/*
 * Links an exam id to a configuration profile, whose row loads through the ConfigurationProfile
 * navigation on id_configuration.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Entities.Configuration
{
    public class ConfigurationProfileExam
    {
        public int id_exam { get; set; }
        public int id_configuration { get; set; }

        [ForeignKey("id_configuration")] public ConfigurationProfile? ConfigurationProfile { get; set; }
    }
}
