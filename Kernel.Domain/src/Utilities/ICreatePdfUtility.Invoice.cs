/*
 * Renders an invoice model as a letter-size PDF under Storage/Invoices and returns the generated
 * file name. MakeInvoice opens an iText document and attaches a page event built from the
 * configuration, the model and a logo path. It then fills a seven-column detail table whose rows
 * depend on the model's visualization mode: one row set per concept, a single summary row, or
 * concepts merged by exam or profile id. While walking the concepts it sums subtotal, discount,
 * transferred tax and retention, and those sums feed both the summary row and a closing totals
 * table. The document is closed before returning, so the file on disk is complete when the name
 * comes back.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Kernel.Domain.DTO.Configuration.PreInvoice;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Kernel.Domain.Utilities
{
    /// <summary>
    /// Clase de lógica de negocio para el manejo de PDFs
    /// </summary>
    public partial class ICreatePdfUtility
    {
        /// <summary>
        /// Método para generar un archivo PDF a partir de la información de la factura
        /// </summary>
        public string MakeInvoice(InvoiceHeaderViewModel model, IConfiguration _config)
        {
            string FichierPdf = @"";
            // ruta absoluta del PDF
            string[] elements;
            // These segments are relative, so Path.GetFullPath below resolves them against the
            // process's current working directory, not the assembly location.
            elements = new string[] { "Storage", "Invoices" };

            // The base name is serie, a hyphen, folio, an underscore and the current time as whole
            // milliseconds counted from DateTime ticks. For example, serie "A" and folio "15" give
            // "A-15_" followed by that count. The time suffix keeps repeated runs for the same
            // serie and folio from targeting the same file unless they fall in the same
            // millisecond.
            FichierPdf = $"{model.serie}-{model.folio}_{DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond}";
            List<string> docList = elements.ToList();
            docList.Add($"{FichierPdf}.pdf");
            string DossierPdf = Path.GetFullPath(Path.Combine(docList.ToArray()));

            // logo
            string imagenEmpresa = @"";
            // The configured value is used only as a file name inside Storage/Images/DefaultLogo.
            // The resolved path is not checked for existence here; it is only handed to the page
            // event.
            string logo = Convert.ToString(_config["GlobalVariables:logo"]);
            imagenEmpresa = Path.GetFullPath(Path.Combine("Storage", "Images", "DefaultLogo", $"{logo}"));

            Document document = null;
            document = new Document(PageSize.LETTER);
            // SetMargins takes left, right, top and bottom in points. The 260-point top margin
            // keeps the detail table well below the top of every page, including pages the table
            // overflows onto, leaving that band free for the page event.
            document.SetMargins(10f, 10f, 260f, 55f);
            // FileMode.Create overwrites an existing file of the same name but does not create
            // folders. A missing Storage/Invoices folder therefore makes this constructor throw
            // before anything is written.
            FileStream fileStream = new FileStream(DossierPdf, FileMode.Create);
            PdfWriter pdfWriter = PdfWriter.GetInstance(document, fileStream);
            // The page event is assigned before document.Open, so it is already in place when the
            // first page starts.
            pdfWriter.PageEvent = new IPageHeaderInvoice(_config, model, imagenEmpresa);
            document.Open();

            // Detail rows use the 8.5-point regular font. The totals table uses the 9-point
            // regular font for labels and the 9-point bold font for amounts.
            Font fontBodyDetail = new Font(Font.FontFamily.UNDEFINED, 8.5f, Font.NORMAL);
            Font fontConceptoTitle = new Font(Font.FontFamily.UNDEFINED, 9.0f, Font.NORMAL);
            Font fontConceptoValue = new Font(Font.FontFamily.UNDEFINED, 9.0f, Font.BOLD);

            // Widths are relative: seven columns summing to 100, with the fourth column
            // (description) taking 40 percent and the rest 10 each. Cells fill left to right, so
            // each row below is either seven cells in column order (quantity, product/service
            // code, unit, description, unit price, amount, discount) or one cell with Colspan 7.
            PdfPTable table3Col = new PdfPTable(new float[] { 10, 10, 10, 40, 10, 10, 10 })
            {
                WidthPercentage = 100
            };
            PdfPCell cell;
            // DefaultCell styles only content added without an explicit PdfPCell. The cells below
            // set their own Border = 0 plus a thin bottom rule.
            table3Col.DefaultCell.Border = 0; //no border

            // Running sums over all concepts. total first collects discounts for the mode-2 DESC
            // column. It is overwritten with the payable amount after the table is built, so its
            // meaning depends on where it is read.
            decimal total = 0, subtotal = 0, price_tax = 0, retention = 0;
            // Accumulation runs for every concept regardless of mode, including concepts that mode
            // 3 later leaves without a row. With an empty detail list every sum stays zero.
            foreach (InvoiceBodyDetailViewModel concepto in model.invoiceBodyDetails)
            {
                // type_visualization_document is parsed on every iteration and again after the
                // loop. A non-numeric value makes int.Parse throw FormatException after the file
                // has already been created. Mode 1 writes each concept as its own row, with
                // quantity fixed at "1".
                if (int.Parse(model.type_visualization_document) == 1)
                {
                    // CANTIDAD
                    cell = new PdfPCell(new Phrase(new Paragraph(("1"), fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    table3Col.AddCell(cell);
                    // CÓDIGO PROD/SERV
                    cell = new PdfPCell(new Phrase(new Paragraph(concepto.product_code_service, fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    table3Col.AddCell(cell);
                    // UNIDAD
                    cell = new PdfPCell(new Phrase(new Paragraph(concepto.code_unit + " " + concepto.name_unit, fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    table3Col.AddCell(cell);
                    // DESCRIPCION
                    cell = new PdfPCell(new Phrase(new Paragraph(concepto.description, fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 0,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    table3Col.AddCell(cell);
                    // P.UNIT
                    cell = new PdfPCell(new Phrase(new Paragraph(concepto.price.ToString(), fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    table3Col.AddCell(cell);
                    // IMPORTE
                    cell = new PdfPCell(new Phrase(new Paragraph(concepto.price.ToString(), fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    // P.UNIT and IMPORTE both print concepto.price, so under the fixed quantity of
                    // 1 the amount column equals the unit price.
                    table3Col.AddCell(cell);
                    // DESC.
                    cell = new PdfPCell(new Phrase(new Paragraph(concepto.total_discount.ToString(), fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    table3Col.AddCell(cell);
                    // IMPUESTO
                    cell = new PdfPCell(new Phrase(new Paragraph($"Impuesto trasladado = 002  Base= {concepto.price}  Tasa= 0.160000 Tipo factor= Tasa  Importe= {concepto.price_tax} ", fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f,
                        Colspan = 7
                    };
                    // The tax line spans all seven columns and sits in its own row under the
                    // concept. The rate text is fixed in the string, while Base and Importe come
                    // from price and price_tax, so the printed rate is not computed from those
                    // amounts.
                    table3Col.AddCell(cell);

                    // A retained-tax line is printed only for a positive retention. Zero or
                    // negative retention prints nothing but is still added to the retention sum.
                    if (concepto.retention > 0)
                    {
                        // IMPUESTO RETENIDO
                        cell = new PdfPCell(new Phrase(new Paragraph($"Impuesto retenido = 001  Base= {concepto.price}  Tasa= 0.012500 Tipo factor= Tasa  Importe= {concepto.retention} ", fontBodyDetail)))
                        {
                            Border = 0,
                            HorizontalAlignment = 1,
                            BorderWidthBottom = 0.5f,
                            BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                            PaddingBottom = 7f,
                            Colspan = 7
                        };
                        table3Col.AddCell(cell);
                    }
                }
                // The subtotal includes price_urgent, although the rows print only price. For
                // example, price 100 with price_urgent 20 adds 120 to the subtotal but prints 100
                // in P.UNIT.
                subtotal += concepto.price + concepto.price_urgent;
                total += concepto.total_discount;
                price_tax += concepto.price_tax;
                retention += concepto.retention;
            }

            // Mode 2 prints one consolidated row after the loop, so it depends on subtotal, total
            // and price_tax already holding the sums over all concepts. The code and unit cells
            // are fixed text and the description is model.global_description. With no concepts it
            // still prints a row of zeros.
            if (int.Parse(model.type_visualization_document) == 2)
            {
                // CANTIDAD
                cell = new PdfPCell(new Phrase(new Paragraph(("1"), fontBodyDetail)))
                {
                    Border = 0,
                    HorizontalAlignment = 1,
                    BorderWidthBottom = 0.5f,
                    BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                    PaddingBottom = 7f
                };
                table3Col.AddCell(cell);
                // CÓDIGO PROD/SERV
                cell = new PdfPCell(new Phrase(new Paragraph("85121800", fontBodyDetail)))
                {
                    Border = 0,
                    HorizontalAlignment = 1,
                    BorderWidthBottom = 0.5f,
                    BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                    PaddingBottom = 7f
                };
                table3Col.AddCell(cell);
                // UNIDAD
                cell = new PdfPCell(new Phrase(new Paragraph("E48  UNIDAD DE SERVICIO", fontBodyDetail)))
                {
                    Border = 0,
                    HorizontalAlignment = 1,
                    BorderWidthBottom = 0.5f,
                    BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                    PaddingBottom = 7f
                };
                table3Col.AddCell(cell);
                // DESCRIPCION
                cell = new PdfPCell(new Phrase(new Paragraph(model.global_description, fontBodyDetail)))
                {
                    Border = 0,
                    HorizontalAlignment = 1,
                    BorderWidthBottom = 0.5f,
                    BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                    PaddingBottom = 7f
                };
                table3Col.AddCell(cell);
                // P.UNIT
                cell = new PdfPCell(new Phrase(new Paragraph(subtotal.ToString(), fontBodyDetail)))
                {
                    Border = 0,
                    HorizontalAlignment = 1,
                    BorderWidthBottom = 0.5f,
                    BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                    PaddingBottom = 7f
                };
                table3Col.AddCell(cell);
                // IMPORTE
                cell = new PdfPCell(new Phrase(new Paragraph(subtotal.ToString(), fontBodyDetail)))
                {
                    Border = 0,
                    HorizontalAlignment = 1,
                    BorderWidthBottom = 0.5f,
                    BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                    PaddingBottom = 7f
                };
                // Here P.UNIT and IMPORTE both carry subtotal. DESC carries total, which at this
                // point still holds the discount sum, not the payable amount.
                table3Col.AddCell(cell);
                // DESC.
                cell = new PdfPCell(new Phrase(new Paragraph(total.ToString(), fontBodyDetail)))
                {
                    Border = 0,
                    HorizontalAlignment = 1,
                    BorderWidthBottom = 0.5f,
                    BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                    PaddingBottom = 7f
                };
                table3Col.AddCell(cell);
                // IMPUESTO
                cell = new PdfPCell(new Phrase(new Paragraph($"Impuesto trasladado = 002  Base= {subtotal}  Tasa= 0.160000 Tipo factor= Tasa  Importe= {price_tax} ", fontBodyDetail)))
                {
                    Border = 0,
                    HorizontalAlignment = 1,
                    BorderWidthBottom = 0.5f,
                    BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                    PaddingBottom = 7f,
                    Colspan = 7
                };
                // Mode 2 prints no retained-tax line, but the retention sum still reaches the
                // totals table.
                table3Col.AddCell(cell);
            }
            else if (int.Parse(model.type_visualization_document) == 3)
            {
                // Crear una lista para almacenar los conceptos agrupados
                List<InvoiceBodyDetailViewModel> conceptosAgrupados = new List<InvoiceBodyDetailViewModel>();

                // Recorrer los conceptos y agrupar por identificador
                foreach (var concept in model.invoiceBodyDetails)
                {
                    // Mode 3 merges concepts sharing an id_exam or, failing that, an id_profile.
                    // The first concept of each group is kept and later members' quantity, price,
                    // price_urgent, discount, tax and retention are added into it. For example,
                    // exams 7, 7, 9 with prices 50, 30, 40 give two rows: exam 7 with price 80 and
                    // exam 9 with price 40. A concept with both ids null joins no group and gets
                    // no row.
                    if (concept.id_exam != null)
                    {
                        // verificar si existe id_exam
                        if (conceptosAgrupados.Any(x => x.id_exam == concept.id_exam))
                        {
                            // id_exam ya existe, añadir la cantidad y el importe
                            var conceptoAgrupadoById = conceptosAgrupados.Find(x => x.id_exam == concept.id_exam);
                            // The kept entry is the same object held in model.invoiceBodyDetails,
                            // so these additions change that concept in the caller's model as
                            // well.
                            conceptoAgrupadoById.quantity += concept.quantity;
                            conceptoAgrupadoById.price += concept.price;
                            conceptoAgrupadoById.price_urgent += concept.price_urgent;
                            conceptoAgrupadoById.total_discount += concept.total_discount;
                            conceptoAgrupadoById.price_tax += concept.price_tax;
                            conceptoAgrupadoById.retention += concept.retention;
                        }
                        else
                        {
                            // No existe, añadir el concepto a la lista
                            conceptosAgrupados.Add(concept);
                        }
                    }
                    else if (concept.id_profile != null)
                    {
                        // verificar si existe id_profile
                        if (conceptosAgrupados.Any(x => x.id_profile == concept.id_profile))
                        {
                            // id_profile ya existe, añadir la cantidad y el importe
                            var conceptoAgrupadoByProfile = conceptosAgrupados.Find(x => x.id_profile == concept.id_profile);
                            // This lookup scans every grouped entry, including ones added through
                            // an exam id. A later profile-only concept therefore merges into such
                            // an entry if its id_profile matches.
                            conceptoAgrupadoByProfile.quantity += concept.quantity;
                            conceptoAgrupadoByProfile.price += concept.price;
                            conceptoAgrupadoByProfile.price_urgent += concept.price_urgent;
                            conceptoAgrupadoByProfile.total_discount += concept.total_discount;
                            conceptoAgrupadoByProfile.price_tax += concept.price_tax;
                            conceptoAgrupadoByProfile.retention += concept.retention;
                        }
                        else
                        {
                            // No existe, añadir el concepto a la lista
                            conceptosAgrupados.Add(concept);
                        }
                    }
                }

                // Rows here print the merged quantity, e.g. quantities 1 and 1 show 2. P.UNIT and
                // IMPORTE both still show the merged price, not a per-unit value.
                foreach (var concepto in conceptosAgrupados)
                {
                    // CANTIDAD
                    cell = new PdfPCell(new Phrase(new Paragraph((concepto.quantity.ToString()), fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    table3Col.AddCell(cell);
                    // CÓDIGO PROD/SERV
                    cell = new PdfPCell(new Phrase(new Paragraph(concepto.product_code_service, fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    table3Col.AddCell(cell);
                    // UNIDAD
                    cell = new PdfPCell(new Phrase(new Paragraph(concepto.code_unit + " " + concepto.name_unit, fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    table3Col.AddCell(cell);
                    // DESCRIPCION
                    cell = new PdfPCell(new Phrase(new Paragraph(concepto.description, fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 0,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    table3Col.AddCell(cell);
                    // P.UNIT
                    cell = new PdfPCell(new Phrase(new Paragraph(concepto.price.ToString(), fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    table3Col.AddCell(cell);
                    // IMPORTE
                    cell = new PdfPCell(new Phrase(new Paragraph(concepto.price.ToString(), fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    table3Col.AddCell(cell);
                    // DESC.
                    cell = new PdfPCell(new Phrase(new Paragraph(concepto.total_discount.ToString(), fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f
                    };
                    table3Col.AddCell(cell);
                    // IMPUESTO
                    cell = new PdfPCell(new Phrase(new Paragraph($"Impuesto trasladado = 002  Base= {concepto.price}  Tasa= 0.160000 Tipo factor= Tasa  Importe= {concepto.price_tax} ", fontBodyDetail)))
                    {
                        Border = 0,
                        HorizontalAlignment = 1,
                        BorderWidthBottom = 0.5f,
                        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                        PaddingBottom = 7f,
                        Colspan = 7
                    };
                    table3Col.AddCell(cell);

                    // As in mode 1, the retained-tax line appears only when the merged retention
                    // is positive.
                    if (concepto.retention > 0)
                    {
                        // IMPUESTO RETENIDO
                        cell = new PdfPCell(new Phrase(new Paragraph($"Impuesto retenido = 001  Base= {concepto.price}  Tasa= 0.012500 Tipo factor= Tasa  Importe= {concepto.retention} ", fontBodyDetail)))
                        {
                            Border = 0,
                            HorizontalAlignment = 1,
                            BorderWidthBottom = 0.5f,
                            BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                            PaddingBottom = 7f,
                            Colspan = 7
                        };
                        table3Col.AddCell(cell);
                    }
                }
            }

            // The payable amount is subtotal plus transferred tax, cut to two decimals by
            // truncation toward zero rather than rounding. Retention is then subtracted and the
            // result cut again. Example: subtotal 100.005 plus tax 16.0008 is 116.0058, which
            // becomes 116.00; subtracting retention 1.25 leaves 114.75. Subtotal, tax and
            // retention themselves are printed without truncation. Concepts that mode 3 left
            // without a row are still counted.
            total = (Math.Truncate((subtotal + price_tax) * 100) / 100);
            total = (Math.Truncate((total - retention) * 100) / 100);
            // The whole detail table is laid out here. When it runs past a page it continues on
            // the next, again below the top margin.
            document.Add(table3Col);

            // Totals table with four rows: subtotal, transferred tax, retained income tax and
            // total. The first column of each row is an empty 60 percent spacer, so labels
            // (right-aligned) and amounts (centered) sit in the right 40 percent.
            PdfPTable perceptionsTable = new PdfPTable(new float[] { 60, 20, 20 })
            {
                WidthPercentage = 100,
                PaddingTop = 50f
            };
            perceptionsTable.DefaultCell.Border = 0; //no border
            perceptionsTable.PaddingTop = 50f;
            // Spacer cells have no bottom rule, so the underline appears only under each label and
            // its amount.
            PdfPCell cell2 = new PdfPCell(new Phrase(new Paragraph("", fontBodyDetail)))
            {
                Border = 0,
                HorizontalAlignment = 1,
                PaddingBottom = 7f
            };
            perceptionsTable.AddCell(cell2);
            cell2 = new PdfPCell(new Phrase(new Paragraph("Subtotal", fontConceptoTitle)))
            {
                Border = 0,
                HorizontalAlignment = 2,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f,
            };
            perceptionsTable.AddCell(cell2);
            // Amounts are printed with decimal.ToString(), which uses the current culture's
            // decimal separator and keeps the scale the sum carries. For example, 100.00 plus
            // 20.50 prints "120.50".
            cell2 = new PdfPCell(new Phrase(new Paragraph(subtotal.ToString(), fontConceptoValue)))
            {
                Border = 0,
                HorizontalAlignment = 1,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f,
            };
            perceptionsTable.AddCell(cell2);

            cell2 = new PdfPCell(new Phrase(new Paragraph("", fontBodyDetail)))
            {
                Border = 0,
                HorizontalAlignment = 1,
                PaddingBottom = 7f
            };
            perceptionsTable.AddCell(cell2);
            cell2 = new PdfPCell(new Phrase(new Paragraph("Traslado", fontConceptoTitle)))
            {
                Border = 0,
                HorizontalAlignment = 2,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f,
            };
            perceptionsTable.AddCell(cell2);
            cell2 = new PdfPCell(new Phrase(new Paragraph(price_tax.ToString(), fontConceptoValue)))
            {
                Border = 0,
                HorizontalAlignment = 1,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f,
            };
            perceptionsTable.AddCell(cell2);

            cell2 = new PdfPCell(new Phrase(new Paragraph("", fontBodyDetail)))
            {
                Border = 0,
                HorizontalAlignment = 1,
                PaddingBottom = 7f
            };
            perceptionsTable.AddCell(cell2);
            cell2 = new PdfPCell(new Phrase(new Paragraph("Ret I.S.R", fontConceptoTitle)))
            {
                Border = 0,
                HorizontalAlignment = 2,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f,
            };
            perceptionsTable.AddCell(cell2);
            cell2 = new PdfPCell(new Phrase(new Paragraph(retention.ToString(), fontConceptoValue)))
            {
                Border = 0,
                HorizontalAlignment = 1,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f,
            };
            perceptionsTable.AddCell(cell2);

            cell2 = new PdfPCell(new Phrase(new Paragraph("", fontBodyDetail)))
            {
                Border = 0,
                HorizontalAlignment = 1,
                PaddingBottom = 7f
            };
            perceptionsTable.AddCell(cell2);
            cell2 = new PdfPCell(new Phrase(new Paragraph("Total", fontConceptoTitle)))
            {
                Border = 0,
                HorizontalAlignment = 2,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f,
            };
            perceptionsTable.AddCell(cell2);
            // total here is the truncated payable amount computed above, no longer the discount
            // sum.
            cell2 = new PdfPCell(new Phrase(new Paragraph(total.ToString(), fontConceptoValue)))
            {
                Border = 0,
                HorizontalAlignment = 1,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f,
            };
            perceptionsTable.AddCell(cell2);

            document.Add(perceptionsTable);

            // Closing the document writes the remaining content and finishes the PDF structure;
            // the writer is closed after it. Without these steps the file on disk would be
            // incomplete.
            document.Close();
            pdfWriter.Close();
            // Only the file name is returned, without the Storage/Invoices folder, so callers must
            // rebuild that location to read the file.
            return $"{FichierPdf}.pdf";

        }
    }
}
