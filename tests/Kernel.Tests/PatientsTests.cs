/*
 * Integration tests for the patient, doctor and branch services, all sharing one KernelFactory
 * fixture. Rows that a test needs first are seeded straight into the database with factory.Data,
 * through the helpers Add, NewPatient, AddPlace and AddBranch. The services are then invoked
 * through factory.Call, and stored entities are read back to check fields that the view models
 * hide. Because xUnit gives every test in the class the same fixture instance, counts and searches
 * are scoped by names, codes or ids that each test created itself. Some tests also check or delete
 * files under the Storage folder.
 */
using System.Text;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Apis.BranchesApi;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.CfdiCatalogs;
using Kernel.Entities.Security;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using QRCoder;
using Xunit;
using BranchDto = Kernel.Domain.DTO.Configuration.Branches;
using DoctorDto = Kernel.Domain.DTO.Configuration.Doctors;
using PatientDto = Kernel.Domain.DTO.Configuration.Patients;

namespace Kernel.Tests;

/// <summary>Patients (with their QR card), doctors, branches (with the CSV upload).</summary>
public class PatientsTests : IClassFixture<KernelFactory>
{
    /// <summary>
    /// One fixture instance, shared by every test in this class, so database rows persist from one
    /// test to the next.
    /// </summary>
    private readonly KernelFactory factory;
    public PatientsTests(KernelFactory factory) => this.factory = factory;
    /// <summary>
    /// Pagination is off, so list calls return every match in one page and total_records counts
    /// them all.
    /// </summary>
    private static readonly IPaginationUtility All = new() { EnablePagination = false };

    /// <summary>
    /// Saves the row through its own data context and returns the same instance, whose
    /// database-generated keys EF Core has filled in by SaveChangesAsync.
    /// </summary>
    private Task<T> Add<T>(T row) where T : class =>
        factory.Data(async db => { db.Add(row); await db.SaveChangesAsync(); return row; });

    /// <summary>
    /// Wraps the whole byte array as an upload whose form field is "file" and whose file name is
    /// the given name.
    /// </summary>
    private static IFormFile File(string name, byte[] content) => new FormFile(new MemoryStream(content), 0, content.Length, "file", name);

    private async Task<PatientDto.CreateViewModel> NewPatient(string name, string membership = "", string surname = "perez")
    {
        var gender = await Add(new Gender { name = "femenino" });
        return new() { id_gender = gender.id_gender, name = name, paternal_surname = surname, maternal_surname = "lopez", birthday = "1990-05-01", email_patient = name + "@x.mx", cp_patient = "01000", phone = "555", curp = "pela900501", membership = membership, new_social_gender = null };
    }

    /// <summary>
    /// Loads the stored Patient entity to reach code, membership, unique_uuid and scan fields that
    /// the service results do not show.
    /// </summary>
    private Task<Patient> Read(int id) => factory.Data(db => db.Patients.SingleAsync(p => p.id_patient == id));

    [Fact]
    public async Task Patients_CreateWithMembership_ListsTheCardAsQrCode()
    {
        // The assertion below expects " ana* " to come back trimmed, without the asterisk and
        // upper-cased, joined with both surnames.
        var model = await NewPatient(" ana* ", membership: "123", surname: "ibarra");
        // A social gender given as text is stored upper-cased in SocialGenders and linked through
        // id_social_gender_patient.
        model.new_social_gender = "fluido";
        var created = await factory.Call<IPatientService, PatientDto.DetailViewModel>(s => s.Create(model));
        Assert.Equal("ANA IBARRA LOPEZ", created.name_patient);
        var patient = await Read(created.id_patient);
        // Membership "123" is stored as "M-123", and a member gets a 32-character card id in
        // unique_uuid.
        Assert.Equal(("M-123", 32), (patient.membership, patient.unique_uuid.Length));
        Assert.Matches("^P-[0-9]{6}$", patient.code);
        Assert.Equal("FLUIDO", (await factory.Data(db => db.SocialGenders.SingleAsync(g => g.id_social_gender == patient.id_social_gender_patient))).name_social_gender);

        // A patient without membership gets the next code and no card.
        var plain = await factory.Call<IPatientService, PatientDto.DetailViewModel>(async s => await s.Create(await NewPatient("bea", surname: "ibarra")));
        // Codes are sequential, so for example "P-000041" followed by one more create gives 41 + 1
        // = 42, formatted as "P-000042".
        var next = "P-" + (int.Parse(patient.code[2..]) + 1).ToString("000000");
        // A patient without membership keeps a null unique_uuid, meaning no card.
        Assert.Equal((next, null), ((await Read(plain.id_patient)).code, (await Read(plain.id_patient)).unique_uuid));

        // Both patients have the paternal surname "ibarra", so this search finds exactly these
        // two.
        var page = await factory.Call<IPatientService, PageResult<PatientDto.PatientViewModel>>(s => s.ListPatient(All, search: "ibarra"));
        Assert.Equal(2, page.total_records);
        // The upper-case prefix "PELA9" still matches the curp "pela900501" that both patients
        // were given.
        Assert.Equal(2, (await factory.Call<IPatientService, PageResult<PatientDto.PatientViewModel>>(s => s.ListPatient(All, search: "ibarra", curp: "PELA9"))).total_records);
        // Rebuilds the expected card image with QRCoder: the card id at error-correction level Q,
        // drawn as a PNG with 10 pixels per module. The list must return this exact image as
        // base64, so any change to level or size breaks the equality.
        var expected = new PngByteQRCode(new QRCodeGenerator().CreateQrCode(patient.unique_uuid, QRCodeGenerator.ECCLevel.Q)).GetGraphic(10);
        Assert.Equal(Convert.ToBase64String(expected), page.results.Single(p => p.id_patient == created.id_patient).qr_unique_id);
        // No card means no QR image.
        Assert.Null(page.results.Single(p => p.id_patient == plain.id_patient).qr_unique_id);
        // The membership filter leaves only the patient created with a membership.
        Assert.Single((await factory.Call<IPatientService, PageResult<PatientDto.PatientViewModel>>(s => s.ListPatient(All, search: "ibarra", membership: true))).results);

        // Passing id 0 with the card id finds the patient by card. Birthday "1990-05-01" comes
        // back as "01/05/1990", and gender and social gender come back upper-cased.
        var found = await factory.Call<IPatientService, PatientDto.FindPatientViewModel>(s => s.FindPatientId(0, patient.unique_uuid));
        Assert.Equal((created.id_patient, "01/05/1990", "FEMENINO", "FLUIDO"), (found.id_patient, found.birthday, found.gender, found.name_social_gender));
        // The search component is the upper-case full name, then " - ", then the curp.
        var search = await factory.Call<IPatientService, List<PatientDto.SearchPatientViewModel>>(s => s.SearchList("bea"));
        Assert.Equal("BEA IBARRA LOPEZ - PELA900501", Assert.Single(search).component);
        Assert.Contains(await factory.Call<IPatientService, List<PatientDto.PatientViewModel>>(s => s.List()), p => p.id_patient == plain.id_patient);
    }

    [Fact]
    public async Task Patients_RejectDuplicatesTakenCardsBadTaxDataAndUnknownIds()
    {
        // Membership "7" makes this patient a card holder, whose card is read on the next line.
        var member = await factory.Call<IPatientService, PatientDto.DetailViewModel>(async s => await s.Create(await NewPatient("carla", "7")));
        var card = (await Read(member.id_patient)).unique_uuid;
        var same = await NewPatient("CARLA");
        same.email_patient = "carla@x.mx";
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IPatientService, PatientDto.DetailViewModel>(s => s.Create(same)));
        var other = await NewPatient("diana");
        // Reusing another patient's card id is refused, and the message names the card holder.
        other.cardnumber = card;
        var taken = await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IPatientService, PatientDto.DetailViewModel>(s => s.Create(other)));
        Assert.Contains("CARLA PEREZ LOPEZ", taken.Message);

        // RFC of 13 characters for a natural person, 12 for a company; a business name longer than 3.
        var regime = await Add(new TaxRegime { code = "612", name = "Actividades" });
        // type_person 1 with a 12-character RFC is refused.
        var tax = new PatientDto.UpdateTaxDataModel { id_patient = member.id_patient, id_tax_regime = regime.id_tax_regime, type_person = 1, rfc = "PELC900501AB", business_name = "carla sa", cp = "01000", email = "f@x.mx" };
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IPatientService, PatientDto.ResponseViewModel>(s => s.UpdateTaxInformation(tax)));
        // type_person 2 with a 13-character RFC is refused too.
        tax.type_person = 2; tax.rfc = "PELC900501ABC";
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IPatientService, PatientDto.ResponseViewModel>(s => s.UpdateTaxInformation(tax)));
        // A valid 12-character RFC with the two-letter business name "sa" is reported here as
        // KernelNotFoundException.
        tax.rfc = "pel900501abc"; tax.business_name = "sa";
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IPatientService, PatientDto.ResponseViewModel>(s => s.UpdateTaxInformation(tax)));
        tax.business_name = "carla sa";
        // Valid data is saved with the RFC and the business name upper-cased, and the result
        // carries the regime code and the patient's full name.
        var saved = await factory.Call<IPatientService, PatientDto.ResponseViewModel>(s => s.UpdateTaxInformation(tax));
        Assert.Equal(("PEL900501ABC", "CARLA SA", "612", "CARLA PEREZ LOPEZ"), (saved.rfc, saved.business_name, saved.code_tax_regime, saved.full_name));

        // Id -1 and id 0 match no patient, so every call below raises KernelNotFoundException.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IPatientService>(s => s.Delete(-1)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IPatientService, PatientDto.FindPatientViewModel>(s => s.FindPatientId(0)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IPatientService>(s => s.Update(new PatientDto.UpdateViewModel { id_patient = -1 })));
        tax.id_patient = -1;
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IPatientService, PatientDto.ResponseViewModel>(s => s.UpdateTaxInformation(tax)));
    }

    [Fact]
    public async Task Patients_UpdatesScanFilterAndMembershipCards()
    {
        // Membership "5" gives this patient a card, which the next update then drops.
        var created = await factory.Call<IPatientService, PatientDto.DetailViewModel>(async s => await s.Create(await NewPatient("elsa", "5")));
        var id = created.id_patient;
        // id_gender is nullable on the entity, hence the .Value on the next line.
        var gender = (await Read(id)).id_gender;
        // Update with no membership drops the card.
        await factory.Call<IPatientService>(s => s.Update(new PatientDto.UpdateViewModel { id_patient = id, id_gender = gender.Value, name = "elsa", paternal_surname = "ruiz", maternal_surname = "paz", birthday = new DateTime(1991, 2, 3), curp = "ruie", email_patient = "e@x.mx", membership = "", new_social_gender = null }));
        var updated = await Read(id);
        Assert.Equal(("RUIZ", "RUIE", null, null), (updated.paternal_surname, updated.curp, updated.membership, updated.unique_uuid));

        // The short form keeps a given card number and saves the scanned ID under Storage/Patients/OCRIneTemp.
        var scan = Encoding.ASCII.GetBytes("scan");
        // The short form stores an empty maternal surname as null and takes cardnumber as the card
        // id, with the scan uploaded because scan_ine_check is true.
        var form = new PatientDto.UpdateShortViewModel { id_patient = id, id_gender = gender.Value, name = "elsa", paternal_surname = "ruiz", maternal_surname = "", birthday = new DateTime(1991, 2, 3), curp = "ruie", email_patient = "e@x.mx", membership = "M-9", cardnumber = "card-9", scan_ine_check = true, setFileINE = File("ine.png", scan) };
        await factory.Call<IPatientService>(s => s.UpdateShort(form));
        var shortened = await Read(id);
        Assert.Equal(("card-9", "M-9", null), (shortened.unique_uuid, shortened.membership, shortened.maternal_surname));
        // The entity's scan_ine_name holds the stored file name, while FindPatientId returns that
        // file's bytes under the same property name.
        Assert.Equal(scan, (await factory.Call<IPatientService, PatientDto.FindPatientViewModel>(s => s.FindPatientId(id))).scan_ine_name);
        // Keeping the check with no new upload keeps the stored scan, and no card number keeps the card.
        (form.setFileINE, form.cardnumber) = (null, null);
        await factory.Call<IPatientService>(s => s.UpdateShort(form));
        Assert.Equal(scan, (await factory.Call<IPatientService, PatientDto.FindPatientViewModel>(s => s.FindPatientId(id))).scan_ine_name);
        Assert.Equal("card-9", (await Read(id)).unique_uuid);
        // Unchecking the scan clears scan_ine_name and deletes the file, which is checked through
        // the name recorded before the removal.
        form.scan_ine_check = false;
        await factory.Call<IPatientService>(s => s.UpdateShort(form));
        Assert.Null((await Read(id)).scan_ine_name);
        Assert.False(System.IO.File.Exists(Path.Combine("Storage", "Patients", "OCRIneTemp", shortened.scan_ine_name)));

        // A member found by FilterPatients with no card gets one; UpdateMembership renews every card.
        await factory.Data(async db => { (await db.Patients.SingleAsync(p => p.id_patient == id)).unique_uuid = null; return await db.SaveChangesAsync(); });
        // Empty strings leave those filters unused. Besides filtering, the call gives a card to
        // the member that lacks one and returns its QR image.
        var filtered = Assert.Single(await factory.Call<IPatientService, List<PatientDto.PatientViewModel>>(s => s.FilterPatients(new PatientDto.FilterPatientViewModel { curp = "", name = "ELSA", email = "", phone = "" })));
        Assert.NotNull(filtered.qr_unique_id);
        var card = (await Read(id)).unique_uuid;
        Assert.Equal(32, card.Length);
        // Renewal replaces the card generated just before, so the old and new ids must differ.
        await factory.Call<IPatientService>(s => s.UpdateMembership());
        Assert.NotEqual(card, (await Read(id)).unique_uuid);

        // Deletion removes the row itself, as the AnyAsync check shows.
        await factory.Call<IPatientService>(s => s.Delete(id));
        Assert.False(await factory.Data(db => db.Patients.AnyAsync(p => p.id_patient == id)));
    }

    [Fact]
    public async Task Doctors_CreateSearchUpdateDelete_NameUnique()
    {
        // The doctor name is stored upper-cased. name_specialty supplies a specialty by name, and
        // FindDoctorId then yields its id for the second doctor.
        var house = await factory.Call<IDoctorService, DoctorDto.DoctorViewModel>(s => s.Create(new DoctorDto.CreateViewModel { name = "dr house", name_specialty = "Internal", isCommercialPartner = true }));
        Assert.Equal("DR HOUSE", house.name);
        var found = await factory.Call<IDoctorService, DoctorDto.DoctorViewModel>(s => s.FindDoctorId(house.id_doctor));
        var wilson = await factory.Call<IDoctorService, DoctorDto.DoctorViewModel>(s => s.Create(new DoctorDto.CreateViewModel { name = "dr wilson", id_specialty = found.id_specialty, isCommercialPartner = false }));

        // With a page size of 1, both "Internal" doctors count: 2 records over 2 pages, and the
        // first page holds DR HOUSE. The search text matches the specialty in any case.
        var page = await factory.Call<IDoctorService, PageResult<DoctorDto.DoctorViewModel>>(s => s.List(new IPaginationUtility { EnablePagination = true, Size = 1 }, "internal"));
        Assert.Equal((2, 2, "DR HOUSE"), (page.total_records, page.total_pages, page.results.Single().name));
        // Passing false as the third argument leaves only wilson, the doctor created with
        // isCommercialPartner false.
        Assert.Equal("DR WILSON", (await factory.Call<IDoctorService, PageResult<DoctorDto.DoctorViewModel>>(s => s.List(All, null, false))).results.Single().name);
        // The three-letter prefix "hou" is enough for SearchDoctor to find DR HOUSE.
        Assert.Equal("DR HOUSE", Assert.Single(await factory.Call<IDoctorService, List<DoctorDto.SearchDoctorViewModel>>(s => s.SearchDoctor("hou"))).component);

        // Another doctor's name (any case) is refused on create and update; keeping one's own name is not.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IDoctorService, DoctorDto.DoctorViewModel>(s => s.Create(new DoctorDto.CreateViewModel { name = "Dr House", id_specialty = found.id_specialty })));
        var update = new DoctorDto.UpdateViewModel { id_doctor = wilson.id_doctor, id_specialty = found.id_specialty, name = "Dr House", phone = "1" };
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IDoctorService>(s => s.Update(update)));
        // The doctor's own name in a different case is accepted on update.
        update.name = "dr wilson";
        await factory.Call<IDoctorService>(s => s.Update(update));
        Assert.Equal("1", (await factory.Call<IDoctorService, DoctorDto.DoctorViewModel>(s => s.FindDoctorId(wilson.id_doctor))).phone);

        // After deletion, delete, find and update on the same id all raise
        // KernelNotFoundException.
        await factory.Call<IDoctorService>(s => s.Delete(wilson.id_doctor));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IDoctorService>(s => s.Delete(wilson.id_doctor)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IDoctorService, DoctorDto.DoctorViewModel>(s => s.FindDoctorId(wilson.id_doctor)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IDoctorService>(s => s.Update(update)));
    }

    [Fact]
    public async Task Doctors_ReportListsTheWorkOrdersOfTheRange()
    {
        // This doctor is created with a specialty given by name only.
        var doctor = await factory.Call<IDoctorService, DoctorDto.DoctorViewModel>(s => s.Create(new DoctorDto.CreateViewModel { name = "dr cuddy", name_specialty = "Endocrinology" }));
        var branch = await AddBranch("REP");
        var user = await Add(new User { name = "u" });
        var income = await Add(new IncomeType { name = "Public" });
        var status = await Add(new Status { name = "open" });
        // Two work orders, dated January 10 and January 20, each with exams priced 100 and 50. The
        // report range below covers only the order of the 10th.
        foreach (var day in new[] { 10, 20 })
        {
            var order = await Add(new WorkOrder { id_branch = branch.id_branch, id_user = user.id_user, id_income_type = income.id_income_type, id_estatus_order = status.id_estatus, nim = "N" + day });
            await Add(new WorkOrderDoctors { id_work_order = order.id_work_order, id_doctor = doctor.id_doctor, created_at = new DateTime(2030, 1, day) });
            foreach (var cost in new[] { 100m, 50m })
                await factory.Data(db => Task.FromResult(db.Row(new WorkOrderExam { id_work_order = order.id_work_order, Price = new Price { price = cost, from = DateTime.Today } })));
        }
        // Dates are passed as yyyy-MM-dd strings.
        var report = await factory.Call<IDoctorService, DoctorDto.DoctorInformation>(s => s.ReportDoctors("2030-01-01", "2030-01-15"));
        var row = Assert.Single(report.DoctorListInformation);
        // From the one order in range: costo 150 is 100 + 50, totalOrder 2 matches its two exams,
        // and total_w 1 is its single work order.
        Assert.Equal(("DR CUDDY", "Endocrinology", 150d, 2, 1), (row.name_doctor, row.specialty, row.costo, row.totalOrder, row.total_w));
    }

    /// <summary>
    /// Creates the commercial line, state and municipality a branch needs. dalvetix fills
    /// id_dalvetix_commercial_line for the API tests. The long name "Line X" is what branch
    /// listings show upper-cased.
    /// </summary>
    private async Task<(CommercialLine line, State state, Municipality town)> AddPlace(string name, int? dalvetix = null)
    {
        var line = await Add(new CommercialLine { short_name = "s" + name, long_name = "Line " + name, rfc = "XAXX010101000", theme_color = "#000", id_dalvetix_commercial_line = dalvetix });
        var state = await Add(new State { name = "State " + name });
        var town = await Add(new Municipality { id_state = state.id_state, name = "Town " + name });
        return (line, state, town);
    }

    /// <summary>
    /// Inserts a branch directly, bypassing the service, with status "pendiente".
    /// </summary>
    private async Task<Branch> AddBranch(string name)
    {
        var (line, state, town) = await AddPlace(name);
        return await Add(new Branch { id_commercial_line = line.id_commercial_line, id_state = state.id_state, id_municipality = town.id_municipality, name = name, code = name, number_phone = "1", email = "b@x", address = "a", colony = "c", status = "pendiente" });
    }

    [Fact]
    public async Task Branches_CreateListUpdateDelete_WithLogo()
    {
        var (line, state, town) = await AddPlace("Centro");
        var logo = Encoding.ASCII.GetBytes("logo");
        // Returns a new model, with a new FormFile over the logo bytes, on every call.
        BranchDto.CreateViewModel create() => new() { id_commercial_line = line.id_commercial_line, id_state = state.id_state, id_municipality = town.id_municipality, name = "centro", code = "c01", number_phone = "1", email = "c@x", address = "a", colony = "col", url = "", logo = File("logo.png", logo) };
        await factory.Call<IBranchService>(s => s.Create(create()));
        // A second branch with the same data is refused as a conflict.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IBranchService>(s => s.Create(create())));

        // The service upper-cases name, code and colony, reports the status as "Incompleto" and
        // keeps an empty url.
        var branch = Assert.Single(await factory.Call<IBranchService, List<BranchDto.BranchViewModel>>(s => s.List()), b => b.code == "C01");
        Assert.Equal(("CENTRO", "COL", "Incompleto", "LINE CENTRO", ""), (branch.name, branch.colony, branch.status, branch.name_long_commercial_line, branch.url));
        // The listing returns the stored logo's bytes.
        Assert.Equal(logo, branch.imgLogo);
        Assert.Equal("C01", Assert.Single(await factory.Call<IBranchService, List<BranchDto.BranchCommercialLineViewModel>>(s => s.ListBranchCommercialLine(line.id_commercial_line))).code);
        // Counted at least once, because the count covers every branch stored in the shared
        // database.
        Assert.True(await factory.Call<IBranchService, int>(s => s.GetBranchesImcomplete()) >= 1);

        // Unlike create, update stores name and code exactly as given, as the next assertion
        // shows.
        var update = new BranchDto.UpdateViewModel { id_branch = branch.id_branch, id_commercial_line = line.id_commercial_line, id_state = state.id_state, id_municipality = town.id_municipality, name = "Centro Sur", code = "c02", number_phone = "2", email = "s@x", address = "b", colony = "d", cp = 64000, certificate = "cert" };
        await factory.Call<IBranchService>(s => s.Update(update));
        var byId = await factory.Call<IBranchService, BranchDto.BranchViewModel>(s => s.GetBranchById(branch.id_branch));
        Assert.Equal(("Centro Sur", "c02", "cert"), (byId.name, byId.code, byId.certificate));
        var stored = await factory.Data(db => db.Branch.SingleAsync(b => b.id_branch == branch.id_branch));
        // The entity's logo field holds the file name. The file is deleted here so that no logo
        // stays on disk.
        System.IO.File.Delete(Path.Combine("Storage", "Images", "Branches", "Logos", stored.logo));

        await factory.Call<IBranchService>(s => s.Delete(branch.id_branch));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IBranchService>(s => s.Delete(branch.id_branch)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IBranchService, BranchDto.BranchViewModel>(s => s.GetBranchById(branch.id_branch)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IBranchService>(s => s.Update(update)));
    }

    [Fact]
    public async Task Branches_UploadCsv_CreatesThenUpdates_AndRejectsIncompleteRows()
    {
        await AddPlace("Norte");
        // Column order of the upload: commercial line, state, municipality, branch name, code,
        // phone, email, address, colony, zip, url, responsible, licence and sampling flag.
        const string header = "razon,estado,municipio,sucursal,codigo,telefono,email,direccion,colonia,cp,url,responsable,cedula,toma\n";
        IFormFile csv(string rows, string name = "branches.csv") => File(name, Encoding.UTF8.GetBytes(header + rows));
        // Lower-case names find the stored line, state and municipality. "si" sets toma to true,
        // and name and responsible are upper-cased while the address keeps its case on create.
        await factory.Call<IBranchService>(s => s.UploadBranchCsv(csv("line norte,state norte,town norte,sucursal norte,N01,555,n@x,calle 1,centro,64000,http://n,ana,123,si\n")));
        var created = await factory.Data(db => db.Branch.Include(b => b.State).Include(b => b.Municipality).SingleAsync(b => b.code == "N01"));
        Assert.Equal(("SUCURSAL NORTE", "State Norte", "Town Norte", 64000, true, "ANA", "calle 1"), (created.name, created.State.name, created.Municipality.name, created.cp, created.toma, created.name_responsible, created.address));

        // Same code again: the row updates the branch (address upper-cased, sampling off).
        await factory.Call<IBranchService>(s => s.UploadBranchCsv(csv("line norte,state norte,town norte,sucursal norte,N01,555,n@x,calle 2,centro,64000,http://n,ana,123,no\n")));
        var updated = await factory.Data(db => db.Branch.SingleAsync(b => b.code == "N01"));
        // The update upper-cases the address, "no" sets toma to false, and the status stays
        // "pendiente".
        Assert.Equal(("CALLE 2", false, "pendiente"), (updated.address, updated.toma, updated.status));

        // An empty branch name fails the whole upload with a "Campos requeridos" conflict.
        var missing = await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IBranchService>(s => s.UploadBranchCsv(csv("line norte,state norte,town norte,,N02,555,n@x,a,c,1,u,r,1,si\n"))));
        Assert.StartsWith("Ocurrio un error: Campos requeridos", missing.Message);
        // An unknown commercial line fails with a conflict asking to register it first.
        var unknown = await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IBranchService>(s => s.UploadBranchCsv(csv("no such line,s,t,sucursal x,X01,555,n@x,a,c,1,u,r,1,si\n"))));
        Assert.StartsWith("Ocurrio un error: Debes de registrar una raz", unknown.Message);
        // A file not named .csv is ignored.
        await factory.Call<IBranchService>(s => s.UploadBranchCsv(csv("line norte,s,t,sucursal txt,T01,5,e,a,c,1,u,r,1,si\n", "branches.txt")));
        // Neither the ignored .txt row nor the rejected N02 row was saved.
        Assert.False(await factory.Data(db => db.Branch.AnyAsync(b => b.code == "T01" || b.code == "N02")));
    }

    [Fact]
    public async Task Branches_ApiVariants_ByExternalIds()
    {
        // Creates the place data with 9011 as the line's external id.
        var (line, state, town) = await AddPlace("Api", dalvetix: 9011);
        // The API variant finds the line by its external id and keys the branch by
        // id_dalvetix_branch. toma "1" turns sampling on.
        var create = new CreateViewModelApi { id_dalvetix_commercial_line = 9011, id_dalvetix_branch = 500, id_state = state.id_state, id_municipality = town.id_municipality, name = "api norte", number_phone = "1", email = "a@x", address = "a", colony = "col", toma = "1", id_process_center = 3 };
        await factory.Call<IBranchService>(s => s.CreateAPI(create));
        create.id_dalvetix_branch = 501; create.name = "API SUR";
        // A second branch, external id 501, whose name the update below tries to take.
        await factory.Call<IBranchService>(s => s.CreateAPI(create));
        var listed = Assert.Single(await factory.Call<IBranchService, List<BranchViewModelApi>>(s => s.ListApi()), b => b.id_dalvetix_branch == 500);
        // The API listing shows the name and colony upper-cased and the line's external id.
        Assert.Equal(("API NORTE", "COL", true, 9011), (listed.name, listed.colony, listed.toma, listed.id_dalvetix_commercial_line));
        // ListLocalStorage also includes the second branch.
        Assert.Contains(await factory.Call<IBranchService, List<BranchViewModelApi>>(s => s.ListLocalStorage()), b => b.id_dalvetix_branch == 501);

        // Renaming onto another branch's name is refused; "0" turns sampling off.
        var update = new UpdateViewModelApi { id_dalvetix_branch = 500, id_dalvetix_commercial_line = 9011, id_state = state.id_state, name = "API SUR", number_phone = "2", email = "b@x", address = "b", colony = "c", toma = "0" };
        // "API SUR" already belongs to branch 501, so this rename is refused.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<IBranchService>(s => s.UpdateAPI(update)));
        update.name = "api centro";
        await factory.Call<IBranchService>(s => s.UpdateAPI(update));
        var saved = await factory.Data(db => db.Branch.SingleAsync(b => b.id_dalvetix_branch == 500));
        // The API update stores the name as given, not upper-cased, and "0" turns sampling off.
        Assert.Equal(("api centro", false, null), (saved.name, saved.toma, saved.id_municipality));

        // After the delete by external id, deleting or updating the same external id raises
        // KernelNotFoundException.
        await factory.Call<IBranchService>(s => s.DeleteAPI(500));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IBranchService>(s => s.DeleteAPI(500)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IBranchService>(s => s.UpdateAPI(update)));
    }
}
