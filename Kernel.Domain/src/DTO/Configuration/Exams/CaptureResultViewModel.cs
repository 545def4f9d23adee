/*
 * Bundles the data shown when capturing results for one work order: patient, exams and profiles,
 * comments, release and validation flags, doctors, and an attached medical order file.
 */
using Kernel.Domain.DTO.Configuration.Patients;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Entities.Configuration;

namespace Kernel.Domain.DTO.Configuration.Exams;

public class CaptureResultViewModel
{
    public int id_work_order { get; set; }
    /// <summary>
    /// Raw file bytes, kept beside type_file as a separate string.
    /// </summary>
    public byte[]? medical_order { get; set; }
    public string? type_file { get; set; }
    public PatientViewModel? patient { get; set; }
    public List<ExamCapture>? exams { get; set; }
    public List<ProfileCapture>? profiles { get; set; }
    public string? observations { get; set; }
    public string? comments_print_result { get; set; }
    public bool is_released { get; set; }
    public bool doble_validacion { get; set; }
    public bool results_partial { get; set; }
    public string? nim { get; set; }
    public string? comments { get; set; }
    public bool send_doctor { get; set; }
    public bool paid { get; set; } = false;
    public List<Doctor>? listDoctors { get; set; }
    public Kernel.Domain.DTO.Sinc.Out.ExternalLaboratory.WorkOrder.WorkOrderCaptureModel? result { get; set; }
}
