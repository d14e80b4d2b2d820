/*
 * Product on an invoice line: a description, a product key, and a unit price read from JSON as a
 * double.
 */
using System.Text.Json.Serialization;

namespace ConsoleAppInvoice.Models
{
    public class Product
    {
        [JsonPropertyName("description")]
        public string? Description { get; set; }
        [JsonPropertyName("product_key")]
        public string? ProductKey { get; set; }
        [JsonPropertyName("price")]
        public double Price { get; set; }
    }
}
