/*
 * Manages the catalogue of exam indications and their links to exams through DbContextKernel.
 * Create, Update, Delete and the lookups work on single indications and throw
 * KernelNotFoundException or KernelConflictException when a row is missing or a name is taken.
 * MassiveUpdtae takes an uploaded CSV of exam code and indication pairs and saves it under
 * Storage/Temp. It creates any indication names not yet stored, then replaces each matched exam's
 * indication links with those in the file, all inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.ExamIndications;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class ExamIndicationService : IExamIndicationService
    {
        private readonly DbContextKernel _context;

        public ExamIndicationService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// Stores the indication text upper-cased. It does not check for an existing indication
        /// with the same name.
        /// </summary>
        public async Task Create(Kernel.Domain.DTO.Configuration.ExamIndications.CreateViewModel model)
        {
            try
            {
                ExamIndication examen = new ExamIndication()
                {
                    indication = model.indication.ToUpper(),
                };
                _context.ExamIndication.Add(examen);
                await _context.SaveChangesAsync();
            }
            catch (Exception error)
            {
                throw error;
            }
        }

        /// <summary>
        /// Removes the indication row outright and throws KernelNotFoundException when the id is
        /// unknown.
        /// </summary>
        public async Task Delete(int id_exam_indication)
        {
            ExamIndication indication = await _context.ExamIndication.Where(i => i.id_exam_indication == id_exam_indication).FirstOrDefaultAsync();
            if (indication == null) throw new KernelNotFoundException();
            _context.ExamIndication.Remove(indication);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Returns the stored text upper-cased and throws KernelNotFoundException for an unknown
        /// id.
        /// </summary>
        public async Task<FindById> FindIndication(int id_exam_indication)
        {
            ExamIndication indication = await _context.ExamIndication.Where(x => x.id_exam_indication == id_exam_indication).FirstOrDefaultAsync();
            if (indication == null) throw new KernelNotFoundException();
            return new FindById()
            {
                id_exam_indication = indication.id_exam_indication,
                indication = indication.indication.ToUpper()
            };
        }

        public async Task<List<ExamIndicationViewModel>> ListExamIndications()
        {
            // Sorts by the stored text, then upper-cases it for display.
            return await _context.ExamIndication.OrderBy(i => i.indication).Select(i => new ExamIndicationViewModel()
            {
                id_exam_indication = i.id_exam_indication,
                indication = i.indication.ToUpper(),
            }).ToListAsync();
        }

        /// <summary>
        /// Upper-cases the query before the containment test. Each match's id is returned as a
        /// string in id_component, for use by search components.
        /// </summary>
        public async Task<List<SearchIndicationsViewModel>> ListIndications(string query)
        {
            return await _context.ExamIndication.Where(x => x.indication.Contains(query.ToUpper())).Select(x => new SearchIndicationsViewModel()
            {
                id_component = x.id_exam_indication.ToString(),
                component = x.indication.ToUpper()
            }).ToListAsync();
        }

        public async Task Update(Kernel.Domain.DTO.Configuration.ExamIndications.UpdateViewModel model)
        {
            ExamIndication indication = await _context.ExamIndication.Where(i => i.id_exam_indication == model.id_exam_indication).FirstOrDefaultAsync();
            // Compares the upper-cased stored text with the upper-cased incoming text. A match on
            // the same id is allowed, so saving an indication under its own name does not
            // conflict.
            string upperIndication = model.indication.ToUpper();
            ExamIndication indicationValidator = await _context.ExamIndication.Where(i => i.indication.ToUpper() == upperIndication).FirstOrDefaultAsync();

            // The name conflict is checked before existence, so an unknown id whose name is
            // already taken gets KernelConflictException, not KernelNotFoundException.
            if (indicationValidator != null && indicationValidator.id_exam_indication != model.id_exam_indication) throw new KernelConflictException();
            if (indication == null) throw new KernelNotFoundException();

            // Saves the text as sent, without upper-casing it as Create does.
            indication.indication = model.indication;
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// If file is null or empty, NewFileRoad stays null and KernelNotFoundException is thrown
        /// before any reading.
        /// </summary>
        public async Task MassiveUpdtae(IFormFile file)
        {
            string NewFileRoad = null;
            if (file != null && file.Length > 0)
            {
                // The extension is the text after the last dot. For example, "Lista.Final.CSV"
                // lower-cases and splits to ["lista","final","csv"] and is accepted. "datos"
                // splits to a single part and is rejected.
                string[] fileSplit = file.FileName.ToLower().Split(".");
                if (fileSplit.Length < 2) throw new KernelConflictException();
                string extension = fileSplit[fileSplit.Length - 1].ToLower();
                if (extension != "csv") throw new KernelConflictException();
                // The name gets the current local time in milliseconds (Ticks divided by
                // TicksPerMillisecond) so that repeated uploads get distinct file names.
                NewFileRoad = "MassiveUpdates" + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond).ToString() + ".csv";
                using (System.IO.FileStream stream = new System.IO.FileStream(Path.Combine("Storage", "Temp", NewFileRoad), FileMode.Create))
                {
                    file.CopyTo(stream);
                    stream.Flush();
                    stream.Close();
                }
            }
            if (NewFileRoad == null) throw new KernelNotFoundException();
            using (var reader = new StreamReader(Path.Combine("Storage", "Temp", NewFileRoad)))
            {
                using (var csv = new CsvHelper.CsvReader(reader, CultureInfo.InvariantCulture, false))
                {
                    // The whole file is read into memory before the transaction begins. Rows map
                    // by header name to CodigoExamen and Indicacion.
                    var records = csv.GetRecords<MassiveUpdateRow>().ToList();
                    // All later writes share this transaction, so the SaveChanges calls inside the
                    // loops can be undone together by the rollback below.
                    using var transaction = _context.Database.BeginTransaction();
                    try
                    {
                        // Names are upper-cased and de-duplicated, so "Ayuno" and "AYUNO" resolve
                        // to one indication.
                        var indicationNames = records.Select(x => x.Indicacion.ToUpper()).Distinct().ToList();

                        var indicationIds = new List<Tuple<string,int>>();

                        // Builds a name-to-id list. Missing names are inserted with their
                        // upper-cased text, and existing ones are matched case-insensitively.
                        foreach (var indicationName in indicationNames)
                        {
                            var existingIndication = await _context.ExamIndication
                                .Where(ei => ei.indication.ToUpper() == indicationName)
                                .FirstOrDefaultAsync();

                            if (existingIndication == null)
                            {
                                var newIndication = new ExamIndication { indication = indicationName };
                                _context.ExamIndication.Add(newIndication);
                                // Saving here assigns the new row's id, which is recorded in the
                                // tuple on the next line.
                                _context.SaveChanges();
                                indicationIds.Add(new Tuple<string, int>(indicationName, newIndication.id_exam_indication));
                            }
                            else
                            {
                                indicationIds.Add(new Tuple<string, int>(indicationName, existingIndication.id_exam_indication));
                            }
                        }

                        // Groups rows by exam code exactly as written. Indication names keep their
                        // original case here and are upper-cased again at lookup time.
                        var exams = records.GroupBy(r => r.CodigoExamen).Select(g => new ExamIndications()
                        {
                            CodigoExam = g.Key,
                            Indicaciones = g.Select(x => x.Indicacion).Distinct().ToList()
                            
                        }).ToList();
                        
                        foreach (var exa in exams)
                        {
                            // The exam code is matched case-insensitively. Codes with no matching
                            // exam are skipped without error.
                            Exam exam = await _context.Exams.Where(e => e.code.ToUpper() == exa.CodigoExam.ToUpper()).FirstOrDefaultAsync();
                            if (exam != null)
                            {
                                // Every existing link of the exam is removed first, so after the
                                // update the exam has only the indications listed in the file.
                                foreach (ExamsIndications item in await _context.ExamsIndications.Where(ei => ei.id_exam == exam.id_exam).ToListAsync())
                                {
                                    _context.ExamsIndications.Remove(item);
                                } 
                                _context.SaveChanges();
                                
                                foreach (var i in exa.Indicaciones)
                                {
                                    // FirstOrDefault gives 0 when no tuple matches, which the
                                    // check below treats as "no id".
                                    var indicationId = indicationIds.Where(x => x.Item1 == i.ToUpper()).Select(x => x.Item2).FirstOrDefault();
                                    
                                    if (indicationId > 0)
                                    {
                                        _context.ExamsIndications.Add(new ExamsIndications()
                                        {
                                            id_exam = exam.id_exam,
                                            id_exam_indication = indicationId
                                        });
                                        _context.SaveChanges();
                                    }
                                }
                                
                            }
                        }

                        // Commits only after every exam has been processed. Any exception rolls
                        // back all new indications and link changes and is rethrown.
                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One CSV row: an exam code and one indication name. An exam with several indications appears
    /// on several rows.
    /// </summary>
    internal class MassiveUpdateRow
    {
        [Required]
        public string CodigoExamen { get; set; }
        [Required]
        public string Indicacion { get; set; }
        
    }
    
    /// <summary>
    /// An exam code with the distinct indication names gathered for it from the CSV rows.
    /// </summary>
    internal class ExamIndications
    {
        [Required]
        public string CodigoExam { get; set; }
        [Required]
        public List<string> Indicaciones { get; set; }
    }
}
