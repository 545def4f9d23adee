/*
 * Builds a summary of each active commercial line whose IsRegulado flag is off, paired with the
 * profile of its latest price. For every line it first finds the newest Price by CreateAt. Only
 * then does it look up the newest active ProfilePrice of that price. Both queries run once per
 * line, one after the other.
 */
using Kernel.Domain.Interfaces;
using Kernel.Domain.DTO.Configuration.Profiles;
using Microsoft.EntityFrameworkCore;
using Kernel.Entities.Configuration;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;

namespace Kernel.Domain.Services
{
    public partial class ProfileService : IProfileService
    {
        public async Task<List<ProfileViewModel>> GetSummary()
        {
            List<ProfileViewModel> ViewModels = new List<ProfileViewModel>();
            // Result order follows what GetAll returns, and every line yields a view model, even
            // one with no price or profile.
            List<CommercialLine> CommercialLines = await _unitOfWork.CommercialLine.GetAll(x => x.Active && !x.IsRegulado);

            foreach (var item in CommercialLines)
            {
                ProfileViewModel vm = new ProfileViewModel();
                List<PriceProfileViewModel> priceProfiles = new List<PriceProfileViewModel>();

                var price = await (from p in _context.Prices
                                   where p.CommercialLineId == item.Id
                                   orderby p.CreateAt descending
                                   select p).FirstOrDefaultAsync();

                // Skipped when the line has no price, because price.Id would otherwise be read
                // from null.
                var profile = price == null ? null : await (from p in _context.ProfilePrices
                                     where p.PriceId == price.Id && p.Active == true
                                     orderby p.CreateAt descending
                                     select p).FirstOrDefaultAsync();

                if (profile != null)
                {
                    int horario = 24;
                    if (profile.DailyCurve)
                        horario = 96;

                    // At most one entry is added, so Price holds zero or one item; Data keeps only
                    // the date part of DateTime.
                    priceProfiles.Add(new PriceProfileViewModel()
                    {
                        HoraInicio = profile.PeriodStart,
                        HoraFim = profile.PeriodEnd,
                        DiasSemana = profile.WeekDays,
                        Mes = profile.Month,
                        MesesAplicacao = profile.ApplicationMonth,
                        Ano = profile.Year,
                        HorarioEX = horario,
                        Data = profile.DateTime.Date,
                        UpdateAt = profile.UpdateAt
                    });
                }

                vm.Price = priceProfiles;
                vm.Id = item.Id;
                vm.Name = item.Name;
                ViewModels.Add(vm);
            }

            return ViewModels;
        }
    }
}
