/*
 * Validates work-order results and bulk-loads exam configuration. ValidateExam stamps a validation
 * date and user on the newest analyte row for each key of one exam, saves, and then calls the
 * logging helpers. ValidateProfile runs the same stamping for every exam of a work-order profile,
 * saving once per exam. UploadFile reads a CSV row by row, finding or creating a section, then an
 * exam, then a price, saving after each insert so the generated ids are ready for the next step.
 * The indication methods add or remove exam-indication links one row at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Kernel.Data;
using Kernel.Domain.Interfaces;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Entities.Configuration;
using Kernel.Domain.Exceptions;

using Microsoft.EntityFrameworkCore;
using Kernel.Domain.DTO.Configuration.ResultCapture;

using System.Data;
using System.Data.SqlClient;

using Kernel.Domain.DTO.Configuration.WorkOrder;
using System.Linq.Expressions;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {   
        /// <summary>
        /// releaseExam.id_exam and releaseExam.id_work_order_exam together pick the result row
        /// whose analyte rows are stamped.
        /// </summary>
        public async Task ValidateExam(ReleaseExam releaseExam, int id_user)
        {
            // This value never changes in this method, so every UpdateLogs call here gets 4.
            int id_status_exam = 4;
            var work_order_exam_result =  await _context.WorkOrderExamResult.Where(x => x.id_exam == releaseExam.id_exam && x.id_work_order_exam == releaseExam.id_work_order_exam).FirstOrDefaultAsync();
            // The work-order exam is read through the result row's id, and its curves,
            // id_work_order and id_exam_method drive the rest of the method.
            var work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == work_order_exam_result.id_work_order_exam).FirstOrDefaultAsync();
            // Rows come newest first, so the deduplication below keeps and stamps the highest id
            // for each key and leaves older rows unchanged.
            var work_order_result_exams = await _context.WorkOrderExamAnalyte.Where(x => work_order_exam_result.id_work_order_exam_result == x.id_work_order_exam_result).OrderByDescending(x => x.id_work_order_exam_analyte).ToListAsync();

            // listado holds the rows already stamped and is the seen set for deduplication,
            // checked by a linear scan per row.
            var listado = new List<WorkOrderExamAnalyte>();
            // One timestamp is read once, so every row stamped by this call carries the same
            // validation date.
            var fecha = DateTime.Now;
            var id_user_validation = id_user;
            // Without curves an analyte appears once, so the key is the analyte alone; with curves
            // each sampling point is kept apart by also keying on number_sampling.
            if (work_order_exam.curves == null)
            {
                foreach (var item in work_order_result_exams)
                {
                    // For example, rows with ids 12 and 10 for analyte 5 give id 12 a stamp, while
                    // id 10 is skipped and keeps its old validation fields.
                    if (listado.Where(x => x.id_analyte == item.id_analyte).FirstOrDefault() == null)
                    {
                        item.date_validation = fecha;
                        item.id_user_validation = id_user_validation;
                        listado.Add(item);
                    } 
                }

                // Logged once per exam here, but inside the loop in the curves branch, so a curve
                // exam writes one log entry per analyte row, duplicates included.
                await UpdateLogs(id_status_exam, work_order_exam.id_work_order_exam, work_order_exam.id_work_order, id_user, work_order_exam.id_exam, "N/A", work_order_exam.id_exam_method, 0, 0);
            } 
            else
            {
                foreach (var item in work_order_result_exams)
                {
                    // For example, analyte 5 rows with ids 9, 8 and 7 at samplings 1, 2 and 1 give
                    // stamps to 9 and 8, and 7 is skipped.
                    if (listado.Where(x => x.id_analyte == item.id_analyte && x.number_sampling == item.number_sampling).FirstOrDefault() == null)
                    {
                        item.date_validation = fecha;
                        item.id_user_validation = id_user_validation;
                        listado.Add(item);
                    } 

                    await UpdateLogs(id_status_exam, work_order_exam.id_work_order_exam, work_order_exam.id_work_order, id_user, work_order_exam.id_exam, "N/A", work_order_exam.id_exam_method, 0, 0);
                }
            }
            
            // The stamps were set on tracked entities, so this single save writes all of them
            // before the work-order log call.
            await _context.SaveChangesAsync();

            // The work-order log is written with a literal 4 and runs only after the analyte
            // changes have been saved.
            await updatelogsworkorder(4, work_order_exam.id_work_order, id_user);
        }

        /// <summary>
        /// Here releaseExam.id_exam holds a profile id and releaseExam.id_work_order_exam holds a
        /// work-order profile id.
        /// </summary>
        public async Task ValidateProfile(ReleaseExam releaseExam, int id_user)
        {
            int id_status_exam = 4;
            
            var work_order_profile = await _context.WorkOrderProfile.Where(x => x.id_profile == releaseExam.id_exam && x.id_work_order_profile == releaseExam.id_work_order_exam).FirstOrDefaultAsync();
            
            // Both the profile id and the work order id must match, so only this work order's
            // exams for the profile are validated.
            var work_order_exams = await _context.WorkOrderExam.Where(x => x.id_work_order_profile == work_order_profile.id_work_order_profile && x.id_work_order == work_order_profile.id_work_order).ToListAsync();

            
            foreach (var woe in work_order_exams)
            {
                // Resetting here limits a status drop to the exam where the duplicate was found.
                id_status_exam = 4;
                var work_order_exam_result =  await _context.WorkOrderExamResult.Where(x => x.id_exam == woe.id_exam && x.id_work_order_exam == woe.id_work_order_exam).FirstOrDefaultAsync();

                // This re-reads the work-order exam through its result row, so it is the row
                // matched by woe.
                var work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == work_order_exam_result.id_work_order_exam).FirstOrDefaultAsync();

                var listado = new List<WorkOrderExamAnalyte>();

                var work_order_result_exams = await _context.WorkOrderExamAnalyte.Where(x => work_order_exam_result.id_work_order_exam_result == x.id_work_order_exam_result).OrderByDescending(x => x.id_work_order_exam_analyte).ToListAsync();

                var fecha = DateTime.Now;
                var id_user_validation = id_user;
                // Unlike ValidateExam, the non-curve branch here also logs once per analyte row.
                if (work_order_exam.curves == null)
                {
                    foreach (var item in work_order_result_exams)
                    {
                        if (listado.Where(x => x.id_analyte == item.id_analyte).FirstOrDefault() == null)
                        {
                            item.date_validation = fecha;
                            item.id_user_validation = id_user_validation;
                            listado.Add(item);
                        }

                        // Status stays 4 in this branch even for rows skipped as duplicates.
                        await UpdateLogs(id_status_exam, work_order_exam.id_work_order_exam, work_order_exam.id_work_order, id_user, work_order_exam.id_exam, "N/A", work_order_exam.id_exam_method, 0, 0);
                    }
                } 
                else
                {
                    foreach (var item in work_order_result_exams)
                    {
                        if (listado.Where(x => x.id_analyte == item.id_analyte && x.number_sampling == item.number_sampling).FirstOrDefault() == null)
                        {
                            item.date_validation = fecha;
                            item.id_user_validation = id_user_validation;
                            listado.Add(item);
                        } 
                        else
                        {
                            // A duplicate analyte and sampling pair drops the status to 3.
                            // id_status_exam is reset only at the start of each exam, so every
                            // later log for this exam also uses 3.
                            id_status_exam = 3;
                        }

                        await UpdateLogs(id_status_exam, work_order_exam.id_work_order_exam, work_order_exam.id_work_order, id_user, work_order_exam.id_exam, "N/A", work_order_exam.id_exam_method, 0, 0);
                    }
                }

                // Saving per exam means exams handled before a later failure stay validated in the
                // database.
                await _context.SaveChangesAsync();
            }

            // The work-order log is written once, after every exam of the profile has been
            // processed.
            await updatelogsworkorder(4, work_order_profile.id_work_order, id_user);

        }
        
        /// <summary>
        /// Only names ending in ".csv", case-sensitive, are read, and other files return without
        /// error. Fields are split on bare commas with no quoting, so a value holding a comma
        /// shifts every later column; a row needs at least eight fields.
        /// </summary>
        public async Task UploadFile(UploadCsv model)
        {    
            if (model.csvFile.FileName.EndsWith(".csv"))
            {
                using (var sreader = new StreamReader(model.csvFile.OpenReadStream()))
                {
                    // The first line is taken as a header and never processed as data.
                    var headers = sreader.ReadLine().Split(',');

                    int contador = 1;  
                            
                    while (!sreader.EndOfStream)
                    {

                        var rows = sreader.ReadLine().Split(',');

                        string code = rows[0];
                        string abbreviation = rows[1];
                        string nameExam = rows[2];

                        // Any value other than LOCAL, in any case, marks the exam as referenced,
                        // and that includes an empty cell.
                        bool isReferenced = rows[3].ToUpper() == "LOCAL" ? false : true;

                        string price = rows[4];
                        // Section names are upper-cased, so a newly created section is stored in
                        // capitals.
                        string section = rows[5].ToUpper();
                        var average_response_days = rows[6];
                        string type_test = rows[7];

                        int id_exam = 0;
                        int id_section = 0;

                        // A blank section leaves id_section at 0, and that 0 is what a new exam on
                        // this row receives.
                        if (section != "")
                        {
                            // The name match ignores case on both sides.
                            var validSection = await _context.Sections.Where(x => x.name.ToLower() == section.ToLower()).FirstOrDefaultAsync();
                            var listado = await _context.Sections.ToListAsync();

                            if (validSection != null)
                            {
                                id_section = validSection.id_section;
                            }
                            else
                            {
                                try
                                {
                                    // The abbreviation is the first three characters at most, so
                                    // HEMATOLOGY gives HEM and a two-letter section keeps both
                                    // letters.
                                    var newSection = new Section
                                    {
                                        name = section,
                                        abbreviation = section.Substring(0, Math.Min(3, section.Length))
                                    };

                                    _context.Sections.Add(newSection);
                                    // Saving at once gives newSection its id and lets a later row
                                    // with the same section find it instead of creating it again.
                                    await _context.SaveChangesAsync();

                                    id_section = newSection.id_section;
                                }
                                catch (Exception ex)
                                {
                                    // Earlier rows were already saved one by one, so a failure
                                    // here leaves them in place and aborts the rest of the file.
                                    throw new KernelConflictException(ex.Message);
                                }
                            }
                        }

                        // A blank exam name skips lookup and creation, so id_exam stays 0 and the
                        // price step below is skipped too.
                        if (nameExam != "")
                        {
                            // The existing-exam match uses the code alone, ignoring case, and only
                            // is_simple is updated; name and abbreviation are left as stored.
                            var validExam = await _context.Exams.Where(x => x.code.ToLower() == code.ToLower()).FirstOrDefaultAsync();

                            if (validExam != null)
                            {
                                id_exam = validExam.id_exam;
                                // Only the exact lowercase text complejo marks a complex exam, so
                                // Complejo or COMPLEJO is stored as simple.
                                validExam.is_simple = type_test == "complejo" ? false : true;
                                await _context.SaveChangesAsync();

                                // A type 1 import updates an existing exam's rate-1 price when
                                // that exam has one. decimal.Parse uses the server culture, so
                                // "12.50" parses differently under a comma-decimal culture.
                                var preciosValidacion = await _context.Price.Where(x => x.id_exam == validExam.id_exam && x.id_rate == 1).FirstOrDefaultAsync();
                                if (model.type == 1 && preciosValidacion != null)
                                {
                                    // An empty price cell becomes 0 rather than leaving the stored
                                    // price unchanged.
                                    preciosValidacion.price = price != "" ? decimal.Parse(price) : 0;
                                }
                                await _context.SaveChangesAsync();

                                Console.WriteLine(contador.ToString() + " el examen existe -> [ " + validExam.code + " ] " + validExam.name + " de tipo -> " + (validExam.is_simple == true ? "Simple" : "Complejo" )  + " el nuevo es -> " + type_test);

                            }
                            else
                            {
                                Console.WriteLine(contador.ToString() + " nuevo examen -> [ " + code + " ] " + nameExam + " de tipo ->  el nuevo es -> " + type_test);
                                try
                                {
                                    // New exams get fixed specimen and provenance ids and start as
                                    // not individually sold, not critical and not complete.
                                    var exam = new Exam
                                    {
                                        id_section = id_section,
                                        id_subsection = null,
                                        id_specimen = 3,
                                        id_external_laboratory = null,
                                        id_specimen_provenance = 1,

                                        code = code,
                                        alias = code,
                                        name = nameExam,
                                        abbreviation = abbreviation,
                                        
                                        individual_sale = false,
                                        is_referenced = isReferenced,
                                        is_critic = false,
                                        is_simple = type_test == "complejo" ? false : true,
                                        is_complete = false
                                    };

                                    _context.Exams.Add(exam);
                                    await _context.SaveChangesAsync();

                                    id_exam = exam.id_exam;
                                }
                                catch (Exception ex)
                                {
                                    throw new KernelConflictException(ex.Message);
                                }
                            }
                        }
                    
                        // id_exam is nonzero only when this row found or created an exam.
                        if (id_exam != 0)
                        {
                            // The import type selects the rate: type 1 writes rate 1, type 2
                            // writes rate 2, and any other type adds no price.
                            if (model.type == 1)
                            {
                                // The rate-1 insert runs only when no rate-1 price exists, because
                                // an existing one was already updated in the exam branch.
                                var validPrice = await _context.Price.Where(x => x.id_exam == id_exam && x.id_rate == 1).FirstOrDefaultAsync();

                                if (validPrice == null)
                                {
                                    try
                                    {
                                        var precioValidacion = new Price
                                        {
                                            id_rate = 1,
                                            id_profile = null,
                                            id_exam = id_exam,
                                            price = price != "" ? decimal.Parse(price) : 0,
                                            from = DateTime.Now,
                                            to = null
                                        };

                                        _context.Price.Add(precioValidacion);
                                        await _context.SaveChangesAsync();

                                        // A zero production cost is added only together with a new
                                        // rate-1 price, so exams imported as type 2 get none here.
                                        var examProductionCost = new ExamProductionCost
                                        {
                                            id_exam = id_exam,
                                            cost = 0,
                                            from = DateTime.Now,
                                            to = null
                                        };

                                        _context.ExamProductionCosts.Add(examProductionCost);
                                        await _context.SaveChangesAsync();
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new KernelConflictException(ex.Message);
                                    }
                                }
                            }
                            else if (model.type == 2)
                            {
                                // An existing rate-2 price is never updated by the import, so
                                // re-importing a type 2 file keeps the old price.
                                var validPrice = await _context.Price.Where(x => x.id_exam == id_exam && x.id_rate == 2).FirstOrDefaultAsync();

                                if (validPrice == null)
                                {
                                    try
                                    {
                                        var precioTerceros = new Price
                                        {
                                            id_rate = 2,
                                            id_profile = null,
                                            id_exam = id_exam,
                                            price = price != "" ? decimal.Parse(price) : 0,
                                            from = DateTime.Now,
                                            to = null
                                        };

                                        _context.Price.Add(precioTerceros);
                                        await _context.SaveChangesAsync();
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new KernelConflictException(ex.Message);
                                    }
                                }
                            }

                        }
                    }               
                }
            }     
        }

        /// <summary>
        /// The link must match both the exam and the indication, or KernelNotFoundException is
        /// thrown and nothing is removed.
        /// </summary>
        public async Task DeleteIndicationByExam(int id_exam, int id_exam_indication)
        {
            var examIndicationDb = await _context.ExamsIndications.Where(x => x.id_exam == id_exam && x.id_exam_indication == id_exam_indication).FirstOrDefaultAsync();
            if (examIndicationDb == null)
            {
                throw new KernelNotFoundException();
            }

            _context.ExamsIndications.Remove(examIndicationDb);
            await _context.SaveChangesAsync();
        }


        /// <summary>
        /// Makes the exam's stored indications equal model.ListIndications by adding missing links
        /// and then removing unlisted ones. An empty list changes nothing, so it cannot clear all
        /// indications.
        /// </summary>
        public async Task CreateOrUpdateExamIndications(CreateIndicationExamViewModel model)
        {
            if (model.ListIndications.Count > 0)
            {
                foreach (var indication in model.ListIndications)
                {
                    // Each listed indication is checked separately, so a pair already stored is
                    // not added twice.
                    var indicationByExam = await _context.ExamsIndications.Where(x => x.id_exam == model.id_exam).Where(x => x.id_exam_indication == indication.id_exam_indication).FirstOrDefaultAsync();
                    if (indicationByExam == null)
                    {
                        _context.ExamsIndications.Add(new ExamsIndications
                        {
                            id_exam = model.id_exam,
                            id_exam_indication = indication.id_exam_indication
                        });

                        // Each new link is saved as soon as it is added, so later checks in this
                        // loop see it.
                        await _context.SaveChangesAsync();
                    }
                }
                // Reloading after the inserts means the links just added are included and compared
                // against the list.
                var lists = await _context.ExamsIndications.Where(x => x.id_exam == model.id_exam).ToListAsync();

                foreach (var examIndication in lists)
                {
                    // A stored link is removed when no listed indication has its id, and each
                    // removal is saved on its own.
                    if (model.ListIndications.Where(x => Convert.ToInt32(x.id_exam_indication) == examIndication.id_exam_indication).FirstOrDefault() == null)
                    {
                        _context.ExamsIndications.Remove(examIndication);
                        await _context.SaveChangesAsync();
                    }
                }
            }


        }

    }
}
