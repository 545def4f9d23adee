/*
 * Reads and shapes analyte data for lab exams, retires age/gender ranges and alerts, and
 * validates, runs and tests math formulas for calculated analytes. Copy analytes carry
 * id_analyte_references. The complex-analyte reads follow that link, so the formula and its
 * variables are read from the referenced analyte. All formula work goes through
 * CreateFormulaEvaluator, which builds a fresh evaluator limited to System.Math for each call and
 * binds a variable dictionary to it: "x" for single-value formulas, and one entry per
 * ComplexValueAnalyte variable for complex ones. The database methods share the injected _context
 * and commit with SaveChangesAsync, and the delete methods flag rows inactive, except custom
 * values, which are removed.
 */
using CodingSeb.ExpressionEvaluator;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using JsonSerializer = System.Text.Json.JsonSerializer;
using Kernel.Domain.Utils;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        #region analytes - complex

        /// <summary>
        /// Forma utilizada con la grilla de valores calculados
        /// </summary>
        /// <param name="id_analyte"></param>
        /// <returns></returns>
        public async Task<DataAnalyteComplex> GetDataAnalyteComplex(int id_analyte)
        {
            List<ComplexValueAnalyte> result;
            // Loads the analyte with its ComplexAnalyteCompute, whose compute field holds the
            // formula text.
            var analito = await _context.Analytes.Include(x => x.ComplexAnalyteCompute).Where(x => x.id_analyte == id_analyte).FirstOrDefaultAsync();

            //si es un analito copia, el analito original es el que almacena la información base del complejo
            //se obtiene el id del original para buscar la información
            if (analito.id_analyte_references != null)
            {
                // The referenced analyte replaces the copy, so the formula and variables below
                // belong to the original, while model.id_analyte still returns the id that was
                // requested.
                analito = await _context.Analytes.Include(x => x.ComplexAnalyteCompute).Where(x => x.id_analyte == analito.id_analyte_references).FirstOrDefaultAsync();
            }
            // Each ComplexValueAnalyte row links one source analyte to the variable name it takes
            // in the formula.
            result = await _context.ComplexValueAnalytes.Where(x => x.id_complex_analyte_compute == analito.ComplexAnalyteCompute.id_complex_analyte_compute).ToListAsync();

            DataAnalyteComplex model = new();
            model.formula = analito.ComplexAnalyteCompute.compute;
            var evaluator = new CodingSeb.ExpressionEvaluator.ExpressionEvaluator();
            var dict_gener = new Dictionary<int, string>();
            // Builds a map from source analyte id to variable name, e.g. rows (10, "a") and (11,
            // "b") give {10: "a", 11: "b"}; Dictionary.Add throws if two rows share an id_analyte.
            foreach (var r in result)
            {
                dict_gener.Add(r.id_analyte, r.variable);
            }
            model.id_analyte = id_analyte;
            model.list_analytes = dict_gener;
            return model;
        }

        /// <summary>
        /// Se obtiene el compute y los valores de la variable que conforman la formula
        /// </summary>
        /// <param name="id_analyte"></param>
        /// <returns></returns>
        public async Task<ComputeViewModel> GetAnalyteComplex(int id_analyte)
        {
            //si el analito es una referencia entonces se obtiene el id original y obtengo toda la información
            var analito = await _context.Analytes.Where(x => x.id_analyte == id_analyte).FirstOrDefaultAsync();
            // Same redirection as GetDataAnalyteComplex: a copy analyte is swapped for the analyte
            // it references before the compute is looked up.
            if (analito.id_analyte_references != null)
            {
                analito = await _context.Analytes.Where(x => x.id_analyte == analito.id_analyte_references).FirstOrDefaultAsync();
            }

            //se obtiene la configuración del compute
            var complex_analyte_compute = await _context.ComplexAnalyteComputes.Where(c => c.id_analyte == analito.id_analyte).FirstOrDefaultAsync();

            //se obtiene los registros
            var values  = await _context.ComplexValueAnalytes
                                        .Include(x => x.Analyte)
                                        .ThenInclude(x => x.AnalyteReference)
                                        .Where(c => c.id_complex_analyte_compute == complex_analyte_compute.id_complex_analyte_compute)
                                        .Select(c => new ComplexValueAnalyteViewModel
                                        {
                                            id_analyte = c.id_analyte,
                                            valor = 1d,
                                            variable = c.variable,
                                            name_code = c.Analyte.Exam.abbreviation + " → " + c.Analyte.code_alt,
                                            name = c.Analyte.name,
                                            code = c.Analyte.code_alt
                                        })
                                        .ToListAsync();


            // Every variable in the list carries valor = 1, so this model can be passed straight
            // to ValidarFormulaComplex for a trial evaluation; name_code joins the exam
            // abbreviation and the alternate code with an arrow, e.g. "GLU → 01".
            var response = new ComputeViewModel()
            {
                formula = complex_analyte_compute.compute,
                complexValueAnalytes = values
            };

            return response;
        }
        #endregion

        #region analytes - common

        public async Task<List<AnalyteAvailableViewModel>> GetAnalytesAvailableFromExam(int id_exam)
        {
            // Loads every analyte of the exam with its own AnalyteNumber and, through
            // AnalyteReference, the referenced analyte's AnalyteNumber and Unit.
            var list = await _context.Analytes
                .Include(a => a.AnalyteReference)
                .ThenInclude(a => a.AnalyteNumber)
                .ThenInclude(a => a.Unit)
                .Include(a => a.AnalyteNumber)
                .Where(a => a.id_exam == id_exam)
                .ToListAsync();
            // The filter runs in memory after loading. An analyte qualifies when its referenced
            // analyte, or the analyte itself if it has none, has an AnalyteNumber, so only numeric
            // analytes are offered. name_code reads like "Glucose[GLU]".
            return list.Where(a => (a.AnalyteReference ?? a).AnalyteNumber != null)
                      .Select(a => new AnalyteAvailableViewModel
                      {
                          id_analyte = a.id_analyte,
                          name_code = a.name + '[' + a.code_alt + ']',
                          name = a.name,
                          code = a.code_alt
                      })
                      .ToList();
        }

        /// <summary>
        /// Eliminar logica el rango edad y sexo y relaciones (sin null)
        /// </summary>
        /// <param name="id_analyte_age_gender_range"></param>
        /// <returns></returns>
        /// <exception cref="KernelNotFoundException"></exception>
        public async Task DeleteAnalyteAgeGenderRange(int id_analyte_age_gender_range)
        {
            //buscar el entidad
            var analyte_age_gender_range = await _context.AnalyteAgeGenderRanges.Where(x => x.id_analyte_age_gender_range == id_analyte_age_gender_range).FirstOrDefaultAsync();
            // A missing range raises KernelNotFoundException before anything is changed.
            if (analyte_age_gender_range == null)
            {
                throw new KernelNotFoundException();
            }

            //se desactiva los registros de la alerta de número
            var alert_num = await _context.AnalyteNumberAlerts.Where(a => a.id_analyte_age_gender_range == id_analyte_age_gender_range).ToListAsync();
            // Dependent records are handled first: number alerts are flagged inactive, then custom
            // values are removed, then text alerts are flagged, and the range itself comes last.
            // Each step calls SaveChangesAsync separately, and steps with no rows skip the save.
            if (alert_num.Count() > 0)
            {
                foreach (var item in alert_num)
                {
                    item.is_active = false;
                }
                await _context.SaveChangesAsync();
            }

            //se elimina los valores customizados
            var custom_num = await _context.AnalyteNumberCustomValues.Where(a => a.id_analyte_age_gender_range == id_analyte_age_gender_range).ToListAsync();
            if (custom_num.Count() > 0)
            {
                // Unlike the alerts, custom values are deleted from the table rather than flagged.
                _context.AnalyteNumberCustomValues.RemoveRange(custom_num);
                await _context.SaveChangesAsync();
            }

            //se desacitiva las alertas de texto
            var alerts_text = await _context.AnalyteTextAlerts.Where(a => a.id_analyte_age_gender_range == id_analyte_age_gender_range).ToListAsync();
            if (alerts_text.Count() > 0)
            {
                foreach(var item in alerts_text)
                {
                    item.is_active = false;
                }
                await _context.SaveChangesAsync();
            }

            //desactivar el rango
            analyte_age_gender_range.is_active = false;
            // This final save commits the range's own is_active flag.
            await _context.SaveChangesAsync();
        }


        /// <summary>
        /// Eliminar un objeto customizado de analtio numérico
        /// </summary>
        /// <param name="id_analyte_number_custom_value"></param>
        /// <returns></returns>
        public async Task DeleteAnalyteNumberCustomValues(int id_analyte_number_custom_value)
        {
            var model = await _context.AnalyteNumberCustomValues.Where(x => x.id_analyte_number_custom_value == id_analyte_number_custom_value).FirstOrDefaultAsync();
            // An unknown id raises KernelNotFoundException and nothing is removed.
            if (model == null)
            {
                throw new KernelNotFoundException();
            }

            // Physical removal, unlike DeleteAnalyteNumberAlert and DeleteAnalyteTextAlert, which
            // only clear is_active.
            _context.AnalyteNumberCustomValues.Remove(model);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Eliminar alertas de analitos numericos
        /// </summary>
        /// <param name="id_analyte_number_alert"></param>
        /// <returns></returns>
        public async Task DeleteAnalyteNumberAlert(int id_analyte_number_alert)
        {
            var model = await _context.AnalyteNumberAlerts.Where(x => x.id_analyte_number_alert == id_analyte_number_alert).FirstOrDefaultAsync();
            if (model == null)
            {
                throw new KernelNotFoundException();
            }
            // The row stays in the table; only is_active is cleared.
            model.is_active = false;
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// ELiminar alertas de analitos tipo texto
        /// </summary>
        /// <param name="id_analyte_text_alert"></param>
        /// <returns></returns>
        public async Task DeleteAnalyteTextAlert(int id_analyte_text_alert)
        {
            var model = await _context.AnalyteTextAlerts.Where(x => x.id_analyte_text_alert == id_analyte_text_alert).FirstOrDefaultAsync();
            if (model == null)
            {
                throw new KernelNotFoundException();
            }
            model.is_active = false;
            await _context.SaveChangesAsync();
        }
        #endregion

        #region formulas

        /// <summary>
        /// Validar la formula y por ende evitar errores al calcular
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ResultValidateCompute ValidarFormula(ComputeViewModel model)
        {
            // Checks a single-variable formula by evaluating it once with x = 1. Any exception
            // from the evaluator is caught, and its message is returned with validacion false, so
            // a bad formula yields a result object instead of a throw.
            var validacion = true;
            var msg = "";
            var compute = model.formula;
            var evaluator = CreateFormulaEvaluator();
            var dict = new Dictionary<string, object>
            {
                { "x", 1 }
            };
            evaluator.Variables = dict;
            try
            {
                _ = evaluator.Evaluate(compute);
            }
            catch (Exception e)
            {
                validacion = false;
                msg = e.Message;
            }
            return new ResultValidateCompute()
            {
                validacion = validacion,
                msg = msg
            };
        }

        /// <summary>
        /// Validar la formula y por ende evitar errores al calcular (Complejo)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ResultValidateCompute ValidarFormulaComplex(ComputeViewModel model)
        {
            // result keeps 0 when evaluation fails; it holds the evaluated value only when
            // validacion is true.
            var result = 0d;
            var validacion = true;
            var msg = "";
            var compute = model.formula;
            var evaluator = CreateFormulaEvaluator();
            var dict = new Dictionary<string, object>();
            // Each formula variable is bound to its valor. This Add runs outside the try, so two
            // entries with the same variable name throw ArgumentException to the caller instead of
            // producing a failed validation.
            foreach (var variable in model.complexValueAnalytes)
            {
                dict.Add(variable.variable, variable.valor);
            }
            evaluator.Variables = dict;
            try
            {
                result = (double)evaluator.Evaluate(compute);
            }
            catch (Exception e)
            {
                validacion = false;
                msg = e.Message;
            }
            return new ResultValidateCompute()
            {
                validacion = validacion,
                msg = msg,
                result = result
            };
        }

        /// <summary>
        /// Ejecutar formula
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="valor"></param>
        /// <returns></returns>
        public double EjecutarFormula(string formula, double valor)
        {
            // Runs a single-variable formula with x bound to valor and returns the result unboxed
            // as double, e.g. "x*2+1" with valor 3 gives 7. Unlike ValidarFormula, evaluator
            // exceptions reach the caller.
            var compute = formula;
            var evaluator = CreateFormulaEvaluator();
            var dict = new Dictionary<string, object>
            {
                { "x", valor }
            };
            evaluator.Variables = dict;
            return (double)evaluator.Evaluate(compute);
        }

        // Evaluador limitado a expresiones matemáticas: sin acceso a otros tipos, espacios de nombres ni miembros de instancia.
        private static CodingSeb.ExpressionEvaluator.ExpressionEvaluator CreateFormulaEvaluator()
        {
            // A new evaluator is built on each call, so variables bound by one caller are never
            // seen by another.
            var evaluator = new CodingSeb.ExpressionEvaluator.ExpressionEvaluator();
            // Namespaces, Assemblies and Types are cleared and only System.Math is added back, so
            // Math's static members such as Math.Sqrt and Math.Pow are the only type access left
            // to formulas.
            evaluator.Namespaces.Clear();
            evaluator.Assemblies.Clear();
            evaluator.Types.Clear();
            evaluator.Types.Add(typeof(Math));
            // These options block inline namespaces and turn off instance method calls, instance
            // property reads, the new keyword and the new() function inside formulas.
            evaluator.OptionInlineNamespacesEvaluationRule = InlineNamespacesEvaluationRule.BlockAll;
            evaluator.OptionInstanceMethodsCallActive = false;
            evaluator.OptionInstancePropertiesGetActive = false;
            evaluator.OptionNewKeywordEvaluationActive = false;
            evaluator.OptionNewFunctionEvaluationActive = false;
            return evaluator;
        }

        /// <summary>
        /// Testear la formula es decir ejecutarla con un pequeño rango de valores
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<ResultTestCompute> TestearFormula(TestComputeViewModel model)
        {
            // There are two modes: a nonzero value runs the formula once with that value, and a
            // zero value sweeps x from init_range to end_range by increment.
            var analyte_value = model.value;
            var init_range = model.init_range;
            var end_range = model.end_range;
            var incremento = model.increment;
            var lista = new List<ResultTestCompute>();

            // E.g. value 4.5 yields one row with increment = 4.5, while value 0 with range 0..10
            // and step 5 yields rows for x = 0, 5 and 10, since end_range is inclusive.
            if (analyte_value != 0)
            {
                ResultTestCompute dtoin = null;
                var data = EjecutarFormula(model.formula, analyte_value);
                dtoin = new ResultTestCompute()
                {
                    increment = analyte_value,
                    result = data
                };
                lista.Add(dtoin);
            }
            else
            {
                // The incremento > 0 condition stops the loop at once when the step is zero or
                // negative, so an empty list is returned instead of looping. An evaluator error at
                // any x propagates and discards the rows gathered so far.
                for (int i = init_range; incremento > 0 && i <= end_range; i += incremento)
                {
                    ResultTestCompute dto = null;

                    var data = EjecutarFormula(model.formula, i);
                    dto = new ResultTestCompute()
                    {
                        increment = i,
                        result = data
                    };
                    lista.Add(dto);
                }
            }

            return lista;
        }

        /// <summary>
        /// Retorna la lista funciones permitidas que podrán utilizarse y que estén implementadas dentro de la libreria utilizada para las formulas matemáticas
        /// </summary>
        /// <returns></returns>
        public List<string> GetFuncionesFormula() => _config["Variables_Definidas:funciones_formulas"].Split(',').ToList();
        #endregion

        #region Methods for reference tests Exams
        /// <summary>
        /// Method to return exams based on the id_section
        /// </summary>
        /// <param name="id_section">int</param>
        /// <returns><see cref="Task<List<GetExamSectionsViewModel>>"/></returns>
        public async Task<List<GetExamSectionsViewModel>> GetExamSections(int id_section)
        {
            // The projection runs in the database, and only the four listed fields are read.
            return await _context.Exams.Where(e => e.id_section == id_section).Select(e => new GetExamSectionsViewModel
            {
                id_exam = e.id_exam,
                id_section = e.id_section,
                name = e.name,
                code = e.code,
            }).ToListAsync();
        }


        /// <summary>
        /// Method to Find all the exams with is_refrenced true
        /// </summary>
        /// <param name="query">string</param>
        /// <returns><see cref="Task<List<GetReferencedExams>>"/></returns> 
        public async Task<List<GetReferencedExams>> GetReferencedTest(string query)
        {
            var lista = new List<GetReferencedExams>();
            // Only exams with is_referenced set are searched. The search term is upper-cased and
            // matched with Contains against name, code and alias, e.g. "glu" searches for "GLU".
            var ListExams = await _context.Exams.Where(e => e.is_referenced == true && (e.name.Contains(query.ToUpper()) || e.code.Contains(query.ToUpper()) || e.alias.Contains(query.ToUpper()))).ToListAsync();
            foreach (var item in ListExams)
            {
                // id_component is the exam id with a "-0" suffix, e.g. exam 42 gives "42-0", and
                // component is the code and name joined by a space.
                lista.Add(
                    new GetReferencedExams
                    {
                        id_component = item.id_exam.ToString() + '-' + '0',
                        component = item.code + ' ' + item.name,
                    }
                    );
            }
            return lista;
        }
        public async Task UpdateDefaultExternalLaboratory(int id_exam, int id_external_laboratory) 
        {
            var exam = await _context.Exams.Where(e => e.id_exam == id_exam).FirstOrDefaultAsync();
            var laboratory = await _context.ExternalLaboratoryTests.Where(t => t.id_external_laboratory == id_external_laboratory && t.id_exam == id_exam).FirstOrDefaultAsync();

            // The laboratory must already be linked to this exam through ExternalLaboratoryTests.
            // Otherwise, or if the exam is missing, KernelNotFoundException is thrown and nothing
            // is saved.
            if (exam == null || laboratory == null)
            {
                throw new KernelNotFoundException();
            }

            // Only the exam's default laboratory id changes; the link row serves as a check and is
            // left as it is.
            exam.id_external_laboratory = id_external_laboratory;
            await _context.SaveChangesAsync();
        }
        #endregion
        // Retorna un resultado de la lista de analitos con el formato de salida definido.
        private static string format_result_analyte_number(int num_integers, int num_decimals, string result)
        {
            // Formats a numeric string by truncation, not rounding, keeping at most num_integers
            // integer digits and at most num_decimals decimal digits, e.g. (2, 1, "123.456") gives
            // "12.4".
            string resultado_analito = "";

            if (result.Length > 0)
            {
                // Splits on '.', so the input must use a dot as its decimal separator. A string
                // without a dot gets "0" as its decimal part, e.g. (3, 2, "5") gives "5.0".
                string[] result_separado = result.Split('.');
                string result_string_integer = "";
                string result_string_decimal = "";

                string result_entero = result_separado.Length == 1 ? result_separado[0] : result_separado[0];
                string result_decimal = result_separado.Length > 1 ? result_separado[1] : "0";
                // Integer digits are taken from the left, so the leading digits are kept and any
                // trailing ones beyond num_integers are dropped.
                for (int i = 0; i < result_entero.Length; i++)
                {
                    if (i == num_integers)
                    {
                        break;
                    }

                    result_string_integer += result_entero[i];
                }
                for (int i = 0; i < result_decimal.Length; i++)
                {
                    if (i == num_decimals)
                    {
                        break;
                    }

                    result_string_decimal += result_decimal[i];
                }
                result_string_integer = result_string_integer.ToString();
                result_string_decimal = result_string_decimal.ToString();
                // A num_integers of 0 forces "0" as the integer part, and a num_decimals of 0
                // drops the dot and the decimals, e.g. (0, 2, "7.25") gives "0.25" and (2, 0,
                // "7.25") gives "7".
                resultado_analito = (num_integers == 0 ? "0" : result_string_integer) + (num_decimals == 0 ? "" : "." + result_string_decimal);
            }
            else
            {
                // An empty input string becomes "0" whatever the digit counts.
                resultado_analito = "0";
            }

            return resultado_analito;
        }
    }
}
