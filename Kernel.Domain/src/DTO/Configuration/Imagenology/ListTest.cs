/*
 * An exam by id, code and name, with its count of projections.
 */
namespace Kernel.Domain.DTO.Configuration.Imagenology;
public class ListTest
{
    public int id_examen { get; set; }
    public string? codigo { get; set; }
    public string? nombre { get; set; }
    public int numero_proyecciones { get; set; }
}
