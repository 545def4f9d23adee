/*
 * Manages doctor records and builds a report of doctors assigned to work orders. List composes one
 * query from an optional text filter and an optional partner filter, counts the matches, and then
 * pages them through IPaginationUtility, returning results together with paging figures. Create
 * and Update reject a name that another doctor already uses, comparing lower-cased, and store
 * names upper-cased; Create can also add a new specialty first. SearchDoctor and FindDoctorId
 * serve lookups, and ReportDoctors lists assignments within a date range with exam totals for each
 * work order.
 */
using Kernel.Domain.DTO.Configuration.Doctors;
using Kernel.Domain.DTO;
using Kernel.Domain.Utilities;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace Kernel.Domain.Services
{
    public class DoctorService : IDoctorService
    {
        private readonly DbContextKernel _context;

        public DoctorService(DbContextKernel context) => _context = context;

        public async Task<PageResult<DoctorViewModel>> List(IPaginationUtility pagination, 
                                                            string? search = null, 
                                                            bool? only_commercial_partner = null)
        {
            var page_result = new PageResult<DoctorViewModel>();

            // Specialty is included because both the search filter and the projection read
            // Specialty.name.
            var doctors_data = _context.Doctor.Include(x => x.Specialty).OrderBy(x => x.name)
                                              .AsQueryable();
            //Filters.
            if (!string.IsNullOrEmpty(search) && !string.IsNullOrWhiteSpace(search))
            {
                // Keeps doctors whose own name or specialty name contains the search text,
                // ignoring case. A search that is empty or only whitespace applies no filter.
                doctors_data = doctors_data.Where(x => 
                    x.name.ToUpper().Contains(search.ToUpper()) ||
                    x.Specialty.name.ToUpper().Contains(search.ToUpper()));
            }

            if (only_commercial_partner.HasValue)
            {
                // A null flag returns partners and non-partners alike; true or false keeps only
                // that group.
                doctors_data = doctors_data.Where(x => x.isCommercialPartner == (bool)only_commercial_partner);
            }

            // The count is taken after filtering but before Skip/Take, so total_records and the
            // page figures cover all matches, not just this page.
            var records_count = await doctors_data.CountAsync();

            // Pagination section
            if (pagination.EnablePagination)
            {
                // Skip and Take come from the pagination object. With pagination off, every match
                // is returned.
                doctors_data = doctors_data.Skip(pagination.Skip()).Take(pagination.Take());
            }

            var doctors = await doctors_data.Select(x => new DoctorViewModel
            {
                id_doctor = x.id_doctor,
                id_specialty = x.id_specialty,
                name = x.name,
                name_specialty = x.Specialty.name,
                professional_license = x.professional_license,
                phone = x.phone,
                address = x.address,
                email = x.email,
                isCommercialPartner = x.isCommercialPartner
            }).ToListAsync();

            // result_count is the size of this page and total_records is the full match count.
            // With pagination off, both page links are null, total_pages is 1, and result_count
            // equals total_records.
            return new PageResult<DoctorViewModel>()
            {
                result_count = doctors.Count(),
                results = doctors,
                next_page = pagination.EnablePagination ? pagination.NextPage(records_count) : null,
                prev_page = pagination.EnablePagination ? pagination.PrevPage() : null,
                total_pages = pagination.EnablePagination ? pagination.TotalPage(records_count) : 1,
                total_records = records_count
            };
        }

        public async Task<DoctorViewModel> Create(CreateViewModel model)
        {
            // Check if the doctor already exists
            var nameLower = model.name.ToLower();
            // Both sides are lower-cased, so an existing upper-cased name blocks the same name
            // typed in any case.
            if (await _context.Doctor.AnyAsync(x => x.name.ToLower() == nameLower))
            {
                throw new KernelConflictException("Un médico con el mismo nombre ya existe.");
            }

            try
            {
                int spec_id = 0;
                // A null id_specialty means the caller sent a new specialty name. That specialty
                // is saved first so its generated id can be given to the doctor.
                if (model.id_specialty == null)
                {
                    // New a specialty
                    var specialty = new Specialty()
                    {
                        name = model.name_specialty
                    };

                    _context.Specialty.Add(specialty);
                    await _context.SaveChangesAsync();
                    spec_id = specialty.id_specialty;
                }
                else
                {
                    spec_id = (int)model.id_specialty;
                }
                
                var newDoctor = new Doctor()
                {
                    id_specialty = spec_id,
                    name = model.name.ToUpper(),
                    professional_license = model.professional_license,
                    phone = model.phone,
                    address = model.address,
                    email = model.email,
                    isCommercialPartner = model.isCommercialPartner
                };

                _context.Doctor.Add(newDoctor);
                // A specialty created above was already saved by its own call and is not undone
                // here if this save fails.
                await _context.SaveChangesAsync();

                // Only the id and the stored upper-cased name are filled in; the other fields keep
                // their defaults.
                return new DoctorViewModel
                {
                    id_doctor = newDoctor.id_doctor,
                    name = newDoctor.name
                };
            }catch(System.Exception e)
            {
                throw e;
            }

        }

        public async Task Update(UpdateViewModel model)
        {
            var doctor = await _context.Doctor.Where(x => x.id_doctor == model.id_doctor)
                                        .FirstOrDefaultAsync();
            if (doctor == null)
            {
                throw new KernelNotFoundException();
            }

            // Verify if exists doctor with that name
            var nameLower = model.name.ToLower();
            // A match that is the same doctor is allowed, so changing only the letter case of a
            // doctor's own name raises no conflict.
            var doctor_verify = await _context.Doctor.FirstOrDefaultAsync(x => x.name.ToLower() == nameLower);
            if (doctor_verify != null && doctor_verify.id_doctor != doctor.id_doctor)
            {
                throw new KernelConflictException("Un médico con el mismo nombre ya existe");
            }

            // Unlike Create, Update takes the specialty id as given and never creates a specialty.
            doctor.id_specialty = model.id_specialty;
            doctor.name = model.name.ToUpper();
            doctor.professional_license = model.professional_license;
            doctor.phone = model.phone;
            doctor.address = model.address;
            doctor.email = model.email;
            doctor.isCommercialPartner = model.isCommercialPartner;

            await _context.SaveChangesAsync();
        }

        public async Task Delete(int id_doctor)
        {
            var model = await _context.Doctor.Where(x => x.id_doctor == id_doctor)
                                        .FirstOrDefaultAsync();
            if (model == null)
            {
                throw new KernelNotFoundException();
            }

            // The doctor row is removed outright.
            _context.Doctor.Remove(model);

            await _context.SaveChangesAsync();
        }

        public async Task<List<SearchDoctorViewModel>> SearchDoctor(string query)
        {
            // Matches a substring of the name, ignoring case, with no ordering or paging. An empty
            // query matches every doctor.
            return await _context.Doctor.Where(x => x.name.ToUpper().Contains(query.ToUpper()))
                                        .Select(x => new SearchDoctorViewModel
                                        {
                                            id_component = x.id_doctor,
                                            component = x.name
                                        }).ToListAsync(); 
        }

        public async Task<DoctorViewModel> FindDoctorId(int id_doctor)
        {
            // Specialty is loaded because the result carries the specialty's name.
            var doctor = await  _context.Doctor.Where(x => x.id_doctor == id_doctor)
                                              .Include(x => x.Specialty)
                                              .FirstOrDefaultAsync();
            
            if (doctor == null){
                throw new KernelNotFoundException();
            }

            return new DoctorViewModel
            {
                id_doctor = doctor.id_doctor,
                name = doctor.name,
                name_specialty = doctor.Specialty.name,
                phone = doctor.phone,
                professional_license = doctor.professional_license,
                email = doctor.email,
                address = doctor.address,
                id_specialty = doctor.id_specialty,
                isCommercialPartner = doctor.isCommercialPartner
            }; 
        }

        public async Task<DoctorInformation> ReportDoctors(string dateIni, string dateEnd)
        {
            // Assignments come from WorkOrderDoctors created between dateIni and dateEnd,
            // inclusive at both ends, with each bound read by DateTime.Parse. An end date without
            // a time part stops at that day's midnight.
            var doctor_detail = new DoctorInformation();
            var listD = new List<DoctorListInformation>();
            
            //Consultamos
            listD = await _context.WorkOrderDoctors
                                .Include(x => x.Doctor)
                                .ThenInclude(x => x.Specialty)
                                .Where(x => x.created_at >= System.DateTime.Parse(dateIni))
                                .Where(x => x.created_at <= System.DateTime.Parse(dateEnd))
                                .Select(d => new DoctorListInformation
                                {
                                    id_work_order_doctor = d.id_work_order_doctor,
                                    id_work_order = d.id_work_order,
                                    id_doctor = d.id_doctor,
                                    name_doctor = d.Doctor.name,
                                    specialty = d.Doctor.Specialty.name
                                }).ToListAsync();

            foreach (var item in listD)
            {
                // One exam query runs for each assignment row, loading Price so the sum below can
                // read it.
                var workorderexam = await _context.WorkOrderExam
                .Include(a => a.Price)
                .Where(a => a.id_work_order == item.id_work_order)
                .ToListAsync();
                // costo sums the prices of the work order's exams, counting an exam with no Price
                // as 0. For example, exams priced 100 and 250 plus one without a price give 350.
                item.costo = (double)workorderexam.Sum(a => a.Price?.price ?? 0);
                // totalOrder is the number of exams on this row's work order.
                item.totalOrder = workorderexam.Count;
                // total_w counts this doctor's rows in the whole result, so every row of the same
                // doctor gets the same value: for example, a doctor with three rows gets 3 on
                // each.
                item.total_w = listD.Count(x => x.id_doctor == item.id_doctor);
            } 

            doctor_detail.DoctorListInformation = listD;
            return doctor_detail;
        }
    
    }
}
