/*
 * Draws a fixed invoice header and a watermark on every page of an iTextSharp document by hooking
 * into the writer's page events. OnOpenDocument grabs the writer's direct content once, and each
 * OnStartPage then rebuilds three tables from the InvoiceHeaderViewModel and the logo path: a top
 * block with the logo and voucher data, a customer-versus-issuer block, and the column titles of
 * the item list. These are written at absolute heights below the page top instead of flowing with
 * the document, so the body text is kept clear of them only by the document's own top margin.
 * OnEndPage lays a grid of rotated, half-transparent "Documento sin validez oficial" text under
 * the page content.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Kernel.Domain.DTO.Configuration.PreInvoice;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;

namespace Kernel.Domain.Utilities
{
  /// <summary>
  /// Must be attached to the PdfWriter before the document opens, so that OnOpenDocument runs and
  /// sets _cb before the first OnStartPage writes to it.
  /// </summary>
  public class IPageHeaderInvoice : iTextSharp.text.pdf.PdfPageEventHelper
  {

    private readonly IConfiguration _config;
    /// <summary>
    /// Supplies every data value in the header; it is read again on each page, so all pages show
    /// the same values.
    /// </summary>
    private readonly InvoiceHeaderViewModel _configHeaderIssuing;


    /// <summary>
    /// Set once in OnOpenDocument to the writer's direct content, which draws over the page body;
    /// all three header tables are written to it.
    /// </summary>
    private iTextSharp.text.pdf.PdfContentByte _cb;
    private PdfTemplate _template;

    private BaseFont _bf;

    /// <summary>
    /// Checked with File.Exists on each page; a missing file gives a blank logo cell rather than an
    /// exception.
    /// </summary>
    private readonly string _routeLogo = "";

    public IPageHeaderInvoice(IConfiguration config, InvoiceHeaderViewModel configHeaderIssuing, string routeLogo)
    {
      this._config = config;
      this._configHeaderIssuing = configHeaderIssuing;
      this._routeLogo = routeLogo;
    }
    public override void OnOpenDocument(PdfWriter writer, Document document)
    {
      _bf = BaseFont.CreateFont("Helvetica-Bold", "Cp1252", false);

      _cb = writer.DirectContent;
      _template = _cb.CreateTemplate(document.PageSize.Width, 100);

    }


    /// <summary>
    /// Runs at the start of each page, so the fonts, cells and tables below are built anew and
    /// drawn again on every page.
    /// </summary>
    public override void OnStartPage(PdfWriter writer, Document document)
    {
      base.OnStartPage(writer, document);

      Font fontItemTopTitle = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL); // Tipo de comprobante, Serie y folio, 
      Font fontItemTopValue = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
      Font fontValue = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
      Font fontItemTagValue = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL); //  4.0

      Font fontCellNameValueTwo = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
      Font fontCellNameValueThree = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
      Font fontCellNameValueFive = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);

      Font fontItemThirdValue = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD); // 2024-12-02T21:21:37
      Font fontCellNameValueSix = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);

      Font fontCellNameTwoBold = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD, new CMYKColor(0, 0, 0, 0));

      Font fontCellNameValueSeven = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
      Font fontCellNameValueEight = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
      Font fontCellNameValueNine = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
      Font fontCellNameValueTen = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
      Font fontCellNameValueEleven = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
      Font fontCellNameValueTwelve = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
      Font fontCellNameValueThirteen = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);

      Font fontColumnTitle = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD, new CMYKColor(0, 0, 0, 0));

      Font fontCellNameSmall = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);

      // Relative widths 50:20:30. The logo cell spans six rows in the first column, so the
      // following title and value pairs fill columns two and three of rows one to six. The
      // place-of-issue cell then lands in column one of row seven, beside the issue date title and
      // value.
      PdfPTable tableHeaderIssuingOne = new PdfPTable(new float[] { 50 ,20, 30 })
      {
        WidthPercentage = 100
      };

      // Absolute writing with WriteSelectedRows needs an explicit total width. For example, a
      // 612-point page with 36-point margins on each side gives 540 points, split 270, 108 and 162
      // by the ratios above.
      tableHeaderIssuingOne.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

      tableHeaderIssuingOne.DefaultCell.Border = Rectangle.NO_BORDER;

      PdfPCell cellImageLogo;
      if (System.IO.File.Exists(this._routeLogo))
      {
        Image logo = Image.GetInstance(this._routeLogo);
        // Draws the logo at 15 percent of its native size.
        logo.ScalePercent(15);
        cellImageLogo = new PdfPCell(logo)
        {
          Border = Rectangle.NO_BORDER,
          Rowspan = 6,
          HorizontalAlignment = Rectangle.ALIGN_CENTER,
          BorderColorBottom = new CMYKColor(0, 0, 0, 150),
          BorderWidthBottom = .5f
        };
        tableHeaderIssuingOne.AddCell(cellImageLogo);
      }
      else
      {
        // The empty cell keeps Rowspan 6 so the other cells stay in columns two and three even
        // without a logo.
        cellImageLogo = new PdfPCell(new Phrase("", fontCellNameSmall))
        {
          Border = Rectangle.NO_BORDER,
          Rowspan = 6,
          HorizontalAlignment = Rectangle.ALIGN_CENTER,
          VerticalAlignment = Rectangle.ALIGN_MIDDLE,
          BorderColorBottom = new CMYKColor(0, 0, 0, 150),
          BorderWidthBottom = .5f
        };
        tableHeaderIssuingOne.AddCell(cellImageLogo);
      }



      // Border is set to NO_BORDER first, and the later BorderWidthBottom of .5 turns the bottom
      // side back on, giving a thin rule under each row. The CMYKColor integer arguments are on a
      // 0 to 255 scale, so a key of 150 is a mid gray.
      PdfPCell cellTypeOfVoucherTitle = new PdfPCell(new Phrase("Tipo de comprobante", fontItemTopTitle))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingOne.AddCell(cellTypeOfVoucherTitle);

      // Maps "I" to Ingreso and "E" to Egreso; any other value, null included, is shown as "P -
      // Pago".
      PdfPCell cellTypeOfVoucherValue = new PdfPCell(new Phrase((this._configHeaderIssuing.type_document == "I" ? "I - Ingreso" : this._configHeaderIssuing.type_document == "E" ? "E - Egreso" : "P - Pago"), fontItemTopValue))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingOne.AddCell(cellTypeOfVoucherValue);

      PdfPCell cellSerieAndFolioTitle = new PdfPCell(new Phrase("Serie y folio", fontItemTopTitle))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingOne.AddCell(cellSerieAndFolioTitle);


      // Null parts concatenate as empty strings, so with both serie and folio missing the cell
      // shows a single space.
      PdfPCell cellSerieAndFolioValue = new PdfPCell(new Phrase(this._configHeaderIssuing.serie + " " + this._configHeaderIssuing.folio, fontValue))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingOne.AddCell(cellSerieAndFolioValue);

      PdfPCell cellVersionTitle = new PdfPCell(new Phrase("Version", fontItemTopTitle))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f,
      };
      tableHeaderIssuingOne.AddCell(cellVersionTitle);

      // The version shown is the fixed text "4.0", not a value from the view model.
      PdfPCell cellVersionValue = new PdfPCell(new Phrase("4.0", fontItemTagValue))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingOne.AddCell(cellVersionValue);






      PdfPCell cellPaymentFormulaTitle = new PdfPCell(new Phrase("Forma de pago", fontItemTopTitle))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingOne.AddCell(cellPaymentFormulaTitle);

      PdfPCell cellPaymentFormulaValue = new PdfPCell(new Phrase(this._configHeaderIssuing.code_pay_form + " " + this._configHeaderIssuing.name_pay_form, fontCellNameValueTwo))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingOne.AddCell(cellPaymentFormulaValue);

      PdfPCell cellPaymentMethodTitle = new PdfPCell(new Phrase("Método de pago", fontItemTopTitle))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingOne.AddCell(cellPaymentMethodTitle);

      // The ?? "" gives an empty cell instead of a null phrase when no payment method name is set.
      PdfPCell cellPaymentMethodvalue = new PdfPCell(new Phrase((this._configHeaderIssuing.name_pay_method ?? ""), fontCellNameValueThree))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingOne.AddCell(cellPaymentMethodvalue);

      PdfPCell cellCoinTitle = new PdfPCell(new Phrase("Moneda", fontItemTopTitle))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingOne.AddCell(cellCoinTitle);

      PdfPCell cellCoinValue = new PdfPCell(new Phrase(this._configHeaderIssuing.code_coin + " " + this._configHeaderIssuing.name_coin, fontCellNameValueFive))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingOne.AddCell(cellCoinValue);



      // First cell of row seven, in the logo column. The run of spaces pushes the expedition_place
      // value to the right within the same cell.
      PdfPCell cellPostalCodeText = new PdfPCell(new Phrase("     Lugar de expedición                                                     " + this._configHeaderIssuing.expedition_place, fontCellNameValueSix))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7
      };
      tableHeaderIssuingOne.AddCell(cellPostalCodeText);

      // The last row's cells set no bottom border width, so no rule is drawn under row seven.
      PdfPCell cellIssueDateAndHoraTitle = new PdfPCell(new Phrase("Fecha y hora de emisión", fontItemTopTitle))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7
      };
      tableHeaderIssuingOne.AddCell(cellIssueDateAndHoraTitle);

      PdfPCell cellIssueDateAndHoraValue = new PdfPCell(new Phrase(this._configHeaderIssuing.fecha_registro ?? "", fontItemThirdValue))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7
      };
      tableHeaderIssuingOne.AddCell(cellIssueDateAndHoraValue);


      // Four columns in 12:38:12:38 form a label and value pair for the customer on the left and a
      // pair for the issuer on the right. The two titles span two columns each and fill row one,
      // and four label and value rows follow.
      PdfPTable tableHeaderIssuingThree = new PdfPTable(new float[] { 12, 38, 12, 38 })
      {
        WidthPercentage = 100
      };

      tableHeaderIssuingThree.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

      tableHeaderIssuingThree.DefaultCell.Border = Rectangle.NO_BORDER;

      // A CMYK fill of 0,0,0,0 in fontCellNameTwoBold means no ink, so the title text shows in the
      // page color over the filled background.
      PdfPCell cellCustomerTitle = new PdfPCell(new Phrase("Datos del cliente", fontCellNameTwoBold))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_CENTER,
        PaddingBottom = 7,
        BackgroundColor = new CMYKColor(100, 39, 0, 15),
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f,
        Colspan = 2
      };
      tableHeaderIssuingThree.AddCell(cellCustomerTitle);

      PdfPCell cellIsuuingTitle = new PdfPCell(new Phrase("Datos del emisor", fontCellNameTwoBold))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_CENTER,
        PaddingBottom = 7,
        BackgroundColor = new CMYKColor(100, 39, 0, 15),
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f,
        Colspan = 2
      };
      tableHeaderIssuingThree.AddCell(cellIsuuingTitle);


      // Each following row adds the customer label and value and then the issuer label and value,
      // in that order; swapping AddCell calls would move data to the wrong side.
      PdfPCell cellNameCustomerBold = new PdfPCell(new Phrase("Nombre/Razón social", fontCellNameValueSeven))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingThree.AddCell(cellNameCustomerBold);


      PdfPCell cellNameCustomerValue = new PdfPCell(new Phrase(this._configHeaderIssuing.name_receptor, fontCellNameValueSeven))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingThree.AddCell(cellNameCustomerValue);


      PdfPCell cellNameIssueTitle = new PdfPCell(new Phrase("Razón social", fontCellNameValueEight))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingThree.AddCell(cellNameIssueTitle);



      PdfPCell cellNameIssueValue = new PdfPCell(new Phrase(this._configHeaderIssuing.name_commercial_line, fontCellNameValueEight))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingThree.AddCell(cellNameIssueValue);

      PdfPCell cellRFCCustomerTitle = new PdfPCell(new Phrase("RFC", fontCellNameValueNine))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingThree.AddCell(cellRFCCustomerTitle);


      PdfPCell cellRFCCustomerValue = new PdfPCell(new Phrase(this._configHeaderIssuing.rfc, fontCellNameValueNine))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingThree.AddCell(cellRFCCustomerValue);


      PdfPCell cellRFCIssueTitle = new PdfPCell(new Phrase("RFC", fontCellNameValueTen))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingThree.AddCell(cellRFCIssueTitle);


      PdfPCell cellRFCIssueValue = new PdfPCell(new Phrase(this._configHeaderIssuing.rfc_issuing, fontCellNameValueTen))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingThree.AddCell(cellRFCIssueValue);


      PdfPCell cellTaxRegimenCustomerTitle = new PdfPCell(new Phrase("Régimen", fontCellNameValueEleven))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingThree.AddCell(cellTaxRegimenCustomerTitle);

      PdfPCell cellTaxRegimenCustomerValue = new PdfPCell(new Phrase(this._configHeaderIssuing.code_tax_regime_receptor + " " + this._configHeaderIssuing.name_tax_regime_receptor, fontCellNameValueEleven))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingThree.AddCell(cellTaxRegimenCustomerValue);




      PdfPCell cellTaxRegimenIssueTitle = new PdfPCell(new Phrase("Régimen", fontCellNameValueTwelve))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingThree.AddCell(cellTaxRegimenIssueTitle);



      PdfPCell cellTaxRegimenIssueValue = new PdfPCell(new Phrase(this._configHeaderIssuing.code_tax_regime_issuing + " " + this._configHeaderIssuing.name_tax_regime_issuing, fontCellNameValueTwelve))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        BorderColorBottom = new CMYKColor(0, 0, 0, 150),
        BorderWidthBottom = .5f
      };
      tableHeaderIssuingThree.AddCell(cellTaxRegimenIssueValue);



      PdfPCell cellAdressCustomerTitle = new PdfPCell(new Phrase("Domicilio", fontCellNameValueThirteen))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7
      };
      tableHeaderIssuingThree.AddCell(cellAdressCustomerTitle);



      // The address row shows only postal_code, and Colspan 3 makes it fill the rest of the fifth
      // row after its label. No issuer address cell follows.
      PdfPCell cellAdressCustomerValue = new PdfPCell(new Phrase(this._configHeaderIssuing.postal_code, fontCellNameValueThirteen))
      {
        Border = Rectangle.NO_BORDER,
        HorizontalAlignment = Rectangle.ALIGN_LEFT,
        PaddingBottom = 7,
        Colspan = 3
      };
      tableHeaderIssuingThree.AddCell(cellAdressCustomerValue);



      // Seven relative widths summing to 100 give the description column 40 percent and each other
      // column 10 percent; the seven title cells fill exactly one row.
      PdfPTable tableOfTitleColumns = new PdfPTable(new float[] { 10, 10, 10, 40, 10, 10, 10 })
      {
        WidthPercentage = 100,
        PaddingTop = 15,
        TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin
      };
      tableOfTitleColumns.DefaultCell.Border = Rectangle.NO_BORDER;




      PdfPCell cellPOne = new PdfPCell(new Phrase("Cantidad", fontColumnTitle))
      {
        HorizontalAlignment = Rectangle.ALIGN_CENTER,
        Border = Rectangle.NO_BORDER,
        BackgroundColor = new CMYKColor(100, 39, 0, 15),
        PaddingBottom = 7,
      };
      tableOfTitleColumns.AddCell(cellPOne);



      PdfPCell cellPTwo = new PdfPCell(new Phrase("Código", fontColumnTitle))
      {
        HorizontalAlignment = Rectangle.ALIGN_CENTER,
        Border = Rectangle.NO_BORDER,
        BackgroundColor = new CMYKColor(100, 39, 0, 15),
        PaddingBottom = 7,
      };
      tableOfTitleColumns.AddCell(cellPTwo);


      PdfPCell cellPThree = new PdfPCell(new Phrase("Unidad", fontColumnTitle))
      {
        HorizontalAlignment = Rectangle.ALIGN_CENTER,
        Border = Rectangle.NO_BORDER,
        BackgroundColor = new CMYKColor(100, 39, 0, 15),
        PaddingBottom = 7,
      };
      tableOfTitleColumns.AddCell(cellPThree);

      PdfPCell cellPFour = new PdfPCell(new Phrase("Descripción", fontColumnTitle))
      {
        HorizontalAlignment = Rectangle.ALIGN_CENTER,
        Border = Rectangle.NO_BORDER,
        BackgroundColor = new CMYKColor(100, 39, 0, 15),
        PaddingBottom = 7,
      };
      tableOfTitleColumns.AddCell(cellPFour);

      PdfPCell cellPFive = new PdfPCell(new Phrase("P. Unitario", fontColumnTitle))
      {
        HorizontalAlignment = Rectangle.ALIGN_CENTER,
        Border = Rectangle.NO_BORDER,
        BackgroundColor = new CMYKColor(100, 39, 0, 15),
        PaddingBottom = 7,
      };
      tableOfTitleColumns.AddCell(cellPFive);


      PdfPCell cellPSix = new PdfPCell(new Phrase("Importe", fontColumnTitle))
      {
        HorizontalAlignment = Rectangle.ALIGN_CENTER,
        Border = Rectangle.NO_BORDER,
        BackgroundColor = new CMYKColor(100, 39, 0, 15),
        PaddingBottom = 7,
      };
      tableOfTitleColumns.AddCell(cellPSix);


      PdfPCell cellPSeven = new PdfPCell(new Phrase("Descuento", fontColumnTitle))
      {
        HorizontalAlignment = Rectangle.ALIGN_CENTER,
        Border = Rectangle.NO_BORDER,
        BackgroundColor = new CMYKColor(100, 39, 0, 15),
        PaddingBottom = 7,
      };
      tableOfTitleColumns.AddCell(cellPSeven);







      // Rows 0 to 6 cover all seven rows of the top block. The first row's top edge is placed 10
      // points below the top of the page.
      _ = tableHeaderIssuingOne.WriteSelectedRows(0, 7, document.LeftMargin, writer.PageSize.GetTop(10), _cb);

      // Starts 140 points below the page top and writes all five rows. If the top block grows
      // taller than about 130 points, the two tables overlap.
      _ = tableHeaderIssuingThree.WriteSelectedRows(0, 5, document.LeftMargin, writer.PageSize.GetTop(140), _cb);

      // Placed 240 points below the page top; this table holds a single row.
      _ = tableOfTitleColumns.WriteSelectedRows(0, 6, document.LeftMargin, writer.PageSize.GetTop(240), _cb);
    }

    /// <summary>
    /// Runs after each page's content, drawing the watermark on every page.
    /// </summary>
    public override void OnEndPage(PdfWriter writer, Document document)
    {
      base.OnEndPage(writer, document);

      float x = 100;
      float y = 100;

      // The base font is created anew on every page rather than kept in a field.
      BaseFont bf = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1250, BaseFont.EMBEDDED);
      // DirectContentUnder is drawn beneath the page body, so the watermark sits behind the header
      // tables and the items.
      PdfContentByte cb = writer.DirectContentUnder;

      // Fill opacity of 0.5 keeps the gray text faint enough not to hide the content above it.
      PdfGState gState = new PdfGState
      {
        FillOpacity = 0.5f
      };
      cb.SetGState(gState);

      cb.BeginText();
      cb.SetColorFill(BaseColor.LIGHT_GRAY);
      cb.SetFontAndSize(bf, 15f);
      // Five columns of seven copies each give 35 copies, centered at x from 100 to 500 and y from
      // 100 to 700 in 100-point steps and rotated 45 degrees. For example, the second column
      // starts at (200, 100) and ends at (200, 700).
      for (int i = 0; i < 5; i++)
      {
        for (int j = 0; j < 7; j++)
        {
          cb.ShowTextAligned(Element.ALIGN_CENTER, "Documento sin validez oficial", x, y, 45);
          y += 100f;

        }
        x += 100;
        // Resets y so each column starts again at the bottom row.
        y = 100;
      }
      cb.EndText();
    }
    /// <summary>
    /// Adds nothing beyond the base handler; the header and watermark are drawn only through the
    /// page start and page end events.
    /// </summary>
    public override void OnCloseDocument(PdfWriter writer, Document document)
    {
      base.OnCloseDocument(writer, document);
    }
  }
}
