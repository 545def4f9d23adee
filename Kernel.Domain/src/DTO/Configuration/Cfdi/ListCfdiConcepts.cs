/*
 * One concept line of a CFDI invoice: product and unit keys, quantity as a float, description, and
 * unit value, amount and discount as doubles.
 */
namespace Kernel.Domain.DTO.Configuration.Cfdi
{
    public class ListCfdiConcepts
    {
        public string clave_producto { get; set; }
        /// <summary>
        /// num_identificacion is the only optional field on the line.
        /// </summary>
        public string? num_identificacion { get; set; }
        public string clave_unidad { get; set; }
        public string unidad { get; set; }
        public float cantidad { get; set; }
        public string descripcion { get; set; }
        public double valor_unitario { get; set; }
        public double importe { get; set; }
        public double descuento { get; set; }
    }
}
