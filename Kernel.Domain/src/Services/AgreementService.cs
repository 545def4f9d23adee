/*
 * Manages agreement records through an EF Core context: it rewrites an agreement with its test and
 * price ranges and its branch links, reads an agreement into two view models, and updates a
 * company's category together with the agreement's credit settings. Update writes the agreement
 * header first, then walks the incoming tests, their ranges and the commercial line tree, saving
 * after each change. GetInformationAgreementById marks each branch of the commercial line tree as
 * linked or not, and fills company and doctor details from included navigations. Every write path
 * saves through the same injected context.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.AgreementTest;
using Kernel.Domain.DTO.Configuration.CommercialLine;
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
    public partial class AgreementService : IAgreementService
    {
        /// <summary>
        /// The EF Core context shared by every method here; all lookups and SaveChangesAsync calls
        /// in one call go through this one tracked instance.
        /// </summary>
        private readonly DbContextKernel _context;
        private readonly IConfiguration _config;
        private readonly IExamService _examService;
        private readonly IProfileService _profileService;
        private readonly IProfilePriceService _profilePriceService;
        private readonly ICommercialLineService _commercialLineService;

        public AgreementService(DbContextKernel context, IConfiguration config, IExamService examService, IProfileService profileService, IProfilePriceService profilePriceService, ICommercialLineService commercialLineService)
        {
            _context = context;
            _config = config;
            _examService = examService;
            _profileService = profileService;
            _profilePriceService = profilePriceService;
            _commercialLineService = commercialLineService;
        }

        /// <summary>
        /// Updates an existing agreement and adds to or changes its child rows, but never deletes
        /// tests or ranges; branch links are the only rows this method removes.
        /// </summary>
        public async Task Update(Kernel.Domain.DTO.Configuration.Agreement.UpdateViewModel model)
        {
            var company = await _context.Company.Where(x => x.id_company == model.id_company).FirstOrDefaultAsync();
            var agreement = await _context.Agreements.Where(a => a.id_agreement == model.id_agreement).FirstOrDefaultAsync();

            // If another agreement already holds the incoming contract number, the update stops
            // with KernelNotFoundException before anything is written; reusing the agreement's own
            // number passes.
            var agreementContract = await _context.Agreements.Where(a => a.contract_number == model.contract_number).FirstOrDefaultAsync();
            if (agreementContract != null && agreementContract.id_agreement != model.id_agreement)
            {
                throw new KernelNotFoundException();
            }

            if (agreement == null)
            {
                throw new KernelNotFoundException();
            }

            agreement.id_company = model.id_company;
            agreement.id_pay_method = model.id_pay_method;
            agreement.id_commercial_line = model.id_commercial_line;
            agreement.id_use_cfdi = model.id_use_cfdi;
            agreement.id_seller = model.id_seller;
            agreement.id_financing_methods = model.id_financing_methods;
            agreement.contract_number = model.contract_number;
            agreement.validity = model.validity;
            agreement.sales_name = model.sales_name;
            agreement.sales_phone = model.sales_phone;
            agreement.sales_email = model.sales_email;
            agreement.payment_name = model.payment_name;
            agreement.payment_phone = model.payment_phone;
            agreement.payment_email = model.payment_email;
            agreement.observations = model.observations;
            // An empty SWIFT code is stored as null rather than as an empty string.
            agreement.swift_code = (model.swift_code == "" )? null : model.swift_code;
            agreement.payment_periodicity = model.payment_periodicity;
            agreement.sample_periodicity = model.sample_periodicity;
            agreement.is_micro= model.is_micro;

            // The credit limit is copied only when the financing method id is 3; otherwise the
            // stored limit keeps its previous value.
            if (agreement.id_financing_methods == 3)
            {
                agreement.credit_limit = model.credit_limit;
            }

            // Header fields are saved here, before any test is handled, so an exception in the
            // loops below leaves these changes and any earlier child rows already saved.
            await _context.SaveChangesAsync();
            
            foreach(var tests in model.listAgreementTest)
            {
                // An id of 0 marks a test that does not exist yet and must be inserted; any other
                // id must match a test of this agreement.
                if(tests.id_agreement_test == 0)
                {
                    var agreementTest = new AgreementTest
                    {
                        id_agreement = model.id_agreement,
                        id_profile = (tests.id_profile == 0)? null : tests.id_profile,
                        id_exam = (tests.id_exam == 0) ? null : tests.id_exam,
                        cant_sample = tests.cant_sample
                    };

                    _context.AgreementTests.Add(agreementTest);
                    // Saving here makes EF Core fill in the generated id_agreement_test, which the
                    // ranges below need as their foreign key.
                    await _context.SaveChangesAsync();

                    // The profile id is passed to StorePriceProfile only for tests that carry a
                    // profile and only after the test row has been saved.
                    if (tests.id_profile > 0){
                        await _profilePriceService.StorePriceProfile((int)tests.id_profile);
                    }

                    var idAgreementTest = agreementTest.id_agreement_test;

                    foreach (var ranges in tests.listAgreementTestRanges)
                    {
                        var agreementTestRange = new AgreementTestRange
                        {
                            id_agreement_test = idAgreementTest,
                            min = ranges.min,
                            max = (ranges.max != null) ? ranges.max : null,
                            percentage = ranges.percentage
                        };

                        _context.AgreementTestRange.Add(agreementTestRange);
                        await _context.SaveChangesAsync();
                    }
                }else
                {
                    // Filtering on the agreement id as well means a test id belonging to another
                    // agreement is treated as not found.
                    var agreementTest = await _context.AgreementTests
                                                .Where(a => a.id_agreement_test == tests.id_agreement_test && a.id_agreement == model.id_agreement)
                                                .FirstOrDefaultAsync();

                    if (agreementTest == null)
                    {
                        throw new KernelNotFoundException();
                    }
          
                    // For an existing test, only its ranges are processed; its profile, exam and
                    // sample count are left as stored, and ranges missing from the list stay in
                    // the database.
                    foreach (var testRanges in tests.listAgreementTestRanges)
                    {
                        var agreementTestRange = await _context.AgreementTestRange
                                                .Where(r => r.id_agreement_test_ranges == testRanges.id_agreement_test_range && r.id_agreement_test == agreementTest.id_agreement_test)
                                                .FirstOrDefaultAsync();

                        // A range id that does not match a range of this test, such as 0 for a new
                        // row, leads to an insert instead of an update.
                        if (agreementTestRange != null)
                        {
                            agreementTestRange.min = testRanges.min;
                            agreementTestRange.max = testRanges.max;
                            agreementTestRange.percentage = testRanges.percentage;

                            await _context.SaveChangesAsync();
                        }
                        else
                        {
                            var storeAgreementTestRange = new AgreementTestRange
                            {
                                id_agreement_test = agreementTest.id_agreement_test,
                                min = testRanges.min,
                                max = testRanges.max,
                                percentage = testRanges.percentage
                            };

                            _context.AgreementTestRange.Add(storeAgreementTestRange);
                            await _context.SaveChangesAsync();
                        }
                    }
                }
            }

            // Only the children of each commercial line are examined. An existing link with state
            // 2 is removed and a missing link with state 1 is added; for example, branch 7 with
            // state 1 and no link gets a new row, while state 1 with a link or state 2 without one
            // changes nothing.
            foreach (var commercialLine in model.commercialBranchTreeView)
            {
                foreach (var branches in commercialLine.children)
                {
                    var agreementBranch = await _context.AgreementBranches
                        .Where(b => b.id_agreement == model.id_agreement && b.id_branch == branches.id)
                        .FirstOrDefaultAsync();

                    if (agreementBranch != null)
                    {
                        if(branches.state == 2)
                        {
                            _context.AgreementBranches.Remove(agreementBranch);
                            await _context.SaveChangesAsync();
                        }
                    }else
                    {
                        if(branches.state == 1)
                        {
                            var storeAgreementBranch = new AgreementBranch
                            {
                                id_agreement = model.id_agreement,
                                id_branch = branches.id
                            };

                            _context.AgreementBranches.Add(storeAgreementBranch);
                            await _context.SaveChangesAsync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the detail view of one agreement, including the commercial line tree marked with
        /// the branches linked to it.
        /// </summary>
        public async Task<GetAgreementIdViewModel> GetInformationAgreementById(int id_agreement)
        {
            string address_company = "";
            string email_company = "";
            string phone_company = "";
            string rfc_company = "";

            // The includes load company, company turn, doctor, specialty, commercial line and
            // seller so the view model below can read them without further queries.
            var agreement = await _context.Agreements
                .Include(a => a.Company).ThenInclude(c => c.companyTurn)
                .Include(a => a.Doctor).ThenInclude(d => d.Specialty)
                .Include(a => a.CommercialLine)
                .Include(a => a.Seller)
                .Where(a => a.id_agreement == id_agreement)
                .FirstOrDefaultAsync();

            if (agreement == null)
                throw new KernelNotFoundException();

            // The tree is fetched fresh on each call, and its states are then overwritten for this
            // agreement.
            var listCommercialBranch = await _commercialLineService.ListCommercialBranch();
            
            foreach (var commercialLine in listCommercialBranch)
            {
                // A line starts at 2 and becomes 1 as soon as any of its branches is linked; for
                // example, a line with three branches, one of them linked, ends with state 1 and
                // only that branch set to 1. Unlinked branches keep whatever state the service
                // returned.
                var status = 2;
                foreach (var branch in commercialLine.children)
                {
                    var agreementBranch = await _context.AgreementBranches
                        .Where(ab => ab.id_agreement == id_agreement && ab.id_branch == branch.id)
                        .FirstOrDefaultAsync();

                    if (agreementBranch != null)
                    {
                        branch.state = 1;
                        status = 1;
                    }
                    
                }
                commercialLine.state = status;
            }

            // Contact data comes from the company's default business name, and the address is
            // joined as address, space, postal code, comma, colony; without a company all four
            // values stay empty strings.
            if (agreement.id_company != null)
            {
                var companyBusinessName = await _context.CompanyBusinessNames
                    .Where(x => x.is_default == true && x.id_company == agreement.id_company)
                    .FirstOrDefaultAsync();

                address_company = companyBusinessName.address + " " + companyBusinessName.cp + ", " + companyBusinessName.colony;
                email_company = companyBusinessName.email;
                phone_company = companyBusinessName.phone;
                rfc_company = companyBusinessName.rfc;
            }

            // Finds a global agreement of the same company; the flag below is set from this result.
            var companyGlobal = await _context.Agreements.Where(x => x.id_company == agreement.id_company && x.is_global == true).FirstOrDefaultAsync();
            var agreement_global = false;
            if(companyGlobal != null)
            {
                agreement_global = true;
            }

            // Company-specific fields become null when the agreement has no company, except
            // name_company_turn, which becomes an empty string. Doctor fields become empty strings
            // when no doctor is linked. Validity and cutoff date are formatted as yyyy-MM-dd.
            return new GetAgreementIdViewModel
            {
                id_agreement = agreement.id_agreement,
                id_company = agreement.id_company,  
                id_doctor = agreement.id_doctor,
                id_pay_method = agreement.id_pay_method,
                id_use_cfdi = (agreement.id_company != null) ? agreement.id_use_cfdi : null,
                id_seller = (agreement.id_company != null) ?  agreement.id_seller : null,
                id_financing_methods = agreement.id_financing_methods,
                id_commercial_line = agreement.id_commercial_line,
                contract_number = agreement.contract_number,
                validity = agreement.validity.ToString("yyyy-MM-dd"),
                sales_name = (agreement.id_company != null) ?  agreement.sales_name.ToUpper() : null ,
                sales_phone = (agreement.id_company != null) ?  agreement.sales_phone : null,
                sales_email = (agreement.id_company != null) ?  agreement.sales_email : null,
                payment_name = (agreement.id_company != null) ? agreement.payment_name.ToUpper() : null,
                payment_phone = (agreement.id_company != null) ?  agreement.payment_phone : null,
                payment_email = (agreement.id_company != null) ?  agreement.payment_email : null,
                observations = agreement.observations.ToUpper(),
                seller_name = (agreement.id_company != null) ? agreement.Seller.name + ' ' + agreement.Seller.paternal_surname + ' ' +agreement.Seller.maternal_surname : null,
                swift_code = (agreement.id_company != null) ?  agreement.swift_code : null,
                is_global = agreement.is_global,
                payment_periodicity = (agreement.id_company != null) ?  agreement.payment_periodicity : null,
                cutoff_date = (agreement.id_company != null) ? agreement.cutoff_date.Value.ToString("yyyy-MM-dd") : null,
                credit_limit = (agreement.id_company != null) ? agreement.credit_limit : null,
                percentage_credit_limit = (agreement.id_company != null) ? agreement.percentage_credit_limit : null,
                name_company = (agreement.id_company != null) ? agreement.Company.name.ToUpper() : null,
                code_company = (agreement.id_company != null) ? agreement.Company.code.ToUpper() : null,
                name_commercial_line = agreement.CommercialLine.long_name.ToUpper(),
                category = (agreement.id_company != null) ?  (int?)agreement.Company.category : null,
                commercialBranchTreeView = listCommercialBranch,
                checksamplecant = agreement.checksamplecant,
                cant_sample = agreement.cant_sample,
                address = address_company,
                id_company_turn = (agreement.id_company != null) ? agreement.Company.id_company_turn : null,
                name_company_turn = (agreement.id_company != null) ? agreement.Company.companyTurn.name : "" ,
                email_company = email_company,
                phone_company = phone_company,
                rfc_company = rfc_company, 
                agreement_global = agreement_global,
                sample_periodicity = agreement.sample_periodicity,

                is_micro = agreement.is_micro,
                
                is_pay_for_company = agreement.is_pay_for_company,
                required_invoice_company = agreement.required_invoice_company,
                name_doctor = (agreement.Doctor != null) ? agreement.Doctor.name : "",
                address_doctor = (agreement.Doctor != null) ? agreement.Doctor.address : "",
                email_doctor = (agreement.Doctor != null) ? agreement.Doctor.email : "",
                phone_doctor = (agreement.Doctor != null) ? agreement.Doctor.phone : "",
                professional_license = (agreement.Doctor != null) ? agreement.Doctor.professional_license : "" ,
                name_specialty = (agreement.Doctor != null) ?  (agreement.Doctor.Specialty != null) ? agreement.Doctor.Specialty.name : "" : "",
            };
        }

        /// <summary>
        /// Returns a short summary of an agreement, naming the company by its default business name
        /// instead of the company name.
        /// </summary>
        public async Task<InformationAgreementViewModel> GetInformationAgreement(int id_agreement)
        {
            var agreement = await _context.Agreements
                .Include(a => a.Company)
                .ThenInclude(a => a.CompanyBusinessName)
                .Where(a => a.id_agreement == id_agreement)
                .FirstOrDefaultAsync();

            // Validity is formatted as dd/MM/yyyy here, unlike the yyyy-MM-dd format in
            // GetInformationAgreementById.
            return new InformationAgreementViewModel
            {
                id_company = (int)agreement.id_company, 
                name_company = agreement.Company.CompanyBusinessName.Where(x => x.is_default == true).Select(x => x.business_name).FirstOrDefault(),
                code_company = agreement.Company.code,
                category = agreement.Company.category,  
                id_agreement = agreement.id_agreement,
                code_agreement = agreement.contract_number,
                validity = agreement.validity.ToString("dd/MM/yyyy"),
                percentage_credit_limit = agreement.percentage_credit_limit
            };
        }

        /// <summary>
        /// Sets a company's category and, on the same save, the credit settings of one of its
        /// agreements.
        /// </summary>
        public async Task UpdateCategoryLimitCreditAgreement(UpdateCategoryCreditAgreementViewModel model)
        {
            var validCompany = await _context.Company.Where(c => c.id_company == model.id_company).FirstOrDefaultAsync();

            // The agreement must belong to the given company; a matching agreement id under
            // another company counts as not found.
            var agreement = await _context.Agreements.Include(a => a.FinancingMethods).Where(a => a.id_agreement == model.id_agreement).Where(a => a.id_company == model.id_company).FirstOrDefaultAsync();

            if(validCompany == null || agreement == null)
            {
                throw new KernelNotFoundException();
            }

            validCompany.category = model.category;
            // Category 1 clears the credit percentage; any other category takes the incoming
            // value.
            agreement.percentage_credit_limit = (model.category == 1) ? null :
                                                model.percentage_credit_limit;
            // The credit limit changes only when the included financing method is named CREDITO;
            // the company category and percentage are still saved either way.
            if(agreement.FinancingMethods.name == "CREDITO")
            {
                agreement.credit_limit = model.credit_limit;
            }

            // One save commits the company and agreement changes together.
            await _context.SaveChangesAsync();
        }
    }
}
