/*
 * Runs the catalog, machine, rack, price, conversion, agreement and CFDI services through the
 * shared KernelFactory fixture. Each test inserts the rows it needs with the Add helpers, calls
 * one service through factory.Call, and checks either the returned view models or rows read back
 * through factory.Data. The services tested here upper-case names in several places, refuse
 * duplicates ignoring case with a conflict exception, and report unknown ids as not found, and the
 * tests fix each of these behaviours in place. The fixture is one instance for the whole class, so
 * rows are kept apart by unique codes, names or branches, and list checks filter down to the
 * test's own rows. The price, production-cost and agreement tests check how a new dated row closes
 * the previous one and how a payment is spread over periods.
 */
using Kernel.Domain.DTO.Apis.Machine;
using Kernel.Domain.DTO.Configuration.AgreementPayment;
using Kernel.Domain.DTO.Configuration.Cfdi.SettingsSeriesFolios;
using Kernel.Domain.DTO.Configuration.Racks;
using Kernel.Domain.DTO.Configuration.SocialGender;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Interfaces.Cfdi;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.CfdiCatalogs;
using Kernel.Entities.Security;
using Microsoft.EntityFrameworkCore;
using Xunit;
using CostDto = Kernel.Domain.DTO.Configuration.ExamProductionCost;
using MachineDto = Kernel.Domain.DTO.Configuration.Machine;
using ModelDto = Kernel.Domain.DTO.Configuration.MachineModel;
using ModelApi = Kernel.Domain.DTO.Apis.MachineModel;
using PriceDto = Kernel.Domain.DTO.Configuration.Price;
using ProfitDto = Kernel.Domain.DTO.Configuration.ProfitPercentage;
using UnitDto = Kernel.Domain.DTO.Configuration.UnitConversions;

namespace Kernel.Tests;

/// <summary>Machines, racks, prices, unit conversion, read-only lists, CFDI catalogs.</summary>
public class ListsAndPricesTests : IClassFixture<KernelFactory>
{
    /// <summary>
    /// One factory serves the whole class through IClassFixture, so rows added by one test are
    /// visible to the others.
    /// </summary>
    private readonly KernelFactory factory;
    public ListsAndPricesTests(KernelFactory factory) => this.factory = factory;

    /// <summary>
    /// Adds and saves in one data scope and returns the same entity; the save has set its generated
    /// key, so callers can use its id right away as a foreign key.
    /// </summary>
    private Task<T> Add<T>(T row) where T : class =>
        factory.Data(async db => { db.Add(row); await db.SaveChangesAsync(); return row; });

    /// <summary>
    /// Creates the commercial line and state the branch needs; the optional dalvetix value is
    /// stored as the branch's external id for the API variants.
    /// </summary>
    private async Task<Branch> AddBranch(string name, int? dalvetix = null)
    {
        var line = await Add(new CommercialLine { short_name = "CL " + name, long_name = "Line " + name, rfc = "XAXX010101000", theme_color = "#000" });
        var state = await Add(new State { name = "State " + name });
        return await Add(new Branch { id_commercial_line = line.id_commercial_line, id_state = state.id_state, name = name, code = name, number_phone = "1", email = "b@x", address = "a", colony = "c", url = "", name_responsible = "r", status = "pendiente", id_dalvetix_branch = dalvetix });
    }

    /// <summary>
    /// Each exam gets its own section, specimen and provenance; referenced marks an exam whose
    /// price the service refuses without an external laboratory.
    /// </summary>
    private async Task<Exam> AddExam(string code, bool referenced = false)
    {
        var section = await Add(new Section { name = "Sec " + code, abbreviation = "S" });
        var specimen = await Add(new Specimen { name = "Blood" });
        var provenance = await Add(new SpecimenProvenance { name = "Vein" });
        return await Add(new Exam { id_section = section.id_section, id_specimen = specimen.id_specimen, id_specimen_provenance = provenance.id_specimen_provenance, code = code, alias = code, name = "exam " + code, abbreviation = code, is_referenced = referenced });
    }

    [Fact]
    public async Task Machines_CreateListUpdateDelete_WithDuplicateAndUnknownChecks()
    {
        var branch = await AddBranch("MACH");
        var section = await Add(new Section { name = "Hematology", abbreviation = "HEM" });
        var model = await Add(new MachineModel { brand = "ACME", model = "X1" });
        // Returns a fresh request on each call, so every use starts from the same model, branch,
        // section and serial.
        MachineDto.CreateViewModel create() => new() { id_machine_model = model.id_machine_model, id_branch = branch.id_branch, id_section = section.id_section, serial_number = "sn-1" };

        await factory.Call<IMachineService>(s => s.Create(create()));
        // Filtered to this branch because machines from other tests share the list; the serial
        // comes back upper-cased.
        var machine = Assert.Single(await factory.Call<IMachineService, List<MachineDto.MachineViewModel>>(s => s.List()), m => m.id_branch == branch.id_branch);
        // Listed with its own status, whatever its model's.
        Assert.Equal(("SN-1", "ACME / X1", "MACH", "Hematology", true), (machine.serial_number, machine.name_machine_model, machine.name_branch, machine.name_section, machine.status));

        // Same serial in another case, same model and branch: refused.
        var again = create(); again.serial_number = "Sn-1";
        // The duplicate check ignores case: "Sn-1" clashes with the stored "SN-1".
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IMachineService>(s => s.Create(again)));
        // An update that changes nothing is refused; a changed serial is stored as given.
        var update = new MachineDto.UpdateViewModel { id_machine = machine.id_machine, id_machine_model = model.id_machine_model, id_branch = branch.id_branch, id_section = section.id_section, serial_number = "sn-1" };
        // The same serial, model, branch and section as stored counts as no change and is a
        // conflict.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IMachineService>(s => s.Update(update)));
        update.serial_number = "sn-2";
        await factory.Call<IMachineService>(s => s.Update(update));
        // Read straight from the table to show the update kept the lower case.
        Assert.Equal("sn-2", await factory.Data(db => db.Machine.Where(m => m.id_machine == machine.id_machine).Select(m => m.serial_number).SingleAsync()));

        await factory.Call<IMachineService>(s => s.Delete(machine.id_machine));
        // After deletion, a second delete of the same id is not found, and so is an update of it.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IMachineService>(s => s.Delete(machine.id_machine)));
        update.id_machine = machine.id_machine;
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IMachineService>(s => s.Update(update)));
    }

    [Fact]
    public async Task Machines_ApiVariants_ByExternalIds()
    {
        // External ids link branch, section, model and machine; the API calls never pass internal
        // ids.
        var branch = await AddBranch("MAPI", dalvetix: 301);
        await Add(new Section { name = "Chemistry", abbreviation = "CHE", id_dalvetix_section = 302 });
        // The model is active, so it can take the machine.
        await Add(new MachineModel { brand = "BETA", model = "B1", id_dalvetix_machine_model = 303, status = true });
        var item = new ListArrayMachines { id_dalvetix_machine = 304, id_dalvetix_machine_model = 303, id_dalvetix_branch = 301, id_dalvetix_section = 302, serial_number = "api-1", bandera = 1 };
        // CreateAPI resolves each external id to its row and creates the machine as active.
        await factory.Call<IMachineService>(s => s.CreateAPI(new MachineCreateViewApi { branch_machine = new() { item } }));
        // Blocks on the query and runs it again on every call, so each assert reads the current
        // row.
        Machine Read() => factory.Data(db => db.Machine.SingleAsync(m => m.id_dalvetix_machine == 304)).Result;
        // As with Create, the serial is upper-cased on creation.
        Assert.Equal(("API-1", true, branch.id_branch), (Read().serial_number, Read().status_machine, Read().id_branch));

        // Only "1" activates: UpdateAPI with "0" deactivates, DeleteApi with "1" reactivates.
        var change = new ListArrayMachinesUpdate { id_dalvetix_machine = 304, id_dalvetix_machine_model = 303, id_dalvetix_branch = 301, id_dalvetix_section = 302, serial_number = "api-2", status_machine = "0" };
        await factory.Call<IMachineService>(s => s.UpdateAPI(new UpdateViewModelAPI { branch_machine = new() { change } }));
        // UpdateAPI stores the serial as given, not upper-cased, and status "0" sets
        // status_machine to false.
        Assert.Equal(("api-2", false), (Read().serial_number, Read().status_machine));
        await factory.Call<IMachineService>(s => s.DeleteApi(new UpdateStatusMachineView { id_dalvetix_machine = 304, status_machine = "1" }));
        Assert.True(Read().status_machine);

        item.serial_number = "API-2";
        // "API-2" clashes with the stored "api-2" ignoring case.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IMachineService>(s => s.CreateAPI(new MachineCreateViewApi { branch_machine = new() { item } })));
        // An unknown external machine id is not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IMachineService>(s => s.DeleteApi(new UpdateStatusMachineView { id_dalvetix_machine = 999 })));
        change.id_dalvetix_section = 999;
        // An unknown external section id on update is not found either.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IMachineService>(s => s.UpdateAPI(new UpdateViewModelAPI { branch_machine = new() { change } })));
    }

    [Fact]
    public async Task MachineModels_TableByBranchAndApiVariants()
    {
        var branch = await AddBranch("MMOD");
        var section = await Add(new Section { name = "Urine", abbreviation = "URI" });
        var brand = await Add(new Brand { name = "GAMMA", id_dalvetix_brand = 77 });
        // The brand and model are in lower case, with external brand 77, which is the id of the
        // brand row added just above.
        var create = new ModelDto.CreateViewModel { brand = "gamma", model = "g1", id_dalvetix_brand = 77, id_dalvetix_machine_model = 900, status = "1" };
        await factory.Call<IMachineModelService>(s => s.CreateAPI(create));
        var model = await factory.Data(db => db.MachineModel.SingleAsync(m => m.id_dalvetix_machine_model == 900));
        // Both names come back upper-cased, id_brand points at the brand row with external id 77,
        // and status "1" is true.
        Assert.Equal(("GAMMA", "G1", brand.id_brand, true), (model.brand, model.model, model.id_brand, model.status));

        // Same brand and model in another case, or a status other than "1"/"0": refused.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IMachineModelService>(s => s.Create(new ModelDto.CreateViewModel { brand = "Gamma", model = "G1" })));
        create.model = "g2"; create.status = "yes";
        // "g2" is a new model, but "yes" is not an accepted status.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IMachineModelService>(s => s.CreateAPI(create)));
        // A model made by Create is listed, and Update reaches it by its own id, not another row.
        await factory.Call<IMachineModelService>(s => s.Create(new ModelDto.CreateViewModel { brand = "sigma", model = "xs-500i" }));
        // Lists only the models of this test's two brands, since the list is shared.
        Task<List<ModelDto.MachineModelViewModel>> models() => factory.Call<IMachineModelService, List<ModelDto.MachineModelViewModel>>(async s => (await s.List()).Where(m => m.brand is "GAMMA" or "SIGMA").ToList());
        var web = Assert.Single(await models(), m => m.model == "XS-500I");
        // Update renames the SIGMA model in place by its internal id.
        await factory.Call<IMachineModelService>(s => s.Update(new ModelDto.UpdateViewModel { id_machine_model = web.id_machine_model, brand = "sigma", model = "xs-600" }));
        // The GAMMA model is left untouched by the update.
        Assert.Equal(new[] { "G1", "XS-600" }, (await models()).Select(m => m.model).Order());
        // Saving a model's own brand and model again is not counted as a clash with itself.
        await factory.Call<IMachineModelService>(s => s.Update(new ModelDto.UpdateViewModel { id_machine_model = web.id_machine_model, brand = "sigma", model = "xs-600" })); // its own brand and model
        // Taking the brand and model of another row is refused.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IMachineModelService>(s => s.Update(new ModelDto.UpdateViewModel { id_machine_model = web.id_machine_model, brand = "gamma", model = "g1" })));
        // One machine on the SIGMA model places that model at this branch as well.
        await Add(new Machine { id_machine_model = web.id_machine_model, id_branch = branch.id_branch, id_section = section.id_section, serial_number = "W" });

        for (var i = 0; i < 2; i++)
            await Add(new Machine { id_machine_model = model.id_machine_model, id_branch = branch.id_branch, id_section = section.id_section, serial_number = "S" + i });
        // ListTable gives one row per model with its branch and the count of its machines, here
        // the two just added.
        var row = Assert.Single(await factory.Call<IMachineModelService, List<ModelDto.MachineModelTableViewModel>>(s => s.ListTable()), r => r.id_machine_model == model.id_machine_model);
        Assert.Equal(("MMOD", 2), (row.name_branch, row.total_count));
        var byBranch = await factory.Call<IMachineModelService, List<ModelDto.GetMachineModelByCompanyModel>>(s => s.GetMachineModelByBranchModel(branch.id_branch));
        // Each model reads "[ BRAND ] MODEL".
        Assert.Equal(new[] { "[ GAMMA ] G1", "[ SIGMA ] XS-600" }, byBranch.Select(x => x.name_machine_model));

        // Found by external model id 900; brand 5 and status "0" replace the stored values, and
        // the names are again upper-cased.
        await factory.Call<IMachineModelService>(s => s.UpdateAPI(new ModelDto.UpdateViewModel { id_dalvetix_machine_model = 900, id_dalvetix_brand = 5, brand = "delta", model = "d1", status = "0" }));
        var api = Assert.Single(await factory.Call<IMachineModelService, List<ModelApi.MachineModelViewModelApi>>(s => s.ListApi()), m => m.id_dalvetix_machine_model == 900);
        Assert.Equal(("DELTA", "D1", 5, false), (api.brand, api.model, api.id_dalvetix_brand, api.status));
        Task<bool> listed() => factory.Call<IMachineModelService, bool>(async s => (await s.List()).Any(m => m.id_machine_model == model.id_machine_model));
        // List leaves out a model whose status is false.
        Assert.False(await listed());
        await factory.Call<IMachineModelService>(s => s.UpdateStatusAPI(new ModelApi.UpdateStatus { id_dalvetix_machine_model = 900, status = "1" }));
        // UpdateStatusAPI with "1" brings it back.
        Assert.True(await listed());

        // DeleteAPI takes the external id, while Delete takes the internal one.
        await factory.Call<IMachineModelService>(s => s.DeleteAPI(900));
        await factory.Call<IMachineModelService>(s => s.Delete(web.id_machine_model));
        Assert.DoesNotContain(await models(), m => m.id_machine_model == web.id_machine_model);
        // Once deleted, id 900 is not found by either API call.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IMachineModelService>(s => s.DeleteAPI(900)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IMachineModelService>(s => s.UpdateStatusAPI(new ModelApi.UpdateStatus { id_dalvetix_machine_model = 900, status = "1" })));
    }

    [Fact]
    public async Task Racks_CrudAndActiveUse()
    {
        // The name is upper-cased on creation.
        await factory.Call<IRackService>(s => s.Create(new RackViewModel { name = "rack a", code = "R-A", slots = 10 }));
        // A name clash ignoring case is refused even with a different code.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IRackService>(s => s.Create(new RackViewModel { name = "RACK A", code = "R-B" })));
        // Assert.Single needs this to be the only rack listed.
        var rack = Assert.Single(await factory.Call<IRackService, List<RackViewModel>>(s => s.List()));
        Assert.Equal(("RACK A", "R-A", 10), (rack.name, rack.code, rack.slots));
        var free = await factory.Call<IRackService, RackViewModel>(s => s.GetRackFromId(rack.id_rack));
        // A rack with no open use is available and has no nims.
        Assert.True(free.available);
        Assert.Empty(free.nims);

        // An open use (end_time null): the nims of the newest tracking row's process are given.
        var use = await Add(new RackAvailable { id_rack = rack.id_rack, actual_id_process = 3, actual_position_process = 2, next_id_process = 4, next_position_process = 5, init_time = DateTime.Now });
        await Add(new Tracking { nim = "N1", id_process = 3, id_rack_available = use.id_rack_available, init_time = DateTime.Now });
        await Add(new Tracking { nim = "N2", id_process = 2, id_rack_available = use.id_rack_available, init_time = DateTime.Now });
        await Add(new Tracking { nim = "N3", id_process = 3, id_rack_available = use.id_rack_available, init_time = DateTime.Now });
        var busy = await factory.Call<IRackService, RackViewModel>(s => s.GetRackFromCode("R-A"));
        Assert.Equal((false, 3, 2, 4, 5), (busy.available, busy.actual_id_process, busy.actual_position_process, busy.next_id_process, busy.next_position_process));
        // The newest tracking row, N3, is on process 3, so N3 and N1 (both process 3) are given
        // newest first and N2 (process 2) is left out.
        Assert.Equal(new[] { "N3", "N1" }, busy.nims);
        // FinishRack closes the open use, and the rack is available again.
        await factory.Call<IRackService>(s => s.FinishRack(rack.id_rack));
        Assert.True((await factory.Call<IRackService, RackViewModel>(s => s.GetRackFromId(rack.id_rack))).available);

        await factory.Call<IRackService>(s => s.Update(new RackViewModel { id_rack = rack.id_rack, name = "rack b", code = "R-B", slots = 12 }));
        // Update upper-cases the new name and makes the rack reachable by its new code.
        Assert.Equal("RACK B", (await factory.Call<IRackService, RackViewModel>(s => s.GetRackFromCode("R-B"))).name);
        await factory.Call<IRackService>(s => s.Create(new RackViewModel { name = "rack c", code = "R-C" }));
        var unused = (await factory.Call<IRackService, RackViewModel>(s => s.GetRackFromCode("R-C"))).id_rack;
        // A rack that was never used can be deleted; afterwards delete, lookup by code and update
        // all report not found.
        await factory.Call<IRackService>(s => s.Delete(unused));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IRackService>(s => s.Delete(unused)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IRackService, RackViewModel>(s => s.GetRackFromCode("R-C")));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IRackService>(s => s.Update(new RackViewModel { id_rack = unused, name = "x" })));
    }

    [Fact]
    public async Task Prices_NewPriceClosesThePreviousOne_ListsWithCurvesAndTax()
    {
        var rate = await Add(new Rate { name = "General" });
        var profile = await Add(new Profile { name = "perfil", abbreviation = "PF" });
        // A start well in the future, so the rule against past starts does not reject these
        // creates.
        var from = new DateTime(2031, 1, 1);
        // id_exam 0 together with a profile id makes this a profile price.
        PriceDto.CreateViewModel price(DateTime start, decimal amount) => new() { id_rate = rate.id_rate, id_profile = profile.id_profile, id_exam = 0, price = amount, from = start };
        var first = price(from, 100);
        first.curves = new() { new PriceDto.CurveViewModel { number_sampling = 1, price = 10 } };
        await factory.Call<IPriceService>(s => s.Create(first));
        // The new price a year later closes the first one at the second before it starts.
        await factory.Call<IPriceService>(s => s.Create(price(from.AddYears(1), 120)));

        // The search "perf" matches the profile's name, and with pagination off every row is
        // returned.
        var page = await factory.Call<IPriceService, Kernel.Domain.DTO.PageResult<PriceDto.PriceViewModel>>(s => s.List(rate.id_rate, new IPaginationUtility { EnablePagination = false }, "perf"));
        Assert.Equal(2, page.total_records);
        // Dates come back as formatted text, and the profile reads as its abbreviation followed by
        // its upper-cased name.
        Assert.Equal(("2031-01-01 00:00:00", "2031-12-31 23:59:59", "PF PERFIL"), (page.results[0].from, page.results[0].to, page.results[0].name_profile));
        // "Sin definir" stands for an open end.
        Assert.Equal("Sin definir", page.results[1].to);
        // The curve entered with the first price is listed with it.
        Assert.Equal(10m, Assert.Single(page.results[0].curvePrices).price);
        // A search that matches nothing gives zero records rather than an error.
        Assert.Equal(0, (await factory.Call<IPriceService, Kernel.Domain.DTO.PageResult<PriceDto.PriceViewModel>>(s => s.List(rate.id_rate, new IPaginationUtility(), "nothing"))).total_records);

        var dashboard = await factory.Call<IPriceService, Kernel.Domain.DTO.PageResult<PriceDto.PriceDashboardViewModel>>(s => s.ListPrice(rate.id_rate, new IPaginationUtility { EnablePagination = true, Size = 1 }));
        // A page size of 1 over two rows gives two pages, with page 2 as the next one.
        Assert.Equal((2, 2, (int?)2), (dashboard.total_records, dashboard.total_pages, dashboard.next_page));
        // The dashboard row carries the tax setting: enabled, at 16.
        Assert.Equal((true, 16.0), (dashboard.results[0].config_iva, dashboard.results[0].value_iva));

        // A start in the past is refused; unknown ids are not found; a referenced exam needs an external laboratory.
        var id = page.results[1].id_price;
        // Moving a price to start yesterday is refused.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IPriceService>(s => s.Update(new PriceDto.UpdateViewModel { id_price = id, id_rate = rate.id_rate, from = DateTime.Now.AddDays(-1) })));
        await factory.Call<IPriceService>(s => s.Delete(id));
        // The deleted price is then not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IPriceService>(s => s.Delete(id)));
        var exam = await AddExam("REF", referenced: true);
        // Switched from the profile to the referenced exam; with no external laboratory given,
        // creation is refused.
        var referenced = price(from, 50); referenced.id_profile = 0; referenced.id_exam = exam.id_exam;
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IPriceService>(s => s.Create(referenced)));
    }

    [Fact]
    public async Task UnitConversions_ConvertAndLinkedUnits_WithPairChecks()
    {
        var kg = await Add(new Unit { unit = "kilogram", abbreviation = "kg" });
        var g = await Add(new Unit { unit = "gram", abbreviation = "g" });
        var lb = await Add(new Unit { unit = "pound", abbreviation = "lb" });
        // Conversions are directed: kg to g by 1000, and kg to lb by 2.2.
        var created = await factory.Call<IUnitConversionService, UnitDto.ResultCreateUnitConversionViewModel>(s => s.Create(new UnitDto.CreateViewModel { id_unit_from = kg.id_unit, id_unit_to = g.id_unit, conversion_factor = 1000 }));
        await factory.Call<IUnitConversionService, UnitDto.ResultCreateUnitConversionViewModel>(s => s.Create(new UnitDto.CreateViewModel { id_unit_from = kg.id_unit, id_unit_to = lb.id_unit, conversion_factor = 2.2 }));

        // 2.5 kg × 1000 = 2500 g.
        Assert.Equal(2500, await factory.Call<IUnitConversionService, double>(s => s.ConvertUnit(kg.id_unit, g.id_unit, 2.5)));
        // Without an amount, the call only says whether that direction has a conversion.
        Assert.True(await factory.Call<IUnitConversionService, bool>(s => s.ConvertUnit(kg.id_unit, g.id_unit)));
        // Only kg→g is stored, so g→kg has none.
        Assert.False(await factory.Call<IUnitConversionService, bool>(s => s.ConvertUnit(g.id_unit, kg.id_unit)));
        // Converting an amount in a direction with no conversion is a conflict, not a computed
        // inverse.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IUnitConversionService, double>(s => s.ConvertUnit(g.id_unit, kg.id_unit, 1)));
        // GetLinkedUnits lists every unit that kg converts to.
        var linked = await factory.Call<IUnitConversionService, List<UnitDto.UnitToViewModel>>(s => s.GetLinkedUnits(kg.id_unit));
        Assert.Equal(new[] { "g", "lb" }, linked.Select(x => x.abbreviation_unit_to).OrderBy(x => x));
        var row = Assert.Single(await factory.Call<IUnitConversionService, List<UnitDto.UnitConversionViewModel>>(s => s.List()), x => x.id_unit_to == g.id_unit);
        // The list shows unit names, not abbreviations.
        Assert.Equal(("kilogram", "gram"), (row.name_unit_from, row.name_unit_to));

        // The same ordered pair twice is refused, on create and on moving another row onto it.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IUnitConversionService, UnitDto.ResultCreateUnitConversionViewModel>(s => s.Create(new UnitDto.CreateViewModel { id_unit_from = kg.id_unit, id_unit_to = g.id_unit })));
        // Moving the kg→g row onto kg→lb clashes with the pair already stored.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IUnitConversionService>(s => s.Update(new UnitDto.UpdateViewModel { id_unit_conversion = created.id_unit_conversion, id_unit_from = kg.id_unit, id_unit_to = lb.id_unit, conversion_factor = 1 })));
        // Keeping its own pair is allowed, and only the factor changes.
        await factory.Call<IUnitConversionService>(s => s.Update(new UnitDto.UpdateViewModel { id_unit_conversion = created.id_unit_conversion, id_unit_from = kg.id_unit, id_unit_to = g.id_unit, conversion_factor = 100 }));
        // With factor 100: 2.5 × 100 = 250.
        Assert.Equal(250, await factory.Call<IUnitConversionService, double>(s => s.ConvertUnit(kg.id_unit, g.id_unit, 2.5)));
        // After deletion, a second delete of the same id is not found.
        await factory.Call<IUnitConversionService>(s => s.Delete(created.id_unit_conversion));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IUnitConversionService>(s => s.Delete(created.id_unit_conversion)));
    }

    /// <summary>
    /// Builds everything an Agreement needs (line, turn, company, pay and financing methods) plus a
    /// user to record payments; the contract number is also used as the company code.
    /// </summary>
    private async Task<(Agreement, int user)> AddAgreement(string contract)
    {
        var line = await Add(new CommercialLine { short_name = "AG", long_name = "Agreements", rfc = "XAXX010101000", theme_color = "#000" });
        var turn = await Add(new CompanyTurn { code = "T", name = "Turn" });
        var company = await Add(new Company { id_company_turn = turn.id_company_turn, code = contract, name = "Company " + contract });
        var pay = await Add(new PayMethod { name = "Cash" });
        var financing = await Add(new FinancingMethods { name = "CREDITO" });
        var user = await Add(new User { name = "Ana", paternal_surname = "Paz", maternal_surname = "Rey" });
        var agreement = await Add(new Agreement { id_commercial_line = line.id_commercial_line, id_company = company.id_company, id_pay_method = pay.id_pay_method, id_financing_methods = financing.id_financing_methods, contract_number = contract, validity = DateTime.Now });
        return (agreement, user.id_user);
    }

    private async Task<AgreementPeriod> AddPeriod(Agreement agreement, DateTime? to, decimal owed)
    {
        // The period opens two months back; a null to makes it the open period, and only a closed
        // one requires payment.
        var period = await Add(new AgreementPeriod { id_agreement = agreement.id_agreement, from = DateTime.Now.AddMonths(-2), to = to, payment_required = to != null });
        // The amount owed is booked as a negative transaction on the period.
        await Add(new AgreementTransaction { id_agreement = agreement.id_agreement, id_agreement_period = period.id_agreement_period, amount = -owed, id_type_agreement_transaction = (await Add(new TypeAgreementTransaction { name = "Sale" })).id_type_agreement_transaction });
        return period;
    }

    [Fact]
    public async Task AgreementPayments_SpreadOverOpenPeriods_OldestFirst()
    {
        var (agreement, user) = await AddAgreement("C-1");
        var closed = await AddPeriod(agreement, DateTime.Now.AddMonths(-1), 200);
        var current = await AddPeriod(agreement, null, 300);
        // Pays 250 against 200 owed on the closed period and 300 on the open one.
        await factory.Call<IAgreementPaymentService>(s => s.Create(new CreateAgreementPaymentViewModel { id_agreement = agreement.id_agreement, id_user = user, amount = 250 }));

        // 200 settles the closed period (marked paid), the remaining 50 goes to the open one.
        var booked = await factory.Data(db => db.AgreementPaymentPeriod.OrderBy(p => p.id_agreement_period).Select(p => p.amount).ToListAsync());
        Assert.Equal(new[] { 200m, 50m }, booked);
        // The closed period, now fully paid, gets a payment_at.
        Assert.NotNull((await factory.Data(db => db.AgreementPeriod.SingleAsync(p => p.id_agreement_period == closed.id_agreement_period))).payment_at);
        // The company's agreements, each with its payment-period rows, here the two just booked.
        var byClient = Assert.Single(await factory.Call<IAgreementPaymentService, List<ListAgreementByClient>>(s => s.ListAgreements(agreement.id_company.Value)));
        Assert.Equal(("C-1", 2), (byClient.code_agreement, byClient.ListPayments.Count));
        // The period at position 1 in id order, though paying it moved its row in the table.
        var first = Assert.Single(await factory.Call<IAgreementPaymentService, List<ListAgreementPayment>>(s => s.List(agreement.id_agreement, 1)));
        // The user's full name is joined from its three parts.
        Assert.Equal((200m, "Ana Paz Rey"), (first.amount, first.name_user));

        // An excess on a closed last period rolls the whole payment back.
        var (other, _) = await AddAgreement("C-2");
        // A single closed period owing 100, with no open period after it.
        await AddPeriod(other, DateTime.Now.AddMonths(-1), 100);
        // 150 against 100 owed leaves 50 with no open period to take it, and this is reported as
        // not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IAgreementPaymentService>(s => s.Create(new CreateAgreementPaymentViewModel { id_agreement = other.id_agreement, id_user = user, amount = 150 })));
        // Only the first agreement's payment exists, because the refused one left no row.
        Assert.Equal(1, await factory.Data(db => db.AgreementPayments.CountAsync()));

        // Deleting the payment clears the paid mark on the closed period.
        await factory.Call<IAgreementPaymentService>(s => s.Delete(first.id_agreement_payment));
        Assert.Null((await factory.Data(db => db.AgreementPeriod.SingleAsync(p => p.id_agreement_period == closed.id_agreement_period))).payment_at);
        // A second delete of the same payment is not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IAgreementPaymentService>(s => s.Delete(first.id_agreement_payment)));
    }

    [Fact]
    public async Task ExamProductionCosts_NewCostClosesThePrevious_StartedOnesStay()
    {
        var exam = await AddExam("EPC");
        await factory.Call<IExamProductionCostService>(s => s.Create(new CostDto.CreateViewModel { id_exam = exam.id_exam, cost = 10 }));
        // A second cost for the same exam, created after the first.
        await factory.Call<IExamProductionCostService>(s => s.Create(new CostDto.CreateViewModel { id_exam = exam.id_exam, cost = 12 }));
        var costs = await factory.Call<IExamProductionCostService, List<CostDto.ExamProductionCostViewModel>>(s => s.List(exam.id_exam));
        // The costs are listed newest first.
        Assert.Equal(new decimal[] { 12, 10 }, costs.Select(c => c.cost));
        // The current cost has no end.
        Assert.Null(costs[0].to);
        // The older cost ends before the newer one starts.
        Assert.True(costs[1].to < costs[0].from);

        // The current cost is not deleted; the service answers with estatus "error" instead of
        // throwing.
        var deleted = await factory.Call<IExamProductionCostService, CostDto.DetailViewModel>(s => s.Delete(costs[0].id_exam_production_cost));
        Assert.Equal("error", deleted.estatus);
        // The closed, older cost can be updated.
        var updated = await factory.Call<IExamProductionCostService, CostDto.DetailViewModel>(s => s.Update(new CostDto.UpdateViewModel { id_exam_production_cost = costs[1].id_exam_production_cost, id_exam = exam.id_exam, cost = 15 }));
        Assert.Equal("success", updated.estatus);
        // After the update, the first listed cost is 15.
        Assert.Equal(15m, (await factory.Call<IExamProductionCostService, List<CostDto.ExamProductionCostViewModel>>(s => s.List(exam.id_exam)))[0].cost);
        // Unknown ids throw not found on delete and on update alike.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IExamProductionCostService, CostDto.DetailViewModel>(s => s.Delete(-1)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IExamProductionCostService, CostDto.DetailViewModel>(s => s.Update(new CostDto.UpdateViewModel { id_exam_production_cost = -1 })));
    }

    [Fact]
    public async Task ProfitPercentages_NewRowOnlyWhenThePercentageChanges()
    {
        Task<ProfitDto.DetailViewModel> create(decimal percentage) => factory.Call<IProfitPercentageService, ProfitDto.DetailViewModel>(s => s.Create(new ProfitDto.CreateViewModel { percentage = percentage }));
        // estatus 1 means a row was added.
        Assert.Equal(1, (await create(30)).estatus);
        var same = await create(30);
        // Repeating the current percentage adds nothing, and the answer is estatus 0 with an empty
        // message.
        Assert.Equal((0, ""), (same.estatus, same.mensaje));
        Assert.Equal(1, (await create(35)).estatus);
        // List gives only the newest percentage.
        Assert.Equal(35m, (await factory.Call<IProfitPercentageService, ProfitDto.ProfitPercentageViewModel>(s => s.List())).percentage);
        // Two rows in all, since the repeated 30 added none.
        Assert.Equal(2, await factory.Data(db => db.ProfitPercentage.CountAsync()));
    }

    [Fact]
    public async Task SocialGenders_CreateList_NameUniqueIgnoringCase()
    {
        // Create returns the new id.
        var id = await factory.Call<ISocialGenderService, int>(s => s.Create(new SocialGenderView { name_genderc = "no binario", abreviaturac = "NB", descripcion = "d" }));
        var row = Assert.Single(await factory.Call<ISocialGenderService, List<SocialGenderList>>(s => s.List()), x => x.id_social_gender == id);
        // The name is upper-cased, and abreviaturac comes back as abrev.
        Assert.Equal(("NO BINARIO", "NB"), (row.name_social_gender, row.abrev));
        // A name clash ignoring case is refused.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<ISocialGenderService, int>(s => s.Create(new SocialGenderView { name_genderc = "No Binario" })));
    }

    [Fact]
    public async Task ReadOnlyLists_GiveTheirRowsInTheirOrder()
    {
        await Add(new BloodType { blood_type = "O+" });
        await Add(new CompanyTurn { code = "2", name = "Retail" });
        await Add(new CompanyTurn { code = "1", name = "Health" });
        await Add(new FinancingMethods { name = "SALDO" });
        var additional = await Add(new Additional { code = "AD", name = "Delivery", price = 50 });
        await Add(new WorkOrderPriority { name = "Normal", priority = 1 });
        await Add(new WorkOrderPriority { name = "Urgent", priority = 9 });
        await Add(new TypeRate { name = "MEMBRESIAS", abbreviation = "MEM" });

        Assert.Equal("O+", Assert.Single(await factory.Call<IBloodTypeService, List<Kernel.Domain.DTO.Configuration.BloodType.ListBloodTypeViewModel>>(s => s.List())).blood_type);
        // Turns come back by code, so "1" Health comes before "2" Retail; the filter drops rows
        // from other tests.
        Assert.Equal(new[] { "Health", "Retail" }, (await factory.Call<ICompanyTurnService, List<Kernel.Domain.DTO.Configuration.CompanyTurn.CompanyTurnViewModel>>(s => s.List())).Select(x => x.name).Where(n => n is "Health" or "Retail"));
        Assert.Contains("SALDO", (await factory.Call<IFinancingMethodsService, List<Kernel.Domain.DTO.Configuration.FinancingMethods.FinancingMethodsViewModel>>(s => s.List())).Select(x => x.name));
        // Uses are listed by code, and only these two are checked.
        Assert.Equal(new[] { "G03", "S01" }, (await factory.Call<IUseCfdiService, List<Kernel.Domain.DTO.Configuration.UseCfdi.UseCfdiViewModel>>(s => s.List())).Select(x => x.code).Where(c => c is "G03" or "S01"));
        // List takes the additional's id and returns just that one.
        Assert.Equal(50m, Assert.Single(await factory.Call<IAdditionalService, List<Kernel.Domain.DTO.Configuration.Additional.AdditionalViewModel>>(s => s.List(additional.id_additional))).price);
        // Priorities run from highest down, so 9 comes before 1.
        Assert.Equal(new[] { "Urgent", "Normal" }, (await factory.Call<IWorkOrderPriorityService, List<Kernel.Domain.DTO.Configuration.WorkOrderPriority.WorkOrderPriorityViewModel>>(s => s.ListPriority())).Select(x => x.label));
        // Assert.Single needs this to be the only type rate in the list.
        var typeRate = Assert.Single(await factory.Call<ITypeRateService, List<Kernel.Domain.DTO.Configuration.TypeRates.TypeRateViewModel>>(s => s.List()));
        Assert.Equal(("MEMBRESIAS", "MEM"), (typeRate.name, typeRate.abbreviation));
    }

    [Fact]
    public async Task CfdiCatalogs_FilterByVersionPersonAndPeriodicity()
    {
        var document = await Add(new TypeDocument { name = "factura" });
        await Add(new Coins { code = "mxn", name = "peso", decimals = 2 });
        // This regime has no version, so it is listed for any version requested.
        var everyVersion = await Add(new TaxRegime { code = "601", name = "General", moral_person = true });
        await Add(new TaxRegime { code = "605", name = "Sueldos", physical_person = true, version = "4.0" });
        // Version 3.3, so it is left out when 4.0 is requested.
        await Add(new TaxRegime { code = "999", name = "Old", physical_person = true, version = "3.3" });
        var use = await Add(new UseCfdi { code = "G01", description = "Adquisicion", moral_person = true });
        await Add(new TaxRegimeUseCfdi { id_tax_regime = everyVersion.id_tax_regime, id_use_cfdi = use.id_use_cfdi });
        var monthly = await Add(new CfdiPeriodicity { code = "04", name = "Mensual" });
        await Add(new CfdiMonths { id_periodicity = monthly.id_periodicity, code = "01", name = "Enero" });
        await Add(new CfdiMonths { code = "13", name = "Sin periodicidad" });
        await Add(new TypeRelationship { code = "04", name = "Sustitucion" });

        // Names come back upper-cased.
        Assert.Equal("FACTURA", Assert.Single(await factory.Call<ICfdiCatalogsService, List<Kernel.Domain.DTO.Configuration.Cfdi.Catalogs.ListTypeDocument>>(s => s.ListTypeDocuments()), d => d.id_type_document == document.id_type_document).name);
        // Both code and name come back upper-cased.
        Assert.Equal(("MXN", "PESO"), (await factory.Call<ICfdiCatalogsService, List<Kernel.Domain.DTO.Configuration.Cfdi.Catalogs.ListCoins>>(s => s.ListCoins())).Select(c => (c.code, c.name)).Single(c => c.name == "PESO"));
        // 601 appears twice and 616 once, from rows not added here; 999, at version 3.3, is left
        // out.
        Assert.Equal(new[] { "601", "601", "605", "616" }, (await factory.Call<ICfdiCatalogsService, List<Kernel.Domain.DTO.Configuration.Cfdi.Catalogs.TaxRegimeViewModel>>(s => s.ListTaxRegime("4.0"))).Select(t => t.code).OrderBy(c => c));
        // The second argument keeps only physical-person regimes, which drops both 601 rows.
        Assert.Equal(new[] { "605", "616" }, (await factory.Call<ICfdiCatalogsService, List<Kernel.Domain.DTO.Configuration.Cfdi.Catalogs.TaxRegimeViewModel>>(s => s.ListTaxRegime("4.0", true))).Select(t => t.code).OrderBy(c => c));
        // With false, the uses linked to regime 601 through TaxRegimeUseCfdi are given: G01.
        Assert.Equal("G01", Assert.Single(await factory.Call<ICfdiCatalogsService, List<Kernel.Domain.DTO.Configuration.Cfdi.Catalogs.ListUseCfdiModel>>(s => s.ListUseCfdi(everyVersion.id_tax_regime, false))).code);
        // With true, none are given for this regime.
        Assert.Empty(await factory.Call<ICfdiCatalogsService, List<Kernel.Domain.DTO.Configuration.Cfdi.Catalogs.ListUseCfdiModel>>(s => s.ListUseCfdi(everyVersion.id_tax_regime, true)));
        Assert.Equal("Mensual", Assert.Single(await factory.Call<ICfdiCatalogsService, List<Kernel.Domain.DTO.Configuration.Cfdi.Catalogs.ListCfdiPeriodicity>>(s => s.ListCfdiPeriodicities())).name);
        // Months are filtered by periodicity.
        Assert.Equal("Enero", Assert.Single(await factory.Call<ICfdiCatalogsService, List<Kernel.Domain.DTO.Configuration.Cfdi.Catalogs.ListCfdiMonth>>(s => s.ListMonths(monthly.id_periodicity))).name);
        // A null periodicity lists the months of every periodicity and those with none.
        Assert.Equal(new[] { "01", "13" }, (await factory.Call<ICfdiCatalogsService, List<Kernel.Domain.DTO.Configuration.Cfdi.Catalogs.ListCfdiMonth>>(s => s.ListMonths(null))).Select(m => m.code).Where(c => c is "01" or "13").Order());
        Assert.Equal("Sustitucion", Assert.Single(await factory.Call<ICfdiCatalogsService, List<Kernel.Domain.DTO.Configuration.Cfdi.Catalogs.ListTypeRelationship>>(s => s.ListRelationships())).name);
    }

    [Fact]
    public async Task SettingsSeriesFolios_CrudByBranch_CodeUniqueEverywhere()
    {
        var branch = await AddBranch("SSF");
        var invoice = await Add(new TypeDocument { name = "Factura" });
        var note = await Add(new TypeDocument { name = "Nota" });
        // The request sends a final folio of 0.
        CreateSettingsSeriesFoliosViewModel create(string code, int type) => new() { id_branch = branch.id_branch, id_commercial_line = branch.id_commercial_line, id_type_document = type, code = code, serie = "A", initial_folio = 1, final_folio = 0 };
        await factory.Call<ISettingsSeriesFoliosService>(s => s.Create(create("F1", invoice.id_type_document)));
        await factory.Call<ISettingsSeriesFoliosService>(s => s.Create(create("N1", note.id_type_document)));

        // Without a type filter, both rows of the branch are listed.
        var all = await factory.Call<ISettingsSeriesFoliosService, List<SettingsSeriesFoliosViewModel>>(s => s.ListSettingsSeriesFolios(branch.id_branch));
        Assert.Equal(2, all.Count);
        // Filtered to the invoice type, only F1 remains.
        var f1 = Assert.Single(await factory.Call<ISettingsSeriesFoliosService, List<SettingsSeriesFoliosViewModel>>(s => s.ListSettingsSeriesFolios(branch.id_branch, invoice.id_type_document)));
        // A final folio of 0 is stored as null.
        Assert.Equal(("F1", "SSF", "CL SSF", "Factura", (int?)null), (f1.code, f1.name_branch, f1.name_commercial_line, f1.name_type_document, f1.final_folio));

        // A code already used (any case) is refused: on create as not found, on update as a conflict.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<ISettingsSeriesFoliosService>(s => s.Create(create("f1", note.id_type_document))));
        var update = new SettingsSeriesFoliosModel { id_invoice_settings = f1.id_invoice_settings, id_type_document = invoice.id_type_document, code = "n1", serie = "B", initial_folio = 5, final_folio = 9 };
        // "n1" is the other row's code in a different case.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<ISettingsSeriesFoliosService>(s => s.UpdateSettingSeriesFolios(update)));
        update.code = "F1";
        // The row's own code passes, and the series and the initial and final folios are saved.
        await factory.Call<ISettingsSeriesFoliosService>(s => s.UpdateSettingSeriesFolios(update));
        var saved = await factory.Data(db => db.InvoiceSettings.SingleAsync(x => x.id_invoice_settings == f1.id_invoice_settings));
        Assert.Equal(("B", 5, (int?)9), (saved.serie, saved.initial_folio, saved.final_folio));

        // After delete, both a second delete and an update of the id are not found.
        await factory.Call<ISettingsSeriesFoliosService>(s => s.Delete(f1.id_invoice_settings));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<ISettingsSeriesFoliosService>(s => s.Delete(f1.id_invoice_settings)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<ISettingsSeriesFoliosService>(s => s.UpdateSettingSeriesFolios(update)));
    }
}
