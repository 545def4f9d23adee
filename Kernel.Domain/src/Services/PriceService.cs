/*
 * Stores and lists prices, each tied to an exam or a profile and owned by either a rate or an
 * external laboratory, with a validity window from "from" to "to" where a null "to" means no end.
 * Create and Update stop windows from overlapping: the price in force at the new start is closed
 * one second before it, and the new or edited price is capped one second before the next later
 * price. List and ListPrice read the current and future prices of one rate, filter and page them,
 * and attach curve prices to profile rows; ListPrice also adds tax settings read from
 * configuration. Delete removes one row by id, GetTimes returns the Times rows as select items,
 * and every method works through the one injected DbContextKernel.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Price;
using Kernel.Domain.DTO.Configuration.Selects;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Microsoft.Extensions.Configuration;

namespace Kernel.Domain.Services
{
    public class PriceService : IPriceService
    {
        /// <summary>
        /// Entities read through this context stay tracked, so the changes to price_old and profile
        /// in Create and Update are written by the next SaveChangesAsync.
        /// </summary>
        private readonly DbContextKernel _context;
        /// <summary>
        /// Read only by ListPrice, for the keys ConfigPrices:iva and ConfigPrices:value.
        /// </summary>
        private readonly IConfiguration _config;

        public PriceService(DbContextKernel context, IConfiguration config)
        {
            _context = context;
            _config = config;
        }

        /// <summary>
        /// Checks the exam, closes the price it replaces, caps an open end, then inserts the price
        /// and its curve prices, saving after each step.
        /// </summary>
        public async Task Create(CreateViewModel model)
        {
            // An id of 0 means no exam; the same 0 to null mapping is applied to id_exam and
            // id_profile in every query and on the saved row.
            if (model.id_exam != 0)
            {
                Exam? exam = await _context.Exams.Where(x => x.id_exam == model.id_exam).FirstOrDefaultAsync();

                // If no exam row matches the id, the reference check is skipped and creation goes
                // on.
                if (exam != null && exam.is_referenced) 
                {
                    if (!model.id_external_laboratory.HasValue)
                    {
                        throw new KernelConflictException("El examen seleccionado es de referencia, " +
                            "selecciona catalogos -> Laboratorios externos y asigna un precio.");
                    }
                }
            }

            // Finds the price already in force at model.from for the same owner and the same exam
            // or panel: with an id_rate it matches on the rate, otherwise on the external
            // laboratory. It must start on or before model.from (one starting at the same instant is
            // closed before its start, so the new one replaces it) and not have ended before it, and
            // the newest such start wins.
            Price? price_old = await _context.Price
                .Where(p => (model.id_rate != null ? p.id_rate == model.id_rate : p.id_external_laboratory == model.id_external_laboratory) &&
                p.from <= model.from && (p.to == null || p.to >= model.from) &&
                p.id_exam == (model.id_exam == 0 ? null : model.id_exam) &&
                p.id_profile == (model.id_profile == 0 ? null : model.id_profile))
                .OrderByDescending(p => p.from)
                .FirstOrDefaultAsync();

            if (price_old is not null)
            {
                // With a new price starting at 10:00:00, the old one gets to = 09:59:59; this is
                // saved before the new row is added.
                price_old.to = model.from.AddSeconds(value: -1);
                await _context.SaveChangesAsync();
            }

            // An open-ended price is capped just before a later price that already exists, so it
            // does not run over it. This lookup matches the same owner as above and takes the
            // earliest later price.
            if (model.to == null) {
                // Runs only when no end was given, so an explicit model.to is stored as sent, even
                // past a later price.
                Price? price_last = await _context.Price
                .Where(p => (model.id_rate != null ? p.id_rate == model.id_rate : p.id_external_laboratory == model.id_external_laboratory) && p.id_exam == (model.id_exam == 0 ? null : model.id_exam) &&
                p.id_profile == (model.id_profile == 0 ? null : model.id_profile) &&
                p.from > model.from)
                .OrderBy(p => p.from)
                .FirstOrDefaultAsync();

                if (price_last is not null)
                {
                    // With a later price starting at 12:00:00, the new price ends at 11:59:59.
                    model.to = price_last.from.AddSeconds(value: -1);
                }
                else
                {
                    model.to = null;
                }
            }

            try
            {
                // id_rate and id_external_laboratory are copied as given, so the row's owner is
                // whichever of them the caller set.
                Price item = new()
                {
                    id_rate = model.id_rate,
                    id_profile = model.id_profile == 0? null: model.id_profile,
                    id_exam = model.id_exam == 0 ? null : model.id_exam,
                    id_external_laboratory = model.id_external_laboratory,
                    price = model.price,
                    from = model.from,
                    to = model.to,
                };
                _context.Price.Add(item);
                // Saving here fills item.id_price with the generated key, which each curve row
                // below needs.
                await _context.SaveChangesAsync();

                // Each curve is saved on its own, and its decimal price is narrowed to float for
                // the ProfileCurvePrice column.
                if (model.curves != null) {
                    foreach (var item_curve in model.curves) 
                    {
                        ProfileCurvePrice curve = new()
                        {
                            id_price = item.id_price,
                            number_sampling = item_curve.number_sampling,
                            price = (float) item_curve.price
                        };
                        _context.ProfileCurvePrices.Add(curve);
                        await _context.SaveChangesAsync();
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Removes only the matching row; the windows of neighbouring prices are not widened to
        /// fill the gap it leaves.
        /// </summary>
        public async Task Delete(int id_price)
        {
            Price? profile = await _context.Price.Where(p => p.id_price == id_price).FirstOrDefaultAsync();

            if (profile == null)
            {
                throw new KernelNotFoundException();
            }

            _context.Price.Remove(profile);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Returns one page of the rate's prices that have not ended, sorted by exam, then profile,
        /// then start.
        /// </summary>
        public async Task<PageResult<PriceViewModel>> List(int id_rate, IPaginationUtility pagination, string search = null)
        {
            PageResult<PriceViewModel> pageResult = new();
            List<PriceViewModel> results = new();

            // Dates are turned into strings here and parsed again in the second projection; "Sin
            // definir" stands for an open end and is never parsed.
            IQueryable<PriceViewModel> query = _context.Price.Include(p => p.Exam).Include(p => p.Profile).Where(p => p.id_rate == id_rate && 
            (p.from >= DateTime.Now || (p.to == null || p.to.Value >= DateTime.Now))).Select(p => new PriceViewModel()
            {
                id_rate = (int) p.id_rate,
                id_price = p.id_price,
                id_exam = p.id_exam,
                id_profile = p.id_profile,
                price = p.price,
                from = p.from.ToString(),
                to = p.to == null ? "Sin definir" : p.to.Value.ToString(),
                name_exam = p.Exam == null ? "" : p.Exam.code +" "+ p.Exam.name.ToUpper(),
                name_profile = p.Profile == null? "": p.Profile.abbreviation + " " + p.Profile.name.ToUpper(),
            }).OrderBy(p => p.id_exam).ThenBy(p => p.id_profile).ThenBy(p => p.from).AsQueryable();

            // Drops rows with neither an exam nor a profile name, such as prices linked to
            // neither.
            query = query.Where(x => x.name_exam != "" || x.name_profile != "");

            // IsNullOrWhiteSpace already covers the empty case, so a search of only spaces applies
            // no filter; matching ignores case.
            if (!string.IsNullOrEmpty(search) && !string.IsNullOrWhiteSpace(search))
            {
                query = query.Where(p => p.name_exam.ToLower().Contains(search.ToLower()) || p.name_profile.ToLower().Contains(search.ToLower()));
            }

            // Counted before paging, so total_records and the page numbers reflect every match,
            // not just this page.
            int records_count = await query.CountAsync();

            if (pagination.EnablePagination)
            {
                query = query.Skip(pagination.Skip()).Take(pagination.Take());
            }

            // Reformats both dates as yyyy-MM-dd HH:mm:ss, e.g. a start of 10:00 shows as "...
            // 10:00:00".
            results = await query.Select(p => new PriceViewModel()
            {
                id_rate = p.id_rate,
                id_price = p.id_price,
                id_exam = p.id_exam,
                id_profile = p.id_profile,
                price = p.price,
                from = DateTime.Parse(p.from).ToString("yyyy-MM-dd HH:mm:ss"),
                to = p.to != "Sin definir" ? DateTime.Parse(p.to).ToString("yyyy-MM-dd HH:mm:ss") : "Sin definir",
                name_exam = p.name_exam.ToUpper(),
                name_profile = p.name_profile.ToUpper()
            }).ToListAsync();

            // Runs one query per profile row to load its curve prices in number_sampling order;
            // exam rows get no curvePrices.
            foreach (PriceViewModel item in results) 
            {
                if (item.id_profile != null) {
                    var curves = await _context.ProfileCurvePrices.Include(x => x.Prices).ThenInclude(x => x.Profile).Where(x => x.id_price == item.id_price).Select(x =>
                        new CurvePriceViewModel()
                        {
                            id_profile_curve_price = x.id_profile_curve_price,
                            id_price = x.id_price,
                            number_sampling = x.number_sampling,
                            name_profile = x.Prices.Profile.name,
                            price = Convert.ToDecimal(x.price)
                        }).OrderBy(x => x.number_sampling).ToListAsync();
                    item.curvePrices = curves;
                }
            }

            // result_count is the size of this page, while total_records counts all matches;
            // without pagination there is one page and no next or previous page.
            pageResult.result_count = results.Count();
            pageResult.results = results;
            pageResult.next_page = pagination.EnablePagination ? pagination.NextPage(records_count) : null;
            pageResult.prev_page = pagination.EnablePagination ? pagination.PrevPage() : null;
            pageResult.total_pages = (pagination.EnablePagination) ? pagination.TotalPage(records_count) : 1;
            pageResult.total_records = records_count;
            return pageResult;
        }

        /// <summary>
        /// Moves an existing price's window and values, keeping its owner, and recomputes its end
        /// from the later prices.
        /// </summary>
        public async Task Update(UpdateViewModel model)
        {
            Price? profile = await _context.Price.Where(p => p.id_price == model.id_price).FirstOrDefaultAsync();

            if (profile == null)
            {
                throw new KernelNotFoundException();
            }

            var dateTimeNow = DateTime.Now;

            // A start earlier than the current local time is rejected, so an edited price can only
            // start now or later.
            if (model.from < dateTimeNow)
            {
                throw new KernelConflictException();
            }

            // Like Create, this lookup matches the edited row's owner (its rate, or its external
            // laboratory when it has no rate) and skips the edited row and prices already ended.
            Price? price_old = await _context.Price
               .Where(p => (profile.id_rate != null ? p.id_rate == profile.id_rate : p.id_external_laboratory == profile.id_external_laboratory) && p.id_price != profile.id_price && p.from <= model.from && (p.to == null || p.to >= model.from) &&
               p.id_exam == (model.id_exam == 0 ? null : model.id_exam) &&
               p.id_profile == (model.id_profile == 0 ? null : model.id_profile))
               .OrderByDescending(p => p.from).FirstOrDefaultAsync();

            // Same closing rule as in Create: the price in force at the new start ends one second
            // before it.
            if (price_old is not null)
            {
                price_old.to = model.from.AddSeconds(value: -1);
                await _context.SaveChangesAsync();
            }

            // Unlike Create, this runs every time, so any model.to sent by the caller is replaced
            // by the cap or by null.
            Price? price_last = await _context.Price
                .Where(p => (profile.id_rate != null ? p.id_rate == profile.id_rate : p.id_external_laboratory == profile.id_external_laboratory) && p.id_exam == (model.id_exam == 0 ? null : model.id_exam) &&
                p.id_profile == (model.id_profile == 0 ? null : model.id_profile) && p.from > model.from && p.id_price != model.id_price)
                .OrderBy(p => p.from)
                .FirstOrDefaultAsync();

            if (price_last is not null)
            {
                model.to = price_last.from.AddSeconds(value: -1);
            }
            else
            {
                model.to = null;
            }

            // Only exam, profile, price and window change; id_rate and id_external_laboratory stay
            // as stored.
            profile.id_exam = model.id_exam == 0? null : model.id_exam;
            profile.id_profile = model.id_profile == 0 ? null : model.id_profile;
            profile.price = model.price;
            profile.from = model.from;
            profile.to = model.to;

            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Maps every Times row to a select item, with its id as the string value, in the order the
        /// database returns it.
        /// </summary>
        public async Task<List<SelectItem>> GetTimes()
        {
            return await _context.Times.Select(x => new SelectItem
            {
                label = x.name,
                value = x.id_time.ToString(),
            }).ToListAsync();
        }

        /// <summary>
        /// Same filter, search, paging and curve loading as List, with the tax settings copied onto
        /// every row.
        /// </summary>
        public async Task<PageResult<PriceDashboardViewModel>> ListPrice(int id_rate, IPaginationUtility pagination, string search = null)
        {
            PageResult<PriceDashboardViewModel> pageResult = new();
            List<PriceDashboardViewModel> results = new();

            // Convert.ToBoolean gives false for a missing key and throws on text other than true
            // or false.
            var config_tax = Convert.ToBoolean(_config["ConfigPrices:iva"]);

            // A missing key gives 0; the text is parsed with the current culture's number format,
            // and text that isn't a number throws.
            var value_tax = Convert.ToDouble(_config["ConfigPrices:value"]);

            IQueryable<PriceDashboardViewModel> query = _context.Price.Include(p => p.Exam).Include(p => p.Profile).Where(p => p.id_rate == id_rate &&
            (p.from >= DateTime.Now || (p.to == null || p.to.Value >= DateTime.Now))).Select(p => new PriceDashboardViewModel()
            {
                id_rate = (int)p.id_rate,
                id_price = p.id_price,
                id_exam = p.id_exam,
                id_profile = p.id_profile,
                price = p.price,
                from = p.from.ToString(),
                to = p.to == null ? "Sin definir" : p.to.Value.ToString(),
                name_exam = p.Exam == null ? "" : p.Exam.code + " " + p.Exam.name.ToUpper(),
                name_profile = p.Profile == null ? "" : p.Profile.abbreviation + " " + p.Profile.name.ToUpper(),
                config_iva = config_tax,
                value_iva = value_tax
            }).OrderBy(p => p.id_exam).ThenBy(p => p.id_profile).ThenBy(p => p.from).AsQueryable();

            query = query.Where(x => x.name_exam != "" || x.name_profile != "");

            if (!string.IsNullOrEmpty(search) && !string.IsNullOrWhiteSpace(search))
            {
                query = query.Where(p => p.name_exam.ToLower().Contains(search.ToLower()) || p.name_profile.ToLower().Contains(search.ToLower()));
            }

            int records_count = await query.CountAsync();

            if (pagination.EnablePagination)
            {
                query = query.Skip(pagination.Skip()).Take(pagination.Take());
            }

            // The tax values must be set again here because this projection builds new view
            // models.
            results = await query.Select(p => new PriceDashboardViewModel()
            {
                id_rate = p.id_rate,
                id_price = p.id_price,
                id_exam = p.id_exam,
                id_profile = p.id_profile,
                price = p.price,
                from = DateTime.Parse(p.from).ToString("yyyy-MM-dd HH:mm:ss"),
                to = p.to != "Sin definir" ? DateTime.Parse(p.to).ToString("yyyy-MM-dd HH:mm:ss") : "Sin definir",
                name_exam = p.name_exam.ToUpper(),
                name_profile = p.name_profile.ToUpper(),
                config_iva = config_tax,
                value_iva = value_tax
            }).ToListAsync();

            // As in List, one query per profile row loads its curve prices.
            foreach (PriceDashboardViewModel item in results)
            {
                if (item.id_profile != null)
                {
                    var curves = await _context.ProfileCurvePrices.Include(x => x.Prices).ThenInclude(x => x.Profile).Where(x => x.id_price == item.id_price).Select(x =>
                        new CurvePriceViewModel()
                        {
                            id_profile_curve_price = x.id_profile_curve_price,
                            id_price = x.id_price,
                            number_sampling = x.number_sampling,
                            name_profile = x.Prices.Profile.name,
                            price = Convert.ToDecimal(x.price)
                        }).OrderBy(x => x.number_sampling).ToListAsync();
                    item.curvePrices = curves;
                }
            }

            // Paging fields follow the same rules as in List.
            pageResult.result_count = results.Count();
            pageResult.results = results;
            pageResult.next_page = pagination.EnablePagination ? pagination.NextPage(records_count) : null;
            pageResult.prev_page = pagination.EnablePagination ? pagination.PrevPage() : null;
            pageResult.total_pages = (pagination.EnablePagination) ? pagination.TotalPage(records_count) : 1;
            pageResult.total_records = records_count;
            return pageResult;
        }
    }
}
