/*
 * Manages app codes, which link an info analyte to an optional brand, analyzer and machine model,
 * together with the methods attached to each code through AppCodeMethod rows. Every method works
 * directly on the shared DbContextKernel, reading with LINQ queries and writing through
 * SaveChangesAsync, often once per loop iteration. The write paths (Create, Update, UpdateCodeApp,
 * Delete) check that the code is unique, compared case-insensitively, before saving. The read
 * paths resolve app codes from machine model names, work orders or request lists and return view
 * DTOs. Validation failures raise KernelConflictException or KernelNotFoundException, except in
 * ListAppCodeByPatient, which turns any exception into a blank response.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.AppCodes;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Scoped to one DbContextKernel, so the entities loaded in one call stay tracked and the
    /// SaveChangesAsync calls that follow persist changes made to them.
    /// </summary>
    public class AppCodeService : IAppCodeService
    {
        private readonly DbContextKernel _context;
        /// <summary>
        /// Read only in ListAppCodeByPatient, for the maximum NIM length.
        /// </summary>
        private readonly IConfiguration _config;
        public AppCodeService(DbContextKernel context, IConfiguration config)
        {
            _context = context;
            _config = config;
        }

        /// <summary>
        /// Builds the list in two stages: one projected query for the app codes, then one query per
        /// app code for its active methods. The number of queries therefore grows with the number
        /// of rows returned.
        /// </summary>
        public async Task<List<AppCodeListView>> ListAnalytes()
        {
            // Missing brand or machine model values become "N/A" and "--". A null status on the
            // machine model or brand becomes false, so the filters below never compare against
            // null.
            var appCodes = await _context.AppCodes
                .Include(x => x.InfoAnalyte)
                .Select(x => new AppCodeListView
                {
                    id_app_code = x.id_app_code,
                    id_brand = x.id_brand == null ? null : x.id_brand,
                    brand_name = x.id_brand == null ? "N/A" : x.Brand.name,
                    id_analyzer = x.id_analyzer == null ? null : x.id_analyzer,
                    analyzer_name = x.id_analyzer == null ? "N/A" : "Cobas",
                    id_machine_model = x.id_machine_model == null ? null : x.id_machine_model,
                    machine_model_name = x.id_machine_model == null ? "--" : x.MachineModel.model,
                    id_info_analyte = x.id_info_analyte,
                    info_analyte_name = x.InfoAnalyte.code + "[" + x.InfoAnalyte.name + "]",
                    code = x.code,
                    convertion_factor = x.convertion_factor,
                    is_analyte = x.InfoAnalyte.is_analyte,
                    status = x.MachineModel.status == null ? false : x.MachineModel.status,
                    status_brand = x.Brand.status == null ? false : x.Brand.status,
                })
                .Where(x => x.is_analyte == true || x.is_analyte == null)
                .Where(x => x.status == true || x.machine_model_name == "--")
                .Where(x => x.status_brand == true || x.machine_model_name == "--")
                .ToListAsync();

            foreach (var item in appCodes)
            {
                // Inactive method links are left out, so a method removed through Update no longer
                // appears here.
                var methods = await _context.AppCodeMethods
                    .Include(x => x.Method)
                    .Where(x => x.id_app_code == item.id_app_code && x.is_active == true)
                    .Select(x => new MethodView
                    {
                        id_method = x.id_method,
                        name = x.Method.name,
                        code = x.Method.code,
                    })
                    .ToListAsync();

                item.methods = methods;
            }

            return appCodes;
        }

        /// <summary>
        /// Uniqueness depends on the machine model. Without one, the lower-cased code must not
        /// exist on any app code at all. With one, it only has to be unique within that model. For
        /// example, code "GLU" can exist on two different machine models but not twice on the same
        /// one.
        /// </summary>
        public async Task Create(AppCodeView model)
        {
            string code = model.code.ToLower();

            if(model.id_machine_model == null)
            {
                var appCode = await _context.AppCodes.AnyAsync(x => x.code.ToLower() == code);

                if (appCode)
                {
                    throw new KernelConflictException("El app code no se puede repetir");
                }
            }
            else
            {
                var appCode = await _context.AppCodes.Where(x => x.id_machine_model == model.id_machine_model && x.code.ToLower() == code).FirstOrDefaultAsync();

                if (appCode != null)
                {
                    throw new KernelConflictException("El app code no se puede repetir con este equipo");
                }
            }
            
            // The code is stored as the caller sent it, not lower-cased, because the lowering
            // above is used only for comparison.
            var newAppCode = new AppCode
            {
                id_brand = model.id_brand,
                id_analyzer = model.id_analyzer,
                id_machine_model = model.id_machine_model,
                id_info_analyte = model.id_info_analyte,
                code = model.code,
                convertion_factor = model.convertion_factor
            };

            _context.AppCodes.Add(newAppCode);
            // Saving here, before the loop, fills in the generated id_app_code that each
            // AppCodeMethod row below needs.
            await _context.SaveChangesAsync();

            // model.methods must be non-null. Each link starts active and is saved on its own, so
            // a failure partway through leaves the app code and the links saved so far in the
            // database.
            foreach (var item in model.methods) 
            {
                var methodAppCode = new AppCodeMethod
                {
                    id_app_code = newAppCode.id_app_code,
                    id_method = item.id_method,
                    is_active = true
                };
                _context.AppCodeMethods.Add(methodAppCode);
                await _context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Overwrites the app code's fields, then makes its method links match model.methods. Links
        /// missing from the request are deactivated together with their ranges and alerts.
        /// Requested links are reactivated or created. Example: existing links for methods {1,2}
        /// and a request with {2,3} leave 1 inactive, 2 active, and a new active link for 3.
        /// </summary>
        public async Task Update(AppCodeView model)
        {
            var validacion = await _context.AppCodes.Where(x => x.id_app_code == model.id_app_code).FirstOrDefaultAsync();

            if (validacion == null)
            {
                // An unknown id throws without a message. Because the entity id is compared
                // directly, a null model.id_app_code also ends up here, so the casts to int
                // further down run only with a value.
                throw new KernelConflictException();
            }

            if (validacion != null)
            {
                // Unlike Create, this uniqueness check ignores the machine model: the code must
                // differ from every other app code's code, compared case-insensitively.
                var validarCodigo = await _context.AppCodes.Where(x => x.id_app_code != model.id_app_code && x.code.ToLower() == model.code.ToLower()).FirstOrDefaultAsync();

                if (validarCodigo != null)
                {
                    throw new KernelConflictException("El codigo ya existe");
                }

                validacion.id_brand = model.id_brand;
                validacion.id_analyzer = model.id_analyzer;
                validacion.id_machine_model = model.id_machine_model;
                validacion.id_info_analyte = model.id_info_analyte;
                validacion.code = model.code;
                validacion.convertion_factor = model.convertion_factor;
                await _context.SaveChangesAsync();

                // Loads active and inactive links alike, so both the removal pass and the re-add
                // pass below can see earlier deactivated links.
                var relatcionMethod = await _context.AppCodeMethods.Where(x => x.id_app_code == (int)model.id_app_code).ToListAsync();

                foreach (var item in relatcionMethod)
                {
                    // Matching is by method id only. A link stays untouched here when its method
                    // is still requested.
                    var oldRelatcionMethod = model.methods.Where(x => x.id_method == item.id_method).FirstOrDefault();
                    if(oldRelatcionMethod == null)
                    {
                        // Deactivation cascades by hand: each age/gender range on the link is
                        // deactivated, along with the first number alert and first text alert
                        // found for that range. Rows are flagged inactive, not deleted.
                        var oldrangesAgeGender = await _context.AnalyteAgeGenderRanges.Where(x => x.id_app_code_method == item.id_app_code_method).ToListAsync();
                        foreach (var range in oldrangesAgeGender)
                        {
                            var number_alert = await _context.AnalyteNumberAlerts.Where(x => x.id_analyte_age_gender_range == range.id_analyte_age_gender_range).FirstOrDefaultAsync();
                            if(number_alert != null)
                            {
                                number_alert.is_active = false;
                            }

                            var text_alert = await _context.AnalyteTextAlerts.Where(x => x.id_analyte_age_gender_range == range.id_analyte_age_gender_range).FirstOrDefaultAsync();
                            if (text_alert != null)
                            {
                                text_alert.is_active = false;
                            }

                            range.is_active = false;
                            await _context.SaveChangesAsync();
                        }

                        item.is_active = false;
                        await _context.SaveChangesAsync();
                    }
                }

                foreach (var item in model.methods)
                {
                    // Looks for any existing link, active or not, so a method that was removed and
                    // is requested again gets its old row back instead of a duplicate.
                    var methodAppCode = await _context.AppCodeMethods.Where(x => x.id_app_code == (int)model.id_app_code && x.id_method == item.id_method).FirstOrDefaultAsync();

                    if (methodAppCode == null)
                    {
                        var methodOld = new AppCodeMethod
                        {
                            id_app_code = model.id_app_code.Value,
                            id_method = item.id_method,
                            is_active = true
                        };
                        _context.AppCodeMethods.Add(methodOld);
                        await _context.SaveChangesAsync();
                    }
                    else
                    {
                        methodAppCode.is_active = true;
                        await _context.SaveChangesAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the app code row itself. A missing id throws a conflict exception with no
        /// message.
        /// </summary>
        public async Task Delete(int id_app_code)
        {
            var appCode = await _context.AppCodes.Where(x => x.id_app_code == id_app_code).FirstOrDefaultAsync();
            if (appCode == null)
            {
                throw new KernelConflictException();
            }

            _context.AppCodes.Remove(appCode);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Produces one row per pair of an app code on the given machine model and an analyte
        /// sharing its info analyte. Codes are sorted by code. An app code with three analytes
        /// yields three rows, and one with no analytes yields none.
        /// </summary>
        public async Task<List<AppCodesInterfaz>> ListInterfaceAppCodes(int id_machine_model)
        {
            List<AppCodesInterfaz> listCodes = new();

            var appCodes = await _context.AppCodes.Include(a => a.InfoAnalyte).Where(a => a.id_machine_model == id_machine_model).OrderBy(a => a.code).ToListAsync();
            foreach (var item in appCodes)
            {
                // TypeAnalyte is included twice, which has the same effect as including it once.
                var data_analytes = await _context.Analytes
                                                .Include(x => x.TypeAnalyte)
                                                .Include(x => x.AnalyteReference).ThenInclude(r => r.TypeAnalyte)
                                                .Include(x => x.Exam)
                                                .Include(x => x.TypeAnalyte)
                                                .Where(x => x.id_info_analyte == item.id_info_analyte)
                                                .ToListAsync();

                foreach (var analyte in data_analytes)
                {
                    var id_analyte = analyte.id_analyte;
                    // Starts from the analyte's own result type. An analyte that points to a
                    // reference analyte takes the reference's type instead, or "Sin Definir" when
                    // the reference or its type did not load.
                    var name_type_analyte = analyte.TypeAnalyte.name;

                    if (analyte.id_analyte_references != null)
                    {
                        if (analyte.AnalyteReference != null && analyte.AnalyteReference.TypeAnalyte != null)
                        {
                            name_type_analyte = analyte.AnalyteReference.TypeAnalyte.name;
                        }
                        else
                        {
                            name_type_analyte = "Sin Definir";
                        }
                    }

                    listCodes.Add(new AppCodesInterfaz
                    {
                        id_app_code = item.id_app_code,
                        id_brand = item.id_brand,
                        id_info_analyte = item.id_info_analyte,
                        app_code = item.code,
                        code_info_analyte = item.InfoAnalyte.code,
                        name_exam = "[ " + analyte.Exam.code + " ] " + analyte.Exam.name,
                        analyte = (analyte.id_analyte_references != null && analyte.AnalyteReference != null) ? "[ " + analyte.AnalyteReference.code + " ] " + analyte.AnalyteReference.name : "[ " + analyte.code + " ] " + analyte.name,
                        type_result = name_type_analyte
                    });
                }
            }

            return listCodes;
        }

        /// <summary>
        /// Renames only the code of an existing app code. Brand, analyte and methods are left
        /// unchanged.
        /// </summary>
        public async Task UpdateCodeApp(UpdateAppCodeView model)
        {

            var validacion = await _context.AppCodes.Where(x => x.id_app_code == model.id_app_code).FirstOrDefaultAsync();

            if (validacion == null)
            {
                throw new KernelConflictException("No existe el Appcode seleccionado");
            }

            // Duplicates are looked for among app codes of the machine model given in the request,
            // compared case-insensitively, excluding the app code being renamed.
            if (await _context.AppCodes.Where(x => x.id_app_code != model.id_app_code && x.id_machine_model == model.id_machine_model && x.code.ToLower() == model.app_code.ToLower()).FirstOrDefaultAsync() != null)
            {
                throw new KernelConflictException("No se puede crear el Appcode por que ya hay uno repetido");
            }

            validacion.code = model.app_code;
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Returns exactly one entry per requested pair, in request order, so callers can line the
        /// results up with their input. When the machine model or app code is not found, the entry
        /// carries only the echoed names and leaves exams unset. An empty request returns an empty
        /// list.
        /// </summary>
        public async Task<List<ListAppCodesExams>> ListAppCodesExam(List<GetListAppCodes> listAppCodes)
        {
            List<ListAppCodesExams> listExams = new();

            if (listAppCodes.Count() > 0)
            {
                foreach (var appCode in listAppCodes)
                {
                    // Machine model and app code are both matched case-insensitively. If several
                    // rows match, the first one returned is used.
                    var getIdMachineModel = await _context.MachineModel.Where(m => m.model.ToLower() == appCode.machine_model.ToLower()).FirstOrDefaultAsync();

                    if (getIdMachineModel != null)
                    {
                        var getIdAppCode = await _context.AppCodes.Include(a => a.InfoAnalyte).
                                                            Where(a => a.code.ToLower() == appCode.app_code.ToLower()).
                                                            Where(a => a.id_machine_model == getIdMachineModel.id_machine_model).
                                                            FirstOrDefaultAsync();

                        if (getIdAppCode != null)
                        {
                            // An analyte counts when its referenced analyte carries the app code's
                            // info analyte, or, with no reference, when it carries it itself. The
                            // exam is taken from the same side. Results are not de-duplicated, so
                            // two matching analytes in one exam list that exam twice.
                            var exams = await _context.Analytes.Include(a => a.AnalyteReference.Exam).Include(a => a.Exam).
                                    Where(a => (a.id_analyte_references != null && a.AnalyteReference.id_info_analyte == getIdAppCode.id_info_analyte) || (a.id_analyte_references == null && a.id_info_analyte == getIdAppCode.id_info_analyte)).
                                    Select(a => new ExamsByAppcode
                                    {
                                        code = a.id_analyte_references != null ? a.AnalyteReference.Exam.code : a.Exam.code,
                                        name_exam = a.id_analyte_references != null ? a.AnalyteReference.Exam.name : a.Exam.name
                                    }).ToListAsync();

                            listExams.Add(new ListAppCodesExams
                            {
                                app_code = appCode.app_code,
                                model_machine = appCode.machine_model,
                                exams = exams,
                            });
                        }
                        else
                        {
                            listExams.Add(new ListAppCodesExams
                            {
                                app_code = appCode.app_code,
                                model_machine = appCode.machine_model
                            });
                        }
                    }
                    else
                    {
                        listExams.Add(new ListAppCodesExams
                        {
                            app_code = appCode.app_code,
                            model_machine = appCode.machine_model
                        });
                    }
                }
            }

            return listExams;
        }

        /// <summary>
        /// Finds a patient's pending exams by NIM or name and returns the app codes the given
        /// machine model needs for them. Any exception inside, including the conflict and not-found
        /// errors thrown below, is caught and turned into a response with empty strings and an
        /// empty list.
        /// </summary>
        public async Task<ResponseViewAppCodePatient> ListAppCodeByPatient(ModelAppCodeByNim model)
        {
            try
            {
                string machine_model = model.machine_model;
                if (machine_model == "" || machine_model == null)
                {
                    throw new KernelConflictException("Verifica el modelo");
                }

                string nim = model.nim;
                // NIMs longer than the configured length are cut to it. With a setting of 10, a
                // 14-character NIM keeps its first 10 characters, and that cut value is both
                // searched and echoed back.
                short noCaracteres = Convert.ToInt16(_config["ConfigNim:no_caracteres"]);
                if (model.nim.Length > noCaracteres)
                {
                    nim = model.nim.Substring(0, noCaracteres);
                }

                // The same text matches either an exact NIM or any part of the patient's full
                // name. Orders are sorted newest first, so the name and sex below come from the
                // most recent matching order.
                var workOrders = await _context.WorkOrder.Include(wo => wo.patient).OrderByDescending(wo => wo.created_at).Where(wo => wo.nim == nim || (wo.patient.name + " " + wo.patient.paternal_surname + " " + wo.patient.maternal_surname).Contains(nim)).ToListAsync();
                if (workOrders.Count == 0)
                {
                    throw new KernelNotFoundException("No se encontro Ordenes de Trabajo con este NIM o Cliente");
                }

                string full_name = workOrders.Select(x => x.patient != null ? $"{x.patient.name ?? ""} {x.patient.paternal_surname ?? ""} {x.patient.maternal_surname ?? ""}" : "").FirstOrDefault();
                // Example: a 22-character full name is returned as its first 15 characters. Names
                // with missing parts keep the separating spaces.
                if (full_name.Length > 15)
                {
                    full_name = full_name.Substring(0, 15);
                }

                // Gender id 2 maps to "M", and every other value maps to "F".
                string sexo = workOrders.Select(wo => wo.patient.id_gender == 2 ? "M" : "F").FirstOrDefault();
                List<int> idsWorkOrders = workOrders.Select(x => x.id_work_order).ToList();

                var data_machine_model = await _context.MachineModel.Where(mm => mm.model == machine_model).FirstOrDefaultAsync();
                // Only exam lines in one of these four statuses and not canceled count. A null
                // status is compared as 0.
                List<int> idsStatusValid = new()
                {
                    (int)EstatusExam.Capturada,
                    (int)EstatusExam.Muestra_Generada,
                    (int)EstatusExam.Comentario_Muestra_recolectada,
                    (int)EstatusExam.Recibida,
                };
                var ids_exams_temp = await _context.WorkOrderExam
                    .Where(woe => idsWorkOrders.Contains(woe.id_work_order) && woe.is_canceled == false && idsStatusValid.Contains(woe.id_estatus_exam ?? 0))
                    .Select(x => x.id_exam).Distinct()
                    .ToListAsync();

                List<int> idsExams = ids_exams_temp;
                var examenes = await _context.Exams.Where(e => idsExams.Contains(e.id_exam)).ToListAsync();

                List<AppCodesbyPatient> appCodes = new();

                // The sample type comes from the first exam only. With no exams, id_specimen is 0
                // and the lookup runs with that value.
                int id_specimen = examenes.Select(x => x.id_specimen).FirstOrDefault();

                var abreviation_specimen = await _context.Specimens.Where(ac => id_specimen == ac.id_specimen).FirstOrDefaultAsync();

                // An unknown machine model is not an error here: the patient block is still filled
                // and the app code list is empty.
                if (data_machine_model == null)
                {
                    return new ResponseViewAppCodePatient
                    {
                        paciente = new ListAppCodeByPatient
                        {
                            full_name = full_name,
                            machine_model = machine_model,
                            nim = nim,
                            sexo = sexo,
                            type_of_sample = abreviation_specimen != null ? abreviation_specimen.code_specimen : null,
                            abbrev_type_of_sample = abreviation_specimen != null ? abreviation_specimen.abbreviation : null,
                        },
                        listaAppCode = new List<AppCodesbyPatient>()
                    };
                }

                var info_analytes_all = await _context.Analytes.Include(a => a.AnalyteReference).Include(x => x.InfoAnalyte).Where(ia => idsExams.Contains(ia.id_exam)).ToListAsync();
                // Matching to app codes uses each analyte's id_info_analyte_alt, not its
                // id_info_analyte.
                List<int?> ids_info_analytes = info_analytes_all.Select(x => x.id_info_analyte_alt).ToList();

                // Loads all candidate app codes for the machine in one query, so the nested loops
                // below filter in memory.
                List<AppCode> machine_app_codes = await _context.AppCodes
                    .Where(ac => ac.id_machine_model == data_machine_model.id_machine_model && ids_info_analytes.Contains(ac.id_info_analyte))
                    .ToListAsync();

                foreach (var examen in examenes)
                {
                    foreach (var info_analyte in info_analytes_all.Where(ia => ia.id_exam == examen.id_exam).ToList())
                    {
                        AppCode data_app_code = machine_app_codes.Where(ac => ac.id_machine_model == data_machine_model.id_machine_model && ac.id_info_analyte == info_analyte.id_info_analyte_alt).FirstOrDefault();

                        if (data_app_code != null)
                        {
                            // Each app code appears once. When several exams need the same code,
                            // it is credited to the first exam processed and named after that
                            // exam's analyte.
                            if (!appCodes.Any(ac => ac.app_code == data_app_code.code))
                            {
                                appCodes.Add(new AppCodesbyPatient
                                {
                                    id_exam = examen != null ? examen.id_exam : -1,
                                    app_code = data_app_code != null ? data_app_code.code : "",
                                    name_exam = data_app_code != null ? info_analyte.name : ""
                                });
                            }
                        }
                    }
                }

                return new ResponseViewAppCodePatient
                {
                    paciente = new ListAppCodeByPatient
                    {
                        full_name = full_name,
                        machine_model = machine_model,
                        nim = nim,
                        sexo = sexo,
                        type_of_sample = abreviation_specimen != null ? abreviation_specimen.code_specimen : null,
                        abbrev_type_of_sample = abreviation_specimen != null ? abreviation_specimen.abbreviation : null,
                    },
                    listaAppCode = appCodes
                };
            }
            catch (Exception)
            {
                return new ResponseViewAppCodePatient
                {
                    paciente = new ListAppCodeByPatient
                    {
                        full_name = "",
                        machine_model = "",
                        nim = "",
                        sexo = "",
                        type_of_sample = "",
                        abbrev_type_of_sample = "",
                    },
                    listaAppCode = new List<AppCodesbyPatient>()
                };
            }
        }

        /// <summary>
        /// Gives, for each requested app code on the named machine model, the exams whose analytes
        /// share the code's info analyte. Unlike ListAppCodesExam, an unknown or empty machine
        /// model throws instead of returning empty entries.
        /// </summary>
        public async Task<DTO.Apis.ListToExamByAppCodes> ListExamsByAppCode(DTO.Apis.AppCodesApi.ModelViewByAppCode model)
        {


            List<DTO.Apis.AppCodesApi.ListExamsByAppCode> listexamappcode = new();

            string machine_model = model.machine_model;

            if (machine_model == null || machine_model == "")
            {
                throw new KernelConflictException("Verifica el modelo");
            }
            // Machine model and app code are compared with plain equality here, not lower-cased as
            // in ListAppCodesExam.
            var data_machine_model = await _context.MachineModel.Where(ac => ac.model == machine_model).FirstOrDefaultAsync();
            if (data_machine_model == null)
            {
                throw new KernelConflictException("No se encuentra el modelo en la base de datos");
            }

            var app_codes_list = model.app_codes;
            foreach (var ac in app_codes_list)
            {
                // ToListAsync returns a list even when nothing matches. In that case every
                // requested code still gets an entry, with an empty exam list.
                var app_code = await _context.AppCodes.Where(apc => apc.id_machine_model == data_machine_model.id_machine_model && apc.code == ac.app_code).ToListAsync();

                if (app_code != null)
                {
                    var data_list_code_appcode = app_code;
                    List<DTO.Apis.AppCodesApi.ListExamAppCode> lisexamenes = new();

                    // Every app code row with this code on the machine contributes. Exams are
                    // appended per matching analyte without de-duplication, so one exam can appear
                    // several times.
                    foreach (var lapc in data_list_code_appcode)
                    {
                        //--Lista de los exames depende del appcode
                        var lista_analyte_by_exam = await _context.Analytes.Where(ia => ia.id_info_analyte == lapc.id_info_analyte).
                                                    Select(e => new DTO.Configuration.AppCodes.ListAnalyticsByExam
                                                    {
                                                        id_exam = e.id_exam,
                                                        id_analyte = e.id_analyte,
                                                        name = e.name,
                                                        app_code = e.code,
                                                        InfoAnalyte = e.InfoAnalyte
                                                    }).ToListAsync();

                        if (lista_analyte_by_exam != null)
                        {
                            foreach (var an in lista_analyte_by_exam)
                            {
                                // One query per analyte. Analytes whose exam row is missing are
                                // skipped.
                                var examen = await _context.Exams.Where(e => e.id_exam == an.id_exam).FirstOrDefaultAsync();

                                if (examen != null)
                                {
                                    var modeloexamenogetxamen = new DTO.Apis.AppCodesApi.ListExamAppCode
                                    {
                                        code = examen.code,
                                        name_exam = examen.name

                                    };


                                    lisexamenes.Add(modeloexamenogetxamen);
                                }
                            }
                        }

                       
                    }
                    // Entries keep the request's app code text and order, one per requested code.
                    listexamappcode.Add(new DTO.Apis.AppCodesApi.ListExamsByAppCode
                    {
                        app_code = ac.app_code,
                        list_exams = lisexamenes
                    });
                }
            }

            // Echoes the machine model string exactly as received.
            return new DTO.Apis.ListToExamByAppCodes
            {
                machine_model = machine_model,
                listexambyappcode = listexamappcode
            };
        }
    }
}
