using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Micro.Quoter;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces.Micro;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Micro;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services.Micro
{
    public partial class QuoterDeterminationsService : IQuoterDeterminationsService
    {
        private readonly DbContextKernel _context;
        private readonly IConfiguration _config;



        private readonly ICreatePdfUtility _createPdfUtility = new ICreatePdfUtility();

        public QuoterDeterminationsService(DbContextKernel context, IConfiguration config)
        {
            _context = context;
            _config = config;
        }

        public async Task<QuoterReturn> Create(CreateQuoterModel model, int id_user)
        {
            var percent_base = 100;
            var company_data = await _context.CompanyBusinessNames.Where(x => x.id_company == model.id_company).FirstOrDefaultAsync();
            string code = "";
            DateTime date_sample = DateTime.Parse("2024-04-05");

            var lastCode = await _context.Quoter.OrderByDescending(q => q.id_quoter).FirstOrDefaultAsync();
            if (lastCode == null)
            {
                code = "COT-00001";
            }
            else
            {
                var lastCodeNumber = lastCode.code.Split("-");
                int number = int.Parse(lastCodeNumber[1]) + 1;
                code = "COT-" + number.ToString().PadLeft(5, '0');
            }
            var transaction = _context.Database.BeginTransaction();
            try
            {
                if (model.date_sample != null && model.date_sample != "")
                {
                    date_sample = DateTime.Parse(model.date_sample.ToString());
                }
                var quoter = new Quoter()
                {
                    id_user = id_user,
                    id_patient = model.id_patient == 0 ? null : model.id_patient,
                    id_company = model.id_company == 0 ? null : model.id_company,
                    id_branch = model.id_branch,
                    is_micro = true,
                    date_sample = !model.is_sampling ? null : date_sample,
                    check_sample = model.is_sampling,
                    code = code,
                    observations = model.observations.ToUpper(),
                    email = (model.id_company == 0 || model.id_company == null) ? null : company_data?.email,
                    roleUser = model.roleUser
                };

                _context.Quoter.Add(quoter);
                await _context.SaveChangesAsync();
                if (quoter.id_quoter > 0)
                {
                    if (model.list_type_samples.Count() > 0)
                    {
                        foreach (var sample in model.list_type_samples)
                        {
                            for (int s = 0; s < sample.cant; s++)
                            {
                                var quote_sample_folio = await _context.QuoterTypeSamples.OrderByDescending(x => x.created_at).FirstOrDefaultAsync();
                                var typeSample = new QuoterTypeSamples()
                                {
                                    id_mic_type_sample = sample.id,
                                    folio = "TS-" + sample.id + quoter.id_quoter + quote_sample_folio?.id_quoter_type_samples,
                                    id_quoter = quoter.id_quoter,
                                    id_sample = null,
                                    id_estatus = 1
                                };
                                _context.QuoterTypeSamples.Add(typeSample);
                                await _context.SaveChangesAsync();
                                foreach (var test in sample.list_determinations)
                                {
                                    if (test.id_profile != null && test.id_profile != 0)
                                    {
                                        var profile = await _context.Profiles
                                            .Where(x => x.id_profile == test.id_profile)
                                            .FirstOrDefaultAsync();


                                        if (profile == null)
                                        {
                                            throw new KernelNotFoundException("El perfil seleccionado no se encontro");
                                        }
                                        try
                                        {
                                            var list_nom = new List<ListNom>();

                                            if (test.list_nom.Count > 0)
                                            {
                                                foreach (var nom in test.list_nom)
                                                {
                                                    list_nom.Add(new ListNom()
                                                    {
                                                        code = nom.code,
                                                        name = nom.name
                                                    });
                                                }
                                            }

                                            var quoterProfile = new QuoterDeterminations()
                                            {
                                                id_profile = (int)test.id_profile,
                                                percentage_discount = (int)(test.discount == 0 ? 0 : test.discount),
                                                id_discount = test.id_agreement == null ? 0 : test.id_agreement,
                                                id_price = (int)test.id_price,
                                                price = test.price,
                                                price_discount = test.price_discount,
                                                discount_par = (model.id_patient == null || model.id_patient == 0) ? 0 : test.discount_par,
                                                price_discount_par = (model.id_patient == null || model.id_patient == 0) ? 0 : test.price - (test.price * (test.discount_par / percent_base)),
                                                id_estatus = 1,
                                                list_nom = JsonConvert.SerializeObject(list_nom),
                                                observations_det = test.observations_det
                                            };

                                            _context.QuoterDeterminations.Add(quoterProfile);
                                            await _context.SaveChangesAsync();

                                            var determinationDetail = new QuoterDeterDetails()
                                            {
                                                id_quoter = quoter.id_quoter,
                                                id_quoter_determination = quoterProfile.id_quoter_determination,
                                                id_quoter_type_samples = typeSample.id_quoter_type_samples,
                                                name_human = sample.name_human,
                                                paternal_surname_human = sample.paternal_human,
                                                maternal_surname_human = sample.maternal_human
                                            };

                                            _context.QuoterDeterDetails.Add(determinationDetail);
                                            await _context.SaveChangesAsync();

                                            var profEx = await _context.ProfileExams.Where(x => x.id_profile == test.id_profile).ToListAsync();

                                            if (profEx.Count > 0)
                                            {
                                                foreach (var ex in profEx)
                                                {
                                                    var id_exam = ex.id_exam;
                                                    bool is_imagenology = false;

                                                    var exam = await _context.Exams
                                                                .Include(x => x.Section)
                                                                .Where(x => x.id_exam == id_exam)
                                                                .FirstOrDefaultAsync();

                                                    if (exam == null)
                                                    {
                                                        throw new KernelConflictException("No se encontro un examen del perfil");
                                                    }

                                                    is_imagenology = exam.Section != null ? exam.Section.is_imagenology : false;

                                                    var method = await _context.ExamMethods.Where(m => m.id_exam == id_exam && m.firstOption == true).FirstOrDefaultAsync();

                                                    if (method == null && !is_imagenology)
                                                    {
                                                        throw new KernelConflictException($"No se encontro el metodo del examen: {exam.name}");
                                                    }
                                                }
                                            }

                                            else
                                            {
                                                throw new KernelNotFoundException($"No se encontraron exámenes para el perfil : {profile.name}");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            throw e;
                                        }
                                    }
                                    else if (test.id_exam != null)
                                    {
                                        var list_nom = new List<ListNom>();

                                        if(test.list_nom.Count > 0)
                                        {
                                            foreach(var nom in test.list_nom)
                                            {
                                                list_nom.Add(new ListNom()
                                                {
                                                    code = nom.code,
                                                    name = nom.name
                                                });
                                            }
                                        }
                                        bool is_imagenology = false;

                                        var exam = await _context.Exams
                                            .Include(x => x.Section)
                                            .Where(x => x.id_exam == test.id_exam)
                                            .FirstOrDefaultAsync();

                                        if (exam == null)
                                        {
                                            throw new KernelNotFoundException("No se encontro un examen");
                                        }

                                        is_imagenology = exam.Section != null ? exam.Section.is_imagenology : false;

                                        var method = await _context.ExamMethods.Where(x => x.id_exam == test.id_exam && x.firstOption == true)
                                            .FirstOrDefaultAsync();

                                        if (method == null && !is_imagenology)
                                        {
                                            throw new KernelNotFoundException("El examen " + exam.name + " no cuenta con un metodo");
                                        }
                                        
                                        try
                                        {
                                            var quoterProfile = new QuoterDeterminations()
                                            {
                                                id_exam = (int)test.id_exam,
                                                percentage_discount = (int)(test.discount == 0 ? 0 : test.discount),
                                                id_discount = test.id_agreement == null ? 0 : test.id_agreement,
                                                id_price = (int)test.id_price,
                                                price = test.price,
                                                price_discount = test.price_discount,
                                                discount_par = (model.id_patient == null || model.id_patient == 0 ) ? 0 : test.discount_par,
                                                price_discount_par = (model.id_patient == null || model.id_patient == 0) ? 0 : test.price - (test.price * (test.discount_par / percent_base)),
                                                id_estatus = 1,
                                                list_nom = JsonConvert.SerializeObject(list_nom),
                                                observations_det = test.observations_det
                                            };

                                            _context.QuoterDeterminations.Add(quoterProfile);
                                            await _context.SaveChangesAsync();

                                            var determinationDetail = new QuoterDeterDetails()
                                            {
                                                id_quoter = quoter.id_quoter,
                                                id_quoter_determination = quoterProfile.id_quoter_determination,
                                                id_quoter_type_samples = typeSample.id_quoter_type_samples,
                                                name_human = sample.name_human,
                                                paternal_surname_human = sample.paternal_human,
                                                maternal_surname_human = sample.maternal_human
                                            };

                                            _context.QuoterDeterDetails.Add(determinationDetail);
                                            await _context.SaveChangesAsync();
                                        }
                                        catch (Exception e)
                                        {
                                            throw e;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                transaction.Commit();
                return new QuoterReturn()
                {
                    id_quoter = quoter.id_quoter,
                    code = quoter.code
                };
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }
    }
}
