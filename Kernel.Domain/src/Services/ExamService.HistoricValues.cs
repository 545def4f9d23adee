/*
 * Builds data for exam result screens: one method returns the reference rows for an analyte, the
 * other turns a patient's past numeric results for one analyte into chart labels and one series.
 * Both query _context and return the results in a view model without further calculation.
 */
using ClosedXML.Excel;
using Kernel.Data;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using StackExchange.Redis;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.VisualBasic;
using QRCoder;
using ClosedXML.Excel.Drawings;
using Microsoft.Extensions.Configuration;
using System.Web;
using HtmlAgilityPack;
using iTextSharp.text.html.simpleparser;
using iTextSharp.tool.xml;
using Microsoft.VisualBasic.FileIO;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Http;
using CodingSeb.ExpressionEvaluator;
using Kernel.Domain.DTO.Configuration;
using static iTextSharp.text.pdf.AcroFields;
using Newtonsoft.Json.Linq;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.IO.Compression;



namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        public async Task<ValidReleaseExamModel> validReleaseExam(int id_analyte, int id_patient)
        {

           

            var model = new ValidReleaseExamModel();
            // Loads every reference row for the analyte whose linked gender has id_gender equal to
            // the second argument, and the Include fills ReferenceAnalyticGender on each returned
            // row.
            var analit = await _context.ReferenceAnalytics
                            .Include(wa => wa.ReferenceAnalyticGender)

                            .Where(wa => wa.id_analyte == id_analyte && wa.ReferenceAnalyticGender.id_gender == id_patient
                                            ).ToListAsync();
            // When nothing matches, numberAnalit is an empty list, not null.
            model.numberAnalit = analit;
            return model;
        }

        /// <summary>
        /// Takes the patient first and the analyte second, the reverse order of validReleaseExam.
        /// </summary>
        public async Task<CharthistoricAnalitValues> historicAnalitValues(int id_patient, int id_analyte)
        {
            var model = new CharthistoricAnalitValues();
            // Walks from result to exam to work order to filter by patient, and drops rows with a
            // null number so every later .Value read succeeds. Sorting newest first makes the
            // chart run from latest to oldest.
            var lastAnalitys = await this._context.WorkOrderExamAnalyte
                        .Include(wa => wa.PrecodedText)
                        .Include(wa => wa.WorkOrderExamResult)
                        .ThenInclude(wa => wa.WorkOrderExam)
                        .ThenInclude(wa => wa.workOrder)
                        .Where(wa => wa.WorkOrderExamResult.WorkOrderExam.workOrder.id_patient == id_patient
                        && wa.id_analyte == id_analyte
                        && wa.number != null)
                        .OrderByDescending(wa => wa.WorkOrderExamResult.created_at).ToListAsync();
            var listDates = new List<string>();
            var listAnalit = new List<float>();
            foreach (var wa in lastAnalitys)
            {
                // Dates and values are added at the same index, so Categories[i] labels data[i],
                // and two results on the same day give two equal labels.
                listDates.Add(wa.WorkOrderExamResult.created_at.ToString("dd/MM/yyyy"));
                listAnalit.Add(wa.number.Value);
            }
            model.Categories = listDates;
            model.Series = new List<ListChartSeriesViewModel<float>>()
            {
              new ListChartSeriesViewModel<float> { name = "Rango", data = listAnalit},
              
            };

            return model;
        }
    }
}
