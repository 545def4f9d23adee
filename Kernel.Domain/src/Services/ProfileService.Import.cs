/*
 * Validates profiles against a commercial line, imports profiles and their default-rate prices
 * from an uploaded CSV, reads current prices per commercial line, trims numeric strings to an
 * analyte's configured digit counts, and looks up profiles and exams by code. Every method reads
 * or writes through the shared _context. ProfileValidation also calls _examService.ExamValidation
 * for each exam of the profile. The CSV import splits each row with SplitCsvLine. For each row it
 * either creates or completes a profile, or turns a simple exam with the same code into a profile
 * and then deletes that exam. Validation results come back as a message string, and null means
 * success.
 */
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Profiles;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Administration;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.Extensions.Configuration;
using System.IdentityModel.Tokens.Jwt;
using Newtonsoft.Json;
using QRCoder;
using System.Drawing.Imaging;
using HtmlAgilityPack;
using CodingSeb.ExpressionEvaluator;

namespace Kernel.Domain.Services
{
    public partial class ProfileService : IProfileService
    {

        /// <summary>
        /// VALIDACION PERFILES (PROFILEEXAM)
        /// 1) Validar que el perfil exista
        /// 2) Validar que el perfil tenga un precio asignado para la linea comercial
        /// 3) Validar que el perfil emplee examenes y que cada examen sea valido para la linea comercial
        /// </summary>
        public async Task<string> ProfileValidation(int id_profile, int id_commercial_line)
        {
            // Each check returns the first Spanish message that fails, so a caller only ever sees
            // one problem. Null is returned only after every check passes.
            var profile = await _context.Profiles.Where(p => p.id_profile == id_profile).FirstOrDefaultAsync();
            if (profile == null)
                return "No Existe un Perfil Solicitado";

            // When several prices exist for the profile and line, the one with the highest
            // id_profile_price is taken. Only its presence is checked here, not its value.
            var profile_prices = await _context.ProfilePrices.Where(pp => pp.id_profile == id_profile && pp.id_commercial_line == id_commercial_line).OrderByDescending(x => x.id_profile_price).FirstOrDefaultAsync();
            if (profile_prices == null) return $"El Perfil {profile.name} no Cuenta con un Precio para esta Linea Comercial";

            // Loads the exams linked through ProfileExams. A profile with no links fails here
            // before any exam is checked.
            var exams = await _context.ProfileExams.Include(pe => pe.Exam).Where(pe => pe.id_profile == id_profile).Select(x => x.Exam).ToListAsync();
            if (exams.Count == 0) return $"El Perfil {profile.name} no Emplea ningun Examen";

            foreach (var exam in exams)
            {
                // Per-exam rules are delegated to the exam service. The first non-null message
                // ends the loop, so later exams are not checked.
                var validExam = await _examService.ExamValidation(exam.id_exam, id_commercial_line);
                if (validExam != null) return validExam;
            }

            //retorno de todo si todo esta ok
            return null;
        }

        /// <summary>
        /// Imports profiles from the uploaded file one data row at a time, saving as each row is
        /// handled. Columns are read by position: code, abbreviation, name, cost, price,
        /// public_rate, accredited_rate, type_profile. A file whose name does not end in lowercase
        /// ".csv" is skipped without any error.
        /// </summary>
        public async Task UploadProfileCsv(UploadProfilesCsv model)
        {
            if (model.csvFile.FileName.EndsWith(".csv"))
            {

                using (var sreader = new StreamReader(model.csvFile.OpenReadStream()))
                {

                    // Consumes the header line so the loop starts on data. An empty file makes
                    // ReadLine return null, and Split then throws.
                    string[] headers = sreader.ReadLine().Split(',');



                    while (!sreader.EndOfStream)
                    {

                        // Quoted fields may contain commas, and a row with fewer than eight fields
                        // throws IndexOutOfRangeException.
                        var rows = SplitCsvLine(sreader.ReadLine());

                        var code = rows[0];
                        var abbreviation = rows[1];
                        var name = rows[2];
                        var cost = rows[3];
                        var price = rows[4];
                        var public_rate = rows[5];
                        var accredited_rate = rows[6];
                        var type_profile = rows[7];

                        //VALIDAMOS SI CORRESPONDE AL PERFIL O A UNA SIMPLE
                        var valid_profile_in_exam = await _context.Exams.Where(x => x.code.ToLower() == code.ToLower()).FirstOrDefaultAsync();
                        // No exam has this code, so the row describes a profile. A new profile is
                        // created, or an existing one is given prices if it has none.
                        if (valid_profile_in_exam == null)
                        {

                            //VALIDAMOS SI YA EXISTE EL PERFIL
                            var valid_profile = await _context.Profiles.Where(x => x.code.ToLower() == code.ToLower()).FirstOrDefaultAsync();
                            if (valid_profile == null)
                            {
                                try
                                {
                                    // is_curve is false only when type_profile is exactly
                                    // "perfil". "Perfil" or an empty column both give a curve.
                                    var profile = new Entities.Configuration.Profile
                                    {
                                        name = name,
                                        abbreviation = abbreviation,
                                        code = code,
                                        is_critic = false,
                                        is_curve = type_profile == "perfil" ? false : true,

                                    };

                                    _context.Profiles.Add(profile);
                                    // Saving here assigns id_profile, which the Price rows below
                                    // need.
                                    await _context.SaveChangesAsync();

                                    if (profile.id_profile > 0)
                                    {
                                        //OBTENEMOS LAS RAZONES SOCIALES
                                        var commercialLineList = await _context.CommercialLine.ToListAsync();

                                        // This throw is inside the try, so the catch below rewraps
                                        // it as a KernelException with the same message.
                                        if (commercialLineList.Count() == 0)
                                        {
                                            throw new KernelConflictException("AGREGA AL MENOS UNA RAZÓN SOCIAL, PARA CONTINUAR CON EL PROCESO");
                                        }

                                        foreach (var line in commercialLineList)
                                        {
                                            //OBTENEMOS LAS TARIFAS DE ESA RAZON SOCIAL
                                            var rates = await _context.Rates.Where(x => x.id_commercial_line == line.id_commercial_line && x.default_rate == true).ToListAsync();

                                            //INSERTAMOS PRECIO A CADA UNA DE LAS TARIFAS REGISTRADADAS
                                            foreach (var rate in rates)
                                            {

                                                // Every default rate gets the same CSV price. An
                                                // empty price column stores zero, and any other text
                                                // goes through decimal.Parse, which throws on
                                                // non-numeric input. Setting from to now and leaving
                                                // to unset makes this the price in force for
                                                // getPriceFromRates.
                                                var exampPrice = new Entities.Configuration.Price
                                                {
                                                    id_rate = rate.id_rate,
                                                    id_profile = profile.id_profile,
                                                    price = price != "" ? decimal.Parse(price) : decimal.Zero,
                                                    from = DateTime.Now
                                                };

                                                _context.Price.Add(exampPrice);
                                                // Each Price is saved on its own, so prices written
                                                // for earlier rates or lines stay stored if a later
                                                // one fails.
                                                await _context.SaveChangesAsync();

                                            }

                                        }

                                    }


                                }
                                catch (Exception ex)
                                {
                                    // Only the message is kept when rewrapping, so the original
                                    // exception type and stack trace are not carried along.
                                    throw new KernelException(ex.Message);
                                }

                            }
                            else
                            {
                                // An existing profile gets prices only when it has no Price row at
                                // all. A profile with even one price is left as it is, and its
                                // name, abbreviation and curve flag are not updated from the row.
                                var validProfile = _context.Price.Where(x => x.id_profile == valid_profile.id_profile);

                                if (await validProfile.FirstOrDefaultAsync() == null)
                                {
                                    var commercialLineList = await _context.CommercialLine.ToListAsync();

                                    if (commercialLineList.Count() == 0)
                                    {
                                        // Unlike the new-profile path, this throw is not inside a
                                        // try, so it leaves the method as a
                                        // KernelConflictException.
                                        throw new KernelConflictException("AGREGA AL MENOS UNA RAZÓN SOCIAL, PARA CONTINUAR CON EL PROCESO");
                                    }

                                    foreach (var line in commercialLineList)
                                    {
                                        var rates = await _context.Rates.Where(x => x.id_commercial_line == line.id_commercial_line && x.default_rate == true).ToListAsync();

                                        foreach (var rate in rates)
                                        {

                                            var exampPrice = new Entities.Configuration.Price
                                            {
                                                id_rate = rate.id_rate,
                                                id_profile = valid_profile.id_profile,
                                                price = price != "" ? decimal.Parse(price) : decimal.Zero,
                                                from = DateTime.Now
                                            };

                                            _context.Price.Add(exampPrice);
                                            await _context.SaveChangesAsync();

                                        }

                                    }

                                }

                            }

                        }
                        else
                        {

                            // An exam already uses this code. Only simple exams are converted; a
                            // row whose code matches a non-simple exam is skipped.
                            var id_profile = 0;

                            //VALIDAMOS SI PASA POR ALGUN FILTRO
                            if (valid_profile_in_exam.is_simple == true)
                            {

                                //VALIDAMOS SI YA EXISTE EL PERFIL
                                var valid_profile = await _context.Profiles.Where(x => x.code.ToLower() == code.ToLower()).FirstOrDefaultAsync();
                                if (valid_profile == null)
                                {
                                    try
                                    {
                                        var profile = new Entities.Configuration.Profile
                                        {
                                            name = name,
                                            abbreviation = abbreviation,
                                            code = code,
                                            is_critic = false,
                                            is_curve = type_profile == "perfil" ? false : true,

                                        };

                                        _context.Profiles.Add(profile);
                                        await _context.SaveChangesAsync();

                                        // id_profile is shared by the new-profile and
                                        // existing-profile paths, so the pricing code below works
                                        // the same way in both.
                                        id_profile = profile.id_profile;

                                        if (id_profile > 0)
                                        {
                                            //OBTENEMOS LAS RAZONES SOCIALES
                                            var commercialLineList = await _context.CommercialLine.ToListAsync();

                                            if (commercialLineList.Count() == 0)
                                            {
                                                throw new KernelConflictException("AGREGA AL MENOS UNA RAZÓN SOCIAL, PARA CONTINUAR CON EL PROCESO");
                                            }

                                            foreach (var line in commercialLineList)
                                            {
                                                //OBTENEMOS LAS TARIFAS DE ESA RAZON SOCIAL
                                                var rates = await _context.Rates.Where(x => x.id_commercial_line == line.id_commercial_line && x.default_rate == true).ToListAsync();

                                                //INSERTAMOS PRECIO A CADA UNA DE LAS TARIFAS REGISTRADADAS
                                                foreach (var rate in rates)
                                                {

                                                    var price_profile = new Entities.Configuration.Price
                                                    {
                                                        id_rate = rate.id_rate,
                                                        id_profile = id_profile,
                                                        price = price != "" ? decimal.Parse(price) : decimal.Zero,
                                                        from = DateTime.Now
                                                    };

                                                    _context.Price.Add(price_profile);
                                                    await _context.SaveChangesAsync();

                                                }

                                            }

                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        throw new KernelException(ex.Message);
                                    }

                                }
                                else
                                {
                                    // Same rule as the non-exam path: any existing price blocks
                                    // new ones.
                                    id_profile = valid_profile.id_profile;

                                    var validProfile = _context.Price.Where(x => x.id_profile == id_profile);

                                    if (await validProfile.FirstOrDefaultAsync() == null)
                                    {
                                        var commercialLineList = await _context.CommercialLine.ToListAsync();

                                        if (commercialLineList.Count() == 0)
                                        {
                                            throw new KernelConflictException("AGREGA AL MENOS UNA RAZÓN SOCIAL, PARA CONTINUAR CON EL PROCESO");
                                        }

                                        foreach (var line in commercialLineList)
                                        {
                                            var rates = await _context.Rates.Where(x => x.id_commercial_line == line.id_commercial_line && x.default_rate == true).ToListAsync();

                                            foreach (var rate in rates)
                                            {

                                                var exampPrice = new Entities.Configuration.Price
                                                {
                                                    id_rate = rate.id_rate,
                                                    id_profile = id_profile,
                                                    price = price != "" ? decimal.Parse(price) : decimal.Zero,
                                                    from = DateTime.Now
                                                };

                                                _context.Price.Add(exampPrice);
                                                await _context.SaveChangesAsync();

                                            }

                                        }

                                    }

                                }


                                //ELIMINAMOS LA INFORMACION DEL COSTO DEL EXAMEN SIMPLE
                                var compareExam = await _context.ExamProductionCosts.Where(x => x.id_exam == valid_profile_in_exam.id_exam).ToListAsync();
                                // Once the profile exists, the simple exam with the same code is
                                // dismantled in order: first its production costs, then its
                                // prices, then the exam row itself.
                                if (compareExam != null)
                                {
                                    _context.ExamProductionCosts.RemoveRange(compareExam);
                                    await _context.SaveChangesAsync();
                                }


                                // The exam's Price rows are only marked for removal here. They are
                                // written by the SaveChangesAsync that follows removing the exam.
                                var existPrice = _context.Price.Where(x => x.id_exam == valid_profile_in_exam.id_exam);

                                var priceList = await existPrice.ToListAsync();

                                if (priceList.Count() > 0)
                                {
                                    _context.Price.RemoveRange(priceList);
                                }


                                var exam = _context.Exams.Where(x => x.id_exam == valid_profile_in_exam.id_exam);

                                var response = await exam.FirstOrDefaultAsync();

                                // After the exam is removed, this code no longer matches any exam.
                                // A later row or re-import with the same code therefore takes the
                                // non-exam path.
                                if (response != null)
                                {
                                    _context.Exams.Remove(response);
                                    await _context.SaveChangesAsync();
                                }

                            }

                        }

                    }

                }


            }
        }

        /// <summary>
        /// For each commercial line, returns one of the profile's prices that is in force now: from
        /// is not after now, and to is either empty or not before now. Lines with no such price are
        /// left out, so the list can be shorter than the number of lines, or empty.
        /// </summary>
        public async Task<List<ListPricesByRates>> getPriceFromRates(int id_profile)
        {

            var commercialLineList = await _context.CommercialLine.ToListAsync();

            List<ListPricesByRates> listPrices = new List<ListPricesByRates>();

            foreach (var commercialLine in commercialLineList)
            {

                // No ordering is applied. If several prices on a line's rates are in force, which
                // one comes back depends on the database.
                var price = await _context.Price.Include(p => p.Rate).Where(p => p.Rate.id_commercial_line == commercialLine.id_commercial_line &&
                    p.id_profile == id_profile && (p.from <= DateTime.Now && (p.to == null || p.to.Value >= DateTime.Now))).FirstOrDefaultAsync();

                if (price != null)
                {
                    // The decimal price is converted to double for the DTO.
                    listPrices.Add(new ListPricesByRates
                    {
                        id_commercial_line = commercialLine.id_commercial_line,
                        price = (double)price.price
                    });
                }

            }

            return listPrices;
        }

        /// <summary>
        /// Cuts a numeric string to the analyte's configured integer and decimal digit counts. It
        /// returns a Spanish sentence describing the result, not the number itself.
        /// </summary>
        public async Task<string> RecorteCadena(string numero, int id_analyte)
        {

            // An analyte with no AnalyteNumbers row has no digit counts to apply: it is not found.
            var search = await _context.AnalyteNumbers.Where(x => x.id_analyte == id_analyte).FirstOrDefaultAsync();
            if (search == null)
                throw new KernelNotFoundException();

            // Splits on '.' only. With "1.2.3", the first two parts are used and the rest are
            // ignored.
            var cadenas = numero.Split('.');
            string integer = "";
            string decimals = "";
            float final;

            if (search != null)
            {

                var leftBefore = cadenas.Length == 1 ? cadenas[0] : cadenas[0];
                // A missing decimal part becomes "0", so "12" with decimals = 2 yields "00" after
                // padding.
                var rightBefore = cadenas.Length > 1 ? cadenas[1] : "0";

                //entero
                for (int i = 0; i < leftBefore.Length; i++)
                {
                    // Keeps the leading digits, not the trailing ones: "12345" with integers = 3
                    // becomes "123".
                    if (i == search.integers)
                    {
                        break;
                    }

                    integer = integer + leftBefore[i].ToString();

                }

                //decimal
                for (int e = 0; e < rightBefore.Length; e++)
                {
                    // Stops after search.decimals digits, with no rounding: "6789" with decimals =
                    // 2 gives "67".
                    if (e == search.decimals)
                    {
                        break;
                    }

                    decimals = decimals + rightBefore[e].ToString();
                }


                // Pads short parts with leading zeros: "7" with integers = 3 becomes "007".
                // The decimal part is padded on the right, so ".5" with decimals = 2 becomes
                // ".50".
                integer = integer.ToString().PadLeft(search.integers, '0');
                decimals = decimals.ToString().PadRight(search.decimals, '0');

            }

            // Worked example: "12345.6789" with integers = 3 and decimals = 2 gives integer "123",
            // decimals "67" and final 123.67. With integers = 0, the integer part is forced to
            // "0". With decimals = 0, no fraction is appended.
            final = float.Parse((search.integers == 0 ? "0" : integer) + (search.decimals == 0 ? "" : "." + decimals));

            // The message shows the padded strings joined by a dot even when a count is zero, next
            // to the parsed float. The float's text can drop trailing zeros, so "123.50" appears
            // as 123.5.
            return "El analito pide lo siguiente: Enteros: " + search.integers + " con tantos decimales:  " + search.decimals + ", el resultado es: -> " + integer + "." + decimals + ", el resultado formateado es el siguiente: " + final;

        }

        /// <summary>
        /// Finds profiles and exams whose code equals the query, ignoring case, and tags each id
        /// with its kind: "-1" for a profile, "-0" for an exam. Profiles are listed before exams,
        /// and no match gives an empty list. For example, profile 12 and exam 40 that both have
        /// code "GLU" give "12-1" then "40-0".
        /// </summary>
        public async Task<List<SearchProfileExamCode>> ListProfileExamCode(string query)
        {

            var lista = new List<SearchProfileExamCode>();

            var profiles = await _context.Profiles.Where(p => p.code.ToUpper() == query.ToUpper()).ToListAsync();

            foreach (var profile in profiles)
            {

                lista.Add(
                    new SearchProfileExamCode
                    {
                        id_code = profile.id_profile.ToString() + "-1"
                    });

            }

            var exams = await _context.Exams.Where(e => e.code.ToUpper() == query.ToUpper()).ToListAsync();

            foreach (var exam in exams)
            {

                lista.Add(
                    new SearchProfileExamCode
                    {
                        id_code = exam.id_exam.ToString() + "-0"
                    });

            }

            return lista;

        }

        /// <summary>
        /// Splits one CSV line into fields and honors double quotes. A quote opens quoting only at
        /// the start of a field, a doubled quote inside quotes yields one quote, and commas inside
        /// quotes stay in the field. A quote in the middle of an unquoted field is kept as a
        /// literal character.
        /// </summary>
        private static string[] SplitCsvLine(string line)
        {
            var fields = new List<string>();
            var field = new System.Text.StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (inQuotes)
                {
                    // The escaped-quote case is checked first, so a doubled quote inside quotes is
                    // kept as one character instead of closing the field.
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') inQuotes = false;
                    else field.Append(c);
                }
                else if (c == '"' && field.Length == 0) inQuotes = true;
                else if (c == ',') { fields.Add(field.ToString()); field.Clear(); }
                else field.Append(c);
            }
            // The last field is added after the loop. A line with no commas therefore gives one
            // field, and an empty line gives one empty field. Example: a,"b,c","""" gives a, then
            // b,c, then a single quote character. An unclosed quote takes the rest of the line
            // into that field.
            fields.Add(field.ToString());
            return fields.ToArray();
        }

    }
}
