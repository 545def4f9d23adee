/*
 * Reads and writes micro quotes and their sampling. A quote's samples are its QuoterTypeSamples
 * rows with id_estatus 1, and each sample reaches its determinations through QuoterDeterDetails
 * links, which Determinations turns into view items for DetailQuoter and FindQuoter. SaveQuoter
 * writes the one Sampling row of a quote and then passes each sample, stamped with that row's id,
 * to SaveIndividualSample. Update rewrites the quote's fields and adds or reprices determinations
 * inside one transaction, and ListMic lists micro quotes by creation date.
 */
using Kernel.Domain.DTO.Configuration.Micro.Quoter;
using Kernel.Domain.DTO.Configuration.Quoter;
using Kernel.Domain.Exceptions;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Micro;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Kernel.Domain.Services.Micro
{
    /// <summary>
    /// The members of IQuoterDeterminationsService beside Create and ListQuoter: a micro quote's PDF,
    /// its sampling record (DetailQuoter, SaveQuoter, SaveIndividualSample, GetDataDetailSample), its
    /// edit view and update (FindQuoter, Update) and the list of micro quotes (ListMic). A quote is
    /// found by its code; its samples are its QuoterTypeSamples rows with status 1, each with the
    /// determinations QuoterDeterDetails ties to it.
    /// </summary>
    public partial class QuoterDeterminationsService
    {
        /// <summary>
        /// Checks only that a quote with the id exists, micro or not, and then hands the id,
        /// context and configuration to the PDF utility, whose string is returned unchanged.
        /// </summary>
        public async Task<string> CreatePdfQuoter(GetQuoterModel model)
        {
            var valid_quoter = await _context.Quoter.Where(x => x.id_quoter == model.id_quoter).FirstOrDefaultAsync();
            if (valid_quoter == null)
            {
                throw new KernelConflictException("No se encontro la cotización");
            }
            return await _createPdfUtility.MakeQuoter(model.id_quoter, _context, _config);
        }

        /// <summary>
        /// The sampling form of a quote on the diary of its sampling date: the diary entry, the
        /// sampling record when one was saved, and each sample with its determinations and what was
        /// recorded for it.
        /// </summary>
        public async Task<DataSampling> DetailQuoter(string code)
        {
            // FindMicroQuoter throws KernelNotFoundException when no micro quote has the code.
            var quoter = await FindMicroQuoter(code);
            // Without a sampling date there is no day to look the quote up on, so the form cannot
            // be built.
            if (quoter.date_sample == null)
            {
                throw new KernelConflictException("La cotización no tiene fecha de muestreo");
            }
            // The same yyyy-MM-dd day is used as both bounds, so ListQuoter is asked for that one
            // day and the quote is then picked from its result by id.
            string day = quoter.date_sample.Value.ToString("yyyy-MM-dd");
            var cotizacion = (await ListQuoter(day, day)).FirstOrDefault(x => x.id_quoter == quoter.id_quoter);
            // If ListQuoter does not return the quote for that day, a conflict is raised instead
            // of an empty form.
            if (cotizacion == null)
            {
                throw new KernelConflictException("La cotización no tiene muestreo pendiente");
            }

            // At most one sampling record is read per quote; it is null until SaveQuoter has run,
            // and then the form falls back to the quote's own observations.
            var sampling = await _context.MicSamplings.Where(x => x.id_quoter == quoter.id_quoter).FirstOrDefaultAsync();
            // The IVA switch and rate come from the ConfigPrices settings and are copied onto
            // every sample item; Convert gives false and 0 when a key is missing.
            bool config_iva = Convert.ToBoolean(_config["ConfigPrices:iva"]);
            double value_iva = Convert.ToDouble(_config["ConfigPrices:value"]);
            var samples = new List<ItemDetailSample>();
            // Only active samples are listed, ordered by id so the form keeps a stable order.
            var typeSamples = await _context.QuoterTypeSamples.Where(x => x.id_quoter == quoter.id_quoter && x.id_estatus == 1)
                .OrderBy(x => x.id_quoter_type_samples).ToListAsync();
            foreach (var typeSample in typeSamples)
            {
                // One query per sample; the first detail row found is used, and every detail field
                // stays null while nothing has been recorded for that sample.
                var detail = await _context.DetailSamples.Where(x => x.id_quoter_type_sample == typeSample.id_quoter_type_samples).FirstOrDefaultAsync();
                samples.Add(new ItemDetailSample
                {
                    id_quoter_type_sample = typeSample.id_quoter_type_samples,
                    id_mic_type_sample = typeSample.id_mic_type_sample,
                    folio = typeSample.folio,
                    id_quoter = quoter.id_quoter,
                    id_mic_detail_sample = detail?.id_mic_detail_sample,
                    id_mic_sampling = detail?.id_mic_sampling,
                    id_mic_site = detail?.id_mic_site,
                    id_mic_site_areas = detail?.id_mic_site_areas,
                    id_mic_sample = detail?.id_mic_sample,
                    id_patient = detail?.id_patient,
                    id_thermometer = detail?.id_thermometer,
                    temperature = detail?.temperature,
                    factor_correction = detail?.factor_correction,
                    quantity = detail?.quantity,
                    observations = detail?.observations,
                    not_collected = detail?.not_collected,
                    required_temperature = detail?.required_temperature,
                    date_collected = detail?.date_collected,
                    config_iva = config_iva,
                    value_iva = value_iva,
                    listDeterminations = await Determinations(typeSample.id_quoter_type_samples)
                });
            }

            // The signatures and sampling plan are null while no sampling record exists.
            return new DataSampling
            {
                cotizacion = cotizacion,
                observations = sampling != null ? sampling.observations : quoter.observations,
                firm_sampler = sampling?.firm_sampler,
                firm_client = sampling?.firm_client,
                firm_superv = sampling?.firm_superv,
                sampling_plan = sampling?.sampling_plan,
                samples = samples
            };
        }

        /// <summary>
        /// Saves the sampling record of the quote in cotizacion (one per quote, replaced on a second
        /// save) and then each of its samples.
        /// </summary>
        public async Task<DataSampling> SaveQuoter(DataSampling model)
        {
            // The quote is found by the id inside cotizacion, with no is_micro check.
            var quoter = await _context.Quoter.Where(x => x.id_quoter == model.cotizacion.id_quoter).FirstOrDefaultAsync();
            if (quoter == null)
            {
                throw new KernelNotFoundException("No se encontro la cotización");
            }
            // date_sampling is set only when the row is first created, so later saves keep the
            // first sampling date.
            var sampling = await _context.MicSamplings.Where(x => x.id_quoter == quoter.id_quoter).FirstOrDefaultAsync();
            if (sampling == null)
            {
                // No user is given here, so the sampler is known only by the signature.
                sampling = new Kernel.Entities.Configuration.Micro.Sampling
                {
                    id_quoter = quoter.id_quoter,
                    date_sampling = DateTime.Now
                };
                _context.MicSamplings.Add(sampling);
            }
            // The client name prefers the patient name, then the company name, then an empty
            // string: no patient and company "X" gives "X".
            sampling.name_client = model.cotizacion.name_patient ?? model.cotizacion.name_company ?? "";
            sampling.observations = model.observations;
            sampling.firm_sampler = model.firm_sampler;
            sampling.firm_client = model.firm_client;
            sampling.firm_superv = model.firm_superv;
            sampling.sampling_plan = model.sampling_plan;
            // Saved before the samples so that a new sampling row has its generated
            // id_mic_sampling to stamp on each sample below.
            await _context.SaveChangesAsync();

            // A null samples list saves only the sampling record; each sample is saved by its own
            // SaveChangesAsync with no transaction, so a sample that throws leaves the earlier
            // ones and the sampling record stored.
            foreach (var sample in model.samples ?? new List<ItemDetailSample>())
            {
                sample.id_mic_sampling = sampling.id_mic_sampling;
                await SaveIndividualSample(sample);
            }
            // The model comes back as received, with id_mic_sampling and id_mic_detail_sample
            // written into the same sample objects by the loop and by SaveIndividualSample.
            return model;
        }

        /// <summary>
        /// Records what was collected for one sample of a quote: a new detail the first time, the
        /// same detail afterwards.
        /// </summary>
        public async Task<ItemDetailSample> SaveIndividualSample(ItemDetailSample model)
        {
            // Only the existence of the quote sample is checked, not its status.
            bool exists = await _context.QuoterTypeSamples.AnyAsync(x => x.id_quoter_type_samples == model.id_quoter_type_sample);
            if (!exists)
            {
                throw new KernelNotFoundException("No se encontro la muestra de la cotización");
            }
            // A given detail id selects that row; without one, the first detail of the sample is
            // reused, so repeated saves without an id still update a single row.
            var detail = await _context.DetailSamples
                .Where(x => model.id_mic_detail_sample != null ? x.id_mic_detail_sample == model.id_mic_detail_sample : x.id_quoter_type_sample == model.id_quoter_type_sample)
                .FirstOrDefaultAsync();
            if (detail == null)
            {
                detail = new DetailSample();
                _context.DetailSamples.Add(detail);
            }
            detail.id_quoter_type_sample = model.id_quoter_type_sample;
            // A null sampling id keeps the stored one, so a caller that omits it does not detach
            // the detail from its sampling record.
            detail.id_mic_sampling = model.id_mic_sampling ?? detail.id_mic_sampling;
            // Unlike the sampling id, these fields are overwritten as sent, so a null clears a
            // stored value.
            detail.id_mic_site = model.id_mic_site;
            detail.id_mic_site_areas = model.id_mic_site_areas;
            detail.id_mic_type_sample = model.id_mic_type_sample;
            detail.id_mic_sample = model.id_mic_sample;
            detail.id_patient = model.id_patient;
            detail.id_thermometer = model.id_thermometer;
            detail.temperature = model.temperature;
            detail.factor_correction = model.factor_correction;
            detail.quantity = model.quantity;
            detail.observations = model.observations;
            detail.not_collected = model.not_collected;
            detail.required_temperature = model.required_temperature;
            // With no collection time the save time is used, so every saved detail has
            // date_collected set.
            detail.date_collected = model.date_collected ?? DateTime.Now;
            await _context.SaveChangesAsync();

            // The generated or kept ids are written back so the caller, and SaveQuoter's model,
            // can save again against the same row.
            model.id_mic_detail_sample = detail.id_mic_detail_sample;
            model.id_mic_sampling = detail.id_mic_sampling;
            return model;
        }

        /// <summary>
        /// A micro quote as it is edited: its client (the company's business names or the patient)
        /// and its samples grouped by type, each type with the determinations of its first sample.
        /// </summary>
        public async Task<FindDetailQuoter> FindQuoter(string code)
        {
            var quoter = await FindMicroQuoter(code);
            // date_sample is formatted yyyy-MM-dd or null; age reads the year of today minus the
            // birthday's ticks and subtracts 1, so someone born thirty years and a day before
            // today gets year 31 minus 1 = 30.
            var model = new FindDetailQuoter
            {
                id_quoter = quoter.id_quoter,
                id_company = quoter.id_company,
                id_patient = quoter.id_patient,
                date_sample = quoter.date_sample?.ToString("yyyy-MM-dd"),
                is_sampling = quoter.check_sample,
                id_branch = quoter.id_branch,
                observations = quoter.observations,
                company = await _context.CompanyBusinessNames.Include(x => x.Company).Where(x => x.id_company == quoter.id_company)
                    .Select(x => new DataCompany
                    {
                        id_company_business_name = x.id_company_business_name,
                        id_company = x.id_company,
                        id_state = x.id_state,
                        id_municipality = x.id_municipality,
                        id_tax_regime = x.id_tax_regime,
                        rfc = x.rfc,
                        business_name = x.business_name,
                        address = x.address,
                        colony = x.colony,
                        cp = x.cp,
                        phone = x.phone,
                        email = x.email,
                        is_default = x.is_default,
                        code = x.Company.code
                    }).ToListAsync(),
                patient = await _context.Patients.Include(x => x.Gender).Where(x => x.id_patient == quoter.id_patient)
                    .Select(x => new DataPatient
                    {
                        id_patient = x.id_patient,
                        name_patient = x.name + " " + x.paternal_surname + " " + x.maternal_surname,
                        age = DateTime.Today.AddTicks(-x.birthday.Ticks).Year - 1,
                        phone = x.phone,
                        email = x.email,
                        birthday = x.birthday.ToString("yyyy-MM-dd"),
                        gender = x.Gender.name,
                        curp = x.curp,
                        name = x.name,
                        paternal_surname = x.paternal_surname,
                        maternal_surname = x.maternal_surname,
                        code = x.code,
                        is_complete = x.is_complete,
                        membership = x.membership,
                        unique_uuid = x.unique_uuid,
                        id_social_gender_patient = x.id_social_gender_patient
                    }).ToListAsync(),
                list_type_samples = new List<ListTypeSamples>()
            };

            // Active samples with their type loaded, in id order so each group's first sample is
            // its oldest.
            var typeSamples = await _context.QuoterTypeSamples.Include(x => x.TypeSample)
                .Where(x => x.id_quoter == quoter.id_quoter && x.id_estatus == 1)
                .OrderBy(x => x.id_quoter_type_samples).ToListAsync();
            // Samples are grouped by type: a type with three samples gives one entry with cant 3,
            // described through its first sample only.
            foreach (var group in typeSamples.GroupBy(x => x.id_mic_type_sample))
            {
                // The first sample's determinations stand for the whole type, because Update adds
                // each determination to every sample of a type.
                var first = group.First();
                // The person named on the first sample's first link is used for the whole group;
                // all names are null when that sample has no determinations.
                var human = await _context.QuoterDeterDetails.Where(x => x.id_quoter_type_samples == first.id_quoter_type_samples).FirstOrDefaultAsync();
                model.list_type_samples.Add(new ListTypeSamples
                {
                    id = group.Key,
                    name_sample = first.TypeSample?.name,
                    cant = group.Count(),
                    name_human = human?.name_human,
                    paternal_human = human?.paternal_surname_human,
                    maternal_human = human?.maternal_surname_human,
                    list_determinations = await Determinations(first.id_quoter_type_samples)
                });
            }
            return model;
        }

        /// <summary>
        /// Updates a quote's client, branch, observations and sampling (its date only when
        /// updatedatesample is set). For each sample type: a type not yet in the quote gets its cant
        /// samples; a determination marked new_determination (or with no id) is added to every
        /// sample of its type; an existing one takes the new prices, discounts and observations.
        /// </summary>
        public async Task<QuoterReturn> Update(UpdateQuoter model, int id_user)
        {
            // Discounts are percentages of 100: a price of 200 with discount_par 15 gives 200 -
            // 200 * 0.15 = 170 as price_discount_par.
            var percent_base = 100;
            // Only micro quotes are updated; any other quote with the id is reported as not found.
            var quoter = await _context.Quoter.Where(x => x.id_quoter == model.id_quoter && x.is_micro == true).FirstOrDefaultAsync();
            if (quoter == null)
            {
                throw new KernelNotFoundException("No se encontro la cotización");
            }
            // An id of null or 0 means the quote has no patient: id_patient is cleared and, below,
            // every partner discount and partner price becomes 0.
            bool no_patient = model.id_patient == null || model.id_patient == 0;

            // One transaction covers the quote, its new samples and every determination change; if
            // Commit at the end is not reached, disposal rolls back every SaveChangesAsync made
            // inside it.
            using var transaction = _context.Database.BeginTransaction();
            quoter.id_patient = no_patient ? null : model.id_patient;
            // A company id of 0 is stored as null, the same way a missing patient is.
            quoter.id_company = model.id_company == 0 ? null : model.id_company;
            quoter.id_branch = model.id_branch;
            quoter.observations = model.observations?.ToUpper();
            quoter.check_sample = model.is_sampling;
            // Unless updatedatesample is set, the stored sampling date is kept; when it is set,
            // the date is cleared unless sampling is on and a date string is given, which
            // DateTime.Parse must accept.
            if (model.updatedatesample)
            {
                quoter.date_sample = model.is_sampling && !string.IsNullOrEmpty(model.date_sample) ? DateTime.Parse(model.date_sample) : null;
            }
            // The quote email follows the company: the email of its first business name, or null
            // when there is no company.
            quoter.email = quoter.id_company == null ? null
                : (await _context.CompanyBusinessNames.Where(x => x.id_company == quoter.id_company).FirstOrDefaultAsync())?.email;
            await _context.SaveChangesAsync();

            // A null list of sample types leaves only the quote fields changed.
            foreach (var sample in model.list_type_samples ?? new List<ListTypeSamples>())
            {
                // The active samples of this type already in the quote; none means the type is new
                // and gets sample.cant fresh samples.
                var typeSamples = await _context.QuoterTypeSamples
                    .Where(x => x.id_quoter == quoter.id_quoter && x.id_mic_type_sample == sample.id && x.id_estatus == 1).ToListAsync();
                bool new_type = typeSamples.Count == 0;
                // The loop runs only for a new type; for an existing type cant is ignored, so the
                // number of its samples never changes here.
                for (int s = 0; new_type && s < sample.cant; s++)
                {
                    // The folio joins "TS-", the type id, the quote id and the id of the newest
                    // row of any quote as text: type 4, quote 12 and last row 90 give TS-41290,
                    // and with no rows the last part is empty.
                    var last = await _context.QuoterTypeSamples.OrderByDescending(x => x.created_at).FirstOrDefaultAsync();
                    var typeSample = new QuoterTypeSamples
                    {
                        id_mic_type_sample = sample.id,
                        folio = "TS-" + sample.id + quoter.id_quoter + last?.id_quoter_type_samples,
                        id_quoter = quoter.id_quoter,
                        id_estatus = 1
                    };
                    _context.QuoterTypeSamples.Add(typeSample);
                    // Saved inside the loop so each new sample has its id before it joins
                    // typeSamples, to which the determinations below are attached.
                    await _context.SaveChangesAsync();
                    typeSamples.Add(typeSample);
                }

                foreach (var test in sample.list_determinations ?? new List<ListDeterminations>())
                {
                    // Without a patient the partner discount is forced to 0, and a missing value
                    // counts as 0.
                    decimal discount_par = no_patient ? 0 : test.discount_par ?? 0;
                    // An existing determination on an existing type is repriced in place; new
                    // types, determinations flagged new_determination and those without an id fall
                    // through to be created.
                    if (!new_type && !test.new_determination && test.id_quoter_determination != null)
                    {
                        var determination = await _context.QuoterDeterminations.Where(x => x.id_quoter_determination == test.id_quoter_determination).FirstOrDefaultAsync();
                        if (determination == null)
                        {
                            throw new KernelNotFoundException("No se encontro la determinación");
                        }
                        // Each sample has its own row of the determination: all of the type's samples change.
                        var ids = typeSamples.Select(x => x.id_quoter_type_samples).ToList();
                        // Takes the determinations linked to any of the type's samples that share
                        // this determination's exam and profile, so every sample's copy gets the
                        // same values.
                        var rows = await _context.QuoterDeterDetails.Where(x => ids.Contains(x.id_quoter_type_samples)).Select(x => x.Determinaciones)
                            .Where(x => x.id_exam == determination.id_exam && x.id_profile == determination.id_profile).ToListAsync();
                        foreach (var row in rows)
                        {
                            row.percentage_discount = test.discount;
                            // A missing agreement is stored as id_discount 0, here and on
                            // creation.
                            row.id_discount = test.id_agreement ?? 0;
                            row.price = test.price;
                            row.price_discount = test.price_discount;
                            row.discount_par = discount_par;
                            row.price_discount_par = no_patient ? 0 : test.price - (test.price * (discount_par / percent_base));
                            row.observations_det = test.observations_det;
                        }
                        await _context.SaveChangesAsync();
                        continue;
                    }

                    // A profile id other than 0 must name an existing profile; otherwise the exam
                    // id must be set and exist, so id_profile 0 with id_exam 7 checks exam 7.
                    bool known = test.id_profile != null && test.id_profile != 0
                        ? await _context.Profiles.AnyAsync(x => x.id_profile == test.id_profile)
                        : test.id_exam != null && await _context.Exams.AnyAsync(x => x.id_exam == test.id_exam);
                    if (!known)
                    {
                        throw new KernelNotFoundException("No se encontro el examen o perfil de la determinación");
                    }
                    // One new determination row and one link per sample of the type, so a type
                    // with three samples gets three copies.
                    foreach (var typeSample in typeSamples)
                    {
                        // A profile id other than 0 wins and leaves id_exam null; id_price must be
                        // set, since casting a null id_price throws; list_nom is stored as JSON, a
                        // null list as an empty array.
                        var determination = new QuoterDeterminations
                        {
                            id_profile = test.id_profile != null && test.id_profile != 0 ? test.id_profile : null,
                            id_exam = test.id_profile != null && test.id_profile != 0 ? null : test.id_exam,
                            percentage_discount = test.discount,
                            id_discount = test.id_agreement ?? 0,
                            id_price = (int)test.id_price,
                            price = test.price,
                            price_discount = test.price_discount,
                            discount_par = discount_par,
                            price_discount_par = no_patient ? 0 : test.price - (test.price * (discount_par / percent_base)),
                            id_estatus = 1,
                            list_nom = JsonConvert.SerializeObject(test.list_nom ?? new List<ListNom>()),
                            observations_det = test.observations_det
                        };
                        _context.QuoterDeterminations.Add(determination);
                        // Saved first so the determination has its id for the link row that
                        // follows.
                        await _context.SaveChangesAsync();
                        // The link carries the person names sent with the sample type entry.
                        _context.QuoterDeterDetails.Add(new QuoterDeterDetails
                        {
                            id_quoter = quoter.id_quoter,
                            id_quoter_determination = determination.id_quoter_determination,
                            id_quoter_type_samples = typeSample.id_quoter_type_samples,
                            name_human = sample.name_human,
                            paternal_surname_human = sample.paternal_human,
                            maternal_surname_human = sample.maternal_human
                        });
                        await _context.SaveChangesAsync();
                    }
                }
            }
            // Nothing from this call is kept unless this line is reached.
            transaction.Commit();
            return new QuoterReturn { id_quoter = quoter.id_quoter, code = quoter.code };
        }

        /// <summary>
        /// One recorded sample as reception sees it: where and from whom it was taken, and the
        /// checks made when it arrived.
        /// </summary>
        public async Task<RespItemDetailSample> GetDataDetailSample(int id_mic_detail_sample)
        {
            // Loads the detail with its sample, site, area, type, micro sample and patient; any of
            // them may be missing and then yields null below.
            var detail = await _context.DetailSamples.Include(x => x.QuoterTypeSample).Include(x => x.Sites).Include(x => x.SitesAreas)
                .Include(x => x.TypeSamples).Include(x => x.SampleMic).Include(x => x.Patient)
                .Where(x => x.id_mic_detail_sample == id_mic_detail_sample).FirstOrDefaultAsync();
            if (detail == null)
            {
                throw new KernelNotFoundException("No se encontro la muestra");
            }
            // id_mic_sampling becomes 0 when the detail has no sampling record, and the patient
            // name is its three parts joined by spaces.
            return new RespItemDetailSample
            {
                id_mic_detail_sample = detail.id_mic_detail_sample,
                id_quoter_type_sample = detail.id_quoter_type_sample,
                id_mic_sampling = detail.id_mic_sampling ?? 0,
                site = detail.Sites?.name,
                area = detail.SitesAreas?.name,
                type_sample = detail.TypeSamples?.name,
                sample = detail.SampleMic?.name,
                patient = detail.Patient == null ? null : detail.Patient.name + " " + detail.Patient.paternal_surname + " " + detail.Patient.maternal_surname,
                birthday = detail.Patient?.birthday.ToString("yyyy-MM-dd"),
                id_gender = detail.Patient?.id_gender,
                temperature = detail.temperature,
                temperature_send = detail.temperature_send,
                comply_temperature_send = detail.comply_temperature_send,
                temperature_corrected_send = detail.temperature_corrected_send,
                identification_send = detail.identification_send,
                container_send = detail.container_send,
                quantity_send = detail.quantity_send,
                comments = detail.comments,
                quantity = detail.quantity,
                observations = detail.observations,
                folio = detail.QuoterTypeSample?.folio,
                date_collected = detail.date_collected
            };
        }

        /// <summary>
        /// Micro quotes, newest first, made from date_from (its start) to date_to (its whole day);
        /// either bound may be left out.
        /// </summary>
        public async Task<List<ListQuoterMicViewModel>> ListMic(string date_from = null, string date_to = null)
        {
            // Only micro quotes are listed; with neither bound, all of them are returned.
            var query = _context.Quoter.Where(x => x.is_micro == true);
            if (!string.IsNullOrEmpty(date_from))
            {
                // The lower bound is compared as parsed, so a plain date starts at midnight of
                // that day.
                var from = DateTime.Parse(date_from);
                query = query.Where(x => x.created_at >= from);
            }
            if (!string.IsNullOrEmpty(date_to))
            {
                // The upper bound is widened to the last tick of its day, so a quote made at any
                // time on date_to is included.
                var to = DateTime.Parse(date_to).Date.AddDays(1).AddTicks(-1);
                query = query.Where(x => x.created_at <= to);
            }
            // The names come from the quote when it has no patient and from the patient otherwise;
            // status turns true once used_at is set, and company is looked up by id, null when
            // none matches.
            return await query.OrderByDescending(x => x.created_at)
                .Select(x => new ListQuoterMicViewModel
                {
                    id_quoter = x.id_quoter,
                    id_user = x.id_user,
                    íd_patient = x.id_patient,
                    id_branch = x.id_branch,
                    code = x.code,
                    name = x.id_patient == null ? x.name : x.Patient.name,
                    paternal_surname = x.id_patient == null ? x.paternal_surname : x.Patient.paternal_surname,
                    maternal_surname = x.id_patient == null ? x.maternal_surname : x.Patient.maternal_surname,
                    name_user = x.User.name + " " + x.User.paternal_surname + " " + x.User.maternal_surname,
                    nameUser = x.User.username,
                    branch = x.Branch.name,
                    observations = x.observations,
                    date = x.created_at.Date.ToString("dd/MM/yyyy"),
                    use_admision = x.used_at != null ? x.used_at.Value.Date.ToString("dd/MM/yyyy") : null,
                    status = x.used_at != null,
                    is_micro = x.is_micro,
                    company = _context.Company.Where(c => c.id_company == x.id_company).Select(c => c.name).FirstOrDefault()
                }).ToListAsync();
        }

        /// <summary>
        /// The code is upper-cased before matching, so "q12" and "Q12" find the same quote; only
        /// quotes with is_micro set match, and the first one found is returned.
        /// </summary>
        private async Task<Quoter> FindMicroQuoter(string code)
        {
            var quoter = await _context.Quoter.Where(x => x.code == code.ToUpper() && x.is_micro == true).FirstOrDefaultAsync();
            if (quoter == null)
            {
                throw new KernelNotFoundException("El código ingresado no existe en las cotizaciones");
            }
            return quoter;
        }

        /// <summary>
        /// Lists the determinations linked to one quote sample in link order, naming each by its
        /// exam when it has one and otherwise by its profile.
        /// </summary>
        private async Task<List<ListDeterminations>> Determinations(int id_quoter_type_samples)
        {
            var determinations = await _context.QuoterDeterDetails.Include(x => x.Determinaciones).ThenInclude(x => x.Exam)
                .Include(x => x.Determinaciones).ThenInclude(x => x.Profile)
                .Where(x => x.id_quoter_type_samples == id_quoter_type_samples)
                .OrderBy(x => x.id_quoter_deter_detail)
                .Select(x => x.Determinaciones).ToListAsync();
            // id_discount is returned as id_agreement, the field Update reads it back from;
            // discount is 0 when no percentage is stored, is_curve is null for exam
            // determinations, and an empty list_nom gives an empty list.
            return determinations.Select(d => new ListDeterminations
            {
                id_quoter_determination = d.id_quoter_determination,
                id_exam = d.id_exam,
                id_profile = d.id_profile,
                id_price = d.id_price,
                price = d.price,
                price_discount = d.price_discount,
                id_agreement = d.id_discount,
                discount = d.percentage_discount ?? 0,
                discount_par = d.discount_par,
                price_discount_par = d.price_discount_par,
                name = d.Exam != null ? d.Exam.name : d.Profile?.name,
                code = d.Exam != null ? d.Exam.code : d.Profile?.code,
                abbreviation = d.Exam != null ? d.Exam.abbreviation : d.Profile?.abbreviation,
                is_curve = d.Profile?.is_curve,
                list_nom = string.IsNullOrEmpty(d.list_nom) ? new List<ListNom>() : JsonConvert.DeserializeObject<List<ListNom>>(d.list_nom),
                observations_det = d.observations_det
            }).ToList();
        }
    }
}
