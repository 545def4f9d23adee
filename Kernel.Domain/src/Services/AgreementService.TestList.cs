/*
 * Lists the exams and profiles attached to one agreement as a page of results, adding current
 * prices, production cost and production profit to each entry. The database query filters, counts
 * and pages the agreement tests first. A loop then prices each entry: exams come straight from the
 * price and production-cost tables, and profiles are summed from their component exams through the
 * profile and exam services. Entries whose exam or profile row no longer exists are deleted from
 * the database, together with their ranges, while the listing runs. The count taken before paging
 * drives the paging metadata, so it covers all matches rather than only the returned page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kernel.Domain.Interfaces;
using Kernel.Domain.DTO;
using Kernel.Domain.Exceptions;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Kernel.Domain.Constants;
using Kernel.Domain.DTO.Configuration.AgreementTest;
using Microsoft.IdentityModel.Tokens;
using Kernel.Domain.DTO.Configuration.Price;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.AgreementTestRange;
using Microsoft.EntityFrameworkCore.Internal;
using Kernel.Domain.DTO.Configuration.Profiles;
using Kernel.Domain.DTO.Configuration.Exams;

namespace Kernel.Domain.Services
{
    public partial class AgreementService : IAgreementService
    {
        /// <summary>
        /// id_branch and id_commercial_line are only passed to the profile and exam services; exam
        /// prices use the agreement's own commercial line instead.
        /// </summary>
        public async Task<PageResult<ListAgreementTest>> ListAgreementTest(int id_agreement, string search, PaginationFilter pagination, int id_branch, int id_commercial_line)
        {
            // Its commercial line picks which rate's prices apply to exam entries.
            Agreement agreement = await _context.Agreements.Where(a => a.id_agreement == id_agreement).FirstOrDefaultAsync();

            PageResult<ListAgreementTest> response = new();
            var listAgreementTestUnpaged = new List<ListAgreementTest>();

            // Exam and Profile are included so the search filter and the projection can read the
            // names and codes of either.
            var query = _context.AgreementTests.Include(at => at.Exam).Include(at => at.Profile).AsQueryable().Where(at => at.id_agreement == id_agreement);

            // A blank or whitespace-only search skips filtering. Otherwise both sides are
            // lowercased and matched by substring, so "glu" matches an exam named "GLUCOSE" on
            // name or code, for an exam or a profile.
            if (!string.IsNullOrEmpty(search) && !string.IsNullOrWhiteSpace(search))
                query = query.Where(x => x.Exam.name.ToLower().Contains(search.ToLower()) || x.Exam.code.ToLower().Contains(search.ToLower()) || x.Profile.name.ToLower().Contains(search.ToLower()) || x.Profile.code.ToLower().Contains(search.ToLower()));

            // Counted before Skip/Take so it holds every match; the final response reads this
            // value back for total_records and the paging fields.
            response.result_count = await query.CountAsync();

            if (pagination.EnablePagination)
                query = query.Skip(pagination.Skip()).Take(pagination.Take());

            // An entry with no exam is treated as a profile, so its name and code (the profile's
            // abbreviation) are upper-cased from the profile. A missing sample count becomes 0.
            // Each range's id_range is the current time in milliseconds (ticks / 10000) plus the
            // range id, as a string: range 7 at 63000000000000 ms gives "63000000000007".
            listAgreementTestUnpaged = await query.Select(at => new ListAgreementTest
            {
                id_agreement_test = at.id_agreement_test,
                id_profile = at.id_profile,
                id_exam = at.id_exam,
                name = at.id_exam == null ? at.Profile.name.ToUpper() : at.Exam.name.ToUpper(),
                code = at.id_exam == null ? at.Profile.abbreviation.ToUpper() : at.Exam.code.ToUpper(),
                cant_sample = at.cant_sample == null ? 0 : at.cant_sample,
                listAgreementTestRanges = at.AgreementTestRanges.Select(ar => new ListAgreementTestRanges
                {
                    id_agreement_test_range = ar.id_agreement_test_ranges,
                    id_range = ((DateTime.Now.Ticks / 10000) + ar.id_agreement_test_ranges).ToString(),
                    min = ar.min,
                    max = ar.max,
                    percentage = ar.percentage,
                    discountPesos = 0,
                })
                .ToList(),
            }).ToListAsync();

            // Exam and profile ids are checked independently below, and each branch runs its own
            // queries per entry, so the number of queries grows with the page size.
            foreach (var test in listAgreementTestUnpaged)
            {
                var newTest = test;
                newTest.id_exam = test.id_exam;
                newTest.id_profile = test.id_profile;
                // Taken once per entry so price validity is judged against one instant; the
                // production-cost queries read DateTime.Now again.
                DateTime fechauni = DateTime.Now;
                if (newTest.id_exam != null)
                {
                    var existExam = await _context.Exams.AnyAsync(x => x.id_exam == newTest.id_exam);
                    if (existExam)
                    {
                        // Picks a price on a rate of the agreement's commercial line whose window
                        // contains now: from on or before it, and to either open (null) or on or
                        // after it. If none matches, price keeps its projected value.
                        var price = await _context.Price
                            .Include(p => p.Rate)
                            .Where(p => p.Rate.id_commercial_line == agreement.id_commercial_line && p.id_exam == newTest.id_exam && p.from <= fechauni && (p.to == null || p.to >= fechauni)).FirstOrDefaultAsync();
                        if (price != null)
                            newTest.price = price.price;
                        decimal cost = 0;
                        decimal profit_price = 0;
                        decimal percentage = 0;
                        var examProductions = await _context.ExamProductionCosts.Where(x => x.id_exam == newTest.id_exam && (x.from <= DateTime.Now && (x.to == null || x.to >= DateTime.Now))).FirstOrDefaultAsync();
                        // Without a current production cost, the sale price stands in as the cost:
                        // with no cost row and a price of 150, cost is 150.
                        cost = examProductions?.cost ?? newTest.price;
                        var productionUtility = await _context.ProfitTestPercentages.OrderByDescending(x => x.id_profit_test_percentage).Where(x => x.id_exam == newTest.id_exam).FirstOrDefaultAsync();
                        // The exam's own newest profit percentage wins. Without one, the newest
                        // global percentage applies, and without either it is 0. With a cost of
                        // 200 and 15%, profit_price is 30.
                        percentage = productionUtility?.percentage ?? (await _context.ProfitPercentage.OrderByDescending(x => x.id_profit_percentage).FirstOrDefaultAsync())?.percentage ?? 0;
                        // A zero or negative percentage leaves profit_price at 0.
                        if (percentage > 0)
                            profit_price = cost * percentage / 100;

                        newTest.production_price = cost;
                        newTest.production_profit_price = profit_price;
                    }
                    else
                    {
                        // The exam row is gone, so this agreement test is removed from the
                        // database. Its ranges are deleted and saved first, then the test itself.
                        // The entry still stays in the returned list, with no prices filled.
                        var agreementTest = await _context.AgreementTests.Where(x => x.id_agreement_test == newTest.id_agreement_test).FirstOrDefaultAsync();
                        List<AgreementTestRange> ranges = await _context.AgreementTestRange.Where(x => x.id_agreement_test == newTest.id_agreement_test).ToListAsync();
                        _context.AgreementTestRange.RemoveRange(ranges);
                        await _context.SaveChangesAsync();
                        _context.AgreementTests.Remove(agreementTest);
                        await _context.SaveChangesAsync();
                    }
                }
                // This is not an else. An entry carrying both ids is priced by both branches, and
                // this one overwrites the price and production fields.
                if (newTest.id_profile != null)
                {
                    var pCost = default(decimal);
                    var profit_price = default(decimal);
                    var productionUtility = default(decimal);
                    var listCurves = new List<ListUpdateCurvesAgreement>();
                    var profileExist = await _context.Profiles.AnyAsync(x => x.id_profile == (int)newTest.id_profile);
                    if (profileExist)
                    {
                        // Any exception thrown here or below aborts the whole listing, while
                        // deletions already saved for earlier entries remain.
                        var profile = await _profileService.FindClient((int)newTest.id_profile, id_commercial_line, id_branch, 0, 0, 0, false, true);
                        if (profile == null)
                            throw new KernelNotFoundException("El perfil seleccionado no se encuentra");
                        if (profile.listExams.Count > 0)
                        {
                            // Profile cost is the sum, over its exams, of each exam's current
                            // production cost, falling back to the exam's quoted price. One exam
                            // with cost 80 plus one with no cost row quoted at 120 give pCost 200.
                            foreach (var exam in profile.listExams)
                            {
                                var examFound = await _examService.GetExamByQuote(exam.id_exam, id_branch, id_commercial_line, 0, id_company: 0, id_doctor: 0, is_membership: false, available_common_discount: true);
                                if (examFound == null)
                                    throw new KernelNotFoundException("Uno de los exámenes del perfil no se encuentra");
                                var examProduction = await _context.ExamProductionCosts.Where(e => e.id_exam == exam.id_exam && (e.from <= DateTime.Now && (e.to == null || e.to >= DateTime.Now))).FirstOrDefaultAsync();
                                if (examProduction == null)
                                    pCost += examFound.price;
                                else
                                    pCost += examProduction.cost;
                            }
                        }
                        else
                            throw new KernelConflictException("El perfil seleccionado, no tiene exámenes");

                        // Same precedence as for exams: the newest percentage for this profile,
                        // else the newest global one, else 0.
                        var profitTest = await _context.ProfitTestPercentages.OrderByDescending(x => x.id_profit_test_percentage).Where(x => x.id_profile == (int?)(int)newTest.id_profile).FirstOrDefaultAsync();
                        if (profitTest == null)
                            productionUtility = (await _context.ProfitPercentage.OrderByDescending(x => x.id_profit_percentage).FirstOrDefaultAsync())?.percentage ?? 0;
                        else
                            productionUtility = profitTest.percentage;
                        if (productionUtility > 0)
                            profit_price = pCost * productionUtility / 100;

                        // A curve profile gets one item per curve price, each carrying only this
                        // agreement test's ranges tied to that curve, with id_range built as for
                        // the entry's own ranges.
                        if (profile.is_curve)
                        {
                            foreach (var curve in profile.listCurves)
                            {
                                listCurves.Add(new ListUpdateCurvesAgreement
                                {
                                    id_profile_curve_price = (int)curve.id_profile_curve_price,
                                    id_price = curve.id_price,
                                    number_sampling = curve.number_sampling,
                                    price = curve.price,
                                    listAgreementTestRanges = await _context.AgreementTestRange.Where(x => x.id_agreement_test == newTest.id_agreement_test && x.id_profile_curve_price == (int)curve.id_profile_curve_price).Select(x => new ListUpdateRangeCurveModel
                                    {
                                        id_agreement_test_range = x.id_agreement_test_ranges,
                                        id_range = ((DateTime.Now.Ticks / 10000) + x.id_agreement_test_ranges).ToString(),
                                        min = x.min,
                                        max = x.max,
                                        percentage = x.percentage,
                                    }).ToListAsync(),
                                });
                            }
                        }
                        newTest.production_profit_price = profit_price;
                        newTest.production_price = pCost;
                        // Curve profiles are priced per curve, so the entry price is 0 and
                        // listCurves holds the prices. Non-curve profiles take the profile price,
                        // and listCurves is null.
                        newTest.price = profile.is_curve ? 0 : profile.price;
                        newTest.is_curve = profile.is_curve;
                        newTest.listCurves = profile.is_curve ? listCurves : null;
                    }
                    else
                    {
                        // Same removal as for a missing exam: the ranges are deleted and saved
                        // before the agreement test, and the entry stays in the list.
                        var agreementTest = await _context.AgreementTests.Where(x => x.id_agreement_test == newTest.id_agreement_test).FirstOrDefaultAsync();
                        List<AgreementTestRange> ranges = await _context.AgreementTestRange.Where(x => x.id_agreement_test == newTest.id_agreement_test).ToListAsync();
                        _context.AgreementTestRange.RemoveRange(ranges);
                        await _context.SaveChangesAsync();
                        _context.AgreementTests.Remove(agreementTest);
                        await _context.SaveChangesAsync();
                    }
                }
            }
            // Inside this initializer, response still refers to the earlier object, so
            // response.result_count is the count taken before paging. With 45 matches and a page
            // of 20, result_count is 20 while total_records is 45, and the paging fields are
            // computed from 45. Without pagination, total_pages is 1 and next/prev are null.
            response = new PageResult<ListAgreementTest>
            {
                result_count = listAgreementTestUnpaged.Count,
                results = listAgreementTestUnpaged,
                next_page = pagination.EnablePagination ? pagination.NextPage(response.result_count) : null,
                prev_page = pagination.EnablePagination ? pagination.PrevPage() : null,
                total_pages = pagination.EnablePagination ? pagination.TotalPage(response.result_count) : 1,
                total_records = response.result_count
            };

            return response;
        }
    }
}
