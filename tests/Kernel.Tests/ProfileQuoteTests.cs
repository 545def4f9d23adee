/*
 * Integration tests for profiles (exam packages), their stored prices, patient quotes with their
 * PDF and e-mail, and sampling packages. Every step goes through the shared KernelFactory fixture:
 * Call hands a lambda a resolved service and Data hands it the database context. Each test seeds
 * its own catalog under a distinct tag, so that codes and names stay unique while xUnit shares one
 * fixture across the class. Prices are checked twice, through the services' own views and through
 * the raw ProfilePrices rows, which grow by one row each time a profile price is stored.
 */
using System.Text;
using Kernel.Domain.DTO.Configuration.Profiles;
using Kernel.Domain.DTO.Configuration.Samplings;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using Xunit;
using QuoterCreate = Kernel.Domain.DTO.Configuration.Quoter.CreateViewModel;

namespace Kernel.Tests;

/// <summary>Profiles (packages of exams), their prices, quotes and samplings.</summary>
public class ProfileQuoteTests(KernelFactory factory) : IClassFixture<KernelFactory>
{
    /// <summary>
    /// These two wrappers fix the service type, so each call site only writes the lambda and the
    /// result type is inferred.
    /// </summary>
    private Task<T> Profile<T>(Func<IProfileService, Task<T>> call) => factory.Call(call);
    private Task<T> Quoter<T>(Func<IQuoterService, Task<T>> call) => factory.Call(call);

    /// <summary>A line with a branch and a default rate pricing two exams (100 and 50), each with its first method.</summary>
    private Task<(int line, int branch, Exam e1, Exam e2)> Catalog(string tag) => factory.Data(db =>
    {
        // The long name is what profile price views report as the commercial name, for example
        // "LINEA P" for tag "P".
        var line = db.Row(new CommercialLine { short_name = "L" + tag, long_name = "LINEA " + tag });
        var branch = db.Row(new Branch { name = "SUCURSAL " + tag, code = "S" + tag, id_commercial_line = line.id_commercial_line });
        // A default rate; the CSV upload below prices its profile on every default rate.
        var rate = db.Row(new Rate { name = "GENERAL", id_commercial_line = line.id_commercial_line, default_rate = true });
        // Adds an exam with a method marked as the first option and a price valid since yesterday,
        // so the price counts as current today.
        Exam Priced(string code, string name, decimal price)
        {
            // The code carries the tag, for example "GLUP", while the abbreviation stays "GLU";
            // the assertions tell apart views that show the code from views that show the
            // abbreviation.
            var exam = db.Row(new Exam { code = code + tag, name = name, abbreviation = code, individual_sale = true });
            db.Row(new ExamMethod { id_exam = exam.id_exam, firstOption = true });
            db.Row(new Price { id_exam = exam.id_exam, id_rate = rate.id_rate, price = price, from = DateTime.Today.AddDays(-1) });
            return exam;
        }
        // Glucose is priced 100 and cholesterol 50, which the price sums in every test below build
        // on.
        return Task.FromResult((line.id_commercial_line, branch.id_branch, Priced("GLU", "GLUCOSA", 100), Priced("COL", "COLESTEROL", 50)));
    });

    /// <summary>
    /// Builds a profile on a single commercial line, numbering its exams 1, 2, … in the order
    /// given, each with its own discount percentage.
    /// </summary>
    private Task<ProfileViewModel> NewProfile(string name, string code, int line, params (int exam, float percentage)[] exams) =>
        Profile(s => s.Create(new CreateViewModel
        {
            name = name, abbreviation = code, code = code,
            ProfileExam = new() { new() { id_commercial_line = line, exams = exams.Select((e, i) => new ListExamDiscount { id_exam = e.exam, order = i + 1, percentage = e.percentage }).ToList() } }
        }));

    [Fact]
    public async Task Profiles()
    {
        var (line, branch, e1, e2) = await Catalog("P");
        var id = (await NewProfile("QUIMICA P", "QP", line, (e1.id_exam, 10), (e2.id_exam, 0))).id_profile;
        // Its price on the line: 100 less 10 % plus 50
        var found = await Profile(s => s.FindClient(id, line, branch, 0, 0, 0, false));
        // The profile's name and both of its exams come back together with the price.
        Assert.Equal((140m, 2, "QUIMICA P"), (found.price, found.listExams!.Count, found.name));
        Assert.Equal(2, (await Profile(s => s.List())).Single(p => p.id_profile == id).exam_counter);
        var byId = await Profile(s => s.ListProfileById(id));
        // The percentages, sorted by order, come back in the order the exams were passed to
        // NewProfile.
        Assert.Equal(new[] { 10f, 0f }, byId.listProfileExams.OrderBy(x => x.order).Select(x => x.percentage));
        var withExams = (await Profile(s => s.ListProfilesWithExams())).Single(p => p.id_profile == id);
        // This view labels an exam with its code (GLUP, not GLU) and gives the line price as a
        // double under the line's long name.
        Assert.Equal(("GLUCOSA(GLUP)", 140d), (withExams.ProfileExams.First().name, withExams.PriceProfileViewModel.Single(x => x.commercial_name == "LINEA P").price));

        // Searches by name, code and id
        Assert.Contains(await Profile(s => s.ListProfileExam("quimica")), x => x.id_component == id + "-1");
        // The component id is "<id>-1" for a profile and "<id>-0" for an exam; the lower-case
        // profile search above shows that matching ignores case, and passing true here also lets
        // the search find the exam by its code.
        Assert.Contains(await Profile(s => s.ListProfileExam("GLUP", true)), x => x.id_component == e1.id_exam + "-0");
        // The component text joins the code and the name with a space.
        Assert.Equal("QP QUIMICA P", Assert.Single(await Profile(s => s.ListProfile("QUIM"))).component);
        Assert.Equal(id + "-1", Assert.Single(await Profile(s => s.ListProfileExamCode("qp"))).id_code);
        // The type string chooses the table; for a profile the label shows "QP", its code and
        // abbreviation alike.
        Assert.Equal("QUIMICA P(QP)", (await Profile(s => s.FindProfileExamFromIdType(id, "Profile"))).name);
        Assert.Equal("GLUCOSA(GLU)", (await Profile(s => s.FindProfileExamFromIdType(e1.id_exam, "Exam"))).name);
        // A supply row, so that the supplies search has something to find.
        await factory.Data(db => Task.FromResult(db.Row(new Additional { name = "GASA ESTERIL" })));
        Assert.Equal("GASA ESTERIL", Assert.Single(await Profile(s => s.ListProfileSupplies("GASA"))).component);

        // Update renames it and takes 20 % off the first exam: the price is stored again
        var row = byId.listProfileExams.Single(x => x.id_exam == e1.id_exam);
        // Only the glucose row is sent, with its existing ids so that it is matched and changed;
        // cholesterol stays in the profile, as the next price shows.
        await factory.Call<IProfileService>(s => s.Update(new UpdateViewModel
        {
            id_profile = id, name = "QUIMICA PLUS", abbreviation = "QP", code = "QP",
            listProfileCommercialLines = new() { new() { id_commercial_line = line, exams = new() {
                new() { id_profile_exam = row.id_profile_exam, id_profile_exam_commercial_line = row.id_profile_exam_commercial_line, id_exam = e1.id_exam, order = 1, percentage = 20 } } } }
        }));
        // 100 less 20 % is 80, plus 50 gives 130; the pattern unpacks the result inline.
        Assert.Equal((130m, "QUIMICA PLUS"), await Profile(s => s.FindClient(id, line, branch, 0, 0, 0, false)) is var f ? (f.price, f.name) : default);
        // Removing glucose leaves cholesterol as the single exam.
        await factory.Call<IProfileService>(s => s.DeleteExamProfile(id, row.id_profile_exam));
        Assert.Equal(e2.id_exam, Assert.Single((await Profile(s => s.ListProfileById(id))).listProfileExams).id_exam);
        await factory.Call<IProfileService>(s => s.Delete(id));
        Assert.DoesNotContain(await Profile(s => s.List()), p => p.id_profile == id);

        // A CSV adds a profile priced 300 on every default rate; getPriceFromRates reads it per line
        var csv = "code,abbreviation,name,cost,price,public_rate,accredited_rate,type\nPCSV,PC,PERFIL CSV,0,300,0,0,perfil\n";
        // The length passed is csv.Length, which equals the UTF-8 byte count only because the text
        // is plain ASCII.
        var file = new FormFile(new MemoryStream(Encoding.UTF8.GetBytes(csv)), 0, csv.Length, "csvFile", "perfiles.csv");
        await factory.Call<IProfileService>(s => s.UploadProfileCsv(new UploadProfilesCsv { csvFile = file }));
        var uploaded = Assert.Single(await Profile(s => s.ListProfile("PERFIL CSV")));
        // ListProfile's id_component is the bare id, with no "-1" suffix, which is why int.Parse
        // accepts it.
        Assert.Equal(300d, (await Profile(s => s.getPriceFromRates(int.Parse(uploaded.id_component)))).Single(x => x.id_commercial_line == line).price);
    }

    [Fact]
    public async Task Profiles_refuse_repeated_names_and_codes_and_unpriced_lines()
    {
        var (line, branch, e1, e2) = await Catalog("R");
        var id = (await NewProfile("RENAL", "RN", line, (e1.id_exam, 0))).id_profile;
        // A name that differs only in case counts as a repeat.
        await Assert.ThrowsAsync<KernelConflictException>(() => NewProfile("renal", "RN2", line, (e2.id_exam, 0)));
        // The code "gluR" collides with the exam code "GLUR" from this test's catalog, and the
        // message names the exam table.
        Assert.Equal("El código ya existe en otro éxamen", (await Assert.ThrowsAsync<KernelConflictException>(() => NewProfile("OTRO", "gluR", line))).Message);
        // "rn" collides with the profile RENAL's code "RN".
        Assert.Equal("El código ya existe en otro perfil", (await Assert.ThrowsAsync<KernelConflictException>(() => NewProfile("OTRO", "rn", line))).Message);

        // Another line has no price for it: the validation says so, and FindClient stops there
        var other = await factory.Data(db => Task.FromResult(db.Row(new CommercialLine { short_name = "L2", long_name = "LINEA 2" }).id_commercial_line));
        // ProfileValidation returns its finding as a string instead of throwing.
        Assert.Equal("El Perfil RENAL no Cuenta con un Precio para esta Linea Comercial", await Profile(s => s.ProfileValidation(id, other)));
        Assert.Equal("No Existe un Perfil Solicitado", await Profile(s => s.ProfileValidation(-1, line)));
        // With the last argument true, FindClient still refuses a line without a price.
        await Assert.ThrowsAsync<KernelConflictException>(() => Profile(s => s.FindClient(id, other, branch, 0, 0, 0, true)));
        Assert.Equal("No se encontro el precio del perfil RENAL", (await Assert.ThrowsAsync<KernelConflictException>(() => Profile(s => s.FindClient(id, other, branch, 0, 0, 0, false)))).Message);
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IProfileService>(s => s.Delete(-1)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IProfileService>(s => s.DeleteExamProfile(id, -1)));
    }

    /// <summary>RecorteCadena cuts a number to the analyte's digit counts; an analyte with none is not found.</summary>
    [Fact]
    public async Task Numbers_are_cut_to_the_analyte_digits()
    {
        // One analyte has a format of 2 integer digits and 1 decimal; the other has no number
        // format at all.
        var (cut, bare) = await factory.Data(db =>
        {
            var exam = db.Row(new Exam { code = "NUM", name = "NUMEROS" });
            var analyte = db.Row(new Analyte { id_exam = exam.id_exam, name = "Glucosa", AnalyteNumber = new AnalyteNumber { integers = 2, decimals = 1 } });
            return Task.FromResult((analyte.id_analyte, db.Row(new Analyte { id_exam = exam.id_exam, name = "Urea" }).id_analyte));
        });
        // "123.456" keeps the first two digits of 123 and the first decimal of 456, giving 12.4;
        // the decimal is cut, not rounded, since rounding would give 12.5.
        Assert.EndsWith("el resultado es: -> 12.4, el resultado formateado es el siguiente: 12.4", await Profile(s => s.RecorteCadena("123.456", cut)));
        // With no number format the analyte counts as not found.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => Profile(s => s.RecorteCadena("1.5", bare)));
    }

    [Fact]
    public async Task Profile_prices_sum_the_discounted_exam_prices()
    {
        var (line, _, e1, e2) = await Catalog("PP");
        // The exam's price is changed before the profiles exist, so each profile's first stored
        // price is based on 123.45.
        await factory.Data(db => db.Price.Where(p => p.id_exam == e1.id_exam).ExecuteUpdateAsync(u => u.SetProperty(p => p.price, 123.45m)));
        var a = (await NewProfile("PAQUETE A", "PA", line, (e1.id_exam, 10))).id_profile;
        var b = (await NewProfile("PAQUETE B", "PB", line, (e1.id_exam, 10), (e2.id_exam, 50))).id_profile;
        // 123.45 less 10 % (12.345, cut to 12.34) is 111.11; 50 less half is 25
        Task<decimal> Last(int id) => factory.Data(db => db.ProfilePrices.Where(p => p.id_profile == id).OrderBy(p => p.id_profile_price).Select(p => p.price).LastAsync());
        // B is 111.11 plus 25, which is 136.11.
        Assert.Equal((111.11m, 136.11m), (await Last(a), await Last(b)));

        // A new price of the exam is taken into every profile holding it, each once
        await factory.Data(db => db.Price.Where(p => p.id_exam == e1.id_exam).ExecuteUpdateAsync(u => u.SetProperty(p => p.price, 200m)));
        // The same exam is passed twice, yet each profile gets exactly one new row, as the count
        // of 2 for A shows (its creation row plus this one).
        await factory.Call<IProfilePriceService>(s => s.StorePriceProfileByExams(new() { e1.id_exam, e1.id_exam }));
        // 200 less 10 % is 180; B is 180 plus 25, which is 205.
        Assert.Equal((180m, 205m), (await Last(a), await Last(b)));
        Assert.Equal(2, await factory.Data(db => db.ProfilePrices.CountAsync(p => p.id_profile == a)));
        // A profile with no exam on any line stores nothing
        var empty = await factory.Data(db => Task.FromResult(db.Row(new Kernel.Entities.Configuration.Profile { name = "VACIO" }).id_profile));
        // The result is the number of prices stored.
        Assert.Equal(0, await factory.Call<IProfilePriceService, int>(s => s.StorePriceProfile(empty)));
        // A profile over two lines gets a price on each
        var (line2, _, e3, _) = await Catalog("PP2");
        // Glucose still costs 200 on the first line (180 after its 10 % discount); the second
        // line's exam has no percentage set and stays at 100.
        var c = (await Profile(s => s.Create(new CreateViewModel { name = "PAQUETE C", abbreviation = "PC", code = "PC", ProfileExam = new() {
            new() { id_commercial_line = line, exams = new() { new() { id_exam = e1.id_exam, order = 1, percentage = 10 } } },
            new() { id_commercial_line = line2, exams = new() { new() { id_exam = e3.id_exam, order = 2 } } } } }))).id_profile;
        // Sorted by line id, the first line, inserted before line2, comes first.
        Assert.Equal(new[] { 180m, 100m }, await factory.Data(db => db.ProfilePrices.Where(p => p.id_profile == c).OrderBy(p => p.id_commercial_line).Select(p => p.price).ToListAsync()));
    }

    [Fact]
    public async Task Quotes()
    {
        var (line, branch, e1, e2) = await Catalog("Q");
        // With no discounts the profile costs 100 + 50 = 150.
        var profile = (await NewProfile("LIPIDOS Q", "LQ", line, (e1.id_exam, 0), (e2.id_exam, 0))).id_profile;
        // A random six-character surname marks this run's patient, so that the mailbox search
        // picks out this run's e-mails only.
        var stamp = Guid.NewGuid().ToString("N")[..6].ToUpper();
        // The price rows a quote line must point to: glucose's exam price and the profile's single
        // price row.
        var (user, price, profilePrice) = await factory.Data(db => Task.FromResult((db.Row(new Kernel.Entities.Security.User { name = "RECEPCION" }).id_user,
            db.Price.Single(p => p.id_exam == e1.id_exam).id_price, db.ProfilePrices.Single(p => p.id_profile == profile).id_profile_price)));
        // One line per exam and one per profile; the patient's name is given in lower case.
        var made = await Quoter(s => s.Create(new QuoterCreate
        {
            id_branch = branch, name = "maria", paternal_surname = stamp, maternal_surname = "", observations = "ayuno", email = "maria@mail.example", phone = "",
            ListQuoterTests = new() { new() { id_exam = e1.id_exam, id_price = price, check_specimen = true }, new() { id_profile = profile, id_profile_price = profilePrice, array_specimens = new() } }
        }, user));
        // The generated code is "COT-" followed by five digits.
        Assert.Matches("^COT-[0-9]{5}$", made.code);

        var edit = await Quoter(s => s.EditQuoter(made.id_quoter));
        // The patient's name is stored in upper case.
        Assert.Equal("MARIA", edit.name);
        Assert.Equal(new[] { "GLUCOSA", "LIPIDOS Q" }, edit.ListQuoterTestViewModel.Select(t => t.name).OrderBy(n => n));
        // A new quote is listed with status false.
        Assert.Contains(await Quoter(s => s.List()), q => q.code == made.code && !q.status);
        var listed = Assert.Single(await Quoter(s => s.FindQuoter(branch, line, made.code)));
        Assert.Empty(await Quoter(s => s.FindQuoter(branch, line, made.code, "2000-01-01"))); // the code's quote, of another day
        // The exam is quoted at 100 and the profile at 150.
        Assert.Equal((100m, 150m), (listed.ListExamPrices!.Single().price, listed.ListProfilePrices!.Single().price));
        // The code is matched regardless of case.
        var forOrder = await Quoter(s => s.ListTestWorkOrder(made.code.ToLower(), branch, line));
        // Both quoted tests are listed for the work order, each with its price.
        Assert.Equal((2, e1.id_exam, profile), (forOrder.ListTestQuoter.Count, forOrder.ListExamPrices!.Single().id_exam, forOrder.ListProfilePrices!.Single().id_profile));
        Assert.Contains((await Quoter(s => s.ReportQuoter())).listQuoters, q => q.code == made.code);
        Assert.Contains((await Quoter(s => s.ReportQuoter("2000-01-01"))).listQuoters, q => q.code == made.code); // one date only: today's

        // Update adds an exam and checks the profile exams' specimen; the exam's test row can then go, and so can the profile's
        var quoterProfile = edit.ListQuoterTestViewModel.Single(t => t.id_quoter_profile != null).id_quoter_profile;
        // Adds cholesterol with glucose's price id and marks glucose's specimen as checked inside
        // the existing profile row.
        await factory.Call<IQuoterService>(s => s.Update(new() { id_quoter = made.id_quoter, observations = "sin ayuno", ListQuoterTests = new() {
            new() { id_exam = e2.id_exam, id_price = price },
            new() { id_profile = profile, id_quoter_profile = quoterProfile, id_profile_price = profilePrice, array_specimens = new() { new() { id_specimen = e1.id_specimen, check_specimen = true } } } } }));
        edit = await Quoter(s => s.EditQuoter(made.id_quoter));
        // Three tests now: glucose, cholesterol and the profile.
        Assert.Equal(3, edit.ListQuoterTestViewModel.Count);
        // The profile's two exam rows both end up with check_specimen true.
        Assert.Equal(new[] { true, true }, await factory.Data(db => db.QuoterExam.Where(x => x.id_quoter_profile == quoterProfile).Select(x => x.check_specimen).ToListAsync()));

        // The PDF holds the quote; the e-mail carries it to the SMTP sink, to the address given, else to the quote's own
        var pdf = await Quoter(s => s.CreatePdfQuoter(new() { id_quoter = made.id_quoter, send_email = true, email_client = "cliente@mail.example" }));
        var text = PrintTests.PdfText(Path.Combine("Storage", "Temp", pdf));
        // The profile's member exam and the branch's name appear in the PDF along with the quoted
        // items.
        foreach (var expected in new[] { made.code, "MARIA " + stamp, "GLUCOSA", "COLESTEROL", "LIPIDOS Q", "SUCURSAL Q" })
            Assert.Contains(expected, text);
        // Polls the SMTP stub's mailbox folder up to 50 times, 200 ms apart (about 10 s), for a
        // quote e-mail that names this run's patient and has this single recipient.
        async Task<MimeMessage?> Mail(string to)
        {
            MimeMessage? mail = null;
            for (int i = 0; i < 50 && mail == null; i++, await Task.Delay(200))
                mail = Directory.GetFiles(Path.Combine(KernelFactory.HostFolder, "..", "stubs", "mailbox", "new")).Select(f => MimeMessage.Load(f))
                    .FirstOrDefault(m => m.Subject == "Envío de cotización" && m.HtmlBody.Contains("MARIA " + stamp) && m.To.Mailboxes.Single().Address.ToLower() == to);
            return mail;
        }
        // The e-mail carries the PDF as its only attachment, under the same file name.
        Assert.Equal(pdf, ((MimePart)(await Mail("cliente@mail.example"))!.Attachments.Single()).FileName);
        // With no client address the e-mail goes to the address stored on the quote.
        await Quoter(s => s.CreatePdfQuoter(new() { id_quoter = made.id_quoter, send_email = true }));
        Assert.NotNull(await Mail("maria@mail.example"));

        // Removes an exam test by its quote-exam id.
        await factory.Call<IQuoterService>(s => s.DeleteQuoterTest(edit.ListQuoterTestViewModel.First(t => t.id_quoter_exam != null).id_quoter_exam));
        // Passing null for the exam id removes the profile test by its quote-profile id instead.
        await factory.Call<IQuoterService>(s => s.DeleteQuoterTest(null, edit.ListQuoterTestViewModel.Single(t => t.id_quoter_profile != null).id_quoter_profile));
        // Of the three tests one remains.
        Assert.Single((await Quoter(s => s.EditQuoter(made.id_quoter))).ListQuoterTestViewModel);
        await factory.Call<IQuoterService>(s => s.Delete(made.id_quoter));
        // Once the quote is deleted, EditQuoter no longer finds it.
        await Assert.ThrowsAsync<KernelNotFoundException>(() => Quoter(s => s.EditQuoter(made.id_quoter)));
    }

    [Fact]
    public async Task Quotes_are_all_or_nothing_and_unknown_ones_are_refused()
    {
        var (_, branch, e1, _) = await Catalog("QR");
        // This exam has no method row, unlike the catalog's exams, which makes the quote creation
        // below fail.
        var (user, noMethod, price) = await factory.Data(db => Task.FromResult((db.Row(new Kernel.Entities.Security.User { name = "CAJA" }).id_user,
            db.Row(new Exam { code = "NOMET", name = "SIN METODO" }).id_exam, db.Price.Single(p => p.id_exam == e1.id_exam).id_price)));
        var before = await factory.Data(db => db.Quoter.CountAsync());
        // The first test line is valid and only the second one fails.
        await Assert.ThrowsAsync<KernelConflictException>(() => Quoter(s => s.Create(new QuoterCreate
        {
            id_branch = branch, name = "", paternal_surname = "", maternal_surname = "", observations = "", email = "", phone = "",
            ListQuoterTests = new() { new() { id_exam = e1.id_exam, id_price = price }, new() { id_exam = noMethod, id_price = price } }
        }, user)));
        // No quote was kept, not even for the valid first line.
        Assert.Equal(before, await factory.Data(db => db.Quoter.CountAsync()));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => Quoter(s => s.ListTestWorkOrder("COT-99999", branch, 1)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IQuoterService>(s => s.Delete(-1)));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<IQuoterService>(s => s.DeleteQuoterTest(-1)));
        // An unknown quote makes PDF creation fail with a conflict, not with not-found.
        await Assert.ThrowsAsync<KernelConflictException>(() => Quoter(s => s.CreatePdfQuoter(new() { id_quoter = -1 })));
    }

    [Fact]
    public async Task Samplings()
    {
        // Two items in categories 1 and 3, an exam and a bare profile to attach packages to.
        var (tube, needle, exam, profile) = await factory.Data(db => Task.FromResult((
            db.Row(new SamplingItem { name = "TUBO ROJO", code = "TR", price = 10, id_sampling_items_category = 1 }),
            db.Row(new SamplingItem { name = "AGUJA", code = "AG", price = 5, id_sampling_items_category = 3 }),
            db.Row(new Exam { code = "SMP", name = "PLAQUETAS" }), db.Row(new Kernel.Entities.Configuration.Profile { name = "PAQ SMP" }))));
        // Package items are given by id only; the price comes from the item.
        var items = new List<SamplingItemView> { new() { id_sampling_item = tube.id_sampling_item }, new() { id_sampling_item = needle.id_sampling_item } };
        await factory.Call<ISamplingService>(s => s.Create(new SamplingView { name = "Toma basica", code = "TB", items = items }));
        // Repeating a name or a code in another case is refused.
        await Assert.ThrowsAsync<KernelConflictException>(() => factory.Call<ISamplingService>(s => s.Create(new SamplingView { name = "TOMA BASICA", code = "tb", items = new() })));

        var package = (await factory.Call<ISamplingService, List<SamplingView>>(s => s.ListSamplings())).Single(x => x.code == "TB");
        // Item prices come back as text with a dollar sign.
        Assert.Equal(new[] { "$10", "$5" }, package.items.Select(i => i.price).OrderBy(p => p));
        var itemIds = new[] { tube.id_sampling_item, needle.id_sampling_item }.Order();
        Assert.Equal(itemIds, package.items.Select(i => i.id_sampling_item).Order());
        // The item catalog lists the category-1 tube but not the category-3 needle.
        var catalog = await factory.Call<ISamplingService, List<SamplingItemView>>(s => s.ListSamplingItems());
        Assert.Contains(catalog, i => i.name == "TUBO ROJO");
        Assert.DoesNotContain(catalog, i => i.name == "AGUJA");

        // A package for an exam, and the whole set of packages of a profile
        await factory.Call<ISamplingService>(s => s.SaveSamplingFromExam(new() { id_exam = exam.id_exam, id_sampling = package.id_sampling }));
        var ofExam = await factory.Call<ISamplingService, SamplingExamViewModel>(s => s.GetSamplingFromExam(exam.id_exam));
        Assert.Equal(("Toma basica", 2), (ofExam.name_sampling, ofExam.items.Count));
        Assert.Equal(itemIds, ofExam.items.Select(i => i.id_sampling_item).Order());
        // An exam with no package gives an empty view with id 0 instead of an exception.
        Assert.Equal(0, (await factory.Call<ISamplingService, SamplingExamViewModel>(s => s.GetSamplingFromExam(-1))).id_sampling);
        // The same call links a profile: the profile's id goes in id_exam and its packages go in
        // samplings_id.
        await factory.Call<ISamplingService>(s => s.SaveSamplingFromExam(new() { id_exam = profile.id_profile, samplings_id = new() { package.id_sampling } }));
        var ofProfile = Assert.Single(await factory.Call<ISamplingService, List<SamplingExamViewModel>>(s => s.GetSamplingFromProfile(profile.id_profile)));
        Assert.Equal(package.id_sampling, ofProfile.id_sampling);
        Assert.Equal(itemIds, ofProfile.items.Select(i => i.id_sampling_item).Order());

        // Scanning a nim records its sampling time once; an unknown nim is refused
        await factory.Data(db => Task.FromResult(db.Row(new WorkOrder { nim = "SCAN0001" })));
        // The second scan must not add a second time row.
        for (int i = 0; i < 2; i++)
            await factory.Call<ISamplingService>(s => s.ScanSample("SCAN0001"));
        Assert.Equal(1, await factory.Data(db => db.SamplingsTime.CountAsync(x => x.nim == "SCAN0001")));
        await Assert.ThrowsAsync<KernelNotFoundException>(() => factory.Call<ISamplingService>(s => s.ScanSample("NO-NIM")));
    }
}
