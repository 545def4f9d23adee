/*
 * Holds the data needed to build an invoice. The header carries the receiver's tax data, the
 * issuer's tax data, series and folio, payment form, currency and exchange rate. It also holds a
 * list of line items in invoiceBodyDetails. Each line item points back to a work order and,
 * through nullable ids, to the exam or profile and the price rows it was charged from. Neither
 * class has validation attributes, so every check on these values happens wherever they are filled
 * or read.
 */
using System;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.PreInvoice
{
    public class InvoiceHeaderViewModel
    {
        public int id_invoice { get; set; }
        public string filter_type_billing { get; set; }
        public string type_document { get; set; }
        /// <summary>
        /// id_patient and id_company are both nullable, so a header may refer to a patient, a
        /// company or neither; nothing here requires a choice.
        /// </summary>
        public int? id_patient { get; set; }
        public int? id_company { get; set; }
        public string name_company { get; set; }
        public int? id_company_business_name { get; set; }
        public int? id_month { get; set; }
        public string code_month { get; set; }
        public string name_month { get; set; }
        public int? id_periodicity { get; set; }
        public string code_periodicity { get; set; }
        public string name_periodicity { get; set; }
        public string rfc { get; set; }
        public int id_tax_regime { get; set; }
        public string code_tax_regime_receptor { get; set; }
        public string name_tax_regime_receptor { get; set; }
        public string postal_code { get; set; }
        public string name_receptor { get; set; }
        public string email_receptor { get; set; }
        /// <summary>
        /// type_person is a string here, while the patient DTOs hold it as an int, so values copied
        /// from them need converting.
        /// </summary>
        public string type_person { get; set; }
        public int id_commercial_line { get; set; }
        public string name_commercial_line { get; set; }
        public int id_tax_regime_issuing { get; set; }
        public string code_tax_regime_issuing { get; set; }
        public string name_tax_regime_issuing { get; set; }
        public string type_person_issuing { get; set; }
        public string rfc_issuing { get; set; }
        public string serie { get; set; }
        public string folio { get; set; }
        public string fecha_registro { get; set; }
        public int id_use_cfdi { get; set; }
        public string code_use_cfdi { get; set; }
        public string name_use_cfdi { get; set; }
        public int id_pay_form { get; set; }
        public string code_pay_form { get; set; }
        public string name_pay_form { get; set; }
        public int id_coin { get; set; }
        public string code_coin { get; set; }
        public string name_coin { get; set; }
        /// <summary>
        /// decimals_coin and type_change_coin travel with the header unchanged; this class does no
        /// rounding or conversion with them.
        /// </summary>
        public int decimals_coin { get; set; }
        public string icon_coin { get; set; }
        public string type_visualization_document { get; set; }
        public string year { get; set; }
        public string name_pay_method { get; set; }
        public string expedition_place { get; set; }
        public string payment_conditions { get; set; }
        public decimal type_change_coin { get; set; }
        public bool is_general_public { get; set; }
        public string additional_comments { get; set; }
        public bool send_invoiced { get; set; }
        public string global_description { get; set; }
        /// <summary>
        /// invoiceBodyDetails is not initialized, so it stays null until assigned, and code that
        /// iterates it must check for null first.
        /// </summary>
        public List<InvoiceBodyDetailViewModel> invoiceBodyDetails { get; set; }
    }

    public class InvoiceBodyDetailViewModel
    {
        //## ENite_invoice_detail
        public int quantity { get; set; }
        public int id_invoice_detail { get; set; }
        public int id_invoice { get; set; }
        public int id_work_order { get; set; }
        public int? id_work_order_exam { get; set; }
        public int? id_work_order_profile { get; set; }
        public int? id_exam { get; set; }
        public int? id_profile { get; set; }
        public int? id_price { get; set; }
        public int? id_profile_price { get; set; }
        public int? id_profile_curve_price { get; set; }
        public int id_class_product_service { get; set; }
        public int? id_product_service { get; set; }
        public int? id_unit { get; set; }
        public string product_code_service { get; set; }
        public string identification_code { get; set; }
        public string code_unit { get; set; }
        public string name_unit { get; set; }
        public string nim { get; set; }
        public string description { get; set; }
        /// <summary>
        /// price, price_urgent, total_discount, price_tax and retention are separate decimal
        /// fields. This class stores them without working out a line total, so any total comes from
        /// the code that reads them.
        /// </summary>
        public decimal price { get; set; }
        public decimal price_urgent { get; set; }
        public decimal total_discount { get; set; }
        public decimal price_tax { get; set; }
        public decimal retention { get; set; }
        //## ENite_patient
        public string name_patient { get; set; }
        public bool is_general_public { get; set; }
        //## ENite_work_order
        public DateTime created { get; set; }

        //## ENITE Exam
        public string name_exam { get; set; }

        //## ENITE Profile
        public string name_profile { get; set; }
        public string code_exam { get; set; }
        public string code_profile { get; set; }
    }
}
