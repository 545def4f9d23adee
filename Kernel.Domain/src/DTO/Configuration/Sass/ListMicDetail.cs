/*
 * Ties a detail id and a work-order exam to their list of ListMic entries.
 */
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ListMicDetail
    {
        public int id_mic_detail_sample { get; set; }
        public int id_work_order_exam { get; set; }
        public List<ListMic> list_mic_detail { get; set; }
    }
}
