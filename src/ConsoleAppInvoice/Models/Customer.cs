/*
 * Customer sent with an invoice request, each property mapped to a snake_case JSON field, with the
 * address nested as its own object that holds only a zip code.
 */
using System.Text.Json.Serialization;

namespace ConsoleAppInvoice.Models
{
    public class Customer
    {
        [JsonPropertyName("legal_name")]
        public string? LegalName { get; set; }
        [JsonPropertyName("email")]
        public string? Email { get; set; }
        [JsonPropertyName("tax_id")]
        public string? TaxId { get; set; }
        [JsonPropertyName("tax_system")]
        public string? TaxSystem { get; set; }
        [JsonPropertyName("address")]
        public Address? Address { get; set; }
    }
}
