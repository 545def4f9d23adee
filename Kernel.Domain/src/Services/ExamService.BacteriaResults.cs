/*
 * Builds bacterium result captures for a work order exam result, and checks whether one of a
 * company's agreements covers an exam. The first method groups the stored analyte rows that carry
 * a bacterium by that bacterium and keeps the newest row of each group. It sorts that row's text
 * into a quantity word or a number, pairs it with the bacterium's entry from a JSON antibiogram
 * list, and adds validator details when the row has a validation date. The second method narrows
 * the company's agreements by the doctor's specialty, takes the first agreement that lists the
 * exam, and looks up the id of that exam and agreement pairing.
 */
using CodingSeb.ExpressionEvaluator;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.Interfaces;
using Kernel.Entities;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Micro;
using Kernel.Entities.Security;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Model = Kernel.Entities.Configuration;
using Microsoft.AspNetCore.Http;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Newtonsoft.Json;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Returns one capture per distinct bacterium id, because rows with a null id_mic_bacterium
        /// are filtered out in the query. With no such rows the returned list is empty.
        /// </summary>
        public async Task<List<BacteriumCapture>> GetWorkOrderExamResultAsync(int id_work_order_exam_result, string antibiogram)
        {
            var analytes = await _context.WorkOrderExamAnalyte.Where(x => x.id_work_order_exam_result == id_work_order_exam_result && x.id_mic_bacterium != null).ToListAsync();

            AntibiogramModel antibiogramCapture = new AntibiogramModel();

            List<BacteriumCapture> bacteriumCaptures = new List<BacteriumCapture>();

            List<AntibiogramModel> antibiograms = new List<AntibiogramModel>();

            // A null or empty antibiogram leaves the list empty, so every capture gets "" as its
            // antibiogram. Text that is not valid JSON makes DeserializeObject throw.
            if (antibiogram != "" && antibiogram != null)
            {
                antibiograms = JsonConvert.DeserializeObject<List<AntibiogramModel>>(antibiogram);
            }

            // Only text equal to one of these exact strings counts as a descriptive quantity. Any
            // other text goes to cantidad_numero, including null. For example, "Abundante
            // cantidad" fills cantidad_texto, while "100000" fills cantidad_numero.
            string[] textbacteriums = { "Escasa cantidad", "Regular cantidad", "Abundante cantidad" };

            var analytesGroup = analytes.GroupBy(x => x.id_mic_bacterium).ToList();

            foreach (var item in analytesGroup)
            {
                // The highest analyte id stands for the latest result of the bacterium. Each group
                // from GroupBy has at least one row, so _last is set.
                var _last = item.OrderByDescending(x => x.id_work_order_exam_analyte).FirstOrDefault();

                var _bacterium = await _context.Bacteriums.FindAsync(_last.id_mic_bacterium);
                string cantidad_numero = "";
                string cantidad_texto = "";

                // If several antibiogram entries share this bacterium id, only the first one in
                // list order is used.
                var antibiogramBacterium = antibiograms.Where(x => x.id_mic_bacterium == _last.id_mic_bacterium).FirstOrDefault();

                var is_has_value_bacteriums = textbacteriums.Where(x => x == _last.text).FirstOrDefault();

                if (is_has_value_bacteriums == null)
                {
                    cantidad_numero = _last.text;
                }
                else
                {
                    cantidad_texto = _last.text;
                }


                // The antibiogram property holds this bacterium's parsed entry, serialized again,
                // or "" when the input has none for it.
                BacteriumCapture bacteriumCapture = new BacteriumCapture
                {
                    id_mic_bacterium = _bacterium.id_mic_bacterium,
                    id_bacterium = _bacterium.id_mic_bacterium,
                    name_bacterium = _bacterium.bacterium,
                    gram = _bacterium.gram,
                    id_mic_morphology = _bacterium.id_mic_morphology.Value,
                    cantidad_texto = cantidad_texto,
                    cantidad_numero = cantidad_numero,
                    id_mic_identification_test = _last.id_mic_identification_test ?? null,

                    antibiogram = antibiogramBacterium != null ? JsonConvert.SerializeObject(antibiogramBacterium) : "",
                    capture = new ExamAnalyteCapture()
                    {
                        id_user = _last.id_user,
                        id_exam_method = null,
                        is_interface = false,
                        comments = ""
                    },
                    isCaptured = true
                };

                // Only rows with a validation date are marked as validated. The user is found
                // through the row's own id_user, so the user who saved the row is the one
                // reported. The date is turned into a string with the current culture's format.
                if (_last.date_validation != null)
                {
                    var user = await _context.Users.Where(x => x.id_user == _last.id_user).FirstOrDefaultAsync();


                    UserCapture userCapture = new UserCapture
                    {
                        id_work_order_exam_analyte = _last.id_work_order_exam_analyte,
                        username = user.username,
                        full_name = user.name + " " + user.paternal_surname + " " + user.maternal_surname,
                        date_capture = _last.date_validation.ToString(),
                        result_capture = _last.text
                    };



                    bacteriumCapture.isValidate = true;
                    bacteriumCapture.userValidate = userCapture;
                }

                bacteriumCaptures.Add(bacteriumCapture);
            }
            return bacteriumCaptures;
        }
        /// <summary>
        /// is_agreement is true only when some agreement of the company, after the doctor filter,
        /// has an ExamByAgreement row for id_exam.
        /// </summary>
        public async Task<ValidateAgreement> GetExistAgreement(int id_company, int id_doctor, int id_exam)
        {
            int? id_agreement = null;
            var agreements = await _context.Agreements.Where(x => x.id_company == id_company).ToListAsync();
            // Specialty filtering runs only for doctor ids above 1. With ids 0 or 1, all of the
            // company's agreements stay in the list.
            if (id_doctor >1)
            {
                int id_medical_group = 51;
                var medical_groups = await _context.DoctorSpecialty.Where(x => x.id_doctor == id_doctor).ToListAsync();
                var medical_groups_doctor = medical_groups.GroupBy(x => x.id_specialty).ToList();
                // The agreements are narrowed by the specialty of the doctor's first grouped
                // specialty row. With no specialty rows, the earlier 51 is kept.
                if (medical_groups_doctor.Count > 0)
                    id_medical_group= medical_groups_doctor[0].Key;
                agreements = agreements.Where(x => x.medical_group == id_medical_group).ToList();
            }

            // With id_company 0, no search is made, so the result is always false.
            if (id_company != 0)
            {

                var count_register = agreements.Count();
                if (count_register != 0)
                {
                    var exams = await _context.ExamByAgreement.Where(x => x.id_exam == id_exam).ToListAsync();
                    // The agreements come from a query with no ordering, so the first one found to
                    // list the exam is taken.
                    foreach (var item in agreements)
                    {
                        var exist_exam = exams.Where(x => x.id_agreement == item.id_agreement).FirstOrDefault();
                        if (exist_exam != null)
                        {
                            id_agreement = item.id_agreement;
                            break;
                        }
                    }
                }
            }

            ValidateAgreement validateAgreement = new ValidateAgreement();
            if (id_agreement != null)
            {
                validateAgreement.is_agreement = true;
                // This repeats the lookup to fetch the pairing id. If several rows match the exam
                // and agreement, the first one returned is used.
                validateAgreement.id_agreement_exam = await _context.ExamByAgreement.Where(x => x.id_exam == id_exam && x.id_agreement == id_agreement).Select(x => x.id_exam_agreement).FirstOrDefaultAsync();
            }
            else
            {
                // id_agreement_exam keeps its default value on this path.
                validateAgreement.is_agreement = false;
            }
            return validateAgreement;
        }
    }
}
