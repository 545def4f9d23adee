/*
 * Builds an HTML account-statement detail for one company, agreement and period, saves it as a
 * temporary body file and hands it on to the PDF step. The single method reads the company's
 * default business name, the agreement, the period and that period's transactions, then computes
 * credit figures whose meaning depends on the agreement's financing method. It fills an HTML
 * template in sections: company data, financial information, a transaction table, a payments table
 * and a balance summary. The running totals gathered while writing table rows feed the closing
 * summary, so the tables must be built before it. The returned value is the body file's base name.
 */
using System.Text.Json;
using ClosedXML.Excel;
using HtmlAgilityPack;
using Microsoft.EntityFrameworkCore;

using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Entities.Configuration;

namespace Kernel.Domain.Utilities
{
    public partial class ICreatePdfUtility
    {
        //Crear documentos de informacion estadisticas (Detalle de estado de cuenta)
        //Implemtando ( ID_COMPANY || ID_AGREEMENT || ID_PERIOD )
        public async Task<string> CreateDetailStatusAccount( int id_company, int id_agreement, int id_period, DbContextKernel _context, Microsoft.Extensions.Configuration.IConfiguration _config )
        {
            // Only the row flagged is_default for the company is used; Include loads State,
            // Municipality and Company because the company block prints their fields.
            var informationCompany = await _context.CompanyBusinessNames.Include(x => x.State).Include(x => x.Municipality).Include(x => x.Company)
                .Where(x => x.id_company == id_company)
                .Where(x => x.is_default == true)
                .FirstOrDefaultAsync();

            // Both id_agreement and id_company must match, so an agreement belonging to another
            // company is not found by this query.
            var informationAgreement = await _context.Agreements.Include(x => x.FinancingMethods).Include(x => x.PayMethod).Include(x => x.Company)
                .Where(x => x.id_agreement == id_agreement)
                .Where(x => x.id_company == id_company)
                .FirstOrDefaultAsync();

            // The period must belong to the same agreement. When nothing matches,
            // informationPeriod is null, the credit figures keep their zero start values and the
            // period dates print as "A la fecha" or "----".
            var informationPeriod = await _context.AgreementPeriod.Where(x => x.id_agreement_period == id_period).Where(x => x.id_agreement == id_agreement).FirstOrDefaultAsync();

            var transactionsList = new List<TransactionAgreement>();
            // The period's transactions are loaded once and later drive the transaction table
            // rows. No ordering is applied, so rows appear in the order the query returns them.
            var transactions = await _context.AgreementTransaction.Where(x => x.id_agreement == id_agreement).Where(x => x.id_agreement_period == id_period).ToListAsync();
            // Sums over the period's transactions: non-period rows go here, and in the non-SALDO
            // case every row does.
            decimal amountInAcounts = 0;
            // Used only in the SALDO case, as the sum of the rows marked is_period_transaction.
            decimal amountOutAcounts = 0;
            // Credit used, shown as "Crédito ocupado" and subtracted from limite to give the
            // available credit.
            decimal saldo = 0;
            // Credit limit, also printed as "Saldo anterior" in the balance summary.
            decimal limite = 0;
            // Running totals filled while the transaction and payment rows are written. They
            // appear only in the closing balance summary.
            decimal compras = 0;
            decimal descuentos = 0;
            decimal devoluciones = 0;
            decimal pagos = 0;
            
            // Without a matching period, both credit figures stay at 0, so the limit, used and
            // available cells all print $ 0.
            if(informationPeriod != null)
            {
                // An exact, case-sensitive match on the financing method name picks the branch.
                // Any other name, including a differently cased one, uses the credit-limit branch.
                if(informationAgreement.FinancingMethods.name == "SALDO")
                {
                    // The query is run directly against the database with the same filters as the
                    // transactions list, restricted to regular (non-period) transactions.
                    amountInAcounts = _context.AgreementTransaction.Where(x => x.id_agreement == id_agreement).Where(x => x.id_agreement_period == id_period).Where(x => x.is_period_transaction == false).Sum(x => x.amount);
                    // Period transactions under a SALDO agreement are treated as funds added to
                    // the account, so their sum becomes the limit.
                    amountOutAcounts = _context.AgreementTransaction.Where(x => x.id_agreement == id_agreement).Where(x => x.id_agreement_period == id_period).Where(x => x.is_period_transaction == true).Sum(x => x.amount);
                    // Negating turns the stored sum into a positive used amount. Example: regular
                    // rows summing to -150.00 give saldo 150.00; with limite 500.00 the "Crédito
                    // disponible" cell shows 350.00.
                    saldo = amountInAcounts * -1;
                    limite = amountOutAcounts;
                }
                else
                {
                    // Here all of the period's transactions, period ones included, are summed, and
                    // the limit comes from the agreement rather than from the transactions.
                    amountInAcounts = _context.AgreementTransaction.Where(x => x.id_agreement == id_agreement).Where(x => x.id_agreement_period == id_period).Sum(x => x.amount);
                    // The agreement's credit_limit is cast to decimal so it can be combined with
                    // the decimal sums.
                    limite = (decimal)informationAgreement.credit_limit;
                    // Same sign flip as the SALDO branch. Example: credit_limit 1000 and a
                    // transaction sum of -300 give saldo 300 and available credit 700.
                    saldo = amountInAcounts * -1;
                }
            }
            HtmlNodeCollection listItems = new HtmlNodeCollection(null);

            // The template path is relative to the process working directory. The template must
            // contain elements whose class attribute contains "mainHeader" and "dataClient",
            // because both lookups below take the first match.
            var doc = new HtmlDocument();
            doc.Load(System.IO.Path.Combine("Storage", "Templates", "AccountStatus", "AccountSheet_Template.html"));

            //Add cdn styles
            var header = doc.DocumentNode.SelectSingleNode("//*[contains(@class, 'mainHeader')]");
            // These hrefs are relative, so the browser resolves them from the saved body file's
            // folder, Storage/Temp, one level up into the templates folder. Path.Combine uses the
            // platform separator.
            var cdnIcomoon = System.IO.Path.Combine("../Templates", "Icons", "icomoon.css");
            var cdnBootstrapStyle = System.IO.Path.Combine("../Templates", "Bootstrap", "bootstrap.css");
            var cdnApp = System.IO.Path.Combine("../Templates", "Bootstrap", "app.css");
            // The three stylesheets are appended in this order, so rules in app.css follow
            // bootstrap.css and icomoon.css.
            header.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='"+cdnIcomoon+"' />"));
            header.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='"+cdnBootstrapStyle+"' />"));
            header.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='"+cdnApp+"' />"));

            //Add content body informationCompany
            var contentInformationCompany = doc.DocumentNode.SelectSingleNode("//*[contains(@class, 'dataClient')]");
            // Each collection holds a single fragment built from concatenated markup. Database
            // text is passed through HtmlEncode before insertion, while dates and amounts are
            // inserted as formatted.
            HtmlNodeCollection cInformationCompany = new HtmlNodeCollection(null);
            HtmlNodeCollection cInformationAgreement = new HtmlNodeCollection(null);
            HtmlNodeCollection cResumeAcount = new HtmlNodeCollection(null);
            HtmlNodeCollection headPayments = new HtmlNodeCollection(null);
            HtmlNodeCollection headResum = new HtmlNodeCollection(null);

            //Add content Information Company
            cInformationCompany.Add(HtmlNode.CreateNode("<div class='row' style='margin-top: -45px;'>"+
                "<div class='col-sm-7 col-md-7 col-xs-7'>"+
                    "<div class='row'>"+
                        "<div class='col-sm-12 col-md-12 col-xs-12' style='background-color: #f1f2f5; border-radius: 15px; display: flex; justify-content: center;'>"+
                            "<h5 class='text-xs-center font-weight-bold text-info pt-1'>Tus datos</h5>"+
                        "</div>"+
                    "</div>"+
                    "<div class='row'>"+
                        "<div class='col-sm-12 col-md-12 col-xs-12'>"+
                            "<b class='font-weight-bold' style='font-size: 10px;'>"+System.Net.WebUtility.HtmlEncode(informationCompany.business_name)+"</b>"+
                        "</div>"+
                        "<div class='col-sm-12 col-md-12 col-xs-12'>"+
                            "<b class='font-weight-bold' style='font-size: 10px;'>"+System.Net.WebUtility.HtmlEncode(informationCompany.address)+", "+System.Net.WebUtility.HtmlEncode(informationCompany.colony)+"</b>"+
                        "</div>"+
                        "<div class='col-sm-12 col-md-12 col-xs-12'>"+
                            "<b class='font-weight-bold' style='font-size: 10px;'>"+System.Net.WebUtility.HtmlEncode(informationCompany.Municipality.name)+"</b>"+
                        "</div>"+
                        "<div class='col-sm-12 col-md-12 col-xs-12'>"+
                            "<b class='font-weight-bold' style='font-size: 10px;'>"+System.Net.WebUtility.HtmlEncode(informationCompany.cp.ToString())+", "+System.Net.WebUtility.HtmlEncode(informationCompany.State.name)+"</b>"+
                        "</div>"+
                    "</div>"+
                    "<div class='row mt-1'>"+
                        "<div class='col-sm-12 col-md-12 col-xs-12'>"+
                            "<p class='text-info' style='font-size: 10px;'>RFC: <b class='font-weight-bold' style='font-size: 10px;'>"+System.Net.WebUtility.HtmlEncode(informationCompany.rfc)+"</b></p>"+
                        "</div>"+
                    "</div>"+
                    "<div class='row'>"+
                        "<div class='col-sm-12 col-md-12 col-xs-12' style='border-top: 1px solid #3bafda'>"+
                            "<p class='text-info font-weight-bold' style='font-size: 11px;'>Verifica que todos tus datos personales estén correctos</p>"+
                        "</div>"+
                    "</div>"+
                "</div>"+
                "<div class='col-sm-5 col-md-5 col-xs-5'>"+
                    "<div class='row'>"+
                        "<div class='col-sm-6 col-md-6 col-xs-6' style='background-color: #f1f2f5; border-radius: 15px; display: flex;'>"+
                            "<p class='text-xs-left font-weight-bold text-info pt-1' style='font-size: 11px;'>No. de cliente</p>"+
                        "</div>"+
                        "<div class='col-sm-6 col-md-6 col-xs-6' style='border-radius: 15px; display: flex;'>"+
                            "<p class='font-weight-bold text-xs-right pt-1' style='font-size: 11px;'>"+System.Net.WebUtility.HtmlEncode(informationCompany.Company.code)+"</p>"+
                        "</div>"+
                    "</div>"+
                    "<div class='row'>"+
                        "<div class='col-sm-6 col-md-6 col-xs-6' style='background-color: #f1f2f5; border-radius: 15px; display: flex;'>"+
                            "<p class='text-xs-left font-weight-bold text-info pt-1' style='font-size: 11px;'>No. de convenio</p>"+
                        "</div>"+
                        "<div class='col-sm-6 col-md-6 col-xs-6' style='border-radius: 15px; display: flex;'>"+
                            "<p class='font-weight-bold text-xs-right pt-1' style='font-size: 11px;'>"+System.Net.WebUtility.HtmlEncode(informationAgreement.contract_number)+"</p>"+
                        "</div>"+
                    "</div>"+
                    "<div class='row'>"+
                        "<div class='col-sm-6 col-md-6 col-xs-6' style='background-color: #f1f2f5; border-radius: 15px; display: flex;'>"+
                            "<p class='text-xs-left font-weight-bold text-info pt-1' style='font-size: 11px;'><i class='icon-calendar'></i>   Fecha de corte</p>"+
                        "</div>"+
                        "<div class='col-sm-6 col-md-6 col-xs-6' style='border-radius: 15px; display: flex;'>"+
                            "<p class='font-weight-bold text-xs-right pt-1' style='font-size: 11px;'>"+(informationPeriod?.to == null ? "A la fecha" : informationPeriod.to.Value.ToString("dd/MM/yyyy"))+"</p>"+
                        "</div>"+
                    "</div>"+
                "</div>"+
            "</div>"));
            
            //Add content Information Agreement
            cInformationAgreement.Add(HtmlNode.CreateNode("<div>"+
                "<div class='row mt-2'>"+
                    "<div class='col-sm-12 col-md-12 col-xs-12' style='background-color: #f1f2f5; border-radius: 15px; display: flex;'>"+
                        "<p class='text-xs-center font-weight-bold text-info pt-1' style='font-size: 13px;'>Información financiera</p>"+
                    "</div>"+
                "</div>"+
                "<div class='row mt-1'>"+
                    "<div class='col-sm-4 col-md-4 col-xs-4 bg-info'>"+
                        "<p class='text-xs-center font-weight-bold text-white pt-1' style='font-size: 12px;'>Periodo</p>"+
                    "</div>"+
                    "<div class='col-sm-4 col-md-4 col-xs-4 bg-info'>"+
                        "<p class='text-xs-center font-weight-bold text-white pt-1' style='font-size: 12px;'>Método de pago</p>"+
                    "</div>"+
                    "<div class='col-sm-4 col-md-4 col-xs-4 bg-info'>"+
                        "<p class='text-xs-center font-weight-bold text-white pt-1' style='font-size: 12px;'>Fecha limite de pago</p>"+
                    "</div>"+
                "</div>"+
                "<div class='row'>"+
                    "<div class='col-sm-4 col-md-4 col-xs-4'>"+
                        "<p class='text-xs-center font-weight-bold' style='padding:10px; font-size: 11px; background-color: #f1f2f5; border-radius: 15px; display: flex;'>"+(informationPeriod?.from.ToString("dd/MM/yyyy") ?? "")+" - "+(informationPeriod?.to == null ? "A la fecha" : informationPeriod.to.Value.ToString("dd/MM/yyyy"))+"</p>"+
                    "</div>"+
                    "<div class='col-sm-4 col-md-4 col-xs-4'>"+
                        "<p class='text-xs-center font-weight-bold' style='padding:10px; font-size: 11px; background-color: #f1f2f5; border-radius: 15px; display: flex;'>"+System.Net.WebUtility.HtmlEncode(informationAgreement.PayMethod.name)+"</p>"+
                    "</div>"+
                    "<div class='col-sm-4 col-md-4 col-xs-4'>"+
                        "<p class='text-xs-center font-weight-bold' style='padding:10px; font-size: 11px; background-color: #f1f2f5; border-radius: 15px; display: flex;'>"+(informationPeriod?.to == null ? "----" : informationPeriod.to.Value.ToString("dd/MM/yyyy"))+"</p>"+
                    "</div>"+
                "</div>"+
                "<div class='row mt-1'>"+
                    "<div class='col-sm-3 col-md-3 col-xs-3 bg-info'>"+
                        "<p class='text-xs-center font-weight-bold text-white pt-1' style='font-size: 12px;'>Limite de crédito</p>"+
                    "</div>"+
                    "<div class='col-sm-3 col-md-3 col-xs-3 bg-info'>"+
                        "<p class='text-xs-center font-weight-bold text-white pt-1' style='font-size: 12px;'>Crédito ocupado</p>"+
                    "</div>"+
                    "<div class='col-sm-3 col-md-3 col-xs-3 bg-info'>"+
                        "<p class='text-xs-center font-weight-bold text-white pt-1' style='font-size: 12px;'>Crédito disponible</p>"+
                    "</div>"+
                    "<div class='col-sm-3 col-md-3 col-xs-3 bg-info'>"+
                        "<p class='text-xs-center font-weight-bold text-white pt-1' style='font-size: 12px;'>Saldo a favor</p>"+
                    "</div>"+
                "</div>"+
                "<div class='row'>"+
                    "<div class='col-sm-3 col-md-3 col-xs-3'>"+
                        "<p class='text-xs-center font-weight-bold' style='padding:10px; font-size: 11px; background-color: #f1f2f5; border-radius: 15px; display: flex;'>$ "+limite.ToString()+"</p>"+
                    "</div>"+
                    "<div class='col-sm-3 col-md-3 col-xs-3'>"+
                        "<p class='text-xs-center font-weight-bold' style='padding:10px; font-size: 11px; background-color: #f1f2f5; border-radius: 15px; display: flex;'>$ "+saldo.ToString()+"</p>"+
                    "</div>"+
                    "<div class='col-sm-3 col-md-3 col-xs-3'>"+
                        "<p class='text-xs-center font-weight-bold' style='padding:10px; font-size: 11px; background-color: #f1f2f5; border-radius: 15px; display: flex;'>$ "+(limite-saldo).ToString()+"</p>"+
                    "</div>"+  
                    "<div class='col-sm-3 col-md-3 col-xs-3'>"+
                        "<p class='text-xs-center font-weight-bold' style='padding:10px; font-size: 11px; background-color: #f1f2f5; border-radius: 15px; display: flex;'>$ 0.00</p>"+
                    "</div>"+    
                "</div>"+
            "</div>"));

            // This fragment carries the empty tbody with class tblTransactions. The transaction
            // rows can only be added after the fragment is attached to the document.
            cResumeAcount.Add(HtmlNode.CreateNode("<div>"+
                "<div class='row mt-2'>"+
                    "<div class='col-sm-12 col-md-12 col-xs-12' style='background-color: #f1f2f5; border-radius: 15px; display: flex;'>"+
                        "<p class='text-xs-center font-weight-bold text-info pt-1' style='font-size: 13px;'>Resumen general</p>"+
                    "</div>"+
                "</div>"+
                "<div class='row mt-1'>"+
                    "<div class='col-sm-12 col-md-12 col-xs-12'>"+
                    "<table class='table'>"+
                        "<thead class='bg-info'><tr>"+
                        "<th class='text-white'>Fecha</th>"+
                        "<th class='text-white'>Tipo</th>"+
                        "<th class='text-white'>Concepto</th>"+
                        "<th class='text-white'>Cargo</th>"+
                        "<th class='text-white'>Abono</th></tr></thead>"+
                        "<tbody class='tblTransactions'>"+
                        "</tbody>"+
                    "</table>"+
                    "</div>"+
                "</div>"+
            "</div>"));

            // The sections are appended in a fixed order, which sets their order on the page:
            // company data, financial information, then the transaction table. Payments and the
            // balance summary follow later.
            contentInformationCompany.AppendChildren(cInformationCompany);
            contentInformationCompany.AppendChildren(cInformationAgreement);
            contentInformationCompany.AppendChildren(cResumeAcount);

            // This lookup must come after the cResumeAcount fragment is appended. Before that, the
            // tblTransactions element is not part of the document and the lookup finds nothing.
            var contentTransactions = doc.DocumentNode.SelectSingleNode("//*[contains(@class, 'tblTransactions')]");
            HtmlNodeCollection transactionsItems = new HtmlNodeCollection(null);
            // Each transaction falls into the first matching case: discount, return, period
            // movement, exam purchase, then profile purchase. A row that matches none still
            // prints, with an empty type and concept, the stored amount under "Cargo" and 0 under
            // "Abono".
            foreach (var transaction in transactions)
            {
                // This value is shown in the "Cargo" column. Each case may negate it or zero it
                // before the row is written.
                var amount = transaction.amount;
                // This value is shown in the "Abono" column. It is a double, unlike the decimal
                // amounts.
                double devolution = 0;
                var type = "";
                string concept = "";
                
                // The format "hh:mm tt" gives a 12-hour clock with the AM/PM designator. No
                // culture is passed, so the current culture supplies the designator text.
                string date = transaction.created_at.ToString("dd/MM/yyyy hh:mm tt");
                // A discount takes priority over every other link on the transaction, even when
                // exam or profile ids are also set.
                if(transaction.id_work_order_discount != null){
                    type = "Descuento";
                    // Only the discount percentage is projected. The concept then reads, for
                    // example, "Descuento del 10% " before the exam or profile details are
                    // appended.
                    var percentagewod = await _context.WorkOrderDiscount.Where(x => x.id_work_order_discount == transaction.id_work_order_discount).Select(x => x.percentage).FirstOrDefaultAsync();
                    concept = "Descuento del "+percentagewod.ToString()+"% ";
                    // The exam link is checked before the profile link, so a discount carrying
                    // both describes only the exam.
                    if(transaction.id_work_order_exam != null)
                    {
                        // The projection builds the description in the query, as "name [ code ]
                        // NIM: nim".
                        var infoExam = await _context.WorkOrderExam.Include(x => x.exam).Include(x => x.workOrder).Where(x => x.id_work_order_exam == transaction.id_work_order_exam).Select(x => x.exam.name+" [ "+x.exam.code+" ] NIM: "+x.workOrder.nim).FirstOrDefaultAsync();
                        concept = concept+" al examen " + infoExam;
                    }
                    else if(transaction.id_work_order_profiles != null)
                    {
                        var infoProfile = await _context.WorkOrderProfile.Include(x => x.profile).Where(x => x.id_work_order_profile == transaction.id_work_order_profiles).Select(x => x.profile.name+" [ "+x.profile.abbreviation+" ] NIM: "+x.workOrder.nim).FirstOrDefaultAsync();
                        concept = concept +" al perfil "+ infoProfile;
                    }
                    // The display value is negated, while the descuentos total below adds the
                    // stored amount unchanged.
                    amount = amount * -1;
                    // descuentos is subtracted in the closing "Saldo total" formula.
                    descuentos += transaction.amount;
                }
                else if(transaction.id_return_reason != null)
                {
                    // For a return, the concept depends on which single link is set. When both
                    // links are set, or neither, the return reason text is used instead.
                    type = "Devolución";
                    // This case requires an exam link and no profile link. The next case requires
                    // the reverse.
                    if(transaction.id_work_order_exam != null && transaction.id_work_order_profiles == null)
                    {
                        var infoReturn = await _context.WorkOrderExam.Include(x => x.workOrder).Include(x => x.exam).Where(x => x.id_work_order_exam == transaction.id_work_order_exam).Select(x => x.exam.name+"["+x.exam.code+"] del NIM "+x.workOrder.nim).FirstOrDefaultAsync();                        
                        concept = "Devolución por el examen: " + infoReturn;
                    }
                    else if(transaction.id_work_order_exam == null && transaction.id_work_order_profiles != null)
                    {
                        var infoReturn = await _context.WorkOrderProfile.Include(x => x.workOrder).Include(x => x.profile).Where(x => x.id_work_order_profile == transaction.id_work_order_profiles).Select(x => x.profile.name+"["+x.profile.abbreviation+"] del NIM: "+x.workOrder.nim).FirstOrDefaultAsync();
                        concept = "Devolución por el perfil: " + infoReturn;
                    }
                    else
                    {
                        // This is the fallback for a return tied to neither link or to both; it
                        // looks up the reason text by id_return_reason.
                        var infoReturn = await _context.ReturnReason.Where(x => x.id_return_reason == transaction.id_return_reason).Select(x => x.reason).FirstOrDefaultAsync();
                        concept = "Devolución por el concepto: " + infoReturn;
                    }
                    // A return puts nothing under "Cargo"; its stored amount moves to the "Abono"
                    // column and into the devoluciones total.
                    amount = 0;
                    devolution = (double)transaction.amount;
                    // devoluciones is subtracted in the closing "Saldo total" formula.
                    devoluciones += transaction.amount;
                    
                }
                else if(transaction.is_period_transaction)
                {
                    // This is the same financing-method test as in the credit calculation, so
                    // period movements are labelled consistently with how limite was derived.
                    if(informationAgreement.FinancingMethods.name == "SALDO")
                    {
                        // Under SALDO, a period transaction is a deposit. It keeps its stored
                        // amount under "Cargo" and also shows it under "Abono". No running total
                        // changes here.
                        type = "Abono";
                        concept = "Se realizo un abono";
                        devolution = (double)transaction.amount;
                    }
                    else
                    {
                        // On credit agreements, a period transaction records a change to the
                        // credit line. Both money columns print 0 and the amount appears only in
                        // the concept text.
                        type = "Crédito";
                        concept = "Modificación a la linea de credito $ "+transaction.amount.ToString();
                        amount = 0;
                        devolution = 0;
                    }
                }
                else if (transaction.id_work_order_exam != null)
                {
                    type = "Compra";
                    // A plain purchase of an exam; the description uses "NIM" without the colon
                    // used in the discount text.
                    var infoExam = await _context.WorkOrderExam.Include(x => x.exam).Include(x => x.workOrder).Where(x => x.id_work_order_exam == transaction.id_work_order_exam).Select(x => x.exam.name+" [ "+x.exam.code+" ] NIM "+x.workOrder.nim).FirstOrDefaultAsync();
                    concept = "Examen realizado " + infoExam;
                    // The amount is negated so purchases stored as negative values display as
                    // positive charges. Example: a stored -250.00 prints "$ 250.00" and adds
                    // 250.00 to compras.
                    amount = amount * -1;
                    // Unlike descuentos, compras accumulates the negated display value.
                    compras += amount;
                }
                else if (transaction.id_work_order_profiles != null)
                {
                    // This is a profile purchase, handled the same way as an exam purchase:
                    // negated for display and added to compras.
                    type = "Compra";
                    var infoProfile = await _context.WorkOrderProfile.Include(x => x.profile).Include(x => x.workOrder).Where(x => x.id_work_order_profile == transaction.id_work_order_profiles).Select(x => x.profile.name+" [ "+x.profile.abbreviation+" ] NIM "+x.workOrder.nim).FirstOrDefaultAsync();
                    concept = "Perfil realizado "+ infoProfile;
                    amount = amount * -1;
                    compras += amount;
                }

                // type and concept are HTML-encoded because they contain database text. The date
                // and both amounts are written with default ToString formatting.
                transactionsItems.Append(HtmlNode.CreateNode("<tr style='font-size: 11px;'><td>"+date+"</td><td>"+System.Net.WebUtility.HtmlEncode(type)+"</td><td>"+System.Net.WebUtility.HtmlEncode(concept)+"</td><td>$ "+amount.ToString()+"</td><td>$ "+devolution.ToString()+"</td></tr>"));
            }

            // All rows are appended in one call, in the loop's order.
            contentTransactions.AppendChildren(transactionsItems);

            //Add content Payments
            headPayments.Add(HtmlNode.CreateNode("<div>"+
            "<div class='row mt-2'>"+
                "<div class='col-sm-12 col-md-12 col-xs-12' style='background-color: #f1f2f5; border-radius: 15px; display: flex;'>"+
                    "<p class='text-xs-center font-weight-bold text-info pt-1' style='font-size: 13px;'>Detalle de pagos realizados</p>"+
                "</div>"+
            "</div>"+
            "<div class='row mt-1'>"+
                "<div class='col-sm-12 col-md-12 col-xs-12'>"+
                "<table class='table'>"+
                    "<thead class='bg-info'><tr>"+
                    "<th class='text-white'>Fecha</th>"+
                    "<th class='text-white'>Movimiento</th>"+
                    "<th class='text-white'>Concepto</th>"+
                    "<th class='text-white'>Abono</th></tr></thead>"+
                    "<tbody class='tblPayments'>"+
                    "</tbody>"+
                "</table>"+
                "</div>"+
            "</div>"+
            "</div>"));
            // The payments section goes after the transaction table, so its tbody can now be
            // located by class.
            contentInformationCompany.AppendChildren(headPayments);
            
            // As with tblTransactions, this lookup only succeeds because headPayments was appended
            // on the previous step.
            var contentPayments = doc.DocumentNode.SelectSingleNode("//*[contains(@class, 'tblPayments')]");
            HtmlNodeCollection paymentsItems = new HtmlNodeCollection(null);

            // Payments are filtered by period id alone and sorted oldest first by created_at.
            var paymentsPeriod = await _context.AgreementPaymentPeriod.OrderBy(x => x.created_at).Where(x => x.id_agreement_period == id_period).ToListAsync();
            foreach (var payment in paymentsPeriod)
            {
                // Every payment row has fixed "Pago" and "Pago registrado" labels. The date uses
                // the same 12-hour format as the transaction table.
                paymentsItems.Append(HtmlNode.CreateNode("<tr style='font-size: 11px;'><td>"+payment.created_at.ToString("dd/MM/yyyy hh:mm tt")+"</td><td>Pago</td><td>Pago registrado</td><td>$ "+payment.amount.ToString()+"</td></tr>"));
                // The total of all listed payments feeds "- Pagos" in the summary.
                pagos += payment.amount;
            }
            
            // With no payments for the period, the table keeps only its header row.
            contentPayments.AppendChildren(paymentsItems);

            //Add header resume banlace
            headResum.Add(HtmlNode.CreateNode("<div>"+
                "<div class='row mt-1 mb-2'>"+
                    "<div class='col-sm-4 col-md-4 col-xs-4' style='background-color: #f1f2f5; border-radius: 15px; display: flex;'>"+
                        "<p class='text-xs-center font-weight-bold text-info pt-1' style='font-size: 13px;'>Resumen de saldos</p>"+
                    "</div>"+
                "</div>"+
                "<div class='row'>"+
                    "<div class='col-sm-4 col-md-4 col-xs-4'>"+
                        "<div class='row'>"+
                            "<div class='col-sm-6 col-md-6 col-xs-6'>"+
                                "<p class='text-xs-left font-weight-bold text-info' style='font-size: 11px;'>Saldo anterior</p>"+
                            "</div>"+
                            "<div class='col-sm-6 col-md-6 col-xs-6' style='border-radius: 15px; display: flex;'>"+
                                "<p class='font-weight-bold text-xs-right' style='font-size: 11px;'>$ "+limite.ToString()+"</p>"+
                            "</div>"+
                        "</div>"+
                        "<div class='row'>"+
                            "<div class='col-sm-6 col-md-6 col-xs-6'>"+
                                "<p class='text-xs-left font-weight-bold text-info' style='font-size: 11px;'>+ Compras</p>"+
                            "</div>"+
                            "<div class='col-sm-6 col-md-6 col-xs-6' style='border-radius: 15px; display: flex;'>"+
                                "<p class='font-weight-bold text-xs-right' style='font-size: 11px;'>$ "+compras.ToString()+"</p>"+
                            "</div>"+
                        "</div>"+
                        "<div class='row'>"+
                            "<div class='col-sm-6 col-md-6 col-xs-6'>"+
                                "<p class='text-xs-left font-weight-bold text-info' style='font-size: 11px;'>- Descuentos </p>"+
                            "</div>"+
                            "<div class='col-sm-6 col-md-6 col-xs-6' style='border-radius: 15px; display: flex;'>"+
                                "<p class='font-weight-bold text-xs-right' style='font-size: 11px;'>$ "+descuentos.ToString()+"</p>"+
                            "</div>"+
                        "</div>"+
                        "<div class='row'>"+
                            "<div class='col-sm-6 col-md-6 col-xs-6'>"+
                                "<p class='text-xs-left font-weight-bold text-info' style='font-size: 11px;'>- Pagos </p>"+
                            "</div>"+
                            "<div class='col-sm-6 col-md-6 col-xs-6' style='border-radius: 15px; display: flex;'>"+
                                "<p class='font-weight-bold text-xs-right' style='font-size: 11px;'>$ "+pagos.ToString()+"</p>"+
                            "</div>"+
                        "</div>"+
                        "<div class='row'>"+
                            "<div class='col-sm-6 col-md-6 col-xs-6'>"+
                                "<p class='text-xs-left font-weight-bold text-info' style='font-size: 11px;'>- Devoluciones </p>"+
                            "</div>"+
                            "<div class='col-sm-6 col-md-6 col-xs-6' style='border-radius: 15px; display: flex;'>"+
                                "<p class='font-weight-bold text-xs-right' style='font-size: 11px;'>$ "+devoluciones.ToString()+"</p>"+
                            "</div>"+
                        "</div>"+
                        "<div class='row'>"+
                            "<div class='col-sm-6 col-md-6 col-xs-6'>"+
                                "<p class='text-xs-left font-weight-bold text-info' style='font-size: 11px;'><b>Saldo total:</b></p>"+
                            "</div>"+
                            "<div class='col-sm-6 col-md-6 col-xs-6' style='border-radius: 15px; display: flex;'>"+
                                "<p class='font-weight-bold text-xs-right' style='font-size: 11px;'>$ "+(compras - (descuentos + pagos + devoluciones)).ToString()+"</p>"+
                            "</div>"+
                        "</div>"+
                    "</div>"+
                "</div>"+
            "</div>"));
            // The balance summary shows limite as "Saldo anterior", and the total is compras minus
            // the other three totals. Example: compras 1000, descuentos 100, pagos 400 and
            // devoluciones 50 give a "Saldo total" of 450. limite is not part of that total.
            contentInformationCompany.AppendChildren(headResum);

            //Save body content
            var paths = new[] { "Storage", "Temp" };
            // The file name carries a unique suffix, so each call writes its own body file.
            string name = "";
            // The "N" format gives 32 hex digits without hyphens, so names look like
            // "estado_cuenta_body_" followed by that string.
            name = "estado_cuenta_body_" + System.Guid.NewGuid().ToString("N");
            // The result is Storage/Temp/<name>.html, relative to the working
            // directory.
            var fullPath = System.IO.Path.Combine(paths.ToList().Append(name+".html").ToArray());
            // Saving happens only after every section is appended. The file lands in Storage/Temp
            // relative to the working directory, which must already exist.
            doc.Save(fullPath);

            //Content headerPDF
            string headerHTML = await CreateHeaderStatusAccount(id_company, _context, _config);

            //PDF Create Document
            ExecutePdfByHeader(headerHTML, name, _config);
            // The base name, without the ".html" extension, is returned. This is the same value
            // passed to ExecutePdfByHeader together with the header HTML from
            // CreateHeaderStatusAccount.
            return name;
        }
    }
}
