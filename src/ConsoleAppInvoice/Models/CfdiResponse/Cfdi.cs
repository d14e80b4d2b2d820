/*
 * Maps the invoicing service's answer for a created invoice: its id, uuid, total and the
 * customer's tax id and legal name.
 */
using System.Text.Json.Serialization;

namespace ConsoleAppInvoice.Models.CfdiResponse
{
    public class Cfdi
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }
        [JsonPropertyName("uuid")]
        public string? Uuid { get; set; }
        [JsonPropertyName("total")]
        public double Total { get; set; }
        [JsonPropertyName("customer")]
        public CustomerCfdi? Customer { get; set; }
    }
}
