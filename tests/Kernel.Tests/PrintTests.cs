using System.Drawing;
using HtmlAgilityPack;
using Kernel.Data;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Exceptions;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Micro;
using Kernel.Entities.Security;
using UglyToad.PdfPig;
using Xunit;

namespace Kernel.Tests;

public class PrintTests(KernelFactory factory) : IClassFixture<KernelFactory>
{
    /// <summary>A patient's order with one exam whose glucose result (120.5, range 70-100) is released and validated.</summary>
    public static async Task<WorkOrder> ReleasedOrder(KernelFactory factory, string nim) => await factory.Data(db =>
    {
        var user = db.Row(new User { name = "Ana", paternal_surname = "Valida", maternal_surname = "Res" });
        if (!db.Status.Any(x => x.id_estatus == 4))
            db.Row(new Status { id_estatus = 4, name = "Liberado" });
        var patient = db.Row(new Patient { name = "Lucia", paternal_surname = "Perez", maternal_surname = "Gomez", birthday = new DateTime(1990, 5, 1), Gender = new Gender { name = "FEMENINO" } });
        var order = db.Row(new WorkOrder { nim = nim, password = "P" + nim, id_patient = patient.id_patient, id_user = user.id_user, id_estatus_order = 4, created_at = DateTime.Now.AddDays(-1),
            branch = db.Row(new Branch { name = "Matriz Centro", address = "Av. Uno 1" }), IncomeType = new IncomeType { name = "PARTICULAR" } });
        db.Row(new WorkOrderDoctors { id_work_order = order.id_work_order, Doctor = new Doctor { name = "Dr. Ramon Soto" } });
        var exam = db.Row(new Exam { name = "QUIMICA SANGUINEA", Section = new Section { name = "QUIMICA" }, Specimen = new Specimen { name = "SUERO" } });
        var woe = db.Row(new WorkOrderExam { id_work_order = order.id_work_order, id_exam = exam.id_exam, id_estatus_exam = 4 });
        var result = db.Row(new WorkOrderExamResult { id_exam = exam.id_exam, id_work_order_exam = woe.id_work_order_exam, release_date = DateTime.Now, id_user = user.id_user });
        var analyte = db.Row(new Analyte { id_exam = exam.id_exam, name = "Glucosa", unit = "mg/dL", print = true, required = true, id_type_analyte_alt = 2 });
        db.Row(new AnalyteNumber { id_analyte = analyte.id_analyte, integers = 3, decimals = 1 });
        var range = db.Row(new AnalyteAgeGenderRange { id_analyte = analyte.id_analyte, is_active = true });
        var alert = db.Row(new AnalyteNumberAlert { id_analyte_age_gender_range = range.id_analyte_age_gender_range, normal_min = 70, normal_max = 100, is_active = true });
        var text = db.Row(new AnalyteTextAlert { id_analyte_age_gender_range = range.id_analyte_age_gender_range, text = "Hiperglucemia", is_active = true });
        db.Row(new WorkOrderExamAnalyte { id_work_order_exam_result = result.id_work_order_exam_result, id_analyte = analyte.id_analyte, number = 120.5f, comments = "en ayunas",
            id_analyte_number_alert = alert.id_analyte_number_alert, ids_analyte_text_alerts = "[" + text.id_analyte_text_alert + "]",
            id_user_validation = user.id_user, date_validation = DateTime.Now, print_chart = true });
        db.Row(new ExamTextAlert { id_exam = exam.id_exam, text = "Referencia global de quimica" });
        return Task.FromResult(order);
    });

    public static string PdfText(string path)
    {
        using var pdf = PdfDocument.Open(path);
        return string.Join("\n", pdf.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))));
    }

    /// <summary>Every QR code drawn in the PDF, decoded.</summary>
    public static List<string> PdfQrCodes(string path)
    {
        using var pdf = PdfDocument.Open(path);
        var found = new List<string>();
        foreach (var image in pdf.GetPages().SelectMany(p => p.GetImages()))
        {
            if (!image.TryGetPng(out var png)) continue;
            using var bitmap = new Bitmap(new MemoryStream(png));
            var gray = new byte[bitmap.Width * bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    gray[y * bitmap.Width + x] = (byte)(bitmap.GetPixel(x, y).GetBrightness() * 255);
            var qr = new ZXing.QrCode.QRCodeReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(
                new ZXing.RGBLuminanceSource(gray, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8))));
            if (qr != null) found.Add(qr.Text);
        }
        return found;
    }

    [Fact]
    public async Task MakeResult_writes_the_patients_released_results_and_the_QR_link()
    {
        var order = await ReleasedOrder(factory, "R1001");
        var name = await factory.Call<IPrintResultService, string>(s => s.MakeResult("R1001", 0));

        var file = Path.Combine("Storage", "Temp", name);
        Assert.Contains("http://127.0.0.1:5080/consultar-resultados/R1001/PR1001", PdfQrCodes(file));
        var text = PdfText(file);
        foreach (var expected in new[] { "Lucia Perez Gomez", "Dr. Ramon Soto", "QUIMICA SANGUINEA", "Glucosa", "120.5", "mg/dL", "70 - 100", "Hiperglucemia", "NOTA: en ayunas", "Referencia global de quimica" })
            Assert.Contains(expected, text);
    }

    [Fact]
    public async Task MakeResult2_paints_the_same_results_and_an_unknown_nim_is_not_found()
    {
        await ReleasedOrder(factory, "R1002");
        var text = PdfText(Path.Combine("Storage", "Temp", await factory.Call<IPrintResultService, string>(s => s.MakeResult2("R1002", 0, false))));
        foreach (var expected in new[] { "Lucia Perez Gomez", "QUIMICA SANGUINEA", "Glucosa", "120.5", "mg/dL", "70 - 100", "Hiperglucemia" })
            Assert.Contains(expected, text);
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IPrintResultService, string>(s => s.MakeResult("NOPE", 0)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IPrintResultService, string>(s => s.MakeResult2("NOPE", 0, false)));
    }

    [Fact]
    public async Task MakeResultMicrobiology_prints_the_sample_and_its_isolated_bacterium()
    {
        var order = await ReleasedOrder(factory, "M2001");
        await factory.Data(db =>
        {
            var o = db.WorkOrder.Single(x => x.id_work_order == order.id_work_order);
            o.is_micro = true;
            var woe = db.WorkOrderExam.Single(x => x.id_work_order == o.id_work_order);
            woe.detail_sample = db.Row(new DetailSample { observations = "Muestra refrigerada",
                QuoterTypeSample = new QuoterTypeSamples { folio = "F-77", Quoter = new Quoter { code = "COT-77" } } });
            var result = db.WorkOrderExamResult.Single(x => x.id_work_order_exam == woe.id_work_order_exam);
            db.Row(new WorkOrderExamAnalyte { id_work_order_exam_result = result.id_work_order_exam_result, text = "Abundante", id_user_validation = result.id_user,
                Bacterium = new Bacterium { bacterium = "Escherichia coli", gram = "neg", Morphology = new Morphology { morphology = "bacilo" } } });
            return db.SaveChangesAsync();
        });
        foreach (var make in new Func<IPrintResultService, Task<string>>[] { s => s.MakeResultMicrobiology("M2001"), s => s.MakeResultMicrobiologySanitary("M2001") })
        {
            var text = PdfText(Path.Combine("Storage", "Temp", await factory.Call(make)));
            foreach (var expected in new[] { "COT-77", "Escherichia coli", "Abundante", "Glucosa", "120.5" })
                Assert.Contains(expected, text);
        }
    }

    [Fact]
    public async Task Medical_results_need_the_orders_password()
    {
        await ReleasedOrder(factory, "R1003");
        var view = await factory.Call<IPrintResultService, Kernel.Domain.DTO.Configuration.PrintResultCaptures.MedicalResultsView>(s => s.get_MedicalResults("R1003", "PR1003"));
        var analyte = Assert.Single(Assert.Single(view.lista_examenes).listAnalytes);
        Assert.Equal(("Lucia Perez Gomez", "120.5", "danger", "70 - 100"), (view.WorkOrderPrintResultCaptureView.name_patient, analyte.result, analyte.alert, analyte.range));
        Assert.Equal(new[] { "Hiperglucemia" }, analyte.text_alerts);
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IPrintResultService, Kernel.Domain.DTO.Configuration.PrintResultCaptures.MedicalResultsView>(s => s.get_MedicalResults("R1003", "wrong")));
    }
}
