/*
 * Manages the methods an exam can be run with: one row per exam and method, an is_active flag used
 * for soft deletion, a firstOption flag marking the exam's default, and link rows to machine
 * models. All calls share the injected DbContextKernel, so entities loaded earlier in a method
 * stay tracked and later SaveChangesAsync calls persist their edits. Inserts save the exam method
 * first, so its generated id_exam_method exists before the machine-model links that reference it
 * are added. The app-code-method paths also set the exam's id_app_code_method_default, so that
 * value and firstOption point at the same method. Each catch block rethrows unchanged.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.ExamMethods;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Data access goes straight through the context. Changes are not wrapped in an explicit
    /// transaction, so each SaveChangesAsync commits on its own.
    /// </summary>
    public class ExamMethodService : IExamMethodService
    {
        /// <summary>
        /// One context instance per service, so every query and save below uses the same change
        /// tracker.
        /// </summary>
        private readonly DbContextKernel _context;

        public ExamMethodService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns active exam methods across all exams. name_exam is built in the query as exam
        /// name followed by the code in brackets, so name "X" and code "Y" give "X[Y]".
        /// </summary>
        public async Task<List<ExamMethodViewModel>> List()
        {
            return await _context.ExamMethods.Where(x => x.is_active == true).Select(u => new ExamMethodViewModel
            {
                id_exam_method = u.id_exam_method,
                name = u.name,
                code = u.code,
                firstOption = u.firstOption,
                id_exam = u.id_exam,
                name_exam = u.Exam.name + "[" + u.Exam.code + "]"
            }).ToListAsync();
        }

        /// <summary>
        /// Copies name and code from the chosen Method into a new active exam method. The method
        /// becomes the exam's default only if the exam has no active default yet.
        /// </summary>
        public async Task<ResultCreateExamMethodViewModel> Create(CreateViewModel model)
        {
            try
            {
                var metodo = await _context.Methods.Where(x => x.id_method == model.id_method.value).FirstOrDefaultAsync();

                // Starts as true so the first method created for an exam becomes its default.
                var defaultMethod = true;
                // Only active rows are considered, so a retired method that still holds
                // firstOption does not keep later methods from becoming the default.
                var metodoValidate = await _context.ExamMethods.Where(x => x.id_exam == model.id_exam).Where(x => x.is_active == true).Where(x => x.firstOption == true).FirstOrDefaultAsync();
                if (metodoValidate != null)
                {
                    defaultMethod = false;
                }

                var examMethod = new ExamMethod
                {
                    id_exam = model.id_exam,
                    name = metodo.name,
                    code = metodo.code,
                    firstOption = defaultMethod,
                    id_method = metodo.id_method,
                    is_active = true
                };
                _context.ExamMethods.Add(examMethod);
                // Saved here so EF fills examMethod.id_exam_method, which the link rows below need
                // as their key.
                await _context.SaveChangesAsync();

                // Each entry in id_machine_models adds one link row. An empty list leaves the
                // method unlinked.
                foreach (var machine in model.id_machine_models)
                {
                    _context.ExamMethodMachineModels.Add(new ExamMethodMachineModel
                    {
                        id_exam_method = examMethod.id_exam_method,
                        id_machine_model = machine.value
                    });
                }
                // All link rows are committed in this single save.
                await _context.SaveChangesAsync();

                var result = new ResultCreateExamMethodViewModel
                {
                    id_exam_method = examMethod.id_exam_method
                };

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adds a method taken from an app code method and always makes it the exam's new default,
        /// both on firstOption and on the exam's id_app_code_method_default.
        /// </summary>
        public async Task<AppCodeMethodView> AddExamMethodMachine(AppCodeMethodView model)
        {
            try
            {
                // Method supplies the name and code. AppCode supplies the machine model the new
                // row is linked to.
                var app_code_method = await _context.AppCodeMethods
                    .Include(x => x.Method)
                    .Include(x => x.AppCode)
                        .ThenInclude(x => x.MachineModel)
                    .Where(x => x.id_app_code_method == model.id_app_code_method)
                    .FirstOrDefaultAsync();

            // Clears the flag on every row of the exam, active or not, so once saved only the new
            // row holds firstOption.
            var previousDefaults = await _context.ExamMethods.Where(x => x.id_exam == model.id_exam).Where(x => x.firstOption == true).ToListAsync();
            foreach (var previous in previousDefaults)
            {
                previous.firstOption = false;
            }
            var newExamMethod = new ExamMethod
            {
                id_exam = model.id_exam,
                name = app_code_method.Method.name,
                code = app_code_method.Method.code,
                firstOption = true,
                id_app_code_method = model.id_app_code_method,
                is_active = true
            };
            _context.ExamMethods.Add(newExamMethod);
            // Gives newExamMethod its id, which the link row below uses.
            await _context.SaveChangesAsync();

            //Verificamos que el MachineModel exista para poder vincular el metodo nuevo
            if (app_code_method.AppCode.id_machine_model.HasValue)
            {
                var n = new ExamMethodMachineModel
                {
                    id_machine_model = app_code_method.AppCode.id_machine_model.Value,
                    id_exam_method = newExamMethod.id_exam_method
                };
                _context.ExamMethodMachineModels.Add(n);
                await _context.SaveChangesAsync();
            }

            // Points the exam at the same app code method that was just made the default.
            var exa = await _context.Exams
                .Where(x => x.id_exam == model.id_exam)
                .FirstOrDefaultAsync();
                exa.id_app_code_method_default = app_code_method.id_app_code_method;

                await _context.SaveChangesAsync();

                // name_method follows the "name[code]" form, e.g. name "X" and code "Y" give
                // "X[Y]".
                var result = new AppCodeMethodView
                {
                    id_app_code_method = model.id_app_code_method,
                    id_exam = model.id_exam,
                    name_method = app_code_method.Method.name + "[" + app_code_method.Method.code + "]"
                };

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Makes the given app code method the exam's default. If the exam has no row for it, the
        /// current default row is replaced by a new one. If a row exists, only the flags and the
        /// exam's pointer are moved.
        /// </summary>
        public async Task<AppCodeMethodView> UpdateExamMethodMachine(AppCodeMethodView model)
        {

            try
            {
                var app_code_method = await _context.AppCodeMethods
                    .Include(x => x.Method)
                    .Include(x => x.AppCode)
                        .ThenInclude(x => x.MachineModel)
                    .Where(x => x.id_app_code_method == model.id_app_code_method)
                    .FirstOrDefaultAsync();

                // Matches regardless of is_active, so a retired row for this app code method also
                // sends control to the else branch.
                var validacion = await _context.ExamMethods
                    .Where(x => x.id_exam == model.id_exam)
                    .Where(x => x.id_app_code_method == model.id_app_code_method)
                    .FirstOrDefaultAsync();
                // No row yet for this app code method on this exam.
                if (validacion == null)
                {
                    // Only the current default is removed, whether active or not; any further methods
                    // of the exam stay as they are.
                    var metododefault = await _context.ExamMethods.Where(x => x.id_exam == model.id_exam).Where(x => x.firstOption == true).FirstOrDefaultAsync();
                    if (metododefault != null)
                    {
                        // A hard delete, unlike Delete below, which only deactivates.
                        _context.ExamMethods.Remove(metododefault);
                        await _context.SaveChangesAsync();
                    }

                    // Built like the new row in AddExamMethodMachine: active, default, with name
                    // and code copied from the Method.
                    var newExamMethod = new ExamMethod
                    {
                        id_exam = model.id_exam,
                        name = app_code_method.Method.name,
                        code = app_code_method.Method.code,
                        firstOption = true,
                        id_app_code_method = model.id_app_code_method,
                        is_active = true
                    };
                    _context.ExamMethods.Add(newExamMethod);
                    await _context.SaveChangesAsync();

                    //Verificamos que el MachineModel exista para poder vincular el metodo nuevo
                    if (app_code_method.AppCode.id_machine_model != null)
                    {
                        // Only made when the app code has a machine model. Otherwise the new
                        // method has no machine link.
                        var n = new ExamMethodMachineModel
                        {
                            id_machine_model = app_code_method.AppCode.id_machine_model.Value,
                            id_exam_method = newExamMethod.id_exam_method
                        };
                        _context.ExamMethodMachineModels.Add(n);
                        await _context.SaveChangesAsync();
                    }                    

                    // Keeps the exam's pointer in step with the row that now holds firstOption.
                    var exa = await _context.Exams
                        .Where(x => x.id_exam == model.id_exam)
                        .FirstOrDefaultAsync();
                    exa.id_app_code_method_default = app_code_method.id_app_code_method;

                    await _context.SaveChangesAsync();

                    var result = new AppCodeMethodView
                    {
                        id_app_code_method = model.id_app_code_method,
                        id_exam = model.id_exam,
                        name_method = app_code_method.Method.name + "[" + app_code_method.Method.code + "]"
                    };

                    return result;
                }
                else
                {
                    // A row already exists, so the exam is repointed without adding or removing
                    // rows.
                    var exa = await _context.Exams
                        .Where(x => x.id_exam == model.id_exam)
                        .FirstOrDefaultAsync();
                    exa.id_app_code_method_default = app_code_method.id_app_code_method;

                    await _context.SaveChangesAsync();

                    //Si se cambia el metodo del examen pero la primera opción ya no correspondia
                    var others = await _context.ExamMethods
                        .Where(x => x.id_exam == model.id_exam)
                        .Where(x => x.id_app_code_method != app_code_method.id_app_code_method)
                        .Where(x => x.is_active == true).ToListAsync();
                // Only active rows are cleared. Inactive rows for other app code methods keep
                // whatever flag they had.
                if (others.Count() > 0)
                    {
                        foreach (var add in others)
                        {
                            add.firstOption = false;
                            // Each cleared row is saved on its own pass through the loop.
                            await _context.SaveChangesAsync();
                        }
                    }

                    // A retired matching method is not found here, so it is not marked first.
                    var first = await _context.ExamMethods
                        .Where(x => x.id_exam == model.id_exam)
                        .Where(x => x.id_app_code_method == app_code_method.id_app_code_method)
                        .Where(x => x.is_active == true)
                        .FirstOrDefaultAsync();
                    if (first != null)
                    {
                        first.firstOption = true;
                        await _context.SaveChangesAsync();
                    }

                    // Built from the existing row, so name_method is the stored name without the
                    // bracketed code that the other branch appends. A null id_app_code_method is
                    // returned as 0.
                    var result = new AppCodeMethodView
                    {
                        id_app_code_method = validacion.id_app_code_method ?? 0,
                        id_exam = validacion.id_exam,
                        name_method = validacion.name
                    };
                    return result;
                }
        }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Overwrites id_exam, name and code. firstOption and is_active are left as they were, and
        /// the machine links are replaced in full by the given list.
        /// </summary>
        public async Task Update(UpdateViewModel model)
        {
            try
            {
                var examMethod = await _context.ExamMethods.FirstOrDefaultAsync(x => x.id_exam_method == model.id_exam_method);
                if (examMethod == null)
                {
                    throw new KernelNotFoundException();
                }

                examMethod.id_exam = model.id_exam;
                examMethod.name = model.name;
                examMethod.code = model.code;

                // The field changes are committed before the links are touched.
                await _context.SaveChangesAsync();

                // Every existing link is removed first, so the final set is exactly the given
                // list. An empty list leaves the method with no links.
                var oldMachineModels = await _context.ExamMethodMachineModels.Where(x => x.id_exam_method == examMethod.id_exam_method).ToListAsync();
                _context.ExamMethodMachineModels.RemoveRange(oldMachineModels);
                await _context.SaveChangesAsync();

                if (model.id_machine_models.Count() > 0)
                {
                    // Each link is added and saved one at a time.
                    foreach (var machine in model.id_machine_models)
                    {
                        var newConfigurationMachine = new ExamMethodMachineModel
                        {
                            id_exam_method = examMethod.id_exam_method,
                            id_machine_model = machine.value
                        };
                        _context.ExamMethodMachineModels.Add(newConfigurationMachine);
                        await _context.SaveChangesAsync();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Retires rather than removes. Machine links are deleted, while the method, its age/gender
        /// ranges and their alerts are marked inactive.
        /// </summary>
        public async Task Delete(int id_exam_method)
        {
            try
            {
                var examMethod = await _context.ExamMethods.FirstOrDefaultAsync(x => x.id_exam_method == id_exam_method);
                if (examMethod == null)
                {
                    throw new KernelNotFoundException();
                }

                // Links are hard-deleted and committed before any flag changes.
                var r1 = await _context.ExamMethodMachineModels.Where(x => x.id_exam_method == examMethod.id_exam_method).ToListAsync();
                _context.ExamMethodMachineModels.RemoveRange(r1);
                await _context.SaveChangesAsync();

                // Only tracked at this point. It is written by the first save inside the loop, or
                // by the final save if there are no ranges.
                examMethod.is_active = false;

                //Ahora hacemos inactivos los rangos del metodo
                var ranges = await _context.AnalyteAgeGenderRanges.Where(x => x.id_exam_method == examMethod.id_exam_method).ToListAsync();
                foreach (var range in ranges)
                {
                    // FirstOrDefault, so at most one number alert per range is deactivated here.
                    var alertsN = await _context.AnalyteNumberAlerts.Where(x => x.id_analyte_age_gender_range == range.id_analyte_age_gender_range).FirstOrDefaultAsync();
                    if (alertsN != null)
                    {
                        //Hacemos inactivos los alerts del range
                        alertsN.is_active = false;
                    }
                    // Likewise, at most one text alert per range is deactivated.
                    var alertsT = await _context.AnalyteTextAlerts.Where(x => x.id_analyte_age_gender_range == range.id_analyte_age_gender_range).FirstOrDefaultAsync();
                    if (alertsT != null)
                    {
                        //Hacemos inactivos los alerts del range
                        alertsT.is_active = false;
                    }

                    range.is_active = false;
                    // Saves after each range, taking along the alert flags changed on this pass.
                    await _context.SaveChangesAsync();
                }

                // Persists is_active = false on the method even when the loop found no ranges.
                await _context.SaveChangesAsync();

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the exam's active methods, each with its linked machine models and the names of
        /// the branches where machines of that model exist.
        /// </summary>
        public async Task<List<ExamMethodViewModel>> MethodsFromExam(int id_exam)
        {
            try
            {                
                // Each model is shown as brand and model joined by an arrow. Branchs holds one
                // branch name per machine, so it can contain repeats before the loop below.
                var methods = await _context.ExamMethods.Where(x => x.id_exam == id_exam).Where(x => x.is_active == true)
                    .Include(x => x.ExamMethodMachineModels)
                        .ThenInclude(x => x.MachineModel)
                        .ThenInclude(x => x.Machines)
                        .ThenInclude(x => x.Branch)
                    .Select(u => new ExamMethodViewModel
                    {
                        id_exam_method = u.id_exam_method,
                        name = u.name,
                        code = u.code,
                        firstOption = u.firstOption,
                        id_machine_models = u.ExamMethodMachineModels.Select(emmm => new MachineModelViewModel
                        {
                            value = emmm.id_machine_model,
                            name = emmm.MachineModel.brand + " → " + emmm.MachineModel.model,
                            Branchs = emmm.MachineModel.Machines.Select(x => x.Branch.name).ToList()
                        }).ToList()
                    }).ToListAsync();

                //Quitar sucursales repetidas
                foreach (var good in methods)
                {
                    // Repeats are removed in memory. For example, three machines of one model in
                    // branches A, A and B give ["A", "B"].
                    foreach (var add in good.id_machine_models)
                    {
                        add.Branchs = add.Branchs.Distinct().ToList();
                    }
                }

                return methods;
            }
            catch (Exception)
            {
                throw;
            }
            
        }

        /// <summary>
        /// Moves firstOption to the given method within its exam. The exam's
        /// id_app_code_method_default is not changed here.
        /// </summary>
        public async Task ChangeDefaultMethod(int id_exam_method)
        {
            try
            {
                // The current default is the first row of the same exam with firstOption set,
                // active or not. If the target already held it, the same tracked entity is set to
                // false and then back to true.
                var examMethod = await _context.ExamMethods.FirstOrDefaultAsync(x => x.id_exam_method == id_exam_method);
                (await _context.ExamMethods
                .Where(x => x.id_exam == examMethod.id_exam).Where(x => x.firstOption == true).FirstOrDefaultAsync()).firstOption = false;

                examMethod.firstOption = true;

                // One save, so clearing the old default and setting the new one commit together.
                await _context.SaveChangesAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Links the analyser's machine model to every exam method created from this app code
        /// method. Methods that already have that link are skipped, so repeat calls add no
        /// duplicates.
        /// </summary>
        public async Task AddMethodExam(int id_app_code_method)
        {
            var app_code_method = await _context.AppCodeMethods.Include(x => x.AppCode).Where(x => x.id_app_code_method == id_app_code_method).FirstOrDefaultAsync();

            // The exam methods taken from this app code method are linked to its analyser's machine model.
            if (app_code_method.AppCode.id_machine_model.HasValue)
            {
                // The same machine model id is used for every link made in the loop.
                var machine_model = app_code_method.AppCode.id_machine_model.Value;
                // The "not yet linked" filter runs in the database query, before any rows are
                // added.
                foreach (var exam_method in await _context.ExamMethods.Where(x => x.id_app_code_method == id_app_code_method && !x.ExamMethodMachineModels.Any(m => m.id_machine_model == machine_model)).ToListAsync())
                {
                    var e = new ExamMethodMachineModel
                    {
                        id_machine_model = machine_model,
                        id_exam_method = exam_method.id_exam_method
                    };
                    _context.ExamMethodMachineModels.Add(e);
                }
                // One save for all new links. When the app code has no machine model, nothing is
                // written.
                await _context.SaveChangesAsync();
            }
        }
    }
}
