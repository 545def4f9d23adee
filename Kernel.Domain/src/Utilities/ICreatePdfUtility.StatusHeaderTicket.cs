/*
 * Fills HTML templates with HtmlAgilityPack and writes the results under Storage/Temp, returning
 * each file's base name so a later step can find the file. CreateHeaderStatusAccount produces a
 * fixed account-statement header with a logo and a title. CreateTicket builds a patient payment
 * receipt from a PrintTicketViewModel: it adds stylesheet links, branch and patient data, a Code
 * 128 barcode of the NIM, a QR code, the test list, totals and notices, each into the template
 * element found by its CSS class. It then saves the HTML and passes its base name to
 * ExecutePdfNoHeader.
 */
using System;
using System.Net.Mail;
using Microsoft.Extensions.Configuration;
using System.IO;
using HtmlAgilityPack;
using System.Collections.Generic;
using Kernel.Data;
using Kernel.Entities;
using System.Linq;
using Kernel.Domain.Utilities;
using Kernel.Domain.DTO.Configuration.PrintTicket;
using System.Web;
using iTextSharp.tool.xml;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using QRCoder;
using static QRCoder.PayloadGenerator;
using System.Drawing;
using BarcodeLib;

namespace Kernel.Domain.Utilities
{
    public partial class ICreatePdfUtility
    {

        /// <summary>
        /// Loads Storage/Templates/AccountStatus/Header.html, adds two stylesheet links, inserts a
        /// logo and the "ESTADO DE CUENTA" title, saves the result as
        /// Storage/Temp/estado_cuenta_header.html and returns "estado_cuenta_header" with no
        /// extension. None of the parameters change the output, so every call writes the same file
        /// to the same path.
        /// </summary>
        public async Task<string> CreateHeaderStatusAccount(int id_company, DbContextKernel _context, IConfiguration _config)
        {


            //Logo Image
            var img = fromFileUtility.getImage(new string[] { "Storage", "Images", "Lis", "lis_back.png" });

            //HTML
            HtmlNodeCollection nodecollection = new HtmlNodeCollection(null);

            // The template path is relative, so it resolves against the process's current working
            // directory, not against the assembly location.
            HtmlDocument htmldoc = new HtmlDocument();
            // Load throws if the template file is missing; nothing below catches that.
            htmldoc.Load(Path.Combine("Storage", "Templates", "AccountStatus", "Header.html"));
            //FIN HTML


            //ESTILOS
            HtmlNode head = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'mainHeader')]");

            // These hrefs are relative to the saved file in Storage/Temp, so "../Templates" points
            // to Storage/Templates, next to the folder the template is loaded from. Moving the
            // output folder would break the stylesheet links.
            string path_icomoon = Path.Combine("../Templates", "Icons", "icomoon.css");
            string path_bootstrap = Path.Combine("../Templates", "Bootstrap", "bootstrap.css");

            // The link elements go into the element whose class contains "mainHeader";
            // SelectSingleNode returns null when nothing matches, and AppendChild on that null
            // would throw a NullReferenceException.
            HtmlNode link3 = HtmlNode.CreateNode("<link rel='stylesheet' href='" + path_icomoon + "' />");
            HtmlNode link5 = HtmlNode.CreateNode("<link rel='stylesheet' href='" + path_bootstrap + "' />");

            head.AppendChild(link3);
            head.AppendChild(link5);
            //FIN ESTILOS

            //HEADER
            HtmlNodeCollection datoHeader = new HtmlNodeCollection(null);

            // The header row is appended to the first element whose class contains "datosHeader";
            // a template without it makes AppendChildren throw.
            HtmlNode divDatosHeader = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'datosHeader')]");
            // The logo bytes are embedded as a base64 PNG data URI, so the saved HTML needs no
            // separate image file.
            datoHeader.Add(HtmlNode.CreateNode("<div class='row m-t-3'><div class='col-sm-3 col-md-3 col-xs-3'><img class='logo' style='width: 110px; height: 100px;' src='data:image/png;base64," + Convert.ToBase64String(img) + "' /></div><div class='col-sm-2 col-md-2 col-xs-2'></div><div class='col-sm-5 col-md-5 col-xs-5 bg-info rounded' style='border-radius: 15px;'><h3 class='text-xs-center text-white font-weight-bold round'>ESTADO DE CUENTA</h3></div><div class='col-sm-2 col-md-2 col-xs-2'></div></div>"));

            divDatosHeader.AppendChildren(datoHeader);

            //END HEADER

            string route = Path.Combine("Storage", "Temp");
            // The output name is fixed, so concurrent calls overwrite the same file.
            string ticket = "";
                
                ticket = "estado_cuenta_header";

            
            // Splitting on "/" rebuilds the path from its segments. On Windows, Path.Combine gives
            // "Storage\Temp", which has no "/", so the list holds that one string and the combined
            // result is still "Storage\Temp\estado_cuenta_header.html".
            var invList = new List<string>(route.Split("/"));
            invList.Add(ticket + ".html");

            string ticketPath = Path.Combine(invList.ToArray());

            // Save writes the document as it stands now; every insertion above must happen before
            // this call to appear in the file.
            htmldoc.Save(ticketPath);

            return ticket;
        }

        /// <summary>
        /// Builds the receipt HTML for one patient visit, writes it to
        /// Storage/Temp/ticket_{nim}.html, converts it through ExecutePdfNoHeader and returns
        /// "ticket_" + nim. Each fill step looks up a template element by class and appends to it
        /// without a null check, so the template must contain every class used below.
        /// </summary>
        public async Task<string> CreateTicket(PrintTicketViewModel model, IConfiguration _config)
        {
            // Qr
            var qrGenerator_2 = new QRCodeGenerator();
            // The QR payload is the configured Server:UrlMicPaciente value followed by
            // "/nim/password". ECC level Q lets the code still be read with roughly a quarter of
            // it damaged.
            var qrCode = qrGenerator_2.CreateQrCode(_config["Server:UrlMicPaciente"] + "/" + model.nim + "/" + model.password, QRCodeGenerator.ECCLevel.Q);
            var qrCodeImage = new PngByteQRCode(qrCode);
            // GetGraphic(20) draws 20 pixels per QR module, so the PNG is much larger than the
            // 80×80 px size it is shown at in the tests table.
            byte[] arrQrCode = qrCodeImage.GetGraphic(20);

            HtmlNodeCollection nodecollection = new HtmlNodeCollection(null);

            HtmlDocument htmldoc = new HtmlDocument();
            // Like the header template, this path resolves against the working directory, and Load
            // throws if the file is absent.
            htmldoc.Load(Path.Combine("Storage", "Templates", "Ticket", "Ticket_Template.html"));

            //ESTILOS
            HtmlNode head = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'mainHeader')]");
            // Three stylesheets are linked, app.css included, all resolved relative to
            // Storage/Temp where the file is saved.
            string path_icomoon = Path.Combine("../Templates", "Icons", "icomoon.css");
            string path_bootstrap = Path.Combine("../Templates", "Bootstrap", "bootstrap.css");
            string path_app = Path.Combine("../Templates", "Bootstrap", "app.css");

            HtmlNode link3 = HtmlNode.CreateNode("<link rel='stylesheet' href='" + path_icomoon + "' />");
            HtmlNode link5 = HtmlNode.CreateNode("<link rel='stylesheet' href='" + path_bootstrap + "' />");
            HtmlNode link6 = HtmlNode.CreateNode("<link rel='stylesheet' href='" + path_app + "' />");

            head.AppendChild(link3);
            head.AppendChild(link5);
            head.AppendChild(link6);

            //INFO REG
            HtmlNodeCollection msg = new HtmlNodeCollection(null);
            // The block for the "infoReg" element pairs fixed document-code text with the branch
            // name taken from the model.
            HtmlNode divMsg = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'infoReg')]");
            msg.Add(HtmlNode.CreateNode("<div><div class='row pt-2'><div class='col-sm-12 col-md-12 col-xs-12 text-xs-right'><b style='font-size: 14px;'>REG-003-PRE</b><br><b style='font-size: 12px;'>V08 01-01-2021</b></div></div><div class='row' style='margin-top: 2px;'><div class='col-sm-12 col-md-12 col-xs-12 text-xs-right'><h5 class='font-small-2' style='font-weight: 700; color: #b3b3b3;'> " + model.name_branch + "</h5></div></div></div>"));

            divMsg.AppendChildren(msg);


            //INFO BRANCH
            HtmlNodeCollection infoBranch = new HtmlNodeCollection(null);
            HtmlNode divInfoBranch = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'infoBranch')]");
            // The WhatsApp paragraph is left out only when whatsapp_branch is exactly the empty
            // string; any other value, null included, renders the "WHATSAPP:" line. The other
            // branch fields are concatenated without HTML encoding, so markup in them is parsed as
            // HTML.
            infoBranch.Add(HtmlNode.CreateNode("<div class='row'><div class='col-sm-12 col-md-12 col-xs-12 text-xs-right'><p class='font_s9' style='margin-bottom: 1px'>" + model.code_branch + "-" + model.name_branch + "</p><p class='font_s9' style='margin-bottom: 1px'>" + model.address_branch + "</p><p class='font_s9' style='margin-bottom: 1px'>" + model.colony + "</p><p class='font_s9' style='margin-bottom: 1px'>" + model.state_branch + "</p><p class='font_s9' style='margin-bottom: 1px; margin-top: 2px;'>TEL: " + model.phone_brach + "</p>" + (model.whatsapp_branch != "" ? "<p class='font_s11' style='margin-bottom: 3px'>WHATSAPP: " + model.whatsapp_branch + "</p>" : "") + "</div></div>"));

            divInfoBranch.AppendChildren(infoBranch);


            // With no branch logo name, the "logotipo" element stays as the template has it and is
            // not looked up at all.
            if (model.logo_branch != null)
            {
                //INFO BRANCH
                byte[] logo = fromFileUtility.getImage(new string[] { "Storage", "Images", "Branches", "Logos", model.logo_branch });
                HtmlNodeCollection logotipo = new HtmlNodeCollection(null);
                HtmlNode divlogotipo = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'logotipo')]");
                // When getImage returns zero bytes, the img tag is still added but with an empty
                // src.
                logotipo.Add(HtmlNode.CreateNode("<img class='logo' style='width: 130px; height: 70px;' src='" + (logo.Length > 0 ? "data:image/png;base64," + Convert.ToBase64String(logo) : "") + "' />"));

                divlogotipo.AppendChildren(logotipo);
            }

            // DateTime.Parse uses the current culture, so the birthday string must match that
            // culture's date format or it throws FormatException. The value from get_age is
            // divided by 365 with integer division, so 400 gives 1 and 200 gives 0.
            int cumple = get_age(DateTime.Parse(model.birthday)) / 365;

            //INFO PATIENT
            HtmlNodeCollection code = new HtmlNodeCollection(null);
            // The barcode block goes into the element whose class contains "barcode".
            HtmlNode divCode = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'barcode')]");
            // The NIM is cut into three parts: a prefix as long as code_branch, the next six
            // characters, then the rest. With code_branch "AB" and nim "AB123456789", this gives
            // "AB", "123456" and "789". A NIM shorter than the branch code length plus six makes
            // Substring throw ArgumentOutOfRangeException.
            string nim1 = model.nim.Substring(0, model.code_branch.Length);
            string nim2 = model.nim.Substring(nim1.Length, 6);
            string nim3 = model.nim.Substring(nim1.Length + 6);
            BarcodeLib.Barcode code128 = new BarcodeLib.Barcode();

            // The encoded text joins the first two parts and puts "/" before the third, e.g.
            // "AB123456/789". It is drawn at 290×120 in black on transparent and later shown at
            // 220×40.
            System.Drawing.Image image128 = code128.Encode(TYPE.CODE128, nim1 + nim2 + "/" + nim3, Color.Black, Color.Transparent, 290, 120);
            byte[] img_barcode = imageToByteArray(image128);

            // Under the barcode image, the same "nim1nim2/nim3" text is printed so the code can be
            // read by eye.
            code.Add(HtmlNode.CreateNode("<div class='row'><div class='col-sm-12 col-md-12 col-xs-12 text-xs-center' style='margin-top: 5px; margin-bottom: 5px;'><b class='text-bold-600' style='font-size: 14px;'>RECIBO DE PAGO</b></div><div class='col-sm-12 col-md-12 col-xs-12 text-xs-center'><img class='logo' style='width: 220px; height: 40px;' src='data:image/png;base64," + Convert.ToBase64String(img_barcode) + "' /></div><div class='col-sm-12 col-md-12 col-xs-12 text-xs-center' style='margin-top: 3px;'><b class='text-bold-600' style='font-size: 14px;'>" + nim1 + "" + nim2 + "/" + nim3 + "</b></div></div>"));

            divCode.AppendChildren(code);


            HtmlNodeCollection namePatient = new HtmlNodeCollection(null);
            HtmlNode divNamePatient = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'namePatient')]");
            // The full name is built from name_patient, p_surname and m_surname with single spaces
            // between them; an empty part leaves a double space.
            namePatient.Add(HtmlNode.CreateNode("<div class='row'><div class='col-sm-1 col-md-1 col-xs-1' style='padding-top: 5px;' ><i class='icon-user4 text-info'></i> </div><div class='col-sm-10 col-md-10 col-xs-10'><p style='font-weight: 800; font-size: 11px;' class='mb-0'>PACIENTE:</p><p style='font-weight: 800; font-size: 11px;' class='mb-0'>" + model.name_patient + " " + model.p_surname + " " + model.m_surname + "</p></div></div>"));

            divNamePatient.AppendChildren(namePatient);

            HtmlNodeCollection age = new HtmlNodeCollection(null);
            HtmlNode divAge = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'agePatient')]");
            // A positive age is shown with "años"; zero, and any negative value, is shown with
            // "mes" and the same number. For example, 0 shows "0 mes", not a month count.
            age.Add(HtmlNode.CreateNode("<div class='row'><div class='col-sm-1 col-md-1 col-xs-1' style='padding-top: 5px;' ><i class='icon-users2 text-info'></i> </div><div class='col-sm-10 col-md-10 col-xs-10'><p style='font-size: 11px;' class='mb-0 text-info'>EDAD:</p><p style='font-size: 11px;' class='mb-0'>" + (cumple > 0 ? cumple.ToString() + " años" : cumple.ToString() + " mes") + "</p></div></div>"));

            divAge.AppendChildren(age);

            HtmlNodeCollection gender = new HtmlNodeCollection(null);
            HtmlNode divGender = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'genderPatient')]");
            gender.Add(HtmlNode.CreateNode("<div class='row'><div class='col-sm-1 col-md-1 col-xs-1' style='padding-top: 5px;' ><i class='icon-venus-mars text-info'></i> </div><div class='col-sm-10 col-md-10 col-xs-10'><p style='font-size: 11px;' class='mb-0 text-info'>SEXO:</p><p style='font-size: 11px;' class='mb-0'>" + model.gender + "</p></div></div>"));

            divGender.AppendChildren(gender);

            HtmlNodeCollection email = new HtmlNodeCollection(null);
            HtmlNode divEmail = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'emailPatient')]");
            email.Add(HtmlNode.CreateNode("<div class='row'><div class='col-sm-1 col-md-1 col-xs-1' style='padding-top: 5px;' ><i class='icon-envelope text-info'></i> </div><div class='col-sm-10 col-md-10 col-xs-10'><p style='font-size: 11px;' class='mb-0 text-info'>E-MAIL:</p><p style='font-size: 11px;' class='mb-0'>" + model.email + "</p></div></div>"));

            divEmail.AppendChildren(email);

            HtmlNodeCollection phone = new HtmlNodeCollection(null);
            HtmlNode divPhone = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'patientPhone')]");
            phone.Add(HtmlNode.CreateNode("<div class='row'><div class='col-sm-1 col-md-1 col-xs-1' style='padding-top: 5px;' ><i class='icon-phone-square text-info'></i> </div><div class='col-sm-10 col-md-10 col-xs-10'><p style='font-size: 11px;' class='mb-0 text-info'>TEL:</p><p style='font-size: 11px;' class='mb-0'>" + model.phone + "</p></div></div>"));

            divPhone.AppendChildren(phone);

            HtmlNodeCollection client = new HtmlNodeCollection(null);
            HtmlNode divClient = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'typeClient')]");
            // An empty name_company prints "PARTICULAR"; other values print as given.
            client.Add(HtmlNode.CreateNode("<div class='row'><div class='col-sm-1 col-md-1 col-xs-1' style='padding-top: 5px;' ><i class='icon-user-tie text-info'></i> </div><div class='col-sm-10 col-md-10 col-xs-10'><p style='font-size: 11px;' class='mb-0 text-info'>CLIENTE:</p><p style='font-size: 11px;' class='mb-0'>" + (model.name_company == "" ? "PARTICULAR" : model.name_company) + "</p></div></div>"));

            divClient.AppendChildren(client);

            HtmlNodeCollection doctors = new HtmlNodeCollection(null);
            HtmlNode divDoctors = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'divDoctors')]");
            // An empty name_doctor prints the placeholder "A QUIEN CORRESPONDA".
            doctors.Add(HtmlNode.CreateNode("<div class='row mb-1'><div class='col-sm-1 col-md-1 col-xs-1' style='padding-top: 5px;' ><i class='icon-user-md text-info'></i> </div><div class='col-sm-10 col-md-10 col-xs-10'><p style='font-size: 11px;' class='mb-0 text-info'>MEDICO(S):</p><p style='font-size: 11px;' class='mb-0'>" + (model.name_doctor == "" ? "A QUIEN CORRESPONDA" : model.name_doctor) + "</p></div></div>"));

            divDoctors.AppendChildren(doctors);

            HtmlNodeCollection tbodytest = new HtmlNodeCollection(null);
            HtmlNode divTable = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'table_test')]");

            string testsString = "";
            // Stays "<p>NINGUNA</p>" unless there is at least one pending specimen; the block
            // below clears it before building the list.
            string specimensString = "<p>NINGUNA</p>";
            // Tests are joined into one string with ", " between items: the counter i is compared
            // with total so the last item gets no separator. With three tests, separators follow
            // the first and second.
            if (model.test != null && model.test.Count() > 0)
            {
                int i = 1;
                int total = model.test.Count();
                foreach (ListTestTicket itemTests in model.test)
                {
                    // The "C" format uses the current culture. Under the invariant culture it
                    // yields the generic sign "¤", which is replaced with "$", e.g. 150.5 becomes
                    // "¤150.50" then "$150.50". A culture with its own symbol is not changed.
                    var bPrice = String.Format("{0:C}", itemTests.price).Replace("¤", "$");
                    // A null delivery_time leaves out the hours note; each entry shows the bold
                    // code, the name and the price in parentheses.
                    testsString += " <b>" + itemTests.code + "</b> - " + itemTests.name + (itemTests.delivery_time == null ? "" : " ( " + itemTests.delivery_time + " hora(s))") + "( " + bPrice + " )" + (i == total ? "" : ", ");
                    i++;
                }
            }

            // Specimen names are joined the same way as the tests, with no separator after the
            // last one.
            if (model.pendingSpecimens != null && model.pendingSpecimens.Count() > 0)
            {
                int j = 1;
                int total = model.pendingSpecimens.Count();
                specimensString = "";
                foreach (ListPendingSpecimen itemSpecimens in model.pendingSpecimens)
                {
                    specimensString += itemSpecimens.name_specimen + (j == total ? "" : ", ");
                    j++;
                }
            }

            // One row holds three cells: all tests, the pending specimens, and the NIM and
            // password printed next to the QR image at 80×80 px.
            tbodytest.Add(HtmlNode.CreateNode("<tr style='border-bottom: 1px solid #016fc8'><td class='text-xs-left' style='border-left: 1px solid #000; padding: 0.5rem; width: 590px;' ><p>" + testsString + "</p></td><td class='text-xs-center' style='border-left: 1px solid #000; padding: 0.5rem;' ><p style='font-size: 8px;'>" + specimensString + "<p></td><td class='text-xs-center' style='border-left: 1px solid #000; border-right: 1px solid #000; padding: 0.5rem;' ><p style='font-size: 8px; margin-bottom: 0;'><b>NIM: </b>" + model.nim + ", <b>PSSWD: </b> " + model.password + "</p><img style='width: 80px; height:80px;' src='data:image/png;base64," + Convert.ToBase64String(arrQrCode) + "' /></td></tr>"));

            divTable.AppendChildren(tbodytest);

            HtmlNodeCollection tbl2 = new HtmlNodeCollection(null);
            HtmlNode divTbl2 = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'tbodyExtra')]");
            // The delivery column shows today's server date in dd-MM-yyyy followed by a fixed
            // "6:00 P.M." text. type_delivery false prints "TOTAL" and true prints "PARCIAL"; the
            // fifth column is the constant "NO".
            tbl2.Add(HtmlNode.CreateNode("<tr><td style='border: 1px solid #000; padding: 0.5rem;'>" + model.date + "</td><td style='border: 1px solid #000; padding: 0.5rem;'>" + model.type_service + "</td><td style='border: 1px solid #000; padding: 0.5rem;'>" + DateTime.Now.ToString("dd-MM-yyyy") + " 6:00 P.M.</td><td style='border: 1px solid #000; padding: 0.5rem;'>" + (model.type_delivery == false ? "TOTAL" : "PARCIAL") + "</td><td style='border: 1px solid #000; padding: 0.5rem;'>NO</td><td style='border: 1px solid #000; padding: 0.5rem;'>" + model.receptionist_name + "</td></tr>"));

            divTbl2.AppendChildren(tbl2);

            HtmlNodeCollection tbl3 = new HtmlNodeCollection(null);
            HtmlNode divTbl3 = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'managment_results')]");
            // Each flag prints "NO" only when it is false and "SI" otherwise.
            tbl3.Add(HtmlNode.CreateNode("<div><p class='font_s9' style='margin-bottom: 2px; margin-top: 8px;'>LOS RECOGEN IMPRESOS: " + (model.print_results == false ? "NO" : "SI") + "</p><p class='font_s9' style='margin-bottom: 2px;'>CORREO AL PACIENTE: " + (model.send_email_patient == false ? "NO" : "SI") + "</p><p class='font_s9' style='margin-bottom: 2px;'>CORREO AL MÉDICO: " + (model.send_results_doctor == false ? "NO" : "SI") + "</p></div>"));

            divTbl3.AppendChildren(tbl3);


            HtmlNodeCollection tbody4 = new HtmlNodeCollection(null);
            HtmlNode divTbody4 = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'tblObservations')]");
            // The amount due is subtotal minus discount plus tax; urgency is displayed but not
            // added in. Math.Round rounds to a whole number with ties to even, so 500 − 50 + 72.5
            // = 522.5 becomes 522.
            double paymentTotal = Math.Round(model.subtotal - model.discount + model.totalTax);
            var printSubtotal = String.Format("{0:C}", model.subtotal);
            var printUrgency = String.Format("{0:C}", model.urgency);
            var printAnticipated = String.Format("{0:C}", model.totalCredit);
            var printDiscount = String.Format("{0:C}", model.discount);
            var printPaymentTotal = String.Format("{0:C}", paymentTotal);
            // printDebe and printPaymentTotal format the same rounded amount.
            var printDebe = String.Format("{0:C}", paymentTotal);
            var printTax = String.Format("{0:C}", model.totalTax);

            // The remaining balance subtracts the advance payment from the rounded total; with a
            // total of 522 and a totalCredit of 200 it is 322, and a credit above the total gives
            // a negative value.
            double debt = paymentTotal - model.totalCredit;
            var printDebt = String.Format("{0:C}", debt);

            // The same "¤" to "$" swap as for the test prices is applied to every amount before it
            // goes into the table.
            var pSubtotal_1 = printSubtotal.Replace("¤", "$");
            var pUrgency_1 = printUrgency.Replace("¤", "$");
            var pPaymentTotal_1 = printPaymentTotal.Replace("¤", "$");
            var pDiscount_1 = printDiscount.Replace("¤", "$");
            var pDebe_1 = printDebe.Replace("¤", "$");
            var pAnticipated_1 = printAnticipated.Replace("¤", "$");
            var pTax_1 = printTax.Replace("¤", "$");
            var pDebt_1 = printDebt.Replace("¤", "$");

            string payMethods = "";
            // Payment method names are comma-joined; an empty or null list leaves the string
            // empty.
            if (model.payMethods != null && model.payMethods.Count() > 0)
            {
                int i = 1;
                int total = model.payMethods.Count();
                foreach (ListPayMethods itemMethods in model.payMethods)
                {
                    payMethods += itemMethods.name_paymethods + (i == total ? "" : ", ");
                    i++;
                }
            }

            // The table layout depends on the configured Server:UrlHost: one exact host string
            // gets an eight-column table that includes an "ANTICIPO" column, and every other value
            // gets the seven-column layout below. The match is an exact, case-sensitive string
            // comparison.
            if (_config["Server:UrlHost"] == "https://lab-lis.example")
            {
                // The cell values follow their own fixed order and do not come from the header
                // labels, so when editing this row, check each value against the column it sits
                // under.
                tbody4.Add(HtmlNode.CreateNode("<tbody><tr class='text-xs-center' style='border-top: 1px solid #000; border-bottom: 1px solid #000; border-right: 1px solid #000;'><th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000; padding: 0.3rem;'>SUBTOTAL</th><th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000; padding: 0.3rem;'>URGENCIA</th><th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000; padding: 0.3rem;'>DESCUENTO</th><th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000; padding: 0.3rem;'>IVA</th><th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000; padding: 0.3rem;'>ANTICIPO</th><th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000; padding: 0.3rem;'>SALDO</th><th class='marginblueBlackleft text-xs-center font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'>TOTAL A PAGAR</th><th class='marginblueBlackleft text-xs-center font_s11 text-info payMethod' style='border-left: 1px solid #000; padding: 0.3rem; border-right: 1px solid #000;'><b>MÉTODO DE PAGO: </b></th></tr><tr class='text-xs-center' style='border-top: 1px solid #000; border-bottom: 1px solid #000; border-right: 1px solid #000;'><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + pSubtotal_1 + "</b></td><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + pUrgency_1 + "</b></td><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + pDiscount_1 + "</b></td><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + pTax_1 + "</b></td><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + pDebt_1 + "</b></td><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + pAnticipated_1 + "</b></td><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + pDebe_1 + "</b></td><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + (!model.id_company.HasValue ? payMethods : "-") + "</b></td></tr></tbody>"));

                divTbody4.AppendChildren(tbody4);
            }
            else
            {
                // Seven columns with no "ANTICIPO" header; the SALDO cell holds the advance
                // payment and the TOTAL A PAGAR cell holds the rounded total.
                tbody4.Add(HtmlNode.CreateNode("<tbody><tr class='text-xs-center' style='border-top: 1px solid #000; border-bottom: 1px solid #000; border-right: 1px solid #000;'><th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000; padding: 0.3rem;'>SUBTOTAL</th><th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000; padding: 0.3rem;'>URGENCIA</th><th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000; padding: 0.3rem;'>DESCUENTO</th><th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000; padding: 0.3rem;'>IVA</th><th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000; padding: 0.3rem;'>SALDO</th><th class='marginblueBlackleft text-xs-center font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'>TOTAL A PAGAR</th><th class='marginblueBlackleft text-xs-center font_s11 text-info payMethod' style='border-left: 1px solid #000; padding: 0.3rem; border-right: 1px solid #000;'><b>MÉTODO DE PAGO: </b></th></tr><tr class='text-xs-center' style='border-top: 1px solid #000; border-bottom: 1px solid #000; border-right: 1px solid #000;'><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + pSubtotal_1 + "</b></td><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + pUrgency_1 + "</b></td><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + pDiscount_1 + "</b></td><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + pTax_1 + "</b></td><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + pAnticipated_1 + "</b></td><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + pDebe_1 + "</b></td><td class='font_s11' style='border-left: 1px solid #000; padding: 0.3rem;'><b>" + (!model.id_company.HasValue ? payMethods : "-") + "</b></td></tr></tbody>"));

                divTbody4.AppendChildren(tbody4);
            }

            HtmlNodeCollection tbody5 = new HtmlNodeCollection(null);
            HtmlNode divTbody5 = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'tblInformation')]");
            // The invoice check mark goes next to "SI" only when require_invoice is true and next
            // to "NO" only when it is false. The consent line about sending results to the doctor
            // appears only when send_results_doctor is true. The observation reads "CONTADO"
            // without an id_company and "CRÉDITO" with one.
            tbody5.Add(HtmlNode.CreateNode("<tbody><tr class='text-xs-center' style='border-top: 1px solid #000; border-bottom: 1px solid #000; border-right: 1px solid #000;'><th class='marginblueBlackleft text-xs-center font_s11' style='border-left: 1px solid #000; '><p style='margin-bottom: 0.5rem;'><b>¿REQUIERE FACTURA</b></p><p class='ml-1 mb-0' style='font-weight: 800; font-size: 9px;'><b>SI " + (model.require_invoice == true ? "<i class='icon-check'></i>" : "") + "</b>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<b>NO " + (model.require_invoice == false ? "<i class='icon-check'></i>" : "") + "</b></p></th><th class='marginblueBlackleft text-xs-center font_s11' style='border-left: 1px solid #000;'><p class='ml-1 mb-0' style='font-weight: 800; font-size: 10px; margin-bottom: 0.5rem;'>MANIFIESTO CONFORMIDAD</p><p class='ml-1 mb-0' style='font-weight: 800; color: #b3b3b3; font-size: 8px;'>NOMBRE Y/O FIRMA</p></th><th class='marginblueBlackleft text-xs-center font_s11' style='border-left: 1px solid #000;'><p class='m-0' style='font-weight: 800; margin-bottom: 3px; font-size: 9px; margin-bottom: 0.5rem;'>CONSULTE NUESTRO AVISO DE PRIVACIDAD EN: <br><b class='text-info' style='font-weight: 700;'> &nbsp;&nbsp;" + model.url_branch + "</b></p>" + (model.send_results_doctor == true ? "<p class='m-0' style='font-size: 8px;'><i class='icon-record text-info'></i> IMPLÍCITA Y EXPLÍCITAMENTE AUTORIZO SE ENVÍEN MIS RESULTADOS AL MÉDICO QUE ME ORDENÓ LOS ESTUDIOS</p>" : "") + "</th><th class='marginblueBlackleft text-xs-center font_s11' style='border-left: 1px solid #000;'><p>OBSERVACIONES: <b class='ml-0' style='font-weight: 700; color: #b3b3b3;'>" + (!model.id_company.HasValue ? "CONTADO" : "CRÉDITO") + "</b></p></th></tr></tbody>"));
            divTbody5.AppendChildren(tbody5);



            HtmlNodeCollection information = new HtmlNodeCollection(null);
            HtmlNode divInformation = htmldoc.DocumentNode.SelectSingleNode("//*[contains(@class, 'mainfooter')]");
            // The footer includes the HTDS:url configuration value as plain text.
            information.Add(HtmlNode.CreateNode("<div><p class='m-0' style='font-weight: 800; margin-bottom: 3px; font-size: 9px;'><i class='icon-record text-info'></i>Si no recibe el resultado por correo electrónico en el tiempo estimado por favor comuníquese con nosotros para darle otras opciones :::  &nbsp;&nbsp; <b>72 HRS. PARA SOLICITAR SU FACTURA</b></p><p class='m-0' style='font-weight: 800; margin-bottom: 3px; font-size: 9px;'><i class='icon-record text-info'></i>Escaneé el codigo QR o consulte sus resultados en " + _config["HTDS:url"] + " ::: Este recibo contiene información privada,  &nbsp;&nbsp;&nbsp;&nbsp; <b>CONSÉRVELO SEGURO</b></p></div>"));

            divInformation.AppendChildren(information);

            string route = Path.Combine("Storage", "Temp");

            string ticket = "";
                // The file name contains the NIM, so each visit gets its own file, and saving the
                // same NIM again overwrites the earlier file.
                ticket = "ticket_" + model.nim;

            var invList = new List<string>(route.Split("/"));
            invList.Add(ticket + ".html");

            string ticketPath = Path.Combine(invList.ToArray());

            // Both paths are made absolute and the separators at the end are trimmed so they
            // compare directly. If the NIM contains separators or ".." segments, the ticket file's
            // folder is no longer Storage/Temp and the method throws before writing anything. The
            // comparison is ordinal, so letter case must match too.
            string tempFolder = Path.GetFullPath(route).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(ticketPath)), tempFolder, StringComparison.Ordinal))
            {
                throw new ArgumentException("Invalid NIM", nameof(model));
            }

            // The HTML is written before ExecutePdfNoHeader is called, so that call receives a
            // base name whose .html file already exists in Storage/Temp.
            htmldoc.Save(ticketPath);

            ExecutePdfNoHeader(ticket, _config);


            // The returned value is the base name without an extension, the same one passed to
            // ExecutePdfNoHeader.
            return ticket;
        }

    }
}
