/*
 * Prices one exam and its child exams for a research project, lists the simple exams that share a
 * method with a given exam, and records the printing or reprinting of the exams of a work order.
 * All three methods read and write through the shared _context and call helpers on _utilities, and
 * none keeps state between calls. GetExamWhitPrice first projects the exam, its latest sale price
 * and its children in one query, then overwrites the price fields according to the project's
 * matrix configuration and cost rows. ConfirmProceduresWorkOrderExamImaging walks the requested
 * exams one at a time, updating flags, history rows and the binnacle, and saves many times inside
 * that loop rather than once at the end.
 */
using Kernel.Domain.DTO.Configuration.ExternalLaboratories;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.LaboratoryInformation;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.DTO.Configuration.Methods;
using Kernel.Utils;
using Newtonsoft.Json;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Clase servicio para administracion de Exams y dependencias
    /// </summary>
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Returns the exam with id_exam priced for the external laboratory and research project,
        /// or null when no exam has that id. The query fills the sale fields from the
        /// SalePriceExams row with the latest date_start, and the branches below then replace
        /// price, recall_price and the matrix flags. The branch is chosen by the laboratory's
        /// is_product flag, the project's MatrixConfiguration rows and the exam's grouper_request.
        /// id_patient only reaches the Matrix built for the benefit lookup.
        /// </summary>
        public async Task<ExamWhitPrice> GetExamWhitPrice(int id_exam, int? id_patient, int id_external_laboratory, int id_research_project, DateTime? date)
        {
            var exam = new ExamWhitPrice();
            var detail = string.Empty;

            // Every sale field repeats the same subquery: rows of this exam ordered by date_start
            // descending, with the first row taken, so all the fields come from the one row that
            // starts latest, even if its date_end has passed. For example, rows with date_start
            // values d1 < d2 give the values of the d2 row. Children repeat this with their own
            // id_exam, and methods are ordered with is_predetermined first.
            exam = await _context.Exams
             .Where(x => x.id_exam == id_exam)
             .Select(x => new ExamWhitPrice()
             {
                 selected = false,
                 highlight = false,
                 disabled_analyte = false,
                 id_exam = x.id_exam,
                 id_section = x.id_section,
                 id_subsection = x.id_subsection,
                 id_specimen = x.id_specimen,
                 id_specimen_provenance = x.id_specimen_provenance,
                 code = x.code,
                 name = x.name,
                 alias = x.alias,
                 abbreviation = x.abbreviation,
                 question_medical_information = x.question_medical_information,
                 ClinicalInformationQuestions = x.ClinicalInformationQuestions,
                 ClinicalInformationValues = x.ClinicalInformationValues,
                 price = x.SalePriceExams.Where(v => v.id_exam == id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().price,
                 promotion = x.SalePriceExams.Where(v => v.id_exam == id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().is_promotion,
                 aplication_taxes = x.SalePriceExams.Where(v => v.id_exam == id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().aplication_taxes,
                 individual_sale = x.individual_sale,
                 id_health_insurance_company = x.SalePriceExams.Where(v => v.id_exam == id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().id_health_insurance_company,
                 discount = x.SalePriceExams.Where(v => v.id_exam == id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().is_promotion_health_insurance,
                 aplicaDescuento = x.SalePriceExams.Where(v => v.id_exam == id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().is_promotion_health_insurance,
                 discount_exam = x.SalePriceExams.Where(v => v.id_exam == id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().exam_discount,
                 percentage_discount = x.SalePriceExams.Where(v => v.id_exam == id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().percentage,
                 id_exam_discount = x.id_exam_discount,
                 Only_on_prescription = x.SalePriceExams.Where(v => v.id_exam == id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().Only_on_prescription,
                 medical_consultation_required = x.SalePriceExams.Where(v => v.id_exam == id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().medical_consultation_required,
                 is_simple = x.is_simple,
                 enable_analyte_configuration = x.enable_analyte_configuration,
                 number_projections = x.number_projections,
                 date_start = x.SalePriceExams.Where(v => v.id_exam == id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().date_start,
                 date_end = x.SalePriceExams.Where(v => v.id_exam == id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().date_end,
                 Child = x.Child.Select(c => new ExamWhitPrice()
                 {
                     selected = false,
                     highlight = false,
                     disabled_analyte = false,
                     id_exam = c.id_exam,
                     id_section = c.id_section,
                     id_subsection = c.id_subsection,
                     id_specimen = c.id_specimen,
                     id_specimen_provenance = c.id_specimen_provenance,
                     code = c.code,
                     name = c.name,
                     alias = c.alias,
                     abbreviation = c.abbreviation,
                     question_medical_information = c.question_medical_information,
                     ClinicalInformationQuestions = c.ClinicalInformationQuestions,
                     ClinicalInformationValues = c.ClinicalInformationValues,
                     price = c.SalePriceExams.Where(v => v.id_exam == c.id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().price,
                     promotion = c.SalePriceExams.Where(v => v.id_exam == c.id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().is_promotion,
                     aplication_taxes = c.SalePriceExams.Where(v => v.id_exam == c.id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().aplication_taxes,
                     individual_sale = c.individual_sale,
                     id_health_insurance_company = c.SalePriceExams.Where(v => v.id_exam == c.id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().id_health_insurance_company,
                     discount = c.SalePriceExams.Where(v => v.id_exam == c.id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().is_promotion_health_insurance,
                     discount_exam = c.SalePriceExams.Where(v => v.id_exam == c.id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().exam_discount,
                     percentage_discount = c.SalePriceExams.Where(v => v.id_exam == c.id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().percentage,
                     id_exam_discount = c.id_exam_discount,
                     Only_on_prescription = c.SalePriceExams.Where(v => v.id_exam == c.id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().Only_on_prescription,
                     medical_consultation_required = c.SalePriceExams.Where(v => v.id_exam == c.id_exam).OrderByDescending(x => x.date_start).FirstOrDefault().medical_consultation_required,
                     enable_analyte_configuration = c.enable_analyte_configuration,
                     number_projections = c.number_projections,
                     Method = c.methodExam.Select(m => new MethodViewModel()
                     {
                         id_method = m.AppCodeMethod.id_method,
                         code = m.AppCodeMethod.code,
                         name = m.AppCodeMethod.name,
                         is_predetermined = m.is_predetermined
                     }).OrderByDescending(m => m.is_predetermined == true).ToList()
                 }).ToList(),
                 Method = x.methodExam.Select(m => new MethodViewModel()
                 {
                     id_method = m.AppCodeMethod.id_method,
                     code = m.AppCodeMethod.code,
                     name = m.AppCodeMethod.name,
                     is_predetermined = m.is_predetermined
                 }).OrderByDescending(m => m.is_predetermined == true).ToList()
             })
             .FirstOrDefaultAsync();

            // When no exam has id_exam, exam stays null and is returned as it is, so callers must
            // check for null before reading any field.
            if (exam == null)
            {
                detail = "No se encontro el ID del estudio.";
            }
            else
            {
                // Pricing from matrix configuration and cost rows applies only when the external
                // laboratory exists and is marked is_product. Any other id, including one that
                // matches no laboratory, goes to the final else, where every price is set to 0.
                if (await _context.ExternalLaboratories.AnyAsync(v => v.id == id_external_laboratory && v.is_product == true))
                {
                    // Placeholder used as Promotion in the matrix-only branch. It has price 0,
                    // medical_consultation_required false and every other sale field null, so no
                    // promotion, tax or discount data from the sale price row is carried there.
                    var empty_Price = new ResponseSalePriceExams()
                    {
                        price = 0,
                        aplication_taxes = null,
                        is_promotion = null,
                        Only_on_prescription = null,
                        date_start = null,
                        date_end = null,
                        is_promotion_health_insurance = null,
                        exam_discount = null,
                        percentage = null,
                        medical_consultation_required = false,
                    };

                    // The lookups below use FirstOrDefaultAsync on a projected price, which yields
                    // 0 when no row matches, so a missing cost row or matrix row adds 0 instead of
                    // failing. GetRecallPrice is reused for each child, so it holds the value of
                    // the most recent lookup.
                    var GetRecallPrice = 0m;
                    var GetMatrixConfiguration = 0m;
                    var GetWithoutMatrix = 0m;

                    // First branch: the project has at least one checked MatrixConfiguration row
                    // for any exam. In that case the price is the sum of the cost row and the
                    // matrix row of the exam, for the parent and for every child.
                    if (await _context.MatrixConfiguration.AnyAsync(v => v.is_check == true && v.id_research_proyect == id_research_project))
                    {
                        // A CostExams row of this exam qualifies when it belongs to the project.
                        // If the project has a checked complementary row with no id_exam, a row of
                        // any project qualifies. The first qualifying price is taken with no
                        // ordering, so when several rows match, the database decides which one is
                        // used.
                        GetRecallPrice = await _context.CostExams
                        .Where(x => x.id_exam == exam.id_exam &&
                        (x.id_research_project == id_research_project ||
                        _context.MatrixConfiguration
                        .Any(v => v.is_check == true &&
                        v.id_exam == null && v.price_complementary == true && v.id_research_proyect == id_research_project)))
                        .Select(x => x.price).FirstOrDefaultAsync();

                        // Matrix price of this exam from the first checked row of the project. It
                        // is 0 when this exam has no checked row, even if other exams of the
                        // project do.
                        GetMatrixConfiguration = await _context.MatrixConfiguration
                        .Where(v => v.is_check == true && v.id_exam == exam.id_exam && v.id_research_proyect == id_research_project)
                        .Select(v => v.PriceMatrixConfiguration).FirstOrDefaultAsync();

                        // Example: a cost price of 120 and a matrix price of 30 put 150 in
                        // price_matrix_configuration_sin_promocion, price_matrix_configuration and
                        // price, with recall_price 120, matrix_configuration true and
                        // affect_only_apply_matrix false.
                        exam.price_matrix_configuration_sin_promocion = GetRecallPrice + GetMatrixConfiguration;
                        exam.price_matrix_configuration = exam.price_matrix_configuration_sin_promocion;
                        exam.price = exam.price_matrix_configuration_sin_promocion;
                        exam.matrix_configuration = true;
                        exam.affect_only_apply_matrix = false;
                        exam.recall_price = GetRecallPrice;

                        // Promotion receives the combined price but keeps the promotion, tax,
                        // discount and date fields of the latest sale price row. The sale flags
                        // survive even though the price itself is replaced.
                        exam.Promotion.price = exam.price;
                        exam.Promotion.promotion = exam.promotion;
                        exam.Promotion.aplication_taxes = exam.aplication_taxes;
                        exam.Promotion.individual_sale = exam.individual_sale;
                        exam.Promotion.id_health_insurance_company = exam.id_health_insurance_company;
                        exam.Promotion.discount = exam.discount;
                        exam.Promotion.discount_exam = exam.discount_exam;
                        exam.Promotion.percentage_discount = exam.percentage_discount;
                        exam.Promotion.id_exam_discount = exam.id_exam_discount;
                        exam.Promotion.Only_on_prescription = exam.Only_on_prescription;
                        exam.Promotion.medical_consultation_required = exam.medical_consultation_required;
                        exam.Promotion.date_start = exam.date_start;
                        exam.Promotion.date_end = exam.date_end;

                        // Children use a stricter cost lookup than the parent: only a CostExams
                        // row of this project counts, with no complementary fallback. Example: a
                        // child with cost 40 and matrix 10 gets 50.
                        foreach (var item in exam.Child)
                        {
                            GetRecallPrice = await _context.CostExams
                          .Where(x => x.id_exam == item.id_exam && x.id_research_project == id_research_project)
                          .Select(x => x.price)
                          .FirstOrDefaultAsync();

                            // The lookup filters on the child's id_exam, so each child gets its
                            // own matrix price. The first matching checked row is used.
                            GetMatrixConfiguration = await _context.MatrixConfiguration
                          .Where(v => v.is_check == true && v.id_exam == item.id_exam && v.id_research_proyect == id_research_project)
                          .Select(v => v.PriceMatrixConfiguration)
                          .FirstOrDefaultAsync();

                            // The child's price, both matrix fields and recall_price follow the
                            // same sum as the parent, while its sale flags stay as projected.
                            item.price_matrix_configuration = GetRecallPrice + GetMatrixConfiguration;
                            item.price_matrix_configuration_sin_promocion = item.price_matrix_configuration;
                            item.price = item.price_matrix_configuration_sin_promocion;
                            item.matrix_configuration = true;
                            item.affect_only_apply_matrix = false;
                            item.recall_price = GetRecallPrice;

                            // Unlike the parent's, each child's Promotion does not get date_start
                            // and date_end, so those keep whatever the child's Promotion already
                            // held.
                            item.Promotion.price = item.price;
                            item.Promotion.promotion = item.promotion;
                            item.Promotion.aplication_taxes = item.aplication_taxes;
                            item.Promotion.individual_sale = item.individual_sale;
                            item.Promotion.id_health_insurance_company = item.id_health_insurance_company;
                            item.Promotion.discount = item.discount;
                            item.Promotion.discount_exam = item.discount_exam;
                            item.Promotion.percentage_discount = item.percentage_discount;
                            item.Promotion.id_exam_discount = item.id_exam_discount;
                            item.Promotion.Only_on_prescription = item.Only_on_prescription;
                            item.Promotion.medical_consultation_required = item.medical_consultation_required;
                        }
                    }
                    else
                    {
                        // Reached when the test above found no checked row for the project. The
                        // checked rows of the project are loaded once, synchronously with ToList,
                        // and the two filters below narrow them in memory. Those filters repeat
                        // the is_check and project conditions already applied here.
                        var configMatrix = _context.MatrixConfiguration
                            .Where(config => config.is_check == true
                            && config.id_research_proyect == id_research_project)
                            .ToList();

                        /// Si la matriz tiene configurado el "price_complementario"
                        var matriz_with_complementary = configMatrix.
                            Where(config => config.price_complementary == true
                            && config.is_check == true
                            && config.id_research_proyect == id_research_project)
                            .ToList();

                        /// Si la matriz tiene el estudio en "allow_analytes"
                        var matrix_with_allow_analytes = configMatrix
                        .Where(config => config.allow_analytes == true && config.is_check == true && config.id_research_proyect == id_research_project && config.id_exam == exam.id_exam)
                        .ToList();

                        // Without complementary rows, pricing depends on whether the exam has a
                        // matrix row or a matching grouper. With complementary rows, the outer
                        // else prices from cost rows and the benefit check.
                        if (matriz_with_complementary.Count == 0)
                        {
                            // banderaVerificacion becomes true only when the exam has no
                            // allow_analytes row and one entry of grouper_request equals the
                            // grouper of the first loaded config row. It then sends the exam to
                            // the cost-price path below. Example: grouper_request ["A","B"] and a
                            // first row with grouper "B" give true.
                            bool banderaVerificacion = false;
                            if (matrix_with_allow_analytes.Count == 0)
                            {
                                // A null grouper_request leaves the flag false without parsing
                                // anything.
                                if (exam.grouper_request == null)
                                {
                                    banderaVerificacion = false;
                                }
                                else
                                {
                                    // grouper_request must hold a JSON array of strings.
                                    // Newtonsoft throws a JsonException for most other text, and
                                    // that exception ends the whole method.
                                    var listaGruposSolicitud = JsonConvert.DeserializeObject<List<String>>(exam.grouper_request);

                                    foreach (var grupo in listaGruposSolicitud)
                                    {
                                        if (grupo != null)
                                        {
                                            // The grouper compared is taken from the first row of
                                            // configMatrix in load order, with no sorting, and is
                                            // computed again on every pass. Null entries in the
                                            // array are skipped.
                                            if (grupo == configMatrix.Select(e => e.grouper).FirstOrDefault())
                                            {
                                                banderaVerificacion = true;
                                            }
                                        }
                                    }
                                }
                            }

                            // The && conditions bind tighter than ||, so a checked row for this
                            // exam and project is one way to match. A row of this project whose
                            // grouper equals the raw grouper_request text is the other.
                            if (matriz_with_complementary.Count == 0 && (await _context.MatrixConfiguration.AnyAsync(v => v.is_check == true && v.id_exam == exam.id_exam && v.id_research_proyect == id_research_project || (v.grouper == exam.grouper_request && v.id_research_proyect == id_research_project))) && banderaVerificacion == false)
                            {
                                ///Primero se recupera precio del estudio cargado en la matriz
                                GetMatrixConfiguration = await _context.MatrixConfiguration
                                .Where(v => v.is_check == true && v.id_research_proyect == id_research_project && v.id_exam == exam.id_exam)
                                .Select(v => v.PriceMatrixConfiguration).FirstOrDefaultAsync();

                                // Matrix-only price: the exam's matrix price alone, without any
                                // cost price, with affect_only_apply_matrix true. recall_price
                                // receives GetRecallPrice, which no lookup on this path has
                                // assigned, so it is 0. Example: a matrix price of 75 gives price
                                // 75 and recall_price 0.
                                exam.price_matrix_configuration_sin_promocion = GetMatrixConfiguration;
                                exam.price_matrix_configuration = exam.price_matrix_configuration_sin_promocion;
                                exam.price = exam.price_matrix_configuration_sin_promocion;
                                exam.matrix_configuration = true;
                                exam.affect_only_apply_matrix = true;
                                exam.recall_price = GetRecallPrice;
                                // Promotion is replaced by empty_Price, which drops the sale
                                // promotion data that the other branches copy.
                                exam.Promotion = empty_Price;

                                // Children take only their own matrix price. Their recall_price is
                                // left as it was, and their Promotion is also replaced by
                                // empty_Price.
                                foreach (var item in exam.Child)
                                {
                                    // Same lookup as the first branch: filtered by the child's
                                    // id_exam, so each child takes its own matrix price.
                                    GetMatrixConfiguration = await _context.MatrixConfiguration
                                  .Where(v => v.is_check == true && v.id_exam == item.id_exam && v.id_research_proyect == id_research_project)
                                  .Select(v => v.PriceMatrixConfiguration)
                                  .FirstOrDefaultAsync();

                                    item.price_matrix_configuration = GetMatrixConfiguration;
                                    item.price_matrix_configuration_sin_promocion = item.price_matrix_configuration;
                                    item.price = item.price_matrix_configuration_sin_promocion;
                                    item.matrix_configuration = true;
                                    item.affect_only_apply_matrix = true;
                                    item.Promotion = empty_Price;
                                }
                            }
                            else
                            {
                                // Cost-price path, reached when the AnyAsync test above finds no
                                // row or when banderaVerificacion is true. matrix_configuration
                                // ends false. Example: a cost row of 90 gives price 90 and
                                // recall_price 90, and no cost row gives 0.
                                GetRecallPrice = await _context.CostExams
                            .Where(x => x.id_exam == exam.id_exam && x.id_research_project == id_research_project)
                                .Select(x => x.price).FirstOrDefaultAsync();

                                exam.price_matrix_configuration_sin_promocion = GetRecallPrice;
                                exam.price_matrix_configuration = exam.price_matrix_configuration_sin_promocion;
                                exam.price = exam.price_matrix_configuration_sin_promocion;
                                exam.matrix_configuration = false;
                                exam.affect_only_apply_matrix = false;
                                exam.recall_price = GetRecallPrice;

                                // As in the first branch, Promotion takes the new price plus the
                                // sale flags and dates of the latest sale price row.
                                exam.Promotion.price = exam.price;
                                exam.Promotion.promotion = exam.promotion;
                                exam.Promotion.aplication_taxes = exam.aplication_taxes;
                                exam.Promotion.individual_sale = exam.individual_sale;
                                exam.Promotion.id_health_insurance_company = exam.id_health_insurance_company;
                                exam.Promotion.discount = exam.discount;
                                exam.Promotion.discount_exam = exam.discount_exam;
                                exam.Promotion.percentage_discount = exam.percentage_discount;
                                exam.Promotion.id_exam_discount = exam.id_exam_discount;
                                exam.Promotion.Only_on_prescription = exam.Only_on_prescription;
                                exam.Promotion.medical_consultation_required = exam.medical_consultation_required;
                                exam.Promotion.date_start = exam.date_start;
                                exam.Promotion.date_end = exam.date_end;

                                //Verificamos si la matriz tiene configurado el grouper config
                                if (matrix_with_allow_analytes.Count == 0)
                                {
                                    //Entra aqui cuando aun no entramos al panel primario del estudio
                                    foreach (var item in exam.Child)
                                    {
                                        // Each child's own cost row of the project sets its price,
                                        // recall_price and
                                        // price_matrix_configuration_sin_promocion.
                                        // price_matrix_configuration and matrix_configuration keep
                                        // the values from the query.
                                        GetRecallPrice = await _context.CostExams
                                      .Where(x => x.id_exam == item.id_exam && x.id_research_project == id_research_project)
                                      .Select(x => x.price)
                                      .FirstOrDefaultAsync();

                                        item.price_matrix_configuration_sin_promocion = GetRecallPrice;
                                        item.recall_price = GetRecallPrice;
                                        item.price = item.price_matrix_configuration_sin_promocion;
                                        item.Promotion.price = item.price;

                                        item.Promotion.promotion = item.promotion;

                                        item.Promotion.aplication_taxes = item.aplication_taxes;
                                        item.Promotion.individual_sale = item.individual_sale;
                                        item.Promotion.id_health_insurance_company = item.id_health_insurance_company;
                                        item.Promotion.discount = item.discount;
                                        item.Promotion.discount_exam = item.discount_exam;
                                        item.Promotion.percentage_discount = item.percentage_discount;
                                        item.Promotion.id_exam_discount = item.id_exam_discount;
                                        item.Promotion.Only_on_prescription = item.Only_on_prescription;
                                        item.Promotion.medical_consultation_required = item.medical_consultation_required;
                                    }
                                }
                                else
                                {
                                    //Entra aqui cuando entramos al panel de estudios primarios con grouper config
                                    foreach (var item in exam.Child)
                                    {
                                        // Same steps as the loop for an exam without an
                                        // allow_analytes row, so children are priced the same way
                                        // in both cases.
                                        GetRecallPrice = await _context.CostExams
                                      .Where(x => x.id_exam == item.id_exam && x.id_research_project == id_research_project)
                                      .Select(x => x.price)
                                      .FirstOrDefaultAsync();

                                        item.price_matrix_configuration_sin_promocion = GetRecallPrice;
                                        item.recall_price = GetRecallPrice;
                                        item.price = item.price_matrix_configuration_sin_promocion;
                                        item.Promotion.price = item.price;
                                        item.Promotion.promotion = item.promotion;

                                        item.Promotion.aplication_taxes = item.aplication_taxes;
                                        item.Promotion.individual_sale = item.individual_sale;
                                        item.Promotion.id_health_insurance_company = item.id_health_insurance_company;
                                        item.Promotion.discount = item.discount;
                                        item.Promotion.discount_exam = item.discount_exam;
                                        item.Promotion.percentage_discount = item.percentage_discount;
                                        item.Promotion.id_exam_discount = item.id_exam_discount;
                                        item.Promotion.Only_on_prescription = item.Only_on_prescription;
                                        item.Promotion.medical_consultation_required = item.medical_consultation_required;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Complementary branch. The project's checked complementary rows are
                            // queried again, synchronously, and their count decides below whether
                            // each child gets the benefit check.
                            var configComplementaryMatrix = _context.MatrixConfiguration
                            .Where(config => config.is_check == true
                            && config.id_research_proyect == id_research_project
                            && config.price_complementary == true)
                            .ToList();

                            // The parent's price is its own cost row for the project, or 0 when
                            // there is none.
                            GetRecallPrice = await _context.CostExams
                                .Where(x => x.id_exam == exam.id_exam && x.id_research_project == id_research_project)
                                .Select(x => x.price)
                                .FirstOrDefaultAsync();

                            // price_matrix_configuration copies
                            // price_matrix_configuration_sin_promocion, which neither the query
                            // nor this path assigns, so it holds the value that property had after
                            // the query.
                            exam.price_matrix_configuration = exam.price_matrix_configuration_sin_promocion;
                            exam.matrix_configuration = false;
                            exam.affect_only_apply_matrix = false;
                            exam.recall_price = GetRecallPrice;
                            // matrix_configuration is false for the parent here even though
                            // complementary rows exist. Only children can end with true on this
                            // path.
                            exam.price = GetRecallPrice;

                            exam.Promotion.price = exam.price;
                            exam.Promotion.promotion = exam.promotion;
                            exam.Promotion.aplication_taxes = exam.aplication_taxes;
                            exam.Promotion.individual_sale = exam.individual_sale;
                            exam.Promotion.id_health_insurance_company = exam.id_health_insurance_company;
                            exam.Promotion.discount = exam.discount;
                            exam.Promotion.discount_exam = exam.discount_exam;
                            exam.Promotion.percentage_discount = exam.percentage_discount;
                            exam.Promotion.id_exam_discount = exam.id_exam_discount;
                            exam.Promotion.Only_on_prescription = exam.Only_on_prescription;
                            exam.Promotion.medical_consultation_required = exam.medical_consultation_required;
                            exam.Promotion.date_start = exam.date_start;
                            exam.Promotion.date_end = exam.date_end;

                            if (matrix_with_allow_analytes.Count == 0)
                            {
                                // Children of an exam without an allow_analytes row go through the
                                // benefit check when complementary rows exist.
                                foreach (var item in exam.Child)
                                {
                                    // benefit stays 0 and serves as the threshold: the child takes
                                    // the cost price only when the benefit from _utilities is
                                    // greater than 0.
                                    var benefit = 0;

                                    // The Matrix is built before GetRecallPrice is reloaded below,
                                    // so its price is the value left by the previous lookup. That
                                    // is the parent's cost price for the first child and the
                                    // previous child's for later ones. DOR is the number of
                                    // projections times 56.1, using 1 when number_projections is
                                    // null; for example, 3 projections give 168.3.
                                    Matrix matrix = new Matrix()
                                    {
                                        id_patient = id_patient,
                                        id_laboratory_analyte = 0,
                                        id_exam = item.id_exam,
                                        grouper = item.grouper,
                                        benefit = benefit,
                                        required_medical_necessity = false,
                                        price = GetRecallPrice,
                                        key_price = 0,
                                        DOR = (item.number_projections ?? 1) * 56.1M,
                                        country = "MEXICO"
                                    };

                                    // The child's own cost row for the project, or 0 when missing.
                                    // This value feeds price, price_matrix_configuration and
                                    // recall_price below.
                                    GetRecallPrice = await _context.CostExams
                                  .Where(x => x.id_exam == item.id_exam && x.id_research_project == id_research_project)
                                  .Select(x => x.price)
                                  .FirstOrDefaultAsync();

                                    if (configComplementaryMatrix.Count > 0)
                                    {
                                        // The benefit comes from _utilities using the Matrix
                                        // above. Only whether it is greater than 0 matters here.
                                        var benefitMatrixAnalytes = await this._utilities.GetBenefitMatrizByAnalytes(matrix);
                                        // Looks for a checked row of the project with the child's
                                        // grouper and returns that grouper, or null when there is
                                        // none.
                                        var getGrouperComplete = await _context.MatrixConfiguration
                                            .Where(g => g.grouper == item.grouper
                                            && g.is_check == true
                                            && g.id_research_proyect == id_research_project)
                                            .Select(g => g.grouper)
                                            .FirstOrDefaultAsync();

                                        // When no grouper row exists, price_matrix_configuration
                                        // gets the cost price, and price changes to it only when
                                        // the benefit is positive. Otherwise price keeps the
                                        // latest sale price from the query.
                                        if (getGrouperComplete == null)
                                        {
                                            item.price_matrix_configuration = GetRecallPrice;
                                            if (benefitMatrixAnalytes > benefit)
                                            {
                                                item.price = GetRecallPrice;
                                                item.matrix_configuration = true;
                                                item.affect_only_apply_matrix = false;
                                            }
                                            else
                                            {
                                                item.matrix_configuration = false;
                                            }
                                        }
                                        else
                                        {
                                            // When a grouper row was found and it equals the
                                            // child's grouper in a C# string comparison, the cost
                                            // price is used without the benefit test. If the
                                            // strings differ, price and matrix_configuration keep
                                            // their query values.
                                            if (getGrouperComplete == item.grouper)
                                            {
                                                item.price = GetRecallPrice;
                                                item.matrix_configuration = true;
                                                item.affect_only_apply_matrix = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no complementary rows, the child keeps its sale
                                        // price and matrix_configuration becomes false.
                                        item.matrix_configuration = false;
                                    }

                                    // recall_price gets the child's cost price in every case, even
                                    // when price kept the sale price.
                                    item.recall_price = GetRecallPrice;

                                    // Promotion copies the child's final price and sale flags,
                                    // without dates.
                                    item.Promotion.price = item.price;
                                    item.Promotion.promotion = item.promotion;
                                    item.Promotion.aplication_taxes = item.aplication_taxes;
                                    item.Promotion.individual_sale = item.individual_sale;
                                    item.Promotion.id_health_insurance_company = item.id_health_insurance_company;
                                    item.Promotion.discount = item.discount;
                                    item.Promotion.discount_exam = item.discount_exam;
                                    item.Promotion.percentage_discount = item.percentage_discount;
                                    item.Promotion.id_exam_discount = item.id_exam_discount;
                                    item.Promotion.Only_on_prescription = item.Only_on_prescription;
                                    item.Promotion.medical_consultation_required = item.medical_consultation_required;
                                }
                            }
                            else
                            {
                                // Children of an exam with an allow_analytes row skip the benefit
                                // check.
                                foreach (var item in exam.Child)
                                {
                                    GetRecallPrice = await _context.CostExams
                                  .Where(x => x.id_exam == item.id_exam && x.id_research_project == id_research_project)
                                  .Select(x => x.price)
                                  .FirstOrDefaultAsync();

                                    item.recall_price = GetRecallPrice;

                                    // price comes from price_matrix_configuration, not from the
                                    // cost price just loaded, which is kept only in recall_price.
                                    item.price = item.price_matrix_configuration;
                                    item.matrix_configuration = false;
                                    item.affect_only_apply_matrix = false;

                                    item.Promotion.price = item.price;
                                    item.Promotion.promotion = item.promotion;
                                    item.Promotion.aplication_taxes = item.aplication_taxes;
                                    item.Promotion.individual_sale = item.individual_sale;
                                    item.Promotion.id_health_insurance_company = item.id_health_insurance_company;
                                    item.Promotion.discount = item.discount;
                                    item.Promotion.discount_exam = item.discount_exam;
                                    item.Promotion.percentage_discount = item.percentage_discount;
                                    item.Promotion.id_exam_discount = item.id_exam_discount;
                                    item.Promotion.Only_on_prescription = item.Only_on_prescription;
                                    item.Promotion.medical_consultation_required = item.medical_consultation_required;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The laboratory is not marked is_product, or it is unknown. Prices become 0,
                    // promotion becomes false, and taxes and discounts are cleared. Promotion, the
                    // dates and the health insurance company keep the values from the query.
                    exam.price = 0;
                    exam.promotion = false;
                    exam.aplication_taxes = null;
                    exam.Only_on_prescription = false;
                    exam.medical_consultation_required = false;
                    exam.discount = null;
                    exam.discount_exam = null;
                    exam.percentage_discount = null;

                    foreach (var item in exam.Child)
                    {
                        // Children get the same reset, except that Only_on_prescription becomes
                        // null instead of false.
                        item.price = 0;
                        item.promotion = false;
                        item.aplication_taxes = null;
                        item.Only_on_prescription = null;
                        item.medical_consultation_required = false;
                        item.discount = null;
                        item.discount_exam = null;
                        item.percentage_discount = null;
                    }
                }
            }

            // Returns the object the query produced, now changed by the branch above, or null.
            return exam;
        }

        /// <summary>
        /// Returns the simple, non-referenced exams whose default method is one of the methods
        /// linked to id_exam in ExamMethods. It runs one query per method and includes each exam
        /// once. The list keeps the order in which exams were first found, grouped by method order.
        /// An id_exam with no method rows gives an empty list.
        /// </summary>
        public async Task<List<ExamViewModel>> GetExamsAllAsyncExam(int id_exam)
        {
            // The method ids linked to the exam, read once. Each one drives one query below, so a
            // repeated id repeats that query.
            var arrayMethodsExam = await _context.ExamMethods.Where(x => x.id_exam == id_exam).Select(x => x.id_method).ToListAsync();

            var list = new List<ExamViewModel>();

            foreach (var method in arrayMethodsExam)
            {
                // Returns only exams flagged is_simple and not is_referenced whose default method
                // matches the current method id. ListExternalLaboratories holds every external
                // laboratory test of the exam, with is_default true for the test whose laboratory
                // equals the exam's id_external_laboratory.
                var exams = await _context.Exams
                    .Include(a => a.Analytes.Where(x => (x.AnalyteReference != null ? x.AnalyteReference.InfoAnalyte.is_analyte : x.InfoAnalyte.is_analyte) == true))
                        .ThenInclude(ar => ar.AnalyteReference)
                            .Include(a => a.Analytes.Where(x => (x.AnalyteReference != null ? x.AnalyteReference.InfoAnalyte.is_analyte : x.InfoAnalyte.is_analyte) == true))
                                .ThenInclude(i => i.InfoAnalyte)
                                        .Where(x => x.is_simple == true && x.is_referenced == false && x.AppCodeMethodDefault.id_method == method.Value)
                                            .Select(e => new ExamViewModel()
                                            {
                                                id_exam = e.id_exam,
                                                id_section = e.id_section,
                                                id_subsection = e.id_subsection,
                                                id_specimen = e.id_specimen,
                                                id_specimen_provenance = e.id_specimen_provenance,
                                                code = e.code,
                                                alias = e.alias,
                                                name = e.name,
                                                abbreviation = e.abbreviation,
                                                individual_sale = e.individual_sale,
                                                is_referenced = e.is_referenced,
                                                is_critic = e.is_critic,
                                                name_section = e.Section.name,
                                                name_subsection = e.SubSection != null ? e.SubSection.name : null,
                                                name_specimen = e.Specimen.name,
                                                name_specimen_provenance = e.SpecimenProvenance.name,
                                                enable_analyte_configuration = e.enable_analyte_configuration,
                                                number_projections = e.number_projections,
                                                ListExternalLaboratories = e.ExternalLaboratoryTests.Select(
                                                t => new ListExternalLaboratoriesFromExam()
                                                {
                                                    id_external_laboratory = t.id_external_laboratory,
                                                    code = t.ExternalLaboratories.code,
                                                    name = t.ExternalLaboratories.name,
                                                    business_name = t.ExternalLaboratories.business_name,
                                                    rfc = t.ExternalLaboratories.rfc,
                                                    is_default = e.id_external_laboratory == t.id_external_laboratory ? true : false
                                                }).ToList(),
                                                is_simple = e.is_simple
                                            }).ToListAsync();

                // Removes duplicates by id_exam with a linear search, and the first copy found
                // wins. Example: ExamMethods rows with method 4 twice run the same query twice,
                // and the second run adds nothing.
                foreach (var exam in exams)
                {
                    if (list.Find(x => x.id_exam == exam.id_exam) == null)
                    {
                        list.Add(exam);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Records the printing of the requested exams of a work order and updates the statuses of
        /// those exams, the order and the request. status_work_order selects the mode: null or 3
        /// prints results, and 1 or 2 prints labels. The returned DataReleaseWorkOrder is the empty
        /// instance created at the start. The outcome is written into releaseWorkOrder.status and
        /// each item.status.
        /// </summary>
        public async Task<DataReleaseWorkOrder> ConfirmProceduresWorkOrderExamImaging(ReleaseWorkOrder releaseWorkOrder, int id_user)
        {
            DataReleaseWorkOrder releaseWorkOrderResponse = new();

            /// Validando si existe la solicitud
            WorkOrder workOrder = await this._context.WorkOrder
              .Where(W => W.id_work_order == releaseWorkOrder.id_work_order && W.is_cancelled == false)
              .FirstOrDefaultAsync();

            /// Validando que la liberación no venga del apartado de las etiquetas
            /// Se usa la validación de "status_work_order" para checar de que lado llega la liberación
            /// Si es 3 viene de la pestaña de muestras
            /// De lo contrario viene de liberación por estudio y por análito.
            if (releaseWorkOrder.status_work_order == null) await ConfirmAnalytes(releaseWorkOrder);

            // For a null status_work_order, ConfirmAnalytes has already run before this test, so
            // it runs even when no uncancelled order with that id exists. In that case nothing
            // else is changed.
            if (workOrder != null)
            {
                // totalExamAprovacion counts exams that reached any of the three printing states,
                // while totalExamPath counts only those already printed before this call. Both are
                // compared below with the number of requested exams.
                var pending_exam = false;
                int totalExamAprovacion = 0;
                var totalExamPath = 0;

                foreach (var item in releaseWorkOrder.exams)
                {

                    // Only exams with TestAssignmentTime set are handled. The others are skipped
                    // and never counted, so the all-exams checks below cannot pass for a request
                    // that contains one.
                    var workOrderExam = await this._context.WorkOrderExam
                       .Where(exam => exam.id_exam == item.id_exam && exam.id_work_order == workOrder.id_work_order && exam.TestAssignmentTime != null)
                       .FirstOrDefaultAsync();

                    if (workOrderExam == null)
                    {
                        continue;
                    }

                    var workOrderExamResult = await this._context.WorkOrderExamResult
                        .Where(exam => exam.id_work_order_exam == workOrderExam.id_work_order_exams)
                        .FirstOrDefaultAsync();

                    var workOrderExamImagenologyResult = await this._context.WorkOrderExamImagenology
                        .Where(exam => exam.id_work_order_exam == workOrderExam.id_work_order_exams)
                        .FirstOrDefaultAsync();

                    // Result printing mode. Label modes 1 and 2 only set item.status further down.
                    if (releaseWorkOrder.status_work_order == null || releaseWorkOrder.status_work_order == 3)
                    {
                        // First print of a captured result: the exam is marked printed and saved
                        // at once, before the history row is built.
                        if (workOrderExam.is_captured == true && workOrderExam.is_printed == false && workOrderExam.is_reported == false && workOrderExam.is_released == false)
                        {
                            workOrderExam.is_captured = true;
                            workOrderExam.is_printed = true;
                            item.status = "Imprimido";

                            // This save happens before the result row and the history row are
                            // added, so a failure after it leaves the exam marked printed.
                            this._context.WorkOrderExam.Update(workOrderExam);
                            await this._context.SaveChangesAsync();

                            /// DATA TABLA HISTORY
                            WorkOrderExamResultHistory history = new() { };

                            /// CREANDO REGISTRO EN HISTORIAL DE CAPTURA Y VALIDACION DE RESULTADOS
                            if (releaseWorkOrder.status_work_order == 3)
                            {
                                // With status_work_order 3, an empty result row is added for the
                                // exam. It uses item.id_work_order_exams from the request, not the
                                // id of the loaded row.
                                WorkOrderExamResult _examResult = new()
                                {
                                    id_work_order_exam = item.id_work_order_exams,
                                };

                                this._context.WorkOrderExamResult.Add(_examResult);
                                await this._context.SaveChangesAsync();
                            }

                            // The history row copies the first result row of the exam, with status
                            // Imprimido and the local time.
                            history.id_work_order_exam_result = workOrderExam.WorkOrderExamResults.FirstOrDefault().id_work_order_exam_result;
                            history.resulted = workOrderExam.WorkOrderExamResults.FirstOrDefault().resulted;
                            history.observations = workOrderExam.WorkOrderExamResults.FirstOrDefault().observations;
                            history.status = "Imprimido";
                            history.created_at = DateTime.Now;

                            this._context.WorkOrderExamResultHistory.Add(history);
                            await this._context.SaveChangesAsync();

                            /// Registro de liberación de orden de trabajo en bitácora
                            await _utilities.RegisterBinnacle(Convert.ToInt32(this._context.WorkOrder.Where(a => a.id_work_order == releaseWorkOrder.id_work_order).FirstOrDefault().id_patient), id_user, "ResultCapture/ValidateAutorizationPatient", 1, "Impresión de orden de trabajo: " + releaseWorkOrder.id_work_order + ", Estudio: " + item.id_exam);

                            // Both counters accumulate across the exams of the request, so they
                            // equal releaseWorkOrder.exams.Count() once every exam was counted.
                            totalExamAprovacion += 1;
                            pending_exam = true;
                        }
                        else if (workOrderExam.is_captured == true && workOrderExam.is_released == false && workOrderExam.is_reported == false && workOrderExam.is_printed == true)
                        {
                            // Already printed but not released or reported: the exam is only
                            // counted and logged, and no flag or history row is written.
                            totalExamAprovacion += 1;
                            totalExamPath += 1;
                            pending_exam = true;
                            item.status = "Imprimido";

                            /// Registro de liberación de orden de trabajo en bitácora
                            await _utilities.RegisterBinnacle(Convert.ToInt32(this._context.WorkOrder.Where(a => a.id_work_order == releaseWorkOrder.id_work_order).FirstOrDefault().id_patient), id_user, "ResultCapture/ValidateAutorizationPatient", 1, "Impresión de orden de trabajo: " + releaseWorkOrder.id_work_order + ", Estudio: " + item.id_exam);
                        }

                        else if (workOrderExam.is_released == true && workOrderExam.is_reported == true && workOrderExam.is_printed == true)
                        {
                            // Released, reported and printed counts as a reprint with status
                            // Reimpreso. The flags are saved again, and history rows for the first
                            // result and the first analyte are added.
                            totalExamAprovacion += 1;
                            totalExamPath += 1;
                            pending_exam = true;
                            item.status = "Reimpreso";

                            // is_printed is already true here. is_captured may not be, because the
                            // test above does not check it, and both end true.
                            workOrderExam.is_captured = true;
                            workOrderExam.is_printed = true;

                            this._context.WorkOrderExam.Update(workOrderExam);
                            await this._context.SaveChangesAsync();

                            /// Registro de liberación de orden de trabajo en bitácora
                            await _utilities.RegisterBinnacle(Convert.ToInt32(this._context.WorkOrder.Where(a => a.id_work_order == releaseWorkOrder.id_work_order).FirstOrDefault().id_patient), id_user, "ResultCapture/ValidateAutorizationPatient", 1, "Impresión de orden de trabajo: " + releaseWorkOrder.id_work_order + ", Estudio: " + item.id_exam);

                            /// DATA TABLA HISTORY
                            WorkOrderExamResultHistory history = new() { };

                            // The result history row is written only when a result exists. The
                            // analyte history below is written only when an analyte row exists.
                            if (workOrderExam.WorkOrderExamResults.Count > 0)
                            {
                                history.id_work_order_exam_result = workOrderExam.WorkOrderExamResults.FirstOrDefault().id_work_order_exam_result;
                                history.resulted = workOrderExam.WorkOrderExamResults.FirstOrDefault().resulted;
                                history.observations = workOrderExam.WorkOrderExamResults.FirstOrDefault().observations;
                                history.status = item.status;
                                history.created_at = DateTime.Now;

                                this._context.WorkOrderExamResultHistory.Add(history);
                                await this._context.SaveChangesAsync();
                            }

                            // Only the first analyte row of the exam is copied to history, not all
                            // of them.
                            var workOrderExamAnalytesHistory = await _context.WorkOrderExamAnalyte
                                .Where(x => x.id_work_order_exam == workOrderExam.id_work_order_exams)
                                .FirstOrDefaultAsync();

                            if (workOrderExamAnalytesHistory != null)
                            {
                                WorkOrderExamAnalyteHistory _history = new()
                                {
                                    id_work_order_exam_analyte = workOrderExamAnalytesHistory.id_work_order_exam_analyte,
                                    result = workOrderExamAnalytesHistory.result,
                                    status_result = workOrderExamAnalytesHistory.status_result,
                                    observations = workOrderExamAnalytesHistory.observations,
                                    status = workOrderExamAnalytesHistory.status,
                                    emmit = workOrderExamAnalytesHistory.emmit,
                                    created_at = DateTime.Now
                                };

                                this._context.WorkOrderExamAnalyteHistory.Add(_history);
                                await this._context.SaveChangesAsync();
                            }
                        }
                    }
                    /// Condición para etiqueta de tubo primario
                    else if (releaseWorkOrder.status_work_order == 1)
                    {
                        // Primary tube label: only the status changes. No flag, counter or history
                        // row is written.
                        item.status = "Impreso";
                    }
                    /// Condición para etiqueta de tubo secundario
                    else if (releaseWorkOrder.status_work_order == 2)
                    {
                        // Secondary tube label: handled the same way as the primary label.
                        item.status = "Impreso";
                    }

                    ////Se valida si todos los estudios son de patología para actualizar el estatus de la orden de trabajo a imprimido.
                    if (totalExamPath == releaseWorkOrder.exams.Count() && item.status != "Reimpreso" && item.status != "Impreso" && item.status != "Descargado")
                    {
                        // Reached only when every requested exam was counted in totalExamPath,
                        // meaning all of them were already printed before this call, and the
                        // current status is not a reprint or a label. The counters grow by one per
                        // exam, so this test can pass only on the last exam, and only that exam's
                        // status_exam is written. Example: three already-printed exams give counts
                        // of 1, 2 and 3, and the third sets the order to Imprimido.
                        workOrder.status_order = "Imprimido";
                        workOrderExam.status_exam = item.status;
                        releaseWorkOrder.status = "Imprimido";

                        // The exam and the order are saved in two separate SaveChangesAsync calls,
                        // so an exception between them leaves the exam updated and the order
                        // unchanged.
                        this._context.WorkOrderExam.Update(workOrderExam);
                        await this._context.SaveChangesAsync();

                        this._context.WorkOrder.Update(workOrder);
                        await this._context.SaveChangesAsync();

                        /// Registro de liberación de orden de trabajo en bitácora
                        await _utilities.RegisterBinnacle(Convert.ToInt32(this._context.WorkOrder.Where(a => a.id_work_order == releaseWorkOrder.id_work_order).FirstOrDefault().id_patient), id_user, "ResultCapture/ValidateAutorizationPatient", 1, "Impresión de orden de trabajo: " + releaseWorkOrder.id_work_order + ", Estudio: " + item.id_exam);
                    }
                    ///Se valida que todos los estudios hayan pasado por validación para actualizar los estatus de la orden de trabajo e impresión.
                    else if (totalExamAprovacion == releaseWorkOrder.exams.Count() && item.status != "Reimpreso" && item.status != "Impreso" && item.status != "Descargado")
                    {
                        // Counts every exam that had a first print or was already printed, because
                        // reprints and labels are excluded by the status test. Example: two exams,
                        // one printed for the first time and one already printed, reach 2 on the
                        // second exam. That sets the order to Imprimido and gives the request that
                        // exam's status.
                        workOrder.status_order = "Imprimido";
                        workOrderExam.status_exam = item.status;
                        releaseWorkOrder.status = item.status;

                        this._context.WorkOrderExam.Update(workOrderExam);
                        await this._context.SaveChangesAsync();

                        this._context.WorkOrder.Update(workOrder);
                        await this._context.SaveChangesAsync();

                        /// Registro de liberación de orden de trabajo en bitácora
                        await _utilities.RegisterBinnacle(Convert.ToInt32(this._context.WorkOrder.Where(a => a.id_work_order == releaseWorkOrder.id_work_order).FirstOrDefault().id_patient), id_user, "ResultCapture/ValidateAutorizationPatient", 1, "Impresión de orden de trabajo: " + releaseWorkOrder.id_work_order + ", Estudio: " + item.id_exam);
                    }
                    else if (item.status == "Reimpreso" || item.status == "Impreso" || item.status == "Descargado")
                    {
                        // Reprints, labels, or a status such as Descargado that the caller set on
                        // the item update their own exam and the order for each such exam, not
                        // just the last one.
                        workOrderExam.status_exam = item.status;
                        releaseWorkOrder.status = item.status;

                        this._context.WorkOrderExam.Update(workOrderExam);
                        await this._context.SaveChangesAsync();

                        // The order is set to Imprimido here too, whatever the state of the other
                        // exams in the request.
                        workOrder.status_order = "Imprimido";
                        this._context.WorkOrder.Update(workOrder);
                        await this._context.SaveChangesAsync();

                        /// Registro de liberación de orden de trabajo en bitácora
                        await _utilities.RegisterBinnacle(Convert.ToInt32(this._context.WorkOrder.Where(a => a.id_work_order == releaseWorkOrder.id_work_order).FirstOrDefault().id_patient), id_user, "ResultCapture/ValidateAutorizationPatient", 1, "Impresión de orden de trabajo: " + releaseWorkOrder.id_work_order + ", Estudio: " + item.id_exam);
                    }
                }
            }

            // Returns the instance created at the start of the method.
            return releaseWorkOrderResponse;
        }
    }
}
