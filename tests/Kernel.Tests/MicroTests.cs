/*
 * Integration tests drive the microbiology services through the shared KernelFactory. Each test
 * calls services by interface through factory.Call, then checks the stored state either through
 * other service calls or by reading the database directly through factory.Data. The tests cover
 * five areas: the antibiotic, antibiogram, bacterium and culture catalog chain; the sampling
 * catalogs; validating and removing a captured bacterium; thermometers; and a full micro quote
 * from creation to its printed PDF. Several tests build on rows seeded by TrackingTests.Seed and
 * inserted through the Add helper. Later steps within a test depend on the ids and state left by
 * earlier steps.
 */
using Kernel.Domain.DTO.Configuration.Micro.Quoter;
using Kernel.Domain.DTO.Configuration.Micro.Thermometers;
using Kernel.Domain.DTO.Configuration.Quoter;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces.Micro;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Micro;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Xunit;
using Abx = Kernel.Domain.DTO.Configuration.Micro.Antibiotics;
using Agm = Kernel.Domain.DTO.Configuration.Micro.Antibiograms;
using Bac = Kernel.Domain.DTO.Configuration.Micro.Bacteriums;
using Cul = Kernel.Domain.DTO.Configuration.Micro.Cultures;
using Morph = Kernel.Domain.DTO.Configuration.Micro.Morphologys;
using Nom = Kernel.Domain.DTO.Configuration.Micro.CatNom;
using Smp = Kernel.Domain.DTO.Configuration.Micro.SampleMic;
using Site = Kernel.Domain.DTO.Configuration.Sites;
using Area = Kernel.Domain.DTO.Configuration.SitesAreas;
using Ts = Kernel.Domain.DTO.Configuration.TypeSamples;

namespace Kernel.Tests;

/// <summary>The microbiology catalogs, the bacteria of a capture, thermometers and micro quotes.</summary>
public class MicroTests : IClassFixture<KernelFactory>
{
    /// <summary>
    /// One KernelFactory instance is supplied by xUnit through IClassFixture and shared by every
    /// test in this class.
    /// </summary>
    private readonly KernelFactory factory;

    public MicroTests(KernelFactory factory) => this.factory = factory;

    /// <summary>
    /// Adds the entity, saves it and returns the same instance, so a store-generated key is filled
    /// in on the returned object and can be used by later steps.
    /// </summary>
    private Task<T> Add<T>(T row) where T : class => factory.Data(async db => { db.Add(row); await db.SaveChangesAsync(); return row; });

    /// <summary>
    /// Antibiotics make antibiograms, antibiograms are given to bacteria (GetAntibiogramFromBacterium), bacteria to
    /// cultures; names are unique whatever their case; an unknown id is not found.
    /// </summary>
    [Fact]
    public async Task Bacteria_carry_their_antibiograms()
    {
        await factory.Call<IAntibioticService>(s => s.Create(new Abx.AntibioticViewModel { antibiotic = "Ampicilina" }));
        // The second name differs only in case, so the conflict shows that antibiotic names are
        // compared without regard to case.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IAntibioticService>(s => s.Create(new Abx.AntibioticViewModel { antibiotic = "AMPICILINA" })));
        // The single listed antibiotic carries the generated id that the antibiogram below links
        // to.
        var abx = Assert.Single(await factory.Call<IAntibioticService, List<Abx.AntibioticViewModel>>(s => s.List()));
        await factory.Call<IMorphologyService>(s => s.Create(new Morph.MorphologyViewModel { morphology = "COCOS" }));
        var morph = Assert.Single(await factory.Call<IMorphologyService, List<Morph.MorphologyViewModel>>(s => s.List()));
        // The antibiogram refers to the antibiotic by id alone; the antibiotic's name is only
        // resolved when the antibiogram is read back.
        var antibiogram = new Agm.AntibiogramViewModel { antibiogram = "GRAM POSITIVOS", antibiotics = new() { new() { id_mic_antibiotic = abx.id_mic_antibiotic } } };
        await factory.Call<IAntibiogramService>(s => s.Create(antibiogram));
        // The same view model is submitted a second time, so its name already exists and the
        // create is refused.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IAntibiogramService>(s => s.Create(antibiogram)));
        var agm = Assert.Single(await factory.Call<IAntibiogramService, List<Agm.AntibiogramViewModel>>(s => s.List()));
        var bacterium = new Bac.BacteriumViewModel { bacterium = "S. AUREUS", gram = "+", id_mic_morphology = morph.id_mic_morphology,
            antibiograms = new() { new() { id_mic_antibiogram = agm.id_mic_antibiogram } } };
        await factory.Call<IBacteriumService>(s => s.Create(bacterium));
        var bac = Assert.Single(await factory.Call<IBacteriumService, List<Bac.BacteriumViewModel>>(s => s.List()));
        // The morphology id given at creation comes back as its name, and the bacterium keeps
        // exactly one antibiogram link.
        Assert.Equal(("COCOS", agm.id_mic_antibiogram), (bac.name_morphology, Assert.Single(bac.antibiograms).id_mic_antibiogram));

        // Local helper that runs GetAntibiogramFromBacterium. It is reused below for a valid id,
        // an unknown id and an id whose links have been cleared.
        Task<List<Agm.AntibiogramViewModel>> OfBacterium(int id) => factory.Call<IAntibiogramService, List<Agm.AntibiogramViewModel>>(s => s.GetAntibiogramFromBacterium(id));
        // Two levels are checked here: the bacterium has one antibiogram, and that antibiogram has
        // one antibiotic. The antibiotic keeps the mixed case it was created with.
        Assert.Equal("Ampicilina", Assert.Single(Assert.Single(await OfBacterium(bac.id_mic_bacterium)).antibiotics).antibiotic);
        // An unknown bacterium id yields an empty list rather than a not-found exception.
        Assert.Empty(await OfBacterium(-1));
        // Updating with an empty antibiogram list removes every existing link, as the empty result
        // on the next lookup shows.
        bac.antibiograms = new();
        await factory.Call<IBacteriumService>(s => s.Update(bac));
        Assert.Empty(await OfBacterium(bac.id_mic_bacterium));
        await factory.Call<ICultureService>(s => s.Create(new Cul.CultureViewModel { culture = "SANGRE", bacteriums = new() { new() { id_mic_bacterium = bac.id_mic_bacterium } } }));
        // The culture's bacterium link is resolved to the bacterium's name when the culture is
        // listed.
        Assert.Equal("S. AUREUS", Assert.Single(Assert.Single(await factory.Call<ICultureService, List<Cul.CultureViewModel>>(s => s.List())).bacteriums).bacterium);

        // Every service in this chain reports an id of -1 as not found, whether the call is an
        // update or a delete.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IAntibioticService>(s => s.Update(new Abx.AntibioticViewModel { id_mic_antibiotic = -1 })));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IAntibiogramService>(s => s.Delete(-1)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IBacteriumService>(s => s.Delete(-1)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<ICultureService>(s => s.Delete(-1)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IMorphologyService>(s => s.Delete(-1)));
    }

    /// <summary>
    /// Sites and their areas (deleting a site deletes its areas), samples and sample types found by part of their
    /// name, standards stored upper-cased (deleting one leaves every site area), identification tests listed.
    /// </summary>
    [Fact]
    public async Task Sampling_catalogs()
    {
        var site = await factory.Call<ISitesService, Site.SitesViewModel>(s => s.Create(new Site.CreateViewModel { name = "planta norte" }));
        var area = await factory.Call<ISiteAreasService, Area.SitesAreasViewModel>(s => s.Create(new Area.CreateViewModel { id_mic_site = site.id_mic_site, name = "cocina" }));
        // Creating an area with the same name in different case on the same site returns the
        // existing area's id instead of adding a row.
        Assert.Equal(area.id_mic_site_area, (await factory.Call<ISiteAreasService, Area.SitesAreasViewModel>(s => s.Create(new Area.CreateViewModel { id_mic_site = site.id_mic_site, name = "COCINA" }))).id_mic_site_area);
        // Area names are stored upper-cased, and the site still holds only one area.
        Assert.Equal("COCINA", Assert.Single(await factory.Call<ISiteAreasService, List<Area.SitesAreasViewModel>>(s => s.List(site.id_mic_site))).name);
        await factory.Call<ISitesService>(s => s.Delete(site.id_mic_site));
        // Deleting the site also deletes its areas, so even the unfiltered list is empty.
        Assert.Empty(await factory.Call<ISiteAreasService, List<Area.SitesAreasViewModel>>(s => s.List()));
        // The area removed together with its site can no longer be updated.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<ISiteAreasService>(s => s.Update(new Area.UpdateViewModel { id_mic_site_area = area.id_mic_site_area, name = "X" })));

        await factory.Call<ISampleMicService, Smp.SampleMicViewModel>(s => s.Create(new Smp.CreateViewModel { name = "agua potable" }));
        await factory.Call<ISampleMicService, Smp.SampleMicViewModel>(s => s.Create(new Smp.CreateViewModel { name = "hielo" }));
        // The search matches part of the name, so "potab" finds only AGUA POTABLE and not HIELO.
        // The stored name is upper-cased and returned in the component field.
        Assert.Equal("AGUA POTABLE", Assert.Single(await factory.Call<ISampleMicService, List<Smp.SearchSampleMic>>(s => s.SearchSampleMic("potab"))).component);
        await factory.Call<ITypeSamplesService, Ts.TypeSamplesViewModel>(s => s.Create(new Ts.CreateViewModel { name = "superficie", abbreviation = "sup" }));
        Assert.Equal("SUPERFICIE", Assert.Single(await factory.Call<ITypeSamplesService, List<Ts.SearchTypeSample>>(s => s.SearchTypeSample("perf"))).component);
        // A search text that occurs in no sample type name returns an empty list.
        Assert.Empty(await factory.Call<ITypeSamplesService, List<Ts.SearchTypeSample>>(s => s.SearchTypeSample("liquido")));

        await factory.Call<ICatNomService>(s => s.Create(new Nom.CreateViewModel { name = "nom-251", description = "higiene", estatus = true }));
        // The name differs from the stored one only in case, so the create is refused as a
        // conflict.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<ICatNomService>(s => s.Create(new Nom.CreateViewModel { name = "NOM-251", description = "x" })));
        var nom = Assert.Single(await factory.Call<ICatNomService, List<Nom.ListModel>>(s => s.List()));
        // Both the name and the description are stored upper-cased.
        Assert.Equal(("NOM-251", "HIGIENE"), (nom.name, nom.description));
        // Finds or builds a site whose id equals the standard's id and adds an area to it. A site
        // area then exists on a site numbered like the standard, so deleting the standard by that
        // id can be checked against it.
        var kept = await factory.Data(db => Task.FromResult(db.Row(new SitesAreas { id_mic_site = (db.Site.Find(nom.id_mic_nom) ?? db.Row(new Sites { id_mic_site = nom.id_mic_nom, name = "PLANTA SUR" })).id_mic_site, name = "BODEGA" })));
        await factory.Call<ICatNomService>(s => s.Delete(nom.id_mic_nom));
        Assert.Empty(await factory.Call<ICatNomService, List<Nom.ListModel>>(s => s.List()));
        // The area built above survives the deletion of the standard, which shows that deleting a
        // standard does not remove site areas.
        Assert.True(await factory.Data(db => db.SitesAreas.AnyAsync(x => x.id_mic_site_area == kept.id_mic_site_area)));
        // Identification tests are inserted directly, so only the service's listing is under test
        // here.
        await Add(new IdentificationTest { name = "CATALASA", description = "PRUEBA" });
        Assert.Equal("CATALASA", Assert.Single(await factory.Call<IIdentificationTestService, List<Kernel.Domain.DTO.Configuration.Micro.IdentificationTests.IdentificationTestModel>>(s => s.List())).name);
    }

    /// <summary>ValidateBacterium stamps the newest capture of a bacterium; DeleteBacteriumInCapture removes it and its antibiogram entry.</summary>
    [Fact]
    public async Task A_captured_bacterium_is_validated_then_removed()
    {
        // Seeds a lab with an exam, a user and an order; later steps use the seeded exam, user and
        // order through lab.
        var lab = await TrackingTests.Seed(factory, "MIC00001");
        var (bac, other) = (await Add(new Bacterium { bacterium = "E. COLI" }), await Add(new Bacterium { bacterium = "K. PNEUMONIAE" }));
        // The result's antibiogram field holds a JSON array with one entry per bacterium, both
        // tied to the seeded work-order exam.
        var json = JsonConvert.SerializeObject(new[] { bac, other }.Select(b => new AntibiogramModel { id_mic_bacterium = b.id_mic_bacterium, id_work_order_exam = lab.Exam.id_work_order_exam }));
        var result = await Add(new WorkOrderExamResult { id_exam = lab.Exam.id_exam, id_work_order_exam = lab.Exam.id_work_order_exam, antibiogram = json });
        // Two analyte rows for the same bacterium. Because of the order of inserts, the second row
        // has the higher id and counts as the newest capture.
        var (older, newer) = (await Add(new WorkOrderExamAnalyte { id_work_order_exam_result = result.id_work_order_exam_result, id_mic_bacterium = bac.id_mic_bacterium }),
            await Add(new WorkOrderExamAnalyte { id_work_order_exam_result = result.id_work_order_exam_result, id_mic_bacterium = bac.id_mic_bacterium }));

        await factory.Call<IBacteriumService>(s => s.ValidateBacterium(new ReleaseExam { id_exam = lab.Exam.id_exam, id_work_order_exam = lab.Exam.id_work_order_exam, id_analyte = bac.id_mic_bacterium }, lab.User.id_user));
        // Rows are ordered by id, so the first element belongs to the older capture and the second
        // to the newer one.
        var validated = await factory.Data(db => db.WorkOrderExamAnalyte.Where(x => x.id_mic_bacterium == bac.id_mic_bacterium).OrderBy(x => x.id_work_order_exam_analyte).Select(x => x.id_user_validation).ToListAsync());
        // Only the newest capture receives the validating user; the older row stays null.
        Assert.Equal(new int?[] { null, lab.User.id_user }, validated);

        // The delete removes every analyte row for the bacterium, including the older row that was
        // never validated.
        await factory.Call<IBacteriumService>(s => s.DeleteBacteriumInCapture(lab.Exam.id_work_order_exam, bac.id_mic_bacterium));
        Assert.False(await factory.Data(db => db.WorkOrderExamAnalyte.AnyAsync(x => x.id_mic_bacterium == bac.id_mic_bacterium)));
        var left = await factory.Data(db => db.WorkOrderExamResult.Where(x => x.id_work_order_exam_result == result.id_work_order_exam_result).Select(x => x.antibiogram).FirstAsync());
        // Only the deleted bacterium's entry is dropped from the stored JSON; the other
        // bacterium's entry remains.
        Assert.Equal(other.id_mic_bacterium, Assert.Single(JsonConvert.DeserializeObject<List<AntibiogramModel>>(left)!).id_mic_bacterium);
        await factory.Call<IBacteriumService>(s => s.DeleteBacteriumInCapture(lab.Exam.id_work_order_exam, other.id_mic_bacterium));
        // Once the last entry is removed, the antibiogram field becomes null rather than an empty
        // JSON array.
        Assert.Null(await factory.Data(db => db.WorkOrderExamResult.Where(x => x.id_work_order_exam_result == result.id_work_order_exam_result).Select(x => x.antibiogram).FirstAsync()));
    }

    /// <summary>Thermometers are created, listed by name, updated and deleted; an unknown one is not found.</summary>
    [Fact]
    public async Task Thermometers_are_kept()
    {
        await factory.Call<IThermometerService>(s => s.Create(new CreateThermometerViewModel { name_thermometer = "T-02", abbreviation = "T2", internal_thermometer = "NO", correction_factor = 0.5m, calibration_date = new DateTime(2024, 1, 1) }));
        await factory.Call<IThermometerService>(s => s.Create(new CreateThermometerViewModel { name_thermometer = "T-01", abbreviation = "T1", internal_thermometer = "SI", correction_factor = 0.25m, calibration_date = new DateTime(2024, 2, 1) }));
        var list = await factory.Call<IThermometerService, List<ThermometerViewModel>>(s => s.List());
        // T-01 is created second but listed first, so the list is ordered by name and not by
        // insertion.
        Assert.Equal(new[] { ("T-01", 0.25m), ("T-02", 0.5m) }, list.Select(x => (x.name_thermometer, x.correction_factor)));
        // A negative correction factor is accepted by the update and comes back unchanged.
        list[0].correction_factor = -0.1m;
        await factory.Call<IThermometerService>(s => s.Update(list[0]));
        await factory.Call<IThermometerService>(s => s.Delete(list[1].id_thermometer));
        Assert.Equal(-0.1m, Assert.Single(await factory.Call<IThermometerService, List<ThermometerViewModel>>(s => s.List())).correction_factor);
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IThermometerService>(s => s.Update(new ThermometerViewModel { id_thermometer = -1 })));
        // The thermometer deleted above can no longer be deleted, so a repeat delete reports not
        // found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IThermometerService>(s => s.Delete(list[1].id_thermometer)));
    }

    /// <summary>
    /// A micro quote: created with two samples of a type (Create), on the diary of its sampling date (ListQuoter),
    /// its sampling form (DetailQuoter) saved (SaveQuoter, SaveIndividualSample) and read by reception
    /// (GetDataDetailSample), edited (FindQuoter, Update), listed (ListMic) and printed (CreatePdfQuoter).
    /// </summary>
    [Fact]
    public async Task A_micro_quote_goes_from_creation_to_sampling()
    {
        // Seeds a lab whose order supplies the patient and branch for the quote.
        var lab = await TrackingTests.Seed(factory, "COT00001");
        var type = await Add(new TypeSamples { name = "AGUA", abbreviation = "AG" });
        var site = await Add(new Sites { name = "PLANTA" });
        // Gives the seeded exam and a new COLIFORMES exam each an active first-option method, both
        // sharing one app-code method. The quote code needs such a method, as the refused profile
        // at the end of the test shows.
        var second = await factory.Data(async db =>
        {
            var exam = await db.Exams.FirstAsync(x => x.id_exam == lab.Exam.id_exam);
            var info = new InfoAnalyte { name = "I", code = "I", app_code = "I" };
            var method = new AppCodeMethod { AppCode = new AppCode { code = "A", convertion_factor = "1", InfoAnalyte = info }, Method = new Method { name = "M", code = "M" } };
            var coliforms = new Exam { id_section = exam.id_section, id_specimen = exam.id_specimen, id_specimen_provenance = exam.id_specimen_provenance, code = "COL", alias = "COL", name = "COLIFORMES", abbreviation = "COL" };
            db.AddRange(new ExamMethod { Exam = exam, AppCodeMethod = method, name = "M", code = "M", firstOption = true, is_active = true },
                new ExamMethod { Exam = coliforms, AppCodeMethod = method, name = "M", code = "M", firstOption = true, is_active = true });
            await db.SaveChangesAsync();
            return coliforms;
        });
        // Builds a determination priced with a 10 percent discount. For example, a price of 100
        // gives a price_discount of 90, and a price of 50 gives 45.
        ListDeterminations Test(int id_exam, decimal price) => new() { id_exam = id_exam, id_price = 1, price = price, price_discount = price * 0.9m, discount = 10, list_nom = new() { new ListNom { code = 1, name = "NOM-127" } } };
        var quote = await factory.Call<IQuoterDeterminationsService, QuoterReturn>(s => s.Create(new CreateQuoterModel
        {
            id_patient = lab.Order.id_patient, id_branch = lab.Order.id_branch, is_sampling = true, date_sample = "2025-03-10", observations = "agua de pozo",
            list_type_samples = new() { new ListTypeSamples { id = type.id_mic_type_sample, cant = 2, name_human = "ANA", list_determinations = new() { Test(lab.Exam.id_exam, 100) } } }
        }, lab.User.id_user));
        // This is the first quote created, and it receives the code COT-00001.
        Assert.Equal("COT-00001", quote.code);
        var diary = Assert.Single(await factory.Call<IQuoterDeterminationsService, List<ItemDiary>>(s => s.ListQuoter("2025-03-10", "2025-03-10")));
        // The diary counts both samples of the type. The patient name is the seeded patient's full
        // name, not the name_human "ANA" given on the type.
        Assert.Equal((2, "ANA LOPEZ RUIZ"), (diary.no_samples, diary.name_patient));

        // The lower-case code is still found, so lookup by code ignores case.
        var form = await factory.Call<IQuoterDeterminationsService, DataSampling>(s => s.DetailQuoter("cot-00001"));
        // The observations come back upper-cased, and the form has one entry per requested sample
        // (cant = 2).
        Assert.Equal(("AGUA DE POZO", 2), (form.observations, form.samples.Count));
        // Each sample carries the single determination at its discounted price of 90 and with its
        // NOM-127 standard.
        Assert.All(form.samples, x => Assert.Equal(("NOM-127", 90m), (Assert.Single(x.listDeterminations).list_nom[0].name, x.listDeterminations[0].price_discount)));
        form.firm_sampler = "FIRMA";
        form.samples[0].id_mic_site = site.id_mic_site;
        form.samples[0].temperature = "4";
        // Only the first sample stays in the form, so SaveQuoter stores a detail row for that
        // sample alone.
        form.samples.RemoveAt(1);
        await factory.Call<IQuoterDeterminationsService, DataSampling>(s => s.SaveQuoter(form));
        // The detail id is read from the same form object, so the save writes the new detail id
        // back into the form.
        var detail = await factory.Call<IQuoterDeterminationsService, RespItemDetailSample>(s => s.GetDataDetailSample((int)form.samples[0].id_mic_detail_sample!));
        // The site id is resolved to the site's name, and the folio matches the one on the form.
        Assert.Equal(("PLANTA", "4", form.samples[0].folio), (detail.site, detail.temperature, detail.folio));
        var again = await factory.Call<IQuoterDeterminationsService, DataSampling>(s => s.DetailQuoter("COT-00001"));
        // Reloading the form shows the saved sampler signature and the first sample's detail. The
        // removed second sample still has no detail.
        Assert.Equal(("FIRMA", form.samples[0].id_mic_detail_sample, null), (again.firm_sampler, again.samples[0].id_mic_detail_sample, again.samples[1].id_mic_detail_sample));
        var missed = again.samples[1];
        missed.not_collected = true;
        await factory.Call<IQuoterDeterminationsService, ItemDetailSample>(s => s.SaveIndividualSample(missed));
        // The sample is saved a second time on purpose.
        await factory.Call<IQuoterDeterminationsService, ItemDetailSample>(s => s.SaveIndividualSample(missed));
        // Two rows means the first sample's detail plus one for the missed sample, so the repeated
        // save did not add another row.
        Assert.Equal(2, await factory.Data(db => db.DetailSamples.CountAsync()));
        // A quote type-sample id of -1 does not exist, so the save reports not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IQuoterDeterminationsService, ItemDetailSample>(s => s.SaveIndividualSample(new ItemDetailSample { id_quoter_type_sample = -1 })));

        var edit = await factory.Call<IQuoterDeterminationsService, FindDetailQuoter>(s => s.FindQuoter("cot-00001"));
        var types = Assert.Single(edit.list_type_samples);
        // The edit view returns the original count, the name_human and the quote's patient.
        Assert.Equal((2, "ANA", lab.Order.id_patient), (types.cant, types.name_human, Assert.Single(edit.patient).id_patient));
        // The existing determination is repriced to 80, and the COLIFORMES exam is added at 50,
        // which becomes 45 after the discount.
        types.list_determinations[0].price_discount = 80;
        var added = Test(second.id_exam, 50);
        added.new_determination = true;
        types.list_determinations.Add(added);
        await factory.Call<IQuoterDeterminationsService, QuoterReturn>(s => s.Update(new UpdateQuoter { id_quoter = quote.id_quoter, id_patient = edit.id_patient,
            id_branch = edit.id_branch, observations = "pozo 2", is_sampling = true, list_type_samples = edit.list_type_samples }, lab.User.id_user));
        var updated = await factory.Call<IQuoterDeterminationsService, DataSampling>(s => s.DetailQuoter("COT-00001"));
        // Each sample now lists both determinations in order, with the existing one at 80 and
        // COLIFORMES at 45.
        Assert.All(updated.samples, x => Assert.Equal(new[] { (80m, lab.Exam.exam.name), (45m, "COLIFORMES") }, x.listDeterminations.Select(t => (t.price_discount, t.name))));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IQuoterDeterminationsService, FindDetailQuoter>(s => s.FindQuoter("COT-99999")));

        var listed = Assert.Single(await factory.Call<IQuoterDeterminationsService, List<ListQuoterMicViewModel>>(s => s.ListMic()));
        Assert.Equal(("COT-00001", "POZO 2"), (listed.code, listed.observations));
        // A quote created today is not listed when tomorrow's date is passed as the filter.
        Assert.Empty(await factory.Call<IQuoterDeterminationsService, List<ListQuoterMicViewModel>>(s => s.ListMic(DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"))));
        // An unknown quote id is reported as a conflict here, not as not found.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IQuoterDeterminationsService, string>(s => s.CreatePdfQuoter(new GetQuoterModel { id_quoter = -1 })));
        // The call returns a file name, which is read from the Storage/Temp folder.
        var pdf = await factory.Call<IQuoterDeterminationsService, string>(s => s.CreatePdfQuoter(new GetQuoterModel { id_quoter = quote.id_quoter }));
        var text = PrintTests.PdfText(Path.Combine("Storage", "Temp", pdf));
        foreach (var sample in updated.samples)
            Assert.Contains(sample.folio + " AGUA " + lab.Exam.exam.name + " $80.00, COLIFORMES $45.00", text);
        Assert.Contains("ANA LOPEZ RUIZ", text);
        // The total covers both samples: 2 × (80 + 45) = 250.
        Assert.Contains("$250.00", text);
        var company = await factory.Data(db => Task.FromResult(db.Row(new Company { name = "AGUAS DEL NORTE", code = "ADN" })));
        // Updating with a company and no patient makes the printout show the company as the
        // client.
        await factory.Call<IQuoterDeterminationsService, QuoterReturn>(s => s.Update(new UpdateQuoter { id_quoter = quote.id_quoter, id_company = company.id_company, id_branch = edit.id_branch, observations = "pozo 2", is_sampling = true }, lab.User.id_user));
        Assert.Contains("CLIENTE: AGUAS DEL NORTE", PrintTests.PdfText(Path.Combine("Storage", "Temp", await factory.Call<IQuoterDeterminationsService, string>(s => s.CreatePdfQuoter(new GetQuoterModel { id_quoter = quote.id_quoter })))));

        // A profile with an exam that has no first-option method is refused, and the quote is not kept.
        var bare = await factory.Data(async db =>
        {
            var profile = new Profile { code = "PSM", name = "PERFIL SIN METODO", abbreviation = "PSM" };
            // The new exam belongs to the profile but has no ExamMethod row, which is the missing
            // method the create below reports.
            db.Add(new ProfileExam { Profile = profile, Exam = new Exam { id_section = second.id_section, id_specimen = second.id_specimen, id_specimen_provenance = second.id_specimen_provenance, code = "SM", alias = "SM", name = "SIN METODO", abbreviation = "SM" } });
            await db.SaveChangesAsync();
            return profile.id_profile;
        });
        var refused = await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IQuoterDeterminationsService, QuoterReturn>(s => s.Create(new CreateQuoterModel { id_branch = lab.Order.id_branch, observations = "",
            list_type_samples = new() { new ListTypeSamples { id = type.id_mic_type_sample, cant = 1, list_determinations = new() { new ListDeterminations { id_profile = bare, id_price = 1, list_nom = new() } } } } }, lab.User.id_user)));
        Assert.Equal("No se encontro el metodo del examen: SIN METODO", refused.Message);
        // Only the first quote exists, so the refused create stored nothing.
        Assert.Equal(1, await factory.Data(db => db.Quoter.CountAsync()));
        // A company with no business name on record is quoted without an e-mail.
        Assert.Equal("COT-00002", (await factory.Call<IQuoterDeterminationsService, QuoterReturn>(s => s.Create(new CreateQuoterModel { id_company = company.id_company, id_branch = lab.Order.id_branch, observations = "", list_type_samples = new() }, lab.User.id_user))).code);
    }
}
