namespace Kernel.Utils
{
    /// <summary>
    /// Exam status ids (WorkOrderExam.id_estatus_exam) of an exam not yet released: 1 when the
    /// order is made with its sample, 14 when it is made without it, 2 received, 3 captured.
    /// </summary>
    public enum EstatusExam
    {
        Muestra_Generada = 1,
        Recibida = 2,
        Capturada = 3,
        Comentario_Muestra_recolectada = 14
    }
}
