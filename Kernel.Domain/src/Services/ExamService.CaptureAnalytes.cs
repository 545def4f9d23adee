/*
 * Builds the result-capture view of one exam inside a work-order exam, one AnalyteCapture per
 * analyte of that exam, taken from lists the caller has already loaded. Each analyte's display
 * settings come from its referenced analyte when it has one, and from itself otherwise. The newest
 * saved capture row is attached, along with its validation and the full capture history. The first
 * analyte in position order may also set method_selected on the shared _exam_capture. Analytes
 * that point to another exam also get that exam's local capture methods.
 */
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {

        /// <summary>
        /// Filters the supplied lists in memory for id_exam and id_work_order_exam. It mutates
        /// _exam_capture and returns the captures in analyte position order.
        /// </summary>
        public async Task<List<AnalyteCapture>> GetExamsAnalytes(int id_exam, int id_work_order_exam, bool is_simple, ExamCapture _exam_capture, List<Analyte> _list_analytes,
             List<WorkOrderExamAnalyte> _list_exam_analyte_capture_global, List<WorkOrderExamResult> _work_order_exam_result_aux_global, List<AppCode> _list_app_codes_global,
             List<MethodExam> _list_local_methods_app_global, List<MethodExam> _list_local_exam_methods_global)
        {
            List<AnalyteCapture> list_analyte_capture = new List<AnalyteCapture>();

            // Sorting before filtering still yields only this exam's analytes, ordered by
            // position. An exam with no analytes makes the method return an empty list without
            // touching _exam_capture.
            List<Analyte> list_analytes_by_exam = _list_analytes.OrderBy(a => a.position).Where(a => a.id_exam == id_exam).ToList();

            // Stays true only while the first analyte is handled, because it is cleared at the end
            // of every iteration. If the first analyte has no saved capture, method_selected is
            // never set, even when later analytes have one.
            bool get_precoded_text_select = true;
            foreach (Analyte _analyte in list_analytes_by_exam)
            {
                // Type codes 4, 5 and 7 take precoded text from the number range rather than from
                // the analyte's own precoded text. Types 2 to 5 and 7 read integers and decimals
                // from AnalyteNumber. replace and auto_select both come from the range's
                // auto_select flag. Unit names render as "unit (abbreviation) " with a trailing
                // space.
                AnalyteCapture _analyte_capture = new AnalyteCapture()
                {
                    id_analyte = _analyte.id_analyte,

                    // OBTENER INFORMACION DE LOS METODOS CON SUS ANALISIS
                    id_analyte_references = _analyte.id_analyte_references,
                    id_exam_method_references = (_analyte.id_analyte_references != null) == true ? _analyte.AnalyteReference.Exam.id_app_code_method_default : 0,

                    // CAMPOS OBLIGATORIOS
                    id_analyte_group = _analyte.id_analyte_group,
                    id_type_analyte = _analyte.id_type_analyte_alt,
                    name = _analyte.name,
                    code = _analyte.code_alt,
                    name_group = _analyte.AnalyteGroup != null ? _analyte.AnalyteGroup.name : null,

                    id_type_precoded_text = (_analyte.AnalyteReference ?? _analyte).AnalytePrecodedText == null &&
                                                ((_analyte.id_type_analyte_alt != 4 && _analyte.id_type_analyte_alt != 5 && _analyte.id_type_analyte_alt != 7)) ?
                                                    null :
                                                ((_analyte.id_type_analyte_alt != 4 && _analyte.id_type_analyte_alt != 5 && _analyte.id_type_analyte_alt != 7)) ?
                                                    (int?)(_analyte.AnalyteReference ?? _analyte).AnalytePrecodedText.id_type_precoded_text :
                                                (_analyte.AnalyteReference ?? _analyte).AnalyteNumber.AnalyteRange.TypePrecodedText == null ?
                                                    null :
                                                (int?)(_analyte.AnalyteReference ?? _analyte).AnalyteNumber.AnalyteRange.TypePrecodedText.id_type_precoded_text,

                    id_unit = (_analyte.AnalyteReference ?? _analyte).AnalyteNumber == null ? ((_analyte.AnalyteReference ?? _analyte).AnalyteFreeText == null ?
                                ((_analyte.AnalyteReference ?? _analyte).ComplexAnalyteCompute == null ? null : (int?)(_analyte.AnalyteReference ?? _analyte).ComplexAnalyteCompute.id_unit) :
                                (int?)(_analyte.AnalyteReference ?? _analyte).AnalyteFreeText.id_unit) :
                                (int?)(_analyte.AnalyteReference ?? _analyte).AnalyteNumber.id_unit,

                    id_unit_to = (_analyte.AnalyteReference ?? _analyte).AnalyteNumber == null ? null :
                                (int?)(_analyte.AnalyteReference ?? _analyte).AnalyteNumber.id_unit_to,

                    name_type_analyte = (_analyte.AnalyteReference ?? _analyte).TypeAnalyte.name,
                    name_analyte_group = _analyte.AnalyteGroup != null ? _analyte.AnalyteGroup.name : null,
                    name_type_precoded_text = (_analyte.AnalyteReference ?? _analyte).AnalytePrecodedText == null &&
                                                ((_analyte.id_type_analyte_alt != 4 && _analyte.id_type_analyte_alt != 5 && _analyte.id_type_analyte_alt != 7)) ?
                                                    null :
                                                ((_analyte.id_type_analyte_alt != 4 && _analyte.id_type_analyte_alt != 5 && _analyte.id_type_analyte_alt != 7)) ?
                                                    (_analyte.AnalyteReference ?? _analyte).AnalytePrecodedText.TypePrecodedText.name :
                                                (_analyte.AnalyteReference ?? _analyte).AnalyteNumber.AnalyteRange.TypePrecodedText == null ?
                                                    null :
                                                (_analyte.AnalyteReference ?? _analyte).AnalyteNumber.AnalyteRange.TypePrecodedText.name,

                    integers = (_analyte.id_type_analyte_alt == 2 || _analyte.id_type_analyte_alt == 3 || _analyte.id_type_analyte_alt == 4 || _analyte.id_type_analyte_alt == 5 || _analyte.id_type_analyte_alt == 7) ? (int?)(_analyte.AnalyteReference ?? _analyte).AnalyteNumber.integers : null,

                    decimals = (_analyte.id_type_analyte_alt == 2 || _analyte.id_type_analyte_alt == 3 || _analyte.id_type_analyte_alt == 4 || _analyte.id_type_analyte_alt == 5 || _analyte.id_type_analyte_alt == 7) ? (int?)(_analyte.AnalyteReference ?? _analyte).AnalyteNumber.decimals : null,

                    name_unit = (_analyte.AnalyteReference ?? _analyte).AnalyteNumber == null ? ((_analyte.AnalyteReference ?? _analyte).AnalyteFreeText == null ? null : (_analyte.AnalyteReference ?? _analyte).AnalyteFreeText.Unit.unit + " (" + (_analyte.AnalyteReference ?? _analyte).AnalyteFreeText.Unit.abbreviation + ") ") :
                                (_analyte.AnalyteReference ?? _analyte).AnalyteNumber.id_unit == null ? null : (_analyte.AnalyteReference ?? _analyte).AnalyteNumber.Unit.unit + " (" + (_analyte.AnalyteReference ?? _analyte).AnalyteNumber.Unit.abbreviation + ") ",

                    name_unit_to = (_analyte.AnalyteReference ?? _analyte).AnalyteNumber == null ? null : (_analyte.AnalyteReference ?? _analyte).AnalyteNumber.id_unit_to == null ? null :
                                (_analyte.AnalyteReference ?? _analyte).AnalyteNumber.UnitTo.unit + " (" + (_analyte.AnalyteReference ?? _analyte).AnalyteNumber.UnitTo.abbreviation + ") ",

                    compute = (_analyte.AnalyteReference ?? _analyte).AnalyteNumber != null ?
                                ((_analyte.AnalyteReference ?? _analyte).AnalyteNumber.AnalyteCompute != null ?
                                 (_analyte.AnalyteReference ?? _analyte).AnalyteNumber.AnalyteCompute.compute :
                                    ((_analyte.AnalyteReference ?? _analyte).ComplexAnalyteCompute != null ?
                                    (_analyte.AnalyteReference ?? _analyte).ComplexAnalyteCompute.compute : "")) : "",

                    replace = (_analyte.id_type_analyte_alt == 4 || _analyte.id_type_analyte_alt == 5) ? (bool?)(_analyte.AnalyteReference ?? _analyte).AnalyteNumber.AnalyteRange.auto_select : null,

                    required = (bool)_analyte.required,

                    auto_select = (_analyte.id_type_analyte_alt == 4 || _analyte.id_type_analyte_alt == 5) ? (bool?)(_analyte.AnalyteReference ?? _analyte).AnalyteNumber.AnalyteRange.auto_select : null,

                    is_analyte = _analyte.InfoAnalyte != null ? (bool?)_analyte.InfoAnalyte.is_analyte : null,

                    isCaptured = false,

                    id_work_order_exam = id_work_order_exam
                };

                // Sorting by id descending puts the newest saved row first, so FirstOrDefault
                // below picks the latest capture of this analyte for this work-order exam.
                List<WorkOrderExamAnalyte> list_exam_analyte_capture = _list_exam_analyte_capture_global.OrderByDescending(x => x.id_work_order_exam_analyte)
                                                                                           .Where(x => x.id_analyte == _analyte.id_analyte && x.WorkOrderExamResult.id_work_order_exam == id_work_order_exam).ToList();

                // VERIFICAR SI EXISTAN CAPTURAS GUARDADAS
                if (list_exam_analyte_capture.Count > 0)
                {
                    // Only the newest row becomes the current capture. The method comes from
                    // id_app_code_or_method_exam when the row has its own method. Otherwise it
                    // comes from the result row: the app-code method for a simple exam, the exam
                    // method for any other. Type 14 marks the capture as a file.
                    ExamAnalyteCapture _exam_analyte_capture = list_exam_analyte_capture.Select(x => new ExamAnalyteCapture()
                    {
                        id_user = x.id_user,
                        id_precoded_text = x.id_precoded_text,
                        number = x.number,
                        text = x.text,
                        id_exam_method = (int)(x.id_method != null ? x.id_app_code_or_method_exam :
                                        (x.WorkOrderExamResult.Exam.is_simple == true ? x.WorkOrderExamResult.id_app_code_method : x.WorkOrderExamResult.id_exam_method)),
                        is_interface = x.is_interface,
                        comments = (x.comments == null ? "" : x.comments),
                        is_file = _analyte.id_type_analyte_alt == 14 ? true : false,
                        print_chart = x.print_chart,
                    }).FirstOrDefault();

                    if (_exam_analyte_capture != null)
                    {
                        // TRAER DOCUMENTO ANEXADO EN BASE 64
                        if (_analyte.id_type_analyte_alt == 14)
                        {
                            // GetFullPath resolves the storage root against the process's current
                            // directory, so the same relative folder must exist there.
                            string documents_root = System.IO.Path.GetFullPath(System.IO.Path.Combine("Storage", "ExternalDocuments"));
                            // For file analytes the capture's text holds the document's name,
                            // taken relative to the storage root.
                            string document_path = System.IO.Path.GetFullPath(System.IO.Path.Combine(documents_root, _exam_analyte_capture.text));
                            // The check requires the resolved path to begin with the root plus a
                            // separator. A text such as "../x" resolves outside the folder and is
                            // skipped, so file_base64 stays unset.
                            if (document_path.StartsWith(documents_root + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal))
                            {
                                // The whole file is loaded into memory. File.ReadAllBytes throws
                                // if the file no longer exists, which stops building the whole
                                // list.
                                byte[] fileBytes = System.IO.File.ReadAllBytes(document_path);
                                _exam_analyte_capture.file_base64 = Convert.ToBase64String(fileBytes);
                            }
                        }

                        // FORMATO A RESULTADOS NUMERICOS
                        if (_exam_analyte_capture.number != null || (_exam_analyte_capture.number == null && (_exam_analyte_capture.text != null || _exam_analyte_capture.id_precoded_text != null)))
                        {
                            // Only numeric results are reformatted. Text and precoded results pass
                            // through unchanged.
                            if (_exam_analyte_capture.number != null)
                            {
                                // Missing integers or decimals count as 0, and the number reaches
                                // the helper as a string. For example, 12.34 with integers 2 and
                                // decimals 1 is passed as (2, 1, "12.34").
                                string number_results_formatted = ExamService.format_result_analyte_number(_analyte_capture.integers == null ? 0 : (int)_analyte_capture.integers,
                                                                        _analyte_capture.decimals == null ? 0 : (int)_analyte_capture.decimals, Convert.ToString(_exam_analyte_capture.number));
                                // Parsing the formatted string back stores the formatted value in
                                // number. Both Convert.ToString and float.Parse follow the current
                                // culture.
                                _exam_analyte_capture.number = float.Parse(number_results_formatted);
                            }

                            // A row counts as captured only when it carries a number, a text or a
                            // precoded text. An empty row leaves isCaptured false and capture
                            // unset.
                            _analyte_capture.isCaptured = true;
                            // Once a result exists, the analyte is shown as required whatever the
                            // analyte's own required setting says.
                            _analyte_capture.required = true;
                            _analyte_capture.capture = _exam_analyte_capture;
                        }

                        // METODO DE CAPTURA DEL EXAMEN SELECCIONADO POR DEFAULT
                        if (get_precoded_text_select == true)
                        {
                            // For a simple exam the default method is the one on the newest
                            // capture. For any other exam it is read from the first result row of
                            // this work-order exam.
                            if (is_simple == true)
                                _exam_capture.method_selected = _exam_analyte_capture.id_exam_method;
                            else
                            {
                                // The first matching entry in the result list decides, so several
                                // result rows for one work-order exam leave the choice to the
                                // list's order.
                                var _work_order_exam_result = _work_order_exam_result_aux_global.Where(x => x.id_work_order_exam == id_work_order_exam).FirstOrDefault();
                                _exam_capture.method_selected = _work_order_exam_result.id_exam_method;
                            }
                        }
                    }

                    // Cleared first so the analyte carries no validator unless the newest row has
                    // a validation date.
                    _analyte_capture.userValidate = null;
                    // Validation details are read from the newest row only. Dates use a 12-hour
                    // clock with AM/PM. The result shown prefers the precoded-text id, then the
                    // number, then the text.
                    var _validate_aux = list_exam_analyte_capture.Select(x => new UserCapture
                    {
                        id_work_order_exam_analyte = x.id_work_order_exam_analyte,
                        username = x.UserValidation != null ? x.UserValidation.username : "",
                        full_name = x.UserValidation != null ? x.UserValidation.name + " " + x.UserValidation.paternal_surname + " " + x.UserValidation.maternal_surname : "",
                        date_capture = x.date_validation != null ? x.date_validation.Value.ToString("dd/MM/yyyy hh:mm tt") : null,
                        result_capture = x.id_precoded_text != null ? x.id_precoded_text.ToString() :
                            x.number != null ? x.number.ToString() : x.text,
                    }).FirstOrDefault();

                    // A validation recorded only on an older row is not shown, because just the
                    // newest row is checked here.
                    if (_validate_aux.date_capture != null)
                    {
                        _analyte_capture.userValidate = _validate_aux;
                    }

                    // The history lists every saved row, newest first, each with its creation time
                    // and the user who captured it. Missing users appear as empty names.
                    _analyte_capture.usersCapture = list_exam_analyte_capture.Select(x => new UserCapture
                    {
                        id_work_order_exam_analyte = x.id_work_order_exam_analyte,
                        username = x.User != null ? x.User.username : "",
                        full_name = x.User != null ? x.User.name + " " + x.User.paternal_surname + " " + x.User.maternal_surname : "",
                        date_capture = x.created_at.ToString("dd/MM/yyyy hh:mm tt"),
                        result_capture = x.id_precoded_text != null ? x.id_precoded_text.ToString() :
                            x.number != null ? x.number.ToString() : x.text,
                    }).ToList();
                }

                // CARGAR METODOS DE CAPTURA
                if (_analyte.id_analyte_references != null)
                {
                    // CARGAR METODOS DE CAPTURA - SIMPLE (METODOS LOCALES)
                    // --------- CATALAGO DE APP CODES ---------
                    List<MethodExam> _list_local_methods_app = new List<MethodExam>();
                    // Referenced analytes get the capture methods of the exam they point to. A
                    // simple reference exam collects methods through its app codes; any other uses
                    // the exam's own method list.
                    if (_analyte.AnalyteReference.Exam.is_simple == true)
                    {
                        // App codes are matched on the reference analyte's id_info_analyte. The
                        // loop adds the methods for each match in turn, so an app code listed
                        // twice adds its methods twice.
                        foreach (int _app_code in (from r in _list_app_codes_global.Where(x => x.id_info_analyte == _analyte.AnalyteReference.id_info_analyte) select r.id_app_code).ToList())
                        {
                            // Methods accumulate in _list_local_methods_app, so the methods of
                            // several app codes end up in one list.
                            _list_local_methods_app.AddRange(_list_local_methods_app_global.Where(x => x.id_app_code == _app_code));
                        }
                    }
                    else
                    {
                        // --------- CATALAGO DE EXAMENES ---------
                        _list_local_methods_app = _list_local_exam_methods_global.Where(x => x.id_exam == _analyte.AnalyteReference.Exam.id_exam).ToList();
                    }

                    // The referenced exam's abbreviation is set only for analytes that have a
                    // reference. All other analytes leave it unset.
                    _analyte_capture.abbreviation_exam_reference = _analyte.AnalyteReference.Exam.abbreviation;

                    // Analytes without a reference keep whatever local_methods AnalyteCapture
                    // starts with.
                    _analyte_capture.local_methods = _list_local_methods_app;
                }

                // Cleared after every analyte, with or without a capture, so only the first
                // analyte in position order can set the default method.
                get_precoded_text_select = false;
                // Every analyte of the exam is added, captured or not, in position order.
                list_analyte_capture.Add(_analyte_capture);
            }

            // The list holds exactly one entry per analyte of id_exam.
            return list_analyte_capture;
        }
    }
}
