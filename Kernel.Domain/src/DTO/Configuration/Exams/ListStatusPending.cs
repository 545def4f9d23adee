/*
 * A status given by id_estatus and nombre.
 */
namespace Kernel.Domain.DTO.Configuration.Exams
{
    public class ListStatusPending
    {
        public int id_estatus { get; set; }
        public string nombre { get; set; }
    }
}
