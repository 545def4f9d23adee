/*
 * Manages external laboratories, the exam prices tied to them and the weekly reception hours per
 * exam, all through one shared Entity Framework context. Create and Update keep laboratory names
 * unique without regard to case, store most text in uppercase and turn empty optional fields into
 * null. The read methods project entities into view models, filling in state and municipality
 * names. Exam listings pair each current or future price with its reception ranges. Range editing
 * syncs the stored rows for each laboratory and exam with the submitted list.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.ExternalLaboratories;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
#endregion

namespace Kernel.Domain.Services
{
    public class ExternalLaboratoriesService : IExternalLaboratoriesService
    {
        /// <summary>
        /// Every method reads and writes through this one context, so entities loaded in a call
        /// stay tracked and are saved by its SaveChangesAsync calls.
        /// </summary>
        private readonly DbContextKernel _context;

        public ExternalLaboratoriesService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// Names are compared in uppercase, so "Lab Norte" and "LAB NORTE" clash and raise a
        /// conflict before anything is added.
        /// </summary>
        public async Task Create(CreateViewModel model){
            if(await _context.ExternalLaboratories.AnyAsync(el => el.name.ToUpper() == model.name.ToUpper()))
                throw new KernelConflictException();
            try
            {
                // Name, business name, rfc, address and colony are stored in uppercase; code and
                // cp keep the casing they arrive with.
                var var = new ExternalLaboratories()
                {
                    id_state= model.id_state,
                    id_municipality= model.id_municipality,
                    code= model.code,
                    name= model.name.ToUpper(),
                    business_name= model.business_name.ToUpper(),
                    rfc= model.rfc.ToUpper(),
                    phone = model.phone == "" ? null : model.phone,
                    address= model.address.ToUpper(),
                    colony= model.colony.ToUpper(),
                    cp= model.cp,
                    email = model.email == "" ? null : model.email,
                    web_site = model.web_site == "" ? null : model.web_site
                };
                _context.ExternalLaboratories.Add(var);
                await _context.SaveChangesAsync();
            }
            catch (System.Exception x)
            {
                throw x;
            }            
        }

        public async Task Delete(int id_external_laboratory)
        {
            // A missing id raises the not-found exception rather than returning quietly.
            var toDelete = await _context.ExternalLaboratories.Where(el => el.id_external_laboratory == id_external_laboratory).FirstOrDefaultAsync();
            if (toDelete is null)
                throw new KernelNotFoundException();
            _context.ExternalLaboratories.Remove(toDelete);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Rows come back ordered by name, and null phone, email or web site values become empty
        /// strings in the view model.
        /// </summary>
        public async Task<List<ExternalLaboratoriesViewModel>> List(){
            return await _context.ExternalLaboratories
            .OrderBy(el => el.name)
            .Include(el => el.State)
            .Include(el => el.Municipality)
            .Select(el => new ExternalLaboratoriesViewModel{
                id_external_laboratory = el.id_external_laboratory,
                id_state= el.id_state,
                id_municipality= el.id_municipality,
                name_state= el.State.name,
                name_municipality= el.Municipality.name,
                code= el.code,
                name= el.name,
                business_name= el.business_name,
                rfc= el.rfc,
                phone = el.phone == null ? "" : el.phone,
                address= el.address,
                colony= el.colony,
                cp= el.cp,
                email = el.email == null ? "" : el.email,
                web_site = el.web_site == null ? "" : el.web_site
            })
            .ToListAsync();
        }

        public async Task Update(UpdateViewModel model){
            var external = await _context.ExternalLaboratories
            .Where(el => el.id_external_laboratory == model.id_external_laboratory)
            .FirstOrDefaultAsync();
            // Looks for any laboratory that already uses the new name, ignoring case, so a
            // duplicate can be detected before the edit.
            var var = await _context.ExternalLaboratories
            .FirstOrDefaultAsync(el => el.name.ToUpper() == model.name.ToUpper());
            // A match on the same record is allowed, which lets a laboratory keep its own name or
            // change only its casing; a different record with that name raises a conflict.
            if(var != null && var.id_external_laboratory != external.id_external_laboratory)
                throw new KernelConflictException();
            external.id_state= model.id_state;
            external.id_municipality= model.id_municipality;
            // Unlike Create, the code is uppercased here, and the remaining fields follow the same
            // uppercase and empty-to-null rules as Create.
            external.code= model.code.ToUpper();
            external.name= model.name.ToUpper();
            external.business_name= model.business_name.ToUpper();
            external.rfc= model.rfc.ToUpper();
            external.phone = model.phone == "" ? null : model.phone;
            external.address= model.address.ToUpper();
            external.colony= model.colony.ToUpper();
            external.cp= model.cp;
            external.email = model.email == "" ? null : model.email;
            external.web_site = model.web_site == "" ? null : model.web_site;
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Returns null when no laboratory has this id, and null phone, email or web site values
        /// pass through unchanged rather than becoming empty strings.
        /// </summary>
        public async Task<ExternalLaboratoriesViewModel> GetInformationLaboratory(int id_external_laboratory){
         return await _context.ExternalLaboratories
                .Where(x => x.id_external_laboratory == id_external_laboratory)
                .Include(x => x.Municipality)
                .Include(x => x.State)
                .Select(x => new ExternalLaboratoriesViewModel {
                        id_external_laboratory = x.id_external_laboratory,
                        id_state = x.id_state,
                        id_municipality = x.id_municipality,
                        name_state = x.State.name,
                        name_municipality = x.Municipality.name,
                        code = x.code,
                        name = x.name,
                        business_name = x.business_name,
                        rfc = x.rfc,
                        phone = x.phone,
                        address = x.address,
                        colony = x.colony,
                        cp = x.cp,
                        email = x.email,
                        web_site = x.web_site
                })
                .FirstOrDefaultAsync();    
        }

        public async Task<List<ListExamsModel>> GetTestExternalLaboratory(int id_external_laboratory){
            // Keeps prices that start now or later, have no end date, or end now or later. For
            // example, a price starting last year with no end is kept, while one that started last
            // year and ended yesterday is dropped.
            var list = await _context.Price.Where(p => p.id_external_laboratory == id_external_laboratory && (p.from >= DateTime.Now || p.to == null || p.to.Value >= DateTime.Now))
                                            .Include(x => x.Exam)
                                           .Select(x => new ListExamsModel {
                                                    id_external_laboratory = (int)x.id_external_laboratory,
                                                    id_price = x.id_price,
                                                    id_exam = (int)x.id_exam,
                                                    code_exam = x.Exam.code,
                                                    name_exam = x.Exam.name,
                                                    price = (double)x.price,
                                                    from = x.from.ToString("yyyy-MM-dd HH:mm:ss"),
                                                    to = x.to != null ? x.to.Value.ToString("yyyy-MM-dd HH:mm:ss") : ""
                                           })
                                           .ToListAsync();

            // Runs one extra query per listed price to attach the reception ranges stored for that
            // exam and laboratory.
            foreach (var _exam in list)
            {
                _exam.ListRanges = await _context.ExternalLaboratoryTestReceptions.Where(x => x.id_exam == _exam.id_exam && x.id_external_laboratory == id_external_laboratory)
                        .Select(x => new ListRangesFromExamModel{
                            id_external_laboratory_test_reception = x.id_external_laboratory_test_reception,
                            id_external_laboratory = x.id_external_laboratory,
                            id_exam = (int)x.id_exam,
                            days_of_week = x.days_of_week,
                            from = x.from,
                            to = x.to
                        })
                        .ToListAsync();
            }
        
            return list;
        }

        /// <summary>
        /// Each entry in the model holds one laboratory and exam pair together with the full set of
        /// ranges that should remain for it.
        /// </summary>
        public async Task CreateOrUpdateRanges(List<ListExternalTest> model){
            foreach (var _test in model)
            {
                // Loads the stored ranges for the pair, then keeps in memory those whose id does
                // not appear among the submitted ranges. If a stored range has id 5 and the
                // submitted ids are 7 and null, range 5 is deleted.
                var listRangesDeletes = (await _context.ExternalLaboratoryTestReceptions
                                           .Where(x => x.id_external_laboratory == _test.id_external_laboratory && x.id_exam == _test.id_exam)
                                           .ToListAsync()).Where(x => !_test.listRanges.Select(a => a.id_external_laboratory_test_reception).Contains(x.id_external_laboratory_test_reception)).ToList();
                // Deletions run before the inserts below, because a newly added row would have an
                // id missing from the submitted list and would otherwise be picked up for
                // deletion.
                if(listRangesDeletes.Count > 0){
                    foreach (var _range in listRangesDeletes)
                    {
                        _context.ExternalLaboratoryTestReceptions.Remove(_range);
                        // Each change is saved on its own here and below, so an error part way
                        // through leaves the earlier changes stored.
                        await _context.SaveChangesAsync();
                    }
                }
                

                foreach (var _range in _test.listRanges)
                {
                    // A range with no id is new. TimeSpan.Parse reads times such as "08:30" as 8
                    // hours 30 minutes and throws FormatException on text it cannot read.
                    if(!_range.id_external_laboratory_test_reception.HasValue){
                        var _toCreate = new ExternalLaboratoryTestReceptions
                        {
                            id_external_laboratory = _test.id_external_laboratory,
                            id_exam = _test.id_exam,
                            days_of_week = _range.days_of_week,
                            from = TimeSpan.Parse(_range.from),
                            to = TimeSpan.Parse(_range.to)
                        };   
                        _context.ExternalLaboratoryTestReceptions.Add(_toCreate);
                        await _context.SaveChangesAsync();           
                    }else{  //UPDATE Business hours
                    var _toUpdate = await _context.ExternalLaboratoryTestReceptions.Where(x => x.id_external_laboratory_test_reception == _range.id_external_laboratory_test_reception)
                                            .FirstOrDefaultAsync();
                        // An id that is not found is skipped without error.
                        if(_toUpdate != null){
                            _toUpdate.days_of_week = _range.days_of_week;
                            _toUpdate.from = TimeSpan.Parse(_range.from);
                            _toUpdate.to = TimeSpan.Parse(_range.to);
                            await _context.SaveChangesAsync();
                        }
                    }

                }// For ranges
            }//For Examns
        }


        public async Task DeleteExamExternalLaboratory(int id_external_laboratory, int id_price)
        {
            // The price must belong to the given laboratory; an id belonging to another laboratory
            // is treated as not found.
            var price = await _context.Price
                .Where(p => p.id_price == id_price && p.id_external_laboratory == id_external_laboratory)
                .FirstOrDefaultAsync();
            
            if (price is null)
                throw new KernelNotFoundException();
            
            // Reception ranges for the same exam and laboratory go with the price, and a single
            // SaveChangesAsync stores both removals together.
            var toDelete = await _context.ExternalLaboratoryTestReceptions.Where(x => x.id_exam == price.id_exam && x.id_external_laboratory == id_external_laboratory).ToListAsync();
            foreach (var _test in toDelete)
                _context.ExternalLaboratoryTestReceptions.Remove(_test);

            _context.Price.Remove(price);
            await _context.SaveChangesAsync();
        }
        
    }
}
