namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Pairs a process with a section by id, with no navigation properties.
    /// </summary>
    public class SectionProcess
    {
        public int id_process { get; set; }
        public int id_section { get; set; }
    }
}
