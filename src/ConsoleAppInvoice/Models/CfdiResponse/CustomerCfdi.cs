/*
 * Customer part of the invoice answer, mapping JSON tax_id and legal_name to properties ending in
 * Cfdi.
 */
using System.Text.Json.Serialization;

namespace ConsoleAppInvoice.Models.CfdiResponse
{
    public class CustomerCfdi
    {
        [JsonPropertyName("tax_id")]
        public string? TaxIdCfdi { get; set; }
        [JsonPropertyName("legal_name")]
        public string? LegalNameCfdi { get; set; }
    }
}
