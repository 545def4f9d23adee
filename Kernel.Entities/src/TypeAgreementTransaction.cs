namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Lookup of agreement transaction types with an id and a name.
    /// </summary>
    public class TypeAgreementTransaction
    {
        public int id_type_agreement_transaction { get; set; }
        public string? name { get; set; }
    }
}
