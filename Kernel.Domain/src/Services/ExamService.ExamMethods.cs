/*
 * Builds the list of methods offered for one exam, taking one of two routes chosen by the caller.
 * On the simple route it walks each analyte of the exam, finds the application codes tied to that
 * analyte's info record, and collects the methods linked to those codes together with the machine
 * model name and status. Otherwise it reads the methods stored against the exam itself. Both
 * routes project into MethodExam, so callers get one shape whatever the source.
 */
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.Helper;
using Kernel.Entities.Configuration;
using Kernel.Domain.DTO.Configuration.Exams;
using System;
using Kernel.Data;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Net.Mail;
using Kernel.Domain.Interfaces;
using Newtonsoft.Json;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        public async Task<List<MethodExam>> GetExamsAnalytesMethods(int id_exam, bool is_simple)
        {
            var methods = new List<MethodExam>();
            // True takes the analyte route; false reads the exam's own method rows.
            if (is_simple)
            {
                var analytes = await _context.Analytes.Where(x => x.id_exam == id_exam).ToListAsync();
                foreach (var _analyte in analytes)
                {
                    // Only the ids are fetched, so the next query can filter with Contains; an
                    // analyte with no app codes gives an empty list and adds no methods.
                    var list_app_codes = await _context.AppCodes
                               .Where(x => x.id_info_analyte == _analyte.id_info_analyte)
                               .Select(x => x.id_app_code).ToListAsync();
                    // Rows are kept when the machine model is active, or when the model name is
                    // null (shown as "--") and the status is false; for example, a method on an
                    // inactive named model is dropped.
                    var analytes_methods = await _context.AppCodeMethods
                            .Include(x => x.Method)
                            .Include(x => x.AppCode)
                            .ThenInclude(x => x.MachineModel)
                            .Where(x => list_app_codes.Contains(x.id_app_code))
                            .Select(x => new MethodExam
                            {
                                id_exam_method = x.id_app_code_method,
                                id_method = x.id_method,
                                name = x.Method.name,
                                code = x.Method.code,
                                name_machine = x.AppCode.MachineModel.model == null ? "--" : x.AppCode.MachineModel.model,
                                status_machine = x.AppCode.MachineModel == null ? false : x.AppCode.MachineModel.status,
                                is_active = x.is_active
                            })
                            .Where(x => x.status_machine == true || (x.name_machine == "--" && x.status_machine == false))
                            .ToListAsync();
                    // Results build up analyte by analyte, in the order the analytes were read,
                    // without removing repeats.
                    methods.AddRange(analytes_methods);
                }
            }
            else
            {
                // On this route name_machine is an empty string and status_machine is left at its
                // default.
                var exams_methods = await _context.ExamMethods
                    .Where(x => x.id_exam == id_exam)
                    .Select(x => new MethodExam
                        {
                            id_exam_method = x.id_exam_method,
                            id_method = (int)x.id_method,
                            name = x.name,
                            code = x.code,
                            name_machine = "",
                            is_active = x.is_active
                        })
                    .ToListAsync();
                methods.AddRange(exams_methods);
            }

            return methods;
        }
    }
}
