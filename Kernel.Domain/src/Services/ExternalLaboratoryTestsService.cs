/*
 * Keeps external laboratory tests in the database through EF Core. Each test links a laboratory to
 * an exam or a profile, and has a price history and reception time windows. Creating a test first
 * looks for the same laboratory, exam and profile combination and skips it if found. Otherwise it
 * inserts the test, saves to obtain its key, adds an open price row and then adds each reception.
 * Updating an existing test closes the open price and starts a new one when the amount differs,
 * and adds or edits receptions. Changes are saved one step at a time rather than once per batch,
 * and listing joins each test with its exam or profile details, open price and receptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kernel.Entities.Configuration;
using Kernel.Domain.Interfaces;
using Kernel.Data;
using Microsoft.AspNetCore.Http.Features;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.ExternalLaboratoryTests;
using Kernel.Domain.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// All methods share the one DbContextKernel given to the constructor, so entities loaded in
    /// one step are tracked by the same context that saves them.
    /// </summary>
    public class ExternalLaboratoryTestsService : IExternalLaboratoryTestsService
    {
        private readonly DbContextKernel _context;
        public ExternalLaboratoryTestsService(DbContextKernel context)
        {
            _context = context;
        }
        /// <summary>
        /// Each list item is handled on its own. An item whose combination already exists is
        /// skipped silently, without touching its price or receptions.
        /// </summary>
        public async Task CreateExternalLaboratoryTest(List<CreateViewModel> model)
        {
            foreach (var item in model)
            {
                // A zero in the request means "none", so it is turned into null before comparing,
                // and EF Core translates the comparison with null into an IS NULL test. Example:
                // id_exam 5 with id_profile 0 matches a row with id_exam 5 and no profile.
                var validateExternalTest = await _context.ExternalLaboratoryTests
                   .Where(e => e.id_external_laboratory == item.id_external_laboratory
                     && e.id_exam == (item.id_exam == 0 ? null : item.id_exam)
                     && e.id_profile == (item.id_profile == 0 ? null : item.id_profile)
                    ).FirstOrDefaultAsync();
                if (validateExternalTest is null)
                {
                    try
                    {
                        var external_test = new ExternalLaboratoryTests
                        {
                            id_external_laboratory = item.id_external_laboratory,
                            id_exam = item.id_exam == 0 ? null : item.id_exam,
                            id_profile = item.id_profile == 0 ? null : item.id_profile,
                        };
                        _context.ExternalLaboratoryTests.Add(external_test);
                        // This save must come before the price insert, because the generated
                        // id_external_laboratory_test is only written back to the entity once
                        // SaveChangesAsync has run.
                        await _context.SaveChangesAsync();
                        var id_external_laboratory_test = external_test.id_external_laboratory_test;
                        // A key of zero means no key was assigned, and then no price or receptions
                        // are written for this item.
                        if (id_external_laboratory_test != 0)
                        {
                            // The first price row sets only from. Its to stays empty, and
                            // ListExternalLaboratoryTests reads a row with an empty to as the
                            // current price.
                            var prices = new ExternalLaboratoryTestPrices
                            {
                                id_external_laboratory_test = id_external_laboratory_test,
                                price = item.price,
                                from = DateTime.Now,
                            };
                            _context.ExternalLaboratoryTestPrices.Add(prices);
                            await _context.SaveChangesAsync();
                            // The reception list must not be null. An empty list simply adds no
                            // receptions.
                            if (item.listExternalLaboratoryTestReceptions.Count >= 1)
                            {
                                foreach (var receptions in item.listExternalLaboratoryTestReceptions)
                                {
                                    // Receptions are linked by laboratory and exam, not by the new
                                    // test key, which matches how ListExternalLaboratoryTests
                                    // reads them. from and to arrive as strings for
                                    // TimeSpan.Parse, so "08:30" becomes 8 hours 30 minutes, and a
                                    // malformed string throws FormatException after earlier items
                                    // are already saved.
                                    var external_tests_receptions = new ExternalLaboratoryTestReceptions
                                    {
                                        id_external_laboratory = item.id_external_laboratory,
                                        id_exam = item.id_exam,
                                        days_of_week = receptions.days_of_week,
                                        from = TimeSpan.Parse(receptions.from),
                                        to = TimeSpan.Parse(receptions.to),
                                    };
                                    _context.ExternalLaboratoryTestReceptions.Add(external_tests_receptions);
                                    await _context.SaveChangesAsync();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }
        /// <summary>
        /// Only the test row itself is removed here. A key that matches no test raises
        /// KernelNotFoundException and nothing is saved.
        /// </summary>
        public async Task Delete(int id_external_laboratory_test)
        {
            var item = await _context.ExternalLaboratoryTests.Where(e => e.id_external_laboratory_test == id_external_laboratory_test).FirstOrDefaultAsync();
            if (item is null)
            {
                throw new KernelNotFoundException();
            }
            _context.ExternalLaboratoryTests.Remove(item);
            await _context.SaveChangesAsync();
        }
        /// <summary>
        /// Removes one reception window by its own key. Receptions are read back by laboratory and
        /// exam, so the window disappears from every listed test of that pair.
        /// </summary>
        public async Task DeleteReceptions(int id_external_laboratory_test_reception)
        {
            var reception = await _context.ExternalLaboratoryTestReceptions.Where(r => r.id_external_laboratory_test_reception == id_external_laboratory_test_reception).FirstOrDefaultAsync();
            if (reception is null)
            {
                throw new KernelNotFoundException();
            }
            _context.ExternalLaboratoryTestReceptions.Remove(reception);
            await _context.SaveChangesAsync();
        }
        /// <summary>
        /// Returns one entry per stored test of the laboratory and leaves out tests whose exam or
        /// profile row can no longer be found.
        /// </summary>
        public async Task<List<ListExternalLaboratoryTest>> ListExternalLaboratoryTests(int id_external_laboratory)
        {
            List<ListExternalLaboratoryTest> listTestExternalLaboratory = new List<ListExternalLaboratoryTest>();

            // Include loads Exam and Profile in the same query, so the code and name used further
            // down are already present on each test.
            var result = await _context.ExternalLaboratoryTests.Where(t => t.id_external_laboratory == id_external_laboratory).Include(t => t.Exam).Include(t => t.Profile).ToListAsync();

            foreach (var item in result)
            {
                bool validTest = true;
                // The exam takes precedence. When id_exam is set, only Exams is checked, and
                // id_profile is looked up only when there is no exam. continue drops the test from
                // the result.
                if (item.id_exam != null)
                {
                    var exam = await _context.Exams.Where(e => e.id_exam == item.id_exam).FirstOrDefaultAsync();
                    if (exam is null)
                    {
                        validTest = false;
                        continue;
                    }
                }
                else
                {
                    if (item.id_profile != null)
                    {
                        var profile = await _context.Profiles.Where(p => p.id_profile == item.id_profile).FirstOrDefaultAsync();

                        if (profile is null)
                        {
                            validTest = false;
                            continue;
                        }
                    }
                }

                if (validTest)
                {
                    // Receptions are kept per laboratory and exam.
                    List<ListExternalLaboratoryTestReceptions> testReceptions = await _context.ExternalLaboratoryTestReceptions
                        .Where(r => r.id_external_laboratory == item.id_external_laboratory && r.id_exam == item.id_exam)
                        .Select(r => new ListExternalLaboratoryTestReceptions
                        {
                            id_external_laboratory_test_reception = r.id_external_laboratory_test_reception,
                            id_external_laboratory_test = item.id_external_laboratory_test,
                            days_of_week = r.days_of_week,
                            from = r.from,
                            to = r.to
                        }).ToListAsync();

                    // The current price is the row whose to is empty. UpdateExternalLaboratoryTest
                    // closes the old row before adding a new one, which keeps one open row per
                    // test, and FirstOrDefaultAsync takes the first if there are several.
                    var price = await _context.ExternalLaboratoryTestPrices.Where(p => p.id_external_laboratory_test == item.id_external_laboratory_test && p.to == null).FirstOrDefaultAsync();

                    ListExternalLaboratoryTest? test = null;

                    // With no exam, the code and name come from the profile's abbreviation and
                    // name, and otherwise from the exam's code and name. The price key is returned
                    // with the entry and is what UpdateExternalLaboratoryTest later uses to find
                    // the price row.
                    test = new ListExternalLaboratoryTest
                    {
                        id_external_laboratory_test = item.id_external_laboratory_test,
                        id_external_laboratory = item.id_external_laboratory,
                        id_exam = item.id_exam,
                        id_profile = item.id_profile,
                        code_profile_exam = item.id_exam == null ? item.Profile.abbreviation : item.Exam.code,
                        name_profile_exam = item.id_exam ==  null ? item.Profile.name : item.Exam.name,
                        id_external_laboratory_test_price = price.id_external_laboratory_test_price,
                        price = price.price,
                        listExternalLaboratoryTestReceptions = testReceptions,
                    };
                    listTestExternalLaboratory.Add(test);
                }
            }
            return listTestExternalLaboratory;
        }
        /// <summary>
        /// An entry whose id_external_laboratory_test is zero is treated as new and goes through
        /// the same duplicate check and inserts as CreateExternalLaboratoryTest. Any other id
        /// updates the price and receptions of that existing test.
        /// </summary>
        public async Task UpdateExternalLaboratoryTest(List<UpdateExternalLaboratoryTests> model)
        {
            foreach (var externalTest in model)
            {
                if (externalTest.id_external_laboratory_test == 0)
                {
                    // Zero ids become null here exactly as in creation, so a matching row found
                    // here makes the entry a no-op.
                    var validateExternalTest = await _context.ExternalLaboratoryTests
                   .Where(e => e.id_external_laboratory == externalTest.id_external_laboratory
                     && e.id_exam == (externalTest.id_exam == 0 ? null : externalTest.id_exam)
                     && e.id_profile == (externalTest.id_profile == 0 ? null : externalTest.id_profile)
                    ).FirstOrDefaultAsync();

                    if (validateExternalTest is null)
                    {
                        try
                        {
                            var external_test = new ExternalLaboratoryTests
                            {
                                id_external_laboratory = externalTest.id_external_laboratory,
                                id_exam = externalTest.id_exam == 0 ? null : externalTest.id_exam,
                                id_profile = externalTest.id_profile == 0 ? null : externalTest.id_profile,
                            };

                            _context.ExternalLaboratoryTests.Add(external_test);
                            await _context.SaveChangesAsync();

                            var id_external_laboratory_test = external_test.id_external_laboratory_test;

                            if (id_external_laboratory_test != 0)
                            {
                                var prices = new ExternalLaboratoryTestPrices
                                {
                                    id_external_laboratory_test = id_external_laboratory_test,
                                    price = externalTest.price,
                                    from = DateTime.Now,
                                };
                                _context.ExternalLaboratoryTestPrices.Add(prices);
                                await _context.SaveChangesAsync();

                                if (externalTest.listExternalLaboratoryTestReceptions.Count >= 1)
                                {
                                    foreach (var receptions in externalTest.listExternalLaboratoryTestReceptions)
                                    {
                                        // In this path the reception takes id_exam.Value, so a new
                                        // test sent with receptions needs an exam id, and a null
                                        // id_exam throws InvalidOperationException.
                                        var external_tests_receptions = new ExternalLaboratoryTestReceptions
                                        {
                                            id_external_laboratory = externalTest.id_external_laboratory,
                                            id_exam = externalTest.id_exam.Value,
                                            days_of_week = receptions.days_of_week,
                                            from = TimeSpan.Parse(receptions.from),
                                            to = TimeSpan.Parse(receptions.to),
                                        };

                                        _context.ExternalLaboratoryTestReceptions.Add(external_tests_receptions);
                                        await _context.SaveChangesAsync();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                }
                else
                {
                    // The price row is found by the price key sent with the entry, not by the test
                    // key. If no such row exists, KernelNotFoundException stops the batch before
                    // this entry changes anything.
                    var priceChanged = await _context.ExternalLaboratoryTestPrices.Where(p => p.id_external_laboratory_test_price == externalTest.id_external_laboratory_test_price).FirstOrDefaultAsync();

                    if (priceChanged is null)
                    {
                        throw new KernelNotFoundException();
                    }

                    // Valida si se cambio el precio y se actualiza el registro
                    if (priceChanged.price != externalTest.price)
                    {
                        // The old row is closed and saved before the new one is added, so only one
                        // row stays open. Example: stored 100 and incoming 120 gives the 100 row a
                        // to of now and starts a 120 row at now. Incoming 100 leaves the history
                        // as it is.
                        priceChanged.to = DateTime.Now;
                        await _context.SaveChangesAsync();

                        // The new row takes its test key from the request entry, while the closed
                        // row was found by the price key.
                        var prices = new ExternalLaboratoryTestPrices
                        {
                            id_external_laboratory_test = externalTest.id_external_laboratory_test,
                            price = externalTest.price,
                            from = DateTime.Now,
                        };
                        _context.ExternalLaboratoryTestPrices.Add(prices);
                        await _context.SaveChangesAsync();
                    }

                    //Valida si se actualizaron los horarios del exterior.
                    var listExternalLaboratoryTestReceptions = externalTest.listExternalLaboratoryTestReceptions;
                    // Receptions are handled whether or not the price changed. Receptions that are
                    // left out of the request are kept, and removing one needs DeleteReceptions.
                    if (listExternalLaboratoryTestReceptions.Count >= 1)
                    {
                        foreach (var item in listExternalLaboratoryTestReceptions)
                        {
                            if (item.id_external_laboratory_test_reception == 0) //Crea un nuevo registro.
                            {
                                // A new window is tied to the laboratory and exam of the request,
                                // like receptions added at creation, and is saved at once.
                                var data = new ExternalLaboratoryTestReceptions
                                {
                                    id_external_laboratory = externalTest.id_external_laboratory,
                                    id_exam = externalTest.id_exam.Value,
                                    days_of_week = item.days_of_week,
                                    from = TimeSpan.Parse(item.from),
                                    to = TimeSpan.Parse(item.to),

                                };
                                _context.ExternalLaboratoryTestReceptions.Add(data);
                                await _context.SaveChangesAsync();
                            }
                            else //Actualiza el registro actulmente existente.
                            {
                                try
                                {
                                    // An unknown reception id raises KernelNotFoundException.
                                    // Windows handled earlier in this loop and the price change
                                    // above are already saved by then.
                                    var receptions = await _context.ExternalLaboratoryTestReceptions.Where(r => r.id_external_laboratory_test_reception == item.id_external_laboratory_test_reception)
                                        .FirstOrDefaultAsync();

                                    if (receptions is null)
                                    {
                                        throw new KernelNotFoundException();
                                    }

                                    // Only the days and the time window are replaced. The
                                    // laboratory and exam of an existing reception are kept.
                                    receptions.days_of_week = item.days_of_week;
                                    receptions.from = TimeSpan.Parse(item.from);
                                    receptions.to = TimeSpan.Parse(item.to);

                                    await _context.SaveChangesAsync();

                                }
                                catch (Exception ex)
                                {
                                    throw ex;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
