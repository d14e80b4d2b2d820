/*
 * Holds a customer's postal code, read and written as JSON "zip".
 */
using System.Text.Json.Serialization;

namespace ConsoleAppInvoice.Models
{
    public class Address
    {
        [JsonPropertyName("zip")]
        public string? Zip { get; set; }
    }
}
