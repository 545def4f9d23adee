/*
 * Prices single exams and profiles for agreements with a company or doctor, and edits agreement
 * status and test rows. Both pricing methods follow the same path. They first reject a test
 * already held by an agreement of that company (or of that doctor when no company is given). They
 * then confirm the test exists and build a production cost from current production cost rows,
 * falling back to quoted prices. Finally they apply a profit percentage taken from a test-specific
 * row, else the latest general row, else zero. The remaining methods load one row by id, throw not
 * found when it is absent, and save through the shared context.
 */
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Profiles;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services;

public partial class AgreementService : IAgreementService
{
    public async Task<ExamAgreementPriceViewModel> GetInformationExam(int id_exam, int id_branch, int id_commercial_line, int? id_company = null,
        int? id_doctor = null)
    {
        // The quote is requested with company and doctor set to 0, membership off and common
        // discounts on. The list price therefore does not depend on the agreement being priced.
        var infoExam = await _examService.GetExamByQuote(id_exam, id_branch, id_commercial_line, 0, id_company: 0, id_doctor: 0, is_membership: false, available_common_discount: true);

        // Only agreements whose is_global is null are checked. The company id filters when
        // present; otherwise the doctor id filters instead.
        var listAgreements = await _context.Agreements.Where(x => (id_company != null ? x.id_company == id_company : x.id_doctor == id_doctor) && x.is_global == null).ToListAsync();
        foreach (var item in listAgreements)
        {
            // Each agreement's tests are loaded in full and matched in memory. The Include
            // supplies the exam name for the conflict message. This check runs before the
            // not-found check, so a duplicate exam reports a conflict even when its quote is
            // missing.
            var existTest = (await _context.AgreementTests.Where(x => x.id_agreement == item.id_agreement).Include(x => x.Exam).ToListAsync())
                .Find(x => x.id_exam == id_exam);

            if (existTest != null)
            {
                throw new KernelConflictException("El examen " + existTest.Exam.name + ", ya existe en el convenio: " + item.contract_number);
            }
        }

        if (infoExam == null)
        {
            throw new KernelNotFoundException();
        }

        // A cost row counts as current when its start is past and its end is null or still ahead.
        // If several match, the first returned is used, with no ordering applied.
        var exam = await _context.ExamProductionCosts.Where(e => e.id_exam == id_exam && (e.from <= DateTime.Now && (e.to == null || e.to.Value >= DateTime.Now))).FirstOrDefaultAsync();
        decimal production_price;
        if (exam == null)
        {
            production_price = infoExam.price;
        }
        else
        {
            production_price = exam.cost;
        }

        decimal percentage = 0;

        // The highest id among this exam's profit rows wins. The general percentage below is used
        // only when the exam has none.
        var profit = await _context.ProfitTestPercentages.OrderByDescending(x => x.id_profit_test_percentage)
            .Where(x => x.id_exam == id_exam).FirstOrDefaultAsync();

        if (profit == null)
        {
            var percentageExist = await _context.ProfitPercentage.OrderByDescending(x => x.id_profit_percentage).FirstOrDefaultAsync();

            if (percentageExist == null)
                percentage = 0;
            else
                percentage = percentageExist.percentage;
        }
        else
        {
            percentage = profit.percentage;
        }
       
        var production_profit_price = 0.0m;
        // The result is the profit amount alone, not cost plus profit. For example, a production
        // price of 200 at 15 percent gives 30. A percentage of zero or less leaves it at 0.
        if (percentage > 0) {
            production_profit_price = production_price * percentage / 100;
        }

        return new ExamAgreementPriceViewModel
        {
            id_exam = id_exam,
            id_profile = null,
            code = infoExam.code,
            name = infoExam.name,
            price = infoExam.price,
            production_price = production_price,
            production_profit_price= production_profit_price
        };
    }
    /// <summary>
    /// Works like the exam pricing, but the production price is the sum over every exam in the
    /// profile. For example, one exam with a current cost of 120 plus another with no cost row and
    /// a quoted price of 80 gives 200. At 10 percent, the profit is then 20.
    /// </summary>
    public async Task<ExamAgreementPriceViewModel> GetInformationProfile(int id_profile, int id_branch, int id_commercial_line, int? id_company = null, int? id_doctor = null)
    {
        decimal production_price = 0;
        decimal percentage = 0;
        decimal profit_production_price = 0;

        var infoProfile = await _profileService.FindClient(id_profile, id_commercial_line, id_branch, 0, 0, 0, false, true);

        var listAgreements = await _context.Agreements.Where(x => (id_company != null ? x.id_company == id_company : x.id_doctor == id_doctor) && x.is_global == null).ToListAsync();
        foreach (var item in listAgreements)
        {
            var existTest = (await _context.AgreementTests.Where(x => x.id_agreement == item.id_agreement).Include(x => x.Profile).ToListAsync())
                .Find(x => x.id_profile == id_profile);

            if (existTest != null)
            {
                throw new KernelConflictException("El perfil " + existTest.Profile.name + ", ya existe en el convenio: " + item.contract_number);
            }
        }

        if (infoProfile == null)
        {
            throw new KernelNotFoundException("El perfil seleccionado no se encuentra");
        }

        // A profile with no exams is rejected as a conflict, not priced at zero.
        if (infoProfile.listExams.Count > 0)
        {
            foreach (var _exam in infoProfile.listExams)
            {
                // Any exam without a quote aborts pricing of the whole profile.
                var infPrice = await _examService.GetExamByQuote(_exam.id_exam, id_branch, id_commercial_line, 0, id_company: 0, id_doctor: 0, is_membership: false, available_common_discount: true);

                if (infPrice == null)
                {
                    throw new KernelNotFoundException("Uno de los exámenes del perfil no se encuentra");
                }

                var exam = await _context.ExamProductionCosts.Where(e => e.id_exam == _exam.id_exam && (e.from <= DateTime.Now && (e.to == null || e.to.Value >= DateTime.Now))).FirstOrDefaultAsync();

                if (exam == null)
                {
                    production_price += infPrice.price;
                }
                else
                {
                    production_price += exam.cost;
                }
            }
        }
        else
        {
            throw new KernelConflictException("El perfil seleccionado, no tiene exámenes");
        }

        // Profit rows are looked up by profile id here, so a profile's percentage is independent
        // of its exams' percentages.
        var profit = await _context.ProfitTestPercentages.OrderByDescending(x => x.id_profit_test_percentage)
            .Where(x => x.id_profile == id_profile).FirstOrDefaultAsync();

        if (profit == null)
        {
            var percentageExist = await _context.ProfitPercentage.OrderByDescending(x => x.id_profit_percentage).FirstOrDefaultAsync();

            if (percentageExist == null)
                percentage = 0;
            else
                percentage = percentageExist.percentage;
        }
        else
        {
            percentage = profit.percentage;
        }

        if (percentage > 0)
        {
            profit_production_price = production_price * percentage / 100;
        }

        return new ExamAgreementPriceViewModel
        {
            id_exam = null,
            id_profile = infoProfile.id_profile,
            name = infoProfile.name,
            code = infoProfile.code,
            is_curve = infoProfile.is_curve,
            price = infoProfile.is_curve == true ? 0 : infoProfile.price,
            production_price = production_price,
            production_profit_price = profit_production_price,
            listCurves = infoProfile.is_curve == true ? infoProfile.listCurves : null
        };
    }

    public async Task UpdateStatus(UpdateStatusViewModel model)
    {
        var agreement = await _context.Agreements.Where(a => a.id_agreement == model.id_agreement).FirstOrDefaultAsync();

        if (agreement == null)
        {
            throw new KernelNotFoundException();
        }

        // The agreement is tracked by the context, so these assignments are persisted by the save
        // below.
        agreement.status = model.status;
        agreement.authorize_user = model.id_user_authorize;

        await _context.SaveChangesAsync();
    }

    public async Task DeleteTest(int id_agreement_test)
    {
        // Deletion is by the test row's own id, not by agreement or exam.
        var test = await _context.AgreementTests.Where(t => t.id_agreement_test == id_agreement_test).FirstOrDefaultAsync();
        
        if(test == null)
        {
            throw new KernelNotFoundException();
        }

        _context.AgreementTests.Remove(test);
        await _context.SaveChangesAsync();
    }

    public async Task DeleteTestRange(int id_agreement_test_range)
    {
        // The key column is id_agreement_test_ranges, which is compared against the parameter
        // id_agreement_test_range.
        var test = await _context.AgreementTestRange.Where(tr => tr.id_agreement_test_ranges == id_agreement_test_range).FirstOrDefaultAsync();
        
        if(test == null)
        {
            throw new KernelNotFoundException();
        }

        _context.AgreementTestRange.Remove(test);
        await _context.SaveChangesAsync();
    }
}
