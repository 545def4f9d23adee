/*
 * Runs each simple configuration catalog of the program through its real service, against the
 * database that the class's KernelFactory owns. The generic Catalog helper drives one create,
 * list, update and delete round for a service. Callers give it lambdas for each call and a
 * projection of the listed name, so the expected string shows how that service stores what it was
 * sent. Rows a catalog needs as parents are saved straight through the DbContext with Add or
 * NewSection, bypassing the services. Every test in the class shares one database, so names differ
 * from test to test where Assert.Single or Assert.Empty looks at a whole list.
 */
using Kernel.Domain.DTO.Configuration.Areas;
using Kernel.Domain.DTO.Configuration.Materials;
using Kernel.Domain.DTO.Configuration.Processes;
using Kernel.Domain.DTO.Configuration.Rooms;
using Kernel.Domain.DTO.Configuration.Transports;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Xunit;
using Dep = Kernel.Domain.DTO.Configuration.Departaments;
using Pay = Kernel.Domain.DTO.Configuration.PayMethod;
using Prep = Kernel.Domain.DTO.Configuration.PreparationTypeTransports;
using Printer = Kernel.Domain.DTO.Configuration.PrinterPoints;
using Reason = Kernel.Domain.DTO.Configuration.ReturnReasons;
using Sel = Kernel.Domain.DTO.Configuration.Sellers;
using Spec = Kernel.Domain.DTO.Configuration.Specialties;
using Origin = Kernel.Domain.DTO.Configuration.SpecimenOrigins;
using Prov = Kernel.Domain.DTO.Configuration.SpecimenProvenances;
using Spm = Kernel.Domain.DTO.Configuration.Specimen;
using Sub = Kernel.Domain.DTO.Configuration.SubSection;
using Tm = Kernel.Domain.DTO.Configuration.Time;
using TypeText = Kernel.Domain.DTO.Configuration.TypePrecodedTexts;
using TypeTr = Kernel.Domain.DTO.Configuration.TypeTransports;
using Un = Kernel.Domain.DTO.Configuration.Units;

namespace Kernel.Tests;

/// <summary>The simple catalogs, each created, listed, updated and deleted through its service.</summary>
public class CatalogTests : IClassFixture<KernelFactory>
{
    /// <summary>
    /// One instance serves every test of the class, so rows one test leaves behind are visible to
    /// the others.
    /// </summary>
    private readonly KernelFactory factory;

    public CatalogTests(KernelFactory factory) => this.factory = factory;

    /// <summary>
    /// Creates a row (a second create → conflict, where the service checks names), finds it in the list under the
    /// name it is stored with, updates it (an unknown id → not found), deletes it (a second delete → not found).
    /// </summary>
    private async Task Catalog<TS, TV>(Func<TS, Task> create, Func<TS, Task<List<TV>>> list, Func<TV, int> id, Func<TV, string> name,
        string created, Func<TS, int, Task> update, string updated, Func<TS, int, Task> delete, bool checksNames = true) where TS : notnull
    {
        // Each factory.Call opens its own service scope, so every step below reads what the
        // previous one committed rather than a cached context.
        await factory.Call(create);
        // Catalogs that don't refuse a repeated name pass checksNames: false, and this second
        // create is then skipped rather than asserted.
        if (checksNames)
            await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call(create));
        // The row is found by its projected name, so the expected text encodes any normalization,
        // such as "hematologia" listed as "HEMATOLOGIA". Assert.Single also fails if another test
        // left a row projecting to the same text.
        var row = id(Assert.Single(await factory.Call(list), x => name(x) == created));
        // The same update lambda runs first with id -1, which no row holds, so the not-found check
        // and the real update differ only in the id.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<TS>(s => update(s, -1)));
        await factory.Call<TS>(s => update(s, row));
        // The updated row is looked up by id, not by name, because its name has just changed.
        Assert.Equal(updated, name(Assert.Single(await factory.Call(list), x => id(x) == row)));
        await factory.Call<TS>(s => delete(s, row));
        // Only the list is checked, so a delete that merely marks the row passes as long as the
        // list leaves it out.
        Assert.DoesNotContain(await factory.Call(list), x => id(x) == row);
        // Deleting the same id again must throw not found, so the service treats a row it already
        // deleted as absent.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<TS>(s => delete(s, row)));
    }

    /// <summary>
    /// Saves the entity directly and returns the same instance; SaveChangesAsync fills in its
    /// generated key, which the tests then read, for example area.id_area.
    /// </summary>
    private Task<T> Add<T>(T entity) where T : class => factory.Data(async db => { db.Add(entity); await db.SaveChangesAsync(); return entity; });

    /// <summary>
    /// The abbreviation is the first three characters of the name ("QUIMICA" gives "QUI"); a name
    /// shorter than three characters makes the range throw.
    /// </summary>
    private Task<Section> NewSection(string name) => Add(new Section { name = name, abbreviation = name[..3], enable_reception = true });

    /// <summary>
    /// The name is sent in lower or mixed case and listed upper-cased, both on create and on update
    /// ("Quimica" becomes "QUIMICA").
    /// </summary>
    [Fact]
    public Task Areas() => Catalog<IAreaService, AreaViewModel>(
        s => s.Create(new AreaViewModel { name = "hematologia", id_external = 4 }), s => s.List(), x => x.id_area, x => x.name, "HEMATOLOGIA",
        (s, id) => s.Update(new AreaViewModel { id_area = id, name = "Quimica" }), "QUIMICA", (s, id) => s.Delete(id));

    /// <summary>
    /// Checks that updating a department's specimens keeps, adds and drops links rather than
    /// replacing them all.
    /// </summary>
    [Fact]
    public async Task Departaments()
    {
        // The area and the three specimens are parents saved directly, because the department
        // model refers to them only by id.
        var area = await Add(new Area { name = "AREA" });
        var specimen = await Add(new Specimen { name = "SUERO", abbreviation = "SU" });
        var stool = await Add(new Specimen { name = "HECES", abbreviation = "ST" });
        var urine = await Add(new Specimen { name = "ORINA", abbreviation = "OR" });
        await Catalog<IDepartamentService, Dep.DepartamentViewModel>(
            s => s.Create(new Dep.DepartamentViewModel { name = "urgencias", id_area = area.id_area, specimens = new() { new() { value = stool.id_specimen }, new() { value = specimen.id_specimen } } }),
            s => s.List(), x => x.id_departament, x => x.name, "URGENCIAS",
            (s, id) => s.Update(new Dep.DepartamentViewModel { id_departament = id, name = "consulta", id_area = area.id_area, use_consent = true, specimens = new() { new() { value = specimen.id_specimen }, new() { value = urine.id_specimen } } }),
            "CONSULTA", (s, id) => s.Delete(id));
        // [ST, SU] updated to [SU, OR]: the kept SU link stays live beside OR.
        var ids = new[] { stool.id_specimen, specimen.id_specimen, urine.id_specimen };
        // Counts the live links among the three specimens after Catalog has run, including its
        // delete of the department. The stool link is gone, while SU and OR remain with deleted_at
        // null. The expected array is in save order, which matches OrderBy because the specimen
        // row was saved before the urine row.
        Assert.Equal(new[] { specimen.id_specimen, urine.id_specimen }, await factory.Data(db => Task.FromResult(db.DepartamentSpecimens.Where(x => x.deleted_at == null && ids.Contains(x.id_specimen)).Select(x => x.id_specimen).OrderBy(x => x).ToList())));
    }

    /// <summary>
    /// The projection joins four fields, so case handling and the flag are checked together. The
    /// update model leaves habilitado unset, so "True" after create becomes "False" after update,
    /// which shows that the update writes the flag from the model.
    /// </summary>
    [Fact]
    public Task Materials() => Catalog<IMaterialService, MaterialViewModel>(
        s => s.Create(new CreateMaterialViewModel { name = "tubo rojo", description = "tubo", abbreviation = "tr", habilitado = true }), s => s.List(), x => x.id_material, x => $"{x.name}/{x.description}/{x.abbreviation}/{x.habilitado}", "TUBO ROJO/TUBO/TR/True",
        (s, id) => s.Update(new MaterialViewModel { id_material = id, name = "tubo lila", description = "tubo", abbreviation = "tl" }), "TUBO LILA/TUBO/TL/False", (s, id) => s.Delete(id));

    [Fact]
    public async Task PayMethods()
    {
        // Both flags on (or off) list every method; one on lists the methods visible there. A created method is
        // visible on both; an edit that keeps its own name passes, one onto another method's abbreviation conflicts.
        await Catalog<IPayMethodService, Pay.PayMethodViewModel>(
            s => s.Create(new Pay.CreateViewModel { name = "monedero", abbreviation = "mn" }), s => s.List(), x => x.id_pay_method, x => x.name, "MONEDERO",
            (s, id) => s.Update(new Pay.UpdateViewModel { id_pay_method = id, name = "cupon", abbreviation = "cp" }), "CUPON", (s, id) => s.Delete(id));
        // VALE is saved with only visibility_invoice set, so it tests how the list filters on
        // visibility.
        await Add(new Kernel.Entities.Configuration.PayMethod { name = "VALE", abbreviation = "VA", visibility_invoice = true });
        // List() with its default arguments leaves VALE out.
        Assert.DoesNotContain(await factory.Call<IPayMethodService, List<Pay.PayMethodViewModel>>(s => s.List()), x => x.name == "VALE");
        // List(false, true) brings VALE in, exactly once.
        Assert.Single(await factory.Call<IPayMethodService, List<Pay.PayMethodViewModel>>(s => s.List(false, true)), x => x.name == "VALE");
        await factory.Call<IPayMethodService>(s => s.Create(new Pay.CreateViewModel { name = "puntos", abbreviation = "pt" }));
        // A method created through the service appears under the same List(false, true) call,
        // upper-cased as "PUNTOS".
        var points = Assert.Single(await factory.Call<IPayMethodService, List<Pay.PayMethodViewModel>>(s => s.List(false, true)), x => x.name == "PUNTOS");
        // Keeping the row's own name while changing its abbreviation passes, so the update does
        // not count the row being edited as a clash.
        await factory.Call<IPayMethodService>(s => s.Update(new Pay.UpdateViewModel { id_pay_method = points.id_pay_method, name = "puntos", abbreviation = "pu" }));
        // "va" conflicts with VALE's stored "VA", so the abbreviation comparison ignores case.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IPayMethodService>(s => s.Update(new Pay.UpdateViewModel { id_pay_method = points.id_pay_method, name = "puntos", abbreviation = "va" })));
    }

    /// <summary>
    /// The projection appends the parent's name, so the list must resolve name_type_transport from
    /// the linked type; this service keeps "Refrigerado" in the case it was given.
    /// </summary>
    [Fact]
    public async Task PreparationTypeTransports()
    {
        // The parent type is saved directly, because the preparation refers to it only by
        // id_type_transport.
        var type = await Add(new TypeTransport { name = "CAJA" });
        await Catalog<IPreparationTypeTransportService, Prep.PreparationTypeTransportViewModel>(
            s => s.Create(new Prep.CreateViewModel { id_type_transport = type.id_type_transport, name = "Refrigerado", abbreviation = "R" }), s => s.List(),
            x => x.id_preparation_type_transport, x => x.name + "/" + x.name_type_transport, "Refrigerado/CAJA",
            (s, id) => s.Update(new Prep.UpdateViewModel { id_preparation_type_transport = id, id_type_transport = type.id_type_transport, name = "Congelado" }), "Congelado/CAJA", (s, id) => s.Delete(id));
    }

    [Fact]
    public async Task PrinterPoints()
    {
        // A change of only the login passes, and so does one of only the password; another point's login conflicts.
        await Catalog<IPrinterPointService, Printer.PrinterPointViewModel>(
            s => s.Create(new Printer.CreateViewModel { name = "Recepcion", username = "impresora1", password = "clave" }), s => s.List(), x => x.id_printer_point, x => x.name + "/" + x.username, "Recepcion/impresora1",
            (s, id) => s.Update(new Printer.UpdateViewModel { id_printer_point = id, name = "Recepcion", username = "impresora2", password = "clave" }), "Recepcion/impresora2", (s, id) => s.Delete(id));
        // Create returns the stored point, so its id can be used without another lookup.
        var first = await factory.Call<IPrinterPointService, Printer.PrinterPointViewModel>(s => s.Create(new Printer.CreateViewModel { name = "Toma", username = "impresora3", password = "clave" }));
        var second = await factory.Call<IPrinterPointService, Printer.PrinterPointViewModel>(s => s.Create(new Printer.CreateViewModel { name = "Caja", username = "impresora4", password = "clave" }));
        // Only the password changes here, and the point keeps its own login "impresora3", so the
        // update passes.
        await factory.Call<IPrinterPointService>(s => s.Update(new Printer.UpdateViewModel { id_printer_point = first.id_printer_point, name = "Toma", username = "impresora3", password = "otra" }));
        // "Impresora3" differs from the first point's "impresora3" only in case and still
        // conflicts, so logins are compared without regard to case.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IPrinterPointService>(s => s.Update(new Printer.UpdateViewModel { id_printer_point = second.id_printer_point, name = "Caja 2", username = "Impresora3", password = "clave" })));
    }

    /// <summary>
    /// Names are upper-cased on create and on update; the update also sends code and is_operative.
    /// </summary>
    [Fact]
    public Task Processes() => Catalog<IProcessService, ProcessModel>(
        s => s.Create(new ProcessModel { name = "centrifugado", code = "CEN" }), s => s.List(), x => x.id_process, x => x.name, "CENTRIFUGADO",
        (s, id) => s.Update(new ProcessModel { id_process = id, name = "alicuotado", code = "ALI", is_operative = true }), "ALICUOTADO", (s, id) => s.Delete(id));

    /// <summary>
    /// Covers how the processes assigned to a section are listed for it and how an exam's own
    /// processes are saved, reordered and removed.
    /// </summary>
    [Fact]
    public async Task Processes_InSectionsAndExams()
    {
        // NewSection gives "MIC" as the abbreviation of "MICROBIOLOGIA".
        var section = await NewSection("MICROBIOLOGIA");
        var specimen = await Add(new Specimen { name = "ORINA" });
        var provenance = await Add(new SpecimenProvenance { name = "CONSULTA" });
        // An exam needs a section, a specimen and a provenance, all saved directly above.
        var exam = await Add(new Exam { id_section = section.id_section, id_specimen = specimen.id_specimen, id_specimen_provenance = provenance.id_specimen_provenance, code = "UC", alias = "UC", name = "UROCULTIVO", abbreviation = "UC" });
        // The three processes are saved directly under the section; the ProcessModel list carries
        // only their ids, in the order SIEMBRA, LECTURA, REPORTE.
        var steps = new List<ProcessModel>();
        foreach (var name in new[] { "SIEMBRA", "LECTURA", "REPORTE" })
            steps.Add(new ProcessModel { id_process = (await Add(new Kernel.Entities.Configuration.Process { name = name, id_section = section.id_section })).id_process });

        // The section's steps flow down to its exams, in the order given; an unknown step is skipped.
        await factory.Call<IProcessService>(s => s.SaveProccesInSection(new SectionProcessModel { id_section = section.id_section, list_processes = steps.Append(new ProcessModel { id_process = -1 }).ToList(), list_processes_delete = new() }));
        // With true, the first entry has code "RECEP" and is placed ahead of the saved steps.
        var inSection = await factory.Call<IProcessService, List<ProcessModel>>(s => s.GetProccessInSection(section.id_section, true));
        Assert.Equal("RECEP", inSection[0].code);
        // The step names are sorted before comparing, so this checks which steps are listed and
        // not their order.
        Assert.Equal(new[] { "LECTURA", "REPORTE", "SIEMBRA" }, inSection.Skip(1).Select(p => p.name).Order());
        // With false the list holds three entries: the three steps, without the RECEP entry and
        // without the -1 id that was skipped.
        Assert.Equal(3, (await factory.Call<IProcessService, List<ProcessModel>>(s => s.GetProccessInSection(section.id_section, false))).Count);

        // Reordering an exam's steps rewrites their positions; deletes run after the adds.
        await factory.Call<IProcessService>(s => s.SaveOrUpdateProccesesInExam(new SectionProcessModel { id_section = exam.id_exam, list_processes = new() { steps[2], steps[0] }, list_processes_delete = new() { steps[1] } }));
        // The call above passed exam.id_exam in the model's id_section. The result keeps the order
        // given, REPORTE then SIEMBRA, and LECTURA is gone because it was also listed for
        // deletion.
        Assert.Equal(new[] { "REPORTE", "SIEMBRA" }, (await factory.Call<IProcessService, List<ProcessModel>>(s => s.GetProccessInExam(exam.id_exam))).Select(p => p.name));
        // An unknown section throws not found before the model's null process lists are used.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IProcessService>(s => s.SaveProccesInSection(new SectionProcessModel { id_section = -1 })));
        // An unknown exam also throws not found instead of returning an empty list.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IProcessService, List<ProcessModel>>(s => s.GetProccessInExam(-1)));

        // The user reaches the section only through the AccessUser row saved next, and
        // GetUsersFromSection returns exactly that one user.
        var user = await Add(new User { username = "quimico", name = "ANA" });
        await Add(new AccessUser { id_section = section.id_section, id_user = user.id_user });
        Assert.Equal("quimico", Assert.Single(await factory.Call<IProcessService, List<UserSectionViewModel>>(s => s.GetUsersFromSection(section.id_section))).username);
    }

    [Fact]
    public async Task ReturnReasons()
    {
        // The list holds the reasons whose four flags equal the ones asked.
        await Catalog<IReturnReasonService, Reason.ReturnReasonViewModel>(
            s => s.Create(new Reason.CreateViewModel { reason = "muestra hemolizada", is_sample = true }), s => s.List(is_sample: true), x => x.id_return_reason, x => x.reason, "MUESTRA HEMOLIZADA",
            (s, id) => s.Update(new Reason.UpdateViewModel { id_return_reason = id, reason = "muestra lipemica", is_sample = true }), "MUESTRA LIPEMICA", (s, id) => s.Delete(id));
        // This reason is saved with two flags, is_work_order and is_send.
        await factory.Call<IReturnReasonService>(s => s.Create(new Reason.CreateViewModel { reason = "orden duplicada", is_work_order = true, is_send = true }));
        // Asking for is_work_order alone returns nothing, because the reason also has is_send and
        // the flags must match exactly.
        Assert.Empty(await factory.Call<IReturnReasonService, List<Reason.ReturnReasonViewModel>>(s => s.List(is_work_order: true)));
        // Asking for both of its flags finds it once.
        Assert.Single(await factory.Call<IReturnReasonService, List<Reason.ReturnReasonViewModel>>(s => s.List(is_work_order: true, is_send: true)));
    }

    /// <summary>
    /// A room needs a department, and the department needs an area, so both are saved directly
    /// first.
    /// </summary>
    [Fact]
    public async Task Rooms()
    {
        var area = await Add(new Area { name = "AREA" });
        var departament = await Add(new Departament { name = "URGENCIAS", id_area = area.id_area });
        await Catalog<IRoomService, RoomViewModel>(
            s => s.Create(new RoomViewModel { name = "cubiculo 1", code = "C1", id_departament = departament.id_departament }), s => s.List(), x => x.id_room, x => x.name, "CUBICULO 1",
            (s, id) => s.Update(new RoomViewModel { id_room = id, name = "cubiculo 2", code = "C2", id_departament = departament.id_departament }), "CUBICULO 2", (s, id) => s.Delete(id));
    }

    /// <summary>
    /// checksNames is false, so no conflict is asserted for a repeated create. The projection
    /// "name|phone" shows the empty phone as "JUAN|" and the update's phone as "PEDRO|555".
    /// </summary>
    [Fact]
    public Task Sellers() => Catalog<ISellerService, Sel.SellerViewModel>(
        s => s.Create(new Sel.CreateViewModel { name = "juan", paternal_surname = "perez", maternal_surname = "soto", number_phone = "" }), s => s.List(), x => x.id_seller, x => x.name + "|" + x.number_phone, "JUAN|",
        (s, id) => s.Update(new Sel.UpdateViewModel { id_seller = id, name = "pedro", paternal_surname = "perez", maternal_surname = "soto", number_phone = "555" }), "PEDRO|555", (s, id) => s.Delete(id), checksNames: false);

    /// <summary>
    /// This service keeps names in the case given ("Cardiologia"), unlike the upper-casing
    /// catalogs.
    /// </summary>
    [Fact]
    public Task Specialties() => Catalog<ISpecialtyService, Spec.SpecialtyViewModel>(
        s => s.Create(new Spec.CreateViewModel { name = "Cardiologia" }), s => s.List(), x => x.id_specialty, x => x.name, "Cardiologia",
        (s, id) => s.Update(new Spec.UpdateViewModel { id_specialty = id, name = "Pediatria" }), "Pediatria", (s, id) => s.Delete(id));

    /// <summary>
    /// The origin refers to three parents saved directly, and the list resolves each parent's name.
    /// </summary>
    [Fact]
    public async Task SpecimenOrigins()
    {
        var specimen = await Add(new Specimen { name = "SANGRE" });
        var provenance = await Add(new SpecimenProvenance { name = "HOSPITAL" });
        var type = await Add(new TypeTransport { name = "HIELERA" });
        // No preparation is given, so name_preparation_type_transport interpolates as empty and
        // the expected text ends in "/", as in "Venosa/SANGRE/HOSPITAL/HIELERA/".
        await Catalog<ISpecimenOriginService, Origin.SpecimenOriginViewModel>(
            s => s.Create(new Origin.CreateViewModel { name = "Venosa", abbreviation = "V", id_specimen = specimen.id_specimen, id_specimen_provenance = provenance.id_specimen_provenance, id_type_transport = type.id_type_transport }),
            s => s.List(), x => x.id_specimen_origin, x => $"{x.name}/{x.name_especimen}/{x.name_specimen_provenances}/{x.name_type_transport}/{x.name_preparation_type_transport}", "Venosa/SANGRE/HOSPITAL/HIELERA/",
            (s, id) => s.Update(new Origin.UpdateViewModel { id_specimen_origin = id, name = "Capilar", abbreviation = "C", id_specimen = specimen.id_specimen, id_specimen_provenance = provenance.id_specimen_provenance, id_type_transport = type.id_type_transport }),
            "Capilar/SANGRE/HOSPITAL/HIELERA/", (s, id) => s.Delete(id));
    }

    [Fact]
    public async Task SpecimenProvenances()
    {
        await Catalog<ISpecimenProvenanceService, Prov.SpecimenProvenancesViewModel>(
            s => s.Create(new Prov.CreateViewModel { name = "domicilio", abbreviation = "dom" }), s => s.List(), x => x.id_specimen_provenance, x => x.name, "DOMICILIO",
            (s, id) => s.Update(new Prov.UpdateViewModel { id_specimen_provenance = id, name = "externo", abbreviation = "ext" }), "EXTERNO", (s, id) => s.Delete(id));
        // PISO/PI is saved directly, and its own lower-case name is then sent back to it.
        var kept = await Add(new SpecimenProvenance { name = "PISO", abbreviation = "PI" });
        // No other row is named PISO, yet the update conflicts, so this service's check counts the
        // stored values of the row being updated.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<ISpecimenProvenanceService>(s => s.Update(new Prov.UpdateViewModel { id_specimen_provenance = kept.id_specimen_provenance, name = "piso", abbreviation = "pi" })));
    }

    [Fact]
    public async Task Specimens()
    {
        await Catalog<ISpecimenService, Spm.SpecimenViewModel>(
            s => s.Create(new Spm.CreateViewModel { name = "plasma", abbreviation = "pl" }), s => s.List(), x => x.id_specimen, x => x.name, "PLASMA",
            (s, id) => s.Update(new Spm.UpdateViewModel { id_specimen = id, name = "heces", abbreviation = "he" }), "HECES", (s, id) => s.Delete(id));
        // A name or an abbreviation already taken conflicts.
        await Add(new Specimen { name = "LCR", abbreviation = "LC" });
        // The name "liquido" is new, but the abbreviation "lc" matches "LC" without regard to
        // case, and that alone conflicts.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<ISpecimenService>(s => s.Create(new Spm.CreateViewModel { name = "liquido", abbreviation = "lc" })));
    }

    [Fact]
    public async Task SubSections()
    {
        // The section "QUIMICA" lives in the sections table, apart from the area renamed "Quimica"
        // in Areas.
        var section = await NewSection("QUIMICA");
        // The projection joins the sub-section's name with its section's name, so the list must
        // resolve the parent ("LIPIDOS/QUIMICA").
        await Catalog<ISubSectionService, Sub.SubSectionViewModel>(
            s => s.Create(new Sub.CreateViewModel { id_section = section.id_section, name = "lipidos", abbreviation = "lp" }), s => s.List(), x => x.id_subsection, x => x.name + "/" + x.section, "LIPIDOS/QUIMICA",
            (s, id) => s.Update(new Sub.UpdateViewModel { id_subsection = id, id_section = section.id_section, name = "enzimas" }), "ENZIMAS/QUIMICA", (s, id) => s.Delete(id));
        // A sub-section can be created without an abbreviation.
        await factory.Call<ISubSectionService>(s => s.Create(new Sub.CreateViewModel { id_section = section.id_section, name = "electrolitos" }));
        // Only ELECTROLITOS is returned for the section, because the lipids row that became
        // ENZIMAS was deleted by Catalog.
        Assert.Equal("ELECTROLITOS", Assert.Single(await factory.Call<ISubSectionService, List<Sub.SubSectionToViewModel>>(s => s.GetRelationSubsection(section.id_section))).name);
        // Creating under an unknown section throws not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<ISubSectionService>(s => s.Create(new Sub.CreateViewModel { id_section = -1, name = "x" })));
    }

    /// <summary>
    /// Names are upper-cased on create and on update ("24 horas" becomes "24 HORAS").
    /// </summary>
    [Fact]
    public Task Times() => Catalog<ITimeService, Tm.TimeViewModel>(
        s => s.Create(new Tm.CreateViewModel { name = "24 horas" }), s => s.List(), x => x.id_time, x => x.name, "24 HORAS",
        (s, id) => s.Update(new Tm.UpdateTimeViewModel { id_time = id, name = "48 horas" }), "48 HORAS", (s, id) => s.Delete(id));

    [Fact]
    public async Task Transports()
    {
        // Transports are the sampling items of category 3.
        var syringe = await Add(new SamplingItem { name = "Jeringa", id_sampling_items_category = 1 });
        // Transport names are kept in the case given ("Hielera").
        await Catalog<ITransportService, TransportView>(
            s => s.Create(new TransportView { name = "Hielera", code = "H1" }), s => s.List(), x => x.id_transport, x => x.name, "Hielera",
            (s, id) => s.Update(new TransportView { id_transport = id, name = "Caja termica", code = "H2" }), "Caja termica", (s, id) => s.Delete(id));
        // After Catalog's delete the list is empty, so the category-1 syringe is never listed as a
        // transport; this holds only while no other test leaves a transport in the shared
        // database.
        Assert.Empty(await factory.Call<ITransportService, List<TransportView>>(s => s.List()));
        // an item of another category is not a transport to delete
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<ITransportService>(s => s.Delete(syringe.id_sampling_item)));
        // The refused delete leaves the syringe row in place.
        Assert.NotNull(await factory.Data(db => db.SamplingItems.FindAsync(syringe.id_sampling_item).AsTask()));
    }

    [Fact]
    public async Task TypePrecodedTexts()
    {
        // Names are kept in the case given ("Morfologia").
        await Catalog<ITypePrecodedTextService, TypeText.TypePrecodedTextViewModel>(
            s => s.Create(new TypeText.CreateViewModel { name = "Morfologia" }), s => s.List(), x => x.id_type_precoded_text, x => x.name, "Morfologia",
            (s, id) => s.Update(new TypeText.UpdateViewModel { id_type_precoded_text = id, name = "Nota" }), "Nota", (s, id) => s.Delete(id));
        // A rename onto a stored name with capitals conflicts.
        await Add(new TypePrecodedText { name = "Morfologia" });
        // Catalog has already deleted the service-made "Morfologia", so a second one is saved
        // directly for the rename below to collide with.
        var other = await Add(new TypePrecodedText { name = "Comentario" });
        // Renaming "Comentario" onto the stored "Morfologia" conflicts.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<ITypePrecodedTextService>(s => s.Update(new TypeText.UpdateViewModel { id_type_precoded_text = other.id_type_precoded_text, name = "Morfologia" })));
    }

    [Fact]
    public async Task TypeTransports()
    {
        // Names are kept in the case given ("Ambiente").
        await Catalog<ITypeTransportService, TypeTr.TypeTransportViewModel>(
            s => s.Create(new TypeTr.CreateViewModel { name = "Ambiente", code = "A" }), s => s.List(), x => x.id_type_transport, x => x.name, "Ambiente",
            (s, id) => s.Update(new TypeTr.UpdateViewModel { id_type_transport = id, name = "Refrigerado", code = "R" }), "Refrigerado", (s, id) => s.Delete(id));
        // Create without a code is accepted, and the returned type supplies the id for the
        // preparation saved next.
        var type = await factory.Call<ITypeTransportService, TypeTr.TypeTransportViewModel>(s => s.Create(new TypeTr.CreateViewModel { name = "Congelado" }));
        await Add(new PreparationTypeTransport { id_type_transport = type.id_type_transport, name = "Hielo seco" });
        // GetPreparations lists the single preparation saved directly for this type, by name.
        Assert.Equal("Hielo seco", Assert.Single(await factory.Call<ITypeTransportService, List<TypeTr.PreparationsTypeTransportViewModel>>(s => s.GetPreparations(type.id_type_transport))).name);
        // A rename onto a stored name with capitals conflicts, as in Create.
        await Add(new TypeTransport { name = "Ambiente" });
        // Renaming "Congelado" onto the directly saved "Ambiente" conflicts.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<ITypeTransportService>(s => s.Update(new TypeTr.UpdateViewModel { id_type_transport = type.id_type_transport, name = "Ambiente" })));
    }

    /// <summary>
    /// The update keeps the row's own abbreviation "g" and passes, so the row's own abbreviation
    /// doesn't count as a clash; the unit text is kept as given ("g/l").
    /// </summary>
    [Fact]
    public Task Units() => Catalog<IUnitService, Un.UnitViewModel>(
        s => s.Create(new Un.CreateViewModel { unit = "Gramos", abbreviation = "g" }), s => s.List(), x => x.id_unit, x => x.unit, "Gramos",
        (s, id) => s.Update(new Un.UpdateViewModel { id_unit = id, unit = "g/l", abbreviation = "g" }), "g/l", (s, id) => s.Delete(id));
}
