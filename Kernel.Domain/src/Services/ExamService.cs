/*
 * Reads and writes exam configuration through the EF Core context: a single exam lookup, a
 * filtered and paged listing, create, update and delete, plus renumbering of analytes and their
 * groups. Create and Update first check that the name is unique among exams and the code unique
 * among exams and profiles, then write the exam. After that they write its dependent rows:
 * production cost, prices and sampling transports. Read methods project exams into ExamViewModel
 * in one query and attach transport options in a separate query. Every write method calls
 * SaveChangesAsync itself, often once per row, so nothing is batched across calls.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.ExternalLaboratories;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Results;
using Kernel.Domain.DTO.Configuration.Selects;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Shared by all methods; each write is committed by its own SaveChangesAsync rather than
        /// at the end of an operation.
        /// </summary>
        private readonly DbContextKernel _context;
        private readonly IConfiguration _config;
        /// <summary>
        /// Nullable because the constructor lets callers omit the multiplexer, in which case it
        /// stays null.
        /// </summary>
        private readonly IConnectionMultiplexer? _redis;

        /// <summary>
        /// Stores the injected dependencies as given; redis defaults to null when not supplied.
        /// </summary>
        public ExamService(DbContextKernel context, IConfiguration config, IConnectionMultiplexer? redis = null)
        {
            _context = context;
            _config = config;
            _redis = redis;
        }

        /// <summary>
        /// Builds the exam, its section, subsection, specimen and provenance names, and its
        /// external laboratories in one projection, then loads transports separately;
        /// validation_strict chooses between throwing and returning an empty model when the id is
        /// unknown.
        /// </summary>
        public async Task<ExamViewModel> GetExam(int id_exam, bool validation_strict = false)
        {
            // The id filter is applied to the projected id_exam, which is copied straight from the
            // entity. A null id_subsection becomes 0. Each laboratory gets is_default true only
            // when its id equals the exam's own id_external_laboratory.
            var response = await _context.Exams
                .Select(e => new ExamViewModel
                {
                    id_exam = e.id_exam,
                    abbreviation = e.abbreviation,
                    alias = e.alias,
                    code = e.code,
                    delivery_time = e.delivery_time,
                    id_section = e.id_section,
                    id_specimen = e.id_specimen,
                    id_specimen_provenance = e.id_specimen_provenance,
                    id_subsection = e.id_subsection == null ? 0 : (int)e.id_subsection,
                    individual_sale = e.individual_sale,
                    is_referenced = e.is_referenced,
                    is_critic = e.is_critic,
                    is_simple = e.is_simple,
                    is_imagenology = e.Section.is_imagenology,
                    is_micro = e.Section.is_micro,
                    use_antibiogram = e.use_antibiogram,
                    number_projections = e.number_projections,
                    enable_analyte_configuration = e.enable_analyte_configuration,
                    is_complete = e.is_complete,
                    name = e.name,
                    name_section = e.Section.name,
                    name_subsection = e.SubSection != null ? e.SubSection.name : null,
                    name_specimen = e.Specimen.name,
                    name_specimen_provenance = e.SpecimenProvenance.name,
                    print_new_page = e.print_new_page,
                    ListExternalLaboratories = e.ExternalLaboratoryTests
                        .Where(el => el.id_exam == e.id_exam)
                        .Select(el => new ListExternalLaboratoriesFromExam
                        {
                            id_external_laboratory = el.id_external_laboratory,
                            code = el.ExternalLaboratories.code,
                            name = el.ExternalLaboratories.name,
                            business_name = el.ExternalLaboratories.business_name,
                            rfc = el.ExternalLaboratories.rfc,
                            is_default = e.id_external_laboratory == el.id_external_laboratory ? true : false
                        }).ToList()
                }).FirstOrDefaultAsync(e => e.id_exam == id_exam);

            // In non-strict mode the caller gets a default ExamViewModel (id_exam 0, empty lists)
            // instead of null, so it must check id_exam to detect a missing exam.
            if (response == null)
            {
                if (validation_strict)
                    throw new KernelNotFoundException();

                return new ExamViewModel();
            }

            // Inner join from SamplingExams to SamplingItems, so links without a matching item are
            // dropped; each option carries the item name as label and its id as a string value.
            response.select_transports = await (from se in _context.SamplingExams
                                                join si in _context.SamplingItems on se.id_sampling_item equals si.id_sampling_item
                                                where se.id_exam == response.id_exam
                                                select new SelectItem { label = si.name, value = si.id_sampling_item.ToString() })
                                                .ToListAsync(); 
            
            return response;
        }

        /// <summary>
        /// The exam row is saved first so the database assigns id_exam, which the cost, price and
        /// transport rows all need.
        /// </summary>
        public async Task<DetailViewModel> Create(Kernel.Domain.DTO.Configuration.Exams.CreateViewModel model)
        {
            // Both sides are uppercased, so "Glucosa" conflicts with an existing "GLUCOSA"; the
            // check runs before any write.
            if (await _context.Exams.AnyAsync(e => e.name.ToUpper() == model.name.ToUpper()))
            {
                throw new KernelConflictException("Ya existe un examen con el mismo nombre");
            }
            
            // The code must be free in both exams and profiles; when both already use it, the
            // message names the exam.
            bool validacion = await _context.Exams.AnyAsync(e => e.code.ToUpper() == model.code.ToUpper());
            bool profileCodeExists = await _context.Profiles.AnyAsync(e => e.code.ToUpper() == model.code.ToUpper());
            if (validacion || profileCodeExists)
            {
                throw new KernelConflictException("El código ya existe en otro " + (validacion ? "éxamen": "perfil"));
            }

            try
            {
                // Text fields are stored uppercased. id_subsection 0 and number_projections 0 are
                // stored as null. A null use_antibiogram becomes false.
                var e = new Exam
                {
                    id_section = model.id_section,
                    id_subsection = model.id_subsection == 0 ? null : model.id_subsection,
                    id_specimen = model.id_specimen,
                    id_specimen_provenance = model.id_specimen_provenance,
                    code = model.code.ToUpper(),
                    alias = model.alias.ToUpper(),
                    name = model.name.ToUpper(),
                    abbreviation = model.abbreviation.ToUpper(),
                    delivery_time = model.delivery_time,
                    individual_sale = model.individual_sale,
                    is_referenced = model.is_referenced,
                    is_critic = model.is_critic,
                    is_simple = model.is_simple,
                    enable_analyte_configuration = model.enable_analyte_configuration,
                    number_projections = model.number_projections == 0 ? null : model.number_projections,
                    use_antibiogram = model.use_antibiogram ?? false,
                    print_new_page = model.print_new_page
                };

                _context.Exams.Add(e);
                // This save populates e.id_exam; the lines below rely on it.
                await _context.SaveChangesAsync();

                int id_exam = e.id_exam;
                // Guards against the key not being filled in after the save, before any dependent
                // row is written.
                if (id_exam == 0)
                {
                    throw new KernelNotFoundException();
                }

                // The production cost is valid from the current local time, with no end value set.
                var costo = new ExamProductionCost
                {
                    id_exam = id_exam,
                    cost = model.cost,
                    from = DateTime.Now
                };
                _context.ExamProductionCosts.Add(costo);
                await _context.SaveChangesAsync();


                // Each price entry uses the first Rate found for its commercial line; with no
                // ordering, which rate is chosen among several is up to the database, and entries
                // whose line has no rate are skipped. Prices start at midnight today with an open
                // end (to = null).
                foreach (var item in model.list_prices)
                {
                    var rate = await _context.Rates.Where(r => r.id_commercial_line == item.id_commercial_line).FirstOrDefaultAsync();
                    if (rate != null)
                    {
                        var p = new Price
                        {
                            id_rate = rate.id_rate,
                            id_profile = null,
                            id_exam = id_exam,
                            price = item.price_commercial_line,
                            from = DateTime.Now.Date.Add(new TimeSpan(0, 0, 0)),
                            to = null
                        };

                        _context.Price.Add(p);
                        await _context.SaveChangesAsync();
                    }
                }

                // Each transport link is saved on its own, so an exception here leaves the exam,
                // its cost and its prices already in the database.
                foreach (var item in model.list_transports)
                {
                    var me = new SamplingExam();
                    me.id_sampling_item = item.id_transport;
                    me.id_exam = id_exam;

                    _context.SamplingExams.Add(me);
                    await _context.SaveChangesAsync();
                }

                // name_code combines the stored uppercase values, e.g. name GLUCOSA and code GLU
                // give "GLUCOSA (GLU)".
                return new DetailViewModel 
                {
                    id_exam = e.id_exam,
                    name_code = e.name + " (" + e.code + ")"
                };
            }
            catch (Exception)
            {
                // Rethrows the original exception unchanged, keeping its stack trace; nothing is
                // undone.
                throw;
            }
        }

        /// <summary>
        /// Loads the exam by id and removes it; an unknown id throws KernelNotFoundException before
        /// anything is changed.
        /// </summary>
        public async Task Delete(int id_exam)
        {
            var exam = await _context.Exams.Where(e => e.id_exam == id_exam).FirstOrDefaultAsync();
            if (exam == null)
            {
                throw new KernelNotFoundException();
            }
            _context.Exams.Remove(exam);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Applies each optional filter only when it is supplied, counts the matches, pages them if
        /// enabled and projects the same shape as GetExam, with transports added per exam
        /// afterwards.
        /// </summary>
        public async Task<PageResult<ExamViewModel>> List(
            IPaginationUtility pagination, 
            string? search = null, 
            bool? is_referenced = null, 
            bool? is_simple = null, 
            int? id_section = null,
            bool? individual_sale = null,
            bool? is_critic = null,
            bool? is_complete = null,
            bool? is_micro = null,
            bool? show_also_micro = null
        )
        {

            // Results come newest first by id_exam; the filters appended below keep this ordering.
            var query = _context.Exams.Include(x => x.Section).OrderByDescending(x => x.id_exam).AsQueryable();

            if (is_simple != null)
            {
                // A null flag means no filter on that column; the conditional turns the nullable
                // value into a plain true or false for the comparison.
                query = query.Where(x => x.is_simple == (is_simple == true ? true : false));
            }

            if (id_section != null)
            {
                query = query.Where(x => x.id_section == id_section); 
            }

            if (individual_sale != null)
            {
                query = query.Where(x => x.individual_sale == (individual_sale == true ? true : false));
            }

            if (is_critic != null)
            {
                query = query.Where(x => x.is_critic == (is_critic == true ? true : false));
            }

            if (is_complete != null)
            {
                query = query.Where(x => x.is_complete == (is_complete == true ? true : false));
            }

            // IsNullOrWhiteSpace already covers the empty case. The match is case-insensitive and
            // succeeds when the term appears in the exam name, code or section name.
            if (!String.IsNullOrEmpty(search) && !String.IsNullOrWhiteSpace(search))
            {
                query = query.Where(e => e.name.ToLower().Contains(search.ToLower()) 
                        || e.code.ToLower().Contains(search.ToLower())
                        || e.Section.name.ToLower().Contains(search.ToLower()) );
            }

            // With show_also_micro true, sections are not filtered by microbiology at all.
            // Otherwise is_micro true keeps only micro sections, while false or null keeps only
            // non-micro ones. For example, List(p) with no flags hides every micro exam.
            if (show_also_micro == false || show_also_micro == null)
            {
                if(is_micro != null)
                {
                    if (is_micro == true)
                        query = query.Where(x => x.Section.is_micro == true);
                    else
                        query = query.Where(x => x.Section.is_micro == false);
                }
                else
                {
                    query = query.Where(x => x.Section.is_micro == false);
                }
            }

            //Paginación
            var records_count = await query.CountAsync();
            // The count above was taken before Skip/Take, so total_records and total_pages cover
            // every filtered exam, while result_count below covers only the returned page.
            if (pagination.EnablePagination)
                query = query
                    .Skip(pagination.Skip())
                    .Take(pagination.Take());

            // Same projection as GetExam: null subsection becomes 0, and is_default marks the
            // exam's own external laboratory.
            var results = await query.Select(e => new ExamViewModel
            {
                id_exam = e.id_exam,
                id_section = e.id_section,
                id_subsection = e.id_subsection == null ? 0 : (int)e.id_subsection,
                id_specimen = e.id_specimen,
                id_specimen_provenance = e.id_specimen_provenance,
                code = e.code,
                alias = e.alias,
                name = e.name,
                abbreviation = e.abbreviation,
                delivery_time = e.delivery_time,
                individual_sale = e.individual_sale,
                is_referenced = e.is_referenced,
                is_critic = e.is_critic,
                name_section = e.Section.name,
                name_subsection = e.SubSection != null ? e.SubSection.name : null,
                name_specimen = e.Specimen.name,
                name_specimen_provenance = e.SpecimenProvenance.name,
                is_simple = e.is_simple,
                is_imagenology = e.Section.is_imagenology,
                is_micro = e.Section.is_micro,
                use_antibiogram = e.use_antibiogram,
                number_projections = e.number_projections,
                enable_analyte_configuration = e.enable_analyte_configuration,
                ListExternalLaboratories = e.ExternalLaboratoryTests
                    .Where(el => el.id_exam == e.id_exam)
                    .Select(el => new ListExternalLaboratoriesFromExam
                    {
                        id_external_laboratory = el.id_external_laboratory,
                        code = el.ExternalLaboratories.code,
                        name = el.ExternalLaboratories.name,
                        business_name = el.ExternalLaboratories.business_name,
                        rfc = el.ExternalLaboratories.rfc,
                        is_default = e.id_external_laboratory == el.id_external_laboratory ? true : false
                    }).ToList(),
                is_complete = e.is_complete,
                print_new_page = e.print_new_page
            }).ToListAsync();

            // Runs one extra query per returned exam, skipping links whose id_sampling_item is
            // null; the value is the item id as a string.
            foreach (var item in results)
            {
                item.select_transports = await (from se in _context.SamplingExams.Include(x => x.SamplingItem).Where(x => x.id_exam == item.id_exam && x.id_sampling_item != null)
                                              select new SelectItem { label = se.SamplingItem.name, value = se.id_sampling_item.ToString()})
                                       .ToListAsync();
            }

            // With pagination disabled, prev_page and next_page are null and total_pages is 1.
            return new PageResult<ExamViewModel>
            {
                result_count = results.Count(),
                results = results,
                prev_page = pagination.EnablePagination ? pagination.PrevPage() : null,
                next_page = pagination.EnablePagination ? pagination.NextPage(records_count) : null,
                total_pages = pagination.EnablePagination ? pagination.TotalPage(records_count) : 1,
                total_records = records_count
            };
        }

        /// <summary>
        /// Returns only exams flagged is_referenced, with id, code and name.
        /// </summary>
        public async Task<List<ReferenceExamsModel>> ListReferenceExams()
        {
            return await _context.Exams
                .Where(x => x.is_referenced == true)
                .Select(x => new ReferenceExamsModel
                {
                    id_exam = x.id_exam,
                    code = x.code,
                    name = x.name
                })
                .ToListAsync();
        }

        /// <summary>
        /// Looks up the simple exam ids linked to the given exam, then loads those exams sorted by
        /// name with only id and name filled; it returns an empty list when there are no links.
        /// </summary>
        public async Task<List<ExamViewModel>> ListSimpleExams(int id_exam)
        {
            var simple_exams = await _context.ExamSimpleExams.Where(x => x.id_exam == id_exam).Select(x => x.id_simple_exam).ToListAsync();

            return await _context.Exams.Where(x => simple_exams.Contains(x.id_exam)).Select(x => new ExamViewModel 
            {
                id_exam = x.id_exam,
                name = x.name
            }).OrderBy(x => x.name).ToListAsync();
        }

        /// <summary>
        /// Lists every exam, unfiltered and unordered, as id plus "NAME (CODE)".
        /// </summary>
        public async Task<List<DetailViewModel>> ListDetail()
        {
            return await _context.Exams
                .Select(e => new DetailViewModel
                {
                    id_exam = e.id_exam,
                    name_code = e.name + " (" + e.code + ")"
                }).ToListAsync();
        }

        /// <summary>
        /// Runs the uniqueness, specimen and price-mode checks before changing anything, then
        /// overwrites the exam's fields and replaces its transport links.
        /// </summary>
        public async Task Update(Kernel.Domain.DTO.Configuration.Exams.UpdateViewModel model)
        {
            var entity = await _context.Exams.Where(e => e.id_exam == model.id_exam).FirstOrDefaultAsync();
            if (entity == null)
            {
                throw new KernelNotFoundException();
            }
            // Same case-insensitive name check as Create, but the exam being edited is excluded.
            var old_entity = await _context.Exams.AnyAsync(e => e.name.ToUpper() == model.name.ToUpper() && e.id_exam != model.id_exam);
            if (old_entity)
            {
                throw new KernelConflictException("Ya existe un examen con el mismo nombre");
            }

            
            bool entity_validation = await _context.Exams.AnyAsync(e => e.code.ToUpper() == model.code.ToUpper() && e.id_exam != model.id_exam);
            // The profile side excludes the profile whose id_profile equals model.id_exam, since
            // the same id is used for both comparisons.
            bool old_validation = await _context.Profiles.AnyAsync(e => e.code.ToUpper() == model.code.ToUpper() && e.id_profile != model.id_exam);
            if (entity_validation || old_validation)
            {
                throw new KernelConflictException("El código ya existe en otro "+(entity_validation ? "examen": "perfil"));
            }


            // Compares name and specimen directly, without ToUpper, and again excludes the exam
            // being edited.
            var similar_exam = await _context.Exams.Where(x => x.name == model.name && x.id_specimen == model.id_specimen && x.id_exam != model.id_exam).FirstOrDefaultAsync();
            if (similar_exam != null)
            {
                throw new KernelConflictException("Ya existe un examen con el mismo nombre y mismo espécimen");
            }

            // Collects the usernames of configuration profiles with id_configuration 1 that
            // include this exam.
            var users_with_exam = await _context.ConfigurationProfileExams
                                                .Where(x => x.id_exam == model.id_exam && x.ConfigurationProfile.id_configuration == 1)
                                                .Select(x => new 
                                                { 
                                                    username = x.ConfigurationProfile.username 
                                                })
                                                .ToListAsync();

            if(users_with_exam != null)
            {
                if (users_with_exam.Count() > 0)
                {
                    // Only the first username is checked. hasPersonalizedRate is also false when
                    // no user with that name exists. For example, a personalized_rate user and
                    // no_has_price false differ, so the update is refused.
                    bool hasPersonalizedRate = await _context.Users.AnyAsync(x => x.username == users_with_exam[0].username && x.personalized_rate == true);
                    // This reads as (no_has_price != hasPersonalizedRate) == true: the update is refused when
                    // no_has_price differs from that user's personalized_rate flag.
                    if (model.no_has_price != hasPersonalizedRate == true)
                    {
                        throw new KernelConflictException("Para éxamenes en uso en configuraciones de usuarios o perfiles no se puede cambiar sin tarifa o con tarifa");
                    }
                }
            }

            entity.id_section = model.id_section;
            // The subsection is changed only when model.id_profile is 0; any other value keeps the
            // stored subsection.
            if (model.id_profile == 0)
            {
                entity.id_subsection = model.id_subsection == 0 ? null : model.id_subsection; 
            }
            entity.id_specimen = model.id_specimen;
            entity.id_specimen_provenance = model.id_specimen_provenance;
            // Unlike Create, code, alias, name and abbreviation are stored exactly as sent,
            // without uppercasing.
            entity.code = model.code;
            entity.alias = model.alias;
            entity.name = model.name;
            entity.abbreviation = model.abbreviation;
            entity.delivery_time = model.delivery_time;
            entity.individual_sale = model.individual_sale;
            entity.is_critic = model.is_critic;
            entity.is_referenced = model.is_referenced;
            entity.is_simple = model.is_simple;
            entity.use_antibiogram = model.use_antibiogram;
            entity.number_projections = model.number_projections == 0 ? null : model.number_projections;
            entity.enable_analyte_configuration = model.enable_analyte_configuration;
            // Every update marks the exam incomplete, whatever the model holds.
            entity.is_complete = false;
            entity.print_new_page = model.print_new_page;
            _context.Exams.Update(entity);
            await _context.SaveChangesAsync();

            // Transports are replaced wholesale: all existing links are removed one save at a
            // time, then the submitted ones are added. An empty select_transports therefore leaves
            // the exam with none.
            var sampling_transports = await _context.SamplingExams.Where(r => r.id_exam == model.id_exam).ToListAsync();
            foreach (var item in sampling_transports)
            {
                _context.SamplingExams.Remove(item);
                await _context.SaveChangesAsync();
            }

            foreach (var item in model.select_transports)
            {
                var exa = new SamplingExam();
                exa.id_sampling_item = item.id_transport;
                exa.id_exam = model.id_exam;

                _context.SamplingExams.Add(exa);
                await _context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Lists the exam's analytes sorted by name; the nested navigation values come back null in
        /// the projection when a related row is absent, and conditional is always an empty list
        /// here.
        /// </summary>
        public async Task<List<AnalyesFromExamViewModel>> GetAnalytesFromExam(int id_exam)
        {
            var listAnalytes = await _context.Analytes
                .Where(a => a.id_exam == id_exam)
                .Select(a => new AnalyesFromExamViewModel
                {
                    id_analyte = a.id_analyte,
                    compute = a.AnalyteNumber!.AnalyteCompute!.compute,
                    rule = a.rule,
                    name = a.name,
                    abbreviation = a.abbreviation,
                    unit = a.unit,
                    name_type_precoded_text = a.AnalytePrecodedText!.TypePrecodedText!.name,
                    method = a.method,
                    code_loinc = a.code_loinc,
                    name_type_analyte = a.TypeAnalyte!.name,
                    cie10 = a.cie10,
                    snomed = a.snomed,
                    conditional = new List<AnalyteConditionalsViewModel>()
                })
                .OrderBy(a => a.name)
                .ToListAsync();

            return listAnalytes;
        }

        /// <summary>
        /// Item ids look like "grupo-12" and sub-item ids like "analito-7". Group 0 means the
        /// analytes belong to no group. Groups are numbered 1, 2, … in list order, skipping group
        /// 0. Analyte positions keep counting across all groups without restarting. For example,
        /// [grupo-5: analito-7, analito-9], [grupo-0: analito-3] gives group 5 position 1, analytes
        /// 7→1 and 9→2 in group 5, and 3→3 with no group.
        /// </summary>
        public async Task OrderAnalytes(List<OrderAnalytesGroupViewModel> model)
        {
            int count_item = 1;
            int count_subitem = 1;
            foreach (var item in model)
            {
                // int.Parse throws FormatException when what is left after removing the prefix is
                // not a number.
                var id_group = int.Parse(item.id.Replace("grupo-", ""));
                if (id_group != 0)
                {
                    // Find returns null for an unknown id, and the assignment below then throws;
                    // rows already saved stay saved.
                    var group = _context.AnalyteGroups.Find(id_group);
                    group.position = count_item;
                    await _context.SaveChangesAsync();
                    count_item++;
                }
                foreach (var subitem in item.subItems)
                {
                    var id_analyte = int.Parse(subitem.id.Replace("analito-", ""));
                    var analyte = _context.Analytes.Find(id_analyte);
                    // count_subitem is shared across groups, so positions are unique over the
                    // whole exam, not within a group.
                    analyte.position = count_subitem;
                    if (id_group != 0)
                    {
                        // The analyte is moved into whichever group it was listed under, so
                        // reordering can also regroup it.
                        analyte.id_analyte_group = id_group;
                    } else
                    {
                        analyte.id_analyte_group = null;
                    }
                    await _context.SaveChangesAsync();
                    count_subitem++;
                }
            }
        }

        /// <summary>
        /// Same walk and numbering as OrderAnalytes, but writes position_print instead of position;
        /// it still reassigns id_analyte_group, so print ordering also changes group membership.
        /// </summary>
        public async Task OrderAnalytesPrint(List<OrderAnalytesGroupViewModel> model)
        {
            int count_item = 1;
            int count_subitem = 1;
            foreach (var item in model)
            {
                // Same prefix parsing as OrderAnalytes; a non-numeric remainder throws
                // FormatException.
                var id_group = int.Parse(item.id.Replace("grupo-", ""));
                if (id_group != 0)
                {
                    var group = _context.AnalyteGroups.Find(id_group);
                    group.position_print = count_item;
                    await _context.SaveChangesAsync();
                    count_item++;
                }
                foreach (var subitem in item.subItems)
                {
                    var id_analyte = int.Parse(subitem.id.Replace("analito-", ""));
                    var analyte = _context.Analytes.Find(id_analyte);
                    // Print positions also continue across groups; for example, a second group's
                    // first analyte follows the last one of the first group.
                    analyte.position_print = count_subitem;
                    if (id_group != 0)
                    {
                        analyte.id_analyte_group = id_group;
                    }
                    else
                    {
                        analyte.id_analyte_group = null;
                    }
                    await _context.SaveChangesAsync();
                    count_subitem++;
                }
            }
        }
    }
}
