/*
 * Manages special discount codes stored through the EF Core context: creating them with a random
 * unique code and optional per-exam or per-profile rows, editing, deleting, listing, authorizing,
 * and validating them at the point of use. Each method saves its own changes at once, and the
 * context is the only state the methods share. A code must first be authorized (id_authorized set)
 * before ValidateCode will find it. ApplySpecialDiscountWorkOrder chains Create, authorization and
 * ValidateCode into one call for a global discount.
 */
using ClosedXML.Excel;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.SpecialDiscounts;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public class SpecialDiscountService : ISpecialDiscountService
    {
        /// <summary>
        /// Shared by every method; each call to SaveChangesAsync commits immediately, so a failure
        /// part way through a method leaves the earlier saves in place.
        /// </summary>
        private readonly DbContextKernel _context;
        /// <summary>
        /// Used only by GetInformation to check the user's password through ConectHtds.
        /// </summary>
        private readonly IUserService _userService;
        /// <summary>
        /// Read only by ApplySpecialDiscountWorkOrder for the Server:UrlHost setting.
        /// </summary>
        private readonly IConfiguration _config;
        public SpecialDiscountService(DbContextKernel context, IConfiguration config, IUserService userService)
        {
            _context = context;
            _userService = userService;
            _config = config;
        }

        //validar codigo no repetido
        public async Task<SpecialDiscountViewModel> Create(CreateViewModel model)
        {
            // Draws new codes until one does not match any stored code, so the saved code is
            // unique among existing discounts when checked.
            string codigo = GenerarCodigo();
            var descuento = _context.SpecialDiscount.Where(x => x.code == codigo).FirstOrDefault();
            while (descuento != null)
            {
                codigo = GenerarCodigo();
                descuento = _context.SpecialDiscount.Where(x => x.code == codigo).FirstOrDefault();
            }

            // With percentage_global true the whole discount carries model.percentage; with it
            // false the discount percentage is null and each included test carries its own
            // percentage. For example, global with 15 stores 15 here and 0 on every test row.
            var discount = new Entities.Configuration.SpecialDiscount()
            {
                id_user = model.id_user,
                code = codigo,
                percentage = model.percentage_global ? model.percentage : null,
                id_authorized = null,
                status = "not authorized",
                used_at = null
            };
            //guardar descuento
            _context.SpecialDiscount.Add(discount);
            // Saved before the test rows so that discount.id_special_discount holds the generated
            // key the rows need.
            await _context.SaveChangesAsync();

            // An empty include list leaves the discount with no test rows, which ValidateCode
            // later treats as applying to all exams and profiles.
            if (model.ExamProfileInclude.Count > 0)
            {
                foreach (var x in model.ExamProfileInclude)
                {
                    //guardar los examenes o perfiles asociados
                    var test = new Entities.Configuration.SpecialDiscountTest()
                    {
                        id_special_discount = discount.id_special_discount,
                        id_profile = x.id_profile,
                        id_exam = x.id_exam,
                        percentage = model.percentage_global == true ? 0 : x.percentage
                    };
                    _context.SpecialDiscountTest.Add(test);
                    await _context.SaveChangesAsync();
                }
            }
            // Only the id and the new code are returned; the discount starts unauthorized.
            return new SpecialDiscountViewModel()
            {
                id_special_discount = discount.id_special_discount,
                code = codigo
            };
        }

        //actualizar
        public async Task Update(UpdateViewModel model)
        {
            // The global percentage is rewritten first; the include list then acts as a set of
            // per-row instructions.
            var descuento = await _context.SpecialDiscount.Where(x => x.id_special_discount == model.id_special_discount).FirstOrDefaultAsync();
            //actualizar descuento
            descuento.percentage = model.percentage_global ? model.percentage : null;
            await _context.SaveChangesAsync();

            //actualizar examenes/perfiles
            foreach (var x in model.ExamProfileInclude)
            {
                // An existing row marked deleted is removed; a deleted item with no id was never
                // saved and is ignored.
                if (x.is_deleted == true && x.id_special_discount_test != null)
                {
                    var detail = await _context.SpecialDiscountTest.Where(d => d.id_special_discount_test == x.id_special_discount_test).FirstOrDefaultAsync();
                    if (detail != null)
                    {
                        _context.SpecialDiscountTest.Remove(detail);
                        await _context.SaveChangesAsync();
                    }
                }

                // A new item with no id becomes a new row that takes the item's own percentage.
                if (x.is_deleted == false && x.id_special_discount_test == null)
                {
                    var test = new Entities.Configuration.SpecialDiscountTest()
                    {
                        id_special_discount = model.id_special_discount,
                        id_exam = x.id_exam,
                        id_profile = x.id_profile,
                        percentage = x.percentage
                    };
                    _context.SpecialDiscountTest.Add(test);
                    await _context.SaveChangesAsync();
                }

                // An existing item that is not deleted has its exam, profile and percentage
                // overwritten from the model.
                if (x.is_deleted == false && x.id_special_discount_test != null)
                {
                    var detail = await _context.SpecialDiscountTest.Where(d => d.id_special_discount_test == x.id_special_discount_test).FirstOrDefaultAsync();
                    if (detail != null)
                    {
                        detail.id_exam = x.id_exam;
                        detail.id_profile = x.id_profile;
                        detail.percentage = x.percentage;
                        await _context.SaveChangesAsync();
                    }
                }
            }

        }

        /// <summary>
        /// Test rows are removed and saved before the discount itself, so no row still points at it
        /// when the discount is deleted.
        /// </summary>
        public async Task Delete(int id_special_discount)
        {
            var descuento = await _context.SpecialDiscount.Where(x => x.id_special_discount == id_special_discount).FirstOrDefaultAsync();
            var test = await _context.SpecialDiscountTest.Where(x => x.id_special_discount == id_special_discount).ToListAsync();
            _context.SpecialDiscountTest.RemoveRange(test);
            await _context.SaveChangesAsync();
            _context.SpecialDiscount.Remove(descuento);
            await _context.SaveChangesAsync();

        }

        //listar descuentos aplicables
        public async Task<List<ListSpecialDiscountViewModel>> List()
        {
            // Builds one entry per stored discount, authorized or not, with creator and authorizer
            // names joined from name and paternal_surname.
            List<ListSpecialDiscountViewModel> litsSpecialDiscunts = new List<ListSpecialDiscountViewModel>();
            var listDiscount = await _context.SpecialDiscount
                .Include(x => x.userCreated)
                .Include(x => x.userAuthorized)
                .ToListAsync();
            foreach (var specialDiscount in listDiscount)
            {
                // Runs one query per discount to load its test rows with their exam and profile.
                var listTest = await _context.SpecialDiscountTest
                .Where(x => x.id_special_discount == specialDiscount.id_special_discount)
                .Include(x => x.Profile)
                .Include(x => x.Exam)
                .ToListAsync();
                // A discount with no test rows is listed with an empty ListTest rather than a null
                // one.
                if (listTest.Count == 0)
                {
                    litsSpecialDiscunts.Add(new ListSpecialDiscountViewModel()
                    {
                        id_special_discount = specialDiscount.id_special_discount,
                        id_user = specialDiscount.id_user,
                        id_authorized = specialDiscount.id_authorized,
                        code = specialDiscount.code,
                        status = specialDiscount.status,
                        percentage = specialDiscount.percentage,
                        used_at = specialDiscount.used_at.HasValue ? specialDiscount.used_at.Value.ToString("yyyy-MM-dd") : null,
                        name_user_created = specialDiscount.userCreated.name + " " + specialDiscount.userCreated.paternal_surname,
                        name_user_authorized = specialDiscount.id_authorized != null ? specialDiscount.userAuthorized.name + " " + specialDiscount.userAuthorized.paternal_surname : null,
                        ListTest = new List<ListTestSpecialDiscounts>()
                    });
                }
                else
                {
                    List<ListTestSpecialDiscounts> listTestViewModel = new List<ListTestSpecialDiscounts>();
                    foreach (var x in listTest)
                    {
                        // Rows with neither exam nor profile are skipped because name_test needs
                        // one of them.
                        if (x.id_exam == null && x.id_profile == null) continue;
                        // name_test uses the exam's code and name when id_profile is null,
                        // otherwise the profile's; is_deleted starts false so the list can feed
                        // straight back into Update.
                        listTestViewModel.Add(new ListTestSpecialDiscounts()
                        {
                            id_special_discount = x.id_special_discount,
                            id_special_discount_test = x.id_special_discount_test,
                            id_profile = x.id_profile,
                            id_exam = x.id_exam,
                            percentage = x.percentage,
                            name_test = x.id_profile == null ? x.Exam.code + " " + x.Exam.name : x.Profile.code + " " + x.Profile.name,
                            is_deleted = false
                        });
                    }
                    litsSpecialDiscunts.Add(new ListSpecialDiscountViewModel()
                    {
                        id_special_discount = specialDiscount.id_special_discount,
                        id_user = specialDiscount.id_user,
                        id_authorized = specialDiscount.id_authorized,
                        code = specialDiscount.code,
                        status = specialDiscount.status,
                        percentage = specialDiscount.percentage,
                        used_at = specialDiscount.used_at.HasValue ? specialDiscount.used_at.Value.ToString("yyyy-MM-dd") : null,
                        name_user_created = specialDiscount.userCreated.name + " " + specialDiscount.userCreated.paternal_surname,
                        name_user_authorized = specialDiscount.id_authorized != null ? specialDiscount.userAuthorized.name + " " + specialDiscount.userAuthorized.paternal_surname : null,
                        ListTest = listTestViewModel
                    });
                }
            }
            return litsSpecialDiscunts;
        }

        /// <summary>
        /// Setting id_authorized is what makes the code visible to ValidateCode; status is updated
        /// alongside it.
        /// </summary>
        public async Task AuthorizedSpecialDiscount(int id_special_discount, int id_user)
        {
            var descuento = await _context.SpecialDiscount.Where(x => x.id_special_discount == id_special_discount).FirstOrDefaultAsync();
            descuento.id_authorized = id_user;
            descuento.status = "authorized";
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Returns model.id_special_discount when ConectHtds gives a result for the user's external
        /// id and the given password, and 0 when it gives null; an unknown user id throws
        /// KernelAuthenticationException instead.
        /// </summary>
        public async Task<int> GetInformation(GetInformationModel model)
        {
            var user_id = model.id_user;
            var password = model.password;
            int discount_id = 0;
            //obtener usuario
            var user = await _context.Users.Where(u => u.id_user == user_id).FirstOrDefaultAsync();
            //si no existe usuario
            if (user == null) throw new KernelAuthenticationException();
            //obtener informacion del usuario en el htds
            var UserHTDS = await _userService.ConectHtds(user.id_external, password, true);
            if (UserHTDS == null)
            {
                discount_id = 0;
            }
            else
            {
                discount_id = model.id_special_discount;
            }
            return discount_id;
        }

        public async Task<ValidateCodeViewModel> ValidateCode(string code)
        {
            // Input is upper-cased because generated codes contain only upper-case letters and
            // digits, so "abc12345" matches "ABC12345". Unauthorized discounts are not found here.
            var descuento = await _context.SpecialDiscount.Where(x => x.id_authorized != null).Where(x => x.code == code.ToUpper()).FirstOrDefaultAsync();

            //si el codigo no existe
            if (descuento == null)
            {
                // Codes that do not exist and codes not yet authorized both end up here with the
                // same conflict.
                throw new KernelConflictException();
            }
            //si el codigo ya se utilizo
            if (descuento.used_at != null)
            {
                // A used_at value marks the code as spent, so a second validation is refused with
                // a message.
                throw new KernelConflictException("El código ingresado ya se ha utilizado");
            }
            // Explicit test rows are returned with their own percentages.
            var tests = await _context.SpecialDiscountTest
          .Where(x => x.id_special_discount == descuento.id_special_discount).Select(x => new TestViewModel()
          {
              id_exam = x.id_exam,
              id_profile = x.id_profile,
              percentage = x.percentage
          }).ToListAsync();
            //si es un descuento a todos los examenes
            if (tests.Count == 0)
            {
                // With no test rows the discount covers every exam not flagged is_referenced, each
                // with the discount's global percentage.
                tests = await _context.Exams.Where(e => e.is_referenced == false).Select(x => new TestViewModel()
                {
                    id_exam = x.id_exam,
                    id_profile = null,
                    percentage = descuento.percentage
                }).ToListAsync();
                // Profiles that contain any referenced exam are excluded. For example, with exam A
                // unreferenced and exam B referenced, profile P holding B is left out and profile
                // Q holding only A is added.
                var idsExamsReferenced = await _context.Exams.Where(e => e.is_referenced == true)
                    .Select(x => x.id_exam).ToListAsync();
                var idsProfilesReferences = await _context.ProfileExams.Where(p => idsExamsReferenced.Contains(p.id_exam)).Select(x => x.id_profile).Distinct().ToListAsync();
                tests.AddRange(await _context.Profiles.Where(p => idsProfilesReferences.Contains(p.id_profile) == false).Select(x => new TestViewModel()
                {
                    id_exam = null,
                    id_profile = x.id_profile,
                    percentage = descuento.percentage
                }
                ).ToListAsync());


            }

            // used_at stays null here; validation does not mark the code as used.
            var model = new ValidateCodeViewModel()
            {
                id_special_discount = descuento.id_special_discount,
                used_at = null,
                is_all_validate_in_exams = false,
                ExamProfileInclude = tests,
                percentage = descuento.percentage
            };


            return model;
        }

        /// <summary>
        /// Projects into a new SpecialDiscount carrying the users and test rows; status and id_user
        /// are not in the projection, so they keep their defaults.
        /// </summary>
        public async Task<SpecialDiscount> GetInformationById(int id_special_discount)
        {
            var info = await _context.SpecialDiscount.Where(x => x.id_special_discount == id_special_discount).Include(x => x.userCreated)
                 .Include(x => x.userAuthorized)
                 .Include(x => x.DiscountTests)
                 .Select(x => new SpecialDiscount()
                 {
                     id_special_discount = x.id_special_discount,
                     code = x.code,
                     id_authorized = x.id_authorized,
                     percentage = x.percentage,
                     used_at = x.used_at,
                     userAuthorized = x.userAuthorized,
                     userCreated = x.userCreated,
                     DiscountTests = x.DiscountTests
                 }).FirstOrDefaultAsync();

            // A missing id yields an empty SpecialDiscount instead of null.
            if (info != null) return info;
            return new SpecialDiscount();
        }



        private string GenerarCodigo()
        {
            // 36 symbols over 8 positions give 36^8, about 2.8 trillion, possible codes.
            string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890";

            int n = chars.Length;

            char character;

            // iteraccion para 8 caracteres aleatorios
            int longitud = 8;

            string codigo = string.Empty;

            for (int i = 0; i < longitud; i++)
            {


                // RandomNumberGenerator.GetInt32 gives a uniform index in 0 to n-1 from a
                // cryptographic source.
                character = chars[RandomNumberGenerator.GetInt32(n)];


                codigo += character;

            }

            return codigo.ToUpper();

        }

        public async Task<ValidateCodeViewModel> ApplySpecialDiscountWorkOrder(SpecialDiscountWOViewModel model, int user_id)
        {
            // Throws a conflict unless the configured host equals one fixed value, so this path
            // works only on that host.
            if (_config["Server:UrlHost"] != "https://lis-host.example") throw new KernelConflictException();
            // An empty include list with percentage_global true makes a discount that ValidateCode
            // expands to all eligible exams and profiles at the given percentage.
            var special_discount = await Create(new CreateViewModel()
            {
                percentage = Convert.ToSingle(model.percentage),
                ExamProfileInclude = new List<TestViewModel>(),
                percentage_global = true,
                id_user = user_id
            });
            //aprobar descuento
            var descuento = await _context.SpecialDiscount.Where(x => x.id_special_discount == special_discount.id_special_discount).FirstOrDefaultAsync();
            // The creating user also becomes the authorizer, which lets the ValidateCode call
            // below find the new code.
            descuento.id_authorized = user_id;
            descuento.status = "authorized";
            await _context.SaveChangesAsync();

            return await ValidateCode(special_discount.code);
        }
    }
}
