using System.Linq;
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using Kernel.Data;
using Kernel.Entities.Configuration;
using Kernel.Domain.DTO.Configuration.Profiles;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Exceptions;
using Microsoft.Extensions.Configuration;
using System.Security.Cryptography;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Service for test packages (profiles). A package holds ProfileExam rows, and each of those
    /// holds one ProfileExamCommercialLines row per commercial line with its percentages. Prices
    /// are stored through IProfilePriceService after each create or update.
    /// </summary>
    public partial class ProfileService : IProfileService
    {
        private readonly DbContextKernel _context;
        private readonly IProfilePriceService _profilePriceService;
        private readonly IExamService _examService;
        private readonly IAdditionalService _additionalService;
        private readonly IConfiguration _config;

        public ProfileService(DbContextKernel context, IProfilePriceService profilePriceService, IExamService examService, IAdditionalService additionalService, IConfiguration config)
        {
            _context = context;
            _profilePriceService = profilePriceService;
            _examService = examService;
            _additionalService = additionalService;
            _config = config;
        }

        /// <summary>
        /// Returns every package with the number of its ProfileExam rows. This counts exam rows,
        /// not commercial-line rows, so an exam spread over two lines counts once.
        /// </summary>
        public async Task<List<ProfileViewModel>> List()
        {
            var listProfile = await _context.Profiles.Include(p => p.ProfileExams).ToListAsync();

            var profileList = new List<ProfileViewModel>();
            var examCounter = 0;
            foreach(var profile in listProfile)
            {
                // Reset for each package, so a package with no exams reports 0 rather than the
                // previous package's count.
                examCounter = 0;
                if (profile.ProfileExams != null && profile.ProfileExams.Count > 0)
                    examCounter = profile.ProfileExams.Count;

                profileList.Add(new ProfileViewModel
                {
                    id_profile = profile.id_profile,
                    name = profile.name,
                    exam_counter = examCounter,
                    code = profile.code
                });
            }

            return profileList;
        }
        /// <summary>
        /// Returns one flattened row for each pair of package exam and commercial line. An exam
        /// priced on three lines yields three rows that repeat id_exam and order.
        /// </summary>
        public async Task<ProfileViewModelById> ListProfileById(int id_profile)
        {
            var profile = await _context.Profiles.Include(p => p.ProfileExams).ThenInclude(p => p.ProfileExamCommercialLines).FirstOrDefaultAsync(p => p.id_profile == id_profile);                      
            if (profile == null)
                throw new KernelNotFoundException();
            var profileById = new ProfileViewModelById
            {
                id_profile = profile.id_profile,
                abbreviation = profile.abbreviation,
                code = profile.code,
                is_critic = profile.is_critic,
                is_curve = profile.is_curve,
                name = profile.name,
                listProfileExams= new List<ListProfileExamViewModel>()               
            };            

            // A package exam with no commercial-line rows produces no output row at all.
            foreach (var exam in profile.ProfileExams)
            {
                foreach (var comercialLine in exam.ProfileExamCommercialLines)
                {
                    // When is_profile is true, id_exam holds the id of a nested package, so its
                    // name is read from Profiles instead of Exams. This runs one query per output
                    // row.
                    var examName = (exam.is_profile == true) ? _context.Profiles.Where(x => x.id_profile == exam.id_exam).Select(x => x.name).FirstOrDefault() : _context.Exams.Where(x => x.id_exam == exam.id_exam).Select(x => x.name).FirstOrDefault();
                    profileById.listProfileExams.Add(new ListProfileExamViewModel
                    {
                        id_exam = exam.id_exam,
                        id_profile_exam = exam.id_profile_exam,
                        id_profile_exam_commercial_line= comercialLine.id_profile_exam_commercial_line,
                        order= exam.position_print,
                        name= examName,
                        id_commercial_line= comercialLine.id_commercial_line,
                        percentage= comercialLine.percentage,
                        percentage_with_toma = comercialLine.percentageMaquilaWithSampling,
                        percentage_without_toma= comercialLine.percentageMaquilaWithoutSampling,
                        ProfileExamCommercialLine= new ProfileExamLinesViewModel
                        {
                            id_commercial_line= comercialLine.id_commercial_line,
                            id_profile_exam_commercial_line = comercialLine.id_profile_exam_commercial_line,
                            id_profile_exam= comercialLine.id_profile_exam,
                            percentage= comercialLine.percentage,
                            percentageMaquilaWithoutSampling=comercialLine.percentageMaquilaWithoutSampling,
                            percentageMaquilaWithSampling=comercialLine.percentageMaquilaWithSampling
                        }
                    });
                }
            }

            return profileById;
        }

        //Método para crear un perfil 
        public async Task<ProfileViewModel> Create(CreateViewModel model)
        {
            // Declared outside the loops and reassigned for each new exam.
            ProfileExam profileExam;//Variable para guardar antes de ciclo
            ProfileExamCommercialLines profileExamCommercialLines;            
            // Name uniqueness is checked without regard to case: "Perfil A" conflicts with "perfil
            // a".
            string name = model.name.ToLower();
            if (await _context.Profiles.AnyAsync(p => p.name.ToLower() == name))
                throw new KernelConflictException(); 
            
            // A code must be unique across both exams and packages, because search results mix
            // both kinds. The message names whichever table already holds it, checking exams
            // first.
            bool validacion = await _context.Exams.AnyAsync(e => e.code.ToUpper() == model.code.ToUpper());
            bool validacionProfile = await _context.Profiles.AnyAsync(e => e.code.ToUpper() == model.code.ToUpper());
            if (validacion || validacionProfile)
                throw new KernelConflictException("El código ya existe en otro " + (validacion ? "éxamen" : "perfil"));

            try
            {
                var newProfile = new Profile
                {
                    name = model.name,
                    abbreviation = model.abbreviation,
                    code= model.code,
                    is_critic= model.is_critic,
                    is_curve= model.is_curve,
                };

                _context.Profiles.Add(newProfile);
                // Saved first so the database assigns id_profile, which the ProfileExam rows below
                // need.
                await _context.SaveChangesAsync();                

                //Registro de Exámenes del perfil
                foreach (var ce in model.ProfileExam)
                {
                    var comercialLine = ce.id_commercial_line;

                    var exams = ce.exams;

                    foreach (var exam in exams)
                    {
                        // Looks for a row added for this exam by an earlier line group. If one
                        // exists, only a new commercial-line row is attached to it.
                        var id_profile_exam = await _context.ProfileExams
                                                           .FirstOrDefaultAsync(x => x.id_exam == exam.id_exam && x.id_profile == newProfile.id_profile);

                        if (id_profile_exam == null)
                        {
                            try
                            {
                                profileExam = new ProfileExam
                                {
                                    id_exam = exam.id_exam,
                                    id_profile = newProfile.id_profile,
                                    position_print = exam.order
                                };
                                _context.ProfileExams.Add(profileExam);
                                // Saved per exam so that id_profile_exam is generated before the
                                // commercial-line row refers to it.
                                await _context.SaveChangesAsync();

                                //Existe id_profile_exam(Guarda el detalle del examen en la tabla ProfileExamCommercialLine)
                                if (profileExam.id_profile_exam != 0)
                                {
                                    profileExamCommercialLines = new ProfileExamCommercialLines
                                    {
                                        id_commercial_line = comercialLine,
                                        id_profile_exam = profileExam.id_profile_exam,
                                        percentage = exam.percentage,
                                        percentageMaquilaWithSampling = exam.percentage_with_toma,
                                        percentageMaquilaWithoutSampling = exam.percentage_without_toma

                                    };
                                    _context.ProfileExamCommercialLines.Add(profileExamCommercialLines);
                                    await _context.SaveChangesAsync();
                                }

                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                        else//Existe el id_profile_exam(Agrega el detalle del examen en la tabla ProfileExamCommercialLine)
                        {
                            var idExamProdfile = id_profile_exam.id_profile_exam;

                            // If this exam already has a row for the same commercial line, the
                            // repeated entry is ignored, so the first percentages given win.
                            var profileExamLines = await _context.ProfileExamCommercialLines.FirstOrDefaultAsync(x => x.id_profile_exam == idExamProdfile && x.id_commercial_line == comercialLine);
                            if (profileExamLines == null)
                            {
                                try
                                {
                                    var comercialLines = new ProfileExamCommercialLines
                                    {
                                        id_profile_exam = idExamProdfile,
                                        id_commercial_line = comercialLine,
                                        percentage = exam.percentage,
                                        percentageMaquilaWithSampling = exam.percentage_with_toma,
                                        percentageMaquilaWithoutSampling = exam.percentage_without_toma
                                    };
                                    _context.ProfileExamCommercialLines.Add(comercialLines);

                                    await _context.SaveChangesAsync();

                                }
                                catch (Exception)
                                {
                                    throw;
                                }

                            }
                        }

                    }
                }
            
                
               
                // Prices are stored only after all exam and line rows exist, because the stored
                // package price is built from them.
                if (newProfile.id_profile > 0)
                {
                    //Guarda el precio del perfil con los exámenes creados
                    await _profilePriceService.StorePriceProfile(newProfile.id_profile);
                }

                // Only the new id is returned. The other view-model fields stay at their defaults.
                var profile = new ProfileViewModel
                {
                    id_profile = newProfile.id_profile
                };
                return profile;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //Método para actualizar perfil por id
        public async Task Update(UpdateViewModel model)
        {
            // VALIDACIONES
            var profile = await _context.Profiles.FirstOrDefaultAsync(p => p.id_profile == model.id_profile); 
            if (profile == null)
                throw new KernelNotFoundException();           

            string name = model.name.ToLower();
            // The stored name is compared with the lowercased input. Matching the package being
            // edited is allowed.
            var profileByName = await _context.Profiles.FirstOrDefaultAsync(p => p.name == name);
            if (profileByName != null && profileByName.id_profile != profile.id_profile)
                throw new KernelConflictException();
            
            // MAPEADO

            profile.name = model.name;

            profile.abbreviation = model.abbreviation;
            profile.code = model.code;
            profile.is_critic = model.is_critic;
            profile.is_curve = model.is_curve;
            // The header is saved before the exam loop, so it stays changed even if a later step
            // throws.
            await _context.SaveChangesAsync();
            
            foreach (var comercialLine in model.listProfileCommercialLines)
            {
                var id_commercial_line = comercialLine.id_commercial_line;
                var exams = comercialLine.exams;
                foreach (var exam in exams)
                {
                    // An id_profile_exam of 0 marks an exam that is new to the request. It may
                    // still already be in the package under another commercial line.
                    if(exam.id_profile_exam == 0)
                    {
                        var validExam = await _context.ProfileExams.FirstOrDefaultAsync(x => x.id_exam == exam.id_exam && x.id_profile == model.id_profile);
                        // The first time the exam appears in the package, both the ProfileExam row
                        // and its line row are created.
                        if(validExam == null)
                        {
                            var profileExam = new ProfileExam
                            {
                                                               
                                id_profile= model.id_profile,
                                id_exam= exam.id_exam,
                                position_print= exam.order
                            };
                            _context.ProfileExams.Add(profileExam);
                            await _context.SaveChangesAsync();

                            //Existe id_profile_exam(Guarda el detalle del examen en la tabla ProfileExamCommercialLine)
                            if (profileExam.id_profile_exam != 0)
                            {
                                var profileExamCommercialLines = new ProfileExamCommercialLines
                                {
                                    id_profile_exam = profileExam.id_profile_exam,
                                    id_commercial_line = id_commercial_line,
                                    percentage = exam.percentage,
                                    percentageMaquilaWithSampling = exam.percentage_with_toma,
                                    percentageMaquilaWithoutSampling = exam.percentage_without_toma

                                };
                                _context.ProfileExamCommercialLines.Add(profileExamCommercialLines);
                                await _context.SaveChangesAsync();
                            }
                        }
                        else
                        {
                            //Ya existe examen, solo actualiza el orden
                            validExam.position_print = exam.order;
                            await _context.SaveChangesAsync();

                            //Crea nueva linea comercial para el mismo examen
                            var profileExamCommercialLines = new ProfileExamCommercialLines
                            {
                                id_profile_exam = validExam.id_profile_exam,
                                id_commercial_line = id_commercial_line,
                                percentage = exam.percentage,
                                percentageMaquilaWithSampling = exam.percentage_with_toma,
                                percentageMaquilaWithoutSampling = exam.percentage_without_toma

                            };
                            _context.ProfileExamCommercialLines.Add(profileExamCommercialLines);
                            await _context.SaveChangesAsync();
                        }
                    }
                    else
                    {
                        //Actualiza el orden del examen
                        var profileExam = await _context.ProfileExams.Where(x => x.id_profile_exam == exam.id_profile_exam).FirstOrDefaultAsync();
                        if (profileExam != null)
                        {
                            profileExam.position_print = exam.order;
                            
                            await _context.SaveChangesAsync();
                        }

                        // The existing line row is looked up by its own id, not by the exam and
                        // line pair.
                        var profileExamCommercialLines = await _context.ProfileExamCommercialLines.FirstOrDefaultAsync(x=>x.id_profile_exam_commercial_line==exam.id_profile_exam_commercial_line);
                        if (profileExamCommercialLines == null)
                        {
                            profileExamCommercialLines = new ProfileExamCommercialLines
                            {
                                id_profile_exam = exam.id_profile_exam,
                                id_commercial_line = id_commercial_line
                            };
                            _context.ProfileExamCommercialLines.Add(profileExamCommercialLines);
                        }
                        {
                            profileExamCommercialLines.percentage = exam.percentage;
                            profileExamCommercialLines.percentageMaquilaWithSampling = exam.percentage_with_toma;
                            profileExamCommercialLines.percentageMaquilaWithoutSampling = exam.percentage_without_toma;
                            
                            await _context.SaveChangesAsync();

                        }                        
                        
                    }                    

                }
                
            }
            // The stored package price is recalculated after every update, using the rows as saved
            // above.
            await _profilePriceService.StorePriceProfile(model.id_profile);
        }

        //Método para eliminar un perfil por id
        public async Task Delete(int id_profile)
        {            
            var profile = await _context.Profiles.FirstOrDefaultAsync(p => p.id_profile == id_profile);            

            if (profile == null)
                throw new KernelNotFoundException();
            
            // Line rows are removed and saved first, so that none is left referring to a
            // ProfileExam row that is about to be deleted.
            var profileExams = await _context.ProfileExamCommercialLines.Include(p => p.ProfileExam).Where(x => x.ProfileExam.id_profile == id_profile).ToListAsync();
            _context.ProfileExamCommercialLines.RemoveRange(profileExams);
            await _context.SaveChangesAsync();


            foreach (var element in await _context.ProfileExams.Where(pe => pe.id_profile == profile.id_profile).ToListAsync())
            {
                _context.ProfileExams.Remove(element);
            }

            // The exam rows and the package are removed in a single save, after their line rows
            // are gone.
            _context.Profiles.Remove(profile);
            await _context.SaveChangesAsync();
        }

        //Método para buscar examenes del paquete por query
        public async Task<List<SearchProfileExam>> ListProfileExam(string query, bool isWorkOrder = false)
        {
            var lista = new List<SearchProfileExam>();

            // The package name and the exam fields are matched against the uppercased query as
            // stored, while the abbreviation and code are uppercased before matching.
            var profiles = await _context.Profiles.Where(p =>
            p.name.Contains(query.ToUpper()) || p.abbreviation.ToUpper().Contains(query.ToUpper()) || p.code.ToUpper().Contains(query.ToUpper())).ToListAsync();

            foreach (var profile in profiles)
            {
                lista.Add(new SearchProfileExam
                {
                    id_component = profile.id_profile + "-1",
                    component = profile.abbreviation + " " + profile.name,
                });
            }

            var exams = await _context.Exams.Where(e => 
            (e.name.Contains(query.ToUpper()) || e.code.Contains(query.ToUpper()) || e.alias.Contains(query.ToUpper())) 
            && (isWorkOrder == true ? e.individual_sale == true : e.individual_sale == true || e.individual_sale == false)).ToListAsync();

            foreach (var exam in exams)
            {
                lista.Add(new SearchProfileExam
                {
                    id_component = exam.id_exam + "-0",
                    component = exam.code + " " + exam.name,
                });
            }

            return lista;
        }

        //Método para buscar materiales del paquete por query
        public async Task<List<SearchProfileSupplies>> ListProfileSupplies(string query, bool isWorkOrder = false)
        {
            var lista = new List<SearchProfileSupplies>();

            var supply = await _context.Additionals.Where(p => p.name.Contains(query.ToUpper())).ToListAsync();
            {
                foreach (var additional in supply)
                {
                    lista.Add(new SearchProfileSupplies
                    {
                        id_component = additional.id_additional + "-0",
                        component = additional.name

                    });
                }
            }
            return lista;

        }

        //Método para buscar el nombre y identificador del examen y paquete buscado por query
        public async Task<ProfileExamViewModel> FindProfileExamFromIdType(int id_profile_exam, string type)
        {
            var busqueda = new ProfileExamViewModel(); 
            if (type == "Exam")
            {
                var exam = await _context.Exams.FindAsync(id_profile_exam);
                if (exam != null)
                {
                    busqueda.id_exam = exam.id_exam;
                    // Display name format example: "Glucose(GLU)", with no space before the
                    // parenthesis.
                    busqueda.name = exam.name + "(" + exam.abbreviation + ")" ;
                }
            
            } else
            {
                var profile = await _context.Profiles.FindAsync(id_profile_exam);

                if(profile != null)
                {
                    busqueda.id_exam = profile.id_profile;
                    busqueda.name = profile.name + "(" + profile.abbreviation + ")";
                }
            }
            return busqueda;            
        }
        
#if PRICE_LIST_DESIGN // Left out of the build: prices from ExamPrices/Conditions/ExamSeats through IExamService.SearchPrices and ValidityStatus, found nowhere in this program; FindClient does this job.
        //Busca profile por id
        public async Task<FindProfileViewModel> FindProfileId(int id_profile, int id_branch, int id_commercial_line, int id_patient = 0, int id_company = 0, int id_doctor = 0, bool is_membership = false, bool validation_strict = false, bool available_common_discount = true)
        {
            // A 0 id means nothing was selected and is rejected before any query runs.
            if (id_profile == 0)
                throw new KernelNotFoundException("No se ha seleccionado ningún valor para la búsqueda");

            var profile = await _context.Profiles.FirstOrDefaultAsync(p => p.id_profile == id_profile); //Nulo - Nothing
            if (profile == null)
                throw new KernelNotFoundException("El paquete a buscar es nulo");

            var branch = await _context.Branches.FirstOrDefaultAsync(x => x.id_branch == id_branch);

            var branch_area = await _context.BranchAreas.FirstOrDefaultAsync(x => x.id_branch == id_branch);
            // A branch without an area uses 0, which matches no ExamBranchAreas row, so no exam
            // lines are priced. For app 2 this case throws below.
            int id_branch_area = branch_area != null ? branch_area.id_branch_area : 0;


            var model = new FindProfileViewModel
            {
                Profile = new ProfileViewModel
                {
                    id_profile = id_profile,
                    name = profile.name
                },
                Exams = new List<ProfileExamsFindViewModel>(), //Vacío - Empty
                TotalPrice = 0,
                TotalPriceFinal = 0,
                DiscountGoldMembership = 0,  //Profile
            };

            // The app id comes from configuration key core_nd:app_id and must be an integer,
            // otherwise parsing throws.
            var appId = int.Parse(_config["core_nd:app_id"]);
            // Marks whether the current user has this app on this branch. The flag is returned as
            // IsCreditSales.
            var validationCreditSales = await _context.UserApps.AnyAsync(ua => ua.app_id == appId && ua.user_id == Globals.UserAccess.user_id && ua.branch_id == id_branch);

            //Contadores
            var totalPriceProfile = 0.00m;
            var totalPriceFinalProfile = 0.00m;

            // For app 2 every exam must belong to the branch's area, so a branch without an area
            // cannot be priced.
            if(appId == 2 && branch_area is null)
            {
                throw new KernelNotFoundException("La sucursal no tiene asignado un área de sucursal.");
            }

            // Each package row is either a single exam or, when is_profile is true, a nested
            // package whose id is in id_exam.
            foreach (var profileExam in await _context.ProfileExams.Where(pe => pe.id_profile == profile.id_profile).ToListAsync())                
            {
                var nuevoExamen = new ProfileExamsFindViewModel()
                {
                    id_exam = profileExam.id_exam,
                    id_profile_exam = profileExam.id_profile_exam,//nuevo
                    order = profile.ProfileExams.Where(pe => pe.id_exam == profileExam.id_exam).Select(pe => pe.position_print).FirstOrDefault(),
                    is_profile = profileExam.is_profile,
                    commercial_line_lines = new List<Profile_comercial_line>()
                };  
                // Holds the last exam handled. In the nested-package branch, the summary assigned
                // after the loop describes only the last component.
                Exam exam = new();
                if (profileExam.is_profile == false)
                {
                    exam = await _context.Exams.FindAsync(profileExam.id_exam);
                              

                    //Asignación de nombre
                    var priceExam = (decimal?)null;

                    //Validación de área de examen
                    var examBranchArea = await _context.ExamBranchAreaPrices.AnyAsync(ex => ex.id_exam == exam.id_exam && id_branch_area == ex.id_branch_area);

                    // Outside app 2 this check always passes. In app 2 the exam needs a price row
                    // for the branch area.
                    var labo = appId == 2 && examBranchArea != true ? false : true;


                    if(labo == false)
                        throw new KernelConflictException($"El examen: {exam.name} no pertenece al área de {branch_area} de la sucursal {branch.name}");

                    // Gives one row for each commercial line of this package exam, limited to
                    // exams that are active in an active area of the branch, limited to the
                    // requested id_commercial_line as in the nested-package query.
                    foreach (var commercial_line in (from ex in _context.ExamBranchAreas
                                                     join ba in _context.BranchAreas on ex.id_branch_area equals ba.id_branch_area
                                                     join pr in _context.ProfileExamCommercialLines on profileExam.id_profile_exam equals pr.id_profile_exam
                                                     join cl in _context.CommercialLines on pr.id_commercial_line equals cl.id_commercial_line
                                                     where pr.id_commercial_line == id_commercial_line && ex.id_branch_area == id_branch_area && ex.id_exam == exam.id_exam && ex.status == true && ba.status==true//Validación
                                                     select new Profile_comercial_line
                                                     {
                                                         id_commercial_line = cl.id_commercial_line,
                                                         commercial_line_name = cl.name,
                                                         order = ex.display_order,
                                                         percentage = pr.percentage,
                                                         percentage_with_toma = pr.percentageMaquilaWithSampling,
                                                         percentage_without_toma = pr.percentageMaquilaWithoutSampling
                                                     }).ToList())
                    {
                        //Línea comercial de empresa
                        var companyCommercialLine = await _context.CompanyCommercialLines
                            .FirstOrDefaultAsync(c => c.id_company == id_company && c.id_commercial_line == commercial_line.id_commercial_line);

                        // In strict mode, lines the company has no contract for are skipped.
                        if(validation_strict == true && companyCommercialLine == null)
                            continue;


                        var comercial_line = new Profile_comercial_line()
                        {
                            id_commercial_line = commercial_line.id_commercial_line,
                            commercial_line_name = commercial_line.commercial_line_name,
                            order = commercial_line.order,

                            percentage = commercial_line.percentage,
                            percentage_with_toma = commercial_line.percentage_with_toma,
                            percentage_without_toma = commercial_line.percentage_without_toma,

                            //Identificador del examen o análisis
                            id_exam_line = $"{exam.id_exam}-{(int)DetailExam.Exam}",
                            is_profile = false,                            

                            IndividualSale = exam.individual_sale,
                            quotation = exam.quotation
                        };

                        // When the company contracts this line, IsAllowed returning true means the
                        // exam is excluded from that contract, so the line is skipped.
                        if (companyCommercialLine != null)
                        {
                            //discrimina
                            if (IsAllowed(profileExam.id_profile_exam, companyCommercialLine.id_company_commercial_line) == true)
                                continue;
                        }

                        //Variables de precios de examen                    
                        var listExamPrices = await _context.ExamPrices.Where(ep => ep.id_exam == exam.id_exam && ep.id_commercial_line == comercial_line.id_commercial_line).ToListAsync();
                        // is_role is cast from a nullable bool, so an exam with no value there
                        // throws.
                        var examPrices = await _examService.SearchPrices(listExamPrices, id_branch, id_patient, id_company, id_doctor, (bool)exam.is_role, is_membership);


                        //Precio final
                        comercial_line.price = examPrices.FinalPrice;

                        //Utilidad bruta
                        comercial_line.gross_utility = examPrices.GrossUtilityAmountP;
                        // Example: utility 30 on a final price of 120 gives 25. A zero price is
                        // divided by 1 instead, so it gives the utility times 100.
                        comercial_line.gross_utility_porcentaje = examPrices.GrossUtilityAmountP / total(examPrices.FinalPrice) * 100;

                        //Precio total publico
                        comercial_line.total_public_price = examPrices.TotalPublicPriceP;

                        //Precio total productivo
                        comercial_line.total_productive_price = examPrices.ProductivePriceP;

                        //Precio interno sucursal                    
                        comercial_line.total_income_price = examPrices.IncomePriceP;

                        //1002
                        comercial_line.Price = new PriceBranchViewModel
                        {
                            price_public = examPrices.ServiceCostP,
                            discount_seat = examPrices.DiscountSeatP,
                            fee_doctor = examPrices.PaymentShareP,

                            price_special = examPrices.SpecialCostP,
                            price_company = examPrices.CompanyCostP,
                            price_external = examPrices.ExternalCostP
                        };

                        nuevoExamen.exam = new ExamFindViewModel()
                        {
                            id_exam = exam.id_exam,
                            id_company = 0, //Exámen suelto no tiene empresa                           
                            code = exam.code,
                            name = exam.name,
                            price = priceExam,
                            sample = exam.sample,
                            quotation = exam.quotation,
                            result_type = exam.result_type,
                            utility_type = exam.utility_type,
                            indications = exam.indications,
                            indications_after = exam.indications_after,
                            controlled_indications = exam.controlled_indications,
                            print_indications = exam.print_indications,
                            required_diagnosis = exam.required_diagnosis,
                            transfer = exam.transfer,
                            is_curve = exam.is_curve,
                            is_role = exam.is_role,
                            validated_sample = exam.validated_sample
                        };

                        //Método para validar estatus (exámenes existentes y vigentes)                    
                        var status = await _examService.ValidityStatus(exam.id_exam, id_branch, id_patient, id_company, id_doctor, (bool)exam.is_role);

                        //Método para buscar nombre de la condición de vigencia
                        switch (status)
                        {
                            // ValidityStatus returns 0 when there is no list price and 1 when
                            // there is no active condition. Any other value is a condition id
                            // whose name is looked up.
                            case 0:
                                exam.status = "No existe aún ningún precio de lista para este examen";
                                break;

                            case 1:
                                exam.status = "No hay ninguna condición de cortesía/promoción para este examen";
                                break;

                            default:
                                var conditionName = await _context.Conditions.Where(c => c.id_condition == status).Select(c => c.name).FirstOrDefaultAsync();
                                exam.status = $"Condición activa, exámen con {conditionName}";
                                break;
                        }

                        if (nuevoExamen.commercial_line_lines.Any(ex => ex.id_commercial_line == comercial_line.id_commercial_line) == false)
                            nuevoExamen.commercial_line_lines.Add(comercial_line);

                        #region Descuento por gold membresía

                        // Stays 0 unless a membership applies and an active seat row exists for
                        // this exam and line.
                        var discount_membership = 0.00m;

                        if (is_membership)
                        {                            
                            var examSeats = await _context.ExamSeats.Where(es => 
                                es.id_exam == exam.id_exam && 
                                es.id_commercial_line == comercial_line.id_commercial_line &&
                                es.status == true).FirstOrDefaultAsync();
                            if (examSeats != null)
                            {
                                //Cálculo de descuento examen
                                discount_membership = comercial_line.price * examSeats.gold_membership/100;

                                comercial_line.discount_1002 = discount_membership;

                                //Cálculo de descuento aplicable en el paquete (con dos decimales)
                                model.DiscountGoldMembership += Math.Round(discount_membership * profileExam.discount_gold_membership / 100,2);
                            }
                        }
                        #endregion

                        if (!nuevoExamen.commercial_line_lines.Contains(comercial_line))
                            nuevoExamen.commercial_line_lines.Add(comercial_line);

                        if (!model.Exams.Contains(nuevoExamen))
                            model.Exams.Add(nuevoExamen);

                        #region Cálculo de precios Linea comercial

                        //Precio public
                        var publicPrice = (comercial_line.price - discount_membership) * profileExam.percentage / 100;

                        //Precio sin membresía                        
                        var noMembershipPrice = (comercial_line.price) * profileExam.percentage / 100;

                        //Precio productivo
                        var productivePrice = (comercial_line.total_productive_price) * profileExam.percentage / 100;

                        //Precio interno
                        var incomePrice = (comercial_line.total_income_price) * profileExam.percentage / 100;

                        //Suma de precios para obtener cantidad exacta de precio final
                        totalPriceFinalProfile += (Math.Round(publicPrice, 2));
                        // Example: 100 - 90.00 = 10, which is the membership share kept on the
                        // line.
                        comercial_line.discount_membership = noMembershipPrice - Math.Round(publicPrice, 2);

                        //Suma de precios para validación de crédito
                        totalPriceProfile += Math.Round(noMembershipPrice, 2);

                        #endregion
                    }
                }
                else
                {
                    // Expands a nested package. The ProfileExam row's id_exam holds the nested
                    // package's id.
                    var profile_package = await _context.Profiles.FirstOrDefaultAsync(pe => pe.id_profile == profileExam.id_exam);

                    foreach (var component_profile_exam in await _context.ProfileExams.Where(pe => pe.id_profile == profile_package.id_profile).ToListAsync())
                    {
                        exam = await _context.Exams.FindAsync(component_profile_exam.id_exam);
                        

                        var priceExam = (decimal?)null;

                        //Validación de área de examen
                        var examBranchArea = await _context.ExamBranchAreaPrices.AnyAsync(ex => ex.id_exam == exam.id_exam && id_branch_area == ex.id_branch_area);

                        var labo = appId == 2 && examBranchArea != true ? false : true;

                        if (labo == false)
                            throw new KernelConflictException($"El examen: {exam.name} no pertenece al área de {branch_area} de la sucursal {branch.name}");

                        //Búsqueda de precio de un perfil
                        foreach (var commercial_line in (from ex in _context.ExamBranchAreas
                                                         join pr in _context.ProfileExamCommercialLines on component_profile_exam.id_profile_exam equals pr.id_profile_exam
                                                         join cl in _context.CommercialLines on pr.id_commercial_line equals cl.id_commercial_line
                                                         where pr.id_commercial_line == id_commercial_line && ex.id_branch_area == id_branch_area && ex.id_exam == exam.id_exam && ex.status == true //Validación
                                                         select new Profile_comercial_line
                                                         {
                                                             id_commercial_line = cl.id_commercial_line,
                                                             commercial_line_name = cl.name,
                                                             order = ex.display_order,
                                                             percentage = pr.percentage,
                                                             percentage_with_toma = pr.percentageMaquilaWithSampling,
                                                             percentage_without_toma = pr.percentageMaquilaWithoutSampling
                                                         }).ToList())
                        {
                            //Línea comercial de empresa
                            var companyCommercialLine = await _context.CompanyCommercialLines
                                .FirstOrDefaultAsync(c => c.id_company == id_company && c.id_commercial_line == commercial_line.id_commercial_line);

                            if (validation_strict == true && companyCommercialLine == null)
                                continue;


                            var comercial_line = new Profile_comercial_line()
                            {
                                id_commercial_line = commercial_line.id_commercial_line,
                                commercial_line_name = commercial_line.commercial_line_name,
                                order = commercial_line.order,

                                percentage = commercial_line.percentage,
                                percentage_with_toma = commercial_line.percentage_with_toma,
                                percentage_without_toma = commercial_line.percentage_without_toma,

                                //Identificador del examen o análisis
                                id_exam_line = $"{exam.id_exam}-{(int)DetailExam.Profile}",
                                is_profile = true,
                                
                                IndividualSale = exam.individual_sale,
                                quotation = exam.quotation
                            };

                            if (companyCommercialLine != null)
                            {
                                //discrimina
                                if (IsAllowed(profileExam.id_profile_exam, companyCommercialLine.id_company_commercial_line) == true)
                                    continue;
                            }
                            
                            
                            //Variables de precios de exámenes
                            var listExamPrices = await _context.ExamPrices.Where(ep => ep.id_exam == exam.id_exam && ep.id_commercial_line == comercial_line.id_commercial_line).ToListAsync();
                            var examPrices = await _examService.SearchPrices(listExamPrices, id_branch, id_patient, id_company, id_doctor, (bool)exam.is_role, is_membership);


                            //Precio final
                            comercial_line.price = examPrices.FinalPrice;

                            //Utilidad bruta
                            comercial_line.gross_utility = examPrices.GrossUtilityAmountP;
                            comercial_line.gross_utility_porcentaje = examPrices.GrossUtilityAmountP / total(examPrices.FinalPrice) * 100;

                            //Precio total publico
                            comercial_line.total_public_price = examPrices.TotalPublicPriceP;

                            //Precio total productivo
                            comercial_line.total_productive_price = examPrices.ProductivePriceP;

                            //Precio interno sucursal
                            comercial_line.total_income_price = examPrices.IncomePriceP;

                            //1002
                            comercial_line.Price = new PriceBranchViewModel
                            {
                                price_public = examPrices.ServiceCostP,
                                discount_seat = examPrices.DiscountSeatP,
                                fee_doctor = examPrices.PaymentShareP,

                                price_special = examPrices.SpecialCostP,
                                price_company = examPrices.CompanyCostP,
                                price_external = examPrices.ExternalCostP
                            };


                            //Método para validar estatus (exámenes existentes y vigentes)                    
                            var status = await _examService.ValidityStatus(exam.id_exam, id_branch, id_patient, id_company, id_doctor, (bool)exam.is_role);

                            //Método para buscar nombre de la condición de vigencia
                            switch (status)
                            {
                                case 0:
                                    exam.status = "No existe aún ningún precio de lista para este examen";
                                    break;

                                case 1:
                                    exam.status = "No hay ninguna condición de cortesía/promoción para este examen";
                                    break;

                                default:
                                    var conditionName = await _context.Conditions.Where(c => c.id_condition == status).Select(c => c.name).FirstOrDefaultAsync();
                                    exam.status = $"Condición activa, exámen con {conditionName}";
                                    break;
                            }

                            if (nuevoExamen.commercial_line_lines.Any(ex => ex.id_commercial_line == comercial_line.id_commercial_line) == false)
                                nuevoExamen.commercial_line_lines.Add(comercial_line);

                            #region Descuento por gold membresía

                            var discount_membership = 0.00m;

                            if (is_membership)
                            {                                
                                var examSeats = await _context.ExamSeats.Where(es =>
                                    es.id_exam == exam.id_exam &&
                                    es.id_commercial_line == comercial_line.id_commercial_line &&
                                    es.status == true).FirstOrDefaultAsync();
                                if (examSeats != null)
                                {
                                    //Cálculo de descuento examen
                                    discount_membership = comercial_line.price * examSeats.gold_membership/100;

                                    comercial_line.discount_1002 = discount_membership;

                                    //Cálculo de descuento aplicable en el paquete (con dos decimales)
                                    model.DiscountGoldMembership += Math.Round(discount_membership * profileExam.discount_gold_membership / 100,2);
                                }
                            }
                            #endregion

                            if (!nuevoExamen.commercial_line_lines.Contains(comercial_line))
                                nuevoExamen.commercial_line_lines.Add(comercial_line);
                            
                            if (!model.Exams.Contains(nuevoExamen))
                                model.Exams.Add(nuevoExamen);

                            #region Cálculo de precios de Convenio Linea comercial

                            //Precio public
                            var publicPrice = (comercial_line.price - discount_membership) * profileExam.percentage / 100;

                            //Precio sin membresía                            
                            var noMembershipPrice = (comercial_line.price) * profileExam.percentage / 100;

                            //Precio productivo
                            var productivePrice = (comercial_line.total_productive_price) * profileExam.percentage / 100;

                            //Precio interno
                            var incomePrice = (comercial_line.total_income_price) * profileExam.percentage / 100;

                            //Suma de precios para obtener cantidad exacta de precio final
                            totalPriceFinalProfile += (Math.Round(publicPrice, 2));
                            comercial_line.discount_membership = noMembershipPrice - Math.Round(publicPrice, 2);


                            //Suma de precios para validación de crédito
                            totalPriceProfile += Math.Round(noMembershipPrice, 2);

                            #endregion
                        }                        
                    }

                    nuevoExamen.exam = new ExamFindViewModel()
                    {
                        id_exam = exam.id_exam,
                        id_company = 0, //Exámen suelto no tiene empresa                        
                        code = exam.code,
                        name = exam.name,
                        price = null,
                        sample = exam.sample,
                        quotation = exam.quotation,
                        result_type = exam.result_type,
                        utility_type = exam.utility_type,
                        indications = exam.indications,
                        indications_after = exam.indications_after,
                        controlled_indications = exam.controlled_indications,
                        print_indications = exam.print_indications,
                        required_diagnosis = exam.required_diagnosis,
                        transfer = exam.transfer,
                        is_curve = exam.is_curve,
                        is_role = exam.is_role,
                        validated_sample = exam.validated_sample
                    };

                    
                }                
            }


            //Búsqueda de porcentaje de proveedor (Profile)
            var percentage_discount = await _context.ProfilePrices.Where(pp =>
                    pp.id_profile == profile.id_profile &&
                    pp.id_branch == id_branch &&
                    pp.type_price == "profileVsExams").Select(p => p.discount_percentage).FirstOrDefaultAsync();
            // A missing price row counts as no supplier discount.
            if (percentage_discount == null)
                percentage_discount = 0.00m;




            //Cálculo con descuento por gold membresía
            model.TotalPrice = totalPriceProfile - model.DiscountGoldMembership;

            // TotalPriceOriginal and TotalPriceFinal subtract the supplier discount but not the
            // membership share.
            model.TotalPriceOriginal = totalPriceFinalProfile - percentage_discount; //Por descuento de proveedor

            //Para tema de créditos no tomará en cuenta el descuento por membresía
            //Monto sin membresía
            model.TotalPriceFinal = totalPriceFinalProfile - percentage_discount; //Por descuento de proveedor

            model.TotalPriceProfile = totalPriceProfile;
            model.IsCreditSales = validationCreditSales;

            return model;

            // Guards the utility percentage against division by zero.
            static decimal total(decimal price)
            {
                return price == 0 ? 1 : price;
            }

            // Returns true when this package exam has company-line restriction rows and none of
            // them is for this company line. With no restriction rows at all it returns false.
            bool IsAllowed(int idExamProfile, int idCompanyCommercialLine)
            {
                var companyCommercialLineId = _context.CompanyCommercialLineExams
                    .Where(cexam => cexam.id_profile_exam == idExamProfile)
                    .FirstOrDefault();

                if (companyCommercialLineId == null) return false;

                var result = _context.CompanyCommercialLineExams
                                     .FirstOrDefault(c => c.id_profile_exam == idExamProfile
                                                       && c.id_company_commercial_line == idCompanyCommercialLine);

                return result == null;
            }
        }
#endif
        
        //Método para eliminar un examen de un paquete por id
        public async Task DeleteExamProfile(int id_profile, int id_profile_exam)
        {
            var profileExam = await _context.ProfileExams.FirstOrDefaultAsync(x => x.id_profile == id_profile && x.id_profile_exam==id_profile_exam);

            if (profileExam == null)
                throw new KernelNotFoundException();

            var profileExams = await _context.ProfileExamCommercialLines
                    .Include(p => p.ProfileExam)
                    .Where(x => x.ProfileExam.id_profile_exam == id_profile_exam)
                    .ToListAsync();

            // Line rows are saved before their ProfileExam row is removed, in the same order
            // Delete uses.
            _context.ProfileExamCommercialLines.RemoveRange(profileExams);
            await _context.SaveChangesAsync();

            _context.ProfileExams.Remove(profileExam);
            await _context.SaveChangesAsync();

        }

        //Lista de perfiles
        public async Task< List<SearchProfile>> ListProfile(string query)
        {
            
            var profileList = await _context.Profiles.Where(p => (p.name.Contains(query.ToUpper()) || p.abbreviation.ToUpper().Contains(query.ToUpper())))
                .Select(p => new SearchProfile
                {
                    id_component = p.id_profile.ToString(),
                    component = p.abbreviation + " " + p.name
                }).ToListAsync();

            return profileList;
        }
    }
}
