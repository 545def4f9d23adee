namespace Kernel.Domain.Helper
{
    public static class SeedData
    {
        /// <summary>
        /// The agreement transaction types a balance chart always shows, one entry each with the
        /// type name first: the kinds the agreement statements give their movements.
        /// </summary>
        public static List<List<object>> GetArrayOfTypeAgreementTransactionChart()
        {
            return new List<List<object>>
            {
                new List<object> { "Examen" },
                new List<object> { "Perfil" },
                new List<object> { "Descuento" },
                new List<object> { "Devolución" },
                new List<object> { "Abono" },
                new List<object> { "Crédito" }
            };
        }
    }
}
