/*
 * Footer values for printed results: work-order comments, the IsPrintFirmResponsibleSanitary flag
 * with its RouteFirm string, name and certificate text, and an alert-display flag.
 */
namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class FooterPrintResultsModel
    {
        public string comments_work_order { get; set; }
        public bool IsPrintFirmResponsibleSanitary { get; set; }
        public string RouteFirm { get; set; }
        public bool IsShowAlertResult { get; set; }
        public string NameResponsibleSanitary { get; set; }
        public string CertificateResponsibleSanitary { get; set; }
    }
}
