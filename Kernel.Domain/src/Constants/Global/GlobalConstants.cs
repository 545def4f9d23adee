/*
 * Shared literals for work orders, invoicing, tax, report visualization, patient filters and
 * person types. Codes that are compared as text are strings and numeric ids are ints, so each
 * caller must match the type of the constant it uses.
 */
namespace Kernel.Domain.Constants.Global
{
    public class GlobalConstants
    {
        public const bool TrueAnswaer = true;
        public const bool FalseAnswer = false;

        public const int IdWorkOrderCancelled = 20;

        public const string versionCfdi = "4.0";
        public const string ClassProductServiceGenPub = "01010101";
        public const string CodeUnitAct = "E48";
        public const string CodePeriodicityDiary = "01";

        public const int idPayMethodCredit = 10;
        public const string codeIngressInvoice = "I";
        public const string codeEgressInvoice = "E";
        public const string codePaymentInvoice = "P";

        public const string PayMethodPue = "PUE";
        public const string PayMethodPpd = "PPD";

        /// <summary>
        /// Invoice states are the ints 0, 1 and 2, for pre-invoice, active and cancelled.
        /// </summary>
        public const int preInvoice = 0;
        public const int activeInvoice = 1;
        public const int cancelledInvoice = 2;

        /// <summary>
        /// decimalValueIva is static readonly rather than const, so it cannot be used in attribute
        /// arguments or switch case labels. priceCOdeImpuesto is the same .16 written as text with
        /// six decimals.
        /// </summary>
        public static readonly decimal decimalValueIva = .16M;
        public const string codeImpuesto = "002";
        public const string priceCOdeImpuesto = "0.160000";

        public const int detailed_visualization = 1;
        public const int global_visualization = 2;
        public const int global_visualization_studie = 3;

        public const string Particular_patient = "1";
        public const string Filter_company = "2";
        public const string Filter_general_public = "3";

        public const string SuccessResponse = "1";
        public const string Physical_person = "FISICA";
        public const string Moral_person = "MORAL";

        public const string TitleSupport = "ANEXO DE FACTURA POR ";
        public const string WaterMarkPreinvoice = "Documento sin validez oficial";
    }
}
