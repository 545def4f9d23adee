using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures.Micro;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {

        public async Task<MedicalResultsView> get_MedicalResults(string nim, string password)
        {
            // Obtiene la lista de IDs de estatus de resultado desde la configuración
            List<string> arrayStatus = _config["Release_status:ids_release_status"].Split(',').ToList();

            // Busca la orden de trabajo correspondiente al NIM y contraseña, incluyendo detalles de paciente, sucursal, género y empresa
            WorkOrder work_order = await _context.WorkOrder
                .Include(x => x.branch) // Incluye la relación con la sucursal
                .Include(x => x.patient).ThenInclude(x => x.Gender) // Incluye el paciente y su género
                .Include(x => x.company) // Incluye la empresa
                .Where(x => x.nim == nim && x.password == password) // Filtra por NIM y contraseña
                .FirstOrDefaultAsync(); // Obtiene la primera coincidencia o null si no existe

            if (work_order == null) throw new KernelNotFoundException(); // Lanza excepción si no se encuentra la orden

            // Inicializa diccionario para almacenar exámenes por ID de perfil y lista de exámenes
            Dictionary<int, ExamCapturePrint> pairs = new Dictionary<int, ExamCapturePrint>();
            List<ExamCapturePrint> lista_examenes = new List<ExamCapturePrint>();

            bool status = false; // Indicador de estatus general

            // Obtiene todos los exámenes de la orden, incluyendo detalles relacionados
            List<WorkOrderExam> workOrderExams = await _context.WorkOrderExam
                .Include(x => x.examMethod)
                .Include(x => x.exam)
                .ThenInclude(x => x.Section)
                .Include(x => x.workOrderProfile)
                .ThenInclude(x => x.profile)
                .Where(x => x.id_work_order == work_order.id_work_order && x.is_canceled == false)
                .ToListAsync();

            // Recorre cada examen de la orden
            foreach (var item_examen in workOrderExams)
            {
                // Recorre cada estatus disponible para verificar si coincide con el estatus del examen
                foreach (var item in arrayStatus)
                {
                    // Si el estatus coincide, marca la variable status como true
                    if (item == item_examen.id_estatus_exam.ToString())
                    {
                        status = true;

                        // Crea objeto para capturar datos del examen a imprimir
                        ExamCapturePrint list_histories = new ExamCapturePrint();
                        List<ListGlobalReferenceValue> ListGlobalReferenceValues = new List<ListGlobalReferenceValue>();

                        // Busca resultado del examen, validando que tenga fecha de liberación y pertenezca al examen
                        WorkOrderExamResult? work_order_exam_result = await _context.WorkOrderExamResult.Where(x => x.id_work_order_exam == item_examen.id_work_order_exam && x.id_exam == item_examen.id_exam && x.release_date != null).Where(x => x.id_user != null).FirstOrDefaultAsync(); // Solo si tiene autorización de usuario

                        // Si existe resultado autorizado para el examen
                        if (work_order_exam_result != null)
                        {
                            // Verifica si el examen pertenece a un perfil dentro de la orden
                            if (item_examen.id_work_order_profile != null)
                            {
                                // Obtiene la configuración del examen dentro del perfil
                                ProfileExam? profileExam = await _context.ProfileExams
                                    .Where(x => x.id_profile == item_examen.workOrderProfile.id_profile && x.id_exam == item_examen.id_exam)
                                    .FirstOrDefaultAsync();

                                // Si ya existen exámenes agrupados por perfil
                                if (pairs.Count > 0)
                                {
                                    // Si el perfil ya está registrado en el diccionario
                                    if (pairs.ContainsKey((int)item_examen.id_work_order_profile))
                                    {
                                        // Obtiene la captura de examen para ese perfil
                                        ExamCapturePrint? examenes_pairs = pairs[(int)item_examen.id_work_order_profile];
                                        var individualExam = examenes_pairs.individualExams;

                                        // Crea objeto para el examen individual dentro del perfil
                                        IndividualExam newIndividual = new IndividualExam();
                                        newIndividual.id_exam = item_examen.id_exam;
                                        newIndividual.name = item_examen.exam.name;
                                        newIndividual.method = item_examen.examMethod == null ? "" : item_examen.examMethod.name;
                                        newIndividual.is_simple = item_examen.exam.is_simple;
                                        newIndividual.enable_config_analyte = item_examen.exam.enable_analyte_configuration;
                                        newIndividual.is_imagenology = item_examen.exam.Section.is_imagenology;
                                        newIndividual.position_print = profileExam != null ? profileExam.position_print : 1;

                                        // Obtiene los análisis del examen
                                        List<AnalytePrint> analytes_ = new List<AnalytePrint>();
                                        // Obtiene lista de análisis del examen
                                        analytes_ = await GetAnalytePrint(work_order_exam_result.id_work_order_exam_result, item_examen.id_exam, item_examen.curves != null ? true : false, false, work_order.patient.birthday, work_order.patient.id_gender.GetValueOrDefault(), work_order.id_patient ?? 0);

                                        // Obtiene el primer método del análisis
                                        var method = analytes_.Where(x => x.id_analyte_references == null && x.print_pdf_analyte).GroupBy(x => x.method).FirstOrDefault();
                                        newIndividual.method = method != null ? method.Key : newIndividual.method;
                                        newIndividual.analytes = analytes_;

                                        // Si el resultado contiene antibiograma
                                        if (work_order_exam_result.antibiogram != null && work_order_exam_result.antibiogram != "")
                                        {
                                            List<ListMicAntibiogram> antibiograms = JsonConvert.DeserializeObject<List<ListMicAntibiogram>>(work_order_exam_result.antibiogram)?.Where(x => x.id_work_order_exam == work_order_exam_result.id_work_order_exam).ToList();

                                            if (antibiograms != null && antibiograms.Count > 0)
                                            {
                                                // Asigna nombres a bacterium y antibiótico
                                                foreach (var antibiogram in antibiograms)
                                                {
                                                    var bac = await _context.Bacteriums.Where(x => x.id_mic_bacterium == antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                                                    var anti = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                                                    antibiogram.name_mic_bacterium = bac != null ? bac.bacterium : "";
                                                    antibiogram.name_mic_antibiogram = anti != null ? anti.antibiogram : "";
                                                }
                                            }

                                            newIndividual.ListMicAntibiograms = antibiograms;
                                        }

                                        // Obtiene valores globales de referencia para el examen
                                        List<ListGlobalReferenceValue> ListGlobalReferenceValue = await GetGlobalReferenceValue((int)item_examen.id_exam);
                                        newIndividual.ListGlobalReferenceValues = ListGlobalReferenceValue;

                                        // Obtiene bacterias aisladas del examen
                                        List<ListIsolatedMicroorganism> ListMicBacte = new List<ListIsolatedMicroorganism>();
                                        ListMicBacte = await LoadDataPrintMicro(work_order_exam_result.id_work_order_exam_result);
                                        newIndividual.ListIsolatedMicroorganims = ListMicBacte.Count == 0 ? null : ListMicBacte;

                                        individualExam.Add(newIndividual);
                                        examenes_pairs.individualExams = individualExam;
                                    }
                                    else
                                    {
                                        // Crea un nuevo registro de perfil si no existe el id_work_order_profile
                                        list_histories.id_profile = item_examen.workOrderProfile.id_profile;
                                        list_histories.name = item_examen.workOrderProfile.profile.name;
                                        list_histories.method = "";
                                        list_histories.research = "ACREDITADO";
                                        list_histories.isProfile = true;
                                        list_histories.is_simple = false;
                                        list_histories.enable_config_analyte = false;
                                        list_histories.is_imagenology = false;

                                        // Crea objeto de examen individual dentro del perfil
                                        IndividualExam newIndividual = new IndividualExam();
                                        newIndividual.id_exam = item_examen.id_exam;
                                        newIndividual.name = item_examen.exam.name;
                                        newIndividual.method = item_examen.examMethod == null ? "" : item_examen.examMethod.name;
                                        newIndividual.is_simple = item_examen.exam.is_simple;
                                        newIndividual.enable_config_analyte = item_examen.exam.enable_analyte_configuration;
                                        newIndividual.is_imagenology = item_examen.exam.Section.is_imagenology;
                                        newIndividual.position_print = profileExam != null ? profileExam.position_print : 1;

                                        // Obtiene los análisis del examen
                                        List<AnalytePrint> analytes_ = new List<AnalytePrint>();
                                        // Obtiene lista de análisis del examen
                                        analytes_ = await GetAnalytePrint(work_order_exam_result.id_work_order_exam_result, item_examen.id_exam, item_examen.curves != null ? true : false, false, work_order.patient.birthday, work_order.patient.id_gender.GetValueOrDefault(), work_order.id_patient ?? 0);

                                        // Obtiene el primer método del análisis
                                        var method = analytes_.Where(x => x.id_analyte_references == null && x.print_pdf_analyte).GroupBy(x => x.method).FirstOrDefault();
                                        newIndividual.method = method != null ? method.Key : newIndividual.method;
                                        newIndividual.analytes = analytes_;

                                        // Procesa antibiograma si existe
                                        if (work_order_exam_result.antibiogram != null && work_order_exam_result.antibiogram != "")
                                        {
                                            List<ListMicAntibiogram> antibiograms = JsonConvert.DeserializeObject<List<ListMicAntibiogram>>(work_order_exam_result.antibiogram)?.Where(x => x.id_work_order_exam == work_order_exam_result.id_work_order_exam).ToList();

                                            if (antibiograms != null && antibiograms.Count > 0)
                                            {
                                                foreach (var antibiogram in antibiograms)
                                                {
                                                    var bac = await _context.Bacteriums.Where(x => x.id_mic_bacterium == antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                                                    var anti = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                                                    antibiogram.name_mic_bacterium = bac != null ? bac.bacterium : "";
                                                    antibiogram.name_mic_antibiogram = anti != null ? anti.antibiogram : "";
                                                }
                                            }

                                            newIndividual.ListMicAntibiograms = antibiograms;
                                        }

                                        // Obtiene valores globales de referencia para el examen
                                        List<ListGlobalReferenceValue> ListGlobalReferenceValue = await GetGlobalReferenceValue((int)item_examen.id_exam);
                                        newIndividual.ListGlobalReferenceValues = ListGlobalReferenceValue;

                                        // Obtiene bacterias aisladas del examen
                                        List<ListIsolatedMicroorganism> ListMicBacte = new List<ListIsolatedMicroorganism>();
                                        ListMicBacte = await LoadDataPrintMicro(work_order_exam_result.id_work_order_exam_result);
                                        newIndividual.ListIsolatedMicroorganims = ListMicBacte.Count == 0 ? null : ListMicBacte;

                                        // Agrega registro al diccionario y lista final
                                        List<IndividualExam> individualExam = new List<IndividualExam>();
                                        individualExam.Add(newIndividual);
                                        list_histories.individualExams = individualExam;
                                        pairs.Add((int)item_examen.id_work_order_profile, list_histories);
                                    }
                                }
                                else
                                {
                                    // Crea un nuevo registro de perfil si no existe el id_work_order_profile
                                    list_histories.id_profile = item_examen.workOrderProfile.id_profile;
                                    list_histories.name = item_examen.workOrderProfile.profile.name;
                                    list_histories.method = "";
                                    list_histories.research = "ACREDITADO";
                                    list_histories.isProfile = true;
                                    list_histories.is_simple = false;
                                    list_histories.enable_config_analyte = false;
                                    list_histories.is_imagenology = false;

                                    // Crea objeto de examen individual dentro del perfil
                                    IndividualExam newIndividual = new IndividualExam();
                                    newIndividual.id_exam = item_examen.id_exam;
                                    newIndividual.name = item_examen.exam.name;
                                    newIndividual.method = item_examen.examMethod == null ? "" : item_examen.examMethod.name;
                                    newIndividual.is_simple = item_examen.exam.is_simple;
                                    newIndividual.enable_config_analyte = item_examen.exam.enable_analyte_configuration;
                                    newIndividual.is_imagenology = item_examen.exam.Section.is_imagenology;
                                    newIndividual.position_print = profileExam != null ? profileExam.position_print : 1;

                                    // Obtiene los análisis del examen
                                    List<AnalytePrint> analytes_ = new List<AnalytePrint>();
                                    // Obtiene lista de análisis del examen
                                    analytes_ = await GetAnalytePrint(work_order_exam_result.id_work_order_exam_result, item_examen.id_exam, item_examen.curves != null ? true : false, false, work_order.patient.birthday, work_order.patient.id_gender.GetValueOrDefault(), (int)work_order.id_patient);

                                    // Obtiene el primer método del análisis
                                    var method = analytes_.Where(x => x.id_analyte_references == null && x.print_pdf_analyte).GroupBy(x => x.method).FirstOrDefault();
                                    newIndividual.method = method != null ? method.Key : newIndividual.method;
                                    newIndividual.analytes = analytes_;

                                    // Procesa antibiograma si existe
                                    if (work_order_exam_result.antibiogram != null && work_order_exam_result.antibiogram != "")
                                    {
                                        List<ListMicAntibiogram> antibiograms = JsonConvert.DeserializeObject<List<ListMicAntibiogram>>(work_order_exam_result.antibiogram)?.Where(x => x.id_work_order_exam == work_order_exam_result.id_work_order_exam).ToList();

                                        if (antibiograms != null && antibiograms.Count > 0)
                                        {
                                            foreach (var antibiogram in antibiograms)
                                            {
                                                var bac = await _context.Bacteriums.Where(x => x.id_mic_bacterium == antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                                                var anti = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                                                antibiogram.name_mic_bacterium = bac != null ? bac.bacterium : "";
                                                antibiogram.name_mic_antibiogram = anti != null ? anti.antibiogram : "";
                                            }
                                        }

                                        newIndividual.ListMicAntibiograms = antibiograms;
                                    }

                                    // Obtiene valores globales de referencia y asigna los microorganismos aislados
                                    List<ListGlobalReferenceValue> ListGlobalReferenceValue = await GetGlobalReferenceValue((int)item_examen.id_exam);
                                    newIndividual.ListGlobalReferenceValues = ListGlobalReferenceValue;
                                    List<ListIsolatedMicroorganism> ListMicBacte = new List<ListIsolatedMicroorganism>();
                                    ListMicBacte = await LoadDataPrintMicro(work_order_exam_result.id_work_order_exam_result);
                                    newIndividual.ListIsolatedMicroorganims = ListMicBacte.Count == 0 ? null : ListMicBacte;

                                    // Agrega registro al diccionario y lista final
                                    List<IndividualExam> individualExam = new List<IndividualExam>();
                                    individualExam.Add(newIndividual);
                                    list_histories.individualExams = individualExam;
                                    pairs.Add((int)item_examen.id_work_order_profile, list_histories);
                                }
                            }
                            else
                            {
                                // Si examen no es perfil, completa detalles del examen individual
                                list_histories.id_profile = null;
                                list_histories.name = item_examen.exam.name;
                                list_histories.method = item_examen.examMethod == null ? "" : item_examen.examMethod.name;
                                list_histories.research = "ACREDITADO";
                                list_histories.isProfile = false;
                                list_histories.is_simple = item_examen.exam.is_simple;
                                list_histories.is_imagenology = item_examen.exam.Section.is_imagenology;
                                list_histories.enable_config_analyte = item_examen.exam.enable_analyte_configuration;
                                list_histories.individualExams = null;

                                // Si el examen no tiene configuración de análisis y es de imagenología
                                if (!item_examen.exam.enable_analyte_configuration && item_examen.exam.Section.is_imagenology)
                                {
                                    // Procesa imagenología
                                    ExamImagenology examImagenology = new ExamImagenology();
                                    examImagenology = await CreateResultImagenology(work_order_exam_result.id_work_order_exam_result);
                                    list_histories.examImagenology = examImagenology;
                                    list_histories.listAnalytes = null;
                                }
                                else
                                {
                                    // Procesa análisis estándar
                                    List<AnalytePrint> listAnalytePrints = new List<AnalytePrint>();

                                    // Obtiene lista de análisis del examen
                                    listAnalytePrints = await GetAnalytePrint(work_order_exam_result.id_work_order_exam_result, item_examen.id_exam, item_examen.curves != null ? true : false, false, work_order.patient.birthday, work_order.patient.id_gender.GetValueOrDefault(), work_order.id_patient ?? 0);

                                    // Obtiene el primer método del análisis
                                    var method = listAnalytePrints.Where(x => x.id_analyte_references == null && x.print_pdf_analyte).GroupBy(x => x.method).FirstOrDefault();
                                    list_histories.method = method != null ? method.Key : list_histories.method;
                                    list_histories.listAnalytes = listAnalytePrints;
                                }

                                // Procesa antibiograma si existe
                                if (work_order_exam_result.antibiogram != null && work_order_exam_result.antibiogram != "")
                                {
                                    List<ListMicAntibiogram> antibiograms = JsonConvert.DeserializeObject<List<ListMicAntibiogram>>(work_order_exam_result.antibiogram)?.Where(x => x.id_work_order_exam == work_order_exam_result.id_work_order_exam).ToList();

                                    if (antibiograms != null && antibiograms.Count > 0)
                                    {
                                        foreach (var antibiogram in antibiograms)
                                        {
                                            var bac = await _context.Bacteriums.Where(x => x.id_mic_bacterium == antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                                            var anti = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                                            antibiogram.name_mic_bacterium = bac != null ? bac.bacterium : "";
                                            antibiogram.name_mic_antibiogram = anti != null ? anti.antibiogram : "";
                                        }
                                    }

                                    list_histories.ListMicAntibiograms = antibiograms;
                                }

                                // Obtiene valores globales de referencia y asigna los microorganismos aislados
                                List<ListIsolatedMicroorganism> ListMicBacte = new List<ListIsolatedMicroorganism>();
                                ListMicBacte = await LoadDataPrintMicro(work_order_exam_result.id_work_order_exam_result);
                                list_histories.ListIsolatedMicroorganims = ListMicBacte.Count == 0 ? null : ListMicBacte;
                                List<ListGlobalReferenceValue> ListGlobalReferenceValue = await GetGlobalReferenceValue((int)item_examen.id_exam);
                                ListGlobalReferenceValues.AddRange(ListGlobalReferenceValue);
                                list_histories.ListGlobalReferenceValues = ListGlobalReferenceValues;

                                // Agrega registro a la lista final
                                lista_examenes.Add(list_histories);
                            }

                        }
                    }
                }
            }

            // Construye objeto de respuesta con información de orden, diccionario y lista de exámenes
            MedicalResultsView medicalResults = new MedicalResultsView()
            {
                WorkOrderPrintResultCaptureView = new WorkOrderPrintResultCaptureView()
                {
                    id_patient = work_order.patient.id_patient,
                    age = get_age(work_order.patient.birthday) / 365,
                    birthday = work_order.patient.birthday.ToString("d"),
                    code = work_order.nim,
                    nim = work_order.nim,
                    date_creation = work_order.created_at.ToString("dd/MM/yyyy hh:mm tt"),
                    date_release = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
                    gender = work_order.patient.Gender.name,
                    name_doctor = "A QUIEN CORRESPONDA",
                    name_patient = work_order.patient.name + " " + work_order.patient.paternal_surname + " " + work_order.patient.maternal_surname,
                    password = work_order.password,
                    phone = work_order.patient.phone,
                    memberShip = work_order.patient.membership,
                    id_estatus_order = work_order.id_estatus_order,
                    arrayStatus = arrayStatus,
                    status = status
                },
                lista = pairs,
                lista_examenes = lista_examenes
            };
            List<HistoryMedicalResult> histories = new List<HistoryMedicalResult>();

            // Obtiene las ultimas ordenes de trabajo del paciente
            List<WorkOrder> list_previos = await _context.WorkOrder
                .OrderByDescending(x => x.created_at)
                .Where(x => x.id_patient == work_order.id_patient && x.id_work_order != work_order.id_work_order)
                .Take(10)
                .ToListAsync(); // Obtiene el historial anterior del paciente
            // Recorre las ordenes de trabajo del paciente del mas reciente a mas antigua
            foreach (var item in list_previos)
            {
                // Crea objeto de capturas del examen a imprimir
                HistoryMedicalResult list_histories = new HistoryMedicalResult();
                list_histories.date = item.created_at.ToString("dd/MM/yyyy hh:mm tt");
                list_histories.nim = item.nim;

                // Obtiene las examenes del work order numero
                List<WorkOrderExam> workOrderExams_ = await _context.WorkOrderExam.Include(x => x.examMethod)
                    .Include(x => x.exam)
                    .ThenInclude(x => x.Section)
                    .Include(x => x.workOrderProfile)
                    .ThenInclude(x => x.profile)
                    .Where(x => x.id_work_order == item.id_work_order && x.is_canceled == false)
                    .ToListAsync();

                Dictionary<int, ExamCapturePrint> pairs_ = new Dictionary<int, ExamCapturePrint>();
                List<ExamCapturePrint> lista_examenes_ = new List<ExamCapturePrint>();

                // Recorre a cada examen
                foreach (var item_examen in workOrderExams_)
                {
                    // Crea el objeto de examen para las capturas de resultados a imprimir
                    ExamCapturePrint list_histories2 = new ExamCapturePrint();
                    List<ListGlobalReferenceValue> ListGlobalReferenceValues = new List<ListGlobalReferenceValue>();

                    // Obtiene el resultado autorizado del examen
                    var work_order_exam_result = await _context.WorkOrderExamResult.Where(x => x.id_work_order_exam == item_examen.id_work_order_exam && x.id_exam == item_examen.id_exam && x.release_date != null).Where(x => x.id_user != null).FirstOrDefaultAsync(); // solo si tiene autorizacion

                    // Si existe resultado autorizado del examen
                    if (work_order_exam_result != null)
                    {
                        // Verifica si el examen esta relacionado a un perfil o paquete
                        if (item_examen.id_work_order_profile != null)
                        {
                            // Obtiene la configuracion de la posicion en impresion del examen
                            ProfileExam? profileExam = await _context.ProfileExams.Where(x => x.id_profile == item_examen.workOrderProfile.id_profile && x.id_exam == item_examen.id_exam).FirstOrDefaultAsync();

                            // Verifica si la lista de examenes creada a imprimir resultados no esta vacia
                            if (pairs_.Count > 0)
                            {
                                // Verifica si el objeto de impresion de resultados tiene el perfil o paquete del examen registrado
                                if (pairs_.ContainsKey((int)item_examen.id_work_order_profile))
                                {
                                    // Obtiene el objeto de impresion de resultados del perfil o paquete
                                    ExamCapturePrint examenes_pairs = pairs_[(int)item_examen.id_work_order_profile];

                                    // Obtiene la lista de examenes individuales del paquete
                                    var individualExam = examenes_pairs.individualExams;

                                    // Crea el examen
                                    IndividualExam newIndividual = new IndividualExam();
                                    newIndividual.id_exam = item_examen.id_exam;
                                    newIndividual.name = item_examen.exam.name;
                                    newIndividual.method = item_examen.examMethod == null ? "" : item_examen.examMethod.name;
                                    newIndividual.is_simple = item_examen.exam.is_simple;
                                    newIndividual.enable_config_analyte = item_examen.exam.enable_analyte_configuration;
                                    newIndividual.is_imagenology = item_examen.exam.Section.is_imagenology;
                                    newIndividual.position_print = profileExam != null ? profileExam.position_print : 1;

                                    //Crear lista de analisis para examen con metodo simple
                                    List<AnalytePrint> analytes_ = new List<AnalytePrint>();

                                    // Crea lista de analisis para examen con metodo simple
                                    analytes_ = await GetAnalytePrint(work_order_exam_result.id_work_order_exam_result, item_examen.id_exam, item_examen.curves != null ? true : false, false, work_order.patient.birthday, work_order.patient.id_gender.GetValueOrDefault(), (int)work_order.id_patient);

                                    //Obtener primer metodo del analisis
                                    var method = analytes_.Where(x => x.id_analyte_references == null && x.print_pdf_analyte).GroupBy(x => x.method).FirstOrDefault();
                                    newIndividual.method = method != null ? method.Key : newIndividual.method;

                                    //Agregar a lista de examen
                                    newIndividual.analytes = analytes_;

                                    //Verificar que el examen tenga resultado de antibiograma
                                    if (work_order_exam_result.antibiogram != null && work_order_exam_result.antibiogram != "")
                                    {
                                        //Agregar lista de resultado de examen con antibiograma existente
                                        List<ListMicAntibiogram> antibiograms = JsonConvert.DeserializeObject<List<ListMicAntibiogram>>(work_order_exam_result.antibiogram)?.Where(x => x.id_work_order_exam == work_order_exam_result.id_work_order_exam).ToList();

                                        if (antibiograms != null && antibiograms.Count > 0)
                                        {
                                            //Obtiene los nombres del bacterium y antibiograma
                                            foreach (var antibiogram in antibiograms)
                                            {
                                                var bac = await _context.Bacteriums.Where(x => x.id_mic_bacterium == antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                                                var anti = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                                                antibiogram.name_mic_bacterium = bac != null ? bac.bacterium : "";
                                                antibiogram.name_mic_antibiogram = anti != null ? anti.antibiogram : "";
                                            }
                                        }

                                        newIndividual.ListMicAntibiograms = antibiograms;
                                    }

                                    //Obtener lista de valores de referencia globales para el examen
                                    List<ListGlobalReferenceValue> ListGlobalReferenceValue = await GetGlobalReferenceValue((int)item_examen.id_exam);
                                    newIndividual.ListGlobalReferenceValues = ListGlobalReferenceValue;

                                    // Obtiene lista de bacterias aisladas
                                    List<ListIsolatedMicroorganism> ListMicBacte = new List<ListIsolatedMicroorganism>();
                                    ListMicBacte = await LoadDataPrintMicro(work_order_exam_result.id_work_order_exam_result);

                                    // Verifica si el examen tiene datos de bacterias aisladas
                                    newIndividual.ListIsolatedMicroorganims = ListMicBacte.Count == 0 ? null : ListMicBacte;

                                    // Agrega examen a lista de examens individual del paquete
                                    individualExam.Add(newIndividual);
                                    examenes_pairs.individualExams = individualExam;
                                }
                                else
                                {
                                    // Omite el examen si el perfil no existe
                                    if (item_examen.workOrderProfile.profile == null) continue;

                                    //Crear el perfil de resultado del examen a imprimir
                                    list_histories2.id_profile = item_examen.workOrderProfile.id_profile;
                                    list_histories2.name = item_examen.workOrderProfile.profile.name;
                                    list_histories2.method = "";
                                    list_histories2.research = "ACREDITADO";
                                    list_histories2.isProfile = true;
                                    list_histories2.is_simple = false;
                                    list_histories2.enable_config_analyte = false;
                                    list_histories2.is_imagenology = false;

                                    //Crear el examen que contiene el perfil de resultado
                                    IndividualExam newIndividual = new IndividualExam();
                                    newIndividual.id_exam = item_examen.id_exam;
                                    newIndividual.name = item_examen.exam.name;
                                    newIndividual.method = item_examen.examMethod == null ? "" : item_examen.examMethod.name;
                                    newIndividual.is_simple = item_examen.exam.is_simple;
                                    newIndividual.enable_config_analyte = item_examen.exam.enable_analyte_configuration;
                                    newIndividual.is_imagenology = item_examen.exam.Section.is_imagenology;
                                    newIndividual.position_print = profileExam != null ? profileExam.position_print : 1;

                                    //Crear lista de analisis para examen con metodo simple
                                    List<AnalytePrint> analytes_ = new List<AnalytePrint>();

                                    // Crea lista de analisis para examen con metodo simple
                                    analytes_ = await GetAnalytePrint(work_order_exam_result.id_work_order_exam_result, item_examen.id_exam, item_examen.curves != null ? true : false, false, work_order.patient.birthday, work_order.patient.id_gender.GetValueOrDefault(), (int)work_order.id_patient);

                                    // Obtiene el metodo del analisis del examen
                                    var method = analytes_.Where(x => x.id_analyte_references == null && x.print_pdf_analyte).GroupBy(x => x.method).FirstOrDefault();
                                    newIndividual.method = method != null ? method.Key : newIndividual.method;

                                    //Agregar a lista de examen
                                    newIndividual.analytes = analytes_;

                                    //Verificar que el examen tenga resultado de antibiograma
                                    if (work_order_exam_result.antibiogram != null && work_order_exam_result.antibiogram != "")
                                    {
                                        //Agregar lista de resultado de examen con antibiograma existente
                                        List<ListMicAntibiogram> antibiograms = JsonConvert.DeserializeObject<List<ListMicAntibiogram>>(work_order_exam_result.antibiogram)?.Where(x => x.id_work_order_exam == work_order_exam_result.id_work_order_exam).ToList();

                                        if (antibiograms != null && antibiograms.Count > 0)
                                        {
                                            //Obtiene los nombres del bacterium y antibiograma
                                            foreach (var antibiogram in antibiograms)
                                            {
                                                var bac = await _context.Bacteriums.Where(x => x.id_mic_bacterium == antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                                                var anti = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                                                antibiogram.name_mic_bacterium = bac != null ? bac.bacterium : "";
                                                antibiogram.name_mic_antibiogram = anti != null ? anti.antibiogram : "";
                                            }
                                        }

                                        newIndividual.ListMicAntibiograms = antibiograms;
                                    }

                                    //Obtener lista de valores de referencia globales para el examen
                                    List<ListGlobalReferenceValue> ListGlobalReferenceValue = await GetGlobalReferenceValue((int)item_examen.id_exam);
                                    newIndividual.ListGlobalReferenceValues = ListGlobalReferenceValue;

                                    // Obtiene lista de bacterias aisladas
                                    List<ListIsolatedMicroorganism> ListMicBacte = new List<ListIsolatedMicroorganism>();
                                    ListMicBacte = await LoadDataPrintMicro(work_order_exam_result.id_work_order_exam_result);

                                    // Verifica si el examen tiene datos de bacterias aisladas
                                    newIndividual.ListIsolatedMicroorganims = ListMicBacte.Count == 0 ? null : ListMicBacte;

                                    // Agrega los examanes individuales a la lista de examenes de la orden de trabajo
                                    List<IndividualExam> individualExam = new List<IndividualExam>();
                                    individualExam.Add(newIndividual);
                                    list_histories2.individualExams = individualExam;

                                    // Agrega el objeto de impresion de resultados del paquete
                                    pairs_.Add((int)item_examen.id_work_order_profile, list_histories2);
                                }
                            }
                            else
                            {
                                //Crear el perfil de resultado del examen a imprimir
                                list_histories2.id_profile = item_examen.workOrderProfile.id_profile;
                                list_histories2.name = item_examen.workOrderProfile.profile.name;
                                list_histories2.method = "";
                                list_histories2.research = "ACREDITADO";
                                list_histories2.isProfile = true;
                                list_histories2.is_simple = false;
                                list_histories2.enable_config_analyte = false;
                                list_histories2.is_imagenology = false;

                                //Crear el examen que contiene el perfil de resultado
                                IndividualExam newIndividual = new IndividualExam();
                                newIndividual.id_exam = item_examen.id_exam;
                                newIndividual.name = item_examen.exam.name;
                                newIndividual.method = item_examen.examMethod == null ? "" : item_examen.examMethod.name;
                                newIndividual.is_simple = item_examen.exam.is_simple;
                                newIndividual.enable_config_analyte = item_examen.exam.enable_analyte_configuration;
                                newIndividual.is_imagenology = item_examen.exam.Section.is_imagenology;
                                newIndividual.position_print = profileExam != null ? profileExam.position_print : 1;

                                //Crear lista de analisis para examen con metodo simple
                                List<AnalytePrint> analytes_ = new List<AnalytePrint>();

                                // Crea lista de analisis para examen con metodo simple
                                analytes_ = await GetAnalytePrint(work_order_exam_result.id_work_order_exam_result, item_examen.id_exam, item_examen.curves != null ? true : false, false, work_order.patient.birthday, work_order.patient.id_gender.GetValueOrDefault(), (int)work_order.id_patient);

                                // Obtiene el metodo del analisis del examen
                                var method = analytes_.Where(x => x.id_analyte_references == null && x.print_pdf_analyte).GroupBy(x => x.method).FirstOrDefault();
                                newIndividual.method = method != null ? method.Key : newIndividual.method;

                                //Agregar a lista de examen
                                newIndividual.analytes = analytes_;

                                //Verificar que el examen tenga resultado de antibiograma
                                if (work_order_exam_result.antibiogram != null && work_order_exam_result.antibiogram != "")
                                {
                                    //Agregar lista de resultado de examen con antibiograma existente
                                    List<ListMicAntibiogram> antibiograms = JsonConvert.DeserializeObject<List<ListMicAntibiogram>>(work_order_exam_result.antibiogram)?.Where(x => x.id_work_order_exam == work_order_exam_result.id_work_order_exam).ToList();

                                    if (antibiograms != null && antibiograms.Count > 0)
                                    {
                                        //Obtiene los nombres del bacterium y antibiograma
                                        foreach (var antibiogram in antibiograms)
                                        {
                                            var bac = await _context.Bacteriums.Where(x => x.id_mic_bacterium == antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                                            var anti = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                                            antibiogram.name_mic_bacterium = bac != null ? bac.bacterium : "";
                                            antibiogram.name_mic_antibiogram = anti != null ? anti.antibiogram : "";
                                        }
                                    }

                                    newIndividual.ListMicAntibiograms = antibiograms;
                                }

                                //Obtener lista de valores de referencia globales para el examen
                                List<ListGlobalReferenceValue> ListGlobalReferenceValue = await GetGlobalReferenceValue((int)item_examen.id_exam);
                                newIndividual.ListGlobalReferenceValues = ListGlobalReferenceValue;

                                // Obtiene lista de bacterias aisladas
                                List<ListIsolatedMicroorganism> ListMicBacte = new List<ListIsolatedMicroorganism>();
                                ListMicBacte = await LoadDataPrintMicro(work_order_exam_result.id_work_order_exam_result);

                                // Verifica si el examen tiene datos de bacterias aisladas
                                newIndividual.ListIsolatedMicroorganims = ListMicBacte.Count == 0 ? null : ListMicBacte;

                                // Agrega los examanes individuales a la lista de examenes de la orden de trabajo
                                List<IndividualExam> individualExam = new List<IndividualExam>();
                                individualExam.Add(newIndividual);
                                list_histories2.individualExams = individualExam;

                                // Agrega el objeto de impresion de resultados del paquete
                                pairs_.Add((int)item_examen.id_work_order_profile, list_histories2);
                            }
                        }
                        else
                        {
                            //Agrerga los datos del examen del resultado 
                            list_histories2.id_profile = null;
                            list_histories2.name = item_examen.exam.name;
                            list_histories2.method = item_examen.examMethod == null ? "" : item_examen.examMethod.name;
                            list_histories2.research = "ACREDITADO";
                            list_histories2.isProfile = false;
                            list_histories2.is_simple = item_examen.exam.is_simple;
                            list_histories2.is_imagenology = item_examen.exam.Section.is_imagenology;
                            list_histories2.enable_config_analyte = item_examen.exam.enable_analyte_configuration;
                            list_histories2.individualExams = null;

                            // Verifica si el examen corresponde a estudios de imagenologia
                            if (!item_examen.exam.enable_analyte_configuration && item_examen.exam.Section.is_imagenology)
                            {
                                // Genera el resultado del examen de imaginologia
                                ExamImagenology examImagenology = new ExamImagenology();
                                examImagenology = await CreateResultImagenology(work_order_exam_result.id_work_order_exam_result);
                                list_histories2.examImagenology = examImagenology;
                                list_histories2.listAnalytes = null;
                            }
                            else
                            {
                                //Crear lista de analisis para examen con metodo simple
                                List<AnalytePrint> listAnalytePrints = new List<AnalytePrint>();

                                // Crea lista de analisis para examen con metodo simple
                                listAnalytePrints = await GetAnalytePrint(work_order_exam_result.id_work_order_exam_result, item_examen.id_exam, item_examen.curves != null ? true : false, false, work_order.patient.birthday, work_order.patient.id_gender.GetValueOrDefault(), (int)work_order.id_patient);

                                // Obtiene el metodo del analisis del examen
                                var method = listAnalytePrints.Where(x => x.id_analyte_references == null && x.print_pdf_analyte).GroupBy(x => x.method).FirstOrDefault();
                                list_histories2.method = method != null ? method.Key : list_histories2.method;

                                //Contiene la lista de analisis del examen
                                list_histories2.listAnalytes = listAnalytePrints;
                            }

                            // Verifica si el examen tiene resultado de antibiograma y lo registra en el examen
                            if (work_order_exam_result.antibiogram != null && work_order_exam_result.antibiogram != "")
                            {
                                //Generar lista de microorganismos
                                List<ListMicAntibiogram> antibiograms = JsonConvert.DeserializeObject<List<ListMicAntibiogram>>(work_order_exam_result.antibiogram)?.Where(x => x.id_work_order_exam == work_order_exam_result.id_work_order_exam).ToList();

                                if (antibiograms != null && antibiograms.Count > 0)
                                {
                                    // Obtiene los nombres del microorganism aislado y el antibiograma en el microorganismo
                                    foreach (var antibiogram in antibiograms)
                                    {
                                        var bac = await _context.Bacteriums.Where(x => x.id_mic_bacterium == antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                                        var anti = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                                        antibiogram.name_mic_bacterium = bac != null ? bac.bacterium : "";
                                        antibiogram.name_mic_antibiogram = anti != null ? anti.antibiogram : "";
                                    }
                                }
                                list_histories2.ListMicAntibiograms = antibiograms;
                            }

                            // Obtiene la lista de bacterias aisladas del resultado del examen
                            List<ListIsolatedMicroorganism> ListMicBacte = new List<ListIsolatedMicroorganism>();
                            ListMicBacte = await LoadDataPrintMicro(work_order_exam_result.id_work_order_exam_result);

                            // Verifica si el examen tiene microorganismos aislados y agrega a la lista del examen para imprimir su resultado
                            list_histories2.ListIsolatedMicroorganims = ListMicBacte.Count == 0 ? null : ListMicBacte;

                            // Obtiene las listas de los valores de referencia y rangos configurados
                            List<ListGlobalReferenceValue> ListGlobalReferenceValue = await GetGlobalReferenceValue((int)item_examen.id_exam);
                            ListGlobalReferenceValues.AddRange(ListGlobalReferenceValue);
                            list_histories2.ListGlobalReferenceValues = ListGlobalReferenceValues;
                            lista_examenes_.Add(list_histories2);
                        }
                    }
                }

                // Agrerga los examanes al objeto de la orden de trabajo anterior
                list_histories.lista = pairs_;
                list_histories.lista_examenes = lista_examenes_;

                // Agrega el registro al listado de ordenes anteriores del paciente
                histories.Add(list_histories);
            }

            //Asigna a la respuesta final la lista de ordenes anteriores del paciente
            medicalResults.histories = histories;

            //Respuesta del medico de la orden de trabajo
            return medicalResults;
        }
    }
}
