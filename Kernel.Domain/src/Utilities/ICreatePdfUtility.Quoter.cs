/*
 * Builds the printable quote for one quoter record. It loads the quote with its profiles, its
 * stand-alone exams and its micro-quote samples, then fills class-named placeholders of an HTML
 * template with branch, patient, barcode, price and indication markup. It saves the HTML under
 * Storage/Temp and passes the base file name to ExecutePdfNoHeader. The profile, exam and sample
 * loops all add to one shared set of running totals, which are only formatted once all three loops
 * are done. Indications are collected while pricing and rendered afterwards in their own table.
 */
using HtmlAgilityPack;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Quoter;
using Kernel.Domain.Exceptions;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Net;

namespace Kernel.Domain.Utilities
{
    public partial class ICreatePdfUtility
    {
        /// <summary>
        /// Realiza la cotización en HTML y lo transforma a PDF
        /// </summary>
        /// <param cref="id_quoter">Campo obligatorio con el Quoter</param>
        /// <param cref="_context">Contexto de la base de datos</param>
        /// <param cref="_config">Contexto de la configuración</param>
        /// <returns>Retorna el nombre del PDF (string)</returns>
        public async Task<string> MakeQuoter(int id_quoter, DbContextKernel _context, IConfiguration _config)
        {
            // Stand-alone exam indications, one entry per exam, filled in the exam loop and
            // rendered after the profile indications.
            List<ListIndicationsModel> listIndications = new List<ListIndicationsModel>();
            // Profile indications: each entry holds the profile name and one inner entry per exam
            // of that catalog profile.
            List<ListIndicationsProfileModel> listIndicationsProfiles = new List<ListIndicationsProfileModel>();
            // Branch, its State and the User are read directly in later blocks, so the quote must
            // have them. Patient may be missing and is handled in the patient block.
            var quoter = _context.Quoter.Include(x => x.Patient).Include(x => x.Branch).ThenInclude(x => x.State).Include(x => x.Branch).ThenInclude(x => x.Municipality).Include(x => x.User).Where(x => x.id_quoter == id_quoter).FirstOrDefault();
            if(quoter == null)
            {
                // An unknown id stops here, before the template is loaded or any file is written.
                throw new KernelConflictException("No se encontro la cotización");
            }
            // The ProfilePrice row is only used for profiles that are not curves. Curve profiles
            // take their price from a linked quoted exam instead.
            var listQuoterProfiles = _context.QuoterProfile.Include(x => x.Profile).Include(x => x.ProfilePrice).Where(x => x.id_quoter == id_quoter).ToList();
            // Only exams with no quoted profile (id_quoter_profile null) are priced one by one, so
            // exams that belong to a quoted profile are not charged twice.
            var listQuoterExams = _context.QuoterExam.Include(x => x.Exam).Include(x => x.Price).Where(x => x.id_quoter == id_quoter && x.id_quoter_profile == null).ToList();
            // A micro quote's samples (status 1), each with the determinations priced for it.
            var listQuoterSamples = _context.QuoterDeterDetails.Include(x => x.sample_types).ThenInclude(x => x.TypeSample).Include(x => x.Determinaciones).ThenInclude(x => x.Exam).Include(x => x.Determinaciones).ThenInclude(x => x.Profile)
                .Where(x => x.id_quoter == id_quoter && x.sample_types.id_estatus == 1).OrderBy(x => x.id_quoter_type_samples).ThenBy(x => x.id_quoter_deter_detail).ToList().GroupBy(x => x.sample_types);
            // When true, stored prices are treated as already including IVA and are divided back
            // to a net amount. When false they are taken as net. In both cases IVA at
            // ConfigPrices:value percent is then added on top of the net amount. A missing key
            // converts to false.
            bool iva = Convert.ToBoolean(_config.GetSection("ConfigPrices:iva").Value);
            // A percentage, so 16 means 16 %. A missing key converts to 0, which makes every IVA
            // amount zero and leaves net prices unchanged.
            double ivaValue = Convert.ToDouble(_config.GetSection("ConfigPrices:value").Value);
            var configPercentage = Convert.ToInt32(_config.GetSection("ConfigPercentageUrgent:value_percentage").Value);

            var document = new HtmlDocument();
            // The path is relative to the working directory. The template must contain every class
            // queried below, because a missing one makes SelectSingleNode return null and the
            // following append throw.
            document.Load(Path.Combine("Storage", "Templates", "Quoter", "Quoter_Template.html"));

            // contains(@class, ...) is a substring test, so the first element in document order
            // whose class attribute includes this text is the one filled.
            var headerNode = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'mainHeader')]");
            // These links are relative to the saved HTML in Storage/Temp, so ../Templates reaches
            // Storage/Templates only when the file is rendered from that folder.
            string icomoon = Path.Combine("../Templates", "Icons", "icomoon.css");
            string bootstrap = Path.Combine("../Templates", "Bootstrap", "bootstrap.css");
            string app = Path.Combine("../Templates", "Bootstrap", "app.css");
            headerNode.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='" + icomoon + "'>"));
            headerNode.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='" + bootstrap + "'>"));
            headerNode.AppendChild(HtmlNode.CreateNode("<link rel='stylesheet' href='" + app + "'>"));
   
            // Without a logo the logotipo placeholder is left as the template has it.
            if(quoter.Branch.logo != null)
            {
                var logoImageByte = fromFileUtility.getImage(new string[] { "Storage", "Images", "Branches", "Logos", quoter.Branch.logo! });
                // A parentless collection serves as a buffer whose nodes are appended to the
                // placeholder in one call. Every section below follows the same pattern.
                var nodeLogoBranch = new HtmlNodeCollection(null);
                var logoBranch = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'logotipo')]");
                // The logo is embedded as a base64 PNG data URI, so the rendered page needs no
                // image file beside it. An empty byte array yields an empty src instead.
                nodeLogoBranch.Add(HtmlNode.CreateNode("<img class='logo' style='width: 220px; height: 110px; margin-bottom: 5px;' src='"
                    + (logoImageByte.Length == 0 ? "" : ("data:image/png;base64," + Convert.ToBase64String(logoImageByte))) + "' />"));
                logoBranch.AppendChildren(nodeLogoBranch);
            }

            var dataBarcode = new HtmlNodeCollection(null);
            var nodeBarcode = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'barcode')]");
            var codeBranch = quoter.Branch.code;
            var barcode = new BarcodeLib.Barcode();
            // The encoded text is branch code, a slash, then the quote code; branch S01 and quote
            // 123 give S01/123. LOGMARS is a Code 39 symbology. The same text is printed in plain
            // characters under the image, which is drawn at 290x120 and displayed at 280x30.
            var generateBarcode = barcode.Encode(BarcodeLib.TYPE.LOGMARS, codeBranch + "/" + quoter.code, System.Drawing.Color.Black, System.Drawing.Color.Transparent, 290, 120);
            // The barcode image is turned into bytes so it can go into the page as base64, like
            // the logo.
            var genBarcodeByte = imageToByteArray(generateBarcode);
            dataBarcode.Add(HtmlNode.CreateNode("<div class='row'>" +
                "<div class='col-sm-12 col-md-12 col-xs-12 text-xs-center'><b class='text-bold-600' style='font-size: 20px;'>COTIZACIÓN</b></div>" +
                "<div class='col-sm-12 col-md-12 col-xs-12 text-xs-center'><img class='logo' style='width: 280px; height: 30px;' src='data:image/png;base64," + Convert.ToBase64String(genBarcodeByte) + "' /></div>" +
                "<div class='col-sm-12 col-md-12 col-xs-12 text-xs-center'><b class='text-bold-600' style='font-size: 20px;'>" + WebUtility.HtmlEncode(codeBranch + "/" + quoter.code) + "</b></div></div>"));
            nodeBarcode.AppendChildren(dataBarcode);

            var dataHeader = new HtmlNodeCollection(null);
            var nodeInfoReg = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'infoReg')]");
            // The form code and version block is fixed markup. Only the branch name varies, and
            // like every database value put into markup here it passes through HtmlEncode.
            dataHeader.Add(HtmlNode.CreateNode($"<div>" +
                    $"<div class='row pt-2' style=' border-bottom: 1px solid #016fc8;'>" +
                        $"<div class='col-sm-12 col-md-12 col-xs-12 text-xs-right'>" +
                            $"<b style='font-size: 15px;'>REG-003-COT</b><br>" +
                            $"<b style='font-size: 15px;'>V08 01-01-2023</b>" +
                        $"</div>" +
                    $"</div>" +
                    $"<div class='row' style='margin-top: 2px;'>" +
                        $"<div class='col-sm-12 col-md-12 col-xs-12 text-xs-right'>" +
                            $"<h4 style='font-weight: 700; color: #b3b3b3;'> {WebUtility.HtmlEncode(quoter.Branch.name)}</h4>" +
                         $"</div>" +
                    $"</div>" +
                  $"</div>"
                ));
            nodeInfoReg.AppendChildren(dataHeader);

            var dataPatient = new HtmlNodeCollection(null);
            var nodePatient = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'dataPatient')]");
            // The name comes from the linked Patient when there is one, otherwise from the name
            // fields stored on the quote. The client is PARTICULAR without a company, else the
            // company name from a separate query. Email falls back to NO REGISTRADO when null or
            // empty, and the phone always reads NO REGISTRADO.
            dataPatient.Add(HtmlNode.CreateNode($"<div>" +
                    $"<div class='row' style='margin-top: 5px;'>" +
                        $"<div class='col-sm-3 col-md-3 col-xs-3 text-xs-left'>" +
                            $"<p style='font-weight: 800; margin-bottom: 3px; font-size: 10px;'><i class='icon-record text-info'></i> PACIENTE: </p>" +
                         $"</div>" +
                         $"<div class='col-sm-9 col-md-9 col-xs-9 text-xs-left'>" +
                            $"<p style='font-weight: 800; margin-bottom: 3px; font-size: 11px;'>" +
                                $"<b>{WebUtility.HtmlEncode(quoter.Patient == null ? quoter.name + " "+quoter.paternal_surname+" "+quoter.maternal_surname : quoter.Patient.name + " " + quoter.Patient.paternal_surname + " " + quoter.Patient.maternal_surname)}</b>" +
                            $"</p>" +
                        $"</div>" +
                    $"</div>" +
                    $"<div class='row'>" +
                        $"<div class='col-sm-3 col-md-3 col-xs-3 text-xs-left'>" +
                            $"<p class='font_s11' style='font-weight: 500; margin-bottom: 3px;'>&nbsp;&nbsp;&nbsp; CLIENTE: </p>" +
                         $"</div>" +
                        $"<div class='col-sm-9 col-md-9 col-xs-9 text-xs-left'>" +
                            $"<p class='font_s11' style='font-weight: 500; margin-bottom: 3px; margin-left: 0;'> {(quoter.id_company == null ? "PARTICULAR" : WebUtility.HtmlEncode(_context.Company.Where(x => x.id_company == quoter.id_company).Select(x => x.name).FirstOrDefault()))} </p>" +
                        $"</div>" +
                    $"</div>" +
                    $"<div class='row'>" +
                        $"<div class='col-sm-3 col-md-3 col-xs-3 text-xs-left'>" +
                            $"<p class='font_s11' style='font-weight: 500; margin-bottom: 3px;'>&nbsp;&nbsp;&nbsp; EMAIL: </p>" +
                         $"</div>" +
                        $"<div class='col-sm-9 col-md-9 col-xs-9 text-xs-left'>" +
                            $"<p class='font_s11' style='font-weight: 500; margin-bottom: 3px; margin-left: 0;'>" + (quoter.email == "" || quoter.email ==  null ? " NO REGISTRADO " : WebUtility.HtmlEncode(quoter.email)) + "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; TEL: NO REGISTRADO</p>" +
                         $"</div>" +
                    $"</div>" +
                $"</div>"
                ));
            nodePatient.AppendChildren(dataPatient);

            var nodeTypeEntry = new HtmlNodeCollection(null);
            var typeEntry = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'typeEntry')]");
            nodeTypeEntry.Add(HtmlNode.CreateNode($"<p class='text-xs-center' style='font-size: 12px; font-weight: 500;'>COTIZACIÓN</p>"));
            typeEntry.AppendChildren(nodeTypeEntry);

            var dataBranch = new HtmlNodeCollection(null);
            var nodeBranch = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'dataBranch')]");
            // The WhatsApp line is emitted only when the branch has a WhatsApp number. The other
            // lines are always written, with State read through the loaded navigation.
            dataBranch.Add(HtmlNode.CreateNode($"<div class='row'>" +
                    $"<div class='col-sm-12 col-md-12 col-xs-12 text-xs-right'>" +
                        $"<p class='font_s11' style='margin-bottom: 3px'>{WebUtility.HtmlEncode(quoter.Branch.code)}-{WebUtility.HtmlEncode(quoter.Branch.name)}</p>" +
                        $"<p class='font_s11' style='margin-bottom: 3px'>{WebUtility.HtmlEncode(quoter.Branch.address)}</p>" +
                        $"<p class='font_s11' style='margin-bottom: 3px'>{WebUtility.HtmlEncode(quoter.Branch.State.name)}</p>" +
                        $"<p class='font_s11' style='margin-bottom: 3px'>TEL: {WebUtility.HtmlEncode(quoter.Branch.number_phone)}</p>" +
                        (quoter.Branch.whatsapp_phone != null ? $"<p class='font_s11' style='margin-bottom: 3px'>WHATSAPP: {WebUtility.HtmlEncode(quoter.Branch.whatsapp_phone)}</p>" : "") +
                     $"</div>" +
                   $"</div>"
                ));
            nodeBranch.AppendChildren(dataBranch);

            var dataCFD = new HtmlNodeCollection(null);
            var nodeCFD = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'tbodyExtra')]");
            // hh with tt gives a 12-hour clock with the current culture's AM/PM designator, so
            // 14:05 appears as 02:05 followed by that designator. The second and third cells are
            // fixed text; the fourth is the user's full name.
            dataCFD.Add(HtmlNode.CreateNode("<tr>" +
                "<td style='border: 1px solid #000; padding: 0.5rem;' >" + quoter.created_at.ToString("dd/MM/yyyy hh:mm tt") + "</td>" +
                "<td style='border: 1px solid #000; padding: 0.5rem;' >COTIZACIÓN</td>" +
                "<td style='border: 1px solid #000; padding: 0.5rem;' >NO</td>" +
                "<td style='border: 1px solid #000; padding: 0.5rem;' >" + WebUtility.HtmlEncode(quoter.User.name + " " + quoter.User.paternal_surname + " " + quoter.User.maternal_surname) + "</td>" +
                    $"</tr>"
                ));
            nodeCFD.AppendChildren(dataCFD);

            // Running totals shared by the profile, exam and sample loops. totalCostAux is the net
            // subtotal, totalUrgent the urgency surcharges, totalByIva the IVA, and totalCost the
            // sum of all three.
            var totalCostAux = Convert.ToDouble(0);
            var totalCost = Convert.ToDouble(0);
            var totalUrgent = Convert.ToDouble(0);
            var totalByIva = Convert.ToDouble(0);

            // Nothing in this method adds to subTotal, so the DESCUENTO column always shows a zero
            // amount.
            var subTotal = Convert.ToDouble(0);
            var nodeTestCot = new HtmlNodeCollection(null);
            var table_test = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'table_test')]");
            // Comma-separated, already HTML-encoded names of every priced profile and exam,
            // rendered as one row after the sample rows.
            string profilesAndTestAddedInAppend = "";

            if(listQuoterProfiles.Count() > 0)
            {
                // index and count decide the separator. Every profile but the last is followed by
                // a comma, and the last only when stand-alone exams follow; profiles A and B with
                // exam C give A, B, C.
                int index = 1, count = listQuoterProfiles.Count();
                foreach (var profile in listQuoterProfiles)
                {
                    var netPrice = Convert.ToDouble(0);
                    var urgentCost = Convert.ToDouble(0);
                    var priceAux = Convert.ToDouble(0);

                    // A curve profile has no catalog price. Its price is the first entry of the
                    // curves JSON on the first quoted exam row linked to this quoted profile, and
                    // stays 0 when no such row exists.
                    if (profile.Profile.is_curve == true)
                    {
                        var examsCurves = _context.QuoterExam.Where(x => x.id_quoter_profile == profile.id_quoter_profile).FirstOrDefault();
                        
                        if (examsCurves != null)
                        {
                            // The curves JSON must hold a non-empty array. A null string or an
                            // empty array makes this line throw and aborts the whole quote.
                            priceAux = Convert.ToDouble(JsonConvert.DeserializeObject<List<CurvesViewModel>>(examsCurves.curves!)![0].price);
                        }
                    }
                    else
                    {
                        priceAux = Convert.ToDouble(profile.ProfilePrice.price);
                    }

                    // With IVA included, price 116 at 16 % gives net 100. An urgency surcharge of
                    // 50 is added before IVA, so IVA is (100 + 50) × 0.16 = 24 and totalCost grows
                    // by 174, while totalCostAux grows by 100 only.
                    if (iva)
                    {
                        var ivaAux = Convert.ToDouble(1 + (ivaValue / 100));

                        if (profile.is_urgent == true)
                        {
                            totalUrgent += Convert.ToDouble(profile.price_urgent);
                            urgentCost = Convert.ToDouble(profile.price_urgent);
                        }
                        
                        netPrice = priceAux / ivaAux;
                        var totalIvaAux = ((netPrice + urgentCost) * ivaValue / 100);

                        totalCostAux += netPrice;
                        totalByIva += totalIvaAux;
                        totalCost += netPrice + urgentCost + totalIvaAux;
                    } else
                    {
                        // Without IVA included the list price is already net and IVA is still
                        // added on top. Price 100 at 16 % with no urgency adds 16 to totalByIva
                        // and 116 to totalCost.
                        netPrice = priceAux;

                        if(profile.is_urgent == true)
                        {
                            totalUrgent += Convert.ToDouble(profile.price_urgent);
                            // urgentCost starts at 0 for every profile, so += here has the same
                            // effect as the = in the IVA branch.
                            urgentCost += Convert.ToDouble(profile.price_urgent);
                        }

                        var totalIvaAux = ((netPrice + urgentCost) * ivaValue / 100);
                        totalCostAux += netPrice;
                        totalByIva += totalIvaAux;
                        totalCost += netPrice + urgentCost + totalIvaAux;
                    }

                    // The name is upper-cased before encoding. Since each piece is encoded here,
                    // the finished list is inserted later without a second HtmlEncode, which would
                    // turn &amp; into &amp;amp;.
                    profilesAndTestAddedInAppend += WebUtility.HtmlEncode(profile.Profile.name.ToUpper()) + ((index == count) ? (listQuoterExams.Count() > 0 ? ", " : "") : ", ");
                    index++;
                    // Indications are taken from the catalog profile's exams, not from quoted exam
                    // rows. A profile with no catalog exams gets no heading in the indications
                    // table.
                    var getIndicationsProfile = _context.ProfileExams.Include(x => x.Exam).Where(x => x.id_profile == profile.id_profile).ToList();
                    if(getIndicationsProfile.Count > 0)
                    {
                        List<ListIndicationsModel> listIndicationsTest = new List<ListIndicationsModel>();
                        foreach (var item in getIndicationsProfile)
                        {
                            // One query per exam. Indications come back as plain strings and are
                            // joined with commas only when rendered.
                            var indicationsByExam = _context.ExamsIndications.Include(x => x.ExamIndication).Where(x => x.id_exam == item.id_exam).Select(x => x.ExamIndication.indication).ToList();
                            // Every exam of the profile gets an entry even with no indications, so
                            // it still shows a row, with an empty second cell.
                            listIndicationsTest.Add(new ListIndicationsModel
                            {
                                name_test = item.Exam.name,
                                listIndications = indicationsByExam
                            });
                        }

                        if (listIndicationsTest.Count > 0)
                        {
                            listIndicationsProfiles.Add(new ListIndicationsProfileModel
                            {
                                name_profile = profile.Profile.name,
                                listIndications = listIndicationsTest
                            });
                        }
                    }
                }
            }

            if (listQuoterExams.Count() > 0)
            {
                // Exams are separated by commas, with none after the last, so the list never ends
                // in a comma when exams are present.
                int index = 1, count = listQuoterExams.Count();
                foreach (var exam in listQuoterExams)
                {
                    var priceByTestAux = Convert.ToDouble(0);
                    var priceByTestAuxUrgent = Convert.ToDouble(0);
                    var priceByTestIvaAux = Convert.ToDouble(0);

                    // Same IVA and urgency arithmetic as for profiles, using the exam's price row.
                    // Price 58 at 16 % included gives net 50 and IVA 8, so 58 is added to
                    // totalCost when there is no urgency.
                    if (iva)
                    {
                        var ivaAux = Convert.ToDouble(1 + (ivaValue / 100));
                        priceByTestAux = Convert.ToDouble(exam.Price.price) / ivaAux;
                        if(exam.is_urgent == true)
                        {
                            priceByTestAuxUrgent = Convert.ToDouble(exam.price_urgent);
                            totalUrgent += Convert.ToDouble(exam.price_urgent);
                        }
                        priceByTestIvaAux = (priceByTestAux + priceByTestAuxUrgent) * ivaValue / 100;
                        totalCostAux += priceByTestAux;
                        totalByIva += priceByTestIvaAux;
                        totalCost += priceByTestAux + priceByTestAuxUrgent + priceByTestIvaAux;
                    }
                    else
                    {
                        priceByTestAux = Convert.ToDouble(exam.Price.price);
                        if (exam.is_urgent == true)
                        {
                            priceByTestAuxUrgent = Convert.ToDouble(exam.price_urgent);
                            totalUrgent += Convert.ToDouble(exam.price_urgent);
                        }
                        priceByTestIvaAux = (priceByTestAux + priceByTestAuxUrgent) * ivaValue / 100;
                        totalCostAux += priceByTestAux;
                        totalByIva += priceByTestIvaAux;
                        totalCost += priceByTestAux + priceByTestAuxUrgent + priceByTestIvaAux;
                    }

                    // A delivery time, when set, follows the name with no space, so GLUCOSA with
                    // 24 becomes GLUCOSA( 24 horas ).
                    profilesAndTestAddedInAppend += WebUtility.HtmlEncode(exam.Exam.name.ToUpper()) + ((exam.Exam.delivery_time != "" && exam.Exam.delivery_time != null) ? "( " + WebUtility.HtmlEncode(exam.Exam.delivery_time) + " horas )" : "") + ((index == count) ? "" : ", ");
                    index++;
                    // Exams are recorded here even without indications. The rendering loop below
                    // drops the empty ones.
                    var indicationsByExam = _context.ExamsIndications.Include(x => x.ExamIndication).Where(x => x.id_exam == exam.id_exam).Select(x => x.ExamIndication.indication).ToList();
                    listIndications.Add(new ListIndicationsModel
                    {
                        name_test = exam.Exam.name,
                        listIndications = indicationsByExam
                    });
                }
            }

            // Each sample of a micro quote takes a row with its determinations and their prices,
            // which add to the totals as single tests do.
            foreach (var sample in listQuoterSamples)
            {
                // Collects one sample's determinations, each already encoded, so the cell is
                // inserted without another HtmlEncode.
                string determinations = "";
                foreach (var detail in sample)
                {
                    // Determinations use price_discount and never carry urgency. With IVA included
                    // 116 becomes net 100, adds 16 IVA and 116 to totalCost. Without it 100 stays
                    // net and also adds 116.
                    var priceByTestAux = Convert.ToDouble(detail.Determinaciones.price_discount) / (iva ? Convert.ToDouble(1 + (ivaValue / 100)) : 1);
                    totalCostAux += priceByTestAux;
                    totalByIva += priceByTestAux * ivaValue / 100;
                    totalCost += priceByTestAux + priceByTestAux * ivaValue / 100;
                    // Each determination is named by its exam, or by its profile when it has no
                    // exam. It is followed by price_discount as stored, not the net amount. {0:C}
                    // writes ¤ under a culture with no currency symbol, which is swapped for $.
                    determinations += (determinations == "" ? "" : ", ") + WebUtility.HtmlEncode((detail.Determinaciones.Exam != null ? detail.Determinaciones.Exam.name : detail.Determinaciones.Profile?.name)?.ToUpper()) + " " + string.Format("{0:C}", detail.Determinaciones.price_discount).Replace("¤", "$");
                }
                // The left cell holds the sample folio and sample type name; the right cell holds
                // that sample's determinations with their prices.
                nodeTestCot.Add(HtmlNode.CreateNode("<tr style='border-bottom: 1px solid #016fc8'>" +
                        "<td class='text-xs-left' style='border-left: 1px solid #000; padding: 0.5rem;' ><p>" + WebUtility.HtmlEncode(sample.Key.folio + " " + sample.Key.TypeSample?.name) + "</p></td>" +
                        "<td class='text-xs-left' style='border-right: 1px solid #000; padding: 0.5rem;' ><p>" + determinations + "</p></td>" +
                    $"</tr>"
                ));
            }

            // This names row is added even when nothing was quoted as a profile or exam, leaving
            // an empty cell. Because nodeTestCot is appended in order, it always follows the
            // sample rows.
            nodeTestCot.Add(HtmlNode.CreateNode("<tr style='border-bottom: 1px solid #016fc8'>" +
                    "<td class='text-xs-left' style='border-left: 1px solid #000; border-right: 1px solid #000; padding: 0.5rem; width: 590px;' colspan='2' ><p>" + profilesAndTestAddedInAppend + "</p></td>" +
                $"</tr>"
            ));
            table_test.AppendChildren(nodeTestCot);

            var nodeIndQuoter = new HtmlNodeCollection(null);
            var tblIndications = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'tblIndications')]");
            // Profile indications come first: a heading row with the profile name, then one row
            // per exam with its indications.
            foreach (var indicationProfile in listIndicationsProfiles)
            {
                // The rows of one profile are wrapped in a div so each profile enters the
                // collection as a single node.
                var insideTblIndicationsOfPofiles = HtmlNode.CreateNode("<div></div>");
                insideTblIndicationsOfPofiles.AppendChild(HtmlNode.CreateNode("<tr>\n                        " +
                        $"<td style='width: 250px; border-bottom: 1px solid #016fc8; border-top: 1px solid #016fc8; border-left: 1px solid #000; border-right: 1px solid #000; padding: 0.5rem;' class='text-xs-left' colspan='2'><b class='text-info'>{WebUtility.HtmlEncode(indicationProfile.name_profile)}</b></td>\n                    " +
                    $"</tr>"
                ));

                foreach (var testIndication in indicationProfile.listIndications)
                {
                    string indications = "";
                    var count = 1;
                    var numberOfIndications = testIndication.listIndications.Count;
                    foreach (var indication in testIndication.listIndications)
                    {
                        // Joins with a comma except after the last entry, so [a, b, c] gives a, b,
                        // c and an empty list gives an empty string.
                        indications += indication + ((count == numberOfIndications) ? "" : ", ");
                        count++;
                    }

                    // Here the joined text is encoded as a whole, unlike the names row, because
                    // the indication strings were collected raw.
                    insideTblIndicationsOfPofiles.AppendChild(HtmlNode.CreateNode("<tr>\n                            " +
                            $"<td style='border-bottom: 1px solid #016fc8; border-top: 1px solid #016fc8; border-left: 1px solid #000; border-right: 1px solid #000; padding: 0.5rem;' class='text-xs-left'> &nbsp;&nbsp; - {WebUtility.HtmlEncode(testIndication.name_test)}</td>\n                            " +
                            $"<td style='border-bottom: 1px solid #016fc8; border-top: 1px solid #016fc8; border-right: 1px solid #000; padding: 0.5rem;' class='text-xs-left'>{WebUtility.HtmlEncode(indications)}</td>\n                        " +
                        $"</tr>"
                    ));
                }

                nodeIndQuoter.Add(insideTblIndicationsOfPofiles);
            }
            foreach (var indicationExam in listIndications)
            {
                // Stand-alone exams with no indications are left out of the table, unlike exams
                // inside a profile.
                if(indicationExam.listIndications.Count > 0)
                {
                    var insideTblIndicationsOfTest = HtmlNode.CreateNode("<div></div>");
                    string indications = "";
                    var count = 1;
                    var numberOfIndications = indicationExam.listIndications.Count;
                    foreach (var indication in indicationExam.listIndications)
                    {
                        indications += indication + ((count == numberOfIndications) ? "" : ", ");
                        count++;
                    }

                    insideTblIndicationsOfTest.AppendChild(HtmlNode.CreateNode("<tr>\n                            " +
                            $"<td style='width: 250px; border-bottom: 1px solid #016fc8; border-top: 1px solid #016fc8; border-left: 1px solid #000; border-right: 1px solid #000; padding: 0.5rem;' class='text-xs-left'><b class='text-info'>{WebUtility.HtmlEncode(indicationExam.name_test)}</b></td>\n                            " +
                            $"<td style='border-bottom: 1px solid #016fc8; border-top: 1px solid #016fc8; border-right: 1px solid #000; padding: 0.5rem;' class='text-xs-left'>{WebUtility.HtmlEncode(indications)}</td>\n                        " +
                        $"</tr>"
                    ));
                    nodeIndQuoter.Add(insideTblIndicationsOfTest);
                }
            }
            tblIndications.AppendChildren(nodeIndQuoter);

            var footerOfCot = new HtmlNodeCollection(null);
            var tblObservations = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'tblObservations')]");
            // Amounts stay unrounded doubles until here. {0:C} rounds them to the current
            // culture's currency decimals, so the shown parts may not add to the shown total by a
            // cent.
            var subTotalAux = string.Format("{0:C}", totalCostAux);
            var urgentTotalAux = string.Format("{0:C}", totalUrgent);
            var DescuentoAux = string.Format("{0:C}", subTotal);
            var IvaTotalAux = string.Format("{0:C}", totalByIva);
            var TotalAux = string.Format("{0:C}", totalCost);
            // Reemplazar El símbolo ¤ por el correcto en la info. donde aparezca
            var subTotalLetranumber = subTotalAux.Replace("¤", "$");
            var urgentTotalLetranumber = urgentTotalAux.Replace("¤", "$");
            var descuentoLetranumber = DescuentoAux.Replace("¤", "$");
            var IvaTotallNumLet = IvaTotalAux.Replace("¤", "$");
            var TotalLetranumber = TotalAux.Replace("¤", "$");

            // The IVA header shows the configured percentage as given, so 16 prints IVA AL 16 %.
            // Null observations become an empty cell, and the privacy notice prints the branch
            // URL.
            footerOfCot.Add(HtmlNode.CreateNode(
                    $"<tbody>" +
                        $"<tr style='border-bottom: 1px solid #016fc8; border-top: 1px solid #016fc8;'>" +
                            $"<td colspan='7' class='pl-0 m-0' style=' width:450px; border-right: 1px solid #000; '>" +
                                $"<div class='row'>" +
                                    $"<div class='col-sm-5 col-md-5 col-xs-5 m-0 p-0'>" +
                                        $"<p class='ml-1 mb-0' style='font-weight: 800; font-size: 10px; margin-top: 5px;'><i class='icon-record text-info'></i> OBSERVACIONES: </p>" +
                                    $"</div>" +
                                    $"<div class='col-sm-7 col-md-7 col-xs-7 m-0 p-0'>" +
                                        $"<p class='ml-0' style='font-weight: 400; color: #b3b3b3;'>{(quoter.observations == null ? "" : WebUtility.HtmlEncode(quoter.observations))}</p>" +
                                    $"</div>" +
                                $"</div></td>" +
                        $"</tr>" +
                        $"<tr class='text-xs-center' style='border-top: 1px solid #015fc8; border-bottom: 1px solid #015fc8; border-right: 1px solid #015fc8;'>" +
                            $"<th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000;'>SUBTOTAL</th>" +
                            $"<th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000;'>URGENCIA</th>" +
                            $"<th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000;'>DESCUENTO</th>" +
                            $"<th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000;'>IVA AL " + ivaValue.ToString() + " %</th>" +
                            $"<th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000;' colspan='2'>TOTAL</th>" +
                            $"<th class='marginblueBlackleft text-xs-center font_s11 text-info' style='border-left: 1px solid #000; border-right: 1px solid #015fc8;' rowspan='2'>" +
                                $"<p class='m-0' style='font-weight: 800; font-size: 9px;'><i class='icon-record text-info'></i> CONSULTE NUESTRO AVISO DE PRIVACIDAD EN: <b style='font-weight: 700; color: #016fc8;'> &nbsp;&nbsp;" +
                                    WebUtility.HtmlEncode(quoter.Branch.url) +
                                $"</b></p>" +
                            $"</th>" +
                        $"</tr>" +
                        $"<tr class='text-xs-center' style='border-top: 1px solid #015fc8; border-bottom: 1px solid #015fc8; border-right: 1px solid #015fc8;'>" +
                            $"<td class='font_s11' style='border-left: 1px solid #000;'><b> {subTotalLetranumber}</b></td>" +
                            $"<td class='font_s11' style='border-left: 1px solid #000;'><b> {urgentTotalLetranumber}</b></td>" +
                            $"<td class='font_s11' style='border-left: 1px solid #000;'><b> {descuentoLetranumber}</b></td>" +
                            $"<td class='font_s11' style='border-left: 1px solid #000;'><b> {IvaTotallNumLet}</b></td>" +
                            $"<td class='font_s11' style='border-left: 1px solid #000;'><b> {TotalLetranumber}</b></td>" +
                        $"</tr>" +
                    $"</tbody>"
                ));
            tblObservations.AppendChildren(footerOfCot);
            
            var mainfooter = new HtmlNodeCollection(null);
            var mainfooterD = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'mainfooter')]");
            mainfooter.Add(HtmlNode.CreateNode(
                    $"<div>" +
                        $"<p class='m-0' style='font-weight: 800; margin-bottom: 3px; font-size: 9px;'><i class='icon-record text-info'></i>Presenta este documento o proporciona el número de cotización al momento de acudir a alguna de nuestras sucursales</p>" +
                    "</div>"
                ));
            mainfooterD.AppendChildren(mainfooter);
            //Creaación del archivo HTML
            var routes = new List<string>() { "Storage", "Temp" };
            // The name depends only on the quote code, so building the same quote again overwrites
            // the earlier HTML.
            var file_nameHTML = $"cotizacion_{quoter.code}";
            var opNew = new List<string>(routes);

            opNew.Add(file_nameHTML + ".html");
            var uritHtml = Path.Combine(opNew.ToArray());
            // The filled template is written to disk before the PDF step, which receives only the
            // base name and the configuration.
            document.Save(uritHtml);

            //Generación del PDF
            ExecutePdfNoHeader(file_nameHTML, _config);
            // The returned name is the same base name given to ExecutePdfNoHeader plus .pdf, so
            // cotizacion_123 becomes cotizacion_123.pdf. Nothing here checks that such a file
            // exists.
            return file_nameHTML + ".pdf";
        }
    }
}
