/*
 * Saves an ordered list of analyte definitions for exams, one item at a time. Each item either
 * updates the analyte with its positive id or inserts a new one, and takes the next position
 * number. Items without a positive id_analyte_references then get child rows chosen by analyte
 * type: precoded text links, free-text units, numeric settings and formulas, age and gender
 * ranges, text and numeric alerts, value ranges with custom values, and complex formula inputs.
 * Two dictionaries map zero or negative client ids to the ids the database generates. One maps
 * ranges within an item; the other maps analytes across items. Every step calls SaveChangesAsync
 * right away, so generated ids exist before later rows reference them.
 */
using Kernel.Data;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.PrecodedTexts;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Helpers.Kernel;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        #region Analytes

        /// <summary>
        /// Returns nothing. It throws KernelNotFoundException for a missing analyte, type, unit,
        /// conversion or custom value, and KernelConflictException for a precoded analyte with no
        /// precoded text type.
        /// </summary>
        public async Task CreateOrUpdateAnalytes(List<CreateOrUpdateAnalyteViewModel> model)
        {
            // Position follows list order. Referenced items also consume a number, so the third
            // item in the request gets position 3 whatever its previous position was.
            int contador_posicion = 1;

            // Map of incoming analyte id to stored id, kept across items, so complex-formula
            // inputs can resolve negative ids saved earlier in this request.
            var lista_analitos = new Dictionary<int, int>();

            foreach (var analyte_item in model)
            {
                // Recreated for every item. A temporary range id such as -1 therefore resolves
                // only for the alerts and custom values of the item that defined it.
                var lista_age_gender = new Dictionary<int, int>();

                #region Analyte Group

                int id_analyte_group = 0;
                bool validacion_group = false;

                // A null, zero or negative group id together with a null or empty name means no
                // group. The analyte is then saved with id_analyte_group null.
                if(!(analyte_item.id_analyte_group > 0) && (analyte_item.name_analyte_group == "" || analyte_item.name_analyte_group == null))
                {
                    validacion_group = true;
                }
                else if(analyte_item.id_analyte_group > 0)
                {
                    id_analyte_group = (int)analyte_item.id_analyte_group;
                }
                else
                {
                    // A group name without a positive id creates a new group each time. Two items
                    // naming the same new group in one request get two separate groups.
                    id_analyte_group = CreateAnalyteGroup(analyte_item.id_exam, analyte_item.name_analyte_group);
                }
                                
                #endregion

                // Items without a positive id_analyte_references take this full path with
                // type-specific child rows. Referenced items take the short path in the else
                // branch, which writes only the Analyte row.
                if (!(analyte_item.id_analyte_references > 0))
                {
                    Analyte analyte = null;

                    // A positive id updates that stored analyte. Any other value is treated as a
                    // client-side temporary id for a new analyte.
                    if (analyte_item.id_analyte > 0)
                    {
                        analyte = await _context.Analytes.Where(a => a.id_analyte == analyte_item.id_analyte).FirstOrDefaultAsync();
                        if (analyte != null)
                        {
                            //Analyte
                            analyte.id_exam = analyte_item.id_exam;
                            // The full path always clears any earlier reference, so a referenced
                            // analyte resent without a reference becomes a standalone one.
                            analyte.id_analyte_references = null;
                            analyte.id_analyte_group = validacion_group ? null : id_analyte_group;
                            analyte.id_type_analyte_alt = analyte_item.id_type_analyte;
                            analyte.id_type_analyte = analyte_item.id_type_analyte;
                            analyte.id_info_analyte_alt = analyte_item.id_info_analyte;
                            analyte.loinc_num_alt = analyte_item.loinc_num;
                            analyte.app_code_alt = analyte_item.app_code;
                            analyte.code_alt = analyte_item.code;
                            analyte.name = analyte_item.name;
                            analyte.print = analyte_item.print;
                            analyte.position = contador_posicion;
                            // A missing required flag is stored as false.
                            analyte.required_alt = analyte_item.required ?? false;
                            // The three font flags are kept only when print is true, and
                            // print_format_transform becomes 0 otherwise. For example, bold
                            // requested with print false is saved as false.
                            analyte.print_bold_font = analyte_item.print && analyte_item.print_bold_font;
                            analyte.print_italics_font = analyte_item.print && analyte_item.print_italics_font;
                            analyte.print_underlined_font = analyte_item.print && analyte_item.print_underlined_font;
                            analyte.print_format_transform = analyte_item.print ? analyte_item.print_format_transform : 0;
                            await _context.SaveChangesAsync();
                        }

                        // Changes are saved only when the row was found. An unknown positive id
                        // ends the whole request with not found, and earlier items stay saved.
                        if (analyte == null) { throw new KernelNotFoundException(); }
                        // Existing analytes map to their own id.
                        lista_analitos[analyte.id_analyte] = analyte.id_analyte;
                    }
                    else
                    {
                        try
                        {
                            // The client's temporary id, for example -1, is captured before the
                            // insert because it becomes the key used by complex formulas later in
                            // the request.
                            int id_analyte_aux = (int)analyte_item.id_analyte;

                            analyte = new Analyte() {
                                id_exam = analyte_item.id_exam,
                                id_analyte_group = validacion_group ? null : id_analyte_group,
                                id_type_analyte_alt = analyte_item.id_type_analyte,
                                id_type_analyte = analyte_item.id_type_analyte,
                                id_info_analyte_alt = analyte_item.id_info_analyte == 0 ? null : analyte_item.id_info_analyte,
                                id_mic_bacterium = analyte_item.id_mic_bacterium == 0 ? null : analyte_item.id_mic_bacterium,
                                app_code_alt = analyte_item.app_code,
                                code_alt = analyte_item.code,
                                name = analyte_item.name,
                                print = analyte_item.print,
                                position = contador_posicion,
                                required_alt = analyte_item.required,
                                print_bold_font = analyte_item.print && analyte_item.print_bold_font,
                                print_italics_font = analyte_item.print && analyte_item.print_italics_font,
                                print_underlined_font = analyte_item.print && analyte_item.print_underlined_font,
                                print_format_transform = analyte_item.print ? analyte_item.print_format_transform : 0
                            };

                            _context.Analytes.Add(analyte);
                            // The save fills the generated id_analyte, which every child row below
                            // needs.
                            await _context.SaveChangesAsync();

                            // For example, a client id of -1 saved as 57 stores -1 → 57. A later
                            // complex analyte input with id -1 then links to 57.
                            lista_analitos[id_analyte_aux] = analyte.id_analyte;
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }


                    //AnalytePrecodedText
                    if (analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Precodificado)
                    {
                        // At most one precoded text link per analyte is kept up to date: the first
                        // match is updated, otherwise one is created.
                        var analytePrecodedText = await _context.AnalytePrecodedTexts
                                .Where(apt => apt.id_analyte == analyte.id_analyte)
                                .FirstOrDefaultAsync();

                        // The precoded text type is required for this analyte type. Null gives a
                        // conflict and an unknown id gives not found, both before any precoded
                        // link is written.
                        if(analyte_item.id_type_precoded_text != null)
                        {
                            var exist_type = await _context.TypePrecodedTexts.Where(a => a.id_type_precoded_text == analyte_item.id_type_precoded_text).FirstOrDefaultAsync();
                            if (exist_type == null){ throw new KernelNotFoundException(); }
                        }
                        else
                        {
                            throw new KernelConflictException();
                        }

                        if (analytePrecodedText == null)
                        {
                            analytePrecodedText = new AnalytePrecodedText()
                            {
                                id_analyte = analyte.id_analyte,
                                id_type_precoded_text = (int)analyte_item.id_type_precoded_text
                            };
                            _context.AnalytePrecodedTexts.Add(analytePrecodedText);
                            // Saved before the availables call so the new id_analyte_precoded_text
                            // is set when it is passed on.
                            await _context.SaveChangesAsync();
                        }
                        else
                        {
                            analytePrecodedText.id_type_precoded_text = (int)analyte_item.id_type_precoded_text;
                            await _context.SaveChangesAsync();
                        }

                        //AnalyteAvailable
                        if (analyte_item.list_availables != null)
                        {
                            var availables = new CreateOrUpdateAvailable()
                            {
                                id_analyte = analyte.id_analyte,
                                id_analyte_precoded_text = analytePrecodedText.id_analyte_precoded_text,
                                list_availables = analyte_item.list_availables
                            };
                            // CreateOrUpdateAvailables handles the available options; this method
                            // only supplies the analyte and link ids and the incoming list.
                            await CreateOrUpdateAvailables(availables);
                        }

                        //AnalyteNumber
                        var analyteNumber = await _context.AnalyteNumbers
                            .Where(an => an.id_analyte == analyte.id_analyte)
                            .FirstOrDefaultAsync();
                        // Switching an analyte to precoded drops its numeric definition. Because
                        // of this, analyteNumber is null when the shared block below runs for this
                        // type.
                        if (analyteNumber != null)
                        {
                            _context.AnalyteNumbers.Remove(analyteNumber);
                            await _context.SaveChangesAsync();
                        }
                    }

                    //AnalyteAgeGenderRange
                    if (analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Texto)
                    {
                        var analyteFreeText = await _context.AnalyteFreeText
                            .Where(a => a.id_analyte == analyte.id_analyte)
                            .FirstOrDefaultAsync();
                        // A positive unit must exist; the not-found exception carries its own
                        // message here.
                        if(analyte_item.id_unit > 0)
                        {
                            var exist_unit = await _context.Units.Where(u => u.id_unit == analyte_item.id_unit).FirstOrDefaultAsync();
                            if (exist_unit == null) { throw new Exceptions.KernelNotFoundException("No existe la unidad seleccionada"); }
                        }

                        // With no positive unit, any existing free-text row is left as it is
                        // rather than cleared.
                        if(analyte_item.id_unit > 0)
                        {
                            if (analyteFreeText == null)
                            {
                                analyteFreeText = new AnalyteFreeText() { id_analyte = analyte.id_analyte, id_unit = (int)analyte_item.id_unit };
                                _context.AnalyteFreeText.Add(analyteFreeText);
                                await _context.SaveChangesAsync();
                            }
                            else
                            {
                                analyteFreeText.id_unit = (int)analyte_item.id_unit;
                                await _context.SaveChangesAsync();
                            }
                        }

                        if (analyte_item.analyte_age_gender_ranges != null)
                        {
                            foreach (var analyte_age_gender_range in analyte_item.analyte_age_gender_ranges)
                            {
                                var aagr = analyte_age_gender_range;

                                int? days_from = aagr.days_from;
                                int? days_to = aagr.days_to;

                                // Zero for both bounds is stored as null for both. For example,
                                // 0/0 becomes null/null, while 0/365 stays 0/365.
                                if (aagr.days_from == 0 && aagr.days_to == 0)
                                {
                                    days_from = null;
                                    days_to = null;
                                }

                                // Stored ranges are versioned instead of edited. If method, app
                                // code method, gender or either bound differs, the old row is set
                                // inactive and a new active row is inserted. An unchanged range
                                // writes nothing.
                                if (aagr.id_analyte_age_gender_range > 0)
                                {
                                    var analyteAgeGenderRange = await _context.AnalyteAgeGenderRanges.FindAsync(analyte_age_gender_range.id_analyte_age_gender_range);
                                    if (analyteAgeGenderRange.id_exam_method != aagr.id_exam_method ||
                                        analyteAgeGenderRange.id_app_code_method != aagr.id_app_code_method ||
                                        analyteAgeGenderRange.id_gender != aagr.id_gender ||
                                        analyteAgeGenderRange.days_from != days_from ||
                                        analyteAgeGenderRange.days_to != days_to)
                                    {
                                        analyteAgeGenderRange.is_active = false;
                                        await _context.SaveChangesAsync();

                                        AnalyteAgeGenderRange newAgeGenderRange = new AnalyteAgeGenderRange() { 
                                            id_exam_method = aagr.id_exam_method, 
                                            id_app_code_method = aagr.id_app_code_method, 
                                            id_analyte = analyte.id_analyte, 
                                            id_gender = aagr.id_gender == null ? null : aagr.id_gender,
                                            days_from = days_from == null ? null : days_from, 
                                            days_to = days_to == null ? null : days_to, 
                                            is_active = true
                                        };

                                        _context.AnalyteAgeGenderRanges.Add(newAgeGenderRange);
                                        await _context.SaveChangesAsync();
                                    }
                                }
                                else
                                {
                                    AnalyteAgeGenderRange analyteAgeGenderRange = new AnalyteAgeGenderRange() { 
                                        id_exam_method = aagr.id_exam_method, 
                                        id_app_code_method = aagr.id_app_code_method, 
                                        id_gender = aagr.id_gender == null ? null : aagr.id_gender,
                                        days_from = days_from == null ? null : days_from, 
                                        days_to = days_to == null ? null : days_to, 
                                        is_active = true 
                                    };

                                    analyteAgeGenderRange.id_analyte = analyte.id_analyte;

                                    _context.AnalyteAgeGenderRanges.Add(analyteAgeGenderRange);
                                    await _context.SaveChangesAsync();
                                    // Maps the temporary id to the new one, for example -1 → 812.
                                    // Dictionary.Add throws if two ranges in the same item share a
                                    // temporary id.
                                    lista_age_gender.Add((int)aagr.id_analyte_age_gender_range, analyteAgeGenderRange.id_analyte_age_gender_range);
                                }
                            }
                        }

                        if (analyte_item.analyte_text_alerts != null)
                        {
                            foreach (var ata in analyte_item.analyte_text_alerts)
                            {
                                AnalyteTextAlert analyteTextAlert = null;

                                var id_analyte_age_gender_range_aux = ata.id_analyte_age_gender_range;
                                
                                // Zero or negative range ids must name a range created above in
                                // this same item. Otherwise the lookup throws
                                // KeyNotFoundException, which is why ranges are saved before
                                // alerts.
                                if (ata.id_analyte_age_gender_range <= 0)
                                {
                                    id_analyte_age_gender_range_aux = lista_age_gender[ata.id_analyte_age_gender_range];
                                }

                                if (ata.id_analyte_text_alert > 0)
                                {
                                    analyteTextAlert = await _context.AnalyteTextAlerts.FindAsync((int)ata.id_analyte_text_alert);

                                    // A change of text or range deactivates the stored alert and
                                    // inserts a new active one, which points at the resolved range
                                    // id.
                                    if (analyteTextAlert.text != ata.text || analyteTextAlert.id_analyte_age_gender_range != ata.id_analyte_age_gender_range)
                                    {
                                        analyteTextAlert.is_active = false;
                                        await _context.SaveChangesAsync();
                                        AnalyteTextAlert newTextAlert = new AnalyteTextAlert()
                                        {
                                            id_analyte_age_gender_range = id_analyte_age_gender_range_aux,
                                            text = ata.text,
                                            is_active = true
                                        };
                                        _context.AnalyteTextAlerts.Add(newTextAlert);
                                        await _context.SaveChangesAsync();
                                    }
                                }
                                else
                                {
                                    // For a new alert, any stored alert with the same range and
                                    // text, active or not, suppresses the insert.
                                    var exist_alert = await _context.AnalyteTextAlerts.Where(x => x.id_analyte_age_gender_range == ata.id_analyte_age_gender_range)
                                                                                    .Where(x => x.text == ata.text)
                                                                                    .FirstOrDefaultAsync();
                                    if (exist_alert == null)
                                    { 
                                        analyteTextAlert = new AnalyteTextAlert()
                                        {
                                            id_analyte_age_gender_range = id_analyte_age_gender_range_aux,
                                            text = ata.text,
                                            is_active = true
                                        };
                                        _context.AnalyteTextAlerts.Add(analyteTextAlert);
                                        await _context.SaveChangesAsync();
                                    }
                                }
                                // After each alert, the range it points to is tied to the current
                                // analyte. A range id passed directly from an existing row is
                                // re-linked this way.
                                var analyteAgeGenderRange = await _context.AnalyteAgeGenderRanges.Where(x => x.id_analyte_age_gender_range == id_analyte_age_gender_range_aux).FirstOrDefaultAsync();
                                if (analyteAgeGenderRange != null) 
                                {
                                    analyteAgeGenderRange.id_analyte = analyte.id_analyte;
                                    await _context.SaveChangesAsync();
                                }
                            }
                        }

                        if (analyte_item.analyte_number_alerts != null)
                        {
                            foreach (var ana in analyte_item.analyte_number_alerts)
                            {
                                AnalyteNumberAlert analyteNumberAlert = null;

                                var id_analyte_age_gender_range_aux = ana.id_analyte_age_gender_range;
                                if (ana.id_analyte_age_gender_range <= 0)
                                {
                                    id_analyte_age_gender_range_aux = lista_age_gender[ana.id_analyte_age_gender_range];
                                }

                                if (ana.id_analyte_number_alert > 0)
                                {
                                    analyteNumberAlert = await _context.AnalyteNumberAlerts.FindAsync((int)ana.id_analyte_number_alert);

                                    // A change in any of the seven fields (range, low_alert, low,
                                    // normal_min, normal_max, high, high_alert) retires the stored
                                    // alert and inserts a replacement. Identical values write
                                    // nothing.
                                    if (analyteNumberAlert.id_analyte_age_gender_range != ana.id_analyte_age_gender_range ||
                                        analyteNumberAlert.low_alert != ana.low_alert ||
                                        analyteNumberAlert.low != ana.low ||
                                        analyteNumberAlert.normal_min != ana.normal_min ||
                                        analyteNumberAlert.normal_max != ana.normal_max ||
                                        analyteNumberAlert.high != ana.high ||
                                        analyteNumberAlert.high_alert != ana.high_alert )
                                    {
                                        analyteNumberAlert.is_active = false;
                                        await _context.SaveChangesAsync();

                                        AnalyteNumberAlert newNumberAlert = new AnalyteNumberAlert() { 
                                            id_analyte_age_gender_range = id_analyte_age_gender_range_aux,
                                            low_alert = ana.low_alert,
                                            low = ana.low,
                                            normal_min = ana.normal_min,
                                            normal_max = ana.normal_max,
                                            high = ana.high,
                                            high_alert = ana.high_alert,
                                            is_active = true
                                        };
                                        _context.AnalyteNumberAlerts.Add(newNumberAlert);
                                        await _context.SaveChangesAsync();
                                    }
                                }
                                else
                                {
                                    // New numeric alerts are always inserted, with no duplicate
                                    // check like the one used for text alerts.
                                    analyteNumberAlert = new AnalyteNumberAlert() { 
                                        id_analyte_age_gender_range = id_analyte_age_gender_range_aux,
                                        low_alert = ana.low_alert,
                                        low = ana.low,
                                        normal_min = ana.normal_min,
                                        normal_max = ana.normal_max,
                                        high = ana.high,
                                        high_alert = ana.high_alert,
                                        is_active = true
                                    };
                                    _context.AnalyteNumberAlerts.Add(analyteNumberAlert);
                                    await _context.SaveChangesAsync();
                                }
                                var analyteAgeGenderRange = await _context.AnalyteAgeGenderRanges.Where(x => x.id_analyte_age_gender_range == id_analyte_age_gender_range_aux).FirstOrDefaultAsync();
                                if (analyteAgeGenderRange != null)
                                {
                                    analyteAgeGenderRange.id_analyte = analyte.id_analyte;
                                    await _context.SaveChangesAsync();
                                }
                            }
                        }
                    }

                    else if (analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Precodificado ||
                             analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Numerico ||
                             analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Calculado ||
                             analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Cualitativo ||
                             analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Microbiologia ||
                             analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Complejo)
                    {

                        //AnalyteNumber
                        var analyteNumber = await _context.AnalyteNumbers
                        .Where(an => an.id_analyte == analyte.id_analyte)
                        .FirstOrDefaultAsync();
                        // A positive id_unit must exist. id_unit_to is checked only then: both
                        // units and a conversion from one to the other must exist. For example, 3
                        // → 7 needs a UnitConversion row from 3 to 7.
                        if (analyte_item.id_unit > 0)
                        {
                            var exist_unit = await _context.Units.Where(u => u.id_unit == analyte_item.id_unit).FirstOrDefaultAsync();
                            if (exist_unit == null) { throw new KernelNotFoundException(); }

                            if (analyte_item.id_unit_to > 0)
                            {
                                var exist_unit_to = await _context.Units.Where(u => u.id_unit == analyte_item.id_unit_to).FirstOrDefaultAsync();
                                if (exist_unit_to == null) { throw new KernelNotFoundException(); }


                                var exist_unit_conversion = await _context.UnitConversions.Where(uc => uc.id_unit_from == analyte_item.id_unit).Where(uc => uc.id_unit_to == analyte_item.id_unit_to).FirstOrDefaultAsync();
                                if (exist_unit_conversion == null) { throw new KernelNotFoundException(); }
                            }
                            
                        }
                        // Both stay 0 for precoded analytes, which never reach the assignments
                        // below.
                        int integers = 0;
                        int decimals = 0;


                        // Decimals are read for these types, and for numeric ones when given;
                        // these casts require the request value to be set.
                        if (
                        (analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Numerico && analyte_item.decimals != null) ||
                        analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Calculado ||
                        analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Cualitativo ||
                        analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Microbiologia ||
                        analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Complejo)
                        {
                            decimals = (int)analyte_item.decimals;
                        }

                        if (
                        analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Numerico ||
                        analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Calculado ||
                        analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Cualitativo ||
                        analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Microbiologia ||
                        analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Complejo)
                        {
                            // Unlike decimals, integers has no null guard. Every numeric type
                            // here, Numerico included, must send it.
                            integers = (int)analyte_item.integers;
                        }

                        // Only numeric-type analytes get an AnalyteNumber. Precoded ones skip it,
                        // since theirs was removed above. Every reference to analyteNumber further
                        // down is guarded so that it is not reached for precoded analytes.
                        if (analyte_item.id_type_analyte != (int)FileHelper.TiposAnalito.Precodificado && analyte_item.id_type_analyte != (int)FileHelper.TiposAnalito.Texto)
                        {
                            if (analyteNumber == null)
                            {
                                // A unit id of zero or less is stored as null, for both the source
                                // and target units.
                                analyteNumber = new AnalyteNumber() { 
                                    id_analyte = analyte.id_analyte,
                                    id_unit = analyte_item.id_unit <= 0 ? null : analyte_item.id_unit,
                                    id_unit_to = analyte_item.id_unit_to <= 0 ? null : analyte_item.id_unit_to,
                                    integers = integers, 
                                    decimals = decimals,
                                };
                                _context.AnalyteNumbers.Add(analyteNumber);
                                await _context.SaveChangesAsync();
                            }
                            else
                            {
                                analyteNumber.integers = integers;
                                analyteNumber.decimals = decimals;
                                analyteNumber.id_unit = analyte_item.id_unit <= 0 ? null : analyte_item.id_unit;
                                analyteNumber.id_unit_to = analyte_item.id_unit_to <= 0 ? null : analyte_item.id_unit_to;
                                await _context.SaveChangesAsync();
                            }
                        }

                        //AnalyteCompute
                        if (analyte_item.id_type_analyte != (int)FileHelper.TiposAnalito.Complejo &&
                            analyte_item.id_type_analyte != (int)FileHelper.TiposAnalito.Precodificado &&
                            analyte_item.id_type_analyte != (int)FileHelper.TiposAnalito.Texto)
                        {
                            // compute must not be null here. A blank or whitespace-only formula
                            // takes the else branch and deletes any stored formula.
                            if (!string.IsNullOrEmpty(analyte_item.compute.Trim()))
                            {
                                var analyteCompute = await _context.AnalyteComputes
                                    .Where(ac => ac.id_analyte_number == analyteNumber.id_analyte_number)
                                    .FirstOrDefaultAsync();
                                if (analyteCompute == null)
                                {
                                    analyteCompute = new AnalyteCompute()
                                    {
                                        id_analyte_number = analyteNumber.id_analyte_number,
                                        compute = analyte_item.compute
                                    };
                                    _context.AnalyteComputes.Add(analyteCompute);
                                    await _context.SaveChangesAsync();
                                }
                                else
                                {
                                    analyteCompute.id_analyte_number = analyteNumber.id_analyte_number;
                                    analyteCompute.compute = analyte_item.compute;
                                    await _context.SaveChangesAsync();
                                }
                            }
                            else
                            {
                                var analyteCompute = await _context.AnalyteComputes
                                    .Where(ac => ac.id_analyte_number == analyteNumber.id_analyte_number)
                                    .FirstOrDefaultAsync();
                                if (analyteCompute != null)
                                {
                                    _context.AnalyteComputes.Remove(analyteCompute);
                                    await _context.SaveChangesAsync();
                                }
                            }
                        }

                        //AnalyteAgeGenderRange
                        if (analyte_item.analyte_age_gender_ranges != null)
                        {
                            foreach (var analyte_age_gender_range in analyte_item.analyte_age_gender_ranges)
                            {
                                var aagr = analyte_age_gender_range;

                                int? days_from = aagr.days_from;
                                int? days_to = aagr.days_to;

                                if (aagr.days_from == 0 && aagr.days_to == 0)
                                {
                                    days_from = null;
                                    days_to = null;
                                }

                                if (aagr.id_analyte_age_gender_range > 0)
                                {
                                    var analyteAgeGenderRange = await _context.AnalyteAgeGenderRanges.FindAsync(analyte_age_gender_range.id_analyte_age_gender_range);
                                    // Same versioning rule as the free-text ranges above. A change
                                    // to method, app code method, gender or bounds retires the old
                                    // row and inserts a new active one.
                                    if (analyteAgeGenderRange.id_exam_method != aagr.id_exam_method ||
                                        analyteAgeGenderRange.id_app_code_method != aagr.id_app_code_method ||
                                        analyteAgeGenderRange.id_gender != aagr.id_gender ||
                                        analyteAgeGenderRange.days_from != days_from ||
                                        analyteAgeGenderRange.days_to != days_to)
                                    {
                                        analyteAgeGenderRange.is_active = false;
                                        await _context.SaveChangesAsync();

                                        AnalyteAgeGenderRange newAgeGenderRange = new AnalyteAgeGenderRange();
                                        newAgeGenderRange.id_exam_method = aagr.id_exam_method;
                                        newAgeGenderRange.id_app_code_method = aagr.id_app_code_method;
                                        // The precoded check matters because analyteNumber is null
                                        // for precoded analytes here. Reading its id would throw
                                        // NullReferenceException.
                                        if (analyte_item.id_type_analyte != (int)FileHelper.TiposAnalito.Precodificado)
                                        {
                                            if (analyte_item.id_type_analyte != (int)FileHelper.TiposAnalito.Texto)
                                            {
                                                newAgeGenderRange.id_analyte_number = analyteNumber.id_analyte_number;
                                            }
                                        }
                                        newAgeGenderRange.id_analyte = analyte.id_analyte;
                                        newAgeGenderRange.id_gender = aagr.id_gender == null ? null : aagr.id_gender;
                                        newAgeGenderRange.days_from = days_from == null ? null : days_from;
                                        newAgeGenderRange.days_to = days_to == null ? null : days_to;
                                        newAgeGenderRange.is_active = true;
                                        _context.AnalyteAgeGenderRanges.Add(newAgeGenderRange);
                                        await _context.SaveChangesAsync();
                                    }
                                }
                                else
                                {
                                    AnalyteAgeGenderRange analyteAgeGenderRange = new AnalyteAgeGenderRange();
                                    analyteAgeGenderRange.id_exam_method = aagr.id_exam_method;
                                    analyteAgeGenderRange.id_app_code_method = aagr.id_app_code_method;
                                    analyteAgeGenderRange.id_gender = aagr.id_gender == null ? null : aagr.id_gender;
                                    analyteAgeGenderRange.days_from = days_from == null ? null : days_from;
                                    analyteAgeGenderRange.days_to = days_to == null ? null : days_to;
                                    analyteAgeGenderRange.is_active = true;

                                    if (analyte_item.id_type_analyte != (int)FileHelper.TiposAnalito.Precodificado)
                                    { 
                                        if (analyte_item.id_type_analyte != (int)FileHelper.TiposAnalito.Texto)
                                        {
                                            analyteAgeGenderRange.id_analyte_number = analyteNumber.id_analyte_number;
                                        }
                                    }
                                    analyteAgeGenderRange.id_analyte = analyte.id_analyte;
                                    _context.AnalyteAgeGenderRanges.Add(analyteAgeGenderRange);
                                    await _context.SaveChangesAsync();
                                    // Temporary range ids are recorded for the alerts and custom
                                    // values of this item that follow.
                                    lista_age_gender.Add((int)aagr.id_analyte_age_gender_range, analyteAgeGenderRange.id_analyte_age_gender_range);
                                }
                            }
                        }

                        if (analyte_item.analyte_text_alerts != null)
                        {
                            foreach (var ata in analyte_item.analyte_text_alerts)
                            {
                                AnalyteTextAlert analyteTextAlert = null;

                                var id_analyte_age_gender_range_aux = ata.id_analyte_age_gender_range;
                                if (ata.id_analyte_age_gender_range <= 0)
                                {
                                    // An unknown temporary id throws KeyNotFoundException, so
                                    // every zero or negative range id used by an alert must also
                                    // appear in analyte_age_gender_ranges.
                                    id_analyte_age_gender_range_aux = lista_age_gender[ata.id_analyte_age_gender_range];
                                }

                                if (ata.id_analyte_text_alert > 0)
                                {
                                    analyteTextAlert = await _context.AnalyteTextAlerts.FindAsync((int)ata.id_analyte_text_alert);

                                    if (analyteTextAlert.text != ata.text || analyteTextAlert.id_analyte_age_gender_range != ata.id_analyte_age_gender_range)
                                    {
                                        analyteTextAlert.is_active = false;
                                        await _context.SaveChangesAsync();
                                        AnalyteTextAlert newTextAlert = new AnalyteTextAlert()
                                        {
                                            id_analyte_age_gender_range = id_analyte_age_gender_range_aux,
                                            text = ata.text,
                                            is_active = true
                                        };
                                        _context.AnalyteTextAlerts.Add(newTextAlert);
                                        await _context.SaveChangesAsync();
                                    }
                                }
                                else
                                {
                                    // Here only active alerts count as duplicates, so a retired
                                    // alert with the same range and text does not block a new one.
                                    var exist_alert = await _context.AnalyteTextAlerts.Where(x => x.id_analyte_age_gender_range == ata.id_analyte_age_gender_range)
                                                                                    .Where(x => x.text == ata.text)
                                                                                    .Where(x => x.is_active == true)
                                                                                    .FirstOrDefaultAsync();
                                    if (exist_alert == null)
                                    {
                                        analyteTextAlert = new AnalyteTextAlert()
                                        {
                                            id_analyte_age_gender_range = id_analyte_age_gender_range_aux,
                                            text = ata.text,
                                            is_active = true
                                        };
                                        _context.AnalyteTextAlerts.Add(analyteTextAlert);
                                        await _context.SaveChangesAsync();
                                    }
                                }
                                // Re-links the alert's range to this analyte, whether the range is
                                // new or an existing one.
                                var analyteAgeGenderRange = await _context.AnalyteAgeGenderRanges.Where(x => x.id_analyte_age_gender_range == id_analyte_age_gender_range_aux).FirstOrDefaultAsync();
                                if (analyteAgeGenderRange != null)
                                {
                                    analyteAgeGenderRange.id_analyte = analyte.id_analyte;
                                    await _context.SaveChangesAsync();
                                }
                            }
                        }


                        if (analyte_item.analyte_number_alerts != null)
                        {
                            foreach (var ana in analyte_item.analyte_number_alerts)
                            {
                                AnalyteNumberAlert analyteNumberAlert = null;

                                var id_analyte_age_gender_range_aux = ana.id_analyte_age_gender_range;
                                if (ana.id_analyte_age_gender_range <= 0)
                                {
                                    id_analyte_age_gender_range_aux = lista_age_gender[ana.id_analyte_age_gender_range];
                                }

                                if (ana.id_analyte_number_alert > 0)
                                {
                                    analyteNumberAlert = await _context.AnalyteNumberAlerts.FindAsync((int)ana.id_analyte_number_alert);

                                    // The stored range id is compared with the incoming value
                                    // before resolution, while the replacement row stores the
                                    // resolved id.
                                    if (analyteNumberAlert.id_analyte_age_gender_range != ana.id_analyte_age_gender_range ||
                                        analyteNumberAlert.low_alert != ana.low_alert ||
                                        analyteNumberAlert.low != ana.low ||
                                        analyteNumberAlert.normal_min != ana.normal_min ||
                                        analyteNumberAlert.normal_max != ana.normal_max ||
                                        analyteNumberAlert.high != ana.high ||
                                        analyteNumberAlert.high_alert != ana.high_alert)
                                    {
                                        analyteNumberAlert.is_active = false;
                                        await _context.SaveChangesAsync();

                                        AnalyteNumberAlert newNumberAlert = new AnalyteNumberAlert()
                                        {
                                            id_analyte_age_gender_range = id_analyte_age_gender_range_aux,
                                            low_alert = ana.low_alert,
                                            low = ana.low,
                                            normal_min = ana.normal_min,
                                            normal_max = ana.normal_max,
                                            high = ana.high,
                                            high_alert = ana.high_alert,
                                            is_active = true
                                        };
                                        _context.AnalyteNumberAlerts.Add(newNumberAlert);
                                        await _context.SaveChangesAsync();
                                    }
                                }
                                else
                                {
                                    // New numeric alerts are always inserted without a duplicate
                                    // check.
                                    analyteNumberAlert = new AnalyteNumberAlert()
                                    {
                                        id_analyte_age_gender_range = id_analyte_age_gender_range_aux,
                                        low_alert = ana.low_alert,
                                        low = ana.low,
                                        normal_min = ana.normal_min,
                                        normal_max = ana.normal_max,
                                        high = ana.high,
                                        high_alert = ana.high_alert,
                                        is_active = true
                                    };
                                    _context.AnalyteNumberAlerts.Add(analyteNumberAlert);
                                    await _context.SaveChangesAsync();
                                }
                                // Same re-linking of the range to the current analyte as for text
                                // alerts.
                                var analyteAgeGenderRange = await _context.AnalyteAgeGenderRanges.Where(x => x.id_analyte_age_gender_range == id_analyte_age_gender_range_aux).FirstOrDefaultAsync();
                                if (analyteAgeGenderRange != null)
                                {
                                    analyteAgeGenderRange.id_analyte = analyte.id_analyte;
                                    await _context.SaveChangesAsync();
                                }
                            }
                        }

                        //AnalyteRange
                        if (analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Cualitativo ||
                            analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Microbiologia ||
                            analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Complejo)
                        {
                            var analyteRange = await _context.AnalyteRanges
                            .Where(ar => ar.id_analyte_number == analyteNumber.id_analyte_number)
                            .FirstOrDefaultAsync();

                            // Microbiologia ranges are auto-selectable; the other two types are
                            // not.
                            bool auto_seleccionable = analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Microbiologia ? true : false;

                            if (analyteRange == null)
                            {
                                // A precoded text type of 0 is stored as null, and a null replace
                                // flag as false.
                                analyteRange = new AnalyteRange()
                                {
                                    id_analyte_number = analyteNumber.id_analyte_number,
                                    id_type_precoded_text = analyte_item.id_type_precoded_text == 0 ? null : analyte_item.id_type_precoded_text,
                                    replace = analyte_item.replace == null ? false : (bool)analyte_item.replace,
                                    auto_select = auto_seleccionable,
                                };
                                _context.AnalyteRanges.Add(analyteRange);
                                await _context.SaveChangesAsync();
                            }
                            else
                            {
                                analyteRange.id_analyte_number = analyteNumber.id_analyte_number;
                                analyteRange.id_type_precoded_text = analyte_item.id_type_precoded_text == 0 ? null : analyte_item.id_type_precoded_text;
                                analyteRange.replace = analyte_item.replace == null ? false : (bool)analyte_item.replace;
                                analyteRange.auto_select = auto_seleccionable;
                                await _context.SaveChangesAsync();
                            }

                            //AnalyteNumberRange
                            if (analyte_item.analyte_number_ranges != null) {
                                foreach (var anr in analyte_item.analyte_number_ranges)
                                {
                                    AnalyteNumberCustomValue analyteNumberCustomValue = null;

                                    // Casts the nullable range id to int, so each custom value
                                    // must carry one. Zero or negative ids resolve through the map
                                    // filled by this item's ranges.
                                    var id_analyte_age_gender_range_aux = (int)anr.id_analyte_age_gender_range;
                                    if ((int)anr.id_analyte_age_gender_range <= 0)
                                    {
                                        id_analyte_age_gender_range_aux = lista_age_gender[(int)anr.id_analyte_age_gender_range];
                                    }

                                    // A custom value id of zero or less inserts a new row. A
                                    // positive id must exist or the request fails with not found.
                                    if (anr.id_analyte_number_custom_value <= 0)
                                    {
                                        analyteNumberCustomValue = new AnalyteNumberCustomValue()
                                        {
                                            id_analyte_range = analyteRange.id_analyte_range,
                                            id_analyte_age_gender_range = id_analyte_age_gender_range_aux,
                                            id_precoded_text = anr.id_precoded_text == null ? null : anr.id_precoded_text,
                                            text = anr.id_precoded_text > 0 ? "" : anr.text,
                                            from = anr.from,
                                            to = anr.to,
                                            alert = true,
                                        };

                                        _context.AnalyteNumberCustomValues.Add(analyteNumberCustomValue);
                                        await _context.SaveChangesAsync();
                                    }
                                    else
                                    {
                                        analyteNumberCustomValue = await _context.AnalyteNumberCustomValues.Where(x => x.id_analyte_number_custom_value == anr.id_analyte_number_custom_value).FirstOrDefaultAsync();
                                        
                                        if (analyteNumberCustomValue == null) { throw new KernelNotFoundException(); }

                                        // Existing custom values are overwritten in place, not
                                        // versioned like ranges and alerts.
                                        analyteNumberCustomValue.id_analyte_range = analyteRange.id_analyte_range;
                                        analyteNumberCustomValue.id_analyte_age_gender_range = id_analyte_age_gender_range_aux;
                                        analyteNumberCustomValue.id_precoded_text = anr.id_precoded_text == null ? null : anr.id_precoded_text;
                                        analyteNumberCustomValue.text = anr.id_precoded_text > 0 ? "" : anr.text;
                                        analyteNumberCustomValue.from = anr.from;
                                        analyteNumberCustomValue.to = anr.to;
                                        analyteNumberCustomValue.alert = true;

                                        await _context.SaveChangesAsync();
                                    }
                                }
                            }
                        }

                        //AnalytePrecodedText
                        if (analyte_item.id_type_analyte != (int)FileHelper.TiposAnalito.Precodificado &&
                            analyte_item.id_type_analyte != (int)FileHelper.TiposAnalito.Texto)
                        {
                            var analytePrecodedText = await _context.AnalytePrecodedTexts
                                    .Where(apt => apt.id_analyte == analyte.id_analyte)
                                    .FirstOrDefaultAsync();
                            if (analytePrecodedText != null)
                            {
                                _context.AnalytePrecodedTexts.Remove(analytePrecodedText);
                                await _context.SaveChangesAsync();
                            }
                        }

                    }

                    // Complejo analytes keep one ComplexAnalyteCompute row per analyte holding the
                    // formula and unit, plus one input row per formula variable.
                    if (analyte_item.id_type_analyte == (int)FileHelper.TiposAnalito.Complejo)
                    {
                        //ComplexAnalyteCompute
                        var analyteComplex = await _context.ComplexAnalyteComputes.Where(c => c.id_analyte == analyte.id_analyte).FirstOrDefaultAsync();
                        if (analyteComplex == null)
                        {
                            // On creation the formula is stored as given, even when blank.
                            analyteComplex = new ComplexAnalyteCompute() { id_analyte = analyte.id_analyte, id_unit = analyte_item.id_unit <= 0 ? null : analyte_item.id_unit, compute = analyte_item.compute };
                            _context.ComplexAnalyteComputes.Add(analyteComplex);
                            await _context.SaveChangesAsync();
                        }
                        else
                        {
                            analyteComplex.id_analyte = analyte.id_analyte;
                            analyteComplex.id_unit = analyte_item.id_unit <= 0 ? null : analyte_item.id_unit;
                            // On update a blank formula keeps the stored one; only a non-blank
                            // formula replaces it.
                            if(analyte_item.compute.Trim().Length > 0) { analyteComplex.compute = analyte_item.compute; }
                            await _context.SaveChangesAsync();
                        }
                        // A non-empty list replaces all stored inputs: every existing row is
                        // deleted, then each entry is inserted. A null or empty list leaves the
                        // stored inputs untouched.
                        if (analyte_item.complex_value_analytes != null)
                        {
                            if (analyte_item.complex_value_analytes.Count() > 0)
                            {
                                var exists = await _context.ComplexValueAnalytes.Where(c => c.id_complex_analyte_compute == analyteComplex.id_complex_analyte_compute).ToListAsync();
                                _context.ComplexValueAnalytes.RemoveRange(exists);
                                await _context.SaveChangesAsync();
                            }
                            //ComplexValueAnalyte
                            foreach (var key in analyte_item.complex_value_analytes)
                            {
                                int id_analyte_aux = 0;
                                if (key.id_analyte > 0)
                                {
                                    id_analyte_aux = key.id_analyte;
                                }
                                else
                                {
                                    // A zero or negative input id must match an analyte created
                                    // earlier in this request.
                                    id_analyte_aux = lista_analitos[key.id_analyte];
                                }
                                // Each input links a formula variable to an analyte. For example,
                                // variable A with id -2 links to the id saved for the earlier item
                                // that had -2.
                                var complexValueAnalyte = new ComplexValueAnalyte() { id_complex_analyte_compute = analyteComplex.id_complex_analyte_compute, id_analyte = id_analyte_aux, variable = key.variable };
                                _context.ComplexValueAnalytes.Add(complexValueAnalyte);
                                await _context.SaveChangesAsync();
                            }
                        }
                    }
                }
                else
                {
                    // Referenced analytes get only the Analyte row. None of the type-specific
                    // child rows above are written for them.
                    Analyte analyte = null;

                    if (analyte_item.id_analyte > 0)
                    {
                        analyte = await _context.Analytes.Where(a => a.id_analyte == analyte_item.id_analyte).FirstOrDefaultAsync();
                        if (analyte != null)
                        {
                            //Analyte
                            analyte.id_exam = analyte_item.id_exam;
                            // On update, the reference, group, name, position and print settings
                            // change. Type, codes, info and required flag keep their stored
                            // values.
                            analyte.id_analyte_references = analyte_item.id_analyte_references;
                            analyte.id_analyte_group = validacion_group ? null : id_analyte_group;
                            analyte.name = analyte_item.name;
                            analyte.print = analyte_item.print;
                            analyte.position = contador_posicion;
                            analyte.print_bold_font = analyte_item.print && analyte_item.print_bold_font;
                            analyte.print_italics_font = analyte_item.print && analyte_item.print_italics_font;
                            analyte.print_underlined_font = analyte_item.print && analyte_item.print_underlined_font;
                            analyte.print_format_transform = analyte_item.print ? analyte_item.print_format_transform : 0;
                            await _context.SaveChangesAsync();
                        }

                        // An unknown positive id stops the request with not found after earlier
                        // items were saved.
                        if (analyte == null) { throw new KernelNotFoundException(); }
                        lista_analitos[analyte.id_analyte] = analyte.id_analyte;
                    }
                    else
                    {
                        try
                        {
                            int id_analyte_aux = (int)analyte_item.id_analyte;

                            analyte = new Analyte()
                            {
                                id_analyte_references = analyte_item.id_analyte_references,
                                id_exam = analyte_item.id_exam,
                                id_analyte_group = validacion_group ? null : id_analyte_group,
                                id_type_analyte_alt = analyte_item.id_type_analyte,
                                id_type_analyte = analyte_item.id_type_analyte,
                                id_info_analyte_alt = analyte_item.id_info_analyte,
                                app_code_alt = analyte_item.app_code,
                                code_alt = analyte_item.code,
                                name = analyte_item.name,
                                print = analyte_item.print,
                                position = contador_posicion,
                                required_alt = analyte_item.required,
                                print_bold_font = analyte_item.print && analyte_item.print_bold_font,
                                print_italics_font = analyte_item.print && analyte_item.print_italics_font,
                                print_underlined_font = analyte_item.print && analyte_item.print_underlined_font,
                                print_format_transform = analyte_item.print ? analyte_item.print_format_transform : 0
                            };

                            _context.Analytes.Add(analyte);
                            await _context.SaveChangesAsync();

                            // Records the temporary id so a later complex analyte can use this
                            // referenced analyte as an input.
                            lista_analitos[id_analyte_aux] = analyte.id_analyte;
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }

                contador_posicion++; //Siguiente número de posición
            }
        }

        #endregion Analytes
    }
}
