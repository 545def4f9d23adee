using Kernel.Domain.DTO.Configuration.Sass;
using Sass = Kernel.Domain.DTO.Configuration.Sass;
using Kernel.Domain.DTO.Configuration.Trackings;
using ResponseViewModel = Kernel.Domain.DTO.Configuration.Trackings.ResponseViewModel;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Services;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Kernel.Tests;

/// <summary>
/// A sample tracked by its nim through the steps of its exam, by rack and when sent; the legacy sample
/// import on the local orders.
/// </summary>
public class TrackingTests : IClassFixture<KernelFactory>
{
    private readonly KernelFactory factory;

    public TrackingTests(KernelFactory factory) => this.factory = factory;

    /// <summary>A patient's work order (nim) with one exam whose steps are P1 then P2, and the user who tracks it (also used by MicroTests).</summary>
    internal sealed class Lab
    {
        public WorkOrder Order = null!;
        public WorkOrderExam Exam = null!;
        public Section Section = null!;
        public Process P1 = null!, P2 = null!;
        public User User = null!;
        public TrackingModel Model(int process) => new()
        {
            nim = Order.nim, id_user = User.id_user, id_process = process, id_section = Section.id_section, list_not_exams = new(),
            id_work_order = Order.id_work_order, id_work_order_exam = Exam.id_work_order_exam
        };
    }

    internal static Task<Lab> Seed(KernelFactory factory, string nim, bool sent = false) => factory.Data(async db =>
    {
        var lab = new Lab { User = new User { name = "TOMA", paternal_surname = "DE", maternal_surname = nim, username = nim } };
        lab.Section = new Section { name = "QUIMICA " + nim, abbreviation = "Q" + nim };
        lab.P1 = new Process { name = "CENTRIFUGADO", Section = lab.Section };
        lab.P2 = new Process { name = "ANALISIS", Section = lab.Section };
        var exam = new Exam { Section = lab.Section, Specimen = new Specimen { name = "SUERO " + nim }, SpecimenProvenance = new SpecimenProvenance { name = "NA" },
            code = "G" + nim, alias = "GLU", name = "GLUCOSA " + nim, abbreviation = "G" + nim, individual_sale = true };
        var branch = new Branch { CommercialLine = new CommercialLine { short_name = nim, long_name = "LAB", rfc = "XAXX010101000", theme_color = "blue" },
            State = new State { name = "SONORA" }, name = "MATRIZ", code = nim, number_phone = "1", email = "m@l", address = "a", colony = "c", url = "u", name_responsible = "r", status = "a" };
        lab.Order = new WorkOrder { nim = nim, branch = branch, User = lab.User, IncomeType = new IncomeType { name = "NORMAL" }, status = new Status { name = "S", nombre = "S" },
            patient = new Patient { name = "ANA", paternal_surname = "LOPEZ", maternal_surname = "RUIZ", birthday = new DateTime(1990, 5, 1), Gender = new Gender { name = "F" } } };
        lab.Exam = new WorkOrderExam { workOrder = lab.Order, exam = exam, is_send1 = sent ? true : null, is_send2 = sent ? true : null };
        db.AddRange(lab.Exam, new ExamProcess { Exam = exam, Process = lab.P1, position = 1 }, new ExamProcess { Exam = exam, Process = lab.P2, position = 2 });
        await db.SaveChangesAsync();
        return lab;
    });

    private Task<List<Tracking>> Trackings(Lab lab) =>
        factory.Data(db => db.Trackings.Where(x => x.id_work_order_exam == lab.Exam.id_work_order_exam).OrderBy(x => x.id_tracking).ToListAsync());

    private Task<ResponseViewModel> Execute(TrackingModel model) => factory.Call<ITrackingService, ResponseViewModel>(s => ((TrackingService)s).Execute(model, null));

    /// <summary>
    /// Execute starts a step only after the one before it ended, lets only its user end it and only after a minute;
    /// GetTrackings lists the open steps by nim, GetExamsFromNim tells each exam's state in a step.
    /// </summary>
    [Fact]
    public async Task Execute_runs_the_exam_steps_in_order()
    {
        var lab = await Seed(factory, "EXE00001");
        var other = lab.Model(lab.P1.id_process);
        other.id_user = lab.User.id_user + 100;
        ExamViewModel state = null!;
        async Task State(Process p, int user) => state = Assert.Single(await factory.Call<ITrackingService, List<ExamViewModel>>(s => s.GetExamsFromNim(
            new DataNimViewModel { nim = lab.Order.nim, id_section = lab.Section.id_section, id_process = p.id_process, id_user = user, id_branch = lab.Order.id_branch })));

        Assert.Equal("Tiene procesos anteriores sin realizar, verifica su estatus.", (await Execute(lab.Model(lab.P2.id_process))).message);
        var start = await Execute(lab.Model(lab.P1.id_process));
        Assert.Equal((200, "INIT"), (start.code, (string)start.status));
        Assert.Equal("El proceso aún no ha sido liberado", (await Execute(lab.Model(lab.P2.id_process))).message);
        Assert.Equal("Esta muestra esta siendo procesada por otro colaborador", (await Execute(other)).message);
        var early = await Execute(lab.Model(lab.P1.id_process));
        Assert.Equal((409, "Esta muestra no ha pasado el tiempo minimo en proceso, intente más tarde."), (early.code, (string)early.message));
        await State(lab.P1, lab.User.id_user);
        Assert.Equal((409, false), (state.code_error, state.check));
        Assert.Empty(await factory.Call<ITrackingService, List<ExamViewModel>>(s => s.GetExamsFromNim(
            new DataNimViewModel { nim = lab.Order.nim, id_section = lab.Section.id_section, id_process = lab.P1.id_process, id_user = lab.User.id_user, id_branch = lab.Order.id_branch + 1 }))); // of another branch
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<ITrackingService, List<ExamViewModel>>(s => s.GetExamsFromNim(
            new DataNimViewModel { nim = "SIN00001", id_section = lab.Section.id_section, id_process = lab.P1.id_process, id_user = lab.User.id_user }))); // no such order
        var open = Assert.Single(Assert.Single(await factory.Call<ITrackingService, List<TrackingGroupByNim>>(s => s.GetTrackings(lab.User.id_user, lab.Section.id_section, lab.P1.id_process))).exams);
        Assert.Equal(lab.Order.nim + " " + lab.Exam.exam.name, open.nim + " " + open.name);

        await factory.Data(db => db.Trackings.Where(x => x.id_work_order_exam == lab.Exam.id_work_order_exam).ExecuteUpdateAsync(x => x.SetProperty(t => t.init_time, DateTime.Now.AddMinutes(-2))));
        var end = await Execute(lab.Model(lab.P1.id_process));
        Assert.Equal((200, "END"), (end.code, (string)end.status));
        await State(lab.P1, lab.User.id_user);
        Assert.Equal("Muestra finalizada en este proceso", state.status);
        Assert.Equal("INIT", (string)(await Execute(lab.Model(lab.P2.id_process))).status);
        var rows = await Trackings(lab);
        Assert.Equal(new[] { (lab.P1.id_process, 2, true), (lab.P2.id_process, 0, false) }, rows.Select(x => (x.id_process, x.minutes ?? 0, x.end_time != null)));
    }

    /// <summary>
    /// InitTracking (tracking with sends): opens the step, makes the exam's aliquots when the step validates itself and
    /// closes the next step when that one validates everything; the next call ends the step, keeping its start; an
    /// operative step while another user's step is open and an order not yet sent are refused.
    /// </summary>
    [Fact]
    public async Task InitTracking_opens_and_ends_a_step_with_its_aliquots()
    {
        var lab = await Seed(factory, "INI00001", sent: true);
        await factory.Data(db =>
        {
            db.Attach(lab.P1).Entity.automatic_validate = true;
            lab.P1.is_operative = true;
            db.Attach(lab.P2).Entity.without_treatment = true;
            lab.P2.is_operative = true;
            lab.P2.automatic_validate_all = true;
            db.ExamProcesses.Single(x => x.id_process == lab.P1.id_process).number_of_tubes = 2;
            return db.SaveChangesAsync();
        });
        var model = lab.Model(lab.P1.id_process);
        model.id_process_next = lab.P2.id_process;

        var response = await factory.Call<ITrackingService, ResponseViewModel>(s => s.InitTracking(model, null));
        Assert.Equal((true, 200), ((bool)response.status, response.code));
        Assert.Equal(new[] { "INI00001-01", "INI00001-02" }, model.mergeInformixExamTubes);
        Assert.Equal(2, await factory.Data(db => db.WorkOrderExamTubePositionLogs.CountAsync(x => x.WorkOrderExamTube!.id_work_order_exam == lab.Exam.id_work_order_exam)));
        var rows = await Trackings(lab);
        Assert.Equal(new[] { (lab.P1.id_process, lab.User.id_user, false), (lab.P2.id_process, 2, true) }, rows.Select(x => (x.id_process, x.id_user, x.end_time != null)));

        var started = rows[0].init_time;
        await factory.Call<ITrackingService, ResponseViewModel>(s => s.InitTracking(lab.Model(lab.P1.id_process), null));
        Assert.Equal((started, true), (await Trackings(lab))[0] is var ended ? (ended.init_time, ended.end_time != null) : default); // ending keeps the start
        // With its steps ended the sample is free: another user takes the step again, and while it is open the
        // operative next step is refused
        var taken = lab.Model(lab.P1.id_process);
        taken.id_user++;
        Assert.True((bool)(await factory.Call<ITrackingService, ResponseViewModel>(s => s.InitTracking(taken, null))).status);
        response = await factory.Call<ITrackingService, ResponseViewModel>(s => s.InitTracking(lab.Model(lab.P2.id_process), null));
        Assert.Equal((false, 401, "Esta muestra ya esta en proceso"), ((bool)response.status, response.code, ((List<string>)response.message)[0]));

        var unsent = await Seed(factory, "INI00002");
        response = await factory.Call<ITrackingService, ResponseViewModel>(s => s.InitTracking(unsent.Model(unsent.P1.id_process), null));
        Assert.Equal((false, "No se ha recibido el envio del pedido"), ((bool)response.status, ((List<string>)response.message)[0]));
        using var toma = factory.WithWebHostBuilder(b => b.UseSetting("UseToma:enable_tracking_toma", "true"));
        using var scope = toma.Services.CreateScope();
        response = await scope.ServiceProvider.GetRequiredService<ITrackingService>().InitTracking(unsent.Model(unsent.P1.id_process), null);
        Assert.Equal((false, "No se ha recibido el envio del pedido"), ((bool)response.status, ((List<string>)response.message)[0])); // the same with sample taking tracked
        var taking = await Seed(factory, "INI00003", sent: true); // there, an operative step starts after the step before it ended
        await factory.Data(db => { db.Attach(taking.P2).Entity.is_operative = true; return db.SaveChangesAsync(); });
        var service = scope.ServiceProvider.GetRequiredService<ITrackingService>();
        await service.InitTracking(taking.Model(taking.P1.id_process), null);
        await service.InitTracking(taking.Model(taking.P1.id_process), null);
        Assert.True((bool)(await service.InitTracking(taking.Model(taking.P2.id_process), null)).status);
    }

    /// <summary>
    /// InitTrackingFromRack opens a slot on the rack (or reuses the open one) and tracks each sample on it;
    /// GetTrackingsFromRacks lists the racks with open samples by nim and drops trackings whose order is gone.
    /// </summary>
    [Fact]
    public async Task Racks_hold_the_samples_in_process()
    {
        var lab = await Seed(factory, "RCK00001", sent: true);
        var rack = await factory.Data(async db => { var r = db.Racks.Add(new Rack { code = "R1", name = "GRADILLA 1", slots = 10 }).Entity; await db.SaveChangesAsync(); return r; });
        var model = lab.Model(lab.P1.id_process);
        model.id_rack = rack.id_rack;

        Assert.Equal(true, (await factory.Call<ITrackingService, ResponseViewModel>(s => s.InitTrackingFromRack(new ListTrackingFromRackModel { list_trackings = new() { model } }))).status);
        await factory.Call<ITrackingService, ResponseViewModel>(s => s.InitTrackingFromRack(new ListTrackingFromRackModel { list_trackings = new() { model } }));
        var slot = Assert.Single(await factory.Data(db => db.RackAvailables.Where(x => x.id_rack == rack.id_rack).ToListAsync()));
        Assert.Equal((-1, 0), (slot.actual_position_process, slot.ultimate_position_process));
        Assert.All(await Trackings(lab), x => Assert.Equal(slot.id_rack_available, x.id_rack_available));

        await factory.Data(db =>
        {
            db.Trackings.AddRange(
                new Tracking { nim = lab.Order.nim, id_work_order = lab.Order.id_work_order, id_work_order_exam = lab.Exam.id_work_order_exam, id_user = lab.User.id_user, id_process = lab.P2.id_process, id_rack_available = slot.id_rack_available, init_time = DateTime.Now },
                new Tracking { nim = "GONE", id_work_order = -5, id_user = lab.User.id_user, id_process = lab.P2.id_process, init_time = DateTime.Now });
            return db.SaveChangesAsync();
        });
        var racks = await factory.Call<ITrackingService, List<TrackingsGroupByRack>>(s => s.GetTrackingsFromRacks(lab.User.id_user, lab.Section.id_section, lab.P2.id_process));
        var listed = Assert.Single(racks, x => x.id_rack == rack.id_rack);
        Assert.Equal(("GRADILLA 1", lab.Order.nim), (listed.rack_name, Assert.Single(listed.group_nim_model).nim));
        Assert.False(await factory.Data(db => db.Trackings.AnyAsync(x => x.nim == "GONE")));
    }

    /// <summary>
    /// SendSampligs records the send of an order (refused without a sampling time); DetailSend lists a user's sends
    /// until the sample is received in process 3; ListBySend lists a shipment's entries.
    /// </summary>
    [Fact]
    public async Task Sent_samples_are_listed_until_received()
    {
        var lab = await Seed(factory, "SND00001");
        var send = lab.Model(2);
        await Assert.ThrowsAsync<KernelException>(() => factory.Call<ITrackingService, ResponseViewModel>(s => s.SendSampligs(send)));
        await factory.Data(db => { db.SamplingsTime.Add(new SamplingsTime { nim = lab.Order.nim }); return db.SaveChangesAsync(); });
        var sent = await factory.Call<ITrackingService, ResponseViewModel>(s => s.SendSampligs(send));
        Assert.Equal((200, true, lab.Order.nim), (sent.code, sent.success, ((Tracking)sent.data).nim));

        Task<List<SendSample>> Sends(string type) => factory.Call<ITrackingService, List<SendSample>>(s => s.DetailSend(
            new ListSend { type = type, date_init = DateTime.Today.ToString("yyyy-MM-dd"), date_end = DateTime.Today.ToString("yyyy-MM-dd") }, lab.User.id_user));
        Assert.Equal(new[] { lab.Order.nim }, (await Sends("all")).Select(x => x.nims));
        Assert.Single(await Sends("filter"));
        Assert.Empty(await Sends("other"));
        await factory.Data(db => { db.Trackings.Add(new Tracking { nim = lab.Order.nim, id_process = 3, init_time = DateTime.Now }); return db.SaveChangesAsync(); });
        Assert.Empty(await Sends("all"));

        await factory.Data(db =>
        {
            var status = new Status { name = "EN CAMINO", nombre = "EN CAMINO" };
            db.Trackings.AddRange(new Tracking { id_send = 7, Status = status, name = "SALIDA", description = "CAJA 1", created_by_user = "TOMA" },
                new Tracking { id_send = 8, Status = status, name = "SALIDA" });
            return db.SaveChangesAsync();
        });
        var bySend = await factory.Call<ITrackingService, ResponseViewModel>(s => ((TrackingService)s).ListBySend(7));
        var entry = Assert.Single((List<TrackingViewList>)bySend.value);
        Assert.Equal(("EN CAMINO", "CAJA 1", true), (entry.name_status, entry.description, bySend.success));
        Assert.Empty((List<TrackingViewList>)(await factory.Call<ITrackingService, ResponseViewModel>(s => ((TrackingService)s).ListBySend(-1))).value);
    }

    /// <summary>
    /// A sample received today is listed for its user; it can be refused once, by who received it; RefusedSection
    /// returns one exam with the flags given.
    /// </summary>
    [Fact]
    public async Task A_received_sample_is_refused_once()
    {
        var lab = await Seed(factory, "REF00001");
        var reception = await Execute(lab.Model(0));
        Assert.Equal(("TDM", "Muestra recibida con éxito"), ((string)reception.status, (string)reception.message));
        var checkedLab = await Seed(factory, "REF00002"); // a reception that also checks for pending exams
        var checkedModel = checkedLab.Model(0);
        checkedModel.validate_exams_pending = true;
        Assert.Equal(200, (await Execute(checkedModel)).code);
        Assert.True(Assert.Single(await Trackings(checkedLab)).is_sampling);
        var state = new DataNimViewModel { nim = lab.Order.nim, id_process = 0, id_user = lab.User.id_user };
        Task<List<ListPatient>> State(DataNimViewModel m) => factory.Call<ITrackingService, List<ListPatient>>(s => s.StateFromNim(m));

        Assert.Equal("ANA LOPEZ RUIZ", Assert.Single(await State(state)).name);
        await Assert.ThrowsAsync<KernelNotFoundException>(() => State(new DataNimViewModel { nim = lab.Order.nim, id_user = -1 }));
        var today = await factory.Call<ITrackingService, TrackingViewsNim>(s => s.DetailNimTracking(lab.User.id_user, 0));
        Assert.Equal((lab.Order.nim, 1, 0), (Assert.Single(today.TrackingListNim).nim, today.total_nim, today.total_refused));
        var second = await factory.Call<ITrackingService, TrackingViewsNim>(s => s.DetailNimTracking2(lab.User.id_user, 0, lab.Section.id_section));
        Assert.Equal((true, 1, 0), (Assert.Single(second.TrackingListNim).complete, second.total_nim, second.total_refused));

        Assert.Equal("Exito", await factory.Call<ITrackingService, string>(s => s.RefusedNimPatient(new() { new DataRefusedViewModel { id_work_order = lab.Order.id_work_order, id_return_reason = 4 } })));
        var exam = await factory.Data(db => db.WorkOrderExam.AsNoTracking().FirstAsync(x => x.id_work_order_exam == lab.Exam.id_work_order_exam));
        Assert.Equal((true, false), (exam.refused_check_specimen, exam.check_specimen));
        Assert.All(await Trackings(lab), x => Assert.Equal((true, 4), (x.is_refused, x.id_return_reason ?? 0)));
        var again = await Assert.ThrowsAsync<KernelNotFoundException>(() => State(state));
        Assert.Equal("Esta muestra ya fue rechazada ya no podra rechazarla nuevamente", again.Message);
        Assert.Equal(1, (await factory.Call<ITrackingService, TrackingViewsNim>(s => s.DetailNimTracking(lab.User.id_user, 0))).total_refused);

        await factory.Call<ITrackingService, string>(s => s.RefusedSection(new() { new ListRefusedSection { id_work_order = lab.Order.id_work_order,
            id_work_order_exam = lab.Exam.id_work_order_exam, id_return_reason = 5, list_refusedTracking = new() { new ListRefusedS { check_specimen = true, is_send1 = true } } } }));
        exam = await factory.Data(db => db.WorkOrderExam.AsNoTracking().FirstAsync(x => x.id_work_order_exam == lab.Exam.id_work_order_exam));
        Assert.Equal((false, true, true), (exam.refused_check_specimen, exam.check_specimen, exam.is_send1));
        Assert.All(await Trackings(lab), x => Assert.Equal(5, x.id_return_reason));
    }

    /// <summary>
    /// The local part of the legacy import: an order found by its tube label, its exams kept to the department's specimens;
    /// GetWorkOrder stores the patient and tests once; an unknown nim is refused.
    /// </summary>
    [Fact]
    public async Task Legacy_samples_come_from_the_local_orders()
    {
        var lab = await Seed(factory, "0012612130001");
        var (serum, urine) = (new Departament { name = "TOMA", Area = new Area { name = "LAB" } }, new Departament { name = "OTRO", Area = new Area { name = "LAB" } });
        await factory.Data(async db =>
        {
            db.AddRange(serum, urine);
            await db.SaveChangesAsync();
            db.AddRange(new DepartamentSpecimen { id_departament = serum.id_departament, id_specimen = lab.Exam.exam.id_specimen },
                new DepartamentSpecimen { id_departament = urine.id_departament, Specimen = new Specimen { name = "ORINA" } });
            return await db.SaveChangesAsync();
        });
        var byNim = new DataModel { nim = lab.Order.nim + "01", id_departament = serum.id_departament }; // a tube label: the nim and its sample suffix
        var patient = Assert.Single((await factory.Call<ISassService, ResponsePatientSample>(s => s.GetDataFromPatient(byNim))).lista_pruebas);
        Assert.Equal(("ANA LOPEZ RUIZ", lab.Exam.id_work_order_exam), (patient.name_patient.Trim(), Assert.Single(patient.listExam).id_work_order_exam));
        Assert.Empty(Assert.Single((await factory.Call<ISassService, ResponsePatientSample>(s => s.GetDataFromPatient(new DataModel { nim = lab.Order.nim, id_departament = urine.id_departament }))).lista_pruebas).listExam);
        Assert.Single(Assert.Single((await factory.Call<ISassService, ResponsePatientSample>(s => s.getListPatientSample(byNim))).lista_pruebas).listExam);

        var order = await factory.Call<ISassService, Sass.ResponseViewModel>(s => s.GetWorkOrder(byNim));
        await factory.Call<ISassService, Sass.ResponseViewModel>(s => s.GetWorkOrder(byNim));
        Assert.Equal((lab.Order.nim, lab.Exam.exam.name), (order.paciente.nim, Assert.Single(order.lista_pruebas).name_exam));
        Assert.Equal(await factory.Data(db => db.WorkOrder.Where(x => x.nim == lab.Order.nim).Select(x => x.created_at).FirstAsync()), order.paciente.date_register);
        Assert.Equal(1, await factory.Data(db => db.PatientSampleCollections.CountAsync(x => x.nim == lab.Order.nim)));
        Assert.Equal(1, await factory.Data(db => db.PatientSampleCollectionExams.CountAsync(x => x.nim == lab.Order.nim)));
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<ISassService, ResponsePatientSample>(s => s.GetDataFromPatient(new DataModel { nim = "NOEXISTE" })));
    }
}
