/*
 * One row of the invoice list view. It has display fields (RFC, name, UUID, series-folio, total),
 * status flags for receiver type, payment and envelope state, and raw columns such as serie,
 * folio, created_at, file references and related ids. DateCreated is a string, while created_at
 * and updated_at are DateTime; id_patient, id_payment, id_purchase and total_invoice are nullable,
 * and total_invoice sits next to a non-nullable double Total.
 */
namespace Kernel.Domain.DTO.Configuration.Invoices;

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
    public string serie { get; set; }
    public string folio { get; set; }
    public string rfc { get; set; }
    public string full_name { get; set; }
    public string postal_code { get; set; }
    public string type_pay_method { get; set; }
    public decimal? total_invoice { get; set; }
    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public string type_document { get; set; }
    public int? id_patient { get; set; }
    public string file_invoice { get; set; }
    public string file_xml_invoice { get; set; }
    public int? id_payment { get; set; }
    public int? id_purchase { get; set; }
    public string uuid_related { get; set; }
}
