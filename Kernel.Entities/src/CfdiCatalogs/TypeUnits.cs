/*
 * Entity in the CFDI catalog namespace that holds only its id.
 */
namespace Kernel.Entities.Configuration.CfdiCatalogs
{
    public class TypeUnits
    {
        public int id_type_unit { get; set; }
    }
}
