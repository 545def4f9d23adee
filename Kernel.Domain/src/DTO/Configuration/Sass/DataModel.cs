/*
 * Pairs a nim with a department id.
 */
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class DataModel
    {
        public string nim { get; set; }
        public int id_departament { get; set; }
    }
}
