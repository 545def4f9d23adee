/*
 * One process with an id, name and code, and an is_operative flag that is false until set.
 */
namespace Kernel.Domain.DTO.Configuration.Processes
{
    public class ProcessModel
    {
        public int id_process { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public bool is_operative { get; set; }
    }
}
