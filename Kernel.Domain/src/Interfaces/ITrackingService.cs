/*
 * Declares the tracking operations: starting tracking from one model or from a rack, reading exams
 * and patient state from a NIM, listing trackings grouped by NIM or by rack, and recording
 * refusals and sample sendings.
 */
using Kernel.Domain.DTO.Configuration.Trackings;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace Kernel.Domain.Interfaces
{
    public interface ITrackingService
    {
        /// <summary>
        /// id_rack_available is nullable but has no default, so each caller must pass it, even as
        /// null.
        /// </summary>
        Task<ResponseViewModel> InitTracking(TrackingModel model, int? id_rack_available);
        Task<ResponseViewModel> InitTrackingFromRack(ListTrackingFromRackModel model);
        Task<List<ExamViewModel>> GetExamsFromNim(DataNimViewModel model);
        Task<List<TrackingGroupByNim>> GetTrackings(int id_user, int id_section, int id_process);
        Task<List<TrackingsGroupByRack>> GetTrackingsFromRacks(int id_user, int id_section, int id_process);

        Task<TrackingViewsNim> DetailNimTracking(int id_user, int id_process);

        Task<List<ListPatient>> StateFromNim(DataNimViewModel model);

        /// <summary>
        /// Both refusal calls take a list and return a string rather than a ResponseViewModel.
        /// </summary>
        Task<string>  RefusedNimPatient(List<DataRefusedViewModel> model);

        Task<ResponseViewModel> SendSampligs(TrackingModel model);

        Task<List<SendSample>> DetailSend(ListSend model, int id_user);
        Task<string> RefusedSection(List<ListRefusedSection> model);

        /// <summary>
        /// Adds id_section to the arguments of DetailNimTracking and returns the same
        /// TrackingViewsNim type.
        /// </summary>
        Task<TrackingViewsNim> DetailNimTracking2(int id_user, int id_process, int id_section);
    }
}
