/*
 * Holds nine text fields: temperatures, compliance, identification, container, quantity, comments,
 * mark and lot, and expiration. temperature_corrected_send and comply_temperature_send are the
 * only two not marked nullable.
 */
namespace Kernel.Domain.DTO.Configuration.Sass
{
    public class ListMic
    {
        public string? temperature_send { get; set; }

        public string temperature_corrected_send { get; set; }

        public string comply_temperature_send { get; set; }

        public string? identification_send { get; set; }

        public string? container_send { get; set; }

        public string? quantity_send { get; set; }

        public string? comments { get; set; }

        public string? mark_and_lot_send { get; set; }

        public string? expiration_send { get; set; }

    }
}
