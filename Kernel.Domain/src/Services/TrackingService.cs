using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Results;
using Kernel.Domain.DTO.Configuration.Sass;
using Kernel.Domain.DTO.Configuration.Trackings;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace Kernel.Domain.Services
{
    public partial class TrackingService : ITrackingService
    {
        private readonly DbContextKernel _context;
        private readonly ISassService _sassService;
        private readonly IConfiguration _config;
        public TrackingService(DbContextKernel context, ISassService sassService, IConfiguration config)
        {
            _context = context;
            _sassService = sassService;
            _config = config;
        }
        public async Task<List<ExamViewModel>> GetExamsFromNim(DataNimViewModel model)
        {
            WorkOrder work_order = await _context.WorkOrder.Where(x => x.nim == model.nim).FirstOrDefaultAsync();
            WorkOrderExam validSend = await _context.WorkOrderExam.Where(x => x.workOrder.nim == model.nim).FirstOrDefaultAsync();

            bool enable_tracking_toma = Convert.ToBoolean(_config["UseToma:enable_tracking_toma"]);
            bool type_sass = true;


            List<ExamViewModel> list_exams = new List<ExamViewModel>();
            if (work_order == null)
            {
                DataModel pService = new DataModel
                {
                    nim = model.nim,
                    id_departament = 0
                };
                await _sassService.GetDataFromPatient(pService);
                work_order = await _context.WorkOrder.Where(x => x.nim == model.nim).FirstOrDefaultAsync();
            }
            else
            {
                if (work_order.id_branch != model.id_branch)
                {
                    return list_exams;
                }
            }
            if (enable_tracking_toma)
            {
                if (validSend.is_send1 != null)
                {
                    if (validSend.is_send2 != null)
                    {
                        if (type_sass)
                        {
                            Section section = await _context.Sections.Where(x => x.id_section == model.id_section).FirstOrDefaultAsync();
                            Process process = await _context.Processes.Where(x => x.id_process == model.id_process).FirstOrDefaultAsync();
                            List<WorkOrderExam> patient_work_order_exams = await _context.WorkOrderExam
                            .Include(x => x.exam)
                            .ThenInclude(x => x.Section)
                            .Include(x => x.workOrder)
                            .Where(x => x.exam.id_section == section.id_section)
                            .Where(x => x.exam.Section.abbreviation == section.abbreviation)
                            .Where(x => x.workOrder.nim == model.nim)
                            .Where(x => x.id_estatus_exam != (int)EnumStatusExams.cancelado)
                            .Where(x => x.refused_check_specimen != true)
                            .ToListAsync();

                            List<WorkOrderExam> consults_workorderexam = await _context.WorkOrderExam
                            .Where(x => x.exam.id_section == section.id_section)
                            .Where(x => x.exam.Section.abbreviation == section.abbreviation)
                            .Where(x => x.workOrder.nim == model.nim)
                            .Where(x => x.refused_check_specimen != true)
                            .ToListAsync();


                            List<ExamProcess> exams_processes = new List<ExamProcess>();


                            foreach (var item in patient_work_order_exams)
                            {
                                ExamViewModel exam = await _context.Exams.Where(x => x.id_exam == item.id_exam).Where(x => item.refused_check_specimen != true).Select(x => new ExamViewModel
                                {
                                    id_exam = x.id_exam,
                                    code = x.code,
                                    name = x.name,
                                    check = true,
                                    check_specimen = item.check_specimen,
                                    id_work_order_exam = item.id_work_order_exam,
                                    id_work_order = item.id_work_order
                                }).FirstOrDefaultAsync();
                                ExamProcess? validacion = await _context.ExamProcesses.Where(x => x.id_process == model.id_process).Where(x => x.id_exam == exam.id_exam).FirstOrDefaultAsync();
                                Tracking? validacion_2 = await _context.Trackings.Where(x => x.id_work_order_exam == item.id_work_order_exam).Where(x => x.is_sampling == false).OrderByDescending(x => x.id_tracking).FirstOrDefaultAsync();
                                Tracking validacion_3 = await _context.Trackings.Where(x => x.id_work_order_exam == item.id_work_order_exam).Where(x => x.is_sampling == true).OrderByDescending(x => x.id_tracking).FirstOrDefaultAsync();
                                DateTime end = DateTime.Now;
                                if (validacion != null)
                                {
                                    if (validacion_2 != null)
                                    {
                                        if (validacion_2.end_time == null)
                                        {
                                            if (process.is_operative && validacion_2.id_user != model.id_user)
                                            {
                                                exam.code_error = 409;
                                                exam.check = false;
                                                exam.status = "Esta muestra esta siendo procesada por otro colaborador";
                                            }

                                            if (((TimeSpan)(end - validacion_2.init_time)).TotalMinutes < 1)
                                            {
                                                exam.code_error = 409;
                                                exam.status = "Esta muestra no ha pasado el tiempo minimo en proceso, intente más tarde para poder finalizarlo.";
                                                exam.check = false;
                                            }
                                        }
                                        else
                                        {
                                            if (validacion_2.id_process == model.id_process)
                                            {
                                                exam.code_error = 409;
                                                exam.status = "Muestra finalizada en este proceso";
                                                exam.check = true;
                                            }
                                        }
                                    }
                                    if (section.enable_reception)
                                    {
                                        if (validacion_3 == null)
                                        {
                                            exam.code_error = 409;
                                            exam.status = "No se ha recibido esta muestra";
                                            exam.check = false;
                                            exam.check_specimen = false;
                                        }
                                        else
                                        {
                                            if (validacion_3.id_process == model.id_process)
                                            {
                                                exam.code_error = 409;
                                                exam.status = "Ya fue recibida esta muestra";
                                                exam.check = false;
                                                exam.check_specimen = true;
                                            }
                                        }
                                    }
                                }
                                List<Tracking> refused = await _context.Trackings.Where(x => x.id_work_order_exam == item.id_work_order_exam).Where(x => x.is_refused == true).ToListAsync();

                                if (model.id_process == 0)
                                {
                                    if (refused.Count > 0)
                                    {
                                        if (validacion_3 != null)
                                        {
                                            exam.code_error = 409;
                                            exam.status = "volver a recibir la muestra";
                                            exam.check = true;
                                            exam.check_specimen = true;
                                        }
                                    }
                                    else
                                    {
                                        if (validacion_3 != null)
                                        {
                                            exam.code_error = 409;
                                            exam.status = "Muestra recibida";
                                            exam.check = false;
                                            exam.check_specimen = true;
                                        }
                                    }
                                }

                                list_exams.Add(exam);
                            }

                        }

                    }
                }
            }
            else
            {
                if (type_sass)
                {
                    Section section = await _context.Sections.Where(x => x.id_section == model.id_section).FirstOrDefaultAsync();
                    Process process = await _context.Processes.Where(x => x.id_process == model.id_process).FirstOrDefaultAsync();
                    List<WorkOrderExam> patient_work_order_exams = await _context.WorkOrderExam
                    .Include(x => x.exam)
                    .ThenInclude(x => x.Section)
                    .Include(x => x.workOrder)
                    .Where(x => x.exam.id_section == section.id_section)
                    .Where(x => x.exam.Section.abbreviation == section.abbreviation)
                    .Where(x => x.workOrder.nim == model.nim)
                    .Where(x => x.id_estatus_exam != (int)EnumStatusExams.cancelado)
                    .Where(x => x.refused_check_specimen != true)
                    .ToListAsync();


                    await _context.WorkOrderExam
                    .Where(x => x.exam.id_section == section.id_section)
                    .Where(x => x.exam.Section.abbreviation == section.abbreviation)
                    .Where(x => x.workOrder.nim == model.nim)
                    .Where(x => x.refused_check_specimen != true)
                    .ToListAsync();


                    List<ExamProcess> exams_processes = new List<ExamProcess>();


                    foreach (var item in patient_work_order_exams)
                    {
                        ExamViewModel exam = await _context.Exams.Where(x => x.id_exam == item.id_exam).Where(x => item.refused_check_specimen != true).Select(x => new ExamViewModel
                        {
                            id_exam = x.id_exam,
                            code = x.code,
                            name = x.name,
                            check = true,
                            check_specimen = item.check_specimen,
                            id_work_order_exam = item.id_work_order_exam,
                            id_work_order = item.id_work_order
                        }).FirstOrDefaultAsync();
                        ExamProcess? validacion = await _context.ExamProcesses.Where(x => x.id_process == model.id_process).Where(x => x.id_exam == exam.id_exam).FirstOrDefaultAsync();


                        Tracking validacion_3 = await _context.Trackings.Where(x => x.id_work_order_exam == item.id_work_order_exam).Where(x => x.is_sampling == false).OrderByDescending(x => x.id_tracking).FirstOrDefaultAsync();
                        Tracking? validacion_2 = await _context.Trackings.Where(x => x.id_work_order_exam == item.id_work_order_exam).Where(x => x.is_sampling == true).OrderByDescending(x => x.id_tracking).FirstOrDefaultAsync();
                        DateTime end = DateTime.Now;
                        if (validacion != null)
                        {
                            if (validacion_3 != null)
                            {
                                if (validacion_3.end_time == null)
                                {
                                    if (process.is_operative && validacion_3.id_user != model.id_user)
                                    {
                                        exam.code_error = 409;
                                        exam.check = false;
                                        exam.status = "Esta muestra esta siendo procesada por otro colaborador";
                                    }

                                    if (((TimeSpan)(end - validacion_3.init_time)).TotalMinutes < 1)
                                    {
                                        exam.code_error = 409;
                                        exam.status = "Esta muestra no ha pasado el tiempo minimo en proceso, intente más tarde para poder finalizarlo.";
                                        exam.check = false;
                                    }
                                }
                                else
                                {
                                    if (validacion_3.id_process == model.id_process)
                                    {
                                        exam.code_error = 409;
                                        exam.status = "Muestra finalizada en este proceso";
                                        exam.check = true;
                                    }
                                }
                            }
                            if (section.enable_reception)
                            {
                                if (validacion_2 == null)
                                {
                                    exam.code_error = 409;
                                    exam.status = "No se ha recibido esta muestra";
                                    exam.check = false;
                                    exam.check_specimen = false;
                                }
                                else
                                {
                                    if (validacion_2.id_process == model.id_process)
                                    {
                                        exam.code_error = 409;
                                        exam.status = "Ya fue recibida esta muestra";
                                        exam.check = false;
                                        exam.check_specimen = true;
                                    }
                                }
                            }
                        }
                        List<Tracking> refused = await _context.Trackings.Where(x => x.id_work_order_exam == item.id_work_order_exam).Where(x => x.is_refused == true).ToListAsync();

                        if (model.id_process == 0)
                        {
                            if (refused.Count > 0)
                            {
                                if (validacion_2 != null)
                                {
                                    exam.code_error = 409;
                                    exam.status = "volver a recibir la muestra";
                                    exam.check = true;
                                    exam.check_specimen = true;
                                }
                            }
                            else
                            {
                                if (validacion_2 != null)
                                {
                                    exam.code_error = 409;
                                    exam.status = "Muestra recibida";
                                    exam.check = false;
                                    exam.check_specimen = true;
                                }
                            }

                        }

                        list_exams.Add(exam);
                    }

                }
            }



            return list_exams;
        }
        public async Task<Kernel.Domain.DTO.Configuration.Trackings.ResponseViewModel> InitTracking(TrackingModel model, int? id_rack_available)
        {

            bool enable_tracking_toma = Convert.ToBoolean(_config["UseToma:enable_tracking_toma"]);
            bool type_sass = true;

            Kernel.Domain.DTO.Configuration.Trackings.ResponseViewModel response = new Kernel.Domain.DTO.Configuration.Trackings.ResponseViewModel
            {
                status = true,
                code = 200,
                message = new List<string>(),
                data = new
                {
                    message = "Muestra procesada correctamente..."
                }
            };

            if (enable_tracking_toma)
            {
                if (type_sass)
                {
                    Section patient_section = await _context.Sections.Where(x => x.id_section == model.id_section).FirstOrDefaultAsync();

                    Process process = await _context.Processes.Where(x => x.id_process == model.id_process).FirstOrDefaultAsync();
                    Process? process_next = await _context.Processes.Where(x => x.id_process == model.id_process_next).FirstOrDefaultAsync();


                    WorkOrderExam? validSend = await _context.WorkOrderExam.Where(x => x.id_work_order == model.id_work_order).Where(x => x.id_work_order_exam == model.id_work_order_exam).FirstOrDefaultAsync();

                    if (validSend.is_send1 != null)
                    {
                        if (validSend.is_send2 != null)
                        {
                            List<ExamProcess> exams = await _context.ExamProcesses.Where(x => x.id_process == model.id_process).ToListAsync();

                            Tracking? exists_init = await _context.Trackings.Where(x => x.id_process == model.id_process && x.id_work_order_exam == model.id_work_order_exam && x.end_time == null).FirstOrDefaultAsync();
                            if (exists_init == null)
                            {
                                Tracking tracking = await _context.Trackings.Where(x => x.id_work_order_exam == model.id_work_order_exam).Where(x => x.is_sampling == false).OrderByDescending(x => x.id_tracking).FirstOrDefaultAsync();
                                if (process.is_operative ? (tracking == null || tracking.end_time != null || (tracking != null && tracking.id_user == model.id_user && tracking.id_process == model.id_process)) : true)
                                {
                                    if (patient_section.enable_reception ? model.reception : true)
                                    {
                                        Tracking trackingFinish = new Tracking
                                        {
                                            id_work_order_exam = model.id_work_order_exam,
                                            id_process = model.id_process,
                                            id_user = model.id_user,
                                            id_rack_available = id_rack_available,
                                            init_time = DateTime.Now
                                        };
                                        _context.Trackings.Add(trackingFinish);
                                        if (exams.Count > 0)
                                        {
                                            foreach (var exam in exams)
                                            {
                                                if (ConditionResult(process.automatic_validate, _context) || patient_section.without_proccess)
                                                {
                                                    model.validate ??= false;
                                                    id_rack_available = null;
                                                    for (int i = 0; i < exam.number_of_tubes; i++)
                                                    {
                                                        TubeGenerateService tubeGenerateService = new TubeGenerateService(_context);
                                                        if (model.use_template == true)
                                                        {
                                                            tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_template, (int)model.id_user);
                                                        }
                                                        else
                                                        {
                                                            tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_user);
                                                        }
                                                        await _context.WorkOrderExamTubes.AddRangeAsync(tubeGenerateService.workOrderExamTubes);
                                                        await _context.WorkOrderExamTubePositionLogs.AddRangeAsync(tubeGenerateService.WorkOrderExamTubePositionLogs);

                                                        model.mergeInformixExamTubes.Add(tubeGenerateService.informix);
                                                    }
                                                }
                                                if (ConditionResult(process.automatic_validate_all, _context) || patient_section.without_proccess)
                                                {
                                                    List<Exam> examsNoProcess = await _context.Exams.Where(x => (_context.ExamProcesses.Where(x => x.id_process == model.id_process).Any(o => o.id_exam == x.id_exam))).Where(x => x.id_section == exam.id_section).ToListAsync();
                                                    foreach (var item in examsNoProcess)
                                                    {
                                                        model.validate ??= false;
                                                        id_rack_available = null;
                                                        for (int i = 0; i < item.number_of_tubes; i++)
                                                        {
                                                            TubeGenerateService tubeGenerateService = new TubeGenerateService(_context);
                                                            if (model.use_template == true)
                                                            {
                                                                tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_template, (int)model.id_user);
                                                            }
                                                            else
                                                            {
                                                                tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_user);
                                                            }
                                                            await _context.WorkOrderExamTubes.AddRangeAsync(tubeGenerateService.workOrderExamTubes);
                                                            await _context.WorkOrderExamTubePositionLogs.AddRangeAsync(tubeGenerateService.WorkOrderExamTubePositionLogs);

                                                            model.mergeInformixExamTubes.Add(tubeGenerateService.informix);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        WorkOrderExam work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == model.id_work_order_exam).FirstOrDefaultAsync();


                                        if (process_next != null)
                                        {
                                            if (process_next.without_treatment == true)
                                            {
                                                if (process_next.automatic_validate_all)
                                                {
                                                    Tracking trackingInit = new Tracking
                                                    {
                                                        id_work_order_exam = model.id_work_order_exam,
                                                        id_process = (int)model.id_process_next,
                                                        id_user = 2,
                                                        id_rack_available = id_rack_available,
                                                        init_time = DateTime.Now,
                                                        end_time = DateTime.Now,
                                                    };
                                                    _context.Trackings.Add(trackingInit);
                                                }
                                                else
                                                {
                                                    Tracking trackingInit = new Tracking
                                                    {
                                                        id_work_order_exam = model.id_work_order_exam,
                                                        id_process = (int)model.id_process_next,
                                                        id_user = 0,
                                                        id_rack_available = id_rack_available,
                                                        init_time = DateTime.Now
                                                    };
                                                    _context.Trackings.Add(trackingInit);
                                                }
                                            }
                                        }




                                        await _context.SaveChangesAsync();
                                    }
                                    else
                                    {
                                        response.status = false;
                                        response.code = 401;
                                        response.message.Add("Esta muestra no ha sido recibida");
                                        response.data = null;
                                    }
                                }
                                else
                                {
                                    response.status = false;
                                    response.code = 401;
                                    response.message.Add("Esta muestra ya esta en proceso");
                                    response.data = null;
                                }
                            }
                            else
                            {
                                if (exists_init.id_process == model.id_process)
                                {
                                    if (patient_section.enable_reception ? model.reception : true)
                                    {

                                        exists_init.id_user = model.id_user;
                                        exists_init.end_time = DateTime.Now;
                                        exists_init.is_refused = model.is_refused == true;

                                        if (exams.Count > 0)
                                        {
                                            foreach (var exam in exams)
                                            {
                                                if (ConditionResult(process.automatic_validate, _context) || patient_section.without_proccess)
                                                {
                                                    model.validate ??= false;
                                                    id_rack_available = null;
                                                    for (int i = 0; i < exam.number_of_tubes; i++)
                                                    {
                                                        TubeGenerateService tubeGenerateService = new TubeGenerateService(_context);
                                                        if (model.use_template == true)
                                                        {
                                                            tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_template, (int)model.id_user);
                                                        }
                                                        else
                                                        {
                                                            tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_user);
                                                        }
                                                        await _context.WorkOrderExamTubes.AddRangeAsync(tubeGenerateService.workOrderExamTubes);
                                                        await _context.WorkOrderExamTubePositionLogs.AddRangeAsync(tubeGenerateService.WorkOrderExamTubePositionLogs);

                                                        model.mergeInformixExamTubes.Add(tubeGenerateService.informix);
                                                    }
                                                }
                                                if (ConditionResult(process.automatic_validate_all, _context) || patient_section.without_proccess)
                                                {

                                                    List<Exam> examsNoProcess = await _context.Exams.Where(x => (_context.ExamProcesses.Where(x => x.id_process == model.id_process).Any(o => o.id_exam == x.id_exam))).Where(x => x.id_section == exam.id_section).ToListAsync();
                                                    foreach (var item in examsNoProcess)
                                                    {
                                                        model.validate ??= false;
                                                        id_rack_available = null;
                                                        for (int i = 0; i < item.number_of_tubes; i++)
                                                        {
                                                            TubeGenerateService tubeGenerateService = new TubeGenerateService(_context);
                                                            if (model.use_template == true)
                                                            {
                                                                tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_template, (int)model.id_user);
                                                            }
                                                            else
                                                            {
                                                                tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_user);
                                                            }
                                                            await _context.WorkOrderExamTubes.AddRangeAsync(tubeGenerateService.workOrderExamTubes);
                                                            await _context.WorkOrderExamTubePositionLogs.AddRangeAsync(tubeGenerateService.WorkOrderExamTubePositionLogs);

                                                            model.mergeInformixExamTubes.Add(tubeGenerateService.informix);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        WorkOrderExam work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == model.id_work_order_exam).FirstOrDefaultAsync();




                                        if (process_next != null)
                                        {
                                            if (process_next.without_treatment == true)
                                            {
                                                if (process_next.automatic_validate_all)
                                                {
                                                    Tracking trackingInit = new Tracking
                                                    {
                                                        id_work_order_exam = model.id_work_order_exam,
                                                        id_process = (int)model.id_process_next,
                                                        id_user = 2,
                                                        id_rack_available = id_rack_available,
                                                        init_time = DateTime.Now,
                                                        end_time = DateTime.Now,
                                                    };
                                                    _context.Trackings.Add(trackingInit);
                                                }
                                                else
                                                {
                                                    Tracking trackingInit = new Tracking
                                                    {
                                                        id_work_order_exam = model.id_work_order_exam,
                                                        id_process = (int)model.id_process_next,
                                                        id_user = 0,
                                                        id_rack_available = id_rack_available,
                                                        init_time = DateTime.Now
                                                    };
                                                    _context.Trackings.Add(trackingInit);
                                                }
                                            }
                                        }


                                        await _context.SaveChangesAsync();
                                    }
                                    else
                                    {
                                        response.status = false;
                                        response.code = 401;
                                        response.message.Add("Esta muestra no ha sido recibida");
                                        response.data = null;
                                    }
                                }
                                else
                                {
                                    response.status = false;
                                    response.code = 401;
                                    response.message.Add("Esta muestra ya esta en proceso");
                                    response.data = null;
                                }

                            }

                        }
                        else
                        {
                            response.status = false;
                            response.code = 200;
                            response.message.Add("No se ha recibido el segundo envio del pedido");
                            response.data = null;
                        }
                    }
                    else
                    {
                        response.status = false;
                        response.code = 200;
                        response.message.Add("No se ha recibido el envio del pedido");
                        response.data = null;
                    }
                }
            }
            else
            {
                if (type_sass)
                {
                    Section patient_section = await _context.Sections.Where(x => x.id_section == model.id_section).FirstOrDefaultAsync();
                    Tracking? tracking_reception = await _context.Trackings.Where(x => x.id_work_order_exam == model.id_work_order_exam).Where(x => x.is_sampling == true).OrderByDescending(x => x.id_tracking).FirstOrDefaultAsync();



                    Process process = await _context.Processes.Where(x => x.id_process == model.id_process).FirstOrDefaultAsync();
                    Process? process_next = await _context.Processes.Where(x => x.id_process == model.id_process_next).FirstOrDefaultAsync();

                    List<ExamProcess> exams = await _context.ExamProcesses.Where(x => x.id_process == model.id_process).ToListAsync();
                    Tracking? exists_init = await _context.Trackings.Where(x => x.id_process == model.id_process && x.id_work_order_exam == model.id_work_order_exam && x.end_time == null).FirstOrDefaultAsync();

                    WorkOrderExam? validSend = await _context.WorkOrderExam.Where(x => x.id_work_order == model.id_work_order).Where(x => x.id_work_order_exam == model.id_work_order_exam).FirstOrDefaultAsync();

                    if (validSend.is_send1 != null)
                    {
                        if (validSend.is_send2 != null)
                        {

                            if (exists_init == null)
                            {
                                Tracking tracking = await _context.Trackings.Where(x => x.id_work_order_exam == model.id_work_order_exam).Where(x => x.is_sampling == false).OrderByDescending(x => x.id_tracking).FirstOrDefaultAsync();
                                if (process.is_operative ? (tracking == null || tracking.end_time != null || (tracking != null && tracking.id_user == model.id_user && tracking.id_process == model.id_process)) : true)
                                {
                                    if (patient_section.enable_reception ? (tracking_reception != null || process.id_process == 1 || model.reception) : true)
                                    {
                                        Tracking trackingFinish = new Tracking
                                        {
                                            id_work_order_exam = model.id_work_order_exam,
                                            id_process = model.id_process,
                                            id_user = model.id_user,
                                            id_rack_available = id_rack_available,
                                            init_time = DateTime.Now
                                        };
                                        _context.Trackings.Add(trackingFinish);
                                        if (exams.Count > 0)
                                        {
                                            foreach (var exam in exams)
                                            {
                                                if (ConditionResult(process.automatic_validate, _context) || patient_section.without_proccess)
                                                {
                                                    model.validate ??= false;
                                                    id_rack_available = null;
                                                    for (int i = 0; i < exam.number_of_tubes; i++)
                                                    {
                                                        TubeGenerateService tubeGenerateService = new TubeGenerateService(_context);
                                                        if (model.use_template == true)
                                                        {
                                                            tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_template, (int)model.id_user);
                                                        }
                                                        else
                                                        {
                                                            tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_user);
                                                        }
                                                        await _context.WorkOrderExamTubes.AddRangeAsync(tubeGenerateService.workOrderExamTubes);
                                                        await _context.WorkOrderExamTubePositionLogs.AddRangeAsync(tubeGenerateService.WorkOrderExamTubePositionLogs);

                                                        model.mergeInformixExamTubes.Add(tubeGenerateService.informix);
                                                    }
                                                }
                                                if (ConditionResult(process.automatic_validate_all, _context) || patient_section.without_proccess)
                                                {
                                                    List<Exam> examsNoProcess = await _context.Exams.Where(x => (_context.ExamProcesses.Where(x => x.id_process == model.id_process).Any(o => o.id_exam == x.id_exam))).Where(x => x.id_section == exam.id_section).ToListAsync();
                                                    foreach (var item in examsNoProcess)
                                                    {
                                                        model.validate ??= false;
                                                        id_rack_available = null;
                                                        for (int i = 0; i < item.number_of_tubes; i++)
                                                        {
                                                            TubeGenerateService tubeGenerateService = new TubeGenerateService(_context);
                                                            if (model.use_template == true)
                                                            {
                                                                tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_template, (int)model.id_user);
                                                            }
                                                            else
                                                            {
                                                                tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_user);
                                                            }
                                                            await _context.WorkOrderExamTubes.AddRangeAsync(tubeGenerateService.workOrderExamTubes);
                                                            await _context.WorkOrderExamTubePositionLogs.AddRangeAsync(tubeGenerateService.WorkOrderExamTubePositionLogs);

                                                            model.mergeInformixExamTubes.Add(tubeGenerateService.informix);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        WorkOrderExam work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == model.id_work_order_exam).FirstOrDefaultAsync();

                                        if (process_next != null)
                                        {
                                            if (process_next.without_treatment == true)
                                            {
                                                if (process_next.automatic_validate_all)
                                                {
                                                    Tracking trackingInit = new Tracking
                                                    {
                                                        id_work_order_exam = model.id_work_order_exam,
                                                        id_process = (int)model.id_process_next,
                                                        id_user = 2,
                                                        id_rack_available = id_rack_available,
                                                        init_time = DateTime.Now,
                                                        end_time = DateTime.Now,
                                                    };
                                                    _context.Trackings.Add(trackingInit);
                                                }
                                                else
                                                {
                                                    Tracking trackingInit = new Tracking
                                                    {
                                                        id_work_order_exam = model.id_work_order_exam,
                                                        id_process = (int)model.id_process_next,
                                                        id_user = 0,
                                                        id_rack_available = id_rack_available,
                                                        init_time = DateTime.Now
                                                    };
                                                    _context.Trackings.Add(trackingInit);
                                                }
                                            }
                                        }
                                        await _context.SaveChangesAsync();
                                    }
                                    else
                                    {
                                        response.status = false;
                                        response.code = 401;
                                        response.message.Add("Esta muestra no ha sido recibida");
                                        response.data = null;
                                    }
                                }
                                else
                                {
                                    response.status = false;
                                    response.code = 401;
                                    response.message.Add("Esta muestra ya esta en proceso");
                                    response.data = null;
                                }
                            }
                            else
                            {
                                if (exists_init.id_process == model.id_process)
                                {
                                    if (patient_section.enable_reception ? (tracking_reception != null || process.id_process == 1 || model.reception) : true)
                                    {
                                        exists_init.id_user = model.id_user;
                                        exists_init.end_time = DateTime.Now;
                                        exists_init.is_refused = model.is_refused == true;


                                        if (exams.Count > 0)
                                        {

                                            foreach (var exam in exams)
                                            {
                                                if (ConditionResult(process.automatic_validate, _context) || patient_section.without_proccess)
                                                {
                                                    model.validate ??= false;
                                                    id_rack_available = null;
                                                    for (int i = 0; i < exam.number_of_tubes; i++)
                                                    {
                                                        TubeGenerateService tubeGenerateService = new TubeGenerateService(_context);
                                                        if (model.use_template == true)
                                                        {
                                                            tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_template, (int)model.id_user);
                                                        }
                                                        else
                                                        {
                                                            tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_user);
                                                        }
                                                        await _context.WorkOrderExamTubes.AddRangeAsync(tubeGenerateService.workOrderExamTubes);
                                                        await _context.WorkOrderExamTubePositionLogs.AddRangeAsync(tubeGenerateService.WorkOrderExamTubePositionLogs);

                                                        model.mergeInformixExamTubes.Add(tubeGenerateService.informix);
                                                    }
                                                }
                                                if (ConditionResult(process.automatic_validate_all, _context) || patient_section.without_proccess)
                                                {

                                                    List<Exam> examsNoProcess = await _context.Exams.Where(x => (_context.ExamProcesses.Where(x => x.id_process == model.id_process).Any(o => o.id_exam == x.id_exam))).Where(x => x.id_section == exam.id_section).ToListAsync();
                                                    foreach (var item in examsNoProcess)
                                                    {
                                                        model.validate ??= false;
                                                        id_rack_available = null;
                                                        for (int i = 0; i < item.number_of_tubes; i++)
                                                        {
                                                            TubeGenerateService tubeGenerateService = new TubeGenerateService(_context);
                                                            if (model.use_template == true)
                                                            {
                                                                tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_template, (int)model.id_user);
                                                            }
                                                            else
                                                            {
                                                                tubeGenerateService.GenerateAliquot(model.id_work_order_exam, (int)model.id_user);
                                                            }
                                                            await _context.WorkOrderExamTubes.AddRangeAsync(tubeGenerateService.workOrderExamTubes);
                                                            await _context.WorkOrderExamTubePositionLogs.AddRangeAsync(tubeGenerateService.WorkOrderExamTubePositionLogs);

                                                            model.mergeInformixExamTubes.Add(tubeGenerateService.informix);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        WorkOrderExam work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == model.id_work_order_exam).FirstOrDefaultAsync();


                                        if (process_next != null)
                                        {
                                            if (process_next.without_treatment == true)
                                            {
                                                if (process_next.automatic_validate_all)
                                                {
                                                    Tracking trackingInit = new Tracking
                                                    {
                                                        id_work_order_exam = model.id_work_order_exam,
                                                        id_process = (int)model.id_process_next,
                                                        id_user = 2,
                                                        id_rack_available = id_rack_available,
                                                        init_time = DateTime.Now,
                                                        end_time = DateTime.Now,
                                                    };
                                                    _context.Trackings.Add(trackingInit);
                                                }
                                                else
                                                {
                                                    Tracking trackingInit = new Tracking
                                                    {
                                                        id_work_order_exam = model.id_work_order_exam,
                                                        id_process = (int)model.id_process_next,
                                                        id_user = 0,
                                                        id_rack_available = id_rack_available,
                                                        init_time = DateTime.Now
                                                    };
                                                    _context.Trackings.Add(trackingInit);
                                                }
                                            }
                                        }




                                        await _context.SaveChangesAsync();
                                    }
                                    else
                                    {
                                        response.status = false;
                                        response.code = 401;
                                        response.message.Add("Esta muestra no ha sido recibida");
                                        response.data = null;
                                    }
                                }
                                else
                                {
                                    response.status = false;
                                    response.code = 401;
                                    response.message.Add("Esta muestra ya esta en proceso");
                                    response.data = null;
                                }

                            }


                            if (process_next != null)
                            {
                                if (process_next.without_treatment == true)
                                {
                                    if (process_next.automatic_validate_all)
                                    {
                                        try
                                        {
                                            TaskService taskService = new TaskService();
                                            taskService.ExecuteTaskHubQA();
                                            taskService.ExecuteTaskHubCovid();
                                        }
                                        catch (Exception e)
                                        {
                                            Thread.Sleep(500);
                                            TaskService taskService = new TaskService();
                                            taskService.ExecuteTaskHubQA();
                                            taskService.ExecuteTaskHubCovid();
                                        }


                                    }
                                }
                            }
                        }
                        else
                        {
                            response.status = false;
                            response.code = 200;
                            response.message.Add("No se ha recibido el segundo envio del pedido");
                            response.data = null;
                        }
                    }
                    else
                    {
                        response.status = false;
                        response.code = 200;
                        response.message.Add("No se ha recibido el envio del pedido");
                        response.data = null;
                    }
                }
            }


            return response;
        }

        /// <summary>
        /// Whether an automatic-validation flag of the process applies to the step being tracked in
        /// this context: the flag as the process stores it.
        /// </summary>
        private static bool ConditionResult(bool automatic_validate, DbContextKernel context)
        {
            return automatic_validate;
        }

    }
}
