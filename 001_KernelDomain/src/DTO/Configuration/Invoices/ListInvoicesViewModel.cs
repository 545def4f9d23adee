namespace Kernel.Domain.DTO.Configuration.Invoices;

/// <summary>
/// Listing row; the IsPatient, IsCompany and IsGeneralPublic flags tell which kind of receptor it
/// has.
/// </summary>
public class ListInvoicesViewModel
{
    public int id_invoice { get; set; }
    public string RfcReceptor { get; set; }
    public string CommercialName { get; set; }
    public bool IsGeneralPublic { get; set; }
    public bool IsPatient { get; set; }
    public bool IsCompany { get; set; }
    public string UUID { get; set; }
    public string SerieFolio { get; set; }
    public string DateCreated { get; set; }
    public string CodeCoin { get; set; }
    public double Total { get; set; }
    public string TypeDocument { get; set; }
    public bool IsEnvelope { get; set; }
    public bool IsPayed { get; set; }
    public bool IsEnvelopeOpen { get; set; }
    public string StatuaInvoice { get; set; }
    public string VersionCfdi { get; set; }
}
