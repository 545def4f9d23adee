using ClosedXML.Excel;
using CsvHelper;
using Kernel.Data;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using Kernel.Entities.Configuration;
using System.Linq.Expressions;
using System.Threading.Tasks;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.tool.xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Kernel.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using System.Net.Http;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.AgreementTest;
using System.Web;
using Kernel.Domain.Utilities;
using Microsoft.AspNetCore.Hosting;

namespace Kernel.Domain.Services
{
    public partial class AgreementService : IAgreementService
    {
#if AGREEMENT_TEST_DESIGN // Left out of the build: test agreements by state (_agreementTestService, contract_name, beneficiary_count, initial_date, total, State), found nowhere in this program.
        public async Task<PageResult<ListAgreementTest>> GetGridDataTestAgreement()
        {
            // Only test agreements in state 1 are listed, projected to the fields the grid shows
            // plus company and state ids.
            IQueryable<ListAgreementTest> lstQry = _agreementTestService.GetAgreementTestByState(1).Agreements
                .Select(sl => new ListAgreementTest
                {
                    id_agreement = sl.id_agreement,
                    contract_number = sl.contract_number,
                    contract_name = sl.contract_name,
                    beneficiary_count = sl.beneficiary_count,
                    initial_date = sl.initial_date,
                    total = sl.total,
                    Company = new CompanyModel
                    {
                        id_company = sl.Company.id_company,
                        comercial_name = sl.Company.comercial_name,
                    },
                    State = new StateModel
                    {
                        id_state = sl.State.id_state
                    }
                });

            // Counting runs as a separate query before the rows are materialized.
            var len = await lstQry.CountAsync();

            // Every row is returned as a single page. Whenever any rows exist, len / len makes
            // TotalPages 1.
            return new PageResult<ListAgreementTest>
            {
                Rows = await lstQry.ToListAsync(),
                TotalRows = len,
                TotalPages = (long)Math.Ceiling((double)len / Math.Max(len, 1)),
                Page = 1
            };
        }
#endif
        public async Task<GetAllAgreementsCompany> GetAllAgreementsCompany(int id_company)
        {
            var series = new List<decimal>();
            var labels = new List<string>();

            // Only transactions in periods with no end date or no payment date are counted, summed
            // per agreement for the given company.
            var responses = await _context.AgreementTransaction
                .Include(t => t.Agreement)
                .Include(t => t.AgreementPeriod)
                .Where(t => t.AgreementPeriod.to == null || t.AgreementPeriod.payment_at == null)
                .Where(t => t.Agreement.id_company == id_company)
                .GroupBy(t => t.id_agreement)
                .Select(t => new
                {
                    convenio = t.Key,
                    total = t.Sum(ta => ta.amount)
                })
                .ToListAsync();

            foreach (var agreement in responses)
            {
                // This applies the same open-or-unpaid period filter as the transaction query, so
                // paid amounts are subtracted only from the periods counted there. It runs once
                // per agreement.
                var amountPaid = _context.AgreementPaymentPeriod
                .Include(x => x.AgreementPeriod).ThenInclude(x => x.Agreement)
                .Where(x => x.AgreementPeriod.to == null || x.AgreementPeriod.payment_at == null)
                .Where(x => x.AgreementPeriod.Agreement.id_company == id_company)
                .Where(x => x.AgreementPeriod.Agreement.id_agreement == agreement.convenio)
                .Sum(x => x.amount);

                // The agreement is loaded only to read its contract number for the chart label.
                var response = await _context.Agreements.Where(a => a.id_agreement == agreement.convenio).FirstOrDefaultAsync();

                decimal total = 0;

                // The transaction sum can come out negative, so its absolute value is taken before
                // netting. For example, a sum of -250 becomes 250, and after 100 already paid the
                // chart shows 150.
                if (agreement.total < 0) 
                {
                    total = agreement.total * -1;
                }
                else
                {
                    total = agreement.total;
                }

                total = total - amountPaid;

                // Series and labels are appended together so that index i in both lists refers to
                // the same agreement.
                series.Add(total);
                labels.Add($"Conv. {response.contract_number}");
            }

            return new GetAllAgreementsCompany()
            {
                series = series,
                labels = labels
            };
        }
    }
}
