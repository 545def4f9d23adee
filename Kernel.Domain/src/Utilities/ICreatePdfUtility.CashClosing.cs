/*
 * Fills three HTML templates with data and writes each result into Storage/Temp: a cash-flow
 * ticket, a multi-page cash-closing report, and a daily worksheet header. Each builder loads its
 * template, appends stylesheet links to the element whose class contains 'mainHeader', and then
 * appends generated markup under placeholder elements that it finds by class name. Values from the
 * models pass through HtmlText before they are put into markup. The two cash builders pass the
 * saved file's base name to a PDF routine and then return that name. The worksheet header only
 * saves the HTML and returns its name.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using Kernel.Domain.DTO.Configuration.CashFlow;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Microsoft.Extensions.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.IO.Compression;
using System.Net;

namespace Kernel.Domain.Utilities
{
    public partial class ICreatePdfUtility
    {
        /// <summary>
        /// Builds the ticket for one cash-flow cut. It fills the header, the start and cut dates,
        /// one row per entry in movements, and the discount, devolution, total and captured-amount
        /// cells. It then saves the page as ticket_corte_caja_ plus model.nim_ini and passes that
        /// base name to ExecutePdfNoHeaderTicket.
        /// </summary>
        public string MakeTicketCashFlow(PrintTicketCashFlowViewModel model, Dictionary<int,ListMovementViewModel> movements,  IConfiguration _config)
        {

            HtmlNodeCollection bodyTemplate = new HtmlNodeCollection(null);
            HtmlDocument document = new HtmlDocument();
            // Relative path, so the template is read from the process's current working directory.
            document.Load(Path.Combine("Storage", "Templates", "TickerCashFlow", "TicketCashFlow_Template.html"));

            // The template must contain an element with this class; otherwise SelectSingleNode
            // returns null and the appends below fail. Every later placeholder lookup has the same
            // requirement. Because contains() matches substrings, the first element in document
            // order whose class includes the text is used.
            HtmlNode mainHeader = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'mainHeader')]");
            // These links are relative to the saved file. The page is written to Storage/Temp, so
            // '../Templates' resolves to Storage/Templates.
            string icomoonPath = Path.Combine("../Templates", "Icons", "icomoon.css");
            string bootstrapPath = Path.Combine("../Templates", "Bootstrap", "bootstrap.css");
            string appPath = Path.Combine("../Templates", "Bootstrap", "app.css");
            mainHeader.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='" + icomoonPath + "' />"));
            mainHeader.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='" + bootstrapPath + "' />"));
            mainHeader.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='" + appPath + "' />"));

            // The logo is drawn only when a file name is set and that file exists under the branch
            // logos folder. Otherwise the 'logotipo' placeholder stays empty.
            if (model.logotipo != null && File.Exists(Path.Combine("Storage", "Images", "Branches", "Logos", model.logotipo)))
            {
                byte[] image = fromFileUtility.getImage("Storage", "Images", "Branches", "Logos", model.logotipo);
                HtmlNodeCollection image_body = new HtmlNodeCollection(null);
                HtmlNode image_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'logotipo')]");
                // The image bytes are embedded as a base64 PNG data URI, so the saved HTML needs
                // no image path. A zero-length array produces an empty src.
                image_body.Add(HtmlNode.CreateNode("<img class='logo' style='width: 130px; height: 60px; margin-bottom: 5px;' src='"+ (((image?.Length) != 0) ?  "data:image/png;base64," + Convert.ToBase64String(image) : "")  +"' />"));
                image_node.AppendChildren(image_body);
            }

            HtmlNodeCollection commercialLine_body = new HtmlNodeCollection(null);
            HtmlNode commercialLine_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'nameCommercialLine')]");
            // HtmlText encodes the commercial name, so characters such as '<' or '&' display as
            // text rather than becoming markup.
            commercialLine_body.Add(HtmlNode.CreateNode("<h4 class='text-xs-center text-bold-700'>"+ HtmlText(model.nameCommercialLine) + "</h4>"));
            commercialLine_node.AppendChildren(commercialLine_body);

            HtmlNodeCollection rfc_body = new HtmlNodeCollection(null);
            HtmlNode rfc_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'labelRfc')]");
            rfc_body.Add(HtmlNode.CreateNode("<p class='text-xs-center font_s11' style='margin-bottom: 0;'>R.F.C  " + HtmlText(model.rfc) + "</p>"));
            rfc_node.AppendChildren(rfc_body);

            HtmlNodeCollection labelBranch_body = new HtmlNodeCollection(null);
            HtmlNode labelBranch_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'labelBranch')]");
            labelBranch_body.Add(HtmlNode.CreateNode("<p class='text-xs-center font_s11' style='margin-bottom: 0;'><b>" + HtmlText(model.name_branch) + "</b></p>"));
            labelBranch_node.AppendChildren(labelBranch_body);

            HtmlNodeCollection labelUser_body = new HtmlNodeCollection(null);
            HtmlNode labelUser_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'labelUser')]");
            // This placeholder always receives the fixed caption DETALLE, not a user name.
            labelUser_body.Add(HtmlNode.CreateNode("<p class='text-xs-center font_s11' style='margin-bottom: 0;'>DETALLE</p>"));
            labelUser_node.AppendChildren(labelUser_body);

            HtmlNodeCollection colDetailCashFlow_body = new HtmlNodeCollection(null);
            HtmlNode colDetailCashFlow_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'colDetailCashFlow')]");
            // One bordered table shows the start and cut timestamps, each built as its date and
            // time joined by a space.
            colDetailCashFlow_body.Add(HtmlNode.CreateNode(@"
                    <div>
                        <div class='col-sm-12 col-md-12 col-xs-12'>
                            <div class='table-responsive'>
                                <table class='table table-bordered' style='width: 100%'>
                                    <thead>
                                        <tr>
                                            <th class='bg-info text-white text-xs-center' colspan='2'><h5 class='text-xs-center'>Detalle</h5></th>
                                        </tr>
                                        <tr class='text-xs-center'>
                                            <th class='text-xs-center'>Fecha de inicio</th>
                                            <th class='text-xs-center'>Fecha de corte</th>
                                        </tr>
                                    </thead>
                                    <tbody>
                                        <tr>    
                                            <td class='text-xs-center'><p>" + HtmlText(model.date_ini) + " " + HtmlText(model.time_ini) + @"</p></td>
                                            <td class='text-xs-center'><p>" + HtmlText(model.date_end) + " " + HtmlText(model.time_end) + @"</p></td>
                                        </tr>
                                    </tbody>
                                </table>
                            </div>
                        </div>                                           
                    </div>
                "));
            colDetailCashFlow_node.AppendChildren(colDetailCashFlow_body);


            HtmlNodeCollection tBodyConcepts_body = new HtmlNodeCollection(null);
            HtmlNode tBodyConcepts_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'tBodyConcepts')]");
            // Each movement becomes one table row with its payment method and formatted amount.
            // Each row is wrapped in its own div before it is added to the 'tBodyConcepts'
            // placeholder.
            foreach (var itemTicket in movements) { 
                HtmlNode node = HtmlNode.CreateNode(@"<div></div>");
                // The C format uses the current culture's currency symbol. Only when that symbol
                // is the generic '¤', as in the invariant culture, is it replaced. For example,
                // 1234.5 formats as '¤1,234.50' and becomes '$ 1,234.50'.
                string amount = String.Format("{0:C}", itemTicket.Value.amount).Replace("¤", "$ ");
                node.AppendChild(HtmlNode.CreateNode(@"<tr>
                         <td class='text-xs-left'>" + HtmlText(itemTicket.Value.pay_method) + @"</td>
                         <td class='text-xs-right'><b>" + amount + @"</b></td>
                    </tr>
                    "));
                tBodyConcepts_body.Add(node);
            }
            tBodyConcepts_node.AppendChildren(tBodyConcepts_body);


            HtmlNodeCollection tBodyDiscounts_body = new HtmlNodeCollection(null);
            HtmlNode tBodyDiscounts_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'tdDiscounts')]");
            // The discount, devolution, total and captured-amount cells all use the same currency
            // formatting and '¤' replacement as the movement rows.
            string discountD = String.Format("{0:C}", model.amount_discounts).Replace("¤", "$ ");
            tBodyDiscounts_body.Add(HtmlNode.CreateNode("<p class='text-xs-center'><b>" + discountD + "</b></p>"));
            tBodyDiscounts_node.AppendChildren(tBodyDiscounts_body);


            HtmlNodeCollection tBodyDevolutions_body = new HtmlNodeCollection(null);
            HtmlNode tBodyDevolutions_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'tdDevolutions')]");
            string devolutionsD = String.Format("{0:C}", model.amount_devolutions).Replace("¤", "$ ");
            tBodyDevolutions_body.Add(HtmlNode.CreateNode("<p class='text-xs-center'><b>" + devolutionsD + "</b></p>"));
            tBodyDevolutions_node.AppendChildren(tBodyDevolutions_body);


            HtmlNodeCollection tdTotal_body = new HtmlNodeCollection(null);
            HtmlNode tdTotal_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'tdTotal')]");
            string totalD = String.Format("{0:C}", model.amount_total).Replace("¤", "$ ");
            tdTotal_body.Add(HtmlNode.CreateNode("<p class='text-xs-center'><b>" + totalD + "</b></p>"));
            tdTotal_node.AppendChildren(tdTotal_body);


            // amount_capture_user fills the 'tdCaptureAmount' cell and sits next to the computed
            // total on the ticket.
            HtmlNodeCollection tdCaptureAmount_body = new HtmlNodeCollection(null);
            HtmlNode tdCaptureAmount_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'tdCaptureAmount')]");
            string amount_capture_userD = String.Format("{0:C}", model.amount_capture_user).Replace("¤", "$ ");
            tdCaptureAmount_body.Add(HtmlNode.CreateNode("<p class='text-xs-center'><b>" + amount_capture_userD + "</b></p>"));
            tdCaptureAmount_node.AppendChildren(tdCaptureAmount_body);

            HtmlNodeCollection comments_body = new HtmlNodeCollection(null);
            HtmlNode comments_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'comments')]");
            comments_body.Add(HtmlNode.CreateNode("<p><b>" + HtmlText(model.comments) + "</b></p>"));
            comments_node.AppendChildren(comments_body);

            HtmlNodeCollection colDetailNameUser_body = new HtmlNodeCollection(null);
            HtmlNode colDetailNameUser_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'colDetailNameUser')]");
            colDetailNameUser_body.Add(HtmlNode.CreateNode("<p class='text-xs-center'><b>" + HtmlText(model.name_user) + "</b></p>"));
            colDetailNameUser_node.AppendChildren(colDetailNameUser_body);

            // The output name depends only on model.nim_ini. Printing the same cut twice writes to
            // the same Storage/Temp file.
            List<string> _path = new string[] { "Storage", "Temp" }.ToList();
            string docName = String.Empty;
            docName = "ticket_corte_caja_" + model.nim_ini;
            _path.Add($"{docName}.html");
            string path = Path.Combine(_path.ToArray());
            // The HTML must be on disk before the PDF routine is called, because that routine
            // receives only the base name.
            document.Save(path);

            // The base name is returned without the .html extension so the caller can identify the
            // generated document.
            ExecutePdfNoHeaderTicket(docName, _config);
            return docName;
        }

        /// <summary>
        /// Builds the cash-closing report. It splits WorkOrderDetailCash into pages of 24 rows,
        /// each with its own heading and table. It then fills the payment-method table and the
        /// discount, devolution and patient totals. It saves the page under a random name and
        /// passes that name to ExecutePdfNoHeaderOritation.
        /// </summary>
        public async Task<string> MakeCashClosing(PrintCashClosingViewModel model, IConfiguration _config, List<User> users)

        {
            HtmlNodeCollection bodyTemplate = new HtmlNodeCollection(null);
            HtmlDocument document = new HtmlDocument();
            // This uses the CashClosing template, so the placeholder classes searched below must
            // exist in that file.
            document.Load(Path.Combine("Storage", "Templates", "CashClosing", "CashClosing_Template.html"));

            HtmlNode mainHeader = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'mainHeader')]");

            string icomoonPath = Path.Combine("../Templates", "Icons", "icomoon.css");
            string bootstrapPath = Path.Combine("../Templates", "Bootstrap", "bootstrap.css");
            string appPath = Path.Combine("../Templates", "Bootstrap", "app.css");

            mainHeader.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='" + icomoonPath + "' />"));
            mainHeader.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='" + bootstrapPath + "' />"));
            mainHeader.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='" + appPath + "' />"));




            // Every page block built in the chunk loop is appended under this single placeholder.
            HtmlNode colDetailCashFlow_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'colDetailCashFlow')]");

            // Integer division of the index by 24 assigns rows to pages. For example, 50 rows give
            // indexes 0–23, 24–47 and 48–49, so the pages hold 24, 24 and 2 rows. An empty list
            // gives no pages and no detail tables.
            var chunks = model.WorkOrderDetailCash
                .Select((obj, index) => new { obj, index })
                .GroupBy(item => item.index / 24)
                .Select(group => group.Select(item => item.obj).ToList())
                .ToList();


            // Each chunk produces one heading, one detail table and one page-break marker, in that
            // order.
            foreach (var itemChunk in chunks)
            {


                // The clock is read again for every chunk. Pages built across a second boundary
                // can therefore show slightly different times.
                string currentTimeString = DateTime.Now.ToString("h:mm:ss tt");

                string day = DateTime.Now.ToString("dd-MM-yyyy");
                string dayTime = day + " " + currentTimeString;

                HtmlNodeCollection colDetailCashFlow_body = new HtmlNodeCollection(null);
                // This block holds the branch and date heading plus an empty 'tbodyDetail' body.
                // That body is located again below to receive this chunk's rows.
                colDetailCashFlow_body.Add(HtmlNode.CreateNode(@"
 
                    <div>
                      <div class='col-sm-12 col-md-12 col-xs-12'>
                         <div class='table-responsive'>
                                <table style='width: 100%'>
                                    <thead>
                                      <tr class='text-xs-center'; width: 100%;'>
                                          <th class='text-xs-center' style='font-size: 20px:text-align: start; align-items: start;'>Sucursal: " + HtmlText(model.name_branch) + @"</th>
                                          <th class='text-xs-center' style='font-size: 16px;text-align: end; align-items: start;'>Fecha: " + dayTime + @"</th>
                                      </tr>
                                    </thead>
                                </table>
                         </div>
                      </div>
                       
                    
                   
                        
                          <div class='col-sm-12 col-md-12 col-xs-12' style='margin-bottom: 50px;margin-top:30px'>
                            <div class='table-responsive'>
                                <table class='table table-bordered' style='width: 100%'>
                                    <thead>
                                        <tr>
                                            <th class='bg-info text-white text-xs-center' colspan='11'><h5 class='text-xs-center'>Corte de Caja</h5></th>
                                        </tr>
                                        <tr class='text-xs-center'>
                                            <th class='text-xs-center'>NIM</th>
                                            <th class='text-xs-center'>Paciente</th>
                                            <th class='text-xs-center'>Compañia</th>
                                            <th class='text-xs-center'>Usuario / Hora</th>
                                            <th class='text-xs-center'>Tarjeta de Credito</th>
                                            <th class='text-xs-center'>Tarjeta de Debito</th>
                                            <th class='text-xs-center'>Efectivo</th>
                                            <th class='text-xs-center'>Transferencias</th>
                                            <th class='text-xs-center'>Credito</th>
                                            <th class='text-xs-center'>Total</th>
                                        </tr>
                                    </thead>
                                    <tbody class='tbodyDetail'>
                                        <tr>    

                                        </tr>
                                    </tbody>
                                </table>
                            </div>
                        </div>                                           
                    </div>
                "));


                // Each row of the chunk is added to the 'tbodyDetail' body of the block created in
                // this iteration.
                foreach (var itemCashClosing in itemChunk)
                {
                    HtmlNode tBodyDetail_node = null;

                    // The XPath starts with '//', so it searches the whole fragment that owns the
                    // node. That fragment is the block just created, so the first match is this
                    // chunk's table body.
                    foreach (HtmlNode node in colDetailCashFlow_body)
                    {
                        HtmlNode childNode = node.SelectSingleNode("//*[contains(@class, 'tbodyDetail')]");

                        if (childNode != null)
                        {
                            tBodyDetail_node = childNode;
                            break; // Sal del bucle cuando se encuentra el nodo deseado
                        }
                    }

                    HtmlNodeCollection  tbodyDetail_body = new HtmlNodeCollection(null);

                    // The cashier is matched by id_user against the supplied users. The first
                    // match supplies the name initials shown in the Usuario / Hora column.
                    var user = users.Where(u => u.id_user == itemCashClosing.id_user).FirstOrDefault();

                    HtmlNode node1 = HtmlNode.CreateNode(@"<tbody></tbody>");

                    // Money columns use the fixed pattern ${0:0.00}, which rounds to two decimals
                    // with no thousands separator. For example, 12.5 prints as $12.50.
                    tbodyDetail_body.Add(HtmlNode.CreateNode(@"
                        <tr>  
                            <td class='text-xs-center p-0'><p class='p-0'>" + HtmlText(itemCashClosing.nim) + @"</p></td>
                            <td class='text-xs-center p-0'><p class='p-0'>" + HtmlText(itemCashClosing.namePatiente) + @"</p></td>
                            <td class='text-xs-center p-0'><p class='p-0'>" + HtmlText(itemCashClosing.type) + @"</p></td>
                            <td class='text-xs-center p-0'><p class='p-0'>" + HtmlText($"{GetInitialLetter(user.name)} {GetInitialLetter(user.paternal_surname)} {GetInitialLetter(user.maternal_surname)}") + " " + HtmlText(itemCashClosing.hour) + @"</p></td>
                            <td class='text-xs-center p-0'><p class='p-0'>" + string.Format("${0:0.00}", itemCashClosing.creditCard)+ @"</p></td>
                            <td class='text-xs-center p-0'><p class='p-0'>" + string.Format("${0:0.00}", itemCashClosing.debitCard) +@"</p></td>
                            <td class='text-xs-center p-0'><p class='p-0'>" + string.Format("${0:0.00}", itemCashClosing.cash) +@"</p></td>
                            <td class='text-xs-center p-0'><p class='p-0'>" + string.Format("${0:0.00}", itemCashClosing.electronicTransfer) +@"</p></td>
                            <td class='text-xs-center p-0'><p class='p-0'>" + string.Format("${0:0.00}", itemCashClosing.credit) +@"</p></td>
                            <td class='text-xs-center p-0'><p class='p-0'>" + string.Format("${0:0.00}", itemCashClosing.amount) +@"</p></td>
                        </tr>
                    "));





                    tBodyDetail_node.AppendChildren(tbodyDetail_body);
                }

                // The 'page_break' div follows each chunk's table, so the stylesheet can start the
                // next chunk on a new page.
                colDetailCashFlow_body.Add(HtmlNode.CreateNode(@"<div class='page_break'></div>"));

                // The block and its page-break marker are appended together under
                // 'colDetailCashFlow', so page order follows chunk order.
                colDetailCashFlow_node.AppendChildren(colDetailCashFlow_body);
            }



            // Each entry of ListMovements adds one row, with payment method and amount, to the
            // 'tableMethodPayment' element. The element is looked up again on every pass.
            foreach (var itemCashClosing in model.ListMovements)
            {
                HtmlNodeCollection tableMethodPayment_body = new HtmlNodeCollection(null);
                HtmlNode tableMethodPayment_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'tableMethodPayment')]");
                tableMethodPayment_body.Add(HtmlNode.CreateNode(@"
                        <tr>    
                            <td class='text-xs-center p-0'><p class='p-0'>" + HtmlText(itemCashClosing.pay_method) + @"</p></td>
                            <td class='text-xs-center p-0'><p class='p-0'>" + string.Format("${0:0.00}", itemCashClosing.amount) + @"</p></td>
                        </tr>
                     "));
                tableMethodPayment_node.AppendChildren(tableMethodPayment_body);
            }


            HtmlNodeCollection tBodyDiscounts_body = new HtmlNodeCollection(null);
            HtmlNode tBodyDiscounts_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'tdDiscounts')]");
            // These totals are printed with plain ToString(), not the $ pattern used in the detail
            // rows, so their format follows the current culture.
            tBodyDiscounts_body.Add(HtmlNode.CreateNode("<p class='text-xs-center font_s11' style='margin-bottom: 0;'>" + model.total_discount.ToString() + "</p>"));
            tBodyDiscounts_node.AppendChildren(tBodyDiscounts_body);


            HtmlNodeCollection tBodyDevolutions_body = new HtmlNodeCollection(null);
            HtmlNode tBodyDevolutions_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'tdDevolutions')]");
            tBodyDevolutions_body.Add(HtmlNode.CreateNode("<p class='text-xs-center font_s11' style='margin-bottom: 0;'>" + model.total_devolution.ToString() + "</p>"));
            tBodyDevolutions_node.AppendChildren(tBodyDevolutions_body);


            HtmlNodeCollection tdTotal_body = new HtmlNodeCollection(null);
            HtmlNode tdTotal_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'tdTotal')]");
            tdTotal_body.Add(HtmlNode.CreateNode("<p class='text-xs-center font_s11' style='margin-bottom: 0;'>" + model.total_patien.ToString() + "</p>"));
            tdTotal_node.AppendChildren(tdTotal_body);

            
            // The generator is seeded from the hash of a new GUID, so the number used in the file
            // name varies between calls.
            Random random = new Random(Guid.NewGuid().GetHashCode());

 

            List<string> _path = new string[] { "Storage", "Temp" }.ToList();
            string docName = String.Empty;
            // The name uses a random non-negative int rather than a model field. Two reports for
            // the same data therefore get different file names.
            docName = "reporte_corte_caja_" + random.Next().ToString();
            _path.Add($"{docName}.html");
            string path = Path.Combine(_path.ToArray());
            document.Save(path);

            // Like the ticket, the report is saved first and the PDF routine then receives only
            // its base name.
            ExecutePdfNoHeaderOritation(docName, _config);
            return docName;
        }

        /// <summary>
        /// Turns a name into space-separated initials, ignoring the connector words DE, DEL and LA.
        /// For example, 'san juan de la loma' becomes 'S. J. L.'.
        /// </summary>
        string GetInitialLetter(string name)
        {
            // Null or empty names give an empty string, so a missing surname adds nothing to the
            // cashier column.
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }

            // These words are compared after upper-casing, so 'de', 'Del' and 'LA' are all
            // skipped.
            List<string> exclude = new List<string> { "DE", "DEL", "LA" };

            // Split(' ') leaves empty strings where there are repeated spaces. The Length check
            // drops them before Substring(0, 1) runs.
            List<string> parts = name.Split(' ')
                                     .Select(s => s.ToUpper().Trim())
                                     .Where(s => s.Length > 0 && !exclude.Contains(s))
                                     .Select(s => s.Substring(0, 1) + ".")
                                     .ToList();

            // The initials are joined with single spaces. If every word was excluded, the result
            // is an empty string.
            return string.Join(" ", parts);
        }

        /// <summary>
        /// Converts any value to text and HTML-encodes it. A null value yields null, which string
        /// concatenation renders as nothing.
        /// </summary>
        private static string HtmlText(object value)
        {
            return WebUtility.HtmlEncode(value?.ToString());
        }

        /// <summary>
        /// Builds the worksheet header page from a branch name, a section and a date, with an
        /// optional logo. It saves the page to Storage/Temp and returns its base name without
        /// starting any PDF conversion.
        /// </summary>
        public static string CreateHeaderWorkSheetDay(string name_branch, string section, DateTime date,  string logo = null)
        {
            

            HtmlNodeCollection bodyTemplate = new HtmlNodeCollection(null);
            HtmlDocument document = new HtmlDocument();
            document.Load(Path.Combine("Storage", "Templates", "WorkOrders", "Header_workSheet.html"));

            HtmlNode mainHeader = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'mainHeader')]");

            string icomoonPath = Path.Combine("../Templates", "Icons", "icomoon.css");
            string bootstrapPath = Path.Combine("../Templates", "Bootstrap", "bootstrap.css");
            string appPath = Path.Combine("../Templates", "Bootstrap", "app.css");

            mainHeader.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='" + icomoonPath + "' />"));
            // Only the icon and bootstrap stylesheets are linked here. app.css is not added to
            // this header.
            mainHeader.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='" + bootstrapPath + "' />"));


            // Unlike the ticket, this builder does not check whether the file exists before it
            // reads the logo. It also draws the logo larger, at 200 by 105 pixels.
            if (logo != null)
            {
                byte[] image = fromFileUtility.getImage("Storage", "Images", "Branches", "Logos", logo);
                HtmlNodeCollection image_body = new HtmlNodeCollection(null);
                HtmlNode image_node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'logotipo')]");
                image_body.Add(HtmlNode.CreateNode("<img class='logo' style='width: 200px; height: 105px; margin-bottom: 5px;' src='" + (((image?.Length) != 0) ? "data:image/png;base64," + Convert.ToBase64String(image) : "") + "' />"));
                image_node.AppendChildren(image_body);
            }


            HtmlNodeCollection bodyTitle = new HtmlNodeCollection(null);
            HtmlNode node = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'name_branch')]");
            bodyTitle.Add(HtmlNode.CreateNode("<h6 class='text-bold-700 text-uppercase'><b>" + HtmlText(name_branch) + "</b></h6>"));
            node.AppendChildren(bodyTitle);




            HtmlNodeCollection bodyHeader1 = new HtmlNodeCollection(null);
            HtmlNode thead1 = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'name_section')]");
            bodyHeader1.Add(HtmlNode.CreateNode("<h6 class='text-bold-700 text-uppercase'><b>" + HtmlText(section) + "</b></h6>"));
            thead1.AppendChildren(bodyHeader1);


            HtmlNodeCollection bodyHeader2 = new HtmlNodeCollection(null);
            HtmlNode thead2 = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'that_day')]");
            // The "d" format gives the short date pattern of the current culture, so the day order
            // depends on the server's culture.
            bodyHeader2.Add(HtmlNode.CreateNode("<h6 class='text-bold-700 text-uppercase'><b>" + date.ToString("d") + "</b></h6>"));
            thead2.AppendChildren(bodyHeader2);

            List<string> _path = new string[] {"Storage", "Temp" }.ToList();
            string docName = String.Empty;
            // The current time in milliseconds makes up the name. Two calls in the same
            // millisecond produce the same name and save to the same file.
            docName = "workSheet_" + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond).ToString();
            _path.Add($"{docName}.html");
            string path = Path.Combine(_path.ToArray());

            // Only the HTML is saved. The caller receives the base name and decides what to do
            // with the file.
            document.Save(path);
            return docName;
        }
    }
}
