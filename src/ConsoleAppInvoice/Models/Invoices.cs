/*
 * Request body for creating an invoice: the customer, the product lines, and the use, payment
 * form, payment method, series and type codes as plain strings. Related documents tie the invoice
 * to earlier ones, each entry pairing a relationship code with a list of document strings.
 */
using System.Text.Json.Serialization;

namespace ConsoleAppInvoice.Models
{
    public class Invoices
    {
        [JsonPropertyName("customer")]
        public Customer? Customer { get; set; }
        [JsonPropertyName("items")]
        public List<Item>? Items { get; set; }
        [JsonPropertyName("use")]
        public string? Use { get; set; }
        [JsonPropertyName("payment_form")]
        public string? PaymentForm { get; set; }
        [JsonPropertyName("payment_method")]
        public string? PaymentMethod { get; set; }
        [JsonPropertyName("series")]
        public string? Series { get; set; }
        [JsonPropertyName("type")]
        public string? Type { get; set; }
        [JsonPropertyName("related_documents")]
        public List<RelatedDocument>? RelatedDocuments { get; set; }
    }
}
