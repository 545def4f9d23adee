/*
 * Patient data and exams for one nim; edad travels as a string, and curp is explicitly initialized
 * to null.
 */
namespace Kernel.Domain.DTO.Configuration.Imagenology;
public class ImagenologyViewModel
{
    public int id_paciente { get; set; }
    public string? codigo_paciente { get; set; }
    public string? curp { get; set; } = null;
    public string? nombre { get; set; }
    public string? apellidos { get; set; }
    public string? edad { get; set; }
    public string? sexo { get; set; }
    public string? nim { get; set; }
    public List<ListTest>? examenes { get; set; }
}
