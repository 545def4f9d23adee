/*
 * Builds the data behind report charts and the account-statement PDFs for a company. The chart
 * methods query the EF Core context for exam costs, list prices, profile prices, external-lab
 * reference prices and sales counts. Each row becomes an x/y point whose x is milliseconds since
 * the Unix epoch, from DateTimeToDateJs. The PDF builders load the account-sheet HTML template
 * with HtmlAgilityPack, append generated nodes under its 'contenido' element, save an .html file
 * in Storage/Temp, run the configured converter through ExecuteMakePdf, delete the HTML and return
 * the .pdf name. The invoice charts share BillableTests, which only composes queries that each
 * caller then counts or sums.
 */
using HtmlAgilityPack;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.Reports;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Diagnostics;
using System.Net;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Holds one DbContextKernel for its whole lifetime. It reads configuration in two places: the
    /// converter path under Externals:wkhtmltopdf, and the configuration object handed to the PDF
    /// utility in DetailStaments.
    /// </summary>
    public class ReportsService : IReportsService
    {

        /// <summary>
        /// Created once per service instance. DetailStaments passes it this service's context and
        /// configuration, so the statement PDF it builds reads through the same context.
        /// </summary>
        private ICreatePdfUtility _createPdfUtility = new ICreatePdfUtility();
        /// <summary>
        /// Static, so one instance is shared by every ReportsService. It loads the logo bytes for
        /// the PDF headers, and the callers treat an empty array as "no usable image".
        /// </summary>
        private static IFromFileUtility fromFileUtility = new IFromFileUtility();

        private readonly DbContextKernel _context;
        private readonly IAgreementService _agreementService;
        private readonly IConfiguration _config;
        private readonly IEmailService _emailService;

        /// <summary>
        /// All four dependencies are stored exactly as given; nothing here checks them for null.
        /// </summary>
        public ReportsService(DbContextKernel context, IAgreementService agreementService, IConfiguration config, IEmailService emailService)
        {
            _context = context;
            _agreementService = agreementService;
            _config = config;
            _emailService = emailService;
        }

        /// <summary>
        /// Returns exactly two series, production cost first and sale price second, with each point
        /// placed at the day its period starts. from and to are parsed with Convert.ToDateTime
        /// under the current culture and compared by day only, so both ends are inclusive. A string
        /// that cannot be parsed makes the call fail.
        /// </summary>
        public async Task<List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>>> GetExamPricesChart(int IdExam, string from, string to)
        {
            List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>> response = new List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>>();

            // Keeps cost periods that start between the from and to days and either end on or
            // before the to day or are still open (to == null). A period that started before from
            // is dropped even if it overlaps the range.
            List<ExamProductionCost> examProductionCosts = await _context.ExamProductionCosts.Where(epc => epc.id_exam == IdExam).Where(epc => epc.from.Date >= Convert.ToDateTime(from).Date && epc.from.Date <= Convert.ToDateTime(to).Date).
                Where(epc => (epc.to.Value.Date <= Convert.ToDateTime(to).Date || epc.to == null)).ToListAsync();


            // One point per cost row, in whatever order the database returns them, because no
            // ordering is requested.
            List<ApexChartSerieNodeViewModel> listaTerminosEP = new List<ApexChartSerieNodeViewModel>();
            foreach(ExamProductionCost ep in examProductionCosts)
            {
                // x is the period start as epoch milliseconds; y is the stored cost converted to
                // double for the chart.
                listaTerminosEP.Add(new ApexChartSerieNodeViewModel()
                {
                    x = DateTimeToDateJs(ep.from),
                    y = Convert.ToDouble(ep.cost)
                });
            }

            // Added even when no row matched, so callers always receive two series, and either may
            // have empty data.
            response.Add(new ApexChartSerieViewModel<ApexChartSerieNodeViewModel>()
            {
                name = "Costo de Producción",
                data = listaTerminosEP
            });

            // Uses the same window rule as the cost query above: the price period must start
            // inside from..to and either be closed by the to day or still be open.
            List<Price> prices = await _context.Price.Where(p => p.id_exam == IdExam).Where(p => p.from.Date >= Convert.ToDateTime(from).Date && p.from.Date <= Convert.ToDateTime(to).Date).
                Where(p => (p.to.Value.Date <= Convert.ToDateTime(to).Date || p.to == null)).ToListAsync();

            // Builds one point per price row, placed at the day that price took effect.
            List<ApexChartSerieNodeViewModel> listaTerminosP = new List<ApexChartSerieNodeViewModel>();
            foreach(Price p in prices)
            {
                listaTerminosP.Add(new ApexChartSerieNodeViewModel() { 
                    x = DateTimeToDateJs(p.from),
                    y = Convert.ToDouble(p.price)
                });
            }

            // Second entry of the response, so index 1 is always the sale price series.
            response.Add(new ApexChartSerieViewModel<ApexChartSerieNodeViewModel>()
            {
                name = "Precio de Venta",
                data = listaTerminosP
            });

            return response;
        }


        /// <summary>
        /// Returns a single series of a profile's sale prices, one point per price row whose
        /// created_at day falls between from and to, both inclusive. There is no validity period
        /// here, so the creation time serves as the x value.
        /// </summary>
        public async Task<List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>>> GetProfilePricesChart(int idProfile, string from, string to)
        {
            List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>> response = new List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>>();

            // Both sides are truncated to .Date. With from and to set to the same day, rows
            // created at any hour of that day match.
            List<ProfilePrices> profilePrices = await _context.ProfilePrices.Where(pp => pp.id_profile == idProfile).Where(pp => pp.created_at.Date >= Convert.ToDateTime(from).Date && pp.created_at.Date <= Convert.ToDateTime(to).Date).ToListAsync();

            List<ApexChartSerieNodeViewModel> listaTerminosDB = new List<ApexChartSerieNodeViewModel>();

            foreach (ProfilePrices ep in profilePrices)
            {
                listaTerminosDB.Add(new ApexChartSerieNodeViewModel()
                {
                    x = DateTimeToDateJs(ep.created_at),
                    y = Convert.ToDouble(ep.price)
                });

            }
            // The series is added even when the list is empty, so the response always holds
            // exactly one entry.
            response.Add(new ApexChartSerieViewModel<ApexChartSerieNodeViewModel>()
            {
                name = "Precio de venta",
                data = listaTerminosDB
            });

            return response;
        }

        /// <summary>
        /// Ranks the 20 exams sold most often as loose exams between since and to, inclusive by
        /// day. Exams bought inside a profile (id_work_order_profile set) are not counted.
        /// Categories and the series data are parallel lists in the same descending order.
        /// </summary>
        public async Task<ChartPopularExamsViewModel> GetPopularExamns(string since, string to)
        {
            // DateTime.Parse uses the current culture. .Date drops any time part, so a to value
            // that carries a time still includes its whole day.
            DateTime sinceDateTime = DateTime.Parse(since).Date, toDateTime = DateTime.Parse(to).Date;
            // Only the date filter runs in the database. Grouping, counting, sorting and Take(20)
            // run in memory after ToListAsync, so every matching row is loaded first. Item1 is the
            // exam id and Item2 its count. OrderByDescending in LINQ to Objects is stable, so tied
            // exams keep the order in which their groups first appeared.
            List<Tuple<int, int>> exams = (await _context.WorkOrderExam.Where(woe => woe.id_work_order_profile == null && (woe.created_at.Date >= sinceDateTime && woe.created_at.Date <= toDateTime)).ToListAsync()).GroupBy(e => e.id_exam).Select(eg => new Tuple<int, int>(eg.Key, eg.Count())).OrderByDescending(eg => eg.Item2)
                .Take(20).ToList();

            List<string> categories = new List<string>();
            List<int> values = new List<int>();

            foreach (var eg in exams)
            {
                // IgnoreQueryFilters lets an exam excluded by a global query filter still supply
                // its label. The lookups run one after another, one query per ranked exam, so at
                // most 20.
                var exam = await _context.Exams.IgnoreQueryFilters().Where(e => e.id_exam == eg.Item1).FirstOrDefaultAsync();
                // The label format is "[code] - abbreviation"; for example, code 101 with
                // abbreviation GLU becomes "[101] - GLU".
                categories.Add("[" + exam.code + "] - " + exam.abbreviation);
                values.Add(eg.Item2);
            }

            return new ChartPopularExamsViewModel()
            {
                Categories = categories,
                Series = new List<ApexChartSerieViewModel<int>>()
                {
                    new ApexChartSerieViewModel<int>()
                    {
                        // Single series whose data lines up index by index with Categories.
                        name = "# Examenes Vendidos",
                        data = values
                    }
                }
            };

        }

        /// <summary>
        /// Ranks profiles the same way as GetPopularExamns ranks exams. Every work-order profile
        /// row created in the day range is counted, with no canceled or status filter, and the top
        /// 20 by count are returned.
        /// </summary>
        public async Task<ChartPopularExamsViewModel> GetPopularProfile(string since, string to)
        {
            DateTime sinceDateTime = DateTime.Parse(since).Date, toDateTime = DateTime.Parse(to).Date;
            // As with exams, the rows are filtered in the database but grouped, sorted and cut to
            // 20 in memory.
            List<Tuple<int, int>> exams = (await _context.WorkOrderProfile.Where(wop => wop.created_at.Date >= sinceDateTime && wop.created_at.Date <= toDateTime).ToListAsync())
                .GroupBy(e => e.id_profile).Select(eg => new Tuple<int, int>(eg.Key, eg.Count())).OrderByDescending(eg => eg.Item2).Take(20).ToList();
            List<string> categories = new List<string>();
            List<int> values = new List<int>();

            foreach (var eg in exams)
            {
                // Ignores query filters for the same reason as the exam lookup, so a filtered
                // profile still gets a label.
                var profile = await _context.Profiles.IgnoreQueryFilters().Where(p => p.id_profile == eg.Item1).FirstOrDefaultAsync();
                // The label format here is "[abbreviation] - name", which differs from the exam
                // chart's "[code] - abbreviation".
                categories.Add("[" + profile.abbreviation + "] - " + profile.name);
                values.Add(eg.Item2);
            }

            return new ChartPopularExamsViewModel()
            {
                Categories = categories,
                Series = new List<ApexChartSerieViewModel<int>>()
                {
                    new ApexChartSerieViewModel<int>()
                    {
                        // Values line up with Categories in descending order of sales count.
                        name = "# Perfiles Vendidos",
                        data = values
                    }
                }
            };

        }

        /// <summary>
        /// Builds one reference-price series for an exam from the external laboratories' price
        /// rows. The filter depends on which optional arguments are given: an empty string means a
        /// date was not given, and 0 means no laboratory was chosen.
        /// </summary>
        public async Task<List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>>> GetPricesExternalTest(int idExam, string from = "", string to = "", int id_external_laboratory = 0)
        {
            List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>> response = new List<ApexChartSerieViewModel<ApexChartSerieNodeViewModel>>();

            List<ExternalLaboratoryTestPrices> external_laboratoryTestPrices = new List<ExternalLaboratoryTestPrices>();

            // si el from, to y el id external laboratory viene vacio no se filtra

            if (from != "" && to != "" && id_external_laboratory == 0)
            {
                // Both dates given, no laboratory: every laboratory's prices for the exam whose
                // from lies between the parsed from and to. Full DateTime values are compared
                // here, not days, so a to given as a bare day parses to midnight and excludes a
                // price that starts later that same day.
                external_laboratoryTestPrices = await _context.ExternalLaboratoryTestPrices.Include(p => p.externalLaboratoryTests)
                        .Where(p => p.externalLaboratoryTests.id_exam == idExam && (p.from >= DateTime.Parse(from) && p.from <= DateTime.Parse(to))).ToListAsync();
            }
            else if (from == "" && to == "" && id_external_laboratory != 0)
            {
                // No dates, one laboratory: all of that laboratory's prices for the exam, whatever
                // their dates.
                external_laboratoryTestPrices = await _context.ExternalLaboratoryTestPrices.Include(p => p.externalLaboratoryTests)
                .Where(p => p.externalLaboratoryTests.id_exam == idExam && p.externalLaboratoryTests.id_external_laboratory == id_external_laboratory).ToListAsync();
            }
            else if (from != "" && to != "" && id_external_laboratory != 0)
            {

                // Both dates and one laboratory: the exam, laboratory and date-range conditions
                // combined.
                external_laboratoryTestPrices = await _context.ExternalLaboratoryTestPrices.Include(p => p.externalLaboratoryTests)
                     .Where(p => p.externalLaboratoryTests.id_exam == idExam && p.externalLaboratoryTests.id_external_laboratory == id_external_laboratory && (p.from >= DateTime.Parse(from) && p.from <= DateTime.Parse(to))).ToListAsync();
            }
            else
            {
                // Fallback for every other combination, including when only one of from and to is
                // given. It returns all prices for the exam with no date or laboratory filter, so
                // a lone date is ignored rather than rejected.
                external_laboratoryTestPrices = await _context.ExternalLaboratoryTestPrices.Include(p => p.externalLaboratoryTests)
                .Where(p => p.externalLaboratoryTests.id_exam == idExam).ToListAsync();
            }

            List<ApexChartSerieNodeViewModel> list_prices = new List<ApexChartSerieNodeViewModel>();

            // Prices from different laboratories end up in the same series, each point placed at
            // its row's from.
            foreach (ExternalLaboratoryTestPrices p in external_laboratoryTestPrices)
            {
                list_prices.Add(new ApexChartSerieNodeViewModel()
                {
                    x = DateTimeToDateJs(p.from),
                    y = Convert.ToDouble(p.price)
                });
            }

            response.Add(new ApexChartSerieViewModel<ApexChartSerieNodeViewModel>()
            {
                name = "Precio de referencia",
                data = list_prices
            });

            return response;
        }

        /// <summary>
        /// HTML-escapes any value before it is concatenated into the PDF or email markup, so
        /// characters such as &lt; or &amp; in stored names cannot change the generated node
        /// structure. Convert.ToString returns an empty string for null, so a missing field renders
        /// as an empty cell.
        /// </summary>
        private static string HtmlText(object? value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// Converts a DateTime to the epoch-millisecond number used as x in every chart point in
        /// this class.
        /// </summary>
        private long DateTimeToDateJs(DateTime dateTime)
        {
            // The Unix epoch, midnight at the start of 1970.
            DateTime utcTime = new DateTime(1970, 1, 1, 0, 0, 0);
            // Marked Utc so that the subtraction below compares two UTC values.
            utcTime = DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);
            // ToUniversalTime converts a Local or Unspecified value as if it were local time and
            // leaves a Utc value unchanged. Database values read without a kind therefore shift by
            // the server's offset. A UTC time exactly one day after the epoch gives 86,400,000.
            return Convert.ToInt64((dateTime.ToUniversalTime() - utcTime).TotalMilliseconds);
        }

        /// <summary>
        /// Delegates PDF creation to the PDF utility, passing the company, agreement and period
        /// from the model. It treats the returned value as a name without extension and returns
        /// that name with ".pdf" appended.
        /// </summary>
        public async Task<string> DetailStaments(GetInformationStamentTransactions model)
        {
            var name = await _createPdfUtility.CreateDetailStatusAccount(model.id_company, model.id_agreement, model.id_agreement_period, _context, _config);
            // Looks up the company's default business name in upper case for the email greeting.
            // If none is marked default, the value is null and the greeting renders an empty name
            // through HtmlText.
            var nameCompany = await _context.CompanyBusinessNames.Where(x => x.is_default == true).Where(x => x.id_company == model.id_company).Select(x => x.business_name.ToUpper()).FirstOrDefaultAsync();

            // SendEmailStatement is async void, so this call is not awaited. The file name is
            // returned while the email may still be sending.
            if (model.send_email)
                SendEmailStatement(name + ".pdf", model.id_company, nameCompany);

            return name + ".pdf";
        }

        /// <summary>
        /// Builds a simpler statement PDF that lists every agreement of the company with its
        /// contract number, validity, sales contact and status, and returns the generated file
        /// name. It throws KernelNotFoundException when no company has the given id.
        /// </summary>
        private async Task<string> createExceptionPDF(int id_company)
        {

            // Business names and their State are loaded eagerly because the address block reads
            // State.name from the default business name.
            Company? company = await _context.Company.Include(c => c.CompanyBusinessName).ThenInclude(c => c.State).Where(c => c.id_company == id_company).FirstOrDefaultAsync();
            if (company == null)
                throw new KernelNotFoundException();

            // All agreements of the company, active or not. An empty list still produces a table
            // holding only its header row.
            List<Agreement>? agreement = await _context.Agreements.Where(a => a.id_company == id_company)
                .Include(r => r.Company).ToListAsync();

            // Collects the top-level nodes in display order; they are appended to the template
            // body in one step just before saving.
            HtmlNodeCollection contentPDF = new HtmlNodeCollection(null);

            //Carga de documento base html
            var doc = new HtmlDocument();

            // The relative path resolves against the process's current directory, and Storage/Temp
            // is resolved the same way later.
            doc.Load(Path.Combine("Storage", "Templates", "AccountStatus", "AccountSheet_Template.html"));

            //Cargar el body del documento
            var body = doc.DocumentNode.SelectSingleNode("//*[contains(@class, 'contenido')]");

            // Placeholder that one of the branches below always replaces.
            byte[] images = new byte[1];

            // With no stored logo name, the default logo image is used.
            if (company.logo == null)
                images = fromFileUtility.getImage("Storage", "Images", "DefaultLogo", "logoHumanly.png");
            else
            {
                // If a stored logo name yields no bytes, the method falls back to the default
                // image as well.
                images = fromFileUtility.getImage("Storage", "Images", "Companies", "Logos", company.logo);
                if (images.Length == 0)
                    images = fromFileUtility.getImage("Storage", "Images", "DefaultLogo", "logoHumanly.png");
            }

            // Precondition: the company has a business name with is_default set, because the
            // address markup below reads its fields and its State directly.
            var companyLine = company.CompanyBusinessName.FirstOrDefault(x => x.is_default == true);
            //Añadir header
            contentPDF.Add(HtmlNode.CreateNode("<table style='width: 100%;'>" +
                                                            "<tr style='border: 1px solid #000;'>" +
                                                            "<td rowspan='2' ><img src='data:image/png;base64," + Convert.ToBase64String(images) + " 'width='150px'/><td>" +
                                                            "<td style='text-align: right;'><h5 style='margin-top: 5px; margin-right: 25px; margin-bottom: 2px;'>Estado de cuenta</h5></td>" +
                                                            "</tr>" +
                                                            "<tr>" +
                                                            "<td></td>" +
                                                            "<td style='text-align: right;'><p style='margin-top: 5px; margin-right: 25px; margin-bottom: 2px;'>PAGINA 1 /1 </p></td>" +
                                                            "</tr>" +
                                                            "</table>" +
                                                            ""));

            // Left block: business name, address, colony, then the postal code followed by the
            // state name. Right block: company.code shown as the client number, and an R.F.C row
            // whose value cell is empty.
            contentPDF.Add(HtmlNode.CreateNode("<div style='display:flex; width: 100%;'>" +
                "<table style='width: 55%; float: left;'>" +
                "<tr>" +
                "<td>" + HtmlText(companyLine.business_name) + "</td>" +
                "</tr>" +
                "<tr>" +
                "<td>" + HtmlText(companyLine.address) + "</td>" +
                "</tr>" +
                "<tr>" +
                "<td>" + HtmlText(companyLine.colony) + "</td>" +
                "</tr>" +
                "<tr>" +
                "<td>" + HtmlText(companyLine.cp) + " " + HtmlText(companyLine.State.name) + "  " + HtmlText(companyLine.State.name) + "</td>" +
                "</tr>" +
                "</table>" +
                "<table style='width:40%; float: right; border: solid 1px #000;'>" +
                    "<tr style='border-top: 1px solid #000;'>" +
                        "<td style='text-align: left; padding-left: 5px;'> No.de cliente </td>" +
                        "<td style='text-align: right; padding-right: 5px;'> " + HtmlText(company.code) + "</td>" +
                    "</tr >" +
                     "<tr style='border-top: 1px solid #000;' >" +
                        "<td style='text-align: left; padding-left: 5px;'> R.F.C </td>" +
                        "<td style='text-align: right; padding-right: 5px;'></td>" +
                    "</tr>" +
                "</table>" +
                "</div>"));


            //Establecer exepcion de que no esiste el archivo de plantilla
            if (!File.Exists(Path.Combine("Storage", "Templates", "AccountStatus", "AccountSheet_Template.html")))
                throw new FileNotFoundException();

            // Nodes are built detached and assembled bottom-up: rows into the table, the table
            // into a wrapper div, and the div into contentPDF.
            try
            {
                // Wrapper div with a top margin that separates the agreements table from the
                // address block.
                HtmlNode imgHumanly = HtmlNode.CreateNode("" +
                                        "<div style='width: 100%; margin-top:15px;'>" +
                                        "</div>");
                HtmlNode table = HtmlNode.CreateNode("" +
                                        "<table class='table' style='width: 100%; margin-top: 5px;'>" +
                                            "</table>" +
                                            "");
                // Header row; each agreement below adds one centered row under it.
                table.AppendChild(HtmlNode.CreateNode("<thead>" +
                                                                "<tr style='text-align: center;'>" +
                                                                "<th>Número de contrato</th>" +
                                                                "<th>Validez</th>" +
                                                                "<th>Ventas</th>" +
                                                                "<th>Estatus de convenio</th>" +
                                                                "</tr>" +
                                                              "</thead>"));
                //Insertar datos iniciales de compañia y convenios
                foreach (Agreement agreementItem in agreement)
                {
                    // Only a status equal to true prints Activo; every other value prints
                    // Inactivo.
                    table.AppendChild(HtmlNode.CreateNode("<tr style='text-align:center;'>" +
                                                                        "<td>" + HtmlText(agreementItem.contract_number) + "</td>" +
                                                                        "<td>" + HtmlText(agreementItem.validity) + "</td>" +
                                                                        "<td>" + HtmlText(agreementItem.sales_name) + " - " + HtmlText(agreementItem.sales_phone) + "</td>" +
                                                                        "<td>" + (agreementItem.status == true ? "Activo" : "Inactivo") + "</td>" +
                                                                    "</tr>"));
                }
                // The table joins the wrapper only after all rows are in, and the wrapper is then
                // queued after the header blocks.
                imgHumanly.AppendChild(table);
                contentPDF.Add(imgHumanly);

                //procesar archivo
                body.AppendChildren(contentPDF);

                // Salvar html
                string[] directoryTemp = { "Storage", "Temp" };
                string name = "";
                // The name is built from the current local time in whole milliseconds since
                // DateTime's year-1 origin. Ticks are 100-nanosecond units and TicksPerMillisecond
                // is 10,000, so 12,345,678 ticks become 1,234.
                name = "estado_cuenta_" + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond).ToString();
                // The path is Storage/Temp/<name>.html. The directory must already exist for the
                // save to succeed.
                var directory = Path.Combine(directoryTemp.Append(name + ".html").ToArray());
                doc.Save(directory);

                //Ejecutar proceso de creación PDF
                ExecuteMakePdf(name);
                // Runs only after the converter exited with code 0. If ExecuteMakePdf throws, the
                // HTML file stays in Storage/Temp.
                File.Delete(directory);

                // Only the file name is returned; the PDF itself stays in Storage/Temp.
                return name + ".pdf";
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds the full account-statement PDF for a company from agreement details already
        /// computed by the caller. It writes one header block, then for each detail a summary box,
        /// financial information, a transactions table, a payments table and a balance summary. It
        /// returns the generated file name in Storage/Temp.
        /// </summary>
        public async Task<string> Savepdf(List<AgreementDetail>? agreementDetails, int idCompany)
        {

            // Business names and their State are loaded eagerly for the fiscal-data block.
            var company = await _context.Company.Include(c => c.CompanyBusinessName).ThenInclude(c => c.State).Where(c => c.id_company == idCompany).FirstOrDefaultAsync();

            // Precondition: the company exists and has a default business name with a State,
            // because both are read below without checks.
            var businessLine = company.CompanyBusinessName.FirstOrDefault(x => x.is_default == true);

            HtmlNodeCollection contentPDF = new HtmlNodeCollection(null);

            //Carga de documento base html
            var doc = new HtmlDocument();

            // Same template and the same relative path as createExceptionPDF.
            doc.Load(Path.Combine("Storage", "Templates", "AccountStatus", "AccountSheet_Template.html"));

            //Cargar el body del documento
            var body = doc.DocumentNode.SelectSingleNode("//*[contains(@class, 'contenido')]");

            // Placeholder that the logo branches below always replace.
            byte[] images = new byte[1];

            // Same logo rule as createExceptionPDF: the default image when no name is stored, or
            // when the stored file yields no bytes.
            if (company.logo == null)
                images = fromFileUtility.getImage("Storage", "Images", "DefaultLogo", "logoHumanly.png");
            else
            {
                images = fromFileUtility.getImage("Storage", "Images", "Companies", "Logos", company.logo);
                if (images.Length == 0)
                    images = fromFileUtility.getImage("Storage", "Images", "DefaultLogo", "logoHumanly.png");
            }
            // Header with the logo on the left at a fixed 150px width and the title on the right.
            // The trailing line breaks push the next block below the floated divs.
            contentPDF.Add(HtmlNode.CreateNode("<div style='width: 100%;'>" +
                                            "<div style='width: 15%; float: left;'>" +
                                            "<img src='data:image/png;base64," + Convert.ToBase64String(images) + "' width='150px'/>" +
                                            "</div>" +
                                            "<div style='width: 85%; float: right; text-align: center; margin-top: 5px;'>" +
                                            "<h2 style='text-align: center;'>Estado de cuenta</h2>" +
                                            "</div>" +
                                            "</br></br></br></br>" +
                                            "</div>"));

            // Fiscal block from the default business name (name, RFC, address with colony, postal
            // code and state), beside the client number taken from company.code.
            contentPDF.Add(HtmlNode.CreateNode("<div style='display: flex; width: 100%; margin-top: 55px;'>" +
                                            "<table style='width: 60%; float: left;'>" +
                                            "<tr style='background-color: #483D8B; color: #fff; border-radius: 15px;'>" +
                                            "<td style='padding: 8px;'>DATOS FISCALES DEL CLIENTE</td>" +
                                            "</tr>" +
                                            "<tr>" +
                                            "<td style='padding: 8px;'>" + HtmlText(businessLine.business_name) + "</td>" +
                                            "</tr>" +
                                            "<tr>" +
                                            "<td style='padding: 8px;'>" + HtmlText(businessLine.rfc) + "</td>" +
                                            "</tr>" +
                                            "<tr >" +
                                            "<td style='padding: 8px;'>" + HtmlText(businessLine.address) + "  " + HtmlText(businessLine.colony) + "</td>" +
                                            "</tr>" +
                                            "<tr >" +
                                            "<td style='padding: 8px;'>CP: " + HtmlText(businessLine.cp) + " " + HtmlText(businessLine.State.name) + " " + HtmlText(businessLine.State.name) + "</td>" +
                                            "</tr>" +
                                            "</table>" +
                                            "<div style='width:39%; float:right;'>" +
                                            "<table style='width: 100%;'>" +
                                            "<tr>" +
                                            "<td style='background-color: #483D8B; color: #fff; text-align: center; padding: 8px;'>No. de cliente</td>" +
                                            "</tr>" +
                                            "<tr>" +
                                            "<td style='text-align: right; padding: 8px;'><b>" + HtmlText(company.code) + "</b></td>" +
                                            "</tr>" +
                                            "</table>" +
                                            "</br>" +
                                            "</div>" +
                                            "</div>"));

            //Establecer exepcion de que no esiste el archivo de plantilla
            if (!File.Exists(Path.Combine("Storage", "Templates", "AccountStatus", "AccountSheet_Template.html")))
                throw new FileNotFoundException();

            // Any failure while building the nodes or converting the file reaches the caller
            // unchanged.
            try
            {

                // agreementDetails must not be null; an empty list yields a PDF with only the two
                // header blocks. Each detail renders its own set of sections, and its totals
                // restart at zero because they are declared inside this loop.
                foreach (AgreementDetail item in agreementDetails)
                {
                    var abbreviationExam = await _context.CommercialLine.Where(b => b.id_commercial_line == item.id_commercial_line).FirstOrDefaultAsync();

                    // Summary box. When item.to is "En curso", the period is still open and both
                    // the cut-off and payment dates print "-". Any other value prints as the
                    // cut-off date, with payment due "Inmediatamente". The suggested payment is
                    // item.used. The block after this shows available credit as limit minus used,
                    // so 1000 and 250 give 750. Decimals are concatenated with current-culture
                    // formatting.
                    contentPDF.Add(HtmlNode.CreateNode("<div style='width: 100%;'>" +
                                                        "<table style='width: 39%; float: right;'>" +
                                                        "<tr>" +
                                                        "<td style='background-color: #483D8B; color: #fff; text-align: center; padding: 8px;'>No. convenio</td>" +
                                                        "<td style='background-color: #483D8B; color: #fff; text-align: right; padding: 8px;'>" + HtmlText(item.contract_number) + "</td>" +
                                                        "</tr>" +
                                                        "<tr>" +
                                                        "<td style='text-align: center; padding: 8px;'>Fecha de corte</td>" +
                                                        "<td style='text-align: right; padding: 8px;'>" + (item.to == "En curso" ? "-" : HtmlText(item.to)) + "</td>" +
                                                        "</tr>" +
                                                        "<tr>" +
                                                        "<td style='background-color: #483D8B; color: #fff; text-align: center; padding: 8px;'>Fecha de pago</td>" +
                                                        "<td style='background-color: #483D8B; color: #fff; text-align: right; padding: 8px;'>" + (item.to == "En curso" ? "-" : "Inmediatamente") + "</td>" +
                                                        "</tr>" +
                                                        "<tr>" +
                                                        "<td style='text-align: center; padding: 8px;'>Pago sugerido</td>" +
                                                        "<td style='text-align: right; padding: 8px;'><b>$ "+item.used+"</b></td>" +
                                                        "</tr>" +
                                                        "</table>" +
                                                        "</br></br></br></br></br></br></br></br></br></br></br></br></div>"));

                    //Información Financiera
                    contentPDF.Add(HtmlNode.CreateNode("<div style='display: flex; width: 100%; margin-top: 55px;'>" +
                                                        "<table style='width: 100%;'>" +
                                                        "<tr>" +
                                                        "<td style='background-color: #483D8B; color: #fff; text-align: center; padding: 8px;'>Información financiera</td>" +
                                                        "</tr>" +
                                                        "</table>" +
                                                        "</br>" +
                                                        "<table style='width:49%; float:left; border-bottom: 1px solid #483D8B; '>" +
                                                        "<tr>" +
                                                        "<td>Limite de crédito</td>" +
                                                        "<td style='text-align: right;'><b>$ "+item.limit+"</b></td>" +
                                                        "</tr>" +
                                                        "<tr>" +
                                                        "<td>Crédito ocupado</td>" +
                                                        "<td style='text-align: right;'><b>$ " + item.used+"</b></td>" +
                                                        "</tr>" +
                                                        "<tr>" +
                                                        "<td>Crédito disponible</td>" +
                                                        "<td style='text-align: right;'><b>$ "+(item.limit-item.used)+"</b></td>" +
                                                        "</tr>" +
                                                        "</table>" +
                                                        "<table style='width:49%; float: right; border-bottom: 1px solid #483D8B;'>" +
                                                        "<tr>" +
                                                        "<td>Número de periodo</td>" +
                                                        "<td style='text-align: right;'><b>" + HtmlText(item.cont_periods)+"</b></td>" +
                                                        "</tr>" +
                                                        "<tr>" +
                                                        "<td>Método de pago</td>" +
                                                        "<td style='text-align: right;'><b>"+HtmlText(item.name_pay_method)+"</b></td>" +
                                                        "</tr>" +
                                                        "<tr>" +
                                                        "<td>Fecha apartir de</td>" +
                                                        "<td style='text-align: right;'><b>"+HtmlText(item.from)+"</b></td>" +
                                                        "</tr>" +
                                                        "</table>" +
                                                        "</br></br></br></br></br></br>" +
                                                        "</div>"));

                    //Información de movimeintos realizados
                    contentPDF.Add(HtmlNode.CreateNode("<div style='display: flex; width: 100%;'>" +
                                                        "<table style='width: 100%;'>" +
                                                        "<tr>" +
                                                        "<td style='background-color: #483D8B; color: #fff; text-align: center; padding: 8px;'>Detalle de movimientos realizados</td>" +
                                                        "</tr>" +
                                                        "</table>" +
                                                        "</br>" +
                                                        "</div>"));

                    // Per-detail accumulators for the balance summary: purchases, discounts, and
                    // payments plus refunds. Abono credits go into totalpaymentAgreement instead.
                    var totalBuy = 0.0M;
                    var totalDiscount = 0.0M;
                    var totalPayment = 0.0M;
                    var totalpaymentAgreement = 0.0M;



                    // The transactions table is emitted only when there is at least one
                    // transaction; the section heading above it appears either way.
                    if (item.listTransactions.Count >= 1)
                    {
                        // Wrapper div that carries the transactions table into contentPDF.
                        HtmlNode tableAgreement = HtmlNode.CreateNode("" +
                                        "<div style='width: 100%;'></div>");
                        HtmlNode table = HtmlNode.CreateNode("" +
                                            "<table class='table' style='width: 100%; margin-top: 5px;'>" +
                                                "</table>" +
                                                "");
                        // Column order Fecha, Concepto, Cargos, Abonos; each row below leaves "$
                        // -" in the column it does not use.
                        table.AppendChild(HtmlNode.CreateNode("<thead>" +
                                                                    "<tr style='background-color: #483D8B; color: #fff; text-align: center; padding: 8px;'>" +
                                                                    "<th>Fecha</th>" +
                                                                    "<th>Concepto</th>" +
                                                                    "<th>Cargos</th>" +
                                                                    "<th>Abonos</th>" +
                                                                    "</tr>" +
                                                                "</thead>"));
                        //Añadir filas dinamicas
                        foreach (var transactionAgreement in item.listTransactions)
                        {
                            // Abono with movement ingreso is printed under Abonos and added to
                            // totalpaymentAgreement, not to totalPayment, so the Saldo total below
                            // does not include it.
                            if (transactionAgreement.type == "Abono" && transactionAgreement.movement == "ingreso")
                            {
                                totalpaymentAgreement += transactionAgreement.amount;
                                table.AppendChild(HtmlNode.CreateNode("<tr>" +
                                                                        "<td>" + HtmlText(transactionAgreement.date) + "</td>" +
                                                                        "<td>" + HtmlText(transactionAgreement.name_concept) + "</td>" +
                                                                        "<td>$ -</td>" +
                                                                        "<td>$ "+transactionAgreement.amount+"</td>" +
                                                                        "</tr>"));
                            }
                            else if (transactionAgreement.movement == "egreso" && (transactionAgreement.type == "Examen" || transactionAgreement.type == "Perfil"))
                            {
                                // Exam or profile purchase. The sign is dropped both for totalBuy
                                // and for the Cargos cell, so an amount of -120.50 adds 120.50 and
                                // prints as 120.50.
                                totalBuy += transactionAgreement.amount < 0 ? transactionAgreement.amount * -1 : transactionAgreement.amount;
                                table.AppendChild(HtmlNode.CreateNode("<tr>" +
                                                                        "<td>" + HtmlText(transactionAgreement.date) + "</td>" +
                                                                        "<td>" + HtmlText(transactionAgreement.name_concept) + "</td>" +
                                                                        "<td>$ " + (transactionAgreement.amount < 0 ? transactionAgreement.amount * -1 :  transactionAgreement.amount) + "</td>" +
                                                                        "<td>$ -</td>" +
                                                                        "</tr>"));
                            }
                            else if (transactionAgreement.type == "Descuento" && transactionAgreement.movement == "ingreso")
                            {
                                // Discount. Its amount is printed in the Cargos column and added
                                // to totalDiscount, which the summary subtracts.
                                totalDiscount += transactionAgreement.amount;
                                table.AppendChild(HtmlNode.CreateNode("<tr>" +
                                                                        "<td>" + HtmlText(transactionAgreement.date) + "</td>" +
                                                                        "<td>" + HtmlText(transactionAgreement.name_concept) + "</td>" +
                                                                        "<td>$ " + transactionAgreement.amount + "</td>" +
                                                                        "<td>$ -</td>" +
                                                                        "</tr>"));
                            }
                            else if (transactionAgreement.type == "Devolución" && transactionAgreement.movement == "ingreso")
                            {
                                // Refund. It is printed under Abonos and added to totalPayment,
                                // together with the payments in the next table.
                                totalPayment += transactionAgreement.amount;
                                table.AppendChild(HtmlNode.CreateNode("<tr>" +
                                                                        "<td>" + HtmlText(transactionAgreement.date) + "</td>" +
                                                                        "<td>" + HtmlText(transactionAgreement.name_concept) + "</td>" +
                                                                        "<td>$ -</td>" +
                                                                        "<td>$ "+transactionAgreement.amount+"</td>" +
                                                                        "</tr>"));
                            }
                            else if (transactionAgreement.type == "Crédito" && transactionAgreement.movement == "ingreso")
                            {
                                // Credit entries are listed under Abonos, but no total counts
                                // them. Any type and movement pair not matched by these branches
                                // gets no row at all.
                                table.AppendChild(HtmlNode.CreateNode("<tr>" +
                                                                        "<td>" + HtmlText(transactionAgreement.date) + "</td>" +
                                                                        "<td>" + HtmlText(transactionAgreement.name_concept) + "</td>" +
                                                                        "<td>$ -</td>" +
                                                                        "<td>$ "+transactionAgreement.amount+"</td>" +
                                                                        "</tr>"));
                            }
                        }
                        tableAgreement.AppendChild(table);
                        contentPDF.Add(tableAgreement);
                    }

                    //Detalle de pagos
                    contentPDF.Add(HtmlNode.CreateNode("<div style='display: flex; width: 100%;'>" +
                                                        "</br></br></br>" +
                                                        "<table style='width: 100%;'>" +
                                                        "<tr>" +
                                                        "<td style='background-color: #483D8B; color: #fff; text-align: center; padding: 8px;'>Detalle de pagos realizados</td>" +
                                                        "</tr>" +
                                                        "</table>" +
                                                        "</br>" +
                                                        "</div>"));


                    // The payments table follows the same pattern: it appears only when there is
                    // at least one payment period.
                    if (item.listPaymentPeriods.Count >= 1)
                    {
                        HtmlNode tablePayments = HtmlNode.CreateNode("" +
                                        "<div style='width: 100%;'></div>");
                        HtmlNode table = HtmlNode.CreateNode("" +
                                            "<table class='table' style='width: 100%; margin-top: 5px;'>" +
                                                "</table>" +
                                                "");
                        table.AppendChild(HtmlNode.CreateNode("<thead>" +
                                                                    "<tr style='background-color: #483D8B; color: #fff; text-align: center; padding: 8px;'>" +
                                                                    "<th>Fecha</th>" +
                                                                    "<th>Movimiento</th>" +
                                                                    "<th>Concepto</th>" +
                                                                    "<th>Abonos</th>" +
                                                                    "</tr>" +
                                                                "</thead>"));
                        //Añadir filas dinamicas
                        foreach (var transactionPayment in item.listPaymentPeriods)
                        {
                            // Payments accumulate into the same total as refunds, so the "Pagos y
                            // devoluciones" line is their combined sum.
                            totalPayment += transactionPayment.amount;
                            // The concept cell repeats the payment's date and adds its time.
                            table.AppendChild(HtmlNode.CreateNode("<tr style='text-align: center'>" +
                                                                    "<td>" + HtmlText(transactionPayment.date) + "</td>" +
                                                                    "<td>Pago registrado</td>" +
                                                                    "<td>Aplicación de pago</br>" + HtmlText(transactionPayment.date) + " " + HtmlText(transactionPayment.time) + "</td>" +
                                                                    "<td>$ "+transactionPayment.amount+"</td>" +
                                                                    "</tr>"));
                        }
                        tablePayments.AppendChild(table);
                        contentPDF.Add(tablePayments);

                    }

                    // Balance summary. "Saldo anterior" prints item.limit, and the total is
                    // purchases minus discounts minus payments and refunds. For example, purchases
                    // 500, a discount of 50, payments of 100 and a refund of 20 give 500 - 50 -
                    // 120 = 330. The limit is printed but takes no part in that arithmetic.
                    contentPDF.Add(HtmlNode.CreateNode("<div style='display: flex; width: 100%; margin-top: 55px;'>" +
                                                        "<table style='width: 50%;'>" +
                                                        "<thad><tr  style='background-color: #483D8B; color: #fff; border-radius: 15px;'>" +
                                                        "<td colspan='2' style='padding: 8px;'>Resumen de saldos</td>" +
                                                        "</tr></thead>" +
                                                        "<tbody><tr>" +
                                                        "<td style='text-align: left;'><b>Saldo anterior</b></td>" +
                                                        "<td style='text-align: right;'>"+item.limit+"</td>" +
                                                        "</tr>" +
                                                        "<tr>" +
                                                        "<td style='text-align: left;'>+ Compras</td>" +
                                                        "<td style='text-align: right;'>$ "+ totalBuy +"</td>" +
                                                        "</tr>" +
                                                        "<td>- Descuentos</td>" +
                                                        "<td style='text-align: right;'>$ "+ totalDiscount + "</td>" +
                                                        "</tr>"+
                                                        "<tr>" +
                                                        "<td style='text-align: left;'>- Pagos y devoluciones</td>" +
                                                        "<td style='text-align: right;'>$ "+ totalPayment + "</td>" +
                                                        "</tr></tbody>" +
                                                        "<tfoot><tr>" +
                                                        "<td style='text-align: left;'><b>Saldo total: </b></td>" +
                                                        "<td style='text-align: right;'>$ "+(totalBuy - totalDiscount - totalPayment)+"</td>" +
                                                        "</tr></tfoot>" +
                                                        "</table>" +
                                                        "</div>"));

                }

                //procesar archivo
                body.AppendChildren(contentPDF);

                // Salvar html
                string[] directoryTemp = { "Storage", "Temp" };
                string name = "";
                // Uses the same millisecond-based naming scheme as createExceptionPDF.
                name = "estado_cuenta_" + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond).ToString();
                var directory = Path.Combine(directoryTemp.Append(name + ".html").ToArray());
                // Saved into Storage/Temp, where ExecuteMakePdf expects the input file.
                doc.Save(directory);

                //Ejecutar proceso de creación PDF
                ExecuteMakePdf(name);
                // Deleted only after a successful conversion; on an exception the HTML file
                // remains.
                File.Delete(directory);

                return name + ".pdf";
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace.
                throw;
            }

        }

        /// <summary>
        /// Runs the executable configured under Externals:wkhtmltopdf on
        /// Storage/Temp/&lt;name&gt;.html, writing &lt;name&gt;.pdf next to it. It blocks the
        /// calling thread while the process runs.
        /// </summary>
        private void ExecuteMakePdf(string name)
        {
            ProcessStartInfo procStartInfo = new ProcessStartInfo(_config["Externals:wkhtmltopdf"]);
            // With UseShellExecute false, the executable is started directly and WorkingDirectory
            // becomes the child's working directory.
            procStartInfo.UseShellExecute = false;
            // The arguments are bare file names, so the working directory must be Storage/Temp,
            // made absolute from the current directory.
            procStartInfo.WorkingDirectory = Path.GetFullPath(Path.Combine("Storage", "Temp"));
            // Input first, then output. The generated names contain no spaces, so no quoting is
            // needed.
            procStartInfo.Arguments = name + ".html " + name + ".pdf";

            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(procStartInfo))
            {
                // Waits at most 99,999 ms, about 100 seconds.
                process.WaitForExit(99999);

                // Any non-zero exit code becomes a general Exception with the message "Fallo PDF",
                // which the PDF builders pass on to their callers.
                if (process.ExitCode != 0)
                    throw new Exception("Fallo PDF");
            }
        }

        /// <summary>
        /// async void means the caller cannot await this method; a send failure is caught and
        /// traced here, so it never escapes to the thread pool.
        /// </summary>
        private async void SendEmailStatement(string namePdf, int idCompany, string name_company)
        {
            // Email body nodes: a greeting with the HTML-escaped company name, then a line saying
            // the account statement was requested.
            HtmlNodeCollection contentMessagge = new HtmlNodeCollection(null);

            contentMessagge.Add(HtmlNode.CreateNode("<div style='width: 100%; text-align=center;'>" +
                                            "<h2>Bienvenido " + HtmlText(name_company) + "</h2>" +
                                            "</div>" +
                                            ""));

            contentMessagge.Add(HtmlNode.CreateNode("<div style='margin-top:10px; width:100%; '>" +
                                               "<h1>Ha solicitado el envío de su estado de cuenta</h1>" +
                                               "</div>"));

            try
            {
                // Passes the PDF file name, a fixed subject and the email template name to the
                // email service; how the attachment and template are located is up to that
                // service.
                await _emailService.SendEmailReport(null, "statements@mail.example", "Solicitud de estado de cuenta", contentMessagge, namePdf, "Email_Template.html");
            }
            catch (Exception e)
            {
                // Writes the full exception text through System.Diagnostics.Trace. Nothing reaches
                // DetailStaments, which has already returned.
                Trace.TraceError(e.ToString());
            }

        }

        /// <summary>
        /// The billable tests of the company's orders, as InvoiceService bills them: loose exams (no
        /// id_work_order_profile) and profiles, not canceled, of orders not in status 20; with an
        /// agreement, only orders with a transaction of it; from/to (null or "" = not given) bound the
        /// order's day. With id_exam or id_profile, only the tests of that exam or profile.
        /// </summary>
        private (IQueryable<WorkOrderExam> exams, IQueryable<WorkOrderProfile> profiles) BillableTests(int id_company, int? id_agreement, string? from, string? to, int? id_exam, int? id_profile)
        {
            // Starts from the company's orders outside the canceled status. The query is only
            // composed here; it runs when the caller counts or sums.
            var orders = _context.WorkOrder.Where(x => x.id_company == id_company && x.id_estatus_order != (int)EnumStatusWorkOrder.cancelado);
            if (id_agreement != null)
                orders = orders.Where(x => _context.AgreementTransaction.Any(t => t.id_agreement == id_agreement && t.id_work_order == x.id_work_order));
            if (!string.IsNullOrEmpty(from))
            {
                // Parsed once, outside the lambda, so EF Core sends it as a parameter. .Date on
                // both sides makes each bound a whole day, inclusive.
                DateTime fromDate = DateTime.Parse(from).Date;
                orders = orders.Where(x => x.created_at.Date >= fromDate);
            }
            if (!string.IsNullOrEmpty(to))
            {
                DateTime toDate = DateTime.Parse(to).Date;
                orders = orders.Where(x => x.created_at.Date <= toDate);
            }
            // Kept as an IQueryable, so Contains below becomes a subquery instead of loading ids
            // into memory.
            var ids = orders.Select(x => x.id_work_order);
            // Loose exams only, so an exam bought inside a profile is represented by its profile
            // row and is not counted twice.
            var exams = _context.WorkOrderExam.Where(x => ids.Contains(x.id_work_order) && x.id_work_order_profile == null && !x.is_canceled);
            var profiles = _context.WorkOrderProfile.Where(x => ids.Contains(x.id_work_order) && !x.is_canceled);
            // Both filters are applied as soon as either id is given. The id left null is still
            // compared, so that kind of test is narrowed too rather than left unfiltered.
            if (id_exam != null || id_profile != null)
            {
                exams = exams.Where(x => x.id_exam == id_exam);
                profiles = profiles.Where(x => x.id_profile == id_profile);
            }
            return (exams, profiles);
        }

        /// <summary>
        /// series holds the percentage (2 decimals) of the billable tests invoiced, then of those not
        /// invoiced; both 0 when there is none.
        /// </summary>
        public async Task<ExamPercentageInvoiceViewModel> GetTestPercentageExamInvoice(int id_company, int? id_agreement = null, string? from = null, string? to = null, int? id_exam = null, int? id_profile =null)
        {
            // Four separate database queries follow: totals and invoiced counts for exams and for
            // profiles, each re-running the composed filters.
            var (exams, profiles) = BillableTests(id_company, id_agreement, from, to, id_exam, id_profile);
            int total = await exams.CountAsync() + await profiles.CountAsync();
            int invoiced = await exams.CountAsync(x => x.is_invoiced) + await profiles.CountAsync(x => x.is_invoiced);
            List<decimal> series = new List<decimal>();
            // Math.Round uses banker's rounding by default. For example, 3 invoiced out of 7 gives
            // 300/7 = 42.857..., which rounds to 42.86.
            series.Add(total == 0 ? 0 : Math.Round(invoiced * 100m / total, 2));
            // Computed from the counts rather than as 100 minus the first entry; with 3 of 7
            // invoiced, 400/7 = 57.142... rounds to 57.14.
            series.Add(total == 0 ? 0 : Math.Round((total - invoiced) * 100m / total, 2));

            // labels line up index by index with series: invoiced first, then not invoiced.
            List<string> labels = new List<string>();
            labels.Add("Exámenes/Perfiles Facturados");
            labels.Add("Exámenes/Perfiles S/Facturar");

            return new ExamPercentageInvoiceViewModel()
            {
                series = series,
                labels = labels
            };
        }

        /// <summary>
        /// series holds the summed prices of the billable tests invoiced, then of those not invoiced:
        /// an exam's list price (Price), a profile's (ProfilePrice), as the invoice lines take them.
        /// </summary>
        public async Task<ExamPercentageInvoiceViewModel> GetTestSumPrice(int id_company, int? id_agreement = null, string? from = null, string? to = null, int? id_exam = null, int? id_profile = null)
        {
            // Uses the same billable-test filters as the percentage chart, so both charts describe
            // the same set of tests.
            var (exams, profiles) = BillableTests(id_company, id_agreement, from, to, id_exam, id_profile);
            List<decimal> series = new List<decimal>();
            // Iterates true then false, so series[0] is the invoiced sum and series[1] the
            // uninvoiced sum, matching the label order. Summing as decimal? and applying ?? 0
            // turns a null sum into zero. Example: two uninvoiced exams priced 150 and 200 plus
            // one uninvoiced profile at 400 give series[1] = 750.
            foreach (bool invoiced in new[] { true, false })
                series.Add((await exams.Where(x => x.is_invoiced == invoiced).SumAsync(x => (decimal?)x.Price.price) ?? 0)
                    + (await profiles.Where(x => x.is_invoiced == invoiced).SumAsync(x => (decimal?)x.ProfilePrice.price) ?? 0));

            // Labels follow the same invoiced-then-uninvoiced order as series.
            List<string> labels = new List<string>();
            labels.Add("Exámenes/Perfiles Total Facturados");
            labels.Add("Exámenes/Perfiles Total S/Facturar");

            return new ExamPercentageInvoiceViewModel()
            {
                series = series,
                labels = labels
            };
        }
    }
}
