/*
 * A row of six text columns: nim, paciente, examen_perfil, urgente, fecha and muestra, all held as
 * strings.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class ListWorkOrderExcel
    {
        public string nim { get; set; }
        public string paciente { get; set; }
        public string examen_perfil { get; set; }
        public string urgente { get; set; }
        public string fecha { get; set; }
        public string muestra { get; set; }

    }
}
