using Kernel.Entities.Configuration.CfdiCatalogs;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Folio, rounding and file helpers that the other InvoiceService pieces call.
    /// </summary>
    public partial class InvoiceService
    {
        /// <summary>
        /// The branch's series setup for a document type ("I", "P", "E", matched on the type's
        /// code); a default setup is preferred. Null when the branch has none.
        /// </summary>
        private async Task<InvoiceSettings?> GetFolioSerieByTypeInvoice(int id_branch, string type_document)
        {
            return await _context.InvoiceSettings
                .Where(x => x.id_branch == id_branch && x.TypeDocument!.code == type_document)
                .OrderByDescending(x => x.is_default)
                .ThenBy(x => x.id_invoice_settings)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// The next folio of a series setup: one past the highest folio its invoices hold, or the
        /// setup's initial folio while it has none. Null when the setup does not exist.
        /// </summary>
        private async Task<string?> GetFolio(int? id_invoice_settings)
        {
            var settings = await _context.InvoiceSettings.FirstOrDefaultAsync(x => x.id_invoice_settings == id_invoice_settings);
            if (settings == null)
                return null;

            var folios = await _context.Invoice.Where(x => x.id_invoice_settings == id_invoice_settings && x.folio != null)
                .Select(x => x.folio!).ToListAsync();
            var used = folios.Select(x => int.TryParse(x, out var number) ? number : (int?)null).Where(x => x != null).ToList();

            return (used.Count == 0 ? settings.initial_folio : (int)used.Max()! + 1).ToString();
        }

        /// <summary>
        /// Cuts a number to the given decimals without rounding: 12.3456 with 2 gives 12.34.
        /// </summary>
        private decimal truncate_number(double number, int decimals)
        {
            decimal factor = (decimal)Math.Pow(10, decimals);
            return Math.Truncate((decimal)number * factor) / factor;
        }

        /// <summary>
        /// The text with its line breaks (CR, LF, Unicode line and paragraph separators) removed.
        /// </summary>
        private static string RemoveLineEndings(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value.Replace("\r\n", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty)
                .Replace("\u2028", string.Empty).Replace("\u2029", string.Empty);
        }

        /// <summary>
        /// The stamped XML on one line, as it is stored.
        /// </summary>
        private static string RemoveLinesXml(string data) => RemoveLineEndings(data);

        /// <summary>
        /// Writes the stamped XML under Storage/Invoices and returns the new file name, named like
        /// the PDFs (current tick count divided by 10000) with the .xml extension.
        /// </summary>
        /// <summary>
        /// Writes the stamped PDF under Storage/Invoices, named by the invoice's UUID (and the suffix, if any);
        /// answers the file name.
        /// </summary>
        private async Task<string> SaveInvoicePDF(string pdfBase64, string UUID, string suffix)
        {
            var fileName = UUID + suffix + ".pdf";
            await File.WriteAllBytesAsync(Path.Combine("Storage", "Invoices", fileName), Convert.FromBase64String(pdfBase64));
            return fileName;
        }

        private string SaveXmlInvoice(string result_xml)
        {
            var fileName = (DateTime.Now.Ticks / 10000).ToString() + ".xml";
            File.WriteAllText(Path.Combine("Storage", "Invoices", fileName), result_xml);
            return fileName;
        }
    }
}
