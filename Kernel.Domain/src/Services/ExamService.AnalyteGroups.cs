/*
 * Deletes analytes, finds or creates analyte groups, and reads analyte groups, analyte types and
 * numeric custom values as view models, all through the shared `_context`. Each method queries the
 * context on its own, and the methods do not call each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public partial class ExamService : Interfaces.IExamService
    {
        /// <summary>
        /// Throws `KernelNotFoundException` when no analyte has this id. Otherwise the analyte's
        /// age and gender ranges are removed and saved before the analyte itself is removed and
        /// saved.
        /// </summary>
        public async Task DeleteAnalyte(int id_analyte)
        {
            Entities.Configuration.Analyte entity = await _context.Analytes.FirstOrDefaultAsync(a => a.id_analyte == id_analyte);
            
            if (entity is null)
                throw new Exceptions.KernelNotFoundException();
            
            // Its ranges go first; their alerts and custom values follow them in the database.
            _context.AnalyteAgeGenderRanges.RemoveRange(await _context.AnalyteAgeGenderRanges.Where(r => r.id_analyte == id_analyte).ToListAsync());
            // The ranges are committed in their own save. If the second save then fails, the
            // ranges stay deleted while the analyte remains.
            await _context.SaveChangesAsync();
            _context.Analytes.Remove(entity);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Find-or-create within one exam: the name is matched case-insensitively, so asking for
        /// "Blood" when "BLOOD" exists for that exam returns the existing id and adds nothing.
        /// </summary>
        public int CreateAnalyteGroup(int id_exam, string name_analyte_group)
        {
            try
            {
                // The lookup is filtered by both name and exam, so the same name under another
                // exam does not match and a new group is created.
                Entities.Configuration.AnalyteGroup analyte_group = _context.AnalyteGroups.Where(ag => ag.name.ToLower() == name_analyte_group.ToLower()).Where(ag => ag.id_exam == id_exam).FirstOrDefault();

                if (analyte_group is null)
                {
                    analyte_group = new()
                    {
                        id_exam = id_exam,
                        name = name_analyte_group
                    };

                    _context.AnalyteGroups.Add(analyte_group);
                    // Saving here makes the database assign the key, which the next line returns.
                    _context.SaveChanges();

                    return analyte_group.id_analyte_group;
                }
                else
                {
                    return analyte_group.id_analyte_group;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<DTO.Configuration.Exams.GroupAnalyteViewModel>> GetGroupAnalytes(int id_exam) =>
            await _context.AnalyteGroups.Where(ag => ag.id_exam == id_exam).Select(ag => new DTO.Configuration.Exams.GroupAnalyteViewModel
            {
                id_analyte_group = ag.id_analyte_group,
                name = ag.name
            }).ToListAsync();

        /// <summary>
        /// With `is_micro` true, every type is returned, micro ones included. With false (the
        /// default), only types whose `is_micro` is false are returned.
        /// </summary>
        public async Task<List<DTO.Configuration.Exams.TypeAnalyteViewModel>> GetTypeAnalytes(bool is_micro = false)
        {
            if (is_micro)
            {
                return await _context.TypeAnalytes.Select(ta => new DTO.Configuration.Exams.TypeAnalyteViewModel
                {
                    id_type_analyte = ta.id_type_analyte,
                    name = ta.name
                }).ToListAsync();
            }
            else
            {
                return await _context.TypeAnalytes.Where(x => x.is_micro == false).Select(ta => new DTO.Configuration.Exams.TypeAnalyteViewModel
                {
                    id_type_analyte = ta.id_type_analyte,
                    name = ta.name
                }).ToListAsync();
            }
        }

        public async Task<List<DTO.Configuration.Exams.AnalyteNumberRangeViewModel>> GetAnalyteNumberCustomValues(int id_analyte)
        {
            // Only the first analyte number and then its first range are followed. If either
            // lookup finds nothing, the id becomes 0 and the final filter runs with range id 0.
            var id_analyte_number = _context.AnalyteNumbers.Where(an => an.id_analyte == id_analyte).Select(x => x.id_analyte_number).FirstOrDefault();
            var id_analyte_range = _context.AnalyteRanges.Where(an => an.id_analyte_number == id_analyte_number).Select(x => x.id_analyte_range).FirstOrDefault();

            return await _context.AnalyteNumberCustomValues.Where(anr => anr.id_analyte_range == id_analyte_range).Select(anr => new DTO.Configuration.Exams.AnalyteNumberRangeViewModel
            {
                id_analyte_number_custom_value = anr.id_analyte_number_custom_value,
                id_analyte_range = anr.id_analyte_range,
                id_analyte_age_gender_range = anr.id_analyte_age_gender_range,
                id_precoded_text = anr.id_precoded_text != null ? anr.id_precoded_text : null,
                from = anr.from,
                to = anr.to,
                text = anr.text,
                name_precoded_text = anr.PrecodedText != null ? anr.PrecodedText.text : null,
                age_gender_range_format = anr.AnalyteAgeGenderRange.ExamMethod.name + " // " + (anr.AnalyteAgeGenderRange.id_gender == null ? "Indistinto" : anr.AnalyteAgeGenderRange.id_gender == 1 ? "Femenino" : "Masculino"),
                days_from = anr.AnalyteAgeGenderRange.days_from ?? 0,
                days_to = anr.AnalyteAgeGenderRange.days_to ?? 0,
            }).ToListAsync();
        }
    }
}
