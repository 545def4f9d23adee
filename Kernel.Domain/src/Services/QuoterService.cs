/*
 * Manages price quotes for exams and profiles and stores them through the shared EF Core context.
 * A quote is one Quoter header row plus QuoterExam rows. A standalone exam is a QuoterExam row
 * with a null id_quoter_profile. A profile is a QuoterProfile row plus one QuoterExam row for each
 * exam linked to that profile, and those rows carry the profile's id_quoter_profile. Create,
 * Update and the delete methods write these tables and call SaveChanges after each add or remove;
 * only Create wraps its writes in a transaction. EditQuoter, ListTestWorkOrder and FindQuoter read
 * the same two tables back into view models, and the last two ask the exam and profile services
 * for current pricing. CreatePdfQuoter renders a quote to PDF and can hand it to the email
 * service.
 */
using HtmlAgilityPack;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Profiles;
using Kernel.Domain.DTO.Configuration.Quoter;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Every method works through the single injected context, so all changes in one call share one
    /// change tracker.
    /// </summary>
    public class QuoterService : IQuoterService
    {
        /// <summary>
        /// Each method saves right after each add or remove rather than once at the end.
        /// </summary>
        private readonly Data.DbContextKernel _context;
        /// <summary>
        /// Created here rather than injected, and used only by CreatePdfQuoter to render the PDF
        /// from the context and configuration.
        /// </summary>
        private readonly ICreatePdfUtility _createPdfUtility = new ICreatePdfUtility();
        /// <summary>
        /// Used only by SendEmailStatement to mail the rendered PDF.
        /// </summary>
        private readonly IEmailService _emailService;
        /// <summary>
        /// Passed through to the PDF utility.
        /// </summary>
        private readonly IConfiguration _config;
        /// <summary>
        /// Supplies the priced exam details that ListTestWorkOrder and FindQuoter attach to
        /// standalone exam rows.
        /// </summary>
        private readonly IExamService _examService;
        /// <summary>
        /// Supplies the priced profile details that ListTestWorkOrder and FindQuoter attach to
        /// quoted profiles.
        /// </summary>
        private readonly IProfileService _profileService;

        public QuoterService(Data.DbContextKernel context, IConfiguration config, IEmailService emailService, IExamService examService, IProfileService profileService)
        {
            _context = context;
            _config = config;
            _emailService = emailService;
            _examService = examService;
            _profileService = profileService;
        }

        /// <summary>
        /// Builds a new quote and returns its generated id and code. It first derives the next
        /// code, then inserts the header and every requested test inside one transaction. Any
        /// failure after the transaction starts rolls back all rows and surfaces as
        /// KernelConflictException.
        /// </summary>
        public async Task<QuoterReturnId> Create(Kernel.Domain.DTO.Configuration.Quoter.CreateViewModel model, int id_user)
        {
            // The code comes from the quote with the highest id_quoter and is read before the
            // transaction begins. For example, a last code of "COT-00041" splits into "COT" and
            // "00041", and 41 + 1 gives "COT-00042".
            string code = "";
            var quote = await _context.Quoter.OrderByDescending(q => q.id_quoter).FirstOrDefaultAsync();
            //Colocar el codigo de la cotizacion
            if (quote == null)
            {
                // An empty Quoter table starts the sequence at 1.
                code = "COT-00001";
            }
            else
            {
                // The stored code needs at least one hyphen followed by digits. A code without a
                // hyphen or with a non-numeric part throws here, outside the try, so that
                // exception reaches the caller unchanged instead of becoming
                // KernelConflictException.
                string[] codigoCotizacion = quote.code.Split("-");
                // Only the prefix and the number are kept; any further hyphen segments are
                // ignored.
                string[] numeroCodigo = new[] { codigoCotizacion[0], codigoCotizacion[1] };

                int numero = int.Parse(numeroCodigo[1]) + 1;
                // PadLeft only widens, so past 99999 the number simply grows: 99999 becomes
                // "COT-100000".
                code = "COT-" + numero.ToString().PadLeft(5, '0');
            }

            // Covers the header and every QuoterProfile and QuoterExam row; the single catch below
            // rolls all of them back together.
            using var transaction = _context.Database.BeginTransaction();
            try
            {
                // An id_patient of 0 is stored as null, which makes the quote use its own name
                // fields. Empty strings become null and other text is uppercased. observations is
                // uppercased without the empty check, so an empty value stays an empty string.
                var quoter = new Entities.Configuration.Quoter
                {
                    id_user = id_user,
                    id_patient = model.id_patient == 0 ? null : model.id_patient,
                    id_branch = model.id_branch,
                    code = code,
                    name = model.name == "" ? null : model.name.ToUpper(),
                    paternal_surname = model.paternal_surname == "" ? null : model.paternal_surname.ToUpper(),
                    maternal_surname = model.maternal_surname == "" ? null : model.maternal_surname.ToUpper(),
                    observations = model.observations.ToUpper(),
                    email = model.email == "" ? null : model.email.ToUpper(),
                    phone = model.phone == "" ? null : model.phone.ToUpper()
                };

                _context.Quoter.Add(quoter);
                // Saving here generates id_quoter, which every child row below needs as its
                // foreign key.
                await _context.SaveChangesAsync();

                // A quote with no tests is committed with only its header row.
                if (quoter.id_quoter > 0 && model.ListQuoterTests.Count() > 0)
                {
                    // Each item is treated as a profile when id_profile is set; otherwise it is
                    // treated as a standalone exam when id_exam is set. An item with neither adds
                    // nothing.
                    foreach (var test in model.ListQuoterTests)
                    {
                        //Si es un perfil
                        if (test.id_profile != null)
                        {
                            //Consulto si es un perfil
                            var profile = await _context.Profiles.Where(x => x.id_profile == test.id_profile).FirstOrDefaultAsync();
                            // The outer catch replaces this exception with
                            // KernelConflictException, so the caller gets a conflict rather than
                            // not-found.
                            if (profile == null)
                            {
                                throw new KernelNotFoundException("El perfil seleccionado no se encontro");
                            }

                            try
                            {
                                // The profile price is recorded here once, not on the child exam
                                // rows. Casting the nullable id_profile_price throws when it is
                                // null, which rolls back the whole quote.
                                var quoterProfile = new QuoterProfile
                                {
                                    id_quoter = quoter.id_quoter,
                                    id_profile = (int)test.id_profile,
                                    id_profile_price = (int)test.id_profile_price,
                                    is_urgent = test.is_urgent,
                                    price_urgent = test.price_urgent
                                };
                                _context.QuoterProfile.Add(quoterProfile);
                                // Saved now so id_quoter_profile exists before the child
                                // QuoterExam rows reference it.
                                await _context.SaveChangesAsync();

                                // The ProfileExams link table decides which exams the profile
                                // expands into; one QuoterExam row is written per linked exam.
                                var listExamsProfile = await _context.ProfileExams.Where(x => x.id_profile == test.id_profile).ToListAsync();
                                if (listExamsProfile.Count > 0)
                                {
                                    foreach (var exam in listExamsProfile)
                                    {
                                        var id_exam = exam.id_exam;
                                        var is_imagenology = false;

                                        // Loads the exam together with its Section so the imaging
                                        // check below can read it. If no exam row matches, this
                                        // profile exam gets no QuoterExam row.
                                        var examsProfile = await _context.Exams.Include(x => x.Section).Where(x => x.id_exam == id_exam).ToListAsync();

                                        foreach (var item in examsProfile)
                                        {
                                            if (item == null)
                                            {
                                                throw new KernelNotFoundException("No se encontro un examen del perfil");
                                            }
                                            // An exam with no Section counts as non-imaging and
                                            // therefore must have a method.
                                            is_imagenology = item.Section != null ? item.Section.is_imagenology : false;
                                            // An exam needs a method flagged firstOption unless
                                            // its section is imaging. For example, an imaging exam
                                            // without methods passes, while a lab exam without a
                                            // firstOption method aborts the whole quote.
                                            if (await _context.ExamMethods.Where(m => m.id_exam == id_exam && m.firstOption == true).FirstOrDefaultAsync() == null && is_imagenology == false)
                                            {
                                                throw new KernelNotFoundException("No se encontro el metodo del examen: " + item.name);
                                            }

                                            try
                                            {
                                                // Matches the request's specimen list against this
                                                // exam's specimen. When a match exists, its check
                                                // flag is copied and the check date is set to now,
                                                // even if the flag is false. Without a match, the
                                                // flag is false and the date is null.
                                                var specimen = test.array_specimens.Where(x => x.id_specimen == item.id_specimen)
                                                .Select(x => new ExamSpecimenViewModel
                                                {
                                                    id_specimen = x.id_specimen,
                                                    check_specimen = x.check_specimen,
                                                    specimen_name = x.specimen_name
                                                }).FirstOrDefault();
                                                var curves_aux = "";
                                                if (test.curves_aux != null)
                                                {
                                                    curves_aux = JsonConvert.SerializeObject(test.curves_aux);
                                                }

                                                // id_price stays null because the profile's price
                                                // lives on QuoterProfile.id_profile_price. Urgency
                                                // is copied from the profile item onto each child
                                                // row.
                                                var examQuoter = new QuoterExam
                                                {
                                                    id_quoter = quoter.id_quoter,
                                                    id_quoter_profile = quoterProfile.id_quoter_profile,
                                                    id_price = null,
                                                    id_exam = id_exam,
                                                    check_specimen = specimen != null ? specimen.check_specimen : false,
                                                    check_specimen_date = specimen != null ? DateTime.Now : null,
                                                    curves = curves_aux.Length > 0 ? curves_aux : null,
                                                    is_urgent = test.is_urgent,
                                                    price_urgent = test.price_urgent
                                                };
                                                _context.QuoterExam.Add(examQuoter);
                                                await _context.SaveChangesAsync();
                                            }
                                            catch (Exception eq)
                                            {
                                                throw eq;
                                            }
                                        }
                                    }
                                    // Skips the standalone-exam branch below, so an item with a
                                    // profile never also inserts a standalone exam.
                                    continue;
                                }
                                else
                                {
                                    // A profile with no linked exams rejects the entire quote
                                    // through the outer rollback.
                                    throw new KernelNotFoundException("No se encontraron exámenes para el perfil : " + profile.name);
                                }
                            }
                            catch (Exception ine)
                            {
                                throw ine;
                            }
                        }

                        //Si es un examen
                        if (test.id_exam != null)
                        {
                            // Standalone exams go through the same existence and method checks as
                            // profile exams.
                            var is_imagenology = false;
                            //Busco el examen en la base de datos
                            var exam = await _context.Exams.Include(x => x.Section).Where(x => x.id_exam == test.id_exam).FirstOrDefaultAsync();
                            if (exam == null)
                            {
                                throw new KernelNotFoundException("No se encontro un examen");
                            }
                            is_imagenology = exam.Section != null ? exam.Section.is_imagenology : false;
                            //Busco si tiene metodo
                            if (await _context.ExamMethods.Where(x => x.id_exam == test.id_exam && x.firstOption == true).FirstOrDefaultAsync() == null && is_imagenology == false)
                            {
                                // Like every throw inside the try, this one reaches the caller as
                                // KernelConflictException after the rollback.
                                throw new KernelNotFoundException("El examen " + exam.name + " no cuenta con un metodo");
                            }

                            try
                            {
                                // A standalone exam carries its own id_price and a null
                                // id_quoter_profile. Its check date is stamped only when
                                // check_specimen is true. Casting a null id_price throws and rolls
                                // back.
                                var examQuoter = new QuoterExam
                                {
                                    id_quoter = quoter.id_quoter,
                                    id_quoter_profile = null,
                                    id_exam = (int)test.id_exam,
                                    id_price = (int)test.id_price,
                                    check_specimen = test.check_specimen,
                                    check_specimen_date = test.check_specimen ? DateTime.Now : null,
                                    is_urgent = test.is_urgent,
                                    price_urgent = test.price_urgent
                                };
                                _context.QuoterExam.Add(examQuoter);
                                await _context.SaveChangesAsync();
                            }
                            catch (Exception ew)
                            {
                                throw ew;
                            }
                        }
                    }
                }

                // Commits only after every item has been saved; the returned id and code come from
                // the saved header.
                transaction.Commit();
                return new QuoterReturnId
                {
                    id_quoter = quoter.id_quoter,
                    code = quoter.code
                };
            }
            catch (Exception)
            {
                // Undoes every row inserted since BeginTransaction, then discards the original
                // exception in favour of a generic conflict.
                transaction.Rollback();
                throw new KernelConflictException();
            }
        }

        /// <summary>
        /// Removes a quote and everything under it without a transaction, saving after each group.
        /// </summary>
        public async Task Delete(int id_quoter)
        {
            // Exam rows are deleted first because profile-linked exam rows reference QuoterProfile
            // rows.
            var quoterExams = await _context.QuoterExam.Where(q => q.id_quoter == id_quoter).ToListAsync();
            if (quoterExams.Count > 0)
            {
                _context.QuoterExam.RemoveRange(quoterExams);
                await _context.SaveChangesAsync();
            }

            // Profile rows are deleted before the header, which they reference through id_quoter.
            var quoterProfiles = await _context.QuoterProfile.Where(qt => qt.id_quoter == id_quoter).ToListAsync();
            if (quoterProfiles.Count > 0)
            {
                _context.QuoterProfile.RemoveRange(quoterProfiles);
                await _context.SaveChangesAsync();
            }

            // The existence check runs only after the children are gone, so an unknown id throws
            // after deleting nothing.
            var quoter = await _context.Quoter.Where(q => q.id_quoter == id_quoter).FirstOrDefaultAsync();
            if (quoter == null)
            {
                throw new KernelNotFoundException("No se encontro la cotización seleccionada");
            }

            _context.Quoter.Remove(quoter);
            await _context.SaveChangesAsync();
        }


        /// <summary>
        /// Removes one test from a quote. Pass id_quoter_exam for a standalone exam row,
        /// id_quoter_profile for a whole profile, or both to remove both. With both left null,
        /// nothing happens.
        /// </summary>
        public async Task DeleteQuoterTest(int? id_quoter_exam = null, int? id_quoter_profile = null)
        {
            //Si el examen es seleccionado
            if (id_quoter_exam != null)
            {
                var exam = await _context.QuoterExam.Where(x => x.id_quoter_exam == id_quoter_exam).FirstOrDefaultAsync();
                if (exam == null)
                {
                    throw new KernelNotFoundException("No se encontro el examen en la cotización");
                }
                // Removes just this row, whether or not it belongs to a profile.
                _context.QuoterExam.Remove(exam);
                await _context.SaveChangesAsync();
            }

            //Sio el perfil es seleccionado
            if (id_quoter_profile != null)
            {
                var quoterProfile = await _context.QuoterProfile.Where(x => x.id_quoter_profile == id_quoter_profile).FirstOrDefaultAsync();
                if (quoterProfile == null)
                {
                    throw new KernelNotFoundException("No se encontro el perfil a eliminar");
                }
                // The profile's child exam rows are removed and saved before the profile row they
                // reference.
                var listQuoterExams = await _context.QuoterExam.Where(x => x.id_quoter_profile == id_quoter_profile).ToListAsync();
                if (listQuoterExams.Count > 0)
                {
                    _context.QuoterExam.RemoveRange(listQuoterExams);
                    await _context.SaveChangesAsync();
                }
                _context.QuoterProfile.Remove(quoterProfile);
                await _context.SaveChangesAsync();
            }
        }

        /// <summary>
        ///  Listar todas las cotizaciones 
        /// </summary>
        /// <returns>Lista de cotizaciones registradas</returns>
        public async Task<List<ListQuoterViewModel>> List()
        {
            // Projects every quote with no ordering or filter. Names come from the linked Patient
            // when id_patient is set, otherwise from the quote's own fields. Dates are formatted
            // dd/MM/yyyy. status and use_admision both depend on used_at: a quote with used_at set
            // reports true and that date.
            var list = await _context.Quoter.Include(x => x.Branch)
                            .Include(x => x.Patient)
                            .Include(x => x.User)
                            .Select(x => new ListQuoterViewModel
                            {
                                id_quoter = x.id_quoter,
                                id_user = x.id_user,
                                íd_patient = (int)x.id_patient,
                                id_branch = x.id_branch,
                                code = x.code,
                                name = x.id_patient == null ? x.name : x.Patient.name,
                                paternal_surname = x.id_patient == null ? x.paternal_surname : x.Patient.paternal_surname,
                                maternal_surname = x.id_patient == null ? x.maternal_surname : x.Patient.maternal_surname,
                                name_user = x.User.name + " " + x.User.paternal_surname + " " + x.User.maternal_surname,
                                branch = x.Branch.name,
                                observations = x.observations,
                                date = x.created_at.Date.ToString("dd/MM/yyyy"),
                                use_admision = x.used_at != null ? x.used_at.Value.Date.ToString("dd/MM/yyyy") : null,
                                status = x.used_at != null ? true : false
                            }).ToListAsync();

            return list;
        }

        /// <summary>
        /// Rebuilds a quote for editing. Standalone exam rows map one-to-one onto list entries,
        /// while all rows of one quoted profile collapse into a single entry. The header is then
        /// loaded and copied into the model.
        /// </summary>
        public async Task<QuoterViewModel> EditQuoter(int id_quoter)
        {
            var model = new QuoterViewModel();
            var list_test = new List<ListQuoterTestViewModel>();

            // Loads every include the two mappings need: Exam.Specimen for specimens, Price for
            // standalone exams, and QuoterProfile with Profile and ProfilePrice for profiles.
            var examsQuoter = await _context.QuoterExam.Include(x => x.Exam).ThenInclude(x => x.Specimen).Include(x => x.Price).Include(x => x.QuoterProfile).ThenInclude(x => x.Profile).Include(x => x.QuoterProfile).ThenInclude(x => x.ProfilePrice).Where(x => x.id_quoter == id_quoter).ToListAsync();
            if (examsQuoter.Count > 0)
            {
                foreach (var test in examsQuoter)
                {
                    // Rows with an id_quoter_profile belong to a profile and are grouped by that
                    // id in list_test.
                    if (test.id_quoter_profile != null)
                    {
                        // Finds the entry already built for this profile, if an earlier row of the
                        // same profile was seen.
                        var findQuoter = list_test.Find(x => x.id_quoter_profile == test.id_quoter_profile);
                        var array_specimens = new List<ExamSpecimenViewModel>();
                        var array_curves = new List<CurvesViewModel>();
                        // The first row of a profile creates the entry with its own specimen and
                        // any curves it holds.
                        if (findQuoter == null)
                        {
                            array_specimens.Add(new ExamSpecimenViewModel
                            {
                                specimen_name = test.Exam.Specimen.name,
                                check_specimen = test.check_specimen,
                                id_specimen = test.Exam.id_specimen
                            });
                            if (test.curves != null)
                            {
                                // Curves are stored as JSON by Create and Update and are turned
                                // back into CurvesViewModel items here.
                                var array_curves_aux = JsonConvert.DeserializeObject<List<CurvesViewModel>>(test.curves);
                                array_curves.AddRange(array_curves_aux);
                            }
                            // Code, name and price come from the profile, not the exam, and the
                            // price is converted to float. id_quoter_exam is null because the
                            // entry stands for the whole profile.
                            list_test.Add(new ListQuoterTestViewModel
                            {
                                id_quoter = test.id_quoter,
                                id_quoter_exam = null,
                                id_quoter_profile = test.id_quoter_profile,
                                id_profile = test.QuoterProfile.id_profile,
                                id_profile_price = test.QuoterProfile.id_profile_price,
                                code = test.QuoterProfile.Profile.code,
                                name = test.QuoterProfile.Profile.name,
                                price = (float)test.QuoterProfile.ProfilePrice.price,
                                is_urgent = test.is_urgent,
                                array_specimens = array_specimens,
                                curves_aux = array_curves
                            });
                        }
                        else
                        {
                            // Later rows reuse the entry's own lists by reference, so the
                            // additions below change the entry directly. Each specimen id is added
                            // once. For example, three exams with specimens A, A and B give two
                            // specimens.
                            array_specimens = findQuoter.array_specimens;
                            if (array_specimens.Find(x => x.id_specimen == test.Exam.id_specimen) == null)
                            {
                                array_specimens.Add(new ExamSpecimenViewModel
                                {
                                    check_specimen = test.check_specimen,
                                    id_specimen = test.Exam.id_specimen,
                                    specimen_name = test.Exam.Specimen.name
                                });
                            }
                            array_curves = findQuoter.curves_aux;
                            if (test.curves != null)
                            {
                                var array_curves_aux = JsonConvert.DeserializeObject<List<CurvesViewModel>>(test.curves);
                                // Curves from every row of the profile that holds them are
                                // appended to the same list.
                                array_curves.AddRange(array_curves_aux);
                            }
                            findQuoter.array_specimens = array_specimens;
                            findQuoter.curves_aux = array_curves;
                        }
                    }
                    else
                    {
                        // Standalone exam rows keep their own id_quoter_exam and price, plus a
                        // single specimen name and check flag instead of a list.
                        list_test.Add(new ListQuoterTestViewModel
                        {
                            id_quoter = test.id_quoter,
                            id_quoter_exam = test.id_quoter_exam,
                            id_exam = test.id_exam,
                            id_price = test.id_price,
                            code = test.Exam.code,
                            name = test.Exam.name,
                            price = (float)test.Price.price,
                            is_urgent = test.is_urgent,
                            name_specimen = test.Exam.Specimen.name,
                            check_specimen = test.check_specimen
                        });
                    }
                }
            }

            //Busco el usuario y el paciente de las cotizaciones
            var quoter = await _context.Quoter.Include(x => x.Patient).Include(x => x.User).Where(x => x.id_quoter == id_quoter).FirstOrDefaultAsync();
            if (quoter == null)
            {
                throw new KernelNotFoundException("No se encontro la cotización seleccionada");
            }

            model.id_quoter = quoter.id_quoter;
            model.id_user = quoter.id_user;
            model.id_patient = quoter.id_patient;
            model.code = quoter.code;
            // Linked patients supply the name fields; otherwise the names typed into the quote are
            // used.
            model.name = quoter.id_patient == null ? quoter.name : quoter.Patient.name;
            model.paternal_surname = quoter.id_patient == null ? quoter.paternal_surname : quoter.Patient.paternal_surname;
            model.maternal_surname = quoter.id_patient == null ? quoter.maternal_surname : quoter.Patient.maternal_surname;
            // A null observations value is returned as an empty string.
            model.observations = quoter.observations == null ? "" : quoter.observations;
            model.name_user = quoter.User.name + " " + quoter.User.paternal_surname + " " + quoter.User.maternal_surname;
            model.ListQuoterTestViewModel = list_test;
            return model;
        }

        /// <summary>
        /// Applies edits to an existing quote without a transaction, saving after each step. For
        /// each item, one profile case runs (new or existing) and then one exam case. Tests missing
        /// from ListQuoterTests are left untouched; removing them goes through DeleteQuoterTest.
        /// </summary>
        public async Task Update(Kernel.Domain.DTO.Configuration.Quoter.UpdateViewModel model)
        {
            var quoter = await _context.Quoter.Where(x => x.id_quoter == model.id_quoter).FirstOrDefaultAsync();
            if (quoter == null)
            {
                throw new KernelNotFoundException("La cotización seleccionada no existe");
            }
            // Observations are replaced exactly as sent, with no uppercasing.
            quoter.observations = model.observations;
            await _context.SaveChangesAsync();

            foreach (var item in model.ListQuoterTests)
            {
                //Si es un perfil
                if (item.id_profile != null && (item.id_quoter_profile == null || item.id_quoter_profile == 0))
                {
                    //Consulto si es un perfil
                    var profile = await _context.Profiles.Where(x => x.id_profile == item.id_profile).FirstOrDefaultAsync();
                    if (profile == null)
                    {
                        throw new KernelNotFoundException("El perfil seleccionado no se encontro");
                    }
                    try
                    {
                        // Saved first so the new id_quoter_profile exists for the child exam rows.
                        var quoterProfile = new QuoterProfile
                        {
                            id_quoter = model.id_quoter,
                            id_profile = (int)item.id_profile,
                            id_profile_price =(int)item.id_profile_price,
                            is_urgent = item.is_urgent,
                        };
                        _context.QuoterProfile.Add(quoterProfile);
                        await _context.SaveChangesAsync();

                        // The profile's current ProfileExams decide which exam rows are created.
                        var listExamsProfile = await _context.ProfileExams.Where(x => x.id_profile == item.id_profile).ToListAsync();
                        if (listExamsProfile.Count > 0)
                        {
                            foreach (var exam in listExamsProfile)
                            {
                                var id_exam = exam.id_exam;
                                var is_imagenology = false;
                                // Only the first matching exam is used; a missing one throws.
                                var examsProfile = await _context.Exams.Include(x => x.Section).Where(x => x.id_exam == id_exam).FirstOrDefaultAsync();
                                if (examsProfile == null)
                                {
                                    throw new KernelNotFoundException("No se encontro un examen del perfil");
                                }
                                is_imagenology = examsProfile.Section != null ? examsProfile.Section.is_imagenology : false;
                                // Same rule as Create: a missing firstOption method fails only for
                                // exams outside imaging sections.
                                if (await _context.ExamMethods.Where(x => x.id_exam == id_exam && x.firstOption == true).FirstOrDefaultAsync() == null)
                                {
                                    if (is_imagenology == false)
                                    {
                                        throw new KernelNotFoundException("No se encontro el método del examen: " + examsProfile.name);
                                    }
                                }

                                try
                                {
                                    // A matching specimen copies its check flag and stamps the
                                    // date now; with no match, the flag is false and the date is
                                    // null.
                                    var specimen = item.array_specimens.Where(x => x.id_specimen == examsProfile.id_specimen)
                                    .Select(x => new ExamSpecimenViewModel
                                    {
                                        id_specimen = x.id_specimen,
                                        check_specimen = x.check_specimen,
                                        specimen_name = x.specimen_name
                                    }).FirstOrDefault();

                                    // The serialized curve list is stored on each child row, and
                                    // an empty result is stored as null.
                                    var curves_aux = "";
                                    if (item.curves_aux != null)
                                    {
                                        curves_aux = JsonConvert.SerializeObject(item.curves_aux);
                                    }

                                    //Crear cotización del perfil
                                    var quoterExam = new QuoterExam
                                    {
                                        id_quoter = model.id_quoter,
                                        id_quoter_profile = quoterProfile.id_quoter_profile,
                                        id_exam = id_exam,
                                        check_specimen = specimen != null ? specimen.check_specimen : false,
                                        check_specimen_date = specimen != null ? DateTime.Now : null,
                                        curves = curves_aux.Length > 0 ? curves_aux : null,
                                        is_urgent = item.is_urgent
                                    };
                                    _context.QuoterExam.Add(quoterExam);
                                    await _context.SaveChangesAsync();
                                }
                                catch (Exception end)
                                {
                                    throw end;
                                }
                            }
                        }
                        else
                        {
                            throw new KernelNotFoundException("No se encontraron exámenes para el perfil: " + profile.name);
                        }
                    }
                    catch (Exception env)
                    {
                        throw env;
                    }
                }

                //Hacer la actualización de la cotización
                else if (item.id_profile != null)
                {
                    //Busco la cotización del perfil
                    var quoterProfile = await _context.QuoterProfile.Where(x => x.id_quoter_profile == item.id_quoter_profile).FirstOrDefaultAsync();
                    if (quoterProfile != null)
                    {
                        // Price and urgency are updated on the profile row itself.
                        quoterProfile.id_profile_price =(int)item.id_profile_price;
                        quoterProfile.is_urgent = item.is_urgent;
                        await _context.SaveChangesAsync();

                        // Loads the profile's current exam list with Exam included, so the
                        // specimen of each kept row can be read.
                        var listExamsProfile = await _context.ProfileExams.Include(x => x.Exam).Where(x => x.id_profile == item.id_profile).ToListAsync();
                        // Only the exam rows already stored for this profile are walked, so rows
                        // are kept, updated or removed here but never added.
                        var listOldExam = await _context.QuoterExam.Where(x => x.id_quoter_profile == item.id_quoter_profile).ToListAsync();
                        if (listOldExam.Count > 0)
                        {
                            foreach (var qExam in listOldExam)
                            {
                                //Busco el examen en la lista de perfil actual
                                var findExam = listExamsProfile.Find(x => x.id_exam == qExam.id_exam);

                                if (findExam != null)
                                {
                                    // The request's specimen list is matched against the exam's
                                    // specimen to get the new check flag.
                                    var specimen = item.array_specimens.Where(x => x.id_specimen == findExam.Exam.id_specimen)
                                    .Select(x => new ExamSpecimenViewModel
                                    {
                                        id_specimen = x.id_specimen,
                                        check_specimen = x.check_specimen,
                                        specimen_name = x.specimen_name
                                    }).FirstOrDefault();

                                    var curves_aux = "";
                                    if (item.curves_aux != null)
                                    {
                                        curves_aux = JsonConvert.SerializeObject(item.curves_aux);
                                    }

                                    // The flag follows the matched specimen, or false when none
                                    // matches.
                                    qExam.check_specimen = specimen != null ? specimen.check_specimen : false;
                                    // A check date that is already set is never changed. Otherwise
                                    // it is stamped now when a specimen matched, or stays null.
                                    // For example, a row checked earlier keeps its original date
                                    // even if now unchecked.
                                    qExam.check_specimen_date =  qExam.check_specimen_date != null ? qExam.check_specimen_date : specimen != null ? DateTime.Now : null;
                                    qExam.is_urgent = item.is_urgent;
                                    await _context.SaveChangesAsync();
                                }
                                else
                                {
                                    // The exam is no longer linked to the profile, so its quote
                                    // row is removed.
                                    _context.QuoterExam.Remove(qExam);
                                    await _context.SaveChangesAsync();
                                }
                            }
                        }
                    }
                }

                //Si es un examen
                if (item.id_exam != null && (item.id_quoter_exam == null || item.id_quoter_exam == 0))
                {
                    var is_imagenology = false;
                    //Busco el examen en la base de datos
                    var exam = await _context.Exams.Include(x => x.Section).Where(x => x.id_exam == item.id_exam).FirstOrDefaultAsync();
                    if (exam == null)
                    {
                        throw new KernelNotFoundException("No se encontro un examen");
                    }
                    is_imagenology = exam.Section != null ? exam.Section.is_imagenology : false;
                    //Busco si tiene metodo
                    if (await _context.ExamMethods.Where(x => x.id_exam == item.id_exam && x.firstOption == true).FirstOrDefaultAsync() == null && is_imagenology == false)
                    {
                        throw new KernelNotFoundException("El examen : " + exam.name + " no cuenta con un metodo asignado");
                    }
                    try
                    {
                        //Crear cotización del examen
                        var quoterExam = new QuoterExam
                        {
                            id_quoter = model.id_quoter,
                            id_quoter_profile = null,
                            id_exam = (int)item.id_exam,
                            id_price = (int)item.id_price,
                            check_specimen = item.check_specimen,
                            check_specimen_date = item.check_specimen ? DateTime.Now : null,
                            is_urgent = item.is_urgent
                        };
                        _context.QuoterExam.Add(quoterExam);
                        await _context.SaveChangesAsync();
                    }
                    catch (Exception olq)
                    {
                        throw olq;
                    }

                }
                else if (item.id_exam != null)
                {
                    var quoterExam = await _context.QuoterExam.Where(x => x.id_quoter_exam == item.id_quoter_exam).FirstOrDefaultAsync();
                    if (quoterExam != null)
                    {
                        quoterExam.check_specimen = item.check_specimen;
                        // Checked: an existing date is kept, or now is stamped if there was none.
                        // Unchecked: the date is cleared to null.
                        quoterExam.check_specimen_date = item.check_specimen ? quoterExam.check_specimen_date == null ? DateTime.Now : quoterExam.check_specimen_date : null;
                        quoterExam.is_urgent = item.is_urgent;
                        await _context.SaveChangesAsync();
                    }
                    else
                    {
                        _context.QuoterExam.Remove(quoterExam);
                        await _context.SaveChangesAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Confirms the quote exists, has the PDF utility render it, and returns the utility's file
        /// name. An unknown quote raises KernelConflictException here rather than not-found.
        /// </summary>
        public async Task<string> CreatePdfQuoter(GetQuoterModel model)
        {
            var valid_quoter = await _context.Quoter.Include(x => x.Patient).Where(x => x.id_quoter == model.id_quoter).FirstOrDefaultAsync();
            if (valid_quoter == null)
            {
                throw new KernelConflictException("No se encontro la cotización");
            }
            // The utility receives only the id plus the context and configuration, and loads the
            // quote itself.
            string namePdf = await _createPdfUtility.MakeQuoter(model.id_quoter, _context, _config);

            if (model.send_email == true)
            {
                // Uses the linked patient's names when a Patient is loaded, otherwise the quote's
                // own fields. Null parts concatenate as empty text, leaving only the spaces.
                string nameClient = valid_quoter.Patient == null ? valid_quoter.name + " " + valid_quoter.paternal_surname + " " + valid_quoter.maternal_surname : valid_quoter.Patient.name + " " + valid_quoter.Patient.paternal_surname + " " + valid_quoter.Patient.maternal_surname;
                // A non-empty email_client overrides the address stored on the quote. The call is
                // not awaited, so the PDF name can be returned before sending finishes.
                SendEmailStatement(namePdf.ToString(), nameClient, string.IsNullOrEmpty(model.email_client) ? valid_quoter.email : model.email_client);
            }

            return namePdf.ToString();
        }

        /// <summary>
        /// Builds the email body as two HTML nodes and sends it with the named PDF and template.
        /// Errors are only written to Trace, so the caller never sees a send failure.
        /// </summary>
        private async void SendEmailStatement(string namePdf, string nameClient, string email)
        {
            // The collection is created with no parent node; it only carries the nodes handed to
            // the email service.
            HtmlNodeCollection nodeListHtml = new(null);
            // The client name is HTML-encoded so characters such as < or & in a name cannot alter
            // the markup.
            nodeListHtml.Add(HtmlNode.CreateNode("<div style='width: 100%; text-align=center;'><h2>Bienvenido, le enviamos su cotización realizada por " + System.Net.WebUtility.HtmlEncode(nameClient) + "</h2></div>"));
            nodeListHtml.Add(HtmlNode.CreateNode("<div style='margin-top:10px; width:100%; '><h1>Ha solicitado el envío de su cotización</h1></div>"));
            try
            {
                await _emailService.SendEmailReport(null, email, "Envío de cotización", nodeListHtml, namePdf, "Email_Template.html");
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError(e.ToString());
            }
        }

        /// <summary>
        /// Metodo para listar las cotizaciones
        /// </summary>
        /// <param name="code_quoter">Código de la cotización</param>
        /// <param name="id_branch">Id de la sucursal</param>
        /// <param name="id_commercial_line">id de la linea comercial</param>
        /// <param name="id_patient">id del paciente</param>
        /// <param name="id_company">id de la compañia</param>
        /// <returns>Lista de cotizaciones </returns>
        /// <exception cref="KernelNotFoundException"></exception>
        public async Task<ListTestByWorkOrder> ListTestWorkOrder(string code_quoter, int id_branch, int id_commercial_line, int id_patient = 0, int id_company = 0)
        {
            // Codes are stored as "COT-" plus digits, so the input is uppercased to match. The
            // method returns the quote's tests with prices, plus current exam and profile details,
            // for use in a work order.
            var valid_quoter = await _context.Quoter.Where(x => x.code == code_quoter.ToUpper()).FirstOrDefaultAsync();
            if (valid_quoter == null)
            {
                throw new KernelNotFoundException("El código ingresado no existe en las cotizaciones");
            }

            // listTestWithPrice holds the prices recorded on the quote. The other two lists hold
            // the details that the exam and profile services return for the given branch,
            // commercial line, patient and company.
            var listExamPrices = new List<ExamWhitPrice>();
            var listProfilePrices = new List<FindProfileViewModel>();
            var listTestWithPrice = new List<ListTestWhitPrice>();

            //Busco la cotización que este asociada con el examen
            var examsQuoter = await _context.QuoterExam.Include(x => x.Price).Where(x => x.id_quoter == valid_quoter.id_quoter).Where(x => x.id_quoter_profile == null).ToListAsync();

            //Busco la cotizacion que este asociada con el perfil
            var profilesQuoter = await _context.QuoterProfile.Include(x => x.Profile).Include(x => x.ProfilePrice).Where(x => x.id_quoter == valid_quoter.id_quoter).ToListAsync();

            //Buscar si no cotizacion no esta asociada a un perfil, esta asociado a un examen
            if (examsQuoter.Count > 0)
            {
                foreach (var exam in examsQuoter)
                {
                    // The quoted exam price is cast to int, which drops any fraction: 150.75
                    // becomes 150.
                    listTestWithPrice.Add(new ListTestWhitPrice
                    {
                        id_exam = exam.id_exam,
                        id_profile = null,
                        id_price = (int)exam.id_price,
                        price = (int)exam.Price.price
                    });
                    // Current exam details for this branch, commercial line, patient and company
                    // are fetched and returned alongside the quoted price.
                    var examFind = await _examService.GetExamByQuote(exam.id_exam, id_branch, id_commercial_line, id_patient, id_company: id_company);
                    var listIndications = await _context.ExamsIndications.Include(x => x.ExamIndication).Where(x => x.id_exam == exam.id_exam).Select(x => new ListExamIndications
                    {
                        id_exam_indication = x.id_exam_indication,
                        indication = x.ExamIndication.indication
                    }).ToListAsync();

                    listExamPrices.Add(examFind);
                }
            }

            //Si esta asociado a un perfil
            if (profilesQuoter.Count > 0)
            {
                foreach (var profile in profilesQuoter)
                {
                    // Each quoted profile yields one price entry and one detail entry, in the same
                    // order.
                    var listCurvesQuoter = new List<CurvesViewModel>();
                    var id_price = 0;
                    double price = 0;
                    // For a curve profile the price comes from the first curve entry of the first
                    // exam row that holds curves. For example, curves [{id_price 7, price 300},
                    // {id_price 8, price 450}] give id_price 7 and price 300. With no curves row,
                    // both stay 0.
                    if (profile.Profile.is_curve == true)
                    {
                        var profileCurve = await _context.QuoterExam.Where(x => x.id_quoter_profile == profile.id_quoter_profile && x.curves != null).FirstOrDefaultAsync();
                        if (profileCurve != null)
                        {
                            var curvesVM = JsonConvert.DeserializeObject<List<CurvesViewModel>>(profileCurve.curves);
                            if (curvesVM != null)
                            {
                                id_price = curvesVM[0].id_price.Value;
                                price = (double)curvesVM[0].price;
                            }

                            // The whole curve list is kept so it can be attached to the profile
                            // details below.
                            listCurvesQuoter.AddRange(curvesVM);
                        }
                    }
                    else
                    {
                        // A profile that is not a curve profile uses the price recorded on its
                        // QuoterProfile row.
                        id_price = profile.id_profile_price;
                        price = (double)profile.ProfilePrice.price;
                    }

                    // Current profile details for the client; when found, the quote's curves are
                    // attached to them.
                    var examFind = await _profileService.FindClient(profile.id_profile, id_commercial_line, id_branch, id_company, 0, id_patient, false);
                    if (examFind != null)
                    {
                        examFind.listCurvesQuoter = listCurvesQuoter;
                    }

                    listTestWithPrice.Add(new ListTestWhitPrice
                    {
                        id_exam = null,
                        id_profile = profile.id_profile,
                        id_price = id_price,
                        price = price
                    });

                    // The result is added even when null, keeping one entry for each quoted
                    // profile.
                    listProfilePrices.Add(examFind);
                }
            }

            // ListTestQuoter carries the quoted prices, while the other two lists carry the
            // current details in matching order.
            var model = new ListTestByWorkOrder
            {
                id_quoter = valid_quoter.id_quoter,
                ListTestQuoter = listTestWithPrice,
                ListExamPrices = listExamPrices,
                ListProfilePrices = listProfilePrices
            };
            return model;
        }

        /// <summary>
        ///     Metodo para buscar las cotizaciones o por fecha o por nombre o por código
        /// </summary>
        /// <param name="id_branch">id de la sucursal</param>
        /// <param name="code_or_name">código de la cotización o nombre del cliente</param>
        /// <param name="date">Fecha de la cotización</param>
        /// <param name="id_commercial_line">id linea comercial</param>
        /// <returns>Lista de las cotizaciones</returns>
        public async Task<List<ListQuoterViewModel>> FindQuoter(int id_branch, int id_commercial_line, string? code_or_name = null, string? date = null)
        {
            // Searches by text, by date, or both, then attaches current exam and profile details
            // to each match. id_branch and id_commercial_line only steer that pricing; they do not
            // filter the quotes.
            var quoters = new List<ListQuoterViewModel>();

            if (!string.IsNullOrEmpty(code_or_name))
            {
                // The text search skips quotes that have used_at set. It matches uppercase text
                // against the quote's own name fields, not the linked patient's, or checks whether
                // the code contains the text as given.
                quoters = await _context.Quoter.Include(x => x.Branch)
                            .Include(x => x.Patient)
                            .Include(x => x.User)
                            .Where(x => x.used_at == null)
                            .Where(x => (x.name + " " + x.paternal_surname + " " + x.maternal_surname).ToUpper()
                            .Contains(code_or_name.ToUpper()) || x.code.Contains(code_or_name))
                            .Select(x => new ListQuoterViewModel
                            {
                                id_quoter = x.id_quoter,
                                id_user = x.id_user,
                                íd_patient = x.id_patient,
                                id_branch = x.id_branch,
                                code = x.code,
                                name = x.id_patient == null ? x.name : x.Patient.name,
                                paternal_surname = x.id_patient == null ? x.paternal_surname : x.Patient.paternal_surname,
                                maternal_surname = x.id_patient == null ? x.maternal_surname : x.Patient.maternal_surname,
                                name_user = x.User.name + " " + x.User.paternal_surname + " " + x.User.maternal_surname,
                                branch = x.Branch.name,
                                observations = x.observations,
                                date = x.created_at.Date.ToString("yyyy-MM-dd")
                            }).ToListAsync();
            }

            // With text results, the date narrows them in memory by string equality, so it must
            // use the same yyyy-MM-dd form as the projected date. Without text results, the date
            // alone is used, even when a text search was made and found nothing.
            if (!string.IsNullOrEmpty(date))
            {
                if (quoters.Count > 0)
                {
                    quoters = quoters.Where(x => x.date == date).ToList();
                }
                else
                {
                    // Midnight of the given day is used as a lower bound only, so this returns
                    // every quote created on or after that day, used ones included.
                    var hoy = date + " 00:00:00";
                    quoters = await _context.Quoter.Include(x => x.Branch)
                                .Include(x => x.Patient)
                                .Include(x => x.User)
                                .Where(x => x.created_at >= DateTime.Parse(hoy))
                                .Select(x => new ListQuoterViewModel
                                {
                                    id_quoter = x.id_quoter,
                                    id_user = x.id_user,
                                    íd_patient = x.id_patient,
                                    id_branch = x.id_branch,
                                    code = x.code,
                                    name = x.id_patient == null ? x.name : x.Patient.name,
                                    paternal_surname = x.id_patient == null ? x.paternal_surname : x.Patient.paternal_surname,
                                    maternal_surname = x.id_patient == null ? x.maternal_surname : x.Patient.maternal_surname,
                                    name_user = x.User.name + " " + x.User.paternal_surname + " " + x.User.maternal_surname,
                                    branch = x.Branch.name,
                                    observations = x.observations,
                                    date = x.created_at.Date.ToString("yyyy-MM-dd")
                                }).ToListAsync();
                }

            }

            if (quoters.Count > 0)
            {
                // Each quote gets its standalone exams and its profiles rebuilt with current
                // details.
                foreach (var quoter in quoters)
                {
                    quoter.ListExamPrices = new List<ExamWhitPrice>();
                    var listQuoterProfiles = new List<FindProfileViewModel>();

                    // Only standalone exam rows are read; profile exam rows are represented by the
                    // profile entries.
                    var listExams = await _context.QuoterExam.Include(x => x.Price)
                        .Where(x => x.id_quoter == quoter.id_quoter)
                        .Where(x => x.id_quoter_profile == null).ToListAsync();

                    var listQuoterExamProfile = await _context.QuoterProfile.Include(x => x.Profile)
                        .Include(x => x.ProfilePrice)
                        .Where(x => x.id_quoter == quoter.id_quoter).ToListAsync();

                    if (listExams.Count > 0)
                    {
                        foreach (var exam in listExams)
                        {
                            // Pricing is requested without a patient or company, since the search
                            // is not tied to one.
                            var examFind = await _examService.GetExamByQuote(exam.id_exam, id_branch, id_commercial_line, 0, id_company: 0);
                            var listIndications = await _context.ExamsIndications.Include(x => x.ExamIndication).Where(x => x.id_exam == exam.id_exam).Select(x => new ListExamIndications
                            {
                                id_exam_indication = x.id_exam_indication,
                                indication = x.ExamIndication.indication
                            }).ToListAsync();

                            quoter.ListExamPrices.Add(examFind);
                        }
                    }
                    if (listQuoterExamProfile.Count > 0)
                    {
                        foreach (var profile in listQuoterExamProfile)
                        {
                            var listCurvesQuoter = new List<CurvesViewModel>();
                            // Curve profiles take their curve list from the first exam row of the
                            // profile that holds curves.
                            if (profile.Profile.is_curve == true)
                            {
                                var profileCurve = await _context.QuoterExam.Where(x => x.id_quoter_profile == profile.id_quoter_profile && x.curves != null).FirstOrDefaultAsync();
                                if (profileCurve != null)
                                {
                                    var curvesVM = JsonConvert.DeserializeObject<List<CurvesViewModel>>(profileCurve.curves);
                                    if (curvesVM != null)
                                    {
                                        var id_price = curvesVM[0].id_price.Value;
                                        var price = curvesVM[0].price;
                                    }

                                    listCurvesQuoter.AddRange(curvesVM);
                                }
                            }
                            else
                            {
                                var id_price = profile.id_profile_price;
                                var price = profile.ProfilePrice.price;
                            }

                            // Profile details are fetched without a company, patient or extra id.
                            // When found, the quote's curves are attached; a null result is still
                            // added.
                            var examFind = await _profileService.FindClient(profile.id_profile, id_commercial_line, id_branch, 0, 0, 0, false);
                            if (examFind != null)
                            {
                                examFind.listCurvesQuoter = listCurvesQuoter;
                            }
                            listQuoterProfiles.Add(examFind);
                        }
                    }
                    // Profiles are assigned once the loop ends; exam details were added directly
                    // to the quote.
                    quoter.ListProfilePrices = listQuoterProfiles;
                }
            }
            return quoters;
        }

        /// <summary>
        /// Metodo para generar el reportes de las cotizaciones
        /// </summary>
        /// <param name="dateIni">fecha de inico</param>
        /// <param name="dateEnd">fecha de fin</param>
        /// <returns>Detalle de la cotización</returns>
        public async Task<QuoterInformation> ReportQuoter(string? dateIni = null, string? dateEnd = null)
        {
            // Returns the quotes created in a date range, newest first, with the total count and
            // the count already used.
            var quoter_detail = new QuoterInformation();
            // Without both dates, the report covers today only, from midnight up to the current
            // date.
            var hoy = DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00";
            int tota_Quoter_used = 0;

            // Quotes with a non-null is_micro are left out. The range is inclusive on calendar
            // dates, and an unparseable dateIni or dateEnd makes DateTime.Parse throw. name_user
            // and APaterno carry the client's name and paternal surname, taken from the patient
            // when linked.
            var listQuoters = await _context.Quoter.OrderByDescending(x => x.created_at)
                            .Include(x => x.Branch)
                            .Include(x => x.Patient)
                            .Include(x => x.User)
                            .Where(x => x.is_micro == null)
                            .Where(x => (dateIni == null || dateEnd == null ? x.created_at.Date >= DateTime.Parse(hoy).Date && x.created_at.Date <= DateTime.Now.Date : x.created_at.Date >= DateTime.Parse(dateIni).Date && x.created_at.Date <= DateTime.Parse(dateEnd).Date))
                            .Select(d => new ListQuoter
                            {
                                id_quoter = d.id_quoter,
                                observations = d.observations,
                                code = d.code,
                                used_at = d.used_at,
                                status = d.used_at != null ? true : false,
                                use_admision = d.used_at != null ? d.used_at.Value.Date.ToShortDateString() : null,
                                name_user = d.id_patient == null ? d.name : d.Patient.name,
                                APaterno = d.id_patient == null ? d.paternal_surname : d.Patient.paternal_surname
                            })
                            .ToListAsync();

            if (listQuoters.Count > 0)
            {
                // A quote counts as used once used_at is set; an empty result leaves the count at
                // 0.
                tota_Quoter_used = listQuoters.Where(x => x.used_at != null).ToList().Count;
            }

            quoter_detail.listQuoters = listQuoters;
            // The total counts every quote in range, used or not.
            quoter_detail.total_Quoter = listQuoters.Count;
            quoter_detail.tota_Quoter_used = tota_Quoter_used;

            return quoter_detail;
        }
    }
}
