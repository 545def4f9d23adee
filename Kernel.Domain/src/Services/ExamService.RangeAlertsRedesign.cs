/*
 * Builds display view models for an analyte's reference ranges and text alerts. It turns stored
 * codes, operators and age and sex bounds into readable condition and result strings. Both methods
 * read through _unitOfWork repositories and map entities with _mapper. Coded values are resolved
 * against AppCode groups by matching each code's Value to the string form of a number on the row.
 * Localised words come from MessagesResource. The models are filled in memory and returned, and
 * nothing is written back.
 */
using ClosedXML.Excel;
using Kernel.Domain.Constants;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utils;
using Kernel.Entities;
using Kernel.Entities.Common;
using Kernel.Entities.Configuration;
using Kernel.Entities.Operation;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Sets id_range_type on each of the analyte's age/gender ranges: 2 for a numerical
        /// analyte, 1 for an alphanumeric range with an Observation, 3 for one without. Only types
        /// 2 and 3 get a nested model and condition text; type 1 rows come back as mapped.
        /// </summary>
        public async Task<List<AnalyteAgeGenderRangeViewModel>> GetExamAgeGenderRanges(int id_analyte)
        {
            // Only numerical_range is read from the analyte, and it picks the same branch for
            // every row.
            var analyte = await _unitOfWork.Analyte.GetById(id_analyte);
            var analyteAgeGenderRanges = await _unitOfWork.AnalyteAgeGenderRange.GetExamsAgeGenderRanges(id_analyte);
            var analyteAgeGenderRangesModel = _mapper.Map<List<AnalyteAgeGenderRangeViewModel>>(analyteAgeGenderRanges);
            // Codes in this group are matched by Value against each row's AgeNU. Their Description
            // is the unit word placed, with an added "s", after the ages.
            var appCodes = await _unitOfWork.AppCode.GetByGroup("animalsextype");
            analyteAgeGenderRangesModel.ForEach(a =>
            {
                if (analyte.numerical_range == 1)
                {
                    #region to Numerical Range
                    // The row is mapped onto its own nested NumericalValue. Its analyte_exam
                    // navigation must carry analyte and exam for the label on the next line.
                    a.id_range_type = 2;
                    a.NumericalValue = _mapper.Map<AnalyteExamNumericalValueviewModel>(a);
                    a.NumericalValue.analyte_examView = $"{ a.NumericalValue.analyte_exam.analyte.Name} ({a.NumericalValue.analyte_exam.exam.Name})";
                    // appCode stays null when no Value matches AgeNU; the ?. in the condition then
                    // drops the unit text instead of throwing.
                    var appCode = appCodes.Find(x => x.Value.EqualsTo(a.AgeNU.ToString()));

                    // Leading sex word; any value other than M or F leaves it empty.
                    string agesex = "";
                    if (a.sex.EqualsTo("M"))
                    {
                        agesex = $"{ MessagesResource.man} ";
                    }
                    else if (a.sex.EqualsTo("F"))
                    {
                        agesex = $"{MessagesResource.woman} ";
                    }

                    // The target-sex phrase stays empty unless sexto is M or F; ageto is padded
                    // with spaces so it sits between words.
                    string sexto = "";
                    string ageto = "";
                    if (a.sexto != null)
                    {
                        if (a.sexto.EqualsTo("M"))
                        {
                            sexto = $" { MessagesResource.to_men} ";
                        }
                        else if (a.sexto.EqualsTo("F"))
                        {
                            sexto = $" { MessagesResource.to_women} ";
                        }
                    }
                    if (a.ageto != null)
                    {
                        ageto = $" {a.ageto} ";
                    }

                    // Example: sex "F", agefrom 2, no sexto, ageto 5, unit Description D gives
                    // roughly "{woman} {of} 2 {and} Ds 5 {to} 5 Ds ". The upper age comes both
                    // from the ageto piece and from the to-clause.
                    a.condition = $"{agesex}{MessagesResource.of} {a.agefrom} {(appCode?.Description != null ? MessagesResource.and+" "+ appCode.Description + "s" : "")} {sexto}{ageto}" +
                          $"{( a.ageto != null ? MessagesResource.to+" " + a.ageto + " " + appCode?.Description + "s" : "")} " ; ;
                    #endregion
                }
                else
                {
                    #region to Alaphanumeric Range

                    // Alphanumeric rows with an Observation are only labelled type 1; they get no
                    // Condition model and no text.
                    if (a.Observation != null)
                    {
                        a.id_range_type = 1;
                    }
                    else
                    {
                        a.id_range_type = 3;
                        // AlarmEqual is true only when AlarmRange is exactly "=".
                        a.AlarmEqual = a.AlarmRange == "=";
                        a.Condition = _mapper.Map<AnalyteExamAlphanumericalValueviewModel>(a);
                        a.Condition.analyte_examView = $"{ a.Condition.analyte_exam.analyte.Name} ({a.Condition.analyte_exam.exam.Name})";
                        var appCode = appCodes.Find(x => x.Value.EqualsTo(a.AgeNU.ToString()));

                        string agesex = "";
                        if (a.sex.EqualsTo("M"))
                        {
                            agesex = $"{ MessagesResource.man} ";
                        }
                        else if (a.sex.EqualsTo("F"))
                        {
                            agesex = $"{MessagesResource.woman} ";
                        }

                        string sexto = "";
                        string ageto = "";
                        if (a.sexto != null)
                        {
                            if (a.sexto.EqualsTo("M"))
                            {
                                sexto = $" { MessagesResource.to_men} ";
                            }
                            else if (a.sexto.EqualsTo("F"))
                            {
                                sexto = $" { MessagesResource.to_women} ";
                            }
                        }
                        if (a.ageto != null)
                        {
                            ageto = $" {a.ageto} ";
                        }

                        // Same wording as the numerical branch, but written to the nested
                        // Condition model rather than the row.
                        a.Condition.condition = $"{agesex}{MessagesResource.of} {a.agefrom} {(appCode?.Description != null ? MessagesResource.and+" " + appCode.Description + "s" : "")} {sexto}{ageto}" +
                              $"{(a.ageto != null ? MessagesResource.to + " " + a.ageto + " " + appCode?.Description + "s" : "")} " ; ;

                    }

                    #endregion
                }
            });
            return analyteAgeGenderRangesModel;
        }

        /// <summary>
        /// Combines two sources: the analyte's exam alerts, and analyte-level alerts limited to the
        /// exam's method. Both get result text and analyte_examView. Only the first list also gets
        /// the method description and the age/sex condition. The returned list keeps the exam
        /// alerts first.
        /// </summary>
        public async Task<List<AnalyteTextAlertViewModel>> GetExamTextAlerts(int id_analyte)
        {
            // The exam supplies the method that filters the analyte-level alerts.
            var exam = await _unitOfWork.Exam.GetByAnalyte(id_analyte);
            var methods = await _unitOfWork.AppCodeMethod.GetAll();
            var analyteTextAlerts = await _unitOfWork.AnalyteTextAlert.GetExamTextAlerts(id_analyte);
            var analyteTextAlertsForAnalyte = await _unitOfWork.AnalyteTextAlert.GetExamTextAlertsForAnalyte(id_analyte);
            var analyteAgeGenderRanges = await _unitOfWork.AnalyteAgeGenderRange.GetExamsAgeGenderRanges(id_analyte);
            // Three code groups are loaded: "unitmeasure" for the unit suffix, "animalsextype" for
            // the age unit word, and "operatorexpression" for operators keyed by ResultNU.
            var appCode1 = await _unitOfWork.AppCode.GetByGroup("unitmeasure");
            var appCode2 = await _unitOfWork.AppCode.GetByGroup("animalsextype");
            var appCode3 = await _unitOfWork.AppCode.GetByGroup("operatorexpression");
            var machineModels = await _unitOfWork.MachineModel.GetAll();
            var modelsMachine = machineModels.FindAll(a => a.CodeMachine == exam.id_brand);
            var examMethod = await _unitOfWork.ExamMethod.GetAll();



            var analytetextAlertsModel = new List<AnalyteTextAlertViewModel>();
            if (analyteTextAlerts.Count > 0)
            {
                analytetextAlertsModel = _mapper.Map<List<AnalyteTextAlertViewModel>>(analyteTextAlerts);
                analytetextAlertsModel.OrderByDescending(x => x.AgeNU).ToList();
                analytetextAlertsModel.OrderBy(x => x.agefrom).ToList();
            }
            var analytetextAlertsForAnalyteModel = new List<AnalyteTextAlertViewModel>();
            if (analyteTextAlertsForAnalyte.Count > 0)
            {
                // Keeps only analyte-level alerts whose id_method equals exam.method. FindAll
                // returns an empty list, not null, when none match.
                analyteTextAlertsForAnalyte = analyteTextAlertsForAnalyte.FindAll(y => y.id_method == exam.method);
                if (analyteTextAlertsForAnalyte != null)
                {
                    analytetextAlertsForAnalyteModel = _mapper.Map<List<AnalyteTextAlertViewModel>>(analyteTextAlertsForAnalyte);
                }
            }


            var index = 0;


            analytetextAlertsModel.ToList().ForEach(alert =>
            {
                // The method Description comes from the AppCodeMethod whose Code equals id_method
                // as a string. It is null when none matches and is filled only for the first list.
                alert.method = methods.FirstOrDefault(a => a.Code.EqualsTo(alert.id_method.ToString()))?.Description;
            });


            foreach (var a in analytetextAlertsModel)
            {

                index++;
                // Without a stored AlarmRange, the operator comes from ResultNU through the
                // "operatorexpression" group. A ResultNU of 0 means no result text.
                if (a.AlarmRange == null)
                {
                    if (a.ResultNU == 0)
                    {
                        a.result = "";
                    }
                    else
                    {
                        var appCode = appCode3.Find(x => x.Value.EqualsTo(a.ResultNU.ToString()));
                        // An unknown ResultNU skips the rest of this pass for the alert, so it
                        // also gets no analyte_examView or condition.
                        if (appCode == null) continue;
                        a.AlarmRange = $"{appCode.Description}";
                        // ResultNU 1 selects the between form. With ResultFrom 70 and ResultTo
                        // 110, result is "{between}  70  {and}  110 " followed by the unit.
                        if (a.ResultNU.ToString().EqualsTo("1"))
                        {
                            a.range_aplies_between = true;
                            // The unit is the Description of what GetValue("mg/dL") returns from
                            // the "unitmeasure" group, or empty when that is null. It is the same
                            // for every alert.
                            a.result = $"{MessagesResource.between}  {a.ResultFrom}  {MessagesResource.and}  {a.ResultTo} {appCode1.GetValue("mg/dL")?.Description}";
                        }
                        else
                        {
                            a.range_aplies_between = false;
                            a.result = $"{a.AlarmRange}  {a.ResultAlarm} {appCode1.GetValue("mg/dL")?.Description}";
                        }
                    }
                }
                else
                {
                    // For "=" and "-", the trailing word is the operator group's Description for
                    // ResultNU, not the unit. It is empty when no code matches.
                    if (a.AlarmRange == "=" || a.AlarmRange == "-")
                    {
                        if (a.ResultNU == 0)
                        {
                            a.result = "";
                        }
                        else
                        {
                            a.range_aplies_between = false;
                            var appCode = appCode3.Find(x => x.Value.EqualsTo(a.ResultNU.ToString()));
                            a.result = $"{a.AlarmRange}  {a.ResultAlarm} {appCode?.Description}";
                        }
                    }
                    else if (a.AlarmRange == "<" || a.AlarmRange == ">" || a.AlarmRange == "<=" || a.AlarmRange == ">=" || a.AlarmRange == "<>")
                    {
                        a.range_aplies_between = false;
                        a.result = $"{a.AlarmRange}  {a.ResultAlarm} {appCode1.GetValue("mg/dL")?.Description}";
                    }
                    else if (a.AlarmRange == "[]")
                    {

                        a.range_aplies_between = true;
                        a.result = $"{MessagesResource.between}  {a.ResultFrom}  {MessagesResource.and}  {a.ResultTo} {appCode1.GetValue("mg/dL")?.Description}";
                    }
                }

                // The label needs AnalyteExam with both analyte and exam loaded.
                a.analyte_examView = $"{a.AnalyteExam.analyte.Name} ({a.AnalyteExam.exam.Name})";
                // A null AgeNU means no age unit is known, so a fixed no-restriction message
                // replaces the age text.
                if (a.AgeNU == null)
                {
                    a.condition = $"{MessagesResource.without_age_restrictions_apply} ";

                }
                else
                {
                #pragma warning disable CS8604 // Posible argumento de referencia nulo
                    var appCode = appCode2.Find(x => x.Value.EqualsTo(a.AgeNU.ToString()));
                #pragma warning restore CS8604 // Posible argumento de referencia nulo
                    string sex = "";
                    if (a.sex != null)
                    {
                        if (a.sex.EqualsTo("M"))
                        {
                            sex = $" { MessagesResource.to_men} ";
                        }
                        else if (a.sex.EqualsTo("F"))
                        {
                            sex = $" { MessagesResource.to_women} ";
                        }
                    }

                    string ageto = "";
                    if (a.ageto != null)
                    {
                        ageto = $" {a.ageto} ";
                    }

                    // The "from age" word appears only for a positive agefrom, so agefrom 0 starts
                    // straight with the number.
                    string agesex = "";
                    if (a.agefrom > 0)
                    {
                        agesex = $" {MessagesResource.from_age} ";
                    }
                    // The unit word is pluralised only when the age is above 1. The to-clause is
                    // added only when ageto is above 0. Example: agefrom 1, ageto 5, sex "M",
                    // Description D gives " {from_age}  1 D {to_men} {to_age} 5 Ds".
                    a.condition = $"{agesex} {a.agefrom} {(appCode == null || appCode.Description == null ? "" : a.agefrom > 1 ? appCode.Description + "s" : appCode.Description)}{sex}" +
                          (a.ageto == null || a.ageto <= 0 ? "" : $"{MessagesResource.to_age}{ageto}{(appCode == null || appCode.Description == null ? "" : a.ageto > 1 ? appCode.Description + "s" : appCode.Description)}");
                }
            }

            // Analyte-level alerts get the same result formatting but no condition or method.
            // range_aplies_between is set here only in the derived between case.
            foreach (var a in analytetextAlertsForAnalyteModel)
            {
                index++;
                if (a.AlarmRange == null)
                {
                    if (a.ResultNU == 0)
                    {
                        a.result = "";
                    }
                    else
                    {
                        var appCode = appCode3.Find(x => x.Value.EqualsTo(a.ResultNU.ToString()));
                        if (appCode == null) continue;
                        a.AlarmRange = $"{appCode.Description}";
                        if (a.ResultNU.ToString().EqualsTo("1"))
                        {
                            a.range_aplies_between = true;
                            a.result = $"{MessagesResource.between}  {a.ResultFrom}  {MessagesResource.and}  {a.ResultTo} {appCode1.GetValue("mg/dL")?.Description}";
                        }
                        else
                        {
                            a.result = $"{a.AlarmRange}  {a.ResultAlarm} {appCode1.GetValue("mg/dL")?.Description}";
                        }
                    }
                }
                else
                {
                    if (a.AlarmRange == "=" || a.AlarmRange == "-")
                    {
                        if (a.ResultNU == 0)
                        {
                            a.result = "";
                        }
                        else
                        {
                            var appCode = appCode3.Find(x => x.Value.EqualsTo(a.ResultNU.ToString()));
                            a.result = $"{a.AlarmRange}  {a.ResultAlarm} {appCode?.Description}";
                        }
                    }
                    else if (a.AlarmRange == "<" || a.AlarmRange == ">" || a.AlarmRange == "<=" || a.AlarmRange == ">=" || a.AlarmRange == "<>")
                    {
                        a.result = $"{a.AlarmRange}  {a.ResultAlarm} {appCode1.GetValue("mg/dL")?.Description}";
                    }
                    else if (a.AlarmRange == "[]")
                    {
                        a.result = $"{MessagesResource.between}  {a.ResultFrom}  {MessagesResource.and}  {a.ResultTo} {appCode1.GetValue("mg/dL")?.Description}";
                    }
                }


                a.analyte_examView = $"{a.AnalyteExam.analyte.Name} ({a.AnalyteExam.exam.Name})";
            }
            // Concat keeps order: exam alerts first, then the method-filtered analyte-level
            // alerts.
            return analytetextAlertsModel.Concat(analytetextAlertsForAnalyteModel).ToList();
        }


    }
}
