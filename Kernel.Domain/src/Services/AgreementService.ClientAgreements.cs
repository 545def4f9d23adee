/*
 * Works out which agreement applies to a company for one exam or profile, and lists every client
 * company with its count of active agreements. GetInformationAgreementFromCompany first searches
 * the company's own non-global agreements that are authorized and still valid, then falls back to
 * a global one. It copies the agreement id, contract number and lowest-ceiling price range into a
 * ValidateAgreement. ListClientsAgreements builds one summary row per company. Both methods only
 * read through the shared _context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Kernel.Data;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.AgreementTest;
using Kernel.Domain.DTO.Configuration.AgreementTestRange;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using System.Security.Claims;

using System.Net.Mail;

namespace Kernel.Domain.Services
{
    public partial class AgreementService : IAgreementService
    {
        /// <summary>
        /// Never returns null: when no valid agreement covers the exam or profile, the new
        /// ValidateAgreement comes back with none of its fields assigned here.
        /// </summary>
        public async Task<ValidateAgreement> GetInformationAgreementFromCompany(int id_company, int examProfile, string type)
        {
            // One timestamp is taken so that every query in this method applies the same validity
            // cutoff.
            DateTime   hoy = DateTime.Now;
            ValidateAgreement agreement_available = new ValidateAgreement();
            // Tests and their ranges are loaded eagerly because the matching below runs in memory
            // on these navigation collections.
            var list_agreements = await _context.Agreements.Where(x => x.id_company == id_company).Where(x => x.is_global == null || x.is_global == false).Where(x => x.authorize_user > 0).Where(x => x.validity > hoy).Include(x => x.AgreementTests).Include(x => x.AgreementTests).ThenInclude(x => x.AgreementTestRanges).ToListAsync();
            bool tagreementencontrado = false;
            if (list_agreements.Count > 0)
            {

                AgreementTest agreement_test_available = new AgreementTest();
                // The loop has no break, so each matching agreement overwrites the result. The
                // last match in list order wins, and the query sets no order.
                foreach (var agreement in list_agreements)
                {
                    // Only the exact string "Exam" matches on id_exam; any other type value,
                    // including null, matches on id_profile.
                    if (type == "Exam")
                    {
                        agreement_test_available = agreement.AgreementTests.Where(x => x.id_exam == examProfile).FirstOrDefault();
                    }
                    else
                    {
                        agreement_test_available = agreement.AgreementTests.Where(x => x.id_profile == examProfile).FirstOrDefault();
                    }
                    if (agreement_test_available != null)
                    {

                        // Null max sorts as int.MaxValue, so ranges with max 10, 50 and null order
                        // as 10, 50, null and the max-10 range is picked.
                        var ranges_on_agreement = agreement_test_available.AgreementTestRanges.OrderBy(x => x.max ?? int.MaxValue);
                        agreement_available.id_agreement = agreement.id_agreement;
                        agreement_available.contract_number = agreement.contract_number;
                        // First() throws if the matching test has no ranges.
                        agreement_available.id_agreement_test_range = ranges_on_agreement.First().id_agreement_test_ranges;
                        agreement_available.percentage = ranges_on_agreement.First().percentage;
                        agreement_available.is_global = false;
                        // This flag is the only way the code tells that an own agreement matched,
                        // since agreement_available is always allocated.
                        tagreementencontrado = true;


                    }
                }
                // This fallback runs only when the company has own agreements but none of them
                // covers the requested exam or profile.
                if (tagreementencontrado == false)
                {

                    // Only the first global agreement returned is considered, even if several are
                    // valid.
                    var list_agreementsg = await _context.Agreements.Where(x => x.id_company == id_company).Where(x => x.is_global == true).Where(x => x.authorize_user > 0).Where(x => x.validity > hoy).Include(x => x.AgreementTests).Include(x => x.AgreementTests).ThenInclude(x => x.AgreementTestRanges).FirstOrDefaultAsync();
                    if (list_agreementsg != null)
                    {
                        if (type == "Exam")
                        {
                            agreement_test_available = list_agreementsg.AgreementTests.Where(x => x.id_exam == examProfile).FirstOrDefault();
                        }
                        else
                        {
                            agreement_test_available = list_agreementsg.AgreementTests.Where(x => x.id_profile == examProfile).FirstOrDefault();
                        }
                        if (agreement_test_available != null)
                        {
                            var ranges_on_agreement = agreement_test_available.AgreementTestRanges.OrderBy(x => x.max ?? int.MaxValue);
                            agreement_available.id_agreement = list_agreementsg.id_agreement;
                            agreement_available.contract_number = list_agreementsg.contract_number;
                            agreement_available.id_agreement_test_range = ranges_on_agreement.First().id_agreement_test_ranges;
                            agreement_available.percentage = ranges_on_agreement.First().percentage;
                            agreement_available.is_global = true;
                        }
                    }
                }
            }
            else
            {
                ///si no encuentra convenio propio, busca el global
                var agreementg = await _context.Agreements.Where(x => x.id_company == id_company).Where(x => x.is_global != null).Where(x => x.authorize_user > 0).Where(x => x.validity > hoy).Include(x => x.AgreementTests).Include(x => x.AgreementTests).ThenInclude(x => x.AgreementTestRanges).FirstOrDefaultAsync();
                // The preceding query keeps any agreement whose is_global is not null. Under the
                // same filters, the earlier query found no agreement with is_global false, so in
                // effect only global agreements are matched here.
                if (agreementg != null)
                {
                    AgreementTest agreement_test_available = new AgreementTest();
                    if (type == "Exam")
                    {
                        agreement_test_available = agreementg.AgreementTests.Where(x => x.id_exam == examProfile).FirstOrDefault();
                    }
                    else
                    {
                        agreement_test_available = agreementg.AgreementTests.Where(x => x.id_profile == examProfile).FirstOrDefault();
                    }
                    if (agreement_test_available != null)
                    {
                        // The same ordering applies as for own agreements. The range with the
                        // smallest max is chosen, and a test with no ranges makes First() throw.
                        var ranges_on_agreement = agreement_test_available.AgreementTestRanges.OrderBy(x => x.max ?? int.MaxValue);
                        agreement_available.id_agreement = agreementg.id_agreement;
                        agreement_available.contract_number = agreementg.contract_number;
                        agreement_available.id_agreement_test_range = ranges_on_agreement.First().id_agreement_test_ranges;
                        agreement_available.percentage = ranges_on_agreement.First().percentage;
                        agreement_available.is_global = true;
                    }
                }
            }
            return agreement_available;
        }

        /// <summary>
        /// Each company costs one extra count query, so the number of database round trips grows
        /// with the number of companies.
        /// </summary>
        public async Task<List<CompaniesAgreements>> ListClientsAgreements()
        {
            List<CompaniesAgreements> listAgreementByCompany = new List<CompaniesAgreements>();
            // Business names are included so that the default RFC can be read in memory below.
            var clients = await _context.Company.Include(x => x.CompanyBusinessName).ToListAsync();
            foreach (var client in clients)
            {
                
                    // The count covers only agreements with status true. It ignores validity and
                    // authorization, unlike the lookup above.
                    var companyAgreementsCount = _context.Agreements.Where(x => x.status == true && x.id_company == client.id_company).Count();
                    // rfc comes from the business name marked is_default, or is null when the
                    // company has none.
                    var companies = new CompaniesAgreements() { id_company = client.id_company, name = client.name, rfc = client.CompanyBusinessName.Where(x => x.is_default).Select(x => x.rfc).FirstOrDefault(),  code = client.code, cont_agreements = companyAgreementsCount };
                    listAgreementByCompany.Add(companies);
                
            }
            return listAgreementByCompany;
        }
    }
}
