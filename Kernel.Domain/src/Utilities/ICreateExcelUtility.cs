/*
 * Builds an Excel report of work-order exams that still lack validation or a result, and saves it
 * to a temporary folder. For each work order in the input list, it loads the order and its
 * patient. It then loads each listed exam with its exam or profile and turns each one into a
 * single report row. The rows become a table under a logo, a title and a subtitle, and the saved
 * file name is returned.
 */
using ClosedXML.Excel;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System.IO;

namespace Kernel.Domain.Utilities
{
    public class ICreateExcelUtility
    {
        private static IFromFileUtility fromFileUtility = new();
        public async Task<string> CreateWorkOrderNotValidations(List<ListNimNotValidation> model, DbContextKernel _context)
        {            
            var tmpList = new List<ListWorkOrderExcel>();
            foreach (var item in model)
            {
                // Two database queries run for each order and each exam, one after another, so the
                // query count grows with the number of rows.
                var dataWorkOrder = await _context.WorkOrder
                                                      .Include(w => w.patient)
                                                        .Where(w => w.id_work_order == item.id_work_order)
                                                      .FirstOrDefaultAsync();
                foreach(var test in item.ListTestNotValidations)
                {
                    var data = await _context.WorkOrderExam
                                   .Include(w => w.exam)
                                   .Include(w => w.workOrderProfile)
                                        .ThenInclude(w => w.profile)
                                   .Where(w => w.id_work_order_exam == test.id_work_order_exam).FirstOrDefaultAsync();
                    tmpList.Add(new ListWorkOrderExcel
                    {
                        nim = dataWorkOrder.nim,
                        paciente = $"{dataWorkOrder.patient.name} {dataWorkOrder.patient.paternal_surname} {dataWorkOrder.patient.maternal_surname}",
                        examen_perfil = data.id_work_order_profile.HasValue ? data.workOrderProfile.profile.name : data.exam.name,
                        urgente = data.id_work_order_profile.HasValue ? data.workOrderProfile.is_urgent ? "Si" : "No" : data.is_urgent ? "Si" : "No",
                        fecha = $"{dataWorkOrder.created_at.ToString("dd/MM/yyyy")} {dataWorkOrder.created_at.ToShortTimeString()}",
                        muestra = data.check_specimen ? "Si" : "No"
                    });
                }                
            }
            #region Excel
            var path = Path.Combine("Storage", "Images", "Lis", "lis_back.png");
            var workbook = new XLWorkbook();
            var ws = workbook.Worksheets.Add("NIM NOT VALIDATIONS");

            ws.Row(1).Height = 40;
            var picture = ws.AddPicture(path, "Logo")
                .MoveTo(ws.Cell(1, 1));
            // OriginalHeight is in pixels, and multiplying by 0.75 turns it into points to match
            // the 40-point row. For example, an 80-pixel logo is 60 points tall, giving a scale of
            // 40/60 ≈ 0.67.
            picture.Scale(ws.Row(1).Height / (picture.OriginalHeight * .75), false);
            var row1 = ws.Row(1);
            row1.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            row1.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

            ws.Cell(1, 2).Value = $"REPORTE DE ORDENES DE TRABAJO";
            // The range names "Titles" and "SubTItle" must match the lookups below exactly.
            ws.Range(1, 2, 1, 6).Merge().AddToNamed("Titles");
            ws.Cell(2, 1).Value = $"ANALITOS SIN VALIDAR / SIN RESULTADO";
            ws.Range(2, 1, 2, 6).Merge().AddToNamed("SubTItle");

            // InsertTable writes a header row at row 3 from the row type's properties, with data
            // from row 4 down. The following lines overwrite those headers with display titles.
            ws.Cell(3, 1).InsertTable(tmpList.AsEnumerable());
            ws.Cell(3, 1).SetValue("Nim");
            ws.Cell(3, 2).SetValue("Paciente");
            ws.Cell(3, 3).SetValue("Examen / Perfil");
            ws.Cell(3, 4).SetValue("Urgente");
            ws.Cell(3, 5).SetValue("Fecha");
            ws.Cell(3, 6).SetValue("Cuenta con muestra");
            // The settings are made on the workbook's Style object and then assigned to both named
            // ranges, so the title and subtitle share one look.
            var titlesStyle = workbook.Style;
            titlesStyle.Font.Bold = true;
            titlesStyle.Font.Italic = true;
            titlesStyle.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            titlesStyle.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            workbook.NamedRange("Titles").Ranges.Style = titlesStyle;
            workbook.NamedRange("SubTItle").Ranges.Style = titlesStyle;
            ws.Columns().AdjustToContents();

            var pathSave = Path.Combine("Storage", "Temp");
            // Milliseconds since year 1, so names differ unless two calls fall in the same
            // millisecond.
            var name = $"work_order_not_validate_{DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond}";
            var newPath = Path.Combine(new[] { pathSave, $"{name}.xlsx" });
            workbook.SaveAs(newPath);
            #endregion
            // Only the file name is returned, without the Storage/Temp folder it was saved in.
            return $"{name}.xlsx";
        }
    }
}
