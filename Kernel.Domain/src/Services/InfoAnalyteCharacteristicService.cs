/*
 * Maintains the InfoAnalytes table, where one row type holds both analytes (is_analyte true) and
 * characteristics (is_analyte false), which share one case-insensitive code space. Create methods
 * reject a code already used by either kind. Update methods have two modes: with valid_updated
 * false they save nothing and only report whether the record is linked to an exam or an admission;
 * with valid_updated true they write the changes and copy name and code onto the linked Analytes
 * row. List methods project rows into InfoAnalyteCharacteristicView, filtered by the flag or
 * reached through an exam's methods, app codes or machine models.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.InfoAnalytes;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;


namespace Kernel.Domain.Services
{
    public class InfoAnalyteCharacteristicService : IInfoAnalyteCharacteristicService
    {
        /// <summary>
        /// Shared by every method; each write calls SaveChangesAsync on its own, and no explicit
        /// transaction is opened here.
        /// </summary>
        private readonly DbContextKernel _context;

        public InfoAnalyteCharacteristicService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task CreateAnalyte(CreateUpdateAnalyteViewModel model)
        {
            // Both sides are lowercased, so "GLU" conflicts with an existing "glu", including a
            // characteristic's code.
            var code = model.code.ToLower();

            if (await _context.InfoAnalytes.Where(x => x.code.ToLower() == code).AnyAsync())
                throw new KernelConflictException();

            // is_analyte is forced true so the row appears in ListAnalytes; app_code is left
            // unset.
            var analyte = new InfoAnalyte
            {
                name           = model.name,
                code           = model.code,
                is_interfaced  = model.is_interfaced,
                is_analyte     = true
            };

            _context.InfoAnalytes.Add(analyte);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Returns valid_action true when the analyte is already in use, so the caller can warn the
        /// user and then call again with valid_updated true to apply the change.
        /// </summary>
        public async Task<ResponseValidAnalyte> UpdateAnalyte(CreateUpdateAnalyteViewModel model, bool valid_updated = false)
        {
            var validacion = await _context.InfoAnalytes.Where(x => x.id_info_analyte == model.id_info_analyte).FirstOrDefaultAsync();
            if (validacion == null) throw new KernelConflictException("No existe el analito seleccionado");
            // The current row is excluded, so resubmitting the same code passes; only another row
            // with that code, in any letter case, raises a conflict.
            if (await _context.InfoAnalytes.Where(x => x.id_info_analyte != model.id_info_analyte && x.code.ToLower() == model.code.ToLower()).FirstOrDefaultAsync() != null)
                throw new KernelConflictException("El código ingresado, ya se encuentra en un analito");

            // Preview mode: every path in this branch returns before saving anything.
            if (!valid_updated)
            {
                // Only the first Analytes row linked to this info analyte is checked.
                var validUpdateAnalyte = await _context.Analytes.Where(x => x.id_info_analyte == model.id_info_analyte).FirstOrDefaultAsync();
                if (validUpdateAnalyte != null)
                {
                    // Admission use is checked first and takes precedence, so an analyte that is
                    // both on an exam and in a work order gets the admission message.
                    if (await _context.WorkOrderExamAnalyte.Where(x => x.id_analyte == validUpdateAnalyte.id_analyte).FirstOrDefaultAsync() != null)
                    {
                        return new ResponseValidAnalyte { valid_action = true, message = "El analito ya se encuentra en una admisión" };
                    }
                    return new ResponseValidAnalyte { valid_action = true, message = "El analito ya se encuentra asignado a un examen" };
                }

                // An empty message with valid_action false means the record is unused and the
                // caller may apply the update.
                return new ResponseValidAnalyte { valid_action = false, message = "" };
            }
            else
            {
                // Only name, code and the flag are written; the stored is_interfaced is kept and
                // model.is_interfaced is not applied.
                validacion.name = model.name;
                validacion.code = model.code;
                validacion.is_analyte = true;
                await _context.SaveChangesAsync();

                // The copy on the first linked Analytes row is updated after the info analyte has
                // been saved, so the two saves are separate.
                var valiAnalyte = await _context.Analytes.Where(x => x.id_info_analyte == model.id_info_analyte).FirstOrDefaultAsync();
                if (valiAnalyte != null)
                {
                    valiAnalyte.code = model.code;
                    valiAnalyte.name = model.name;
                    await _context.SaveChangesAsync();
                }
            }

            return new ResponseValidAnalyte { valid_action = false, message = "El analito se actualizo correctamente" };
        }

        public async Task<List<InfoAnalyteCharacteristicView>> ListAnalytes()
        {
            // The filter is applied to the projected flag, and EF Core translates it into the SQL
            // query.
            var lista = _context.InfoAnalytes.Select(x => new InfoAnalyteCharacteristicView
            {
                id_info_analyte = x.id_info_analyte,
                app_code = x.app_code,
                code = x.code,
                name = x.name,
                is_interfaced = x.is_interfaced,
                is_analyte = x.is_analyte
            }).Where(x => x.is_analyte == true);

            return await lista.ToListAsync();
        }

        public async Task CreateCharacteristic(CreateUpdateCharacteristicViewModel model)
        {
            var code = model.code.ToLower();

            if (await _context.InfoAnalytes.Where(x => x.code.ToLower() == code).AnyAsync())
                throw new KernelConflictException();

            // Characteristics are always stored with no app code and as not interfaced.
            var characteristic = new InfoAnalyte
            {
                name = model.name,
                code = model.code,
                app_code = null,
                is_interfaced = false,
                is_analyte = false
            };

            _context.InfoAnalytes.Add(characteristic);
            await _context.SaveChangesAsync();
        }

        public async Task<List<InfoAnalyteCharacteristicView>> ListCharacteristics()
        {
            var lista = _context.InfoAnalytes.Select(x => new InfoAnalyteCharacteristicView
            {
                id_info_analyte = x.id_info_analyte,
                app_code = x.app_code,
                code = x.code,
                name = x.name,
                is_interfaced = x.is_interfaced,
                is_analyte = x.is_analyte
            }).Where(x => x.is_analyte == false);

            return await lista.ToListAsync();
        }

        public async Task<ResponseValidAnalyte> UpdateCharacteristic(CreateUpdateCharacteristicViewModel model, bool valid_updated = false)
        {
            var validacion = await _context.InfoAnalytes.Where(x => x.id_info_analyte == model.id_info_analyte).FirstOrDefaultAsync();
            if (validacion == null) throw new KernelConflictException("NO EXISTE LA CARACTERÍSTICA SELECCIONADA");
            // This check covers analytes and characteristics alike, because both kinds share the
            // table.
            if (await _context.InfoAnalytes.Where(x => x.id_info_analyte != model.id_info_analyte && x.code.ToLower() == model.code.ToLower()).FirstOrDefaultAsync() != null)
                throw new KernelConflictException("El código ingresado ya se encuentra en un analito");

            if (!valid_updated)
            {
                var validUpdateCharacteristic = await _context.Analytes.Where(x => x.id_info_analyte == model.id_info_analyte).FirstOrDefaultAsync();
                if (validUpdateCharacteristic != null)
                {
                    if (await _context.WorkOrderExamAnalyte.Where(x => x.id_analyte == validUpdateCharacteristic.id_analyte).FirstOrDefaultAsync() != null)
                    {
                        return new ResponseValidAnalyte { valid_action = true, message = "La característica ya se encuentra en una admisión" };
                    }
                    return new ResponseValidAnalyte { valid_action = true, message = "La característica ya se encuentra asignada a un examen" };
                }

                return new ResponseValidAnalyte { valid_action = false, message = "" };
            }
            else
            {
                // Forcing is_analyte false and clearing app_code and is_interfaced turns any row
                // edited here into a characteristic, even one that was an analyte.
                validacion.name = model.name;
                validacion.code = model.code;
                validacion.app_code = null;
                validacion.is_interfaced = false;
                validacion.is_analyte = false;
                await _context.SaveChangesAsync();

                var valiCharacteristic = await _context.Analytes.Where(x => x.id_info_analyte == model.id_info_analyte).FirstOrDefaultAsync();
                if (valiCharacteristic != null)
                {
                    valiCharacteristic.code = model.code;
                    valiCharacteristic.name = model.name;
                    await _context.SaveChangesAsync();
                }
            }

            return new ResponseValidAnalyte { valid_action = false, message = "La catacteristica se actualizo correctamente" };
        }

        /// <summary>
        /// Resolves analytes through exam, exam methods, AppCodeMethods and app codes. If no exam
        /// has id_exam, exam is null and the next line throws.
        /// </summary>
        public async Task<List<InfoAnalyteCharacteristicView>> ListFromExamMethods(int id_exam)
        {
            var exam = await _context.Exams.Where(x => x.id_exam == id_exam).FirstOrDefaultAsync();
            var exam_methods = await _context.ExamMethods.Where(x => x.id_exam == exam.id_exam).Select(x => x.id_method).ToListAsync();
            var list_info_analytes = new List<InfoAnalyteCharacteristicView>();
            // The id list becomes an IN filter, so one query fetches every app code linked to any
            // of the exam's methods.
            var app_codes = await _context.AppCodeMethods.Where(x => exam_methods.Contains(x.id_method)).ToListAsync();

            foreach (var item in app_codes)
            {
                // One query per app code; its info analyte is returned only when is_analyte is not
                // false, so characteristics are skipped.
                var appCode = await _context.AppCodes.Where(x => x.id_app_code == item.id_app_code)
                    .Include(x => x.InfoAnalyte)
                    .Select(x => new InfoAnalyteCharacteristicView
                    {
                        id_info_analyte = x.InfoAnalyte.id_info_analyte,
                        app_code = x.InfoAnalyte.app_code,
                        code = x.InfoAnalyte.code,
                        name = x.InfoAnalyte.name,
                        is_interfaced = x.InfoAnalyte.is_interfaced,
                        is_analyte = x.InfoAnalyte.is_analyte
                    })
                    .Where(x => x.is_analyte != false)
                    .FirstOrDefaultAsync();

                // Deduplicates by id: if app codes 5 and 9 both point to info analyte 3, only the
                // first one found adds it.
                if (appCode != null && list_info_analytes.Find(x => x.id_info_analyte == appCode.id_info_analyte) == null)
                {
                    list_info_analytes.Add(appCode);
                };
            }

            return list_info_analytes;
        }

        /// <summary>
        /// Resolves info analytes through each exam method's first machine model and every app code
        /// defined for that model.
        /// </summary>
        public async Task<List<InfoAnalyteCharacteristicView>> ListFromExam(int id_exam)
        {
            var examMethods = await _context.ExamMethods.Where(x => x.id_exam == id_exam).ToListAsync();

            var lista_maquinas = new List<int>();

            // Only the first ExamMethodMachineModels row per exam method is used, so each method
            // contributes one machine model, or none when it has no machine link.
            foreach (var item in examMethods)
            {
                var method_machine_model = await _context.ExamMethodMachineModels.Where(x => x.id_exam_method == item.id_exam_method).FirstOrDefaultAsync();
                if (method_machine_model != null)
                {
                    lista_maquinas.Add(method_machine_model.id_machine_model);
                }
            }

            var lista_analitos = new List<InfoAnalyteCharacteristicView>();
            // No deduplication here: if two exam methods share machine model 4, the app codes of
            // model 4 are added twice.
            foreach (var item in lista_maquinas)
            {
                var sublista_anonimos = await _context.AppCodes.Where(x => x.id_machine_model == item).ToListAsync();
                var sublista = new List<InfoAnalyteCharacteristicView>();
                foreach (var appCode in sublista_anonimos)
                {
                    // No is_analyte filter, so characteristics are returned too; when no
                    // InfoAnalytes row matches, FirstOrDefaultAsync yields null and that null is
                    // added to the list.
                    var lista_analitos_validos = await _context.InfoAnalytes.Where(x => x.id_info_analyte == appCode.id_info_analyte).Select(x => new InfoAnalyteCharacteristicView
                    {
                        id_info_analyte = x.id_info_analyte,
                        app_code = x.app_code,
                        code = x.code,
                        name = x.name,
                        is_interfaced = x.is_interfaced,
                        is_analyte = x.is_analyte
                    }).FirstOrDefaultAsync();

                    sublista.Add(lista_analitos_validos);
                }
                lista_analitos.AddRange(sublista);
            }

            return lista_analitos;
        }

        /// <summary>
        /// A missing id raises KernelConflictException with no message; otherwise the row is
        /// removed and saved at once.
        /// </summary>
        public async Task Delete(int id_info_analyte)
        {
            var deleteValid = await _context.InfoAnalytes.Where(x => x.id_info_analyte == id_info_analyte).FirstOrDefaultAsync();

            if (deleteValid == null)
                throw new KernelConflictException();

            _context.InfoAnalytes.Remove(deleteValid);
            await _context.SaveChangesAsync();
        }
    }
}
