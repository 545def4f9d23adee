namespace Kernel.Domain.Helpers.Kernel
{
    public static class FileHelper
    {
        /// <summary>
        /// Analyte type ids (TypeAnalyte.id_type_analyte). Precoded (1) and text (6) analytes keep
        /// their ranges on the analyte itself; numeric (2) and calculated (3) ones on a number
        /// row; qualitative (4), microbiology (5) and complex (7) ones also on a range row.
        /// </summary>
        public enum TiposAnalito
        {
            Precodificado = 1,
            Numerico = 2,
            Calculado = 3,
            Cualitativo = 4,
            Microbiologia = 5,
            Texto = 6,
            Complejo = 7
        }
    }
}
