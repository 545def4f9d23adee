/*
 * Builds a report of work orders whose analytes are unvalidated or have no result, starting from
 * an HTML template and ending with a call that produces a PDF. The main method adds, for each
 * order, a patient and branch block and a table of tests and analytes inside the template's
 * 'contenido' element. It saves that body under Storage/Temp, then creates separate header and
 * footer HTML files there and passes all three base names to ExecutePdfByHeaderFooter. Text from
 * the model and the database is HTML-encoded by EncodeReportText before it is inserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Kernel.Data;
using Path = System.IO.Path;
using HtmlAgilityPack;
using Kernel.Domain.DTO.Configuration.WorkOrder;

namespace Kernel.Domain.Utilities;

public partial class ICreatePdfUtility
{
    /// <summary>
    /// Creates a PDF report of work order validations using the provided template and returns the file name.
    /// </summary>
    public async Task<string> CreateWorkOrderNimNotValidations(List<ListNimNotValidation> model, DbContextKernel _context, IConfiguration _config)
    {
        HtmlDocument doc = new HtmlDocument();
        doc.Load(System.IO.Path.Combine("Storage", "Templates", "WorkOrderReports", "WorkOrderNim.html"));
        var content = new HtmlNodeCollection(null);
        // The template must contain an element whose class includes 'contenido'; otherwise this is
        // null and AppendChildren below throws.
        var contentNode = doc.DocumentNode.SelectSingleNode("//*[contains(@class, 'contenido')]");
        foreach (var item in model)
        {
            // One query per model item, run one after another; the order must exist with patient,
            // gender and branch loaded, because the block below dereferences them.
            var workOrder = await _context.WorkOrder
                .Include(w => w.patient)
                .ThenInclude(w => w.Gender)
                    .Include(w => w.branch)
                    .Include(w => w.company)
                .Where(w => w.id_work_order == item.id_work_order)
                .FirstOrDefaultAsync();

            // Fecha de ingreso comes from the model item, not the database record; the time part
            // follows the current culture's short time format.
            content.Add(HtmlNode.CreateNode($"<div style='width: 100%; margin-top: 20px;'><div style='width: 45%; padding: 5px; float: left;'><div class='table-responsive'><table class='table'><tbody><tr><td><b>NIM :</b> {EncodeReportText(item.nim)}</td></tr><tr><td><b>Paciente :</b> {EncodeReportText(workOrder.patient.name)} {EncodeReportText(workOrder.patient.paternal_surname)} {EncodeReportText(workOrder.patient.maternal_surname)}</td></tr><tr><td><b>Sexo :</b> {EncodeReportText(workOrder.patient.Gender.name)}</td></tr></tbody></table></div></div><div style='width: 45%; padding: 5px; float: right;'><div class='table-responsive'><table class='table'><tbody><tr><td><b>Fecha de ingreso :</b> {item.created_at.ToString("dd/MM/yyyy")} {item.created_at.ToShortTimeString()}</td></tr><tr><td><b>Sucursal :</b> {EncodeReportText(workOrder.branch.name)}</td></tr></tbody></table></div></div></div>"));

            HtmlNode bodyOrder = HtmlNode.CreateNode("<div style='width: 100%; border-bottom: 2px solid #000; padding-bottom: 25px;' class='table-responsive'></div>");
            HtmlNode tableNode = HtmlNode.CreateNode("<table class='table table-size'></table>");
            tableNode.AppendChild(HtmlNode.CreateNode("<thead><tr style='background-color: #483D8B; color: #fff; text-align: center; padding: 8px;'><th>Código</th><th>Examen</th><th>Código analito</th><th>Analito</th><th>Estatus</th></tr></thead>"));

            foreach (var test in item.ListTestNotValidations)
            {
                // A test with exactly one analyte fills all five columns in a single row; any
                // other count, including zero, takes the rowspan branch.
                if (test.ListAnalitesNotValidations.Count == 1)
                {
                    tableNode.AppendChild(HtmlNode.CreateNode($"<tr style='text-align: center; padding: 3px;'><td>{EncodeReportText(test.code)}</td><td>{EncodeReportText(test.name)}</td><td>{EncodeReportText(test.ListAnalitesNotValidations[0].code)}</td><td>{EncodeReportText(test.ListAnalitesNotValidations[0].name)}</td><td>{EncodeReportText(test.ListAnalitesNotValidations[0].status)}</td></tr>"));
                }
                else
                {
                    // The code and name cells span the analyte rows plus this row itself: for 3
                    // analytes the rowspan is 4, this row followed by three three-cell rows.
                    tableNode.AppendChild(HtmlNode.CreateNode($"<tr style='text-align: center; padding: 3px;'><td rowspan='{test.ListAnalitesNotValidations.Count + 1}'>{EncodeReportText(test.code)}</td><td rowspan='{test.ListAnalitesNotValidations.Count + 1}'>{EncodeReportText(test.name)}</td></tr>"));
                    foreach (var analyte in test.ListAnalitesNotValidations)
                    {
                        tableNode.AppendChild(HtmlNode.CreateNode($"<tr style='text-align: center; padding: 3px;'><td>{EncodeReportText(analyte.code)}</td><td>{EncodeReportText(analyte.name)}</td><td>{EncodeReportText(analyte.status)}</td></tr>"));
                    }
                }
            }
            bodyOrder.AppendChild(tableNode);
            content.Add(bodyOrder);
        }
        contentNode.AppendChildren(content);
        var pathFile = new[] { "Storage", "Temp" };
        // Milliseconds since year 1 serve as a unique suffix; two reports started in the same
        // millisecond would get the same file name.
        var nameFileReport = $"analytes_notvalidation_{DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond}";
        var fileReport = pathFile.ToList();
        fileReport.Add(nameFileReport + ".html");
        var pathDocument = System.IO.Path.Combine(fileReport.ToArray());
        // Saving to disk lets the PDF step read the body by its base name.
        doc.Save(pathDocument);

        // Header and footer each get their own timestamped file; the distinct prefixes keep them
        // from colliding with the body name.
        var name_header = await MakeHeaderWorkOrderNimNotValidation();
        var name_footer = await MakeFooterWorkOrderNimNotValidation();

        // All three arguments are base names without the .html extension.
        ExecutePdfByHeaderFooter(name_header, nameFileReport, name_footer, _config);

        // The returned name assumes the PDF is written under the same base name as the HTML body.
        return nameFileReport + ".pdf";
    }

    /// <summary>
    /// A null value becomes null after encoding, which interpolation renders as empty text.
    /// </summary>
    private static string EncodeReportText(object value)
    {
        return System.Net.WebUtility.HtmlEncode(value?.ToString());
    }
    /// <summary>
    /// Creates an HTML header used for PDF reports of work order not-validated analytes and returns its file reference.
    /// </summary>
 public async Task<string> MakeHeaderWorkOrderNimNotValidation()
    {
        HtmlDocument doc = new HtmlDocument();
        doc.Load(Path.Combine("Storage", "Templates", "WorkOrderReports", "Header.html"));
        var content = new HtmlNodeCollection(null);
        // The title block goes into the header template's 'datosDocumento' element, which must
        // exist for AppendChildren to succeed.
        var contentNode = doc.DocumentNode.SelectSingleNode("//*[contains(@class, 'datosDocumento')]");
        content.Add(HtmlNode.CreateNode($"<div style='text-align: center;'><h2>REPORTE DE ORDENES DE TRABAJO</h2><h3>ANALITOS SIN VALIDAR / SIN RESULTADO</h3></div>"));
        contentNode.AppendChildren(content);
        var pathFile = new[] { "Storage", "Temp" };
        // Returns the base name only; the caller adds no extension before passing it on.
        var nameFileReport = $"analytes_notvalidation_header_{DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond}";
        var fileReport = pathFile.ToList();
        fileReport.Add(nameFileReport + ".html");
        var pathDocument = Path.Combine(fileReport.ToArray());
        doc.Save(pathDocument);
        return nameFileReport;
    }
    /// <summary>
    /// Creates an HTML footer file for work order analyte reports and returns its identifier.
    /// </summary>
    public async Task<string> MakeFooterWorkOrderNimNotValidation()
    {
        HtmlDocument doc = new HtmlDocument();
        // The footer template is copied unchanged into a new timestamped file.
        doc.Load(Path.Combine("Storage", "Templates", "WorkOrderReports", "Footer.html"));
        var pathFile = new[] { "Storage", "Temp" };
        var nameFileReport = $"analytes_notvalidation_footer_{DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond}";
        var fileReport = pathFile.ToList();
        fileReport.Add(nameFileReport + ".html");
        var pathDocument = Path.Combine(fileReport.ToArray());
        doc.Save(pathDocument);
        return nameFileReport;
    }
}
