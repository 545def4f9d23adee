/*
 * Spanish user-facing messages for missing exams, profiles, pay methods, results and pre-invoices,
 * and for invoice failures. NotFoundSerie ends with a colon and a space so the caller can append
 * the document type.
 */
namespace Kernel.Domain.Constants.Global
{
    public class GlobalCodeMessages
    {
        public const string NotFoundExam = "Un examen ya no existe en los registros";
        public const string NotFoundProfile = "Un perfil ya no existe en los registros";
        public const string NotFoundElementsPayMethods = "La lista de métodos de pago esta vacia";
        public const string NotFoundElements = "No se encontraron resultados";
        public const string NotFoundElementsByPayMethod = "No se encontraron resultados con el método de pago seleccionado";
        public const string NotFoundSerie = "Debes configurar la serie y folio para la sucursal en la que estas registrado, con el tipo de documento: ";
        public const string ErrorCreateInvoice = "Hubo un error al generar la factura";
        public const string ErrorNotFoundPreInvoice = "La prefactura seleccionada no se encontro";
    }
}
