/*
 * Reads agreements and builds a yearly month-by-month status report from repository data.
 * GetAgreement loads an agreement's workflow for the enterprise and business-unit levels and
 * returns it with its nested lists put in sequence order. GetSeriesAgreementStatus reads the
 * agreement and its periods, pulls metric records for the current calendar year, and groups them
 * by month. It pairs each month with quarterly and yearly goals from business-unit targets in
 * force today, and turns the results into twelve named month rows. HasDefaultAgreement passes a
 * workspace check through to the notification repository, and the methods share nothing but the
 * repositories the class holds.
 */
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Kernel.Entities.Utils;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.QueryFilter;

namespace Kernel.Domain.Services
{
    public partial class AgreementService : IAgreementService
    {
        /// <summary>
        /// Returns the repository's agreement with sections, rows, graphics and series each sorted
        /// ascending by sequence, one level inside the other, so callers get them in display order.
        /// Each list is replaced by a new sorted list. OrderBy is stable, so items with equal
        /// sequence keep the repository's order. A null agreement or a null nested list from the
        /// repository makes this method throw a NullReferenceException.
        /// </summary>
        public async Task<AgreementDetail> GetAgreement(int id_agreement, int id_workspace)
        {

            // The repository query receives only the enterprise and business-unit levels.
            List<int> levels = new List<int>();
            levels.Add((int)ELevelType.ENTERPRISE);
            levels.Add((int)ELevelType.BUSINESS_UNIT);

            var agreement = await this._agreementRepository.GetAgreementWorkflow(id_agreement, id_workspace,levels);

            agreement.sections = agreement.sections.OrderBy(o => o.sequence).ToList();

            foreach (var section in agreement.sections)
            {
                section.rows = section.rows.OrderBy(o => o.sequence).ToList();

                foreach (var row in section.rows)
                {
                    row.graphics = row.graphics.OrderBy(o => o.sequence).ToList();

                    foreach(var graphic in row.graphics)
                    {

                        graphic.series = graphic.series.OrderBy(o => o.sequence).ToList();

                    }

                }
            }

            return agreement;
        }

        /// <summary>
        /// Builds one report row per month of the current calendar year. It returns an empty list
        /// when the agreement or its periods come back null. Otherwise each month entry gets a
        /// quarter goal and the year's goal. For each goal it gets a progress ratio, which is the
        /// goal divided by the month's total, and a result, which is the goal minus that total.
        /// Today's date decides both the year reported and which targets apply.
        /// </summary>
        public async Task<List<ReportSeriesAgreementStatus>> GetSeriesAgreementStatus(int id_agreement)
        {
            // The pattern is filled with a year to give the first day of that year, which is then
            // parsed back into a DateTime.
            var formatSource = "{0}-01-01";
            DateTime startDate;
            DateTime endDate;
            // Both goals live outside the loop, so a month that matches no quarter branch reuses
            // the previous entry's goals. After the loop, yearlyGoal holds the last entry's value,
            // which every row then reports.
            decimal quarterGoal = 0.00M;
            decimal yearlyGoal = 0.00M;
            // These five lists are filled in lockstep, one item per dataForMonths entry, so index
            // i in each of them refers to the same month entry.
            List<decimal> quarterPercentageProgress = new List<decimal>();
            List<decimal> monthsPercentageProgress = new List<decimal>();
            List<decimal> quarterResults = new List<decimal>();
            List<decimal> monthsResults = new List<decimal>();
            List<decimal> quarterGoals = new List<decimal>();




            var agreement = await this._agreementRepository.GetEntity(id_agreement);

            if (agreement == null)
            {
                return new List<ReportSeriesAgreementStatus>();
            }

            // Periods are only checked for null here. A null result ends the method with an empty
            // report.
            var periods = await this._agreementPeriodRepository.GetPeriodsController(id_agreement);

            if (periods == null)
            {
                return new List<ReportSeriesAgreementStatus>();
            }

            // The report year is the year of DateTime.Today, not a year stored on the agreement.
            var year = DateTime.Today.Year;

            // startDate is January 1 of this year and endDate is January 1 of next year, so the
            // range spans the whole year. Whether endDate itself is included depends on the
            // repository query.
            startDate = DateTime.Parse(string.Format(formatSource,year));
            endDate = DateTime.Parse(string.Format(formatSource,year + 1));

            var seriesInformation = await this._agreementRepository.GetInformationOfSelectedSeries((int)agreement.id_agreement, startDate, endDate);

            // Records are first grouped by month and project. Those groups are then grouped again
            // by month and by the num_valor of each group's first record, and that value becomes
            // proyecto_meta. A month whose projects differ in that value yields two entries, which
            // shifts every later row index. Entries are sorted by month, so the rows follow month
            // order only when each month yields exactly one entry.
            var dataForMonths = seriesInformation
                .GroupBy(g => new { g.dim_tiempo.mes, g.dim_proyecto.num_proyecto })
                .GroupBy(g => new { g.Key.mes, g.First().num_valor })
                .Select(s => new DataListForStatus
                {
                    mes = (int)s.Key.mes,
                    proyecto_meta = s.Key.num_valor,
                    agrupado = s.ToList()
                }).OrderBy(s => s.mes).ToList();

            //Obteniendo los procesos a los cuales le pertenecen las series seleccionadas
            var dataForProcess = await this.GetSeriesByProcess(agreement.id_workspace, year);

            // Target ids come from the business-unit level filter, and GetGoalsBetween receives
            // today's date, so only targets the repository finds in force today are used.
            var targets = await this._agreementRepository.GetGoalsBetween
                (await this._levelRepository.GetIdLevelByFilter(new LevelQueryFilter 
                { 
                    agreement_levels = new List<int> 
                    { 
                        (int)ELevelType.BUSINESS_UNIT
                    } 
                }), DateTime.Today);

            // Months below 3 take the first-quarter target, 3 to 5 the second, 6 to 8 the third,
            // and 9 to 11 the fourth. For example, month 4 looks up num_meta 2 with num_trimestre
            // 2. A month of 12 or more matches no branch and keeps the previous entry's goals, or
            // 0 if it is the first entry.
            foreach(var serie in dataForMonths)
            {
                // This if stands alone, and the three ranges below form their own else-if chain.
                // The ranges do not overlap, so at most one branch runs per entry.
                if(serie.mes < 3)
                {
                    // A goal with no matching target is 0.
                    quarterGoal = targets
                        .FirstOrDefault(f => f.num_meta == 1 && f.num_trimestre == 1)?.num_valor ?? 0;
                    // The yearly goal is the target with no num_meta, num_trimestre 4 and num_anio
                    // equal to the report year. The same lookup repeats in every branch, so the
                    // quarter branch chosen does not change it.
                    yearlyGoal = targets
                        .FirstOrDefault(f => f.num_meta == null && f.num_trimestre == 4 && f.num_anio == year)?.num_valor ?? 0;
                }
                if(serie.mes >= 3 && serie.mes < 6)
                {
                    quarterGoal = targets
                        .FirstOrDefault(f => f.num_meta == 2 && f.num_trimestre == 2)?.num_valor ?? 0;
                    yearlyGoal = targets
                        .FirstOrDefault(f => f.num_meta == null && f.num_trimestre == 4 && f.num_anio == year)?.num_valor ?? 0;
                }
                else if(serie.mes >= 6 && serie.mes < 9)
                {
                    quarterGoal = targets
                       .FirstOrDefault(f => f.num_meta == 3 && f.num_trimestre == 3)?.num_valor ?? 0;
                    yearlyGoal = targets
                        .FirstOrDefault(f => f.num_meta == null && f.num_trimestre == 4 && f.num_anio == year)?.num_valor ?? 0;
                }
                else if(serie.mes >= 9 && serie.mes < 12)
                {
                    quarterGoal = targets
                       .FirstOrDefault(f => f.num_meta == 4 && f.num_trimestre == 4)?.num_valor ?? 0;
                    yearlyGoal = targets
                        .FirstOrDefault(f => f.num_meta == null && f.num_trimestre == 4 && f.num_anio == year)?.num_valor ?? 0;
                }

                // When the flag is true, the month total is the plain sum of num_valor_proyecto.
                // Otherwise it is the rounded sum of num_valor. Each sum is recomputed for every
                // expression that uses it.
                if(serie.proyecto_meta == true)
                {
                    // A month whose sum is zero gives a progress of 0. For example, a goal of 300
                    // over a sum of 250 gives 1.2.
                    quarterPercentageProgress.Add(serie.agrupado.Sum(s => s.num_valor_proyecto) == 0 ? 0 : quarterGoal / (decimal)serie.agrupado.Sum(s => s.num_valor_proyecto));
                    // Monthly progress and results compare against the yearly goal, not the
                    // quarter goal. With a yearly goal of 1200 and a sum of 100, progress is 12
                    // and the result is 1100.
                    monthsPercentageProgress.Add(serie.agrupado.Sum(s => s.num_valor_proyecto) == 0 ? 0 : yearlyGoal / (decimal)serie.agrupado.Sum(s => s.num_valor_proyecto));

                    // A result goes negative when the total exceeds the goal. For example, a goal
                    // of 300 and a sum of 350 give -50.
                    quarterResults.Add(quarterGoal - (decimal)serie.agrupado.Sum(s => s.num_valor_proyecto));
                    monthsResults.Add(yearlyGoal - (decimal)serie.agrupado.Sum(s => s.num_valor_proyecto));
                }
                else 
                {
                    // Math.Round on a double uses round-half-to-even. For example, a sum of 79.6
                    // becomes 80, so a goal of 100 gives 1.25 progress and a result of 20, while a
                    // sum of 80.5 becomes 80. A sum that rounds to zero gives a progress of 0.
                    quarterPercentageProgress.Add(Math.Round(serie.agrupado.Sum(s => s.num_valor)) == 0 ? 0 : quarterGoal / (decimal)Math.Round(serie.agrupado.Sum(s => s.num_valor)));
                    monthsPercentageProgress.Add(Math.Round(serie.agrupado.Sum(s => s.num_valor)) == 0 ? 0 : yearlyGoal / (decimal)Math.Round(serie.agrupado.Sum(s => s.num_valor)));

                    quarterResults.Add(quarterGoal - (decimal)Math.Round(serie.agrupado.Sum(s => s.num_valor)));
                    monthsResults.Add(yearlyGoal - (decimal)Math.Round(serie.agrupado.Sum(s => s.num_valor)));
                }
                // Recording the goal per entry lets each row show the quarter goal chosen for its
                // own month. yearlyGoal is not stored per entry.
                quarterGoals.Add(quarterGoal);
            }

            // Indexes 0 to 11 require that dataForMonths produced exactly twelve entries, sorted by
            // month above, and that dataForProcess has twelve items. Fewer entries throw an
            // ArgumentOutOfRangeException. Each row carries its own month's quarter goal; the
            // yearly goal is the same for every month.
            List<ReportSeriesAgreementStatus> result = new List<ReportSeriesAgreementStatus>()
            {
                new ReportSeriesAgreementStatus
                {
                    // Row names are fixed Spanish month names, and the January, February and March
                    // rows fill the quarter1 fields.
                    name = "Enero",
                    quarter1_goal = quarterGoals[0],
                    quarter1_percentage_progress = quarterPercentageProgress[0],
                    quarter1_results = quarterResults[0],
                    months_goal = yearlyGoal,
                    months_percentage_progress = monthsPercentageProgress[0],
                    months_results = monthsResults[0],
                    otherProjetct = dataForProcess[0].ToString()
                },
                new ReportSeriesAgreementStatus
                {
                    name = "Febrero",
                    quarter1_goal = quarterGoals[1],
                    quarter1_percentage_progress = quarterPercentageProgress[1],
                    quarter1_results = quarterResults[1],
                    months_goal = yearlyGoal,
                    months_percentage_progress = monthsPercentageProgress[1],
                    months_results = monthsResults[1],
                    otherProjetct = dataForProcess[1].ToString()
                },
                new ReportSeriesAgreementStatus
                {
                    name = "Marzo",
                    quarter1_goal = quarterGoals[2],
                    quarter1_percentage_progress = quarterPercentageProgress[2],
                    quarter1_results = quarterResults[2],
                    months_goal = yearlyGoal,
                    months_percentage_progress = monthsPercentageProgress[2],
                    months_results = monthsResults[2],
                    otherProjetct = dataForProcess[2].ToString()
                },
                new ReportSeriesAgreementStatus
                {
                    name = "Abril",
                    quarter2_goal = quarterGoals[3],
                    quarter2_percentage_progress = quarterPercentageProgress[3],
                    quarter2_results = quarterResults[3],
                    months_goal = yearlyGoal,
                    months_percentage_progress = monthsPercentageProgress[3],
                    months_results = monthsResults[3],
                    otherProjetct = dataForProcess[3].ToString()
                },
                new ReportSeriesAgreementStatus
                {
                    name = "Mayo",
                    quarter2_goal = quarterGoals[4],
                    quarter2_percentage_progress = quarterPercentageProgress[4],
                    quarter2_results = quarterResults[4],
                    months_goal = yearlyGoal,
                    months_percentage_progress = monthsPercentageProgress[4],
                    months_results = monthsResults[4],
                    otherProjetct = dataForProcess[4].ToString()
                },
                new ReportSeriesAgreementStatus
                {
                    name = "Junio",
                    quarter2_goal = quarterGoals[5],
                    quarter2_percentage_progress = quarterPercentageProgress[5],
                    quarter2_results = quarterResults[5],
                    months_goal = yearlyGoal,
                    months_percentage_progress = monthsPercentageProgress[5],
                    months_results = monthsResults[5],
                    otherProjetct = dataForProcess[5].ToString()
                },
                new ReportSeriesAgreementStatus
                {
                    name = "Julio",
                    quarter3_goal = quarterGoals[6],
                    quarter3_percentage_progress = quarterPercentageProgress[6],
                    quarter3_results = quarterResults[6],
                    months_goal = yearlyGoal,
                    months_percentage_progress = monthsPercentageProgress[6],
                    months_results = monthsResults[6],
                    otherProjetct = dataForProcess[6].ToString()
                },
                new ReportSeriesAgreementStatus
                {
                    name = "Agosto",
                    quarter3_goal = quarterGoals[7],
                    quarter3_percentage_progress = quarterPercentageProgress[7],
                    quarter3_results = quarterResults[7],
                    months_goal = yearlyGoal,
                    months_percentage_progress = monthsPercentageProgress[7],
                    months_results = monthsResults[7],
                    otherProjetct = dataForProcess[7].ToString()
                },
                new ReportSeriesAgreementStatus
                {
                    name = "Septiembre",
                    quarter3_goal = quarterGoals[8],
                    quarter3_percentage_progress = quarterPercentageProgress[8],
                    quarter3_results = quarterResults[8],
                    months_goal = yearlyGoal,
                    months_percentage_progress = monthsPercentageProgress[8],
                    months_results = monthsResults[8],
                    otherProjetct = dataForProcess[8].ToString()
                },
                new ReportSeriesAgreementStatus
                {
                    name = "Octubre",
                    quarter4_goal = quarterGoals[9],
                    quarter4_percentage_progress = quarterPercentageProgress[9],
                    quarter4_results = quarterResults[9],
                    months_goal = yearlyGoal,
                    months_percentage_progress = monthsPercentageProgress[9],
                    months_results = monthsResults[9],
                    otherProjetct = dataForProcess[9].ToString()
                },
                new ReportSeriesAgreementStatus
                {
                    name = "Noviembre",
                    quarter4_goal = quarterGoals[10],
                    quarter4_percentage_progress = quarterPercentageProgress[10],
                    quarter4_results = quarterResults[10],
                    months_goal = yearlyGoal,
                    months_percentage_progress = monthsPercentageProgress[10],
                    months_results = monthsResults[10],
                    otherProjetct = dataForProcess[10].ToString()
                },
                new ReportSeriesAgreementStatus
                {
                    name = "Diciembre",
                    quarter4_goal = quarterGoals[11],
                    quarter4_percentage_progress = quarterPercentageProgress[11],
                    quarter4_results = quarterResults[11],
                    months_goal = yearlyGoal,
                    months_percentage_progress = monthsPercentageProgress[11],
                    months_results = monthsResults[11],
                    otherProjetct = dataForProcess[11].ToString()
                }
            };

            // A returned list always has twelve rows. Each row sets only the quarter fields of its
            // own quarter and leaves the other quarters' fields unset. otherProjetct is the
            // ToString text of the matching dataForProcess item.
            return result;
        }

        /// <summary>
        /// Holds one grouped month entry for the status report. mes is the month key, proyecto_meta
        /// chooses which value gets summed, and agrupado carries that month's records across
        /// projects.
        /// </summary>
        private class DataListForStatus
        {
            public int mes { get; set; }
            /// <summary>
            /// True sends the entry through the num_valor_proyecto sum, and false sends it through
            /// the rounded num_valor sum.
            /// </summary>
            public bool proyecto_meta { get; set; }
            public List<V_rpt_metricas> agrupado { get; set; }
        }
        /// <summary>
        /// Returns the notification repository's HasDefaultAgreement result for the same workspace
        /// id, unchanged.
        /// </summary>
        public async Task<bool> HasDefaultAgreement(int id_workspace)
        {
            // This line goes to standard output on every call, before the repository is queried.
            Console.WriteLine($"\n\n TEST HasDefaultAgreement \n\n -id_workspace: {id_workspace}\n");
            return await this._notificationRepository.HasDefaultAgreement(id_workspace);
        }
    }
}
